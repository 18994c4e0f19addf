/*
 * Holds one customer charge account, card or eCheck, and the transaction records built from it,
 * and moves that data between the ARChargeAccounts and ARChargeAccountTransactions tables, the
 * per-source link tables and a card Processor. Each load fills the fields and then takes a
 * snapshot clone; IsDirty compares the live fields with that snapshot so SaveTransaction can
 * choose between an insert, an update or only a new link row. The destination type, set at load or
 * through SetNewChargeAccountDest, chooses which link table and source ID the load, save and
 * delete steps use. ProcessCharge sends the fields to the processor and keeps the returned
 * numbers, which SaveTransaction or SaveDeclinedTransaction later write back. The payment account
 * ID is kept both as PaymentAccountID and as the hex text of the binary BnPaymentAccountID column,
 * converted through a CoProcess object on each load and save.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

using DG.Utils;
using DG.Resources;
using DG.DB;
using DG.DB.Utils;
using CCPInterface;

namespace DG.EA.BL
{
    using DG.Environment;
    /// <summary>
    /// Fields are grouped as account data, transaction results and source IDs. The private _oClone
    /// snapshot and the _bPreserveRef flag are shared state that IsDirty and SaveTransaction read
    /// together.
    /// </summary>
    [ProgId("CoARChargeAccount_NET.CoARChargeAccount")]
    public class CoARChargeAccount : ICoCollectable
    {
        /// <summary>
        /// Names where a charge account or transaction belongs. Every kind except cadtARCustomer
        /// maps to a link table and ID column in LoadByTransaction, SaveTransaction and
        /// GetTransactionInsertString; cadtARCustomer stands for the saved account itself in
        /// ARChargeAccounts.
        /// </summary>
        public enum enumChargeAccountDestType
        {
            cadtARCustomer = 0,
            /// <summary>
            /// The members after cadtARCustomer take the values 1 through 5 in declaration order.
            /// This order matters because SetNewChargeAccountDest casts a plain int to this enum,
            /// so for example 4 means an invoice.
            /// </summary>
            cadtSCWorkOrderTransaction,
            cadtSCReportBillGroupTransaction,
            cadtSOOrderTransaction,
            cadtARInvoiceTransaction,
            cadtARReceiptTransaction,
        }
        /// <summary>
        /// Resource section name passed to Strings.StringGet when ExpDateMMYYYY fetches its format.
        /// </summary>
        private const string ME_NAME = "CoARChargeAccount";
        /// <summary>
        /// Line break used to join the lines of the SQL text built in this class.
        /// </summary>
        private const string CrLf = "\r\n";
        /// <summary>
        /// Default type written when no type is set: SaveChargeAccount substitutes it for 0, and
        /// SaveTransaction substitutes it for any value below 1.
        /// </summary>
        private const int CHARGE_ACCOUNT_TYPE_CCARD = 1;
        /// <summary>
        /// Together with the savings ID below, the only type IDs that make _bIsACHType true when a
        /// row is loaded.
        /// </summary>
        private const int CHARGE_ACCOUNT_TYPE_eCHECK = 6;
        private const int CHARGE_ACCOUNT_TYPE_eCHECK_SAVINGS = 7;

        /// <summary>
        /// Key of the row in ARChargeAccounts. SaveChargeAccount inserts when this is 0 or less and
        /// then stores the new ID here.
        /// </summary>
        private int _iChargeAccountID = 0;
        /// <summary>
        /// Key of the row in ARChargeAccountTransactions. SaveTransaction inserts a new row while
        /// this is 0.
        /// </summary>
        private int _iChargeAccountTransactionID = 0;
        private int _iChargeAccountTypeID= 0;
        /// <summary>
        /// Derived from the type ID only during loads. Setting ChargeAccountTypeID through the
        /// property does not recompute it.
        /// </summary>
        private bool _bIsACHType = false;

        private int _iCustomerID = 0;
        private string _sNameOnAccount = "";
        private string _sAddress = "";
        private string _sCity = "";
        private string _sState = "";
        private string _sZip = "";
        private string _sPhone = "";

        private string _sAccountNumber = "";
        private string _sChargeAccountInfo = "";
        /// <summary>
        /// Basic.DateNull means no expiry. Both save methods write it as Consts.SQLSERVER_MIN_DATE
        /// instead.
        /// </summary>
        private DateTime _dExpDate = Basic.DateNull;

        private string _sRemarks = "";
        /// <summary>
        /// Loaded by passing the hex value to _oProcess.DeProcess, and saved by passing it to
        /// _oProcess.process. The BnPaymentAccountID column itself is never written from
        /// _sBnPaymentAccountID.
        /// </summary>
        private string _sPaymentAccountID = "";
        /// <summary>
        /// Hex text of the binary BnPaymentAccountID column, read by a separate query on each load.
        /// </summary>
        private string _sBnPaymentAccountID = "";
        private int _iCCVaultID = 0;
        private bool _bActive = true;
        private bool _bDelayedAuthorization = false;

        /// <summary>
        /// The fields in this group are filled by ProcessCharge or LoadByTransaction and written by
        /// SaveTransaction or SaveDeclinedTransaction.
        /// </summary>
        private string _sAuthorizationNumber = "";
        private string _sTransactionNumber = "";
        /// <summary>
        /// Set by a successful ProcessCharge. When it is non-empty, each save adds a row to
        /// ARChargeAccountTransactionReferences, so it has to parse as an int.
        /// </summary>
        private string _sReferenceNumber = "";
        /// <summary>
        /// Stored on the transaction row as TempAmount, converted to currency on save.
        /// </summary>
        private double _dTempAmount = 0;
        private int _iResultCode = 0;
        private string _sResultDescription = "";

        /// <summary>
        /// Source IDs, one for each destination. SaveTransaction reads only the one that matches
        /// _nChargeAccountDestType, and LoadByTransaction fills only that one.
        /// </summary>
        private int _iSOID = 0;
        private int _iInvoiceID = 0;
        private int _iWorkOrderID = 0;
        private int _iReportBillGroupID = 0;
        private int _iReceiptID = 0;

        /// <summary>
        /// Starts as -1 cast to the enum and changes only after a successful ProcessCharge. It is
        /// written as an int in the reference rows.
        /// </summary>
        private enmChargeType _nChargeType = (enmChargeType)(-1);

        /// <summary>
        /// Optional processor extras. Their getters hand back a fresh object when these are null,
        /// but ProcessCharge reads the Level 3 fields directly, so null is passed on when they were
        /// never set.
        /// </summary>
        private DirectAPI _directAPI = null;
        private Level3LineItemsVisa _level3LineItemsVisa = null;
        private Level3LineItemsMC _level3LineItemsMC = null;
        private int _level3BillToID = 0;
        private int _level3ShipToID = 0;
        private List<int> _level3ReceiptInvoiceIDs = null;
        private bool _isLevel3Eligible = false;
        private CoARReceipt _level3ParentReceipt = null;

        /// <summary>
        /// Set only by SetNewChargeAccountDest. It makes SaveTransaction add a link row for an
        /// existing transaction and relaxes the destination test in IsDirty.
        /// </summary>
        private bool _bPreserveRef = false;
        /// <summary>
        /// Converter for the payment account ID in both directions. Dispose sets it to null.
        /// </summary>
        private CoProcess _oProcess = new CoProcess();

        #region ### _Properties_ ###

        public int Level3ShipToID
        {
            get { return _level3ShipToID; }
            set { _level3ShipToID = value; }
        }

        public int Level3BillToID
        {
            get { return _level3BillToID; }
            set { _level3BillToID = value; }
        }

        public CoARReceipt Level3ParentReceipt
        {
            get { return _level3ParentReceipt; }
            set { _level3ParentReceipt = value; }
        }

        /// <summary>
        /// Creates and stores an empty list on the first read, so callers can add IDs to the
        /// returned list directly.
        /// </summary>
        public List<int> ReceiptInvoiceIDs
        {
            get 
            {
                if (_level3ReceiptInvoiceIDs == null)
                    _level3ReceiptInvoiceIDs = new List<int>();
                return _level3ReceiptInvoiceIDs;
            }
            set { _level3ReceiptInvoiceIDs = value; }
        }

        /// <summary>
        /// Passed to the processor as IsLevel3Charge in ProcessCharge.
        /// </summary>
        public bool IsLevel3Eligible
        {
            get { return _isLevel3Eligible; }
            set { _isLevel3Eligible = value; }
        }

        public int WorkOrderID
        {
            get { return _iWorkOrderID; }
            set { _iWorkOrderID = value; }
        }

        public int ReportBillGroupID
        {
            get { return _iReportBillGroupID; }
            set { _iReportBillGroupID = value; }
        }

        public int SOID
        {
            get { return _iSOID; }
            set { _iSOID = value; }
        }

        public int InvoiceID
        {
            get { return _iInvoiceID; }
            set { _iInvoiceID = value; }
        }

        public int ReceiptID
        {
            get { return _iReceiptID; }
            set { _iReceiptID = value; }
        }

        public int CustomerID
        {
            get
            {
                return _iCustomerID;
            }
            set
            {
                _iCustomerID = value;
            }
        }

        public int ChargeAccountID
        {
            get
            {
                return _iChargeAccountID;
            }
            set
            {
                _iChargeAccountID = value;
            }
        }

        public int ChargeAccountTransactionID
        {
            get
            {
                return _iChargeAccountTransactionID;
            }
            set
            {
                _iChargeAccountTransactionID = value;
            }
        }

        public int ChargeAccountTypeID
        {
            get
            {
                return _iChargeAccountTypeID;
            }
            set
            {
                _iChargeAccountTypeID = value;
            }
        }

        /// <summary>
        /// Saved only by SaveChargeAccount. Transaction rows do not carry remarks.
        /// </summary>
        public string Remarks
        {
            get
            {
                return _sRemarks;
            }
            set
            {
                _sRemarks = value;
            }
        }

        public string NameOnAccount
        {
            get
            {
                return _sNameOnAccount;
            }
            set
            {
                _sNameOnAccount = value;
            }
        }

        public string Address
        {
            get
            {
                return _sAddress;
            }
            set
            {
                _sAddress = value;
            }
        }

        public string City
        {
            get
            {
                return _sCity;
            }
            set
            {
                _sCity = value;
            }
        }

        public string State
        {
            get
            {
                return _sState;
            }
            set
            {
                _sState = value;
            }
        }

        public string Zip
        {
            get
            {
                return _sZip;
            }
            set
            {
                _sZip = value;
            }
        }

        public string Phone
        {
            get
            {
                return _sPhone;
            }
            set
            {
                _sPhone = value;
            }
        }

        public string PaymentAccountID
        {
            get
            {
                return _sPaymentAccountID;
            }
            set
            {
                _sPaymentAccountID = value;
            }
        }

        public string BnPaymentAccountID
        {
            get
            {
                return _sBnPaymentAccountID;
            }
            set
            {
                _sBnPaymentAccountID = value;
            }
        }

        public int CCVaultID
        {
            get
            {
                return _iCCVaultID;
            }
            set
            {
                _iCCVaultID = value;
            }
        }

        public bool Active
        {
            get
            {
                return _bActive;
            }
            set
            {
                _bActive = value;
            }
        }

        public string AccountNumber
        {
            get
            {
                return _sAccountNumber;
            }
            set
            {
                _sAccountNumber = value;
            }
        }

        public string ChargeAccountInfo
        {
            get
            {
                return _sChargeAccountInfo;
            }
            set
            {
                _sChargeAccountInfo = value;
            }
        }

        public string TransactionNumber
        {
            get
            {
                return _sTransactionNumber;
            }
            set
            {
                _sTransactionNumber = value;
            }
        }

        public string AuthorizationNumber
        {
            get
            {
                return _sAuthorizationNumber;
            }
            set
            {
                _sAuthorizationNumber = value;
            }
        }

        public string ReferenceNumber
        {
            get
            {
                return _sReferenceNumber;
            }
            set
            {
                _sReferenceNumber = value;
            }
        }

        public bool DelayedAuthorization
        {
            get
            {
                return _bDelayedAuthorization;
            }
            set
            {
                _bDelayedAuthorization = value;
            }
        }

        public DateTime ExpDate
        {
            get
            {
                return _dExpDate;
            }
            set
            {
                _dExpDate = value;
            }
        }

        /// <summary>
        /// The format string comes from the resource entry DateTimeFormatMonthAndYear under
        /// ME_NAME.
        /// </summary>
        public string ExpDateMMYYYY
        {
            get
            {
                return _dExpDate.ToString(Strings.StringGet(ME_NAME, "DateTimeFormatMonthAndYear"));
            }
        }

        /// <summary>
        /// Uses the current culture's short date pattern. When no date is set it prints
        /// Basic.DateNull formatted the same way.
        /// </summary>
        public string ExpDateShort
        {
            get
            {
                return _dExpDate.ToShortDateString();
            }
        }

        /// <summary>
        /// Write-only. Unlike SetNewChargeAccountDest, it leaves _bPreserveRef unchanged.
        /// </summary>
        public enumChargeAccountDestType SetChargeAccountDestType
        {
            set
            {
                _nChargeAccountDestType = value;
            }
        }

        /// <summary>
        /// Defaults to cadtARCustomer. ResetValues and the clone copy do not change it.
        /// </summary>
        private enumChargeAccountDestType _nChargeAccountDestType = CoARChargeAccount.enumChargeAccountDestType.cadtARCustomer;
        public enumChargeAccountDestType ChargeAccountDestType
        {
            get
            {
                return _nChargeAccountDestType;
            }
        }

        public enmChargeType ChargeType
        {
            get
            {
                return _nChargeType;
            }
            set
            {
                _nChargeType = value;
            }
        }

        public double TempAmount
        {
            get
            {
                return _dTempAmount;
            }
            set
            {
                _dTempAmount = value;
            }
        }

        public int ResultCode
        {
            get
            {
                return _iResultCode;
            }
            set
            {
                _iResultCode = value;
            }
        }

        public string ResultDescription
        {
            get
            {
                return _sResultDescription;
            }
            set
            {
                _sResultDescription = value;
            }
        }

        /// <summary>
        /// Settable for callers building an account by hand, because the type ID setter does not
        /// derive it. SyncWithVault passes it to the processor.
        /// </summary>
        public bool IsACHType
        {
            get
            {
                return _bIsACHType;
            }
            set
            {
                _bIsACHType = value;
            }
        }

        /// <summary>
        /// Snapshot made by CreateClone that IsDirty compares against. Null until the first load or
        /// CreateClone.
        /// </summary>
        private CoARChargeAccount _oClone = null;
        public CoARChargeAccount Clone
        {
            get { return _oClone; }
        }

        /// <summary>
        /// When nothing was assigned, every read returns a new, unstored instance, so changes made
        /// to that object are kept only if it is assigned back.
        /// </summary>
        public DirectAPI DirectAPI
        {
            get
            {
                if (_directAPI == null)
                    return new DirectAPI();
                else
                    return _directAPI;
            }
            set
            {
                _directAPI = value;
            }
        }

        /// <summary>
        /// Same lazy pattern as DirectAPI: reading while unset gives a new object that is not kept.
        /// </summary>
        public Level3LineItemsVisa Level3LineItemsVisa
        {
            get
            {
                if (_level3LineItemsVisa == null)
                    return new Level3LineItemsVisa();
                else
                    return _level3LineItemsVisa;
            }
            set
            {
                _level3LineItemsVisa = value;
            }
        }

        public Level3LineItemsMC Level3LineItemsMC
        {
            get
            {
                if (_level3LineItemsMC == null)
                    return new Level3LineItemsMC();
                else
                    return _level3LineItemsMC;
            }
            set
            {
                _level3LineItemsMC = value;
            }
        }

        /// <summary>
        /// Plain text holder that no method shown here fills in.
        /// </summary>
        private string _sLevel3LineItemWarning = "";
        public string Level3LineItemWarning
        {
            get
            {
                return _sLevel3LineItemWarning;
            }
            set
            {
                _sLevel3LineItemWarning = value;
            }
        }
        #endregion

        #region ### _Methods_ ###

        /// <summary>
        /// Same charge with an empty customer name passed to the processor.
        /// </summary>
        public bool ProcessCharge(currency Amount, string TransType)
        {
            return ProcessCharge(Amount, TransType, "");
        }

        /// <summary>
        /// Sends one card operation to the processor and reports success. The processor gets its
        /// vault system from the client registry, and its trans type comes from a one-letter code.
        /// On a true ProcessCard result, the transaction, authorization and reference numbers and
        /// the charge type come back into this object. The result code and message are copied back
        /// in every case. Example: ProcessCard returns true with ResultCode 5, so the numbers are
        /// updated but the method returns false.
        /// </summary>
        public bool ProcessCharge(currency Amount, string TransType, string sCustomer)
        {
            bool result = false;

            // Checks write rights on ARProcessChargeAccounts before anything else is touched.
            DB.Utils.Core.CheckRights("ARProcessChargeAccounts", DB.Utils.Core.CO_RIGHTS_ENUM.CO_RIGHT_WRITE);
            // A transaction number is a precondition: an empty one stops the charge with an
            // ApplicationException before any processor is created.
            if (TransactionNumber.Length == 0)
            {
                throw new System.ApplicationException("No transaction number exists for charge account processing.");
            }

            Processor oCCProcessor = new Processor((Processor.enmVaultSystems)CoDBUtilities.ClientRegistry.CCVaultID, Environment.Common.Company);

            enmTransType transType;
            // S, C, A and V map to Sale, Credit, Auth and Verify. Any other letter, including
            // lowercase, becomes enmTransType.INVALID and is still handed to the processor.
            switch (TransType)
            {
                case "S":
                    transType = enmTransType.Sale;
                    break;
                case "C":
                    transType = enmTransType.Credit;
                    break;
                case "A":
                    transType = enmTransType.Auth;
                    break;
                case "V":
                    transType = enmTransType.Verify;
                    break;
                default:
                    transType = enmTransType.INVALID;
                    break;

            }


            oCCProcessor.oCC.TransType = transType;
            // The account fields are copied across as they stand, so the caller sets them, usually
            // by a load, before charging.
            oCCProcessor.oCC.NameOnAccount = NameOnAccount;
            oCCProcessor.oCC.CustomerName = sCustomer;
            oCCProcessor.oCC.Address = Address;
            oCCProcessor.oCC.State = State;
            oCCProcessor.oCC.City = City;
            oCCProcessor.oCC.Zip = Zip;
            oCCProcessor.oCC.Phone = Phone;
            oCCProcessor.oCC.PaymentAccountID = PaymentAccountID;
            oCCProcessor.oCC.ChargeAccountTypeID = ChargeAccountTypeID;
            oCCProcessor.oCC.AuthorizationNumber = AuthorizationNumber;
            oCCProcessor.oCC.DelayedAuthorization = DelayedAuthorization;
            oCCProcessor.oCC.TransactionNumber = TransactionNumber;

            // The currency amount is converted to double for the processor.
            oCCProcessor.oCC.Amount = (double)Amount;
            // The Level 3 line items that the caller built go with an eligible sale.
            oCCProcessor.oCC.IsLevel3Charge = IsLevel3Eligible;
            oCCProcessor.oCC.Level3LineItemsVisa = _level3LineItemsVisa;
            oCCProcessor.oCC.Level3LineItemsMC = _level3LineItemsMC;

            bool bResult = false;

            bResult = oCCProcessor.ProcessCard();
            // The number fields are overwritten only on success, so a failed call keeps the
            // numbers that were sent.
            if (bResult)
            {
                _sTransactionNumber = oCCProcessor.oCC.TransactionNumber;
                _sAuthorizationNumber = oCCProcessor.oCC.AuthorizationNumber;
                _sReferenceNumber = oCCProcessor.oCC.ReferenceNumber;

                _nChargeType = oCCProcessor.oCC.ChargeType;
            }

            // Copied even on failure so SaveDeclinedTransaction can store the decline.
            ResultCode = oCCProcessor.oCC.ResultCode;
            ResultDescription = oCCProcessor.oCC.ResultMessage;

            // Success requires both the processor's return value and a result code of 0.
            if (bResult && ResultCode == 0)
            {
                result = true;
            }

            oCCProcessor = null;

            return result;
        }

        /// <summary>
        /// Marks the reference as preserved or not, as bPreserveRef asks, before the destination
        /// changes. When preserved, SaveTransaction links the existing transaction to the new
        /// target instead of only updating it.
        /// </summary>
        public void SetNewChargeAccountDest(int iNewDest, bool bPreserveRef)
        {
            _bPreserveRef = bPreserveRef;
            // The int is not range-checked. Values 1 to 5 follow enum order: work order, report
            // bill group, sales order, invoice, receipt.
            _nChargeAccountDestType = (enumChargeAccountDestType)iNewDest;
        }

        /// <summary>
        /// Fills an account from the current row of an ARChargeAccounts result set. ResetValues
        /// runs first, so transaction results and source IDs are cleared, while the destination
        /// type and preserve flag are kept. The binary payment account ID needs its own query by
        /// ChargeAccountID. The method ends with a fresh clone, so IsDirty starts out false for
        /// every compared field.
        /// </summary>
        public void LoadByRS(Results rs)
        {
            ResetValues();

            _iChargeAccountID = rs.FieldValueInt("ChargeAccountID");
            _iChargeAccountTypeID = rs.FieldValueInt("ChargeAccountTypeID");
            // Only type IDs 6 and 7 count as ACH. Every other ID, including 0, clears the flag.
            _bIsACHType = (_iChargeAccountTypeID == CHARGE_ACCOUNT_TYPE_eCHECK || _iChargeAccountTypeID == CHARGE_ACCOUNT_TYPE_eCHECK_SAVINGS);
            _iCustomerID = rs.FieldValueInt("CustomerID");
            _sNameOnAccount = rs.FieldValueString("Name");
            _sAddress = rs.FieldValueString("Address");
            _sCity = rs.FieldValueString("City");
            _sState = rs.FieldValueString("State");
            _sZip = rs.FieldValueString("Zip");
            _sPhone = rs.FieldValueString("Phone");

            _sAccountNumber = rs.FieldValueString("CardNumber");
            _sChargeAccountInfo = rs.FieldValueString("ChargeAccountInfo");
            _dExpDate = rs.FieldValueDateTime("ExpDate");

            _sRemarks = rs.FieldValueString("Remarks");
            // Read as hex by a separate query on ChargeAccountID, then converted by DeProcess.
            // Unlike LoadByTransaction, NUL characters are not stripped here.
            _sBnPaymentAccountID = Connection.LoadBinaryToHex("SELECT BnPaymentAccountID FROM ARChargeAccounts WHERE ChargeAccountID = " + _iChargeAccountID.ToString());
            _sPaymentAccountID = _oProcess.DeProcess(_sBnPaymentAccountID);
            _iCCVaultID = rs.NZFieldValueInt("CCVaultID");
            _bActive = rs.FieldValueBool("Active");

            CreateClone();
        }
        /// <summary>
        /// IDs of 0 or less skip the query. When the query finds no row, the fields are not reset,
        /// because ResetValues runs only inside LoadByRS, and the clone is then taken of whatever
        /// state the object already had.
        /// </summary>
        public void LoadByID(int iChargeAccountID)
        {
            if (iChargeAccountID > 0)
            {

                Results rs = null;
                if (Connection.ExecuteSQLStringWithRs(new SQLString("SELECT * FROM ARChargeAccounts WHERE ChargeAccountID = " + iChargeAccountID.ToString()), out rs))
                {
                    LoadByRS(rs);
                }
                // Results are closed whether or not the query returned a row.
                Connection.CloseResults(rs);
                rs = null;
            }

            CreateClone();
        }

        public void LoadByTransaction(int iTransactionID, enumChargeAccountDestType nChargeAccountDestType)
        {
            ResetValues();

            _nChargeAccountDestType = nChargeAccountDestType;

            SQLString strTransSQL = new SQLString("SELECT cat.*" + CrLf +
                                                    "FROM ARChargeAccountTransactions cat " + CrLf +
                                                        "INNER JOIN [@TABLENAME] ct ON ct.ChargeAccountTransactionID = cat.ChargeAccountTransactionID " + CrLf +
                                                    "WHERE ct.[@IDFIELD] = " + iTransactionID.ToString() + CrLf +
                                                    "ORDER BY cat.CreateDate DESC ");

            switch (nChargeAccountDestType)
            {
                case enumChargeAccountDestType.cadtSCWorkOrderTransaction:
                    strTransSQL.addPreparedString("@TABLENAME", "SCWorkOrderChargeTransactions");
                    strTransSQL.addPreparedString("@IDFIELD", "WorkOrderID");
                    _iWorkOrderID = iTransactionID;
                    break;

                case enumChargeAccountDestType.cadtSCReportBillGroupTransaction:
                    strTransSQL.addPreparedString("@TABLENAME", "SCReportBillGroupChargeTransactions");
                    strTransSQL.addPreparedString("@IDFIELD", "ReportBillGroupID");
                    _iReportBillGroupID = iTransactionID;
                    break;

                case enumChargeAccountDestType.cadtARInvoiceTransaction:
                    strTransSQL.addPreparedString("@TABLENAME", "ARInvoiceChargeTransactions");
                    strTransSQL.addPreparedString("@IDFIELD", "InvoiceID");
                    _iInvoiceID = iTransactionID;
                    break;

                case enumChargeAccountDestType.cadtSOOrderTransaction:
                    strTransSQL.addPreparedString("@TABLENAME", "SOOrderChargeTransactions");
                    strTransSQL.addPreparedString("@IDFIELD", "SOID");
                    _iSOID = iTransactionID;
                    break;

                case enumChargeAccountDestType.cadtARReceiptTransaction:
                    strTransSQL.addPreparedString("@TABLENAME", "ARReceiptChargeTransactions");
                    strTransSQL.addPreparedString("@IDFIELD", "ReceiptID");
                    _iReceiptID = iTransactionID;
                    break;

                // The customer destination has no link table, so the query is replaced with one on
                // ARChargeAccounts for ChargeAccountID -1 instead of a join.
                default:
                    strTransSQL.Reset();
                    strTransSQL.Append("SELECT * FROM ARChargeAccounts WHERE ChargeAccountID = -1");
                    break;
            }

            Results rs = null;
            if (Connection.ExecuteSQLStringWithRs(strTransSQL, out rs))
            {
                _iChargeAccountTransactionID = rs.FieldValueInt("ChargeAccountTransactionID");
                _iChargeAccountID = rs.NZFieldValueInt("ChargeAccountID");
                // When the transaction row carries no ChargeAccountID (null reads as 0), the saved
                // account is found through a matching non-zero BnPaymentAccountID. Example:
                // transaction 42 has a null ChargeAccountID and the same binary ID as account 7,
                // so 7 is used; with no match, NZ gives 0.
                if (_iChargeAccountID < 1)
                {
                    _iChargeAccountID = Connection.GetSingleDBValueNZInt("a.ChargeAccountID", "ARChargeAccounts a INNER JOIN ARChargeAccountTransactions t ON t.BnPaymentAccountID = a.BnPaymentAccountID ",
                        "t.BnPaymentAccountID <> 0 AND t.ChargeAccountTransactionID = " + _iChargeAccountTransactionID.ToString());
                }
                _iChargeAccountTypeID = rs.FieldValueInt("ChargeAccountTypeID");
                _bIsACHType = (_iChargeAccountTypeID == CHARGE_ACCOUNT_TYPE_eCHECK || _iChargeAccountTypeID == CHARGE_ACCOUNT_TYPE_eCHECK_SAVINGS);
                _sNameOnAccount = rs.FieldValueString("Name");
                _sAddress = rs.FieldValueString("Address");
                _sCity = rs.FieldValueString("City");
                _sState = rs.FieldValueString("State");
                _sZip = rs.FieldValueString("Zip");
                _sPhone = rs.FieldValueString("Phone");

                _sAccountNumber = rs.FieldValueString("CardNumber");
                _sChargeAccountInfo = rs.FieldValueString("ChargeAccountInfo");
                _dExpDate = rs.FieldValueDateTime("ExpDate");

                // The binary ID comes from the transaction row, not the account row, because a
                // transaction can stand without a saved account.
                _sBnPaymentAccountID = Connection.LoadBinaryToHex("SELECT BnPaymentAccountID FROM ARChargeAccountTransactions WHERE ChargeAccountTransactionID = " + _iChargeAccountTransactionID.ToString());
                // NUL characters left in the converted text are removed.
                _sPaymentAccountID = _oProcess.DeProcess(_sBnPaymentAccountID).Replace('\0'.ToString(), "");
                _bDelayedAuthorization = rs.FieldValueBool("DelayedAuthorization");

                _sAuthorizationNumber = rs.FieldValueString("AuthorizationNumber");
                _sTransactionNumber = rs.FieldValueString("TransactionNumber");
                _dTempAmount = rs.NZFieldValueDouble("TempAmount");
                _iCCVaultID = rs.NZFieldValueInt("CCVaultID");
                _iResultCode = rs.NZFieldValueInt("ResultCode");
                // The Results column holds the description the processor returned.
                _sResultDescription = rs.FieldValueString("Results");
            }

            Connection.CloseResults(rs);
            rs = null;


            // The clone is taken even when no row was found, so later saves compare against the
            // reset values.
            CreateClone();
        }

        /// <summary>
        /// Inserts or updates the saved account, keyed on _iChargeAccountID, and then pushes the
        /// same data to the card vault. A CustomerID of 0 or less stops it with an
        /// ApplicationException before anything is written. No database transaction wraps the write
        /// and the vault call, so a vault failure leaves the row already written.
        /// </summary>
        public void SaveChargeAccount()
        {
            if (CustomerID <= 0)
            {
                throw new System.ApplicationException("CustomerID was not specified.");
            }

            SQLStatement SQL = new SQLStatement();
            SQL.Reset("ARChargeAccounts");
            // An unset type of 0 is saved as the card type 1. Other values, negatives included,
            // pass through unchanged.
            SQL.addInt("ChargeAccountTypeID", ((ChargeAccountTypeID == 0) ? CHARGE_ACCOUNT_TYPE_CCARD : ChargeAccountTypeID));
            SQL.addInt("CustomerID", CustomerID);
            SQL.addString("Name", NameOnAccount);
            SQL.addString("Address", Address);
            SQL.addString("City", City);
            SQL.addString("State", State);
            SQL.addString("Zip", Zip);
            SQL.addString("Phone", Phone);
            // BnCdNumber is always written as the prepared value 0, while the readable account
            // number goes to CardNumber.
            SQL.addPreparedString("BnCdNumber", "0");
            SQL.addString("CardNumber", AccountNumber);
            SQL.addString("ChargeAccountInfo", ChargeAccountInfo);
            SQL.addDate("ExpDate", ((ExpDate == Basic.DateNull) ? Consts.SQLSERVER_MIN_DATE : ExpDate));
            SQL.addString("Remarks", Remarks);
            // The processed payment account ID goes through addPreparedString, the same call used
            // for GetDate(), rather than addString.
            SQL.addPreparedString("BnPaymentAccountID", _oProcess.process(PaymentAccountID));
            SQL.addZNInt("CCVaultID", CCVaultID);
            SQL.addBool("Active", Active);
            SQL.addString("UpdatorID", Common.AppUserName);
            SQL.addPreparedString("LastUpdate", "GetDate()");
            if (_iChargeAccountID > 0)
            {
                SQL.Where.Append("ChargeAccountID = [@ChargeAccountID]");
                SQL.Where.addInt("@ChargeAccountID", _iChargeAccountID);
                Connection.ExecuteStatement(SQL, SQLStatement.StatementType.stUpdate, false);
            }
            else
            {
                SQL.addPreparedString("CreateDate", "GetDate()");
                SQL.addString("CreatorID", Common.AppUserName);
                // With true as the last argument, the return value is stored as the new
                // ChargeAccountID, so a second save updates this row.
                _iChargeAccountID = Connection.ExecuteStatement(SQL, SQLStatement.StatementType.stInsert, true);
            }


            // Runs after both the insert and the update paths.
            SyncWithVault();
            SQL = null;
        }

        /// <summary>
        /// Sends the current account data to the card vault through UpdateCardData. The customer
        /// name is looked up in ARCustomers by CustomerID for each call, and the payment ID, name
        /// and type are read from the backing fields.
        /// </summary>
        private void SyncWithVault()
        {
            Processor oCCProcessor = new Processor((Processor.enmVaultSystems)CoDBUtilities.ClientRegistry.CCVaultID, Environment.Common.Company);

            oCCProcessor.oCC.NameOnAccount = _sNameOnAccount;
            oCCProcessor.oCC.PaymentAccountID = _sPaymentAccountID;
            oCCProcessor.oCC.ChargeAccountTypeID = _iChargeAccountTypeID;
            oCCProcessor.oCC.ExpDate = this.ExpDate;
            oCCProcessor.oCC.CustomerName = Connection.GetSingleDBValueString("CustomerName", "ARCustomers", "CustomerID = " + this.CustomerID.ToString());
            oCCProcessor.oCC.City = this.City;
            oCCProcessor.oCC.State = this.State;
            oCCProcessor.oCC.Zip = this.Zip;
            oCCProcessor.oCC.Phone = this.Phone;
            oCCProcessor.oCC.Address = this.Address;
            oCCProcessor.oCC.IsACHType = this.IsACHType;
            oCCProcessor.UpdateCardData();

            oCCProcessor = null;
        }

        /// <summary>
        /// Writes only the result fields of an already saved transaction row;
        /// ChargeAccountTransactionID must already be set. It is used after a failed ProcessCharge,
        /// and the account and card fields are left untouched.
        /// </summary>
        public void SaveDeclinedTransaction()
        {
            SQLStatement SQL = new SQLStatement();
            SQL.Reset("ARChargeAccountTransactions");
            SQL.addString("Results", ResultDescription);
            SQL.addInt("ResultCode", ResultCode);
            SQL.addString("TransactionNumber", TransactionNumber);
            SQL.addString("AuthorizationNumber", AuthorizationNumber);
            SQL.addString("UpdatorID", Common.AppUserName);
            SQL.addPreparedString("LastUpdate", "GetDate()");

            SQL.Where.Append("ChargeAccountTransactionID = [@ChargeAccountTransactionID]");
            SQL.Where.addInt("@ChargeAccountTransactionID", ChargeAccountTransactionID);

            Connection.ExecuteStatement(SQL, SQLStatement.StatementType.stUpdate, false);

            // int.Parse requires a numeric reference. A non-numeric value throws FormatException
            // after the update above has already run.
            if (ReferenceNumber.Length > 0)
            {
                SQL.Reset("ARChargeAccountTransactionReferences");
                SQL.addInt("ChargeAccountTransactionID", _iChargeAccountTransactionID);
                SQL.addInt("ReferenceNumber", int.Parse(ReferenceNumber));
                SQL.addInt("ChargeType", (int)ChargeType);
                Connection.ExecuteStatement(SQL, SQLStatement.StatementType.stInsert, false);
            }
        }

        /// <summary>
        /// Inserts or updates objARChargeAccountTransactions.
        /// </summary>
        public void SaveTransaction()
        {
            SaveTransaction(Basic.DateNull);
        }

        /// <summary>
        /// Inserts or updates objARChargeAccountTransactions.
        /// </summary>
        /// <param name="ScheduledDate">The Scheduled date of the transaction.</param>
        public void SaveTransaction(DateTime ScheduledDate)
        {
            // Writes the transaction and its links inside one database transaction. The flags work
            // as follows. With no ID, a row and a link are inserted. With _bPreserveRef set, a
            // link is always added, plus an update when dirty. Otherwise there is only an update,
            // and only when dirty. Example: transaction 42 loaded, SetNewChargeAccountDest(4,
            // true), nothing dirty: only a new invoice link to 42 is inserted. ScheduledDate
            // reaches only the invoice link.
            bool bTransStarted = false;
            try
            {
                bool bInsert = false;
                bool bUpdate = false;
                bool bInsertTransactionSource = false;

                if (_iChargeAccountTransactionID == 0)
                {
                    bInsert = true;
                    bInsertTransactionSource = true;
                }
                else if (_bPreserveRef)
                {
                    if (IsDirty())
                    {
                        bUpdate = true;
                        bInsertTransactionSource = true;
                    }
                    else
                        bInsertTransactionSource = true;
                }
                else if (IsDirty())
                {
                    bUpdate = true;
                }

                // The statement is built for every case, but it runs only when an insert or update
                // is needed.
                SQLStatement SQL = new SQLStatement();

                SQL.Reset("ARChargeAccountTransactions");
                SQL.addZNInt("ChargeAccountID", ChargeAccountID);
                // Here any type below 1 becomes the card type, while SaveChargeAccount checks only
                // for 0.
                SQL.addInt("ChargeAccountTypeID", ((ChargeAccountTypeID < 1) ? CHARGE_ACCOUNT_TYPE_CCARD : ChargeAccountTypeID));
                SQL.addString("Name", NameOnAccount);
                SQL.addString("Address", Address);
                SQL.addString("City", City);
                SQL.addString("State", State);
                SQL.addString("Zip", Zip);
                SQL.addString("Phone", Phone);
                SQL.addPreparedString("BnCdNumber", "0");
                SQL.addString("CardNumber", AccountNumber);
                SQL.addString("ChargeAccountInfo", ChargeAccountInfo);
                SQL.addDate("ExpDate", ((ExpDate == Basic.DateNull) ? Consts.SQLSERVER_MIN_DATE : ExpDate));
                SQL.addString("AuthorizationNumber", _sAuthorizationNumber);
                SQL.addString("Results", _sResultDescription);
                SQL.addInt("ResultCode", _iResultCode);
                SQL.addString("TransactionNumber", _sTransactionNumber);
                SQL.addBool("DelayedAuthorization", _bDelayedAuthorization);
                SQL.addCurrency("TempAmount", (currency)_dTempAmount);
                SQL.addPreparedString("BnPaymentAccountID", _oProcess.process(PaymentAccountID));
                SQL.addZNInt("CCVaultID", CCVaultID);
                SQL.addString("UpdatorID", Common.AppUserName);
                SQL.addPreparedString("LastUpdate", "GetDate()");

                // The flag passed by ref records whether the transaction started. The finally
                // block rolls back whenever the flag is still true after the try, so an exception
                // before the commit reaches RollbackTrans with it set.
                Connection.BeginTrans("SaveTransactionAccount", ref bTransStarted);
                if (bInsert)
                {
                    SQL.addPreparedString("CreateDate", "GetDate()");
                    SQL.addString("CreatorID", Common.AppUserName);
                    // Stores the new identity so the reference and link rows below point at this
                    // row.
                    _iChargeAccountTransactionID = Connection.ExecuteStatement(SQL, SQLStatement.StatementType.stInsert, true);
                }
                else if (bUpdate)
                {
                    SQL.Where.Append("ChargeAccountTransactionID = [@ChargeAccountTransactionID]");
                    SQL.Where.addInt("@ChargeAccountTransactionID", _iChargeAccountTransactionID);
                    Connection.ExecuteStatement(SQL, SQLStatement.StatementType.stUpdate, false);

                }

                // A reference row is added on every save while ReferenceNumber is set. It is reset
                // only by loads and changed by ProcessCharge, so saving twice after one charge
                // adds it twice.
                if (ReferenceNumber.Length > 0)
                {
                    SQL.Reset("ARChargeAccountTransactionReferences");
                    SQL.addInt("ChargeAccountTransactionID", _iChargeAccountTransactionID);
                    SQL.addInt("ReferenceNumber", int.Parse(ReferenceNumber));
                    SQL.addInt("ChargeType", (int)ChargeType);
                    Connection.ExecuteStatement(SQL, SQLStatement.StatementType.stInsert, false);
                }

                if (bInsertTransactionSource)
                {
                    string sTransactionTable = "";
                    string sTransactionIdCol = "";
                    int iTransactionID = 0;
                    // Each destination supplies its link table, ID column and the matching source
                    // ID property.
                    switch (_nChargeAccountDestType)
                    {

                        case enumChargeAccountDestType.cadtSCWorkOrderTransaction:
                            sTransactionTable = "SCWorkOrderChargeTransactions";
                            sTransactionIdCol = "WorkOrderID";
                            iTransactionID = WorkOrderID;
                            break;

                        case enumChargeAccountDestType.cadtSOOrderTransaction:
                            sTransactionTable = "SOOrderChargeTransactions";
                            sTransactionIdCol = "SOID";
                            iTransactionID = SOID;
                            break;

                        case enumChargeAccountDestType.cadtARInvoiceTransaction:
                            sTransactionTable = "ARInvoiceChargeTransactions";
                            sTransactionIdCol = "InvoiceID";
                            iTransactionID = InvoiceID;
                            break;

                        case enumChargeAccountDestType.cadtSCReportBillGroupTransaction:
                            sTransactionTable = "SCReportBillGroupChargeTransactions";
                            sTransactionIdCol = "ReportBillGroupID";
                            iTransactionID = ReportBillGroupID;
                            break;

                        case enumChargeAccountDestType.cadtARReceiptTransaction:
                            sTransactionTable = "ARReceiptChargeTransactions";
                            sTransactionIdCol = "ReceiptID";
                            iTransactionID = ReceiptID;
                            break;
                    }

                    // ScheduledDate is passed through but used only for invoice links.
                    Connection.ExecuteSQLString(GetTransactionInsertString(sTransactionTable, sTransactionIdCol, iTransactionID, ChargeAccountTransactionID, ScheduledDate));
                }


                Connection.CommitTrans("SaveTransactionAccount", ref bTransStarted);
            }
            finally
            {
                if (bTransStarted)
                {
                    Connection.RollbackTrans("SaveTransactionAccount", bTransStarted);
                }
            }

        }

        /// <summary>
        /// Builds the SQL that links a source record to a transaction. Invoice links also store
        /// ScheduledDate. When the same transaction is also linked to a sales order, the script
        /// copies the transaction row with its results cleared and points the order link at the
        /// copy. If no copy was made, because the row had no ChargeAccountID, it deletes the order
        /// link instead. The invoice and the order then never share one row. Other destinations get
        /// a plain two-column insert.
        /// </summary>
        private SQLString GetTransactionInsertString(string TableName, string ColumnName, int SourceID, int ChargeAccountTransactionID, DateTime ScheduledDate)
        {
            SQLString strInsert = new SQLString();

            if (_nChargeAccountDestType == enumChargeAccountDestType.cadtARInvoiceTransaction)
            {
                strInsert.Append("INSERT INTO [@TableName] ([@ColumnName], ChargeAccountTransactionID, ScheduledDate) VALUES ([@SourceID], [@ChargeAccountTransactionID], [@ScheduledDate]);" + CrLf +
                            CrLf +
                            "DECLARE @SOID INT, @NewChargeAccountTransactionID INT" + CrLf +
                            "SELECT @SOID = t.SOID FROM SOOrderChargeTransactions t WHERE ChargeAccountTransactionID = [@ChargeAccountTransactionID]" + CrLf +
                            "IF @SOID > 0" + CrLf +
                            "BEGIN" + CrLf +
                                "\t\t" + CrLf +
                                "    INSERT INTO ARChargeAccountTransactions (ChargeAccountTypeID, Name, Address, City, State, Zip, BnCdNumber, CardNumber, ChargeAccountInfo, ExpDate, SecurityCode, Active, CreatorID, UpdatorID, CreateDate, LastUpdate, AuthorizationNumber, PNREF, Results, DelayedAuthorization, TempAmount, BnRoutingNumber, RoutingNumber, BankName, BnPaymentAccountID, TransactionNumber, ResultCode, ChargeAccountID, Phone, CCVaultID)" + CrLf +
                            "    SELECT ChargeAccountTypeID, Name, Address, City, State, Zip, BnCdNumber, CardNumber, ChargeAccountInfo, ExpDate, SecurityCode = NULL, Active, CreatorID = [@UserID], UpdatorID = [@UserID], GETDATE(), GETDATE(), AuthorizationNumber = '', PNREF = '', Results = '', DelayedAuthorization = 0, TempAmount = 0, BnRoutingNumber, RoutingNumber, BankName, BnPaymentAccountID, TransactionNumber = '', ResultCode = 0, ChargeAccountID, Phone, CCVaultID" + CrLf +
                            "    FROM ARChargeAccountTransactions" + CrLf +
                            "    WHERE ChargeAccountTransactionID = [@ChargeAccountTransactionID] AND ChargeAccountID IS NOT NULL" + CrLf +
                            CrLf +
                            "    IF @@ROWCOUNT > 0\t\t" + CrLf +
                            "        SELECT @NewChargeAccountTransactionID = @@IDENTITY" + CrLf +
                            CrLf +
                            "    IF @NewChargeAccountTransactionID > 0" + CrLf +
                            "        UPDATE SOOrderChargeTransactions SET ChargeAccountTransactionID = @NewChargeAccountTransactionID WHERE SOID = @SOID" + CrLf +
                            "    ELSE" + CrLf +
                            "        DELETE FROM SOOrderChargeTransactions WHERE ChargeAccountTransactionID = [@ChargeAccountTransactionID]" + CrLf +
                            "END ");
                // addZNDateTime fills the ScheduledDate placeholder. @UserID fills CreatorID and
                // UpdatorID of the copied row.
                strInsert.addZNDateTime("@ScheduledDate", ScheduledDate);
                strInsert.addString("@UserID", Environment.Common.AppUserName);
            }
            else
            {
                strInsert.Append("INSERT INTO [@TableName] ([@ColumnName], ChargeAccountTransactionID) VALUES ([@SourceID], [@ChargeAccountTransactionID])");
            }

            // The table and column names are inserted as prepared text, and the two IDs as ints.
            strInsert.addPreparedString("@TableName", TableName);
            strInsert.addPreparedString("@ColumnName", ColumnName);
            strInsert.addInt("@SourceID", SourceID);
            strInsert.addInt("@ChargeAccountTransactionID", ChargeAccountTransactionID);

            return strInsert;
        }

        /// <summary>
        /// Reports whether the saved account is referenced. Each half of the UNION returns a row
        /// only through HAVING Count(*) &gt; 0, so any returned row means some transaction, or an
        /// active contract as ChargeAccountID or OvgBillToChargeAccountID, uses the account. The
        /// boolean returned by ExecuteSQLStringWithRs is taken as the answer. An ID equal to
        /// Basic.IDNull returns false without a query.
        /// </summary>
        public bool IsInUseChargeAccount()
        {
            if (ChargeAccountID == Basic.IDNull)
                return false;

            SQLString strCount = new SQLString();
            Results rs = null;

            strCount.Append("SELECT Count(*) [Count] FROM ARChargeAccountTransactions WHERE ChargeAccountID = [@ChargeAccountID] HAVING Count(*) > 0");
            strCount.Append("UNION SELECT Count(*) [Count] FROM SCContracts WHERE Active = 1 AND (ChargeAccountID = [@ChargeAccountID] OR OvgBillToChargeAccountID = [@ChargeAccountID]) HAVING Count(*) > 0");

            strCount.addInt("@ChargeAccountID", ChargeAccountID);
            bool bInUse = Connection.ExecuteSQLStringWithRs(strCount, out rs);
            Connection.CloseResults(rs);
            rs = null;
            return bInUse;
        }

        /// <summary>
        /// Removes the record named by the destination type. For the customer type, the account row
        /// is deleted. For work orders and sales orders, the link row is deleted and the
        /// transaction is detached by nulling its ChargeAccountID. The card is then removed from
        /// the vault when a payment ID exists. It returns true whenever it completes, and failures
        /// surface as exceptions.
        /// </summary>
        public bool Delete()
        {
            string sSQL = "";
            switch (ChargeAccountDestType)
            {
                case enumChargeAccountDestType.cadtARCustomer:
                    sSQL = "DELETE FROM ARChargeAccounts WHERE ChargeAccountID = " + _iChargeAccountID.ToString();
                    break;

                case enumChargeAccountDestType.cadtSCWorkOrderTransaction:
                    sSQL = "DELETE FROM SCWorkOrderChargeTransactions WHERE WorkOrderID = " + _iWorkOrderID.ToString();
                    sSQL += CrLf + "UPDATE ARChargeAccountTransactions SET ChargeAccountID = NULL WHERE ChargeAccountTransactionID = " + _iChargeAccountTransactionID.ToString();
                    break;

                case enumChargeAccountDestType.cadtSOOrderTransaction:
                    sSQL = "DELETE FROM SOOrderChargeTransactions WHERE SOID = " + _iSOID.ToString();
                    sSQL += CrLf + "UPDATE ARChargeAccountTransactions SET ChargeAccountID = NULL WHERE ChargeAccountTransactionID = " + _iChargeAccountTransactionID.ToString();
                    break;
            }

            Connection.ExecuteSQLString(new SQLString(sSQL));

            if (_sPaymentAccountID.Length > 0)
            {
                // The vault entry is removed when the customer's own account is deleted, or when
                // the object has no saved account ID (below 1). A transaction tied to a saved
                // account leaves the vault entry alone.
                if ((_iChargeAccountID == 0 || _iChargeAccountID < 1) || ChargeAccountDestType == enumChargeAccountDestType.cadtARCustomer)
                {
                    Processor oCCProcessor = new Processor((Processor.enmVaultSystems)CoDBUtilities.ClientRegistry.CCVaultID, Environment.Common.Company);
                    oCCProcessor.oCC.NameOnAccount = _sNameOnAccount;
                    oCCProcessor.oCC.MaskedCardNumber = _sAccountNumber;
                    oCCProcessor.oCC.PaymentAccountID = _sPaymentAccountID;
                    oCCProcessor.oCC.ChargeAccountTypeID = _iChargeAccountTypeID;
                    oCCProcessor.DeleteCard();
                    oCCProcessor = null;
                }
            }

            return true;
        }

        #endregion

        /// <summary>
        /// No clone exists yet, so IsDirty reports true until a load or CreateClone.
        /// </summary>
        public CoARChargeAccount()
        {
            ResetValues();
        }

        /// <summary>
        /// Runs Dispose when the object is finalized.
        /// </summary>
        ~CoARChargeAccount()
        {
            Dispose();
        }

        /// <summary>
        /// Drops the converter and the snapshot. Loading or saving afterwards would dereference the
        /// null _oProcess.
        /// </summary>
        public void Dispose()
        {
            _oProcess = null;
            _oClone = null;
        }

        /// <summary>
        /// Copies the data fields from another account and shares its snapshot reference, so
        /// IsDirty here compares against the source's clone. Not copied: ReferenceNumber,
        /// ChargeType, the destination type, the preserve flag and the Level 3 fields.
        /// </summary>
        public void CopyFrom(CoARChargeAccount objChargeAccount)
        {
            _iChargeAccountID = objChargeAccount.ChargeAccountID;
            _iChargeAccountTransactionID = objChargeAccount.ChargeAccountTransactionID;
            _iChargeAccountTypeID = objChargeAccount.ChargeAccountTypeID;
            _bIsACHType = objChargeAccount.IsACHType;
            _iCustomerID = objChargeAccount.CustomerID;
            _sNameOnAccount = objChargeAccount.NameOnAccount;
            _sAddress = objChargeAccount.Address;
            _sCity = objChargeAccount.City;
            _sState = objChargeAccount.State;
            _sZip = objChargeAccount.Zip;
            _sPhone = objChargeAccount.Phone;

            _sAccountNumber = objChargeAccount.AccountNumber;
            _sChargeAccountInfo = objChargeAccount.ChargeAccountInfo;
            _dExpDate = objChargeAccount.ExpDate;

            _sRemarks = objChargeAccount.Remarks;
            _sPaymentAccountID = objChargeAccount.PaymentAccountID;
            _sBnPaymentAccountID = objChargeAccount.BnPaymentAccountID;
            _iCCVaultID = objChargeAccount.CCVaultID;
            _bActive = objChargeAccount.Active;
            _bDelayedAuthorization = objChargeAccount.DelayedAuthorization;

            _sAuthorizationNumber = objChargeAccount.AuthorizationNumber;
            _sTransactionNumber = objChargeAccount.TransactionNumber;
            _dTempAmount = objChargeAccount.TempAmount;
            _iResultCode = objChargeAccount.ResultCode;
            _sResultDescription = objChargeAccount.ResultDescription;

            _iSOID = objChargeAccount.SOID;
            _iInvoiceID = objChargeAccount.InvoiceID;
            _iWorkOrderID = objChargeAccount.WorkOrderID;
            _iReportBillGroupID = objChargeAccount.ReportBillGroupID;
            _iReceiptID = objChargeAccount.ReceiptID;

            _oClone = objChargeAccount.Clone;
        }

        /// <summary>
        /// Fills a snapshot with the same data fields as CopyFrom, minus the clone reference. The
        /// destination type is not copied, so a clone keeps the cadtARCustomer default.
        /// </summary>
        internal void CloneOf(CoARChargeAccount oChargeAccount)
        {
            _iChargeAccountID = oChargeAccount.ChargeAccountID;
            _iChargeAccountTransactionID = oChargeAccount.ChargeAccountTransactionID;
            _iChargeAccountTypeID = oChargeAccount.ChargeAccountTypeID;
            _bIsACHType = oChargeAccount.IsACHType;
            _iCustomerID = oChargeAccount.CustomerID;
            _sNameOnAccount = oChargeAccount.NameOnAccount;
            _sAddress = oChargeAccount.Address;
            _sCity = oChargeAccount.City;
            _sState = oChargeAccount.State;
            _sZip = oChargeAccount.Zip;
            _sPhone = oChargeAccount.Phone;
            _sAccountNumber = oChargeAccount.AccountNumber;
            _sChargeAccountInfo = oChargeAccount.ChargeAccountInfo;
            _dExpDate = oChargeAccount.ExpDate;
            _sRemarks = oChargeAccount.Remarks;
            _sPaymentAccountID = oChargeAccount.PaymentAccountID;
            _sBnPaymentAccountID = oChargeAccount.BnPaymentAccountID;
            _iCCVaultID = oChargeAccount.CCVaultID;
            _bActive = oChargeAccount.Active;
            _bDelayedAuthorization = oChargeAccount.DelayedAuthorization;
            _sAuthorizationNumber = oChargeAccount.AuthorizationNumber;
            _sTransactionNumber = oChargeAccount.TransactionNumber;
            _dTempAmount = oChargeAccount.TempAmount;
            _iResultCode = oChargeAccount.ResultCode;
            _sResultDescription = oChargeAccount.ResultDescription;

            _iSOID = oChargeAccount.SOID;
            _iInvoiceID = oChargeAccount.InvoiceID;
            _iWorkOrderID = oChargeAccount.WorkOrderID;
            _iReportBillGroupID = oChargeAccount.ReportBillGroupID;
            _iReceiptID = oChargeAccount.ReceiptID;
        }

        /// <summary>
        /// Each call replaces the previous snapshot with one of the current values. It is also
        /// called at the end of every load.
        /// </summary>
        public CoARChargeAccount CreateClone()
        {
            _oClone = new CoARChargeAccount();
            _oClone.CloneOf(this);
            return _oClone;
        }

        /// <summary>
        /// Reports whether the compared fields differ from the snapshot, returning true when no
        /// snapshot exists. Remarks, ChargeAccountInfo, PaymentAccountID, amounts and results are
        /// not compared.
        /// </summary>
        public bool IsDirty()
        {
            if (_oClone == null)
                return true;

            // The snapshot's destination is always cadtARCustomer, because CloneOf does not copy
            // it, so this test fires for every other current destination. It then returns true
            // unless a reference is being preserved on a non-receipt destination. Example: a
            // loaded work-order transaction without preserve is dirty at once.
            if (_oClone.ChargeAccountDestType != ChargeAccountDestType)
            {
                if (!_bPreserveRef || _nChargeAccountDestType == enumChargeAccountDestType.cadtARReceiptTransaction)
                    return true;
            }

            if (_oClone.ChargeAccountTypeID != ChargeAccountTypeID)
                return true;

            if (_oClone.NameOnAccount != NameOnAccount)
                return true;

            if (_oClone.Address != Address)
                return true;

            if (_oClone.City != City)
                return true;

            if (_oClone.State != State)
                return true;

            if (_oClone.Zip != Zip)
                return true;

            if (_oClone.Phone != Phone)
                return true;

            if (_oClone.AccountNumber != AccountNumber)
                return true;

            if (_oClone.ExpDate != ExpDate)
                return true;

            // An authorization change counts only for transaction destinations, not for the
            // customer's saved account.
            if (_oClone.AuthorizationNumber != AuthorizationNumber && _nChargeAccountDestType != enumChargeAccountDestType.cadtARCustomer)
                return true;

            return false;
        }

        /// <summary>
        /// Clears every data field, ReferenceNumber included. The destination type, preserve flag,
        /// ChargeType, clone and Level 3 fields keep their values.
        /// </summary>
        private void ResetValues()
        {
            _iChargeAccountID = 0;
            _iChargeAccountTransactionID = 0;
            _iChargeAccountTypeID = 0;
            _bIsACHType = false;
            _iCustomerID = 0;
            _sNameOnAccount = "";
            _sAddress = "";
            _sCity = "";
            _sState = "";
            _sZip = "";
            _sPhone = "";

            _sAccountNumber = "";
            _sChargeAccountInfo = "";
            _dExpDate = Basic.DateNull;

            _sRemarks = "";
            _sPaymentAccountID = "";
            _sBnPaymentAccountID = "";
            _iCCVaultID = 0;
            _bActive = true;
            _bDelayedAuthorization = false;

            _sAuthorizationNumber = "";
            _sTransactionNumber = "";
            _sReferenceNumber = "";

            _dTempAmount = 0.0;
            _iResultCode = 0;
            _sResultDescription = "";

            _iSOID = 0;
            _iInvoiceID = 0;
            _iWorkOrderID = 0;
            _iReportBillGroupID = 0;
            _iReceiptID = 0;
        }

    }
}
