CREATE TABLE SHAgents (
	AgentID int NOT NULL PRIMARY KEY,
	UserID varchar(255) NULL,
	PrefFullName varchar(255) NULL,
	AgentNumber varchar(255) NULL,
	LastName varchar(255) NULL,
	FirstName varchar(255) NULL,
	MiddleName varchar(255) NULL,
	PrefName varchar(255) NULL,
	SSN varchar(255) NULL,
	BnSSN varbinary(max) NULL,
	SSCrpType int NULL,
	Address varchar(255) NULL,
	City varchar(255) NULL,
	State varchar(255) NULL,
	Zip varchar(255) NULL,
	Country varchar(255) NULL,
	HomePhone varchar(255) NULL,
	WorkPhone varchar(255) NULL,
	Email varchar(255) NULL,
	Remarks varchar(max) NULL,
	Active bit NULL DEFAULT (0),
	BranchID int NULL,
	ShowInAllBranches bit NULL DEFAULT (0),
	IsManager bit NULL DEFAULT (0),
	ManagerID int NULL,
	ServiceHourCodeID int NULL,
	NoteID int NULL,
	NoteFlag int NULL DEFAULT (0),
	ShTrackingConfigID int NULL,
	CreatorID varchar(255) NULL,
	CreateDate datetime NULL DEFAULT (GETDATE()),
	UpdatorID varchar(255) NULL,
	LastUpdate datetime NULL DEFAULT (GETDATE())
);
GO
CREATE TABLE SHAgentUnavailableHistory (
	UnavailableHistoryID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	AgentID int NULL,
	UnavailableFrom datetime NULL,
	UnavailableTo datetime NULL,
	Description varchar(255) NULL,
	BackupTechnicianID int NULL,
	ActivityCodeID int NULL,
	CreatorID varchar(255) NULL,
	CreateDate datetime NULL DEFAULT (GETDATE()),
	UpdatorID varchar(255) NULL,
	LastUpdate datetime NULL DEFAULT (GETDATE())
);
GO
CREATE TABLE SHChangeOrders (
	ChangeOrderID int NOT NULL PRIMARY KEY,
	ChangeOrderNumber varchar(255) NULL,
	Date datetime NULL,
	ApplyToID int NULL,
	ChangeOrderTypeID int NULL,
	ChangeOrderStatusID int NULL,
	AssignedToID varchar(255) NULL,
	ReqDate datetime NULL,
	CloseDate datetime NULL,
	CustomerID int NULL,
	InvoiceID int NULL,
	ReportID int NULL,
	CallID int NULL,
	Description varchar(255) NULL,
	Remarks varchar(max) NULL,
	CreatorID varchar(255) NULL,
	CreateDate datetime NULL DEFAULT (GETDATE()),
	UpdatorID varchar(255) NULL,
	LastUpdate datetime NULL DEFAULT (GETDATE())
);
GO
CREATE TABLE SHChangeOrderStatuses (
	ChangeOrderStatusID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	ChangeOrderStatus varchar(255) NULL,
	Description varchar(255) NULL,
	SystemStatus bit NULL DEFAULT (0),
	OpenStatus bit NULL DEFAULT (0),
	Active bit NULL DEFAULT (0),
	CreatorID varchar(255) NULL,
	CreateDate datetime NULL DEFAULT (GETDATE()),
	UpdatorID varchar(255) NULL,
	LastUpdate datetime NULL DEFAULT (GETDATE())
);
GO
CREATE TABLE SHChangeOrderTypes (
	ChangeOrderTypeID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	ChangeOrderType varchar(255) NULL,
	Description varchar(255) NULL,
	SystemType bit NULL DEFAULT (0),
	VisibleInEinfo bit NULL DEFAULT (0),
	VisibleInRT bit NULL DEFAULT (0),
	Active bit NULL DEFAULT (0),
	CreatorID varchar(255) NULL,
	CreateDate datetime NULL DEFAULT (GETDATE()),
	UpdatorID varchar(255) NULL,
	LastUpdate datetime NULL DEFAULT (GETDATE())
);
GO
CREATE TABLE SHCOEquipmentMoveDetails (
	EquipmentID int NULL,
	Status varchar(255) NULL,
	SrcLocationID int NULL,
	SrcLocationRemarks varchar(max) NULL,
	DestLocationID int NULL,
	DestLocationRemarks varchar(max) NULL,
	ConjugateLinkedDetailID int NULL,
	ChangeOrderID int NULL,
	DetailID int NULL,
	CreatorID varchar(255) NULL,
	CreateDate datetime NULL DEFAULT (GETDATE()),
	UpdatorID varchar(255) NULL,
	LastUpdate datetime NULL DEFAULT (GETDATE())
);
GO
CREATE TABLE SHCrystalExportFormats (
	CrystalExportFormatID int NOT NULL PRIMARY KEY,
	FormatName varchar(255) NULL
);
GO
CREATE TABLE SHDocumentQueue (
	DocumentQueueID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	Approved bit NULL DEFAULT (0),
	TypeID int NULL,
	Reference varchar(255) NULL,
	DocumentID int NULL,
	ContactID int NULL,
	DocSendMethodID int NULL,
	Address varchar(255) NULL,
	CustomerID int NULL,
	VendorID int NULL,
	ExportModuleID int NULL,
	BranchID int NULL,
	Error varchar(255) NULL,
	CreatorID varchar(255) NULL,
	CreateDate datetime NULL DEFAULT (GETDATE()),
	UpdatorID varchar(255) NULL,
	LastUpdate datetime NULL DEFAULT (GETDATE())
);
GO
CREATE TABLE SHDocumentQueueHistory (
	DocumentQueueHistoryID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	TypeID int NULL,
	Reference varchar(255) NULL,
	DocumentID int NULL,
	ContactID int NULL,
	DocSendMethodID int NULL,
	Address varchar(255) NULL,
	CustomerID int NULL,
	VendorID int NULL,
	ExportModuleID int NULL,
	BranchID int NULL,
	CreatorID varchar(255) NULL,
	CreateDate datetime NULL DEFAULT (GETDATE()),
	UpdatorID varchar(255) NULL,
	LastUpdate datetime NULL DEFAULT (GETDATE())
);
GO
CREATE TABLE SHExportModules (
	SHExportModuleID int NOT NULL PRIMARY KEY,
	Name varchar(255) NULL,
	Description varchar(255) NULL,
	ModuleName varchar(255) NULL,
	ExportModes int NULL,
	ExportCall varchar(255) NULL
);
GO
CREATE TABLE SHImages (
	ImageID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	Image image NULL,
	FileName varchar(255) NULL,
	Name varchar(255) NULL,
	Description varchar(255) NULL,
	CreatorID varchar(255) NULL,
	CreateDate datetime NULL DEFAULT (GETDATE()),
	UpdatorID varchar(255) NULL,
	LastUpdate datetime NULL DEFAULT (GETDATE())
);
GO
CREATE TABLE SHInterfaceObjects (
	InterfaceObjectID int NOT NULL PRIMARY KEY,
	IsFieldLevelSecurityEnabled bit NULL DEFAULT (0),
	InterfaceObject varchar(255) NULL,
	Description varchar(255) NULL
);
GO
CREATE TABLE SHInvoiceTypes (
	Type varchar(50) NOT NULL PRIMARY KEY,
	Description varchar(255) NULL
);
GO
CREATE TABLE SHMessages (
	MessageID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	MessageName varchar(255) NULL,
	Message varchar(max) NULL,
	CreatorID varchar(255) NULL,
	CreateDate datetime NULL DEFAULT (GETDATE()),
	UpdatorID varchar(255) NULL,
	LastUpdate datetime NULL DEFAULT (GETDATE())
);
GO
CREATE TABLE SHNoteTypes (
	NoteTypeID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	NoteType varchar(255) NULL,
	Description varchar(255) NULL,
	IsEditable bit NULL DEFAULT (0),
	IsSystemType bit NULL DEFAULT (0),
	IsSelectable bit NULL DEFAULT (0),
	Active bit NULL DEFAULT (0),
	IsEncrypted bit NULL DEFAULT (0),
	PermitAllUsers bit NULL DEFAULT (0),
	PermittedUsers varchar(255) NULL,
	CreatorID varchar(255) NULL,
	CreateDate datetime NULL DEFAULT (GETDATE()),
	UpdatorID varchar(255) NULL,
	LastUpdate datetime NULL DEFAULT (GETDATE())
);
GO
CREATE TABLE SHNoteTypeUsers (
	NoteTypeID int NULL,
	UserID varchar(255) NULL,
	CreatorID varchar(255) NULL,
	CreateDate datetime NULL DEFAULT (GETDATE()),
	UpdatorID varchar(255) NULL,
	LastUpdate datetime NULL DEFAULT (GETDATE())
);
GO
CREATE TABLE ShOnHoldCodes (
	OnHoldCodeID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	Description varchar(255) NULL,
	UseReleaseTimeForResponseCalc bit NULL DEFAULT (0),
	SystemCode bit NULL DEFAULT (0),
	OnHoldCode varchar(255) NULL,
	RequireSecurity bit NULL DEFAULT (0),
	TypeID int NULL,
	Active bit NULL DEFAULT (0),
	AllowTechAssign bit NULL DEFAULT (0),
	AllowTechRelease bit NULL DEFAULT (0),
	ExcludeFromResolutionTime bit NULL DEFAULT (0),
	TrackHolds bit NULL DEFAULT (0),
	IncludeDescriptionInStamp bit NULL DEFAULT (0),
	StampColor int NULL DEFAULT (0),
	CategoryID int NULL,
	CreatorID varchar(255) NULL,
	CreateDate datetime NULL DEFAULT (GETDATE()),
	UpdatorID varchar(255) NULL,
	LastUpdate datetime NULL DEFAULT (GETDATE())
);
GO
CREATE TABLE SHServiceHourCodes (
	ServiceHourCodeID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	ServiceHourCode varchar(255) NULL,
	Active bit NULL DEFAULT (0),
	Description varchar(255) NULL,
	CreatorID varchar(255) NULL,
	CreateDate datetime NULL DEFAULT (GETDATE()),
	UpdatorID varchar(255) NULL,
	LastUpdate datetime NULL DEFAULT (GETDATE())
);
GO
CREATE TABLE shServiceHours (
	DayID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	ServiceHourCodeID int NULL,
	DayOfWeek int NULL,
	OpeningTime datetime NULL,
	ClosingTime datetime NULL,
	DateOfHoliday datetime NULL,
	Description varchar(255) NULL,
	[Open] bit NULL DEFAULT (0)
);
GO
CREATE TABLE ShShipMethods (
	ShipMethodID int NOT NULL PRIMARY KEY,
	Description varchar(255) NULL,
	ShipMethod varchar(255) NULL,
	ShippingCompanyID int NULL,
	Active bit NULL DEFAULT (0),
	CreatorID varchar(255) NULL,
	CreateDate datetime NULL DEFAULT (GETDATE()),
	UpdatorID varchar(255) NULL,
	LastUpdate datetime NULL DEFAULT (GETDATE())
);
GO
CREATE TABLE ShShippingCompanies (
	ShippingCompanyID int NOT NULL PRIMARY KEY,
	TrackingNumberURL varchar(255) NULL,
	ShippingCompany varchar(255) NULL,
	Description varchar(255) NULL
);
GO
CREATE TABLE ShTaxAuthorities (
	TaxAuthorityID int NOT NULL PRIMARY KEY,
	TaxAuthority varchar(255) NULL,
	Description varchar(255) NULL,
	LiabilityGLID int NULL,
	Rate float NULL,
	State varchar(255) NULL,
	TaxFlags int NULL,
	InvoiceExceptionID int NULL,
	AuthorityTypeID int NULL,
	AuthorityLinkID varchar(255) NULL,
	VendorID int NULL,
	Active bit NULL DEFAULT (0),
	TaxConsumptionTypeID int NULL,
	VatInputLiabilityGLID int NULL,
	TaxBillingCycleID int NULL,
	TaxCycleStart datetime NULL,
	TaxCycleEnd datetime NULL,
	CreatorID varchar(255) NULL,
	CreateDate datetime NULL DEFAULT (GETDATE()),
	UpdatorID varchar(255) NULL,
	LastUpdate datetime NULL DEFAULT (GETDATE())
);
GO
CREATE TABLE SHTaxAuthorityTaxFlags (
	AuthorityTaxFlagID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	OverRideRate float NULL,
	RateType int NULL,
	TaxFlagID int NULL,
	TaxFlag int NULL,
	ItemUnitExceptionID int NULL,
	TaxFlagExceptionID int NULL,
	TaxAuthorityID int NULL,
	CreatorID varchar(255) NULL,
	CreateDate datetime NULL DEFAULT (GETDATE()),
	UpdatorID varchar(255) NULL,
	LastUpdate datetime NULL DEFAULT (GETDATE())
);
GO
CREATE TABLE ShTaxCodeDetails (
	TaxCodeID int NULL,
	TaxAuthorityID int NULL,
	CreatorID varchar(255) NULL,
	CreateDate datetime NULL DEFAULT (GETDATE()),
	UpdatorID varchar(255) NULL,
	LastUpdate datetime NULL DEFAULT (GETDATE())
);
GO
CREATE TABLE ShTaxCodes (
	TaxCodeID int NOT NULL PRIMARY KEY,
	TaxCode varchar(255) NULL,
	Description varchar(255) NULL,
	State varchar(255) NULL,
	County varchar(255) NULL,
	City varchar(255) NULL,
	LinkID varchar(255) NULL,
	Active bit NULL DEFAULT (0),
	SystemCode bit NULL DEFAULT (0),
	CreatorID varchar(255) NULL,
	CreateDate datetime NULL DEFAULT (GETDATE()),
	UpdatorID varchar(255) NULL,
	LastUpdate datetime NULL DEFAULT (GETDATE())
);
GO
CREATE TABLE ShTaxExceptions (
	ExceptionCodeID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	ExceptionCode varchar(255) NULL,
	ExceptionDescription varchar(255) NULL,
	ProcName varchar(255) NULL,
	ExceptionType int NULL,
	UsesProc bit NULL DEFAULT (0),
	LimitType int NULL,
	TaxLimit float NULL,
	BasisRangeBegin float NULL,
	BasisRangeEnd float NULL,
	Active bit NULL DEFAULT (0),
	State varchar(255) NULL,
	CreatorID varchar(255) NULL,
	CreateDate datetime NULL DEFAULT (GETDATE()),
	UpdatorID varchar(255) NULL,
	LastUpdate datetime NULL DEFAULT (GETDATE())
);
GO
CREATE TABLE SHTaxExemptCodes (
	TaxExemptCodeID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	TaxExemptCode varchar(255) NULL,
	Description varchar(255) NULL,
	Active bit NULL DEFAULT (0),
	CreatorID varchar(255) NULL,
	CreateDate datetime NULL DEFAULT (GETDATE()),
	UpdatorID varchar(255) NULL,
	LastUpdate datetime NULL DEFAULT (GETDATE())
);
GO
CREATE TABLE SHTaxFlags (
	TaxFlagID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	TaxFlag varchar(255) NULL,
	Description varchar(255) NULL,
	Active bit NULL DEFAULT (0),
	BitValue int NULL,
	FlagType int NULL,
	BaseFlagID int NULL,
	CreatorID varchar(255) NULL,
	CreateDate datetime NULL DEFAULT (GETDATE()),
	UpdatorID varchar(255) NULL,
	LastUpdate datetime NULL DEFAULT (GETDATE())
);
GO
CREATE TABLE SHTerms (
	TermID int NOT NULL PRIMARY KEY,
	Term varchar(255) NULL,
	Description varchar(255) NULL,
	DiscountRate float NULL,
	DiscountPeriod int NULL,
	DuePeriod int NULL,
	DueDay int NULL,
	DueMonths int NULL,
	DueMinPeriod int NULL,
	Active bit NULL DEFAULT (0),
	CreatorID varchar(255) NULL,
	CreateDate datetime NULL DEFAULT (GETDATE()),
	UpdatorID varchar(255) NULL,
	LastUpdate datetime NULL DEFAULT (GETDATE())
);
GO
CREATE TABLE ShTimeZoneCodes (
	TimeZoneCodeID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	StandardName varchar(255) NULL,
	DisplayName varchar(255) NULL,
	DaylightName varchar(255) NULL,
	WindowsTZIndex int NULL,
	StandardBias int NULL,
	UsesDST bit NULL DEFAULT (0),
	DaylightBias int NULL,
	TimeZoneTransitionID int NULL,
	Active bit NULL DEFAULT (0),
	CreatorID varchar(255) NULL,
	CreateDate datetime NULL DEFAULT (GETDATE()),
	UpdatorID varchar(255) NULL,
	LastUpdate datetime NULL DEFAULT (GETDATE())
);
GO
CREATE TABLE ShTimeZoneTransitions (
	TimeZoneTransitionID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	Name varchar(255) NULL,
	Description varchar(255) NULL,
	StandardMonth int NULL,
	StandardDayOfWeek int NULL,
	StandardDay int NULL,
	StandardHour int NULL,
	StandardMinute int NULL,
	DaylightMonth int NULL,
	DaylightDayOfWeek int NULL,
	DaylightDay int NULL,
	DaylightHour int NULL,
	DaylightMinute int NULL,
	CreatorID varchar(255) NULL,
	CreateDate datetime NULL DEFAULT (GETDATE()),
	UpdatorID varchar(255) NULL,
	LastUpdate datetime NULL DEFAULT (GETDATE())
);
GO
CREATE TABLE ShTransactionTypes (
	TransactionTypeID int NOT NULL PRIMARY KEY,
	TransactionType varchar(255) NULL,
	Description varchar(255) NULL,
	Module varchar(50) NULL,
	BaseTypeID int NULL
);
GO
CREATE TABLE ShTrackingGroups (
	ShTrackingGroupID int NOT NULL PRIMARY KEY,
	GroupName varchar(255) NULL,
	TypeID int NULL,
	TableName varchar(255) NULL,
	ColumnName varchar(255) NULL,
	UseLinkID bit NULL DEFAULT (0)
);
GO
CREATE TABLE ShAttributesSystemDefinitions (
	SystemDefinitionID int NOT NULL PRIMARY KEY,
	SystemDefinition varchar(255) NULL,
	ShowUser bit NULL DEFAULT (1)
);
GO
CREATE TABLE ShAttributes (
	ShAttributeID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	AttributeName varchar(255) NULL,
	Description varchar(255) NULL,
	SystemDefinitionID int NULL DEFAULT (1),
	SHAttributeDataTypeID int NULL,
	LookupCtrlType varchar(255) NULL,
	ResponseConstraint varchar(max) NULL,
	IsActive bit NULL DEFAULT (1),
	UpdateDate datetime NULL,
	CreatorID varchar(255) NULL,
	CreateDate datetime NULL DEFAULT (GETDATE()),
	UpdatorID varchar(255) NULL,
	LastUpdate datetime NULL DEFAULT (GETDATE())
);
GO
CREATE TABLE ShAttributeGroups (
	ShAttributeID int NULL,
	ShTrackingGroupID int NULL
);
GO
CREATE TABLE ShEntryTypes (
	ShEntryTypeID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	EntryName varchar(255) NULL,
	Description varchar(255) NULL,
	TypeID int NULL,
	EquipmentHistoryDescription varchar(255) NULL,
	TransActionTypeID int NULL,
	BaseTypeID int NULL,
	Active bit NULL DEFAULT (1),
	UpdateDate datetime NULL,
	CreatorID varchar(255) NULL,
	CreateDate datetime NULL DEFAULT (GETDATE()),
	UpdatorID varchar(255) NULL,
	LastUpdate datetime NULL DEFAULT (GETDATE())
);
GO
CREATE TABLE ShEntryTypeGroups (
	ShEntryTypeID int NULL,
	ShTrackingGroupID int NULL
);
GO
CREATE TABLE ShTrackingConfigs (
	ShTrackingConfigID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	TrackingConfigName varchar(255) NULL,
	Description varchar(255) NULL,
	ShTrackingGroupID int NULL,
	IsActive bit NULL DEFAULT (1),
	CreatorID varchar(255) NULL,
	CreateDate datetime NULL DEFAULT (GETDATE()),
	UpdatorID varchar(255) NULL,
	LastUpdate datetime NULL DEFAULT (GETDATE())
);
GO
CREATE TABLE ShTrackingConfigEntryTypes (
	ShTrackingConfigEntryTypeID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	ShTrackingConfigID int NULL,
	ShEntryTypeID int NULL
);
GO
CREATE TABLE ShTrackingConfigAttributes (
	ShTrackingConfigAttributeID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	ShTrackingConfigEntryTypeID int NULL,
	ShAttributeID int NULL,
	DefaultValue varchar(max) NULL,
	Hidden bit NULL DEFAULT (0),
	Required bit NULL DEFAULT (0)
);
GO
CREATE TABLE ShTrackingConfigAttributeStatuses (
	ShTrackingConfigAttributeID int NULL,
	ShEntryTypeID int NULL
);
GO
CREATE TABLE ShTrackingConfigLinks (
	ShTrackingConfigLinkID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	ShTrackingConfigID int NULL,
	LinkID int NULL,
	ShTrackingGroupID int NULL
);
GO
CREATE TABLE ShTrackingValueGroups (
	ShTrackingValueGroupID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	ShEntryTypeID int NULL,
	ShTrackingGroupID int NULL,
	LinkID int NULL,
	OLDShTrackingValueGroupID int NULL,
	Posted bit NULL DEFAULT (0),
	CreateDate datetime NULL DEFAULT (GETDATE())
);
GO
CREATE TABLE ShAttributeValues (
	ShAttributeValueID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	ShTrackingValueGroupID int NULL,
	ShAttributeID int NULL,
	IDVal int NULL,
	TextVal varchar(max) NULL,
	MeterReadingGroupID int NULL,
	Required bit NULL DEFAULT (0),
	CreatorID varchar(255) NULL,
	CreateDate datetime NULL DEFAULT (GETDATE()),
	UpdatorID varchar(255) NULL,
	LastUpdate datetime NULL DEFAULT (GETDATE())
);
GO
INSERT INTO SHInvoiceTypes (Type, Description) VALUES ('I', 'Invoice');
INSERT INTO SHInvoiceTypes (Type, Description) VALUES ('DM', 'Debit Memo');
INSERT INTO SHInvoiceTypes (Type, Description) VALUES ('CM', 'Credit Memo');
INSERT INTO ShTransactionTypes (TransactionTypeID, TransactionType, Module) VALUES (1, 'Sales Invoice', 'S/O');
INSERT INTO ShTransactionTypes (TransactionTypeID, TransactionType, Module) VALUES (2, 'Sales Credit Memo', 'S/O');
INSERT INTO ShTransactionTypes (TransactionTypeID, TransactionType, Module) VALUES (3, 'Sales Debit Memo', 'S/O');
INSERT INTO ShTransactionTypes (TransactionTypeID, TransactionType, Module) VALUES (4, 'Invoice', 'A/R');
INSERT INTO ShTransactionTypes (TransactionTypeID, TransactionType, Module) VALUES (5, 'Debit Memo', 'A/R');
INSERT INTO ShTransactionTypes (TransactionTypeID, TransactionType, Module) VALUES (6, 'Credit Memo', 'A/R');
INSERT INTO ShTransactionTypes (TransactionTypeID, TransactionType, Module) VALUES (7, 'Service Contract Invoice', 'S/C');
INSERT INTO ShTransactionTypes (TransactionTypeID, TransactionType, Module) VALUES (8, 'Service Contract Credit Memo', 'S/C');
INSERT INTO ShTransactionTypes (TransactionTypeID, TransactionType, Module) VALUES (9, 'Contract Renewal Invoice', 'S/C');
INSERT INTO ShTransactionTypes (TransactionTypeID, TransactionType, Module) VALUES (10, 'Contract Renewal Credit Memo', 'S/C');
INSERT INTO ShTransactionTypes (TransactionTypeID, TransactionType, Module) VALUES (11, 'Project Billing Invoice', 'S/C');
INSERT INTO ShTransactionTypes (TransactionTypeID, TransactionType, Module) VALUES (12, 'Project Billing Credit Memo', 'S/C');
INSERT INTO ShTransactionTypes (TransactionTypeID, TransactionType, Module) VALUES (14, 'Customer Payment', 'A/R');
INSERT INTO ShTransactionTypes (TransactionTypeID, TransactionType, Module) VALUES (15, 'Customer Payment Reversal', 'A/R');
INSERT INTO ShTransactionTypes (TransactionTypeID, TransactionType, Module) VALUES (16, 'Applied Customer Payment', 'A/R');
INSERT INTO ShTransactionTypes (TransactionTypeID, TransactionType, Module) VALUES (17, 'Applied Customer Payment Reversal', 'A/R');
INSERT INTO ShTransactionTypes (TransactionTypeID, TransactionType, Module) VALUES (18, 'Customer Refund', 'A/R');
INSERT INTO ShTransactionTypes (TransactionTypeID, TransactionType, Module) VALUES (19, 'Customer Refund Reversal', 'A/R');
INSERT INTO ShTransactionTypes (TransactionTypeID, TransactionType, Module) VALUES (20, 'Applied Customer Refund', 'A/R');
INSERT INTO ShTransactionTypes (TransactionTypeID, TransactionType, Module) VALUES (21, 'Applied Customer Refund Reversal', 'A/R');
INSERT INTO ShTransactionTypes (TransactionTypeID, TransactionType, Module) VALUES (22, 'Vendor Payment', 'A/P');
INSERT INTO ShTransactionTypes (TransactionTypeID, TransactionType, Module) VALUES (23, 'Vendor Payment Reversal', 'A/P');
INSERT INTO ShTransactionTypes (TransactionTypeID, TransactionType, Module) VALUES (24, 'Applied Vendor Payment', 'A/P');
INSERT INTO ShTransactionTypes (TransactionTypeID, TransactionType, Module) VALUES (25, 'Applied Vendor Payment Reversal', 'A/P');
INSERT INTO ShTransactionTypes (TransactionTypeID, TransactionType, Module) VALUES (26, 'Vendor Refund', 'A/P');
INSERT INTO ShTransactionTypes (TransactionTypeID, TransactionType, Module) VALUES (27, 'Vendor Refund Reversal', 'A/P');
INSERT INTO ShTransactionTypes (TransactionTypeID, TransactionType, Module) VALUES (28, 'Applied Vendor Refund', 'A/P');
INSERT INTO ShTransactionTypes (TransactionTypeID, TransactionType, Module) VALUES (29, 'Applied Vendor Refund Reversal', 'A/P');
INSERT INTO ShTransactionTypes (TransactionTypeID, TransactionType, Module) VALUES (31, 'Sales Order Fulfillment', 'S/O');
INSERT INTO ShTransactionTypes (TransactionTypeID, TransactionType, Module) VALUES (40, 'Vendor Invoice', 'A/P');
INSERT INTO ShTransactionTypes (TransactionTypeID, TransactionType, Module) VALUES (41, 'Vendor Credit Memo', 'A/P');
INSERT INTO ShTransactionTypes (TransactionTypeID, TransactionType, Module) VALUES (42, 'Vendor Debit Memo', 'A/P');
INSERT INTO ShTransactionTypes (TransactionTypeID, TransactionType, Module) VALUES (43, 'Purchase Invoice', 'A/P');
INSERT INTO ShTransactionTypes (TransactionTypeID, TransactionType, Module) VALUES (44, 'Purchase Credit Memo', 'A/P');
INSERT INTO ShTransactionTypes (TransactionTypeID, TransactionType, Module) VALUES (45, 'Purchase Debit Memo', 'A/P');
INSERT INTO ShTransactionTypes (TransactionTypeID, TransactionType, Module) VALUES (46, 'Purchase Receipt', 'P/O');
INSERT INTO ShTransactionTypes (TransactionTypeID, TransactionType, Module) VALUES (47, 'RTV Shipment', 'P/O');
INSERT INTO ShTransactionTypes (TransactionTypeID, TransactionType, Module) VALUES (48, 'Purchase/RTV Receipt', 'P/O');
INSERT INTO ShTransactionTypes (TransactionTypeID, TransactionType, Module) VALUES (49, 'RTV Return Shipment', 'P/O');
INSERT INTO ShTransactionTypes (TransactionTypeID, TransactionType, Module) VALUES (52, 'Meter Reading', 'M/T');
INSERT INTO ShTransactionTypes (TransactionTypeID, TransactionType, Module) VALUES (55, 'Shipment', 'S/O');
INSERT INTO ShTransactionTypes (TransactionTypeID, TransactionType, Module) VALUES (56, 'Shipment Void', 'S/O');
INSERT INTO ShTransactionTypes (TransactionTypeID, TransactionType, Module) VALUES (57, 'Asset Depreciation', 'G/L');
INSERT INTO ShTransactionTypes (TransactionTypeID, TransactionType, Module) VALUES (58, 'Asset Adjustment', 'G/L');
INSERT INTO ShTransactionTypes (TransactionTypeID, TransactionType, Module) VALUES (62, 'Drop Shipment', 'S/O');
INSERT INTO ShTransactionTypes (TransactionTypeID, TransactionType, Module) VALUES (63, 'Drop Shipment Void', 'S/O');
INSERT INTO ShTransactionTypes (TransactionTypeID, TransactionType, Module) VALUES (109, 'Applied Invoice', 'A/R');
INSERT INTO ShTransactionTypes (TransactionTypeID, TransactionType, Module) VALUES (110, 'Applied Invoice Reversal', 'A/R');
INSERT INTO ShTransactionTypes (TransactionTypeID, TransactionType, Module) VALUES (111, 'Vendor Check', 'A/P');
GO
SET IDENTITY_INSERT SHTaxFlags ON;
INSERT INTO SHTaxFlags (TaxFlagID, TaxFlag, Description, Active, BitValue, FlagType) VALUES (1, 'NONE', 'Not taxed', 1, 0, 1);
INSERT INTO SHTaxFlags (TaxFlagID, TaxFlag, Description, Active, BitValue, FlagType) VALUES (2, 'TAXABLE', 'Taxable', 1, 1, 1);
SET IDENTITY_INSERT SHTaxFlags OFF;
GO
SET IDENTITY_INSERT SHNoteTypes ON;
INSERT INTO SHNoteTypes (NoteTypeID, NoteType, Description, IsEditable, IsSystemType, IsSelectable, Active) VALUES (1, 'PPN', 'Post PM Note', 0, 1, 0, 1);
INSERT INTO SHNoteTypes (NoteTypeID, NoteType, Description, IsEditable, IsSystemType, IsSelectable, Active) VALUES (2, 'EVENT', 'Event Note', 0, 1, 0, 1);
INSERT INTO SHNoteTypes (NoteTypeID, NoteType, Description, IsEditable, IsSystemType, IsSelectable, Active) VALUES (3, 'DTC', 'Delay to Close', 0, 1, 1, 1);
INSERT INTO SHNoteTypes (NoteTypeID, NoteType, Description, IsEditable, IsSystemType, IsSelectable, Active) VALUES (4, 'VOID', 'Void Note', 0, 1, 0, 1);
SET IDENTITY_INSERT SHNoteTypes OFF;
INSERT INTO ShOnHoldCodes (OnHoldCode, Description, SystemCode, TypeID, Active, StampColor, IncludeDescriptionInStamp) VALUES ('ScheduledResponseReset', 'Scheduled response reset', 1, 3, 1, 16711680, 1);
GO
CREATE TABLE ShAgentCustomProperties (
	AgentCustomPropertyID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	AgentID int NULL,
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
