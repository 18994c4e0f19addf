CREATE TABLE CMActivities (
	ActivityID int NOT NULL PRIMARY KEY,
	CompletedDate datetime NULL,
	ContactID int NULL,
	AssignedToID int NULL,
	CustomerID int NULL,
	InvoiceID int NULL,
	ReceiptID int NULL,
	ActivityTypeID int NULL,
	ScheduledDate datetime NULL,
	ActivityNotes varchar(max) NULL,
	ParentID int NULL,
	CreatorID varchar(255) NULL,
	CreateDate datetime NULL DEFAULT (GETDATE()),
	UpdatorID varchar(255) NULL,
	LastUpdate datetime NULL DEFAULT (GETDATE())
);
GO
CREATE TABLE CMActivityTypes (
	ActivityTypeID int NOT NULL PRIMARY KEY,
	ActivityType varchar(255) NULL,
	Description varchar(255) NULL,
	SecuredObjectID varchar(255) NULL,
	Active bit NULL DEFAULT (0),
	CreatorID varchar(255) NULL,
	CreateDate datetime NULL DEFAULT (GETDATE()),
	UpdatorID varchar(255) NULL,
	LastUpdate datetime NULL DEFAULT (GETDATE())
);
GO
CREATE TABLE CMCategories (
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
CREATE TABLE CMContactCategory (
	ContactID int NULL,
	CategoryID int NULL,
	CreatorID varchar(255) NULL,
	CreateDate datetime NULL DEFAULT (GETDATE()),
	UpdatorID varchar(255) NULL,
	LastUpdate datetime NULL DEFAULT (GETDATE())
);
GO
CREATE TABLE CMContactMethods (
	ContactMethodID int NOT NULL PRIMARY KEY,
	ContactMethod varchar(255) NULL
);
GO
CREATE TABLE CMContacts (
	ContactID int NOT NULL PRIMARY KEY,
	ContactNumber varchar(255) NULL,
	LastName varchar(255) NULL,
	FirstName varchar(255) NULL,
	MiddleName varchar(255) NULL,
	PrefName varchar(255) NULL,
	PrefFullName varchar(255) NULL,
	Attn varchar(255) NULL,
	Address varchar(255) NULL,
	City varchar(255) NULL,
	State varchar(255) NULL,
	Zip varchar(255) NULL,
	Country varchar(255) NULL,
	Phone1 varchar(255) NULL,
	Phone2 varchar(255) NULL,
	Fax varchar(255) NULL,
	Email varchar(255) NULL,
	WebPass varchar(255) NULL,
	WebPassEncType int NULL,
	SalesRepID int NULL,
	Active bit NULL DEFAULT (0),
	EinfoEnabled bit NULL DEFAULT (0),
	Remarks varchar(max) NULL,
	NoteID int NULL,
	PreferedContactMethodID int NULL,
	EmailType int NULL,
	IncludeMeterInstructions bit NULL DEFAULT (0),
	IncludeEquipRemarksInCommunication bit NULL DEFAULT (0),
	SendShippingConfirmations bit NULL DEFAULT (0),
	AllEmails varchar(255) NULL,
	HideDuplicateWarning bit NULL DEFAULT (0),
	NoteFlag int NULL DEFAULT (0),
	WebLogin varchar(255) NULL,
	CreatorID varchar(255) NULL,
	CreateDate datetime NULL DEFAULT (GETDATE()),
	UpdatorID varchar(255) NULL,
	LastUpdate datetime NULL DEFAULT (GETDATE())
);
GO
CREATE TABLE CMContactTypes (
	ContactTypeID int NOT NULL PRIMARY KEY,
	Description varchar(255) NULL,
	ContactType varchar(255) NULL,
	Active bit NULL DEFAULT (0),
	CreatorID varchar(255) NULL,
	CreateDate datetime NULL DEFAULT (GETDATE()),
	UpdatorID varchar(255) NULL,
	LastUpdate datetime NULL DEFAULT (GETDATE())
);
GO
