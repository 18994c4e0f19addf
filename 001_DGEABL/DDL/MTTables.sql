CREATE TABLE MTFormulaTemplateDetails (
    FormulaTemplateDetailID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    FormulaTemplateID int NULL,
    Sequence int NULL DEFAULT (0),
    MeterTypeID int NULL,
    CreatorID varchar(50) NULL,
    UpdatorID varchar(50) NULL,
    CreateDate datetime NULL DEFAULT (GETDATE()),
    LastUpdate datetime NULL DEFAULT (GETDATE())
);
GO
CREATE TABLE MTFormulaTemplates (
    FormulaTemplateID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    Description varchar(50) NULL,
    Formula varchar(255) NULL,
    CreatorID varchar(50) NULL,
    UpdatorID varchar(50) NULL,
    CreateDate datetime NULL DEFAULT (GETDATE()),
    LastUpdate datetime NULL DEFAULT (GETDATE())
);
GO
CREATE TABLE MTMeterReadingGroups (
    MeterReadingGroupID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    Reference varchar(255) NULL,
    IsValid bit NULL DEFAULT (0),
    ReadingDate datetime NULL,
    EquipmentID int NULL,
    MeterSourceID int NULL,
    OverrideBillingDate datetime NULL,
    ReferenceID int NULL,
    SubReference varchar(255) NULL,
    TransactionTypeID int NULL,
    UsedByWarranty bit NULL DEFAULT (0),
    MeterReadingID int NULL,
    CreatorID varchar(50) NULL,
    UpdatorID varchar(50) NULL,
    CreateDate datetime NULL DEFAULT (GETDATE()),
    LastUpdate datetime NULL DEFAULT (GETDATE())
);
GO
CREATE TABLE MTMeterReadings (
    MeterReadingID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    MeterReadingGroupID int NULL,
    Actual float NULL DEFAULT (0),
    IsValid bit NULL DEFAULT (0),
    IsValidForBilling bit NULL DEFAULT (0),
    MeterID int NULL,
    Display float NULL DEFAULT (0),
    IsEstimate bit NULL DEFAULT (0),
    IsRollOver bit NULL DEFAULT (0),
    WasReset bit NULL DEFAULT (0),
    ResetValue float NULL DEFAULT (0),
    IsOverEstimate bit NULL DEFAULT (0),
    OverriddenByID int NULL,
    Credits float NULL DEFAULT (0),
    Remarks varchar(255) NULL,
    WasRequired bit NULL DEFAULT (0),
    WasUsedForBilling bit NULL DEFAULT (0),
    Value float NULL DEFAULT (0),
    CreatorID varchar(50) NULL,
    UpdatorID varchar(50) NULL,
    CreateDate datetime NULL DEFAULT (GETDATE()),
    LastUpdate datetime NULL DEFAULT (GETDATE())
);
GO
CREATE TABLE MTMeters (
    MeterID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    EquipmentID int NULL,
    MeterTypeID int NULL,
    PMDueClicks float NULL DEFAULT (0),
    PMIntervalClicks float NULL DEFAULT (0),
    DoPMbyClicks bit NULL DEFAULT (0),
    MeterDigits int NULL DEFAULT (0),
    RequireReading bit NULL DEFAULT (0),
    WarrantyClicks float NULL DEFAULT (0),
    MeterFormula varchar(255) NULL,
    IsDefault bit NULL DEFAULT (0),
    InterfaceName varchar(64) NULL,
    AvgMonthlyVolume3Mo float NULL DEFAULT (0),
    AvgMonthlyVolume6Mo float NULL DEFAULT (0),
    AvgMonthlyVolume12Mo float NULL DEFAULT (0),
    AvgMonthlyVolumeInstall float NULL DEFAULT (0),
    MfgSuggestedMonthlyVolume float NULL DEFAULT (0),
    TargetMonthlyVolume float NULL DEFAULT (0),
    MostRecentMeterReadingID int NULL,
    IncludeInMeterRequests bit NULL DEFAULT (0),
    SequentialMeter bit NULL DEFAULT (0),
    ModelMeterID int NULL,
    Description varchar(50) NULL,
    Active bit NULL DEFAULT (0),
    CreatorID varchar(50) NULL,
    UpdatorID varchar(50) NULL,
    CreateDate datetime NULL DEFAULT (GETDATE()),
    LastUpdate datetime NULL DEFAULT (GETDATE())
);
GO
CREATE TABLE MTMeterSources (
    MeterSourceID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    MeterSource varchar(15) NULL,
    Description varchar(50) NULL,
    Active bit NULL DEFAULT (0),
    CreatorID varchar(50) NULL,
    UpdatorID varchar(50) NULL,
    LastUpdate datetime NULL DEFAULT (GETDATE()),
    IsSystemSource bit NULL DEFAULT (0),
    IsSelectable bit NULL DEFAULT (0),
    CreateDate datetime NULL DEFAULT (GETDATE())
);
GO
CREATE TABLE MTMeterTypes (
    MeterTypeID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    MeterType varchar(15) NULL,
    Description varchar(50) NULL,
    IsSystemType bit NULL DEFAULT (0),
    [Precision] int NULL DEFAULT (0),
    MeterTypeCategoryID int NULL,
    Active bit NULL DEFAULT (0),
    CreatorID varchar(50) NULL,
    UpdatorID varchar(50) NULL,
    CreateDate datetime NULL DEFAULT (GETDATE()),
    LastUpdate datetime NULL DEFAULT (GETDATE())
);
GO
CREATE TABLE MTModelMeters (
    ModelMeterID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    TargetMonthlyVolume float NULL DEFAULT (0),
    ModelID int NULL,
    MeterTypeID int NULL,
    Description varchar(50) NULL,
    MeterDigits int NULL DEFAULT (0),
    RequireReading bit NULL DEFAULT (0),
    WarrantyClicks float NULL DEFAULT (0),
    DoPMbyClicks bit NULL DEFAULT (0),
    PMIntervalClicks float NULL DEFAULT (0),
    PMDueClicks float NULL DEFAULT (0),
    MeterFormula varchar(255) NULL,
    IsDefault bit NULL DEFAULT (0),
    InterfaceName varchar(64) NULL,
    Active bit NULL DEFAULT (0),
    AvgMonthlyVolume3Mo float NULL DEFAULT (0),
    AvgMonthlyVolume6Mo float NULL DEFAULT (0),
    AvgMonthlyVolume12Mo float NULL DEFAULT (0),
    AvgMonthlyVolumeInstall float NULL DEFAULT (0),
    MfgSuggestedMonthlyVolume float NULL DEFAULT (0),
    IncludeInMeterRequests bit NULL DEFAULT (0),
    SequentialMeter bit NULL DEFAULT (0),
    CreatorID varchar(50) NULL,
    UpdatorID varchar(50) NULL,
    CreateDate datetime NULL DEFAULT (GETDATE()),
    LastUpdate datetime NULL DEFAULT (GETDATE())
);
GO
CREATE TABLE MTReadingRequestContacts (
    ReadingRequestContactID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    AccessCode varchar(50) NULL,
    ContactID int NULL,
    EmailAddress varchar(255) NULL,
    EquipmentIDs varchar(max) NULL,
    Successful bit NULL DEFAULT (0),
    CreatorID varchar(50) NULL,
    UpdatorID varchar(50) NULL,
    CreateDate datetime NULL DEFAULT (GETDATE()),
    LastUpdate datetime NULL DEFAULT (GETDATE())
);
GO
