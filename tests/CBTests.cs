/*
 * Exercises the cashbook module against the shared company database. Helpers create or reuse bank
 * accounts and build dated journals in the cashbook's post period; the tests post checks,
 * transfers and deposits and compare GL balances. Accounts persist between tests, so each test
 * reads balances first and asserts differences rather than absolute values. The last test expects
 * posting to throw for an unbalanced detail, a reused journal number, and a receipt whose
 * distributions are missing or do not add up.
 */
using System;
using DG.DB;
using DG.EA.BL;
using DG.Utils;
using Xunit;
using static DG.EA.Tests.CompanyFixture;

namespace DG.EA.Tests {
    /// <summary>
    /// Tests in the same xUnit collection do not run in parallel, so these tests never post into
    /// the shared accounts at the same time as other company tests.
    /// </summary>
    [Collection("Company")]
    public class CBTests {
        static CoCB CB => CoConnection.Instance.CB;
        static CoGL GL => CoConnection.Instance.GL;
        /// <summary>
        /// Reads the balance from the GL again on each call. The double conversion lets assertions
        /// use plain arithmetic such as bankBefore - 75.
        /// </summary>
        static double Balance(int id) => (double)CoGLAccounts.GetFromID(id).Balance;

        /// <summary>
        /// Makes the GL account a cashbook bank account only once. Later calls, from this or
        /// another test, find it in CB.Accounts and return early, so bank name and starting check
        /// number are set only on that first call.
        /// </summary>
        static int BankAccount(string number) {
            int id = Account(number, 1);
            if (CB.Accounts[id] != null) return id;
            CoCBAccount a = CB.CreateAccount();
            a.AccountID = id; a.BankName = "First Bank"; a.CheckNumber = "500";
            a.BalanceSheetGroupID = GL.BalanceSheetGroups.MainBalanceSheetGroupID;
            a.Save();
            return id;
        }

        /// <summary>
        /// Builds an unsaved journal dated today. DatePeriod comes from the post period and the
        /// date, and Period comes from DatePeriod, so the date must be set first. Callers add
        /// details, transfers or receipts and then call PostJournal.
        /// </summary>
        static CoCBJournal Journal(int bankID, string type, int transactionTypeID, double amount) {
            CoCBJournal j = CB.CreateJournal();
            CoGLPeriod p = CB.GetPostPeriod();
            j.GLID = bankID; j.JournalNumber = "(Next)"; j.JournalType = type; j.TransactionTypeID = transactionTypeID;
            j.transdate = DateTime.Today; j.DatePeriod = GL.MakeDatePeriod(p, j.transdate); j.Period = GL.MakePostPeriod(p, j.DatePeriod);
            j.Description = "CB " + type; j.Amount = (currency)amount;
            j.CashbookBalanceSheetGroupID = GL.BalanceSheetGroups.MainBalanceSheetGroupID;
            return j;
        }

        [Fact]
        public void BankAccountCheckTransferAndRegister() {
            int bank = BankAccount("1100-CB"), savings = BankAccount("1110-CB"), expense = Account("6400-CB", 19);
            Assert.Equal("First Bank", CB.Accounts[bank].BankName);
            // Sets the next check number to match the check written below.
            CB.SetCheckNumber(bank, 501);
            Assert.Equal(501, CB.GetCheckNumber(bank));
            double bankBefore = Balance(bank), savingsBefore = Balance(savings), expenseBefore = Balance(expense);

            CoCBJournal check = Journal(bank, "CH", 112, 75);
            check.Method = "CH"; check.CheckNumber = "501";
            // The detail amount must equal the journal amount of 75; the last test shows that
            // 29.99 against 30 is rejected.
            CoGLJournalDetail d = check.CreateJournalDetail();
            d.GLID = expense; d.Description = "Stamps"; d.Amount = 75;
            d.BranchID = GL.Branches.DefaultBranchID; d.DivisionID = GL.Divisions.MainDivisionID;
            d.BalanceSheetGroupID = GL.BalanceSheetGroups.MainBalanceSheetGroupID;
            check.Details.Add(d);
            // The returned journal id is kept to find this check's register row at the end.
            int checkID = CB.PostJournal(check);
            Assert.Equal(bankBefore - 75, Balance(bank));
            Assert.Equal(expenseBefore + 75, Balance(expense));
            // Number 501 is now used on this bank, while 502 is still free.
            Assert.False(CoCB.IsCheckNumberUnique(bank, "501"));
            Assert.True(CoCB.IsCheckNumberUnique(bank, "502"));

            CoCBJournal transfer = Journal(bank, "TR", 113, 40);
            CoCBJournalTransfer t = transfer.CreateJournalTransfer();
            t.GLID = savings; t.Description = "To savings"; t.Amount = 40;
            t.BalanceSheetGroupID = t.SourceBalanceSheetGroupID = GL.BalanceSheetGroups.MainBalanceSheetGroupID;
            transfer.Transfers.Add(t);
            CB.PostJournal(transfer);
            // Running total for the bank: -75 for the check, then -40 for the transfer, gives
            // -115.
            Assert.Equal(bankBefore - 115, Balance(bank));
            Assert.Equal(savingsBefore + 40, Balance(savings));

            int undeposited = Account("1200-CB", 4);
            // A deposit carries a negative amount, yet it raises the bank: -115 + 60 = -55.
            CoCBJournal deposit = Journal(bank, "DE", 37, -60);
            CoCBJournalReceipt r = deposit.CreateJournalReceipt();
            // No receipt is loaded here, so the single distribution is added by hand and must
            // match the -60.
            r.ReceiptID = 9001; r.GLID = undeposited; r.Amount = -60;
            r.Distributions.Add(new CoCBDistribution { BalanceSheetGroupID = GL.BalanceSheetGroups.MainBalanceSheetGroupID, Amount = -60 });
            deposit.Receipts.Add(r);
            CB.PostJournal(deposit);
            Assert.Equal(bankBefore - 55, Balance(bank));

            // Finds the register row the check wrote for the bank account and marks it cleared.
            int registerID = Connection.GetSingleDBValueInt("SELECT RegisterID FROM CBRegister WHERE JournalID = " + checkID + " AND GLID = " + bank);
            var ids = new CoLongs(); ids.Add(registerID);
            CB.UpdateRegister(ids, "Y");
            Assert.Equal("Y", Connection.GetSingleDBValueString("Cleared", "CBRegister", "RegisterID = " + registerID));
        }

        [Fact]
        public void DepositOfAPostedARReceiptDebitsTheBankAndCreditsUndepositedFunds() {
            int bank = BankAccount("1100-CB"), undeposited = Account("1200-CB", 4);
            CoARReceipt ar = ARTests.NewReceipt(ARTests.NewCustomer("CBC100", 0), 80);
            ar.GLID = undeposited;
            // The AR receipt is posted first so that LoadDistributionsFromCBReceipt has rows to
            // copy. Balances are read only afterwards, so the asserts measure the deposit alone.
            int receiptID = CoConnection.Instance.AR.PostReceipt(ar);
            double bankBefore = Balance(bank), undepositedBefore = Balance(undeposited);

            CoCBJournal deposit = Journal(bank, "DE", 37, -80);
            CoCBJournalReceipt r = deposit.CreateJournalReceipt();
            r.ReceiptID = receiptID; r.GLID = undeposited; r.Amount = -80;
            r.LoadDistributionsFromCBReceipt(receiptID);
            deposit.Receipts.Add(r);
            CB.PostJournal(deposit);
            Assert.Equal(bankBefore + 80, Balance(bank));
            Assert.Equal(undepositedBefore - 80, Balance(undeposited));
        }
    
        [Fact]
        public void PostJournalRejectsUnbalancedReusedNumberAndUndistributedReceipts() {
            int bank = BankAccount("1100-CB"), expense = Account("6400-CB", 19);
            CoCBJournal j = Journal(bank, "WD", 116, 30);
            CoGLJournalDetail d = j.CreateJournalDetail();
            d.GLID = expense; d.Amount = 29.99; d.BalanceSheetGroupID = GL.BalanceSheetGroups.MainBalanceSheetGroupID;
            j.Details.Add(d);
            // A detail of 29.99 against a journal of 30 does not balance.
            Assert.Throws<DG.Exceptions.InformationalException>(() => CB.PostJournal(j));
            d.Amount = 30; j.JournalNumber = "WD-CB1";
            // Posting succeeds after the amounts match and a fixed journal number is set. Posting
            // the same journal again then throws, because its number is already used.
            CB.PostJournal(j);
            Assert.Throws<DG.Exceptions.InformationalException>(() => CB.PostJournal(j));

            CoCBJournal deposit = Journal(bank, "DE", 37, -20);
            CoCBJournalReceipt r = deposit.CreateJournalReceipt();
            r.GLID = Account("1200-CB", 4); r.Amount = -20;
            deposit.Receipts.Add(r);
            // A receipt with no distributions is refused with a message about them being empty.
            Assert.Contains("empty", Assert.Throws<ApplicationException>(() => CB.PostJournal(deposit)).Message);
            // One distribution of -19 against a receipt of -20 is refused because the amounts do
            // not match.
            r.Distributions.Add(new CoCBDistribution { BalanceSheetGroupID = GL.BalanceSheetGroups.MainBalanceSheetGroupID, Amount = -19 });
            Assert.Contains("match", Assert.Throws<ApplicationException>(() => CB.PostJournal(deposit)).Message);
        }
    }
}
