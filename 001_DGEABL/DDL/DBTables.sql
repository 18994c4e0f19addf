CREATE TABLE DBFileContent (
	DBFileContentID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	FileContent image NULL,
	CreatorID varchar(255) NULL,
	CreateDate datetime NULL DEFAULT (GETDATE()),
	UpdatorID varchar(255) NULL,
	LastUpdate datetime NULL DEFAULT (GETDATE())
);
GO
CREATE TABLE DBFileHeader (
	DBFileHeaderID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	NumAttachments int NULL DEFAULT (0),
	Description varchar(255) NULL,
	DBFileLinkTypeID int NULL,
	LinkID int NULL,
	CreatorID varchar(255) NULL,
	CreateDate datetime NULL DEFAULT (GETDATE()),
	UpdatorID varchar(255) NULL,
	LastUpdate datetime NULL DEFAULT (GETDATE())
);
GO
CREATE TABLE DBFileLinks (
	DBFileLinkID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	DBFileID int NULL,
	DBFileHeaderID int NULL,
	DBFileLinkTypeID int NULL,
	LinkID int NULL,
	DisplayName varchar(255) NULL,
	CreatorID varchar(255) NULL,
	CreateDate datetime NULL DEFAULT (GETDATE()),
	UpdatorID varchar(255) NULL,
	LastUpdate datetime NULL DEFAULT (GETDATE())
);
GO
CREATE TABLE DBFiles (
	DBFileID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	FileContent image NULL,
	Description varchar(255) NULL,
	DBFileTypeID int NULL,
	Filename varchar(255) NULL,
	UploadComputer varchar(255) NULL,
	UploadPath varchar(255) NULL,
	ContentType varchar(255) NULL,
	FileSize int NULL,
	NetworkFilePath varchar(255) NULL,
	Revision int NULL DEFAULT (1),
	Category varchar(255) NULL,
	DBFileContentID int NULL,
	NumRevisionsToKeep int NULL,
	CreatorID varchar(255) NULL,
	CreateDate datetime NULL DEFAULT (GETDATE()),
	UpdatorID varchar(255) NULL,
	LastUpdate datetime NULL DEFAULT (GETDATE())
);
GO
CREATE TABLE DBFileLinkTypes (
	DBFileLinkTypeID int NOT NULL PRIMARY KEY,
	LinkType varchar(255) NULL,
	TableName varchar(255) NULL,
	IDColumnName varchar(255) NULL,
	DisplayColumnName varchar(255) NULL
);
GO
CREATE TABLE DBFileRevisions (
	DBFileRevisionID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	DBFileID int NULL,
	Revision int NULL,
	DBFileContentID int NULL,
	Filename varchar(255) NULL,
	UploadComputer varchar(255) NULL,
	UploadPath varchar(255) NULL,
	FileSize int NULL,
	NetworkFilePath varchar(255) NULL,
	CreatorID varchar(255) NULL,
	CreateDate datetime NULL DEFAULT (GETDATE()),
	UpdatorID varchar(255) NULL,
	LastUpdate datetime NULL DEFAULT (GETDATE())
);
GO
SET IDENTITY_INSERT DBFileHeader ON;
INSERT INTO DBFileHeader (DBFileHeaderID, NumAttachments, Description) VALUES (1, 0, 'No attachments');
SET IDENTITY_INSERT DBFileHeader OFF;
INSERT INTO DBFileLinkTypes (DBFileLinkTypeID, LinkType, TableName, IDColumnName) VALUES (2, 'Service Call', 'SCCalls', 'CallID');
INSERT INTO DBFileLinkTypes (DBFileLinkTypeID, LinkType, TableName, IDColumnName) VALUES (3, 'Vendor', 'APVendors', 'VendorID');
INSERT INTO DBFileLinkTypes (DBFileLinkTypeID, LinkType, TableName, IDColumnName) VALUES (4, 'Customer', 'ARCustomers', 'CustomerID');
INSERT INTO DBFileLinkTypes (DBFileLinkTypeID, LinkType, TableName, IDColumnName) VALUES (5, 'Model', 'ICModels', 'ModelID');
INSERT INTO DBFileLinkTypes (DBFileLinkTypeID, LinkType, TableName, IDColumnName) VALUES (6, 'Item', 'ICItems', 'ItemID');
INSERT INTO DBFileLinkTypes (DBFileLinkTypeID, LinkType, TableName, IDColumnName) VALUES (7, 'Contract', 'SCContracts', 'ContractID');
INSERT INTO DBFileLinkTypes (DBFileLinkTypeID, LinkType, TableName, IDColumnName) VALUES (8, 'Equipment', 'SCEquipments', 'EquipmentID');
INSERT INTO DBFileLinkTypes (DBFileLinkTypeID, LinkType, TableName, IDColumnName) VALUES (9, 'Warranty Code', 'ICWarrantyCodes', 'WarrantyCodeID');
INSERT INTO DBFileLinkTypes (DBFileLinkTypeID, LinkType, TableName, IDColumnName) VALUES (10, 'PO Receipt', 'POOrders', 'POID');
INSERT INTO DBFileLinkTypes (DBFileLinkTypeID, LinkType, TableName, IDColumnName) VALUES (11, 'Sales Order', 'SOOrders', 'SOID');
INSERT INTO DBFileLinkTypes (DBFileLinkTypeID, LinkType, TableName, IDColumnName) VALUES (12, 'Contract Lease', 'SCContractLeases', 'ContractLeaseID');
INSERT INTO DBFileLinkTypes (DBFileLinkTypeID, LinkType, TableName, IDColumnName) VALUES (13, 'RMA', 'SOOrders', 'SOID');
INSERT INTO DBFileLinkTypes (DBFileLinkTypeID, LinkType, TableName, IDColumnName) VALUES (14, 'Return to Vendor', 'POOrders', 'POID');
INSERT INTO DBFileLinkTypes (DBFileLinkTypeID, LinkType, TableName, IDColumnName) VALUES (15, 'General Journal', 'GLJournal', 'JournalID');
GO
