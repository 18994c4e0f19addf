/*
 * Applies scheduled rate increases across a service contract: the contract's own base, overage and
 * meter-group-base schedules, each meter group's base and overage schedules, and each detail's
 * base schedule. The same contract-wide rates can also be copied per meter group or detail.
 * CheckRateSchedules picks the schedule steps that are due near a date, and UpdateRates applies
 * one step through UpdateBaseRates, UpdateOvgRates and RoundRate. The RateUpdated flags it sets on
 * meter groups and details keep contract-level schedules from changing an item that its own
 * schedule already moved. Other routines copy or delete the custom distribution codes, check
 * expiration-by-copy meter group settings, and check that end meter readings exist, optionally
 * fetching them.
 */
using System;
using DG.DB.Utils;
using DG.EA;
using DG.EA.BL;
using DG.Utils;
using static DG.Utils.Consts;
using System.Xml.Xsl;


namespace DG.EA.BL
{
	public partial class CoSCContract : ITGParent, CoObject, ICoSCContractBaseRateScheduler, ICoSCContractOvgRateScheduler, ICoDirtyable
	{
		#region Sub Procedures

		/// <summary>
		/// When the contract uses a custom base distribution code, loads that code, renames it as a
		/// contract-level custom code and saves it with a cleared ID. The contract then points at
		/// the saved copy. Does nothing when BaseDistributionCodeID is not positive.
		/// </summary>
		private void CloneInstallmentLevelCustomDistributionCode()
		{
			if (BaseDistributionCodeID > 0)
			{
				if (IsCustomDistributionCode)
				{
					_oContractBaseDistCode = new CoSCContractBaseDistribution();
					_oContractBaseDistCode.Load(false, BaseDistributionCodeID);
					// Clearing the ID before Save makes the object carry a new ID afterwards,
					// which is then read back below.
					_oContractBaseDistCode.BaseDistributionCodeID = Basic.IDNull;
					_oContractBaseDistCode.BaseDistributionCode = CreateCustomDistributionCodeName(DG.Utils.Consts.enumCustomDistributionType.cdtContractLevel);
					_oContractBaseDistCode.Save();
					// Both the active ID and CustomBaseDistributionCodeID are set to the copy, so
					// RemoveUnUsedCustomDistributionCodes can find it later.
					BaseDistributionCodeID = _oContractBaseDistCode.BaseDistributionCodeID;
					CustomBaseDistributionCodeID = _oContractBaseDistCode.BaseDistributionCodeID;
				}
			}
		}

		private void CloneEquipmentLevelCustomDistributionCode()
		{
			// Same copy step as the contract-level clone, done once per detail whose own
			// distribution code is custom. The shared _oContractBaseDistCode field is replaced on
			// every pass.
			for (int i = 0; i < _objDetails.Count; i++)
			{
				if (_objDetails[i].BaseDistributionCodeID > 0)
				{
					if (_objDetails[i].IsCustomDistributionCode)
					{
						_oContractBaseDistCode = new CoSCContractBaseDistribution();
						_oContractBaseDistCode.Load(false, _objDetails[i].BaseDistributionCodeID);
						_oContractBaseDistCode.BaseDistributionCodeID = Basic.IDNull;
						_oContractBaseDistCode.BaseDistributionCode = CreateCustomDistributionCodeName(DG.Utils.Consts.enumCustomDistributionType.cdtEquipmentLevel);

						_oContractBaseDistCode.Save();
						_objDetails[i].BaseDistributionCodeID = _oContractBaseDistCode.BaseDistributionCodeID;
						_objDetails[i].CustomBaseDistributionCodeID = _oContractBaseDistCode.BaseDistributionCodeID;
					}
				}
			}

		}
		private void CloneMeterGroupLevelCustomDistributionCode()
		{
			// Each meter group can carry two independent custom codes, one base and one overage,
			// and each is copied separately with its own name type.
			for (int i = 0; i < ContractMeterGroups.Count; i++)
			{
				if (ContractMeterGroups[i].BaseDistID > 0)
				{
					if (ContractMeterGroups[i].IsCustomDistributionForBase == true)
					{
						_oContractBaseDistCode = new CoSCContractBaseDistribution();
						_oContractBaseDistCode.Load(false, ContractMeterGroups[i].BaseDistID);
						_oContractBaseDistCode.BaseDistributionCodeID = Basic.IDNull;
						_oContractBaseDistCode.BaseDistributionCode = CreateCustomDistributionCodeName(DG.Utils.Consts.enumCustomDistributionType.cdtMeterLevelBase);
						_oContractBaseDistCode.Save();

						ContractMeterGroups[i].BaseDistID = _oContractBaseDistCode.BaseDistributionCodeID;
						ContractMeterGroups[i].CustomBaseDistributionCodeID = _oContractBaseDistCode.BaseDistributionCodeID;
					}

				}
				if (ContractMeterGroups[i].OverageDistID > 0 && ContractMeterGroups[i].IsCustomDistributionForOverage)
				{
					if (ContractMeterGroups[i].IsCustomDistributionForOverage == true)
					{
						_oContractOvgDistCode = new CoSCContractOvgDistribution();
						_oContractOvgDistCode.Load(ContractMeterGroups[i].OverageDistID);
						// Each loaded overage distribution line is flagged dirty before Save, so
						// the lines read from the source code are treated as changed and saved
						// with the renamed copy.
						for (int ii = 0; ii < _oContractOvgDistCode.OverageDistributions.Count; ii++)
						{
							_oContractOvgDistCode.OverageDistributions[ii].IsDirty = true;
						}
						
						_oContractOvgDistCode.ContractOvgTypeID = Basic.IDNull;
						_oContractOvgDistCode.ContractOvgType = CreateCustomDistributionCodeName( DG.Utils.Consts.enumCustomDistributionType.cdtMeterLevelOverage);
						_oContractOvgDistCode.Save();

						// The ID left on the overage object after Save becomes both the group's
						// active overage code and its recorded custom overage code.
						ContractMeterGroups[i].OverageDistID = _oContractOvgDistCode.ContractOvgTypeID;
						ContractMeterGroups[i].CustomOverageDistributionCodeID = _oContractOvgDistCode.ContractOvgTypeID;
					}

				}
			}
		}

		/// <summary>
		/// Deletes custom distribution codes for the contract, each detail and each meter group.
		/// For each owner, it deletes the code in use when the owner is custom and is being deleted
		/// (or the whole contract is). Otherwise it deletes the recorded custom copy. At contract
		/// level only isContractDelete is checked, since the contract itself has no Deleted flag
		/// here.
		/// </summary>
		public void RemoveUnUsedCustomDistributionCodes(bool isContractDelete = false)
		{
			try
			{				
				// Each delete sits in its own try with an empty catch, so a failing delete of one
				// code does not stop the remaining codes from being attempted.
				try
				{
					_oContractBaseDistCode = new CoSCContractBaseDistribution();
					if (this.IsCustomDistributionCode && isContractDelete) //if custom and contract is deleted, delete the original
						_oContractBaseDistCode.Delete(BaseDistributionCodeID);
					else
						_oContractBaseDistCode.Delete(CustomBaseDistributionCodeID);
				}
				catch { } 

				for (int i = 0; i < _objDetails.Count; i++)
				{
					try
					{
						_oContractBaseDistCode = new CoSCContractBaseDistribution();
						if (_objDetails[i].IsCustomDistributionCode && (_objDetails[i].Deleted || isContractDelete))//if custom and deleted, delete the original
							_oContractBaseDistCode.Delete(_objDetails[i].BaseDistributionCodeID);
						else
							_oContractBaseDistCode.Delete(_objDetails[i].CustomBaseDistributionCodeID);
					}
					catch { } 
				}

				for (int i = 0; i < ContractMeterGroups.Count; i++)
				{
					
					try
					{
						_oContractBaseDistCode = new CoSCContractBaseDistribution();
						if (ContractMeterGroups[i].IsCustomDistributionForBase && (ContractMeterGroups[i].Deleted || isContractDelete))//if custom and deleted, delete the original
							_oContractBaseDistCode.Delete(ContractMeterGroups[i].BaseDistID);
						else
							_oContractBaseDistCode.Delete(ContractMeterGroups[i].CustomBaseDistributionCodeID);
					}
					catch { } 
					// The overage code of a meter group is handled in a separate try, so a failure
					// on its base code does not skip its overage code.
					try{
						_oContractOvgDistCode = new CoSCContractOvgDistribution();
						if (ContractMeterGroups[i].IsCustomDistributionForOverage && (ContractMeterGroups[i].Deleted || isContractDelete))//if custom and deleted, delete the original
							_oContractOvgDistCode.Delete(ContractMeterGroups[i].OverageDistID);
						else
							_oContractOvgDistCode.Delete(ContractMeterGroups[i].CustomOverageDistributionCodeID);
					}
					catch { } 
				}
			}
			catch { }
		}

		/// <summary>
		/// Applies every schedule step due within three days either side of dtDate. Meter groups
		/// and details are handled first, because the contract-level schedules that follow skip any
		/// item whose RateUpdated flag they set. Then each contract-level schedule is checked, and
		/// the overage display text of each meter group is refreshed last.
		/// </summary>
		public void CheckRateSchedules(DateTime dtDate)
		{
			DateTime dtLowerDate = Basic.DateNull;
			DateTime dtUpperDate = Basic.DateNull;

			// The window is inclusive on both ends: for dtDate = the 10th, a next increase date
			// from the 7th through the 13th counts as due.
			dtLowerDate = dtDate.AddDays(-3);
			dtUpperDate = dtDate.AddDays(3);

			for (int i = 0; i < _oContractMeterGroups.Count; i++)//'Increase overage rates
			{
				if (!Basic.IsDateNull(_oContractMeterGroups[i].NextOvgIncreaseDate))
				{
					// Overage steps are applied only to meter groups that use overages. A group
					// with a due date but UseOverages off falls to the else branch.
					if ((_oContractMeterGroups[i].NextOvgIncreaseDate >= dtLowerDate & _oContractMeterGroups[i].NextOvgIncreaseDate <= dtUpperDate) && _oContractMeterGroups[i].UseOverages)
					{
						object oMeterGroup = (object)_oContractMeterGroups[i];
						// NextOvgScheduleDetailID is one-based while the schedule list is
						// zero-based, hence the minus one: detail ID 2 applies
						// ContractOvgSchedule[1].
						UpdateRates(ref oMeterGroup, DG.Utils.Consts.enumRateSchedulerType.stCoSCContract_MeterLevelOvgSchedule, _oContractMeterGroups[i].NextOvgScheduleDetailID - 1);
						_oContractMeterGroups[i].RateUpdated = true;
					}
					else if (_oContractMeterGroups[i].NextOvgScheduleDetailID > 0)
					{
						// A group with a pending step that is not due is still marked RateUpdated.
						// That keeps contract-level overage and meter-group base schedules from
						// changing it. Base and overage share this one flag, so a group's own
						// schedule of either kind blocks both.
						_oContractMeterGroups[i].RateUpdated = true;
						if (this._bIsRenewal)
						{
							if (_oContractMeterGroups[i].NextOvgIncreaseDate <= dtLowerDate && _oContractMeterGroups[i].ContractOvgSchedule.Count > 0)
							{
								// On a renewal whose next increase date has already passed, every
								// step from the pending one onward is applied in order until a
								// step begins after StartDate. This catches the rates up to the
								// contract start.
								for (int j = _oContractMeterGroups[i].NextOvgScheduleDetailID - 1; j < _oContractMeterGroups[i].ContractOvgSchedule.Count; j++)
								{
									// Schedule steps are taken to be in BeginDate order. The first
									// step that begins after StartDate ends the catch-up.
									if (_oContractMeterGroups[i].ContractOvgSchedule[j].BeginDate > StartDate)
									{
										break;
									}

									object oMg = (object)_oContractMeterGroups[i];
									UpdateRates(ref oMg, DG.Utils.Consts.enumRateSchedulerType.stCoSCContract_MeterLevelOvgSchedule, j);
								}
							}
						}
					}
				}

				//'Increase Meter Group base rates
				if (!Basic.IsDateNull(_oContractMeterGroups[i].NextBaseIncreaseDate))
				{
					if (_oContractMeterGroups[i].NextBaseIncreaseDate >= dtLowerDate && _oContractMeterGroups[i].NextBaseIncreaseDate <= dtUpperDate)
					{
						object oMeterGroup = (object)_oContractMeterGroups[i];
						UpdateRates(ref oMeterGroup, DG.Utils.Consts.enumRateSchedulerType.stCoSCContract_MeterLevelBaseSchedule, _oContractMeterGroups[i].NextBaseScheduleDetailID - 1);
						_oContractMeterGroups[i].RateUpdated = true;
					}
					else if (_oContractMeterGroups[i].NextBaseScheduleDetailID > 0)
					{
						// Same rule as for overages: a pending but not-due base step still shields
						// the group from contract-level base changes.
						_oContractMeterGroups[i].RateUpdated = true;
						if (this._bIsRenewal)
						{
							if (_oContractMeterGroups[i].NextBaseIncreaseDate <= dtLowerDate && _oContractMeterGroups[i].ContractBaseSchedule.Count > 0)
							{
								for (int j = _oContractMeterGroups[i].NextBaseScheduleDetailID - 1; j < _oContractMeterGroups[i].ContractBaseSchedule.Count; j++)
								{
									if (_oContractMeterGroups[i].ContractBaseSchedule[j].BeginDate > StartDate)
									{
										break;
									}

									object oMg = (object)_oContractMeterGroups[i];
									UpdateRates(ref oMg, DG.Utils.Consts.enumRateSchedulerType.stCoSCContract_MeterLevelBaseSchedule, j);
								}
							}
						}
					}
				}
			}
			// Detail-level base schedules are applied only when base rates are summed from the
			// details. Otherwise the details' own schedules are ignored here.
			if (SumIndividualBaseRates == true)
			{
				//'Increase Base rates
				for (int i = 0; i < _objDetails.Count; i++)
				{
					if (!Basic.IsDateNull(_objDetails[i].NextBaseIncreaseDate))
					{
						if (_objDetails[i].NextBaseIncreaseDate >= dtLowerDate && _objDetails[i].NextBaseIncreaseDate <= dtUpperDate)
						{
							object oDetails = _objDetails[i];
							UpdateRates(ref  oDetails, DG.Utils.Consts.enumRateSchedulerType.stCoSCContractDetail_BaseSchedule, _objDetails[i].NextBaseScheduleDetailID - 1);
							_objDetails[i].RateUpdated = true;
						}
						else if (_objDetails[i].NextBaseScheduleDetailID > 0)
						{
							_objDetails[i].RateUpdated = true;
							if (this._bIsRenewal)
							{
								if (_objDetails[i].NextBaseIncreaseDate <= dtLowerDate && _objDetails[i].ContractBaseSchedule.Count > 0)
								{
									for (int j = _objDetails[i].NextBaseScheduleDetailID - 1; j < _objDetails[i].ContractBaseSchedule.Count; j++)
									{
										if (_objDetails[i].ContractBaseSchedule[j].BeginDate > StartDate)
										{
											break;
										}

										object oMg = (object)_objDetails[i];
										UpdateRates(ref oMg, DG.Utils.Consts.enumRateSchedulerType.stCoSCContractDetail_BaseSchedule, j);
									}
								}
							}
						}
					}
				}
			}

			//'Increase Contract-level base rate
			if (!Basic.IsDateNull(NextBaseIncreaseDate))
			{
				// Contract-level steps pass null as the parent because UpdateRates reads the
				// contract's own schedules and rates for these types.
				if (NextBaseIncreaseDate >= dtLowerDate && NextBaseIncreaseDate <= dtUpperDate)
				{
					object oNull = null;
					UpdateRates(ref oNull, DG.Utils.Consts.enumRateSchedulerType.stCoSCContract_BaseSchedule, NextBaseScheduleDetailID - 1);
				}
				else if (this._bIsRenewal && NextBaseIncreaseDate <= dtLowerDate && this.ContractBaseSchedule.Count > 0)
				{
					// Renewal catch-up for the contract base schedule. It applies each step from
					// the pending index until a step begins after StartDate.
					for (int j = NextBaseScheduleDetailID - 1; j < this.ContractBaseSchedule.Count; j++)
					{
						if (this.ContractBaseSchedule[j].BeginDate > StartDate)
						{
							break;
						}

						object oNull = null;
						UpdateRates(ref oNull, DG.Utils.Consts.enumRateSchedulerType.stCoSCContract_BaseSchedule, j);
					}
				}
			}

			//'Increase Contract-level Overage rates
			if (!Basic.IsDateNull(NextOvgIncreaseDate))
			{
				if (NextOvgIncreaseDate >= dtLowerDate && NextOvgIncreaseDate <= dtUpperDate)
				{
					object oNull = null;
					UpdateRates(ref oNull, DG.Utils.Consts.enumRateSchedulerType.stCoSCContract_OvgSchedule, NextOvgScheduleDetailID - 1);
				}
				else if (this._bIsRenewal && NextOvgIncreaseDate <= dtLowerDate && ContractOvgSchedule.Count > 0)
				{
					for (int j = this.NextOvgScheduleDetailID - 1; j < this.ContractOvgSchedule.Count; j++)
					{
						if (ContractOvgSchedule[j].BeginDate > StartDate)
						{
							break;
						}

						object oNull = null;
						UpdateRates(ref oNull, DG.Utils.Consts.enumRateSchedulerType.stCoSCContract_OvgSchedule, j);
					}
				}
			}

			//'Increase Contract-level meter group base rate
			if (!Basic.IsDateNull(NextMGBaseIncreaseDate))
			{
				if (NextMGBaseIncreaseDate >= dtLowerDate && NextMGBaseIncreaseDate <= dtUpperDate)
				{
					object oNull = null;
					UpdateRates(ref oNull, DG.Utils.Consts.enumRateSchedulerType.stCoSCContract_MGBaseSchedule, NextMGBaseScheduleDetailID - 1);
				}
				else if (this._bIsRenewal && NextMGBaseIncreaseDate <= dtLowerDate && this.ContractMGBaseSchedule.Count > 0)
				{
					for (int j = NextMGBaseScheduleDetailID - 1; j < this.ContractMGBaseSchedule.Count; j++)
					{
						if (this.ContractMGBaseSchedule[j].BeginDate > StartDate)
						{
							break;
						}

						object oNull = null;
						UpdateRates(ref oNull, DG.Utils.Consts.enumRateSchedulerType.stCoSCContract_MGBaseSchedule, j);
					}
				}
			}

			// Refreshes the overage display text after all increases. One tier shows its rate, two
			// or more show "Tiered Rate", and a group with no tiers keeps its old text.
			for (int i = 0; i < _oContractMeterGroups.Count; i++)
			{
				if (_oContractMeterGroups[i].UseOverages)
				{
					if (_oContractMeterGroups[i].Overages.Count == 1)
					{
						_oContractMeterGroups[i].OverageRate = _oContractMeterGroups[i].Overages[0].Rate.ToString();
					}
					else if (_oContractMeterGroups[i].Overages.Count > 1)
					{
						_oContractMeterGroups[i].OverageRate = "Tiered Rate";
					}
				}
			}
		}

		/// <summary>
		/// Applies one schedule step, lScheduleDetailID (a zero-based index), for the given
		/// schedule type. It then moves that schedule's next increase date to the BeginDate of the
		/// following step, or clears it after the last one. For example, with 3 steps, index 1 sets
		/// the next date to step[2].BeginDate and index 2 clears it. oParent is read only for the
		/// detail and meter-group types.
		/// </summary>
		private void UpdateRates(ref object oParent, enumRateSchedulerType iScheduleType, int lScheduleDetailID)
		{
			int icnt = 0;
			CoSCContractMeterGroup oMeterGroup = null;
			switch(iScheduleType)
			{
				case enumRateSchedulerType.stCoSCContract_BaseSchedule: //'Contract Base Schedule

					// An empty schedule returns at once, so RateScheduleChanged is not set and the
					// next increase date is left as is.
					icnt = ContractBaseSchedule.Count;
					if (icnt == 0)
					{
						return;
					}
					if (SumIndividualBaseRates == false)
					{
						// Method 0 adds the value as a flat amount. Any other method treats it as
						// a fraction: BaseRate 100 with value 0.05 becomes 105, then is rounded to
						// the step's RoundNoDigits.
						if (ContractBaseSchedule[lScheduleDetailID].Method == 0)
						{
							BaseRate += (DG.DB.currency)ContractBaseSchedule[lScheduleDetailID].RateIncreaseValue;
						}
						else
						{
							BaseRate = (DG.DB.currency)((double)BaseRate * (1D + ContractBaseSchedule[lScheduleDetailID].RateIncreaseValue));
							BaseRate = (DG.DB.currency)RoundRate((double)BaseRate, ContractBaseSchedule[lScheduleDetailID].RoundNoDigits);
						}
					}
					else
					{
						// With summed base rates, the contract step is applied to each detail
						// instead, skipping details already moved by their own schedule in this
						// pass.
						for (int Lindex = 0; Lindex <= _objDetails.Count - 1; Lindex++)
						{
							if (!(_objDetails[Lindex].RateUpdated))
							{
								 UpdateBaseRates(_objDetails[Lindex],  lScheduleDetailID,  ContractBaseSchedule);
							}
						}
					}
					if (lScheduleDetailID < icnt - 1)
					{
						NextBaseIncreaseDate = ContractBaseSchedule[lScheduleDetailID + 1].BeginDate;
					}
					else
					{
						NextBaseIncreaseDate = Basic.DateNull;
					}
					break;

				case enumRateSchedulerType.stCoSCContract_OvgSchedule: //'Contract Overage Schedule

					icnt = ContractOvgSchedule.Count;
					if (icnt == 0)
					{
						return;
					}
					// Contract overage steps go to every meter group not already flagged
					// RateUpdated, so groups with their own pending schedules keep their own
					// rates.
					for (int Lindex = 0; Lindex <= _oContractMeterGroups.Count - 1; Lindex++)
					{
						if (!(_oContractMeterGroups[Lindex].RateUpdated))
						{
							UpdateOvgRates( _oContractMeterGroups[Lindex],  lScheduleDetailID,  ContractOvgSchedule);
						}
					}
					if (lScheduleDetailID < icnt - 1)
					{
						NextOvgIncreaseDate = ContractOvgSchedule[lScheduleDetailID + 1].BeginDate;
					}
					else
					{
						NextOvgIncreaseDate = Basic.DateNull;
					}
					break;

				case enumRateSchedulerType.stCoSCContractDetail_BaseSchedule: //'Child Detail (equipment-level) Base Schedule

					// For this type the caller must pass a CoSCContractDetail boxed as object, or
					// the cast throws.
					CoSCContractDetail oContractDetail = (CoSCContractDetail)oParent;
					icnt = oContractDetail.ContractBaseSchedule.Count;
					if (icnt == 0)
					{
						return;
					}

					UpdateBaseRates(oContractDetail, lScheduleDetailID, oContractDetail.ContractBaseSchedule);

					if (lScheduleDetailID < icnt - 1)
					{
						oContractDetail.NextBaseIncreaseDate = oContractDetail.ContractBaseSchedule[lScheduleDetailID + 1].BeginDate;
					}
					else
					{
						// Child schedules mark "no further step" with DateTime.MinValue, whereas
						// the contract-level cases use Basic.DateNull.
						oContractDetail.NextBaseIncreaseDate = System.DateTime.MinValue;
					}
					break;

				case enumRateSchedulerType.stCoSCContract_MeterLevelOvgSchedule: //'Child Meter Group Overage Schedule

					oMeterGroup = (CoSCContractMeterGroup)oParent;
					icnt = oMeterGroup.ContractOvgSchedule.Count;
					if (icnt == 0)
					{
						return;
					}

					UpdateOvgRates(oMeterGroup, lScheduleDetailID, oMeterGroup.ContractOvgSchedule);

					if (lScheduleDetailID < icnt - 1)
					{
						oMeterGroup.NextOvgIncreaseDate = oMeterGroup.ContractOvgSchedule[lScheduleDetailID + 1].BeginDate;
					}
					else
					{
						oMeterGroup.NextOvgIncreaseDate = System.DateTime.MinValue;
					}
					break;

				case enumRateSchedulerType.stCoSCContract_MGBaseSchedule: 

					//'Contract MGBase Schedule
					icnt = ContractMGBaseSchedule.Count;
					if (icnt == 0)
					{
						return;
					}

					// Contract meter-group base steps change BaseRatePerCopy on each group not
					// flagged RateUpdated, using the same method rules as a group's own base
					// schedule.
					for (int Lindex = 0; Lindex <= _oContractMeterGroups.Count - 1; Lindex++)
					{
						if (!(_oContractMeterGroups[Lindex].RateUpdated))
						{
							UpdateBaseRates(_oContractMeterGroups[Lindex], lScheduleDetailID, ContractMGBaseSchedule);
						}
					}

					if (lScheduleDetailID < icnt - 1)
					{
						NextMGBaseIncreaseDate = ContractMGBaseSchedule[lScheduleDetailID + 1].BeginDate;
					}
					else
					{
						NextMGBaseIncreaseDate = Basic.DateNull;
					}
					break;

				case enumRateSchedulerType.stCoSCContract_MeterLevelBaseSchedule: //'Child Meter Group Base Schedule

					oMeterGroup = (CoSCContractMeterGroup)oParent;
					icnt = oMeterGroup.ContractBaseSchedule.Count;
					if (icnt == 0)
					{
						return;
					}

					UpdateBaseRates(oMeterGroup, lScheduleDetailID, oMeterGroup.ContractBaseSchedule);

					if (lScheduleDetailID < icnt - 1)
					{
						oMeterGroup.NextBaseIncreaseDate = oMeterGroup.ContractBaseSchedule[lScheduleDetailID + 1].BeginDate;
					}
					else
					{
						oMeterGroup.NextBaseIncreaseDate = System.DateTime.MinValue;
					}
					break;
			}

			// Set after any case that did not return early, including a schedule type that matches
			// no case.
			RateScheduleChanged = true;
		}

		/// <summary>
		/// Applies one overage step to every tier of the meter group. Method 0 adds the value to
		/// each tier rate. Any other method scales each tier by 1 + value and rounds. For example,
		/// tiers 0.010 and 0.008 with value 0.1 and 4 digits become 0.011 and 0.0088.
		/// </summary>
		private void UpdateOvgRates(CoSCContractMeterGroup oMeterGroup, int lScheduleDetailID, CoSCContractRateSchedules oContractOvgSchedule)
		{
			if (oContractOvgSchedule[lScheduleDetailID].Method == 0)
			{
				for (int Ind = 0; Ind <= oMeterGroup.Overages.Count - 1; Ind++)
				{
					oMeterGroup.Overages[Ind].Rate = oMeterGroup.Overages[Ind].Rate + oContractOvgSchedule[lScheduleDetailID].RateIncreaseValue;
				}
			}
			else
			{
				for (int Ind = 0; Ind <= oMeterGroup.Overages.Count - 1; Ind++)
				{
					oMeterGroup.Overages[Ind].Rate = RoundRate(oMeterGroup.Overages[Ind].Rate *(1D + oContractOvgSchedule[lScheduleDetailID].RateIncreaseValue),oContractOvgSchedule[lScheduleDetailID].RoundNoDigits);
				}
			}
		}

		/// <summary>
		/// Applies one base step to the meter group's BaseRatePerCopy. Method 0 adds the value,
		/// method 1 scales by 1 + value and rounds, and any other method leaves the rate unchanged.
		/// Results pass through DG.DB.currency before being stored back as double.
		/// </summary>
		private void UpdateBaseRates(CoSCContractMeterGroup oMeterGroup, int lScheduleDetailID, CoSCContractRateSchedules oContractBaseSchedule)
		{
			if (oContractBaseSchedule[lScheduleDetailID].Method == 0)
			{
				oMeterGroup.BaseRatePerCopy = (double)((DG.DB.currency)oMeterGroup.BaseRatePerCopy + (DG.DB.currency)oContractBaseSchedule[lScheduleDetailID].RateIncreaseValue);
			}
			else if (oContractBaseSchedule[lScheduleDetailID].Method == 1)
			{
				oMeterGroup.BaseRatePerCopy = (double)(DG.DB.currency)RoundRate(oMeterGroup.BaseRatePerCopy * (1D + oContractBaseSchedule[lScheduleDetailID].RateIncreaseValue), oContractBaseSchedule[lScheduleDetailID].RoundNoDigits);
			}
		}

		/// <summary>
		/// Applies one base step to a detail. Method 0 adds the value and method 1 scales and
		/// rounds, as for meter groups. Any other method re-prices the detail from the item
		/// contract rate looked up with the contract's billing cycle and period.
		/// </summary>
		private void UpdateBaseRates(CoSCContractDetail oContractDetail, int lScheduleDetailID, CoSCContractRateSchedules oContractBaseSchedule)
		{
			if (oContractBaseSchedule[lScheduleDetailID].Method == 0)
			{
				oContractDetail.BaseRate += (DG.DB.currency)oContractBaseSchedule[lScheduleDetailID].RateIncreaseValue;
				return;
			}
			else if (oContractBaseSchedule[lScheduleDetailID].Method == 1)
			{
				oContractDetail.BaseRate = (DG.DB.currency)RoundRate((double)oContractDetail.BaseRate * (1D + oContractBaseSchedule[lScheduleDetailID].RateIncreaseValue), oContractBaseSchedule[lScheduleDetailID].RoundNoDigits);
				return;
			}
			else
			{
				// A zero quantity is written back as 1 on the detail, so the re-priced BaseRate is
				// never multiplied by zero.
				if (oContractDetail.Quantity == 0)
				{
					oContractDetail.Quantity = 1;
				}
				if (oContractDetail.UnitBaseRate != (DG.DB.currency)0)
				{
					// The detail's bill code and service hour code are used when set, and
					// otherwise the contract's. The branch's service hour code and the current
					// unit rate are passed as the last two arguments.
					oContractDetail.UnitBaseRate = oContractDetail.GetItemContractRate(oContractDetail.EquipItemID, BaseBillingCycleID
						, BaseRatePeriod, BaseRatePeriodType, (oContractDetail.BillCodeID != Basic.IDNull ? oContractDetail.BillCodeID : BillCodeID)
						, (oContractDetail.ServiceHourCodeID != Basic.IDNull ? oContractDetail.ServiceHourCodeID : ServiceHourCodeID)
						, CoDBUtilities.cocn.GL.Branches.GetServiceHourCodeID(BranchID), oContractDetail.UnitBaseRate);

					// BaseRate is rebuilt from the unit rate: unit 25 with quantity 3 gives 75,
					// rounded as currency.
					oContractDetail.BaseRate = Numeric.RoundCurrency((DG.DB.currency)((double)oContractDetail.UnitBaseRate * oContractDetail.Quantity));
				}
				else
				{
					DG.DB.currency unitRate = (DG.DB.currency)0;
					// With no unit rate, the lookup receives the current BaseRate as its last
					// argument.
					unitRate = oContractDetail.GetItemContractRate(oContractDetail.EquipItemID, BaseBillingCycleID
						, BaseRatePeriod, BaseRatePeriodType, (oContractDetail.BillCodeID != Basic.IDNull ? oContractDetail.BillCodeID : BillCodeID)
						, (oContractDetail.ServiceHourCodeID != Basic.IDNull ? oContractDetail.ServiceHourCodeID : ServiceHourCodeID)
						, CoDBUtilities.cocn.GL.Branches.GetServiceHourCodeID(BranchID), oContractDetail.BaseRate);
					// The detail is changed only when the looked-up rate differs from BaseRate.
					// Then that rate becomes the unit rate and BaseRate becomes unit times
					// quantity.
					if (unitRate != oContractDetail.BaseRate)
					{
						oContractDetail.UnitBaseRate = unitRate;
						oContractDetail.BaseRate = Numeric.RoundCurrency((DG.DB.currency)((double)oContractDetail.UnitBaseRate * oContractDetail.Quantity));
					}
				}
			}
		}

		/// <summary>
		/// Rounds a rate to iDigits decimals when iDigits is zero or positive, using Math.Round's
		/// default to-even midpoint rule. A negative iDigits rounds to a fraction instead of a
		/// decimal place.
		/// </summary>
		private double RoundRate(double cRate, int iDigits)
		{
			if (iDigits < 0)
			{
				// The factor is -10 times iDigits: -2 gives 20, so 1.234 becomes 24.68, then 25,
				// then 1.25, rounding to the nearest 0.05. -4 gives 40, rounding to the nearest
				// 0.025.
				cRate = cRate * -10 * iDigits;
				cRate = Math.Round(cRate, 0);
				cRate = cRate / (-10 * iDigits);
			}
			else
			{
				cRate = Math.Round(cRate, iDigits);
			}
			return cRate;
		}

		/// <summary>
		/// Checks the expiration-by-copy settings when overages are billed and ExpCopies is
		/// nonzero. It returns false with a message in strMessage on the first failing rule, and
		/// true otherwise or when the check does not apply.
		/// </summary>
		public bool ValidateExpByCopyMeterGroups(ref string strMessage)
		{
			int iTotRetainedCopies = 0;
			int iTotCoveredCopies = 0;
			int iMGCnt = 0;
			CoSCContractMeterGroup objMG = null;


			if (ExpCopiesBillOverages && ExpCopies != 0)
			{
				int meterGroupCount = 0;
				for (int i = 0; i < ContractMeterGroups.Count; i++)
				{

					objMG = ContractMeterGroups[i];
					if (!objMG.Deleted)
					{
						meterGroupCount++;
					}
					// Covered copies are summed only from non-deleted groups that apply to
					// expiration. The groups counted in iMGCnt must both apply to expiration and
					// use overages.
					if (!objMG.Deleted && objMG.ApplyToExpiration)
					{
						iTotRetainedCopies = Convert.ToInt32(iTotRetainedCopies + objMG.CoveredCopies);
						if (objMG.UseOverages)
						{
							iMGCnt = iMGCnt + 1;
						}
					}
					objMG = null;
				}

				// Deleted groups are left out of the count and of the ApplyToExpiration and
				// UseOverages totals.
				if (iMGCnt != meterGroupCount)
				{
					strMessage = "The overage settings are not configured on all the expiration by copy meter groups.";
					return false;
				}

				// The target is ExpCopies, plus ExpCopiesMaxOveragesToRoll when overages roll. For
				// example, 10000 plus 2000 means the groups' covered copies must sum to exactly
				// 12000.
				iTotCoveredCopies = ExpCopies;
				if (ExpCopiesRollOverages)
				{
					iTotCoveredCopies = iTotCoveredCopies + ExpCopiesMaxOveragesToRoll;
				}

				if (iTotCoveredCopies != iTotRetainedCopies)
				{
					if (ExpCopiesRollOverages)
					{
						strMessage = "The sum of covered copies on the meter groups does not match net expiration copies + maximum overages copies to roll.";
					}
					else
					{
						strMessage = "The sum of covered copies on the meter groups does not match net expiration copies.";
					}
					return false;
				}
			}
			return true;
		}
        /// <summary>
        ///  This will test if all the included meters have end meter readings.
        ///  If bGetReadings is true and readings are needed the method will attempt to acquire them.
        ///  Else readings will not be requested.
        ///  dMaxReadingDate is used as the end date of details without one.  This should normally be StartDate.
        /// </summary>
        /// <param name="strMessage"></param>
        /// <param name="bGetReadings"></param>
        /// <returns></returns>
        /// <remarks></remarks>
        private bool DoAllMetersHaveEndMeterReadings(ref string strMessage, bool bGetReadings, DateTime dMaxReadingDate, bool bExpByCopy)
		{
			CoMTMeterReadingGroup oReadingGroup = null;
			CoMTMeterReading oReading = null;
			string EquipItemNumber = string.Empty;
			string sMessageText = string.Empty;
			CoSCContractDetailMeter oMeter = null;
			DateTime dEndDate = Basic.DateNull;
			int lTick = 0;
			int lStartTime = 0;
			DateTime dToDate = Basic.DateNull;
			DateTime dFromDate = Basic.DateNull;
			string sClientText = string.Empty;
			DateTime dReadingDateReturned = Basic.DateNull;
			DateTime dReadingDateValidationDate = Basic.DateNull;
			DateTime dReadingDateValidationMinDate = Basic.DateNull;
			DateTime dReadingDateValidationMaxDate = Basic.DateNull;
			bool bIsNewReadingGroup = false;

			//'Get ticks
			lStartTime = System.Environment.TickCount;
			// The loop below spins until TickCount changes, so lTick differs from any stamp left
			// by a call that began in the same tick. Without it, details and readings stamped by
			// that earlier call would be skipped as already checked.
			lTick = lStartTime;
			//'while we are in the same tick -- do nothing.
			while ((lTick == lStartTime)) { lTick = System.Environment.TickCount; }
			lTick = System.Environment.TickCount;

			//' Need to use ALL meter groups for ByCopy, but only Overage enabled meter groups for anything else.
			for (int i = 0; i < ContractMeterGroups.Count; i++)
			{
				if ( (ContractMeterGroups[i].ApplyToExpiration && bExpByCopy) 
					|| (ContractMeterGroups[i].UseOverages &&  !bExpByCopy))
				{
					//' Get the meters.
					for (int j = 0; j < ContractMeterGroups[i].Meters.Count; j++)
					{

						bIsNewReadingGroup = false;
						oMeter = ContractMeterGroups[i].Meters[j];

						//' Every detail's parent(meter).ContractDetail is the same. Only access it once.
						//' Check that we haven't already done this as we go through the meter loop.
						if (!(lTick == oMeter.ContractDetail.LastEndMeterReadingCheckTickCount))
						{

							// Stamping the detail with this call's tick makes later meters of the
							// same detail, in this or another group, skip it, so each detail's
							// reading group is checked once per call.
							oMeter.ContractDetail.LastEndMeterReadingCheckTickCount = lTick;

							//' Save off some strings we will need
							EquipItemNumber = oMeter.ContractDetail.EquipmentItemNumberForGUI;
							sMessageText = EquipItemNumber + "-" + oMeter.MeterType;

							//' Need to use the last date read
							oReadingGroup = oMeter.ContractDetail.GetEndMeterReadingGroup();
							bool bIsEmptyReadingGroup = false;
							if ((oReadingGroup == null))
							{
								bIsNewReadingGroup = true;
								oReadingGroup = new CoMTMeterReadingGroup();
								oReadingGroup.LoadNewByEquipment(oMeter.EquipmentID);
								oReadingGroup.ReadingDate = Basic.DateNull;
							}
							else
							{
								bIsEmptyReadingGroup = oReadingGroup.AreAllReadingsEmpty();
							}

							// A detail without an end date uses dMaxReadingDate as the date its
							// end readings should fall on.
							if (Basic.IsDateNull(oMeter.ContractDetail.EndDate))
							{
								dEndDate = dMaxReadingDate;
							}
							else
							{
								dEndDate = oMeter.ContractDetail.EndDate;
							}

							// The tolerance window comes from the client registry: an end date of
							// the 31st with 5 days before and 2 after accepts readings from the
							// 26th through the 2nd.
							dFromDate = dEndDate.AddDays(-CoDBUtilities.ClientRegistry.BillingMeterToleranceBefore);
							dToDate = dEndDate.AddDays(CoDBUtilities.ClientRegistry.BillingMeterToleranceAfter);

							if (oReadingGroup != null)
							{
								//' Meter reading pull starts here.
								oReading = oReadingGroup.GetMeterReadingByMeterID(oMeter.MeterID);
								if ((oReading != null))
								{
									// A reading needs work when it is not valid or its Actual is
									// -1.
									if ((!(oReading.IsValid) | (oReading.Actual == -1)))
									{
										// A reading already stamped with this tick was handled
										// earlier in this call and is not checked or reported
										// again.
										if ((!(lTick == oReading.LastCheckTickCount)))
										{
											if (bGetReadings)
											{
												//' Expected Reading date for reading will be the existing reading date or the contract end date.
												if ((!Basic.IsDateNull(oReadingGroup.ReadingDate) && !bIsEmptyReadingGroup))
												{
													// Once the group has a date and non-empty readings,
													// every reading must be found on exactly that date,
													// with the min and max bounds both equal to it.
													dReadingDateValidationDate = oReadingGroup.ReadingDate;
													dReadingDateValidationMinDate = dReadingDateValidationDate; //even min need to be initialize before as even if no result is found from the function, it get used in validation afterwards.
													dReadingDateValidationMaxDate = dReadingDateValidationDate;//even max need to be initialize before as even if no result is found from the function, it get used in validation afterwards.
												}
												else
												{
													// An undated or empty group accepts a reading
													// anywhere in the tolerance window around the end
													// date.
													dReadingDateValidationDate = dEndDate;
													dReadingDateValidationMinDate = dFromDate;
													dReadingDateValidationMaxDate = dToDate;
												}
												double retReading = 0;

												// A failed lookup appends "equipment-metertype" and
												// a line break to strMessage. The lookup's result is
												// returned through retReading and
												// dReadingDateReturned.
												if (!(oReading.GetReadingByDate(dReadingDateValidationDate, dReadingDateValidationMinDate, dReadingDateValidationMaxDate, false, true, ref retReading, ref dReadingDateReturned)))
												{
													strMessage = strMessage + sMessageText + "\r\n";
												}
												else
												{
													// The first reading found fixes the group's date.
													// Every later reading in the group is then looked up
													// on that exact date, through the branch above.
													if ( ( Basic.IsDateNull(oReadingGroup.ReadingDate) |  bIsEmptyReadingGroup) )
													{
														oReadingGroup.ReadingDate = dReadingDateReturned;
														bIsEmptyReadingGroup = false;
													}
												}
											}
											else
											{
												strMessage = strMessage + sMessageText + "\r\n";
											}
										}
									}
									// Stamped whether or not a reading was needed, so the loop
									// over the group's readings below skips this reading.
									oReading.LastCheckTickCount = lTick;

								}
								else
								{
									strMessage = strMessage + sMessageText + "\r\n";
								}

								//' Now do the Non-Virtual Meter Readings.  This saves loading up
								//' a reading group twice since I need both virtual and non-virtual readings.
								//' The Meters already have the child readings.
								for (int k = 0; k < oReadingGroup.Count; k++)
								{
									// This loop covers every reading in the group. Only readings
									// whose meter requires a reading are checked and stamped;
									// others are passed over.
									oReading = oReadingGroup[k];
									if ((!(oReading.IsValid) | (oReading.Actual == -1)))
									{

										if ((!(lTick == oReading.LastCheckTickCount)))
										{
											if (oReading.Meter.RequireReading)
											{
												//' Need to save off message string to be unique.
												sMessageText = EquipItemNumber + "-" + oReading.Meter.MeterType.MeterType;
												if (bGetReadings)
												{

													//' Expected Reading date for reading will be the existing reading date or the contract end date.
													if ((!Basic.IsDateNull(oReadingGroup.ReadingDate) && !bIsEmptyReadingGroup))
													{
														dReadingDateValidationDate = oReadingGroup.ReadingDate;
														dReadingDateValidationMinDate = dReadingDateValidationDate;
														dReadingDateValidationMaxDate = dReadingDateValidationDate;
													}
													else
													{
														dReadingDateValidationDate = dEndDate;
														dReadingDateValidationMinDate = dFromDate;
														dReadingDateValidationMaxDate = dToDate;
													}

													double retReading = 0;
													if (!(oReading.GetReadingByDate(dReadingDateValidationDate, dReadingDateValidationMinDate, dReadingDateValidationMaxDate, false, true, ref retReading, ref dReadingDateReturned)))
													{
														strMessage = strMessage + sMessageText + "\r\n";
													}
													else
													{
														if ( ( Basic.IsDateNull(oReadingGroup.ReadingDate) |  bIsEmptyReadingGroup) )
														{
															oReadingGroup.ReadingDate = dReadingDateReturned;
															bIsEmptyReadingGroup = false;
														}
													}
												}
												else
												{
													strMessage = strMessage + sMessageText + "\r\n";
												}
												oReading.LastCheckTickCount = lTick;
											}
										}
									}

									oReading = null;
								}

								if ((bGetReadings && oReadingGroup.RequirementsAreMet))
								{
									//'This call is EXPENSIVE.  BUT we aren't coming in here for prior bill calls 
									//'or for ALL contracts for the client.
									oReadingGroup.CalcVirtualMeters();
									// Virtual meters are calculated only when fetching is allowed
									// and the group reports its requirements met. A failed
									// validation assigns rather than appends, replacing earlier
									// entries in strMessage with the validation text and equipment
									// number.
									if ((!oReadingGroup.AreAllReadingsValidated(ref sClientText)))
									{
										strMessage = sClientText + EquipItemNumber + "\r\n";
									}
									else
									{
										// A newly built group is attached to the detail, with its
										// end reading date, only after validation passes. An
										// existing group was already attached.
										if ((bIsNewReadingGroup == true))
										{
											oMeter.ContractDetail.SetEndMeterReadingGroup(oReadingGroup);
											oMeter.ContractDetail.EndMeterReadingDate = oReadingGroup.ReadingDate;
										}
									}
								}

								oReading = null;
							}
							else
							{
								//' No Meter Reading Group at all
								strMessage = strMessage + sMessageText + "\r\n";
							}

							oReadingGroup = null;

						}

						oMeter = null;
					}
				}
			}

			// strMessage is passed by reference and only grows or is replaced here. Text the
			// caller passed in therefore also makes the result false.
			return (strMessage == "");

		}
		#endregion
	}
}
