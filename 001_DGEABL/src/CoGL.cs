/*
 * Acts as the general ledger entry point: each instance owns one account, branch, division and
 * balance sheet group collection, creates new ledger objects, and passes period, budget and
 * journal work on to GLLibrary and CoDBUtilities. Posting methods check the caller's rights before
 * anything else. Journal posts are also checked for balance before GLLibrary receives them. The
 * due-date and year-close methods first read one database row and decide from it whether to go on.
 */
using DG.Utils;
using DG.DB;
using DG.DB.Utils;
using DG.Environment;
using DG.Exceptions;
using System;
using static DG.Utils.Consts;
using System.Runtime.InteropServices;



namespace DG.EA.BL
{
    [ProgId("CoGL_NET.CoGL")]
    public class CoGL
    {
        private const string ME_NAME = "CoGL";

        /// <summary>
        /// With no term, the result is the later of the two dates, so a due date earlier than the
        /// transaction date gives the transaction date. With a term, DueDate is ignored and the
        /// date comes from TermDueDate, using the four due settings on the term row.
        /// </summary>
        public DateTime GetDueDateForTerm(DateTime TransDate, DateTime DueDate, int lTermID)
        {
            DG.DB.Results rs = null;
            SQLString sqTerms = new SQLString("SELECT DuePeriod, DueDay, DueMonths, DueMinPeriod FROM SHTerms WHERE TermID = [@TermID] ");
            sqTerms.addInt("@TermID", lTermID);

            if (lTermID == DB.Utils.Basic.IDNull)
            {                   // no term specified, so no calc required
                if (DueDate < TransDate)
                    return TransDate;
                else
                    return DueDate;
            }

            // The results are closed only after TermDueDate has read all four fields from them.
            DB.Connection.ExecuteSQLStringWithRs(sqTerms, out rs);
            DateTime dt = CoConnection.Instance.SH.TermDueDate(TransDate, rs.FieldValueForceInt("DuePeriod"), rs.FieldValueForceInt("DueDay"), rs.FieldValueForceInt("DueMonths"), rs.FieldValueForceInt("DueMinPeriod"));
            DB.Connection.CloseResults(rs);
            return dt;
        }


        /// <summary>
        /// Each collection is built with the CoGL instance, and its property returns that same
        /// object on every call.
        /// </summary>
        CoGLAccounts _objAccounts = new CoGLAccounts();
        public CoGLAccounts Accounts
        {
            get
            {
                return _objAccounts;
            }

        }

        CoGLBranches _objBranches = new CoGLBranches();
        public CoGLBranches Branches
        {
            get
            {
                return _objBranches;
            }

        }

        CoGLDivisions _objDivisions = new CoGLDivisions();
        public CoGLDivisions Divisions
        {
            get
            {
                return _objDivisions;
            }

        }

        CoGLBalanceSheetGroups _objBalanceSheetGroups = new CoGLBalanceSheetGroups();
        public CoGLBalanceSheetGroups BalanceSheetGroups
        {
            get
            {
                return _objBalanceSheetGroups;
            }

        }

        /// <summary>
        /// Delegates to the shared branches object, so the new branch comes from the same
        /// collection that the Branches property returns.
        /// </summary>
        public CoGLBranch CreateBranch()
        {
            return _objBranches.Create();
        }

        public CoGLAccount CreateAccount()
        {
            return _objAccounts.Create();
        }

        /// <summary>
        /// Save stores the new ID only after its transaction commits, so AccountID read here is the
        /// ID of the saved account.
        /// </summary>
        public int InsertAccount(CoGLAccount acct)
        {
            acct.Save();
            return acct.AccountID;
        }

        public CoGLStandard CreateStandard()
        {
            return new CoGLStandard();
        }

        public CoGLPresConfig CreatePresConfig()
        {
            return new CoGLPresConfig();
        }

        public CoStrings GetPostPeriods()
        {
            return CoDBUtilities.GL_GetPeriods;
        }

        public CoGLPeriod GetPostPeriod()
        {
            return CoDBUtilities.GL_GetPeriod(CoDBUtilities.GL_PERIOD_MODULE_ENUM.GL);
        }

        public DateTime GetPeriodStartDate(int lPeriod)
        {
            return GLLibrary.GL_GetPeriodStartDate(lPeriod);

        }

        public DateTime GetPeriodEndDate(int lperiod)
        {
            return GLLibrary.GL_GetPeriodEndDate(lperiod);
        }

        /// <summary>
        /// Converts the date using the period list from GetPostPeriods together with p.
        /// </summary>
        public int MakeDatePeriod(CoGLPeriod p, DateTime dt)
        {
            return GLLibrary.GL_MakeDatePeriod(GetPostPeriods(), p, dt);
        }

        public int MakePostPeriod(CoGLPeriod p, int lDateperiod)
        {
            return GLLibrary.GL_MakePostPeriod(p, lDateperiod);
        }

        public CoGLJournal CreateJournal()
        {
            return new CoGLJournal();
        }

        public CoGLBudget CreateBudget()
        {
            return new CoGLBudget();
        }

        /// <summary>
        /// Requires write rights on GLBudgets; the budget is passed on without the balance check
        /// that journals get.
        /// </summary>
        public int PostBudget(CoGLBudget Budget)
        {
            Core.CheckRights("GLBudgets", DB.Utils.Core.CO_RIGHTS_ENUM.CR_WRITE);

            return GLLibrary.GL_PostBudget(Budget);
        }


        /// <summary>
        /// Each detail amount goes into the aggregator keyed by its balance sheet group ID as text.
        /// Every aggregated item must then round to zero at four decimals, so a leftover of 0.00004
        /// passes while 0.0001 throws InformationalException.
        /// </summary>
        private void ValidateJournal(CoGLJournal jnl)
        {
            CoAggregatorCurrency jnlTotaller = null;

            jnlTotaller = new CoAggregatorCurrency();
            for (int i = 0; i < jnl.Details.Count; i++) // should be zero total
            {
                jnlTotaller.Append(jnl.Details[i].BalanceSheetGroupID.ToString(), jnl.Details[i].Amount);
            }

            for (int i = 0; i < jnlTotaller.Count(); i++) // should be zero total
            {
                if (Math.Round(jnlTotaller.ItemAmount(i), 4) != 0)
                {
                    throw new InformationalException("Journal entry debits and credits must balance.");
                }
            }

            jnlTotaller = null;
        }

        /// <summary>
        /// Rights are checked before validation, and validation runs before posting, so an
        /// unbalanced journal never reaches GL_PostJournal.
        /// </summary>
        public int PostJournal(CoGLJournal jnl)
        {
            DG.DB.Utils.Core.CheckRights("GLJournal", DG.DB.Utils.Core.CO_RIGHTS_ENUM.CR_WRITE);

            ValidateJournal(jnl);

            return GLLibrary.GL_PostJournal(jnl);
        }

        /// <summary>
        /// Uses the same write right and balance check as PostJournal before handing the journal
        /// ID, period, void date and new journal to GL_PostCorrecting.
        /// </summary>
        public int PostCorrecting(int lJournalID, int lperiod, CoGLJournal jnl, DateTime dtVoidDate, int iDatePeriod)
        {
            DG.DB.Utils.Core.CheckRights("GLJournal", DG.DB.Utils.Core.CO_RIGHTS_ENUM.CR_WRITE);

            ValidateJournal(jnl);

            return GLLibrary.GL_PostCorrecting(lJournalID, lperiod, jnl, dtVoidDate, iDatePeriod);
        }

        /// <summary>
        /// Needs delete rights rather than write rights, and runs no balance check because no
        /// journal lines are passed.
        /// </summary>
        public void VoidJournal(int lJournalID, int lperiod, string strReference, DateTime dtVoidDate, int iDatePeriod)
        {
            DG.DB.Utils.Core.CheckRights("GLJournal", DG.DB.Utils.Core.CO_RIGHTS_ENUM.CR_DELETE);

            GLLibrary.GL_VoidJournal(lJournalID, lperiod, strReference, dtVoidDate, iDatePeriod);
        }

        public void ClosePostPeriod()
        {
            CoDBUtilities.GL_ClosePeriod(CoDBUtilities.GL_PERIOD_MODULE_ENUM.GL);
        }

        /// <summary>
        /// The account's type must be 14, the type the message calls retained earnings. Any other
        /// type shows an information message and returns without closing. If no row is found for
        /// lGLID, the check is skipped and the year is closed.
        /// </summary>
        public void ClosePostYear(int lyear, int lGLID)
        {
            DG.DB.Results rs = null;
            string strSQL = string.Empty;
            strSQL = "SELECT AccountTypeID FROM GLAccounts WHERE AccountID = " + lGLID.ToString();
            if (DB.Connection.GetResults(strSQL, out rs))
            {
                if (rs.FieldValueDouble("AccountTypeID") != 14)
                {
                    DB.Connection.CloseResults(rs);
                    ErrMod.DisplayInfo("Year cannot be closed to a non-retained earnings account.  Check account type.");
                    return;
                }
            }
            DB.Connection.CloseResults(rs);
            GLLibrary.GL_CloseYear(GetPostPeriods(), lyear, lGLID);
        }

        /// <summary>
        /// Returns true only when the account's type has AccountClass E or R. IDNull returns false
        /// without running a query.
        /// </summary>
        public bool IsGLAccountOfTypeIncomeStatement(int lAccountID)
        {
            bool blnRetValue = false;

            if (lAccountID != DB.Utils.Basic.IDNull)
            {
                if (DB.Connection.GetSingleDBValueDouble("ISNULL(COUNT(*),0)", "GLAccountTypes gt INNER JOIN GLAccounts g ON g.AccounttypeID = gt.AccountTypeID", "AccountClass IN ('E','R') AND g.AccountID = " + lAccountID.ToString()) > 0)
                {
                    blnRetValue = true;
                }
            }

            return blnRetValue;
        }

        /// <summary>
        /// Passes the details and the reverse flag straight on, with no rights check or balance
        /// check first.
        /// </summary>
        public CoCollection<CoGLJournalDetail> PreviewIntercompanyJournalDetails(CoCollection<CoGLJournalDetail> details, bool bReverseAccounts)
        {
            return GLLibrary.GL_PreviewIntercompanyJournalDetails(details, bReverseAccounts);
        }
    }
}
