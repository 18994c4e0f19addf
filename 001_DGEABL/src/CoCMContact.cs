/*
 * Holds one contact row from CMContacts and moves it to and from the database: Load fills the
 * scalar fields, while the category, customer-link and device collections are each filled lazily
 * the first time their property is read. Save validates the contact, writes the row and then
 * rebuilds each child table by delete-and-insert, all inside one transaction; a child collection
 * that was never read stays null and its rows are left alone. Save also copies the name, phone,
 * fax and email onto records in other tables that hold their own copies, but only when one of
 * those four setters changed a value. The web password is held as plain text in memory and is
 * encrypted with the current scheme on every save. Static helpers check whether an email address
 * is already in use, find likely duplicates, map numbers to IDs and build the seek query; Merge
 * hands the work to a stored procedure.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;

namespace DG.EA.BL
{
    /// <summary>
    /// Contacts.
    /// </summary>
    [ProgId("CoCMContact_NET.CoCMContact")]
    public class CoCMContact : DG.Utils.ICoCollectable, IMergeable
    {
        #region Constants
        /// <summary>Name of this class.</summary>
        private const string ME_NAME = "CoCMContact";
        /// <summary>
        /// Value WebPass returns whenever a password exists; the WebPass setter ignores it, so
        /// writing back a displayed value leaves the stored password unchanged.
        /// </summary>
        public const string PASSPLACEHOLDER = "*****";
        #endregion

        #region Private Members
        /// <summary>
        /// Stays null until the Categories getter runs; Save treats null as "not loaded" and then
        /// keeps the existing CMContactCategory rows instead of deleting them. The other two
        /// collections below follow the same rule.
        /// </summary>
        private CoCMCategories _objCategories;
        private CoARCustomerContacts _objCustomerContacts;
        private CoTMDevices _objDevices;

        private int _lContactID;
        /// <summary>
        /// Set by the PrefFullName, Phone1, Fax and Email setters when a value actually changes;
        /// Save reads it to decide whether to push these four values into SCEquipments, SCContracts
        /// and APVendors. Load writes the backing fields directly, so loading never sets it.
        /// </summary>
        private bool _bPrefFullNamePhoneFaxEmailIsDirty;
        private int _lNoteID;
        private int _lNoteFlag;
        /// <summary>
        /// Loaded from and saved to the HideDuplicateWarning column; CheckForDuplicates does not
        /// read it.
        /// </summary>
        private bool _HideDuplicateWarning = false;

        /// <summary>
        /// Decrypted plain text; it is encrypted only when WebPassEnc is read during Save.
        /// </summary>
        private string _sWebPass = "";
        private string _strWebLogin = "";
        /// <summary>
        /// Encryption type that goes with the password; Load and the WebPassEnc getter both replace
        /// it with the current type, so the next save writes that type.
        /// </summary>
        private int _iWebPassEncType = 1;
        #endregion

        #region Public Properties
        public int SalesRepID { get; set; }

        public int PreferedContactMethodID { get; set; } = 0;

        public int EmailType { get; set; } = 0;

        public bool SendShippingConfirmations { get; set; } = false;

        /// <summary>
        /// True when any password text is held, including a password loaded from the database.
        /// </summary>
        public bool WebPassIsSet
        {
            get { return !string.IsNullOrEmpty(_sWebPass); }
        }

        public string WebLogin
        {
            get
            {
                // The primary email, when there is one, serves as the login; the stored WebLogin
                // column is used only when Email is empty.
                return !string.IsNullOrEmpty(_strEmail) ? _strEmail : _strWebLogin;
            }
        }

        public string WebPass
        {
            get
            {
                if (WebPassIsSet)
                {
                    // In respect to legacy code where teh field was not encrypted, setting the password before saving the model will mark it as new and encrypt it
                    // Hard coding this serves as an "Read Only" property
                    return PASSPLACEHOLDER;
                }
                else
                {
                    // If there is no password set, it shouldn't return a hash
                    return "";
                }
            }
            // Any value other than the placeholder replaces the password, including an empty
            // string, which clears it.
            set { if (value != PASSPLACEHOLDER) _sWebPass = value; }
        }

        /// <summary>
        /// Encrypts the in-memory password with the current encryption type and, as a side effect,
        /// records that type in _iWebPassEncType; Save reads this property before it adds
        /// WebPassEncType, so the type it writes matches the encryption it used.
        /// </summary>
        private string WebPassEnc
        {
            get
            {
                _iWebPassEncType = DG.Environment.Common.CurrentEncType;
                return DG.Common.Utils.Encryption.Legacy.SimpleCrypt(DG.Environment.Common.CurrentEncType, _sWebPass, "einfo", true);
            }
        }

        /// <summary>
        /// A stored type of 0 means the column holds plain text; any other type is used to decrypt
        /// it. The type is then set to the current one, so the next Save encrypts again with the
        /// current scheme.
        /// </summary>
        private void LoadWebPass(string sWebPass, int iWebPassEncType)
        {
            _iWebPassEncType = iWebPassEncType;
            if (_iWebPassEncType != 0)
                _sWebPass = DG.Common.Utils.Encryption.Legacy.SimpleCrypt(_iWebPassEncType, sWebPass, "einfo", false);
            else
                _sWebPass = sWebPass;
            _iWebPassEncType = DG.Environment.Common.CurrentEncType;
        }

        /// <summary>
        /// Identifier.
        /// </summary>
        public int ContactID
        {
            get { return _lContactID; }
            set { _lContactID = value; }
        }

        /// <summary>
        /// Contact Number.
        /// </summary>
        public string ContactNumber { get; set; } = string.Empty;

        /// <summary>
        /// Last Name.
        /// </summary>
        public string LastName { get; set; } = string.Empty;

        /// <summary>
        /// First Name.
        /// </summary>
        public string FirstName { get; set; } = string.Empty;

        /// <summary>
        /// Middle Name.
        /// </summary>
        public string MiddleName { get; set; } = string.Empty;

        /// <summary>
        /// Preferred Full Name.
        /// </summary>
        public string PrefName { get; set; } = string.Empty;

        private string _strPrefFullName = string.Empty;
        public string PrefFullName
        {
            get { return _strPrefFullName; }
            set
            {
                // A change marks the row so that Save copies the new name into the tables that
                // keep their own copy.
                if (_strPrefFullName != value)
                { _bPrefFullNamePhoneFaxEmailIsDirty = true; }
                _strPrefFullName = value;
            }
        }

        /// <summary>
        /// Attention.
        /// </summary>
        public string Attention { get; set; } = string.Empty;

        /// <summary>
        /// Address.
        /// </summary>
        public string Address { get; set; } = string.Empty;

        /// <summary>
        /// City.
        /// </summary>
        public string City { get; set; } = string.Empty;

        /// <summary>
        /// State.
        /// </summary>
        public string State { get; set; } = string.Empty;

        /// <summary>
        /// Zip.
        /// </summary>
        public string Zip { get; set; } = string.Empty;

        /// <summary>
        /// Country.
        /// </summary>
        public string Country { get; set; } = string.Empty;

        private string _strPhone1 = string.Empty;
        /// <summary>
        /// Phone 1.
        /// </summary>
        public string Phone1
        {
            get { return _strPhone1; }
            set
            {
                if (_strPhone1 != value)
                { _bPrefFullNamePhoneFaxEmailIsDirty = true; }
                _strPhone1 = value;
            }
        }

        /// <summary>
        /// Phone 2.
        /// </summary>
        public string Phone2 { get; set; } = string.Empty;

        private string _strFax = string.Empty;
        /// <summary>
        /// Fax.
        /// </summary>
        public string Fax
        {
            get { return _strFax; }
            set
            {
                if (_strFax != value)
                { _bPrefFullNamePhoneFaxEmailIsDirty = true; }
                _strFax = value;
            }
        }

        private string _strEmail = string.Empty;
        /// <summary>
        /// Email.
        /// </summary>
        public string Email
        {
            get { return _strEmail; }
            set
            {
                if (_strEmail != value)
                { _bPrefFullNamePhoneFaxEmailIsDirty = true; }
                _strEmail = value;
            }
        }

        private string _strOtherEmails = string.Empty;
        public string OtherEmails
        {
            get
            {
                return _strOtherEmails;
            }
            set
            {
                _strOtherEmails = value;
            }
        }

        /// <summary>
        /// Built on each read from the primary and secondary addresses; Save writes this value to
        /// the AllEmails column.
        /// </summary>
        public string AllEmails
        {
            get
            {
                return CombineEmailAddresses(_strEmail, _strOtherEmails);
            }
        }

        public static string CombineEmailAddresses(string sOne, string sTwo)
        {
            if (string.IsNullOrEmpty(sOne) || string.IsNullOrEmpty(sTwo))
            {
                //No checks can be done so print out whatever is there
                return (sOne + sTwo).Trim();
            }
            //Default to ";" since it is the .hst documented standard
            string strValidSeparator = ";";

            //Try to use the same separater as the primary email
            int iPrimarySeparatorIndex = sOne.IndexOfAny(new char[] { ',', ';' });
            if (iPrimarySeparatorIndex == -1)
            {
                //There was no primary append so use the secondary first character instead
                iPrimarySeparatorIndex = sTwo.IndexOfAny(new char[] { ',', ';' });
                if (iPrimarySeparatorIndex > -1)
                {
                    strValidSeparator = sTwo[iPrimarySeparatorIndex].ToString();
                }
            }
            else
            {
                //Primary email has a separator so use that one
                strValidSeparator = sOne[iPrimarySeparatorIndex].ToString();
            }
            // No spaces are inserted around the separator, and sOne and sTwo are not trimmed.
            return sOne + strValidSeparator + sTwo;
        }

        private void LoadOtherEmailsFromAll(string sPrimaryEmail, string sAllEmails)
        {
            //Store this value either way even if the primary is empty
            _strOtherEmails = sAllEmails;
            if (!string.IsNullOrEmpty(sPrimaryEmail))
            {
                //If the primary email is not empty, chop off the primary email from the front of all emails and remove starting , and/or ; and/or <SPACE>, <CR>, <TAB>, <LF>
                _strOtherEmails = _strOtherEmails.Replace(sPrimaryEmail, "").TrimStart(new char[] { ',', ';', ' ', '\n', '\t', '\r' });
            }
        }

        /// <summary>
        /// Note ID.
        /// </summary>
        public int NoteID
        {
            get { return _lNoteID; }
            set { _lNoteID = value; }
        }

        /// <summary>
        /// Note Flag.
        /// </summary>
        public int NoteFlag
        {
            get { return _lNoteFlag; }
            set { _lNoteFlag = value; }
        }

        /// <summary>
        /// Active.
        /// </summary>
        public bool Active { get; set; } = true;
        /// <summary>
        /// Einfo Site Enabled
        /// </summary>
        public bool EinfoEnabled { get; set; } = true;

        /// <summary>
        /// Remarks.
        /// </summary>
        public string Remarks { get; set; } = string.Empty;

        /// <summary>Collection of Contact categories.</summary>
        public CoCMCategories Categories
        {
            get
            {
                // The first read creates an empty collection and queries the database only for a
                // saved contact (ID above 0), so a new contact starts with an empty list that Save
                // will still write.
                if (_objCategories == null)
                {
                    _objCategories = new CoCMCategories();
                    if (_lContactID > 0)
                        LoadCategories();
                }
                return _objCategories;
            }
        }

        /// <summary>Collection of Customer Contact.</summary>
        public CoARCustomerContacts CustomerContacts
        {
            get
            {
                // Same lazy rule as Categories; loading also fills each link's web feature rights.
                if (_objCustomerContacts == null)
                {
                    _objCustomerContacts = new CoARCustomerContacts();
                    if (_lContactID > 0)
                        LoadCustomerContacts();
                }
                return _objCustomerContacts;
            }
        }

        //Include Meter Instructions on this Customer's Letters, Packing Slips, and Work Orders
        public bool IncludeMeterInstructions { get; set; } = true;

        //Include Equipment Remarks in Communications to this contact
        public bool IncludeEquipmentRemarksInCommunication { get; set; } = true;

        /// <summary>Collection of devices.</summary>
        public CoTMDevices Devices
        {
            get
            {
                // Same lazy rule as Categories.
                if (_objDevices == null)
                {
                    _objDevices = new CoTMDevices();
                    if (_lContactID > 0)
                        LoadDevices();
                }
                return _objDevices;
            }
        }
        #endregion

        #region Constructors/Destructors
        //------------------------------------------------------------
        // Constructor()
        //------------------------------------------------------------
        public CoCMContact()
        {
        }
        #endregion

        //------------------------------------------------------------
        // CreateContactCategory()
        //------------------------------------------------------------
        /// <summary>
        /// Create new Contact Category
        /// </summary>
        public CoCMCategory CreateContactCategory()
        {
            return new CoCMCategory();
        }

        //------------------------------------------------------------
        // CreateCustomerContact()
        //------------------------------------------------------------
        /// <summary>
        /// Create new Customer Contact
        /// </summary>
        public CoARCustomerContact CreateCustomerContact()
        {
            // Customer ID 0 skips the web feature set-up in the overload below.
            return CreateCustomerContact(0);
        }

        /// <summary>
        /// Create new Customer Contact
        /// </summary>
        public CoARCustomerContact CreateCustomerContact(int iCustomerID)
        {
            var objContact = new CoARCustomerContact();
            // Only a positive customer ID is assigned and used to set up the web features for this
            // contact and customer; the current _lContactID is passed, which is still 0 for a
            // contact that has not been saved.
            if (iCustomerID > 0)
            {
                objContact.CustomerID = iCustomerID;
                objContact.WebFeatures.InitCustomerContact(_lContactID, iCustomerID);
            }
            return objContact;
        }

        public CoTMDevice CreateTMDevice()
        {
            return new CoTMDevice();
        }

        //------------------------------------------------------------
        // Load()
        //------------------------------------------------------------
        /// <summary>
        /// Loads a CCMContact object from the database.
        /// </summary>
        public void Load(int lContactID)
        {
            // Fills the scalar fields of one contact; the child collections are not touched here
            // and load later through their properties.
            DG.DB.Results resQuery = null;
            string sQuery = string.Empty;

            //Get query
            sQuery = "SELECT c.* "
                + "FROM CMContacts c "
                + "  WHERE c.ContactID = " + lContactID.ToString() + "; ";

            // An ID of 0 or below runs no query and leaves every field as it was; CloseResults
            // runs whether or not GetResults succeeded.
            if (lContactID > 0)
            {
                //Do query
                if (DG.DB.Connection.GetResults(sQuery, out resQuery))
                {
                    _lContactID = resQuery.FieldValueInt("ContactID");
                    ContactNumber = resQuery.FieldValueString("ContactNumber");
                    LastName = resQuery.FieldValueString("LastName");
                    FirstName = resQuery.FieldValueString("FirstName");
                    MiddleName = resQuery.FieldValueString("MiddleName");
                    PrefName = resQuery.FieldValueString("PrefName");
                    // PrefFullName, Phone1, Fax and Email are written through their backing fields
                    // so that loading does not set the dirty flag that triggers the copy to other
                    // tables.
                    _strPrefFullName = resQuery.FieldValueString("PrefFullName");
                    Attention = resQuery.FieldValueString("Attn");
                    Address = resQuery.FieldValueString("Address");
                    City = resQuery.FieldValueString("City");
                    State = resQuery.FieldValueString("State");
                    Zip = resQuery.FieldValueString("Zip");
                    Country = resQuery.FieldValueString("Country");
                    _strPhone1 = resQuery.FieldValueString("Phone1");
                    Phone2 = resQuery.FieldValueString("Phone2");
                    _strFax = resQuery.FieldValueString("Fax");
                    _strEmail = resQuery.FieldValueString("Email");
                    // The primary address is stored in its own column, and AllEmails holds primary
                    // plus others, so the primary is removed again here to rebuild OtherEmails.
                    LoadOtherEmailsFromAll(_strEmail, resQuery.FieldValueString("AllEmails"));
                    _strWebLogin = resQuery.NZFieldValueString("WebLogin");
                    Active = resQuery.FieldValueBool("Active");
                    EinfoEnabled = resQuery.FieldValueBool("EinfoEnabled");
                    SalesRepID = resQuery.NZFieldValueInt("SalesRepID");
                    Remarks = resQuery.FieldValueString("Remarks");
                    PreferedContactMethodID = resQuery.NZFieldValueInt("PreferedContactMethodID");
                    EmailType = resQuery.NZFieldValueForceInt("EmailType");
                    IncludeMeterInstructions = resQuery.NZFieldValueBool("IncludeMeterInstructions");
                    IncludeEquipmentRemarksInCommunication = resQuery.FieldValueBool("IncludeEquipRemarksInCommunication");
                    SendShippingConfirmations = resQuery.FieldValueBool("SendShippingConfirmations");
                    NoteID = resQuery.NZFieldValueInt("NoteID");
                    NoteFlag = resQuery.FieldValueInt("NoteFlag");
                    // The stored value is decrypted according to its stored encryption type, or
                    // used as is when that type is 0.
                    LoadWebPass(resQuery.NZFieldValueString("WebPass"), resQuery.NZFieldValueForceInt("WebPassEncType"));
                    _HideDuplicateWarning = resQuery.NZFieldValueBool("HideDuplicateWarning");
                }

                //Close results
                DG.DB.Connection.CloseResults(resQuery);
            }
        }

        //------------------------------------------------------------
        // LoadCategories()
        //------------------------------------------------------------
        /// <summary>
        /// Loads Contact categories from the database.
        /// </summary>
        public void LoadCategories()
        {
            // Appends every category linked to this contact to _objCategories, which must already
            // exist; the Categories getter creates it before calling. The collection is not
            // cleared first, so a second call adds the same categories again.
            DG.DB.Results resQuery = null;
            string sQuery = string.Empty;
            CoCMCategory objCategory = null;

            //Get query
            sQuery = "SELECT c.* "
                + "FROM CMContactCategory cc, CMCategories c "
                + "WHERE cc.CategoryID = c.CategoryID "
                + "  AND cc.ContactID = " + _lContactID.ToString();

            //Do query
            if (DG.DB.Connection.GetResults(sQuery, out resQuery))
            {
                //Loop through results
                while (resQuery.HasMoreRecords())
                {
                    objCategory = CreateContactCategory();
                    objCategory.CategoryID = resQuery.FieldValueInt("CategoryID");
                    objCategory.Category = resQuery.FieldValueString("Category");
                    objCategory.Description = DG.Utils.Obsolete.Conversion.ConvertNull.Zns(resQuery.FieldValueString("Description"));
                    objCategory.Active = resQuery.FieldValueBool("Active");
                    // The local reference is cleared after each Add so that the next loop pass
                    // builds a new object.
                    _objCategories.Add(objCategory);
                    objCategory = null;

                    resQuery.MoveNext();
                }
            }

            //Close results
            DG.DB.Connection.CloseResults(resQuery);
        }

        /// <summary>
        /// Fills the web feature rights of the customer links already in _objCustomerContacts, so
        /// it has to run after they are added; LoadCustomerContacts calls it last.
        /// </summary>
        private void LoadCustomerContactWebRights()
        {
            #region CTE
            // The outer batch first builds a bracketed column list, one Description_FeatureID name
            // per row of WebFeatures with spaces removed, and then runs a dynamic PIVOT that gives
            // one row per linked customer and one column per feature. FeatureID is used as a bit:
            // HasFeature is 1 when the contact's WebFeatures mask has the bit, 0 when only the
            // customer's feature mask has it, and -1 otherwise. Example: mask 5 with FeatureID 4
            // gives 5 & 4 = 4, so 1; with FeatureID 2 it gives 0, so the result is 0 if the
            // customer has bit 2 and -1 if not.
            string query = @"
DECLARE @Columns VARCHAR(8000)
SELECT @Columns = REPLACE(COALESCE(@Columns + ',[' + Description + '_' + LTRIM(STR(FeatureID)) + ']', '[' + Description + '_' + LTRIM(STR(FeatureID)) + ']'), ' ', '')
FROM    WebFeatures

DECLARE @Query VARCHAR(8000)
SELECT @Query = '

DECLARE @ContactID INT
SELECT	@ContactID=[@ContactID]

;WITH Fs AS (
SELECT DISTINCT
	cu.CustomerID,
    cc.WebFeatures,
	cu.CustomerNumber,
	cu.CustomerName,
	REPLACE(f.[Description], '' '', '''') + ''_'' + LTRIM(STR(f.FeatureID)) AS [FeatureKey],
	CASE WHEN (cc.WebFeatures & f.FeatureID) > 0 THEN 1 ELSE CASE WHEN (cf.Features & f.FeatureID) > 0 THEN 0 ELSE -1 END END AS HasFeature
FROM WebFeatures f, ARCustomerContact cc
	LEFT JOIN WebARCustomerFeatures cf ON cf.CustomerID = cc.CustomerID
    INNER JOIN ARCustomers cu ON cu.CustomerID = cc.CustomerID
WHERE cc.ContactID = @ContactID )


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
EXECUTE(@Query)";
            #endregion
            DG.DB.SQLString webFeatureSQL = new DG.DB.SQLString();
            webFeatureSQL.Append(query);
            // Fills the [@ContactID] placeholder, which sits inside the dynamic text and so ends
            // up in the batch that EXECUTE runs.
            webFeatureSQL.addInt("@ContactID", _lContactID);

            DG.DB.Results results = null;
            if (DG.DB.Connection.ExecuteSQLStringWithRs(webFeatureSQL, out results))
            {
                while (results.HasMoreRecords())
                {
                    var customerID = results.FieldValueInt("CustomerID");
                    // Each result row goes to every link with the same CustomerID; links without a
                    // matching row keep their feature state unchanged.
                    for (int ctrl = 0; ctrl < _objCustomerContacts.Count; ctrl++)
                    {
                        if (_objCustomerContacts[ctrl].CustomerID == customerID)
                        {
                            // Each row starts with the four non-pivoted columns CustomerID,
                            // WebFeatures, CustomerNumber and CustomerName, followed by the
                            // feature columns; the 4 passed here equals that count, so it must
                            // change with any change to the Fs column list.
                            _objCustomerContacts[ctrl].WebFeatures.InitRs(results, 4);
                        }
                    }
                    results.MoveNext();
                }
            }

            //Close results
            DG.DB.Connection.CloseResults(results);
        }

        //------------------------------------------------------------
        // LoadCustomerContacts()
        //------------------------------------------------------------
        /// <summary>
        /// Loads a iCustomerContacts object from the database.
        /// </summary>
        public void LoadCustomerContacts()
        {
            // Appends one CoARCustomerContact per ARCustomerContact row of this contact, then
            // loads their web rights. Like LoadCategories, it expects the collection to exist
            // already and does not clear it first.
            DG.DB.Results resQuery = null;
            CoARCustomerContact objContact = null;
            DG.DB.SQLString sqlQuery = new DG.DB.SQLString();

            //Get query
            sqlQuery.Append(@"
SELECT c.*, ct.*, cc.WebFeatures,
CASE WHEN (c.CustomerID = c.LocationID) THEN 1 ELSE 0 END AS IsParent
FROM ARCustomerContact cc
    INNER JOIN ARCustomers c ON cc.CustomerID = c.CustomerID 
    LEFT JOIN CMContactTypes ct ON cc.ContactTypeID = ct.ContactTypeID 
WHERE cc.ContactID = [@ContactID]");
            // The contact type is left-joined, so a link with no type still loads, and the NZ
            // reads below handle its empty type columns.
            sqlQuery.addInt("@ContactID", _lContactID);

            //Do query
            if (DG.DB.Connection.ExecuteSQLStringWithRs(sqlQuery, out resQuery))
            {
                //Loop through results
                while (resQuery.HasMoreRecords())
                {
                    // The parameterless overload is used, so no web feature set-up runs here; the
                    // rights are filled afterwards by LoadCustomerContactWebRights.
                    objContact = CreateCustomerContact();
                    objContact.CustomerID = resQuery.FieldValueInt("CustomerID");
                    objContact.CustomerNumber = DG.Utils.Obsolete.Conversion.ConvertNull.Zns(resQuery.FieldValueString("CustomerNumber"));
                    objContact.CustomerName = DG.Utils.Obsolete.Conversion.ConvertNull.Zns(resQuery.FieldValueString("CustomerName"));
                    objContact.Prospect = resQuery.FieldValueBool("Prospect");
                    objContact.CustomerCity = DG.Utils.Obsolete.Conversion.ConvertNull.Zns(resQuery.FieldValueString("City"));
                    objContact.CustomerState = DG.Utils.Obsolete.Conversion.ConvertNull.Zns(resQuery.FieldValueString("State"));
                    objContact.ContactTypeID = resQuery.NZFieldValueInt("ContactTypeID");
                    objContact.ContactType = resQuery.NZFieldValueString("ContactType");
                    objContact.ContactDesc = resQuery.NZFieldValueString("Description");

                    // IsParent comes from the query: 1 when the customer's CustomerID equals its
                    // LocationID.
                    objContact.IsParent = resQuery.FieldValueBool("IsParent");

                    _objCustomerContacts.Add(objContact);
                    objContact = null;

                    resQuery.MoveNext();
                }
            }

            //Close results
            DG.DB.Connection.CloseResults(resQuery);

            // Called after the results are closed and the collection is filled, because it matches
            // result rows to links by CustomerID.
            LoadCustomerContactWebRights();
        }

        //------------------------------------------------------------
        // LoadDevices()
        //------------------------------------------------------------
        /// <summary>
        /// Loads the contact's devices from the database.
        /// </summary>
        public void LoadDevices()
        {
            // Devices whose DeviceTypeID has no row in TMDeviceTypes are dropped by the inner join
            // and will therefore be missing from a later Save as well.
            DG.DB.Results resQuery = null;
            string sQuery = string.Empty;
            CoTMDevice objDevice = null;

            //Get query
            sQuery = "SELECT d.*, DeviceTypeDescription = dt.Description "
                + "FROM TMDevices d, TMDeviceTypes dt "
                + "WHERE d.DeviceTypeID = dt.DeviceTypeID "
                + "  AND d.ContactID = " + _lContactID.ToString();

            //Do query
            if (DG.DB.Connection.GetResults(sQuery, out resQuery))
            {
                //Loop through results
                while (resQuery.HasMoreRecords())
                {
                    objDevice = CreateTMDevice();
                    objDevice.Description = resQuery.FieldValueString("Description");
                    objDevice.DefaultDevice = resQuery.FieldValueBool("DefaultDevice");
                    objDevice.Identification = resQuery.FieldValueString("Identification");
                    objDevice.DeviceTypeID = resQuery.FieldValueInt("DeviceTypeID");
                    objDevice.DeviceTypeDescription = resQuery.FieldValueString("DeviceTypeDescription");
                    _objDevices.Add(objDevice);
                    objDevice = null;

                    resQuery.MoveNext();
                }
            }

            //Close results
            DG.DB.Connection.CloseResults(resQuery);
        }

        /// <summary>
        /// Throws InformationalException when any other contact's Email column contains the
        /// address, and returns quietly otherwise or when the address is blank.
        /// </summary>
        public static void EmailUniqueCheck(string sEmailAddress, int iContactID)
        {
            DG.DB.SQLString sqlQuery = new DG.DB.SQLString();
            if (!string.IsNullOrEmpty(sEmailAddress.Trim()))
            {
                // Spaces are removed from the stored column before comparing. A match is either
                // the whole value, the address at the start followed by a line break, comma or
                // semicolon, or the address right after one of those separators anywhere in the
                // value. The contact's own ID is excluded, so re-saving it does not conflict with
                // itself.
                sqlQuery.Append(@"
SELECT COUNT(cm.ContactID) 
FROM CMContacts cm 
WHERE ContactID <> [@ContactID] 
	AND (
            REPLACE(cm.Email, ' ', '') = [@Email]
            OR REPLACE(cm.Email, ' ', '') LIKE [@Email] + '
%'
            OR REPLACE(cm.Email, ' ', '') LIKE [@Email] + ',%'
            OR REPLACE(cm.Email, ' ', '') LIKE [@Email] + ';%'
            OR REPLACE(cm.Email, ' ', '') LIKE '%
' + [@Email] + '%'
            OR REPLACE(cm.Email, ' ', '') LIKE '%,' + [@Email] + '%'
            OR REPLACE(cm.Email, ' ', '') LIKE '%;' + [@Email] + '%'            
		)
");
                sqlQuery.addString("@Email", sEmailAddress);
                sqlQuery.addInt("@ContactID", iContactID);

                // Any count above zero means the address is in use and stops the caller with the
                // localized message.
                if (DG.DB.Connection.GetSingleDBValueInt(sqlQuery.getSQLString()) > 0)
                {
                    throw new DG.Exceptions.InformationalException(DG.Resources.Strings.MessageStringGet(ME_NAME, "EmailAddress_@Address_IsInUseWebAccountInvalid", new object[] { sEmailAddress }));
                }
            }
        }

        /// <summary>
        /// The uniqueness check runs only when a web password is held, since the email then also
        /// serves as the web login.
        /// </summary>
        public void Validate()
        {
            if (!string.IsNullOrEmpty(_sWebPass.Trim()))
            {
                // line of best defense, throws InformationException if there is a web account present for the email address configured
                EmailUniqueCheck(_strEmail, _lContactID);
            }
        }



        //------------------------------------------------------------
        // Save()
        //------------------------------------------------------------
        /// <summary>
        /// Saves Contact object to the database.
        /// </summary>
        public void Save()
        {
            // Validate and the rights check run before the transaction opens, so both can throw
            // without leaving anything to roll back. The row is written first, then the copies in
            // other tables, then each loaded child collection. The object receives its new ID only
            // after all of this succeeds, just before the commit; if any step throws, the object
            // keeps ID 0 and the finally block rolls back.
            bool fInTransaction = false;
            try
            {
                // Runs before any database write, so a duplicate web login stops the whole save.
                Validate();

                int lContactID = 0;
                DG.DB.SQLStatement sqlStatement = null;

                //Check rights
                if (_lContactID == 0)
                    DG.DB.Utils.Core.CheckRights("CMContacts", DG.DB.Utils.Core.CO_RIGHTS_ENUM.CO_ADD);
                else
                    DG.DB.Utils.Core.CheckRights("CMContacts", DG.DB.Utils.Core.CO_RIGHTS_ENUM.CO_EDIT);

                //Create SQLStatement
                sqlStatement = new DG.DB.SQLStatement();
                // The column list is the same for insert and update; only the insert adds
                // ContactID, NoteFlag, CreatorID and CreateDate below, so an update leaves
                // NoteFlag as it is in the database.
                sqlStatement.Reset("CMContacts");
                sqlStatement.addString("ContactNumber", ContactNumber);
                sqlStatement.addString("LastName", LastName);
                sqlStatement.addString("FirstName", FirstName);
                sqlStatement.addString("MiddleName", MiddleName);
                sqlStatement.addString("PrefName", PrefName);
                sqlStatement.addString("PrefFullName", PrefFullName);
                sqlStatement.addString("Attn", Attention);
                sqlStatement.addString("Address", Address);
                sqlStatement.addString("City", City);
                sqlStatement.addString("State", State);
                sqlStatement.addString("Zip", Zip);
                sqlStatement.addString("Country", Country);
                sqlStatement.addString("Phone1", Phone1);
                sqlStatement.addString("Phone2", Phone2);
                sqlStatement.addString("Fax", Fax);
                //Sanitize the email field before writing changes to it into the meta-field
                sqlStatement.addString("Email", _strEmail.Trim().Replace(",", "").Replace(";", ""));

                // Reading WebPassEnc updates _iWebPassEncType, which the next line writes.
                sqlStatement.addString("WebPass", WebPassEnc);
                sqlStatement.addInt("WebPassEncType", _iWebPassEncType);
                sqlStatement.addZNInt("SalesRepID", SalesRepID);
                sqlStatement.addBool("Active", Active);
                sqlStatement.addBool("EinfoEnabled", EinfoEnabled);
                sqlStatement.addString("Remarks", Remarks);
                sqlStatement.addZNInt("NoteID", NoteID);
                sqlStatement.addZNInt("PreferedContactMethodID", PreferedContactMethodID);
                sqlStatement.addInt("EmailType", EmailType);
                sqlStatement.addBool("IncludeMeterInstructions", IncludeMeterInstructions);
                sqlStatement.addBool("IncludeEquipRemarksInCommunication", IncludeEquipmentRemarksInCommunication);
                sqlStatement.addBool("SendShippingConfirmations", SendShippingConfirmations);
                sqlStatement.addString("UpdatorID", DG.Environment.Common.AppUserName);
                sqlStatement.addString("AllEmails", AllEmails);
                sqlStatement.addPreparedString("LastUpdate", "GETDATE()");
                sqlStatement.addBool("HideDuplicateWarning", _HideDuplicateWarning);


                //do in trans
                DG.DB.Connection.BeginTrans("CoCMContact.Save", ref fInTransaction);

                //Find update or create field
                if (_lContactID == 0)
                {
                    //Get new ID
                    lContactID = DG.DB.Utils.Core.GetCounter("CMContacts", "ContactID");

                    // The new ID comes from GetCounter inside the transaction and is kept in the
                    // local lContactID, which the child tables below use.
                    sqlStatement.addInt("ContactID", lContactID);
                    sqlStatement.addInt("NoteFlag", NoteFlag);
                    //auto field
                    sqlStatement.addString("CreatorID", DG.Environment.Common.AppUserName);
                    sqlStatement.addPreparedString("CreateDate", "GETDATE()");

                    //Do statement
                    DG.DB.Connection.ExecuteStatement(sqlStatement, DG.DB.SQLStatement.StatementType.CO_INSERT, false);
                }
                else
                {
                    // For an existing contact the update is limited to its own ID.
                    lContactID = _lContactID;

                    sqlStatement.Where.Append("ContactID = [@ContactID]");
                    sqlStatement.Where.addInt("@ContactID", _lContactID);

                    //Do statement
                    DG.DB.Connection.ExecuteStatement(sqlStatement, DG.DB.SQLStatement.StatementType.CO_UPDATE);
                }


                //Save the denormalized copy on all child records.
                string sqlBigCheese = string.Empty;
                // Runs only for a contact that existed before this save and whose name, phone, fax
                // or email changed; a new contact has no rows in other tables pointing at it yet.
                if (_lContactID != 0 && _bPrefFullNamePhoneFaxEmailIsDirty)
                {
                    //equipments shipping contact
                    sqlStatement.Reset("SCEquipments");
                    sqlStatement.addString("Contact", PrefFullName);
                    sqlStatement.addString("ContactFax", Fax);
                    sqlStatement.addString("ContactPhone", Phone1);
                    sqlStatement.Where.Append("EquipmentContactID = [@EquipmentContactID]");
                    sqlStatement.Where.addInt("@EquipmentContactID", _lContactID);
                    // The five UPDATE statements are joined with ";" and sent as one batch inside
                    // the transaction.
                    sqlBigCheese = sqlStatement.getUpdateStatement();

                    //equipments decision maker contact
                    sqlStatement.Reset("SCEquipments");
                    sqlStatement.addString("DecisionMaker", PrefFullName);
                    sqlStatement.addString("DecisionMakerFax", Fax);
                    sqlStatement.addString("DecisionMakerPhone", Phone1);
                    sqlStatement.Where.Append("DecisionContactID = [@DecisionContactID]");
                    sqlStatement.Where.addInt("@DecisionContactID", _lContactID);
                    sqlBigCheese = sqlBigCheese + ";" + sqlStatement.getUpdateStatement();

                    //Contracts contact
                    sqlStatement.Reset("SCContracts");
                    sqlStatement.addString("Contact", PrefFullName);
                    sqlStatement.addString("Fax", Fax);
                    sqlStatement.addString("Phone", Phone1);
                    sqlStatement.Where.Append("ContactID = [@ContactID]");
                    sqlStatement.Where.addInt("@ContactID", _lContactID);
                    sqlBigCheese = sqlBigCheese + ";" + sqlStatement.getUpdateStatement();

                    //Vendors contact
                    sqlStatement.Reset("APVendors");
                    sqlStatement.addString("Contact", PrefFullName);
                    sqlStatement.addString("Fax", Fax);
                    sqlStatement.addString("Phone", Phone1);
                    sqlStatement.addString("Email", _strEmail);
                    sqlStatement.Where.Append("ContactID = [@ContactID]");
                    sqlStatement.Where.addInt("@ContactID", _lContactID);
                    sqlBigCheese = sqlBigCheese + ";" + sqlStatement.getUpdateStatement();

                    //Vendors purchase contact
                    sqlStatement.Reset("APVendors");
                    sqlStatement.addString("PurchaseContact", PrefFullName);
                    sqlStatement.addString("PurchaseFax", Fax);
                    sqlStatement.addString("PurchasePhone", Phone1);
                    sqlStatement.addString("PurchaseEmail", _strEmail);
                    sqlStatement.Where.Append("PurchaseContactID = [@ContactID]");
                    sqlStatement.Where.addInt("@ContactID", _lContactID);
                    sqlBigCheese = sqlBigCheese + ";" + sqlStatement.getUpdateStatement();

                    // The batch covers two contact roles on SCEquipments, the contact on
                    // SCContracts, and the regular and purchase contacts on APVendors; only
                    // APVendors also receives the email.
                    DG.DB.Connection.Execute(sqlBigCheese);
                }


                //Save Categories
                if (_objCategories != null)
                {
                    //Delete categories
                    sqlStatement.Reset("CMContactCategory");
                    // Each loaded collection is saved by deleting all of this contact's rows and
                    // inserting the current items, so an empty loaded collection removes every
                    // link.
                    sqlStatement.Where.Append("ContactID=[@ContactID]");
                    sqlStatement.Where.addInt("@ContactID", lContactID);
                    DG.DB.Connection.ExecuteStatement(sqlStatement, DG.DB.SQLStatement.StatementType.CO_DELETE);

                    // Only ContactID and CategoryID are written; the other category fields stay in
                    // CMCategories.
                    for (int iX = 0; iX < _objCategories.Count; iX++)
                    {
                        sqlStatement.Reset("CMContactCategory");
                        sqlStatement.addInt("ContactID", lContactID);
                        sqlStatement.addInt("CategoryID", _objCategories[iX].CategoryID);
                        //auto fields
                        sqlStatement.addString("CreatorID", DG.Environment.Common.AppUserName);
                        sqlStatement.addString("UpdatorID", DG.Environment.Common.AppUserName);

                        //Do statement
                        DG.DB.Connection.ExecuteStatement(sqlStatement, DG.DB.SQLStatement.StatementType.CO_INSERT, false);
                    }
                }


                //Save Customer Contacts
                if (_objCustomerContacts != null)
                {
                    //Delete customer contacts
                    sqlStatement.Reset("ARCustomerContact");
                    // Same delete-and-reinsert for customer links; ContactTypeID goes through
                    // addZNInt.
                    sqlStatement.Where.Append("ContactID=[@ContactID]");
                    sqlStatement.Where.addInt("@ContactID", lContactID);
                    DG.DB.Connection.ExecuteStatement(sqlStatement, DG.DB.SQLStatement.StatementType.CO_DELETE);

                    //Regenerate Contacts
                    for (int iX = 0; iX < _objCustomerContacts.Count; iX++)
                    {
                        sqlStatement.Reset("ARCustomerContact");
                        sqlStatement.addInt("ContactID", lContactID);
                        sqlStatement.addInt("CustomerID", _objCustomerContacts[iX].CustomerID);
                        sqlStatement.addZNInt("ContactTypeID", _objCustomerContacts[iX].ContactTypeID);

                        //Einfo Master is on -> grant all selected features
                        if (EinfoEnabled)
                        {
                            // With EinfoEnabled on, each link keeps its own feature bit mask.
                            sqlStatement.addInt("WebFeatures", _objCustomerContacts[iX].WebFeatures.FeaturesMask);
                        }
                        //Einfo Master is off -> no features
                        else
                        {
                            // With EinfoEnabled off, every link is stored with mask 0, which drops
                            // its per-customer selections.
                            sqlStatement.addInt("WebFeatures", 0);
                        }

                        //auto fields
                        sqlStatement.addString("CreatorID", DG.Environment.Common.AppUserName);
                        sqlStatement.addString("UpdatorID", DG.Environment.Common.AppUserName);


                        //Do statement
                        DG.DB.Connection.ExecuteStatement(sqlStatement, DG.DB.SQLStatement.StatementType.CO_INSERT, false);
                    }
                }


                //Save TM Devices
                if (_objDevices != null)
                {
                    //Delete TM devices
                    sqlStatement.Reset("TMDevices");
                    sqlStatement.Where.Append("ContactID=[@ContactID]");
                    sqlStatement.Where.addInt("@ContactID", lContactID);
                    // Same delete-and-reinsert for devices.
                    DG.DB.Connection.ExecuteStatement(sqlStatement, DG.DB.SQLStatement.StatementType.CO_DELETE);

                    //Regenerate TM devices
                    for (int iX = 0; iX < _objDevices.Count; iX++)
                    {
                        sqlStatement.Reset("TMDevices");
                        sqlStatement.addInt("ContactID", lContactID);
                        sqlStatement.addString("Description", _objDevices[iX].Description);
                        sqlStatement.addBool("DefaultDevice", _objDevices[iX].DefaultDevice);
                        sqlStatement.addString("Identification", _objDevices[iX].Identification);
                        sqlStatement.addInt("DeviceTypeID", _objDevices[iX].DeviceTypeID);
                        // AgentID is written as 0 through addZNInt for each device.
                        sqlStatement.addZNInt("AgentID", 0);
                        //auto fields
                        sqlStatement.addString("CreatorID", DG.Environment.Common.AppUserName);
                        sqlStatement.addString("UpdatorID", DG.Environment.Common.AppUserName);


                        //Do statement
                        DG.DB.Connection.ExecuteStatement(sqlStatement, DG.DB.SQLStatement.StatementType.CO_INSERT, false);
                    }
                }


                //back to object
                if (_lContactID == 0)
                    _lContactID = lContactID;


                //commit
                DG.DB.Connection.CommitTrans("CoCMContact.Save", ref fInTransaction);

            }
            finally
            {
                //Rollback if there is a problem
                if (fInTransaction == true)
                    DG.DB.Connection.RollbackTrans("CoCMContact.Save", fInTransaction);
            }
        }

        //------------------------------------------------------------
        // Delete()
        //------------------------------------------------------------
        /// <summary>
        /// Deletes a Contact and its related records from the database.
        /// </summary>
        public void Delete(int lContactID)
        {
            // Deletes a contact by ID inside one transaction; it does not use or change this
            // object's fields. Child rows in CMContactCategory, ARCustomerContact, ICJobContacts
            // and TMDevices go first and the CMContacts row last, and a failure at any step rolls
            // back all of them.
            bool fInTransaction = false;
            string sQuery = string.Empty;

            try
            {
                //check rights
                DG.DB.Utils.Core.CheckRights("CMContacts", DG.DB.Utils.Core.CO_RIGHTS_ENUM.CO_DELETE);

                //do in trans
                DG.DB.Connection.BeginTrans("CoCMContact.Delete", ref fInTransaction);

                //Delete categories first
                sQuery = "DELETE CMContactCategory WHERE ContactID = " + lContactID.ToString();
                // Each statement is built from the integer ID and run as it is.
                DG.DB.Connection.Execute(sQuery);

                //Delete customer contacts
                sQuery = "DELETE ARCustomerContact WHERE ContactID = " + lContactID.ToString();
                DG.DB.Connection.Execute(sQuery);

                //Delete job contacts
                sQuery = "DELETE ICJobContacts WHERE ContactID = " + lContactID.ToString();
                DG.DB.Connection.Execute(sQuery);

                //Delete TM devices
                sQuery = "DELETE TMDevices WHERE ContactID = " + lContactID.ToString();
                DG.DB.Connection.Execute(sQuery);

                //Delete contact
                sQuery = "DELETE CMContacts WHERE ContactID = " + lContactID.ToString();
                // The contact row is removed after its children, so rows that point at it are gone
                // first.
                DG.DB.Connection.Execute(sQuery);

                //commit
                DG.DB.Connection.CommitTrans("CoCMContact.Delete", ref fInTransaction);
            }
            finally
            {
                //Rollback if there is a problem
                if (fInTransaction == true)
                    DG.DB.Connection.RollbackTrans("CoCMContact.Delete", fInTransaction);
            }

        }

        #region Merge

        // -------------------------------------------------------
        // Merge
        // -------------------------------------------------------
        /// <summary>
        /// Merge Method for Contacts
        /// </summary>
        /// <param name="lMergeID">Merge the Item</param>
        /// <param name="lMergeIntoID">With the Item</param>
        /// <param name="bVerifyMode">True to verify results.</param>
        /// <param name="oResultSet">Returns number of records affected by merge operation.</param>
        /// <param name="nErrSeverity">Returns severity of error, if one exists.</param>
        public bool Merge(
            int lMergeID,
            int lMergeIntoID,
            bool bVerifyMode,
            ref DG.DB.Results oResultSet,
            ref int nErrSeverity
        )
        {
            // local vars
            bool bStatus = false;
            // As in Save and Delete, the finally block rolls back whenever the flag is still true,
            // that is when the procedure or anything before the commit threw.
            bool fInTransaction = false;
            DG.DB.Command oCmd = null;


            try
            {
                // Init
                bStatus = false;

                // do in trans
                DG.DB.Connection.BeginTrans("CoCMContact.Merge", ref fInTransaction);

                // Init
                oCmd = new DG.DB.Command();
                // The procedure is registered with 5 parameters, matching the five added below.
                oCmd.SetProcedure("CM_Contacts_Merge", 5);
                oCmd.AddID("@vi_MergeID", lMergeID);
                oCmd.AddID("@vi_MergeIntoID", lMergeIntoID);
                oCmd.AddBool("@vb_VerifyMode", bVerifyMode);
                oCmd.AddString("@vs_User", DG.Environment.Common.AppUserName, 10);
                // The caller's nErrSeverity is passed as the output parameter's starting value,
                // and the value the procedure returns is read back after execution.
                oCmd.AddInt("@ri_Msg_Severity", nErrSeverity, DG.DB.Command.ParameterDirection.CO_OUTPUT_PARAMETER);

                // The result set is handed to the caller through oResultSet and is not closed
                // here.
                DG.DB.Connection.ExecuteCommandWithRs(oCmd, out oResultSet);

                // Return the severity
                nErrSeverity = oCmd.NZParameterInt("@ri_Msg_Severity");

                // Results
                if (bVerifyMode)
                {
                    // In verify mode success means the procedure returned no rows.
                    bStatus = (oResultSet.HasMoreRecords() == false);
                }
                else
                {
                    // In a real merge, success means either no rows returned or a severity other
                    // than 1. Example: rows returned with severity 1 give false, while rows
                    // returned with severity 2 give true.
                    bStatus = (oResultSet.HasMoreRecords() == false) || (nErrSeverity != 1);
                }

                // Done
                oCmd = null;

                // commit
                DG.DB.Connection.CommitTrans("CoCMContact.Merge", ref fInTransaction);

            }

            finally
            {
                // Rollback if there is a problem
                if (fInTransaction == true)
                    DG.DB.Connection.RollbackTrans("CoCMContact.Merge", fInTransaction);
            }

            // Done
            return bStatus;
        }

        #endregion

        #region Object Handel
        /// <summary>
        /// gets ContactID for a Contact
        /// </summary>
        /// <param name="sContactID"></param>
        /// <returns></returns>
        public static int GetIdForNumber(string sContactID)
        {
            // Looks a contact up by its ContactNumber; the parameter name says ID, but it holds
            // the number.
            DG.DB.Results resQuery = null;

            try
            {
                DG.DB.SQLString sQuery = new DG.DB.SQLString();

                //build query
                sQuery.Append(" SELECT ContactID ");
                sQuery.Append(" FROM CMContacts ");
                sQuery.Append(" WHERE ContactNumber = [@ContactNumber]");

                sQuery.addString("@ContactNumber", sContactID);

                if (DG.DB.Connection.ExecuteSQLStringWithRs(sQuery, out resQuery))
                {
                    // Only the first matching row is read.
                    return resQuery.FieldValueID("ContactID");
                }
                else
                {
                    // IDNull is returned whenever the query does not succeed; CloseResults in the
                    // finally block still runs after either return.
                    return DG.DB.Utils.Basic.IDNull;
                }
            }
            finally
            {
                //close rs
                DG.DB.Connection.CloseResults(resQuery);
            }
        }

        /// <summary>
        /// gets ContactMethodID for a Contact Method
        /// </summary>
        /// <param name="sContactMethodID"></param>
        /// <returns></returns>
        public static int GetIdForContactMethod(string sContactMethodID)
        {
            // Looks up the ID of a contact method by its ContactMethod text; the parameter holds
            // that text.
            DG.DB.Results resQuery = null;

            try
            {
                DG.DB.SQLString sQuery = new DG.DB.SQLString();

                //build query
                sQuery.Append(" SELECT ContactMethodID ");
                sQuery.Append(" FROM CMContactMethods ");
                sQuery.Append(" WHERE ContactMethod = [@ContactMethod]");

                sQuery.addString("@ContactMethod", sContactMethodID);

                if (DG.DB.Connection.ExecuteSQLStringWithRs(sQuery, out resQuery))
                {
                    // Only the first matching row is read; as above, IDNull is returned whenever
                    // the query does not succeed.
                    return resQuery.FieldValueID("ContactMethodID");
                }
                else
                {
                    return DG.DB.Utils.Basic.IDNull;
                }
            }
            finally
            {
                //close rs
                DG.DB.Connection.CloseResults(resQuery);
            }
        }


        /// <summary>
        /// Gets the query for seek 
        /// </summary>
        /// <param name="bNoResults"></param>
        /// <returns></returns>
        public static string GetQuery(bool bNoResults)
        {
            // Builds the seek list query with one row per customer link; a contact with no links
            // appears once, with the customer columns null.
            System.Text.StringBuilder strQuery = new System.Text.StringBuilder();

            // UseCustomerAddress is 1 only when all five address fields equal the linked
            // customer's; a null on either side makes the comparison not true, so the result is 0.
            strQuery.Append(@"
SELECT ContactNumber = c.ContactNumber, LastName = c.LastName, FirstName = c.FirstName, MiddleName = c.MiddleName,
CustomerNumber = cust.CustomerNumber, JobTitle = ct.ContactType, 
UseCustomerAddress = CASE WHEN c.Address = cust.Address AND c.City = cust.City AND c.State = cust.State AND c.Zip = cust.Zip AND c.Country = cust.Country THEN CAST(1 AS BIT) ELSE CAST(0 AS BIT) end, 
Preferred_Method = cmd.ContactMethod, c.Address, c.City, c.State, c.Zip, c.Country, c.Phone1, c.Phone2, c.Fax, c.Email, c.Active, c.EinfoEnabled, SalesRep = a.AgentNumber
FROM CMContacts c
     LEFT JOIN ARCustomerContact cc ON cc.ContactID = c.ContactID
     LEFT JOIN CMContactTypes ct ON ct.ContactTypeID = cc.ContactTypeID
     LEFT JOIN ARCustomers cust ON cust.CustomerID = cc.CustomerID
     LEFT JOIN ShAgents a ON c.SalesRepID = a.AgentID 
     LEFT JOIN CMContactMethods cmd ON cmd.ContactMethodID = c.PreferedContactMethodID ");

            if (bNoResults)
            {
                // ContactID -1 matches nothing, so the query returns the column layout with no
                // rows.
                strQuery.Append(" WHERE c.ContactID = -1 ");
            }
            strQuery.Append(" ORDER BY ContactNumber ");

            return strQuery.ToString();
        }

        #endregion


        /// <summary>
        /// Shown to callers so they can skip the duplicate warning; the value is saved with the
        /// contact.
        /// </summary>
        public bool HideDuplicateWarning { get { return this._HideDuplicateWarning; } set { _HideDuplicateWarning = value; } }

        /// <summary>
        /// Returns a localized warning when another contact has the same non-empty email and also
        /// the same phone digits or last name, and "" otherwise. contactID is excluded from the
        /// search, so editing a contact does not match it against itself.
        /// </summary>
        public static string CheckForDuplicates(string email, string phone, string lastName, int contactID = 0)
        {
            DG.DB.SQLString sqlCheckForDuplicates = new DG.DB.SQLString();
            DG.DB.Results rsCheckForDuplicates = null;
            bool bHasPhone = false;
            bool bHasLastName = false;
            var duplicateWarning = "";
            // Only digits are compared. Example: "(555) 123-4567" becomes "5551234567", which the
            // query compares with the digits extracted from each stored Phone1.
            string parsedPhone = Regex.Replace(phone, "[^0-9]", "");

            // Email must match in every candidate, so every warning below names Email as one of
            // the fields.
            sqlCheckForDuplicates.Append("SELECT ContactID, ContactNumber, LastName, Email, Phone1 FROM CMContacts WHERE Email <> '' AND Email = [@Email] AND ([dbo].[f_ExtractDigitsFromString](Phone1) = [@Phone1] OR LastName = [@LastName])");
            //basic search query. later will validate which fields matched the attempted insert
            sqlCheckForDuplicates.addString("@Email", email);
            sqlCheckForDuplicates.addString("@Phone1", parsedPhone);
            sqlCheckForDuplicates.addString("@LastName", lastName);
            sqlCheckForDuplicates.Append(" AND ContactID <> [@ContactID]");//excludes the current contact in the edit case
            sqlCheckForDuplicates.addInt("@ContactID", contactID);//excludes the current contact in the edit case
            if (DG.DB.Connection.ExecuteSQLStringWithRs(sqlCheckForDuplicates, out rsCheckForDuplicates))
            {
                while (rsCheckForDuplicates.HasMoreRecords())
                {
                    string existingPhone = Regex.Replace(rsCheckForDuplicates.FieldValueString("Phone1"), "[^0-9]", "");
                    // The flags accumulate across rows: if one candidate matches on last name and
                    // another on phone, both flags end up true.
                    bHasLastName = lastName == rsCheckForDuplicates.FieldValueString("LastName") ? true : bHasLastName;
                    bHasPhone = parsedPhone == existingPhone ? true : bHasPhone;
                    rsCheckForDuplicates.MoveNext();
                }
                // The first message names last name, phone and email, the second last name and
                // email, and the third phone and email.
                if (bHasLastName && bHasPhone)
                {
                    duplicateWarning = DG.Resources.Strings.StringGet(ME_NAME, "ThisContactMayBeADuplicateOfAnExistingContactDueToTheFollowingFieldsLastNamePhone1Email");
                }
                else if (bHasLastName)
                {
                    duplicateWarning = DG.Resources.Strings.StringGet(ME_NAME, "ThisContactMayBeADuplicateOfAnExistingContactDueToTheFollowingFieldsLastNameEmail");
                }
                else if (bHasPhone)
                {
                    duplicateWarning = DG.Resources.Strings.StringGet(ME_NAME, "ThisContactMayBeADuplicateOfAnExistingContactDueToTheFollowingFieldsPhone1Email");
                }
            }
            else
            {
                duplicateWarning = "";
            }
            DG.DB.Connection.CloseResults(rsCheckForDuplicates);
            // Example: email equal on one row whose last name matches while its phone digits
            // differ gives the last-name-and-email message.
            return duplicateWarning;//for controller, if you get this return message and the hide check box is false, a warning will return to the client
        }
    }
}
