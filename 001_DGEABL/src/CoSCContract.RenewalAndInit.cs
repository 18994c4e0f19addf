/*
 * Validates a service contract before renewal or final overage billing, rolls it into its next
 * term, and sets construction defaults. ValidateAndSetForFinalBillingAndOrRenewal checks whether
 * the contract has expired by copies or by date and whether meters have end readings. It returns
 * false with a message and severity for the caller, and when it moves ExpDate it raises recalc
 * flags through the three Set…RecalcFlag methods. Renew mutates the same object into the new term:
 * it bumps ContractMinor, recomputes dates, re-splits covered copies over meter groups, resets
 * billing and accrual dates, reloads rate schedules through CheckAndUpdateRatesFromSchedule, and
 * copies the contract note. HasMeters answers from the database until meter groups are loaded.
 */
using DG.DB;
using DG.DB.Utils;
using DG.EA.BL.Interfaces;
using DG.Utils;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using System.Data.Common;
using System.Globalization;
using static DG.EA.BL.CoDBUtilities;

namespace DG.EA.BL
{
    public partial class CoSCContract : ITGParent, CoObject, ICoSCContractBaseRateScheduler, ICoSCContractOvgRateScheduler, ICoDirtyable
    {
        /// <summary>
        /// Validates the contract and sets to the correct mode for a renewal or to bill final overages.
        /// </summary>
        /// <param name="eMode">Whether we are checking for renewal or a bill-every-last-copy.</param>
        /// <param name="bPromptUser">Whether to prompt the user with yes/no confirm.</param>
        /// <param name="dCutOffDate">The cut off date to use to see if the contract expired by date. If the date is NULL, it will use the server date.</param>
        /// <param name="strMessage">Out parameter to stubout the message.</param>
        /// <param name="nSeverity">Out parameter to stub out the severity.  1-Error  2-Warning  3-Info  (use Dispatcher.DisplayStatus if you want the UI to show the message.)</param>
        /// <param name="bSaveIsRequired">Will set to true if it makes any changes that will require a save on the contract.</param>
        /// <returns>Returns true if it was successful.</returns>
        public bool ValidateAndSetForFinalBillingAndOrRenewal(CoSCContract.enumValidateAndSetForFinalBillingAndOrRenewalMode eMode, bool bPromptUser, DateTime dCutOffDate, ref string strMessage, ref int nSeverity, ref bool bSaveIsRequired)
        {
            // Both dates are filled through ref by GetExpCopiesAccumCopies and are read later to
            // pick the meter-reading date and the new copy expiration date.
            DateTime dtExpCopyLastBillingDate = Basic.DateNull;
            DateTime dtActualCopyReadingExpirationDate = Basic.DateNull;
            DateTime dtActualDateExpirationDate;
            int actualExpCopies = 0;
            int maxExpCopies = 0;
            int totalCoveredCopies = 0;
            CoSCContractMeterGroup oMeterGroup = null;
            DateTime cutOffDateConsideringTolerance = Basic.DateNull;
            // Starts as the caller's cutoff and is replaced only when no cutoff was passed, as
            // shown further down.
            DateTime substituteCutOffDate = dCutOffDate;

            int i;

            // Failures default to severity 1; only the prompt paths lower it to 2, and a
            // successful return leaves it at 1.
            nSeverity = 1;

            // The copy-based path runs only for contracts with expiration copies. Otherwise only
            // IssueCredit contracts are checked. Any other contract returns true at once, with
            // bSaveIsRequired untouched.
            if (this.ExpCopies != 0)
            {
                // Cleared before any check so a stale roll amount never survives. This happens
                // even when the method later returns false.
                this.ExpCopiesActualOveragesToRoll = 0;

                // With no cutoff, the first count takes every reading up to the SQL Server maximum
                // date, so the copy total is not limited by date.
                if (Basic.IsDateNull(dCutOffDate))
                    cutOffDateConsideringTolerance = Consts.SQLSERVER_MAX_DATE;
                else
                    cutOffDateConsideringTolerance = dCutOffDate;

                actualExpCopies = GetExpCopiesAccumCopies(cutOffDateConsideringTolerance, this.ExpCopies, ref dtExpCopyLastBillingDate, ref dtActualCopyReadingExpirationDate);

                // A null cutoff becomes today's server date with the time stripped, for the
                // ExpDate comparison. The meter checks use the last billing date of the expiration
                // copies instead, when the count above returned one.
                if (Basic.IsDateNull(dCutOffDate))
                {
                    dCutOffDate = General.GetServerDate().Date;
                    substituteCutOffDate = dCutOffDate;

                    if (!Basic.IsDateNull(dtExpCopyLastBillingDate))
                    {
                        substituteCutOffDate = dtExpCopyLastBillingDate;
                    }
                }

                // When overages are billed, a contract short of its copies must still have expired
                // by date. Example: ExpCopies 100000, actual 80000 and an ExpDate after the cutoff
                // fails with the second message. A null ExpDate fails with the first.
                if (actualExpCopies < ExpCopies
                    && this.ExpCopiesBillOverages)
                {

                    if (Basic.IsDateNull(ExpDate))
                    {
                        strMessage = Resources.Strings.MessageStringGet(ME_NAME, "ThisContractIsSetToBillandorRollExpirationCopyOveragesAndHasNotExpiredByCopies", new object[] { });
                        return false;
                    }
                    else if (this.ExpDate > dCutOffDate)
                    {
                        strMessage = strMessage = Resources.Strings.MessageStringGet(ME_NAME, "ThisContractIsSetToBillandorRollExpirationCopyOveragesAndHasNotExpiredByCopiesOrDate", new object[] { });
                        return false;
                    }
                }

                // The meter check is evaluated before ExpCopiesBillOverages, so it runs, and may
                // write strMessage, for every copy-based contract.
                if (!DoAllMetersHaveEndMeterReadings(ref strMessage, false, substituteCutOffDate, true)
                    && this.ExpCopiesBillOverages)
                {
                    // With a prompt, the missing-readings list goes back as a severity 2 warning
                    // whose text asks whether the system should try to find the readings. The
                    // non-prompt branch below performs that attempt.
                    if (bPromptUser)
                    {
                        strMessage = "The following equipment are missing end meter readings.\r\n\r\n" + strMessage + "\r\nDo you want the system to attempt to find the end meter readings and continue?";
                        nSeverity = 2;
                        return false;
                    }
                    else
                    {
                        // Cleared so the second check's list holds only the equipment still
                        // missing readings.
                        strMessage = "";
                        // This recount only refreshes dtActualCopyReadingExpirationDate at the
                        // substitute cutoff; its copy total is discarded.
                        GetExpCopiesAccumCopies(substituteCutOffDate, this.ExpCopies, ref dtExpCopyLastBillingDate, ref dtActualCopyReadingExpirationDate);

                        dtActualDateExpirationDate = dtActualCopyReadingExpirationDate;
                        if (Basic.IsDateNull(dtActualCopyReadingExpirationDate))
                            dtActualDateExpirationDate = this.ExpDate;

                        // Readings are searched as of the day before the copy expiration date, or
                        // before ExpDate when no copy date was found. Example: copies reached on
                        // the 15th means the search date is the 14th.
                        dtActualDateExpirationDate = dtActualDateExpirationDate.AddDays(-1);
                        if (!DoAllMetersHaveEndMeterReadings(ref strMessage, true, dtActualDateExpirationDate, true))
                        {
                            // Only these two modes fail here. Any other mode falls through to the
                            // recount.
                            switch (eMode)
                            {
                                case CoSCContract.enumValidateAndSetForFinalBillingAndOrRenewalMode.enRenewal:
                                    strMessage = "The following equipment are still missing end meter readings within the billing tolerance of '"
                                       + dtActualDateExpirationDate.ToShortDateString() + "'\r\n\r\n" + strMessage + "\r\nEnd meter readings are required before renewing.";
                                    return false;

                                case CoSCContract.enumValidateAndSetForFinalBillingAndOrRenewalMode.enExpByCopyFinalizeForOvgBilling:
                                    strMessage = "The following equipment are still missing end meter readings within the billing tolerance of '"
                                       + dtActualDateExpirationDate.ToShortDateString() + "'\r\n\r\n" + strMessage + "\r\nEnd meter readings are required to bill the final overages.";
                                    return false;
                            }
                        }

                        // Counts again at the substitute cutoff, after the readings search, and
                        // keeps this as the final copy total.
                        actualExpCopies = GetExpCopiesAccumCopies(substituteCutOffDate, this.ExpCopies, ref dtExpCopyLastBillingDate, ref dtActualCopyReadingExpirationDate);
                    }
                }
                else if (actualExpCopies < ExpCopies)
                {
                    if (bPromptUser)
                    {
                        strMessage = "This contract has not expired by copies\r\n\r\nAre you sure you want to continue?";
                        nSeverity = 2;
                        return false;
                    }
                }

                // Set even when no copy expiration date was found, in which case it becomes null.
                this.ExpCopiesActualExpDate = dtActualCopyReadingExpirationDate;
                // Roll amounts, the covered-copy check and ExpDate changes need both a positive
                // count and a known copy expiration date.
                if (actualExpCopies > 0 && !Basic.IsDateNull(dtActualCopyReadingExpirationDate))
                {
                    if (this.ExpCopiesBillOverages && this.ExpCopiesRollOverages)
                    {
                        // With billing and rolling on, the copy ceiling grows by the roll maximum.
                        // Otherwise it is just ExpCopies and nothing rolls.
                        maxExpCopies = this.ExpCopies + this.ExpCopiesMaxOveragesToRoll;
                        if (actualExpCopies > this.ExpCopies)
                        {
                            // The excess is capped at ExpCopiesMaxOveragesToRoll and stored as a
                            // negative number. Example: ExpCopies 100000, max roll 5000, actual
                            // 103000 gives -3000; actual 110000 gives -5000.
                            this.ExpCopiesActualOveragesToRoll = -(actualExpCopies - this.ExpCopies > this.ExpCopiesMaxOveragesToRoll ? this.ExpCopiesMaxOveragesToRoll : actualExpCopies - this.ExpCopies);
                        }
                        else
                        {
                            this.ExpCopiesActualOveragesToRoll = 0;
                        }
                    }
                    else
                    {
                        maxExpCopies = this.ExpCopies;
                        this.ExpCopiesActualOveragesToRoll = 0;
                    }

                    if (this.ExpCopiesBillOverages)
                    {
                        // Sums CoveredCopies over groups flagged ApplyToExpiration. Groups without
                        // the flag are ignored.
                        for (i = 0; i < this.ContractMeterGroups.Count; i++)
                        {
                            oMeterGroup = this.ContractMeterGroups[i];
                            if (oMeterGroup.ApplyToExpiration)
                                totalCoveredCopies = System.Convert.ToInt32(totalCoveredCopies + oMeterGroup.CoveredCopies);
                            oMeterGroup = null;
                        }

                        // The sum must equal the ceiling exactly. Example: 100000 + 5000 = 105000
                        // passes with groups of 60000 and 45000 and fails with 60000 and 40000.
                        if (maxExpCopies != totalCoveredCopies)
                        {
                            strMessage = "The sum of covered copies on the meter groups does not match expiration copies + expiration adjustment copies + maximum overages copies to roll.";
                            return false;
                        }
                    }

                    // First overage billing after exceeding the ceiling: with nothing billed
                    // through yet, the overage window runs from StartDate to the copy expiration
                    // date.
                    if (actualExpCopies > maxExpCopies
                            && Basic.IsDateNull(this.OverageBilledThruDate)
                            && this.ExpCopiesBillOverages)
                    {
                        this.OverageLastBillingDate = this.StartDate;
                        this.OverageNextBillingDate = this.ExpCopiesActualExpDate;
                    }

                    // A moved ExpDate makes increase dates on renewal-type schedules stale, so all
                    // three recalc setters are called with true.
                    if (this.ExpDate != this.ExpCopiesActualExpDate)
                    {
                        this.ExpDate = this.ExpCopiesActualExpDate;
                        this.SetBaseRateScheduleRecalcFlag(true);
                        this.SetOvgRateScheduleRecalcFlag(true);
                        this.SetMGBaseRateScheduleRecalcFlag(true);
                    }
                }

                // Set whenever the copy path gets this far, even if no value actually changed.
                bSaveIsRequired = true;
            }
            else if (this.IssueCredit)
            {
                // Credit contracts are checked at their ExpDate. The last argument here is false,
                // where the copy path passes true.
                dtActualDateExpirationDate = this.ExpDate;

                if (!DoAllMetersHaveEndMeterReadings(ref strMessage, false, dtActualDateExpirationDate, false))
                {
                    if (bPromptUser)
                    {
                        strMessage = "The following equipment are missing end meter readings.\r\n\r\n" + strMessage + "\r\nDo you want the system to attempt to find the end meter readings and continue?";
                        nSeverity = 2;
                        return false;
                    }
                    else
                    {
                        strMessage = "";
                        if (!DoAllMetersHaveEndMeterReadings(ref strMessage, true, dtActualDateExpirationDate, false))
                        {
                            // This final failure keeps severity 1 even though the text asks
                            // whether to continue.
                            strMessage = "The following equipment are still missing end meter readings within the billing tolerance of '" + dtActualDateExpirationDate.ToShortDateString() + "'\r\n\r\n" + strMessage + "\r\nAre you sure you want to continue?";
                            return false;
                        }
                    }
                }
            }

            return true;
        }
        /// <summary>
        /// Call this function to force the base rate schedule to recalculate the contract next increase date.
        /// </summary>
        public void SetBaseRateScheduleRecalcFlag(bool bRenewal)
        {
            // Flags the contract when its base schedule type matches bRenewal. It also flags each
            // detail of the same type that has a pending step, meaning a next increase date and a
            // next schedule detail ID above zero. Other details are left as they are.
            int i;

            if (bRenewal == BaseRateScheduleIsRenewalType)
            {
                this.RecalcBaseScheduleDates = true;
            }

            for (i = 0; i < this.Details.Count; i++)
            {
                if (!Basic.IsDateNull(this.Details[i].NextBaseIncreaseDate)
                    && this.Details[i].NextBaseScheduleDetailID > 0
                    && bRenewal == this.Details[i].BaseRateScheduleIsRenewalType)
                {
                    this.Details[i].RecalcBaseScheduleDates = true;
                }
            }
        }


        /// <summary>
        /// Call this function to force the overage rate schedule to recalculate the contract detail next increase date.
        /// </summary>
        public void SetOvgRateScheduleRecalcFlag(bool bRenewal)
        {
            // Same rule as the base setter, applied to the contract's overage schedule and to each
            // meter group's overage schedule.
            int i;

            if (bRenewal == OvgRateScheduleIsRenewalType)
            {
                this.RecalcOvgScheduleDates = true;
            }

            for (i = 0; i < this.ContractMeterGroups.Count; i++)
            {
                if (!Basic.IsDateNull(this.ContractMeterGroups[i].NextOvgIncreaseDate)
                    && this.ContractMeterGroups[i].NextOvgScheduleDetailID > 0
                    && bRenewal == this.ContractMeterGroups[i].OvgRateScheduleIsRenewalType)
                {
                    this.ContractMeterGroups[i].RecalcOvgScheduleDates = true;
                }
            }

        }

        /// <summary>
        /// Call this function to force the meter group base rate schedule to recalculate the base increase date.
        /// </summary>
        public void SetMGBaseRateScheduleRecalcFlag(bool bRenewal)
        {
            // Same rule again, applied to the meter-group base schedule flag and to each meter
            // group's base schedule.
            int i;

            if (bRenewal == MGBaseRateScheduleIsRenewalType)
            {
                this.RecalcMGBaseScheduleDates = true;
            }

            for (i = 0; i < this.ContractMeterGroups.Count; i++)
            {
                if (!Basic.IsDateNull(this.ContractMeterGroups[i].NextBaseIncreaseDate)
                    && this.ContractMeterGroups[i].NextBaseScheduleDetailID > 0
                    && bRenewal == this.ContractMeterGroups[i].BaseRateScheduleIsRenewalType)
                {
                    this.ContractMeterGroups[i].RecalcBaseScheduleDates = true;
                }
            }
        }
        /// <summary>
        /// With no start billing date, all billing and accrual dates restart at the new StartDate.
        /// </summary>
        public void Renew()
        {
            Renew(Basic.DateNull);
        }


        /// <summary>
        /// Rewrites this object in place as the next term. Afterwards _bIsRenewal is true,
        /// _lRenewedContractID holds the old contract ID and schedule contract IDs are reset to
        /// IDNull.
        /// </summary>
        public void Renew(DateTime dtNewContractStartBillingDate)
        {
            DateTime dtServerDate;
            DateTime dtTargetExpirationDate;
            DateTime dtCycleDateCeiling;
            DateTime dtExpCopyLastBillingDate;
            DateTime dtExpCopyReadingExpirationDate;

            int lYears;
            int lMonths;
            int lDays;
            int lMaxExpCopiesToSplit;
            int lTotalExpCopies;
            int lHighestApplicableMG;
            int lNoteID;
            int lNoteFlag;
            int i;
            int j;

            double dParsedMinor;
            double dRoundingFactor;

            CoSCContractMeterGroup oMG;

            string strNote;
            SQLStatement SQLStmt = null;

            dtServerDate = General.GetServerDate();

            // A numeric minor is incremented and formatted with at least two digits: "01" becomes
            // "02", "09" becomes "10", "99" becomes "100". Anything non-numeric restarts at "01".
            if (double.TryParse(this.ContractMinor, NumberStyles.Number, CultureInfo.CurrentCulture.NumberFormat, out dParsedMinor))
            {
                this.ContractMinor = (Convert.ToDouble(this.ContractMinor) + 1).ToString("00");
            }
            else
            {
                this.ContractMinor = "01";
            }

            // Note ID and flag are captured before the term changes; they drive the note copy at
            // the end.
            lNoteID = this.NoteID;
            lNoteFlag = this.NoteFlag;
            // The new term starts at the old ExpDate, or at the server date and time when the
            // contract had none.
            if (!Basic.IsDateNull(this.ExpDate))
            {
                dtCycleDateCeiling = this.ExpDate;
            }
            else
            {
                dtCycleDateCeiling = dtServerDate;
            }

            // Without an initial expiration date the new term has no expiration date.
            if (!Basic.IsDateNull(this.ExpDateInitial))
            {
                if (this.RenewalCycleID > 0)
                {
                    // With a renewal cycle, the new expiration is one cycle after the new start.
                    dtTargetExpirationDate = this.RenewalCycle.AddCycle(dtCycleDateCeiling);
                }
                else
                {
                    // With no renewal cycle, the initial term's length is reapplied as years, then
                    // months, then days. Days are used only when years and months are both zero,
                    // e.g. a 20-day initial term adds 20 days.
                    lYears = this.ExpDateInitial.Year - this.StartDate.Year;
                    lMonths = DateUtils.MonthDiff(this.StartDate, this.ExpDateInitial) - 12 * lYears;
                    lDays = 0;
                    if (lYears == 0 & lMonths == 0)
                    {
                        lDays = (int)(this.ExpDateInitial - this.StartDate).TotalDays;
                    }
                    dtTargetExpirationDate = dtCycleDateCeiling.AddYears(lYears);
                    dtTargetExpirationDate = dtTargetExpirationDate.AddMonths(lMonths);
                    dtTargetExpirationDate = dtTargetExpirationDate.AddDays(lDays);
                }
            }
            else
            {
                dtTargetExpirationDate = Basic.DateNull;
            }

            this.StartDate = dtCycleDateCeiling;
            this.ExpDate = dtTargetExpirationDate;
            // ExpDateInitial is overwritten, so the next renewal measures its length from this
            // term.
            this.ExpDateInitial = ExpDate;
            this._lRenewedContractID = this._lngContractID;

            //For adjusting copy count.
            lTotalExpCopies = 0;
            dtExpCopyLastBillingDate = Basic.DateNull;
            dtExpCopyReadingExpirationDate = Basic.DateNull;
            lMaxExpCopiesToSplit = 0;
            lHighestApplicableMG = 0;
            lTotalExpCopies = 0;
            dRoundingFactor = 0;
            j = 0;

            oMG = null;


            // Covered copies are re-split only for copy-based contracts that roll overages or
            // carry adjustment copies.
            if (this.ExpCopies != 0)
            {
                lMaxExpCopiesToSplit = this.ExpCopies;
                lTotalExpCopies = this.ExpCopiesBase;
                if (this.ExpCopiesRollOverages || this.ExpAdjCopies != 0)
                {
                    if (this.ExpCopiesRollOverages)
                    {
                        lMaxExpCopiesToSplit = lMaxExpCopiesToSplit + this.ExpCopiesMaxOveragesToRoll;
                        // This database count is used only for the reading expiration date it
                        // returns. The total is overwritten two lines down.
                        lTotalExpCopies = GetExpCopiesAccumCopiesFromDB(Consts.SQLSERVER_MAX_DATE, this.ExpCopies, ref dtExpCopyLastBillingDate, ref dtExpCopyReadingExpirationDate);
                        this.ExpCopiesActualExpDate = dtExpCopyReadingExpirationDate;
                        // Carries forward the negative roll amount set during validation as the
                        // new adjustment.
                        this.ExpAdjCopies = this.ExpCopiesActualOveragesToRoll;
                        lTotalExpCopies = this.ExpCopies + this.ExpCopiesMaxOveragesToRoll;
                    }
                    else
                    {
                        this.ExpAdjCopies = 0;
                    }

                    for (i = 0; i < this.ContractMeterGroups.Count; i++)
                    {
                        oMG = this.ContractMeterGroups[i];
                        if (oMG.ApplyToExpiration)
                        {
                            if (lMaxExpCopiesToSplit != 0)
                            {
                                // Each applying group keeps its share of the old split total,
                                // scaled to the new total and rounded. When rolling, both totals
                                // are ExpCopies plus the roll maximum, so shares keep their size.
                                // Otherwise the total is ExpCopiesBase.
                                dRoundingFactor = oMG.CoveredCopies / lMaxExpCopiesToSplit;
                            }
                            else
                            {
                                dRoundingFactor = 0;
                            }
                            oMG.CoveredCopies = Math.Round(dRoundingFactor * lTotalExpCopies, 0);
                            // Despite its name, this is the running sum of the rounded covered
                            // copies.
                            lHighestApplicableMG = System.Convert.ToInt32(lHighestApplicableMG + oMG.CoveredCopies);

                            if (j == 0)
                            {
                                j = i;
                            }
                        }
                        oMG = null;
                    }


                    // Rounding can leave the sum off the target. The difference, positive or
                    // negative, is added to the group at index j when j is above zero.
                    if (lTotalExpCopies != lHighestApplicableMG)
                    {
                        if (j > 0)
                            this.ContractMeterGroups[j].CoveredCopies += lTotalExpCopies - lHighestApplicableMG;
                    }
                }
            }



            this.SetToCopyMode(true, this.StartDate);


            // Must be set before CheckAndUpdateRatesFromSchedule, which passes it to
            // LoadAllSchedules.
            this._bIsRenewal = true;

            if (this.UseBillCodeRevOnRenewal)
            {
                // Moves the bill code to the row marked CurrentRev = 1 that shares the current
                // bill code's BillCodeMajor.
                this.BillCodeID = Connection.GetSingleDBValueInt("BillCodeID", "SCBillCodes", " CurrentRev = 1 AND BillCodeMajor = (SELECT BillCodeMajor FROM SCBillCodes WHERE BillCodeID = " + this.BillCodeID.ToString() + ")");
            }
            // The renewed term starts unbilled, not terminated, activated now, with every unearned
            // and discount balance at zero.
            this._bBilled = false;

            this.Terminated = Basic.DateNull;
            this.Activated = dtServerDate;
            this.Renewed = Basic.DateNull;

            this.UnearnedBalance = (currency)0;
            this._cUnearnedLeaseBalance = (currency)0;
            this._cUnearnedInterestBalance = (currency)0;
            this._cUnearnedLeasePostTermBalance = (currency)0;
            this.BSABillingDiscountBalance = (currency)0;

            // An explicit start billing date replaces StartDate for billing and accruals. Base
            // billing takes precedence over BSA base billing; only one of the two is set.
            if (dtNewContractStartBillingDate != Basic.DateNull)
            {
                if (this.BaseBillingIsSetup)
                {
                    this.BaseLastBillingDate = dtNewContractStartBillingDate;
                }
                else if (this.BSABaseBillingIsSetup)
                {
                    this.BSABaseLastBillingDate = dtNewContractStartBillingDate;
                }

                if (this.OverageBillingIsSetup)
                {
                    this.OverageLastBillingDate = dtNewContractStartBillingDate;
                }

                if (this.BaseAccrualsAreSetup)
                {
                    //Use base billing cycle to get nearest accrual start date.
                    this.BaseLastAccrualDate = dtNewContractStartBillingDate;
                    DateTime dtAccLastAccrualDate = Basic.DateNull;
                    DateTime dtAccNextAccrualDate = Basic.DateNull;
                    dtAccLastAccrualDate = this.BaseLastAccrualDate;
                    dtAccNextAccrualDate = SCLists.SC_AddBillingCycleToDate(this.BaseLastAccrualDate, this.BaseAccrualCycleID);
                    // Steps through accrual cycles until the next accrual date is no longer before
                    // the new StartDate. The last accrual date becomes the last one the cycle
                    // returned.
                    while (dtAccNextAccrualDate < this.StartDate)
                    {
                        this.BaseAccrualCycle.GetNextCycleDates(this.BaseLastAccrualDate, ref dtAccLastAccrualDate, ref dtAccNextAccrualDate);
                    }
                    this.BaseLastAccrualDate = dtAccLastAccrualDate;
                }
            }
            else
            {
                if (this.BaseBillingIsSetup)
                {
                    this.BaseLastBillingDate = this.StartDate;
                }
                else if (this.BSABaseBillingIsSetup)
                {
                    this.BSABaseLastBillingDate = this.StartDate;
                }

                if (this.OverageBillingIsSetup)
                {
                    this.OverageLastBillingDate = this.StartDate;
                }

                if (this.BaseAccrualsAreSetup)
                {
                    this.BaseLastAccrualDate = this.StartDate;
                }
            }


            //Set accrual start date to be the day of the month the user entered
            //when they renew. So if we had accrual cycle set to month and user entered
            //the 7th show accruals and billings for the 7th of the month.

            if (this.BaseLastAccrualDate != Basic.DateNull)
            {
                int lAccDay;
                // A positive registry day moves the accrual date onto that day of its month.
                // One day less than the value is added to the first of the month, so 7 lands on the 7th.
                lAccDay = DG.DB.Utils.Core.GetRegValueEZInt(DG.DB.Utils.Core.REG_SUBKEY_ENUM.AcctProtectSubKey, "AccrualStartDay");
                if (lAccDay > 0)
                {
                    DateTime dtDate;

                    // The date is truncated to the first of its month before the registry day is
                    // added. A day past the month's length rolls over, e.g. 31 in a 30-day month
                    // lands on the 1st of the next month.
                    dtDate = DateUtils.DateTruncate(this.BaseLastAccrualDate, DateUtils.DatePart.Month);
                    dtDate = dtDate.Add(new TimeSpan(lAccDay - 1, 0, 0, 0));
                    this.BaseLastAccrualDate = dtDate;
                }
            }

            // Schedule start dates and recalc flags must be set before the schedule check, which
            // rebuilds increase dates from them.
            this.BaseRateScheduleStartDate = StartDate;
            this.OvgRateScheduleStartDate = StartDate;
            this.MGBaseRateScheduleStartDate = StartDate;
            this.RecalcBaseScheduleDates = true;
            this.RecalcOvgScheduleDates = true;
            this.RecalcMGBaseScheduleDates = true;
            this.CheckAndUpdateRatesFromSchedule(StartDate);

            // Contract Billing
            if (this.BaseBillingCycleID > 0)
            {
                this.BaseNextBillingDate = SCLists.SC_AddBillingCycleToDate(this.BaseLastBillingDate, this.BaseBillingCycleID);
            }
            else
            {
                this.BaseLastBillingDate = Basic.DateNull;
                this.BaseNextBillingDate = Basic.DateNull;
            }

            if (this.BSABaseBillingCycleID > 0)
            {
                this.BSABaseNextBillingDate = SCLists.SC_AddBillingCycleToDate(this.BSABaseLastBillingDate, this.BSABaseBillingCycleID);
            }
            else
            {
                this.BSABaseLastBillingDate = Basic.DateNull;
                this.BSABaseNextBillingDate = Basic.DateNull;
            }

            // Contract Accruals
            if (this.BaseAccrualCycleID > 0)
            {
                this.BaseNextAccrualDate = SCLists.SC_AddBillingCycleToDate(this.BaseLastAccrualDate, this.BaseAccrualCycleID);
            }
            else
            {
                this.BaseLastAccrualDate = Basic.DateNull;
                this.BaseNextAccrualDate = Basic.DateNull;
            }

            // Ovg Billing
            if (this.OverageBillingCycleID > 0)
            {
                this.OverageNextBillingDate = SCLists.SC_AddBillingCycleToDate(this.OverageLastBillingDate, this.OverageBillingCycleID);
            }
            else
            {
                this.OverageLastBillingDate = Basic.DateNull;
                this.OverageNextBillingDate = Basic.DateNull;
            }


            //Clear Base Schedules
            ContractBaseSchedule.RemoveOldSchedules(StartDate);
            // Schedules at contract, detail and meter-group level are all trimmed against
            // StartDate and detached by resetting their contract ID to IDNull.
            ContractOvgSchedule.RemoveOldSchedules(StartDate);
            ContractMGBaseSchedule.RemoveOldSchedules(StartDate);
            ContractBaseSchedule.SetContractID(Basic.IDNull);
            ContractOvgSchedule.SetContractID(Basic.IDNull);
            ContractMGBaseSchedule.SetContractID(Basic.IDNull);
            for (i = 0; i < this._objDetails.Count; i++)
            {
                this._objDetails[i].ContractBaseSchedule.RemoveOldSchedules(StartDate);
                this._objDetails[i].ContractBaseSchedule.SetContractID(Basic.IDNull);
            }

            for (i = 0; i < this._oContractMeterGroups.Count; i++)
            {
                this._oContractMeterGroups[i].ContractOvgSchedule.RemoveOldSchedules(StartDate);
                this._oContractMeterGroups[i].ContractOvgSchedule.SetContractID(Basic.IDNull);
                this._oContractMeterGroups[i].ContractBaseSchedule.RemoveOldSchedules(StartDate);
                this._oContractMeterGroups[i].ContractBaseSchedule.SetContractID(Basic.IDNull);
                // Meter groups lose their billed-through overage dates.
                this._oContractMeterGroups[i].OverageBilledThruDate = Basic.DateNull;
                this._oContractMeterGroups[i].OverageBilledThruDateInitial = Basic.DateNull;

                // Groups with their own overage cycle take the contract's overage last billing
                // date, which is null if the contract has no overage cycle, and add one of their
                // own cycles.
                if (this._oContractMeterGroups[i].OverageBillingCycleID != Basic.IDNull)
                {
                    this._oContractMeterGroups[i].OverageLastBillingDate = OverageLastBillingDate;
                    this._oContractMeterGroups[i].OverageNextBillingDate = this._oContractMeterGroups[i].OverageBillingCycle.AddCycle(OverageLastBillingDate);
                }

                this._oContractMeterGroups[i].BaseRateScheduleStartDate = StartDate;
                this._oContractMeterGroups[i].OvgRateScheduleStartDate = StartDate;
            }



            strNote = string.Empty;
            SQLStmt = null;

            // When a note exists and is flagged, its text is copied into a new SCContractNotes row
            // stamped with the current user and the database time. The new row's ID replaces
            // NoteID, and the old row is left in place.
            if (lNoteID > 0 && lNoteFlag > 0)
            {
                strNote = Connection.GetSingleDBValueNZString("Note", "SCContractNotes", "NoteID = " + lNoteID.ToString());

                SQLStmt = new SQLStatement();
                SQLStmt.Reset("SCContractNotes");
                SQLStmt.addString("Note", strNote);
                SQLStmt.addString("CreatorID", Environment.Common.AppUserName);
                SQLStmt.addPreparedString("CreateDate", "GetDate()");
                SQLStmt.addString("UpdatorID", Environment.Common.AppUserName);
                SQLStmt.addPreparedString("LastUpdate", "GetDate()");

                this.NoteID = Connection.ExecuteStatement(SQLStmt);
                this.NoteFlag = 1;

                SQLStmt = null;
            }

            if (this._oContractMiscCharges != null)
            {
                // Miscellaneous charges are marked dirty at contract and detail level.
                this._oContractMiscCharges.SetIsDirty(true);
            }

            for (i = 0; i < this._objDetails.Count; i++)
            {
                this._objDetails[i].ContractDetailMiscCharges.SetIsDirty(true);
            }
        }
        /// <summary>
        /// The three calls run in order: load schedules in renewal or normal mode, check them at
        /// StartDate, then set the next step.
        /// </summary>
        public void CheckAndUpdateRatesFromSchedule(DateTime dtCalcDate)
        {
            //This function will load the ContractBaseSchedule object with the correct schedule detail
            //and check if it needs to be updated based on a rate schedule.
            //It will also figure out what the next rate schedule step is for the existing contract 
            //and the create the next base schedule detail 

            this.LoadAllSchedules(this._bIsRenewal);
            this.CheckRateSchedules(this.StartDate);

            this.SetNextRateSchedule();
        }
        /// <summary>
        /// Field initializers run first, then the internal constructor stores the new service
        /// objects, then the defaults below are applied.
        /// </summary>
        public CoSCContract() : this(new CoSCContractOverageMinimums(), new SCDistributionCodeService())
        {
            this.InitializeFields();
            this.BaseRatePeriod = 1;
            this.BaseRatePeriodType = CoSCContract.enumBaseRatePeriodType.btMonth;
            this.BranchID = cocn.GL.Branches.DefaultBranchID;
            this.ContractNumberPlaceHolder = CoExtensionMethods.GetGUID();
            this.Renewable = true;
            this.Taxable = true;
            this.Bill = true;
        }

        /// <summary>
        /// Stores the two dependencies only. InitializeFields and the defaults in the public
        /// constructor do not run on this path.
        /// </summary>
        internal CoSCContract(ICoSCContractOverageMinimums ContractOverageMinimums, ISCDistributionCodeService distributionCodeService)
        {
            _oContractOverageMinimums = ContractOverageMinimums;
            _distributionCodeService = distributionCodeService;
        }

        private void InitializeFields()
        {
            _lngContractID = Basic.IDNull;
            // These values override property defaults; MiscChargeTaxFlagID repeats its initializer
            // value.
            ContractStatusID = 6;
            UseBillCodeRevOnRenewal = true;
            MiscChargeTaxFlagID = 1;
            MiscChargeTaxFlag = 0;
            BSARebillType = 1;
            ExtendedTypeID = 1;
        }

        /// <summary>
        /// Runs on garbage collection: clears the TG property collection, disposes the DB files
        /// object and drops references to child collections.
        /// </summary>
        ~CoSCContract()
        {
            if (_oTGProperties != null)
            {
                _oTGProperties.Clear();
            }
            _oTGProperties = null;
            _oContractItemLimits = null;
            _objDetails = null;
            _objContractLease = null;
            _objAcctProtection_MiscChargeGLID = null;
            _oContractMeterGroups = null;
            if (_oDBFiles != null)
            {
                _oDBFiles.Dispose();
                _oDBFiles = null;
            }
        }

        /// <summary>
        /// Defaults for a new contract; Renew increments ContractMinor from "01".
        /// </summary>
        public string ContractMajor { get; set; } = "(Next)";

        public string ContractMinor { get; set; } = "01";

        public string Contact { get; set; } = string.Empty;

        public string Phone { get; set; } = string.Empty;

        public string Fax { get; set; } = string.Empty;

        public string BillToName { get; set; } = string.Empty;

        public string BillToAttn { get; set; } = string.Empty;

        public string BillToAddress { get; set; } = string.Empty;

        public string BillToCity { get; set; } = string.Empty;

        public string BillToState { get; set; } = string.Empty;

        public string BillToZip { get; set; } = string.Empty;

        public string BillToCountry { get; set; } = string.Empty;

        public bool SyncBillToAddress { get; set; } = true;


        /// <summary>
        /// Null dates mean the contract has not been given that date yet. Validation and Renew test
        /// them with Basic.IsDateNull.
        /// </summary>
        public DateTime StartDate { get; set; } = Basic.DateNull;


        public DateTime ExpDate { get; set; } = Basic.DateNull;


        public DateTime ExpDateInitial { get; set; } = Basic.DateNull;


        public DateTime ExpCopiesActualExpDate { get; set; } = Basic.DateNull;


        public bool ExpCopiesBillOverages { get; set; } = true;

        public DateTime BaseNextBillingDate { get; set; } = Basic.DateNull;


        public DateTime BSABaseNextBillingDate { get; set; } = Basic.DateNull;


        public DateTime BaseLastBillingDate { get; set; } = Basic.DateNull;


        public DateTime BSABaseLastBillingDate { get; set; } = Basic.DateNull;


        public DateTime BaseBilledThruDate { get; set; } = Basic.DateNull;


        public DateTime BSABaseBilledThruDate { get; set; } = Basic.DateNull;

        public DateTime BaseBilledThruDateInitial { get; set; } = Basic.DateNull;

        public DateTime BSABaseBilledThruDateInitial { get; set; } = Basic.DateNull;


        public DateTime BaseNextAccrualDate { get; set; } = Basic.DateNull;

        public DateTime BaseLastAccrualDate { get; set; } = Basic.DateNull;


        public DateTime BaseAccruedThruDate { get; set; } = Basic.DateNull;


        public DateTime BaseAccruedThruDateInitial { get; set; } = Basic.DateNull;


        public DateTime BaseBillingStartDate { get; set; } = Basic.DateNull;


        public DateTime BSABaseBillingStartDate { get; set; } = Basic.DateNull;


        public DateTime BaseAccrualStartDate { get; set; } = Basic.DateNull;


        public DateTime OverageBillingStartDate { get; set; } = Basic.DateNull;

        public currency BaseRate { get; set; } = (currency)0;


        public DateTime OverageNextBillingDate { get; set; } = Basic.DateNull;


        public DateTime OverageLastBillingDate { get; set; } = Basic.DateNull;


        public DateTime OverageBilledThruDate { get; set; } = Basic.DateNull;


        public DateTime OverageBilledThruDateInitial { get; set; } = Basic.DateNull;

        /// <summary>
        /// Backing fields for the three schedule start dates that Renew resets to StartDate.
        /// </summary>
        private DateTime _dtBaseRateScheduleStartDate = DG.DB.Utils.Basic.DateNull;

        private DateTime _dtOvgRateScheduleStartDate = DG.DB.Utils.Basic.DateNull;

        private DateTime _dtMGBaseRateScheduleStartDate = DG.DB.Utils.Basic.DateNull;


        public currency BSABillingDiscountBalance { get; set; } = (currency)0;


        public string LeaseSchedule { get; set; } = string.Empty;


        public string PONumber { get; set; } = string.Empty;


        public int MiscChargeTaxFlagID { get; set; } = 1;


        public string MiscChargeDescription { get; set; } = string.Empty;


        public bool MiscContinuous { get; set; } = true;


        private currency _curMiscChargeAmount = (currency)0;

        public string Remarks { get; set; } = string.Empty;


        public string RemarksInternal { get; set; } = string.Empty;


        public string Message { get; set; } = string.Empty;


        public bool MessageRequireAcknowledgment { get; set; } = true;


        public DateTime Activated { get; set; } = Basic.DateNull;


        public DateTime Terminated { get; set; } = Basic.DateNull;


        public DateTime Renewed { get; set; } = Basic.DateNull;
        /// <summary>
        /// Contract branch at contract creation 
        /// </summary>
        public int BranchID { get; set; } = Basic.IDNull;
        /// <summary>
        /// Contract lease company at contract creation 
        /// </summary>
        public int DivisionID { get; set; } = Basic.IDNull;
        /// <summary>
        /// Contract fixed asset office at contract creation 
        /// </summary>
        public int BalanceSheetGroupID { get; set; } = Basic.IDNull;
        /// <summary>
        /// Lease division at the time the contract is billed.
        /// </summary>
        public int LeaseDivisionID { get; set; } = Basic.IDNull;
        /// <summary>
        /// Lease BSG at the time the contract is billed.
        /// </summary>
        public int LeaseBalanceSheetGroupID { get; set; } = Basic.IDNull;
        /// <summary>
        /// Extended type at contract creation 
        /// </summary>
        public int OrigExtendedTypeID { get; set; } = Basic.IDNull;


        public string OvgBillToName { get; set; } = string.Empty;


        public string OvgBillToAttn { get; set; } = string.Empty;


        public string OvgBillToAddress { get; set; } = string.Empty;


        public string OvgBillToCity { get; set; } = string.Empty;


        public string OvgBillToState { get; set; } = string.Empty;


        public string OvgBillToZip { get; set; } = string.Empty;


        public string OvgBillToCountry { get; set; } = string.Empty;


        public bool SyncOvgBillToAddress { get; set; } = true;


        public int OvgBillToTaxCodeID { get; set; } = Basic.IDNull;


        public int OvgBillToTaxExemptCodeID { get; set; } = Basic.IDNull;


        public int ReportDefinitionGroupID { get; set; } = Basic.IDNull;


        public int ReportDefinitionContactID { get; set; } = Basic.IDNull;


        public int OvgBillToReportDefinitionGroupID { get; set; } = Basic.IDNull;


        public int OvgBillToReportDefinitionContactID { get; set; } = Basic.IDNull;


        public bool EnableAgentUsageAlert { get; set; } = true;

        private DateTime _dtNextBaseIncreaseDate = Basic.DateNull;

        private DateTime _dtNextOvgIncreaseDate = Basic.DateNull;

        private DateTime _dtNextMGBaseIncreaseDate = Basic.DateNull;

        private currency _cUnearnedBalance = (currency)0;

        private currency _cUnearnedLeaseBalance = (currency)0;

        private currency _cUnearnedInterestBalance = (currency)0;

        private currency _cUnearnedLeasePostTermBalance = (currency)0;

        private currency _curBSAMinimumBalance = (currency)0;

        private currency _curBSAMinimumBilling = (currency)0;

        /// <summary>
        /// Every contract starts with its own lease object.
        /// </summary>
        private CoSCContractLease _objContractLease = new CoSCContractLease();

        private int _lDefaultConfigID = -1;


        private int _lDBFileHeaderID = 1;

        private string _sOneTimeRemark = string.Empty;
        private currency _cAmount = (currency)0;


        public currency CPPHardwareAmount { get; set; } = (currency)0;


        public string ContractNumberPlaceHolder { get; set; } = string.Empty;

        private currency cAmount_LastBilledAmount = (currency)0;

        private currency cDiscAmount_LastBilledAmount = (currency)0;

        private DateTime dtMaxExpCopyReadingDateCached_GetExpCopiesAccumCopiesFromDB = DG.DB.Utils.Basic.DateNull;

        #region "Functions"

        /// <summary>
        /// If the contract id's have meters, return true
        /// </summary>
        public bool HasMeters()
        {
            // With meter groups not yet loaded, a saved contract counts meter rows joined to its
            // details in the database. An unsaved contract returns false.
            int lngMeters = 0;

            if (this._oContractMeterGroups == null)
            {
                if (this._lngContractID > 0)
                {
                    lngMeters = Connection.GetSingleDBValueNZInt("COUNT(m.ContractDetailID)", @"SCContractDetailMeters m INNER JOIN SCContractDetails d ON d.ContractDetailID = m.ContractDetailID ", "d.ContractID = " + this._lngContractID);
                    return lngMeters > 0;
                }
                else
                {
                    return false;
                }
            }

            // Once groups are loaded, only non-deleted in-memory groups or available detail meters
            // count.
            return ContractMeterGroups.AtLeaseOneNonDeletedExists || Details.AvailableMeters.AtLeaseOneNonDeletedExists;
        }

        #endregion
    }
}
