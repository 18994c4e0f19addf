CREATE TABLE CoQueues (
	ID int NOT NULL PRIMARY KEY,
	TextID varchar(255) NULL,
	Description varchar(255) NULL,
	Object varchar(255) NULL,
	NextQueueID int NULL,
	Remarks varchar(max) NULL,
	Notify varchar(255) NULL,
	CreatorID varchar(255) NULL,
	CreateDate datetime NULL DEFAULT (GETDATE()),
	UpdatorID varchar(255) NULL,
	LastUpdate datetime NULL DEFAULT (GETDATE())
);
GO
CREATE TABLE CoQueueDetails (
	QueueID int NULL,
	ObjectID int NULL,
	CreatorID varchar(255) NULL,
	CreateDate datetime NULL DEFAULT (GETDATE())
);
GO
CREATE TABLE CoSystemCodes (
	CodeID int NOT NULL PRIMARY KEY,
	CodeType varchar(255) NULL,
	CodeName varchar(255) NULL,
	CodeDescription varchar(255) NULL
);
GO
CREATE TABLE ListDialogTypes (
	DialogType varchar(255) NOT NULL PRIMARY KEY,
	SQLFrom varchar(max) NULL
);
GO
CREATE TABLE ListDialogFilters (
	DialogType varchar(255) NULL,
	FilterName varchar(255) NULL,
	FilterString varchar(max) NULL,
	Complex bit NULL DEFAULT (0)
);
GO
CREATE TABLE WebCustomLinks (
	WebCustomLinkID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	WebCustomLinkName varchar(255) NULL,
	WebCustomLinkDisplayName varchar(255) NULL,
	WebCustomLink varchar(max) NULL,
	Active bit NULL DEFAULT (0),
	CreatorID varchar(255) NULL,
	CreateDate datetime NULL DEFAULT (GETDATE()),
	UpdatorID varchar(255) NULL,
	LastUpdate datetime NULL DEFAULT (GETDATE())
);
GO
CREATE SCHEMA currency;
GO
CREATE TABLE currency.ExchangeRates (
	FromIsoCode varchar(3) NOT NULL,
	ToIsoCode varchar(3) NOT NULL,
	Date datetime NOT NULL,
	Rate float NULL
);
GO
-- Registry, counters, users, groups and rights
CREATE TABLE CoRegKeys (
    KeyID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    ParentID int NOT NULL DEFAULT (0),
    Name varchar(255) NOT NULL
);
CREATE INDEX IX_CoRegKeys_ParentID_Name ON CoRegKeys (ParentID, Name);
GO
CREATE TABLE CoRegValues (
    RegValueID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    KeyID int NOT NULL,
    Name varchar(255) NOT NULL,
    Type char(1) NOT NULL DEFAULT ('S'),
    Value varchar(max) NULL
);
CREATE INDEX IX_CoRegValues_KeyID_Name ON CoRegValues (KeyID, Name);
GO
CREATE TABLE CoCounters (
    CounterID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    TableName varchar(128) NOT NULL,
    ColumnName varchar(128) NOT NULL,
    Counter int NOT NULL DEFAULT (0)
);
CREATE INDEX IX_CoCounters_TableName_ColumnName ON CoCounters (TableName, ColumnName);
GO
CREATE TABLE CoUsers (
    UserID varchar(50) NOT NULL PRIMARY KEY,
    UserName varchar(100) NULL,
    Password varchar(255) NULL,
    EncType int NOT NULL DEFAULT (0),
    Active bit NOT NULL DEFAULT (1),
    RequireStrongPassword bit NOT NULL DEFAULT (0),
    RequireLoginPasswordChange bit NOT NULL DEFAULT (0),
    PasswordAgeLimitDays int NULL,
    PasswordExpirationDate datetime NULL,
    CreatorID varchar(50) NULL,
    CreateDate datetime NOT NULL DEFAULT (GETDATE()),
    UpdatorID varchar(50) NULL,
    LastUpdate datetime NOT NULL DEFAULT (GETDATE())
);
GO
CREATE TABLE CoProtectedData (
    ProtectedDataID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    Category int NOT NULL,
    DataKey varchar(255) NOT NULL,
    EncType int NOT NULL,
    ProtectedValue varchar(255) NULL
);
CREATE INDEX IX_CoProtectedData_Category_DataKey ON CoProtectedData (Category, DataKey);
GO
CREATE TABLE CoGroups (
    GroupID varchar(50) NOT NULL PRIMARY KEY,
    Description varchar(255) NULL,
    Active bit NOT NULL DEFAULT (1),
    CreatorID varchar(50) NULL,
    CreateDate datetime NOT NULL DEFAULT (GETDATE()),
    UpdatorID varchar(50) NULL,
    LastUpdate datetime NOT NULL DEFAULT (GETDATE())
);
GO
CREATE TABLE CoUserGroups (
    UserGroupID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    UserID varchar(50) NOT NULL,
    GroupID varchar(50) NOT NULL,
    CreatorID varchar(50) NULL,
    CreateDate datetime NOT NULL DEFAULT (GETDATE()),
    UpdatorID varchar(50) NULL,
    LastUpdate datetime NOT NULL DEFAULT (GETDATE())
);
CREATE INDEX IX_CoUserGroups_UserID ON CoUserGroups (UserID);
GO
CREATE TABLE CoGroupRights (
    GroupRightID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    GroupID varchar(50) NOT NULL,
    SecuredObjectID varchar(50) NOT NULL,
    Rights int NOT NULL DEFAULT (0),
    CreatorID varchar(50) NULL,
    CreateDate datetime NOT NULL DEFAULT (GETDATE()),
    UpdatorID varchar(50) NULL,
    LastUpdate datetime NOT NULL DEFAULT (GETDATE())
);
CREATE INDEX IX_CoGroupRights_GroupID ON CoGroupRights (GroupID, SecuredObjectID);
GO
CREATE TABLE CoUserRights (
    UserRightID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    UserID varchar(50) NOT NULL,
    SecuredObjectID varchar(50) NOT NULL,
    Rights int NOT NULL DEFAULT (0),
    Denials int NOT NULL DEFAULT (0),
    CreatorID varchar(50) NULL,
    CreateDate datetime NOT NULL DEFAULT (GETDATE()),
    UpdatorID varchar(50) NULL,
    LastUpdate datetime NOT NULL DEFAULT (GETDATE())
);
CREATE INDEX IX_CoUserRights_UserID ON CoUserRights (UserID, SecuredObjectID);
GO
CREATE TABLE CoSecuredObjects (
    SecuredObjectID varchar(50) NOT NULL PRIMARY KEY,
    Description varchar(255) NULL,
    Rights int NOT NULL DEFAULT (0)
);
GO
CREATE TABLE CoSecurityResourceRights (
    SecurityResourceRightID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    FormID int NOT NULL,
    Description varchar(255) NULL,
    ModifyRightsFlag bigint NOT NULL DEFAULT (0),
    ViewRightsFlag bigint NOT NULL DEFAULT (0)
);
CREATE INDEX IX_CoSecurityResourceRights_FormID ON CoSecurityResourceRights (FormID);
GO
CREATE TABLE CoUserGroupsSecurityResourceRights (
    UserGroupsSecurityResourceRightID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    GroupID varchar(50) NOT NULL,
    ResourceRightsFlag bigint NOT NULL
);
CREATE INDEX IX_CoUserGroupsSecurityResourceRights_GroupID ON CoUserGroupsSecurityResourceRights (GroupID);
GO
CREATE TABLE CoUserBranches (
    UserBranchID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    UserID varchar(50) NOT NULL,
    BranchID int NOT NULL
);
CREATE INDEX IX_CoUserBranches_UserID ON CoUserBranches (UserID);
GO
-- The administrator and the Admins group; CreateCompany gives Admins the Rights of every secured object (63: select, insert, update, delete, void, post).
INSERT INTO CoUsers (UserID, UserName, Password, EncType, Active, RequireStrongPassword, RequireLoginPasswordChange, CreatorID, UpdatorID) VALUES ('Admin', 'Administrator', '', 0, 1, 0, 0, 'Admin', 'Admin');
INSERT INTO CoGroups (GroupID, Description, Active, CreatorID, UpdatorID) VALUES ('Admins', 'Administrators', 1, 'Admin', 'Admin');
INSERT INTO CoUserGroups (UserID, GroupID, CreatorID, UpdatorID) VALUES ('Admin', 'Admins', 'Admin', 'Admin');
INSERT INTO CoSecuredObjects (SecuredObjectID, Description, Rights) VALUES ('APCreditMemos', 'APCreditMemos', 63);
INSERT INTO CoSecuredObjects (SecuredObjectID, Description, Rights) VALUES ('APDebitMemos', 'APDebitMemos', 63);
INSERT INTO CoSecuredObjects (SecuredObjectID, Description, Rights) VALUES ('APInvoices', 'APInvoices', 63);
INSERT INTO CoSecuredObjects (SecuredObjectID, Description, Rights) VALUES ('APOrderTos', 'APOrderTos', 63);
INSERT INTO CoSecuredObjects (SecuredObjectID, Description, Rights) VALUES ('APPayments', 'APPayments', 63);
INSERT INTO CoSecuredObjects (SecuredObjectID, Description, Rights) VALUES ('APRefunds', 'APRefunds', 63);
INSERT INTO CoSecuredObjects (SecuredObjectID, Description, Rights) VALUES ('APVendors', 'APVendors', 63);
INSERT INTO CoSecuredObjects (SecuredObjectID, Description, Rights) VALUES ('ARCategories', 'ARCategories', 63);
INSERT INTO CoSecuredObjects (SecuredObjectID, Description, Rights) VALUES ('ARCreditMemos', 'ARCreditMemos', 63);
INSERT INTO CoSecuredObjects (SecuredObjectID, Description, Rights) VALUES ('ARCustomers', 'ARCustomers', 63);
INSERT INTO CoSecuredObjects (SecuredObjectID, Description, Rights) VALUES ('ARDebitMemos', 'ARDebitMemos', 63);
INSERT INTO CoSecuredObjects (SecuredObjectID, Description, Rights) VALUES ('ARFinCharges', 'ARFinCharges', 63);
INSERT INTO CoSecuredObjects (SecuredObjectID, Description, Rights) VALUES ('ARInvoices', 'ARInvoices', 63);
INSERT INTO CoSecuredObjects (SecuredObjectID, Description, Rights) VALUES ('ARPriceLevels', 'ARPriceLevels', 63);
INSERT INTO CoSecuredObjects (SecuredObjectID, Description, Rights) VALUES ('ARProcessChargeAccounts', 'ARProcessChargeAccounts', 63);
INSERT INTO CoSecuredObjects (SecuredObjectID, Description, Rights) VALUES ('ARReceipts', 'ARReceipts', 63);
INSERT INTO CoSecuredObjects (SecuredObjectID, Description, Rights) VALUES ('ARRefunds', 'ARRefunds', 63);
INSERT INTO CoSecuredObjects (SecuredObjectID, Description, Rights) VALUES ('AutoSerializeNumberOverride', 'AutoSerializeNumberOverride', 63);
INSERT INTO CoSecuredObjects (SecuredObjectID, Description, Rights) VALUES ('CBAccounts', 'CBAccounts', 63);
INSERT INTO CoSecuredObjects (SecuredObjectID, Description, Rights) VALUES ('CBCharges', 'CBCharges', 63);
INSERT INTO CoSecuredObjects (SecuredObjectID, Description, Rights) VALUES ('CBDeposits', 'CBDeposits', 63);
INSERT INTO CoSecuredObjects (SecuredObjectID, Description, Rights) VALUES ('CBInstantCheck', 'CBInstantCheck', 63);
INSERT INTO CoSecuredObjects (SecuredObjectID, Description, Rights) VALUES ('CBInterest', 'CBInterest', 63);
INSERT INTO CoSecuredObjects (SecuredObjectID, Description, Rights) VALUES ('CBPayments', 'CBPayments', 63);
INSERT INTO CoSecuredObjects (SecuredObjectID, Description, Rights) VALUES ('CBReceipts', 'CBReceipts', 63);
INSERT INTO CoSecuredObjects (SecuredObjectID, Description, Rights) VALUES ('CBTransfers', 'CBTransfers', 63);
INSERT INTO CoSecuredObjects (SecuredObjectID, Description, Rights) VALUES ('CBWithdrawals', 'CBWithdrawals', 63);
INSERT INTO CoSecuredObjects (SecuredObjectID, Description, Rights) VALUES ('CMActivities', 'CMActivities', 63);
INSERT INTO CoSecuredObjects (SecuredObjectID, Description, Rights) VALUES ('CMCategories', 'CMCategories', 63);
INSERT INTO CoSecuredObjects (SecuredObjectID, Description, Rights) VALUES ('CMContactTypes', 'CMContactTypes', 63);
INSERT INTO CoSecuredObjects (SecuredObjectID, Description, Rights) VALUES ('CMContacts', 'CMContacts', 63);
INSERT INTO CoSecuredObjects (SecuredObjectID, Description, Rights) VALUES ('CoGroups', 'CoGroups', 63);
INSERT INTO CoSecuredObjects (SecuredObjectID, Description, Rights) VALUES ('CoUsers', 'CoUsers', 63);
INSERT INTO CoSecuredObjects (SecuredObjectID, Description, Rights) VALUES ('GLAccounts', 'GLAccounts', 63);
INSERT INTO CoSecuredObjects (SecuredObjectID, Description, Rights) VALUES ('GLAssetCodes', 'GLAssetCodes', 63);
INSERT INTO CoSecuredObjects (SecuredObjectID, Description, Rights) VALUES ('GLAssetDeprCodes', 'GLAssetDeprCodes', 63);
INSERT INTO CoSecuredObjects (SecuredObjectID, Description, Rights) VALUES ('GLAssetJournal', 'GLAssetJournal', 63);
INSERT INTO CoSecuredObjects (SecuredObjectID, Description, Rights) VALUES ('GLAssets', 'GLAssets', 63);
INSERT INTO CoSecuredObjects (SecuredObjectID, Description, Rights) VALUES ('GLBudgets', 'GLBudgets', 63);
INSERT INTO CoSecuredObjects (SecuredObjectID, Description, Rights) VALUES ('GLDepts', 'GLDepts', 63);
INSERT INTO CoSecuredObjects (SecuredObjectID, Description, Rights) VALUES ('GLJournal', 'GLJournal', 63);
INSERT INTO CoSecuredObjects (SecuredObjectID, Description, Rights) VALUES ('GLStandards', 'GLStandards', 63);
INSERT INTO CoSecuredObjects (SecuredObjectID, Description, Rights) VALUES ('ICAdjustmentCodes', 'ICAdjustmentCodes', 63);
INSERT INTO CoSecuredObjects (SecuredObjectID, Description, Rights) VALUES ('ICAdjustments', 'ICAdjustments', 63);
INSERT INTO CoSecuredObjects (SecuredObjectID, Description, Rights) VALUES ('ICBarCodes', 'ICBarCodes', 63);
INSERT INTO CoSecuredObjects (SecuredObjectID, Description, Rights) VALUES ('ICBins', 'ICBins', 63);
INSERT INTO CoSecuredObjects (SecuredObjectID, Description, Rights) VALUES ('ICCategories', 'ICCategories', 63);
INSERT INTO CoSecuredObjects (SecuredObjectID, Description, Rights) VALUES ('ICEquipmentCodes', 'ICEquipmentCodes', 63);
INSERT INTO CoSecuredObjects (SecuredObjectID, Description, Rights) VALUES ('ICExpenseCodes', 'ICExpenseCodes', 63);
INSERT INTO CoSecuredObjects (SecuredObjectID, Description, Rights) VALUES ('ICInventoryCodes', 'ICInventoryCodes', 63);
INSERT INTO CoSecuredObjects (SecuredObjectID, Description, Rights) VALUES ('ICItems', 'ICItems', 63);
INSERT INTO CoSecuredObjects (SecuredObjectID, Description, Rights) VALUES ('ICJobs', 'ICJobs', 63);
INSERT INTO CoSecuredObjects (SecuredObjectID, Description, Rights) VALUES ('ICMakes', 'ICMakes', 63);
INSERT INTO CoSecuredObjects (SecuredObjectID, Description, Rights) VALUES ('ICManufacturing', 'ICManufacturing', 63);
INSERT INTO CoSecuredObjects (SecuredObjectID, Description, Rights) VALUES ('ICModels', 'ICModels', 63);
INSERT INTO CoSecuredObjects (SecuredObjectID, Description, Rights) VALUES ('ICPhysInv', 'ICPhysInv', 63);
INSERT INTO CoSecuredObjects (SecuredObjectID, Description, Rights) VALUES ('ICPickets', 'ICPickets', 63);
INSERT INTO CoSecuredObjects (SecuredObjectID, Description, Rights) VALUES ('ICRefurbishing', 'ICRefurbishing', 63);
INSERT INTO CoSecuredObjects (SecuredObjectID, Description, Rights) VALUES ('ICRequests', 'ICRequests', 63);
INSERT INTO CoSecuredObjects (SecuredObjectID, Description, Rights) VALUES ('ICReturnCodes', 'ICReturnCodes', 63);
INSERT INTO CoSecuredObjects (SecuredObjectID, Description, Rights) VALUES ('ICSalesCodes', 'ICSalesCodes', 63);
INSERT INTO CoSecuredObjects (SecuredObjectID, Description, Rights) VALUES ('ICServiceCodes', 'ICServiceCodes', 63);
INSERT INTO CoSecuredObjects (SecuredObjectID, Description, Rights) VALUES ('ICTransferBulk', 'ICTransferBulk', 63);
INSERT INTO CoSecuredObjects (SecuredObjectID, Description, Rights) VALUES ('ICTransfers', 'ICTransfers', 63);
INSERT INTO CoSecuredObjects (SecuredObjectID, Description, Rights) VALUES ('ICUnits', 'ICUnits', 63);
INSERT INTO CoSecuredObjects (SecuredObjectID, Description, Rights) VALUES ('ICWarehouses', 'ICWarehouses', 63);
INSERT INTO CoSecuredObjects (SecuredObjectID, Description, Rights) VALUES ('ICWorkOrders', 'ICWorkOrders', 63);
INSERT INTO CoSecuredObjects (SecuredObjectID, Description, Rights) VALUES ('POOrders', 'POOrders', 63);
INSERT INTO CoSecuredObjects (SecuredObjectID, Description, Rights) VALUES ('POReceipts', 'POReceipts', 63);
INSERT INTO CoSecuredObjects (SecuredObjectID, Description, Rights) VALUES ('PRChecks', 'PRChecks', 63);
INSERT INTO CoSecuredObjects (SecuredObjectID, Description, Rights) VALUES ('PREmployees', 'PREmployees', 63);
INSERT INTO CoSecuredObjects (SecuredObjectID, Description, Rights) VALUES ('PRPayments', 'PRPayments', 63);
INSERT INTO CoSecuredObjects (SecuredObjectID, Description, Rights) VALUES ('PRTimeCards', 'PRTimeCards', 63);
INSERT INTO CoSecuredObjects (SecuredObjectID, Description, Rights) VALUES ('PRTimeClock', 'PRTimeClock', 63);
INSERT INTO CoSecuredObjects (SecuredObjectID, Description, Rights) VALUES ('PSRegisters', 'PSRegisters', 63);
INSERT INTO CoSecuredObjects (SecuredObjectID, Description, Rights) VALUES ('RMAOrders', 'RMAOrders', 63);
INSERT INTO CoSecuredObjects (SecuredObjectID, Description, Rights) VALUES ('RPReportCategories', 'RPReportCategories', 63);
INSERT INTO CoSecuredObjects (SecuredObjectID, Description, Rights) VALUES ('RTVOrders', 'RTVOrders', 63);
INSERT INTO CoSecuredObjects (SecuredObjectID, Description, Rights) VALUES ('RTVShipments', 'RTVShipments', 63);
INSERT INTO CoSecuredObjects (SecuredObjectID, Description, Rights) VALUES ('SA', 'SA', 63);
INSERT INTO CoSecuredObjects (SecuredObjectID, Description, Rights) VALUES ('SCAccruals', 'SCAccruals', 63);
INSERT INTO CoSecuredObjects (SecuredObjectID, Description, Rights) VALUES ('SCBillCodes', 'SCBillCodes', 63);
INSERT INTO CoSecuredObjects (SecuredObjectID, Description, Rights) VALUES ('SCBillingCycles', 'SCBillingCycles', 63);
INSERT INTO CoSecuredObjects (SecuredObjectID, Description, Rights) VALUES ('SCBillingLaborCodes', 'SCBillingLaborCodes', 63);
INSERT INTO CoSecuredObjects (SecuredObjectID, Description, Rights) VALUES ('SCBillingPartsCoverageCodes', 'SCBillingPartsCoverageCodes', 63);
INSERT INTO CoSecuredObjects (SecuredObjectID, Description, Rights) VALUES ('SCBillingSupplyCoverageCodes', 'SCBillingSupplyCoverageCodes', 63);
INSERT INTO CoSecuredObjects (SecuredObjectID, Description, Rights) VALUES ('SCBillingTravelCodes', 'SCBillingTravelCodes', 63);
INSERT INTO CoSecuredObjects (SecuredObjectID, Description, Rights) VALUES ('SCBillings', 'SCBillings', 63);
INSERT INTO CoSecuredObjects (SecuredObjectID, Description, Rights) VALUES ('SCCallTypes', 'SCCallTypes', 63);
INSERT INTO CoSecuredObjects (SecuredObjectID, Description, Rights) VALUES ('SCCalls', 'SCCalls', 63);
INSERT INTO CoSecuredObjects (SecuredObjectID, Description, Rights) VALUES ('SCCancelCodes', 'SCCancelCodes', 63);
INSERT INTO CoSecuredObjects (SecuredObjectID, Description, Rights) VALUES ('SCContractAdjustmentCodes', 'SCContractAdjustmentCodes', 63);
INSERT INTO CoSecuredObjects (SecuredObjectID, Description, Rights) VALUES ('SCContractBillGroups', 'SCContractBillGroups', 63);
INSERT INTO CoSecuredObjects (SecuredObjectID, Description, Rights) VALUES ('SCContracts', 'SCContracts', 63);
INSERT INTO CoSecuredObjects (SecuredObjectID, Description, Rights) VALUES ('SCEquipments', 'SCEquipments', 63);
INSERT INTO CoSecuredObjects (SecuredObjectID, Description, Rights) VALUES ('SCIncompleteCodes', 'SCIncompleteCodes', 63);
INSERT INTO CoSecuredObjects (SecuredObjectID, Description, Rights) VALUES ('SCInterruptCodes', 'SCInterruptCodes', 63);
INSERT INTO CoSecuredObjects (SecuredObjectID, Description, Rights) VALUES ('SCMeterSources', 'SCMeterSources', 63);
INSERT INTO CoSecuredObjects (SecuredObjectID, Description, Rights) VALUES ('SCOverageTables', 'SCOverageTables', 63);
INSERT INTO CoSecuredObjects (SecuredObjectID, Description, Rights) VALUES ('SCProblemCodes', 'SCProblemCodes', 63);
INSERT INTO CoSecuredObjects (SecuredObjectID, Description, Rights) VALUES ('SCRepairCodes', 'SCRepairCodes', 63);
INSERT INTO CoSecuredObjects (SecuredObjectID, Description, Rights) VALUES ('SCReports', 'SCReports', 63);
INSERT INTO CoSecuredObjects (SecuredObjectID, Description, Rights) VALUES ('SCSLACodes', 'SCSLACodes', 63);
INSERT INTO CoSecuredObjects (SecuredObjectID, Description, Rights) VALUES ('SCTechnicians', 'SCTechnicians', 63);
INSERT INTO CoSecuredObjects (SecuredObjectID, Description, Rights) VALUES ('SCTerritories', 'SCTerritories', 63);
INSERT INTO CoSecuredObjects (SecuredObjectID, Description, Rights) VALUES ('SHAttributes', 'SHAttributes', 63);
INSERT INTO CoSecuredObjects (SecuredObjectID, Description, Rights) VALUES ('SHChangeOrderStatuses', 'SHChangeOrderStatuses', 63);
INSERT INTO CoSecuredObjects (SecuredObjectID, Description, Rights) VALUES ('SHChangeOrderTypes', 'SHChangeOrderTypes', 63);
INSERT INTO CoSecuredObjects (SecuredObjectID, Description, Rights) VALUES ('SHChangeOrders', 'SHChangeOrders', 63);
INSERT INTO CoSecuredObjects (SecuredObjectID, Description, Rights) VALUES ('SHEntryTypes', 'SHEntryTypes', 63);
INSERT INTO CoSecuredObjects (SecuredObjectID, Description, Rights) VALUES ('SHMessages', 'SHMessages', 63);
INSERT INTO CoSecuredObjects (SecuredObjectID, Description, Rights) VALUES ('SHReportGroups', 'SHReportGroups', 63);
INSERT INTO CoSecuredObjects (SecuredObjectID, Description, Rights) VALUES ('SHTerms', 'SHTerms', 63);
INSERT INTO CoSecuredObjects (SecuredObjectID, Description, Rights) VALUES ('SOCreditMemos', 'SOCreditMemos', 63);
INSERT INTO CoSecuredObjects (SecuredObjectID, Description, Rights) VALUES ('SODebitMemos', 'SODebitMemos', 63);
INSERT INTO CoSecuredObjects (SecuredObjectID, Description, Rights) VALUES ('SOFulfills', 'SOFulfills', 63);
INSERT INTO CoSecuredObjects (SecuredObjectID, Description, Rights) VALUES ('SOInvoices', 'SOInvoices', 63);
INSERT INTO CoSecuredObjects (SecuredObjectID, Description, Rights) VALUES ('SOOrders', 'SOOrders', 63);
INSERT INTO CoSecuredObjects (SecuredObjectID, Description, Rights) VALUES ('SOPickets', 'SOPickets', 63);
INSERT INTO CoSecuredObjects (SecuredObjectID, Description, Rights) VALUES ('SOQuotes', 'SOQuotes', 63);
INSERT INTO CoSecuredObjects (SecuredObjectID, Description, Rights) VALUES ('SOShipments', 'SOShipments', 63);
INSERT INTO CoSecuredObjects (SecuredObjectID, Description, Rights) VALUES ('ShAgents', 'ShAgents', 63);
INSERT INTO CoSecuredObjects (SecuredObjectID, Description, Rights) VALUES ('ShOnHoldCodes', 'ShOnHoldCodes', 63);
INSERT INTO CoSecuredObjects (SecuredObjectID, Description, Rights) VALUES ('ShShipMethods', 'ShShipMethods', 63);
INSERT INTO CoSecuredObjects (SecuredObjectID, Description, Rights) VALUES ('ShTaxAuthorities', 'ShTaxAuthorities', 63);
INSERT INTO CoSecuredObjects (SecuredObjectID, Description, Rights) VALUES ('ShTrackingConfigsEQH', 'ShTrackingConfigsEQH', 63);
INSERT INTO CoSecuredObjects (SecuredObjectID, Description, Rights) VALUES ('ShTrackingConfigsLIST', 'ShTrackingConfigsLIST', 63);
INSERT INTO CoSecuredObjects (SecuredObjectID, Description, Rights) VALUES ('TMDeviceTypes', 'TMDeviceTypes', 63);
INSERT INTO CoSecuredObjects (SecuredObjectID, Description, Rights) VALUES ('WebCustomLinks', 'WebCustomLinks', 63);
GO
