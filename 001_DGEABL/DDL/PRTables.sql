CREATE TABLE PRActivityCodeCategories (
	ActivityCodeCategoryID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	ActivityCodeCategory varchar(255) NULL,
	Description varchar(255) NULL,
	Active bit NULL DEFAULT (0),
	UseInServiceCalls bit NULL DEFAULT (0),
	UseInTimeCardEntry bit NULL DEFAULT (0),
	UseInUnavailable bit NULL DEFAULT (0),
	Billable bit NULL DEFAULT (0),
	PaidTime bit NULL DEFAULT (0),
	WorkTime bit NULL DEFAULT (0),
	RequirePayrollAdminRights bit NULL DEFAULT (0),
	PRExportCode varchar(255) NULL,
	BypassMeterReadingRequirement bit NULL DEFAULT (0),
	CreatorID varchar(255) NULL,
	CreateDate datetime NULL DEFAULT (GETDATE()),
	UpdatorID varchar(255) NULL,
	LastUpdate datetime NULL DEFAULT (GETDATE())
);
GO
CREATE TABLE PRActivityCodes (
	ActivityCodeID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	ActivityCode varchar(255) NULL,
	Description varchar(255) NULL,
	ActivityCodeCategoryID int NULL,
	TaxFlag int NULL,
	TaxFlagID int NULL,
	Responded bit NULL DEFAULT (0),
	Active bit NULL DEFAULT (0),
	IsSystemCode bit NULL DEFAULT (0),
	ReportID int NULL,
	CreatorID varchar(255) NULL,
	CreateDate datetime NULL DEFAULT (GETDATE()),
	UpdatorID varchar(255) NULL,
	LastUpdate datetime NULL DEFAULT (GETDATE())
);
GO
CREATE TABLE PRCheckDetails (
	CheckID int NULL,
	DetailID int NULL,
	Description varchar(255) NULL,
	GLID int NULL,
	DeptID int NULL,
	BranchID int NULL,
	DivisionID int NULL,
	BalanceSheetGroupID int NULL,
	Amount money NULL,
	CreatorID varchar(255) NULL,
	CreateDate datetime NULL DEFAULT (GETDATE()),
	UpdatorID varchar(255) NULL,
	LastUpdate datetime NULL DEFAULT (GETDATE())
);
GO
CREATE TABLE PRChecks (
	CheckID int NOT NULL PRIMARY KEY,
	Batch varchar(255) NULL,
	Date datetime NULL,
	CheckNumber varchar(255) NULL,
	EmployeeID int NULL,
	Description varchar(255) NULL,
	GLID int NULL,
	Amount money NULL,
	Period int NULL,
	DatePeriod int NULL,
	BranchID int NULL,
	DivisionID int NULL,
	BalanceSheetGroupID int NULL,
	Posted bit NULL DEFAULT (0),
	CreatorID varchar(255) NULL,
	CreateDate datetime NULL DEFAULT (GETDATE()),
	UpdatorID varchar(255) NULL,
	LastUpdate datetime NULL DEFAULT (GETDATE())
);
GO
CREATE TABLE PREmployees (
	EmployeeID int NOT NULL PRIMARY KEY,
	DeptID int NULL,
	PayRate money NULL,
	BurdenRate money NULL,
	AllowTCExport bit NULL DEFAULT (0),
	Remarks varchar(max) NULL,
	Active bit NULL DEFAULT (0),
	Salary bit NULL DEFAULT (0),
	FullTime bit NULL DEFAULT (0),
	BillablePercent float NULL,
	PayrollGroupID int NULL,
	TimeCardID int NULL,
	ClockedInDeptID int NULL,
	CreatorID varchar(255) NULL,
	CreateDate datetime NULL DEFAULT (GETDATE()),
	UpdatorID varchar(255) NULL,
	LastUpdate datetime NULL DEFAULT (GETDATE())
);
GO
CREATE TABLE PRPaymentDetails (
	PaymentID int NULL,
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
CREATE TABLE PRPayments (
	PaymentID int NOT NULL PRIMARY KEY,
	PaymentNumber varchar(255) NULL,
	Type varchar(255) NULL,
	EmployeeID int NULL,
	Date datetime NULL,
	DatePeriod int NULL,
	Period int NULL,
	Method varchar(255) NULL,
	CheckNumber varchar(255) NULL,
	Description varchar(255) NULL,
	GLID int NULL,
	VoidID int NULL,
	Amount money NULL,
	CashbookBalanceSheetGroupID int NULL,
	Posted bit NULL DEFAULT (0),
	NoteID int NULL,
	NoteFlag int NULL DEFAULT (0),
	CreatorID varchar(255) NULL,
	CreateDate datetime NULL DEFAULT (GETDATE()),
	UpdatorID varchar(255) NULL,
	LastUpdate datetime NULL DEFAULT (GETDATE())
);
GO
CREATE TABLE PRPayPeriods (
	PayPeriodID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	PayrollGroupID int NULL,
	PayFromDate datetime NULL,
	PayToDate datetime NULL,
	Description varchar(255) NULL,
	Active bit NULL DEFAULT (0),
	CreatorID varchar(255) NULL,
	CreateDate datetime NULL DEFAULT (GETDATE()),
	UpdatorID varchar(255) NULL,
	LastUpdate datetime NULL DEFAULT (GETDATE())
);
GO
CREATE TABLE PRPayrollGroups (
	PayrollGroupID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	PayrollGroup varchar(255) NULL,
	Description varchar(255) NULL,
	Active bit NULL DEFAULT (0),
	CreatorID varchar(255) NULL,
	CreateDate datetime NULL DEFAULT (GETDATE()),
	UpdatorID varchar(255) NULL,
	LastUpdate datetime NULL DEFAULT (GETDATE())
);
GO
CREATE TABLE PRTimeCards (
	TimeCardID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	TimeIn datetime NULL,
	TimeOut datetime NULL,
	EmployeeID int NULL,
	DeptID int NULL,
	ActivityCodeID int NULL,
	Batch varchar(255) NULL,
	BeginOdometer float NULL,
	EndOdometer float NULL,
	CreatorID varchar(255) NULL,
	CreateDate datetime NULL DEFAULT (GETDATE()),
	UpdatorID varchar(255) NULL,
	LastUpdate datetime NULL DEFAULT (GETDATE())
);
GO
