/*
 * Drives the general ledger through CoConnection.Instance.GL: chart codes, journals, periods, year
 * close, budgets, recurring entries, intercompany balancing, fixed-asset depreciation and
 * foreign-currency payments. Helpers build accounts, balanced two-line journals and assets, so
 * each test sets up only what it checks, and balances are read back from the account records after
 * posting. Tests that need multiple balance sheets switch that registry value on, replace
 * CoConnection.Instance.GL, and undo both in finally so later tests see the value off. Account
 * numbers carry a suffix per test because all tests share one company database.
 */
using System;
using DG.DB;
using DG.DB.Utils;
using DG.EA.BL;
using DG.Utils;
using Xunit;

namespace DG.EA.Tests {
    [Collection("Company")]
    public class GLTests {
        /// <summary>
        /// Read on each access, so after a test assigns a new CoGL to CoConnection.Instance.GL this
        /// property returns the new one.
        /// </summary>
        static CoGL GL => CoConnection.Instance.GL;

        /// <summary>
        /// Inserts an account named after its number and returns the ID from InsertAccount; unlike
        /// CompanyFixture.Account it does not look the number up first, so each number should be
        /// used only once.
        /// </summary>
        static int NewAccount(string number, int typeID) {
            CoGLAccount a = GL.CreateAccount();
            a.AccountNumber = number; a.AccountName = "Account " + number; a.AccountTypeID = typeID;
            return GL.InsertAccount(a);
        }

        /// <summary>
        /// Builds an unposted journal dated today in the main balance sheet group. The date period
        /// comes from today, and the post period is derived from it under the current period's past
        /// and future rules.
        /// </summary>
        static CoGLJournal NewJournal(int debitID, int creditID, double amount) {
            CoGLJournal j = GL.CreateJournal();
            CoGLPeriod p = GL.GetPostPeriod();
            j.TransDate = DateTime.Today;
            j.DatePeriod = GL.MakeDatePeriod(p, j.TransDate);
            j.Period = GL.MakePostPeriod(p, j.DatePeriod);
            j.Description = "Test entry";
            // One line per pair: NewJournal(cash, sales, 250) gives +250 on cash and -250 on
            // sales, so the journal nets to zero.
            foreach (var (id, amt) in new[] { (debitID, amount), (creditID, -amount) }) {
                CoGLJournalDetail d = j.CreateJournalDetail();
                d.GLID = id; d.Description = "Line"; d.Amount = (currency)amt;
                d.BalanceSheetGroupID = GL.BalanceSheetGroups.MainBalanceSheetGroupID;
                j.Details.Add(d);
            }
            return j;
        }

        /// <summary>
        /// Looks the account up by ID and converts its currency Balance to double, so asserts can
        /// compare against numeric literals.
        /// </summary>
        static double Balance(int id) => (double)CoGLAccounts.GetFromID(id).Balance;

        /// <summary>
        /// Opens a transaction on the main connection, then reads through a separate look-up
        /// connection an account inserted before the transaction began, checking that both reach
        /// the same company database.
        /// </summary>
        [Fact]
        public void LookUpConnectionReadsTheCompanyBesideTheLogin() {
            int id = NewAccount("1015-T", 1);
            bool started = false;
            Connection.BeginTrans("LookUp", ref started);
            ConnectionClass lookUp = CoConnection.Instance.CreateLookUpConnection();
            try {
                var cmd = lookUp.DbConnection.CreateCommand();
                cmd.CommandText = "SELECT AccountNumber FROM GLAccounts WHERE AccountID = " + id;
                Assert.Equal("1015-T", cmd.ExecuteScalar());
            } finally {
                lookUp.CloseConnection();
                Connection.RollbackTrans("LookUp", started);
            }
        }

        /// <summary>
        /// Creates one of each chart code, reads each back by number, builds a balance sheet group
        /// that links the new branch and division, then deletes them all and checks the lookups
        /// return Basic.IDNull.
        /// </summary>
        [Fact]
        public void ChartOfAccounts() {
            int id = NewAccount("1010-T", 1);
            Assert.Equal(id, CoGLAccounts.GetIDForNumber("1010-T"));
            Assert.Equal("Account 1010-T", GL.Accounts[id].AccountName);

            var division = new CoGLDivision { DivisionNumber = "D100", DivisionName = "North" };
            int divisionID = division.Save();
            var div = new CoGLDivision();
            div.Load(CoGLDivision.GetIDForNumber("D100"));
            Assert.Equal((divisionID, "North"), (div.DivisionID, div.DivisionName));

            CoGLBranch b = GL.CreateBranch();
            b.BranchNumber = "BR-T"; b.BranchName = "Branch T";
            int branchID = b.Save();
            Assert.Equal(branchID, CoGLBranch.GetIDForNumber("BR-T"));
            Assert.Equal("Branch T", GL.Branches.GetBranchName(branchID));

            var dept = new CoGLDept();
            // The department is loaded with Basic.IDNull before its fields are set, and the Save
            // that follows inserts a new one.
            dept.Load(Basic.IDNull);
            dept.DeptNumber = "DP-T"; dept.DeptName = "Dept T";
            int deptID = dept.Save();
            Assert.Equal(deptID, CoGLDept.GetIDForNumber("DP-T"));

            CoGLBalanceSheetGroup g = GL.BalanceSheetGroups.Create();
            g.BalanceSheetGroupNumber = "BSG-T"; g.BalanceSheetGroupName = "Group T";
            g.GLReceivableAccountID = id; g.GLPayableAccountID = id;
            g.Details.Add(new CoGLBalanceSheetGroupDetail { BranchID = branchID, DivisionID = divisionID });
            int groupID = g.Save();
            var loaded = new CoGLBalanceSheetGroup();
            // After reloading the group, the receivable account number and the detail's branch
            // number are expected to be filled in from the IDs stored on it.
            loaded.Load(false, groupID);
            Assert.Equal("1010-T", loaded.GLReceivableAccountNumber);
            Assert.Equal("BR-T", Assert.Single(loaded.Details).BranchNumber);

            // The account is deleted while the group still names it; the group itself is deleted
            // last.
            GL.Accounts.Delete(id);
            Assert.Equal(Basic.IDNull, CoGLAccounts.GetIDForNumber("1010-T"));
            div.Delete(divisionID);
            CoGLDept.Delete(deptID);
            CoGLBranch.Delete(branchID);
            loaded.Delete(groupID);
            Assert.Equal((Basic.IDNull, Basic.IDNull, Basic.IDNull), (CoGLDivision.GetIDForNumber("D100"), CoGLDept.GetIDForNumber("DP-T"), CoGLBranch.GetIDForNumber("BR-T")));
            Assert.Equal(0, Connection.GetSingleDBValueInt("COUNT(*)", "GLBalanceSheetGroups", "BalanceSheetGroupID = " + groupID));
        }

        [Fact]
        public void JournalPostVoidAndCorrect() {
            int cash = NewAccount("1000-J", 1), sales = NewAccount("4000-J", 16);
            CoGLJournal j = NewJournal(cash, sales, 250);
            int id = GL.PostJournal(j);
            Assert.Equal(250, Balance(cash));
            var loaded = new CoGLJournal();
            loaded.Load(false, id);
            Assert.Equal(2, loaded.Details.Count);
            Assert.Equal("1000-J", loaded.Details[0].AcctNumber);

            CoGLJournal fix = NewJournal(cash, sales, 200);
            // PostCorrecting marks the original journal Void and posts the correcting entry, so
            // cash shows 200 rather than 250 + 200 = 450.
            int fixID = GL.PostCorrecting(id, j.Period, fix, Basic.DateNull, j.DatePeriod);
            Assert.Equal(200, Balance(cash));
            Assert.True(Connection.GetSingleDBValueBool("Void", "GLJournal", "JournalID = " + id));

            // Voiding the correcting entry leaves both accounts at zero, since the original is
            // already void.
            GL.VoidJournal(fixID, j.Period, "(Next)", DateTime.Today, j.DatePeriod);
            Assert.Equal(0, Balance(cash));
            Assert.Equal(0, Balance(sales));
        }

        [Fact]
        public void PeriodsAndYearClose() {
            CoGLPeriod p = GL.GetPostPeriod();
            // Periods are year * 100 + month, so year 2026 and month 5 give 202605; its start is
            // the 1st and its end the day before the next month's 1st.
            int open = p.Year * 100 + p.Period;
            Assert.Equal(new DateTime(p.Year, p.Period, 1), GL.GetPeriodStartDate(open));
            Assert.Equal(new DateTime(p.Year, p.Period, 1).AddMonths(1).AddDays(-1), GL.GetPeriodEndDate(open));

            GL.ClosePostPeriod();
            CoGLPeriod next = GL.GetPostPeriod();
            // Closing the post period moves it on by one month, wrapping from 12 to 1.
            Assert.Equal(p.Period == 12 ? 1 : p.Period + 1, next.Period);

            int retained = NewAccount("3900-Y", 14), cash = NewAccount("1000-Y", 1), sales = NewAccount("4000-Y", 16);
            GL.PostJournal(NewJournal(cash, sales, 75));
            // Sums this year's journal lines on accounts whose type class is E, R or D before the
            // close; ClosePostYear is then expected to zero sales and put exactly that sum into
            // the retained account.
            double income = Connection.GetSingleDBValueDouble("SUM(d.Amount)", "GLJournalDetails d INNER JOIN GLJournal j ON j.JournalID = d.JournalID"
                + " INNER JOIN GLAccounts a ON a.AccountID = d.GLID INNER JOIN GLAccountTypes t ON t.AccountTypeID = a.AccountTypeID",
                "t.AccountClass IN ('E', 'R', 'D') AND j.Period BETWEEN " + (p.Year * 100 + 1) + " AND " + (p.Year * 100 + 98));
            GL.ClosePostYear(p.Year, retained);
            Assert.Equal(0, Balance(sales));
            Assert.Equal(income, Balance(retained));
        }

        [Fact]
        public void BudgetsStandardsRecurringAndPresConfigs() {
            int cash = NewAccount("1000-B", 1), rent = NewAccount("6000-B", 19);
            CoGLBudget budget = GL.CreateBudget();
            budget.BudgetNumber = "BUD-T"; budget.BudgetName = "Plan";
            CoGLBudgetDetail bd = budget.CreateBudgetDetail();
            // The amount 100.004 is expected to be stored as 100. Posting the same budget object
            // twice returns the same ID, so the second post does not add a budget.
            bd.GLID = rent; bd.Period = 1; bd.DeptID = Basic.IDNull; bd.Amount = (currency)100.004;
            budget.Details.Add(bd);
            int budgetID = GL.PostBudget(budget);
            Assert.Equal(budgetID, GL.PostBudget(budget));
            Assert.Equal(100, Connection.GetSingleDBValueDouble("SUM(Amount)", "GLBudgetDetails", "BudgetID = " + budgetID));

            var cycle = new CoSCBillingCycle { BillingCycle = "MONTHLY-G", Description = "Monthly", Months = 1 };
            int cycleID = CoConnection.Instance.SC.InsertBillingCycle(cycle);
            CoGLStandard std = GL.CreateStandard();
            std.StandardNumber = "STD-T"; std.Description = "Rent"; std.PostingCycleID = cycleID;
            // NextDate is yesterday, so RetrieveList for today picks the standard up, and
            // TargetDay 1 puts the following date on the 1st of a month.
            std.NextDate = DateTime.Today.AddDays(-1); std.TargetDay = 1;
            // The standard takes the lines of a throwaway journal: +40 to rent and -40 to cash.
            std.Details = NewJournal(rent, cash, 40).Details;
            int stdID = std.Save();
            var loaded = GL.CreateStandard();
            loaded.Load(false, false, stdID);
            Assert.Equal("6000-B", loaded.Details[0].AcctNumber);

            var recurring = new CoGLRecurringJournalEntries();
            recurring.RetrieveList(DateTime.Today);
            CoGLPeriod p = GL.GetPostPeriod();
            recurring.PostEntries(DateTime.Today, GL.MakePostPeriod(p, GL.MakeDatePeriod(p, DateTime.Today)));
            Assert.Equal(40, Balance(rent));
            // Expected next date: yesterday plus one month, moved to the 1st; if yesterday is the
            // 15th of a month, NextDate becomes the 1st of the following month.
            DateTime next = DateTime.Today.AddDays(-1).AddMonths(1);
            Assert.Equal(new DateTime(next.Year, next.Month, 1), Connection.GetSingleDBValueNZDateTime("NextDate", "GLStandards", "StandardID = " + stdID));

            CoGLPresConfig config = GL.CreatePresConfig();
            config.ConfigName = "PRES-T"; config.PresTypeID = 1; config.SalesRepCount = 2;
            int configID = config.Save();
            // TransactionType is taken from the first SHTransactionTypes row; GetDBIDs runs before
            // Save.
            var mapping = new CoGLPresReportConfig { AccountNumber = "6000-B", TransactionType = Connection.GetSingleDBValueString("TOP 1 TransactionType", "SHTransactionTypes", "1 = 1"), ConfigurationID = configID, PresAccountID = 1, Percentage = 50 };
            mapping.GetDBIDs();
            mapping.Save();
            // Copy returns a new ID, while the original config keeps its SalesRepCount of 2 and
            // reports mapped items.
            int copyID = config.Copy(configID);
            Assert.NotEqual(configID, copyID);
            Assert.Equal(2, config.SalesRepCount);
            Assert.True(config.HasMappedItems());
        }

        [Fact]
        public void StandardReloadedAndSavedKeepsOneSetOfLines() {
            int cash = NewAccount("1000-SR", 1), rent = NewAccount("6000-SR", 19);
            CoGLStandard std = GL.CreateStandard();
            std.StandardNumber = "STD-SR"; std.Description = "Rent"; std.NextDate = DateTime.Today.AddYears(1);
            std.PostingCycleID = CoConnection.Instance.SC.InsertBillingCycle(new CoSCBillingCycle { BillingCycle = "MONTHLY-SR", Months = 1 });
            std.Details = NewJournal(rent, cash, 40).Details;
            int stdID = std.Save();
            try {
                var loaded = GL.CreateStandard();
                loaded.Load(false, false, stdID);
                loaded.Load(false, false);
                loaded.Save();
                Assert.Equal(2, Connection.GetSingleDBValueInt("COUNT(*)", "GLStandardDetails", "StandardID = " + stdID));
            } finally {
                CoGLStandard.Delete(stdID);
            }
        }

        [Fact]
        public void RecurringRunWithUnbalancedEntryStopsOnTheBalanceCheck() {
            int cash = NewAccount("1000-U", 1), rent = NewAccount("6000-U", 19);
            CoGLStandard std = GL.CreateStandard();
            std.StandardNumber = "STD-U"; std.Description = "Unbalanced"; std.NextDate = DateTime.Today.AddDays(-1);
            std.PostingCycleID = CoConnection.Instance.SC.InsertBillingCycle(new CoSCBillingCycle { BillingCycle = "MONTHLY-U", Months = 1 });
            std.Details = NewJournal(rent, cash, 50).Details;
            // Lines of +50 and -45 leave the entry 5 out of balance, so the recurring run is
            // expected to throw InformationalException with the balance message.
            std.Details[1].Amount = (currency)(-45);
            int stdID = std.Save();
            // The value is switched on and CoConnection.Instance.GL replaced, so the GL property
            // returns an object created after the change; finally switches it off and replaces the
            // GL again.
            Core.SetRegValueEZInt(Core.REG_SUBKEY_ENUM.Reg_UseMultipleBalanceSheets, "UseMultipleBalanceSheets", 1);
            CoConnection.Instance.GL = new CoGL();
            try {
                var recurring = new CoGLRecurringJournalEntries();
                recurring.RetrieveList(DateTime.Today);
                CoGLPeriod p = GL.GetPostPeriod();
                var e = Assert.Throws<DG.Exceptions.InformationalException>(() => recurring.PostEntries(DateTime.Today, GL.MakePostPeriod(p, GL.MakeDatePeriod(p, DateTime.Today))));
                Assert.Equal("Journal entry debits and credits must balance.", e.Message);
            } finally {
                CoGLStandard.Delete(stdID);
                Core.SetRegValueEZInt(Core.REG_SUBKEY_ENUM.Reg_UseMultipleBalanceSheets, "UseMultipleBalanceSheets", 0);
                CoConnection.Instance.GL = new CoGL();
            }
        }

        [Fact]
        public void IntercompanyLinesBalanceEachGroup() {
            int cash = NewAccount("1000-I", 1), dueFrom = NewAccount("1400-I", 4), dueTo = NewAccount("2400-I", 9);
            int[] groups = new int[2];
            for (int i = 0; i < 2; i++) {
                CoGLBalanceSheetGroup g = GL.BalanceSheetGroups.Create();
                g.BalanceSheetGroupNumber = "IC" + i; g.BalanceSheetGroupName = "Company " + i;
                g.GLReceivableAccountID = dueFrom; g.GLPayableAccountID = dueTo;
                groups[i] = g.Save();
            }
            CoGLJournal j = NewJournal(cash, cash, 100);
            j.Details[1].BalanceSheetGroupID = groups[1];
            j.Details[0].BalanceSheetGroupID = groups[0];
            // Before multiple balance sheets are switched on, each group is 100 out of balance and
            // PostJournal throws.
            Assert.Throws<DG.Exceptions.InformationalException>(() => GL.PostJournal(j));

            Core.SetRegValueEZInt(Core.REG_SUBKEY_ENUM.Reg_UseMultipleBalanceSheets, "UseMultipleBalanceSheets", 1);
            CoConnection.Instance.GL = new CoGL();
            try {
                // The preview gives one line per group that brings it back to zero: group 0, which
                // took in +100, gets -100 on due-to, and group 1, which paid out -100, gets +100
                // on due-from.
                CoCollection<CoGLJournalDetail> lines = GL.PreviewIntercompanyJournalDetails(j.Details, false);
                Assert.Equal(2, lines.Count);
                Assert.Equal((groups[0], -100.0, dueTo), (lines[0].BalanceSheetGroupID, (double)lines[0].Amount, lines[0].GLID));
                Assert.Equal((groups[1], 100.0, dueFrom), (lines[1].BalanceSheetGroupID, (double)lines[1].Amount, lines[1].GLID));
                for (int i = 0; i < lines.Count; i++) j.Details.Add(lines[i]);
                // With the preview lines added the journal posts, and due-from shows the +100.
                GL.PostJournal(j);
                Assert.Equal(100, Balance(dueFrom));

                string message = "";
                // The default branch with the main division maps to the main group, while a
                // division in no group makes the throwing lookup raise InformationalException.
                Assert.Equal(GL.BalanceSheetGroups.MainBalanceSheetGroupID, GL.BalanceSheetGroups.GetBalanceSheetGroupID(GL.Branches.DefaultBranchID, GL.Divisions.MainDivisionID, ref message));
                int orphan = new CoGLDivision { DivisionNumber = "D-ORPHAN", DivisionName = "No group" }.Save();
                Assert.Throws<DG.Exceptions.InformationalException>(() => GL.BalanceSheetGroups.GetBalanceSheetGroupIDOrThrow(GL.Branches.DefaultBranchID, orphan, "Test"));
            } finally {
                Core.SetRegValueEZInt(Core.REG_SUBKEY_ENUM.Reg_UseMultipleBalanceSheets, "UseMultipleBalanceSheets", 0);
                CoConnection.Instance.GL = new CoGL();
            }
        }

        [Fact]
        public void IntercompanyLinesNeverPairTwoOwingGroups() {
            // Groups 0 and 1 paid -60 and -40 of what group 2 took in (+100): each line must bring its group toward zero.
            int cash = NewAccount("1000-IN", 1), dueFrom = NewAccount("1400-IN", 4), dueTo = NewAccount("2400-IN", 9);
            int[] groups = new int[3];
            for (int i = 0; i < 3; i++) {
                CoGLBalanceSheetGroup g = GL.BalanceSheetGroups.Create();
                g.BalanceSheetGroupNumber = "IN" + i; g.BalanceSheetGroupName = "Company " + i;
                g.GLReceivableAccountID = dueFrom; g.GLPayableAccountID = dueTo;
                groups[i] = g.Save();
            }
            // Cash lines are +100 in group 2, -60 in group 0 and -40 in group 1; the third line is
            // added by hand because NewJournal makes only two.
            CoGLJournal j = NewJournal(cash, cash, 100);
            j.Details[0].BalanceSheetGroupID = groups[2];
            j.Details[1].BalanceSheetGroupID = groups[0]; j.Details[1].Amount = (currency)(-60);
            CoGLJournalDetail d = j.CreateJournalDetail();
            d.GLID = cash; d.Description = "Line"; d.Amount = (currency)(-40); d.BalanceSheetGroupID = groups[1];
            j.Details.Add(d);

            Core.SetRegValueEZInt(Core.REG_SUBKEY_ENUM.Reg_UseMultipleBalanceSheets, "UseMultipleBalanceSheets", 1);
            CoConnection.Instance.GL = new CoGL();
            try {
                CoCollection<CoGLJournalDetail> lines = GL.PreviewIntercompanyJournalDetails(j.Details, false);
                var net = new double[3];
                // Each preview line must move its group toward zero: negative only for group 2,
                // positive for groups 0 and 1, adding up per group to 60, 40 and -100, the
                // opposite of each group's cash.
                for (int i = 0; i < lines.Count; i++) {
                    int g = Array.IndexOf(groups, lines[i].BalanceSheetGroupID);
                    Assert.True(g == 2 ? (double)lines[i].Amount < 0 : (double)lines[i].Amount > 0);
                    net[g] += (double)lines[i].Amount;
                }
                Assert.Equal(new[] { 60.0, 40.0, -100.0 }, net);
            } finally {
                Core.SetRegValueEZInt(Core.REG_SUBKEY_ENUM.Reg_UseMultipleBalanceSheets, "UseMultipleBalanceSheets", 0);
                CoConnection.Instance.GL = new CoGL();
            }
        }

        // An asset bought for 12000 at the start of this month, depreciated monthly over 60 months; accounts are "<n>-<tag>".
        static CoGLAsset NewAsset(string tag, int method, DateTime start) {
            int asset = NewAccount("1500-" + tag, 5), accum = NewAccount("1550-" + tag, 6), expense = NewAccount("6500-" + tag, 19), cash = NewAccount("1000-" + tag, 1);
            var deprCode = new coGLAssetDeprCode { AssetDeprCode = "DEP-" + tag, Description = "Depreciation", Active = true };
            deprCode.Details.Add(new CoGLAssetDeprCodeDetail { GLID = expense, DeptID = Basic.IDNull, Distribution = 100 });
            deprCode.Save();
            int cycleID = CoConnection.Instance.SC.InsertBillingCycle(new CoSCBillingCycle { BillingCycle = "MONTHLY-" + tag, Months = 1 });
            var code = new CoGLAssetCode { AssetCode = "VEH-" + tag, AssetDeprMethodID = method, AssetGLID = asset, AccumDeprGLID = accum,
                AssetDeprCodeID = deprCode.ID, DeprCycleID = cycleID, RecoveryPeriod = 60, DeprConventionID = 1 };
            code.Save();
            var a = new CoGLAsset { Description = "Van", AssetCodeID = code.ID, AssetDeprCodeID = deprCode.ID, DeprCycleID = cycleID,
                BranchID = GL.Branches.DefaultBranchID, DivisionID = GL.Divisions.MainDivisionID, AcquiredDate = start, ActivatedDate = start,
                LastDeprDate = start, NextDeprDate = start.AddMonths(1), RecoveryPeriodBook = 60 };
            // The purchase goes in as the asset's current journal: one line of 12000 whose
            // distribution puts -12000 on cash, so saving the asset posts +12000 to the asset
            // account.
            a.CurrentJournal = new CoGLAssetJournal { JournalNumber = "(Next)", JournalType = "AD", TransDate = start, Description = "Purchase" };
            var line = new CoGLAssetJournalDetail { Amount = (currency)12000 };
            var paid = new CoGLAssetJournalDetailDist { GLID = cash, DeptID = Basic.IDNull, Amount = (currency)(-12000) };
            line.Dists.Add(ref paid);
            a.CurrentJournal.Details.Add(line);
            a.Save();
            return a;
        }

        /// <summary>
        /// Builds a depreciation journal for one asset at date, with periods derived as in
        /// NewJournal, and asserts that CreateQueue succeeded before returning it.
        /// </summary>
        static CoGLAssetJournal QueueDepreciation(CoGLAsset a, DateTime date) {
            var journal = new CoGLAssetJournal();
            CoGLPeriod p = GL.GetPostPeriod();
            journal.DatePeriod = GL.MakeDatePeriod(p, date);
            journal.Period = GL.MakePostPeriod(p, journal.DatePeriod);
            Assert.True(journal.CreateQueue(new CoLongs { a.AssetID }, date));
            return journal;
        }

        [Fact]
        public void FixedAssetAcquireDepreciateAndVoid() {
            DateTime start = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);
            CoGLAsset a = NewAsset("A", 1, start);
            int asset = CoGLAccounts.GetIDForNumber("1500-A"), accum = CoGLAccounts.GetIDForNumber("1550-A"), expense = CoGLAccounts.GetIDForNumber("6500-A");
            Assert.Equal(12000, Balance(asset));
            Assert.Equal(-12000, Balance(CoGLAccounts.GetIDForNumber("1000-A")));

            CoGLAssetJournal journal = QueueDepreciation(a, start);
            // Straight line over 60 months gives 12000 / 60 = 200 a period: accumulated
            // depreciation goes to -200, expense to +200, and NextDeprDate moves from start plus
            // one month to start plus two.
            int deprID = journal.PostQJournalToJournal("B1", "Monthly depreciation", start);
            Assert.Equal(-200, Balance(accum));
            Assert.Equal(200, Balance(expense));
            var loaded = new CoGLAsset();
            loaded.Load(a.AssetID);
            Assert.Equal(-200, (double)loaded.AccumDeprBook);
            Assert.Equal(start.AddMonths(2), loaded.NextDeprDate);

            // Voiding the depreciation journal brings expense back to 0 and NextDeprDate back to
            // start plus one month.
            new CoGLAssetJournal().Void(ref deprID, journal.Period, start);
            Assert.Equal(0, Balance(expense));
            loaded.Load(a.AssetID);
            Assert.Equal(start.AddMonths(1), loaded.NextDeprDate);
        }

        [Fact]
        public void DoubleDecliningDepreciationTakesHalfYearInFirstYear() {
            // 12000 at 2 / 5 years a year, half a year in the first: 2400, spread over the 6 periods left from July (straight line gives 200).
            CoGLAsset a = NewAsset("DD", 2, new DateTime(2026, 7, 1));
            // AccumDepAmount on the queued line is negative, so the 400 charge reads as -400.
            Assert.Equal(-400, (double)QueueDepreciation(a, new DateTime(2026, 7, 1)).Details[0].AccumDepAmount);
        }

        [Fact]
        public void StraightLineFromActivationChargesWholeThirtyDayBlocks() {
            // Activated after the last depreciation date, with 75 days to the next one: two whole 30-day blocks of 200.
            DateTime start = new DateTime(2026, 7, 1);
            var a = new CoGLAsset();
            // The asset is reloaded into a new object, its dates changed and saved, so the stored
            // asset carries those dates before the queue is built.
            a.Load(NewAsset("SL", 1, start).AssetID);
            a.LastDeprDate = start.AddDays(-1); a.NextDeprDate = start.AddDays(76);
            a.Save();
            Assert.Equal(-400, (double)QueueDepreciation(a, start).Details[0].AccumDepAmount);
        }

        [Fact]
        public void DepreciationCodeLoadedOverAnotherSavesItsOwnLines() {
            var ids = new int[2];
            var accounts = new int[2];
            for (int i = 0; i < 2; i++) {
                accounts[i] = NewAccount("6500-DC" + i, 19);
                var c = new coGLAssetDeprCode { AssetDeprCode = "DEP-DC" + i, Description = "Depreciation", Active = true };
                c.Details.Add(new CoGLAssetDeprCodeDetail { GLID = accounts[i], DeptID = Basic.IDNull, Distribution = 100 });
                c.Save();
                ids[i] = c.ID;
            }
            var code = new coGLAssetDeprCode();
            code.Load(ids[0]);
            Assert.Equal(accounts[0], code.Details[0].GLID);
            code.Load(ids[1]);
            code.Save();
            Assert.Equal(accounts[1], Connection.GetSingleDBValueInt("GLID", "GLAssetDeprCodeDetails", "AssetDeprCodeID = " + ids[1]));
        }

        [Fact]
        public void PostPeriodRules() {
            // With the post period at 203006: AllowPast false lifts 203003 to 203006 and
            // AllowFuture true keeps 203009; with the flags reversed, 203003 stays and 203009 is
            // pulled back to 203006.
            var p = new CoGLPeriod { Year = 2030, Period = 6, AllowPast = false, AllowFuture = true };
            Assert.Equal(203006, GL.MakePostPeriod(p, 203003));
            Assert.Equal(203009, GL.MakePostPeriod(p, 203009));
            p.AllowPast = true; p.AllowFuture = false;
            Assert.Equal(203003, GL.MakePostPeriod(p, 203003));
            Assert.Equal(203006, GL.MakePostPeriod(p, 203009));
            // The date period comes from the date alone: 31 December 2030 gives 203012, and that
            // period ends on the same day.
            Assert.Equal(203012, GL.MakeDatePeriod(p, new DateTime(2030, 12, 31)));
            Assert.Equal(new DateTime(2030, 12, 31), GL.GetPeriodEndDate(203012));

            int notRetained = NewAccount("3000-R", 12);
            // Closing 2020 into this account is expected to write no journal with the source 'G/L
            // Close 2020'.
            GL.ClosePostYear(2020, notRetained);
            Assert.Equal(0, Connection.GetSingleDBValueInt("COUNT(*)", "GLJournal", "Source = 'G/L Close 2020'"));
        }

        [Fact]
        public void ReversingJournalReversesInNextPeriodAndVoidsWithIt() {
            int cash = NewAccount("1000-V", 1), accrued = NewAccount("2100-V", 9);
            CoGLJournal j = NewJournal(accrued, cash, 60);
            j.Reversing = true;
            int id = GL.PostJournal(j);
            var posted = new CoGLJournal();
            posted.Load(true, id);
            var reversal = new CoGLJournal();
            reversal.Load(true, posted.ReversingID);
            Assert.Equal(NextPeriod(j.Period), reversal.Period);
            Assert.Equal(-60, (double)reversal.Details[0].Amount);
            Assert.StartsWith("[Reverse]", reversal.Description);
            // The reference given as (Next) is expected to be replaced by an assigned value when
            // the journal posts.
            Assert.NotEqual("(Next)", posted.Reference);
            // Accrued reads 0 because the reversal's -60 offsets the original's +60.
            Assert.Equal(0, Balance(accrued));

            // After the void, cash nets to 0, and the journal whose VoidID is the original's ID
            // has a ReversingID above 0.
            GL.VoidJournal(id, j.Period, "(Next)", Basic.DateNull, j.DatePeriod);
            Assert.Equal(0, Balance(cash));
            Assert.True(Connection.GetSingleDBValueBool("Void", "GLJournal", "JournalID = " + id));
            Assert.True(Connection.GetSingleDBValueNZInt("ReversingID", "GLJournal", "VoidID = " + id) > 0);
        }

        /// <summary>
        /// Next year * 100 + month period: 202612 becomes 202701, and any other month adds 1, so
        /// 202605 becomes 202606.
        /// </summary>
        static int NextPeriod(int period) => period % 100 == 12 ? (period / 100 + 1) * 100 + 1 : period + 1;

        /// <summary>
        /// Writes one rate row from the given ISO code to the operating currency for one day, with
        /// the values passed as SQLString parameters.
        /// </summary>
        static void AddRate(string from, DateTime day, double rate) {
            var sql = new SQLString("INSERT INTO currency.ExchangeRates (FromIsoCode, ToIsoCode, Date, Rate) VALUES ([@From], [@To], [@Date], [@Rate])");
            sql.addString("@From", from); sql.addString("@To", privilix.mivonex.common.Currency.OperatingCurrency.IsoCurrencyCode); sql.addDate("@Date", day); sql.addDouble("@Rate", rate);
            Connection.ExecuteSQLString(sql);
        }

        [Fact]
        public void ExchangeRateNeedsItsDayAndAPerCurrencyAccount() {
            var usd = privilix.mivonex.common.Currency.OperatingCurrency;
            var eur = new privilix.mivonex.common.Currency("EUR");
            DateTime day = new DateTime(2001, 3, 2);
            AddRate("EUR", day, 1.25);
            var rates = new privilix.mivonex.bl.currency.CurrencyExchangeService();
            // Rates are found only for the exact day and direction stored: the next day and the
            // opposite direction give null, the same currency gives 1, and a currency with no AP
            // account yields an account whose Number is null.
            Assert.Equal(1.25m, rates.GetExchangeRate(eur, usd, day));
            Assert.Null(rates.GetExchangeRate(eur, usd, day.AddDays(1)));
            Assert.Null(rates.GetExchangeRate(usd, eur, day));
            Assert.Equal(1m, rates.GetExchangeRate(eur, eur, day));
            Assert.Null(new privilix.mivonex.bl.currency.GlAccountManager().GetApAccountForCurrency(new privilix.mivonex.common.Currency("GBP")).Number);
        }

        [Fact]
        public void ForeignPaymentPostsExchangeGainOnReceivedGoods() {
            // Make is called before any POSOWorld ID is read below.
            POSOWorld.Make();
            DateTime received = DateTime.Today.AddDays(-1), paid = DateTime.Today;
            AddRate("EUR", received, 1.30);
            AddRate("EUR", paid, 1.25);
            int ap = NewAccount("2000-FX", 8), apEur = NewAccount("2000-FX-EUR", 8), gainLoss = NewAccount("7900-FX", 20), cash = NewAccount("1000-FX", 1);
            // The asserts read the balances of the accounts set here as the AP and gain/loss
            // accounts; APGLID goes back to 0 in finally.
            Core.SetRegValueEZInt(Core.REG_SUBKEY_ENUM.APGLID, "APGLID", ap);
            Core.SetRegValueEZInt(Core.REG_SUBKEY_ENUM.GainLossGLID, "GainLossGLID", gainLoss);
            try {
                PayReceivedGoodsInEuro(received, paid, cash, ap);
            } finally {
                Core.SetRegValueEZInt(Core.REG_SUBKEY_ENUM.APGLID, "APGLID", 0);
            }
            // 30 received at 1.30 and paid at 1.25: a gain of 1.50.
            Assert.Equal(1.5, Balance(gainLoss));
            // The per-currency AP account is expected to carry -1.50, the opposite of the gain.
            Assert.Equal(-1.5, Balance(apEur));
        }

        [Fact]
        public void ForeignPaymentOfVoucherWithoutReceiptsBooksNoGainOrLoss() {
            POSOWorld.Make();
            AddRate("CHF", DateTime.Today, 1.09);
            int ap = NewAccount("2000-NR", 8), apChf = NewAccount("2000-NR-CHF", 8), gainLoss = NewAccount("7900-NR", 20), cash = NewAccount("1000-NR", 1);
            Core.SetRegValueEZInt(Core.REG_SUBKEY_ENUM.APGLID, "APGLID", ap);
            Core.SetRegValueEZInt(Core.REG_SUBKEY_ENUM.GainLossGLID, "GainLossGLID", gainLoss);
            try {
                // A voucher of 400 entered directly, with no receipt behind it, paid in CHF: cash
                // goes down 400 while neither gain/loss nor the CHF AP account moves.
                PayVoucher(APTests.Voucher(POSOWorld.VendorID, "I", 400, NewAccount("6100-NR", 19)).Save(), "CHF", DateTime.Today, cash, ap);
            } finally {
                Core.SetRegValueEZInt(Core.REG_SUBKEY_ENUM.APGLID, "APGLID", 0);
            }
            Assert.Equal((-400.0, 0.0, 0.0), (Balance(cash), Balance(gainLoss), Balance(apChf)));
        }

        /// <summary>
        /// Orders 3 of the POSOWorld item, receives the order on the received date, builds a P/O
        /// voucher from that receipt dated the same day, and pays it in euro on the paid date.
        /// </summary>
        static void PayReceivedGoodsInEuro(DateTime received, DateTime paid, int cash, int ap) {
            var po = CoConnection.Instance.PO;
            CoPOOrder order = po.CreateOrder();
            order.VendorID = POSOWorld.VendorID;
            CoPOOrderDetail od = order.CreateOrderDetail();
            od.SetFromItem(POSOWorld.ItemID, POSOWorld.VendorID, true, 3, order.BranchID, POSOWorld.WarehouseID, POSOWorld.BinID);
            order.Details.Add(od);
            CoPOReceipt r = po.CreateReceipt();
            r.LoadFromPO(order.Save(), CoConstPurchases.BASETYPEID_PO, CoConstPurchases.TRANSACTIONTYPEID_PURCHASERECEIPT);
            r.TransDate = received;
            int receiptID = r.Save();
            CoAPVoucher v = po.CreateVoucher();
            v.Module = "P/O"; v.VoucherType = "I"; v.VendorID = POSOWorld.VendorID; v.InvoiceNumber = "FX-" + receiptID; v.TransDate = received;
            string desc = ""; int termID = Basic.IDNull;
            // LoadDetailsByReceiptID fills the voucher's lines from the receipt; desc and termID
            // are by-ref arguments whose returned values go unused.
            v.LoadDetailsByReceiptID(receiptID, v.VoucherType, ref desc, ref termID);
            PayVoucher(v.Save(), "EUR", paid, cash, ap);
        }

        /// <summary>
        /// Builds an AP payment in the given currency from a check loaded with the voucher: the
        /// check supplies the amount and the applications, and each application becomes a deposit
        /// detail linked back to it.
        /// </summary>
        static void PayVoucher(int voucherID, string currency, DateTime paid, int cash, int ap) {
            CoAPCheck c = CoConnection.Instance.AP.CreateCheck();
            c.VendorID = POSOWorld.VendorID;
            c.LoadInvoice(voucherID, 0, 0, paid, out int hold);
            CoAPPayment pay = CoConnection.Instance.AP.CreatePayment(new privilix.mivonex.common.Currency(currency));
            pay.PaymentNumber = "(Next)"; pay.PaymentType = "P"; pay.VendorID = POSOWorld.VendorID; pay.Method = "CH"; pay.CheckNumber = "FX1";
            // Transaction and check dates are both the paid date; periods come from the current
            // post period as in NewJournal.
            pay.TransDate = pay.CheckDate = paid; pay.DatePeriod = GL.MakeDatePeriod(GL.GetPostPeriod(), paid); pay.Period = GL.MakePostPeriod(GL.GetPostPeriod(), pay.DatePeriod);
            pay.GLID = cash; pay.UnappliedGLID = ap; pay.Amount = c.Amount;
            pay.DivisionID = GL.Divisions.MainDivisionID; pay.BalanceSheetGroupID = GL.BalanceSheetGroups.MainBalanceSheetGroupID;
            pay.ReceivablePayable = c.ReceivablePayable;
            pay.ReceivablePayable.SetForCopy();
            foreach (CoARAPReceivablePayableApplication app in pay.ReceivablePayable.Applications) {
                CoShDepositDetail d = pay.CreateDepositDetail(false);
                d.SetFromAPVoucher("P", app.Amount, app.TermDiscount, app.ApplyToID, paid, false);
                d.ReceivablePayableApplication = app;
                // Each application's amount is distributed before its detail joins the payment.
                app.DistributeAmountToDistributions(null);
                pay.Details.Add(d);
            }
            // The payment's distribution and application lists are emptied only after the loop has
            // turned each application into a deposit detail.
            pay.ReceivablePayable.Distributions.Clear();
            pay.ReceivablePayable.Applications.Clear();

            CoConnection.Instance.AP.PostPayment(pay);
        }
    }
}
