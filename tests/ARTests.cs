/*
 * Drives the accounts receivable layer against the shared company data. Helpers create an active
 * customer, build an unsaved one-line invoice, and build a receipt applied in turn to given
 * invoices. Tests post, apply, void, write off, tax and bill these objects. Results are read back
 * through loaded objects and single-value SQL reads of ARInvoices, ARReceipts, ARCustomers and
 * GLAccounts. The customer's Invoices and Unapplied totals are checked after each step. Several
 * tests snapshot the cash, receivables and unapplied GL balances before posting and require the
 * whole snapshot to match again after a void.
 */
using System.Collections.Generic;
using DG.EA.BL;
using DG.DB;
using DG.DB.Utils;
using DG.Utils;
using Xunit;
using static DG.EA.Tests.CompanyFixture;

namespace DG.EA.Tests {
    [Collection("Company")]
    public class ARTests {
        static CoAR AR => CoConnection.Instance.AR;

        /// <summary>
        /// Saves an active customer in the main branch with the given credit limit, passing
        /// UpdateCustomer the new object's own CustomerID. Callers then use the CustomerID of the
        /// returned object. Most tests pass a limit of 0; the credit-check test passes −1 and 500.
        /// </summary>
        internal static CoARCustomer NewCustomer(string number, currency creditLimit) {
            CoARCustomer c = AR.CreateCustomer();
            c.CustomerNumber = number;
            c.CustomerName = "Customer " + number;
            c.CreditLimit = creditLimit;
            c.BranchID = MainID("GLBranches", "BranchID", "MainBranch");
            c.Active = true;
            AR.UpdateCustomer(c.CustomerID, c);
            return c;
        }

        /// <summary>
        /// Reads the key of the row whose flag column equals 1, such as BranchID where MainBranch =
        /// 1. It reads a single value, so it relies on there being one flagged row.
        /// </summary>
        static int MainID(string table, string key, string flag) =>
            Connection.GetSingleDBValueInt(key, table, flag + " = 1");

        /// <summary>
        /// Builds an unsaved A/R invoice dated and due today, billed to the customer itself, with
        /// receivables account 1200 and one 4000 services line in the main branch, division and
        /// balance sheet group. Period is set to the date period itself instead of a separately
        /// derived post period.
        /// </summary>
        static CoARInvoice NewInvoice(CoARCustomer c, string type, currency amount) {
            CoARInvoice inv = AR.CreateInvoice();
            inv.Module = "A/R";
            inv.InvoiceType = type;
            inv.InvoiceNumber = "(Next)";
            inv.CustomerID = c.CustomerID;
            inv.BillToID = c.CustomerID;
            inv.TransDate = System.DateTime.Today;
            inv.DueDate = System.DateTime.Today;
            inv.DatePeriod = CoConnection.Instance.GL.MakeDatePeriod(AR.GetPostPeriod(), inv.TransDate);
            inv.Period = inv.DatePeriod;
            inv.GLID = Account("1200", 2);
            inv.BranchID = inv.ARBranchID = MainID("GLBranches", "BranchID", "MainBranch");
            CoARInvoiceDetail d = inv.CreateInvoiceDetail();
            d.Description = "Services";
            d.GLID = Account("4000", 16);
            d.Amount = amount;
            d.BranchID = inv.BranchID;
            d.DivisionID = MainID("GLDivisions", "DivisionID", "IsMainDivision");
            d.BalanceSheetGroupID = MainID("GLBalanceSheetGroups", "BalanceSheetGroupID", "IsMainBalanceSheetGroup");
            inv.Details.Add(d);
            // These totals are set by hand and are not computed from the lines. A caller that adds
            // a line must raise them too, as the fee test does: two 50 lines and totals of 100.
            inv.Total = inv.AdjTotal = inv.Due = amount;
            return inv;
        }

        [Fact]
        public void InvoicePostsToCustomerAndGL() {
            CoARCustomer c = NewCustomer("ARC200", 0);
            CoARInvoice inv = NewInvoice(c, "I", 150);
            // The absolute balance check of 150 below relies on account 1201 being used by no
            // other test in this class.
            inv.GLID = Account("1201", 2);
            AR.ValidateInvoiceForPosting(inv);
            int id = inv.Save();

            var loaded = AR.CreateInvoice();
            loaded.Load(id);
            Assert.Equal((currency)150, loaded.Due);
            Assert.Equal(1, loaded.Details.Count);
            Assert.Equal((currency)150, Connection.GetSingleDBValueNZCurrency("Invoices", "ARCustomers", "CustomerID = " + c.CustomerID));
            Assert.Equal(150, Connection.GetSingleDBValueDouble("Balance", "GLAccounts", "AccountID = " + inv.GLID));

            Core.SetRegValueEZInt(Core.REG_SUBKEY_ENUM.REG_SUBKEY_CB, "ARBadDebtGLID", Account("6900", 19));
            CoARInvoice wo = AR.WriteOffUncollectableInvoice(id);
            Assert.Equal("CM", wo.InvoiceType);
            // The credit memo is given the invoice's date period for both of its periods before it
            // is saved.
            wo.DatePeriod = wo.Period = inv.DatePeriod;
            wo.Save();
            Assert.Equal(0, Connection.GetSingleDBValueDouble("Due", "ARInvoices", "InvoiceID = " + id));
            Assert.Equal((currency)0, Connection.GetSingleDBValueNZCurrency("Invoices", "ARCustomers", "CustomerID = " + c.CustomerID));
            Assert.Throws<DG.Exceptions.InformationalException>(() => AR.WriteOffUncollectableInvoice(id));
        }

        [Fact]
        public void InvoiceWithFreightPostsItsTotalToAR() {
            CoARCustomer c = NewCustomer("ARC240", 0);
            // Builds a fresh invoice on each call and changes only the discount account. Freight
            // and discount are both set before DistributeFreightToLineItems runs.
            CoARInvoice Freighted(int discountGLID) {
                CoARInvoice inv = NewInvoice(c, "I", 200);
                inv.GLID = Account("1202", 2);
                inv.Freight = 35;
                inv.FreightGLID = Account("4950", 16);
                inv.DiscountRate = 0.0925;
                inv.DiscountGLID = discountGLID;
                inv.DistributeFreightToLineItems(inv);
                return inv;
            }
            // 200 less a discount of 18.50 plus 35 freight: a discount without its account is refused.
            Assert.Contains("no account", Assert.ThrowsAny<System.Exception>(() => Freighted(0).Save()).Message);
            // Account 1202 still reading 0 shows that the refused save posted nothing.
            Assert.Equal(0, Connection.GetSingleDBValueDouble("Balance", "GLAccounts", "AccountID = " + Account("1202", 2)));
            int id = Freighted(Account("4960", 16)).Save();
            // 200 − 18.50 + 35 = 216.50. That amount must be both the invoice's Due and the
            // balance of account 1202.
            Assert.Equal(216.50, Connection.GetSingleDBValueDouble("Due", "ARInvoices", "InvoiceID = " + id));
            Assert.Equal(216.50, Connection.GetSingleDBValueDouble("Balance", "GLAccounts", "AccountID = " + Account("1202", 2)));
        }

        /// <summary>
        /// Builds an unposted receipt of type "R" for today and adds one deposit detail per invoice
        /// ID, in the given order. remainder starts at the full amount and drops by each detail's
        /// Amount, so later invoices get what earlier ones left. For example, 250 against one 200
        /// invoice leaves 50 open after posting.
        /// </summary>
        internal static CoARReceipt NewReceipt(CoARCustomer c, currency amount, params int[] invoiceIDs) {
            CoARReceipt r = AR.CreateReceipt();
            r.ReceiptType = "R";
            r.ReceiptNumber = "(Next)";
            r.CustomerID = c.CustomerID;
            r.TransDate = System.DateTime.Today;
            // DatePeriod and Period are given the same value.
            r.DatePeriod = r.Period = CoConnection.Instance.GL.MakeDatePeriod(AR.GetPostPeriod(), r.TransDate);
            r.Method = "Check";
            r.CheckNumber = "1001";
            r.GLID = Account("1000", 1);
            r.UnappliedGLID = Account("2100", 9);
            r.Amount = amount;
            r.BranchID = MainID("GLBranches", "BranchID", "MainBranch");
            r.DivisionID = MainID("GLDivisions", "DivisionID", "IsMainDivision");
            r.BalanceSheetGroupID = MainID("GLBalanceSheetGroups", "BalanceSheetGroupID", "IsMainBalanceSheetGroup");
            currency remainder = amount;
            foreach (int id in invoiceIDs) {
                CoShDepositDetail d = r.CreateDepositDetail();
                // Both the full amount and the current remainder are passed in. The detail's own
                // Amount, set by this call, is what reduces remainder.
                d.SetFromARInvoice(r.ReceiptType, amount, remainder, id, r.TransDate);
                d.ReceivablePayableApplication.DistributeAmountToDistributions(null);
                remainder -= d.Amount;
                r.Details.Add(d);
            }
            return r;
        }

        [Fact]
        public void ReceiptAppliesToInvoiceAndVoidReopensIt() {
            CoARCustomer c = NewCustomer("ARC300", 0);
            int inv = NewInvoice(c, "I", 200).Save();
            double[] gl = GLBalances();
            int id = AR.PostReceipt(NewReceipt(c, 250, inv));

            Assert.Equal(0, Connection.GetSingleDBValueDouble("Due", "ARInvoices", "InvoiceID = " + inv));
            Assert.Equal(50, Connection.GetSingleDBValueDouble("OpenAmount", "ARReceipts", "ReceiptID = " + id));
            Assert.Equal((currency)50, Connection.GetSingleDBValueNZCurrency("Unapplied", "ARCustomers", "CustomerID = " + c.CustomerID));

            AR.VoidReceipt(id, 0, System.DateTime.Today);
            Assert.Equal(200, Connection.GetSingleDBValueDouble("Due", "ARInvoices", "InvoiceID = " + inv));
            Assert.False(Connection.GetSingleDBValueIsNull("VoidID", "ARReceipts", "ReceiptID = " + id));
            Assert.Equal((currency)0, Connection.GetSingleDBValueNZCurrency("Unapplied", "ARCustomers", "CustomerID = " + c.CustomerID));
            Assert.Equal((currency)200, Connection.GetSingleDBValueNZCurrency("Invoices", "ARCustomers", "CustomerID = " + c.CustomerID));
            Assert.Equal(gl, GLBalances());
        }

        [Fact]
        public void AReceiptFeeSpreadOverTwoDivisionsAddsUpToTheFee() {
            CoARCustomer c = NewCustomer("ARC301", 0);
            CoARInvoice inv = NewInvoice(c, "I", 50);
            CoARInvoiceDetail d = inv.CreateInvoiceDetail();
            d.Description = "Services north"; d.GLID = Account("4000", 16); d.Amount = 50; d.BranchID = inv.BranchID;
            // A new division is saved inline and its returned ID is used, so the two lines fall in
            // different divisions.
            d.DivisionID = new CoGLDivision { DivisionNumber = "D-ARFEE", DivisionName = "Fee north" }.Save();
            d.BalanceSheetGroupID = MainID("GLBalanceSheetGroups", "BalanceSheetGroupID", "IsMainBalanceSheetGroup");
            inv.Details.Add(d);
            inv.Total = inv.AdjTotal = inv.Due = 100;
            int id = inv.Save();
            CoARReceipt r = NewReceipt(c, 100, id);
            r.Fee = 0.05m; r.FeeGLID = Account("6950", 19);
            int receiptID = AR.PostReceipt(r);
            int rp = Connection.GetSingleDBValueInt("ReceivablePayableID", "ARReceipts", "ReceiptID = " + receiptID);
            Assert.Equal(-0.05, Connection.GetSingleDBValueDouble("SELECT SUM(Fee) FROM ARAPReceivablePayableDistributions WHERE ReceivablePayableID = " + rp), 4);
        }

        [Fact]
        public void AChargeAccountMovedWithoutKeepingItsReferenceReadsAsChanged() {
            var ca = new CoARChargeAccount();
            ca.CreateClone();
            ca.SetNewChargeAccountDest((int)CoARChargeAccount.enumChargeAccountDestType.cadtSOOrderTransaction, false);
            Assert.True(ca.IsDirty());
        }

        // Cash, receivables and unapplied receipts.
        static double[] GLBalances() => System.Array.ConvertAll(new[] { Account("1000", 1), Account("1200", 2), Account("2100", 9) }, id => Connection.GetSingleDBValueDouble("Balance", "GLAccounts", "AccountID = " + id));

        [Fact]
        public void RemarkSavedOnAReceiptReadsBack() {
            int id = AR.PostReceipt(NewReceipt(NewCustomer("ARC330", 0), 20));
            new CoShNotesSvc().SaveNoteForARReceipt(new CoShNote("Paid at the counter", DG.DB.Utils.Basic.IDNull, 0, true), id);
            Assert.Equal("Paid at the counter", Connection.GetSingleDBValueString("Remarks", "ARReceipts", "ReceiptID = " + id));
        }

        [Fact]
        public void FinanceChargesCalculateAndPostAnInvoice() {
            CoARCustomer c = AR.CreateCustomer();
            c.CustomerNumber = "ARC400";
            c.CustomerName = "Late payer";
            c.DoFinCharges = true;
            c.BranchID = MainID("GLBranches", "BranchID", "MainBranch");
            AR.UpdateCustomer(c.CustomerID, c);
            CoARInvoice old = NewInvoice(c, "I", 1000);
            old.TransDate = old.DueDate = System.DateTime.Today.AddMonths(-3);
            old.Save();

            CoARQFinCharge q = AR.QFinCharge;
            q.AnnualRate = 0.12;
            q.StartDate = System.DateTime.Today.AddMonths(-1).AddDays(1);
            q.CutoffDate = System.DateTime.Today;
            q.MinCharge = 1;
            q.UseAvgDailyBalanceMethod = false;
            // A step batch that starts and ends at this customer's ID keeps the calculation to
            // this one customer.
            var range = new ProgressIndicatorUtils.StepBatch { StepStartRecordID = c.CustomerID, StepEndRecordID = c.CustomerID, StepStartDisplayValue = 1, RecordCountInAllSteps = 1 };
            AR.CalcFinCharges(q, new List<ProgressIndicatorUtils.StepBatch> { range }, null);
            q.RefreshDetails();
            Assert.Equal(1, q.Details.Count);
            Assert.Equal((currency)10, q.Details[0].Amount);

            CoARFinCharge fc = AR.FinCharges().Create();
            // The finance charge takes the queue's details collection as it stands, and copies the
            // rate and dates from the queue.
            fc.Details = q.Details;
            fc.AnnualRate = q.AnnualRate;
            fc.StartDate = q.StartDate;
            fc.CutoffDate = q.CutoffDate;
            fc.TransDate = q.CutoffDate;
            fc.DatePeriod = fc.Period = CoConnection.Instance.GL.MakeDatePeriod(AR.GetPostPeriod(), fc.TransDate);
            fc.ARAccountID = Account("1200", 2);
            fc.FCAccountID = Account("4900", 17);
            fc.Save(null);

            // Saving posts an invoice with Source 'FC' for 10, raising the customer's Invoices to
            // 1000 + 10 = 1010.
            Assert.Equal(10, Connection.GetSingleDBValueDouble("Due", "ARInvoices", "Source = 'FC' AND CustomerID = " + c.CustomerID));
            Assert.Equal((currency)1010, Connection.GetSingleDBValueNZCurrency("Invoices", "ARCustomers", "CustomerID = " + c.CustomerID));
            // Once the charge is posted, refreshing the queue gives zero details.
            q.RefreshDetails();
            Assert.Equal(0, q.Details.Count);
        }

        [Fact]
        public void ConsolidatedBillingGathersTheChosenInvoices() {
            CoARCustomer c = NewCustomer("ARC500", 0);
            var ids = new List<int>();
            foreach (int amount in new[] { 40, 60 }) {
                CoARInvoice inv = NewInvoice(c, "I", amount);
                inv.ConsolidateBill = true;
                ids.Add(inv.Save());
            }
            var billings = new CoARConsolidatedBillings();
            Assert.Equal(1, billings.CreateBatchBillings(ids, "B500", "Monthly", System.DateTime.Today, false));
            Assert.Equal(1, billings.Count);

            var saved = new CoARConsolidatedBilling();
            saved.InitData(Connection.GetSingleDBValueInt("ConsolidatedBillingID", "ARConsolidatedBillings", "CustomerID = " + c.CustomerID));
            Assert.Equal((currency)100, saved.Total);
            Assert.Equal(2, saved.Details.Count);
        }

        [Fact]
        public void ABilledInvoiceIsNotOfferedAgainUntilItsBillingIsVoided() {
            CoARCustomer c = NewCustomer("ARC510", 0);
            CoARInvoice inv = NewInvoice(c, "I", 40);
            inv.ConsolidateBill = true;
            var ids = new List<int> { inv.Save() };
            new CoARConsolidatedBillings().CreateBatchBillings(ids, "B510", "Monthly", System.DateTime.Today, false);

            var again = new CoARConsolidatedBilling();
            again.InitNew(c.CustomerID, inv.ARBranchID, System.DateTime.Today);
            again.AddInvoice(ids[0]);
            Assert.Equal(0, again.Details.Count);
            var batch = new CoARConsolidatedBillings();
            batch.CreateBatchBillings(ids, "B511", "Monthly", System.DateTime.Today, false);
            Assert.Equal(0, batch.Count);

            again.VoidBilling(Connection.GetSingleDBValueInt("ConsolidatedBillingID", "ARConsolidatedBillings", "CustomerID = " + c.CustomerID));
            // No AddInvoice follows this InitNew, so the one detail asserted next comes from
            // InitNew itself.
            again.InitNew(c.CustomerID, inv.ARBranchID, System.DateTime.Today);
            Assert.Equal(1, again.Details.Count);
        }

        [Fact]
        public void UnappliedReceiptAppliesLaterToAnInvoice() {
            CoARCustomer c = NewCustomer("ARC310", 0);
            int inv = NewInvoice(c, "I", 70).Save();
            double[] gl = GLBalances();
            int receipt = AR.PostReceipt(NewReceipt(c, 100));

            // Passing the invoice ID here already adds the invoice's detail, so only the master
            // detail against the source receipt is added below.
            CoARReceipt ad = NewReceipt(c, 0, inv);
            ad.ReceiptType = "AD";
            ad.AppliedID = receipt;
            ad.AppliedReceivablePayableID = Connection.GetSingleDBValueInt("ReceivablePayableID", "ARReceipts", "ReceiptID = " + receipt);
            CoShDepositDetail master = ad.CreateDepositDetail();
            master.SetFromARReceipt("AD", receipt, 70, ad.TransDate);
            // The master application's own amount is zeroed, and the 70 is placed on its unapplied
            // distribution using the deposit's branch, division and unapplied account.
            master.ReceivablePayableApplication.Amount = 0;
            master.ReceivablePayableApplication.DistributeAmountToMasterUnappliedDistribution(70, ad.BranchID, ad.DivisionID, ad.UnappliedGLID, true);
            ad.Details.Add(master);
            AR.PostReceipt(ad);

            Assert.Equal(0, Connection.GetSingleDBValueDouble("Due", "ARInvoices", "InvoiceID = " + inv));
            Assert.Equal(30, Connection.GetSingleDBValueDouble("OpenAmount", "ARReceipts", "ReceiptID = " + receipt));
            Assert.Equal((currency)30, Connection.GetSingleDBValueNZCurrency("Unapplied", "ARCustomers", "CustomerID = " + c.CustomerID));
            Assert.Equal(-30, Connection.GetSingleDBValueDouble("SUM(Amount)", "GLJournalDetails", "GLID = " + Account("2100", 9) + " AND CustomerID = " + c.CustomerID));

            // Voiding the receipt also voids the deposit applied from it: the invoice reopens and the books are back.
            AR.VoidReceipt(receipt, 0, System.DateTime.Today);
            Assert.Equal(70, Connection.GetSingleDBValueDouble("Due", "ARInvoices", "InvoiceID = " + inv));
            Assert.Equal((currency)0, Connection.GetSingleDBValueNZCurrency("Unapplied", "ARCustomers", "CustomerID = " + c.CustomerID));
            Assert.Equal((currency)70, Connection.GetSingleDBValueNZCurrency("Invoices", "ARCustomers", "CustomerID = " + c.CustomerID));
            Assert.Equal(gl, GLBalances());
        }

        [Fact]
        public void PostReceiptRejectsBadTypesAndMisplacedAmounts() {
            CoARCustomer c = NewCustomer("ARC320", 0);
            CoARReceipt r = NewReceipt(c, 10);
            r.ReceiptType = "X";
            Assert.Throws<System.ApplicationException>(() => AR.PostReceipt(r));
            r.ReceiptType = "AD";
            r.AppliedID = 1;
            Assert.Throws<DG.Exceptions.InformationalException>(() => AR.PostReceipt(r));
            r.Amount = 0;
            r.AppliedID = 0;
            Assert.Throws<DG.Exceptions.InformationalException>(() => AR.PostReceipt(r));
            r = NewReceipt(c, 10);
            r.ReceiptType = "P";
            r.Fee = 1;
            Assert.Throws<DG.Exceptions.InformationalException>(() => AR.PostReceipt(r));
            Assert.True(Connection.GetSingleDBValueIsNull("ReceiptID", "ARReceipts", "CustomerID = " + c.CustomerID));
        }

        [Fact]
        public void ValidateInvoiceForPostingChecksTypeAndBillTo() {
            CoARCustomer c = NewCustomer("ARC210", 0), other = NewCustomer("ARC211", 0);
            int inv = NewInvoice(c, "I", 30).Save();
            CoARInvoice cm = NewInvoice(other, "CM", -30);
            cm.ApplyToID = inv;
            Assert.Throws<DG.Exceptions.InformationalException>(() => AR.ValidateInvoiceForPosting(cm));
            cm.BillToID = c.CustomerID;
            AR.ValidateInvoiceForPosting(cm);
            cm.InvoiceType = "Z";
            Assert.Throws<System.ApplicationException>(() => AR.ValidateInvoiceForPosting(cm));
            Assert.Throws<System.ApplicationException>(() => AR.ValidateInvoiceForPosting(c));
        }

        [Fact]
        public void BlankAliasStopsTheCustomerSaveAndCreditCheckRules() {
            CoARCustomer c = AR.CreateCustomer();
            c.CustomerNumber = "ARC110";
            c.Aliases = new List<string> { "Good", " " };
            Assert.Throws<DG.EA.BL.domain.exceptions.FailedPreConditionException>(() => AR.UpdateCustomer(c.CustomerID, c));
            Assert.Equal(DG.DB.Utils.Basic.IDNull, CoARCustomer.GetIdForNumber("ARC110"));

            CoARCustomer unlimited = NewCustomer("ARC111", -1);
            Assert.True(AR.CreditCheck(unlimited.CustomerID, 1000000));
            Assert.Throws<System.ApplicationException>(() => AR.CreditCheck(999999, 1));
        }

        [Fact]
        public void FinanceChargesKeepToMinimumAndMaximumAndSkipCustomersWithout() {
            var customers = new List<CoARCustomer>();
            foreach (var (number, amount, charge) in new[] { ("ARC410", 50, true), ("ARC411", 500, false), ("ARC412", 5000, true) }) {
                CoARCustomer c = NewCustomer(number, 0);
                c.DoFinCharges = charge;
                AR.UpdateCustomer(c.CustomerID, c);
                CoARInvoice inv = NewInvoice(c, "I", amount);
                inv.TransDate = inv.DueDate = System.DateTime.Today.AddMonths(-2);
                inv.Save();
                customers.Add(c);
            }
            CoARQFinCharge q = AR.QFinCharge;
            q.AnnualRate = 0.12;
            q.StartDate = System.DateTime.Today.AddMonths(-1).AddDays(1);
            q.CutoffDate = System.DateTime.Today;
            q.MinCharge = 2;
            q.MaxCharge = 20;
            q.UseAvgDailyBalanceMethod = false;
            var range = new ProgressIndicatorUtils.StepBatch { StepStartRecordID = customers[0].CustomerID, StepEndRecordID = customers[2].CustomerID };
            AR.CalcFinCharges(q, new List<ProgressIndicatorUtils.StepBatch> { range }, null);
            q.RefreshDetails();
            Assert.Equal(2, q.Details.Count);
            // Details are indexed by the customer ID as a string.
            Assert.Equal((currency)2, q.Details[customers[0].CustomerID.ToString()].Amount);
            Assert.Equal((currency)20, q.Details[customers[2].CustomerID.ToString()].Amount);
        }

        [Fact]
        public void InvoiceTaxIsPostedAndReadBack() {
            CoSh sh = CoConnection.Instance.SH;
            CoShTaxAuthority a = sh.CreateTaxAuthority();
            a.TaxAuthority = "ART-A";
            a.Description = "AR state tax";
            a.Rate = 0.05;
            a.Active = true;
            a.LiabilityGLID = Account("2300", 10);
            a.Details.Add(new CoSHTaxAuthorityTaxFlag { TaxFlagID = 2 });
            a.Save();
            CoShTaxCode code = sh.CreateTaxCode();
            code.TaxCode = "ART";
            code.Description = "AR tax code";
            code.Active = true;
            code.Details.Add(a);

            CoARCustomer c = NewCustomer("ARC220", 0);
            CoARInvoice inv = NewInvoice(c, "I", 200);
            inv.TaxCodeID = code.Save();
            inv.Taxable = inv.Details[0].Taxable = true;
            inv.Details[0].TaxFlag = 1;
            // Tax details for the invoice's tax codes are loaded onto the invoice before CalcTax
            // is called.
            inv.TaxDetails = sh.GetTaxDetailsForMultipleTaxCodes(inv.GetTaxCodeIDString());
            Assert.Equal((currency)10, TaxEngine.CalcTax(inv));
            int id = inv.Save();

            Assert.Equal(210, Connection.GetSingleDBValueDouble("Due", "ARInvoices", "InvoiceID = " + id));
            Assert.Equal(-10, Connection.GetSingleDBValueDouble("Balance", "GLAccounts", "AccountID = " + a.LiabilityGLID));
            CoShTaxDetails taxes = AR.GetInvoiceTaxDetails(id);
            Assert.Equal(1, taxes.Count);
            Assert.Equal(a.LiabilityGLID, taxes[0].LiabilityGLID);
        }

        [Fact]
        public void OnlyAnUnpaidInvoiceIsVoidedAndOnlyOnce() {
            CoARCustomer c = NewCustomer("ARC230", 0);
            int paid = NewInvoice(c, "I", 80).Save(), open = NewInvoice(c, "I", 30).Save();
            AR.PostReceipt(NewReceipt(c, 80, paid));
            string number = "", type = "", message = "";
            int typeID = 0;
            CoARInvoice inv = AR.CreateInvoice();
            Assert.False(inv.IsVoidable(paid, false, ref number, ref type, ref typeID, ref message));
            Assert.Contains("80", message);

            // message is a ref parameter, so it is cleared to keep the text from the refused call
            // out of the next check.
            message = "";
            Assert.True(inv.IsVoidable(open, false, ref number, ref type, ref typeID, ref message));
            inv.Load(open);
            int voidID = inv.Void(0, System.DateTime.Today);
            Assert.Equal(voidID, Connection.GetSingleDBValueInt("VoidID", "ARInvoices", "InvoiceID = " + open));
            Assert.Equal((currency)0, Connection.GetSingleDBValueNZCurrency("Invoices", "ARCustomers", "CustomerID = " + c.CustomerID));
            Assert.False(inv.IsVoidable(open, false, ref number, ref type, ref typeID, ref message));
        }

        [Fact]
        public void AProposalLoadsItsReportDefinitionsWithTheirExportFormats() {
            Connection.Execute("INSERT INTO RPReportDefinitions (ReportDefinition, Description) VALUES ('ARPROP', 'Proposal layout')");
            int def = Connection.GetSingleDBValueInt("ReportDefinitionID", "RPReportDefinitions", "ReportDefinition = 'ARPROP'");
            Connection.Execute("INSERT INTO SHCrystalExportFormats (CrystalExportFormatID, FormatName) VALUES (931, 'PDF')");
            Connection.Execute("INSERT INTO RPReportDefinitionGroups (ReportDefinitionGroup, PrimaryReportDefinitionID) VALUES ('ARPROP', " + def + ")");
            int group = Connection.GetSingleDBValueInt("ReportDefinitionGroupID", "RPReportDefinitionGroups", "ReportDefinitionGroup = 'ARPROP'");
            Connection.Execute("INSERT INTO RPReportDefinitionGroupDetails (ReportDefinitionGroupID, ReportDefinitionID, CrystalExportFormatID) VALUES (" + group + ", " + def + ", 931)");
            Connection.Execute("INSERT INTO SCProposals (ProposalID, ProposalNumber, ReportDefinitionGroupID) VALUES (9301, 'P9301', " + group + ")");

            CoARInvoice inv = AR.CreateInvoice();
            inv.LoadReportDefinitions(9301, true);
            Assert.Equal(def, inv.PrimaryReportDefinitionID);
            Assert.Equal(1, inv.ReportDefinitions.Count);
            Assert.Equal(931, inv.ReportDefinitions[0].CrystalExportFormatID);
            Assert.Equal("PDF", inv.ReportDefinitions[0].FormatName);
        }

        [Fact]
        public void AServiceContractInvoiceIsVoidedAfterLoading() {
            CoARCustomer c = NewCustomer("ARC231", 0);
            CoARInvoice sc = NewInvoice(c, "I", 45);
            sc.Module = "S/C";
            sc.Source = "I";
            sc.PopulateReceivablePayableDistributions(sc);
            int id = sc.Save();
            CoARInvoice inv = AR.CreateInvoice();
            inv.Load(id);
            int voidID = inv.Void(0, System.DateTime.Today);
            Assert.Equal(voidID, Connection.GetSingleDBValueInt("VoidID", "ARInvoices", "InvoiceID = " + id));
            Assert.Equal(0, Connection.GetSingleDBValueDouble("Due", "ARInvoices", "InvoiceID = " + id));
        }

        [Fact]
        public void CustomerSavesHoldsChecksCreditAndDeletes() {
            CoARCustomer c = NewCustomer("ARC100", 500);
            c.Aliases = new List<string> { " Acme ", "ACME", "Acme Two" };
            AR.UpdateCustomer(c.CustomerID, c);
            int id = CoARCustomer.GetIdForNumber("ARC100");
            Assert.Equal(c.CustomerID, id);

            AR.SetCustomerHoldStatus(id, true);
            AR.SetCustomerActiveStatus(id, false);
            var loaded = AR.CreateCustomer();
            loaded.Load(null, id);
            Assert.True(loaded.Hold);
            Assert.False(loaded.Active);
            Assert.Equal(new[] { "Acme", "Acme Two" }, loaded.Aliases);

            Assert.True(AR.CreditCheck(id, 500));
            Assert.False(AR.CreditCheck(id, 501));

            AR.DeleteCustomer(id);
            Assert.Equal(DG.DB.Utils.Basic.IDNull, CoARCustomer.GetIdForNumber("ARC100"));
        }
    }
}
