/*
 * Prices miscellaneous charges against billing cycles and computes the proration fractions used
 * for base billing, along with a few database helpers for contract invoice previews.
 * CalcBillingOrAccrualForContract_SetUpMiscCharges clamps a misc charge's billing window to the
 * contract and equipment windows and turns it into cycle-charge records for one cycle. It adds
 * each record's amount to running totals on the charge, the contract and the equipment, using
 * SC_CalcPercentOfCycle for partial periods. CalcBaseProratedPercent turns a date window into a
 * fraction of a month-based or day-based rate period, and SC_CalcBaseProratedAmount applies that
 * fraction to an amount. CalculateBaseRatePeriodOnHistoricalCycleCharge uses that amount when it
 * infers a rate period from a past cycle. The remaining methods run a query or stored procedures
 * through the shared Connection.
 */
using System;
using System.Collections.Generic;
using DG.Exceptions;
using DG.Utils;
using DG.DB;
using DG.DB.Utils;
using Consts = DG.DB.Utils.Basic;
using static DG.Utils.Consts;
using DG.EA.BL;
namespace DG.EA.BL
{
    using DG.Environment;
    internal partial class SCBillings
    {
        #region Instance Methods



        /// <summary>
        /// Builds the cycle-charge records for one misc charge within one billing cycle and appends
        /// them to oMiscCharge.CycleCharges. It also changes the charge's date bounds and adds to
        /// the MiscChargeAmount totals on the charge, the contract and the equipment. These totals
        /// grow with +=, so calling it again for the same cycle adds the amounts a second time.
        /// </summary>
        private static void CalcBillingOrAccrualForContract_SetUpMiscCharges(CoSCBillingContractMiscCharge oMiscCharge, int iCycleIndex, CoSCBillingCycleCharge oCycle, double dblCycleMultipler, CoSCBillingContract oBillingContract, CoSCBillingEquipment oBillingEquipment)
        {
            DateTime chargeCycleFromDate = oCycle.CycleFromDate;
            DateTime chargeCycleToDate = oCycle.CycleToDate;
            // A null bill start or end date on the charge falls back to the contract's start or
            // expiry date, so an open-ended charge covers the whole contract.
            DateTime miscChargeBillStartDate = oMiscCharge.BillStartDate == Consts.DateNull ? oBillingContract.StartDateEx : oMiscCharge.BillStartDate;
            DateTime miscChargeBillEndDate = oMiscCharge.BillEndDate == Consts.DateNull ? oBillingContract.ExpDateEx : oMiscCharge.BillEndDate;

            // The charge window is clamped to the contract, then to the equipment when present.
            // Example: contract Jan 1 to Dec 31, charge Mar 1 with no end, equipment Feb 1 to Jun
            // 30 gives Mar 1 to Jun 30.
            if (miscChargeBillStartDate < oBillingContract.StartDateEx)
            {
                miscChargeBillStartDate = oBillingContract.StartDateEx;
            }

            if (miscChargeBillEndDate > oBillingContract.ExpDateEx)
            {
                miscChargeBillEndDate = oBillingContract.ExpDateEx;
            }

            if (oBillingEquipment != null)
            {
                if (miscChargeBillStartDate < oBillingEquipment.BillStartDateEx)
                {
                    miscChargeBillStartDate = oBillingEquipment.BillStartDateEx;
                }

                if (miscChargeBillEndDate > oBillingEquipment.BillEndDateEx)
                {
                    miscChargeBillEndDate = oBillingEquipment.BillEndDateEx;
                }
            }

            // bUseMultipleCycleCharges decides whether the loop below runs at all.
            // bIsEndMiscCharge skips the end-date clip and makes the amount a negative,
            // percent-based value. bIsSingle replaces the record's dates with the equipment base
            // dates.
            bool bUseMultipleCycleCharges = false;
            bool bIsEndMiscCharge = false;
            bool bIsSingle = false;
            // In a prorate cycle, records are made when the charge starts and is billed-through
            // before the day preceding cycle end, or when it ends before that day. Otherwise the
            // from date is set equal to the to date, so the loop is skipped and nothing is added.
            if (oCycle.Type == CoSCBillingCycleCharge.enumType.ectProrate)
            {
                if (miscChargeBillStartDate < oCycle.CycleToDate.AddDays(-1)
                    && oMiscCharge.BilledThruDate < oCycle.CycleToDate.AddDays(-1))
                {
                    bUseMultipleCycleCharges = true;
                }

                if (miscChargeBillEndDate < oCycle.CycleToDate.AddDays(-1))
                {
                    bIsEndMiscCharge = true;
                    bUseMultipleCycleCharges = true;
                }

                if (!bUseMultipleCycleCharges)
                {
                    chargeCycleFromDate = chargeCycleToDate;
                }
            }
            else if (oBillingEquipment != null
                && oBillingEquipment.BaseBillingTypeID == 2
                && oMiscCharge.BillFrequencyID == MiscChargeBillFrequencies.BillAlways
                && oMiscCharge.Method == 1
                && oCycle.DateType == CoSCBillingCycleCharge.enumDateType.edtBase)
            {
                // Equipment whose BaseBillingTypeID is 2, with an always-billed Method 1 charge on
                // a base cycle, gets a single record. The equipment is known to be non-null here,
                // which the bIsSingle step relies on later.
                bUseMultipleCycleCharges = true;
                bIsEndMiscCharge = true;
                bIsSingle = true;
            }
            else if (miscChargeBillStartDate < oCycle.CycleToDate
                && miscChargeBillEndDate > oCycle.CycleFromDate)
            {
                // Any other cycle gets a record only when the charge window overlaps it. The
                // comparisons are strict, so a charge ending exactly at cycle start does not
                // count.
                bUseMultipleCycleCharges = true;
            }
            else
            {
                chargeCycleFromDate = chargeCycleToDate;
            }

            // The body sets chargeCycleFromDate to the record's ToDate, and that value always
            // equals chargeCycleToDate (the clip at the end-date step changes both together). The
            // loop therefore runs at most once per call.
            while (chargeCycleFromDate < chargeCycleToDate)
            {
                CoSCBillingContractMiscChargeCycleCharge objMiscChargeCycleCharge = new CoSCBillingContractMiscChargeCycleCharge();
                // Detail ids are one-based from iCycleIndex. An overage copy made below takes the
                // next id.
                objMiscChargeCycleCharge.CycleChargeDetailID = iCycleIndex + 1;
                objMiscChargeCycleCharge.CycleType = oCycle.Type;
                objMiscChargeCycleCharge.FromDate = chargeCycleFromDate;
                objMiscChargeCycleCharge.ToDate = chargeCycleToDate;

                // Example: cycle Apr 1 to May 1 with charge start Apr 11 gives a record starting
                // Apr 11.
                if (miscChargeBillStartDate >= objMiscChargeCycleCharge.FromDate)
                {
                    objMiscChargeCycleCharge.FromDate = miscChargeBillStartDate;
                }

                // An ending charge keeps the full cycle end here. Otherwise the loop end is also
                // pulled in, so the BillForPeriod percent below uses the clipped range.
                if (miscChargeBillEndDate < objMiscChargeCycleCharge.ToDate
                    && !bIsEndMiscCharge)
                {
                    objMiscChargeCycleCharge.ToDate = miscChargeBillEndDate;
                    chargeCycleToDate = miscChargeBillEndDate;
                }

                // Only while BaseFromDate is still null, the record's start is stored as
                // BaseFromDate on base cycles, or as OverageFromDate on other cycles.
                if (oMiscCharge.BaseFromDate == Consts.DateNull)
                {
                    if (oCycle.DateType == CoSCBillingCycleCharge.enumDateType.edtBase)
                    {
                        oMiscCharge.BaseFromDate = objMiscChargeCycleCharge.FromDate;
                    }
                    else
                    {
                        oMiscCharge.OverageFromDate = objMiscChargeCycleCharge.FromDate;
                    }
                }

                // Pushes the charge's end bound out to the latest record end seen, using the same
                // base-or-overage choice as the start bound.
                if (oMiscCharge.BaseToDate < objMiscChargeCycleCharge.ToDate)
                {
                    if (oCycle.DateType == CoSCBillingCycleCharge.enumDateType.edtBase)
                    {
                        oMiscCharge.BaseToDate = objMiscChargeCycleCharge.ToDate;
                    }
                    else
                    {
                        oMiscCharge.OverageToDate = objMiscChargeCycleCharge.ToDate;
                    }
                }

                objMiscChargeCycleCharge.Quantity = oMiscCharge.Quantity;
                objMiscChargeCycleCharge.Rate = oMiscCharge.Rate;

                chargeCycleFromDate = objMiscChargeCycleCharge.ToDate;

                // Method 0 stores quantity times rate rounded to cents as the unadjusted amount,
                // for example 3 x 12.50 = 37.50. Method 1 stores zero. Other methods assign no
                // amounts here.
                if (oMiscCharge.Method == 0)
                {
                    objMiscChargeCycleCharge.NonAdjustedAmount = (currency)Math.Round(objMiscChargeCycleCharge.Quantity * objMiscChargeCycleCharge.Rate, 2);
                }
                else if (oMiscCharge.Method == 1)
                {
                    objMiscChargeCycleCharge.NonAdjustedAmount = 0;
                }

                // For an ending charge, BillForPeriod moves the from date to the equipment's
                // BaseFromDate, or the contract's when there is no equipment, if that date is
                // later. The to date is reset to the cycle end, and the covered share becomes a
                // credit. Example: 30-day cycle Apr 1 to May 1, from Apr 21, qty 1, rate 30 gives
                // 10/30 and -10.00. Other frequencies keep dblPercent at 0, so the amount is 0.
                // The cycle multiplier is not applied in this branch.
                if (bIsEndMiscCharge)
                {
                    double dblPercent = 0;
                    if (oMiscCharge.BillFrequencyID == MiscChargeBillFrequencies.BillForPeriod)
                    {
                        // First Try using BaseFromDate in billing
                        if (oBillingEquipment != null)
                        {
                            if (oBillingEquipment.BaseFromDate > oCycle.CycleFromDate && oBillingEquipment.BaseFromDate > objMiscChargeCycleCharge.FromDate)
                            {
                                objMiscChargeCycleCharge.FromDate = oBillingEquipment.BaseFromDate;
                            }
                        }
                        else if (oBillingContract.BaseFromDate > oCycle.CycleFromDate && oBillingContract.BaseFromDate > objMiscChargeCycleCharge.FromDate)
                        {
                            objMiscChargeCycleCharge.FromDate = oBillingContract.BaseFromDate;
                        }

                        //If FromDate > CycleFromdate, then charge for only the days in the remaining cycle.
                        objMiscChargeCycleCharge.ToDate = chargeCycleToDate;
                        dblPercent = SC_CalcPercentOfCycle(objMiscChargeCycleCharge.FromDate, objMiscChargeCycleCharge.ToDate, oCycle.CycleFromDate, oCycle.CycleToDate);
                    }
                    else if (bIsSingle)
                    {
                        // The single-record case takes the equipment's base date range for both
                        // the record and the charge's base bounds.
                        objMiscChargeCycleCharge.FromDate = oBillingEquipment.BaseFromDate;
                        objMiscChargeCycleCharge.ToDate = oBillingEquipment.BaseToDate;
                        oMiscCharge.BaseFromDate = objMiscChargeCycleCharge.FromDate;
                        oMiscCharge.BaseToDate = objMiscChargeCycleCharge.ToDate;
                    }

                    if (oMiscCharge.Method == 0)
                    {
                        objMiscChargeCycleCharge.Amount = (currency)(-Math.Round(objMiscChargeCycleCharge.Quantity * objMiscChargeCycleCharge.Rate * dblPercent, 2));
                    }
                    else if (oMiscCharge.Method == 1)
                    {
                        objMiscChargeCycleCharge.Amount = 0;
                    }
                }
                else
                {
                    // The percent stays 1 unless the charge bills for period. Example: qty 2, rate
                    // 50, multiplier 3, full cycle gives 300.00. Starting Apr 16 in an Apr 1 to
                    // May 1 cycle gives 15/30 and 150.00.
                    double dblPercent = 1;
                    if (oMiscCharge.BillFrequencyID == MiscChargeBillFrequencies.BillForPeriod)
                    {
                        dblPercent = SC_CalcPercentOfCycle(objMiscChargeCycleCharge.FromDate, objMiscChargeCycleCharge.ToDate, oCycle.CycleFromDate, oCycle.CycleToDate);
                    }

                    if (oMiscCharge.Method == 0)
                    {
                        objMiscChargeCycleCharge.Amount = (currency)Math.Round(objMiscChargeCycleCharge.Quantity * objMiscChargeCycleCharge.Rate * dblPercent * dblCycleMultipler, 2);
                    }
                    else if (oMiscCharge.Method == 1)
                    {
                        objMiscChargeCycleCharge.Amount = 0;
                    }
                }

                // The amount is added to the totals once, before any overage copy is made, so a
                // split below does not count it twice.
                oMiscCharge.Amount += objMiscChargeCycleCharge.Amount;
                oBillingContract.MiscChargeAmount += objMiscChargeCycleCharge.Amount;
                if (oBillingEquipment != null)
                {
                    oBillingEquipment.MiscChargeAmount += objMiscChargeCycleCharge.Amount;
                }

                // A Method 1 charge billed with Overage plus other flags is split when the
                // contract has an overage start. The original keeps only the LeaseAndBase bits,
                // and a copy flagged Overage gets the next detail id. Both are appended, original
                // first.
                objMiscChargeCycleCharge.BillWithID = oMiscCharge.BillWithID;
                if (oMiscCharge.Method == 1
                    && (oMiscCharge.BillWithID & MiscChargeBillWiths.Overage) == MiscChargeBillWiths.Overage
                    && oMiscCharge.BillWithID != MiscChargeBillWiths.Overage
                    && oBillingContract.OverageFromDate != Consts.DateNull)
                {
                    objMiscChargeCycleCharge.BillWithID = oMiscCharge.BillWithID & MiscChargeBillWiths.LeaseAndBase;

                    CoSCBillingContractMiscChargeCycleCharge objMiscChargeCycleChargeOverage = new CoSCBillingContractMiscChargeCycleCharge();
                    objMiscChargeCycleChargeOverage.Amount = objMiscChargeCycleCharge.Amount;
                    objMiscChargeCycleChargeOverage.BillWithID = MiscChargeBillWiths.Overage;
                    objMiscChargeCycleChargeOverage.CycleChargeDetailID = objMiscChargeCycleCharge.CycleChargeDetailID + 1;
                    objMiscChargeCycleChargeOverage.CycleType = objMiscChargeCycleCharge.CycleType;
                    objMiscChargeCycleChargeOverage.FromDate = objMiscChargeCycleCharge.FromDate;
                    objMiscChargeCycleChargeOverage.ToDate = objMiscChargeCycleCharge.ToDate;
                    objMiscChargeCycleChargeOverage.NonAdjustedAmount = objMiscChargeCycleCharge.NonAdjustedAmount;
                    objMiscChargeCycleChargeOverage.Prorated = objMiscChargeCycleCharge.Prorated;
                    objMiscChargeCycleChargeOverage.Quantity = objMiscChargeCycleCharge.Quantity;
                    objMiscChargeCycleChargeOverage.Rate = objMiscChargeCycleCharge.Rate;

                    oMiscCharge.CycleCharges.Add(objMiscChargeCycleCharge);
                    oMiscCharge.CycleCharges.Add(objMiscChargeCycleChargeOverage);
                }
                else
                {
                    oMiscCharge.CycleCharges.Add(objMiscChargeCycleCharge);
                }

                objMiscChargeCycleCharge = null;

            }

            oMiscCharge = null;
        }

        /// <summary>
        /// Public entry that prorates against the days in the start month.
        /// </summary>
        public static double SC_CalcBaseProratedPercent(DateTime dtStartDate, DateTime dtEndDate, DateTime dtCycleStartDate, DateTime dtCycleEndDate, DateTime dtBaseBillingStartDate, int iCycleMonths, int iCycleDays, double dblBaseRatePeriod, CoSCContract.enumBaseRatePeriodType enBaseRatePeriodType, out bool bProrated)
        {
            return CalcBaseProratedPercent(dtStartDate, dtEndDate, dtCycleStartDate, dtCycleEndDate, dtBaseBillingStartDate, iCycleMonths, iCycleDays, dblBaseRatePeriod, enBaseRatePeriodType, out bProrated, false);
        }

        /// <summary>
        /// Intersects the start-to-end window with the cycle and converts the overlap into a
        /// fraction of the base rate period. bProrated reports whether a partial month was
        /// involved. An empty overlap returns 0 without checking the period type.
        /// </summary>
        private static double CalcBaseProratedPercent(DateTime dtStartDate, DateTime dtEndDate, DateTime dtCycleStartDate, DateTime dtCycleEndDate, DateTime dtBaseBillingStartDate, int iCycleMonths, int iCycleDays, double dblBaseRatePeriod, CoSCContract.enumBaseRatePeriodType enBaseRatePeriodType, out bool bProrated, bool bCompareToDaysInEndMonth = false)
        {
            double dblPercent = 0;
            double dblMonthFraction = 0;
            bool bUseFraction = false;
            bool bStartAfterCycleStart = false;
            DateTime dtCalcStartDate = Consts.DateNull;
            DateTime dtCalcEndDate = Consts.DateNull;
            bProrated = false;

            // At least one of cycle months or cycle days must be non-zero, even for day-based
            // periods.
            if ((iCycleDays == 0) && (iCycleMonths == 0))
            {
                throw new AssertionFailedException("Cycle days or Cycle months are required for the CalcBaseProratedPercent function ");
            }

            // Both flags are set whenever either bound is clipped. bStartAfterCycleStart later
            // marks the result as prorated even when the leftover day fraction is zero.
            if (dtStartDate > dtCycleStartDate)
            {
                dtCalcStartDate = dtStartDate;
                bUseFraction = true;
                bStartAfterCycleStart = true;
            }
            else
            {
                dtCalcStartDate = dtCycleStartDate;
            }

            if (dtEndDate < dtCycleEndDate)
            {
                dtCalcEndDate = dtEndDate;
                bUseFraction = true;
                bStartAfterCycleStart = true;
            }
            else
            {
                dtCalcEndDate = dtCycleEndDate;
            }

            if (dtCalcStartDate < dtCalcEndDate)
            {
                if (enBaseRatePeriodType == CoSCContract.enumBaseRatePeriodType.btMonth)
                {
                    // Whole months come from DateUtils.MonthDiff and are truncated to int when the
                    // leftover fraction is measured.
                    dblPercent = DateUtils.MonthDiff(dtCalcStartDate, dtCalcEndDate);
                    // An unclipped window still gets a fraction when the cycle has a day part or
                    // no base billing start is set. It also gets one when the window's start or
                    // end is not a whole number of months from the base billing start.
                    if (!bUseFraction)
                    {
                        if (iCycleDays != 0)
                        {
                            bUseFraction = true;
                        }
                        else if (!Consts.IsDateNull(dtBaseBillingStartDate))
                        {
                            int iCycles = DateUtils.MonthDiff(dtBaseBillingStartDate, dtCalcStartDate);
                            if (dtBaseBillingStartDate.AddMonths(iCycles) != dtCalcStartDate)
                            {
                                bUseFraction = true;
                            }
                            else if (dtBaseBillingStartDate.AddMonths(iCycles + iCycleMonths) != dtCalcEndDate)
                            {
                                bUseFraction = true;
                            }
                        }
                        else
                        {
                            bUseFraction = true;
                        }
                    }

                    if (bUseFraction)
                    {
                        // The leftover days after the whole months are divided by the length of
                        // the start month, or of the end month when requested and the end is not
                        // the 1st. Example: if MonthDiff gives 2 for Jan 10 to Mar 25, then Mar 10
                        // to Mar 25 is 15 days over January's 31, giving about 2.48.
                        if (bCompareToDaysInEndMonth && dtCalcEndDate.Day != 1)
                        {
                            dblMonthFraction = (double)(dtCalcEndDate - dtCalcStartDate.AddMonths((int)dblPercent)).Days / (double)(new DateTime(dtCalcEndDate.Year, dtCalcEndDate.Month, 1).AddMonths(1) - new DateTime(dtCalcEndDate.Year, dtCalcEndDate.Month, 1)).Days;
                        }
                        else
                        {
                            dblMonthFraction = (double)(dtCalcEndDate - dtCalcStartDate.AddMonths((int)dblPercent)).Days / (double)(new DateTime(dtCalcStartDate.Year, dtCalcStartDate.Month, 1).AddMonths(1) - new DateTime(dtCalcStartDate.Year, dtCalcStartDate.Month, 1)).Days;
                        }

                        if (dblMonthFraction != 0)
                        {
                            dblPercent += dblMonthFraction;
                            bProrated = true;
                        }
                        else if (bStartAfterCycleStart)
                        {
                            bProrated = true;
                        }
                    }

                    // Converts months into rate periods. Example: 1.5 months with a 3-month period
                    // gives 0.5. A zero period leaves the month count unchanged.
                    if (dblBaseRatePeriod != 0)
                    {
                        dblPercent = dblPercent / dblBaseRatePeriod;
                    }
                }
                else if (enBaseRatePeriodType == CoSCContract.enumBaseRatePeriodType.btDay)
                {
                    // Day-based periods divide overlap days by the period, for example 15 days
                    // over 30 gives 0.5. A zero period leaves the result at 0.
                    if (dblBaseRatePeriod != 0)
                    {
                        dblPercent = (Double)((dtCalcEndDate.Subtract(dtCalcStartDate)).Days) / dblBaseRatePeriod;
                    }
                }
                else
                {
                    throw new AssertionFailedException("The base rate period type is unknown.");
                }
            }
            else
            {
                dblPercent = 0;
            }

            return dblPercent;
        }

        /// <summary>
        /// Infers the rate period, period type, cycle months and days, and non-adjusted base amount
        /// for a past cycle, starting from the contract's values. It returns true only when the
        /// first amount test matches. Every other path reaches the final return of bPasses, which
        /// stays false, though the ref outputs may still have been updated.
        /// </summary>
        public static bool CalculateBaseRatePeriodOnHistoricalCycleCharge(CoSCBillingContract oBillingContract, CoSCBillingEquipment oBillingEquipment, DateTime dHistoricalCycleFromDate, DateTime dHistoricalCycleToDate, currency cHistoricalBaseAmount, currency cHistoricalPossibleNonAdjustedBaseAmount, ref double dblBaseRatePeriod, ref CoSCContract.enumBaseRatePeriodType enHistBaseRatePeriodType, ref int iBaseCycleMonths, ref int iBaseCycleDays, ref currency cCalculatedHistoricalNonAdjustedBaseAmount)
        {

            bool bUsed = false;
            bool bPasses = false;
            int iHistMonths = 0;
            int iHistDays = 0;
            currency cCalcNonAdjBase;
            double dblRatio;

            // Asign defaults to calculated values in case no new calulation is found.
            dblBaseRatePeriod = oBillingContract.BaseRatePeriod;
            iBaseCycleMonths = oBillingContract.BaseCycleMonths;
            iBaseCycleDays = oBillingContract.BaseCycleDays;
            enHistBaseRatePeriodType = oBillingContract.BaseRatePeriodType;

            CoSCBillingCycle objBillingCycle = new CoSCBillingCycle();
            // Splits the historical cycle into whole months and leftover days relative to the
            // contract's base billing start.
            objBillingCycle.CalculateMonthsAndDaysFromDateRange(oBillingContract.BaseBillingStartDate, dHistoricalCycleFromDate, dHistoricalCycleToDate, ref iHistMonths, ref iHistDays);
            objBillingCycle = null;

            // When both counts are zero, the contract defaults stay and
            // cCalculatedHistoricalNonAdjustedBaseAmount keeps the caller's value.
            if ((iHistMonths + iHistDays) > 0) //If nothing calculated, then use assigned defaults.
            {

                if (iHistDays == 0)
                {

                    if (oBillingContract.BaseCycleMonths == iHistMonths)
                    {
                        //First test. Check Historical Amounts and Current Amounts to see if it is a prorated cycle.
                        if (cHistoricalBaseAmount != cHistoricalPossibleNonAdjustedBaseAmount && cHistoricalBaseAmount != 0)
                        {
                            // First test: a non-zero historical amount that differs from the
                            // possible unadjusted amount is checked against scaling by period over
                            // cycle months. If that fails, a ratio is derived instead. Example:
                            // possible 250, base 100, one month gives ratio 2.5, and 100 x 2.5 / 1
                            // = 250, so 2.5 becomes the period.
                            if (cHistoricalPossibleNonAdjustedBaseAmount == Numeric.RoundCurrency((currency)((double)cHistoricalBaseAmount * ((Double)dblBaseRatePeriod / (Double)iBaseCycleMonths))))
                            {
                                enHistBaseRatePeriodType = CoSCContract.enumBaseRatePeriodType.btMonth;
                                cCalculatedHistoricalNonAdjustedBaseAmount = cHistoricalPossibleNonAdjustedBaseAmount;
                                return true;
                            }
                            else
                            {
                                dblRatio = (Double)((Double)cHistoricalPossibleNonAdjustedBaseAmount / (Double)cHistoricalBaseAmount) * (Double)iHistMonths;
                                if (cHistoricalPossibleNonAdjustedBaseAmount == Numeric.RoundCurrency((currency)((double)cHistoricalBaseAmount * ((Double)dblRatio / (Double)iBaseCycleMonths))))
                                {
                                    //Believe that Rate is prorated
                                    dblBaseRatePeriod = dblRatio;
                                    enHistBaseRatePeriodType = CoSCContract.enumBaseRatePeriodType.btMonth;
                                    cCalculatedHistoricalNonAdjustedBaseAmount = cHistoricalPossibleNonAdjustedBaseAmount;
                                    return true;
                                }
                            }
                        }

                        //Try to detect if this was a prorated cycle (by checking rates that were billed in the future)
                        cCalcNonAdjBase = (currency)0;
                        if (oBillingEquipment == null)
                        {
                            cCalcNonAdjBase = SCBillings.SC_CalcBaseProratedAmount(oBillingContract.NonAdjustedBaseLastBillingDate, oBillingContract.NonAdjustedBaseNextBillingDate, oBillingContract.NonAdjustedBaseLastBillingDate, oBillingContract.NonAdjustedBaseNextBillingDate, oBillingContract.BaseBillingStartDate, oBillingContract.BaseCycleMonths, oBillingContract.BaseCycleDays, oBillingContract.BaseRatePeriod, oBillingContract.BaseRatePeriodType, oBillingContract.CurNonAdjustedBaseAmount);
                        }
                        else
                        {
                            cCalcNonAdjBase = SCBillings.SC_CalcBaseProratedAmount(oBillingContract.NonAdjustedBaseLastBillingDate, oBillingContract.NonAdjustedBaseNextBillingDate, oBillingContract.NonAdjustedBaseLastBillingDate, oBillingContract.NonAdjustedBaseNextBillingDate, oBillingContract.BaseBillingStartDate, oBillingContract.BaseCycleMonths, oBillingContract.BaseCycleDays, oBillingContract.BaseRatePeriod, oBillingContract.BaseRatePeriodType, oBillingEquipment.CurNonAdjustedBaseAmount);
                        }

                        Double dblRatePercentDiff = 1;
                        if (cCalcNonAdjBase != 0)
                        {
                            dblRatePercentDiff = 1 - ((Double)cHistoricalBaseAmount / (Double)cCalcNonAdjBase);
                        }

                        if (Math.Abs(dblRatePercentDiff) <= .3 && oBillingContract.BaseCycleMonths == iHistMonths)
                        {
                            bUsed = true;
                        }
                    }

                    // When the contract's period is not kept, the historical month count becomes a
                    // monthly period. Example: 3 months gives period 3 and cycle months 3.
                    if (!bUsed)
                    {
                        dblBaseRatePeriod = iHistMonths;
                        enHistBaseRatePeriodType = CoSCContract.enumBaseRatePeriodType.btMonth;
                        iBaseCycleMonths = iHistMonths;
                        iBaseCycleDays = 0;
                    }
                }
                else
                {
                    // Any leftover days switch to a day-based period of that many days, and the
                    // month count is dropped.
                    dblBaseRatePeriod = iHistDays;
                    enHistBaseRatePeriodType = CoSCContract.enumBaseRatePeriodType.btDay;
                    iBaseCycleMonths = 0;
                    iBaseCycleDays = iHistDays;
                }

                // A monthly amount is scaled by period over cycle months, for example 300 x 12 / 3
                // = 1200. Cycle months is non-zero here, because this branch needs zero days and a
                // positive total.
                if (enHistBaseRatePeriodType == CoSCContract.enumBaseRatePeriodType.btDay)
                {
                    cCalculatedHistoricalNonAdjustedBaseAmount = cHistoricalBaseAmount;
                }
                else
                {
                    cCalculatedHistoricalNonAdjustedBaseAmount = Numeric.RoundCurrency((currency)((double)cHistoricalBaseAmount * ((Double)dblBaseRatePeriod / (Double)iBaseCycleMonths)));
                }
            }

            return bPasses;

        }


        /// <summary>
        /// Stores the months and days of the rate's cycle on the rate itself. It prefers the
        /// unadjusted cycle dates when both are set, and passes the day after the to date.
        /// </summary>
        private static void SetMonthsAndDaysFromDateRange(CoSCContractRateSchedule rate)
        {
            Int32 iCycleMonths = 0;
            Int32 iCycleDays = 0;

            CoSCBillingCycle oBillingCycle = new CoSCBillingCycle();
            if (rate.NonAdjustedCycleFromDate != Consts.DateNull && rate.NonAdjustedCycleToDate != Consts.DateNull)
            {
                oBillingCycle.CalculateMonthsAndDaysFromDateRange(rate.BillingStartDate, rate.NonAdjustedCycleFromDate, rate.NonAdjustedCycleToDate.AddDays(1), ref iCycleMonths, ref iCycleDays);
            }
            else
            {
                oBillingCycle.CalculateMonthsAndDaysFromDateRange(rate.BillingStartDate, rate.CycleFromDate, rate.CycleToDate.AddDays(1), ref iCycleMonths, ref iCycleDays);
            }

            oBillingCycle = null;

            rate.CycleMonths = iCycleMonths;
            rate.CycleDays = iCycleDays;
        }

        /// <summary>
        /// Convenience overload that discards the percent and the prorated flag.
        /// </summary>
        public static currency SC_CalcBaseProratedAmount(DateTime dtStartDate, DateTime dtEndDate, DateTime dtCycleStartDate, DateTime dtCycleEndDate, DateTime dtBaseBillingStartDate, int iCycleMonths, int iCycleDays, double dblBaseRatePeriod, CoSCContract.enumBaseRatePeriodType enBaseRatePeriodType, currency cAmount)
        {
            double dblPercent = 0;
            bool bProrated = false;

            return SC_CalcBaseProratedAmount(dtStartDate, dtEndDate, dtCycleStartDate, dtCycleEndDate, dtBaseBillingStartDate, iCycleMonths, iCycleDays, dblBaseRatePeriod, enBaseRatePeriodType, cAmount, out dblPercent, out bProrated);
        }

        /// <summary>
        /// Multiplies the amount by the start-month proration percent and rounds with
        /// RoundCurrency. Example: 900 x 0.5 gives 450.
        /// </summary>
        public static currency SC_CalcBaseProratedAmount(DateTime dtStartDate, DateTime dtEndDate, DateTime dtCycleStartDate, DateTime dtCycleEndDate, DateTime dtBaseBillingStartDate, int iCycleMonths, int iCycleDays, double dblBaseRatePeriod, CoSCContract.enumBaseRatePeriodType enBaseRatePeriodType, currency cAmount, out double dblAdjustmentPercent, out bool bProrated)
        {

            dblAdjustmentPercent = CalcBaseProratedPercent(dtStartDate, dtEndDate, dtCycleStartDate, dtCycleEndDate, dtBaseBillingStartDate, iCycleMonths, iCycleDays, dblBaseRatePeriod, enBaseRatePeriodType, out bProrated, false);
            currency cProRatedAmount = Numeric.RoundCurrency((currency)((double)cAmount * dblAdjustmentPercent));

            return cProRatedAmount;
        }

        /// <summary>
        /// Returns the overlap of the compare window with the full cycle, in whole days, divided by
        /// the full cycle's days. That is 1 when the whole cycle is covered and 0 when there is no
        /// overlap. Example: full Apr 1 to May 1 (30 days) and compare Apr 11 to Apr 26 give 15/30
        /// = 0.5.
        /// </summary>
        public static double SC_CalcPercentOfCycle(DateTime dtCompareCycleStartDate, DateTime dtCompareCycleEndDate, DateTime dtFullCycleStartDate, DateTime dtFullCycleEndDate)
        {

            Double dblPercent = 0;
            bool bUseFraction = false;
            DateTime dtCalcStartDate = Consts.DateNull;
            DateTime dtCalcEndDate = Consts.DateNull;

            if (dtCompareCycleStartDate > dtFullCycleStartDate)
            {
                dtCalcStartDate = dtCompareCycleStartDate;
                bUseFraction = true;
            }
            else
            {
                dtCalcStartDate = dtFullCycleStartDate;
            }

            if (dtCompareCycleEndDate < dtFullCycleEndDate)
            {
                dtCalcEndDate = dtCompareCycleEndDate;
                bUseFraction = true;
            }
            else
            {
                dtCalcEndDate = dtFullCycleEndDate;
            }

            dblPercent = 1;
            if (dtCalcStartDate >= dtCalcEndDate)
            {
                dblPercent = 0;
            }
            else if (bUseFraction)
            {
                Double dblCompareCycle = dtCalcEndDate.Subtract(dtCalcStartDate).Days;
                Double dblFullCycle = dtFullCycleEndDate.Subtract(dtFullCycleStartDate).Days;
                dblPercent = dblCompareCycle / dblFullCycle;
            }

            return dblPercent;
        }

        /// <summary>
        /// Returns true when at least one non-void invoice is linked to the contract through
        /// SCBillingContracts. It returns false when the query returns false, and the results are
        /// closed on both paths.
        /// </summary>
        private static bool HasContractBeenBilled(int lContractID)
        {
            // This module is used to determine if Contract has previously
            // been billed (has an Invoice associated with Contract).

            bool bRet = false;
            string sqlSelect = string.Empty;
            Results rstDBRecords = null;

            bRet = false;
            sqlSelect = "SELECT cnt=COUNT(inv.InvoiceID) FROM SCBillingContracts bc " +
                        "INNER JOIN ARInvoices inv ON bc.InvoiceID = inv.InvoiceID " +
                        "AND inv.VOIDID IS NULL " +
                        "WHERE bc.ContractID = " + lContractID.ToString();

            if (Connection.GetResults(sqlSelect, out rstDBRecords))
            {
                if (rstDBRecords.FieldValueForceInt("cnt") > 0)
                {
                    bRet = true;
                }
            }

            Connection.CloseResults(rstDBRecords);
            return bRet;
        }
        /// <summary>
        /// Runs the preview cleanup procedure for the current Common.LeaseID and reissues any
        /// exception through Exceptions.Utils.
        /// </summary>
        public static void SC_CleanupInvoicePreviews()
        {
            Command oCmd = null;

            try
            {
                oCmd = new Command();

                oCmd.SetProcedure("SC_ContractInvoicePreviewCleanup");
                oCmd.AddZNInt("@LeaseID", Common.LeaseID);

                Connection.ExecuteCommand(oCmd);
            }
            catch (Exception ex)
            {
                throw Exceptions.Utils.ReissuedException(ex);
            }

        }
        /// <summary>
        /// Returns the BillingDate of the first row, or DateTime.MinValue when the call returns
        /// false or yields no row.
        /// </summary>
        public static DateTime SC_GetPreviewBillingNextBillingDate(int lContractID)
        {
            Results oResults = null;
            Command oCommand = null;
            DateTime dtNextBillDate = global::System.DateTime.MinValue;

            try
            {
                oCommand = new Command();

                oCommand.SetProcedure("SC_ContractInvoicePreviewBillingDateGet");
                oCommand.AddID("@vi_ContractID", lContractID);

                if (Connection.ExecuteCommandWithRs(oCommand, out oResults)) 
                {
                    if (oResults.HasMoreRecords()) 
                    {
                        dtNextBillDate = oResults.FieldValueDateTime("BillingDate");
                    }
                }

            }
            catch (Exception ex)
            {
                throw Exceptions.Utils.ReissuedException(ex);
            }

            return dtNextBillDate;
        }
        /// <summary>
        /// Collects ContractID from each returned row in order, giving an empty list when there are
        /// none.
        /// </summary>
        public static List<int> SC_GetPreviewBillingGroup(DateTime dtBilling, int lContractID)
        {
            List<int> GroupContracts = new List<int>();
            Results oResults = null;
            Command oCommand = null;

            try
            {
                oCommand = new Command();

                oCommand.SetProcedure("SC_ContractInvoicePreviewBillingGetInitialGroup");
                oCommand.AddID("@vi_ContractID", lContractID);
                oCommand.AddDate("@vd_BillingCutoffDate", dtBilling);

                if (Connection.ExecuteCommandWithRs(oCommand, out oResults))
                {
                    while (oResults.HasMoreRecords())
                    {
                        int lCID = oResults.FieldValueInt("ContractID");
                        GroupContracts.Add(lCID);
                        oResults.MoveNext();
                    }
                }

            }
            catch (Exception ex)
            {
                throw Exceptions.Utils.ReissuedException(ex);
            }

            return GroupContracts;
        }

  
        /// <summary>
        /// Passes straight through to InsertQBilling and returns its integer result.
        /// </summary>
        private static int InsertAutoQBilling(CoSCQBilling SCQBilling, enumBilling_Q_Modes qMode)
        {
            return InsertQBilling(SCQBilling, qMode);
        }



        #endregion

    }

}
