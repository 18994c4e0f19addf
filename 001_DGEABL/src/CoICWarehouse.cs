/*
 * Holds one warehouse row from ICWarehouses in memory and writes it back to the database. Load
 * fills the fields from a result set, or resets them to defaults when given none, and copies
 * several values into snapshot fields so that Save can tell what changed. Load_BinDefaultMode
 * refreshes only the warehouse code and the default bin IDs. Save inserts or updates the row
 * inside one transaction and then uses the snapshots to decide on follow-up costing, cost pool,
 * bin protection and bin inactivation updates before saving custom properties. The custom
 * properties object is built lazily by TGProperties or rebuilt by the TrackingConfigID setter, and
 * a flag set there decides whether Save touches it at all. Static helpers find a warehouse ID by
 * its code and find or create a warehouse's assembled bin.
 */
using System;
using DG;
using DG.DB;
using DG.DB.Utils;
using DG.Utils;
using System.Runtime.InteropServices;
using DG.Environment;

namespace DG.EA.BL
{
    /// <summary>
    /// The ProgId attribute gives the class a COM programmatic identifier, so COM clients can
    /// create it as well as .NET callers. Implementing ITGParent lets a custom properties object
    /// point back to this warehouse through its Parent property.
    /// </summary>
    [ProgId("CoICWarehouse_NET.CoICWarehouse")]
    public class CoICWarehouse : ITGParent
    {
        /// <summary>
        /// Used as the resource section for the duplicate assembled bin message and as the caller
        /// name passed to the balance sheet group lookup in GetAssembledBin.
        /// </summary>
        const string ME_NAME = "CoICWarehouse";
        #region Private Variable Declarations
        /// <summary>
        /// Basic.IDNull marks a warehouse that has never been saved. Save inserts while this holds
        /// Basic.IDNull and updates otherwise. It only changes through Load or a successful Save.
        /// </summary>
        private int _lngWarehouseID = Basic.IDNull;
        private string _strWarehouse = string.Empty;
        /// <summary>
        /// Snapshot of the warehouse code taken by Load. Save compares it with the current code to
        /// decide whether the cost pool name must follow a rename.
        /// </summary>
        private string _strWarehouseOrig = string.Empty;
        private string _strDescription = string.Empty;
        private string _strNameExternal = string.Empty;
        private string _strAddress = string.Empty;
        private string _strCity = string.Empty;
        private string _strState = string.Empty;
        private string _strZip = string.Empty;
        private string _strCountry = string.Empty;
        private int _lngBranchID = Basic.IDNull;
        /// <summary>
        /// Save does not write this value to the row. After writing, Save replaces it with the
        /// group looked up from the branch and compares the result with the snapshot on the next
        /// line.
        /// </summary>
        private int _iBalanceSheetGroupID = Basic.IDNull;
        private int _iBalanceSheetGroupIDOrig = Basic.IDNull;
        private int _lWarehouseTypeID = Basic.IDNull;
        /// <summary>
        /// All default bin links start as Basic.IDNull and are written by Save with addZNInt, the
        /// same call used for the other optional links such as CustomerID and ParentWarehouseID.
        /// </summary>
        private int _lDefaultStandardBinID = Basic.IDNull;
        private int _lDefaultDefectiveBinID = Basic.IDNull;
        private int _lDefaultUnavailableBinID = Basic.IDNull;
        private int _lParentWarehouseID = Basic.IDNull;
        private int _lDropShipBinID = Basic.IDNull;
        private int _lSpecialOrderBinID = Basic.IDNull;
        private int _lDefaultFulFillmentBinID = Basic.IDNull;
        private int _lDefaultReceivingBinID = Basic.IDNull;
        private int _lDefaultIncreaseBinID = Basic.IDNull;
        private int _lDefaultDecreaseBinID = Basic.IDNull;
        private int _lDefaultTransferBinID = Basic.IDNull;
        private int _lDefaultPreAssemblyBinID = Basic.IDNull;
        private int _lDefaultPostAssemblyBinID = Basic.IDNull;
        private int _lDefaultSOShippedBinID = Basic.IDNull;
        /// <summary>
        /// Snapshot taken by Load. A difference from _lDefaultSOShippedBinID makes Save protect the
        /// new bin and return previously protected bins to standard storage.
        /// </summary>
        private int _lDefaultSOShippedBinIDOrig = Basic.IDNull;
        private int _lDefaultAssembledBinID = Basic.IDNull;
        private int _lDefaultSOShippedAssembledBinID = Basic.IDNull;
        /// <summary>
        /// Snapshot of the assembled SO shipped bin, used by Save in the same way as
        /// _lDefaultSOShippedBinIDOrig.
        /// </summary>
        private int _lDefaultSOShippedAssembledBinIDOrig = Basic.IDNull;
        /// <summary>
        /// Both cost pool IDs are read by Load in full mode. Save writes the fixed value 1 for both
        /// columns on insert without changing these fields. _lCostPoolID selects the pool that is
        /// renamed when the warehouse code changes.
        /// </summary>
        private int _lCostPoolID = Basic.IDNull;
        private int _lDefectiveCostPoolID = Basic.IDNull;
        private int _lCostingTypeID = Basic.IDNull;
        private int _lCustomerID = Basic.IDNull;
        private int _lAgentID = Basic.IDNull;
        private string _sEmail = string.Empty;
        /// <summary>
        /// Copied from the properties object the first time the TGProperties getter creates one.
        /// The TrackingConfigID setter compares incoming values against it to choose how to
        /// rebuild.
        /// </summary>
        private int _lDefaultConfigID = Basic.IDNull;
        /// <summary>
        /// Read from ShTrackingConfigID by Load. The TGProperties getter passes it, via
        /// TrackingConfigID, as the config for the first creation.
        /// </summary>
        private int _lShTrackingConfigID = Basic.IDNull;
        #endregion
        /// <summary>
        /// Stays Basic.IDNull until the TGProperties getter has created a properties object. It
        /// then holds that object's TrackingConfigID.
        /// </summary>
        public int DefaultConfig
        {
            get
            {
                return _lDefaultConfigID;
            }
        }
        /// <summary>
        /// ID, LinkID and WarehouseID all return the same field. A caller sees Basic.IDNull until a
        /// row has been loaded or inserted.
        /// </summary>
        public int ID
        {
            get
            {
                return _lngWarehouseID;
            }
        }
        /// <summary>
        /// Implemenation of ITGParent Interface: Returns the Warehouse ID
        /// </summary>
        public int LinkID
        {
            get
            {
                return _lngWarehouseID;
            }
        }
        /// <summary>
        /// Implemenation of ITGParent Interface: Returns the Warehouse text ID
        /// </summary>
        public string TextID
        {
            get
            {
                return _strWarehouse;
            }
        }
        public int WarehouseID
        {
            get
            {
                return _lngWarehouseID;
            }
        }
        /// <summary>
        /// Changing this on a warehouse that tracks costs separately makes Save rename that
        /// warehouse's cost pool to match the new code.
        /// </summary>
        public string Warehouse
        {
            set
            {
                _strWarehouse = value;
            }
            get
            {
                return _strWarehouse;
            }
        }
        public string Description
        {
            set
            {
                _strDescription = value;
            }
            get
            {
                return _strDescription;
            }
        }
        public string NameExternal
        {
            set
            {
                _strNameExternal = value;
            }
            get
            {
                return _strNameExternal;
            }
        }
        public string Address
        {
            set
            {
                _strAddress = value;
            }
            get
            {
                return _strAddress;
            }
        }
        public string City
        {
            set
            {
                _strCity = value;
            }
            get
            {
                return _strCity;
            }
        }
        public string State
        {
            set
            {
                _strState = value;
            }
            get
            {
                return _strState;
            }
        }
        public string Zip
        {
            set
            {
                _strZip = value;
            }
            get
            {
                return _strZip;
            }
        }
        public string Country
        {
            set
            {
                _strCountry = value;
            }
            get
            {
                return _strCountry;
            }
        }
        private bool _blnActive;
        /// <summary>
        /// Snapshot taken by Load. Save inactivates bins only when Active has gone from this value
        /// to false.
        /// </summary>
        private bool _blnActiveOrig;
        public bool Active
        {
            set
            {
                _blnActive = value;
            }
            get
            {
                return _blnActive;
            }
        }
        /// <summary>
        /// Read-only view of the Active value as last loaded. Save does not refresh it.
        /// </summary>
        public bool ActiveOrig
        {
            get
            {
                return _blnActiveOrig;
            }
        }
        private bool _blnInactivateBinsOnSave;
        /// <summary>
        /// Not loaded or saved. It only gates the bin inactivation step in Save. Example: loaded
        /// Active true, caller sets Active false and this true, so Save sets every active ICBins
        /// row of the warehouse to inactive. With this false, the bins keep their state.
        /// </summary>
        public bool InactivateBinsOnSave
        {
            get
            {
                return _blnInactivateBinsOnSave;
            }
            set
            {
                _blnInactivateBinsOnSave = value;
            }
        }
        public int BranchID
        {
            get
            {
                return (_lngBranchID);
            }
            set
            {
                _lngBranchID = value;
            }
        }
        /// <summary>
        /// A value set here is not written to the row. Save writes the fixed value 1 for the column
        /// on insert only, then overwrites this field with the group looked up from BranchID.
        /// </summary>
        public int BalanceSheetGroupID
        {
            get
            {
                return (_iBalanceSheetGroupID);
            }
            set
            {
                _iBalanceSheetGroupID = value;
            }
        }
        private bool _bShowInAllBranches;
        public bool ShowInAllBranches
        {
            get
            {
                return (_bShowInAllBranches);
            }
            set
            {
                _bShowInAllBranches = value;
            }
        }
        public int WarehouseTypeID
        {
            set
            {
                _lWarehouseTypeID = value;
            }
            get
            {
                return _lWarehouseTypeID;
            }
        }
        public int DefaultStandardBinID
        {
            set
            {
                _lDefaultStandardBinID = value;
            }
            get
            {
                return _lDefaultStandardBinID;
            }
        }
        public int DefaultDefectiveBinID
        {
            set
            {
                _lDefaultDefectiveBinID = value;
            }
            get
            {
                return _lDefaultDefectiveBinID;
            }
        }
        public int DefaultUnavailableBinID
        {
            set
            {
                _lDefaultUnavailableBinID = value;
            }
            get
            {
                return _lDefaultUnavailableBinID;
            }
        }
        public int ParentWarehouseID
        {
            set
            {
                _lParentWarehouseID = value;
            }
            get
            {
                return _lParentWarehouseID;
            }
        }
        public int DropShipBinID
        {
            set
            {
                _lDropShipBinID = value;
            }
            get
            {
                return _lDropShipBinID;
            }
        }
        public int SpecialOrderBinID
        {
            set
            {
                _lSpecialOrderBinID = value;
            }
            get
            {
                return _lSpecialOrderBinID;
            }
        }
        private bool _bUseParentForReceiving;
        public bool UseParentForReceiving
        {
            set
            {
                _bUseParentForReceiving = value;
            }
            get
            {
                return _bUseParentForReceiving;
            }
        }
        public int DefaultFulFillmentBinID
        {
            set
            {
                _lDefaultFulFillmentBinID = value;
            }
            get
            {
                return _lDefaultFulFillmentBinID;
            }
        }
        public int DefaultReceivingBinID
        {
            set
            {
                _lDefaultReceivingBinID = value;
            }
            get
            {
                return _lDefaultReceivingBinID;
            }
        }
        public int DefaultIncreaseBinID
        {
            set
            {
                _lDefaultIncreaseBinID = value;
            }
            get
            {
                return _lDefaultIncreaseBinID;
            }
        }
        public int DefaultDecreaseBinID
        {
            set
            {
                _lDefaultDecreaseBinID = value;
            }
            get
            {
                return _lDefaultDecreaseBinID;
            }
        }
        public int DefaultTransferBinID
        {
            set
            {
                _lDefaultTransferBinID = value;
            }
            get
            {
                return _lDefaultTransferBinID;
            }
        }
        public int DefaultPreAssemblyBinID
        {
            set
            {
                _lDefaultPreAssemblyBinID = value;
            }
            get
            {
                return _lDefaultPreAssemblyBinID;
            }
        }
        public int DefaultPostAssemblyBinID
        {
            set
            {
                _lDefaultPostAssemblyBinID = value;
            }
            get
            {
                return _lDefaultPostAssemblyBinID;
            }
        }
        /// <summary>
        /// Choosing a different bin here makes Save set that bin's protection flag to
        /// protected-not-usable. Bins protected by an earlier choice then go back to standard
        /// storage.
        /// </summary>
        public int DefaultSOShippedBinID
        {
            set
            {
                _lDefaultSOShippedBinID = value;
            }
            get
            {
                return _lDefaultSOShippedBinID;
            }
        }
        public int DefaultAssembledBinID
        {
            set
            {
                _lDefaultAssembledBinID = value;
            }
            get
            {
                return _lDefaultAssembledBinID;
            }
        }
        /// <summary>
        /// Handled by Save exactly like DefaultSOShippedBinID. Both IDs are excluded together when
        /// previously protected bins are released.
        /// </summary>
        public int DefaultSOShippedAssembledBinID
        {
            set
            {
                _lDefaultSOShippedAssembledBinID = value;
            }
            get
            {
                return _lDefaultSOShippedAssembledBinID;
            }
        }
        private bool _bSyncAddress;
        public bool SyncAddress
        {
            get
            {
                return (_bSyncAddress);
            }
            set
            {
                _bSyncAddress = value;
            }
        }
        private int _lSyncAddressSource;
        /// <summary>
        /// Load(null) sets this to the address source value of CoARMaster.ERMFieldSource. Load in
        /// full mode reads it from the row, and Save writes it back unchanged.
        /// </summary>
        public int SyncAddressSource
        {
            get
            {
                return (_lSyncAddressSource);
            }
            set
            {
                _lSyncAddressSource = value;
            }
        }
        public int CustomerID
        {
            get
            {
                return (_lCustomerID);
            }
            set
            {
                _lCustomerID = value;
            }
        }
        public int AgentID
        {
            get
            {
                return (_lAgentID);
            }
            set
            {
                _lAgentID = value;
            }
        }
        public string Email
        {
            get
            {
                return (_sEmail);
            }
            set
            {
                _sEmail = value;
            }
        }
        /// <summary>
        /// Stored in the WarehouseCostingTypeID column. Load(null) defaults it to the average cost
        /// type.
        /// </summary>
        public int CostingTypeID
        {
            set
            {
                _lCostingTypeID = value;
            }
            get
            {
                return _lCostingTypeID;
            }
        }
        private bool _bTrackCostsSeparately;
        /// <summary>
        /// Snapshot used by Save. A change in any of the three cost flags, or in the balance sheet
        /// group, makes Save run the warehouse costing procedure.
        /// </summary>
        private bool _bTrackCostsSeparatelyOrig;
        public bool TrackCostsSeparatelyOrig
        {
            get
            {
                return _bTrackCostsSeparatelyOrig;
            }
        }
        /// <summary>
        /// When true, a change of warehouse code also renames the warehouse's cost pool during
        /// Save.
        /// </summary>
        public bool TrackCostsSeparately
        {
            get
            {
                return _bTrackCostsSeparately;
            }
            set
            {
                _bTrackCostsSeparately = value;
            }
        }
        private bool _bExcludeFromAvgCost;
        /// <summary>
        /// Snapshot of ExcludeFromAvgCost, compared in Save like the other cost flag snapshots.
        /// </summary>
        private bool _bExcludeFromAvgCostOrig;
        public bool ExcludeFromAvgCostOrig
        {
            get
            {
                return _bExcludeFromAvgCostOrig;
            }
        }
        public bool ExcludeFromAvgCost
        {
            get
            {
                return _bExcludeFromAvgCost;
            }
            set
            {
                _bExcludeFromAvgCost = value;
            }
        }
        private bool _bExcludeFromOnHandQty;
        /// <summary>
        /// Snapshot of ExcludeFromOnHandQty, compared in Save like the other cost flag snapshots.
        /// </summary>
        private bool _bExcludeFromOnHandQtyOrig;
        public bool ExcludeFromOnHandQtyOrig
        {
            get
            {
                return _bExcludeFromOnHandQtyOrig;
            }
        }
        public bool ExcludeFromOnHandQty
        {
            get
            {
                return _bExcludeFromOnHandQty;
            }
            set
            {
                _bExcludeFromOnHandQty = value;
            }
        }
        /// <summary>
        /// Custom properties object for this warehouse. It is created by the TGProperties getter or
        /// replaced by the TrackingConfigID setter, and dropped by ClearTGProperties.
        /// </summary>
        private CoShTGEntryTypes _oTGProperties;
        public CoShTGEntryTypes TGProperties
        {
            // Builds the properties object lazily from TrackingValueGroupID, TrackingConfigID and
            // the current warehouse ID. Once _bCreateTGPropertiesCalled is true, the getter
            // returns whatever _oTGProperties holds, including null after ClearTGProperties or
            // after TrackingConfigID was set to Basic.IDNull.
            get
            {
                CoTG oTG = null;
                if ((_oTGProperties == null) && !_bCreateTGPropertiesCalled)
                {
                    oTG = new CoTG();
                    _oTGProperties = oTG.CreateEntryType((int)CoTG.eTGOwnerType.tgotWarehouse, Consts.DialogOpenMode.Edit, 509, TrackingValueGroupID, TrackingConfigID, (int)DG.Environment.Common.EATables.EATableICWarehouse, _lngWarehouseID);
                    // When CreateEntryType returns null the flag stays false, so the next read of
                    // TGProperties tries again.
                    if (_oTGProperties != null)
                    {
                        _oTGProperties.Parent = this;
                        _bCreateTGPropertiesCalled = true;
                        // The config chosen by CreateEntryType becomes the default that the
                        // TrackingConfigID setter compares against.
                        _lDefaultConfigID = _oTGProperties.TrackingConfigID;
                    }
                    oTG = null;
                }
                return (_oTGProperties);
            }
        }
        /// <summary>
        /// Set when a properties object has been created by the getter or the setter. Save uses it
        /// to decide whether to save or unlink custom properties. Nothing here resets it to false.
        /// </summary>
        private bool _bCreateTGPropertiesCalled;
        /// <summary>
        /// The getter returns the ID read by Load. The setter works on the properties object only
        /// and does not write the backing field.
        /// </summary>
        public int TrackingConfigID
        {
            get
            {
                return (_lShTrackingConfigID);
            }
            set
            {
                // Basic.IDNull drops the properties object without clearing it and leaves
                // _bCreateTGPropertiesCalled as it was. If the flag is already true, Save then
                // takes the unlink path.
                if (value == Basic.IDNull)
                {
                    _oTGProperties = null;
                    return;
                }
                CoTG oTG = null;
                // Setting the default config rebuilds only when needed. Example: default 7,
                // current object on config 9, set 7 gives a new object on 7. If the current object
                // is already on 7, it is kept. If no object exists, one is created on 7.
                if (value == _lDefaultConfigID)
                {
                    if (_oTGProperties != null)
                    {
                        if (_oTGProperties.TrackingConfigID != _lDefaultConfigID)
                        {
                            oTG = new CoTG();
                            _oTGProperties = oTG.CreateEntryType((int)CoTG.eTGOwnerType.tgotWarehouse, Consts.DialogOpenMode.Edit, 509, TrackingValueGroupID, value, (int)DG.Environment.Common.EATables.EATableICWarehouse, _lngWarehouseID);
                            if (_oTGProperties != null)
                            {
                                _oTGProperties.Parent = this;
                            }
                        }
                    }
                    else
                    {
                        oTG = new CoTG();
                        _oTGProperties = oTG.CreateEntryType((int)CoTG.eTGOwnerType.tgotWarehouse, Consts.DialogOpenMode.Edit, 509, TrackingValueGroupID, value, (int)DG.Environment.Common.EATables.EATableICWarehouse, _lngWarehouseID);
                        if (_oTGProperties != null)
                        {
                            _oTGProperties.Parent = this;
                        }
                    }
                }
                else
                {
                    // Any other config gets a fresh object built with -1 in place of
                    // TrackingValueGroupID. Example: default 7, set 9 gives a new object for
                    // config 9 whatever object existed before.
                    oTG = new CoTG();
                    _oTGProperties = oTG.CreateEntryType((int)CoTG.eTGOwnerType.tgotWarehouse, Consts.DialogOpenMode.Edit, 509, -1, value, (int)DG.Environment.Common.EATables.EATableICWarehouse, _lngWarehouseID);
                }
                // A successful build by the setter also enables saving of custom properties in
                // Save.
                if (_oTGProperties != null)
                {
                    _bCreateTGPropertiesCalled = true;
                }
            }
        }
        /// <summary>
        /// Passed to CreateEntryType by the getter and by the default-config branch of the
        /// TrackingConfigID setter, so it must be set before those run to take effect.
        /// </summary>
        public int TrackingValueGroupID { get; set; } = Basic.IDNull;
        /// <summary>
        /// Only clears the custom properties. The warehouse fields keep their values.
        /// </summary>
        public void Clear()
        {
            ClearTGProperties();
        }
        /// <summary>
        /// Clears and releases the properties object. Because _bCreateTGPropertiesCalled stays
        /// true, a later TGProperties read returns null and does not rebuild.
        /// </summary>
        public void ClearTGProperties()
        {
            if (_oTGProperties != null)
            {
                _oTGProperties.Clear();
                _oTGProperties = null;
            }
        }
        /// <summary>
        /// The finalizer clears a properties object still held when the warehouse is collected. The
        /// reference itself is left in place.
        /// </summary>
        ~CoICWarehouse()
        {
            if (_oTGProperties != null)
            {
                _oTGProperties.Clear();
            }
        }
        /// <summary>
        /// With bBinDefaultMode false, every mapped column is read. With true, only the warehouse
        /// code and the default bin IDs are read, matching the columns selected by
        /// Load_BinDefaultMode. In both modes the code and SO shipped bin snapshots are refreshed.
        /// </summary>
        public void Load(DG.DB.Results rs, bool bBinDefaultMode)
        {
            // A null result resets the object to a new-warehouse state. Active is true, cost flags
            // are false with matching snapshots, and costing is average cost. _lShTrackingConfigID
            // and the custom properties are left as they were.
            if (rs == null)
            {
                _lngWarehouseID = Basic.IDNull;
                _strWarehouse = string.Empty;
                _strWarehouseOrig = string.Empty;
                _strDescription = string.Empty;
                _strNameExternal = string.Empty;
                _strAddress = string.Empty;
                _strCity = string.Empty;
                _strState = string.Empty;
                _strZip = string.Empty;
                _strCountry = string.Empty;
                _blnActive = true;
                _blnActiveOrig = true;
                _lngBranchID = Basic.IDNull;
                _iBalanceSheetGroupID = Basic.IDNull;
                _iBalanceSheetGroupIDOrig = Basic.IDNull;
                _bShowInAllBranches = false;
                _lWarehouseTypeID = Basic.IDNull;
                _lDefaultStandardBinID = Basic.IDNull;
                _lDefaultDefectiveBinID = Basic.IDNull;
                _lDefaultUnavailableBinID = Basic.IDNull;
                _lParentWarehouseID = Basic.IDNull;
                _lDropShipBinID = Basic.IDNull;
                _lSpecialOrderBinID = Basic.IDNull;
                _bUseParentForReceiving = false;
                _lDefaultFulFillmentBinID = Basic.IDNull;
                _lDefaultReceivingBinID = Basic.IDNull;
                _lDefaultIncreaseBinID = Basic.IDNull;
                _lDefaultDecreaseBinID = Basic.IDNull;
                _lDefaultTransferBinID = Basic.IDNull;
                _lDefaultPreAssemblyBinID = Basic.IDNull;
                _lDefaultPostAssemblyBinID = Basic.IDNull;
                _lDefaultSOShippedBinID = Basic.IDNull;
                _lDefaultSOShippedBinIDOrig = Basic.IDNull;
                _lDefaultAssembledBinID = Basic.IDNull;
                _lDefaultSOShippedAssembledBinID = Basic.IDNull;
                _lDefaultSOShippedAssembledBinIDOrig = Basic.IDNull;
                _bSyncAddress = false;
                _lSyncAddressSource = (int)CoARMaster.ERMFieldSource.rmfsvahmsAddress;
                _lCustomerID = Basic.IDNull;
                _lAgentID = Basic.IDNull;
                _sEmail = string.Empty;
                _bTrackCostsSeparately = false;
                _bTrackCostsSeparatelyOrig = _bTrackCostsSeparately;
                _bExcludeFromAvgCost = false;
                _bExcludeFromAvgCostOrig = _bExcludeFromAvgCost;
                _bExcludeFromOnHandQty = false;
                _bExcludeFromOnHandQtyOrig = _bExcludeFromOnHandQty;
                _lCostingTypeID = (int)CoIC.eCostingTypes.ctAverageCost;
                _lCostPoolID = Basic.IDNull;
                _lDefectiveCostPoolID = Basic.IDNull;
                return;
            }
            // Full mode also refreshes the Active, balance sheet group and cost flag snapshots.
            // Bin default mode leaves them and the other non-bin fields untouched.
            if (bBinDefaultMode == false)
            {
                _lngWarehouseID = rs.FieldValueInt("WarehouseID");
                _strDescription = rs.NZFieldValueString("Description");
                _strNameExternal = rs.FieldValueString("NameExternal");
                _strAddress = rs.NZFieldValueString("Address");
                _strCity = rs.NZFieldValueString("City");
                _strState = rs.NZFieldValueString("State");
                _strZip = rs.NZFieldValueString("Zip");
                _strCountry = rs.NZFieldValueString("Country");
                _blnActive = rs.FieldValueBool("Active");
                _blnActiveOrig = _blnActive;
                _lngBranchID = rs.NZFieldValueInt("BranchID");
                _iBalanceSheetGroupID = rs.FieldValueInt("BalanceSheetGroupID");
                _iBalanceSheetGroupIDOrig = _iBalanceSheetGroupID;
                _bShowInAllBranches = rs.FieldValueBool("ShowInAllBranches");
                _lWarehouseTypeID = rs.FieldValueInt("WarehouseTypeID");
                _bUseParentForReceiving = rs.FieldValueBool("UseParentForReceiving");
                _lParentWarehouseID = rs.NZFieldValueInt("ParentWarehouseID");
                _bSyncAddress = rs.FieldValueBool("SyncAddress");
                _lSyncAddressSource = rs.FieldValueInt("SyncAddressSource");
                _lCustomerID = rs.NZFieldValueInt("CustomerID");
                _lAgentID = rs.NZFieldValueInt("AgentID");
                _sEmail = rs.FieldValueString("Email");
                _bTrackCostsSeparately = rs.FieldValueBool("TrackCostsSeparately");
                _bTrackCostsSeparatelyOrig = _bTrackCostsSeparately;
                _bExcludeFromAvgCost = rs.FieldValueBool("ExcludeFromAvgCost");
                _bExcludeFromAvgCostOrig = _bExcludeFromAvgCost;
                _bExcludeFromOnHandQty = rs.FieldValueBool("ExcludeFromOnHandQty");
                _bExcludeFromOnHandQtyOrig = _bExcludeFromOnHandQty;
                _lCostingTypeID = rs.FieldValueInt("WarehouseCostingTypeID");
                _lCostPoolID = rs.FieldValueInt("CostPoolID");
                _lDefectiveCostPoolID = rs.FieldValueInt("DefectiveCostPoolID");
                _lShTrackingConfigID = rs.NZFieldValueInt("ShTrackingConfigID");
            }
            // The warehouse code and default bin IDs are read in both modes. _strWarehouseOrig is
            // refreshed here, so a rename pending before a bin default reload is no longer seen by
            // Save.
            _strWarehouse = rs.NZFieldValueString("Warehouse");
            _strWarehouseOrig = _strWarehouse;
            _lDefaultStandardBinID = rs.NZFieldValueInt("DefaultStandardBinID");
            _lDefaultDefectiveBinID = rs.NZFieldValueInt("DefaultDefectiveBinID");
            _lDefaultUnavailableBinID = rs.NZFieldValueInt("DefaultUnavailableBinID");
            _lDropShipBinID = rs.NZFieldValueInt("DropShipBinID");
            _lSpecialOrderBinID = rs.NZFieldValueInt("SpecialOrderBinID");
            _lDefaultFulFillmentBinID = rs.NZFieldValueInt("DefaultFulFillmentBinID");
            _lDefaultReceivingBinID = rs.NZFieldValueInt("DefaultReceivingBinID");
            _lDefaultIncreaseBinID = rs.NZFieldValueInt("DefaultIncreaseBinID");
            _lDefaultDecreaseBinID = rs.NZFieldValueInt("DefaultDecreaseBinID");
            _lDefaultTransferBinID = rs.NZFieldValueInt("DefaultTransferBinID");
            _lDefaultPreAssemblyBinID = rs.NZFieldValueInt("DefaultPreAssemblyBinID");
            _lDefaultPostAssemblyBinID = rs.NZFieldValueInt("DefaultPostAssemblyBinID");
            _lDefaultSOShippedBinID = rs.NZFieldValueInt("DefaultSOShippedBinID");
            _lDefaultSOShippedBinIDOrig = _lDefaultSOShippedBinID;
            _lDefaultAssembledBinID = rs.NZFieldValueInt("DefaultAssembledBinID");
            _lDefaultSOShippedAssembledBinID = rs.NZFieldValueInt("DefaultSOShippedAssembledBinID");
            _lDefaultSOShippedAssembledBinIDOrig = _lDefaultSOShippedAssembledBinID;
        }
        /// <summary>
        /// Full load. Every column read by the full branch must be present in rs.
        /// </summary>
        public void Load(DG.DB.Results rs)
        {
            Load(rs, false);
        }
        /// <summary>
        /// Reloads only the code and default bin IDs of the given warehouse, leaving other fields
        /// as they are. When GetResults reports no row, nothing is loaded. CloseResults runs in
        /// both cases.
        /// </summary>
        public void Load_BinDefaultMode(int lWarehouseID)
        {
            Results oRs = null;
            string sSQL = string.Empty;
            sSQL = "SELECT Warehouse, DefaultStandardBinID, DefaultDefectiveBinID, DefaultUnavailableBinID, DropShipBinID, SpecialOrderBinID,";
            sSQL = sSQL + " DefaultFulFillmentBinID, DefaultReceivingBinID, DefaultIncreaseBinID, DefaultDecreaseBinID, ";
            sSQL = sSQL + " DefaultTransferBinID, DefaultPreAssemblyBinID, DefaultPostAssemblyBinID, DefaultSOShippedBinID, DefaultAssembledBinID, DefaultSOShippedAssembledBinID ";
            // The ID is an int, so the concatenated text can only be digits and a sign.
            sSQL = sSQL + " FROM ICWarehouses WHERE WarehouseID = " + lWarehouseID.ToString();
            if (Connection.GetResults(sSQL, out oRs))
            {
                Load(oRs, true);
            }
            Connection.CloseResults(oRs);
        }
        /// <summary>
        /// Writes the warehouse and its follow-up updates in one transaction. Rights are checked
        /// first: insert rights when the ID is Basic.IDNull, update rights otherwise. The ID is
        /// assigned as soon as the insert runs, so the later statements use it, and it is restored
        /// if anything fails.
        /// </summary>
        public void Save()
        {
            bool blnUsingTrans = false;
            int lngNewWarehouseID = Basic.IDNull;
            // Kept so the catch block can put the ID back. A failed insert therefore leaves the
            // object new, and a retry takes a fresh counter.
            int lngOrigWarehouseID = _lngWarehouseID;
            string strColumns = string.Empty;
            Command moCmd = null;
            CoTG oTG = null;
            try
            {
                if (_lngWarehouseID == Basic.IDNull)
                {
                    Core.CheckRights("ICWarehouses", Core.CO_RIGHTS_ENUM.RIGHT_INSERT);
                }
                else
                {
                    Core.CheckRights("ICWarehouses", Core.CO_RIGHTS_ENUM.RIGHT_UPDATE);
                }
                // The flag is passed by ref to BeginTrans and CommitTrans. The finally block rolls
                // back only when it is still true, which happens when an exception occurs before
                // the commit.
                Connection.BeginTrans("CoICWarehouse.Save", ref blnUsingTrans);
                var moSQL = new SQLStatement();
                moSQL.Reset("ICWarehouses");
                // New warehouses take their ID from the ICWarehouses counter. Existing ones reuse
                // their own ID, so lngNewWarehouseID is valid in both branches.
                if (_lngWarehouseID == Basic.IDNull)
                {
                    lngNewWarehouseID = Core.GetCounter("ICWarehouses", "WarehouseID");
                    moSQL.addInt("WarehouseID", lngNewWarehouseID);
                }
                else
                {
                    lngNewWarehouseID = _lngWarehouseID;
                }
                moSQL.addString("Warehouse", _strWarehouse);
                moSQL.addString("Description", Description);
                moSQL.addInt("WarehouseTypeID", _lWarehouseTypeID);
                moSQL.addString("NameExternal", _strNameExternal);
                moSQL.addString("Address", _strAddress);
                moSQL.addString("City", _strCity);
                moSQL.addString("State", _strState);
                moSQL.addString("Zip", _strZip);
                moSQL.addString("Country", _strCountry);
                moSQL.addBool("Active", Active);
                moSQL.addInt("BranchID", _lngBranchID);
                // The balance sheet group column is written only on insert, with the fixed value
                // 1. Updates leave the stored column as it is.
                if (_lngWarehouseID == Basic.IDNull)
                {
                    moSQL.addInt("BalanceSheetGroupID", 1);
                }
                moSQL.addBool("ShowInAllBranches", _bShowInAllBranches);
                moSQL.addBool("SyncAddress", _bSyncAddress);
                moSQL.addInt("SyncAddressSource", _lSyncAddressSource);
                moSQL.addZNInt("CustomerID", _lCustomerID);
                moSQL.addZNInt("AgentID", _lAgentID);
                moSQL.addString("Email", _sEmail);

                moSQL.addZNInt("DefaultStandardBinID", _lDefaultStandardBinID);
                moSQL.addZNInt("DefaultDefectiveBinID", _lDefaultDefectiveBinID);
                moSQL.addZNInt("DefaultUnavailableBinID", _lDefaultUnavailableBinID);
                moSQL.addZNInt("ParentWarehouseID", _lParentWarehouseID);
                moSQL.addZNInt("DropShipBinID", _lDropShipBinID);
                moSQL.addZNInt("SpecialOrderBinID", _lSpecialOrderBinID);
                moSQL.addZNInt("DefaultFulFillmentBinID", _lDefaultFulFillmentBinID);
                moSQL.addZNInt("DefaultReceivingBinID", _lDefaultReceivingBinID);
                moSQL.addZNInt("DefaultIncreaseBinID", _lDefaultIncreaseBinID);
                moSQL.addZNInt("DefaultDecreaseBinID", _lDefaultDecreaseBinID);
                moSQL.addZNInt("DefaultTransferBinID", _lDefaultTransferBinID);
                moSQL.addZNInt("DefaultPreAssemblyBinID", _lDefaultPreAssemblyBinID);
                moSQL.addZNInt("DefaultPostAssemblyBinID", _lDefaultPostAssemblyBinID);
                moSQL.addZNInt("DefaultSOShippedBinID", _lDefaultSOShippedBinID);
                moSQL.addZNInt("DefaultAssembledBinID", _lDefaultAssembledBinID);
                moSQL.addZNInt("DefaultSOShippedAssembledBinID", _lDefaultSOShippedAssembledBinID);
                moSQL.addInt("WarehouseCostingTypeID", _lCostingTypeID);
                moSQL.addBool("UseParentForReceiving", _bUseParentForReceiving);
                moSQL.addString("UpdatorID", DG.Environment.Common.AppUserName);
                // The insert also fixes both cost pool columns to 1 and records the creator. The
                // update instead sets LastUpdate through a prepared GETDATE() expression and
                // targets the row by WarehouseID.
                if (_lngWarehouseID == Basic.IDNull)
                {
                    moSQL.addInt("CostPoolID", 1);
                    moSQL.addInt("DefectiveCostPoolID", 1);
                    moSQL.addString("CreatorID", DG.Environment.Common.AppUserName);
                    Connection.ExecuteStatement(moSQL, SQLStatement.StatementType.stINSERT);
                    // Assigned before the follow-up steps because the costing procedure, the cost
                    // pool rename and bin inactivation all filter by _lngWarehouseID.
                    _lngWarehouseID = lngNewWarehouseID;
                }
                else
                {
                    moSQL.addPreparedString("LastUpdate", "GETDATE()");
                    moSQL.Where.Append("WarehouseID = [@WarehouseID]");
                    moSQL.Where.addInt("@WarehouseID", _lngWarehouseID);
                    Connection.ExecuteStatement(moSQL, SQLStatement.StatementType.stUPDATE);
                }
                // The group comes from the branch and the main division and throws if none is
                // found. Example: loaded group 3, branch changed so the lookup gives 5, and the
                // next test calls the costing procedure with 5. A warehouse never loaded has a
                // snapshot of Basic.IDNull, so a found group always differs from it.
                _iBalanceSheetGroupID = CoConnection.Instance.GL.BalanceSheetGroups.GetBalanceSheetGroupIDOrThrow(_lngBranchID, CoConnection.Instance.GL.Divisions.MainDivisionID, "ICWarehouses");
                // The costing procedure receives all four values at once, so a change to any one
                // of them sends the full current set.
                if (_iBalanceSheetGroupIDOrig != _iBalanceSheetGroupID || _bTrackCostsSeparately != _bTrackCostsSeparatelyOrig || _bExcludeFromAvgCost != _bExcludeFromAvgCostOrig || _bExcludeFromOnHandQty != _bExcludeFromOnHandQtyOrig)
                {
                    moCmd = new Command();
                    moCmd.SetProcedure("IC_Costing_UpdateWarehouseCosting", 4);
                    moCmd.AddInt("@vi_BalanceSheetGroupID", _iBalanceSheetGroupID);
                    moCmd.AddInt("@vi_WarehouseID", _lngWarehouseID);
                    moCmd.AddBool("@vb_TrackCostsSeparately", _bTrackCostsSeparately);
                    moCmd.AddBool("@vb_ExcludeFromAvgCost", _bExcludeFromAvgCost);
                    moCmd.AddBool("@vb_ExcludeFromOnHandQty", _bExcludeFromOnHandQty);
                    Connection.ExecuteCommand(moCmd);
                    moCmd = null;
                }
                // The pool keeps its ID and only its name and description change. Example: new
                // code EAST gives the names "Warehouse (EAST)" and "Warehouse (EAST) cost pool" on
                // the pool matching WarehouseID and _lCostPoolID.
                if (_strWarehouse != _strWarehouseOrig && _bTrackCostsSeparately == true)
                {
                    moSQL.Reset("ICCostPools");
                    moSQL.addString("CostPool", "Warehouse (" + _strWarehouse + ")");
                    moSQL.addString("Description", "Warehouse (" + _strWarehouse + ") cost pool");
                    moSQL.Where.Append("WarehouseID = [@WarehouseID] AND CostPoolID = [@CostPoolID]");
                    moSQL.Where.addInt("@WarehouseID", _lngWarehouseID);
                    moSQL.Where.addInt("@CostPoolID", _lCostPoolID);
                    Connection.ExecuteStatement(moSQL, SQLStatement.StatementType.stUPDATE);
                }
                // A newly chosen SO shipped bin is marked protected-not-usable. The ProtectionFlag
                // <> filter skips a bin that already carries that flag. Clearing the choice to
                // Basic.IDNull protects nothing.
                if (_lDefaultSOShippedBinID != _lDefaultSOShippedBinIDOrig && _lDefaultSOShippedBinID != Basic.IDNull)
                {
                    moSQL.Reset("ICBins");
                    moSQL.addInt("ProtectionFlag", (int)CoIC.eProtectionFlag.pfProtectedNotUsable);
                    moSQL.Where.Append("BinID = [@BinID] AND ProtectionFlag <> [@ProtectionFlag]");
                    moSQL.Where.addInt("@BinID", _lDefaultSOShippedBinID);
                    moSQL.Where.addInt("@ProtectionFlag", (int)CoIC.eProtectionFlag.pfProtectedNotUsable);
                    Connection.ExecuteStatement(moSQL, SQLStatement.StatementType.stUPDATE);
                }
                // Runs only on an active-to-inactive change with InactivateBinsOnSave set.
                // Reactivating a warehouse does not reactivate its bins.
                if (_blnActive != _blnActiveOrig && _blnActive == false && _blnInactivateBinsOnSave == true)
                {
                    moSQL.Reset("ICBins");
                    moSQL.addBool("Active", false);
                    moSQL.Where.Append("WarehouseID = [@WarehouseID] AND Active = 1");
                    moSQL.Where.addInt("@WarehouseID", WarehouseID);
                    Connection.ExecuteStatement(moSQL, SQLStatement.StatementType.stUPDATE);
                }
                // Same protection step as for the SO shipped bin, applied to the assembled SO
                // shipped bin.
                if (_lDefaultSOShippedAssembledBinID != _lDefaultSOShippedAssembledBinIDOrig && _lDefaultSOShippedAssembledBinID != Basic.IDNull)
                {
                    moSQL.Reset("ICBins");
                    moSQL.addInt("ProtectionFlag", (int)CoIC.eProtectionFlag.pfProtectedNotUsable);
                    moSQL.Where.Append("BinID = [@BinID] AND ProtectionFlag <> [@ProtectionFlag]");
                    moSQL.Where.addInt("@BinID", _lDefaultSOShippedAssembledBinID);
                    moSQL.Where.addInt("@ProtectionFlag", (int)CoIC.eProtectionFlag.pfProtectedNotUsable);
                    Connection.ExecuteStatement(moSQL, SQLStatement.StatementType.stUPDATE);
                }
                // Runs after the protection steps so that both current shipped bin IDs are
                // excluded from the release.
                if (_lDefaultSOShippedBinID != _lDefaultSOShippedBinIDOrig || _lDefaultSOShippedAssembledBinID != _lDefaultSOShippedAssembledBinIDOrig)
                {
                    //Set any bins that are no longer referenced by the default SO shipped bins, to the StandardStorageBin protection flag
                    moSQL.Reset("ICBins");
                    moSQL.addInt("ProtectionFlag", (int)CoIC.eProtectionFlag.pfStandardStorageBin);
                    moSQL.Where.Append("BinID NOT IN ([@ShippedBinIDBinID],[@ShippedAssembledBinID]) AND ProtectionFlag = [@ProtectionFlag]");
                    moSQL.Where.addInt("@ShippedBinIDBinID", _lDefaultSOShippedBinID);
                    moSQL.Where.addInt("@ShippedAssembledBinID", _lDefaultSOShippedAssembledBinID);
                    // The parameter selects bins currently protected-not-usable, and the statement
                    // sets them to standard storage.
                    moSQL.Where.addInt("@ProtectionFlag", (int)CoIC.eProtectionFlag.pfProtectedNotUsable);
                    Connection.ExecuteStatement(moSQL, SQLStatement.StatementType.stUPDATE);
                }
                // Custom properties are saved only if the TGProperties getter or the
                // TrackingConfigID setter created them during this object's life; otherwise
                // existing property values are left alone.
                if (Core.GetRegValueEZBool(Core.REG_SUBKEY_ENUM.MODULEOPTIONS, "EnableCustomProperties") && _bCreateTGPropertiesCalled == true)
                {
                    // The getter does not rebuild here because the flag is already true. A null
                    // result means the properties were dropped by ClearTGProperties or by
                    // TrackingConfigID set to Basic.IDNull.
                    if (TGProperties != null)
                    {
                        TGProperties.Parent = this;
                        TGProperties.Save();
                    }
                    else
                    {
                        // Without a properties object, the warehouse's tracking config link is
                        // updated with Basic.IDNull as the config, using the saved warehouse ID.
                        oTG = new CoTG();
                        oTG.UpdateTrackingConfigLink(Basic.IDNull, lngNewWarehouseID, (int)DG.Environment.Common.EATables.EATableICWarehouse);
                        oTG = null;
                    }
                }
                Connection.CommitTrans("CoICWarehouse.Save", ref blnUsingTrans);
                // The ID is set again after the commit. This matters for updates, where it is
                // unchanged, and repeats the value assigned at insert.
                _lngWarehouseID = lngNewWarehouseID;
            }
            catch
            {
                // Restores the pre-save ID and rethrows. The finally block then rolls back because
                // the commit was never reached.
                _lngWarehouseID = lngOrigWarehouseID;
                throw;
            }
            finally
            {
                if (blnUsingTrans == true)
                {
                    Connection.RollbackTrans("CoICWarehouse.Save", blnUsingTrans);
                }
            }
        }
        /// <summary>
        /// Runs IC_CopyWarehouseSettings in a transaction with this warehouse as destination and
        /// lngWarehouseID as source. Both insert and update rights on ICBins are required. The ref
        /// argument is read only, and an error rolls back in finally and propagates to the caller.
        /// </summary>
        public void CopyWarehouseSettings(ref int lngWarehouseID)
        {
            bool blnUsingTrans = false;
            Command moCmd = null;
            try
            {
                if ((Core.GetRights("ICBins") & Consts.CO_RIGHT_INSERT) == 0 || (Core.GetRights("ICBins") & Consts.CO_RIGHT_UPDATE) == 0)
                {
                    throw (new DG.Exceptions.InsufficientRightsException("You have insufficient security rights to perform the requested operation."));
                }
                Connection.BeginTrans("CoICWarehouse.CopyWarehouseSettings", ref blnUsingTrans);
                moCmd = new Command();
                moCmd.SetProcedure("IC_CopyWarehouseSettings", 3);
                moCmd.AddID("@vi_DestWarehouseID", _lngWarehouseID);
                moCmd.AddID("@vi_SourceWarehouseID", lngWarehouseID);
                // The user name is passed with a length of 10, matching the procedure's parameter
                // size.
                moCmd.AddString("@vs_UserID", DG.Environment.Common.AppUserName, 10);
                Connection.ExecuteCommand(moCmd);
                moCmd = null;
                Connection.CommitTrans("CoICWarehouse.CopyWarehouseSettings", ref blnUsingTrans);
            }
            finally
            {
                if (blnUsingTrans == true)
                {
                    Connection.RollbackTrans("CoICWarehouse.CopyWarehouseSettings", blnUsingTrans);
                }
            }
        }
        /// <summary>
        /// Looks up a warehouse ID by its code with a bound parameter and returns Basic.IDNull when
        /// no row matches. The finally block closes the result even after an early return.
        /// </summary>
        public static int GetIDForNumber(string sICWarehouse)
        {
            DG.DB.Results moRs = null;
            try
            {
                var moSQL = new SQLString();
                moSQL.Append(" SELECT WarehouseID ");
                moSQL.Append(" FROM ICWarehouses ");
                moSQL.Append(" WHERE Warehouse = [@ICWarehouse]");
                moSQL.addString("@ICWarehouse", sICWarehouse);
                if (Connection.ExecuteSQLStringWithRs(moSQL, out moRs))
                {
                    return moRs.FieldValueID("WarehouseID");
                }
                else
                {
                    return Basic.IDNull;
                }
            }
            finally
            {
                Connection.CloseResults(moRs);
            }
        }
        /// <summary>
        /// Returns the warehouse's default assembled bin through oBin. A bin passed in for the same
        /// warehouse is kept as is, and one for another warehouse is discarded. If the
        /// EnabledAssembledBinTracking option is off, oBin comes back null. Otherwise the bin is
        /// loaded, or created and linked to the warehouse when none is set.
        /// </summary>
        public static void GetAssembledBin(ref CoICBin oBin, int iWarehouseID)
        {
            if (oBin != null)
            {
                if (oBin.WarehouseID != iWarehouseID)
                {
                    oBin = null;
                }
                else
                {
                    return;
                }
            }
            if (Core.GetRegValueEZBool(Core.REG_SUBKEY_ENUM.EAMODULEOPTIONS, "EnabledAssembledBinTracking") == true)
            {
                oBin = new CoICBin();
                Results oRs;
                var moSQL = new SQLString();
                moSQL.Append("SELECT b.BinID, b.Bin, b.Description, b.StockTypeID, b.WarehouseID, w.BranchID ");
                moSQL.Append("FROM ICBins b ");
                // The join returns a bin only when it is active and is the warehouse's
                // DefaultAssembledBinID. An inactive or unset default leaves oBin unloaded and
                // leads to the creation path.
                moSQL.Append("INNER JOIN ICWarehouses w ON w.WarehouseID = b.WarehouseID AND w.DefaultAssembledBinID = b.BinID AND b.Active = 1 ");
                moSQL.Append("WHERE w.WarehouseID = [@WarehouseID]");
                moSQL.addInt("@WarehouseID", iWarehouseID);
                if (Connection.ExecuteSQLStringWithRs(moSQL, out oRs))
                {
                    oBin.WarehouseID = oRs.FieldValueInt("WarehouseID");
                    oBin.BinID = oRs.FieldValueInt("BinID");
                    oBin.Bin = oRs.FieldValueString("Bin");
                    oBin.Description = oRs.FieldValueString("Description");
                    oBin.StockTypeID = oRs.FieldValueInt("StockTypeID");
                    oBin.BranchID = oRs.FieldValueInt("BranchID");
                    oBin.DivisionID = CoConnection.Instance.GL.Divisions.MainDivisionID;
                    // The balance sheet group comes from the branch and the main division and
                    // throws when none exists, so loading stops there.
                    oBin.BalanceSheetGroupID = CoConnection.Instance.GL.BalanceSheetGroups.GetBalanceSheetGroupIDOrThrow(oBin.BranchID, oBin.DivisionID, ME_NAME);
                }
                moSQL = null;
                Connection.CloseResults(oRs);
                // The ID check decides whether a bin has to be created because none was loaded.
                if (oBin.ID == Basic.IDNull)
                {
                    //Create the new bin
                    moSQL = new SQLString();
                    moSQL.Append("SELECT Bin FROM ICBins WHERE WarehouseID = [@WarehouseID] AND Bin = [@Bin] ");
                    moSQL.addID("@WarehouseID", iWarehouseID);
                    moSQL.addString("@Bin", "Assembled");
                    string sAssembledBinName = Connection.GetSingleDBValueNZString(moSQL.getSQLString());
                    // A non-empty name means a bin called Assembled already exists in this
                    // warehouse without being its active default. Instead of creating a duplicate,
                    // the method throws a message naming the bin and the warehouse.
                    if (sAssembledBinName != "")
                    {
                        string sWarehouse = Connection.GetSingleDBValueNZString("Warehouse", "ICWarehouses", "WarehouseID = " + iWarehouseID.ToString());
                        throw new DG.Exceptions.InformationalException(DG.Resources.Strings.MessageStringGet(ME_NAME, "ABinByTheNameOfXXXAlreadyExistsButIsNotSetpAsTheDefaultAssembledBinOnTheWarehouse", sAssembledBinName, sWarehouse));
                    }
                    moSQL = null;
                    oBin.Bin = "Assembled";
                    oBin.Description = "Assembled";
                    oBin.WarehouseID = iWarehouseID;
                    // The new bin gets the defective stock type and the same branch, main division
                    // and balance sheet group rules as a loaded bin.
                    oBin.StockTypeID = (int)CoIC.eStockTypes.stDefective;
                    oBin.BranchID = Connection.GetSingleDBValueInt("BranchID", "ICWarehouses", "WarehouseID = " + iWarehouseID.ToString());
                    oBin.DivisionID = CoConnection.Instance.GL.Divisions.MainDivisionID;
                    oBin.BalanceSheetGroupID = CoConnection.Instance.GL.BalanceSheetGroups.GetBalanceSheetGroupIDOrThrow(oBin.BranchID, oBin.DivisionID, ME_NAME);
                    oBin.Active = true;
                    // The bin is saved first so its BinID exists. The warehouse's
                    // DefaultAssembledBinID is then pointed at it, so the next call finds it
                    // through the join instead of creating another.
                    oBin.Save();
                    var moSQLWarehouses = new SQLStatement();
                    moSQLWarehouses.Reset("ICWarehouses");
                    moSQLWarehouses.addInt("DefaultAssembledBinID", oBin.BinID);
                    moSQLWarehouses.Where.Append("WarehouseID = [@WarehouseID]");
                    moSQLWarehouses.Where.addInt("@WarehouseID", iWarehouseID);
                    Connection.ExecuteStatement(moSQLWarehouses, SQLStatement.StatementType.stUPDATE);
                    moSQLWarehouses = null;
                }
            }
        }

    }
}
