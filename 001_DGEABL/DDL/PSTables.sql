CREATE TABLE PSRegisterDetails (
	DetailID int NOT NULL PRIMARY KEY,
	ShiftID int NULL,
	CustomerID int NULL,
	InvoiceID int NULL,
	ReceiptID int NULL,
	Date datetime NULL,
	AR money NULL,
	Cash money NULL,
	chk money NULL,
	Credit money NULL,
	Reference varchar(255) NULL,
	Posted bit NULL DEFAULT (0),
	CreatorID varchar(255) NULL,
	CreateDate datetime NULL DEFAULT (GETDATE()),
	UpdatorID varchar(255) NULL,
	LastUpdate datetime NULL DEFAULT (GETDATE())
);
GO
CREATE TABLE PSRegisters (
	RegisterID int NOT NULL PRIMARY KEY,
	Number varchar(255) NULL,
	Name varchar(255) NULL,
	ReceiptAccountID int NULL,
	WarehouseID int NULL,
	SalesBinID int NULL,
	ReturnBinID int NULL,
	UseBinDefaults bit NULL DEFAULT (0),
	Active bit NULL DEFAULT (0),
	ShiftID int NULL,
	Locks int NULL DEFAULT (0),
	CreatorID varchar(255) NULL,
	CreateDate datetime NULL DEFAULT (GETDATE()),
	UpdatorID varchar(255) NULL,
	LastUpdate datetime NULL DEFAULT (GETDATE())
);
GO
CREATE TABLE PSRegisterShift (
	ShiftID int NOT NULL PRIMARY KEY,
	RegisterID int NULL,
	CashierID int NULL,
	BeginningCash money NULL DEFAULT (0),
	Closed datetime NULL,
	CreatorID varchar(255) NULL,
	CreateDate datetime NULL DEFAULT (GETDATE()),
	UpdatorID varchar(255) NULL,
	LastUpdate datetime NULL DEFAULT (GETDATE())
);
GO
