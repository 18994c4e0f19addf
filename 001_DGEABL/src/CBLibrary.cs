/*
 * Posts a cashbook journal and marks cashbook register rows as cleared, writing directly to the
 * database through the DG data layer. CB_PostJournal runs inside one transaction. It settles the
 * journal number and takes a new JournalID from a counter. It then inserts the header and the
 * detail, transfer, receipt and distribution rows keyed by that JournalID, and finally runs the
 * CB_PostJournal stored procedure on it. Any exception before the commit is followed by a rollback
 * in the finally block. CB_UpdateRegister issues one UPDATE statement covering a list of register
 * IDs.
 */
using System;
using System.Data.SqlTypes;
using DG.DB;
using DG.Utils;
using DG.Exceptions;
using DG.DB.Utils;
using System.Text;
using DG.Resources;

namespace DG.EA.BL
{
    using DG.Environment;
    /// <summary>
    /// Static helpers only; no instance state is kept, and every database call goes through the
    /// shared Connection.
    /// </summary>
    internal class CBLibrary
    {
        /// <summary>
        /// Passed to Strings.MessageStringGet as the section name when the duplicate journal number
        /// message is built.
        /// </summary>
        private const string ME_NAME = "CBLibrary";
        /// <summary>
        /// Post a Journal
        /// </summary>
        /// <param name="j">The journal to be posted</param>
        /// <returns>Unique journal id</returns>
        public static int CB_PostJournal(CoCBJournal j)
        {
            // Receives the new JournalID from the counter and is what the method returns after a
            // successful commit.
            int levIndex = 0;
            Command mobjComm = null;
            // BeginTrans sets this flag, and CommitTrans receives it by ref. The finally block
            // rolls back whenever the flag is still true on exit. So any exception thrown between
            // BeginTrans and CommitTrans, including the duplicate-number error, undoes every
            // insert made here.
            bool beginTransbeginTrans = false;
            CoProcess objProcess = new CoProcess();
            try
            {
                Connection.BeginTrans("CB_PostJournal", ref beginTransbeginTrans);
                bool bAllocateJournalNumber = false;
                Results results = null;
                SQLString sqlstr = null;
                // When the caller passes the "next counter" key instead of a real number, a number
                // is drawn from the register counter. Otherwise the number the caller supplied is
                // checked and must be unused.
                if (Consts.IsNextRegCounterKey(j.JournalNumber))
                {
                    // Check for journal type/number combination existence
                    bAllocateJournalNumber = true;
                    sqlstr = new SQLString();
                    sqlstr.Append("SELECT 1 FROM CBJournal WHERE Type = [@JournalType]");
                    sqlstr.Append(" AND JournalNumber = [@JournalNumber]");

                    // Keeps drawing counter values until one is not yet used for this journal
                    // type. For example, if the counter yields 1005 and 1005 already exists for
                    // this type, the loop runs again, draws 1006 and stops there if 1006 is free.
                    // Each pass consumes one counter value.
                    while (bAllocateJournalNumber == true)
                    {
                        // Get next number from RegCounter
                        j.JournalNumber = Core.GetRegCounterEZ(Core.REG_SUBKEY_ENUM.CASHBOOK, j.JournalType);

                        // The same SQLString is reused on every pass, so the parameters must be
                        // cleared before the new number is bound.
                        sqlstr.ResetParams();
                        sqlstr.addString("@JournalType", j.JournalType);
                        sqlstr.addString("@JournalNumber", j.JournalNumber);
                        // A false result ends the loop, so the freshly drawn number is kept in
                        // j.JournalNumber and used for the insert below.
                        if (!Connection.ExecuteSQLStringWithRs(sqlstr, out results))
                        {
                            bAllocateJournalNumber = false;
                        }
                        // Results are closed on every pass, whether or not a matching row came
                        // back.
                        Connection.CloseResults(results);
                    }
                    sqlstr = null;
                }
                else
                {
                    // Check for journal type/number combination existence
                    bool bJournalFound = false;
                    sqlstr = new SQLString();
                    sqlstr.Append("SELECT 1 FROM CBJournal WHERE Type = [@JournalType]");
                    sqlstr.Append(" AND JournalNumber = [@JournalNumber]");
                    sqlstr.addString("@JournalType", j.JournalType);
                    sqlstr.addString("@JournalNumber", j.JournalNumber);

                    // Here a true result means the type/number pair already exists.
                    if (Connection.ExecuteNestedSQLStringWithRs(sqlstr, out results)) bJournalFound = true;

                    Connection.CloseResults(results);
                    sqlstr = null;

                    // If found, then show error
                    if (bJournalFound)
                    {
                        // Thrown inside the try, so the finally block rolls back the open
                        // transaction before the message reaches the caller.
                        throw new InformationalException(Strings.MessageStringGet(ME_NAME, "JournalNumberNumberHasAlreadyBeenUsed", new object[]{j.JournalNumber}));
                    }
                }

                // Get next number from id
                levIndex = DG.DB.Utils.Core.GetCounter("CBJournal", "JournalID");
                // One SQLStatement is reused for every insert. Each Reset names the target table
                // and starts a new column list, which is then executed once.
                SQLStatement sqlstmt =new SQLStatement();
                sqlstmt.Reset("CBJournal");
                sqlstmt.addInt("JournalID", levIndex);
                sqlstmt.addString("JournalNumber", j.JournalNumber);
                sqlstmt.addString("Type", j.JournalType);
                sqlstmt.addInt("GLID", j.GLID);
                sqlstmt.addInt("TransactionTypeID", j.TransactionTypeID);
                sqlstmt.addDate("Date", j.transdate);
                sqlstmt.addInt("DatePeriod", j.DatePeriod);
                sqlstmt.addInt("Period", j.Period);
                sqlstmt.addString("Method", j.Method);
                sqlstmt.addZNString("CheckNumber", j.CheckNumber); // supporting attempt to remove checks (no check number)
                sqlstmt.addZNDateTime("CheckDate", j.CheckDate);
                sqlstmt.addString("CardNumber", j.CardNumber);
                // Null and empty BnCdNumber values are both written as an empty string through
                // addZNString. Only a non-empty value goes through addPreparedString.
                if (string.IsNullOrEmpty(j.BnCdNumber))
                {
                    sqlstmt.addZNString("BnCdNumber", "");
                }
                else
                {
                    sqlstmt.addPreparedString("BnCdNumber", j.BnCdNumber);
                }
                sqlstmt.addZNDate("CardExpDate", j.CardExpDate);
                sqlstmt.addString("EFTReference", j.EFTReference);
                sqlstmt.addString("Description", j.Description);
                // Header, detail and transfer amounts are passed through RoundCurrency before
                // storage.
                sqlstmt.addCurrency("Amount", Numeric.RoundCurrency(j.Amount));
                // Zero is treated as "no group" and stored as NULL. The same zero-to-NULL rule is
                // applied below to DeptID and to every intercompany GL id.
                if (j.CashbookBalanceSheetGroupID == 0)
                {
                    sqlstmt.addNull("CashbookBalanceSheetGroupID");
                }
                else
                {
                    sqlstmt.addInt("CashbookBalanceSheetGroupID", j.CashbookBalanceSheetGroupID);
                }
                
                sqlstmt.addString("CreatorID", Common.AppUserName);
                sqlstmt.addString("UpdatorID", Common.AppUserName);
                Connection.ExecuteStatement(sqlstmt);

                //create detail table
                string strDetailTableName = string.Empty;

                // DetailID is the 1-based position in j.Details, so the first detail row gets
                // DetailID 1.
                for (int lS = 0; lS < j.Details.Count; lS++)
                {
                    sqlstmt.Reset("CBJournalDetails");
                    sqlstmt.addInt("JournalID", levIndex);
                    sqlstmt.addInt("DetailID", lS + 1);
                    sqlstmt.addString("Description", j.Details[lS].Description);
                    sqlstmt.addInt("GLID", j.Details[lS].GLID);
                    if (j.Details[lS].DeptID == 0)
                    {
                        sqlstmt.addNull("DeptID");
                    }
                    else
                    {
                        sqlstmt.addInt("DeptID", j.Details[lS].DeptID);
                    }
                    sqlstmt.addInt("BranchID", j.Details[lS].BranchID);
                    sqlstmt.addInt("DivisionID", j.Details[lS].DivisionID);
                    sqlstmt.addInt("BalanceSheetGroupID", j.Details[lS].BalanceSheetGroupID);

                    if (j.Details[lS].IntercompanyGLID == 0)
                    {
                        sqlstmt.addNull("IntercompanyGLID");
                    }
                    else
                    {
                        sqlstmt.addInt("IntercompanyGLID", j.Details[lS].IntercompanyGLID);
                    }

                    if (j.Details[lS].CashbookIntercompanyGLID == 0)
                    {
                        sqlstmt.addNull("CashbookIntercompanyGLID");
                    }
                    else
                    {
                        sqlstmt.addInt("CashbookIntercompanyGLID", j.Details[lS].CashbookIntercompanyGLID);
                    }

                    sqlstmt.addCurrency("Amount", Numeric.RoundCurrency(j.Details[lS].Amount));
                    sqlstmt.addString("CreatorID", Common.AppUserName);
                    sqlstmt.addString("UpdatorID", Common.AppUserName);
                    Connection.ExecuteStatement(sqlstmt);
                }

                // Journals of type "R" store only header and detail rows; their Transfers and
                // Receipts collections are not written.
                if (j.JournalType != "R")
                {
                    for (int lT = 0; lT < j.Transfers.Count; lT++)
                    {
                        sqlstmt.Reset("CBJournalTransfers");
                        sqlstmt.addInt("JournalID", levIndex);
                        // Transfer rows are numbered 1, 2, … independently of the detail rows, so
                        // the same DetailID can appear in both tables.
                        sqlstmt.addInt("DetailID", lT + 1);
                        sqlstmt.addInt("GLID", j.Transfers[lT].GLID);
                        sqlstmt.addString("Description", j.Transfers[lT].Description);
                        sqlstmt.addInt("BalanceSheetGroupID", j.Transfers[lT].BalanceSheetGroupID);
                        sqlstmt.addInt("SourceBalanceSheetGroupID", j.Transfers[lT].SourceBalanceSheetGroupID);

                        if (j.Transfers[lT].InterCompanyGLID == 0)
                        {
                            sqlstmt.addNull("InterCompanyGLID");
                        }
                        else
                        {
                            sqlstmt.addInt("InterCompanyGLID", j.Transfers[lT].InterCompanyGLID);
                        }

                        if (j.Transfers[lT].SourceInterCompanyGLID == 0)
                        {
                            sqlstmt.addNull("SourceInterCompanyGLID");
                        }
                        else
                        {
                            sqlstmt.addInt("SourceInterCompanyGLID", j.Transfers[lT].SourceInterCompanyGLID);
                        }

                        sqlstmt.addCurrency("Amount", Numeric.RoundCurrency(j.Transfers[lT].Amount));
                        sqlstmt.addString("CreatorID", Common.AppUserName);
                        sqlstmt.addString("UpdatorID", Common.AppUserName);
                        Connection.ExecuteStatement(sqlstmt);
                    }

                    for (int lR = 0; lR < j.Receipts.Count; lR++)
                    {
                        sqlstmt.Reset("CBJournalReceipts");
                        sqlstmt.addInt("JournalID", levIndex);
                        sqlstmt.addInt("DetailID", lR + 1);
                        sqlstmt.addInt("ReceiptID", j.Receipts[lR].ReceiptID);
                        sqlstmt.addInt("GLID", j.Receipts[lR].GLID);
                        // Receipt and distribution amounts are stored as given, without the
                        // RoundCurrency call used for details and transfers.
                        sqlstmt.addCurrency("Amount", j.Receipts[lR].Amount);
                        sqlstmt.addString("CreatorID", Common.AppUserName);
                        sqlstmt.addString("UpdatorID", Common.AppUserName);
                        Connection.ExecuteStatement(sqlstmt);

                        // Every distribution row takes its parent receipt's DetailID (lR + 1). Two
                        // distributions of the second receipt are therefore both stored with
                        // DetailID 2.
                        for (int lD = 0; lD < j.Receipts[lR].Distributions.Count; lD++)
                        {
                            CoCBDistribution dist = j.Receipts[lR].Distributions[lD];
                            sqlstmt.Reset("CBJournalReceiptDistributions");
                            sqlstmt.addInt("JournalID", levIndex);
                            sqlstmt.addInt("DetailID", lR + 1);
                            sqlstmt.addInt("BalanceSheetGroupID", dist.BalanceSheetGroupID);

                            if (dist.IntercompanyGLID == 0)
                            {
                                sqlstmt.addNull("IntercompanyGLID");
                            }
                            else
                            {
                                sqlstmt.addInt("IntercompanyGLID", dist.IntercompanyGLID);
                            }

                            if (dist.CashbookIntercompanyGLID == 0)
                            {
                                sqlstmt.addNull("CashbookIntercompanyGLID");
                            }
                            else
                            {
                                sqlstmt.addInt("CashbookIntercompanyGLID", dist.CashbookIntercompanyGLID);
                            }

                            sqlstmt.addCurrency("Amount", dist.Amount);
                            sqlstmt.addString("CreatorID", Common.AppUserName);
                            sqlstmt.addString("UpdatorID", Common.AppUserName);
                            Connection.ExecuteStatement(sqlstmt);
                            dist = null;
                        }
                    }
                }

                //finalize statement
                sqlstmt = null;

                //Initialize Stored Procedure Command
                mobjComm = new Command();
                // Runs only after every row for this JournalID has been inserted, and within the
                // same transaction, so it sees the complete journal.
                mobjComm.SetProcedure("CB_PostJournal");
                //set Params
                mobjComm.AddID("@vi_JournalID", levIndex);

                //execute
                Connection.ExecuteCommand(mobjComm);
                mobjComm = null;

                // Reached only when every insert and the stored procedure succeeded.
                Connection.CommitTrans("CB_PostJournal", ref beginTransbeginTrans);
            }
            finally
            {
                // If the flag is still true on exit, the transaction is rolled back before the
                // exception propagates.
                if (beginTransbeginTrans)
                    Connection.RollbackTrans("CB_PostJournal", beginTransbeginTrans);
            }
            // Nothing is returned when an exception occurs, because it propagates after the
            // rollback.
            return levIndex;
        }

        /// <summary>
        /// Function to update the cashbook registers
        /// </summary>
        public static void CB_UpdateRegister(DG.Utils.CoLongs lIDs, string Cleared)
        {
            // Returns before any SQL is built. Without this check, the trim below would call
            // Substring with a negative length on an empty string.
            if (lIDs.Count == 0) return;

            StringBuilder strRegIDs = new StringBuilder();
            strRegIDs.Append(string.Empty);

            string strSql = string.Empty;

            //create RegIDs string
            for (int iX = 0; iX < lIDs.Count; iX++)
            {
                // Each ID is followed by ", ", so IDs 4 and 9 produce "4, 9, ".
                strRegIDs.Append(lIDs[iX].ToString() + ", ");
            }
            //trim final ', '
            strRegIDs = new StringBuilder(strRegIDs.ToString().Substring(0, strRegIDs.ToString().Length - 2));

            //make Sql statement
            strSql = "UPDATE CBRegister SET ";
            // Cleared and the user name are passed through SQLQuotedString before being placed in
            // the statement text.
            strSql += "Cleared = " + DG.DB.Utils.Basic.SQLQuotedString(Cleared) + ",";
            strSql += "UpdatorID = " + DG.DB.Utils.Basic.SQLQuotedString(Common.AppUserName) + ",";
            strSql += "LastUpdate = getdate() ";
            // Every listed RegisterID gets the same Cleared value, updator and server timestamp.
            // No transaction is opened here.
            strSql += "WHERE RegisterID IN (" + strRegIDs.ToString() + "); "; //finalize Sql

            //execute
            Connection.Execute(strSql);


        }
    }
}
