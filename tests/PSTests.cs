/*
 * Exercises the point-of-sale register cycle against the shared company database: register
 * maintenance, opening a shift, posting a receipt through the register, recording and deleting a
 * register detail, and closing. Opening a register sets its Locks count to 1 and records the shift
 * on the register row. Closing resets Locks to 0 and marks the shift closed. The checks read
 * columns straight back from the tables.
 */
using System;
using DG.DB;
using DG.EA.BL;
using Xunit;
using static DG.EA.Tests.CompanyFixture;

namespace DG.EA.Tests {
    [Collection("Company")]
    public class PSTests {
        static CoPS PS => CoConnection.Instance.ps;
        static CoGL GL => CoConnection.Instance.GL;

        [Fact]
        public void RegisterShiftDetailsAndReceipt() {
            int cash = Account("1050-PS", 1);
            CoPSRegister reg = PS.CreateRegister();
            reg.Number = "R-PS1"; reg.Name = "Front"; reg.ReceiptAccountID = cash; reg.Active = true;
            PS.InsertRegister(reg);
            reg.Name = "Front counter";
            PS.UpdateRegister(reg);
            Assert.Equal("Front counter", Connection.GetSingleDBValueString("Name", "PSRegisters", "RegisterID = " + reg.RegisterID));

            CoPSRegisterShift shift = PS.CreateShift();
            shift.CashierID = 1; shift.BeginningCash = 150;
            // Opening marks the register as in use: its row's Locks becomes 1 and it points at the
            // new shift.
            PS.OpenRegister(reg, shift);
            Assert.Equal(1, Connection.GetSingleDBValueInt("Locks", "PSRegisters", "RegisterID = " + reg.RegisterID));
            Assert.Equal(shift.ShiftID, Connection.GetSingleDBValueInt("ShiftID", "PSRegisters", "RegisterID = " + reg.RegisterID));

            CoARCustomer c = CoConnection.Instance.AR.CreateCustomer();
            c.CustomerNumber = "C-PS1"; c.CustomerName = "Walk-in"; c.BranchID = GL.Branches.DefaultBranchID; c.Active = true;
            CoConnection.Instance.AR.UpdateCustomer(c.CustomerID, c);
            CoARReceipt r = CoConnection.Instance.AR.CreateReceipt();
            r.ReceiptType = "R"; r.ReceiptNumber = "(Next)"; r.CustomerID = c.CustomerID; r.TransDate = DateTime.Today;
            // DatePeriod and Period both come from the AR posting period for today.
            r.DatePeriod = r.Period = GL.MakeDatePeriod(CoConnection.Instance.AR.GetPostPeriod(), r.TransDate);
            r.Method = "Cash"; r.GLID = cash; r.UnappliedGLID = Account("2150-PS", 9); r.Amount = 40;
            r.BranchID = GL.Branches.DefaultBranchID; r.DivisionID = GL.Divisions.MainDivisionID;
            r.BalanceSheetGroupID = GL.BalanceSheetGroups.MainBalanceSheetGroupID;
            // Posting through P/S rather than AR tags the receipt's Module as "P/S".
            int receiptID = PS.PostReceipt(r);
            Assert.Equal("P/S", Connection.GetSingleDBValueString("Module", "ARReceipts", "ReceiptID = " + receiptID));

            CoPSRegisterDetail d = PS.CreateDetail();
            // The detail ties together the shift, the customer and the receipt, and records the
            // same 40 as cash.
            d.ShiftID = shift.ShiftID; d.CustomerID = c.CustomerID; d.ARReceiptID = receiptID; d.TransDate = DateTime.Today; d.Cash = 40; d.Reference = "Sale";
            PS.InsertDetail(d);
            Assert.Equal(40, Connection.GetSingleDBValueDouble("Cash", "PSRegisterDetails", "DetailID = " + d.DetailID));
            // A detail on one of the register's shifts counts as a transaction. It is deleted
            // before the register is closed.
            Assert.True(PS.RegisterHasTransactions(reg.RegisterID));
            PS.DeleteDetail(d.DetailID);

            // Closing releases the lock and fills in the shift's Closed column, after which the
            // register is deleted.
            PS.CloseRegister(reg.RegisterID, shift.ShiftID);
            Assert.Equal(0, Connection.GetSingleDBValueInt("Locks", "PSRegisters", "RegisterID = " + reg.RegisterID));
            Assert.False(Connection.GetSingleDBValueIsNull("Closed", "PSRegisterShift", "ShiftID = " + shift.ShiftID));
            PS.DeleteRegister(reg.RegisterID);
        }
    
        [Fact]
        public void RegisterOpensWithCentsInBeginningCashUnderACommaDecimalCulture() {
            CoPSRegister reg = PS.CreateRegister();
            reg.Number = "R-PS3"; reg.Name = "Side"; reg.ReceiptAccountID = Account("1050-PS", 1); reg.Active = true;
            PS.InsertRegister(reg);
            CoPSRegisterShift shift = PS.CreateShift();
            shift.CashierID = 1; shift.BeginningCash = 150.25m;
            var culture = System.Threading.Thread.CurrentThread.CurrentCulture;
            try {
                // de-DE uses a comma as its decimal separator, so 150.25 is written 150,25 there.
                // The stored value must still read back as 150.25 once the register opens under
                // this culture.
                System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
                PS.OpenRegister(reg, shift);
            } finally {
                // Restored in finally so that later code on this thread runs under the original
                // culture, even if OpenRegister throws.
                System.Threading.Thread.CurrentThread.CurrentCulture = culture;
            }
            Assert.Equal(150.25, Connection.GetSingleDBValueDouble("BeginningCash", "PSRegisterShift", "ShiftID = " + shift.ShiftID));
            PS.CloseRegister(reg.RegisterID, shift.ShiftID);
        }

        [Fact]
        public void PostReceiptRejectsUnknownTypesAndRegistersWithoutShiftsHaveNoTransactions() {
            CoARReceipt r = CoConnection.Instance.AR.CreateReceipt();
            r.ReceiptType = "X";
            Assert.Throws<ApplicationException>(() => PS.PostReceipt(r));
            CoPSRegister reg = PS.CreateRegister();
            reg.Number = "R-PS2"; reg.Name = "Back";
            PS.InsertRegister(reg);
            // A register that was inserted but never opened has no shifts, and so reports no
            // transactions.
            Assert.False(PS.RegisterHasTransactions(reg.RegisterID));
        }
    }
}
