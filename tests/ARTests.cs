using System.Collections.Generic;
using DG.EA.BL;
using DG.DB;
using DG.DB.Utils;
using DG.Utils;
using Xunit;

namespace DG.EA.Tests {
    [Collection("Company")]
    public class ARTests {
        static CoAR AR => CoConnection.Instance.AR;

        static CoARCustomer NewCustomer(string number, currency creditLimit) {
            CoARCustomer c = AR.CreateCustomer();
            c.CustomerNumber = number;
            c.CustomerName = "Customer " + number;
            c.CreditLimit = creditLimit;
            c.BranchID = Main("GLBranches", "BranchID", "MainBranch");
            c.Active = true;
            AR.UpdateCustomer(c.CustomerID, c);
            return c;
        }

        static int Account(string number, int typeID) {
            int id = CoGLAccount.GetIDForNumber(number);
            if (id != DG.DB.Utils.Basic.IDNull) return id;
            CoGLAccount a = CoConnection.Instance.GL.CreateAccount();
            a.AccountNumber = number;
            a.AccountName = "Account " + number;
            a.AccountTypeID = typeID;
            a.Active = true;
            return CoConnection.Instance.GL.InsertAccount(a);
        }

        static int Main(string table, string key, string flag) =>
            Connection.GetSingleDBValueInt(key, table, flag + " = 1");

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
            inv.BranchID = inv.ARBranchID = Main("GLBranches", "BranchID", "MainBranch");
            CoARInvoiceDetail d = inv.CreateInvoiceDetail();
            d.Description = "Services";
            d.GLID = Account("4000", 16);
            d.Amount = amount;
            d.BranchID = inv.BranchID;
            d.DivisionID = Main("GLDivisions", "DivisionID", "IsMainDivision");
            d.BalanceSheetGroupID = Main("GLBalanceSheetGroups", "BalanceSheetGroupID", "IsMainBalanceSheetGroup");
            inv.Details.Add(d);
            inv.Total = inv.AdjTotal = inv.Due = amount;
            return inv;
        }

        [Fact]
        public void InvoicePostsToCustomerAndGL() {
            CoARCustomer c = NewCustomer("ARC200", 0);
            CoARInvoice inv = NewInvoice(c, "I", 150);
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
            wo.DatePeriod = wo.Period = inv.DatePeriod;
            wo.Save();
            Assert.Equal(0, Connection.GetSingleDBValueDouble("Due", "ARInvoices", "InvoiceID = " + id));
            Assert.Equal((currency)0, Connection.GetSingleDBValueNZCurrency("Invoices", "ARCustomers", "CustomerID = " + c.CustomerID));
            Assert.Throws<DG.Exceptions.InformationalException>(() => AR.WriteOffUncollectableInvoice(id));
        }

        static CoARReceipt NewReceipt(CoARCustomer c, currency amount, params int[] invoiceIDs) {
            CoARReceipt r = AR.CreateReceipt();
            r.ReceiptType = "R";
            r.ReceiptNumber = "(Next)";
            r.CustomerID = c.CustomerID;
            r.TransDate = System.DateTime.Today;
            r.DatePeriod = r.Period = CoConnection.Instance.GL.MakeDatePeriod(AR.GetPostPeriod(), r.TransDate);
            r.Method = "Check";
            r.CheckNumber = "1001";
            r.GLID = Account("1000", 1);
            r.UnappliedGLID = Account("2100", 9);
            r.Amount = amount;
            r.BranchID = Main("GLBranches", "BranchID", "MainBranch");
            r.DivisionID = Main("GLDivisions", "DivisionID", "IsMainDivision");
            r.BalanceSheetGroupID = Main("GLBalanceSheetGroups", "BalanceSheetGroupID", "IsMainBalanceSheetGroup");
            currency remainder = amount;
            foreach (int id in invoiceIDs) {
                CoShDepositDetail d = r.CreateDepositDetail();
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
            int id = AR.PostReceipt(NewReceipt(c, 250, inv));

            Assert.Equal(0, Connection.GetSingleDBValueDouble("Due", "ARInvoices", "InvoiceID = " + inv));
            Assert.Equal(50, Connection.GetSingleDBValueDouble("OpenAmount", "ARReceipts", "ReceiptID = " + id));
            Assert.Equal((currency)50, Connection.GetSingleDBValueNZCurrency("Unapplied", "ARCustomers", "CustomerID = " + c.CustomerID));

            AR.VoidReceipt(id, 0, System.DateTime.Today);
            Assert.Equal(200, Connection.GetSingleDBValueDouble("Due", "ARInvoices", "InvoiceID = " + inv));
            Assert.False(Connection.GetSingleDBValueIsNull("VoidID", "ARReceipts", "ReceiptID = " + id));
            Assert.Equal((currency)0, Connection.GetSingleDBValueNZCurrency("Unapplied", "ARCustomers", "CustomerID = " + c.CustomerID));
            Assert.Equal((currency)200, Connection.GetSingleDBValueNZCurrency("Invoices", "ARCustomers", "CustomerID = " + c.CustomerID));
        }

        [Fact]
        public void FinanceChargesCalculateAndPostAnInvoice() {
            CoARCustomer c = AR.CreateCustomer();
            c.CustomerNumber = "ARC400";
            c.CustomerName = "Late payer";
            c.DoFinCharges = true;
            c.BranchID = Main("GLBranches", "BranchID", "MainBranch");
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
            var range = new ProgressIndicatorUtils.StepBatch { StepStartRecordID = c.CustomerID, StepEndRecordID = c.CustomerID, StepStartDisplayValue = 1, RecordCountInAllSteps = 1 };
            AR.CalcFinCharges(q, new List<ProgressIndicatorUtils.StepBatch> { range }, null);
            q.RefreshDetails();
            Assert.Equal(1, q.Details.Count);
            Assert.Equal((currency)10, q.Details[0].Amount);

            CoARFinCharge fc = AR.FinCharges().Create();
            fc.Details = q.Details;
            fc.AnnualRate = q.AnnualRate;
            fc.StartDate = q.StartDate;
            fc.CutoffDate = q.CutoffDate;
            fc.TransDate = q.CutoffDate;
            fc.DatePeriod = fc.Period = CoConnection.Instance.GL.MakeDatePeriod(AR.GetPostPeriod(), fc.TransDate);
            fc.ARAccountID = Account("1200", 2);
            fc.FCAccountID = Account("4900", 17);
            fc.Save(null);

            Assert.Equal(10, Connection.GetSingleDBValueDouble("Due", "ARInvoices", "Source = 'FC' AND CustomerID = " + c.CustomerID));
            Assert.Equal((currency)1010, Connection.GetSingleDBValueNZCurrency("Invoices", "ARCustomers", "CustomerID = " + c.CustomerID));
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
        public void UnappliedReceiptAppliesLaterToAnInvoice() {
            CoARCustomer c = NewCustomer("ARC310", 0);
            int receipt = AR.PostReceipt(NewReceipt(c, 100));
            int inv = NewInvoice(c, "I", 70).Save();

            CoARReceipt ad = NewReceipt(c, 0, inv);
            ad.ReceiptType = "AD";
            ad.AppliedID = receipt;
            ad.AppliedReceivablePayableID = Connection.GetSingleDBValueInt("ReceivablePayableID", "ARReceipts", "ReceiptID = " + receipt);
            CoShDepositDetail master = ad.CreateDepositDetail();
            master.SetFromARReceipt("AD", receipt, 70, ad.TransDate);
            master.ReceivablePayableApplication.DistributeAmountToDistributions(null);
            ad.Details.Add(master);
            AR.PostReceipt(ad);

            Assert.Equal(0, Connection.GetSingleDBValueDouble("Due", "ARInvoices", "InvoiceID = " + inv));
            Assert.Equal(30, Connection.GetSingleDBValueDouble("OpenAmount", "ARReceipts", "ReceiptID = " + receipt));
            Assert.Equal((currency)30, Connection.GetSingleDBValueNZCurrency("Unapplied", "ARCustomers", "CustomerID = " + c.CustomerID));
            Assert.Equal(-30, Connection.GetSingleDBValueDouble("SUM(Amount)", "GLJournalDetails", "GLID = " + Account("2100", 9) + " AND CustomerID = " + c.CustomerID));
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
