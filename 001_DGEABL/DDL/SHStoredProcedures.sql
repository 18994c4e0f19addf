CREATE PROCEDURE SHCreateEventNote
	@ModuleName varchar(32),
	@PKField varchar(64),
	@ObjectID int,
	@Note varchar(1024),
	@UserID varchar(8),
	@UsesES bit = 0,
	@UsesS bit = 1
AS
BEGIN
	DECLARE @Parent varchar(64);
	DECLARE @sql varchar(4000);
	DECLARE @Quoted varchar(2100);
	SET @Parent = @ModuleName + CASE WHEN @UsesES = 1 THEN 'es' WHEN @UsesS = 1 THEN 's' ELSE '' END;
	SET @Quoted = REPLACE(ISNULL(@Note, ''), '''', '''''');
	SET @sql = 'DECLARE @NoteID int; SELECT @NoteID = NoteID FROM ' + @Parent + ' WHERE ' + @PKField + ' = ' + CAST(@ObjectID AS varchar(20)) + '; ';
	SET @sql = @sql + 'IF @NoteID IS NULL OR @NoteID <= 0 BEGIN INSERT INTO ' + @ModuleName + 'Notes (Note, CreatorID, UpdatorID) VALUES ('''', ''' + @UserID + ''', ''' + @UserID + '''); ';
	SET @sql = @sql + 'SET @NoteID = @@IDENTITY; UPDATE ' + @Parent + ' SET NoteID = @NoteID WHERE ' + @PKField + ' = ' + CAST(@ObjectID AS varchar(20)) + '; END ';
	SET @sql = @sql + 'INSERT INTO ' + @ModuleName + 'NoteDetails (NoteID, Note, TypeID, CreatorID, UpdatorID) VALUES (@NoteID, ''' + @Quoted + ''', 2, ''' + @UserID + ''', ''' + @UserID + '''); ';
	SET @sql = @sql + 'UPDATE ' + @Parent + ' SET NoteCount = (SELECT COUNT(*) FROM ' + @ModuleName + 'NoteDetails WHERE TypeID NOT IN (1, 2) AND NoteID = @NoteID) WHERE ' + @PKField + ' = ' + CAST(@ObjectID AS varchar(20)) + ';';
	EXEC (@sql);
END;
GO
CREATE PROCEDURE SH_Messages_Insert
	@vc_MessageName varchar(255),
	@vc_Message varchar(max),
	@vi_MessageID int OUTPUT
AS
BEGIN
	INSERT INTO SHMessages (MessageName, Message) VALUES (@vc_MessageName, @vc_Message);
	SET @vi_MessageID = SCOPE_IDENTITY();
END;
GO
CREATE PROCEDURE SH_Messages_Update
	@vi_MessageID int,
	@vc_MessageName varchar(255),
	@vc_Message varchar(max)
AS
BEGIN
	UPDATE SHMessages SET MessageName = @vc_MessageName, Message = @vc_Message, LastUpdate = GETDATE() WHERE MessageID = @vi_MessageID;
END;
GO
CREATE PROCEDURE SH_Messages_Delete
	@vi_MessageID int
AS
BEGIN
	DELETE FROM SHMessages WHERE MessageID = @vi_MessageID;
END;
GO
CREATE PROCEDURE SH_GetTaxDetails
	@vi_TaxCodeID int
AS
BEGIN
	SELECT d.TaxCodeID, a.TaxAuthorityID, a.Description AS TaxAuthorityDescription, a.LiabilityGLID, atf.OverRideRate AS OverrideRate, atf.RateType,
		a.Rate, ISNULL(atf.TaxFlag, a.TaxFlags) AS TaxFlag, ISNULL(atf.TaxFlagID, 0) AS TaxFlagID, f.TaxFlag AS TaxFlagCode,
		atf.ItemUnitExceptionID, atf.TaxFlagExceptionID, a.InvoiceExceptionID, a.VatInputLiabilityGLID, a.TaxConsumptionTypeID
	FROM ShTaxCodeDetails d
		INNER JOIN ShTaxAuthorities a ON a.TaxAuthorityID = d.TaxAuthorityID
		LEFT JOIN SHTaxAuthorityTaxFlags atf ON atf.TaxAuthorityID = a.TaxAuthorityID
		LEFT JOIN SHTaxFlags f ON f.TaxFlagID = atf.TaxFlagID
	WHERE d.TaxCodeID = @vi_TaxCodeID
	ORDER BY a.TaxAuthorityID, atf.TaxFlagID;
END;
GO
CREATE PROCEDURE SH_GetMultipleTaxDetails
	@vs_TaxCodeIDs varchar(4000)
AS
BEGIN
	SELECT d.TaxCodeID, a.TaxAuthorityID, a.Description AS TaxAuthorityDescription, a.LiabilityGLID, atf.OverRideRate AS OverrideRate, atf.RateType,
		a.Rate, ISNULL(atf.TaxFlag, a.TaxFlags) AS TaxFlag, ISNULL(atf.TaxFlagID, 0) AS TaxFlagID, f.TaxFlag AS TaxFlagCode,
		atf.ItemUnitExceptionID, atf.TaxFlagExceptionID, a.InvoiceExceptionID, a.VatInputLiabilityGLID, a.TaxConsumptionTypeID
	FROM ShTaxCodeDetails d
		INNER JOIN ShTaxAuthorities a ON a.TaxAuthorityID = d.TaxAuthorityID
		LEFT JOIN SHTaxAuthorityTaxFlags atf ON atf.TaxAuthorityID = a.TaxAuthorityID
		LEFT JOIN SHTaxFlags f ON f.TaxFlagID = atf.TaxFlagID
	WHERE ',' + REPLACE(@vs_TaxCodeIDs, ' ', '') + ',' LIKE '%,' + CAST(d.TaxCodeID AS varchar(20)) + ',%'
	ORDER BY d.TaxCodeID, a.TaxAuthorityID, atf.TaxFlagID;
END;
GO
CREATE PROCEDURE SH_GetTaxCodes
	@vs_State varchar(64),
	@vs_County varchar(64),
	@vs_City varchar(128),
	@vs_Zip varchar(10),
	@vb_UseExtDB bit = 0
AS
BEGIN
	SELECT TaxCodeID, TaxCode, Description, State, County, City, LinkID
	FROM ShTaxCodes
	WHERE ISNULL(Active, 1) = 1
		AND (ISNULL(@vs_State, '') = '' OR State = @vs_State)
		AND (ISNULL(@vs_County, '') = '' OR County = @vs_County OR ISNULL(County, '') = '')
		AND (ISNULL(@vs_City, '') = '' OR City = @vs_City OR ISNULL(City, '') = '')
	ORDER BY TaxCode;
END;
GO
CREATE PROCEDURE SH_GetTaxCodeInfoFromExtDB
	@vs_LinkID varchar(15)
AS
BEGIN
	SELECT CAST(0 AS bit) AS New, TaxCodeID, TaxCode, Description, State, County, City, LinkID FROM ShTaxCodes WHERE LinkID = @vs_LinkID;
	SELECT a.TaxAuthorityID, a.TaxAuthority, a.Description, a.Rate, a.State, a.AuthorityLinkID
	FROM ShTaxCodeDetails d INNER JOIN ShTaxAuthorities a ON a.TaxAuthorityID = d.TaxAuthorityID
		INNER JOIN ShTaxCodes c ON c.TaxCodeID = d.TaxCodeID
	WHERE c.LinkID = @vs_LinkID;
END;
GO
CREATE PROCEDURE Sh_DiffWorkHours
	@vi_ServiceHourCodeID int,
	@vd_StartTime datetime,
	@vd_EndTime datetime,
	@vd_Labor float OUTPUT,
	@vd_Overtime float OUTPUT
AS
BEGIN
	DECLARE @Day datetime;
	DECLARE @Last datetime;
	DECLARE @Open datetime;
	DECLARE @Close datetime;
	DECLARE @From datetime;
	DECLARE @To datetime;
	SET @vd_Labor = 0;
	SET @vd_Overtime = 0;
	IF @vd_EndTime IS NULL OR @vd_StartTime IS NULL OR @vd_EndTime <= @vd_StartTime
	BEGIN
		RETURN;
	END
	IF NOT EXISTS (SELECT 1 FROM shServiceHours WHERE ServiceHourCodeID = @vi_ServiceHourCodeID)
	BEGIN
		SET @vd_Labor = DATEDIFF(minute, @vd_StartTime, @vd_EndTime);
		RETURN;
	END
	SET @Day = DATEADD(day, DATEDIFF(day, 0, @vd_StartTime), 0);
	SET @Last = DATEADD(day, DATEDIFF(day, 0, @vd_EndTime), 0);
	WHILE @Day <= @Last
	BEGIN
		SET @Open = NULL;
		SET @Close = NULL;
		IF EXISTS (SELECT 1 FROM shServiceHours WHERE ServiceHourCodeID = @vi_ServiceHourCodeID AND DayOfWeek IS NULL AND DATEDIFF(day, DateOfHoliday, @Day) = 0)
		BEGIN
			SELECT @Open = OpeningTime, @Close = ClosingTime FROM shServiceHours
			WHERE ServiceHourCodeID = @vi_ServiceHourCodeID AND DayOfWeek IS NULL AND DATEDIFF(day, DateOfHoliday, @Day) = 0 AND [Open] = 1;
		END
		ELSE
		BEGIN
			SELECT @Open = OpeningTime, @Close = ClosingTime FROM shServiceHours
			WHERE ServiceHourCodeID = @vi_ServiceHourCodeID AND DayOfWeek = DATEPART(weekday, @Day) AND [Open] = 1;
		END
		IF @Open IS NOT NULL AND @Close IS NOT NULL
		BEGIN
			SET @From = DATEADD(minute, DATEPART(hour, @Open) * 60 + DATEPART(minute, @Open), @Day);
			SET @To = DATEADD(minute, DATEPART(hour, @Close) * 60 + DATEPART(minute, @Close), @Day);
			IF @From < @vd_StartTime
			BEGIN
				SET @From = @vd_StartTime;
			END
			IF @To > @vd_EndTime
			BEGIN
				SET @To = @vd_EndTime;
			END
			IF @To > @From
			BEGIN
				SET @vd_Labor = @vd_Labor + DATEDIFF(minute, @From, @To);
			END
		END
		SET @Day = DATEADD(day, 1, @Day);
	END
	SET @vd_Overtime = DATEDIFF(minute, @vd_StartTime, @vd_EndTime) - @vd_Labor;
END;
GO
CREATE PROCEDURE Sh_AddWorkHours
	@vi_ServiceHourCodeID int,
	@vd_StartTime datetime,
	@vd_Labor float,
	@vd_EndTime datetime OUTPUT
AS
BEGIN
	DECLARE @Left float;
	DECLARE @Day datetime;
	DECLARE @Open datetime;
	DECLARE @Close datetime;
	DECLARE @From datetime;
	DECLARE @To datetime;
	DECLARE @Count int;
	SET @Left = ISNULL(@vd_Labor, 0) * 60;
	SET @vd_EndTime = @vd_StartTime;
	IF @Left <= 0
	BEGIN
		RETURN;
	END
	IF NOT EXISTS (SELECT 1 FROM shServiceHours WHERE ServiceHourCodeID = @vi_ServiceHourCodeID AND [Open] = 1)
	BEGIN
		SET @vd_EndTime = DATEADD(minute, @Left, @vd_StartTime);
		RETURN;
	END
	SET @Day = DATEADD(day, DATEDIFF(day, 0, @vd_StartTime), 0);
	SET @Count = 0;
	WHILE @Left > 0 AND @Count < 3660
	BEGIN
		SET @Open = NULL;
		SET @Close = NULL;
		IF EXISTS (SELECT 1 FROM shServiceHours WHERE ServiceHourCodeID = @vi_ServiceHourCodeID AND DayOfWeek IS NULL AND DATEDIFF(day, DateOfHoliday, @Day) = 0)
		BEGIN
			SELECT @Open = OpeningTime, @Close = ClosingTime FROM shServiceHours
			WHERE ServiceHourCodeID = @vi_ServiceHourCodeID AND DayOfWeek IS NULL AND DATEDIFF(day, DateOfHoliday, @Day) = 0 AND [Open] = 1;
		END
		ELSE
		BEGIN
			SELECT @Open = OpeningTime, @Close = ClosingTime FROM shServiceHours
			WHERE ServiceHourCodeID = @vi_ServiceHourCodeID AND DayOfWeek = DATEPART(weekday, @Day) AND [Open] = 1;
		END
		IF @Open IS NOT NULL AND @Close IS NOT NULL
		BEGIN
			SET @From = DATEADD(minute, DATEPART(hour, @Open) * 60 + DATEPART(minute, @Open), @Day);
			SET @To = DATEADD(minute, DATEPART(hour, @Close) * 60 + DATEPART(minute, @Close), @Day);
			IF @From < @vd_StartTime
			BEGIN
				SET @From = @vd_StartTime;
			END
			IF @To > @From
			BEGIN
				IF DATEDIFF(minute, @From, @To) >= @Left
				BEGIN
					SET @vd_EndTime = DATEADD(minute, @Left, @From);
					SET @Left = 0;
				END
				ELSE
				BEGIN
					SET @Left = @Left - DATEDIFF(minute, @From, @To);
					SET @vd_EndTime = @To;
				END
			END
		END
		SET @Day = DATEADD(day, 1, @Day);
		SET @Count = @Count + 1;
	END
END;
GO
CREATE PROCEDURE Sh_DelayedTransactionFinalPost
	@vi_Param1 int
AS
BEGIN
	-- Ledger rows are written when each transaction posts; nothing in this schema is held back for a later final post.
	RETURN 0;
END;
GO
CREATE PROCEDURE SH_TGUpdateLinks
	@ShTrackingConfigLinkID int OUTPUT,
	@ShTrackingConfigID int = NULL,
	@LinkID int,
	@ShTrackingGroupID int
AS
BEGIN
	DELETE FROM ShTrackingConfigLinks WHERE LinkID = @LinkID AND ShTrackingGroupID = @ShTrackingGroupID;
	SET @ShTrackingConfigLinkID = NULL;
	IF @ShTrackingConfigID IS NOT NULL AND @ShTrackingConfigID > 0
	BEGIN
		INSERT INTO ShTrackingConfigLinks (ShTrackingConfigID, LinkID, ShTrackingGroupID) VALUES (@ShTrackingConfigID, @LinkID, @ShTrackingGroupID);
		SET @ShTrackingConfigLinkID = SCOPE_IDENTITY();
	END
END;
GO
CREATE PROCEDURE SH_IsAttributeInUse
	@ShAttributeID int,
	@IsInUse bit OUTPUT
AS
BEGIN
	SET @IsInUse = 0;
	IF EXISTS (SELECT 1 FROM ShAttributeValues WHERE ShAttributeID = @ShAttributeID) OR EXISTS (SELECT 1 FROM ShTrackingConfigAttributes WHERE ShAttributeID = @ShAttributeID)
	BEGIN
		SET @IsInUse = 1;
	END
END;
GO
CREATE PROCEDURE SH_IsEntryTypeInUse
	@ShEntryTypeID int,
	@IsInUse bit OUTPUT
AS
BEGIN
	SET @IsInUse = 0;
	IF EXISTS (SELECT 1 FROM ShTrackingValueGroups WHERE ShEntryTypeID = @ShEntryTypeID) OR EXISTS (SELECT 1 FROM ShTrackingConfigEntryTypes WHERE ShEntryTypeID = @ShEntryTypeID)
		OR EXISTS (SELECT 1 FROM ShTrackingConfigAttributeStatuses WHERE ShEntryTypeID = @ShEntryTypeID)
	BEGIN
		SET @IsInUse = 1;
	END
END;
GO
CREATE PROCEDURE SH_CreateUserDefinedAttribute
	@ReturnAttributeID int OUTPUT,
	@AttributeName varchar(50),
	@Description varchar(255),
	@ShAttributeDataTypeID int,
	@LookUpCtrlType varchar(50),
	@ResponseConstraint varchar(1024),
	@CreatorID varchar(8)
AS
BEGIN
	INSERT INTO ShAttributes (AttributeName, Description, SystemDefinitionID, SHAttributeDataTypeID, LookupCtrlType, ResponseConstraint, IsActive, CreatorID, UpdatorID)
	VALUES (@AttributeName, @Description, 1, @ShAttributeDataTypeID, @LookUpCtrlType, @ResponseConstraint, 1, @CreatorID, @CreatorID);
	SET @ReturnAttributeID = SCOPE_IDENTITY();
END;
GO
CREATE PROCEDURE SH_DeleteShAttribute
	@ShAttributeID int
AS
BEGIN
	DELETE FROM ShTrackingConfigAttributeStatuses WHERE ShTrackingConfigAttributeID IN (SELECT ShTrackingConfigAttributeID FROM ShTrackingConfigAttributes WHERE ShAttributeID = @ShAttributeID);
	DELETE FROM ShTrackingConfigAttributes WHERE ShAttributeID = @ShAttributeID;
	DELETE FROM ShAttributeGroups WHERE ShAttributeID = @ShAttributeID;
	DELETE FROM ShAttributeValues WHERE ShAttributeID = @ShAttributeID;
	DELETE FROM ShAttributes WHERE ShAttributeID = @ShAttributeID;
END;
GO
CREATE PROCEDURE SH_CreateUserDefinedEquipmentStatus
	@ShEntryTypeID int OUTPUT,
	@EntryName varchar(50),
	@Description varchar(255),
	@TypeID int,
	@EquipmentHistoryDescription varchar(50),
	@TransactionTypeID int = NULL,
	@BaseTypeID int = NULL,
	@Active bit = 1,
	@CreatorID varchar(8)
AS
BEGIN
	INSERT INTO ShEntryTypes (EntryName, Description, TypeID, EquipmentHistoryDescription, TransActionTypeID, BaseTypeID, Active, CreatorID, UpdatorID)
	VALUES (@EntryName, @Description, @TypeID, @EquipmentHistoryDescription, @TransactionTypeID, @BaseTypeID, @Active, @CreatorID, @CreatorID);
	SET @ShEntryTypeID = SCOPE_IDENTITY();
END;
GO
CREATE PROCEDURE SH_DeleteShEntryType
	@ShEntryTypeID int
AS
BEGIN
	DELETE FROM ShTrackingConfigAttributeStatuses WHERE ShEntryTypeID = @ShEntryTypeID;
	DELETE FROM ShEntryTypeGroups WHERE ShEntryTypeID = @ShEntryTypeID;
	DELETE FROM ShEntryTypes WHERE ShEntryTypeID = @ShEntryTypeID;
END;
GO
CREATE PROCEDURE SH_CreateTrackingConfig
	@ShTrackingConfigID int OUTPUT,
	@TrackingConfigName varchar(255),
	@Description varchar(255),
	@ShTrackingGroupID int
AS
BEGIN
	INSERT INTO ShTrackingConfigs (TrackingConfigName, Description, ShTrackingGroupID, IsActive) VALUES (@TrackingConfigName, @Description, @ShTrackingGroupID, 1);
	SET @ShTrackingConfigID = SCOPE_IDENTITY();
END;
GO
CREATE PROCEDURE SH_CreateTrackingConfigEntryType
	@ShTrackingConfigEntryTypeID int OUTPUT,
	@ShTrackingConfigID int,
	@ShEntryTypeID int
AS
BEGIN
	INSERT INTO ShTrackingConfigEntryTypes (ShTrackingConfigID, ShEntryTypeID) VALUES (@ShTrackingConfigID, @ShEntryTypeID);
	SET @ShTrackingConfigEntryTypeID = SCOPE_IDENTITY();
END;
GO
CREATE PROCEDURE SH_CreateTrackingConfigAttribute
	@ShTrackingConfigAttributeID int OUTPUT,
	@ShTrackingConfigEntryTypeID int,
	@ShAttributeID int,
	@DefaultValue varchar(1024) = NULL,
	@Hidden bit = 0,
	@Required bit = 0
AS
BEGIN
	INSERT INTO ShTrackingConfigAttributes (ShTrackingConfigEntryTypeID, ShAttributeID, DefaultValue, Hidden, Required)
	VALUES (@ShTrackingConfigEntryTypeID, @ShAttributeID, @DefaultValue, @Hidden, @Required);
	SET @ShTrackingConfigAttributeID = SCOPE_IDENTITY();
END;
GO
CREATE PROCEDURE SH_CreateTrackingConfigAttributeStatus
	@ShTrackingConfigAttributeID int,
	@ShEntryTypeID int
AS
BEGIN
	IF NOT EXISTS (SELECT 1 FROM ShTrackingConfigAttributeStatuses WHERE ShTrackingConfigAttributeID = @ShTrackingConfigAttributeID AND ShEntryTypeID = @ShEntryTypeID)
	BEGIN
		INSERT INTO ShTrackingConfigAttributeStatuses (ShTrackingConfigAttributeID, ShEntryTypeID) VALUES (@ShTrackingConfigAttributeID, @ShEntryTypeID);
	END
END;
GO
CREATE PROCEDURE SH_DeleteTrackingConfigEntryTypes
	@ShTrackingConfigID int
AS
BEGIN
	DELETE FROM ShTrackingConfigAttributeStatuses WHERE ShTrackingConfigAttributeID IN
		(SELECT a.ShTrackingConfigAttributeID FROM ShTrackingConfigAttributes a INNER JOIN ShTrackingConfigEntryTypes e ON e.ShTrackingConfigEntryTypeID = a.ShTrackingConfigEntryTypeID WHERE e.ShTrackingConfigID = @ShTrackingConfigID);
	DELETE FROM ShTrackingConfigAttributes WHERE ShTrackingConfigEntryTypeID IN (SELECT ShTrackingConfigEntryTypeID FROM ShTrackingConfigEntryTypes WHERE ShTrackingConfigID = @ShTrackingConfigID);
	DELETE FROM ShTrackingConfigEntryTypes WHERE ShTrackingConfigID = @ShTrackingConfigID;
END;
GO
CREATE PROCEDURE SH_DeleteTrackingConfig
	@ShTrackingConfigID int
AS
BEGIN
	EXEC SH_DeleteTrackingConfigEntryTypes @ShTrackingConfigID = @ShTrackingConfigID;
	DELETE FROM ShTrackingConfigLinks WHERE ShTrackingConfigID = @ShTrackingConfigID;
	DELETE FROM ShTrackingConfigs WHERE ShTrackingConfigID = @ShTrackingConfigID;
END;
GO
CREATE PROCEDURE SH_CreateTrackingValueGroup
	@ShTrackingValueGroupID int OUTPUT,
	@ShEntryTypeID int,
	@ShTrackingGroupID int,
	@LinkID int,
	@OLDShTrackingValueGroupID int = NULL
AS
BEGIN
	INSERT INTO ShTrackingValueGroups (ShEntryTypeID, ShTrackingGroupID, LinkID, OLDShTrackingValueGroupID, Posted) VALUES (@ShEntryTypeID, @ShTrackingGroupID, @LinkID, @OLDShTrackingValueGroupID, 0);
	SET @ShTrackingValueGroupID = SCOPE_IDENTITY();
END;
GO
CREATE PROCEDURE SH_InsertAttributeValue
	@OUTShAttributeValueID int OUTPUT,
	@ShAttributeValueID int = NULL,
	@ShAttributeID int,
	@ShTrackingValueGroupID int,
	@IDVal int = NULL,
	@TextVal varchar(1024),
	@MeterReadingGroupID int = NULL,
	@Required bit = 0,
	@CreatorID varchar(8)
AS
BEGIN
	IF @ShAttributeValueID IS NOT NULL AND EXISTS (SELECT 1 FROM ShAttributeValues WHERE ShAttributeValueID = @ShAttributeValueID AND ShTrackingValueGroupID = @ShTrackingValueGroupID)
	BEGIN
		UPDATE ShAttributeValues SET IDVal = @IDVal, TextVal = @TextVal, MeterReadingGroupID = @MeterReadingGroupID, Required = @Required WHERE ShAttributeValueID = @ShAttributeValueID;
		SET @OUTShAttributeValueID = @ShAttributeValueID;
		RETURN;
	END
	INSERT INTO ShAttributeValues (ShTrackingValueGroupID, ShAttributeID, IDVal, TextVal, MeterReadingGroupID, Required, CreatorID)
	VALUES (@ShTrackingValueGroupID, @ShAttributeID, @IDVal, @TextVal, @MeterReadingGroupID, @Required, @CreatorID);
	SET @OUTShAttributeValueID = SCOPE_IDENTITY();
END;
GO
CREATE PROCEDURE SH_UpdateAttributeValue
	@ShAttributeValueID int,
	@IDVal int = NULL,
	@TextVal varchar(1024),
	@UpdatorID varchar(8)
AS
BEGIN
	UPDATE ShAttributeValues SET IDVal = @IDVal, TextVal = @TextVal WHERE ShAttributeValueID = @ShAttributeValueID;
END;
GO
CREATE PROCEDURE SH_TGPostEntry
	@vi_TrackingValueGroupID int
AS
BEGIN
	UPDATE ShTrackingValueGroups SET Posted = 1 WHERE ShTrackingValueGroupID = @vi_TrackingValueGroupID;
END;
GO
CREATE PROCEDURE SH_CreateEquipmentHistoryEntry
	@SCEquipmentHistoryID int OUTPUT,
	@EquipmentID int,
	@StatusID int = NULL,
	@ConditionID int = NULL,
	@ShTrackingValueGroupID int,
	@Manual bit = 0,
	@Remarks varchar(255) = NULL,
	@Description varchar(255) = NULL,
	@Date datetime,
	@Period int = NULL,
	@ReferenceID int = NULL,
	@Reference varchar(255),
	@SubReference varchar(255),
	@TransactionTypeID int,
	@CreatorID varchar(8)
AS
BEGIN
	INSERT INTO SCEquipmentHistory (EquipmentID, StatusID, ConditionID, ShTrackingValueGroupID, Manual, Remarks, HistoryDescription, Date, Period, ReferenceID, Reference, SubReference, TransactionTypeID, CreatorID, UpdatorID)
	VALUES (@EquipmentID, @StatusID, @ConditionID, @ShTrackingValueGroupID, @Manual, @Remarks, @Description, @Date, @Period, @ReferenceID, @Reference, @SubReference, @TransactionTypeID, @CreatorID, @CreatorID);
	SET @SCEquipmentHistoryID = SCOPE_IDENTITY();
END;
GO
CREATE PROCEDURE SH_InsertCustomProperty
	@OUTCustomPropertyID int OUTPUT,
	@CustomPropertyID int = NULL,
	@ShTrackingGroupID int,
	@LinkID int,
	@ShAttributeID int,
	@IDVal int = NULL,
	@TextVal varchar(1024),
	@Required bit = 0,
	@CreatorID varchar(8)
AS
BEGIN
	DECLARE @Table varchar(255);
	DECLARE @Column varchar(255);
	DECLARE @sql varchar(4000);
	SELECT @Table = LEFT(TableName, LEN(TableName) - 1) + 'CustomProperties', @Column = ColumnName FROM ShTrackingGroups WHERE ShTrackingGroupID = @ShTrackingGroupID;
	SET @sql = 'DELETE FROM ' + @Table + ' WHERE ' + @Column + ' = ' + CAST(@LinkID AS varchar(20)) + ' AND ShAttributeID = ' + CAST(@ShAttributeID AS varchar(20)) + '; '
		+ 'INSERT INTO ' + @Table + ' (' + @Column + ', ShAttributeID, IDVal, TextVal, Required, CreatorID, UpdatorID) VALUES ('
		+ CAST(@LinkID AS varchar(20)) + ', ' + CAST(@ShAttributeID AS varchar(20)) + ', ' + ISNULL(CAST(@IDVal AS varchar(20)), 'NULL') + ', '''
		+ REPLACE(ISNULL(@TextVal, ''), '''', '''''') + ''', ' + CAST(ISNULL(@Required, 0) AS varchar(1)) + ', ''' + @CreatorID + ''', ''' + @CreatorID + ''');';
	EXEC (@sql);
	SET @OUTCustomPropertyID = @@IDENTITY;
END;
GO
CREATE PROCEDURE SH_UpdateCustomProperty
	@ShTrackingGroupID int,
	@CustomPropertyID int,
	@IDVal int = NULL,
	@TextVal varchar(1024),
	@UpdatorID varchar(8)
AS
BEGIN
	DECLARE @Table varchar(255);
	DECLARE @Key varchar(255);
	DECLARE @sql varchar(4000);
	SELECT @Table = LEFT(TableName, LEN(TableName) - 1) + 'CustomProperties', @Key = LEFT(ColumnName, LEN(ColumnName) - 2) + 'CustomPropertyID'
	FROM ShTrackingGroups WHERE ShTrackingGroupID = @ShTrackingGroupID;
	SET @sql = 'UPDATE ' + @Table + ' SET IDVal = ' + ISNULL(CAST(@IDVal AS varchar(20)), 'NULL') + ', TextVal = ''' + REPLACE(ISNULL(@TextVal, ''), '''', '''''')
		+ ''', UpdatorID = ''' + @UpdatorID + ''', LastUpdate = GETDATE() WHERE ' + @Key + ' = ' + CAST(@CustomPropertyID AS varchar(20)) + ';';
	EXEC (@sql);
END;
GO
CREATE PROCEDURE Sh_TGUpdateCustomPropertyConfig
	@v_iConfigID int,
	@v_iTrackingGroupID int,
	@v_sUser varchar(10)
AS
BEGIN
	DECLARE @Table varchar(255);
	DECLARE @Props varchar(255);
	DECLARE @Column varchar(255);
	DECLARE @sql varchar(4000);
	SELECT @Table = TableName, @Props = LEFT(TableName, LEN(TableName) - 1) + 'CustomProperties', @Column = ColumnName
	FROM ShTrackingGroups WHERE ShTrackingGroupID = @v_iTrackingGroupID;
	SET @sql = 'INSERT INTO ' + @Props + ' (' + @Column + ', ShAttributeID, TextVal, Required, CreatorID, UpdatorID) '
		+ 'SELECT t.' + @Column + ', ca.ShAttributeID, ISNULL(ca.DefaultValue, ''''), ISNULL(ca.Required, 0), ''' + @v_sUser + ''', ''' + @v_sUser + ''' '
		+ 'FROM ' + @Table + ' t INNER JOIN ShTrackingConfigEntryTypes ce ON ce.ShTrackingConfigID = t.ShTrackingConfigID '
		+ 'INNER JOIN ShTrackingConfigAttributes ca ON ca.ShTrackingConfigEntryTypeID = ce.ShTrackingConfigEntryTypeID '
		+ 'WHERE t.ShTrackingConfigID = ' + CAST(@v_iConfigID AS varchar(20)) + ' AND NOT EXISTS (SELECT 1 FROM ' + @Props + ' p WHERE p.' + @Column + ' = t.' + @Column + ' AND p.ShAttributeID = ca.ShAttributeID);';
	EXEC (@sql);
END;
GO
CREATE PROCEDURE Sh_TGBulkAssignCustomPropertyConfig
	@v_iConfigID int,
	@v_iTrackingGroupID int,
	@v_sSQL varchar(4000),
	@v_sUser varchar(10)
AS
BEGIN
	DECLARE @Table varchar(255);
	DECLARE @Props varchar(255);
	DECLARE @Column varchar(255);
	DECLARE @sql varchar(8000);
	SELECT @Table = TableName, @Props = LEFT(TableName, LEN(TableName) - 1) + 'CustomProperties', @Column = ColumnName
	FROM ShTrackingGroups WHERE ShTrackingGroupID = @v_iTrackingGroupID;
	SET @sql = 'DELETE FROM ' + @Props + ' WHERE ' + @Column + ' IN (' + @v_sSQL + '); '
		+ 'UPDATE ' + @Table + ' SET ShTrackingConfigID = ' + ISNULL(CAST(NULLIF(@v_iConfigID, -1) AS varchar(20)), 'NULL') + ' WHERE ' + @Column + ' IN (' + @v_sSQL + ');';
	EXEC (@sql);
	IF @v_iConfigID > 0
	BEGIN
		EXEC Sh_TGUpdateCustomPropertyConfig @v_iConfigID = @v_iConfigID, @v_iTrackingGroupID = @v_iTrackingGroupID, @v_sUser = @v_sUser;
	END
END;
GO
CREATE PROCEDURE Sh_TGInheritValue
	@vi_IDVal int OUTPUT,
	@vs_TextVal varchar(128) OUTPUT,
	@vi_AttributeID int OUTPUT,
	@vi_LinkID int,
	@vi_ShTrackingGroupID int,
	@vi_AttributeDefinitionID int
AS
BEGIN
	SET @vi_IDVal = NULL;
	SET @vs_TextVal = NULL;
	SET @vi_AttributeID = NULL;
	SELECT TOP 1 @vi_IDVal = v.IDVal, @vs_TextVal = v.TextVal, @vi_AttributeID = v.ShAttributeID
	FROM ShAttributeValues v
		INNER JOIN ShAttributes a ON a.ShAttributeID = v.ShAttributeID
		INNER JOIN ShTrackingValueGroups g ON g.ShTrackingValueGroupID = v.ShTrackingValueGroupID
	WHERE g.LinkID = @vi_LinkID AND g.ShTrackingGroupID = @vi_ShTrackingGroupID AND a.SystemDefinitionID = @vi_AttributeDefinitionID
	ORDER BY g.ShTrackingValueGroupID DESC;
END;
GO
