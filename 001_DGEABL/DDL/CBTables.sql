CREATE TABLE CBAccounts (
	AccountID int NOT NULL PRIMARY KEY,
	BalanceSheetGroupID int NULL,
	BankName varchar(255) NULL,
	BankRouterNumber varchar(255) NULL,
	BankAccountNumber varchar(255) NULL,
	Contact varchar(255) NULL,
	Phone varchar(255) NULL,
	Fax varchar(255) NULL,
	CheckNumber varchar(255) NULL,
	Remarks varchar(max) NULL,
	EFTEnabled bit NULL DEFAULT (0),
	EFTCompanyID varchar(255) NULL,
	EFTCompanyName varchar(255) NULL,
	EFTDestination varchar(255) NULL,
	EFTDestinationName varchar(255) NULL,
	EFTOrigin varchar(255) NULL,
	EFTOriginName varchar(255) NULL,
	EFTIncludeSelfDebit bit NULL DEFAULT (0),
	AccountTypeID int NULL,
	NoteID int NULL,
	Active bit NULL DEFAULT (0),
	NoteFlag int NULL DEFAULT (0),
	GLAccountID int NULL,
	CreatorID varchar(255) NULL,
	CreateDate datetime NULL DEFAULT (GETDATE()),
	UpdatorID varchar(255) NULL,
	LastUpdate datetime NULL DEFAULT (GETDATE())
);
GO
CREATE TABLE CBInstantCheckAudit (
	InstantCheckID int NOT NULL PRIMARY KEY,
	Date datetime NULL,
	CheckNumber varchar(255) NULL,
	CheckDate datetime NULL,
	Description varchar(255) NULL,
	Amount money NULL,
	CreatorID varchar(255) NULL,
	CreateDate datetime NULL DEFAULT (GETDATE()),
	UpdatorID varchar(255) NULL,
	LastUpdate datetime NULL DEFAULT (GETDATE())
);
GO
CREATE TABLE CBJournal (
	JournalID int NOT NULL PRIMARY KEY,
	JournalNumber varchar(255) NULL,
	Type varchar(255) NULL,
	GLID int NULL,
	TransactionTypeID int NULL,
	Date datetime NULL,
	DatePeriod int NULL,
	Period int NULL,
	Method varchar(255) NULL,
	CheckNumber varchar(255) NULL,
	CheckDate datetime NULL,
	CardNumber varchar(255) NULL,
	BnCdNumber varbinary(max) NULL,
	CardExpDate datetime NULL,
	EFTReference varchar(255) NULL,
	Description varchar(255) NULL,
	Amount money NULL,
	CashbookBalanceSheetGroupID int NULL,
	Posted bit NULL DEFAULT (0),
	Void bit NULL DEFAULT (0),
	VoidID int NULL,
	CreatorID varchar(255) NULL,
	CreateDate datetime NULL DEFAULT (GETDATE()),
	UpdatorID varchar(255) NULL,
	LastUpdate datetime NULL DEFAULT (GETDATE())
);
GO
CREATE TABLE CBJournalDetails (
	JournalID int NULL,
	DetailID int NULL,
	Description varchar(255) NULL,
	GLID int NULL,
	DeptID int NULL,
	BranchID int NULL,
	DivisionID int NULL,
	BalanceSheetGroupID int NULL,
	IntercompanyGLID int NULL,
	CashbookIntercompanyGLID int NULL,
	Amount money NULL,
	CreatorID varchar(255) NULL,
	CreateDate datetime NULL DEFAULT (GETDATE()),
	UpdatorID varchar(255) NULL,
	LastUpdate datetime NULL DEFAULT (GETDATE())
);
GO
CREATE TABLE CBJournalReceiptDistributions (
	JournalID int NULL,
	DetailID int NULL,
	BalanceSheetGroupID int NULL,
	IntercompanyGLID int NULL,
	CashbookIntercompanyGLID int NULL,
	Amount money NULL,
	CreatorID varchar(255) NULL,
	CreateDate datetime NULL DEFAULT (GETDATE()),
	UpdatorID varchar(255) NULL,
	LastUpdate datetime NULL DEFAULT (GETDATE())
);
GO
CREATE TABLE CBJournalReceipts (
	JournalID int NULL,
	DetailID int NULL,
	ReceiptID int NULL,
	GLID int NULL,
	Amount money NULL,
	CreatorID varchar(255) NULL,
	CreateDate datetime NULL DEFAULT (GETDATE()),
	UpdatorID varchar(255) NULL,
	LastUpdate datetime NULL DEFAULT (GETDATE())
);
GO
CREATE TABLE CBJournalTransfers (
	JournalID int NULL,
	DetailID int NULL,
	GLID int NULL,
	Description varchar(255) NULL,
	BalanceSheetGroupID int NULL,
	SourceBalanceSheetGroupID int NULL,
	InterCompanyGLID int NULL,
	SourceInterCompanyGLID int NULL,
	Amount money NULL,
	CreatorID varchar(255) NULL,
	CreateDate datetime NULL DEFAULT (GETDATE()),
	UpdatorID varchar(255) NULL,
	LastUpdate datetime NULL DEFAULT (GETDATE())
);
GO
CREATE TABLE CBRegister (
	RegisterID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	Cleared varchar(50) NULL DEFAULT ('N'),
	CheckNumber varchar(255) NULL,
	Method varchar(50) NULL,
	GLID int NULL,
	Amount money NULL DEFAULT (0),
	Date datetime NULL,
	Period int NULL,
	DatePeriod int NULL,
	Module varchar(50) NULL,
	Source varchar(255) NULL,
	Reference varchar(255) NULL,
	Description varchar(255) NULL,
	JournalID int NULL,
	ReceiptID int NULL,
	PaymentID int NULL,
	CreatorID varchar(255) NULL,
	CreateDate datetime NULL DEFAULT (GETDATE()),
	UpdatorID varchar(255) NULL,
	LastUpdate datetime NULL DEFAULT (GETDATE())
);
GO
