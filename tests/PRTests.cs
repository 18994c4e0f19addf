/*
 * Exercises the payroll module against the shared company database: employee edits, time card
 * maintenance, clocking in and out, check posting and voiding, and time card export. Each test
 * makes its own employee through Employee. That helper inserts an S/H agent first, because a
 * payroll employee can't be saved without one.
 */
using System;
using DG.DB;
using DG.EA.BL;
using Xunit;
using static DG.EA.Tests.CompanyFixture;

namespace DG.EA.Tests {
    /// <summary>
    /// Tests in the xUnit "Company" collection share its fixture and run one after another.
    /// </summary>
    [Collection("Company")]
    public class PRTests {
        static CoPR PR => CoConnection.Instance.PR;
        static CoGL GL => CoConnection.Instance.GL;
        /// <summary>
        /// Cast to double so it compares with the double literals in the assertions.
        /// </summary>
        static double Balance(int id) => (double)CoGLAccounts.GetFromID(id).Balance;

        /// <summary>
        /// Returns the EmployeeID of a new active employee at pay rate 20, linked to an agent that
        /// is not an active employee. Each test passes its own number so the agents stay distinct.
        /// </summary>
        static int Employee(string number) {
            CoShAgent a = CoConnection.Instance.SH.CreateAgent();
            a.AgentNumber = number; a.LastName = "Smith"; a.FirstName = number; a.ActiveEmployee = false;
            int agentID = CoConnection.Instance.SH.InsertAgent(a);
            CoPREmployee e = PR.Employees.Create();
            e.AgentID = agentID; e.PayRate = 20; e.Active = true;
            e.Save();
            return e.EmployeeID;
        }

        [Fact]
        public void EmployeeTimeCardsAndClock() {
            int id = Employee("E-PR1");
            CoPREmployee e = PR.Employees[id];
            Assert.Equal(20, (double)e.PayRate);
            e.PayRate = 22; e.Save();
            Assert.Equal(22, (double)PR.Employees[id].PayRate);

            var card = new CoPRTimeCard { EmployeeID = id, TimeIn = DateTime.Today.AddHours(8), TimeOut = DateTime.Today.AddHours(12), Batch = "", ActivityCodeID = 1 };
            int cardID = PR.AddTimeCard(card);
            card.TimeOut = DateTime.Today.AddHours(13);
            PR.UpdateTimeCard(card);
            Assert.Equal(DateTime.Today.AddHours(13), PR.LoadTimeCard(cardID).TimeOut);
            PR.RemoveTimeCard(cardID);
            Assert.Null(PR.LoadTimeCard(cardID));

            // ClockIn leaves the open card's ID on the employee row, and that card's TimeOut is
            // still null.
            PR.ClockIn(id, 0, 1);
            int open = Connection.GetSingleDBValueInt("SELECT TimeCardID FROM PREmployees WHERE EmployeeID = " + id);
            Assert.True(DG.DB.Utils.Basic.IsDateNull(PR.LoadTimeCard(open).TimeOut));
            // ClockOut stamps TimeOut on that card and clears the employee's TimeCardID.
            PR.ClockOut(id, 0);
            Assert.Equal(DateTime.Today, PR.LoadTimeCard(open).TimeOut.Date);
            Assert.Equal(0, Connection.GetSingleDBValueInt("SELECT COUNT(*) FROM PREmployees WHERE TimeCardID IS NOT NULL AND EmployeeID = " + id));
        }

        [Fact]
        public void CheckPostsToPaymentAndVoids() {
            int id = Employee("E-PR2"), bank = Account("1000-PR", 1), wages = Account("6500-PR", 19);
            double bankBefore = Balance(bank), wagesBefore = Balance(wages);
            CoPRCheck c = PR.CreateCheck();
            c.EmployeeID = id; c.GLID = bank; c.CheckDate = DateTime.Today; c.CheckNumber = "7001"; c.Description = "Wages"; c.Amount = 300;
            CoPRCheckDetail d = c.CreateCheckDetail();
            d.GLID = wages; d.Description = "Gross"; d.Amount = 300; d.BranchID = GL.Branches.DefaultBranchID; d.DivisionID = GL.Divisions.MainDivisionID;
            c.Details.Add(d);
            int checkID = c.Save();
            CoGLPeriod p = PR.GetPostPeriod();
            int dp = GL.MakeDatePeriod(p, DateTime.Today);
            // Posting moves 300 out of the bank account and into wages, in the period derived from
            // today.
            int paymentID = PR.PostCheckToPayment(checkID, dp, GL.MakePostPeriod(p, dp));
            Assert.Equal(bankBefore - 300, Balance(bank));
            Assert.Equal(wagesBefore + 300, Balance(wages));

            // The void restores the bank balance, and the void's ID is stored on the original
            // payment row.
            int voidID = PR.VoidPayment(paymentID, null, DateTime.Today);
            Assert.Equal(bankBefore, Balance(bank));
            Assert.Equal(voidID, Connection.GetSingleDBValueInt("SELECT VoidID FROM PRPayments WHERE PaymentID = " + paymentID));
        }
    
        [Fact]
        public void EmployeeNeedsAnAgentThatStaysFixed() {
            CoPREmployee e = PR.Employees.Create();
            Assert.Throws<ApplicationException>(() => e.Save());
            int id = Employee("E-PR3");
            // Once the employee is saved, changing AgentID throws in the setter itself.
            Assert.Throws<ApplicationException>(() => PR.Employees[id].AgentID = id + 1);
        }

        [Fact]
        public void TimeCardExportSplitsCardsByDayAndBatchesThemOnce() {
            int id = Employee("E-PR4");
            var monday = new DateTime(2020, 3, 2);
            PR.AddTimeCard(new CoPRTimeCard { EmployeeID = id, TimeIn = monday.AddHours(20), TimeOut = monday.AddDays(2).AddHours(2), Batch = "", ActivityCodeID = 1 });
            string file = System.IO.Path.GetTempFileName();
            // The card runs from 20:00 to 02:00 two days later. Export splits it at the first
            // midnight into 04:00 and the remaining 26:00, and returns 2 entries. The file holds
            // one line more than that.
            Assert.Equal(2, PR.ExportTCtoQB("B-PR4", monday, monday.AddDays(2), "Labor", file));
            string[] lines = System.IO.File.ReadAllLines(file);
            Assert.Equal(3, lines.Length);
            Assert.Contains("\t04:00\t", lines[1]);
            Assert.Contains("\t26:00\t", lines[2]);
            // A second export of the same range finds nothing left, because the first export
            // already took the card.
            Assert.Equal(0, PR.ExportTCtoQB("B-PR5", monday, monday.AddDays(2), "Labor", file));
            System.IO.File.Delete(file);
        }
    }
}
