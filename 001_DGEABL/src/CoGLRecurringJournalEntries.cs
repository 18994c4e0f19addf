/*
 * Queues recurring standard journals that are due, then posts them as ordinary journals and
 * advances their next dates. RetrieveList copies due GLStandards rows and their detail lines into
 * the GLQJournal and GLQJournalDetails queue tables. PostEntries reads that queue back and groups
 * rows by queued journal. It adds intercompany lines, posts each journal, then updates NextDate
 * and empties the queue, all in one transaction. AutoPostMode is shared state that every query
 * filters or stamps queue rows by, so each mode works only on its own queue rows. It must be set
 * before any method is called.
 */
namespace DG.EA.BL {
    using System;
    using DG.DB;
    using DG.DB.Utils;
    using DG.Environment;
    using DG.Utils;

    [System.Runtime.InteropServices.ProgId("CoGLRecurringJournalEntries_NET.CoGLRecurringJournalEntries")]
    public class CoGLRecurringJournalEntries
    {
        const string ME_NAME = "CoGLRecurringJournalEntries";

        /// <summary>
        /// When true, also restricts queuing to standards flagged AllowEAgentPosting.
        /// </summary>
        public bool AutoPostMode { get; set; }

        public void RetrieveList(DateTime dCutOffDate)
        {
            // Empties this mode's queue first, so the detail insert below only sees journals
            // queued by this call.
            ClearList();

            SQLString SQL = null;

            // retrieve all items in GLStandards where the NextDate is <= cutoff date.
            SQL = new SQLString();
            // A standard is due when NextDate is on or before the cutoff and it has not ended. A
            // missing EndDate becomes the cutoff plus one day, which always passes the >= test.
            // Bracketed names are placeholders filled from the parameters added below.
            SQL.Append("INSERT INTO GLQJournal (StandardID, StandardNumber, Source, Reference, Description, " +
                                                    "Reversing, AutoPost, CreatorID, UpdatorID) " +
                                "SELECT StandardID, StandardNumber, Source, [@Reference], Description, Reversing, " +
                                        "[@AutoPost], [@UserID], [@UserID] " +
                                "FROM GLStandards " +
                                "WHERE NextDate <= [@CutOffDate] " +
                                    "And ISNULL(EndDate, DateAdd(dd, 1, [@CutOffDate])) >= [@CutOffDate] ");

            if (AutoPostMode == true)
            {
                SQL.Append(" AND AllowEAgentPosting = 1 ");
            }

            // The subquery has no AutoPost filter, so a standard already queued in either mode is
            // not queued again.
            SQL.Append(" AND StandardID NOT IN (SELECT StandardID FROM GLQJournal) ");

            SQL.addBool("@AutoPost", AutoPostMode);
            SQL.addString("@UserID", DG.Environment.Common.AppUserName);
            SQL.addDate("@CutOffDate", dCutOffDate);
            // Every queued journal gets the literal reference "(Next)" rather than one taken from
            // the standard.
            SQL.addString("@Reference", "(Next)");

            Connection.ExecuteSQLString(SQL);

            // now get the detail lines for each queued journal.
            SQL.Reset();

            // Copies each standard's detail lines under the queue ID assigned to its header. After
            // ClearList, this mode's headers are only the ones just inserted.
            SQL.Append("INSERT INTO GLQJournalDetails (QJournalID, DetailID, Description, GLID, DeptID, BranchID, " +
                       "DivisionID, BalanceSheetGroupID, Amount, CustomerID, JobID, CreatorID, UpdatorID) " +
                       "SELECT q.QJournalID, sd.DetailID, sd.Description, sd.GLID, sd.DeptID, sd.BranchID, " +
                       "sd.DivisionID, sd.BalanceSheetGroupID, sd.Amount, CustomerID, JobID, [@UserID], [@UserID] " +
                       "FROM GLQJournal q " +
                       "INNER JOIN GLStandardDetails sd on q.StandardID = sd.StandardID " +
                       "WHERE q.AutoPost = [@AutoPost] ");

            // The parameters are added again for the new statement text after Reset.
            SQL.addBool("@AutoPost", AutoPostMode);
            SQL.addString("@UserID", DG.Environment.Common.AppUserName);

            Connection.ExecuteSQLString(SQL);

            SQL = null;
        }

        public void ClearList()
        {
            SQLString SQL = new SQLString();

            SQL.Reset();

            // Details are deleted first because they are found through their headers. Once the
            // headers are gone, the subquery would no longer match them.
            SQL.Append("DELETE FROM GLQJournalDetails WHERE QJournalID IN (SELECT QJournalID FROM GLQJournal WHERE AutoPost = [@AutoPost]); ");
            SQL.Append("DELETE FROM GLQJournal WHERE AutoPost = [@AutoPost] ");
            SQL.addBool("@AutoPost", AutoPostMode);

            Connection.ExecuteSQLString(SQL);

            SQL = null;
        }

        /// <summary>
        /// Deletes one queued journal, details and then header, inside a single transaction.
        /// </summary>
        public void RemoveItem(int lQJournalID)
        {
            bool bFlag = false;

            try
            {
                Connection.BeginTrans("RecurringJournalEntriesRemove", ref bFlag);

                SQLStatement SQLStmt = null;

                SQLStmt = new SQLStatement();
                SQLStmt.Reset("GLQJournalDetails");
                SQLStmt.Where.Append("QJournalID = [@QJournalID]");
                SQLStmt.Where.addInt("@QJournalID", lQJournalID);
                Connection.ExecuteStatement(SQLStmt, SQLStatement.StatementType.Delete);

                SQLStmt.Reset("GLQJournal");
                SQLStmt.Where.Append("QJournalID = [@QJournalID]");
                SQLStmt.Where.addInt("@QJournalID", lQJournalID);
                Connection.ExecuteStatement(SQLStmt, SQLStatement.StatementType.Delete);

                SQLStmt = null;

                Connection.CommitTrans("RecurringJournalEntriesRemove", ref bFlag);
            }
            finally
            {
                // bFlag is passed by ref to BeginTrans and CommitTrans. When it is still true
                // here, for example after an exception in a delete, the removal is rolled back.
                if (bFlag == true)
                {
                    Connection.RollbackTrans("RecurringJournalEntriesRemove", bFlag);
                }
            }
        } // RemoveItem

        public void PostEntries(DateTime dtTransdate, int lPeriod)
        {
            bool bFlag = false;
            Results rsJournal = null;

            try
            {
                SQLString SQL = new SQLString();
                // Ordering by QJournalID and then DetailID keeps each journal's lines together,
                // which the change-of-ID grouping in the loop depends on.
                SQL.Append("SELECT j.QJournalID, j.StandardNumber, j.Source, j.Reference, j.Description [JDescription], " +
                                  "j.Reversing, " +
                                  "jd.DetailID, jd.Description [JDDescription], jd.GLID, jd.DeptID, jd.BranchID, jd.DivisionID, jd.BalanceSheetGroupID, jd.Amount, jd.CustomerID, jd.JobID " +
                           "FROM GLQJournal j " +
                           "INNER JOIN GLQJournalDetails jd on j.QJournalID = jd.QJournalID " +
                           "WHERE AutoPost = [@AutoPost] " +
                           "ORDER BY jd.QJournalID, jd.DetailID ");

                SQL.addBool("@AutoPost", AutoPostMode);

                int iDatePeriod = 0;

                CoGL gl = null;
                CoGLJournal g = null;
                CoGLJournalDetail detail = null;
                int lLastQJournalID = Basic.IDNull;

                if (Connection.GetNestedResults(SQL.getSQLString(), out rsJournal))
                {
                    gl = new CoGL();
                    // One date period, derived from dtTransdate, and one period number, lPeriod,
                    // apply to every journal posted in this run.
                    iDatePeriod = gl.MakeDatePeriod(CoDBUtilities.GL_GetPeriod(CoDBUtilities.GL_PERIOD_MODULE_ENUM.GL), dtTransdate);

                    // A single CoGLJournal object is reused. Its details are cleared and its
                    // header fields overwritten for each queued journal.
                    g = new CoGLJournal();

                    g.TransDate = dtTransdate;
                    g.DatePeriod = iDatePeriod;
                    g.Period = lPeriod;

                    lLastQJournalID = 0;
                    // The transaction begins only when results were returned. It spans all
                    // postings, the next-date update and the clearing of the queue.
                    Connection.BeginTrans(ME_NAME + ".PostEntries", ref bFlag);

                    while (rsJournal.HasMoreRecords())
                    {
                        if (lLastQJournalID != rsJournal.FieldValueID("QJournalID"))
                        {
                            //  First time through - don't until the end, it might be the last one.
                            if (lLastQJournalID != Basic.IDNull)
                            {
                                //Reached the next journal in the resultset
                                //Journal should be ready to write unless it is the first pass
                                CoCollection<CoGLJournalDetail> intercoDetails = CoConnection.Instance.GL.PreviewIntercompanyJournalDetails(
                                    g.Details, g.ReduceIntercompanyBalances);
                                // Intercompany lines are computed from the journal's current lines
                                // and appended before posting.
                                for (int i = 0; i < intercoDetails.Count; i++)
                                {
                                    CoGLJournalDetail intercoDetail = intercoDetails[i];
                                    g.Details.Add(intercoDetail);
                                }
                                gl.PostJournal(g);
                            }

                            //  First or just completed a loop add these
                            lLastQJournalID = rsJournal.FieldValueID("QJournalID");
                            g.Details.Clear();
                            g.Source = rsJournal.FieldValueString("Source");
                            g.Reference = rsJournal.FieldValueString("Reference");
                            g.Description = rsJournal.FieldValueString("JDescription");
                            g.Reversing = rsJournal.FieldValueBool("Reversing");
                        }

                        //  Add the details
                        detail = g.CreateJournalDetail();
                        detail.Description = rsJournal.FieldValueString("JDDescription");
                        // Optional IDs use NZ readers because their columns can be NULL. GLID and
                        // Amount use the plain readers.
                        detail.GLID = rsJournal.FieldValueInt("GLID");
                        detail.DeptID = rsJournal.NZFieldValueInt("DeptID");
                        detail.BranchID = rsJournal.NZFieldValueInt("BranchID");
                        detail.DivisionID = rsJournal.NZFieldValueInt("DivisionID");
                        detail.BalanceSheetGroupID = rsJournal.NZFieldValueInt("BalanceSheetGroupID");
                        detail.Amount = rsJournal.FieldValueCurrency("Amount");
                        detail.CustomerID = rsJournal.NZFieldValueInt("CustomerID");
                        detail.JobID = rsJournal.NZFieldValueInt("JobID");
                        g.Details.Add(detail);
                        detail = null;

                        //  moveNext gets next line item
                        rsJournal.MoveNext();
                    }

                    // The loop posts a journal only when the next one starts, so the last journal
                    // is completed and posted here after the rows run out.
                    CoCollection<CoGLJournalDetail> itcDetails = CoConnection.Instance.GL.PreviewIntercompanyJournalDetails(
                        g.Details, g.ReduceIntercompanyBalances);
                    for (int i = 0; i < itcDetails.Count; i++)
                    {
                        CoGLJournalDetail itcDetail = itcDetails[i];
                        g.Details.Add(itcDetail);
                    }
                    if (lLastQJournalID != Basic.IDNull)
                    {
                        gl.PostJournal(g);
                    }

                    // This must run before ClearList. It finds the standards to advance by joining
                    // GLQJournal, which ClearList then empties.
                    UpdateNextDates();

                    ClearList();

                    Connection.CommitTrans(ME_NAME + ".PostEntries", ref bFlag);

                    gl = null;
                    g = null;
                }
                SQL = null;
            }
            finally
            {
                // A rollback happens only if bFlag is still true, for example when posting throws
                // before CommitTrans. The results are closed in every case.
                if (bFlag == true)
                {
                    Connection.RollbackTrans(ME_NAME + ".PostEntries", bFlag);
                }
                Connection.CloseResults(rsJournal);
                rsJournal = null;
            }
        }

        /// <summary>
        /// Advances NextDate for the standards queued in the current mode by their posting cycle's
        /// length in months. f_EndOfMonthOrDayOfMonthDate then adjusts the result using the
        /// standard's TargetDay.
        /// </summary>
        private void UpdateNextDates()
        {
            SQLString SQL = new SQLString();
            SQL.Reset();

            SQL.Append("DECLARE @DateTargetBeg AS DATETIME,\r\n");
            SQL.Append("\t\t@DateTarget AS DATETIME,  \r\n");
            SQL.Append("\t\t@TargetDay INT\r\n");
            SQL.Append("\r\n");
            // Cycle length is Months plus Years × 12. For example, Months 3, Years 0 moves
            // NextDate three months, and Months 0, Years 1 moves it twelve. The variables hold one
            // value taken from the rows this SELECT reads. The UPDATE below writes that single
            // @DateTarget to every matched standard.
            SQL.Append("SELECT @DateTargetBeg = DateAdd(mm, bc.Months + (bc.Years * 12), s.NextDate),\r\n");
            SQL.Append("        @TargetDay = s.TargetDay\r\n");
            SQL.Append("FROM GLStandards s\r\n");
            SQL.Append("    INNER JOIN GLQJournal j ON s.StandardID = j.StandardID AND j.AutoPost = [@AutoPost]\r\n");
            SQL.Append("    INNER JOIN SCBillingCycles bc ON s.PostingCycleID = bc.BillingCycleID\r\n");
            SQL.Append("WHERE s.NextDate IS NOT NULL\r\n");
            SQL.Append("\r\n");
            // When no row matched, @DateTargetBeg stays NULL and the function is not called.
            SQL.Append("IF @DateTargetBeg IS NOT NULL\r\n");
            SQL.Append("BEGIN\r\n");
            SQL.Append("\tSELECT @DateTarget = [dbo].[f_EndOfMonthOrDayOfMonthDate] (@DateTargetBeg, @TargetDay)\r\n");
            SQL.Append("END\r\n");
            SQL.Append("\r\n");
            SQL.Append("UPDATE s SET s.NextDate = @DateTarget\r\n");
            SQL.Append("FROM GLStandards s\r\n");
            SQL.Append("INNER JOIN GLQJournal j ON s.StandardID = j.StandardID AND j.AutoPost = [@AutoPost]\r\n");
            SQL.Append("WHERE s.NextDate IS NOT NULL");

            SQL.addBool("@AutoPost", AutoPostMode);

            Connection.ExecuteSQLString(SQL);

            SQL = null;
        } // UpdateNextDates
    }
}
