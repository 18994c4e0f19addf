CREATE TABLE ARAPReceivablePayables (
	ReceivablePayableID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	MasterReceivablePayableID int NULL,
	Reference varchar(255) NULL,
	TransactionTypeID int NULL,
	Date datetime NULL,
	Period int NULL,
	DatePeriod int NULL,
	DueDate datetime NULL,
	CustomerID int NULL,
	VendorID int NULL,
	Amount money NULL DEFAULT (0),
	TermDiscount money NULL DEFAULT (0),
	OrigUnappliedAmount money NULL DEFAULT (0),
	OpenAmount money NULL DEFAULT (0),
	CreatorID varchar(255) NULL,
	CreateDate datetime NULL DEFAULT (GETDATE()),
	UpdatorID varchar(255) NULL,
	LastUpdate datetime NULL DEFAULT (GETDATE())
);
GO
CREATE TABLE ARAPQReceivablePayables (
	ReceivablePayableID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	MasterReceivablePayableID int NULL,
	Reference varchar(255) NULL,
	TransactionTypeID int NULL,
	Date datetime NULL,
	Period int NULL,
	DatePeriod int NULL,
	DueDate datetime NULL,
	CustomerID int NULL,
	VendorID int NULL,
	Amount money NULL DEFAULT (0),
	TermDiscount money NULL DEFAULT (0),
	OrigUnappliedAmount money NULL DEFAULT (0),
	OpenAmount money NULL DEFAULT (0),
	CreatorID varchar(255) NULL,
	CreateDate datetime NULL DEFAULT (GETDATE()),
	UpdatorID varchar(255) NULL,
	LastUpdate datetime NULL DEFAULT (GETDATE())
);
GO
CREATE TABLE ARAPReceivablePayableDistributions (
	ReceivablePayableDistributionID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	ReceivablePayableID int NULL,
	GLID int NULL,
	GLTypeID int NULL,
	DistTypeID int NULL,
	BranchID int NULL,
	DivisionID int NULL,
	BalanceSheetGroupID int NULL,
	OpenAmount money NULL DEFAULT (0),
	Amount money NULL DEFAULT (0),
	TermDiscount money NULL DEFAULT (0),
	TermDiscountBaseAmount money NULL DEFAULT (0),
	Freight money NULL DEFAULT (0),
	Discount money NULL DEFAULT (0),
	Tax money NULL DEFAULT (0),
	Fee money NULL DEFAULT (0),
	SourceDetailID int NULL,
	SourceDetailID2 int NULL,
	IntercompanyGLID int NULL,
	CashbookIntercompanyGLID int NULL
);
GO
CREATE TABLE ARAPQReceivablePayableDistributions (
	ReceivablePayableDistributionID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	ReceivablePayableID int NULL,
	GLID int NULL,
	GLTypeID int NULL,
	DistTypeID int NULL,
	BranchID int NULL,
	DivisionID int NULL,
	BalanceSheetGroupID int NULL,
	OpenAmount money NULL DEFAULT (0),
	Amount money NULL DEFAULT (0),
	TermDiscount money NULL DEFAULT (0),
	TermDiscountBaseAmount money NULL DEFAULT (0),
	Freight money NULL DEFAULT (0),
	Discount money NULL DEFAULT (0),
	Tax money NULL DEFAULT (0),
	Fee money NULL DEFAULT (0),
	SourceDetailID int NULL,
	SourceDetailID2 int NULL,
	IntercompanyGLID int NULL,
	CashbookIntercompanyGLID int NULL
);
GO
CREATE TABLE ARAPReceivablePayableApplications (
	ReceivablePayableApplicationID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	ReceivablePayableID int NULL,
	ReceivablePayableDistributionID int NULL,
	MasterReceivablePayableID int NULL,
	MasterReceivablePayableDistributionID int NULL,
	DetailID int NULL,
	ApplyToReceivablePayableID int NULL,
	ApplyToReceivablePayableDistributionID int NULL,
	ApplyToBalanceSheetGroupID int NULL,
	ApplyToBranchID int NULL,
	ApplyToDivisionID int NULL,
	IntercompanyGLID int NULL,
	ApplyToIntercompanyGLID int NULL,
	GLID int NULL,
	GLTypeID int NULL,
	BranchID int NULL,
	DivisionID int NULL,
	BalanceSheetGroupID int NULL,
	SalesTaxCreditMemoID int NULL,
	TermDiscountGLID int NULL,
	TermDiscountDeptID int NULL,
	TermDiscount money NULL DEFAULT (0),
	Amount money NULL DEFAULT (0)
);
GO
CREATE TABLE ARAPQReceivablePayableApplications (
	ReceivablePayableApplicationID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	ReceivablePayableID int NULL,
	ReceivablePayableDistributionID int NULL,
	MasterReceivablePayableID int NULL,
	MasterReceivablePayableDistributionID int NULL,
	DetailID int NULL,
	ApplyToReceivablePayableID int NULL,
	ApplyToReceivablePayableDistributionID int NULL,
	ApplyToBalanceSheetGroupID int NULL,
	ApplyToBranchID int NULL,
	ApplyToDivisionID int NULL,
	IntercompanyGLID int NULL,
	ApplyToIntercompanyGLID int NULL,
	GLID int NULL,
	GLTypeID int NULL,
	BranchID int NULL,
	DivisionID int NULL,
	BalanceSheetGroupID int NULL,
	SalesTaxCreditMemoID int NULL,
	TermDiscountGLID int NULL,
	TermDiscountDeptID int NULL,
	TermDiscount money NULL DEFAULT (0),
	Amount money NULL DEFAULT (0)
);
GO
CREATE TABLE ARAPSchedule (
	ReceivablePayableID int NULL,
	NthPayment int NULL,
	DueDate datetime NULL,
	Amount money NULL,
	CreatorID varchar(255) NULL,
	CreateDate datetime NULL DEFAULT (GETDATE()),
	UpdatorID varchar(255) NULL,
	LastUpdate datetime NULL DEFAULT (GETDATE())
);
GO
CREATE TABLE ARCategories (
	CategoryID int NOT NULL PRIMARY KEY,
	Category varchar(255) NULL,
	Description varchar(255) NULL,
	Active bit NULL DEFAULT (0),
	CreatorID varchar(255) NULL,
	CreateDate datetime NULL DEFAULT (GETDATE()),
	UpdatorID varchar(255) NULL,
	LastUpdate datetime NULL DEFAULT (GETDATE())
);
GO
CREATE TABLE ARCCVaults (
	CCVaultID int NOT NULL PRIMARY KEY,
	CCVaultName varchar(255) NULL,
	CCVaultFileName varchar(255) NULL,
	ConfigureClass varchar(255) NULL,
	AccountTypeFlag int NULL
);
GO
CREATE TABLE ARMerchantServices (
	MerchantServiceID int NOT NULL PRIMARY KEY,
	MerchantService varchar(255) NULL,
	MerchantServiceFileName varchar(255) NULL,
	ConfigureClass varchar(255) NULL,
	ProcessClass varchar(255) NULL,
	AccountTypeFlag int NULL
);
GO
CREATE TABLE ARChargeMethods (
	ChargeMethodID int NOT NULL PRIMARY KEY,
	ChargeMethod varchar(255) NULL
);
GO
CREATE TABLE ARChargeAccounts (
	ChargeAccountID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	ChargeAccountTypeID int NULL,
	CustomerID int NULL,
	Name varchar(255) NULL,
	Address varchar(255) NULL,
	City varchar(255) NULL,
	State varchar(255) NULL,
	Zip varchar(255) NULL,
	Phone varchar(255) NULL,
	BnCdNumber varbinary(max) NULL,
	CardNumber varchar(255) NULL,
	ChargeAccountInfo varchar(255) NULL,
	ExpDate datetime NULL,
	SecurityCode varchar(255) NULL,
	BnRoutingNumber varbinary(max) NULL,
	RoutingNumber varchar(255) NULL,
	BankName varchar(255) NULL,
	BnPaymentAccountID varbinary(max) NULL,
	CCVaultID int NULL,
	Remarks varchar(max) NULL,
	Active bit NULL DEFAULT (0),
	CreatorID varchar(255) NULL,
	CreateDate datetime NULL DEFAULT (GETDATE()),
	UpdatorID varchar(255) NULL,
	LastUpdate datetime NULL DEFAULT (GETDATE())
);
GO
CREATE TABLE ARChargeAccountTransactions (
	ChargeAccountTransactionID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	ChargeAccountID int NULL,
	ChargeAccountTypeID int NULL,
	Name varchar(255) NULL,
	Address varchar(255) NULL,
	City varchar(255) NULL,
	State varchar(255) NULL,
	Zip varchar(255) NULL,
	Phone varchar(255) NULL,
	BnCdNumber varbinary(max) NULL,
	CardNumber varchar(255) NULL,
	ChargeAccountInfo varchar(255) NULL,
	ExpDate datetime NULL,
	SecurityCode varchar(255) NULL,
	BnRoutingNumber varbinary(max) NULL,
	RoutingNumber varchar(255) NULL,
	BankName varchar(255) NULL,
	BnPaymentAccountID varbinary(max) NULL,
	CCVaultID int NULL,
	AuthorizationNumber varchar(255) NULL,
	PNREF varchar(255) NULL,
	Results varchar(255) NULL,
	ResultCode int NULL,
	TransactionNumber varchar(255) NULL,
	DelayedAuthorization bit NULL DEFAULT (0),
	TempAmount money NULL DEFAULT (0),
	Active bit NULL DEFAULT (0),
	CreatorID varchar(255) NULL,
	CreateDate datetime NULL DEFAULT (GETDATE()),
	UpdatorID varchar(255) NULL,
	LastUpdate datetime NULL DEFAULT (GETDATE())
);
GO
CREATE TABLE ARChargeAccountTransactionReferences (
	ChargeAccountTransactionID int NULL,
	ReferenceNumber int NULL,
	ChargeType int NULL
);
GO
CREATE TABLE ARInvoiceChargeTransactions (
	InvoiceID int NULL,
	ChargeAccountTransactionID int NULL,
	SourceID int NULL,
	ScheduledDate datetime NULL
);
GO
CREATE TABLE ARReceiptChargeTransactions (
	ReceiptID int NULL,
	ChargeAccountTransactionID int NULL,
	ScheduledDate datetime NULL
);
GO
CREATE TABLE ARConsolidatedBillings (
	ConsolidatedBillingID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	CustomerID int NULL,
	BillingNumber varchar(255) NULL,
	BillingMajor varchar(255) NULL,
	BillingMinor varchar(255) NULL,
	Batch varchar(255) NULL,
	PONumber varchar(255) NULL,
	Description varchar(255) NULL,
	Date datetime NULL,
	DueDate datetime NULL,
	Freight money NULL DEFAULT (0),
	Discount money NULL DEFAULT (0),
	Amount money NULL DEFAULT (0),
	Tax money NULL DEFAULT (0),
	Total money NULL DEFAULT (0),
	ARBranchID int NULL,
	Revised bit NULL DEFAULT (0),
	Void bit NULL DEFAULT (0),
	CreatorID varchar(255) NULL,
	CreateDate datetime NULL DEFAULT (GETDATE()),
	UpdatorID varchar(255) NULL,
	LastUpdate datetime NULL DEFAULT (GETDATE())
);
GO
CREATE TABLE ARConsolidatedBillingDetails (
	ConsolidatedBillingID int NULL,
	InvoiceID int NULL,
	Void bit NULL DEFAULT (0),
	CreatorID varchar(255) NULL,
	CreateDate datetime NULL DEFAULT (GETDATE()),
	UpdatorID varchar(255) NULL,
	LastUpdate datetime NULL DEFAULT (GETDATE())
);
GO
-- An invoice is on the billing of its detail row until that row is voided (with the billing or on a revision).
CREATE TRIGGER ARConsolidatedBillingDetails_Invoice ON ARConsolidatedBillingDetails AFTER INSERT, UPDATE
AS
BEGIN
	SET NOCOUNT ON;
	UPDATE i SET ConsolidatedBillingID = CASE WHEN d.Void = 1 THEN NULL ELSE d.ConsolidatedBillingID END
	FROM ARInvoices i INNER JOIN inserted d ON d.InvoiceID = i.InvoiceID
	WHERE ISNULL(d.Void, 0) = 0 OR i.ConsolidatedBillingID = d.ConsolidatedBillingID;
END;
GO
CREATE TABLE ARCustomerTypes (
	CustomerTypeID int NOT NULL PRIMARY KEY,
	CustomerType varchar(255) NULL,
	Description varchar(255) NULL,
	DefaultPriceLevelID int NULL,
	LeasingPassThrough bit NULL DEFAULT (0),
	Active bit NULL DEFAULT (0),
	CreatorID varchar(255) NULL,
	CreateDate datetime NULL DEFAULT (GETDATE()),
	UpdatorID varchar(255) NULL,
	LastUpdate datetime NULL DEFAULT (GETDATE())
);
GO
CREATE TABLE ARCustomerAliases (
	CustomerID int NULL,
	Alias varchar(255) NULL
);
GO
CREATE TABLE ARCustomerContact (
	CustomerID int NULL,
	ContactID int NULL,
	ContactTypeID int NULL,
	WebFeatures int NULL DEFAULT (0),
	CreatorID varchar(255) NULL,
	CreateDate datetime NULL DEFAULT (GETDATE()),
	UpdatorID varchar(255) NULL,
	LastUpdate datetime NULL DEFAULT (GETDATE())
);
GO
CREATE TABLE ARCustomerCustomProperties (
	CustomerCustomPropertyID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	CustomerID int NULL,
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
CREATE TABLE ARCustomerMessages (
	MessageID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	CustomerID int NULL,
	MessageTypeID int NULL,
	Subject varchar(255) NULL,
	Message varchar(max) NULL,
	Recurring bit NULL DEFAULT (0),
	ExpDate datetime NULL,
	Active bit NULL DEFAULT (1),
	CreatorID varchar(255) NULL,
	CreateDate datetime NULL DEFAULT (GETDATE()),
	UpdatorID varchar(255) NULL,
	LastUpdate datetime NULL DEFAULT (GETDATE())
);
GO
CREATE TABLE ARCustomers (
	CustomerID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	CustomerNumber varchar(255) NULL,
	CustomerName varchar(255) NULL,
	ShTrackingConfigID int NULL,
	Attn varchar(255) NULL,
	Address varchar(255) NULL,
	City varchar(255) NULL,
	State varchar(255) NULL,
	Zip varchar(255) NULL,
	County varchar(255) NULL,
	Country varchar(255) NULL,
	Phone1 varchar(255) NULL,
	Phone2 varchar(255) NULL,
	Fax varchar(255) NULL,
	EIN varchar(255) NULL,
	Email varchar(255) NULL,
	WebSite varchar(255) NULL,
	BranchID int NULL,
	UseBillToAddress bit NULL DEFAULT (0),
	BillToAttn varchar(255) NULL,
	BillToAddress varchar(255) NULL,
	BillToCity varchar(255) NULL,
	BillToState varchar(255) NULL,
	BillToZip varchar(255) NULL,
	BillToCounty varchar(255) NULL,
	BillToCountry varchar(255) NULL,
	UseMapAddress bit NULL DEFAULT (0),
	MapAddress varchar(255) NULL,
	MapCity varchar(255) NULL,
	MapState varchar(255) NULL,
	MapZip varchar(255) NULL,
	MapCountry varchar(255) NULL,
	Miles float NULL,
	Latitude float NULL,
	Longitude float NULL,
	Prospect bit NULL DEFAULT (0),
	TermID int NULL,
	ShipMethodID int NULL,
	SalesRepID int NULL,
	CreditLimit money NULL DEFAULT (0),
	PriceLevelID int NULL,
	CustomPriceLevelID int NULL,
	DoFinCharges bit NULL DEFAULT (0),
	AdjustmentID int NULL,
	BillToID int NULL,
	LocationID int NULL,
	ShowInAllBranches bit NULL DEFAULT (0),
	TaxCodeID int NULL,
	Taxable bit NULL DEFAULT (0),
	TaxExemptCodeID int NULL,
	TaxNumber varchar(255) NULL,
	CustomerTypeID int NULL,
	BlanketPO varchar(255) NULL,
	Hold bit NULL DEFAULT (0),
	OnHoldCodeID int NULL,
	Active bit NULL DEFAULT (0),
	TechnicianID int NULL,
	TerritoryID int NULL,
	AllowAutoOnHoldUpdates bit NULL DEFAULT (0),
	EnableCustomPricing bit NULL DEFAULT (0),
	RequirePONum bit NULL DEFAULT (0),
	WarnOnPODuplicate bit NULL DEFAULT (0),
	InheritParentCustomPrices bit NULL DEFAULT (0),
	ARContactID int NULL,
	InvoiceMethod int NULL,
	EquipmentContactID int NULL,
	EquipmentShipToContactID int NULL,
	DecisionContactID int NULL,
	MeterContactID int NULL,
	AllowAutoMeterRequests bit NULL DEFAULT (0),
	ChargeMethodID int NULL,
	ARRepID int NULL,
	SLACodeID int NULL,
	TimeZoneCodeID int NULL,
	ConsolidatedBillingEnabled bit NULL DEFAULT (0),
	ConsolidatedBillingMinBillingAmount money NULL,
	ConsolidatedBillingFlag int NULL,
	ConsolidatedBillingDefaultMin money NULL,
	ConsolidatedBillingCycleID int NULL,
	ConsolidatedBillingNextBillingDate datetime NULL,
	HideBillToOrdersEinfo bit NULL DEFAULT (0),
	SendStatements bit NULL DEFAULT (0),
	OnSiteWarehouseID int NULL,
	WebCustomLinkID int NULL,
	CompanyCustomer bit NULL DEFAULT (0),
	Invoices money NULL DEFAULT (0),
	Unapplied money NULL DEFAULT (0),
	Orders money NULL DEFAULT (0),
	DBFileHeaderID int NULL DEFAULT (1),
	Remarks varchar(max) NULL,
	NoteID int NULL,
	NoteFlag int NULL DEFAULT (0),
	CreatorID varchar(255) NULL,
	CreateDate datetime NULL DEFAULT (GETDATE()),
	UpdatorID varchar(255) NULL,
	LastUpdate datetime NULL DEFAULT (GETDATE())
);
GO
CREATE TABLE ARPriceLevels (
	PriceLevelID int NOT NULL PRIMARY KEY,
	PriceLevel varchar(255) NULL,
	Description varchar(255) NULL,
	DefPrice bit NULL DEFAULT (0),
	BasePriceLevelID int NULL,
	MasterBasePriceLevelID int NULL,
	HierarchyLevel int NULL,
	CustomerID int NULL,
	ItemID int NULL,
	Remarks varchar(max) NULL,
	Active bit NULL DEFAULT (0),
	CreatorID varchar(255) NULL,
	CreateDate datetime NULL DEFAULT (GETDATE()),
	UpdatorID varchar(255) NULL,
	LastUpdate datetime NULL DEFAULT (GETDATE())
);
GO
CREATE TABLE ARSalesReps (
	SalesRepID int NOT NULL PRIMARY KEY,
	Remarks varchar(max) NULL,
	Active bit NULL DEFAULT (0),
	CreatorID varchar(255) NULL,
	CreateDate datetime NULL DEFAULT (GETDATE()),
	UpdatorID varchar(255) NULL,
	LastUpdate datetime NULL DEFAULT (GETDATE())
);
GO
CREATE TABLE ARSalesRepOutCostCodes (
	SalesRepOutCostCodeID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	SalesRepID int NULL,
	OutCostCodeID int NULL,
	StartDate datetime NULL,
	ExpDate datetime NULL,
	CreatorID varchar(255) NULL,
	CreateDate datetime NULL DEFAULT (GETDATE()),
	UpdatorID varchar(255) NULL,
	LastUpdate datetime NULL DEFAULT (GETDATE())
);
GO
CREATE TABLE ARInvoices (
	InvoiceID int NOT NULL PRIMARY KEY,
	InvoiceNumber varchar(255) NULL,
	Type varchar(50) NULL,
	CustomerID int NULL,
	BillToID int NULL,
	LocationID int NULL,
	ApplyToID int NULL,
	MasterInvoiceID int NULL,
	Description varchar(255) NULL,
	Date datetime NULL,
	DatePeriod int NULL,
	Period int NULL,
	PONumber varchar(255) NULL,
	TermID int NULL,
	TermDiscountRate float NULL DEFAULT (0),
	TermDiscountDate datetime NULL,
	TermDiscount money NULL DEFAULT (0),
	DueDate datetime NULL,
	Total money NULL DEFAULT (0),
	AdjTotal money NULL DEFAULT (0),
	Discount money NULL DEFAULT (0),
	Tax money NULL DEFAULT (0),
	Due money NULL DEFAULT (0),
	ReceivablePayableID int NULL,
	SalesRepID int NULL,
	MailToName varchar(255) NULL,
	MailToAttn varchar(255) NULL,
	MailToAddress varchar(255) NULL,
	MailToCity varchar(255) NULL,
	MailToState varchar(255) NULL,
	MailToZip varchar(255) NULL,
	MailToCountry varchar(255) NULL,
	ShipToName varchar(255) NULL,
	ShipToAttn varchar(255) NULL,
	ShipToAddress varchar(255) NULL,
	ShipToCity varchar(255) NULL,
	ShipToState varchar(255) NULL,
	ShipToZip varchar(255) NULL,
	ShipToCountry varchar(255) NULL,
	Remarks varchar(max) NULL DEFAULT (''),
	DiscountRate float NULL DEFAULT (0),
	DiscountGLID int NULL,
	DiscountDeptID int NULL,
	FreightGLID int NULL,
	FreightDeptID int NULL,
	Freight money NULL DEFAULT (0),
	FreightTaxFlag int NULL DEFAULT (0),
	FreightTaxFlagID int NULL,
	TaxCodeID int NULL,
	Taxable bit NULL DEFAULT (0),
	TaxExemptCodeID int NULL,
	GLID int NULL,
	Module varchar(50) NULL,
	Source varchar(255) NULL,
	Reference varchar(255) NULL,
	ChargeMethodID int NULL,
	ChargeAccountInfo varchar(255) NULL,
	BranchID int NULL,
	ARBranchID int NULL,
	Consolidate bit NULL DEFAULT (0),
	ConsolidatedBillingID int NULL,
	TransactionTypeID int NULL,
	OrderedByContactID int NULL,
	SendContactID int NULL,
	SendMethodID int NULL,
	PrimaryReportDefinitionID int NULL,
	Posted bit NULL DEFAULT (0),
	Void bit NULL DEFAULT (0),
	VoidID int NULL,
	NoteID int NULL,
	NoteFlag int NULL DEFAULT (0),
	NoteCount int NULL DEFAULT (0),
	CreatorID varchar(255) NULL,
	CreateDate datetime NULL DEFAULT (GETDATE()),
	UpdatorID varchar(255) NULL,
	LastUpdate datetime NULL DEFAULT (GETDATE())
);
GO
CREATE TABLE ARInvoiceUserFields (
	InvoiceID int NULL,
	UserStr1 varchar(255) NULL,
	UserStr2 varchar(255) NULL
);
GO
CREATE TABLE ARInvoiceDetails (
	InvoiceID int NULL,
	DetailID int NULL,
	Description varchar(255) NULL,
	GLID int NULL,
	DeptID int NULL,
	BranchID int NULL,
	DivisionID int NULL,
	BalanceSheetGroupID int NULL,
	Amount money NULL DEFAULT (0),
	TaxFlagID int NULL,
	TaxFlag int NULL DEFAULT (0),
	TaxCodeID int NULL,
	Taxable bit NULL DEFAULT (0),
	TaxExemptCodeID int NULL,
	CostGLID int NULL,
	CostDeptID int NULL,
	CostAppliedGLID int NULL,
	CostAppliedDeptID int NULL,
	CostAppliedDivisionID int NULL,
	CostAppliedBalanceSheetGroupID int NULL,
	Cost money NULL DEFAULT (0),
	LineNumber varchar(255) NULL,
	CreatorID varchar(255) NULL,
	CreateDate datetime NULL DEFAULT (GETDATE()),
	UpdatorID varchar(255) NULL,
	LastUpdate datetime NULL DEFAULT (GETDATE())
);
GO
CREATE TABLE ARInvoiceTaxDetails (
	InvoiceID int NULL,
	DetailID int NULL,
	TaxAuthorityID int NULL,
	Rate float NULL,
	TaxFlags int NULL,
	TaxFlagID int NULL,
	TaxCodeID int NULL,
	TaxExemptCodeID int NULL,
	InvoiceExceptionID int NULL,
	ItemUnitExceptionID int NULL,
	TaxFlagExceptionID int NULL,
	BranchID int NULL,
	DivisionID int NULL,
	BalanceSheetGroupID int NULL,
	Taxed money NULL DEFAULT (0),
	NonTaxed money NULL DEFAULT (0),
	DetailType int NULL,
	Amount money NULL DEFAULT (0),
	GLID int NULL,
	Taxable bit NULL DEFAULT (0),
	CreatorID varchar(255) NULL,
	CreateDate datetime NULL DEFAULT (GETDATE()),
	UpdatorID varchar(255) NULL,
	LastUpdate datetime NULL DEFAULT (GETDATE())
);
GO
CREATE TABLE ARInvoiceCategories (
	InvoiceID int NULL,
	DetailID int NULL,
	CategoryID int NULL,
	CreatorID varchar(255) NULL,
	CreateDate datetime NULL DEFAULT (GETDATE()),
	UpdatorID varchar(255) NULL,
	LastUpdate datetime NULL DEFAULT (GETDATE())
);
GO
CREATE TABLE ARInvoiceSalesReps (
	InvoiceID int NULL,
	DetailID int NULL,
	SalesRepID int NULL,
	CreatorID varchar(255) NULL,
	CreateDate datetime NULL DEFAULT (GETDATE()),
	UpdatorID varchar(255) NULL,
	LastUpdate datetime NULL DEFAULT (GETDATE())
);
GO
CREATE TABLE ARInvoiceReportDefinitionGroupDetails (
	InvoiceReportDefinitionGroupDetailID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	InvoiceID int NULL,
	ReportDefinitionID int NULL,
	CrystalExportFormatID int NULL,
	CreatorID varchar(255) NULL,
	CreateDate datetime NULL DEFAULT (GETDATE()),
	UpdatorID varchar(255) NULL,
	LastUpdate datetime NULL DEFAULT (GETDATE())
);
GO
CREATE TABLE ARInvoiceNotes (
	NoteID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	Note varchar(max) NULL,
	CreatorID varchar(255) NULL,
	CreateDate datetime NULL DEFAULT (GETDATE()),
	UpdatorID varchar(255) NULL,
	LastUpdate datetime NULL DEFAULT (GETDATE())
);
GO
CREATE TABLE ARInvoiceNoteDetails (
	NoteDetailID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	NoteID int NULL,
	Note varchar(max) NULL,
	TypeID int NULL,
	CreatorID varchar(255) NULL,
	CreateDate datetime NULL DEFAULT (GETDATE()),
	UpdatorID varchar(255) NULL,
	LastUpdate datetime NULL DEFAULT (GETDATE())
);
GO
CREATE TABLE ARReceipts (
	ReceiptID int NOT NULL PRIMARY KEY,
	ReceiptNumber varchar(255) NULL,
	Type varchar(50) NULL,
	SubType varchar(50) NULL,
	CustomerID int NULL,
	Date datetime NULL,
	DatePeriod int NULL,
	Period int NULL,
	Method varchar(255) NULL,
	Description varchar(255) NULL,
	TransactionTypeID int NULL,
	CheckNumber varchar(255) NULL,
	CheckDate datetime NULL,
	CardNumber varchar(255) NULL,
	ChargeAccountInfo varchar(255) NULL,
	CardExpDate datetime NULL,
	EFTReference varchar(255) NULL,
	GLID int NULL,
	Amount money NULL DEFAULT (0),
	UnappliedGLID int NULL,
	FeeGLID int NULL,
	FeeDeptID int NULL,
	Fee money NULL DEFAULT (0),
	ReceivablePayableID int NULL,
	OpenAmount money NULL DEFAULT (0),
	Unapplied money NULL DEFAULT (0),
	AppliedID int NULL,
	AppliedReceivablePayableID int NULL,
	Module varchar(50) NULL,
	Source varchar(255) NULL,
	Reference varchar(255) NULL,
	BranchID int NULL,
	DivisionID int NULL,
	BalanceSheetGroupID int NULL,
	CashbookBalanceSheetGroupID int NULL,
	Posted bit NULL DEFAULT (0),
	VoidID int NULL,
	NoteID int NULL,
	NoteFlag int NULL DEFAULT (0),
	NoteCount int NULL DEFAULT (0),
	Remarks varchar(max) NULL DEFAULT (''),
	CreatorID varchar(255) NULL,
	CreateDate datetime NULL DEFAULT (GETDATE()),
	UpdatorID varchar(255) NULL,
	LastUpdate datetime NULL DEFAULT (GETDATE())
);
GO
CREATE TABLE ARReceiptDetails (
	ReceiptID int NULL,
	DetailID int NULL,
	InvoiceID int NULL,
	ApplyToReceiptID int NULL,
	GLID int NULL,
	Amount money NULL DEFAULT (0),
	TermDiscountGLID int NULL,
	TermDiscountDeptID int NULL,
	TermDiscount money NULL DEFAULT (0),
	SalesTaxCreditMemoID int NULL,
	CreatorID varchar(255) NULL,
	CreateDate datetime NULL DEFAULT (GETDATE()),
	UpdatorID varchar(255) NULL,
	LastUpdate datetime NULL DEFAULT (GETDATE())
);
GO
CREATE TABLE ARReceiptNotes (
	NoteID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	Note varchar(max) NULL,
	CreatorID varchar(255) NULL,
	CreateDate datetime NULL DEFAULT (GETDATE()),
	UpdatorID varchar(255) NULL,
	LastUpdate datetime NULL DEFAULT (GETDATE())
);
GO
CREATE TABLE ARReceiptNoteDetails (
	NoteDetailID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	NoteID int NULL,
	Note varchar(max) NULL,
	TypeID int NULL,
	CreatorID varchar(255) NULL,
	CreateDate datetime NULL DEFAULT (GETDATE()),
	UpdatorID varchar(255) NULL,
	LastUpdate datetime NULL DEFAULT (GETDATE())
);
GO
CREATE TABLE ARFinCharges (
	FinChargeID int NOT NULL PRIMARY KEY,
	Date datetime NULL,
	DatePeriod int NULL,
	Period int NULL,
	Batch varchar(255) NULL,
	GLID int NULL,
	CreditGLID int NULL,
	CreditDeptID int NULL,
	MinCharge money NULL DEFAULT (0),
	MaxCharge money NULL DEFAULT (0),
	AnnualRate float NULL,
	PeriodicRate float NULL,
	BeginDate datetime NULL,
	CutoffDate datetime NULL,
	CreatorID varchar(255) NULL,
	CreateDate datetime NULL DEFAULT (GETDATE()),
	UpdatorID varchar(255) NULL,
	LastUpdate datetime NULL DEFAULT (GETDATE())
);
GO
CREATE TABLE ARFinChargeDetails (
	FinChargeID int NULL,
	CustomerID int NULL,
	InvoiceID int NULL,
	AverageDaily money NULL DEFAULT (0),
	CalcAmount money NULL DEFAULT (0),
	Amount money NULL DEFAULT (0),
	Forgiven bit NULL DEFAULT (0),
	DoFinCharges bit NULL DEFAULT (0),
	Notes varchar(max) NULL,
	CreatorID varchar(255) NULL,
	CreateDate datetime NULL DEFAULT (GETDATE()),
	UpdatorID varchar(255) NULL,
	LastUpdate datetime NULL DEFAULT (GETDATE())
);
GO
CREATE TABLE ARFinChargeDetailDistributions (
	FinChargeID int NULL,
	CustomerID int NULL,
	InvoiceID int NULL,
	ReceiptID int NULL,
	ReceivablePayableID int NULL,
	ReceivablePayableDistributionID int NULL,
	Description varchar(255) NULL,
	Due money NULL DEFAULT (0),
	AvgDaily money NULL DEFAULT (0),
	CalcAmount money NULL DEFAULT (0),
	Amount money NULL DEFAULT (0),
	BranchID int NULL,
	DivisionID int NULL,
	BalanceSheetGroupID int NULL,
	CreatorID varchar(255) NULL,
	CreateDate datetime NULL DEFAULT (GETDATE()),
	UpdatorID varchar(255) NULL,
	LastUpdate datetime NULL DEFAULT (GETDATE())
);
GO
CREATE TABLE ARQFinChargeDetails (
	CustomerID int NULL,
	AverageDaily money NULL DEFAULT (0),
	CalcAmount money NULL DEFAULT (0),
	Amount money NULL DEFAULT (0),
	Forgiven bit NULL DEFAULT (0),
	DoFinCharges bit NULL DEFAULT (1),
	Notes varchar(max) NULL,
	CreatorID varchar(255) NULL,
	CreateDate datetime NULL DEFAULT (GETDATE()),
	UpdatorID varchar(255) NULL,
	LastUpdate datetime NULL DEFAULT (GETDATE())
);
GO
CREATE TABLE ARQFinChargeDetailDistributions (
	QFinChargeDetailDistributionID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	CustomerID int NULL,
	InvoiceID int NULL,
	ReceiptID int NULL,
	ReceivablePayableID int NULL,
	ReceivablePayableDistributionID int NULL,
	Description varchar(255) NULL,
	Due money NULL DEFAULT (0),
	AvgDaily money NULL DEFAULT (0),
	CalcAmount money NULL DEFAULT (0),
	Amount money NULL DEFAULT (0),
	BranchID int NULL,
	DivisionID int NULL,
	CreatorID varchar(255) NULL,
	CreateDate datetime NULL DEFAULT (GETDATE()),
	UpdatorID varchar(255) NULL,
	LastUpdate datetime NULL DEFAULT (GETDATE())
);
GO
INSERT INTO ARChargeMethods (ChargeMethodID, ChargeMethod) VALUES (1, 'Charge Account');
INSERT INTO ARMerchantServices (MerchantServiceID, MerchantService, MerchantServiceFileName, ConfigureClass, ProcessClass, AccountTypeFlag) VALUES (6, 'Sage', 'CCPInterface', 'Processor', 'Processor', 3);
INSERT INTO ARCCVaults (CCVaultID, CCVaultName, CCVaultFileName, ConfigureClass, AccountTypeFlag) VALUES (6, 'Sage', 'CCPInterface', 'Processor', 3);
GO
