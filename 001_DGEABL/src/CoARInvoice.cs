/*
 * Models one accounts-receivable invoice, debit memo or credit memo and moves it between objects
 * and the ARInvoices family of tables. Load reads the header, user fields, line details and
 * grouped tax details in one multi-result query, then rebuilds per-line freight from the header
 * freight. Save always inserts a new document under a fresh id inside one transaction, after
 * PopulateReceivablePayableDistributions has rolled line, discount, freight and tax amounts into
 * the linked receivable/payable record. Void depends on the state Load leaves: it turns the loaded
 * instance in place into the reversing document, saves it and links the two. Report definitions,
 * edits of remarks and description, void checks and number lookups each use separate database
 * round trips.
 */
using System;
using System.Collections.Generic;
using System.Data;

using Newtonsoft.Json;

using DG.DB;
using DG.DB.Utils;
using DG.Utils;
using Environment = DG.Environment;
using static DG.DB.Utils.Basic;
using static DG.DB.Utils.Core;
using static DG.Resources.Strings;
using static DG.Utils.Consts;
using DG.Common.Diagnostics;
using DG.Exceptions;

namespace DG.EA.BL
{
    /// <summary>
    /// Contains Invoice functionality.
    /// </summary>
    [System.Runtime.InteropServices.ProgId("CoARInvoice_NET.CoARInvoice")]
    public class CoARInvoice : CoARInvoiceBase, IChargeAccountContainer
    {
        /// <summary>
        /// Name passed to MessageStringGet in IsVoidable to pick this class's message strings.
        /// </summary>
        private const string ME_NAME = "CoARInvoice";

        /// <summary>
        /// Backing store for ChargeMethodID; 1 is the only value that Load, LoadChargeAccountInfo
        /// and Save act on for charge accounts.
        /// </summary>
        private int _lngChargeMethodID;

        /// <summary>
        /// Created by the ChargeAccount getter, its setter or LoadChargeAccountInfo; while it is
        /// null, ChargeAccountExists is false and Save skips the charge account step.
        /// </summary>
        private CoARChargeAccount _objChargeAccount;

        /// <summary>
        /// Receivable/payable record tied to this document. Load replaces it with one read from the
        /// stored ReceivablePayableID, Void reads its ID to find other applied receipts, and Save
        /// fills and saves it before inserting the invoice row.
        /// </summary>
        private CoARAPReceivablePayable _objReceivablePayable;

        /// <summary>
        /// Database id of the loaded document. Void sets it to IDNull before saving the reversal,
        /// and Save never writes the new id back here, so after Save the new id exists only in the
        /// return value.
        /// </summary>
        public int InvoiceID { get; set; }

        /// <summary>
        /// Id of the document this one applies to. When it is not IDNull, Save redistributes
        /// amounts against that document's receivable/payable and takes Due from the result; Void
        /// sets it to the original InvoiceID.
        /// </summary>
        public int ApplyToID { get; set; }

        public int DatePeriod { get; set; }

        /// <summary>
        /// Posting period written by Save; Void replaces it with the post period it is given or
        /// derives.
        /// </summary>
        public int Period { get; set; }

        public int TermID { get; set; }

        /// <summary>
        /// Save writes TermDiscountDate only when this rate is non-zero.
        /// </summary>
        public double TermDiscountRate { get; set; }

        public int SalesRepID { get; set; }

        /// <summary>
        /// Fraction applied to each line amount in PopulateReceivablePayableDistributions; for
        /// example 0.1 on a 50.00 line gives a 5.00 discount.
        /// </summary>
        public double DiscountRate { get; set; }

        public int DiscountGLID { get; set; }

        public int FreightGLID { get; set; }

        public int DiscountDeptID { get; set; }

        public int FreightDeptID { get; set; }

        /// <summary>
        /// Holds the bit value of FreightTaxFlagID from the tax flag cache as the constructor sets
        /// it; Load overwrites both from the stored row.
        /// </summary>
        public int FreightTaxFlag { get; set; }

        public int TaxCodeID { get; set; }

        /// <summary>
        /// Account given to every receivable/payable distribution that
        /// PopulateReceivablePayableDistributions creates, and written to the invoice row by Save.
        /// </summary>
        public int GLID { get; set; }

        public int ARBranchID { get; set; }

        public int VoidID { get; set; }

        //bill consolidation
        public bool ConsolidateBill { get; set; }

        public bool ConsolidateBillingDefault { get; set; }

        public object ConsolidatedBillingNextBillingDate { get; set; }

        public bool ConsolidatedBillingEnabled { get; set; }

        public bool PrimaryReportDefinitionIsSystem { get; set; }

        #region Properties and Constructors

        /// <summary>
        /// Void sets it to "(Next)" before saving; Save replaces it with a counter value whenever
        /// IsNextRegCounterKey returns true for it, and uses the final value as the
        /// receivable/payable reference.
        /// </summary>
        public string InvoiceNumber { get; set; } = String.Empty;

        /// <summary>
        /// Type code "I", "DM" or "CM". Void and SaveLimitedEdit reject any other code when
        /// checking rights, and TransactionTypeID combines it with Module and Source.
        /// </summary>
        public string InvoiceType { get; set; } = String.Empty;

        public string Description { get; set; } = String.Empty;

        public string PONumber { get; set; } = String.Empty;

        public DateTime TermDiscountDate { get; set; } = DateNull;

        public DateTime DueDate { get; set; } = DateNull;

        // mailto stuff
        public string MailToName { get; set; } = String.Empty;

        public string MailToAttn { get; set; } = String.Empty;

        public string MailToAddress { get; set; } = String.Empty;

        public string MailToCity { get; set; } = String.Empty;

        public string MailToState { get; set; } = String.Empty;

        public string MailToZip { get; set; } = String.Empty;

        public string MailToCountry { get; set; } = String.Empty;

        // shipto stuff
        public string ShipToName { get; set; } = String.Empty;

        public string ShipToAttn { get; set; } = String.Empty;

        public string ShipToAddress { get; set; } = String.Empty;

        public string ShipToCity { get; set; } = String.Empty;

        public string ShipToState { get; set; } = String.Empty;

        public string ShipToZip { get; set; } = String.Empty;

        public string ShipToCountry { get; set; } = String.Empty;

        public string Remarks { get; set; } = String.Empty;

        // financial
        public currency Freight { get; set; } = 0;

        /// <summary>
        /// Starts as IDNull here and is replaced by the registry default when the constructor body
        /// runs.
        /// </summary>
        public int FreightTaxFlagID { get; set; } = IDNull;

        /// <summary>
        /// Open balance. PopulateReceivablePayableDistributions sets it to Total, while Save
        /// overrides it with the receivable/payable open amount for a document that applies to
        /// another.
        /// </summary>
        public currency Due { get; set; } = 0;

        public currency Tax { get; set; } = 0;

        public currency Total { get; set; } = 0;

        public currency AdjTotal { get; set; } = 0;

        /// <summary>
        /// Save inserts an ARInvoiceUserFields row only when UserStr1 or UserStr2 is non-empty.
        /// </summary>
        public string UserStr1 { get; set; } = String.Empty;

        public string UserStr2 { get; set; } = String.Empty;

        public string Module { get; set; } = String.Empty;

        public string Source { get; set; } = String.Empty;

        public string Reference { get; set; } = String.Empty;

        public currency ConsolidatedBillingDefaultMin { get; set; } = 0;

        public currency Discount { get; set; } = 0;

        /// <summary>
        /// Set by Save from the id that ReceivablePayable.Save() returns and written into the
        /// invoice row.
        /// </summary>
        public int ReceivablePayableID { get; set; } = IDNull;

        /// <summary>
        /// Save stores 1 in place of 0.
        /// </summary>
        public int SendMethodID { get; set; } = IDNull;

        public int SendContactID { get; set; } = IDNull;

        public int NoteID { get; set; }

        public int NoteFlag { get; set; }

        public int OrderedByContactID { get; set; }

        /// <summary>
        /// Line items. Save numbers them from DetailID 1 in collection order, and Load rebuilds
        /// them in DetailID order, so order survives a round trip.
        /// </summary>
        public CoARInvoiceDetails Details
        {
            get
            {
                return this._Details;
            }
            set
            {
                this._Details = value;
            }
        }

        /// <summary>
        /// Exposes the same Details collection to base-class code and to the freight and
        /// distribution methods, which index lines through this property.
        /// </summary>
        public override IBaseDetails BaseDetails
        {
            get
            {
                return this.Details;
            }
        }

        /// <summary>
        /// Alias of InvoiceID exposed as the transaction id.
        /// </summary>
        public int TransactionID
        {
            get
            {
                return this.InvoiceID;
            }
        }

        public override string ReferenceNumber
        {
            get
            {
                return this.InvoiceNumber;
            }
        }

        /// <summary>
        /// Each entry becomes an ARInvoiceCategories row numbered from 1 in collection order on
        /// Save.
        /// </summary>
        public CoARInvoiceCategories Categories { get; set; } = new CoARInvoiceCategories();

        /// <summary>
        /// Extra sales reps saved after the primary SalesRepID; any entry whose SalesRepID equals
        /// the primary is skipped on Save.
        /// </summary>
        public CoARInvoiceSalesReps AltSalesReps { get; set; } = new CoARInvoiceSalesReps();

        /// <summary>
        /// Description and Remarks as Load read them; SaveLimitedEdit compares the current values
        /// with these to decide whether to update and which fields to list in the audit note.
        /// </summary>
        private string _sOrigDescription = string.Empty;

        private string _sOrigRemarks = string.Empty;

        /// <summary>
        /// Backing store for ChargeAccountInfo; a non-empty value is one of the conditions for
        /// loading the stored charge account.
        /// </summary>
        private string _strChargeAccountInfo = string.Empty;

        public int PrimaryReportDefinitionID { get; set; } = IDNull;

        /// <summary>
        /// Stays true until LoadReportDefinitions reads the primary definition's folder setting.
        /// </summary>
        public bool PrimaryReportDefinitionUseCustomReportFolder { get; set; } = true;

        public string PrimaryReportDefinition { get; set; } = String.Empty;

        public string PrimaryReportDefinitionDescription { get; set; } = String.Empty;


        /// <summary>
        /// Report definitions attached to the document; LoadReportDefinitions appends to it and
        /// SaveReportDefinitions rewrites the database rows from it.
        /// </summary>
        public CoCollection<CoARInvoiceReportDefinitionGroupDetails> ReportDefinitions =
                new CoCollection<CoARInvoiceReportDefinitionGroupDetails>();

        private CoARInvoiceDetails _Details = new CoARInvoiceDetails();

        #endregion Properties and Constructors

        /// <summary>
        /// Creates a new Invoice.
        /// </summary>
        public CoARInvoice()
        {
            // The default freight tax flag id comes from the invoice registry subkey at
            // construction, so every new instance, including the temporary one Load creates,
            // performs this registry read.
            FreightTaxFlagID = GetRegValueEZInt(REG_SUBKEY_ENUM.Invoice, "DefaultTaxFlagFreight");
            // Translates that id into the flag's bit value through the client tax flag cache.
            FreightTaxFlag = CoDBUtilities.ClientRegistry.TaxFlagsCache.GetBitValue(FreightTaxFlagID);
        }

        /// <summary>
        /// Returns the distinct tax code ids of the invoice and its details as a comma separated list.
        /// </summary>
        public string GetTaxCodeIDString()
        {
            // The header code goes first, then each detail's code in detail order; zero or
            // negative ids are dropped and duplicates kept once. Header 5 with details 5, 7, 0, 7
            // yields "5,7", and no positive codes yield an empty string.
            List<int> lstTaxCodeIDs = new List<int>();

            if (TaxCodeID > 0)
            {
                lstTaxCodeIDs.Add(TaxCodeID);
            }

            for (int i = 0; i < Details.Count; i++)
            {
                if (Details[i].TaxCodeID > 0 && !lstTaxCodeIDs.Contains(Details[i].TaxCodeID))
                {
                    lstTaxCodeIDs.Add(Details[i].TaxCodeID);
                }
            }

            return string.Join(",", lstTaxCodeIDs);
        }

        /// <summary>
        /// Returns the Invoice/CreditMemo information stored in the Invoice tables into the current instance of CoARInvoiceBase.
        /// </summary>
        public void Load(int lngInvoiceID)
        {
            // lngInvoiceID: The Invoice ID that will be loaded

            var SQLInvoiceTable = string.Empty;
            Results objResults = null;

            // Temporary instance used only as a factory for detail objects; constructing it runs
            // the constructor's registry and cache reads.
            CoARInvoice objInvoice = new CoARInvoice();
            CoARInvoiceDetail objARInvoiceDetail = null;
            // Holds the tax detail being assembled across consecutive rows of the fourth result
            // set.
            CoShTaxDetail objTaxDetail = null;

            // Four SELECTs are sent as one batch, each ending with a line break, so the result
            // arrives as four result sets read in order: header, user fields, details by DetailID,
            // and tax details sorted on their tax columns.
            SQLInvoiceTable = "SELECT * FROM ARInvoices WHERE InvoiceID = " + lngInvoiceID.ToString() + "\r\n";
            // User Fields.
            SQLInvoiceTable = SQLInvoiceTable + "SELECT * FROM ARInvoiceUserFields WHERE InvoiceID = " + lngInvoiceID.ToString() + "\r\n";
            // Details.
            SQLInvoiceTable = SQLInvoiceTable + "SELECT * FROM ARInvoiceDetails WHERE InvoiceID = " + lngInvoiceID.ToString() + " ORDER BY DetailID\r\n";
            // TaxDetails.
            SQLInvoiceTable = SQLInvoiceTable + "SELECT t.*, TaxAuthorityDescription = ta.Description, TaxFlagCode = tf.TaxFlag FROM ARInvoiceTaxDetails t " +
                                                " LEFT OUTER JOIN ShTaxAuthorities ta ON ta.TaxAuthorityID = t.TaxAuthorityID " +
                                                " LEFT OUTER JOIN ShTaxFlags tf ON tf.TaxFlagID = t.TaxFlagID " +
                                                "   WHERE t.InvoiceID = " + lngInvoiceID.ToString() + "ORDER BY t.TaxCodeID, t.TaxAuthorityID, t.TaxFlagID, t.TaxFlags, t.DetailType, t.Taxable, t.TaxExemptCodeID, t.BranchID, t.DetailID\r\n";
            // When GetResults returns false the method throws "Invoice does not exist."; every
            // field read in this block comes from the first result set's current row.
            if (Connection.GetResults(SQLInvoiceTable, out objResults))
            {
                // Fill Invoice Properties.
                this.InvoiceID = objResults.FieldValueInt("InvoiceID");
                this.ApplyToID = objResults.NZFieldValueInt("ApplyToID");
                this.BillToID = objResults.FieldValueInt("BillToID");
                this.CustomerID = objResults.FieldValueInt("CustomerID");
                this.LocationID = objResults.NZFieldValueInt("LocationID");
                this.DatePeriod = objResults.FieldValueInt("DatePeriod");
                this.Description = objResults.FieldValueString("Description");
                // The loaded Description and Remarks are kept as originals so SaveLimitedEdit can
                // tell whether either changed.
                this._sOrigDescription = this.Description;
                this.Discount = objResults.FieldValueCurrency("Discount");
                this.DiscountGLID = objResults.NZFieldValueInt("DiscountGLID");
                this.DiscountDeptID = objResults.NZFieldValueInt("DiscountDeptID");
                this.DiscountRate = objResults.FieldValueDouble("DiscountRate");
                this.DueDate = objResults.FieldValueDateTime("DueDate");
                this.Freight = objResults.FieldValueCurrency("Freight");
                this.FreightTaxFlag = objResults.NZFieldValueInt("FreightTaxFlag");
                this.FreightTaxFlagID = objResults.NZFieldValueInt("FreightTaxFlagID");

                this.FreightGLID = objResults.NZFieldValueInt("FreightGLID");
                this.FreightDeptID = objResults.NZFieldValueInt("FreightDeptID");
                this.GLID = objResults.FieldValueInt("GLID");
                this.InvoiceNumber = objResults.FieldValueString("InvoiceNumber");
                // Source, Type and Module are trimmed because TransactionTypeID and Void compare
                // them with exact codes such as "I", "SR" or "S/C".
                this.Source = objResults.NZFieldValueString("Source").Trim();
                this.InvoiceType = objResults.FieldValueString("Type").Trim();
                this.Module = objResults.FieldValueString("Module").Trim();
                this.MailToAttn = objResults.FieldValueString("MailToAttn");
                this.MailToAddress = objResults.FieldValueString("MailToAddress");
                this.MailToCity = objResults.FieldValueString("MailToCity");
                this.MailToCountry = objResults.FieldValueString("MailToCountry");
                this.MailToName = objResults.FieldValueString("MailToName");
                this.MailToState = objResults.FieldValueString("MailToState");
                this.MailToZip = objResults.FieldValueString("MailToZip");
                this.Period = objResults.FieldValueInt("Period");
                this.PONumber = objResults.FieldValueString("PONumber");
                this.Remarks = objResults.FieldValueString("Remarks");
                this._sOrigRemarks = this.Remarks;
                this.SalesRepID = objResults.NZFieldValueInt("SalesRepID");
                this.ShipToAttn = objResults.FieldValueString("ShipToAttn");
                this.ShipToAddress = objResults.FieldValueString("ShipToAddress");
                this.ShipToCity = objResults.FieldValueString("ShipToCity");
                this.ShipToCountry = objResults.FieldValueString("ShipToCountry");
                this.ShipToName = objResults.FieldValueString("ShipToName");
                this.ShipToState = objResults.FieldValueString("ShipToState");
                this.ShipToZip = objResults.FieldValueString("ShipToZip");
                this.TaxCodeID = objResults.NZFieldValueInt("TaxCodeID");
                this.TaxExemptCodeID = objResults.NZFieldValueInt("TaxExemptCodeID");
                this.Taxable = objResults.FieldValueBool("Taxable");
                this.TermDiscountDate = objResults.NZFieldValueDateTime("TermDiscountDate");
                this.TermDiscountRate = objResults.FieldValueDouble("TermDiscountRate");
                this.TermID = objResults.NZFieldValueInt("TermID");
                this.TransDate = objResults.FieldValueDateTime("Date");
                // The stored date is also kept in VoidTransDateOrig, since Void may later
                // overwrite TransDate with the void date.
                this.VoidTransDateOrig = objResults.FieldValueDateTime("Date");
                this.Tax = objResults.FieldValueCurrency("Tax");
                this.Total = objResults.FieldValueCurrency("Total");
                this.Due = objResults.FieldValueCurrency("Due");

                this.BranchID = objResults.FieldValueInt("BranchID");
                this.ARBranchID = objResults.FieldValueInt("ARBranchID");
                this.ChargeMethodID = objResults.NZFieldValueInt("ChargeMethodID");
                this.ChargeAccountInfo = objResults.FieldValueString("ChargeAccountInfo");

                this.IsVoid = objResults.FieldValueBool("Void");
                this.VoidID = objResults.NZFieldValueInt("VoidID");
                this.NoteID = objResults.NZFieldValueInt("NoteID");
                this.NoteFlag = objResults.FieldValueInt("NoteFlag");
                this.OrderedByContactID = objResults.NZFieldValueInt("OrderedByContactID");
                this.PrimaryReportDefinitionID = objResults.NZFieldValueInt("PrimaryReportDefinitionID");

                this.SendMethodID = objResults.FieldValueInt("SendMethodID");
                this.SendContactID = objResults.NZFieldValueInt("SendContactID");

                // A fresh receivable/payable object replaces any earlier one and is loaded from
                // the stored id as an AR invoice base type; Void later reads its ID to find
                // applied receipts.
                this._objReceivablePayable = new CoARAPReceivablePayable();
                this._objReceivablePayable.Load(objResults.FieldValueInt("ReceivablePayableID"), CoARAPReceivablePayable.enumBaseTypeID.btARInvoice);

                // Details are replaced, not merged, so loading into an instance that already has
                // lines drops them.
                this.Details = new CoARInvoiceDetails();

                // Read User Fields
                if (objResults.NextResults())
                {
                    // User field values come from the second result set; when it is absent both
                    // strings are set empty, which also keeps Save from writing a user field row.
                    UserStr1 = DG.Utils.Obsolete.Conversion.ConvertNull.Zns(objResults.FieldValueString("UserStr1"));
                    UserStr2 = DG.Utils.Obsolete.Conversion.ConvertNull.Zns(objResults.FieldValueString("UserStr2"));
                }
                else
                {
                    UserStr1 = "";
                    UserStr2 = "";
                }

                // Read Details.
                if (objResults.NextResults())
                {
                    // Each row of the third result set becomes one detail in DetailID order; line
                    // freight is not read here but rebuilt at the end of Load.
                    while (objResults.HasMoreRecords())
                    {
                        // The detail comes from the temporary instance's factory and is added to
                        // this instance's Details.
                        objARInvoiceDetail = objInvoice.CreateInvoiceDetail();

                        objARInvoiceDetail.Amount = objResults.FieldValueCurrency("Amount");
                        objARInvoiceDetail.Cost = objResults.FieldValueCurrency("Cost");
                        objARInvoiceDetail.CostAppliedDeptID = objResults.NZFieldValueInt("CostAppliedDeptID");
                        objARInvoiceDetail.CostAppliedGLID = objResults.NZFieldValueInt("CostAppliedGLID");
                        objARInvoiceDetail.CostDeptID = objResults.NZFieldValueInt("CostDeptID");
                        objARInvoiceDetail.CostGLID = objResults.NZFieldValueInt("CostGLID");
                        objARInvoiceDetail.DeptID = objResults.NZFieldValueInt("DeptID");
                        objARInvoiceDetail.BranchID = objResults.NZFieldValueInt("BranchID");
                        objARInvoiceDetail.DivisionID = objResults.NZFieldValueInt("DivisionID");
                        objARInvoiceDetail.BalanceSheetGroupID = objResults.NZFieldValueInt("BalanceSheetGroupID");
                        objARInvoiceDetail.Description = objResults.FieldValueString("Description");
                        objARInvoiceDetail.GLID = objResults.NZFieldValueInt("GLID");
                        objARInvoiceDetail.TaxFlagID = objResults.NZFieldValueInt("TaxFlagID");
                        objARInvoiceDetail.TaxFlag = objResults.FieldValueInt("TaxFlag");
                        objARInvoiceDetail.TaxCodeID = objResults.NZFieldValueInt("TaxCodeID");
                        objARInvoiceDetail.TaxExemptCodeID = objResults.NZFieldValueInt("TaxExemptCodeID");
                        objARInvoiceDetail.LineNumber = objResults.NZFieldValueString("LineNumber");

                        objARInvoiceDetail.Taxable = objResults.FieldValueBool("Taxable");

                        this.Details.Add(objARInvoiceDetail);

                        objARInvoiceDetail = null;

                        objResults.MoveNext();
                    }
                }

                // Read Tax Details.
                if (objResults.NextResults())
                {
                    // TaxDetails is rebuilt only when a fourth result set exists; otherwise the
                    // current tax details stay as they were.
                    this.TaxDetails = new CoShTaxDetails();

                    // Rows are grouped by comparing each row's key with the previous row's, so
                    // rows form one tax detail only when they arrive next to each other; the ORDER
                    // BY on the tax columns is what places them together.
                    string strCurrentKey = "";
                    string strLastKey = "";

                    while (objResults.HasMoreRecords())
                    {
                        // This scratch detail exists only to compute the row's key from its
                        // identifying columns and is dropped at once.
                        CoShTaxDetail objShTaxDetail = new CoShTaxDetail();
                        objShTaxDetail.TaxAuthorityID = objResults.FieldValueInt("TaxAuthorityID");
                        objShTaxDetail.TaxCodeID = objResults.FieldValueInt("TaxCodeID");
                        objShTaxDetail.TaxExemptCodeID = objResults.NZFieldValueInt("TaxExemptCodeID");
                        objShTaxDetail.TaxFlags = objResults.FieldValueInt("TaxFlags");
                        objShTaxDetail.TaxFlagID = objResults.NZFieldValueInt("TaxFlagID");
                        objShTaxDetail.DetailType = objResults.FieldValueInt("DetailType");
                        objShTaxDetail.Taxable = objResults.FieldValueBool("Taxable");
                        objShTaxDetail.TaxAuthorityDescription = objResults.FieldValueString("TaxAuthorityDescription");
                        objShTaxDetail.TaxFlagCode = objResults.NZFieldValueString("TaxFlagCode");
                        objShTaxDetail.BranchID = objResults.FieldValueInt("BranchID");

                        strCurrentKey = objShTaxDetail.GetKey;
                        objShTaxDetail = null;

                        // A new key closes the previous group: the finished detail is added under
                        // the previous key and a new one is started from this row. For rows with
                        // keys A, A, B, the A detail is added when the B row arrives and holds two
                        // distributions.
                        if (strCurrentKey != strLastKey)
                        {
                            if (objTaxDetail != null)
                            {
                                this.TaxDetails.Add(objTaxDetail, strLastKey);
                            }
                            strLastKey = "";

                            objTaxDetail = new CoShTaxDetail();

                            // Rate, liability GL, exception ids and totals come from the first row
                            // of the group only.
                            objTaxDetail.LiabilityGLID = objResults.FieldValueInt("GLID");
                            objTaxDetail.Rate = objResults.FieldValueDouble("Rate");
                            objTaxDetail.TaxAuthorityID = objResults.FieldValueInt("TaxAuthorityID");
                            objTaxDetail.TaxCodeID = objResults.FieldValueInt("TaxCodeID");
                            objTaxDetail.TaxExemptCodeID = objResults.NZFieldValueInt("TaxExemptCodeID");
                            objTaxDetail.TaxFlags = objResults.FieldValueInt("TaxFlags");
                            objTaxDetail.TaxFlagID = objResults.NZFieldValueInt("TaxFlagID");
                            objTaxDetail.InvoiceExceptionID = objResults.NZFieldValueInt("InvoiceExceptionID");
                            objTaxDetail.ItemUnitExceptionID = objResults.NZFieldValueInt("ItemUnitExceptionID");
                            objTaxDetail.TaxFlagExceptionID = objResults.NZFieldValueInt("TaxFlagExceptionID");
                            objTaxDetail.Amount = objResults.FieldValueCurrency("Amount");
                            objTaxDetail.Taxed = objResults.FieldValueCurrency("Taxed");
                            objTaxDetail.NonTaxed = objResults.FieldValueCurrency("NonTaxed");
                            objTaxDetail.DetailType = objResults.FieldValueInt("DetailType");
                            objTaxDetail.Taxable = objResults.FieldValueBool("Taxable");
                            objTaxDetail.TaxAuthorityDescription = objResults.FieldValueString("TaxAuthorityDescription");
                            objTaxDetail.TaxFlagCode = objResults.NZFieldValueString("TaxFlagCode");

                        }

                        // Every row, the first of a group included, also becomes a distribution
                        // carrying its branch, division, balance sheet group, amounts, detail type
                        // and taxable flag.
                        CoShTaxDetail objShTaxDetailDistribution = new CoShTaxDetail();
                        objShTaxDetailDistribution.BranchID = objResults.FieldValueInt("BranchID");
                        objShTaxDetailDistribution.DivisionID = objResults.FieldValueInt("DivisionID");
                        objShTaxDetailDistribution.BalanceSheetGroupID = objResults.FieldValueInt("BalanceSheetGroupID");
                        objShTaxDetailDistribution.Amount = objResults.FieldValueCurrency("Amount");
                        objShTaxDetailDistribution.Taxed = objResults.FieldValueCurrency("Taxed");
                        objShTaxDetailDistribution.NonTaxed = objResults.FieldValueCurrency("NonTaxed");
                        objShTaxDetailDistribution.DetailType = objResults.FieldValueInt("DetailType");
                        objShTaxDetailDistribution.Taxable = objResults.FieldValueBool("Taxable");

                        objTaxDetail.Distributions.Add(objShTaxDetailDistribution);
                        objShTaxDetailDistribution = null;

                        strLastKey = strCurrentKey;

                        objResults.MoveNext();
                    }

                    // The last group is added after the loop under strCurrentKey, which equals
                    // strLastKey at that point; with no tax rows both keys stay empty and nothing
                    // is added.
                    if (strLastKey != "" && strCurrentKey != "" && objTaxDetail != null)
                    {
                        this.TaxDetails.Add(objTaxDetail, strCurrentKey);
                    }
                    objTaxDetail = null;

                    // The charge account is loaded only inside this branch, so it needs the fourth
                    // result set to be present, charge method 1 and stored account info.
                    if (this.ChargeMethodID == 1 && this.ChargeAccountInfo.Length > 0)
                    {
                        this.LoadChargeAccountInfo();
                    }
                }

                // Line freight is neither read nor written by this class's queries, so it is
                // rebuilt here from the header Freight and the line amounts.
                this.DistributeFreightToLineItems(this);
            }
            else
            {
                throw new ApplicationException("Invoice does not exist.");
            }
            Connection.CloseResults(objResults);
        }

        /// <summary>
        /// Invoice or credit memo form of the overload below.
        /// </summary>
        public void LoadReportDefinitions(int invoiceID)
        {
            LoadReportDefinitions(invoiceID, false);
        }

        /// <summary>
        /// Returns all of the Report Definitions associated with the specified invoice/credit memo/proposal
        /// </summary>
        /// <param name="invoiceID">The invoice id</param>
        /// <param name="bProposal">Set to false (default) if this is an invoice/credit memo otherwise this is a proposal</param>
        public void LoadReportDefinitions(int invoiceID, bool bProposal)
        {
            // supports invoice/credit memo
            string strSQL = string.Empty;
            Results objResults = null;
            // Proposal mode reads SCProposals through its report definition group and aliases
            // proposal columns to invoice column names, so the same reader code below serves both
            // modes.
            if (bProposal)
            {
                //proposals
                strSQL = "SELECT prop.ProposalID InvoiceID, prop.ProposalNumber InvoiceNumber, prop.[Description], rg.PrimaryReportDefinitionID, def.ReportDefinition, def.[Description] ReportDefinitionDescription, def.ReportFileName, def.UseCustomReportFolder, def.IsSystem " +
                        "FROM SCProposals prop " +
                        "INNER JOIN RPReportDefinitionGroups rg ON rg.ReportDefinitionGroupID = prop.ReportDefinitionGroupID " +
                        "LEFT JOIN RPReportDefinitions def ON rg.PrimaryReportDefinitionID = def.ReportDefinitionID " +
                        "WHERE prop.ProposalID = " + invoiceID + "\r\n";
                strSQL += "SELECT gDetail.ReportDefinitionGroupDetailID InvoiceReportDefinitionGroupDetailID, prop.ProposalID InvoiceID, prop.ProposalNumber InvoiceNumber, prop.[Description], def.ReportDefinitionID, def.ReportDefinition, def.[Description] ReportDefinitionDescription, def.ReportFileName, def.UseCustomReportFolder, def.IsSystem, gDetail.CrystalExportFormatID, format.FormatName " +
                        "FROM SCProposals prop " +
                        "INNER JOIN RPReportDefinitionGroupDetails gDetail ON prop.ReportDefinitionGroupID = gDetail.ReportDefinitionGroupID " +
                        "LEFT JOIN RPReportDefinitions def ON gDetail.ReportDefinitionID = def.ReportDefinitionID " +
                        "LEFT JOIN SHCrystalExportFormats format ON gDetail.CrystalExportFormatID = format.CrystalExportFormatID " +
                        "WHERE prop.ProposalID = " + invoiceID + "\r\n";
            }
            else
            {
                // Invoice mode: the first set gives the primary definition referenced by the
                // ARInvoices row, the second lists the invoice's own group detail rows.
                strSQL = "SELECT a.PrimaryReportDefinitionID, def.ReportDefinition, def.[Description], def.ReportFileName, def.IsSystem, def.UseCustomReportFolder\r\n" +
                        "FROM ARInvoices a\r\n" +
                        "LEFT JOIN RPReportDefinitions def ON a.PrimaryReportDefinitionID = def.ReportDefinitionID\r\n" +
                        "WHERE a.InvoiceID = " + invoiceID + "\r\n";

                // These INNER JOINs drop detail rows whose definition or export format has no
                // match, while the proposal query keeps such rows through LEFT JOINs.
                strSQL += "SELECT detail.InvoiceReportDefinitionGroupDetailID, detail.InvoiceID, detail.ReportDefinitionID, def.ReportDefinition, def.[Description], detail.CrystalExportFormatID, format.FormatName, def.IsSystem, def.UseCustomReportFolder ";
                strSQL += "FROM ARInvoiceReportDefinitionGroupDetails detail ";
                strSQL += "INNER JOIN dbo.RPReportDefinitions def ON detail.ReportDefinitionID = def.ReportDefinitionID ";
                strSQL += "INNER JOIN dbo.SHCrystalExportFormats format ON detail.CrystalExportFormatID = format.CrystalExportFormatID ";
                strSQL += "WHERE detail.InvoiceID = " + invoiceID + "\r\n";
            }

            // The first result set fills the primary definition properties from its current row;
            // the second set is read row by row into ReportDefinitions.
            if (Connection.GetResults(strSQL, out objResults))
            {
                PrimaryReportDefinitionID = objResults.NZFieldValueInt("PrimaryReportDefinitionID");
                PrimaryReportDefinition = objResults.NZFieldValueString("ReportDefinition");
                PrimaryReportDefinitionDescription = objResults.NZFieldValueString("Description");
                PrimaryReportDefinitionIsSystem = objResults.NZFieldValueBool("IsSystem");
                PrimaryReportDefinitionUseCustomReportFolder = objResults.NZFieldValueBool("UseCustomReportFolder");

                if (objResults.NextResults())
                {
                    // Rows are appended without clearing ReportDefinitions, so calling this twice
                    // on one instance lists each definition twice.
                    while (objResults.HasMoreRecords())
                    {
                        CoARInvoiceReportDefinitionGroupDetails objInvoice = new CoARInvoiceReportDefinitionGroupDetails();

                        objInvoice.InvoiceReportDefinitionGroupDetailID = objResults.FieldValueInt("InvoiceReportDefinitionGroupDetailID");
                        objInvoice.InvoiceID = objResults.FieldValueInt("InvoiceID");
                        objInvoice.ReportDefinitionID = objResults.FieldValueInt("ReportDefinitionID");
                        objInvoice.ReportDefinition = objResults.FieldValueString("ReportDefinition");
                        objInvoice.Description = objResults.FieldValueString("Description");
                        objInvoice.CrystalExportFormatID = objResults.FieldValueInt("CrystalExportFormatID");
                        objInvoice.FormatName = objResults.FieldValueString("FormatName");
                        objInvoice.UseCustomReportFolder = objResults.FieldValueBool("UseCustomReportFolder");
                        objInvoice.IsSystem = objResults.FieldValueBool("IsSystem");
                        this.ReportDefinitions.Add(objInvoice);

                        objResults.MoveNext();
                    }
                }
            }
        }

        /// <summary>
        /// Save the report definitions into the database by removing any entries that are in the database, 
        /// updating the primary report, and adding all other report definitions to the table.
        /// </summary>
        /// <param name="invoiceID">The invoice id</param>
        public void SaveReportDefinitions(int invoiceID)
        {
            // The flag is passed by ref to BeginTrans and CommitTrans; the finally block rolls
            // back only when it is still set there, so an exception before the commit undoes the
            // update, delete and inserts together.
            bool bCommitFlag = false;
            try
            {
                SQLStatement objSQLStatement = new SQLStatement("ARInvoices");

                Connection.BeginTrans("ARInvoiceReport", ref bCommitFlag);

                // The primary definition id is written to the invoice row inside the same
                // transaction as the detail rewrite.
                objSQLStatement.addZNInt("PrimaryReportDefinitionID", PrimaryReportDefinitionID);
                objSQLStatement.addString("UpdatorID", Environment.Common.AppUserName);

                objSQLStatement.Where.Append("InvoiceID = [@InvoiceID]");
                objSQLStatement.Where.addInt("@InvoiceID", invoiceID);

                Connection.ExecuteStatement(objSQLStatement, SQLStatement.StatementType.Update);

                // All group detail rows of the invoice are deleted and the collection is inserted
                // again in its order, so an empty ReportDefinitions leaves the invoice with none.
                objSQLStatement.Reset("ARInvoiceReportDefinitionGroupDetails");
                objSQLStatement.Where.Append("InvoiceID = [@InvoiceID]");
                objSQLStatement.Where.addInt("@InvoiceID", invoiceID);

                Connection.ExecuteStatement(objSQLStatement, SQLStatement.StatementType.Delete);

                for (int i = 0; i < this.ReportDefinitions.Count; i++)
                {
                    objSQLStatement.Reset("ARInvoiceReportDefinitionGroupDetails");
                    objSQLStatement.addInt("InvoiceID", invoiceID);
                    objSQLStatement.addInt("ReportDefinitionID", this.ReportDefinitions[i].ReportDefinitionID);
                    objSQLStatement.addInt("CrystalExportFormatID", this.ReportDefinitions[i].CrystalExportFormatID);
                    objSQLStatement.addString("CreatorID", Environment.Common.AppUserName);
                    objSQLStatement.addString("UpdatorID", Environment.Common.AppUserName);
                    // CreateDate and LastUpdate are set with the SQL Server GETDATE() expression
                    // as prepared text rather than bound values.
                    objSQLStatement.addPreparedString("CreateDate", "GETDATE()");
                    objSQLStatement.addPreparedString("LastUpdate", "GETDATE()");

                    Connection.ExecuteStatement(objSQLStatement, SQLStatement.StatementType.Insert, false);

                }

                Connection.CommitTrans("ARInvoiceReport", ref bCommitFlag);
            }

            finally
            {
                if (bCommitFlag)
                {
                    Connection.RollbackTrans("ARInvoiceReport", bCommitFlag);
                }
            }
        }

        /// <summary>
        /// Void the Invoice or CreditMemo that has the InvoiceID stored into the current instance of CoARInvoiceBase.
        /// </summary>
        public int Void(int lngPeriod, DateTime dtVoidDate)
        {
            // Void mutates this loaded instance into the reversing document and saves it as new,
            // so after the call the object describes the reversal rather than the original. It
            // returns the new document's id. Order: checks, date and period, type swap and sign
            // reversal, optional tax recalculation, then one transaction that voids other applied
            // receipts, saves and links the original to the new id.
            var strReversingType = string.Empty;
            var blnCommitFlag = false;

            int lngInvoiceID = 0;
            int functionReturnValue = 0;
            bool blnTaxAdjNeeded = false;
            currency cTaxVariance = 0;

            CoGLPeriod objPeriod = null;

            try
            {
                // Make sure that this invoice is not already voided.
                if (IsVoid == true)
                {
                    // A document already flagged void is rejected before the instance is changed.
                    throw new DG.Exceptions.InformationalException("This invoice is voided.");
                }
                // Check Permissions
                switch (InvoiceType)
                {
                    // Voiding needs Delete rights on the list matching the type; any other code
                    // throws before anything is changed.
                    case "I":
                        // Invoices
                        DG.DB.Utils.Core.CheckRights("ARInvoices", CO_RIGHTS_ENUM.Delete);
                        break;
                    case "DM":
                        // Debit Memos
                        DG.DB.Utils.Core.CheckRights("ARDebitMemos", CO_RIGHTS_ENUM.Delete);
                        break;
                    case "CM":
                        // Credit Memos
                        DG.DB.Utils.Core.CheckRights("ARCreditMemos", CO_RIGHTS_ENUM.Delete);
                        break;
                    default:
                        throw new ApplicationException("'" + InvoiceType + "' is not a valid invoice type.");
                }
                // Set Date, Period.
                if (TransDate != dtVoidDate)
                {
                    // When the void date differs from the document date, the date and due date
                    // move to the void date, and Period is derived from the AR module period and
                    // that date.
                    TransDate = dtVoidDate;
                    DueDate = dtVoidDate;
                    Period = CoConnection.Instance.GL.MakeDatePeriod(CoDBUtilities.GL_GetPeriod(CoDBUtilities.GL_PERIOD_MODULE_ENUM.AR), dtVoidDate);
                }
                // A non-positive lngPeriod asks for the post period to be derived from the current
                // AR period and the Period just set; either way Period ends up holding lngPeriod
                // below.
                if (lngPeriod <= 0)
                {
                    objPeriod = CoDBUtilities.GL_GetPeriod(CoDBUtilities.GL_PERIOD_MODULE_ENUM.AR);
                    lngPeriod = GLLibrary.GL_MakePostPeriod(objPeriod, Period);
                }

                // Swap out Invoice Type for new document to be created by the system during save.
                switch (InvoiceType)
                {
                    case "I":
                    case "DM":
                        strReversingType = "CM";
                        break;
                    case "CM":
                        strReversingType = "DM";
                        break;
                }

                // Set Description to 'Void <invoicetype>'
                Description = "Void " + InvoiceType + " " + InvoiceNumber;

                // Change Invoice Type. A source that names the type (S/C "I") follows it, so
                // the reversal of a service contract invoice is a service contract credit memo.
                if (Source == InvoiceType)
                {
                    Source = strReversingType;
                }
                InvoiceType = strReversingType;

                // Reverse references.
                // ApplyToID is set to the InvoiceID since it is the original document.
                ApplyToID = InvoiceID;

                // Set InvoiceNumber to (Next).
                InvoiceNumber = "(Next)";
                // Because ApplyToID now points at the original, Save takes its apply-to branch and
                // derives Due from the receivable/payable after redistribution.
                Period = lngPeriod;

                // Delete Remarks (Becomes the responsibility of the Form upon creation of the Credit Memo side).
                Remarks = "";

                // Reverse the amounts of pretty much everything.
                Freight = -Freight;
                // Header amounts change sign, e.g. Total 108.00 becomes -108.00; AdjTotal and Due
                // are zeroed here, and Due is set again by Save from the receivable/payable.
                Discount = -Discount;
                Total = -Total;
                Tax = -Tax;
                AdjTotal = 0;
                Due = 0;

                // Set Void to TRUE.
                IsVoid = true;

                // With IsVoid set, Save skips loading Total into the receivable/payable and
                // PopulateReceivablePayableDistributions returns at once, so the saved reversal is
                // built from the negated details and the apply-to redistribution.
                for (int i = 0; i < Details.Count; i++)
                {
                    Details[i].Amount = -Details[i].Amount;
                    Details[i].Cost = -Details[i].Cost;
                }
                blnTaxAdjNeeded = false;
                cTaxVariance = 0;

                //Double check the re-calc changes and handle the accordingly
                if (TaxDetails != null)
                {
                    // Each tax detail and each of its distributions changes sign, so the saved tax
                    // rows mirror the original with opposite sign.
                    for (int i = 0; i < TaxDetails.Count; i++)
                    {
                        TaxDetails[i].Amount = -TaxDetails[i].Amount;
                        TaxDetails[i].Taxed = -TaxDetails[i].Taxed;
                        TaxDetails[i].NonTaxed = -TaxDetails[i].NonTaxed;
                        for (int j = 0; j < TaxDetails[i].Distributions.Count; j++)
                        {
                            TaxDetails[i].Distributions[j].Amount = -TaxDetails[i].Distributions[j].Amount;
                            TaxDetails[i].Distributions[j].Taxed = -TaxDetails[i].Distributions[j].Taxed;
                            TaxDetails[i].Distributions[j].NonTaxed = -TaxDetails[i].Distributions[j].NonTaxed;
                        }
                    }

                    // Tax is recalculated only when the tax engine reports a delayed calculation;
                    // the absolute difference between the negated total and the recalculated
                    // amount is kept. For example -10.00 against -10.01 gives 0.01, which exceeds
                    // 0.004 and leads to a warning after commit.
                    if (TaxEngine.EngineCalcDelayed(this))
                    {
                        //update the taxdetails with calced tax
                        currency cOriginalTax = TaxDetails.TotalTax;
                        currency cUpdatedTax = TaxEngine.CalcTax(this);
                        cTaxVariance = (currency)Math.Abs((double)(cOriginalTax - cUpdatedTax));
                        if ((double)cTaxVariance > 0.004)
                        {
                            blnTaxAdjNeeded = true;
                        }
                    }
                }

                // InvoiceID to 0 for new Record.
                lngInvoiceID = InvoiceID;
                // The original id is kept for AR_SetVoidID; clearing InvoiceID marks the instance
                // as a new record, and Save inserts under a fresh id.
                InvoiceID = IDNull;

                Results results = null;

                // The receipt voids, the save and the void link all run after this BeginTrans; if
                // any of them throws before CommitTrans, the finally block rolls back while the
                // flag is still set.
                Connection.BeginTrans("CoARInvoice.Void", ref blnCommitFlag);
                //If this invoice or credit memo has been involved in any receipt application at all
                //       other than this one application then the each of the receipts must be voided and applied
                if(Connection.GetResults($"SELECT DISTINCT ar.ReceiptID FROM ARAPReceivablePayableApplications a INNER JOIN ARReceipts ar ON ar.ReceivablePayableID = a.ReceivablePayableID WHERE (a.MasterReceivablePayableID = {_objReceivablePayable.ID.ToString()} AND a.ReceivablePayableID != {_objReceivablePayable.ID.ToString()}) ORDER BY ar.ReceiptID DESC", out results))
                {
                    // Each distinct receipt applied against this document's receivable/payable,
                    // other than the document's own application, is voided with the same post
                    // period and void date, highest ReceiptID first.
                    while (results.HasMoreRecords())
                    {
                        CoConnection.Instance.AR.VoidReceipt(results.FieldValueInt("ReceiptID"), lngPeriod, false, dtVoidDate);

                        results.MoveNext();
                    }
                }
                // SetForVoid prepares the receivable/payable for the reversing save, and
                // Save(true) both saves and posts the new document, returning its id.
                _objReceivablePayable.SetForVoid();
                functionReturnValue = Save(true);

                // Links the original document to the new one by id before the commit.
                ARLibrary.AR_SetVoidID(lngInvoiceID, functionReturnValue);

                Connection.CommitTrans("CoARInvoice.Void", ref blnCommitFlag);

                // The warning is logged only after the commit, naming the invoice number as Save
                // left it on this instance.
                if (blnTaxAdjNeeded)
                {
                    DG.Common.Diagnostics.EventLog.ActivityLogEntry(System.Diagnostics.EventLogEntryType.Warning,
                                                    string.Format("Voiding tax calculated did not match original tax calculated for 3rd party tax integration.  AR misc void {0}, difference: {1}",
                                                                    InvoiceNumber, cTaxVariance.ToString()), "");
                }
            }

            //Block : Error Handlers
            finally
            {
                if (blnCommitFlag)
                {
                    Connection.RollbackTrans("CoARInvoice.Void", blnCommitFlag);
                }
            }

            return functionReturnValue;
        }

        /// <summary>
        /// Derived on every read from Module, InvoiceType and, for "S/C", Source; for example "S/C"
        /// with "CM" and source "SR" gives ServiceContractRenewalCreditMemo. An unknown type or
        /// source inside a listed module throws, wrapped as ApplicationException "Transaction
        /// TypeID not found."; a module outside the four listed matches no case and yields 0.
        /// </summary>
        public override int TransactionTypeID
        {
            get
            {
                int functionReturnValue = 0;

                try
                {
                    switch (Module)
                    {
                        case "S/O":
                            switch (InvoiceType)
                            {
                                case "I":
                                    functionReturnValue = (int)CoTransactionTypes.SalesInvoice;
                                    break;
                                case "CM":
                                    functionReturnValue = (int)CoTransactionTypes.SalesCreditMemo;
                                    break;
                                case "DM":
                                    functionReturnValue = (int)CoTransactionTypes.SalesDebitMemo;
                                    break;
                                default:
                                    throw new Exception();
                            }
                            break;
                        case "A/R":
                            switch (InvoiceType)
                            {
                                case "I":
                                    functionReturnValue = (int)CoTransactionTypes.ARInvoice;
                                    break;
                                case "CM":
                                    functionReturnValue = (int)CoTransactionTypes.ARCreditMemo;
                                    break;
                                case "DM":
                                    functionReturnValue = (int)CoTransactionTypes.ARDebitMemo;
                                    break;
                                default:
                                    throw new Exception();
                            }
                            break;
                        case "S/C":
                            switch (InvoiceType)
                            {
                                case "I":
                                    switch (Source)
                                    {
                                        case "I":
                                            functionReturnValue = (int)CoTransactionTypes.ServiceContractInvoice;
                                            break;
                                        case "SR":
                                            functionReturnValue = (int)CoTransactionTypes.ServiceContractRenewalInvoice;
                                            break;
                                        default:
                                            throw new Exception();
                                    }
                                    break;
                                case "CM":
                                    switch (Source)
                                    {
                                        case "CM":
                                            functionReturnValue = (int)CoTransactionTypes.ServiceContractCreditMemo;
                                            break;
                                        case "SR":
                                            functionReturnValue = (int)CoTransactionTypes.ServiceContractRenewalCreditMemo;
                                            break;
                                        default:
                                            throw new Exception();
                                    }
                                    break;
                                default:
                                    throw new Exception();
                            }
                            break;
                        case "P/S":
                            switch (InvoiceType)
                            {
                                case "I":
                                    functionReturnValue = (int)CoTransactionTypes.ProjectSvcBillInvoice;
                                    break;
                                case "CM":
                                    functionReturnValue = (int)CoTransactionTypes.ProjectSvcBillCreditMemo;
                                    break;
                                default:
                                    throw new Exception();
                            }
                            break;
                    }
                }
                catch (Exception e)
                {
                    throw new ApplicationException("Transaction TypeID not found.", e);
                }
                return functionReturnValue;
            }
            set
            {
                // TransactionTypeID is generated at run time
                // and is based on the transaction that is being
                // performed.
                throw new NotImplementedException("TransactionTypeID Set is not implemented.");
            }
        }

        public int ChargeMethodID
        {
            get
            {
                return this._lngChargeMethodID;
            }
            set
            {
                this._lngChargeMethodID = value;
            }
        }

        public string ChargeAccountInfo
        {
            get
            {
                return this._strChargeAccountInfo;
            }
            set
            {
                this._strChargeAccountInfo = value;
            }
        }

        /// <summary>
        /// True once a charge account object exists, whether it came from Load, the setter or a
        /// plain read of ChargeAccount, because the getter creates one on first read.
        /// </summary>
        public bool ChargeAccountExists
        {
            get
            {
                return this._objChargeAccount != null;
            }
        }

        /// <summary>
        /// On first read an empty charge account is created and, for a saved invoice with stored
        /// account info, LoadChargeAccountInfo is called; the setter replaces the object directly.
        /// </summary>
        public CoARChargeAccount ChargeAccount
        {
            get
            {
                if (this._objChargeAccount == null)
                {
                    this._objChargeAccount = new CoARChargeAccount();

                    if (this.InvoiceID > 0 && this.ChargeAccountInfo.Length > 0)
                    {
                        this.LoadChargeAccountInfo();
                    }
                }

                return this._objChargeAccount;
            }
            set
            {
                this._objChargeAccount = value;
            }
        }
        /// <summary>
        /// Account protection settings for the ARInvoices GLID column, loaded on first read and
        /// cached for the life of the instance.
        /// </summary>
        private CoGLAcctProtection _objAcctProtection_GLID;

        public CoGLAcctProtection AcctProtection_GLID
        {
            get
            {
                if ((_objAcctProtection_GLID == null))
                {
                    // no need to do this every time it is referenced
                    this._objAcctProtection_GLID = new CoGLAcctProtection();
                    this._objAcctProtection_GLID.Load("ARInvoices", "GLID");
                }
                return _objAcctProtection_GLID;
            }
        }

        /// <summary>
        /// Same lazy, cached load as above for the FreightGLID column.
        /// </summary>
        private CoGLAcctProtection _objAcctProtection_FreightGLID;

        public CoGLAcctProtection AcctProtection_FreightGLID
        {
            get
            {
                if ((_objAcctProtection_FreightGLID == null))
                {
                    this._objAcctProtection_FreightGLID = new CoGLAcctProtection();
                    this._objAcctProtection_FreightGLID.Load("ARInvoices", "FreightGLID");
                }
                return _objAcctProtection_FreightGLID;
            }
        }

        /// <summary>
        /// Same lazy, cached load as above for the DiscountGLID column.
        /// </summary>
        private CoGLAcctProtection _objAcctProtection_DiscountGLID;

        public CoGLAcctProtection AcctProtection_DiscountGLID
        {
            get
            {
                if ((_objAcctProtection_DiscountGLID == null))
                {
                    this._objAcctProtection_DiscountGLID = new CoGLAcctProtection();
                    this._objAcctProtection_DiscountGLID.Load("ARInvoices", "DiscountGLID");
                }
                return _objAcctProtection_DiscountGLID;
            }
        }

        /// <summary>
        /// Factories returning new, unattached objects; callers add them to Details, Categories or
        /// AltSalesReps themselves.
        /// </summary>
        public CoARInvoiceDetail CreateInvoiceDetail()
        {
            CoARInvoiceDetail objarInvoiceDetail = new CoARInvoiceDetail();
            return objarInvoiceDetail;
        }

        public CoARInvoiceCategory CreateInvoiceCategory()
        {
            CoARInvoiceCategory objTemp = new CoARInvoiceCategory();
            return objTemp;
        }

        public CoARInvoiceSalesRep CreateInvoiceSalesRep()
        {
            CoARInvoiceSalesRep objTemp = new CoARInvoiceSalesRep();
            return objTemp;
        }

        /// <summary>
        /// Loads the charge account stored for this invoice transaction only when the invoice has
        /// an id, account info is present, the charge method is 1 and no charge account object
        /// exists yet; otherwise it does nothing, so repeated calls load at most once.
        /// </summary>
        public void LoadChargeAccountInfo()
        {
            if (this.InvoiceID != IDNull && this.ChargeAccountInfo.Length > 0 && this.ChargeMethodID == 1 && this._objChargeAccount == null)
            {
                this._objChargeAccount = new CoARChargeAccount();
                this._objChargeAccount.LoadByTransaction(this.InvoiceID, CoARChargeAccount.enumChargeAccountDestType.cadtARInvoiceTransaction);
            }
        }

        /// <summary>
        /// Created on first read when Load has not supplied one;
        /// PopulateReceivablePayableDistributions reads this property before it adds through the
        /// backing field.
        /// </summary>
        public CoARAPReceivablePayable ReceivablePayable
        {
            get
            {
                if (this._objReceivablePayable == null)
                {
                    this._objReceivablePayable = new CoARAPReceivablePayable();
                }
                return this._objReceivablePayable;
            }
            set
            {
                this._objReceivablePayable = value;
            }
        }

        /// <summary>
        /// Spreads a ship-to's Freight over its fulfilled details in proportion to BillAmount,
        /// rounding each share to cents and moving the rounding remainder onto the fulfilled detail
        /// with the largest absolute bill amount. Details not fulfilled now keep their freight
        /// untouched.
        /// </summary>
        private void DistributeFreightFromShipTo(CoSOFulfillShipTo ShipTo)
        {
            currency cSODetailSumAmountByFulFill = 0;
            currency cFreightDistSum = 0;
            currency cFreightVariance = 0;
            currency cFreightDist = 0;
            currency cFreightDetailAmount = 0;
            currency cHighestDetailFreightAmount = 0;
            int lHighestDetailFreight = INDEX_INVALID;
            int i = 0;
            int j = 0;
            bool blnFulFill = false;

            // First pass: zero the freight of each fulfilled detail, total their bill amounts,
            // count them in j and remember the largest absolute amount; because the test is >=, a
            // later detail wins a tie.
            for (i = 0; i < ShipTo.FulfillDetails.Count; i++)
            {
                cFreightDetailAmount = ShipTo.FulfillDetails[i].BillAmount;
                blnFulFill = ShipTo.FulfillDetails[i].FulfillNow;

                if (blnFulFill)
                {
                    if (Math.Abs((double)cFreightDetailAmount) >= Math.Abs((double)cHighestDetailFreightAmount))
                    {
                        lHighestDetailFreight = i;
                        cHighestDetailFreightAmount = cFreightDetailAmount;
                    }
                    cSODetailSumAmountByFulFill += cFreightDetailAmount;
                    ShipTo.FulfillDetails[i].Freight = 0;
                    j++;
                }
            }

            // Second pass: each share is round(Freight × amount / total, 2), e.g. 10.00 over
            // amounts 30.00 and 70.00 gives 3.00 and 7.00; when the total is zero each fulfilled
            // detail gets an equal share, Freight / j.
            for (i = 0; i < ShipTo.FulfillDetails.Count; i++)
            {
                cFreightDetailAmount = ShipTo.FulfillDetails[i].BillAmount;
                blnFulFill = ShipTo.FulfillDetails[i].FulfillNow;
                
                if (blnFulFill)
                {
                    if (cSODetailSumAmountByFulFill != 0)
                    {
                        cFreightDist = (currency)Math.Round((double)ShipTo.Freight * ((double)cFreightDetailAmount / (double)cSODetailSumAmountByFulFill), 2);
                    }
                    else
                    {
                        cFreightDist = (currency)Math.Round((double)ShipTo.Freight * (1.0 / j), 2);
                    }
                    cFreightDistSum += cFreightDist;
                    ShipTo.FulfillDetails[i].Freight += cFreightDist;
                }
            }
            // If the rounded shares do not add up to Freight, the difference is removed from the
            // largest detail: 10.00 over three equal lines gives 3.33 each, sum 9.99, so the last
            // of the three gets 3.33 + 0.01 = 3.34.
            if (cFreightDistSum != ShipTo.Freight && lHighestDetailFreight != INDEX_INVALID)
            {
                ShipTo.FulfillDetails[lHighestDetailFreight].Freight -= cFreightDistSum - ShipTo.Freight;
            }

        }

        /// <summary>
        /// Sets each line's Freight from a header freight. CoSOFulfill objects are handled ship-to
        /// by ship-to; any other object is cast to CoARInvoice with CoSalesItemDetail lines, and
        /// every line takes part. Line freight values are overwritten, since each is zeroed before
        /// its share is added.
        /// </summary>
        public void DistributeFreightToLineItems(CoARInvoiceBase oInvoiceBase)
        {
            int i_Renamed;
            if (oInvoiceBase is CoSOFulfill)
            {
                for (i_Renamed = 0; i_Renamed < ((CoSOFulfill)oInvoiceBase).ShipTos.Count; i_Renamed++)
                {
                    DistributeFreightFromShipTo(((CoSOFulfill)oInvoiceBase).ShipTos[i_Renamed]);
                }
            }
            else
            {
                int n_Renamed = 0;

                // Zero header freight clears every line's freight and skips the distribution.
                if (0.0 == ((CoARInvoice) oInvoiceBase).Freight)
                {
                    for (n_Renamed = 0; n_Renamed < oInvoiceBase.BaseDetails.Count; n_Renamed++)
                    {
                        oInvoiceBase.BaseDetails[n_Renamed].Freight = 0;
                    }
                    return;
                }
                currency cTotalDetailAmount = 0;
                currency cFreightDistSum = 0;
                currency cDetailAmount = 0;
                currency cFreight = 0;
                currency cFreightVariance = 0;
                currency cHighestDetailAmount = 0;
                int lHighestDetail_Renamed = INDEX_INVALID;
                int j_Renamed = 0;
                bool blnFulfill = false;
                // Same two-pass scheme as DistributeFreightFromShipTo, but over all lines by
                // Amount: zero each, sum the amounts, count them and remember the largest absolute
                // amount, a later line winning ties.
                for (i_Renamed = 0; i_Renamed < oInvoiceBase.BaseDetails.Count; i_Renamed++)
                {
                    cDetailAmount = ((CoSalesItemDetail)oInvoiceBase.BaseDetails[i_Renamed]).Amount;
                    blnFulfill = true;
                    if (blnFulfill)
                    {
                        if (Math.Abs((double)cDetailAmount) >= Math.Abs((double)cHighestDetailAmount))
                        {
                            lHighestDetail_Renamed = i_Renamed;
                            cHighestDetailAmount = cDetailAmount;
                        }
                        cTotalDetailAmount += cDetailAmount;
                        oInvoiceBase.BaseDetails[i_Renamed].Freight = 0;
                        j_Renamed++;
                    }
                }
                cFreightDistSum = 0;
                for (i_Renamed = 0; i_Renamed < oInvoiceBase.BaseDetails.Count; i_Renamed++)
                {
                    cDetailAmount = ((CoSalesItemDetail)oInvoiceBase.BaseDetails[i_Renamed]).Amount;
                    blnFulfill = true;
                    if (blnFulfill)
                    {
                        // Proportional share rounded to cents; when amounts cancel out, e.g.
                        // 100.00 and -100.00 with Freight 5.00, the total is zero and each line
                        // gets 5.00 / 2 = 2.50.
                        if (cTotalDetailAmount != (currency)0)
                        {
                            cFreight = (currency)Math.Round(((CoARInvoice)oInvoiceBase).Freight * (cDetailAmount / cTotalDetailAmount), 2);
                        }
                        else
                        {
                            cFreight = (currency)Math.Round((double)((CoARInvoice)oInvoiceBase).Freight * (1.0 / j_Renamed), 2);
                        }
                        cFreightDistSum += cFreight;
                        oInvoiceBase.BaseDetails[i_Renamed].Freight += cFreight;
                    }
                }
                // The rounding remainder goes to the line with the largest absolute amount, so
                // whenever there is at least one line the line freights add up exactly to the
                // header Freight.
                if (cFreightDistSum != ((CoARInvoice) oInvoiceBase).Freight && lHighestDetail_Renamed != INDEX_INVALID)
                {
                    oInvoiceBase.BaseDetails[lHighestDetail_Renamed].Freight -= cFreightDistSum - ((CoARInvoice) oInvoiceBase).Freight;
                }
            }
        }

        /// <summary>
        /// Builds receivable/payable distributions from the lines and tax details, then sets Tax,
        /// Freight, Discount, Total, Due and AdjTotal on this invoice; it does nothing when IsVoid
        /// is true. Distributions are keyed by balance sheet group, branch and division, and
        /// amounts are added to any that already exist, so running it twice on the same
        /// receivable/payable counts amounts twice.
        /// </summary>
        public void PopulateReceivablePayableDistributions(CoARInvoiceBase oInvoiceBase)
        {
            currency cSubTotal = 0;
            currency cAmount = 0;
            currency cDiscountTotal = 0;
            currency cTaxTotal = 0;
            currency cDiscount = 0;
            currency cTotalBeforeDiscount = 0;
            currency cFreight = 0;
            currency cFreightTotal = 0;
            bool blnTaxableSale = false;
            int j = INDEX_INVALID;

            if (!IsVoid)
            {
                for (int i = 0; i < oInvoiceBase.BaseDetails.Count; i++)
                {
                    //find existing AR GL Distribution, if not create a new one
                    j = INDEX_INVALID;
                    // Finds the distribution with the line's balance sheet group, branch and
                    // division; reading ReceivablePayable here also creates the object if needed,
                    // so the Add through the backing field below has an instance.
                    for (int inner = 0; inner < ReceivablePayable.Distributions.Count; inner++)
                    {
                        if (ReceivablePayable.Distributions[inner].BalanceSheetGroupID == oInvoiceBase.BaseDetails[i].BalanceSheetGroupID &&
                            ReceivablePayable.Distributions[inner].BranchID == oInvoiceBase.BaseDetails[i].BranchID &&
                            ReceivablePayable.Distributions[inner].DivisionID == oInvoiceBase.BaseDetails[i].DivisionID)
                        {
                            j = inner;
                            break;
                        }
                    }
                    // With no match, a new distribution with GL type 1 and the invoice GLID is
                    // appended and j points at it.
                    if (j == INDEX_INVALID)
                    {
                        CoARAPReceivablePayableDist objJrnlEntDist = new CoARAPReceivablePayableDist();
                        objJrnlEntDist.BalanceSheetGroupID = oInvoiceBase.BaseDetails[i].BalanceSheetGroupID;
                        objJrnlEntDist.DivisionID = oInvoiceBase.BaseDetails[i].DivisionID;
                        objJrnlEntDist.BranchID = oInvoiceBase.BaseDetails[i].BranchID;
                        objJrnlEntDist.GLTypeID = 1;
                        objJrnlEntDist.GLID = GLID;

                        j = ReceivablePayable.Distributions.Count;

                        _objReceivablePayable.Distributions.Add(objJrnlEntDist);
                    }
                    //account affects
                    if (oInvoiceBase is CoSOFulfill)
                    {
                        // Fulfillment lines contribute their bill amount; other lines their
                        // Amount.
                        cAmount = ((CoSOFulfillDetail)oInvoiceBase.BaseDetails[i]).BillAmount;
                    }
                    else
                    {
                        cAmount = ((CoSalesItemDetail)oInvoiceBase.BaseDetails[i]).Amount;
                    }
                    // Line discount is round(amount × DiscountRate, 2), e.g. 50.00 at 0.1 gives
                    // 5.00. DiscountRate belongs to this instance and does not change in the loop,
                    // so at rate zero cDiscount keeps its initial 0.
                    if (DiscountRate != 0)
                    {
                        cTotalBeforeDiscount = cAmount;
                        cDiscount = Math.Round((currency)(cAmount * DiscountRate), 2);
                    }
                    else
                    {
                        cTotalBeforeDiscount = cAmount;
                    }

                    // Only invoice and fulfillment objects carry line freight, set earlier by
                    // DistributeFreightToLineItems; other base types add none.
                    if (oInvoiceBase is CoARInvoice || oInvoiceBase is CoSOFulfill)
                    {
                        cFreight = ((CoSalesItemDetail)oInvoiceBase.BaseDetails[i]).Freight;
                    }
                    else
                    {
                        cFreight = 0;
                    }

                    // The line's net, amount − discount + freight, goes into the distribution's
                    // Amount, term discount base and open amount alike; e.g. 50.00 − 5.00 + 2.00
                    // adds 47.00 to each.
                    ReceivablePayable.Distributions[j].Amount += cTotalBeforeDiscount - cDiscount + cFreight;
                    ReceivablePayable.Distributions[j].TermDiscountBaseAmount += cTotalBeforeDiscount - cDiscount + cFreight;
                    ReceivablePayable.Distributions[j].OpenAmount += cTotalBeforeDiscount - cDiscount + cFreight;
                    ReceivablePayable.Distributions[j].Discount += cDiscount;
                    ReceivablePayable.Distributions[j].Freight += cFreight;
                    // Running totals feed the header figures set at the end of the method.
                    cSubTotal += cTotalBeforeDiscount;
                    cDiscountTotal += cDiscount;
                    cFreightTotal += cFreight;
                    //Last Block (Taxable info)
                    //accumulate taxable
                    if (((CoSalesItemDetail)oInvoiceBase.BaseDetails[i]).Taxable)
                    {
                        blnTaxableSale = true;
                    }
                }

                // Check for Round Off of the Discount.
                currency cCalcDiscount = (currency)Math.Round((Math.Abs(cSubTotal) - Math.Round((Math.Abs(cSubTotal) - (double)((currency)(cSubTotal * DiscountRate))), 2)), 2);
                //If the calculated discount does not match the sum of the discounts
                //  then fix the differnce will be on the account receivable account
                if (cCalcDiscount != cDiscountTotal)
                {
                    // The discount is recomputed on the subtotal as round(|sub| − round(|sub| −
                    // sub × rate, 2), 2). Three 1.00 lines at 0.333 give line discounts of 0.33
                    // each, 0.99 in total, but 3.00 − round(2.001, 2) = 1.00, so the first
                    // distribution takes the extra 0.01 as discount and loses it from Amount,
                    // OpenAmount and term discount base. With no lines both figures are 0 and
                    // Distributions[0] is not touched.
                    ReceivablePayable.Distributions[0].Discount += cCalcDiscount - cDiscountTotal;
                    ReceivablePayable.Distributions[0].Amount -= cCalcDiscount - cDiscountTotal;
                    ReceivablePayable.Distributions[0].OpenAmount -= cCalcDiscount - cDiscountTotal;
                    ReceivablePayable.Distributions[0].TermDiscountBaseAmount -= cCalcDiscount - cDiscountTotal;
                }

                //tax amount
                cAmount = 0;
                if (oInvoiceBase.TaxDetails != null)
                {
                    for (int i = 0; i < oInvoiceBase.TaxDetails.Count; i++)
                    {
                        // Tax details with distributions are spread per distribution: each
                        // non-zero one is added to the distribution with the same balance sheet
                        // group, branch and division, or to a new one whose GL type is 1 for a
                        // standalone document and 2 when ApplyToID is set.
                        if (oInvoiceBase.TaxDetails[i].Distributions.Count > 0)
                        {
                            for (int j1 = 0; j1 < oInvoiceBase.TaxDetails[i].Distributions.Count; j1++)
                            {
                                CoShTaxDetail objShTaxDetailDist = oInvoiceBase.TaxDetails[i].Distributions[j1];
                                if (objShTaxDetailDist.Amount != 0)
                                {
                                    //find existing SO, AR/AP GL Distribution
                                    cTaxTotal += objShTaxDetailDist.Amount;
                                    //find existing AR GL Distribution, if not create a new one

                                    j = INDEX_INVALID;
                                    for (int j2 = 0; j2 < ReceivablePayable.Distributions.Count; j2++)
                                    {
                                        if (ReceivablePayable.Distributions[j2].BalanceSheetGroupID == objShTaxDetailDist.BalanceSheetGroupID &&
                                            ReceivablePayable.Distributions[j2].BranchID == objShTaxDetailDist.BranchID &&
                                            ReceivablePayable.Distributions[j2].DivisionID == objShTaxDetailDist.DivisionID)
                                        {
                                            j = j2;
                                            break;
                                        }
                                    }

                                    if (j == INDEX_INVALID)
                                    {
                                        CoARAPReceivablePayableDist objJrnlEntDist = new CoARAPReceivablePayableDist();
                                        objJrnlEntDist.BalanceSheetGroupID = objShTaxDetailDist.BalanceSheetGroupID;
                                        objJrnlEntDist.DivisionID = objShTaxDetailDist.DivisionID;
                                        objJrnlEntDist.BranchID = objShTaxDetailDist.BranchID;
                                        objJrnlEntDist.GLTypeID = ApplyToID == IDNull ? 1 : 2;
                                        objJrnlEntDist.GLID = GLID;

                                        j = ReceivablePayable.Distributions.Count;


                                        _objReceivablePayable.Distributions.Add(objJrnlEntDist);
                                    }

                                    // Tax raises the matched distribution's Tax, Amount, term
                                    // discount base and open amount by the same figure.
                                    ReceivablePayable.Distributions[j].Tax += objShTaxDetailDist.Amount;
                                    ReceivablePayable.Distributions[j].Amount += objShTaxDetailDist.Amount;
                                    ReceivablePayable.Distributions[j].TermDiscountBaseAmount += objShTaxDetailDist.Amount;
                                    ReceivablePayable.Distributions[j].OpenAmount += objShTaxDetailDist.Amount;
                                }
                            }
                        }
                        else
                        {
                            // A tax detail without distributions is only added to an existing
                            // matching distribution: Tax and Amount rise, OpenAmount only when
                            // ApplyToID is IDNull, and the term discount base is left alone. No
                            // distribution is created for it, but its amount is still counted in
                            // cTaxTotal.
                            CoShTaxDetail objShTaxDetail = oInvoiceBase.TaxDetails[i];
                            if (objShTaxDetail.Amount != 0)
                            {
                                //find existing SO, AR/AP GL Distribution
                                cTaxTotal += objShTaxDetail.Amount;
                                for (int j3 = 0; j3 < ReceivablePayable.Distributions.Count; j3++)
                                {
                                    if (ReceivablePayable.Distributions[j3].BalanceSheetGroupID == objShTaxDetail.BalanceSheetGroupID &&
                                        ReceivablePayable.Distributions[j3].BranchID == objShTaxDetail.BranchID &&
                                        ReceivablePayable.Distributions[j3].DivisionID == objShTaxDetail.DivisionID)
                                    {
                                        ReceivablePayable.Distributions[j3].Tax += objShTaxDetail.Amount;
                                        ReceivablePayable.Distributions[j3].Amount += objShTaxDetail.Amount;
                                        ReceivablePayable.Distributions[j3].OpenAmount += ApplyToID == IDNull ? objShTaxDetail.Amount : 0;
                                        break;
                                    }
                                }
                            }
                        }

                        //Last Block (Taxable info)
                        //accumulate taxable
                        if (oInvoiceBase.TaxDetails[i].Taxable && oInvoiceBase.TaxDetails[i].SaveMe)
                        {
                            // A taxable tax detail that is flagged to be saved also marks the sale
                            // taxable.
                            blnTaxableSale = true;                   
                        }


                        //End Last Block (Taxable info)
                    }
                }

                // The taxable flag is written back only for fulfillment objects; for other types
                // Taxable keeps its value.
                if (oInvoiceBase is CoSOFulfill)
                {
                    Taxable = blnTaxableSale;
                }
                //update invoice amounts
                Tax = cTaxTotal;
                // Header totals: Total = subtotal − recomputed discount + freight + tax, e.g. 3.00
                // − 1.00 + 0.50 + 0.20 = 2.70; Due and AdjTotal equal Total, and the
                // receivable/payable amount and open amount follow it with no unapplied amount.
                Freight = cFreightTotal;
                Discount = cCalcDiscount;
                Total = cSubTotal - cCalcDiscount + cFreightTotal + cTaxTotal;
                ReceivablePayable.Amount = (double) Total;
                Due =  Total;
                AdjTotal = Due;
                ReceivablePayable.OpenAmount = (double) Due;
                ReceivablePayable.OrigUnappliedAmount = 0;
            }
        }

        //  handled tax detail commit under DG.DB.Connection.CommitTrans, using AfterCommit_HandlerAdd
        public int Save()
        {
            // Saves and posts, committing tax through the standard handlers.
            return this.Save(true);
        }

        public int Save(bool bPostInvoice)
        {
            return this.Save(bPostInvoice, true);
        }

        //  when bCommitTaxes is false this method will save tax details but will not commit the tax with any 3rd party tax provider
        public int Save(bool bPostInvoice, bool bCommitTaxes)
        {
            // An empty tax reference and zero totals route the private overload to the standard
            // third-party tax commit and rollback handlers.
            return this.Save(bPostInvoice, bCommitTaxes, "", "", 0, 0);
        }
        public int Save(string sTaxTempTransRefNumber, string sTaxCompanyCode, currency cTaxTotalAmount, currency cTaxTotalTax)
        {
            // Saves without posting and commits tax as a temporary third-party transaction
            // identified by the reference, company code and totals given.
            return this.Save(false, true, sTaxTempTransRefNumber, sTaxCompanyCode, cTaxTotalAmount, cTaxTotalTax);
        }

        /// <summary>
        /// Every call inserts a new document under a fresh InvoiceID from GetCounter; nothing here
        /// updates an existing ARInvoices row, and the new id is returned without being stored in
        /// InvoiceID. The receivable/payable header, distributions and apply-to amounts are
        /// prepared before the transaction starts; numbering, the receivable/payable save, all
        /// inserts, the charge account and posting run inside it.
        /// </summary>
        private int Save(bool bPostInvoice, bool bCommitTaxes, string sTaxTempTransRefNumber, string sTaxCompanyCode, currency cTaxTotalAmount, currency cTaxTotalTax)
        {
            int functionReturnValue = 0;

            int lngInvoiceID = 0;

            bool blnCommitFlag = false;

            int lngSequence = 0;

            SQLStatement objSQLStatement = null;

            SQLString objSQLString = null;

            int lngSalesRepSequence = 0;

            try
            {
                // check invoice rights
                DG.DB.Utils.Core.CheckRights("ARInvoices", CO_RIGHTS_ENUM.Add);

                // The receivable/payable is addressed to the bill-to customer and takes the
                // document's dates, periods and transaction type; reading TransactionTypeID here
                // throws for an unknown type code before any row is written.
                ReceivablePayable.CustomerID = BillToID;
                ReceivablePayable.Date = TransDate;
                ReceivablePayable.DatePeriod = DatePeriod;
                ReceivablePayable.DueDate = DueDate;
                ReceivablePayable.Period = Period;
                ReceivablePayable.TransactionTypeID = TransactionTypeID;

                // For a non-void document the receivable/payable amount and open amount start at
                // Total; a void keeps whatever amounts the receivable/payable already holds.
                if (!IsVoid)
                {
                    ReceivablePayable.Amount = (double) Total;
                    ReceivablePayable.OpenAmount = (double) Total;
                    ReceivablePayable.OrigUnappliedAmount = 0;
                }

                // the voids are taken care of in CoAR.VoidReceipt
                if (TransactionTypeID == 4 || TransactionTypeID == 6 || TransactionTypeID == 5) //varies based upon module
                {
                    // Distributions are built only for these three transaction type ids; for the
                    // rest the receivable/payable is saved with whatever distributions it already
                    // holds.
                    PopulateReceivablePayableDistributions(this);
                }

                // If this is an Credit Memo then
                if (ApplyToID != IDNull)
                {
                    // For a document applied to another, the target's receivable/payable id is
                    // looked up from its ARInvoices row, amounts are distributed against it as a
                    // void or an apply according to IsVoid, and Due becomes the resulting open
                    // amount, replacing the Total set earlier.
                    int lngReceivablePayableID = Connection.GetSingleDBValueInt("ReceivablePayableID", "ARInvoices", " InvoiceID = " + ApplyToID);

                    ReceivablePayable.DistributeAmountOnVoidOrApply(lngReceivablePayableID, CoARAPReceivablePayable.enumBaseTypeID.btARInvoice, false, IsVoid);
                    _objReceivablePayable.PrepareAppliedToSqlUpdateStatementForOpenAmounts();
                    Due = (currency)ReceivablePayable.OpenAmount;
                }

                // Same ref-flag pattern as the other methods: the finally block rolls back only if
                // the flag is still set after the try.
                Connection.BeginTrans("CoARInvoice.Save", ref blnCommitFlag);
                if (bCommitTaxes) //only commit tax if we need to
                {
                    // These handlers run only after the database transaction ends, so a tax
                    // provider failure cannot undo saved rows; the provider is called with false
                    // after a commit and with true after a rollback, and any exception is traced
                    // and written to the activity log instead of being rethrown.
                    if (string.IsNullOrEmpty(sTaxTempTransRefNumber))
                    {
                        Connection.AfterCommit_HandlerAdd((sender, args) =>
                        {
                            try { TaxEngine.CommitTax(this, false); }
                            catch (Exception ex) {
                                System.Diagnostics.Trace.WriteLine(ex.ToString());
                                EventLog.ActivityLogEntry(System.Diagnostics.EventLogEntryType.Error, "An error occurred while attempting to commit tax record with 3rd party.", ex.ToString());
                            }
                        });
                        Connection.AfterRollback_HandlerAdd((sender, args) =>
                        {
                            try { TaxEngine.CommitTax(this, true); }
                            catch (Exception ex) {
                                System.Diagnostics.Trace.WriteLine(ex.ToString());
                                EventLog.ActivityLogEntry(System.Diagnostics.EventLogEntryType.Error, "An error occurred while attempting to commit tax record with 3rd party.", ex.ToString());
                            }
                        });
                    }
                    else // temporary transaction of the 3rd party tax provider
                    {
                        // With a temporary reference only a commit handler is registered, passing
                        // the reference, company code and totals; nothing is registered for
                        // rollback.
                        Connection.AfterCommit_HandlerAdd((sender, args) =>
                        {
                            try { TaxEngine.CommitTax(this, sTaxTempTransRefNumber, sTaxCompanyCode, cTaxTotalAmount, cTaxTotalTax); }
                            catch (Exception ex) {
                                System.Diagnostics.Trace.WriteLine(ex.ToString());
                                EventLog.ActivityLogEntry(System.Diagnostics.EventLogEntryType.Error, "An error occurred while attempting to commit tax record with 3rd party.", ex.ToString());
                            }
                        });
                     }
                }

                bool bLoop = false;
                Results objResults = null;
                // When the number is a counter key, numbers are drawn from the AR counter for this
                // type until one has no ARInvoices row with the same type and number; numbers are
                // kept unique per type, not across types.
                if (IsNextRegCounterKey(this.InvoiceNumber))
                {
                    bLoop = true;
                    while (bLoop)
                    {
                        this.InvoiceNumber = GetRegCounterEZ(REG_SUBKEY_ENUM.AR, this.InvoiceType);

                        objSQLString = new SQLString();
                        objSQLString.Append("SELECT 1 FROM ARInvoices WHERE Type = [@Type] AND InvoiceNumber = [@InvoiceNumber]");
                        objSQLString.addString("@Type", this.InvoiceType);
                        objSQLString.addString("@InvoiceNumber", this.InvoiceNumber);

                        if (!Connection.ExecuteSQLStringWithRs(objSQLString, out objResults))
                        {
                            bLoop = false;
                        }
                        Connection.CloseResults(objResults);
                        objResults = null;
                        objSQLString = null;
                    }
                }

                objSQLStatement = new SQLStatement();

                // The receivable/payable is saved first, referencing the final invoice number, so
                // its id can be written into the invoice row.
                ReceivablePayable.Reference = this.InvoiceNumber;
                this.ReceivablePayableID = ReceivablePayable.Save();

                // The new InvoiceID comes from the counter, not from the instance, which is why a
                // loaded document saved again becomes a second row.
                lngInvoiceID = GetCounter("ARInvoices", "InvoiceID");
                objSQLStatement.Reset("ARInvoices");
                objSQLStatement.addInt("InvoiceID", lngInvoiceID);
                objSQLStatement.addString("InvoiceNumber", this.InvoiceNumber);
                objSQLStatement.addString("Type", this.InvoiceType);
                objSQLStatement.addInt("CustomerID", this.CustomerID);
                objSQLStatement.addInt("BillToID", this.BillToID);
                // A missing or zero location falls back to the customer id.
                objSQLStatement.addInt("LocationID", this.LocationID > 0 ? this.LocationID : this.CustomerID);
                objSQLStatement.addZNInt("ApplyToID", this.ApplyToID);
                objSQLStatement.addString("Description", this.Description);
                objSQLStatement.addDate("Date", this.TransDate);
                objSQLStatement.addInt("DatePeriod", this.DatePeriod);
                objSQLStatement.addInt("Period", this.Period);
                objSQLStatement.addString("PONumber", this.PONumber);
                objSQLStatement.addZNInt("TermID", this.TermID);
                objSQLStatement.addDouble("TermDiscountRate", this.TermDiscountRate);
                objSQLStatement.addCurrency("Total", this.Total);
                objSQLStatement.addCurrency("AdjTotal", this.AdjTotal);
                objSQLStatement.addCurrency("Discount", this.Discount);
                objSQLStatement.addCurrency("Tax", this.Tax);
                objSQLStatement.addCurrency("Due", this.Due);
                objSQLStatement.addInt("ReceivablePayableID", this.ReceivablePayableID);
                // A term discount date is written only with a non-zero term discount rate;
                // otherwise DateNull is passed.
                if (this.TermDiscountRate != 0)
                {
                    objSQLStatement.addZNDate("TermDiscountDate", this.TermDiscountDate);
                }
                else
                {
                    objSQLStatement.addZNDate("TermDiscountDate", DateNull);
                }
                objSQLStatement.addZNDate("DueDate", this.DueDate);
                objSQLStatement.addZNInt("SalesRepID", this.SalesRepID);
                objSQLStatement.addString("MailToName", this.MailToName);
                objSQLStatement.addString("MailToAttn", this.MailToAttn);
                objSQLStatement.addString("MailToAddress", this.MailToAddress);
                objSQLStatement.addString("MailToCity", this.MailToCity);
                objSQLStatement.addString("MailToState", this.MailToState);
                objSQLStatement.addString("MailToZip", this.MailToZip);
                objSQLStatement.addString("MailToCountry", this.MailToCountry);
                objSQLStatement.addString("ShipToName", this.ShipToName);
                objSQLStatement.addString("ShipToAttn", this.ShipToAttn);
                objSQLStatement.addString("ShipToAddress", this.ShipToAddress);
                objSQLStatement.addString("ShipToCity", this.ShipToCity);
                objSQLStatement.addString("ShipToState", this.ShipToState);
                objSQLStatement.addString("ShipToZip", this.ShipToZip);
                objSQLStatement.addString("ShipToCountry", this.ShipToCountry);
                objSQLStatement.addString("Remarks", this.Remarks);
                objSQLStatement.addDouble("DiscountRate", this.DiscountRate);
                objSQLStatement.addZNInt("DiscountGLID", this.DiscountGLID);
                objSQLStatement.addZNInt("DiscountDeptID", this.DiscountDeptID);
                objSQLStatement.addZNInt("FreightGLID", this.FreightGLID);
                objSQLStatement.addZNInt("FreightDeptID", this.FreightDeptID);
                objSQLStatement.addCurrency("Freight", this.Freight);
                objSQLStatement.addInt("FreightTaxFlag", this.FreightTaxFlag);
                objSQLStatement.addZNInt("FreightTaxFlagID", this.FreightTaxFlagID);
                objSQLStatement.addZNInt("TaxCodeID", this.TaxCodeID);
                objSQLStatement.addBool("Taxable", this.Taxable);
                objSQLStatement.addZNInt("TaxExemptCodeID", this.TaxExemptCodeID);
                objSQLStatement.addInt("GLID", this.GLID);
                objSQLStatement.addString("Module", this.Module);
                objSQLStatement.addString("Source", this.Source);
                objSQLStatement.addString("Reference", this.Reference);
                objSQLStatement.addZNInt("ChargeMethodID", this.ChargeMethodID);
                objSQLStatement.addString("ChargeAccountInfo", this.ChargeAccountInfo);
                objSQLStatement.addInt("BranchID", this.BranchID);
                objSQLStatement.addInt("ARBranchID", this.ARBranchID);
                objSQLStatement.addBool("Consolidate", this.ConsolidateBill);
                objSQLStatement.addInt("TransactionTypeID", TransactionTypeID);
                objSQLStatement.addZNInt("OrderedByContactID", this.OrderedByContactID);
                objSQLStatement.addZNInt("SendContactID", SendContactID);
                // A send method of 0 is stored as 1.
                objSQLStatement.addInt("SendMethodID", SendMethodID == 0 ? 1 : SendMethodID);
                objSQLStatement.addBool("Void", this.IsVoid);
                objSQLStatement.addZNInt("NoteID", this.NoteID);
                objSQLStatement.addInt("NoteFlag", this.NoteFlag);
                objSQLStatement.addString("CreatorID", Environment.Common.AppUserName);
                objSQLStatement.addString("UpdatorID", Environment.Common.AppUserName);
                Connection.ExecuteStatement(objSQLStatement, SQLStatement.StatementType.Insert, false);

                // User fields get a row only when at least one string is non-empty.
                if (UserStr1 != "" || UserStr2 != "")
                {
                    objSQLStatement.Reset("ARInvoiceUserFields");
                    objSQLStatement.addInt("InvoiceID", lngInvoiceID);
                    objSQLStatement.addString("UserStr1", UserStr1);
                    objSQLStatement.addString("UserStr2", UserStr2);

                    Connection.ExecuteStatement(objSQLStatement, SQLStatement.StatementType.Insert, false);
                }

                // Lines are inserted with DetailID 1, 2, 3 in collection order, the order Load
                // reads them back in.
                for (int i = 0; i < Details.Count; i++)
                {
                    objSQLStatement.Reset("ARInvoiceDetails");
                    objSQLStatement.addInt("InvoiceID", lngInvoiceID);
                    objSQLStatement.addInt("DetailID", i + 1); //1 based arrays in vb6 were 1 based for the invoice detail and the sql was setting the first record to zero
                    objSQLStatement.addString("Description", this.Details[i].Description);
                    objSQLStatement.addZNInt("GLID", this.Details[i].GLID);
                    objSQLStatement.addZNInt("DeptID", this.Details[i].DeptID);
                    objSQLStatement.addZNInt("BranchID", this.Details[i].BranchID);
                    objSQLStatement.addZNInt("DivisionID", this.Details[i].DivisionID);
                    objSQLStatement.addInt("BalanceSheetGroupID", this.Details[i].BalanceSheetGroupID);
                    objSQLStatement.addCurrency("Amount", this.Details[i].Amount);
                    objSQLStatement.addZNInt("TaxFlagID", this.Details[i].TaxFlagID);
                    objSQLStatement.addInt("TaxFlag", this.Details[i].TaxFlag);
                    objSQLStatement.addZNInt("TaxCodeID", this.Details[i].TaxCodeID);
                    objSQLStatement.addBool("Taxable", this.Details[i].Taxable);
                    objSQLStatement.addZNInt("TaxExemptCodeID", this.Details[i].TaxExemptCodeID);
                    // Cost accounts, plus the line's division and balance sheet group for the
                    // cost-applied side, are written only for lines with non-zero cost; Cost
                    // itself is written for every line.
                    if (this.Details[i].Cost != 0)
                    {
                        objSQLStatement.addZNInt("CostGLID", this.Details[i].CostGLID);
                        objSQLStatement.addZNInt("CostDeptID", this.Details[i].CostDeptID);
                        objSQLStatement.addZNInt("CostAppliedGLID", this.Details[i].CostAppliedGLID);
                        objSQLStatement.addZNInt("CostAppliedDeptID", this.Details[i].CostAppliedDeptID);
                        // Handle Balance Sheet distribution for COGS GLID
                        // added following the existing syntax for revenue
                        objSQLStatement.addZNInt("CostAppliedDivisionID", this.Details[i].DivisionID);
                        objSQLStatement.addZNInt("CostAppliedBalanceSheetGroupID", this.Details[i].BalanceSheetGroupID);
                    }
                    objSQLStatement.addCurrency("Cost", this.Details[i].Cost);
                    objSQLStatement.addZNString("LineNumber", this.Details[i].LineNumber);
                    objSQLStatement.addString("UpdatorID", Environment.Common.AppUserName);
                    objSQLStatement.addString("CreatorID", Environment.Common.AppUserName);
                    Connection.ExecuteStatement(objSQLStatement, SQLStatement.StatementType.Insert, false);
                }

                if(TaxDetails != null)
                {
                    for (int i = 0; i < TaxDetails.Count; i++)
                    {
                        //i.e. arinvoicetaxdetails will not have original tax info unless the tax detail is actually being saved
                        if (TaxDetails[i].SaveMe)
                        {
                            // Only tax details flagged SaveMe are written, one row per
                            // distribution, with a DetailID sequence running from 1 across all tax
                            // details; each row repeats the parent's authority, rate, flags,
                            // codes, exception ids and liability GL. A SaveMe detail with no
                            // distributions throws, rolling back the whole save.
                            if (TaxDetails[i].Distributions.Count > 0)
                            {
                                for (int j = 0; j < TaxDetails[i].Distributions.Count; j++)
                                {
                                    lngSequence = lngSequence + 1;
                                    objSQLStatement.Reset("ARInvoiceTaxDetails");
                                    objSQLStatement.addInt("InvoiceID", lngInvoiceID);
                                    objSQLStatement.addInt("DetailID", lngSequence);
                                    objSQLStatement.addInt("TaxAuthorityID", TaxDetails[i].TaxAuthorityID);
                                    objSQLStatement.addDouble("Rate", TaxDetails[i].Rate);
                                    objSQLStatement.addInt("TaxFlags", TaxDetails[i].TaxFlags);
                                    objSQLStatement.addZNInt("TaxFlagID", TaxDetails[i].TaxFlagID);
                                    objSQLStatement.addInt("TaxCodeID", TaxDetails[i].TaxCodeID);
                                    objSQLStatement.addZNInt("TaxExemptCodeID", TaxDetails[i].TaxExemptCodeID);
                                    objSQLStatement.addZNInt("InvoiceExceptionID",  TaxDetails[i].InvoiceExceptionID);
                                    objSQLStatement.addZNInt("ItemUnitExceptionID", TaxDetails[i].ItemUnitExceptionID);
                                    objSQLStatement.addZNInt("TaxFlagExceptionID", TaxDetails[i].TaxFlagExceptionID);
                                    objSQLStatement.addZNInt("BranchID", TaxDetails[i].Distributions[j].BranchID);
                                    objSQLStatement.addZNInt("DivisionID", TaxDetails[i].Distributions[j].DivisionID);
                                    objSQLStatement.addInt("BalanceSheetGroupID", TaxDetails[i].Distributions[j].BalanceSheetGroupID);
                                    objSQLStatement.addCurrency("Taxed", TaxDetails[i].Distributions[j].Taxed);
                                    objSQLStatement.addCurrency("NonTaxed", TaxDetails[i].Distributions[j].NonTaxed);
                                    objSQLStatement.addInt("DetailType", TaxDetails[i].Distributions[j].DetailType);
                                    objSQLStatement.addCurrency("Amount", TaxDetails[i].Distributions[j].Amount);
                                    objSQLStatement.addInt("GLID", TaxDetails[i].LiabilityGLID);
                                    objSQLStatement.addBool("Taxable", TaxDetails[i].Taxable);
                                    objSQLStatement.addString("UpdatorID", Environment.Common.AppUserName);
                                    objSQLStatement.addString("CreatorID", Environment.Common.AppUserName);
                                    Connection.ExecuteStatement(objSQLStatement, SQLStatement.StatementType.Insert, false);
                                }
                            }
                            else
                            {
                                throw new ApplicationException("Tax detail distributions are not present");
                            }
                        }
                    }
                }

                // Categories are numbered from 1 in collection order.
                if (Categories != null)
                {
                    for (int i = 0; i < Categories.Count; i++)
                    {
                        objSQLStatement.Reset("ARInvoiceCategories");
                        objSQLStatement.addInt("InvoiceID", lngInvoiceID);
                        objSQLStatement.addInt("DetailID", i + 1);
                        objSQLStatement.addInt("CategoryID", Categories[i].CategoryID);
                        objSQLStatement.addString("UpdatorID", Environment.Common.AppUserName);
                        objSQLStatement.addString("CreatorID", Environment.Common.AppUserName);
                        Connection.ExecuteStatement(objSQLStatement, SQLStatement.StatementType.Insert, false);
                    }
                }

                // The primary sales rep, when set, is stored as DetailID 0.
                if (SalesRepID != 0)
                {
                    objSQLStatement.Reset("ARInvoiceSalesReps");
                    objSQLStatement.addInt("InvoiceID", lngInvoiceID);
                    objSQLStatement.addInt("DetailID", 0);
                    objSQLStatement.addInt("SalesRepID", SalesRepID);
                    objSQLStatement.addString("UpdatorID", Environment.Common.AppUserName);
                    objSQLStatement.addString("CreatorID", Environment.Common.AppUserName);
                    Connection.ExecuteStatement(objSQLStatement, SQLStatement.StatementType.Insert, false);
                }

                // Alternate reps equal to the primary are skipped; the rest take DetailID 1, 2 and
                // so on, so the primary's 0 is never reused.
                if (AltSalesReps != null)
                {
                    for (int i = 0; i < AltSalesReps.Count; i++)
                    {
                        if (AltSalesReps[i].SalesRepID != SalesRepID)
                        {
                            lngSalesRepSequence = lngSalesRepSequence + 1;
                            objSQLStatement.Reset("ARInvoiceSalesReps");
                            objSQLStatement.addInt("InvoiceID", lngInvoiceID);
                            objSQLStatement.addInt("DetailID", lngSalesRepSequence);
                            objSQLStatement.addInt("SalesRepID", AltSalesReps[i].SalesRepID);
                            objSQLStatement.addString("UpdatorID", Environment.Common.AppUserName);
                            objSQLStatement.addString("CreatorID", Environment.Common.AppUserName);
                            Connection.ExecuteStatement(objSQLStatement, SQLStatement.StatementType.Insert, false);
                        }
                    }
                }

                // Charge account handling runs only when an object exists; it is pointed at the
                // new invoice id, and a transaction is saved on the document date only for charge
                // method 1 with an account id or delayed authorization.
                if (ChargeAccountExists)
                {
                    this.ChargeAccount.SetNewChargeAccountDest(4, true);

                    this.ChargeAccount.InvoiceID = lngInvoiceID;

                    if (ChargeMethodID == 1)
                    {
                        if (this.ChargeAccount.ChargeAccountID > 0 || this.ChargeAccount.DelayedAuthorization)
                        {
                            this.ChargeAccount.SaveTransaction(TransDate);
                        }
                    }
                }

                Command objCommand = null;
                // Posting runs the AR_PostInvoice procedure for the new id inside the same
                // transaction, so an exception from posting leads to the rollback of the inserts
                // as well.
                if (bPostInvoice)
                {
                    objCommand = new Command();
                    objCommand.SetProcedure("AR_PostInvoice", 1);
                    objCommand.AddID("@vi_InvoiceID", (int) lngInvoiceID);
                    Connection.ExecuteCommand(objCommand);
                    objCommand = null;
                }

                Connection.CommitTrans("CoARInvoice.Save", ref blnCommitFlag);

                // The return value is set only after the commit; if anything throws, the exception
                // propagates after the rollback.
                functionReturnValue = lngInvoiceID;
            }
            finally
            {
                if (blnCommitFlag) Connection.RollbackTrans("CoARInvoice.Save", blnCommitFlag);

            }
            return functionReturnValue;
        }

        /// <summary>
        /// Updates only Description and Remarks of the existing row and writes an event note naming
        /// which of the two changed; the return value stays 0. Changes are measured against the
        /// values Load read, and those originals are not refreshed afterwards, so a second call
        /// compares against the load-time text.
        /// </summary>
        public int SaveLimitedEdit()
        {
            bool bCommitFlag = false;
            string AuditTrailString = "";
            int functionReturnValue = 0;
            SQLStatement objSQLStatement = null;
            try
            {
                // Check save rights
                switch (InvoiceType)
                {
                    // Edit rights by document type; an unknown type throws before the transaction
                    // begins.
                    case "I":
                        // Invoices
                        DG.DB.Utils.Core.CheckRights("ARInvoices", CO_RIGHTS_ENUM.Edit);
                        break;
                    case "DM":
                        // Debit Memos
                        DG.DB.Utils.Core.CheckRights("ARDebitMemos", CO_RIGHTS_ENUM.Edit);
                        break;
                    case "CM":
                        // Credit Memos
                        DG.DB.Utils.Core.CheckRights("ARCreditMemos", CO_RIGHTS_ENUM.Edit);
                        break;
                    default:
                        throw new ApplicationException("'" + InvoiceType + "' is not a valid invoice type.");
                }

                AuditTrailString = "";

                // Save remarks
                Connection.BeginTrans("CoARInvoice.SaveLimitedEdit", ref bCommitFlag);

                objSQLStatement = new SQLStatement();
                // check both remarks and description.
                if (Remarks != _sOrigRemarks || Description != _sOrigDescription)
                {
                    // Both fields are written whenever either differs, with LastUpdate from the
                    // server clock.
                    objSQLStatement.Reset("ARInvoices");
                    objSQLStatement.addString("Description", Description);
                    objSQLStatement.addString("Remarks", Remarks);
                    objSQLStatement.addString("UpdatorID", Environment.Common.AppUserName);
                    objSQLStatement.addPreparedString("LastUpdate", "GETDATE()");
                    objSQLStatement.Where.Append("InvoiceID = [@InvoiceID]");
                    objSQLStatement.Where.addInt("@InvoiceID", this.InvoiceID);
                    Connection.ExecuteStatement(objSQLStatement, SQLStatement.StatementType.Update, false);
                }

                // The audit text lists each changed field on its own tab-indented line, e.g.
                // "\tRemarks\r\n\tDescription\r\n" when both changed; the note is created inside
                // the same transaction as the update.
                if(Remarks != _sOrigRemarks)
                    AuditTrailString = "\tRemarks\r\n";

                if(Description != _sOrigDescription)
                    AuditTrailString = AuditTrailString + "\tDescription\r\n";

                objSQLStatement = null;


                if (AuditTrailString != "")
                {
                    CoDBUtilities.CreateEventNote("ARInvoice", "InvoiceID", (int) InvoiceID, "The following data was updated:\r\n" + AuditTrailString);
                }

                Connection.CommitTrans("CoARInvoice.SaveLimitedEdit", ref bCommitFlag);
            }
            finally
            {
                if (bCommitFlag)
                {
                    Connection.RollbackTrans("CoARInvoice.SaveLimitedEdit", bCommitFlag);
                }
            }
            return functionReturnValue;
        }

        /// <summary>
        /// Looks up an id by invoice number alone, with the number bound as a parameter; since Save
        /// keeps numbers unique only per type, the same number under several types can match, and
        /// the id from the result's current row is returned. No match gives IDNull, and the results
        /// are closed in finally on both paths.
        /// </summary>
        public static int GetIdForNumber(string sInvoiceID)
        {
            Results objInvoice = null;

            try
            {
                SQLString objSQLString = new SQLString();
                objSQLString.Append(" SELECT InvoiceID " + " FROM ARInvoices " + "WHERE InvoiceNumber = [@InvoiceID]");

                objSQLString.addString("@InvoiceID", sInvoiceID);

                if (Connection.ExecuteSQLStringWithRs(objSQLString, out objInvoice))
                {
                    return objInvoice.FieldValueID("InvoiceID");
                }
                else
                {
                    return IDNull;
                }
            }
            finally
            {
                Connection.CloseResults(objInvoice);
            }

        }

        /// <remarks>
        /// This procedure checks if an invoice or credit memo can be voided
        /// </remarks>
        /// <param name="lInvoiceID">the invoice id to check</param>
        /// <param name="bReset">if the check bis for voiding and reset then make sure any invoice created after the 
        ///                 specified invoice have been voided and reset first </param>
        /// <param name="strInvoiceNumber">this subroutine reference var will have the invoice # returned</param>
        /// <param name="strInvoiceType">this subroutine reference var will have the invoice type returned</param>
        /// <param name="lTransactionTypeID">this subroutine reference var will have the trans type returned</param>
        /// <param name="strMessage">this subroutine reference var will have the error message returned</param>
        [Obsolete("This might be removed in the next major version of the eabl package. We need to have more converations regarding if this is application or business logic. Do not use without adding a comment above this method.")]
        public bool IsVoidable(int lInvoiceID, bool bReset, ref string strInvoiceNumber, ref string strInvoiceType, 
            ref int lTransactionTypeID, ref string strMessage)
        {
            // Builds one message explaining why the document cannot be voided and returns false
            // when the message is non-empty. The message comes back through strMessage, which must
            // be non-null on entry; an incoming non-empty message makes the result false and skips
            // the payment check.
            Results objInvoice = null;

            currency cTotal = 0;
            currency cDue = 0;

            bool blnHasRec = false;

            //figure out if this is NOT the most recent invoice/credit memo
            //  for the billing contract
            //the procedure is to determine if there is another invoice for the contract
            //  with a to date greater than this invoice on bill contract that 
            //  was not voided. The reason it checks "not voided" is because if
            //  a later transaction was a void, then that transaction might have 
            //  canceled the fact that the edit history update, that prevent the contract
            //  from being voided until its reset
            SQLString objSQLString = new SQLString();
            // The header row is read together with the transaction type name, which is returned in
            // strInvoiceType and used in every message.
            String strSQL = "SELECT inv.*, TransactionType = t.TransactionType, inv.TransactionTypeID";
            if (bReset)
            {
                // In reset mode CanBeVoided is 1 when the derived table bd has no row for this
                // invoice.
                strSQL += ",CanBeVoided = CASE WHEN bd.InvoiceID IS NULL THEN 1 ELSE 0 END";
            }

            strSQL += " FROM ARInvoices inv";
           
            if (bReset)
            {
                // the following left join includes the credit memo overages
                strSQL += " LEFT JOIN (SELECT b.InvoiceID ";
                strSQL += " FROM SCBillingContracts bc";
                strSQL += " INNER JOIN SCBillingContracts b ON b.ContractID = bc.ContractID AND b.InvoiceID = " + lInvoiceID.ToString();
                strSQL += " WHERE bc.Void = 0 AND (bc.BaseToDate >= b.BaseToDate Or bc.OverageToDate >= b.OverageToDate) AND bc.CreateDate > b.CreateDate GROUP BY b.InvoiceID) bd ON bd.InvoiceID = inv.InvoiceID";
            }

            strSQL += " LEFT JOIN ShTransactionTypes t ON t.TransactionTypeID = inv.TransactionTypeID WHERE inv.InvoiceID = " + lInvoiceID.ToString();

            if (Connection.GetResults(strSQL, out objInvoice))
            {                
                // Output values are filled only when the invoice row exists; with no row, Total
                // and Due stay 0 and no message is set here.
                strInvoiceNumber = objInvoice.FieldValueString("InvoiceNumber");
                strInvoiceType = objInvoice.FieldValueString("TransActionType");
                lTransactionTypeID = objInvoice.FieldValueInt("TransactionTypeID");

                cTotal = objInvoice.FieldValueCurrency("Total");
                cDue = objInvoice.FieldValueCurrency("Due");

                // Cannot void an already voided invoice.
                if (!Convert.IsDBNull(objInvoice.FieldValue("VoidID")))
                {
                    // The checks run in order and each later failure replaces the earlier message,
                    // so only the last applicable reason is kept.
                    strMessage = MessageStringGet(ME_NAME, "ThisStrinvoicetypeHasAlreadyBeenVoidedAndCannotBeVoidedAgain", strInvoiceType);
                }

                // Cannot void a void.
                if (Connection.GetSingleDBValueNZInt("COUNT(*)", "ARInvoices", "VoidID =" + lInvoiceID.ToString()) > 0)
                {
                    // Another invoice whose VoidID points at this one means this document is
                    // itself a reversal.
                    strMessage = MessageStringGet(ME_NAME, "ThisStrinvoicetypeIsAVoidingTransactionAndCannotBeVoided", strInvoiceType);
                }

                if (bReset && !objInvoice.FieldValueBool("CanBeVoided"))
                {
                    strMessage = MessageStringGet(ME_NAME, "TheVoidingAndResettingOfInvoicesMustBeDoneInReverseOrderThisStrinvoicetypeHasOneOrMoreSubsequentInvoicesThatMustBeVoidedAndResetBeforeVoidingAndResettingThisInvoice", strInvoiceType);
                }
            }

            Connection.CloseResults(objInvoice);

            //only evaluate for payments if there are no other significant problems
            if (strMessage.Length == 0 && cTotal !=  cDue)
            {
                // Payments are examined only when Total differs from Due: Due 0 means fully paid
                // and anything else partially paid, e.g. Total 100.00 with Due 40.00 picks the
                // partially paid text.
                if (cDue == 0)
                {
                    strMessage = MessageStringGet(ME_NAME, "ThisStrinvoicetypeIsFullyPaidAndCannotBeVoidedAssociatedPaymentS", strInvoiceType);
                }
                else
                {
                    strMessage = MessageStringGet(ME_NAME, "ThisStrinvoicetypeIsPartiallyPaidAndCannotBeVoidedAssociatedPaymentS", strInvoiceType);
                }

                objSQLString = new SQLString();

                // Lists non-void customer payments, applied payments, refunds and applied refunds
                // applied to this invoice, with the application amount negated for display.
                objSQLString.Append("SELECT r.ReceiptNumber, -rpa.Amount [Amount] ");
                objSQLString.Append("FROM ARAPReceivablePayableApplications rpa ");
                objSQLString.Append("INNER JOIN ARInvoices ari ON ari.ReceivablePayableID = rpa.ApplyToReceivablePayableID ");
                objSQLString.Append("INNER JOIN ARReceipts r ON r.ReceivablePayableID = rpa.MasterReceivablePayableID ");
                objSQLString.Append("WHERE ari.InvoiceID = [@InvoiceID] AND r.VoidID IS NULL AND r.TransactionTypeID IN ([@CustomerPayments], [@AppliedCustomerPayments], [@CustomerRefunds], [@AppliedCustomerRefunds])");

                objSQLString.addInt("@InvoiceID", lInvoiceID);
                objSQLString.addInt("@CustomerPayments", (int)(CoTransactionTypes.CustomerPayments));
                objSQLString.addInt("@AppliedCustomerPayments", (int)(CoTransactionTypes.AppliedCustomerPayments));
                objSQLString.addInt("@CustomerRefunds", (int)(CoTransactionTypes.CustomerRefunds));
                objSQLString.addInt("@AppliedCustomerRefunds", (int)(CoTransactionTypes.AppliedCustomerRefunds));

                if (Connection.ExecuteSQLStringWithRs(objSQLString, out objInvoice))
                {
                    while(objInvoice.HasMoreRecords())
                    {
                        // Each receipt adds a line with its number and amount to two decimals,
                        // e.g. a 60.00 receipt against the 100.00 invoice above.
                        strMessage = strMessage + "\r\n    -  " + objInvoice.FieldValueString("ReceiptNumber") + "       " +  currency.Format(objInvoice.FieldValueCurrency("Amount"), 2);
                        blnHasRec = true;
                        objInvoice.MoveNext();
                    }
                }
                Connection.CloseResults(objInvoice);
                objSQLString = null;

                // When receipts were found the lines are wrapped into the final message; when none
                // were, the message is cleared and the document counts as voidable even though
                // Total and Due differ.
                if (blnHasRec)
                {
                    strMessage = MessageStringGet(ME_NAME, "StrmessageInOrderToVoidThisStrinvoicetypeAllAssociatedPaymentsMustBeReversed", strMessage, strInvoiceType);
                }
                else
                {
                    strMessage = "";
                }
            }
            
            // Any remaining message means the document is not voidable.
            if (strMessage.Length > 0) return false;

            return true;
        }
    }
}
