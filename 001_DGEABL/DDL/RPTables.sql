CREATE TABLE RPPresConfiguration (
	ConfigurationID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	ConfigName varchar(255) NULL,
	Description varchar(255) NULL,
	PresTypeID int NULL,
	SalesRepCount int NULL DEFAULT (0),
	SalesMgrCount int NULL DEFAULT (0),
	SalesSupCount int NULL DEFAULT (0),
	ServiceTechCount int NULL DEFAULT (0),
	ServiceMgrCount int NULL DEFAULT (0),
	ServiceDispCount int NULL DEFAULT (0),
	AdminCount int NULL DEFAULT (0),
	AdminWarehouseCount int NULL DEFAULT (0),
	Active bit NULL DEFAULT (0),
	CreatorID varchar(255) NULL,
	CreateDate datetime NULL DEFAULT (GETDATE()),
	UpdatorID varchar(255) NULL,
	LastUpdate datetime NULL DEFAULT (GETDATE())
);
GO
CREATE TABLE RPPresMappings (
	MapID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	AccountID int NULL,
	DeptID int NULL,
	ModelCategoryID int NULL,
	MeterTypeID int NULL,
	TransactionTypeID int NULL,
	PresAccountID int NULL,
	CategoryID int NULL,
	Percentage float NULL,
	ConfigurationID int NULL
);
GO
CREATE TABLE RPReportDefinitionGroupDetails (
	ReportDefinitionGroupDetailID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	ReportDefinitionGroupID int NULL,
	ReportDefinitionID int NULL,
	CrystalExportFormatID int NULL,
	CreatorID varchar(255) NULL,
	CreateDate datetime NULL DEFAULT (GETDATE()),
	UpdatorID varchar(255) NULL,
	LastUpdate datetime NULL DEFAULT (GETDATE())
);
GO
CREATE TABLE RPReportDefinitionGroups (
	ReportDefinitionGroupID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	ReportDefinitionGroup varchar(255) NULL,
	Description varchar(255) NULL,
	PrimaryReportDefinitionID int NULL,
	Active bit NULL DEFAULT (0),
	IsSystem bit NULL DEFAULT (0),
	CreatorID varchar(255) NULL,
	CreateDate datetime NULL DEFAULT (GETDATE()),
	UpdatorID varchar(255) NULL,
	LastUpdate datetime NULL DEFAULT (GETDATE())
);
GO
CREATE TABLE RPReportDefinitions (
	ReportDefinitionID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	ReportDefinition varchar(255) NULL,
	Description varchar(255) NULL,
	ReportFileName varchar(255) NULL,
	UseCustomReportFolder bit NULL DEFAULT (0),
	IsSystem bit NULL DEFAULT (0),
	CreatorID varchar(255) NULL,
	CreateDate datetime NULL DEFAULT (GETDATE()),
	UpdatorID varchar(255) NULL,
	LastUpdate datetime NULL DEFAULT (GETDATE())
);
GO
CREATE TABLE RPReportGroups (
	GroupID int NOT NULL PRIMARY KEY,
	GroupName varchar(255) NULL,
	CreatorID varchar(255) NULL,
	CreateDate datetime NULL DEFAULT (GETDATE()),
	UpdatorID varchar(255) NULL,
	LastUpdate datetime NULL DEFAULT (GETDATE())
);
GO
