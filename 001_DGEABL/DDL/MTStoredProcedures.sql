CREATE PROCEDURE MT_FormulaTemplate_Load @vi_FormulaTemplateID int
AS
BEGIN
    SELECT * FROM MTFormulaTemplates WHERE FormulaTemplateID = @vi_FormulaTemplateID;
END
GO
CREATE PROCEDURE MT_FormulaTemplates_List @vi_FormulaTemplateID int = NULL
AS
BEGIN
    SELECT * FROM MTFormulaTemplates
    WHERE @vi_FormulaTemplateID IS NULL OR FormulaTemplateID = @vi_FormulaTemplateID
    ORDER BY Description;
END
GO
CREATE PROCEDURE MT_FormulaTemplate_Insert @vi_FormulaTemplateID int OUTPUT, @vs_Description varchar(50), @vs_Formula varchar(255), @vs_UpdatorID varchar(50)
AS
BEGIN
    INSERT INTO MTFormulaTemplates (Description, Formula, CreatorID, UpdatorID, CreateDate, LastUpdate)
    VALUES (@vs_Description, LEFT(@vs_Formula, CHARINDEX(',', @vs_Formula + ',') - 1), @vs_UpdatorID, @vs_UpdatorID, GETDATE(), GETDATE());
    SET @vi_FormulaTemplateID = SCOPE_IDENTITY();
END
GO
CREATE PROCEDURE MT_FormulaTemplate_Update @vi_FormulaTemplateID int, @vs_Description varchar(50), @vs_Formula varchar(255), @vs_UpdatorID varchar(50)
AS
BEGIN
    UPDATE MTFormulaTemplates SET Description = @vs_Description, Formula = LEFT(@vs_Formula, CHARINDEX(',', @vs_Formula + ',') - 1),
        UpdatorID = @vs_UpdatorID, LastUpdate = GETDATE()
    WHERE FormulaTemplateID = @vi_FormulaTemplateID;
END
GO
CREATE PROCEDURE MT_FormulaTemplateDetails_Load @vi_FormulaTemplateDetailID int
AS
BEGIN
    SELECT * FROM MTFormulaTemplateDetails WHERE FormulaTemplateDetailID = @vi_FormulaTemplateDetailID;
END
GO
CREATE PROCEDURE MT_FormulaTemplateDetails_List @vi_FormulaTemplateID int
AS
BEGIN
    SELECT * FROM MTFormulaTemplateDetails WHERE FormulaTemplateID = @vi_FormulaTemplateID ORDER BY Sequence;
END
GO
CREATE PROCEDURE MT_FormulaTemplateDetails_Insert @vi_FormulaTemplateDetailID int OUTPUT, @vi_FormulaTemplateID int, @vi_Sequence int, @vi_MeterTypeID int, @vs_UpdatorID varchar(50)
AS
BEGIN
    INSERT INTO MTFormulaTemplateDetails (FormulaTemplateID, Sequence, MeterTypeID, CreatorID, UpdatorID, CreateDate, LastUpdate)
    VALUES (@vi_FormulaTemplateID, @vi_Sequence, @vi_MeterTypeID, @vs_UpdatorID, @vs_UpdatorID, GETDATE(), GETDATE());
    SET @vi_FormulaTemplateDetailID = SCOPE_IDENTITY();
END
GO
CREATE PROCEDURE MT_FormulaTemplateDetails_Update @vi_FormulaTemplateDetailID int, @vi_FormulaTemplateID int, @vi_Sequence int, @vi_MeterTypeID int, @vs_UpdatorID varchar(50)
AS
BEGIN
    UPDATE MTFormulaTemplateDetails SET FormulaTemplateID = @vi_FormulaTemplateID, Sequence = @vi_Sequence, MeterTypeID = @vi_MeterTypeID,
        UpdatorID = @vs_UpdatorID, LastUpdate = GETDATE()
    WHERE FormulaTemplateDetailID = @vi_FormulaTemplateDetailID;
END
GO
CREATE PROCEDURE MT_MeterTypes_Load @vi_MeterTypeID int
AS
BEGIN
    SELECT * FROM MTMeterTypes WHERE MeterTypeID = @vi_MeterTypeID;
END
GO
CREATE PROCEDURE MT_MeterTypes_List @vb_ActiveOnly bit = 0
AS
BEGIN
    SELECT * FROM MTMeterTypes WHERE @vb_ActiveOnly = 0 OR Active = 1 ORDER BY MeterType;
END
GO
CREATE PROCEDURE MT_MeterTypes_Insert @vi_MeterTypeID int OUTPUT, @vs_MeterType varchar(15), @vs_Description varchar(50), @vb_IsSystemType bit,
    @vi_Precision int, @vi_MeterTypeCategoryID int, @vb_Active bit, @vs_UpdatorID varchar(50)
AS
BEGIN
    INSERT INTO MTMeterTypes (MeterType, Description, IsSystemType, [Precision], MeterTypeCategoryID, Active, CreatorID, UpdatorID, CreateDate, LastUpdate)
    VALUES (@vs_MeterType, @vs_Description, @vb_IsSystemType, @vi_Precision, @vi_MeterTypeCategoryID, @vb_Active, @vs_UpdatorID, @vs_UpdatorID, GETDATE(), GETDATE());
    SET @vi_MeterTypeID = SCOPE_IDENTITY();
END
GO
CREATE PROCEDURE MT_MeterTypes_Update @vi_MeterTypeID int, @vs_MeterType varchar(15), @vs_Description varchar(50), @vb_IsSystemType bit,
    @vi_Precision int, @vi_MeterTypeCategoryID int, @vb_Active bit, @vs_UpdatorID varchar(50)
AS
BEGIN
    UPDATE MTMeterTypes SET MeterType = @vs_MeterType, Description = @vs_Description, IsSystemType = @vb_IsSystemType, [Precision] = @vi_Precision,
        MeterTypeCategoryID = @vi_MeterTypeCategoryID, Active = @vb_Active, UpdatorID = @vs_UpdatorID, LastUpdate = GETDATE()
    WHERE MeterTypeID = @vi_MeterTypeID;
END
GO
CREATE PROCEDURE MT_MeterTypes_Delete @vb_Success bit OUTPUT, @vi_MeterTypeID int
AS
BEGIN
    SET @vb_Success = 0;
    IF EXISTS (SELECT 1 FROM MTMeters WHERE MeterTypeID = @vi_MeterTypeID) RETURN;
    IF EXISTS (SELECT 1 FROM MTModelMeters WHERE MeterTypeID = @vi_MeterTypeID) RETURN;
    IF EXISTS (SELECT 1 FROM MTMeterTypes WHERE MeterTypeID = @vi_MeterTypeID AND IsSystemType = 1) RETURN;
    DELETE FROM MTMeterTypes WHERE MeterTypeID = @vi_MeterTypeID;
    SET @vb_Success = 1;
END
GO
CREATE PROCEDURE MT_MeterSources_Load @vi_MeterSourceID int
AS
BEGIN
    SELECT * FROM MTMeterSources WHERE MeterSourceID = @vi_MeterSourceID;
END
GO
CREATE PROCEDURE MT_MeterSources_List @vb_ActiveOnly bit = 0
AS
BEGIN
    SELECT * FROM MTMeterSources WHERE @vb_ActiveOnly = 0 OR Active = 1 ORDER BY MeterSource;
END
GO
CREATE PROCEDURE MT_MeterSources_Insert @vi_MeterSourceID int OUTPUT, @vi_MeterSource varchar(15), @vs_Description varchar(50), @vb_IsSystemSource bit,
    @vb_IsSelectable bit, @vb_Active bit, @vs_UpdatorID varchar(50)
AS
BEGIN
    INSERT INTO MTMeterSources (MeterSource, Description, IsSystemSource, IsSelectable, Active, CreatorID, UpdatorID, CreateDate, LastUpdate)
    VALUES (@vi_MeterSource, @vs_Description, @vb_IsSystemSource, @vb_IsSelectable, @vb_Active, @vs_UpdatorID, @vs_UpdatorID, GETDATE(), GETDATE());
    SET @vi_MeterSourceID = SCOPE_IDENTITY();
END
GO
CREATE PROCEDURE MT_MeterSources_Update @vi_MeterSourceID int, @vi_MeterSource varchar(15), @vs_Description varchar(50), @vb_IsSystemSource bit,
    @vb_IsSelectable bit, @vb_Active bit, @vs_UpdatorID varchar(50)
AS
BEGIN
    UPDATE MTMeterSources SET MeterSource = @vi_MeterSource, Description = @vs_Description, IsSystemSource = @vb_IsSystemSource,
        IsSelectable = @vb_IsSelectable, Active = @vb_Active, UpdatorID = @vs_UpdatorID, LastUpdate = GETDATE()
    WHERE MeterSourceID = @vi_MeterSourceID;
END
GO
CREATE PROCEDURE MT_MeterSources_Delete @vb_Success bit OUTPUT, @vi_MeterSourceID int
AS
BEGIN
    SET @vb_Success = 0;
    IF EXISTS (SELECT 1 FROM MTMeterReadingGroups WHERE MeterSourceID = @vi_MeterSourceID) RETURN;
    IF EXISTS (SELECT 1 FROM MTMeterSources WHERE MeterSourceID = @vi_MeterSourceID AND IsSystemSource = 1) RETURN;
    DELETE FROM MTMeterSources WHERE MeterSourceID = @vi_MeterSourceID;
    SET @vb_Success = 1;
END
GO
CREATE PROCEDURE MT_Meters_Load @vi_MeterID int
AS
BEGIN
    SELECT * FROM MTMeters WHERE MeterID = @vi_MeterID;
END
GO
CREATE PROCEDURE MT_Meters_List @vi_EquipmentID int, @vb_ActiveOnly bit = 0
AS
BEGIN
    SELECT * FROM MTMeters WHERE EquipmentID = @vi_EquipmentID AND (@vb_ActiveOnly = 0 OR Active = 1) ORDER BY MeterID;
END
GO
CREATE PROCEDURE MT_Meters_Insert @vi_MeterID int OUTPUT, @vi_EquipmentID int, @vi_MeterTypeID int, @vs_Description varchar(50), @vi_MeterDigits int,
    @vb_RequireReading bit, @vd_WarrantyClicks float, @vb_DoPMbyClicks bit, @vd_PMIntervalClicks float, @vd_PMDueClicks float,
    @vs_MeterFormula varchar(255), @vb_IsDefault bit, @vs_InterfaceName varchar(64), @vb_Active bit, @vd_AvgMonthlyVolume3Mo float,
    @vd_AvgMonthlyVolume6Mo float, @vd_AvgMonthlyVolume12Mo float, @vd_AvgMonthlyVolumeInstall float, @vd_MfgSuggestedMonthlyVolume float,
    @vb_IncludeInMeterRequests bit, @vd_TargetMonthlyVolume float, @vb_SequentialMeter bit, @vs_UpdatorID varchar(50)
AS
BEGIN
    INSERT INTO MTMeters (EquipmentID, MeterTypeID, Description, MeterDigits, RequireReading, WarrantyClicks, DoPMbyClicks, PMIntervalClicks,
        PMDueClicks, MeterFormula, IsDefault, InterfaceName, Active, AvgMonthlyVolume3Mo, AvgMonthlyVolume6Mo, AvgMonthlyVolume12Mo,
        AvgMonthlyVolumeInstall, MfgSuggestedMonthlyVolume, IncludeInMeterRequests, TargetMonthlyVolume, SequentialMeter,
        CreatorID, UpdatorID, CreateDate, LastUpdate)
    VALUES (@vi_EquipmentID, @vi_MeterTypeID, @vs_Description, @vi_MeterDigits, @vb_RequireReading, @vd_WarrantyClicks, @vb_DoPMbyClicks,
        @vd_PMIntervalClicks, @vd_PMDueClicks, @vs_MeterFormula, @vb_IsDefault, @vs_InterfaceName, @vb_Active, @vd_AvgMonthlyVolume3Mo,
        @vd_AvgMonthlyVolume6Mo, @vd_AvgMonthlyVolume12Mo, @vd_AvgMonthlyVolumeInstall, @vd_MfgSuggestedMonthlyVolume,
        @vb_IncludeInMeterRequests, @vd_TargetMonthlyVolume, @vb_SequentialMeter, @vs_UpdatorID, @vs_UpdatorID, GETDATE(), GETDATE());
    SET @vi_MeterID = SCOPE_IDENTITY();
END
GO
CREATE PROCEDURE MT_Meters_Update @vi_MeterID int, @vi_EquipmentID int, @vi_MeterTypeID int, @vs_Description varchar(50), @vi_MeterDigits int,
    @vb_RequireReading bit, @vd_WarrantyClicks float, @vb_DoPMbyClicks bit, @vd_PMIntervalClicks float, @vd_PMDueClicks float,
    @vs_MeterFormula varchar(255), @vb_IsDefault bit, @vs_InterfaceName varchar(64), @vb_Active bit, @vd_AvgMonthlyVolume3Mo float,
    @vd_AvgMonthlyVolume6Mo float, @vd_AvgMonthlyVolume12Mo float, @vd_AvgMonthlyVolumeInstall float, @vd_MfgSuggestedMonthlyVolume float,
    @vb_IncludeInMeterRequests bit, @vd_TargetMonthlyVolume float, @vb_SequentialMeter bit, @vs_UpdatorID varchar(50)
AS
BEGIN
    UPDATE MTMeters SET EquipmentID = @vi_EquipmentID, MeterTypeID = @vi_MeterTypeID, Description = @vs_Description, MeterDigits = @vi_MeterDigits,
        RequireReading = @vb_RequireReading, WarrantyClicks = @vd_WarrantyClicks, DoPMbyClicks = @vb_DoPMbyClicks,
        PMIntervalClicks = @vd_PMIntervalClicks, PMDueClicks = @vd_PMDueClicks, MeterFormula = @vs_MeterFormula, IsDefault = @vb_IsDefault,
        InterfaceName = @vs_InterfaceName, Active = @vb_Active, AvgMonthlyVolume3Mo = @vd_AvgMonthlyVolume3Mo,
        AvgMonthlyVolume6Mo = @vd_AvgMonthlyVolume6Mo, AvgMonthlyVolume12Mo = @vd_AvgMonthlyVolume12Mo,
        AvgMonthlyVolumeInstall = @vd_AvgMonthlyVolumeInstall, MfgSuggestedMonthlyVolume = @vd_MfgSuggestedMonthlyVolume,
        IncludeInMeterRequests = @vb_IncludeInMeterRequests, TargetMonthlyVolume = @vd_TargetMonthlyVolume, SequentialMeter = @vb_SequentialMeter,
        UpdatorID = @vs_UpdatorID, LastUpdate = GETDATE()
    WHERE MeterID = @vi_MeterID;
END
GO
CREATE PROCEDURE MT_Meters_Delete @vb_Success bit OUTPUT, @vi_MeterID int
AS
BEGIN
    SET @vb_Success = 0;
    IF EXISTS (SELECT 1 FROM MTMeterReadings WHERE MeterID = @vi_MeterID) RETURN;
    DELETE FROM MTMeters WHERE MeterID = @vi_MeterID;
    SET @vb_Success = 1;
END
GO
CREATE PROCEDURE MT_ModelMeters_Load @vi_ModelMeterID int
AS
BEGIN
    SELECT * FROM MTModelMeters WHERE ModelMeterID = @vi_ModelMeterID;
END
GO
CREATE PROCEDURE MT_ModelMeters_List @vi_ModelID int, @vb_ActiveOnly bit = 0
AS
BEGIN
    SELECT * FROM MTModelMeters WHERE ModelID = @vi_ModelID AND (@vb_ActiveOnly = 0 OR Active = 1) ORDER BY ModelMeterID;
END
GO
CREATE PROCEDURE MT_ModelMeters_Insert @vi_ModelMeterID int OUTPUT, @vi_ModelID int, @vi_MeterTypeID int, @vs_Description varchar(50), @vi_MeterDigits int,
    @vb_RequireReading bit, @vd_WarrantyClicks float, @vb_DoPMbyClicks bit, @vd_PMIntervalClicks float, @vd_PMDueClicks float,
    @vs_MeterFormula varchar(255), @vb_IsDefault bit, @vs_InterfaceName varchar(64), @vb_Active bit, @vd_AvgMonthlyVolume3Mo float,
    @vd_AvgMonthlyVolume6Mo float, @vd_AvgMonthlyVolume12Mo float, @vd_AvgMonthlyVolumeInstall float, @vd_MfgSuggestedMonthlyVolume float,
    @vb_IncludeInMeterRequests bit, @vd_TargetMonthlyVolume float, @vb_SequentialMeter bit, @vs_UpdatorID varchar(50)
AS
BEGIN
    INSERT INTO MTModelMeters (ModelID, MeterTypeID, Description, MeterDigits, RequireReading, WarrantyClicks, DoPMbyClicks, PMIntervalClicks,
        PMDueClicks, MeterFormula, IsDefault, InterfaceName, Active, AvgMonthlyVolume3Mo, AvgMonthlyVolume6Mo, AvgMonthlyVolume12Mo,
        AvgMonthlyVolumeInstall, MfgSuggestedMonthlyVolume, IncludeInMeterRequests, TargetMonthlyVolume, SequentialMeter,
        CreatorID, UpdatorID, CreateDate, LastUpdate)
    VALUES (@vi_ModelID, @vi_MeterTypeID, @vs_Description, @vi_MeterDigits, @vb_RequireReading, @vd_WarrantyClicks, @vb_DoPMbyClicks,
        @vd_PMIntervalClicks, @vd_PMDueClicks, @vs_MeterFormula, @vb_IsDefault, @vs_InterfaceName, @vb_Active, @vd_AvgMonthlyVolume3Mo,
        @vd_AvgMonthlyVolume6Mo, @vd_AvgMonthlyVolume12Mo, @vd_AvgMonthlyVolumeInstall, @vd_MfgSuggestedMonthlyVolume,
        @vb_IncludeInMeterRequests, @vd_TargetMonthlyVolume, @vb_SequentialMeter, @vs_UpdatorID, @vs_UpdatorID, GETDATE(), GETDATE());
    SET @vi_ModelMeterID = SCOPE_IDENTITY();
END
GO
CREATE PROCEDURE MT_ModelMeters_Update @vi_ModelMeterID int, @vi_ModelID int, @vi_MeterTypeID int, @vs_Description varchar(50), @vi_MeterDigits int,
    @vb_RequireReading bit, @vd_WarrantyClicks float, @vb_DoPMbyClicks bit, @vd_PMIntervalClicks float, @vd_PMDueClicks float,
    @vs_MeterFormula varchar(255), @vb_IsDefault bit, @vs_InterfaceName varchar(64), @vb_Active bit, @vd_AvgMonthlyVolume3Mo float,
    @vd_AvgMonthlyVolume6Mo float, @vd_AvgMonthlyVolume12Mo float, @vd_AvgMonthlyVolumeInstall float, @vd_MfgSuggestedMonthlyVolume float,
    @vb_IncludeInMeterRequests bit, @vd_TargetMonthlyVolume float, @vb_SequentialMeter bit, @vs_UpdatorID varchar(50)
AS
BEGIN
    UPDATE MTModelMeters SET ModelID = @vi_ModelID, MeterTypeID = @vi_MeterTypeID, Description = @vs_Description, MeterDigits = @vi_MeterDigits,
        RequireReading = @vb_RequireReading, WarrantyClicks = @vd_WarrantyClicks, DoPMbyClicks = @vb_DoPMbyClicks,
        PMIntervalClicks = @vd_PMIntervalClicks, PMDueClicks = @vd_PMDueClicks, MeterFormula = @vs_MeterFormula, IsDefault = @vb_IsDefault,
        InterfaceName = @vs_InterfaceName, Active = @vb_Active, AvgMonthlyVolume3Mo = @vd_AvgMonthlyVolume3Mo,
        AvgMonthlyVolume6Mo = @vd_AvgMonthlyVolume6Mo, AvgMonthlyVolume12Mo = @vd_AvgMonthlyVolume12Mo,
        AvgMonthlyVolumeInstall = @vd_AvgMonthlyVolumeInstall, MfgSuggestedMonthlyVolume = @vd_MfgSuggestedMonthlyVolume,
        IncludeInMeterRequests = @vb_IncludeInMeterRequests, TargetMonthlyVolume = @vd_TargetMonthlyVolume, SequentialMeter = @vb_SequentialMeter,
        UpdatorID = @vs_UpdatorID, LastUpdate = GETDATE()
    WHERE ModelMeterID = @vi_ModelMeterID;
END
GO
CREATE PROCEDURE MT_ModelMeters_Delete @vb_Success bit OUTPUT, @vi_ModelMeterID int
AS
BEGIN
    DELETE FROM MTModelMeters WHERE ModelMeterID = @vi_ModelMeterID;
    SET @vb_Success = 1;
END
GO
CREATE PROCEDURE MT_MeterInfo @vi_MeterID int
AS
BEGIN
    SELECT e.SerialNumber, e.EquipmentNumber, mo.Model, i.Description AS ItemDesc, ma.Make
    FROM MTMeters m
        INNER JOIN SCEquipments e ON e.EquipmentID = m.EquipmentID
        LEFT JOIN ICItems i ON i.ItemID = e.ItemID
        LEFT JOIN ICModels mo ON mo.ModelID = i.ModelID
        LEFT JOIN ICMakes ma ON ma.MakeID = mo.MakeID
    WHERE m.MeterID = @vi_MeterID;
END
GO
CREATE PROCEDURE MT_MeterReadingGroups_Load @vi_MeterReadingGroupID int
AS
BEGIN
    SELECT * FROM MTMeterReadingGroups WHERE MeterReadingGroupID = @vi_MeterReadingGroupID;
END
GO
CREATE PROCEDURE MT_MeterReadingGroups_List @vi_EquipmentID int
AS
BEGIN
    SELECT * FROM MTMeterReadingGroups WHERE EquipmentID = @vi_EquipmentID ORDER BY ReadingDate DESC, MeterReadingGroupID DESC;
END
GO
CREATE PROCEDURE MT_MeterReadingGroups_Insert @vi_MeterReadingGroupID int OUTPUT, @vi_EquipmentID int, @vi_MeterSourceID int, @vd_ReadingDate datetime,
    @vd_OverrideBillingDate datetime, @vi_ReferenceID int, @vs_Reference varchar(255), @vs_SubReference varchar(255), @vi_TransactionTypeID int,
    @vb_IsValid bit, @vb_UsedByWarranty bit, @vs_UpdatorID varchar(50)
AS
BEGIN
    INSERT INTO MTMeterReadingGroups (EquipmentID, MeterSourceID, ReadingDate, OverrideBillingDate, ReferenceID, Reference, SubReference,
        TransactionTypeID, IsValid, UsedByWarranty, CreatorID, UpdatorID, CreateDate, LastUpdate)
    VALUES (@vi_EquipmentID, @vi_MeterSourceID, @vd_ReadingDate, @vd_OverrideBillingDate, @vi_ReferenceID, @vs_Reference, @vs_SubReference,
        @vi_TransactionTypeID, @vb_IsValid, @vb_UsedByWarranty, @vs_UpdatorID, @vs_UpdatorID, GETDATE(), GETDATE());
    SET @vi_MeterReadingGroupID = SCOPE_IDENTITY();
END
GO
CREATE PROCEDURE MT_MeterReadingGroups_Update @vi_MeterReadingGroupID int, @vi_EquipmentID int, @vi_MeterSourceID int, @vd_ReadingDate datetime,
    @vd_OverrideBillingDate datetime, @vi_ReferenceID int, @vs_Reference varchar(255), @vs_SubReference varchar(255), @vi_TransactionTypeID int,
    @vb_IsValid bit, @vb_UsedByWarranty bit, @vs_UpdatorID varchar(50)
AS
BEGIN
    UPDATE MTMeterReadingGroups SET EquipmentID = @vi_EquipmentID, MeterSourceID = @vi_MeterSourceID, ReadingDate = @vd_ReadingDate,
        OverrideBillingDate = @vd_OverrideBillingDate, ReferenceID = @vi_ReferenceID, Reference = @vs_Reference, SubReference = @vs_SubReference,
        TransactionTypeID = @vi_TransactionTypeID, IsValid = @vb_IsValid, UsedByWarranty = @vb_UsedByWarranty, UpdatorID = @vs_UpdatorID,
        LastUpdate = GETDATE()
    WHERE MeterReadingGroupID = @vi_MeterReadingGroupID;
    IF @vb_IsValid = 0
    BEGIN
        UPDATE MTMeterReadings SET IsValid = 0, Actual = NULL WHERE MeterReadingGroupID = @vi_MeterReadingGroupID;
    END
END
GO
CREATE PROCEDURE MT_MeterReadingGroups_Delete @vi_MeterReadingGroupID int, @vs_UserID varchar(50), @vb_Success bit OUTPUT
AS
BEGIN
    SET @vb_Success = 0;
    IF EXISTS (SELECT 1 FROM MTMeterReadings r INNER JOIN SCBillingMeters b ON b.BeginMeterReadingID = r.MeterReadingID OR b.EndMeterReadingID = r.MeterReadingID
               WHERE r.MeterReadingGroupID = @vi_MeterReadingGroupID) RETURN;
    UPDATE MTMeters SET MostRecentMeterReadingID = NULL
    WHERE MostRecentMeterReadingID IN (SELECT MeterReadingID FROM MTMeterReadings WHERE MeterReadingGroupID = @vi_MeterReadingGroupID);
    DELETE FROM MTMeterReadings WHERE MeterReadingGroupID = @vi_MeterReadingGroupID;
    DELETE FROM MTMeterReadingGroups WHERE MeterReadingGroupID = @vi_MeterReadingGroupID;
    SET @vb_Success = 1;
END
GO
CREATE PROCEDURE MT_MeterReadingGroup_PostToEquipmentHistory @vi_EquipmentID int, @vi_MeterReadingGroupID int, @vd_Date datetime,
    @vs_UserID varchar(50), @vi_Mode int
AS
BEGIN
    DECLARE @Description varchar(255);
    SET @Description = CASE @vi_Mode WHEN 1 THEN 'Meter readings entered' WHEN 2 THEN 'Meter readings changed' ELSE 'Meter readings invalidated' END;
    EXEC SC_EquipmentHistory_InsertEz @vi_EquipmentID = @vi_EquipmentID, @vd_Date = @vd_Date, @vs_Description = @Description, @vs_Remarks = NULL,
        @vs_UserID = @vs_UserID, @vi_EntryTypeID = NULL, @vi_TransTypeID = NULL, @vs_TransRef = NULL, @vi_TransID = @vi_MeterReadingGroupID,
        @vi_Period = NULL;
END
GO
CREATE PROCEDURE MT_MeterReadings_Load @vi_MeterReadingID int
AS
BEGIN
    SELECT r.*, CASE WHEN EXISTS (SELECT 1 FROM SCBillingMeters b WHERE b.BeginMeterReadingID = r.MeterReadingID OR b.EndMeterReadingID = r.MeterReadingID)
        THEN 1 ELSE 0 END AS WasUsedForBilling
    FROM MTMeterReadings r WHERE r.MeterReadingID = @vi_MeterReadingID;
END
GO
CREATE PROCEDURE MT_MeterReadings_List @vi_MeterReadingGroupID int, @vb_NonOverriddenOnly bit = 0
AS
BEGIN
    SELECT r.*, CASE WHEN EXISTS (SELECT 1 FROM SCBillingMeters b WHERE b.BeginMeterReadingID = r.MeterReadingID OR b.EndMeterReadingID = r.MeterReadingID)
        THEN 1 ELSE 0 END AS WasUsedForBilling
    FROM MTMeterReadings r
    WHERE r.MeterReadingGroupID = @vi_MeterReadingGroupID AND (@vb_NonOverriddenOnly = 0 OR r.OverriddenByID IS NULL)
    ORDER BY r.MeterReadingID;
END
GO
CREATE PROCEDURE MT_MeterReadings_Insert @vi_MeterReadingID int OUTPUT, @vi_MeterReadingGroupID int, @vi_MeterID int, @vd_Display float,
    @vd_Actual float, @vd_Credits float, @vs_Remarks varchar(255), @vb_IsValidForBilling bit, @vb_IsEstimate bit, @vb_IsOverEstimate bit,
    @vi_OverriddenID int, @vb_WasReset bit, @vb_ResetValue float, @vb_IsRollOver bit, @vb_IsValid bit, @vs_UpdatorID varchar(50),
    @vb_PostGeneral bit = 1, @vb_PostToMTMeters bit = 1, @vb_PostToSCContractDetailMeters bit = 1
AS
BEGIN
    DECLARE @Required bit;
    SELECT @Required = RequireReading FROM MTMeters WHERE MeterID = @vi_MeterID;
    INSERT INTO MTMeterReadings (MeterReadingGroupID, MeterID, Display, Actual, Credits, Remarks, IsValidForBilling, IsEstimate, IsOverEstimate,
        WasReset, ResetValue, IsRollOver, IsValid, WasRequired, CreatorID, UpdatorID, CreateDate, LastUpdate)
    VALUES (@vi_MeterReadingGroupID, @vi_MeterID, @vd_Display, @vd_Actual, @vd_Credits, @vs_Remarks, @vb_IsValidForBilling, @vb_IsEstimate,
        @vb_IsOverEstimate, @vb_WasReset, @vb_ResetValue, @vb_IsRollOver, @vb_IsValid, ISNULL(@Required, 0), @vs_UpdatorID, @vs_UpdatorID,
        GETDATE(), GETDATE());
    SET @vi_MeterReadingID = SCOPE_IDENTITY();
    IF @vi_OverriddenID IS NOT NULL
    BEGIN
        UPDATE MTMeterReadings SET OverriddenByID = @vi_MeterReadingID WHERE MeterReadingID = @vi_OverriddenID;
    END
    IF @vb_PostToMTMeters = 1 AND @vb_IsValid = 1
    BEGIN
        EXEC MT_MeterReadings_PostToMeter @vi_MeterID = @vi_MeterID;
    END
END
GO
CREATE PROCEDURE MT_MeterReadings_Update @vi_MeterReadingID int, @vi_MeterReadingGroupID int, @vi_MeterID int, @vd_Display float,
    @vd_Actual float, @vd_Credits float, @vs_Remarks varchar(255), @vb_IsValidForBilling bit, @vb_IsEstimate bit, @vb_IsOverEstimate bit,
    @vi_OverriddenID int, @vb_WasReset bit, @vb_ResetValue float, @vb_IsRollOver bit, @vb_IsValid bit, @vs_UpdatorID varchar(50),
    @vb_PostGeneral bit = 1, @vb_PostToMTMeters bit = 1, @vb_PostToSCContractDetailMeters bit = 1
AS
BEGIN
    UPDATE MTMeterReadings SET MeterReadingGroupID = @vi_MeterReadingGroupID, MeterID = @vi_MeterID, Display = @vd_Display, Actual = @vd_Actual,
        Credits = @vd_Credits, Remarks = @vs_Remarks, IsValidForBilling = @vb_IsValidForBilling, IsEstimate = @vb_IsEstimate,
        IsOverEstimate = @vb_IsOverEstimate, WasReset = @vb_WasReset, ResetValue = @vb_ResetValue, IsRollOver = @vb_IsRollOver,
        IsValid = @vb_IsValid, UpdatorID = @vs_UpdatorID, LastUpdate = GETDATE()
    WHERE MeterReadingID = @vi_MeterReadingID;
    IF @vb_PostToMTMeters = 1
    BEGIN
        EXEC MT_MeterReadings_PostToMeter @vi_MeterID = @vi_MeterID;
    END
END
GO
CREATE PROCEDURE MT_MeterReadings_PostToMeter @vi_MeterID int
AS
BEGIN
    DECLARE @LastID int;
    SET @LastID = (SELECT TOP 1 r.MeterReadingID FROM MTMeterReadings r
        INNER JOIN MTMeterReadingGroups g ON g.MeterReadingGroupID = r.MeterReadingGroupID
        WHERE r.MeterID = @vi_MeterID AND r.IsValid = 1 AND r.OverriddenByID IS NULL
        ORDER BY g.ReadingDate DESC, r.MeterReadingID DESC);
    UPDATE MTMeters SET MostRecentMeterReadingID = @LastID WHERE MeterID = @vi_MeterID;
END
GO
CREATE PROCEDURE MT_MeterReadings_Delete @vi_MeterReadingID int, @vb_Success bit OUTPUT
AS
BEGIN
    DECLARE @MeterID int;
    SET @vb_Success = 0;
    IF EXISTS (SELECT 1 FROM SCBillingMeters WHERE BeginMeterReadingID = @vi_MeterReadingID OR EndMeterReadingID = @vi_MeterReadingID) RETURN;
    SELECT @MeterID = MeterID FROM MTMeterReadings WHERE MeterReadingID = @vi_MeterReadingID;
    DELETE FROM MTMeterReadings WHERE MeterReadingID = @vi_MeterReadingID;
    EXEC MT_MeterReadings_PostToMeter @vi_MeterID = @MeterID;
    SET @vb_Success = 1;
END
GO
CREATE PROCEDURE MT_MeterReadings_GetPrevious_NonEstimated @vi_MeterID int, @vd_Date datetime, @vi_MeterReadingID int,
    @rb_PrevMeterReadingID int OUTPUT, @rd_PrevDisplay decimal(18,6) OUTPUT, @rd_PrevActual decimal(18,6) OUTPUT, @rd_PrevDate datetime OUTPUT,
    @rb_PrevWasReset bit OUTPUT, @rd_PrevResetValue decimal(18,6) OUTPUT
AS
BEGIN
    SET @rb_PrevMeterReadingID = NULL;
    SELECT TOP 1 @rb_PrevMeterReadingID = r.MeterReadingID, @rd_PrevDisplay = r.Display, @rd_PrevActual = r.Actual, @rd_PrevDate = g.ReadingDate,
        @rb_PrevWasReset = r.WasReset, @rd_PrevResetValue = r.ResetValue
    FROM MTMeterReadings r INNER JOIN MTMeterReadingGroups g ON g.MeterReadingGroupID = r.MeterReadingGroupID
    WHERE r.MeterID = @vi_MeterID AND r.MeterReadingID <> ISNULL(@vi_MeterReadingID, 0) AND r.IsValid = 1 AND r.OverriddenByID IS NULL
        AND r.IsEstimate = 0 AND (g.ReadingDate < @vd_Date OR (g.ReadingDate = @vd_Date AND r.MeterReadingID < ISNULL(@vi_MeterReadingID, 0)))
    ORDER BY g.ReadingDate DESC, r.MeterReadingID DESC;
END
GO
CREATE PROCEDURE MT_MeterReadings_GetNext_NonEstimated @vi_MeterID int, @vd_Date datetime, @vi_MeterReadingID int,
    @rb_NextMeterReadingID int OUTPUT, @rd_NextDisplay decimal(18,6) OUTPUT, @rd_NextActual decimal(18,6) OUTPUT, @rd_NextDate datetime OUTPUT,
    @rb_NextWasReset bit OUTPUT, @rd_NextResetValue decimal(18,6) OUTPUT
AS
BEGIN
    SET @rb_NextMeterReadingID = NULL;
    SELECT TOP 1 @rb_NextMeterReadingID = r.MeterReadingID, @rd_NextDisplay = r.Display, @rd_NextActual = r.Actual, @rd_NextDate = g.ReadingDate,
        @rb_NextWasReset = r.WasReset, @rd_NextResetValue = r.ResetValue
    FROM MTMeterReadings r INNER JOIN MTMeterReadingGroups g ON g.MeterReadingGroupID = r.MeterReadingGroupID
    WHERE r.MeterID = @vi_MeterID AND r.MeterReadingID <> ISNULL(@vi_MeterReadingID, 0) AND r.IsValid = 1 AND r.OverriddenByID IS NULL
        AND r.IsEstimate = 0 AND (g.ReadingDate > @vd_Date OR (g.ReadingDate = @vd_Date AND r.MeterReadingID > ISNULL(@vi_MeterReadingID, 0)))
    ORDER BY g.ReadingDate, r.MeterReadingID;
END
GO
CREATE PROCEDURE MT_MeterReadings_CalcActual @vi_MeterID int, @vd_Date datetime, @vi_MeterReadingID int, @vd_Display float, @vb_IsRollover bit,
    @rd_Actual decimal(18,6) OUTPUT, @rb_BasedOnEstimated bit OUTPUT
AS
BEGIN
    DECLARE @PrevID int;
    DECLARE @PrevDisplay float;
    DECLARE @PrevActual float;
    DECLARE @PrevWasReset bit;
    DECLARE @PrevResetValue float;
    DECLARE @PrevIsEstimate bit;
    DECLARE @Digits int;
    DECLARE @Wrap float;
    SET @PrevID = NULL;
    SET @rb_BasedOnEstimated = 0;
    SELECT TOP 1 @PrevID = r.MeterReadingID, @PrevDisplay = r.Display, @PrevActual = r.Actual, @PrevWasReset = r.WasReset,
        @PrevResetValue = r.ResetValue, @PrevIsEstimate = r.IsEstimate
    FROM MTMeterReadings r INNER JOIN MTMeterReadingGroups g ON g.MeterReadingGroupID = r.MeterReadingGroupID
    WHERE r.MeterID = @vi_MeterID AND r.MeterReadingID <> ISNULL(@vi_MeterReadingID, 0) AND r.IsValid = 1 AND r.OverriddenByID IS NULL
        AND r.IsOverEstimate = 0 AND (g.ReadingDate < @vd_Date OR (g.ReadingDate = @vd_Date AND r.MeterReadingID < ISNULL(@vi_MeterReadingID, 0)))
    ORDER BY g.ReadingDate DESC, r.MeterReadingID DESC;
    IF @PrevID IS NULL OR @PrevActual IS NULL
    BEGIN
        SET @rd_Actual = @vd_Display;
        RETURN;
    END
    SET @rb_BasedOnEstimated = @PrevIsEstimate;
    IF @PrevWasReset = 1
    BEGIN
        SET @PrevDisplay = @PrevResetValue;
    END
    SET @Wrap = 0;
    IF @vb_IsRollover = 1
    BEGIN
        SELECT @Digits = MeterDigits FROM MTMeters WHERE MeterID = @vi_MeterID;
        SET @Wrap = 1;
        WHILE @Digits > 0
        BEGIN
            SET @Wrap = @Wrap * 10;
            SET @Digits = @Digits - 1;
        END
    END
    SET @rd_Actual = @PrevActual + (@vd_Display + @Wrap - @PrevDisplay);
END
GO
CREATE PROCEDURE MT_MeterReadings_Validate_Ex @vi_MeterID int, @vd_Date datetime, @vi_MeterReadingID int, @vb_IsEstimate bit, @vd_Display float,
    @vb_CalcRollover bit, @rb_IsRollover bit OUTPUT, @rd_Actual decimal(18,6) OUTPUT, @ri_Severity int OUTPUT, @rb_IsValid bit OUTPUT,
    @rb_WithinSanityCheck bit OUTPUT, @ri_SeverityType int OUTPUT,
    @ri_PrevMeterReadingID int OUTPUT, @rd_PrevDisplay decimal(18,6) OUTPUT, @rd_PrevActual decimal(18,6) OUTPUT, @rd_PrevDate datetime OUTPUT,
    @rb_PrevWasReset bit OUTPUT, @rd_PrevResetValue decimal(18,6) OUTPUT, @rb_PrevIsEstimate bit OUTPUT,
    @ri_PrevMeterReadingID_NonEst int OUTPUT, @rd_PrevDisplay_NonEst decimal(18,6) OUTPUT, @rd_PrevActual_NonEst decimal(18,6) OUTPUT,
    @rd_PrevDate_NonEst datetime OUTPUT, @rb_PrevWasReset_NonEst bit OUTPUT, @rd_PrevResetValue_NonEst decimal(18,6) OUTPUT,
    @ri_NextMeterReadingID int OUTPUT, @rd_NextDisplay decimal(18,6) OUTPUT, @rd_NextActual decimal(18,6) OUTPUT, @rd_NextDate datetime OUTPUT,
    @rb_NextWasReset bit OUTPUT, @rd_NextResetValue decimal(18,6) OUTPUT, @rb_NextIsEstimate bit OUTPUT,
    @ri_NextMeterReadingID_NonEst int OUTPUT, @rd_NextDisplay_NonEst decimal(18,6) OUTPUT, @rd_NextActual_NonEst decimal(18,6) OUTPUT,
    @rd_NextDate_NonEst datetime OUTPUT, @rb_NextWasReset_NonEst bit OUTPUT, @rd_NextResetValue_NonEst decimal(18,6) OUTPUT,
    @rd_Avg decimal(18,6) OUTPUT, @rd_EstDisplay decimal(18,6) OUTPUT, @rd_EstActual decimal(18,6) OUTPUT, @rb_EstIsRollover bit OUTPUT
AS
BEGIN
    DECLARE @Digits int;
    DECLARE @Wrap float;
    DECLARE @PrevBase float;
    DECLARE @BasedOnEst bit;
    SET @ri_Severity = 0;
    SET @ri_SeverityType = 0;
    SET @rb_WithinSanityCheck = 1;
    SET @ri_PrevMeterReadingID = NULL;
    SET @ri_NextMeterReadingID = NULL;
    SET @rd_Avg = 0;
    SET @rd_EstDisplay = 0;
    SET @rd_EstActual = 0;
    SET @rb_EstIsRollover = 0;
    SELECT @Digits = MeterDigits, @rd_Avg = AvgMonthlyVolume3Mo FROM MTMeters WHERE MeterID = @vi_MeterID;
    SELECT TOP 1 @ri_PrevMeterReadingID = r.MeterReadingID, @rd_PrevDisplay = r.Display, @rd_PrevActual = r.Actual, @rd_PrevDate = g.ReadingDate,
        @rb_PrevWasReset = r.WasReset, @rd_PrevResetValue = r.ResetValue, @rb_PrevIsEstimate = r.IsEstimate
    FROM MTMeterReadings r INNER JOIN MTMeterReadingGroups g ON g.MeterReadingGroupID = r.MeterReadingGroupID
    WHERE r.MeterID = @vi_MeterID AND r.MeterReadingID <> ISNULL(@vi_MeterReadingID, 0) AND r.IsValid = 1 AND r.OverriddenByID IS NULL
        AND (g.ReadingDate < @vd_Date OR (g.ReadingDate = @vd_Date AND r.MeterReadingID < ISNULL(@vi_MeterReadingID, 0)))
    ORDER BY g.ReadingDate DESC, r.MeterReadingID DESC;
    SELECT TOP 1 @ri_NextMeterReadingID = r.MeterReadingID, @rd_NextDisplay = r.Display, @rd_NextActual = r.Actual, @rd_NextDate = g.ReadingDate,
        @rb_NextWasReset = r.WasReset, @rd_NextResetValue = r.ResetValue, @rb_NextIsEstimate = r.IsEstimate
    FROM MTMeterReadings r INNER JOIN MTMeterReadingGroups g ON g.MeterReadingGroupID = r.MeterReadingGroupID
    WHERE r.MeterID = @vi_MeterID AND r.MeterReadingID <> ISNULL(@vi_MeterReadingID, 0) AND r.IsValid = 1 AND r.OverriddenByID IS NULL
        AND (g.ReadingDate > @vd_Date OR (g.ReadingDate = @vd_Date AND r.MeterReadingID > ISNULL(@vi_MeterReadingID, 0)))
    ORDER BY g.ReadingDate, r.MeterReadingID;
    EXEC MT_MeterReadings_GetPrevious_NonEstimated @vi_MeterID = @vi_MeterID, @vd_Date = @vd_Date, @vi_MeterReadingID = @vi_MeterReadingID,
        @rb_PrevMeterReadingID = @ri_PrevMeterReadingID_NonEst OUTPUT, @rd_PrevDisplay = @rd_PrevDisplay_NonEst OUTPUT,
        @rd_PrevActual = @rd_PrevActual_NonEst OUTPUT, @rd_PrevDate = @rd_PrevDate_NonEst OUTPUT, @rb_PrevWasReset = @rb_PrevWasReset_NonEst OUTPUT,
        @rd_PrevResetValue = @rd_PrevResetValue_NonEst OUTPUT;
    EXEC MT_MeterReadings_GetNext_NonEstimated @vi_MeterID = @vi_MeterID, @vd_Date = @vd_Date, @vi_MeterReadingID = @vi_MeterReadingID,
        @rb_NextMeterReadingID = @ri_NextMeterReadingID_NonEst OUTPUT, @rd_NextDisplay = @rd_NextDisplay_NonEst OUTPUT,
        @rd_NextActual = @rd_NextActual_NonEst OUTPUT, @rd_NextDate = @rd_NextDate_NonEst OUTPUT, @rb_NextWasReset = @rb_NextWasReset_NonEst OUTPUT,
        @rd_NextResetValue = @rd_NextResetValue_NonEst OUTPUT;
    SET @Wrap = 1;
    WHILE ISNULL(@Digits, 0) > 0
    BEGIN
        SET @Wrap = @Wrap * 10;
        SET @Digits = @Digits - 1;
    END
    IF @vd_Date > GETDATE()
    BEGIN
        SET @ri_Severity = 2;
        SET @ri_SeverityType = 5;
    END
    ELSE IF @Wrap > 1 AND @vd_Display >= @Wrap
    BEGIN
        SET @ri_Severity = 2;
        SET @ri_SeverityType = 6;
    END
    ELSE IF @ri_PrevMeterReadingID IS NOT NULL AND @rb_PrevIsEstimate = 1 AND @vd_Display < (CASE WHEN @rb_PrevWasReset = 1 THEN @rd_PrevResetValue ELSE @rd_PrevDisplay END)
        AND (@ri_PrevMeterReadingID_NonEst IS NULL OR @vd_Display >= (CASE WHEN @rb_PrevWasReset_NonEst = 1 THEN @rd_PrevResetValue_NonEst ELSE @rd_PrevDisplay_NonEst END))
    BEGIN
        SET @ri_Severity = 1;
        SET @ri_SeverityType = 2;
    END
    ELSE IF @ri_PrevMeterReadingID_NonEst IS NOT NULL AND @vb_CalcRollover = 0 AND ISNULL(@rb_IsRollover, 0) = 0
        AND @vd_Display < (CASE WHEN @rb_PrevWasReset_NonEst = 1 THEN @rd_PrevResetValue_NonEst ELSE @rd_PrevDisplay_NonEst END)
    BEGIN
        SET @ri_Severity = 2;
        SET @ri_SeverityType = 3;
    END
    ELSE IF @ri_NextMeterReadingID IS NOT NULL AND @rb_NextIsEstimate = 1 AND @vd_Display > @rd_NextDisplay
        AND (@ri_NextMeterReadingID_NonEst IS NULL OR @vd_Display <= @rd_NextDisplay_NonEst)
    BEGIN
        SET @ri_Severity = 1;
        SET @ri_SeverityType = 1;
    END
    ELSE IF @ri_NextMeterReadingID_NonEst IS NOT NULL AND @rb_NextWasReset_NonEst = 0 AND @vd_Display > @rd_NextDisplay_NonEst
    BEGIN
        SET @ri_Severity = 2;
        SET @ri_SeverityType = 4;
    END
    IF @vb_CalcRollover = 1 AND @ri_PrevMeterReadingID_NonEst IS NOT NULL
        AND @vd_Display < (CASE WHEN @rb_PrevWasReset_NonEst = 1 THEN @rd_PrevResetValue_NonEst ELSE @rd_PrevDisplay_NonEst END)
    BEGIN
        SET @rb_IsRollover = 1;
    END
    SET @rb_IsValid = CASE WHEN @ri_Severity < 2 THEN 1 ELSE 0 END;
    EXEC MT_MeterReadings_CalcActual @vi_MeterID = @vi_MeterID, @vd_Date = @vd_Date, @vi_MeterReadingID = @vi_MeterReadingID, @vd_Display = @vd_Display,
        @vb_IsRollover = @rb_IsRollover, @rd_Actual = @rd_Actual OUTPUT, @rb_BasedOnEstimated = @BasedOnEst OUTPUT;
END
GO
CREATE PROCEDURE MT_PrevIsOverEstimate @vi_MeterReadingID int, @vi_MeterID int, @vd_Actual float, @vs_ReadingDate datetime
AS
BEGIN
    UPDATE MTMeterReadings SET IsOverEstimate = 1
    WHERE MeterID = @vi_MeterID AND IsEstimate = 1 AND MeterReadingID <> @vi_MeterReadingID AND Actual > @vd_Actual
        AND MeterReadingGroupID IN (SELECT MeterReadingGroupID FROM MTMeterReadingGroups WHERE ReadingDate <= @vs_ReadingDate);
END
GO
CREATE PROCEDURE MT_NextIsOverEstimate @vi_MeterReadingID int, @vi_MeterID int, @vd_Actual float, @vs_ReadingDate datetime
AS
BEGIN
    UPDATE MTMeterReadings SET IsOverEstimate = 1
    WHERE MeterID = @vi_MeterID AND IsEstimate = 1 AND MeterReadingID <> @vi_MeterReadingID AND Actual < @vd_Actual
        AND MeterReadingGroupID IN (SELECT MeterReadingGroupID FROM MTMeterReadingGroups WHERE ReadingDate >= @vs_ReadingDate);
END
GO
CREATE PROCEDURE MT_GetMeterReadingRequestData @vs_EquipmentIDs varchar(max), @vs_EmailAddress varchar(255), @vi_ContactID int, @vb_TestMode bit = 0
AS
BEGIN
    DECLARE @AccessCode varchar(50);
    SET @AccessCode = CONVERT(varchar(50), NEWID());
    IF @vb_TestMode = 0
    BEGIN
        INSERT INTO MTReadingRequestContacts (ContactID, EmailAddress, EquipmentIDs, AccessCode, Successful, CreateDate, LastUpdate)
        VALUES (@vi_ContactID, @vs_EmailAddress, @vs_EquipmentIDs, @AccessCode, 0, GETDATE(), GETDATE());
    END
    SELECT @AccessCode AS AccessCode, e.EquipmentID, e.EquipmentNumber, e.SerialNumber, m.MeterID, mt.MeterType, m.Description,
        r.Display AS LastDisplay, g.ReadingDate AS LastReadingDate
    FROM SCEquipments e
        INNER JOIN MTMeters m ON m.EquipmentID = e.EquipmentID AND m.Active = 1 AND m.IncludeInMeterRequests = 1
        INNER JOIN MTMeterTypes mt ON mt.MeterTypeID = m.MeterTypeID
        LEFT JOIN MTMeterReadings r ON r.MeterReadingID = m.MostRecentMeterReadingID
        LEFT JOIN MTMeterReadingGroups g ON g.MeterReadingGroupID = r.MeterReadingGroupID
    WHERE ',' + REPLACE(@vs_EquipmentIDs, ' ', '') + ',' LIKE '%,' + CONVERT(varchar(20), e.EquipmentID) + ',%'
    ORDER BY e.EquipmentNumber, mt.MeterType;
END
GO
