/*
 * Deletes a contract with its dependent rows, turns a loaded contract into an unsaved copy or
 * renewal, saves a renewal while stamping the source row, and recalculates or checks base, overage
 * and meter-group base rate schedules. SetToCopyMode loads every schedule through LoadAllSchedules
 * and clones distribution codes before IDs are zeroed. SaveRenewal then saves under a new ID and
 * points the old row at it, a link that Delete clears on rows pointing at a deleted contract. The
 * pre-save methods write the next schedule detail IDs that the Exists checks read first, before
 * querying the database or scanning loaded collections.
 */
using System;
using System.Linq;
using DG.DB;
using DG.DB.Utils;
using DG.Utils;

namespace DG.EA.BL
{
    using DG.Environment;

    #region Contracts
    public partial class CoSCContract : ITGParent, CoObject, ICoSCContractBaseRateScheduler, ICoSCContractOvgRateScheduler, ICoDirtyable
    {
        /// <summary>
        /// This is a check for the rate schedules. If any of the rate schedules are marked to recalc, this will perform that
        ///     and then determine the next schedule detail and increase date for the parent
        /// </summary>
        /// <param name="oParent"></param>
        /// <param name="RateSchedule"></param>
        private void RateSchedulePreSaveBase(ICoSCContractBaseRateScheduler oParent, CoSCContractRateSchedules RateSchedule)
        {
            #region Initialize Variables
            // When the parent asks for it, decides whether to rebuild or clear the base rate
            // schedule, then always looks up the next increase. Flags and the start-date type come
            // from oParent, while dates, cycles and the expiration come from this contract. A null
            // RateSchedule leaves the parent's next-increase fields untouched.
            DateTime dtAccrualStart = Basic.DateNull;
            DateTime NextDate = Basic.DateNull;
            int iScheduleDetailID = 0;
            #endregion

            // if we have no rate schedule, then why bother ...
            if (RateSchedule != null)
            {
                // Without the recalc flag the existing rows are kept and only the next-increase
                // lookup below runs.
                if (oParent.RecalcBaseScheduleDates)
                {
                    // Renewal-type schedules need both a positive RenewalCycleID and a set
                    // ExpDate. Missing either one clears every row.
                    if (oParent.BaseRateScheduleIsRenewalType)
                    {
                        if (this.RenewalCycleID > 0)
                        {
                            if (this.ExpDate.Equals(Basic.DateNull).Equals(false))
                            {
                                RateSchedule.RecalcDates(StartDate, BaseLastBillingDate, oParent.BaseRateScheduleStartDateType, ExpDate, BaseBillingCycleID, this.RenewalCycleID);
                            }
                            else
                            {
                                // With no expiration date the schedule is emptied rather than left
                                // with its old dates.
                                RateSchedule.DeleteAll();
                            }
                        }
                        else
                        {
                            RateSchedule.DeleteAll();
                        }
                    }
                    else
                    {
                        // Non-renewal schedules need a positive BaseBillingCycleID, a set
                        // BaseLastBillingDate and a start-date type above zero. Otherwise every
                        // row is deleted.
                        if (BaseBillingCycleID > 0)
                        {
                            if (BaseLastBillingDate.Equals(Basic.DateNull).Equals(false) && Convert.ToDouble(oParent.BaseRateScheduleStartDateType) > 0)
                            {
                                // The anchor date is BaseBillingStartDate when it is set,
                                // otherwise BaseLastBillingDate. For example, a contract with no
                                // billing start date anchors on its last billing date. The accrual
                                // start computed here feeds the next two calls, so the three must
                                // stay in this order.
                                dtAccrualStart = RateSchedule.RecalcStartDate(StartDate, OverageLastBillingDate, (Basic.IsDateNull(BaseBillingStartDate) ? BaseLastBillingDate : BaseBillingStartDate), Convert.ToInt32(oParent.BaseRateScheduleStartDateType), BaseBillingCycleID);
                                RateSchedule.CalcBillingOffset(BaseBillingCycleID, (Basic.IsDateNull(BaseBillingStartDate) ? BaseLastBillingDate : BaseBillingStartDate), dtAccrualStart);
                                RateSchedule.RecalcDates(StartDate, BaseLastBillingDate, oParent.BaseRateScheduleStartDateType, ExpDate, BaseBillingCycleID, RenewalCycleID, dtAccrualStart);
                            }
                            else
                            {
                                RateSchedule.DeleteAll();
                            }
                        }
                        else
                        {
                            RateSchedule.DeleteAll();
                        }
                    }
                }

                // Reset before the lookup so that a renewal-type schedule on a contract without
                // ExpDate reports no next increase (null date, ID 0) instead of leftover values.
                NextDate = Basic.DateNull;
                iScheduleDetailID = 0;

                // Renewal schedules look forward from the expiration date, others from the last
                // base billing date.
                if (Convert.ToBoolean(oParent.BaseRateScheduleIsRenewalType))
                {
                    if (this.ExpDate.Equals(Basic.DateNull).Equals(false))
                    {
                        RateSchedule.GetNextRateSchedule(this.ExpDate, ref NextDate, ref iScheduleDetailID);
                    }
                }
                else
                {
                    RateSchedule.GetNextRateSchedule(BaseLastBillingDate, ref NextDate, ref iScheduleDetailID);
                }

                // When the parent is this contract, these are the values BaseRateScheduleExists
                // tests first.
                oParent.NextBaseScheduleDetailID = iScheduleDetailID;
                oParent.NextBaseIncreaseDate = NextDate;
            }
        }

        /// <summary>
        /// This will check the state of the rate schedule item and determine if anything needs to be recalced
        /// </summary>
        /// <param name="RateSchedule"></param>
        private void RateSchedulePreSaveOvg(CoSCContractRateSchedules RateSchedule)
        {
            #region Initialize Variables
            // Follows the same decision tree as the base version, driven by this contract's
            // overage flag, overage billing cycle and overage dates. The outcome is stored in
            // NextOvgScheduleDetailID and NextOvgIncreaseDate, which OvgRateScheduleExists checks
            // first.
            DateTime dtAccrualStart = Basic.DateNull;
            DateTime NextDate = Basic.DateNull;
            int iScheduleDetailID = 0;
            #endregion

            // if we have no rate schedule, then why bother ...
            if (RateSchedule != null)
            {
                if (RecalcOvgScheduleDates)
                {
                    // The renewal type needs a RenewalCycleID above zero and a set ExpDate;
                    // otherwise the overage schedule is emptied.
                    if (this.OvgRateScheduleIsRenewalType)
                    {
                        if (this.RenewalCycleID > 0)
                        {
                            if (ExpDate.Equals(Basic.DateNull).Equals(false))
                            {
                                this.ContractOvgSchedule.RecalcDates(StartDate, this.OverageLastBillingDate, this.OvgRateScheduleStartDateType, ExpDate, this.OverageBillingCycleID, this.RenewalCycleID);
                            }
                            else
                            {
                                this.ContractOvgSchedule.DeleteAll();
                            }
                        }
                        else
                        {
                            this.ContractOvgSchedule.DeleteAll();
                        }
                    }
                    else
                    {
                        if (OverageBillingCycleID > 0)
                        {
                            // Recalculation needs a set OverageLastBillingDate and a start-date
                            // type above zero; without them the rows are deleted.
                            if (this.OverageLastBillingDate.Equals(Basic.DateNull).Equals(false) && this.OvgRateScheduleStartDateType > 0)
                            {
                                // The anchor is OverageBillingStartDate when it is set, otherwise
                                // OverageLastBillingDate. The accrual start returned here is
                                // passed on to CalcBillingOffset and RecalcDates, so the order
                                // matters.
                                dtAccrualStart = RateSchedule.RecalcStartDate(StartDate, this.OverageLastBillingDate, (Basic.IsDateNull(OverageBillingStartDate) ? this.OverageLastBillingDate : this.OverageBillingStartDate), this.OvgRateScheduleStartDateType, this.OverageBillingCycleID);
                                RateSchedule.CalcBillingOffset(this.OverageBillingCycleID, (Basic.IsDateNull(OverageBillingStartDate) ? this.OverageLastBillingDate : this.OverageBillingStartDate), dtAccrualStart);
                                RateSchedule.RecalcDates(StartDate, this.OverageLastBillingDate, this.OvgRateScheduleStartDateType, this.ExpDate, this.OverageBillingCycleID, this.RenewalCycleID, dtAccrualStart);
                            }
                            else
                            {
                                RateSchedule.DeleteAll();
                            }
                        }
                        else
                        {
                            RateSchedule.DeleteAll();
                        }
                    }
                }

                // Cleared so that a renewal-type schedule without ExpDate ends with no next
                // increase.
                NextDate = Basic.DateNull;
                iScheduleDetailID = 0;

                if (OvgRateScheduleIsRenewalType)
                {
                    if (this.ExpDate.Equals(Basic.DateNull).Equals(false))
                    {
                        RateSchedule.GetNextRateSchedule(this.ExpDate, ref NextDate, ref iScheduleDetailID);
                    }
                }
                else
                {
                    RateSchedule.GetNextRateSchedule(this.OverageLastBillingDate, ref NextDate, ref iScheduleDetailID);
                }

                NextOvgScheduleDetailID = iScheduleDetailID;
                NextOvgIncreaseDate = NextDate;
            }
        }


        /// <summary>
        /// Meter-group base counterpart of the two methods above. It uses the contract's base
        /// billing cycle and BaseLastBillingDate together with the MGBase recalc flag, renewal flag
        /// and start-date type. Its result lands in NextMGBaseScheduleDetailID and
        /// NextMGBaseIncreaseDate, which MGBaseRateScheduleExists reads first. A null RateSchedule
        /// leaves both fields as they were.
        /// </summary>
        private void RateSchedulePreSaveMGBase(CoSCContractRateSchedules RateSchedule)
        {
            #region Initialize Variables
            DateTime dtAccrualStart = Basic.DateNull;
            DateTime NextDate = Basic.DateNull;
            int iScheduleDetailID = 0;
            #endregion

            if (RateSchedule != null)
            {
                if (this.RecalcMGBaseScheduleDates)
                {
                    // due to the renewal type, we will need to recalc the rate schedules
                    if (this.MGBaseRateScheduleIsRenewalType)
                    {
                        if (this.RenewalCycleID > 0)
                        {
                            if (this.ExpDate.Equals(Basic.DateNull).Equals(false))
                            {
                                ContractMGBaseSchedule.RecalcDates(this.StartDate, this.BaseLastBillingDate, this.MGBaseRateScheduleStartDateType, this.ExpDate, this.BaseBillingCycleID, this.RenewalCycleID);
                            }
                            else
                            {
                                ContractMGBaseSchedule.DeleteAll();
                            }
                        }
                        else
                        {
                            ContractMGBaseSchedule.DeleteAll();
                        }
                    }
                    else
                    {
                        if (BaseBillingCycleID > 0)
                        {
                            // Requires a set BaseLastBillingDate and a start-date type above zero;
                            // anything less deletes every row.
                            if (Convert.ToDateTime(this.BaseLastBillingDate).Equals(Basic.DateNull).Equals(false) && this.MGBaseRateScheduleStartDateType > 0)
                            {
                                dtAccrualStart = RateSchedule.RecalcStartDate(StartDate, this.BaseLastBillingDate, (Basic.IsDateNull(BaseBillingStartDate) ? this.BaseLastBillingDate : this.BaseBillingStartDate), Convert.ToInt32(this.MGBaseRateScheduleStartDateType), this.BaseBillingCycleID);
                                RateSchedule.CalcBillingOffset(this.BaseBillingCycleID, (Basic.IsDateNull(BaseBillingStartDate) ? this.BaseLastBillingDate : this.BaseBillingStartDate), dtAccrualStart);
                                RateSchedule.RecalcDates(StartDate, this.BaseLastBillingDate, this.MGBaseRateScheduleStartDateType, ExpDate, this.BaseBillingCycleID, this.RenewalCycleID, dtAccrualStart);
                            }
                            else
                            {
                                RateSchedule.DeleteAll();
                            }
                        }
                        else
                        {
                            RateSchedule.DeleteAll();
                        }
                    }
                }

                NextDate = Basic.DateNull;
                iScheduleDetailID = 0;

                // Renewal-type schedules search from ExpDate and report nothing if it is unset;
                // others search from BaseLastBillingDate.
                if (MGBaseRateScheduleIsRenewalType)
                {
                    if (this.ExpDate.Equals(Basic.DateNull).Equals(false))
                    {
                        RateSchedule.GetNextRateSchedule(this.ExpDate, ref NextDate, ref iScheduleDetailID);
                    }
                }
                else
                {

                    RateSchedule.GetNextRateSchedule(this.BaseLastBillingDate, ref NextDate, ref iScheduleDetailID);
                }

                NextMGBaseScheduleDetailID = iScheduleDetailID;
                NextMGBaseIncreaseDate = NextDate;
            }
        }

        /// <summary>
        /// Removes the contract and its dependent rows inside one transaction; an ID of zero or
        /// less does nothing at all. Rights are checked before any statement runs.
        /// </summary>
        public void Delete(int lContractID)
        {
            // The flag is passed by ref to BeginTrans and CommitTrans, and the finally block calls
            // RollbackTrans only while it is still true. As a result, an exception in any
            // statement leads to a rollback.
            bool bBeganTrans = false;
            SQLStatement _objSQL = null;
            CoSHDBFiles files = null;

            try
            {
                if (lContractID > 0)
                {
                    // ensure this user can do this
                    Core.CheckRights("SCContracts", Core.CO_RIGHTS_ENUM.CO_DELETE);

                    // One statement object is reused; each Reset switches it to a new table before
                    // its WHERE clause is rebuilt.
                    _objSQL = new SQLStatement();

                    Connection.BeginTrans("SC_DeleteContract", ref bBeganTrans);

                    // Clean up and potential renewal oddities by unlinking the contract
                    _objSQL.Reset("SCContracts");
                    // Other contracts that were renewed into this one keep their row but lose the
                    // link. Renewed goes back to null and RenewedID to 0, reversing what
                    // SaveRenewal writes.
                    _objSQL.addZNDateTime("Renewed", Basic.DateNull);
                    _objSQL.addZNInt("RenewedID", 0);
                    _objSQL.Where.Append("RenewedID = [@ContractID]");
                    _objSQL.Where.addInt("@ContractID", lContractID);
                    Connection.ExecuteStatement(_objSQL, SQLStatement.StatementType.Update);

                    // Delete the contract schedules
                    _objSQL.Reset("SCContractScheduleRates");
                    // Schedule rates are keyed by ContractID directly, so they do not depend on
                    // any other table still existing.
                    _objSQL.Where.Append("ContractID = [@ContractID]");
                    _objSQL.Where.addInt("@ContractID", lContractID);
                    Connection.ExecuteStatement(_objSQL, SQLStatement.StatementType.Delete);

                    // Delete the contract detail meters
                    _objSQL.Reset("SCContractDetailMeters");
                    // Meters are found through SCContractDetails, so this must run before the
                    // details are deleted further down.
                    _objSQL.Where.Append("ContractDetailID IN (SELECT ContractDetailID FROM SCContractDetails WHERE ContractID = [@ContractID])");
                    _objSQL.Where.addInt("@ContractID", lContractID);
                    Connection.ExecuteStatement(_objSQL, SQLStatement.StatementType.Delete);

                    // Delete the contract meter group overages
                    _objSQL.Reset("SCContractMeterGroupOverages");
                    // Overages are reached through SCContractMeterGroups and must be removed
                    // before those groups are deleted below.
                    _objSQL.Where.Append("ContractMeterGroupID IN (SELECT ContractMeterGroupID FROM SCContractMeterGroups WHERE ContractID = [@ContractID])");
                    _objSQL.Where.addInt("@ContractID", lContractID);
                    Connection.ExecuteStatement(_objSQL, SQLStatement.StatementType.Delete);

                    // Delete the contract overage minimums
                    ContractOverageMinimums.Delete(lContractID);

                    // Delete the contract meter groups
                    _objSQL.Reset("SCContractMeterGroups");
                    // Meter groups go only after the overages that were located through them.
                    _objSQL.Where.Append("ContractID = [@ContractID]");
                    _objSQL.Where.addInt("@ContractID", lContractID);
                    Connection.ExecuteStatement(_objSQL, SQLStatement.StatementType.Delete);

                    // Delete the contract misc charges
                    _objSQL.Reset("SCContractMiscCharges");
                    // Contract-level misc charges are keyed by ContractID directly.
                    _objSQL.Where.Append("ContractID = [@ContractID]");
                    _objSQL.Where.addInt("@ContractID", lContractID);
                    Connection.ExecuteStatement(_objSQL, SQLStatement.StatementType.Delete);

                    // Delete the contract detail misc charges
                    _objSQL.Reset("SCContractDetailMiscCharges");
                    // Like the detail meters, these rows are located through SCContractDetails and
                    // must precede its delete.
                    _objSQL.Where.Append("ContractDetailID IN (SELECT ContractDetailID FROM SCContractDetails WHERE ContractID = [@ContractID])");
                    _objSQL.Where.addInt("@ContractID", lContractID);
                    Connection.ExecuteStatement(_objSQL, SQLStatement.StatementType.Delete);

                    // Delete the detail notes
                    _objSQL.Reset("SCContractDetailNoteDetails");
                    // Note lines are matched by the NoteID stored on each detail. Both note
                    // deletes rely on SCContractDetails still existing, and the note details are
                    // deleted before the notes.
                    _objSQL.Where.Append("NoteID IN ( SELECT NoteID FROM SCContractDetails WHERE ContractID = [@ContractID] )");
                    _objSQL.Where.addInt("@ContractID", lContractID);
                    Connection.ExecuteStatement(_objSQL, SQLStatement.StatementType.Delete);

                    // Delete the detail notes
                    _objSQL.Reset("SCContractDetailNotes");
                    _objSQL.Where.Append("NoteID IN ( SELECT NoteID FROM SCContractDetails WHERE ContractID = [@ContractID] )");
                    _objSQL.Where.addInt("@ContractID", lContractID);
                    Connection.ExecuteStatement(_objSQL, SQLStatement.StatementType.Delete);

                    // Delete the contract details
                    _objSQL.Reset("SCContractDetails");
                    // The details go only after every table located through them is emptied.
                    _objSQL.Where.Append("ContractID = [@ContractID]");
                    _objSQL.Where.addInt("@ContractID", lContractID);
                    Connection.ExecuteStatement(_objSQL, SQLStatement.StatementType.Delete);

                    // Delete the contract itself
                    _objSQL.Reset("SCContracts");
                    // The contract row is deleted last, after all rows that carry its ID.
                    _objSQL.Where.Append("ContractID = [@ContractID]");
                    _objSQL.Where.addInt("@ContractID", lContractID);
                    Connection.ExecuteStatement(_objSQL, SQLStatement.StatementType.Delete);

                    _objSQL = null;

                    Connection.CommitTrans("SC_DeleteContract", ref bBeganTrans);

                    // Stored files and unused custom distribution codes are cleared after the
                    // commit, outside the transaction. A failure here does not undo the committed
                    // deletes.
                    files = new CoSHDBFiles();
                    files.DeleteAllFiles(7, lContractID);
                    files.Dispose();
                    files = null;

                    RemoveUnUsedCustomDistributionCodes(true);
                }
            }
            finally
            {
                if (bBeganTrans)
                {
                    Connection.RollbackTrans("SC_DeleteContract", bBeganTrans);
                }
            }
        }

        /// <summary>
        /// Turns the loaded contract into an unsaved copy, or a renewal when bRenewal is true,
        /// starting at dStartDate. It clears billing, accrual, note and termination state and picks
        /// a new status. It loads and dirties every schedule, clones custom distribution codes, and
        /// re-links meters and overage minimums by object rather than by ID. It drops charges and
        /// groups that should not carry over, then clears the contract ID. Meter groups and details
        /// must already be loaded, since LoadAllSchedules walks them directly.
        /// </summary>
        public void SetToCopyMode(bool bRenewal, DateTime dStartDate)
        {
            // Clean it up
            BaseBilledThruDate = Basic.DateNull;
            // Every billed-thru, accrued-thru and billing-start date goes back to null and every
            // cycle count to zero, so the copy has no billing history.
            BSABaseBilledThruDate = Basic.DateNull;
            BaseBilledThruDateInitial = Basic.DateNull;
            BSABaseBilledThruDateInitial = Basic.DateNull;
            OverageBilledThruDate = Basic.DateNull;
            OverageBilledThruDateInitial = Basic.DateNull;
            BaseAccruedThruDate = Basic.DateNull;
            BaseAccruedThruDateInitial = Basic.DateNull;

            BaseBillingStartDate = Basic.DateNull;
            BSABaseBillingStartDate = Basic.DateNull;
            BaseAccrualStartDate = Basic.DateNull;
            OverageBillingStartDate = Basic.DateNull;
            BaseBillingMonthlyCycleCount = 0;
            BSABaseBillingMonthlyCycleCount = 0;
            BaseAccrualMonthlyCycleCount = 0;
            OverageBillingMonthlyCycleCount = 0;
            NoteID = 0;
            NoteFlag = 0;
            ExpCopiesActualExpDate = Basic.DateNull;
            ExpCopiesActualOveragesToRoll = 0;
            IssueCredit = false;
            Terminated = Basic.DateNull;
            TerminationCodeID = Basic.IDNull;

            // A copy takes ContractCode.NewContractStatusID unless it is IDNull, while a renewal
            // takes RenewalContractStatusID only when it is above zero. Both fall back to pending.
            if (!bRenewal)
            {
                if (ContractCode.NewContractStatusID != Basic.IDNull)
                    _lContractStatusID = ContractCode.NewContractStatusID;
                else
                    _lContractStatusID = (int)CoSCContracts.contractStatusEnum.csPending;
            }
            else
            {
                if (ContractCode.RenewalContractStatusID > 0)
                    this.ContractStatusID = ContractCode.RenewalContractStatusID;
                else
                    this.ContractStatusID = (int)CoSCContracts.contractStatusEnum.csPending;
            }

            // Runs before any group, detail or contract ID below is reset to zero.
            LoadAllSchedules(bRenewal);

            // Non-empty schedules are flagged dirty; null or empty ones are left as they are.
            if (_oContractBaseSchedule != null && _oContractBaseSchedule.Count > 0)
            {
                _oContractBaseSchedule.IsDirty = true;
            }

            if (_oContractOvgSchedule != null && _oContractOvgSchedule.Count > 0)
            {
                _oContractOvgSchedule.IsDirty = true;
            }

            // Errors inside the clone are displayed and rolled back there rather than thrown, so
            // copying continues past a failed clone.
            CloneAllCustomDistributionCode();

            // Overage minimum details lose their IDs. For each meter group link whose MeterGroupID
            // still finds a loaded group, the group's name is copied first, because that link's
            // IDs are zeroed right after. Links with no matching group keep their IDs.
            foreach (CoSCContractOverageMinimumDetails overageMinimumDetail in ContractOverageMinimums.OverageMinimumDetails)
            {
                overageMinimumDetail.DetailID = 0;
                overageMinimumDetail.ContractID = 0;
                foreach (CoSCContractOverageMinimumMeterGroups overageMeterGroup in overageMinimumDetail.OverageMinimumMeterGroups)
                {
                    CoSCContractMeterGroup meterGroup = ContractMeterGroups.FirstOrDefault(mg => mg.ID == overageMeterGroup.MeterGroupID);

                    if (meterGroup != null)
                    {
                        overageMeterGroup.MeterGroupName = meterGroup.ContractMeterGroup;
                        overageMeterGroup.DetailID = 0;
                        overageMeterGroup.ContractID = 0;
                        overageMeterGroup.MeterGroupID = 0;
                    }
                }
            }

            // Now signal everything to add new
            int i = 0;
            // Each meter group is prepared in place. Its own ID and ContractID are zeroed only at
            // the end of the iteration, because the steps before that still match on the old ID.
            while (i < ContractMeterGroups.Count)
            {
                ContractMeterGroups[i].BilledCoveredCopiesBalance = 0;
                ContractMeterGroups[i].UnearnedBalance = 0;
                _oContractMeterGroups[i].OverageBilledThruDate = Basic.DateNull;
                _oContractMeterGroups[i].OverageBilledThruDateInitial = Basic.DateNull;
                // A group with its own overage billing cycle restarts from the contract's
                // OverageLastBillingDate, with the next billing date one cycle later via AddCycle.
                if (_oContractMeterGroups[i].OverageBillingCycleID != Basic.IDNull)
                {
                    _oContractMeterGroups[i].OverageLastBillingDate = OverageLastBillingDate;
                    _oContractMeterGroups[i].OverageNextBillingDate = _oContractMeterGroups[i].OverageBillingCycle.AddCycle(OverageLastBillingDate);
                }

                // For each meter, the matching detail object is attached by ContractDetailID
                // before that ID is zeroed, so the link survives as a reference. A meter with no
                // matching detail keeps whatever ContractDetail it already had.
                for (int j = 0; j < ContractMeterGroups[i].Meters.Count; j++)
                {
                    for (int k = 0; k < Details.Count; k++)
                    {
                        if (Details[k].ContractDetailID == ContractMeterGroups[i].Meters[j].ContractDetailID)
                        {
                            ContractMeterGroups[i].Meters[j].ContractDetail = Details[k];
                            break;
                        }
                    }

                    ContractMeterGroups[i].Meters[j].ContractDetailID = 0;
                    ContractMeterGroups[i].Meters[j].BilledCoveredCopiesBalance = 0;
                    ContractMeterGroups[i].Meters[j].UnearnedBalance = 0;
                    ContractMeterGroups[i].Meters[j].UnearnedCoveredCopiesBalance = 0;

                    ContractMeterGroups[i].Meters[j].StartCoveredCopies = 0;
                    ContractMeterGroups[i].Meters[j].ProrateStartAutoCalculate = true;
                    ContractMeterGroups[i].Meters[j].ProrateStartCoveredCopies = 0;
                    ContractMeterGroups[i].Meters[j].EndCoveredCopies = 0;
                    ContractMeterGroups[i].Meters[j].ProrateEndAutoCalculate = true;
                    ContractMeterGroups[i].Meters[j].ProrateEndCoveredCopies = 0;
                    // On renewal the last period's actual volume becomes the expected volume; for
                    // example, an actual monthly volume of 5000 becomes an expected 5000. The
                    // actual is then reset to 0 for both copies and renewals.
                    if (bRenewal == true)
                        ContractMeterGroups[i].Meters[j].ExpectedMonthlyVolume = ContractMeterGroups[i].Meters[j].ActualMonthlyVolume;
                    ContractMeterGroups[i].Meters[j].ActualMonthlyVolume = 0;
                }

                // Overages are detached from the old group ID.
                for (int j = 0; j < ContractMeterGroups[i].Overages.Count; j++)
                {
                    ContractMeterGroups[i].Overages[j].MeterGroupID = 0;
                }

                if (ContractMeterGroups[i].ContractOvgSchedule != null && ContractMeterGroups[i].ContractOvgSchedule.Count > 0)
                {
                    ContractMeterGroups[i].ContractOvgSchedule.IsDirty = true;
                }

                // Support for overage minimum type 3 which assigns overage minimums by meter group.
                if (ContractOverageMinimums.MinimumTypeID == 3)
                {
                    // With minimum type 3, the group is given each overage minimum detail whose
                    // meter group list holds a link with the group's current ID. When several
                    // details match, the last one assigned stays.
                    foreach (CoSCContractOverageMinimumDetails details in ContractOverageMinimums.OverageMinimumDetails)
                    {
                        CoSCContractOverageMinimumMeterGroups meterGroups = details.OverageMinimumMeterGroups.FirstOrDefault(s => s.MeterGroupID == ContractMeterGroups[i].ID);

                        if (meterGroups != null)
                        {
                            ContractMeterGroups[i].ContractOverageMinimumDetails = details;
                            ContractMeterGroups[i].ContractOverageMinimumMeterGroup = meterGroups;
                        }
                    }
                }

                // Cleared last, after every match on the old ID in this iteration.
                ContractMeterGroups[i].ID = 0;
                ContractMeterGroups[i].ContractID = 0;

                i++;
            }

            // Detail base schedules are flagged dirty before Details.SetToCopyMode. That call runs
            // after the meter loop so that meters could still match on ContractDetailID.
            for (int iDetail = 0; iDetail < Details.Count; iDetail++)
            {
                if (Details[iDetail].ContractBaseSchedule != null && Details[iDetail].ContractBaseSchedule.Count > 0)
                {
                    Details[iDetail].ContractBaseSchedule.IsDirty = true;
                }
            }

            Details.SetToCopyMode(this, bRenewal, dStartDate);

            // Walks backwards so that Remove(iCharge) does not shift charges not yet visited.
            // Deleted or billing-disabled charges are dropped, as is a bill-for-period charge
            // whose BillEndDate is set and earlier than dStartDate. Every kept charge loses its
            // billed-thru date and MiscChargeID.
            for (int iCharge = ContractMiscCharges.Count - 1; iCharge >= 0; iCharge--)
            {
                if (ContractMiscCharges[iCharge].Deleted == true)
                {
                    ContractMiscCharges.Remove(iCharge);
                }
                else if (ContractMiscCharges[iCharge].BillingEnabled == false)
                {
                    ContractMiscCharges.Remove(iCharge);
                }
                else if (ContractMiscCharges[iCharge].BillFrequencyID == MiscChargeBillFrequencies.BillForPeriod)
                {
                    // If it is past the start date, then remove it
                    if (ContractMiscCharges[iCharge].BillEndDate != Basic.DateNull && ContractMiscCharges[iCharge].BillEndDate < dStartDate)
                        ContractMiscCharges.Remove(iCharge);
                    else
                    {
                        ContractMiscCharges[iCharge].BilledThruDate = Basic.DateNull;
                        ContractMiscCharges[iCharge].MiscChargeID = Basic.IDNull;
                    }
                }
                else
                {
                    ContractMiscCharges[iCharge].BilledThruDate = Basic.DateNull;
                    ContractMiscCharges[iCharge].MiscChargeID = Basic.IDNull;
                }
            }

            // Groups left without meters are removed, again from the end so that the indexes stay
            // valid.
            for (int iGroup = ContractMeterGroups.Count - 1; iGroup >= 0; iGroup--)
            {
                if (ContractMeterGroups[iGroup].Meters.Count == 0)
                    ContractMeterGroups.Remove(iGroup);
            }

            //Clear out the limits on the contract
            get_ContractItemLimits(true);
            // The limits are fetched first and reset only if that produced an object.
            if (_oContractItemLimits != null)
            {
                _oContractItemLimits.SetToCopyMode();
            }

            //So Many Unearned
            UnearnedBalance = 0;
            // Unearned lease, interest and post-term balances and the BSA discount balance all
            // start at zero on the copy.
            _cUnearnedLeaseBalance = 0;
            _cUnearnedInterestBalance = 0;
            _cUnearnedLeasePostTermBalance = 0;
            BSABillingDiscountBalance = 0;

            //Load up the contract Lease
            if (this.ExtendedTypeID == (int)CoSCContractExtendedTypes.Type.Lease
                 || this.ExtendedTypeID == (int)CoSCContractExtendedTypes.Type.Financing
                 || this.ExtendedTypeID == (int)CoSCContractExtendedTypes.Type.MasterLease
                 || this.ExtendedTypeID == (int)CoSCContractExtendedTypes.Type.PerExposureLease
                 )
            {
                // Only lease, financing, master lease and per-exposure lease contracts reload
                // their lease here, using the old contract ID. ContractLease.SetToCopyMode below
                // runs for every type.
                this.ContractLease.Load(_lngContractID);
            }

            ContractLease.SetToCopyMode(bRenewal, Details, this);

            // The copy has not been renewed into anything, so its own renewal link is cleared.
            RenewedID = Basic.IDNull;
            Renewed = Basic.DateNull;
            if (bRenewal)
            {
                // A renewal remembers the source contract's ID before _lngContractID is cleared on
                // the next line. That clearing must stay last, since the lease load above still
                // reads the ID.
                _lRenewedContractID = _lngContractID;
            }
            _lngContractID = Basic.IDNull;
        }

        /// <summary>
        /// Copy or renewal with no start date; DateNull is passed on to Details.SetToCopyMode and
        /// to the misc charge end-date test.
        /// </summary>
        public void SetToCopyMode(bool bRenewal)
        {
            SetToCopyMode(bRenewal, Basic.DateNull);
        }

        /// <summary>
        /// Plain copy: not a renewal, and no start date.
        /// </summary>
        public void SetToCopyMode()
        {
            SetToCopyMode(false);
        }

        /// <summary>
        /// Saves this contract as a new row and stamps row lRenewedContractID with today's date and
        /// the new ID, all in one transaction; related collections are then saved under the new ID.
        /// It returns the new contract ID. On an exception the transaction is rolled back and the
        /// exception propagates, so no value is returned.
        /// </summary>
        public int SaveRenewal(int lRenewedContractID)
        {
            bool bBeganTrans = false;
            int iRet = 0;
            try
            {
                // Ensure user can do this
                Core.CheckRights("SCContracts", Core.CO_RIGHTS_ENUM.CO_ADD);

                string SQLParameter = string.Empty;
                SQLStatement _objSQL = null;

                // Use same statement object for everything - stops and refreshes it first
                _objSQL = new SQLStatement();
                _objSQL.Reset("SCContracts");

                Connection.BeginTrans("SC_RenewContract", ref bBeganTrans);

                ////now ready to save this
                _lngContractID = this.Save();

                // Save has already run by this point because the update writes its returned ID
                // into RenewedID on the source contract.
                _objSQL.addDate("Renewed", DateTime.Today);
                _objSQL.addInt("RenewedID", _lngContractID);
                _objSQL.addString("UpdatorID", Common.AppUserName);
                // GETDATE() goes in as prepared SQL, so the server's clock sets LastUpdate,
                // whereas Renewed uses the client's DateTime.Today.
                _objSQL.addPreparedString("LastUpdate", "GETDATE()");
                _objSQL.Where.Append("ContractID = [@ContractID]");
                _objSQL.Where.addInt("@ContractID", lRenewedContractID);
                Connection.ExecuteStatement(_objSQL, SQLStatement.StatementType.Update);

                iRet = _lngContractID;

                // The available meters are stored within the detail object
                if (this.Details.AvailableMeters != null)
                {
                    this.Details.AvailableMeters.Save();
                }

                // Meter groups are skipped when BSABillForServices is set. Otherwise they are
                // saved with the contract's overage dates and cycles, and _lngContractID is passed
                // by ref.
                if (_oContractMeterGroups != null && !BSABillForServices)
                {
                    _oContractMeterGroups.Save(ref _lngContractID, this.OvgRateScheduleStartDate, this.OverageLastBillingDate, this.ExpDate, this.OverageBillingCycleID, this.RenewalCycleID, this.OverageBillingStartDate, true);
                }
                if (_oContractMiscCharges != null)
                {
                    this._oContractMiscCharges.Save(this._lngContractID);
                }
                // Overage minimums are saved through ContractOverageMinimumSave only when that
                // collection was loaded.
                if (_oContractOverageMinimums != null)
                {
                    ContractOverageMinimumSave(this._lngContractID);
                }

                _objSQL = null;

                Connection.CommitTrans("SC_RenewContract", ref bBeganTrans);
            }
            finally
            {
                if (bBeganTrans)
                {
                    Connection.RollbackTrans("SC_RenewContract", bBeganTrans);
                }
            }
            return iRet;
        }

        /// <overloads>RateScheduleExists finds out if a rate schedule exists for this contract</overloads>
        /// <param name="enmRenewalType">the kind of schedules to look for</param>
        /// <returns></returns>
        public bool BaseRateScheduleExists(enmRenewalTypes enmRenewalType)
        {
            // Checks three sources in order. A positive cached NextBaseScheduleDetailID answers
            // true at once; with no details loaded, the database is counted; otherwise the loaded
            // details are scanned.
            bool bIsOk = false;
            int iRecordCount = 0;

            if (NextBaseScheduleDetailID > 0)
            {
                bIsOk = true;
            }
            else if (_objDetails == null)
            {
                // if it not loaded or if this passed data, lets assume that we should be pulling from the database
                if (_lngContractID > 0)
                {
                    // ScheduleType 1 and 3 are counted as base schedules. AllShedules skips the
                    // renewal filter; otherwise UseRenewalDate is bound to true for
                    // OnlyNONRenewalSchedules and false for OnlyRenewalSchedules.
                    if (enmRenewalType == enmRenewalTypes.AllShedules)
                    {
                        SQLString strSQL = new SQLString();
                        strSQL.Append(@"
SELECT COUNT(r.ContractID)
FROM SCContractScheduleRates r
WHERE r.ScheduleType IN (1,3)
    AND r.ContractID = [@ContractID]");
                        strSQL.addInt("@ContractID", _lngContractID);
                        iRecordCount = Connection.GetSingleDBValueNZInt(strSQL.getSQLString());
                    }
                    else
                    {
                        bool bUseRenewalDate = enmRenewalType == enmRenewalTypes.OnlyNONRenewalSchedules;
                        SQLString strSQL = new SQLString();
                        strSQL.Append(@"
SELECT COUNT(r.ContractID)
FROM SCContractScheduleRates r
WHERE r.ScheduleType IN (1,3)
    AND r.UseRenewalDate = [@UseRenewalDate]
    AND r.ContractID = [@ContractID]");
                        strSQL.addBool("@UseRenewalDate", bUseRenewalDate);
                        strSQL.addInt("@ContractID", _lngContractID);
                        iRecordCount = Connection.GetSingleDBValueNZInt(strSQL.getSQLString());
                    }

                    // now we know if we have an record that we can base this on
                    bIsOk = (iRecordCount > 0 ? true : false);
                }
                else
                {
                    // else we have no contract ID so this is not posiible unless
                    // we are doing a new contract 
                    // so we can't have any RS
                    bIsOk = false;
                }
            }
            else
            {
                // check the loaded details
                for (int i = 0; i < Details.Count; i++)
                {
                    // A detail counts only if it has a positive NextBaseScheduleDetailID and
                    // matches the requested type. The loop stops at the first match, so the result
                    // is true exactly when some detail matches, and false for an empty collection.
                    if (Details[i].NextBaseScheduleDetailID > 0)
                    {
                        // get the kind of data that was request
                        switch (enmRenewalType)
                        {
                            case enmRenewalTypes.AllShedules:
                                // just get everything
                                bIsOk = true;
                                break;
                            case enmRenewalTypes.OnlyNONRenewalSchedules:
                                // get the non rewnal types
                                bIsOk = Details[i].BaseRateScheduleIsRenewalType == false;
                                break;
                            case enmRenewalTypes.OnlyRenewalSchedules:
                                // get the renewal types
                                bIsOk = Details[i].BaseRateScheduleIsRenewalType;
                                break;
                        }

                        // stop at the first match
                        if (bIsOk == true)
                        {
                            break;
                        }
                    }
                    else
                    {
                        bIsOk = false;
                    }
                }
            }
            return bIsOk;
        }


        /// <summary>
        /// overload for all type
        /// </summary>
        /// <returns></returns>
        public bool BaseRateScheduleExists()
        {
            return BaseRateScheduleExists(enmRenewalTypes.AllShedules);
        }

        /// <overloads>RateScheduleExists finds out if a rate schedule exists for this contract</overloads>
        /// <param name="enmRenewalType">the kind of schedules to look for</param>
        /// <returns></returns>
        public bool OvgRateScheduleExists(enmRenewalTypes enmRenewalType)
        {
            // Works like BaseRateScheduleExists, except that the cache is NextOvgScheduleDetailID
            // and the database fallback applies when meter groups are not loaded. The query counts
            // ScheduleType 2 and 4.
            bool bIsOk = false;
            int iRecordCount = 0;

            if (NextOvgScheduleDetailID > 0)
            {
                bIsOk = true;
            }
            else if (_oContractMeterGroups == null)
            {
                // if it not loaded or if this passed data, lets assume that we should be pulling from the database
                if (_lngContractID > 0)
                {
                    if (enmRenewalType == enmRenewalTypes.AllShedules)
                    {
                        SQLString strSQL = new SQLString();
                        strSQL.Append(@"
SELECT COUNT(r.ContractID)
FROM SCContractScheduleRates r
WHERE r.ScheduleType IN (2,4)
    AND r.ContractID = [@ContractID]");
                        strSQL.addInt("@ContractID", _lngContractID);
                        iRecordCount = Connection.GetSingleDBValueNZInt(strSQL.getSQLString());
                    }
                    else
                    {
                        bool bUseRenewalDate = enmRenewalType == enmRenewalTypes.OnlyNONRenewalSchedules;
                        SQLString strSQL = new SQLString();
                        strSQL.Append(@"
SELECT COUNT(r.ContractID)
FROM SCContractScheduleRates r
WHERE r.ScheduleType IN (2,4)
    AND r.UseRenewalDate = [@UseRenewalDate]
    AND r.ContractID = [@ContractID]");
                        strSQL.addBool("@UseRenewalDate", bUseRenewalDate);
                        strSQL.addInt("@ContractID", _lngContractID);
                        iRecordCount = Connection.GetSingleDBValueNZInt(strSQL.getSQLString());
                    }
                    // now we know if we have an record that we can base this on
                    bIsOk = (iRecordCount > 0 ? true : false);
                }
                else
                {
                    // else we have no contract ID so this is not posiible unless
                    // we are doing a new contract 
                    // so we can't have any RS
                    bIsOk = false;
                }
            }
            else
            {
                // check the loaded meter groups
                for (int i = 0; i < ContractMeterGroups.Count; i++)
                {
                    // Meter groups are tested on their own NextOvgScheduleDetailID and
                    // OvgRateScheduleIsRenewalType, stopping at the first match.
                    if (ContractMeterGroups[i].NextOvgScheduleDetailID > 0)
                    {
                        // get the kind of data that was request
                        switch (enmRenewalType)
                        {
                            case enmRenewalTypes.AllShedules:
                                // just get everything
                                bIsOk = true;
                                break;
                            case enmRenewalTypes.OnlyNONRenewalSchedules:
                                // get the non rewnal types
                                bIsOk = ContractMeterGroups[i].OvgRateScheduleIsRenewalType == false;
                                break;
                            case enmRenewalTypes.OnlyRenewalSchedules:
                                // get the renewal types
                                bIsOk = ContractMeterGroups[i].OvgRateScheduleIsRenewalType;
                                break;
                        }

                        // stop at the first match
                        if (bIsOk == true)
                        {
                            break;
                        }
                    }
                    else
                    {
                        bIsOk = false;
                    }
                }
            }
            return bIsOk;
        }
        /// <summary>
        /// overload for all type
        /// </summary>
        /// <returns></returns>
        public bool OvgRateScheduleExists()
        {
            return OvgRateScheduleExists(enmRenewalTypes.AllShedules);
        }

        /// <summary>
        /// Meter-group base variant that takes an int: -1 means all, 0 non-renewal and 1 renewal.
        /// In memory, any other value matches nothing and yields false. The database path compares
        /// any value of 0 or more to UseRenewalDate and treats every negative value as all. The
        /// query counts ScheduleType 5 and 6.
        /// </summary>
        public bool MGBaseRateScheduleExists(int iRenewalType)
        {
            bool bIsOk = false;
            int iRecordCount = 0;

            if (NextMGBaseScheduleDetailID > 0)
            {
                bIsOk = true;
            }
            else if (_oContractMeterGroups == null)
            {
                // if it not loaded or if this passed data, lets assume that we should be pulling from the database
                if (_lngContractID > 0)
                {
                    if (iRenewalType >= 0)
                    {
                        SQLString strSQL = new SQLString();
                        strSQL.Append(@"
SELECT COUNT(r.ContractID)
FROM SCContractScheduleRates r
WHERE r.ScheduleType IN (5,6)
    AND r.UseRenewalDate = [@UseRenewalDate]
    AND r.ContractID = [@ContractID]");
                        strSQL.addInt("@UseRenewalDate", iRenewalType);
                        strSQL.addInt("@ContractID", _lngContractID);
                        iRecordCount = Connection.GetSingleDBValueNZInt(strSQL.getSQLString());
                    }
                    else
                    {
                        SQLString strSQL = new SQLString();
                        strSQL.Append(@"
SELECT COUNT(r.ContractID)
FROM SCContractScheduleRates r
WHERE r.ScheduleType IN (5,6)
    AND r.ContractID = [@ContractID]");
                        strSQL.addInt("@ContractID", _lngContractID);
                        iRecordCount = Connection.GetSingleDBValueNZInt(strSQL.getSQLString());
                    }

                    // now we know if we have an record that we can base this on
                    bIsOk = (iRecordCount > 0 ? true : false);
                }
                else
                {
                    // else we have no contract ID so this is not posiible unless
                    // we are doing a new contract 
                    // so we can't have any RS
                    bIsOk = false;
                }
            }
            else
            {
                // check the loaded meter groups
                for (int i = 0; i < ContractMeterGroups.Count; i++)
                {
                    // Groups are tested on their base schedule fields, NextBaseScheduleDetailID
                    // and BaseRateScheduleIsRenewalType.
                    if (ContractMeterGroups[i].NextBaseScheduleDetailID > 0)
                    {

                        // get the kind of data that was request
                        switch (iRenewalType)
                        {
                            case -1:
                                // just get everything
                                bIsOk = true;
                                break;
                            case 0:
                                // get the non rewnal types
                                bIsOk = ContractMeterGroups[i].BaseRateScheduleIsRenewalType == false;
                                break;
                            case 1:
                                // get the renewal types
                                bIsOk = ContractMeterGroups[i].BaseRateScheduleIsRenewalType;
                                break;
                        }

                        // stop at the first match
                        if (bIsOk == true)
                        {
                            break;
                        }
                    }
                    else
                    {
                        bIsOk = false;
                    }
                }
            }
            return bIsOk;
        }
        /// <summary>
        /// overload for all type
        /// </summary>
        /// <returns></returns>
        public bool MGBaseRateScheduleExists()
        {
            // -1 takes the all-schedules path both in the query and in the loaded-group switch.
            return MGBaseRateScheduleExists(-1);
        }


        /// <summary>
        /// This will load all the schedules, this is used for step 2 of the wizard
        /// </summary>
        private void LoadAllSchedules(bool bIsRenewal)
        {
            // load the meter group ovg schedules
            for (int i = 0; i < _oContractMeterGroups.Count; i++)
            {
                // Both meter groups and details must be loaded, since the collections are
                // dereferenced without a null check. Each group loads its overage schedule from
                // OverageLastBillingDate and its base schedule from BaseLastBillingDate.
                _oContractMeterGroups[i].ContractOvgSchedule_Load(OverageLastBillingDate, bIsRenewal, true);
                _oContractMeterGroups[i].ContractBaseSchedule_Load(BaseLastBillingDate, bIsRenewal, true);
            }
            for (int i = 0; i < _objDetails.Count; i++)
            {
                // IsRenewal and ParentContract are set on each detail before its schedule load
                // call.
                _objDetails[i].IsRenewal = bIsRenewal;
                _objDetails[i].ParentContract = this;
                _objDetails[i].ContractBaseSchedule_Load(true);
            }

            // The contract-level base, overage and meter-group base schedules load last, after the
            // groups and details.
            ContractBaseSchedule_Load(0, true);
            ContractOvgSchedule_Load(0, true);
            ContractMGBaseSchedule_Load(0, true);
        }


        /// <summary>
        /// Clones installment, equipment and meter group level custom distribution codes in one
        /// transaction. On an exception the error is displayed, the transaction is rolled back, and
        /// the exception is not rethrown.
        /// </summary>
        private void CloneAllCustomDistributionCode()
        {
            bool bBeganTrans = false;

            try
            {
                Connection.BeginTrans("SaveCustomDistributionCode", ref bBeganTrans);

                // A fresh GUID is stored in ContractNumberPlaceHolder before the three clone calls
                // run.
                ContractNumberPlaceHolder = CoExtensionMethods.GetGUID();

                CloneInstallmentLevelCustomDistributionCode();
                CloneEquipmentLevelCustomDistributionCode();
                CloneMeterGroupLevelCustomDistributionCode();

                Connection.CommitTrans("SaveCustomDistributionCode", ref bBeganTrans);
            }
            catch (Exception ex)
            {
                ErrMod.DisplayError(ex);
                Connection.RollbackTrans("SaveCustomDistributionCode", bBeganTrans);
            }
        }
    }
    #endregion
}
