CREATE TABLE DBFileContent (
	DBFileContentID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	FileContent image NULL,
	CreatorID varchar(255) NULL,
	CreateDate datetime NULL DEFAULT (GETDATE()),
	UpdatorID varchar(255) NULL,
	LastUpdate datetime NULL DEFAULT (GETDATE())
);
GO
CREATE TABLE DBFileHeader (
	DBFileHeaderID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	NumAttachments int NULL DEFAULT (0),
	Description varchar(255) NULL,
	DBFileLinkTypeID int NULL,
	LinkID int NULL,
	CreatorID varchar(255) NULL,
	CreateDate datetime NULL DEFAULT (GETDATE()),
	UpdatorID varchar(255) NULL,
	LastUpdate datetime NULL DEFAULT (GETDATE())
);
GO
CREATE TABLE DBFileLinks (
	DBFileLinkID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	DBFileID int NULL,
	DBFileHeaderID int NULL,
	DBFileLinkTypeID int NULL,
	LinkID int NULL,
	DisplayName varchar(255) NULL,
	CreatorID varchar(255) NULL,
	CreateDate datetime NULL DEFAULT (GETDATE()),
	UpdatorID varchar(255) NULL,
	LastUpdate datetime NULL DEFAULT (GETDATE())
);
GO
CREATE TABLE DBFiles (
	DBFileID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	FileContent image NULL,
	Description varchar(255) NULL,
	DBFileTypeID int NULL,
	Filename varchar(255) NULL,
	UploadComputer varchar(255) NULL,
	UploadPath varchar(255) NULL,
	ContentType varchar(255) NULL,
	FileSize int NULL,
	NetworkFilePath varchar(255) NULL,
	Revision int NULL DEFAULT (1),
	Category varchar(255) NULL,
	DBFileContentID int NULL,
	NumRevisionsToKeep int NULL,
	CreatorID varchar(255) NULL,
	CreateDate datetime NULL DEFAULT (GETDATE()),
	UpdatorID varchar(255) NULL,
	LastUpdate datetime NULL DEFAULT (GETDATE())
);
GO
CREATE TABLE DBFileLinkTypes (
	DBFileLinkTypeID int NOT NULL PRIMARY KEY,
	LinkType varchar(255) NULL,
	TableName varchar(255) NULL,
	IDColumnName varchar(255) NULL,
	DisplayColumnName varchar(255) NULL
);
GO
