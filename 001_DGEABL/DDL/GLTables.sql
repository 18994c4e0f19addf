CREATE TABLE GLAccountTypes (
	AccountTypeID int NOT NULL PRIMARY KEY,
	AccountType varchar(255) NULL,
	AccountClass varchar(50) NULL
);
GO
CREATE TABLE GLAccounts (
	AccountID int NOT NULL PRIMARY KEY,
	AccountNumber varchar(255) NULL,
	AccountName varchar(255) NULL,
	AccountTypeID int NULL,
	AcctProtectionTypeID int NULL,
	ShTrackingConfigID int NULL,
	Balance money NULL DEFAULT (0),
	Remarks varchar(max) NULL,
	Active bit NULL DEFAULT (0),
	NoteID int NULL,
	NoteFlag int NULL DEFAULT (0),
	CreatorID varchar(255) NULL,
	CreateDate datetime NULL DEFAULT (GETDATE()),
	UpdatorID varchar(255) NULL,
	LastUpdate datetime NULL DEFAULT (GETDATE())
);
GO
CREATE TABLE GLAccountCustomProperties (
	AccountCustomPropertyID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	AccountID int NULL,
	ShAttributeID int NULL,
	IDVal int NULL,
	TextVal varchar(max) NULL,
	Required bit NULL DEFAULT (0),
	CreatorID varchar(255) NULL,
	CreateDate datetime NULL DEFAULT (GETDATE()),
	UpdatorID varchar(255) NULL,
	LastUpdate datetime NULL DEFAULT (GETDATE())
);
GO
CREATE TABLE GLDepts (
	DeptID int NOT NULL PRIMARY KEY,
	DeptNumber varchar(255) NULL,
	DeptName varchar(255) NULL,
	Remarks varchar(max) NULL,
	Active bit NULL DEFAULT (0),
	NoteID int NULL,
	NoteFlag int NULL DEFAULT (0),
	CreatorID varchar(255) NULL,
	CreateDate datetime NULL DEFAULT (GETDATE()),
	UpdatorID varchar(255) NULL,
	LastUpdate datetime NULL DEFAULT (GETDATE())
);
GO
CREATE TABLE GLDivisions (
	DivisionID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	DivisionNumber varchar(255) NULL,
	DivisionName varchar(255) NULL,
	IsMainDivision bit NULL DEFAULT (0),
	Active bit NULL DEFAULT (0),
	NoteID int NULL,
	NoteFlag int NULL DEFAULT (0),
	CreatorID varchar(255) NULL,
	CreateDate datetime NULL DEFAULT (GETDATE()),
	UpdatorID varchar(255) NULL,
	LastUpdate datetime NULL DEFAULT (GETDATE())
);
GO
CREATE TABLE GLBranches (
	BranchID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	BranchNumber varchar(255) NULL,
	BranchName varchar(255) NULL,
	BranchNameExternal varchar(255) NULL,
	MainBranch bit NULL DEFAULT (0),
	Remarks varchar(max) NULL,
	Address varchar(255) NULL,
	City varchar(255) NULL,
	State varchar(255) NULL,
	Zip varchar(255) NULL,
	Country varchar(255) NULL,
	County varchar(255) NULL,
	Address_MapPoint varchar(255) NULL,
	City_MapPoint varchar(255) NULL,
	State_MapPoint varchar(255) NULL,
	Zip_MapPoint varchar(255) NULL,
	Phone1 varchar(255) NULL,
	Phone2 varchar(255) NULL,
	Fax varchar(255) NULL,
	EIN varchar(255) NULL,
	BillCodeID int NULL,
	CustomerID int NULL,
	Active bit NULL DEFAULT (0),
	DefaultWarehouseID int NULL,
	PreAssemblyWarehouseID int NULL,
	PostAssemblyWarehouseID int NULL,
	DropShipWarehouseID int NULL,
	ReturnsWarehouseID int NULL,
	ReturnsUVWarehouseID int NULL,
	RTVWarehouseID int NULL,
	DisposalWarehouseID int NULL,
	DefaultARBranchID int NULL,
	DefaultAPBranchID int NULL,
	DefaultPORemitBranchID int NULL,
	rptLogoID int NULL,
	rptMsgID int NULL,
	rptShowHeader bit NULL DEFAULT (0),
	rptShowFooter bit NULL DEFAULT (0),
	TimeZoneCodeID int NULL,
	SLACodeID int NULL,
	AllowQueueing int NULL DEFAULT (0),
	SalesInvoiceCopies int NULL DEFAULT (0),
	ServiceInvoiceCopies int NULL DEFAULT (0),
	ContractInvoiceCopies int NULL DEFAULT (0),
	MiscChargeInvoiceCopies int NULL DEFAULT (0),
	AutoApproveQueue bit NULL DEFAULT (0),
	QueuePrintInvoices bit NULL DEFAULT (0),
	QueueEmailInvoices bit NULL DEFAULT (0),
	SendZeroDollarInvoices bit NULL DEFAULT (0),
	SendCreditMemos bit NULL DEFAULT (0),
	SendRebillings bit NULL DEFAULT (0),
	PurchaseOrderCopies int NULL DEFAULT (0),
	AutoApprovePOQueue bit NULL DEFAULT (0),
	QueuePrintPOOrders bit NULL DEFAULT (0),
	QueueEmailPOOrders bit NULL DEFAULT (0),
	QueueExportPOOrders bit NULL DEFAULT (0),
	SendZeroDollarPOOrders bit NULL DEFAULT (0),
	SendCreditPOOrders bit NULL DEFAULT (0),
	NoteID int NULL,
	NoteFlag int NULL DEFAULT (0),
	CreatorID varchar(255) NULL,
	CreateDate datetime NULL DEFAULT (GETDATE()),
	UpdatorID varchar(255) NULL,
	LastUpdate datetime NULL DEFAULT (GETDATE())
);
GO
CREATE TABLE GLBranchWarehouses (
	BranchID int NULL,
	TypeID int NULL,
	LinkID int NULL,
	WarehouseID int NULL,
	CreatorID varchar(255) NULL,
	CreateDate datetime NULL DEFAULT (GETDATE()),
	UpdatorID varchar(255) NULL,
	LastUpdate datetime NULL DEFAULT (GETDATE())
);
GO
CREATE TABLE GLBalanceSheetGroups (
	BalanceSheetGroupID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	BalanceSheetGroupNumber varchar(255) NULL,
	BalanceSheetGroupName varchar(255) NULL,
	GLReceivableAccountID int NULL,
	GLPayableAccountID int NULL,
	IsMainBalanceSheetGroup bit NULL DEFAULT (0),
	Active bit NULL DEFAULT (0),
	NoteID int NULL,
	NoteFlag int NULL DEFAULT (0),
	CreatorID varchar(255) NULL,
	CreateDate datetime NULL DEFAULT (GETDATE()),
	UpdatorID varchar(255) NULL,
	LastUpdate datetime NULL DEFAULT (GETDATE())
);
GO
CREATE TABLE GLBalanceSheetGroupDetails (
	BalanceSheetGroupDetailID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	BalanceSheetGroupID int NULL,
	BranchID int NULL,
	DivisionID int NULL,
	CreatorID varchar(255) NULL,
	CreateDate datetime NULL DEFAULT (GETDATE()),
	UpdatorID varchar(255) NULL,
	LastUpdate datetime NULL DEFAULT (GETDATE())
);
GO
CREATE TABLE GLJournal (
	JournalID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	Module varchar(50) NULL,
	Source varchar(255) NULL,
	Reference varchar(255) NULL,
	Description varchar(255) NULL,
	Date datetime NULL,
	DatePeriod int NULL,
	Period int NULL,
	Reversing bit NULL DEFAULT (0),
	ReversingID int NULL,
	CloseYear bit NULL DEFAULT (0),
	Void bit NULL DEFAULT (0),
	VoidID int NULL,
	TransactionTypeID int NULL,
	ReduceIntercompanyBalances bit NULL DEFAULT (0),
	DBFileHeaderID int NOT NULL DEFAULT (1),
	CreatorID varchar(255) NULL,
	CreateDate datetime NULL DEFAULT (GETDATE()),
	UpdatorID varchar(255) NULL,
	LastUpdate datetime NULL DEFAULT (GETDATE())
);
GO
CREATE TABLE GLJournalDetails (
	JournalID int NOT NULL,
	DetailID int NOT NULL,
	Description varchar(255) NULL,
	GLID int NULL,
	DeptID int NULL,
	BranchID int NULL,
	DivisionID int NULL,
	BalanceSheetGroupID int NULL,
	IntercompanyBalanceSheetGroupID int NULL,
	CustomerID int NULL,
	JobID int NULL,
	Amount money NULL DEFAULT (0),
	CreatorID varchar(255) NULL,
	CreateDate datetime NULL DEFAULT (GETDATE()),
	UpdatorID varchar(255) NULL,
	LastUpdate datetime NULL DEFAULT (GETDATE()),
	CONSTRAINT PK_GLJournalDetails PRIMARY KEY (JournalID, DetailID)
);
GO
CREATE TABLE GLBudgets (
	BudgetID int NOT NULL PRIMARY KEY,
	BudgetNumber varchar(255) NULL,
	BudgetName varchar(255) NULL,
	Remarks varchar(max) NULL,
	Active bit NULL DEFAULT (0),
	CreatorID varchar(255) NULL,
	CreateDate datetime NULL DEFAULT (GETDATE()),
	UpdatorID varchar(255) NULL,
	LastUpdate datetime NULL DEFAULT (GETDATE())
);
GO
CREATE TABLE GLBudgetDetails (
	BudgetID int NULL,
	GLID int NULL,
	Period int NULL,
	DeptID int NULL,
	Amount money NULL,
	CreatorID varchar(255) NULL,
	CreateDate datetime NULL DEFAULT (GETDATE()),
	UpdatorID varchar(255) NULL,
	LastUpdate datetime NULL DEFAULT (GETDATE())
);
GO
CREATE TABLE GLStandards (
	StandardID int NOT NULL PRIMARY KEY,
	StandardNumber varchar(255) NULL,
	Source varchar(255) NULL,
	Reference varchar(255) NULL,
	Description varchar(255) NULL,
	Reversing bit NULL DEFAULT (0),
	PostingCycleID int NULL,
	NextDate datetime NULL,
	EndDate datetime NULL,
	AllowEAgentPosting bit NULL DEFAULT (0),
	TargetDay int NULL,
	CreatorID varchar(255) NULL,
	CreateDate datetime NULL DEFAULT (GETDATE()),
	UpdatorID varchar(255) NULL,
	LastUpdate datetime NULL DEFAULT (GETDATE())
);
GO
CREATE TABLE GLStandardDetails (
	StandardID int NULL,
	DetailID int NULL,
	Description varchar(255) NULL,
	GLID int NULL,
	DeptID int NULL,
	BranchID int NULL,
	DivisionID int NULL,
	BalanceSheetGroupID int NULL,
	Amount money NULL,
	CustomerID int NULL,
	JobID int NULL,
	CreatorID varchar(255) NULL,
	CreateDate datetime NULL DEFAULT (GETDATE()),
	UpdatorID varchar(255) NULL,
	LastUpdate datetime NULL DEFAULT (GETDATE())
);
GO
CREATE TABLE GLQJournal (
	QJournalID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	StandardID int NULL,
	StandardNumber varchar(255) NULL,
	Source varchar(255) NULL,
	Reference varchar(255) NULL,
	Description varchar(255) NULL,
	Reversing bit NULL DEFAULT (0),
	AutoPost bit NULL DEFAULT (0),
	CreatorID varchar(255) NULL,
	CreateDate datetime NULL DEFAULT (GETDATE()),
	UpdatorID varchar(255) NULL,
	LastUpdate datetime NULL DEFAULT (GETDATE())
);
GO
CREATE TABLE GLQJournalDetails (
	QJournalID int NULL,
	DetailID int NULL,
	Description varchar(255) NULL,
	GLID int NULL,
	DeptID int NULL,
	BranchID int NULL,
	DivisionID int NULL,
	BalanceSheetGroupID int NULL,
	Amount money NULL,
	CustomerID int NULL,
	JobID int NULL,
	CreatorID varchar(255) NULL,
	CreateDate datetime NULL DEFAULT (GETDATE()),
	UpdatorID varchar(255) NULL,
	LastUpdate datetime NULL DEFAULT (GETDATE())
);
GO
CREATE TABLE GLDistributionCodes (
	DistributionCodeID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	DistributionCode varchar(255) NULL,
	Description varchar(255) NULL,
	Active bit NULL DEFAULT (0),
	CreatorID varchar(255) NULL,
	CreateDate datetime NULL DEFAULT (GETDATE()),
	UpdatorID varchar(255) NULL,
	LastUpdate datetime NULL DEFAULT (GETDATE())
);
GO
CREATE TABLE GLDistributionCodeDetails (
	DistributionCodeDetailID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	DistributionCodeID int NULL,
	GLID int NULL,
	DeptID int NULL,
	BranchID int NULL,
	DivisionID int NULL,
	Distribution float NULL,
	CreatorID varchar(255) NULL,
	CreateDate datetime NULL DEFAULT (GETDATE()),
	UpdatorID varchar(255) NULL,
	LastUpdate datetime NULL DEFAULT (GETDATE())
);
GO
CREATE TABLE GLAssetCodes (
	AssetCodeID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	AssetCode varchar(255) NULL,
	Description varchar(255) NULL,
	AssetDeprMethodID int NULL,
	AssetGLID int NULL,
	AccumDeprGLID int NULL,
	AssetDeprCodeID int NULL,
	DeprCycleID int NULL,
	RecoveryPeriod int NULL,
	DeprConventionID int NULL,
	Active bit NULL DEFAULT (0),
	CreatorID varchar(255) NULL,
	CreateDate datetime NULL DEFAULT (GETDATE()),
	UpdatorID varchar(255) NULL,
	LastUpdate datetime NULL DEFAULT (GETDATE())
);
GO
CREATE TABLE GLAssetDeprCodes (
	AssetDeprCodeID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	AssetDeprCode varchar(255) NULL,
	Description varchar(255) NULL,
	Active bit NULL DEFAULT (0),
	CreatorID varchar(255) NULL,
	CreateDate datetime NULL DEFAULT (GETDATE()),
	UpdatorID varchar(255) NULL,
	LastUpdate datetime NULL DEFAULT (GETDATE())
);
GO
CREATE TABLE GLAssetDeprCodeDetails (
	AssetDeprCodeID int NULL,
	GLID int NULL,
	DeptID int NULL,
	Distribution float NULL,
	CreatorID varchar(255) NULL,
	CreateDate datetime NULL DEFAULT (GETDATE()),
	UpdatorID varchar(255) NULL,
	LastUpdate datetime NULL DEFAULT (GETDATE())
);
GO
CREATE TABLE GLAssets (
	AssetID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	AssetNumber varchar(255) NULL,
	Description varchar(255) NULL,
	AssetCodeID int NULL,
	AssetDeprCodeID int NULL,
	BranchID int NULL,
	DivisionID int NULL,
	BalanceSheetGroupID int NULL,
	AcquiredDate datetime NULL,
	ActivatedDate datetime NULL,
	DisposalDate datetime NULL,
	DeprCycleID int NULL,
	LastDeprDate datetime NULL,
	NextDeprDate datetime NULL,
	DeprThruDate datetime NULL,
	EquipmentID int NULL,
	ItemID int NULL,
	SerialNumber varchar(255) NULL,
	SerialNumberID int NULL,
	Quantity float NULL,
	CostOrBasis money NULL DEFAULT (0),
	AccumDeprBook money NULL DEFAULT (0),
	AccumDeprTax money NULL DEFAULT (0),
	SalvageValue money NULL DEFAULT (0),
	MarketValue money NULL DEFAULT (0),
	RecoveryPeriodBook int NULL,
	RecoveryPeriodTax int NULL,
	Location varchar(255) NULL,
	WarehouseID int NULL,
	BinID int NULL,
	Remarks varchar(max) NULL,
	Active bit NULL DEFAULT (0),
	NoteID int NULL,
	NoteFlag int NULL DEFAULT (0),
	CreatorID varchar(255) NULL,
	CreateDate datetime NULL DEFAULT (GETDATE()),
	UpdatorID varchar(255) NULL,
	LastUpdate datetime NULL DEFAULT (GETDATE())
);
GO
CREATE TABLE GLAssetJournal (
	JournalID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	JournalNumber varchar(255) NULL,
	Type varchar(50) NULL,
	Date datetime NULL,
	DatePeriod int NULL,
	Period int NULL,
	Description varchar(255) NULL,
	TransactionTypeID int NULL,
	Void bit NULL DEFAULT (0),
	VoidID int NULL,
	GLJournalID int NULL,
	CreatorID varchar(255) NULL,
	CreateDate datetime NULL DEFAULT (GETDATE()),
	UpdatorID varchar(255) NULL,
	LastUpdate datetime NULL DEFAULT (GETDATE())
);
GO
CREATE TABLE GLAssetJournalDetails (
	JournalID int NULL,
	DetailID int NULL,
	AssetID int NULL,
	DeprFromDate datetime NULL,
	DeprToDate datetime NULL,
	Amount money NULL DEFAULT (0),
	GLID int NULL,
	BranchID int NULL,
	DivisionID int NULL,
	BalanceSheetGroupID int NULL,
	AccumDepAmount money NULL DEFAULT (0),
	AccumDepGLID int NULL,
	CreatorID varchar(255) NULL,
	CreateDate datetime NULL DEFAULT (GETDATE()),
	UpdatorID varchar(255) NULL,
	LastUpdate datetime NULL DEFAULT (GETDATE())
);
GO
CREATE TABLE GLAssetJournalDetailDists (
	DistID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	JournalID int NULL,
	DetailID int NULL,
	Amount money NULL DEFAULT (0),
	GLID int NULL,
	DeptID int NULL,
	CreatorID varchar(255) NULL,
	CreateDate datetime NULL DEFAULT (GETDATE()),
	UpdatorID varchar(255) NULL,
	LastUpdate datetime NULL DEFAULT (GETDATE())
);
GO
CREATE TABLE GLAssetLedger (
	LedgerID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	AssetID int NULL,
	JournalID int NULL,
	DetailID int NULL,
	Date datetime NULL,
	Period int NULL,
	DeprFromDate datetime NULL,
	DeprToDate datetime NULL,
	Amount money NULL DEFAULT (0),
	AccumDepAmount money NULL DEFAULT (0),
	CreatorID varchar(255) NULL,
	CreateDate datetime NULL DEFAULT (GETDATE()),
	UpdatorID varchar(255) NULL,
	LastUpdate datetime NULL DEFAULT (GETDATE())
);
GO
CREATE TABLE GLQAssetJournalDetails (
	DetailID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	AssetID int NULL,
	DeprFromDate datetime NULL,
	DeprToDate datetime NULL,
	Amount money NULL DEFAULT (0),
	GLID int NULL,
	BranchID int NULL,
	DivisionID int NULL,
	BalanceSheetGroupID int NULL,
	AccumDepAmount money NULL DEFAULT (0),
	AccumDepGLID int NULL,
	CreatorID varchar(255) NULL,
	CreateDate datetime NULL DEFAULT (GETDATE()),
	UpdatorID varchar(255) NULL,
	LastUpdate datetime NULL DEFAULT (GETDATE())
);
GO
CREATE TABLE GLQAssetJournalDetailDists (
	DetailID int NULL,
	AssetID int NULL,
	Amount money NULL DEFAULT (0),
	GLID int NULL,
	DeptID int NULL,
	CreatorID varchar(255) NULL,
	CreateDate datetime NULL DEFAULT (GETDATE()),
	UpdatorID varchar(255) NULL,
	LastUpdate datetime NULL DEFAULT (GETDATE())
);
GO
INSERT INTO GLAccountTypes (AccountTypeID, AccountType, AccountClass) VALUES (1, 'Cash', 'A');
INSERT INTO GLAccountTypes (AccountTypeID, AccountType, AccountClass) VALUES (2, 'Accounts Receivable', 'A');
INSERT INTO GLAccountTypes (AccountTypeID, AccountType, AccountClass) VALUES (3, 'Inventory', 'A');
INSERT INTO GLAccountTypes (AccountTypeID, AccountType, AccountClass) VALUES (4, 'Other Current Asset', 'A');
INSERT INTO GLAccountTypes (AccountTypeID, AccountType, AccountClass) VALUES (5, 'Fixed Asset', 'A');
INSERT INTO GLAccountTypes (AccountTypeID, AccountType, AccountClass) VALUES (6, 'Accumulated Depreciation', 'A');
INSERT INTO GLAccountTypes (AccountTypeID, AccountType, AccountClass) VALUES (7, 'Other Asset', 'A');
INSERT INTO GLAccountTypes (AccountTypeID, AccountType, AccountClass) VALUES (8, 'Accounts Payable', 'L');
INSERT INTO GLAccountTypes (AccountTypeID, AccountType, AccountClass) VALUES (9, 'Other Current Liability', 'L');
INSERT INTO GLAccountTypes (AccountTypeID, AccountType, AccountClass) VALUES (10, 'Sales Tax Payable', 'L');
INSERT INTO GLAccountTypes (AccountTypeID, AccountType, AccountClass) VALUES (11, 'Long Term Liability', 'L');
INSERT INTO GLAccountTypes (AccountTypeID, AccountType, AccountClass) VALUES (12, 'Equity', 'Q');
INSERT INTO GLAccountTypes (AccountTypeID, AccountType, AccountClass) VALUES (13, 'Capital Stock', 'Q');
INSERT INTO GLAccountTypes (AccountTypeID, AccountType, AccountClass) VALUES (14, 'Retained Earnings', 'Q');
INSERT INTO GLAccountTypes (AccountTypeID, AccountType, AccountClass) VALUES (15, 'Dividends', 'D');
INSERT INTO GLAccountTypes (AccountTypeID, AccountType, AccountClass) VALUES (16, 'Revenue', 'R');
INSERT INTO GLAccountTypes (AccountTypeID, AccountType, AccountClass) VALUES (17, 'Other Income', 'R');
INSERT INTO GLAccountTypes (AccountTypeID, AccountType, AccountClass) VALUES (18, 'Cost of Sales', 'E');
INSERT INTO GLAccountTypes (AccountTypeID, AccountType, AccountClass) VALUES (19, 'Expense', 'E');
INSERT INTO GLAccountTypes (AccountTypeID, AccountType, AccountClass) VALUES (20, 'Other Expense', 'E');
GO
