/*
 * Holds the input and output of one charge-account transaction. The input covers the cardholder
 * name and address, account type, amount and transaction type, references and optional Level 3
 * line-item data. Callers fill the public properties. Code inside the assembly records the outcome
 * through SetResults, which the public reads through ResultCode, ResultMessage and the transaction
 * and authorization numbers. Most string getters turn a stored null into "", so readers can test
 * Length without null checks. The name-part properties split NameOnAccount on spaces each time
 * they are read.
 */
namespace CCPInterface {
    public class CCObject {
        //property variables
        private string _sNameOnAccount = "";
        private string _sCustomerName = "";
        private string _sAddress = "";
        private string _sState = "";
        private string _sCity = "";
        private string _sZip = "";
        private string _sPhone = "";
        private int _iChargeAccountTypeID;
        private string _sMaskedCardNumber = "";
        /// <summary>
        /// ExpDate stays at DateTime.MinValue until set, so an unset date can be told apart by
        /// comparing against that value.
        /// </summary>
        private System.DateTime _dtExpDate = System.DateTime.MinValue;
        private string _sPaymentAccountID = "";
        private bool _bDelayedAuthorization;
        private enmTransType _eTransType;
        private double _dAmount;
        private string _sTransactionNumber = "";
        private string _sAuthorizationNumber = "";
        private object _oTag;
        private bool _bIsACHType;
        private int _iCCVaultID;
        private bool _bRecurring;
        private bool _bDisableDupCheck;
        private string _sReferenceNumber = "";
        private bool _bIsLevel3Charge;
        public string NameOnAccount {//Name On Charge Account
            get { return (_sNameOnAccount != null ? _sNameOnAccount : ""); }
            set { _sNameOnAccount = (value != null ? value : ""); }
        }
        /// <summary>
        /// The setter stores null as given and the getter reads it back as ""; the address, phone,
        /// card and number properties below follow the same pattern.
        /// </summary>
        public string CustomerName {
            get { return (_sCustomerName != null ? _sCustomerName : ""); }
            set { _sCustomerName = value; }
        }
        public string Address {
            get { return (_sAddress != null ? _sAddress : ""); }
            set { _sAddress = value; }
        }
        public string State {
            get { return (_sState != null ? _sState : ""); }
            set { _sState = value; }
        }
        public string City {
            get { return (_sCity != null ? _sCity : ""); }
            set { _sCity = value; }
        }
        public string Zip {
            get { return (_sZip != null ? _sZip : ""); }
            set { _sZip = value; }
        }
        public string Phone {
            get { return (_sPhone != null ? _sPhone : ""); }
            set { _sPhone = value; }
        }
        public int ChargeAccountTypeID {//CCPInterface.enmCreditCardType
            get { return _iChargeAccountTypeID; }
            // The flag is only raised here, never cleared: changing the type from 6 to, say, 1
            // leaves IsACHType true, and only the IsACHType setter can reset it.
            set {
                _iChargeAccountTypeID = value;
                if (_iChargeAccountTypeID == 6 || _iChargeAccountTypeID == 7) { //eACH, eLockboxCheck
                    _bIsACHType = true;
                }
            }
        }
        public string MaskedCardNumber {//this may not used be for storage, use PaymentAccountID instead
            get { return (_sMaskedCardNumber != null ? _sMaskedCardNumber : ""); }
            set { _sMaskedCardNumber = value; }
        }
        public System.DateTime ExpDate {
            get { return _dtExpDate; }
            set { _dtExpDate = value; }
        }
        public bool DelayedAuthorization {//NOT USED...if a transaction amount is not total, setting this to true will not trigger a delayed auth, but only partial
            get { return _bDelayedAuthorization; }
            set { _bDelayedAuthorization = value; }
        }
        public string PaymentAccountID {//used primarily for PayPal transaction jocks (usually in reference field one)...this is what is used to authorize an account
            get { return (_sPaymentAccountID != null ? _sPaymentAccountID : ""); }
            set { _sPaymentAccountID = value; }
        }
        public enmTransType TransType {
            get { return _eTransType; }
            set { _eTransType = value; }
        }
        public double Amount { get { return _dAmount; } set { _dAmount = value; } }
        public string TransactionNumber {
            get { return (_sTransactionNumber != null ? _sTransactionNumber : ""); }
            set { _sTransactionNumber = value; }
        }
        public string AuthorizationNumber {
            get { return (_sAuthorizationNumber != null ? _sAuthorizationNumber : ""); }
            set { _sAuthorizationNumber = value; }
        }
        public object Tag { get { return _oTag; } set { _oTag = value; } }
        public bool IsACHType { get { return _bIsACHType; } set { _bIsACHType = value; } }
        public int CCVaultID { get { return _iCCVaultID; } set { _iCCVaultID = value; } }
        public bool RecurringTransaction { get { return _bRecurring; } set { _bRecurring = value; } }
        public bool DisableDupCheck { get { return _bDisableDupCheck; } set { _bDisableDupCheck = value; } }
        public string ReferenceNumber {
            // Unlike the other string getters there is no null check, so a null assigned here is
            // returned as null.
            get { return _sReferenceNumber; }
            set { _sReferenceNumber = value; }
        }
        public bool IsLevel3Charge { get { return _bIsLevel3Charge; } set { _bIsLevel3Charge = value; } }
        /// <summary>
        /// ChargeType is a public field, not a property, and stays eUnspecified until a caller
        /// assigns it.
        /// </summary>
        public enmChargeType ChargeType = enmChargeType.eUnspecified;
        /// <summary>
        /// These name parts read the backing field directly rather than NameOnAccount; a null
        /// assigned to NameOnAccount is stored as "", so they see an empty name.
        /// </summary>
        public string FirstName {
            get {
                string sFirstName = _sNameOnAccount;
                if (_sNameOnAccount.Length > 0) {
                    int iSpaceIndex = _sNameOnAccount.IndexOf(" ", 0);
                    // Only a space after position 0 counts, so with no space, or a leading one,
                    // the whole trimmed name is kept: "John Q Public" gives "John", "Cher" gives
                    // "Cher".
                    if (iSpaceIndex > 0) {//if name has space
                        sFirstName = _sNameOnAccount.Substring(0, iSpaceIndex);
                    }
                }
                return sFirstName.Trim();
            }
        }
        public string MiddleName {
            get {
                string sMiddleName = "";
                if (_sNameOnAccount.Length > 0) {
                    int iSpaceIndex = _sNameOnAccount.IndexOf(" ", 0);
                    if (iSpaceIndex > 0 && _sNameOnAccount.Length > iSpaceIndex) {//if name has space and more name
                        int iSpaceIndex2 = _sNameOnAccount.IndexOf(" ", iSpaceIndex + 1);
                        if (iSpaceIndex > 0 && iSpaceIndex2 > 0) {//has middle name
                            // For "John Q Public" the spaces are at 4 and 6, so Substring(5, 2)
                            // takes "Q " and the Trim below drops the trailing space, giving "Q";
                            // a two-word name has no second space and yields "".
                            sMiddleName = _sNameOnAccount.Substring(iSpaceIndex + 1, iSpaceIndex2 - iSpaceIndex);
                        }
                    }
                }
                return sMiddleName.Trim();
            }
        }
        public string MiddleInitial {
            get {
                // Takes the first character of MiddleName, or returns "" when there is no middle
                // name.
                string sMid = MiddleName;
                if (sMid.Length > 0) {
                    return sMid.Substring(0, 1);
                }
                return sMid;
            }
        }
        public string LastName {
            get {
                string sLastName = _sNameOnAccount;
                if (_sNameOnAccount.Length > 0) {
                    // Uses the last space so middle parts are skipped: "John Q Public" gives
                    // "Public"; a single-word name has no space and is returned whole, so it
                    // serves as both FirstName and LastName.
                    int iSpaceIndex = _sNameOnAccount.LastIndexOf(" ");
                    if (iSpaceIndex > 0 && _sNameOnAccount.Length > iSpaceIndex) {
                        sLastName = _sNameOnAccount.Substring(iSpaceIndex + 1, _sNameOnAccount.Length - iSpaceIndex - 1);
                    }
                }
                return sLastName.Trim();
            }
        }
        //Results:
        private int _iResultCode;
        private string _sResultMessage = "";
        /// <summary>
        /// Both results are read-only from outside; only the internal SetResults overloads change
        /// them.
        /// </summary>
        public int ResultCode { get { return _iResultCode; } }
        public string ResultMessage { get { return _sResultMessage; } }
        /// <summary>
        /// This overload leaves TransactionNumber and AuthorizationNumber as they were.
        /// </summary>
        internal void SetResults(int iResultCode, string sResultMessage) {
            this._iResultCode = iResultCode;
            this._sResultMessage = sResultMessage;
        }
        internal void SetResults(int iResultCode, string sResultMessage, string sTransactionNumber, string sAuthorizationNumber) {
            this._iResultCode = iResultCode;
            this._sResultMessage = sResultMessage;
            // Writes through the TransactionNumber and AuthorizationNumber properties, replacing
            // whatever the caller set before the transaction.
            this.TransactionNumber = sTransactionNumber;
            this.AuthorizationNumber = sAuthorizationNumber;
        }

        /////// Level 3 //////////////

        private DirectAPI _directAPI;
        public DirectAPI DirectAPI {
            // When nothing has been assigned, each read returns a new DirectAPI that is not
            // stored, so edits made to it are lost; assign an instance through the setter before
            // filling it in.
            get { return _directAPI == null ? new DirectAPI() : _directAPI; }
            set { _directAPI = value; }
        }


        private Level3LineItemsVisa _level3LineItemsVisa;
        public Level3LineItemsVisa Level3LineItemsVisa {
            // Same pattern as DirectAPI: the default instance is not kept, so assign a
            // Level3LineItemsVisa before adding data to it.
            get { return _level3LineItemsVisa == null ? new Level3LineItemsVisa() : _level3LineItemsVisa; }
            set { _level3LineItemsVisa = value; }
        }

        private Level3LineItemsMC _level3LineItemsMC;
        public Level3LineItemsMC Level3LineItemsMC {
            // Same pattern again: an unassigned getter hands back a fresh Level3LineItemsMC on
            // every read, so assign one first.
            get { return _level3LineItemsMC == null ? new Level3LineItemsMC() : _level3LineItemsMC; }
            set { _level3LineItemsMC = value; }
        }
    }//end CCObject class
}//end namespace
