/*
 * Builds the accrual cycle charges for one service contract, one accrual cycle at a time. For each
 * cycle it first cuts contract-level charges at contract start, contract expiry and base-rate
 * changes. It then builds charges per equipment, adding each one's base or lease amount into the
 * latest contract charge, and finally builds meter group charges, which read the equipment accrual
 * dates set in the step before. Amounts are prorated, snapped back to the full rate when within a
 * small tolerance, reconciled to unearned balances, trued up on flagged dates and, outside
 * preview, capped against those balances. The contract, equipment and meter group objects carry
 * all shared state: running accrual totals, temporary unearned balances, true-up flags and cursors
 * into their base cycle charge lists, which each scan resumes from.
 */
using System;
using DG.Utils;
using DG.DB;
using DG.DB.Utils;
using DG.EA.BL;

namespace DG.EA.BL
{
    internal partial class SCBillings
    {
        /// <summary>
        /// Works by appending to the AccrualCycleCharges lists of the contract, its equipments and
        /// its meter groups, and by updating their totals, rather than by returning a result.
        /// Charge end dates are exclusive: a charge ending on a date covers days up to the day
        /// before. This is why ends are compared to the various through-dates only after
        /// AddDays(-1).
        /// </summary>
        public static void SC_CalcAccrualForContract( CoSCBillingContract oAccrualContract, DateTime dtBillingDate, CoCollection<CoSCBillingCycleCharge>  oAccrualCycles, CoCollection<CoSCBillingCycleCharge> oBaseBillingCycles, bool bTryToBillBase, bool bDoBase, CoCollection<CoSCBillingCycleCharge> oOverageCycles, bool bPreviewMode)
        {
            // Cycles are handled in list order. The saved scan cursors only move forward, so the
            // cycles must be in ascending date order, or base cycle charges passed by an earlier
            // cycle are never matched again.
            for (int i = 0; i < oAccrualCycles.Count; i++)
            {
                // Set when a matched base cycle charge is cut by a rate change or used up. It is
                // declared per accrual cycle, not per contract charge, so once set it stays set
                // for later contract charges of the same cycle and keeps enabling the full-rate
                // snap below.
                bool bContractBreak = false;

                // Starting object, so the equipment section below has a contract charge to add
                // into. When the while loop runs, this variable is replaced by the last charge
                // appended to AccrualCycleCharges. When the loop does not run, this starting
                // object receives the equipment amounts but is not appended.
                CoSCBillingContractBaseCycleCharge oContractCharge = new CoSCBillingContractBaseCycleCharge(oAccrualContract,CoSCBillingContractBaseCycleCharge.enumType.enAccrual);
                DateTime dtContractChargeFromDate = oAccrualCycles[i].CycleFromDate;
                DateTime dtContractChargeToDate = oAccrualCycles[i].CycleToDate;

                bool bContractReverseBase = false;
                // The base is reversed when credits may be issued and the contract both started
                // and expired before the cycle's last day, CycleToDate - 1. Example: a cycle from
                // day 1 to day 31 has last day 30, so expiry on day 15 makes the part of the cycle
                // after expiry a negative charge.
                if(oAccrualContract.IssueCredit && (oAccrualContract.StartDateEx < oAccrualCycles[i].CycleToDate.AddDays(-1)) && (oAccrualContract.ExpDateEx < oAccrualCycles[i].CycleToDate.AddDays(-1)))
                {
                    bContractReverseBase = true;                
                }
                // A cycle ending on or before the contract start yields no contract charge,
                // because collapsing the window to zero length keeps the while loop below from
                // running.
                if(dtContractChargeToDate <= oAccrualContract.StartDateEx)
                {
                    dtContractChargeToDate = dtContractChargeFromDate;
                }

                
                // Each pass emits one contract charge and moves dtContractChargeFromDate to its
                // end. Passes repeat when a base-rate change cuts a charge short, so one accrual
                // cycle can produce several contract charges.
                while(dtContractChargeFromDate < dtContractChargeToDate)
                {
                    oContractCharge = new CoSCBillingContractBaseCycleCharge(oAccrualContract,CoSCBillingContractBaseCycleCharge.enumType.enAccrual);
                    // Detail IDs are 1-based and sequential across all cycles, taken from the list
                    // size before this charge is appended.
                    oContractCharge.CycleChargeDetailID = oAccrualContract.AccrualCycleCharges.Count + 1;
                    oContractCharge.CycleType = oAccrualCycles[i].Type;
                    // The charge starts at the later of the window start and the contract start.
                    if(oAccrualContract.StartDateEx >= dtContractChargeFromDate)
                    {
                        oContractCharge.BaseFromDate = oAccrualContract.StartDateEx;
                    }
                    else
                    {
                        oContractCharge.BaseFromDate = dtContractChargeFromDate;
                    }

                    // When the contract expires inside the window, a normal charge stops at expiry
                    // and the loop end is pulled in too, so no charge follows past expiry. A
                    // reversing charge instead keeps the window end and starts at expiry when
                    // expiry is after the window start, so it covers the span that gets a negative
                    // amount below.
                    if(oAccrualContract.ExpDateEx < dtContractChargeToDate)
                    {
                        if(!bContractReverseBase)
                        {
                            oContractCharge.BaseToDate = oAccrualContract.ExpDateEx;
                            dtContractChargeToDate = oAccrualContract.ExpDateEx;
                        }
                        else
                        {
                            if ( oAccrualContract.ExpDateEx > dtContractChargeFromDate) 
                            {
                                oContractCharge.BaseFromDate = oAccrualContract.ExpDateEx;
                            }
                            oContractCharge.BaseToDate = dtContractChargeToDate;
                            
                        }
                    }
                    else
                    {
                        oContractCharge.BaseToDate = dtContractChargeToDate;
                    }

                    
                    // Covers days already accrued. When the charge's last day, BaseToDate - 1, is
                    // on or before BaseAccruedThruDate, and the contract is neither reversing nor
                    // clearing unearned balances, no amount is computed. The loop is ended by
                    // jumping to the window end, but the charge is still appended below with its
                    // dates.
                    if((oContractCharge.BaseToDate.AddDays(-1) <= oAccrualContract.BaseAccruedThruDate) && !bContractReverseBase && !oAccrualContract.ClearUnearnedBalances )
                    {
                        if(!oAccrualContract.SumIndividualBaseRates)
                        {
                            oContractCharge.NonAdjustedBaseAmount = oAccrualContract.CurNonAdjustedBaseAmount;
                        }

                        dtContractChargeFromDate = dtContractChargeToDate;
                    }
                    else
                    {
                        if(oAccrualContract.SumIndividualBaseRates)
                        {
                            //WE ARE GOING TO CALCULATE BASE AMOUNTS BASED ON THE INDIVIDUAL EQUIPMENT RATES. SO SET IT TO ZERO HERE.
                            oContractCharge.NonAdjustedBaseAmount = 0;
                        }
                        else
                        {
                            //SET BASED ON WHAT WE HAVE ALREADY ACCRUED UP TO
                            int ncbccIndex = oAccrualContract.AccrualCycleCharges.Count - 1;
                            // Seeds the rate fields from the last accrual charge built so far. For
                            // an empty list the index Count - 1 is compared with
                            // Consts.INDEX_INVALID, and CurNonAdjustedBaseAmount is used instead.
                            // The base cycle charge scan below overwrites these values when it
                            // finds a match.
                            if(ncbccIndex != Consts.INDEX_INVALID)
                            {
                                oContractCharge.NonAdjustedBaseAmount = oAccrualContract.AccrualCycleCharges[ncbccIndex].NonAdjustedBaseAmount;
                                oContractCharge.BaseBillingCycleMonths = oAccrualContract.AccrualCycleCharges[ncbccIndex].BaseBillingCycleMonths;
                                oContractCharge.BaseBillingCycleDays = oAccrualContract.AccrualCycleCharges[ncbccIndex].BaseBillingCycleDays;
                                oContractCharge.BaseRatePeriod = oAccrualContract.AccrualCycleCharges[ncbccIndex].BaseRatePeriod; 
                                oContractCharge.BaseRatePeriodType = oAccrualContract.AccrualCycleCharges[ncbccIndex].BaseRatePeriodType;
                                oContractCharge.BaseBillingStartDate = oAccrualContract.AccrualCycleCharges[ncbccIndex].BaseBillingStartDate;
                            }
                            else 
                            {
                                oContractCharge.NonAdjustedBaseAmount = oAccrualContract.CurNonAdjustedBaseAmount;
                            }
                        
                            // Without summing, BaseAmount starts at the seeded rate and is
                            // replaced after the scan; with summing it is left for the equipment
                            // amounts to fill.
                            oContractCharge.BaseAmount = oContractCharge.NonAdjustedBaseAmount;
                        }

                        oContractCharge.NextBaseMethod = -1;

                        // The next pass starts where this charge ends, unless the scan below cuts
                        // the charge at a rate change and moves the start back to that point.
                        dtContractChargeFromDate =  oContractCharge.BaseToDate;
                        if(!oAccrualContract.SumIndividualBaseRates)
                        {
                            // Resumes from the contract's saved cursor instead of index 0, so base
                            // cycle charges used up by earlier charges or cycles are not
                            // rescanned. Both the cursor and the early break below rely on
                            // BaseCycleCharges being in ascending BaseFromDate order.
                            for(int j = oAccrualContract.NextBaseBillingCycleChargeIndexToCheck; j < oAccrualContract.BaseCycleCharges.Count; j++)
                            {
                                bool matchFound = false;
                                CoSCBillingContractBaseCycleCharge oBaseCharge = oAccrualContract.BaseCycleCharges[j];
                                CoSCBillingContractBaseCycleCharge oBaseCharge_Next = new CoSCBillingContractBaseCycleCharge(oAccrualContract,CoSCBillingContractBaseCycleCharge.enumType.enAccrual);
                                // When j is the last entry, oBaseCharge_Next stays the fresh
                                // object built above, and the Basic.DateNull tests further down
                                // are what tell that case from a real next entry. When the next
                                // entry starts on the same day as this charge, j is skipped, so
                                // the later of two same-day entries is the one matched.
                                if( oAccrualContract.BaseCycleCharges.Count > (j + 1) )
                                {
                                    oBaseCharge_Next = oAccrualContract.BaseCycleCharges[j + 1];
                                    if(oBaseCharge_Next.BaseFromDate == oContractCharge.BaseFromDate)
                                    {
                                        continue;
                                    }
                                }

                                // A base charge matches when it starts on the charge's start day
                                // or spans it, inclusive at both ends. A base charge starting at
                                // or after the charge's end means no later entry can match, so the
                                // scan stops and the charge keeps its seeded amount.
                                if(oBaseCharge.BaseFromDate == oContractCharge.BaseFromDate)
                                {
                                    matchFound = true;
                                }
                                else if(oBaseCharge.BaseFromDate <= oContractCharge.BaseFromDate && oBaseCharge.BaseToDate >= oContractCharge.BaseFromDate)
                                {
                                    matchFound = true;
                                }
                                else if(oBaseCharge.BaseFromDate >= oContractCharge.BaseToDate)
                                {
                                    break;
                                }

                                // On the first match the rate fields are copied, and the break at
                                // the bottom ends the scan. The cursor is left as set by one of
                                // the three branches that follow.
                                if(matchFound)
                                {
                                    oContractCharge.NonAdjustedBaseAmount = oBaseCharge.NonAdjustedBaseAmount;
                                    oContractCharge.BaseBillingCycleMonths = oBaseCharge.BaseBillingCycleMonths;
                                    oContractCharge.BaseBillingCycleDays = oBaseCharge.BaseBillingCycleDays;
                                    oContractCharge.BaseRatePeriod = oBaseCharge.BaseRatePeriod;
                                    oContractCharge.BaseRatePeriodType = oBaseCharge.BaseRatePeriodType;
                                    oContractCharge.BaseBillingStartDate = oBaseCharge.BaseBillingStartDate;

                                    bool bNextIndexFound = false;
                                    // Splits at a rate change. If the next base charge starts
                                    // before the window end, and either its amount differs or the
                                    // pending contract true-up falls on its start, this charge is
                                    // cut there and the loop resumes from that point. Example: for
                                    // a window from day 1 to day 31 and a new amount from day 16,
                                    // this charge becomes day 1 to 16 and the next pass builds day
                                    // 16 to 31.
                                    if(oBaseCharge_Next.BaseFromDate != Basic.DateNull && oBaseCharge_Next.BaseFromDate < dtContractChargeToDate)
                                    {
                                        if((oBaseCharge_Next.NonAdjustedBaseAmount != oBaseCharge.NonAdjustedBaseAmount) || (oAccrualContract.AccrualTrueUpHasBeenDone == false && oAccrualContract.SumIndividualBaseRates == false && oAccrualContract.AccrualTrueUpDate == oBaseCharge_Next.BaseFromDate))
                                        {
                                            dtContractChargeFromDate = oBaseCharge_Next.BaseFromDate;
                                            oContractCharge.BaseToDate = oBaseCharge_Next.BaseFromDate;
                                            oAccrualContract.NextBaseBillingCycleChargeIndexToCheck = j + 1;
                                            bContractBreak = true;
                                            bNextIndexFound = true;
                                        }

                                    }
                                        
                                    // Otherwise the matched base charge is used up when it ends
                                    // within this charge and either there is no next entry or the
                                    // next one reaches this charge's end; the cursor then moves
                                    // past it. In every other case the cursor stays on j, so the
                                    // next scan starts from the same entry.
                                    if(!bNextIndexFound && oBaseCharge.BaseToDate <= oContractCharge.BaseToDate)
                                    {
                                        if(oBaseCharge_Next.BaseFromDate == Basic.DateNull || oBaseCharge_Next.BaseToDate >= oContractCharge.BaseToDate)
                                        {
                                            bContractBreak = true;
                                            oAccrualContract.NextBaseBillingCycleChargeIndexToCheck = j + 1;
                                            bNextIndexFound = true;
                                        }
                                        
                                    }

                                    if(!bNextIndexFound)
                                    {
                                        oAccrualContract.NextBaseBillingCycleChargeIndexToCheck = j;
                                    }
                                    
                                    if(!oAccrualContract.SumIndividualBaseRates)
                                    {
                                        // Flags the true-up only for in-advance billing, and only
                                        // when the next base charge starts exactly where this
                                        // charge ends and that start is the contract's pending
                                        // true-up date. The flag is acted on by the true-up step
                                        // further down.
                                        if(oAccrualContract.AccrualTrueUpHasBeenDone == false && oAccrualContract.AccrualTrueUpDate == oBaseCharge_Next.BaseFromDate && oBaseCharge_Next.BaseFromDate != Basic.DateNull && !oAccrualContract.BaseArrears)
                                        {
                                            if(oBaseCharge_Next.BaseFromDate == oContractCharge.BaseToDate)
                                            {
                                                oContractCharge.DoAccrualCycleTrueUp = true;
                                                oAccrualContract.DoLastAccrualCycleTrueUp = true;
                                            }
                                        }
                                    }

                                    break;
                                }                              
                            }

                            // With no match, the amount is whatever was seeded above.
                            oContractCharge.BaseAmount = oContractCharge.NonAdjustedBaseAmount;

                        }



                        // Reconciles the final charge to the remaining unearned balance. This
                        // applies when the contract expires within this charge and its base is
                        // billed through the day before expiry, or past it when no credits are
                        // issued, or in preview through the temporary billed-through date. The
                        // charge then takes all of TempUnearnedBalance.
                        bool bReconciledToUnearnedBalance = false;
                        if(!oAccrualContract.DoNotReconcileToUnearnedBalance)
                        {
                            if(oAccrualContract.ExpDateEx <= oContractCharge.BaseToDate && !oAccrualContract.SumIndividualBaseRates)
                            {
                                // The single & between two bools is a logical AND that evaluates
                                // both sides and gives the same result as &&.
                                if(oAccrualContract.ExpDateEx.AddDays(-1) == oAccrualContract.BaseBilledThruDate || (oAccrualContract.ExpDateEx.AddDays(-1) < oAccrualContract.BaseBilledThruDate && !oAccrualContract.IssueCredit) || (oAccrualContract.ExpDateEx.AddDays(-1) == oAccrualContract.TempBaseBilledThruDate & bPreviewMode))
                                {
                                    oContractCharge.BaseAmount = oAccrualContract.TempUnearnedBalance;
                                    oAccrualContract.DoLastAccrualCycleTrueUp = true;
                                    bReconciledToUnearnedBalance = true;
                                }
                            }
                        }

                        // A terminated contract that was not reconciled accrues everything still
                        // unearned in one charge: UnearnedBalance minus AccrualBaseAmount, for
                        // example 1000.00 - 640.00 = 360.00. The charge is marked terminated, the
                        // contract true-up is recorded as done, and any pending last-cycle true-up
                        // is cancelled.
                        if(!bReconciledToUnearnedBalance && oAccrualContract.Terminated != Basic.DateNull && !oAccrualContract.SumIndividualBaseRates)
                        {
                            oContractCharge.BaseAmount = oAccrualContract.UnearnedBalance - oAccrualContract.AccrualBaseAmount;
                            oContractCharge.DoAccrualCycleTrueUp = false;
                            oContractCharge.CycleChargeCalculationFlag = (int) CoSCBillingBase.enumCalculationType.enTerminated;
                            oAccrualContract.AccrualTrueUpHasBeenDone = true;
                            oAccrualContract.DoLastAccrualCycleTrueUp = false;
                        }
                        else if(!bReconciledToUnearnedBalance && bContractReverseBase)
                        {
                            // A reversing charge is the prorated share of the full rate for the
                            // span after expiry. It is rounded to currency before the sign flip,
                            // so the negative amount has the same size the positive one would
                            // have.
                            double dProratePercent = 0.0;
                            bool prorated = false;
                            dProratePercent = CalcBaseProratedPercent(oAccrualContract.StartDateEx,oContractCharge.BaseToDate,oContractCharge.BaseFromDate,oContractCharge.BaseToDate,oAccrualContract.BaseAccrualStartDate,oAccrualContract.AccrualCycleMonths,oAccrualContract.AccrualCycleDays,oContractCharge.BaseRatePeriod,oContractCharge.BaseRatePeriodType, out prorated,true); 
                            oContractCharge.BaseAmount =  Numeric.RoundCurrency((currency)((double)oContractCharge.NonAdjustedBaseAmount * dProratePercent));
                            oContractCharge.BaseAmount = -oContractCharge.BaseAmount;
                            oContractCharge.Prorated = prorated;
                        }
                        else if(!bReconciledToUnearnedBalance && oContractCharge.BaseAmount != 0)
                        {
                            // The ordinary case: a non-zero amount is prorated by
                            // SC_CalcBaseProratedAmount over the charge's span within the contract
                            // term. A zero amount, as set for summed rates, skips this step and
                            // the corrections that follow.
                            double dProratePercent = 0.0;
                            bool prorated = false;
                            oContractCharge.BaseAmount = SC_CalcBaseProratedAmount(oAccrualContract.StartDateEx, oAccrualContract.ExpDateEx, oContractCharge.BaseFromDate, oContractCharge.BaseToDate, oAccrualContract.BaseAccrualStartDate, oAccrualContract.AccrualCycleMonths, oAccrualContract.AccrualCycleDays,oContractCharge.BaseRatePeriod,oContractCharge.BaseRatePeriodType,oContractCharge.BaseAmount, out dProratePercent, out prorated); 
                            oContractCharge.Prorated = prorated;
                            currency diffAmount = 0;
                            double ratio = 0.0;
                            double diff = 0.0;
                            // ratio and diff express the base billing cycle and the accrual cycle
                            // in rate periods, and both stay 0 when BaseRatePeriod is 0. Example:
                            // rate period 1, billing cycle 3 months and accrual cycle 1 month give
                            // ratio 3 and diff 1.
                            if(oContractCharge.BaseRatePeriod != 0)
                            {
                                ratio = oContractCharge.BaseBillingCycleMonths / oContractCharge.BaseRatePeriod;
                                diff = oAccrualContract.AccrualCycleMonths / oContractCharge.BaseRatePeriod;
                            }
                            // At a rate break, when the accrual cycle is no longer than the
                            // billing cycle, a prorated amount close to the full rate is snapped
                            // back to it, and the contract's last-cycle true-up flag is set. With
                            // diff 1, NonAdjustedBaseAmount 300.00 and a prorated 299.50 give
                            // diffAmount 0.50. That is 0.17%, under 1%, so BaseAmount becomes
                            // 300.00.
                            if(bContractBreak && (diff <= ratio))
                            {
                                oAccrualContract.DoLastAccrualCycleTrueUp = true;
                                currency baseAmountPerAccrualCycle = (currency) ((double)oContractCharge.BaseAmount * (1.0/diff));
                                diffAmount = oContractCharge.NonAdjustedBaseAmount - baseAmountPerAccrualCycle;
                            }
                            if(diffAmount != 0 && Math.Abs ((double)diffAmount/(double)oContractCharge.NonAdjustedBaseAmount) < .01)
                            {
                                oContractCharge.BaseAmount = oContractCharge.BaseAmount + diffAmount;
                            }

                            // Usage-based accrual, switched on by a client registry setting, for
                            // contracts with expected copies. It applies once base billing has
                            // reached the day before expiry, or when expiry is the
                            // SQLSERVER_MAX_DATE constant. It then moves the time-based amount
                            // toward the share of expected copies already used.
                            if(CoDBUtilities.ClientRegistry.EnableAccrualByUsage == true && oAccrualContract.ExpCopies > 0)
                            {
                                if(oAccrualContract.BaseBilledThruDate >= oAccrualContract.ExpDateEx.AddDays(-1) || oAccrualContract.ExpDateEx == Consts.SQLSERVER_MAX_DATE)
                                {
                                    // The estimate is taken on the charge before its fields are
                                    // read below, and AccumulatedCopiesEst is copied to the
                                    // contract. With no copies estimated, the time-based amount
                                    // stands.
                                    oContractCharge.EstimateAccumulatedCopiesAndBilledAmount(oAccrualContract.ContractID);
                                    oAccrualContract.AccumulatedCopies = oContractCharge.AccumulatedCopiesEst;

                                    if(oContractCharge.AccumulatedCopiesEst > 0)
                                    {
                                        double usedPercentage = 0.0;
                                        double accruePercentage = 0.0;
                                        currency unevenAmount = 0;
                                        // usedPercentage is the share of expected copies made,
                                        // capped at 1 when usage exceeds the expectation.
                                        // accruePercentage is the share of the billed period
                                        // accrued so far, counted in days or in months depending
                                        // on UseAccrueToBilledDays.
                                        usedPercentage = oContractCharge.AccumulatedCopiesEst / oAccrualContract.ExpCopies;
                                        if(usedPercentage > 1)
                                        {
                                            usedPercentage = 1.0;
                                        }
                                        if(oContractCharge.UseAccrueToBilledDays)
                                        {
                                            accruePercentage = oContractCharge.AccrueToDays / oContractCharge.BilledDays;
                                        }
                                        else
                                        {
                                            accruePercentage = Convert.ToDouble(oContractCharge.AccrueToMonths) / oContractCharge.BilledMonths;
                                        }

                                        // unevenAmount is the unearned balance still to accrue
                                        // minus the billed amount matching copies not yet used.
                                        // Example: 500.00 left, BilledAmount 1000.00 and
                                        // usedPercentage 0.6 give 500.00 - (1000.00 - 600.00) =
                                        // 100.00. A time-based amount below this is raised to it
                                        // and flagged as special case 1.
                                        currency unearnedToAccrue = oAccrualContract.UnearnedBalance - oAccrualContract.AccrualBaseAmount;
                                        unevenAmount = unearnedToAccrue - (oContractCharge.BilledAmount - (currency)(usedPercentage * (double)oContractCharge.BilledAmount));
                                        if((double)oContractCharge.BaseAmount < (double)unevenAmount)
                                        {
                                            oContractCharge.CycleChargeCalculationFlag = (int)CoSCBillingContractBaseCycleCharge.enumCalculationType.enEarlyUsageSpecialCase1;
                                            oContractCharge.BaseAmount = unevenAmount;
                                        }
                                        else if((double)oContractCharge.BaseAmount > (double)unevenAmount)
                                        {
                                            // When the time-based amount is above unevenAmount and
                                            // usage runs ahead of time, the amount drops to
                                            // unevenAmount. It drops to 0 instead when that would
                                            // turn a positive accrual negative, and it is flagged
                                            // as special case 2.
                                            if(usedPercentage > accruePercentage)
                                            {
                                                oContractCharge.CycleChargeCalculationFlag = (int)CoSCBillingContractBaseCycleCharge.enumCalculationType.enEarlyUsageSpecialCase2;
                                                if((double)oContractCharge.BaseAmount > 0 && (double)unevenAmount < 0)
                                                {
                                                    oContractCharge.BaseAmount = 0;
                                                }
                                                else
                                                {
                                                    oContractCharge.BaseAmount = unevenAmount;
                                                }
                                            }
                                            else
                                            {
                                                // When usage lags time, the same comparison is
                                                // redone with the time share in place of the usage
                                                // share. If the billed amount not yet covered by
                                                // time is at least what is left to accrue, nothing
                                                // is accrued this cycle. Otherwise the amount is
                                                // lowered to the new unevenAmount only when that is
                                                // smaller and the expression BaseAmount minus
                                                // unevenAmount / BaseAmount exceeds 0.05.
                                                if((double)(oContractCharge.BilledAmount - (currency)(accruePercentage * (double)oContractCharge.BilledAmount)) < (double)unearnedToAccrue)
                                                {
                                                    unevenAmount = unearnedToAccrue - (oContractCharge.BilledAmount - (currency)(accruePercentage * (double)oContractCharge.BilledAmount));
                                                    if((double)unevenAmount < (double)oContractCharge.BaseAmount && (double)(oContractCharge.BaseAmount - (currency)((double)unevenAmount / (double)oContractCharge.BaseAmount)) > 0.05)
                                                    {
                                                        oContractCharge.CycleChargeCalculationFlag = (int)CoSCBillingContractBaseCycleCharge.enumCalculationType.enEarlyUsageSpecialCase2;
                                                        oContractCharge.BaseAmount = unevenAmount;
                                                    }
                                                }
                                                else
                                                {
                                                    oContractCharge.BaseAmount = 0;
                                                }

                                            }
                                        }
                                    }
                                }
                            }
                        }

                        // Applies the true-up once, on the flagged charge that ends on the
                        // contract's true-up date. The amount becomes the unearned balance minus
                        // billings beyond this accrual cycle minus what is already accrued.
                        // Example: 1200.00 - 300.00 - 600.00 = 300.00. The special case 3 flag is
                        // set only when this changes the amount.
                        if(!oAccrualContract.DoNotReconcileToUnearnedBalance)
                        {
                            if(oAccrualContract.BaseArrears == false)
                            {
                                if(oContractCharge.DoAccrualCycleTrueUp == true && oContractCharge.BaseToDate == oAccrualContract.AccrualTrueUpDate && !oAccrualContract.SumIndividualBaseRates)
                                {
                                    if(oAccrualContract.AccrualTrueUpHasBeenDone == false)
                                    {
                                        currency balanceToAccrue = oAccrualContract.UnearnedBalance - oAccrualContract.BilledBaseAmountForAllBillingsAheadOfTheAccrualCycle - oAccrualContract.AccrualBaseAmount;
                                        if(balanceToAccrue != oContractCharge.BaseAmount)
                                        {
                                            oContractCharge.BaseAmount = balanceToAccrue;
                                            oContractCharge.CycleChargeCalculationFlag = (int) CoSCBillingContractBaseCycleCharge.enumCalculationType.enEarlyUsageSpecialCase3;
                                        }
                                        oAccrualContract.AccrualTrueUpHasBeenDone = true;
                                    }

                                }
                            }
                        }

                        // Caps the charge outside preview for an in-advance, non-summing, live
                        // contract with a non-negative rate. The charge is reduced so that
                        // AccrualBaseAmount plus the charge does not exceed UnearnedBalance.
                        // Example: unearned 1000.00, accrued 950.00 and a charge of 100.00 give
                        // -50.00, so the charge becomes 50.00 and is flagged as special case 4.
                        if(!bPreviewMode)
                        {
                            if(!oAccrualContract.SumIndividualBaseRates)
                            {
                                if(oAccrualContract.BaseArrears == false)
                                {
                                    if((double)oAccrualContract.CurNonAdjustedBaseAmount >= 0 && oAccrualContract.Terminated == Basic.DateNull)
                                    {
                                        currency balance = oAccrualContract.UnearnedBalance - (oAccrualContract.AccrualBaseAmount + oContractCharge.BaseAmount);
                                        if((double)balance < 0)
                                        {
                                            oContractCharge.BaseAmount += balance;
                                            oContractCharge.CycleChargeCalculationFlag = (int) CoSCBillingContractBaseCycleCharge.enumCalculationType.enEarlyUsageSpecialCase4;
                                        }
                                    }
                                }
                            }
                        }

                        // These totals feed later charges. AccrualBaseAmount is read by the
                        // terminated, usage, true-up and cap steps; TempUnearnedBalance is read by
                        // the expiry reconciliation and the remainder adjustment at the end.
                        oAccrualContract.AccrualBaseAmount += oContractCharge.BaseAmount;
                        oAccrualContract.TempUnearnedBalance -= oContractCharge.BaseAmount;
                    }

                    // With a single non-standard cycle, AccrualBaseFromDate is overwritten by each
                    // charge and ends as the last charge's start. For standard cycles it is set
                    // once, by the first charge, while it is still Basic.DateNull.
                    // AccrualBaseToDate only ever moves later.
                    if(oContractCharge.CycleType != CoSCBillingCycleCharge.enumType.ectStandard && oAccrualCycles.Count == 1)
                    {
                        oAccrualContract.AccrualBaseFromDate = oContractCharge.BaseFromDate;    
                    }
                    else if(oContractCharge.CycleType == CoSCBillingCycleCharge.enumType.ectStandard && oAccrualContract.AccrualBaseFromDate == Basic.DateNull)
                    {
                        oAccrualContract.AccrualBaseFromDate = oContractCharge.BaseFromDate;            
                    }

                    if(oAccrualContract.AccrualBaseToDate < oContractCharge.BaseToDate)
                    {
                        oAccrualContract.AccrualBaseToDate = oContractCharge.BaseToDate;
                    }

                    // Appended even when the already-accrued branch computed no amount, so every
                    // span built here has an entry.
                    oAccrualContract.AccrualCycleCharges.Add(oContractCharge);

                }

                /////////////////////////
                //EQUIPMENT CYCLE CHARGES
                ////////////////////////

                for (int k = 0; k < oAccrualContract.Equipments.Count; k++)
                {
                    // bBreak plays the role of bContractBreak for this equipment and likewise
                    // stays set for its later charges within this cycle.
                    bool bBreak = false;
                    CoSCBillingEquipment oEquipment = oAccrualContract.Equipments[k];
                    // Every equipment starts from the full accrual cycle window; the steps below
                    // narrow the span the equipment may accrue, or collapse the window so no
                    // charge is built.
                    DateTime dtBaseChargeFromDate = oAccrualCycles[i].CycleFromDate;
                    DateTime dtBaseChargeToDate = oAccrualCycles[i].CycleToDate;

                    bool bReverseBase = false;

                    // The start and end pair is the span this equipment may still accrue, used
                    // only by the overlap test below. The start moves to the day after
                    // BaseAccruedThruDate so accrued days are not accrued twice, or to
                    // BillEndDateEx when accruals already ran past billing end. The end is pushed
                    // out to the accrued-through date and, outside summing and for detail types
                    // other than 2, to MaxBilledThruDateBeforeAnyCredits.
                    DateTime dtEquipmentBillStartDate = oEquipment.MinStartDateEx;
                    DateTime dtEquipmentBillEndDate = oEquipment.MaxEndDateEx;

                    if(oEquipment.BaseAccruedThruDate > oEquipment.BillEndDateEx)
                    {
                        dtEquipmentBillStartDate = oEquipment.BillEndDateEx;
                    }
                    else if(dtEquipmentBillStartDate < oEquipment.BaseAccruedThruDate.AddDays(1))
                    {
                        dtEquipmentBillStartDate = oEquipment.BaseAccruedThruDate.AddDays(1);
                    }
                                                                                           
                    if(dtEquipmentBillEndDate < oEquipment.BaseAccruedThruDate)
                    {
                        dtEquipmentBillEndDate = oEquipment.BaseAccruedThruDate;
                    }
                    
                    if(dtEquipmentBillEndDate < oEquipment.MaxBilledThruDateBeforeAnyCredits && (oAccrualContract.SumIndividualBaseRates == false && oEquipment.ContractDetailTypeID != 2))
                    {
                        dtEquipmentBillEndDate = oEquipment.MaxBilledThruDateBeforeAnyCredits;
                    }

                    bool accrualTrueUpHasBeenDone = false;
                    bool unearnedBalanceExists = false;

                    // Detail type 1 reads the base true-up state and unearned balance. Other types
                    // read the lease distribution, then interest/principal, then post-term, moving
                    // on only while the one just checked has neither a completed true-up nor a
                    // balance.
                    if(oEquipment.ContractDetailTypeID == 1)
                    {
                        accrualTrueUpHasBeenDone = oEquipment.GetAccrualTrueUpHasBeenDone(CoSCContractBaseDistributionDetail.enumDistCodeDetailType.enBase);
                        unearnedBalanceExists = oEquipment.UnearnedBalance != 0 || oEquipment.MGUnearnedBalanceExists == true;
                    }
                    else
                    {
                        accrualTrueUpHasBeenDone = oEquipment.GetAccrualTrueUpHasBeenDone(CoSCContractBaseDistributionDetail.enumDistCodeDetailType.enLease);
                        unearnedBalanceExists = oEquipment.GetUnearnedBalance(CoSCContractBaseDistributionDetail.enumDistCodeDetailType.enLease) != 0;
                        if(accrualTrueUpHasBeenDone == false && unearnedBalanceExists == false)
                        {
                            accrualTrueUpHasBeenDone = oEquipment.GetAccrualTrueUpHasBeenDone(CoSCContractBaseDistributionDetail.enumDistCodeDetailType.enInterestPrincipal);
                            unearnedBalanceExists = oEquipment.GetUnearnedBalance(CoSCContractBaseDistributionDetail.enumDistCodeDetailType.enInterestPrincipal) != 0;
                        }
                        if(accrualTrueUpHasBeenDone == false && unearnedBalanceExists == false)
                        {
                            accrualTrueUpHasBeenDone = oEquipment.GetAccrualTrueUpHasBeenDone(CoSCContractBaseDistributionDetail.enumDistCodeDetailType.enLeasePostTerm);
                            unearnedBalanceExists = oEquipment.GetUnearnedBalance(CoSCContractBaseDistributionDetail.enumDistCodeDetailType.enLeasePostTerm) != 0;
                        }
                    }
                    
                    // Setting the start to the cycle's last day and the end to the day after the
                    // cycle start makes both halves of the overlap test below true for any cycle.
                    // So a terminated contract's equipment with an unearned balance and no true-up
                    // yet gets a charge.
                    if(unearnedBalanceExists && oAccrualContract.Terminated != Basic.DateNull && accrualTrueUpHasBeenDone == false)
                    {
                        dtEquipmentBillStartDate = oAccrualCycles[i].CycleToDate.AddDays(-1);
                        dtEquipmentBillEndDate = oAccrualCycles[i].CycleFromDate.AddDays(1);
                    }
                    else if(unearnedBalanceExists)
                    {
                        // The same forcing applies to equipment whose bill end is the day after
                        // its billed-through date, has no accrual charges yet, has no true-up, and
                        // sits in a cycle starting after its bill end and its accrued-through
                        // date. The flag makes the amount step below take its whole remaining
                        // balance.
                        if(oEquipment.BaseBilledThruDate.AddDays(1) == oEquipment.BillEndDate && oEquipment.AccrualCycleCharges.Count == 0 && dtBaseChargeFromDate > oEquipment.BillEndDate && accrualTrueUpHasBeenDone == false && dtBaseChargeFromDate > oEquipment.BaseAccruedThruDate)
                        {
                            dtEquipmentBillStartDate = oAccrualCycles[i].CycleToDate.AddDays(-1);
                            dtEquipmentBillEndDate = oAccrualCycles[i].CycleFromDate.AddDays(1);
                            oEquipment.TerminatedEquipmentThatShouldHaveAlreadyAccrued = true;
                        }
                    }

                    // When the spans overlap and the equipment has an end date, summing or type 2
                    // equipment accrued past its bill end either reverses (when bill end falls
                    // before the cycle end) or is skipped. Other equipment with a
                    // MaxBilledThruDateBeforeAnyCredits is skipped when it ends at or after the
                    // cycle end, or when the contract's base was last accrued after the cycle
                    // start. Skipping sets the start equal to the end so the while loop does not
                    // run.
                    if(dtEquipmentBillStartDate < oAccrualCycles[i].CycleToDate && dtEquipmentBillEndDate > oAccrualCycles[i].CycleFromDate)
                    {
                        if(oEquipment.MaxEndDate != Basic.DateNull)
                        {
                            if(oAccrualContract.SumIndividualBaseRates || (oEquipment.ContractDetailTypeID == 2))
                            {
                                bool accruedPastBillEndDate = oEquipment.BaseAccruedThruDate > oEquipment.BillEndDate && oEquipment.BaseAccruedThruDate > oAccrualCycles[i].CycleFromDate;
                                if(accruedPastBillEndDate)
                                {
                                    if(oEquipment.BillEndDate < oAccrualCycles[i].CycleToDate)
                                    {
                                        bReverseBase = true;
                                    }
                                    else
                                    {
                                        dtBaseChargeFromDate = dtBaseChargeToDate;
                                    }
                                }
                            }
                            else if(oEquipment.MaxBilledThruDateBeforeAnyCredits != Basic.DateNull)
                            {
                                if(oEquipment.MaxEndDate >= oAccrualCycles[i].CycleToDate || oAccrualContract.NonAdjustedBaseLastAccrualDate > oAccrualCycles[i].CycleFromDate)
                                {
                                    dtBaseChargeFromDate = dtBaseChargeToDate;
                                }
                            }
                        }
                    }
                    else
                    {
                        dtBaseChargeFromDate = dtBaseChargeToDate;
                    }

                    // Each pass builds one equipment charge. A pass ends early at billing start,
                    // billing or equipment end, or a rate change, and the next pass continues from
                    // there.
                    while(dtBaseChargeFromDate < dtBaseChargeToDate)
                    {
                        CoSCBillingEquipmentBaseCycleCharge oCharge = new CoSCBillingEquipmentBaseCycleCharge(oAccrualContract,CoSCBillingEquipmentBaseCycleCharge.enumType.enAccrual);
                        oCharge.CycleChargeDetailID = oEquipment.AccrualCycleCharges.Count + 1;
                        oCharge.CycleType = oAccrualCycles[i].Type;
                        oCharge.BaseFromDate = dtBaseChargeFromDate;
                        oCharge.BaseToDate = dtBaseChargeToDate; 
                        // The non-adjusted dates keep the full cycle, against which the
                        // ProrateStart and ProrateEnd flags are judged.
                        oCharge.NonAdjustedBaseFromDate = oAccrualCycles[i].CycleFromDate;
                        oCharge.NonAdjustedBaseToDate = oAccrualCycles[i].CycleToDate;
                        // The start is clipped to the equipment start. If billing starts strictly
                        // inside the remaining span, the charge stops at BillStartDate, so the
                        // days before billing and the billed days become separate charges with
                        // different Bill flags.
                        if(oEquipment.MinStartDateEx > oCharge.BaseFromDate)
                        {
                            oCharge.BaseFromDate = oEquipment.MinStartDateEx;

                            if(oEquipment.BillStartDate > oCharge.BaseFromDate && oEquipment.BillStartDate < oCharge.BaseToDate)
                            {
                                oCharge.BaseToDate = oEquipment.BillStartDate;
                            }
                        }
                        else
                        {
                            if(oEquipment.BillStartDateEx > oCharge.BaseFromDate && oEquipment.BillStartDate < oCharge.BaseToDate)
                            {
                                oCharge.BaseToDate = oEquipment.BillStartDate;
                            }
                        }

                        // When billing ends inside the charge, the cut point is BillEndDateEx.
                        // Outside reversal, when billing ends before the equipment does, EndDateEx
                        // is used if only that lies strictly inside. A normal charge stops at the
                        // cut, and when that is the equipment's last end the loop end moves there
                        // too. A reversing charge instead runs from the cut to the window end.
                        if(oEquipment.BillEndDateEx < oCharge.BaseToDate)
                        {
                            DateTime endDate = Basic.DateNull;
                            bool checkEndDate = oEquipment.BillEndDateEx < oEquipment.EndDateEx;
                            if(checkEndDate && !bReverseBase)
                            {
                                if(oEquipment.BillEndDateEx > oCharge.BaseFromDate && oEquipment.BillEndDateEx < oCharge.BaseToDate)
                                {
                                    endDate = oEquipment.BillEndDateEx;
                                }
                                else if(oEquipment.EndDateEx > oCharge.BaseFromDate && oEquipment.EndDateEx < oCharge.BaseToDate)
                                {
                                    endDate = oEquipment.EndDateEx;
                                }
                            }
                            else
                            {
                                if(oEquipment.BillEndDateEx > oCharge.BaseFromDate && oEquipment.BillEndDateEx < oCharge.BaseToDate)
                                {
                                    endDate = oEquipment.BillEndDateEx;
                                }
                            }

                            if(endDate != Basic.DateNull && endDate < oCharge.BaseToDate && oCharge.BaseFromDate <= endDate)
                            {
                                if(!bReverseBase)
                                {
                                    oCharge.BaseToDate = endDate;
                                    if(oEquipment.MaxEndDateEx == endDate)
                                    {
                                        dtBaseChargeToDate = endDate;
                                    }
                                }
                                else
                                {
                                    if ( endDate > dtBaseChargeFromDate )
                                    {
                                        oCharge.BaseFromDate = endDate;
                                    }
                                    oCharge.BaseToDate = dtBaseChargeToDate;
                                }
                            }
                        }

                        // Bill is true when the billing period overlaps the charge, or, for a
                        // reversing charge, when billing has run through its last day. It feeds
                        // the ProrateStart and ProrateEnd flags and the AccrualBill date range.
                        oCharge.Bill = (oEquipment.BillStartDateEx < oCharge.BaseToDate && oEquipment.BillEndDateEx >= oCharge.BaseFromDate) || (bReverseBase ? oEquipment.BaseBilledThruDate >= oCharge.BaseToDate.AddDays(-1) : false);

                        // The first charge fixes the equipment's accrual start, and the first
                        // billed charge fixes its billed accrual start, each only while still
                        // Basic.DateNull. The end dates only move later.
                        if(oEquipment.AccrualBaseFromDate == Basic.DateNull)
                        {
                            oEquipment.AccrualBaseFromDate = oCharge.BaseFromDate;
                        }                          
                        if(oEquipment.AccrualBillBaseFromDate == Basic.DateNull && oCharge.Bill)
                        {
                            oEquipment.AccrualBillBaseFromDate = oCharge.BaseFromDate;   
                        }

                        if(oEquipment.AccrualBaseToDate < oCharge.BaseToDate)
                        {
                            oEquipment.AccrualBaseToDate = oCharge.BaseToDate;
                        }
                        if(oEquipment.AccrualBillBaseToDate < oCharge.BaseToDate && oCharge.Bill)
                        {
                            oEquipment.AccrualBillBaseToDate = oCharge.BaseToDate;
                        }
                       
                        oCharge.Quantity = oEquipment.Quantity;
                        // The next pass starts here unless the scan below moves it to a rate
                        // change.
                        dtBaseChargeFromDate = oCharge.BaseToDate;

                        int ncbccIndex = oEquipment.AccrualCycleCharges.Count - 1;
                        // For summing or type 2 equipment the rate is seeded from the last accrual
                        // charge only if that charge was not prorated, since a prorated amount is
                        // not a full rate. Otherwise, and when there is no earlier charge, the
                        // equipment's current values are used. For other equipment the amount is
                        // set only by the scan.
                        if(oAccrualContract.SumIndividualBaseRates || (oEquipment.ContractDetailTypeID == 2))
                        {
                            if(ncbccIndex != Consts.INDEX_INVALID)
                            {
                                if(oEquipment.AccrualCycleCharges[ncbccIndex].Prorated == false)
                                {
                                    oCharge.UnitBaseAmount = oEquipment.AccrualCycleCharges[ncbccIndex].UnitBaseAmount;
                                    oCharge.NonAdjustedBaseAmount = oEquipment.AccrualCycleCharges[ncbccIndex].NonAdjustedBaseAmount;
                                    oCharge.BaseBillingCycleMonths = oEquipment.AccrualCycleCharges[ncbccIndex].BaseBillingCycleMonths;
                                    oCharge.BaseBillingCycleDays = oEquipment.AccrualCycleCharges[ncbccIndex].BaseBillingCycleDays;
                                    oCharge.BaseRatePeriod = oEquipment.AccrualCycleCharges[ncbccIndex].BaseRatePeriod; 
                                    oCharge.BaseRatePeriodType = oEquipment.AccrualCycleCharges[ncbccIndex].BaseRatePeriodType;
                                    if(oEquipment.ContractDetailTypeID == 2)
                                    {
                                        oCharge.NonAdjustedLeaseAmount = oEquipment.AccrualCycleCharges[ncbccIndex].NonAdjustedLeaseAmount;
                                    }
                                }
                                else
                                {

                                    oCharge.UnitBaseAmount = oEquipment.UnitBaseAmount;
                                    oCharge.NonAdjustedBaseAmount = oEquipment.CurNonAdjustedBaseAmount;
                                    if(oEquipment.ContractDetailTypeID == 2)
                                    {
                                        oCharge.NonAdjustedLeaseAmount = oEquipment.NonAdjustedLeaseAmount;
                                    }

                                }
                            }
                            else 
                            {    
                                oCharge.UnitBaseAmount = oEquipment.UnitBaseAmount;
                                oCharge.NonAdjustedBaseAmount = oEquipment.CurNonAdjustedBaseAmount;
                                if(oEquipment.ContractDetailTypeID == 2)
                                {
                                    oCharge.NonAdjustedLeaseAmount = oEquipment.NonAdjustedLeaseAmount;
                                }
                            }
                        }

                        // This is the same cursor scan as for the contract, over this equipment's
                        // base cycle charges. It has the same skip of same-day duplicates,
                        // inclusive spanning match and early stop.
                        for (int j = oEquipment.NextBaseBillingCycleChargeIndexToCheck; j < oEquipment.BaseCycleCharges.Count; j++)
                        {
                            CoSCBillingEquipmentBaseCycleCharge oBaseCharge = oEquipment.BaseCycleCharges[j];
                            CoSCBillingEquipmentBaseCycleCharge oBaseCharge_Next = new CoSCBillingEquipmentBaseCycleCharge(oAccrualContract,CoSCBillingEquipmentBaseCycleCharge.enumType.enAccrual);
                            if( oEquipment.BaseCycleCharges.Count > (j + 1) )
                            {
                                oBaseCharge_Next = oEquipment.BaseCycleCharges[j + 1];
                                if(oBaseCharge_Next.BaseFromDate == oCharge.BaseFromDate)
                                {
                                    continue;
                                }
                            }

                            bool matchFound = false;
                            if(oBaseCharge.BaseFromDate == oCharge.BaseFromDate)
                            {
                                matchFound = true;
                            }
                            else if(oBaseCharge.BaseFromDate <= oCharge.BaseFromDate && oBaseCharge.BaseToDate >= oCharge.BaseFromDate)
                            {
                                matchFound = true;
                            }
                            else if(oBaseCharge.BaseFromDate >= oCharge.BaseToDate)
                            {
                                break;
                            }

                            if(matchFound)
                            {
                                // CurrentBaseCycleCharges_Index records the base charge whose
                                // start this charge shares, and the amount accrued against it this
                                // session is reset. Matching a different base charge by span
                                // clears the index. The session total grows at the end of the loop
                                // and is read by the lease rounding check below.
                                if(oBaseCharge.BaseFromDate == oCharge.BaseFromDate)
                                {
                                    oEquipment.CurrentBaseCycleCharges_Index = j;
                                    oEquipment.CurrentBaseCycleCharges_AmountThatWillBeAccruedThisAccrualSession = 0;
                                }
                                else
                                {
                                    if(oEquipment.CurrentBaseCycleCharges_Index != Consts.INDEX_INVALID && oEquipment.CurrentBaseCycleCharges_Index != j)
                                    {
                                        oEquipment.CurrentBaseCycleCharges_Index = Consts.INDEX_INVALID;
                                    }
                                }


                                // Type 2 equipment takes its amount by distribution code.
                                // Interest/principal entries supply InterestAmount as both the
                                // lease and the interest amount; other entries supply their
                                // non-adjusted lease amount.
                                if(oEquipment.ContractDetailTypeID != 2)
                                {

                                    oCharge.NonAdjustedBaseAmount = oBaseCharge.NonAdjustedBaseAmount;
                                }
                                else if(oEquipment.ContractDetailTypeID == 2)
                                {
                                    if(oBaseCharge.DistCodeDetailTypeID == CoSCContractBaseDistributionDetail.enumDistCodeDetailType.enInterestPrincipal)
                                    {
                                        oCharge.NonAdjustedLeaseAmount = oBaseCharge.InterestAmount;
                                        oCharge.NonAdjustedInterestAmount = oBaseCharge.InterestAmount;
                                        oCharge.DistCodeDetailTypeID = oBaseCharge.DistCodeDetailTypeID;
                                    }
                                    else
                                    {
                                        oCharge.NonAdjustedLeaseAmount = oBaseCharge.NonAdjustedLeaseAmount;
                                        oCharge.DistCodeDetailTypeID = oBaseCharge.DistCodeDetailTypeID;
                                    }
                                }

                                oCharge.BaseBillingCycleMonths = oBaseCharge.BaseBillingCycleMonths;
                                oCharge.BaseBillingCycleDays = oBaseCharge.BaseBillingCycleDays;
                                oCharge.BaseRatePeriod = oBaseCharge.BaseRatePeriod;
                                oCharge.BaseRatePeriodType = oBaseCharge.BaseRatePeriodType;
                                bool foundMatch = false;

                                // The charge is cut at the next base charge's start when that
                                // falls before the window end and one of these holds. For type 1:
                                // the amount changes, or the base true-up date falls there while
                                // summing. For type 2: the lease amount or distribution code
                                // changes, the current entry is interest/principal (so each such
                                // entry gets its own charge), or this code's true-up date falls
                                // there.
                                if(oBaseCharge_Next.BaseFromDate != Basic.DateNull && oBaseCharge_Next.BaseFromDate < dtBaseChargeToDate)
                                {
                                    if(
                                        (oEquipment.ContractDetailTypeID == 1 
                                        && ((oBaseCharge_Next.NonAdjustedBaseAmount != oBaseCharge.NonAdjustedBaseAmount)
                                        || (oEquipment.AccrualTrueUpHasBeenDone_Base == false 
                                        && oAccrualContract.SumIndividualBaseRates == true 
                                        && oEquipment.AccrualTrueUpDate_Base == oBaseCharge_Next.BaseFromDate)))
                                        ||
                                        (oEquipment.ContractDetailTypeID == 2 
                                        && ((oBaseCharge_Next.NonAdjustedLeaseAmount != oBaseCharge.NonAdjustedLeaseAmount) 
                                        || oBaseCharge_Next.DistCodeDetailTypeID != oBaseCharge.DistCodeDetailTypeID
                                        || oBaseCharge.DistCodeDetailTypeID == CoSCContractBaseDistributionDetail.enumDistCodeDetailType.enInterestPrincipal
                                        || (oEquipment.GetAccrualTrueUpHasBeenDone(oCharge.DistCodeDetailTypeID) == false
                                        && oEquipment.GetAccrualTrueUpdateDate(oCharge.DistCodeDetailTypeID) == oBaseCharge_Next.BaseFromDate)))
                                        ) 
                                    {
                                        foundMatch = true;
                                    }
                                }
                                    
                                // A cut sets bBreak and moves the cursor past j. Otherwise the
                                // cursor is handled as in the contract scan, except that using up
                                // the base charge also sets the contract's last-cycle true-up
                                // flag.
                                if(foundMatch)
                                {
                                    dtBaseChargeFromDate = oBaseCharge_Next.BaseFromDate;
                                    oCharge.BaseToDate = oBaseCharge_Next.BaseFromDate;                                        
                                    bBreak = true;
                                    oEquipment.NextBaseBillingCycleChargeIndexToCheck = j + 1;
                                }
                                else
                                {
                                    bool bNextIndexFound = false;
                                    if(oBaseCharge.BaseToDate <= oCharge.BaseToDate)
                                    {
                                        if(oBaseCharge_Next.BaseFromDate == Basic.DateNull || oBaseCharge_Next.BaseToDate >= oCharge.BaseToDate)
                                        {
                                            bBreak = true;
                                            oEquipment.NextBaseBillingCycleChargeIndexToCheck = j + 1;
                                            oAccrualContract.DoLastAccrualCycleTrueUp = true;
                                            bNextIndexFound = true;
                                        }
                                        
                                    }

                                    if(!bNextIndexFound)
                                    {
                                        oEquipment.NextBaseBillingCycleChargeIndexToCheck = j;
                                    }
                                }

                                // For summing or type 2 equipment, a pending true-up for this
                                // distribution code dated exactly at this charge's end flags the
                                // charge and the contract. The scan then ends at once, skipping
                                // the distribution code change step below.
                                bool distCodeDetailAccrualHasBeenDone = oEquipment.GetAccrualTrueUpHasBeenDone(oCharge.DistCodeDetailTypeID);
                                DateTime distCodeDetailAccrualDate = oEquipment.GetAccrualTrueUpdateDate(oCharge.DistCodeDetailTypeID);

                                if(oAccrualContract.SumIndividualBaseRates || (oEquipment.ContractDetailTypeID == 2))
                                {
                                    if(distCodeDetailAccrualHasBeenDone == false && distCodeDetailAccrualDate == oBaseCharge_Next.BaseFromDate && oBaseCharge_Next.BaseFromDate != Basic.DateNull && !oAccrualContract.BaseArrears)
                                    {
                                        if(oBaseCharge_Next.BaseFromDate == oCharge.BaseToDate)
                                        {
                                            oCharge.DoAccrualCycleTrueUp = true;
                                            oAccrualContract.DoLastAccrualCycleTrueUp = true;
                                            break;
                                        }
                                    }
                                }

                                // When the distribution code changes exactly at this charge's end
                                // after a cut, that code's true-up is re-armed for this charge:
                                // not done, dated at its end, with nothing billed ahead. When
                                // reconciling in advance, the type 2 true-up step below then sets
                                // the charge to the code's unearned balance minus its accrued
                                // amount.
                                if(oEquipment.ContractDetailTypeID == 2 && oBaseCharge.DistCodeDetailTypeID != oBaseCharge_Next.DistCodeDetailTypeID && oBaseCharge_Next.BaseFromDate != Basic.DateNull && bBreak)
                                {
                                    if(oBaseCharge_Next.BaseFromDate == oCharge.BaseToDate)
                                    {
                                        oCharge.DoAccrualCycleTrueUp = true;
                                        oEquipment.SetAccrualTrueUpHasBeenDone(oCharge.DistCodeDetailTypeID, false);
                                        oEquipment.SetAccrualTrueUpDate(oCharge.DistCodeDetailTypeID, oCharge.BaseToDate);
                                        oEquipment.SetBilledAmountForAllBillingsAheadOfTheAccrualCycle(oCharge.DistCodeDetailTypeID, 0);
                                    }
                                }
                                break;
                            }
                            
                        }

                        // Amounts start at the full rate; the branches below replace or prorate
                        // them.
                        oCharge.BaseAmount = oCharge.NonAdjustedBaseAmount;
                        if(oEquipment.ContractDetailTypeID == 2)
                        {
                            oCharge.LeaseAmount = oCharge.NonAdjustedLeaseAmount;
                        }

                        // Type 1 equipment contributes nothing outside summing mode once the
                        // contract-level true-up is done, when the latest contract charge ends on
                        // the true-up date.
                        if(!oAccrualContract.SumIndividualBaseRates && oAccrualContract.AccrualTrueUpHasBeenDone && (oContractCharge.BaseToDate == oAccrualContract.AccrualTrueUpDate && oEquipment.ContractDetailTypeID != 2))
                        {
                            oCharge.BaseAmount = 0;
                        }
                        else if(oEquipment.TerminatedEquipmentThatShouldHaveAlreadyAccrued)
                        {
                            if(oEquipment.ContractDetailTypeID == 2)
                            {
                                if(oEquipment.GetAccrualTrueUpHasBeenDone(CoSCContractBaseDistributionDetail.enumDistCodeDetailType.enLease) == false && oEquipment.GetUnearnedBalance(CoSCContractBaseDistributionDetail.enumDistCodeDetailType.enLease) != 0)
                                {
                                    oCharge.DistCodeDetailTypeID = CoSCContractBaseDistributionDetail.enumDistCodeDetailType.enLease;
                                }
                                else if(oEquipment.GetAccrualTrueUpHasBeenDone(CoSCContractBaseDistributionDetail.enumDistCodeDetailType.enInterestPrincipal) == false && oEquipment.GetUnearnedBalance(CoSCContractBaseDistributionDetail.enumDistCodeDetailType.enInterestPrincipal) != 0)
                                {
                                    oCharge.DistCodeDetailTypeID = CoSCContractBaseDistributionDetail.enumDistCodeDetailType.enInterestPrincipal;
                                }
                                else if(oEquipment.GetAccrualTrueUpHasBeenDone(CoSCContractBaseDistributionDetail.enumDistCodeDetailType.enLeasePostTerm) == false && oEquipment.GetUnearnedBalance(CoSCContractBaseDistributionDetail.enumDistCodeDetailType.enLeasePostTerm) != 0)
                                {
                                    oCharge.DistCodeDetailTypeID = CoSCContractBaseDistributionDetail.enumDistCodeDetailType.enLeasePostTerm;
                                }
                            }

                            currency balanceToAccrue = oEquipment.GetUnearnedBalance(oCharge.DistCodeDetailTypeID) - oEquipment.GetAccrualAmount(oCharge.DistCodeDetailTypeID);
                            oCharge.SetAmount(oCharge.DistCodeDetailTypeID,balanceToAccrue,2);
                            oCharge.DoAccrualCycleTrueUp = false;
                            oCharge.CycleChargeCalculationFlag = (int) CoSCBillingBase.enumCalculationType.enTerminated;
                            oEquipment.SetAccrualTrueUpHasBeenDone(oCharge.DistCodeDetailTypeID,true);
                            if(oCharge.BaseToDate > oEquipment.BillEndDate)
                            {
                                oCharge.BaseFromDate = oEquipment.BillEndDate.AddDays(-2);
                                oCharge.BaseToDate = oEquipment.BillEndDate;
                                oEquipment.AccrualBaseFromDate = oCharge.BaseFromDate;
                                oEquipment.AccrualBaseToDate = oCharge.BaseToDate;
                                oEquipment.AccrualBillBaseFromDate = oCharge.BaseFromDate;
                                oEquipment.AccrualBillBaseToDate = oCharge.BaseToDate;
                            }
                            // For type 2, if another distribution code still has a pending balance
                            // once this one is marked done, the loop start is set back to this
                            // charge's start. The while loop then runs again and builds a separate
                            // charge for that code; once none is left, the loop start keeps its
                            // earlier value.
                            if(oEquipment.ContractDetailTypeID == 2)
                            {
                                if(oEquipment.GetAccrualTrueUpHasBeenDone(CoSCContractBaseDistributionDetail.enumDistCodeDetailType.enLease) == false && oEquipment.GetUnearnedBalance(CoSCContractBaseDistributionDetail.enumDistCodeDetailType.enLease) != 0)
                                {
                                    dtBaseChargeFromDate = oCharge.BaseFromDate;
                                }
                                else if(oEquipment.GetAccrualTrueUpHasBeenDone(CoSCContractBaseDistributionDetail.enumDistCodeDetailType.enInterestPrincipal) == false && oEquipment.GetUnearnedBalance(CoSCContractBaseDistributionDetail.enumDistCodeDetailType.enInterestPrincipal) != 0)
                                {
                                    dtBaseChargeFromDate = oCharge.BaseFromDate;
                                }
                                else if(oEquipment.GetAccrualTrueUpHasBeenDone(CoSCContractBaseDistributionDetail.enumDistCodeDetailType.enLeasePostTerm) == false && oEquipment.GetUnearnedBalance(CoSCContractBaseDistributionDetail.enumDistCodeDetailType.enLeasePostTerm) != 0)
                                {
                                    dtBaseChargeFromDate = oCharge.BaseFromDate;
                                }
                            }
                        }
                        else
                        {
                            bool bReconciledToUnearnedBalance = false;
                            // Reconciles summing or type 2 equipment whose billing ends within
                            // this charge and is billed through the day before that end (or, in
                            // preview, temporarily so). The charge takes the equipment's whole
                            // temporary unearned balance for the pending code, and that code's
                            // true-up is marked done.
                            if(!oAccrualContract.DoNotReconcileToUnearnedBalance)
                            {
                                if(oEquipment.BillEndDateEx <= oCharge.BaseToDate)
                                {
                                    if(oAccrualContract.SumIndividualBaseRates || (oEquipment.ContractDetailTypeID == 2))
                                    {
                                        if(oEquipment.BillEndDateEx.AddDays(-1) == oEquipment.BaseBilledThruDate || (oEquipment.BillEndDateEx.AddDays(-1) == oEquipment.TempBaseBilledThruDate & bPreviewMode))
                                        {
                                            if(oEquipment.ContractDetailTypeID == 2)
                                            {
                                                if(oEquipment.GetAccrualTrueUpHasBeenDone(CoSCContractBaseDistributionDetail.enumDistCodeDetailType.enLease) == false && oEquipment.GetUnearnedBalance(CoSCContractBaseDistributionDetail.enumDistCodeDetailType.enLease) != 0)
                                                {
                                                    oCharge.DistCodeDetailTypeID = CoSCContractBaseDistributionDetail.enumDistCodeDetailType.enLease;
                                                }
                                                else if(oEquipment.GetAccrualTrueUpHasBeenDone(CoSCContractBaseDistributionDetail.enumDistCodeDetailType.enInterestPrincipal) == false && oEquipment.GetUnearnedBalance(CoSCContractBaseDistributionDetail.enumDistCodeDetailType.enInterestPrincipal) != 0)
                                                {
                                                    oCharge.DistCodeDetailTypeID = CoSCContractBaseDistributionDetail.enumDistCodeDetailType.enInterestPrincipal;
                                                }
                                                else if(oEquipment.GetAccrualTrueUpHasBeenDone(CoSCContractBaseDistributionDetail.enumDistCodeDetailType.enLeasePostTerm) == false && oEquipment.GetUnearnedBalance(CoSCContractBaseDistributionDetail.enumDistCodeDetailType.enLeasePostTerm) != 0)
                                                {
                                                    oCharge.DistCodeDetailTypeID = CoSCContractBaseDistributionDetail.enumDistCodeDetailType.enLeasePostTerm;
                                                }                                
                                            }
                                     
                                            currency balanceToAccrue = oEquipment.GetTempUnearnedBalance(oCharge.DistCodeDetailTypeID);
                                            oCharge.SetAmount(oCharge.DistCodeDetailTypeID,balanceToAccrue,2);
                                            oEquipment.SetAccrualTrueUpHasBeenDone(oCharge.DistCodeDetailTypeID,true);
                                            // A reversing charge switches the equipment's base
                                            // billing type. Otherwise a charge running past
                                            // BillEndDate is moved to the two days ending there;
                                            // the start dates only move earlier and the end dates
                                            // are overwritten, unlike the terminated branches,
                                            // which overwrite all four.
                                            if(bReverseBase)
                                            {
                                                oEquipment.BaseBillingTypeID = (int)CoSCBillingContractBaseCycleCharge.enumBaseBillingType.ebbtPrepaidToLivePost;
                                            }
                                            else if(oCharge.BaseToDate > oEquipment.BillEndDate && oEquipment.BillEndDate != Basic.DateNull)
                                            {
                                                oCharge.BaseFromDate = oEquipment.BillEndDate.AddDays(-2);
                                                oCharge.BaseToDate = oEquipment.BillEndDate;
                                                if(oEquipment.AccrualBaseFromDate > oCharge.BaseFromDate)
                                                {
                                                    oEquipment.AccrualBaseFromDate = oCharge.BaseFromDate;
                                                }
                                                oEquipment.AccrualBaseToDate = oCharge.BaseToDate;
                                                if(oEquipment.AccrualBillBaseFromDate > oCharge.BaseFromDate || oEquipment.AccrualBillBaseFromDate == Basic.DateNull)
                                                {
                                                    oEquipment.AccrualBillBaseFromDate = oCharge.BaseFromDate;
                                                }
                                                oEquipment.AccrualBillBaseToDate = oCharge.BaseToDate;

                                            }

                                            // As in the terminated branch, a further pending type
                                            // 2 code makes the loop run again for it.
                                            if(oEquipment.ContractDetailTypeID == 2)
                                            {
                                                if(oEquipment.GetAccrualTrueUpHasBeenDone(CoSCContractBaseDistributionDetail.enumDistCodeDetailType.enLease) == false && oEquipment.GetUnearnedBalance(CoSCContractBaseDistributionDetail.enumDistCodeDetailType.enLease) != 0)
                                                {
                                                    dtBaseChargeFromDate = oCharge.BaseFromDate;
                                                }
                                                else if(oEquipment.GetAccrualTrueUpHasBeenDone(CoSCContractBaseDistributionDetail.enumDistCodeDetailType.enInterestPrincipal) == false && oEquipment.GetUnearnedBalance(CoSCContractBaseDistributionDetail.enumDistCodeDetailType.enInterestPrincipal) != 0)
                                                {
                                                    dtBaseChargeFromDate = oCharge.BaseFromDate;
                                                }
                                                else if(oEquipment.GetAccrualTrueUpHasBeenDone(CoSCContractBaseDistributionDetail.enumDistCodeDetailType.enLeasePostTerm) == false && oEquipment.GetUnearnedBalance(CoSCContractBaseDistributionDetail.enumDistCodeDetailType.enLeasePostTerm) != 0)
                                                {
                                                    dtBaseChargeFromDate = oCharge.BaseFromDate;
                                                }
                                            }

                                            bReconciledToUnearnedBalance = true;
                                        }
                                    }
                                }

                            }

                            // A terminated contract without reconciliation treats each equipment
                            // like the flagged case above. It books the pending code's unearned
                            // balance minus its accrued amount in one terminated charge, with the
                            // same two-day move and the same repeat per pending code. Unlike the
                            // contract-level branch, this applies whether or not rates are summed.
                            if(!bReconciledToUnearnedBalance && oAccrualContract.Terminated != Basic.DateNull)
                            {
                                if(oEquipment.ContractDetailTypeID == 2)
                                {
                                    if(oEquipment.GetAccrualTrueUpHasBeenDone(CoSCContractBaseDistributionDetail.enumDistCodeDetailType.enLease) == false && oEquipment.GetUnearnedBalance(CoSCContractBaseDistributionDetail.enumDistCodeDetailType.enLease) != 0)
                                    {
                                        oCharge.DistCodeDetailTypeID = CoSCContractBaseDistributionDetail.enumDistCodeDetailType.enLease;
                                    }
                                    else if(oEquipment.GetAccrualTrueUpHasBeenDone(CoSCContractBaseDistributionDetail.enumDistCodeDetailType.enInterestPrincipal) == false && oEquipment.GetUnearnedBalance(CoSCContractBaseDistributionDetail.enumDistCodeDetailType.enInterestPrincipal) != 0)
                                    {
                                        oCharge.DistCodeDetailTypeID = CoSCContractBaseDistributionDetail.enumDistCodeDetailType.enInterestPrincipal;
                                    }
                                    else if(oEquipment.GetAccrualTrueUpHasBeenDone(CoSCContractBaseDistributionDetail.enumDistCodeDetailType.enLeasePostTerm) == false && oEquipment.GetUnearnedBalance(CoSCContractBaseDistributionDetail.enumDistCodeDetailType.enLeasePostTerm) != 0)
                                    {
                                        oCharge.DistCodeDetailTypeID = CoSCContractBaseDistributionDetail.enumDistCodeDetailType.enLeasePostTerm;
                                    }
                                }

                                currency balanceToAccrue = oEquipment.GetUnearnedBalance(oCharge.DistCodeDetailTypeID) - oEquipment.GetAccrualAmount(oCharge.DistCodeDetailTypeID);
                                oCharge.SetAmount(oCharge.DistCodeDetailTypeID,balanceToAccrue,2);
                                oCharge.DoAccrualCycleTrueUp = false;
                                oCharge.CycleChargeCalculationFlag = (int) CoSCBillingBase.enumCalculationType.enTerminated;
                                oEquipment.SetAccrualTrueUpHasBeenDone(oCharge.DistCodeDetailTypeID,true);
                                if(oCharge.BaseToDate > oEquipment.BillEndDate && oEquipment.BillEndDate != Basic.DateNull)
                                {
                                    oCharge.BaseFromDate = oEquipment.BillEndDate.AddDays(-2);
                                    oCharge.BaseToDate = oEquipment.BillEndDate;
                                    oEquipment.AccrualBaseFromDate = oCharge.BaseFromDate;
                                    oEquipment.AccrualBaseToDate = oCharge.BaseToDate;
                                    oEquipment.AccrualBillBaseFromDate = oCharge.BaseFromDate;
                                    oEquipment.AccrualBillBaseToDate = oCharge.BaseToDate;
                                }
                                if(oEquipment.ContractDetailTypeID == 2)
                                {
                                    if(oEquipment.GetAccrualTrueUpHasBeenDone(CoSCContractBaseDistributionDetail.enumDistCodeDetailType.enLease) == false && oEquipment.GetUnearnedBalance(CoSCContractBaseDistributionDetail.enumDistCodeDetailType.enLease) != 0)
                                    {
                                        dtBaseChargeFromDate = oCharge.BaseFromDate;
                                    }
                                    else if(oEquipment.GetAccrualTrueUpHasBeenDone(CoSCContractBaseDistributionDetail.enumDistCodeDetailType.enInterestPrincipal) == false && oEquipment.GetUnearnedBalance(CoSCContractBaseDistributionDetail.enumDistCodeDetailType.enInterestPrincipal) != 0)
                                    {
                                        dtBaseChargeFromDate = oCharge.BaseFromDate;
                                    }
                                    else if(oEquipment.GetAccrualTrueUpHasBeenDone(CoSCContractBaseDistributionDetail.enumDistCodeDetailType.enLeasePostTerm) == false && oEquipment.GetUnearnedBalance(CoSCContractBaseDistributionDetail.enumDistCodeDetailType.enLeasePostTerm) != 0)
                                    {
                                        dtBaseChargeFromDate = oCharge.BaseFromDate;
                                    }
                                }
                            }
                            else if(!bReconciledToUnearnedBalance)
                            {
                                // Ordinary prorating. ProrateStart and ProrateEnd are sticky: once
                                // set for a billed charge whose start or end differs from the full
                                // cycle, they stay true, and their combination is passed as the
                                // last argument of CalcBaseProratedPercent.
                                bool prorated = false;
                                double dProratePercent = 0.0;
                                // A reversing charge prorates over the span from billing start to
                                // this charge's end, and sets ProrateEnd from Bill if it is not
                                // already set.
                                if(bReverseBase)
                                {
                                    if(oEquipment.ProrateEnd == false)
                                    {
                                        oEquipment.ProrateEnd = oCharge.Bill; 
                                    }
                                    dProratePercent = CalcBaseProratedPercent(oEquipment.BillStartDateEx,oCharge.BaseToDate, oCharge.BaseFromDate, oCharge.BaseToDate, oAccrualContract.BaseAccrualStartDate, oAccrualContract.AccrualCycleMonths, oAccrualContract.AccrualCycleDays, oCharge.BaseRatePeriod, oCharge.BaseRatePeriodType, out prorated, false); 

                                }
                                else
                                {
                                    if(oEquipment.ProrateStart == false)
                                    {
                                        oEquipment.ProrateStart = oCharge.Bill && oCharge.BaseFromDate != oCharge.NonAdjustedBaseFromDate; 
                                    }
                                    if(oEquipment.ProrateEnd == false)
                                    {
                                        oEquipment.ProrateEnd = oCharge.Bill && oCharge.BaseToDate != oCharge.NonAdjustedBaseToDate;
                                    }

                                    // Outside reversal, the proration term ends at BillEndDateEx,
                                    // or at MaxBilledThruDateBeforeAnyCredits when the equipment
                                    // has one.
                                    if(oEquipment.MaxBilledThruDateBeforeAnyCredits == Basic.DateNull)
                                    {
                                        dProratePercent = CalcBaseProratedPercent(oEquipment.BillStartDateEx,oEquipment.BillEndDateEx, oCharge.BaseFromDate, oCharge.BaseToDate, oAccrualContract.BaseAccrualStartDate, oAccrualContract.AccrualCycleMonths, oAccrualContract.AccrualCycleDays, oCharge.BaseRatePeriod, oCharge.BaseRatePeriodType, out prorated,oEquipment.ProrateEnd && !oEquipment.ProrateStart); 
                                    }
                                    else
                                    {
                                        dProratePercent = CalcBaseProratedPercent(oEquipment.BillStartDateEx,oEquipment.MaxBilledThruDateBeforeAnyCredits, oCharge.BaseFromDate, oCharge.BaseToDate, oAccrualContract.BaseAccrualStartDate, oAccrualContract.AccrualCycleMonths, oAccrualContract.AccrualCycleDays, oCharge.BaseRatePeriod, oCharge.BaseRatePeriodType, out prorated,oEquipment.ProrateEnd && !oEquipment.ProrateStart); 
                                    }
                                }
                                oCharge.ProrateAdjustmentPercent = dProratePercent;
                                // Type 1 prorates the base amount and type 2 the lease amount,
                                // each rounded to currency. A reversing charge negates both and
                                // marks the equipment's base billing type.
                                if(oEquipment.ContractDetailTypeID == 1)
                                {
                                    oCharge.BaseAmount =  Numeric.RoundCurrency((currency)((double)oCharge.BaseAmount * dProratePercent));
                                }
                                else if(oEquipment.ContractDetailTypeID == 2)
                                {
                                    oCharge.LeaseAmount =  Numeric.RoundCurrency((currency)((double)oCharge.LeaseAmount * dProratePercent));
                                }
                                if(bReverseBase)
                                {
                                    oCharge.BaseAmount = -oCharge.BaseAmount;
                                    oCharge.LeaseAmount = -oCharge.LeaseAmount;
                                    oEquipment.BaseBillingTypeID = (int)CoSCBillingContractBaseCycleCharge.enumBaseBillingType.ebbtPrepaidToLivePost;
                                }
                                
                                oCharge.Prorated = prorated;

                                // Rounding correction. It is applied only when the difference is
                                // small relative to the non-adjusted amount: under 1% normally,
                                // under 5% when closing out a tracked lease base charge.
                                currency diffAmount = 0;
                                double ratio = 0.0;
                                double diff = 0.0;
                                if(oCharge.BaseRatePeriod != 0)
                                {
                                    ratio = oCharge.BaseBillingCycleMonths / oCharge.BaseRatePeriod;
                                    diff = oAccrualContract.AccrualCycleMonths / oCharge.BaseRatePeriod;
                                }
                                double maxThreshold = .01;
                                // On the charge ending at contract expiry or at equipment end, the
                                // correction is the gap to the remaining temporary unearned
                                // balance, so the last charge empties it. For type 1 this applies
                                // only when summing.
                                if(oCharge.BaseToDate == oAccrualContract.ExpDateEx || oCharge.BaseToDate == oEquipment.EndDateEx)
                                {
                                    if(oEquipment.ContractDetailTypeID == 1)
                                    {
                                        if(oAccrualContract.SumIndividualBaseRates)
                                        {
                                            diffAmount = oEquipment.TempUnearnedBalance - oCharge.BaseAmount;
                                        }
                                    }
                                    else
                                    {
                                        currency balanceToAccrue = oEquipment.GetTempUnearnedBalance(oCharge.DistCodeDetailTypeID);
                                        currency unevenAmount = oCharge.GetAmount(oCharge.DistCodeDetailTypeID, 2);
                                        diffAmount = balanceToAccrue - unevenAmount;
                                    }

                                }
                                else if(oEquipment.ContractDetailTypeID == 2 && oEquipment.CurrentBaseCycleCharges_Index != Consts.INDEX_INVALID && oCharge.BaseToDate == oEquipment.BaseCycleCharges[oEquipment.CurrentBaseCycleCharges_Index].BaseToDate)
                                {
                                    maxThreshold = .05;
                                    currency balanceToAccrue = oEquipment.BaseCycleCharges[oEquipment.CurrentBaseCycleCharges_Index].GetAmount(oCharge.DistCodeDetailTypeID, 1);
                                    currency unevenAmount = oCharge.GetAmount(oCharge.DistCodeDetailTypeID, 2);
                                    diffAmount = balanceToAccrue - (oEquipment.CurrentBaseCycleCharges_AmountThatWillBeAccruedThisAccrualSession + unevenAmount);
                                }
                                else if(bBreak && (diff <= ratio))
                                {
                                    currency unevenAmount = oCharge.GetAmount(oCharge.DistCodeDetailTypeID, 2);
                                    currency baseAmountPerAccrualCycle = (currency) ((double)unevenAmount * (1.0/diff));
                                    diffAmount = (oCharge.GetNonAdjustedAmount(oCharge.DistCodeDetailTypeID) - baseAmountPerAccrualCycle);
                                    diffAmount = Numeric.RoundCurrency(diffAmount);
                                }

                                // diffAmount is non-zero here, so a zero non-adjusted amount gives
                                // an infinite ratio in double arithmetic, which fails the
                                // threshold, and no correction is made.
                                if(diffAmount != 0)
                                {
                                    currency nonAdjustedAmount = oCharge.GetNonAdjustedAmount(oCharge.DistCodeDetailTypeID);
                                    if(Math.Abs ((double)diffAmount/(double)nonAdjustedAmount) < maxThreshold)
                                    {
                                        currency chargeAmount = oCharge.GetAmount(oCharge.DistCodeDetailTypeID,2);
                                        chargeAmount = chargeAmount + diffAmount;
                                        oCharge.SetAmount(oCharge.DistCodeDetailTypeID,chargeAmount,2);
                                    }
                                }
                            }
                        }

                        // Type 1 true-up, only while the contract-level true-up is pending and the
                        // contract reconciles and bills in advance with summed rates. The flagged
                        // charge ending on the equipment's base true-up date is set to its
                        // unearned balance minus billings ahead of this cycle minus its accrued
                        // amount. Example: 600.00 - 150.00 - 300.00 = 150.00.
                        if(oEquipment.ContractDetailTypeID == 1)
                        {
                            if(!oAccrualContract.AccrualTrueUpHasBeenDone && !oAccrualContract.DoNotReconcileToUnearnedBalance)
                            {
                                if(oAccrualContract.BaseArrears == false)
                                {
                                    if(oCharge.DoAccrualCycleTrueUp == true && oCharge.BaseToDate == oEquipment.AccrualTrueUpDate_Base && oAccrualContract.SumIndividualBaseRates == true && oEquipment.AccrualTrueUpHasBeenDone_Base == false)
                                    {
                                        currency balanceToAccrue = oEquipment.UnearnedBalance - oEquipment.BilledAmountForAllBillingsAheadOfTheAccrualCycle_Base - oEquipment.AccrualBaseAmount;
                                        if(balanceToAccrue != oCharge.BaseAmount)
                                        {
                                            oCharge.BaseAmount = balanceToAccrue;                                        
                                            oCharge.CycleChargeCalculationFlag = (int) CoSCBillingContractBaseCycleCharge.enumCalculationType.enEarlyUsageSpecialCase3;
                                        }
                                        oEquipment.SetAccrualTrueUpHasBeenDone(oCharge.DistCodeDetailTypeID,true);
                                    }
                                }
                            }
                        }
                        else if(oEquipment.ContractDetailTypeID == 2)
                        {
                            // Type 2 true-up per distribution code, using the same formula on that
                            // code's balances. The true-up re-armed at a distribution code change
                            // above is completed here.
                            if(!oAccrualContract.DoNotReconcileToUnearnedBalance)
                            {
                                if(oAccrualContract.BaseArrears == false)
                                {
                                    if(oCharge.DoAccrualCycleTrueUp == true && oCharge.BaseToDate == oEquipment.GetAccrualTrueUpdateDate(oCharge.DistCodeDetailTypeID) && oEquipment.GetAccrualTrueUpHasBeenDone(oCharge.DistCodeDetailTypeID) == false)
                                    {
                                        currency unearnedBalance = oEquipment.GetUnearnedBalance(oCharge.DistCodeDetailTypeID);
                                        currency balanceToAccrue = oCharge.GetAmount(oCharge.DistCodeDetailTypeID, 2);
                                        currency alreadyAccruedBalance = oEquipment.GetAccrualAmount(oCharge.DistCodeDetailTypeID);
                                        currency billedBalance = oEquipment.GetBilledAmountForAllBillingsAheadOfTheAccrualCycle(oCharge.DistCodeDetailTypeID);
                                        currency finalAmount = unearnedBalance - billedBalance - alreadyAccruedBalance;
                                        
                                        if(finalAmount != balanceToAccrue)
                                        {
                                            oCharge.SetAmount(oCharge.DistCodeDetailTypeID, finalAmount, 2);
                                            oCharge.CycleChargeCalculationFlag = (int) CoSCBillingContractBaseCycleCharge.enumCalculationType.enEarlyUsageSpecialCase3;
                                        }
                                        oEquipment.SetAccrualTrueUpHasBeenDone(oCharge.DistCodeDetailTypeID,true);
                                    }
                                }
                            }
                        }

                        if(oEquipment.ContractDetailTypeID == 1)
                        {
                            // Outside preview, type 1 equipment with summed rates is capped
                            // against its own unearned balance like the contract charge above,
                            // with the overshoot taken off this charge.
                            if(!bPreviewMode)
                            {
                                if(oAccrualContract.SumIndividualBaseRates && oAccrualContract.BaseArrears == false && oAccrualContract.AccrualTrueUpHasBeenDone == false)
                                {
                                    if((double)oEquipment.CurNonAdjustedBaseAmount >= 0 && oAccrualContract.Terminated == Basic.DateNull) 
                                    {
                                        currency balance = oEquipment.UnearnedBalance - (oEquipment.AccrualBaseAmount + oCharge.BaseAmount);
                                        if((double)balance < 0)
                                        {
                                            oCharge.BaseAmount += balance;
                                            oCharge.CycleChargeCalculationFlag = (int) CoSCBillingContractBaseCycleCharge.enumCalculationType.enEarlyUsageSpecialCase4;
                                            
                                        }
                                    }
                                }
                            }
                        }
                        else if(oEquipment.ContractDetailTypeID == 2)
                        {
                            // Type 2 is capped per distribution code in the same way, with the
                            // overshoot taken off LeaseAmount.
                            if(!bPreviewMode)
                            {
                                if(oAccrualContract.BaseArrears == false)
                                {
                                    if((double)oEquipment.NonAdjustedLeaseAmount >= 0 && oAccrualContract.Terminated == Basic.DateNull) 
                                    {
                                        currency unearnedBalance = oEquipment.GetUnearnedBalance(oCharge.DistCodeDetailTypeID);
                                        currency balanceToAccrue = oCharge.GetAmount(oCharge.DistCodeDetailTypeID, 2);
                                        currency alreadyAccruedBalance = oEquipment.GetAccrualAmount(oCharge.DistCodeDetailTypeID);
                                        currency finalBalance = unearnedBalance - (alreadyAccruedBalance + balanceToAccrue);

                                        if((double)finalBalance < 0)
                                        {
                                            oCharge.LeaseAmount += finalBalance;
                                            oCharge.CycleChargeCalculationFlag = (int) CoSCBillingContractBaseCycleCharge.enumCalculationType.enEarlyUsageSpecialCase4;
                                            
                                        }
                                    }
                                }
                            }
                        }

                        if(oEquipment.ContractDetailTypeID == 2)
                        {
                            // Type 2 interest/principal charges also report their amount as
                            // interest. Any other type 2 charge lying wholly within the lease
                            // payment period of a live contract throws AssertionFailedException.
                            // Its message names the contract, equipment and sub-lease, and uses
                            // BaseToDate - 1 as the charge's last day.
                            if(oCharge.DistCodeDetailTypeID == CoSCContractBaseDistributionDetail.enumDistCodeDetailType.enInterestPrincipal)
                            {

                                oCharge.InterestAmount = oCharge.LeaseAmount;
                            }
                            else
                            {
                                if(oCharge.BaseFromDate >= oEquipment.LeasePaymentStartDate && oCharge.BaseToDate <= oEquipment.LeasePaymentEndDate && oAccrualContract.Terminated == Basic.DateNull)
                                {
                                    throw new DG.Exceptions.AssertionFailedException("Amortization schedule was not found for " + oAccrualContract.ContractNumber + " : " + oEquipment.EquipmentItemNumberForGUI + " : " + oEquipment.SubLeaseNumberMajor + "." + oEquipment.SubLeaseNumberMinor + " : Accrual Cycle: " + oCharge.BaseFromDate.ToShortDateString() + " - " + oCharge.BaseToDate.AddDays(-1).ToShortDateString());
                                }
                                
                            }
                            
                        }

                        // Equipment amounts roll up into the latest contract charge of this cycle,
                        // so that charge ends with its own amount plus the sum over its equipment.
                        oContractCharge.BaseAmount = oContractCharge.BaseAmount + oCharge.BaseAmount;
                        oContractCharge.LeaseAmount = oContractCharge.LeaseAmount + oCharge.LeaseAmount;
                        
                        // Posts to the running totals. Type 1 adds to the base totals and draws
                        // down the equipment's temporary unearned balance when summing, or the
                        // contract's otherwise. Type 2 adds to the lease, interest or post-term
                        // totals by distribution code; interest/principal adds InterestAmount to
                        // the equipment and LeaseAmount to the contract, which are equal after the
                        // copy above.
                        if(oEquipment.ContractDetailTypeID == 1)
                        {
                            oAccrualContract.AccrualBaseAmount += oCharge.BaseAmount;
                            oEquipment.AccrualBaseAmount += oCharge.BaseAmount;
                            if(oAccrualContract.SumIndividualBaseRates)
                            {
                                oEquipment.TempUnearnedBalance -= oCharge.BaseAmount;
                            }
                            else
                            {
                                oAccrualContract.TempUnearnedBalance -= oCharge.BaseAmount;
                            }
                        }
                        else if(oCharge.DistCodeDetailTypeID == CoSCContractBaseDistributionDetail.enumDistCodeDetailType.enLease)
                        {
                            oAccrualContract.AccrualLeaseAmount += oCharge.LeaseAmount;
                            oEquipment.AccrualLeaseAmount += oCharge.LeaseAmount;
                            oEquipment.TempUnearnedLeaseBalance -= oCharge.LeaseAmount;
                        }
                        else if(oCharge.DistCodeDetailTypeID == CoSCContractBaseDistributionDetail.enumDistCodeDetailType.enInterestPrincipal)
                        {
                            oAccrualContract.AccrualInterestAmount += oCharge.LeaseAmount;
                            oEquipment.AccrualInterestAmount += oCharge.InterestAmount;
                            oEquipment.TempUnearnedInterestBalance -= oCharge.LeaseAmount;
                        }
                        else if(oCharge.DistCodeDetailTypeID == CoSCContractBaseDistributionDetail.enumDistCodeDetailType.enLeasePostTerm)
                        {
                            oAccrualContract.AccrualLeasePostTermAmount += oCharge.LeaseAmount;
                            oEquipment.AccrualLeasePostTermAmount += oCharge.LeaseAmount;
                            oEquipment.TempUnearnedLeasePostTermBalance -= oCharge.LeaseAmount;
                        }


                        // TempBaseAccruedThruDate becomes the charge's last day, BaseToDate - 1.
                        // The tracked base charge's session total grows by this charge's amount
                        // for the rounding check of later charges.
                        oEquipment.AccrualCycleCharges.Add(oCharge);
                        oEquipment.TempBaseAccruedThruDate = oCharge.BaseToDate.AddDays(-1);
                        if(oEquipment.CurrentBaseCycleCharges_Index != Consts.INDEX_INVALID)
                        {
                            oEquipment.CurrentBaseCycleCharges_AmountThatWillBeAccruedThisAccrualSession += oCharge.GetAmount(oCharge.DistCodeDetailTypeID, 2);
                        }
                    }

                }

                //////////////////////////////
                //METER GROUP BASE CYCLE CHARGES - SEPARATE ONES BASED ON THE METER GROUP BASED ON PERIODS
                /////////////////////////////////
                for (int m = 0; m < oAccrualContract.MeterGroups.Count; m++)
                {
                    CoSCBillingMeterGroup oMeterGroup = oAccrualContract.MeterGroups[m];
                    // Meter groups that bill a base amount get accrual charges split at the
                    // boundaries of their own base cycle charges. These charges carry a per-copy
                    // rate rather than an amount.
                    if(oMeterGroup.BillMeterGroupBaseAmount)
                    {
                        DateTime dtBaseChargeFromDate = oAccrualCycles[i].CycleFromDate;
                        DateTime dtBaseChargeToDate = oAccrualCycles[i].CycleToDate;
                        // Refreshes the covered-copies multiplier from the accrual and overage
                        // cycle lengths, and sets the group's accrual range to the full cycle;
                        // after the last cycle it holds that cycle's dates.
                        oMeterGroup.SetCoveredCopiesAccrualMultiplier(oAccrualContract.AccrualCycleMonths, oAccrualContract.AccrualCycleDays, oMeterGroup.OverageCycleMonths, oMeterGroup.OverageCycleDays);
                        oMeterGroup.AccrualBaseFromDate = oAccrualCycles[i].CycleFromDate;
                        oMeterGroup.AccrualBaseToDate = oAccrualCycles[i].CycleToDate;
                        bool oneTerminatedEquipmentWithNoVolumesToAccrue = false;

                        // For prorate and standard cycles, counts the meters whose equipment's
                        // accrual range, just set in the equipment section, overlaps the cycle;
                        // that section must therefore run first. Counting is per meter, so
                        // equipment with several meters counts several times. With no such meter
                        // the group is skipped for this cycle; if all of them end before the cycle
                        // end, a missing base cycle charge is accepted below.
                        if(oAccrualCycles[i].Type == CoSCBillingCycleCharge.enumType.ectProrate || oAccrualCycles[i].Type == CoSCBillingCycleCharge.enumType.ectStandard)
                        {
                            int equipmentCount = 0;   
                            int equipmentTerminatedPriorToRunDate = 0;
                            for(int k=0; k < oMeterGroup.Meters.Count; k++)
                            {
                                CoSCBillingMeter oMeter = new CoSCBillingMeter();
                                oMeter = oMeterGroup.Meters[k];
                                if(oMeter.BillingEquipment.AccrualBaseFromDate < dtBaseChargeToDate && oMeter.BillingEquipment.AccrualBaseToDate > dtBaseChargeFromDate)
                                {
                                    equipmentCount++;
                                    if(oMeter.BillingEquipment.EndDateEx < dtBaseChargeToDate)
                                    {
                                        equipmentTerminatedPriorToRunDate++;
                                    }
                                }
                            }
                            if(equipmentCount == 0)
                            {
                                dtBaseChargeFromDate = dtBaseChargeToDate;
                            }
                            else if(equipmentCount == equipmentTerminatedPriorToRunDate)
                            {
                                oneTerminatedEquipmentWithNoVolumesToAccrue = true;
                            }

                        }


                        // Each pass builds one meter group charge, cut to the contract term and at
                        // base cycle charge boundaries.
                        while(dtBaseChargeFromDate < dtBaseChargeToDate)
                        {
                            CoSCBillingMeterGroupBaseCycleCharge oMeterGroupBaseCharge = new CoSCBillingMeterGroupBaseCycleCharge();
                            // MasterCycleChargeDetailID is the 1-based position of the accrual
                            // cycle in oAccrualCycles.
                            oMeterGroupBaseCharge.MasterCycleChargeDetailID = i + 1;
                            oMeterGroupBaseCharge.CycleChargeDetailID = oMeterGroup.AccrualCycleCharges.Count + 1;
                            oMeterGroupBaseCharge.CycleType = oAccrualCycles[i].Type;

                            oMeterGroupBaseCharge.BaseFromDate = dtBaseChargeFromDate;
                            oMeterGroupBaseCharge.BaseToDate = dtBaseChargeToDate; 
                            oMeterGroupBaseCharge.NonAdjustedBaseFromDate = oAccrualCycles[i].CycleFromDate;
                            oMeterGroupBaseCharge.NonAdjustedBaseToDate = oAccrualCycles[i].CycleToDate;
                            // Clipping to contract start or expiry is recorded in
                            // BaseFromDateModified and BaseToDateModified; expiry also pulls the
                            // loop end in.
                            if(oAccrualContract.StartDateEx > oMeterGroupBaseCharge.BaseFromDate)
                            {
                                oMeterGroupBaseCharge.BaseFromDate = oAccrualContract.StartDateEx;
                                oMeterGroupBaseCharge.BaseFromDateModified = true;
                            }
                            else
                            {
                                oMeterGroupBaseCharge.BaseFromDate = dtBaseChargeFromDate;
                            }
                            if(oAccrualContract.ExpDateEx < dtBaseChargeToDate)
                            {
                                oMeterGroupBaseCharge.BaseToDate = oAccrualContract.ExpDateEx;
                                dtBaseChargeToDate = oAccrualContract.ExpDateEx;
                                oMeterGroupBaseCharge.BaseToDateModified = true;
                            }
                            else
                            {
                                oMeterGroupBaseCharge.BaseToDate = dtBaseChargeToDate;
                            }
                            // A charge starting after the cycle start is a split, taken for now as
                            // the cycle's last one. It is a clean split only if neither end was
                            // clipped to the contract term. A cut below revises these flags.
                            if(oMeterGroupBaseCharge.BaseFromDate > oAccrualCycles[i].CycleFromDate)
                            {
                                oMeterGroupBaseCharge.SplitCycleCharge = true;
                                oMeterGroupBaseCharge.LastSplitCycleChargeForThisMasterCycle = true;
                                oMeterGroupBaseCharge.IsACleanSplitForThisMasterCycle = !oMeterGroupBaseCharge.BaseFromDateModified && !oMeterGroupBaseCharge.BaseToDateModified;
                            }
                            dtBaseChargeFromDate = oMeterGroupBaseCharge.BaseToDate;

                            bool findMatch = false;
                            // With ProrateBillNowBase the scan is skipped, and the charge goes
                            // straight to the no-match handling.
                            if(!oAccrualContract.ProrateBillNowBase)
                            {  
                                // Same cursor scan as above, but a spanning match needs the base
                                // charge to end strictly after this charge's start. An unmatched
                                // base charge starting inside this charge cuts the charge at its
                                // start and ends the scan. The leading gap is then handled as a
                                // no-match charge, and the next pass starts at that base charge.
                                for(int k = oMeterGroup.NextBillingMeterGroupCycleChargeIndexToCheck; k < oMeterGroup.BaseCycleCharges.Count; k++)
                                {
                                    CoSCBillingMeterGroupBaseCycleCharge oBaseCharge = oMeterGroup.BaseCycleCharges[k];
                                    CoSCBillingMeterGroupBaseCycleCharge oBaseCharge_Next = new CoSCBillingMeterGroupBaseCycleCharge();
                                    if( oMeterGroup.BaseCycleCharges.Count > (k + 1) )
                                    {
                                        oBaseCharge_Next = oMeterGroup.BaseCycleCharges[k + 1];
                                        if(oBaseCharge_Next.BaseFromDate == oMeterGroupBaseCharge.BaseFromDate)
                                        {
                                            continue;
                                        }
                                    }

                                    bool foundMatch = false;
                                    if(oBaseCharge.BaseFromDate == oMeterGroupBaseCharge.BaseFromDate)
                                    {
                                        foundMatch = true;
                                    }
                                    else if(oBaseCharge.BaseFromDate <= oMeterGroupBaseCharge.BaseFromDate && oBaseCharge.BaseToDate > oMeterGroupBaseCharge.BaseFromDate)
                                    {
                                        foundMatch = true;
                                    }
                                    else 
                                    {
                                        if(oBaseCharge.BaseFromDate >= oMeterGroupBaseCharge.BaseFromDate && oBaseCharge.BaseFromDate < oMeterGroupBaseCharge.BaseToDate)
                                        {
                                            dtBaseChargeFromDate = oBaseCharge.BaseFromDate;
                                            oMeterGroupBaseCharge.BaseToDate = oBaseCharge.BaseFromDate;
                                            break;
                                        }
                                        else if(oBaseCharge.BaseFromDate > oMeterGroupBaseCharge.BaseToDate)
                                        {
                                            break;
                                        }
                                    }

                                    // On a match the per-copy rate is copied. If the next base
                                    // charge starts before the window end, the charge is cut there
                                    // and marked as a split that is not the cycle's last; the
                                    // cursor is left as it was. Otherwise the cursor moves past k
                                    // when the base charge is used up, or stays at k.
                                    if(foundMatch)
                                    {
                                        findMatch = true;
                                        oMeterGroupBaseCharge.NonAdjustedBaseRatePerCopy = oBaseCharge.NonAdjustedBaseRatePerCopy;
                                        if(oBaseCharge_Next.BaseFromDate != Basic.DateNull && oBaseCharge_Next.BaseFromDate < dtBaseChargeToDate)
                                        {
                                            dtBaseChargeFromDate = oBaseCharge_Next.BaseFromDate;
                                            oMeterGroupBaseCharge.BaseToDate = oBaseCharge_Next.BaseFromDate; 
                                            oMeterGroupBaseCharge.SplitCycleCharge = true;
                                            oMeterGroupBaseCharge.LastSplitCycleChargeForThisMasterCycle = false;
                                            oMeterGroupBaseCharge.IsACleanSplitForThisMasterCycle = !oMeterGroupBaseCharge.BaseFromDateModified && !oMeterGroupBaseCharge.BaseToDateModified;
                                            break;
                                        }
                                        else
                                        {
                                            if(oBaseCharge.BaseToDate <= oMeterGroupBaseCharge.BaseToDate)
                                            {
                                                if(oBaseCharge_Next.BaseFromDate == Basic.DateNull || oBaseCharge_Next.BaseToDate >= oMeterGroupBaseCharge.BaseToDate)
                                                {
                                                    oMeterGroup.NextBillingMeterGroupCycleChargeIndexToCheck = k + 1;
                                                    break;
                                                }
                                        
                                            }
                                            oMeterGroup.NextBillingMeterGroupCycleChargeIndexToCheck = k;
                                            break;
                                        }
                                    }
                                }
                            }
                            // Without a match, the charge is still accepted in three cases: the
                            // terminated contract clears unearned balances; the base is billed
                            // through exactly the day before expiry and accrued through at least
                            // that day; or every counted meter's equipment ended before the cycle
                            // end.
                            if(!findMatch)
                            {
                                if(oAccrualContract.ClearUnearnedBalances && oAccrualContract.Terminated != Basic.DateNull)
                                {
                                    findMatch = true;
                                }
                                else
                                {
                                    if(oAccrualContract.BaseBilledThruDate.AddDays(1) == oAccrualContract.ExpDateEx)
                                    {
                                        if(oAccrualContract.BaseAccruedThruDate.AddDays(1) >= oAccrualContract.ExpDateEx)
                                        {
                                            findMatch = true;
                                        }

                                    }

                                    if(!findMatch && oneTerminatedEquipmentWithNoVolumesToAccrue)
                                    {
                                        findMatch = true;
                                    }
                                }


                            }
                            // An unmatched charge with unearned balance left throws when it falls
                            // within the span of the group's base cycle charges, and also when
                            // that list is empty. One lying wholly before the first or after the
                            // last base charge is dropped without being added. Matched charges,
                            // and any charge when the temporary unearned balance is zero, are
                            // added with the share of the cycle they cover as ProratePercent.
                            if(!findMatch && oMeterGroup.TempUnearnedBalance != 0)
                            {
                                bool foundRealMatch = true;
                                if(oMeterGroup.BaseCycleCharges.Count > 0)
                                {
                                    if(oMeterGroup.BaseCycleCharges[0].BaseFromDate >= oMeterGroupBaseCharge.BaseToDate)
                                    {
                                        foundRealMatch = false;
                                    }
                                    else if(oMeterGroup.BaseCycleCharges[oMeterGroup.BaseCycleCharges.Count - 1].BaseToDate <= oMeterGroupBaseCharge.BaseFromDate)
                                    {
                                        foundRealMatch = false;
                                    }
                                }

                                if(foundRealMatch)
                                {
                                    throw new System.ApplicationException(oAccrualContract.ContractNumber + "; " + oMeterGroup.ContractMeterGroup + ": Matching Meter Group Base cycle charge not found for accruals");
                                }
                            }
                            else
                            {
                                oMeterGroupBaseCharge.ProratePercent = SC_CalcPercentOfCycle(oMeterGroupBaseCharge.BaseFromDate, oMeterGroupBaseCharge.BaseToDate, oAccrualCycles[i].CycleFromDate, oAccrualCycles[i].CycleToDate);
                                oMeterGroupBaseCharge.BaseRatePerCopy = oMeterGroupBaseCharge.NonAdjustedBaseRatePerCopy; // calculate the meter group level base price using the cycle charge
                                oMeterGroup.AccrualCycleCharges.Add(oMeterGroupBaseCharge);
                            }
                        }
                    }
                }
            }


            //////////////////////////////
            //FINAL CLEANUP AND TIDY UP
            /////////////////////////////

            SC_CalcBillingForContract_Phase2_CalcMeterGroupBaseRatesForContract(oAccrualContract, bPreviewMode, CoSCBillingBase.enumChargeType.enCharge);

            // Folds a small leftover of the contract's temporary unearned balance into the last
            // contract charge, when rates are not summed and accruals reach expiry. Example:
            // AccrualBaseAmount 1200.00 and a leftover of 0.03 give 0.0025%, under 1%, so both the
            // last charge and the total grow by 0.03. The leftover may have either sign; a zero
            // AccrualBaseAmount gives an infinite ratio and skips the adjustment.
            currency negativeBalanceToPostToBilledForLastDay = oAccrualContract.TempUnearnedBalance;

            if(!oAccrualContract.SumIndividualBaseRates && 
                negativeBalanceToPostToBilledForLastDay != 0 && 
                oAccrualContract.ExpDateEx == oAccrualContract.AccrualBaseToDate && 
                Math.Abs ((double)negativeBalanceToPostToBilledForLastDay/(double)oAccrualContract.AccrualBaseAmount) < .01
                ) 
            {
                oAccrualContract.AccrualCycleCharges[oAccrualContract.AccrualCycleCharges.Count - 1].BaseAmount = oAccrualContract.AccrualCycleCharges[oAccrualContract.AccrualCycleCharges.Count - 1].BaseAmount + negativeBalanceToPostToBilledForLastDay;
                oAccrualContract.AccrualBaseAmount = oAccrualContract.AccrualBaseAmount + negativeBalanceToPostToBilledForLastDay;

            }
            // BaseCyclesAccrued counts only standard cycles, while BillBaseCycles records whether
            // any cycle was given at all.
            oAccrualContract.BaseCyclesAccrued = 0;
            if(oAccrualCycles.Count > 0)
            {
                oAccrualContract.BillBaseCycles = true;
                for (int i = 0; i < oAccrualCycles.Count; i++)
                {
                    if(oAccrualCycles[i].Type == CoSCBillingCycleCharge.enumType.ectStandard)
                    {
                        oAccrualContract.BaseCyclesAccrued++;    
                    }
                }
            }
            else
            {
                oAccrualContract.BillBaseCycles = false;   
    
            }
        }

    }
}
