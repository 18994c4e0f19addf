/*
 * Represents one inventory item row from ICItems together with its child lists: warehouses,
 * vendors, OEM numbers, prices, materials, substitutes, units, bin defaults, related items and
 * warranties. Load fills the scalar fields from a result row, or sets defaults for a new item when
 * the row is null. Each child list is read by its own SQL query the first time its property is
 * read, and stays cached until Dispose. Save writes the item row and then every child list that
 * was loaded, all in one transaction. For most lists it deletes the stored rows and inserts them
 * again, so a list that was never read keeps its stored rows. Cost and price helpers, custom
 * tracking properties, merge support and static query builders use the same ItemID.
 */
using System;
using System.Data;
using System.Text;
using ds = System.Data.SqlTypes;
using DG.DB;
using DG.DB.Utils;
using DG.Exceptions;
using DG.Environment;
using DG.Utils;
using DG.Utils.Conversion;
using static DG.Utils.Consts;

namespace DG.EA.BL
{
    /// <summary>
    /// Summary description for CoItem.
    /// </summary>
    public class CoICItem : ITGParent, CoObject, IMergeable
    {
        private const string ME_NAME = "CoICItem";
        # region Mode Constant Definitions
        /// <summary>
        /// The three kit codes, plus the empty string, are the only values the MfgType setter and
        /// Save accept. The comparison is case-sensitive, so "pk" is rejected.
        /// </summary>
        public const string MFGTYPE_PARTSKIT = "PK";
        public const string MFGTYPE_ASSEMBLYKIT = "AK";
        public const string MFGTYPE_PURCHASESALESKIT = "SK";
        # endregion

        # region Data Members
        /// <summary>
        /// Basic.IDNull here marks an item that has not been saved yet. Save inserts when it holds
        /// IDNull and updates otherwise. Each Load* list loader skips its query and leaves an empty
        /// list while it holds IDNull.
        /// </summary>
        private int _lngItemID = Basic.IDNull;
        private string _strItem = string.Empty;
        private string _strDescription = string.Empty;
        private string _strBarCode = string.Empty;
        private bool _blnSerialized = false;
        private int _lngUMID = Basic.IDNull;
        private int _lngCategoryID = Basic.IDNull;
        private int _lngInventoryCodeID = Basic.IDNull;
        private currency _curCost = (currency)0;
        private int _lngExpenseCodeID = Basic.IDNull;
        private int _lngSalesCodeID = Basic.IDNull;
        private bool _blnBackOrder = false;
        private bool _blnTax = false;
        private string _strRoundPrice = string.Empty;
        private currency _curPriceAdjustment = (currency)0;
        private int _lngServiceCodeID = Basic.IDNull;
        private int _lngYield = 0;
        private int _lngEquipmentCodeID = Basic.IDNull;
        private int _intMeterDigits = 0;
        private int _lngMeterVariance = 0;
        private bool _blnRequireMeterReading = false;
        private currency _curStdOverhead = (currency)0;
        private double _dblMfgLaborHours = 0;
        private currency _curMfgLaborRate = (currency)0;
        private string _strMfgType = string.Empty;
        private string _strSourceCode = string.Empty;
        private double _dblWeight = 0;
        private int _lngWeightUMID = Basic.IDNull;
        private int _lModelID = Basic.IDNull;
        private int _iTagFlag = 0;
        private int _iTagFlagID = Basic.IDNull;
        /// <summary>
        /// On-hand, ordered, allocated and related quantities, plus on-hand and average cost, are
        /// read-only. Only Load and Assign set them, and Save never writes them back.
        /// </summary>
        private double _dblOnHandQty = 0;
        private currency _curOnHandCost = (currency)0;
        private currency _curAvgCost = (currency)0;
        private double _dblOrdered = 0;
        private double _dblAllocated = 0;
        private double _dblBackOrdered = 0;
        private double _dblStandardQty = 0;
        private double _dblDefectiveQty = 0;
        private double _dblUnavailableQty = 0;
        private bool _bEnableDefaultPrice = false;
        private double _dblDefaultPrice = 0;
        private string _strRemarks = string.Empty;
        private bool _blnActive = true;
        /// <summary>
        /// A null list field means "not loaded". The matching property loads it on first read, and
        /// Save skips that list's tables while it is null, which leaves the stored rows as they
        /// are.
        /// </summary>
        private CoICItemWarehouses _objWarehouses = null;
        private CoICItemVendors _objVendors = null;
        private CoICItemOEMNumbers _objOEMNumbers = null;
        private CoICItemPrices _objPrices = null;
        private CoICItemMaterials _objMaterials = null;
        private CoICItemSubstitutes _objSubstitutes = null;
        private CoICItemUnits _objUnits = null;
        private CoICItemBinDefaults _objBinDefaults = null;
        private CoICItemRelatedItems _objRelatedItems = null;
        private CoICInventoryCode _objInventoryCode = null;
        private CoICSalesCode _objSalesCode = null;
        private CoICServiceCode _objServiceCode = null;
        private currency _cLastCost = (currency)0;
        private DateTime _vLastCostDate = Basic.DateNull;
        private int _lStockingCodeID = Basic.IDNull;
        private int _lNoteID = Basic.IDNull;
        private int _lNoteFlag = 0;
        private bool _bUseBaseOutCost = false;
        private currency _cBaseOutCost = (currency)0;
        private int _lOutCostGroupID = Basic.IDNull;
        public bool AutoSerialize { get; set; } = false;
        public string NextSerialNumber { get; set; } = string.Empty;
        private string _strPrefVendorName = string.Empty;
        private string _strOEMNumber = string.Empty;
        private string _strMake = string.Empty;
        private string _strModel = string.Empty;
        private bool _bOEMCompatible = false;
        private int _iCoreChargeItemID = Basic.IDNull;
        private bool _isServiceableAsItem = false;
        private CoICItemWarranties _objItemWarranties = null;
        private int _baseDistributionCodeID = Basic.IDNull;
        /// <summary>
        /// _oContracts is cached for the day-truncated date and location in the two fields that
        /// follow. get_Contracts drops the cache when either one changes.
        /// </summary>
        private CoSCEquipItemContracts _oContracts = null;
        private DateTime _dtEquipItemContractDate = Basic.DateNull;
        private int _iEquipItemContractLocationID = Basic.IDNull;
        private int _lTrackingConfigEquipID = Basic.IDNull;
        /// <summary>
        /// The ModelID setter sets this flag when the value changes. Save then copies the new
        /// ModelID onto the SCEquipments rows that carry this ItemID.
        /// </summary>
        private bool _bModelIDDirty = false;
        private bool _bEnableContractUsageLimits = false;
        private int _lUsageLimitMeterTypeID = Basic.IDNull;
        private bool _bReturnable = false;
        private DateTime _dtWarrantyEffectiveStartDate = Basic.DateNull;
        private DateTime _dtWarrantyEffectiveEndDate = Basic.DateNull;
        /// <summary>
        /// get_HasDBFiles treats a header ID of 1 as "no files attached" when it is not allowed to
        /// create the file list. The constructor and Load(null) both start from 1.
        /// </summary>
        private int _lDBFileHeaderID = Basic.IDNull;
        private bool _bHasDBFiles = false;
        private CoSHDBFiles _oDBFiles = null;

        private CoShTGEntryTypes _oTGProperties = null;
        /// <summary>
        /// This flag is set only after a non-null entry-type object has been created. After
        /// ClearTGProperties, the TGProperties getter returns null instead of creating a new one.
        /// SaveCustomProperties does nothing unless the flag is set.
        /// </summary>
        private bool _bCreateTGPropertiesCalled = false;

        /// <summary>
        /// Holds the tracking config ID of the first entry type the TGProperties getter creates.
        /// The TrackingConfigID setter compares new values against it.
        /// </summary>
        private int _lDefaultConfigID = Basic.IDNull;

        private int TrackingValueGroupID = Basic.IDNull;
        /// <summary>
        /// _lUMID records which UMID the cached _strUM belongs to. The UM getter queries again only
        /// when UMID no longer matches it.
        /// </summary>
        private int _lUMID = Basic.IDNull;
        private string _strUM = string.Empty;
        /// <summary>
        /// The stocking set size defaults to 1, and Load(null) resets it to 1. Save writes it to
        /// StockingSetSize unchanged.
        /// </summary>
        private double _iStockingSetSize = 1;

        #endregion Data Members

        public CoICItem()
        {
            // Starting at header ID 1 makes get_HasDBFiles(false) report no files for a new,
            // unloaded item.
            _lDBFileHeaderID = 1;
        }

        //***********************Public Props**********************************

        public bool WebEnabled { get; set; }
        
        /// <summary>
        /// With bEnableInit true and no files yet, it creates the file list through DBFiles, which
        /// sets _bHasDBFiles, so the result is true. If the list already exists, it returns true.
        /// With bEnableInit false and no list, it answers from the header ID: 1 gives false, and
        /// any other value gives true.
        /// </summary>
        public bool get_HasDBFiles(bool bEnableInit)
        {
            bool bReturnValue = false;

            if (!_bHasDBFiles & bEnableInit)
            {
                DBFiles(bEnableInit);
                bReturnValue = _bHasDBFiles;
            }
            else if (_bHasDBFiles)
            {
                bReturnValue = _bHasDBFiles;
            }
            else if (!bEnableInit)
            {
                bReturnValue = (_lDBFileHeaderID == 1) ? false : true;
            }

            return bReturnValue;
        }

        /// <summary>
        /// Same as get_HasDBFiles(true), so calling it may create the file list.
        /// </summary>
        public bool get_HasDBFiles()
        {
            return get_HasDBFiles(true);
        }

        /// <summary>
        /// On first read it creates the warranty list. The list is filled from the database only
        /// when the item has an ID, so a new item gets an empty list.
        /// </summary>
        public CoICItemWarranties Warranties
        {
            get
            {
                if (this._objItemWarranties == null)
                {
                    LoadItemWarranties();
                }

                return this._objItemWarranties;
            }
        }

        public bool EnableContractUsageLimits
        {
            get
            {
                return _bEnableContractUsageLimits;
            }
            set
            {
                _bEnableContractUsageLimits = value;
            }
        }

        public int UsageLimitMeterTypeID
        {
            get
            {
                return _lUsageLimitMeterTypeID;
            }
            set
            {
                _lUsageLimitMeterTypeID = value;
            }
        }

        public double StockingSetSize
        {
            get
            {
                return this._iStockingSetSize;
            }
            set
            {
                this._iStockingSetSize = value;
            }
        }

        /// <summary>
        /// Queries the code by InventoryCodeID on first read. If no row is found it returns null
        /// and tries again on the next read. Once loaded, the same object is returned even if
        /// InventoryCodeID is changed later; only Dispose clears it.
        /// </summary>
        public CoICInventoryCode InventoryCode
        {
            get
            {
                Results rs = null;
                string strSQL = string.Empty;
                if (_objInventoryCode == null)
                {
                    _objInventoryCode = new CoICInventoryCode();
                    // The ID is concatenated into the SQL text, so an IDNull value simply finds no
                    // row, and the getter returns null.
                    strSQL = "SELECT * FROM ICInventoryCodes ic WHERE InventoryCodeID=" + _lngInventoryCodeID.ToString();
                    if (Connection.GetResults(strSQL, out rs))
                    {
                        _objInventoryCode.Load(rs);
                    }
                    else
                    {
                        _objInventoryCode = null;
                    }
                    Connection.CloseResults(rs);
                }
                return _objInventoryCode;
            }
        }

        /// <summary>
        /// The inner join with GLAccounts means a sales code whose SalesGLID has no account row
        /// returns nothing, and the getter returns null. Like InventoryCode, a loaded value stays
        /// cached after SalesCodeID changes.
        /// </summary>
        public CoICSalesCode SalesCode
        {
            get
            {
                Results rs = null;
                string strSQL = string.Empty;
                if (_objSalesCode == null)
                {
                    _objSalesCode = new CoICSalesCode();
                    strSQL = "SELECT sc.*, a.AcctProtectionTypeID [SalesGLIDProtectionTypeID] " +
                        "FROM ICSalesCodes sc INNER JOIN GLAccounts a ON a.AccountID = sc.SalesGLID " +
                        "WHERE sc.SalesCodeID = " + _lngSalesCodeID.ToString();
                    if (Connection.GetResults(strSQL, out rs))
                    {
                        _objSalesCode.Load(rs);
                    }
                    else
                    {
                        _objSalesCode = null;
                    }
                    Connection.CloseResults(rs);
                }
                return _objSalesCode;
            }
        }

        /// <summary>
        /// Unlike InventoryCode and SalesCode, this getter reloads whenever ServiceCodeID differs
        /// from the cached object's ID. It drops the cache when the ID is IDNull. For example,
        /// changing ServiceCodeID from 4 to 9 makes the next read load code 9.
        /// </summary>
        public CoICServiceCode ServiceCode
        {
            get
            {
                if (ServiceCodeID != Basic.IDNull)
                {
                    if (_objServiceCode == null)
                    {
                        _objServiceCode = new CoICServiceCode();
                        _objServiceCode.Load(null, _lngServiceCodeID);
                    }
                    else if (_objServiceCode.ServiceCodeID != _lngServiceCodeID)
                    {
                        _objServiceCode = null;
                        _objServiceCode = new CoICServiceCode();
                        _objServiceCode.Load(null, _lngServiceCodeID);
                    }
                }
                else
                {
                    _objServiceCode = null;
                }
                return _objServiceCode;
            }
        }

        /// <summary>
        /// ID, ItemID and LinkID all return the same field, so any of them gives the saved key.
        /// </summary>
        public int ID
        {
            get { return _lngItemID; }
        }

        # region Properties
        public int ItemID
        {
            get { return _lngItemID; }
        }

        /// <summary>
        /// TextID returns the item number string, the same value as Item.
        /// </summary>
        public string TextID
        {
            get { return _strItem; }
        }

        public string Item
        {
            get { return _strItem; }
            set { _strItem = value; }
        }

        public string Description
        {
            get { return _strDescription; }
            set { _strDescription = value; }
        }

        public bool IsOEMCompatible
        {
            get => this._bOEMCompatible;
            set => this._bOEMCompatible = value;
        }

        public string BarCode
        {
            get { return _strBarCode; }
            set { _strBarCode = value; }
        }

        public bool Serialized
        {
            get { return _blnSerialized; }
            set { _blnSerialized = value; }
        }

        public int CoreChargeItemID
        {
            get { return _iCoreChargeItemID; }
            set { _iCoreChargeItemID = value; }
        }

        public int UMID
        {
            get { return _lngUMID; }
            set { _lngUMID = value; }
        }

        /// <summary>
        /// Looks up the unit text lazily. If UMID changes from 5 to 7, _lUMID (5) no longer
        /// matches, so it is reset, ICUnits is queried for ID 7, and the result is cached under 7.
        /// </summary>
        public string UM
        {
            get
            {
                if (_lUMID != _lngUMID)
                {
                    _lUMID = Basic.IDNull;
                }

                if (_lUMID == Basic.IDNull)
                {
                    _strUM = Connection.GetSingleDBValueString("TextID", "ICUnits", "ID = " + _lngUMID.ToString());
                    _lUMID = _lngUMID;
                }

                return _strUM;
            }
        }

        public int CategoryID
        {
            get { return _lngCategoryID; }
            set { _lngCategoryID = value; }
        }

        public int InventoryCodeID
        {
            get { return _lngInventoryCodeID; }
            set { _lngInventoryCodeID = value; }
        }

        public currency Cost
        {
            get { return _curCost; }
            set { _curCost = value; }
        }

        public int ExpenseCodeID
        {
            get { return _lngExpenseCodeID; }
            set { _lngExpenseCodeID = value; }
        }

        public int SalesCodeID
        {
            get { return _lngSalesCodeID; }
            set { _lngSalesCodeID = value; }
        }

        public bool BackOrder
        {
            get { return _blnBackOrder; }
            set { _blnBackOrder = value; }
        }

        public bool Tax
        {
            get { return _blnTax; }
            set { _blnTax = value; }
        }

        public string RoundPrice
        {
            get { return _strRoundPrice; }
            set { _strRoundPrice = value; }
        }

        public currency PriceAdjustment
        {
            get { return _curPriceAdjustment; }
            set { _curPriceAdjustment = value; }
        }

        public int ServiceCodeID
        {
            get { return _lngServiceCodeID; }
            set { _lngServiceCodeID = value; }
        }

        public int Yield
        {
            get { return _lngYield; }
            set { _lngYield = value; }
        }

        /// <summary>
        /// Setting IDNull also clears RequireMeterReading, so an item with no equipment code never
        /// keeps that requirement.
        /// </summary>
        public int EquipmentCodeID
        {
            get { return _lngEquipmentCodeID; }
            set
            {
                if (value != Basic.IDNull)
                {
                    _lngEquipmentCodeID = value;
                }
                else
                {
                    _lngEquipmentCodeID = Basic.IDNull;
                    _blnRequireMeterReading = false;
                }
            }
        }

        public int MeterDigits
        {
            get { return _intMeterDigits; }
            set { _intMeterDigits = value; }
        }

        public int MeterVariance
        {
            get { return _lngMeterVariance; }
            set { _lngMeterVariance = value; }
        }

        /// <summary>
        /// The new value is ignored while no equipment code is set. Callers must set
        /// EquipmentCodeID before RequireMeterReading, or the flag stays false.
        /// </summary>
        public bool RequireMeterReading
        {
            get { return _blnRequireMeterReading; }
            set
            {
                if (_lngEquipmentCodeID != Basic.IDNull)
                {
                    _blnRequireMeterReading = value;
                }
            }
        }

        public currency StdOverhead
        {
            get { return _curStdOverhead; }
            set { _curStdOverhead = value; }
        }

        public double MfgLaborHours
        {
            get { return _dblMfgLaborHours; }
            set { _dblMfgLaborHours = value; }
        }

        public currency MfgLaborRate
        {
            get { return _curMfgLaborRate; }
            set { _curMfgLaborRate = value; }
        }

        /// <summary>
        /// Accepts the empty string or one of the three kit codes. Any other value, such as "XK",
        /// throws before the field changes. Load and Assign write the field directly, which is why
        /// Save checks the value again.
        /// </summary>
        public string MfgType
        {
            get { return _strMfgType; }
            set
            {
                if (value != "" &&
                    value != MFGTYPE_ASSEMBLYKIT &&
                    (value != MFGTYPE_PARTSKIT) &&
                    (value != MFGTYPE_PURCHASESALESKIT))
                {
                    throw new ApplicationException("MfgType '" + value + "' is invalid.");
                }
                _strMfgType = value;
            }
        }

        public string SourceCode
        {
            get { return _strSourceCode; }
            set { _strSourceCode = value; }
        }

        public double Weight
        {
            get { return _dblWeight; }
            set { _dblWeight = value; }
        }

        public int WeightUMID
        {
            get { return _lngWeightUMID; }
            set { _lngWeightUMID = value; }
        }

        public bool IsServiceableAsAnItem
        {
            get { return _isServiceableAsItem; }
            set { _isServiceableAsItem = value; }
        }

        public int BaseDistributionCodeID
        {
            get { return _baseDistributionCodeID; }
            set { _baseDistributionCodeID = value; }
        }

        public double OnHandQty
        {
            get { return _dblOnHandQty; }
        }

        public currency OnHandCost
        {
            get { return _curOnHandCost; }
        }

        public currency AvgCost
        {
            get { return _curAvgCost; }
        }

        public double Ordered
        {
            get { return _dblOrdered; }
        }

        public double Allocated
        {
            get { return _dblAllocated; }
        }

        public double BackOrdered
        {
            get { return _dblBackOrdered; }
        }

        public double StandardQty
        {
            get { return _dblStandardQty; }
        }

        public double DefectiveQty
        {
            get { return _dblDefectiveQty; }
        }

        public double UnavailableQty
        {
            get { return _dblUnavailableQty; }
        }

        public bool EnableDefaultPrice
        {
            get { return _bEnableDefaultPrice; }
            set { _bEnableDefaultPrice = value; }
        }

        public double DefaultPrice
        {
            get { return _dblDefaultPrice; }
            set { _dblDefaultPrice = value; }
        }

        public bool Active
        {
            get { return _blnActive; }
            set { _blnActive = value; }
        }

        public bool Returnable
        {
            get { return _bReturnable; }
            set { _bReturnable = value; }
        }

        public DateTime WarrantyEffectiveStartDate
        {
            get { return _dtWarrantyEffectiveStartDate; }
            set { _dtWarrantyEffectiveStartDate = value; }
        }

        public DateTime WarrantyEffectiveEndDate
        {
            get { return _dtWarrantyEffectiveEndDate; }
            set { _dtWarrantyEffectiveEndDate = value; }
        }

        public string Remarks
        {
            get { return _strRemarks; }
            set { _strRemarks = value; }
        }

        /// <summary>
        /// TaxFlag and TaxFlagID are backed by the _iTagFlag fields. For a new item, Load(null)
        /// takes the ID from the registry default and derives the flag value from the tax flag
        /// cache.
        /// </summary>
        public int TaxFlag
        {
            get { return _iTagFlag; }
            set { _iTagFlag = value; }
        }

        public int TaxFlagID
        {
            get { return _iTagFlagID; }
            set { _iTagFlagID = value; }
        }

        /// <summary>
        /// The dirty flag is raised only when the value actually changes. Assigning the current
        /// ModelID again does not trigger the SCEquipments update in Save.
        /// </summary>
        public int ModelID
        {
            get { return _lModelID; }
            set
            {
                if (value != _lModelID)
                {
                    _bModelIDDirty = true;
                }
                _lModelID = value;
            }
        }

        public int StockingCodeID
        {
            get { return _lStockingCodeID; }
            set { _lStockingCodeID = value; }
        }

        public int TrackingConfigEquipID
        {
            get { return _lTrackingConfigEquipID; }
            set { _lTrackingConfigEquipID = value; }
        }

        /// <summary>
        /// The setter can replace the list. Save reads it through this getter, so a null value is
        /// loaded from the database before saving.
        /// </summary>
        public CoICItemOEMNumbers OEMNumbers
        {
            get
            {
                if (_objOEMNumbers == null)
                {
                    LoadOEMNumbers();
                }
                return _objOEMNumbers;
            }

            set
            {
                _objOEMNumbers = value;
            }
        }

        /// <summary>
        /// Loaded on first read. The list holds only active warehouses and, when branch filtering
        /// is on, only warehouses in the user's branches.
        /// </summary>
        public CoICItemWarehouses Warehouses
        {
            get
            {
                if (_objWarehouses == null)
                {
                    LoadWarehouses();
                }
                return _objWarehouses;
            }
        }

        public CoICItemVendors Vendors
        {
            get
            {
                if (_objVendors == null)
                {
                    LoadVendors();
                }
                return _objVendors;
            }
        }

        public CoICItemPrices Prices
        {
            get
            {
                if (_objPrices == null)
                {
                    LoadPrices();
                }
                return _objPrices;
            }
        }

        public CoICItemMaterials Materials
        {
            get
            {
                if (_objMaterials == null)
                {
                    LoadMaterials();
                }
                return _objMaterials;
            }
        }

        public CoICItemSubstitutes Substitutes
        {
            get
            {
                if (_objSubstitutes == null)
                {
                    LoadSubstitutes();
                }
                return _objSubstitutes;
            }
        }

        public CoICItemUnits Units
        {
            get
            {
                if (_objUnits == null)
                {
                    LoadUnits();
                }
                return _objUnits;
            }
        }

        public CoICItemBinDefaults BinDefaults
        {
            get
            {
                if (_objBinDefaults == null)
                {
                    LoadBinDefaults();
                }
                return _objBinDefaults;
            }
        }

        public CoICItemRelatedItems RelatedItems
        {
            get
            {
                if (_objRelatedItems == null)
                {
                    LoadRelatedItems();
                }
                return _objRelatedItems;
            }
        }

        public int NoteID
        {
            get
            {
                return _lNoteID;
            }
            set
            {
                _lNoteID = value;
            }
        }

        public int NoteFlag
        {
            get
            {
                return _lNoteFlag;
            }
            set
            {
                _lNoteFlag = value;
            }
        }

        public bool UseBaseOutCost
        {
            get
            {
                return _bUseBaseOutCost;
            }
            set
            {
                _bUseBaseOutCost = value;
            }
        }

        public currency BaseOutCost
        {
            get
            {
                return _cBaseOutCost;
            }
            set
            {
                _cBaseOutCost = value;
            }
        }

        public int OutCostGroupID
        {
            get
            {
                return _lOutCostGroupID;
            }
            set
            {
                _lOutCostGroupID = value;
            }
        }

        public string PrefVendorName
        {
            get
            {
                return _strPrefVendorName;
            }
        }

        /// <summary>
        /// Joins Make and Model with a slash only when both are present. For example, "A" and "B"
        /// give "A/B", "A" with an empty model gives "A", and both empty give the dashes
        /// placeholder.
        /// </summary>
        public string MakeModel
        {
            get
            {
                if (Make.Length == 0 && Model.Length == 0)
                {
                    return DG.Utils.Conversion.General.Dashes;
                }
                if (Make.Length > 0 && Model.Length > 0)
                {
                    return Make + "/" + Model;
                }
                return Make + Model;
            }
        }

        public string Make
        {
            get
            {
                return _strMake;
            }
        }

        public string Model
        {
            get
            {
                return _strModel;
            }
        }

        public string OEMNumber
        {
            get
            {
                return _strOEMNumber;
            }
            set
            {
                _strOEMNumber = value;
            }
        }

        public currency LastCost
        {
            get
            {
                return _cLastCost;
            }
        }

        public DateTime LastCostDate
        {
            get
            {
                return _vLastCostDate;
            }
        }
        #endregion

        /// <summary>
        /// Creates the file list only once, and only when bEnableInit is true. Creating it sets
        /// _bHasDBFiles, which get_HasDBFiles relies on. With bEnableInit false it can return null.
        /// </summary>
        public CoSHDBFiles DBFiles(bool bEnableInit)
        {
            if (_oDBFiles == null & bEnableInit)
            {
                _oDBFiles = new CoSHDBFiles();
                // The list is bound to this item and its current header ID, so Load must run
                // before the first call or the list uses header 1.
                _oDBFiles.InitData(6, this, _lDBFileHeaderID);
                _bHasDBFiles = true;
            }
            return _oDBFiles;
        }

        public CoSHDBFiles DBFiles()
        {
            return DBFiles(true);
        }

        /// <summary>
        /// Returns true only when the warranty feature is enabled in the client registry, the start
        /// date is on or before dtTransdate, and the end date is either unset (DateNull) or on or
        /// after dtTransdate. For example, start 1 Jan with no end covers any later date.
        /// </summary>
        public bool WarrantiesForDate(DateTime dtTransdate)
        {
            bool bReturn = false;
            bReturn = false;
            if (CoDBUtilities.ClientRegistry.WarrantyEnabled && _dtWarrantyEffectiveStartDate <= dtTransdate)
            {
                if (_dtWarrantyEffectiveEndDate == Basic.DateNull
                    || _dtWarrantyEffectiveEndDate >= dtTransdate)
                {
                    bReturn = true;
                }
            }

            return bReturn;
        }

        /// <summary>
        /// The list is rebuilt on each call. The SQL it runs comes from the list's own builder,
        /// keyed by this item's ID.
        /// </summary>
        private void LoadItemWarranties()
        {
            this._objItemWarranties = new CoICItemWarranties();
            if (this._lngItemID != Basic.IDNull)
            {
                _objItemWarranties.Load(_objItemWarranties.SQL_List_ItemWarranties(_lngItemID));
            }
        }

        /// <summary>
        /// Overwrites every scalar field, either from rs or with new-item defaults. Child lists
        /// that are already cached are not cleared, so reloading a different row into the same
        /// object keeps the earlier lists until Dispose.
        /// </summary>
        public void Load(Results rs)
        {
            // A null result set means a new item. BackOrder and Tax default to true here, although
            // the field initializers set false, and the item starts active.
            if (rs == null)
            {
                _lngItemID = Basic.IDNull;
                _strItem = "";
                _strDescription = "";
                _strBarCode = "";
                _blnSerialized = false;
                WebEnabled = false;
                _lngUMID = Basic.IDNull;
                _lngCategoryID = Basic.IDNull;
                _lngInventoryCodeID = Basic.IDNull;
                _curCost = (currency)0;
                _lngExpenseCodeID = Basic.IDNull;
                _lngSalesCodeID = Basic.IDNull;
                _blnBackOrder = true;
                _blnTax = true;
                _strRoundPrice = "";
                _curPriceAdjustment = (currency)0;
                _lngServiceCodeID = Basic.IDNull;
                _lngYield = 0;
                _lngEquipmentCodeID = Basic.IDNull;
                _curStdOverhead = (currency)0;
                _dblMfgLaborHours = 0;
                _curMfgLaborRate = (currency)0;
                _strMfgType = "";
                _strSourceCode = "";
                _dblWeight = 0;
                _lngWeightUMID = Basic.IDNull;
                _lModelID = Basic.IDNull;
                // The default tax flag comes from the IC registry key "DefaultTaxFlagItem". Its
                // bit value is then looked up in the client tax flag cache, so both stay
                // consistent.
                _iTagFlagID = Core.GetRegValueEZInt(Core.REG_SUBKEY_ENUM.IC_ENUM, "DefaultTaxFlagItem");
                _iTagFlag = CoDBUtilities.ClientRegistry.TaxFlagsCache.GetBitValue(_iTagFlagID);
                _dblOnHandQty = 0;
                _curOnHandCost = (currency)0;
                _curAvgCost = (currency)0;
                _dblOrdered = 0;
                _dblAllocated = 0;
                _dblBackOrdered = 0;
                _dblStandardQty = 0;
                _dblDefectiveQty = 0;
                _dblUnavailableQty = 0;
                _bEnableDefaultPrice = false;
                _dblDefaultPrice = 0;
                _strRemarks = "";
                _blnActive = true;
                _cLastCost = (currency)0;
                _lTrackingConfigEquipID = Basic.IDNull;
                _lDBFileHeaderID = 1;
                _bReturnable = false;
                _dtWarrantyEffectiveStartDate = Basic.DateNull;
                _dtWarrantyEffectiveEndDate = Basic.DateNull;
                _bEnableContractUsageLimits = false;
                _lUsageLimitMeterTypeID = Basic.IDNull;
                _lStockingCodeID = Basic.IDNull;
                _lNoteID = Basic.IDNull;
                _lNoteFlag = 0;
                _bUseBaseOutCost = false;
                _cBaseOutCost = (currency)0;
                _lOutCostGroupID = Basic.IDNull;
                AutoSerialize = false;
                NextSerialNumber = "";
                _strPrefVendorName = "";
                _strMake = "";
                _strModel = "";
                _strOEMNumber = "";
                _bOEMCompatible = false;
                _iCoreChargeItemID = Basic.IDNull;
                _isServiceableAsItem = false;
                _baseDistributionCodeID = 0;
                _iStockingSetSize = 1;
            }
            else
            {
                
                _lngItemID = rs.FieldValueID("ItemID");
                // Most text columns are trimmed as they are read. Remarks is stored as read.
                _strItem = rs.FieldValueString("Item").Trim();
                _strDescription = rs.FieldValueString("Description").Trim();
                _strBarCode = rs.FieldValueString("BarCode").Trim();
                _blnSerialized = rs.FieldValueBool("Serialized");
                WebEnabled = rs.FieldValueBool("WebEnabled");
                _lngUMID = rs.NZFieldValueID("UMID");
                _lngCategoryID = rs.FieldValueID("CategoryID");
                _lngInventoryCodeID = rs.NZFieldValueID("InventoryCodeID");
                _curCost = rs.FieldValueCurrency("Cost");
                _lngExpenseCodeID = rs.NZFieldValueID("ExpenseCodeID");
                _lngSalesCodeID = rs.NZFieldValueID("SalesCodeID");
                _blnBackOrder = rs.FieldValueBool("BackOrder");
                _blnTax = rs.FieldValueBool("Tax");
                _strRoundPrice = rs.FieldValueString("RoundPrice").Trim();
                _curPriceAdjustment = rs.FieldValueCurrency("PriceAdjustment");
                _lngServiceCodeID = rs.NZFieldValueID("ServiceCodeID");
                _lngYield = rs.FieldValueInt("Yield");
                _lngEquipmentCodeID = rs.NZFieldValueID("EquipmentCodeID");
                _curStdOverhead = rs.FieldValueCurrency("StdOverhead");
                _dblMfgLaborHours = rs.FieldValueDouble("MfgLaborHours");
                _curMfgLaborRate = rs.FieldValueCurrency("MfgLaborRate");
                _strMfgType = rs.FieldValueString("MfgType").Trim();
                _strSourceCode = rs.FieldValueString("SourceCode").Trim();
                _dblWeight = rs.FieldValueDouble("Weight");
                _lngWeightUMID = rs.NZFieldValueID("WeightUMID");
                _lModelID = rs.NZFieldValueID("ModelID");
                _iTagFlag = rs.FieldValueInt("TaxFlag");
                _iTagFlagID = rs.FieldValueInt("TaxFlagID");
                _dblOnHandQty = rs.FieldValueDouble("OnHandQty");
                _curOnHandCost = rs.FieldValueCurrency("OnHandCost");
                _curAvgCost = rs.FieldValueCurrency("AvgCost");
                _dblOrdered = rs.FieldValueDouble("Ordered");
                _bEnableDefaultPrice = rs.FieldValueBool("EnableDefaultPrice");
                _dblDefaultPrice = rs.FieldValueDouble("DefaultPrice");
                _dblAllocated = rs.FieldValueDouble("Allocated");
                _dblBackOrdered = rs.FieldValueDouble("BackOrdered");
                _dblStandardQty = rs.FieldValueDouble("StandardQty");
                _dblDefectiveQty = rs.FieldValueDouble("DefectiveQty");
                _dblUnavailableQty = rs.FieldValueDouble("UnavailableQty");
                _strRemarks = rs.FieldValueString("Remarks");
                _blnActive = rs.FieldValueBool("Active");
                _cLastCost = rs.FieldValueCurrency("LastCost");
                _bReturnable = rs.FieldValueBool("IsReturnable");
                _dtWarrantyEffectiveStartDate = rs.NZFieldValueDateTime("WarrantyEffectiveStartDate");
                _dtWarrantyEffectiveEndDate = rs.NZFieldValueDateTime("WarrantyEffectiveEndDate");
                _vLastCostDate = rs.NZFieldValueDateTime("LastCostDate");
                // This costs an extra database query on every Load. Tracking group 1 is the same
                // group Save passes to UpdateTrackingConfigLink and GetQuery joins on.
                _lTrackingConfigEquipID = Connection.GetSingleDBValueNZInt("ShTrackingConfigID", "ShTrackingConfigLinks", "ShTrackingGroupID = 1 AND LinkID = " + _lngItemID);
                _lDBFileHeaderID = rs.FieldValueID("DBFileHeaderID");
                _bEnableContractUsageLimits = rs.FieldValueBool("EnableContractUsageLimits");
                _lUsageLimitMeterTypeID = rs.NZFieldValueID("UsageLimitMeterTypeID");
                _lStockingCodeID = rs.NZFieldValueID("StockingCodeID");
                _lNoteID = rs.NZFieldValueID("NoteID");
                _lNoteFlag = rs.FieldValueInt("NoteFlag");
                _bUseBaseOutCost = rs.FieldValueBool("UseBaseOutCost");
                _cBaseOutCost = rs.FieldValueCurrency("BaseOutCost");
                _lOutCostGroupID = rs.NZFieldValueID("OutCostGroupID");
                AutoSerialize = rs.NZFieldValueBool("AutoSerialize");
                NextSerialNumber = rs.NZFieldValueString("NextSerialNumber");
                _strPrefVendorName = rs.NZFieldValueString("VendorName");
                _strOEMNumber = rs.NZFieldValueString("OEMNumber");
                _strMake = rs.NZFieldValueString("Make");
                _strModel = rs.NZFieldValueString("Model");
                _bOEMCompatible = rs.NZFieldValueBool("IsOEMCompatibleItem");
                _iCoreChargeItemID = rs.NZFieldValueInt("CoreChargeItemID");
                _isServiceableAsItem = rs.FieldValueBool("ServiceableAsItem");
                _baseDistributionCodeID = rs.NZFieldValueID("BaseDistributionCodeID");
                // StockingSetSize is read without a default, so a row that returns 0 here replaces
                // the constructor value of 1.
                _iStockingSetSize = rs.FieldValueDouble("StockingSetSize");
            }
        }

        /// <summary>
        /// The rows include the item's base unit. Save deletes them all, inserts the base unit with
        /// factor 1, and then adds only the units whose UMID differs from it.
        /// </summary>
        private void LoadUnits()
        {
            string strSQL = string.Empty;

            _objUnits = new CoICItemUnits();
            if (_lngItemID != Basic.IDNull)
            {
                strSQL = "SELECT iu.*, u.*, UnitDescription = u.Description " +
                         "FROM ICItems i INNER JOIN ICItemUnits iu ON i.ItemID = iu.ItemID " +
                         "INNER JOIN ICUnits u ON iu.UMID = u.ID " +
                         "WHERE i.ItemID = " + _lngItemID.ToString();

                _objUnits.Load(strSQL);
            }
        }

        /// <summary>
        /// Ordered by transaction type. The inner joins drop any default whose warehouse or bin row
        /// is missing.
        /// </summary>
        private void LoadBinDefaults()
        {
            string strSQL = string.Empty;

            _objBinDefaults = new CoICItemBinDefaults();
            if (_lngItemID != Basic.IDNull)
            {
                strSQL = "SELECT ib.*, w.Warehouse, w.Description [WarehouseDesc], b.Bin, b.Description [BinDesc]" +
                            " FROM ICItemBinDefaults ib INNER JOIN ICWarehouses w ON w.WarehouseID = ib.WarehouseID" +
                            " INNER JOIN ICBins b ON b.BinId = ib.BinID" +
                            " WHERE ib.ItemID = " + _lngItemID.ToString() +
                            " ORDER BY ib.TranType";
                _objBinDefaults.Load(strSQL);
            }
        }

        /// <summary>
        /// Built with a parameter for ItemID. The inner join on ICCategories leaves out related
        /// items that have no category row. The left join keeps items that have no service code.
        /// </summary>
        private void LoadRelatedItems()
        {
            _objRelatedItems = new CoICItemRelatedItems();
            if (_lngItemID != Basic.IDNull)
            {
                SQLString sqlStr = new SQLString();
                sqlStr.Append("SELECT ir.*, i.Item, i.Description [ItemDescription], i.SalesCodeID, i.ServiceCodeID, i.WebEnabled, i.CategoryID, ");
                sqlStr.Append("c.Category, c.Description [CategoryDescription], sv.ServiceCode, sv.Description [ServiceCodeDescription] ");
                sqlStr.Append("FROM ICItemRelatedItems ir ");
                sqlStr.Append(" INNER JOIN ICItems i ON i.ItemID = ir.RelatedItemID ");
                sqlStr.Append(" INNER JOIN ICCategories c ON c.CategoryID = i.CategoryID ");
                sqlStr.Append(" LEFT JOIN ICServiceCodes sv ON sv.ServiceCodeID = i.ServiceCodeID ");
                sqlStr.Append("WHERE ir.ItemID = [@ItemID] ");
                sqlStr.addInt("@ItemID", _lngItemID);

                _objRelatedItems.Load(sqlStr.getSQLString());
            }
        }

        /// <summary>
        /// The comma joins act as inner joins, so a material whose item or unit row is missing does
        /// not appear. Only MaterialID and Quantity are written back by Save.
        /// </summary>
        private void LoadMaterials()
        {
            string strSQL = string.Empty;

            _objMaterials = new CoICItemMaterials();
            if (_lngItemID != Basic.IDNull)
            {
                strSQL = "SELECT m.MaterialID, i.Item, i.Description, UM = u.TextID, m.Quantity " +
                             "FROM ICItemMaterials m, ICItems i, ICUnits u " +
                             "WHERE m.MaterialID = i.ItemID AND " +
                                    "m.ItemID = " + _lngItemID.ToString() + " AND " +
                                    "i.UMID = u.ID ";

                _objMaterials.Load(strSQL);
            }
        }

        /// <summary>
        /// AvgCost uses the cost-pool average when the warehouse's pool has one for this item.
        /// Otherwise it is 0 for costing type 3, or else the item-wide AvgCost.
        /// </summary>
        private void LoadWarehouses()
        {
            string strSQL = string.Empty;

            _objWarehouses = new CoICItemWarehouses();
            if (_lngItemID != Basic.IDNull)
            {
                strSQL = "SELECT iw.*, w.Warehouse, w.Description, sc.StockingCode, w.WarehouseTypeID, w.WarehouseCostingTypeID, " +
                    "ISNULL(cpi.AvgCost, CASE WHEN w.WarehouseCostingTypeID = 3 THEN 0 ELSE i.AvgCost END) [AvgCost] " +
                    "FROM ICItemWarehouses iw " +
                    "   INNER JOIN ICWarehouses w ON iw.WarehouseID = w.WarehouseID AND w.Active = 1 " +
                    "   INNER JOIN ICItems i ON i.ItemID = iw.ItemID " +
                    "   LEFT JOIN ICStockingCodes sc ON sc.StockingCodeID = iw.StockingCodeID  " +
                    "   LEFT JOIN ICCostPoolItems cpi ON cpi.CostPoolID = w.CostPoolID AND cpi.ItemID = iw.ItemID " +
                          "WHERE iw.ItemID = " + _lngItemID.ToString();
                if (Core.FilterByBranches)
                {
                    // The branch ID list from the cache is appended as text after IN, so it must
                    // already be a bracketed list.
                    strSQL += " AND w.BranchID IN " + Core.Cache.BranchIDList;
                }
                _objWarehouses.Load(strSQL);
            }
        }

        private void LoadOEMNumbers()
        {
            string strSQL = string.Empty;

            _objOEMNumbers = new CoICItemOEMNumbers();
            if (_lngItemID != Basic.IDNull)
            {
                // Rows with no VendorID are the item-level OEM numbers; vendor-specific numbers in
                // the same table are left out. Newest rows come first.
                strSQL =
                    @"SELECT mn.MfgNumberID, mn.MfgNumber, mn.DateAdded, mn.VendorID
		                FROM dbo.ICItemVendorMfgNumbers mn
                        WHERE mn.VendorID IS NULL AND mn.ItemID = " + _lngItemID.ToString() + " ORDER BY mn.DateAdded DESC ";

                _objOEMNumbers.InitData(strSQL, _lngItemID);
            }
        }

        private void LoadVendors()
        {
            string strSQL = string.Empty;

            _objVendors = new CoICItemVendors();
            if (_lngItemID != Basic.IDNull)
            {
                // The left joins keep vendor rows even when the vendor or item row is missing.
                // OEMNumber is selected again by name next to the * columns.
                strSQL = "SELECT *, i.OEMNumber " +
                         "FROM ICItemVendors iv " +
                              "LEFT JOIN APVendors v ON iv.VendorID = v.VendorID " +
                              "LEFT JOIN ICItems i ON i.ItemID = iv.ItemID " +
                         "WHERE iv.ItemID = " + _lngItemID.ToString();

                _objVendors.InitData(strSQL, this.ID);
            }
        }

        private void LoadPrices()
        {
            string strSQL = string.Empty;

            _objPrices = new CoICItemPrices();
            if (_lngItemID != Basic.IDNull)
            {
                // Customer-specific price levels are left out, which matches the rows Save
                // deletes. Rows are grouped by master base level, then highest hierarchy level and
                // largest quantity first. Price rows whose Method has no system code are dropped
                // by the inner join.
                strSQL = "SELECT i.*, p.PriceLevel, p.Description, p.HierarchyLevel, p.DefPrice, p.MasterBasePriceLevelID, p.BasePriceLevelID, " +
                    "sc.CodeDescription , MasterBasePriceLevel = mp.PriceLevel, MasterBasePriceLevelDesc = mp.Description, p.DefPrice " +
                  " FROM ICItemPrices i INNER JOIN ARPriceLevels p ON i.PriceLevelID = p.PriceLevelID " +
                    " INNER JOIN CoSystemCodes sc ON i.Method = sc.CodeName AND sc.CodeType = 'ICPRICINGMETHODSYSCODES' " +
                     " INNER JOIN ARPriceLevels mp ON ISNULL(p.MasterBasePricelevelID,p.PriceLevelID) = mp.PriceLevelID " +
                   " WHERE i.ItemID = " + _lngItemID.ToString() +
                     " AND p.CustomerID IS NULL " +
                  " ORDER BY ISNULL(p.MasterBasePricelevelID,p.PriceLevelID), p.HierarchyLevel DESC, i.Quantity DESC ";

                _objPrices.Load(strSQL);
            }
        }

        private void LoadSubstitutes()
        {
            string strSQL = string.Empty;
            _objSubstitutes = new CoICItemSubstitutes();
            if (_lngItemID != Basic.IDNull)
            {
                // The comma join keeps only substitutes that still exist in ICItems, and it
                // returns both tables' columns.
                strSQL = "SELECT * FROM ICItemSubstitutes s, ICItems i " +
                         "WHERE s.SubstituteID = i.ItemID AND s.ItemID = " + _lngItemID.ToString();

                _objSubstitutes.Load(strSQL);
            }
        }

        /// <summary>
        /// Averages custom-pricing customer prices, this item's price-level computed prices, and
        /// one extra term. The extra term is DefaultPrice when it is enabled, or otherwise twice
        /// AvgCost. For example, customer sum 30 over 2 rows, levels 10 and 20, no default price
        /// and AvgCost 5 give (30+30+10)/(2+2+1) = 14.
        /// </summary>
        public currency AvgPrice()
        {
            currency curCalc = (currency)0;
            int lCount = 0;
            Results rs = null;
            string strSQL = "SELECT SUMPrice = SUM(Price), COUNTPrice = COUNT(Price) FROM ICItemPrices ip " +
                            "INNER JOIN ARCustomers c ON c.CustomPriceLevelID = ip.PriceLevelID AND c.EnableCustomPricing = 1 AND ip.ItemID = " + _lngItemID.ToString();
            if (Connection.GetResults(strSQL, out rs))
            {
                curCalc = rs.NZFieldValueCurrency("SUMPrice");
                lCount = rs.NZFieldValueInt("COUNTPrice");
            }
            Connection.CloseResults(rs);
            // Make sure that the prices have been loaded.
            if (_objPrices == null)
            {
                LoadPrices();
            }
            // _objPrices holds only non-customer levels, so customer prices are not counted twice
            // with the SUM above.
            for (int n = 0; n < _objPrices.Count; n++)
            {
                curCalc += _objPrices[n].ComputedPrice;
            }
            lCount = lCount + _objPrices.Count;
            // The extra 1 in the divisor is for the DefaultPrice or AvgCost term added below, so
            // lCount is never zero.
            lCount += 1;
            if (EnableDefaultPrice)
            {
                curCalc += (currency)DefaultPrice;
            }
            else
            {
                curCalc += (currency)(2 * (double)AvgCost);
            }

            return (currency)((double)curCalc / lCount);
        }

        /// <summary>
        /// Frees each cached child list and sets its field to null, so the next property read loads
        /// it again from the database. The units and related-items lists are released through their
        /// lowercase dispose methods.
        /// </summary>
        public void Dispose()
        {
            if (_objInventoryCode != null)
            {
                _objInventoryCode.Dispose();
                _objInventoryCode = null;
            }
            if (_objWarehouses != null)
            {
                _objWarehouses.Dispose();
                _objWarehouses = null;
            }
            if (_objVendors != null)
            {
                _objVendors.Dispose();
                _objVendors = null;
            }
            if (_objPrices != null)
            {
                _objPrices.Dispose();
                _objPrices = null;
            }
            if (_objMaterials != null)
            {
                _objMaterials.Dispose();
                _objMaterials = null;
            }
            if (_objSubstitutes != null)
            {
                _objSubstitutes.Dispose();
                _objSubstitutes = null;
            }
            if (_objUnits != null)
            {
                _objUnits.dispose();
                _objUnits = null;
            }
            if (_objBinDefaults != null)
            {
                _objBinDefaults.Dispose();
                _objBinDefaults = null;
            }
            if (_objRelatedItems != null)
            {
                _objRelatedItems.dispose();
                _objRelatedItems = null;
            }
            if (_oDBFiles != null)
            {
                _oDBFiles.Dispose();
                _oDBFiles = null;
            }
            if (_objServiceCode != null)
            {
                _objServiceCode = null;
            }
            if (_objSalesCode != null)
            {
                _objSalesCode = null;
            }
            if (_oTGProperties != null)
            {
                _oTGProperties = null;
            }
        }


        /// <summary>
        /// The finalizer calls Dispose as well, so cached children are released even when callers
        /// never call Dispose.
        /// </summary>
        ~CoICItem() { Dispose(); }

        /// <summary>
        /// If lItemID is IDNull it is replaced with this item's ID, and because it is passed by ref
        /// the caller sees that ID. The result is true when any ICLedger row exists for the item.
        /// </summary>
        public bool HasTransactionHistory(ref int lItemID)
        {
            bool bRetval = false;
            Results rs = null;
            string strSQL = string.Empty;

            // Check for zero value on calling functions
            if (lItemID == Basic.IDNull)
            {
                lItemID = _lngItemID;
            }

            strSQL = "SELECT cnt=COUNT(*) FROM ICLedger WHERE ItemID = " + lItemID.ToString();

            if (Connection.GetResults(strSQL, out rs))
            {
                bRetval = rs.FieldValueDouble("cnt") != 0;
            }
            Connection.CloseResults(rs);
            return bRetval;
        }

        public bool HasTransactionHistory()
        {
            int lngItem = Basic.IDNull;
            return HasTransactionHistory(ref lngItem);
        }

        /// <summary>
        /// Order: check rights and MfgType, open a transaction, insert or update ICItems, update
        /// equipment models and the tracking link, then write each loaded child list. Finally it
        /// saves custom properties and commits. Any exception leaves blnTrans set, so the finally
        /// block rolls back and restores the original ItemID.
        /// </summary>
        public void Save()
        {

            bool blnTrans = false;
            bool blnNew = false;
            int lngItemID = _lngItemID;
            int lNextItemID = Basic.IDNull;

            try
            {
                if (_lngItemID == Basic.IDNull)
                {
                    // A new item needs insert rights and an existing one needs update rights. The
                    // check runs before the transaction, so a denied save writes nothing.
                    Core.CheckRights("ICItems", Core.CO_RIGHTS_ENUM.CO_INSERT);
                }
                else
                {
                    Core.CheckRights("ICItems", Core.CO_RIGHTS_ENUM.CO_UPDATE);
                }

                // The setter already validates MfgType, but Load and Assign bypass it, so the
                // value is checked again before anything is written.
                if (_strMfgType.Length > 0 &&
                    _strMfgType != MFGTYPE_ASSEMBLYKIT &&
                    _strMfgType != MFGTYPE_PARTSKIT &&
                    _strMfgType != MFGTYPE_PURCHASESALESKIT)
                {
                    throw new ApplicationException("Mfg. type '" + _strMfgType + "' is invalid.");
                }

                // blnTrans is passed by ref. It stays true until CommitTrans succeeds, and the
                // finally block uses it to decide whether to roll back.
                Connection.BeginTrans("CoICItem.Save", ref blnTrans);

                // Save CoICItem data
                SQLStatement sql = new SQLStatement();
                sql.Reset("ICItems");
                sql.addString("Item", _strItem);
                sql.addString("Description", _strDescription);
                sql.addString("BarCode", _strBarCode);

                sql.addBool("Serialized", _blnSerialized);
                sql.addBool("WebEnabled", WebEnabled);
                sql.addZNInt("UMID", _lngUMID);
                sql.addInt("CategoryID", _lngCategoryID);
                sql.addZNInt("InventoryCodeID", _lngInventoryCodeID);
                sql.addCurrency("Cost", _curCost);
                // CC-19205
                // Stop the fallback of AvgCost to Cost.  We do not want the AvgCost to fallback
                // to vendor cost when the default AvgCost at save time is $0.00
                // After a transaction is posted, AvgCost updates accurately
                // AvgCost should only fallback to Cost if there has never been a transaction
                if (!HasTransactionHistory())
                {
                    // For a new item HasTransactionHistory runs with the IDNull ID, so an unsaved
                    // item gets AvgCost equal to Cost.
                    sql.addCurrency("AvgCost", _curCost);
                }
                sql.addZNInt("ExpenseCodeID", _lngExpenseCodeID);
                sql.addZNInt("SalesCodeID", _lngSalesCodeID);
                sql.addBool("BackOrder", _blnBackOrder);
                sql.addBool("Tax", _blnTax);
                sql.addString("RoundPrice", _strRoundPrice);
                sql.addCurrency("PriceAdjustment", _curPriceAdjustment);
                sql.addZNInt("ServiceCodeID", _lngServiceCodeID);
                sql.addInt("Yield", _lngYield);
                sql.addZNInt("EquipmentCodeID", _lngEquipmentCodeID);
                sql.addCurrency("StdOverhead", _curStdOverhead);
                sql.addDouble("MfgLaborHours", _dblMfgLaborHours);
                sql.addCurrency("MfgLaborRate", _curMfgLaborRate);
                sql.addString("MfgType", _strMfgType);
                sql.addString("SourceCode", _strSourceCode);
                sql.addDouble("Weight", _dblWeight);
                sql.addZNInt("WeightUMID", _lngWeightUMID);
                sql.addZNInt("ModelID", _lModelID);
                sql.addInt("TaxFlag", _iTagFlag);
                sql.addInt("TaxFlagID", _iTagFlagID);
                sql.addBool("EnableDefaultPrice", _bEnableDefaultPrice);
                sql.addDouble("DefaultPrice", _dblDefaultPrice);
                sql.addString("Remarks", _strRemarks);
                sql.addBool("EnableContractUsageLimits", _bEnableContractUsageLimits);
                sql.addZNInt("UsageLimitMeterTypeID", _lUsageLimitMeterTypeID);
                sql.addBool("IsReturnable", _bReturnable);
                sql.addZNDateTime("WarrantyEffectiveStartDate", _dtWarrantyEffectiveStartDate);
                sql.addZNDateTime("WarrantyEffectiveEndDate", _dtWarrantyEffectiveEndDate);
                sql.addZNInt("StockingCodeID", _lStockingCodeID);
                sql.addBool("Active", _blnActive);
                sql.addZNInt("NoteID", NoteID);
                sql.addBool("UseBaseOutCost", _bUseBaseOutCost);
                sql.addCurrency("BaseOutCost", _cBaseOutCost);
                sql.addZNInt("OutCostGroupID", _lOutCostGroupID);
                sql.addBool("AutoSerialize", AutoSerialize);
                sql.addString("NextSerialNumber", NextSerialNumber);
                sql.addString("UpdatorID", DG.Environment.Common.AppUserName);
                sql.addBool("IsOEMCompatibleItem", _bOEMCompatible);
                sql.addString("OEMNumber", this._strOEMNumber);
                sql.addZNInt("CoreChargeItemID", _iCoreChargeItemID);
                sql.addBool("ServiceableAsItem", _isServiceableAsItem);
                sql.addZNInt("BaseDistributionCodeID", _baseDistributionCodeID);
                sql.addDouble("StockingSetSize", this._iStockingSetSize);

                if (_lngItemID == Basic.IDNull)
                {
                    // New items take their ItemID from the counter table before the insert.
                    // NoteFlag and CreatorID are written only on insert, and updates set
                    // LastUpdate to the server time.
                    lNextItemID = Core.GetCounter("ICItems", "ItemID");
                    sql.addInt("ItemID", lNextItemID);
                    sql.addInt("NoteFlag", NoteFlag);
                    sql.addString("CreatorID", DG.Environment.Common.AppUserName);
                    Connection.ExecuteStatement(sql, SQLStatement.StatementType.SMT_INSERT, false);
                }
                else
                {
                    lNextItemID = _lngItemID;
                    sql.addPreparedString("LastUpdate", "GETDATE()");
                    sql.Where.Append("ItemID = [@ItemID]");
                    sql.Where.addInt("@ItemID", lNextItemID);
                    Connection.ExecuteStatement(sql, SQLStatement.StatementType.SMT_UPDATE);
                }
                // Pushes a changed, non-null ModelID to every SCEquipments row for this item.
                // Clearing ModelID to IDNull leaves the equipment rows unchanged.
                if (_bModelIDDirty && _lModelID != Basic.IDNull)
                {
                    sql.Reset("SCEquipments");
                    sql.addInt("ModelID", _lModelID);
                    sql.Where.Append("ItemID = [@ItemID]");
                    sql.Where.addInt("@ItemID", lNextItemID);
                    Connection.ExecuteStatement(sql, SQLStatement.StatementType.SMT_UPDATE);
                }

                // Runs on every save, even when _lTrackingConfigEquipID is IDNull. The stored
                // procedure receives the new or existing ItemID as the link ID.
                UpdateTrackingConfigLink(_lTrackingConfigEquipID, lNextItemID, 1);

                // Save warehouse data
                if (_objWarehouses != null)
                {
                    // Warehouse rows are never deleted here. Existing rows get updated stock
                    // settings, and rows marked as not existing are inserted with this item and
                    // warehouse. A warehouse removed from the list keeps its row.
                    for (int lCnt = 0; lCnt < _objWarehouses.Count; lCnt++)
                    {
                        sql.Reset("ICItemWarehouses");
                        sql.addZNInt("StockingCodeID", _objWarehouses[lCnt].StockingCodeID);
                        sql.addDouble("StockMin", _objWarehouses[lCnt].StockMin);
                        sql.addDouble("StockMax", _objWarehouses[lCnt].StockMax);
                        sql.addBool("AllowAutoStockQtyUpdates", _objWarehouses[lCnt].AllowAutoStockQtyUpdates);
                        sql.addString("UpdatorID", DG.Environment.Common.AppUserName);
                        sql.addPreparedString("LastUpdate", "GETDATE()");

                        if (!(_objWarehouses[lCnt].ExistingItemWarehouse))
                        {
                            //NEW
                            sql.addInt("ItemID", lNextItemID);
                            sql.addInt("WarehouseID", _objWarehouses[lCnt].WarehouseID);
                            sql.addString("CreatorID", DG.Environment.Common.AppUserName);
                            sql.addPreparedString("CreateDate", "GETDATE()");
                            Connection.ExecuteStatement(sql, SQLStatement.StatementType.SMT_INSERT, false);
                        }
                        else
                        {
                            //We need this block since ItemID is changed to lNextItemID
                            sql.Where.Append("ItemID = [@ItemID] AND WarehouseID = [@WarehouseID]");
                            // For an existing item _lngItemID equals lNextItemID at this point.
                            // _lngItemID changes only near the end of Save.
                            sql.Where.addInt("@ItemID", _lngItemID);
                            sql.Where.addInt("@WarehouseID", _objWarehouses[lCnt].WarehouseID);
                            Connection.ExecuteStatement(sql, SQLStatement.StatementType.SMT_UPDATE);
                        }

                    }
                }

                // Save vendor data
                if (_objVendors != null)
                {
                    // Reading OEMNumbers here may load the OEM rows from the database. That has to
                    // happen before the delete below removes them, so the count and entries
                    // reflect the stored numbers.
                    int lOEMCnt = this.OEMNumbers.Count;


                    // Removes every manufacturer number for the item, both OEM rows and vendor
                    // rows, and then every vendor row. Both are rebuilt from memory below. OEM
                    // numbers are saved only inside this vendors block.
                    sql.Reset("ICItemVendorMfgNumbers");

                    //Added for Vendor Item Number / Multiple Vendor Mfg Numbers
                    sql.Where.Append("ItemID = [@ItemID]");
                    sql.Where.addInt("@ItemID", lNextItemID);
                    Connection.ExecuteStatement(sql, SQLStatement.StatementType.SMT_DELETE);
                    sql.Reset("ICItemVendors");

                    sql.Where.Append("ItemID = [@ItemID]");
                    sql.Where.addInt("@ItemID", lNextItemID);
                    Connection.ExecuteStatement(sql, SQLStatement.StatementType.SMT_DELETE);
                    // OEM numbers are inserted again without a VendorID, which is how
                    // LoadOEMNumbers tells them apart. DateAdded is written only when it is set,
                    // so otherwise the column keeps its database default.
                    for (int oem = 0; oem < lOEMCnt; oem++)
                    {
                        sql.Reset("ICItemVendorMfgNumbers");
                        sql.addInt("ItemID", lNextItemID);
                        sql.addString("MfgNumber", _objOEMNumbers[oem].Number);
                        if (_objOEMNumbers[oem].DateAdded > DateTime.MinValue)
                        {
                            sql.addDate("DateAdded", _objOEMNumbers[oem].DateAdded);
                        }

                        //Audit info
                        sql.addString("CreatorID", DG.Environment.Common.AppUserName);
                        sql.addPreparedString("CreateDate", "GETDATE()");
                        sql.addString("UpdatorID", DG.Environment.Common.AppUserName);
                        sql.addPreparedString("LastUpdate", "GETDATE()");
                        Connection.ExecuteStatement(sql, SQLStatement.StatementType.SMT_INSERT, false);
                    }


                    for (int lCnt = 0; lCnt < _objVendors.Count; lCnt++)
                    {
                        // Serialized items need a conversion factor of exactly 1, and others need
                        // at least 1. For example, 12 fails for a serialized item and 0.5 fails
                        // for any item. The exception comes after the deletes, and the rollback
                        // undoes them.
                        if (_blnSerialized && _objVendors[lCnt].ConvFactor != 1)
                        {
                            throw new InformationalException("Conversion factor must be 1 for serialized inventory.");
                        }
                        else
                        {
                            if (_objVendors[lCnt].ConvFactor < 1)
                            {
                                throw new InformationalException("Conversion factor must be greater than or equal to 1.");
                            }
                        }



                        sql.Reset("ICItemVendors");
                        sql.addInt("ItemID", lNextItemID);
                        sql.addInt("VendorID", _objVendors[lCnt].VendorID);
                        sql.addString("MFGNumber", _objVendors[lCnt].VendorItemNumber);
                        sql.addString("PurchaseUM", _objVendors[lCnt].PurchaseUM);
                        sql.addDouble("ConvFactor", _objVendors[lCnt].ConvFactor);
                        sql.addDouble("MinOrder", _objVendors[lCnt].MinOrder);
                        sql.addInt("LeadTime", _objVendors[lCnt].LeadTime);
                        sql.addCurrency("Cost", _objVendors[lCnt].Cost);
                        sql.addBool("Preferred", _objVendors[lCnt].Preferred);
                        sql.addZNInt("BarcodeTypeID", _objVendors[lCnt].BarcodeTypeID);

                        //Audit info
                        sql.addString("CreatorID", DG.Environment.Common.AppUserName);
                        sql.addPreparedString("CreateDate", "GETDATE()");
                        sql.addString("UpdatorID", DG.Environment.Common.AppUserName);
                        sql.addPreparedString("LastUpdate", "GETDATE()");

                        Connection.ExecuteStatement(sql, SQLStatement.StatementType.SMT_INSERT, false);

                        //add another mfg number for this vendor's item number
                        sql.Reset("ICItemVendorMfgNumbers");
                        sql.addInt("ItemID", lNextItemID);
                        sql.addInt("VendorID", _objVendors[lCnt].VendorID);
                        sql.addString("MFGNumber", _objVendors[lCnt].VendorItemNumber);

                        //Audit info
                        sql.addString("CreatorID", DG.Environment.Common.AppUserName);
                        sql.addPreparedString("CreateDate", "GETDATE()");
                        sql.addString("UpdatorID", DG.Environment.Common.AppUserName);
                        sql.addPreparedString("LastUpdate", "GETDATE()");

                        Connection.ExecuteStatement(sql, SQLStatement.StatementType.SMT_INSERT, false);

                        for (int iii = 0; iii < _objVendors[lCnt].VendorNumbers.Count; iii++)
                        {
                            // Extra numbers that equal the vendor item number are skipped, because
                            // that number was just inserted above and would otherwise appear
                            // twice.
                            if (!(_objVendors[lCnt].VendorNumbers[iii].Number == _objVendors[lCnt].VendorItemNumber))
                            {
                                sql.Reset("ICItemVendorMfgNumbers");
                                sql.addInt("ItemID", lNextItemID);
                                sql.addInt("VendorID", _objVendors[lCnt].VendorID);
                                sql.addString("MfgNumber", Vendors[lCnt].VendorNumbers[iii].Number);
                                if (Vendors[lCnt].VendorNumbers[iii].DateAdded > DateTime.MinValue)
                                {
                                    sql.addZNDate("DateAdded", Vendors[lCnt].VendorNumbers[iii].DateAdded);
                                }

                                //Audit info
                                sql.addString("CreatorID", DG.Environment.Common.AppUserName);
                                sql.addPreparedString("CreateDate", "GETDATE()");
                                sql.addString("UpdatorID", DG.Environment.Common.AppUserName);
                                sql.addPreparedString("LastUpdate", "GETDATE()");
                                Connection.ExecuteStatement(sql, SQLStatement.StatementType.SMT_INSERT, false);
                            }
                        }
                    }
                }

                if (_objPrices != null)
                {
                    // Only non-customer price levels are replaced, so customer-specific prices
                    // survive a save. This mirrors the filter in LoadPrices.
                    sql.Reset("ICItemPrices");
                    sql.Where.Append("ItemID = [@ItemID] AND PriceLevelID NOT IN (SELECT PriceLevelID FROM ARPriceLevels WHERE CustomerID IS NOT NULL);");
                    sql.Where.addInt("@ItemID", lNextItemID);
                    Connection.ExecuteStatement(sql, SQLStatement.StatementType.SMT_DELETE);
                    for (int lCnt = 0; lCnt < _objPrices.Count; lCnt++)
                    {
                        sql.Reset("ICItemPrices");
                        sql.addInt("ItemID", lNextItemID);
                        sql.addInt("PriceLevelID", _objPrices[lCnt].PriceLevelID);
                        sql.addDouble("Quantity", _objPrices[lCnt].Quantity);
                        sql.addString("Method", _objPrices[lCnt].Method);
                        sql.addDouble("Price", _objPrices[lCnt].Price);
                        sql.addZNDateTime("StartDate", _objPrices[lCnt].StartDate);
                        sql.addZNDateTime("EndDate", _objPrices[lCnt].EndDate);

                        //Audit info
                        sql.addString("CreatorID", DG.Environment.Common.AppUserName);
                        sql.addPreparedString("CreateDate", "GETDATE()");
                        sql.addString("UpdatorID", DG.Environment.Common.AppUserName);
                        sql.addPreparedString("LastUpdate", "GETDATE()");
                        Connection.ExecuteStatement(sql, SQLStatement.StatementType.SMT_INSERT, false);
                    }
                }

                // Save material data
                if (_objMaterials != null)
                {
                    // Materials, substitutes, bin defaults and related items all follow the same
                    // pattern: delete every row for the item, then insert one row per list entry.
                    sql.Reset("ICItemMaterials");
                    sql.Where.Append("ItemID = [@ItemID]");
                    sql.Where.addInt("@ItemID", lNextItemID);
                    Connection.ExecuteStatement(sql, SQLStatement.StatementType.SMT_DELETE);

                    for (int lCnt = 0; lCnt < _objMaterials.Count; lCnt++)
                    {
                        sql.Reset("ICItemMaterials");
                        sql.addInt("ItemID", lNextItemID);
                        sql.addInt("MaterialID", _objMaterials[lCnt].MaterialID);
                        sql.addDouble("Quantity", _objMaterials[lCnt].Quantity);

                        //Audit info
                        sql.addString("CreatorID", DG.Environment.Common.AppUserName);
                        sql.addPreparedString("CreateDate", "GETDATE()");
                        sql.addString("UpdatorID", DG.Environment.Common.AppUserName);
                        sql.addPreparedString("LastUpdate", "GETDATE()");
                        Connection.ExecuteStatement(sql, SQLStatement.StatementType.SMT_INSERT, false);
                    }
                }

                // Save substitute data
                if (_objSubstitutes != null)
                {
                    sql.Reset("ICItemSubstitutes");
                    sql.Where.Append("ItemID = [@ItemID]");
                    sql.Where.addInt("@ItemID", lNextItemID);
                    Connection.ExecuteStatement(sql, SQLStatement.StatementType.SMT_DELETE);

                    for (int lCnt = 0; lCnt < _objSubstitutes.Count; lCnt++)
                    {
                        sql.Reset("ICItemSubstitutes");
                        sql.addInt("ItemID", lNextItemID);
                        sql.addInt("SubstituteID", _objSubstitutes[lCnt].SubstituteID);

                        //Audit info
                        sql.addString("CreatorID", DG.Environment.Common.AppUserName);
                        sql.addPreparedString("CreateDate", "GETDATE()");
                        sql.addString("UpdatorID", DG.Environment.Common.AppUserName);
                        sql.addPreparedString("LastUpdate", "GETDATE()");
                        Connection.ExecuteStatement(sql, SQLStatement.StatementType.SMT_INSERT, false);

                    }
                }

                // Save unit data
                if (_objUnits != null)
                {
                    // The unit rows are deleted only when the unit list was loaded. Otherwise the
                    // stored units are left as they are.
                    sql.Reset("ICItemUnits");
                    sql.Where.Append("ItemID = [@ItemID]");
                    sql.Where.addInt("@ItemID", lNextItemID);
                    Connection.ExecuteStatement(sql, SQLStatement.StatementType.SMT_DELETE);
                }

                // The base unit row, with factor 1, is written when the unit list is loaded or the
                // item is new, and only when a UMID is set. A new item therefore gets its base
                // unit without the Units list being read.
                if (_objUnits != null || _lngItemID == Basic.IDNull)
                {
                    if (_lngUMID != Basic.IDNull)
                    {
                        sql.Reset("ICItemUnits");
                        sql.addInt("ItemID", lNextItemID);
                        sql.addInt("UMID", _lngUMID);
                        sql.addDouble("ConvFactor", 1);

                        //Audit info
                        sql.addString("CreatorID", DG.Environment.Common.AppUserName);
                        sql.addPreparedString("CreateDate", "GETDATE()");
                        sql.addString("UpdatorID", DG.Environment.Common.AppUserName);
                        sql.addPreparedString("LastUpdate", "GETDATE()");
                        Connection.ExecuteStatement(sql, SQLStatement.StatementType.SMT_INSERT, false);

                    }

                }

                // Serialized items keep only the base unit. Other units are written only for
                // non-serialized items, skipping any entry whose UMID is the base unit already
                // inserted above.
                if (_objUnits != null && _blnSerialized == false)
                {

                    for (int lCnt = 0; lCnt < _objUnits.Count; lCnt++)
                    {
                        if (_objUnits[lCnt].UMID != _lngUMID)
                        {
                            sql.Reset("ICItemUnits");
                            sql.addInt("ItemID", lNextItemID);
                            sql.addInt("UMID", _objUnits[lCnt].UMID);
                            sql.addDouble("ConvFactor", _objUnits[lCnt].ConvFactor);

                            //Audit info
                            sql.addString("CreatorID", DG.Environment.Common.AppUserName);
                            sql.addPreparedString("CreateDate", "GETDATE()");
                            sql.addString("UpdatorID", DG.Environment.Common.AppUserName);
                            sql.addPreparedString("LastUpdate", "GETDATE()");
                            Connection.ExecuteStatement(sql, SQLStatement.StatementType.SMT_INSERT, false);
                        }
                    }
                }

                // Save bin default data
                if (_objBinDefaults != null)
                {
                    sql.Reset("ICItemBinDefaults");
                    sql.Where.Append("ItemID = [@ItemID]");
                    sql.Where.addInt("@ItemID", lNextItemID);
                    Connection.ExecuteStatement(sql, SQLStatement.StatementType.SMT_DELETE);

                    for (int lCnt = 0; lCnt < _objBinDefaults.Count; lCnt++)
                    {
                        sql.Reset("ICItemBinDefaults");
                        sql.addInt("ItemID", lNextItemID);
                        sql.addString("TranType", _objBinDefaults[lCnt].TranType);
                        sql.addInt("WarehouseID", _objBinDefaults[lCnt].WarehouseID);
                        sql.addInt("BinID", _objBinDefaults[lCnt].BinID);

                        //Audit info
                        sql.addString("CreatorID", DG.Environment.Common.AppUserName);
                        sql.addPreparedString("CreateDate", "GETDATE()");
                        sql.addString("UpdatorID", DG.Environment.Common.AppUserName);
                        sql.addPreparedString("LastUpdate", "GETDATE()");
                        Connection.ExecuteStatement(sql, SQLStatement.StatementType.SMT_INSERT, false);
                    }
                }

                // Save Related Item data
                if (_objRelatedItems != null)
                {
                    sql.Reset("ICItemRelatedItems");
                    sql.Where.Append("ItemID = [@ItemID]");
                    sql.Where.addInt("@ItemID", lNextItemID);
                    Connection.ExecuteStatement(sql, SQLStatement.StatementType.SMT_DELETE);

                    for (int lCnt = 0; lCnt < _objRelatedItems.Count; lCnt++)
                    {
                        sql.Reset("ICItemRelatedItems");
                        sql.addInt("ItemID", lNextItemID);
                        sql.addInt("RelatedItemID", _objRelatedItems[lCnt].RelatedItemID);
                        sql.addInt("Yield", _objRelatedItems[lCnt].OverrideYield);

                        //Audit info
                        sql.addString("CreatorID", DG.Environment.Common.AppUserName);
                        sql.addPreparedString("CreateDate", "GETDATE()");
                        sql.addString("UpdatorID", DG.Environment.Common.AppUserName);
                        sql.addPreparedString("LastUpdate", "GETDATE()");
                        Connection.ExecuteStatement(sql, SQLStatement.StatementType.SMT_INSERT, false);
                    }
                }

                // Save ICItemWarranty records
                if (CoDBUtilities.ClientRegistry.WarrantyEnabled && _objItemWarranties != null)
                {
                    // Each warranty saves itself, and nothing is deleted first. The list is saved
                    // only while the warranty feature is enabled and the list was loaded.
                    for (int lCnt = 0; lCnt < _objItemWarranties.Count; lCnt++)
                    {
                        _objItemWarranties[lCnt].Save();
                    }
                }

                // CC-10631: Need to set the _lngItemID before calling Custom Properties Save.  This was causing the Custom Values Save
                // to insert a record for the the saved Item ID with Tracking Config value ID of -1 in addition to the record saved with the
                // correct values below.
                
                _lngItemID = lNextItemID;
                
                // SaveCustomProperties opens its own BeginTrans with a separate flag, inside the
                // transaction already open here.
                SaveCustomProperties(lNextItemID);

                Connection.CommitTrans("CoICItem.Save", ref blnTrans);
            }
            finally
            {
                if (blnTrans)
                {
                    // Restoring the ID undoes the assignment above. A new item whose save failed
                    // is still treated as new, and a retry inserts it with a fresh counter value.
                    _lngItemID = lngItemID;
                    Connection.RollbackTrans("CoICItem.Save", blnTrans);
                }
            }
        }

        /// <summary>
        /// Calls the SH_TGUpdateLinks stored procedure with the config, link and group IDs. The
        /// output link ID parameter is registered but never read back.
        /// </summary>
        private void UpdateTrackingConfigLink(int lTrackingConfigID, int lLinkID, int lTrackingGroupID)
        {
            DG.DB.Command Cmd = new Command();
            Cmd.SetProcedure("SH_TGUpdateLinks", 4);
            Cmd.AddDouble("@ShTrackingConfigLinkID", 0, Command.ParameterDirection.pmOutput);
            Cmd.AddID("@ShTrackingConfigID", lTrackingConfigID);
            Cmd.AddID("@LinkID", lLinkID);
            Cmd.AddID("@ShTrackingGroupID", lTrackingGroupID);

            Connection.ExecuteCommand(Cmd);
            Cmd = null;
        }

        /// <summary>
        /// Returns the cost per unit for dblQuantity. Serialized items take it from their serial
        /// number record, and FIFO or LIFO take it from cost layers. Any other case falls back to
        /// the warehouse's average cost.
        /// </summary>
        public currency UnitCost(double dblQuantity, int lWarehouseID, string strSerialNumber)
        {
            currency curValue = (currency)0;
            Results Rs = null;
            string strSQL = string.Empty;
            double dblQty = 0;
            double dblRemain = 0;
            double dblNeeded = 0;
            double dblTakeFrom = 0;
            string strOrderBy = string.Empty;
            CoICItemWarehouse objWarehouse = null;
            bool blnError = false;
            int lngCostPoolID = Basic.IDNull;

            curValue = (currency)0;
            // A near-zero quantity is treated as 1 and a negative one as its absolute value. This
            // keeps the division at the end positive and non-zero.
            if (System.Math.Abs(dblQuantity) < .000001)
            {
                dblQuantity = 1;
            }

            if (dblQuantity < 0)
            {
                dblQuantity = System.Math.Abs(dblQuantity);
            }

            // The cost method comes from the system registry value "CostMethod". Only the exact
            // strings "FIFO" and "LIFO" use layers.
            var sCostMethod = Core.GetRegValueEZString(Core.REG_SUBKEY_ENUM.SYS_ENUM, "CostMethod");

            if (Serialized)
            {
                // Get cost from serial number
                if (strSerialNumber == "")
                {
                    // Error condition
                    blnError = true;
                }
                else
                {
                    if (Connection.GetResults("SELECT Cost FROM ICSerialNumbers WHERE ItemID = " + ID.ToString() +
                        "  AND SerialNumber = " + Basic.SQLQuotedString(strSerialNumber), out Rs))
                    {
                        curValue = Rs.FieldValueCurrency("Cost");
                    }
                    else
                    {
                        blnError = true;
                    }
                    Connection.CloseResults(Rs);
                }
            }

            else if (sCostMethod == "FIFO" || sCostMethod == "LIFO")
            {
                // Initialize routine variables
                dblNeeded = dblQuantity;
                // FIFO reads layers oldest first and LIFO newest first, with LayerID breaking ties
                // between layers that have the same date.
                strOrderBy = sCostMethod == "LIFO" ? "DESC" : "ASC";

                // Layers belong to the warehouse's cost pool, not to the warehouse itself, so
                // warehouses that share a pool share layers.
                lngCostPoolID = Connection.GetSingleDBValueInt("CostPoolID", "ICWarehouses", "WarehouseID = " + lWarehouseID);

                if (Connection.GetResults("SELECT Quantity, Cost From ICLayers WHERE ItemID = " + ID.ToString() +
                    " AND CostPoolID = " + lngCostPoolID + " ORDER BY Date " + strOrderBy + ", LayerID " + strOrderBy, out Rs))
                {
                    // Takes as much as each layer can give until the quantity is covered. For
                    // example, 5 units against layers of 3 at 2.00 and 4 at 3.00 take 3 for 6.00,
                    // then 2 for 6.00. The loop stops, and the unit cost is 12.00 / 5 = 2.40.
                    while (Rs.HasMoreRecords())
                    {
                        dblQty = Rs.FieldValueDouble("Quantity");
                        dblRemain = Rs.FieldValueDouble("Cost");

                        dblTakeFrom = dblNeeded;
                        if (dblQty < dblTakeFrom)
                        {
                            dblTakeFrom = dblQty;
                        }
                        dblNeeded -= dblTakeFrom;
                        curValue += (currency)(dblTakeFrom * dblRemain);
                        dblQty -= dblTakeFrom;
                        if (dblNeeded <= 0)
                        {
                            break;
                        }
                        Rs.MoveNext();
                    }
                    // Any quantity not covered by layers is priced at the item's AvgCost. With
                    // only 3 units layered at 2.00, 5 units at AvgCost 4.00 give (6 + 8) / 5 =
                    // 2.80.
                    if (dblNeeded > 0)
                    {
                        curValue += (currency)(dblNeeded * (double)AvgCost);
                    }
                    curValue = (currency)((double)curValue / dblQuantity);
                }
                else
                {
                    blnError = true;
                }
                Connection.CloseResults(Rs);
            }
            else
            {
                blnError = true;
            }

            // Here if did not return valid result, check average cost
            if (blnError)
            {
                // The fallback loads this item's row for the given warehouse and uses its AvgCost.
                objWarehouse = new CoICItemWarehouse();
                objWarehouse.Load(null, ItemID, lWarehouseID);
                curValue = objWarehouse.AvgCost;
                objWarehouse = null;
            }

            return curValue;
        }

        public currency UnitCost(double dblQuantity, int lWarehouseID)
        {
            return UnitCost(dblQuantity, lWarehouseID, "");
        }

        /// <summary>
        /// Returns true when no other item uses strNumber as its item number or as a vendor/OEM
        /// manufacturer number. Otherwise it returns false and appends a tab-separated table of the
        /// conflicting item and manufacturer numbers to strMsg.
        /// </summary>
        public bool ValidateItemOrOEMNumber(string strNumber, ref string strMsg)
        {
            bool bReturn = false;
            string strSQL = string.Empty;
            Results rs = null;

            // The left joins keep items that have no vendors, so a match on the item number alone
            // is still found. This item's own ID is excluded.
            strSQL = "SELECT i.Item, ivm.MfgNumber FROM ICItems i"
                + " LEFT JOIN ICItemVendors iv ON iv.ItemID = i.ItemID "
                + " LEFT JOIN ICItemVendorMfgNumbers ivm ON ivm.ItemID = iv.ItemID AND ivm.VendorID = iv.VendorID "
                + " WHERE i.ItemID <> " + _lngItemID.ToString()
                + " AND (i.Item = " + Basic.SQLQuotedString(strNumber) + " OR ivm.MfgNumber = " + Basic.SQLQuotedString(strNumber) + ") ORDER BY i.Item, ivm.MfgNumber";

            if (Connection.GetResults(strSQL, out rs))
            {
                strMsg += "\tItem Number  |  OEM/Vendor Item Number\r\n\r\n";
                while (rs.HasMoreRecords())
                {
                    strMsg += "\t  '" + rs.FieldValueString("Item") + "'";
                    if (!(string.IsNullOrEmpty(rs.NZFieldValueString("MfgNumber"))))
                    {
                        strMsg += "   |   '" + rs.FieldValueString("MfgNumber") + "'";
                    }
                    strMsg += "\r\n";
                    rs.MoveNext();
                }
                bReturn = false;
            }
            else
            {
                bReturn = true;
            }
            Connection.CloseResults(rs);

            return bReturn;
        }

        public int CountOfCustomersWithCustomPrices()
        {
            // Counts distinct customers who have custom pricing enabled and a customer price level
            // with a price for this item.
            return Connection.GetSingleDBValueNZInt("COUNT(DISTINCT p.CustomerID)", "ICItemPrices ip INNER JOIN ARPriceLevels p ON ip.PriceLevelID = p.PriceLevelID INNER JOIN ARCustomers c ON c.CustomerID = p.CustomerID AND c.EnableCustomPricing = 1 ", "ItemID = " + _lngItemID.ToString());
        }

        /// <summary>
        /// Runs IC_Items_Merge inside a transaction and returns the procedure's message rows
        /// through oResultSet. In verify mode, success means no message rows. Otherwise it means no
        /// rows, or a severity other than 1. The transaction is committed in either mode.
        /// </summary>
        public bool Merge(int lMergeID, int lMergeIntoID, bool bVerifyMode, ref Results oResultSet, ref int nErrSeverity)
        {
            bool blnReturn = false;
            bool blnTrans = false;
            Command oCommand = null;

            try
            {
                blnReturn = false;
                Connection.BeginTrans("CoICItem.Merge", ref blnTrans);

                oCommand = new Command();
                oCommand.SetProcedure("IC_Items_Merge", 5);
                oCommand.AddID("@vi_MergeID", lMergeID);
                oCommand.AddID("@vi_MergeIntoID", lMergeIntoID);
                oCommand.AddBool("@vb_VerifyMode", bVerifyMode);
                oCommand.AddString("@vs_User", DG.Environment.Common.AppUserName, 10);
                oCommand.AddInt("@ri_Msg_Severity", nErrSeverity, Command.ParameterDirection.pmOutput);
                Connection.ExecuteCommandWithRs(oCommand, out oResultSet);

                nErrSeverity = oCommand.NZParameterInt("@ri_Msg_Severity");

                if (bVerifyMode)
                {
                    blnReturn = (oResultSet.HasMoreRecords() == false);
                }
                else
                {
                    blnReturn = (!oResultSet.HasMoreRecords() || nErrSeverity != 1);
                }
                oCommand = null;

                Connection.CommitTrans("CoICItem.Merge", ref blnTrans);
            }
            finally
            {
                if (blnTrans)
                {
                    Connection.RollbackTrans("CoICItem.Merge", blnTrans);
                }
            }
            return blnReturn;
        }

        /// <summary>
        /// Copies the scalar fields of oRVal, including ItemID, but no child list, note fields,
        /// OEM-compatible flag or DB file header. NextSerialNumber is set to a fixed literal rather
        /// than copied.
        /// </summary>
        public void Assign(CoICItem oRVal)
        {
            _lngItemID = oRVal.ItemID;
            _strItem = oRVal.Item;
            _strDescription = oRVal.Description;
            _strBarCode = oRVal.BarCode;
            _blnSerialized = oRVal.Serialized;
            _lngUMID = oRVal.UMID;
            _lngCategoryID = oRVal.CategoryID;
            _lngInventoryCodeID = oRVal.InventoryCodeID;
            _curCost = oRVal.Cost;
            _lngExpenseCodeID = oRVal.ExpenseCodeID;
            _lngSalesCodeID = oRVal.SalesCodeID;
            _blnBackOrder = oRVal.BackOrder;
            _blnTax = oRVal.Tax;
            _strRoundPrice = oRVal.RoundPrice;
            _curPriceAdjustment = oRVal.PriceAdjustment;
            _lngServiceCodeID = oRVal.ServiceCodeID;
            _lngYield = oRVal.Yield;
            _lngEquipmentCodeID = oRVal.EquipmentCodeID;
            _intMeterDigits = oRVal.MeterDigits;
            _lngMeterVariance = oRVal.MeterVariance;
            _blnRequireMeterReading = oRVal.RequireMeterReading;
            _curStdOverhead = oRVal.StdOverhead;
            _dblMfgLaborHours = oRVal.MfgLaborHours;
            _curMfgLaborRate = oRVal.MfgLaborRate;
            _strMfgType = oRVal.MfgType;
            _strSourceCode = oRVal.SourceCode;
            _dblWeight = oRVal.Weight;
            _lngWeightUMID = oRVal.WeightUMID;
            _lModelID = oRVal.ModelID;
            _iTagFlag = oRVal.TaxFlag;
            _iTagFlagID = oRVal.TaxFlagID;
            _dblOnHandQty = oRVal.OnHandQty;
            _curOnHandCost = oRVal.OnHandCost;
            _curAvgCost = oRVal.AvgCost;
            _dblOrdered = oRVal.Ordered;
            _dblAllocated = oRVal.Allocated;
            _dblBackOrdered = oRVal.BackOrdered;
            _dblStandardQty = oRVal.StandardQty;
            _dblDefectiveQty = oRVal.DefectiveQty;
            _dblUnavailableQty = oRVal.UnavailableQty;
            _bEnableDefaultPrice = oRVal.EnableDefaultPrice;
            _dblDefaultPrice = oRVal.DefaultPrice;
            _strRemarks = oRVal.Remarks;
            _blnActive = oRVal.Active;
            _cLastCost = oRVal.LastCost;
            _vLastCostDate = oRVal.LastCostDate;
            _lTrackingConfigEquipID = oRVal.TrackingConfigEquipID;
            WebEnabled = oRVal.WebEnabled;
            _bEnableContractUsageLimits = oRVal.EnableContractUsageLimits;
            _lUsageLimitMeterTypeID = oRVal.UsageLimitMeterTypeID;
            _dtWarrantyEffectiveEndDate = oRVal.WarrantyEffectiveEndDate;
            _dtWarrantyEffectiveStartDate = oRVal.WarrantyEffectiveStartDate;
            _lStockingCodeID = oRVal.StockingCodeID;
            _bUseBaseOutCost = oRVal.UseBaseOutCost;
            _cBaseOutCost = oRVal.BaseOutCost;
            _lOutCostGroupID = oRVal.OutCostGroupID;
            AutoSerialize = oRVal.AutoSerialize;
            NextSerialNumber = "S000000000000";
            _strPrefVendorName = oRVal.PrefVendorName;
            _strMake = oRVal.Make;
            _strModel = oRVal.Model;
            _strOEMNumber = oRVal.OEMNumber;
            _bReturnable = oRVal.Returnable;
            _iCoreChargeItemID = oRVal.CoreChargeItemID;
            _iStockingSetSize = oRVal.StockingSetSize;
            _isServiceableAsItem = oRVal.IsServiceableAsAnItem;
            _baseDistributionCodeID = oRVal.BaseDistributionCodeID;
        }

        public int DefaultConfig => this._lDefaultConfigID;

        /// <summary>
        /// Creates the tracking entry type once, for this item and its stored TrackingConfigID, and
        /// links it back to this item. If creation returns null, the flag stays clear and the next
        /// read tries again.
        /// </summary>
        public CoShTGEntryTypes TGProperties
        {
            get
            {
                CoTG oTG = null;
                if (_oTGProperties == null && !(_bCreateTGPropertiesCalled))
                {
                    oTG = new CoTG();
                    _oTGProperties = oTG.CreateEntryType(3, DG.Utils.Consts.DialogOpenMode.DialogEdit,
                              513, TrackingValueGroupID, TrackingConfigID, 14, _lngItemID);
                    if (_oTGProperties != null)
                    {
                        _oTGProperties.Parent = this;
                        _bCreateTGPropertiesCalled = true;
                        _lDefaultConfigID = _oTGProperties.TrackingConfigID;
                    }
                    oTG = null;
                }

                return _oTGProperties;
            }
        }

        public int TrackingConfigID
        {
            get
            {
                // Reads ICItems.ShTrackingConfigID from the database on every access; nothing is
                // cached. The TGProperties getter calls it each time it builds an entry type.
                return DG.DB.Connection.GetSingleDBValueNZInt("ShTrackingConfigID", "ICItems", "ItemID = " + _lngItemID.ToString());
            }
            set
            {
                // TGProperties is not hooked up to a form and will not change every time the
                // property is set.  Need to test for a config change and create a new object
                CoTG oTG = null;
                // Setting IDNull discards the entry type object but leaves
                // _bCreateTGPropertiesCalled unchanged. After that, TGProperties returns null and
                // SaveCustomProperties takes its link-reset path.
                if (value == Basic.IDNull)
                {
                    _oTGProperties = null;
                }
                else
                {
                    // For the default config, an existing object is kept when it is already on
                    // that config. Otherwise a new one is built with the value group and Parent
                    // set.
                    if (value == _lDefaultConfigID)
                    {
                        //config ID is the default value. So if current object is already setup use it otherwise
                        //create a new TG entry type.
                        if (_oTGProperties != null)
                        {
                            if (_oTGProperties.TrackingConfigID != _lDefaultConfigID)
                            {
                                oTG = new CoTG();
                                _oTGProperties = oTG.CreateEntryType(3, DG.Utils.Consts.DialogOpenMode.DialogEdit,
                                         513, TrackingValueGroupID, value, 14, _lngItemID);
                                if (_oTGProperties != null)
                                {
                                    _oTGProperties.Parent = this;
                                }
                            }
                        }
                        else
                        {
                            oTG = new CoTG();
                            _oTGProperties = oTG.CreateEntryType(3, DG.Utils.Consts.DialogOpenMode.DialogEdit,
                                         513, TrackingValueGroupID, value, 14, _lngItemID);
                            if (_oTGProperties != null)
                            {
                                _oTGProperties.Parent = this;
                            }
                        }
                    }
                    else
                    {
                        // A non-default config is created without a value group, and Parent is not
                        // set here. SaveCustomProperties sets Parent before saving.
                        oTG = new CoTG();
                        _oTGProperties = oTG.CreateEntryType(3, DG.Utils.Consts.DialogOpenMode.DialogEdit,
                                         513, Basic.IDNull, value, 14, _lngItemID);
                    }
                    if (_oTGProperties != null)
                    {
                        _bCreateTGPropertiesCalled = true;
                    }

                }
            }
        }

        public int LinkID => _lngItemID;

        public void Clear()
        {
            // Clearing an item only releases its tracking properties; the scalar fields are left
            // as they are.
            ClearTGProperties();

        }

        public void ClearTGProperties()
        {
            if (_oTGProperties != null)
            {
                // The entry type's own Clear runs before the reference is dropped, so its contents
                // are released too.
                _oTGProperties.Clear();
                _oTGProperties = null;
            }
        }

        /// <summary>
        /// Does nothing unless custom properties are enabled in the registry and an entry type has
        /// been created. It saves that object, or, when the object is null, resets the item's
        /// tracking link. It returns _lngItemID, not lItemID.
        /// </summary>
        public int SaveCustomProperties(int lItemID)
        {
            SQLStatement oSql = null;
            bool oOldTrans = false;
            CoTG _oTG = null;

            try
            {
                oSql = new SQLStatement();
                Connection.BeginTrans("CoICItem.SaveCustomProperties", ref oOldTrans);

                if (Core.GetRegValueEZBool(Core.REG_SUBKEY_ENUM.SH_ENUM, "EnableCustomProperties") && _bCreateTGPropertiesCalled)
                {
                    if (this.TGProperties != null)
                    {
                        this.TGProperties.Parent = this;
                        this.TGProperties.Save();
                    }
                    else
                    {
                        _oTG = new CoTG();
                        _oTG.UpdateTrackingConfigLink(Basic.IDNull, lItemID, 14);
                        _oTG = null;
                    }
                }
                Connection.CommitTrans("CoICItem.SaveCustomProperties", ref oOldTrans);
                return _lngItemID;

            }
            finally
            {
                if (oOldTrans)
                {
                    Connection.RollbackTrans("CoICItem.SaveCustomProperties", oOldTrans);
                }
            }

        }

        //*************************************Public Functions**********************************************

        public CoICItem Clone()
        {
            // The clone keeps the source's ItemID, so saving it updates the same ICItems row. Its
            // child lists start unloaded.
            CoICItem oItem = new CoICItem();
            oItem.Assign(this);
            return oItem;
        }

        /// <summary>
        /// Finds the item by exact item number through a parameter and returns the first row's ID.
        /// It returns IDNull when nothing matches, and the result set is closed in every case.
        /// </summary>
        public static int GetIDForNumber(string sItem)
        {
            Results ResultsSet = null;
            try
            {
                var sqlStr = new DG.DB.SQLString();
                sqlStr.Append(" SELECT ItemID " +
                              " FROM ICItems " +
                              " WHERE Item = [@Item]");
                sqlStr.addString("@Item", sItem);

                if (Connection.ExecuteSQLStringWithRs(sqlStr, out ResultsSet))
                {
                    return ResultsSet.FieldValueID("ItemID");
                }
                else
                {
                    return DG.DB.Utils.Basic.IDNull;
                }
            }
            finally
            {
                Connection.CloseResults(ResultsSet);
            }
        }

        /// <summary>
        /// bNoResults adds a false WHERE condition and returns the column layout with
        /// no rows. The inner joins require a unit, category, out-cost group and tax flag on every
        /// item.
        /// </summary>
        public static string GetQuery(bool bNoResults)
        {
            System.Text.StringBuilder strSQL = new System.Text.StringBuilder();
            strSQL.Append("SELECT i.Item, i.Description, UPC = i.BarCode, i.Serialized, StockingUnit=u.TextID, cat.Category, InventoryCode, InitialCost = i.Cost, ExpenseCode, SalesCode, ");
            strSQL.Append("ServiceCode, EquipmentCode, TaxFlag = tx.TaxFlag, EnableDefaultPrice = i.EnableDefaultPrice, DefaultPrice = i.DefaultPrice, mo.Model, ocg.OutCostGroup, tc.TrackingConfigName, i.ServiceableAsItem, bdc.BaseDistributionCode [ContractBaseDistributionCode], i.Active ");
            strSQL.Append("FROM ICItems i ");
            strSQL.Append("     INNER JOIN ICCategories cat ON cat.CategoryID = i.CategoryID");
            strSQL.Append("     INNER JOIN ICUnits u ON u.ID = i.UMID");
            strSQL.Append("     INNER JOIN ICOutCostGroups ocg ON ocg.OutCostGroupID = i.OutCostGroupID ");
            strSQL.Append("     INNER JOIN SHTaxFlags tx ON tx.TaxFlagID = i.TaxFlagID ");
            strSQL.Append("     LEFT JOIN ICInventoryCodes ic ON ic.InventoryCodeID = i.InventoryCodeID");
            strSQL.Append("     LEFT JOIN ICExpenseCodes ec ON ec.ExpenseCodeID = i.ExpenseCodeID");
            strSQL.Append("     LEFT JOIN ICSalesCodes slc ON slc.SalesCodeID = i.SalesCodeID");
            strSQL.Append("     LEFT JOIN ICServiceCodes svc ON svc.ServiceCodeID = i.ServiceCodeID");
            strSQL.Append("     LEFT JOIN ICEquipmentCodes eqc ON eqc.EquipmentCodeID = i.EquipmentCodeID");
            strSQL.Append("     LEFT JOIN ICModels mo ON mo.ModelID = i.ModelID ");
            // Tracking group 1 is the same group Load and Save use for the item's tracking config
            // link.
            strSQL.Append("     LEFT JOIN ShTrackingConfigLinks tcl on i.ItemID = tcl.LinkID AND ShTrackingGroupID = 1 ");
            strSQL.Append("     LEFT JOIN ShTrackingConfigs tc ON tcl.ShTrackingConfigID = tc.ShTrackingConfigID ");
            strSQL.Append("     LEFT JOIN SCContractBaseDistCodes bdc ON i.BaseDistributionCodeID = bdc.BaseDistributionCodeID ");
            if (bNoResults)
            {
                strSQL.Append(" WHERE i.ItemID = -1 ");
            }
            strSQL.Append(" ORDER BY i.Item  ");
            return strSQL.ToString();
        }

        /// <summary>
        /// Looks up the inventory GL account and department for item iIID through its inventory
        /// code. A null department becomes 0. It returns false, leaving both ref values unchanged,
        /// when the item or code is not found.
        /// </summary>
        public static bool InventoryIDAndDepIDGet(int iIID, ref int iInvGLID, ref int iDeptID)
        {

            Results oResults;

            DG.DB.SQLString oSQLString = new DG.DB.SQLString();
            oSQLString.Append(" SELECT InventoryGLID, InventoryDeptID");
            oSQLString.Append(" FROM ICItems i, ICInventoryCodes ic");
            oSQLString.Append(" WHERE i.ItemID = [@IID]");
            oSQLString.Append(" AND i.InventoryCodeID = ic.InventoryCodeID");
            oSQLString.addInt("@IID", iIID);
            if (Connection.ExecuteSQLStringWithRs(oSQLString, out oResults))
            {
                iInvGLID = oResults.FieldValueInt("InventoryGLID");

                if (oResults.FieldValueIsNull("InventoryDeptID"))
                {
                    iDeptID = 0;
                }
                else
                {
                    iDeptID = oResults.FieldValueInt("InventoryDeptID");
                }

                return true;
            }
            return false;

        }

        /// <summary>
        /// Lists stock rows with a positive quantity, valued at the item's AvgCost. With
        /// bNoResults, the extra condition is added to the ICBins join, so the inner join matches
        /// nothing and only the column layout comes back.
        /// </summary>
        public static string GetOBInventoryQuery(bool bNoResults)
        {
            System.Text.StringBuilder strSQL = new System.Text.StringBuilder();
            strSQL.Append("SELECT i.Item, SerialNumber = inv.SerialNumber, inv.Quantity, UnitCost =  i.AvgCost, w.Warehouse, b.Bin ");
            strSQL.Append("FROM ICInventory inv ");
            strSQL.Append("     INNER JOIN ICItems i ON i.ItemID = inv.ItemID AND inv.Quantity > 0 ");
            strSQL.Append("     INNER JOIN ICWarehouses w ON w.WarehouseID = inv.WarehouseID");
            strSQL.Append("     INNER JOIN ICBins b ON b.BinID = inv.BinID");
            if (bNoResults)
            {
                strSQL.Append(" AND i.ItemID = -1 ");
            }
            strSQL.Append(" ORDER BY i.Item, w.Warehouse, b.Bin ");
            return strSQL.ToString();
        }
        /// <summary>
        /// Uses the server's current date and no location.
        /// </summary>
        public CoSCEquipItemContracts get_Contracts()
        {
            return get_Contracts(Basic.DateNull, Basic.IDNull);
        }
        /// <summary>
        /// A DateNull date is replaced with the server date. The date is truncated to the day, so
        /// two times on the same day share the cached list, and a new day or location rebuilds it.
        /// </summary>
        public CoSCEquipItemContracts get_Contracts(DateTime dDate, int iLocationID)
        {
            if (Basic.IsDateNull(dDate))
            {
                dDate = DG.DB.Utils.General.GetServerDate();
            }
            dDate = DateUtils.DateTruncate(dDate, DateUtils.DatePart.eDatePart_Day);

            if (this._dtEquipItemContractDate != dDate)
            {
                this._dtEquipItemContractDate = dDate;
                this._oContracts = null;
            }

            if (this._iEquipItemContractLocationID != iLocationID)
            {
                this._iEquipItemContractLocationID = iLocationID;
                this._oContracts = null;
            }

            if (this._oContracts == null)
            {
                this._oContracts = new CoSCEquipItemContracts();
                _oContracts.InitData(Basic.IDNull, ItemID, dDate, Basic.IDNull, iLocationID);
            }

            return this._oContracts;


        }

    }
}
