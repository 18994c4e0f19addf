/*
 * Builds the billing picture for one contract on one billing date. It first builds overage cycle
 * charges for the contract and its meter groups, then base cycle charges for the contract, its
 * equipment and its meter groups, and then misc charges and summary flags. The overage pass runs
 * first because the equipment flags it sets (such as ThisEquipmentIsOnAMeterGroupThatIsBillingNow)
 * and the contract overage window it builds are read by the base and equipment passes. Rate
 * schedule scans resume from Next...IndexToCheck indexes stored on the contract, its groups and
 * its equipment, so later cycles skip schedules that earlier ones consumed. iMode 1 measures
 * equipment against BaseBilledThruDate and iMode 2 against BaseAccruedThruDate, while bPreviewMode
 * leaves later overage cycle types unchanged.
 */
using System;
using System.Collections.Generic;
using DG.DB;
using DG.DB.Utils;
using DG.Exceptions;
using DG.Utils;
using Newtonsoft.Json;

namespace DG.EA.BL
{
	internal partial class SCBillings
	{
        /// <summary>
        /// Nothing is returned. Results land on oBillingContract, its meter groups, meters and
        /// equipment, and in the two cycle lists, whose Type values and membership can change. Each
        /// cycle's successor in a list is taken as the next cycle, so the lists are read as
        /// date-ordered. Totals such as BaseAmount and CoveredCopies are only added to, and the
        /// window dates are only widened, so their starting values carry into the results.
        /// </summary>
        public static void SC_CalcBillingForContract_Phase1(CoSCBillingContract oBillingContract, DateTime dtBillingDate, int iMode, CoCollection<CoSCBillingCycleCharge> oBaseCycles, bool bTryToBillBase, bool bDoBase, CoCollection<CoSCBillingCycleCharge> oOverageCycles, bool bTryToBillOverages, bool bDoOverages, bool bPreviewMode)
        {
            CoSCBillingEquipment oBillingEquipment = null;
            CoSCBillingContractBaseCycleCharge oContractBaseCharge = null;
            CoSCBillingEquipmentBaseCycleCharge oEquipmentBaseCharge = null;
            // Set whenever a misc charge is found that is not BillForPeriod or that uses Method 1.
            // Such charges are skipped in the per-cycle setup and are set up once at the end,
            // against the whole billed base or overage window.
            bool bHasDeferredMiscCharges = false;
            // Prorate-bill-now overages: a meter group may be billed now only if none of its
            // meters' equipment is still running past dtBillingDate without having been overage
            // billed through its end. A single disqualified meter excludes the whole group from
            // billing.
            if (oBillingContract.ProrateBillNowOverages)
            {
                for (int iGroup = 0; iGroup < oBillingContract.MeterGroups.Count; iGroup++)
                {
                    CoSCBillingMeterGroup oMeterGroup = oBillingContract.MeterGroups[iGroup];
                    int iDisqualifiedMeters = 0;
                    for (int iMeter = 0; iMeter < oMeterGroup.Meters.Count; iMeter++)
                    {
                        CoSCBillingMeter oMeter = oMeterGroup.Meters[iMeter];
                        // Thru dates are inclusive last days while end dates are exclusive, hence
                        // the AddDays(1). Example: OverageBilledThruDate 30 Jun with EndDateEx 1
                        // Jul gives true, and EndDateEx 2 Jul gives false. The per-meter loop
                        // further down computes the same flag again because this branch runs only
                        // for prorate-bill-now contracts.
                        oMeter.BillingEquipment.HasBeenOverageBilledThruItsEndDate = oMeter.BillingEquipment.EndDateEx <= oMeter.BillingEquipment.OverageBilledThruDate.AddDays(1);
                        // Equipment whose MaxEndDateEx lies after the billing date and that has
                        // not been overage billed through its end still has usage to come, so its
                        // group cannot be closed out on this invoice.
                        if (oMeter.BillingEquipment.MaxEndDateEx > dtBillingDate && !oMeter.BillingEquipment.HasBeenOverageBilledThruItsEndDate)
                        {
                            oMeter.BillingEquipment.DisqualifiedForOverageProrateBillNowInvoice = true;
                            iDisqualifiedMeters++;
                        }
                        oMeter = null;
                    }

                    // With zero disqualified meters the group becomes eligible. Otherwise the
                    // group is excluded, and every meter's equipment in it is flagged, so other
                    // groups that hold the same equipment are caught in the next pass.
                    if (iDisqualifiedMeters == 0)
                    {
                        oMeterGroup.ProrateBillNow = true;
                    }
                    else
                    {
                        oMeterGroup.ExcludeThisMeterGroupEntirelyFromBilling = true;
                        for (int iMeter = 0; iMeter < oMeterGroup.Meters.Count; iMeter++)
                        {
                            CoSCBillingMeter oMeter = oMeterGroup.Meters[iMeter];
                            oMeter.BillingEquipment.DisqualifiedForOverageProrateBillNowInvoice = true;
                            oMeter = null;
                        }
                    }

                    oMeterGroup = null;
                }

                // Second pass: the disqualification flag lives on the equipment, so a group that
                // qualified above can hold equipment that a later group flagged. Such a group
                // loses ProrateBillNow and is excluded, and the scan of that group stops at its
                // first flagged meter.
                for (int iGroup = 0; iGroup < oBillingContract.MeterGroups.Count; iGroup++)
                {
                    CoSCBillingMeterGroup oMeterGroup = oBillingContract.MeterGroups[iGroup];
                    if (oMeterGroup.ProrateBillNow)
                    {
                        for (int iMeter = 0; iMeter < oMeterGroup.Meters.Count; iMeter++)
                        {
                            CoSCBillingMeter oMeter = oMeterGroup.Meters[iMeter];
                            if (oMeter.BillingEquipment.DisqualifiedForOverageProrateBillNowInvoice)
                            {
                                oMeterGroup.ProrateBillNow = false;
                                oMeterGroup.ExcludeThisMeterGroupEntirelyFromBilling = true;
                                break;
                            }
                            oMeter = null;
                        }
                    }
                    oMeterGroup = null;
                }
            }

            // bRemoveExcludedCycles turns true once the loop meets an ectExludeMe cycle, which
            // triggers removal of excluded cycles after the loop. iStandardOverageCycles counts
            // standard cycles up to and including the current one, and the future-cycle
            // covered-copies rules below test it for zero.
            bool bRemoveExcludedCycles = false;
            int iStandardOverageCycles = 0;
            // Each pass builds one contract overage charge, plus one group overage charge for each
            // meter group that bills in this cycle. The loop can cut itself short, because a rate
            // schedule match retypes later cycles and the first ectExludeMe cycle ends the loop.
            for (int iOvgCycle = 0; iOvgCycle < oOverageCycles.Count; iOvgCycle++)
            {
                // Stops at the first excluded cycle, so neither it nor any cycle after it gets
                // charges. Example with four cycles, where a schedule matches on cycle 0 outside
                // preview: cycle 1 becomes ectFuture and is still processed, cycles 2 and 3 become
                // ectExludeMe, and the loop breaks on cycle 2.
                if (oOverageCycles[iOvgCycle].Type == CoSCBillingCycleCharge.enumType.ectExludeMe)
                {
                    bRemoveExcludedCycles = true;
                    break;
                }

                if (oOverageCycles[iOvgCycle].Type == CoSCBillingCycleCharge.enumType.ectStandard)
                {
                    iStandardOverageCycles++;
                }

                DateTime dtOvgCycleFrom = oOverageCycles[iOvgCycle].CycleFromDate;
                DateTime dtOvgCycleTo = oOverageCycles[iOvgCycle].CycleToDate;
                DateTime dtNextOvgCycleFrom = Basic.DateNull;
                DateTime dtNextOvgCycleTo = Basic.DateNull;

                // The next cycle's window feeds the covered-copies carry-forward below. When a
                // following entry exists its dates are used.
                if (iOvgCycle + 1 < oOverageCycles.Count)
                {
                    dtNextOvgCycleFrom = oOverageCycles[iOvgCycle + 1].CycleFromDate;
                    dtNextOvgCycleTo = oOverageCycles[iOvgCycle + 1].CycleToDate;
                }
                else
                {
                    // For the last entry, the current window goes by ref into GetNextCycleDates
                    // with a count of 1, anchored on OverageBillingStartDate. The dates left in
                    // the two variables serve as the next cycle.
                    dtNextOvgCycleFrom = oOverageCycles[iOvgCycle].CycleFromDate;
                    dtNextOvgCycleTo = oOverageCycles[iOvgCycle].CycleToDate;
                    oBillingContract.OverageBillingCycle.GetNextCycleDates(oBillingContract.OverageBillingStartDate, ref dtNextOvgCycleFrom, ref dtNextOvgCycleTo, 1);
                }

                // CycleChargeDetailID is the 1-based position in oOverageCycles, so it follows the
                // cycle index rather than a count of charges.
                CoSCBillingContractOverageCycleCharge oContractOvgCharge = new CoSCBillingContractOverageCycleCharge();
                oContractOvgCharge.CycleChargeDetailID = iOvgCycle + 1;
                oContractOvgCharge.CycleType = oOverageCycles[iOvgCycle].Type;
                // Clamps the charge start to the contract term: when the contract starts on or
                // after the cycle start, the charge begins at StartDateEx instead. The Modified
                // flag records the clamp and is copied to group charges built from this window.
                if (oBillingContract.StartDateEx >= dtOvgCycleFrom)
                {
                    oContractOvgCharge.OverageFromDate = oBillingContract.StartDateEx;
                    oContractOvgCharge.OverageFromDateModified = true;
                }
                else
                {
                    oContractOvgCharge.OverageFromDate = dtOvgCycleFrom;
                }

                // The end is clamped the same way: a contract that expires before the cycle end
                // ends the charge at ExpDateEx.
                if (oBillingContract.ExpDateEx < dtOvgCycleTo)
                {
                    oContractOvgCharge.OverageToDate = oBillingContract.ExpDateEx;
                    oContractOvgCharge.OverageToDateModified = true;
                }
                else
                {
                    oContractOvgCharge.OverageToDate = dtOvgCycleTo;
                }

                // Contract-level overage rate schedules are scanned only for standard cycles
                // outside prorate-bill-now. The scan starts at NextOvgRateScheduleIndexToCheck, so
                // schedules consumed by earlier cycles are not matched again, and it stops at the
                // first match.
                if (!oBillingContract.ProrateBillNowOverages && oOverageCycles[iOvgCycle].Type == CoSCBillingCycleCharge.enumType.ectStandard)
                {
                    for (int iSchedule = oBillingContract.NextOvgRateScheduleIndexToCheck; iSchedule < oBillingContract.OverageRateSchedules.Count; iSchedule++)
                    {
                        bool bScheduleMatches = false;
                        int iDaysDiff = 0;
                        CoSCContractRateSchedule oSchedule = oBillingContract.OverageRateSchedules[iSchedule];
                        // oNextSchedule starts as a fresh object and is replaced by the following
                        // schedule when one exists. Its BeginDate decides whether a next increase
                        // date is recorded or cleared.
                        CoSCContractRateSchedule oNextSchedule = new CoSCContractRateSchedule();
                        if (oBillingContract.OverageRateSchedules.Count > iSchedule + 1)
                        {
                            oNextSchedule = oBillingContract.OverageRateSchedules[iSchedule + 1];
                        }

                        // A schedule matches when its BeginDate lies within 3 days of the charge's
                        // OverageToDate on either side, with TotalDays truncated by the int cast.
                        // Example: OverageToDate 1 Mar and BeginDate 3 Mar give 2, a match;
                        // BeginDate 5 Mar gives 4, no match. Unlike the group-level scan, a
                        // far-off schedule does not end this scan.
                        iDaysDiff = (int)oSchedule.BeginDate.Subtract(oContractOvgCharge.OverageToDate).TotalDays;
                        if (Math.Abs(iDaysDiff) <= 3)
                        {
                            bScheduleMatches = true;
                        }

                        // On a match, the schedule's method, increase value and rounding go to
                        // both this charge and the contract. The following schedule, if any,
                        // supplies the contract's next increase date and detail ID.
                        if (bScheduleMatches)
                        {
                            oContractOvgCharge.NextOvgMethod = oSchedule.Method;
                            oContractOvgCharge.NextOvgCycleMethod = oSchedule.CycleMethod;
                            oContractOvgCharge.NextOvgRateIncreaseValue = oSchedule.RateIncreaseValue;
                            oContractOvgCharge.NextOvgRoundNoDigits = oSchedule.RoundNoDigits;
                            oBillingContract.NextOvgMethod = oSchedule.Method;
                            oBillingContract.NextOvgRateIncreaseValue = oSchedule.RateIncreaseValue;
                            oBillingContract.NextOvgRoundNoDigits = oSchedule.RoundNoDigits;
                            if (oNextSchedule.BeginDate != Basic.DateNull)
                            {
                                oBillingContract.NextOvgIncreaseDate = oNextSchedule.BeginDate;
                                oBillingContract.NextOvgScheduleDetailID = oNextSchedule.DetailID;
                            }
                            else if (oNextSchedule.BeginDate == Basic.DateNull)
                            {
                                oBillingContract.NextOvgIncreaseDate = Basic.DateNull;
                                oBillingContract.NextOvgScheduleDetailID = 0;
                            }
                            // Outside preview mode, a match cuts off the remaining cycles: the
                            // next cycle becomes ectFuture and every later one becomes
                            // ectExludeMe. The loop then processes one future cycle, stops, and
                            // the rest are removed. Preview mode leaves the caller's cycle types
                            // untouched.
                            if (bPreviewMode == false)
                            {
                                for (int iLaterCycle = iOvgCycle + 1; iLaterCycle < oOverageCycles.Count; iLaterCycle++)
                                {
                                    if (iLaterCycle == 1 + iOvgCycle)
                                    {
                                        oOverageCycles[iLaterCycle].Type = CoSCBillingCycleCharge.enumType.ectFuture;
                                    }
                                    else
                                    {
                                        oOverageCycles[iLaterCycle].Type = CoSCBillingCycleCharge.enumType.ectExludeMe;
                                    }
                                }
                            }
                            // Saves the resume point just past the matched schedule before leaving
                            // the scan.
                            oBillingContract.NextOvgRateScheduleIndexToCheck = iSchedule + 1;
                            break;
                        }

                        oSchedule = null;
                    }
                }

                // For each meter group, decides whether it gets a charge for this overage cycle
                // and, if so, builds that charge from its meters.
                for (int iGroup = 0; iGroup < oBillingContract.MeterGroups.Count; iGroup++)
                {
                    bool bBillMeterGroup = true;
                    CoSCBillingMeterGroup oMeterGroup = oBillingContract.MeterGroups[iGroup];
                    // Under prorate-bill-now, only groups that qualified at the top of the method
                    // are billed; all others are skipped for every cycle.
                    if (oBillingContract.ProrateBillNowOverages && !oMeterGroup.ProrateBillNow)
                    {
                        bBillMeterGroup = false;
                    }
                    else if (oMeterGroup.OverageBillingCycleID != Basic.IDNull)
                    {
                        // A group with its own overage billing cycle bills only when its next
                        // billing date, capped as below, falls on or before this contract charge's
                        // OverageToDate. Example: a group next billing date of 1 Apr against a
                        // charge ending 1 Mar gives no charge now, and the cycle ending 1 Apr
                        // bills it.
                        bBillMeterGroup = false;
                        // The group's next billing date is first capped at the contract's
                        // ExpDateEx.
                        DateTime dtGroupNextBillingDate = oMeterGroup.TempOverageNextBillingDate;
                        if (dtGroupNextBillingDate > oBillingContract.ExpDateEx)
                        {
                            dtGroupNextBillingDate = oBillingContract.ExpDateEx;
                        }

                        // The date is then pulled back to MaxEquipmentEndDate when it runs past
                        // both that date and the group's last billing date, so a group whose
                        // equipment ended early can bill at that end date.
                        if (dtGroupNextBillingDate > oMeterGroup.MaxEquipmentEndDate && dtGroupNextBillingDate > oMeterGroup.TempOverageLastBillingDate)
                        {
                            dtGroupNextBillingDate = oMeterGroup.MaxEquipmentEndDate;
                        }

                        if (dtGroupNextBillingDate <= oContractOvgCharge.OverageToDate)
                        {
                            bBillMeterGroup = true;
                        }

                        if (!bBillMeterGroup)
                        {
                            // A group that is not billed in this cycle has CoveredCopies reset to
                            // the non-adjusted value for standard and prorate cycles.
                            if (oOverageCycles[iOvgCycle].Type == CoSCBillingCycleCharge.enumType.ectStandard || oOverageCycles[iOvgCycle].Type == CoSCBillingCycleCharge.enumType.ectProrate)
                            {
                                oMeterGroup.CoveredCopies = oMeterGroup.NonAdjustedCoveredCopies;
                            }
                            else if (oOverageCycles[iOvgCycle].Type == CoSCBillingCycleCharge.enumType.ectFuture && iStandardOverageCycles == 0 && oMeterGroup.CoveredCopies == 0.0)
                            {
                                // On a future cycle, the reset happens only when no standard cycle
                                // has been seen yet and nothing has been accumulated.
                                oMeterGroup.CoveredCopies = oMeterGroup.NonAdjustedCoveredCopies;
                            }
                        }
                    }

                    if (bBillMeterGroup)
                    {
                        CoSCBillingMeterGroupOverageCycleCharge oGroupOvgCharge = new CoSCBillingMeterGroupOverageCycleCharge();
                        CoSCBillingCycle oOvgBillingCycle = null;
                        DateTime dtGroupCycleFrom = oOverageCycles[iOvgCycle].CycleFromDate;
                        DateTime dtGroupCycleTo = oOverageCycles[iOvgCycle].CycleToDate;
                        // The group charge ID counts the group's existing overage charges, so it
                        // is 1-based per group rather than per cycle.
                        oGroupOvgCharge.CycleChargeDetailID = oMeterGroup.OverageCycleCharges.Count + 1;
                        oGroupOvgCharge.CycleType = oOverageCycles[iOvgCycle].Type;

                        // Own-cycle groups take their window from TempOverageLastBillingDate to
                        // TempOverageNextBillingDate and keep those as the non-adjusted dates. The
                        // adjusted dates are clamped to the contract term in the same way as the
                        // contract charge.
                        if (oMeterGroup.OverageBillingCycleID != Basic.IDNull)
                        {
                            oOvgBillingCycle = oMeterGroup.OverageBillingCycle;
                            dtGroupCycleFrom = oMeterGroup.TempOverageLastBillingDate;
                            dtGroupCycleTo = oMeterGroup.TempOverageNextBillingDate;
                            oGroupOvgCharge.OverageFromDate = oMeterGroup.TempOverageLastBillingDate;
                            oGroupOvgCharge.OverageToDate = oMeterGroup.TempOverageNextBillingDate;
                            oGroupOvgCharge.NonAdjustedOverageFromDate = oGroupOvgCharge.OverageFromDate;
                            oGroupOvgCharge.NonAdjustedOverageToDate = oGroupOvgCharge.OverageToDate;
                            if (oBillingContract.StartDateEx >= oGroupOvgCharge.OverageFromDate)
                            {
                                oGroupOvgCharge.OverageFromDate = oBillingContract.StartDateEx;
                                oGroupOvgCharge.OverageFromDateModified = true;
                            }

                            if (oBillingContract.ExpDateEx < oGroupOvgCharge.OverageToDate)
                            {
                                oGroupOvgCharge.OverageToDate = oBillingContract.ExpDateEx;
                                oGroupOvgCharge.OverageToDateModified = true;
                            }

                            // The group's temp dates go in by ref with a count of 1, so whatever
                            // GetNextCycleDates leaves in them is the window that the billing
                            // check above reads on the next overage cycle. The anchor is the
                            // DateCoalesce of OverageBillingStartDate and
                            // NonAdjustedOverageLastBillingDate.
                            oMeterGroup.OverageBillingCycle.GetNextCycleDates(Basic.DateCoalesce(new DateTime[] { oBillingContract.OverageBillingStartDate, oBillingContract.NonAdjustedOverageLastBillingDate }), ref oMeterGroup.TempOverageLastBillingDate, ref oMeterGroup.TempOverageNextBillingDate, 1);
                        }
                        else
                        {
                            // Groups without their own cycle reuse the contract charge's clamped
                            // dates and Modified flags, and take the raw cycle dates as their
                            // non-adjusted dates.
                            oOvgBillingCycle = oBillingContract.OverageBillingCycle;
                            dtGroupCycleFrom = dtOvgCycleFrom;
                            dtGroupCycleTo = dtOvgCycleTo;
                            oGroupOvgCharge.OverageFromDate = oContractOvgCharge.OverageFromDate;
                            oGroupOvgCharge.OverageToDate = oContractOvgCharge.OverageToDate;
                            oGroupOvgCharge.NonAdjustedOverageFromDate = oOverageCycles[iOvgCycle].CycleFromDate;
                            oGroupOvgCharge.NonAdjustedOverageToDate = oOverageCycles[iOvgCycle].CycleToDate;
                            oGroupOvgCharge.OverageFromDateModified = oContractOvgCharge.OverageFromDateModified;
                            oGroupOvgCharge.OverageToDateModified = oContractOvgCharge.OverageToDateModified;
                        }

                        // Only standard and prorate cycles extend the group's overall overage
                        // window, and only standard ones count toward the group's
                        // OverageCyclesBilled.
                        if (oOverageCycles[iOvgCycle].Type == CoSCBillingCycleCharge.enumType.ectStandard || oOverageCycles[iOvgCycle].Type == CoSCBillingCycleCharge.enumType.ectProrate)
                        {
                            if (oOverageCycles[iOvgCycle].Type == CoSCBillingCycleCharge.enumType.ectStandard)
                            {
                                oMeterGroup.OverageCyclesBilled = oMeterGroup.OverageCyclesBilled + 1;
                            }

                            // The window start is set once, from the first billed charge, and the
                            // end only ever moves later.
                            if (oMeterGroup.OverageFromDate == Basic.DateNull)
                            {
                                oMeterGroup.OverageFromDate = oGroupOvgCharge.OverageFromDate;
                            }
                            if (oMeterGroup.OverageToDate < oGroupOvgCharge.OverageToDate)
                            {
                                oMeterGroup.OverageToDate = oGroupOvgCharge.OverageToDate;
                            }
                        }

                        // The starting covered copies carry over from the group's previous overage
                        // charge when one exists (Count - 1 equals INDEX_INVALID when the list is
                        // empty). Otherwise they come from the group's NonAdjustedCoveredCopies.
                        int iLastOvgCharge = oMeterGroup.OverageCycleCharges.Count - 1;
                        if (iLastOvgCharge != Consts.INDEX_INVALID)
                        {
                            oGroupOvgCharge.NonAdjustedCoveredCopies = oMeterGroup.OverageCycleCharges[iLastOvgCharge].NonAdjustedCoveredCopies;
                        }
                        else
                        {
                            oGroupOvgCharge.NonAdjustedCoveredCopies = oMeterGroup.NonAdjustedCoveredCopies;
                        }

                        // A pending change in covered copies takes effect when its date falls
                        // within [OverageFromDate, OverageToDate) of this charge.
                        if (oMeterGroup.NextCoveredCopiesDate != Basic.DateNull && oMeterGroup.NextCoveredCopiesDate >= oGroupOvgCharge.OverageFromDate && oMeterGroup.NextCoveredCopiesDate < oGroupOvgCharge.OverageToDate)
                        {
                            oGroupOvgCharge.NonAdjustedCoveredCopies = oMeterGroup.NextCoveredCopies;
                        }

                        // CoveredCopies starts from the non-adjusted value and is then prorated
                        // and adjusted below. The non-adjusted value stays untouched, because the
                        // group's next charge inherits it.
                        oGroupOvgCharge.CoveredCopies = oGroupOvgCharge.NonAdjustedCoveredCopies;
                        // Called with the contract's base cycle length and the group's overage
                        // cycle length before any covered copies are prorated.
                        oMeterGroup.SetCoveredCopiesBaseMultiplier(oBillingContract.BaseCycleMonths, oBillingContract.BaseCycleDays, oMeterGroup.OverageCycleMonths, oMeterGroup.OverageCycleDays);
                        // Accumulators filled by the meter loop. CalculateProratedCoveredCopies
                        // adds into the first three by ref. The next-cycle sums collect the
                        // covered copies of meters that start or end in the next cycle, and the
                        // two dates track the span of meters still to be billed.
                        double dFullPeriodAdjustments = 0.0;
                        double dProratedStartCopies = 0.0;
                        double dProratedEndCopies = 0.0;
                        double dNextCycleStartCopies = 0.0;
                        double dNextCycleEndCopies = 0.0;
                        DateTime dtMinStartDate = Basic.DateNull;
                        DateTime dtMaxEndDate = Basic.DateNull;

                        // Visits every meter in the group, not only those that join the charge,
                        // because the next-cycle sums, the date span and the equipment flags cover
                        // all of them.
                        for (int iMeter = 0; iMeter < oMeterGroup.Meters.Count; iMeter++)
                        {
                            CoSCBillingMeter oMeter = oMeterGroup.Meters[iMeter];

                            // Computed again here because the prorate-bill-now block that also
                            // sets this flag does not always run, and the check just below reads
                            // it.
                            oMeter.BillingEquipment.HasBeenOverageBilledThruItsEndDate = oMeter.BillingEquipment.EndDateEx <= oMeter.BillingEquipment.OverageBilledThruDate.AddDays(1);
                            // A meter joins the charge when its equipment overlaps the
                            // non-adjusted charge window and it either still has unbilled overage
                            // time or iMode is 2, which ignores the billed-thru check.
                            if (oMeter.BillingEquipment.MinStartDateEx < oGroupOvgCharge.NonAdjustedOverageToDate && oMeter.BillingEquipment.MaxEndDateEx > oGroupOvgCharge.NonAdjustedOverageFromDate && (!oMeter.BillingEquipment.HasBeenOverageBilledThruItsEndDate || iMode == 2))
                            {
                                // Receives both the cycle window and the adjusted charge window,
                                // along with the equipment's start, end and bill dates. Its
                                // results accumulate by ref across the meters.
                                oMeter.CalculateProratedCoveredCopies(oOvgBillingCycle, dtGroupCycleFrom, dtGroupCycleTo, oGroupOvgCharge.OverageFromDate, oGroupOvgCharge.OverageToDate, oBillingContract.OverageBillingStartDate, oMeter.BillingEquipment.StartDateEx, oMeter.BillingEquipment.EndDateEx, oMeter.BillingEquipment.BillStartDate, oMeter.BillingEquipment.BillEndDate, ref dFullPeriodAdjustments, ref dProratedStartCopies, ref dProratedEndCopies);
                                if (oOverageCycles[iOvgCycle].Type == CoSCBillingCycleCharge.enumType.ectStandard || oOverageCycles[iOvgCycle].Type == CoSCBillingCycleCharge.enumType.ectProrate)
                                {
                                    // For standard and prorate cycles, the meter's overage window
                                    // starts at the equipment start when the equipment begins
                                    // inside the charge. Otherwise it takes the charge start, and
                                    // only when the meter has no start yet.
                                    if (oMeter.BillingEquipment.StartDateEx >= oGroupOvgCharge.OverageFromDate)
                                    {
                                        oMeter.OverageFromDate = oMeter.BillingEquipment.StartDateEx;
                                    }
                                    else if (oMeter.OverageFromDate == Basic.DateNull)
                                    {
                                        oMeter.OverageFromDate = oGroupOvgCharge.OverageFromDate;
                                    }

                                    // The meter's window ends at the equipment end when the
                                    // equipment ends before the charge does. Otherwise it extends
                                    // to the charge end whenever that is later.
                                    if (oMeter.BillingEquipment.EndDateEx < oGroupOvgCharge.OverageToDate)
                                    {
                                        oMeter.OverageToDate = oMeter.BillingEquipment.EndDateEx;
                                    }
                                    else if (oMeter.OverageToDate < oGroupOvgCharge.OverageToDate)
                                    {
                                        oMeter.OverageToDate = oGroupOvgCharge.OverageToDate;
                                    }
                                }

                                // Meters added here are the ones this group charge covers.
                                oGroupOvgCharge.Meters.Add(oMeter);
                            }

                            // A meter whose bill start falls within [next from, next to) adds its
                            // StartCoveredCopies. Otherwise, a meter whose bill end falls strictly
                            // inside (next from, next to) adds its EndCoveredCopies. These sums
                            // adjust the group's NextCoveredCopies below.
                            if (oMeter.BillingEquipment.BillStartDate != Basic.DateNull && oMeter.BillingEquipment.BillStartDate < dtNextOvgCycleTo && oMeter.BillingEquipment.BillStartDate >= dtNextOvgCycleFrom)
                            {
                                dNextCycleStartCopies += oMeter.StartCoveredCopies;
                            }
                            else if (oMeter.BillingEquipment.BillEndDate != Basic.DateNull && oMeter.BillingEquipment.BillEndDate < dtNextOvgCycleTo && oMeter.BillingEquipment.BillEndDate > dtNextOvgCycleFrom)
                            {
                                dNextCycleEndCopies += oMeter.EndCoveredCopies;
                            }

                            // Only meters still to be billed, or every meter in iMode 2, widen the
                            // min-start and max-end span. A DateNull in dtMinStartDate marks the
                            // first meter seen.
                            if (!oMeter.BillingEquipment.HasBeenOverageBilledThruItsEndDate || iMode == 2)
                            {
                                if (dtMinStartDate > oMeter.BillingEquipment.MinStartDateEx || dtMinStartDate == Basic.DateNull)
                                {
                                    dtMinStartDate = oMeter.BillingEquipment.MinStartDateEx;
                                }

                                if (dtMaxEndDate < oMeter.BillingEquipment.MaxEndDateEx)
                                {
                                    dtMaxEndDate = oMeter.BillingEquipment.MaxEndDateEx;
                                }

                                // Equipment that overlaps the group cycle on a standard or prorate
                                // cycle is flagged as billing now. The equipment overage-window
                                // code later in the base pass reads this flag.
                                if ((oOverageCycles[iOvgCycle].Type == CoSCBillingCycleCharge.enumType.ectStandard || oOverageCycles[iOvgCycle].Type == CoSCBillingCycleCharge.enumType.ectProrate) && oMeter.BillingEquipment.MinStartDateEx < dtGroupCycleTo && oMeter.BillingEquipment.MaxEndDateEx > dtGroupCycleFrom)
                                {
                                    oMeter.BillingEquipment.ThisEquipmentIsOnAMeterGroupThatIsBillingNow = true;
                                }
                                else if (!oBillingContract.ProrateBillNowOverages && oOverageCycles[iOvgCycle].Type == CoSCBillingCycleCharge.enumType.ectFuture && oMeter.BillingEquipment.MaxEndDate > dtGroupCycleFrom && oMeter.BillingEquipment.MaxEndDate <= dtGroupCycleTo && oMeter.BillingEquipment.MaxEndDate <= oBillingContract.NonAdjustedBaseLastBillingDate && oMeter.BillingEquipment.BaseBilledThruDate.AddDays(1.0) == oMeter.BillingEquipment.BillEndDate)
                                {
                                    // On a future cycle outside prorate-bill-now, the flag is set
                                    // for equipment that meets all of these: its MaxEndDate falls
                                    // within this cycle and no later than
                                    // NonAdjustedBaseLastBillingDate, and base billing reached
                                    // exactly its bill end.
                                    oMeter.BillingEquipment.ThisEquipmentHasBeenRemovedButIsStillPartOfCurrentOveragePeriod = true;
                                }
                            }

                            oMeter = null;
                        }

                        // The group charge is finished and added only when the tracked meter span
                        // overlaps the group cycle. Otherwise this cycle leaves no charge on the
                        // group.
                        if (dtMinStartDate < dtGroupCycleTo && dtMaxEndDate > dtGroupCycleFrom)
                        {
                            double dPercentOfCycle = 0.0;
                            DateTime dtProrateToDate = oGroupOvgCharge.OverageToDate;
                            // When BaseArrears is false, base billing ran past expiry without any
                            // credit and this charge was cut short of the cycle end, covered
                            // copies are prorated to the full cycle end instead.
                            if (!oBillingContract.BaseArrears)
                            {
                                // The extension applies only when base was billed exactly to
                                // NonAdjustedBaseLastBillingDate.
                                if (oBillingContract.BaseBilledThruDate.AddDays(1.0) > oBillingContract.ExpDateEx && !oBillingContract.IssueCredit && !oBillingContract.IssueCreditEnabled && oGroupOvgCharge.OverageToDate < dtGroupCycleTo)
                                {
                                    if (oBillingContract.BaseBilledThruDate.AddDays(1.0) == oBillingContract.NonAdjustedBaseLastBillingDate)
                                    {
                                        dtProrateToDate = dtGroupCycleTo;
                                    }
                                }
                            }

                            // Month-based overage cycles (OverageCycleDays zero) use
                            // CalcBaseProratedPercent with the billing cycle's month count and
                            // btMonth. Cycles with days use SC_CalcPercentOfCycle over the charge
                            // and cycle dates.
                            if (oBillingContract.OverageCycleDays == 0)
                            {
                                bool bProrated = false;
                                dPercentOfCycle = CalcBaseProratedPercent(oGroupOvgCharge.OverageFromDate, dtProrateToDate, dtGroupCycleFrom, dtGroupCycleTo, oBillingContract.OverageBillingStartDate, oOvgBillingCycle.NumberOfMonths(), oOvgBillingCycle.Days, oOvgBillingCycle.NumberOfMonths(), CoSCContract.enumBaseRatePeriodType.btMonth, out bProrated, false);
                            }
                            else
                            {
                                dPercentOfCycle = SC_CalcPercentOfCycle(oGroupOvgCharge.OverageFromDate, dtProrateToDate, dtGroupCycleFrom, dtGroupCycleTo);
                            }

                            // By operator precedence, this runs for cycles that are neither future
                            // nor prorate in any mode, and for every cycle type when iMode is not
                            // 1.
                            if (oGroupOvgCharge.CycleType != CoSCBillingCycleCharge.enumType.ectFuture && oGroupOvgCharge.CycleType != CoSCBillingCycleCharge.enumType.ectProrate || iMode != 1)
                            {
                                // When the group's next covered copies are not yet dated to the
                                // next cycle's start, and no later non-adjusted change is pending,
                                // this charge's covered copies become the next cycle's and are
                                // dated to its start.
                                if (oMeterGroup.NextCoveredCopiesDate != dtNextOvgCycleFrom)
                                {
                                    if (oMeterGroup.NonAdjustedNextCoveredCopiesDate == Basic.DateNull || oMeterGroup.NonAdjustedNextCoveredCopiesDate < dtNextOvgCycleFrom)
                                    {
                                        oMeterGroup.NextCoveredCopies = oGroupOvgCharge.CoveredCopies;
                                        oMeterGroup.NextCoveredCopiesDate = dtNextOvgCycleFrom;
                                    }
                                }
                                // The next-cycle start and end adjustments are then applied.
                                // Example: 1000, plus 200 for meters starting, minus 50 for meters
                                // ending, gives 1150.
                                oMeterGroup.NextCoveredCopies = oMeterGroup.NextCoveredCopies + (dNextCycleStartCopies - dNextCycleEndCopies);
                            }

                            // The raw next-cycle adjustments are also stored on the charge.
                            oGroupOvgCharge.ProratedStartCoveredCopiesAdjustmentForNextCycle = dNextCycleStartCopies;
                            oGroupOvgCharge.ProratedEndCoveredCopiesAdjustmentForNextCycle = dNextCycleEndCopies;

                            // Covered copies = round((base - full-period adjustments) * percent of
                            // cycle) + prorated start copies + prorated end copies.
                            oGroupOvgCharge.CoveredCopies -= dFullPeriodAdjustments;
                            oGroupOvgCharge.CoveredCopyFullPeriodAdjustments = dFullPeriodAdjustments;
                            // Example: 1000 base, 200 of adjustments, 0.5 of the cycle, and 30 and
                            // 20 prorated copies give round(400) + 50 = 450. Math.Round without a
                            // mode rounds midpoints to the even number.
                            oGroupOvgCharge.CoveredCopies = Math.Round(oGroupOvgCharge.CoveredCopies * dPercentOfCycle, 0);
                            oGroupOvgCharge.CoveredCopies += dProratedStartCopies + dProratedEndCopies;
                            // Standard cycles, and prorate cycles of a prorate-bill-now group, add
                            // into the group's covered copies and can advance the overage rate
                            // schedules. Future cycles only seed the group, and only when nothing
                            // has been accumulated yet.
                            if (oOverageCycles[iOvgCycle].Type == CoSCBillingCycleCharge.enumType.ectStandard || (oMeterGroup.ProrateBillNow && oOverageCycles[iOvgCycle].Type == CoSCBillingCycleCharge.enumType.ectProrate))
                            {
                                DateTime dtGroupOvgNextBillingDate;
                                // The group's own non-adjusted next overage billing date takes
                                // precedence over the contract's when it is set.
                                if (oMeterGroup.NonAdjustedOverageNextBillingDate != Basic.DateNull)
                                {
                                    dtGroupOvgNextBillingDate = oMeterGroup.NonAdjustedOverageNextBillingDate;
                                }
                                else
                                {
                                    dtGroupOvgNextBillingDate = oBillingContract.NonAdjustedOverageNextBillingDate;
                                }

                                // When the group bills a base amount, this charge ends on that
                                // next billing date, base has been billed at least that far, and
                                // no meter was prorated, the covered copies come from
                                // TempBilledCoveredCopiesBalance instead of the prorated figure.
                                if (oMeterGroup.BillMeterGroupBaseAmount && dtGroupOvgNextBillingDate == oContractOvgCharge.OverageToDate && oBillingContract.NonAdjustedBaseLastBillingDate >= dtGroupOvgNextBillingDate && dProratedStartCopies == 0.0 && dProratedEndCopies == 0.0)
                                {
                                    // The whole balance is used when the base last billing date
                                    // equals the overage next billing date, or when base is billed
                                    // through the day before expiry and the contract overage
                                    // window ends at expiry.
                                    if (oBillingContract.NonAdjustedBaseLastBillingDate == oBillingContract.NonAdjustedOverageNextBillingDate || (oBillingContract.BaseBilledThruDate == oBillingContract.ExpDateEx.AddDays(-1.0) && oBillingContract.OverageToDate == oBillingContract.ExpDateEx))
                                    {
                                        oGroupOvgCharge.CoveredCopies = oMeterGroup.TempBilledCoveredCopiesBalance;
                                    }
                                    else if (oBillingContract.NonAdjustedBaseLastBillingDate > oBillingContract.NonAdjustedOverageNextBillingDate)
                                    {
                                        // When base billing runs ahead of the overage date, the
                                        // query sums covered copies already billed on base cycle
                                        // charges from that date on, over non-void billing
                                        // contracts for this contract meter group. The sum is
                                        // subtracted from the balance. Values go in as parameters
                                        // through addInt and addDate.
                                        SQLString sQLString = new SQLString();
                                        Results results = null;
                                        sQLString.Append("SELECT bmg.ContractMeterGroupID, SUM(bcc.BilledCoveredCopies) [SumBilledCoveredCopies] ");
                                        sQLString.Append(" FROM SCBillingMeterGroupBaseCycleCharges bcc ");
                                        sQLString.Append(" INNER JOIN SCBillingMeterGroups bmg ON bmg.BillingMeterGroupID = bcc.BillingMeterGroupID ");
                                        sQLString.Append(" INNER JOIN SCBillingContracts bc ON bc.InvoiceID = bmg.InvoiceID AND bc.ContractDetailID = bmg.ContractDetailID ");
                                        sQLString.Append(" WHERE bc.Void = 0 AND bmg.ContractMeterGroupID = [@ContractMeterGroupID] AND bcc.BaseFromDate >= [@BaseFromDate] ");
                                        sQLString.Append(" GROUP BY bmg.ContractMeterGroupID");
                                        sQLString.addInt("@ContractMeterGroupID", oMeterGroup.ContractMeterGroupID);
                                        sQLString.addDate("@BaseFromDate", oBillingContract.NonAdjustedOverageNextBillingDate);
                                        // If the query does not succeed, the charge keeps the
                                        // prorated covered copies computed above.
                                        if (Connection.ExecuteSQLStringWithRs(sQLString, out results))
                                        {
                                            double dSumBilledCoveredCopies = 0.0;
                                            dSumBilledCoveredCopies = results.FieldValueDouble("SumBilledCoveredCopies");
                                            oGroupOvgCharge.CoveredCopies = oMeterGroup.TempBilledCoveredCopiesBalance - dSumBilledCoveredCopies;
                                        }

                                        // The results are closed after either outcome.
                                        Connection.CloseResults(results);
                                    }
                                }

                                // Adds into the group total, which becomes UsedCoveredCopies at
                                // the end when overages are billed.
                                oMeterGroup.CoveredCopies += oGroupOvgCharge.CoveredCopies;
                                // Group-level overage rate schedules are skipped for
                                // prorate-bill-now-base contracts.
                                if (!oBillingContract.ProrateBillNowBase)
                                {
                                    CoCollection<CoSCContractRateSchedule> oSchedules = new CoCollection<CoSCContractRateSchedule>();
                                    bool bGroupSchedules = false;
                                    // The group's own schedule list is used when it has a pending
                                    // next schedule that reaches at least this contract charge's
                                    // end; otherwise the contract's list is used. Either way, the
                                    // scan resumes from the group's
                                    // NextOvgRateScheduleIndexToCheck.
                                    if (oMeterGroup.NextOvgScheduleDetailID != Basic.IDNull && oMeterGroup.MaxOvgScheduleDate >= oContractOvgCharge.OverageToDate)
                                    {
                                        oSchedules = oMeterGroup.OvgRateSchedules;
                                        bGroupSchedules = true;
                                    }
                                    else
                                    {
                                        oSchedules = oBillingContract.OverageRateSchedules;
                                    }

                                    // Stops at the first match, or at the first schedule beginning
                                    // more than 3 days after the charge end, so the scan treats
                                    // the list as date-ordered.
                                    for (int iSchedule = oMeterGroup.NextOvgRateScheduleIndexToCheck; iSchedule < oSchedules.Count; iSchedule++)
                                    {
                                        CoSCContractRateSchedule oSchedule = oSchedules[iSchedule];
                                        CoSCContractRateSchedule oNextSchedule = new CoSCContractRateSchedule();
                                        // A following schedule is looked up only in the group's
                                        // own list. With the contract list, oNextSchedule stays a
                                        // fresh object and the group's next increase fields are
                                        // left alone.
                                        if (bGroupSchedules && oSchedules.Count > iSchedule + 1)
                                        {
                                            oNextSchedule = oSchedules[iSchedule + 1];
                                        }

                                        bool bScheduleMatches = false;
                                        int iDaysDiff = 0;
                                        // Uses the same ±3 day match as the contract level,
                                        // measured against the group charge's OverageToDate.
                                        // Example: a charge ending 1 Mar with a schedule beginning
                                        // 10 Mar gives 9, which ends the scan.
                                        iDaysDiff = (int)oSchedule.BeginDate.Subtract(oGroupOvgCharge.OverageToDate).TotalDays;
                                        if (Math.Abs(iDaysDiff) <= 3)
                                        {
                                            bScheduleMatches = true;
                                        }
                                        else if (iDaysDiff > 3)
                                        {
                                            break;
                                        }

                                        if (bScheduleMatches)
                                        {
                                            oGroupOvgCharge.NextOvgMethod = oSchedule.Method;
                                            oGroupOvgCharge.NextOvgCycleMethod = oSchedule.CycleMethod;
                                            oGroupOvgCharge.NextOvgRateIncreaseValue = oSchedule.RateIncreaseValue;
                                            oGroupOvgCharge.NextOvgRoundNoDigits = oSchedule.RoundNoDigits;
                                            oMeterGroup.NextOvgMethod = oSchedule.Method;
                                            oMeterGroup.NextOvgRateIncreaseValue = oSchedule.RateIncreaseValue;
                                            oMeterGroup.NextOvgRoundNoDigits = oSchedule.RoundNoDigits;
                                            // Outside preview, a group match retypes the later
                                            // cycles the same way the contract match does: one
                                            // ectFuture, then ectExludeMe for the rest.
                                            if (bPreviewMode == false)
                                            {
                                                for (int iLaterCycle = iOvgCycle + 1; iLaterCycle < oOverageCycles.Count; iLaterCycle++)
                                                {
                                                    if (iLaterCycle == 1 + iOvgCycle)
                                                    {
                                                        oOverageCycles[iLaterCycle].Type = CoSCBillingCycleCharge.enumType.ectFuture;
                                                    }
                                                    else
                                                    {
                                                        oOverageCycles[iLaterCycle].Type = CoSCBillingCycleCharge.enumType.ectExludeMe;
                                                    }
                                                }
                                            }

                                            // The group's next increase date and detail ID come
                                            // from the following group schedule, and are cleared
                                            // when there is none.
                                            if (bGroupSchedules && oNextSchedule.BeginDate != Basic.DateNull)
                                            {
                                                oMeterGroup.NextOvgIncreaseDate = oNextSchedule.BeginDate;
                                                oMeterGroup.NextOvgScheduleDetailID = oNextSchedule.DetailID;
                                            }
                                            else if (bGroupSchedules && oNextSchedule.BeginDate == Basic.DateNull)
                                            {
                                                oMeterGroup.NextOvgIncreaseDate = Basic.DateNull;
                                                oMeterGroup.NextOvgScheduleDetailID = 0;
                                            }

                                            // The resume point is saved on the group, even when
                                            // the matched schedule came from the contract list.
                                            oMeterGroup.NextOvgRateScheduleIndexToCheck = iSchedule + 1;
                                            break;
                                        }

                                        oSchedule = null;
                                        oNextSchedule = null;
                                    }

                                    oSchedules = null;
                                }
                            }
                            else if (oOverageCycles[iOvgCycle].Type == CoSCBillingCycleCharge.enumType.ectFuture && iStandardOverageCycles == 0 && oMeterGroup.CoveredCopies == 0.0)
                            {
                                // On a future cycle with no standard cycle so far and nothing
                                // accumulated, the group's CoveredCopies take this charge's value
                                // rather than adding to it.
                                oMeterGroup.CoveredCopies = oGroupOvgCharge.CoveredCopies;
                            }

                            // Reached only when the meter span overlapped the cycle, so the
                            // group's OverageCycleCharges holds one entry per cycle in which the
                            // group billed.
                            oMeterGroup.OverageCycleCharges.Add(oGroupOvgCharge);
                        }
                    }

                    oMeterGroup = null;
                }

                // Overage-bound misc charges are set up for every non-future cycle when overages
                // are being tried. The non-short-circuit & evaluates both operands, which have no
                // side effects here.
                if (!(oOverageCycles[iOvgCycle].Type == CoSCBillingCycleCharge.enumType.ectFuture) & bTryToBillOverages)
                {
                    for (int iMisc = 0; iMisc < oBillingContract.MiscCharges.Count; iMisc++)
                    {
                        CoSCBillingContractMiscCharge oMiscCharge = oBillingContract.MiscCharges[iMisc];
                        // Charges not billed per period, or those with Method 1, are deferred to
                        // the end instead of being set up per cycle.
                        if (oMiscCharge.BillFrequencyID != MiscChargeBillFrequencies.BillForPeriod || oMiscCharge.Method == 1)
                        {
                            bHasDeferredMiscCharges = true;
                        }
                        else if (oMiscCharge.BillWithID == MiscChargeBillWiths.Overage && oMiscCharge.BillFrequencyID == MiscChargeBillFrequencies.BillForPeriod)
                        {
                            // Receives the cycle index and cycle, a cycles-to-bill of 1.0 and no
                            // equipment.
                            CalcBillingOrAccrualForContract_SetUpMiscCharges(oMiscCharge, iOvgCycle, oOverageCycles[iOvgCycle], 1.0, oBillingContract, null);
                        }

                        oMiscCharge = null;
                    }

                    // The same rule applies to each equipment's misc charges, still passing null
                    // for the equipment. oBillingEquipment is the method-level variable and is
                    // reset after each item.
                    for (int iEquipment = 0; iEquipment < oBillingContract.Equipments.Count; iEquipment++)
                    {
                        oBillingEquipment = oBillingContract.Equipments[iEquipment];
                        for (int iMisc = 0; iMisc < oBillingEquipment.MiscCharges.Count; iMisc++)
                        {
                            CoSCBillingContractMiscCharge oMiscCharge = oBillingEquipment.MiscCharges[iMisc];
                            if (oMiscCharge.BillFrequencyID != MiscChargeBillFrequencies.BillForPeriod || oMiscCharge.Method == 1)
                            {
                                bHasDeferredMiscCharges = true;
                            }
                            else if (oMiscCharge.BillWithID == MiscChargeBillWiths.Overage && oMiscCharge.BillFrequencyID == MiscChargeBillFrequencies.BillForPeriod)
                            {
                                CalcBillingOrAccrualForContract_SetUpMiscCharges(oMiscCharge, iOvgCycle, oOverageCycles[iOvgCycle], 1.0, oBillingContract, null);
                            }
                            oMiscCharge = null;
                        }

                        oBillingEquipment = null;
                    }
                }

                // The contract's overall overage window spans the standard and prorate cycles. It
                // starts at StartDateEx when the contract starts inside a cycle; otherwise it
                // takes the first cycle's start, set once.
                if (oOverageCycles[iOvgCycle].Type == CoSCBillingCycleCharge.enumType.ectStandard || oOverageCycles[iOvgCycle].Type == CoSCBillingCycleCharge.enumType.ectProrate)
                {
                    if (oBillingContract.StartDateEx >= dtOvgCycleFrom)
                    {
                        oBillingContract.OverageFromDate = oBillingContract.StartDateEx;
                    }
                    else if (oBillingContract.OverageFromDate == Basic.DateNull)
                    {
                        oBillingContract.OverageFromDate = dtOvgCycleFrom;
                    }

                    // It ends at ExpDateEx when the contract expires inside a cycle; otherwise it
                    // extends to the latest cycle end.
                    if (oBillingContract.ExpDateEx < dtOvgCycleTo)
                    {
                        oBillingContract.OverageToDate = oBillingContract.ExpDateEx;
                    }
                    else if (oBillingContract.OverageToDate < dtOvgCycleTo)
                    {
                        oBillingContract.OverageToDate = dtOvgCycleTo;
                    }

                    // A window that has collapsed (end on or before start) is cleared, so later
                    // checks see no overage period.
                    if (oBillingContract.OverageToDate <= oBillingContract.OverageFromDate && oBillingContract.OverageToDate != Basic.DateNull)
                    {
                        oBillingContract.OverageFromDate = Basic.DateNull;
                        oBillingContract.OverageToDate = Basic.DateNull;
                    }

                    // In preview with iMode 2, the temp overage billed-thru date is the inclusive
                    // day before the window end. Example: an end of 1 Apr gives 31 Mar.
                    if (iMode == 2 && bPreviewMode && oBillingContract.OverageToDate != Basic.DateNull && oOverageCycles[iOvgCycle].Type != CoSCBillingCycleCharge.enumType.ectFuture && oOverageCycles[iOvgCycle].Type != CoSCBillingCycleCharge.enumType.ectExludeMe)
                    {
                        oBillingContract.TempOverageBilledThruDate = oBillingContract.OverageToDate.AddDays(-1.0);
                    }
                }

                // Every processed cycle adds a contract overage charge, future ones included.
                oBillingContract.OverageCycleCharges.Add(oContractOvgCharge);
            }

            // Excluded cycles are removed only when the loop actually reached one.
            if (bRemoveExcludedCycles)
            {
                // Removes from the end backwards, so the indexes of entries not yet checked stay
                // valid.
                for (int iCycle = oOverageCycles.Count - 1; iCycle >= 0; iCycle--)
                {
                    if (oOverageCycles[iCycle].Type == CoSCBillingCycleCharge.enumType.ectExludeMe)
                    {
                        oOverageCycles.Remove(iCycle);
                    }
                }
            }

            // Base pass. Each base cycle produces one or more contract base charges, then
            // equipment base charges, then meter group base charges and contract misc charges.
            // Equipment amounts are added into the contract's latest base charge.
            for (int iBaseCycle = 0; iBaseCycle < oBaseCycles.Count; iBaseCycle++)
            {
                DateTime dtBaseFrom = oBaseCycles[iBaseCycle].CycleFromDate;
                DateTime dtBaseTo = oBaseCycles[iBaseCycle].CycleToDate;
                // bIssueCredit mirrors IssueCredit. The meter group base pass of the same cycle
                // reads it too.
                bool bIssueCredit = false;
                if (oBillingContract.IssueCredit)
                {
                    bIssueCredit = true;
                }
                // A cycle ending on or before the contract start becomes empty and yields no
                // contract charge.
                if (dtBaseTo <= oBillingContract.StartDateEx)
                {
                    dtBaseTo = dtBaseFrom;
                }
                else if (bIssueCredit && oBillingContract.ExpDateEx >= dtBaseTo)
                {
                    // With a credit, a cycle ending on or before expiry is also emptied, because
                    // only the time past expiry is credited.
                    dtBaseFrom = dtBaseTo;
                }

                // Normally runs once per cycle. It repeats when a rate schedule begins inside the
                // charge and splits it. Example: a cycle of 1 Jan–1 Apr with a cycle-method-1
                // schedule beginning 15 Feb gives 1 Jan–15 Feb, then 15 Feb–1 Apr, where the
                // schedule matches on its start.
                while (dtBaseFrom < dtBaseTo)
                {
                    // Charge IDs are the 1-based cycle position, so the split charges of one cycle
                    // share an ID.
                    oContractBaseCharge = new CoSCBillingContractBaseCycleCharge(oBaseCycles[iBaseCycle], CoSCBillingContractBaseCycleCharge.enumType.enBilling);
                    oContractBaseCharge.CycleChargeDetailID = iBaseCycle + 1;
                    oContractBaseCharge.CycleType = oBaseCycles[iBaseCycle].Type;
                    // The charge starts at the later of the contract start and the loop's current
                    // start.
                    if (oBillingContract.StartDateEx >= dtBaseFrom)
                    {
                        oContractBaseCharge.BaseFromDate = oBillingContract.StartDateEx;
                    }
                    else
                    {
                        oContractBaseCharge.BaseFromDate = dtBaseFrom;
                    }

                    // Without a credit, a contract that expires inside the cycle ends both the
                    // charge and the loop at ExpDateEx.
                    if (oBillingContract.ExpDateEx < dtBaseTo)
                    {
                        if (!bIssueCredit)
                        {
                            oContractBaseCharge.BaseToDate = oBillingContract.ExpDateEx;
                            dtBaseTo = oBillingContract.ExpDateEx;
                        }
                        else
                        {
                            // With a credit, the charge instead starts at ExpDateEx (when that
                            // falls after the current start) and runs to the cycle end, covering
                            // the time to be credited.
                            if (oBillingContract.ExpDateEx > dtBaseFrom)
                            {
                                oContractBaseCharge.BaseFromDate = oBillingContract.ExpDateEx;
                            }
                            oContractBaseCharge.BaseToDate = dtBaseTo;
                        }
                    }
                    else
                    {
                        oContractBaseCharge.BaseToDate = dtBaseTo;
                    }

                    // -1 means no rate increase is scheduled after this charge. The carry-forward
                    // rules test for NextBaseMethod >= 0.
                    oContractBaseCharge.NextBaseMethod = -1;
                    // In iMode 1 without a credit, a charge that ends within the contract's base
                    // billed-thru date is already billed. It skips the rate scan and proration,
                    // carries the amount for reference, and the loop moves on. Example: billed
                    // thru 31 Mar and a BaseToDate of 1 Apr give 31 Mar, which is already billed.
                    if (oContractBaseCharge.BaseToDate.AddDays(-1.0) <= oBillingContract.BaseBilledThruDate && iMode == 1 && !bIssueCredit)
                    {
                        if (!oBillingContract.SumIndividualBaseRates)
                        {
                            oContractBaseCharge.NonAdjustedBaseAmount = oBillingContract.CurNonAdjustedBaseAmount;
                        }

                        dtBaseFrom = dtBaseTo;
                    }
                    else
                    {
                        // When base rates are summed per equipment, the contract charge starts at
                        // zero and collects the equipment amounts below.
                        if (oBillingContract.SumIndividualBaseRates)
                        {
                            oContractBaseCharge.NonAdjustedBaseAmount = (currency)0;
                        }
                        else
                        {
                            // Otherwise the amount carries over from the previous contract charge:
                            // its NextBaseAmount when it scheduled an increase, otherwise its
                            // amount and rate shape. The first charge uses
                            // CurNonAdjustedBaseAmount.
                            int iLastBaseCharge = oBillingContract.BaseCycleCharges.Count - 1;
                            if (iLastBaseCharge != Consts.INDEX_INVALID)
                            {
                                if (oBillingContract.BaseCycleCharges[iLastBaseCharge].NextBaseMethod >= 0)
                                {
                                    oContractBaseCharge.NonAdjustedBaseAmount = oBillingContract.BaseCycleCharges[iLastBaseCharge].NextBaseAmount;
                                }
                                else
                                {
                                    oContractBaseCharge.NonAdjustedBaseAmount = oBillingContract.BaseCycleCharges[iLastBaseCharge].NonAdjustedBaseAmount;
                                    oContractBaseCharge.BaseBillingCycleMonths = oBillingContract.BaseCycleCharges[iLastBaseCharge].BaseBillingCycleMonths;
                                    oContractBaseCharge.BaseBillingCycleDays = oBillingContract.BaseCycleCharges[iLastBaseCharge].BaseBillingCycleDays;
                                    oContractBaseCharge.BaseRatePeriod = oBillingContract.BaseCycleCharges[iLastBaseCharge].BaseRatePeriod;
                                    oContractBaseCharge.BaseRatePeriodType = oBillingContract.BaseCycleCharges[iLastBaseCharge].BaseRatePeriodType;
                                    oContractBaseCharge.BaseBillingStartDate = oBillingContract.BaseCycleCharges[iLastBaseCharge].BaseBillingStartDate;
                                }
                            }
                            else
                            {
                                oContractBaseCharge.NonAdjustedBaseAmount = oBillingContract.CurNonAdjustedBaseAmount;
                            }

                            // The full-period amount, which the proration below scales.
                            oContractBaseCharge.BaseAmount = oContractBaseCharge.NonAdjustedBaseAmount;
                        }

                        // Advances the loop to the charge end. The rate scan below can move this
                        // back to split the charge.
                        dtBaseFrom = oContractBaseCharge.BaseToDate;

                        // Contract base rate schedules are scanned unless rates are summed per
                        // equipment in a mode other than 1. A ±3 day match does not end the scan,
                        // so a later schedule that also matches overwrites the values. Only the
                        // cycle-method-1 rules can break out early.
                        if (!oBillingContract.SumIndividualBaseRates || iMode == 1)
                        {
                            for (int iSchedule = oBillingContract.NextBaseRateScheduleIndexToCheck; iSchedule < oBillingContract.BaseRateSchedules.Count; iSchedule++)
                            {
                                bool bScheduleMatches = false;
                                int iDaysDiff = 0;
                                CoSCContractRateSchedule oSchedule = oBillingContract.BaseRateSchedules[iSchedule];
                                CoSCContractRateSchedule oNextSchedule = new CoSCContractRateSchedule();
                                if (oBillingContract.BaseRateSchedules.Count > iSchedule + 1)
                                {
                                    oNextSchedule = oBillingContract.BaseRateSchedules[iSchedule + 1];
                                }

                                // Cycle-method-1 schedules act at their BeginDate inside the
                                // cycle. They match at the charge start.
                                if (oSchedule.CycleMethod == 1)
                                {
                                    if (oSchedule.BeginDate == oContractBaseCharge.BaseFromDate)
                                    {
                                        bScheduleMatches = true;
                                    }
                                    else if (oSchedule.BeginDate >= oBaseCycles[iBaseCycle].CycleFromDate && oSchedule.BeginDate < oContractBaseCharge.BaseFromDate && (oNextSchedule.BeginDate == Basic.DateNull || oNextSchedule.BeginDate >= oContractBaseCharge.BaseFromDate))
                                    {
                                        // They also match when they begin earlier in the cycle and
                                        // their successor begins at or after the charge start, or
                                        // when there is no successor.
                                        bScheduleMatches = true;
                                    }
                                    else if (oSchedule.BeginDate >= oContractBaseCharge.BaseFromDate && oSchedule.BeginDate < oContractBaseCharge.BaseToDate)
                                    {
                                        // A schedule beginning inside the charge splits the charge
                                        // there and ends the scan. The loop then runs again from
                                        // that date, and the schedule matches on its start.
                                        dtBaseFrom = oSchedule.BeginDate;
                                        oContractBaseCharge.BaseToDate = oSchedule.BeginDate;
                                        break;
                                    }
                                    else if (oSchedule.BeginDate >= oContractBaseCharge.BaseToDate)
                                    {
                                        // A schedule at or after the charge end ends the scan.
                                        break;
                                    }
                                }
                                else if (oSchedule.CycleMethod == 0)
                                {
                                    // Cycle-method-0 schedules match within 3 days of the charge
                                    // end, in the same way as overage schedules.
                                    iDaysDiff = (int)oSchedule.BeginDate.Subtract(oContractBaseCharge.BaseToDate).TotalDays;
                                    if (Math.Abs(iDaysDiff) <= 3)
                                    {
                                        bScheduleMatches = true;
                                    }
                                }

                                // Schedules that do not match are passed over and the scan goes
                                // on.
                                if (bScheduleMatches)
                                {
                                    // CalcNextRate receives the current non-adjusted amount
                                    // together with the schedule's method, increase value and
                                    // rounding. Its result becomes either the next amount or, for
                                    // cycle-method-1 schedules, this charge's own amount.
                                    currency curNextRate = CalcNextRate((double)oContractBaseCharge.NonAdjustedBaseAmount, 0.0, oSchedule.DetailID, oSchedule.Method, oSchedule.RateIncreaseValue, oSchedule.RoundNoDigits, Basic.IDNull, 0.0, oBillingContract, null);
                                    // A schedule with a real DetailID records the increase on both
                                    // the charge and the contract.
                                    if (oSchedule.DetailID != Basic.IDNull)
                                    {
                                        oContractBaseCharge.NextBaseMethod = oSchedule.Method;
                                        oContractBaseCharge.NextBaseCycleMethod = oSchedule.CycleMethod;
                                        oContractBaseCharge.NextBaseRateIncreaseValue = oSchedule.RateIncreaseValue;
                                        oContractBaseCharge.NextBaseRoundNoDigits = oSchedule.RoundNoDigits;
                                        oBillingContract.NextBaseMethod = oSchedule.Method;
                                        oBillingContract.NextBaseRateIncreaseValue = oSchedule.RateIncreaseValue;
                                        oBillingContract.NextBaseRoundNoDigits = oSchedule.RoundNoDigits;
                                        // The next amount is kept only when rates are not summed
                                        // per equipment.
                                        if (!oBillingContract.SumIndividualBaseRates)
                                        {
                                            oContractBaseCharge.NextBaseAmount = curNextRate;
                                            oBillingContract.NextBaseAmount = oContractBaseCharge.NextBaseAmount;
                                        }
                                    }
                                    else if (oContractBaseCharge.BaseToDate == oBillingContract.NonAdjustedBaseLastBillingDate)
                                    {
                                        // A schedule whose DetailID is IDNull, found at the
                                        // contract's last non-adjusted billing date, sets method 0
                                        // and resets the next amount to the current one.
                                        oContractBaseCharge.NextBaseMethod = 0;
                                        oContractBaseCharge.NextBaseAmount = oBillingContract.CurNonAdjustedBaseAmount;
                                    }

                                    // Cycle-method-1 schedules change the amount of this charge
                                    // itself.
                                    if (oSchedule.CycleMethod == 1 && !oBillingContract.SumIndividualBaseRates)
                                    {
                                        // When the schedule carries a rate period, its cycle
                                        // months, days, rate period and billing start also replace
                                        // the charge's.
                                        if (oSchedule.BaseRatePeriod != 0.0)
                                        {
                                            oContractBaseCharge.NonAdjustedBaseAmount = curNextRate;
                                            oContractBaseCharge.BaseBillingCycleMonths = oSchedule.CycleMonths;
                                            oContractBaseCharge.BaseBillingCycleDays = oSchedule.CycleDays;
                                            oContractBaseCharge.BaseRatePeriod = oSchedule.BaseRatePeriod;
                                            oContractBaseCharge.BaseRatePeriodType = oSchedule.BaseRatePeriodType;
                                            oContractBaseCharge.BaseBillingStartDate = oSchedule.BillingStartDate;
                                        }
                                        else
                                        {
                                            // Without a rate period, the shape is derived from the
                                            // schedule's historical cycle.
                                            double baseRatePeriod = 0.0;
                                            int baseBillingCycleMonths = 0;
                                            int baseBillingCycleDays = 0;
                                            currency nonAdjustedBaseAmount = (currency)0;
                                            CoSCContract.enumBaseRatePeriodType baseRatePeriodType = CoSCContract.enumBaseRatePeriodType.btNotSet;
                                            // CycleToDate + 1 passes an exclusive end.
                                            // BaseBillingStartDate is not changed on this path.
                                            CalculateBaseRatePeriodOnHistoricalCycleCharge(oBillingContract, null, oSchedule.CycleFromDate, oSchedule.CycleToDate.AddDays(1.0), oSchedule.BilledAmount, curNextRate, ref baseRatePeriod, ref baseRatePeriodType, ref baseBillingCycleMonths, ref baseBillingCycleDays, ref nonAdjustedBaseAmount);
                                            oContractBaseCharge.NonAdjustedBaseAmount = nonAdjustedBaseAmount;
                                            oContractBaseCharge.BaseBillingCycleMonths = baseBillingCycleMonths;
                                            oContractBaseCharge.BaseBillingCycleDays = baseBillingCycleDays;
                                            oContractBaseCharge.BaseRatePeriod = baseRatePeriod;
                                            oContractBaseCharge.BaseRatePeriodType = baseRatePeriodType;
                                        }
                                    }

                                    // With a real following schedule and no credit, that
                                    // schedule's begin date becomes the contract's next increase.
                                    if (oNextSchedule.BeginDate != Basic.DateNull && oNextSchedule.DetailID != 0 && !oBillingContract.IssueCredit)
                                    {
                                        if (oSchedule.DetailID != Basic.IDNull && oNextSchedule.DetailID != Basic.IDNull)
                                        {
                                            // A following DetailID of 9999999 clears the next
                                            // increase instead of recording it.
                                            if (oNextSchedule.DetailID != 9999999)
                                            {
                                                oBillingContract.NextBaseIncreaseDate = oNextSchedule.BeginDate;
                                                oBillingContract.NextBaseScheduleDetailID = oNextSchedule.DetailID;
                                            }
                                            else
                                            {
                                                oBillingContract.NextBaseIncreaseDate = Basic.DateNull;
                                                oBillingContract.NextBaseScheduleDetailID = 0;
                                            }
                                        }

                                        // When a cycle-method-1 schedule's successor begins before
                                        // the current loop position, the charge is split at that
                                        // date so the successor applies to the remainder.
                                        if (oSchedule.CycleMethod == 1 && oNextSchedule.BeginDate < dtBaseFrom)
                                        {
                                            dtBaseFrom = oNextSchedule.BeginDate;
                                            oContractBaseCharge.BaseToDate = oNextSchedule.BeginDate;
                                        }
                                    }
                                    else if (oSchedule.DetailID != Basic.IDNull && oNextSchedule.BeginDate == Basic.DateNull && !oBillingContract.IssueCredit)
                                    {
                                        // When the matched schedule is the last one, the next
                                        // increase is cleared.
                                        oBillingContract.NextBaseIncreaseDate = Basic.DateNull;
                                        oBillingContract.NextBaseScheduleDetailID = 0;
                                    }

                                    // The resume point moves past each matched schedule, and the
                                    // scan then continues.
                                    oBillingContract.NextBaseRateScheduleIndexToCheck = iSchedule + 1;
                                }

                                oSchedule = null;
                            }
                        }

                        // MG base rate schedules are scanned only for standard cycles, without
                        // prorate-bill-now-base and without a credit. A match lies within ±3 days
                        // of the charge end. The scan stops at the first match and updates the
                        // contract's next MG increase from the following schedule.
                        if (!oBillingContract.ProrateBillNowBase && oBaseCycles[iBaseCycle].Type == CoSCBillingCycleCharge.enumType.ectStandard && !oBillingContract.IssueCredit)
                        {
                            for (int iSchedule = oBillingContract.NextMGBaseRateScheduleIndexToCheck; iSchedule < oBillingContract.MGBaseRateSchedules.Count; iSchedule++)
                            {
                                bool bScheduleMatches = false;
                                int iDaysDiff = 0;
                                CoSCContractRateSchedule oSchedule = oBillingContract.MGBaseRateSchedules[iSchedule];
                                CoSCContractRateSchedule oNextSchedule = new CoSCContractRateSchedule();
                                if (oBillingContract.MGBaseRateSchedules.Count > iSchedule + 1)
                                {
                                    oNextSchedule = oBillingContract.MGBaseRateSchedules[iSchedule + 1];
                                }

                                // Example: a charge ending 1 Jul with a schedule beginning 29 Jun
                                // gives -2, a match.
                                iDaysDiff = (int)oSchedule.BeginDate.Subtract(oContractBaseCharge.BaseToDate).TotalDays;
                                if (Math.Abs(iDaysDiff) <= 3)
                                {
                                    bScheduleMatches = true;
                                }

                                if (bScheduleMatches)
                                {
                                    oContractBaseCharge.NextMGBaseMethod = oSchedule.Method;
                                    oContractBaseCharge.NextMGBaseCycleMethod = oSchedule.CycleMethod;
                                    oContractBaseCharge.NextMGBaseRateIncreaseValue = oSchedule.RateIncreaseValue;
                                    oContractBaseCharge.NextMGBaseRoundNoDigits = oSchedule.RoundNoDigits;
                                    oBillingContract.NextMGBaseMethod = oSchedule.Method;
                                    oBillingContract.NextMGBaseRateIncreaseValue = oSchedule.RateIncreaseValue;
                                    oBillingContract.NextMGBaseRoundNoDigits = oSchedule.RoundNoDigits;
                                    if (oNextSchedule.BeginDate != Basic.DateNull)
                                    {
                                        oBillingContract.NextMGBaseIncreaseDate = oNextSchedule.BeginDate;
                                        oBillingContract.NextMGBaseScheduleDetailID = oNextSchedule.DetailID;
                                    }
                                    else if (oNextSchedule.BeginDate == Basic.DateNull)
                                    {
                                        oBillingContract.NextMGBaseIncreaseDate = Basic.DateNull;
                                        oBillingContract.NextMGBaseScheduleDetailID = 0;
                                    }

                                    // Stores the resume point for the next cycle.
                                    oBillingContract.NextMGBaseRateScheduleIndexToCheck = iSchedule + 1;
                                    break;
                                }

                                oSchedule = null;
                            }
                        }

                        // The contract-level lease amount applies unless lease amounts are summed
                        // per equipment.
                        if (!oBillingContract.LeaseSumIndividualAmounts)
                        {
                            oContractBaseCharge.NonAdjustedLeaseAmount = oBillingContract.NonAdjustedLeaseAmount;
                            oContractBaseCharge.LeaseAmount = oBillingContract.NonAdjustedLeaseAmount;
                        }

                        // Credit path: amounts are negated. AllBaseCyclesBilled grows by the
                        // percent, and the contract's BaseBillingTypeID becomes 2.
                        if (bIssueCredit)
                        {
                            double dProratePercent = 0.0;
                            bool bProrated = false;
                            // The percent covers contract start to charge end over the charge
                            // window, which begins at ExpDateEx for a credit.
                            dProratePercent = CalcBaseProratedPercent(oBillingContract.StartDateEx, oContractBaseCharge.BaseToDate, oContractBaseCharge.BaseFromDate, oContractBaseCharge.BaseToDate, oContractBaseCharge.BaseBillingStartDate, oContractBaseCharge.BaseBillingCycleMonths, oContractBaseCharge.BaseBillingCycleDays, oContractBaseCharge.BaseRatePeriod, oContractBaseCharge.BaseRatePeriodType, out bProrated, false);
                            if (!oBillingContract.SumIndividualBaseRates)
                            {
                                // Example: 300 non-adjusted at 0.5 gives 150, stored as -150.
                                oContractBaseCharge.BaseAmount = Numeric.RoundCurrency((currency)((double)oContractBaseCharge.NonAdjustedBaseAmount * dProratePercent));
                                oContractBaseCharge.BaseAmount = -oContractBaseCharge.BaseAmount;
                                oContractBaseCharge.Prorated = bProrated;
                                if (oContractBaseCharge.LeaseAmount != (currency)0)
                                {
                                    // The lease uses the same dates, but with a month-based rate
                                    // period equal to the cycle months.
                                    double dLeaseProratePercent = CalcBaseProratedPercent(oBillingContract.StartDateEx, oContractBaseCharge.BaseToDate, oContractBaseCharge.BaseFromDate, oContractBaseCharge.BaseToDate, oContractBaseCharge.BaseBillingStartDate, oContractBaseCharge.BaseBillingCycleMonths, oContractBaseCharge.BaseBillingCycleDays, oContractBaseCharge.BaseBillingCycleMonths, CoSCContract.enumBaseRatePeriodType.btMonth, out bProrated, false);
                                    oContractBaseCharge.LeaseAmount = Numeric.RoundCurrency((currency)((double)oContractBaseCharge.NonAdjustedLeaseAmount * dLeaseProratePercent));
                                    oContractBaseCharge.LeaseAmount = -oContractBaseCharge.LeaseAmount;
                                }
                            }

                            // AllBaseCyclesBilled counts fractional cycles as well as whole ones.
                            oBillingContract.AllBaseCyclesBilled = oBillingContract.AllBaseCyclesBilled + dProratePercent;
                            oBillingContract.BaseBillingTypeID = 2;
                        }
                        else
                        {
                            double dProratePercent = 0.0;
                            bool bProrated = false;
                            // Normal path: base and lease are prorated over contract start to
                            // expiry within the charge window, and zero amounts are skipped.
                            if (oContractBaseCharge.BaseAmount != (currency)0)
                            {
                                oContractBaseCharge.BaseAmount = SC_CalcBaseProratedAmount(oBillingContract.StartDateEx, oBillingContract.ExpDateEx, oContractBaseCharge.BaseFromDate, oContractBaseCharge.BaseToDate, oContractBaseCharge.BaseBillingStartDate, oContractBaseCharge.BaseBillingCycleMonths, oContractBaseCharge.BaseBillingCycleDays, oContractBaseCharge.BaseRatePeriod, oContractBaseCharge.BaseRatePeriodType, oContractBaseCharge.BaseAmount, out dProratePercent, out bProrated);
                                oContractBaseCharge.Prorated = bProrated;
                            }

                            if (oContractBaseCharge.LeaseAmount != (currency)0)
                            {
                                // The lease is prorated with a btMonth period equal to the cycle
                                // months.
                                oContractBaseCharge.LeaseAmount = SC_CalcBaseProratedAmount(oBillingContract.StartDateEx, oBillingContract.ExpDateEx, oContractBaseCharge.BaseFromDate, oContractBaseCharge.BaseToDate, oContractBaseCharge.BaseBillingStartDate, oContractBaseCharge.BaseBillingCycleMonths, oContractBaseCharge.BaseBillingCycleDays, (double)oContractBaseCharge.BaseBillingCycleMonths, CoSCContract.enumBaseRatePeriodType.btMonth, oContractBaseCharge.LeaseAmount, out dProratePercent, out bProrated);
                            }

                            // The percent of cycle for AllBaseCyclesBilled is computed on its own,
                            // whatever the amounts.
                            oBillingContract.AllBaseCyclesBilled = oBillingContract.AllBaseCyclesBilled + SC_CalcBaseProratedPercent(oBillingContract.StartDateEx, oBillingContract.ExpDateEx, oContractBaseCharge.BaseFromDate, oContractBaseCharge.BaseToDate, oContractBaseCharge.BaseBillingStartDate, oContractBaseCharge.BaseBillingCycleMonths, oContractBaseCharge.BaseBillingCycleDays, oContractBaseCharge.BaseRatePeriod, oContractBaseCharge.BaseRatePeriodType, out bProrated);
                        }

                        // Contract totals include this charge. Equipment amounts are added later,
                        // in the equipment loop.
                        oBillingContract.BaseAmount = oBillingContract.BaseAmount + oContractBaseCharge.BaseAmount;
                        oBillingContract.LeaseAmount = oBillingContract.LeaseAmount + oContractBaseCharge.LeaseAmount;
                        // Unless unearned balances are being cleared, amounts for cycles not yet
                        // billed, and every amount under a credit, add to the temp unearned
                        // balance.
                        if (!oBillingContract.ClearUnearnedBalances)
                        {
                            if (!oBaseCycles[iBaseCycle].Billed || oBillingContract.IssueCredit)
                            {
                                oBillingContract.TempUnearnedBalance = oBillingContract.TempUnearnedBalance + oContractBaseCharge.BaseAmount;
                            }
                            else if (oBillingContract.IssueCreditEnabled && oBaseCycles[iBaseCycle].Type != CoSCBillingCycleCharge.enumType.ectFuture && oBaseCycles[iBaseCycle].Type != CoSCBillingCycleCharge.enumType.ectExludeMe && oBillingContract.BaseBilledThruDate > oBillingContract.ExpDateEx && oBillingContract.ExpDateEx != Basic.DateNull)
                            {
                                // A billed, non-future cycle under IssueCreditEnabled whose base
                                // billing went past expiry is marked not to reconcile to the
                                // unearned balance.
                                oBillingContract.DoNotReconcileToUnearnedBalance = true;
                            }
                        }
                    }

                    // The contract base window start is set once, from the first charge that
                    // qualifies. Any charge qualifies under prorate-bill-now-base or a credit.
                    if (oBillingContract.ProrateBillNowBase || oBillingContract.IssueCredit)
                    {
                        if (oBillingContract.BaseFromDate == Basic.DateNull)
                        {
                            oBillingContract.BaseFromDate = oContractBaseCharge.BaseFromDate;
                        }
                    }
                    else if (oContractBaseCharge.CycleType == CoSCBillingCycleCharge.enumType.ectStandard || (iMode == 2 && oContractBaseCharge.CycleType == CoSCBillingCycleCharge.enumType.ectProrate))
                    {
                        // Otherwise only standard charges qualify, or prorate charges in iMode 2.
                        if (oBillingContract.BaseFromDate == Basic.DateNull)
                        {
                            oBillingContract.BaseFromDate = oContractBaseCharge.BaseFromDate;
                        }
                    }

                    // The window end only ever moves later.
                    if (oBillingContract.BaseToDate < oContractBaseCharge.BaseToDate)
                    {
                        oBillingContract.BaseToDate = oContractBaseCharge.BaseToDate;
                    }

                    // The temp billed-thru date is the inclusive day before the latest base end.
                    // It is skipped for future and excluded cycles.
                    if (oBillingContract.BaseToDate != Basic.DateNull && oBaseCycles[iBaseCycle].Type != CoSCBillingCycleCharge.enumType.ectFuture && oBaseCycles[iBaseCycle].Type != CoSCBillingCycleCharge.enumType.ectExludeMe)
                    {
                        oBillingContract.TempBaseBilledThruDate = oBillingContract.BaseToDate.AddDays(-1.0);
                    }

                    oBillingContract.BaseCycleCharges.Add(oContractBaseCharge);
                    oContractBaseCharge = null;
                }

                // Equipment base charges for the same cycle. Each equipment's billable span is
                // narrowed by what was already billed or accrued and then tested against the
                // cycle. A span that misses the cycle produces no charge, unless a credit back to
                // the bill end applies.
                for (int iEquipment = 0; iEquipment < oBillingContract.Equipments.Count; iEquipment++)
                {
                    oBillingEquipment = oBillingContract.Equipments[iEquipment];
                    DateTime dtEquipmentFrom = oBaseCycles[iBaseCycle].CycleFromDate;
                    DateTime dtEquipmentTo = oBaseCycles[iBaseCycle].CycleToDate;
                    bool bCreditPastBillEnd = false;
                    bool bBilledWithContract = false;
                    // The billable span starts as the equipment's full service span.
                    DateTime dtBillableStart = oBillingEquipment.MinStartDateEx;
                    DateTime dtBillableEnd = oBillingEquipment.MaxEndDateEx;
                    // iMode 1 starts billing the day after BaseBilledThruDate. Equipment billed
                    // past its bill end starts at the bill end instead.
                    if (iMode == 1)
                    {
                        if (oBillingEquipment.BaseBilledThruDate > oBillingEquipment.BillEndDateEx)
                        {
                            dtBillableStart = oBillingEquipment.BillEndDateEx;
                        }
                        else if (dtBillableStart < oBillingEquipment.BaseBilledThruDate.AddDays(1.0))
                        {
                            // Example: billed thru 31 Jan gives a billable start of 1 Feb.
                            dtBillableStart = oBillingEquipment.BaseBilledThruDate.AddDays(1.0);
                        }
                    }
                    else if (iMode == 2)
                    {
                        // iMode 2 uses BaseAccruedThruDate as it is, without adding a day.
                        if (oBillingEquipment.BaseAccruedThruDate > oBillingEquipment.BillEndDateEx)
                        {
                            dtBillableStart = oBillingEquipment.BillEndDateEx;
                        }
                        else if (dtBillableStart < oBillingEquipment.BaseAccruedThruDate)
                        {
                            dtBillableStart = oBillingEquipment.BaseAccruedThruDate;
                        }

                        // In iMode 2, equipment ending inside this cycle has its billable end
                        // stretched to the latest CycleToDate among its base rate schedules. This
                        // applies only without summed rates and for detail types other than 2.
                        if (oBillingEquipment.MaxEndDate != Basic.DateNull && oBillingEquipment.MaxEndDate < oBaseCycles[iBaseCycle].CycleToDate && !oBillingContract.SumIndividualBaseRates && oBillingEquipment.ContractDetailTypeID != 2)
                        {
                            oBillingEquipment.MaxBilledThruDateBeforeAnyCredits = Basic.DateNull;
                            // MaxBilledThruDateBeforeAnyCredits is rebuilt from scratch as the
                            // maximum schedule CycleToDate.
                            for (int iRateSchedule = 0; iRateSchedule < oBillingEquipment.BaseRateSchedules.Count; iRateSchedule++)
                            {
                                if (oBillingEquipment.BaseRateSchedules[iRateSchedule].CycleToDate > oBillingEquipment.MaxBilledThruDateBeforeAnyCredits)
                                {
                                    oBillingEquipment.MaxBilledThruDateBeforeAnyCredits = oBillingEquipment.BaseRateSchedules[iRateSchedule].CycleToDate;
                                }
                            }
                            if (dtBillableEnd < oBillingEquipment.MaxBilledThruDateBeforeAnyCredits)
                            {
                                dtBillableEnd = oBillingEquipment.MaxBilledThruDateBeforeAnyCredits;
                            }
                        }
                        else if (oBillingContract.SumIndividualBaseRates && oBillingEquipment.UnearnedBalance != (currency)0 && oBillingContract.Terminated != Basic.DateNull && oBillingEquipment.ContractDetailTypeID == 1 && oBaseCycles[iBaseCycle].CycleToDate > oBillingEquipment.StartDateEx)
                        {
                            // Setting start to cycle end - 1 and end to cycle start + 1 forces the
                            // overlap test below to pass. Example: a cycle of 1 Jan–1 Feb gives a
                            // start of 31 Jan and an end of 2 Jan, both inside the cycle.
                            dtBillableStart = oBaseCycles[iBaseCycle].CycleToDate.AddDays(-1.0);
                            dtBillableEnd = oBaseCycles[iBaseCycle].CycleFromDate.AddDays(1.0);
                        }
                        else if (oBillingEquipment.MGUnearnedBalanceExists && oBillingContract.Terminated != Basic.DateNull && oBillingEquipment.ContractDetailTypeID == 1 && oBaseCycles[iBaseCycle].CycleToDate > oBillingEquipment.StartDateEx)
                        {
                            // The same forcing applies to detail type 1 equipment with MG unearned
                            // balances on a terminated contract.
                            dtBillableStart = oBaseCycles[iBaseCycle].CycleToDate.AddDays(-1.0);
                            dtBillableEnd = oBaseCycles[iBaseCycle].CycleFromDate.AddDays(1.0);
                        }
                        // When the span still misses the cycle but unearned balances remain, a
                        // standard cycle starting at or after the equipment end is forced in the
                        // same way.
                        if (!(dtBillableStart < oBaseCycles[iBaseCycle].CycleToDate) || !(dtBillableEnd > oBaseCycles[iBaseCycle].CycleFromDate))
                        {
                            if (oBillingEquipment.UnearnedBalance != (currency)0 || oBillingEquipment.MGUnearnedBalanceExists)
                            {
                                // This forcing applies only when base was billed exactly to the
                                // bill end.
                                if (oBaseCycles[iBaseCycle].Type == CoSCBillingCycleCharge.enumType.ectStandard && oBillingEquipment.ContractDetailTypeID == 1 && oBaseCycles[iBaseCycle].CycleToDate > oBillingEquipment.StartDateEx && oBaseCycles[iBaseCycle].CycleFromDate >= oBillingEquipment.EndDateEx)
                                {
                                    if (oBillingEquipment.BaseBilledThruDate.AddDays(1.0) == oBillingEquipment.BillEndDateEx)
                                    {
                                        dtBillableStart = oBaseCycles[iBaseCycle].CycleToDate.AddDays(-1.0);
                                        dtBillableEnd = oBaseCycles[iBaseCycle].CycleFromDate.AddDays(1.0);
                                    }
                                }
                            }
                        }
                    }
                    // The billable end never falls before BaseBilledThruDate, so already billed
                    // time still counts as overlapping.
                    if (dtBillableEnd < oBillingEquipment.BaseBilledThruDate)
                    {
                        dtBillableEnd = oBillingEquipment.BaseBilledThruDate;
                    }
                    // Overlap with the cycle lets the charge loop run. The checks inside can still
                    // empty the loop by setting the from date equal to the to date.
                    if (dtBillableStart < oBaseCycles[iBaseCycle].CycleToDate && dtBillableEnd > oBaseCycles[iBaseCycle].CycleFromDate)
                    {
                        if (iMode == 1)
                        {
                            if (oBillingEquipment.BillStartDate != Basic.DateNull)
                            {
                                // Equipment never base billed on its own, but covered by contract
                                // billing past both its bill start and the cycle start, counts as
                                // billed with the contract. This drives the manual prorate-start
                                // split further down.
                                if (oBillingEquipment.BaseBilledThruDate == Basic.DateNull && oBillingContract.BaseBilledThruDate > oBillingEquipment.BillStartDate && oBillingContract.BaseBilledThruDate > oBaseCycles[iBaseCycle].CycleFromDate)
                                {
                                    bBilledWithContract = true;
                                }
                            }
                            if (!bBilledWithContract && oBillingEquipment.MaxEndDate != Basic.DateNull)
                            {
                                // Equipment billed past its bill end into this cycle is treated as
                                // a credit.
                                bool bBilledPastBillEnd = oBillingEquipment.BaseBilledThruDate > oBillingEquipment.BillEndDate && oBillingEquipment.BaseBilledThruDate > oBaseCycles[iBaseCycle].CycleFromDate;
                                if (bBilledPastBillEnd)
                                {
                                    // The credit applies when the bill end lies inside the cycle.
                                    // Otherwise the cycle is skipped.
                                    if (oBillingEquipment.BillEndDate < oBaseCycles[iBaseCycle].CycleToDate)
                                    {
                                        bCreditPastBillEnd = true;
                                    }
                                    else
                                    {
                                        dtEquipmentFrom = dtEquipmentTo;
                                    }
                                }
                                else if (oBillingEquipment.BaseBilledThruDate.AddDays(1.0) == oBillingEquipment.BillEndDate && oBaseCycles[iBaseCycle].Type == CoSCBillingCycleCharge.enumType.ectProrate)
                                {
                                    // Equipment billed exactly to its bill end is skipped on
                                    // prorate cycles.
                                    dtEquipmentFrom = dtEquipmentTo;
                                }
                            }
                        }
                        else if (iMode == 2 && oBillingEquipment.MaxEndDate != Basic.DateNull && oBillingEquipment.MaxEndDate < oBaseCycles[iBaseCycle].CycleToDate && !oBillingContract.SumIndividualBaseRates && oBillingEquipment.ContractDetailTypeID != 2)
                        {
                            // iMode 2 counterpart, based on MaxBilledThruDateBeforeAnyCredits.
                            bool bAccruedPastBillEnd = oBillingEquipment.MaxBilledThruDateBeforeAnyCredits != Basic.DateNull && oBillingEquipment.MaxBilledThruDateBeforeAnyCredits > oBillingEquipment.BillEndDate && oBillingEquipment.MaxBilledThruDateBeforeAnyCredits > oBaseCycles[iBaseCycle].CycleFromDate;
                            if (bAccruedPastBillEnd && oBillingEquipment.BillEndDate < oBaseCycles[iBaseCycle].CycleToDate)
                            {
                                bCreditPastBillEnd = true;
                            }
                            else if (!oBillingEquipment.ThisEquipmentIsOnAnActiveMeterGroupWithBaseAmount)
                            {
                                // Other equipment ending inside the cycle is skipped, unless it is
                                // on an active meter group with a base amount.
                                dtEquipmentFrom = dtEquipmentTo;
                            }
                        }
                    }
                    else
                    {
                        // No overlap, so the while loop below does not run.
                        dtEquipmentFrom = dtEquipmentTo;
                    }

                    // Like the contract loop, this repeats when the bill start, a cutoff or a rate
                    // schedule splits the charge.
                    while (dtEquipmentFrom < dtEquipmentTo)
                    {
                        oEquipmentBaseCharge = new CoSCBillingEquipmentBaseCycleCharge(oBaseCycles[iBaseCycle], CoSCBillingEquipmentBaseCycleCharge.enumType.enBilling);
                        // Detail type 2 charges use a 1-month rate period and a lease distribution
                        // code.
                        if (oBillingEquipment.ContractDetailTypeID == 2)
                        {
                            oEquipmentBaseCharge.BaseRatePeriod = 1.0;
                            oEquipmentBaseCharge.BaseRatePeriodType = CoSCContract.enumBaseRatePeriodType.btMonth;
                            // The code is enLease until LeasePaymentEndDate (or when that date is
                            // null), and enLeasePostTerm after it.
                            if (oBillingEquipment.LeasePaymentEndDate > dtEquipmentFrom || oBillingEquipment.LeasePaymentEndDate == Basic.DateNull)
                            {
                                oEquipmentBaseCharge.DistCodeDetailTypeID = CoSCContractBaseDistributionDetail.enumDistCodeDetailType.enLease;
                            }
                            else
                            {
                                oEquipmentBaseCharge.DistCodeDetailTypeID = CoSCContractBaseDistributionDetail.enumDistCodeDetailType.enLeasePostTerm;
                            }
                        }

                        // IDs count the equipment's existing base charges, so they are 1-based and
                        // unique per equipment, split charges included.
                        oEquipmentBaseCharge.CycleChargeDetailID = oBillingEquipment.BaseCycleCharges.Count + 1;
                        oEquipmentBaseCharge.CycleType = oBaseCycles[iBaseCycle].Type;
                        oEquipmentBaseCharge.BaseFromDate = dtEquipmentFrom;
                        oEquipmentBaseCharge.BaseToDate = dtEquipmentTo;
                        // The raw cycle dates are kept, so proration and the ProrateStart and
                        // ProrateEnd checks can tell when the charge was trimmed.
                        oEquipmentBaseCharge.NonAdjustedBaseFromDate = oBaseCycles[iBaseCycle].CycleFromDate;
                        oEquipmentBaseCharge.NonAdjustedBaseToDate = oBaseCycles[iBaseCycle].CycleToDate;
                        // The start moves up to MinStartDateEx. A bill start inside the charge
                        // then ends it there, so the unbilled lead-in becomes its own charge.
                        if (oBillingEquipment.MinStartDateEx > oEquipmentBaseCharge.BaseFromDate)
                        {
                            oEquipmentBaseCharge.BaseFromDate = oBillingEquipment.MinStartDateEx;
                            // Example: cycle 1 Jan–1 Feb, start 5 Jan and bill start 20 Jan give 5
                            // Jan–20 Jan, then 20 Jan–1 Feb.
                            if (oBillingEquipment.BillStartDate > oEquipmentBaseCharge.BaseFromDate && oBillingEquipment.BillStartDate < oEquipmentBaseCharge.BaseToDate)
                            {
                                oEquipmentBaseCharge.BaseToDate = oBillingEquipment.BillStartDate;
                            }
                        }
                        else if (oBillingEquipment.BillStartDateEx > oEquipmentBaseCharge.BaseFromDate && oBillingEquipment.BillStartDate < oEquipmentBaseCharge.BaseToDate)
                        {
                            // A later bill start inside an untrimmed charge splits it in the same
                            // way.
                            oEquipmentBaseCharge.BaseToDate = oBillingEquipment.BillStartDate;
                        }
                        // When the equipment ends inside the charge, a cutoff date is chosen.
                        if (oBillingEquipment.MinEndDateEx < oEquipmentBaseCharge.BaseToDate)
                        {
                            DateTime dtCutoffDate = Basic.DateNull;
                            // When billing ends before the equipment does and this is not a
                            // credit, the cutoff is the bill end if it lies inside the charge,
                            // otherwise the equipment end. In every other case only the bill end
                            // is considered.
                            bool bBillEndsBeforeEnd = oBillingEquipment.BillEndDateEx < oBillingEquipment.EndDateEx;
                            if (bBillEndsBeforeEnd && !bCreditPastBillEnd)
                            {
                                if (oBillingEquipment.BillEndDateEx > oEquipmentBaseCharge.BaseFromDate && oBillingEquipment.BillEndDateEx < oEquipmentBaseCharge.BaseToDate)
                                {
                                    dtCutoffDate = oBillingEquipment.BillEndDateEx;
                                }
                                else if (oBillingEquipment.EndDateEx > oEquipmentBaseCharge.BaseFromDate && oBillingEquipment.EndDateEx < oEquipmentBaseCharge.BaseToDate)
                                {
                                    dtCutoffDate = oBillingEquipment.EndDateEx;
                                }
                            }
                            else if (oBillingEquipment.BillEndDateEx > oEquipmentBaseCharge.BaseFromDate && oBillingEquipment.BillEndDateEx < oEquipmentBaseCharge.BaseToDate)
                            {
                                dtCutoffDate = oBillingEquipment.BillEndDateEx;
                            }
                            // The cutoff must lie within [charge start, charge end).
                            if (dtCutoffDate != Basic.DateNull && dtCutoffDate < oEquipmentBaseCharge.BaseToDate && oEquipmentBaseCharge.BaseFromDate <= dtCutoffDate)
                            {
                                if (!bCreditPastBillEnd)
                                {
                                    // Normally the charge ends at the cutoff.
                                    oEquipmentBaseCharge.BaseToDate = dtCutoffDate;
                                    // When the cutoff is the equipment's final MaxEndDateEx, the
                                    // loop ends there as well.
                                    if (oBillingEquipment.MaxEndDateEx == dtCutoffDate)
                                    {
                                        dtEquipmentTo = dtCutoffDate;
                                    }
                                }
                                else
                                {
                                    // For a credit, the charge instead runs from the cutoff to the
                                    // cycle end.
                                    if (dtCutoffDate > dtEquipmentFrom)
                                    {
                                        oEquipmentBaseCharge.BaseFromDate = dtCutoffDate;
                                    }
                                    oEquipmentBaseCharge.BaseToDate = dtEquipmentTo;
                                }
                            }
                        }
                        // Bill is true when the charge overlaps the bill period, with
                        // BillEndDateEx compared by >=. It is also true for a credit whose span
                        // was already billed through the charge end.
                        oEquipmentBaseCharge.Bill = (oBillingEquipment.BillStartDateEx < oEquipmentBaseCharge.BaseToDate && oBillingEquipment.BillEndDateEx >= oEquipmentBaseCharge.BaseFromDate || bCreditPastBillEnd && oBillingEquipment.BaseBilledThruDate >= oEquipmentBaseCharge.BaseToDate.AddDays(-1.0));
                        // The equipment's base window start is set once, from its first charge.
                        if (oBillingEquipment.BaseFromDate == Basic.DateNull)
                        {
                            oBillingEquipment.NonAdjustedBaseFromDate = oBaseCycles[iBaseCycle].CycleFromDate;
                            oBillingEquipment.BaseFromDate = oEquipmentBaseCharge.BaseFromDate;
                        }
                        // The Bill windows track only charges that have Bill set, with the start
                        // set once and the end only moving later.
                        if (oBillingEquipment.BillBaseFromDate == Basic.DateNull && oEquipmentBaseCharge.Bill)
                        {
                            oBillingEquipment.BillBaseFromDate = oEquipmentBaseCharge.BaseFromDate;
                        }
                        if (oBillingEquipment.BaseToDate < oEquipmentBaseCharge.BaseToDate)
                        {
                            oBillingEquipment.NonAdjustedBaseToDate = oBaseCycles[iBaseCycle].CycleToDate;
                            oBillingEquipment.BaseToDate = oEquipmentBaseCharge.BaseToDate;
                        }
                        if (oBillingEquipment.BillBaseToDate < oEquipmentBaseCharge.BaseToDate && oEquipmentBaseCharge.Bill)
                        {
                            oBillingEquipment.BillBaseToDate = oEquipmentBaseCharge.BaseToDate;
                        }
                        // The temp billed-thru date is the inclusive day before the latest end. It
                        // is skipped for future, excluded and credit charges.
                        if (oBillingEquipment.BaseToDate != Basic.DateNull &&
                            oBaseCycles[iBaseCycle].Type != CoSCBillingCycleCharge.enumType.ectFuture &&
                            oBaseCycles[iBaseCycle].Type != CoSCBillingCycleCharge.enumType.ectExludeMe && !bCreditPastBillEnd)
                        {
                            oBillingEquipment.TempBaseBilledThruDate = oBillingEquipment.BaseToDate.AddDays(-1.0);
                        }
                        // NextBaseMethod -1 means no increase is scheduled yet.
                        oEquipmentBaseCharge.Quantity = oBillingEquipment.Quantity;
                        oEquipmentBaseCharge.NextBaseMethod = -1;
                        // The loop position advances to the charge end. A rate schedule can move
                        // it back.
                        dtEquipmentFrom = oEquipmentBaseCharge.BaseToDate;

                        // Amounts are set here only when base rates are summed per equipment, or
                        // for detail type 2. Otherwise no base amount is assigned at this point.
                        if (oBillingContract.SumIndividualBaseRates || oBillingEquipment.ContractDetailTypeID == 2)
                        {
                            int iLastBaseCharge = oBillingEquipment.BaseCycleCharges.Count - 1;
                            if (iLastBaseCharge != Consts.INDEX_INVALID)
                            {
                                // When the previous equipment charge scheduled an increase, its
                                // NextBaseAmount carries over.
                                if (oBillingEquipment.BaseCycleCharges[iLastBaseCharge].NextBaseMethod >= 0)
                                {
                                    oEquipmentBaseCharge.NonAdjustedBaseAmount = oBillingEquipment.BaseCycleCharges[iLastBaseCharge].NextBaseAmount;
                                    // The unit amount is the amount divided by quantity when
                                    // quantity exceeds 1. Example: 300 over 3 gives 100.
                                    if (oBillingEquipment.Quantity > 1.0)
                                    {
                                        oEquipmentBaseCharge.UnitBaseAmount = Numeric.RoundCurrency((currency)((double)oEquipmentBaseCharge.NonAdjustedBaseAmount / oBillingEquipment.Quantity));
                                    }
                                    else
                                    {
                                        oEquipmentBaseCharge.UnitBaseAmount = oBillingEquipment.BaseCycleCharges[iLastBaseCharge].UnitBaseAmount;
                                    }

                                    if (oBillingEquipment.ContractDetailTypeID == 2)
                                    {
                                        oEquipmentBaseCharge.NonAdjustedLeaseAmount = oBillingEquipment.BaseCycleCharges[iLastBaseCharge].NonAdjustedLeaseAmount;
                                    }
                                }
                                else if (!oBillingEquipment.BaseCycleCharges[iLastBaseCharge].Prorated)
                                {
                                    // A previous charge that was not prorated passes on its
                                    // amounts and its whole rate shape.
                                    oEquipmentBaseCharge.UnitBaseAmount = oBillingEquipment.BaseCycleCharges[iLastBaseCharge].UnitBaseAmount;
                                    oEquipmentBaseCharge.NonAdjustedBaseAmount = oBillingEquipment.BaseCycleCharges[iLastBaseCharge].NonAdjustedBaseAmount;
                                    if (oBillingEquipment.ContractDetailTypeID == 2)
                                    {
                                        oEquipmentBaseCharge.NonAdjustedLeaseAmount = oBillingEquipment.BaseCycleCharges[iLastBaseCharge].NonAdjustedLeaseAmount;
                                    }

                                    oEquipmentBaseCharge.BaseRatePeriod = oBillingEquipment.BaseCycleCharges[iLastBaseCharge].BaseRatePeriod;
                                    oEquipmentBaseCharge.BaseRatePeriodType = oBillingEquipment.BaseCycleCharges[iLastBaseCharge].BaseRatePeriodType;
                                    oEquipmentBaseCharge.BaseBillingCycleMonths = oBillingEquipment.BaseCycleCharges[iLastBaseCharge].BaseBillingCycleMonths;
                                    oEquipmentBaseCharge.BaseBillingCycleDays = oBillingEquipment.BaseCycleCharges[iLastBaseCharge].BaseBillingCycleDays;
                                    oEquipmentBaseCharge.BaseBillingStartDate = oBillingEquipment.BaseCycleCharges[iLastBaseCharge].BaseBillingStartDate;
                                }
                                else
                                {
                                    // After a prorated previous charge, the equipment's current
                                    // amounts are used.
                                    oEquipmentBaseCharge.UnitBaseAmount = oBillingEquipment.UnitBaseAmount;
                                    oEquipmentBaseCharge.NonAdjustedBaseAmount = oBillingEquipment.CurNonAdjustedBaseAmount;
                                    if (oBillingEquipment.ContractDetailTypeID == 2)
                                    {
                                        oEquipmentBaseCharge.NonAdjustedLeaseAmount = oBillingEquipment.NonAdjustedLeaseAmount;
                                    }
                                }
                            }
                            else
                            {
                                // The first charge for this equipment uses its current amounts.
                                oEquipmentBaseCharge.UnitBaseAmount = oBillingEquipment.UnitBaseAmount;
                                oEquipmentBaseCharge.NonAdjustedBaseAmount = oBillingEquipment.CurNonAdjustedBaseAmount;
                                if (oBillingEquipment.ContractDetailTypeID == 2)
                                {
                                    oEquipmentBaseCharge.NonAdjustedLeaseAmount = oBillingEquipment.NonAdjustedLeaseAmount;
                                }
                            }
                            // Rate schedules are scanned unless prorate-bill-now-base applies
                            // without any kind of credit.
                            if ((!oBillingContract.ProrateBillNowBase || oBillingContract.IssueCredit || bCreditPastBillEnd) && (oBillingContract.SumIndividualBaseRates || oBillingEquipment.ContractDetailTypeID == 2))
                            {
                                CoCollection<CoSCContractRateSchedule> oSchedules = new CoCollection<CoSCContractRateSchedule>();
                                bool bEquipmentSchedules = false;
                                int iStartIndex = 0;
                                // Equipment schedules are used when the equipment has a pending
                                // schedule that reaches far enough, when it was billed past the
                                // charge start, or for a credit past the bill end. Ordinary
                                // schedules must reach the equipment end; cycle-of schedules must
                                // reach the charge start.
                                if ((oBillingEquipment.NextBaseScheduleDetailID != Basic.IDNull && (oBillingEquipment.MaxBaseScheduleDate >= oBillingEquipment.BaseToDate && !oBillingEquipment.MaxBaseScheduleDateIsCycleOf || oBillingEquipment.MaxBaseScheduleDate >= oEquipmentBaseCharge.BaseFromDate && oBillingEquipment.MaxBaseScheduleDateIsCycleOf)) || oBillingEquipment.BaseBilledThruDate > oEquipmentBaseCharge.BaseFromDate || bCreditPastBillEnd)
                                {
                                    oSchedules = oBillingEquipment.BaseRateSchedules;
                                    bEquipmentSchedules = true;
                                    iStartIndex = oBillingEquipment.NextEquipmentRateScheduleIndexToCheck;
                                }
                                else if (oBillingEquipment.ContractDetailTypeID != 2)
                                {
                                    // Otherwise, non-type-2 equipment uses the contract schedules
                                    // with its own contract resume index. Type 2 equipment is left
                                    // with an empty list, so nothing is scanned.
                                    oSchedules = oBillingContract.BaseRateSchedules;
                                    iStartIndex = oBillingEquipment.NextContractRateScheduleIndexToCheck;
                                }
                                // At most two passes are made. When the equipment's last schedule
                                // date equals this charge start and is a cycle-of date, pass 1
                                // uses the equipment schedules and pass 2 switches to the contract
                                // schedules.
                                bool bSecondPass = false;
                                int iPass = 0;
                                // The while condition admits pass 2 only when bSecondPass is set.
                                while (iPass == 0 || iPass == 1 && bSecondPass)
                                {
                                    ++iPass;
                                    // Pass 2 switches lists and clears bSecondPass, so no third
                                    // pass follows.
                                    if (oBillingEquipment.ContractDetailTypeID != 2 && bEquipmentSchedules && oBillingEquipment.MaxBaseScheduleDate == oEquipmentBaseCharge.BaseFromDate && oBillingEquipment.MaxBaseScheduleDateIsCycleOf)
                                    {
                                        if (iPass == 1)
                                        {
                                            bSecondPass = true;
                                        }
                                        else if (iPass == 2)
                                        {
                                            oSchedules = oBillingContract.BaseRateSchedules;
                                            iStartIndex = oBillingEquipment.NextContractRateScheduleIndexToCheck;
                                            bEquipmentSchedules = false;
                                            bSecondPass = false;
                                        }
                                        else
                                        {
                                            throw new AssertionFailedException("Too many rate schedule loops " + oBillingContract.ContractNumber + " : " + oBillingEquipment.EquipmentItemNumberForGUI + " : " + oBillingEquipment.SubLeaseNumberMajor + "." + oBillingEquipment.SubLeaseNumberMinor + " : Billing cycle: " + oEquipmentBaseCharge.BaseFromDate.ToShortDateString() + " - " + oEquipmentBaseCharge.BaseToDate.AddDays(-1.0).ToShortDateString());
                                        }
                                    }
                                    else
                                    {
                                        // A second pass outside the cycle-of case throws, naming
                                        // the contract, item, sublease and cycle.
                                        if (iPass != 1)
                                        {
                                            throw new AssertionFailedException("Too many rate schedule loops " + oBillingContract.ContractNumber + " : " + oBillingEquipment.EquipmentItemNumberForGUI + " : " + oBillingEquipment.SubLeaseNumberMajor + "." + oBillingEquipment.SubLeaseNumberMinor + " : Billing cycle: " + oEquipmentBaseCharge.BaseFromDate.ToShortDateString() + " - " + oEquipmentBaseCharge.BaseToDate.AddDays(-1.0).ToShortDateString());
                                        }
                                        bSecondPass = false;
                                    }

                                    // Scans from the resume index of whichever list is in use.
                                    for (int iSchedule = iStartIndex; iSchedule < oSchedules.Count; iSchedule++)
                                    {
                                        CoSCContractRateSchedule oSchedule = oSchedules[iSchedule];
                                        CoSCContractRateSchedule oNextSchedule = new CoSCContractRateSchedule();
                                        // Contract schedules without a DetailID are stepped over,
                                        // and the equipment's contract resume index moves past
                                        // them.
                                        if (!bEquipmentSchedules && oSchedule.DetailID == Basic.IDNull)
                                        {
                                            oBillingEquipment.NextContractRateScheduleIndexToCheck = iSchedule + 1;
                                        }
                                        else
                                        {
                                            if (oSchedules.Count > iSchedule + 1)
                                            {
                                                oNextSchedule = oSchedules[iSchedule + 1];
                                            }

                                            bool bScheduleMatches = false;
                                            int iDaysDiff = 0;
                                            // The cycle-method-1 timing rules used for the
                                            // contract charge apply to equipment schedules. They
                                            // apply to contract schedules only for method 2 in
                                            // iMode 1 with a real DetailID, and only after the
                                            // equipment's own schedules end before this charge.
                                            if (oSchedule.CycleMethod == 1 && (bEquipmentSchedules || (oSchedule.Method == 2 && iMode == 1 && oSchedule.DetailID != Basic.IDNull && oBillingEquipment.MaxBaseScheduleDate < oEquipmentBaseCharge.BaseFromDate)))
                                            {
                                                if (oSchedule.BeginDate == oEquipmentBaseCharge.BaseFromDate)
                                                {
                                                    bScheduleMatches = true;
                                                }
                                                else if (oSchedule.BeginDate >= oBaseCycles[iBaseCycle].CycleFromDate && oSchedule.BeginDate < oEquipmentBaseCharge.BaseFromDate && (oNextSchedule.BeginDate == Basic.DateNull || oNextSchedule.BeginDate >= oEquipmentBaseCharge.BaseFromDate))
                                                {
                                                    // The same match is used when the schedule begins
                                                    // earlier in the cycle and its successor begins at
                                                    // or after the charge start, or when there is none.
                                                    bScheduleMatches = true;
                                                }
                                                else if (oSchedule.BeginDate >= oEquipmentBaseCharge.BaseFromDate && oSchedule.BeginDate < oEquipmentBaseCharge.BaseToDate)
                                                {
                                                    // A schedule that begins inside the charge splits it
                                                    // there and ends this scan.
                                                    dtEquipmentFrom = oSchedule.BeginDate;
                                                    oEquipmentBaseCharge.BaseToDate = oSchedule.BeginDate;
                                                    break;
                                                }
                                                else if (oSchedule.BeginDate >= oEquipmentBaseCharge.BaseToDate)
                                                {
                                                    break;
                                                }
                                            }
                                            else
                                            {
                                                // Otherwise, a schedule with a real DetailID ends
                                                // the scan during either kind of credit.
                                                if (oSchedule.DetailID != Basic.IDNull && (oBillingContract.IssueCredit || bCreditPastBillEnd))
                                                {
                                                    break;
                                                }
                                                if (oSchedule.CycleMethod == 0)
                                                {
                                                    // Cycle-method-0 schedules match within 3 days of
                                                    // the charge end.
                                                    iDaysDiff = (int)oSchedule.BeginDate.Subtract(oEquipmentBaseCharge.BaseToDate).TotalDays;
                                                    if (Math.Abs(iDaysDiff) <= 3)
                                                    {
                                                        bScheduleMatches = true;
                                                    }
                                                }
                                            }

                                            if (bScheduleMatches)
                                            {
                                                // The next rate is computed from the charge amount,
                                                // unit amount, quantity and the equipment's contract
                                                // detail, then rounded to currency.
                                                currency curNextRate = Numeric.RoundCurrency(CalcNextRate((double)oEquipmentBaseCharge.NonAdjustedBaseAmount, (double)oEquipmentBaseCharge.UnitBaseAmount, oSchedule.DetailID, oSchedule.Method, oSchedule.RateIncreaseValue, oSchedule.RoundNoDigits, oBillingEquipment.SCContractDetailID, oEquipmentBaseCharge.Quantity, oBillingContract, oBillingEquipment));
                                                // The increase is recorded on the charge and on the
                                                // equipment only for schedules with a real DetailID.
                                                if (oSchedule.DetailID != Basic.IDNull)
                                                {
                                                    oEquipmentBaseCharge.NextBaseMethod = oSchedule.Method;
                                                    oEquipmentBaseCharge.NextBaseCycleMethod = oSchedule.CycleMethod;
                                                    oEquipmentBaseCharge.NextBaseRateIncreaseValue = oSchedule.RateIncreaseValue;
                                                    oEquipmentBaseCharge.NextBaseRoundNoDigits = oSchedule.RoundNoDigits;
                                                    oBillingEquipment.NextBaseMethod = oSchedule.Method;
                                                    oBillingEquipment.NextBaseRateIncreaseValue = oSchedule.RateIncreaseValue;
                                                    oBillingEquipment.NextBaseRoundNoDigits = oSchedule.RoundNoDigits;
                                                    oEquipmentBaseCharge.NextBaseAmount = curNextRate;
                                                    oBillingEquipment.NextBaseAmount = oEquipmentBaseCharge.NextBaseAmount;
                                                }
                                                else if (oEquipmentBaseCharge.BaseToDate == oBillingContract.NonAdjustedBaseLastBillingDate)
                                                {
                                                    // Without a DetailID, at the contract's last
                                                    // non-adjusted billing date, the next amount resets
                                                    // to the equipment's current amount.
                                                    oEquipmentBaseCharge.NextBaseMethod = 0;
                                                    oEquipmentBaseCharge.NextBaseAmount = oBillingEquipment.CurNonAdjustedBaseAmount;
                                                }

                                                // Cycle-method-1 schedules change this charge's own
                                                // amount.
                                                if (oSchedule.CycleMethod == 1)
                                                {
                                                    if (oSchedule.DetailID != Basic.IDNull)
                                                    {
                                                        // With a real DetailID, only the amount changes.
                                                        oEquipmentBaseCharge.NonAdjustedBaseAmount = curNextRate;
                                                    }
                                                    else if (oSchedule.BaseRatePeriod != 0.0)
                                                    {
                                                        // With a rate period, the cycle shape is also taken
                                                        // from the schedule.
                                                        if (oBillingEquipment.ContractDetailTypeID != 2)
                                                        {
                                                            oEquipmentBaseCharge.NonAdjustedBaseAmount = curNextRate;
                                                        }
                                                        else
                                                        {
                                                            // Type 2 equipment takes its lease, principal,
                                                            // interest and distribution code from the schedule
                                                            // instead of a base amount.
                                                            oEquipmentBaseCharge.NonAdjustedLeaseAmount = (currency)oSchedule.RateIncreaseValue;
                                                            oEquipmentBaseCharge.NonAdjustedPrincipalAmount = oSchedule.PrincipalAmount;
                                                            oEquipmentBaseCharge.NonAdjustedInterestAmount = oSchedule.InterestAmount;
                                                            oEquipmentBaseCharge.DistCodeDetailTypeID = oSchedule.DistCodeDetailTypeID;
                                                        }
                                                        oEquipmentBaseCharge.BaseBillingCycleMonths = oSchedule.CycleMonths;
                                                        oEquipmentBaseCharge.BaseBillingCycleDays = oSchedule.CycleDays;
                                                        oEquipmentBaseCharge.BaseRatePeriod = oSchedule.BaseRatePeriod;
                                                        oEquipmentBaseCharge.BaseRatePeriodType = oSchedule.BaseRatePeriodType;
                                                        oEquipmentBaseCharge.BaseBillingStartDate = oSchedule.BillingStartDate;
                                                    }
                                                    else
                                                    {
                                                        // Without a rate period, the shape is derived from
                                                        // the historical cycle, as for contract charges.
                                                        double baseRatePeriod2 = 0.0;
                                                        int baseBillingCycleMonths2 = 0;
                                                        int baseBillingCycleDays2 = 0;
                                                        currency nonAdjustedBaseAmount2 = (currency)0;
                                                        CoSCContract.enumBaseRatePeriodType baseRatePeriodType2 = CoSCContract.enumBaseRatePeriodType.btNotSet;
                                                        // CycleToDate + 1 passes an exclusive end.
                                                        CalculateBaseRatePeriodOnHistoricalCycleCharge(oBillingContract, oBillingEquipment, oSchedule.CycleFromDate, oSchedule.CycleToDate.AddDays(1.0), oSchedule.BilledAmount, curNextRate, ref baseRatePeriod2, ref baseRatePeriodType2, ref baseBillingCycleMonths2, ref baseBillingCycleDays2, ref nonAdjustedBaseAmount2);
                                                        oEquipmentBaseCharge.NonAdjustedBaseAmount = nonAdjustedBaseAmount2;
                                                        oEquipmentBaseCharge.BaseBillingCycleMonths = baseBillingCycleMonths2;
                                                        oEquipmentBaseCharge.BaseBillingCycleDays = baseBillingCycleDays2;
                                                        oEquipmentBaseCharge.BaseRatePeriod = baseRatePeriod2;
                                                        oEquipmentBaseCharge.BaseRatePeriodType = baseRatePeriodType2;
                                                    }
                                                }

                                                // A following schedule that begins before the loop
                                                // position splits the charge there.
                                                if (oNextSchedule.BeginDate != Basic.DateNull)
                                                {
                                                    if (bEquipmentSchedules)
                                                    {
                                                        if (oSchedule.DetailID != Basic.IDNull && oNextSchedule.DetailID != Basic.IDNull)
                                                        {
                                                            oBillingEquipment.NextBaseIncreaseDate = oNextSchedule.BeginDate;
                                                            oBillingEquipment.NextBaseScheduleDetailID = oNextSchedule.DetailID;
                                                        }
                                                        // Only equipment schedules update the next increase
                                                        // date, and only when both schedules have DetailIDs.
                                                        if (oSchedule.CycleMethod == 1 && oNextSchedule.BeginDate < dtEquipmentFrom)
                                                        {
                                                            dtEquipmentFrom = oNextSchedule.BeginDate;
                                                            oEquipmentBaseCharge.BaseToDate = oNextSchedule.BeginDate;
                                                        }
                                                    }
                                                    else if (oSchedule.CycleMethod == 1 && oNextSchedule.BeginDate < dtEquipmentFrom)
                                                    {
                                                        dtEquipmentFrom = oNextSchedule.BeginDate;
                                                        oEquipmentBaseCharge.BaseToDate = oNextSchedule.BeginDate;
                                                    }
                                                }
                                                else if (bEquipmentSchedules && oSchedule.DetailID != Basic.IDNull && oNextSchedule.BeginDate == Basic.DateNull)
                                                {
                                                    oBillingEquipment.NextBaseIncreaseDate = Basic.DateNull;
                                                    oBillingEquipment.NextBaseScheduleDetailID = 0;
                                                }

                                                // The resume index is saved on whichever list
                                                // matched. Scanning continues after a match.
                                                if (bEquipmentSchedules)
                                                {
                                                    oBillingEquipment.NextEquipmentRateScheduleIndexToCheck = iSchedule + 1;
                                                }
                                                else
                                                {
                                                    oBillingEquipment.NextContractRateScheduleIndexToCheck = iSchedule + 1;
                                                }
                                            }
                                            oSchedule = null;
                                            oNextSchedule = null;
                                        }
                                    }
                                    oSchedules = null;
                                }
                            }
                            // This is the full-period amount before proration.
                            oEquipmentBaseCharge.BaseAmount = oEquipmentBaseCharge.NonAdjustedBaseAmount;
                        }

                        // Type 2 keeps its own non-adjusted lease amount.
                        if (oBillingEquipment.ContractDetailTypeID == 2)
                        {
                            oEquipmentBaseCharge.LeaseAmount = oEquipmentBaseCharge.NonAdjustedLeaseAmount;
                        }
                        else if (oBillingContract.LeaseSumIndividualAmounts)
                        {
                            // Other equipment takes the equipment lease amount only when lease
                            // amounts are summed.
                            oEquipmentBaseCharge.NonAdjustedLeaseAmount = oBillingEquipment.NonAdjustedLeaseAmount;
                            oEquipmentBaseCharge.LeaseAmount = oBillingEquipment.NonAdjustedLeaseAmount;
                        }

                        bool bProrated = false;
                        double dProratePercent = 0.0;
                        double dLeaseProratePercent = 0.0;
                        bool bProrateStart = false;
                        bool bProrateEnd = false;
                        // A credit past the bill end prorates from the bill start to the charge
                        // end over the charge window, and marks the equipment ProrateEnd when the
                        // charge bills.
                        if (bCreditPastBillEnd)
                        {
                            bProrateEnd = oEquipmentBaseCharge.Bill;
                            if (!oBillingEquipment.ProrateEnd & bProrateEnd)
                            {
                                oBillingEquipment.ProrateEnd = true;
                            }
                            // The same window is used for the lease percent when lease amounts are
                            // summed.
                            dProratePercent = CalcBaseProratedPercent(oBillingEquipment.BillStartDateEx, oEquipmentBaseCharge.BaseToDate, oEquipmentBaseCharge.BaseFromDate, oEquipmentBaseCharge.BaseToDate, oEquipmentBaseCharge.BaseBillingStartDate, oEquipmentBaseCharge.BaseBillingCycleMonths, oEquipmentBaseCharge.BaseBillingCycleDays, oEquipmentBaseCharge.BaseRatePeriod, oEquipmentBaseCharge.BaseRatePeriodType, out bProrated, false);
                            if (oEquipmentBaseCharge.LeaseAmount != (currency)0 && oBillingContract.LeaseSumIndividualAmounts && oBillingEquipment.ContractDetailTypeID != 2)
                            {
                                dLeaseProratePercent = CalcBaseProratedPercent(oBillingEquipment.BillStartDateEx, oEquipmentBaseCharge.BaseToDate, oEquipmentBaseCharge.BaseFromDate, oEquipmentBaseCharge.BaseToDate, oEquipmentBaseCharge.BaseBillingStartDate, oEquipmentBaseCharge.BaseBillingCycleMonths, oEquipmentBaseCharge.BaseBillingCycleDays, oEquipmentBaseCharge.BaseBillingCycleMonths, CoSCContract.enumBaseRatePeriodType.btMonth, out bProrated, false);
                            }
                        }
                        else
                        {
                            // A billed charge trimmed at its start to the equipment start or the
                            // bill start marks the equipment ProrateStart. These flags are only
                            // ever set to true here.
                            bProrateStart = (oEquipmentBaseCharge.Bill && oEquipmentBaseCharge.BaseFromDate != oEquipmentBaseCharge.NonAdjustedBaseFromDate && (oBillingEquipment.StartDateEx == oEquipmentBaseCharge.BaseFromDate || oBillingEquipment.BillStartDateEx == oEquipmentBaseCharge.BaseFromDate));
                            if (!oBillingEquipment.ProrateStart & bProrateStart)
                            {
                                oBillingEquipment.ProrateStart = true;
                            }
                            // A charge trimmed at its end to the equipment end or the bill end
                            // marks ProrateEnd.
                            bProrateEnd = (oEquipmentBaseCharge.Bill && oEquipmentBaseCharge.BaseToDate != oEquipmentBaseCharge.NonAdjustedBaseToDate && (oBillingEquipment.EndDateEx == oEquipmentBaseCharge.BaseToDate || oBillingEquipment.BillEndDateEx == oEquipmentBaseCharge.BaseToDate));
                            if (!oBillingEquipment.ProrateEnd & bProrateEnd)
                            {
                                oBillingEquipment.ProrateEnd = true;
                            }

                            // Normal charges prorate the bill period over the charge window.
                            dProratePercent = CalcBaseProratedPercent(oBillingEquipment.BillStartDateEx, oBillingEquipment.BillEndDateEx, oEquipmentBaseCharge.BaseFromDate, oEquipmentBaseCharge.BaseToDate, oEquipmentBaseCharge.BaseBillingStartDate, oEquipmentBaseCharge.BaseBillingCycleMonths, oEquipmentBaseCharge.BaseBillingCycleDays, oEquipmentBaseCharge.BaseRatePeriod, oEquipmentBaseCharge.BaseRatePeriodType, out bProrated, false);
                            if (oEquipmentBaseCharge.LeaseAmount != (currency)0 && oBillingContract.LeaseSumIndividualAmounts && oBillingEquipment.ContractDetailTypeID != 2)
                            {
                                dLeaseProratePercent = CalcBaseProratedPercent(oBillingEquipment.BillStartDateEx, oBillingEquipment.BillEndDateEx, oEquipmentBaseCharge.BaseFromDate, oEquipmentBaseCharge.BaseToDate, oEquipmentBaseCharge.BaseBillingStartDate, oEquipmentBaseCharge.BaseBillingCycleMonths, oEquipmentBaseCharge.BaseBillingCycleDays, oEquipmentBaseCharge.BaseBillingCycleMonths, CoSCContract.enumBaseRatePeriodType.btMonth, out bProrated, false);
                            }
                        }
                        // Stored before any manual amount replaces the calculated one.
                        oEquipmentBaseCharge.ProrateAdjustmentPercent = dProratePercent;
                        // A manual prorate-start amount (ProrateStartAutoCalc false) replaces the
                        // calculation on the billed charge where the bill start falls. It also
                        // applies where the equipment was billed with the contract.
                        if (oBillingEquipment.ProrateStart && oEquipmentBaseCharge.Bill && dProratePercent != 0.0 && (oBillingEquipment.BillStartDate >= oEquipmentBaseCharge.BaseFromDate || bBilledWithContract) && oBillingEquipment.BillStartDate < oEquipmentBaseCharge.BaseToDate && !oBillingEquipment.ProrateStartAutoCalc)
                        {
                            currency curProrateAmount = oBillingEquipment.ProrateStartAmount;
                            if (bBilledWithContract)
                            {
                                // When the bill start was already billed with the contract, the
                                // amount is split by days. If the bill start is inside the charge,
                                // this charge gets the amount minus the share of days billed
                                // beyond it; otherwise it gets the share of days it covers.
                                if (!(oBillingContract.BaseBilledThruDate < oEquipmentBaseCharge.BaseToDate) || !(oBillingEquipment.BillStartDate >= oEquipmentBaseCharge.BaseFromDate))
                                {
                                    double dRatio = 0.0;
                                    if (oBillingEquipment.BillStartDate >= oEquipmentBaseCharge.BaseFromDate)
                                    {
                                        // Example: bill start 10 Jan and contract billed thru 31
                                        // Jan give 22 billed days. A 10-day charge gives (22 - 10)
                                        // / 22 of 220, which is 120, so this charge gets 220 - 120
                                        // = 100.
                                        double dBilledDays = oBillingContract.BaseBilledThruDate.AddDays(1.0).Subtract(oBillingEquipment.BillStartDate).TotalDays;
                                        dRatio = (dBilledDays - oEquipmentBaseCharge.BaseToDate.Subtract(oEquipmentBaseCharge.BaseFromDate).TotalDays) / dBilledDays;
                                        curProrateAmount = Numeric.RoundCurrency((currency)((double)curProrateAmount * dRatio));
                                        curProrateAmount = oBillingEquipment.ProrateStartAmount - curProrateAmount;
                                    }
                                    else
                                    {
                                        // Example: a 5-day charge out of 22 billed days gets 5/22
                                        // of the amount.
                                        dRatio = oEquipmentBaseCharge.BaseToDate.Subtract(oEquipmentBaseCharge.BaseFromDate).TotalDays / oBillingContract.BaseBilledThruDate.AddDays(1.0).Subtract(oBillingEquipment.BillStartDate).TotalDays;
                                        curProrateAmount = Numeric.RoundCurrency((currency)((double)curProrateAmount * dRatio));
                                    }
                                }
                            }
                            // The charge counts as prorated whatever percent was calculated.
                            bProrated = true;
                            oEquipmentBaseCharge.BaseAmount = curProrateAmount;
                            // The full-period amount is backed out of the manual amount. Example:
                            // 100 at 0.5 gives 200. The condition above guarantees dProratePercent
                            // is not zero.
                            oEquipmentBaseCharge.NonAdjustedBaseAmount = Numeric.RoundCurrency((currency)((double)curProrateAmount * (1.0 / dProratePercent)));
                        }
                        else if (oBillingEquipment.ProrateEnd && oEquipmentBaseCharge.Bill && dProratePercent != 0.0 && (oBillingEquipment.BillEndDate >= oEquipmentBaseCharge.BaseFromDate || bCreditPastBillEnd) && oBillingEquipment.BillEndDate <= oEquipmentBaseCharge.BaseToDate && !oBillingEquipment.ProrateEndAutoCalc)
                        {
                            // A manual prorate-end amount works the same way for the charge that
                            // holds the bill end.
                            currency curProrateAmount = oBillingEquipment.ProrateEndAmount;
                            if (bCreditPastBillEnd)
                            {
                                // When crediting past the bill end, the days are measured from the
                                // equipment's own billed-thru date back to the bill end.
                                if (!(oBillingEquipment.BaseBilledThruDate < oEquipmentBaseCharge.BaseToDate) || !(oBillingEquipment.BillEndDate >= oEquipmentBaseCharge.BaseFromDate))
                                {
                                    double dRatio = 0.0;
                                    if (oBillingEquipment.BillEndDate >= oEquipmentBaseCharge.BaseFromDate)
                                    {
                                        // Example: billed thru 29 Feb and a bill end of 20 Feb
                                        // give 10 days; a 4-day charge keeps the amount minus 6/10
                                        // of it.
                                        double dBilledDays = oBillingEquipment.BaseBilledThruDate.AddDays(1.0).Subtract(oBillingEquipment.BillEndDate).TotalDays;
                                        dRatio = (dBilledDays - oEquipmentBaseCharge.BaseToDate.Subtract(oEquipmentBaseCharge.BaseFromDate).TotalDays) / dBilledDays;
                                        curProrateAmount = Numeric.RoundCurrency((currency)((double)curProrateAmount * dRatio));
                                        curProrateAmount = oBillingEquipment.ProrateEndAmount - curProrateAmount;
                                    }
                                    else
                                    {
                                        dRatio = oEquipmentBaseCharge.BaseToDate.Subtract(oEquipmentBaseCharge.BaseFromDate).TotalDays / oBillingEquipment.BaseBilledThruDate.AddDays(1.0).Subtract(oBillingEquipment.BillEndDate).TotalDays;
                                        curProrateAmount = Numeric.RoundCurrency((currency)((double)curProrateAmount * dRatio));
                                    }
                                }

                                // A credit takes the negated amount.
                                oEquipmentBaseCharge.BaseAmount = -curProrateAmount;
                            }
                            else
                            {
                                oEquipmentBaseCharge.BaseAmount = curProrateAmount;
                            }
                            bProrated = true;
                            // In iMode 2 with summed rates, when accrual falls short of the charge
                            // end, the non-adjusted amount is left unchanged.
                            if (iMode != 2 || !(oBillingEquipment.BaseAccruedThruDate < oEquipmentBaseCharge.BaseToDate) || !oBillingContract.SumIndividualBaseRates)
                            {
                                oEquipmentBaseCharge.NonAdjustedBaseAmount = Numeric.RoundCurrency((currency)((double)curProrateAmount * (1.0 / dProratePercent)));
                            }
                        }
                        else if (oBillingContract.SumIndividualBaseRates || oBillingEquipment.ContractDetailTypeID == 2)
                        {
                            // Otherwise the calculated percent scales the base amount, or the
                            // lease amount for type 2.
                            if (oBillingEquipment.ContractDetailTypeID != 2)
                            {
                                oEquipmentBaseCharge.BaseAmount = Numeric.RoundCurrency((currency)((double)oEquipmentBaseCharge.BaseAmount * dProratePercent));
                            }
                            else
                            {
                                oEquipmentBaseCharge.LeaseAmount = Numeric.RoundCurrency((currency)((double)oEquipmentBaseCharge.LeaseAmount * dProratePercent));
                                // Interest-principal charges scale the principal and take interest
                                // as the remainder, so the two always add up to the lease amount.
                                if (oEquipmentBaseCharge.DistCodeDetailTypeID == CoSCContractBaseDistributionDetail.enumDistCodeDetailType.enInterestPrincipal)
                                {
                                    oEquipmentBaseCharge.PrincipalAmount = Numeric.RoundCurrency((currency)((double)oEquipmentBaseCharge.NonAdjustedPrincipalAmount * dProratePercent));
                                    oEquipmentBaseCharge.InterestAmount = oEquipmentBaseCharge.LeaseAmount - oEquipmentBaseCharge.PrincipalAmount;
                                }
                                else if (oEquipmentBaseCharge.BaseFromDate >= oBillingEquipment.LeasePaymentStartDate && oEquipmentBaseCharge.BaseToDate <= oBillingEquipment.LeasePaymentEndDate)
                                {
                                    // A type 2 charge inside the lease payment window without an
                                    // interest-principal code throws, naming the contract, item,
                                    // sublease and cycle.
                                    throw new AssertionFailedException("Amortization schedule was not found for " + oBillingContract.ContractNumber + " : " + oBillingEquipment.EquipmentItemNumberForGUI + " : " + oBillingEquipment.SubLeaseNumberMajor + "." + oBillingEquipment.SubLeaseNumberMinor + " : Billing cycle: " + oEquipmentBaseCharge.BaseFromDate.ToShortDateString() + " - " + oEquipmentBaseCharge.BaseToDate.AddDays(-1.0).ToShortDateString());
                                }
                            }
                        }

                        // Summed lease amounts on non-type-2 equipment use the separate lease
                        // percent.
                        if (oEquipmentBaseCharge.LeaseAmount != (currency)0 && oBillingContract.LeaseSumIndividualAmounts && oBillingEquipment.ContractDetailTypeID != 2)
                        {
                            oEquipmentBaseCharge.LeaseAmount = Numeric.RoundCurrency((currency)((double)oEquipmentBaseCharge.LeaseAmount * dLeaseProratePercent));
                        }

                        // Credits flip the sign of the base, lease, principal and interest
                        // amounts, and set the equipment's BaseBillingTypeID to 2.
                        if (bCreditPastBillEnd)
                        {
                            oEquipmentBaseCharge.BaseAmount = -oEquipmentBaseCharge.BaseAmount;
                            oEquipmentBaseCharge.LeaseAmount = -oEquipmentBaseCharge.LeaseAmount;
                            oEquipmentBaseCharge.PrincipalAmount = -oEquipmentBaseCharge.PrincipalAmount;
                            oEquipmentBaseCharge.InterestAmount = -oEquipmentBaseCharge.InterestAmount;
                            oBillingEquipment.BaseBillingTypeID = 2;
                            // The temp billed-thru date is pulled back to the day before the
                            // credited charge.
                            if (oBillingEquipment.TempBaseBilledThruDate > oEquipmentBaseCharge.BaseFromDate.AddDays(-1.0))
                            {
                                oBillingEquipment.TempBaseBilledThruDate = oEquipmentBaseCharge.BaseFromDate.AddDays(-1.0);
                            }
                        }

                        // Unit amount: the base divided by quantity when quantity exceeds 1 (150
                        // over 3 gives 50); the base itself at quantity 1 with a non-zero unit;
                        // zero otherwise and for type 2.
                        if ((oBillingEquipment.Quantity > 1.0 || (oBillingEquipment.Quantity == 1.0 && oEquipmentBaseCharge.UnitBaseAmount != (currency)0)) && oBillingEquipment.ContractDetailTypeID != 2)
                        {
                            if (oBillingEquipment.Quantity > 1.0)
                            {
                                oEquipmentBaseCharge.UnitBaseAmount = Numeric.RoundCurrency((currency)((double)oEquipmentBaseCharge.BaseAmount / oBillingEquipment.Quantity));
                            }
                            else
                            {
                                oEquipmentBaseCharge.UnitBaseAmount = oEquipmentBaseCharge.BaseAmount;
                            }
                        }
                        else
                        {
                            oEquipmentBaseCharge.UnitBaseAmount = (currency)0;
                        }

                        oEquipmentBaseCharge.Prorated = bProrated;
                        // Prorate cycles also accumulate the equipment's previous base amount,
                        // with the window start set once and the end set to the latest charge.
                        if (oBaseCycles[iBaseCycle].Type == CoSCBillingCycleCharge.enumType.ectProrate)
                        {
                            oBillingEquipment.PrevBaseAmount = oBillingEquipment.PrevBaseAmount + oEquipmentBaseCharge.BaseAmount;
                            if (oBillingEquipment.PrevBaseFromDate == Basic.DateNull)
                            {
                                oBillingEquipment.PrevBaseFromDate = oEquipmentBaseCharge.BaseFromDate;
                            }
                            oBillingEquipment.PrevBaseToDate = oEquipmentBaseCharge.BaseToDate;
                        }
                        // The equipment amounts are added into the contract's latest base charge.
                        // A prorated equipment charge marks that contract charge as prorated.
                        CoSCBillingContractBaseCycleCharge oLastContractBaseCharge = oBillingContract.BaseCycleCharges[oBillingContract.BaseCycleCharges.Count - 1];
                        oLastContractBaseCharge.BaseAmount = oLastContractBaseCharge.BaseAmount + oEquipmentBaseCharge.BaseAmount;
                        oLastContractBaseCharge = oBillingContract.BaseCycleCharges[oBillingContract.BaseCycleCharges.Count - 1];
                        oLastContractBaseCharge.LeaseAmount = oLastContractBaseCharge.LeaseAmount + oEquipmentBaseCharge.LeaseAmount;
                        if (oEquipmentBaseCharge.Prorated)
                        {
                            oBillingContract.BaseCycleCharges[oBillingContract.BaseCycleCharges.Count - 1].Prorated = true;
                        }
                        // The contract and equipment totals include the charge.
                        oBillingContract.BaseAmount = oBillingContract.BaseAmount + oEquipmentBaseCharge.BaseAmount;
                        oBillingContract.LeaseAmount = oBillingContract.LeaseAmount + oEquipmentBaseCharge.LeaseAmount;
                        oBillingEquipment.BaseCycleCharges.Add(oEquipmentBaseCharge);
                        oBillingEquipment.BaseAmount = oBillingEquipment.BaseAmount + oEquipmentBaseCharge.BaseAmount;
                        oBillingEquipment.LeaseAmount = oBillingEquipment.LeaseAmount + oEquipmentBaseCharge.LeaseAmount;
                        // Unless unearned balances are being cleared, the unearned balance is
                        // updated here.
                        if (!oBillingContract.ClearUnearnedBalances)
                        {
                            // The unearned balance grows by the charge when the cycle starts at or
                            // after the billed-thru date and the bill end lies more than a day
                            // past it, or when the equipment is credited (BaseBillingTypeID 2).
                            // Lease, interest and post-term amounts go to their own balances by
                            // distribution code.
                            if ((oBillingEquipment.BaseBilledThruDate <= oBaseCycles[iBaseCycle].CycleFromDate && oBillingEquipment.BillEndDateEx > Basic.DateAddDays(oBillingEquipment.BaseBilledThruDate, 1)) || oBillingEquipment.BaseBillingTypeID == 2)
                            {
                                oBillingEquipment.TempUnearnedBalance = oBillingEquipment.TempUnearnedBalance + oEquipmentBaseCharge.BaseAmount;
                                if (oEquipmentBaseCharge.DistCodeDetailTypeID == CoSCContractBaseDistributionDetail.enumDistCodeDetailType.enLease)
                                {
                                    oBillingEquipment.TempUnearnedLeaseBalance = oBillingEquipment.TempUnearnedLeaseBalance + oEquipmentBaseCharge.LeaseAmount;
                                }
                                else if (oEquipmentBaseCharge.DistCodeDetailTypeID == CoSCContractBaseDistributionDetail.enumDistCodeDetailType.enInterestPrincipal)
                                {
                                    oBillingEquipment.TempUnearnedInterestBalance = oBillingEquipment.TempUnearnedInterestBalance + oEquipmentBaseCharge.InterestAmount;
                                }
                                else if (oEquipmentBaseCharge.DistCodeDetailTypeID == CoSCContractBaseDistributionDetail.enumDistCodeDetailType.enLeasePostTerm)
                                {
                                    oBillingEquipment.TempUnearnedLeasePostTermBalance = oBillingEquipment.TempUnearnedLeasePostTermBalance + oEquipmentBaseCharge.LeaseAmount;
                                }
                            }
                            else if (oBillingEquipment.ProrateEnd && oEquipmentBaseCharge.BaseToDate > oBillingEquipment.TempBaseBilledThruDate && oBillingEquipment.BaseBilledThruDate > oBillingEquipment.BillEndDate && oBillingEquipment.BillEndDate != Basic.DateNull)
                            {
                                // For a prorated end on equipment billed beyond its bill end, the
                                // balance gets this charge minus a full-cycle amount computed over
                                // the raw cycle end. Example: a full amount of 300 and a charge of
                                // 100 add -200.
                                double dFullProratePercent = 0.0;
                                currency curFullCycleAmount = SC_CalcBaseProratedAmount(oBillingEquipment.BillStartDateEx, oEquipmentBaseCharge.NonAdjustedBaseToDate, oEquipmentBaseCharge.BaseFromDate, oEquipmentBaseCharge.NonAdjustedBaseToDate, oEquipmentBaseCharge.BaseBillingStartDate, oEquipmentBaseCharge.BaseBillingCycleMonths, oEquipmentBaseCharge.BaseBillingCycleDays, oEquipmentBaseCharge.BaseRatePeriod, oEquipmentBaseCharge.BaseRatePeriodType, oEquipmentBaseCharge.NonAdjustedBaseAmount, out dFullProratePercent, out bProrated);
                                oBillingEquipment.TempUnearnedBalance = oBillingEquipment.TempUnearnedBalance + (-curFullCycleAmount + oEquipmentBaseCharge.BaseAmount);
                            }
                        }
                    }

                    oEquipmentBaseCharge = null;
                    // Per-period misc charges bound to lease or base but not to overage are set up
                    // for this equipment in every base cycle.
                    if (bTryToBillBase)
                    {
                        for (int iMisc = 0; iMisc < oBillingEquipment.MiscCharges.Count; iMisc++)
                        {
                            CoSCBillingContractMiscCharge oMiscCharge = oBillingEquipment.MiscCharges[iMisc];
                            // Other charges are deferred to the end.
                            if (oMiscCharge.BillFrequencyID != MiscChargeBillFrequencies.BillForPeriod || oMiscCharge.Method == 1)
                            {
                                bHasDeferredMiscCharges = true;
                            }
                            else if ((oMiscCharge.BillWithID & MiscChargeBillWiths.LeaseAndBase) != 0 && (oMiscCharge.BillWithID & MiscChargeBillWiths.Overage) == 0 && oMiscCharge.BillFrequencyID == MiscChargeBillFrequencies.BillForPeriod)
                            {
                                CalcBillingOrAccrualForContract_SetUpMiscCharges(oMiscCharge, iBaseCycle, oBaseCycles[iBaseCycle], 1.0, oBillingContract, oBillingEquipment);
                            }
                            oMiscCharge = null;
                        }
                    }
                    // Equipment overage windows are recomputed after each base cycle, but only
                    // when overage cycles exist.
                    if (oOverageCycles.Count > 0)
                    {
                        if (oBillingEquipment.ContractDetailTypeID != 2)
                        {
                            // This covers equipment billing now and, outside prorate-bill-now,
                            // equipment not yet overage billed through its end.
                            if (oBillingEquipment.ThisEquipmentIsOnAMeterGroupThatIsBillingNow || !oBillingContract.ProrateBillNowOverages && !oBillingEquipment.HasBeenOverageBilledThruItsEndDate)
                            {
                                // The window is clipped to the contract overage window, and a
                                // start or end outside it clears both dates. Example: contract 1
                                // Jan–1 Apr and equipment 15 Feb–1 Mar give 15 Feb–1 Mar;
                                // equipment starting 1 Apr gets no window.
                                if (oBillingEquipment.StartDateEx < oBillingContract.OverageToDate && oBillingEquipment.StartDateEx > oBillingContract.OverageFromDate)
                                {
                                    oBillingEquipment.OverageFromDate = oBillingEquipment.StartDateEx;
                                }
                                else if (oBillingEquipment.StartDateEx <= oBillingContract.OverageFromDate)
                                {
                                    oBillingEquipment.OverageFromDate = oBillingContract.OverageFromDate;
                                }
                                else
                                {
                                    oBillingEquipment.OverageFromDate = Basic.DateNull;
                                    oBillingEquipment.OverageToDate = Basic.DateNull;
                                }
                                // The end is clipped only when a start survived.
                                if (oBillingEquipment.OverageFromDate != Basic.DateNull)
                                {
                                    if (oBillingEquipment.EndDateEx < oBillingContract.OverageToDate && oBillingEquipment.EndDateEx > oBillingContract.OverageFromDate)
                                    {
                                        oBillingEquipment.OverageToDate = oBillingEquipment.EndDateEx;
                                    }
                                    else if (oBillingEquipment.EndDateEx >= oBillingContract.OverageToDate)
                                    {
                                        oBillingEquipment.OverageToDate = oBillingContract.OverageToDate;
                                    }
                                    else
                                    {
                                        oBillingEquipment.OverageFromDate = Basic.DateNull;
                                        oBillingEquipment.OverageToDate = Basic.DateNull;
                                    }
                                }
                            }
                        }
                        // A collapsed equipment window is cleared.
                        if (oBillingEquipment.OverageToDate <= oBillingEquipment.OverageFromDate && oBillingEquipment.OverageToDate != Basic.DateNull)
                        {
                            oBillingEquipment.OverageFromDate = Basic.DateNull;
                            oBillingEquipment.OverageToDate = Basic.DateNull;
                        }
                    }
                    oBillingEquipment = null;
                }

                // Meter group base charges are built for groups with BillMeterGroupBaseAmount when
                // at least one meter's equipment base window overlaps the cycle.
                for (int iGroup = 0; iGroup < oBillingContract.MeterGroups.Count; iGroup++)
                {
                    CoSCBillingMeterGroup oMeterGroup = oBillingContract.MeterGroups[iGroup];
                    if (oMeterGroup.BillMeterGroupBaseAmount)
                    {
                        CoSCBillingMeterGroupBaseCycleCharge oGroupBaseCharge = new CoSCBillingMeterGroupBaseCycleCharge();
                        DateTime cycleFromDate = oBaseCycles[iBaseCycle].CycleFromDate;
                        DateTime cycleToDate = oBaseCycles[iBaseCycle].CycleToDate;
                        DateTime dtEarliestBaseFrom = Basic.DateNull;
                        DateTime dtLatestBaseTo = Basic.DateNull;
                        int iActiveMeters = 0;
                        // Tracks the earliest start and latest end among the overlapping meters'
                        // equipment base windows, which the equipment pass just above set.
                        for (int iMeter = 0; iMeter < oMeterGroup.Meters.Count; iMeter++)
                        {
                            CoSCBillingMeter oMeter = new CoSCBillingMeter();
                            oMeter = oMeterGroup.Meters[iMeter];
                            if (oMeter.BillingEquipment.BaseFromDate < cycleToDate && oMeter.BillingEquipment.BaseToDate > cycleFromDate)
                            {
                                if (dtEarliestBaseFrom == Basic.DateNull || dtEarliestBaseFrom > oMeter.BillingEquipment.BaseFromDate)
                                {
                                    dtEarliestBaseFrom = oMeter.BillingEquipment.BaseFromDate;
                                }
                                if (dtLatestBaseTo == Basic.DateNull || dtLatestBaseTo < oMeter.BillingEquipment.BaseToDate)
                                {
                                    dtLatestBaseTo = oMeter.BillingEquipment.BaseToDate;
                                }
                                iActiveMeters++;
                            }
                            oMeter = null;
                        }
                        // Groups with no overlapping meter get no charge for this cycle.
                        if (iActiveMeters > 0)
                        {
                            oGroupBaseCharge.CycleChargeDetailID = iBaseCycle + 1;
                            oGroupBaseCharge.CycleType = oBaseCycles[iBaseCycle].Type;
                            oGroupBaseCharge.BaseFromDate = cycleFromDate;
                            oGroupBaseCharge.BaseToDate = cycleToDate;
                            oGroupBaseCharge.NonAdjustedBaseFromDate = oBaseCycles[iBaseCycle].CycleFromDate;
                            oGroupBaseCharge.NonAdjustedBaseToDate = oBaseCycles[iBaseCycle].CycleToDate;
                            // The charge start moves up to the later of the meters' span and the
                            // contract start.
                            if (oBillingContract.StartDateEx > dtEarliestBaseFrom)
                            {
                                dtEarliestBaseFrom = oBillingContract.StartDateEx;
                            }
                            if (dtEarliestBaseFrom > cycleFromDate)
                            {
                                oGroupBaseCharge.BaseFromDate = dtEarliestBaseFrom;
                                cycleFromDate = dtEarliestBaseFrom;
                            }
                            else
                            {
                                oGroupBaseCharge.BaseFromDate = cycleFromDate;
                            }
                            // The meters' end is capped at ExpDateEx.
                            if (oBillingContract.ExpDateEx < dtLatestBaseTo)
                            {
                                dtLatestBaseTo = oBillingContract.ExpDateEx;
                            }
                            // Without a credit, a shorter span ends the charge early.
                            if (dtLatestBaseTo < cycleToDate)
                            {
                                if (!bIssueCredit)
                                {
                                    oGroupBaseCharge.BaseToDate = dtLatestBaseTo;
                                    cycleToDate = dtLatestBaseTo;
                                }
                                else
                                {
                                    // With a credit, a short span instead makes the charge run
                                    // from ExpDateEx to the cycle end.
                                    if (oBillingContract.ExpDateEx > cycleFromDate)
                                    {
                                        oGroupBaseCharge.BaseFromDate = oBillingContract.ExpDateEx;
                                    }
                                    oGroupBaseCharge.BaseToDate = cycleToDate;
                                }
                            }
                            else
                            {
                                oGroupBaseCharge.BaseToDate = cycleToDate;
                            }
                            // The Modified flags compare the charge dates against the raw cycle
                            // dates.
                            oGroupBaseCharge.BaseFromDateModified = (oGroupBaseCharge.BaseFromDate != oGroupBaseCharge.NonAdjustedBaseFromDate);
                            oGroupBaseCharge.BaseToDateModified = (oGroupBaseCharge.BaseToDate != oGroupBaseCharge.NonAdjustedBaseToDate);
                            // The prorate percent of the raw cycle that the charge covers.
                            oGroupBaseCharge.ProratePercent = SC_CalcPercentOfCycle(oGroupBaseCharge.BaseFromDate, oGroupBaseCharge.BaseToDate, oBaseCycles[iBaseCycle].CycleFromDate, oBaseCycles[iBaseCycle].CycleToDate);
                            // The rate per copy carries over from the group's previous base
                            // charge: its next rate when it scheduled an increase, otherwise its
                            // rate. The first charge uses the group's non-adjusted rate.
                            int iLastGroupBaseCharge = oMeterGroup.BaseCycleCharges.Count - 1;
                            if (iLastGroupBaseCharge != Consts.INDEX_INVALID)
                            {
                                if (oMeterGroup.BaseCycleCharges[iLastGroupBaseCharge].NextBaseMethod >= 0)
                                {
                                    oGroupBaseCharge.NonAdjustedBaseRatePerCopy = oMeterGroup.BaseCycleCharges[iLastGroupBaseCharge].NextBaseRatePerCopy;
                                }
                                else
                                {
                                    oGroupBaseCharge.NonAdjustedBaseRatePerCopy = oMeterGroup.BaseCycleCharges[iLastGroupBaseCharge].BaseRatePerCopy;
                                }
                            }
                            else
                            {
                                oGroupBaseCharge.NonAdjustedBaseRatePerCopy = oMeterGroup.NonAdjustedBaseRatePerCopy;
                            }
                            // NextBaseMethod -1 means no increase is scheduled yet.
                            oGroupBaseCharge.NextBaseMethod = -1;
                            cycleFromDate = oGroupBaseCharge.BaseToDate;
                            // MG rate schedules are scanned unless prorate-bill-now-base applies.
                            // Credits and iMode 1 with base billed past the charge start are
                            // scanned even then.
                            if (!oBillingContract.ProrateBillNowBase || oBillingContract.IssueCredit || iMode == 1 && oBillingContract.BaseBilledThruDate > oGroupBaseCharge.BaseFromDate)
                            {
                                CoCollection<CoSCContractRateSchedule> oSchedules = new CoCollection<CoSCContractRateSchedule>();
                                bool bGroupSchedules = false;
                                int iStartIndex = 0;
                                // Group schedules are used when the group has a pending schedule
                                // reaching the cycle end, or when base was billed past the charge
                                // start. Otherwise contract MG schedules are used.
                                if ((oMeterGroup.NextBaseScheduleDetailID != Basic.IDNull && oMeterGroup.MaxBaseScheduleDate >= cycleToDate) || oBillingContract.BaseBilledThruDate > oGroupBaseCharge.BaseFromDate)
                                {
                                    oSchedules = oMeterGroup.MGBaseRateSchedules;
                                    bGroupSchedules = true;
                                    iStartIndex = oMeterGroup.NextMeterGroupRateScheduleIndexToCheck;
                                }
                                else
                                {
                                    oSchedules = oBillingContract.MGBaseRateSchedules;
                                    iStartIndex = oMeterGroup.NextContractRateScheduleIndexToCheck;
                                }
                                // Each list keeps its own resume index on the group.
                                for (int iSchedule = iStartIndex; iSchedule < oSchedules.Count; iSchedule++)
                                {
                                    CoSCContractRateSchedule oSchedule = oSchedules[iSchedule];
                                    CoSCContractRateSchedule oNextSchedule = new CoSCContractRateSchedule();
                                    // A following schedule is looked up only in the group list.
                                    if (bGroupSchedules && oSchedules.Count > iSchedule + 1)
                                    {
                                        oNextSchedule = oMeterGroup.MGBaseRateSchedules[iSchedule + 1];
                                    }
                                    bool bScheduleMatches = false;
                                    int iDaysDiff = 0;
                                    // Cycle-method-1 schedules match at the charge start, or
                                    // earlier in the cycle when their successor begins at or after
                                    // the charge start. A schedule at or past the charge end stops
                                    // the scan. No split happens here.
                                    if (oSchedule.CycleMethod == 1)
                                    {
                                        if (oSchedule.BeginDate == oGroupBaseCharge.BaseFromDate)
                                        {
                                            bScheduleMatches = true;
                                        }
                                        else if (oSchedule.BeginDate >= oBaseCycles[iBaseCycle].CycleFromDate && oSchedule.BeginDate < oGroupBaseCharge.BaseFromDate && (oNextSchedule.BeginDate == Basic.DateNull || oNextSchedule.BeginDate >= oGroupBaseCharge.BaseFromDate))
                                        {
                                            bScheduleMatches = true;
                                        }
                                        else if (oSchedule.BeginDate >= oGroupBaseCharge.BaseToDate)
                                        {
                                            break;
                                        }
                                    }
                                    else
                                    {
                                        // By operator precedence, the scan stops on (a real
                                        // DetailID and IssueCredit), or whenever base was billed
                                        // past the charge start.
                                        if (oSchedule.DetailID != Basic.IDNull && oBillingContract.IssueCredit || oBillingContract.BaseBilledThruDate > oGroupBaseCharge.BaseFromDate)
                                        {
                                            break;
                                        }
                                        if (oSchedule.CycleMethod == 0)
                                        {
                                            // Cycle-method-0 schedules then match within 3 days of
                                            // the charge end, and the scan stops at the first
                                            // schedule more than 3 days later.
                                            iDaysDiff = (int)oSchedule.BeginDate.Subtract(oGroupBaseCharge.BaseToDate).TotalDays;
                                            if (Math.Abs(iDaysDiff) <= 3)
                                            {
                                                bScheduleMatches = true;
                                            }
                                            else if (iDaysDiff > 3)
                                            {
                                                break;
                                            }
                                        }
                                    }

                                    if (bScheduleMatches)
                                    {
                                        // The next rate per copy comes from CalcNextRate with no
                                        // unit amount and no equipment.
                                        double dNextRatePerCopy = (double)CalcNextRate((double)oGroupBaseCharge.NonAdjustedBaseRatePerCopy, 0.0, oSchedule.DetailID, oSchedule.Method, oSchedule.RateIncreaseValue, oSchedule.RoundNoDigits, Basic.IDNull, 0.0, oBillingContract, null);
                                        // A real DetailID records the increase on the charge and
                                        // on the group.
                                        if (oSchedule.DetailID != Basic.IDNull)
                                        {
                                            oGroupBaseCharge.NextBaseMethod = oSchedule.Method;
                                            oMeterGroup.NextBaseMethod = oSchedule.Method;
                                            oMeterGroup.NextBaseRateIncreaseValue = oSchedule.RateIncreaseValue;
                                            oMeterGroup.NextBaseRoundNoDigits = oSchedule.RoundNoDigits;
                                            oGroupBaseCharge.NextBaseRatePerCopy = dNextRatePerCopy;
                                            oMeterGroup.NextBaseRatePerCopy = oGroupBaseCharge.NextBaseRatePerCopy;
                                        }
                                        else if (oGroupBaseCharge.BaseToDate == oBillingContract.NonAdjustedBaseLastBillingDate)
                                        {
                                            // Without a DetailID, at the contract's last
                                            // non-adjusted billing date, the next rate resets to
                                            // the group's non-adjusted rate.
                                            oGroupBaseCharge.NextBaseMethod = 0;
                                            oGroupBaseCharge.NextBaseRatePerCopy = oMeterGroup.NonAdjustedBaseRatePerCopy;
                                        }

                                        // Cycle-method-1 schedules change this charge's own rate.
                                        if (oSchedule.CycleMethod == 1)
                                        {
                                            oGroupBaseCharge.NonAdjustedBaseRatePerCopy = dNextRatePerCopy;
                                        }
                                        // Only group schedules update the group's next increase
                                        // date, which is cleared after the last schedule.
                                        if (oNextSchedule.BeginDate != Basic.DateNull)
                                        {
                                            if (bGroupSchedules && oSchedule.DetailID != Basic.IDNull && oNextSchedule.DetailID != Basic.IDNull)
                                            {
                                                oMeterGroup.NextBaseIncreaseDate = oNextSchedule.BeginDate;
                                                oMeterGroup.NextBaseScheduleDetailID = oNextSchedule.DetailID;
                                            }
                                        }
                                        else if (bGroupSchedules && oSchedule.DetailID != Basic.IDNull && oNextSchedule.BeginDate == Basic.DateNull)
                                        {
                                            oMeterGroup.NextBaseIncreaseDate = Basic.DateNull;
                                            oMeterGroup.NextBaseScheduleDetailID = 0;
                                        }
                                        // The resume index is saved on whichever list matched.
                                        // Scanning continues after a match.
                                        if (bGroupSchedules)
                                        {
                                            oMeterGroup.NextMeterGroupRateScheduleIndexToCheck = iSchedule + 1;
                                        }
                                        else
                                        {
                                            oMeterGroup.NextContractRateScheduleIndexToCheck = iSchedule + 1;
                                        }
                                    }
                                    oSchedule = null;
                                    oNextSchedule = null;
                                }

                                oSchedules = null;
                            }
                            // The charge's rate is its final non-adjusted rate after any schedule
                            // change.
                            oGroupBaseCharge.BaseRatePerCopy = oGroupBaseCharge.NonAdjustedBaseRatePerCopy;
                            oMeterGroup.BaseCycleCharges.Add(oGroupBaseCharge);
                            oGroupBaseCharge = null;
                        }
                    }
                    oMeterGroup = null;
                }
                // Per-period contract misc charges bound to lease or base but not to overage are
                // set up in every base cycle, and the others are deferred.
                if (bTryToBillBase)
                {
                    for (int iMisc = 0; iMisc < oBillingContract.MiscCharges.Count; iMisc++)
                    {
                        CoSCBillingContractMiscCharge oMiscCharge = oBillingContract.MiscCharges[iMisc];
                        if (oMiscCharge.BillFrequencyID != MiscChargeBillFrequencies.BillForPeriod || oMiscCharge.Method == 1)
                        {
                            bHasDeferredMiscCharges = true;
                        }
                        else if ((oMiscCharge.BillWithID & MiscChargeBillWiths.LeaseAndBase) != 0 && (oMiscCharge.BillWithID & MiscChargeBillWiths.Overage) == 0 && oMiscCharge.BillFrequencyID == MiscChargeBillFrequencies.BillForPeriod)
                        {
                            CalcBillingOrAccrualForContract_SetUpMiscCharges(oMiscCharge, iBaseCycle, oBaseCycles[iBaseCycle], 1.0, oBillingContract, null);
                        }
                        oMiscCharge = null;
                    }
                }
            }

            // With overage cycles but no base cycles, the equipment loop above never ran, so the
            // equipment overage windows are clipped here instead.
            if (oBaseCycles.Count == 0 && oOverageCycles.Count > 0)
            {
                for (int iEquipment = 0; iEquipment < oBillingContract.Equipments.Count; iEquipment++)
                {
                    oBillingEquipment = oBillingContract.Equipments[iEquipment];
                    if (oBillingEquipment.ContractDetailTypeID != 2)
                    {
                        if (oBillingEquipment.ThisEquipmentIsOnAMeterGroupThatIsBillingNow || !oBillingContract.ProrateBillNowOverages && !oBillingEquipment.HasBeenOverageBilledThruItsEndDate)
                        {
                            if (oBillingEquipment.StartDateEx < oBillingContract.OverageToDate && oBillingEquipment.StartDateEx > oBillingContract.OverageFromDate)
                            {
                                oBillingEquipment.OverageFromDate = oBillingEquipment.StartDateEx;
                            }
                            else if (oBillingEquipment.StartDateEx <= oBillingContract.OverageFromDate)
                            {
                                oBillingEquipment.OverageFromDate = oBillingContract.OverageFromDate;
                            }
                            else
                            {
                                oBillingEquipment.OverageFromDate = Basic.DateNull;
                                oBillingEquipment.OverageToDate = Basic.DateNull;
                            }
                            if (oBillingEquipment.OverageFromDate != Basic.DateNull)
                            {
                                if (oBillingEquipment.EndDateEx < oBillingContract.OverageToDate && oBillingEquipment.EndDateEx > oBillingContract.OverageFromDate)
                                {
                                    oBillingEquipment.OverageToDate = oBillingEquipment.EndDateEx;
                                }
                                else if (oBillingEquipment.EndDateEx >= oBillingContract.OverageToDate)
                                {
                                    oBillingEquipment.OverageToDate = oBillingContract.OverageToDate;
                                }
                                else
                                {
                                    oBillingEquipment.OverageToDate = Basic.DateNull;
                                }
                            }
                        }
                    }
                    oBillingEquipment = null;
                }
            }

            // When base is not being tried, the base cycles are dropped, so BillBaseCycles ends
            // false.
            if (!bTryToBillBase && oBaseCycles.Count > 0)
            {
                oBaseCycles.Clear();
            }
            // BaseCyclesBilled grows by the number of standard base cycles, but only when base
            // charges and a base window exist.
            if (oBaseCycles.Count > 0 && oBillingContract.BaseCycleCharges.Count > 0 && oBillingContract.BaseFromDate != Basic.DateNull && oBillingContract.BaseToDate != Basic.DateNull)
            {
                oBillingContract.BillBaseCycles = true;
                for (int iCycle = 0; iCycle < oBaseCycles.Count; iCycle++)
                {
                    if (oBaseCycles[iCycle].Type == CoSCBillingCycleCharge.enumType.ectStandard)
                    {
                        oBillingContract.BaseCyclesBilled = oBillingContract.BaseCyclesBilled + 1;
                    }
                }
            }
            else
            {
                oBillingContract.BillBaseCycles = false;
            }
            // When overages are not being tried, the overage cycles are dropped.
            if (!bTryToBillOverages && oOverageCycles.Count > 0)
            {
                oOverageCycles.Clear();
            }
            // OverageCyclesBilled is reset and recounted from the standard cycles left in the
            // list. Prorate cycles set BillOverageCycles without being counted.
            oBillingContract.OverageCyclesBilled = 0;
            if (oOverageCycles.Count > 0 && oBillingContract.OverageCycleCharges.Count > 0 && oBillingContract.OverageFromDate != Basic.DateNull && oBillingContract.OverageToDate != Basic.DateNull)
            {
                // Overage cycles are billed only for contracts that have meter groups.
                if (oBillingContract.MeterGroups.Count > 0)
                {
                    for (int iCycle = 0; iCycle < oOverageCycles.Count; iCycle++)
                    {
                        if (oOverageCycles[iCycle].Type == CoSCBillingCycleCharge.enumType.ectStandard)
                        {
                            oBillingContract.OverageCyclesBilled = oBillingContract.OverageCyclesBilled + 1;
                            oBillingContract.BillOverageCycles = true;
                        }
                        else if (oOverageCycles[iCycle].Type == CoSCBillingCycleCharge.enumType.ectProrate)
                        {
                            oBillingContract.BillOverageCycles = true;
                        }
                    }
                }
                else
                {
                    // Contracts without meter groups lose their overage window and the overage
                    // flag.
                    oBillingContract.OverageCyclesBilled = 0;
                    oBillingContract.OverageFromDate = Basic.DateNull;
                    oBillingContract.OverageToDate = Basic.DateNull;
                    oBillingContract.BillOverageCycles = false;
                }
            }
            else
            {
                oBillingContract.BillOverageCycles = false;
            }
            // With nothing to bill, the method returns before the meter group summaries and the
            // deferred misc charges.
            if (!oBillingContract.BillBaseCycles && !oBillingContract.BillOverageCycles && !oBillingContract.BillForServices)
            {
                return;
            }
            // For each group still included, this sets the overage charge type and rates, the used
            // covered copies and a count of meters for the billing queue.
            for (int iGroup = 0; iGroup < oBillingContract.MeterGroups.Count; iGroup++)
            {
                CoSCBillingMeterGroup oMeterGroup = oBillingContract.MeterGroups[iGroup];
                if (!oMeterGroup.ExcludeThisMeterGroupEntirelyFromBilling)
                {
                    // With one overage charge, the type is "S" and its rate serves as both the
                    // average and the effective rate.
                    if (oMeterGroup.OvgCharges.Count == 1)
                    {
                        oMeterGroup.OvgChargeType = "S";

                        oMeterGroup.AvgGroupRate = oMeterGroup.OvgCharges[0].OverageRate;
                        oMeterGroup.EffectiveRate = oMeterGroup.AvgGroupRate;
                    }
                    else {
                        double dRateTotal = 0.0;
                        int iRateCount = 0;
                        double dMaxRate = 0.0;
                        // With several charges, or none, the type is "T" when the
                        // CumulativeOverages registry value is 0, and "C" otherwise.
                        if (DG.DB.Utils.Core.GetRegValueEZInt(DG.DB.Utils.Core.REG_SUBKEY_ENUM.ROOT_DGI_DG_COSH, "CumulativeOverages") == 0)
                        {
                            oMeterGroup.OvgChargeType = "T";
                        }
                        else
                        {
                            oMeterGroup.OvgChargeType = "C";
                        }
                        if (oMeterGroup.OvgCharges.Count > 0)
                        {
                            for (int iCharge = 0; iCharge < oMeterGroup.OvgCharges.Count; iCharge++)
                            {
                                // When several overage cycles are billed, each tier's RangeEnding
                                // is multiplied in place by their count. Example: 5000 over 3
                                // cycles gives 15000. Endings at or above 2000000000 are left as
                                // they are.
                                if (oBillingContract.OverageCyclesBilled > 1 && oMeterGroup.OvgCharges[iCharge].RangeEnding < 2000000000.0)
                                {
                                    oMeterGroup.OvgCharges[iCharge].RangeEnding = oMeterGroup.OvgCharges[iCharge].RangeEnding * oBillingContract.OverageCyclesBilled;
                                }
                                // Zero rates are left out of both the average and the maximum.
                                if (oMeterGroup.OvgCharges[iCharge].OverageRate != 0.0)
                                {
                                    dRateTotal += oMeterGroup.OvgCharges[iCharge].OverageRate;
                                    iRateCount++;
                                    if (oMeterGroup.OvgCharges[iCharge].OverageRate > dMaxRate)
                                    {
                                        dMaxRate = oMeterGroup.OvgCharges[iCharge].OverageRate;
                                    }
                                }
                            }
                            // The average is rounded to 6 places and the effective rate is the
                            // highest rate. Example: 0.01, 0.02 and 0 give 0.015 and 0.02.
                            oMeterGroup.AvgGroupRate = iRateCount > 0 ? Math.Round(dRateTotal / iRateCount, 6) : 0.0;
                            oMeterGroup.EffectiveRate = dMaxRate;
                        }
                        else
                        {
                            oMeterGroup.AvgGroupRate = 0.0;
                            oMeterGroup.EffectiveRate = 0.0;
                        }
                    }
                    // With overages billed and a group overage window set, the accumulated covered
                    // copies become the used ones.
                    if (oBillingContract.BillOverageCycles && oMeterGroup.OverageFromDate != Basic.DateNull && oMeterGroup.OverageToDate != Basic.DateNull)
                    {
                        oMeterGroup.UsedCoveredCopies = oMeterGroup.CoveredCopies;
                    }
                    else if (oBillingContract.ExpCopies != 0.0)
                    {
                        // Otherwise, on contracts with non-zero ExpCopies, the covered copies
                        // reset to the non-adjusted value.
                        oMeterGroup.CoveredCopies = oMeterGroup.NonAdjustedCoveredCopies;
                    }

                    // MeterCount is rebuilt from zero.
                    oMeterGroup.MeterCount = 0;
                    for (int iMeter = 0; iMeter < oMeterGroup.Meters.Count; iMeter++)
                    {
                        CoSCBillingMeter oMeter = new CoSCBillingMeter();
                        oMeter = oMeterGroup.Meters[iMeter];
                        // A meter counts when its equipment's IncludeEquipmentInBillingQueue
                        // accepts the final billing flags.
                        if (oMeter.BillingEquipment.IncludeEquipmentInBillingQueue(oBillingContract.BillBaseCycles, oBillingContract.BillOverageCycles, oBillingContract.BillForServices))
                        {
                            oMeterGroup.MeterCount = oMeterGroup.MeterCount + 1;
                        }
                        oMeter = null;
                    }
                }
                oMeterGroup = null;
            }
            // Deferred misc charges are set up once over the whole billed window. BillAlways
            // charges are given the number of billed cycles.
            if (bHasDeferredMiscCharges)
            {
                CoSCBillingCycleCharge cycleChargeBase = new CoSCBillingCycleCharge();
                CoSCBillingCycleCharge cycleChargeOverage = new CoSCBillingCycleCharge();
                // The base window cycle is filled when base cycles were billed or a credit is
                // issued, and is typed prorate for credits. Otherwise it stays newly constructed.
                if (oBillingContract.BaseCyclesBilled > 0 || oBillingContract.IssueCredit)
                {
                    cycleChargeBase.CycleFromDate = oBillingContract.BaseFromDate;
                    cycleChargeBase.CycleToDate = oBillingContract.BaseToDate;
                    cycleChargeBase.DateType = CoSCBillingCycleCharge.enumDateType.edtBase;
                    cycleChargeBase.Type = (oBillingContract.IssueCredit ? CoSCBillingCycleCharge.enumType.ectProrate : CoSCBillingCycleCharge.enumType.ectStandard);
                }
                // The overage window cycle is filled only when overage cycles were billed.
                if (oBillingContract.OverageCyclesBilled > 0)
                {
                    cycleChargeOverage.CycleFromDate = oBillingContract.OverageFromDate;
                    cycleChargeOverage.CycleToDate = oBillingContract.OverageToDate;
                    cycleChargeOverage.DateType = CoSCBillingCycleCharge.enumDateType.edtOverage;
                    cycleChargeOverage.Type = CoSCBillingCycleCharge.enumType.ectStandard;
                }
                // Contract misc charges are handled first, with no equipment passed.
                for (int iMisc = 0; iMisc < oBillingContract.MiscCharges.Count; iMisc++)
                {
                    CoSCBillingContractMiscCharge oMiscCharge = oBillingContract.MiscCharges[iMisc];
                    CoSCBillingCycleCharge cycleChargeMisc = new CoSCBillingCycleCharge();
                    int iCyclesToBill = 1;
                    // Only deferred charges are handled here, because per-period ones were set up
                    // per cycle.
                    if (oMiscCharge.BillFrequencyID != MiscChargeBillFrequencies.BillForPeriod || oMiscCharge.Method == 1)
                    {
                        // Charges billed with both base and overage follow whichever had more
                        // billed cycles, with base winning a tie. Example: 3 base and 2 overage
                        // cycles use the base window and 3 cycles for BillAlways.
                        if ((oMiscCharge.BillWithID & MiscChargeBillWiths.LeaseAndBase) != 0 && (oMiscCharge.BillWithID & MiscChargeBillWiths.Overage) == MiscChargeBillWiths.Overage)
                        {
                            // BillAlways takes the chosen side's cycle count; other frequencies
                            // bill once.
                            if (oBillingContract.BaseCyclesBilled >= oBillingContract.OverageCyclesBilled)
                            {
                                cycleChargeMisc = cycleChargeBase;
                                if (oMiscCharge.BillFrequencyID == MiscChargeBillFrequencies.BillAlways)
                                {
                                    iCyclesToBill = oBillingContract.BaseCyclesBilled;
                                }
                            }
                            else
                            {
                                cycleChargeMisc = cycleChargeOverage;
                                if (oMiscCharge.BillFrequencyID == MiscChargeBillFrequencies.BillAlways)
                                {
                                    iCyclesToBill = oBillingContract.OverageCyclesBilled;
                                }
                            }
                            CalcBillingOrAccrualForContract_SetUpMiscCharges(oMiscCharge, 0, cycleChargeMisc, iCyclesToBill, oBillingContract, null);
                        }
                        else if ((oMiscCharge.BillWithID & MiscChargeBillWiths.LeaseAndBase) != 0 && (oMiscCharge.BillWithID & MiscChargeBillWiths.Overage) == 0 && oBillingContract.BaseCyclesBilled > 0)
                        {
                            // Base-only charges need billed base cycles.
                            if (oMiscCharge.BillFrequencyID == MiscChargeBillFrequencies.BillAlways)
                            {
                                iCyclesToBill = oBillingContract.BaseCyclesBilled;
                            }
                            CalcBillingOrAccrualForContract_SetUpMiscCharges(oMiscCharge, 0, cycleChargeBase, iCyclesToBill, oBillingContract, null);
                        }
                        else if (oMiscCharge.BillWithID == MiscChargeBillWiths.Overage && oBillingContract.OverageCyclesBilled > 0)
                        {
                            // Overage-only charges need billed overage cycles.
                            if (oMiscCharge.BillFrequencyID == MiscChargeBillFrequencies.BillAlways)
                            {
                                iCyclesToBill = oBillingContract.OverageCyclesBilled;
                            }
                            CalcBillingOrAccrualForContract_SetUpMiscCharges(oMiscCharge, 0, cycleChargeOverage, iCyclesToBill, oBillingContract, null);
                        }
                    }

                    oMiscCharge = null;
                    cycleChargeMisc = null;
                }
                // The same rules apply to equipment misc charges, with the equipment passed
                // through.
                for (int iEquipment = 0; iEquipment < oBillingContract.Equipments.Count; iEquipment++)
                {
                    oBillingEquipment = oBillingContract.Equipments[iEquipment];
                    // Only equipment that IncludeEquipmentOnInvoice accepts is considered.
                    if (oBillingEquipment.IncludeEquipmentOnInvoice(oBillingContract.BillBaseCycles, oBillingContract.BillOverageCycles, oBillingContract.BillForServices))
                    {
                        for (int iMisc = 0; iMisc < oBillingEquipment.MiscCharges.Count; iMisc++)
                        {
                            CoSCBillingContractMiscCharge oMiscCharge = oBillingEquipment.MiscCharges[iMisc];
                            CoSCBillingCycleCharge cycleChargeMisc2 = new CoSCBillingCycleCharge();
                            int iCyclesToBill = 1;
                            if (oMiscCharge.BillFrequencyID != MiscChargeBillFrequencies.BillForPeriod || oMiscCharge.Method == 1)
                            {
                                if ((oMiscCharge.BillWithID & MiscChargeBillWiths.LeaseAndBase) != 0 && (oMiscCharge.BillWithID & MiscChargeBillWiths.Overage) == MiscChargeBillWiths.Overage)
                                {
                                    if (oBillingContract.BaseCyclesBilled >= oBillingContract.OverageCyclesBilled)
                                    {
                                        cycleChargeMisc2 = cycleChargeBase;
                                        if (oMiscCharge.BillFrequencyID == MiscChargeBillFrequencies.BillAlways)
                                        {
                                            iCyclesToBill = oBillingContract.BaseCyclesBilled;
                                        }
                                    }
                                    else
                                    {
                                        cycleChargeMisc2 = cycleChargeOverage;
                                        if (oMiscCharge.BillFrequencyID == MiscChargeBillFrequencies.BillAlways)
                                        {
                                            iCyclesToBill = oBillingContract.OverageCyclesBilled;
                                        }
                                    }
                                    CalcBillingOrAccrualForContract_SetUpMiscCharges(oMiscCharge, 0, cycleChargeMisc2, iCyclesToBill, oBillingContract, oBillingEquipment);
                                }
                                else if ((oMiscCharge.BillWithID & MiscChargeBillWiths.LeaseAndBase) != 0 && (oMiscCharge.BillWithID & MiscChargeBillWiths.Overage) == 0 && oBillingContract.BaseCyclesBilled > 0)
                                {
                                    if (oMiscCharge.BillFrequencyID == MiscChargeBillFrequencies.BillAlways)
                                    {
                                        iCyclesToBill = oBillingContract.BaseCyclesBilled;
                                    }
                                    CalcBillingOrAccrualForContract_SetUpMiscCharges(oMiscCharge, 0, cycleChargeBase, iCyclesToBill, oBillingContract, oBillingEquipment);
                                }
                                else if ((oMiscCharge.BillWithID & MiscChargeBillWiths.LeaseAndBase) != 0 && (oMiscCharge.BillWithID & MiscChargeBillWiths.Overage) == 0 && oBillingContract.IssueCredit && oMiscCharge.BillFrequencyID == MiscChargeBillFrequencies.BillAlways)
                                {
                                    // Equipment base-only BillAlways charges also bill once for
                                    // credits, even without billed base cycles.
                                    iCyclesToBill = 1;
                                    CalcBillingOrAccrualForContract_SetUpMiscCharges(oMiscCharge, 0, cycleChargeBase, iCyclesToBill, oBillingContract, oBillingEquipment);
                                }
                                else if (oMiscCharge.BillWithID == MiscChargeBillWiths.Overage && oBillingContract.OverageCyclesBilled > 0)
                                {
                                    if (oMiscCharge.BillFrequencyID == MiscChargeBillFrequencies.BillAlways)
                                    {
                                        iCyclesToBill = oBillingContract.OverageCyclesBilled;
                                    }
                                    CalcBillingOrAccrualForContract_SetUpMiscCharges(oMiscCharge, 0, cycleChargeOverage, iCyclesToBill, oBillingContract, oBillingEquipment);
                                }
                            }
                            oMiscCharge = null;
                            cycleChargeMisc2 = null;
                        }
                    }
                    oBillingEquipment = null;
                }
            }
        }
    }
}
