/*
 * Provides static general-ledger routines. They keep the open posting period as a comma-separated
 * value through Core, map dates to period numbers of the form year*100+period using a list of
 * period start texts, and post journals, budgets, voids, corrections and year-end closing entries
 * through stored procedures and SQL inside named transactions. GL_VoidJournal, GL_PostCorrecting
 * and the closing methods all post through GL_PostJournal. Period arithmetic reads the period list
 * from CoDBUtilities.GL_GetPeriods and bit 0 of GL_PostYearFlag, which labels a fiscal year by the
 * calendar year it starts in or the one after. The intercompany preview totals detail amounts per
 * balance sheet group and pairs positive and negative groups into offsetting receivable and
 * payable lines.
 */
using System;
using DG.DB.Utils;
using DG.DB;
using DG.Utils;
using DG.Utils.Conversion;
using System.Collections;


namespace DG.EA.BL
{
    using DG.Environment;
    /// <summary>
    /// General Ledger Library
    /// </summary>
    internal class GLLibrary
    {

        private const int PERIOD_CLOSE = 1;

        private const int DATE_CLOSE = 2;

        private const String ME_NAME = "GLLibrary";

        /// <summary>
        /// Joins the period start texts with commas and stores them as one string through
        /// Core.SetRegValueString. The Substring call cuts off the comma that the loop leaves after
        /// the last entry. With an empty ssPeriods the length passed to Substring becomes -1, and
        /// it throws ArgumentOutOfRangeException.
        /// </summary>
        [Obsolete("To be removed in the next major version, along with CoEngine. This is only used by CoEngine, which is also obsolete.")]
        public static void GL_SetPeriods(int lParentID, String strSubKey, String strName, CoStrings ssPeriods)
        {
            String strPeriods = String.Empty;
            String strTmp = String.Empty;
            ;

            int iPeriods = ssPeriods.Count;
            for (int i = 0; i < iPeriods; i++)
                strPeriods = strPeriods + ssPeriods[i] + ",";
            strPeriods = strPeriods.Substring(0, strPeriods.Length - 1);
            Core.SetRegValueString(lParentID, strSubKey, strName, strPeriods);
        }

        /// <summary>
        /// Reads the open posting period from a string of four comma-separated fields: period,
        /// year, allow-past flag and allow-future flag, in the order GL_SetPeriod writes them. For
        /// example, text such as 3,Y,1,0, with Y a year number, yields Period 3, Year Y, AllowPast
        /// true and AllowFuture false. A period or year that is not an integer makes int.Parse
        /// throw.
        /// </summary>
        public static CoGLPeriod GL_GetPeriod(int lParentID, String strSubKey, String strName)
        {
            CoGLPeriod p = null;
            String pstr = String.Empty;
            String lstr = String.Empty;
            ;

            p = new CoGLPeriod();
            pstr = Convert.ToString(Core.GetRegValue(lParentID, strSubKey, strName));
            // The four StrToken calls take the fields in order, with pstr passed by ref to hold
            // the text that is still unread.
            lstr = Token.StrToken(pstr, (","), ref pstr);
            p.Period = int.Parse(lstr);
            lstr = Token.StrToken(pstr, (","), ref pstr);
            p.Year = int.Parse(lstr);
            lstr = Token.StrToken(pstr, (","), ref pstr);
            // A flag is true for the word true in any letter case and false for the word false.
            // Any other text is parsed as a number, where nonzero means true. GL_SetPeriod writes
            // 1 or 0, so stored values take the numeric branch. Text that is neither word nor
            // number makes double.Parse throw.
            p.AllowPast = lstr.ToLower().Equals("true") || !lstr.ToLower().Equals("false") && Convert.ToBoolean(double.Parse(lstr));
            lstr = Token.StrToken(pstr, (","), ref pstr);
            p.AllowFuture = lstr.ToLower().Equals("true") || !lstr.ToLower().Equals("false") && Convert.ToBoolean(double.Parse(lstr));
            return p;
        }

        /// <summary>
        /// Writes the period in the four-field layout that GL_GetPeriod parses, encoding both flags
        /// as 1 or 0. For example, period 4 of year Y with AllowPast false and AllowFuture true
        /// becomes 4,Y,0,1.
        /// </summary>
        public static void GL_SetPeriod(int lParentID, String strSubKey, String strName, CoGLPeriod p)
        {
            String pstr = String.Empty;
            ;

            pstr = p.Period.ToString() + ",";
            pstr = pstr + p.Year.ToString() + ",";
            pstr = pstr + (p.AllowPast ? "1" : "0") + ",";
            pstr += (p.AllowFuture ? "1" : "0");
            Core.SetRegValueString(lParentID, strSubKey, strName, pstr);
        }

        /// <summary>
        /// Callers append a year to a period start text before calling this. Passing the culture
        /// from General.enUSCulture makes the parse independent of the thread's current culture.
        /// </summary>
        private static DateTime ParsePeriodToDate(string sPeriodString)
        {
            return DateTime.Parse(sPeriodString, DG.Utils.Conversion.General.enUSCulture);
        }

        /// <summary>
        /// Maps a date to its date period: year*100 plus the one-based index of the period that
        /// contains dt. ssPeriods holds each period's start as month-and-day text in fiscal order,
        /// beginning with period 1. It must not be empty, because ssPeriods[0] is read
        /// unconditionally.
        /// </summary>
        public static int GL_MakeDatePeriod(CoStrings ssPeriods, CoGLPeriod p, DateTime dt)
        {
            DateTime dtPeriod = Basic.DateNull;
            int lYear = dt.Year;
            int i = 0;
            DateTime dtLow = Basic.DateNull;

            // Start from period 1 in dt's calendar year. If that start lies after dt, dt belongs
            // to the fiscal year that began in the previous calendar year, so the year and the
            // lower bound both move back one year.
            dtLow = ParsePeriodToDate(ssPeriods[i] + " " + lYear.ToString());
            if (dtLow > dt)
            {
                lYear--;
                dtLow = dtLow.AddYears(-1);
            }
            // Walk the boundaries. Each next start is parsed in lYear and moved one year ahead if
            // it falls before the previous bound, which happens once the fiscal year crosses a
            // calendar year end. Every start after that also lands before dtLow and is moved too.
            // The loop stops at the first boundary after dt. If there is none, i ends at the last
            // index and dt falls in the last period. Example: twelve monthly periods from month 7,
            // with dt on day 15 of month 9 of year Y. The month 8 and 9 starts are not after dt
            // but the month 10 start is, so i is 2 and the result is Y*100+3.
            while (i < ssPeriods.Count - 1)
            {
                dtPeriod = ParsePeriodToDate(ssPeriods[i + 1] + " " + lYear.ToString());
                if (dtPeriod < dtLow)
                    dtPeriod = dtPeriod.AddYears(1);
                if (dt < dtPeriod)
                    break;
                else
                {
                    dtLow = dtPeriod;
                    i++;
                }
            }
            // With bit 0 of GL_PostYearFlag set, the fiscal year carries the label of the calendar
            // year after the one it started in, so the example above gives (Y+1)*100+3.
            // GL_GetPeriodStartDate subtracts one again under the same flag.
            if ((CoDBUtilities.GL_PostYearFlag & 1) == 1)
                lYear++;
            return lYear * 100 + (i + 1);
        }

        /// <summary>
        /// Chooses the posting period: the open period p.Year*100+p.Period, unless the date period
        /// is earlier with AllowPast set or later with AllowFuture set, in which case the date
        /// period is kept. Example: with open period Y*100+5 and AllowPast false, date period
        /// Y*100+3 becomes Y*100+5. Y*100+7 with AllowFuture true stays Y*100+7. An equal date
        /// period gives the same number either way.
        /// </summary>
        public static int GL_MakePostPeriod(CoGLPeriod p, int lDateperiod)
        {
            int lPostPeriod = p.Year * 100 + p.Period;

            if (lDateperiod < lPostPeriod && p.AllowPast)
                return lDateperiod;
            else if (lDateperiod > lPostPeriod && p.AllowFuture)
                return lDateperiod;

            return lPostPeriod;
        }

        /// <summary>
        /// Advances a year*100+period number by one period, wrapping after the last entry of
        /// CoDBUtilities.GL_GetPeriods. With twelve periods, Y*100+4 becomes Y*100+5 and Y*100+12
        /// becomes (Y+1)*100+1. The division by 100 requires a period part below 100.
        /// </summary>
        public static int GL_MakeNextPostPeriod(int lPostPeriod)
        {
            CoStrings ssPeriods = CoDBUtilities.GL_GetPeriods;
            int lYear = lPostPeriod / 100;
            int lPeriod = lPostPeriod % 100 + 1;
            if (lPeriod > ssPeriods.Count)
            {
                lYear++;
                lPeriod = 1;
            }
            return lYear * 100 + lPeriod;
        }

        /// <summary>
        /// Returns the first day of a posting period by looking up its start text in
        /// CoDBUtilities.GL_GetPeriods. The period part becomes a zero-based index, so it must run
        /// from 1 to the list's count. A period part of 0 or above the count gives an index outside
        /// the list.
        /// </summary>
        public static DateTime GL_GetPeriodStartDate(int lPostPeriod)
        {
            CoStrings ssPeriods = CoDBUtilities.GL_GetPeriods;
            int lYear = lPostPeriod / 100;
            int lPeriod = lPostPeriod % 100 - 1;
            String strPeriod = ssPeriods[lPeriod];

            // A period whose start month is earlier than period 1's start month falls in the
            // calendar year after the fiscal year's start. Example: period 1 in month 7 and period
            // 8 in month 2 give 7 > 2, so period 8 is parsed in lYear+1. Only months are compared,
            // so a period starting in period 1's month stays in lYear.
            if (ParsePeriodToDate(ssPeriods[0] + ", " + lYear.ToString()).Month > ParsePeriodToDate(strPeriod + ", " + lYear.ToString()).Month)
                lYear++;
            // Under bit 0 of GL_PostYearFlag the period number carries the following year, as
            // GL_MakeDatePeriod produces it, so one is taken off to get back to the starting
            // calendar year.
            if ((CoDBUtilities.GL_PostYearFlag & 1) == 1)
                lYear += -1;
            return ParsePeriodToDate(strPeriod + ", " + lYear.ToString());
        }

        /// <summary>
        /// A period ends the day before the next one starts. For the last period,
        /// GL_MakeNextPostPeriod moves to period 1 of the next year, so Y*100+12 ends the day
        /// before (Y+1)*100+1 begins.
        /// </summary>
        public static DateTime GL_GetPeriodEndDate(int lperiod)
        {
            int lEndingPeriod = GL_MakeNextPostPeriod(lperiod);
            return GL_GetPeriodStartDate(lEndingPeriod).AddDays(-1);
        }

        /// <summary>
        /// Merges details that share the same trimmed Description, GLID and DeptID (DeptID compared
        /// after ConvertNull.Nz) and sums their amounts into new detail objects. Result order
        /// follows each key's first occurrence, and only Description, GLID, DeptID and Amount are
        /// copied. Example: amounts 100 and 50 on one account and department, described as Rent and
        /// as Rent with a trailing space, become one line of 150. Each input is matched by a linear
        /// scan of the result.
        /// </summary>
        public static CoGLJournalDetails GL_ConsolidateDetails(CoGLJournalDetails jds)
        {
            CoGLJournalDetail jd = null;
            int iarr = 0;
            CoGLJournalDetails nds = new CoGLJournalDetails();
            for (int i = 0; i < jds.Count; i++)
            {
                // After this scan iarr points at the matching result line, or equals nds.Count
                // when no line matches.
                for (iarr = 0; iarr < nds.Count; ++iarr)
                {
                    if ((jds[i].Description.Trim() == nds[iarr].Description) && (jds[i].GLID == nds[iarr].GLID) &&
                     (DG.Utils.Obsolete.Conversion.ConvertNull.Nz(jds[i].DeptID) == DG.Utils.Obsolete.Conversion.ConvertNull.Nz(nds[iarr].DeptID)))
                        break;
                }
                // No match, so a new line is started with the trimmed description and the DeptID
                // of this first occurrence.
                if (iarr >= nds.Count)
                {
                    jd = new CoGLJournalDetail()
                    {
                        Description = jds[i].Description.Trim(),
                        GLID = jds[i].GLID,
                        DeptID = jds[i].DeptID,
                        Amount = jds[i].Amount
                    };
                    nds.Add(jd);
                }
                else
                {
                    // Matched, so the amount is added to the existing result line. The input
                    // detail is not changed.
                    nds[iarr].Amount += jds[i].Amount;
                }
            }
            return nds;
        }

        /// <summary>
        /// Posts a journal header and its details through the GL_PostJournal and
        /// GL_PostJournalDetail procedures inside the GLJournal transaction. The new ID is written
        /// into jnl.JournalID and also returned. When jnl.Reversing is set, a reversing journal
        /// with negated amounts is posted first in the next posting period. The finally block rolls
        /// back whenever bTransSet is still true, which covers any exception thrown before
        /// CommitTrans.
        /// </summary>
        public static int GL_PostJournal(CoGLJournal jnl, bool bCloseYear)
        {
            int lPostedReversingID = 0;
            int lJournalID = 0;
            Command cmd = null;
            Command cmdReverse = null;
            bool bTransSet = false;
            try
            {
                Connection.BeginTrans("GLJournal", ref bTransSet);
                Results rs = null;

                bool bFound = false;

                // A reference accepted by Consts.IsNextRegCounterKey is replaced by values from
                // counter R under knGL until one is found that no G/L-module journal uses. The
                // loop ends when GetResults returns false for the lookup, and each lookup's
                // results are closed before the next value is drawn.
                if (Consts.IsNextRegCounterKey(jnl.Reference))
                {
                    bFound = true;
                    while (bFound)
                    {
                        jnl.Reference = Core.GetRegCounterEZ(Core.REG_SUBKEY_ENUM.knGL, "R");
                        if (!Connection.GetResults("SELECT 1 FROM GLJournal WHERE Module = 'G/L' AND Reference = " + Basic.SQLQuotedString(jnl.Reference), out rs))
                            bFound = false;
                        Connection.CloseResults(rs);
                    }
                }

                // The reversal is posted before the main journal because the main header needs its
                // journal ID for @vi_ReversingID. It keeps TransDate and DatePeriod, takes the
                // posting period after jnl.Period from GL_MakeNextPostPeriod, and prefixes the
                // description with [Reverse], cut to 255 characters.
                if (jnl.Reversing)
                {
                    cmdReverse = new Command();
                    cmdReverse.SetProcedure("GL_PostJournal", 13);
                    cmdReverse.AddString("@vs_UserID", Common.AppUserName, 8);
                    cmdReverse.AddDate("@vd_Date", jnl.TransDate);
                    cmdReverse.AddInt("@vi_DatePeriod", jnl.DatePeriod);
                    cmdReverse.AddInt("@vi_Period", GL_MakeNextPostPeriod(jnl.Period));
                    cmdReverse.AddString("@vs_Module", "G/L", 5);
                    cmdReverse.AddString("@vs_Source", jnl.Source, 15);
                    cmdReverse.AddString("@vs_Reference", jnl.Reference, 15);
                    cmdReverse.AddString("@vs_Description", ("[Reverse] " + jnl.Description).Substring(0, System.Math.Min(("[Reverse] " + jnl.Description).Length, 255)), 255);
                    cmdReverse.AddBool("@vb_Reversing", jnl.Reversing);
                    cmdReverse.AddID("@ri_JournalID", 0, Command.ParameterDirection.dgPDOutput);
                    cmdReverse.AddZNID("@vi_ReversingID", Basic.IDNull);
                    cmdReverse.AddBool("@vb_CloseYear", bCloseYear);
                    cmdReverse.AddZNID("@vi_TransTypeID", Basic.IDNull);
                    cmdReverse.AddBool("@vb_ReduceIntercompanyBalances", jnl.ReduceIntercompanyBalances);

                    Connection.ExecuteCommand(cmdReverse);
                    lPostedReversingID = cmdReverse.ParameterID("@ri_JournalID");


                    // Reversal details repeat the main details with the amount negated and the
                    // same one-based DetailID sequence, so the two journals cancel line by line.
                    for (int i = 0; i < jnl.Details.Count; i++)
                    {
                        cmdReverse = new Command();
                        cmdReverse.SetProcedure("GL_PostJournalDetail", 13);
                        cmdReverse.AddString("@vs_UserID", Common.AppUserName, 8);
                        cmdReverse.AddInt("@vi_JournalID", lPostedReversingID);
                        cmdReverse.AddInt("@vi_DetailID", i + 1);
                        cmdReverse.AddString("@vs_Description", jnl.Details[i].Description, 255);
                        cmdReverse.AddInt("@vi_GLID", jnl.Details[i].GLID);
                        cmdReverse.AddZNInt("@vi_DeptID", jnl.Details[i].DeptID);
                        cmdReverse.AddCurrency("@vm_Amount", -jnl.Details[i].Amount);
                        cmdReverse.AddZNInt("@vi_BranchID", jnl.Details[i].BranchID);
                        cmdReverse.AddZNInt("@vi_DivisionID", jnl.Details[i].DivisionID);
                        cmdReverse.AddZNInt("@vi_BalanceSheetGroupID", jnl.Details[i].BalanceSheetGroupID);
                        cmdReverse.AddZNInt("@vi_CustomerID", jnl.Details[i].CustomerID);
                        cmdReverse.AddZNInt("@vi_IntercompanyBalanceSheetGroupID", jnl.Details[i].IntercompanyBalanceSheetGroupID);
                        cmdReverse.AddZNInt("@vi_JobID", jnl.Details[i].JobID);
                        Connection.ExecuteCommand(cmdReverse);

                    }
                    cmdReverse = null;
                }

                cmd = new Command();
                cmd.SetProcedure("GL_PostJournal", 13);
                cmd.AddString("@vs_UserID", Common.AppUserName, 8);
                cmd.AddDate("@vd_Date", jnl.TransDate);
                cmd.AddInt("@vi_DatePeriod", jnl.DatePeriod);
                cmd.AddInt("@vi_Period", jnl.Period);
                cmd.AddString("@vs_Module", "G/L", 5);
                cmd.AddString("@vs_Source", jnl.Source, 15);
                cmd.AddString("@vs_Reference", jnl.Reference, 15);
                cmd.AddString("@vs_Description", jnl.Description, 255);
                // The main journal is always posted as non-reversing, with the link kept through
                // @vi_ReversingID. Both this journal and the reversal post @vb_CloseYear from
                // bCloseYear.
                cmd.AddBool("@vb_Reversing", false);
                cmd.AddID("@ri_JournalID", 0, Command.ParameterDirection.dgPDOutput);
                // lPostedReversingID stays 0 unless a reversal was posted above.
                cmd.AddZNID("@vi_ReversingID", lPostedReversingID);
                cmd.AddBool("@vb_CloseYear", bCloseYear);
                cmd.AddZNID("@vi_TransTypeID", Basic.IDNull);
                cmd.AddBool("@vb_ReduceIntercompanyBalances", jnl.ReduceIntercompanyBalances);

                Connection.ExecuteCommand(cmd);
                lJournalID = cmd.ParameterID("@ri_JournalID");

                jnl.JournalID = lJournalID;

                // DetailID runs 1, 2, 3 and so on, in the order of jnl.Details.
                for (int i = 0; i < jnl.Details.Count; i++)
                {
                    cmd = new Command();
                    cmd.SetProcedure("GL_PostJournalDetail", 13);
                    cmd.AddString("@vs_UserID", Common.AppUserName, 8);
                    cmd.AddInt("@vi_JournalID", lJournalID);
                    cmd.AddInt("@vi_DetailID", i + 1);
                    cmd.AddString("@vs_Description", jnl.Details[i].Description, 255);
                    cmd.AddInt("@vi_GLID", jnl.Details[i].GLID);
                    cmd.AddZNInt("@vi_DeptID", jnl.Details[i].DeptID);
                    cmd.AddCurrency("@vm_Amount", jnl.Details[i].Amount);
                    cmd.AddZNInt("@vi_BranchID", jnl.Details[i].BranchID);
                    cmd.AddZNInt("@vi_DivisionID", jnl.Details[i].DivisionID);
                    cmd.AddZNInt("@vi_BalanceSheetGroupID", jnl.Details[i].BalanceSheetGroupID);
                    cmd.AddZNInt("@vi_CustomerID", jnl.Details[i].CustomerID);
                    cmd.AddZNInt("@vi_IntercompanyBalanceSheetGroupID", jnl.Details[i].IntercompanyBalanceSheetGroupID);
                    cmd.AddZNInt("@vi_JobID", jnl.Details[i].JobID);

                    Connection.ExecuteCommand(cmd);
                    cmd = null;
                }

                cmd = null;

                Connection.CommitTrans("GLJournal", ref bTransSet);

            }
            finally
            {
                if (bTransSet) Connection.RollbackTrans("GLJournal", bTransSet);
            }

            return lJournalID;
        }

        /// <summary>
        /// Posts with bCloseYear false. Only PostClosingTransaction in this class passes true.
        /// </summary>
        public static int GL_PostJournal(CoGLJournal jnl)
        {
            return GL_PostJournal(jnl, false);
        }

        /// <summary>
        /// Saves a budget by replacing it. When a budget with the same BudgetNumber exists, its
        /// details and header are deleted and its BudgetID is reused. Otherwise a new ID comes from
        /// counter Budget under knGL. The header and every detail are then inserted inside the
        /// GL_PostBudget transaction. Re-posting therefore removes any detail rows not present in
        /// Budget.Details. Returns the BudgetID.
        /// </summary>
        public static int GL_PostBudget(CoGLBudget Budget)
        {
            int lID = 0;
            bool bTransSet = false;
            try
            {
                Connection.BeginTrans("GL_PostBudget", ref bTransSet);
                Results rs = null;
                SQLStatement stmt = null;
                SQLString sql = null;

                stmt = new SQLStatement();
                sql = new SQLString();
                sql.Append("SELECT BudgetID FROM GLBudgets WHERE BudgetNumber=[@BudgetNumber]");
                sql.addString("@BudgetNumber", Budget.BudgetNumber);
                if (Connection.ExecuteSQLStringWithRs(sql, out rs))
                {
                    lID = rs.FieldValueInt("BudgetID");
                    stmt.Reset("GLBudgetDetails");
                    stmt.Where.Append("BudgetID=[@BudgetID]");
                    stmt.Where.addInt("@BudgetID", lID);
                    Connection.ExecuteStatement(stmt, SQLStatement.StatementType.dgStatementTypeDelete);
                    stmt.Reset("GLBudgets");
                    stmt.Where.Append("BudgetID=[@BudgetID]");
                    stmt.Where.addInt("@BudgetID", lID);
                    Connection.ExecuteStatement(stmt, SQLStatement.StatementType.dgStatementTypeDelete);
                }
                else
                    lID = int.Parse(Core.GetRegCounterEZ(Core.REG_SUBKEY_ENUM.knGL, "Budget"));

                Connection.CloseResults(rs);
                sql = null;

                // The header is inserted with lID whether that ID was reused or newly drawn, so a
                // replaced budget keeps its BudgetID.
                stmt.Reset("GLBudgets");
                stmt.addInt("BudgetID", lID);
                stmt.addString("BudgetNumber", Budget.BudgetNumber);
                stmt.addString("BudgetName", Budget.BudgetName);
                stmt.addString("Remarks", Budget.Remarks);
                stmt.addBool("Active", Budget.Active);
                stmt.addString("CreatorID", Common.AppUserName);
                stmt.addString("UpdatorID", Common.AppUserName);
                Connection.ExecuteStatement(stmt, SQLStatement.StatementType.dgStatementTypeInsert, false);

                for (int i = 0; i < Budget.Details.Count; i++)
                {
                    stmt.Reset("GLBudgetDetails");
                    stmt.addInt("BudgetID", lID);
                    stmt.addInt("GLID", Budget.Details[i].GLID);
                    stmt.addInt("Period", Budget.Details[i].Period);
                    stmt.addZNInt("DeptID", Budget.Details[i].DeptID);
                    stmt.addCurrency("Amount", Numeric.RoundCurrency(Budget.Details[i].Amount));
                    stmt.addString("CreatorID", Common.AppUserName);
                    stmt.addString("UpdatorID", Common.AppUserName);
                    Connection.ExecuteStatement(stmt, SQLStatement.StatementType.dgStatementTypeInsert, false);
                }

                stmt = null;
                Connection.CommitTrans("GL_PostBudget", ref bTransSet);
                return lID;
            }
            finally
            {
                if (bTransSet) Connection.RollbackTrans("GL_PostBudget", bTransSet);
            }
        }

        /// <summary>
        /// Voids journal lJournalID into period lperiod using jnl.VoidReference, then posts jnl as
        /// the corrected journal, and returns the new journal's ID. The void comes first. Both
        /// steps run between BeginTrans and CommitTrans of the GLCorrecting transaction, and the
        /// finally block rolls back if either throws while the flag is set.
        /// </summary>
        public static int GL_PostCorrecting(int lJournalID, int lperiod, CoGLJournal jnl, DateTime dtVoidDate, int iDatePeriod)
        {
            int lJournalID2 = 0;
            bool bTransSet = false;
            try
            {
                Connection.BeginTrans("GLCorrecting", ref bTransSet);

                GL_VoidJournal(lJournalID, lperiod, jnl.VoidReference, dtVoidDate, iDatePeriod);

                lJournalID2 = GL_PostJournal(jnl);

                Connection.CommitTrans("GLCorrecting", ref bTransSet);
                return lJournalID2;
            }
            finally
            {
                if (bTransSet) Connection.RollbackTrans("GLCorrecting", bTransSet);
            }
        }

        /// <summary>
        /// Voids a journal. It loads the journal, negates every detail amount and posts the result
        /// as a new journal through GL_PostJournal, then flags both journals with two updates. The
        /// new description is [Void] followed by Module-Source-Reference and the old description,
        /// cut to 255 characters. The reference is replaced by strReference.
        /// </summary>
        public static void GL_VoidJournal(int lJournalID, int lperiod, String strReference, DateTime dtVoidDate, int iDatePeriod)
        {
            CoGLJournal pj = null;
            int lNewJournalID = Basic.IDNull;

            pj = new CoGLJournal();
            pj.Load(false, lJournalID);
            // Passing Basic.DateNull as dtVoidDate keeps the original transaction date and date
            // period. The posting period is replaced by lperiod in every case.
            if (dtVoidDate != Basic.DateNull)
            {
                pj.TransDate = dtVoidDate;
                pj.DatePeriod = iDatePeriod;
            }
            pj.Period = lperiod;
            pj.Description = ("[Void] " + pj.Module + "-" + pj.Source + "-" + pj.Reference + " " + pj.Description).Substring(0, System.Math.Min(("[Void] " + pj.Module + "-" + pj.Source + "-" + pj.Reference + " " + pj.Description).Length, 255));
            pj.Reference = strReference;
            // A journal that was posted with a reversal has ReversingID above 0. Setting Reversing
            // makes GL_PostJournal also reverse the void, with the original amounts, in the period
            // after lperiod. The original journal, its reversal, the void and the void's reversal
            // then net to zero.
            pj.Reversing = pj.ReversingID > 0;

            for (int i = 0; i < pj.Details.Count; i++)
                pj.Details[i].Amount = -pj.Details[i].Amount;

            lNewJournalID = GL_PostJournal(pj);

            SQLString sql;
            sql = new SQLString();
            sql.Reset();
            // The voiding journal is flagged Void and points back to the original through VoidID.
            sql.Append("UPDATE GLJournal " +
            " SET VoidID = [@JournalID], Void = 1 " +
            " WHERE JournalID = [@VoidingID]");
            sql.addID("@JournalID", lJournalID);
            sql.addID("@VoidingID", lNewJournalID);
            Connection.ExecuteSQLString(sql);

            sql.Reset();
            // The original journal is flagged Void too. This update does not set its VoidID.
            sql.Append("UPDATE GLJournal " +
            " SET Void = 1 " +
            " WHERE JournalID = [@JournalID]");
            sql.addID("@JournalID", lJournalID);
            Connection.ExecuteSQLString(sql);

            sql = null;
        }
        /// <summary>
        /// Moves the stored open posting period forward by one, wrapping to period 1 of the next
        /// year after the last entry of ssPeriods. AllowPast and AllowFuture are read and written
        /// back unchanged. Example with twelve periods: 12,Y,1,0 becomes 1,Y+1,1,0. The ref
        /// parameters strSubKey and strName are only read.
        /// </summary>
        public static void GL_ClosePeriod(CoStrings ssPeriods, int lParentID, ref String strSubKey, ref String strName)
        {
            CoGLPeriod p = null;

            p = GL_GetPeriod(lParentID, strSubKey, strName);
            p.Period++;
            if (p.Period > ssPeriods.Count)
            {
                p.Year++;
                p.Period = 1;
            }
            GL_SetPeriod(lParentID, strSubKey, strName, p);
        }

        /// <summary>
        /// Closes fiscal year lyear into the retained earnings account lGLID by posting two closing
        /// journals inside the GL_CloseYear transaction: one built from period-basis entries and
        /// one from date-basis entries. It then advances PostYear under knGL when PostYear equals
        /// lyear.
        /// </summary>
        public static void GL_CloseYear(CoStrings ssPeriods, int lyear, int lGLID)
        {
            DateTime dt = Basic.DateNull;
            int lperiod = 0;
            String cSource = String.Empty;
            currency cAmount = (currency)0;
            bool bTransSet = false;
            try
            {
                Connection.BeginTrans("GL_CloseYear", ref bTransSet);

                // The closing date and time is one minute before period 1's start, parsed in
                // calendar year lyear+1.
                dt = ParsePeriodToDate(ssPeriods[0] + " " + (lyear + 1).ToString());
                dt = dt.AddMinutes(-1);
                // Both closing journals post to lyear*100+99. The period-basis close also uses
                // that number as its date period, while the date-basis close uses lyear*100+98.
                lperiod = lyear * 100 + 99;
                // The period-basis close is posted first. An exception from either close leaves
                // through the finally block, which rolls back while bTransSet is set.
                PostClosingTransactionPeriod(dt, lperiod, lyear, lGLID);
                PostClosingTransactionDate(dt, lperiod, lyear, lGLID);

                if (lyear == Convert.ToDouble(Core.GetRegValueEZ(Core.REG_SUBKEY_ENUM.knGL, "PostYear")))
                    Core.SetRegValueEZInt(Core.REG_SUBKEY_ENUM.knGL, "PostYear", lyear + 1);

                Connection.CommitTrans("GL_CloseYear", ref bTransSet);

            }
            finally
            {
                if (bTransSet) Connection.RollbackTrans("GL_CloseYear", bTransSet);
            }
        }

        ///<summary>
        /// PostClosingTransactionPeriod
        /// posts "closing" transaction where all income statement accounts and dividends account
        /// get closed into retained earnings due to "Year Closing". This is done per period basis.
        ///</summary>
        ///<param name="dt">date</param>
        ///<param name="lperiod">posting period</param>
        ///<param name="lyear">fiscal year</param>
        ///<param name="lGLID">general ledger ID for the retained earnings</param>
        static private void PostClosingTransactionPeriod(DateTime dt, int lperiod, int lyear, int lGLID)
        {
            // The reference is the server time converted by ToOADate and written as text, cut to
            // at most 15 characters, the size GL_PostJournal uses for @vs_Reference. GetServerDate
            // is called once for the text and once for its length.
            var j = new CoGLJournal
            {
                TransDate = dt,
                DatePeriod = lperiod,
                Period = lperiod,
                Source = "G/L Close " + lyear.ToString(),
                Reference = Convert.ToDouble(DG.DB.Utils.General.GetServerDate().ToOADate()).ToString().Substring(0, System.Math.Min(Convert.ToDouble(DG.DB.Utils.General.GetServerDate().ToOADate()).ToString().Length, 15)),
                Description = "Close income statement and dividend account balances for year (by period) to retained earnings"
            };
            PostClosingTransaction(j, lyear, lGLID, PERIOD_CLOSE);
        }

        ///<summary>
        /// PostClosingTransactionDate
        /// posts "closing" transaction where all income statement accounts and dividends account
        /// get closed into retained earnings due to "Year Closing". This is done per date basis.
        ///</summary>
        ///<param name="dt">date</param>
        ///<param name="lperiod">posting period</param>
        ///<param name="lyear">fiscal year</param>
        ///<param name="lGLID">general ledger ID for the retained earnings</param>
        static private void PostClosingTransactionDate(DateTime dt, int lperiod, int lyear, int lGLID)
        {
            // Built like the period-basis journal except for date period lyear*100+98 and a source
            // of G/L Close D plus the year, so the two closing journals carry different sources
            // and date periods.
            var j = new CoGLJournal
            {
                TransDate = dt,
                Period = lperiod,
                Reference = Convert.ToDouble(DG.DB.Utils.General.GetServerDate().ToOADate()).ToString().Substring(0, System.Math.Min(Convert.ToDouble(DG.DB.Utils.General.GetServerDate().ToOADate()).ToString().Length, 15)),
                DatePeriod = lyear * 100 + 98,
                Source = "G/L Close D" + lyear.ToString(),
                Description = "Close income statement and dividend account balances for year (by date) to retained earnings"
            };
            PostClosingTransaction(j, lyear, lGLID, DATE_CLOSE);
        }

        ///<summary>
        /// PostClosingTransaction
        /// posts "closing" transaction where all income statement accounts and dividends account
        /// get closed into retained earnings due to "Year Closing". This is where the stored
        /// procedure is invoked as well as loading up of the journal details.
        ///</summary>
        ///<param name="j">journal to post</param>
        ///<param name="lyear">fiscal year</param>
        ///<param name="lGLID">general ledger ID for the retained earnings</param>
        ///<param name="lClosingType">basis by which closing of year will be based</param>
        private static void PostClosingTransaction(CoGLJournal j, int lyear, int lGLID, int lClosingType)
        {
            String cDescription = String.Empty;
            Results rs = null;
            CoGLJournalDetail jd = null;
            currency cTotalAmount = (currency)0;
            Command cmd = null;
            cmd = new Command();
            // The procedure receives the closing basis, the retained earnings account and the
            // fiscal year.
            cmd.SetProcedure("GL_GetClosingEntries");
            cmd.AddBool("@vb_PeriodClose", lClosingType == PERIOD_CLOSE);
            cmd.AddInt("@vi_RetEarnGLID", lGLID);
            cmd.AddInt("@vi_FiscalYear", lyear);
            // Each returned row becomes one detail created by j.CreateJournalDetail. DeptID,
            // BranchID, DivisionID and BalanceSheetGroupID are read with NZFieldValueInt, and the
            // amounts are summed as they are read. If ExecuteCommandWithRs returns false, no
            // details are added and the total stays zero.
            if (Connection.ExecuteCommandWithRs(cmd, out rs))
                while (rs.HasMoreRecords())
                {
                    jd = j.CreateJournalDetail() as CoGLJournalDetail;
                    jd.Description = rs.FieldValueString("Description");
                    jd.GLID = rs.FieldValueInt("GLID");
                    jd.DeptID = rs.NZFieldValueInt("DeptID");
                    jd.BranchID = rs.NZFieldValueInt("BranchID");
                    jd.DivisionID = rs.NZFieldValueInt("DivisionID");
                    jd.BalanceSheetGroupID = rs.NZFieldValueInt("BalanceSheetGroupID");
                    jd.Amount = (currency)rs.FieldValueDouble("Amount");
                    j.Details.Add(jd);
                    cTotalAmount = cTotalAmount + (currency)rs.FieldValueDouble("Amount");
                    rs.MoveNext();
                }
            Connection.CloseResults(rs);
            cmd = null;
            // The entries must sum to zero after rounding to four decimals. Otherwise the
            // exception stops the close before this journal is posted and propagates to the
            // rollback in GL_CloseYear. An empty result passes the check and posts a journal with
            // no details.
            if (System.Math.Round((double)cTotalAmount, 4) != 0)
                throw new ApplicationException("Closing entries debits and credits don't match");

            // bCloseYear true is passed here, unlike every other GL_PostJournal call in this
            // class.
            GL_PostJournal(j, true);
        }

        /// <summary>
        /// This function takes a collection of journal details and consolidates them on an intercompany basis
        /// Accounts between companies are either receivables or payables.
        /// </summary>
        /// <param name="details"></param>
        /// <param name="bReverseAccounts"></param>
        /// <returns></returns>
        public static CoCollection<CoGLJournalDetail> GL_PreviewIntercompanyJournalDetails(CoCollection<CoGLJournalDetail> details, bool bReverseAccounts)
        {
            // Builds preview lines only and posts nothing. The work runs in three steps: total the
            // amounts per balance sheet group, pair groups whose totals are exact opposites, then
            // settle positive groups against negative ones in partial amounts. SortedList keeps
            // groups in ascending BalanceSheetGroupID order, which decides which groups are paired
            // first.
            CoCollection<CoGLJournalDetail> previewArray = new CoCollection<CoGLJournalDetail>();
            SortedList balanceSheetGroupAmounts = new SortedList();
            SortedList accounted = null;
            int count = 0;
            // group all of the journal details into their corresponding balance sheet groups

            for (int i = 0; i <= details.Count - 1; i++)
            {
                // Groups are collected only when ShowMultipleBalanceSheetGroups is set. Otherwise
                // the list stays empty, the outer loop never runs, and an empty result is
                // returned.
                if (CoConnection.Instance.GL.BalanceSheetGroups.ShowMultipleBalanceSheetGroups)
                {
                    if (balanceSheetGroupAmounts.ContainsKey(details[i].BalanceSheetGroupID))
                    {
                        currency tmp = (currency)((balanceSheetGroupAmounts[details[i].BalanceSheetGroupID]));
                        tmp += details[i].Amount;
                        balanceSheetGroupAmounts[details[i].BalanceSheetGroupID] = tmp;
                    }
                    else
                    {
                        balanceSheetGroupAmounts.Add(details[i].BalanceSheetGroupID, details[i].Amount);
                    }
                }
            }

            // delete all balanceSheetGroups that have a sum of 0
            while (balanceSheetGroupAmounts.ContainsValue((currency)((double)0)))
            {
                // Groups whose totals already net to zero need no intercompany line and are
                // removed.
                balanceSheetGroupAmounts.RemoveAt(balanceSheetGroupAmounts.IndexOfValue((currency)((double)0)));
            }

            // find numbers that cancel each other out
            accounted = new SortedList();

            // if we couldn't dig up any accounts with numbers that cancel each other out, we're forced to do this the long ass way
            while (count != balanceSheetGroupAmounts.Count)
            {
                // for all of the accounts that don't have numbers that cancel each other
                System.Collections.IDictionaryEnumerator iter1 = balanceSheetGroupAmounts.GetEnumerator();
                // Both enumerators walk balanceSheetGroupAmounts, which nothing in the loop
                // modifies, so they stay valid while accounted changes. iter2 is reset for each
                // group that iter1 settles on.
                System.Collections.IDictionaryEnumerator iter2 = balanceSheetGroupAmounts.GetEnumerator();
                // First pass. Each group not yet in accounted looks for another unrecorded group
                // whose total is its exact negation. Example with bReverseAccounts false: group A
                // at 100 and group B at -100 give a line in A of -100 on B's payable account and a
                // line in B of 100 on A's receivable account, each naming the other group in
                // IntercompanyBalanceSheetGroupID. Both groups then go into accounted with their
                // original totals.
                while (iter1.MoveNext())
                {
                    DictionaryEntry x = ((DictionaryEntry)(iter1.Current));
                    int key1 = ((int)(x.Key));
                    currency val1 = ((currency)(x.Value));
                    // for eveyr account not accounted. we look for the first one that has not been accounted
                    bool bBreak = false;
                    // Groups already recorded are skipped. Running off the end of the list ends
                    // this pass.
                    while (accounted.ContainsKey(key1))
                    {
                        if (iter1.MoveNext())
                        {
                            x = ((DictionaryEntry)(iter1.Current));
                            key1 = (int)(x.Key);
                            val1 = (currency)(x.Value);
                        }
                        else
                        {
                            bBreak = true;
                            break;
                        }
                    }
                    if (bBreak) break;

                    iter2.Reset();

                    bool bBreak2 = false;
                    while (iter2.MoveNext() && !bBreak2)
                    {
                        DictionaryEntry y = ((DictionaryEntry)(iter2.Current));
                        int key2 = (int)(y.Key);
                        currency val2 = (currency)(y.Value);
                        // The totals are compared as doubles for exact equality, so amounts that
                        // differ in any decimal are left for the second pass.
                        if (!accounted.ContainsKey(key2) && (double)val2 == -(double)val1 && key2 != key1)
                        {
                            CoGLJournalDetail jd1 = new CoGLJournalDetail();
                            CoGLJournalDetail jd2 = new CoGLJournalDetail();
                            // Each line is booked in its own group but on an account of the other
                            // group. A line amount above zero takes the receivable account and any
                            // other amount takes the payable one. bReverseAccounts swaps this
                            // choice.
                            CoGLBalanceSheetGroup bs1 = (CoGLBalanceSheetGroup)(CoConnection.Instance.GL.BalanceSheetGroups.GetBalanceSheetGroup(key1));
                            CoGLBalanceSheetGroup bs2 = (CoGLBalanceSheetGroup)(CoConnection.Instance.GL.BalanceSheetGroups.GetBalanceSheetGroup(key2));

                            jd1.BalanceSheetGroupID = bs1.BalanceSheetGroupID;
                            jd1.BalanceSheetGroupNumber = bs1.BalanceSheetGroupNumber;
                            jd1.BalanceSheetGroupName = bs1.BalanceSheetGroupName;
                            jd1.Amount = -val1;
                            // for receivables
                            if (((double)jd1.Amount > 0 && !bReverseAccounts) || ((double)jd1.Amount < 0 && bReverseAccounts))
                            {
                                jd1.GLID = bs2.GLReceivableAccountID;
                                jd1.AcctNumber = bs2.GLReceivableAccountNumber;
                                jd1.AcctName = bs2.GLReceivableAccountName;
                            }
                            else // for payables
                            {
                                jd1.GLID = bs2.GLPayableAccountID;
                                jd1.AcctNumber = bs2.GLPayableAccountNumber;
                                jd1.AcctName = bs2.GLPayableAccountName;
                            }
                            jd1.IntercompanyBalanceSheetGroupID = key2;
                            previewArray.Add(jd1);

                            jd2.BalanceSheetGroupID = bs2.BalanceSheetGroupID;
                            jd2.BalanceSheetGroupNumber = bs2.BalanceSheetGroupNumber;
                            jd2.BalanceSheetGroupName = bs2.BalanceSheetGroupName;
                            jd2.Amount = -val2;
                            // for receivables
                            if (((double)jd2.Amount > 0 && !bReverseAccounts) || ((double)jd2.Amount < 0 && bReverseAccounts))
                            {
                                jd2.GLID = bs1.GLReceivableAccountID;
                                jd2.AcctNumber = bs1.GLReceivableAccountNumber;
                                jd2.AcctName = bs1.GLReceivableAccountName;
                            }
                            else // for payables
                            {
                                jd2.GLID = bs1.GLPayableAccountID;
                                jd2.AcctNumber = bs1.GLPayableAccountNumber;
                                jd2.AcctName = bs1.GLPayableAccountName;
                            }
                            jd2.IntercompanyBalanceSheetGroupID = key1;

                            previewArray.Add(jd2);

                            accounted.Add(key2, val2);
                            accounted.Add(key1, val1);
                            bBreak2 = true;
                            break;
                        }
                    }
                }

                // When every group has been recorded, count is set to the group count so the outer
                // loop ends.
                if (accounted.Count == balanceSheetGroupAmounts.Count)
                {
                    count = balanceSheetGroupAmounts.Count;
                    break;
                }

                // Second pass. Each group with a positive total whose balance in accounted is not
                // zero is settled, in key order, against the groups whose remaining balance is
                // negative. The loop below skips negative groups and groups already at zero.
                iter1.Reset();
                while (iter1.MoveNext())
                {
                    DictionaryEntry x = ((DictionaryEntry)(iter1.Current));
                    int key1 = ((int)(x.Key));
                    currency val1 = ((currency)(x.Value));
                    bool bBreak = false;
                    bool bSkip = false;
                    // go to the next one that is accounted
                    if (accounted.ContainsKey(key1)) bSkip = ((currency)accounted[key1] == (currency)0);
                    // The second pass settles each positive group against negative groups in
                    // partial amounts. accounted holds each group's remaining balance.
                    while (bSkip || (double)val1 < 0)
                    {
                        if (iter1.MoveNext())
                        {
                            x = ((DictionaryEntry)(iter1.Current));
                            key1 = ((int)(x.Key));
                            val1 = ((currency)(x.Value));
                            bSkip = accounted.ContainsKey(key1) && ((currency)accounted[key1] == (currency)0);
                            continue;
                        }
                        else
                        {
                            bBreak = true;
                            break;
                        }
                    }
                    if (bBreak) break;

                    iter2.Reset();

                    bool bBreak2 = false;
                    while (iter2.MoveNext() && !bBreak2)
                    {
                        DictionaryEntry y = ((DictionaryEntry)(iter2.Current));
                        int key2 = (int)y.Key;
                        currency val2 = (currency)y.Value;

                        bSkip = false;

                        // A remaining balance in accounted replaces the original total for either
                        // group. val1 is refreshed for each candidate because an earlier candidate
                        // may have reduced it.
                        if (accounted.ContainsKey(key2))
                        {
                            bSkip = ((currency)accounted[key2]) == (currency)0;
                            val2 = (currency)accounted[key2];
                        }

                        if (accounted.ContainsKey(key1)) val1 = (currency)accounted[key1];

                        if (!bSkip && key2 != key1 && ((double)val2) < 0)
                        {
                            CoGLJournalDetail jd1 = new CoGLJournalDetail();
                            CoGLJournalDetail jd2 = new CoGLJournalDetail();
                            // Here bs2 is key1's positive group and bs1 is key2's negative group,
                            // the reverse of the first pass's naming. jd1 is booked in key1's
                            // group on key2's receivable account, and jd2 in key2's group on
                            // key1's payable account. bReverseAccounts swaps both choices.
                            CoGLBalanceSheetGroup bs2 = (CoGLBalanceSheetGroup)(CoConnection.Instance.GL.BalanceSheetGroups.GetBalanceSheetGroup(key1));
                            CoGLBalanceSheetGroup bs1 = (CoGLBalanceSheetGroup)(CoConnection.Instance.GL.BalanceSheetGroups.GetBalanceSheetGroup(key2));

                            jd1.BalanceSheetGroupID = bs2.BalanceSheetGroupID;
                            jd1.BalanceSheetGroupNumber = bs2.BalanceSheetGroupNumber;
                            jd1.BalanceSheetGroupName = bs2.BalanceSheetGroupName;
                            // The line amount is the smaller of the two remaining balances.
                            // Example: val1 = 30 and val2 = -50 gives 30 > 50 false, so -val1 =
                            // -30.
                            jd1.Amount = ((double)val1) > (-((double)val2)) ? val2 : -val1;
                            //for receivables
                            if (!bReverseAccounts)
                            {
                                jd1.GLID = bs1.GLReceivableAccountID;
                                jd1.AcctNumber = bs1.GLReceivableAccountNumber;
                                jd1.AcctName = bs1.GLReceivableAccountName;
                            }
                            else // for payables
                            {
                                jd1.GLID = bs1.GLPayableAccountID;
                                jd1.AcctNumber = bs1.GLPayableAccountNumber;
                                jd1.AcctName = bs1.GLPayableAccountName;
                            }
                            previewArray.Add(jd1);

                            jd2.BalanceSheetGroupID = bs1.BalanceSheetGroupID;
                            jd2.BalanceSheetGroupNumber = bs1.BalanceSheetGroupNumber;
                            jd2.BalanceSheetGroupName = bs1.BalanceSheetGroupName;
                            // jd2 takes the opposite of jd1's amount, so each pair sums to zero.
                            jd2.Amount = ((double)val1) > (-((double)val2)) ? -val2 : val1;
                            // for payables
                            if (!bReverseAccounts)
                            {
                                jd2.GLID = bs2.GLPayableAccountID;
                                jd2.AcctNumber = bs2.GLPayableAccountNumber;
                                jd2.AcctName = bs2.GLPayableAccountName;
                            }
                            else // for receivables
                            {
                                jd2.GLID = bs2.GLReceivableAccountID;
                                jd2.AcctNumber = bs2.GLReceivableAccountNumber;
                                jd2.AcctName = bs2.GLReceivableAccountName;
                            }

                            previewArray.Add(jd2);

                            // The side with the smaller absolute balance drops to zero, and the
                            // other is reduced by the settled amount. Example: val1 = 30 and val2
                            // = -50 leave key1 at 0 and key2 at -50 - (-30) = -20.
                            if ((double)val1 < (-((double)val2))) // accounted payables<receivables
                            {
                                accounted.Remove(key1);
                                accounted.Add(key1, (currency)((double)0));
                                currency val = (currency)0;
                                if (accounted.Contains(key2))
                                    val = (currency)(accounted[key2]);
                                else
                                    val = (currency)(balanceSheetGroupAmounts[key2]);
                                val -= jd1.Amount;
                                accounted.Remove(key2);
                                accounted.Add(key2, val);
                            }
                            else if ((double)val1 > (-((double)val2))) //accounted receivables<payables
                            {
                                // Example: val1 = 50 and val2 = -30 give jd2.Amount 30, which
                                // leaves key2 at 0 and key1 at 50 - 30 = 20.
                                accounted.Remove(key2);
                                accounted.Add(key2, (currency)((double)0));
                                currency val = (currency)0;
                                if (accounted.Contains(key1))
                                    val = (currency)(accounted[key1]);
                                else
                                    val = (currency)(balanceSheetGroupAmounts[key1]);
                                val -= jd2.Amount;
                                accounted.Remove(key1);
                                accounted.Add(key1, val);
                            }
                            else
                            {
                                // Equal balances close both groups, and the search moves on to the
                                // next positive group.
                                accounted.Remove(key1);
                                accounted.Remove(key2);
                                accounted.Add(key1, (currency)((double)0));
                                accounted.Add(key2, (currency)((double)0));
                                bBreak2 = true;
                                break;
                            }
                        }
                    }
                }

                // Count the number of entries that have 0 balances, those are accounted
                System.Collections.IDictionaryEnumerator iter = accounted.GetEnumerator();
                // Only groups whose remaining balance is zero count as settled when the outer loop
                // tests whether it is done; a pass that settles none ends it.
                int settled = count;
                // Trace: totals A 30, B -20 and C -10 have no exact pair. In the second pass A
                // settles 20 against B, leaving A at 10 and B at 0, then 10 against C, leaving
                // both at 0. The three zero entries equal the three groups, so the outer loop
                // ends.
                count = 0;
                while (iter.MoveNext())
                {
                    if ((currency)((DictionaryEntry)(iter.Current)).Value == (currency)((double)0))
                        count++;
                }
                if (count == settled) break;
            }
            // Lines come in pairs whose amounts sum to zero, in the order they were settled.
            return previewArray;
        }

    }
}
