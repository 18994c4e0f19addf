CREATE TABLE ICAdjustmentCodes (
    AdjustmentCodeID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    AdjustmentCode varchar(255) NULL,
    Description varchar(255) NULL,
    UseOverrideGLID bit NULL DEFAULT (0),
    GLID int NULL,
    UseOverrideDeptID bit NULL DEFAULT (0),
    DeptID int NULL,
    Active bit NULL DEFAULT (0),
    CreatorID varchar(50) NULL,
    UpdatorID varchar(50) NULL,
    CreateDate datetime NULL DEFAULT (GETDATE()),
    LastUpdate datetime NULL DEFAULT (GETDATE())
);
GO
CREATE TABLE ICBarCodePrintList (
    ItemID int NULL,
    Price money NULL DEFAULT (0),
    CreatorID varchar(255) NULL
);
GO
CREATE TABLE ICBarcodeTypeDetails (
    BarcodeTypeID int NULL,
    DetailID int NULL,
    BarcodeSegmentID int NULL,
    CharStart int NULL DEFAULT (0),
    CharEnd int NULL DEFAULT (0),
    BarcodeSegment varchar(255) NULL
);
GO
CREATE TABLE ICBarcodeTypes (
    BarcodeTypeID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    BarcodeType varchar(255) NULL,
    Description varchar(255) NULL,
    UpdatorID varchar(255) NULL,
    LastUpdate datetime NULL DEFAULT (GETDATE()),
    CreatorID varchar(255) NULL,
    CreateDate datetime NULL DEFAULT (GETDATE())
);
GO
CREATE TABLE ICBins (
    BinID int NOT NULL PRIMARY KEY,
    Bin varchar(255) NULL,
    Description varchar(255) NULL,
    StockTypeID int NULL,
    ProtectionFlag int NULL DEFAULT (0),
    PickOrder int NULL DEFAULT (0),
    Active bit NULL DEFAULT (0),
    UpdatorID varchar(255) NULL,
    WarehouseID int NULL,
    CreatorID varchar(255) NULL,
    LastUpdate datetime NULL DEFAULT (GETDATE()),
    IsDefault int NULL DEFAULT (0)
);
GO
CREATE TABLE ICCategories (
    CategoryID int NOT NULL PRIMARY KEY,
    Category varchar(255) NULL,
    Description varchar(255) NULL,
    WebEnabled bit NULL DEFAULT (0),
    CustomerPricingEnabled bit NULL DEFAULT (0),
    Active bit NULL DEFAULT (0),
    CreatorID varchar(255) NULL,
    UpdatorID varchar(255) NULL,
    CreateDate datetime NULL DEFAULT (GETDATE()),
    LastUpdate datetime NULL DEFAULT (GETDATE())
);
GO
CREATE TABLE ICCostPoolItems (
    AvgCost money NULL DEFAULT (0),
    CostPoolID int NULL,
    ItemID int NULL,
    Quantity float NULL DEFAULT (0),
    TotalCost money NULL DEFAULT (0)
);
GO
CREATE TABLE ICCostPools (
    CostPoolID int NOT NULL PRIMARY KEY,
    CostPool varchar(50) NULL,
    Description varchar(255) NULL,
    WarehouseID int NULL
);
GO
CREATE TABLE ICEquipmentCodes (
    EquipmentCodeID int NOT NULL PRIMARY KEY,
    EquipmentCode varchar(255) NULL,
    Description varchar(255) NULL,
    Active bit NULL DEFAULT (0),
    CreatorID varchar(255) NULL,
    UpdatorID varchar(255) NULL,
    CreateDate datetime NULL DEFAULT (GETDATE()),
    LastUpdate datetime NULL DEFAULT (GETDATE())
);
GO
CREATE TABLE ICExpenseCodes (
    ExpenseCodeID int NOT NULL PRIMARY KEY,
    ExpenseCode varchar(255) NULL,
    Description varchar(255) NULL,
    ExpenseGLID int NULL,
    ExpenseDeptID int NULL,
    Active bit NULL DEFAULT (0),
    UpdatorID varchar(255) NULL,
    CreatorID varchar(255) NULL,
    CreateDate datetime NULL DEFAULT (GETDATE()),
    LastUpdate datetime NULL DEFAULT (GETDATE())
);
GO
CREATE TABLE ICGroupReservations (
    GroupReservationID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    TransactionTypeID int NULL,
    CreatorID varchar(50) NULL,
    CreateDate datetime NULL DEFAULT (GETDATE())
);
GO
CREATE TABLE ICInventory (
    InventoryID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    SerialNumber varchar(50) NULL,
    Quantity float NULL DEFAULT (0),
    BinID int NULL,
    ItemID int NULL,
    WarehouseID int NULL,
    StockTypeID int NULL,
    LookupID int NULL,
    Cost money NULL DEFAULT (0),
    ReceiptDate datetime NULL,
    CreatorID varchar(50) NULL,
    CreateDate datetime NULL DEFAULT (GETDATE())
);
GO
CREATE TABLE ICInventoryCodes (
    InventoryCodeID int NOT NULL PRIMARY KEY,
    InventoryGLID int NULL,
    AdjGLID int NULL,
    InventoryDeptID int NULL,
    InventoryCode varchar(255) NULL,
    Description varchar(255) NULL,
    Active bit NULL DEFAULT (0),
    CreatorID varchar(255) NULL,
    UpdatorID varchar(255) NULL,
    CreateDate datetime NULL DEFAULT (GETDATE()),
    LastUpdate datetime NULL DEFAULT (GETDATE())
);
GO
CREATE TABLE ICItemBinDefaults (
    ItemID int NULL,
    TranType varchar(255) NULL,
    WarehouseID int NULL,
    BinID int NULL,
    CreatorID varchar(255) NULL,
    CreateDate datetime NULL DEFAULT (GETDATE()),
    UpdatorID varchar(255) NULL,
    LastUpdate datetime NULL DEFAULT (GETDATE()),
    TransType int NULL DEFAULT (0),
    Active bit NULL DEFAULT (0),
    ProtectionFlag int NULL DEFAULT (0),
    StockTypeID int NULL
);
GO
CREATE TABLE ICItemBins (
    Allocated float NULL DEFAULT (0),
    PendingAllocated float NULL DEFAULT (0),
    ItemID int NULL,
    BinID int NULL
);
GO
CREATE TABLE ICItemContractRates (
    ItemContractRateID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    ItemID int NULL,
    BillingCycleID int NULL,
    BillCodeID int NULL,
    ServiceHourCodeID int NULL,
    Rate money NULL DEFAULT (0),
    UpdatorID varchar(255) NULL,
    LastUpdate datetime NULL DEFAULT (GETDATE()),
    CreatorID varchar(255) NULL,
    CreateDate datetime NULL DEFAULT (GETDATE()),
    BillCodeDesc varchar(255) NULL,
    BillingCycleDesc varchar(255) NULL,
    ServiceHourCodeDesc varchar(255) NULL
);
GO
CREATE TABLE ICItemMaterials (
    ItemID int NULL,
    MaterialID int NULL,
    Quantity float NULL DEFAULT (0),
    CreatorID varchar(255) NULL,
    CreateDate datetime NULL DEFAULT (GETDATE()),
    UpdatorID varchar(255) NULL,
    LastUpdate datetime NULL DEFAULT (GETDATE())
);
GO
CREATE TABLE ICItemPrices (
    ItemPriceID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    ItemID int NULL,
    PriceLevelID int NULL,
    Quantity float NULL DEFAULT (0),
    Method varchar(255) NULL,
    Price money NULL DEFAULT (0),
    StartDate datetime NULL,
    EndDate datetime NULL,
    CreatorID varchar(255) NULL,
    CreateDate datetime NULL DEFAULT (GETDATE()),
    UpdatorID varchar(255) NULL,
    LastUpdate datetime NULL DEFAULT (GETDATE())
);
GO
CREATE TABLE ICItemRelatedItems (
    ItemID int NULL,
    RelatedItemID int NULL,
    Yield int NULL DEFAULT (0),
    CreatorID varchar(255) NULL,
    CreateDate datetime NULL DEFAULT (GETDATE()),
    UpdatorID varchar(255) NULL,
    LastUpdate datetime NULL DEFAULT (GETDATE())
);
GO
CREATE TABLE ICItems (
    ItemID int NOT NULL PRIMARY KEY,
    Item varchar(255) NULL,
    Description varchar(255) NULL,
    BarCode varchar(255) NULL,
    Serialized bit NULL DEFAULT (0),
    WebEnabled bit NULL DEFAULT (0),
    UMID int NULL,
    CategoryID int NULL,
    InventoryCodeID int NULL,
    Cost money NULL DEFAULT (0),
    AvgCost money NULL DEFAULT (0),
    ExpenseCodeID int NULL,
    SalesCodeID int NULL,
    BackOrder bit NULL DEFAULT (0),
    Tax bit NULL DEFAULT (0),
    RoundPrice varchar(255) NULL,
    PriceAdjustment money NULL DEFAULT (0),
    ServiceCodeID int NULL,
    Yield int NULL DEFAULT (0),
    EquipmentCodeID int NULL,
    StdOverhead money NULL DEFAULT (0),
    MfgLaborHours float NULL DEFAULT (0),
    MfgLaborRate money NULL DEFAULT (0),
    MfgType varchar(255) NULL,
    SourceCode varchar(255) NULL,
    Weight float NULL DEFAULT (0),
    WeightUMID int NULL,
    ModelID int NULL,
    TaxFlag int NULL DEFAULT (0),
    TaxFlagID int NULL,
    EnableDefaultPrice bit NULL DEFAULT (0),
    DefaultPrice float NULL DEFAULT (0),
    Remarks varchar(max) NULL,
    EnableContractUsageLimits bit NULL DEFAULT (0),
    UsageLimitMeterTypeID int NULL,
    IsReturnable bit NULL DEFAULT (0),
    WarrantyEffectiveStartDate datetime NULL,
    WarrantyEffectiveEndDate datetime NULL,
    StockingCodeID int NULL,
    Active bit NULL DEFAULT (0),
    NoteID int NULL,
    UseBaseOutCost bit NULL DEFAULT (0),
    BaseOutCost money NULL DEFAULT (0),
    OutCostGroupID int NULL,
    AutoSerialize bit NULL DEFAULT (0),
    NextSerialNumber varchar(255) NULL,
    UpdatorID varchar(255) NULL,
    IsOEMCompatibleItem bit NULL DEFAULT (0),
    OEMNumber varchar(255) NULL,
    CoreChargeItemID int NULL,
    ServiceableAsItem bit NULL DEFAULT (0),
    BaseDistributionCodeID int NULL,
    StockingSetSize float NULL DEFAULT (0),
    NoteFlag int NULL DEFAULT (0),
    CreatorID varchar(255) NULL,
    LastUpdate datetime NULL DEFAULT (GETDATE()),
    ShTrackingConfigID int NULL,
    ContractRate money NULL DEFAULT (0),
    ContractRateCycleID int NULL,
    ContractRateRoundNoDigits int NULL DEFAULT (0),
    ContractRateFlag int NULL DEFAULT (0),
    StandardQty float NULL DEFAULT (0),
    Allocated float NULL DEFAULT (0),
    RelatedItem varchar(255) NULL,
    RelatedItemDesc varchar(255) NULL,
    InvoiceNumber varchar(255) NULL,
    InvoiceID int NULL,
    SerialNumberID int NULL,
    PrefVendorID int NULL,
    OnHandQty float NULL DEFAULT (0),
    EquipmentID int NULL,
    OnHandCost money NULL DEFAULT (0),
    Ordered float NULL DEFAULT (0),
    BackOrdered float NULL DEFAULT (0),
    DefectiveQty float NULL DEFAULT (0),
    UnavailableQty float NULL DEFAULT (0),
    LastCost money NULL DEFAULT (0),
    LastCostDate datetime NULL,
    DBFileHeaderID int NULL DEFAULT (1),
    SUMPrice money NULL DEFAULT (0),
    COUNTPrice int NULL DEFAULT (0),
    BillCodeDesc varchar(255) NULL,
    BillingCycleDesc varchar(255) NULL,
    ServiceHourCodeDesc varchar(255) NULL,
    YieldOverride int NULL DEFAULT (0)
);
GO
CREATE TABLE ICItemSubstitutes (
    ItemID int NULL,
    SubstituteID int NULL,
    CreatorID varchar(255) NULL,
    CreateDate datetime NULL DEFAULT (GETDATE()),
    UpdatorID varchar(255) NULL,
    LastUpdate datetime NULL DEFAULT (GETDATE())
);
GO
CREATE TABLE ICItemUnits (
    ItemID int NULL,
    UMID int NULL,
    ConvFactor float NULL DEFAULT (0),
    CreatorID varchar(255) NULL,
    CreateDate datetime NULL DEFAULT (GETDATE()),
    UpdatorID varchar(255) NULL,
    LastUpdate datetime NULL DEFAULT (GETDATE())
);
GO
CREATE TABLE ICItemVendorMfgNumbers (
    MfgNumberID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    ItemID int NULL,
    MfgNumber varchar(255) NULL,
    DateAdded datetime NULL DEFAULT (GETDATE()),
    CreatorID varchar(255) NULL,
    CreateDate datetime NULL DEFAULT (GETDATE()),
    UpdatorID varchar(255) NULL,
    LastUpdate datetime NULL DEFAULT (GETDATE()),
    VendorID int NULL
);
GO
CREATE TABLE ICItemVendors (
    ItemID int NULL,
    VendorID int NULL,
    MfgNumber varchar(255) NULL,
    PurchaseUM varchar(255) NULL,
    ConvFactor float NULL DEFAULT (0),
    MinOrder float NULL DEFAULT (0),
    LeadTime int NULL DEFAULT (0),
    Cost money NULL DEFAULT (0),
    Preferred bit NULL DEFAULT (0),
    BarcodeTypeID int NULL,
    CreatorID varchar(255) NULL,
    CreateDate datetime NULL DEFAULT (GETDATE()),
    UpdatorID varchar(255) NULL,
    LastUpdate datetime NULL DEFAULT (GETDATE())
);
GO
CREATE TABLE ICItemWarehouses (
    StockingCodeID int NULL,
    StockMin float NULL DEFAULT (0),
    StockMax float NULL DEFAULT (0),
    AllowAutoStockQtyUpdates bit NULL DEFAULT (0),
    UpdatorID varchar(50) NULL,
    LastUpdate datetime NULL DEFAULT (GETDATE()),
    ItemID int NULL,
    WarehouseID int NULL,
    CreatorID varchar(50) NULL,
    CreateDate datetime NULL DEFAULT (GETDATE()),
    OnHandQty float NULL DEFAULT (0),
    StandardQty float NULL DEFAULT (0),
    Allocated float NULL DEFAULT (0),
    TransferAllocated float NULL DEFAULT (0),
    PendingAllocated float NULL DEFAULT (0),
    OnHandCost money NULL DEFAULT (0),
    Ordered float NULL DEFAULT (0),
    BackOrdered float NULL DEFAULT (0),
    DefectiveQty float NULL DEFAULT (0),
    UnavailableQty float NULL DEFAULT (0),
    LastCost money NULL DEFAULT (0),
    LastCostDate datetime NULL,
    TransferOrdered float NULL DEFAULT (0),
    TransferBackOrdered float NULL DEFAULT (0)
);
GO
CREATE TABLE ICItemWarranties (
    ItemWarrantyID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    ItemID int NULL,
    WarrantyCodeID int NULL,
    StartDate datetime NULL,
    EndDate datetime NULL,
    Active bit NULL DEFAULT (0),
    UpdatorID varchar(255) NULL,
    LastUpdate datetime NULL DEFAULT (GETDATE()),
    CreatorID varchar(255) NULL,
    CreateDate datetime NULL DEFAULT (GETDATE())
);
GO
CREATE TABLE ICItemWarrantyTypes (
    ItemWarrantyTypeID int NOT NULL PRIMARY KEY
);
GO
CREATE TABLE ICJobContacts (
    JobID int NULL,
    ContactID int NULL,
    CreatorID varchar(255) NULL,
    CreateDate datetime NULL DEFAULT (GETDATE()),
    UpdatorID varchar(255) NULL,
    LastUpdate datetime NULL DEFAULT (GETDATE())
);
GO
CREATE TABLE ICJobs (
    JobID int NOT NULL PRIMARY KEY,
    JobNumber varchar(255) NULL,
    Description varchar(255) NULL,
    PONumber varchar(255) NULL,
    ReqDate datetime NULL,
    EstOpenDate datetime NULL,
    EstCloseDate datetime NULL,
    OpenDate datetime NULL,
    CloseDate datetime NULL,
    CompanyID int NULL,
    BillToID int NULL,
    Active bit NULL DEFAULT (0),
    CreatorID varchar(255) NULL,
    CreateDate datetime NULL DEFAULT (GETDATE()),
    UpdatorID varchar(255) NULL,
    LastUpdate datetime NULL DEFAULT (GETDATE())
);
GO
CREATE TABLE ICJournal (
    JournalID int NOT NULL PRIMARY KEY,
    JournalNumber varchar(255) NULL,
    Type varchar(255) NULL,
    TransactionTypeID int NULL,
    Date datetime NULL,
    DatePeriod int NULL DEFAULT (0),
    Period int NULL DEFAULT (0),
    Description varchar(255) NULL,
    WarehouseID int NULL,
    AdjustmentCodeID int NULL,
    NoteID int NULL,
    NoteFlag int NULL DEFAULT (0),
    AllocatedVoucherID int NULL,
    CreatorID varchar(255) NULL,
    UpdatorID varchar(255) NULL,
    PhysicalInventoryID int NULL
);
GO
CREATE TABLE ICJournalDetailBins (
    JournalDetailBinID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    JournalID int NULL,
    DetailID int NULL,
    WarehouseID int NULL,
    BinID int NULL,
    BranchID int NULL,
    DivisionID int NULL,
    BalanceSheetGroupID int NULL,
    IntercompanyGLID int NULL,
    TargetTransactionTypeID int NULL,
    TargetTransactionDetailTableRecordID int NULL,
    TargetTransactionDetailTableFlag int NULL DEFAULT (0),
    Quantity float NULL DEFAULT (0),
    CreatorID varchar(255) NULL,
    UpdatorID varchar(255) NULL
);
GO
CREATE TABLE ICJournalDetails (
    JournalID int NULL,
    DetailID int NULL,
    ItemID int NULL,
    SerialNumber varchar(255) NULL,
    StockTypeID int NULL,
    Quantity float NULL DEFAULT (0),
    Cost money NULL DEFAULT (0),
    InventoryGLID int NULL,
    InventoryDeptID int NULL,
    AdjGLID int NULL,
    AdjDeptID int NULL,
    GLID int NULL,
    DeptID int NULL,
    BranchID int NULL,
    DivisionID int NULL,
    BalanceSheetGroupID int NULL,
    IntercompanyGLID int NULL,
    EntryModeFlag int NULL DEFAULT (0),
    CreatorID varchar(255) NULL,
    UpdatorID varchar(255) NULL
);
GO
CREATE TABLE ICLayers (
    LayerID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    Quantity float NULL DEFAULT (0),
    Cost money NULL DEFAULT (0),
    ItemID int NULL,
    CostPoolID int NULL,
    Date datetime NULL,
    TotalCost money NULL DEFAULT (0),
    SourceReference varchar(50) NULL,
    SourceTransactionTypeID int NULL
);
GO
CREATE TABLE ICLedger (
    LedgerID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    ItemID int NULL,
    WarehouseID int NULL,
    BinID int NULL,
    StockTypeID int NULL,
    SerialNumber varchar(50) NULL,
    CostPoolID int NULL,
    Date datetime NULL,
    Period int NULL DEFAULT (0),
    TransactionTypeID int NULL,
    TransactionID int NULL,
    DetailID int NULL,
    TransactionNumber varchar(50) NULL,
    Description varchar(255) NULL,
    Quantity float NULL DEFAULT (0),
    Cost money NULL DEFAULT (0),
    TotalCost money NULL DEFAULT (0),
    CreatorID varchar(50) NULL,
    CreateDate datetime NULL DEFAULT (GETDATE())
);
GO
CREATE TABLE ICMakeCustomProperties (
    MakeID int NULL
);
GO
CREATE TABLE ICMakes (
    MakeID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    ShTrackingConfigID int NULL,
    Make varchar(255) NULL,
    Description varchar(255) NULL,
    Remarks varchar(max) NULL,
    Active bit NULL DEFAULT (0),
    NoteID int NULL,
    UpdatorID varchar(255) NULL,
    LastUpdate datetime NULL DEFAULT (GETDATE()),
    NoteFlag int NULL DEFAULT (0),
    CreatorID varchar(255) NULL,
    CreateDate datetime NULL DEFAULT (GETDATE())
);
GO
CREATE TABLE ICMfgBins (
    MfgBinID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    MfgID int NULL,
    WarehouseID int NULL,
    BinID int NULL,
    BranchID int NULL,
    DivisionID int NULL,
    BalanceSheetGroupID int NULL,
    IntercompanyGLID int NULL,
    Quantity float NULL DEFAULT (0),
    CreatorID varchar(255) NULL,
    UpdatorID varchar(255) NULL
);
GO
CREATE TABLE ICMfgLabors (
    MfgID int NULL,
    DetailID int NULL,
    EmployeeID int NULL,
    Hours float NULL DEFAULT (0),
    Rate money NULL DEFAULT (0),
    Amount money NULL DEFAULT (0),
    CreatorID varchar(255) NULL,
    UpdatorID varchar(255) NULL,
    AdjAmount money NULL DEFAULT (0),
    Material money NULL DEFAULT (0)
);
GO
CREATE TABLE ICMfgMaterialBins (
    MfgMaterialBinID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    MfgID int NULL,
    DetailID int NULL,
    WarehouseID int NULL,
    BinID int NULL,
    BranchID int NULL,
    DivisionID int NULL,
    BalanceSheetGroupID int NULL,
    IntercompanyGLID int NULL,
    Quantity float NULL DEFAULT (0),
    CreatorID varchar(255) NULL,
    UpdatorID varchar(255) NULL
);
GO
CREATE TABLE ICMfgMaterials (
    MfgID int NULL,
    DetailID int NULL,
    SubAssemblyID int NULL,
    ItemID int NULL,
    SerialNumber varchar(255) NULL,
    Quantity float NULL DEFAULT (0),
    StockTypeID int NULL,
    GLID int NULL,
    DeptID int NULL,
    CreatorID varchar(255) NULL,
    UpdatorID varchar(255) NULL,
    AdjGLID int NULL,
    AdjDeptID int NULL,
    OverrideCost bit NULL DEFAULT (0),
    InventoryRemovalCost money NULL DEFAULT (0),
    AssetCostOrBasisRemovalCost money NULL DEFAULT (0),
    AssetAccumDeprRemovalCost money NULL DEFAULT (0),
    AdjAmount money NULL DEFAULT (0),
    Material money NULL DEFAULT (0),
    Cost money NULL DEFAULT (0),
    Amount money NULL DEFAULT (0)
);
GO
CREATE TABLE ICMfgs (
    MfgID int NOT NULL PRIMARY KEY,
    MfgNumber varchar(255) NULL,
    Type varchar(255) NULL,
    TransactionTypeID int NULL,
    Date datetime NULL,
    DatePeriod int NULL DEFAULT (0),
    Period int NULL DEFAULT (0),
    WorkOrderID int NULL,
    BranchID int NULL,
    DivisionID int NULL,
    BalanceSheetGroupID int NULL,
    IntercompanyGLID int NULL,
    MaterialIntercompanyGLID int NULL,
    Description varchar(255) NULL,
    ItemID int NULL,
    SerialNumber varchar(255) NULL,
    Quantity float NULL DEFAULT (0),
    StockTypeID int NULL,
    InventoryGLID int NULL,
    InventoryDeptID int NULL,
    AdjGLID int NULL,
    AdjDeptID int NULL,
    LaborGLID int NULL,
    LaborDeptID int NULL,
    StdOverhead money NULL DEFAULT (0),
    OverheadGLID int NULL,
    OverheadDeptID int NULL,
    Labor money NULL DEFAULT (0),
    Overhead money NULL DEFAULT (0),
    JobID int NULL,
    AssetID int NULL,
    AssetGLID int NULL,
    AccumDeprGLID int NULL,
    CreatorID varchar(255) NULL,
    UpdatorID varchar(255) NULL,
    AdjAmount money NULL DEFAULT (0),
    Material money NULL DEFAULT (0)
);
GO
CREATE TABLE ICModelCategories (
    ModelCategoryID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    ModelCategory varchar(255) NULL,
    Description varchar(255) NULL,
    Active bit NULL DEFAULT (0),
    CreatorID varchar(50) NULL,
    UpdatorID varchar(50) NULL,
    CreateDate datetime NULL DEFAULT (GETDATE()),
    LastUpdate datetime NULL DEFAULT (GETDATE())
);
GO
CREATE TABLE ICModelCustomProperties (
    ModelID int NULL
);
GO
CREATE TABLE ICModels (
    ModelID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    RequireMeteronServiceCalls bit NULL DEFAULT (0),
    ShTrackingConfigID int NULL,
    Model varchar(255) NULL,
    Description varchar(255) NULL,
    MakeID int NULL,
    ModelCategoryID int NULL,
    IsHost bit NULL DEFAULT (0),
    IsAccessory bit NULL DEFAULT (0),
    IsMetered bit NULL DEFAULT (0),
    PriorityID int NULL,
    PriorityWeight float NULL DEFAULT (0),
    UseSystemCBCAParams bit NULL DEFAULT (0),
    CANoCalls int NULL DEFAULT (0),
    CANoClicks int NULL DEFAULT (0),
    CANoDays int NULL DEFAULT (0),
    CBNoDays int NULL DEFAULT (0),
    CBNoClicks int NULL DEFAULT (0),
    Remarks varchar(max) NULL,
    Active bit NULL DEFAULT (0),
    NoteID int NULL,
    NoteFlag int NULL DEFAULT (0),
    MeterInstructions varchar(max) NULL,
    IntroductionDate datetime NULL,
    MfgDiscontinuedDate datetime NULL,
    ServiceDiscontinuedDate datetime NULL,
    UpdatorID varchar(255) NULL,
    LastUpdate datetime NULL DEFAULT (GETDATE()),
    CreatorID varchar(255) NULL,
    CreateDate datetime NULL DEFAULT (GETDATE()),
    DBFileHeaderID int NULL DEFAULT (1)
);
GO
CREATE TABLE ICOutCostCodes (
    OutCostCodeID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    OutCostCode varchar(255) NULL,
    Description varchar(255) NULL,
    OutCostGroupID int NULL,
    Rate float NULL DEFAULT (0),
    Active bit NULL DEFAULT (0),
    UpdatorID varchar(255) NULL,
    LastUpdate datetime NULL DEFAULT (GETDATE()),
    CreatorID varchar(255) NULL,
    CreateDate datetime NULL DEFAULT (GETDATE())
);
GO
CREATE TABLE ICOutCostGroups (
    OutCostGroupID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    OutCostGroup varchar(255) NULL,
    Description varchar(255) NULL,
    Active bit NULL DEFAULT (0),
    IsSystemGroup bit NULL DEFAULT (0),
    DefaultRate float NULL DEFAULT (0),
    UpdatorID varchar(255) NULL,
    LastUpdate datetime NULL DEFAULT (GETDATE()),
    CreatorID varchar(255) NULL,
    CreateDate datetime NULL DEFAULT (GETDATE())
);
GO
CREATE TABLE ICPhysicalInventory (
    PhysicalInventoryID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    Posted varchar(1) NULL DEFAULT ('N'),
    QuantityCounted float NULL,
    InventoriedBy varchar(255) NULL,
    UpdatorID varchar(255) NULL,
    LastUpdate datetime NULL DEFAULT (GETDATE()),
    PhysicalInventoryNo varchar(255) NULL,
    DetailID int NULL
);
GO
CREATE TABLE ICPickets (
    PicketID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    PicketNumber varchar(15) NULL,
    TOID int NULL,
    WarehouseID int NULL,
    Batch varchar(15) NULL,
    Date datetime NULL,
    Status varchar(2) NULL,
    CreatorID varchar(50) NULL,
    UpdatorID varchar(50) NULL,
    CreateDate datetime NULL DEFAULT (GETDATE()),
    LastUpdate datetime NULL DEFAULT (GETDATE())
);
GO
CREATE TABLE ICQOrders (
    POQID int NULL,
    POQDetailBinID int NULL
);
GO
CREATE TABLE ICQTransferOrderDetails (
    WarehouseID int NULL,
    BinID int NULL,
    DetailID int NULL,
    ItemID int NULL,
    Quantity float NULL DEFAULT (0),
    Canceled float NULL DEFAULT (0),
    UM varchar(255) NULL,
    SourceWarehouseID int NULL,
    RequestID int NULL,
    RequestDetailID int NULL,
    CallID int NULL,
    CallMaterialBinID int NULL,
    SOID int NULL,
    SODetailBinID int NULL,
    LinkedTransactionNumber varchar(255) NULL,
    UpdatorID varchar(255) NULL,
    CreatorID varchar(255) NULL,
    LastUpdate datetime NULL DEFAULT (GETDATE()),
    Transfered float NULL DEFAULT (0),
    Picketed float NULL DEFAULT (0),
    TOQID int NULL
);
GO
CREATE TABLE ICQTransferOrders (
    TOQID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    TONumber varchar(255) NULL,
    AgentID int NULL,
    BranchID int NULL,
    SourceWarehouseID int NULL,
    DestWarehouseID int NULL,
    Date datetime NULL,
    Description varchar(255) NULL,
    ReqDate datetime NULL,
    Remarks varchar(max) NULL,
    ShipToTypeID int NULL,
    ShipToID int NULL,
    ShipToName varchar(255) NULL,
    ShipToAttn varchar(255) NULL,
    ShipToAddress varchar(255) NULL,
    ShipToCity varchar(255) NULL,
    ShipToState varchar(255) NULL,
    ShipToZip varchar(255) NULL,
    ShipToCountry varchar(255) NULL,
    NoteID int NULL,
    UpdatorID varchar(255) NULL,
    NoteFlag int NULL DEFAULT (0),
    CreatorID varchar(255) NULL,
    LastUpdate datetime NULL DEFAULT (GETDATE())
);
GO
CREATE TABLE ICRequestDetails (
    RequestID int NULL,
    DetailID int NULL,
    ItemID int NULL,
    Quantity float NULL DEFAULT (0),
    UM varchar(50) NULL,
    WarehouseID int NULL,
    BinID int NULL,
    Transfered float NULL DEFAULT (0),
    Picketed float NULL DEFAULT (0),
    TransferOrdered float NULL DEFAULT (0),
    PurchaseOrdered float NULL DEFAULT (0),
    Canceled float NULL DEFAULT (0),
    CreatorID varchar(50) NULL,
    CreateDate datetime NULL DEFAULT (GETDATE()),
    UpdatorID varchar(50) NULL,
    LastUpdate datetime NULL DEFAULT (GETDATE())
);
GO
CREATE TABLE ICRequests (
    RequestID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    AgentID int NULL,
    BranchID int NULL,
    Description varchar(255) NULL,
    ReqDate datetime NULL,
    Remarks varchar(max) NULL,
    CreatorID varchar(50) NULL,
    CreateDate datetime NULL DEFAULT (GETDATE()),
    UpdatorID varchar(50) NULL,
    LastUpdate datetime NULL DEFAULT (GETDATE())
);
GO
CREATE TABLE ICReservations (
    ReservationID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    GroupReservationID int NULL,
    ItemID int NULL,
    Quantity float NULL DEFAULT (0),
    WarehouseID int NULL,
    SerialNumber varchar(255) NULL,
    BinID int NULL,
    UpdatorID varchar(255) NULL,
    LastUpdate datetime NULL DEFAULT (GETDATE()),
    CreatorID varchar(255) NULL
);
GO
CREATE TABLE icreturncodes (
    ReturnCodeID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    Description varchar(50) NULL,
    ReturnCode varchar(15) NULL,
    StockTypeID int NULL,
    AllowCostOverride bit NULL DEFAULT (0),
    Active bit NULL DEFAULT (0),
    CostingTypeFlag int NULL DEFAULT (0),
    CreatorID varchar(50) NULL,
    UpdatorID varchar(50) NULL,
    CreateDate datetime NULL DEFAULT (GETDATE()),
    LastUpdate datetime NULL DEFAULT (GETDATE())
);
GO
CREATE TABLE ICSalesCodes (
    SalesCodeID int NOT NULL PRIMARY KEY,
    SalesCode varchar(255) NULL,
    Description varchar(255) NULL,
    SalesGLID int NULL,
    SalesDeptID int NULL,
    SalesAdjGLID int NULL,
    CostOfGoodsGLID int NULL,
    CostOfGoodsAppliedGLID int NULL,
    POSDeptID int NULL,
    UnearnedRevenueGLID int NULL,
    Active bit NULL DEFAULT (0),
    UpdatorID varchar(255) NULL,
    LastUpdate datetime NULL DEFAULT (GETDATE()),
    CreatorID varchar(255) NULL,
    CreateDate datetime NULL DEFAULT (GETDATE())
);
GO
CREATE TABLE ICSalesServiceLedger (
    LedgerID int NULL,
    TransactionID int NULL
);
GO
CREATE TABLE ICSalesServiceLedgerDetails (
    Description varchar(255) NULL,
    OutCost money NULL DEFAULT (0),
    OutCostExtended money NULL DEFAULT (0),
    LedgerID int NULL,
    TransactionDetailID int NULL,
    TransactionDetailBinID int NULL
);
GO
CREATE TABLE ICSerialNumbers (
    LookupID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    SerialNumber varchar(50) NULL,
    AssetID int NULL,
    Cost money NULL DEFAULT (0),
    ItemID int NULL,
    WarehouseID int NULL,
    BinID int NULL,
    Status varchar(1) NULL,
    GroupReservationID int NULL,
    SubStatus varchar(1) NULL,
    LinkedTransactionNumber varchar(50) NULL,
    CreateDate datetime NULL DEFAULT (GETDATE()),
    StockTypeID int NULL,
    CreatorID varchar(50) NULL,
    UpdatorID varchar(50) NULL,
    LastUpdate datetime NULL DEFAULT (GETDATE())
);
GO
CREATE TABLE ICServiceCodes (
    ServiceCodeID int NOT NULL PRIMARY KEY,
    ServiceCode varchar(255) NULL,
    Description varchar(255) NULL,
    SalesGLID int NULL,
    SalesDeptID int NULL,
    SalesAdjGLID int NULL,
    CostOfGoodsGLID int NULL,
    CostOfGoodsAppliedGLID int NULL,
    Category varchar(255) NULL,
    Active bit NULL DEFAULT (0),
    UpdatorId varchar(255) NULL,
    LastUpdate datetime NULL DEFAULT (GETDATE()),
    CreatorID varchar(255) NULL,
    CreateDate datetime NULL DEFAULT (GETDATE())
);
GO
CREATE TABLE ICStockingCodes (
    StockingCodeID int NOT NULL PRIMARY KEY,
    StockingCode varchar(50) NULL,
    Description varchar(255) NULL
);
GO
CREATE TABLE ICTransactionWarranties (
    TransactionWarrantyID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    TransactionWarrantyGroupID int NULL,
    WarrantyCodeID int NULL,
    ItemWarrantyTypeID int NULL,
    WarrantyTypeID int NULL,
    UserWarrantyNotice varchar(255) NULL,
    WarrantyMeterTypeID int NULL,
    PartEndDate datetime NULL,
    PartEndMeter float NULL DEFAULT (0),
    LaborEndDate datetime NULL,
    LaborEndMeter float NULL DEFAULT (0),
    WarrantyEndDate datetime NULL,
    WarrantyEndMeter float NULL DEFAULT (0),
    ExpiringMeterReadingGroupID int NULL,
    MostRecentActual float NULL DEFAULT (0),
    Active bit NULL DEFAULT (0),
    UpdatorID varchar(255) NULL,
    LastUpdate datetime NULL DEFAULT (GETDATE()),
    CreatorID varchar(255) NULL,
    CreateDate datetime NULL DEFAULT (GETDATE())
);
GO
CREATE TABLE ICTransactionWarrantyGroups (
    EquipmentID int NULL,
    ItemID int NULL,
    SerialNumber varchar(255) NULL,
    Quantity int NULL DEFAULT (0),
    QuantityUsed int NULL DEFAULT (0),
    QuantityVoid int NULL,
    TransactionTypeID int NULL,
    TransactionID int NULL,
    TransactionDetailID int NULL,
    Reference varchar(255) NULL,
    SubReference varchar(255) NULL,
    MeterReadingGroupID int NULL,
    LinkWarrantyGroupID int NULL,
    UpdatorID varchar(255) NULL,
    LastUpdate datetime NULL DEFAULT (GETDATE()),
    CreatorID varchar(255) NULL,
    CreateDate datetime NULL DEFAULT (GETDATE()),
    TransactionWarrantyGroupID int NULL,
    Item varchar(255) NULL,
    Description varchar(255) NULL
);
GO
CREATE TABLE ICTransactionWarrantyVoids (
    ICTransactionWarrantyVoidID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    TransactionWarrantyGroupID int NULL,
    Quantity int NULL DEFAULT (0),
    IsVoid bit NULL DEFAULT (0),
    VoidingReason varchar(255) NULL,
    CreatorID varchar(255) NULL,
    CreateDate datetime NULL DEFAULT (GETDATE()),
    Item varchar(255) NULL,
    Description varchar(255) NULL
);
GO
CREATE TABLE ICTransferDetailBins (
    TransferDetailBinID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    TransferID int NULL,
    DetailID int NULL,
    WarehouseID int NULL,
    BinID int NULL,
    Quantity float NULL DEFAULT (0),
    BranchID int NULL,
    DivisionID int NULL,
    BalanceSheetGroupID int NULL,
    IntercompanyGLID int NULL,
    CreatorID varchar(255) NULL,
    UpdatorID varchar(255) NULL
);
GO
CREATE TABLE ICTransferDetails (
    TransferID int NULL,
    DetailID int NULL,
    RequestID int NULL,
    RequestDetailID int NULL,
    TOID int NULL,
    TODetailID int NULL,
    ItemID int NULL,
    SerialNumber varchar(255) NULL,
    UM varchar(255) NULL,
    Quantity float NULL DEFAULT (0),
    WarehouseID int NULL,
    BinID int NULL,
    StockTypeID int NULL,
    SourceStockTypeID int NULL,
    AssetID int NULL,
    InventoryGLID int NULL,
    InventoryDeptID int NULL,
    AdjGLID int NULL,
    AdjDeptID int NULL,
    AssetGLID int NULL,
    AccumDeprGLID int NULL,
    BranchID int NULL,
    DivisionID int NULL,
    BalanceSheetGroupID int NULL,
    IntercompanyGLID int NULL,
    Ordered float NULL DEFAULT (0),
    Requested float NULL DEFAULT (0),
    Canceled float NULL DEFAULT (0),
    PODetailBinID int NULL,
    CallID int NULL,
    CallMaterialBinID int NULL,
    SOID int NULL,
    SODetailBinID int NULL,
    LinkedTransactionNumber varchar(255) NULL,
    LinkedTransactionNewBinID int NULL,
    LinkedTransactionTransferredTo bit NULL DEFAULT (0),
    CreatorID varchar(255) NULL,
    UpdatorID varchar(255) NULL
);
GO
CREATE TABLE ICTransferOrderDetails (
    WarehouseID int NULL,
    BinID int NULL,
    DetailID int NULL,
    ItemID int NULL,
    Quantity float NULL DEFAULT (0),
    Canceled float NULL DEFAULT (0),
    UM varchar(255) NULL,
    SourceWarehouseID int NULL,
    RequestID int NULL,
    RequestDetailID int NULL,
    CallID int NULL,
    CallMaterialBinID int NULL,
    SOID int NULL,
    SODetailBinID int NULL,
    LinkedTransactionNumber varchar(255) NULL,
    UpdatorID varchar(255) NULL,
    CreatorID varchar(255) NULL,
    LastUpdate datetime NULL DEFAULT (GETDATE()),
    Transfered float NULL DEFAULT (0),
    Picketed float NULL DEFAULT (0),
    TOID int NULL
);
GO
CREATE TABLE ICTransferOrderReservations (
    TOReservationID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    TOID int NULL,
    TODetailID int NULL,
    GroupReservationID int NULL,
    ItemID int NULL,
    Quantity float NULL DEFAULT (0),
    WarehouseID int NULL,
    BinID int NULL,
    StockTypeID int NULL,
    LastUpdate datetime NULL DEFAULT (GETDATE()),
    UpdatorID varchar(255) NULL,
    CreatorID varchar(255) NULL,
    SOID int NULL,
    SODetailBinID int NULL,
    CallID int NULL,
    CallMaterialBinID int NULL,
    LinkedTransactionNumber varchar(255) NULL,
    POID int NULL,
    PODetailID int NULL
);
GO
CREATE TABLE ICTransferOrders (
    TOID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    TONumber varchar(255) NULL,
    AgentID int NULL,
    BranchID int NULL,
    SourceWarehouseID int NULL,
    DestWarehouseID int NULL,
    Date datetime NULL,
    Description varchar(255) NULL,
    ReqDate datetime NULL,
    Remarks varchar(max) NULL,
    ShipToTypeID int NULL,
    ShipToID int NULL,
    ShipToName varchar(255) NULL,
    ShipToAttn varchar(255) NULL,
    ShipToAddress varchar(255) NULL,
    ShipToCity varchar(255) NULL,
    ShipToState varchar(255) NULL,
    ShipToZip varchar(255) NULL,
    ShipToCountry varchar(255) NULL,
    NoteID int NULL,
    UpdatorID varchar(255) NULL,
    NoteFlag int NULL DEFAULT (0),
    CreatorID varchar(255) NULL,
    LastUpdate datetime NULL DEFAULT (GETDATE()),
    PicketID int NULL
);
GO
CREATE TABLE ICTransfers (
    TransferID int NOT NULL PRIMARY KEY,
    TransferNumber varchar(255) NULL,
    TransactionTypeID int NULL,
    BranchID int NULL,
    Date datetime NULL,
    DatePeriod int NULL DEFAULT (0),
    Period int NULL DEFAULT (0),
    Description varchar(255) NULL,
    PicketID int NULL,
    ShipToTypeID int NULL,
    ShipToID int NULL,
    ShipToName varchar(255) NULL,
    ShipToAttn varchar(255) NULL,
    ShipToAddress varchar(255) NULL,
    ShipToCity varchar(255) NULL,
    ShipToState varchar(255) NULL,
    ShipToZip varchar(255) NULL,
    ShipToCountry varchar(255) NULL,
    TransferTypeID int NULL,
    NoteID int NULL,
    NoteFlag int NULL DEFAULT (0),
    POID int NULL,
    SrcWarehouseID int NULL,
    DestWarehouseID int NULL,
    CreatorID varchar(255) NULL,
    UpdatorID varchar(255) NULL,
    VoidID int NULL,
    AssetID int NULL,
    LookupID int NULL
);
GO
CREATE TABLE ICUnits (
    ID int NOT NULL PRIMARY KEY,
    TextID varchar(255) NULL,
    Description varchar(255) NULL,
    Type varchar(255) NULL,
    UseAreaCalculations bit NULL DEFAULT (0),
    Units varchar(255) NULL,
    UseRounding bit NULL DEFAULT (0),
    RoundDirection bit NULL DEFAULT (0),
    RoundFraction real NULL DEFAULT (0),
    RoundUnits varchar(255) NULL,
    UseSetCalculations bit NULL DEFAULT (0),
    SetNameSingular varchar(255) NULL,
    SetNamePlural varchar(255) NULL,
    PieceNameSingular varchar(255) NULL,
    PieceNamePlural varchar(255) NULL,
    Active bit NULL DEFAULT (0),
    UpdatorID varchar(255) NULL,
    LastUpdate datetime NULL DEFAULT (GETDATE()),
    CreatorID varchar(255) NULL,
    CreateDate datetime NULL DEFAULT (GETDATE())
);
GO
CREATE TABLE ICWarehouseCostingTypes (
    WarehouseCostingTypeID int NOT NULL PRIMARY KEY,
    WarehouseCostingType varchar(255) NULL,
    CostingFlag int NULL DEFAULT (0)
);
GO
CREATE TABLE ICWarehouses (
    WarehouseID int NOT NULL PRIMARY KEY,
    WarehouseCostingTypeID int NULL,
    CostPoolID int NULL,
    Warehouse varchar(255) NULL,
    DefaultAssembledBinID int NULL,
    BranchID int NULL,
    NameExternal varchar(255) NULL,
    Address varchar(255) NULL,
    City varchar(255) NULL,
    State varchar(255) NULL,
    Zip varchar(255) NULL,
    Country varchar(255) NULL,
    Description varchar(255) NULL,
    WarehouseTypeID int NULL,
    Active bit NULL DEFAULT (0),
    BalanceSheetGroupID int NULL,
    ShowInAllBranches bit NULL DEFAULT (0),
    SyncAddress bit NULL DEFAULT (0),
    SyncAddressSource int NULL DEFAULT (0),
    CustomerID int NULL,
    AgentID int NULL,
    Email varchar(255) NULL,
    DefaultStandardBinID int NULL,
    DefaultDefectiveBinID int NULL,
    DefaultUnavailableBinID int NULL,
    ParentWarehouseID int NULL,
    DropShipBinID int NULL,
    SpecialOrderBinID int NULL,
    DefaultFulFillmentBinID int NULL,
    DefaultReceivingBinID int NULL,
    DefaultIncreaseBinID int NULL,
    DefaultDecreaseBinID int NULL,
    DefaultTransferBinID int NULL,
    DefaultPreAssemblyBinID int NULL,
    DefaultPostAssemblyBinID int NULL,
    DefaultSOShippedBinID int NULL,
    DefaultSOShippedAssembledBinID int NULL,
    UseParentForReceiving bit NULL DEFAULT (0),
    UpdatorID varchar(255) NULL,
    DefectiveCostPoolID int NULL,
    CreatorID varchar(255) NULL,
    LastUpdate datetime NULL DEFAULT (GETDATE()),
    TrackCostsSeparately bit NULL DEFAULT (0),
    ExcludeFromAvgCost bit NULL DEFAULT (0),
    ExcludeFromOnHandQty bit NULL DEFAULT (0),
    ShTrackingConfigID int NULL
);
GO
CREATE TABLE ICWarehouseTypes (
    WarehouseTypeID int NOT NULL PRIMARY KEY,
    ProtectionFlag int NULL DEFAULT (0),
    WarehouseType varchar(50) NULL,
    Description varchar(255) NULL
);
GO
CREATE TABLE ICWarrantyBillingCodes (
    WarrantyBillingCodeID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    WarrantyBillingCode varchar(255) NULL,
    SystemType int NULL DEFAULT (0),
    Description varchar(255) NULL,
    LaborGLID int NULL,
    LaborDeptID int NULL,
    LaborRate money NULL DEFAULT (0),
    OvertimeRate money NULL DEFAULT (0),
    MinHours float NULL DEFAULT (0),
    CoverTravel bit NULL DEFAULT (0),
    LaborCostGLID int NULL,
    LaborCostAppliedGLID int NULL,
    ServiceDeptID int NULL,
    ServiceCostOfGoodsGLID int NULL,
    Active bit NULL DEFAULT (0),
    UpdatorID varchar(255) NULL,
    LastUpdate datetime NULL DEFAULT (GETDATE()),
    CreatorID varchar(255) NULL,
    CreateDate datetime NULL DEFAULT (GETDATE())
);
GO
CREATE TABLE ICWarrantyCodes (
    WarrantyCodeID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    WarrantyTypeID int NULL,
    COGSGLID int NULL,
    DepartmentID int NULL,
    WarrantyCoverageCodeID int NULL,
    WarrantyCode varchar(255) NULL,
    Description varchar(255) NULL,
    UserWarrantyNotice varchar(255) NULL,
    Remarks varchar(max) NULL,
    ManufactureID int NULL,
    WarrantyDescription varchar(255) NULL,
    WarrantyMeterTypeID int NULL,
    PartCalenderCoverage bit NULL DEFAULT (0),
    PartWarrantyPeriodID int NULL,
    LaborCalenderCoverage bit NULL DEFAULT (0),
    LaborWarrantyPeriodID int NULL,
    PartUsageCoverage bit NULL DEFAULT (0),
    PartUsageInterval int NULL DEFAULT (0),
    LaborUsageCoverage bit NULL DEFAULT (0),
    LaborUsageInterval int NULL DEFAULT (0),
    DBFileHeaderID int NULL,
    Active bit NULL DEFAULT (0),
    UpdatorID varchar(255) NULL,
    LastUpdate datetime NULL DEFAULT (GETDATE()),
    CreatorID varchar(255) NULL,
    CreateDate datetime NULL DEFAULT (GETDATE())
);
GO
CREATE TABLE ICWarrantyCoverageCodes (
    WarrantyCoverageCodeID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    WarrantyCoverageCode varchar(255) NULL,
    Description varchar(255) NULL,
    WarrantyMeterTypeID int NULL,
    PartCalenderCoverage bit NULL DEFAULT (0),
    PartWarrantyPeriodID int NULL,
    PartUsageCoverage bit NULL DEFAULT (0),
    PartUsageInterval int NULL DEFAULT (0),
    LaborCalenderCoverage bit NULL DEFAULT (0),
    LaborWarrantyPeriodID int NULL,
    LaborUsageCoverage bit NULL DEFAULT (0),
    LaborUsageInterval int NULL DEFAULT (0),
    Active bit NULL DEFAULT (0),
    UpdatorID varchar(255) NULL,
    LastUpdate datetime NULL DEFAULT (GETDATE()),
    CreatorID varchar(255) NULL,
    CreateDate datetime NULL DEFAULT (GETDATE())
);
GO
CREATE TABLE ICWarrantyTypes (
    WarrantyTypeID int NOT NULL PRIMARY KEY,
    ItemWarrantyTypeID int NULL
);
GO
CREATE TABLE ICWarrantyPeriods (
    WarrantyPeriodID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    Days int NULL DEFAULT (0),
    Months int NULL DEFAULT (0),
    Years int NULL DEFAULT (0)
);
GO
CREATE TABLE ICWarrantyTypesTransactions (
    WarrantyTypeID int NULL,
    TransactionTypeID int NULL
);
GO
CREATE TABLE ICWorkOrderMaterialOrders (
    WorkOrderID int NULL,
    DetailID int NULL,
    SubWorkOrderID int NULL,
    CreatorID varchar(255) NULL,
    UpdatorID varchar(255) NULL
);
GO
CREATE TABLE ICWorkOrderMaterials (
    Quantity float NULL DEFAULT (0),
    Cost money NULL DEFAULT (0),
    PreAssemblyWarehouseID int NULL,
    UpdatorID varchar(255) NULL,
    WorkOrderID int NULL,
    DetailID int NULL,
    ItemID int NULL,
    CreatorID varchar(255) NULL,
    LastUpdate datetime NULL DEFAULT (GETDATE())
);
GO
CREATE TABLE ICWorkOrders (
    WorkOrderID int NOT NULL PRIMARY KEY,
    WorkOrderNumber varchar(50) NULL,
    Date datetime NULL,
    ItemID int NULL,
    Quantity float NULL DEFAULT (0),
    Finished float NULL DEFAULT (0),
    Canceled float NULL DEFAULT (0),
    PreAssemblyWarehouseID int NULL,
    Module varchar(50) NULL,
    Source varchar(50) NULL,
    Reference varchar(255) NULL,
    CreatorID varchar(50) NULL,
    CreateDate datetime NULL DEFAULT (GETDATE()),
    UpdatorID varchar(50) NULL,
    LastUpdate datetime NULL DEFAULT (GETDATE())
);
GO
INSERT INTO ICCostPools (CostPoolID, CostPool, Description, WarehouseID) VALUES (1, 'Default', 'Default cost pool', NULL);
INSERT INTO ICWarehouseTypes (WarehouseTypeID, WarehouseType, Description, ProtectionFlag) VALUES (1, 'Standard', 'Standard inventory', 1);
INSERT INTO ICWarehouseTypes (WarehouseTypeID, WarehouseType, Description, ProtectionFlag) VALUES (2, 'Defective', 'Defective inventory', 2);
INSERT INTO ICWarehouseTypes (WarehouseTypeID, WarehouseType, Description, ProtectionFlag) VALUES (3, 'Unavailable', 'Unavailable inventory', 4);
INSERT INTO ICWarehouseTypes (WarehouseTypeID, WarehouseType, Description, ProtectionFlag) VALUES (4, 'Returns', 'Returned inventory', 1);
INSERT INTO ICWarehouseTypes (WarehouseTypeID, WarehouseType, Description, ProtectionFlag) VALUES (5, 'Returns UV', 'Returned unavailable inventory', 4);
INSERT INTO ICWarehouseTypes (WarehouseTypeID, WarehouseType, Description, ProtectionFlag) VALUES (6, 'Drop Ship', 'Drop ship (dummy) warehouse', 1);
INSERT INTO ICWarehouseTypes (WarehouseTypeID, WarehouseType, Description, ProtectionFlag) VALUES (7, 'Fixed Asset', 'Fixed assets', 4);
INSERT INTO ICWarehouseTypes (WarehouseTypeID, WarehouseType, Description, ProtectionFlag) VALUES (8, 'Disposal', 'Inventory to dispose of', 2);
INSERT INTO ICWarehouseTypes (WarehouseTypeID, WarehouseType, Description, ProtectionFlag) VALUES (9, 'RTV', 'Return to vendor', 2);
INSERT INTO ICStockingCodes (StockingCodeID, StockingCode, Description) VALUES (1, 'Stock', 'Standard stock');
INSERT INTO ICStockingCodes (StockingCodeID, StockingCode, Description) VALUES (2, 'Special Order', 'New special order');
INSERT INTO ICStockingCodes (StockingCodeID, StockingCode, Description) VALUES (3, 'Drop-ship', 'New drop ship');
INSERT INTO ICWarehouseCostingTypes (WarehouseCostingTypeID, WarehouseCostingType, CostingFlag) VALUES (1, 'Average', 1);
INSERT INTO ICWarehouseCostingTypes (WarehouseCostingTypeID, WarehouseCostingType, CostingFlag) VALUES (2, 'LIFO', 2);
INSERT INTO ICWarehouseCostingTypes (WarehouseCostingTypeID, WarehouseCostingType, CostingFlag) VALUES (3, 'FIFO', 4);
INSERT INTO ICItemWarrantyTypes (ItemWarrantyTypeID) VALUES (1);
INSERT INTO ICItemWarrantyTypes (ItemWarrantyTypeID) VALUES (2);
INSERT INTO ICWarrantyTypes (WarrantyTypeID, ItemWarrantyTypeID) VALUES (1, 1);
INSERT INTO ICWarrantyTypes (WarrantyTypeID, ItemWarrantyTypeID) VALUES (2, 2);
GO
