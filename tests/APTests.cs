/*
 * Drives the accounts payable layer against one shared company database. Two helpers create an
 * active vendor and build an unsaved one-line invoice voucher. Each test then takes vendors,
 * vouchers, recurring vouchers, checks and payments through save, post, hold, apply and void.
 * Results are checked through reloaded objects, direct SQL counts and general-ledger account
 * balances. Balance checks compare a reading taken before an action with one taken after it, so
 * amounts already in the shared accounts do not affect them. Membership in the "Company" xUnit
 * collection keeps these tests from running in parallel with other tests in that collection.
 */
using System;
using DG.EA.BL;
using Xunit;
using static DG.EA.Tests.CompanyFixture;

namespace DG.EA.Tests {
    [Collection("Company")]
    public class APTests {
        /// <summary>
        /// Both properties are expression-bodied, so they go through CoConnection.Instance on every
        /// access instead of holding a module of their own.
        /// </summary>
        static CoAP AP => CoConnection.Instance.AP;
        static CoGL GL => CoConnection.Instance.GL;

        /// <summary>
        /// Inserts an active vendor whose name is built from the number ("V-APT2" gives "Vendor
        /// V-APT2") and returns the ID that InsertVendor gives back. Each test passes its own
        /// vendor number.
        /// </summary>
        static int Vendor(string number) {
            CoAPVendor v = AP.CreateVendor();
            v.VendorNumber = number; v.VendorName = "Vendor " + number; v.Active = true;
            return AP.InsertVendor(v);
        }

        /// <summary>
        /// Builds an unsaved A/P voucher of the given type, posted against payable account 2000-AP,
        /// with a single detail line for the full amount on the expense account. Header Amount and
        /// Due are both set to that amount, so the voucher starts fully open. The invoice number
        /// comes from the amount (125 gives "INV-125").
        /// </summary>
        internal static CoAPVoucher Voucher(int vendorID, string type, double amount, int expenseID) {
            CoAPVoucher vo = AP.CreateVoucher();
            CoGLPeriod p = AP.GetPostPeriod();
            vo.Module = "A/P"; vo.VoucherType = type; vo.VendorID = vendorID;
            vo.GLID = Account("2000-AP", 8);
            // TransDate is not set here, so the date period follows whatever date CreateVoucher
            // gave the voucher. MakePostPeriod must come after this line because it takes the date
            // period just computed.
            vo.DatePeriod = GL.MakeDatePeriod(p, vo.TransDate);
            vo.Period = GL.MakePostPeriod(p, vo.DatePeriod);
            vo.Description = "Supplies"; vo.InvoiceNumber = "INV-" + amount;
            CoAPVoucherDetail d = vo.CreateAPVoucherDetail();
            // The double is cast to the database currency type. A negative amount, as passed for a
            // credit memo, gives a negative line.
            d.GLID = expenseID; d.Description = "Paper"; d.Amount = (DG.DB.currency)amount;
            d.BranchID = vo.BranchID; d.DivisionID = GL.Divisions.MainDivisionID;
            d.BalanceSheetGroupID = GL.BalanceSheetGroups.MainBalanceSheetGroupID;
            vo.Details.Add(d);
            vo.Amount = (DG.DB.currency)amount; vo.Due = vo.Amount;
            return vo;
        }

        /// <summary>
        /// Fetches the account by ID and converts its currency balance to double, so tests can
        /// compare before and after values with plain arithmetic.
        /// </summary>
        static double Balance(int id) => (double)CoGLAccounts.GetFromID(id).Balance;

        [Fact]
        public void VendorWithOrderTosSavesLoadsAndDeletes() {
            CoAPVendor v = AP.CreateVendor();
            v.VendorNumber = "V-APT1"; v.VendorName = "Acme Supply"; v.City = "Springfield"; v.Active = true;
            CoAPOrderTo ot = v.OrderTos.Create();
            ot.OrderTo = "MAIN"; ot.City = "Shelbyville"; ot.Preferred = true;
            v.OrderTos.Add(ot);
            int id = AP.InsertVendor(v);
            Assert.Equal(id, CoAPVendor.GetIDForNumber("V-APT1"));
            CoAPVendor loaded = AP.Vendors[id];
            Assert.Equal("Acme Supply", loaded.VendorName);
            Assert.Equal(1, loaded.OrderTos.Count);
            // The order-to ID exists only after the insert, so it is taken from the loaded vendor
            // and then fetched on its own through GetOrderTo.
            int otID = loaded.OrderTos[0].OrderToID;
            Assert.True(AP.GetOrderTo(otID).Preferred);
            loaded.VendorName = "Acme Supply Co";
            AP.UpdateVendor(id, loaded);
            Assert.Equal("Acme Supply Co", AP.Vendors[id].VendorName);
            AP.DeleteVendor(id);
            Assert.Null(AP.Vendors[id]);
        }

        [Fact]
        public void VendorSavedWithoutReadingItsOrderTosKeepsThem() {
            CoAPVendor v = AP.CreateVendor();
            v.VendorNumber = "V-APT13"; v.VendorName = "Order-to kept"; v.Active = true;
            CoAPOrderTo ot = v.OrderTos.Create(); ot.OrderTo = "MAIN"; v.OrderTos.Add(ot);
            int id = AP.InsertVendor(v);
            CoAPVendor loaded = AP.Vendors[id];
            loaded.VendorName = "Order-to still kept";
            AP.UpdateVendor(id, loaded);
            Assert.Equal(1, DG.DB.Connection.GetSingleDBValueInt("SELECT COUNT(*) FROM APOrderTos WHERE VendorID = " + id));
        }
    
        [Fact]
        public void VoucherSavePostsHoldsAndVoids() {
            int vendorID = Vendor("V-APT2"), expense = Account("6100-AP", 19), payable = Account("2000-AP", 8);
            double before = Balance(expense), apBefore = Balance(payable);
            CoAPVoucher vo = Voucher(vendorID, "I", 125, expense);
            int id = vo.Save();
            Assert.Equal(before + 125, Balance(expense));
            Assert.Equal(apBefore - 125, Balance(payable));
            var loaded = new CoAPVoucher();
            loaded.Load(id);
            Assert.Equal(125, (double)loaded.Due);
            Assert.Equal("Paper", Assert.Single(loaded.Details).Description);
            // Hold code 3 is only written and read back; the test checks just that OnHoldCodeID
            // holds the value after a reload.
            AP.OnHoldSetAPInvoice(id, 3);
            loaded.Load(id);
            Assert.Equal(3, loaded.OnHoldCodeID);
            // Void runs on a fresh instance, given the voucher ID and the period the voucher was
            // saved under, so it works from the ID and not from a loaded object.
            new CoAPVoucher().Void(id, vo.Period, DateTime.Today, "Duplicate");
            Assert.Equal(before, Balance(expense));
            loaded.Load(id);
            Assert.True(loaded.IsVoided);
        }
    
        [Fact]
        public void VoucherPayableSavedAgainKeepsOneScheduleRowPerPayment() {
            CoAPVoucher vo = Voucher(Vendor("V-APT16"), "I", 80, Account("6100-AP", 19));
            vo.Save();
            var rp = new CoARAPReceivablePayable();
            rp.Load(vo.ReceivablePayableID, CoARAPReceivablePayable.enumBaseTypeID.btAPVoucher);
            Assert.Single(rp.Schedule.Payments);
            rp.Save();
            Assert.Equal(1, DG.DB.Connection.GetSingleDBValueInt("SELECT COUNT(*) FROM ARAPSchedule WHERE ReceivablePayableID = " + vo.ReceivablePayableID));
        }

        [Fact]
        public void RecurringVoucherPostsAndMovesToItsNextDate() {
            int vendorID = Vendor("V-APT3"), expense = Account("6200-AP", 19);
            DateTime first = DateTime.Today.AddDays(-1);
            CoAPVoucherRecurring r = AP.CreateVoucherRecurring();
            r.Module = "A/P"; r.VoucherType = "I"; r.VendorID = vendorID; r.GLID = Account("2000-AP", 8);
            r.RecurringVoucherNumber = "RV-APT3"; r.InvoiceNumber = "RENT"; r.Description = "Rent"; r.Amount = 900; r.TransactionTypeID = 40;
            // TargetDay is set to the day of the first date, matching the expected next date of
            // first.AddMonths(1).
            r.NextDate = first; r.TargetDay = first.Day;
            // A new billing cycle of one month serves as the posting cycle; this is the step that
            // NextDate advances by.
            r.PostingCycleID = CoConnection.Instance.SC.InsertBillingCycle(new CoSCBillingCycle { BillingCycle = "MONTHLY-AP", Months = 1 });
            CoAPVoucherRecurringDetail d = r.CreateAPVoucherRecurringDetail();
            d.GLID = expense; d.Description = "Office rent"; d.Amount = 900; d.BranchID = r.BranchID; d.DivisionID = GL.Divisions.MainDivisionID;
            r.Details.Add(d);
            int id = r.Save();
            double before = Balance(expense);
            var poster = AP.CreateVoucherRecurring();
            // RetrieveList gathers what is due as of the given date, and PostEntries then posts it
            // using the current post period. Each posting below calls the two in that order.
            poster.RetrieveList(DateTime.Today);
            poster.PostEntries(DateTime.Today, AP.GetPostPeriod().Period);
            Assert.Equal(before + 900, Balance(expense));
            Assert.Equal(1, DG.DB.Connection.GetSingleDBValueInt("SELECT COUNT(*) FROM APVouchers WHERE VendorID = " + vendorID + " AND InvoiceNumber = 'RENT'"));
            var loaded = new CoAPVoucherRecurring();
            loaded.Load(id, false);
            Assert.Equal(first.AddMonths(1), loaded.NextDate);

            // Not due again before its next date; when due, its invoice number is set apart from the last one.
            poster.RetrieveList(DateTime.Today);
            // APQVouchers is read directly: zero rows for this recurring voucher means the
            // retrieval as of today queued nothing.
            Assert.Equal(0, DG.DB.Connection.GetSingleDBValueInt("SELECT COUNT(*) FROM APQVouchers WHERE RecurringVoucherID = " + id));
            // Retrieval and posting both use the stored NextDate, so the second posting falls on
            // the date the first one moved it to.
            poster.RetrieveList(loaded.NextDate);
            poster.PostEntries(loaded.NextDate, AP.GetPostPeriod().Period);
            Assert.Equal(1, DG.DB.Connection.GetSingleDBValueInt("SELECT COUNT(*) FROM APVouchers WHERE VendorID = " + vendorID + " AND InvoiceNumber = 'RENT-1'"));
            // Removes the recurring voucher by ID after both postings.
            CoAPVoucherRecurring.Delete(id);
        }

        [Fact]
        public void RecurringVoucherFoundByNumberKeepsItsTransactionTypeWhenSavedAgain() {
            CoAPVoucherRecurring r = AP.CreateVoucherRecurring();
            r.Module = "A/P"; r.VoucherType = "I"; r.VendorID = Vendor("V-APT12"); r.GLID = Account("2000-AP", 8);
            r.RecurringVoucherNumber = "RV-APT12"; r.InvoiceNumber = "LEASE"; r.Description = "Lease"; r.Amount = 300; r.TransactionTypeID = 40;
            CoAPVoucherRecurringDetail d = r.CreateAPVoucherRecurringDetail();
            d.GLID = Account("6200-AP", 19); d.Description = "Copier lease"; d.Amount = 300; d.BranchID = r.BranchID; d.DivisionID = GL.Divisions.MainDivisionID;
            r.Details.Add(d);
            int id = r.Save();
            Assert.Equal(id, CoAPVoucherRecurring.GetIDForNumber("RV-APT12"));
            var loaded = new CoAPVoucherRecurring();
            loaded.Load(id, false);
            loaded.Save();
            Assert.Equal(40, DG.DB.Connection.GetSingleDBValueInt("TransactionTypeID", "APVouchersRecurring", "RecurringVoucherID = " + id));
            CoAPVoucherRecurring.Delete(id);
        }

        [Fact]
        public void CheckPaysVoucherAndVoidRestoresIt() {
            int vendorID = Vendor("V-APT4"), expense = Account("6300-AP", 19), payable = Account("2000-AP", 8), cash = Account("1000-AP", 1);
            int voucherID = Voucher(vendorID, "I", 200, expense).Save();
            double cashBefore = Balance(cash), apBefore = Balance(payable);
            CoGLPeriod p = AP.GetPostPeriod();
            // These two periods feed both PostToPayment and VoidPayment, which take them in
            // opposite order: date period before post period for the first, post period before
            // date period for the second.
            int dp = GL.MakeDatePeriod(p, DateTime.Today), period = GL.MakePostPeriod(p, dp);

            CoAPCheck c = AP.CreateCheck();
            c.VendorID = vendorID; c.Name = "Vendor V-APT4"; c.UnappliedGLID = payable;
            c.BranchID = GL.Branches.DefaultBranchID; c.DivisionID = GL.Divisions.MainDivisionID;
            c.BalanceSheetGroupID = GL.BalanceSheetGroups.MainBalanceSheetGroupID;
            // The out value reports a hold code, as the check-run test shows; it is not used here.
            c.LoadInvoice(voucherID, 0, 0, DateTime.Today, out int hold);
            Assert.Equal(200, (double)c.Amount);
            int checkID = c.Save();
            // A fresh check object posts the saved check by its ID into a payment drawn on the
            // cash account, and returns the payment ID that the void needs.
            int paymentID = AP.CreateCheck().PostToPayment(checkID, DateTime.Today, dp, period, "1001", cash, GL.BalanceSheetGroups.MainBalanceSheetGroupID, "");
            Assert.Equal(cashBefore - 200, Balance(cash));
            Assert.Equal(apBefore + 200, Balance(payable));
            var vo = new CoAPVoucher(); vo.Load(voucherID);
            Assert.Equal(0, (double)vo.Due);

            AP.VoidPayment(paymentID, DateTime.Today, period, dp, "wrong vendor");
            Assert.Equal(cashBefore, Balance(cash));
            vo.Load(voucherID);
            Assert.Equal(200, (double)vo.Due);
        }
    
        [Fact]
        public void CheckLoadedAndSavedAgainKeepsItsBalanceSheetGroup() {
            CoAPCheck c = AP.CreateCheck();
            c.VendorID = Vendor("V-APT14"); c.UnappliedGLID = Account("2000-AP", 8); c.Amount = 25; c.Unapplied = 25;
            c.BranchID = GL.Branches.DefaultBranchID; c.DivisionID = GL.Divisions.MainDivisionID;
            c.BalanceSheetGroupID = GL.BalanceSheetGroups.MainBalanceSheetGroupID;
            int checkID = c.Save();
            CoAPCheck loaded = AP.CreateCheck();
            loaded.Load(checkID);
            loaded.Save();
            Assert.Equal(GL.BalanceSheetGroups.MainBalanceSheetGroupID, DG.DB.Connection.GetSingleDBValueInt("BalanceSheetGroupID", "APChecks", "CheckID = " + checkID));
        }

        [Fact]
        public void QueuedCheckLoadedInMasterModeReadsItsQueuedApplications() {
            int vendorID = Vendor("V-APT15");
            // A voucher ahead of the paid one keeps the queued IDs apart from the posted ones they are compared with.
            Voucher(vendorID, "I", 15, Account("6300-AP", 19)).Save();
            int voucherID = Voucher(vendorID, "I", 60, Account("6300-AP", 19)).Save();
            CoAPCheck c = AP.CreateCheck();
            c.VendorID = vendorID; c.UnappliedGLID = Account("2000-AP", 8);
            c.BranchID = GL.Branches.DefaultBranchID; c.DivisionID = GL.Divisions.MainDivisionID;
            c.LoadInvoice(voucherID, 0, 0, DateTime.Today, out int hold);
            c.Save();
            var rp = new CoARAPReceivablePayable { QMode = true };
            rp.Load(c.ReceivablePayableID, CoARAPReceivablePayable.enumBaseTypeID.btAPPayment, false, true);
            CoARAPReceivablePayableApplication app = Assert.Single(rp.Applications);
            Assert.Equal(voucherID, app.ApplyToID);
            Assert.Equal(60, (double)app.Amount);
        }

        [Fact]
        public void CheckOfTwoVouchersHasTheirSum() {
            int vendorID = Vendor("V-APT11"), expense = Account("6300-AP", 19);
            CoAPCheck c = AP.CreateCheck();
            c.LoadInvoice(Voucher(vendorID, "I", 30, expense).Save(), 0, 0, DateTime.Today, out int hold);
            c.LoadInvoice(Voucher(vendorID, "I", 45, expense).Save(), 0, 0, DateTime.Today, out hold);
            Assert.Equal(75, (double)c.Amount);
        }

        [Fact]
        public void PostPaymentChecksTypeAndApplyDepositAndKeepsPrepaymentOpen() {
            int vendorID = Vendor("V-APT5"), cash = Account("1000-AP", 1), payable = Account("2000-AP", 8);
            CoGLPeriod p = AP.GetPostPeriod();
            CoAPPayment pay = AP.CreatePayment(privilix.mivonex.common.Currency.OperatingCurrency);
            pay.PaymentNumber = "(Next)"; pay.VendorID = vendorID; pay.TransDate = DateTime.Today; pay.Method = "CH"; pay.CheckNumber = "1002";
            pay.DatePeriod = GL.MakeDatePeriod(p, pay.TransDate); pay.Period = GL.MakePostPeriod(p, pay.DatePeriod);
            pay.GLID = cash; pay.UnappliedGLID = payable; pay.Amount = 50;
            pay.BranchID = GL.Branches.DefaultBranchID; pay.DivisionID = GL.Divisions.MainDivisionID;
            pay.BalanceSheetGroupID = GL.BalanceSheetGroups.MainBalanceSheetGroupID;

            pay.PaymentType = "X";
            Assert.Throws<ApplicationException>(() => AP.PostPayment(pay));
            pay.PaymentType = "AD";
            Assert.Contains("zero amount", Assert.Throws<DG.Exceptions.InformationalException>(() => AP.PostPayment(pay)).Message);
            pay.Amount = 0;
            Assert.Contains("payment number", Assert.Throws<DG.Exceptions.InformationalException>(() => AP.PostPayment(pay)).Message);

            // Only the type and amount are put back; the refused attempts above left the object
            // postable.
            pay.PaymentType = "P"; pay.Amount = 50;
            double cashBefore = Balance(cash), apBefore = Balance(payable);
            int id = AP.PostPayment(pay);
            Assert.Equal(50, DG.DB.Connection.GetSingleDBValueDouble("OpenAmount", "APPayments", "PaymentID = " + id));
            Assert.Equal(cashBefore - 50, Balance(cash));
            Assert.Equal(apBefore + 50, Balance(payable));
        }

        [Fact]
        public void VoucherSaveRejectsBadTypeModuleAndOtherVendorsApplyTo() {
            int v1 = Vendor("V-APT6"), v2 = Vendor("V-APT7"), expense = Account("6100-AP", 19);
            int invoiceID = Voucher(v1, "I", 80, expense).Save();
            Assert.Throws<ApplicationException>(() => Voucher(v1, "ZZ", 10, expense).Save());
            CoAPVoucher bad = Voucher(v1, "I", 10, expense); bad.Module = "G/L";
            Assert.Throws<ApplicationException>(() => bad.Save());
            CoAPVoucher memo = Voucher(v2, "CM", -10, expense); memo.ApplyToID = invoiceID;
            Assert.Contains("vendors", Assert.Throws<DG.Exceptions.InformationalException>(() => memo.Save()).Message);
        }

        [Fact]
        public void VendorWithTwoPreferredOrderTosIsNotSaved() {
            CoAPVendor v = AP.CreateVendor();
            v.VendorNumber = "V-APT8"; v.VendorName = "Two prefs";
            foreach (string name in new[] { "A", "B" }) {
                CoAPOrderTo ot = v.OrderTos.Create(); ot.OrderTo = name; ot.Preferred = true; v.OrderTos.Add(ot);
            }
            Assert.Throws<DG.Exceptions.InformationalException>(() => AP.InsertVendor(v));
            Assert.Equal(0, v.VendorID);
            Assert.Equal(DG.DB.Utils.Basic.IDNull, CoAPVendor.GetIDForNumber("V-APT8"));
        }

        [Fact]
        public void CheckRunTakesTermDiscountAndSkipsHeldVouchers() {
            int vendorID = Vendor("V-APT9"), expense = Account("6600-AP", 19), payable = Account("2000-AP", 8), cash = Account("1000-AP", 1), discount = Account("4900-AP", 17);
            DG.DB.Utils.Core.SetRegValueEZInt(DG.DB.Utils.Core.REG_SUBKEY_ENUM.REG_SUBKEY_AP_GLOBALS, "APTermDiscountGLID", discount);
            CoAPVoucher vo = Voucher(vendorID, "I", 500, expense);
            vo.TermDiscountRate = 0.02; vo.TermDiscountDate = DateTime.Today.AddDays(10);
            int voucherID = vo.Save();
            int held = Voucher(vendorID, "I", 70, expense).Save();
            AP.OnHoldSetAPInvoice(held, 2);

            CoAPCheck run = AP.CreateCheck();
            run.LoadInvoicesDueForVendor(vendorID, DateTime.Today);
            // A check run for the vendor finds only the 500 voucher, with a discount of 500 × 0.02
            // = 10. The held voucher is left out.
            Assert.Equal(10, (double)Assert.Single(run.ReceivablePayable.Applications).TermDiscount);
            // Loading the held voucher by hand reports its hold code 2 through the out value and
            // adds no application.
            run.LoadInvoice(held, discount, 0, DateTime.Today, out int hold);
            Assert.Equal(2, hold);
            Assert.Single(run.ReceivablePayable.Applications);

            // The check pays 490 and clears the 500 owed; voiding it puts all three accounts back.
            double apBefore = Balance(payable), cashBefore = Balance(cash), discountBefore = Balance(discount);
            CoAPCheck c = AP.CreateCheck();
            c.VendorID = vendorID; c.UnappliedGLID = payable; c.BranchID = GL.Branches.DefaultBranchID; c.DivisionID = GL.Divisions.MainDivisionID;
            c.LoadInvoice(voucherID, discount, 0, DateTime.Today, out hold);
            // The check amount is the 500 owed less the 10 discount. Cash 490 and discount 10
            // together make up the 500 debit to payable asserted below.
            Assert.Equal(490, (double)c.Amount);
            CoGLPeriod p = AP.GetPostPeriod();
            int dp = GL.MakeDatePeriod(p, DateTime.Today), period = GL.MakePostPeriod(p, dp);
            // c.Save() is evaluated as an argument first, so the newly saved check ID is what
            // PostToPayment receives.
            int paymentID = c.PostToPayment(c.Save(), DateTime.Today, dp, period, "1003", cash, GL.BalanceSheetGroups.MainBalanceSheetGroupID, "");
            Assert.Equal(apBefore + 500, Balance(payable));
            Assert.Equal(cashBefore - 490, Balance(cash));
            Assert.Equal(discountBefore - 10, Balance(discount));
            AP.VoidPayment(paymentID, DateTime.Today, period, dp, "Reissue");
            Assert.Equal(apBefore, Balance(payable));
            Assert.Equal(cashBefore, Balance(cash));
            Assert.Equal(discountBefore, Balance(discount));
        }

        /// <summary>
        /// Builds an unposted payment of the given type dated today, numbered "(Next)". Its GLID is
        /// 1000-AP and its unapplied account is 1300-AP, so a prepayment's open amount shows on
        /// 1300-AP.
        /// </summary>
        static CoAPPayment Payment(int vendorID, string type, double amount) {
            CoGLPeriod p = AP.GetPostPeriod();
            CoAPPayment pay = AP.CreatePayment(privilix.mivonex.common.Currency.OperatingCurrency);
            pay.PaymentType = type; pay.PaymentNumber = "(Next)"; pay.VendorID = vendorID; pay.TransDate = DateTime.Today; pay.Method = "CH";
            pay.DatePeriod = GL.MakeDatePeriod(p, pay.TransDate); pay.Period = GL.MakePostPeriod(p, pay.DatePeriod);
            pay.GLID = Account("1000-AP", 1); pay.UnappliedGLID = Account("1300-AP", 4); pay.Amount = (DG.DB.currency)amount;
            pay.BranchID = GL.Branches.DefaultBranchID; pay.DivisionID = GL.Divisions.MainDivisionID;
            pay.BalanceSheetGroupID = GL.BalanceSheetGroups.MainBalanceSheetGroupID;
            return pay;
        }

        [Fact]
        public void PrepaymentAppliesLaterToAVoucher() {
            int vendorID = Vendor("V-APT10"), expense = Account("6100-AP", 19);
            int prepID = AP.PostPayment(Payment(vendorID, "P", 50));
            int voucherID = Voucher(vendorID, "I", 50, expense).Save();
            CoAPPayment ad = Payment(vendorID, "AD", 0);
            ad.AppliedID = prepID;
            // PostPayment returns only the payment ID, so the prepayment's receivable/payable ID
            // is read from APPayments.
            ad.AppliedReceivablePayableID = DG.DB.Connection.GetSingleDBValueInt("ReceivablePayableID", "APPayments", "PaymentID = " + prepID);
            CoShDepositDetail d = ad.CreateDepositDetail();
            d.SetFromAPVoucher("AD", 50, 50, voucherID, ad.TransDate);
            // Each application spreads its amount over its distributions before its detail joins
            // the payment.
            d.ReceivablePayableApplication.DistributeAmountToDistributions(null);
            ad.Details.Add(d);
            CoShDepositDetail master = ad.CreateDepositDetail();
            master.SetFromAPPayment("AD", prepID, -50, ad.TransDate);
            master.ReceivablePayableApplication.DistributeAmountToDistributions(null);
            ad.Details.Add(master);
            double prepaid = Balance(Account("1300-AP", 4)), cash = Balance(Account("1000-AP", 1));
            int adID = AP.PostPayment(ad);
            Assert.Equal(prepaid - 50, Balance(Account("1300-AP", 4)));
            Assert.Equal(cash, Balance(Account("1000-AP", 1)));
            Assert.Equal(0, DG.DB.Connection.GetSingleDBValueDouble("Due", "APVouchers", "VoucherID = " + voucherID));
            Assert.Equal(0, DG.DB.Connection.GetSingleDBValueDouble("OpenAmount", "APPayments", "PaymentID = " + prepID));

            // Voiding the application gives the voucher and the prepayment their open amounts back.
            AP.VoidPayment(adID, DateTime.Today, ad.Period, ad.DatePeriod, "Wrong voucher");
            Assert.Equal(50, DG.DB.Connection.GetSingleDBValueDouble("Due", "APVouchers", "VoucherID = " + voucherID));
            Assert.Equal(prepaid, Balance(Account("1300-AP", 4)));
        }
    }
}
