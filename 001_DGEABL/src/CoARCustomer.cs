/*
 * Holds one accounts-receivable customer row from ARCustomers in memory, loads it, lets callers
 * edit it, and writes it back along with the related rows that depend on it. Load fills the scalar
 * fields from a query result and then pulls the aliases. Contacts, charge accounts, custom prices,
 * tracking properties, database files and contact objects are built lazily on first access and
 * cached in fields. Address setters raise a shared dirty flag, which Save reads after updating the
 * customer row so that the new address is pushed out to equipment, contracts and warehouses. Save,
 * SavePrices and Merge each open a transaction only when none is running and roll it back in a
 * finally block if it is still open.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using DG.DB;
using DG.DB.Utils;
using DG.EA.BL.DataStore;
using DG.Exceptions;
using DG.Utils;
using static DG.Utils.Consts;
using DG.Utils.Obsolete.Conversion;
using DG.EA.BL.AR.domain.ports;
using DG.EA.BL.AR.adapters.commands;
using DG.EA.BL.AR.adapters.queries;
using DG.EA.BL.AR.domain.usecases;
using DG.EA.BL.AR.mappers;

namespace DG.EA.BL
{
    using DG.Environment;
    /// <summary> CDG EABL Class </summary>
    [System.Runtime.InteropServices.ProgId("CoARCustomer_NET.CoARCustomer")]
    public class CoARCustomer : ITGParent, CoObject, IMergeable
    {
        #region Internal
        
        // Internal constructor for testing with nsubstitute mockup
        internal CoARCustomer(ICustomerStore customerStore)
        {
            // The injected store is used by GetPriceLevelName, so a test can hand in a substitute
            // without touching the rest of the class.
            _customerStore = customerStore;
        }

        /// <summary>
        /// The public parameterless constructor delegates to the internal one with a concrete
        /// CustomerStore, so both paths leave _customerStore set.
        /// </summary>
        public CoARCustomer() : this(new CustomerStore())
        {
        }
        #endregion Internal
        #region ITrackingGroupMember Members
        private const string ME_NAME = "CoARCustomer";
        /// <summary>
        /// When false, every BillTo getter returns the matching main-address field, while the
        /// BillTo setters still store their values in the private BillTo fields.
        /// </summary>
        private bool _bUseBillToAddress;
        /// <summary>
        /// Works like _bUseBillToAddress for the Map getters: when false, they fall back to the
        /// main Address, City, State, Zip and Country.
        /// </summary>
        private bool _bUseMapAddress;
        /// <summary>
        /// Basic.IDNull marks a customer that has not been saved yet. Save checks this value to
        /// choose between an insert and an update.
        /// </summary>
        private int _lngCustomerID = Basic.IDNull;
        private string _strCustomerNumber = string.Empty;
        private string _strCustomerName = string.Empty;
        private string _strAttn = string.Empty;
        private string _strAddress = string.Empty;
        private string _strCity = string.Empty;
        private string _strState = string.Empty;
        private string _strZip = string.Empty;
        private string _strCounty = string.Empty;
        private string _strCountry = string.Empty;
        private double _dMiles = 0;
        private string _strBillToAttn = string.Empty;
        private string _strBillToAddress = string.Empty;
        private string _strBillToCity = string.Empty;
        private string _strBillToState = string.Empty;
        private string _strBillToZip = string.Empty;
        private string _strBillToCounty = string.Empty;
        private string _strBillToCountry = string.Empty;
        private string _strMapAddress = string.Empty;
        private string _strMapCity = string.Empty;
        private string _strMapState = string.Empty;
        private string _strMapZip = string.Empty;
        private string _strMapCountry = string.Empty;
        private string _strPhone1 = string.Empty;
        private string _strPhone2 = string.Empty;
        private string _strFax = string.Empty;
        private string _strEmail = string.Empty;
        private string _strWebSite = string.Empty;
        private bool _blnProspect;
        private int _lngTermID = Basic.IDNull;
        private int _lngShipMethodID = Basic.IDNull;
        private string _strEIN = string.Empty;
        private int _lngSalesRepID = Basic.IDNull;
        /// <summary>
        /// The credit limit is rounded with Numeric.RoundCurrency only when Save writes it, so the
        /// in-memory value can hold more precision than the stored one.
        /// </summary>
        private currency _curCreditLimit = 0;
        private int _lngPriceLevelID = Basic.IDNull;
        private bool _blnDoFinCharges;
        private int _lngAdjustmentID = Basic.IDNull;
        private int _lngTaxCodeID = Basic.IDNull;
        private bool _blnTaxable;
        private int _iTaxExemptCodeID = Basic.IDNull;
        private string _strTaxNumber = string.Empty;
        private int _lngCustomerTypeID = Basic.IDNull;
        private string _strBlanketPO = string.Empty;
        private bool _blnHold;
        private string _strRemarks = string.Empty;
        /// <summary>
        /// Invoices, Unapplied and Orders are read by Load, but Save never writes them back, so
        /// assigning them only changes this instance.
        /// </summary>
        private currency _Invoices = 0;
        private currency _Unapplied = 0;
        private currency _Orders = 0;
        /// <summary>
        /// Load falls back to the customer's own ID when the BillToID column is null. A freshly
        /// inserted customer with no bill-to gets its own ID through a follow-up update in Save.
        /// </summary>
        private int _lngBillToID = Basic.IDNull;
        /// <summary>
        /// This is the parent, or location-group, customer ID. ParentCustomerID returns it, and
        /// Load and Save default it to the customer's own ID in the same way as BillToID.
        /// </summary>
        private int _lngLocationID = Basic.IDNull;
        private int _lngBranchID = Basic.IDNull;
        private int _lngTechnicianID = Basic.IDNull;
        private int _lngTerritoryID = Basic.IDNull;
        private bool _bShowInAllBranches;
        private bool _blnActive;
        /// <summary>
        /// Filled only by LoadLocations through RefreshLocations. LocationCount and GetLocation
        /// read this list and never query the database themselves.
        /// </summary>
        private List<CoLocation> _Locations = new List<CoLocation>();
        private bool _blnCompanyCustomer;

     
        private bool _blnAllowAutoOnHoldUpdates;
        private bool _blnEnableCustomPricing;
        private bool _blnInheritParentCustomPrices;
        private int _lCustomPriceLevelID = Basic.IDNull;
        /// <summary>
        /// A value above zero makes LoadCustomPricing add an item filter to its price query.
        /// Setting it through SetCustomPricingItemConstraint drops the cached prices.
        /// </summary>
        int _lCustomPricingItemIDConstraint;   // allows to only display custom pricing for a specific item
        private bool _bRequirePONum = false;
        private bool _bWarnOnPODuplicate = false;
        /// <summary>
        /// Cache for CustomPricing. Null means the prices are loaded again on the next access or
        /// when SavePrices runs.
        /// </summary>
        private CoARCustomerPrices _objCustomPrices;
        private int _lARContactID = Basic.IDNull;
        private int _iInvoiceMethod;
        private int _lEquipmentContactID = Basic.IDNull;
        private int _lEquipmentShipToContactID = Basic.IDNull;
        private int _lDecisionContactID = Basic.IDNull;
        private int _lMeterContactID = Basic.IDNull;
        private bool _bAllowAutoMeterRequests;
        private bool _bSendStatements = true;
        private int _lChargeMethodID = Basic.IDNull;
        private int _lARRepID = Basic.IDNull;
        private int _lOnHoldCodeID = Basic.IDNull;
        private int _lOnSiteWarehouseID = Basic.IDNull;
        private bool _bHideBillToOrdersEinfo;
        /// <summary>
        /// Raised by the name, attention, address and bill-to/map setters whenever a value actually
        /// changes. Save reads it on the update path to decide whether the address change must be
        /// pushed to dependent tables.
        /// </summary>
        private bool _bDirtyAddress;
        private bool _bConsolidatedBillingEnabled;
        private currency _ConsolidatedBillingMinBillingAmount = 0;
        private int _iConsolidatedBillingFlag;
        private int _ConsolidatedBillingDefaultMin;
        private int _lNoteID = Basic.IDNull;
        private int _lConsolidatedBillingCycleID = Basic.IDNull;
        private DateTime _dtConsolidatedBillingNextBillingDate = Basic.DateNull;
        /// <summary>
        /// Passed to CoTG.CreateEntryType when the tracking properties are built. Its default is
        /// Basic.IDNull.
        /// </summary>
        public int TrackingValueGroupID { get; set; } = Basic.IDNull;
        //	Logistics

        private CoCMContact _objEquipmentContact;
        private CoCMContact _objEquipmentShipToContact;
        private CoCMContact _objDecisionContact;
        private CoCMContact _objMeterContact;
        /// <summary>
        /// Load reads these with NZ accessors and Save writes them with addZNDouble.
        /// </summary>
        private double _dblLatitude = 0;
        private double _dblLongitude = 0;
        //	Comments
        private int _lNoteFlag = 0;
        /// <summary>
        /// These messages are saved under the customer ID after the customer row in Save, but only
        /// when the objects have been assigned.
        /// </summary>
        private CoSHSpecialMessage _oSalesMessage = null;
        private CoSHSpecialMessage _oServiceMessage = null;
        // Internal properties
        private CoARCustomerContacts _objCustomerContacts;

        private CoARChargeAccounts _objChargeAccounts;
        /// <summary>
        /// Holds the ID that Save gets back from the insert, or the current ID on an update. LinkID
        /// exposes it, and it is copied into _lngCustomerID only after the row write succeeds.
        /// </summary>
        int _lTempCustomerID = Basic.IDNull;
        /// <summary>
        /// Set from the tracking properties' config ID once TGProperties builds them. Load resets
        /// it to -1 and InitNew resets it to Basic.IDNull.
        /// </summary>
        int _lDefaultConfigID = Basic.IDNull;
        int _iSLACodeID = Basic.IDNull;
        int _lTimeZoneCodeID = Basic.IDNull;

        /// <summary>
        /// Cached tracking-property entries. _bCreateTGPropertiesCalled records that a build
        /// succeeded, which stops TGProperties from rebuilding and lets Save persist them.
        /// </summary>
        private CoShTGEntryTypes _oTGProperties;
        private bool _bCreateTGPropertiesCalled;
        /// <summary>
        /// Set by LoadLocations only when at least one child location exists. It is cleared when
        /// loading fails.
        /// </summary>
        private bool _bLocationsAreLoaded;
        //  Database files
        private bool _bHasDBFiles;
        /// <summary>
        /// _bHasDBFiles turns true as soon as DBFiles builds this collection, and get_HasDBFiles
        /// falls back to _lDBFileHeaderID when no collection exists yet.
        /// </summary>
        private CoSHDBFiles _oDBFiles;
        private ICustomerStore _customerStore;
        int _lDBFileHeaderID = Basic.IDNull;
        //  WebFeatureAccess
        private CoARCustomerContact.CWebFeatures _CustomerAccessFeatures;
        //  Volatile information.
        int _lLastParentCustomerID = Basic.IDNull;
        int _lLastParentCustomerBillToID = Basic.IDNull;

        //  Creation and modification
        private DateTime _dtCreateDate = Basic.DateNull;
        private string _sCreator = string.Empty;
        private DateTime _dtLastUpdate = Basic.DateNull;
        private string _sUpdator = string.Empty;
        //Etrac
        private int _iWebCustomLinkID = Basic.IDNull;

        // Aliases
        private List<string> _Aliases = new List<string>();


        /// <summary>
        /// These four audit values are filled by Load only. Save stamps the audit columns in the
        /// database itself.
        /// </summary>
        public DateTime CreateDate { get { return _dtCreateDate; } }
        public string Creator { get { return _sCreator; } }
        public DateTime LastUpdate { get { return _dtLastUpdate; } }
        public string Updator { get { return _sUpdator; } }

        private void LoadAliases()
        {
            // Aliases are looked up by customer number rather than by ID, so _strCustomerNumber
            // must be set before this runs. Load calls it only after filling every field.
            var getAliasesForCustomer = new GetAliasesForCustomer(new GetAliasesForCustomerQuery());

            // The whole alias list is replaced, so any unsaved edits to Aliases are lost when the
            // customer is reloaded.
            this._Aliases = getAliasesForCustomer.Execute(new string[] { _strCustomerNumber }).ToList();
        }

        private void SaveAliases()
        {
            // The mapper turns this whole object into an ICustomer frame, and the update command
            // persists the aliases from that frame. Save calls this inside its transaction after
            // the customer ID is known.
            var customerMapper = new ARCustomerToCustomerMap();
            ICustomer customerFrame = customerMapper.Map(this);
            var updateCustomerAliases = new UpdateCustomerAliases(new UpdateCustomerAliasesCommand());

            updateCustomerAliases.Execute(customerFrame);
        }

        public List<string> Aliases
        {
            // The list is returned and assigned by reference, so callers edit the same list that
            // SaveAliases persists.
            get { return this._Aliases; }
            set { this._Aliases = value; }
        }
        /// <summary> Does this customer have documents or events attached </summary>
        /// <remarks>Effectively a CO_BOOL. enableInit determines whether or not to populate internal caches</remarks>
        public bool get_HasDBFiles(bool bEnableInit)
        {
            // Three cases apply. If files are not known yet and init is allowed, the collection is
            // built, which sets _bHasDBFiles. If files are already known, true is returned.
            // Otherwise the header ID decides without touching the database. For example, a new
            // customer after InitNew has header ID 1 and reports false, while a loaded customer
            // with header ID 42 reports true.
            bool a = false;
            if(!_bHasDBFiles & bEnableInit)
            {
                // DBFiles sets _bHasDBFiles to true as a side effect, so after this call the flag
                // reflects that the collection now exists.
                DBFiles(bEnableInit);
                a = _bHasDBFiles;
            }
            else if(_bHasDBFiles)
            {
                a = _bHasDBFiles;
            }
            else if(!bEnableInit)
            {
                // InitNew stores 1 as the header ID of a new customer, so 1 and Basic.IDNull both
                // count as having no attached files here.
                a = _lDBFileHeaderID != 1 && _lDBFileHeaderID != Basic.IDNull;
            }

            return a;
        }

        /// <summary> See parent property </summary>
        public bool get_HasDBFiles() => get_HasDBFiles(true);

        #endregion
        /// <summary> Code and Description </summary>
        public string GetCodeAndDescription(int iCustomerID)
        {
            // This may occur if we got an event without an ID
            if (this.CustomerNumber == "" || iCustomerID != this.CustomerID)
            {
                // The cached number and name are reused only when they belong to the requested ID.
                // Otherwise they are fetched again, and this object's CustomerNumber, CustomerName
                // and CustomerID are overwritten with the fetched values.
                Results rstate = null;
                SQLString strSQl = new SQLString();
                strSQl.Append("SELECT CustomerNumber, CustomerName FROM ARCustomers WHERE CustomerID = [@CustomerID]");
                strSQl.addID("@CustomerID", iCustomerID);

                // When no row is found, the fields keep their old values, so the returned text may
                // describe a different customer than iCustomerID. The result set is closed on both
                // paths.
                if (Connection.ExecuteSQLStringWithRs(strSQl, out rstate))
                {
                    // This goes through the property setters, so a changed name also raises
                    // _bDirtyAddress and can make the next Save push address updates.
                    this.CustomerNumber = rstate.FieldValueString("CustomerNumber");
                    this.CustomerName = rstate.FieldValueString("CustomerName");
                    this.CustomerID = iCustomerID;
                }
                Connection.CloseResults(rstate);
                strSQl = null;
            }

            // The result is the number and name joined by " - ". For example, number 1001 and name
            // Main Office give "1001 - Main Office".
            return CustomerNumber + " - " + CustomerName;
        }

        /// <summary> Sales message </summary>
        public CoSHSpecialMessage SalesMessage
        {
            get { return _oSalesMessage; }
            set { _oSalesMessage = value; }
        }

        /// <summary> Service message </summary>
        public CoSHSpecialMessage ServiceMessage
        {
            get { return _oServiceMessage; }
            set { _oServiceMessage = value; }
        }

        /// <summary> ConsolidatedBillingCycleID </summary>
        public int ConsolidatedBillingCycleID
        {
            get { return _lConsolidatedBillingCycleID; }

            set { _lConsolidatedBillingCycleID = value; }
        }

        /// <summary> ConsolidatedBillingNextBillingDate </summary>
        public DateTime ConsolidatedBillingNextBillingDate
        {
            get { return _dtConsolidatedBillingNextBillingDate; }
            set { _dtConsolidatedBillingNextBillingDate = value; }
        }

        /// <summary>
        /// SLA
        /// </summary>
        public int SLACodeID
        {
            get { return _iSLACodeID; }
            set { _iSLACodeID = value; }
        }

        /// <summary>
        /// TimeZone
        /// </summary>
        public int TimeZoneCodeID
        {
            get { return _lTimeZoneCodeID; }
            set { _lTimeZoneCodeID = value; }
        }

        /// <summary> Contract tracking property </summary>
        public int DefaultConfig { get { return _lDefaultConfigID; } }

        /// <summary> Customer Tracking </summary>
        public CoShTGEntryTypes TGProperties
        {
            get
            {
                CoTG tg = null;
                // The entries are built once. If CreateEntryType returns null, the called flag
                // stays false, so the next access tries again. Reading TrackingConfigID here runs
                // a database query for the stored config.
                if(_oTGProperties == null && !_bCreateTGPropertiesCalled)
                {
                    tg = new CoTG();
                    _oTGProperties = tg.CreateEntryType((int)TGDisplayMode.GroupMode, DialogOpenMode.eRead, 504, TrackingValueGroupID, TrackingConfigID, 5, _lngCustomerID);
                    if(!(_oTGProperties == null))
                    {
                        // Parent links the entries back to this customer. Saving the entries
                        // relies on this link, and Save sets it again before saving.
                        _oTGProperties.Parent = this;
                        _bCreateTGPropertiesCalled = true;
                        // Records which config the entries were built from. The TrackingConfigID
                        // setter compares incoming values against this to decide whether a rebuild
                        // is needed.
                        _lDefaultConfigID = _oTGProperties.TrackingConfigID;
                    }
                    tg = null;
                }
                return _oTGProperties;
            }
        }
        #region ICoConTrackingGroupMember Members

        /// <summary> See parent property </summary>
        public int TrackingConfigID
        {
            get
            {
                // Every read queries ARCustomers for the stored ShTrackingConfigID. A value passed
                // to the setter is not reflected here until it has been persisted elsewhere.
                return Connection.GetSingleDBValueNZInt("ShTrackingConfigID", "ARCustomers", "CustomerID = " + _lngCustomerID.ToString());
            }
            set
            {
                CoTG objTG = null;
                // Basic.IDNull discards the entries without rebuilding them. The called flag is
                // left as it was, so Save may later find TGProperties empty and clear the config
                // link.
                if(value == Basic.IDNull)
                {
                    _oTGProperties = null;
                }
                else if(value == _lDefaultConfigID)
                {
                    if(_oTGProperties != null)
                    {
                        if(_oTGProperties.TrackingConfigID != _lDefaultConfigID)
                        {
                            objTG = new CoTG();
                            _oTGProperties = objTG.CreateEntryType((int)TGDisplayMode.GroupMode, DialogOpenMode.eRead, 504,
                                TrackingValueGroupID, value, 5, _lngCustomerID);

                            if(!(_oTGProperties == null))
                            {
                                _oTGProperties.Parent = this;
                            }
                        }
                    }
                    else
                    {
                        objTG = new CoTG();
                        _oTGProperties = objTG.CreateEntryType((int)TGDisplayMode.GroupMode, DialogOpenMode.eRead, 504,
                            TrackingValueGroupID, value, 5, _lngCustomerID);
                        if(!(_oTGProperties == null))
                        {
                            _oTGProperties.Parent = this;
                        }
                    }
                }
                else
                {
                    // A config other than the default always gets fresh entries. This branch
                    // passes -1 as the value group instead of TrackingValueGroupID and leaves
                    // Parent unset.
                    objTG = new CoTG();
                    _oTGProperties = objTG.CreateEntryType((int)TGDisplayMode.GroupMode, DialogOpenMode.eRead, 504, -1,
                        value, 5, _lngCustomerID);
                }
                // A successful build marks the entries as created, which makes Save persist them
                // when custom properties are enabled.
                if(_oTGProperties != null)
                {
                    _bCreateTGPropertiesCalled = true;
                }
                objTG = null;
            }
        }

        /// <summary> Temporary ID used to link forms with having permanent ID </summary>
        public int LinkID
        {
            get
            {
                // This is the ID assigned by the most recent Save, so other forms can link to a
                // record that has just been inserted. It keeps Basic.IDNull until Save has run.
                return _lTempCustomerID;
            }
        }

        /// <summary> See parent property </summary>
        public int ID
        {
            get
            {
                // ID, TextID and Description map the customer ID, number and name onto the
                // tracking-group member members.
                return _lngCustomerID;
            }
        }

        /// <summary> See parent property </summary>
        public string TextID
        {
            get
            {
                return _strCustomerNumber;
            }
        }

        /// <summary> See parent property </summary>
        public string Description
        {
            get
            {
                return _strCustomerName;
            }
        }

        #endregion

        public bool EnableCustomPricing
        {
            get { return _blnEnableCustomPricing; }
            set
            {
                _blnEnableCustomPricing = value;
            }
        }

        public bool SendStatements
        {
            get { return _bSendStatements; }
            set { _bSendStatements = value; }
        }

        public bool InheritParentCustomPrices
        {
            get { return _blnInheritParentCustomPrices; }
            set
            {
                // you can only inherit parent custom prices if you are set up to use them.
                if(_blnEnableCustomPricing)
                {
                    _blnInheritParentCustomPrices = value;
                }
                else
                {
                    _blnInheritParentCustomPrices = false;
                }
            }
        }

        public int SetCustomPricingItemConstraint
        {
            set
            {
                // if changing the constraint, clear out the current pricing object
                // so it forces a refresh when it is attempted to be accessed.
                if(_lCustomPricingItemIDConstraint != value)
                {
                    _objCustomPrices = null;
                }
                _lCustomPricingItemIDConstraint = value;
            }
        }
        public CoARCustomerPrices CustomPricing
        {
            get
            {
                // The prices are loaded on first access, so they reflect the customer ID, location
                // ID, inherit flag and item constraint at that moment.
                if(_objCustomPrices == null)
                {
                    LoadCustomPricing();
                }
                return _objCustomPrices;
            }
        }
        public CoARCustomerContacts CustomerContacts
        {
            // Same collection as Contacts, under another name.
            get { return this.Contacts; }
        }
        public CoARCustomerContacts Contacts
        {
            get
            {
                // LoadContacts gives a new customer an empty collection and fills it only when the
                // customer has an ID.
                if(_objCustomerContacts == null)
                {
                    LoadContacts();
                }
                return _objCustomerContacts;
            }
        }

        public void RefreshContacts()
        {
            // Replaces the collection with a fresh one from the database, so contact additions or
            // deletions that have not been saved are discarded.
            LoadContacts();
        }

        /// <summary> Contacts and features associated with the customer </summary>
        public CoARCustomerContact.CWebFeatures CustomerAccessFeatures
        {
            get
            {
                // The features are queried once and cached for the life of this object, and no
                // path in this class clears the cache. A new instance is needed to see later
                // changes.
                if (_CustomerAccessFeatures == null)
                {
                    SQLString Q = new SQLString();

                    // The script first builds a list of bracketed pivot columns, one per
                    // WebFeatures row, each named from the description with spaces removed plus
                    // "_" and the feature ID. The inner query then turns the customer's feature
                    // bitmask into 1 or 0 per feature, using (Features & FeatureID) = FeatureID.
                    // For example, a mask of 5 with features 1, 2 and 4 gives 1, 0 and 1. The
                    // contact ID is returned as the negated customer ID, and the PIVOT sums these
                    // flags into one row.
                    Q.Append(@"
DECLARE @Columns VARCHAR(8000)
SELECT @Columns = REPLACE(COALESCE(@Columns + ',[' + Description + '_' + LTRIM(STR(FeatureID)) + ']', '[' + Description + '_' + LTRIM(STR(FeatureID)) + ']'), ' ', '')
FROM    WebFeatures

DECLARE @Query VARCHAR(8000)
SELECT @Query = '
DECLARE @CustomerID INT

SELECT	@CustomerID=[@CustomerID]

;WITH Fs AS (
SELECT DISTINCT
    -cu.CustomerID AS ContactID,
    COALESCE(cf.Features,0) AS WebFeatures,
    cu.CustomerNumber,
    '''' As WebLogin,
    cu.Active,	
    1 AS HasPassword,
    ''CompanyAccess'' AS PrefFullName,		
    REPLACE(f.[Description], '' '', '''') + ''_'' + LTRIM(STR(f.FeatureID)) AS [FeatureKey],
    CASE WHEN (cf.Features & f.FeatureID) = f.FeatureID THEN 1 ELSE 0 END AS HasFeature
FROM WebFeatures f
    CROSS JOIN ARCustomers cu
    LEFT JOIN WebARCustomerFeatures cf ON cf.CustomerID = cu.CustomerID
WHERE cu.CustomerID = @CustomerID 
    )

SELECT DISTINCT *
FROM Fs f
PIVOT
     (
        SUM(HasFeature)
        FOR [FeatureKey]
        IN (' + @Columns + ')
     )
     AS P
'
EXECUTE(@Query)
        ");

                    // This placeholder sits inside the dynamic text, so the customer ID ends up
                    // inside the string that EXECUTE runs.
                    Q.addInt("@CustomerID", CustomerID);

                    // The return value is not checked. InitRs receives whatever result set the
                    // call produced.
                    Connection.ExecuteSQLStringWithRs(Q, out Results R);

                    _CustomerAccessFeatures = new CoARCustomerContact.CWebFeatures();
                    _CustomerAccessFeatures.InitRs(R, 7);
                }
                return _CustomerAccessFeatures;
            }
        }
        public CoARChargeAccounts ChargeAccounts
        {
            get
            {
                // Charge accounts are loaded once. Save uses this cache only to delete the
                // accounts marked as deleted.
                if(_objChargeAccounts == null)
                {
                    LoadChargeAccounts();
                }
                return _objChargeAccounts;
            }
        }

        /// <summary> True if locations have already been loaded from database </summary>
        public bool LocationsAreLoaded
        {
            get { return _bLocationsAreLoaded; }
        }

        /// <summary> the numeric identifier for the customer </summary>
        public int CustomerID
        {
            get { return this._lngCustomerID; }
            set { this._lngCustomerID = value; }
        }
        public bool CompanyCustomer
        {
            get { return this._blnCompanyCustomer; }
            set { this._blnCompanyCustomer = value; }
        }
        public string CustomerNumber
        {
            get { return this._strCustomerNumber; }
            set { this._strCustomerNumber = value; }
        }
        public string CustomerName
        {
            get { return this._strCustomerName; }
            set
            {
                // An ordinal string comparison decides whether anything changed, so even a change
                // in case or spacing marks the address dirty. Assigning the same value leaves the
                // flag unchanged.
                if (value != this._strCustomerName)
                {
                    this._bDirtyAddress = true;
                }
                this._strCustomerName = value;
            }
        }
        public string Attn
        {
            get { return this._strAttn; }
            set
            {
                if (value != this._strAttn)
                {
                    this._bDirtyAddress = true;
                }
                this._strAttn = value;
            }
        }
        public string Address
        {
            get { return this._strAddress; }
            set
            {
                if (value != this._strAddress)
                {
                    this._bDirtyAddress = true;
                }
                this._strAddress = value;
            }
        }
        public string City
        {
            get { return this._strCity; }
            set
            {
                if (value != this._strCity)
                {
                    this._bDirtyAddress = true;
                }
                this._strCity = value;
            }
        }
        public string State
        {
            get { return this._strState; }
            set
            {
                if (value != this._strState)
                {
                    this._bDirtyAddress = true;
                }
                this._strState = value;
            }
        }
        public string Zip
        {
            get { return this._strZip; }
            set
            {
                if (value != this._strZip)
                {
                    this._bDirtyAddress = true;
                }
                this._strZip = value;
            }
        }
        public string County
        {
            get { return this._strCounty; }
            set
            {
                if (value != this._strCounty)
                {
                    this._bDirtyAddress = true;
                }
                this._strCounty = value;
            }
        }
        public string Country
        {
            get { return this._strCountry; }
            set
            {
                if (value != this._strCountry)
                {
                    this._bDirtyAddress = true;
                }
                this._strCountry = value;
            }
        }
        public bool UseBillToAddress
        {
            // Switching the flag changes what every BillTo getter returns, so it also counts as an
            // address change for Save.
            get { return _bUseBillToAddress; }
            set
            {
                if (value != _bUseBillToAddress)
                {
                    _bDirtyAddress = true;
                }
                _bUseBillToAddress = value;
            }
        }
        public string BillToAttn
        {
            get
            {
                // With the flag off, the getter returns the main Attn instead of the stored
                // bill-to value. For example, with UseBillToAddress false, Attn "Ops" and a stored
                // BillToAttn "AP", this returns "Ops". Save writes the stored "AP" to ARCustomers
                // but pushes "Ops" to contracts.
                if (_bUseBillToAddress)
                {
                    return _strBillToAttn;
                }
                else
                {
                    return _strAttn;
                }
            }
            set
            {
                // The setter compares against the stored field, not against the value the getter
                // shows, so assigning the currently shown fallback value can still raise the dirty
                // flag.
                if (value != _strBillToAttn)
                {
                    this._bDirtyAddress = true;
                }
                _strBillToAttn = value;
            }
        }
        public string BillToAddress
        {
            get
            {

                if (_bUseBillToAddress)
                {
                    return _strBillToAddress;
                }
                else
                {
                    return _strAddress;
                }
            }
            set
            {
                if (value != _strBillToAddress)
                {
                    this._bDirtyAddress = true;
                }
                _strBillToAddress = value;
            }
        }
        public string BillToCity
        {
            get
            {

                if (_bUseBillToAddress)
                {
                    return _strBillToCity;
                }
                else
                {
                    return _strCity;
                }
            }
            set
            {
                if (value != _strBillToCity)
                {
                    this._bDirtyAddress = true;
                }
                _strBillToCity = value;
            }
        }
        public string BillToState
        {
            get
            {

                if (_bUseBillToAddress)
                {
                    return _strBillToState;
                }
                else
                {
                    return _strState;
                }
            }
            set
            {
                if (value != _strBillToState)
                {
                    this._bDirtyAddress = true;
                }
                _strBillToState = value;
            }
        }
        public string BillToZip
        {
            get
            {

                if (_bUseBillToAddress)
                {
                    return _strBillToZip;
                }
                else
                {
                    return _strZip;
                }
            }
            set
            {
                if (value != _strBillToZip)
                {
                    this._bDirtyAddress = true;
                }
                _strBillToZip = value;
            }
        }
        public string BillToCounty
        {
            get
            {

                if (_bUseBillToAddress)
                {
                    return _strBillToCounty;
                }
                else
                {
                    return _strCounty;
                }
            }
            set
            {
                if (value != _strBillToCounty)
                {
                    this._bDirtyAddress = true;
                }
                _strBillToCounty = value;
            }
        }
        public string BillToCountry
        {
            get
            {

                if (_bUseBillToAddress)
                {
                    return _strBillToCountry;
                }
                else
                {
                    return _strCountry;
                }
            }
            set
            {
                if (value != _strBillToCountry)
                {
                    this._bDirtyAddress = true;
                }
                _strBillToCountry = value;
            }
        }

        public bool UseMapAddress
        {
            get { return _bUseMapAddress; }
            set
            {
                if (value != _bUseMapAddress)
                {
                    _bDirtyAddress = true;
                }
                _bUseMapAddress = value;
            }
        }
        public string MapAddress
        {
            get
            {

                // Map getters fall back to the main address the same way the BillTo getters do.
                // Save writes the raw map fields, whatever the flag is set to.
                if (_bUseMapAddress)
                {
                    return _strMapAddress;
                }
                else
                {
                    return _strAddress;
                }
            }
            set
            {
                if (value != _strMapAddress)
                {
                    this._bDirtyAddress = true;
                }
                _strMapAddress = value;
            }
        }
        public string MapCity
        {
            get
            {

                if (_bUseMapAddress)
                {
                    return _strMapCity;
                }
                else
                {
                    return _strCity;
                }
            }
            set
            {
                if (value != _strMapCity)
                {
                    this._bDirtyAddress = true;
                }
                _strMapCity = value;
            }
        }
        public string MapState
        {
            get
            {

                if (_bUseMapAddress)
                {
                    return _strMapState;
                }
                else
                {
                    return _strState;
                }
            }
            set
            {
                if (value != _strMapState)
                {
                    this._bDirtyAddress = true;
                }
                _strMapState = value;
            }
        }
        public string MapZip
        {
            get
            {

                if (_bUseMapAddress)
                {
                    return _strMapZip;
                }
                else
                {
                    return _strZip;
                }
            }
            set
            {
                if (value != _strMapZip)
                {
                    this._bDirtyAddress = true;
                }
                _strMapZip = value;
            }
        }
        public string MapCountry
        {
            get
            {

                if (_bUseMapAddress)
                {
                    return _strMapCountry;
                }
                else
                {
                    return _strCountry;
                }
            }
            set
            {
                if (value != _strMapCountry)
                {
                    this._bDirtyAddress = true;
                }
                _strMapCountry = value;
            }
        }

        public double Miles
        {
            get { return this._dMiles; }
            set { this._dMiles = value; }
        }
        public double Latitude
        {
            get { return this._dblLatitude; }
            set { this._dblLatitude = value; }
        }
        public double Longitude
        {
            get { return this._dblLongitude; }
            set { this._dblLongitude = value; }
        }
        public string Phone1
        {
            get { return this._strPhone1; }
            set { this._strPhone1 = value; }
        }
        public string Phone2
        {
            get { return this._strPhone2; }
            set { this._strPhone2 = value; }
        }
        public string Fax
        {
            get { return this._strFax; }
            set { this._strFax = value; }
        }
        public string Email
        {
            get { return this._strEmail; }
            set { this._strEmail = value; }
        }
        public string WebSite
        {
            get { return this._strWebSite; }
            set { this._strWebSite = value; }
        }
        public bool Prospect
        {
            get { return this._blnProspect; }
            set { this._blnProspect = value; }
        }
        public int TermID
        {
            get { return this._lngTermID; }
            set { this._lngTermID = value; }
        }
        public int ShipMethodID
        {
            get { return this._lngShipMethodID; }
            set { this._lngShipMethodID = value; }
        }
        public string EIN
        {
            get { return this._strEIN; }
            set { this._strEIN = value; }
        }
        public int SalesRepID
        {
            get { return this._lngSalesRepID; }
            set { this._lngSalesRepID = value; }
        }
        public currency CreditLimit
        {
            get { return this._curCreditLimit; }
            set { this._curCreditLimit = value; }
        }
        public int PriceLevelID
        {
            get { return this._lngPriceLevelID; }
            set { this._lngPriceLevelID = value; }
        }
        public bool DoFinCharges
        {
            get { return this._blnDoFinCharges; }
            set { this._blnDoFinCharges = value; }
        }
        public int AdjustmentID
        {
            get { return this._lngAdjustmentID; }
            set { this._lngAdjustmentID = value; }
        }
        public int LocationID
        {
            get { return this._lngLocationID; }
            set { this._lngLocationID = value; }
        }

        // Compatible to WPL variant.
        public int ParentCustomerID { get { return _lngLocationID; } }

        public int ParentCustomerBillToID
        {
            get
            {
                // The bill-to is worked out again only when LocationID differs from the one cached
                // last. A self-parented customer reuses its own BillToID. Any other parent is
                // looked up with ISNULL(BillToID, CustomerID). For example, with LocationID 10
                // whose row has a null BillToID, the result is 10 until LocationID changes.
                if (_lLastParentCustomerID != _lngLocationID)
                {
                    if (_lngLocationID != Basic.IDNull)
                    {
                        if (_lngLocationID == _lngCustomerID)
                        {
                            _lLastParentCustomerBillToID = _lngBillToID;
                        }
                        else
                        {
                            _lLastParentCustomerBillToID = Connection.GetSingleDBValueInt("ISNULL(BillToID,CustomerID)", "ARCustomers",
                                "CustomerID = " + _lngLocationID.ToString());
                        }
                    }
                    else
                    {
                        _lLastParentCustomerBillToID = Basic.IDNull;
                    }
                    // Recording the LocationID even when it is Basic.IDNull keeps repeated reads
                    // from querying again.
                    _lLastParentCustomerID = _lngLocationID;
                }
                return _lLastParentCustomerBillToID;
            }
        }
        public int BillToID
        {
            get { return this._lngBillToID; }
            set { this._lngBillToID = value; }
        }
        public int BranchID
        {
            get { return this._lngBranchID; }
            set { this._lngBranchID = value; }
        }
        public bool ShowInAllBranches
        {
            get { return this._bShowInAllBranches; }
            set { this._bShowInAllBranches = value; }
        }
        public int TaxCodeID
        {
            get { return this._lngTaxCodeID; }
            set { this._lngTaxCodeID = value; }
        }
        public bool Taxable
        {
            get { return this._blnTaxable; }
            set { this._blnTaxable = value; }
        }
        public int TaxExemptCodeID
        {
            get { return this._iTaxExemptCodeID; }
            set { this._iTaxExemptCodeID = value; }
        }
        public string TaxNumber
        {
            get { return this._strTaxNumber; }
            set { this._strTaxNumber = value; }
        }
        public int CustomerTypeID
        {
            get { return this._lngCustomerTypeID; }
            set { this._lngCustomerTypeID = value; }
        }
        public string BlanketPO
        {
            get { return this._strBlanketPO; }
            set { this._strBlanketPO = value; }
        }
        public bool Hold
        {
            // Read-only. Save sets it from OnHoldCodeID, true whenever an on-hold code is set,
            // before writing the row.
            get { return this._blnHold; }
        }
        public string Remarks
        {
            get { return this._strRemarks; }
            set { this._strRemarks = value; }
        }
        public currency Invoices
        {
            get { return _Invoices; }
            set { _Invoices = value; }
        }
        public currency Unapplied
        {
            get { return _Unapplied; }
            set { _Unapplied = value; }
        }
        public currency Orders
        {
            get { return _Orders; }
            set { _Orders = value; }
        }
        public int TechnicianID
        {
            get { return this._lngTechnicianID; }
            set { this._lngTechnicianID = value; }
        }
        public int TerritoryID
        {
            get { return this._lngTerritoryID; }
            set { this._lngTerritoryID = value; }
        }
        public bool Active
        {
            get { return this._blnActive; }
            set { this._blnActive = value; }
        }
        public int LocationCount
        {
            // Counts only the locations held in memory, so it stays 0 until RefreshLocations has
            // loaded child locations.
            get { return _Locations.Count; }
        }


        public bool AllowAutoOnHoldUpdates
        {
            get { return this._blnAllowAutoOnHoldUpdates; }
            set { this._blnAllowAutoOnHoldUpdates = value; }
        }

        public bool RequirePONum
        {
            get { return this._bRequirePONum; }
            set { this._bRequirePONum = value; }
        }

        public bool WarnOnPODuplicate
        {
            get { return this._bWarnOnPODuplicate; }
            set { this._bWarnOnPODuplicate = value; }
        }



        public int ARContactID
        {
            get { return this._lARContactID; }
            set { this._lARContactID = value; }
        }

        public int InvoiceMethod
        {
            get { return this._iInvoiceMethod; }
            set { this._iInvoiceMethod = value; }
        }

        public int EquipmentShipToContactID
        {
            get { return this._lEquipmentShipToContactID; }
            set { this._lEquipmentShipToContactID = value; }
        }

        public int EquipmentContactID
        {
            get { return this._lEquipmentContactID; }
            set { this._lEquipmentContactID = value; }
        }

        public int DecisionContactID
        {
            get { return this._lDecisionContactID; }
            set { this._lDecisionContactID = value; }
        }

        public int MeterContactID
        {
            get { return this._lMeterContactID; }
            set { this._lMeterContactID = value; }
        }
        public CoCMContact EquipmentContact
        {
            get
            {
                // The cached contact is thrown away when the ID property has moved to another
                // contact, then loaded again for the current ID. When the ID is Basic.IDNull, this
                // returns null.
                if (!(_objEquipmentContact == null))
                {
                    if (_objEquipmentContact.ContactID != _lEquipmentContactID)
                    {
                        _objEquipmentContact = null;
                    }
                }
                // The non-short-circuit & evaluates both sides. The result is the same as &&
                // because both operands are plain comparisons.
                if (_objEquipmentContact == null & this._lEquipmentContactID != Basic.IDNull)
                {
                    _objEquipmentContact = new CoCMContact();
                    _objEquipmentContact.Load(this._lEquipmentContactID);
                }
                return _objEquipmentContact;
            }
        }
        public CoCMContact EquipmentShipToContact
        {
            get
            {
                // Same cache-then-reload rule as EquipmentContact, keyed on
                // EquipmentShipToContactID.
                if (!(_objEquipmentShipToContact == null))
                {
                    if (_objEquipmentShipToContact.ContactID != _lEquipmentShipToContactID)
                    {
                        _objEquipmentShipToContact = null;
                    }
                }
                if (_objEquipmentShipToContact == null & this._lEquipmentShipToContactID != Basic.IDNull)
                {
                    _objEquipmentShipToContact = new CoCMContact();
                    _objEquipmentShipToContact.Load(this._lEquipmentShipToContactID);
                }
                return _objEquipmentShipToContact;
            }
        }
        public CoCMContact DecisionContact
        {
            get
            {
                // Same cache-then-reload rule, keyed on DecisionContactID.
                if (!(_objDecisionContact == null))
                {
                    if (_objDecisionContact.ContactID != _lDecisionContactID)
                    {
                        _objDecisionContact = null;
                    }
                }
                if (_objDecisionContact == null & this._lDecisionContactID != Basic.IDNull)
                {
                    _objDecisionContact = new CoCMContact();
                    _objDecisionContact.Load(this._lDecisionContactID);
                }
                return _objDecisionContact;
            }
        }
        public CoCMContact MeterContact
        {
            get
            {
                // Same cache-then-reload rule, keyed on MeterContactID.
                if (!(_objMeterContact == null))
                {
                    if (_objMeterContact.ContactID != _lMeterContactID)
                    {
                        _objMeterContact = null;
                    }
                }
                if (_objMeterContact == null & this._lMeterContactID != Basic.IDNull)
                {
                    _objMeterContact = new CoCMContact();
                    _objMeterContact.Load(this._lMeterContactID);
                }
                return _objMeterContact;
            }
        }

        public bool AllowAutoMeterRequests
        {
            get { return this._bAllowAutoMeterRequests; }
            set { this._bAllowAutoMeterRequests = value; }
        }


        public int ChargeMethodID
        {
            get { return this._lChargeMethodID; }
            set { this._lChargeMethodID = value; }
        }

        public int ARRepID
        {
            get { return this._lARRepID; }
            set { this._lARRepID = value; }
        }

        public int OnHoldCodeID
        {
            get { return this._lOnHoldCodeID; }
            set { this._lOnHoldCodeID = value; }
        }

        public int OnSiteWarehouseID
        {
            get { return this._lOnSiteWarehouseID; }
            set { this._lOnSiteWarehouseID = value; }
        }

        public bool HideBillToOrdersEinfo
        {
            get { return this._bHideBillToOrdersEinfo; }
            set
            {
                this._bHideBillToOrdersEinfo = value;
            }
        }

        /// <summary> Consolidated billing enabled </summary>
        public bool ConsolidatedBillingEnabled
        {
            get { return this._bConsolidatedBillingEnabled; }
            set
            {
                this._bConsolidatedBillingEnabled = value;
            }
        }

        /// <summary> Minimum billing amount </summary>
        public currency ConsolidatedBillingMinBillingAmount
        {
            get { return this._ConsolidatedBillingMinBillingAmount; }
            set
            {
                this._ConsolidatedBillingMinBillingAmount = value;
            }
        }

        /// <summary> Min billing amount and/or enable consolidated billing flag </summary>
        public int ConsolidatedBillingFlag
        {
            // Stored and saved as a plain integer. No code here interprets its bits.
            get { return this._iConsolidatedBillingFlag; }
            set
            {
                this._iConsolidatedBillingFlag = value;
            }
        }

        /// <summary> Property used by UI ux to set the default consolidated billing flags. </summary>
        public int ConsolidatedBillingDefaultMin
        {
            // Load and Save carry this value without interpreting it.
            get { return this._ConsolidatedBillingDefaultMin; }
            set { this._ConsolidatedBillingDefaultMin = value; }
        }
        public int NoteID
        {
            get { return this._lNoteID; }
            set { _lNoteID = value; }
        }
        public int NoteFlag
        {
            get { return this._lNoteFlag; }
            set { this._lNoteFlag = value; }
        }

        /// <summary>   ETrac </summary>
        public int WebCustomLinkID
        {
            get { return this._iWebCustomLinkID; }
            set { this._iWebCustomLinkID = value; }
        }

        /// <summary> Property to get or create the database files collection </summary>
        public CoSHDBFiles DBFiles(bool bEnableInit)
        {
            // With init allowed, the collection is built from _lDBFileHeaderID and _bHasDBFiles
            // turns true, even before any file has been checked. With init disallowed and nothing
            // built yet, this returns null.
            if(_oDBFiles == null & bEnableInit)
            {
                _oDBFiles = new CoSHDBFiles();
                _oDBFiles.InitData(CoSHDBFiles.enmLinkType.ARCustomers, this, _lDBFileHeaderID);
                _bHasDBFiles = true;
            }
            return _oDBFiles;
        }
        /// <summary> Gets or creates the database files collection </summary>
        public CoSHDBFiles DBFiles() => DBFiles(true);
        #region Public Methods

        /// <summary> Clear Object Variables </summary>
        public void Clear()
        {
            // Only the tracking properties are dropped. Every other field and lazy collection
            // keeps its contents.
            ClearTGProperties();
        }



        /// <summary> Clear tracking properties </summary>
        public void ClearTGProperties()
        {
            if(_oTGProperties != null)
            {
                _oTGProperties = null;
            }
        }

        /// <summary> Creates a new contact and adds it to the ContactCollection.
        /// If a CustomerContactObject is passed, the ID's will be used to 
        /// retrieve it from the PCD.  If none is passed, a new empty CustomerContact 
        /// object will be created and returned.</summary>
        public CoARCustomerContact CreateCustomerContact()
        {
            // Reading Contacts loads the collection first if needed, so the new contact joins the
            // loaded contacts. Save inserts it only if its CustomerID is still Basic.IDNull.
            return this.Contacts.Create();
        }

        /// <summary> Loads customer data from the passed recordset.  If nothing is passed, this function 
        /// attempts to load the data based on CustomerID property, if it is set.  Otherwise, InitNew 
        /// is called to reset class data. </summary>
        /// <param name="rs"></param>
        /// <param name="lCustomerID"></param>
        public void Load(Results rs, int lCustomerID)
        {
            bool bLocallyScoped = false;
            SQLString sql = null;

            // If the parameters are default, we need to get the data
            if(lCustomerID != Basic.IDNull)
            {
                bLocallyScoped = true;
                sql = new SQLString();
                sql.Append(" SELECT *  " +
                    " FROM ARCustomers " +
                    " WHERE CustomerID = [@CustomerID]");
                sql.addInt("@CustomerID", lCustomerID);
                // A missing row is treated as a hard failure rather than an empty customer, so
                // callers must pass an existing ID.
                if(!Connection.ExecuteSQLStringWithRs(sql, out rs))
                {
                    throw new AssertionFailedException("Invalid customer load using id: " + lCustomerID.ToString());
                }
                sql = null;
            }

            // When no result set is available, the method returns without touching any field, so
            // the object keeps its previous state.
            if((object)rs != null)
            {
                _lngCustomerID = rs.FieldValueInt("CustomerID");
                // ConvertNull.Zns is applied to the string columns so that null database values
                // come through as strings, keeping the fields in line with their string.Empty
                // defaults.
                _strCustomerNumber = ConvertNull.Zns(rs.FieldValueString("CustomerNumber"));
                _strCustomerName = ConvertNull.Zns(rs.FieldValueString("CustomerName"));
                _strAttn = ConvertNull.Zns(rs.FieldValueString("Attn"));
                _strAddress = ConvertNull.Zns(rs.FieldValueString("Address"));
                _strCity = ConvertNull.Zns(rs.FieldValueString("City"));
                _strState = ConvertNull.Zns(rs.FieldValueString("State"));
                _strZip = ConvertNull.Zns(rs.FieldValueString("Zip"));
                _strCounty = ConvertNull.Zns(rs.FieldValueString("County"));
                _strCountry = ConvertNull.Zns(rs.FieldValueString("Country"));
                _bUseBillToAddress = rs.FieldValueBool("UseBillToAddress");
                _strBillToAttn = ConvertNull.Zns(rs.FieldValueString("BillToAttn"));
                _strBillToAddress = ConvertNull.Zns(rs.FieldValueString("BillToAddress"));
                _strBillToCity = ConvertNull.Zns(rs.FieldValueString("BillToCity"));
                _strBillToState = ConvertNull.Zns(rs.FieldValueString("BillToState"));
                _strBillToZip = ConvertNull.Zns(rs.FieldValueString("BillToZip"));
                _strBillToCounty = ConvertNull.Zns(rs.FieldValueString("BillToCounty"));
                _strBillToCountry = ConvertNull.Zns(rs.FieldValueString("BillToCountry"));
                _bUseMapAddress = rs.FieldValueBool("UseMapAddress");
                _strMapAddress = ConvertNull.Zns(rs.FieldValueString("MapAddress"));
                _strMapCity = ConvertNull.Zns(rs.FieldValueString("MapCity"));
                _strMapState = ConvertNull.Zns(rs.FieldValueString("MapState"));
                _strMapZip = ConvertNull.Zns(rs.FieldValueString("MapZip"));
                _strMapCountry = ConvertNull.Zns(rs.FieldValueString("MapCountry"));
                // Miles uses the plain double accessor, while Latitude and Longitude use the NZ
                // variant.
                _dMiles = rs.FieldValueDouble("Miles");
                // Our extended property
                _dblLatitude = rs.NZFieldValueDouble("Latitude");
                _dblLongitude = rs.NZFieldValueDouble("Longitude");
                _strPhone1 = ConvertNull.Zns(rs.FieldValueString("Phone1"));
                _strPhone2 = ConvertNull.Zns(rs.FieldValueString("Phone2"));
                _strFax = ConvertNull.Zns(rs.FieldValueString("Fax"));
                _strEmail = ConvertNull.Zns(rs.FieldValueString("Email"));
                _strWebSite = ConvertNull.Zns(rs.FieldValueString("WebSite"));
                _blnProspect = rs.FieldValueBool("Prospect");
                _lngTermID = rs.NZFieldValueInt("TermID");
                _lngShipMethodID = rs.NZFieldValueInt("ShipMethodID");
                _strEIN = ConvertNull.Zns(rs.FieldValueString("EIN"));
                _lngSalesRepID = rs.NZFieldValueInt("SalesRepID");
                _curCreditLimit = rs.FieldValueCurrency("CreditLimit");
                _lngPriceLevelID = rs.NZFieldValueInt("PriceLevelID");
                _blnDoFinCharges = rs.FieldValueBool("DoFinCharges");
                _lngAdjustmentID = rs.NZFieldValueInt("AdjustmentID");
                _lngTaxCodeID = rs.NZFieldValueInt("TaxCodeID");
                _blnTaxable = rs.FieldValueBool("Taxable");
                _iTaxExemptCodeID = rs.NZFieldValueInt("TaxExemptCodeID");
                _strTaxNumber = ConvertNull.Zns(rs.FieldValueString("TaxNumber"));
                _lngCustomerTypeID = rs.NZFieldValueInt("CustomerTypeID");
                _strBlanketPO = ConvertNull.Zns(rs.FieldValueString("BlanketPO"));
                _blnHold = rs.FieldValueBool("Hold");
                _strRemarks = ConvertNull.Zns(rs.FieldValueString("Remarks"));
                _Invoices = rs.NZFieldValueCurrency("Invoices");
                _Unapplied = rs.NZFieldValueCurrency("Unapplied");
                _Orders = rs.NZFieldValueCurrency("Orders");
                // A null BillToID or LocationID falls back to the row's own CustomerID. For
                // example, a row with ID 25 and a null LocationID loads as its own parent,
                // location 25.
                _lngBillToID = rs.NZFieldValueID("BillToID") == Basic.IDNull ? rs.FieldValueID("CustomerID") : rs.FieldValueID("BillToID");
                _lngLocationID = rs.NZFieldValueID("LocationID") == Basic.IDNull ? rs.FieldValueID("CustomerID") : rs.FieldValueID("LocationID");
                _lngBranchID = rs.NZFieldValueInt("BranchID");
                _bShowInAllBranches = rs.FieldValueBool("ShowInAllBranches");
                _blnActive = rs.FieldValueBool("Active");
                _lngTechnicianID = rs.NZFieldValueInt("TechnicianID");
                _lngTerritoryID = rs.NZFieldValueInt("TerritoryID");
                this._blnCompanyCustomer = rs.FieldValueBool("CompanyCustomer");
                _blnAllowAutoOnHoldUpdates = rs.FieldValueBool("AllowAutoOnHoldUpdates");
                _lCustomPriceLevelID = rs.NZFieldValueInt("CustomPriceLevelID");
                _blnEnableCustomPricing = rs.FieldValueBool("EnableCustomPricing");
                _blnInheritParentCustomPrices = rs.FieldValueBool("InheritParentCustomPrices");
                _bRequirePONum = rs.FieldValueBool("RequirePONum");
                _bWarnOnPODuplicate = rs.FieldValueBool("WarnOnPODuplicate");
                // This resets the tracking default config on every load, so the TrackingConfigID
                // setter no longer matches the previously built entries.
                _lDefaultConfigID = -1;
                _lARContactID = rs.NZFieldValueInt("ARContactID");
                _iInvoiceMethod = rs.NZFieldValueForceInt("InvoiceMethod");
                _lEquipmentContactID = rs.NZFieldValueInt("EquipmentContactID");
                _lEquipmentShipToContactID = rs.NZFieldValueInt("EquipmentShipToContactID");
                _lDecisionContactID = rs.NZFieldValueInt("DecisionContactID");
                _lMeterContactID = rs.NZFieldValueInt("MeterContactID");
                _bAllowAutoMeterRequests = rs.FieldValueBool("AllowAutoMeterRequests");
                _lChargeMethodID = rs.NZFieldValueInt("ChargeMethodID");
                _lARRepID = rs.NZFieldValueInt("ARRepID");
                // Read with FieldValueInt rather than an NZ accessor. get_HasDBFiles compares this
                // value against 1 and Basic.IDNull.
                _lDBFileHeaderID = rs.FieldValueInt("DBFileHeaderID");
                _iSLACodeID = rs.NZFieldValueInt("SLACodeID");
                _lTimeZoneCodeID = rs.NZFieldValueInt("TimeZoneCodeID");
                _lOnHoldCodeID = rs.NZFieldValueInt("OnHoldCodeID");
                _bHideBillToOrdersEinfo = rs.FieldValueBool("HideBillToOrdersEinfo");
                _bSendStatements = rs.FieldValueBool("SendStatements");
                _lOnSiteWarehouseID = rs.NZFieldValueInt("OnSiteWarehouseID");
                _bConsolidatedBillingEnabled = rs.FieldValueBool("ConsolidatedBillingEnabled");
                _ConsolidatedBillingMinBillingAmount = rs.FieldValueCurrency("ConsolidatedBillingMinBillingAmount");
                _iConsolidatedBillingFlag = rs.FieldValueInt("ConsolidatedBillingFlag");
                _ConsolidatedBillingDefaultMin = rs.FieldValueInt("ConsolidatedBillingDefaultMin");
                _lConsolidatedBillingCycleID = rs.NZFieldValueInt("ConsolidatedBillingCycleID");
                _dtConsolidatedBillingNextBillingDate = rs.NZFieldValueDateTime("ConsolidatedBillingNextBillingDate");
                _lNoteID = rs.NZFieldValueInt("NoteID");
                _lNoteFlag = rs.FieldValueInt("NoteFlag");
                _iWebCustomLinkID = rs.NZFieldValueInt("WebCustomLinkID");
                // The audit columns are only read here. Save writes the updator and dates through
                // its own statement.
                _dtCreateDate = rs.FieldValueDateTime("CreateDate");
                _sCreator = rs.FieldValueString("CreatorID");
                _dtLastUpdate = rs.FieldValueDateTime("LastUpdate");
                _sUpdator = rs.FieldValueString("UpdatorID");
                // Runs last because the alias lookup depends on the customer number assigned
                // above.
                LoadAliases();
            }

            // Only a result set this method opened is closed here. A result set passed in by the
            // caller stays open for the caller to manage.
            if(bLocallyScoped)
            {
                Connection.CloseResults(rs);
            }
        }
        public void Load(Results rs)
        {
            // Loads from the caller's result set only, with no ID lookup.
            Load(rs, Basic.IDNull);
        }

        /// <summary> Saves Customer data to DB based upon whether CustomerID is set or not.  If the 
        /// ID is set, the record is updated.  If ID = Basic.IDNull, a record is inserted. </summary>
        /// <returns></returns>

        public void Save()
        {
            // bBeginTrans is true only when this call opened the transaction. Nested calls under
            // an outer transaction leave committing to the caller.
            bool bBeginTrans = false;
            string strMsg = string.Empty;
            SQLString sql = null;
            CoTG objTG = null;

            try
            {
                // Check rights
                if(this._lngCustomerID == Basic.IDNull)
                {
                    Core.CheckRights("ARCustomers", Core.CO_RIGHTS_ENUM.CO_A);
                }
                else
                {
                    Core.CheckRights("ARCustomers", Core.CO_RIGHTS_ENUM.CO_EE);
                }

                // Start a transaction if none is in progress
                Connection.BeginTrans("CoARCustomer.Save", ref bBeginTrans);

                // Setting _blnHold to true if on hold code
                _blnHold = this._lOnHoldCodeID != Basic.IDNull;

                SQLStatement stmt = new SQLStatement();
                stmt.Reset("ARCustomers");
                // One statement object is reused: it is reset and refilled for each later write to
                // ARCustomers, SCContracts, SCContractDetails, ICWarehouses and ARCustomerContact.
                stmt.addString("CustomerNumber", this.CustomerNumber);
                // If CompanyCustomer is set we should not update the Name, Address, BranchID
                if(!CompanyCustomer)
                {
                    stmt.addString("CustomerName", this.CustomerName);
                    stmt.addString("Address", this.Address);
                    stmt.addString("City", this.City);
                    stmt.addString("State", this.State);
                    stmt.addString("Zip", this.Zip);
                    stmt.addString("County", this.County);
                    stmt.addString("Country", this.Country);
                    stmt.addString("Phone1", this.Phone1);
                    stmt.addString("Phone2", this.Phone2);
                    stmt.addString("Fax", this.Fax);
                    stmt.addString("EIN", this.EIN);
                    stmt.addZNInt("BranchID", this.BranchID);
                }
                //  End the if
                stmt.addString("Attn", this.Attn);
                stmt.addBool("UseBillToAddress", this.UseBillToAddress);
                // The raw bill-to and map fields are saved here, not the getters' fallback values,
                // so a customer with the flag off still keeps its separate bill-to text.
                stmt.addString("BillToAttn", _strBillToAttn);
                stmt.addString("BillToAddress", _strBillToAddress);
                stmt.addString("BillToCity", _strBillToCity);
                stmt.addString("BillToState", _strBillToState);
                stmt.addString("BillToZip", _strBillToZip);
                stmt.addString("BillToCounty", _strBillToCounty);
                stmt.addString("BillToCountry", _strBillToCountry);
                stmt.addBool("UseMapAddress", this.UseMapAddress);
                stmt.addString("MapAddress", _strMapAddress);
                stmt.addString("MapCity", _strMapCity);
                stmt.addString("MapState", _strMapState);
                stmt.addString("MapZip", _strMapZip);
                stmt.addString("MapCountry", _strMapCountry);
                stmt.addDouble("Miles", this.Miles);
                
                stmt.addZNDouble("Latitude", Latitude);
                stmt.addZNDouble("Longitude", Longitude);

                stmt.addString("Email", this.Email);
                stmt.addString("WebSite", this.WebSite);
                stmt.addBool("Prospect", this.Prospect);
                stmt.addZNInt("TermID", this.TermID);
                stmt.addZNInt("ShipMethodID", this.ShipMethodID);

                stmt.addZNInt("SalesRepID", this.SalesRepID);
               
                // Rounding happens only in the saved value. The CreditLimit property keeps
                // whatever was assigned.
                stmt.addCurrency("CreditLimit", Numeric.RoundCurrency(CreditLimit));
                
                stmt.addInt("PriceLevelID", this.PriceLevelID);
                
                stmt.addBool("DoFinCharges", this.DoFinCharges);
                stmt.addZNInt("AdjustmentID", this.AdjustmentID);
                stmt.addZNInt("BillToID", this.BillToID);
                stmt.addZNInt("LocationID", this.LocationID);
                stmt.addBool("ShowInAllBranches", this.ShowInAllBranches);
                stmt.addZNInt("TaxCodeID", this.TaxCodeID);
                stmt.addBool("Taxable", _blnTaxable);
                stmt.addZNInt("TaxExemptCodeID", _iTaxExemptCodeID);
                stmt.addString("TaxNumber", this.TaxNumber);
                stmt.addZNInt("CustomerTypeID", this.CustomerTypeID);
                stmt.addString("BlanketPO", this.BlanketPO);
                stmt.addBool("Hold", this.Hold);
                stmt.addBool("Active", this.Active);
                
                stmt.addZNInt("TechnicianID", this.TechnicianID);
                
                stmt.addZNInt("TerritoryID", this.TerritoryID);
                stmt.addBool("AllowAutoOnHoldUpdates", _blnAllowAutoOnHoldUpdates);
                stmt.addBool("EnableCustomPricing", _blnEnableCustomPricing);
                stmt.addBool("RequirePONum", this._bRequirePONum);
                stmt.addBool("WarnOnPODuplicate", this._bWarnOnPODuplicate);
                stmt.addBool("InheritParentCustomPrices", _blnInheritParentCustomPrices);
                stmt.addZNInt("ARContactID", this._lARContactID);
                stmt.addInt("InvoiceMethod", this._iInvoiceMethod);
                stmt.addZNInt("EquipmentContactID", this._lEquipmentContactID);
                stmt.addZNInt("EquipmentShipToContactID", this._lEquipmentShipToContactID);
                stmt.addZNInt("DecisionContactID", this._lDecisionContactID);
                stmt.addZNInt("MeterContactID", this._lMeterContactID);
                stmt.addBool("AllowAutoMeterRequests", this._bAllowAutoMeterRequests);
                stmt.addZNInt("ChargeMethodID", this._lChargeMethodID);
                stmt.addZNInt("ARRepID", this._lARRepID);
                stmt.addZNInt("OnHoldCodeID", this._lOnHoldCodeID);
                stmt.addZNInt("SLACodeID", this._iSLACodeID);
                stmt.addZNInt("TimeZoneCodeID", this._lTimeZoneCodeID);
                stmt.addBool("ConsolidatedBillingEnabled", this._bConsolidatedBillingEnabled);
                stmt.addCurrency("ConsolidatedBillingMinBillingAmount", this._ConsolidatedBillingMinBillingAmount);
                stmt.addInt("ConsolidatedBillingFlag", this._iConsolidatedBillingFlag);
                stmt.addInt("ConsolidatedBillingDefaultMin", this._ConsolidatedBillingDefaultMin);
                stmt.addZNInt("ConsolidatedBillingCycleID", this._lConsolidatedBillingCycleID);
                stmt.addZNDateTime("ConsolidatedBillingNextBillingDate", this._dtConsolidatedBillingNextBillingDate);
                stmt.addBool("HideBillToOrdersEinfo", this._bHideBillToOrdersEinfo);
                stmt.addBool("SendStatements", this._bSendStatements);
                stmt.addZNInt("OnSiteWarehouseID", this._lOnSiteWarehouseID);
                stmt.addZNInt("NoteID", this._lNoteID);
                stmt.addZNInt("WebCustomLinkID", _iWebCustomLinkID);
                stmt.addString("UpdatorID", Common.AppUserName);
                // The database clock stamps LastUpdate, while the current application user is
                // written as UpdatorID.
                stmt.addPreparedString("LastUpdate", "GetDate()");


                CoAddress objAddress = null;

                // Form the where clause and do an insert if there's nothing coming in.
                if(this._lngCustomerID == Basic.IDNull)
                {
                    //Doing an insert
                    stmt.addInt("NoteFlag", _lNoteFlag);
                    stmt.addString("Remarks", this.Remarks);
                    stmt.addPreparedString("CreateDate", "GetDate()");
                    stmt.addString("CreatorID", Common.AppUserName);
                    //  Execute the statement
                    _lTempCustomerID = Connection.ExecuteStatement(stmt, SQLStatement.StatementType.Insert, true);
                    // Update the billing completions
                    if(this.BillToID == Basic.IDNull)
                    {
                        stmt.Reset("ARCustomers");
                        // Doing an insert set our billid to the inserted customer id
                        stmt.addZNInt("BillToID", _lTempCustomerID);
                        stmt.Where.Append("CustomerID = [@CustomerID]");
                        stmt.Where.addInt("@CustomerID", _lTempCustomerID);
                        Connection.ExecuteStatement(stmt, SQLStatement.StatementType.Update, false);
                    }
                    // Update the location completions
                    if(this.LocationID == Basic.IDNull)
                    {
                        stmt.Reset("ARCustomers");
                        // Doing an insert set our location to the inserted customer id
                        stmt.addZNInt("LocationID", _lTempCustomerID);
                        stmt.Where.Append("CustomerID = [@CustomerID]");
                        stmt.Where.addInt("@CustomerID", _lTempCustomerID);
                        Connection.ExecuteStatement(stmt, SQLStatement.StatementType.Update, false);
                    }

                }
                else
                {
                    //Doing an update
                    _lTempCustomerID = _lngCustomerID;
                    stmt.Where.Append("CustomerID = [@CustomerID]");
                    stmt.Where.addInt("@CustomerID", _lTempCustomerID);
                    Connection.ExecuteStatement(stmt, SQLStatement.StatementType.Update, false);
                    // The address push runs only when a tracked field has changed since this
                    // object was loaded or created. A plain save of unchanged data skips these
                    // extra updates.
                    if (_bDirtyAddress)
                    {
                        //  We don't update the remarks on an update

                        objAddress = new CoAddress();
                        objAddress.Name = this._strCustomerName;
                        objAddress.Attention = this._strAttn;
                        objAddress.Street = this._strAddress;
                        objAddress.City = this._strCity;
                        objAddress.State = this._strState;
                        objAddress.Zip = this._strZip;
                        objAddress.Country = this._strCountry;
                        // Equipment addresses follow the customer's main name and address through
                        // SCLists.
                        SCLists.SC_UpdateEquipmentAddresses(_lTempCustomerID, objAddress);
                        // Propagate selected updates to contracts
                        stmt.Reset("SCContracts");
                        // Contracts receive the effective bill-to values from the getters, so with
                        // UseBillToAddress off they get the main address. Only contracts flagged
                        // SyncBillToAddress are changed.
                        stmt.addString("BillToAttn", this.BillToAttn);
                        stmt.addString("BillToAddress", this.BillToAddress);
                        stmt.addString("BillToCity", this.BillToCity);
                        stmt.addString("BillToState", this.BillToState);
                        stmt.addString("BillToZip", this.BillToZip);
                        stmt.addString("BillToCountry", this.BillToCountry);
                        stmt.Where.Append("BillToID = [@CustomerID] AND SyncBillToAddress = 1 ");
                        stmt.Where.addInt("@CustomerID", _lTempCustomerID);
                        Connection.ExecuteStatement(stmt, SQLStatement.StatementType.Update, false);
                        //  Update for the over write address
                        stmt.Reset("SCContracts");
                        stmt.addString("OvgBillToAttn", this.BillToAttn);
                        stmt.addString("OvgBillToAddress", this.BillToAddress);
                        stmt.addString("OvgBillToCity", this.BillToCity);
                        stmt.addString("OvgBillToState", this.BillToState);
                        stmt.addString("OvgBillToZip", this.BillToZip);
                        stmt.addString("OvgBillToCountry", this.BillToCountry);
                        stmt.Where.Append("OvgBillToID = [@CustomerID] AND SyncBillToAddress = 1 ");
                        stmt.Where.addInt("@CustomerID", _lTempCustomerID);
                        Connection.ExecuteStatement(stmt, SQLStatement.StatementType.Update, false);
                        //  This will sync local contracts
                        stmt.Reset("SCContractDetails");
                        stmt.addString("Address", objAddress.Street);
                        stmt.addString("City", objAddress.City);
                        stmt.addString("State", objAddress.State);
                        stmt.addString("Zip", objAddress.Zip);
                        stmt.addString("Country", objAddress.Country);
                        stmt.Where.Append("LocationID = [@CustomerID] AND SyncLocationAddress = 1 ");
                        stmt.Where.addInt("@CustomerID", _lTempCustomerID);
                        Connection.ExecuteStatement(stmt, SQLStatement.StatementType.Update, false);
                        // ICWarehouse is also customer
                        stmt.Reset("ICWarehouses");
                        stmt.addString("NameExternal", objAddress.Name);
                        stmt.addString("Address", objAddress.Street);
                        stmt.addString("City", objAddress.City);
                        stmt.addString("State", objAddress.State);
                        stmt.addString("Zip", objAddress.Zip);
                        stmt.addString("Country", objAddress.Country);
                        // Only warehouses that sync and whose sync source is the customer follow the
                        // customer's main address and name.
                        stmt.Where.Append("CustomerID = [@CustomerID] AND SyncAddress = 1 AND SyncAddressSource = " + ((int)CoSH_Constants.WarehouseAddressSource.Customer).ToString());
                        stmt.Where.addInt("@CustomerID", _lTempCustomerID);
                        Connection.ExecuteStatement(stmt, SQLStatement.StatementType.Update, false);
                        objAddress = null;
                    }

                } //Insert/Update

                // Every path above either sets the temporary ID or throws, so reaching the else
                // branch means the insert returned no ID.
                if(_lTempCustomerID != Basic.IDNull)
                {
                    // Save the contacts
                    if(_objCustomerContacts != null)
                    {
                        sql = new SQLString();
                        for(int i = 0; i < this.Contacts.Count; i++)
                        {
                            // Remove those that have been deleted
                            if(Contacts[i].Deleted)
                            {
                                stmt.Reset("ARCustomerContact");
                                stmt.Where.Append("CustomerID = [@CustomerID] AND ContactID = [@ContactID] AND ContactTypeID [@Operator] [@ContactTypeID]");
                                stmt.Where.addInt("@CustomerID", _lTempCustomerID);
                                stmt.Where.addInt("@ContactID", Contacts[i].ContactID);
                                if(Contacts[i].ContactTypeID == Basic.IDNull)
                                {
                                    stmt.Where.addPreparedString("@Operator", "IS");
                                }
                                else
                                {
                                    stmt.Where.addPreparedString("@Operator", "=");
                                }
                                stmt.Where.addZNInt("@ContactTypeID", Contacts[i].ContactTypeID);
                                Connection.ExecuteStatement(stmt, SQLStatement.StatementType.Delete);
                            }
                        }
                        // Add new contact
                        for(int i = 0; i < this.Contacts.Count; i++)
                        {
                            // Only contacts not yet linked to a customer are inserted, and IF NOT
                            // EXISTS skips a link that already exists for the same contact and
                            // type.
                            if(!Contacts[i].Deleted & Contacts[i].CustomerID == Basic.IDNull)
                            {
                                sql.Reset();
                                sql.Append("IF NOT EXISTS(SELECT 1 FROM ARCUSTOMERCONTACT WHERE CUSTOMERID = [@CustomerID] AND ContactID = [@ContactID] AND ContactTypeID = [@ContactTypeID])");
                                sql.Append(" Insert ArCustomerContact (CustomerID, ContactID, ContactTypeID, CreatorID, UpdatorID)");
                                sql.Append(" VALUES ([@CustomerID], [@ContactID], [@ContactTypeID], [@CreatorID], [@UpdatorID])");
                                sql.addInt("@CustomerID", _lTempCustomerID);
                                sql.addInt("@ContactID", Contacts[i].ContactID);
                                sql.addZNInt("@ContactTypeID", Contacts[i].ContactTypeID);
                                sql.addString("@CreatorID", Common.AppUserName);
                                sql.addString("@UpdatorID", Common.AppUserName);
                                Connection.ExecuteSQLString(sql);
                            }
                        }
                    }
                    // End if


                    // Add the new record
                    _lngCustomerID = _lTempCustomerID;
                }
                else
                {
                    // There is a major problem
                    throw new AssertionFailedException("System error:  Save of new customer record did not occur as expected; no ID was retrieved.");
                }
                //  End if

                stmt = null;
                sql = null;

                // Add and update the Tracking values
                if(Core.GetRegValueEZBool((Core.REG_SUBKEY_ENUM)Core.REG_SUBKEY_ENUM.REG_SUBKEY_CONTROL, "EnableCustomProperties") && _bCreateTGPropertiesCalled)
                {
                    //  Replacement for UPDATE statement
                    if(!(TGProperties == null))
                    {
                        TGProperties.Parent = this;
                        TGProperties.Save();
                    }
                    else
                    {
                        // When the entries were built and later cleared, the customer's tracking
                        // config link is set to Basic.IDNull instead of saving values.
                        objTG = new CoTG();
                        objTG.UpdateTrackingConfigLink(Basic.IDNull, _lTempCustomerID, 5);
                        objTG = null;
                    }
                }
                // Save the Customer comments
                if(!(_oSalesMessage == null))
                {
                    _oSalesMessage.Save(_lTempCustomerID);
                }
                if(!(_oServiceMessage == null))
                {
                    _oServiceMessage.Save(_lTempCustomerID);
                }
                //  Charge Accounts have their own objects and have to be saved as such.
                if(!(_objChargeAccounts == null))
                {
                    for(int iCA = 0; iCA < _objChargeAccounts.CountDeleted; iCA++)
                    {
                        _objChargeAccounts.ItemDeleted(iCA).Delete();
                    }
                }
                // Aliases are saved whenever the list exists, so an empty list is persisted as it
                // is.
                if(!(_Aliases == null))
                {
                    SaveAliases();
                }
                // End if
                _lngCustomerID = _lTempCustomerID;
                // Committing here, after every dependent write, makes the whole save one unit of
                // work when this call opened the transaction.
                Connection.CommitTrans("CoARCustomer.Save", ref bBeginTrans);
            }
            finally
            {
                // Any exception before the commit leaves bBeginTrans set, and the transaction
                // begun here is then rolled back.
                if(bBeginTrans)
                {
                    Connection.RollbackTrans("CoARCustomer.Save", bBeginTrans);
                }
            }
        }

        /// <summary> Save custom prices.  If lCustomerID is set to Basic.IDNull or not 
        /// passed, then the internal customerid property is used and is created if 
        /// it doesn't exist. </summary>
        public void SavePrices(int lCustomerID)
        {
            bool bBeginTrans = false;
            string strMsg = string.Empty;
            try
            {

                // Start a transaction if none is in progress
                Connection.BeginTrans("CoARCustomer.SavePrices", ref bBeginTrans);

                // If not passed, see if we have a CustomerID
                if(lCustomerID == Basic.IDNull)
                {
                    lCustomerID = this._lngCustomerID;
                }

                // The prices are loaded if they were never read, so saving without first reading
                // CustomPricing writes back what the database already holds.
                if(_objCustomPrices == null)
                {
                    LoadCustomPricing();
                }

                // If no CustPrice level exists, create a new price level for this customer
                if(_objCustomPrices.Count > 0 & _lCustomPriceLevelID == Basic.IDNull)
                {
                    CoARPriceLevel objPriceLev = new CoARPriceLevel();
                    objPriceLev.PriceLevel = "CP";
                    objPriceLev.Description = "Custom Customer Price Level";
                    objPriceLev.CustomerID = lCustomerID;
                    objPriceLev.Save();
                    _lCustomPriceLevelID = objPriceLev.ID;
                }

                // Every existing price under the custom level is deleted first, and the remaining
                // prices are written again, so the saved set matches the collection exactly.
                strMsg = "DELETE FROM ICItemPrices WHERE PriceLevelID = " + _lCustomPriceLevelID.ToString();
                Connection.Execute(strMsg);

                // If the customer has a custom price level and there are not custom prices
                // attached to this customer we remove the link to this price level in ARCustomers
                if(!_blnEnableCustomPricing & _objCustomPrices.Count == 0 & _lCustomPriceLevelID != Basic.IDNull)
                {
                    strMsg = "UPDATE ARCustomers SET CustomPriceLevelID = NULL WHERE CustomerID = " + lCustomerID.ToString() + " " + "DELETE FROM ARPriceLevels WHERE PriceLevelID = " + _lCustomPriceLevelID.ToString();
                    Connection.Execute(strMsg);
                }
                else
                {
                    // Loop through the prices inserting them into the table
                    for(int i = 0; i < _objCustomPrices.Count; i++)
                    {
                        // Each price is saved under the custom level ID.
                        _objCustomPrices[i].Save(_lCustomPriceLevelID);
                    }
                }

                // Commit the transaction if we began one
                Connection.CommitTrans("CoARCustomer.SavePrices", ref bBeginTrans);
            }
            finally
            {
                if(bBeginTrans)
                {
                    Connection.RollbackTrans("CoARCustomer.SavePrices", bBeginTrans);
                }
            }
        }

        public void SavePrices()
        {
            SavePrices(Basic.IDNull);
        }

        /// <summary> Customer merge.  </summary>
        public bool Merge(int lMergeID, int lMergeIntoID, bool bVerifyMode, ref Results oResultSet, ref int nErrSeverity)
        {
            bool bSuccess = false;
            bool bBeginTrans = false;
            Command cc = null;


            try
            {
                // Start a transaction if none is in progress
                bSuccess = false;
                // The stored procedure performs the whole merge. This method only wraps it in a
                // transaction and reads back its result rows and severity.
                Connection.BeginTrans("CoARCustomer.Merge", ref bBeginTrans);

                cc = new Command();
                cc.SetProcedure("AR_Customers_Merge");
                cc.AddID("@vi_MergeID", lMergeID);
                cc.AddID("@vi_MergeIntoID", lMergeIntoID);
                cc.AddBool("@vb_VerifyMode", bVerifyMode);
                cc.AddString("@vs_User", Common.AppUserName, 10);
                // The severity is passed in and read back as an output parameter. The value read
                // back replaces the caller's value through the ref argument.
                cc.AddInt("@ri_Msg_Severity", nErrSeverity, Command.ParameterDirection.Output);

                Connection.ExecuteCommandWithRs(cc, out oResultSet);
                nErrSeverity = cc.NZParameterInt("@ri_Msg_Severity");
                // In verify mode any returned message row means failure. For example, one row and
                // severity 0 gives false.
                if(bVerifyMode)
                {
                    bSuccess = !oResultSet.HasMoreRecords();
                }
                else
                {
                    // In a real merge, message rows fail the merge only when the severity is 1.
                    // For example, rows with severity 2 still count as success, and no rows count
                    // as success whatever the severity.
                    bSuccess = !oResultSet.HasMoreRecords() || nErrSeverity != 1;
                }

                cc = null;

                // Commit the transaction if we began one
                Connection.CommitTrans("CoARCustomer.Merge", ref bBeginTrans);
            }
            finally
            {
                if(bBeginTrans)
                {
                    Connection.RollbackTrans("CoARCustomer.Merge", bBeginTrans);
                }
            }


            return bSuccess;
        }

        #endregion



        #region Public Shared Methods

        /// <summary> LoadCustomPricing </summary>
        private void LoadCustomPricing()
        {
            string SQL = string.Empty;
            string itemConstraint = string.Empty;
            int nCustomerID = Basic.IDNull;
            //  Set the item constraint.  This allows us to only display custom pricing for a specific item instead of all custom pricing
            if(_lCustomPricingItemIDConstraint > 0)
            {
                itemConstraint = " AND i.ItemID = " + _lCustomPricingItemIDConstraint.ToString() + " ";
            }
            //  Custom pricing can be inherited from the parent.  This will change the customer we pull prices for
            if(_blnInheritParentCustomPrices && _lngLocationID != Basic.IDNull)
            {
                nCustomerID = _lngLocationID;
            }
            else
            {
                nCustomerID = _lngCustomerID;
            }
            _objCustomPrices = new CoARCustomerPrices();

            // Rows come ordered by item and then by descending quantity, so each item's highest
            // quantity break comes first.
            SQL =
                "SELECT ip.*, i.Item, ItemDesc = i.Description, ItemCategory = c.Description, p.PriceLevel, p.Description, p.HierarchyLevel, p.DefPrice, p.MasterBasePriceLevelID, p.BasePriceLevelID "
                +
                " FROM ICItemPrices ip  " +
                "   INNER JOIN ARPriceLevels p ON ip.PriceLevelID = p.PriceLevelID  " +
                "   INNER JOIN ICItems i ON i.ItemID = ip.ItemID " + itemConstraint +
                "  INNER JOIN ICCategories c ON c.CategoryID = i.CategoryID  " + "WHERE p.CustomerID = " + nCustomerID.ToString() +
                " ORDER BY ip.ItemID, ip.Quantity DESC";
            _objCustomPrices.Load(SQL);

        }

        /// <summary> Return a string representing the location of the customer. </summary>
        public string LocationOfNumber()
        {
            string q = string.Empty;
            Results rs = null;
            SQLString strSQL = new SQLString();

            // Returns a string representing the location of the customer -
            strSQL.Append("SELECT CustomerNumber FROM ARCustomers WHERE CustomerID = [@CustomerID]");
            // Looks up the parent location's number. When no row matches, the result is an empty
            // string.
            strSQL.addZNInt("@CustomerID", this.LocationID);
            if(Connection.ExecuteSQLStringWithRs(strSQL, out rs))
            {
                q = rs.FieldValueString("CustomerNumber");
            }
            else
            {
                q = "";
            }

            Connection.CloseResults(rs);
            strSQL = null;

            return q;
        }

        /// <summary> Load the contacts. </summary>
        private void LoadContacts()
        {
            // Create the collection
            _objCustomerContacts = new CoARCustomerContacts();

            // Load the contacts for this customer
            if(_lngCustomerID != Basic.IDNull)
            {
                // Each contact row carries the customer columns, the contact columns and the
                // contact-type columns, renamed where names clash. The web login falls back from
                // the e-mail address to WebLogin, and a password flag is computed from whether
                // WebPass is empty. Rows are sorted by preferred name, then by contact type.
                string Q = "\r\nSELECT  \r\n    cust.*, \r\n    CustomerCity = cust.City, \r\n    CustomerState = cust.State, \r\n    CustomerProspect = cust.Prospect," 
+ 
"                         \r\n    c.*,\r\n    ContactActive = c.Active,\r\n    CASE WHEN COALESCE(c.WebPass, '') <> '' THEN 1 ELSE 0 END AS ContactHasPassword,\r\n    CASE WHEN COALESCE(c.Email, '') <> '' THEN c.Email ELSE c.WebLogin END AS ContactWebLogin,\r\n    ContactPrefFullName = c.PrefFullName, \r\n    ContactPhone1 = c.Phone1, \r\n    ContactCity = c.City, \r\n    ContactState = c.State, \r\n    ct.*, \r\n    ContactDesc = ct.Description, \r\n    cc.WebFeatures \r\nFROM ARCustomerContact cc \r\n    INNER JOIN ARCustomers cust ON cust.CustomerID = cc.CustomerID \r\n    INNER JOIN CMContacts c ON cc.ContactID = c.ContactID \r\n    LEFT JOIN CMContactTypes ct ON cc.ContactTypeID = ct.ContactTypeID " 
+ 
"\r\nWHERE cc.CustomerID = " + _lngCustomerID.ToString() + " \r\nORDER BY c.PrefFullName,ct.ContactType";

                _objCustomerContacts.Load(Q);
            }
        }

        /// <summary> LoadChargeAccounts </summary>
        private void LoadChargeAccounts()
        {
            // Create the collection
            _objChargeAccounts = new CoARChargeAccounts();

            // Load the contacts for this customer
            if(_lngCustomerID != Basic.IDNull)
            {
                // A customer not yet saved keeps an empty collection.
                _objChargeAccounts.Load(_lngCustomerID);
            }
        }

        /// <summary> Load the customer's multiple locations </summary>
        private void LoadLocations()
        {
            // A count runs first, and the full location rows are fetched only when other customers
            // point at this one as their parent. The customer's own row is excluded even though it
            // is usually its own location.
            int iDup = 0;
            int nCounter = 0;
            string SQL = string.Empty;
            CoLocation objLoc = null;
            Results rs = null;

            try
            {

                // Flush the collection
                _Locations.Clear();

                // Return a set of customer properties
                SQL =
                    "SELECT COUNT(*) AS 'TheCount' " + "FROM ARCustomers " + "WHERE CustomerID <> " + _lngCustomerID.ToString() +
                    " AND LocationID = " + _lngCustomerID.ToString();
                if(Connection.GetResults(SQL, out rs))
                {
                    // When the count query returns no row, iDup stays 0 and the method ends with
                    // an empty list.
                    iDup = rs.FieldValueInt("TheCount");
                }

                Connection.CloseResults(rs);

                // Loop through and pass the properties out
                if(iDup > 0)
                {
                    // Only the fields that CoLocation exposes are copied from each row.
                    SQL =
                        "SELECT * " + "FROM ARCustomers " + "WHERE CustomerID <> " + _lngCustomerID.ToString() + " AND LocationID = " +
                        _lngCustomerID.ToString();
                    if(Connection.GetResults(SQL, out rs))
                    {
                        nCounter = 0;
                        while(rs.HasMoreRecords())
                        {
                            nCounter++;
                            // Store the properties of this object
                            objLoc = new CoLocation();
                            objLoc.ID = rs.FieldValueInt("CustomerID");
                            objLoc.Name = rs.FieldValueString("CustomerName");
                            objLoc.Number = rs.FieldValueString("CustomerNumber");
                            objLoc.Attention = rs.FieldValueString("Attn");
                            objLoc.Street = rs.FieldValueString("Address");
                            objLoc.City = rs.FieldValueString("City");
                            objLoc.State = rs.FieldValueString("State");
                            objLoc.Zip = rs.FieldValueString("Zip");
                            objLoc.County = rs.FieldValueString("County");
                            objLoc.Country = rs.FieldValueString("Country");
                            objLoc.Phone = rs.FieldValueString("Phone1");
                            objLoc.EnableCustomPricing = rs.FieldValueBool("EnableCustomPricing");
                            objLoc.InheritParentCustomPrices = rs.FieldValueBool("InheritParentCustomPrices");

                            _Locations.Add(objLoc);
                            rs.MoveNext();
                        }
                    }

                    Connection.CloseResults(rs);

                    // The loaded flag turns true only when child locations exist, so a customer
                    // without children keeps reporting that locations are not loaded.
                    _bLocationsAreLoaded = true;
                }

            }
            catch(Exception e)
            {
                // Any failure marks the locations as not loaded before the exception is raised
                // again.
                _bLocationsAreLoaded = false;
                throw DG.Exceptions.Utils.ReissuedException(e);
            }
        }

        /// <summary> Get the location. </summary>
        public CoLocation GetLocation(int ID, bool byID)
        {
            CoLocation loc = null;

            // A search by ID scans every entry and keeps the last match, returning null when
            // nothing matches. A search by position indexes the list directly, so an index outside
            // the range throws.
            if(byID)
            {
                for(int i = 0; i < _Locations.Count; i++)
                {
                    if(((CoLocation)_Locations[i]).ID == ID)
                    {
                        loc = (CoLocation)_Locations[i];
                    }
                }
            }
            else
            {
                loc = (CoLocation)_Locations[ID];
            }

            return loc;
        }

        /// <summary> Add a new location to the LocationID </summary>
        public void AddLocation(int theID)
        {
            string strSQL = string.Empty;

            // Should get the LocationID from the form originally called
            strSQL = "UPDATE ARCustomers SET LocationID = " + this._lngCustomerID.ToString()
                    + " WHERE CustomerID = " + theID.ToString();
            // The target customer's parent is set to this customer. The in-memory location list is
            // not refreshed until RefreshLocations runs.
            Connection.Execute(strSQL);
        }

        /// <summary> Remove determined customer from the customer's group. </summary>
        public void RemoveLocation(int theID)
        {
            string strSQL = string.Empty;

            // Making the customer its own location matches how Load and Save treat a customer
            // without a parent.
            strSQL = "UPDATE ARCustomers SET LocationID = " + theID.ToString() + " WHERE CustomerID = " + theID.ToString();
            Connection.Execute(strSQL);
        }

        /// <summary> Refresh the list of locations for this CoARCustomer </summary>
        public void RefreshLocations()
        {
            // Reloads the location list from the database.
            LoadLocations();
        }

        /// <summary> Returna a string representing the location of the customer. </summary>
        public string LocationOf()
        {
            string q = string.Empty;
            Results rs = null;
            SQLString strSQL = new SQLString();

            // Returns a string representing the location of the customer -
            strSQL.Append("SELECT CustomerName FROM ARCustomers WHERE CustomerID = [@CustomerID]");
            // Same lookup as LocationOfNumber, but it returns the parent's name instead.
            strSQL.addZNInt("@CustomerID", this.LocationID);
            if(Connection.ExecuteSQLStringWithRs(strSQL, out rs))
            {
                q = rs.FieldValueString("CustomerName");
            }
            else
            {
                q = "";
            }

            Connection.CloseResults(rs);
            strSQL = null;

            return q;
        }

        public CoLocation LocationOfObject()
        {
            CoLocation retobj = null;
            Results rs = null;
            CoLocation objLoc = null;
            SQLString strSQL = new SQLString();
            // Returns a string representing the location of the customer -
            strSQL.Append(
                "SELECT CustomerID, CustomerNumber, CustomerName, Attn, Address, City, State, Zip, County, Country, Phone1, EnableCustomPricing, InheritParentCustomPrices FROM ARCustomers WHERE CustomerID = [@CustomerID]");
            // Builds a CoLocation from the parent's row, or returns null when no row matches.
            strSQL.addZNInt("@CustomerID", this.LocationID);
            if(Connection.ExecuteSQLStringWithRs(strSQL, out rs))
            {
                objLoc = new CoLocation();
                objLoc.ID = rs.FieldValueInt("CustomerID");
                objLoc.Name = rs.FieldValueString("CustomerName");
                objLoc.Number = rs.FieldValueString("CustomerNumber");
                objLoc.Attention = rs.FieldValueString("Attn");
                objLoc.Street = rs.FieldValueString("Address");
                objLoc.City = rs.FieldValueString("City");
                objLoc.State = rs.FieldValueString("State");
                objLoc.Zip = rs.FieldValueString("Zip");
                objLoc.County = rs.FieldValueString("County");
                objLoc.Country = rs.FieldValueString("Country");
                objLoc.Phone = rs.FieldValueString("Phone1");
                objLoc.EnableCustomPricing = rs.FieldValueBool("EnableCustomPricing");
                objLoc.InheritParentCustomPrices = rs.FieldValueBool("InheritParentCustomPrices");

                retobj = objLoc;
                objLoc = null;
            }
            else
            {
                retobj = null;
            }
            Connection.CloseResults(rs);
            strSQL = null;

            return retobj;
        }


        /// <summary> Get the new location number. </summary>
        public string GetNewLocationNumber(int lngID)
        {
            Results rs = null;                 // for result set

            SQLString strSQL = new SQLString();
            string q = string.Empty;               // For new number
            int count = 0;               // For counting locations
            string begin = string.Empty;

            // Returns a string representing the location of the customer -
            strSQL.Append("SELECT CustomerNumber FROM ARCustomers WHERE CustomerID = [@CustomerID]");
            // The parent location's number is the prefix of the new number.
            strSQL.addZNInt("@CustomerID", this.LocationID);
            if(Connection.ExecuteSQLStringWithRs(strSQL, out rs))
            {
                q = rs.FieldValueString("CustomerNumber");
            }
            else
            {
                q = "";
            }

            Connection.CloseResults(rs);

            // Count the number of locations
            strSQL.Reset();
            strSQL.Append("SELECT COUNT(*) AS CustCount FROM ARCustomers WHERE LocationID = [@LocationID]");
            // The count includes the parent itself when it is its own location, so the first
            // suffix tried for a parent with no children is 1.
            strSQL.addZNInt("@LocationID", this.LocationID);
            if(Connection.ExecuteSQLStringWithRs(strSQL, out rs))
            {
                count = rs.FieldValueInt("CustCount");
            }
            else
            {
                count = 0;
            }

            Connection.CloseResults(rs);

            //  Compose the number based on what we found

            begin = q;
            // Counts up to 99 are zero-padded to three digits. For example, prefix 1001 with a
            // count of 3 gives 1001-003, 12 gives 1001-012 and 150 gives 1001-150.
            q = begin + "-" + (count > 99 ? "" : count > 9 ? "0" : "00");
            q += count.ToString();
            // While the candidate already exists, the count goes up and the number is rebuilt. For
            // example, if 1001-003 is taken, 1001-004 is tried next.
            while(Connection.GetSingleDBValueDouble("COUNT(*)", "ARCustomers", "CustomerNumber = " + Basic.SQLQuotedString(q)) > 0)
            {
                count++;
                q = begin + "-" + (count > 99 ? "" : count > 9 ? "0" : "00");
                q += count.ToString();
            }

            return q;
        }



        /// <summary> This function checks to see if the founder customer can be deactivated.  It return False if
        ///  there is are any locations attached. </summary>
        public bool ValidateInActivation(ref string strMsg, ref int iMsgSeverity, ref int lCustomerID)
        {
            bool ValidateInActivation = false;

            // Check to see if the customer has a location.  If not, he is in good standing
            Command objComm = new Command();

            // Basic.IDNull means this customer, and the ref parameter then returns the ID that was
            // actually checked.
            if(lCustomerID == Basic.IDNull)
                lCustomerID = _lngCustomerID;

            objComm.SetProcedure("AR_Customer_ValidateInActivation");
            objComm.AddID("@vi_CustomerID", lCustomerID);
            objComm.AddString("@rs_Msg", "", 2000, Command.ParameterDirection.Output);
            objComm.AddInt("@ri_Msg_Severity", 0, Command.ParameterDirection.Output);
            Connection.ExecuteCommand(objComm);
            iMsgSeverity = objComm.ParameterInt("@ri_Msg_Severity");
            strMsg = objComm.ParameterString("@rs_Msg");
            // Deactivation is blocked only when the procedure returns a message together with
            // severity 1. A message with any other severity is passed back to the caller but still
            // counts as valid.
            if(strMsg.Length > 0 & iMsgSeverity == 1)
            {
                ValidateInActivation = false;
            }
            else
            {
                ValidateInActivation = true;
            }
            objComm = null;

            return ValidateInActivation;
        }

        public bool ValidateInActivation(ref string strMsg, ref int iMsgSeverity)
        {
            // Checks this object's own customer.
            int i = 0; // Parameter not required
            return ValidateInActivation(ref strMsg, ref iMsgSeverity, ref i);
        }

        /// <summary> Clear/initialize data members </summary>
        public void InitNew()
        {
            // Clears the ID so the next Save inserts a new record. Default price level, ship
            // method and terms come from the sales registry settings.
            this._lngCustomerID = Basic.IDNull;
            this._lngPriceLevelID = Core.GetRegValueEZInt(Core.REG_SUBKEY_ENUM.REG_SUBKEY_SALES, "ARPriceLevelID");
            this._lngShipMethodID = Core.GetRegValueEZInt(Core.REG_SUBKEY_ENUM.REG_SUBKEY_SALES, "ARShipMethodID");
            this._lngTermID = Core.GetRegValueEZInt(Core.REG_SUBKEY_ENUM.REG_SUBKEY_SALES, "ARTermID");

            this._lngAdjustmentID = Basic.IDNull;
            _lDefaultConfigID = Basic.IDNull;
            // A new customer starts active, taxable and allowed automatic hold updates, and it is
            // not a prospect.
            _blnAllowAutoOnHoldUpdates = true;
            _blnTaxable = true;
            _blnActive = true;

            _blnProspect = false;
            // The header ID 1 makes get_HasDBFiles report no files for the new customer until a
            // collection is built.
            _lDBFileHeaderID = 1;
            _blnDoFinCharges = false;
        }

        #endregion

        #region CLASS EVENTS/OVERRIDES

        /// <summary> Dispose explicit dereferencing </summary>
        public void Dispose()
        {
            // Each cached collection that supports clearing is cleared before its reference is
            // dropped. The database files object is disposed.
            if(_oTGProperties != null)
            {
                _oTGProperties.Clear();
                _oTGProperties = null;
            }
            if(_objChargeAccounts != null)
            {
                _objChargeAccounts.Clear();
                _objChargeAccounts = null;
            }
            _oSalesMessage = null;
            _oServiceMessage = null;
            if(_oDBFiles != null)
            {
                _oDBFiles.Dispose();
                _oDBFiles = null;
            }
            if(_objEquipmentContact != null)
            {
                _objEquipmentContact = null;
            }
            if(_objDecisionContact != null)
            {
                _objDecisionContact = null;
            }
            if(_objMeterContact != null)
            {
                _objMeterContact = null;
            }
        }
        ~CoARCustomer()
        {
            // The finalizer calls Dispose, so the cleanup above also runs when the object is
            // collected without an explicit Dispose.
            Dispose();
        }
        #endregion //CLASS EVENTS/OVERRIDES

        /// <summary> Verifies passed string and returns the CustomerID that goes with it, 
        /// if true, </summary>
        public static int GetIdForNumber(string sNumber)
        {
            bool bActive = false;
            // Passes a throwaway active flag, so the caller gets only the ID.
            return GetIdForNumber(sNumber, ref bActive);
        }
        /// <summary> Verifies passed string and returns the CustomerID that goes with it, 
        /// if true, </summary>
        /// <returns> bActive set to true if the customer is active. </returns>
        public static int GetIdForNumber(string sNumber, ref bool bActive)
        {

            Results rs = null;

            try
            {
                SQLString strSQL = new SQLString();
                strSQL.Append(" SELECT CustomerID, Active " + " FROM ARCustomers WHERE CustomerNumber = [@Number]");
                strSQL.addString("@Number", sNumber);
                // When the number matches, the active flag is filled as well. When it does not,
                // Basic.IDNull is returned and bActive keeps its incoming value.
                if(Connection.ExecuteSQLStringWithRs(strSQL, out rs))
                {
                    bActive = rs.FieldValueBool("Active");
                    return rs.FieldValueID("CustomerID");
                }
                else
                {
                    return Basic.IDNull;
                }

            }
            finally
            {
                // The result set is closed on every path, including the early returns inside the
                // try block.
                Connection.CloseResults(rs);
            }

        }

        /// <summary> Provide a scalar string that can be used as a query to get the 
        /// data used by the Web Closest Providers form. </summary>

        public static string GetQuery(bool bNoResults)
        {
            System.Text.StringBuilder sbSQL = new System.Text.StringBuilder();

            // Every lookup uses a LEFT JOIN, so missing codes show as null, except the branch,
            // which is an INNER JOIN, so customers without a matching branch are left out.
            sbSQL.Append(@"
SELECT CustomerNumber = c.CustomerNumber, CustomerName = c.CustomerName, BillToCustomer = cBillTo.CustomerNumber, ParentLocationCustomer = cLoc.CustomerNumber, c.Attn, c.Address, c.City, c.County, c.State, c.Zip, c.Country, c.BillToAttn, c.BillToAddress, c.BillToCity, c.BillToCounty, c.BillToState, c.BillToZip, c.BillToCountry, c.Phone1, c.Phone2, 
c.Fax, c.Email, Website = c.WebSite, Term, ShipMethod, c.EIN, SalesRep = a.AgentNumber, 
CreditLimit = c.CreditLimit, PriceLevel, AssessFinanceCharges = c.DoFinCharges, c.Taxable, TaxCode, tec.TaxExemptCode, TaxNumber = c.TaxNumber, CustomerType, BlanketPO = c.BlanketPO, Technician = tech.AgentNumber, Territory = terr.Territory, Branch = b.BranchNumber, c.Active, ARRep = cnt.AgentNumber, TimeZone = tz.StandardName, cm.ChargeMethod, c.EnableCustomPricing, c.InheritParentCustomPrices, trc.TrackingConfigName 
FROM ARCustomers c
     LEFT JOIN ARCustomers cBillTo ON c.BillToID = cBillTo.CustomerID
     LEFT JOIN ARCustomers cLoc ON c.LocationID = cLoc.CustomerID
     LEFT JOIN SHTerms t ON c.TermID=t.TermID
     LEFT JOIN SHShipMethods s ON c.ShipMethodID = s.ShipMethodID
     LEFT JOIN SHAgents a ON c.SalesRepID = a.AgentID
     LEFT JOIN ARPriceLevels pl ON c.PriceLevelID = pl.PriceLevelID
     LEFT JOIN SHTaxCodes tc ON c.TaxCodeID = tc.TaxCodeID
     LEFT JOIN SHTaxExemptCodes tec ON c.TaxExemptCodeID = tec.TaxExemptCodeID
     LEFT JOIN ARCustomerTypes ct ON c.CustomerTypeID = ct.CustomerTypeID
     LEFT JOIN SHAgents tech ON c.TechnicianID = tech.AgentID
     LEFT JOIN SCTerritories terr ON c.TerritoryID = terr.TerritoryID
	 LEFT JOIN SHAgents cnt ON cnt.AgentID = c.ARRepID
     LEFT JOIN ShTimeZoneCodes tz ON tz.TimeZoneCodeID = c.TimeZoneCodeID
     LEFT JOIN ARChargeMethods cm ON cm.ChargeMethodID = c.ChargeMethodID
     LEFT JOIN ShTrackingConfigs trc ON trc.ShtrackingConfigID = c.ShTrackingConfigID
     INNER JOIN GLBranches b ON b.BranchID = c.BranchID");

            // The text is appended to the ON condition of the last join, so only a customer whose
            // ID is -1 could survive. The query then keeps its column layout while returning, in
            // practice, no customers.
            if(bNoResults)
            {
                sbSQL.Append(" AND c.CustomerID = -1 ");
            }

            sbSQL.Append(" ORDER BY c.CustomerNumber");

            return sbSQL.ToString();
        }

        public string GetPriceLevelName(int priceLevelID)
        {
            // Delegates to the customer store set in the constructor.
            return _customerStore.GetPriceLevelName(priceLevelID);
        }
    }
}
