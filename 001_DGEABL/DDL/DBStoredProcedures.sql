CREATE PROCEDURE DBFile_Header_Set
	@DBFileHeaderID int,
	@DBFileLinkTypeID int,
	@LinkID int
AS
BEGIN
	DECLARE @Table varchar(255);
	DECLARE @Column varchar(255);
	DECLARE @sql varchar(1000);
	IF @DBFileHeaderID > 1
	BEGIN
		UPDATE DBFileHeader SET DBFileLinkTypeID = @DBFileLinkTypeID, LinkID = @LinkID, LastUpdate = GETDATE() WHERE DBFileHeaderID = @DBFileHeaderID;
	END
	SELECT @Table = TableName, @Column = IDColumnName FROM DBFileLinkTypes WHERE DBFileLinkTypeID = @DBFileLinkTypeID;
	IF @Table IS NOT NULL AND @LinkID IS NOT NULL
	BEGIN
		SET @sql = 'UPDATE ' + @Table + ' SET DBFileHeaderID = ' + CAST(ISNULL(@DBFileHeaderID, 1) AS varchar(20)) + ' WHERE ' + @Column + ' = ' + CAST(@LinkID AS varchar(20));
		EXEC (@sql);
	END
END;
GO
CREATE PROCEDURE DBFile_Header_Select
	@DBFileHeaderID int
AS
BEGIN
	SELECT DBFileHeaderID, NumAttachments, Description, DBFileLinkTypeID, LinkID FROM DBFileHeader WHERE DBFileHeaderID = @DBFileHeaderID;
	RETURN 0;
END;
GO
CREATE PROCEDURE DBFile_Content_Insert
	@DBFileContentID int OUTPUT,
	@FileContent image
AS
BEGIN
	INSERT INTO DBFileContent (FileContent) VALUES (@FileContent);
	SET @DBFileContentID = SCOPE_IDENTITY();
	RETURN 0;
END;
GO
CREATE PROCEDURE DBFile_AddFile
	@DBFileHeaderID int OUTPUT,
	@DBFileLinkID int OUTPUT,
	@DBFileID int OUTPUT,
	@DBFileTypeID int,
	@DBFileLinkTypeID int,
	@LinkID int,
	@Filename varchar(255),
	@Description varchar(1000),
	@UploadComputer varchar(50),
	@UploadPath varchar(1000),
	@ContentType varchar(50),
	@FileSize varchar(50),
	@DBFileContentID int = NULL,
	@NetworkFilePath varchar(1000) = '',
	@CreatorID varchar(8),
	@UpdatorID varchar(8)
AS
BEGIN
	IF @DBFileHeaderID IS NULL OR @DBFileHeaderID <= 1 OR NOT EXISTS (SELECT 1 FROM DBFileHeader WHERE DBFileHeaderID = @DBFileHeaderID)
	BEGIN
		INSERT INTO DBFileHeader (DBFileLinkTypeID, LinkID, NumAttachments, Description, CreatorID, UpdatorID)
		VALUES (@DBFileLinkTypeID, @LinkID, 0, '', @CreatorID, @UpdatorID);
		SET @DBFileHeaderID = SCOPE_IDENTITY();
		IF @DBFileHeaderID IS NULL
		BEGIN
			RETURN 1;
		END
		EXEC DBFile_Header_Set @DBFileHeaderID = @DBFileHeaderID, @DBFileLinkTypeID = @DBFileLinkTypeID, @LinkID = @LinkID;
	END

	INSERT INTO DBFiles (DBFileTypeID, Filename, Description, UploadComputer, UploadPath, ContentType, FileSize, DBFileContentID, FileContent, NetworkFilePath, Revision, CreatorID, UpdatorID)
	VALUES (@DBFileTypeID, @Filename, @Description, @UploadComputer, @UploadPath, @ContentType, CAST(@FileSize AS int), @DBFileContentID,
		(SELECT FileContent FROM DBFileContent WHERE DBFileContentID = @DBFileContentID), ISNULL(@NetworkFilePath, ''), 1, @CreatorID, @UpdatorID);
	SET @DBFileID = SCOPE_IDENTITY();
	IF @DBFileID IS NULL
	BEGIN
		RETURN 3;
	END

	INSERT INTO DBFileLinks (DBFileID, DBFileHeaderID, DBFileLinkTypeID, LinkID, CreatorID, UpdatorID)
	VALUES (@DBFileID, @DBFileHeaderID, @DBFileLinkTypeID, @LinkID, @CreatorID, @UpdatorID);
	SET @DBFileLinkID = SCOPE_IDENTITY();
	IF @DBFileLinkID IS NULL
	BEGIN
		RETURN 4;
	END

	UPDATE DBFileHeader SET NumAttachments = (SELECT COUNT(*) FROM DBFileLinks WHERE DBFileHeaderID = @DBFileHeaderID), LastUpdate = GETDATE()
	WHERE DBFileHeaderID = @DBFileHeaderID;
	RETURN 0;
END;
GO
CREATE PROCEDURE DBFile_Update
	@Revision int OUTPUT,
	@NumRevisionsToKeep int,
	@DBFileID int,
	@UploadComputer varchar(50),
	@UploadPath varchar(1000),
	@FileSize varchar(50),
	@DBFileContentID int = NULL,
	@NetworkFilePath varchar(1000) = '',
	@UpdatorID varchar(8)
AS
BEGIN
	INSERT INTO DBFileRevisions (DBFileID, Revision, DBFileContentID, Filename, UploadComputer, UploadPath, FileSize, NetworkFilePath, CreatorID, CreateDate)
	SELECT DBFileID, Revision, DBFileContentID, Filename, UploadComputer, UploadPath, FileSize, NetworkFilePath, UpdatorID, LastUpdate
	FROM DBFiles WHERE DBFileID = @DBFileID;

	UPDATE DBFiles SET Revision = ISNULL(Revision, 1) + 1, UploadComputer = @UploadComputer, UploadPath = @UploadPath, FileSize = CAST(@FileSize AS int),
		DBFileContentID = @DBFileContentID, FileContent = (SELECT FileContent FROM DBFileContent WHERE DBFileContentID = @DBFileContentID),
		NetworkFilePath = ISNULL(@NetworkFilePath, ''), NumRevisionsToKeep = @NumRevisionsToKeep, UpdatorID = @UpdatorID, LastUpdate = GETDATE()
	WHERE DBFileID = @DBFileID;
	SET @Revision = (SELECT Revision FROM DBFiles WHERE DBFileID = @DBFileID);

	IF @NumRevisionsToKeep IS NOT NULL AND @NumRevisionsToKeep >= 0
	BEGIN
		DELETE FROM DBFileContent WHERE DBFileContentID IN
			(SELECT DBFileContentID FROM DBFileRevisions WHERE DBFileID = @DBFileID AND Revision <= @Revision - 1 - @NumRevisionsToKeep);
		DELETE FROM DBFileRevisions WHERE DBFileID = @DBFileID AND Revision <= @Revision - 1 - @NumRevisionsToKeep;
	END
	RETURN 0;
END;
GO
CREATE PROCEDURE DBFile_GetRevisionHistory
	@DBFileID int
AS
BEGIN
	SELECT DBFileContentID, Revision, Filename AS FileName, NetworkFilePath FROM DBFiles WHERE DBFileID = @DBFileID
	UNION ALL
	SELECT DBFileContentID, Revision, Filename, NetworkFilePath FROM DBFileRevisions WHERE DBFileID = @DBFileID
	ORDER BY Revision DESC;
END;
GO
CREATE PROCEDURE DBFile_GetRevisionsFromFile
	@vi_DBFileID int
AS
BEGIN
	SELECT f.DBFileID, CAST(NULL AS int) AS DBFileLinkID, f.DBFileTypeID, r.Filename, f.Description, r.UploadComputer, r.UploadPath, f.ContentType, r.FileSize,
		r.DBFileContentID, r.NetworkFilePath, r.Revision, r.CreatorID, r.CreatorID AS UpdatorID, r.CreateDate, r.CreateDate AS LastUpdate
	FROM DBFileRevisions r INNER JOIN DBFiles f ON f.DBFileID = r.DBFileID
	WHERE r.DBFileID = @vi_DBFileID
	ORDER BY r.Revision DESC;
END;
GO
CREATE PROCEDURE DBFile_GetFilesFromHeader
	@DBFileHeaderID int
AS
BEGIN
	SELECT f.DBFileID, l.DBFileLinkID, f.DBFileTypeID, f.Filename, f.Description, f.UploadComputer, f.UploadPath, f.ContentType, f.FileSize,
		f.DBFileContentID, f.NetworkFilePath, f.Revision, f.CreatorID, f.UpdatorID, f.CreateDate, f.LastUpdate
	FROM DBFileLinks l INNER JOIN DBFiles f ON f.DBFileID = l.DBFileID
	WHERE l.DBFileHeaderID = @DBFileHeaderID
	ORDER BY l.DBFileLinkID;
END;
GO
CREATE PROCEDURE DBFile_GetRollup
	@vi_LinkID int,
	@vi_DBFileLinkTypeID int,
	@vs_UserID varchar(8) = NULL
AS
BEGIN
	SELECT f.DBFileID, l.DBFileLinkID, f.DBFileTypeID, f.Filename, f.Description, f.UploadComputer, f.UploadPath, f.ContentType, f.FileSize,
		f.DBFileContentID, f.NetworkFilePath, f.Revision, f.CreatorID, f.UpdatorID, f.CreateDate, f.LastUpdate,
		ISNULL(lt.LinkType, '') AS LinkType, ISNULL(l.DisplayName, '') AS DisplayName, ISNULL(lt.LinkType, '') AS Category
	FROM DBFileLinks l
		INNER JOIN DBFiles f ON f.DBFileID = l.DBFileID
		LEFT JOIN DBFileLinkTypes lt ON lt.DBFileLinkTypeID = l.DBFileLinkTypeID
	WHERE l.DBFileLinkTypeID = @vi_DBFileLinkTypeID AND l.LinkID = @vi_LinkID
	ORDER BY f.Filename;
END;
GO
CREATE PROCEDURE DBFile_Delete
	@DBFileHeaderID int OUTPUT,
	@DBFileID int OUTPUT,
	@DBFileLinkID int
AS
BEGIN
	DECLARE @Header int;
	SET @Header = @DBFileHeaderID;
	DELETE FROM DBFileLinks WHERE DBFileLinkID = @DBFileLinkID;
	IF NOT EXISTS (SELECT 1 FROM DBFileLinks WHERE DBFileID = @DBFileID)
	BEGIN
		IF EXISTS (SELECT 1 FROM DBFiles WHERE DBFileID = @DBFileID AND ISNULL(NetworkFilePath, '') <> '')
		BEGIN
			DELETE FROM DBFileRevisions WHERE DBFileID = @DBFileID;
			DELETE FROM DBFiles WHERE DBFileID = @DBFileID;
			SET @DBFileID = NULL;
		END
		ELSE
		BEGIN
			DELETE FROM DBFileContent WHERE DBFileContentID IN (SELECT DBFileContentID FROM DBFileRevisions WHERE DBFileID = @DBFileID);
			DELETE FROM DBFileContent WHERE DBFileContentID IN (SELECT DBFileContentID FROM DBFiles WHERE DBFileID = @DBFileID);
			DELETE FROM DBFileRevisions WHERE DBFileID = @DBFileID;
			DELETE FROM DBFiles WHERE DBFileID = @DBFileID;
		END
	END
	SET @DBFileHeaderID = (SELECT COUNT(*) FROM DBFileLinks WHERE DBFileHeaderID = @Header);
	IF @DBFileHeaderID = 0 AND @Header > 1
	BEGIN
		DELETE FROM DBFileHeader WHERE DBFileHeaderID = @Header;
	END
	ELSE
	BEGIN
		UPDATE DBFileHeader SET NumAttachments = @DBFileHeaderID WHERE DBFileHeaderID = @Header;
	END
END;
GO
