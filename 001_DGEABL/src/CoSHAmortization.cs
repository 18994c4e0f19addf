/*
 * Builds and reads an amortization schedule, one row per billing cycle, for a linked lease.
 * SetMode must be called first to choose the table, and Load and Save throw while no mode is set.
 * Save spreads the financed amount over lTerm rows, splitting each fixed payment into interest and
 * principal. Load sums the unbilled rows into cycles, interest and principal remaining, and counts
 * the billed rows. PostInvoice ties the next unbilled row to an invoice and locks the lease, and
 * ProcessBuyout hands the buyout to a stored procedure.
 */
using System;
using System.Runtime.InteropServices;
using DG.DB;
using DG.Utils.Obsolete.Conversion;

namespace DG.EA.BL
{
    [ProgId("CoSHAmortization_NET.CoSHAmortization")]
    public class CoSHAmortization
    {

        private const string ME_NAME = "CoSHAmortization";
        private const string LEASE_TABLE_NAME = "SCLeaseAmortizations";

        private int _iCyclesBilled = 0;
        private int _iCyclesRemaining = 0;
        public int CyclesBilled { get => _iCyclesBilled; }
        public int CyclesRemaining { get => _iCyclesRemaining; }
        public currency AmountRemaining { get => _curAmountRemaining; }
        public currency IntrestRemaining { get => _curIntrestRemaining; }

        /// <summary>
        /// -1 means no mode has been chosen; Load and Save check for it.
        /// </summary>
        private int _lMode = -1;
        private DateTime _dStartDate = DG.DB.Utils.Basic.DateNull;
        /// <summary>
        /// Table used by Load, Save and DeleteTable; PostInvoice names its tables directly.
        /// </summary>
        private string _sCurTableName = "";
        private currency _curAmountRemaining = 0;
        private currency _curIntrestRemaining = 0;

        //*******************************************************************
        //**    Constructors /Destructors
        //*******************************************************************
        public CoSHAmortization()
        {
        }

        ~CoSHAmortization()
        {
        }

        //*******************************************************************
        //**    Public Functions
        //*******************************************************************
        public void SetMode(int lMode)
        {
            // Only mode 1 is accepted, and it selects the lease table; any other value throws.
            _lMode = lMode;
            switch (_lMode)
            {
                case 1:
                    _sCurTableName = LEASE_TABLE_NAME;
                    break;
                default:
                    throw (new ApplicationException("Internal program error you did not specify a valid mode!"));
            }
        }

        /// <summary>
        /// Returns false and zeroes all four figures when no row exists for the link. A link ID of
        /// zero or below returns true and leaves the figures unchanged.
        /// </summary>
        public bool Load(int lLinkID)
        {
            bool bRetVal = false;
            Results rs = null;

            try
            {
                string sSQL = string.Empty ;

                bRetVal = true;
                if (_lMode == -1)
                {
                    throw (new ApplicationException("Internal program error you did not specify a valid mode!"));
                }

                //Retrieve records
                if (lLinkID > 0)
                {
                    rs = new Results();

                    sSQL = "SELECT LinkID FROM " + _sCurTableName + " WHERE LinkID = " + lLinkID;
                    if (Connection.GetResults(sSQL, out rs))
                    {
                        // The existence check's results are closed before rs is reused for the
                        // next query.
                        Connection.CloseResults(rs);
                        //Cycles remaining
                        sSQL = "SELECT Count(LinkID) AS DateCount FROM " + _sCurTableName + " Where LinkID = " + lLinkID + " And InvoiceID Is Null ";
                        Connection.GetResults(sSQL, out rs);
                        _iCyclesRemaining = rs.NZFieldValueInt("DateCount");
                        Connection.CloseResults(rs);

                        //Cycles billed
                        sSQL = "SELECT Count(LinkID) AS DateCount FROM " + _sCurTableName + " Where LinkID = " + lLinkID + " And NOT InvoiceID Is Null ";
                        Connection.GetResults(sSQL, out rs);
                        _iCyclesBilled = rs.NZFieldValueInt("DateCount");
                        Connection.CloseResults(rs);

                        //Interest Remaining
                        sSQL = "SELECT SUM(AllocatedInterest) AS InterestLeft FROM " + _sCurTableName + " Where LinkID = " + lLinkID + " And InvoiceID Is Null ";
                        Connection.GetResults(sSQL, out rs);
                        _curIntrestRemaining = rs.NZFieldValueCurrency("InterestLeft");
                        Connection.CloseResults(rs);

                        //Principal Remaining
                        sSQL = "SELECT SUM(AllocatedPrincipal) AS EndBalance FROM " + _sCurTableName + " Where LinkID = " + lLinkID + " And InvoiceID Is Null ";
                        Connection.GetResults(sSQL, out rs);
                        _curAmountRemaining = rs.NZFieldValueCurrency("EndBalance");
                        Connection.CloseResults(rs);
                    }
                    else
                    {
                        bRetVal = false;
                        _iCyclesRemaining = 0;
                        _iCyclesBilled = 0;
                        _curAmountRemaining = 0;
                        _curIntrestRemaining = 0;

                    }
                }
            }
            finally
            {
                // Closes whatever rs holds last, including after an exception from a query.
                Connection.CloseResults(rs);
            }
            return bRetVal;
        }

        /// <summary>
        /// Inserts lTerm rows inside one transaction and returns true only after the commit. The
        /// finally block rolls back while bNestedTran is still true.
        /// </summary>
        public bool Save(int lLinkID, int lTerm, currency curAmountFinanced, currency curExpectedPayment, float sngAnnualInterest
                            , DateTime dExpectedStartDate, DateTime dExpectedTermDate
                            , int lBillingCycleID)
        {
            bool bRetVal = false;

            int iCounter = 0;
            float sngMonthlyInterest = 0;
            currency curAllocatedPrinciple = 0;
            currency curAllocatedInterest = 0;
            currency curCurentValue = 0;
            currency curTotalRemaining = 0;
            currency curTotalInterestRemaining = 0;
            currency curTotalInterest = 0;
            int lCyclesPerYear = 0;
            DateTime dCalcDate = DG.DB.Utils.Basic.DateNull;
            bool bNestedTran = false;
            CoSCBillingCycle oCycle = new CoSCBillingCycle();
            oCycle.Load(lBillingCycleID);
            // Cycles per year come from the billing cycle over the expected start-to-term
            // interval, and they set the per-cycle rate below.
            oCycle.CyclesPerYearOverInterval(dExpectedStartDate, dExpectedTermDate, ref lCyclesPerYear);
            try
            {
                if (_lMode == -1)
                {
                    throw (new ApplicationException("Internal program error you did not specify a valid mode!"));
                }

                Connection.BeginTrans(ME_NAME, ref bNestedTran);

                iCounter = 1;
                // The per-cycle rate is the annual rate divided by cycles per year; for example,
                // 0.12 with 12 cycles gives 0.01.
                sngMonthlyInterest = sngAnnualInterest / lCyclesPerYear;
                curCurentValue = curAmountFinanced;
                dCalcDate = dExpectedStartDate;
                SQLStatement sSQL = new SQLStatement();

                for (iCounter = 0; iCounter < lTerm; iCounter++)
                {
                    sSQL.Reset(_sCurTableName);
                    // Interest is the rate times the current balance, rounded to two places, and
                    // the rest of the payment is principal. Tracing 1000 financed with 100 per
                    // payment at 0.01 gives interest 10.00, principal 90.00 and end balance
                    // 910.00, which becomes the next row's balance.
                    curAllocatedInterest = (currency)(sngMonthlyInterest * curCurentValue);
                    curAllocatedInterest = (currency)System.Math.Round(curAllocatedInterest, 2);
                    curAllocatedPrinciple = (currency)(curExpectedPayment - curAllocatedInterest);

                    curTotalRemaining = (currency)(curCurentValue - curAllocatedPrinciple);
                    // curTotalInterestRemaining accumulates allocated principal across rows, and
                    // the last row compares it with the amount financed.
                    curTotalInterestRemaining = (currency)(curTotalInterestRemaining + curAllocatedPrinciple);
                    curTotalInterest = (currency)(curTotalInterest + curAllocatedInterest);
                    // On the last row, any gap between summed principal and the amount financed is
                    // moved between principal and interest, and the end balance is forced to zero.
                    // For example, summed principal of 1003.00 against 1000.00 cuts that row's
                    // principal by 3.00 and adds 3.00 to its interest; a shortfall does the
                    // reverse.
                    if (iCounter == lTerm - 1)
                    {
                        if (curTotalInterestRemaining != curAmountFinanced)
                        {
                            if (curTotalInterestRemaining > curAmountFinanced)
                            {
                                curAllocatedPrinciple = (currency)(curAllocatedPrinciple - System.Math.Abs(curAmountFinanced - curTotalInterestRemaining));
                                curAllocatedInterest = (currency)(curAllocatedInterest + System.Math.Abs(curAmountFinanced - curTotalInterestRemaining));
                            }
                            else
                            {
                                curAllocatedPrinciple = (currency)(curAllocatedPrinciple + System.Math.Abs(curAmountFinanced - curTotalInterestRemaining));
                                curAllocatedInterest = (currency)(curAllocatedInterest - System.Math.Abs(curAmountFinanced - curTotalInterestRemaining));
                            }
                        }
                        curTotalRemaining = 0;
                    }
                    sSQL.addInt("LinkID", lLinkID);
                    // Order is 1-based and bracketed because ORDER is a reserved word in SQL.
                    sSQL.addInt("[Order]", iCounter + 1);
                    sSQL.addCurrency("ExpectedPayment", curExpectedPayment);
                    sSQL.addDate("ExpectedDate", dCalcDate);
                    sSQL.addCurrency("AllocatedPrincipal", curAllocatedPrinciple);
                    sSQL.addCurrency("AllocatedInterest", curAllocatedInterest);
                    sSQL.addCurrency("EndBalance", curTotalRemaining);
                    curCurentValue = curTotalRemaining;
                    // Each row's expected date advances by one billing cycle from the start date.
                    dCalcDate = oCycle.AddCycle(dCalcDate);
                    Connection.ExecuteStatement(sSQL, SQLStatement.StatementType.stINSERT);
                }
                Connection.CommitTrans(ME_NAME, ref bNestedTran);
                bRetVal = true;
            }
            finally
            {
                if (bNestedTran == true)
                {
                    Connection.RollbackTrans(ME_NAME, bNestedTran);
                }
                oCycle = null;
            }
            return bRetVal;
        }

        /// <summary>
        /// Removes every schedule row for the link from the table chosen by SetMode, and always
        /// returns true.
        /// </summary>
        public bool DeleteTable(int lLinkID)
        {
            string sSQL = string.Empty;
            sSQL = "DELETE " + _sCurTableName + " WHERE LinkID = " + lLinkID;
            Connection.Execute(sSQL);
            return true;
        }

        /// <summary>
        /// Picks the lowest-Order unbilled row whose expected date is no earlier than 13 days
        /// before dBaseFromDate, sets its InvoiceID, then sets Locked on the lease. For example, a
        /// base date of the 20th accepts rows dated the 7th or later. Nothing changes when no row
        /// matches.
        /// </summary>
        public void PostInvoice(int lLinkID, int lInvoiceID, DateTime dBaseFromDate)
        {
            SQLString sSQL = null;
            Results rs = null;
            try
            {
                sSQL = new SQLString();
                sSQL.Append("SELECT TOP 1 amz.LeaseAmortizationID"
                    + " FROM SCLeaseAmortizations amz"
                    + " WHERE LinkID = [@LinkID]"
                    + " AND InvoiceID IS NULL"
                    + " AND ExpectedDate >= [@BaseFromDate]"
                    + " ORDER BY [Order]");
                sSQL.addInt("@LinkID", lLinkID);
                sSQL.addDateTime("@BaseFromDate", dBaseFromDate.AddDays(-13));

                if (Connection.ExecuteSQLStringWithRs(sSQL, out rs))
                {
                    sSQL.Reset();
                    sSQL.Append("UPDATE SCLeaseAmortizations"
                    + " SET InvoiceID = [@InvoiceID]"
                    + " WHERE LeaseAmortizationID = [@LeaseAmortizationID]");
                    sSQL.addInt("@InvoiceID", lInvoiceID);
                    sSQL.addInt("@LeaseAmortizationID", rs.FieldValueInt("LeaseAmortizationID"));
                    Connection.ExecuteSQLString(sSQL);
                    sSQL.Reset();
                    sSQL.Append("UPDATE SCContractLeases"
                    + " SET Locked = 1"
                    + " WHERE ContractLeaseID = [@LinkID] ");
                    sSQL.addInt("@LinkID", lLinkID);
                    Connection.ExecuteSQLString(sSQL);
                }
            }
            finally
            {
                Connection.CloseResults(rs);
            }

        }

        public void ProcessBuyout(int lLinkID)
        {
            Command oCmd = null;

            // Does nothing for a link ID of zero or below.
            if (lLinkID > 0)
            {
                oCmd = new Command();
                oCmd.SetProcedure("SC_BuyoutLease", 1);
                oCmd.AddZNID("@vi_LinkID", lLinkID);
                Connection.ExecuteCommand(oCmd);
                oCmd = null;
            }

        }
    }

}
