/*
 * Builds the base, overage and accrual cycle charge lists for one contract and widens the two ref
 * cutoff dates so they span the cycles added. In mode 2 the accrual section runs first: it can
 * walk back to an unaccrued prorate date, or add one closing cycle that clears the unearned
 * balance, before rolling forward. The base section then rebuilds already billed base cycles from
 * earlier invoices back to a cutoff, and rolls forward standard cycles up to the billing date. The
 * overage section last rolls forward overage cycles, typed prorate, standard or future, using the
 * end of the last base cycle as a limit. The contract object is written along the way, so later
 * sections and the caller see those changes.
 */
using System;
using DG.DB;
using DG.DB.Utils;
using DG.Exceptions;
using DG.Utils;
using static DG.DB.Utils.Basic;

namespace DG.EA.BL
{
    internal partial class SCBillings
    {
        /// <summary>
        /// The three collections are only appended to, never cleared. iMode 1 returns at once for a
        /// terminated contract, and iMode 2 turns on the accrual section and the wider base limits.
        /// A cycle's to date is handled as exclusive: the stored inclusive end plus one day, the
        /// same value as the next cycle's from date.
        /// </summary>
        private static void SC_BillOrAccrueContract_PopulateCycles(CoSCBillingContract oBillingContract, DateTime dtBillingDate, int iMode,
                                                                    bool bFirstCycleOnly,
                                                                    ref CoCollection<CoSCBillingCycleCharge> oBaseCycles,
                                                                    ref CoCollection<CoSCBillingCycleCharge> oOverageCycles,
                                                                    ref CoCollection<CoSCBillingCycleCharge> oAccrualCycles,
                                                                    bool bPreviewMode,
                                                                    ref DateTime dOuterMinCutoffDate,
                                                                    ref DateTime dOuterMaxCutoffDate)
        {
            // used by the billing and accrual processes to populate the base, overage and accrual cycles that need to be processed.
            int iMax;
            DateTime dFrom;
            DateTime dTo;
            DateTime dTempFrom;
            DateTime dTempTo;
            DateTime dBaseLastBillingDate;
            DateTime dBaseNextBillingDate;
            // Read from the registry below and switched off for terminated contracts; it only
            // changes how many accrual cycles may be added.
            bool bEnableAccrualCycleConsolidation;

            // This return comes before the cutoff dates are reset, so in that case the caller's
            // ref dates and collections come back unchanged.
            if (iMode == 1)
            {
                if (oBillingContract.Terminated != DateNull)
                    return;
            }

            bEnableAccrualCycleConsolidation = DG.DB.Utils.Core.GetRegValueEZBool(DG.DB.Utils.Core.REG_SUBKEY_ENUM.reskECMBILLINGS, "EnableAccrualCycleCo" +
            "nsolidationOnContracts");
            iMax = 0;
            // From here on DateNull in these two dates means "not yet set", and each section below
            // sets or widens them only from that state.
            dOuterMinCutoffDate = DateNull;
            dOuterMaxCutoffDate = DateNull;
            // A contract-level consolidation flag counts only when the matching registry switch is
            // on; otherwise it is cleared on the contract object itself, and the caller sees that
            // after return.
            if (oBillingContract.EnableBaseCycleConsolidation)
            {
                if (!DG.DB.Utils.Core.GetRegValueEZBool(DG.DB.Utils.Core.REG_SUBKEY_ENUM.reskECMBILLINGS, "EnableBaseCycleConsolidationOnContracts"))
                {
                    oBillingContract.EnableBaseCycleConsolidation = false;
                }
            }
            if (oBillingContract.EnableOverageCycleConsolidation)
            {
                if (!DG.DB.Utils.Core.GetRegValueEZBool(DG.DB.Utils.Core.REG_SUBKEY_ENUM.reskECMBILLINGS, "EnableOverageCycleConsolidationOnContract"))
                {
                    oBillingContract.EnableOverageCycleConsolidation = false;
                }
            }

            bool bDoBaseBilling;
            // Base billing needs a base cycle and a last billing date, plus one of these: no
            // expiry date; the last billing date is more than a day before expiry; a credit is
            // being issued and billed-thru runs past expiry; or billed-thru runs past an unbilled
            // prorate date. The next billing date must also be set.
            if (oBillingContract.BaseBillingCycle != null && oBillingContract.NonAdjustedBaseLastBillingDate != DateNull && (oBillingContract.ExpDateEx == DateNull || (((oBillingContract.NonAdjustedBaseLastBillingDate.AddDays(1.0) < oBillingContract.ExpDateEx) || ((oBillingContract.IssueCredit && oBillingContract.BaseBilledThruDate > oBillingContract.ExpDateEx) || ((oBillingContract.BaseBilledThruDate > oBillingContract.EarliestUnBilledProrateDate) && oBillingContract.EarliestUnBilledProrateDate != DateNull))))))
                bDoBaseBilling = oBillingContract.NonAdjustedBaseNextBillingDate != DateNull;
            else
                bDoBaseBilling = false;
            // Base accruals need a base accrual cycle with both its last and next accrual dates
            // set, whether or not billing is due.
            bool bDoBaseAccruals = (oBillingContract.BaseAccrualCycle != null && oBillingContract.NonAdjustedBaseLastAccrualDate != DateNull && oBillingContract.NonAdjustedBaseNextAccrualDate != DateNull);

            // The bool & evaluates both sides, but the result matches &&.
            if ((iMode == 2) & bDoBaseAccruals)
            { // base accrual process
                dFrom = oBillingContract.NonAdjustedBaseLastAccrualDate;
                // A terminated contract accrues only up to what was billed through, not to the
                // next scheduled accrual date.
                dTo = ((oBillingContract.Terminated != DateNull)) ? oBillingContract.BaseBilledThruDate : oBillingContract.NonAdjustedBaseNextAccrualDate;

                // Accrual cycles end on an exclusive date, so adding a day lets a cycle accrue on
                // its last day. Example: dTo Feb 1 and billing date Jan 31 gives Feb 1 >= Feb 1.
                // The shifted date is used by the base and overage sections below as well.
                if (DG.DB.Utils.Core.GetRegValueEZBool(DG.DB.Utils.Core.REG_SUBKEY_ENUM.reskECMBILLINGS, "AccrueOnLastDayOfCycle"))
                    dtBillingDate = dtBillingDate.AddDays(1.0);

                if (oBillingContract.Terminated != DateNull)
                    bEnableAccrualCycleConsolidation = false;

                if (dTo != DateNull && oBillingContract.BaseAccrualCycleID != IDNull)
                {
                    // Once the contract is terminated, the accrual runs whether or not the billing
                    // date has reached the end of the cycle.
                    if ((dtBillingDate >= dTo || ((iMode == 2) && oBillingContract.Terminated != DateNull)))
                    {

                        if ((oBillingContract.EarliestUnAccruedProrateDate != DateNull && oBillingContract.Terminated == DateNull))
                        {
                            // if, we need to prorate accrual charges.
                            dTempFrom = oBillingContract.NonAdjustedBaseLastAccrualDate;
                            // Starting from the current accrual window, the loop rewrites the date
                            // pair with GetPrevCycleDates and collects each window until its from
                            // date is no later than the earliest unaccrued prorate date. Example
                            // with monthly steps and a prorate date of Feb 15: Apr 1 gives Mar
                            // 1–Apr 1, then Feb 1–Mar 1, then it stops. The anchor is the accrual
                            // start date, or the last accrual date when that is not set.
                            dTempTo = oBillingContract.NonAdjustedBaseNextAccrualDate;
                            var oTempAccrualCycles = new CoCollection<CoSCBillingCycleCharge>();
                            while ((dTempFrom > oBillingContract.EarliestUnAccruedProrateDate))
                            {
                                oBillingContract.BaseAccrualCycle.GetPrevCycleDates(((oBillingContract.BaseAccrualStartDate != DateNull)) ? oBillingContract.BaseAccrualStartDate : oBillingContract.NonAdjustedBaseLastAccrualDate, ref dTempFrom, ref dTempTo);

                                var oChgs = new CoSCBillingCycleCharge();
                                oChgs.CycleFromDate = dTempFrom;
                                oChgs.CycleToDate = dTempTo;
                                oChgs.DateType = CoSCBillingCycleCharge.enumDateType.edtBase;
                                oChgs.Type = CoSCBillingCycleCharge.enumType.ectProrate;
                                oChgs.Billed = true;
                                oTempAccrualCycles.Add(oChgs);
                                oChgs = null;
                            }
                            // The earliest from date reached becomes the lower cutoff. The windows
                            // were collected newest first, so the loop below copies them in
                            // reverse to put oAccrualCycles in date order.
                            dOuterMinCutoffDate = dTempFrom;
                            for (int i = oTempAccrualCycles.Count - 1; i >= 0; i--)
                            {
                                var oChgs = new CoSCBillingCycleCharge();
                                oChgs.CycleFromDate = oTempAccrualCycles[i].CycleFromDate;
                                oChgs.CycleToDate = oTempAccrualCycles[i].CycleToDate;
                                oChgs.DateType = oTempAccrualCycles[i].DateType;
                                oChgs.Type = oTempAccrualCycles[i].Type;
                                oChgs.Billed = oTempAccrualCycles[i].Billed;
                                oAccrualCycles.Add(oChgs);
                                oChgs = null;
                            }
                            oTempAccrualCycles = null;

                            // This can only be true when the backward walk itself ended on
                            // DateNull.
                            if (dOuterMinCutoffDate == DateNull)
                            {
                                dOuterMinCutoffDate = dTempFrom;
                                dOuterMaxCutoffDate = dTempTo;
                            }
                        }
                        else
                        {
                            // Set when the unearned-balance branch adds its closing cycle and
                            // cutoffs; in that case the current accrual window must not overwrite
                            // those cutoffs.
                            bool bUnearnedBalanceCleared = false;
                            if (oBillingContract.UnearnedBalance != 0m || oBillingContract.UnearnedBalanceExists)
                            {

                                // The closing cycle is added when accrual has reached or passed
                                // expiry and one of these holds: billed-thru is the day before
                                // expiry, or it lies beyond that day with crediting disabled. A
                                // terminated contract always takes this path.
                                if (((dFrom >= oBillingContract.ExpDateEx) && ((oBillingContract.ExpDateEx.AddDays(-1.0) == oBillingContract.BaseBilledThruDate) || ((oBillingContract.ExpDateEx.AddDays(-1.0) < oBillingContract.BaseBilledThruDate) && !oBillingContract.IssueCreditEnabled))) || oBillingContract.Terminated != DateNull)
                                { // Only charge if the last accrual date has passed the the end of the contract.
                                    // ### If terminated then we force this.
                                    dTempFrom = oBillingContract.NonAdjustedBaseLastAccrualDate;
                                    // Steps back from the current window until the from date falls
                                    // before expiry, so the pair ends on the cycle that contains
                                    // the expiry date.
                                    dTempTo = oBillingContract.NonAdjustedBaseNextAccrualDate;
                                    while ((dTempFrom >= oBillingContract.ExpDateEx))
                                    {
                                        oBillingContract.BaseAccrualCycle.GetPrevCycleDates(((oBillingContract.BaseAccrualStartDate != DateNull)) ? oBillingContract.BaseAccrualStartDate : oBillingContract.NonAdjustedBaseLastAccrualDate, ref dTempFrom, ref dTempTo);
                                    }
                                    // For a terminated contract with a real expiry, the cycle is
                                    // cut off at the expiry date, unless the expiry is the SQL
                                    // Server maximum date.
                                    if (oBillingContract.Terminated != DateNull && oBillingContract.ExpDateEx != Consts.SQLSERVER_MAX_DATE)
                                        dTempTo = oBillingContract.ExpDateEx;

                                    var oChgs = new CoSCBillingCycleCharge();
                                    oChgs.CycleFromDate = dTempFrom;
                                    oChgs.CycleToDate = dTempTo;
                                    oChgs.DateType = CoSCBillingCycleCharge.enumDateType.edtBase;
                                    oChgs.Type = CoSCBillingCycleCharge.enumType.ectStandard;
                                    oChgs.Billed = true;
                                    oAccrualCycles.Add(oChgs);
                                    oChgs = null;
                                    dOuterMinCutoffDate = dTempFrom;
                                    dOuterMaxCutoffDate = dTempTo;

                                    // ### We need to clear out any existing unearned balance.
                                    oBillingContract.ClearUnearnedBalances = true;

                                    // ClearUnearnedBalances is also read by the base section,
                                    // which then stops pulling its cutoff back to the first
                                    // accrual cycle.
                                    bUnearnedBalanceCleared = true;
                                }
                            }

                            // With no earlier cutoff set, the current accrual window becomes the
                            // cutoff range.
                            if (!bUnearnedBalanceCleared && dOuterMinCutoffDate == DateNull)
                            {
                                dOuterMinCutoffDate = dFrom;
                                dOuterMaxCutoffDate = dTo;
                            }
                        }

                        // The cap is 1000 cycles when accruals are consolidated, or in preview for
                        // a live contract. Otherwise it is one more than the cycles already added,
                        // which allows a single forward standard cycle.
                        if ((bEnableAccrualCycleConsolidation || (bPreviewMode && oBillingContract.Terminated == DateNull)))
                        {
                            iMax = 1000;
                        }
                        else
                        {
                            iMax = oAccrualCycles.Count + 1;
                        }

                        // This loop never runs for terminated contracts. Its first window is
                        // always added; the checks after the advance decide whether the next
                        // window is added too.
                        while (((dFrom < oBillingContract.ExpDateEx) && oBillingContract.Terminated == DateNull))
                        {
                            var oCharges = new CoSCBillingCycleCharge();
                            oCharges.CycleFromDate = dFrom;
                            oCharges.CycleToDate = dTo;
                            oCharges.DateType = CoSCBillingCycleCharge.enumDateType.edtBase;
                            oCharges.Type = CoSCBillingCycleCharge.enumType.ectStandard;
                            oAccrualCycles.Add(oCharges);
                            oCharges = null;
                            if (dOuterMaxCutoffDate < dTo)
                                dOuterMaxCutoffDate = dTo;

                            // Advances dFrom/dTo one accrual cycle from the same anchor that the
                            // backward walk used.
                            oBillingContract.BaseAccrualCycle.GetNextCycleDates(((oBillingContract.BaseAccrualStartDate != DateNull)) ? oBillingContract.BaseAccrualStartDate : oBillingContract.NonAdjustedBaseLastAccrualDate, ref dFrom, ref dTo, 1);
                            if (oAccrualCycles.Count >= iMax | dFrom >= oBillingContract.ExpDateEx)
                            {
                                break;
                            }

                            // The next window's end, cut at expiry, must not pass the billing
                            // date. Outside preview it also must not pass the last base billing
                            // date (billing in advance) or the next base billing date (billing in
                            // arrears), which keeps accruals from running ahead of the billed
                            // period.
                            var dExpDateOrDateTo = ((dTo > oBillingContract.ExpDateEx)) ? oBillingContract.ExpDateEx : dTo;
                            if (!bPreviewMode)
                            {
                                if (!oBillingContract.BaseArrears)
                                {
                                    if ((dExpDateOrDateTo > dtBillingDate || (dExpDateOrDateTo > oBillingContract.NonAdjustedBaseLastBillingDate)))
                                        break;
                                }
                                else
                                {
                                    if ((dExpDateOrDateTo > dtBillingDate || (dExpDateOrDateTo > oBillingContract.NonAdjustedBaseNextBillingDate)))
                                        break;
                                }
                            }
                            else
                            {
                                if ((dExpDateOrDateTo > dtBillingDate))
                                    break;
                            }
                        }
                    }
                }
            }

            // The base section runs when billing is due, and also in mode 2 whenever base accruals
            // exist, so accrual runs can rebuild already billed base cycles.
            dBaseLastBillingDate = oBillingContract.NonAdjustedBaseLastBillingDate;
            dBaseNextBillingDate = oBillingContract.NonAdjustedBaseNextBillingDate;
            // Like &, the non-short-circuit | gives the same result as || here.
            if (bDoBaseBilling | (bDoBaseAccruals && iMode == 2))
            {
                // base billing process.
                dFrom = dBaseLastBillingDate;
                dTo = dBaseNextBillingDate;

                // A prorate date on or after the last billing date is covered by the forward roll
                // below, so it is cleared on the contract and no backward rebuild happens for it.
                if (oBillingContract.EarliestUnBilledProrateDate != DateNull && oBillingContract.EarliestUnBilledProrateDate >= dBaseLastBillingDate)
                    oBillingContract.EarliestUnBilledProrateDate = DateNull;
                // need to roll back the cycles to that date.
                // but dont roll back if there are accrual cycles that are earlier than the last time this contract was billed

                DateTime dEarliestBillingCutoff = oBillingContract.EarliestUnBilledProrateDate;
                // Skipped when the accrual section set ClearUnearnedBalances. oAccrualCycles[0] is
                // the earliest accrual cycle because the accrual section adds its cycles in date
                // order.
                if (iMode == 2 && oAccrualCycles.Count > 0 && !oBillingContract.ClearUnearnedBalances)
                {
                    // we have accrual cycles that may be earlier than the earliest point on the contract that requires billing.
                    // see if we need to go back to the earlierst accrual cycle that wasn't billed with this contract.
                    // if we don't then we'd have a shortfall in credit and if someone tries to use that credit they'd find that the
                    // customer would get a credit a little less than what's on their account.
                    // so this logic just ensures that the credit on the account and the cycles created when issueing the credit are in sync.
                    if (dEarliestBillingCutoff == DateNull || dEarliestBillingCutoff > oAccrualCycles[0].CycleFromDate)
                        dEarliestBillingCutoff = oAccrualCycles[0].CycleFromDate;
                }

                if (dEarliestBillingCutoff != DateNull)
                {
                    // Holds the cycle length used to step back past the invoiced rows; it stays
                    // null if the rows are not contiguous or the oldest one cannot give a usable
                    // length.
                    CoSCBillingCycle oTempBillingCycle = null;

                    // find the correct cycle ranges for this contract.
                    dTempFrom = dBaseLastBillingDate;
                    dTempTo = dBaseNextBillingDate;
                    var oTempBaseCycles = new CoCollection<CoSCBillingCycleCharge>();

                    SQLString oSQL = new SQLString();
                    Results rs = null;
                    // The query reads base cycle charges from non-void base invoices of this
                    // contract that were not billed as prorate-now and that fall inside each
                    // invoice's base range. It keeps those ending on or after the cutoff and
                    // before the last billing date, and orders them newest first so the loop below
                    // can chain backwards.
                    oSQL.Append("SELECT cc.BaseFromDate, cc.BaseToDate, cc.NonAdjustedBaseFromDate, cc.NonAdjustedBaseToDate, cc.BaseBillingStartDate, cc.BaseRatePeriod, cc.BaseRatePeriodType ");
                    oSQL.Append("FROM SCBillingContractBaseCycleCharges cc ");
                    oSQL.Append(" INNER JOIN SCBillingContracts bc ON bc.InvoiceID = cc.InvoiceID AND bc.ContractDetailID = cc.ContractDetailID AND bc.BaseBillingTypeID = 1 ");
                    oSQL.Append("WHERE bc.Void = 0 AND bc.ContractID = [@ContractID] ");
                    oSQL.Append(" AND bc.ProrateBillNow = 0  ");
                    oSQL.Append(" AND cc.BaseFromDate >= bc.BaseFromDate AND cc.BaseToDate <= bc.BaseToDate ");
                    oSQL.Append(" AND cc.BaseToDate >= [@OuterMinCutoffDateWithTolerance] ");
                    oSQL.Append(" AND cc.BaseToDate < [@BaseLastBillingDate] ");
                    oSQL.Append(" ORDER BY cc.BaseFromDate DESC ");
                    oSQL.addInt("@ContractID", oBillingContract.ContractID);
                    oSQL.addDate("@OuterMinCutoffDateWithTolerance", dEarliestBillingCutoff);
                    // With no last billing date, the SQL Server minimum date is used, which makes
                    // the upper bound match no rows.
                    oSQL.addDate("@BaseLastBillingDate", (oBillingContract.NonAdjustedBaseLastBillingDate != DateNull) ? oBillingContract.NonAdjustedBaseLastBillingDate : Consts.SQLSERVER_MIN_DATE);


                    if (Connection.ExecuteSQLStringWithRs(oSQL, out rs))
                    {
                        while (rs.HasMoreRecords())
                        {
                            var oTempCharges = new CoSCBillingCycleCharge();
                            oTempCharges.BillingStartDate = oBillingContract.BaseBillingStartDate;
                            // Non-adjusted dates and their own billing start date are used when
                            // both are stored; otherwise the adjusted dates and the contract's
                            // billing start date are used. The stored to date is inclusive, so one
                            // day is added to match the exclusive chaining dates.
                            if (rs.NZFieldValueDateTime("NonAdjustedBaseFromDate") != DateNull && rs.NZFieldValueDateTime("NonAdjustedBaseToDate") != DateNull)
                            {
                                oTempCharges.CycleFromDate = rs.NZFieldValueDateTime("NonAdjustedBaseFromDate");
                                oTempCharges.CycleToDate = rs.NZFieldValueDateTime("NonAdjustedBaseToDate").AddDays(1.0);
                                oTempCharges.BillingStartDate = rs.NZFieldValueDateTime("BaseBillingStartDate");
                            }
                            else
                            {
                                oTempCharges.CycleFromDate = rs.NZFieldValueDateTime("BaseFromDate");
                                oTempCharges.CycleToDate = rs.NZFieldValueDateTime("BaseToDate").AddDays(1.0);
                            }
                            oTempCharges.BaseRatePeriod = rs.NZFieldValueDouble("BaseRatePeriod");
                            oTempCharges.BaseRatePeriodType = (CoSCContract.enumBaseRatePeriodType)rs.FieldValueInt("BaseRatePeriodType");

                            int m = 0;
                            int days = 0;
                            bool bTempBillingCycleMatchDates = false;
                            var oTempBillingCycle1 = new CoSCBillingCycle();
                            // Splits the row's range into whole months and leftover days, measured
                            // from its billing start date.
                            oTempBillingCycle1.CalculateMonthsAndDaysFromDateRange(oTempCharges.BillingStartDate, oTempCharges.CycleFromDate, oTempCharges.CycleToDate, ref m, ref days);
                            oTempBillingCycle1 = null;
                            oTempCharges.CycleMonths = m;
                            oTempCharges.CycleDays = days;
                            // A row can serve as the stepping template if its range is whole
                            // months or it carries its own rate period. Rows with no rate period
                            // take the contract's rate period and type.
                            if (days == 0 || oTempCharges.BaseRatePeriod != 0)
                            {
                                bTempBillingCycleMatchDates = true;
                            }
                            if (oTempCharges.BaseRatePeriod == 0)
                            {
                                oTempCharges.BaseRatePeriod = oBillingContract.BaseRatePeriod;
                                oTempCharges.BaseRatePeriodType = oBillingContract.BaseRatePeriodType;
                            }
                            // When a row cannot serve as the template, the template is dropped.
                            // Each usable row sets the length, so after the loop it reflects the
                            // oldest contiguous row.
                            if ((oTempBillingCycle == null & bTempBillingCycleMatchDates))
                            {
                                oTempBillingCycle = new CoSCBillingCycle();
                            }
                            else if (oTempBillingCycle != null && !bTempBillingCycleMatchDates)
                            {
                                oTempBillingCycle = null;
                            }

                            if (oTempBillingCycle != null)
                            {
                                oTempBillingCycle.Months = oTempCharges.CycleMonths;
                                oTempBillingCycle.Days = oTempCharges.CycleDays;
                            }

                            // Rows must chain: the first must end exactly at the last billing
                            // date, and each later row must end where the previous one began.
                            // Example: with last billing Apr 1, a row for Mar 1–Mar 31 gives Apr 1
                            // and is kept. At the first gap the rebuild stops and the template is
                            // dropped.
                            if (oTempCharges.CycleToDate != dTempFrom)
                            {
                                oTempBillingCycle = null;
                                break;
                            }

                            // The rebuilt rows count as already billed prorate base cycles.
                            dTempFrom = oTempCharges.CycleFromDate;
                            dTempTo = oTempCharges.CycleToDate;
                            oTempCharges.DateType = CoSCBillingCycleCharge.enumDateType.edtBase;
                            oTempCharges.Type = CoSCBillingCycleCharge.enumType.ectProrate;
                            oTempCharges.Billed = true;
                            oTempBaseCycles.Add(oTempCharges);
                            oTempCharges = null;
                            rs.MoveNext();
                        }
                    }
                    Connection.CloseResults(rs);

                    if (oTempBillingCycle == null)
                    {
                        // we didn't find all the cycles, there could be an extra cycle - this usually happens only late in a contract.
                        // so we need to figure it out. this is because our fix in 5.1.4.24 could have contracts that don't end up with an entery
                        // in SCBillingCycleCharges having an extra cycle created at the end of a contract.
                        // heres were we fix that.
                        oTempBillingCycle = new CoSCBillingCycle();
                        // With no usable template, stepping back further uses the contract's own
                        // base billing cycle length.
                        oTempBillingCycle.Months = oBillingContract.BaseBillingCycle.NumberOfMonths();
                        oTempBillingCycle.Days = oBillingContract.BaseBillingCycle.Days;
                    }

                    // Continues backwards from the oldest chained row until the cutoff is reached.
                    // These cycles carry the contract's billing start date, rate period and cycle
                    // length.
                    while (dTempFrom > dEarliestBillingCutoff)
                    {
                        oTempBillingCycle.GetPrevCycleDates(((oBillingContract.BaseBillingStartDate != DateNull)) ? oBillingContract.BaseBillingStartDate : oBillingContract.NonAdjustedBaseLastBillingDate, ref dTempFrom, ref dTempTo);

                        var oTempCharges = new CoSCBillingCycleCharge();
                        oTempCharges.CycleFromDate = dTempFrom;
                        oTempCharges.CycleToDate = dTempTo;
                        oTempCharges.DateType = CoSCBillingCycleCharge.enumDateType.edtBase;
                        oTempCharges.Type = CoSCBillingCycleCharge.enumType.ectProrate;
                        oTempCharges.Billed = true;
                        oTempCharges.BillingStartDate = oBillingContract.BaseBillingStartDate;
                        oTempCharges.BaseRatePeriod = oBillingContract.BaseRatePeriod;
                        oTempCharges.BaseRatePeriodType = oBillingContract.BaseRatePeriodType;
                        oTempCharges.CycleMonths = oBillingContract.BaseBillingCycle.NumberOfMonths();
                        oTempCharges.CycleDays = oBillingContract.BaseBillingCycle.Days;
                        oTempBaseCycles.Add(oTempCharges);
                        oTempCharges = null;
                    }

                    // Cycles were gathered newest first, so the copy runs in reverse and appends
                    // them to oBaseCycles in date order. The first one copied is the earliest.
                    for (int i = oTempBaseCycles.Count - 1; i >= 0; i--)
                    {
                        var oChgs = new CoSCBillingCycleCharge();
                        oChgs.CycleFromDate = oTempBaseCycles[i].CycleFromDate;
                        oChgs.CycleToDate = oTempBaseCycles[i].CycleToDate;
                        oChgs.DateType = oTempBaseCycles[i].DateType;
                        oChgs.Type = oTempBaseCycles[i].Type;
                        oChgs.Billed = oTempBaseCycles[i].Billed;
                        oChgs.BillingStartDate = oTempBaseCycles[i].BillingStartDate;
                        oChgs.BaseRatePeriod = oTempBaseCycles[i].BaseRatePeriod;
                        oChgs.BaseRatePeriodType = oTempBaseCycles[i].BaseRatePeriodType;
                        oChgs.CycleMonths = oTempBaseCycles[i].CycleMonths;
                        oChgs.CycleDays = oTempBaseCycles[i].CycleDays;
                        oBaseCycles.Add(oChgs);
                        // if we're consolidating accruals or in preview mode or accrual process - keep floating the date back to the next
                        // earliest uncharged cycle. For immediate billing we need the dates returned to reflect the last cycle that was charged.
                        if (dOuterMinCutoffDate == DateNull || (dOuterMinCutoffDate > oTempBaseCycles[i].CycleFromDate && iMode == 2 && !oBillingContract.SumIndividualBaseRates))
                            dOuterMinCutoffDate = oTempBaseCycles[i].CycleFromDate;
                        // The upper cutoff only moves later, up to the end of the newest rebuilt
                        // cycle.
                        if (dOuterMaxCutoffDate < oTempBaseCycles[i].CycleToDate)
                            dOuterMaxCutoffDate = oTempBaseCycles[i].CycleToDate;
                        oChgs = null;
                    }
                    oTempBaseCycles = null;
                }
                else
                {
                    // With nothing to rebuild and no cutoff yet, the current base billing window
                    // becomes the cutoff range.
                    if (dOuterMinCutoffDate == DateNull)
                    {
                        dOuterMinCutoffDate = dFrom;
                        dOuterMaxCutoffDate = dTo;
                    }
                }

                // The cap is 1000 cycles for consolidation, preview or mode 2. Otherwise it is one
                // more than the rebuilt cycles, which allows one forward standard cycle.
                if ((oBillingContract.EnableBaseCycleConsolidation | bPreviewMode || iMode == 2))
                {
                    iMax = 1000;
                }
                else
                {
                    iMax = oBaseCycles.Count + 1;
                }

                // we've go back only as far as the earliest unbilled prorate transaction..
                // Now we need to roll forwards to process the standard monthly charges.
                bool bDoBaseCycle = oBillingContract.GetAdjustedBaseFromCutoffDate(dFrom) <= dtBillingDate && dFrom < oBillingContract.ExpDateEx && (bFirstCycleOnly == false || oBaseCycles.Count <= 0) && oBillingContract.Terminated == DateNull;
                while (bDoBaseCycle)
                {
                    var oCharges = new CoSCBillingCycleCharge();
                    oCharges.CycleFromDate = dFrom;
                    oCharges.CycleToDate = dTo;
                    oCharges.DateType = CoSCBillingCycleCharge.enumDateType.edtBase;
                    oCharges.Type = CoSCBillingCycleCharge.enumType.ectStandard;
                    // A cycle counts as billed if its inclusive end (dTo minus one day) is within
                    // billed-thru. It also counts if it started before billed-thru and billed-thru
                    // is the day before expiry. Example: dTo Jun 1 and billed-thru May 31 gives
                    // billed.
                    oCharges.Billed = (dTo.AddDays(-1.0) <= oBillingContract.BaseBilledThruDate || (dFrom < oBillingContract.BaseBilledThruDate && oBillingContract.ExpDateEx.AddDays(-1.0) == oBillingContract.BaseBilledThruDate));
                    oCharges.BillingStartDate = oBillingContract.BaseBillingStartDate;
                    oCharges.BaseRatePeriod = oBillingContract.BaseRatePeriod;
                    oCharges.BaseRatePeriodType = oBillingContract.BaseRatePeriodType;
                    oCharges.CycleMonths = oBillingContract.BaseBillingCycle.NumberOfMonths();
                    oCharges.CycleDays = oBillingContract.BaseBillingCycle.Days;
                    oBaseCycles.Add(oCharges);
                    oCharges = null;

                    if (dOuterMaxCutoffDate < dTo)
                    {
                        // In mode 2 a terminated contract does not widen the upper cutoff here.
                        if (iMode != 2 || oBillingContract.Terminated == DateNull)
                        {
                            dOuterMaxCutoffDate = dTo;
                        }
                    }

                    // Unlike the accrual and overage rolls, this passes BaseBillingStartDate as
                    // the anchor with no fallback to the last billing date.
                    oBillingContract.BaseBillingCycle.GetNextCycleDates(oBillingContract.BaseBillingStartDate, ref dFrom, ref dTo, 1);
                    // The roll stops at the cap, when the next window starts at or after expiry,
                    // or after one cycle when bFirstCycleOnly is set.
                    if (oBaseCycles.Count >= iMax || dFrom >= oBillingContract.ExpDateEx || (bFirstCycleOnly && oBaseCycles.Count == 1))
                        bDoBaseCycle = false;
                    else
                    {
                        var dExpDateOrDateTo = ((dTo > oBillingContract.ExpDateEx)) ? oBillingContract.ExpDateEx : dTo;
                        // Billing in advance continues while the next window's adjusted start is
                        // on or before the billing date. Billing in arrears continues while its
                        // end, cut at expiry, is on or before the billing date.
                        if (!oBillingContract.BaseArrears)
                        {
                            var dAdjustedFromCutOff = oBillingContract.GetAdjustedBaseFromCutoffDate(dFrom);
                            bDoBaseCycle = dAdjustedFromCutOff <= dtBillingDate;
                        }
                        else
                        {
                            bDoBaseCycle = dExpDateOrDateTo <= dtBillingDate;
                        }
                    }
                }
            }

            // Now do we need to investigate the overage charges? If we're in accrual mode do not accrue overages. Only base charges are accrued.
            if ((oBillingContract.OverageBillingCycleID != IDNull && !DG.DB.Utils.Basic.IsDateNull((oBillingContract.NonAdjustedOverageLastBillingDate)) && !DG.DB.Utils.Basic.IsDateNull((oBillingContract.NonAdjustedOverageNextBillingDate)) && oBillingContract.NonAdjustedOverageLastBillingDate < oBillingContract.ExpDateEx))
            {
                // Yes!
                dFrom = oBillingContract.NonAdjustedOverageLastBillingDate;
                dTo = oBillingContract.NonAdjustedOverageNextBillingDate;

                // For overage charges we may wish to set cutoff based on the end of the last base whack.
                DateTime oLastBillCutOff = DateNull;
                // Overage cycles may not start after this limit date. Outside preview it is the
                // end of the last base cycle added, else the contract's next base billing date
                // when base billing is set up, else the billing date. In preview it is always the
                // billing date.
                if (!bPreviewMode)
                {
                    if (oBaseCycles.Count > 0)
                    {
                        oLastBillCutOff = oBaseCycles[oBaseCycles.Count - 1].CycleToDate;
                    }
                    else if (oBaseCycles.Count == 0 && oBillingContract.NonAdjustedBaseLastBillingDate != DateNull && oBillingContract.NonAdjustedBaseNextBillingDate != DateNull && oBillingContract.BaseBillingCycleID != IDNull)
                    {
                        oLastBillCutOff = oBillingContract.NonAdjustedBaseNextBillingDate;
                    }
                    else
                    {
                        oLastBillCutOff = dtBillingDate;
                    }

                }
                else
                {
                    oLastBillCutOff = dtBillingDate;
                }

                // Outside consolidation or preview only one overage cycle may be standard. The cap
                // does not end the loop; cycles past it are typed as future.
                if (oBillingContract.EnableOverageCycleConsolidation | bPreviewMode)
                {
                    iMax = 1000;
                }
                else
                {
                    iMax = 1;
                }

                // Now roll forwards to calculate the cycles right up to the start date.
                bool bCanContinue = dFrom < oBillingContract.ExpDateEx && oBillingContract.Terminated == DateNull;

                // if we're prorate bill now then we want to set the earliest prorate cutoff.
                CoSCBillingCycleCharge.enumType eEarliestType = CoSCBillingCycleCharge.enumType.ectStandard;
                // On entry dTo equals the next overage billing date, so the first test holds
                // whenever prorate-bill-now overages and credit issuing are both on. The second
                // marks a prorate-now window that ends after the billing date. Otherwise the
                // window is standard if it is due and within the base limit or ends at expiry, and
                // future if not.
                DateTime dTempDateTo = (dTo > oBillingContract.ExpDateEx) ? oBillingContract.ExpDateEx : dTo;
                if (oBillingContract.ProrateBillNowOverages && dTo <= oBillingContract.NonAdjustedOverageNextBillingDate && oBillingContract.IssueCredit)
                {
                    eEarliestType = CoSCBillingCycleCharge.enumType.ectProrate;
                }
                else if (oBillingContract.ProrateBillNowOverages && (dTempDateTo > dtBillingDate && dTempDateTo == oBillingContract.NonAdjustedOverageNextBillingDate))
                {
                    eEarliestType = CoSCBillingCycleCharge.enumType.ectProrate;
                }
                else if (dTempDateTo <= dtBillingDate && (dTempDateTo <= oLastBillCutOff || dTempDateTo == oBillingContract.ExpDateEx))
                {
                    eEarliestType = CoSCBillingCycleCharge.enumType.ectStandard;
                }
                else
                {
                    eEarliestType = CoSCBillingCycleCharge.enumType.ectFuture;
                }

                CoSCBillingCycleCharge.enumType ePrevType = CoSCBillingCycleCharge.enumType.ectStandard;
                while (bCanContinue)
                {
                    // Scope for prorate expected.
                    var oCharges = new CoSCBillingCycleCharge();
                    oCharges.CycleFromDate = dFrom;
                    oCharges.CycleToDate = dTo;
                    oCharges.DateType = CoSCBillingCycleCharge.enumDateType.edtOverage;
                    oCharges.Type = eEarliestType;
                    // The billed rule is the same as for base cycles, but it is measured against
                    // the overage billed-thru date.
                    oCharges.Billed = (dTo.AddDays(-1.0) <= oBillingContract.OverageBilledThruDate || (dFrom < oBillingContract.OverageBilledThruDate && oBillingContract.ExpDateEx.AddDays(-1.0) == oBillingContract.OverageBilledThruDate));
                    oCharges.BillingStartDate = oBillingContract.OverageBillingStartDate;
                    oCharges.CycleMonths = oBillingContract.OverageBillingCycle.NumberOfMonths();
                    oCharges.CycleDays = oBillingContract.OverageBillingCycle.Days;
                    oOverageCycles.Add(oCharges);
                    oCharges = null;

                    // ePrevType starts as standard, so the first overage cycle always widens the
                    // cutoffs. After that, a cycle widens them if it is standard or directly
                    // follows a standard one, so the first future cycle after the standard run is
                    // included.
                    if (eEarliestType == CoSCBillingCycleCharge.enumType.ectStandard || ePrevType == CoSCBillingCycleCharge.enumType.ectStandard)
                    {
                        if (dOuterMinCutoffDate == DateNull || dOuterMinCutoffDate > dFrom)
                            dOuterMinCutoffDate = dFrom;
                        if (dOuterMaxCutoffDate < dTo)
                            dOuterMaxCutoffDate = dTo;
                    }
                    ePrevType = eEarliestType;

                    // The anchor is the overage billing start date, or the last overage billing
                    // date when that is not set.
                    oBillingContract.OverageBillingCycle.GetNextCycleDates(((oBillingContract.OverageBillingStartDate != DateNull)) ? oBillingContract.OverageBillingStartDate : oBillingContract.NonAdjustedOverageLastBillingDate, ref dFrom, ref dTo, 1);

                    // The next window is added only if it starts before expiry and no later than
                    // the base-derived limit. Its type follows the same due-date rule, plus the
                    // standard-cycle cap.
                    if (dFrom < oBillingContract.ExpDateEx && dFrom <= oLastBillCutOff)
                    {
                        dTempDateTo = (dTo > oBillingContract.ExpDateEx) ? oBillingContract.ExpDateEx : dTo;
                        if (dTempDateTo <= dtBillingDate && (dTempDateTo <= oLastBillCutOff || dTempDateTo == oBillingContract.ExpDateEx) && oOverageCycles.Count < iMax)
                        {
                            eEarliestType = CoSCBillingCycleCharge.enumType.ectStandard;
                        }
                        else
                        {
                            eEarliestType = CoSCBillingCycleCharge.enumType.ectFuture;
                        }
                        bCanContinue = true;
                    }
                    else
                    {
                        bCanContinue = false;
                    }
                }
            }
            else if ((oBillingContract.ExpCopiesActualExpDate != DateNull && oBillingContract.ExpCopies != 0 && oBillingContract.OverageBilledThruDate == DateNull))
            {
                var oCharges = new CoSCBillingCycleCharge();
                oCharges.CycleFromDate = oBillingContract.NonAdjustedOverageLastBillingDate;
                oCharges.CycleToDate = oBillingContract.NonAdjustedOverageNextBillingDate;
                oCharges.DateType = CoSCBillingCycleCharge.enumDateType.edtOverage;
                oCharges.Type = CoSCBillingCycleCharge.enumType.ectStandard;
                oCharges.Billed = false;
                // The span's whole day count becomes the cycle length; for example, Jan 1 to Jan
                // 31 gives 30 days.
                oCharges.CycleDays = oBillingContract.NonAdjustedOverageNextBillingDate.Subtract(oBillingContract.NonAdjustedOverageLastBillingDate).Days;
                oOverageCycles.Add(oCharges);
                var oTempOverageBillingCycle = new CoSCBillingCycle();
                oTempOverageBillingCycle.Days = oCharges.CycleDays;
                // The contract's overage cycle and overage cycle days are replaced with this
                // day-length cycle, and the caller sees the change.
                oBillingContract.OverageBillingCycle = oTempOverageBillingCycle;
                oBillingContract.OverageCycleDays = oTempOverageBillingCycle.Days;
                if (dOuterMinCutoffDate == DateNull || dOuterMinCutoffDate > oCharges.CycleFromDate)
                    dOuterMinCutoffDate = oCharges.CycleFromDate;
                if (dOuterMaxCutoffDate < oCharges.CycleToDate)
                    dOuterMaxCutoffDate = oCharges.CycleToDate;
                oTempOverageBillingCycle = null;
                oCharges = null;
            }
        }
    }
}
