/*
 * Provides the accounts payable entry points. Most methods are factories or thin wrappers that
 * call a business object's Save or a collection's Delete. A few methods do the real work. One sets
 * a voucher's on-hold code inside a transaction after a rights check. PostPayment checks the
 * payment type and its rules before handing a single payment to APLibrary.AP_PostPayment.
 * VoidPayment rebuilds each live payment tied to an ID as a negated "Rev" copy and posts all of
 * them in one AP_PostPayment call. A static helper builds the SQL for open payables.
 */
using System;
using System.Data;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using DG.DB;
using DG.DB.Utils;
using DGError = DG.Exceptions.InformationalException;
using privilix.mivonex.common;
using System.Collections.Generic;

namespace DG.EA.BL
{
    /// <summary>
    /// Registered under a COM ProgId so COM clients can create the class by that name.
    /// </summary>
    [ProgId("CoAP_NET.CoAP")]
    public class CoAP
    {
        private const string ME_NAME = "CoAP Class";

        /// <summary>
        /// Writes the on-hold code to one APVouchers row chosen by VoucherID. Change rights on
        /// APInvoices are checked before the statement is built or a transaction begins.
        /// </summary>
        public void OnHoldSetAPInvoice(int lAPVoucherID, int lOnHoldCodeID)
        {
            SQLStatement s=null;
            bool bNewTran=false;
            try
            {
                Core.CheckRights("APInvoices",Core.CO_RIGHTS_ENUM.coRightsChange);

                s=new SQLStatement();
                s.Reset("APVouchers");
                s.addZNInt("OnHoldCodeID", lOnHoldCodeID);
                s.Where.Append("VoucherID = [@VoucherID]");
                s.Where.addInt("@VoucherID",lAPVoucherID);
                
                // The flag is passed by ref so BeginTrans and CommitTrans can set it. The finally
                // block rolls back whenever the flag is still true on exit, including when the
                // update or commit throws.
                Connection.BeginTrans("OnHoldSetAPInvoice",ref bNewTran);

                Connection.ExecuteStatement(s, SQLStatement.StatementType.coUpdate);

                Connection.CommitTrans("OnHoldSetAPInvoice",ref bNewTran);
                s=null;
            }
            finally
            {
                if (bNewTran) { Connection.RollbackTrans("OnHoldSetAPInvoice",bNewTran); }
            }
        }

        public CoAPPurchaser CreatePurchaser()
        {
            return new CoAPPurchaser();
        }

        public CoAPVendor CreateVendor()
        {
            return new CoAPVendor();
        }

        /// <summary>
        /// VendorID is read after Save, so an ID assigned while saving is what gets returned.
        /// </summary>
        public int InsertVendor(CoAPVendor v)
        {
            v.Save();
            return v.VendorID;
        }

        public void UpdateVendor(int lVendorID, CoAPVendor v)
        {
            v.Save();
        }

        public void DeleteVendor(int lVendorID)
        {
            CoAPVendors Vend = new CoAPVendors();
            Vend.Delete(lVendorID);
        }

        public CoAPOrderTo CreateOrderTo()
        {
            return new CoAPOrderTo();
        }

        /// <summary>
        /// Builds a fresh OrderTos collection on each call and returns the entry indexed by the
        /// given ID.
        /// </summary>
        public CoAPOrderTo GetOrderTo(int lOrderToID)
        {
            CoAPOrderTos orderToObj = new CoAPOrderTos();
            return orderToObj[lOrderToID];
        }

        /// <summary>
        /// Same pattern as InsertVendor: the ID is read only after Save has run.
        /// </summary>
        public int InsertOrderTo(CoAPOrderTo ot)
        {
            ot.Save();
            return ot.OrderToID;
        }

        public void UpdateOrderTo(int lOrderToID, CoAPOrderTo ot)
        {
            ot.Save();
        }

        public void DeleteOrderTo(int lOrderToID)
        {
            CoAPOrderTos Ot = new CoAPOrderTos();
            Ot.Delete(lOrderToID);
        }

        /// <summary>
        /// Asks the GL utilities for the period currently open for the AP module.
        /// </summary>
        public CoGLPeriod GetPostPeriod()
        {
            return CoDBUtilities.GL_GetPeriod(CoDBUtilities.GL_PERIOD_MODULE_ENUM.AP);
        }

        public CoAPVoucher CreateVoucher()
        {
            return new CoAPVoucher();
        }

        public CoAPVoucherRecurring CreateVoucherRecurring()
        {
            return new CoAPVoucherRecurring();
        }

        /// <summary>
        /// Falls back to the operating currency for callers that do not supply one.
        /// </summary>
        [Obsolete("Currency should be passed in")]
        public CoAPPayment CreatePayment()
        {
            return CreatePayment(Currency.OperatingCurrency);
        }

        public CoAPPayment CreatePayment(Currency transactionCurrency)
        {
            return new CoAPPayment(transactionCurrency);
        }
     
        [Obsolete("Use IEnumerable<CoAPPayment> instead of CoAPPayments")]
        public CoAPPayments CreatePayments()
        {
            return new CoAPPayments();
        }

        /// <summary>
        /// Chooses the rights to check from the payment type. "P" (payment) and "AD" (apply
        /// deposit) need add rights on APPayments, and "R" needs add rights on APRefunds. Any other
        /// type throws before any further check or posting.
        /// </summary>
        public int PostPayment(DG.EA.BL.CoAPPayment p)
        {
            IEnumerable<CoAPPayment> pays;
            switch (p.PaymentType)
            {
                case("P"):
                case("AD"):
                    Core.CheckRights("APPayments", Core.CO_RIGHTS_ENUM.coRightsAdd);
                    break;
                case("R"):
                    Core.CheckRights("APRefunds", Core.CO_RIGHTS_ENUM.coRightsAdd);
                    break;
                default:
                    throw new ApplicationException("'" + p.PaymentType + "' is not a valid payment type.");
            }

            // An apply-deposit entry must carry a zero amount, a non-zero AppliedID and at least
            // one detail line. Each rule that fails throws its own message.
            if (p.PaymentType == "AD")
            {
                if (p.Amount != 0) { throw new DGError("An 'apply deposit' transaction requires a zero amount."); }
                if (p.AppliedID == 0) { throw new DGError("An 'apply deposit' transaction requires a payment number."); }
                if (p.Details.Count == 0) { throw new DGError("An 'apply deposit' transaction requires detail information."); }
            }

            // The single payment is wrapped in a one-element array for the batch poster. The
            // second argument is 0 here, while VoidPayment passes the ID of the payment being
            // voided.
            pays = new[] {p};

            return APLibrary.AP_PostPayment(pays, 0);
        }

        /// <summary>
        /// Uses the operating currency, like the parameterless CreatePayment.
        /// </summary>
        public void VoidPayment(int iPaymentID, DateTime dtVoidDate, int iVoidPeriod, int iVoidDatePeriod, string sVoidNotes)
        {
            VoidPayment(iPaymentID, dtVoidDate, iVoidPeriod, iVoidDatePeriod, sVoidNotes, Currency.OperatingCurrency);
        }

        /// <summary>
        /// Reverses a payment and every unvoided, non-reversal payment whose AppliedID points at
        /// it. Each row becomes a new "Rev" payment dated and periodised by the void arguments.
        /// Amounts and detail amounts are negated, so a 500.00 payment is reversed by -500.00. The
        /// currency context stays open until the batch has been posted.
        /// </summary>
        public void VoidPayment(int iPaymentID, DateTime dtVoidDate, int iVoidPeriod, int iVoidDatePeriod, string sVoidNotes, Currency currency)
        {
            if (null == currency) { throw new ArgumentNullException("currency"); }

            CurrencyContextFactory currencyContextFactory = new CurrencyContextFactory();
            using (ICurrencyContext cc = currencyContextFactory.GetCurrencyContext(currency))
            {
                Results rsCD = null;
                Results rs = null;
                string sql;
                CoARAPReceivablePayable masterCoARAPReceivablePayable = null;
                List<CoAPPayment> pays = new List<CoAPPayment>(); 

                // Rows come in PaymentID order. A non-AD row stores its receivable/payable as the
                // master, and later AD rows reuse that master. An AD row reached before any other
                // row passes null.
                if (Connection.GetResults(
                    "SELECT PaymentID FROM APPayments " +
                    "WHERE (AppliedID = " + iPaymentID.ToString() +
                        " OR PaymentID = " + iPaymentID.ToString() + ") " +
                    "AND VoidID IS NULL " +
                    "AND SubType <> 'Rev" +
                    "' ORDER BY PaymentID",
                        out rs))
                {
                    while (rs.HasMoreRecords())
                    {
                        CoAPPayment p = new CoAPPayment(currency);
                        sql = "SELECT Type, VendorID, Date, DatePeriod, Period, Method, CheckNumber, CheckDate, CardNumber, " +
                            "BnCdNumber, CardExpDate, GLID, Amount, UnappliedGLID, AppliedID, EFTReference, ReceivablePayableID, TransactionTypeID, " +
                            "BranchID, DivisionID, BalanceSheetGroupID, NoteID, NoteFlag " +
                            "FROM APPayments WHERE PaymentID = " + rs.FieldValueID("PaymentID");

                        if (Connection.GetResults(sql, out rsCD))
                        {
                            p.PaymentNumber = "(Next)"; 
                            p.PaymentType = rsCD.FieldValueString("Type").Trim();
                            p.TransactionTypeID = rsCD.FieldValueInt("TransactionTypeID");
                            p.PaymentSubType = "Rev";
                            p.VendorID = rsCD.FieldValueInt("VendorID");
                            p.TransDate = dtVoidDate;
                            p.DatePeriod = iVoidDatePeriod;
                            p.Period = iVoidPeriod;
                            p.Method = rsCD.FieldValueString("Method");
                            p.CheckNumber = rsCD.NZFieldValueString("CheckNumber");
                            p.CheckDate = rsCD.NZFieldValueDateTime("CheckDate");
                            p.CardNumber = rsCD.FieldValueString("CardNumber");
                            p.BnCdNumber = rsCD.NZFieldValueBinaryToHexString("BnCdNumber");
                            p.CardExpDate = rsCD.NZFieldValueDateTime("CardExpDate");
                            p.GLID = rsCD.FieldValueInt("GLID");
                            // The amount is negated to produce the reversing entry, for example
                            // 250.00 becomes -250.00.
                            p.Amount = -rsCD.FieldValueCurrency("Amount");
                            p.UnappliedGLID = rsCD.FieldValueInt("UnappliedGLID");
                            p.AppliedID = rsCD.NZFieldValueInt("AppliedID");
                            p.EFTReference = rsCD.NZFieldValueString("EFTReference");
                            p.ReceivablePayableID = rsCD.FieldValueInt("ReceivablePayableID");

                            p.BranchID = rsCD.NZFieldValueInt("BranchID");
                            p.DivisionID = rsCD.NZFieldValueInt("DivisionID");
                            // The balance sheet group is looked up again from the copied branch
                            // and division rather than taken from the stored BalanceSheetGroupID
                            // column.
                            p.BalanceSheetGroupID = CoConnection.Instance.GL.BalanceSheetGroups.GetBalanceSheetGroupIDOrThrow(p.BranchID, p.DivisionID, "APPayments");
                            p.NoteID = rsCD.NZFieldValueInt("NoteID");
                            p.NoteFlag = rsCD.NZFieldValueInt("NoteFlag");
                            p.VoidNotes = sVoidNotes;
                        }

                        // The results are closed even when the query returned nothing.
                        Connection.CloseResults(rsCD);

                        // VoidingID links the reversal to the row it reverses, which is not
                        // necessarily iPaymentID itself.
                        p.VoidingID = rs.FieldValueID("PaymentID");
                        p.ReceivablePayable.Load(p.ReceivablePayableID, CoARAPReceivablePayable.enumBaseTypeID.btAPPayment);
                        p.AppliedReceivablePayableID = p.ReceivablePayable.MasterReceivablePayableID;
                        // A cashbook balance sheet group, looked up in CBAccounts by the payment's
                        // GLID, is set only for payments of type "P" and for EFT refunds. The
                        // value is mirrored onto the receivable/payable.
                        if(p.PaymentType == "P" || 
                                (p.PaymentType == "R" && p.Method.Trim() == "EFT"))
                        {
                            p.CashbookBalanceSheetGroupID = Connection.GetSingleDBValueNZInt("BalanceSheetGroupID", "CBAccounts", "AccountID = " + p.GLID);
                            p.ReceivablePayable.CashbookBalanceSheetGroupID = p.CashbookBalanceSheetGroupID;
                        }

                        // A non-AD row is marked for void, moves its open amount to the master's
                        // unapplied distribution, drops its master link and becomes the master for
                        // later AD rows. An AD row is voided against that remembered master.
                        if (p.PaymentType != "AD")
                        {
                            p.ReceivablePayable.SetForVoid(true, false);
                            p.ReceivablePayable.OnVoidDistributeOpenAmountToMasterUnappliedDistAndEnsureLink(p.AppliedReceivablePayableID, p.UnappliedGLID, false);
                            p.ReceivablePayable.MasterReceivablePayableID = Basic.IDNull;
                            masterCoARAPReceivablePayable = p.ReceivablePayable;
                        }
                        else
                        {
                            p.ReceivablePayable.SetForVoid(true, masterCoARAPReceivablePayable);
                        }

                        // The reversal carries no receivable/payable ID of its own and a zero open
                        // amount before its details are rebuilt.
                        p.ReceivablePayableID = Basic.IDNull;
                        p.ReceivablePayable.OpenAmount = 0;
                        // Each stored detail row becomes a deposit detail with its term discount
                        // and amount negated.
                        if (Connection.GetResults("SELECT * FROM APPaymentDetails WHERE PaymentID = " + rs.FieldValueInt("PaymentID"), out rsCD))
                        {
                            p.Details.Clear();
                            while (rsCD.HasMoreRecords())
                            {
                                var d = p.CreateDepositDetail();
                                d.ApplyToID = rsCD.NZFieldValueInt("VoucherID");
                                d.ReceivablePayableApplication.ApplyToBaseTypeID = CoARAPReceivablePayable.enumBaseTypeID.btAPVoucher;
                                
                                // A detail without a VoucherID is treated as applied to another
                                // payment through ApplyToPaymentID.
                                if (d.ApplyToID == Basic.IDNull)
                                {
                                    d.ApplyToID = rsCD.NZFieldValueInt("ApplyToPaymentID");
                                    d.ReceivablePayableApplication.ApplyToBaseTypeID = CoARAPReceivablePayable.enumBaseTypeID.btAPPayment;
                                }

                                d.TermDiscountGLID = rsCD.NZFieldValueInt("TermDiscountGLID");
                                d.TermDiscountDeptID = rsCD.NZFieldValueInt("TermDiscountDeptID");
                                d.TermDiscount = -rsCD.FieldValueDouble("TermDiscount");
                                d.GLID = rsCD.FieldValueInt("GLID");
                                d.Amount = -rsCD.FieldValueDouble("Amount");

                                p.Details.Add(d);
                                rsCD.MoveNext();
                            }
                        }

                        Connection.CloseResults(rsCD);

                        pays.Add(p);
                        rs.MoveNext();
                    }
                }
                // All reversals are posted together, with the original ID passed in. If no rows
                // matched, the list is empty.
                Connection.CloseResults(rs);
                APLibrary.AP_PostPayment(pays, iPaymentID);
            }
        }

        public CoAPCheck CreateCheck()
        {
            return new CoAPCheck();
        }

        public void ClosePostPeriod()
        {
            // Closes the current AP period through the GL utilities.
            CoDBUtilities.GL_ClosePeriod(CoDBUtilities.GL_PERIOD_MODULE_ENUM.AP);
        }

        /// <summary>
        /// Each access builds a new collection, so callers should hold on to the result instead of
        /// reading the property again.
        /// </summary>
        public CoAPVendors Vendors
        {
            get { return new CoAPVendors(); }
        }

        public CoAPOrderTos OrderTos
        {
            get { return new CoAPOrderTos(); }
        }

        /// <summary>
        /// Lists vouchers with a non-zero Due amount, joined to their vendor and branch. Term is
        /// left-joined, so vouchers without a term still appear. With bNoResults the filter
        /// VoucherID = -1 keeps the column layout while matching only a voucher with that ID.
        /// </summary>
        public static string GetOPBAccountsPayableQuery(bool bNoResults)
        {
            System.Text.StringBuilder sbSQL = new System.Text.StringBuilder();

            sbSQL.Append("SELECT Number = vo.VoucherNumber, vo.Date, DueDate = vo.DueDate, VendorNumber = v.VendorNumber, t.Term, vo.Description, Due = vo.Due, VendorInvoice = vo.InvoiceNumber, Branch = br.BranchNumber ");
            sbSQL.Append(" FROM APVouchers vo ");
            sbSQL.Append("     INNER JOIN APVendors v ON v.VendorID = vo.VendorID AND vo.Due <> 0");
            sbSQL.Append("      INNER JOIN GLBranches br ON br.BranchID = vo.BranchID");
            sbSQL.Append("     LEFT JOIN ShTerms t ON t.TermID = vo.TermID");
            if (bNoResults) sbSQL.Append(" WHERE vo.VoucherID = -1 ");
            sbSQL.Append(" ORDER BY vo.VoucherNumber, vo.Date, v.VendorNumber ");

            return sbSQL.ToString();
        }

    }
}
