/*
 * Holds one equipment record from the SCEquipments table and moves it between the database and its
 * callers. Load fills the fields from the SC_GetEquipment procedure, or sets defaults for a new
 * record. Property getters load related objects on first use and keep them in private fields: item
 * and model text, contracts, lease, meters, subcomponents, tracking properties, files and
 * warranties. Save checks the serial number and the equipment number first. It then inserts or
 * updates the row and saves the cached child objects inside one transaction, because they need the
 * equipment ID that the row write produces. Static helpers look up IDs, build a listing query and
 * check IP and MAC address text.
 */
using System;
using DG.Exceptions;
using DG.Resources;
using DG.Utils;
using DG.DB;
using System.Data;
using DG.DB.Utils;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;
using System.Data.Common;

namespace DG.EA.BL
{
    using DG.Environment;
    /// <summary>
    /// ProgId gives COM clients the name under which they create this class.
    /// </summary>
    [ProgId("CoSCEquipment_NET.CoSCEquipment")]
    public class CoSCEquipment : ITGParent, CoObject, DG.Utils.ICoCollectable, IMergeable
    {
        #region Native Attributes
        /// <summary>
        /// Primary key of the record: Basic.IDNull until Load reads a row or Save inserts one. Save
        /// chooses between INSERT and UPDATE by this value. IDReset and SetAsCopy set it back to
        /// IDNull, and a failed Save of a new record restores IDNull so that a retry inserts again.
        /// </summary>
        int _lEquipmentID = Basic.IDNull;
        #endregion

        #region Public Interface

        /// <summary>
        /// The constructor and SetDefaults set this to "(Next)". When Consts.IsNextRegCounterKey
        /// accepts the value, Save replaces it with a freshly drawn number; any other value is
        /// checked for uniqueness instead.
        /// </summary>
        public string EquipmentNumber { get; set; } = string.Empty;

        /// <summary>
        /// Backing field of ItemID. The ItemID setter also loads the item and model details unless
        /// Load is running.
        /// </summary>
        int _lItemID = Basic.IDNull;
        public string SerialNumber { get; set; } = string.Empty;

        /// <summary>
        /// LookupID of the matching ICSerialNumbers row. Save fills it for serialized items and
        /// refuses the save when another equipment of the same item already uses it.
        /// </summary>
        public int SerialNumberID { get; set; } = Basic.IDNull;

        /// <summary>
        /// Save sets this to true when its serial lookup finds a row and the lookup ran because of
        /// _bGetSerialNumberIDOnSave or _bInitCompanyCustomer.
        /// </summary>
        public bool SerialNumberIDLocked { get; set; }

        public int CustomerID { get; set; } = Basic.IDNull;

        public int BillToID { get; set; } = Basic.IDNull;

        public int BillCodeID { get; set; } = Basic.IDNull;

        public int SLACodeID { get; set; } = Basic.IDNull;

        public int PriorityID { get; set; } = Basic.IDNull;

        public double PriorityWeight { get; set; }

        public int LocationID { get; set; } = Basic.IDNull;

        public string Address { get; set; } = string.Empty;

        public string City { get; set; } = string.Empty;

        public string State { get; set; } = string.Empty;

        public string Zip { get; set; } = string.Empty;

        public string Country { get; set; } = string.Empty;

        public string Location { get; set; } = string.Empty;

        public DateTime OfficeOpen { get; set; } = Basic.DateNull;

        public DateTime OfficeClose { get; set; } = Basic.DateNull;

        public DateTime InstallDate { get; set; } = Basic.DateNull;

        public int EquipmentContactID { get; set; } = Basic.IDNull;
        /// <summary>
        /// Loads the contact on the first read, and only when ShipToContactID is above zero.
        /// Otherwise it returns null, or the contact that is still cached. The object stays cached
        /// until ShipToContactID is assigned again.
        /// </summary>
        public CoCMContact ShipToContact
        {
            get
            {
                if (_oShipToContact == null && ShipToContactID > 0)
                {
                    _oShipToContact = new CoCMContact();
                    _oShipToContact.Load(ShipToContactID);
                }
                return _oShipToContact;
            }
        }
        CoCMContact _oShipToContact;
        public int ShipToContactID
        {
            get
            {
                return _lShipToContactID;
            }
            set
            {
                // Dropping the cached contact first makes the next ShipToContact read load the
                // contact for the new ID, instead of returning the one for the old ID.
                _oShipToContact = null;
                _lShipToContactID = value;
            }
        }
        public string Contact { get; set; } = string.Empty;

        public string ContactPhone { get; set; } = string.Empty;

        public string ContactFax { get; set; } = string.Empty;

        public int DecisionContactID { get; set; } = Basic.IDNull;

        public string DecisionMaker { get; set; } = string.Empty;

        public string DecisionMakerPhone { get; set; } = string.Empty;

        public string DecisionMakerFax { get; set; } = string.Empty;

        public int MeterContactID { get; set; } = Basic.IDNull;

        public int PMDateInterval { get; set; }

        public DateTime PMDateDue { get; set; } = Basic.DateNull;

        public bool PMUseDate { get; set; }

        public bool PMUseMeter { get; set; }

        public int TerritoryID { get; set; } = Basic.IDNull;

        public int TechnicianID { get; set; } = Basic.IDNull;

        public DateTime WarrantyDate { get; set; } = Basic.DateNull;

        public string Remarks { get; set; } = string.Empty;

        public int StatusID { get; set; } = Basic.IDNull;

        public int ConditionID { get; set; } = Basic.IDNull;

        public int CurrentStatusHistoryID { get; set; } = Basic.IDNull;

        public int TrackingValueGroupID { get; set; } = Basic.IDNull;

        public int MostRecentMeterID { get; set; } = Basic.IDNull;

        public bool Active { get; set; }

        public DateTime LastMeterRequest { get; set; } = Basic.DateNull;

        public bool AllowAutoMeterRequests { get; set; }

        public bool UpdateEquipmentIDOnAsset { get; set; } //DO NOT USE, QUICK AND DIRTY WAY TO UPDATE ASSET IN TRANSACTIONS ONLY

        public int AssetID { get; set; } = Basic.IDNull;

        /// <summary>
        /// Starts at 0 rather than IDNull. Load reads it from ContractBaseDistributionCodeID, and
        /// Save does not write it back.
        /// </summary>
        public int ItemContractBaseDistributionCodeID { get; set; }

        /// <summary>
        /// Status and Condition text; their getters turn an empty value into "---" and store that
        /// value.
        /// </summary>
        private string _sCondition = string.Empty;
        private string _sStatus = string.Empty;
        public bool UnReviewed { get; set; }

        public string MostRecentDefaultMeterReadingDisplay { get; set; } = string.Empty;

        public DateTime MostRecentDefaultMeterReadingDate { get; set; } = Basic.DateNull;

        /// <summary>
        /// Item code from ICItems.Item. Either the ItemID setter or Load sets it.
        /// </summary>
        private string _sItem = string.Empty;

        /// <summary>
        /// Model, make and item description text, cached here by the ItemID setter or by Load. The
        /// getters below only return these values.
        /// </summary>
        private string _strModel = string.Empty;
        private string _strMake = string.Empty;
        private int _lModelID = Basic.IDNull;
        private string _strItemDesc = string.Empty;

        private int _lBranchID = Basic.IDNull;
        private string _strWarehouse = string.Empty;
        private string _strBin = string.Empty;
        /// <summary>
        /// Save writes BinID only when _bSaveBinID is set. The serial lookup in Save can overwrite
        /// this value with the bin of the serial number.
        /// </summary>
        private int _lBinID = Basic.IDNull;
        private int _lLeaseID = Basic.IDNull;
        /// <summary>
        /// Save stores IDNull's date counterpart (Basic.DateNull) instead of this value when
        /// UseContractOverageCycle is on.
        /// </summary>
        private DateTime _dNextMeterReading = Basic.DateNull;
        private int _lMeterReadingCycleID = Basic.IDNull;
        private int _lOnSiteWarehouseID = Basic.IDNull;
        private int _lNoteID = Basic.IDNull;
        private int _lShipToContactID = Basic.IDNull;
        private string _strIPAddress = string.Empty;
        private string _strMACAddress = string.Empty;

        /// <summary>
        /// Tracking config of the first TGProperties object that was created. The TrackingConfigID
        /// setter compares new values against it to decide whether to keep the current value group.
        /// </summary>
        private int _lDefaultConfigID = Basic.IDNull;

        /// <summary>
        /// Parent (host) equipment ID read by Load. ParentID, Attached, SetEntryHeaders and the
        /// posterity update in Save all read it.
        /// </summary>
        private int _lParentID = Basic.IDNull;
        private int _lCachedParentID = Basic.IDNull;

        /// <summary>
        /// Contract date and contract ID that were last used to build the _oContracts cache in
        /// get_Contracts.
        /// </summary>
        private DateTime _dEquipmentContractDate = Basic.DateNull;
        private int _lEquipmentContractID = Basic.IDNull;

        /// <summary>
        /// The constructor and Load set this to 1 before reading the row. get_HasDBFiles(false)
        /// treats any other value as meaning that files exist.
        /// </summary>
        private int _lDBFileHeaderID = Basic.IDNull;

        /// <summary>
        /// Last contact ID and method text used by EquipmentContactPreferredMethod.
        /// </summary>
        private int _EquipmentContactPreferredMethod_lLastEquipmentContactID = Basic.IDNull;
        private string _EquipmentContactPreferredMethod_strLastPreferredMethod = "";

        #endregion

        #region Properties
        /// <summary>
        /// Creates an empty warranty collection on the first read. HasTransactionWarranties checks
        /// the field directly, so Save writes warranties only when this getter or the setter has
        /// supplied a non-empty collection.
        /// </summary>
        public CoSCEquipmentWarranties Warranties                               //#3386 - warranties
        {   
            get 
            {
                if (_oWarranties == null)
                {
                    _oWarranties = new CoSCEquipmentWarranties();
                }
                return _oWarranties;
            }

            set 
            {
                _oWarranties = value;
            }
        }

        public string ShipToAttention
        {
            get
            {
                // Runs a query on every read and does not cache the result. It returns the
                // contact's Attn text, or PrefFullName when Attn is empty.
                return Connection.GetSingleDBValueNZString("SELECT CASE WHEN LEN(c.Attn) = 0 THEN c.PrefFullName ELSE c.Attn END FROM CMContacts c WHERE c.ContactID = " + ShipToContactID.ToString());
            }
        }


        /// <summary>
        /// Plain holder for the caller; Save does not read it.
        /// </summary>
        public CoMTMeterReadingGroup MeterReadingGroup
        {
            get { return _oMeterReadingGroup; }
            set { _oMeterReadingGroup = value; }
        }

        /// <summary>
        /// Three cases. If the files are not loaded yet and init is allowed, DBFiles creates the
        /// collection and sets _bHasDBFiles, so the result is true. If the files are already
        /// loaded, the result is true. If init is not allowed, the header ID decides without
        /// creating anything: Load reading DBFileHeaderID 42 gives true, a new object still holding
        /// 1 gives false.
        /// </summary>
        public bool get_HasDBFiles(bool bEnableInit)
        {
            bool result = false;

            if (!_bHasDBFiles && bEnableInit)
            {
                DBFiles(bEnableInit);
                result = _bHasDBFiles;
            }
            else if (_bHasDBFiles)
            {
                result = _bHasDBFiles;
            }
            else if (!bEnableInit)
            {
                result = _lDBFileHeaderID != 1;
            }

            return result;
        }
        /// <summary>
        /// Allows init, so the file collection is created on the first call and the result then
        /// comes from _bHasDBFiles.
        /// </summary>
        public bool get_HasDBFiles()
        {
            return get_HasDBFiles(true);
        }

        /// <summary>
        /// Save calls Save(_lEquipmentID) on the sales and service messages when they are set,
        /// after the equipment row is written.
        /// </summary>
        public CoSHSpecialMessage SalesMessage
        {
            get { return _oSalesMessage; }
            set { _oSalesMessage = value; }
        }
        public CoSHSpecialMessage ServiceMessage
        {
            get { return _oServiceMessage; }
            set { _oServiceMessage = value; }
        }
        public DateTime NextMeterReading
        {
            get { return _dNextMeterReading; }
            set { _dNextMeterReading = value; }
        }
        public int MeterReadingCycleID
        {
            get { return _lMeterReadingCycleID; }
            set { _lMeterReadingCycleID = value; }
        }
        /// <summary>
        /// When true, Save writes Basic.DateNull for NextMeterReading instead of
        /// _dNextMeterReading.
        /// </summary>
        public bool UseContractOverageCycle
        {
            get { return _bUseContractOverageCycle; }
            set { _bUseContractOverageCycle = value; }
        }
        public bool EinfoEnabled
        {
            get { return _bEinfoEnabled; }
            set { _bEinfoEnabled = value; }
        }

        public bool RequireMeteronServiceCalls
        {
            get { return _bRequireMeteronServiceCalls; }
            set { _bRequireMeteronServiceCalls = value; }
        }
        public bool UseModelCBCAParams
        {
            get { return _bUseModelCBCAParams; }
            set { _bUseModelCBCAParams = value; }
        }
        /// <summary>
        /// The call-back and call-alert thresholds here map to the columns CBNoDays, CBNoClicks,
        /// CANoDays, CANoCalls and CANoClicks in both Load and Save.
        /// </summary>
        public int CallBackNoDays
        {
            get { return _iCallBackNoDays; }
            set { _iCallBackNoDays = value; }
        }
        public int CallBackNoClicks
        {
            get { return _iCallBackNoClicks; }
            set { _iCallBackNoClicks = value; }
        }
        public int CallAlertNoDays
        {
            get { return _iCallAlertNoDays; }
            set { _iCallAlertNoDays = value; }
        }
        public int CallAlertNoCalls
        {
            get { return _iCallAlertNoCalls; }
            set { _iCallAlertNoCalls = value; }
        }
        public int CallAlertNoClicks
        {
            get { return _iCallAlertNoClicks; }
            set { _iCallAlertNoClicks = value; }
        }
        public int OnSiteWarehouseID
        {
            get { return _lOnSiteWarehouseID; }
            set { _lOnSiteWarehouseID = value; }
        }
        /// <summary>
        /// Save writes NoteID on every save; it writes NoteFlag only when it inserts a new row.
        /// </summary>
        public int NoteID
        {
            get { return _lNoteID; }
            set { _lNoteID = value; }
        }
        public int NoteFlag
        {
            get { return _lNoteFlag; }
            set { _lNoteFlag = value; }
        }
        /// <summary>
        /// Contracts are cached per date. A null date keeps the last date, or takes the server date
        /// when none was kept yet, and leaves the cache in place. A different date replaces the
        /// kept date and drops the cache. A new contract ID or equipment ID only updates the stored
        /// values, so they take effect at the next reload. For example, a call for day D and then
        /// day E loads twice; a second call for D with another contract ID reuses the first result.
        /// </summary>
        public CoSCEquipItemContracts get_Contracts(DateTime dDate, int lContractID, int lEquipmentID)
        {
            if (Basic.IsDateNull(dDate))
            {
                if (Basic.IsDateNull(_dEquipmentContractDate))
                {
                    _dEquipmentContractDate = General.GetServerDate();
                }
            }
            else
            {
                if (dDate != _dEquipmentContractDate)
                {
                    _dEquipmentContractDate = dDate;
                    _oContracts = null;
                }
            }

            dDate = DateUtils.DateTruncate(dDate, DateUtils.DatePart.Day);

            if (lContractID != _lEquipmentContractID && lContractID != Basic.IDNull)
            {
                _lEquipmentContractID = lContractID;
            }

            // A non-null equipment ID argument replaces this object's own ID, which Save and the
            // other getters then use.
            if (lEquipmentID != Basic.IDNull)
            {
                _lEquipmentID = lEquipmentID;
            }

            if (_oContracts == null)
            {
                // Loads with the stored date and contract ID rather than with the arguments as
                // passed.
                LoadContracts(_lEquipmentID, _dEquipmentContractDate, _lEquipmentContractID);
            }

            return _oContracts;
        }

        public CoSCEquipItemContracts get_Contracts(DateTime dDate, int lContractID)
        {
            return get_Contracts(dDate, lContractID, Basic.IDNull);
        }

        public CoSCEquipItemContracts get_Contracts(DateTime dDate)
        {
            return get_Contracts(dDate, Basic.IDNull, Basic.IDNull);
        }

        /// <summary>
        /// Uses no date, no contract and no equipment override, so it returns the cached contracts
        /// or builds them for the server date.
        /// </summary>
        public CoSCEquipItemContracts get_Contracts()
        {
            return get_Contracts(Basic.DateNull, Basic.IDNull, Basic.IDNull);
        }

        public CoSCContractLease Lease
        {
            get
            {
                // The lease is built on the first read only. LoadLease receives this object's own
                // ID by reference.
                if (_oLease == null)
                {
                    LoadLease(ref _lEquipmentID);
                }

                return _oLease;
            }
        }

        public int LeaseID
        {
            get
            {
                return _lLeaseID;
            }
            set
            {
                _lLeaseID = value;
            }
        }

        /// <summary>
        /// Creates the meter collection on the first call and loads it only when the equipment has
        /// an ID. bActiveOnly therefore matters only on that first call, and later calls return the
        /// cache whatever is passed. An unsaved record gets an empty collection, which Save later
        /// writes through SaveMeter.
        /// </summary>
        public CoMTMeters get_Meters(bool bActiveOnly)
        {
            if (_objMeters == null)
            {
                _objMeters = new CoMTMeters();
                if (_lEquipmentID != Basic.IDNull)
                {
                    _objMeters.LoadMeters(_lEquipmentID, bActiveOnly);
                }
            }
            return _objMeters;
        }

        public CoMTMeters get_Meters()
        {
            return get_Meters(false);
        }

        /// <summary>Who made a saved change (the first argument of Save, which records no more of it).</summary>
        public enum EntryOriginTypes { System = 1 }

        public bool IsMetered
        {
            get
            {
                // Before any meter collection exists, the flag read by Load decides. Once meters
                // are cached, the result is true only while at least one meter counts as really
                // active. For example, two cached meters that are both inactive give false even
                // when the stored flag is true.
                if (_objMeters == null)
                {
                    return _bIsMetered;
                }
                else
                {
                    return _objMeters.RealActiveCount > 0;
                }
            }
        }

        //In theory it shouldn't matter how you access this, it always know whether it's metered or not.
        //Being that there is historic nature to how this flag has been used, I thought it wise to indentify
        //natural use of this flag with this property
        public bool IsMeteredInDB
        {
            get
            {
                return _bIsMetered;
            }
        }

        public bool IsModelMetered
        {
            // Model-level metered flag, set by the ItemID setter or by ResetModelDefaultValues.
            // Load does not read it.
            get { return _bModelIsMetered; }
        }

        //Mark to indicate that this (subcomponent) was same index as the parent that has not been saved yet.
        public bool IsSubComponentWithParentOnSameTrans
        {
            get
            {
                return _bIsSubComponentWithParentOnSameTrans;
            }
            set
            {
                _bIsSubComponentWithParentOnSameTrans = value;
            }
        }
        //This is set along with _bIsSubComponentWithParentOnSameTrans, indicates the index of the parent that has not been saved
        public int SubComponentParentTransIndex
        {
            get
            {
                return _iSubComponentParentTransIndex;
            }
            set
            {
                _iSubComponentParentTransIndex = value;
            }
        }


        public bool Track
        {
            get
            {
                // With both IDs null, TGHistoryProperties creates nothing and skips the hidden
                // check. The result is therefore true only when history properties were built by
                // an earlier call with an entry type or history ID. Save returns IDNull without
                // writing anything when a transaction type is given and this is false.
                if (TGHistoryProperties(Basic.IDNull, Basic.IDNull, true) == null)
                {
                    return false;
                }
                return true;
            }
        }

        /// <summary>
        /// Returns the cached collection when one exists. Otherwise it loads the subcomponents for
        /// this equipment ID.
        /// </summary>
        public CoSCEquipmentSubComponents get_Subcomponents(bool bCreateIfEmpty)
        {
            CoSCEquipmentSubComponents result = null;

            if (_Subcomponents != null)
            {
                result = _Subcomponents;
            }
            else
            {
                _Subcomponents = new CoSCEquipmentSubComponents();
                if (!_Subcomponents.Load(_lEquipmentID))
                {
                    _Subcomponents = null;
                }

                // An empty result is kept only when the caller asks for it. Otherwise it is
                // cleared and dropped, so each later call queries again until subcomponents exist.
                if (_Subcomponents.Count > 0 || bCreateIfEmpty)
                {
                    result = _Subcomponents;
                }
                else
                {
                    _Subcomponents.Clear();
                    _Subcomponents = null;
                }
            }
            return result;
        }

        public CoSCEquipmentSubComponents get_Subcomponents()
        {
            return get_Subcomponents(false);
        }

        public int ParentID
        {
            get
            {
                return _lParentID;
            }
        }

        public int BranchID
        {
            get { return _lBranchID; }
            set { _lBranchID = value; }
        }

        public string Status
        {
            get
            {
                // An empty status reads as "---", and that value is stored back. SetAsCopy sets
                // Status to "---" directly.
                if (_sStatus == "") _sStatus = "---";
                return _sStatus;
            }
            set
            {
                _sStatus = value;
            }
        }

        public string Condition
        {
            get
            {
                // Same rule for condition: SetAsCopy sets Condition to "", and the next read turns
                // that into "---".
                if (_sCondition == "") _sCondition = "---";
                return _sCondition;
            }
            set
            {
                _sCondition = value;
            }
        }

        public int DefaultConfig
        {
            get
            {
                // Config ID that TGProperties recorded when it created the tracking properties;
                // IDNull until then.
                return _lDefaultConfigID;
            }
        }

        /// <summary>
        /// Same value as ID; tracking code uses it as the link to this equipment.
        /// </summary>
        public int LinkID
        {
            get
            {
                return _lEquipmentID;
            }
        }

        public CoShTGEntryTypes TGProperties
        {
            get
            {
                CoTG oTG = null;

                // The properties are built once. The flag is set only when creation returns an
                // object, so a null result is retried on the next read. Once the flag is set,
                // clearing the object through ClearTGProperties, Clear or TrackingConfigID =
                // IDNull leaves this getter returning null, until the TrackingConfigID setter
                // builds a new one.
                if (_oTGProperties == null && !_bCreateTGPropertiesCalled)
                {
                    oTG = new CoTG();
                    // Built from this equipment's value group and the config ID currently stored
                    // for it in SCEquipments; this object is passed as the owner.
                    _oTGProperties = oTG.CreateEntryType(3, Consts.DialogOpenMode.Edit, 500, TrackingValueGroupID, TrackingConfigID, 4, _lEquipmentID, Basic.IDNull, null, this);
                    if (_oTGProperties != null)
                    {
                        _oTGProperties.Parent = this;
                        _bCreateTGPropertiesCalled = true;
                        // Remembers the config that the created properties actually use, which the
                        // TrackingConfigID setter compares against later.
                        _lDefaultConfigID = _oTGProperties.TrackingConfigID;
                    }
                    oTG = null;
                }
                return _oTGProperties;
            }
        }

        public string Item
        {
            get
            {
                return _sItem;
            }
        }

        public int TrackingConfigID
        {
            get
            {
                // Reads ShTrackingConfigID from the database on every get and ignores the
                // properties held in memory.
                return Connection.GetSingleDBValueNZInt("ShTrackingConfigID", "SCEquipments", "EquipmentID = " + _lEquipmentID.ToString());
            }
            set
            {
                CoTG oTG = null;
                // IDNull drops the properties without touching the flag. See TGProperties for what
                // the getter then returns.
                if (value == Basic.IDNull)
                {
                    _oTGProperties = null;
                    return;
                }
                // When the value is the default config, the current value group is kept. The
                // properties are rebuilt only if none exist or the existing ones use another
                // config. For example, with default 12, setting 12 while the properties already
                // use 12 changes nothing.
                if (value == _lDefaultConfigID)
                {
                    if (_oTGProperties != null)
                    {
                        if (_oTGProperties.TrackingConfigID != _lDefaultConfigID)
                        {
                            oTG = new CoTG();
                            _oTGProperties = oTG.CreateEntryType(3, Consts.DialogOpenMode.Edit, 500, TrackingValueGroupID, value, 4, _lEquipmentID, Basic.IDNull, null, this);
                            if (_oTGProperties != null) _oTGProperties.Parent = this;
                        }
                    }
                    else
                    {
                        oTG = new CoTG();
                        _oTGProperties = oTG.CreateEntryType(3, Consts.DialogOpenMode.Edit, 500, TrackingValueGroupID, value, 4, _lEquipmentID, Basic.IDNull, null, this);
                        if (_oTGProperties != null) _oTGProperties.Parent = this;
                    }
                }
                else
                {
                    // When the value is not the default config, the properties are rebuilt with no
                    // value group, so the values entered under the old config are not carried
                    // over. For example, setting 15 while the default is 12 rebuilds them empty.
                    oTG = new CoTG();
                    _oTGProperties = oTG.CreateEntryType(3, Consts.DialogOpenMode.Edit, 500, Basic.IDNull, value, 4, _lEquipmentID, Basic.IDNull, null, this);
                }
                // Marks creation as done so that the TGProperties getter does not build another
                // set over this one.
                if (_oTGProperties != null) _bCreateTGPropertiesCalled = true;
                oTG = null;
            }
        }

        /// <summary>
        /// Write-only switch that makes Save look up the serial number's LookupID and bin, and lock
        /// the ID when the lookup finds a row. Load in company-customer mode turns it on.
        /// </summary>
        public bool GetSerialNumberIDOnSave
        {
            set
            {
                _bGetSerialNumberIDOnSave = value;
            }
        }

        /// <summary>
        /// Runs a parameterized query by ItemID and SerialNumber. It returns LookupID from the
        /// first matching row, or IDNull when there is none, and does not store the result in
        /// SerialNumberID.
        /// </summary>
        public int GetSerialNumberID()
        {
            Results oRs = null;
            SQLString oSQL = new SQLString();

            oSQL.Append("SELECT LookupID FROM ICSerialNumbers WHERE ItemID = [@NewEquipItemID] AND SerialNumber = [@NewSerialNumber]");
            oSQL.addInt("@NewEquipItemID", ItemID);
            oSQL.addString("@NewSerialNumber", SerialNumber);

            if (Connection.ExecuteSQLStringWithRs(oSQL, out oRs))
            {
                return oRs.FieldValueInt("LookupID");
            }

            return Basic.IDNull;
        }

        #endregion

        #region Interface for ITGCollectable
        public int ID
        {
            get
            {
                return _lEquipmentID;
            }
        }
        /// <summary>
        /// Forgets the key so that the next Save inserts a new row. The cached child objects and
        /// the other fields stay as they are.
        /// </summary>
        public void IDReset()
        {
            _lEquipmentID = Basic.IDNull;
        }
        #endregion

        #region Interface for ITGParent
        public string TextID
        {
            get
            {
                return EquipmentNumber;
            }
        }

        public string Description
        {
            get
            {
                return _strItemDesc;
            }
        }

        public DateTime TransactionDate
        {
            get
            {
                // Asks the server for the date on every read; nothing is cached.
                return General.GetServerDate();
            }
        }

        public string Model
        {
            get
            {
                return _strModel;
            }
        }

        public string Make
        {
            get
            {
                return _strMake;
            }
        }
        public string ItemDesc
        {
            get
            {
                return _strItemDesc;
            }
        }

        public bool ItemSerialized
        {
            get
            {
                return _bItemSerialized;
            }
        }

        public bool ModelIsHost
        {
            get
            {
                return _bModelIsHost;
            }
        }

        public bool ModelIsAccessory
        {
            get
            {
                return _bModelIsAccessory;
            }
        }

        public string Warehouse
        {
            get
            {
                return _strWarehouse;
            }
        }
        public string Bin
        {
            get
            {
                return _strBin;
            }
        }
        #endregion

        public string IPAddress
        {
            get
            {
                return _strIPAddress;
            }
            set
            {
                _strIPAddress = value;
            }
        }
        public string MACAddress
        {
            get
            {
                return _strMACAddress;
            }
            set
            {
                _strMACAddress = value;
            }
        }

        public int ItemID
        {
            get
            {
                return _lItemID;
            }
            set
            {
                string sQry = string.Empty;
                Results oRs = null;

                _lItemID = value;

                // During Load only the ID is stored, because Load copies the item and model
                // columns from its own procedure result.
                if (!_bLoadingData)
                {
                    if (_lItemID != Basic.IDNull)
                    {
                        // LEFT JOINs keep items that have no model or make. Such items show "---"
                        // for model and make through the checks below.
                        sQry = " SELECT ItemDesc = i.Description, Item = i.Item, ModelID = i.ModelID, "
                        + " Serialized, ModelDesc = m.Description, "
                        + " MakeDesc = ma.Description, ModelIsHost = m.IsHost, ModelIsAccessory = m.IsAccessory, ModelIsMetered = m.IsMetered "
                        + " FROM ICItems i"
                        + " LEFT JOIN ICModels m ON i.ModelID = m.ModelID "
                        + " LEFT JOIN ICMakes ma ON ma.MakeID = m.MakeID "
                        + " Where i.ItemID = " + _lItemID.ToString();

                        // When no item row matches, the earlier model, make and description values
                        // stay unchanged.
                        if (Connection.GetResults(sQry, out oRs))
                        {
                            _lModelID = oRs.NZFieldValueInt("ModelID");
                            _strModel = string.IsNullOrEmpty(oRs.NZFieldValueString("ModelDesc")) ? "---" : oRs.FieldValueString("ModelDesc");
                            _strMake = string.IsNullOrEmpty(oRs.NZFieldValueString("MakeDesc")) ? "---" : oRs.FieldValueString("MakeDesc");
                            _strItemDesc = oRs.FieldValueString("ItemDesc");
                            _bItemSerialized = oRs.FieldValueBool("Serialized");
                            _sItem = oRs.FieldValueString("Item");
                            _bModelIsHost = oRs.NZFieldValueBool("ModelIsHost");
                            _bModelIsAccessory = oRs.NZFieldValueBool("ModelIsAccessory");
                            _bModelIsMetered = oRs.NZFieldValueBool("ModelIsMetered");
                        }
                        Connection.CloseResults(oRs);
                    }
                    else
                    {
                        // Clearing the item resets only the model and make text; the description,
                        // item code and model flags keep their old values.
                        _strModel = "---";
                        _strMake = "---";
                    }
                }
            }
        }

        public int ModelID
        {
            get
            {
                return _lModelID;
            }
            set
            {
                _lModelID = value;
            }
        }

        public bool Hosting
        {
            get
            {
                // Passes true, so reading Hosting caches the subcomponent collection even when it
                // is empty. The result is true only when some subcomponent is not marked deleted.
                if (get_Subcomponents(true).CountNonDeleted() == 0)
                    return false;
                return true;
            }
        }

        public bool Attached
        {
            get
            {
                // True only when Load read a non-null ParentID; nothing else in this class changes
                // _lParentID.
                if (ParentID == Basic.IDNull)
                    return false;
                return true;
            }
        }

        public bool SaveBinID
        {
            // When on, Save writes BinID and, for serialized items, also runs the serial lookup
            // that refreshes the bin.
            set
            {
                _bSaveBinID = value;
            }
        }

        public int BinID
        {
            // Write-only. When the serial lookup in Save runs, its result replaces the value set
            // here.
            set
            {
                _lBinID = value;
            }
        }


        public string EquipmentContactPreferredMethod
        {
            get
            {
                string strPreferredMethod = string.Empty;
                // Returns an empty string when no equipment contact is set. Otherwise it joins the
                // contact to its preferred contact method and returns the method text.
                if (EquipmentContactID != Basic.IDNull)
                {
                    if (_EquipmentContactPreferredMethod_lLastEquipmentContactID != EquipmentContactID)
                    {
                        _EquipmentContactPreferredMethod_strLastPreferredMethod = Connection.GetSingleDBValueNZString("cm.ContactMethod", "CMContacts c INNER JOIN CMContactMethods cm ON c.PreferedContactMethodID = cm.ContactMethodID", "c.ContactID = " + EquipmentContactID.ToString());
                    }
                    strPreferredMethod = _EquipmentContactPreferredMethod_strLastPreferredMethod;
                }
                return strPreferredMethod;
            }
        }

        public bool HasTransactionWarranties                //#3386 - warranties
        {
            get
            {
                bool bHasWarranties = false;

                bHasWarranties = false;
                // Reads the field rather than the Warranties getter, so checking does not create
                // an empty collection.
                if (_oWarranties != null && _oWarranties.Count() > 0)
                {
                    bHasWarranties = true;
                }

                return bHasWarranties;
            }
        }

        public CoSHDBFiles DBFiles(bool bEnableInit)
        {
            // Creates the collection on the first call that allows init, using the header ID from
            // Load, and records that files exist. A call without init before that returns null.
            if (_oDBFiles == null && bEnableInit)
            {
                _oDBFiles = new CoSHDBFiles();

                _oDBFiles.InitData(8, this, _lDBFileHeaderID);
                _bHasDBFiles = true;
            }
            return _oDBFiles;
        }
        public CoSHDBFiles DBFiles()
        {
            return DBFiles(true);
        }

        private void LoadContracts(int lEquipmentID, DateTime TransDate, int lContractID)
        {
            // Always builds a new collection, replacing any cached one.
            _oContracts = new CoSCEquipItemContracts();
            _oContracts.InitData(lEquipmentID, TransDate, lContractID);
        }

        /// <summary>
        /// Each call replaces the lease object. The lease is loaded only when a lease ID is known,
        /// so without one the Lease getter returns an empty, unloaded object.
        /// </summary>
        public void LoadLease(ref int lEquipmentID)
        {
            Results oRs = null;

            _oLease = new CoSCContractLease();

            // The LeaseID column is read only when neither a lease ID nor this object's own ID is
            // set yet.
            if (_lLeaseID == Basic.IDNull && _lEquipmentID == Basic.IDNull)
            {
                if (Connection.GetResults("SELECT LeaseID FROM SCEquipments WHERE EquipmentID = " + lEquipmentID.ToString(), out oRs))
                {
                    _lLeaseID = oRs.NZFieldValueInt("LeaseID");
                }
                Connection.CloseResults(oRs);
            }
            if (_lLeaseID != Basic.IDNull)
            {
                _oLease.Load(Basic.IDNull, _lLeaseID, lEquipmentID);
            }
        }

        /// <summary>
        /// Lists the ancestors, not this equipment itself, nearest first. Each parent ID is written
        /// as a space, the ID and a comma. For example, parent 7 whose parent is 3 gives " 7, 3,".
        /// </summary>
        public string GetCommaSepUplineEquips()
        {
            string strList = string.Empty;
            GetUplines(_lEquipmentID, ref strList);
            return strList;
        }

        private void GetUplines(int lEquipID, ref string strList)
        {
            // One query per level. The recursion stops at the first record whose ParentID reads as
            // IDNull.
            int lParentID = Connection.GetSingleDBValueNZInt("ParentID", "SCEquipments", "EquipmentID = " + lEquipID.ToString());
            if (lParentID != Basic.IDNull)
            {
                strList = strList + " " + lParentID.ToString() + ",";
                GetUplines(lParentID, ref strList);
            }
        }

        /// <summary>
        /// Unlike the ID list, this one starts with this equipment's own serial number and then
        /// climbs the parent chain.
        /// </summary>
        public string GetCommaSepUplineSerials()
        {
            string strList = string.Empty;
            GetUplineSerials(_lEquipmentID, ref strList);
            return strList;
        }

        private void GetUplineSerials(int lEquipID, ref string strList)
        {
            int lParentID = Connection.GetSingleDBValueNZInt("ParentID", "SCEquipments", "EquipmentID = " + lEquipID.ToString());
            string strSerialNumber = Connection.GetSingleDBValueNZString("SerialNumber", "SCEquipments", "EquipmentID = " + lEquipID.ToString());
            // Empty serial numbers are skipped. Each other one is quoted by Basic.SQLQuotedString
            // and followed by a comma, so serials A1 and B2 give quoted A1, comma, quoted B2,
            // comma.
            if (strSerialNumber != "")
            {
                strList = strList + Basic.SQLQuotedString(strSerialNumber) + ",";
            }
            if (lParentID != Basic.IDNull)
            {
                GetUplineSerials(lParentID, ref strList);
            }
        }

        /// <summary>
        /// Releases the cached subcomponents, tracking objects and meters, disposing the meters.
        /// The creation flags and the plain fields are not reset, so see TGProperties for what its
        /// getter returns afterwards.
        /// </summary>
        public void Clear()
        {
            ClearSubcomponents();
            ClearTGHistory();
            ClearTGProperties();
            if (_objMeters != null)
            {
                _objMeters.Dispose();
                _objMeters = null;
            }
        }

        public void ClearSubcomponents()
        {
            if (_Subcomponents != null)
            {
                _Subcomponents.Clear();
                _Subcomponents = null;
            }
        }

        public void ClearTGHistory()
        {
            if (_oTGHistoryProperties != null)
            {
                _oTGHistoryProperties.Clear();
                _oTGHistoryProperties = null;
            }
        }

        public void ClearTGProperties()
        {
            if (_oTGProperties != null)
            {
                _oTGProperties.Clear();
                _oTGProperties = null;
            }
        }

        public void SetEntryHeaders()
        {
            Results oRs = null;
            string strQry = string.Empty;

            // Does nothing until history properties exist, for example after a TGHistoryProperties
            // call with an entry type.
            if (_oTGHistoryProperties != null)
            {
                // Title texts come from the string resources under ME_NAME. The values join the
                // current fields, including the "---" fallbacks of Status and Condition.
                _oTGHistoryProperties.TitleHeader1 = Strings.StringGet(ME_NAME, "EquipmentSerial");
                _oTGHistoryProperties.TitleHeader2 = Strings.StringGet(ME_NAME, "Item_Description");
                _oTGHistoryProperties.TitleHeader3 = Strings.StringGet(ME_NAME, "Makemodel");
                _oTGHistoryProperties.TitleHeader4 = Strings.StringGet(ME_NAME, "StatusCondition");

                _oTGHistoryProperties.Header1 = EquipmentNumber + " / " + SerialNumber;
                _oTGHistoryProperties.Header2 = Item + " / " + ItemDesc;
                _oTGHistoryProperties.Header3 = Make + " / " + Model;
                _oTGHistoryProperties.Header4 = Status + " / " + Condition;
                
                // For attached equipment, headers 5 and 6 describe the host. Because the joins are
                // inner, a parent whose item has no model or make returns no row and leaves these
                // headers unset.
                if (ParentID != Basic.IDNull)
                {
                    strQry = "SELECT EquipmentNumber, SerialNumber, i.Item, ItemDesc = i.Description, Make = m.Make, Model = mo.Model ";
                    strQry += "   FROM SCEquipments e";
                    strQry += "   INNER JOIN ICItems i ON i.ItemID = e.ItemID ";
                    strQry += "   INNER JOIN ICModels mo ON mo.ModelID = i.ModelID ";
                    strQry += "   INNER JOIN ICMakes m ON m.MakeID = mo.MakeID ";
                    strQry += "   WHERE e.EquipmentID = " + ParentID.ToString();


                    if (Connection.GetResults(strQry, out oRs))
                    {
                        _oTGHistoryProperties.TitleHeader5 = "Host Number/Serial Number::";
                        _oTGHistoryProperties.Header5 = oRs.FieldValueString("EquipmentNumber") + " / " + oRs.FieldValueString("SerialNumber");
                        // Shows make and model when the host's model name is not empty, and
                        // otherwise item number and description.
                        if(!string.IsNullOrEmpty(oRs.NZFieldValueString("Model")))
                        {
                            _oTGHistoryProperties.TitleHeader6 = "Host Make/Model:";
                            _oTGHistoryProperties.Header6 = oRs.NZFieldValueString("Make") + " / " + oRs.NZFieldValueString("Model");
                        }
                        else
                        {
                            _oTGHistoryProperties.TitleHeader6 = "Host Item Number/Description:";
                            _oTGHistoryProperties.Header6 = oRs.NZFieldValueString("Item") + " / " + oRs.NZFieldValueString("ItemDesc");
                        }
                    }
                    Connection.CloseResults(oRs);
                }
            }
        }

        public CoShTGEntryTypes TGHistoryProperties(int lEntryType_ID, int lHistoryID, bool bDisableGenericNodeCheck)
        {
            CoShTGEntryTypes result = null;
            CoTG oTG = null;
            int lTrackingValueGroupID = Basic.IDNull;

            // A history ID always discards the cached history properties, so each call with one
            // rebuilds them for that record.
            if (lHistoryID != Basic.IDNull)
            {
                /// If the entry type or the history id is passed in and not those of what is being show, need to re-create the properties object
                if (_oTGHistoryProperties != null) _oTGHistoryProperties.Clear();
                _oTGHistoryProperties = null;
                _bCreateTGHistoryPropertiesCalled = false;
            }
            if (_oTGHistoryProperties == null && !_bCreateTGHistoryPropertiesCalled)
            {
                oTG = new CoTG();
                // With neither an entry type nor a history ID, nothing is built and the creation
                // flag stays clear. The call then returns only what an earlier call created.
                if (lEntryType_ID == Basic.IDNull && lHistoryID == Basic.IDNull)
                {
                    _oTGHistoryProperties = null;
                }
                else
                {
                    if (lEntryType_ID == Basic.IDNull)
                    {
                        if (lHistoryID != Basic.IDNull)
                        {
                            // Only a history ID opens that stored history entry in view mode. Save
                            // writes history only in edit mode, so this entry is not saved again.
                            _oTGHistoryProperties = oTG.CreateEntryType(3, Consts.DialogOpenMode.View, Basic.IDNull, Basic.IDNull, Basic.IDNull, Basic.IDNull, Basic.IDNull, lHistoryID, this, this);
                        }
                    }
                    else
                    {
                        /// When the entry type ID is known, check to see that the tracking value group is 
                        /// not known, and if it isn't need to check to see if there is a serial number
                        if (lHistoryID != Basic.IDNull)
                        {
                            // With a history ID, the value group is taken from that history row;
                            // otherwise it stays IDNull.
                            lTrackingValueGroupID = Connection.GetSingleDBValueNZInt("ShTrackingValueGroupID", "SCEquipmentHistory", "SCEquipmentHistoryID = " + lHistoryID.ToString());
                        }
                        // Edit-mode history is linked to the item ID rather than the equipment ID.
                        // Once it is built, later calls that pass only a different entry type
                        // return this cached object unchanged.
                        _oTGHistoryProperties = oTG.CreateEntryType(3, Consts.DialogOpenMode.Edit, lEntryType_ID, lTrackingValueGroupID, Basic.IDNull, 1, _lItemID, Basic.IDNull, this, this);
                    }
                    _bCreateTGHistoryPropertiesCalled = true;
                }
                oTG = null;
            }
            if (_oTGHistoryProperties != null)
            {
                // Hidden entries are returned only when the caller disables the check, as Track
                // does.
                if (bDisableGenericNodeCheck == true)
                {
                    result = _oTGHistoryProperties;
                }
                else if (_oTGHistoryProperties.Hidden)
                {
                    result = null;
                }
                else
                {
                    result = _oTGHistoryProperties;
                }
            }
            return result;
        }

        public CoShTGEntryTypes TGHistoryProperties(int lEntryType_ID, int lHistoryID)
        {
            return TGHistoryProperties(lEntryType_ID, lHistoryID, false);
        }

        public CoShTGEntryTypes TGHistoryProperties(int lEntryType_ID)
        {
            return TGHistoryProperties(lEntryType_ID, Basic.IDNull, false);
        }

        public CoShTGEntryTypes TGHistoryProperties()
        {
            return TGHistoryProperties(Basic.IDNull, Basic.IDNull, false);
        }

        /// <summary>
        /// Turns the loaded object into an unsaved copy, so the next Save inserts a new row.
        /// Customer, item, address and most other fields are kept.
        /// </summary>
        public void SetAsCopy()
        {
            // Reading TGProperties and the meters here, while the old ID is still set, loads them
            // for the source equipment. That is why these steps must come before the ID is
            // cleared.
            if (TGProperties != null)
            {
                // Marks the tracking properties dirty so that Save writes them under the new ID.
                TGProperties.MakeDirty = true;
            }

            if (get_Meters() != null)
            {
                get_Meters().SetAsCopy();
            }

            // Fields that cannot be shared with the source are cleared: ID, serial number, bin,
            // status, condition, last meter reading, note, and network addresses.
            _lEquipmentID = Basic.IDNull;
            EquipmentNumber = "(Next)";
            SerialNumber = "";
            SerialNumberID = Basic.IDNull;
            SerialNumberIDLocked = false;
            _bIsMetered = false;
            _lBinID = Basic.IDNull;
            _strWarehouse = "---";
            _strBin = "---";
            Status = "---";
            StatusID = Basic.IDNull;
            Condition = "";
            ConditionID = Basic.IDNull;
            MostRecentDefaultMeterReadingDisplay = "";
            MostRecentDefaultMeterReadingDate = Basic.DateNull;
            NoteID = Basic.IDNull;
            NoteFlag = 0;
            MACAddress = string.Empty;
            IPAddress = string.Empty;
        }

        /// <summary>
        /// Fills an empty record from the branch when the branch has a customer, and returns
        /// whether it did. That customer becomes the customer, bill-to and location; technician,
        /// territory, address and bill code come from the branch as well.
        /// </summary>
        private bool FillCompanyCustomerValues(ref int lBranchID)
        {
            bool result = false;

            if (CoDBUtilities.cocn.GL.Branches.GetBranch(lBranchID).CustomerID != Basic.IDNull)
            {
                EquipmentNumber = "(Next)";
                CustomerID = CoDBUtilities.cocn.GL.Branches.GetBranch(lBranchID).CustomerID;
                BillToID = CoDBUtilities.cocn.GL.Branches.GetBranch(lBranchID).CustomerID;
                LocationID = CoDBUtilities.cocn.GL.Branches.GetBranch(lBranchID).CustomerID;
                TechnicianID = CoDBUtilities.cocn.GL.Branches.GetBranch(lBranchID).DefaultTechnicianID;
                TerritoryID = CoDBUtilities.cocn.GL.Branches.GetBranch(lBranchID).DefaultTerritoryID;
                Address = CoDBUtilities.cocn.GL.Branches.GetBranch(lBranchID).Address;
                City = CoDBUtilities.cocn.GL.Branches.GetBranch(lBranchID).City;
                State = CoDBUtilities.cocn.GL.Branches.GetBranch(lBranchID).State;
                Zip = CoDBUtilities.cocn.GL.Branches.GetBranch(lBranchID).Zip;
                Country = CoDBUtilities.cocn.GL.Branches.GetBranch(lBranchID).Country;
                BillCodeID = CoDBUtilities.cocn.GL.Branches.GetBranch(lBranchID).BillCodeID;
                UnReviewed = true;
                Active = true;

                // Takes the branch ID from the branch record that GetBranch returned, not from the
                // argument.
                _lBranchID = CoDBUtilities.cocn.GL.Branches.GetBranch(lBranchID).BranchID;
                result = true;
            }
            else
            {
                result = false;
            }

            return result;
        }

        /// <summary>
        /// Has two modes. Company-customer mode sets defaults without reading the database.
        /// Otherwise every field is copied from the SC_GetEquipment procedure. The result is true
        /// in both modes, even when no row comes back, so a fresh object then keeps an IDNull ID.
        /// </summary>
        public bool Load(int lEquipmentID, bool bInitToCompanyCustomer)
        {
            bool result = false;
            string sQry = string.Empty;

            Results oRs = null;
            Command oCommand = null;

            result = true;
            _bInitCompanyCustomer = bInitToCompanyCustomer;
            _lDBFileHeaderID = 1;
            // While this flag is set, the ItemID setter only stores the ID; the model and make
            // columns are copied from the procedure result below instead.
            _bLoadingData = true;

            if (bInitToCompanyCustomer)
            {
                // ResetModelDefaultValues works from the model ID already in _lModelID, so callers
                // must set ItemID or ModelID before calling Load in this mode.
                ResetModelDefaultValues();
                SetDefaults();
                UnReviewed = true;
                // A new record in this mode must find its serial number in inventory when Save
                // runs.
                _bGetSerialNumberIDOnSave = true;
                return true;
            }
            else
            {
                oCommand = new Command();
                oCommand.SetProcedure("SC_GetEquipment", 1);
                oCommand.AddID("@v_iEquipmentID", lEquipmentID);
                if (Connection.ExecuteCommandWithRs(oCommand, out oRs))
                {
                    _lEquipmentID = oRs.FieldValueInt("EquipmentID");
                    _lParentID = oRs.NZFieldValueInt("ParentID");
                    _lCachedParentID = oRs.NZFieldValueInt("ParentID");
                    EquipmentNumber = oRs.FieldValueString("EquipmentNumber");
                    ItemID = oRs.FieldValueInt("ItemID");
                    _strModel = oRs.FieldValueString("Model");
                    _strMake = oRs.FieldValueString("Make");
                    _strItemDesc = oRs.FieldValueString("ItemDesc");
                    _bItemSerialized = oRs.FieldValueBool("Serialized");
                    _sItem = oRs.FieldValueString("Item");
                    CustomerID = oRs.FieldValueInt("CustomerID");
                    BillToID = oRs.FieldValueInt("BillToID");
                    BillCodeID = oRs.NZFieldValueInt("BillCodeID");
                    LocationID = oRs.NZFieldValueInt("LocationID");
                    SerialNumber = oRs.FieldValueString("SerialNumber");
                    SerialNumberID = oRs.NZFieldValueInt("SerialNumberID");
                    SerialNumberIDLocked = oRs.FieldValueBool("SerialNumberIDLocked");
                    SLACodeID = oRs.NZFieldValueInt("SLACodeID");
                    PriorityID = oRs.NZFieldValueInt("PriorityID");
                    PriorityWeight = oRs.FieldValueDouble("PriorityWeight");
                    TerritoryID = oRs.FieldValueInt("TerritoryID");
                    TechnicianID = oRs.FieldValueInt("TechnicianID");
                    LocationID = oRs.NZFieldValueInt("LocationID");
                    Address = oRs.FieldValueString("Address");
                    City = oRs.FieldValueString("City");
                    State = oRs.FieldValueString("State");
                    Zip = oRs.FieldValueString("Zip");
                    Country = oRs.FieldValueString("Country");
                    Location = oRs.NZFieldValueString("Location");
                    OfficeOpen = oRs.NZFieldValueDateTime("OfficeOpen");
                    OfficeClose = oRs.NZFieldValueDateTime("OfficeClose");
                    WarrantyDate = oRs.NZFieldValueDateTime("WarrantyDate");
                    EquipmentContactID = oRs.NZFieldValueInt("EquipmentContactID");
                    // Assigned through the property, so any cached ship-to contact from before is
                    // dropped.
                    ShipToContactID = oRs.NZFieldValueInt("ShipToContactID");
                    Contact = oRs.FieldValueString("Contact");
                    ContactPhone = oRs.FieldValueString("ContactPhone");
                    ContactFax = oRs.FieldValueString("ContactFax");
                    DecisionContactID = oRs.NZFieldValueInt("DecisionContactID");
                    DecisionMaker = oRs.FieldValueString("DecisionMaker");
                    DecisionMakerPhone = oRs.FieldValueString("DecisionMakerPhone");
                    DecisionMakerFax = oRs.FieldValueString("DecisionMakerFax");
                    MeterContactID = oRs.NZFieldValueInt("MeterContactID");
                    PMDateInterval = oRs.NZFieldValueInt("PMDateInterval");
                    PMDateDue = oRs.NZFieldValueDateTime("PMDateDue");
                    InstallDate = oRs.NZFieldValueDateTime("InstallDate");
                    PMUseMeter = oRs.FieldValueBool("PMUseMeter");
                    PMUseDate = oRs.FieldValueBool("PMUseDate");
                    Remarks = oRs.FieldValueString("Remarks");
                    StatusID = oRs.NZFieldValueInt("StatusID");
                    ConditionID = oRs.NZFieldValueInt("ConditionID");
                    CurrentStatusHistoryID = oRs.NZFieldValueInt("CurrentStatusHistoryID");
                    MostRecentMeterID = oRs.NZFieldValueInt("MostRecentDefaultMeterReadingID");
                    Active = oRs.FieldValueBool("Active");
                    AllowAutoMeterRequests = (oRs.NZFieldValueBool("AllowAutoMeterRequests"));
                    Condition = oRs.NZFieldValueString("Condition");
                    Status = oRs.NZFieldValueString("Status");
                    MostRecentDefaultMeterReadingDisplay = oRs.NZFieldValueString("MostRecentDefaultMeterReadingDisplay");
                    MostRecentDefaultMeterReadingDate = oRs.NZFieldValueDateTime("MostRecentDefaultMeterReadingDate");
                    UnReviewed = oRs.FieldValueBool("UnReviewed");
                    BranchID = (oRs.NZFieldValueInt("BranchID"));
                    _bModelIsHost = oRs.FieldValueBool("ModelIsHost");
                    _bModelIsAccessory = oRs.FieldValueBool("ModelIsAccessory");
                    _lBinID = oRs.NZFieldValueInt("BinID");
                    _strWarehouse = oRs.FieldValueString("Warehouse");
                    _strBin = oRs.FieldValueString("Bin");
                    _lLeaseID = oRs.NZFieldValueInt("LeaseID");
                    ModelID = oRs.NZFieldValueInt("ModelID");
                    _bIsMetered = oRs.FieldValueBool("IsMetered");
                    _bRequireMeteronServiceCalls = oRs.FieldValueBool("RequireMeteronServiceCalls");
                    _bEinfoEnabled = oRs.FieldValueBool("EinfoEnabled");
                    _bUseModelCBCAParams = oRs.NZFieldValueBool("UseModelCBCAParams");
                    _iCallAlertNoCalls = oRs.NZFieldValueInt("CANoCalls");
                    _iCallAlertNoClicks = oRs.NZFieldValueInt("CANoClicks");
                    _iCallAlertNoDays = oRs.NZFieldValueInt("CANoDays");
                    _iCallBackNoDays = oRs.NZFieldValueInt("CBNoDays");
                    _iCallBackNoClicks = oRs.NZFieldValueInt("CBNoClicks");
                    _dNextMeterReading = oRs.NZFieldValueDateTime("NextMeterReading");
                    _lMeterReadingCycleID = oRs.NZFieldValueInt("MeterReadingCycleID");
                    _bUseContractOverageCycle = oRs.FieldValueBool("UseContractOverageCycle");
                    // Replaces the initial 1 with the stored header ID, which the file methods use
                    // later.
                    _lDBFileHeaderID = oRs.FieldValueInt("DBFileHeaderID");
                    LastMeterRequest = oRs.NZFieldValueDateTime("LastMeterRequest");
                    _lOnSiteWarehouseID = oRs.NZFieldValueInt("OnSiteWarehouseID");
                    _lNoteID = oRs.NZFieldValueInt("NoteID");
                    _lNoteFlag = oRs.FieldValueInt("NoteFlag");
                    IPAddress = oRs.FieldValueString("IPAddress");
                    MACAddress = oRs.FieldValueString("MACAddress");
                    ItemContractBaseDistributionCodeID = oRs.NZFieldValueInt("ContractBaseDistributionCodeID");
                }

                Connection.CloseResults(oRs);
                oCommand = null;
            }
            _bLoadingData = false;
            return result;
        }

        public bool Load(int lEquipmentID)
        {
            return Load(lEquipmentID, false);
        }

        /// <summary>
        /// Runs the SC_Equipments_Merge procedure inside its own transaction, once in verify mode
        /// or for real. The procedure's message rows come back to the caller in oResultSet, and its
        /// severity comes back in nErrSeverity, which is also passed in.
        /// </summary>
        public bool Merge(int lMergeID, int lMergeIntoID, bool bVerifyMode, ref Results oResultSet, ref int nErrSeverity)
        {
            bool result = false;

            bool bTransStarted = false;
            Command oCommand = null;

            try
            {
                result = false;

                Connection.BeginTrans("CoSCEquipment.Merge", ref bTransStarted);

                oCommand = new Command();
                oCommand.SetProcedure("SC_Equipments_Merge", 5);
                oCommand.AddID("@vi_MergeID", lMergeID);
                oCommand.AddID("@vi_MergeIntoID", lMergeIntoID);
                oCommand.AddBool("@vb_VerifyMode", bVerifyMode);
                oCommand.AddString("@vs_User", Common.AppUserName, 10);
                oCommand.AddInt("@ri_Msg_Severity", nErrSeverity, Command.ParameterDirection.ReturnOutput);
                Connection.ExecuteCommandWithRs(oCommand, out oResultSet);
                nErrSeverity = oCommand.NZParameterInt("@ri_Msg_Severity");

                // In verify mode, success means no message rows. For a real merge, it also counts
                // as success when rows exist but the severity is not 1. For example, verify mode
                // with two message rows gives false.
                if (bVerifyMode)
                {
                    result = !(oResultSet.HasMoreRecords());
                }
                else
                {
                    result = !(oResultSet.HasMoreRecords()) || nErrSeverity != 1;
                }

                oCommand = null;

                // The transaction is committed in verify mode as well.
                Connection.CommitTrans("CoSCEquipment.Merge", ref bTransStarted);
            }
            finally
            {
                // Rollback runs only while bTransStarted is still set, which is the case when an
                // exception leaves the try block before CommitTrans.
                if (bTransStarted)
                {
                    Connection.RollbackTrans("CoSCEquipment.Merge", bTransStarted);
                }
            }
            return result;
        }

        /// <summary>
        /// Copies model defaults onto this equipment. These are the model's inherited tracking
        /// config, its priority, and, for metered models on equipment not yet metered in the
        /// database, its meters and meter settings. Nothing happens when there is no model ID.
        /// </summary>
        public void ResetModelDefaultValues()
        {
            Results oRs = null;
            double dblIDVal = 0;
            string strTextVal = string.Empty;
            string sQry = string.Empty;
            int lAttributeID = Basic.IDNull;

            if (_lModelID != Basic.IDNull)
            {
                // Asks Sh_TGInheritValue for the model's inherited value. Only the numeric value
                // is used, at the end, as a tracking config ID.
                TG_InheritValue(ref dblIDVal, ref strTextVal, ref lAttributeID, _lModelID, 3, 7);
                // Replaces any cached meters with a new empty collection, even when the model is
                // not metered. From then on IsMetered counts this collection instead of the stored
                // flag.
                _objMeters = new CoMTMeters();
                sQry = " SELECT RequireMeteronServiceCalls, PriorityID, PriorityWeight, IsMetered "
                + " FROM ICModels m "
                + " Where m.ModelID = " + _lModelID.ToString();

                if (Connection.GetResults(sQry, out oRs))
                {
                    //Once a model indicates this as a flag, it seems to indicate to all equipment this onwards... but not the models this uses
                    _bModelIsMetered = oRs.FieldValueBool("IsMetered");
                    if (IsModelMetered && !(IsMeteredInDB))
                    {
                        // Model meters decide PMUseMeter and are then turned into meters for this
                        // equipment, which Save writes through SaveMeter.
                        _objMeters.LoadModelMeters(ModelID, true);
                        PMUseMeter = _objMeters.DoPMByClicks();
                        _objMeters.ChangeToEquipmentMeters();
                        _bRequireMeteronServiceCalls = oRs.NZFieldValueBool("RequireMeteronServiceCalls");
                    }

                    // Priority and weight are copied from the model whether or not it is metered.
                    PriorityID = oRs.NZFieldValueInt("PriorityID");
                    PriorityWeight = oRs.NZFieldValueDouble("PriorityWeight");
                }
                Connection.CloseResults(oRs);

                // For example, an inherited value of 15.0 sets TrackingConfigID to 15. The flag is
                // set first so that the TGProperties getter does not build its own properties
                // alongside.
                if (dblIDVal > 0)
                {
                    _bCreateTGPropertiesCalled = true;
                    TrackingConfigID = System.Convert.ToInt32(dblIDVal);
                }
            }
        }

        /// <summary>
        /// Validates the record, then writes the row and its children in one transaction and
        /// returns the equipment ID. It returns IDNull when a tracked transaction has nothing to
        /// track. Validation errors throw before the transaction starts, so they write nothing.
        /// </summary>
        public int Save(int ltest, DateTime dtTransActionDate, string sTransactionReference, int lTransactionPeriod, int lTransactionTypeID, string sTransactionSubReference, int lTransactionID, bool bSaveSubCompHist, int lTransactionDetailID)
        {
            string strQry = string.Empty;
            bool bTransStarted = false;
            Results oRs = null;
            bool bNoDups = false;
            CoTG oTG;
            CoSCEquipmentSubComponent oSubComponent = null;
            bool bNewEquipmentRecord = false;
            SQLStatement oSqlStatement = null;
            bool bTrackedTransaction = false;

            try
            {
                // A transaction type marks this as a tracked save. It needs history properties
                // (see Track); without them the method returns IDNull and writes nothing.
                if (lTransactionTypeID != Basic.IDNull)
                {
                    if (!(Track))
                    {
                        return Basic.IDNull;
                    }
                    bTrackedTransaction = true;

                    // A tracked save of equipment that has a branch but no customer first takes
                    // its customer and address values from the branch.
                    if (_lBranchID != Basic.IDNull && CustomerID == Basic.IDNull)
                    {
                        FillCompanyCustomerValues(ref _lBranchID);
                    }

                }

                if (_bItemSerialized)
                {
                    // The lookup prefers a known LookupID and otherwise matches the item and
                    // serial text. A found row sets the ID and bin and forces the bin to be saved.
                    // When no row is found, the save stops with an exception. For example, an
                    // unknown serial on a new company-customer record throws here.
                    if (_bGetSerialNumberIDOnSave || _bInitCompanyCustomer || _bSaveBinID)
                    {
                        if (SerialNumberID != Basic.IDNull)
                        {
                            strQry = "SELECT LookupID, BinID FROM ICSerialNumbers WHERE LookupID = " + SerialNumberID.ToString();
                        }
                        else
                        {
                            strQry = "SELECT LookupID, BinID FROM ICSerialNumbers WHERE ItemID = " + ItemID.ToString() + " AND SerialNumber = " + Basic.SQLQuotedString(SerialNumber);
                        }
                        if (Connection.GetResults(strQry, out oRs))
                        {
                            SerialNumberID = oRs.NZFieldValueInt("LookupID");
                            _lBinID = oRs.NZFieldValueInt("BinID");
                            if (_bGetSerialNumberIDOnSave || _bInitCompanyCustomer)
                                SerialNumberIDLocked = !(SerialNumberID == Basic.IDNull);
                            _bSaveBinID = true;
                        }
                        Connection.CloseResults(oRs);
                        if (SerialNumberID == Basic.IDNull)
                        {
                            throw new System.ApplicationException("Serial Number not found in inventory!");
                        }
                    }
                    if (SerialNumberID != Basic.IDNull)
                    {
                        //Verify that there is not already anoter equipment in the database for the same item and serial number
                        if (0 < Connection.GetSingleDBValueNZInt("COUNT(*)", "SCEquipments", "ItemID = " + ItemID.ToString() + " AND SerialNumberID = " + SerialNumberID.ToString() + " AND EquipmentID <> " + _lEquipmentID.ToString()))
                        {
                            throw new InformationalException("There is already an equipment of this item type that is linked to this serialized item! : " + SerialNumber);
                        }
                    }
                }

                // The transaction starts only after the checks above, so they need no rollback.
                Connection.BeginTrans("SCEquipmentSave", ref bTransStarted);

                if (_lEquipmentID == Basic.IDNull)
                {
                    bNewEquipmentRecord = true;
                    // Draws counter values until one is not yet used in SCEquipments, and each
                    // draw uses up a counter value. For example, if E100 already exists and E101
                    // does not, the record is saved as E101.
                    if (Consts.IsNextRegCounterKey(EquipmentNumber))
                    {
                        bNoDups = true;
                        while (bNoDups)
                        {
                            EquipmentNumber = Core.GetRegCounterEZ(Core.REG_SUBKEY_ENUM.EQUIPMENT_COUNTER_KEY_ENUM, "EquipmentNumber");
                            strQry = "SELECT 1 FROM SCEquipments WHERE EquipmentNumber = " + Basic.SQLQuotedString(EquipmentNumber);
                            if (!(Connection.GetResults(strQry, out oRs)))
                            {
                                bNoDups = false;
                            }
                            Connection.CloseResults(oRs);
                        }
                    }
                    else
                    {
                        //Verify that it dose not use a default key pointer and is already in  database
                        int nEquipmentID = Connection.GetSingleDBValueNZInt("EquipmentID", "SCEquipments", "EquipmentNumber=" + Basic.SQLQuotedString(EquipmentNumber));
                        // For a new record the own ID is IDNull, so any existing equipment with
                        // this number stops the save.
                        if (nEquipmentID != Basic.IDNull && nEquipmentID != _lEquipmentID)
                        {
                            throw new InformationalException(Strings.MessageStringGet(ME_NAME, "ThisEquipmentIsAlreadyInUse") + ": " + EquipmentNumber);
                        }
                    }
                }

                // One column list serves both INSERT and UPDATE; only the columns added further
                // down depend on the case.
                oSqlStatement = new SQLStatement();
                oSqlStatement.Reset("SCEquipments");

                oSqlStatement.addString("EquipmentNumber", EquipmentNumber);
                oSqlStatement.addInt("ItemID", _lItemID);
                oSqlStatement.addInt("ModelID", _lModelID);
                oSqlStatement.addString("SerialNumber", SerialNumber);
                oSqlStatement.addZNInt("SerialNumberID", SerialNumberID);
                oSqlStatement.addBool("SerialNumberIDLocked", SerialNumberIDLocked);
                oSqlStatement.addInt("CustomerID", CustomerID);
                oSqlStatement.addInt("BillToID", BillToID);
                oSqlStatement.addZNInt("BillCodeID", BillCodeID);
                oSqlStatement.addZNInt("SLACodeID", SLACodeID);
                oSqlStatement.addZNInt("PriorityID", PriorityID);
                oSqlStatement.addDouble("PriorityWeight", PriorityWeight);
                oSqlStatement.addZNInt("LocationID", LocationID);
                oSqlStatement.addString("Address", Address);
                oSqlStatement.addString("City", City);
                oSqlStatement.addString("State", State);
                oSqlStatement.addString("Zip", Zip);
                oSqlStatement.addString("Country", Country);
                oSqlStatement.addString("Location", Location);
                oSqlStatement.addZNDateTime("OfficeOpen", OfficeOpen);
                oSqlStatement.addZNDateTime("OfficeClose", OfficeClose);
                oSqlStatement.addZNDate("InstallDate", InstallDate);
                oSqlStatement.addZNInt("EquipmentContactID", EquipmentContactID);
                oSqlStatement.addZNInt("ShipToContactID", ShipToContactID);
                oSqlStatement.addString("Contact", Contact);
                oSqlStatement.addString("ContactPhone", ContactPhone);
                oSqlStatement.addString("ContactFax", ContactFax);
                oSqlStatement.addZNInt("DecisionContactID", DecisionContactID);
                oSqlStatement.addString("DecisionMaker", DecisionMaker);
                oSqlStatement.addString("DecisionMakerPhone", DecisionMakerPhone);
                oSqlStatement.addString("DecisionMakerFax", DecisionMakerFax);
                oSqlStatement.addZNInt("MeterContactID", MeterContactID);
                oSqlStatement.addZNInt("TerritoryID", TerritoryID);
                oSqlStatement.addZNInt("TechnicianID", TechnicianID);
                oSqlStatement.addZNDate("WarrantyDate", WarrantyDate);
                oSqlStatement.addZNInt("PMDateInterval", PMDateInterval);
                oSqlStatement.addZNDate("PMDateDue", PMDateDue);
                oSqlStatement.addBool("PMUseDate", PMUseDate);
                oSqlStatement.addBool("PMUseMeter", PMUseMeter);
                oSqlStatement.addBool("UnReviewed", UnReviewed);
                oSqlStatement.addBool("Active", Active);
                oSqlStatement.addBool("AllowAutoMeterRequests", AllowAutoMeterRequests);
                oSqlStatement.addZNDate("NextMeterReading", _bUseContractOverageCycle ? Basic.DateNull : _dNextMeterReading);
                oSqlStatement.addZNInt("MeterReadingCycleID", _lMeterReadingCycleID);
                oSqlStatement.addBool("UseContractOverageCycle", _bUseContractOverageCycle);
                oSqlStatement.addInt("BranchID", BranchID);
                oSqlStatement.addString("IPAddress", IPAddress);
                oSqlStatement.addString("MACAddress", MACAddress);
                // AssetID is written only when set, so an update never clears a stored asset link.
                if (AssetID != Basic.IDNull)
                {
                    oSqlStatement.addZNInt("AssetID", AssetID);
                }

                /// Only allow certain fields to be saved
                if (_bSaveBinID)
                {
                    oSqlStatement.addZNInt("BinID", _lBinID);
                }
                /// Only allow certain fields to be saved from tracked transaction
                if (bTrackedTransaction)
                {
                    // Status and condition are written only by tracked saves and only when set, so
                    // a plain save never changes them.
                    if (StatusID != Basic.IDNull)
                    {
                        oSqlStatement.addZNInt("StatusID", StatusID);
                    }
                    if (ConditionID != Basic.IDNull)
                    {
                        oSqlStatement.addZNInt("ConditionID", ConditionID);
                    }
                }

                oSqlStatement.addBool("RequireMeteronServiceCalls", _bRequireMeteronServiceCalls);
                oSqlStatement.addBool("EinfoEnabled", _bEinfoEnabled);
                oSqlStatement.addBool("UseModelCBCAParams", _bUseModelCBCAParams);
                oSqlStatement.addInt("CANoCalls", _iCallAlertNoCalls);
                oSqlStatement.addInt("CANoClicks", _iCallAlertNoClicks);
                oSqlStatement.addInt("CANoDays", _iCallAlertNoDays);
                oSqlStatement.addInt("CBNoDays", _iCallBackNoDays);
                oSqlStatement.addInt("CBNoClicks", _iCallBackNoClicks);
                oSqlStatement.addZNInt("OnSiteWarehouseID", _lOnSiteWarehouseID);
                oSqlStatement.addZNInt("NoteID", _lNoteID);
                oSqlStatement.addPreparedString("LastUpdate", "GETDATE()");
                oSqlStatement.addString("UpdatorID", Common.AppUserName);

                // NoteFlag, Remarks and CreatorID are written only on insert, so on an existing
                // record these columns keep their stored values. The insert returns the new ID,
                // which the child saves below need.
                if (_lEquipmentID == Basic.IDNull)
                {
                    oSqlStatement.addInt("NoteFlag", NoteFlag);
                    oSqlStatement.addString("Remarks", Remarks);
                    oSqlStatement.addString("CreatorID", Common.AppUserName);
                    _lEquipmentID = Connection.ExecuteStatement(oSqlStatement, SQLStatement.StatementType.INSERT, true);
                }
                else
                {
                    oSqlStatement.Where.Append("EquipmentID = [@EquipmentID]");
                    oSqlStatement.Where.addInt("@EquipmentID", _lEquipmentID);
                    Connection.ExecuteStatement(oSqlStatement, SQLStatement.StatementType.UPDATE);
                    bNewEquipmentRecord = false;
                }

                // Reuses the same statement object, after Reset, to point the asset at this
                // equipment.
                if (UpdateEquipmentIDOnAsset && AssetID != Basic.IDNull)
                {
                    oSqlStatement.Reset("GLAssets");
                    oSqlStatement.addInt("EquipmentID", _lEquipmentID);
                    oSqlStatement.Where.Append("AssetID = [@AssetID]");
                    oSqlStatement.Where.addInt("@AssetID", AssetID);
                    Connection.ExecuteStatement(oSqlStatement, SQLStatement.StatementType.UPDATE);
                }

                // Children are saved only after the row exists, because each needs _lEquipmentID.
                if (_oSalesMessage != null)
                {
                    _oSalesMessage.Save(_lEquipmentID);
                }
                if (_oServiceMessage != null)
                {
                    _oServiceMessage.Save(_lEquipmentID);
                }

                if (_objMeters != null)
                {
                    _objMeters.SaveMeter(_lEquipmentID);
                }

                //need to save the new posterity after we save header info (not based on parent changes)
                if (get_Subcomponents() != null)
                {
                    // The posterity list is the subcomponent ID list from GetCommaSepEquips with
                    // this equipment's ID added at the end. It is stored under the parent when
                    // this equipment is attached, and otherwise under this equipment.
                    if (_lParentID != Basic.IDNull)
                    {
                        /// In some processes above, there is chance that one in EquipmentPosterity doesn't reflect mine.
                        /// Especially in, for subcomponents in between, SCEquipmentSubComponent.Save will not be called to 
                        /// maintain posterity, so have to call this.
                        if (get_Subcomponents() != null && get_Subcomponents().Count > 0)
                        {
                            SCLibrary.UpdateEquipmentPosterity(_lParentID, get_Subcomponents().GetCommaSepEquips() + _lEquipmentID.ToString());
                        }
                    }
                    else
                    {
                        if (get_Subcomponents() != null && get_Subcomponents().Count > 0)
                        {
                            SCLibrary.UpdateEquipmentPosterity(_lEquipmentID, get_Subcomponents().GetCommaSepEquips() + _lEquipmentID.ToString());
                        }
                    }
                }

                // Marks history as created so that later TGHistoryProperties calls without IDs do
                // not build a new set after this save.
                _bCreateTGHistoryPropertiesCalled = true;
                // Custom properties are saved only when enabled and built for this object. When
                // the getter yields nothing, the tracking config link for this equipment is set to
                // IDNull.
                if (CoDBUtilities.ClientRegistry.EnableCustomProperties && _bCreateTGPropertiesCalled)
                {
                    if (TGProperties != null)
                    {
                        TGProperties.Parent = this;
                        TGProperties.Save();
                    }
                    else
                    {
                        oTG = new CoTG();
                        oTG.UpdateTrackingConfigLink(Basic.IDNull, _lEquipmentID, 4);
                        oTG = null;
                    }
                }

                /// NOW SAVE THE HISTORY, as it is dependant on the Link ID being set (_lEquipmentID)
                if (_oTGHistoryProperties != null && _oTGHistoryProperties.OpenMode == Consts.DialogOpenMode.Edit)
                {
                    // Stamps the transaction details of this save onto the history entry before
                    // writing it.
                    _oTGHistoryProperties.TransactionDate = dtTransActionDate;
                    _oTGHistoryProperties.TransActionPeriod = lTransactionPeriod;
                    _oTGHistoryProperties.TransActionReference = sTransactionReference;
                    _oTGHistoryProperties.TransactionSubReference = sTransactionSubReference;
                    _oTGHistoryProperties.TransActionReferenceID = lTransactionID;
                    _oTGHistoryProperties.TransActionTypeID = lTransactionTypeID;
                    _oTGHistoryProperties.Save(true);
                }

                // Warranties receive the new ID and the transaction references, and are written in
                // the same transaction as the row.
                if (HasTransactionWarranties)                   // #3386 - warranties
                {
                    _oWarranties.EquipmentID = _lEquipmentID;
                    _oWarranties.TransActionTypeID = lTransactionTypeID;
                    _oWarranties.Reference = sTransactionReference;
                    _oWarranties.SubReference = sTransactionSubReference;
                    _oWarranties.TransactionID = lTransactionID;
                    _oWarranties.TransactionDetailID = lTransactionDetailID;
                    _oWarranties.Save(CoICTransactionWarrantyGroup.enumWarrantySaveLocation.WARRANTY_SAVELOCATION_ICTRANSACTIONWARRANTIES);
                }

                Connection.CommitTrans("SCEquipmentSave", ref bTransStarted);
                return _lEquipmentID;
            }
            finally
            {
                if (bTransStarted)
                {
                    // After a failure, a record that was inserted in this call gets its ID cleared
                    // again, since the rollback removes the row; a retry therefore inserts again.
                    if (bNewEquipmentRecord)
                    {
                        _lEquipmentID = Basic.IDNull;
                    }
                    Connection.RollbackTrans("SCEquipmentSave", bTransStarted);
                }
            }
        }

        /// <summary>
        /// The overloads below fill the missing arguments with defaults. This one passes 0 as
        /// detail ID, while the shorter ones pass IDNull.
        /// </summary>
        public int Save(int ltest, DateTime dtTransActionDate, string sTransactionReference, int lTransactionPeriod, int lTransactionTypeID, string sTransactionSubReference, int lTransactionID, bool bSaveSubCompHist)
        {
            return Save(ltest, dtTransActionDate, sTransactionReference, lTransactionPeriod, lTransactionTypeID, sTransactionSubReference, lTransactionID, bSaveSubCompHist, 0);
        }

        public int Save(int ltest, DateTime dtTransActionDate, string sTransactionReference, int lTransactionPeriod, int lTransactionTypeID, string sTransactionSubReference, int lTransactionID)
        {
            return Save(ltest, dtTransActionDate, sTransactionReference, lTransactionPeriod, lTransactionTypeID, sTransactionSubReference, lTransactionID, false, Convert.ToInt32(Basic.IDNull));
        }

        public int Save(int ltest, DateTime dtTransActionDate, string sTransactionReference, int lTransactionPeriod, int lTransactionTypeID, string sTransactionSubReference)
        {
            return Save(ltest, dtTransActionDate, sTransactionReference, lTransactionPeriod, lTransactionTypeID, sTransactionSubReference, Basic.IDNull, false, Convert.ToInt32(Basic.IDNull));
        }

        public int Save(int ltest, DateTime dtTransActionDate, string sTransactionReference, int lTransactionPeriod, int lTransactionTypeID)
        {
            return Save(ltest, dtTransActionDate, sTransactionReference, lTransactionPeriod, lTransactionTypeID, "", Basic.IDNull, false, Convert.ToInt32(Basic.IDNull));
        }

        public int Save(int ltest, DateTime dtTransActionDate, string sTransactionReference, int lTransactionPeriod)
        {
            return Save(ltest, dtTransActionDate, sTransactionReference, lTransactionPeriod, Basic.IDNull, "", Basic.IDNull, false, Convert.ToInt32(Basic.IDNull));
        }

        public int Save(int ltest, DateTime dtTransActionDate, string sTransactionReference)
        {
            return Save(ltest, dtTransActionDate, sTransactionReference, 0, Basic.IDNull, "", Basic.IDNull, false, Convert.ToInt32(Basic.IDNull));
        }

        public int Save(int ltest, DateTime dtTransActionDate)
        {
            return Save(ltest, dtTransActionDate, "", 0, Basic.IDNull, "", Basic.IDNull, false, Convert.ToInt32(Basic.IDNull));
        }

        public int Save(int ltest)
        {
            return Save(ltest, Basic.DateNull, "", 0, Basic.IDNull, "", Basic.IDNull, false, Convert.ToInt32(Basic.IDNull));
        }

        /// <summary>
        /// No date, no references, period 0 and no transaction type, so this is an untracked save
        /// that never writes status or condition.
        /// </summary>
        public int Save()
        {
            return Save(0, Basic.DateNull, "", 0, Basic.IDNull, "", Basic.IDNull, false, Convert.ToInt32(Basic.IDNull));
        }

        /// <summary>
        /// Finds, for this equipment, the active contract with the earliest overage start date. It
        /// returns the overage period from the last billing date to the day before the next billing
        /// date. For example, billing on day 1 with next billing on day 31 gives days 1 to 30. On
        /// false the ref arguments stay unchanged.
        /// </summary>
        public bool GetNextContractOverageDates(
                  int lEquipID,
                  ref string strContractNumber,
                  ref DateTime dOverageFromDate,
                  ref DateTime dOverageToDate)
        {
            bool b = false;
            Results rs = null;
            SQLString q = new SQLString();
            q.Append("SELECT TOP 1 c.ContractNumber, c.OverageLastBillingDate [OverageFromDate], DATEADD(d,-1,c.OverageNextBillingDate) [OverageToDate] ");
            q.Append("FROM SCContracts c ");
            q.Append(" INNER JOIN SCContractDetails cd ON cd.ContractID = c.ContractID ");
            q.Append(" WHERE cd.EquipmentID = [@EquipmentID] AND c.OverageLastBillingDate IS NOT NULL AND c.OverageNextBillingDate IS NOT NULL ");
            // Contracts and contract lines without an expiry or end date count as current; dated
            // ones must end after now.
            q.Append("     AND ISNULL(c.ExpDate, DATEADD(d,1,GETDATE())) > GETDATE() AND ISNULL(cd.EndDate, DATEADD(d,1,GETDATE())) > GETDATE() AND c.Active = 1 ");
            q.Append(" ORDER BY c.OverageLastBillingDate ASC ");
            q.addInt("@EquipmentID", lEquipID);

            if (Connection.ExecuteSQLStringWithRs(q, out rs))
            {
                strContractNumber = rs.FieldValueString("ContractNumber");
                dOverageFromDate = rs.FieldValueDateTime("OverageFromDate");
                dOverageToDate = rs.FieldValueDateTime("OverageToDate");
                b = true;
            }
            else
            {
                b = false;
            }

            Connection.CloseResults(rs);
            return b;
        }

        /// <summary>
        /// Exact match on equipment number with a parameterized query. It returns the first row's
        /// ID, or IDNull when nothing matches.
        /// </summary>
        public static int GetIDForNumber(string sEquipment)
        {
            Results oRsLookUp = null;

            try
            {
                SQLString q = new SQLString();
                q.Append(" SELECT EquipmentID ");
                q.Append(" FROM SCEquipments ");
                q.Append(" WHERE EquipmentNumber = [@Equipment]");
                q.addString("@Equipment", sEquipment);

                if (Connection.ExecuteSQLStringWithRs(q, out oRsLookUp))
                {
                    return oRsLookUp.FieldValueID("EquipmentID");
                }
                else
                {
                    return Basic.IDNull;
                }
            }
            finally
            {
                // Runs on both returns, so the result set is closed whether or not a row was
                // found.
                Connection.CloseResults(oRsLookUp);
            }
        }

        /// <summary>
        /// Matches serial number, model name and make name together, through the model stored on
        /// the equipment row rather than on its item.
        /// </summary>
        public static int GetIDForMakeModelSerial(string sMake, string sModel, string sSerialNumber)
        {
            Results oRsLookUp = null;

            try
            {
                SQLString q = new SQLString();
                q.Append(" SELECT e.EquipmentID ");
                q.Append(" FROM SCEquipments e ");
                q.Append("		INNER JOIN ICModels mo ON mo.ModelID = e.ModelID ");
                q.Append("		INNER JOIN ICMakes ma ON ma.MakeID = mo.MakeID ");
                q.Append(" WHERE e.SerialNumber = [@SerialNumber] AND mo.Model = [@Model] AND ma.Make = [@Make]");
                q.addString("@SerialNumber", sSerialNumber);
                q.addString("@Model", sModel);
                q.addString("@Make", sMake);

                if (Connection.ExecuteSQLStringWithRs(q, out oRsLookUp))
                {
                    return oRsLookUp.FieldValueID("EquipmentID");
                }
                else
                {
                    return Basic.IDNull;
                }
            }
            finally
            {
                Connection.CloseResults(oRsLookUp);
            }
        }

        /// <summary>
        /// Builds the listing query with numbers and names in place of IDs. Because the joins to
        /// item, customers, territory, technician and branch are inner, equipment missing any of
        /// these is left out of the list.
        /// </summary>
        public static string GetQuery(bool bNoResults)
        {
            System.Text.StringBuilder q = new System.Text.StringBuilder();
            q.Append(@"
SELECT EquipmentNumber, Item, SerialNumber, CustomerNumber = c.CustomerNumber, 
BillToCustomerNumber = c1.CustomerNumber, BillCodeMajor [BillCode], 
SLACode = sla.SLACode, LocationCustomer = loc.CustomerNumber, e.Address, e.City, e.State, e.Zip, e.Country, LocationNotes = e.Location, 
InstallDate, ContactNumber = cm1.ContactNumber, DecisionMakerContactNumber = cm2.ContactNumber, 
cm3.ContactNumber [MeterContactNumber], cm4.ContactNumber [ShippingContact],
Territory, Technician=a.AgentNumber, 
et.EntryName [Status], cond.ConditionName [Condition], WarrantyDate , WarrantyMeter, PMMeterInterval, PMMeterDue, PMDateInterval, PMDateDue, PMUseMeter, PMUseDate, e.IPAddress, e.MACAddress, Branch = b.BranchNumber, e.Active 
FROM SCEquipments e 
    INNER JOIN ICItems i ON e.ItemID = i.ItemID
    LEFT JOIN CMContacts cm1 ON e.EquipmentContactID = cm1.ContactID
    LEFT JOIN CMContacts cm2 ON e.DecisionContactID = cm2.ContactID
    LEFT JOIN CMContacts cm3 ON e.MeterContactID = cm3.ContactID
    LEFT JOIN CMContacts cm4 ON e.ShipToContactID = cm4.ContactID
    INNER JOIN ARCustomers c ON e.CustomerID = c.CustomerID
    INNER JOIN ARCustomers c1 ON e.BillToID = c1.CustomerID
    LEFT JOIN SCBillCodes bc ON e.BillCodeID = bc.BillCodeID
    INNER JOIN SCTerritories t ON e.TerritoryID = t.TerritoryID
    INNER JOIN SHAgents a ON e.TechnicianID = a.AgentID
    LEFT JOIN ARCustomers loc ON e.LocationID = loc.CustomerID 
    INNER JOIN GLBranches b ON b.BranchID = c.BranchID
    LEFT JOIN SCEquipmentConditions cond ON cond.SCEquipmentConditionID = e.ConditionID
    LEFT JOIN SHEntryTypes et ON et.SHEntryTypeID = e.StatusID
    LEFT JOIN SCSLACodes sla ON e.SLACodeID = sla.SLACodeID");
            // Filters to EquipmentID -1, for callers that want the column layout with no results.
            if (bNoResults)
            {
                q.Append(" WHERE e.EquipmentID = -1 ");
            }
            q.Append(" ORDER BY EquipmentNumber");
            return q.ToString();
        }

        public static bool ValidateIPAddressFormat(string sIP)
        {
            System.Net.IPAddress ip = null;

            try
            {
                if (sIP.Length >= 7)
                {
                    try
                    {
                        ip = System.Net.IPAddress.Parse(sIP);
                    }
                    catch (System.Exception)
                    {
                        return false;
                    }
                }
            }
            catch (System.Exception)
            {
                return false;
            }

            if (ip == null)
            {
                return sIP.Length <= 0;
            }
            else
            {
                return true;
            }
        }

        public static Boolean ValidateMACAddressFormat(string sMAC)
        {
            string macFormatted = "";
            // Six hex pairs, each separator ':' or '-' and chosen per group, so mixed separators
            // pass. A full match is 17 characters, for example 00-1A-2B-3C-4D-5E. An empty string
            // also counts as valid.
            System.Text.RegularExpressions.Regex regEx = new System.Text.RegularExpressions.Regex("^([0-9a-fA-F][0-9a-fA-F][:-]){5}([0-9a-fA-F][0-9a-fA-F])$",
                                        System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            System.Text.RegularExpressions.Match m = regEx.Match(sMAC);
            macFormatted = m.Groups[0].Value;

            if (sMAC.Length == 0 || macFormatted.Length == 17)
            {
                return true;
            }

            // The other accepted form is three groups of four hex digits, 14 characters in a full
            // match, for example 001A:2B3C:4D5E.
            regEx = new System.Text.RegularExpressions.Regex("^([0-9a-fA-F][0-9a-fA-F][0-9a-fA-F][0-9a-fA-F][:-]){2}([0-9a-fA-F][0-9a-fA-F][0-9a-fA-F][0-9a-fA-F])$",
                                        System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            System.Text.RegularExpressions.Match m2 = regEx.Match(sMAC);
            macFormatted = m2.Groups[0].Value;
            return macFormatted.Length == 14;
        }

        #region Private Attributes



        /// <summary>
        /// Section name used to look up resource strings for this class.
        /// </summary>
        const string ME_NAME = "CoSCEquipment";
        bool _bItemSerialized = false;
        /// <summary>
        /// Set by Load in company-customer mode. Save then runs the serial lookup and locks a found
        /// serial ID.
        /// </summary>
        bool _bInitCompanyCustomer = false;
        bool _bGetSerialNumberIDOnSave = false;
        /// <summary>
        /// While true, the ItemID setter skips its item query. Load sets it for the duration of the
        /// row copy.
        /// </summary>
        bool _bLoadingData = false;
        bool _bModelIsHost = false;
        bool _bModelIsAccessory = false;
        bool _bIsSubComponentWithParentOnSameTrans = false;
        int _iSubComponentParentTransIndex = 0;

        bool _bSaveBinID = false;

        /// <summary>
        /// Metered flag stored with the record. IsMetered uses it only until a meter collection is
        /// cached, and ResetModelDefaultValues copies model meters only while it is false.
        /// </summary>
        bool _bIsMetered = false;
        bool _bModelIsMetered = false;

        bool _bRequireMeteronServiceCalls = false;
        bool _bUseModelCBCAParams = false;
        int _iCallBackNoDays = 0;
        int _iCallBackNoClicks = 0;
        int _iCallAlertNoDays = 0;
        int _iCallAlertNoCalls = 0;
        int _iCallAlertNoClicks = 0;
        bool _bUseContractOverageCycle = false;
        int _lNoteFlag = 0;

        //Common TG Attributes
        CoShTGEntryTypes _oTGHistoryProperties;
        /// <summary>
        /// Each flag records that its tracking object was created. The getters then stop creating
        /// it again even when the object has been cleared since.
        /// </summary>
        bool _bCreateTGHistoryPropertiesCalled = false;
        CoShTGEntryTypes _oTGProperties;
        bool _bCreateTGPropertiesCalled = false;

        /// <summary>
        /// Objects loaded on demand by the getters above and released by Clear and the finalizer.
        /// </summary>
        CoSCEquipmentSubComponents _Subcomponents;
        CoSCEquipItemContracts _oContracts;
        CoSCContractLease _oLease;
        CoMTMeters _objMeters;
        CoSHSpecialMessage _oSalesMessage;
        CoSHSpecialMessage _oServiceMessage;

        bool _bEinfoEnabled = false;
        bool _bHasDBFiles = false;
        CoSHDBFiles _oDBFiles;

        CoMTMeterReadingGroup _oMeterReadingGroup;
        
        CoSCEquipmentWarranties _oWarranties;                   //#3386 - warranties
        #endregion

        #region Construct and Destruct

        public CoSCEquipment()
        {
            // Starts with the same file header value that Load uses before reading the row.
            _lDBFileHeaderID = 1;
            _lDefaultConfigID = Basic.IDNull;
            _bLoadingData = false;
            EquipmentNumber = "(Next)";
            Active = true;
        }

        /// <summary>
        /// Calls Sh_TGInheritValue for the given link, group and attribute, and copies its three
        /// output parameters into the ref arguments.
        /// </summary>
        private void TG_InheritValue(ref double dblIDVal, ref string strTextVal, ref int lAttributeID, int lLinkID, int lTrackingGroupID, int lAttributeSysDef)
        {
            Command oCommand = null;

            oCommand = new Command();
            oCommand.SetProcedure("Sh_TGInheritValue", 6);
            oCommand.AddID("@vi_IDVal", 0, Command.ParameterDirection.ReturnOutput);
            oCommand.AddString("@vs_TextVal", "", 128, Command.ParameterDirection.ReturnOutput);
            oCommand.AddID("@vi_AttributeID", Basic.IDNull, Command.ParameterDirection.ReturnOutput);
            oCommand.AddID("@vi_LinkID", lLinkID);
            oCommand.AddID("@vi_ShTrackingGroupID", lTrackingGroupID);
            oCommand.AddID("@vi_AttributeDefinitionID", lAttributeSysDef);
            Connection.ExecuteCommand(oCommand);
            dblIDVal = oCommand.NZParameterDouble("@vi_IDVal");
            strTextVal = oCommand.NZParameterString("@vs_TextVal");
            lAttributeID = oCommand.NZParameterInt("@vi_AttributeID");
            oCommand = null;
        }

        /// <summary>
        /// Runs only when the garbage collector finalizes the object, so the files and warranties
        /// are disposed at no set time.
        /// </summary>
        ~CoSCEquipment()
        {
            _oContracts = null;
            _oLease = null;
            _objMeters = null;
            _oSalesMessage = null;
            _oServiceMessage = null;
            if (_oDBFiles != null)
            {
                _oDBFiles.Dispose();
                _oDBFiles = null;
            }
            if (_oWarranties != null)                           //#3386 - warranties
            {
                _oWarranties.Dispose();
                _oWarranties = null;
            }
        }
        #endregion
        /// <summary>
        /// Defaults for a new record: number drawn at save time, active, the client's default SLA
        /// code, and the model's call-back and call-alert values.
        /// </summary>
        public void SetDefaults()
        {
            EquipmentNumber = "(Next)";
            Active = true;
            SLACodeID = CoDBUtilities.ClientRegistry.DefaultEquipmentSLACode;
            UseModelCBCAParams = true;
        }
    }
}
