/*
 * Holds one purchase order, return-to-vendor (RTV) order or quote order in memory. It loads the
 * order from, and saves it to, the tables chosen by its mode, and runs the related posting,
 * cancelling, approval, locking, hold and send-status updates. The mode value in _nMode picks the
 * table and key names, the base type, the rights area and the tracking-property IDs, so it must be
 * set before Load or Save. Load fills the header fields and the Details collection and links kit
 * components to their kit lines; Save validates quantities, writes header and details in one
 * transaction, runs the posting stored procedure and saves the internal order message.
 * ImportTransactionLinks and its helpers fold linked transaction quantities into detail bins and
 * bring each detail's quantity back in line with its bins. Tracking properties, attached files and
 * the order message are created lazily on first access.
 */
using System;
using System.Collections.Generic;

using DG.DB;
using DG.Exceptions;
using DG.Environment;
using DG.DB.Utils;
using DG.Utils;
using System.Resources;
using DG.Resources;
using System.Data;

// PO Order V3 - Implementation of CoPOOrder

namespace DG.EA.BL

{
    /// <summary>
    /// <para>Purchase Order</para>
    /// 
    /// <para>This is the purchase order CoObject derived implementation object for use in v3 applications.</para>
    /// 
    /// <para>Clients and the v3 Purchase Order Input window should use this object for data manipulation. 
    /// The DBUtilities version funcionality and constructs should slowly be eliminated.
    /// In keeping with the current v3 way, most of the data access is performed in this 
    /// implementation of CoPOOrder. The overall data structre is in tact so 
    /// that the transition is still alittle easier.</para>
    ///
    /// <para>Because this is a CoObject based object, it is possible to define individual
    /// properties without having to do all the normal consruction of those objects (that is,
    /// you only need to create the properties you want to use instead of having to load the
    /// entire order object). Actually to be more specific than just the CoObject interface impl,
    /// I implemented a set of internal object states which you can use to determine the 
    /// actual level of availabiliy among the CoPOOrderDetail objects in the detail collection.</para>
    /// 
    /// <para>Also for backward compatoibility, I had to keep a lot of methods with the same signature in both the
    /// 2.x and V3 implementation.</para>
    /// </summary>
    public class CoPOOrder: CoDGInvoiceBase, ITGParent, CoObject, IShipTo
    {
        /// <summary>
        /// Resource section name passed to Strings.MessageStringGet when ValidateDetailQuantities
        /// builds its error messages.
        /// </summary>
        private const string ME_NAME="CoPOOrder";

        /// <summary>
        /// Mode values stored in _nMode. A value of 0, the default for a new object, is treated as
        /// MODE_PO by Save and by GetBaseTypeID, but POMode, RTVMode and QPOMode all report false
        /// for it until Save runs.
        /// </summary>
        private const int MODE_PO = 1;
        private const int MODE_RTV = 2;
        private const int MODE_QPO = 3;

        /// <summary>
        /// Key drawn by Save before the header row is written. The ID property returns it while
        /// POID is still not positive, so anything built from ID during Save, such as lazily
        /// created tracking properties, gets the new key.
        /// </summary>
        private int _lngTempPOID;       
        private int _nShipToTypeID;
        private int _nShipToID;        


        /// <summary>
        /// Created empty on first read of ImportedTransactionLinks; nothing in this class fills it.
        /// </summary>
        CoPOOrderTransactionLinks _oImportedTransactionLinks = null;

        /// <summary>
        /// Read by Load from ShTrackingConfigID for non-quote orders; the TGProperties getter
        /// passes it through TrackingConfigID when building the properties object.
        /// </summary>
        private int _lTrackingConfigID;
        /// <summary>
        /// Set only by Load: the stored BaseTypeID for purchase and return orders, or btPO for
        /// quote orders, whose table has no such column.
        /// </summary>
        private int _lBaseTypeID;
        private int _lNoteID;
        private int _lNoteFlag;
        /// <summary>
        /// Set to true by DBFiles when it creates the files object; get_HasDBFiles reads it.
        /// </summary>
        private bool _bHasDBFiles;
        private CoSHDBFiles _oDBFiles;
        private CoSHSpecialMessage _oPOMessage;

        /// <summary>
        /// Lazily created tracking properties. _bCreateTGPropertiesCalled records that a create
        /// attempt returned an object, so a null here with the flag set means the properties were
        /// dropped rather than never built.
        /// </summary>
        private CoShTGEntryTypes _oTGProperties;
        private bool _bCreateTGPropertiesCalled;
        /// <summary>
        /// Tracking configuration ID of the first properties object the getter built; the
        /// TrackingConfigID setter compares incoming values against it to decide whether a rebuild
        /// is needed.
        /// </summary>
        private int _lDefaultConfigID;
        //
        public int _nMode { get; set; }

        //PO Attributes
        public int POID { get; set; }
        /// <summary>
        /// "(Next)" is the placeholder major number of a new order; Save replaces it from a
        /// registry counter when IsNextRegCounterKey accepts it.
        /// </summary>
        public string POMajor { get; set; } = "(Next)";
        public string POMinor { get; set; } = "0";

        /// <summary>
        /// Joins major and minor with a hyphen, e.g. "1045" and "2" give "1045-2", and a new order
        /// reads "(Next)-0". Save stores this form as PONumber for non-RTV orders but only POMajor
        /// for RTV orders.
        /// </summary>
        public string PONumber //Used in Load()
        {
            get
            {
                return POMajor + "-" + POMinor;
            }
        }

        /// <summary>
        /// Filled from the Locked column by Load. Save, Approve, LockPO, RunPOExportUpdate and
        /// UpdateForSent change that column directly without updating this property.
        /// </summary>
        public bool Locked { get; set; } = false;
        public string ApprovedByID { get; set; } = string.Empty;
        private string _sDescription = string.Empty;
        /// <summary>
        /// DateNull marks an unset date; Save writes these dates with addZNDate.
        /// </summary>
        public DateTime ReqDate { get; set; } = DG.DB.Utils.Basic.DateNull;
        public int VendorID { get; set; }
        public int TermID { get; set; }
        /// <summary>
        /// Save stores TermDiscountDate only when this rate is non-zero and stores the null date
        /// otherwise.
        /// </summary>
        public double TermDiscountRate { get; set; }
        public DateTime TermDiscountDate { get; set; } = DG.DB.Utils.Basic.DateNull;
        /// <summary>
        /// When still DateNull at save time, Save stores TransDate as the due date instead.
        /// </summary>
        public DateTime DueDate { get; set; } = DG.DB.Utils.Basic.DateNull;
        public int ShipMethodID { get; set; }
        public int JobID { get; set; }
        public int PurchaserID { get; set; }

        public string OrderToName { get; set; } = string.Empty;
        public string OrderToAddress { get; set; } = string.Empty;
        public string OrderToCity { get; set; } = string.Empty;
        public string OrderToState { get; set; } = string.Empty;
        public string OrderToZip { get; set; } = string.Empty;
        public string OrderToCountry { get; set; } = string.Empty;
        /// <summary>
        /// The ship-to properties below are plain field wrappers; the constructor defaults ShipToID
        /// to the branch's default warehouse and ShipToTypeID to the receiving-warehouse type.
        /// </summary>
        public int ShipToTypeID
        {
            get
            {
                return _nShipToTypeID;
            }
            set
            {
                _nShipToTypeID = value;
            }
        }

        public int ShipToID
        {
            get
            {
                return _nShipToID;
            }
            set
            {
                _nShipToID = value;
            }
        }

        string _strShipToAttn = string.Empty;
        public string ShipToAttn
        {
            get
            {
                return _strShipToAttn;
            }
            set
            {
                _strShipToAttn = value;
            }
        }
        string _strShipToName = string.Empty;
        public string ShipToName
        {
            get
            {
                return _strShipToName;
            }
            set
            {
                _strShipToName = value;
            }
        }

        string _strShipToAddress = string.Empty;
        public string ShipToAddress
        {
            get
            {
                return _strShipToAddress;
            }
            set
            {
                _strShipToAddress = value;
            }
        }

        string _strShipToCity = string.Empty;
        public string ShipToCity
        {
            get
            {
                return _strShipToCity;
            }
            set
            {
                _strShipToCity = value;
            }
        }

        string _strShipToState = string.Empty;
        public string ShipToState
        {
            get
            {
                return _strShipToState;
            }
            set
            {
                _strShipToState = value;
            }
        }

        string _strShipToZip = string.Empty;
        public string ShipToZip
        {
            get
            {
                return _strShipToZip;
            }
            set
            {
                _strShipToZip = value;
            }
        }

        string _strShipToCountry = string.Empty;
        public string ShipToCountry
        {
            get
            {
                return _strShipToCountry;
            }
            set
            {
                _strShipToCountry = value;
            }
        }

        public  int CallID { get; set; }
        public string ClaimNumber { get; set; } = string.Empty;
        public string ABCDNumber { get; set; } = string.Empty;
        public string VendorConfirmationNumber { get; set; } = string.Empty;
        public string Remarks { get; set; } = string.Empty;
        public int GLID { get; set; }
        public int RemitBranchID { get; set; }
        public string ExportModule { get; set; } = string.Empty;
        public DateTime EstArrivalDate { get; set; } = DG.DB.Utils.Basic.DateNull;
        public DateTime EstShipDate { get; set; } = DG.DB.Utils.Basic.DateNull;
        public int WarehouseID { get; set; }
        public int BinID { get; set; }
        public int StatusID { get; set; }
        public int OrderTypeID { get; set; }
        /// <summary>
        /// Public backing value of LimitedEdit. When true, ImportTransactionLinks neither creates
        /// new details nor reconciles detail quantities to their bins.
        /// </summary>
        public bool _bLimitedEdit { get; set; }
        public bool Sent { get; set; } = false;
        /// <summary>
        /// New orders default to printing; RunPOExportUpdate and UpdateForSent change the stored
        /// send method afterwards, not this property.
        /// </summary>
        public int SendMethodID { get; set; } = (int)DG.DB.Utils.Core.CO_SEND_METHODS_ENUM.smPrint;
        public int SendStatusID { get; set; } = 0;
        public int SendContactID { get; set; }

        /// <summary>
        /// Created with the object and filled by Load or LoadFromQuote, which clear it first; Save
        /// walks it to write the detail rows.
        /// </summary>
        private CoPOOrderDetails _objDetails = new CoPOOrderDetails();
        public bool DoSend { get; set; }
        public string SendAddress { get; set; } = "";

        //RTV Attributes
        public bool RTVOrder { get; set; } = false;
        /// <summary>
        /// The hold, return and ship-from values are read by Load and written by Save only for
        /// non-quote orders; OnHoldSet writes the hold columns straight to the table.
        /// </summary>
        public int OnHoldCodeID { get; set; }
        public bool OnHold { get; set; } = false;
        public int ReturnMethodID { get; set; }
        public string VendorRMANumber { get; set; } = string.Empty;
        /// <summary>
        /// Save writes ShipFromTypeID only in RTV mode; the other ship-from columns are written in
        /// every non-quote mode.
        /// </summary>
        public int ShipFromTypeID { get; set; }
        public int ShipFromID { get; set; }
        public string ShipFromAttn { get; set; } = string.Empty;
        public string ShipFromName { get; set; } = string.Empty;
        public string ShipFromAddress { get; set; } = string.Empty;
        public string ShipFromCity { get; set; } = string.Empty;
        public string ShipFromState { get; set; } = string.Empty;
        public string ShipFromZip { get; set; } = string.Empty;
        public string ShipFromCountry { get; set; } = string.Empty;

        /// <summary>
        /// Value group used when the tracking properties are first built, or rebuilt for the
        /// default configuration.
        /// </summary>
        public int TrackingValueGroupID { get; set; }
        /// <summary>
        /// Always 0 for this class; assigning it throws NotImplementedException.
        /// </summary>
        public override int TransactionTypeID
        {
            get
            {
                return 0;
            }
            set
            {
                throw new NotImplementedException("TransactionTypeID Set is not implemented.");
            }
        }
        /// <summary>
        /// The base-class reference number is the composed major-minor PONumber.
        /// </summary>
        public override string ReferenceNumber
        {
            get
            {
                return PONumber;
            }
        }

        /// <summary>
        /// Starts at 1 and is replaced by Load with the stored DBFileHeaderID.
        /// get_HasDBFiles(false) reports files only when it differs from 1, and DBFiles passes it
        /// to InitData.
        /// </summary>
        private int _lDBFileHeaderID = 1;

        //CoObject Supporting
        public bool POMode
        {
            // True only for MODE_PO; a mode of 0 reads false here even though Save later turns it
            // into MODE_PO.
            get
            {
                return _nMode == MODE_PO;
            }
        }

        /// <summary>
        /// A positive POID wins; otherwise this is the key drawn during the current Save, or 0
        /// before any save has drawn one.
        /// </summary>
        public int ID
        {
            get
            {
                if (POID > 0)
                {
                    return POID;
                }
                return _lngTempPOID;
            }
        }

        public string TextID
        {
            get
            {
                return PONumber;
            }
        }

        public string Description
        {
            get
            {
                return _sDescription;
            }
            set
            {
                _sDescription = value;
            }
        }

        public int BaseTypeID
        {
            get
            {
                return _lBaseTypeID;
            }
        }

        /// <summary>
        /// RTVID and RTVNumber are aliases of POID and PONumber for return orders.
        /// </summary>
        public int RTVID
        {
            get
            {
                return POID;
            }
        }

        public string RTVNumber
        {
            get
            {
                return PONumber;
            }
        }

        /// <summary>
        /// Entry-type ID passed to CoTG.CreateEntryType. Only RTV mode gets the first value, so
        /// quote orders share the purchase-order value.
        /// </summary>
        private int GetTGE_PROPERTIES_ID
        {
            get
            {
                if (RTVMode)
                {
                    return 507;
                }
                return 512;
            }
        }

        /// <summary>
        /// Link ID paired with GetTGE_PROPERTIES_ID; Save also passes it to
        /// UpdateTrackingConfigLink when it removes the stored link.
        /// </summary>
        private int GetTG_PROPERTIES_ID
        {
            get
            {
                if (RTVMode)
                {
                    return 8;
                }
                return 13;
            }
        }

        /// <summary>
        /// Set by the TGProperties getter from the first properties object it builds; 0 until then.
        /// </summary>
        public int DefaultConfig
        {
            get
            {
                return _lDefaultConfigID;
            }
        }

        public int TrackingConfigID
        {
            get
            {
                return _lTrackingConfigID;
            }
            // The setter rebuilds the tracking properties for a configuration rather than storing
            // the value in _lTrackingConfigID. -1 drops the object. The default configuration
            // rebuilds only when no object exists or the current one has another configuration,
            // reusing TrackingValueGroupID. Any other value builds a fresh object with IDNull as
            // value group, so no stored values are loaded, and Parent is not assigned there; Save
            // assigns Parent before saving in any case.
            set
            {
                CoTG objTG = null;
                // Dropping the object keeps _bCreateTGPropertiesCalled. If the getter had built
                // properties before, TGProperties now stays null, and with custom properties
                // enabled Save removes the stored tracking configuration link.
                if (value == -1)
                {
                    _oTGProperties = null;
                    return;
                }
                if (value == _lDefaultConfigID)
                {
                    if (_oTGProperties != null)
                    {
                        // Same default configuration as the current object: it is kept as is, with
                        // any values already entered.
                        if (_oTGProperties.TrackingConfigID != _lDefaultConfigID)
                        {
                            objTG = new CoTG();
                            _oTGProperties = objTG.CreateEntryType(3, DG.Utils.Consts.DialogOpenMode.Edit, GetTGE_PROPERTIES_ID, TrackingValueGroupID, value, GetTG_PROPERTIES_ID, ID);
                            if (_oTGProperties != null)
                            {
                                _oTGProperties.Parent = this;
                            }
                        }
                    }
                    else
                    {
                        objTG = new CoTG();
                        _oTGProperties = objTG.CreateEntryType(3, DG.Utils.Consts.DialogOpenMode.Edit, GetTGE_PROPERTIES_ID, TrackingValueGroupID, value, GetTG_PROPERTIES_ID, ID);
                        if (_oTGProperties != null)
                        {
                            _oTGProperties.Parent = this;
                        }
                    }
                }
                else
                {
                    objTG = new CoTG();
                    _oTGProperties = objTG.CreateEntryType(3, DG.Utils.Consts.DialogOpenMode.Edit, GetTGE_PROPERTIES_ID, DG.DB.Utils.Basic.IDNull, value, GetTG_PROPERTIES_ID, ID);
                }
                // The flag is set only when creation returned an object; Save uses it to tell
                // whether the properties were ever touched.
                if (_oTGProperties != null)
                {
                    _bCreateTGPropertiesCalled = true;
                }
            }
        }

        /// <summary>
        /// Same value as ID, so during Save it carries the temporary key.
        /// </summary>
        public int LinkID
        {
            get
            {
                return ID;
            }
        }

        public CoShTGEntryTypes TGProperties
        {
            // Builds the properties at most once. After a successful build the flag stays set, so
            // a later null from ClearTGProperties or TrackingConfigID = -1 is returned as null
            // instead of being rebuilt. A build that returns null leaves the flag false and is
            // retried on the next read.
            get
            {
                CoTG objTG = null;
                if (_oTGProperties == null && !_bCreateTGPropertiesCalled)
                {
                    objTG = new CoTG();
                    _oTGProperties = objTG.CreateEntryType(3, DG.Utils.Consts.DialogOpenMode.Edit, GetTGE_PROPERTIES_ID, TrackingValueGroupID, TrackingConfigID, GetTG_PROPERTIES_ID, ID, DG.DB.Utils.Basic.IDNull, null, null);
                    if (_oTGProperties != null)
                    {
                        _oTGProperties.Parent = this;
                        _bCreateTGPropertiesCalled = true;
                        // Remembers the configuration the first build resolved to, which the
                        // TrackingConfigID setter treats as the default.
                        _lDefaultConfigID = _oTGProperties.TrackingConfigID;
                    }
                    objTG = null;
                }
                return _oTGProperties;
            }
        }

        /// <summary>
        /// With bEnableInit true, a files object not yet built is created through DBFiles, which
        /// sets _bHasDBFiles, and that flag is returned. With it false, nothing is built and,
        /// unless the flag is already set, the answer comes from the header ID alone: any
        /// DBFileHeaderID other than the initial 1 counts as having files.
        /// </summary>
        public bool get_HasDBFiles(bool bEnableInit)
        {
            bool bHasDBFiles = false;
            if (!_bHasDBFiles & bEnableInit)
            {
                DBFiles(bEnableInit);
                bHasDBFiles = _bHasDBFiles;
            }
            else if (_bHasDBFiles)
            {
                bHasDBFiles = _bHasDBFiles;
            }
            else if (!bEnableInit)
            {
                bHasDBFiles = !(_lDBFileHeaderID == 1);
            }
            return bHasDBFiles;
        }

        public bool get_HasDBFiles()
        {
            return get_HasDBFiles(true);
        }

        public bool LimitedEdit
        {
            get
            {
                return _bLimitedEdit;
            }
            set
            {
                _bLimitedEdit = value;
            }
        }

        /// <summary>
        /// Quote mode uses the POQ tables and key column; every other mode, including 0, uses the
        /// POOrders tables. Load and Save build their SQL from these names, so the mode must be set
        /// before calling them.
        /// </summary>
        private string GetPOOrdersName
        {
            get
            {
                if (!QPOMode)
                {
                    return "POOrders";
                }
                return "POQOrders";
            }
        }

        private string GetPOIDName
        {
            get
            {
                if (!QPOMode)
                {
                    return "POID";
                }
                return "POQID";
            }
        }

        private string GetPOOrderDetailsName
        {
            get
            {
                if (!QPOMode)
                {
                    return "POOrderDetails";
                }
                return "POQOrderDetails";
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

        public CoSHSpecialMessage POMessage
        {
            // Loads the internal purchase-order message for the current POID on first read.
            // Assigning null discards it so the next read reloads it; Save and SaveLimitedEdit
            // always read this property, so a message object is present when they save it.
            get
            {
                if (_oPOMessage == null)
                {
                    _oPOMessage = new CoSHSpecialMessage();
                    _oPOMessage.Load(POID, (int)DG.Utils.Consts.CO_SH_SPECIAL_MESSAGE_ENUM.shSrcPurchaseOrder, (int)DG.Utils.Consts.CO_SH_MESSAGE_TYPE_ENUM.shPOInternal);
                }
                return _oPOMessage;
            }
            set
            {
                _oPOMessage = value;
            }
        }

        public CoPOOrderDetails Details
        {
            get
            {
                return _objDetails;
            }
        }

        /// <summary>
        /// Exposes the same Details collection through the base-class detail interface.
        /// </summary>
        public override IBaseDetails BaseDetails
        {
            get
            {
                return (IBaseDetails)Details;
            }
        }

        public CoPOOrderTransactionLinks ImportedTransactionLinks
        {
            get
            {
                if (_oImportedTransactionLinks == null)
                {
                    _oImportedTransactionLinks = new CoPOOrderTransactionLinks();
                }
                return _oImportedTransactionLinks;
            }
        }

        public CoPOOrder()
        {

            // Sets date, status, identity and note defaults first; the lines below then fill
            // purchaser, branch and warehouse defaults.
            InitializeFields();

            // The current application user's purchaser is used; when that is IDNull, the PO
            // registry value APPurchaserID is the fallback.
            PurchaserID = DG.Environment.eAutomate.AppUserPurchaserID;
            if (PurchaserID == DG.DB.Utils.Basic.IDNull)
            {
                PurchaserID = DG.DB.Utils.Core.GetRegValueEZInt(
                    DG.DB.Utils.Core.REG_SUBKEY_ENUM.REG_SUBKEY_PO,"APPurchaserID"); 
            }
            // BranchID must be set before the warehouse lookups, which take it as their argument.
            BranchID = CoConnection.Instance.GL.Branches.DefaultBranchID;
            RemitBranchID = CoConnection.Instance.GL.Branches.GetRemitBranchID();
            WarehouseID = CoConnection.Instance.GetDefaultWarehouseID(BranchID);
            ReturnWarehouseID = CoConnection.Instance.GetDefaultRTVWarehouseID(BranchID);
            // New orders ship to the default receiving warehouse of that branch.
            ShipToID = WarehouseID;
            ShipToTypeID = (int) CO_SHIPTO_ENUM.shReceivingWarehouse;
            // Leaves the message unloaded so the getter loads it by POID on first read.
            POMessage = null;
        }

        /// <summary>
        /// Resets the header identity and status so the next Save treats the object as a new order:
        /// POID becomes IDNull, the number returns to "(Next)-0", status becomes 1, and send, lock
        /// and note state are cleared. TransDate comes from the server clock. Details and other
        /// header fields are left untouched.
        /// </summary>
        private void InitializeFields()
        {
            TransDate = DG.DB.Utils.General.GetServerDate();
            ReqDate = DG.DB.Utils.Basic.DateNull;
            StatusID = 1;
            POID = DG.DB.Utils.Basic.IDNull;
            POMajor = "(Next)";
            POMinor = "0";
            Locked = false;
            Sent = false;
            SendStatusID = 0;
            NoteID = DG.DB.Utils.Basic.IDNull;
            NoteFlag = 0;
        }

        /// <summary>
        /// These setters, SetMode and QMode write _nMode and nothing else, so details created
        /// before a mode change keep their old mode.
        /// </summary>
        public void SetToRTVMode()
        {
            _nMode = MODE_RTV;
        }

        public void SetToPOMode()
        {
            _nMode = MODE_PO;
        }

        public void SetToQPOMode()
        {
            _nMode = MODE_QPO;
        }

        public bool QPOMode
        {
            get
            {
                return _nMode == MODE_QPO;
            }
        }

        /// <summary>
        /// Write-only; accepts any integer, including values outside the MODE_ constants.
        /// </summary>
        public int SetMode
        {
            set
            {
                _nMode = value;
            }
        }


        public bool RTVMode
        {
            get
            {
                return (_nMode == MODE_RTV);
            }
        }

        /// <summary>
        /// Switches between quote and purchase modes only; false gives MODE_PO even if the object
        /// was in RTV mode.
        /// </summary>
        public bool QMode
        {
            set
            {
                _nMode = value ? MODE_QPO : MODE_PO;
            }
        }

        /// <summary>
        /// RTV mode maps to base type 2 and every other mode, including 0 and quote mode, to btPO.
        /// Save writes this value for non-quote orders, and Load maps it back: btPO gives MODE_PO
        /// and any other value MODE_RTV.
        /// </summary>
        private int GetBaseTypeID()
        {
            if (_nMode == MODE_RTV)
            {
                return 2;
            }

            return DG.DB.Utils.Core.BaseTypes.btPO;

        }

        /// <summary>
        /// New details inherit the order's current mode, so the mode must be set before details are
        /// created.
        /// </summary>
        public CoPOOrderDetail CreateOrderDetail()
        {
            CoPOOrderDetail objDetail = null;
            objDetail = new CoPOOrderDetail();
            objDetail.SetMode = _nMode;
            return objDetail;
        }



        // For backward compatibility with previous RTV logic in DBUtilities

        public void SetForCopy(int lID)
        {
            // Prepares a loaded order to be saved as a new one. The header identity is reset, and
            // each detail and bin loses its keys, progress quantities and links to sales orders,
            // calls and requests, so Save inserts fresh rows with no history. Items, quantities
            // and prices stay. The details must already be loaded, for example by Load(lID).
            InitializeFields();

            for (int i = 0; i < Details.Count; i++)
            {
                for (int nBinIdx = 0; nBinIdx < Details[i].Bins.Count; nBinIdx++)
                {
                    Details[i].Bins[nBinIdx].ID = DG.DB.Utils.Basic.IDNull;
                    Details[i].Bins[nBinIdx].CanceledQty = 0;
                    Details[i].Bins[nBinIdx].ReceivedQty = 0;
                    Details[i].Bins[nBinIdx].LinkedTransactionNumber = "";
                    Details[i].Bins[nBinIdx].SOID = DG.DB.Utils.Basic.IDNull;
                    Details[i].Bins[nBinIdx].SODetailBinID = DG.DB.Utils.Basic.IDNull;
                    Details[i].Bins[nBinIdx].RequestDetailID = DG.DB.Utils.Basic.IDNull;
                    Details[i].Bins[nBinIdx].RequestID = DG.DB.Utils.Basic.IDNull;
                    Details[i].Bins[nBinIdx].CallMaterialBinID = DG.DB.Utils.Basic.IDNull;
                    Details[i].Bins[nBinIdx].CallID = DG.DB.Utils.Basic.IDNull;
                }
                // Detail progress is cleared after its bins; an IDNull ParentKitID lets Save
                // relink kit components through ParentLineNumber.
                Details[i].BackOrdered = 0;
                Details[i].Received = 0;
                Details[i].Canceled = 0;
                Details[i].DetailID = DG.DB.Utils.Basic.IDNull;
                Details[i].ParentKitID = DG.DB.Utils.Basic.IDNull;
            }
            // POID is now IDNull, so the lazy getter would load by that ID. The source order's
            // message is loaded from lID instead, then its keys are cleared so Save stores it as a
            // new message for the copy.
            _oPOMessage = new CoSHSpecialMessage();

            _oPOMessage.Load(lID, (int)DG.Utils.Consts.CO_SH_SPECIAL_MESSAGE_ENUM.shSrcPurchaseOrder, (int)DG.Utils.Consts.CO_SH_MESSAGE_TYPE_ENUM.shPOInternal);
            _oPOMessage.POID = DG.DB.Utils.Basic.IDNull;
            _oPOMessage.ID = DG.DB.Utils.Basic.IDNull;
        }

        public void ClearTGProperties()
        {
            // Clears and drops the properties but keeps _bCreateTGPropertiesCalled, so the getter
            // returns null afterwards and, with custom properties enabled, Save removes the stored
            // tracking link.
            if (_oTGProperties != null)
            {
                _oTGProperties.Clear();
                _oTGProperties = null;
            }
        }

        public void Load(int lngID)
        {
            string strSQL = string.Empty;
            Results rs = null;
            CoPOOrderDetail objDetail = null;
            SQLString strSQLFromBase = null;

            // Reads the header row from the mode's table. When no row is found, the header fields
            // keep their current values, yet the details are still cleared and reloaded for lngID.
            strSQLFromBase = new SQLString();
            strSQLFromBase.Append(" SELECT *  FROM " + GetPOOrdersName + " WHERE " + GetPOIDName + " = [@POID]");
            strSQLFromBase.addInt("@POID", lngID);

            if (DG.DB.Connection.ExecuteSQLStringWithRs(strSQLFromBase, out rs))
            {
                POID = lngID;
                POMajor = rs.FieldValueString("POMajor");
                POMinor = rs.FieldValueString("POMinor");
                OrderTypeID = rs.FieldValueInt("OrderTypeID");
                ApprovedByID = rs.NZFieldValueString("ApprovedByID");
                Locked = rs.FieldValueBool("Locked");
                VendorID = rs.FieldValueInt("VendorID");
                TransDate = rs.FieldValueDateTime("Date");
                Description = rs.FieldValueString("Description");
                ReqDate = rs.NZFieldValueDateTime("ReqDate");
                TermID = rs.NZFieldValueInt("TermID");
                TermDiscountRate = rs.FieldValueDouble("TermDiscountRate");
                TermDiscountDate = rs.NZFieldValueDateTime("TermDiscountDate");
                DueDate = rs.NZFieldValueDateTime("duedate");
                ShipMethodID = rs.NZFieldValueInt("ShipMethodID");
                JobID = rs.NZFieldValueInt("JobID");
                PurchaserID = rs.NZFieldValueInt("PurchaserID");

                OrderToName = rs.FieldValueString("OrderToName");
                OrderToAddress = rs.FieldValueString("OrderToAddress");
                OrderToCity = rs.FieldValueString("OrderToCity");
                OrderToState = rs.FieldValueString("OrderToState");
                OrderToZip = rs.FieldValueString("OrderToZip");
                OrderToCountry = rs.FieldValueString("OrderToCountry");
                ShipToTypeID = (int)rs.NZFieldValueInt("ShipToTypeID");
                ShipToID = rs.NZFieldValueInt("ShipToID");
                ShipToAttn = rs.FieldValueString("ShipToAttn");
                ShipToName = rs.FieldValueString("ShipToName");
                ShipToAddress = rs.FieldValueString("ShipToAddress");
                ShipToCity = rs.FieldValueString("ShipToCity");
                ShipToState = rs.FieldValueString("ShipToState");
                ShipToZip = rs.FieldValueString("ShipToZip");
                ShipToCountry = rs.FieldValueString("ShipToCountry");

                CallID = rs.NZFieldValueInt("CallID");
                ClaimNumber = rs.FieldValueString("ClaimNumber");
                ABCDNumber = rs.FieldValueString("ABCDNumber");
                VendorConfirmationNumber = rs.NZFieldValueString("VendorConfirmationNumber");
                Remarks = rs.FieldValueString("Remarks");
                GLID = rs.FieldValueInt("GLID");
                BranchID = rs.FieldValueInt("BranchID");
                RemitBranchID = rs.FieldValueInt("RemitBranchID");
                ExportModule = rs.NZFieldValueString("ExportModule");
                // Kept for DBFiles and get_HasDBFiles(false).
                _lDBFileHeaderID = rs.FieldValueInt("DBFileHeaderID");
                EstArrivalDate = rs.NZFieldValueDateTime("EstArrivalDate");
                EstShipDate = rs.NZFieldValueDateTime("EstShipDate");
                WarehouseID = rs.NZFieldValueInt("WarehouseID");
                BinID = rs.NZFieldValueInt("BinID");
                StatusID = rs.FieldValueInt("StatusID");
                Sent = rs.FieldValueBool("Sent");
                SendMethodID = rs.FieldValueForceInt("SendMethodID");
                SendStatusID = rs.FieldValueInt("SendStatusID");
                SendAddress = rs.FieldValueString("SendAddress");
                SendContactID = rs.NZFieldValueInt("SendContactID");
                DoSend = rs.FieldValueBool("DoSend");

                // Quote tables lack the base type, note, tracking, hold, return and ship-from
                // columns, so those are read only in the other modes.
                if (!this.QPOMode)
                {
                    _lBaseTypeID = rs.FieldValueInt("BaseTypeID");
                    // The stored base type overrides the mode set before Load: btPO selects
                    // MODE_PO and any other value MODE_RTV. Only quote mode has to be chosen
                    // beforehand, because it picks the tables.
                    if (_lBaseTypeID == DG.DB.Utils.Core.BaseTypes.btPO)
                    {
                        _nMode = MODE_PO;
                    }
                    else
                    {
                        _nMode = MODE_RTV;
                    }
                    NoteID = rs.NZFieldValueInt("NoteID");
                    NoteFlag = rs.FieldValueInt("NoteFlag");
                    _lTrackingConfigID = rs.NZFieldValueInt("ShTrackingConfigID");

                    OnHoldCodeID = rs.NZFieldValueInt("OnHoldCodeID");
                    OnHold = rs.NZFieldValueBool("OnHold");

                    ReturnMethodID = rs.NZFieldValueInt("ReturnMethodID");
                    ReturnWarehouseID = rs.NZFieldValueInt("ReturnWarehouseID");
                    VendorRMANumber = rs.FieldValueString("VendorRMANumber");
                    ShipFromTypeID = rs.NZFieldValueInt("ShipFromTypeID");
                    ShipFromID = rs.NZFieldValueInt("ShipFromID");
                    ShipFromAttn = rs.FieldValueString("ShipFromAttn");
                    ShipFromName = rs.FieldValueString("ShipFromName");
                    ShipFromAddress = rs.FieldValueString("ShipFromAddress");
                    ShipFromCity = rs.FieldValueString("ShipFromCity");
                    ShipFromState = rs.FieldValueString("ShipFromState");
                    ShipFromZip = rs.FieldValueString("ShipFromZip");
                    ShipFromCountry = rs.FieldValueString("ShipFromCountry");
                }
                else
                {
                    _lBaseTypeID = DG.DB.Utils.Core.BaseTypes.btPO; // Q's are all base type PO; no need to store value in table
                }

            }

            DG.DB.Connection.CloseResults(rs);
            //-------------------------------------------------------------------
            //POOrderDetails
            //-------------------------------------------------------------------

            Details.Clear();

            // The same SQLString is reused; Reset clears the header query and its parameters
            // before the detail query is built.
            strSQLFromBase.Reset();
            // Item and description come from ICItems and the status text from PODetailStatuses
            // through inner joins, so a detail with no matching item or status row is not
            // returned. The vendor part number comes through a left join on the VendorID read from
            // the header just above, and rows come back in DetailID order.
            strSQLFromBase.Append(" SELECT d.*," +
                                        " Item = i.Item," +
                                        " [ItemDesc] = i.Description," +
                                        " VendorItemNumber = iv.MFGNumber," +
                                        " MfgNumber = i.OEMNumber," +
                                        " ps.DetailStatus " +
                                " FROM " + GetPOOrderDetailsName + " d " +
                                "       INNER JOIN ICItems i ON i.ItemID = d.ItemID " +
                                "       INNER JOIN PODetailStatuses ps ON ps.DetailStatusID = d.DetailStatusID " +
                                "       LEFT JOIN ICItemVendors iv ON iv.ItemID = d.ItemID " +
                                                          " AND iv.VendorID = [@VendorID] " +
                                " WHERE d." + GetPOIDName + " = [@POID]" +
                                " ORDER BY d.DetailID ");
            strSQLFromBase.addInt("@VendorID", VendorID);
            strSQLFromBase.addInt("@POID", lngID);

            if (DG.DB.Connection.ExecuteSQLStringWithRs(strSQLFromBase, out rs))
            {
                while (rs.HasMoreRecords())
                {
                    objDetail = CreateOrderDetail();
                    objDetail.SetMode = this._nMode;
                    objDetail.Load(rs);
                    Details.Add(objDetail);
                    rs.MoveNext();
                }
            }

            // Kits are linked only after every row is loaded, because a component may come before
            // or after its kit line. For each kit, every detail whose ParentKitID equals the kit's
            // DetailID gets KitParent set and is added to the kit's KitComponents; the scan
            // compares all n×n pairs.
            for (int i = 0; i < Details.Count; i++) //Handle the CoMerchKittingBase defined kit component collection.
            {
                if (Details[i].IsItemAKit)
                {
                    for (int j = 0; j < Details.Count; j++)
                    {
                        if (Details[j].ParentKitID == Details[i].DetailID)
                        {
                            Details[j].KitParent = Details[i];
                            Details[i].KitComponents.Add(Details[j]);
                        }
                    }
                }
            }

            // Closed after the linking loop, which works only on the in-memory details.
            DG.DB.Connection.CloseResults(rs);

            strSQLFromBase = null;
            rs = null;


        }

        public void LoadFromQuote(int lPOQuoteID, int lWarehouseID, int lBinID)
        {
            string strSQL = string.Empty;
            Results rs = null;
            CoPOOrderDetail objDetail = null;
            SQLString strSQLFromBase = null;

            // Builds an order from a quote. Header fields present in POQuotes are copied; fields
            // absent there keep their current values, with defaults applied; warehouse and bin
            // come from the arguments. Details are rebuilt from the quote lines, and POID stays
            // unassigned, so the result saves as a new order.
            strSQLFromBase = new SQLString();
            strSQLFromBase.Append("SELECT *" +
                        " FROM POQuotes" +
                        " WHERE QuoteID = [@POQuoteID]");
            strSQLFromBase.addInt("@POQuoteID", lPOQuoteID);

            if (DG.DB.Connection.ExecuteSQLStringWithRs(strSQLFromBase, out rs))
            {

                //give default values if needed
                POID = Math.Max(POID, 0);
                // Blank or whitespace numbers fall back to "(Next)" and "0"; the Math.Max fields
                // turn values below zero into 0.
                POMajor = (POMajor.Trim() != "") ? POMajor : "(Next)";
                POMinor = (POMinor.Trim() != "") ? POMinor : "0";
                OrderTypeID = (int)OrderTypes.Purchasing;
                ApprovedByID = (ApprovedByID.Trim() != "") ? ApprovedByID : "";
                Locked = false;
                VendorID = rs.FieldValueInt("VendorID");
                TransDate = rs.FieldValueDateTime("Date");
                Description = rs.FieldValueString("Description");
                ReqDate = rs.NZFieldValueDateTime("ReqDate");
                TermID = rs.NZFieldValueInt("TermID");
                TermDiscountRate = (Math.Max(TermDiscountRate, 0));
                TermDiscountDate = DG.DB.Utils.Basic.IsDateNull(TermDiscountDate) ? DG.DB.Utils.Basic.DateNull : TermDiscountDate;
                // The due date starts equal to the quote's date.
                DueDate = TransDate;
                ShipMethodID = rs.NZFieldValueInt("ShipMethodID");
                JobID = Math.Max(JobID, 0);
                PurchaserID = rs.NZFieldValueInt("PurchaserID");

                OrderToName = rs.FieldValueString("OrderToName");
                OrderToAddress = rs.FieldValueString("OrderToAddress");
                OrderToCity = rs.FieldValueString("OrderToCity");
                OrderToState = rs.FieldValueString("OrderToState");
                OrderToZip = rs.FieldValueString("OrderToZip");
                OrderToCountry = rs.FieldValueString("OrderToCountry");
                ShipToTypeID = (int)rs.NZFieldValueInt("ShipToTypeID");
                ShipToID = rs.NZFieldValueInt("ShipToID");
                ShipToAttn = rs.FieldValueString("ShipToAttn");
                ShipToName = rs.FieldValueString("ShipToName");
                ShipToAddress = rs.FieldValueString("ShipToAddress");
                ShipToCity = rs.FieldValueString("ShipToCity");
                ShipToState = rs.FieldValueString("ShipToState");
                ShipToZip = rs.FieldValueString("ShipToZip");
                ShipToCountry = rs.FieldValueString("ShipToCountry");

                CallID = Math.Max(CallID, 0);
                ClaimNumber = (ClaimNumber.Trim() != "") ? ClaimNumber : "";
                ABCDNumber = (ABCDNumber.Trim() != "") ? ABCDNumber : "";
                VendorConfirmationNumber = (VendorConfirmationNumber.Trim() != "") ? VendorConfirmationNumber : "";
                Remarks = rs.FieldValueString("Remarks");
                GLID = Math.Max(GLID, 0);
                BranchID = rs.FieldValueInt("BranchID");
                // The remit branch is looked up for the quote's branch rather than the default set
                // by the constructor.
                RemitBranchID = CoDBUtilities.cocn.GL.Branches.GetRemitBranchID(BranchID);
                WarehouseID = lWarehouseID;
                BinID = lBinID;


            }

            DG.DB.Connection.CloseResults(rs);

            //-------------------------------------------------------------------
            //POOrderDetails
            //-------------------------------------------------------------------

            Details.Clear();
            strSQLFromBase.Reset();

            // Stocked is 1 when the item has an inventory code. Stocked items take the inventory
            // GL and the adjustment GL and department from the inventory code; other items take
            // the expense GL and department from the expense code and leave the adjustment fields
            // null.
            strSQLFromBase.Append("SELECT qd.*, i.Item, i.Description [ItemDesc], iv.MFGNumber " +
                ", CASE WHEN i.InventoryCodeID IS NOT NULL THEN 1 ELSE 0 END [Stocked] " +
                ", CASE WHEN i.InventoryCodeID IS NOT NULL THEN ic.InventoryGLID ELSE ec.ExpenseGLID END [GLID] " +
                ", CASE WHEN i.InventoryCodeID IS NOT NULL THEN NULL ELSE ec.ExpenseDeptID END [DeptID] " +
                ", CASE WHEN i.InventoryCodeID IS NOT NULL THEN ic.AdjGLID ELSE NULL END [AdjGLID] " +
                ", CASE WHEN i.InventoryCodeID IS NOT NULL THEN ic.InventoryDeptID ELSE NULL END [AdjDeptID] " +
                " FROM POQuoteDetails qd " +
                "   INNER JOIN ICItems i ON i.ItemID = qd.ItemID " +
                "   LEFT JOIN ICInventoryCodes ic ON i.InventoryCodeID = ic.InventoryCodeID " +
                "   LEFT JOIN ICExpenseCodes ec ON i.ExpenseCodeID = ec.ExpenseCodeID  " +
                "   LEFT JOIN ICItemVendors iv ON iv.ItemID = qd.ItemID AND iv.VendorID = [@VendorID]" +
                " WHERE qd.QuoteID = [@POQuoteID]");
            strSQLFromBase.addInt("@POQuoteID", lPOQuoteID);
            strSQLFromBase.addInt("@VendorID", VendorID); 

            if (DG.DB.Connection.ExecuteSQLStringWithRs(strSQLFromBase, out rs))
            {
                while (rs.HasMoreRecords())
                {
                    objDetail = CreateOrderDetail();
                    objDetail.ItemID = rs.FieldValueInt("ItemID");
                    objDetail.Item = rs.FieldValueString("Item");
                    objDetail.ItemDesc = rs.FieldValueString("ItemDesc");
                    objDetail.Description = rs.FieldValueString("Description");
                    objDetail.Quantity = rs.FieldValueDouble("Quantity");
                    objDetail.UM = rs.FieldValueString("UM");
                    objDetail.ConvFactor = rs.FieldValueDouble("ConvFactor");
                    objDetail.Price = rs.FieldValueCurrency("Price");
                    objDetail.DisplayPrice = rs.FieldValueCurrency("Price");
                    objDetail.Discount = rs.FieldValueDouble("Discount");
                    objDetail.DisplayDiscount = rs.FieldValueDouble("Discount");
                    objDetail.Freight = rs.FieldValueCurrency("Freight");
                    objDetail.Stocked = rs.FieldValueBool("Stocked");
                    objDetail.GLID = rs.FieldValueInt("GLID");
                    objDetail.DeptID = rs.NZFieldValueInt("DeptID");
                    objDetail.AdjGLID = rs.NZFieldValueInt("AdjGLID");
                    objDetail.AdjDeptID = rs.NZFieldValueInt("AdjDeptID");
                    // Non-stocked lines carry the order's branch; stocked lines get branch 0.
                    if (objDetail.Stocked == false)
                    {
                        objDetail.BranchID = this.BranchID;
                    }
                    else
                    {
                        objDetail.BranchID = 0;
                    }
                    // Progress and keys are zeroed so the lines save as new rows.
                    objDetail.BackOrdered = 0;
                    objDetail.MFGNumber = rs.NZFieldValueString("MFGNumber");
                    objDetail.StockTypeID = 1;
                    objDetail.POID = 0;
                    objDetail.DetailID = 0;
                    objDetail.Received = 0;
                    objDetail.Canceled = 0;

                    // A default bin is created only for stocked lines, sized in stocking units:
                    // Quantity 2 with ConvFactor 12 gives a bin of 24 in the passed warehouse and
                    // bin.
                    if (objDetail.Stocked)
                    {
                        objDetail.SetDefaultBin(objDetail.ItemID, CoPOOrder.MODE_PO, (objDetail.Quantity * objDetail.ConvFactor),
                                                lWarehouseID, lBinID);
                    }

                    // Each detail is added before the next number is drawn, so lines run 1, 2, 3
                    // in quote order.
                    objDetail.LineNumber = GetNextLineNumber();

                    Details.Add(objDetail);

                    // The kit's components are appended right after the kit line, which keeps each
                    // kit ahead of its components for the ParentLineNumber matching in Save.
                    if (objDetail.IsItemAKit) //Handle the CoMerchKittingBase defined kit component collection.
                    {
                        CoPOOrderDetails KitComponents = null;

                        KitComponents = objDetail.GetKittingSubComponents(objDetail, this);

                        for (int i = 0; i < KitComponents.Count; i++)
                        {
                            Details.Add(KitComponents[i]);
                        }
                    }
                    rs.MoveNext();
                }
            }

            DG.DB.Connection.CloseResults(rs);

            strSQLFromBase = null;
            rs = null;

        }

        /// <summary>
        /// Checks every detail before Save writes anything. For a positive quantity, Received must
        /// lie between 0 and Quantity − Canceled: Quantity 10 with Canceled 3 allows at most 7, so
        /// 8 throws. For a negative quantity the range is mirrored: Quantity -10 with Canceled -3
        /// allows Received from -7 to 0. Zero-quantity lines are not checked. Each failure throws
        /// ApplicationException with the three values in the message.
        /// </summary>
        private void ValidateDetailQuantities()
        {
            CoPOOrderDetail oDetail = null;
            for (int i = 0; i < this.Details.Count; i++)
            {
                oDetail = this.Details[i];

                if (oDetail.Quantity > 0)
                {
                    if (oDetail.Received > oDetail.Quantity - oDetail.Canceled)
                    {
                        throw new ApplicationException(Strings.MessageStringGet(ME_NAME, "TheQuantityOfCalcquantityValueTostringLessQuantityCanceledOfCalccanceledValueTostringCannotBeLessThenTheReceivedQuantityOfMOorderdetailReceivedTostring",
                oDetail.Quantity.ToString()
                , oDetail.Canceled.ToString()
                , oDetail.Received.ToString()));
                    }

                    if (oDetail.Received < 0)
                    {
                        throw new ApplicationException(Strings.MessageStringGet(ME_NAME, "TheQuantityOfCalcquantityValueTostringLessQuantityCanceledOfCalccanceledValueTostringCannotBeMoreThenTheReturnedQuantityOfMOorderdetailReceivedTostring",
                                oDetail.Quantity.ToString()
                                , oDetail.Canceled.ToString()
                                , oDetail.Received.ToString()));
                    }
                }
                else if (oDetail.Quantity < 0)
                {
                    if (oDetail.Received < oDetail.Quantity - oDetail.Canceled)
                    {
                        throw new ApplicationException(Strings.MessageStringGet(ME_NAME, "TheQuantityOfCalcquantityValueTostringLessQuantityCanceledOfCalccanceledValueTostringCannotBeMoreThenTheReturnedQuantityOfMOorderdetailReceivedTostring",
                                oDetail.Quantity.ToString()
                                , oDetail.Canceled.ToString()
                                , oDetail.Received.ToString()));
                    }

                    if (oDetail.Received > 0)
                    {
                        throw new ApplicationException(Strings.MessageStringGet(ME_NAME, "TheQuantityOfCalcquantityValueTostringLessQuantityCanceledOfCalccanceledValueTostringCannotBeLessThenTheReceivedQuantityOfMOorderdetailReceivedTostring"
                                , oDetail.Quantity.ToString()
                                , oDetail.Canceled.ToString()
                                , oDetail.Received.ToString()));
                    }
                }
            }
        }

        public int Save(bool bCancelAndCreateNewRevision)
        {
            DG.DB.Command cmd = new DG.DB.Command();
            int lngTempPOID = 0;
            bool bTranStarted = false;
            Results rs = null;
            bool bFound = false;
            bool bWasPositiveQty = false;
            int lOldBinCount = 0;
            SQLStatement objSQLStatement = null;
            SQLString objSQLString = null;
            CoTG objTG = null;

            try
            {
                // Validation and the rights checks run before the transaction begins, so failing
                // either writes nothing.
                this.ValidateDetailQuantities();

                //------------------------------------------------
                //Check Security Rights
                //------------------------------------------------

                if (RTVMode == false)
                {
                    // A new order (POID 0 or IDNull) needs insert rights. Any other
                    // value needs write rights.
                    if (IsNewOrder)
                    {
                        DG.DB.Utils.Core.CheckRights("POOrders", DG.DB.Utils.Core.CO_RIGHTS_ENUM.coInsert);
                    }
                    else
                    {
                        DG.DB.Utils.Core.CheckRights("POOrders", DG.DB.Utils.Core.CO_RIGHTS_ENUM.coWrite);
                    }
                }
                else
                {
                    if (IsNewOrder)
                    {
                        DG.DB.Utils.Core.CheckRights("RTVOrders", DG.DB.Utils.Core.CO_RIGHTS_ENUM.coInsert);
                    }
                    else
                    {
                        DG.DB.Utils.Core.CheckRights("RTVOrders", DG.DB.Utils.Core.CO_RIGHTS_ENUM.coWrite);
                    }
                }

                if (bCancelAndCreateNewRevision == true)
                {
                    for (int i = 0; i < Details.Count; i++)
                    {
                        lOldBinCount = Details[i].Bins.Count;
                    }
                }

                // A mode never set (0) is saved as a purchase order.
                if (_nMode == 0)
                {
                    _nMode = MODE_PO;
                }

                // All writes below, including CancelOrder's own nested transaction, run inside
                // PO_PostOrder. CommitTrans gets the flag by ref, and the finally block rolls back
                // whenever the flag is still set on exit.
                DG.DB.Connection.BeginTrans("PO_PostOrder", ref bTranStarted);

                //-------------------------------------------------------------------
                //Cancel Order and create record for new REV
                //-------------------------------------------------------------------
                if (bCancelAndCreateNewRevision == true)
                {
                    //Update POMinor here - BEFORE Details are saved
                    POMinor = GetNextPOMinor();

                    //-------------------------------------------------------------------
                    //Clear ID's for new REV
                    //-------------------------------------------------------------------
                    for (int i = Details.Count - 1; i >= 0; i--)
                    {
                        // DetailID 0 makes the line save as a new row under the new revision's
                        // key.
                        Details[i].DetailID = 0;
                        bWasPositiveQty = (Details[i].Quantity > 0);
                        // Each line keeps only its open quantity: Quantity 10, Received 4 and
                        // Canceled 2 become Quantity 4 with Canceled 0.
                        Details[i].Quantity = Details[i].Quantity - (Details[i].Canceled + Details[i].Received);
                        Details[i].Canceled = 0;
                        // A line whose open quantity reaches zero or crosses its original sign is
                        // dropped: 10 ordered and 10 received gives 0 and is removed; -5 with -5
                        // received also gives 0 and is removed. The loop runs backwards so
                        // Remove(i) never shifts a line not yet visited.
                        if (Details[i].Quantity <= 0 & bWasPositiveQty == true)
                        {
                            Details.Remove(i);
                        }
                        else if (Details[i].Quantity >= 0 && bWasPositiveQty == false)
                        {
                            Details.Remove(i);
                        }
                        else
                        {
                            //BinID
                            for (int j = Details[i].Bins.Count - 1; j >= 0; j--)
                            {
                                // Surviving lines get the same treatment per bin, with
                                // ProcessedQty in place of Received; bins left with no open
                                // quantity are removed.
                                Details[i].Bins[j].ID = 0;
                                bWasPositiveQty = (Details[i].Bins[j].Quantity > 0);
                                Details[i].Bins[j].Quantity = Details[i].Bins[j].Quantity - (Details[i].Bins[j].CanceledQty + Details[i].Bins[j].ProcessedQty);
                                Details[i].Bins[j].CanceledQty = 0;
                                if (Details[i].Bins[j].Quantity <= 0 & bWasPositiveQty == true)
                                {
                                    Details[i].Bins.Remove(j);
                                }
                                else if (Details[i].Bins[j].Quantity >= 0 && bWasPositiveQty == false)
                                {
                                    Details[i].Bins.Remove(j);
                                }
                            }
                        }
                    }


                    //-------------------------------------------------------------------
                    //Clear POID for Newly revided POOrder
                    //-------------------------------------------------------------------
                    if (Details.Count > 0)
                    {
                        //-------------------------------------------------------------------
                        //Cancel PO / Create NEW one
                        //-------------------------------------------------------------------
                        CancelOrder(POID, true);

                        // Clearing POID and the message key makes the code below insert a new
                        // header, with the same POMajor and the minor chosen above, and save a new
                        // message row.
                        POID = DG.DB.Utils.Basic.IDNull;
                        POMessage.ID = DG.DB.Utils.Basic.IDNull;
                    }
                    else
                    {
                        //-------------------------------------------------------------------
                        //Cancel PO / Do NOT Create NEW one
                        //-------------------------------------------------------------------
                        CancelOrder(POID, false);
                        // Nothing remains open, so the old order is only cancelled; the
                        // transaction is committed and the old POID returned without writing a new
                        // revision.
                        DG.DB.Connection.CommitTrans("PO_PostOrder", ref bTranStarted);
                        return POID;
                    }
                }


                //-------------------------------------------------------------------
                //POOrders
                //-------------------------------------------------------------------
                // If new modify PO Number.
                //-------------------------------------------------------------------
                if (IsNewOrder)
                {
                    // New orders whose major number IsNextRegCounterKey accepts get one from the
                    // registry counter for their mode. The counter is drawn again while a POOrders
                    // row already holds that number with minor 0; an empty result ends the loop.
                    if (DG.Utils.Consts.IsNextRegCounterKey(POMajor))
                    {
                        objSQLString = new SQLString();
                        bFound = true;
                        while (bFound)
                        {
                            // Only PO and RTV modes draw a counter here.
                            switch (_nMode)
                            {
                                case MODE_PO:
                                    POMajor = DG.DB.Utils.Core.GetRegCounterEZ(DG.DB.Utils.Core.REG_SUBKEY_ENUM.REG_SUBKEY_PO, "O");
                                    break;
                                case MODE_RTV:
                                    POMajor = DG.DB.Utils.Core.GetRegCounterEZ(DG.DB.Utils.Core.REG_SUBKEY_ENUM.REG_SUBKEY_PORTV,
                                                                                                    "RTVNumber");
                                    break;
                            }
                            POMinor = "0";
                            objSQLString.Reset();
                            objSQLString.Append("SELECT 1 FROM POOrders WHERE PONumber = [@PONumber]");
                            objSQLString.addString("@PONumber", POMajor + "-" + POMinor);
                            if (!DG.DB.Connection.ExecuteSQLStringWithRs(objSQLString, out rs))
                            {
                                bFound = false;
                            }

                            DG.DB.Connection.CloseResults(rs);


                        }
                    }

                    // The new key comes from the POOrders/POID counter in every mode, quote mode
                    // included.
                    lngTempPOID = DG.DB.Utils.Core.GetCounter("POOrders", "POID");

                }
                else
                {
                    lngTempPOID = POID;
                }


                // From here ID returns this key, although POID is assigned only after commit.
                _lngTempPOID = lngTempPOID;


                //Insert/Modify POOrder

                objSQLStatement = new SQLStatement();
                // One statement object collects all columns and is then run as either insert or
                // update.
                objSQLStatement.Reset(GetPOOrdersName);

                // RTV rows store the major number alone as PONumber; other orders store
                // major-minor.
                if (RTVMode == false)
                {
                    objSQLStatement.addString("PONumber", POMajor + "-" + POMinor);
                }
                else
                {
                    objSQLStatement.addString("PONumber", POMajor);
                }

                objSQLStatement.addString("POMajor", POMajor);
                objSQLStatement.addString("POMinor", POMinor);
                objSQLStatement.addInt("OrderTypeID", OrderTypeID);
                // A status of 0 is saved as 1.
                objSQLStatement.addInt("StatusID", (StatusID == 0 ? 1 : StatusID));
                objSQLStatement.addInt("VendorID", VendorID);
                objSQLStatement.addDate("Date", TransDate);
                objSQLStatement.addString("Description", Description);
                objSQLStatement.addZNDate("ReqDate", ReqDate);
                objSQLStatement.addZNInt("TermID", TermID);
                objSQLStatement.addDouble("TermDiscountRate", TermDiscountRate);
                if (TermDiscountRate != 0)
                {
                    objSQLStatement.addZNDate("TermDiscountDate", TermDiscountDate);
                }
                else
                {
                    objSQLStatement.addZNDate("TermDiscountDate", DG.DB.Utils.Basic.DateNull);
                }
                objSQLStatement.addDate("DueDate", DG.DB.Utils.Basic.IsDateNull(DueDate) ? TransDate : DueDate);
                objSQLStatement.addZNInt("ShipMethodID", ShipMethodID);
                objSQLStatement.addZNInt("JobID", JobID);
                objSQLStatement.addZNInt("PurchaserID", PurchaserID);

                objSQLStatement.addString("OrderToName", OrderToName);
                objSQLStatement.addString("OrderToAddress", OrderToAddress);
                objSQLStatement.addString("OrderToCity", OrderToCity);
                objSQLStatement.addString("OrderToState", OrderToState);
                objSQLStatement.addString("OrderToZip", OrderToZip);
                objSQLStatement.addString("OrderToCountry", OrderToCountry);
                objSQLStatement.addZNInt("ShipToTypeID", ShipToTypeID);
                objSQLStatement.addZNInt("ShipToID", ShipToID);
                objSQLStatement.addString("ShipToAttn", ShipToAttn);
                objSQLStatement.addString("ShipToName", ShipToName);
                objSQLStatement.addString("ShipToAddress", ShipToAddress);
                objSQLStatement.addString("ShipToCity", ShipToCity);
                objSQLStatement.addString("ShipToState", ShipToState);
                objSQLStatement.addString("ShipToZip", ShipToZip);
                objSQLStatement.addString("ShipToCountry", ShipToCountry);

                objSQLStatement.addZNInt("CallID", CallID);
                objSQLStatement.addString("ClaimNumber", ClaimNumber);
                objSQLStatement.addString("ABCDNumber", ABCDNumber);
                objSQLStatement.addString("Remarks", Remarks);
                objSQLStatement.addString("ExportModule", ExportModule);
                objSQLStatement.addInt("GLID", GLID);
                objSQLStatement.addInt("BranchID", BranchID);
                objSQLStatement.addInt("RemitBranchID", RemitBranchID);
                objSQLStatement.addZNDate("EstArrivalDate", EstArrivalDate);
                objSQLStatement.addZNDate("EstShipDate", EstShipDate);
                objSQLStatement.addZNInt("WarehouseID", WarehouseID);
                objSQLStatement.addZNInt("BinID", BinID);

                objSQLStatement.addInt("SendMethodID", SendMethodID);
                objSQLStatement.addString("SendAddress", SendAddress);
                objSQLStatement.addZNInt("SendContactID", SendContactID);
                objSQLStatement.addBool("DoSend", this.DoSend);

                // Quote tables have none of the following columns.
                if (this.QPOMode == false)
                {
                    objSQLStatement.addZNInt("NoteID", _lNoteID);
                    objSQLStatement.addInt("NoteFlag", _lNoteFlag);
                    objSQLStatement.addInt("BaseTypeID", GetBaseTypeID());
                    objSQLStatement.addZNInt("OnHoldCodeID", OnHoldCodeID);
                    objSQLStatement.addBool("OnHold", OnHold);
                    objSQLStatement.addZNInt("ReturnMethodID", ReturnMethodID);
                    objSQLStatement.addZNInt("ReturnWarehouseID", ReturnWarehouseID);
                    objSQLStatement.addString("VendorRMANumber", VendorRMANumber);

                    if (RTVMode == true)
                    {
                        objSQLStatement.addZNInt("ShipFromTypeID", ShipFromTypeID);
                    }
                    objSQLStatement.addZNInt("ShipFromID", ShipFromID);
                    objSQLStatement.addString("ShipFromAttn", ShipFromAttn);
                    objSQLStatement.addString("ShipFromName", ShipFromName);
                    objSQLStatement.addString("ShipFromAddress", ShipFromAddress);
                    objSQLStatement.addString("ShipFromCity", ShipFromCity);
                    objSQLStatement.addString("ShipFromState", ShipFromState);
                    objSQLStatement.addString("ShipFromZip", ShipFromZip);
                    objSQLStatement.addString("ShipFromCountry", ShipFromCountry);

                    // A new order that already carries an approver is saved approved and locked,
                    // with the server time as approval date. Only POID equal to IDNull triggers
                    // this, not POID 0.
                    if (POID == DG.DB.Utils.Basic.IDNull && ApprovedByID != "")
                    {
                        objSQLStatement.addString("ApprovedByID", ApprovedByID);
                        objSQLStatement.addBool("Locked", true);
                        objSQLStatement.addPreparedString("ApprovedByDate", "GETDATE()");
                    }
                }

                // Updator and LastUpdate are written on inserts and updates alike.
                objSQLStatement.addString("UpdatorID", DG.Environment.Common.AppUserName);
                objSQLStatement.addPreparedString("LastUpdate", "GETDATE()");

                // A new order means insert. The key, creator and create date are supplied only
                // here, so updates never touch them.
                if (IsNewOrder)
                {
                    objSQLStatement.addInt(GetPOIDName, lngTempPOID);
                    objSQLStatement.addString("CreatorID", DG.Environment.Common.AppUserName);
                    objSQLStatement.addPreparedString("CreateDate", "GETDATE()");

                    DG.DB.Connection.ExecuteStatement(objSQLStatement, SQLStatement.StatementType
                                                    .statementTypeInsert, false);
                }
                else
                {
                    // Updates match the mode's key column against the existing POID.
                    objSQLStatement.Where.Append((GetPOIDName + " = [@POID]"));
                    objSQLStatement.Where.addInt("@POID", lngTempPOID);
                    DG.DB.Connection.ExecuteStatement(objSQLStatement, SQLStatement.StatementType.statementTypeModify, false);
                }

                //-------------------------------------------------------------------
                //POOrderDetails
                //-------------------------------------------------------------------
                int lDetailID = 0;
                // Starts at the highest DetailID among kept details; each detail's Save returns
                // the value handed to the next detail's Save.
                int lastDetailID = 0;


                if (_objDetails != null)
                {

                    // Deleted lines that were saved before and carry a RelatedDetailID are deleted
                    // in this first pass, ahead of the other deleted lines.
                    for (int i = 0; i < _objDetails.Count; i++)
                    {
                        if ((_objDetails[i].Deleted == true) && (_objDetails[i].DetailID > 0)
                                && (_objDetails[i].RelatedDetailID != DG.DB.Utils.Basic.IDNull))
                        {
                            _objDetails[i].Delete();
                        }
                    }

                    for (int i = 0; i < _objDetails.Count; i++)
                    {

                        // Deleted lines do not count toward the maximum DetailID; those already
                        // saved are deleted in this pass.
                        if (_objDetails[i].Deleted != true)
                        {
                            if (_objDetails[i].DetailID > lDetailID)
                            {
                                lDetailID = _objDetails[i].DetailID;
                            }
                        }
                        else if (_objDetails[i].DetailID > 0)
                        {
                            _objDetails[i].Delete();
                        }
                    }

                    lastDetailID = lDetailID;


                    // Maps each saved line's LineNumber to the DetailID it received. A line whose
                    // ParentKitID is still IDNull takes the DetailID of the saved line named by
                    // its ParentLineNumber, so a kit line must precede its components in Details;
                    // with no match, ParentKitID becomes 0.
                    Dictionary<string, int> components = new Dictionary<string, int>();

                    for (int i = 0; i < _objDetails.Count; i++)
                    {
                        if (_objDetails[i].Deleted == false)
                        {
                            if (_objDetails[i].ParentKitID == DG.DB.Utils.Basic.IDNull)
                            {
                                if (!string.IsNullOrEmpty(_objDetails[i].ParentLineNumber) && components.ContainsKey(_objDetails[i].ParentLineNumber))
                                {
                                    _objDetails[i].ParentKitID = components[_objDetails[i].ParentLineNumber];
                                }
                                else
                                {
                                    _objDetails[i].ParentKitID = 0;
                                }
                            }

                            // Each detail writes itself under lngTempPOID and the order's vendor,
                            // and must run after any kit line it belongs to.
                            lastDetailID = _objDetails[i].Save(lngTempPOID, VendorID, lastDetailID, bCancelAndCreateNewRevision);

                            //used to set the parents of its components...
                            if (components.ContainsKey(_objDetails[i].LineNumber))
                            {
                                // A repeated LineNumber replaces the earlier entry, so later
                                // components bind to the most recently saved line with that
                                // number.
                                components.Remove(_objDetails[i].LineNumber);
                                components.Add(_objDetails[i].LineNumber, _objDetails[i].DetailID);
                            }
                            else
                                components.Add(_objDetails[i].LineNumber, _objDetails[i].DetailID);
                        }
                    }
                }


                //-----------------------------------------------
                //Tracking Configuration - Stored Procedure
                //-----------------------------------------------
                if (this.QPOMode == false)
                {
                    // Tracking properties are handled only when the S/H registry setting
                    // EnableCustomProperties is above 0 and a properties object was built at some
                    // point during this object's life.
                    if ((Convert.ToDouble(DG.DB.Utils.Core.GetRegValue(0, "Config\\S/H", "EnableCustomProperties")) > 0) && this._bCreateTGPropertiesCalled)
                    {
                        // With the flag set, the getter never rebuilds, so null here means the
                        // properties were dropped by ClearTGProperties or TrackingConfigID = -1.
                        if (TGProperties != null) //Get initialized and set by client code or initialized from the default tracking configuration.
                        {
                            TGProperties.Parent = this;
                            TGProperties.Save();
                        }
                        else
                        {
                            //We have to remove the one that is there.
                            objTG = new CoTG();
                            // IDNull as the configuration removes the stored tracking link for
                            // this order.
                            objTG.UpdateTrackingConfigLink(DG.DB.Utils.Basic.IDNull, lngTempPOID, GetTG_PROPERTIES_ID);
                            objTG = null;
                        }
                    }

                    // Purchase and RTV orders run PO_PostOrder with their POID; quote orders run
                    // PO_PostQOrder with their POQID. Both run after the header and details are
                    // written, inside the same transaction.
                    cmd.SetProcedure("PO_PostOrder", (int)Command.StoredProcedureEnum.spExecute);
                    cmd.AddInt("@vi_POID", lngTempPOID);

                }
                else
                {
                    cmd.SetProcedure("PO_PostQOrder", (int)Command.StoredProcedureEnum.spExecute);
                    cmd.AddInt("@vi_POQID", lngTempPOID);
                }

                DG.DB.Connection.ExecuteCommand(cmd);

                cmd = null;
                objSQLStatement = null;
                objSQLString = null;

                //-------------------------------------------------------------------
                //Order Messages
                //-------------------------------------------------------------------

                POMessage.POMessage = true;
                // The message is saved under the new key after posting, still inside the
                // transaction; if POMessage was never read, it is first loaded by the current
                // POID.
                POMessage.Subject = "";
                POMessage.MessageTypeID = (int)DG.Utils.Consts.CO_SH_MESSAGE_TYPE_ENUM.shPOInternal;
                POMessage.Recurring = true;
                POMessage.Save(lngTempPOID);

                DG.DB.Connection.CommitTrans("PO_PostOrder", ref bTranStarted);
                // POID is assigned only after commit, so a failed save leaves the object's POID
                // unchanged.
                POID = lngTempPOID;

                return lngTempPOID;
            }
            finally
            {
                // Runs on every exit, including the early return for a fully cancelled revision.
                if (bTranStarted)
                {
                    DG.DB.Connection.RollbackTrans("PO_PostOrder", bTranStarted);
                }
            }
        }

        // A new order has POID IDNull (InitializeFields, and a cancelled revision's copy); 0 counts as new too.
        private bool IsNewOrder => POID == 0 || POID == DG.DB.Utils.Basic.IDNull;

        public int Save()
        {
            // Saves without cancelling the current order or creating a revision.
            return Save(false);
        }

        public int SaveLimitedEdit()
        {
            bool bTranStarted = false;
            SQLStatement objSQLStatement = null;
            int lDetailID = 0;

            try
            {
                // Saves only the fields that stay editable in limited edit: description, dates,
                // job, purchaser, reference texts and send settings. It always writes to the
                // POOrders table, matched on the mode's key column, needs write rights only, and
                // calls each detail's SaveLimitedEdit before running PO_PostOrder and saving the
                // message, all in one transaction.
                DG.DB.Utils.Core.CheckRights("POOrders", DG.DB.Utils.Core.CO_RIGHTS_ENUM.coWrite);
                DG.DB.Connection.BeginTrans("CoPOOrder.SaveLimitedEdit", ref bTranStarted);

                objSQLStatement = new SQLStatement();
                objSQLStatement.Reset("POOrders");

                objSQLStatement.addString("Description", Description);
                objSQLStatement.addZNDate("ReqDate", ReqDate);
                objSQLStatement.addZNInt("JobID", JobID);
                objSQLStatement.addZNInt("PurchaserID", PurchaserID);

                objSQLStatement.addString("ClaimNumber", ClaimNumber);
                objSQLStatement.addString("ABCDNumber", ABCDNumber);
                objSQLStatement.addString("Remarks", Remarks);
                objSQLStatement.addString("ExportModule", ExportModule);
                objSQLStatement.addZNDate("EstArrivalDate", EstArrivalDate);
                objSQLStatement.addZNDate("EstShipDate", EstShipDate);

                objSQLStatement.addInt("SendMethodID", SendMethodID);
                objSQLStatement.addString("SendAddress", SendAddress);
                objSQLStatement.addZNInt("SendContactID", SendContactID);
                objSQLStatement.addBool("DoSend", DoSend);

                objSQLStatement.addString("UpdatorID", DG.Environment.Common.AppUserName);
                objSQLStatement.addPreparedString("LastUpdate", "GETDATE()");

                objSQLStatement.Where.Append((GetPOIDName + " = [@POID]"));
                objSQLStatement.Where.addInt("@POID", POID);

                DG.DB.Connection.ExecuteStatement(objSQLStatement, SQLStatement.StatementType.statementTypeModify, false);

                //-------------------------------------------------------------------
                //POOrderDetails
                //-------------------------------------------------------------------

                if (_objDetails != null)
                {
                    for (int i = 0; i < _objDetails.Count; i++)
                    {
                        lDetailID = _objDetails[i].SaveLimitedEdit();
                    }

                    Command cmd = new Command();
                    cmd.SetProcedure("PO_PostOrder", (int)Command.StoredProcedureEnum.spExecute);
                    cmd.AddInt("@vi_POID", POID);
                    DG.DB.Connection.ExecuteCommand(cmd);

                    cmd = null;
                }

                objSQLStatement = null;
                //-------------------------------------------------------------------
                //Order Messages
                //-------------------------------------------------------------------

                POMessage.POMessage = true;
                POMessage.Subject = "";
                POMessage.MessageTypeID = (int)DG.Utils.Consts.CO_SH_MESSAGE_TYPE_ENUM.shPOInternal;
                POMessage.Recurring = true;
                POMessage.Save(POID);

                DG.DB.Connection.CommitTrans("CoPOOrder.SaveLimitedEdit", ref bTranStarted);

                return POID;
            }
            finally
            {
                if (bTranStarted)
                {
                    DG.DB.Connection.RollbackTrans("CoPOOrder.SaveLimitedEdit", bTranStarted);
                }
            }
        }

        public CoSHDBFiles DBFiles(bool bEnableInit)
        {
            // Builds the attached-files object on the first call with bEnableInit true, using the
            // receipt source for non-RTV orders and the RTV source otherwise, with the loaded
            // header ID. With bEnableInit false it returns whatever exists, which can be null.
            if (_oDBFiles == null & bEnableInit == true)
            {
                _oDBFiles = new CoSHDBFiles();
                if (RTVMode == false)
                {
                    _oDBFiles.InitData((int)DG.DB.Utils.Core.SH_DB_FILE_SOURCES_ENUM.shFPOReceipts, this, _lDBFileHeaderID);
                }
                else
                {
                    _oDBFiles.InitData((int)DG.DB.Utils.Core.SH_DB_FILE_SOURCES_ENUM.shFRTV, this, _lDBFileHeaderID);
                }
                _bHasDBFiles = true;

            }
            return _oDBFiles;
        }

        public CoSHDBFiles DBFiles()
        {
            return DBFiles(true);
        }

        private string GetNextPOMinor()
        {
            Results rs = null;
            string strNextPOMinor = string.Empty;
            // Returns one more than the highest POMinor stored for this POMajor: a highest minor
            // of 2 gives "3". With no rows, ISNULL yields -1 and the result is "0"; a failed query
            // or an unparsable value also gives "0".
            try
            {
                SQLString oSQLBase = new SQLString();
                oSQLBase.Append("SELECT ISNULL(MAX(POMinor),-1) [MaxPOMinor] FROM POOrders WHERE POMajor = [@POMajor]");
                oSQLBase.addString("@POMajor", POMajor);
                if (DG.DB.Connection.ExecuteSQLStringWithRs(oSQLBase, out rs))
                {
                    strNextPOMinor = rs.FieldValueString("MaxPOMinor");
                }
            }
            finally
            {
                DG.DB.Connection.CloseResults(rs);
            }

            int i;
            if (int.TryParse(strNextPOMinor, out i))
            {
                return (i + 1).ToString();
            }

            return "0";
        }

        private void CancelOrder(int lngPOID, bool bRevised)
        {
            // Cancels every open quantity of an order inside its own named transaction, which
            // nests inside Save's. Detail and bin Canceled columns are set to what remains open,
            // the header's Revised flag is written, PO_PostOrder runs, and the status becomes
            // canceled only if the order then has no detail rows.
            bool bTranStarted = false;
            string strSQL = string.Empty;
            SQLString strSQLFromBase = null;
            Command cmd = null;

            try
            {
                DG.DB.Connection.BeginTrans("PO_CancelOrder", ref bTranStarted);

                //-------------------------------------------------------------------
                //Cancel the PODetails
                //-------------------------------------------------------------------
                strSQLFromBase = new SQLString();
                // Non-RTV lines cancel Quantity − Received, so 10 ordered with 4 received cancels
                // 6; RTV return lines use Arrived for stocked items and Shipped for non-stocked
                // ones. Backordered is zeroed.
                strSQLFromBase.Append("UPDATE POOrderDetails SET Canceled = CASE WHEN IsRTVReturn = 0 THEN Quantity - Received " +
                  " ELSE CASE WHEN Stocked = 1 THEN Quantity - Arrived ELSE Quantity - Shipped END END, " +
                  " Backordered = 0,  UpdatorID = [@UpdatorID], LastUpdate = GETDATE() " +
                  " WHERE POID = [@POID]");
                strSQLFromBase.addString("@UpdatorID", DG.Environment.Common.AppUserName);
                strSQLFromBase.addInt("@POID", lngPOID);

                DG.DB.Connection.ExecuteSQLString(strSQLFromBase);

                //-------------------------------------------------------------------
                //Update the PODetailBins
                //-------------------------------------------------------------------
                strSQLFromBase.Reset();
                // Bins follow the same rule, using Arrived for every RTV return bin.
                strSQLFromBase.Append("UPDATE POOrderDetailBins SET Canceled = CASE WHEN IsRTVReturn = 0 THEN Quantity - Received ELSE Quantity - Arrived END, " +
                       " UpdatorID = [@UpdatorID], " +
                       " LastUpdate = getdate() " +
                       " WHERE POID = [@POID]");

                strSQLFromBase.addString("@UpdatorID", DG.Environment.Common.AppUserName);
                strSQLFromBase.addInt("@POID", lngPOID);

                DG.DB.Connection.ExecuteSQLString(strSQLFromBase);

                //-------------------------------------------------------------------
                //Flag the order itself as revised / canceled
                //-------------------------------------------------------------------

                strSQLFromBase.Reset();
                // Revised is written as -1 for a revision and 0 for a plain cancel.
                strSQLFromBase.Append("UPDATE POOrders SET Revised = " + (bRevised == true ? (-1).ToString() : (0).ToString()) + "," +
                "UpdatorID = [@UpdatorID], LastUpdate = GETDATE()" +
                "WHERE POID = [@POID]");
                strSQLFromBase.addString("@UpdatorID", DG.Environment.Common.AppUserName);
                strSQLFromBase.addInt("@POID", lngPOID);

                DG.DB.Connection.ExecuteSQLString(strSQLFromBase);

                strSQLFromBase = null;

                //-------------------------------------------------------------------
                //Run stored procedure to cancel order
                //-------------------------------------------------------------------
                cmd = new Command();
                cmd.SetProcedure("PO_PostOrder", (int)Command.StoredProcedureEnum.spExecute);
                cmd.AddInt("@vi_POID", lngPOID);

                DG.DB.Connection.ExecuteCommand(cmd);

                cmd = null;

                //-------------------------------------------------------------------
                //Check whether order should be "cancelled"
                //-------------------------------------------------------------------
                strSQLFromBase = new SQLString();

                strSQLFromBase.Reset();
                // Runs after the stored procedure, so it sees the detail rows as the procedure
                // left them; an order that still has any detail row keeps its status.
                strSQLFromBase.Append("UPDATE POOrders SET StatusID = " + ((int)DG.DB.Utils.Core.PO_ORDER_STATUS_TYPES.OSTCanceled).ToString() +
                                      " WHERE POID = [@POID] AND POID NOT IN (SELECT POID FROM POOrderDetails) ");
                strSQLFromBase.addInt("@POID", lngPOID);
                DG.DB.Connection.ExecuteSQLString(strSQLFromBase);

                strSQLFromBase = null;
                DG.DB.Connection.CommitTrans("PO_CancelOrder", ref bTranStarted);
            }
            finally
            {
                if (bTranStarted)
                {
                    DG.DB.Connection.RollbackTrans("PO_CancelOrder", bTranStarted);
                }
            }
        }

        public void RunPOExportUpdate(int lExportModuleID, int lPOID)
        {
            // Marks an order as sent through an export module: send method, complete status, Sent
            // and ExportModule are set, SendAddress takes the module's Name, and the order is also
            // locked when the PO registry setting LockPOAfterPrinting is on. No rights check or
            // transaction is used here.
            string strUpdateLock = "";
            if (DG.DB.Utils.Core.GetRegValueEZBool(DG.DB.Utils.Core.REG_SUBKEY_ENUM.REG_SUBKEY_PO, "LockPOAfterPrinting"))
            {
                // Goes into the SET list with its trailing comma, so the statement reads the same
                // with or without the lock.
                strUpdateLock = "Locked = 1,";
            }

            SQLString strSQLFromBase = null;

            strSQLFromBase = new SQLString();
            strSQLFromBase.Append("UPDATE POOrders SET SendMethodID = " + ((int)DG.DB.Utils.Core.CO_SEND_METHODS_ENUM.smSend).ToString()
                                    + ",SendStatusID = " + ((int)DG.DB.Utils.Core.CO_SEND_STATUSES_ENUM.ssSendComplete).ToString()
                                    + ",SendAddress = [@SendAddress]," + strUpdateLock + "Sent = 1, ExportModule = (SELECT ModuleName FROM SHExportModules WHERE SHExportModuleID = [@ExportModuleID]) WHERE POID = [@POID]");
            strSQLFromBase.addInt("@POID", lPOID);
            strSQLFromBase.addInt("@ExportModuleID", lExportModuleID);
            strSQLFromBase.addString("@SendAddress", DG.DB.Connection
                                    .GetSingleDBValueString("Name", "SHExportModules", "SHExportModuleID = " + lExportModuleID.ToString()));
            DG.DB.Connection.ExecuteSQLString(strSQLFromBase);
        }

        public void UpdateForSent(int iPOID, int iSendMethodID, string sSendAddress)
        {
            // Records a completed send. A send method of 0 or less leaves the stored method
            // unchanged; locking follows the LockPOAfterPrinting setting.
            SQLStatement objSQLStatement = new SQLStatement("POOrders");
            objSQLStatement.addInt("SendStatusID", (int)DG.DB.Utils.Core.CO_SEND_STATUSES_ENUM.ssSendComplete);
            objSQLStatement.addString("SendAddress", sSendAddress);

            if (iSendMethodID > 0)
            {
                objSQLStatement.addInt("SendMethodID", iSendMethodID);
            }

            if (DG.DB.Utils.Core.GetRegValueEZBool(DG.DB.Utils.Core.REG_SUBKEY_ENUM.REG_SUBKEY_PO, "LockPOAfterPrinting"))
            {
                objSQLStatement.addBool("Locked", true);
            }

            objSQLStatement.addBool("Sent", true);
            objSQLStatement.addString("UpdatorID", DG.Environment.Common.AppUserName);
            objSQLStatement.addPreparedString("LastUpdate", "GETDATE()");
            objSQLStatement.Where.Append("POID = [@ID]");
            objSQLStatement.Where.addInt("@ID", iPOID);

            DG.DB.Connection.ExecuteStatement(objSQLStatement, SQLStatement.StatementType.statementTypeModify, false);
        }

        public void UpdateCanceledQuantities()
        {
            // Writes the in-memory Canceled values of each detail and bin, recomputes BackOrdered
            // from the stored values, then runs PO_PostOrder, all in one transaction. Rows are
            // matched by each detail's own POID and DetailID and each bin's ID, so the details
            // must have been loaded or saved first.
            bool bTranStarted = false;
            string strSQL = string.Empty;
            SQLString strSQLFromBase = null;

            try
            {
                DG.DB.Connection.BeginTrans("UpdateCanceledQuantities", ref bTranStarted);

                strSQLFromBase = new SQLString();
                //-------------------------------------------------------------------
                //Cancel the PODetails
                //-------------------------------------------------------------------
                for (int i = 0; i < this.Details.Count; i++)
                {

                    strSQLFromBase.Reset();
                    strSQLFromBase.Append("UPDATE POOrderDetails " +
                                          " SET Canceled = [@Canceled] " +
                                          " WHERE POID = [@POID]" +
                                          " AND DetailID = [@DetailID]");
                    strSQLFromBase.addDouble("@Canceled", Details[i].Canceled);
                    strSQLFromBase.addInt("@POID", Details[i].POID);
                    strSQLFromBase.addInt("@DetailID", Details[i].DetailID);

                    DG.DB.Connection.ExecuteSQLString(strSQLFromBase);

                    for (int j = 0; j < Details[i].Bins.Count; j++)
                    {
                        strSQLFromBase.Reset();
                        strSQLFromBase.Append("UPDATE POOrderDetailBins " +
                                              " SET Canceled = [@Canceled] " +
                                              " WHERE PODetailBinID = [@PODetailBinID]");
                        strSQLFromBase.addDouble("@Canceled", Details[i].Bins[j].CanceledQty);
                        strSQLFromBase.addInt("@PODetailBinID", Details[i].Bins[j].ID);
                        DG.DB.Connection.ExecuteSQLString(strSQLFromBase);
                    }

                    // Runs after the Canceled update so the CASE reads the new value: Quantity 10,
                    // Received 4 and Canceled 2 give BackOrdered 4; zero or negative quantities
                    // give 0.
                    strSQLFromBase.Reset();
                    strSQLFromBase.Append("UPDATE POOrderDetails " +
                                          " SET BackOrdered = CASE WHEN Quantity > 0 THEN Quantity - Received - Canceled" +
                                              " ELSE 0 END," +
                                              " UpdatorID = [@UpdatorID]," +
                                              " LastUpdate = GETDATE() " +
                                          " WHERE POID = [@POID]" +
                                          "AND DetailID = [@DetailID]");
                    strSQLFromBase.addString("@UpdatorID", DG.Environment.Common.AppUserName);
                    strSQLFromBase.addInt("@POID", Details[i].POID);
                    strSQLFromBase.addInt("@DetailID", Details[i].DetailID);

                    DG.DB.Connection.ExecuteSQLString(strSQLFromBase);
                }

                strSQLFromBase = null;

                //-------------------------------------------------------------------
                //Run stored procedure to cancel order
                //-------------------------------------------------------------------
                Command cmd = new Command();
                cmd.SetProcedure("PO_PostOrder", (int)Command.StoredProcedureEnum.spExecute);
                // ID is POID once the order has been loaded or saved.
                cmd.AddInt("@vi_POID", ID);

                DG.DB.Connection.ExecuteCommand(cmd);

                cmd = null;

                DG.DB.Connection.CommitTrans("UpdateCanceledQuantities", ref bTranStarted);
            }
            finally
            {
                if (bTranStarted)
                {
                    DG.DB.Connection.RollbackTrans("UpdateCanceledQuantities", bTranStarted);
                }
            }
        }

        public bool ImportTransactionLinks(CoPOOrderTransactionLinks oTransactionLinks, int lVendorID
                , bool bAddToExistingDetails, bool bConsumeUnlinkedQuantitiesFirst
                , ref CoPOOrderDetail oOrderDetail, int lDefaultWarehouseID
                , int lOverrideWarehouseID, int lOverrideBinID)
        {
            // Folds each transaction link into the order's details. A link may first be moved to
            // an override warehouse and bin. With bAddToExistingDetails it is added to a bin
            // already linked to the same source and location, or else to a matching detail as a
            // new bin; otherwise a new detail is created from the item unless limited edit is on.
            // Outside limited edit, the detail quantity is then reconciled to its bins. A passed
            // oOrderDetail restricts additions to that detail and returns it updated.
            int i = 0;
            int lDetailIndex = -1;
            bool bDoSingleDetailAddOnly = false;
            CoPOOrderDetail oDetail = null;
            CoICDetailBin oDetailBin = null;

            if (oOrderDetail != null)
            {
                bDoSingleDetailAddOnly = true;
            }

            for (int j = 0; j < oTransactionLinks.Count; j++)
            {

                if (lOverrideWarehouseID > 0) //If not overriding warehouse, trust that the transaction link has proper warehouse
                {
                    oTransactionLinks[j].WarehouseID = lOverrideWarehouseID;

                    if (lOverrideBinID > 0) //If overriding bin, use override bin
                    {
                        oTransactionLinks[j].BinID = lOverrideBinID;
                    }
                    else if (!bDoSingleDetailAddOnly) //If not single detail add, create new detail and then select default bin
                    {
                        // A temporary detail is created only to call GetDefaultBinID for the
                        // link's item, stock type and warehouse.
                        oDetail = CreateOrderDetail();
                        oTransactionLinks[j].BinID = oDetail.GetDefaultBinID(oTransactionLinks[j].ItemID, oTransactionLinks[j].StockTypeID, oTransactionLinks[j].WarehouseID);
                        oDetail = null;
                    }
                    else //Need to use passed detail to select default bin
                    {
                        oTransactionLinks[j].BinID = oOrderDetail.GetDefaultBinID(oTransactionLinks[j].ItemID, oTransactionLinks[j].StockTypeID, oTransactionLinks[j].WarehouseID);
                    }
                }

                lDetailIndex = -1;

                //Decide which detail to add to (existing or new)
                if (bAddToExistingDetails) //Look for existing detail to add to
                {
                    for (i = 0; i < Details.Count; i++)
                    {
                        oDetail = Details[i];

                        // A detail qualifies when item and stock type match, the link quantity has
                        // the same sign as the detail's open quantity (Quantity − Canceled), and
                        // the detail has no PO receipt links.
                        if ((oTransactionLinks[j].ItemID == oDetail.ItemID) &&
                                (oTransactionLinks[j].StockTypeID == oDetail.StockTypeID) &&
                                ((oTransactionLinks[j].Quantity > 0) == (oDetail.Quantity - oDetail.Canceled > 0)) &&
                                (!oDetail.HasPOReceiptLinks()))
                        {
                            //Check if there is already a bin to accomodate

                            //Look for identically linked bin
                            for (int k = 0; k < oDetail.Bins.Count; k++)
                            {
                                oDetailBin = oDetail.Bins[k];

                                // && binds tighter than ||: a bin matches when it shares a
                                // positive SODetailBinID (only with a detail ConvFactor of 1 or
                                // more and a bin ConvFactor of 1) or a positive CallMaterialBinID,
                                // and in either case sits in the same warehouse and bin.
                                if (((oDetailBin.SODetailBinID == oTransactionLinks[j].SODetailBinID) &&
                                        oDetail.ConvFactor >= 1 && oDetailBin.ConvFactor == 1 && oDetailBin.SODetailBinID > 0 ||
                                        (oDetailBin.CallMaterialBinID == oTransactionLinks[j].CallMaterialBinID &&
                                        oDetailBin.CallMaterialBinID > 0))
                                        && (oDetailBin.WarehouseID == oTransactionLinks[j].WarehouseID) && (oDetailBin.BinID == oTransactionLinks[j].BinID))
                                {
                                    break;
                                }
                                else
                                {
                                    // Cleared on a miss, so a non-null value after the loop means
                                    // a matching bin.
                                    oDetailBin = null;
                                }
                            }
                            
                            if (oDetailBin != null)
                            {
                                if (bDoSingleDetailAddOnly) //Only add to specified detail
                                {
                                    if (oDetail.DetailID == oOrderDetail.DetailID)
                                    {
                                        lDetailIndex = i;
                                        break; //Stop looking because found add to specified detail
                                    }
                                }
                                else
                                {
                                    lDetailIndex = i;
                                    break; //Stop looking because found to add to any other detail
                                }
                            }
                        }

                        // Reset at the end of every pass, so oDetail and oDetailBin stay set only
                        // when a break left the loop.
                        oDetail = null;
                        oDetailBin = null;
                    }

                    //If not adding to (a) duplicate detail, look for a detail for same item that is an addable detail
                    if (lDetailIndex == -1 && oDetail == null && oDetailBin == null) //Wasn't found 
                    {
                        // Falls back to any detail with the same item and stock type, a ConvFactor
                        // of 1 or more and the same quantity sign, unless the link's
                        // StockingCodeID is 3; the link then becomes a new bin on that detail.
                        for (i = 0; i < Details.Count; i++)
                        {
                            oDetail = Details[i];

                            if ((oTransactionLinks[j].ItemID == oDetail.ItemID) &&
                                    (oTransactionLinks[j].StockTypeID == oDetail.StockTypeID) &&
                                    (oDetail.ConvFactor >= 1) &&
                                    ((oTransactionLinks[j].Quantity > 0) ==
                                    ((oDetail.Quantity - oDetail.Canceled) > 0)) &&
                                    (oTransactionLinks[j].StockingCodeID != 3))
                            {
                                if (bDoSingleDetailAddOnly) //Only add to specified detail
                                {
                                    if (oDetail.DetailID == oOrderDetail.DetailID)
                                    {
                                        lDetailIndex = i;
                                        break; //Stop looking because found add to 
                                               //specified detail
                                    }
                                }
                                else
                                {
                                    lDetailIndex = i;
                                    break; //Stop looking because found to add to any other detail
                                }
                            }

                            oDetail = null;
                        }
                    }
                }

                if (bDoSingleDetailAddOnly) //Override any detail found
                {
                    // For a single-detail add the passed detail is the target whatever the
                    // searches found; a matched bin survives only when it belongs to a detail with
                    // that DetailID.
                    oDetail = oOrderDetail;
                }

                //Add to or create the detail bin
                if (oDetailBin != null && oDetail != null)  //If detail bin exists, add to it rather than create another one
                {
                    // Canceled quantity on the matched bin is taken back first: with CanceledQty
                    // 3, a link of 2 leaves 1 canceled, while a link of 5 adds 2 to Quantity and
                    // zeroes CanceledQty.
                    if (oDetailBin.CanceledQty > 0)
                    {
                        if (oDetailBin.CanceledQty >= oTransactionLinks[j].Quantity)
                        {
                            oDetailBin.CanceledQty = oDetailBin.CanceledQty - oTransactionLinks[j].Quantity;
                        }
                        else
                        {
                            oDetailBin.Quantity = oDetailBin.Quantity + (oTransactionLinks[j].Quantity - oDetailBin.CanceledQty);
                            oDetailBin.CanceledQty = 0;
                        }
                    }
                    else
                    {
                        oDetailBin.Quantity = oDetailBin.Quantity + oTransactionLinks[j].Quantity;
                    }
                    oDetailBin = null;
                }
                else if (i >= 0 && oDetail != null)  //If a target order detail was identified, use it!
                {
                    CreateDetailBinFromTransactionLink(oTransactionLinks[j], oDetail, bConsumeUnlinkedQuantitiesFirst);
                }
                else if (!_bLimitedEdit) //Create new detail for addition only if not in limited edit mode                      
                {
                    // The new detail starts at quantity 0 with one bin for the link; the
                    // reconciliation below then sets its quantity from the bins.
                    oDetail = CreateOrderDetail();
                    if (oDetail.SetFromItem(oTransactionLinks[j].ItemID, lVendorID) == false) //Prevent item not found error
                    {
                        // An item that cannot be set ends the whole loop, so later links are
                        // skipped while the method still returns true.
                        break;
                    }
                    oDetail.Quantity = 0;
                    CreateDetailBinFromTransactionLink(oTransactionLinks[j], oDetail, false); //Can never consume a brand new detail's quantities
                    _objDetails.Add(oDetail);
                }

                //Synchronize top level detail quantity with detail bin quantity
                if (!this._bLimitedEdit) //Update the detail quantities if not in limited edit mode
                {
                    // oDetail is non-null whenever limited edit is off, since one of the three
                    // branches above set or created it.
                    ReconcileDetailQuantityToBinQuantity(oDetail, oTransactionLinks[j].Quantity, lDefaultWarehouseID);

                    if (bDoSingleDetailAddOnly)
                    {
                        // The ref parameter hands back the detail that received the link.
                        oOrderDetail = oDetail;
                    }

                    oDetail = null;
                }

            }

            return true;
        }

        //OVERLOADS
        public bool ImportTransactionLinks(CoPOOrderTransactionLinks oTransactionLinks, int lVendorID, bool bAddToExistingDetails, bool bConsumeUnlinkedQuantitiesFirst, ref CoPOOrderDetail oOrderDetail, int lDefaultWarehouseID, int lOverrideWarehouseID)
        {
            // The overloads fill 0 for the omitted override bin, override warehouse and default
            // warehouse, and 0 means no override. The shortest one passes a null detail, so
            // additions are not limited to a single detail.
            return this.ImportTransactionLinks(oTransactionLinks, lVendorID, bAddToExistingDetails, bConsumeUnlinkedQuantitiesFirst, ref oOrderDetail, lDefaultWarehouseID, lOverrideWarehouseID, 0);
        }


        public bool ImportTransactionLinks(CoPOOrderTransactionLinks oTransactionLinks, int lVendorID, bool bAddToExistingDetails, bool bConsumeUnlinkedQuantitiesFirst, ref CoPOOrderDetail oOrderDetail, int lDefaultWarehouseID)
        {
            return this.ImportTransactionLinks(oTransactionLinks, lVendorID, bAddToExistingDetails, bConsumeUnlinkedQuantitiesFirst, ref oOrderDetail, lDefaultWarehouseID, 0, 0);
        }

        public bool ImportTransactionLinks(CoPOOrderTransactionLinks oTransactionLinks, int lVendorID, bool bAddToExistingDetails, bool bConsumeUnlinkedQuantitiesFirst, ref CoPOOrderDetail oOrderDetail)
        {
            return this.ImportTransactionLinks(oTransactionLinks, lVendorID, bAddToExistingDetails, bConsumeUnlinkedQuantitiesFirst, ref oOrderDetail, 0, 0, 0);
        }

        public bool ImportTransactionLinks(CoPOOrderTransactionLinks oTransactionLinks, int lVendorID, bool bAddToExistingDetails, bool bConsumeUnlinkedQuantitiesFirst)
        {
            CoPOOrderDetail oDummyDetail = null;
            return this.ImportTransactionLinks(oTransactionLinks, lVendorID, bAddToExistingDetails,
                                               bConsumeUnlinkedQuantitiesFirst, ref oDummyDetail);
        }

        private void ReconcileDetailQuantityToBinQuantity(CoPOOrderDetail oDetail, double dblJustAddedTransQty, int lDefaultWarehouseID)
        {
            // Brings a detail's quantity in line with its bins and, for a ConvFactor other than 1,
            // adjusts one bin so the bins add up to the detail quantity in stocking units. Bin
            // totals are in stocking units, bin Quantity times bin ConvFactor.
            double dblTotalDetailBinQty = 0;
            double dblTotalDetailBinCanceledQty = 0;
            double dblUnlockedDetailBinQty = 0;
            double dblRequiredQtyChange = 0;

            CoICDetailBin oDetailBin = null;

            int lBinIndex = -1;

            //Calc stocking quantity
            double dblStockingQuantity = 0;

            for (int i = 0; i < oDetail.Bins.Count; i++)
            {
                dblTotalDetailBinQty = dblTotalDetailBinQty + (oDetail.Bins[i].Quantity * oDetail.Bins[i].ConvFactor);
                dblTotalDetailBinCanceledQty = dblTotalDetailBinCanceledQty + (oDetail.Bins[i].CanceledQty * oDetail.Bins[i].ConvFactor);

                // The unlocked total counts only bins without a linked transaction, net of their
                // canceled quantity.
                if (!oDetail.Bins[i].LinkedTransactionExists)
                {
                    dblUnlockedDetailBinQty = dblUnlockedDetailBinQty + ((oDetail.Bins[i].Quantity - oDetail.Bins[i].CanceledQty) * oDetail.Bins[i].ConvFactor);
                }
            }

            // With ConvFactor 1 the detail simply copies the bin totals and no bin is adjusted.
            if (oDetail.ConvFactor == 1)
            {
                oDetail.Quantity = dblTotalDetailBinQty;
                oDetail.Canceled = dblTotalDetailBinCanceledQty;
                return;
            }

            // A positive addition the unlocked bins cannot absorb rolls the detail up to whole
            // purchase units: bins totalling 30 with ConvFactor 12 give 2.5, rounded up to 3. When
            // the unlocked bins can absorb it, the detail quantity stays as it is.
            if (dblJustAddedTransQty > 0) //Check for roll up of detail
            {
                if (dblJustAddedTransQty > dblUnlockedDetailBinQty) //Roll up
                {
                    //First reconcile to detail bins

                    dblStockingQuantity = dblTotalDetailBinQty / oDetail.ConvFactor;

                    if (dblStockingQuantity > System.Math.Truncate(dblStockingQuantity))
                    {
                        oDetail.Quantity = System.Math.Truncate(dblStockingQuantity) + 1;
                    }
                    else
                    {
                        oDetail.Quantity = dblStockingQuantity;
                    }
                }
            }
            else if (dblJustAddedTransQty < dblUnlockedDetailBinQty) //Check for roll down of detail
            {
                // Additions below the unlocked total roll down: bins totalling -30 with ConvFactor
                // 12 give -2.5, which is below its truncation -2 and becomes -3. A non-negative
                // fraction fails the test and is kept unrounded.
                dblStockingQuantity = dblTotalDetailBinQty / oDetail.ConvFactor;

                if (dblStockingQuantity < System.Math.Truncate(dblStockingQuantity))
                {
                    oDetail.Quantity = System.Math.Truncate(dblStockingQuantity) - 1;
                }
                else
                {
                    oDetail.Quantity = dblStockingQuantity;
                }
            }

            //Then reconcile to detail based on stocking quantity
            dblStockingQuantity = oDetail.Quantity * oDetail.ConvFactor;

            // Continuing the roll-up example: 3 × 12 = 36 stocking units, bins hold 30 with none
            // canceled, so 6 more units are needed.
            dblRequiredQtyChange = dblStockingQuantity - dblTotalDetailBinQty - dblTotalDetailBinCanceledQty;
            lBinIndex = -1;

            if (dblRequiredQtyChange != 0)
            {
                for (int i = 0; i < oDetail.Bins.Count; i++)
                {
                    oDetailBin = oDetail.Bins[i];

                    // The first unlinked bin not fully canceled absorbs the change, after
                    // conversion to ConvFactor 1 so its figures are in stocking units; a bin of 2
                    // at factor 12 becomes 24. Canceled quantity is taken back before Quantity
                    // grows.
                    if ((!oDetailBin.LinkedTransactionExists) && (oDetailBin.CanceledQty != oDetailBin.Quantity))
                    {
                        if (oDetailBin.ConvFactor != 1)
                        {
                            oDetailBin.Quantity = oDetailBin.Quantity * oDetailBin.ConvFactor;
                            oDetailBin.CanceledQty = oDetailBin.CanceledQty * oDetailBin.ConvFactor;
                            oDetailBin.ConvFactor = 1;
                        }

                        if (oDetailBin.CanceledQty > 0)
                        {
                            if (oDetailBin.CanceledQty >= dblRequiredQtyChange)
                            {
                                oDetailBin.CanceledQty = oDetailBin.CanceledQty - dblRequiredQtyChange;
                            }
                            else
                            {
                                oDetailBin.Quantity = oDetailBin.Quantity + (dblRequiredQtyChange - oDetailBin.CanceledQty);
                                oDetailBin.CanceledQty = 0;
                            }
                        }
                        else
                        {
                            oDetailBin.Quantity = oDetailBin.Quantity + dblRequiredQtyChange;
                        }

                        lBinIndex = i;
                        break;
                    }

                    oDetailBin = null;

                }


                // With no such bin, a new bin for the whole change is added in the default
                // warehouse, at the item's default bin there.
                if (lBinIndex == -1) 
                {
                    oDetailBin = new CoICDetailBin();

                    oDetailBin.Quantity = dblRequiredQtyChange;
                    oDetailBin.WarehouseID = lDefaultWarehouseID;
                    oDetailBin.BinID = oDetail.GetDefaultBinID(oDetail.ItemID, oDetail.StockTypeID, lDefaultWarehouseID);
                    oDetailBin.ConvFactor = 1;
                    oDetailBin.Populate();

                    oDetail.Bins.Add(oDetailBin);

                    oDetailBin = null;
                }
            }
        }

        private void CreateDetailBinFromTransactionLink(CoPOOrderTransactionLink oTransactionLink, CoPOOrderDetail oDetail, bool bConsumeUnlinkedQuantitiesFirst)
        {
            // Adds a link's quantity to a detail as bins. With bConsumeUnlinkedQuantitiesFirst,
            // unlinked bins of the same stock type that have no PO receipt rows are reused first;
            // any quantity still left becomes a new bin carrying the link's warehouse, bin, number
            // and source IDs.
            CoICDetailBin oDetailBin = null;
            double dblRemainingQty = 0;
            double dblCalcQty = 0;
            bool bCheckForLink = false;

            dblRemainingQty = oTransactionLink.Quantity;

            if (bConsumeUnlinkedQuantitiesFirst)
            {
                //Check if we can consume any quantities in other bins
                for (int i = 0; i < oDetail.Bins.Count; i++)
                {
                    if (!oDetail.Bins[i].LinkedTransactionExists & oDetail.Bins[i].StockTypeID == oTransactionLink.StockTypeID)
                    {
                        bCheckForLink = false;
                        // Bins already saved (ID > 0) are checked for POReceiptDetailBins rows,
                        // and bins with such rows are left alone.
                        if (oDetail.Bins[i].ID > 0)
                        {
                            bCheckForLink = (Basic.ToDouble(DG.DB.Connection.GetSingleDBValueDouble("COUNT(*)", "POReceiptDetailBins",
                            "PODetailBinID = " + oDetail.Bins[i].ID.ToString())) > 0);
                        }

                        if (!bCheckForLink)
                        {
                            // When the bin's open quantity exceeds the link quantity, the bin
                            // gives up that much and dblRemainingQty is unchanged, so the loop
                            // goes on with the same amount and a new bin below carries the link:
                            // open 10 and link 4 leave this bin at 6 and add a bin of 4.
                            dblCalcQty = oDetail.Bins[i].Quantity - oDetail.Bins[i].CanceledQty;
                            if (dblCalcQty > dblRemainingQty)
                            {
                                oDetail.Bins[i].Quantity = oDetail.Bins[i].Quantity - dblRemainingQty;
                            }
                            else
                            {
                                // Otherwise this bin becomes the linked bin: its quantity is set
                                // to the link quantity, it takes the link's number and source IDs,
                                // and it moves to the link's warehouse and bin when they differ.
                                oDetail.Bins[i].Quantity = dblRemainingQty;
                                dblRemainingQty = 0;

                                oDetail.Bins[i].LinkedTransactionNumber = oTransactionLink.LinkedTransactionNumber;

                                if (oDetail.Bins[i].WarehouseID != oTransactionLink.WarehouseID || oDetail.Bins[i].BinID != oTransactionLink.BinID)
                                {
                                    oDetail.Bins[i].WarehouseID = oTransactionLink.WarehouseID;
                                    oDetail.Bins[i].BinID = oTransactionLink.BinID;
                                    oDetail.Bins[i].Populate(); //Repopulate GLID and DeptID for new warehouse / bin just set (don't tell the screen to overwrite our inventory account and dept with blanks)
                                }

                                // Only one source is recorded, checked in the order sales order,
                                // call, request.
                                if (oTransactionLink.SOID > 0)
                                {
                                    oDetail.Bins[i].SOID = oTransactionLink.SOID;
                                    oDetail.Bins[i].SODetailBinID = oTransactionLink.SODetailBinID;

                                }
                                else if (oTransactionLink.CallID > 0)
                                {
                                    oDetail.Bins[i].CallID = oTransactionLink.CallID;
                                    oDetail.Bins[i].CallMaterialBinID = oTransactionLink.CallMaterialBinID;

                                }
                                else if (oTransactionLink.RequestID > 0)
                                {
                                    oDetail.Bins[i].RequestID = oTransactionLink.RequestID;
                                    oDetail.Bins[i].RequestDetailID = oTransactionLink.RequestDetailID;
                                }
                            }
                        }
                    }

                    if (dblRemainingQty == 0)
                    {
                        break;
                    }
                }

            }

            if (dblRemainingQty != 0)
            {
                //If we couldn't consume enough of other bins, create a new bin line
                oDetailBin = new CoICDetailBin();
                // The new bin and the detail both take the link's stock type; ConvFactor 1 keeps
                // the bin in stocking units.
                oDetailBin.Quantity = oTransactionLink.Quantity;
                oDetailBin.WarehouseID = oTransactionLink.WarehouseID;
                oDetailBin.BinID = oTransactionLink.BinID;
                oDetailBin.StockTypeID = oTransactionLink.StockTypeID;
                oDetail.StockTypeID = oTransactionLink.StockTypeID;
                oDetailBin.ConvFactor = 1;
                oDetailBin.LinkedTransactionNumber = oTransactionLink.LinkedTransactionNumber;

                if (oTransactionLink.SOID > 0)
                {
                    oDetailBin.SOID = oTransactionLink.SOID;
                    oDetailBin.SODetailBinID = oTransactionLink.SODetailBinID;
                }
                else if (oTransactionLink.CallID > 0)
                {
                    oDetailBin.CallID = oTransactionLink.CallID;
                    oDetailBin.CallMaterialBinID = oTransactionLink.CallMaterialBinID;
                }
                else if (oTransactionLink.RequestID > 0)
                {
                    oDetailBin.RequestID = oTransactionLink.RequestID;
                    oDetailBin.RequestDetailID = oTransactionLink.RequestDetailID;
                }

                oDetailBin.Populate();

                oDetail.Bins.Add(oDetailBin);

                oDetailBin = null;
            }
        }

        public void Approve(int lPOID, int lBaseTypeID, string strApprovedByID, DateTime dtmApprovalDate, bool bUnApprove)
        {
            bool bTranStarted = false;
            SQLStatement objSQLStatement = null;

            try
            {
                // Approves or unapproves an order row, with write rights checked for the approving
                // user in the PO or RTV area chosen by lBaseTypeID. Unapproving is refused once
                // any POReceiptDetails row exists for the order; both checks run before the
                // transaction starts.
                if (lBaseTypeID == DG.DB.Utils.Core.BaseTypes.btPO)
                {
                    DG.DB.Utils.Core.CheckRights("POOrders", DG.DB.Utils.Core.CO_RIGHTS_ENUM.coWrite, strApprovedByID);
                }
                else
                {
                    DG.DB.Utils.Core.CheckRights("RTVOrders", DG.DB.Utils.Core.CO_RIGHTS_ENUM.coWrite, strApprovedByID);
                }

                if (bUnApprove == true && DG.DB.Connection.GetSingleDBValueDouble("COUNT(*)", "POReceiptDetails", "POID = " + lPOID.ToString()) > 0)
                {
                    throw new InformationalException("You cannot unapprove a received purchase order");
                }

                DG.DB.Connection.BeginTrans("PO_Approve", ref bTranStarted);

                objSQLStatement = new SQLStatement();
                objSQLStatement.Reset("POOrders");

                // Approval stamps user and date and locks the order; unapproval nulls both and
                // unlocks it.
                if (bUnApprove == false)
                {
                    objSQLStatement.addString("ApprovedByID", strApprovedByID);
                    objSQLStatement.addDateTime("ApprovedByDate", dtmApprovalDate);
                    objSQLStatement.addBool("Locked", true);
                }
                else
                {
                    objSQLStatement.addPreparedString("ApprovedByID", "NULL");
                    objSQLStatement.addPreparedString("ApprovedByDate", "NULL");
                    objSQLStatement.addBool("Locked", false);
                }

                objSQLStatement.addString("UpdatorID", DG.Environment.Common.AppUserName);
                objSQLStatement.addPreparedString("LastUpdate", "GETDATE()");
                objSQLStatement.Where.Append("POID = [@POID]");
                objSQLStatement.Where.addInt("@POID", lPOID);

                DG.DB.Connection.ExecuteStatement(objSQLStatement, SQLStatement.StatementType.statementTypeModify);

                DG.DB.Connection.CommitTrans("PO_Approve", ref bTranStarted);
            }
            finally
            {
                if (bTranStarted)
                {
                    DG.DB.Connection.RollbackTrans("PO_Approve", bTranStarted);
                }
            }
        }


        public void Approve(int lPOID, int lBaseTypeID, string strApprovedByID, DateTime dtmApprovalDate)
        {
            this.Approve(lPOID, lBaseTypeID, strApprovedByID, dtmApprovalDate, false);
        }

        public void LockPO(int lPOID, int lBaseTypeID, string strApprovedByID, bool bUnLock)
        {
            bool bTranStarted = false;
            SQLStatement objSQLStatement = null;

            try
            {
                // Locks or unlocks an order row. Unlocking is refused for a received order and for
                // one with a non-empty ApprovedByID, so an approved order can be unlocked only
                // after Approve with bUnApprove.
                if (lBaseTypeID == DG.DB.Utils.Core.BaseTypes.btPO)
                {
                    DG.DB.Utils.Core.CheckRights("POOrders", DG.DB.Utils.Core.CO_RIGHTS_ENUM.coWrite, strApprovedByID);
                }
                else
                {
                    DG.DB.Utils.Core.CheckRights("RTVOrders", DG.DB.Utils.Core.CO_RIGHTS_ENUM.coWrite, strApprovedByID);
                }

                if (bUnLock == true)
                {
                    //cannot unlock a received order
                    if (DG.DB.Connection.GetSingleDBValueDouble("COUNT(*)", "POReceiptDetails", "POID = " + lPOID.ToString()) > 0)
                    {
                        throw new InformationalException("You cannot unlock a received purchase order");
                    }
                    //also cannot unlock an approved order
                    if (DG.DB.Connection.GetSingleDBValueNZString("ApprovedByID", "POOrders", "POID = " + lPOID.ToString()).Length > 0)
                    {
                        throw new InformationalException("You cannot unlock an approved purchase order");
                    }
                }

                DG.DB.Connection.BeginTrans("LockPO", ref bTranStarted);

                objSQLStatement = new SQLStatement();
                objSQLStatement.Reset("POOrders");

                if (bUnLock == false)
                {
                    objSQLStatement.addBool("Locked", true);
                }
                else
                {
                    objSQLStatement.addBool("Locked", false);
                }

                objSQLStatement.addString("UpdatorID", DG.Environment.Common.AppUserName);
                objSQLStatement.addPreparedString("LastUpdate", "GETDATE()");
                objSQLStatement.Where.Append("POID = [@POID]");
                objSQLStatement.Where.addInt("@POID", lPOID);

                DG.DB.Connection.ExecuteStatement(objSQLStatement, SQLStatement.StatementType.statementTypeModify);

                DG.DB.Connection.CommitTrans("LockPO", ref bTranStarted);
            }
            finally
            {
                if (bTranStarted)
                {
                    DG.DB.Connection.RollbackTrans("LockPO", bTranStarted);
                }
            }
        }

        public void LockPO(int lPOID, int lBaseTypeID, string strApprovedByID)
        {
            this.LockPO(lPOID, lBaseTypeID, strApprovedByID, false);
        }

        public void OnHoldSet(int lPOID, int lBaseTypeID, int lOnHoldCodeID)
        {
            bool bTranStarted = false;
            SQLStatement objSQLStatement = null;

            try
            {
                // Puts an order on hold with the given code, or takes it off hold when the code is
                // 0 or less. Only the two hold columns change; no updator or timestamp is written.
                if (lBaseTypeID == DG.DB.Utils.Core.BaseTypes.btPO)
                {
                    DG.DB.Utils.Core.CheckRights("POOrders", DG.DB.Utils.Core.CO_RIGHTS_ENUM.coWrite);
                }
                else
                {
                    DG.DB.Utils.Core.CheckRights("RTVOrders", DG.DB.Utils.Core.CO_RIGHTS_ENUM.coWrite);
                }

                DG.DB.Connection.BeginTrans("OnHoldSet", ref bTranStarted);

                objSQLStatement = new SQLStatement();
                objSQLStatement.Reset("POOrders");

                objSQLStatement.addZNInt("OnHoldCodeID", lOnHoldCodeID);
                // OnHold is written as -1 for held and 0 for not held.
                objSQLStatement.addInt("OnHold", (lOnHoldCodeID > 0 ? -1 : 0));

                objSQLStatement.Where.Append("POID =  [@POID]");
                objSQLStatement.Where.addInt("@POID", lPOID);

                DG.DB.Connection.ExecuteStatement(objSQLStatement, SQLStatement.StatementType.statementTypeModify);

                DG.DB.Connection.CommitTrans("OnHoldSet", ref bTranStarted);
            }
            finally
            {
                if (bTranStarted)
                {
                    DG.DB.Connection.RollbackTrans("OnHoldSet", bTranStarted);
                }
            }
        }

        public string GetNextLineNumber()
        {

            // Returns one past the highest whole-number line: lines "1", "2", "2.1" and "3" give
            // "4", and an empty order gives "1". Dotted numbers never advance the count.
            int lMaxLineNumber = 0;
            for (int i = 0; i < this.Details.Count; i++)
            {
                if (!(Details[i].LineNumber.Contains(".")))
                {
                    // Undotted line numbers that are blank or not whole numbers are skipped.
                    int lLineNumber;
                    if (int.TryParse(this.Details[i].LineNumber, out lLineNumber))
                        lMaxLineNumber = Math.Max(lMaxLineNumber, lLineNumber);
                }
            }
            lMaxLineNumber += 1;

            return lMaxLineNumber.ToString();
        }

        public static int GetIDForNumber(string sPONumber)
        {
            Results rs = null;

            // Looks up a POID by stored PONumber and returns IDNull when no row matches. RTV rows
            // store only POMajor there, so pass that form for them.
            try
            {
                SQLString oSQLBase = new SQLString();
                oSQLBase.Append("SELECT POID FROM POOrders WHERE PONumber = [@PONumber]");
                oSQLBase.addString("@PONumber", sPONumber);
                if (DG.DB.Connection.ExecuteSQLStringWithRs(oSQLBase, out rs))
                    return rs.FieldValueInt("POID");
                else
                    return Basic.IDNull;
            }
            finally
            {
                DG.DB.Connection.CloseResults(rs);
            }
        }
    }
}
