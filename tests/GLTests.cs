using System;
using DG.DB;
using DG.DB.Utils;
using DG.EA.BL;
using DG.Utils;
using Xunit;

namespace DG.EA.Tests {
    [Collection("Company")]
    public class GLTests {
        static CoGL GL => CoConnection.Instance.GL;

        static int NewAccount(string number, int typeID) {
            CoGLAccount a = GL.CreateAccount();
            a.AccountNumber = number; a.AccountName = "Account " + number; a.AccountTypeID = typeID;
            return GL.InsertAccount(a);
        }

        static CoGLJournal NewJournal(int debitID, int creditID, double amount) {
            CoGLJournal j = GL.CreateJournal();
            CoGLPeriod p = GL.GetPostPeriod();
            j.TransDate = DateTime.Today;
            j.DatePeriod = GL.MakeDatePeriod(p, j.TransDate);
            j.Period = GL.MakePostPeriod(p, j.DatePeriod);
            j.Description = "Test entry";
            foreach (var (id, amt) in new[] { (debitID, amount), (creditID, -amount) }) {
                CoGLJournalDetail d = j.CreateJournalDetail();
                d.GLID = id; d.Description = "Line"; d.Amount = (currency)amt;
                d.BalanceSheetGroupID = GL.BalanceSheetGroups.MainBalanceSheetGroupID;
                j.Details.Add(d);
            }
            return j;
        }

        static double Balance(int id) => (double)CoGLAccounts.GetFromID(id).Balance;

        [Fact]
        public void ChartOfAccounts() {
            int id = NewAccount("1010-T", 1);
            Assert.Equal(id, CoGLAccounts.GetIDForNumber("1010-T"));
            Assert.Equal("Account 1010-T", GL.Accounts[id].AccountName);

            CoGLBranch b = GL.CreateBranch();
            b.BranchNumber = "BR-T"; b.BranchName = "Branch T";
            int branchID = b.Save();
            Assert.Equal(branchID, CoGLBranch.GetIDForNumber("BR-T"));
            Assert.Equal("Branch T", GL.Branches.GetBranchName(branchID));

            var dept = new CoGLDept();
            dept.Load(Basic.IDNull);
            dept.DeptNumber = "DP-T"; dept.DeptName = "Dept T";
            int deptID = dept.Save();
            Assert.Equal(deptID, CoGLDept.GetIDForNumber("DP-T"));

            CoGLBalanceSheetGroup g = GL.BalanceSheetGroups.Create();
            g.BalanceSheetGroupNumber = "BSG-T"; g.BalanceSheetGroupName = "Group T";
            g.GLReceivableAccountID = id; g.GLPayableAccountID = id;
            g.Details.Add(new CoGLBalanceSheetGroupDetail { BranchID = branchID, DivisionID = GL.Divisions.MainDivisionID });
            int groupID = g.Save();
            var loaded = new CoGLBalanceSheetGroup();
            loaded.Load(false, groupID);
            Assert.Equal("1010-T", loaded.GLReceivableAccountNumber);
            Assert.Equal("BR-T", Assert.Single(loaded.Details).BranchNumber);

            GL.Accounts.Delete(id);
            Assert.Equal(Basic.IDNull, CoGLAccounts.GetIDForNumber("1010-T"));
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
            int fixID = GL.PostCorrecting(id, j.Period, fix, Basic.DateNull, j.DatePeriod);
            Assert.Equal(200, Balance(cash));
            Assert.True(Connection.GetSingleDBValueBool("Void", "GLJournal", "JournalID = " + id));

            GL.VoidJournal(fixID, j.Period, "(Next)", DateTime.Today, j.DatePeriod);
            Assert.Equal(0, Balance(cash));
            Assert.Equal(0, Balance(sales));
        }

        [Fact]
        public void PeriodsAndYearClose() {
            CoGLPeriod p = GL.GetPostPeriod();
            int open = p.Year * 100 + p.Period;
            Assert.Equal(new DateTime(p.Year, p.Period, 1), GL.GetPeriodStartDate(open));
            Assert.Equal(new DateTime(p.Year, p.Period, 1).AddMonths(1).AddDays(-1), GL.GetPeriodEndDate(open));

            GL.ClosePostPeriod();
            CoGLPeriod next = GL.GetPostPeriod();
            Assert.Equal(p.Period == 12 ? 1 : p.Period + 1, next.Period);

            int retained = NewAccount("3900-Y", 14), cash = NewAccount("1000-Y", 1), sales = NewAccount("4000-Y", 16);
            GL.PostJournal(NewJournal(cash, sales, 75));
            GL.ClosePostYear(p.Year, retained);
            Assert.Equal(0, Balance(sales));
            Assert.Equal(-75, Balance(retained));
        }
    }
}
