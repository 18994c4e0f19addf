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
CREATE TABLE ShAttributeGroups (
	ShAttributeID int NULL,
	ShTrackingGroupID int NULL
);
GO
CREATE TABLE ShAttributes (
	SystemDefinitionID int NULL,
	ShAttributeID int NULL,
	AttributeName varchar(255) NULL,
	Description varchar(255) NULL,
	SHAttributeDataTypeID int NULL,
	IsActive bit NULL DEFAULT (0),
	LookupCtrlType varchar(255) NULL,
	ResponseConstraint varchar(255) NULL,
	UpdateDate datetime NULL,
	DefaultValue bit NULL DEFAULT (0),
	Hidden bit NULL DEFAULT (0),
	Required bit NULL DEFAULT (0),
	ShTrackingConfigAttributeID int NULL,
	CreatorID varchar(255) NULL,
	CreateDate datetime NULL DEFAULT (GETDATE()),
	UpdatorID varchar(255) NULL,
	LastUpdate datetime NULL DEFAULT (GETDATE())
);
GO
CREATE TABLE ShAttributesSystemDefinitions (
	ShowUser varchar(255) NULL,
	SystemDefinitionID int NULL
);
GO
CREATE TABLE ShAttributeValues (
	TextVal varchar(255) NULL,
	IDVal varchar(255) NULL,
	MeterReadingGroupID int NULL,
	ShAttributeID int NULL,
	ShTrackingValueGroupID int NULL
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
	ChangeOrderStatusID int NOT NULL PRIMARY KEY,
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
	ChangeOrderTypeID int NOT NULL PRIMARY KEY,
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
CREATE TABLE ShEntryTypeGroups (
	ShEntryTypeID int NULL,
	ShTrackingGroupID int NULL
);
GO
CREATE TABLE ShEntryTypes (
	BaseTypeID int NULL,
	ShEntryTypeID int NULL,
	TransActionTypeID int NULL,
	EntryName varchar(255) NULL,
	Description varchar(255) NULL,
	TypeID int NULL,
	EquipmentHistoryDescription varchar(255) NULL,
	Active bit NULL DEFAULT (0),
	UpdateDate datetime NULL,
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
	ServiceHourID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	ServiceHourCodeID int NULL,
	DayOfWeek int NULL,
	OpeningTime datetime NULL,
	ClosingTime datetime NULL,
	DayID int NULL,
	DateOfHoliday datetime NULL,
	Description varchar(255) NULL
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
CREATE TABLE ShTrackingConfigAttributes (
	ShTrackingConfigAttributeID int NULL,
	ShTrackingConfigEntryTypeID int NULL,
	ShAttributeID int NULL
);
GO
CREATE TABLE ShTrackingConfigAttributeStatuses (
	ShTrackingConfigAttributeID int NULL,
	ShEntryTypeID int NULL
);
GO
CREATE TABLE ShTrackingConfigEntryTypes (
	ShTrackingConfigEntryTypeID int NULL,
	ShTrackingConfigID int NULL,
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
CREATE TABLE ShTrackingConfigs (
	ShTrackingGroupID int NULL,
	TrackingConfigName varchar(255) NULL,
	ShtrackingConfigID int NULL,
	IsActive bit NULL DEFAULT (0),
	Description varchar(255) NULL
);
GO
CREATE TABLE ShTrackingGroups (
	TypeID float NULL,
	TableName varchar(255) NULL,
	ColumnName varchar(255) NULL,
	ShTrackingGroupID int NULL,
	UseLinkID bit NULL DEFAULT (0),
	GroupName varchar(255) NULL,
	ShAttributeValueID int NULL
);
GO
CREATE TABLE ShTrackingValueGroups (
	ShTrackingValueGroupID int NULL,
	ShEntryTypeID int NULL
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
