/*
 * Holds one vendor row of the APVendors table as an editable object. InitNew or InitData fills its
 * fields, either for a new vendor or from a result row; callers change properties, and Save writes
 * the row back inside a transaction. Save inserts when VendorID is 0 and updates otherwise, then
 * saves every order-to in the collection under that vendor. If custom properties are enabled, Save
 * also saves the tracking properties. The order-to collection, export module, DB file list and
 * tracking properties are each built on first use and cached in fields. Merge runs a stored
 * procedure in its own transaction, and two static helpers look up an ID by number or build a
 * report query.
 */
using DG.DB;
using DG.DB.Utils;
using static DG.Utils.Consts;
using DG.Exceptions;
using DG.Utils;

using System;
using System.Data;
using System.Text;


namespace DG.EA.BL
{	
    using DG.Environment;
    /// <summary>
    /// Business object for Purchase Order Vendors (AP Vendors)
    /// </summary>
	[System.Runtime.InteropServices.ProgId("CoAPVendor_NET.CoAPVendor")]
	public class CoAPVendor : ITGParent, CoObject, IMergeable
    {
        #region "Private Members"
        /// <summary>
        /// A value of 0 marks a vendor that has not been saved yet. Save branches on it for the
        /// rights check and for insert versus update, and LoadOrderTos branches on it to return an
        /// empty list.
        /// </summary>
        private int _lngVendorID;
		private string _strVendorNumber = string.Empty;
		private string _strVendorName = string.Empty;
		private string _strAddress = string.Empty;
		private string _strCity = string.Empty;
		private string _strState = string.Empty;
		private string _strZip = string.Empty;
		private string _strCountry = string.Empty;
		private string _strContact = string.Empty;
		private string _strPhone = string.Empty;
		private string _strFax = string.Empty;
		private string _strEmail = string.Empty;
		private string _strWebSite = string.Empty;
		private string _strPurchaseContact = string.Empty;
		private string _strPurchasePhone = string.Empty;
        private string _strPurchaseFax = string.Empty;
		private int _lngTermID;
		private int _lngShipMethodID;
		private string _strEIN = string.Empty;
		private string _strVendorAccountNumber = string.Empty;
        private currency _curCreditLimit = 0;
		private bool _blnDo1099;
		private bool _blnHold;
		private int _lOnHoldCodeID;
        /// <summary>
        /// Built on first read of ExportModule, so Load can set its ID and Save can read it without
        /// a null check.
        /// </summary>
        private CoSHExportModule _oExportModule;

		private string _strRemarks = string.Empty;
        private bool _blnActive;

        private bool _blnPayUsingEFT;
        private bool _blnEFTPendingPrenote;
		/// <summary>
		/// Load replaces this with DateTime.Now for a new vendor, or when the stored date is null.
		/// </summary>
		private DateTime _dtEFTActivePrenoteDate = DG.DB.Utils.Basic.DateNull;
        private int _lEFTAccountTypeID;
		private string _strEFTAccountNumber = string.Empty;
		private string _strEFTRoutingNumber = string.Empty;
		private string _strEFTName = string.Empty;
        private string _strEFTPhone = string.Empty;
        private string _strEFTEmail = string.Empty;
        private string _strEFTBcc = string.Empty;		
		private int _lNoteID;
        private int _lNoteFlag;
        private int _lDefaultAccountID;
		private int _lDefaultDeptID;
		private int _lDefaultBranchID;
        private int _lDefaultDivisionID;
        private int _lDefaultDistributionCodeID;
        private int _intTaxCodeID;
        private int _intTaxExemptCodeID;
        private bool _blnTaxable;
        /// <summary>
        /// With the list not yet built, get_HasDBFiles(false) treats header ID 1 as meaning no
        /// files. A new object starts at 1, and InitData resets it to 1 before Load reads the
        /// stored value.
        /// </summary>
        private int _lDBFileHeaderID = 1;        
				
		private DateTime _dtCreateDate = DG.DB.Utils.Basic.DateNull;
		private string _sCreator = string.Empty;
		private DateTime _dtLastUpdate = DG.DB.Utils.Basic.DateNull;
        private string _sUpdator = string.Empty;

        //Custom Tracking fields
        private CoShTGEntryTypes _oTGProperties = null;
        /// <summary>
        /// Set only when a build of the tracking properties returns an object. While it is true,
        /// the TGProperties getter no longer builds, and Save goes on to save or clear the tracking
        /// data.
        /// </summary>
        private bool _bCreateTGPropertiesCalled = false;
        /// <summary>
        /// Records the config ID of the first successful TGProperties build; the TrackingConfigID
        /// setter compares new values against it.
        /// </summary>
        private int _lDefaultConfigID;
        /// <summary>
        /// Read by the TrackingConfigID getter and written only by Load from the ShTrackingConfigID
        /// column.
        /// </summary>
        private int _lShTrackingConfigID;

        /// <summary>
        /// Null means not loaded. The OrderTos getter loads it on demand, and Load sets it back to
        /// null so the list is read again for whatever ID was just loaded.
        /// </summary>
        private CoAPVendorOrderTos _objVendorOrderTos;

		private const string ME_NAME = "CoAPVendor";

		//Dependent Classes
        private bool _bHasDBFiles;
        /// <summary>
        /// Built by DBFiles, which also sets _bHasDBFiles; neither is reset afterwards except by
        /// the finalizer.
        /// </summary>
        private CoSHDBFiles _oDBFiles;
        #endregion
        #region "Public Properties"
        #region "ITGParent"
        /// <summary>
        /// Passed as the value group to CreateEntryType by the TGProperties getter, and by the
        /// TrackingConfigID setter when the default config is chosen.
        /// </summary>
        public int TrackingValueGroupID { get; set; }
        #endregion
        #region "Database Files"
        /// <summary>
        /// Answers in three ways. With bEnableInit and no list, it builds the list through DBFiles
        /// and reports the flag that DBFiles just set. With a list already built, it reports true.
        /// Otherwise it judges from the header ID alone. Example: header ID 57 with bEnableInit
        /// false gives true without building the list, while header ID 1 gives false.
        /// </summary>
        public bool get_HasDBFiles(bool bEnableInit)
        {
                bool blnRetVal = false;
                if (!_bHasDBFiles & bEnableInit)
                {
                    DBFiles(bEnableInit);
                    blnRetVal = _bHasDBFiles;
                }
                else if (_bHasDBFiles)
                {
                    blnRetVal = _bHasDBFiles;
                }
                else if (bEnableInit == false) //in this last case we do not have the list in memory, and we do not want to initialize, so check the header id
                {
                    blnRetVal = (_lDBFileHeaderID == 1)  ? false : true;
                }
                return blnRetVal;
        }
        /// <summary>
        /// The parameterless overload allows the file list to be built.
        /// </summary>
        public bool get_HasDBFiles()
        {
            return get_HasDBFiles(true);
        }
        #endregion
        #region "Generic Data"
        /// <summary>
        /// The audit values are read-only here. Load fills them from the row, and Save writes the
        /// updator, creator and timestamps from the current user name and database time instead of
        /// from these fields.
        /// </summary>
        public DateTime CreateDate
		{
			get
			{
				return _dtCreateDate;
			}
		}
		public string Creator
		{
			get
			{
				return _sCreator;
			}
		}
		public DateTime LastUpdate
		{
			get
			{
				return _dtLastUpdate;
			}		
		}
		public string Updator
		{
			get
			{
				return _sUpdator;				
			}		
		}
        /// <summary>
        /// These contact and order settings have no backing fields; Load and Save map them to
        /// columns of the same names.
        /// </summary>
        public int ContactID { get; set; }
        public int PurchaseContactID { get; set; }
        public int ReturnContactID { get; set; }
        public string PurchaseEmail { get; set; } = "";
        public int OrderMethodID { get; set; }

        /// <summary>
        /// Builds the tracking properties lazily for this vendor's ID and the stored
        /// TrackingConfigID, caches them, and records their config as the default. If
        /// CreateEntryType returns null, the flag stays false, so the next read tries again.
        /// </summary>
        public CoShTGEntryTypes TGProperties
        {
            get
            {
                CoTG oTG = null;
                if (_oTGProperties == null & !_bCreateTGPropertiesCalled)
                {
                    oTG = new CoTG();
                    _oTGProperties = oTG.CreateEntryType(3, DialogOpenMode.Modal, (int)DG.Environment.CoAPConnection.COA_TG_APP_USAGES_ENUM.PURCHASING__PO_Vendors, TrackingValueGroupID, TrackingConfigID, (int)DG.Environment.CoAPConnection.TaskReferenceEnum.PURCHASE_ORDERS__Vendors, _lngVendorID);
                    if (_oTGProperties != null)
                    {
                        _oTGProperties.Parent = this;
                        _bCreateTGPropertiesCalled = true;
                        // The config reported by the built properties becomes the default that the
                        // TrackingConfigID setter compares against.
                        _lDefaultConfigID = _oTGProperties.TrackingConfigID;
                    }
                    oTG = null;
                }

                return _oTGProperties;
            }
        }
        /// <summary>
        /// The setter rebuilds the tracking properties instead of storing the ID. IDNull drops
        /// them. The default config keeps the cached properties unless they were built for another
        /// config, and otherwise rebuilds with TrackingValueGroupID. Any other config rebuilds with
        /// IDNull as the value group. Example: with default 5 and properties at 7, setting 5
        /// rebuilds with the value group, while setting 9 rebuilds with IDNull.
        /// </summary>
        public int TrackingConfigID
        {
            get
            {
                return _lShTrackingConfigID;
            }
            set
            {
                CoTG oTG = null;
                if (value == DG.DB.Utils.Basic.IDNull)
                {
                    // The flag is not cleared here. If properties had been built before, Save
                    // later finds TGProperties null and clears the config link instead of saving
                    // values.
                    _oTGProperties = null;
                    //We are setting back to default and that value is null...  Must be because there is no defaults and user canceled.
                    //so lets not save any values...
                    return;
                }
                if (value == _lDefaultConfigID)
                {
                    if (_oTGProperties != null)
                    {
                        if (_oTGProperties.TrackingConfigID != _lDefaultConfigID)
                        {
                            oTG = new CoTG();
                            _oTGProperties = oTG.CreateEntryType(3, DialogOpenMode.Modal, (int)DG.Environment.CoAPConnection.COA_TG_APP_USAGES_ENUM.PURCHASING__PO_Vendors, TrackingValueGroupID, value, (int)DG.Environment.CoAPConnection.TaskReferenceEnum.PURCHASE_ORDERS__Vendors, _lngVendorID);
                            if (_oTGProperties != null)
                            {
                                _oTGProperties.Parent = this;
                            }
                        }
                    }
                    else
                    {
                        oTG = new CoTG();
                        _oTGProperties = oTG.CreateEntryType(3, DialogOpenMode.Modal, (int)DG.Environment.CoAPConnection.COA_TG_APP_USAGES_ENUM.PURCHASING__PO_Vendors, TrackingValueGroupID, value, (int)DG.Environment.CoAPConnection.TaskReferenceEnum.PURCHASE_ORDERS__Vendors, _lngVendorID);
                        if (_oTGProperties != null)
                        {
                            _oTGProperties.Parent = this;
                        }
                    }
                }
                else
                {
                    oTG = new CoTG();
                    _oTGProperties = oTG.CreateEntryType(3, DialogOpenMode.Modal, (int)DG.Environment.CoAPConnection.COA_TG_APP_USAGES_ENUM.PURCHASING__PO_Vendors, DG.DB.Utils.Basic.IDNull, value, (int)DG.Environment.CoAPConnection.TaskReferenceEnum.PURCHASE_ORDERS__Vendors, _lngVendorID);
                }
                // Only a build that returns an object marks the properties as edited, which is
                // what makes Save persist them.
                if (_oTGProperties != null)
                {
                    _bCreateTGPropertiesCalled = true;
                }
            }
        }
        public int DefaultConfig { get { return _lDefaultConfigID; }}
        /// <summary>
        /// LinkID is the vendor ID, the same value passed as the link to CreateEntryType.
        /// </summary>
        public int LinkID {  get { return _lngVendorID; }}
        #endregion
        #region "Vendor Order To"
        /// <summary>
        /// The getter loads the list from the database on first read. Assigning null makes the next
        /// read load it again.
        /// </summary>
        public CoAPVendorOrderTos OrderTos
		{
			get
			{
				if(_objVendorOrderTos == null)
				{
					//If the collection is empty then attempt to load it from the DB
					LoadOrderTos();
				}
				return _objVendorOrderTos;
			}
			set
			{
				_objVendorOrderTos = value;
			}
		}
		#endregion
		#region "Vendor Info"
        /// <summary>
        /// ID, TextID and Description expose the vendor ID, number and name under generic names.
        /// </summary>
        public int ID 
        {            
            get 
            {
                return _lngVendorID;
            }
        }
        public string TextID
        {
            get
            {
                return VendorNumber;
            }
        }
        public string Description
        {
            get
            {
                return VendorName;
            }
        }
		/// <summary>
		/// Setting a nonzero ID makes Save update the row with that ID instead of inserting a new
		/// one.
		/// </summary>
		public int VendorID
		{
            get
            {
                return _lngVendorID;
            }
			set
			{
				_lngVendorID = value;				
			}
		}
		public string VendorNumber
		{
            get
            {
                return _strVendorNumber;
            }
			set
			{
				_strVendorNumber = value;
			}
		}
		public string VendorName
		{
            get
            {
                return _strVendorName;
            }
			set
			{
				_strVendorName = value;
			}
		}
		public string Address
		{
            get
            {
                return _strAddress;
            }
			set
			{
				_strAddress = value;
            }
		}
		public string City
		{
            get
            {
                return _strCity;
            }
			set
			{
				_strCity = value;
            }
        }
        public string State
		{
            get
            {
                return _strState;
            }
			set
			{
				_strState = value;
            }
        }
		public string Zip
		{
            get
            {
                return _strZip;
            }
			set
			{
				_strZip = value;
            }
		}
		public string Country
		{
            get
            {
                return _strCountry;
            }
			set
			{
				_strCountry = value;
            }
        }
        public string Contact
		{
            get
            {
                return _strContact;
            }
			set
			{
				_strContact = value;
            }
        }
		public string Phone
		{
            get
            {
                return _strPhone;
            }
			set
			{
				_strPhone = value;
            }
		}
		public string Fax
		{
            get
            {
                return _strFax;
            }
			set
			{
				_strFax = value;
            }
		}
		public string Email
		{
            get
            {
                return _strEmail;
            }
			set
			{
				_strEmail = value;
			}
		}
		public string WebSite
		{
            get
            {
                return _strWebSite;
            }
			set
			{
				_strWebSite = value;
            }
        }
		public string PurchaseContact
		{
            get
            {
                return _strPurchaseContact;
            }
			set
			{
				_strPurchaseContact = value;
            }
        }
        public string PurchasePhone
        {
            get
            {
                return _strPurchasePhone;
            }
            set
            {
                _strPurchasePhone = value;
            }
        }
        public string PurchaseFax
        {
            get
            {
                return _strPurchaseFax;
            }
            set
            {
                _strPurchaseFax = value;
            }
        }
        public int TermID
        {
            get
            {
                return _lngTermID;
            }
            set
            {
                _lngTermID = value;
            }
        }

        public int ShipMethodID
        {
            get
            {
                return _lngShipMethodID;
            }
            set
            {
                _lngShipMethodID = value;
            }
        }
        public string EIN
		{
            get
            {
                return _strEIN;
            }
			set
			{
				_strEIN = value;
            }
        }
		public string VendorAccountNumber
		{
            get
            {
                return _strVendorAccountNumber;
            }
			set
			{
				_strVendorAccountNumber = value;
            }
        }
        /// <summary>
        /// Save rounds this through Numeric.RoundCurrency before writing it; the value held here is
        /// not rounded.
        /// </summary>
        public currency CreditLimit
		{
            get
            {
                return _curCreditLimit;
            }
			set
			{
				_curCreditLimit = value;
            }
        }
        public bool Do1099
		{
            get
            {
                return _blnDo1099;
            }
			set
			{
				_blnDo1099 = value;
            }
		}
		public bool Hold
		{
            get
            {
                return _blnHold;
            }
			set
			{
				_blnHold = value;
            }
		}
		public int OnHoldCodeID
		{
            get
            {
                return _lOnHoldCodeID;
            }
			set
			{
				_lOnHoldCodeID = value;
            }
        }
        /// <summary>
        /// A null assigned through the setter is replaced by a new module on the next read.
        /// </summary>
        public CoSHExportModule ExportModule
        {
            get
            {
                if(_oExportModule == null)
                {
                    _oExportModule = new CoSHExportModule();
                }
                return _oExportModule;
            }
            set
            {
                _oExportModule = value;
            }
        }
		/// <summary>
		/// Save writes Remarks only when inserting a new vendor; an update leaves the stored column
		/// as it was.
		/// </summary>
		public string Remarks
		{
            get
            {
                return _strRemarks;
            }
			set
			{
				_strRemarks = value;
            }
        }
		public bool Active
		{
            get
            {
                return _blnActive;
            }
			set
			{
				_blnActive = value;
			}
		}

        public bool PayUsingEFT
        {
            get
            {
                return _blnPayUsingEFT;
            }
            set
            {
                _blnPayUsingEFT = value;
            }
        }
        public bool PendingPrenote
        {
            get
            {
                return _blnEFTPendingPrenote;
            }
            set
            {
                _blnEFTPendingPrenote = value;
            }
        }
        /// <summary>
        /// Save writes this date only while PendingPrenote is false; while a prenote is pending, a
        /// null date is stored.
        /// </summary>
        public DateTime ActivePrenoteDate
        {
            get
            {
                return _dtEFTActivePrenoteDate;
            }
            set
            {
                _dtEFTActivePrenoteDate = value;              
            }            
        }
        public int AccountTypeID
        {
            get
            {
                return _lEFTAccountTypeID;
            }
            set
            {
                _lEFTAccountTypeID = value;
            }
        }
        /// <summary>
        /// A full Load fills this and RoutingNumber as hex text read from binary columns; quick
        /// mode leaves them as they were. Save passes a non-empty value to addPreparedString
        /// unchanged.
        /// </summary>
        public string AccountNumber
        {
            get
            {
                return _strEFTAccountNumber;
            }
            set
            {
                _strEFTAccountNumber = value;                
            }
        }
        public string RoutingNumber
        {
            get
            {
                return _strEFTRoutingNumber;     
            }
            set
            {                
                _strEFTRoutingNumber = value;
            }
        }
        public string EFTName
        {
            get
            {
                return _strEFTName;
            }
            set
            {
                _strEFTName = value;
            }
        }
        public string EFTPhone
        {
            get
            {
                return _strEFTPhone;
            }
            set
            {
                _strEFTPhone = value;
            }
        }
        public string EFTEmail
        {
            get
            {
                return _strEFTEmail;
            }
            set
            {
                _strEFTEmail = value;                                    
            }
        }
        public string EFTBcc
        {
            get
            {
                return _strEFTBcc;
            }
            set
            {
                _strEFTBcc = value;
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
        /// <summary>
        /// Like Remarks, NoteFlag is written by Save only on insert.
        /// </summary>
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
        public int DefaultAccountID
        {
            get
            {
                return _lDefaultAccountID;
            }
            set
            {
                _lDefaultAccountID = value;
            }
        }
        public int DefaultDeptID
		{
            get
            {
                return _lDefaultDeptID;
            }
			set
			{
				_lDefaultDeptID = value;
            }
        }
        public int DefaultBranchID
		{
            get
            {
                return _lDefaultBranchID;
            }
			set
			{
				_lDefaultBranchID = value;
            }
		}
        public int DefaultDivisionID
        {
            get
            {
                return _lDefaultDivisionID;
            }
            set
            {
                _lDefaultDivisionID = value;
            }
        }
        public int DefaultDistributionCodeID
        {
            set
            {
                _lDefaultDistributionCodeID = value;
            }
            get
            {
                return _lDefaultDistributionCodeID;
            }
        }
        public int TaxCodeID
        {
            get { return _intTaxCodeID; }
            set { _intTaxCodeID = value; }
        }
        public int TaxExemptCodeID
        {
            get { return _intTaxExemptCodeID; }
            set { _intTaxExemptCodeID = value; }
        }
        public bool Taxable
        {
            get { return _blnTaxable; }
            set { _blnTaxable = value; }
        }
        #endregion
        #endregion
        #region "Public Functions"
        #region "Dependent Classes"
        /// <summary>
        /// Builds and initialises the file list once, linked by vendor and header ID, and only when
        /// bEnableInit is true. With bEnableInit false, it returns the cached list or null.
        /// </summary>
        public  CoSHDBFiles DBFiles(bool bEnableInit)
        {
            if (_oDBFiles == null & bEnableInit)
            {
                _oDBFiles = new CoSHDBFiles();
                _oDBFiles.InitData(CoSHDBFiles.enmLinkType.Vendor, this, _lDBFileHeaderID);
                _bHasDBFiles = true;
            }
            return _oDBFiles;
        }
        public  CoSHDBFiles DBFiles()
        {
           return  DBFiles(true);
        }
        #endregion
        #region "Destructors"
        #endregion
        #endregion
        #region "Init & Save"
        /// <summary>
        /// Clears only the tracking property values; the vendor fields are left as they are.
        /// </summary>
        public void Clear()
        {
            ClearTGProperties();
        }
        public void ClearTGProperties()
        {
            if (_oTGProperties != null)
            {
                _oTGProperties.Clear();
            }
        }
        private void Load(DG.DB.Results rs)
		{
            // Load the instance with the first record from the passed-in Results object
            Load(rs, false);
        }

        /// <summary>
        /// Fills every field from the current record of rs, or sets up a new vendor when rs is
        /// null. With bQuickMode, the two EFT bank numbers are not fetched and keep their prior
        /// values. In every case the cached order-to list is dropped, so OrderTos reloads for the
        /// loaded ID.
        /// </summary>
        private void Load(DG.DB.Results rs, bool bQuickMode)
        {
            DG.Utils.CoProcess objProc = null;

            if (rs == null)
            {
                // ID 0 makes Save insert and makes LoadOrderTos return an empty list. The other
                // fields keep whatever values they held.
                _lngVendorID = 0;                
                //When we a new vendor we want to automatically load up various items
                _blnEFTPendingPrenote = true;
                _dtEFTActivePrenoteDate = DateTime.Now; // new prenote detection logic, when user adds an active vendor
            }
            else
            {
                objProc = new DG.Utils.CoProcess();
                _lngVendorID = rs.FieldValueInt("VendorID");
                _strVendorNumber = rs.FieldValueString("VendorNumber");
                _strVendorName = rs.FieldValueString("VendorName");
                _strAddress = rs.FieldValueString("Address");
                _strCity = rs.FieldValueString("City");
                _strState = rs.FieldValueString("State");
                _strZip = rs.FieldValueString("Zip");
                _strCountry = rs.FieldValueString("Country");
                _strContact = rs.FieldValueString("Contact");
                _strPhone = rs.FieldValueString("Phone");
                _strFax = rs.FieldValueString("Fax");
                _strEmail = rs.FieldValueString("Email");
                _strWebSite = rs.FieldValueString("WebSite");
                _strPurchaseContact = rs.FieldValueString("PurchaseContact");
                _strPurchasePhone = rs.FieldValueString("PurchasePhone");
                _strPurchaseFax = rs.FieldValueString("PurchaseFax");
                _lngTermID = rs.NZFieldValueInt("TermID");
                _lngShipMethodID = rs.NZFieldValueInt("ShipMethodID");
                _strEIN = rs.FieldValueString("EIN");
                _strVendorAccountNumber = rs.FieldValueString("VendorAccountNumber");
                _curCreditLimit = rs.FieldValueCurrency("CreditLimit");
                _blnDo1099 = rs.FieldValueBool("Do1099");
                _blnHold = rs.FieldValueBool("Hold");
                _strRemarks = rs.FieldValueString("Remarks");
                _blnActive = rs.FieldValueBool("Active");
                _lDBFileHeaderID = rs.FieldValueInt("DBFileHeaderID");
                _lOnHoldCodeID = rs.NZFieldValueInt("OnHoldCodeID");
                // Reading ExportModule creates the module when needed, so this assignment does not
                // meet a null.
                ExportModule.ID = rs.NZFieldValueInt("ExportModuleID");
                //EFT related fields
                _blnPayUsingEFT             = rs.FieldValueBool("EFTEnabled");
                _blnEFTPendingPrenote       = rs.FieldValueBool("PendingPrenote");
                // A null stored date is replaced with the current time, so after a load from a row
                // this field is not left as DateNull.
                _dtEFTActivePrenoteDate     = DG.DB.Utils.Basic.IsDateNull(rs.NZFieldValueDateTime("ActivePrenoteDate")) ? System.DateTime.Now : rs.NZFieldValueDateTime("ActivePrenoteDate"); // new prenote detection logic
                _lEFTAccountTypeID          = rs.NZFieldValueInt("EFTAccountTypeID");
                if (!bQuickMode) /* performance enhancement to not load sensitive information */
                {
                    // Each bank number is fetched by its own query on the vendor ID and converted
                    // to hex text by LoadBinaryToHex; quick mode skips both queries.
                    _strEFTAccountNumber = Connection.LoadBinaryToHex("SELECT EFTBNAccountNumber From APVendors WHERE VendorID = " + _lngVendorID.ToString());
                    _strEFTRoutingNumber = Connection.LoadBinaryToHex("SELECT EFTBNRoutingNumber From APVendors WHERE VendorID = " + _lngVendorID.ToString());
                }
                _strEFTName                 = rs.FieldValueString("EFTNotificationName");
                _strEFTPhone                = rs.FieldValueString("EFTNotificationPhone");
                _strEFTEmail                = rs.FieldValueString("EFTNotificationEmail");
                _strEFTBcc                  = rs.FieldValueString("EFTNotificationBcc");

                //----
                _lNoteID = rs.NZFieldValueInt("NoteID");
				_lNoteFlag = rs.FieldValueInt("NoteFlag");
                _lDefaultAccountID = rs.NZFieldValueInt("DefaultAccountID");
				_lDefaultDeptID = rs.NZFieldValueInt("DefaultDeptID");
				_lDefaultBranchID = rs.NZFieldValueInt("DefaultBranchID");
                _lDefaultDivisionID = rs.NZFieldValueInt("DefaultDivisionID");
                _lDefaultDistributionCodeID = rs.NZFieldValueInt("DistributionCodeID");
                
                // Only the stored config ID is read here; the tracking properties are built later,
                // on the first read of TGProperties.
                _lShTrackingConfigID = rs.NZFieldValueInt("ShTrackingConfigID");

                ContactID = rs.NZFieldValueInt("ContactID");
                PurchaseContactID = rs.NZFieldValueInt("PurchaseContactID");
                ReturnContactID = rs.NZFieldValueInt("ReturnContactID");
                PurchaseEmail = rs.FieldValueString("PurchaseEmail");
                OrderMethodID = rs.FieldValueForceInt("OrderMethodID");

                _intTaxCodeID = rs.NZFieldValueInt("TaxCodeID");

                _intTaxExemptCodeID = rs.NZFieldValueInt("TaxExemptCodeID");
                _blnTaxable = rs.NZFieldValueBool("Taxable");

                _dtCreateDate = rs.FieldValueDateTime("CreateDate");
                _sCreator = rs.FieldValueString("CreatorID");
                _dtLastUpdate = rs.FieldValueDateTime("LastUpdate");
                _sUpdator = rs.FieldValueString("UpdatorID");
                objProc = null;
            }
            _objVendorOrderTos = null;
        }


        //Based on the new Business Layer spec, these two methods got renamed and
        //LoadData() is now InitData()
        internal void InitData(DG.DB.Results rs)
        {
            InitData(rs, false);
        }
        /// <summary>
        /// The header ID is reset to 1 before loading. Load overwrites it from a row, so it stays 1
        /// only when rs is null, and the new vendor then reports no files.
        /// </summary>
        internal void InitData(DG.DB.Results rs, bool bQuickMode)
        {
            _lDBFileHeaderID = 1;
            Load(rs, bQuickMode);
        }   
        /// <summary>
        /// Unlike InitData, this does not reset the header ID, which on a fresh object is its
        /// initial 1.
        /// </summary>
        internal void InitNew()
		{
			Load(null);
        }
        #region"Vendor OrderTos"
        /// <summary>
        /// Replaces the cached list. A vendor with ID 0 gets an empty list; otherwise the list
        /// holds its APOrderTos rows ordered by OrderToID. Example: VendorID 42 gives WHERE
        /// VendorID = 42 ORDER BY OrderToID.
        /// </summary>
        private void LoadOrderTos()
		{
			string strQuery = string.Empty;

			_objVendorOrderTos = new CoAPVendorOrderTos();
			
			//New item then empty collection
			if(_lngVendorID == 0)
			{
				_objVendorOrderTos.InitNew();
				return;
			}
	
			//Otherwise load collection of vendor order contacts
			strQuery = "SELECT * FROM APOrderTos WHERE VendorID = " + _lngVendorID.ToString() + " ORDER BY OrderToID";

			_objVendorOrderTos.InitData(strQuery);						

		}
		#endregion
		#region "Save" 
		/// <summary>
		/// Writes the vendor, its order-tos and its tracking data in one transaction. The vendor
		/// row goes first so the order-tos can carry its ID, and the tracking properties go last,
		/// once _lngVendorID holds that ID. An exception before the commit leaves blnInTrans true,
		/// so the finally block rolls back everything written.
		/// </summary>
		public void Save()
		{   
			bool blnInTrans = false;

			int lVendorID = 0;
			string strSql = string.Empty;

			CoProcess objProc = new CoProcess();
            CoTG oTG = null;

            int intPreferedCount = 0;

			try
			{
				//Is it a new Vendor or an existing one we are saving?
				if (_lngVendorID == 0)
				{
					// Add rights are checked for a new vendor and update rights for an existing
					// one, before the transaction begins.
					DG.DB.Utils.Core.CheckRights("APVendors", DG.DB.Utils.Core.CO_RIGHTS_ENUM.canAdd);
				}
				else
				{
					DG.DB.Utils.Core.CheckRights("APVendors", DG.DB.Utils.Core.CO_RIGHTS_ENUM.canUpdate);
				}

				// blnInTrans is passed by reference to BeginTrans and CommitTrans; the finally
				// block rolls back only while it is still true.
				DG.DB.Connection.BeginTrans("CoAPVendorSave", ref blnInTrans);

				SQLStatement sqlStatement = new SQLStatement();
				// One column list serves both the insert and the update below; only the insert
				// adds NoteFlag, Remarks, the ID and the creator fields.
				sqlStatement.Reset("APVendors");

				sqlStatement.addString("VendorNumber", VendorNumber);
				sqlStatement.addString("VendorName", VendorName);
				sqlStatement.addString("Address", Address);
				sqlStatement.addString("City", City);
				sqlStatement.addString("State", State);
				sqlStatement.addString("Zip", Zip);
				sqlStatement.addString("Country", Country);
				sqlStatement.addString("Contact", Contact);
				sqlStatement.addString("Phone", Phone);
				sqlStatement.addString("Fax", Fax);
				sqlStatement.addString("Email", Email);
				sqlStatement.addString("WebSite", WebSite);
				sqlStatement.addString("PurchaseContact", PurchaseContact);
				sqlStatement.addString("PurchasePhone", PurchasePhone);
				sqlStatement.addString("PurchaseFax", PurchaseFax);
				sqlStatement.addZNInt("TermID", TermID);
				sqlStatement.addZNInt("ShipMethodID", ShipMethodID);
				sqlStatement.addString("EIN", EIN);
				sqlStatement.addString("VendorAccountNumber", VendorAccountNumber);
				sqlStatement.addCurrency("CreditLimit", Numeric.RoundCurrency(CreditLimit));
				sqlStatement.addBool("Do1099", Do1099);
				sqlStatement.addBool("Hold", Hold);
				sqlStatement.addZNInt("OnHoldCodeID", OnHoldCodeID);
                sqlStatement.addZNInt("ExportModuleID", ExportModule.ID);
                //EFT related fields
                sqlStatement.addBool("EFTEnabled", PayUsingEFT);
                sqlStatement.addZNInt("EFTAccountTypeID", AccountTypeID); 
                // An empty bank number is not written as an empty string; the result of
                // objProc.process("") is stored instead. A non-empty value is written as held,
                // which after a full Load is the hex text read back.
                if (string.IsNullOrEmpty(AccountNumber))
                {
                    sqlStatement.addPreparedString("EFTBNAccountNumber", objProc.process(""));
                }
                else
                {
                    sqlStatement.addPreparedString("EFTBNAccountNumber", AccountNumber);                    
                }
                if (string.IsNullOrEmpty(RoutingNumber))
                { 
                    sqlStatement.addPreparedString("EFTBNRoutingNumber", objProc.process(""));
                }
                else
                {
                    sqlStatement.addPreparedString("EFTBNRoutingNumber", RoutingNumber);
                }
                sqlStatement.addString("EFTNotificationName", EFTName);
                sqlStatement.addString("EFTNotificationPhone", EFTPhone);
                sqlStatement.addString("EFTNotificationEmail", EFTEmail);
                sqlStatement.addString("EFTNotificationBcc", EFTBcc);
                sqlStatement.addBool("PendingPrenote", PendingPrenote);
                // Example: with PendingPrenote true the column gets a null date; with it false, a
                // date loaded as 2 days ago is written back as is.
                sqlStatement.addZNDateTime("ActivePrenoteDate", _blnEFTPendingPrenote ? DG.DB.Utils.Basic.DateNull : _dtEFTActivePrenoteDate); // new prenote detection logic
                //----
                sqlStatement.addZNInt("NoteID", NoteID);
				sqlStatement.addBool("Active", Active);
                sqlStatement.addZNInt("DefaultAccountID", DefaultAccountID); 
                sqlStatement.addZNInt("DefaultDeptID", DefaultDeptID);
				sqlStatement.addZNInt("DefaultBranchID", DefaultBranchID);
                sqlStatement.addZNInt("DefaultDivisionID", DefaultDivisionID);
                sqlStatement.addZNInt("DefaultDistributionCodeID", DefaultDistributionCodeID);
                sqlStatement.addZNInt("ContactID", ContactID);
                sqlStatement.addZNInt("PurchaseContactID", PurchaseContactID);
                sqlStatement.addZNInt("ReturnContactID", ReturnContactID);
                sqlStatement.addString("PurchaseEmail", PurchaseEmail);
                sqlStatement.addInt("OrderMethodID", OrderMethodID);
                
				//Audit fields
				sqlStatement.addString("UpdatorID", Common.AppUserName);				
				// LastUpdate gets the text GetDate() through addPreparedString, as CreateDate does
				// on insert. Save does not refresh the in-memory audit fields.
				sqlStatement.addPreparedString("LastUpdate", "GetDate()");

                sqlStatement.addZNInt("TaxCodeID", TaxCodeID);
                sqlStatement.addZNInt("TaxExemptCodeID", TaxExemptCodeID);

                sqlStatement.addBool("Taxable", Taxable);

				if (_lngVendorID == 0)
				{
					sqlStatement.addInt("NoteFlag", NoteFlag);
					sqlStatement.addString("Remarks", Remarks);

					//Insert new record
					lVendorID = DG.DB.Utils.Core.GetCounter("APVendors", "VendorID");
					sqlStatement.addInt("VendorID", lVendorID);
					
					//Audit fields
					sqlStatement.addString("CreatorID", Common.AppUserName);
					sqlStatement.addPreparedString("CreateDate", "GETDATE()");
				 
					Connection.ExecuteStatement(sqlStatement, SQLStatement.StatementType.Insert, false);
				}
				else
				{
					//Save existing record
					lVendorID = _lngVendorID;
					sqlStatement.Where.addInt("@VendorID", lVendorID);
					sqlStatement.Where.Append("VendorID = [@VendorID]");
                    Connection.ExecuteStatement(sqlStatement, SQLStatement.StatementType.Update);
                    // The list is loaded before the delete below. Otherwise the later OrderTos
                    // read would query rows already removed, and the loop would save none.
                    if (_objVendorOrderTos == null)
                    {
                        LoadOrderTos();
                    }

                    // The statement is reset and reused to delete every order-to row of this
                    // vendor; the loop below writes the in-memory list back as the full set.
                    sqlStatement.Reset("APOrderTos");
                    sqlStatement.Where.addInt("@VendorID", lVendorID);
                    sqlStatement.Where.Append("VendorID = [@VendorID]");
                    Connection.ExecuteStatement(sqlStatement, SQLStatement.StatementType.Delete);
                }

				sqlStatement = null;
				objProc = null;

				//Save each of the Order Tos for the Vendor
				for(int i=0; i < OrderTos.Count; i++)
				{
					// Each order-to has its ID zeroed and is tied to lVendorID before its Save. A
					// second preferred entry throws partway through. Example: with preferred flags
					// true, false, true, the first two are saved, the third throws, and the
					// rollback undoes the whole save.
					OrderTos[i].OrderToID = 0;
					OrderTos[i].VendorID = lVendorID;
                    if(OrderTos[i].Preferred == true)
                    {
                        intPreferedCount = intPreferedCount + 1;
                    }
                    if(intPreferedCount > 1)
                    {
                        throw new InformationalException("You can only have one order from set as the preferred.");
                    }
					OrderTos[i].Save();					
				}
				_lngVendorID = lVendorID;

                // Tracking data is saved only when the EnableCustomProperties setting is on and a
                // build of the properties has returned an object at some point.
                if (DG.DB.Utils.Core.GetRegValueEZBool(DG.DB.Utils.Core.REG_SUBKEY_ENUM.Global__Settings__Tech_Preferences, "EnableCustomProperties"))
                {
                    if (_bCreateTGPropertiesCalled) //user did an edit to fields...
                    {
                        // Because the flag is already true, this read does not build new
                        // properties; it returns the cached object or null.
                        if (TGProperties != null)
                        {
                            TGProperties.Parent = this;
                            TGProperties.Save();
                        }
                        else //could just be a user removing all values, so we still need to remove the configID from the link record
                        {
                            // With no properties left, the vendor's config link is set to IDNull.
                            oTG = new CoTG();
                            oTG.UpdateTrackingConfigLink(DG.DB.Utils.Basic.IDNull, _lngVendorID, (int)DG.DB.Utils.Core.LINK_TYPES_ENUM.PO_Vendors);
                            oTG = null;
                        }
                    }
                }
                DG.DB.Connection.CommitTrans("CoAPVendorSave", ref blnInTrans);
			}
			finally
			{
				if(blnInTrans)
				{
					DG.DB.Connection.RollbackTrans("CoAPVendorSave", blnInTrans);
				}
			}
		}
		#endregion 'Save
		#region "Merge"
		/// <summary>
		/// Calls AP_Vendors_Merge for the two vendor IDs in a transaction. The procedure's rows
		/// come back through oResultSet and its message severity through nErrSeverity, and the user
		/// name parameter is declared with length 10. In verify mode, success means no rows.
		/// Otherwise, success means no rows or a severity other than 1. Example: not verifying, two
		/// rows with severity 1 give false, and with severity 2 give true.
		/// </summary>
		public bool Merge(int lMergeID, int lMergeIntoID, bool bVerifyMode, ref Results oResultSet, ref int nErrSeverity)
		{
			bool blnSuccess = false;
			bool blnInTrans = false;

			Command objCommand = null;

			//if oVerifyResults is not empty then merge will not work, display results as string
			try
			{
				blnSuccess = false;

				Connection.BeginTrans("CoAPVendor.Merge", ref blnInTrans);

				objCommand = new DG.DB.Command();
				objCommand.SetProcedure("AP_Vendors_Merge");
				objCommand.AddID("@vi_MergeID", lMergeID);
				objCommand.AddID("@vi_MergeIntoID", lMergeIntoID);
				objCommand.AddBool("@vb_VerifyMode", bVerifyMode);
				objCommand.AddString("@vs_User", DG.Environment.Common.AppUserName, 10);
				objCommand.AddInt("@ri_Msg_Severity", nErrSeverity, Command.ParameterDirection.Output);
				DG.DB.Connection.ExecuteCommandWithRs(objCommand, out oResultSet);
                // The output parameter is read after execution, so nErrSeverity carries the
                // procedure's value back to the caller.
                nErrSeverity = objCommand.NZParameterInt("@ri_Msg_Severity");
				if (bVerifyMode)
				{
					blnSuccess = Convert.ToBoolean(!oResultSet.HasMoreRecords());
				}
				else
				{
                    blnSuccess = Convert.ToBoolean((!oResultSet.HasMoreRecords()) || (nErrSeverity != 1));
                }
				objCommand = null;
				Connection.CommitTrans("CoAPVendor.Merge", ref blnInTrans);
			}
			finally
			{
				if(blnInTrans)
				{
					Connection.RollbackTrans("CoAPVendor.Merge", blnInTrans);
				}
			}

			return blnSuccess;
        }
        #endregion 'Merge
        #region "Other Functions"
        /// <summary>
        /// Looks up the vendor ID for an exact vendor number passed as a parameter. It returns
        /// IDNull when ExecuteSQLStringWithRs reports no result, and it returns the current row's
        /// ID if several rows match. The finally block closes the results even on the early
        /// returns.
        /// </summary>
        public static Int32 GetIDForNumber(string sVendorNumber)
        {
            Results rs = null;
            try
            {
                SQLString sqlstr = new SQLString();
                sqlstr.Append(" SELECT VendorID " +
                                 " FROM APVendors " +
                                 " WHERE VendorNumber = [@VendorNumber]");
                sqlstr.addString("@VendorNumber", sVendorNumber);
                if (Connection.ExecuteSQLStringWithRs(sqlstr, out rs))
                {
                    return rs.FieldValueID("VendorID");
                }
                else
                {
                    return DG.DB.Utils.Basic.IDNull;
                }
            }
            finally
            {
                Connection.CloseResults(rs);
            }
        }
        //Used to generate a query for use in a report.
        public static string GetQuery(bool bNoResults)
        {
            StringBuilder sql = new StringBuilder();

            sql.Append("SELECT v.VendorNumber, v.VendorName, v.Address, v.City, v.State, v.Zip, v.Country, v.Contact, v.Phone, v.Fax, v.Email, v.WebSite, ");
            sql.Append("v.PurchaseContact, v.PurchasePhone, v.PurchaseFax, t.Term, ShipMethod = sm.ShipMethod, v.EIN, v.CreditLimit, ");
            sql.Append("Require_1099 = v.Do1099, v.Hold, v.Active, v.VendorAccountNumber, ");
            sql.Append("tx.TaxCode, v.Taxable, te.TaxExemptCode  ");
            sql.Append("FROM APVendors v ");
            sql.Append("     LEFT JOIN SHTerms t ON v.TermID = t.TermID ");
            sql.Append("     LEFT JOIN SHShipMethods sm ON v.ShipMethodID = sm.ShipMethodID  ");
            sql.Append("     LEFT JOIN SHTaxCodes tx ON tx.TaxCodeID = v.TaxCodeID  ");
            sql.Append("     LEFT JOIN SHTaxExemptCodes te ON te.TaxExemptCodeID = v.TaxExemptCodeID  ");

            if (bNoResults)
            {
                // The filter on VendorID -1 comes before the ORDER BY, so only a vendor with that
                // ID would be returned.
                sql.Append(" WHERE v.VendorID = -1 ");
            }

            sql.Append(" ORDER BY v.VendorNumber");

            return sql.ToString();
        }
        #endregion
        #endregion "Other functions"
        #region "Destructors"
        /// <summary>
        /// On garbage collection, disposes the DB file list if one was built and clears the
        /// tracking property values.
        /// </summary>
        ~CoAPVendor()
		{
			_objVendorOrderTos = null;
            if (_oDBFiles != null)
            {
                _oDBFiles.Dispose();
                _oDBFiles = null;
            }
            if (_oTGProperties != null)
            {
                _oTGProperties.Clear();
            }
        }
		#endregion
    }
}
