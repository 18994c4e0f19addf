/*
 * Builds the in-memory rate data that a billing or accrual preview of one contract works from, by
 * filling the schedule lists and misc charges on a CoSCBillingContract. When a credit or accrual
 * catch-up needs it, history is rebuilt first from past accrual and billing cycle charge rows in
 * the database, followed by the current billed cycle. After that, the contract's own non-past
 * base, overage and minimum-guarantee rate schedules and its misc charges are copied over. In mode
 * 2 the accrual true-up amount and date are also set. Everything is appended to lists the caller
 * passes in, so what the preview sees depends on the order of these steps.
 */
using System;
using DG.DB;
using DG.Utils;
using DG.DB.Utils;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;

namespace DG.EA.BL
{
    internal partial class SCBillings
    {
        /// <summary>
        /// Fills oBillingContract for a preview in place; iMode 1 and 2 are the only values that
        /// can turn on the history queries, and any other value only copies contract schedules and
        /// misc charges. Nothing here clears BaseRateSchedules, OverageRateSchedules,
        /// MGBaseRateSchedules or MiscCharges, so rows are appended to whatever the caller already
        /// put there.
        /// </summary>
        private static void PreviewCalcBillingOrAccualForContract_PopulateBillingContract(CoSCContract oContract, CoSCBillingContract oBillingContract, DateTime dtBillingDate, int iMode)
        {
            // The next-method markers go to -1 and the schedule index to 0 before the lists are
            // built, so state from an earlier calculation does not carry into this preview.
            oBillingContract.NextBaseMethod = -1; 
            oBillingContract.NextMGBaseMethod = -1; 
            oBillingContract.NextOvgMethod = -1;
            oBillingContract.NextBaseRateScheduleIndexToCheck = 0;
            // This cutoff stays DateNull unless a branch below sets it, and while it is DateNull
            // every history query is skipped.
            DateTime dtOuterMinCutoffDateWithTolerance = DG.DB.Utils.Basic.DateNull; 
            // History is only needed for a saved contract that has a billed-through date and does
            // not sum individual base rates; for any other contract the cutoff stays null.
            if (oContract.ContractID != DG.DB.Utils.Basic.IDNull && oBillingContract.BaseBilledThruDate != DG.DB.Utils.Basic.DateNull && !oBillingContract.SumIndividualBaseRates) 
            {
                if (iMode == 1 && oBillingContract.IssueCredit) 
                {
                    // In mode 1, history only matters when a credit is being issued, and it
                    // reaches back to the earliest unbilled prorate date.
                    dtOuterMinCutoffDateWithTolerance = oBillingContract.EarliestUnBilledProrateDate; 
                } 
                else if (iMode == 2) 
                {
                    // In mode 2, history is also needed when accruals lag billing, that is, when
                    // the last accrual date is earlier than the last billing date.
                    if (oBillingContract.IssueCredit || oBillingContract.NonAdjustedBaseLastAccrualDate < oBillingContract.NonAdjustedBaseLastBillingDate) 
                    {
                          // Takes the earlier of the two dates, but ignores a null prorate date.
                          // For example, with a prorate date of Mar 10 and a last accrual of Apr 1
                          // the cutoff is Mar 10; with a null prorate date it is Apr 1.
                          dtOuterMinCutoffDateWithTolerance = oBillingContract.EarliestUnBilledProrateDate < oBillingContract.NonAdjustedBaseLastAccrualDate && oBillingContract.EarliestUnBilledProrateDate != DG.DB.Utils.Basic.DateNull ? oBillingContract.EarliestUnBilledProrateDate : oBillingContract.NonAdjustedBaseLastAccrualDate; 
                    } 
                } 
            } 
            // The SumIndividualBaseRates test repeats the one above, so a cutoff set by the
            // caller's data path can never let history load for such a contract.
            if (dtOuterMinCutoffDateWithTolerance != DG.DB.Utils.Basic.DateNull && !oBillingContract.SumIndividualBaseRates) 
            {
                Results rs = null;
                SQLString sql = new SQLString();
                
                // This runs only in accrual mode and only when the contract has a base billing
                // cycle, because the loop below uses that cycle to align the row's BeginDate.
                if (iMode == 2 && oContract.BaseBillingCycleID != DG.DB.Utils.Basic.IDNull)
                {
                    // Sums the adjustment accruals (AdjustmentType 1), negated so they act as
                    // offsets, and yields one row per BaseRatePeriod. Each row spans from the
                    // earliest from date to the latest to date of its group.
                    sql.Append("SELECT CAST(0 AS INT) [DetailID], CAST(3 AS INT) [Method], -SUM(cc.BaseAmount) [RateIncreaseValue], CAST(2 AS INT) [RoundNoDigits], MIN(cc.BaseFromDate) [BeginDate], CAST(1 AS INT) [CycleMethod], -SUM(cc.BaseAmount) [BaseAmount], MIN(cc.BaseFromDate) [BaseFromDate], MAX(cc.BaseToDate) [BaseToDate] ");
                    sql.Append("FROM SCAccrualContractBaseCycleCharges cc  ");
                    sql.Append(" INNER JOIN SCAccrualContracts ac ON ac.AccrualID = cc.AccrualID AND ac.ContractDetailID = cc.ContractDetailID ");
                    sql.Append(" INNER JOIN SCAccruals a ON a.AccrualID = ac.AccrualID ");
                    sql.Append(" INNER JOIN SCContracts c ON c.ContractID = ac.ContractID ");
                    sql.Append("	LEFT JOIN (SELECT ContractID, MIN(BaseFromDate) [BaseFromDate] FROM SCBillingContracts WHERE Void = 0 GROUP BY ContractID) der ON der.ContractID = ac.ContractID ");
                    sql.Append("WHERE ac.Void = 0 AND c.SumIndividualBaseRates = 0 AND ac.ContractID = [@ContractID] "); 
                    sql.Append(" AND a.AdjustmentType = 1 ");
                    sql.Append(" AND cc.BaseFromDate < cc.BaseToDate ");
                    sql.Append(" AND cc.BaseToDate >= [@OuterMinCutoffDateWithTolerance] ");
                    sql.Append(" AND cc.BaseToDate < [@BaseLastBillingDate] ");
                    sql.Append(" AND (cc.BaseToDate < der.BaseFromDate OR der.BaseFromDate IS NULL) "); //older than the earliest billed cycle for the contract
                    sql.Append(" GROUP BY c.BaseRatePeriod");
                    
                    sql.addInt("@ContractID", oContract.ContractID); 
                    // The lower bound is widened by four days. For example, a cutoff of Mar 10 is
                    // passed as Mar 6, so a cycle ending Mar 7 still qualifies.
                    sql.addDate("@OuterMinCutoffDateWithTolerance", dtOuterMinCutoffDateWithTolerance.AddDays(-4));
                    // When there is no last billing date, the SQL Server minimum-date constant is
                    // passed instead of a null date.
                    sql.addDate("@BaseLastBillingDate", oBillingContract.NonAdjustedBaseLastBillingDate != DG.DB.Utils.Basic.DateNull ? oBillingContract.NonAdjustedBaseLastBillingDate : DG.Utils.Consts.SQLSERVER_MIN_DATE); 
                    if (DG.DB.Connection.ExecuteSQLStringWithRs(sql, out rs)) 
                    {
                        while (rs.HasMoreRecords()) 
                        {
                            CoSCContractRateSchedule oHistoricalBaseRateSchedule= new CoSCContractRateSchedule(); 
                            oHistoricalBaseRateSchedule.DetailID = rs.FieldValueInt("DetailID"); 
                            oHistoricalBaseRateSchedule.Method = rs.NZFieldValueInt("Method"); 
                            oHistoricalBaseRateSchedule.RateIncreaseValue = rs.NZFieldValueDouble("RateIncreaseValue");
                            oHistoricalBaseRateSchedule.RoundNoDigits = rs.NZFieldValueInt("RoundNoDigits"); 
                            oHistoricalBaseRateSchedule.BeginDate = rs.FieldValueDateTime("BeginDate"); 
                            oHistoricalBaseRateSchedule.CycleMethod = rs.NZFieldValueInt("CycleMethod"); 
                            oHistoricalBaseRateSchedule.BilledAmount = (currency)rs.NZFieldValueDouble("BaseAmount"); 
                            oHistoricalBaseRateSchedule.CycleFromDate = rs.NZFieldValueDateTime("BaseFromDate"); 
                            oHistoricalBaseRateSchedule.CycleToDate = rs.NZFieldValueDateTime("BaseToDate"); 
                             
                            // Walks back from the contract's last billing date, one SubtractCycle
                            // step at a time, until it reaches a date on or before the row's
                            // earliest from date. With monthly steps from Jul 1 and a from date of
                            // Mar 15, the walk goes Jun 1, May 1, Apr 1, Mar 1, so BeginDate
                            // becomes Mar 1, a cycle boundary.
                            DateTime dBeginDate = oContract.BaseLastBillingDate; 
                            while (oHistoricalBaseRateSchedule.BeginDate < dBeginDate) 
                            {
                                dBeginDate = oContract.BaseBillingCycle.SubtractCycle(dBeginDate);
                            } 
                            
                            oHistoricalBaseRateSchedule.BeginDate = dBeginDate; 
                            
                            oBillingContract.BaseRateSchedules.Add(oHistoricalBaseRateSchedule); 
                            oHistoricalBaseRateSchedule = null; 
                            
                            rs.MoveNext(); 
                        } 
                    } 
                    // The result set is closed whether or not the statement succeeded.
                    DG.DB.Connection.CloseResults(rs); 
                } 

                sql = new SQLString(); 
                // Reads the billed base cycles in the same four-day-widened window, ordered by
                // from date. RateIncreaseValue takes the non-adjusted amount and BilledAmount
                // takes the actual billed amount, so each past cycle keeps both.
                sql.Append("SELECT CAST(0 AS INT) [DetailID], CAST(3 AS INT) [Method], cc.NonAdjustedBaseAmount [RateIncreaseValue], CAST(2 AS INT) [RoundNoDigits], cc.BaseFromDate [BeginDate], CAST(1 AS INT) [CycleMethod], cc.NextBaseAmount, CASE WHEN cc.NextBaseAmount IS NULL THEN NULL ELSE DATEADD(d,1,cc.BaseToDate) END [NextBaseAmountBeginDate], cc.BaseFromDate, cc.BaseToDate, cc.BaseRatePeriod, cc.BaseRatePeriodType, cc.BaseAmount, cc.BaseBillingStartDate, cc.NonAdjustedBaseFromDate, cc.NonAdjustedBaseToDate "); 
                sql.Append("FROM SCBillingContractBaseCycleCharges cc "); 
                sql.Append(" INNER JOIN SCBillingContracts bc ON bc.InvoiceID = cc.InvoiceID AND bc.ContractDetailID = cc.ContractDetailID AND bc.BaseBillingTypeID = 1 ");
                sql.Append("WHERE bc.Void = 0 AND bc.ContractID = [@ContractID] ");
                sql.Append(" AND bc.ProrateBillNow = 0  ");
                // Only cycle charges that lie wholly inside their billing contract's date range
                // are taken, and only from non-void, non-prorate billings of base billing type 1.
                sql.Append(" AND cc.BaseFromDate >= bc.BaseFromDate AND cc.BaseToDate <= bc.BaseToDate ");
                sql.Append(" AND cc.BaseToDate >= [@OuterMinCutoffDateWithTolerance] ");
                sql.Append(" AND cc.BaseToDate < [@BaseLastBillingDate] ");
                sql.Append(" ORDER BY cc.BaseFromDate "); 
                sql.addInt("@ContractID", oContract.ContractID); 
                sql.addDate("@OuterMinCutoffDateWithTolerance", dtOuterMinCutoffDateWithTolerance.AddDays(-4));
                sql.addDate("@BaseLastBillingDate", oBillingContract.NonAdjustedBaseLastBillingDate != DG.DB.Utils.Basic.DateNull ? oBillingContract.NonAdjustedBaseLastBillingDate : DG.Utils.Consts.SQLSERVER_MIN_DATE); 
                if (DG.DB.Connection.ExecuteSQLStringWithRs(sql, out rs)) 
                {
                    while (rs.HasMoreRecords()) 
                    {
                        CoSCContractRateSchedule oHistoricalBaseRateSchedule = new CoSCContractRateSchedule(); 
                        oHistoricalBaseRateSchedule.DetailID = rs.FieldValueInt("DetailID"); 
                        oHistoricalBaseRateSchedule.Method = rs.NZFieldValueInt("Method"); 
                        oHistoricalBaseRateSchedule.RateIncreaseValue = rs.NZFieldValueDouble("RateIncreaseValue");
                        oHistoricalBaseRateSchedule.RoundNoDigits = rs.NZFieldValueInt("RoundNoDigits"); 
                        oHistoricalBaseRateSchedule.BeginDate = rs.FieldValueDateTime("BeginDate"); 
                        oHistoricalBaseRateSchedule.CycleMethod = rs.NZFieldValueInt("CycleMethod"); 
                        oHistoricalBaseRateSchedule.CycleFromDate = rs.NZFieldValueDateTime("BaseFromDate"); 
                        oHistoricalBaseRateSchedule.CycleToDate = rs.NZFieldValueDateTime("BaseToDate"); 
                        oHistoricalBaseRateSchedule.NonAdjustedCycleFromDate = rs.NZFieldValueDateTime("NonAdjustedBaseFromDate"); 
                        oHistoricalBaseRateSchedule.NonAdjustedCycleToDate = rs.NZFieldValueDateTime("NonAdjustedBaseToDate"); 
                        oHistoricalBaseRateSchedule.BaseRatePeriod = rs.NZFieldValueInt("BaseRatePeriod"); 
                        // BaseRatePeriodType is cast straight from the stored integer, so the
                        // column must hold a value that is valid for enumBaseRatePeriodType.
                        oHistoricalBaseRateSchedule.BaseRatePeriodType = (CoSCContract.enumBaseRatePeriodType)rs.FieldValueInt("BaseRatePeriodType"); 
                        oHistoricalBaseRateSchedule.BilledAmount = rs.NZFieldValueCurrency("BaseAmount"); 
                        oHistoricalBaseRateSchedule.BillingStartDate = rs.NZFieldValueDateTime("BaseBillingStartDate"); 
                        
                        // Called only after the cycle dates and rate period fields are set on the
                        // new schedule.
                        SetMonthsAndDaysFromDateRange(oHistoricalBaseRateSchedule); 
                        
                        oBillingContract.BaseRateSchedules.Add(oHistoricalBaseRateSchedule); 
                        oHistoricalBaseRateSchedule = null; 
                        
                        rs.MoveNext(); 
                    } 
                } 
                DG.DB.Connection.CloseResults(rs); 
                
                // Adds the cycle currently being billed after the historical rows, so the list
                // runs from past cycles to the current one. It is skipped when there is no last
                // billing date.
                if (oBillingContract.NonAdjustedBaseLastBillingDate != DG.DB.Utils.Basic.DateNull)
                {
                    CoSCContractRateSchedule oCurrentBaseRateSchedule= new CoSCContractRateSchedule();
                    oCurrentBaseRateSchedule.DetailID = 0;
                    oCurrentBaseRateSchedule.Method = 3;
                    oCurrentBaseRateSchedule.RateIncreaseValue = (double)oBillingContract.CurNonAdjustedBaseAmount;
                    oCurrentBaseRateSchedule.RoundNoDigits = 2;
                    oCurrentBaseRateSchedule.BeginDate = oBillingContract.NonAdjustedBaseLastBillingDate;
                    oCurrentBaseRateSchedule.CycleMethod = (int) CoSCContract.enumBaseBillingCycleMethodType.RateScheduleBilledThroughDate;
                    oCurrentBaseRateSchedule.CycleFromDate = oBillingContract.NonAdjustedBaseLastBillingDate;
                    // The cycle ends the day before the next billing date; for example, a last
                    // billing of Apr 1 and a next billing of May 1 give Apr 1 to Apr 30.
                    oCurrentBaseRateSchedule.CycleToDate = oBillingContract.NonAdjustedBaseNextBillingDate.AddDays(-1);
                    oCurrentBaseRateSchedule.CycleMonths = oBillingContract.BaseCycleMonths;
                    oCurrentBaseRateSchedule.CycleDays = oBillingContract.BaseCycleDays;
                    oCurrentBaseRateSchedule.BaseRatePeriod = oBillingContract.BaseRatePeriod;
                    oCurrentBaseRateSchedule.BaseRatePeriodType = oBillingContract.BaseRatePeriodType;
                    oCurrentBaseRateSchedule.BillingStartDate = oBillingContract.BaseBillingStartDate;
                    
                    oBillingContract.BaseRateSchedules.Add(oCurrentBaseRateSchedule);
                    oCurrentBaseRateSchedule = null;
                }
                
                // The accrual true-up is computed only in mode 2, and only when the history cutoff
                // was set.
                if (iMode == 2) 
                {
                    // Reset reuses the builder, so both parameters must be added again for this
                    // statement.
                    sql.Reset(); 
                    sql.Append("SELECT MIN(cc.BaseFromDate) [MinBaseFromDate],  SUM(cc.BaseAmount) [BilledBaseAmount] "); 
                    sql.Append("FROM SCBillingContractBaseCycleCharges cc "); 
                    sql.Append(" INNER JOIN SCBillingContracts bc ON bc.InvoiceID = cc.InvoiceID AND bc.ContractDetailID = cc.ContractDetailID ");
                    sql.Append("WHERE bc.Void = 0 AND bc.ContractID = [@ContractID] ");
                    sql.Append(" AND cc.BaseFromDate > [@BaseLastAccrualDate] ");
                    
                    sql.addInt("@ContractID", oContract.ContractID); 
                    // The value is not checked for DateNull before it is bound.
                    sql.addDate("@BaseLastAccrualDate", oBillingContract.NonAdjustedBaseLastAccrualDate); //need the non adjustd cycle for the rate schedule the cycles were built from 
                    
                    if (DG.DB.Connection.ExecuteSQLStringWithRs(sql, out rs)) 
                    {
                        // Without a GROUP BY, this aggregate returns a single row even when no
                        // billed cycle starts after the last accrual date; the sum and the
                        // earliest from date are read from that row.
                        oBillingContract.BilledBaseAmountForAllBillingsAheadOfTheAccrualCycle = rs.NZFieldValueCurrency("BilledBaseAmount"); 
                        oBillingContract.AccrualTrueUpDate = rs.NZFieldValueDateTime("MinBaseFromDate"); 
                        // If no billed cycle starts after the last accrual date, the earliest from
                        // date reads back as DateNull, and the true-up date falls back to the last
                        // billing date.
                        if (oBillingContract.AccrualTrueUpDate == DG.DB.Utils.Basic.DateNull) 
                        {
                            oBillingContract.AccrualTrueUpDate = oBillingContract.NonAdjustedBaseLastBillingDate;
                        } 
                    } 
                    else 
                    {
                        // When the query fails, the same fallback date is used and the
                        // billed-ahead amount is zero.
                        oBillingContract.BilledBaseAmountForAllBillingsAheadOfTheAccrualCycle = (currency)0; 
                        oBillingContract.AccrualTrueUpDate = oBillingContract.NonAdjustedBaseLastBillingDate;
                    } 

                    DG.DB.Connection.CloseResults(rs); 
                } 
            } 
            
            // This part and the loops after it run for every contract and mode, whether or not any
            // history was loaded.
            oContract.ContractBaseSchedule_Load(0, false);
            for (int i = 0; i < oContract.ContractBaseSchedule.Count; i++) 
            {
                CoSCContractRateSchedule oHistoricalBaseRateSchedule= new CoSCContractRateSchedule(); 
                CoSCContractRateSchedule oRateSchedule = new CoSCContractRateSchedule(); 
                oRateSchedule = oContract.ContractBaseSchedule[i] as CoSCContractRateSchedule; 
                if (oRateSchedule.PastSchedule == false) 
                {
                    // DetailID 1 marks rows copied from the contract's schedule, while the rows
                    // built above from history use 0.
                    oHistoricalBaseRateSchedule.DetailID = 1; 
                    oHistoricalBaseRateSchedule.Method = oRateSchedule.Method; 
                    oHistoricalBaseRateSchedule.RateIncreaseValue = oRateSchedule.RateIncreaseValue; 
                    oHistoricalBaseRateSchedule.RoundNoDigits = oRateSchedule.RoundNoDigits; 
                    oHistoricalBaseRateSchedule.BeginDate = oRateSchedule.BeginDate; 
                    // A Method 2 schedule bills through the rate schedule's dates, and any other
                    // method is treated as an entered rate.
                    oHistoricalBaseRateSchedule.CycleMethod = oRateSchedule.Method == 2 ? (int)CoSCContract.enumBaseBillingCycleMethodType.RateScheduleBilledThroughDate : (int)CoSCContract.enumBaseBillingCycleMethodType.EnteredRate;

                    // This is overwritten on each non-past entry, so it ends as the BeginDate of
                    // the last such entry in list order, not necessarily the latest date.
                    oBillingContract.MaxBaseScheduleDate = oRateSchedule.BeginDate; 
                    oBillingContract.BaseRateSchedules.Add(oHistoricalBaseRateSchedule);
                } 
                oHistoricalBaseRateSchedule = null; 
            } 
            
            // Overage entries are copied the same way, except that CycleMethod is kept as stored
            // instead of being derived from Method.
            oContract.ContractOvgSchedule_Load();
            for (int i = 0; i < oContract.ContractOvgSchedule.Count; i++)
            {
                    CoSCContractRateSchedule oHistoricalOverageRateSchedule = new CoSCContractRateSchedule();
                    CoSCContractRateSchedule oRateSchedule = new CoSCContractRateSchedule();
                    oRateSchedule = oContract.ContractOvgSchedule[i];
                    if (oRateSchedule.PastSchedule == false)
                    {
                        oHistoricalOverageRateSchedule.DetailID = 1;
                        oHistoricalOverageRateSchedule.Method = oRateSchedule.Method;
                        oHistoricalOverageRateSchedule.RateIncreaseValue = oRateSchedule.RateIncreaseValue;
                        oHistoricalOverageRateSchedule.RoundNoDigits = oRateSchedule.RoundNoDigits;
                        oHistoricalOverageRateSchedule.BeginDate = oRateSchedule.BeginDate;
                        oHistoricalOverageRateSchedule.CycleMethod = oRateSchedule.CycleMethod;

                        oBillingContract.OverageRateSchedules.Add(oHistoricalOverageRateSchedule);
                    }
                    oHistoricalOverageRateSchedule = null;
            }

            // Minimum-guarantee base entries follow the overage pattern and keep their own
            // CycleMethod; MaxBaseScheduleDate is not touched here.
            oContract.ContractMGBaseSchedule_Load();
            for (int i = 0; i < oContract.ContractMGBaseSchedule.Count; i++)
            {
                CoSCContractRateSchedule oHistoricalMGBaseRateSchedule = new CoSCContractRateSchedule();
                CoSCContractRateSchedule oRateSchedule = new CoSCContractRateSchedule();
                oRateSchedule = oContract.ContractMGBaseSchedule[i];
                if (oRateSchedule.PastSchedule == false)
                {
                    oHistoricalMGBaseRateSchedule.DetailID = 1;
                    oHistoricalMGBaseRateSchedule.Method = oRateSchedule.Method;
                    oHistoricalMGBaseRateSchedule.RateIncreaseValue = oRateSchedule.RateIncreaseValue;
                    oHistoricalMGBaseRateSchedule.RoundNoDigits = oRateSchedule.RoundNoDigits;
                    oHistoricalMGBaseRateSchedule.BeginDate = oRateSchedule.BeginDate;
                    oHistoricalMGBaseRateSchedule.CycleMethod = oRateSchedule.CycleMethod;
                    oBillingContract.MGBaseRateSchedules.Add(oHistoricalMGBaseRateSchedule);
                }
                oHistoricalMGBaseRateSchedule = null;
            }

            //Now let's find the Miscellaneous charges for this contract.
            for (int i = 0; i < oContract.ContractMiscCharges.Count; i++)
            {
                // ContractMiscCharges is not loaded in this method, so it must already be
                // populated on oContract; each charge is copied field by field into a new billing
                // misc charge.
                CoSCBillingContractMiscCharge oHistoricalMiscCharge = new CoSCBillingContractMiscCharge();
                CoSCMiscChargeDetail oMiscCharge = oContract.ContractMiscCharges[i];
                oHistoricalMiscCharge.ChargeCode = oMiscCharge.ChargeCode;
                // Both ChargeCodeDescription and Description take the detail's Description.
                oHistoricalMiscCharge.ChargeCodeDescription = oMiscCharge.Description;
                oHistoricalMiscCharge.Description = oMiscCharge.Description;
                oHistoricalMiscCharge.Quantity = oMiscCharge.Quantity;
                oHistoricalMiscCharge.Rate = oMiscCharge.Rate;
                oHistoricalMiscCharge.BillingEnabled = oMiscCharge.BillingEnabled;
                oHistoricalMiscCharge.BillWithID = oMiscCharge.BillWithID;
                oHistoricalMiscCharge.BillFrequencyID = oMiscCharge.BillFrequencyID;
                oHistoricalMiscCharge.BillStartDate = oMiscCharge.BillStartDate;
                oHistoricalMiscCharge.BillEndDate = oMiscCharge.BillEndDate;
                    
                oBillingContract.MiscCharges.Add(oHistoricalMiscCharge);
                oHistoricalMiscCharge = null;
            }
        }
    }
}
