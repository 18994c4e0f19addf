using System;
using DG.Utils;

namespace DG.EA.BL 
{
	#region Cash Day				
    #region Cash Day class
    /// <summary>
    /// class CoShDay
    /// </summary>
    [System.Runtime.InteropServices.ProgId("CoShDay_NET.CoShDay")] 
    public class CoShDay : ICoCollectable
	{		
		/// <summary>
		/// use to denote of the day is open
		/// </summary>
		public bool bOpen{ get; set; }
        /// <summary>
        /// ID for cash day
        /// </summary>
        public Int32 iDayID { get; set; }

        /// <summary>
        /// day of week
        /// </summary>
        public int iDayOfWeek { get; set; }

        /// <summary>
        /// cash day description
        /// </summary>
        public string strDescription { get; set; } = string.Empty;

        /// <summary>
        /// date of the cash day
        /// </summary>
        public DateTime dtDate { get; set; } = DG.DB.Utils.Basic.DateNull;

        /// <summary>
        /// time the cash day opens
        /// </summary>
        public DateTime dtOpenTime { get; set; } = DG.DB.Utils.Basic.DateNull;
        /// <summary>
        /// time the cash day closes
        /// </summary>
        public DateTime dtCloseTime { get; set; } = DG.DB.Utils.Basic.DateNull;
	}
    #endregion	
    #endregion



	#region Deposit Detail
    #region Deposit Detail class
    /// <summary>
    /// class CoShDepositDetail
    /// </summary>
    [System.Runtime.InteropServices.ProgId("CoShDepositDetail_NET.CoShDepositDetail")]
    public class CoShDepositDetail : ICoCollectable
    {
        private const string ME_NAME = "CoShDepositDetail";
        private int _iTermDiscountGLID;
	    private int _iTermDiscountDeptID;
	    private CoARInvoice _objTaxCreditMemo;
	    private DG.DB.Utils.Core.CoGLAcctProtection _objAcctProtection_GLID;
	    private DG.DB.Utils.Core.CoGLAcctProtection _objAcctProtection_TermDiscountGLID;
	    private int _lTransActionTypeID;
        private DG.DB.currency _cAmount = 0;
        private DG.DB.currency _cFreight = 0;
        private DG.DB.currency _cDiscount = 0;
        private string _strDomain = string.Empty;
        private string _oPONumber = "";
        /// <summary>
        /// transaction ID
        /// </summary>
        public int ApplyToID { get; set; }
        /// <summary>
        /// transaction type ID
        /// </summary>
        public int TransactionType { get; set; }
        /// <summary>
        /// term discount account ID
        /// </summary>
        public int TermDiscountGLID
        {
            get
            {
                return _iTermDiscountGLID;
            }
            set
            {
                _iTermDiscountGLID = value;
                // The value is pushed straight into the application object, creating it if needed,
                // so the two always agree after a set.
                this.ReceivablePayableApplication.TermDiscountGLID = this._iTermDiscountGLID;
            }
        }
        /// <summary>
        /// term discount department ID
        /// </summary>
        public int TermDiscountDeptID
        {
            get
            {
                return _iTermDiscountDeptID;
            }
            set
            {
                _iTermDiscountDeptID = value;
                // This is mirrored into the application object in the same way as
                // TermDiscountGLID.
                this.ReceivablePayableApplication.TermDiscountDeptID = this._iTermDiscountDeptID;
            }
        }
        /// <summary>
        /// Deposit Detail GLID
        /// </summary>
        public int GLID 
        { 
            get; set; 
        }
        /// <summary>
        /// amount applied to invoice
        /// </summary>
        public DG.DB.currency Amount
        {
            get
            {
                return this._cAmount;
            }
            set
            {
                this._cAmount = value;
            }
        }
        /// <summary>
        /// amount of the freight charge
        /// </summary>
        public DG.DB.currency Freight
        {
            get
            {
                return this._cFreight;
            }
            set
            {
                this._cFreight = value;
            }
        }
        /// <summary>
        /// amount of the discount
        /// </summary>
        public DG.DB.currency Discount
        {
            get
            {
                return this._cDiscount;
            }
            set
            {
                this._cDiscount = value;
            }
        }
        /// <summary>
        /// invoice number of the transaction
        /// </summary>
        public string InvoiceNumber { get; set; } = string.Empty;
        /// <summary>
        /// invoice type
        /// </summary>
        public string InvoiceType { get; set; } = string.Empty;
        /// <summary>
        /// number of the term discount account
        /// </summary>
        public string TermDiscAcctNumber { get; set; } = string.Empty;
        /// <summary>
        /// name of the term discount account
        /// </summary>
        public string TermDiscAcctName { get; set; } = string.Empty;
        /// <summary>
        /// flag indicating if the transaction is a tax adjustment
        /// </summary>
        public bool TaxAdjustment { get; set; }
        /// <summary>
        /// term discount date
        /// </summary>
        public DateTime TermDiscDate { get; set; } = DG.DB.Utils.Basic.DateNull;
        /// <summary>
        /// amount of the term discount
        /// </summary>
        public DG.DB.currency TermDiscount { get; set; } = 0;
        /// <summary>
        /// date the invoice is due
        /// </summary>
        public DateTime InvoiceDueDate { get; set; } = DG.DB.Utils.Basic.DateNull;
        /// <summary>
        /// amount due on the invoice
        /// </summary>
        public DG.DB.currency InvoiceDue { get; set; } = 0;
        /// <summary>
        /// number of the account
        /// </summary>
        public string AcctNumber { get; set; } = string.Empty;
        /// <summary>
        /// name of the account
        /// </summary>
        public string AcctName{ get; set; } = string.Empty;
        /// <summary>
        /// flag denoting if the contract status must be changed
        /// </summary>
        public bool ChangeContractStatus { get; set; }
        /// <summary>
        /// amount of tax on the invoice
        /// </summary>
        public DG.DB.currency Tax { get; set; } = 0;
        /// <summary>
        /// tax exempt code ID
        /// </summary>
        public int TaxExemptCodeID { get; set; } = DG.DB.Utils.Basic.IDNull;
        /// <summary>
        /// BillTo (an invoice can have a CustomerID that isn't the same as BillToID)
        /// </summary>
        public int InvoiceCustomerID { get; set; } = DG.DB.Utils.Basic.IDNull;
        /// <summary>
        /// bill to ID of the invoice
        /// </summary>
        public int InvoiceBillToID { get; set; } = DG.DB.Utils.Basic.IDNull;
        /// <summary>
        /// ship to ID of the invoice
        /// </summary>
        public int InvoiceShipToID { get; set; } = DG.DB.Utils.Basic.IDNull;
        /// <summary>
        /// balance on the transaction
        /// </summary>
        public DG.DB.currency Total { get; set; } = 0;
        /// <summary>
        /// scheduled date of the invoice
        /// </summary>
        public DateTime ScheduleDate { get; set; } = DG.DB.Utils.Basic.DateNull;
        /// <summary>
        /// domain/module that we are connected to
        /// </summary>
        public string SetDomain
        {
            set
            {
                _strDomain = value;
            }
        }
        /// <summary>
        /// Base type ID for the transaction the cash deposit will be applied to
        /// </summary>
        public CoARAPReceivablePayable.enumBaseTypeID BaseTypeID
        {
            get
            {
                // The base type comes from the application's ApplyToTransactionTypeID, so it is
                // only meaningful after one of the SetFrom methods has filled it in.
                return ARLibrary.GetReceivablePayableBaseTypeID( this.ReceivablePayableApplication.ApplyToTransactionTypeID );
            }
        }
        /// <summary>
        /// ReceivablePayableID
        /// </summary>
        public int ReceivablePayableID 
        { 
            get; set; 
        }
        /// <summary>
        /// flag denoting if this detail is to be removed on error
        /// </summary>
        public bool RemoveMeOnError
        {
            get; set;
        }
        /// <summary>
        /// AR/AP application 
        /// </summary>
        public CoARAPReceivablePayableApplication ReceivablePayableApplication
        {
            get 
            {
                // The object is created lazily, so reads never return null. Assigning null simply
                // causes a fresh empty object on the next read.
                if (this._ReceivablePayableApplication == null)
                {
                    this._ReceivablePayableApplication = new CoARAPReceivablePayableApplication();
                }
                return this._ReceivablePayableApplication;
            }
            set
            {
                this._ReceivablePayableApplication = value;
            }
        }
        private CoARAPReceivablePayableApplication _ReceivablePayableApplication;

        /// <summary>
        /// Alow for passing a temp CoARAPReceivablePayableApplication object since the invoice
        /// exists in memory for FI and doesn't have an InvoiceID yet
        /// </summary>
        public CoARAPReceivablePayableApplication TempReceivablePayableApplication
        {
            get
            {
                if (this._TempReceivablePayableApplication == null)
                {
                    this._TempReceivablePayableApplication = new CoARAPReceivablePayableApplication() ;
                }
                return this._TempReceivablePayableApplication;
            }
            set
            {
                this._TempReceivablePayableApplication = value;
            }
        }
        private CoARAPReceivablePayableApplication _TempReceivablePayableApplication;
        /// <summary>
        /// AcctProtection_GLID
        /// </summary>
        public DG.DB.Utils.Core.CoGLAcctProtection AcctProtection_GLID
        {
            get
            {
                // SetDomain must be called first. "AP" reads protection for payment details, and
                // any other value reads protection for receipt details.
                if (_strDomain == "")
                    throw new System.ApplicationException("Domain needs to be set");
                // The protection is loaded once and then cached. Changing the domain afterwards
                // does not reload it.
                if (_objAcctProtection_GLID== null)
                {
                    _objAcctProtection_GLID = new DG.DB.Utils.Core.CoGLAcctProtection();
                    if (_strDomain == "AP")
                    {
                        _objAcctProtection_GLID.Load("APPaymentDetails", "GLID");
                    }
                    else
                    {
                        _objAcctProtection_GLID.Load("ARReceiptDetails", "GLID");
                    }
                }
                return _objAcctProtection_GLID;
            }
        }
        /// <summary>
        /// AcctProtection_TermDiscountGLID
        /// </summary>
        public DG.DB.Utils.Core.CoGLAcctProtection AcctProtection_TermDiscountGLID
        {
            get
            {
                if (_strDomain == "")
                    throw new System.ApplicationException("Domain needs to be set");
                // The same rules apply as for AcctProtection_GLID, but for the TermDiscountGLID
                // column.
                if (_objAcctProtection_TermDiscountGLID== null)
                {
                    _objAcctProtection_TermDiscountGLID = new DG.DB.Utils.Core.CoGLAcctProtection();
                    if (_strDomain == "AP")
                    {
                        _objAcctProtection_TermDiscountGLID.Load("APPaymentDetails", "TermDiscountGLID");
                    }
                    else
                    {
                        _objAcctProtection_TermDiscountGLID.Load("ARReceiptDetails", "TermDiscountGLID");
                    }
                }
                return _objAcctProtection_TermDiscountGLID;
            }
        }
        /// <summary>
        /// parent transaction type ID
        /// </summary>
        public int ParentTransActionTypeID
        {
            set
            {
                _lTransActionTypeID= value;
            }
        }
        /// <summary>
        /// clone of tax adjustment being made at time of credit
        /// </summary>
        public CoARInvoice SalesTaxCreditMemo()
        {
            // The credit memo is created on first call, and the same instance is returned
            // afterwards.
            if (this._objTaxCreditMemo == null)
            {
                this._objTaxCreditMemo = new CoARInvoice();
            }
            return this._objTaxCreditMemo;
        }
        /// <summary>
        /// Invoice bill to info
        /// </summary>
        public CoAddress BillTo
        {
            get
            {
                if (_oBillTo == null)
                {
                    _oBillTo = new CoAddress();
                }
                return _oBillTo;
            }
            set
            {
                _oBillTo = value;
            }
        }
        private CoAddress _oBillTo;
        /// <summary>
        /// Invoice ship to info
        /// </summary>
        public CoAddress ShipTo
        {
            get
            {
                if (_oShipTo == null)
                {
                    _oShipTo = new CoAddress();
                }
                return _oShipTo;
            }
            set
            {
                _oShipTo = value;
            }
        }
        private CoAddress _oShipTo;
        /// <summary>
        /// purchase order number
        /// </summary>
        public string PONumber
        {
            get
            {
                return _oPONumber;
            }
            set
            {
                _oPONumber= value;
            }
        }
        /// <summary>
        /// Fill detail object for an AR Receipt
        /// </summary>
        /// <param name="strFundsMode">R)eceipt, A)pply</param>
        /// <param name="lngReceiptID">receipt ID</param>
        /// <param name="curRemainder">pass in remaining amount</param>
        /// <param name="dtmReceiptDate">receipt date</param>
        public void SetFromARReceipt( string strFundsMode, int lngReceiptID, DG.DB.currency curRemainder, DateTime dtmReceiptDate )
        {
	        DG.DB.Results rstReceipt = null; 
	        DG.DB.SQLString objsqlSelectCmd  = null;
	
            objsqlSelectCmd = new DG.DB.SQLString();
            objsqlSelectCmd.Append("SELECT a.AccountName, a.AccountNumber, i.ReceiptID, i.Amount, i.Date, i.GLID, i.OpenAmount, i.ReceiptNumber, i.Type, i.ReceivablePayableID, i.TransactionTypeID  " +
                "FROM ARReceipts i INNER JOIN GLAccounts a ON i.GLID = a.AccountID  " +
                "WHERE i.ReceiptID = [@ReceiptID]");
            
            objsqlSelectCmd.addInt("@ReceiptID", lngReceiptID );
	        // If no row is found, this throws, and the results are not closed in that case.
	        if (DG.DB.Connection.ExecuteSQLStringWithRs(objsqlSelectCmd, out rstReceipt))
	        {
		        //* get invoice info
		        AcctName = rstReceipt.FieldValueString("AccountName");
		        AcctNumber = rstReceipt.FieldValueString("AccountNumber");
		        ApplyToID = rstReceipt.FieldValueInt("ReceiptID");
		        GLID = rstReceipt.FieldValueInt("GLID");
		        InvoiceDueDate = rstReceipt.FieldValueDateTime("Date");
		        // receipts are negative...we need to apply a positive amount
                InvoiceDue = -rstReceipt.FieldValueCurrency("OpenAmount");
                InvoiceNumber = rstReceipt.FieldValueString("ReceiptNumber");
                InvoiceType = rstReceipt.FieldValueString("Type").TrimEnd();
                Total = -rstReceipt.FieldValueCurrency("Amount");
                // change to negative
                Amount = -DG.Utils.Numeric.MinAbs(curRemainder, rstReceipt.FieldValueCurrency("OpenAmount"));
                ReceivablePayableApplication.ApplyToTransactionTypeID = rstReceipt.FieldValueInt("TransactionTypeID");
                ReceivablePayableApplication.ApplyToBaseTypeID = CoARAPReceivablePayable.enumBaseTypeID.btARReceipt;
                ReceivablePayableApplication.ApplyToReceivablePayableID = rstReceipt.FieldValueInt("ReceivablePayableID");
                // change to negative since tr.detail amt field is changed earlier & cm & invoices are negative
                ReceivablePayableApplication.Amount = -this.Amount;
                TaxAdjustment = false;
            }
	        else
	        {
		        throw new System.ApplicationException("Invalid receipt ID");
            }
	        DG.DB.Connection.CloseResults(rstReceipt);
	        objsqlSelectCmd = null;
        }
        /// <summary>
        /// Fill detail object for an AP Payment
        /// </summary>
        /// <param name="strFundsMode">R)eceipt, A)pply</param>
        /// <param name="lngPaymentID">Payment ID</param>
        /// <param name="curRemainder">pass in remaining amount</param>
        /// <param name="dtmPaymentDate">payment date</param>
        public void SetFromAPPayment( string strFundsMode, int lngPaymentID, DG.DB.currency curRemainder, DateTime dtmPaymentDate )
        {
            DG.DB.Results rstPayment = null;
            DG.DB.SQLString objsqlSelectCmd = null;


            objsqlSelectCmd = new DG.DB.SQLString();
            objsqlSelectCmd.Append(@"
SELECT a.AccountName, a.AccountNumber, p.PaymentID, p.Amount, p.Date, p.GLID, p.OpenAmount, p.PaymentNumber, 
p.Type, p.ReceivablePayableID, p.TransactionTypeID
FROM APPayments p INNER JOIN GLAccounts a ON p.GLID = a.AccountID
WHERE p.PaymentID = [@PaymentID]");
            objsqlSelectCmd.addInt("@PaymentID", lngPaymentID);
            if (DG.DB.Connection.ExecuteSQLStringWithRs(objsqlSelectCmd, out rstPayment))
            {
                //* get invoice info
                AcctName = rstPayment.FieldValueString("AccountName");
                AcctNumber = rstPayment.FieldValueString("AccountNumber");
                ApplyToID = rstPayment.FieldValueInt("PaymentID");
                GLID = rstPayment.FieldValueInt("GLID");
                InvoiceDueDate = rstPayment.FieldValueDateTime("Date");
                // payments are positive
                InvoiceDue = rstPayment.FieldValueCurrency("OpenAmount");
                InvoiceNumber = rstPayment.FieldValueString("PaymentNumber");
                InvoiceType = rstPayment.FieldValueString("Type").TrimEnd();
                Total = rstPayment.FieldValueCurrency("Amount");
                // change to negative
                Amount = DG.Utils.Numeric.MinAbs(-curRemainder, rstPayment.FieldValueCurrency("OpenAmount"));
                ReceivablePayableApplication.ApplyToTransactionTypeID = rstPayment.FieldValueInt("TransactionTypeID");
                ReceivablePayableApplication.ApplyToBaseTypeID = CoARAPReceivablePayable.enumBaseTypeID.btAPPayment;
                ReceivablePayableApplication.ApplyToReceivablePayableID = rstPayment.FieldValueInt("ReceivablePayableID");
                // change to negative since tr.detail amt field is changed earlier & cm & invoices are negative
                ReceivablePayableApplication.Amount = -this.Amount;
                TaxAdjustment = false;
            }
            else
            {
                // This message says receipt even though it is raised for a missing payment ID.
                throw new System.ApplicationException("Invalid receipt ID");
            }
            DG.DB.Connection.CloseResults(rstPayment);
            objsqlSelectCmd = null;
        }
        /// <summary>
        /// Find out which tax exempt status exists for this Invoice ID
        /// </summary>
        /// <returns></returns>
        public int GetTaxExemptCodeForInvoiceID()
        {
	        DG.DB.SQLString  objsql  = new DG.DB.SQLString();
            string strSQL = "SELECT TaxExemptCodeID FROM ARCustomers WHERE CustomerID = [@CustomerID]";
            objsql.Append(strSQL); 
            objsql.addInt("@CustomerID", this.InvoiceBillToID);
            int lTaxExemptCodeID = DG.DB.Connection.GetSingleDBValueNZInt(objsql.getSQLString());
            // The tax-exempt code is looked up on the bill-to customer first, then on the ship-to
            // customer, then on the invoice customer. The first result that is not IDNull wins,
            // and IDNull is returned if none has one. The ship-to step is skipped when no ship-to
            // is set.
            if (lTaxExemptCodeID == DG.DB.Utils.Basic.IDNull && this.InvoiceShipToID != DG.DB.Utils.Basic.IDNull)
            {
                // The SQL string is reset and rebuilt so that the previous customer parameter is
                // not carried over.
                objsql.Reset();
                objsql.Append(strSQL);
                objsql.addInt("@CustomerID", this.InvoiceShipToID);
                lTaxExemptCodeID = DG.DB.Connection.GetSingleDBValueNZInt(objsql.getSQLString());
            }
            if (lTaxExemptCodeID == DG.DB.Utils.Basic.IDNull)
            {
                objsql.Reset();
                objsql.Append(strSQL);
                objsql.addInt("@CustomerID", this.InvoiceCustomerID);
                lTaxExemptCodeID = DG.DB.Connection.GetSingleDBValueNZInt(objsql.getSQLString());
            }
            return lTaxExemptCodeID;
        }
        /// <summary>
        /// Fill detail object for an AR invoice
        /// </summary>
        /// <param name="strFundsMode"></param>
        /// <param name="curCashAmount"></param>
        /// <param name="curRemainder"></param>
        /// <param name="lngInvoiceID">Invoice ID</param>
        public void SetFromARInvoice( string strFundsMode, DG.DB.currency curCashAmount, DG.DB.currency curRemainder, int lngInvoiceID, DateTime dtmReceiptDate )
        {
	        DG.DB.Results rstInvoice = null; 
	        DG.DB.SQLString objsqlSelectCmd  = null;
	        
	        objsqlSelectCmd = new DG.DB.SQLString();
            objsqlSelectCmd.Append(@"
SELECT a.AccountName, a.AccountNumber, i.InvoiceID, i.Total, i.GLID, i.Due, i.DueDate, i.InvoiceNumber, i.Type, i.TermDiscountDate, i.AdjTotal, i.TermDiscountRate, 
i.TermDiscount, i.Tax, i.ReceivablePayableID, i.TransactionTypeID,
CASE WHEN p.InvoiceID IS NULL THEN 0 ELSE 1 END [ChangeContractStatus],
CASE WHEN ict.SourceID IS NULL THEN i.Date ELSE CASE WHEN ict.SourceID = 1 THEN i.Date ELSE ict.ScheduledDate END END [ScheduledDate],
i.CustomerID, i.BillToID, i.LocationID [ShipToID], i.PONumber, Freight, MailToName, MailToAddress, MailToCity, MailToState, MailToZip, MailToCountry,
ShipToName, ShipToAddress, ShipToCity, ShipToState, ShipToZip, ShipToCountry, Discount
FROM ARInvoices i 
INNER JOIN GLAccounts a ON i.GLID = a.AccountID
LEFT JOIN ARInvoiceChargeTransactions ict ON i.InvoiceID = ict.InvoiceID
LEFT JOIN (
	SELECT DISTINCT InvoiceID 
	FROM SCBillingContracts d
	INNER JOIN SCContracts c ON c.ContractID = d.ContractID
	WHERE d.InvoiceID = [@InvoiceID] AND c.ContractStatusID IN([@PendPay1],[@PendPay2])) p ON p.InvoiceID = i.InvoiceID  
WHERE i.InvoiceID = [@InvoiceID]");

            objsqlSelectCmd.addInt("@InvoiceID", lngInvoiceID );
            objsqlSelectCmd.addInt("@PendPay1", (int)CoSCContracts.contractStatusEnum.csPendingPayment1);
            objsqlSelectCmd.addInt("@PendPay2", (int)CoSCContracts.contractStatusEnum.csPendingPayment2);

            if (DG.DB.Connection.ExecuteSQLStringWithRs(objsqlSelectCmd, out rstInvoice))
	        {
		        //* get invoice info
		        AcctName = rstInvoice.FieldValueString("AccountName");
		        AcctNumber = rstInvoice.FieldValueString("AccountNumber");
		        ApplyToID = rstInvoice.FieldValueInt("InvoiceID");
		        GLID = rstInvoice.FieldValueInt("GLID");
                InvoiceDue = rstInvoice.FieldValueCurrency("Due");
		        InvoiceDueDate = rstInvoice.FieldValueDateTime("DueDate");
                InvoiceNumber = rstInvoice.FieldValueString("InvoiceNumber");
                InvoiceType = rstInvoice.FieldValueString("Type").TrimEnd();
                TransactionType = rstInvoice.FieldValueInt("TransactionTypeID");
                Tax = rstInvoice.FieldValueCurrency("Tax");
                Total = rstInvoice.FieldValueCurrency("Total");
                ChangeContractStatus = rstInvoice.FieldValueBool("ChangeContractStatus");
		        // NZ readers substitute the null defaults when the column is DBNull, so
		        // TermDiscDate may be DateNull. A null discount date then fails the date
		        // comparison below unless DateNull sorts after the receipt date.
		        TermDiscDate = rstInvoice.NZFieldValueDateTime("TermDiscountDate");
                ReceivablePayableApplication.ApplyToReceivablePayableID = rstInvoice.FieldValueInt("ReceivablePayableID");
                ReceivablePayableApplication.ApplyToTransactionTypeID = rstInvoice.FieldValueInt("TransactionTypeID");
				ReceivablePayableApplication.ApplyToBaseTypeID = CoARAPReceivablePayable.enumBaseTypeID.btARInvoice;
                ScheduleDate = rstInvoice.NZFieldValueDateTime("ScheduledDate");
                InvoiceCustomerID = rstInvoice.NZFieldValueInt("CustomerID");
                InvoiceBillToID = rstInvoice.NZFieldValueInt("BillToID");
                InvoiceShipToID = rstInvoice.NZFieldValueInt("ShipToID");
                PONumber = rstInvoice.NZFieldValueString("PONumber");
                Freight = rstInvoice.FieldValueCurrency("Freight");
                Discount = rstInvoice.FieldValueCurrency("Discount");
                // The addresses are replaced with new objects filled from the invoice's mail-to
                // and ship-to columns.
                BillTo = new CoAddress()
                {
                    Name = rstInvoice.FieldValueString("MailToName"),
                    Street = rstInvoice.FieldValueString("MailToAddress"),
                    City = rstInvoice.FieldValueString("MailToCity"),
                    State = rstInvoice.FieldValueString("MailToState"),
                    Zip = rstInvoice.FieldValueString("MailToZip"),
                    Country = rstInvoice.FieldValueString("MailToCountry")
                };
                ShipTo = new CoAddress()
                {
                    Name = rstInvoice.FieldValueString("ShipToName"),
                    Street = rstInvoice.FieldValueString("ShipToAddress"),
                    City = rstInvoice.FieldValueString("ShipToCity"),
                    State = rstInvoice.FieldValueString("ShipToState"),
                    Zip = rstInvoice.FieldValueString("ShipToZip"),
                    Country = rstInvoice.FieldValueString("ShipToCountry")
                };
                // In "AI" mode TermDiscount is left as it was, and the amount below still
                // subtracts that previous value.
                if ( strFundsMode != "AI" )
                {
                    // Type is compared here after trimming, in the same way InvoiceType is stored.
                    if (dtmReceiptDate <= TermDiscDate && rstInvoice.FieldValueString("Type").TrimEnd() != "CM" )
                    {
                        // The discount is AdjTotal times TermDiscountRate, rounded to currency,
                        // less the TermDiscount already recorded on the invoice. Example: AdjTotal
                        // 500.00 at rate 0.02 with 0.00 taken gives 10.00. It applies only when
                        // the receipt date is on or before the discount date, and never to credit
                        // memos ("CM").
                        TermDiscount = (DG.DB.currency)(DG.Utils.Numeric.RoundCurrency(rstInvoice.FieldValueCurrency("AdjTotal") * rstInvoice.FieldValueDouble("TermDiscountRate")) - rstInvoice.FieldValueCurrency("TermDiscount") );
                    }
                    else
                    {
                        TermDiscount = 0;
                    }
                }
                if ( strFundsMode == "P" )
                {
                    // In "P" mode the whole amount due is applied and any term discount is ignored
                    // in the amount.
                    Amount = InvoiceDue;  
                }
                else if ( curCashAmount != 0 )
                {
                    // Example: with a remainder of 300.00 and Due 500.00 less discount 10.00, the
                    // applied amount is 300.00.
                    Amount = DG.Utils.Numeric.MinAbs(curRemainder, rstInvoice.FieldValueCurrency("Due") - TermDiscount);
                }
                else
                {
                    // With no cash amount given, the full due amount net of the discount is
                    // applied.
                    Amount = (DG.DB.currency)(rstInvoice.FieldValueCurrency("Due") - TermDiscount);
                }
                // change to negative since tr.detail amt field is changed earlier & cm & invoices are negative
                ReceivablePayableApplication.Amount = -this.Amount;
                ReceivablePayableApplication.TermDiscount = -TermDiscount;
                TaxAdjustment = false;
            }
	        else
	        {
		        throw new System.ApplicationException("Invalid invoice ID");
            }
	        DG.DB.Connection.CloseResults(rstInvoice);
	        objsqlSelectCmd = null;
        }
        /// <summary>
        /// Fill detail object for an AP Voucher
        /// </summary>
        /// <param name="strFundsMode"></param>
        /// <param name="curCashAmount"></param>
        /// <param name="curRemainder"></param>
        /// <param name="lngInvoiceID">Invoice ID</param>
        public void SetFromAPVoucher( string strFundsMode, DG.DB.currency curCashAmount, DG.DB.currency curRemainder, int lngInvoiceID, DateTime dtmPaymentDate )
        {
            SetFromAPVoucher(strFundsMode, curCashAmount, curRemainder, lngInvoiceID, dtmPaymentDate, true);
        }
        /// <summary>
        /// Fill detail object for an AP Voucher
        /// </summary>
        /// <param name="strFundsMode"></param>
        /// <param name="curCashAmount"></param>
        /// <param name="curRemainder"></param>
        /// <param name="lngInvoiceID">Invoice ID</param>
        /// <param name="recalcAmount">flag to suppress the recalculation of the amounts</param>
        public void SetFromAPVoucher( string strFundsMode, DG.DB.currency curCashAmount, DG.DB.currency curRemainder, int lngInvoiceID, DateTime dtmPaymentDate, bool recalcAmount )
        {
	        DG.DB.Results rstInvoice = null; 
	        DG.DB.SQLString objsqlSelectCmd  = null;
	        
	        objsqlSelectCmd = new DG.DB.SQLString();
            objsqlSelectCmd.Append(@"
SELECT a.AccountName, a.AccountNumber, i.VoucherID, i.Total, i.GLID, i.Due, i.DueDate, i.InvoiceNumber, i.Type, i.TermDiscountDate, i.AdjTotal, i.TermDiscountRate, 
i.TermDiscount, i.Tax, i.ReceivablePayableID, i.TransactionTypeID,
i.VendorID
FROM APVouchers i 
INNER JOIN GLAccounts a ON i.GLID = a.AccountID
WHERE i.VoucherID = [@InvoiceID]");
            objsqlSelectCmd.addInt("@InvoiceID", lngInvoiceID );
	         if (DG.DB.Connection.ExecuteSQLStringWithRs(objsqlSelectCmd, out rstInvoice))
	        {
		        //* get invoice info
		        AcctName = rstInvoice.FieldValueString("AccountName");
		        AcctNumber = rstInvoice.FieldValueString("AccountNumber");
                ApplyToID = rstInvoice.FieldValueInt("VoucherID");
                GLID = rstInvoice.FieldValueInt("GLID");
                InvoiceDue = rstInvoice.FieldValueCurrency("Due");
		        InvoiceDueDate = rstInvoice.FieldValueDateTime("DueDate");
                InvoiceNumber = rstInvoice.FieldValueString("InvoiceNumber");
                InvoiceType = rstInvoice.FieldValueString("Type").TrimEnd();
                TransactionType = rstInvoice.FieldValueInt("TransactionTypeID");
                Tax = rstInvoice.FieldValueCurrency("Tax");
                Total = rstInvoice.FieldValueCurrency("Total");
		        TermDiscDate = rstInvoice.NZFieldValueDateTime("TermDiscountDate");
                ReceivablePayableApplication.ApplyToReceivablePayableID = rstInvoice.FieldValueInt("ReceivablePayableID");
                ReceivablePayableApplication.ApplyToTransactionTypeID = rstInvoice.FieldValueInt("TransactionTypeID");
				ReceivablePayableApplication.ApplyToBaseTypeID = CoARAPReceivablePayable.enumBaseTypeID.btAPVoucher;
				InvoiceCustomerID = rstInvoice.NZFieldValueInt("VendorID");
                // Vouchers have no separate bill-to or ship-to, so the vendor fills all three IDs.
                // GetTaxExemptCodeForInvoiceID therefore checks that one vendor ID against
                // ARCustomers.
                InvoiceBillToID=InvoiceCustomerID;
                InvoiceShipToID=InvoiceCustomerID;
                if (recalcAmount)
                {
                    if ( strFundsMode != "AI" )
                    {
                        //* calculate term disc 
                        //* Always calculate the term discount as if we KNEW what the amount was going to be.
                        //* Now determine if we are to assume the amount covers the full amount on the invoice.
                        //* if so, we ignore the term discount.
                        if (dtmPaymentDate <= TermDiscDate && rstInvoice.FieldValueString("Type").TrimEnd() != "CM" )
                        {
                            DG.DB.currency curBaseAmount = -ReceivablePayableApplication.ApplyToReceivablePayable.TermDiscountBaseAmount;
                            // The rate is applied to the TermDiscountBaseAmount of the linked
                            // receivable/payable, negated to make it positive, and not to AdjTotal
                            // as on AR invoices. The TermDiscount already on the voucher is
                            // subtracted, so only the part not yet taken is offered. Example: base
                            // 1,000.00 at rate 0.02 with 5.00 already taken gives 15.00.
                            TermDiscount = (DG.DB.currency)(DG.Utils.Numeric.RoundCurrency(curBaseAmount * rstInvoice.FieldValueDouble("TermDiscountRate")) - rstInvoice.FieldValueCurrency("TermDiscount"));
                        }
                        else
                        {
                            TermDiscount = 0;
                        }
                    }
                    if ( strFundsMode == "R" )
                    {
                        // In "R" mode the full amount due is applied, negated. This value is
                        // negated again below, so it ends up equal to InvoiceDue.
                        Amount = -InvoiceDue;  
                    }
                    else if ( curCashAmount != 0 )
                    {
                        // The cash still unapplied caps the amount, as does the due amount net of
                        // the term discount. MinAbs chooses between them by absolute value.
                        Amount = DG.Utils.Numeric.MinAbs(curRemainder, rstInvoice.FieldValueCurrency("Due") - TermDiscount);
                    }
                    else
                    {
                        Amount = (DG.DB.currency)(rstInvoice.FieldValueCurrency("Due") - TermDiscount);
                    }
                }
                else
                {
                    // When recalcAmount is false, the caller supplies both values directly:
                    // curCashAmount becomes the amount and curRemainder becomes the term discount.
                    // Nothing is read from the database for them.
                    Amount = curCashAmount;
                    TermDiscount = curRemainder;
                }
                // Both branches produce positive voucher figures. Here they are flipped to the
                // deposit-detail sign, and the application below flips them back.
                Amount = -Amount;
                TermDiscount = -TermDiscount;

                ReceivablePayableApplication.Amount = -this.Amount;
                ReceivablePayableApplication.TermDiscount = -TermDiscount;
                TaxAdjustment = false;
            }
            else
	        {
		        throw new System.ApplicationException("Invalid invoice ID");
            }
	        DG.DB.Connection.CloseResults(rstInvoice);
	        objsqlSelectCmd = null;
        }
        /// <summary>
        /// set the signs for the amounts
        /// </summary>
        public void SetSignOnAmounts(string strReceiptType)
        {

        }
    }
    #endregion
    #region CoShDepositDetails
    /// <summary>
    /// class CoShDepositDetails
    /// </summary>
    [System.Runtime.InteropServices.ProgId("CoShDepositDetails_NET.CoShDepositDetails")] 
    public class CoShDepositDetails
    {
        /// <summary>
        /// collection of cash items
        /// </summary>
        private CoCollection<CoShDepositDetail> _m_col;
        private CoCollection<CoShDepositDetail> _col
        {
            get 
            {
                // The collection is created on first use, so Count on an empty set returns 0
                // rather than failing.
                if (_m_col == null)
                {
                    _m_col = new CoCollection<CoShDepositDetail>();
                }
                return _m_col;
            }
            set { _m_col = value; }
        }
        /// <summary>
        /// count of items
        /// </summary>
        public Int32 Count
        {
            get
            {
                return _col.Count;
            }
        }
        /// <summary>
        /// get a cash deposit thing by index
        /// </summary>
        /// <param name="i">index of thing</param>
        public CoShDepositDetail this[Int32 i]
        {
            get
            {
                return _col[i];
            }
        }
        /// <summary>
        /// add a cash deposit thing
        /// </summary>
        /// <param name="detail">cash deposit thing</param>
        /// <returns></returns>
        public Int32 Add(CoShDepositDetail detail)
        {
            _col.Add(detail);
            // This returns the new count, which is the one-based position of the added item.
            return _col.Count;
        }
        /// <summary>
        /// remove a cash deposit thing
        /// </summary>
        /// <param name="i">index of thing</param>
        public void Remove(Int32 i)
        {
            _col.Remove(i);
        }
        /// <summary>
        /// clear all the things
        /// </summary>
        public void Clear()
        {
            _col.Clear();
        }
    #endregion
    }
}
#endregion
