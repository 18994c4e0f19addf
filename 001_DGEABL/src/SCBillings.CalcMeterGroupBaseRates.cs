/*
 * Works out, for each meter group of a billing contract, the covered copies and base amount of
 * every base or accrual cycle charge, and spreads them over the group's meters. In base mode it
 * first walks the overage periods and adds to the group's AllOverageCycleCharges one overage cycle
 * charge per period that some meter overlaps. In either mode it then pairs each base or accrual
 * cycle charge with the overage charges it overlaps by at least half. For each pairing it builds
 * per-meter entries, computes the group's copies and amount, and splits them by fixed amounts or
 * expected-volume weights. It pushes rounding remainders onto the largest meter and rolls totals
 * up to the group and the contract. Index cursors kept on the group, its meters and the contract
 * let each cycle resume where the previous one stopped, which assumes every cycle list is in date
 * order.
 */
using System;

using DG.Utils;
using DG.Resources;
using DG.DB;
using DG.DB.Utils;

using DG.EA;

using System.Linq;

namespace DG.EA.BL
{
    /// <summary>
    /// Repository class for Billings
    /// </summary>
	internal partial class SCBillings
	{

		/// <summary>
		/// iMode selects btBase or btAccrual. It decides which cycle settings, multipliers and
		/// cycle charge lists are used. Only base mode builds new overage cycle charges, so accrual
		/// mode pairs against whatever overage charges the group already holds. bPreviewMode only
		/// controls whether amounts are also added to the contract's own base or accrual cycle
		/// charges. All results are written into the contract, its meter groups, meters and their
		/// cycle charges. A group gets nothing beyond the covered-copies reset unless it bills a
		/// base amount and the contract bills base cycles or clears unearned balances.
		/// </summary>
		public static void SC_CalcBillingForContract_Phase2_CalcMeterGroupBaseRatesForContract(CoSCBillingContract oBillingContract, bool bPreviewMode, int iMode)
		{
			//iMode - btBase, btAccrual


			for (int i = 0; i < oBillingContract.MeterGroups.Count; i++)
			{
				CoSCBillingMeterGroup oBillingMG = oBillingContract.MeterGroups[i];


				// The overage loop below moves the next covered copies value and date forward.
				// Restoring them from their non-adjusted copies first means each call starts from
				// the stored values, not from values moved by an earlier pass.
				oBillingMG.NextCoveredCopiesDate = oBillingMG.NonAdjustedNextCoveredCopiesDate;
				oBillingMG.NextCoveredCopies = oBillingMG.NonAdjustedNextCoveredCopies;

				if ((oBillingContract.BillBaseCycles || oBillingContract.ClearUnearnedBalances) && oBillingMG.BillMeterGroupBaseAmount)
				{

					double dBaseCycleBalanceProratePercent;
					double dOverageCycleBalanceProratePercent = 0;
					// This is the group's billed covered copies balance still waiting to be handed
					// out. The overage loop gives it to the first overage charge it appends, less
					// any base copies already billed ahead of the overage date.
					double dBalanceToDistribute = oBillingMG.TempBilledCoveredCopiesBalance;

					if (iMode == DG.EA.EA.btBase)
					{
						// The multiplier relates the overage cycle to the base (or accrual) cycle
						// and later scales covered copies. Values below 1, equal to 1 and above 1
						// select prorated, flat and summed handling when base cycles are paired
						// with overage charges.
						oBillingMG.SetCoveredCopiesBaseMultiplier(oBillingContract.BaseCycleMonths, oBillingContract.BaseCycleDays, oBillingMG.OverageCycleMonths, oBillingMG.OverageCycleDays);
						dOverageCycleBalanceProratePercent = oBillingMG.CoveredCopiesBaseMultiplier;
						dBaseCycleBalanceProratePercent = oBillingMG.CoveredCopiesBaseMultiplierReverse;
					}
					else
					{
						oBillingMG.SetCoveredCopiesAccrualMultiplier(oBillingContract.AccrualCycleMonths, oBillingContract.AccrualCycleDays, oBillingMG.OverageCycleMonths, oBillingMG.OverageCycleDays);
						dOverageCycleBalanceProratePercent = oBillingMG.CoveredCopiesAccrualMultiplier;
						dBaseCycleBalanceProratePercent = oBillingMG.CoveredCopiesAccrualMultiplierReverse;
					}

					// Overage windows default to the contract's non-adjusted overage dates. The
					// Misc pair holds the window being processed. The plain pair receives the
					// window after it from the overage cycle.
					System.DateTime dtMiscOverageContractFromDate = oBillingContract.NonAdjustedOverageLastBillingDate;
					System.DateTime dtMiscOverageContractToDate = oBillingContract.NonAdjustedOverageNextBillingDate;
					System.DateTime dtOverageFromDate = oBillingContract.NonAdjustedOverageLastBillingDate;
					System.DateTime dtOverageToDate = oBillingContract.NonAdjustedOverageNextBillingDate;


					CoSCBillingCycle oOverageCycle = null;


					// A meter group with its own overage cycle and a known last overage billing
					// date uses its own window dates and cycle instead of the contract's.
					if (oBillingMG.OverageBillingCycleID != Basic.IDNull && (oBillingMG.NonAdjustedOverageLastBillingDate != Basic.DateNull))
					{
						dtMiscOverageContractFromDate = oBillingMG.NonAdjustedOverageLastBillingDate;
						dtMiscOverageContractToDate = oBillingMG.NonAdjustedOverageNextBillingDate;
						dtOverageFromDate = oBillingMG.NonAdjustedOverageLastBillingDate;
						dtOverageToDate = oBillingMG.NonAdjustedOverageNextBillingDate;
						oOverageCycle = oBillingMG.OverageBillingCycle;
					}
					else
					{
						oOverageCycle = oBillingContract.OverageBillingCycle;
					}


					// This end date bounds the overage loop. It stays null in accrual mode, where
					// the loop is not entered at all.
					System.DateTime dtMiscBaseContractToDate = Basic.DateNull;

					if (iMode == DG.EA.EA.btBase)
					{

						dtMiscBaseContractToDate = oBillingContract.BaseToDate;

						// With no base end date, a terminated contract that clears unearned
						// balances gets an end one day after the current overage start, so the
						// loop covers just the current overage window.
						if (dtMiscBaseContractToDate == Basic.DateNull && oBillingContract.ClearUnearnedBalances && oBillingContract.Terminated != Basic.DateNull)
						{
							dtMiscBaseContractToDate = dtMiscOverageContractFromDate.AddDays(1);
						}

						// A contract base billed through the day before its expiry is handled the
						// same way: only the current overage window is built.
						if (dtMiscBaseContractToDate == Basic.DateNull && oBillingContract.BaseBilledThruDate.AddDays(1) == oBillingContract.ExpDateEx)
						{
							dtMiscBaseContractToDate = dtMiscOverageContractFromDate.AddDays(1);
						}

						// Each pass builds one overage cycle charge for the window
						// dtMiscOverageContractFromDate to dtMiscOverageContractToDate. The pass
						// then moves on to the window that GetNextCycleDates produced. A window
						// that no meter's span overlaps still advances the loop but adds no
						// charge.
						while (dtMiscOverageContractFromDate < dtMiscBaseContractToDate)
						{



							CoSCBillingMeterGroupOverageCycleCharge oMeterGroupOverageCycleCharge = new CoSCBillingMeterGroupOverageCycleCharge();

							oMeterGroupOverageCycleCharge.OverageFromDate = dtMiscOverageContractFromDate;
							oMeterGroupOverageCycleCharge.OverageToDate = dtMiscOverageContractToDate;

							oMeterGroupOverageCycleCharge.NonAdjustedOverageFromDate = dtMiscOverageContractFromDate;
							oMeterGroupOverageCycleCharge.NonAdjustedOverageToDate = dtMiscOverageContractToDate;

							dtOverageFromDate = dtMiscOverageContractFromDate;
							dtOverageToDate = dtMiscOverageContractToDate;

							// Fills dtOverageFromDate and dtOverageToDate with the window after
							// the current one. Below they are used to spot meters that start or
							// end in that next window. At the end of the pass they become the
							// current window.
							oOverageCycle.GetNextCycleDates(oBillingContract.OverageBillingStartDate, ref dtOverageFromDate, ref dtOverageToDate, 1);

							// The charge's adjusted dates are clipped to the contract start and
							// expiry and flagged as modified. The non-adjusted pair keeps the full
							// window for proration ratios. Example: a Jan 1 to Apr 1 window on a
							// contract starting Feb 1 gets an adjusted from-date of Feb 1 and
							// keeps Jan 1 as its non-adjusted from-date.
							if (oBillingContract.StartDateEx >= dtMiscOverageContractFromDate)
							{
								oMeterGroupOverageCycleCharge.OverageFromDate = oBillingContract.StartDateEx;
								oMeterGroupOverageCycleCharge.OverageFromDateModified = true;
							}
							else
							{
								oMeterGroupOverageCycleCharge.OverageFromDate = dtMiscOverageContractFromDate;
							}

							if (oBillingContract.ExpDateEx < dtMiscOverageContractToDate)
							{
								oMeterGroupOverageCycleCharge.OverageToDate = oBillingContract.ExpDateEx;
								oMeterGroupOverageCycleCharge.OverageToDateModified = true;
							}
							else
							{
								oMeterGroupOverageCycleCharge.OverageToDate = dtMiscOverageContractToDate;
							}




							// Once a previous charge exists and this window reaches past the
							// contract's next overage billing date, covered copies carry over from
							// the previous charge. Otherwise they come from the group.
							int iLastChargeIndex = oBillingMG.AllOverageCycleCharges.Count - 1;
							if (iLastChargeIndex != Consts.INDEX_INVALID && oBillingContract.NonAdjustedOverageNextBillingDate < oMeterGroupOverageCycleCharge.OverageToDate)
							{
								oMeterGroupOverageCycleCharge.NonAdjustedCoveredCopies = oBillingMG.AllOverageCycleCharges[iLastChargeIndex].NonAdjustedCoveredCopies;
							}
							else
							{
								oMeterGroupOverageCycleCharge.NonAdjustedCoveredCopies = oBillingMG.NonAdjustedCoveredCopies;
							}

							// A pending covered-copies change dated inside the adjusted window
							// replaces the value chosen above.
							if (oBillingMG.NextCoveredCopiesDate != Basic.DateNull && oBillingMG.NextCoveredCopiesDate >= oMeterGroupOverageCycleCharge.OverageFromDate && oBillingMG.NextCoveredCopiesDate < oMeterGroupOverageCycleCharge.OverageToDate)
							{
								oMeterGroupOverageCycleCharge.NonAdjustedCoveredCopies = oBillingMG.NextCoveredCopies;
							}


							oMeterGroupOverageCycleCharge.CoveredCopies = oMeterGroupOverageCycleCharge.NonAdjustedCoveredCopies;


							// CalculateProratedCoveredCopies fills these accumulators across all
							// attached meters. The full-period adjustment is taken out before day
							// proration, and the start and end changes are added back after it.
							double dFullPeriodDistributionCoveredCopiesAdjustment = 0;
							double dFullPeriodDistributionCoveredCopiesAdjustmentStartChanges = 0;
							double dFullPeriodDistributionCoveredCopiesAdjustmentEndChanges = 0;

							// These hold the start and end copies of meters that begin or stop
							// billing in the next window, and the earliest start and latest end
							// over all meters.
							double dSumStartCoveredCopies = 0;
							double dSumEndCoveredCopies = 0;

							System.DateTime dtSumStartDateEx = Basic.DateNull;
							System.DateTime dtSumEndDateEx = Basic.DateNull;

							for (int iRatesBCMeter = 0; iRatesBCMeter < oBillingMG.Meters.Count; iRatesBCMeter++)
							{
								CoSCBillingMeter oMeter = new CoSCBillingMeter();
								oMeter = oBillingMG.Meters[iRatesBCMeter];

								// A meter counts toward this window if it starts before the window
								// ends. It must also either end after the window begins or be
								// pre-billed through a date reaching into it. Only such meters add
								// prorated copies and are attached to the charge for the
								// base-cycle pairing below.
								if (oMeter.BillingEquipment.MinStartDateEx < oMeterGroupOverageCycleCharge.NonAdjustedOverageToDate && (oMeter.BillingEquipment.MaxEndDateEx > oMeterGroupOverageCycleCharge.NonAdjustedOverageFromDate || (oMeter.BillingEquipment.BaseBillingTypeID == DG.EA.ContractDetailBaseBillingType.P2PreBilled && oMeter.BillingEquipment.BaseBilledThruDate.AddDays(1) > oMeterGroupOverageCycleCharge.NonAdjustedOverageFromDate)))
								{
									oMeter.CalculateProratedCoveredCopies(oOverageCycle, dtMiscOverageContractFromDate, dtMiscOverageContractToDate, oMeterGroupOverageCycleCharge.OverageFromDate, oMeterGroupOverageCycleCharge.OverageToDate, oBillingContract.OverageBillingStartDate, oMeter.BillingEquipment.StartDateEx, oMeter.BillingEquipment.EndDateEx, oMeter.BillingEquipment.BillStartDate, oMeter.BillingEquipment.BillEndDate, ref dFullPeriodDistributionCoveredCopiesAdjustment, ref dFullPeriodDistributionCoveredCopiesAdjustmentStartChanges, ref dFullPeriodDistributionCoveredCopiesAdjustmentEndChanges);

									oMeterGroupOverageCycleCharge.Meters.Add(oMeter);

								}

								// A meter whose billing starts inside the next window adds its
								// start copies; otherwise one ending inside it adds its end
								// copies. A meter matching both counts only as a start. The start
								// test includes the window's first day and the end test excludes
								// it.
								if (oMeter.BillingEquipment.BillStartDate != Basic.DateNull && oMeter.BillingEquipment.BillStartDate < dtOverageToDate && oMeter.BillingEquipment.BillStartDate >= dtOverageFromDate)
								{
									dSumStartCoveredCopies += oMeter.StartCoveredCopies;
								}
								else if (oMeter.BillingEquipment.BillEndDate != Basic.DateNull && oMeter.BillingEquipment.BillEndDate < dtOverageToDate && oMeter.BillingEquipment.BillEndDate > dtOverageFromDate)
								{
									dSumEndCoveredCopies += oMeter.EndCoveredCopies;
								}

								// The earliest start and latest end are taken over every meter,
								// attached or not. A pre-billed meter's end counts as the day
								// after its billed-through date when that is later.
								if (dtSumStartDateEx > oMeter.BillingEquipment.MinStartDateEx || dtSumStartDateEx == Basic.DateNull)
								{
									dtSumStartDateEx = oMeter.BillingEquipment.MinStartDateEx;
								}

								if (dtSumEndDateEx < oMeter.BillingEquipment.MaxEndDateEx)
								{
									dtSumEndDateEx = oMeter.BillingEquipment.MaxEndDateEx;
								}

								if (dtSumEndDateEx < oMeter.BillingEquipment.BaseBilledThruDate.AddDays(1) && oMeter.BillingEquipment.BaseBillingTypeID == DG.EA.ContractDetailBaseBillingType.P2PreBilled)
								{
									dtSumEndDateEx = oMeter.BillingEquipment.BaseBilledThruDate.AddDays(1);
								}


							}


							// A charge is built only when the combined span of the group's meters
							// overlaps the current window.
							if (dtSumStartDateEx < dtMiscOverageContractToDate && dtSumEndDateEx > dtMiscOverageContractFromDate)
							{
								double dCycleMultiplierAdjustmentByDays = 0;

								// Overage cycles measured in whole months are prorated by months
								// through CalcBaseProratedPercent. Day-length cycles use the share
								// of the full window that the adjusted window covers. Either
								// result scales this charge's covered copies.
								if (oBillingMG.OverageCycleDays == 0)
								{
									bool bCalcOverageProratePercent_UsedMonthsOnly = true;
									bool bCalcOverageProratePercent_QualifiedForDailyProration = (oMeterGroupOverageCycleCharge.OverageFromDate != dtMiscOverageContractFromDate ? true : false);
									bool bCalcOverageProratePercent_QualifiedForDailyProration2 = (oMeterGroupOverageCycleCharge.OverageToDate != dtMiscOverageContractToDate ? true : false);

									dCycleMultiplierAdjustmentByDays = CalcBaseProratedPercent(oMeterGroupOverageCycleCharge.OverageFromDate, oMeterGroupOverageCycleCharge.OverageToDate, dtMiscOverageContractFromDate, dtMiscOverageContractToDate, oBillingContract.OverageBillingStartDate, oBillingMG.OverageCycleMonths, oBillingMG.OverageCycleDays, oBillingMG.OverageCycleMonths, CoSCContract.enumBaseRatePeriodType.btMonth, out bCalcOverageProratePercent_UsedMonthsOnly);
								}
								else
								{

									dCycleMultiplierAdjustmentByDays = SC_CalcPercentOfCycle(oMeterGroupOverageCycleCharge.OverageFromDate, oMeterGroupOverageCycleCharge.OverageToDate, dtMiscOverageContractFromDate, dtMiscOverageContractToDate);

								}

								// If the next covered copies date is not already the next window's
								// start, and no pending change dated at or after that start is
								// stored, the group's next value is reset to this charge's copies,
								// dated at the next window start. The start and end sums then
								// carry meters added or removed into the next window.
								if (oBillingMG.NextCoveredCopiesDate != dtOverageFromDate)
								{
									if (oBillingMG.NonAdjustedNextCoveredCopiesDate == Basic.DateNull || oBillingMG.NonAdjustedNextCoveredCopiesDate < dtOverageFromDate)
									{
										oBillingMG.NextCoveredCopies = oMeterGroupOverageCycleCharge.CoveredCopies;
										oBillingMG.NextCoveredCopiesDate = dtOverageFromDate;
									}
								}

								oBillingMG.NextCoveredCopies += dSumStartCoveredCopies - dSumEndCoveredCopies;

								oMeterGroupOverageCycleCharge.ProratedStartCoveredCopiesAdjustmentForNextCycle = dSumStartCoveredCopies;
								oMeterGroupOverageCycleCharge.ProratedEndCoveredCopiesAdjustmentForNextCycle = dSumEndCoveredCopies;
								// Example: 10000 covered copies, a 2000 full-period adjustment, a
								// 0.5 day multiplier, and start and end changes of +300 and -100
								// give round(8000 × 0.5) + 200 = 4200.
								oMeterGroupOverageCycleCharge.CoveredCopies -= dFullPeriodDistributionCoveredCopiesAdjustment;
								oMeterGroupOverageCycleCharge.CoveredCopyFullPeriodAdjustments = dFullPeriodDistributionCoveredCopiesAdjustment;
								oMeterGroupOverageCycleCharge.CoveredCopies = System.Math.Round(oMeterGroupOverageCycleCharge.CoveredCopies * dCycleMultiplierAdjustmentByDays, 0);
								oMeterGroupOverageCycleCharge.CoveredCopies += dFullPeriodDistributionCoveredCopiesAdjustmentStartChanges + dFullPeriodDistributionCoveredCopiesAdjustmentEndChanges;


								// The group's own next overage billing date is used when set;
								// otherwise the contract's.
								System.DateTime dtAsOfOverageNextBillingDate = (oBillingMG.NonAdjustedOverageNextBillingDate != Basic.DateNull ? oBillingMG.NonAdjustedOverageNextBillingDate : oBillingContract.NonAdjustedOverageNextBillingDate);

								// This applies when the charge ends at that date and base billing
								// has already reached it. The charge's copies are replaced by the
								// group balance, or by that balance less base copies billed from
								// that date on, so copies already billed as base are not charged
								// again here.
								if (oBillingMG.BillMeterGroupBaseAmount && dtAsOfOverageNextBillingDate == oMeterGroupOverageCycleCharge.OverageToDate && oBillingContract.NonAdjustedBaseLastBillingDate >= dtAsOfOverageNextBillingDate)
								{
									//If we are proratedly billing and the base last billing date is beyond the overage.
									//We need to adjust the calculations for the overage to compensate the overbilling done in the base.
									double dBaseCCDistributed = 0;

									// The database is queried only when base billing has gone past
									// the overage date. It sums billed covered copies of non-void
									// base cycle charges for this contract meter group that start
									// on or after the contract's overage next billing date. If the
									// call returns false, dBaseCCDistributed stays 0; the results
									// are closed either way.
									if (oBillingContract.NonAdjustedBaseLastBillingDate > oBillingContract.NonAdjustedOverageNextBillingDate)
									{
										SQLString oSql = new SQLString();
										Results oResults = null;

										oSql.Append("SELECT bmg.ContractMeterGroupID, SUM(bcc.BilledCoveredCopies) [SumBilledCoveredCopies] ");
										oSql.Append(" FROM SCBillingMeterGroupBaseCycleCharges bcc ");
										oSql.Append(" INNER JOIN SCBillingMeterGroups bmg ON bmg.BillingMeterGroupID = bcc.BillingMeterGroupID ");
										oSql.Append(" INNER JOIN SCBillingContracts bc ON bc.InvoiceID = bmg.InvoiceID AND bc.ContractDetailID = bmg.ContractDetailID ");
										oSql.Append(" WHERE bc.Void = 0 AND bmg.ContractMeterGroupID = [@ContractMeterGroupID] AND bcc.BaseFromDate >= [@BaseFromDate] ");
										oSql.Append(" GROUP BY bmg.ContractMeterGroupID");

										oSql.addInt("@ContractMeterGroupID", oBillingMG.ContractMeterGroupID);
										oSql.addDate("@BaseFromDate", oBillingContract.NonAdjustedOverageNextBillingDate);

										if (Connection.ExecuteSQLStringWithRs(oSql, out oResults))
										{
											dBaseCCDistributed = oResults.FieldValueDouble("SumBilledCoveredCopies");
										}
										Connection.CloseResults(oResults);

									}

									// The replacement is made only when no meter started or ended
									// part-way through the period.
									if (dFullPeriodDistributionCoveredCopiesAdjustmentStartChanges == 0 && dFullPeriodDistributionCoveredCopiesAdjustmentEndChanges == 0)
									{
										// The whole group balance is used when base billing
										// stopped exactly at the overage date. The same holds when
										// the contract is base billed to the day before expiry and
										// overage runs to expiry.
										if ((oBillingContract.NonAdjustedBaseLastBillingDate == oBillingContract.NonAdjustedOverageNextBillingDate) || (oBillingContract.BaseBilledThruDate == oBillingContract.ExpDateEx.AddDays(-1) && oBillingContract.OverageToDate == oBillingContract.ExpDateEx))
										{
											oMeterGroupOverageCycleCharge.CoveredCopies = oBillingMG.TempBilledCoveredCopiesBalance;
										}
										else
										{
											if (oBillingContract.NonAdjustedBaseLastBillingDate > oBillingContract.NonAdjustedOverageNextBillingDate)
											{
												oMeterGroupOverageCycleCharge.CoveredCopies = oBillingMG.TempBilledCoveredCopiesBalance - dBaseCCDistributed;
											}
										}
									}

									// Base copies found by the query leave the balance still to
									// hand out, whether or not the covered copies were replaced
									// above.
									dBalanceToDistribute -= dBaseCCDistributed;

								}


								// The remaining balance is handed to this charge, and the running
								// value then drops to zero. So the first charge appended in this
								// call gets the balance, and later ones get zero less any base
								// copies subtracted for them.
								oMeterGroupOverageCycleCharge.TempBilledCoveredCopiesBalance = dBalanceToDistribute;
								dBalanceToDistribute -= oMeterGroupOverageCycleCharge.TempBilledCoveredCopiesBalance;

								oBillingMG.AllOverageCycleCharges.Add(oMeterGroupOverageCycleCharge);

							}

							// The loop advances only through these assignments, so its end depends
							// on GetNextCycleDates returning a later window.
							dtMiscOverageContractFromDate = dtOverageFromDate;
							dtMiscOverageContractToDate = dtOverageToDate;
						}//loop

					}

					// Base mode pairs the group's base cycle charges and accrual mode its accrual
					// cycle charges. In accrual mode j therefore also indexes AccrualCycleCharges,
					// which the split carry-over at the end relies on.
					CoCollection<CoSCBillingMeterGroupBaseCycleCharge> oBaseCyclesToLoop = new CoCollection<CoSCBillingMeterGroupBaseCycleCharge>();

					if (iMode == DG.EA.EA.btBase)
					{
						oBaseCyclesToLoop = oBillingMG.BaseCycleCharges;
					}
					else
					{
						oBaseCyclesToLoop = oBillingMG.AccrualCycleCharges;
					}



					// This cursor into AllOverageCycleCharges is shared by every base cycle of the
					// group. An overage charge passed over for one base cycle is skipped for all
					// later ones.
					oBillingMG.NextBillingMeterGroupOverageCycleChargeIndexToCheck = 0;



					// For each base or accrual cycle charge, overage charges are scanned from the
					// cursor. The scan continues after a pairing, so one base cycle can pair with
					// several overage charges and accumulate into its totals.
					for (int j = 0; j < oBaseCyclesToLoop.Count; j++)
					{
						bool bMeterGroupBalanceNeedsProratedForOverageCycle = false;
						bool bMeterGroupBalanceIsFlat = false;
						bool bMeterGroupBalanceNeedsSummedForOverageCycle = false;
						double dOverageCycleBaseCycleRelevance = 0;
						bool bPreviewHistoricalBalanceNeedsProrated = false;

						CoSCBillingMeterGroupBaseCycleCharge oMeterGroupBaseCycleCharge = oBaseCyclesToLoop[j];


						for (int k = oBillingMG.NextBillingMeterGroupOverageCycleChargeIndexToCheck; k < oBillingMG.AllOverageCycleCharges.Count; k++)
						{
							CoSCBillingMeterGroupOverageCycleCharge oMeterGroupOverageCycle = oBillingMG.AllOverageCycleCharges[k];

							bMeterGroupBalanceNeedsProratedForOverageCycle = (dOverageCycleBalanceProratePercent < 1);
							bMeterGroupBalanceIsFlat = (dOverageCycleBalanceProratePercent == 1);
							bMeterGroupBalanceNeedsSummedForOverageCycle = (dOverageCycleBalanceProratePercent > 1);

							dOverageCycleBaseCycleRelevance = 0;


							// In accrual mode, an accrual cycle ending on or before the start of
							// the group's first base cycle charge has no overage charge to pair
							// with, so its scan stops.
							if (iMode == DG.EA.EA.btAccrual && oBillingMG.BaseCycleCharges.Count > 0 && oBillingMG.BaseCycleCharges[0].BaseFromDate >= oMeterGroupBaseCycleCharge.BaseToDate)
							{
								break;
							}

							// Relevance is 1 when the base cycle lies inside the overage window's
							// non-adjusted dates. For a partial overlap with the adjusted window
							// it is a share. With a multiplier below 1, that share is the part of
							// the base cycle covered by the overage window. Otherwise it is the
							// part of the overage window covered by the base cycle.
							if (oMeterGroupBaseCycleCharge.BaseFromDate >= oMeterGroupOverageCycle.NonAdjustedOverageFromDate && oMeterGroupBaseCycleCharge.BaseToDate <= oMeterGroupOverageCycle.NonAdjustedOverageToDate)
							{
								dOverageCycleBaseCycleRelevance = 1;
							}
							else if (oMeterGroupBaseCycleCharge.BaseFromDate < oMeterGroupOverageCycle.OverageToDate && oMeterGroupBaseCycleCharge.BaseToDate >= oMeterGroupOverageCycle.OverageFromDate)
							{


								if (bMeterGroupBalanceNeedsProratedForOverageCycle)
								{
									dOverageCycleBaseCycleRelevance = SC_CalcPercentOfCycle(oMeterGroupOverageCycle.OverageFromDate, oMeterGroupOverageCycle.OverageToDate, oMeterGroupBaseCycleCharge.BaseFromDate, oMeterGroupBaseCycleCharge.BaseToDate);
								}
								else
								{
									dOverageCycleBaseCycleRelevance = SC_CalcPercentOfCycle(oMeterGroupBaseCycleCharge.BaseFromDate, oMeterGroupBaseCycleCharge.BaseToDate, oMeterGroupOverageCycle.OverageFromDate, oMeterGroupOverageCycle.OverageToDate);
								}

								// An exact half overlap counts as none when the overage window
								// starts first. A base cycle split evenly between two windows
								// therefore pairs only with the one starting on or after it.
								if (dOverageCycleBaseCycleRelevance == 0.5 && oMeterGroupOverageCycle.OverageFromDate < oMeterGroupBaseCycleCharge.BaseFromDate)
								{
									dOverageCycleBaseCycleRelevance = 0;
								}
							}

							// Below 0.5 the overage charge is not paired. If it starts at or after
							// the base cycle's end, the scan stops. Otherwise it lies behind this
							// base cycle, and the cursor moves past it for every later base cycle.
							if (dOverageCycleBaseCycleRelevance < 0.5)
							{
								if (oMeterGroupOverageCycle.OverageFromDate >= oMeterGroupBaseCycleCharge.BaseToDate)
								{
									break;
								}

								oBillingMG.NextBillingMeterGroupOverageCycleChargeIndexToCheck = (k + 1);

							}
							else
							{

								// The master cycle settings are the contract's base cycle and
								// start date in base mode, and its accrual cycle and accrual start
								// date in accrual mode.
								int iMasterBaseCycleMonths = 0;
								int iMasterBaseCycleDays = 0;
								System.DateTime dtMasterBillingStartDate = Basic.DateNull;

								if (iMode == DG.EA.EA.btBase)
								{
									iMasterBaseCycleMonths = oBillingContract.BaseCycleMonths;
									iMasterBaseCycleDays = oBillingContract.BaseCycleDays;
									dtMasterBillingStartDate = oBillingContract.BaseBillingStartDate;
								}
								else
								{
									iMasterBaseCycleMonths = oBillingContract.AccrualCycleMonths;
									iMasterBaseCycleDays = oBillingContract.AccrualCycleDays;
									dtMasterBillingStartDate = oBillingContract.BaseAccrualStartDate;
								}



								// ProratePercent is the share of the full non-adjusted base cycle
								// that its adjusted dates cover. It is measured in months for
								// month-length cycles and in days otherwise. Example: adjusted
								// dates covering 15 of 30 days in a day-length cycle give 0.5.
								if (iMasterBaseCycleDays == 0)
								{
									bool bCalcBase_ProratePercentPartA_UsedMonthsOnly = true;
									oMeterGroupBaseCycleCharge.ProratePercent = CalcBaseProratedPercent(oMeterGroupBaseCycleCharge.BaseFromDate, oMeterGroupBaseCycleCharge.BaseToDate, oMeterGroupBaseCycleCharge.NonAdjustedBaseFromDate, oMeterGroupBaseCycleCharge.NonAdjustedBaseToDate, dtMasterBillingStartDate, iMasterBaseCycleMonths, iMasterBaseCycleDays, iMasterBaseCycleMonths, CoSCContract.enumBaseRatePeriodType.btMonth, out bCalcBase_ProratePercentPartA_UsedMonthsOnly);
								}
								else
								{
									//base cycle in days
									oMeterGroupBaseCycleCharge.ProratePercent = SC_CalcPercentOfCycle(oMeterGroupBaseCycleCharge.BaseFromDate, oMeterGroupBaseCycleCharge.BaseToDate, oMeterGroupBaseCycleCharge.NonAdjustedBaseFromDate, oMeterGroupBaseCycleCharge.NonAdjustedBaseToDate);

								}

								System.DateTime dtBaseFromDate = oMeterGroupBaseCycleCharge.BaseFromDate;
								System.DateTime dtBaseToDate = oMeterGroupBaseCycleCharge.BaseToDate;
								System.DateTime dtLargestMeterBaseFromDate = Basic.DateNull;
								System.DateTime dtLargestMeterBaseToDate = Basic.DateNull;
								double dMeterWeightLargest = 0;
								double dChargePhysicalCoveredCopiesSUM = 0;
								double dFullCycleStartCoveredCopiesSUM = 0;
								double dFullCycleEndCoveredCopiesSUM = 0;
								double dChargeStartCoveredCopiesSUM = 0;
								double dChargeEndCoveredCopiesSUM = 0;
								double dMeterCalc_ProratePercent = 0;
								bool dPerformHistoricalTrueUp = false;
								double dAbsoluteDistributionOfBilledCoveredCopiesForHistoricalAccruals = 0;
								currency dAbsoluteDistributionOfBaseAmountForHistoricalAccruals = 0;

								bool bHistoricalBaseCyclesContainCopies = false;

								// The charge's per-meter state is cleared before it is rebuilt for
								// this pairing. FullCycleNonAdjustedCoveredCopies starts at the
								// overage charge's full copies. It is then reduced below by the
								// copies of meters that join or leave part-way, since their start
								// and end copies are added separately.
								oMeterGroupBaseCycleCharge.TotalWeightedExpectedVolume = 0;
								oMeterGroupBaseCycleCharge.MetersExt.Clear();
								oMeterGroupBaseCycleCharge.ProratedStartCoveredCopiesAdjustment = 0;
								oMeterGroupBaseCycleCharge.ProratedEndCoveredCopiesAdjustment = 0;
								oMeterGroupBaseCycleCharge.ProratedStartCoveredCopiesAdjustmentOutOfBaseCycle = 0;
								oMeterGroupBaseCycleCharge.ProratedEndCoveredCopiesAdjustmentOutOfBaseCycle = 0;

								oMeterGroupBaseCycleCharge.PerformTrueUp = false;

								oMeterGroupBaseCycleCharge.TrueUpUnearnedCoveredCopiesBalance = 0;
								oMeterGroupBaseCycleCharge.TrueUpUnearnedBalance = 0;
								oMeterGroupBaseCycleCharge.FullCycleNonAdjustedCoveredCopies = oMeterGroupOverageCycle.NonAdjustedCoveredCopies;

								// Per-meter entries are built from the meters attached to this
								// overage charge, using the same activity test as the overage
								// loop.
								for (int l = 0; l < oMeterGroupOverageCycle.Meters.Count; l++)
								{

									CoSCBillingMeter oBillingMeter = oMeterGroupOverageCycle.Meters[l];

									if (oBillingMeter.BillingEquipment.MinStartDateEx < oMeterGroupOverageCycle.NonAdjustedOverageToDate && (oBillingMeter.BillingEquipment.MaxEndDateEx > oMeterGroupOverageCycle.NonAdjustedOverageFromDate || (oBillingMeter.BillingEquipment.BaseBillingTypeID == DG.EA.ContractDetailBaseBillingType.P2PreBilled && oBillingMeter.BillingEquipment.BaseBilledThruDate.AddDays(1) > oMeterGroupOverageCycle.NonAdjustedOverageFromDate)))
									{
										// These are cleared for each meter before
										// CalculateProratedCoveredCopies fills them through its
										// ref arguments, so the previous meter's values do not
										// carry over.
										dChargeStartCoveredCopiesSUM = 0;
										dChargeEndCoveredCopiesSUM = 0;
										dChargePhysicalCoveredCopiesSUM = 0;
										dFullCycleStartCoveredCopiesSUM = 0;
										dFullCycleEndCoveredCopiesSUM = 0;

										// This overload measures the meter against both the
										// overage window and the base cycle's non-adjusted dates.
										// It returns the copies summed in the five ref totals and
										// a meter prorate percent.
										oBillingMeter.CalculateProratedCoveredCopies(oOverageCycle, oMeterGroupOverageCycle.OverageFromDate, oMeterGroupOverageCycle.OverageToDate, oMeterGroupOverageCycle.NonAdjustedOverageFromDate, oMeterGroupOverageCycle.NonAdjustedOverageToDate, oBillingContract.OverageBillingStartDate, oBillingMeter.BillingEquipment.StartDateEx, oBillingMeter.BillingEquipment.EndDateEx, oBillingMeter.BillingEquipment.BillStartDate, oBillingMeter.BillingEquipment.BillEndDate, ref dChargePhysicalCoveredCopiesSUM, ref dChargeStartCoveredCopiesSUM, ref dChargeEndCoveredCopiesSUM, ref dFullCycleStartCoveredCopiesSUM, ref dFullCycleEndCoveredCopiesSUM, oMeterGroupBaseCycleCharge.NonAdjustedBaseFromDate, oMeterGroupBaseCycleCharge.NonAdjustedBaseToDate, ref dMeterCalc_ProratePercent);

										// This is a credit case. It applies to a pre-billed meter,
										// in base mode with credits issued, on a contract that
										// expires inside this overage window and before the
										// meter's billed-through date. The end copies are rebuilt
										// from the meter's historical base cycle charges inside
										// this base cycle, and the part of the cycle after the
										// meter's bill end is credited.
										if (iMode == DG.EA.EA.btBase && oBillingContract.IssueCredit && oBillingMeter.BillingEquipment.BaseBillingTypeID == DG.EA.ContractDetailBaseBillingType.P2PreBilled && (oBillingContract.ExpDateEx <= oMeterGroupOverageCycle.NonAdjustedOverageToDate && oBillingContract.ExpDateEx < oBillingMeter.BillingEquipment.BaseBilledThruDate))
										{

											bHistoricalBaseCyclesContainCopies = false;

											dFullCycleEndCoveredCopiesSUM = 0;


											for (int m = 0; m < oBillingMeter.HistoricalBaseCycleCharges.Count; m++)
											{

												CoSCBillingMeterBaseCycleCharge oBCC = oBillingMeter.HistoricalBaseCycleCharges[m];

												if (oBCC.BaseFromDate >= oMeterGroupBaseCycleCharge.NonAdjustedBaseFromDate && oBCC.BaseToDate <= oMeterGroupBaseCycleCharge.NonAdjustedBaseToDate)
												{
													dFullCycleEndCoveredCopiesSUM += oBCC.DistBilledCoveredCopies;

													if (oBCC.BaseFromDate < oBillingContract.ExpDateEx)
													{
														bHistoricalBaseCyclesContainCopies = true;
													}
												}


											}



											// If any of those historical charges starts before
											// expiry, the credit share is the part of the base
											// cycle from the bill end to the cycle end. It is
											// measured by months or days according to the
											// contract's base billing cycle. Otherwise the whole
											// cycle's copies are credited.
											if (bHistoricalBaseCyclesContainCopies)
											{
												if (oBillingContract.BaseBillingCycle.Days == 0)
												{
													bool bPreviewNotUsed = false;
													dMeterCalc_ProratePercent = SC_CalcBaseProratedPercent(oBillingMeter.BillingEquipment.BillEndDate, oMeterGroupBaseCycleCharge.NonAdjustedBaseToDate, oMeterGroupBaseCycleCharge.NonAdjustedBaseFromDate, oMeterGroupBaseCycleCharge.NonAdjustedBaseToDate, oBillingContract.BaseBillingStartDate, oBillingContract.BaseBillingCycle.NumberOfMonths(), oBillingContract.BaseBillingCycle.Days, oBillingContract.BaseBillingCycle.NumberOfMonths(), CoSCContract.enumBaseRatePeriodType.btMonth, out bPreviewNotUsed);

												}
												else
												{

													dMeterCalc_ProratePercent = SC_CalcPercentOfCycle(oBillingMeter.BillingEquipment.BillEndDate, oMeterGroupBaseCycleCharge.NonAdjustedBaseToDate, oMeterGroupBaseCycleCharge.NonAdjustedBaseFromDate, oMeterGroupBaseCycleCharge.NonAdjustedBaseToDate);

												}
											}
											else
											{
												dMeterCalc_ProratePercent = 1;
											}


											// Example: 600 historical copies with a 0.25 share
											// give -150. If the meter's billed balance plus
											// distributed copies is only 100, the credit becomes
											// -100 so the total does not fall below zero.
											dChargeEndCoveredCopiesSUM = -System.Math.Round(dFullCycleEndCoveredCopiesSUM * dMeterCalc_ProratePercent, 0);


											if (oBillingMeter.BilledCoveredCopiesBalance + oBillingMeter.DistBilledCoveredCopies + dChargeEndCoveredCopiesSUM < 0) //if they are paid up, we cannot have the charge be below zero
											{
												dChargeEndCoveredCopiesSUM = -(oBillingMeter.BilledCoveredCopiesBalance + oBillingMeter.DistBilledCoveredCopies);
											}

										}
										else if (iMode == DG.EA.EA.btBase && oBillingMeter.BillingEquipment.BaseBillingTypeID == DG.EA.ContractDetailBaseBillingType.P2PreBilled && oBillingMeter.BillingEquipment.BillEndDate >= oMeterGroupOverageCycle.NonAdjustedOverageFromDate && oBillingMeter.BillingEquipment.BillEndDate != Basic.DateNull && oBillingMeter.BillingEquipment.BillEndDate < oBillingMeter.BillingEquipment.BaseBilledThruDate && oBillingMeter.BillingEquipment.BaseBilledThruDate >= oMeterGroupBaseCycleCharge.BaseFromDate)
										{
											// This covers a pre-billed meter whose billing ended
											// at or after this overage window's start but before
											// its billed-through date, where that date reaches
											// into this base cycle. The end credit is the share of
											// the base cycle after the bill end, measured with the
											// overage cycle's length.
											if (oOverageCycle.Days == 0)
											{
												bool bPreviewNotUsed = false;
												dMeterCalc_ProratePercent = SC_CalcBaseProratedPercent(oBillingMeter.BillingEquipment.BillEndDate, oMeterGroupBaseCycleCharge.NonAdjustedBaseToDate, oMeterGroupBaseCycleCharge.NonAdjustedBaseFromDate, oMeterGroupBaseCycleCharge.NonAdjustedBaseToDate, oBillingContract.OverageBillingStartDate, oBillingContract.OverageBillingCycle.NumberOfMonths(), oOverageCycle.Days, oOverageCycle.NumberOfMonths(), CoSCContract.enumBaseRatePeriodType.btMonth, out bPreviewNotUsed);
											}
											else
											{
												dMeterCalc_ProratePercent = SC_CalcPercentOfCycle(oBillingMeter.BillingEquipment.BillEndDate, oMeterGroupBaseCycleCharge.NonAdjustedBaseToDate, oMeterGroupBaseCycleCharge.NonAdjustedBaseFromDate, oMeterGroupBaseCycleCharge.NonAdjustedBaseToDate);
											}

											dChargeEndCoveredCopiesSUM = -System.Math.Round(dFullCycleEndCoveredCopiesSUM * dMeterCalc_ProratePercent, 0);
										}


										// An entry is made for a meter whose base dates overlap
										// the base cycle. In accrual mode, when a terminated
										// contract clears existing unearned balances, an entry is
										// made for every attached meter. Other meters only feed
										// the out-of-cycle totals below.
										if ((iMode == DG.EA.EA.btAccrual && oBillingContract.ClearUnearnedBalances && oBillingMeter.BillingEquipment.MGUnearnedBalanceExists && oBillingContract.Terminated != Basic.DateNull) || ((oBillingMeter.BillingEquipment.BaseFromDate <= oMeterGroupBaseCycleCharge.NonAdjustedBaseToDate && oBillingMeter.BillingEquipment.BaseToDate >= oMeterGroupBaseCycleCharge.NonAdjustedBaseFromDate)))
										{
											CoSCBillingMeterBaseCycleChargeMeter oBaseCyleChargeMeter = new CoSCBillingMeterBaseCycleChargeMeter();
											oBaseCyleChargeMeter.BillingMeter = oBillingMeter;

											// An entry is billable, and so receives a share of the
											// amount, when the meter's billing base dates overlap
											// the cycle or the accrual clearing condition holds.
											if ((oBillingMeter.BillingEquipment.BillBaseFromDate < oMeterGroupBaseCycleCharge.NonAdjustedBaseToDate && oBillingMeter.BillingEquipment.BillBaseToDate > oMeterGroupBaseCycleCharge.NonAdjustedBaseFromDate) || (iMode == DG.EA.EA.btAccrual && oBillingContract.ClearUnearnedBalances && oBillingMeter.BillingEquipment.MGUnearnedBalanceExists && oBillingContract.Terminated != Basic.DateNull))
											{

												oMeterGroupBaseCycleCharge.FullCycleNonAdjustedStartCoveredCopies += dFullCycleStartCoveredCopiesSUM;
												oMeterGroupBaseCycleCharge.FullCycleNonAdjustedEndCoveredCopies += dFullCycleEndCoveredCopiesSUM;

												// A meter whose billing starts inside this overage
												// window, on a date other than the contract start,
												// marks the cycle as changed part-way. For a cycle
												// starting before the contract's current base or
												// accrual from-date, its entry index is recorded as
												// prorated-start. In base mode that meter is trued
												// up with exactly its start copies. In later cycles
												// the true-up happens only when the start copies are
												// nonzero.
												if (oBillingMeter.BillingEquipment.BillStartDateEx >= oMeterGroupOverageCycle.NonAdjustedOverageFromDate && oBillingMeter.BillingEquipment.BillStartDateEx < oMeterGroupOverageCycle.NonAdjustedOverageToDate && oBillingMeter.BillingEquipment.BillStartDate != Basic.DateNull && oBillingMeter.BillingEquipment.BillStartDate != oBillingContract.StartDateEx)
												{
													oMeterGroupBaseCycleCharge.ProratedEquipmentWereAddedOrRemovedThisCycle = true;

													if (((oBillingContract.BaseFromDate > oMeterGroupBaseCycleCharge.BaseFromDate) && iMode == DG.EA.EA.btBase) || ((oBillingContract.AccrualBaseFromDate > oMeterGroupBaseCycleCharge.BaseFromDate) && iMode == DG.EA.EA.btAccrual))
													{
														// MetersExt.Count is the index this entry will get
														// when it is added at the end of the block.
														oMeterGroupBaseCycleCharge.ProratedStartMeterIndexes.Add(oMeterGroupBaseCycleCharge.MetersExt.Count);

														if (iMode == DG.EA.EA.btBase)
														{
															oBaseCyleChargeMeter.PerformTrueUp = true;
															oBaseCyleChargeMeter.AbsoluteDistributionOfBilledCoveredCopies = dChargeStartCoveredCopiesSUM;
															// Example: 150 start copies at 0.012 per copy give
															// 1.80. That is rounded to currency and then to the
															// group's base-amount digits.
															oBaseCyleChargeMeter.AbsoluteDistributionOfBaseAmount = (double)RoundRate(Numeric.RoundCurrency(oBaseCyleChargeMeter.AbsoluteDistributionOfBilledCoveredCopies * oMeterGroupBaseCycleCharge.BaseRatePerCopy), oBillingMG.RoundBaseAmountDigits);
															dPerformHistoricalTrueUp = true;
														}
													}
													else
													{
														if (dChargeStartCoveredCopiesSUM != 0 && iMode == DG.EA.EA.btBase)
														{
															oBaseCyleChargeMeter.PerformTrueUp = true;
															oBaseCyleChargeMeter.AbsoluteDistributionOfBilledCoveredCopies = dChargeStartCoveredCopiesSUM;
															oBaseCyleChargeMeter.AbsoluteDistributionOfBaseAmount = (double)RoundRate(Numeric.RoundCurrency(oBaseCyleChargeMeter.AbsoluteDistributionOfBilledCoveredCopies * oMeterGroupBaseCycleCharge.BaseRatePerCopy), oBillingMG.RoundBaseAmountDigits);
															dPerformHistoricalTrueUp = true;
														}
													}
												}
												else if ((oBillingMeter.BillingEquipment.BillEndDate >= oMeterGroupOverageCycle.NonAdjustedOverageFromDate && oBillingMeter.BillingEquipment.BillEndDate < oMeterGroupOverageCycle.NonAdjustedOverageToDate) || (iMode == DG.EA.EA.btBase && oBillingMeter.BillingEquipment.BaseBillingTypeID == DG.EA.ContractDetailBaseBillingType.P2PreBilled && oBillingContract.ExpDateEx <= oMeterGroupOverageCycle.NonAdjustedOverageToDate && oBillingContract.ExpDateEx < oBillingMeter.BillingEquipment.BaseBilledThruDate))
												{
													if (oBillingMeter.BillingEquipment.BillEndDate != Basic.DateNull)
													{
														//The false portionof this if statement is used when there is a pre-billed amount at the end of the contract
														oMeterGroupBaseCycleCharge.ProratedEquipmentWereAddedOrRemovedThisCycle = true;

														if (((oBillingContract.BaseFromDate > oMeterGroupBaseCycleCharge.BaseFromDate) && iMode == DG.EA.EA.btBase) || ((oBillingContract.AccrualBaseFromDate > oMeterGroupBaseCycleCharge.BaseFromDate) && iMode == DG.EA.EA.btAccrual))
														{
															// This mirrors the start case for a meter whose
															// billing ends in the window. The entry is recorded
															// as prorated-end, and in base mode it is trued up
															// with exactly its end copies or credit.
															oMeterGroupBaseCycleCharge.ProratedEndMeterIndexes.Add(oMeterGroupBaseCycleCharge.MetersExt.Count);

															if (iMode == DG.EA.EA.btBase)
															{
																oBaseCyleChargeMeter.PerformTrueUp = true;
																oBaseCyleChargeMeter.AbsoluteDistributionOfBilledCoveredCopies = dChargeEndCoveredCopiesSUM;
																oBaseCyleChargeMeter.AbsoluteDistributionOfBaseAmount = (double)RoundRate(Numeric.RoundCurrency(oBaseCyleChargeMeter.AbsoluteDistributionOfBilledCoveredCopies * oMeterGroupBaseCycleCharge.BaseRatePerCopy), oBillingMG.RoundBaseAmountDigits);
																dPerformHistoricalTrueUp = true;
															}
														}
														else
														{

															if (dChargeEndCoveredCopiesSUM != 0 && iMode == DG.EA.EA.btBase)
															{
																oBaseCyleChargeMeter.PerformTrueUp = true;
																oBaseCyleChargeMeter.AbsoluteDistributionOfBilledCoveredCopies = dChargeEndCoveredCopiesSUM;
																oBaseCyleChargeMeter.AbsoluteDistributionOfBaseAmount = (double)RoundRate(Numeric.RoundCurrency(oBaseCyleChargeMeter.AbsoluteDistributionOfBilledCoveredCopies * oMeterGroupBaseCycleCharge.BaseRatePerCopy), oBillingMG.RoundBaseAmountDigits);
																dPerformHistoricalTrueUp = true;
															}
														}
													}
												}


												// This is the meter's share of the non-adjusted base
												// cycle, after the cycle's from and to dates are
												// moved to the meter's bill start or end dates where
												// those are set. It weights the meter's expected
												// volume.
												dMeterCalc_ProratePercent = SC_CalcPercentOfCycle(oBillingMeter.GetModifiedCycleFromDate(oMeterGroupBaseCycleCharge.NonAdjustedBaseFromDate, oBillingMeter.BillingEquipment.BillStartDateEx, !Basic.IsDateNull(oBillingMeter.BillingEquipment.BillStartDate)), oBillingMeter.GetModifiedCycleToDate(oMeterGroupBaseCycleCharge.NonAdjustedBaseToDate, oBillingMeter.BillingEquipment.BillEndDateEx, !Basic.IsDateNull(oBillingMeter.BillingEquipment.BillEndDate)), oMeterGroupBaseCycleCharge.NonAdjustedBaseFromDate, oMeterGroupBaseCycleCharge.NonAdjustedBaseToDate);
												if (iMode == DG.EA.EA.btAccrual)
												{
													//calculate expected volume weight for the meter


													if (oBillingContract.AccrualCycleMonths > 0)
													{
														// Example: 1000 copies a month, a share of 0.5 and a
														// 3-month accrual cycle give 1500. A 60-day cycle
														// instead gives round(1000 × 0.5 × 60 / 30.25) =
														// 992.
														oBaseCyleChargeMeter.WeightedExpectedVolume = System.Math.Round(oBillingMeter.ExpectedMonthlyVolume * (dMeterCalc_ProratePercent * oBillingContract.AccrualCycleMonths), 0);
													}
													else
													{
														oBaseCyleChargeMeter.WeightedExpectedVolume = System.Math.Round(oBillingMeter.ExpectedMonthlyVolume * (dMeterCalc_ProratePercent * (oBillingContract.AccrualCycleDays / 30.25)), 0);
													}


													// A meter without historical charges gets one only
													// when a terminated contract clears unearned
													// balances. That charge carries the meter's unearned
													// balances, and the entry points at it with index 0
													// and is marked for true-up.
													if (oBillingMeter.HistoricalBaseCycleCharges.Count == 0)
													{
														if (iMode == DG.EA.EA.btAccrual && oBillingContract.ClearUnearnedBalances && oBillingMeter.BillingEquipment.MGUnearnedBalanceExists && oBillingContract.Terminated != Basic.DateNull)
														{
															CoSCBillingMeterBaseCycleCharge oRevisedBaseCycleCharge = new CoSCBillingMeterBaseCycleCharge();

															oRevisedBaseCycleCharge.TempUnearnedBalance = oBaseCyleChargeMeter.BillingMeter.UnearnedBalance;
															oRevisedBaseCycleCharge.TempUnearnedCoveredCopiesBalance = oBaseCyleChargeMeter.BillingMeter.UnearnedCoveredCopiesBalance;

															oBillingMeter.HistoricalBaseCycleCharges.Add(oRevisedBaseCycleCharge);

															oBaseCyleChargeMeter.HistoricalBaseChargesIndex = 0;

															oBaseCyleChargeMeter.PerformTrueUp = true;
															dPerformHistoricalTrueUp = true;
														}


													}
													else
													{
														// Otherwise the historical charge overlapping this
														// cycle is looked for. On a terminated contract, n
														// jumps to the end, so only the last historical
														// charge is examined.
														for (int n = 0; n < oBillingMeter.HistoricalBaseCycleCharges.Count; n++)
														{
															if (oBillingContract.Terminated != Basic.DateNull)
															{
																n = (oBillingMeter.HistoricalBaseCycleCharges.Count - 1);
															}

															CoSCBillingMeterBaseCycleCharge oHistoricalBaseCharge = oBillingMeter.HistoricalBaseCycleCharges[n];

															if (oHistoricalBaseCharge.BaseFromDate < oMeterGroupBaseCycleCharge.BaseToDate && oHistoricalBaseCharge.BaseToDate > oMeterGroupBaseCycleCharge.BaseFromDate)
															{
																if (oBillingContract.NonAdjustedBaseLastBillingDate >= oHistoricalBaseCharge.BaseToDate)
																{
																	// Once base billing covers the historical charge,
																	// the weight comes from its actual copies per
																	// 30.25-day month. Example: 900 copies over 91 days
																	// is about 299.2 a month, so a share of 1 over 3
																	// months gives 898.
																	oBaseCyleChargeMeter.WeightedExpectedVolume = System.Math.Round(((oHistoricalBaseCharge.DistBilledCoveredCopies / (oHistoricalBaseCharge.BaseToDate.Subtract(oHistoricalBaseCharge.BaseFromDate).Days / 30.25)) * (dMeterCalc_ProratePercent * oBillingContract.AccrualCycleMonths)), 0);


																}

																oBaseCyleChargeMeter.HistoricalBaseChargesIndex = n;


																// A true-up is made when the meter's bill end falls
																// by this cycle's end and within 3 days of the
																// historical charge's end.
																if (oBillingMeter.BillingEquipment.BillEndDateEx <= oMeterGroupBaseCycleCharge.BaseToDate)
																{
																	if (System.Math.Abs(oHistoricalBaseCharge.BaseToDate.Subtract(oBillingMeter.BillingEquipment.BillEndDateEx).Days) <= 3 && oBillingMeter.BillingEquipment.BillEndDateEx != Basic.DateNull)
																	{

																		oBaseCyleChargeMeter.PerformTrueUp = true;
																		dPerformHistoricalTrueUp = true;

																		break;
																	}
																}
																// A true-up is also made when the historical charge
																// runs past the bill end and the bill end is the day
																// after the meter's billed-through date.
																if (oBillingMeter.BillingEquipment.BillEndDateEx <= oMeterGroupBaseCycleCharge.BaseToDate && oHistoricalBaseCharge.BaseToDate > oBillingMeter.BillingEquipment.BillEndDateEx && oBillingMeter.BillingEquipment.BillEndDateEx != Basic.DateNull)
																{
																	if (oBillingMeter.BillingEquipment.BillEndDateEx == oBillingMeter.BillingEquipment.BaseBilledThruDate.AddDays(1))
																	{
																		oBaseCyleChargeMeter.PerformTrueUp = true;
																		dPerformHistoricalTrueUp = true;

																		break;
																	}
																}


																// Clearing unearned balances on a terminated
																// contract trues the meter up here. Otherwise a
																// historical charge ending more than 3 days from
																// this cycle's end stops the search without a
																// true-up. One ending within 3 days trues up the
																// meter and marks the whole cycle charge for
																// true-up.
																if ((oBillingContract.ClearUnearnedBalances && oBillingMeter.BillingEquipment.MGUnearnedBalanceExists && oBillingContract.Terminated != Basic.DateNull))
																{
																	oBaseCyleChargeMeter.PerformTrueUp = true;
																	dPerformHistoricalTrueUp = true;
																	break;
																}
																else
																{
																	if (System.Math.Abs(oHistoricalBaseCharge.BaseToDate.Subtract(oMeterGroupBaseCycleCharge.BaseToDate).Days) > 3)
																	{
																		break;
																	}
																	else
																	{
																		oBaseCyleChargeMeter.PerformTrueUp = true;
																		dPerformHistoricalTrueUp = true;
																		oMeterGroupBaseCycleCharge.PerformTrueUp = true;
																		break;
																	}
																}

															}

															// Historical charges starting at or after this
															// cycle's end cannot overlap it, so the search
															// stops.
															if (oHistoricalBaseCharge.BaseFromDate >= oMeterGroupBaseCycleCharge.BaseToDate)
															{
																break;
															}
														}
													}

													// Only meters that are not trued up share the
													// weighted remainder, so only they count toward the
													// total weight and the largest meter. Because of <=,
													// a later meter of equal weight becomes the largest.
													if (!oBaseCyleChargeMeter.PerformTrueUp)
													{
														oMeterGroupBaseCycleCharge.TotalWeightedExpectedVolume += oBaseCyleChargeMeter.WeightedExpectedVolume;
														if (dMeterWeightLargest <= oBaseCyleChargeMeter.WeightedExpectedVolume)
														{
															oMeterGroupBaseCycleCharge.IndexOfLargestExpectedVolumeMeter = oMeterGroupBaseCycleCharge.MetersExt.Count;
															dMeterWeightLargest = oBaseCyleChargeMeter.WeightedExpectedVolume;
														}
													}
													else
													{
														// When the whole cycle is trued up, the unearned
														// balances on the meters' matched historical charges
														// add up to the cycle's true-up target, which
														// becomes its covered copies below.
														if (oMeterGroupBaseCycleCharge.PerformTrueUp)
														{
															oMeterGroupBaseCycleCharge.TrueUpUnearnedCoveredCopiesBalance += oBillingMeter.HistoricalBaseCycleCharges[oBaseCyleChargeMeter.HistoricalBaseChargesIndex].TempUnearnedCoveredCopiesBalance;
															oMeterGroupBaseCycleCharge.TrueUpUnearnedBalance += oBillingMeter.HistoricalBaseCycleCharges[oBaseCyleChargeMeter.HistoricalBaseChargesIndex].TempUnearnedBalance;
														}
													}


												}
												else
												{



													// In base mode every entry's weight is counted,
													// trued up or not. Weights of meters that end up
													// with a fixed share are taken back out of the total
													// before percentages are computed.
													if (oBillingContract.BaseCycleMonths > 0)
													{
														oBaseCyleChargeMeter.WeightedExpectedVolume = System.Math.Round(oBillingMeter.ExpectedMonthlyVolume * (dMeterCalc_ProratePercent * oBillingContract.BaseCycleMonths), 0);
													}
													else
													{
														oBaseCyleChargeMeter.WeightedExpectedVolume = System.Math.Round(oBillingMeter.ExpectedMonthlyVolume * (dMeterCalc_ProratePercent * (oBillingContract.BaseCycleDays / 30.25)), 0);
													}

													oMeterGroupBaseCycleCharge.TotalWeightedExpectedVolume += oBaseCyleChargeMeter.WeightedExpectedVolume;
													if (dMeterWeightLargest <= oBaseCyleChargeMeter.WeightedExpectedVolume)
													{
														oMeterGroupBaseCycleCharge.IndexOfLargestExpectedVolumeMeter = oMeterGroupBaseCycleCharge.MetersExt.Count;
														dMeterWeightLargest = oBaseCyleChargeMeter.WeightedExpectedVolume;
													}


												}



												// The meter's copies are removed from the full-cycle
												// figure, so the prorated calculation covers only
												// meters present for the full cycle. Its start and
												// end copies are added separately.
												oBaseCyleChargeMeter.ProratedStartCoveredCopiesAdjustment = dChargeStartCoveredCopiesSUM;
												oBaseCyleChargeMeter.ProratedEndCoveredCopiesAdjustment = dChargeEndCoveredCopiesSUM;

												oMeterGroupBaseCycleCharge.FullCycleNonAdjustedCoveredCopies -= dChargePhysicalCoveredCopiesSUM;



												// Only entries listed here receive amounts in the
												// distribution below.
												oMeterGroupBaseCycleCharge.BillableMeterIndexes.Add(oMeterGroupBaseCycleCharge.MetersExt.Count);

											}
											else
											{
												// A non-billable entry that starts or ends inside a
												// cycle earlier than the contract's current
												// from-date is still recorded as prorated-start or
												// prorated-end. This keeps the all-prorated count in
												// step with MetersExt.
												if (oBillingMeter.BillingEquipment.StartDateEx >= dtBaseFromDate && oBillingMeter.BillingEquipment.StartDateEx < dtBaseToDate && oBillingMeter.BillingEquipment.BillStartDate != Basic.DateNull)
												{
													if (((oBillingContract.BaseFromDate > oMeterGroupBaseCycleCharge.BaseFromDate) && iMode == DG.EA.EA.btBase) || ((oBillingContract.AccrualBaseFromDate > oMeterGroupBaseCycleCharge.BaseFromDate) && iMode == DG.EA.EA.btAccrual))
													{
														oMeterGroupBaseCycleCharge.ProratedStartMeterIndexes.Add(oMeterGroupBaseCycleCharge.MetersExt.Count);
													}
												}
												else if (oBillingMeter.BillingEquipment.EndDate >= dtBaseFromDate && oBillingMeter.BillingEquipment.EndDate < dtBaseToDate && oBillingMeter.BillingEquipment.BillEndDate != Basic.DateNull)
												{
													if (((oBillingContract.BaseFromDate > oMeterGroupBaseCycleCharge.BaseFromDate) && iMode == DG.EA.EA.btBase) || ((oBillingContract.AccrualBaseFromDate > oMeterGroupBaseCycleCharge.BaseFromDate) && iMode == DG.EA.EA.btAccrual))
													{
														oMeterGroupBaseCycleCharge.ProratedEndMeterIndexes.Add(oMeterGroupBaseCycleCharge.MetersExt.Count);
													}
												}


												oMeterGroupBaseCycleCharge.ProratedStartCoveredCopiesAdjustmentOutOfBaseCycle += dChargeStartCoveredCopiesSUM;
												oMeterGroupBaseCycleCharge.ProratedEndCoveredCopiesAdjustmentOutOfBaseCycle += dChargeEndCoveredCopiesSUM;



												// A meter that begins billing only after this cycle
												// ends contributes no full-cycle copies.
												if (oBillingMeter.BillingEquipment.BillStartDateEx >= oMeterGroupBaseCycleCharge.BaseToDate)
												{
													oMeterGroupBaseCycleCharge.FullCycleNonAdjustedCoveredCopies -= dChargePhysicalCoveredCopiesSUM;
												}

											}


											oMeterGroupBaseCycleCharge.MetersExt.Add(oBaseCyleChargeMeter);

										}
										else //All non-prebilled terminations / if used, they are used for historical balance trueups and unearned calcs
										{
											// A meter without an entry affects only the
											// out-of-cycle totals and, when it begins after the
											// cycle, the full-cycle figure.
											oMeterGroupBaseCycleCharge.ProratedStartCoveredCopiesAdjustmentOutOfBaseCycle += dChargeStartCoveredCopiesSUM;
											oMeterGroupBaseCycleCharge.ProratedEndCoveredCopiesAdjustmentOutOfBaseCycle += dChargeEndCoveredCopiesSUM;


											if (oBillingMeter.BillingEquipment.BillStartDateEx >= oMeterGroupBaseCycleCharge.BaseToDate)
											{
												oMeterGroupBaseCycleCharge.FullCycleNonAdjustedCoveredCopies -= dChargePhysicalCoveredCopiesSUM;
											}

											// In accrual mode, a meter without an entry that still
											// holds unearned balances and stopped billing by this
											// cycle's start is added as a billable true-up entry.
											// It releases exactly those balances. Their totals are
											// added to the cycle's copies further down.
											if (iMode == DG.EA.EA.btAccrual && (oBillingMeter.UnearnedBalance != 0 || oBillingMeter.UnearnedCoveredCopiesBalance != 0))
											{
												if (oBillingMeter.BillingEquipment.BillEndDateEx <= oMeterGroupBaseCycleCharge.BaseFromDate)
												{
													CoSCBillingMeterBaseCycleChargeMeter oBCCMeter = new CoSCBillingMeterBaseCycleChargeMeter();

													oBCCMeter.BillingMeter = oBillingMeter;
													oBCCMeter.PerformTrueUp = true;
													dPerformHistoricalTrueUp = true;
													oMeterGroupBaseCycleCharge.BillableMeterIndexes.Add(oMeterGroupBaseCycleCharge.MetersExt.Count);
													oMeterGroupBaseCycleCharge.MetersExt.Add(oBCCMeter);


													oBCCMeter.AbsoluteDistributionOfBilledCoveredCopies = oBillingMeter.UnearnedCoveredCopiesBalance;
													oBCCMeter.AbsoluteDistributionOfBaseAmount = (double)oBillingMeter.UnearnedBalance;

													dAbsoluteDistributionOfBilledCoveredCopiesForHistoricalAccruals += oBCCMeter.AbsoluteDistributionOfBilledCoveredCopies;
													dAbsoluteDistributionOfBaseAmountForHistoricalAccruals += (currency)oBCCMeter.AbsoluteDistributionOfBaseAmount;


													// If the meter's accrual dates are unset, the
													// accrual cycle is stepped back from this cycle
													// until it starts before the meter's bill end. The
													// result is stored on the equipment, where a new
													// per-meter charge for this meter can later take
													// these dates.
													if (oBillingMeter.BillingEquipment.AccrualBaseFromDate == Basic.DateNull || oBillingMeter.BillingEquipment.AccrualBaseToDate == Basic.DateNull)
													{
														//If this is null, process the accrual cycles from the end of the bill cycle for this meter
														System.DateTime dtAccrualBaseFromDate = oMeterGroupBaseCycleCharge.BaseFromDate;
														System.DateTime dtAccrualBaseToDate = oMeterGroupBaseCycleCharge.BaseToDate;

														while (dtAccrualBaseFromDate >= oBillingMeter.BillingEquipment.BillEndDateEx)
														{
															oBillingContract.BaseAccrualCycle.GetPrevCycleDates((oBillingContract.BaseAccrualStartDate != Basic.DateNull) ? oBillingContract.BaseAccrualStartDate : oBillingContract.NonAdjustedBaseLastAccrualDate, ref dtAccrualBaseFromDate, ref dtAccrualBaseToDate);
														}
														oBillingMeter.BillingEquipment.AccrualBaseFromDate = dtAccrualBaseFromDate;
														oBillingMeter.BillingEquipment.AccrualBaseToDate = dtAccrualBaseToDate;
													}
												}
											}
										}


										// Every active meter, with or without an entry, adds its
										// start and end copies to the cycle's prorated totals.
										oMeterGroupBaseCycleCharge.ProratedStartCoveredCopiesAdjustment += dChargeStartCoveredCopiesSUM;
										oMeterGroupBaseCycleCharge.ProratedEndCoveredCopiesAdjustment += dChargeEndCoveredCopiesSUM;
									}



								}

								if ((oMeterGroupBaseCycleCharge.MetersExt.Count == 0 && oBillingMG.TempUnearnedBalance != 0 && iMode == DG.EA.EA.btAccrual))
								{
									//save this for later
									//we need to adjust the accrued balances to compensate for the additional cycle that is going to be processed when the overall accrual is processed

									if (iMode != DG.EA.EA.btAccrual || !oBillingContract.ClearUnearnedBalances || !(oBillingContract.Terminated != Basic.DateNull))
									{
										// Since iMode is accrual here, the check above only
										// excludes clearing unearned balances on a terminated
										// contract. Otherwise, an empty cycle with an unearned
										// group balance that overlaps the contract's accrual
										// window ends the run with an exception.
										if (oMeterGroupBaseCycleCharge.BaseToDate >= oBillingContract.AccrualBaseFromDate && oMeterGroupBaseCycleCharge.BaseFromDate <= oBillingContract.AccrualBaseToDate)
										{
											throw new ApplicationException("Meter count is 0 for meter group base cycle charge.");
										}
									}

								}






								// From here dCalc_ProratePercent holds the cycle's covered copies
								// and CalcRateWeightTEMP their amount.
								bool bRoundResultToWholeNumber = false;
								double dCalc_ProratePercent = 0;
								double dChargeDC_TempBilledCoveredCopiesBalance = 0;
								currency CalcRateWeightTEMP = 0;

								// In base mode with bill-now proration, a cycle the contract is
								// already billed through gets zero copies here. Accrual mode
								// computes them in every case.
								if (!oBillingContract.ProrateBillNowBase || oBillingContract.BaseBilledThruDate.Date.AddDays(1) < oMeterGroupBaseCycleCharge.BaseToDate || iMode == DG.EA.EA.btAccrual)
								{
									if (bMeterGroupBalanceNeedsProratedForOverageCycle)
									{
										bRoundResultToWholeNumber = (dBaseCycleBalanceProratePercent == System.Math.Round(dBaseCycleBalanceProratePercent, 0));
									}
									else
									{
										bRoundResultToWholeNumber = (dOverageCycleBalanceProratePercent == System.Math.Round(dOverageCycleBalanceProratePercent, 0));
									}

									dOverageCycleBaseCycleRelevance = 0;

									bool boolAllMetersProrated = false;

									// The cycle counts as fully prorated when the prorated-start
									// and prorated-end counts add up to the number of entries.
									// Example: two entries, one starting and one ending part-way,
									// make it fully prorated.
									if (oMeterGroupBaseCycleCharge.ProratedStartMeterIndexes.Count + oMeterGroupBaseCycleCharge.ProratedEndMeterIndexes.Count == oMeterGroupBaseCycleCharge.MetersExt.Count)
									{
										boolAllMetersProrated = true;
									}

									// A split accrual cycle stops being a clean split once any
									// meter was added, removed or prorated in it. The flag is
									// passed to the next split at the end of this pairing.
									if (iMode == DG.EA.EA.btAccrual && oMeterGroupBaseCycleCharge.SplitCycleCharge && oMeterGroupBaseCycleCharge.IsACleanSplitForThisMasterCycle)
									{
										if (oMeterGroupBaseCycleCharge.ProratedEquipmentWereAddedOrRemovedThisCycle || oMeterGroupBaseCycleCharge.ProratedStartMeterIndexes.Count != 0 || oMeterGroupBaseCycleCharge.ProratedEndMeterIndexes.Count != 0)
										{
											oMeterGroupBaseCycleCharge.IsACleanSplitForThisMasterCycle = false;
										}
									}


									// In base mode, with a multiplier not above 1 and the cycle
									// ending less than 3 days from the overage window's end, the
									// overage charge's copies are settled here. A flat multiplier
									// bills them whole; otherwise only the part not already in the
									// charge's billed balance is billed. When every meter is
									// prorated nothing is billed here. In both cases the group and
									// charge balances drop by those copies.
									if (!bMeterGroupBalanceNeedsSummedForOverageCycle && System.Math.Abs(oMeterGroupBaseCycleCharge.BaseToDate.Subtract(oMeterGroupOverageCycle.OverageToDate).Days) < 3 && iMode == DG.EA.EA.btBase) //was overage balance not fully used as of the first base billing??
									{
										if (!boolAllMetersProrated)
										{
											if (bMeterGroupBalanceIsFlat)
											{
												dCalc_ProratePercent = oMeterGroupOverageCycle.CoveredCopies;
											}
											else
											{
												dCalc_ProratePercent = oMeterGroupOverageCycle.CoveredCopies - oMeterGroupOverageCycle.TempBilledCoveredCopiesBalance;
											}

											oBillingMG.TempBilledCoveredCopiesBalance -= oMeterGroupOverageCycle.CoveredCopies;
											oMeterGroupOverageCycle.TempBilledCoveredCopiesBalance -= oMeterGroupOverageCycle.CoveredCopies;

										}
										else
										{
											oBillingMG.TempBilledCoveredCopiesBalance -= oMeterGroupOverageCycle.CoveredCopies;
											oMeterGroupOverageCycle.TempBilledCoveredCopiesBalance -= oMeterGroupOverageCycle.CoveredCopies;
										}
									}
									else
									{
										// An accrual cycle marked for true-up accrues exactly the
										// unearned copies gathered from its meters' historical
										// charges.
										if (oMeterGroupBaseCycleCharge.PerformTrueUp && iMode == DG.EA.EA.btAccrual)
										{
											dCalc_ProratePercent = oMeterGroupBaseCycleCharge.TrueUpUnearnedCoveredCopiesBalance;
										}
										else
										{
											if (!boolAllMetersProrated)
											{
												if (bPreviewHistoricalBalanceNeedsProrated)
												{
													dCalc_ProratePercent = -System.Math.Round(oMeterGroupOverageCycle.NonAdjustedCoveredCopies * oMeterGroupBaseCycleCharge.ProratePercent);
												}
												else if (bMeterGroupBalanceNeedsProratedForOverageCycle)
												{
													// Example: 9000 full-cycle copies, a multiplier of
													// 1/3 and a ProratePercent of 0.5 give 1500. With a
													// multiplier of 1 or more, the multiplier is left
													// out.
													dCalc_ProratePercent = System.Math.Round((oMeterGroupBaseCycleCharge.FullCycleNonAdjustedCoveredCopies * dOverageCycleBalanceProratePercent) * oMeterGroupBaseCycleCharge.ProratePercent, 0);
												}
												else
												{
													dCalc_ProratePercent = System.Math.Round((oMeterGroupBaseCycleCharge.FullCycleNonAdjustedCoveredCopies * oMeterGroupBaseCycleCharge.ProratePercent), 0);
												}
											}

											// The prorated start and end copies replace the figure
											// when all meters are prorated and are added to it
											// otherwise.
											if (boolAllMetersProrated)
											{
												dCalc_ProratePercent = oMeterGroupBaseCycleCharge.ProratedStartCoveredCopiesAdjustment + oMeterGroupBaseCycleCharge.ProratedEndCoveredCopiesAdjustment;
											}
											else
											{
												dCalc_ProratePercent += oMeterGroupBaseCycleCharge.ProratedStartCoveredCopiesAdjustment + oMeterGroupBaseCycleCharge.ProratedEndCoveredCopiesAdjustment;
											}

											// On the last clean split of an accrual master cycle,
											// the target for the whole master cycle less what
											// earlier splits accrued replaces the computed copies
											// when they differ by under 5%. This keeps rounding
											// over the splits from drifting. Example: a target of
											// 3000 with 2010 accrued gives 990, which replaces a
											// computed 1000.
											if (iMode == DG.EA.EA.btAccrual && oMeterGroupBaseCycleCharge.SplitCycleCharge && oMeterGroupBaseCycleCharge.LastSplitCycleChargeForThisMasterCycle && oMeterGroupBaseCycleCharge.IsACleanSplitForThisMasterCycle)
											{
												oMeterGroupBaseCycleCharge.TargetAccruedCoveredCopiesForThisMasterCycle = System.Math.Round((oMeterGroupBaseCycleCharge.FullCycleNonAdjustedCoveredCopies + oMeterGroupBaseCycleCharge.FullCycleNonAdjustedStartCoveredCopies + oMeterGroupBaseCycleCharge.FullCycleNonAdjustedEndCoveredCopies) * dOverageCycleBalanceProratePercent, 0);

												double dDelta = oMeterGroupBaseCycleCharge.TargetAccruedCoveredCopiesForThisMasterCycle - oMeterGroupBaseCycleCharge.AccruedCoveredCopiesForThisMasterCycle;

												if (dCalc_ProratePercent != 0 && dDelta != dCalc_ProratePercent && System.Math.Abs((dDelta - dCalc_ProratePercent) / dCalc_ProratePercent) < .05)
												{
													dCalc_ProratePercent = dDelta;
												}
											}

										}
									}
								}

								// Unearned copies released by true-up entries of meters that
								// stopped earlier are added on top.
								if (iMode == DG.EA.EA.btAccrual && dAbsoluteDistributionOfBilledCoveredCopiesForHistoricalAccruals != 0)
								{
									dCalc_ProratePercent += dAbsoluteDistributionOfBilledCoveredCopiesForHistoricalAccruals;
								}

								// CoveredCopies is overwritten by each pairing, while
								// BilledCoveredCopies, NonAdjustedCoveredCopies and BaseAmount add
								// up across pairings of the same cycle.
								oMeterGroupBaseCycleCharge.CoveredCopies = (double)dCalc_ProratePercent;

								oMeterGroupBaseCycleCharge.NonAdjustedBilledCoveredCopies = System.Math.Round(oMeterGroupOverageCycle.NonAdjustedCoveredCopies * dOverageCycleBalanceProratePercent);
								oMeterGroupBaseCycleCharge.BilledCoveredCopies += (double)dCalc_ProratePercent;
								oMeterGroupBaseCycleCharge.NonAdjustedCoveredCopies += oMeterGroupOverageCycle.NonAdjustedCoveredCopies;

								oMeterGroupOverageCycle.BilledCoveredCopiesBalanceJustForThisCycle += (double)dCalc_ProratePercent;

								// The amount is copies times the cycle's rate, rounded to currency
								// and then to the group's base-amount digits.
								CalcRateWeightTEMP = RoundRate(Numeric.RoundCurrency(((double)dCalc_ProratePercent * oMeterGroupBaseCycleCharge.BaseRatePerCopy)), oBillingMG.RoundBaseAmountDigits);

								oMeterGroupBaseCycleCharge.BaseAmount += CalcRateWeightTEMP;

								// The distribution pool starts at the cycle's amount and copies.
								// Fixed shares are taken out of it, and the remaining count tracks
								// billable entries still waiting for a weighted or equal share.
								currency dChargeAmountDistributedForThisBaseCycleMETERS = (currency)0;
								currency dBaseAmountForTheMasterBaseCycle = CalcRateWeightTEMP;
								double dTotalBaseAmountDistributedForThisBaseCycleMETERS = 0;
								double dTotalBaseAmountForTheMasterBaseCycle = dCalc_ProratePercent;
								double dPercentageDistributed = 0;
								int iMetersRemainingToDistributeNonAbsoluteDistTo = oMeterGroupBaseCycleCharge.BillableMeterIndexes.Count;

								// Fixed shares are considered only for base cycles before the
								// contract's last base billing date, or when some meter needs a
								// true-up. Base true-ups keep the amounts set when their entry was
								// built. Accrual true-ups take the unearned balances of the
								// matched historical charge. They switch to the last historical
								// charge when the matched one reaches expiry, is not the last, and
								// ends on the same date. Other accrual meters billed into this
								// cycle reuse their historical charge starting on the same date.
								if ((iMode == DG.EA.EA.btBase && oMeterGroupBaseCycleCharge.BaseFromDate < oBillingContract.NonAdjustedBaseLastBillingDate) || dPerformHistoricalTrueUp)
								{
									for (int m = 0; m < oMeterGroupBaseCycleCharge.BillableMeterIndexes.Count; m++)
									{

										CoSCBillingMeterBaseCycleChargeMeter oBaseCyleChargeMeter = oMeterGroupBaseCycleCharge.MetersExt[oMeterGroupBaseCycleCharge.BillableMeterIndexes[m]];

										if (iMode == DG.EA.EA.btBase && oBaseCyleChargeMeter.PerformTrueUp)
										{

											oBaseCyleChargeMeter.DoAbsoluteDistribution = true;

										}
										else if (iMode == DG.EA.EA.btAccrual && oBaseCyleChargeMeter.PerformTrueUp)
										{

											oBaseCyleChargeMeter.DoAbsoluteDistribution = true;
											if (oBaseCyleChargeMeter.HistoricalBaseChargesIndex != Consts.INDEX_INVALID)
											{

												if (oBaseCyleChargeMeter.BillingMeter.HistoricalBaseCycleCharges[oBaseCyleChargeMeter.HistoricalBaseChargesIndex].BaseToDate >= oBillingContract.ExpDateEx && oBaseCyleChargeMeter.BillingMeter.HistoricalBaseCycleCharges.Count - 1 > oBaseCyleChargeMeter.HistoricalBaseChargesIndex && oBaseCyleChargeMeter.BillingMeter.HistoricalBaseCycleCharges[oBaseCyleChargeMeter.HistoricalBaseChargesIndex].BaseToDate == oBaseCyleChargeMeter.BillingMeter.HistoricalBaseCycleCharges[oBaseCyleChargeMeter.BillingMeter.HistoricalBaseCycleCharges.Count - 1].BaseToDate)
												{
													oBaseCyleChargeMeter.AbsoluteDistributionOfBaseAmount = (double)oBaseCyleChargeMeter.BillingMeter.HistoricalBaseCycleCharges[oBaseCyleChargeMeter.BillingMeter.HistoricalBaseCycleCharges.Count - 1].TempUnearnedBalance;
													oBaseCyleChargeMeter.AbsoluteDistributionOfBilledCoveredCopies = oBaseCyleChargeMeter.BillingMeter.HistoricalBaseCycleCharges[oBaseCyleChargeMeter.BillingMeter.HistoricalBaseCycleCharges.Count - 1].TempUnearnedCoveredCopiesBalance;
												}
												else
												{

													oBaseCyleChargeMeter.AbsoluteDistributionOfBaseAmount = (double)oBaseCyleChargeMeter.BillingMeter.HistoricalBaseCycleCharges[oBaseCyleChargeMeter.HistoricalBaseChargesIndex].TempUnearnedBalance;
													oBaseCyleChargeMeter.AbsoluteDistributionOfBilledCoveredCopies = oBaseCyleChargeMeter.BillingMeter.HistoricalBaseCycleCharges[oBaseCyleChargeMeter.HistoricalBaseChargesIndex].TempUnearnedCoveredCopiesBalance;
												}
											}



										}
										else if (iMode == DG.EA.EA.btAccrual && (oBaseCyleChargeMeter.BillingMeter.BillingEquipment.BaseBilledThruDate >= oMeterGroupBaseCycleCharge.BaseFromDate))
										{

											for (int q = 0; q < oBaseCyleChargeMeter.BillingMeter.HistoricalBaseCycleCharges.Count; q++)
											{
												CoSCBillingMeterBaseCycleCharge oHistoricalCharge = oBaseCyleChargeMeter.BillingMeter.HistoricalBaseCycleCharges[q];

												if (oHistoricalCharge.BaseFromDate == oMeterGroupBaseCycleCharge.BaseFromDate)
												{
													oBaseCyleChargeMeter.DoAbsoluteDistribution = true;
													oBaseCyleChargeMeter.AbsoluteDistributionOfBaseAmount = (double)oHistoricalCharge.DistBaseAmount;
													oBaseCyleChargeMeter.AbsoluteDistributionOfBilledCoveredCopies = oHistoricalCharge.DistBilledCoveredCopies;

													break;
												}
											}

										}

										// Fixed shares leave the pool. In base mode their weight
										// also leaves the total, so the remaining meters'
										// percentages add up to one.
										if (oBaseCyleChargeMeter.DoAbsoluteDistribution) //Absolute Distribution
										{
											dBaseAmountForTheMasterBaseCycle -= (currency)oBaseCyleChargeMeter.AbsoluteDistributionOfBaseAmount;
											dTotalBaseAmountForTheMasterBaseCycle -= oBaseCyleChargeMeter.AbsoluteDistributionOfBilledCoveredCopies;

											if (iMode == DG.EA.EA.btBase)
											{
												oMeterGroupBaseCycleCharge.TotalWeightedExpectedVolume -= oBaseCyleChargeMeter.WeightedExpectedVolume;
											}

											iMetersRemainingToDistributeNonAbsoluteDistTo -= 1;
										}

									}


								}


								// If every billable meter took a fixed share, the cycle's amount
								// and copies are cut to the sum of those shares. Example: 1000
								// copies for 12.00 against fixed shares of 950 copies and 11.40
								// leaves 50 and 0.60, so the cycle ends at 950 copies and 11.40.
								if (iMetersRemainingToDistributeNonAbsoluteDistTo == 0)
								{
									if (dBaseAmountForTheMasterBaseCycle != 0 || dTotalBaseAmountForTheMasterBaseCycle != 0)
									{
										CalcRateWeightTEMP -= dBaseAmountForTheMasterBaseCycle;
										dCalc_ProratePercent -= dTotalBaseAmountForTheMasterBaseCycle;
										oMeterGroupBaseCycleCharge.BilledCoveredCopies -= dTotalBaseAmountForTheMasterBaseCycle;
										oMeterGroupBaseCycleCharge.BaseAmount = CalcRateWeightTEMP;
									}
								}


								for (int m = 0; m < oMeterGroupBaseCycleCharge.BillableMeterIndexes.Count; m++)
								{

									CoSCBillingMeterBaseCycleChargeMeter oBaseCyleChargeMeter = oMeterGroupBaseCycleCharge.MetersExt[oMeterGroupBaseCycleCharge.BillableMeterIndexes[m]];

									currency dChargeAmountDistributedForThisBaseCycleMETER = 0;
									double dTotalBaseAmountDistributedForThisBaseCycleMETER = 0;
									dPercentageDistributed = 1;

									if (oBaseCyleChargeMeter.DoAbsoluteDistribution) //Absolute Distribution
									{
										dChargeAmountDistributedForThisBaseCycleMETER = (currency)oBaseCyleChargeMeter.AbsoluteDistributionOfBaseAmount;
										dTotalBaseAmountDistributedForThisBaseCycleMETER = oBaseCyleChargeMeter.AbsoluteDistributionOfBilledCoveredCopies;
										dPercentageDistributed = 0;
									}
									else
									{
										// With more than one meter left and some total weight,
										// each meter's share is its weight over the total, and
										// meters without positive weight get none. Otherwise the
										// pool is split equally. Example: a pool of 30.00 and 2500
										// copies with a weight of 600 out of 1000 gives 18.00 and
										// 1500 copies.
										if (oMeterGroupBaseCycleCharge.TotalWeightedExpectedVolume != 0 && iMetersRemainingToDistributeNonAbsoluteDistTo > 1)
										{
											if (oBaseCyleChargeMeter.WeightedExpectedVolume > 0)
											{
												dPercentageDistributed = oBaseCyleChargeMeter.WeightedExpectedVolume / oMeterGroupBaseCycleCharge.TotalWeightedExpectedVolume;
											}
											else
											{
												dPercentageDistributed = 0;
											}
										}
										else
										{
											dPercentageDistributed = (1 / (double)iMetersRemainingToDistributeNonAbsoluteDistTo);
										}

										dChargeAmountDistributedForThisBaseCycleMETER = RoundRate((currency)((double)dBaseAmountForTheMasterBaseCycle * dPercentageDistributed), 2);



										dTotalBaseAmountDistributedForThisBaseCycleMETER = System.Math.Round(dTotalBaseAmountForTheMasterBaseCycle * dPercentageDistributed, 0);
									}

									CoSCBillingMeterBaseCycleCharge oBaseCycleChargeMeter = null;

									// Looks for the meter's charge with the same start date.
									// Earlier charges move the meter's cursor past them, so later
									// cycles skip them.
									if (iMode == DG.EA.EA.btBase)
									{
										for (int n = oBaseCyleChargeMeter.BillingMeter.NextBillingCycleChargeIndexToCheck; n < oBaseCyleChargeMeter.BillingMeter.BaseCycleCharges.Count; n++)
										{
											if (oBaseCyleChargeMeter.BillingMeter.BaseCycleCharges[n].BaseFromDate == oMeterGroupBaseCycleCharge.BaseFromDate)
											{
												oBaseCycleChargeMeter = oBaseCyleChargeMeter.BillingMeter.BaseCycleCharges[n];
												break;
											}
											else if (oBaseCyleChargeMeter.BillingMeter.BaseCycleCharges[n].BaseFromDate < oMeterGroupBaseCycleCharge.BaseFromDate)
											{
												oBaseCyleChargeMeter.BillingMeter.NextBillingCycleChargeIndexToCheck = (n + 1);
											}
										}
									}
									else
									{
										for (int n = oBaseCyleChargeMeter.BillingMeter.NextAccrualCycleChargeIndexToCheck; n < oBaseCyleChargeMeter.BillingMeter.AccrualCycleCharges.Count; n++)
										{
											if (oBaseCyleChargeMeter.BillingMeter.AccrualCycleCharges[n].BaseFromDate == oMeterGroupBaseCycleCharge.BaseFromDate)
											{
												oBaseCycleChargeMeter = oBaseCyleChargeMeter.BillingMeter.AccrualCycleCharges[n];
												break;
											}
											else if (oBaseCyleChargeMeter.BillingMeter.AccrualCycleCharges[n].BaseFromDate < oMeterGroupBaseCycleCharge.BaseFromDate)
											{
												oBaseCyleChargeMeter.BillingMeter.NextAccrualCycleChargeIndexToCheck = (n + 1);
											}
										}
									}

									// A missing charge is created with the group cycle's detail
									// and start date. It is clipped to the meter's span between
									// MinStartDateEx and MaxEndDateEx. A pre-billed meter's charge
									// instead starts no earlier than MaxEndDateEx and ends no
									// later than the day after its billed-through date.
									if (oBaseCycleChargeMeter == null)
									{
										oBaseCycleChargeMeter = new CoSCBillingMeterBaseCycleCharge();
										oBaseCycleChargeMeter.CycleChargeDetailID = oMeterGroupBaseCycleCharge.CycleChargeDetailID;

										oBaseCycleChargeMeter.BaseFromDate = oMeterGroupBaseCycleCharge.BaseFromDate;

										if (oBaseCyleChargeMeter.BillingMeter.BillingEquipment.BaseBillingTypeID != DG.EA.ContractDetailBaseBillingType.P2PreBilled)
										{

											if (oBaseCycleChargeMeter.BaseFromDate < oBaseCyleChargeMeter.BillingMeter.BillingEquipment.MinStartDateEx)
											{
												oBaseCycleChargeMeter.BaseFromDate = oBaseCyleChargeMeter.BillingMeter.BillingEquipment.MinStartDateEx;
											}

											oBaseCycleChargeMeter.BaseToDate = oMeterGroupBaseCycleCharge.BaseToDate;

											if (oBaseCycleChargeMeter.BaseToDate > oBaseCyleChargeMeter.BillingMeter.BillingEquipment.MaxEndDateEx)
											{
												oBaseCycleChargeMeter.BaseToDate = oBaseCyleChargeMeter.BillingMeter.BillingEquipment.MaxEndDateEx;
											}
										}
										else
										{
											if (oBaseCycleChargeMeter.BaseFromDate < oBaseCyleChargeMeter.BillingMeter.BillingEquipment.MaxEndDateEx)
											{
												oBaseCycleChargeMeter.BaseFromDate = oBaseCyleChargeMeter.BillingMeter.BillingEquipment.MaxEndDateEx;
											}

											oBaseCycleChargeMeter.BaseToDate = oMeterGroupBaseCycleCharge.BaseToDate;

											if (oBaseCycleChargeMeter.BaseToDate > oBaseCyleChargeMeter.BillingMeter.BillingEquipment.BaseBilledThruDate.AddDays(1))
											{
												oBaseCycleChargeMeter.BaseToDate = oBaseCyleChargeMeter.BillingMeter.BillingEquipment.BaseBilledThruDate.AddDays(1);
											}
										}

										// In accrual mode, clipping can leave an empty range
										// ending at the meter's end for an entry that releases
										// exactly the meter's unearned copies. That charge takes
										// the accrual dates stored on the equipment when the
										// true-up entry was built.
										if (iMode == DG.EA.EA.btAccrual && oBaseCycleChargeMeter.BaseFromDate >= oBaseCycleChargeMeter.BaseToDate && oBaseCycleChargeMeter.BaseToDate == oBaseCyleChargeMeter.BillingMeter.BillingEquipment.MaxEndDateEx && oBaseCyleChargeMeter.BillingMeter.BillingEquipment.AccrualBaseFromDate < oBaseCyleChargeMeter.BillingMeter.BillingEquipment.BillEndDateEx && oBaseCyleChargeMeter.DoAbsoluteDistribution && oBaseCyleChargeMeter.AbsoluteDistributionOfBilledCoveredCopies == oBaseCyleChargeMeter.BillingMeter.UnearnedCoveredCopiesBalance)
										{
											oBaseCycleChargeMeter.BaseFromDate = oBaseCyleChargeMeter.BillingMeter.BillingEquipment.AccrualBaseFromDate;
											oBaseCycleChargeMeter.BaseToDate = oBaseCyleChargeMeter.BillingMeter.BillingEquipment.AccrualBaseToDate;
										}



										// In base mode the new charge joins the meter's base cycle
										// charges. It also joins the historical ones when the
										// meter is not yet billed through this cycle.
										if (iMode == DG.EA.EA.btBase)
										{
											oBaseCycleChargeMeter.Accrual = oBillingContract.Accrual;

											oBaseCyleChargeMeter.BillingMeter.BaseCycleCharges.Add(oBaseCycleChargeMeter);

											if (oBaseCyleChargeMeter.BillingMeter.BillingEquipment.BaseBilledThruDate < oMeterGroupBaseCycleCharge.BaseFromDate)
											{
												oBaseCyleChargeMeter.BillingMeter.HistoricalBaseCycleCharges.Add(oBaseCycleChargeMeter);
											}
										}
										else
										{
											oBaseCycleChargeMeter.Accrual = true;
											oBaseCyleChargeMeter.BillingMeter.AccrualCycleCharges.Add(oBaseCycleChargeMeter);
										}

									}





									oBaseCycleChargeMeter.DistBaseAmount = dChargeAmountDistributedForThisBaseCycleMETER;
									oBaseCycleChargeMeter.DistBilledCoveredCopies = dTotalBaseAmountDistributedForThisBaseCycleMETER;



									oBaseCycleChargeMeter.DistPercent = (double)dPercentageDistributed;

									dChargeAmountDistributedForThisBaseCycleMETERS += dChargeAmountDistributedForThisBaseCycleMETER;

									// In base mode, for meters not yet billed through this cycle
									// or pre-billed, the share becomes unearned and is snapshotted
									// on the charge. It counts toward billed copies only for
									// cycles ending by the contract's overage end, or when that
									// date is unset. Those copies are summed to update the group
									// afterwards.
									if (iMode == DG.EA.EA.btBase)
									{
										if (oBaseCyleChargeMeter.BillingMeter.BillingEquipment.BaseBilledThruDate < oMeterGroupBaseCycleCharge.BaseFromDate || oBaseCyleChargeMeter.BillingMeter.BillingEquipment.BaseBillingTypeID == DG.EA.ContractDetailBaseBillingType.P2PreBilled)
										{
											oBaseCyleChargeMeter.BillingMeter.TempUnearnedBalance += dChargeAmountDistributedForThisBaseCycleMETER;
											oBaseCyleChargeMeter.BillingMeter.TempUnearnedCoveredCopiesBalance += dTotalBaseAmountDistributedForThisBaseCycleMETER;

											oBaseCycleChargeMeter.TempUnearnedBalance = oBaseCyleChargeMeter.BillingMeter.TempUnearnedBalance;
											oBaseCycleChargeMeter.TempUnearnedCoveredCopiesBalance = oBaseCyleChargeMeter.BillingMeter.TempUnearnedCoveredCopiesBalance;

											if (oBaseCycleChargeMeter.BaseToDate <= oBillingContract.OverageToDate || oBillingContract.OverageToDate == Basic.DateNull)
											{
												oBaseCyleChargeMeter.BillingMeter.TempBilledCoveredCopiesBalance += dTotalBaseAmountDistributedForThisBaseCycleMETER;
												dChargeDC_TempBilledCoveredCopiesBalance += dTotalBaseAmountDistributedForThisBaseCycleMETER;
											}

										}



										oBaseCyleChargeMeter.BillingMeter.DistBaseAmount += dChargeAmountDistributedForThisBaseCycleMETER;
										oBaseCyleChargeMeter.BillingMeter.BillingEquipment.DistMGBaseAmount += dChargeAmountDistributedForThisBaseCycleMETER;

										oBaseCyleChargeMeter.BillingMeter.DistBilledCoveredCopies += dTotalBaseAmountDistributedForThisBaseCycleMETER;
									}
									else
									{
										// Accrual mode earns the share. It lowers the meter's
										// unearned balances and those recorded on every historical
										// charge from the matched one onward.
										oBaseCyleChargeMeter.BillingMeter.TempUnearnedBalance -= dChargeAmountDistributedForThisBaseCycleMETER;
										oBaseCyleChargeMeter.BillingMeter.TempUnearnedCoveredCopiesBalance -= dTotalBaseAmountDistributedForThisBaseCycleMETER;


										if (oBaseCyleChargeMeter.HistoricalBaseChargesIndex != Consts.INDEX_INVALID)
										{
											for (int p = oBaseCyleChargeMeter.HistoricalBaseChargesIndex; p < oBaseCyleChargeMeter.BillingMeter.HistoricalBaseCycleCharges.Count; p++)
											{
												CoSCBillingMeterBaseCycleCharge oHistoricalChargeBaseCharge = oBaseCyleChargeMeter.BillingMeter.HistoricalBaseCycleCharges[p];
												oHistoricalChargeBaseCharge.TempUnearnedBalance -= dChargeAmountDistributedForThisBaseCycleMETER;
												oHistoricalChargeBaseCharge.TempUnearnedCoveredCopiesBalance -= dTotalBaseAmountDistributedForThisBaseCycleMETER;

											}
										}

										oBaseCyleChargeMeter.BillingMeter.DistAccrualBaseAmount += dChargeAmountDistributedForThisBaseCycleMETER;
										oBaseCyleChargeMeter.BillingMeter.BillingEquipment.DistMGAccrualBaseAmount += dChargeAmountDistributedForThisBaseCycleMETER;

										oBaseCyleChargeMeter.BillingMeter.DistAccruedCoveredCopies += dTotalBaseAmountDistributedForThisBaseCycleMETER;
									}



									dTotalBaseAmountDistributedForThisBaseCycleMETERS += dTotalBaseAmountDistributedForThisBaseCycleMETER;


								}

								//WORKAROUND: Calculation for rounding difference
								if (CalcRateWeightTEMP != dChargeAmountDistributedForThisBaseCycleMETERS || (dCalc_ProratePercent != dTotalBaseAmountDistributedForThisBaseCycleMETERS))
								{
									// If the rounded shares do not add up to the cycle totals, the
									// difference goes to the largest-weight meter. Without one, a
									// copies difference throws, while an amount-only difference is
									// taken off the cycle's BaseAmount. Example: 10.00 split
									// equally over three meters gives 3.33 each and leaves 0.01.
									if (oMeterGroupBaseCycleCharge.IndexOfLargestExpectedVolumeMeter == Consts.INDEX_INVALID)
									{
										if (dCalc_ProratePercent != dTotalBaseAmountDistributedForThisBaseCycleMETERS)
										{
											throw new ApplicationException(Strings.StringGet(ME_NAME, "ContractNumber") + " " + oBillingContract.ContractNumber + ";  The IndexOfLargestExpectedVolumeMeter was not set and an adjustment needs to be made");
										}
										else
										{
											oMeterGroupBaseCycleCharge.BaseAmount -= (CalcRateWeightTEMP - dChargeAmountDistributedForThisBaseCycleMETERS);
										}
									}
									else
									{
										CoSCBillingMeterBaseCycleChargeMeter oBaseCycleChargeMeterTemp = oMeterGroupBaseCycleCharge.MetersExt[oMeterGroupBaseCycleCharge.IndexOfLargestExpectedVolumeMeter];
										CoSCBillingMeterBaseCycleCharge oBaseCycleChargeTemp = null;

										currency BaseAmountDiff = (CalcRateWeightTEMP - dChargeAmountDistributedForThisBaseCycleMETERS);
										double BilledCoveredCopiesDiff = (dCalc_ProratePercent - dTotalBaseAmountDistributedForThisBaseCycleMETERS);

										if (iMode == DG.EA.EA.btBase)
										{
											// In base mode the difference lands on the charge just
											// before the meter's true-up detail index when that is
											// set and the meter has more than one charge;
											// otherwise on its last charge.
											if (oBaseCycleChargeMeterTemp.BillingMeter.TrueUpBaseCycleChargeDetailIndex != Consts.INDEX_INVALID && oBaseCycleChargeMeterTemp.BillingMeter.BaseCycleCharges.Count > 1)
											{
												oBaseCycleChargeTemp = oBaseCycleChargeMeterTemp.BillingMeter.BaseCycleCharges[oBaseCycleChargeMeterTemp.BillingMeter.TrueUpBaseCycleChargeDetailIndex - 1];
											}
											else
											{
												oBaseCycleChargeTemp = oBaseCycleChargeMeterTemp.BillingMeter.BaseCycleCharges[oBaseCycleChargeMeterTemp.BillingMeter.BaseCycleCharges.Count - 1];
											}

											oBaseCycleChargeMeterTemp.BillingMeter.DistBaseAmount += BaseAmountDiff;
											oBaseCycleChargeMeterTemp.BillingMeter.BillingEquipment.DistMGBaseAmount += BaseAmountDiff;

											oBaseCycleChargeMeterTemp.BillingMeter.DistBilledCoveredCopies += BilledCoveredCopiesDiff;

											// For a meter not yet billed through this cycle, the
											// difference also goes to the unearned balances. For
											// cycles ending by the overage end, it goes to the
											// billed copies balances too.
											if (oBaseCycleChargeMeterTemp.BillingMeter.BillingEquipment.BaseBilledThruDate < oMeterGroupBaseCycleCharge.BaseFromDate)
											{
												oBaseCycleChargeMeterTemp.BillingMeter.TempUnearnedBalance += BaseAmountDiff;
												oBaseCycleChargeMeterTemp.BillingMeter.TempUnearnedCoveredCopiesBalance += BilledCoveredCopiesDiff;

												oBaseCycleChargeTemp.TempUnearnedBalance += BaseAmountDiff;
												oBaseCycleChargeTemp.TempUnearnedCoveredCopiesBalance += BilledCoveredCopiesDiff;


												if (oBaseCycleChargeTemp.BaseToDate <= oBillingContract.OverageToDate || oBillingContract.OverageToDate == Basic.DateNull)
												{
													oBaseCycleChargeMeterTemp.BillingMeter.TempBilledCoveredCopiesBalance += BilledCoveredCopiesDiff;
													dChargeDC_TempBilledCoveredCopiesBalance += BilledCoveredCopiesDiff;
												}
											}
										}
										else
										{
											// In accrual mode the difference lands on the meter's
											// last accrual charge and is earned out of its
											// unearned balances, as for a normal share.
											oBaseCycleChargeTemp = oBaseCycleChargeMeterTemp.BillingMeter.AccrualCycleCharges[oBaseCycleChargeMeterTemp.BillingMeter.AccrualCycleCharges.Count - 1];

											oBaseCycleChargeMeterTemp.BillingMeter.TempUnearnedBalance -= BaseAmountDiff;
											oBaseCycleChargeMeterTemp.BillingMeter.TempUnearnedCoveredCopiesBalance -= BilledCoveredCopiesDiff;

											if (oBaseCycleChargeMeterTemp.HistoricalBaseChargesIndex != Consts.INDEX_INVALID)
											{
												for (int p = oBaseCycleChargeMeterTemp.HistoricalBaseChargesIndex; p < oBaseCycleChargeMeterTemp.BillingMeter.HistoricalBaseCycleCharges.Count; p++)
												{
													CoSCBillingMeterBaseCycleCharge oHistoricalChargeBaseCharge = oBaseCycleChargeMeterTemp.BillingMeter.HistoricalBaseCycleCharges[p];
													oHistoricalChargeBaseCharge.TempUnearnedBalance -= BaseAmountDiff;
													oHistoricalChargeBaseCharge.TempUnearnedCoveredCopiesBalance -= BilledCoveredCopiesDiff;

												}
											}

											oBaseCycleChargeMeterTemp.BillingMeter.DistAccrualBaseAmount += BaseAmountDiff;

											oBaseCycleChargeMeterTemp.BillingMeter.DistAccruedCoveredCopies += BilledCoveredCopiesDiff;
										}

										oBaseCycleChargeTemp.DistBaseAmount += BaseAmountDiff;
										oBaseCycleChargeTemp.DistBilledCoveredCopies += BilledCoveredCopiesDiff;
									}
								}

								// The final cycle amount and copies roll up into the contract and
								// group totals for the mode.
								if (iMode == DG.EA.EA.btBase)
								{
									oBillingContract.MGBaseAmount += CalcRateWeightTEMP;


									// In preview, the amount is added to the first contract base
									// cycle charge overlapping this cycle. The group's cursor
									// moves past contract charges ending before this cycle, and
									// past the matched one when it ends with this cycle and within
									// the overage window.
									if (bPreviewMode)
									{
										for (int p = oBillingMG.NextBillingContractCycleChargeIndexToCheck; p < oBillingContract.BaseCycleCharges.Count; p++)
										{
											CoSCBillingContractBaseCycleCharge oContractCycleCharge = oBillingContract.BaseCycleCharges[p];

											if (oContractCycleCharge.BaseFromDate < oMeterGroupBaseCycleCharge.BaseToDate && oContractCycleCharge.BaseToDate > oMeterGroupBaseCycleCharge.BaseFromDate)
											{
												oContractCycleCharge.MGBaseAmount += CalcRateWeightTEMP;
												if (oContractCycleCharge.BaseToDate == oMeterGroupBaseCycleCharge.BaseToDate && oContractCycleCharge.BaseToDate <= oMeterGroupOverageCycle.OverageToDate)
												{
													oBillingMG.NextBillingContractCycleChargeIndexToCheck += 1;
												}
												break;
											}
											else if (oContractCycleCharge.BaseToDate <= oMeterGroupBaseCycleCharge.BaseFromDate)
											{
												oBillingMG.NextBillingContractCycleChargeIndexToCheck += 1;
											}
										}
									}


									oBillingMG.BaseAmount += CalcRateWeightTEMP;
									oBillingMG.BilledCoveredCopies += (double)dCalc_ProratePercent;
									// Billed copies counted toward the overage balance for this
									// cycle raise both the group's and the paired overage charge's
									// balances.
									if (dChargeDC_TempBilledCoveredCopiesBalance != 0)
									{
										oBillingMG.TempBilledCoveredCopiesBalance += dChargeDC_TempBilledCoveredCopiesBalance;
										oMeterGroupOverageCycle.TempBilledCoveredCopiesBalance += dChargeDC_TempBilledCoveredCopiesBalance;
									}
								}
								else
								{
									oBillingContract.AccrualMGBaseAmount += CalcRateWeightTEMP;


									// The accrual preview walks the contract's accrual cycle
									// charges in the same way to add the amount to the first
									// overlapping one.
									if (bPreviewMode)
									{

										for (int p = oBillingMG.NextAccrualContractCycleChargeIndexToCheck; p < oBillingContract.AccrualCycleCharges.Count; p++)
										{
											CoSCBillingContractBaseCycleCharge oContractCycleCharge = oBillingContract.AccrualCycleCharges[p];

											if (oContractCycleCharge.BaseFromDate < oMeterGroupBaseCycleCharge.BaseToDate && oContractCycleCharge.BaseToDate > oMeterGroupBaseCycleCharge.BaseFromDate)
											{
												oContractCycleCharge.MGBaseAmount += CalcRateWeightTEMP;
												if (oContractCycleCharge.BaseToDate == oMeterGroupBaseCycleCharge.BaseToDate)
												{
													oBillingMG.NextBillingContractCycleChargeIndexToCheck += 1;
												}
												break;
											}
											else if (oContractCycleCharge.BaseToDate <= oMeterGroupBaseCycleCharge.BaseFromDate)
											{
												oBillingMG.NextAccrualContractCycleChargeIndexToCheck += 1;
											}
										}
									}

									oBillingMG.AccrualBaseAmount += CalcRateWeightTEMP;
									oBillingMG.AccruedCoveredCopies += (double)dCalc_ProratePercent;

									// For a split that is not the last of its master cycle, the
									// copies accrued so far and the clean-split flag are copied to
									// the next accrual charge. This expects the next split to sit
									// at position j + 1.
									if (oMeterGroupBaseCycleCharge.SplitCycleCharge && !oMeterGroupBaseCycleCharge.LastSplitCycleChargeForThisMasterCycle)
									{
										oMeterGroupBaseCycleCharge.AccruedCoveredCopiesForThisMasterCycle += (double)dCalc_ProratePercent;
										oBillingMG.AccrualCycleCharges[j + 1].AccruedCoveredCopiesForThisMasterCycle = oMeterGroupBaseCycleCharge.AccruedCoveredCopiesForThisMasterCycle;
										oBillingMG.AccrualCycleCharges[j + 1].IsACleanSplitForThisMasterCycle = oMeterGroupBaseCycleCharge.IsACleanSplitForThisMasterCycle;
									}
								}
							}
						}

						oMeterGroupBaseCycleCharge = null;
					}
				}
			}
		}
	}
}
