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
