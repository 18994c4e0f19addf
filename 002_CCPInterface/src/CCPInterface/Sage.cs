using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Windows.Forms;
using System.Net;
using System.Text;
using System.IO;
using System.Web.Script.Serialization;
using System.Security.Cryptography;


namespace CCPInterface {
    [System.Runtime.InteropServices.ComVisible(false)]
    class Sage : IVaultSystem {
        private CCObject _oCC;
        internal const string APPLICATION_ID = "YOUR_APPLICATION_ID";

        #region Class level variables
        IWin32Window _frmParent;
        /// <summary>
        /// This gets the "tail end" of the constructor for naming internally
        /// This need to be accurate to match the system to the database.
        /// </summary>
        private string ME_NAME = "Sage";

        /// <summary>
        /// This is the API urls
        /// </summary>

        String _sVaultURL = "";
        String _sCCVaultTransURL = "";
        String _sACHVaultTransURL = "";
        String _sTransURL = "";
        String _sReportingURL = "";
        String _sHostedPaymentsURL = "";
        String _sBankcardRootURL = "";

        // Direct API URL and key information
        string _sMerchantID = "";
        string _sMerchantKey = "";
        string _sOriginatorID = "";
        string _sEIN = "";
        /// <summary>
        /// _client_secret keys the HMAC in ProcessRequest; _client_id is sent as the clientId
        /// header.
        /// </summary>
        string _client_secret = "YOUR_CLIENT_SECRET";
        string _client_id = "YOUR_CLIENT_ID";
        /// <summary>
        /// Reference from the last parsed JSON API response. The Level 3 line-item URL is built
        /// from it.
        /// </summary>
        string _sRefID = "";

        #endregion Class level variables

        #region Public Methods
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="oCC">CCObject being used for this vault process</param>
        /// <param name="frm">Parent for form to show</param>
        public Sage(ref CCObject oCC, ref IWin32Window frm) {
            // Operations other than the settings methods use _oCC, so they need this constructor
            // rather than the parameterless one.
            _oCC = oCC;
            _frmParent = frm;
        }
        /// <summary>
        /// Constructor
        /// </summary>
        public Sage() {
            //Required for COM visibility
        }
        /// <summary>
        /// Get the needed values for the vault process from the database, and asigns them
        /// to their class level variables to be used by the vault system.
        /// </summary>
        /// <param name="con">Connection to the database</param>
        /// <param name="sCompanyID">Company ID</param>
        public void GetSettings(DbConnection con, String sCompanyID) {
            DG.DB.Results rs = null;

            try {

                //Get Values that pertain to this company
                DG.DB.SQLString sqlString = new DG.DB.SQLString();
                // The LIKE pattern can match more names than the keys below, since '_' and '%' are
                // wildcards. Each row is therefore matched against an exact name.
                sqlString.Append("SELECT * FROM CoSystem..CoCompanyRegValues WHERE [Name] LIKE '[@CompanyID]_Sage%'");
                sqlString.addPreparedString("@CompanyID", sCompanyID.Replace("'", "''"));

                if (DG.DB.Connection.ExecuteSQLStringWithRs(sqlString, out rs)) {
                    while (rs.HasMoreRecords()) {
                        // Both sides are lower-cased, so key case in the table does not matter.
                        // Unknown names are ignored, and when a name repeats, the last row wins.
                        string sName = rs.NZFieldValueString("Name").ToLower();
                        string sValue = rs.NZFieldValueString("Value");

                        if (sName == (sCompanyID + "_SageVaultURL").ToLower()) {
                            _sVaultURL = sValue;
                        } else if (sName == (sCompanyID + "_SageCCVaultTransURL").ToLower()) {
                            _sCCVaultTransURL = sValue;
                        } else if (sName == (sCompanyID + "_SageACHVaultTransURL").ToLower()) {
                            _sACHVaultTransURL = sValue;
                        } else if (sName == (sCompanyID + "_SageTransURL").ToLower()) {
                            _sTransURL = sValue;
                        } else if (sName == (sCompanyID + "_SageReportingURL").ToLower()) {
                            _sReportingURL = sValue;
                        } else if (sName == (sCompanyID + "_SageBankcardRootURL").ToLower()) {
                            _sBankcardRootURL = sValue;
                        } else if (sName == (sCompanyID + "_SageHostedPaymentsURL").ToLower()) {
                            _sHostedPaymentsURL = sValue;
                        } else if (sName == (sCompanyID + "_SageMerchantID").ToLower()) {
                            _sMerchantID = sValue;
                        } else if (sName == (sCompanyID + "_SageMerchantKey").ToLower()) {
                            _sMerchantKey = sValue;
                        } else if (sName == (sCompanyID + "_SageOriginatorID").ToLower()) {
                            _sOriginatorID = sValue;
                        } else if (sName == (sCompanyID + "_SageEIN").ToLower()) {
                            _sEIN = sValue;
                        }

                        rs.MoveNext();
                    }

                } else {
                    // These defaults apply only when the query itself fails. A query that succeeds
                    // with no rows leaves the fields empty. Merchant ID and key stay empty in both
                    // cases, so CredentialsExist fails until settings are saved.
                    _sVaultURL = "https://gateway.sagepayments.net/web_services/wsVault/wsVault.asmx";
                    _sCCVaultTransURL = "https://gateway.sagepayments.net/web_services/wsVault/wsVaultBankcard.asmx";
                    _sACHVaultTransURL  = "https://gateway.sagepayments.net/web_services/wsVault/wsVaultVirtualCheck.asmx";
                    _sTransURL = "https://gateway.sagepayments.net/web_services/vterm_extensions/transaction_processing.asmx";
                    _sReportingURL = "https://gateway.sagepayments.net/web_services/vterm_extensions/reporting.asmx";
                    _sHostedPaymentsURL = "https://www.sageexchange.com/VirtualPaymentTerminal/frmPayment.aspx";
                    _sBankcardRootURL = "https://api-cert.sagepayments.com/bankcard/v1/charges{0}";
                    _sMerchantID = "";
                    _sMerchantKey = "";
                    _sOriginatorID = "";
                    _sEIN = "";
                }

                return;
            } catch (Exception ex) {
                // Errors are only shown to the user. The method returns with whatever values were
                // loaded before the failure.
                MessageBox.Show(_frmParent, "Error retreiving Sage settings.  Error: " + ex.Message);
                return;
            } finally {
                if (rs != null) {
                    DG.DB.Connection.CloseResults(rs);
                }
            }
        }

        /// <summary>
        /// Save the vault settings to the database
        /// </summary>
        /// <param name="con">Connection to the database</param>
        /// <param name="sCompanyID">Company ID</param>
        private void SaveSettings(DbConnection con, String sCompanyID) {
            try {

                string strSQL;
                // Each key name here must match the names read in GetSettings. The statements are
                // joined with CRLF and run as one command.
                strSQL = Utils.SetRegValue(sCompanyID + "_SageVaultURL", _sVaultURL, sCompanyID) + "\r\n";
                strSQL = strSQL + Utils.SetRegValue(sCompanyID + "_SageCCVaultTransURL", _sCCVaultTransURL, sCompanyID) + "\r\n";
                strSQL = strSQL + Utils.SetRegValue(sCompanyID + "_SageACHVaultTransURL", _sACHVaultTransURL, sCompanyID) + "\r\n";
                strSQL = strSQL + Utils.SetRegValue(sCompanyID + "_SageTransURL", _sTransURL, sCompanyID) + "\r\n";
                strSQL = strSQL + Utils.SetRegValue(sCompanyID + "_SageReportingURL", _sReportingURL, sCompanyID) + "\r\n";
                strSQL = strSQL + Utils.SetRegValue(sCompanyID + "_SageHostedPaymentsURL", _sHostedPaymentsURL, sCompanyID) + "\r\n";
                strSQL = strSQL + Utils.SetRegValue(sCompanyID + "_SageBankcardRootURL", _sBankcardRootURL, sCompanyID) + "\r\n";
                strSQL = strSQL + Utils.SetRegValue(sCompanyID + "_SageMerchantID", _sMerchantID, sCompanyID) + "\r\n";
                strSQL = strSQL + Utils.SetRegValue(sCompanyID + "_SageMerchantKey", _sMerchantKey, sCompanyID) + "\r\n";
                strSQL = strSQL + Utils.SetRegValue(sCompanyID + "_SageOriginatorID", _sOriginatorID, sCompanyID) + "\r\n";
                strSQL = strSQL + Utils.SetRegValue(sCompanyID + "_SageEIN", _sEIN, sCompanyID) + "\r\n";
                strSQL = strSQL + Utils.SetRegValue("SID", Utils.GetSID(con), sCompanyID) + "\r\n";

                DbCommand cmdSQL = con.CreateCommand();
                cmdSQL.CommandText = strSQL; cmdSQL.CommandType = CommandType.Text; cmdSQL.Connection = con;
                cmdSQL.ExecuteNonQuery();
            } catch (Exception ex) {
                MessageBox.Show(_frmParent, "Error inserting Sage settings. Error: " + ex.Message);
            }
        }
        /// <summary>
        /// Show the setting form and get the new values
        /// </summary>
        /// <param name="con">Conection to the database</param>
        /// <param name="sCompanyID">Company ID</param>
        /// <returns>True/False if the settings were saved</returns>
        public bool ShowSettings(DbConnection con, String sCompanyID) {
            bool rc = false;

            // Reloads the stored values first so the form shows what is in the database. A
            // cancelled dialog leaves the fields loaded but unsaved.
            GetSettings(con, sCompanyID);
            SageSettings frm = new CCPInterface.SageSettings(_sVaultURL, _sCCVaultTransURL, _sACHVaultTransURL, _sTransURL,
                _sReportingURL, _sHostedPaymentsURL, _sBankcardRootURL,
                _sMerchantID, _sMerchantKey, _sOriginatorID, _sEIN, _frmParent);
            frm.ShowDialog(_frmParent);
            if (frm.DialogResult == DialogResult.OK) {

                _sVaultURL = frm.txtVaultURL.Text;
                _sCCVaultTransURL = frm.txtCCVaultTransURL.Text;
                _sACHVaultTransURL = frm.txtACHVaultTransURL.Text;
                _sTransURL = frm.txtTransURL.Text;
                _sReportingURL = frm.txtReportingURL.Text;
                _sHostedPaymentsURL = frm.txtHostedPaymentsURL.Text;
                _sBankcardRootURL = frm.txtBankcardRootURL.Text;
                _sMerchantID = frm.txtMerchantID.Text;
                _sMerchantKey = frm.txtMerchantKey.Text;
                _sOriginatorID = frm.txtOriginatorID.Text;
                _sEIN = frm.txtEIN.Text;

                SaveSettings(con, sCompanyID);
                rc = true;
            }
            frm.Dispose();
            frm = null;
            return rc;
        }

        /// <summary>
        /// Show provider UI that allows ENTERING and SAVING card number and expiration date without processing.
        /// </summary>
        /// <returns>
        /// True if successful
        /// </returns>
        public bool EnterCard() {
            //Ok intresting. There shall be no DirectAPI for sage... because they do not give the
            //frame with the callback requirements that really lets you get that. They give us
            // a method for looking up a transaction (with a transaction ID), which we manually
            // have to fill in with a from post and wait for call back - which we would not have
            // built the direct api for (the callback). So, instead we just will handle
            // the frame for enter card, doing charge card and authorize card...

            if (!CredentialsExist()) {
                return false;
            }

            ACHInfo achFrm;
            // IsACHType or ChargeAccountTypeID 7 or 6 takes the bank-account dialog instead of the
            // hosted card page.
            if (_oCC.IsACHType || _oCC.ChargeAccountTypeID == 7 || _oCC.ChargeAccountTypeID == 6) {
                // Get ACH account information
                achFrm = new ACHInfo();
                achFrm.ShowDialog(_frmParent);
                if (achFrm.DialogResult == DialogResult.OK) {
                    return AddACHAccount(achFrm.txtAccountNumber.Text,
                                         achFrm.txtRoutingNumber.Text,
                                         achFrm.optChecking.Checked);
                } else {
                    return false; // Cancel button pressed
                }
            }

            SageFrame webFrm = new SageFrame(_oCC);
            // A fresh GUID identifies this hosted-page session. The same value is given to the
            // frame and then used to query the outcome.
            string sGuid = Guid.NewGuid().ToString();
            webFrm.InitForEnterCard(_sMerchantID, _sMerchantKey, _sHostedPaymentsURL, sGuid);

            webFrm.ShowDialog(_frmParent);

            // The result comes from the status query, not from how the dialog closed. A closed or
            // cancelled page shows up as a failed query.
            return GetVaultAddData(sGuid);
        }
        /// <summary>
        /// A call back must show the frame to present the information securely (for use after posting for enter card).
        /// Allows the processor to fill in all the needed values from their API.
        /// </summary>
        /// <param name="VaultGUID">guid being used</param>
        /// <returns>bool for if successful or not</returns>
        private bool GetVaultAddData(string VaultGUID) {
            string restext = "";
            int nSageRC;

            try {

                // Get info from the frame 
                Request_v1 oReq = new Request_v1();
                oReq.Application = new ApplicationType();
                oReq.VaultStatusQuery = new VaultStatusQueryType();
                // The query is keyed by the session GUID passed to the hosted frame. On success
                // the vault token comes back in VaultResponse.GUID.
                oReq.VaultStatusQuery.Merchant = new MerchantType(_sMerchantID, _sMerchantKey);
                oReq.VaultStatusQuery.VaultID = VaultGUID;

                Response_v1 resp = oReq.GetResponse(_sHostedPaymentsURL);

                if (resp.VaultStatusQueryResponse.Response.ResponseIndicator == "A") {
                    nSageRC = 0;
                } else {
                    nSageRC = SageUtils.GetIntFromString(resp.VaultStatusQueryResponse.Response.ResponseCode);
                }
                restext = SageUtils.StringNZ(resp.VaultStatusQueryResponse.Response.ResponseMessage);

                if (nSageRC == 0) {

                    _oCC.PaymentAccountID = resp.VaultStatusQueryResponse.VaultResponse.GUID;
                    // ExpirationDate is read as MMYY, and the day is always set to 1. E.g. "1226"
                    // gives 2026-12-01. Years are always taken as 2000 plus the two digits.
                    _oCC.ExpDate = new DateTime((2000 + int.Parse(resp.VaultStatusQueryResponse.VaultResponse.ExpirationDate.Substring(2, 2))),
                                                 int.Parse(resp.VaultStatusQueryResponse.VaultResponse.ExpirationDate.Substring(0, 2)),
                                                 1);
                    _oCC.MaskedCardNumber = resp.VaultStatusQueryResponse.VaultResponse.Last4;
                    _oCC.ChargeAccountTypeID = (int)SageUtils.GetChargeMethodTypeID(resp.VaultStatusQueryResponse.VaultResponse.PaymentTypeID);
                }

            } catch (Exception ex) {
                nSageRC = (int)SageRC.OTHER_ERROR;
                restext = ex.Message;
            }

            // Results are recorded on every path, success or failure, so callers can always read
            // the code and message.
            _oCC.SetResults(nSageRC, restext);
            return (nSageRC == 0);
        }
        /// <summary>
        /// This call shall send the passed string in the object together with a
        // guid set in the constructor to the processor (used instead of guid when
        // guid creation is out of the consumers control) in external sources.
        /// </summary>
        /// <param name="sData">the card number</param>
        /// <returns>bool for if successful or not</returns>
        public bool InitialDataTransfer(String sData) {
            CCPInterface.SageVault.wsVault oVault = new CCPInterface.SageVault.wsVault();
            DataSet myData = new DataSet();
            String strError = "";
            int intCode = 0;

            oVault.Url = _sVaultURL;
            try {
                sData = CleansePAN(sData);
                // Masking always uses 12 X's followed by the last four digits, e.g.
                // "1234-5678-9012-3456" becomes "XXXXXXXXXXXX3456". Four or fewer digits are
                // appended whole.
                if (sData.Length > 4) {
                    _oCC.MaskedCardNumber = "XXXXXXXXXXXX" + sData.Substring(sData.Length - 4, 4);
                } else {
                    _oCC.MaskedCardNumber = "XXXXXXXXXXXX" + sData;
                }
                // The expiry is sent as MMyy, e.g. March 2027 becomes "0327".
                myData = oVault.INSERT_CREDIT_CARD_DATA(_sMerchantID, _sMerchantKey, CleansePAN(sData), _oCC.ExpDate.ToString("MMyy"));

                strError = myData.Tables[0].Rows[0]["MESSAGE"].ToString();
                // Only a literal "false", in any case, counts as failure. Any other value is
                // treated as success and the GUID is stored as the token.
                if (myData.Tables[0].Rows[0]["SUCCESS"].ToString().ToLower() == "false") {
                    intCode = (int)SageRC.OTHER_ERROR;
                } else {
                    _oCC.PaymentAccountID = myData.Tables[0].Rows[0]["GUID"].ToString();
                }
                
            } catch (Exception ex) {
                strError = ex.Message;
                intCode = (int)SageRC.OTHER_ERROR;
            }

            _oCC.SetResults(intCode, strError);

            return (intCode == (int)SageRC.SUCCESS); //Transfer successful
        }

        /// <summary>
        /// Remove all chars from scan that are not an integer
        /// </summary>
        /// <param name="sData"></param>
        /// <returns></returns>
        private string CleansePAN(string sData) {
            // Keeps only the ASCII characters 0 to 9, so spaces, dashes and track separators are
            // dropped. E.g. "4111-1111 x" gives "41111111". Empty input returns "".
            char[] chars = sData.ToCharArray();
            sData = "";
            for (int i = 0; i < chars.Length; i++) {
                if (chars[i] == '0' || chars[i] == '1' || chars[i] == '2' || chars[i] == '3' || chars[i] == '4' ||
                    chars[i] == '5' || chars[i] == '6' || chars[i] == '7' || chars[i] == '8' || chars[i] == '9') {
                    sData += chars[i];
                }
            }
            return sData;
        }

        /// <summary>
        /// Get rid of a charge method's sensitive data.
        /// </summary>
        /// <returns></returns>
        public bool DeleteCard() {
            if (!CredentialsExist()) {
                return false;
            }
            try {
                CCPInterface.SageVault.wsVault myVault = new CCPInterface.SageVault.wsVault();
                myVault.Url = _sVaultURL;

                return myVault.DELETE_DATA(_sMerchantID, _sMerchantKey, _oCC.PaymentAccountID);
            } catch {
                return false;
            }
        }

        /// <summary>
        /// Retrieve card data from another location - put the non-sensitive parts
        /// on the CC object (MaskedCardNumber and ExpDate). Put the sensitive parts on the DirectAPI object.
        /// The consumer can look at DirectAPI to see if it has data on it...and then
        /// can do other calls for the processor (like a charge).
        /// </summary>
        /// <returns>true of false if it worked.</returns>
        public bool GetCardData() {
            //This was moved to the processor where needed (because the system only wants
            // masked values, and does not want the sensitive data.
            if (!CredentialsExist()) {
                return false;
            }
            string restext = "";
            int nSageRC;

            try {

                // Get masked and expiration data using the vault guid.

                Request_v1 oReq = new Request_v1();
                oReq.Application = new ApplicationType();
                oReq.VaultOperation = new VaultOperationType();
                oReq.VaultOperation.Merchant = new MerchantType(_sMerchantID, _sMerchantKey);
                oReq.VaultOperation.VaultStorage = new VaultStorageType();
                oReq.VaultOperation.VaultStorage.GUID = _oCC.PaymentAccountID;
                oReq.VaultOperation.VaultStorage.Service = VaultServiceType.RETRIEVE;

                Response_v1 resp = oReq.GetResponse(_sHostedPaymentsURL);

                // On success the masked number and expiry are copied to _oCC, as in GetVaultAddData.
                if (resp.VaultStatusQueryResponse.Response.ResponseIndicator == "A") {
                    nSageRC = 0;
                } else {
                    nSageRC = SageUtils.GetIntFromString(resp.VaultStatusQueryResponse.Response.ResponseCode);
                }
                restext = SageUtils.StringNZ(resp.VaultStatusQueryResponse.Response.ResponseMessage);

                if (nSageRC == 0) {
                    _oCC.ExpDate = new DateTime((2000 + int.Parse(resp.VaultStatusQueryResponse.VaultResponse.ExpirationDate.Substring(2, 2))),
                                                 int.Parse(resp.VaultStatusQueryResponse.VaultResponse.ExpirationDate.Substring(0, 2)),
                                                 1);
                    _oCC.MaskedCardNumber = resp.VaultStatusQueryResponse.VaultResponse.Last4;
                }

            } catch (Exception ex) {
                nSageRC = (int)SageRC.OTHER_ERROR;
                restext = ex.Message;
            }

            _oCC.SetResults(nSageRC, restext);
            return (nSageRC == (int)SageRC.SUCCESS);
        }

        /// <summary>
        /// Update card data from another location - put the non-sensitive parts
        /// from the CC object (oCC.ExpDate only). Put the sensitive parts
        /// on the DirectAPI object. The consumer can look at DirectAPI to see if
        /// it has data on it...and then can do other calls for the processor.
        /// </summary>
        /// <returns>true of false if it worked.</returns>
        public bool UpdateCardData() {
            //This was moved to the processor where needed (because the system only wants
            // masked values, and does not want the sensitive data.
            if (!CredentialsExist()) {
                return false;
            }
            // ACH accounts report success without a gateway call and without changing the results
            // on _oCC.
            if (_oCC.IsACHType) {
                return true;
            }
            DataSet myData = new DataSet();
            string restext = "";
            int nSageRC = 0;

            try {
                // Update the expiration date using the vault guid.

                CCPInterface.SageVault.wsVault myVault = new CCPInterface.SageVault.wsVault();
                myVault.Url = _sVaultURL;
                myData = myVault.UPDATE_CREDIT_CARD_EXPIRATION_DATE(_sMerchantID, _sMerchantKey, _oCC.PaymentAccountID, _oCC.ExpDate.ToString("MMyy"));

                restext = myData.Tables[0].Rows[0]["MESSAGE"].ToString();
                if (myData.Tables[0].Rows[0]["SUCCESS"].ToString().ToLower() == "false") {
                    nSageRC = (int)SageRC.OTHER_ERROR;
                }
            } catch (Exception ex) {
                restext = ex.Message;
                nSageRC = (int)SageRC.OTHER_ERROR;
            }

            _oCC.SetResults(nSageRC, restext);
            return (nSageRC == (int)SageRC.SUCCESS);
        }

        /// <summary>
        /// Show card data in a web frame - Sage does not have a single use API for this. During Charge or Enter Card, the 
        /// hosted auth payment page has the option to view the unmasked card number, but Sage does not have an API to facilitate
        /// this functionality.
        /// </summary>
        public void ShowFullCardNumber() {
            MessageBox.Show(_frmParent,
            "Vault processor does not support showing full card number.", ME_NAME,
            MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
        }

        /// <summary>
        /// Process the dataset being used, with the PA (missing the TID). 
        /// </summary>
        /// <returns>True if successful</returns>
        public bool ProcessCardByPaymentAccountID() {
            if (!CredentialsExist()) {
                return false;
            }

            DataSet myData = null;
            string restext = "";
            int nSageRC;
            bool bApproved = false;

            try {

                // Non-ACH requests delegate to ProcessCardByTransactionID, which checks
                // credentials again and chooses its own path.
                if (_oCC.IsACHType) {
                    CCPInterface.SageVaultACHTrans.wsVaultVirtualCheck myVault = new CCPInterface.SageVaultACHTrans.wsVaultVirtualCheck();
                    myVault.Url = _sACHVaultTransURL;
                    myData = myVault.VIRTUAL_CHECK_CCD_SALE(_sMerchantID, _sMerchantKey, _sOriginatorID, _sEIN,
                              _oCC.FirstName, _oCC.MiddleInitial, _oCC.LastName, "", _oCC.Address, _oCC.City, _oCC.State, _oCC.Zip, "", "",
                              _oCC.PaymentAccountID, _oCC.Amount.ToString("0.00"), "", "", "", _oCC.Phone, "", "", "", "", "", "", "");

                    bApproved = (myData.Tables[0].Rows[0]["APPROVAL_INDICATOR"].ToString() == "A");
                    nSageRC = bApproved ? (int)SageRC.SUCCESS : SageUtils.GetIntFromString(myData.Tables[0].Rows[0]["CODE"].ToString());
                    restext = myData.Tables[0].Rows[0]["MESSAGE"].ToString();
                    // ACH sales get an empty TID; only the REFERENCE is kept as the VAN.
                    _oCC.TransactionNumber = GetTransNumber("", StringManip.StringNZ(myData.Tables[0].Rows[0]["REFERENCE"])); // ACH transactions are not stored in batches, so no TID value needed
                } else {
                    return ProcessCardByTransactionID();
                }

            } catch (Exception ex) {
                restext = ex.Message;
                nSageRC = (int)SageRC.OTHER_ERROR;
            }

            _oCC.SetResults(nSageRC, restext);
            return bApproved;
        }

        /// <summary>
        /// Process the dataset being used, with the TID (missing PA). 
        /// </summary>
        /// <returns>True if successful</returns>
        public bool ProcessCardByTransactionID() {
            if (!CredentialsExist()) {
                return false;
            }

            //Check to see if we have a PA token for the direct API... then
            //we can do the direct API and avoid the complicatted & tricky
            //wallet.
            if (_oCC.PaymentAccountID.Length > 1) {
                // Any PaymentAccountID longer than one character takes the JSON API path.
                // Otherwise the sale completes a prior authorization using AuthorizationNumber and
                // the VAN stored at authorization time.
                return InitForProcessing();
            }

            DataSet myData = new DataSet();
            string restext = "";
            int nSageRC;
            bool bApproved = false;

            try {
                CCPInterface.SageTrans.TRANSACTION_PROCESSING myTrans = new CCPInterface.SageTrans.TRANSACTION_PROCESSING();
                myTrans.Url = _sTransURL;

                // Completes an earlier authorisation. It depends on AuthorizationNumber and the
                // VAN held in TransactionNumber from that authorisation; the sale's reference then
                // replaces that VAN.
                myData = myTrans.BANKCARD_PRIOR_AUTH_SALE(_sMerchantID, _sMerchantKey, _oCC.Amount.ToString("0.00"), "", "", _oCC.AuthorizationNumber, GetVANFromTrans(_oCC.TransactionNumber));
                bApproved = (myData.Tables[0].Rows[0]["APPROVAL_INDICATOR"].ToString() == "A");
                nSageRC = bApproved ? (int)SageRC.SUCCESS : SageUtils.GetIntFromString(myData.Tables[0].Rows[0]["CODE"].ToString());
                restext = myData.Tables[0].Rows[0]["MESSAGE"].ToString();
                _oCC.TransactionNumber = GetTransNumber("", StringManip.StringNZ(myData.Tables[0].Rows[0]["REFERENCE"]));

            } catch (Exception ex) {
                restext = ex.Message;
                nSageRC = (int)SageRC.OTHER_ERROR;
            }

            _oCC.SetResults(nSageRC, restext);
            return bApproved;
        }

        /// <summary>
        /// Process an ACH according to the routing and account number,
        /// without any vaulting.
        /// </summary>
        private bool ProcessACH(string sAccountNumber, string sRoutingNumber, bool bChecking) {
            if (!CredentialsExist()) {
                return false;
            }

            DataSet myData = null;
            string restext = "";
            int nSageRC;
            bool bApproved = false;

            try {
                CCPInterface.SageTrans.TRANSACTION_PROCESSING myTrans = new CCPInterface.SageTrans.TRANSACTION_PROCESSING();
                myTrans.Url = _sTransURL;

                // The raw account and routing numbers are sent directly, with no vault token.
                // "DDA" is sent for checking and "SAV" for savings.
                myData = myTrans.VIRTUAL_CHECK_CCD_SALE(_sMerchantID, _sMerchantKey, _sOriginatorID, _sEIN,
                          _oCC.FirstName, _oCC.MiddleInitial, _oCC.LastName, "", _oCC.Address, _oCC.City, _oCC.State, _oCC.Zip, "", "",
                          sRoutingNumber, sAccountNumber, bChecking ? "DDA" : "SAV", _oCC.Amount.ToString("0.00"), "", "", "", _oCC.Phone, "", "", "", "", "", "", "");

                bApproved = myData.Tables[0].Rows[0]["APPROVAL_INDICATOR"].ToString() == "A";
                nSageRC = bApproved ? (int)SageRC.SUCCESS : SageUtils.GetIntFromString(myData.Tables[0].Rows[0]["CODE"].ToString());
                restext = myData.Tables[0].Rows[0]["MESSAGE"].ToString();
                _oCC.TransactionNumber = GetTransNumber("", StringManip.StringNZ(myData.Tables[0].Rows[0]["REFERENCE"])); // ACH transactions are not stored in batches, so no TID value needed

            } catch (Exception ex) {
                restext = ex.Message;
                nSageRC = (int)SageRC.OTHER_ERROR;
            }

            _oCC.SetResults(nSageRC, restext);
            return bApproved;
        }

        /// <summary>
        /// This call shall process a charge on an unknown
        /// (not previously stored) payment method. This
        /// call will always use a hosted browser for data
        /// entry (don't even bother complaining about
        /// this design choice).
        /// </summary>
        /// <returns>
        /// bool for if successful or not
        /// </returns>
        public bool ProcessCardNoAccount() {
            if (!CredentialsExist()) {
                return false;
            }

            ACHInfo achFrm;
            bool rc;
            string achMaskedNumber;

            if (_oCC.IsACHType || _oCC.ChargeAccountTypeID == 7 || _oCC.ChargeAccountTypeID == 6) {
                // Get ACH account information
                achFrm = new ACHInfo();
                achFrm.ShowDialog(_frmParent);
                rc = false;
                if (achFrm.DialogResult == DialogResult.OK) {
                    rc = ProcessACH(achFrm.txtAccountNumber.Text, achFrm.txtRoutingNumber.Text, achFrm.optChecking.Checked);
                    if (rc) {
                        // We entered a valid ACH, now let's write it to the card and then set our transaction ID
                        achMaskedNumber = achFrm.txtAccountNumber.Text;
                        // Only the last four digits of the account are kept behind the fixed 12
                        // X's. E.g. "123456789" becomes "XXXXXXXXXXXX6789".
                        if (achMaskedNumber.Length > 4) {
                            achMaskedNumber = achMaskedNumber.Substring(achMaskedNumber.Length - 4, 4);
                        }
                        _oCC.MaskedCardNumber = "XXXXXXXXXXXX" + achMaskedNumber;
                        _oCC.ChargeAccountTypeID = achFrm.optChecking.Checked ? ((int)Globals.ChargeAccountTypeE.Checking) : ((int)Globals.ChargeAccountTypeE.Savings);
                        _oCC.ExpDate = DateTime.Now;
                    }
                } else {
                    rc = false; // Cancel button pressed
                }
                return rc;
            }

            SageFrame webFrm = new SageFrame(_oCC);
            string sGuid = Guid.NewGuid().ToString();
            webFrm.InitForChargeCard(_sMerchantID, _sMerchantKey, _sHostedPaymentsURL, sGuid);
            webFrm.ShowDialog(_frmParent);
            return GetTransDataFromFrame(sGuid); 
        }

        /// <summary>
        /// After calling ShowHostFrame, this function is used to retrieve information from the hosted front end
        /// </summary>
        /// <param name="sGuid">The Guid generated for the show frame call</param>
        /// <returns>True/False the api call worked</returns>
        private bool GetTransDataFromFrame(string sGuid) {
            string restext = "";
            int nSageRC;
            try {
                Request_v1 oReq = new Request_v1();
                oReq.Application = new ApplicationType();
                // Exactly one status query is sent, so only response element 0 is read.
                oReq.TransactionStatusQueries = new TransactionStatusQueryType[1];
                oReq.TransactionStatusQueries[0] = new TransactionStatusQueryType();
                oReq.TransactionStatusQueries[0].Merchant = new MerchantType(_sMerchantID, _sMerchantKey);
                oReq.TransactionStatusQueries[0].TransactionID = sGuid;

                Response_v1 resp = oReq.GetResponse(_sHostedPaymentsURL);
                if (resp.TransactionStatusQueryResponses[0].Response.ResponseIndicator == "A") {
                    nSageRC = 0;
                } else {
                    nSageRC = SageUtils.GetIntFromString(resp.TransactionStatusQueryResponses[0].Response.ResponseCode);
                }
                restext = SageUtils.StringNZ(resp.TransactionStatusQueryResponses[0].Response.ResponseMessage);

                if (nSageRC == 0) {
                    _oCC.MaskedCardNumber = resp.TransactionStatusQueryResponses[0].TransactionResponse.Last4;
                    _oCC.ChargeAccountTypeID = (int)SageUtils.GetChargeMethodTypeID(resp.TransactionStatusQueryResponses[0].TransactionResponse.PaymentTypeID);

                    // The hosted page's TransactionID is stored as the TID and its VANReference as
                    // the VAN.
                    _oCC.TransactionNumber = GetTransNumber(resp.TransactionStatusQueryResponses[0].TransactionResponse.TransactionID, resp.TransactionStatusQueryResponses[0].TransactionResponse.VANReference);
                    _oCC.AuthorizationNumber = resp.TransactionStatusQueryResponses[0].TransactionResponse.AuthCode;
                }
            } catch (Exception ex) {
                nSageRC = (int)SageRC.OTHER_ERROR;
                restext = ex.Message;
            }

            _oCC.SetResults(nSageRC, restext);
            return (nSageRC == (int)SageRC.SUCCESS);
        }

        /// <summary>
        /// This call shall attempt an authorization ONLY for use at a later time with card reference
        /// data as currently being done in the default processor.
        /// </summary>
        /// <returns>bool for if successful or not</returns>
        public bool AuthorizeCardByPaymentAccountID() {
            if (!CredentialsExist()) {
                return false;
            }

            // Let's see if the consumer is trying to authorize an ACH.
            if (_oCC.IsACHType || _oCC.ChargeAccountTypeID == 7 || _oCC.ChargeAccountTypeID == 6) {
                // ACH authorisations are refused before any gateway call, and the transaction
                // number is cleared.
                _oCC.SetResults((int)SageRC.OTHER_ERROR, "Authorizing a charge for an ACH transaction is not supported by this vault.");
                _oCC.TransactionNumber = "";
                return false;
            }

            DataSet myData = null;
            string restext = "";
            int nSageRC;
            bool bApproved = false;

            try {
                CCPInterface.SageVaultCCTrans.wsVaultBankcard myVault = new CCPInterface.SageVaultCCTrans.wsVaultBankcard();
                myVault.Url = _sCCVaultTransURL;

                myData = myVault.VAULT_BANKCARD_AUTHONLY(_sMerchantID, _sMerchantKey, _oCC.NameOnAccount, _oCC.Address, _oCC.City, _oCC.State, _oCC.Zip, "", "",
                                                      _oCC.PaymentAccountID, "", _oCC.Amount.ToString("0.00"), "", "", "", _oCC.Phone, "", "", "", "", "", "", "");

                bApproved = (myData.Tables[0].Rows[0]["APPROVAL_INDICATOR"].ToString() == "A");
                nSageRC = bApproved ? (int)SageRC.SUCCESS : SageUtils.GetIntFromString(myData.Tables[0].Rows[0]["CODE"].ToString());
                restext = myData.Tables[0].Rows[0]["MESSAGE"].ToString();
                _oCC.TransactionNumber = GetTransNumber("", StringManip.StringNZ(myData.Tables[0].Rows[0]["REFERENCE"]));
                // ORDER_NUMBER is stored as AuthorizationNumber. ProcessCardByTransactionID later
                // passes it, with the VAN, to BANKCARD_PRIOR_AUTH_SALE.
                _oCC.AuthorizationNumber = StringManip.StringNZ(myData.Tables[0].Rows[0]["ORDER_NUMBER"]); 
            } catch (Exception ex) {
                restext = ex.Message;
                nSageRC = (int)SageRC.OTHER_ERROR;
            }

            _oCC.SetResults(nSageRC, restext);
            return bApproved;
        }

        /// <summary>
        /// This call shall attempt an authorization for a transaction with NO
        /// previously stored payment method. This
        /// call will always use a hosted browser for data
        /// entry
        /// </summary>
        /// <returns>
        /// bool for if successful or not
        /// </returns>
        public bool AuthorizeCardNoAccount() {
            if (!CredentialsExist()) {
                return false;
            }
             //Let's see if the consumer is trying to authorize an ACH.
            if (_oCC.IsACHType || _oCC.ChargeAccountTypeID == 7 || _oCC.ChargeAccountTypeID == 6) {
                _oCC.SetResults((int)SageRC.OTHER_ERROR, "Authorizing a charge for an ACH transaction is not supported by this vault.");
                _oCC.TransactionNumber = "";
                return false;
            }
            
            SageFrame webFrm = new SageFrame(_oCC);
            string sGuid = Guid.NewGuid().ToString();
            webFrm.InitForAuthCard(_sMerchantID, _sMerchantKey, _sHostedPaymentsURL, sGuid);
            webFrm.ShowDialog(_frmParent);
            return GetTransDataFromFrame(sGuid);
           
        }

        // This function checks to see if the transaction in _oCC is still attached to an open batch, and returns based on that.
        private bool TransactionIsInOpenBatch() {
            DataSet myData = new DataSet();
            bool bCanVoid = false;

            try {
                CCPInterface.SageReporting.VTERM_REPORTING myReporting = new CCPInterface.SageReporting.VTERM_REPORTING();
                myReporting.Url = _sReportingURL;

                if (_oCC.IsACHType) {
                    myData = myReporting.VIEW_VIRTUAL_CHECK_TRANSACTION_DETAIL(_sMerchantID, _sMerchantKey, GetVANFromTrans(_oCC.TransactionNumber));
                } else {
                    myData = myReporting.VIEW_BANKCARD_TRANSACTION_DETAIL(_sMerchantID, _sMerchantKey, GetVANFromTrans(_oCC.TransactionNumber));
                }

                if (myData != null) {
                    if (myData.Tables[0].Rows.Count == 1) {
                        // Only exactly one row with status_code "1" allows a void. Zero or several
                        // rows, a null DataSet or any exception leave the result false.
                        bCanVoid = myData.Tables[0].Rows[0]["status_code"].ToString() == "1"; // One is the only value signifying that the transaction is still in an open, unsettled batch.
                    }
                }
            } catch {
                // Can't query the status code, just go with a good old reverse payment for safety's sake if it fails
            }
            return bCanVoid;
        }

        /// <summary>
        /// This call shall attempt a divert on an unknown displayed data.
        /// </summary>
        /// <returns>bool for if successful or not</returns>
        public bool CreditCardByTransactionID() {
            if (!CredentialsExist()) {
                return false;
            }

            DataSet myData = new DataSet();
            string restext = "";
            int nSageRC;
            bool bApproved = false;

            try {
                // A transaction still in an open batch is voided; otherwise it is credited by reference.
                // NOTE: According to the Sage documentation, there is never a reason to manually settle a credit batch, they all settle implicitly.
                bool bReversePayment = !TransactionIsInOpenBatch();

                CCPInterface.SageTrans.TRANSACTION_PROCESSING myTrans = new CCPInterface.SageTrans.TRANSACTION_PROCESSING();
                myTrans.Url = _sTransURL;

                // bReversePayment is true whenever the transaction is not known to be in an open
                // batch, including when the status lookup failed. Those cases are credited by
                // reference rather than voided. The ACH web methods are picked by
                // ChargeAccountTypeID being Checking or Savings.
                if (_oCC.ChargeAccountTypeID == (int)Globals.ChargeAccountTypeE.Checking || _oCC.ChargeAccountTypeID == (int)Globals.ChargeAccountTypeE.Savings) {
                    if (bReversePayment) {
                        myData = myTrans.VIRTUAL_CHECK_CREDIT_BY_REFERENCE(_sMerchantID, _sMerchantKey, _oCC.Amount.ToString("0.00"), GetVANFromTrans(_oCC.TransactionNumber));
                    } else {
                        myData = myTrans.VIRTUAL_CHECK_VOID(_sMerchantID, _sMerchantKey, GetVANFromTrans(_oCC.TransactionNumber));
                    }
                } else {
                    if (bReversePayment) {
                        myData = myTrans.BANKCARD_CREDIT(_sMerchantID, _sMerchantKey, _oCC.Amount.ToString("0.00"), GetVANFromTrans(_oCC.TransactionNumber));
                    } else {
                        myData = myTrans.BANKCARD_VOID(_sMerchantID, _sMerchantKey, GetVANFromTrans(_oCC.TransactionNumber));
                    }
                }

                bApproved = (myData.Tables[0].Rows[0]["APPROVAL_INDICATOR"].ToString() == "A");
                nSageRC = bApproved ? (int)SageRC.SUCCESS : SageUtils.GetIntFromString(myData.Tables[0].Rows[0]["CODE"].ToString());
                restext = myData.Tables[0].Rows[0]["MESSAGE"].ToString();
                // The original TID is kept and the VAN is replaced with the reference returned by
                // the void or credit. Later lookups and reversals then address the new
                // transaction.
                _oCC.TransactionNumber = GetTransNumber(GetTIDFromTrans(_oCC.TransactionNumber), StringManip.StringNZ(myData.Tables[0].Rows[0]["REFERENCE"])); // This update is in case a reverse payment occurred above.
            } catch (Exception ex) {
                restext = ex.Message;
                nSageRC = (int)SageRC.OTHER_ERROR;
            }

            _oCC.SetResults(nSageRC, restext);
            return bApproved;
        }

        /// <summary>
        /// This call shall attempt a refund on a provided account
        /// </summary>
        /// <returns>bool for if successful or not</returns>
        public bool CreditCardByPaymentAccountID() {
            if (!CredentialsExist()) {
                return false;
            }
              
            DataSet myData = null;
            string restext = "";
            int nSageRC;
            bool bApproved = false;

            try {
                if (_oCC.IsACHType) {
                    CCPInterface.SageVaultACHTrans.wsVaultVirtualCheck myVault = new CCPInterface.SageVaultACHTrans.wsVaultVirtualCheck();
                    myVault.Url = _sACHVaultTransURL;

                    myData = myVault.VIRTUAL_CHECK_CCD_CREDIT(_sMerchantID, _sMerchantKey, "", "", _oCC.FirstName, _oCC.MiddleInitial, _oCC.LastName, "", _oCC.Address, _oCC.City, _oCC.State, _oCC.Zip, "", "",
                                                           _oCC.PaymentAccountID, _oCC.Amount.ToString("0.00"), "", "", "", _oCC.Phone, "", "", "", "", "", "", "");
                } else {
                    CCPInterface.SageVaultCCTrans.wsVaultBankcard myVault = new CCPInterface.SageVaultCCTrans.wsVaultBankcard();
                    myVault.Url = _sCCVaultTransURL;

                    myData = myVault.VAULT_BANKCARD_CREDIT(_sMerchantID, _sMerchantKey, _oCC.NameOnAccount, _oCC.Address, _oCC.City, _oCC.State, _oCC.Zip, "", "",
                                                          _oCC.PaymentAccountID, "", _oCC.Amount.ToString("0.00"), "", "", "", _oCC.Phone, "", "", "", "", "", "", "");
                }

                bApproved = (myData.Tables[0].Rows[0]["APPROVAL_INDICATOR"].ToString() == "A");
                nSageRC = bApproved ? (int)SageRC.SUCCESS : SageUtils.GetIntFromString(myData.Tables[0].Rows[0]["CODE"].ToString());
                restext = myData.Tables[0].Rows[0]["MESSAGE"].ToString();
                _oCC.TransactionNumber = GetTransNumber("", StringManip.StringNZ(myData.Tables[0].Rows[0]["REFERENCE"])); // Refunds on PA's are non-unique, so no TID value

            } catch (Exception ex) {
                restext = ex.Message;
                nSageRC = (int)SageRC.OTHER_ERROR;
            }

            _oCC.SetResults(nSageRC, restext);
            return bApproved;
        }

        /// <summary>
        /// This function performs API calls based on the direct_api.
        /// </summary>
        /// <returns>True if the processing worked</returns>
        private bool InitForProcessing() {
            bool rc = false;
            try {
                // A transaction referenced by a VAN is deleted before the sale is posted.
                if (GetVANFromTrans(_oCC.TransactionNumber) != "") {
                    // When the transaction number carries a VAN, that charge is deleted first. A
                    // failed delete stops the sale from being posted. A 404 from the delete counts
                    // as success in ProcessRequest.
                    rc = ProcessRequest("", "DELETE", string.Format(_sBankcardRootURL, "/" + GetVANFromTrans(_oCC.TransactionNumber)));

                    if (!rc) { return rc; }
                }

                _oCC.DirectAPI.Vault = new Vault();
                _oCC.DirectAPI.Vault.Token = _oCC.PaymentAccountID;
                _oCC.DirectAPI.Vault.Operation = "Read";

                // _sBankcardRootURL must contain a {0} placeholder. With the default
                // ".../charges{0}" this posts to ".../charges?type=Sale". Without the placeholder
                // string.Format drops the suffix.
                rc = ProcessRequest(SageUtils.serialize(_oCC.DirectAPI), "POST", string.Format(_sBankcardRootURL, "?type=Sale"));

                if (!rc) { return rc; }
            } catch (Exception ex) {
                throw ex; // let the consumer see the exception and use it to find out the problem
            }

            // Line items are posted only for ChargeAccountTypeID 2 or 1. For any other type rc
            // keeps the sale's result.
            if (_oCC.IsLevel3Charge) {
                try {
                    // VISA
                    if (_oCC.ChargeAccountTypeID == 2) {
                        // The line-item URL needs _sRefID, which ProcessRequest sets only from a
                        // parsed sale response. This call therefore has to follow the sale.
                        rc = ProcessRequest(SageUtils.serialize(_oCC.Level3LineItemsVisa), "POST", string.Format(_sBankcardRootURL, "/" + _sRefID + "/lineitems"));
                    }
                    // MASTERCARD
                    else if (_oCC.ChargeAccountTypeID == 1) {
                        rc = ProcessRequest(SageUtils.serialize(_oCC.Level3LineItemsMC), "POST", string.Format(_sBankcardRootURL, "/" + _sRefID + "/lineitems"));
                    }
                } catch (Exception ex) {
                    _oCC.SetResults((int)SageRC.OTHER_ERROR, "Server Response: " + ex.Message.Trim());
                    return false;
                }
            }

            return rc;
        }

        /// <summary>
        /// This function processes the API calls and updates any needed information on the CC object.
        /// </summary>
        /// <returns>True if the call worked</returns>
        public bool ProcessRequest(string jason, string verb, string url) {
            // JSON (jason) for the request string is either built by the CC object Direct Dataset, or 
            // created externally and then loaded into the CC object's Direct Dataset. Either way, the
            // jason must be computed outside ProcessRequest and passed in, formatted with proper 2-space
            // indenting. Otherwise, the hash calculations will not match.

            string sCRLFSimulator = Environment.NewLine; // Constant used to substitute carriage returns/line feeds in debug window text
            // Seconds since 1970-01-01 UTC, formatted by double.ToString() and so possibly with a
            // fraction, e.g. "1700000000.1234567". The same string is hashed and sent as the
            // timestamp header.
            string timestamp = (DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0)).TotalSeconds.ToString();
            string nonce = Guid.NewGuid().ToString();

            // The signed string is verb, then URL, then body, then merchant ID, nonce and
            // timestamp, joined with no separators. The gateway recomputes it from the request, so
            // the URL and body must be byte-for-byte what is sent below. The nonce and timestamp
            // must be the same strings placed in the headers.
            string rawHmac = verb + url + jason + _sMerchantID + nonce + timestamp;
            string newHmac;

            // Here we use the sha512 to get the hash so that we can use it to set our authorization code in the header.
            var secret = Encoding.ASCII.GetBytes(_client_secret);
            var message = Encoding.ASCII.GetBytes(rawHmac);
            // HMAC-SHA512 keyed with _client_secret over the ASCII bytes of the signed string; the
            // Base64 of the 64-byte hash becomes the authorization header.
            using (var hmac = new HMACSHA512(secret)) {
                var b = hmac.ComputeHash(message);
                newHmac = Convert.ToBase64String(b);

            }

            // Check to make sure the url value isn't empty.
            if (string.IsNullOrEmpty(url)) {
                _oCC.SetResults((int)SageRC.OTHER_ERROR, "Error: Please make sure the URL field is not blank.");
                return false;
            }

            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);

            WebHeaderCollection headers = request.Headers;
            Console.WriteLine("Configuring web_request to include headers for Sage Direct API");
            headers["clientId"] = _client_id;
            headers["merchantId"] = _sMerchantID;
            headers["merchantKey"] = _sMerchantKey;
            headers["nonce"] = nonce;
            headers["timestamp"] = timestamp;
            headers["authorization"] = newHmac;

            // Prepare HTTP post, for certain processing functions (VOID for example) we send nothing in the body
            request.Method = verb;
            var decodedString = jason;

            // The body is sent as ASCII, the same encoding used for the hash. Characters outside
            // ASCII become '?' in both, so the hash still matches the bytes sent. ContentLength is
            // a byte count, not a character count.
            byte[] postData = Encoding.ASCII.GetBytes(decodedString);
            request.ContentType = "application/json";
            request.ContentLength = postData.Length;
            Stream reqStream = request.GetRequestStream();
            reqStream.Write(postData, 0, postData.Length);
            reqStream.Close();

            try {
                HttpWebResponse resp = (HttpWebResponse)request.GetResponse();

                // *** TEST Only - For debugging purposes
                Console.WriteLine(resp.StatusDescription);
                // *** END TEST Only

                // Grab the response
                Stream dataStream = resp.GetResponseStream();
                StreamReader sr = new StreamReader(dataStream);
                string strResponse = sr.ReadToEnd().Trim();

                // *** TEST Only - For debugging purposes
                Console.WriteLine(strResponse);
                // *** END TEST Only

                sr.Close();
                dataStream.Close();
                resp.Close();

                // Instantiate a new dictionary to hold the response data: (raw JSON string plus the deserialized version)
                JavaScriptSerializer js = new JavaScriptSerializer();
                var responseObj = js.Deserialize<Dictionary<string, string>>(strResponse);
                if (responseObj != null) {
                    try { 
                        // If "reference", "code" or "message" is missing, the exception is
                        // swallowed. The call still returns true, with TransactionNumber and
                        // results left as they were.
                        _sRefID = responseObj["reference"].ToString();
                        _oCC.TransactionNumber = GetTransNumber("", _sRefID);
                        _oCC.SetResults((int)SageRC.SUCCESS, responseObj["code"].ToString() + " " + responseObj["message"].ToString());
                    } catch (Exception) {

                    }
                }

                // Any non-error HTTP status counts as success, whatever the body says.
                return true;
            }
            catch (WebException wex)
            {
                // a 404 on the void is okay because the default response from the void transaction is "successful".
                HttpWebResponse wexResponse = wex.Response as HttpWebResponse;
                // A 404 on the DELETE returns true without calling SetResults, so _oCC keeps its
                // previous results; on any other verb it is an error.
                if (verb == "DELETE" && wexResponse != null && wexResponse.StatusCode == HttpStatusCode.NotFound)
                {
                    return true;
                }

                string pageContent = "";
                if (wex.Response != null)
                {
                    // The gateway's error body is appended to the message so the cause is visible
                    // to the user.
                    pageContent = new StreamReader(wex.Response.GetResponseStream()).ReadToEnd();
                }
                _oCC.SetResults((int)SageRC.OTHER_ERROR, "Server Response: " + wex.Message.Trim() + sCRLFSimulator + sCRLFSimulator + "API Response: " + pageContent.Trim());
                return false;
            }
            catch (Exception ex)
            {
                _oCC.SetResults((int)SageRC.OTHER_ERROR, "Server Response: " + ex.Message.Trim());
                return false;
            }
        }

        /// <summary>
        /// This call shall attempt a refund on no account.
        /// </summary>
        /// <returns>bool for if successful or not</returns>
        public bool CreditCardNoAccount() {
            // Always fails; a credit needs either a stored token or a prior transaction.
            _oCC.SetResults((int)SageRC.OTHER_ERROR, "Crediting an unknown card is not supported by this vault.");
            _oCC.TransactionNumber = "";
            return false;
           
        }

       
        /// <summary>
        /// This call shall send a reversal for a prior transaction. Typically
        /// this applies only to ACH because the credit card reversal is implicit.
        /// Sage does not support actual ACH reversals for currently authorized CCD sales. If the sale is still in the batch, they do 
        /// handle it as if it were a CC batch by removing it from the batch. This is called "reversal" mostly for this reason.
        /// </summary>
        /// <returns>bool for if successful or not</returns>
        public bool ReverseCharge() {
            // Follows the same rule as a credit: void while the batch is open, otherwise credit by
            // reference.
            return CreditCardByTransactionID();
        }

        /// <summary>
        /// Add an ACH account within the vault
        /// </summary>
        /// <param name="AccountNumber">Account number from the ACH</param>
        /// <param name="RoutingNumber">Routing number from ACH</param>
        /// <param name="Checking">True if checking, false if Saving</param>
        /// <returns></returns>
        private bool AddACHAccount(string AccountNumber, string RoutingNumber, bool Checking) {
            DataSet myData = new DataSet();
            String strError = "";
            int intCode = 0;

            try {
                CCPInterface.SageVault.wsVault myVault = new CCPInterface.SageVault.wsVault();
                myVault.Url = _sVaultURL;
                myData = myVault.INSERT_VIRTUAL_CHECK_DATA(_sMerchantID, _sMerchantKey, RoutingNumber, AccountNumber, Checking ? "DDA" : "SAV");

                strError = myData.Tables[0].Rows[0]["MESSAGE"].ToString();
                // Same rule as InitialDataTransfer: only a literal "false" is a failure.
                if (myData.Tables[0].Rows[0]["SUCCESS"].ToString().ToLower() == "false") intCode = (int)SageRC.OTHER_ERROR;
                else {
                    _oCC.ChargeAccountTypeID = Checking ? ((int)Globals.ChargeAccountTypeE.Checking) : ((int)Globals.ChargeAccountTypeE.Savings);
                    _oCC.PaymentAccountID = myData.Tables[0].Rows[0]["GUID"].ToString();

                    if (AccountNumber.Length > 4) {
                        _oCC.MaskedCardNumber = "XXXXXXXXXXXX" + AccountNumber.Substring(AccountNumber.Length - 4, 4);
                    } else {
                        _oCC.MaskedCardNumber = "XXXXXXXXXXXX" + AccountNumber;
                    }
                }
            } catch (Exception ex) {
                strError = ex.Message;
                intCode = (int)SageRC.OTHER_ERROR;
            }

            _oCC.SetResults(intCode, strError);

            return (intCode == (int)SageRC.SUCCESS); //Transfer successful
        }
        #endregion Public Methods

        #region Helper functions
        /// <summary>
        /// Determine if the Sage credentials exist.
        /// </summary>
        /// <returns>True if they exist, false otherwise</returns>
        private bool CredentialsExist() {
            // OriginatorID and EIN are not part of this check, although the ACH sale and credit
            // calls send them.
            if (_sVaultURL == "" || _sCCVaultTransURL == "" || _sACHVaultTransURL == "" ||
                _sTransURL == "" || _sReportingURL == "" || _sHostedPaymentsURL == "" ||
                _sBankcardRootURL == "" || _sMerchantID == "" || _sMerchantKey == "") {
                _oCC.SetResults((int)SageRC.OTHER_ERROR, "Settings are missing for the Sage vault.");
                // The transaction number is cleared so a stale value cannot be mistaken for a new
                // transaction.
                _oCC.TransactionNumber = "";
                return false;
            }
            return true;
        }

        /// <summary>
        /// Sage needs two pieces of data to initiate any transaction, a VAN and a TID. The preferable form for this is
        /// the TID followed by the VAN. This function takes both values and creates one string out of them in this form
        /// for storage in the registry.
        /// </summary>
        private string GetTransNumber(string TID, string VAN) {
            // Packs both gateway identifiers into the one TransactionNumber string. E.g. TID "123"
            // and VAN "ABC" give "<TID>123</TID><VAN>ABC</VAN>". An empty TID gives
            // "<TID></TID><VAN>ABC</VAN>".
            return "<TID>" + TID + "</TID><VAN>" + VAN + "</VAN>";
        }

        // This function takes a TransactionNumber (see above) and retrieves just the VAN from it.
        private string GetVANFromTrans(string Trans) {
            // The 5 is the length of "<VAN>". If the tag is absent, IndexOf returns -1 and the
            // start becomes 4, which fails the check below. E.g. "<TID>1</TID><VAN>AB</VAN>":
            // "<VAN>" at 12, start 17, "</VAN>" at 19, result "AB". An empty VAN makes start equal
            // end and yields "".
            int iStartPos = Trans.IndexOf("<VAN>") + 5;
            int iEndPos = Trans.IndexOf("</VAN>");
            if (iStartPos >= 5 && iEndPos > iStartPos) {
                return Trans.Substring(iStartPos, iEndPos - iStartPos);
            } else {
                return "";
            }
        }

        // This function takes a TransactionNumber (see above) and retrieves just the TID from it.
        private string GetTIDFromTrans(string Trans) {
            // Same scheme as GetVANFromTrans with the TID tags. A number built with an empty TID
            // returns "".
            int iStartPos = Trans.IndexOf("<TID>") + 5;
            int iEndPos = Trans.IndexOf("</TID>");
            if (iStartPos >= 5 && iEndPos > iStartPos) {
                return Trans.Substring(iStartPos, iEndPos - iStartPos);
            } else {
                return "";
            }
        }
        #endregion


    }
}
