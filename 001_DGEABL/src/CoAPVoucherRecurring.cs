using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using DG.DB;
using static DG.DB.Utils.Core;
using DG.DB.Utils;
using System.Linq;
using DG.Environment;
using static DG.Environment.Common;
using DG.Utils;

namespace DG.EA.BL
{
    ///<summary>
    ///     <para>
    ///         A data container class that stores (and performs the functionality related to storing) recurring vouchers
    ///     </para>
    /// </summary>
    public class CoAPVoucherRecurring : DG.Utils.ICoCollectable, CoObject
    {
        private const string ME_NAME = "CoAPVoucher";

        #region private/public data members
        ///<summary>
        ///     Queued Voucher ID
        ///</summary>
        public int QVoucherID { get; set; } = Basic.IDNull;
        ///<summary>
        ///     Recurring Voucher ID
        ///</summary>
        public int RecurringVoucherID { get; set; } = Basic.IDNull;
        ///<summary>
        ///     Recurring Voucher Number
        ///</summary>
        public string RecurringVoucherNumber { get; set; } = string.Empty;
        ///<summary>
        ///     Voucher Number
        ///</summary>
        public string VoucherNumber { get; set; } = string.Empty;
        ///<summary>
        ///     Voucher Type (A - All Transactions - I of O - Invoice or Other)
        ///     <para>cRecordTransactionType.cAll or cRecordTransactionType.cInvoiceOrOther</para>
        ///</summary>
        public string VoucherType { get; set; } = string.Empty;
        ///<summary>
        ///     Voucher Subtype (PV - Purchase Voucher - CC - Credit Card - RIV - Return Invoice - V - Voucher)
        ///     <para>cRecordTransactionSubType.cPurchaseVoucher or cRecordTransactionSubType.cCreditCard or cRecordTransactionSubType.cReturnInvoice or cRecordTransactionSubType.cVoucher</para>
        ///</summary>
        public string SubType { get; set; } = string.Empty;
        ///<summary>
        ///     Vendor ID
        ///</summary>
        public int VendorID { get; set; } = Basic.IDNull;
        ///<summary>
        ///     Vendor Number
        ///</summary>
        public string VendorNumber { get; set; } = string.Empty;
        ///<summary>
        ///     Vendor Name
        ///</summary>
        public string VendorName { get; set; } = string.Empty;
        ///<summary>
        ///     Invoice Number
        ///</summary>
        public string InvoiceNumber { get; set; } = string.Empty;
        ///<summary>
        ///     PO Number
        ///</summary>
        public string PONumber { get; set; } = string.Empty;
        ///<summary>
        ///     Term ID
        ///</summary>
        public int TermID { get; set; } = Basic.IDNull;
        ///<summary>
        ///     Term Discount Date
        ///</summary>
        public DateTime TermDiscountDate { get; set; } = Basic.DateNull;
        ///<summary>
        ///     Term Discount Rate
        ///</summary>
        public double TermDiscountRate { get; set; }
        ///<summary>
        ///     Purchaser ID
        ///</summary>
        public int PurchaserID { get; set; } = Basic.IDNull;
        ///<summary>
        ///     Remarks
        ///</summary>
        public string Remarks { get; set; } = string.Empty;
        ///<summary>
        ///     General Ledger ID
        ///</summary>
        public int GLID { get; set; } = Basic.IDNull;
        ///<summary>
        ///     Branch Used by the GL Module to determine which branch to use if different from the AP Branch
        ///</summary>
        public int BranchID { get; set; } = Basic.IDNull;
        ///<summary>
        ///     Branch To be used by the module, which should be associated with the general ledger branch.
        ///</summary>
        public int APBranchID { get; set; } = Basic.IDNull;
        ///<summary>
        ///     Job ID
        ///</summary>
        public int JobID { get; set; } = Basic.IDNull;
        ///<summary>
        ///     Amount
        ///</summary>
        public currency Amount { get; set; } = 0;
        ///<summary>
        ///     Module
        ///</summary>
        public string Module { get; set; } = string.Empty;
        ///<summary>
        ///     Source (should be the same as the Type)
        ///     <para>cRecordTransactionType.cAll or cRecordTransactionType.cInvoiceOrOther</para>
        ///</summary>
        public string Source { get; set; } = string.Empty;
        ///<summary>
        ///     Reference
        ///</summary>
        public string Reference { get; set; } = string.Empty;
        private int _TransactionTypeID = Basic.IDNull;
        ///<summary>
        ///     Note ID
        ///</summary>
        public int NoteID { get; set; } = Basic.IDNull;
        ///<summary>
        ///     Due
        ///</summary>
        public currency Due { get; set; } = 0;
        ///<summary>
        ///     AdjTotal
        ///</summary>
        public currency AdjTotal { get; set; } = 0;
        ///<summary>
        ///     Allocated
        ///</summary>
        public currency Allocated { get; set; } = 0;
        ///<summary>
        ///     On Hold Code ID
        ///</summary>
        public int OnHoldCodeID { get; set; } = Basic.IDNull;
        ///<summary>
        ///     Original description before edits
        ///</summary>
        private string _sOrigDescription = string.Empty;
        ///<summary>
        ///     Original remarks before edits
        ///</summary>
        private string _sOrigRemarks = string.Empty;
        ///<summary>
        ///     Original PONumber before edits
        ///</summary>
        private string _sOrigPONumber = string.Empty;
        ///<summary>
        ///     Tax Code ID
        ///</summary>
        public int TaxCodeID { get; set; } = Basic.IDNull;
        ///<summary>
        ///     Indicates if the recurring voucher is active
        ///</summary>
        public bool Active { get; set; } = true;
        ///<summary>
        ///     Indicates if a recurring voucher invoice should be auto posted.
        ///</summary>
        public bool AutoPostMode { get; set; }
        ///<summary>
        ///     Indicates if the voucher is subject to state and local taxes or if it is one of the exempt codes
        ///</summary>
        protected bool _bTaxable = true;
        ///<summary>
        ///     Stores the Tax Exempt Code ID
        ///</summary>
        protected int _iTaxExemptCodeID = Basic.IDNull;
        ///<summary>
        ///     Stores the Utility Tax Consumption Type
        ///</summary>
        public int TaxUtilityTaxConsumptionTypeID { get; set; } = Basic.IDNull;

        ///<summary>
        ///     Stores the Billing Cycle ID for creating invoices on a recurring
        ///</summary>
        public int PostingCycleID { get; set; } = Basic.IDNull;
        ///<summary>
        ///     Next date on which an invoice is generated.
        ///</summary>
        public System.DateTime NextDate { get; set; } = Basic.DateNull;
        ///<summary>
        ///     Date after which no more invoices are generated.
        ///</summary>
        public System.DateTime EndDate { get; set; } = Basic.DateNull;
        ///<summary>
        ///     Target Invoice Day 
        ///</summary>
        public int TargetDay { get; set; } = 0;
        ///<summary>
        ///     Indicates if emailing is permitted or not.
        ///</summary>
        protected bool _bAllowEAgentPosting = false;

        ///<summary>
        ///     Stores the Transaction Type ID
        ///</summary>
        public int TransactionTypeID { get; set; }

        ///<summary>
        ///     The voucher details owned by this voucher class.
        ///</summary>
        public CoAPVoucherRecurringDetails APDetails { get; set; } = new CoAPVoucherRecurringDetails();

        ///<summary>
        ///     "External" (read only!) access to the voucher details, which are "owned" by this voucher class.
        ///</summary>
        public CoAPVoucherRecurringDetails Details
        {
            get
            {
                return APDetails;
            }
        } //["Details" property]

        ///<summary>
        ///     Quantity
        ///</summary>
        public double Quantity { get; set; }
        #region ICoCollectable
        ///<summary>
        ///     Property for ID from inheriting ICoCollectable
        ///</summary>
        public int ID
        {
            get
            {
                return this.RecurringVoucherID;
            }
        }

        ///<summary>
        ///     Property for TextID from inheriting ICoCollectable
        ///</summary>
        public string TextID
        {
            get
            {
                return this.RecurringVoucherNumber;
            }
        }
        #endregion //ICoCollectable

        ///<summary>
        ///     Description
        ///</summary>
        public string Description { get; set; }
        public string GetTaxCodeIDString()
        {

            List<int> taxCodeIds = new List<int>();

            // Only positive IDs are included and duplicates are skipped, so the result is distinct
            // and keeps the header code first; with no codes it is an empty string.
            if (TaxCodeID > 0)
                taxCodeIds.Add(TaxCodeID);

            for (int i = 0; i < Details.Count; i++)
            {
                if (Details[i].TaxCodeID > 0 &&
                    !taxCodeIds.Contains(Details[i].TaxCodeID))
                    taxCodeIds.Add(Details[i].TaxCodeID);
            }

            return string.Join(",", taxCodeIds);
        }
        ///<summary>
        ///     Reference Number
        ///</summary>
        public string ReferenceNumber
        {
            get
            {
                return RecurringVoucherNumber;
            } //[get]
        }
        ///<summary>
        ///     No Note
        ///</summary>
        public int NoteFlag { get; set; }
        #region Exclude From Discount flags
        ///<summary>
        ///     Decides whether the details are excluded from the discount calculations
        ///</summary>
        public bool ExcludeItemFromTermsDisc { get; set; }
        ///<summary>
        ///     Decides whether the freight is excluded form the discount calculations
        ///</summary>
        public bool ExcludeFreightFromTermsDisc { get; set; }
        #endregion

        ///<summary>
        ///     Taxable boolean - this determines whether the invoice is tax exempt or not
        ///</summary>
        public bool Taxable
        {
            get { return this._bTaxable; }
            set { this._bTaxable = value; }
        }

        ///<summary>
        ///     The Tax Exempt Code ID which can be zero or pointing to a valid Tax Exempt Code
        ///</summary>
        public int TaxExemptCodeID
        {
            get { return this._iTaxExemptCodeID; }
            set { this._iTaxExemptCodeID = value; }
        }

        ///<summary>
        /// Indicates if this recurring voucher is enabled for emailing.
        ///</summary>
        public bool AllowEAgentPosting
        {
            get
            {
                return this._bAllowEAgentPosting;
            }
            set
            {
                this._bAllowEAgentPosting = value;
            }
        }

        /// <summary>
        /// is this an AP voucher or a CC voucher
        /// </summary>
        public bool Type_AP
        {
            get { return Module.Trim() == "A/P"; }
        }

        private CoGLAcctProtection _m_objProtectionGLID;

        ///<summary>
        ///     GL account protection for the voucher's GL account
        ///</summary>
        public CoGLAcctProtection AccountProtectionGLID
        {
            get
            {
                return _objProtectionGLID;
            }
        }

        private CoGLAcctProtection _objProtectionGLID
        {
            get
            {
                if (_m_objProtectionGLID == null)
                    _m_objProtectionGLID = new CoGLAcctProtection();
                return _m_objProtectionGLID;
            }
            set
            {
                _m_objProtectionGLID = value;
            }
        }

        #endregion //private/public data members

        ///<summary>
        ///     The default constructor
        ///     <para>This function will set the new record's properties to reasonable default setup values.</para>
        ///</summary>
        public CoAPVoucherRecurring()
        {
            InitializeFields();
        } //[CoAPVoucherRecurring]

        ///<summary>
        ///     Creates a new instance of the detail collection class
        ///     <para>This function can be used in client code to create an empty voucher detail object of the specific type that is expected by the CoAPVoucherRecurring class. This should be done instead of creating an empty one directly, because then client code would hardcode the specific type instead of being flexible.</para>
        ///     <para>This function implements the "Factory Method" design pattern.</para>
        ///</summary>
        public CoAPVoucherRecurringDetail CreateAPVoucherRecurringDetail()
        {
            return new CoAPVoucherRecurringDetail();
        }//[CreateAPVoucherRecurringDetail]

        #region Copy
        ///<summary>
        ///resets the key to IDNull, the voucher number to "(Next)" and clears the other number fields
        ///</summary>
        public void SetForCopy()
        {
            // Clearing the ID makes the next Save insert a new template rather than update the
            // copied one.
            this.RecurringVoucherID = Basic.IDNull;
            this.VoucherNumber = "(Next)";
            this.RecurringVoucherNumber = "";
            this.InvoiceNumber = "";
        }
        #endregion

        ///<summary>
        ///     <para>Initializes the APVoucher object's new record specific properties to reasonable defaults that were specified in the application wide settings area.</para>
        ///</summary>
        public void InitializeFields()
        {
            this.GLID = GetRegValueEZInt(REG_SUBKEY_ENUM.EAGLSetup, "APGLID");
            this.BranchID = CoDBUtilities.cocn.GL.Branches.DefaultBranchID;
            // The AP branch is looked up from the default GL branch, so that branch must exist
            // when the object is constructed.
            this.APBranchID = CoDBUtilities.cocn.GL.Branches.GetBranch(this.BranchID).DefaultAPBranchID;
            this.NextDate = General.GetServerDate();
            this.VoucherNumber = "(Next)";
            this.RecurringVoucherNumber = "";
            this.InvoiceNumber = "";
        }//[InitializeFields]

        ///<summary>
        ///<para>Loads the voucher object from a recurring voucher in the database</para>
        ///</summary>
        ///<param name="lRecurringVoucherID">The recurring voucher ID to load into the object</param>
        ///<param name="bQMode">If true load the object with a Q-Voucher instead</param>
        ///<param name="bLoadForGUI">If true load the object with extra information for use in GUI's</param>
        public void Load(int lRecurringVoucherID, bool bQMode, bool bLoadForGUI)
        {
            if (bQMode)
            {
                this.QVoucherID = lRecurringVoucherID;

                this.LoadQVoucher(bLoadForGUI);
            }
            else
            {
                this.RecurringVoucherID = lRecurringVoucherID;

                this.LoadVoucher(bLoadForGUI);
            }
        }

        ///<summary>
        ///     Loads the voucher object from the database
        ///<param name="lRecurringVoucherID">The voucher ID to load into the object</param>
        ///<param name="bQMode">If true load the object with a Q-Voucher instead</param>
        ///</summary>
        public void Load(int lRecurringVoucherID, bool bQMode)
        {
            this.Load(lRecurringVoucherID, bQMode, false);
        }

        ///<summary>
        ///     Loads the voucher object from the APVouchersRecurring and APVoucherRecurringDetails tables
        ///</summary>
        ///<param name="bLoadForGUI">If true load the object with extra information for use in GUI's</param>
        private void LoadVoucher(bool bLoadForGUI)
        {
            #region Local Variables
            Results rs = null;
            Results rsDetails = null;
            CoAPVoucherRecurringDetail oVoucherDetail = null;
            SQLString sql = new SQLString();
            #endregion //Local Variables

            #region Load Voucher
            //Select the information from the main table
            sql.Append(@"
                SELECT RecurringVoucherID,
                    RecurringVoucherNumber,
                    Type,
                    SubType,
                    VoucherNumber,
                    VendorID,
                    InvoiceNumber,
                    Description,
                    PONumber,
                    TermID,
                    TermDiscountRate,
                    PurchaserID,
                    Remarks,
                    GLID,
                    BranchID,
                    APBranchID,
                    JobID,
                    Source,
                    Module,
                    Reference,
                    Total,
                    TaxCodeID,
                    TaxExemptCodeID,
                    Taxable,
                    Active,
                    PostingCycleID,
                    NextDate,
                    EndDate,
                    TargetDay,
                    AllowEAgentPosting,
                    TransactionTypeID
                FROM APVouchersRecurring
                WHERE RecurringVoucherID = [@VoucherID]
                    AND Type = 'I'
                    AND Module = 'A/P'");
            sql.addInt("@VoucherID", this.RecurringVoucherID);

            // Throws if the ID does not belong to an A/P invoice template, because the query also
            // filters on Type 'I' and Module 'A/P'.
            if (!Connection.ExecuteSQLStringWithRs(sql, out rs))
                throw new ApplicationException("Voucher does not exist.");

            this.RecurringVoucherID = rs.FieldValueInt("RecurringVoucherID");
            this.RecurringVoucherNumber = rs.FieldValueString("RecurringVoucherNumber").Trim();
            this.VoucherType = rs.FieldValueString("Type").Trim();
            this.SubType = rs.FieldValueString("SubType").Trim();
            this.VoucherNumber = rs.FieldValueString("VoucherNumber");
            this.VendorID = rs.FieldValueInt("VendorID");
            this.InvoiceNumber = rs.FieldValueString("InvoiceNumber");
            this.Description = rs.FieldValueString("Description");
            this._sOrigDescription = Description;
            this.PONumber = rs.FieldValueString("PONumber");
            this._sOrigPONumber = PONumber;
            this.TermID = rs.NZFieldValueInt("TermID");
            this.TermDiscountRate = rs.FieldValueDouble("TermDiscountRate");
            this.PurchaserID = rs.NZFieldValueInt("PurchaserID");
            this.Remarks = rs.FieldValueString("Remarks");
            _sOrigRemarks = Remarks;
            this.GLID = rs.FieldValueInt("GLID");
            this.BranchID = rs.NZFieldValueInt("BranchID");
            this.APBranchID = rs.FieldValueInt("APBranchID");
            this.JobID = rs.NZFieldValueInt("JobID");
            this.Source = rs.FieldValueString("Source");
            this.Module = rs.FieldValueString("Module").Trim();
            this.Reference = rs.FieldValueString("Reference");
            this.Amount = rs.FieldValueCurrency("Total");
            this.TaxCodeID = rs.NZFieldValueInt("TaxCodeID");
            this.TaxExemptCodeID = rs.NZFieldValueInt("TaxExemptCodeID");
            this.Taxable = rs.FieldValueBool("Taxable");
            this.Active = rs.FieldValueBool("Active");
            this.PostingCycleID = rs.NZFieldValueInt("PostingCycleID");
            this.NextDate = rs.NZFieldValueDateTime("NextDate");
            this.EndDate = rs.NZFieldValueDateTime("EndDate");
            this.TargetDay = rs.NZFieldValueInt("TargetDay");
            AllowEAgentPosting = rs.NZFieldValueBool("AllowEAgentPosting");
            this.TransactionTypeID = rs.NZFieldValueInt("TransactionTypeID");

            #endregion //Load Voucher

            #region Load Details
            //Select the information from the details table
            sql = new SQLString();
            // The GUI query inner-joins GLAccounts, so a detail whose GL account is missing is
            // left out of the list.
            if (bLoadForGUI)
            {
                sql.Append(@"
                        SELECT v.Description,
                            v.GLID,
                            v.DeptID,
                            v.BranchID,
                            v.DivisionID,
                            v.Amount,
                            v.JobID,
                            v.ExcludeFromTermsDisc,
                            v.TaxCodeID,
                            v.TaxExemptCodeID,
                            v.Taxable,
                            v.TaxFlagID,
                            v.TaxFlag,
                            v.TaxUtilityTaxAuthorityID,
                            a.AccountName, 
                            a.AccountNumber, 
                            d.DeptName, 
                            d.DeptNumber, 
                            j.JobNumber,
                            b.BranchNumber,
                            b.BranchName,
                            div.DivisionNumber, 
                            div.DivisionName 
                        FROM APVoucherRecurringDetails v 
                        INNER JOIN GLAccounts a ON a.AccountID = v.GLID 
                        LEFT JOIN GLDepts d ON d.DeptID = v.DeptID
                        LEFT JOIN GLBranches AS b ON v.BranchID = b.BranchID
                        LEFT JOIN GLDivisions div ON div.DivisionID = v.DivisionID
                        LEFT JOIN ICJobs AS j ON j.JobID = v.JobID ");
            }
            else
            {
                sql.Append(@"
                        SELECT v.Description,
                            v.GLID,
                            v.DeptID,
                            v.BranchID,
                            v.DivisionID,
                            v.Amount,
                            v.JobID,
                            v.ExcludeFromTermsDisc,
                            v.TaxCodeID,
                            v.TaxExemptCodeID,
                            v.Taxable,
                            v.TaxFlagID,
                            v.TaxFlag,
                            v.TaxUtilityTaxAuthorityID
                        FROM APVoucherRecurringDetails v ");
            }
            sql.Append("WHERE v.RecurringVoucherID = [@VoucherID] ORDER BY v.DetailID");
            sql.addInt("@VoucherID", this.RecurringVoucherID);

            if (Connection.ExecuteSQLStringWithRs(sql, out rsDetails))
            {
                while (rsDetails.HasMoreRecords())
                {
                    #region Read Voucher Details
                    oVoucherDetail = this.CreateAPVoucherRecurringDetail();
                    oVoucherDetail.Description = rsDetails.FieldValueString("Description");
                    oVoucherDetail.GLID = rsDetails.FieldValueInt("GLID");
                    oVoucherDetail.DeptID = rsDetails.NZFieldValueInt("DeptID");
                    oVoucherDetail.BranchID = rsDetails.NZFieldValueInt("BranchID");
                    oVoucherDetail.DivisionID = rsDetails.NZFieldValueInt("DivisionID");
                    oVoucherDetail.Amount = rsDetails.FieldValueCurrency("Amount");
                    oVoucherDetail.JobID = rsDetails.NZFieldValueInt("JobID");
                    oVoucherDetail.ExcludeFromTermsDisc = rsDetails.FieldValueBool("ExcludeFromTermsDisc");
                    oVoucherDetail.TaxCodeID = rsDetails.NZFieldValueInt("TaxCodeID");
                    oVoucherDetail.TaxExemptCodeID = rsDetails.NZFieldValueInt("TaxExemptCodeID");
                    oVoucherDetail.Taxable = rsDetails.FieldValueBool("Taxable");
                    oVoucherDetail.TaxFlagID = rsDetails.NZFieldValueInt("TaxFlagID");
                    oVoucherDetail.TaxFlag = rsDetails.NZFieldValueInt("TaxFlag");
                    oVoucherDetail.TaxUtilityTaxAuthorityID = rsDetails.NZFieldValueInt("TaxUtilityTaxAuthorityID");

                    if (bLoadForGUI)
                    {
                        oVoucherDetail.AcctName = rsDetails.FieldValueString("AccountName");
                        oVoucherDetail.AcctNumber = rsDetails.FieldValueString("AccountNumber");
                        oVoucherDetail.DeptName = rsDetails.NZFieldValueString("DeptName");
                        oVoucherDetail.DeptNumber = rsDetails.NZFieldValueString("DeptNumber");
                        oVoucherDetail.BranchNumber = rsDetails.NZFieldValueString("BranchNumber");
                        oVoucherDetail.BranchName = rsDetails.NZFieldValueString("BranchName");
                        oVoucherDetail.DivisionNumber = rsDetails.NZFieldValueString("DivisionNumber");
                        oVoucherDetail.DivisionName = rsDetails.NZFieldValueString("DivisionName");
                        oVoucherDetail.JobNumber = rsDetails.NZFieldValueString("JobNumber");
                    }
                    // Details are appended and the list is never cleared first, so loading twice
                    // into one object duplicates the details.
                    this.APDetails.Add(oVoucherDetail);
                    oVoucherDetail = null;
                    #endregion //Read Voucher Details

                    rsDetails.MoveNext();
                }
                Connection.CloseResults(rsDetails);
            }
            #endregion //Load Details

        } //[LoadVoucher]

        ///<summary>
        ///     Loads the voucher object from the APQVouchers and APQVoucherDetails tables
        ///</summary>
        ///<param name="bLoadForGUI">If true load the object with extra information for use in GUI's</param>
        private void LoadQVoucher(bool bLoadForGUI)
        {
            #region Local Variables
            Results rs = null;
            Results rsDetails = null;
            CoAPVoucherRecurringDetail oVoucherDetail = null;
            SQLString sql = new SQLString();
            #endregion //Local Variables

            #region Load Voucher
            //Select the information from the main table
            sql.Append(@"
                SELECT v.RecurringVoucherID,
                    v.RecurringVoucherNumber,
                    v.Type,
                    v.SubType,
                    v.QVoucherNumber,
                    v.VendorID,
                    v.InvoiceNumber,
                    v.Description,
                    v.PONumber,
                    v.TermID,
                    v.TermDiscountRate,
                    v.PurchaserID,
                    v.Remarks,
                    v.GLID,
                    v.JobID,
                    v.BranchID,
                    v.APBranchID,
                    v.Source,
                    v.Module,
                    v.Reference,
                    v.Total,
                    v.TaxCodeID,
                    v.Taxable,
                    v.TaxExemptCodeID,
                    v.TransactionTypeID,
                    rv.AllowEAgentPosting
                FROM APQVouchers v
                LEFT JOIN APVouchersRecurring rv ON rv.RecurringVoucherID = v.RecurringVoucherID
                WHERE v.QVoucherID = [@QVoucherID]
                    AND v.Type = 'I'
                    AND v.Module = 'A/P'");
            sql.addInt("@QVoucherID", this.QVoucherID);

            // Throws if the queued entry is not an A/P invoice.
            if (!Connection.ExecuteSQLStringWithRs(sql, out rs))
                throw new ApplicationException("Voucher does not exist.");

            this.RecurringVoucherID = rs.NZFieldValueInt("RecurringVoucherID");
            this.RecurringVoucherNumber = rs.FieldValueString("RecurringVoucherNumber").Trim();
            this.VoucherType = rs.FieldValueString("Type").Trim();
            this.SubType = rs.FieldValueString("SubType").Trim();
            this.VoucherNumber = rs.FieldValueString("QVoucherNumber");
            this.VendorID = rs.FieldValueInt("VendorID");
            this.InvoiceNumber = rs.FieldValueString("InvoiceNumber");
            this.Description = rs.FieldValueString("Description");
            this._sOrigDescription = Description;
            this.PONumber = rs.FieldValueString("PONumber");
            this._sOrigPONumber = PONumber;
            this.TermID = rs.NZFieldValueInt("TermID");
            this.TermDiscountRate = rs.FieldValueDouble("TermDiscountRate");
            this.PurchaserID = rs.NZFieldValueInt("PurchaserID");
            this.Remarks = rs.FieldValueString("Remarks");
            _sOrigRemarks = Remarks;
            this.GLID = rs.FieldValueInt("GLID");
            this.JobID = rs.NZFieldValueInt("JobID");
            this.BranchID = rs.NZFieldValueInt("BranchID");
            this.APBranchID = rs.NZFieldValueInt("APBranchID");
            this.Source = rs.FieldValueString("Source");
            this.Module = rs.FieldValueString("Module").Trim();
            this.Reference = rs.FieldValueString("Reference");
            this.Amount = rs.FieldValueCurrency("Total");
            this.TaxCodeID = rs.NZFieldValueID("TaxCodeID");
            this.Taxable = rs.FieldValueBool("Taxable");
            this.TaxExemptCodeID = rs.NZFieldValueID("TaxExemptCodeID");
            this.AllowEAgentPosting = rs.NZFieldValueBool("AllowEAgentPosting");
            this.TransactionTypeID = rs.NZFieldValueInt("TransactionTypeID");

            #endregion //Load Voucher

            #region Load Details
            //Select the information from the details table
            sql = new SQLString();
            // The GUI query left-joins the details, so a header with no details returns a single
            // row of null columns. That row is still read in as one detail.
            if (bLoadForGUI)
            {
                sql.Append(@"
                        SELECT vd.Description,
                            vd.GLID,
                            vd.DeptID,
                            vd.BranchID,
                            vd.DivisionID,
                            vd.Amount,
                            vd.JobID,
                            vd.ExcludeFromTermsDisc,
                            vd.TaxCodeID,
                            vd.TaxFlagID,
                            vd.Taxable,
                            vd.TaxExemptCodeID,
                            a.AccountName, 
                            a.AccountNumber, 
                            d.DeptName, 
                            d.DeptNumber, 
                            j.JobNumber,
                            b.BranchNumber,
                            b.BranchName,
                            div.DivisionNumber, 
                            div.DivisionName 
                        FROM APQVouchers v
	                    LEFT JOIN APQVoucherDetails vd ON vd.QVoucherID = v.QVoucherID
                        LEFT JOIN GLAccounts a ON a.AccountID = vd.GLID 
                        LEFT JOIN GLDepts d ON d.DeptID = vd.DeptID
                        LEFT JOIN GLBranches AS b ON vd.BranchID = b.BranchID
                        LEFT JOIN GLDivisions div ON div.DivisionID = vd.DivisionID
                        LEFT JOIN ICJobs AS j ON j.JobID = vd.JobID ");
            }
            else
            {
                sql.Append(@"
                        SELECT vd.Description,
                            vd.GLID,
                            vd.DeptID,
                            vd.BranchID,
                            vd.DivisionID,
                            vd.Amount,
                            vd.JobID,
                            vd.ExcludeFromTermsDisc,
                            vd.TaxCodeID,
                            vd.TaxFlagID,
                            vd.Taxable,
                            vd.TaxExemptCodeID
                        FROM APQVouchers v
	                    INNER JOIN APQVoucherDetails vd ON vd.QVoucherID = v.QVoucherID ");
            }
            sql.Append("WHERE v.QVoucherID = [@QVoucherID] ORDER BY vd.DetailID");
            sql.addInt("@QVoucherID", this.QVoucherID);

            if (Connection.ExecuteSQLStringWithRs(sql, out rsDetails))
            {
                while (rsDetails.HasMoreRecords())
                {
                    #region Read Voucher Details
                    oVoucherDetail = this.CreateAPVoucherRecurringDetail();
                    oVoucherDetail.Description = rsDetails.FieldValueString("Description");
                    oVoucherDetail.GLID = rsDetails.FieldValueInt("GLID");
                    oVoucherDetail.DeptID = rsDetails.NZFieldValueInt("DeptID");
                    oVoucherDetail.BranchID = rsDetails.NZFieldValueInt("BranchID");
                    oVoucherDetail.DivisionID = rsDetails.NZFieldValueInt("DivisionID");
                    oVoucherDetail.Amount = rsDetails.FieldValueCurrency("Amount");
                    oVoucherDetail.JobID = rsDetails.NZFieldValueInt("JobID");
                    oVoucherDetail.ExcludeFromTermsDisc = rsDetails.FieldValueBool("ExcludeFromTermsDisc");
                    oVoucherDetail.TaxCodeID = rsDetails.NZFieldValueID("TaxCodeID");
                    oVoucherDetail.TaxFlagID = rsDetails.NZFieldValueID("TaxFlagID");
                    oVoucherDetail.Taxable = rsDetails.FieldValueBool("Taxable");
                    oVoucherDetail.TaxExemptCodeID = rsDetails.NZFieldValueID("TaxExemptCodeID");

                    if (bLoadForGUI)
                    {
                        oVoucherDetail.AcctName = rsDetails.FieldValueString("AccountName");
                        oVoucherDetail.AcctNumber = rsDetails.FieldValueString("AccountNumber");
                        oVoucherDetail.DeptName = rsDetails.NZFieldValueString("DeptName");
                        oVoucherDetail.DeptNumber = rsDetails.NZFieldValueString("DeptNumber");
                        oVoucherDetail.BranchNumber = rsDetails.NZFieldValueString("BranchNumber");
                        oVoucherDetail.BranchName = rsDetails.NZFieldValueString("BranchName");
                        oVoucherDetail.DivisionNumber = rsDetails.NZFieldValueString("DivisionNumber");
                        oVoucherDetail.DivisionName = rsDetails.NZFieldValueString("DivisionName");
                        oVoucherDetail.JobNumber = rsDetails.NZFieldValueString("JobNumber");
                    }
                    // Details are appended and the list is never cleared first, so loading twice
                    // into one object duplicates the details.
                    this.APDetails.Add(oVoucherDetail);
                    oVoucherDetail = null;
                    #endregion //Read Voucher Details

                    rsDetails.MoveNext();
                }
                Connection.CloseResults(rsDetails);

            }
            #endregion //Load Details

        } //[LoadQVoucher]

        ///<summary>
        ///     Saves the record to the database and returns the saved record's ID
        ///     <para>If the voucher record has no ID associated with it, the function will insert it into the database and use the auto generated id otherwise it will update the already existing voouchers record based on the ID.</para>
        ///</summary>
        public int Save(bool QMode)
        {
            if (QMode)
                return this.SaveQVoucher();
            else
                return this.SaveVoucher();
        }

        public int Save()
        {
            return this.Save(false);
        }

        ///<summary>
        ///     Saves the record to the database and returns the saved record's ID.
        ///     <para>This function saves the voucher to the APQVouchers and APQVoucherDetails tables</para>
        ///     <para>If the voucher record has no ID associated with it, the function insert it into the database and use the auto generated id otherwise it will update the already existing voouchers record based on the ID.</para>
        ///     <para>If instance of this class contains other collections, such as a details collection a table for each collection that has instances will be saved.</para>
        ///</summary>
        public int SaveQVoucher()
        {
            #region Local Variables
            int iRetVal = 0;
            int lRecurringVoucherID = 0;
            string sGuid = string.Empty;
            bool bStartedTrans = false;
            bool NewVoucher = false;
            #endregion //Local Variables

            try
            {
                CheckRights("APInvoices", CO_RIGHTS_ENUM.cCO_RIGHTS_UPDATE);

                #region Validate
                // Only the A/P and P/O modules are accepted. LoadVoucher trims Module; a value set
                // without trimming fails this exact comparison.
                if (Module != "A/P" && Module != "P/O")
                    throw new ApplicationException("The module was not set correctly for the APVoucher class");
                #endregion //Validate

                // Overwrites any BranchID set by the caller with the value derived from the
                // details before the header is written.
                SetVoucherHeaderBranch();

                Connection.BeginTrans("Save", ref bStartedTrans);

                #region Save

                //Figure out if this is an update or a new insert
                if (this.QVoucherID != Basic.IDNull)
                {
                    NewVoucher = false;
                }
                else
                {
                    NewVoucher = true;
                }


				#region Delete all current voucher details
        //Delete all the rows from the details table

				SQLStatement stDetails = new SQLStatement();

				//If this is an update delete any previous details
				if(NewVoucher == false)
				{
					stDetails.Reset("APQVoucherDetails");
					stDetails.Where.Append("QVoucherID = [@QVoucherID]");
					stDetails.Where.addInt("@QVoucherID", this.QVoucherID);
					Connection.ExecuteStatement(stDetails, SQLStatement.StatementType.cDelete, false);
				}
				#endregion //Delete all current voucher details

                #region Setup Values
                SQLStatement st = new SQLStatement();

                st.Reset("APQVouchers");
                st.addZNInt("RecurringVoucherID", this.RecurringVoucherID);
                st.addString("RecurringVoucherNumber", this.RecurringVoucherNumber);
                st.addString("QVoucherNumber", this.VoucherNumber);
                st.addString("Type", this.VoucherType);
                st.addString("SubType", this.SubType);
                st.addInt("VendorID", this.VendorID);
                st.addInt("TransactionTypeID", this.TransactionTypeID);
                st.addString("InvoiceNumber", this.InvoiceNumber);
                st.addString("Description", this.Description, 255);
                st.addString("PONumber", this.PONumber);
                st.addZNInt("TermID", this.TermID);
                st.addDouble("TermDiscountRate", this.TermDiscountRate);
                st.addZNInt("PurchaserID", this.PurchaserID);
                st.addString("Remarks", this.Remarks);
                st.addInt("GLID", this.GLID);
                st.addZNInt("BranchID", this.BranchID);
                st.addInt("APBranchID", this.APBranchID);
                st.addZNInt("JobID", this.JobID);
                st.addString("Module", this.Module);
                // Source is always written from VoucherType, so whatever is in the Source property
                // is not saved.
                st.addString("Source", this.VoucherType);
                // Reference is always saved as "(Next)", so whatever is in the Reference property
                // is not saved.
                st.addString("Reference", "(Next)");
                st.addCurrency("Total", this.Amount);
                st.addString("UpdatorID", AppUserName);
                st.addZNInt("TaxCodeID", this.TaxCodeID);
                st.addZNInt("TaxExemptCodeID", this.TaxExemptCodeID);
                st.addBool("Taxable", Taxable);
                // A null consumption type is stored as 1, matching the COALESCE used when
                // templates are queued.
                st.addZNInt("TaxConsumptionTypeID", this.TaxUtilityTaxConsumptionTypeID != Basic.IDNull ? this.TaxUtilityTaxConsumptionTypeID : 1);
                st.addPreparedString("LastUpdate", "GETDATE()");

                if (NewVoucher)
                {
                    st.addPreparedString("Date", "GETDATE()");
                    st.addPreparedString("DueDate", "GETDATE()");
                    st.addString("CreatorID", AppUserName);
                    st.addPreparedString("CreateDate", "GETDATE()");

                    lRecurringVoucherID = Connection.ExecuteStatement(st, SQLStatement.StatementType.cInsert, true);
                    this.QVoucherID = lRecurringVoucherID;
                }
                else
                {
                    st.Where.Append("QVoucherID = [@QVoucherID]");
                    st.Where.addInt("@QVoucherID", this.QVoucherID);

                    Connection.ExecuteStatement(st, SQLStatement.StatementType.cUpdate, false);

                    lRecurringVoucherID = this.QVoucherID;
                }
                #endregion //Setup Values

                #region Save Details
                //Insert all detail rows
                for (int iCounter = 0; iCounter < this.APDetails.Count; iCounter++)
                {
                    st.Reset("APQVoucherDetails");

                    st.addInt("QVoucherID", lRecurringVoucherID);
                    st.addInt("DetailID", iCounter + 1);
                    st.addString("Description", this.APDetails[iCounter].Description);
                    st.addInt("GLID", this.APDetails[iCounter].GLID);
                    st.addZNInt("DeptID", this.APDetails[iCounter].DeptID);
                    st.addZNInt("BranchID", this.APDetails[iCounter].BranchID);
                    st.addZNInt("DivisionID", this.APDetails[iCounter].DivisionID);

                    st.addCurrency("Amount", Numeric.RoundCurrency(this.APDetails[iCounter].Amount));
                    st.addZNInt("JobID", this.APDetails[iCounter].JobID);
                    st.addZNInt("TaxCodeID", this.APDetails[iCounter].TaxCodeID);
                    st.addZNInt("TaxExemptCodeID", this.APDetails[iCounter].TaxExemptCodeID);
                    st.addZNInt("TaxFlagID", this.APDetails[iCounter].TaxFlagID);
                    st.addBool("Taxable", this.APDetails[iCounter].Taxable);
                    st.addString("CreatorID", AppUserName);
                    st.addString("UpdatorID", AppUserName);
                    st.addBool("ExcludeFromTermsDisc", this.APDetails[iCounter].ExcludeFromTermsDisc);


                    Connection.ExecuteStatement(st, SQLStatement.StatementType.cInsert, false);
                }
                #endregion //Save Details

                // Committing clears bStartedTrans, so the rollback in the finally block runs only
                // when an exception occurs before the commit.
                Connection.CommitTrans("Save", ref bStartedTrans);

                this.QVoucherID = lRecurringVoucherID;
                iRetVal = lRecurringVoucherID;
                #endregion //Save

            }
            finally
            {
                if (bStartedTrans)
                {
                    Connection.RollbackTrans("Save", bStartedTrans);
                    if (NewVoucher)
                        this.QVoucherID = Basic.IDNull;
                }
            }
            return iRetVal;
        } //[SaveQVoucher]

        ///<summary>
        ///     Saves the record to the database and returns the saved record's ID.
        ///     <para>This function saves the voucher to the APVouchersRecurring and APVoucherRecurringDetails tables.</para>
        ///     <para>If the voucher record has no ID associated with it, the function insert it into the database and use the auto generated id otherwise it will update the already existing voouchers record based on the ID.</para>
        ///     <para>If instance of this class contains other collections, such as a details collection a table for each collection that has instances will be saved.</para>
        ///</summary>
        public int SaveVoucher()
        {
            #region Local Variables
            int iRetVal = 0;
            int lRecurringVoucherID = 0;
            string sGuid = string.Empty;
            bool bStartedTrans = false;
            SQLStatement stVoucherRecurringDetails = null;
            bool NewVoucher = false;
            #endregion //Local Variables

            try
            {
                CheckRights("APInvoices", CO_RIGHTS_ENUM.cCO_RIGHTS_UPDATE);

                #region Validate
                // Only the A/P and P/O modules are accepted. LoadVoucher trims Module; a value set
                // without trimming fails this exact comparison.
                if (Module != "A/P" && Module != "P/O")
                    throw new ApplicationException("The module was not set correctly for the APVoucher class");
                #endregion //Validate

                // Overwrites any BranchID set by the caller with the value derived from the
                // details before the header is written.
                SetVoucherHeaderBranch();

                Connection.BeginTrans("Save", ref bStartedTrans);

                #region Save

                //Figure out if this is an update or a new insert
                if (this.RecurringVoucherID != Basic.IDNull)
                {
                    NewVoucher = false;
                }
                else
                {
                    NewVoucher = true;
                }

				#region Delete all current recurring voucher details
                //Delete all the rows from the details table
				stVoucherRecurringDetails = new SQLStatement();

				//If this is an update delete any previous details
				if(NewVoucher == false)
				{
					stVoucherRecurringDetails.Reset("APVoucherRecurringDetails");
					stVoucherRecurringDetails.Where.Append("RecurringVoucherID = [@RecurringVoucherID]");
					stVoucherRecurringDetails.Where.addInt("@RecurringVoucherID", this.RecurringVoucherID);
					Connection.ExecuteStatement(stVoucherRecurringDetails, SQLStatement.StatementType.cDelete, false);
				}
				#endregion //Delete all current recurring voucher details

                #region Setup Values
                SQLStatement st = new SQLStatement();

                st.Reset("APVouchersRecurring");
                st.addString("RecurringVoucherNumber", this.RecurringVoucherNumber);
                st.addString("VoucherNumber", this.VoucherNumber);
                st.addString("Type", this.VoucherType);
                st.addString("SubType", this.SubType);
                st.addInt("VendorID", this.VendorID);
                st.addInt("TransactionTypeID", this.TransactionTypeID);
                st.addString("InvoiceNumber", this.InvoiceNumber);
                st.addString("Description", this.Description, 255);
                st.addString("PONumber", this.PONumber);
                st.addZNInt("TermID", this.TermID);
                st.addDouble("TermDiscountRate", this.TermDiscountRate);
                st.addZNInt("PurchaserID", this.PurchaserID);
                st.addString("Remarks", this.Remarks);
                st.addInt("GLID", this.GLID);
                st.addZNInt("BranchID", this.BranchID);
                st.addInt("APBranchID", this.APBranchID);
                st.addZNInt("JobID", this.JobID);
                st.addString("Module", this.Module);
                // Source is always written from VoucherType, so whatever is in the Source property
                // is not saved.
                st.addString("Source", this.VoucherType);
                // Reference is always saved as "(Next)", so whatever is in the Reference property
                // is not saved.
                st.addString("Reference", "(Next)");
                st.addCurrency("Total", this.Amount);
                st.addZNInt("TaxCodeID", this.TaxCodeID);
                st.addZNInt("TaxExemptCodeID", this.TaxExemptCodeID);
                st.addBool("Taxable", Taxable);
                st.addZNInt("PostingCycleID", this.PostingCycleID);
                st.addZNDate("NextDate", this.NextDate);
                st.addZNDate("EndDate", this.EndDate);
                st.addZNInt("TargetDay", this.TargetDay);
                st.addBool("Active", Active);
                st.addBool("AllowEAgentPosting", AllowEAgentPosting);
                st.addString("UpdatorID", AppUserName);
                st.addZNInt("TaxUtilityConsumptionTypeID", this.TaxUtilityTaxConsumptionTypeID);
                st.addPreparedString("LastUpdate", "GETDATE()");

                if (NewVoucher)
                {
                    st.addString("CreatorID", AppUserName);
                    st.addPreparedString("CreateDate", "GETDATE()");

                    lRecurringVoucherID = Connection.ExecuteStatement(st, SQLStatement.StatementType.cInsert, true);
                }
                else
                {
                    st.Where.Append("RecurringVoucherID = [@RecurringVoucherID]");
                    st.Where.addInt("@RecurringVoucherID", this.RecurringVoucherID);

                    Connection.ExecuteStatement(st, SQLStatement.StatementType.cUpdate, false);

                    lRecurringVoucherID = this.RecurringVoucherID;
                }
                #endregion //Setup Values

                #region Save Details
                //Insert all detail rows
                for (int iCounter = 0; iCounter < this.APDetails.Count; iCounter++)
                {
                    st.Reset("APVoucherRecurringDetails");

                    st.addInt("RecurringVoucherID", lRecurringVoucherID);
                    st.addInt("DetailID", iCounter + 1);
                    st.addString("Description", this.APDetails[iCounter].Description);
                    st.addInt("GLID", this.APDetails[iCounter].GLID);
                    st.addZNInt("DeptID", this.APDetails[iCounter].DeptID);
                    st.addZNInt("BranchID", this.APDetails[iCounter].BranchID);
                    st.addZNInt("DivisionID", this.APDetails[iCounter].DivisionID);
                    st.addCurrency("Amount", Numeric.RoundCurrency(this.APDetails[iCounter].Amount));
                    st.addZNInt("JobID", this.APDetails[iCounter].JobID);
                    st.addZNInt("TaxCodeID", this.APDetails[iCounter].TaxCodeID);
                    st.addZNInt("TaxExemptCodeID", this.APDetails[iCounter].TaxExemptCodeID);
                    st.addZNInt("TaxFlagID", this.APDetails[iCounter].TaxFlagID);
                    st.addInt("TaxFlag", this.APDetails[iCounter].TaxFlag);
                    st.addInt("TaxUtilityTaxAuthorityID", this.APDetails[iCounter].TaxUtilityTaxAuthorityID);
                    st.addBool("Taxable", this.APDetails[iCounter].Taxable);
                    st.addString("CreatorID", AppUserName);
                    st.addString("UpdatorID", AppUserName);
                    st.addBool("ExcludeFromTermsDisc", this.APDetails[iCounter].ExcludeFromTermsDisc);


                    Connection.ExecuteStatement(st, SQLStatement.StatementType.cInsert, false);
                }
                #endregion //Save Details

                // Committing clears bStartedTrans, so the rollback in the finally block runs only
                // when an exception occurs before the commit.
                Connection.CommitTrans("Save", ref bStartedTrans);

                // The ID is assigned only after a successful commit, so a failed insert leaves the
                // object marked as new.
                this.RecurringVoucherID = lRecurringVoucherID;
                iRetVal = lRecurringVoucherID;
                #endregion //Save

            }
            finally
            {
                if (bStartedTrans)
                    Connection.RollbackTrans("Save", bStartedTrans);
            }
            return iRetVal;
        } //[SaveVoucher]

        private void SetVoucherHeaderBranch()
        {
            // The header branch is taken from the details. It is 0 when there are no details, the
            // shared branch when all details use one branch, and the fixed value 2 when they use
            // more than one.
            int branchId = 0;
            bool multipleBranches = false;

            for (int i = 0; i < APDetails.Count; i++)
            {
                // The first detail's branch is the baseline that every later detail is compared
                // with.
                if (i == 0)
                {
                    branchId = APDetails[i].BranchID;
                }

                if (APDetails[i].BranchID != branchId)
                {
                    multipleBranches = true;
                    break;
                }
            }

            if (multipleBranches)
                BranchID = 2;
            else
                BranchID = branchId;
        }
        ///<summary>
        ///     Returns the ID for a specific record number
        ///</summary>
        ///<param name="sVoucherNumber">The voucher number to retrieve the ID for</param>
        ///<returns>The ID for the voucher number passed in, or Basic.IDNull if the voucher number is not found</returns>
        public static int GetIDForNumber(string sVoucherNumber)
        {

            #region Local Variables
            Results rs = null;
            SQLString sql = new SQLString();
            #endregion //Local Variables

            try
            {
                #region Retrieve Record
                sql.Append(@"
                    SELECT RecurringVoucherID
                    FROM APVouchersRecurring
                    WHERE RecurringVoucherNumber = [@VoucherNumber]");
                sql.addString("@VoucherNumber", sVoucherNumber);

                if (Connection.ExecuteSQLStringWithRs(sql, out rs))
                    return rs.FieldValueID("RecurringVoucherID");
                else
                    return Basic.IDNull;
                #endregion //Retrieve Record
            }
            finally
            {
                Connection.CloseResults(rs);
            }
        } //[GetIDForNumber]

        ///<summary>
        ///     Deletes a voucher record of the database
        ///</summary>
        ///<param name="lRecurringVoucherID">The voucher record ID</param>
        public static void Delete(int lRecurringVoucherID)
        {
            #region Local Variables
            bool bStartedTrans = false;
            #endregion //Local Variables

            try
            {
            CheckRights("APInvoices", CO_RIGHTS_ENUM.cCO_RIGHTS_DELETE);

            #region Delete the voucher, the applied voucher records are deleted by the deletion trigger.
            SQLStatement st = new SQLStatement();
            Connection.BeginTrans("AP_DeleteAPVouchersRecurring", ref bStartedTrans);
            //Delete the details
            st.Reset("APVoucherRecurringDetails");
            st.Where.Append("RecurringVoucherID = [@RecurringVoucherID]");
            st.Where.addInt("@RecurringVoucherID", lRecurringVoucherID);
            Connection.ExecuteStatement(st, SQLStatement.StatementType.cDelete, false);


            //Delete the voucher
            st.Reset("APVouchersRecurring");
            st.Where.Append("RecurringVoucherID = [@RecurringVoucherID]");
            st.Where.addInt("@RecurringVoucherID", lRecurringVoucherID);
            Connection.ExecuteStatement(st, SQLStatement.StatementType.cDelete, false);

                st = null;

            Connection.CommitTrans("AP_DeleteAPVouchersRecurring", ref bStartedTrans);
            #endregion //Delete the voucher, the applied voucher records are deleted by the deletion trigger.
            }
            finally
            {
                if (bStartedTrans)
                    Connection.RollbackTrans("AP_DeleteAPVouchersRecurring", bStartedTrans);
            }
        } //[Delete]

        ///<summary>
        ///     Posts recurring vouchers from the queue (QVoucher tables) to AP invoice (processed like a regular voucher in the AP system)
        ///     <para>The function posts the voucher for the target date with the specified period</para>
        ///</summary>
        ///<param name="dtTransdate">The transaction (post) date</param>
        ///<param name="lPeriod">The period to post the transactions to</param>
        public void PostEntries(DateTime dtTransdate, int lPeriod)
        {
            #region Local vars
            bool bStartedTrans = false;
            Results rs = null;
            Results rsInvoiceNumber = null;
            SQLString sql = new SQLString();

            #endregion //Local vars
            try
            {
                #region Create the SQLString

                sql.Append(@"SELECT v.QVoucherID, v.QVoucherNumber, v.Type, v.SubType, v.VendorID, v.ApplyToID, v.InvoiceNumber, v.Date,
                                   v.Description [VDescription], v.PONumber, v.TermID, v.TermDiscountRate, v.TermDiscountDate, v.DueDate,
                                   v.PurchaserID, v.Remarks, v.GLID, v.JobID, v.Total, v.Module, v.Source, v.Reference, v.TransactionTypeID,
                                   v.TaxConsumptionTypeID, vr.PostingCycleID,
                                   vd.DetailID, vd.Description [VDDescription], vd.GLID [VDGLID], vd.DeptID, vd.Amount, vd.BranchID, v.APBranchID, 
                                   vd.AssetID, vd.ContractID, vd.EquipmentID, vd.ApplyToInvoiceID, vd.CoverageFromDate, vd.CoverageToDate, 
                                   vd.ExcludeFromTermsDisc, vd.CustomerID, vd.DivisionID, 
                                   vd.TaxAuthorityID, tf.BitValue AS TaxFlag, v.TaxCodeID, v.TaxExemptCodeID, v.Tax, v.Taxable,
                                   DetailTaxFlagID = vd.TaxFlagID,
                                   DetailTaxCodeID = vd.TaxCodeID,
                                   DetailTaxExemptCodeID = vd.TaxExemptCodeID,
                                   DetailTaxable = vd.Taxable,
                                   DetailJobID = vd.JobID,
                                   v.RecurringVoucherID
                            FROM APQVouchers v
                            INNER JOIN APQVoucherDetails vd on v.QVoucherID = vd.QVoucherID AND v.Type = 'I'
                            LEFT JOIN APVouchersRecurring vr ON vr.RecurringVoucherID = v.RecurringVoucherID
                            LEFT JOIN SHTaxFlags tf ON vd.TaxFlagID = tf.TaxFlagID
                            WHERE AutoPost = [@AutoPost]
                            ORDER BY vd.QVoucherID, vd.DetailID");
                // Only entries queued in the same mode (auto-post or manual review) as this
                // instance are posted.
                sql.addBool("@AutoPost", this.AutoPostMode);

                int lMinPeriod = 0;
                CoGL PeriodHelper = null;
                CoAPVoucher oVoucher = null;

                int lLastQVoucherID = Basic.IDNull;
                int lPostingCycleID = Basic.IDNull;
                #endregion //Create the Query		

                #region Run the Query
                // If no queued rows exist, nothing is posted and no transaction is started.
                if (Connection.GetNestedResults(sql.getSQLString(), out rs))
                {
                    PeriodHelper = new CoGL();
                    //Build the minimum period from what was passed in -  Yes, it should really be the first one in the GetResults
                    lMinPeriod = PeriodHelper.MakeDatePeriod(CoDBUtilities.GL_GetPeriod(CoDBUtilities.GL_PERIOD_MODULE_ENUM.AP), dtTransdate);

                    // All vouchers in the run are posted in one transaction; any exception rolls
                    // back every voucher saved so far and every next date moved so far.
                    Connection.BeginTrans("PostRecurringVouchers", ref bStartedTrans);

                    #region Loop through results
                    while (rs.HasMoreRecords())
                    {
                        #region Get first record and post to voucher
                        // Rows arrive ordered by QVoucherID then DetailID, so a change of
                        // QVoucherID marks the start of a new queued voucher; the previous voucher
                        // is finished and saved before the next one is built.
                        if (lLastQVoucherID != rs.FieldValueID("QVoucherID"))
                        {
                            #region Post & Save the voucher
                            // Nothing is saved on the first row, because no voucher has been built
                            // yet when lLastQVoucherID is still IDNull.
                            if (lLastQVoucherID != Basic.IDNull)
                            {
                                CalculateTaxes(oVoucher);

                                InsertSchedule(oVoucher);

                                oVoucher.Save();

                                // The next date is moved forward only for queued entries that came
                                // from a recurring template with a posting cycle; entries with no
                                // template or no cycle keep their dates.
                                if (lPostingCycleID != Basic.IDNull && this.RecurringVoucherID != Basic.IDNull)
                                {
                                    UpdateNextDates(this.RecurringVoucherID);
                                }
                            }
                            #endregion //Post & Save the voucher

                            #region Build a voucher from the q voucher
                            lLastQVoucherID = rs.FieldValueID("QVoucherID");
                            // This instance's RecurringVoucherID is overwritten for every queued
                            // voucher, so after PostEntries it holds the ID of the last one
                            // posted, not the template that was loaded.
                            this.RecurringVoucherID = rs.NZFieldValueID("RecurringVoucherID");

                            //Create the new voucher object
                            oVoucher = new CoAPVoucher
                            {
                                TransDate = dtTransdate,
                                DatePeriod = lMinPeriod,
                                Period = lPeriod,
                                VoucherType = rs.FieldValueString("Type").Trim(),
                                SubType = rs.FieldValueString("SubType").Trim(),
                                VendorID = rs.FieldValueID("VendorID"),
                                VoucherNumber = rs.FieldValueString("QVoucherNumber"),
                                ApplyToID = rs.NZFieldValueID("ApplyToID"),
                                InvoiceNumber = rs.FieldValueString("InvoiceNumber"),
                                Description = rs.FieldValueString("VDescription"),
                                PONumber = rs.FieldValueString("PONumber"),
                                TermID = rs.NZFieldValueID("TermID"),
                                TermDiscountRate = rs.FieldValueDouble("TermDiscountRate"),
                                TermDiscountDate = rs.NZFieldValueDateTime("TermDiscountDate"),
                                PurchaserID = rs.NZFieldValueID("PurchaserID"),
                                Remarks = rs.FieldValueString("Remarks"),
                                GLID = rs.FieldValueID("GLID"),
                                BranchID = rs.NZFieldValueID("BranchID"),
                                APBranchID = rs.NZFieldValueID("APBranchID"),
                                JobID = rs.NZFieldValueID("JobID"),
                                Amount = rs.FieldValueCurrency("Total"),
                                Module = rs.FieldValueString("Module").Trim(),
                                Source = rs.FieldValueString("Source"),
                                Reference = rs.FieldValueString("Reference"),
                                TransactionTypeID = rs.FieldValueID("TransactionTypeID"),
                                TaxUtilityTaxConsumptionTypeID = rs.FieldValueID("TaxConsumptionTypeID"),
                                TaxCodeID = rs.NZFieldValueID("TaxCodeID"),
                                TaxExemptCodeID = rs.NZFieldValueID("TaxExemptCodeID"),
                                Tax = rs.FieldValueCurrency("Tax"),
                                Taxable = rs.FieldValueBool("Taxable")
                            };
                            #endregion //Build a voucher from the q voucher

                            #region Increment the invoice number so we don't get uniqueness error
                            // Looks up earlier vouchers for the same vendor whose invoice number
                            // starts with this one, so that the new voucher gets a suffix and does
                            // not collide with a posted invoice number.
                            sql.Reset();
                            sql.Append("SELECT InvoiceNumber FROM APVouchers WHERE vendorID = [@VendorID] AND InvoiceNumber like [@InvoiceBegin] ORDER BY VoucherNumber DESC");
                            sql.addInt("@VendorID", oVoucher.VendorID);
                            sql.addString("@InvoiceBegin", oVoucher.InvoiceNumber + "%");

                            if (Connection.GetResults(sql.getSQLString(), out rsInvoiceNumber))
                            {
                                string sInvoice = rsInvoiceNumber.FieldValueString("InvoiceNumber");
                                int pos = 0;

                                // With no dash in the latest match, "-1" is appended, e.g.
                                // "INV100" becomes "INV100-1"; with a dash, the number after the
                                // last dash is incremented, e.g. "INV100-3" becomes "INV100-4".
                                // int.Parse throws if the text after the last dash is not an
                                // integer, and the rollback in the finally block then undoes the
                                // whole posting run.
                                if ((pos = sInvoice.LastIndexOf('-')) == -1)
                                    oVoucher.InvoiceNumber += "-1";
                                else
                                    oVoucher.InvoiceNumber = sInvoice.Substring(0, pos) + "-" + ((int.Parse(sInvoice.Substring(pos + 1))) + 1).ToString();

                                Connection.CloseResults(rsInvoiceNumber);
                            }

                            #endregion //Increment the invoice number so we don't get uniqueness error

                            #region Set due date
                            // With a term, the due date comes from the term applied to the
                            // transaction date; without one, the voucher is due on the transaction
                            // date itself.
                            if (oVoucher.TermID != Basic.IDNull)
                            {
                                CoShTerm oTerm = new CoShTerm();
                                oTerm.Load(oVoucher.TermID);
                                oVoucher.DueDate = oTerm.GetDueDate(oVoucher.TransDate, Basic.DateNull);
                            }
                            else
                            {
                                oVoucher.DueDate = oVoucher.TransDate;
                            }
                            #endregion //Set due date

                            #region Get Billing Cycle ID
                            // The posting cycle is read from the template through a left join, so
                            // it is IDNull when the queued entry has no recurring template.
                            lPostingCycleID = rs.NZFieldValueID("PostingCycleID");
                            #endregion //Get Billing Cycle ID
                        }
                        #endregion //Get first record and post to voucher

                        oVoucher.APDetails.Add(new CoAPVoucherDetail
                        {
                            DetailID = rs.FieldValueID("DetailID"),
                            Description = rs.FieldValueString("VDDescription"),
                            GLID = rs.FieldValueID("VDGLID"),
                            DeptID = rs.NZFieldValueID("DeptID"),
                            Amount = rs.FieldValueCurrency("Amount"),
                            BranchID = rs.NZFieldValueID("BranchID"),
                            AssetID = rs.NZFieldValueID("AssetID"),
                            ContractID = rs.NZFieldValueID("ContractID"),
                            EquipmentID = rs.NZFieldValueID("EquipmentID"),
                            ApplyToInvoiceID = rs.NZFieldValueID("ApplyToInvoiceID"),
                            CoverageFromDate = rs.NZFieldValueDateTime("CoverageFromDate"),
                            CoverageToDate = rs.NZFieldValueDateTime("CoverageToDate"),
                            ExcludeFromTermsDisc = rs.FieldValueBool("ExcludeFromTermsDisc"),
                            CustomerID = rs.NZFieldValueID("CustomerID"),
                            DivisionID = rs.NZFieldValueID("DivisionID"),
                            TaxUtilityTaxAuthorityID = rs.NZFieldValueID("TaxAuthorityID"),
                            TaxFlagID = rs.NZFieldValueID("DetailTaxFlagID"),
                            TaxFlag = rs.NZFieldValueInt("TaxFlag"),
                            TaxCodeID = rs.NZFieldValueID("DetailTaxCodeID"),
                            TaxExemptCodeID = rs.NZFieldValueID("DetailTaxExemptCodeID"),
                            Taxable = rs.NZFieldValueBool("DetailTaxable"),
                            JobID = rs.NZFieldValueID("DetailJobID"),
                            BalanceSheetGroupID = CoConnection.Instance.GL.BalanceSheetGroups.GetBalanceSheetGroupIDOrThrow( rs.NZFieldValueID("BranchID"),rs.NZFieldValueID("DivisionID"),"APVoucherDetail")

                        });



                        //Move to the next record - this is the big master loop
                        rs.MoveNext();
                    }

                    #region Post & Save the voucher
                    // Runs after the loop for the last voucher, which the change-of-ID test never
                    // reaches. When the query returns no rows, oVoucher is still null at this
                    // point.
                    CalculateTaxes(oVoucher);

                    // The last voucher is saved only if at least one row was read.
                    if (lLastQVoucherID != Basic.IDNull)
                    {
                        InsertSchedule(oVoucher);

                        oVoucher.Save();

                        if (lPostingCycleID != Basic.IDNull && this.RecurringVoucherID != Basic.IDNull)
                        {
                            UpdateNextDates(this.RecurringVoucherID);
                        }
                    }
                    #endregion //Post & Save the voucher

                    // The queue for this AutoPost mode is emptied inside the same transaction, so
                    // the queue is cleared only if every voucher posts, and a failure leaves it
                    // intact.
                    ClearList();
                    Connection.CommitTrans("PostRecurringVouchers", ref bStartedTrans);

                    PeriodHelper = null;
                    oVoucher = null;
                    #endregion //Loop through results
                }
                #endregion //Run the Query
            }
            finally
            {
                if (bStartedTrans)
                    Connection.RollbackTrans("PostRecurringVouchers", bStartedTrans);

                Connection.CloseResults(rs);
                rs = null;
            }
        } //[PostEntries]

        private string GetUniqueTaxCodeIdsAsCommaSeparatedString(CoAPVoucher oVoucher)
        {
            // The list is made distinct only after the header code is added, so a header code that
            // repeats a detail code is passed once.
            var uniqueTaxCodeIds = oVoucher.Details.Select(x => x.TaxCodeID).ToList();

            uniqueTaxCodeIds.Add(oVoucher.TaxCodeID);

            return string.Join(",", uniqueTaxCodeIds.Distinct());
        }

        private void CalculateTaxes(CoAPVoucher oVoucher)
        {
            try
            {
                // The stored Tax is first taken out of Amount so the tax engine works on the
                // pre-tax total. The finally block adds the new Tax back, e.g. 110 with tax 10
                // becomes 100, and a recalculated tax of 12 gives 112.
                oVoucher.Amount -= oVoucher.Tax;

                string uniqueTaxCodeIds = GetUniqueTaxCodeIdsAsCommaSeparatedString(oVoucher);

                oVoucher.TaxDetails = CoConnection.Instance.SH.GetTaxDetailsForMultipleTaxCodes(uniqueTaxCodeIds);

                oVoucher.Tax = TaxEngine.CalcTax(oVoucher);
            }
            finally
            {
                // This runs even if the calculation throws; Tax is then still the old value, so
                // Amount returns to what it was.
                oVoucher.Amount += oVoucher.Tax;
            }
        }

        private void InsertSchedule(CoAPVoucher oVoucher)
        {
            // A single payment covers the whole amount on the due date. It must be added after
            // CalculateTaxes so the amount includes the recalculated tax.
            oVoucher.ReceivablePayable.Schedule.Payments.Add(new CoARAPSchedulePayment
            {
                Date = oVoucher.DueDate,
                Amount = oVoucher.Amount
            });
        }

        ///<summary>
        ///     Copies all the recurring vouchers that have the same recurrence period as the one specified by the user to the queue (QVoucher) tables
        ///     <para>User can decide on whether to post the recurring voucher in real time or post them to a queue to allow them to review the postings before they run the auto posting job.</para>
        ///</summary>
        ///<param name="dCutOffDate">The cutoff date</param>
        public void RetrieveList(DateTime dCutOffDate)
        {
            #region Clear out the list of pending recurring invoices in the queue (this function is called at the beginning of the posting process
            // Removes only the queue rows for the current AutoPost mode, so a manual review queue
            // and an auto-post queue do not disturb each other.
            ClearList();
            #endregion // Clear out the list of pending recurring invoices in the queue (this function is called at the beginning of the posting process

            #region Build the query
            SQLString sql = new SQLString();
            sql.Append(@"
                INSERT INTO APQVouchers (
                    RecurringVoucherID, RecurringVoucherNumber, 
                    QVoucherNumber, Type, SubType, VendorID, 
                    InvoiceNumber, Date, Description, PONumber, 
                    TermID, TermDiscountRate, TermDiscount, DueDate, 
                    PurchaserID, Remarks, GLID, JobID, 
                    Total, Module, Source, Reference,  TransactionTypeID, 
                    TaxConsumptionTypeID, TaxCodeID, TaxExemptCodeID, Tax, Taxable, 
                    BranchID, APBranchID, AutoPost, 
                    CreatorID, UpdatorID)
                SELECT RecurringVoucherID, RecurringVoucherNumber, 
                    VoucherNumber, Type, [@SubType], VendorID, 
                    InvoiceNumber, GETDATE(), vr.Description, PONumber, 
                    TermID, TermDiscountRate, TermDiscount, GETDATE(), 
                    PurchaserID, Remarks, GLID, JobID, 
                    Total, Module, Source, [@Reference], TransactionTypeID, 
                    COALESCE(TaxUtilityConsumptionTypeID,1), TaxCodeID, TaxExemptCodeID, Tax, Taxable, 
                    BranchID, APBranchID, [@AutoPost], 
                    [@UserID], [@UserID]
                FROM APVouchersRecurring vr 
                WHERE vr.Active = 1 AND NextDate <= [@CutOffDate] 
                    AND ISNULL(EndDate, DateAdd(dd, 1, [@CutOffDate])) >= [@CutOffDate]
                    AND RecurringVoucherID NOT IN (SELECT RecurringVoucherID FROM APQVouchers WHERE RecurringVoucherID IS NOT NULL)");

            //Handle AutoPostMode
            if (AutoPostMode)
                sql.Append(" AND AllowEAgentPosting = 1 ");
            sql.addString("@SubType", "PRV");
            sql.addBool("@AutoPost", AutoPostMode);
            sql.addString("@UserID", AppUserName);
            sql.addDate("@CutOffDate", dCutOffDate);
            sql.addString("@Reference", "(Next)");

            Connection.ExecuteSQLString(sql);

            sql.Reset();
            // Details are copied through the template ID of each queued header in this mode, so
            // the header insert above must run first. A null tax authority is stored as 1.
            sql.Append(@"
                INSERT INTO APQVoucherDetails(
                    QVoucherID, DetailID, Description, GLID, 
                    DeptID, Amount, BranchID, JobID, 
                    ExcludeFromTermsDisc, CustomerID, DivisionID, TaxAuthorityID, 
                    CreatorID, UpdatorID, TaxFlagID,
                    TaxCodeID, TaxExemptCodeID, Taxable)
                SELECT rv.QVoucherID, rvd.DetailID, rvd.Description, rvd.GLID, 
                    rvd.DeptID, rvd.Amount, rvd.BranchID, rvd.JobID, 
                    rvd.ExcludeFromTermsDisc, rvd.CustomerID, rvd.DivisionID, COALESCE(rvd.TaxUtilityTaxAuthorityID, 1),
                    [@UserID], [@UserID], rvd.TaxFlagID,
                    rvd.TaxCodeID, rvd.TaxExemptCodeID, rvd.Taxable
                FROM APQVouchers rv
                INNER JOIN APVoucherRecurringDetails rvd ON rv.RecurringVoucherID = rvd.RecurringVoucherID
                WHERE rv.AutoPost = [@AutoPost]");
            sql.addBool("@AutoPost", AutoPostMode);
            sql.addString("@UserID", AppUserName);

            Connection.ExecuteSQLString(sql);
            #endregion //Build the query
            sql = null;
        } //[RetrieveList]

        ///<summary>
        ///     Clears the pending recurring vouchers list out of the QVoucher tables
        ///</summary>
        public void ClearList()
        {
            SQLString sql = new SQLString();

            sql.Reset();
            sql.Append(@"
                DELETE FROM APQVoucherDetails 
                WHERE QVoucherID IN (SELECT QVoucherID 
                                        FROM APQVouchers 
                                        WHERE AutoPost = [@AutoPost]); 
                DELETE FROM APQVouchers 
                WHERE AutoPost = [@AutoPost] ");
            sql.addBool("@AutoPost", AutoPostMode);

            Connection.ExecuteSQLString(sql);
            sql = null;
        }//[ClearList]

        //Update Next Date


        ///<summary>
        ///     Updates next generation of recurring invoices dates for a valid target date otherwise the last day of the month is used.
        ///     <para>A recurring invoice can be configured to pick a specific day to be in invoices of specified period.  These dates need updating to reflect the date the invoice was generated.  This is done on next invoice generation request for the recurring invoice.</para>
        ///     <para>If user specifies a day that is higher than the maximum day number in the period for a target period, the last day of the month is used.</para>
        ///</summary>
        ///<param name="Voucher">The recurring invoice identifier for which the next invoice date is to be updated.</param>
        private void UpdateNextDates(int Voucher)
        {
            SQLString sql = new SQLString();
            sql.Reset();
            // Adds the cycle's months plus twelve times its years to the current NextDate, e.g. a
            // 1-month cycle moves the 15th of one month to the 15th of the next, and then fixes
            // the day with the target-day function.
            sql.Append(@"DECLARE @DateTargetBeg AS DATETIME,@DateTarget AS DATETIME,  @TargetDay INT

SELECT @DateTargetBeg = DateAdd(mm, bc.Months + (bc.Years * 12), vr.NextDate),
		@TargetDay = vr.TargetDay
FROM APVouchersRecurring vr
    INNER JOIN APQVouchers v ON vr.RecurringVoucherID = v.RecurringVoucherID AND v.AutoPost = [@AutoPost]
	INNER JOIN SCBillingCycles bc ON vr.PostingCycleID = bc.BillingCycleID
WHERE vr.RecurringVoucherID = [@VoucherID] AND vr.NextDate IS NOT NULL

IF @DateTargetBeg IS NOT NULL
BEGIN
	SELECT @DateTarget = [dbo].[f_EndOfMonthOrDayOfMonthDate] (@DateTargetBeg, @TargetDay)
END

UPDATE vr SET vr.NextDate = @DateTarget
FROM APVouchersRecurring vr 
    INNER JOIN APQVouchers v ON vr.RecurringVoucherID = v.RecurringVoucherID AND v.AutoPost = [@AutoPost]
WHERE vr.RecurringVoucherID = [@VoucherID]  AND vr.NextDate IS NOT NULL");
            sql.addBool("@AutoPost", AutoPostMode);
            sql.addID("@VoucherID", Voucher);
            Connection.ExecuteSQLString(sql);
            sql = null;
        } //[UpdateNextDates]

        ///<summary>
        ///     Removes a recurring vendor invoice from the pending list specified by QVoucherId
        ///</summary>
        ///<param name="lQVoucherID">The queued voucher ID to remove</param>
        public void RemoveItem(int lQVoucherID)
        {
            #region Local Variables
            bool bStartedTrans = false;
            #endregion //Local Variables

            try
            {
                Connection.BeginTrans("RecurringVoucherEntriesRemove", ref bStartedTrans);

                SQLStatement st = new SQLStatement();

                //Delete the Entry Details 
                st.Reset("APQVoucherDetails");
                st.Where.Append("QVoucherID = [@QVoucherID]");
                st.Where.addInt("@QVoucherID", lQVoucherID);
                Connection.ExecuteStatement(st, SQLStatement.StatementType.cDelete, false);

                //Delete Entry
                st.Reset("APQVouchers");
                st.Where.Append("QVoucherID = [@QVoucherID]");
                st.Where.addInt("@QVoucherID", lQVoucherID);
                Connection.ExecuteStatement(st, SQLStatement.StatementType.cDelete, false);
                st = null;

                Connection.CommitTrans("RecurringVoucherEntriesRemove", ref bStartedTrans);
            }
            finally
            {
                if (bStartedTrans)
                    Connection.RollbackTrans("RecurringVoucherEntriesRemove", bStartedTrans);
            }
        } //[RemoveItem]

        ///<summary>
        ///     Generates an HTML formatted string describing the auto posted recurring invoices
        ///</summary>
        public string ReportAutoPostedEntries()
        {
            //Create the string builder that will be returned
            System.Text.StringBuilder retHtml = new System.Text.StringBuilder();
            SQLString sql = new SQLString();

            //Build a report of the recurring vendor invoices that have just been processed
            if (Connection.GetSingleDBValueInt("SELECT COUNT(*) FROM APQVouchers WHERE AutoPost=1") <= 0)
            {
                retHtml.Append("<h2>No recurring vendor invoices were eligible for processing.</h2>\n");
            }
            else
            {
                retHtml.Append("<table border='1px'>\n");
                retHtml.Append("  <tr>\n");
                retHtml.Append("    <th>Recurring Number</th>\n");
                retHtml.Append("    <th>Invoice Number</th>\n");
                retHtml.Append("    <th>Type</th>\n");
                retHtml.Append("    <th>Subtype</th>\n");
                retHtml.Append("    <th>Description</th>\n");
                retHtml.Append("    <th>PO Number</th>\n");
                retHtml.Append("    <th>Total</th>\n");
                retHtml.Append("  </tr>\n");

                sql.Append("SELECT RecurringVoucherNumber, InvoiceNumber, Type, SubType, Description, PONumber, Total FROM APQVouchers WHERE AutoPost=1");

                Results rs;
                if (Connection.ExecuteSQLStringWithRs(sql, out rs))
                {
                    while (rs.HasMoreRecords())
                    {
                        retHtml.Append("  <tr>\n");
                        // Field values are added to the HTML without escaping, so markup
                        // characters stored in these fields pass into the output unchanged.
                        retHtml.Append("    <td>" + rs.NZFieldValueString("RecurringVoucherNumber") + "</td>\n");
                        retHtml.Append("    <td>" + rs.NZFieldValueString("InvoiceNumber") + "</td>\n");
                        retHtml.Append("    <td>" + rs.NZFieldValueString("Type") + "</td>\n");
                        retHtml.Append("    <td>" + rs.NZFieldValueString("SubType") + "</td>\n");
                        retHtml.Append("    <td>" + rs.NZFieldValueString("Description") + "</td>\n");
                        retHtml.Append("    <td>" + rs.NZFieldValueString("PONumber") + "</td>\n");
                        // Formatted with the current culture's currency format.
                        retHtml.Append("    <td>" + rs.NZFieldValueDouble("Total").ToString("C") + "</td>\n");
                        retHtml.Append("  </tr>\n");

                        rs.MoveNext();
                    }
                }

                retHtml.Append("</table>\n");
            }
            return retHtml.ToString();
        } //[ReportAutoPostedEntries]
    } //[CoAPVoucherRecurring]
} //[DG.EA.BL]
