/*
 * Builds queued service-contract accruals and then turns them into posted accruals.
 * SC_InsertAutoQAccruals loads the chosen contract IDs into a per-user temp table and runs
 * SC_Accruals. It accrues each returned contract through AccrueContract, which fills the
 * contract's distributions via SC_AccrualPopulateDistributions, and writes the results with
 * InsertQAccrual, one accrual per customer/bill-to batch or per ungrouped contract.
 * SC_PostQAccrualsToAccruals later walks the queued accruals, advances each contract's accrual
 * dates, runs SC_PostQAccrualToAccrual and removes the queued rows with DeleteQAccrual.
 * SC_DeleteAllQAccruals empties the whole queue instead.
 */
namespace DG.EA.BL
{
	internal class SCAccruals
	{
		private const string ME_NAME = "SCAccruals";

		/// <summary>
		/// Writes one queued accrual for the batch b and returns its new AccrualID. Rows go out
		/// parent first: the SCQAccruals header, then for each contract its SCQAccrualContracts
		/// row, its contract cycle charges, its included equipment and their charges, its billed
		/// meter groups with their charges and meters, and finally its base and lease
		/// distributions. All inserts run inside one named transaction that the finally block rolls
		/// back when the Rollback flag is still set, so a thrown insert error or a failed total
		/// check can undo the rows already written.
		/// </summary>
		private static int InsertQAccrual(CoSCQBilling b)
		{
			int accrualID = 0;
			DG.DB.currency aMOUNT_ME = 0m;
			bool Rollback = false;
			DG.DB.SQLStatement sQLStatement = null;
			try
			{
				// The header Total is summed before any row is written. Each base distribution
				// adds Amount minus DiscAmount and each lease distribution adds its Amount, across
				// all contracts. For example, base rows of 100 (discount 10) and 40 plus a lease
				// row of 50 give 100 − 10 + 40 + 50 = 180. These are the same distribution objects
				// later written to SCQAccrualBases and SCQAccrualLeases, so Total matches those
				// rows.
				for (int i = 0; i < b.Contracts.Count; i++)
				{
					for (int j = 0; j < b.Contracts[i].BaseDistributions.Count; j++)
					{
						aMOUNT_ME += (b.Contracts[i].BaseDistributions[j].Amount - b.Contracts[i].BaseDistributions[j].DiscAmount);
					}
					for (int k = 0; k < b.Contracts[i].LeaseDistributions.Count; k++)
					{
						aMOUNT_ME += b.Contracts[i].LeaseDistributions[k].Amount;
					}
				}
				// Rollback is passed by reference to BeginTrans and CommitTrans, and the finally
				// block calls RollbackTrans only when the flag is still true after the try.
				// Everything from the counter fetch to the last insert therefore belongs to this
				// one transaction.
				DG.DB.Connection.BeginTrans("InsertQAccrual", ref Rollback);
				// The new AccrualID comes from the SCQAccruals counter and keys every row written
				// below, including the rows in the grandchild tables.
				accrualID = DG.DB.Utils.Core.GetCounter("SCQAccruals", "AccrualID");
				// A single statement object is reused for every row; Reset names the target table
				// before each row's columns are added.
				sQLStatement = new DG.DB.SQLStatement();
				sQLStatement.Reset("SCQAccruals");
				sQLStatement.addInt("AccrualID", accrualID);
				sQLStatement.addInt("CustomerID", b.CustomerID);
				sQLStatement.addInt("BillToID", b.BillToID);
				sQLStatement.addString("Description", b.Description);
				sQLStatement.addCurrency("Total", aMOUNT_ME);
				// Every row written in this method stamps both CreatorID and UpdatorID with the
				// application user name.
				sQLStatement.addString("CreatorID", DG.Environment.Common.AppUserName);
				sQLStatement.addString("UpdatorID", DG.Environment.Common.AppUserName);
				DG.DB.Connection.ExecuteStatement(sQLStatement, DG.DB.SQLStatement.StatementType.INSERT);
				// Contracts are numbered by their 1-based list position (l + 1). That
				// ContractDetailID ties each child row back to its contract within this accrual,
				// so reordering Contracts renumbers the children.
				for (int l = 0; l < b.Contracts.Count; l++)
				{
					CoSCBillingContract coSCBillingContract = b.Contracts[l];
					sQLStatement.Reset("SCQAccrualContracts");
					sQLStatement.addInt("AccrualID", accrualID);
					sQLStatement.addInt("ContractDetailID", l + 1);
					sQLStatement.addInt("ContractID", coSCBillingContract.ContractID);
					// The contract-level period, non-adjusted schedule dates and cycle ID are
					// written only for contracts not billed for services. For BillForServices
					// contracts those columns are left out of the insert.
					if (!coSCBillingContract.BillForServices)
					{
						sQLStatement.addZNDateTime("BaseFromDate", coSCBillingContract.AccrualBaseFromDate);
						// Each stored to-date is one day before the in-memory end date, so a
						// period held as Jan 1 to Feb 1 is saved as Jan 1 to Jan 31. The same
						// AddDays(-1) is applied to every BaseToDate and BillBaseToDate below.
						sQLStatement.addZNDateTime("BaseToDate", coSCBillingContract.AccrualBaseToDate.AddDays(-1.0));
						sQLStatement.addZNDateTime("NonAdjustedBaseLastAccrualDate", coSCBillingContract.NonAdjustedBaseLastAccrualDate);
						sQLStatement.addZNDateTime("NonAdjustedBaseNextAccrualDate", coSCBillingContract.NonAdjustedBaseNextAccrualDate);
						sQLStatement.addZNDateTime("NonAdjustedBaseAccrualStartDate", coSCBillingContract.NonAdjustedBaseAccrualStartDate);
						sQLStatement.addZNInt("BaseAccrualCycleID", coSCBillingContract.BaseAccrualCycleID);
					}
					// The cycle count, the rate-summing flag and all accrual amounts are written
					// for every contract, whether or not it bills for services.
					sQLStatement.addInt("BaseCyclesAccrued", coSCBillingContract.BaseCyclesAccrued);
					sQLStatement.addBool("SumIndividualBaseRates", coSCBillingContract.SumIndividualBaseRates);
					sQLStatement.addCurrency("BaseAmount", coSCBillingContract.AccrualBaseAmount);
					sQLStatement.addCurrency("DiscAmount", coSCBillingContract.AccrualDiscAmount);
					sQLStatement.addCurrency("MGBaseAmount", coSCBillingContract.AccrualMGBaseAmount);
					sQLStatement.addCurrency("LeaseAmount", coSCBillingContract.AccrualLeaseAmount);
					sQLStatement.addCurrency("InterestAmount", coSCBillingContract.AccrualInterestAmount);
					sQLStatement.addCurrency("PrincipalAmount", coSCBillingContract.AccrualPrincipalAmount);
					sQLStatement.addCurrency("LeasePostTermAmount", coSCBillingContract.AccrualLeasePostTermAmount);
					sQLStatement.addInt("BranchID", coSCBillingContract.BranchID);
					sQLStatement.addInt("DivisionID", coSCBillingContract.DivisionID);
					sQLStatement.addInt("BalanceSheetGroupID", coSCBillingContract.BalanceSheetGroupID);
					sQLStatement.addZNInt("JobID", coSCBillingContract.JobID);
					sQLStatement.addZNInt("SalesRepID", coSCBillingContract.SalesRepID);
					sQLStatement.addDouble("AccumulatedCopies", coSCBillingContract.AccumulatedCopies);
					sQLStatement.addZNInt("ExtendedTypeID", coSCBillingContract.ExtendedTypeID);
					sQLStatement.addString("CreatorID", DG.Environment.Common.AppUserName);
					sQLStatement.addString("UpdatorID", DG.Environment.Common.AppUserName);
					DG.DB.Connection.ExecuteStatement(sQLStatement, DG.DB.SQLStatement.StatementType.INSERT);
					// Contract-level cycle charges; each row carries the contract's
					// ContractDetailID plus its own CycleChargeDetailID.
					for (int m = 0; m < coSCBillingContract.AccrualCycleCharges.Count; m++)
					{
						CoSCBillingContractBaseCycleCharge coSCBillingContractBaseCycleCharge = coSCBillingContract.AccrualCycleCharges[m];
						sQLStatement.Reset("SCQAccrualContractBaseCycleCharges");
						sQLStatement.addInt("AccrualID", accrualID);
						sQLStatement.addInt("ContractDetailID", l + 1);
						sQLStatement.addInt("CycleChargeDetailID", coSCBillingContractBaseCycleCharge.CycleChargeDetailID);
						sQLStatement.addCurrency("BaseAmount", coSCBillingContractBaseCycleCharge.BaseAmount);
						sQLStatement.addCurrency("NonAdjustedBaseAmount", coSCBillingContractBaseCycleCharge.NonAdjustedBaseAmount);
						sQLStatement.addDateTime("BaseFromDate", coSCBillingContractBaseCycleCharge.BaseFromDate);
						sQLStatement.addDateTime("BaseToDate", coSCBillingContractBaseCycleCharge.BaseToDate.AddDays(-1.0));
						// The rate period and its type are written only when the period is
						// non-zero and the non-adjusted amount is non-zero; otherwise both columns
						// are omitted from the insert. The equipment cycle charges below follow
						// the same rule.
						if (coSCBillingContractBaseCycleCharge.BaseRatePeriod != 0.0 && coSCBillingContractBaseCycleCharge.NonAdjustedBaseAmount != 0m)
						{
							sQLStatement.addDouble("BaseRatePeriod", coSCBillingContractBaseCycleCharge.BaseRatePeriod);
							sQLStatement.addInt("BaseRatePeriodType", (int)coSCBillingContractBaseCycleCharge.BaseRatePeriodType);
						}
						sQLStatement.addInt("CalculationFlag", coSCBillingContractBaseCycleCharge.CycleChargeCalculationFlag);
						sQLStatement.addDouble("AccumulatedCopies", coSCBillingContractBaseCycleCharge.AccumulatedCopiesEst);
						sQLStatement.addString("CreatorID", DG.Environment.Common.AppUserName);
						sQLStatement.addString("UpdatorID", DG.Environment.Common.AppUserName);
						coSCBillingContractBaseCycleCharge = null;
						DG.DB.Connection.ExecuteStatement(sQLStatement, DG.DB.SQLStatement.StatementType.INSERT);
					}
					// EquipmentDetailID is n + 1, the position in the full Equipments list, so
					// equipment skipped by IncludeEquipmentInAccrual leaves gaps in the numbering.
					for (int n = 0; n < coSCBillingContract.Equipments.Count; n++)
					{
						CoSCBillingEquipment coSCBillingEquipment = coSCBillingContract.Equipments[n];
						// Equipment that fails IncludeEquipmentInAccrual gets no row and no
						// cycle-charge rows, and this loop does not assign it an
						// EquipmentDetailID.
						if (coSCBillingEquipment.IncludeEquipmentInAccrual())
						{
							sQLStatement.Reset("SCQAccrualEquipments");
							sQLStatement.addInt("AccrualID", accrualID);
							sQLStatement.addInt("ContractDetailID", l + 1);
							sQLStatement.addInt("EquipmentDetailID", n + 1);
							// The number is stored back on the equipment object because meters
							// later read it through BillingEquipment.EquipmentDetailID. The
							// equipment loop must therefore run before the meter group loop of the
							// same contract.
							coSCBillingEquipment.EquipmentDetailID = n + 1;
							sQLStatement.addZNInt("EquipmentID", coSCBillingEquipment.EquipmentID);
							sQLStatement.addZNInt("ItemID", coSCBillingEquipment.ItemID);
							sQLStatement.addZNInt("LocationID", coSCBillingEquipment.LocationID);
							sQLStatement.addString("Description", coSCBillingEquipment.Description);
							sQLStatement.addDouble("SCContractDetailInstance", coSCBillingEquipment.SCContractDetailInstance);
							sQLStatement.addInt("SCContractDetailID", coSCBillingEquipment.SCContractDetailID);
							sQLStatement.addInt("ContractDetailTypeID", coSCBillingEquipment.ContractDetailTypeID);
							sQLStatement.addInt("DistCodeID", coSCBillingEquipment.BaseDistCodeID);
							sQLStatement.addDateTime("BaseFromDate", coSCBillingEquipment.AccrualBaseFromDate);
							sQLStatement.addDateTime("BaseToDate", coSCBillingEquipment.AccrualBaseToDate.AddDays(-1.0));
							// Bill period columns are written only when a bill-from date exists;
							// the bill to-date is shortened by a day like the other to-dates.
							if (coSCBillingEquipment.AccrualBillBaseFromDate != DG.DB.Utils.Basic.DateNull)
							{
								sQLStatement.addDateTime("BillBaseFromDate", coSCBillingEquipment.AccrualBillBaseFromDate);
								sQLStatement.addDateTime("BillBaseToDate", coSCBillingEquipment.AccrualBillBaseToDate.AddDays(-1.0));
							}
							// Only the equipment base amount passes through RoundCurrency before
							// it is stored; the other equipment amounts are stored as held.
							sQLStatement.addCurrency("BaseAmount", DG.Utils.Numeric.RoundCurrency(coSCBillingEquipment.AccrualBaseAmount));
							sQLStatement.addCurrency("LeaseAmount", coSCBillingEquipment.AccrualLeaseAmount);
							sQLStatement.addCurrency("InterestAmount", coSCBillingEquipment.AccrualInterestAmount);
							sQLStatement.addCurrency("PrincipalAmount", coSCBillingEquipment.AccrualPrincipalAmount);
							sQLStatement.addCurrency("LeasePostTermAmount", coSCBillingEquipment.AccrualLeasePostTermAmount);
							sQLStatement.addInt("BranchID", coSCBillingEquipment.BranchID);
							sQLStatement.addInt("DivisionID", coSCBillingEquipment.DivisionID);
							sQLStatement.addInt("BalanceSheetGroupID", coSCBillingEquipment.BalanceSheetGroupID);
							sQLStatement.addInt("BaseAccrualTypeID", coSCBillingEquipment.BaseBillingTypeID);
							sQLStatement.addString("CreatorID", DG.Environment.Common.AppUserName);
							sQLStatement.addString("UpdatorID", DG.Environment.Common.AppUserName);
							DG.DB.Connection.ExecuteStatement(sQLStatement, DG.DB.SQLStatement.StatementType.INSERT);
							// Equipment cycle charges reuse the contract and equipment detail
							// numbers so they join to the SCQAccrualEquipments row just written.
							// They exist only for included equipment.
							for (int iCharge = 0; iCharge < coSCBillingEquipment.AccrualCycleCharges.Count; iCharge++)
							{
								CoSCBillingEquipmentBaseCycleCharge coSCBillingEquipmentBaseCycleCharge = coSCBillingEquipment.AccrualCycleCharges[iCharge];
								sQLStatement.Reset("SCQAccrualEquipmentBaseCycleCharges");
								sQLStatement.addInt("AccrualID", accrualID);
								sQLStatement.addInt("ContractDetailID", l + 1);
								sQLStatement.addInt("EquipmentDetailID", n + 1);
								sQLStatement.addInt("CycleChargeDetailID", coSCBillingEquipmentBaseCycleCharge.CycleChargeDetailID);
								sQLStatement.addCurrency("BaseAmount", coSCBillingEquipmentBaseCycleCharge.BaseAmount);
								sQLStatement.addCurrency("NonAdjustedBaseAmount", coSCBillingEquipmentBaseCycleCharge.NonAdjustedBaseAmount);
								sQLStatement.addCurrency("LeaseAmount", coSCBillingEquipmentBaseCycleCharge.LeaseAmount);
								sQLStatement.addCurrency("InterestAmount", coSCBillingEquipmentBaseCycleCharge.InterestAmount);
								sQLStatement.addCurrency("PrincipalAmount", coSCBillingEquipmentBaseCycleCharge.PrincipalAmount);
								sQLStatement.addDateTime("BaseFromDate", coSCBillingEquipmentBaseCycleCharge.BaseFromDate);
								sQLStatement.addDateTime("BaseToDate", coSCBillingEquipmentBaseCycleCharge.BaseToDate.AddDays(-1.0));
								sQLStatement.addBool("Bill", coSCBillingEquipmentBaseCycleCharge.Bill);
								if (coSCBillingEquipmentBaseCycleCharge.BaseRatePeriod != 0.0 && coSCBillingEquipmentBaseCycleCharge.NonAdjustedBaseAmount != 0m)
								{
									sQLStatement.addDouble("BaseRatePeriod", coSCBillingEquipmentBaseCycleCharge.BaseRatePeriod);
									sQLStatement.addInt("BaseRatePeriodType", (int)coSCBillingEquipmentBaseCycleCharge.BaseRatePeriodType);
								}
								sQLStatement.addInt("CalculationFlag", coSCBillingEquipmentBaseCycleCharge.CycleChargeCalculationFlag);
								sQLStatement.addInt("DistCodeDetailTypeID", (int)coSCBillingEquipmentBaseCycleCharge.DistCodeDetailTypeID);
								sQLStatement.addString("CreatorID", DG.Environment.Common.AppUserName);
								sQLStatement.addString("UpdatorID", DG.Environment.Common.AppUserName);
								coSCBillingEquipmentBaseCycleCharge = null;
								DG.DB.Connection.ExecuteStatement(sQLStatement, DG.DB.SQLStatement.StatementType.INSERT);
							}
						}
						coSCBillingEquipment = null;
					}
					// Only meter groups with BillMeterGroupBaseAmount set are written.
					// MeterGroupDetailID is the 1-based position in MeterGroups, so skipped groups
					// leave gaps.
					for (int iGroup = 0; iGroup < coSCBillingContract.MeterGroups.Count; iGroup++)
					{
						CoSCBillingMeterGroup coSCBillingMeterGroup = coSCBillingContract.MeterGroups[iGroup];
						if (coSCBillingMeterGroup.BillMeterGroupBaseAmount)
						{
							sQLStatement.Reset("SCQAccrualMeterGroups");
							sQLStatement.addInt("AccrualID", accrualID);
							sQLStatement.addInt("ContractDetailID", l + 1);
							sQLStatement.addInt("MeterGroupDetailID", iGroup + 1);
							sQLStatement.addInt("ContractMeterGroupID", coSCBillingMeterGroup.ContractMeterGroupID);
							sQLStatement.addInt("DistCodeID", coSCBillingMeterGroup.BaseDistID);
							// Meter group rows take their period from the contract's accrual
							// dates, not from any group-level dates.
							sQLStatement.addDateTime("BaseFromDate", coSCBillingContract.AccrualBaseFromDate);
							sQLStatement.addDateTime("BaseToDate", coSCBillingContract.AccrualBaseToDate.AddDays(-1.0));
							sQLStatement.addCurrency("BaseAmount", coSCBillingMeterGroup.AccrualBaseAmount);
							sQLStatement.addInt("OverageTypeID", coSCBillingMeterGroup.OverageDistID);
							sQLStatement.addInt("OverageMethodID", coSCBillingMeterGroup.OverageMethodID);
							sQLStatement.addString("ContractMeterGroup", coSCBillingMeterGroup.ContractMeterGroup);
							sQLStatement.addString("ContractMeterGroupDescription", coSCBillingMeterGroup.Description);
							sQLStatement.addDouble("AccruedCoveredCopies", coSCBillingMeterGroup.AccruedCoveredCopies);
							sQLStatement.addString("CreatorID", DG.Environment.Common.AppUserName);
							sQLStatement.addString("UpdatorID", DG.Environment.Common.AppUserName);
							// Passing true makes ExecuteStatement return a value. That value is
							// used as AccrualMeterGroupID to link the group's cycle charges,
							// meters and meter charges, in place of the AccrualID/ContractDetailID
							// pair.
							int accrualMeterGroupID = DG.DB.Connection.ExecuteStatement(sQLStatement, DG.DB.SQLStatement.StatementType.INSERT, true);
							// Four running totals are checked after both loops: charge copies and
							// charge amounts summed over the group's cycle charges, and covered
							// copies and base amounts summed over its included meters.
							double groupChargeCopies = 0.0;
							DG.DB.currency groupChargeAmount = 0m;
							double meterCoveredCopies = 0.0;
							DG.DB.currency meterBaseAmount = 0m;
							for (int iGroupCharge = 0; iGroupCharge < coSCBillingMeterGroup.AccrualCycleCharges.Count; iGroupCharge++)
							{
								CoSCBillingMeterGroupBaseCycleCharge coSCBillingMeterGroupBaseCycleCharge = new CoSCBillingMeterGroupBaseCycleCharge();
								coSCBillingMeterGroupBaseCycleCharge = coSCBillingMeterGroup.AccrualCycleCharges[iGroupCharge];
								sQLStatement.Reset("SCQAccrualMeterGroupBaseCycleCharges");
								sQLStatement.addInt("AccrualID", accrualID);
								sQLStatement.addInt("ContractDetailID", l + 1);
								sQLStatement.addInt("AccrualMeterGroupID", accrualMeterGroupID);
								sQLStatement.addInt("CycleChargeDetailID", coSCBillingMeterGroupBaseCycleCharge.CycleChargeDetailID);
								sQLStatement.addDateTime("BaseFromDate", coSCBillingMeterGroupBaseCycleCharge.BaseFromDate);
								sQLStatement.addDateTime("BaseToDate", coSCBillingMeterGroupBaseCycleCharge.BaseToDate.AddDays(-1.0));
								sQLStatement.addDouble("AccruedCoveredCopies", coSCBillingMeterGroupBaseCycleCharge.BilledCoveredCopies);
								sQLStatement.addDouble("BilledCoveredCopies", coSCBillingMeterGroupBaseCycleCharge.BilledCoveredCopies);
								sQLStatement.addDouble("NonAdjustedBilledCoveredCopies", coSCBillingMeterGroupBaseCycleCharge.NonAdjustedBilledCoveredCopies);
								sQLStatement.addCurrency("BaseAmount", coSCBillingMeterGroupBaseCycleCharge.BaseAmount);
								sQLStatement.addDouble("BaseRatePerCopy", coSCBillingMeterGroupBaseCycleCharge.BaseRatePerCopy);
								sQLStatement.addString("CreatorID", DG.Environment.Common.AppUserName);
								sQLStatement.addString("UpdatorID", DG.Environment.Common.AppUserName);
								// The totals accumulate the same BilledCoveredCopies and
								// BaseAmount values that were just added to the row.
								groupChargeCopies += coSCBillingMeterGroupBaseCycleCharge.BilledCoveredCopies;
								groupChargeAmount += coSCBillingMeterGroupBaseCycleCharge.BaseAmount;
								coSCBillingMeterGroupBaseCycleCharge = null;
								DG.DB.Connection.ExecuteStatement(sQLStatement, DG.DB.SQLStatement.StatementType.INSERT);
							}
							// MeterDetailID counts only meters whose equipment is included, so
							// unlike the equipment numbers it runs 1, 2, 3 without gaps. A meter
							// skipped here adds nothing to meterCoveredCopies or meterBaseAmount.
							int meterDetailID = 0;
							for (int iMeter = 0; iMeter < coSCBillingMeterGroup.Meters.Count; iMeter++)
							{
								CoSCBillingMeter coSCBillingMeter = coSCBillingMeterGroup.Meters[iMeter];
								// This is the same IncludeEquipmentInAccrual test used in the
								// equipment loop, so every meter row written points at an
								// equipment row that was written and numbered above.
								if (coSCBillingMeter.BillingEquipment.IncludeEquipmentInAccrual())
								{
									meterDetailID++;
									sQLStatement.Reset("SCQAccrualMeters");
									sQLStatement.addInt("AccrualMeterGroupID", accrualMeterGroupID);
									sQLStatement.addInt("MeterDetailID", meterDetailID);
									sQLStatement.addInt("MeterID", coSCBillingMeter.MeterID);
									sQLStatement.addInt("EquipmentID", coSCBillingMeter.EquipmentID);
									sQLStatement.addInt("EquipmentDetailID", coSCBillingMeter.BillingEquipment.EquipmentDetailID);
									sQLStatement.addInt("SCContractDetailID", coSCBillingMeter.SCContractDetailID);
									sQLStatement.addDouble("DistAccruedCoveredCopies", coSCBillingMeter.DistAccruedCoveredCopies);
									sQLStatement.addCurrency("DistBaseAmount", coSCBillingMeter.DistAccrualBaseAmount);
									sQLStatement.addString("CreatorID", DG.Environment.Common.AppUserName);
									sQLStatement.addString("UpdatorID", DG.Environment.Common.AppUserName);
									// The returned AccrualMeterID links this meter's cycle charges
									// to the meter row.
									int accrualMeterID = DG.DB.Connection.ExecuteStatement(sQLStatement, DG.DB.SQLStatement.StatementType.INSERT, true);
									meterCoveredCopies += coSCBillingMeter.DistAccruedCoveredCopies;
									meterBaseAmount += coSCBillingMeter.DistAccrualBaseAmount;
									double meterChargeCopies = 0.0;
									DG.DB.currency meterChargeAmount = 0m;
									for (int iMeterCharge = 0; iMeterCharge < coSCBillingMeter.AccrualCycleCharges.Count; iMeterCharge++)
									{
										CoSCBillingMeterBaseCycleCharge coSCBillingMeterBaseCycleCharge = coSCBillingMeter.AccrualCycleCharges[iMeterCharge];
										sQLStatement.Reset("SCQAccrualMeterBaseCycleCharges");
										sQLStatement.addInt("AccrualMeterGroupID", accrualMeterGroupID);
										sQLStatement.addInt("MeterDetailID", meterDetailID);
										sQLStatement.addInt("AccrualMeterID", accrualMeterID);
										sQLStatement.addInt("CycleChargeDetailID", coSCBillingMeterBaseCycleCharge.CycleChargeDetailID);
										sQLStatement.addDouble("DistAccruedCoveredCopies", coSCBillingMeterBaseCycleCharge.DistBilledCoveredCopies);
										// DistPercent is cast to the currency type before it is
										// stored.
										sQLStatement.addCurrency("DistPercent", (DG.DB.currency)coSCBillingMeterBaseCycleCharge.DistPercent);
										sQLStatement.addCurrency("DistBaseAmount", coSCBillingMeterBaseCycleCharge.DistBaseAmount);
										sQLStatement.addDateTime("BaseFromDate", coSCBillingMeterBaseCycleCharge.BaseFromDate);
										sQLStatement.addDateTime("BaseToDate", coSCBillingMeterBaseCycleCharge.BaseToDate.AddDays(-1.0));
										sQLStatement.addString("CreatorID", DG.Environment.Common.AppUserName);
										sQLStatement.addString("UpdatorID", DG.Environment.Common.AppUserName);
										DG.DB.Connection.ExecuteStatement(sQLStatement, DG.DB.SQLStatement.StatementType.INSERT);
										meterChargeCopies += coSCBillingMeterBaseCycleCharge.DistBilledCoveredCopies;
										meterChargeAmount += coSCBillingMeterBaseCycleCharge.DistBaseAmount;
										coSCBillingMeterBaseCycleCharge = null;
									}
									// A meter's charges must add up exactly to the meter's
									// distributed copies and base amount. A mismatch throws
									// AssertionFailedException naming the contract, equipment and
									// meter type, and the transaction is then left to the finally
									// block. The comparisons use no tolerance: charges of 600 and
									// 400 copies pass only against exactly 1000.
									if (meterChargeCopies != coSCBillingMeter.DistAccruedCoveredCopies)
									{
										throw new DG.Exceptions.AssertionFailedException(coSCBillingContract.ContractNumber + " - " + coSCBillingMeter.BillingEquipment.EquipmentNumber + " - " + coSCBillingMeter.MeterType + ": Sum of meter accrued covered copies charges does not equal the meter accrued covered copies");
									}
									if (meterChargeAmount != coSCBillingMeter.DistAccrualBaseAmount)
									{
										throw new DG.Exceptions.AssertionFailedException(coSCBillingContract.ContractNumber + " - " + coSCBillingMeter.BillingEquipment.EquipmentNumber + " - " + coSCBillingMeter.MeterType + ": Sum of meter accrued base amount charges does not equal the meter accrued base amount");
									}
								}
								coSCBillingMeter = null;
							}
							// Group checks: the included meters' copies and amounts, and the
							// group's own charges' copies and amounts, must each equal the group's
							// AccruedCoveredCopies and AccrualBaseAmount. Any one mismatch throws
							// with the contract number and meter group.
							if (meterCoveredCopies != coSCBillingMeterGroup.AccruedCoveredCopies)
							{
								throw new DG.Exceptions.AssertionFailedException(coSCBillingContract.ContractNumber + " - " + coSCBillingMeterGroup.ContractMeterGroup + ": Sum of meter accrued covered copies does not equal the meter group accrued covered copies");
							}
							if (groupChargeCopies != coSCBillingMeterGroup.AccruedCoveredCopies)
							{
								throw new DG.Exceptions.AssertionFailedException(coSCBillingContract.ContractNumber + " - " + coSCBillingMeterGroup.ContractMeterGroup + ": Sum of meter group charges accrued covered copies does not equal the meter group accrued covered copies");
							}
							if (meterBaseAmount != coSCBillingMeterGroup.AccrualBaseAmount)
							{
								throw new DG.Exceptions.AssertionFailedException(coSCBillingContract.ContractNumber + " - " + coSCBillingMeterGroup.ContractMeterGroup + ": Sum of meter accrued base amount does not equal the meter group accrued base amount");
							}
							if (groupChargeAmount != coSCBillingMeterGroup.AccrualBaseAmount)
							{
								throw new DG.Exceptions.AssertionFailedException(coSCBillingContract.ContractNumber + " - " + coSCBillingMeterGroup.ContractMeterGroup + ": Sum of meter group charges accrued base amount does not equal the meter group accrued base amount");
							}
						}
						coSCBillingMeterGroup = null;
					}
					// Base distributions become SCQAccrualBases rows numbered 1-based within each
					// contract. Their Amount and DiscAmount are the values already summed into the
					// header Total.
					for (int iBase = 0; iBase < coSCBillingContract.BaseDistributions.Count; iBase++)
					{
						CoSCBillingDistribution coSCBillingDistribution = coSCBillingContract.BaseDistributions[iBase];
						sQLStatement.Reset("SCQAccrualBases");
						sQLStatement.addInt("AccrualID", accrualID);
						sQLStatement.addInt("ContractDetailID", l + 1);
						sQLStatement.addInt("DetailID", iBase + 1);
						sQLStatement.addInt("BillingGLID", coSCBillingDistribution.BillingGLID);
						sQLStatement.addZNInt("BillingDeptID", coSCBillingDistribution.BillingDeptID);
						sQLStatement.addZNInt("BillingDiscGLID", coSCBillingDistribution.BillingDiscGLID);
						sQLStatement.addInt("AccrualGLID", coSCBillingDistribution.AccrualGLID);
						sQLStatement.addZNInt("AccrualDeptID", coSCBillingDistribution.AccrualDeptID);
						sQLStatement.addZNInt("AccrualDiscGLID", coSCBillingDistribution.AccrualDiscGLID);
						sQLStatement.addDouble("Distribution", coSCBillingDistribution.Distribution);
						sQLStatement.addInt("DistCodeID", coSCBillingDistribution.DistCodeID);
						sQLStatement.addInt("BaseLevel", coSCBillingDistribution.BaseLevel);
						sQLStatement.addInt("BranchID", coSCBillingDistribution.BranchID);
						sQLStatement.addInt("DivisionID", coSCBillingDistribution.DivisionID);
						sQLStatement.addInt("BalanceSheetGroupID", coSCBillingDistribution.BalanceSheetGroupID);
						sQLStatement.addCurrency("Amount", coSCBillingDistribution.Amount);
						sQLStatement.addCurrency("DiscAmount", coSCBillingDistribution.DiscAmount);
						sQLStatement.addString("CreatorID", DG.Environment.Common.AppUserName);
						sQLStatement.addString("UpdatorID", DG.Environment.Common.AppUserName);
						DG.DB.Connection.ExecuteStatement(sQLStatement, DG.DB.SQLStatement.StatementType.INSERT);
						coSCBillingDistribution = null;
					}
					// Lease distributions become SCQAccrualLeases rows. Only their Amount feeds
					// the header total, with no discount taken off.
					for (int iLease = 0; iLease < coSCBillingContract.LeaseDistributions.Count; iLease++)
					{
						CoSCBillingDistribution leaseDistribution = coSCBillingContract.LeaseDistributions[iLease];
						sQLStatement.Reset("SCQAccrualLeases");
						sQLStatement.addInt("AccrualID", accrualID);
						sQLStatement.addInt("ContractDetailID", l + 1);
						sQLStatement.addInt("DetailID", iLease + 1);
						sQLStatement.addInt("BillingGLID", leaseDistribution.BillingGLID);
						sQLStatement.addZNInt("BillingDeptID", leaseDistribution.BillingDeptID);
						sQLStatement.addInt("AccrualGLID", leaseDistribution.AccrualGLID);
						sQLStatement.addZNInt("AccrualDeptID", leaseDistribution.AccrualDeptID);
						sQLStatement.addCurrency("Amount", leaseDistribution.Amount);
						sQLStatement.addInt("BranchID", leaseDistribution.BranchID);
						sQLStatement.addInt("DivisionID", leaseDistribution.DivisionID);
						sQLStatement.addInt("BalanceSheetGroupID", leaseDistribution.BalanceSheetGroupID);
						sQLStatement.addDouble("Distribution", leaseDistribution.Distribution);
						sQLStatement.addZNInt("DistCodeID", leaseDistribution.DistCodeID);
						sQLStatement.addInt("DistCodeDetailTypeID", (int)leaseDistribution.DistCodeDetailTypeID);
						sQLStatement.addString("CreatorID", DG.Environment.Common.AppUserName);
						sQLStatement.addString("UpdatorID", DG.Environment.Common.AppUserName);
						DG.DB.Connection.ExecuteStatement(sQLStatement, DG.DB.SQLStatement.StatementType.INSERT);
						leaseDistribution = null;
					}
					coSCBillingContract = null;
				}
				sQLStatement = null;
				// The commit is reached only after every contract and every total check has
				// passed, and the AccrualID is returned only on that path.
				DG.DB.Connection.CommitTrans("InsertQAccrual", ref Rollback);
				return accrualID;
			}
			finally
			{
				if (Rollback)
				{
					DG.DB.Connection.RollbackTrans("InsertQAccrual", Rollback);
				}
			}
		}

		private static void DeleteQAccrual(int lAccrualID)
		{
			bool Rollback = false;
			try
			{
				DG.DB.Connection.BeginTrans("DeleteQAccrual", ref Rollback);
				DG.DB.SQLString sQLString = new DG.DB.SQLString();
				sQLString.Append("DELETE SCQAccrualMeterBaseCycleCharges WHERE AccrualMeterGroupID IN (SELECT AccrualMeterGroupID FROM SCQAccrualMeterGroups WHERE AccrualID = [@AccrualID]) ");
				sQLString.Append("DELETE SCQAccrualMeters WHERE AccrualMeterGroupID IN (SELECT AccrualMeterGroupID FROM SCQAccrualMeterGroups WHERE AccrualID = [@AccrualID]) ");
				sQLString.Append("DELETE SCQAccrualMeterGroupBaseCycleCharges WHERE AccrualID = [@AccrualID]");
				sQLString.Append("DELETE SCQAccrualMeterGroups WHERE AccrualID = [@AccrualID]");
				sQLString.Append("DELETE SCQAccrualEquipmentBaseCycleCharges WHERE AccrualID = [@AccrualID]");
				sQLString.Append("DELETE SCQAccrualEquipments WHERE AccrualID = [@AccrualID]");
				sQLString.Append("DELETE SCQAccrualLeases WHERE AccrualID = [@AccrualID]");
				sQLString.Append("DELETE SCQAccrualBases WHERE AccrualID = [@AccrualID]");
				sQLString.Append("DELETE SCQAccrualContractBaseCycleCharges WHERE AccrualID = [@AccrualID]");
				sQLString.Append("DELETE SCQAccrualContracts WHERE AccrualID = [@AccrualID]");
				sQLString.Append("DELETE SCQAccruals WHERE AccrualID = [@AccrualID]");
				sQLString.addInt("@AccrualID", lAccrualID);
				DG.DB.Connection.ExecuteSQLString(sQLString);
				DG.DB.Connection.CommitTrans("DeleteQAccrual", ref Rollback);
			}
			finally
			{
				if (Rollback)
				{
					DG.DB.Connection.RollbackTrans("DeleteQAccrual", Rollback);
				}
			}
		}

		/// <summary>
		/// Accrues one contract from the current record of rs as of dt through
		/// SCBillings.SC_AccrueContract. Distributions are built only when the contract has an
		/// accrual base from-date or is billed for services. The caller makes a matching test
		/// before queuing the contract.
		/// </summary>
		private static CoSCBillingContract AccrueContract(DG.DB.Results rs, System.DateTime dt)
		{
			CoSCBillingContract coSCBillingContract = SCBillings.SC_AccrueContract(rs, dt);
			if (coSCBillingContract.AccrualBaseFromDate != DG.DB.Utils.Basic.DateNull || coSCBillingContract.BillForServices)
			{
				SC_AccrualPopulateDistributions(coSCBillingContract);
			}
			return coSCBillingContract;
		}

		/// <summary>
		/// Returns the first lease distribution group of the contract that matches base level,
		/// distribution code, branch, division and detail type, or appends and returns a new group
		/// with those values. BalanceSheetGroupID is not part of the match and is set only on
		/// creation, so a later caller with a different balance sheet group adds to the existing
		/// group, which keeps its original value.
		/// </summary>
		private static CoSCBillingDistributionGroup FindOrCreateLeaseDistributionGroup(CoSCBillingContract oAccrualContract, int iBaseLevel, int iDistCodeID, int iBranchID, int iDivisionID, int iBalanceSheetGroupID, CoSCContractBaseDistributionDetail.enumDistCodeDetailType iDistCodeDetailTypeID)
		{
			CoSCBillingDistributionGroup coSCBillingDistributionGroup = null;
			for (int i = 0; i < oAccrualContract.LeaseDistributionGroups.Count; i++)
			{
				CoSCBillingDistributionGroup candidateGroup = oAccrualContract.LeaseDistributionGroups[i];
				if (candidateGroup.BaseLevel == iBaseLevel && iDistCodeID == candidateGroup.BaseDistributionCodeID && iBranchID == candidateGroup.BranchID && iDivisionID == candidateGroup.DivisionID && iDistCodeDetailTypeID == candidateGroup.DistCodeDetailTypeID)
				{
					coSCBillingDistributionGroup = candidateGroup;
					break;
				}
				candidateGroup = null;
			}
			if (coSCBillingDistributionGroup == null)
			{
				coSCBillingDistributionGroup = new CoSCBillingDistributionGroup();
				coSCBillingDistributionGroup.BranchID = iBranchID;
				coSCBillingDistributionGroup.DivisionID = iDivisionID;
				coSCBillingDistributionGroup.BalanceSheetGroupID = iBalanceSheetGroupID;
				coSCBillingDistributionGroup.BaseDistributionCodeID = iDistCodeID;
				coSCBillingDistributionGroup.BaseLevel = iBaseLevel;
				coSCBillingDistributionGroup.DistCodeDetailTypeID = iDistCodeDetailTypeID;
				oAccrualContract.LeaseDistributionGroups.Add(coSCBillingDistributionGroup);
			}
			return coSCBillingDistributionGroup;
		}

		/// <summary>
		/// Collects a contract's accrued amounts into distribution groups, then flattens the
		/// groups' distributions into BaseDistributions and LeaseDistributions, adding each amount
		/// to TotalOfAllDistributions. Groups are built per equipment (base level 2 and lease
		/// groups), once for the whole contract (level 1) and per billed meter group (level 3).
		/// Each group that has no distributions yet is then populated and copied out. Results are
		/// appended to the contract's existing lists and total.
		/// </summary>
		public static void SC_AccrualPopulateDistributions(CoSCBillingContract oAccrualContract)
		{
			CoSCBillingEquipment coSCBillingEquipment = null;
			CoSCBillingMeterGroup coSCBillingMeterGroup = null;
			CoSCBillingDistributionGroup coSCBillingDistributionGroup = null;
			CoSCBillingDistributionGroup candidateGroup = null;
			// Branch and division of the meter currently being grouped.
			int iBranchID = DG.DB.Utils.Basic.IDNull;
			int iDivisionID = DG.DB.Utils.Basic.IDNull;
			// The per-equipment pass runs when individual base rates are summed or the contract
			// has ExtendedTypeID 5. The second condition lets lease grouping happen on contracts
			// that do not sum individual rates.
			if (oAccrualContract.SumIndividualBaseRates || oAccrualContract.ExtendedTypeID == 5)
			{
				for (int i = 0; i < oAccrualContract.Equipments.Count; i++)
				{
					coSCBillingEquipment = oAccrualContract.Equipments[i];
					coSCBillingDistributionGroup = null;
					// With individual rates, each equipment whose ContractDetailTypeID is not 2
					// adds its AccrualBaseAmount to the level-2 group that matches its
					// distribution code, branch and division, creating that group on first use.
					// Two pieces of equipment on code 7, branch 1, division 1 with 50 and 30 end
					// up in one group of 80.
					if (oAccrualContract.SumIndividualBaseRates && coSCBillingEquipment.ContractDetailTypeID != 2)
					{
						for (int j = 0; j < oAccrualContract.BaseDistributionGroups.Count; j++)
						{
							if (oAccrualContract.BaseDistributionGroups[j].BaseLevel == 2 && coSCBillingEquipment.BaseDistCodeID == oAccrualContract.BaseDistributionGroups[j].BaseDistributionCodeID && coSCBillingEquipment.BranchID == oAccrualContract.BaseDistributionGroups[j].BranchID && coSCBillingEquipment.DivisionID == oAccrualContract.BaseDistributionGroups[j].DivisionID)
							{
								coSCBillingDistributionGroup = oAccrualContract.BaseDistributionGroups[j];
								break;
							}
						}
						if (coSCBillingDistributionGroup == null)
						{
							coSCBillingDistributionGroup = new CoSCBillingDistributionGroup();
							coSCBillingDistributionGroup.BranchID = coSCBillingEquipment.BranchID;
							coSCBillingDistributionGroup.DivisionID = coSCBillingEquipment.DivisionID;
							coSCBillingDistributionGroup.BalanceSheetGroupID = coSCBillingEquipment.BalanceSheetGroupID;
							coSCBillingDistributionGroup.BaseDistributionCodeID = coSCBillingEquipment.BaseDistCodeID;
							coSCBillingDistributionGroup.BaseLevel = 2;
							oAccrualContract.BaseDistributionGroups.Add(coSCBillingDistributionGroup);
						}
						coSCBillingDistributionGroup.Amount += coSCBillingEquipment.AccrualBaseAmount;
					}
					// Lease grouping covers only equipment with ContractDetailTypeID 2 and a
					// non-zero lease, interest, principal or post-term amount. Each of its cycle
					// charges is routed by the charge's own DistCodeDetailTypeID.
					if (coSCBillingEquipment.AccrualLeaseAmount != 0m || coSCBillingEquipment.AccrualInterestAmount != 0m || coSCBillingEquipment.AccrualPrincipalAmount != 0m || coSCBillingEquipment.AccrualLeasePostTermAmount != 0m)
					{
						if (coSCBillingEquipment.ContractDetailTypeID == 2)
						{
							coSCBillingDistributionGroup = null;
							for (int k = 0; k < coSCBillingEquipment.AccrualCycleCharges.Count; k++)
							{
								CoSCBillingEquipmentBaseCycleCharge coSCBillingEquipmentBaseCycleCharge = coSCBillingEquipment.AccrualCycleCharges[k];
								// A lease charge adds its LeaseAmount to the enLease group.
								if (coSCBillingEquipmentBaseCycleCharge.DistCodeDetailTypeID == CoSCContractBaseDistributionDetail.enumDistCodeDetailType.enLease)
								{
									coSCBillingDistributionGroup = FindOrCreateLeaseDistributionGroup(oAccrualContract, 2, coSCBillingEquipment.BaseDistCodeID, coSCBillingEquipment.BranchID, coSCBillingEquipment.DivisionID, coSCBillingEquipment.BalanceSheetGroupID, CoSCContractBaseDistributionDetail.enumDistCodeDetailType.enLease);
									coSCBillingDistributionGroup.Amount += coSCBillingEquipmentBaseCycleCharge.LeaseAmount;
								}
								else if (coSCBillingEquipmentBaseCycleCharge.DistCodeDetailTypeID == CoSCContractBaseDistributionDetail.enumDistCodeDetailType.enInterestPrincipal)
								{
									// An interest-and-principal charge is split: PrincipalAmount
									// goes to an enPrincipal group and InterestAmount to an
									// enInterest group, each only when non-zero. A charge of 70
									// principal and 30 interest adds 70 to one group and 30 to the
									// other; a charge with 0 interest creates no interest group.
									if (coSCBillingEquipmentBaseCycleCharge.PrincipalAmount != 0m)
									{
										coSCBillingDistributionGroup = FindOrCreateLeaseDistributionGroup(oAccrualContract, 2, coSCBillingEquipment.BaseDistCodeID, coSCBillingEquipment.BranchID, coSCBillingEquipment.DivisionID, coSCBillingEquipment.BalanceSheetGroupID, CoSCContractBaseDistributionDetail.enumDistCodeDetailType.enPrincipal);
										coSCBillingDistributionGroup.Amount += coSCBillingEquipmentBaseCycleCharge.PrincipalAmount;
									}
									if (coSCBillingEquipmentBaseCycleCharge.InterestAmount != 0m)
									{
										coSCBillingDistributionGroup = FindOrCreateLeaseDistributionGroup(oAccrualContract, 2, coSCBillingEquipment.BaseDistCodeID, coSCBillingEquipment.BranchID, coSCBillingEquipment.DivisionID, coSCBillingEquipment.BalanceSheetGroupID, CoSCContractBaseDistributionDetail.enumDistCodeDetailType.enInterest);
										coSCBillingDistributionGroup.Amount += coSCBillingEquipmentBaseCycleCharge.InterestAmount;
									}
								}
								else if (coSCBillingEquipmentBaseCycleCharge.DistCodeDetailTypeID == CoSCContractBaseDistributionDetail.enumDistCodeDetailType.enLeasePostTerm)
								{
									// A post-term charge also adds its LeaseAmount, but into a
									// separate enLeasePostTerm group. Charges of any other detail
									// type add nothing.
									coSCBillingDistributionGroup = FindOrCreateLeaseDistributionGroup(oAccrualContract, 2, coSCBillingEquipment.BaseDistCodeID, coSCBillingEquipment.BranchID, coSCBillingEquipment.DivisionID, coSCBillingEquipment.BalanceSheetGroupID, CoSCContractBaseDistributionDetail.enumDistCodeDetailType.enLeasePostTerm);
									coSCBillingDistributionGroup.Amount += coSCBillingEquipmentBaseCycleCharge.LeaseAmount;
								}
								coSCBillingEquipmentBaseCycleCharge = null;
							}
						}
					}
					coSCBillingEquipment = null;
				}
			}
			// Without individual rates, an accruing contract gets one new level-1 group carrying
			// the contract's whole base and discount amounts. No search for an existing group is
			// made.
			if (!oAccrualContract.SumIndividualBaseRates && oAccrualContract.Accrual)
			{
				coSCBillingDistributionGroup = new CoSCBillingDistributionGroup();
				coSCBillingDistributionGroup.BranchID = oAccrualContract.BranchID;
				coSCBillingDistributionGroup.DivisionID = oAccrualContract.DivisionID;
				coSCBillingDistributionGroup.BalanceSheetGroupID = oAccrualContract.BalanceSheetGroupID;
				coSCBillingDistributionGroup.BaseDistributionCodeID = oAccrualContract.BaseDistCodeID;
				coSCBillingDistributionGroup.BaseLevel = 1;
				coSCBillingDistributionGroup.Amount = oAccrualContract.AccrualBaseAmount;
				coSCBillingDistributionGroup.DiscAmount = oAccrualContract.AccrualDiscAmount;
				coSCBillingDistributionGroup.Accrual = oAccrualContract.Accrual;
				oAccrualContract.BaseDistributionGroups.Add(coSCBillingDistributionGroup);
			}


			// Each meter of a group that bills its base amount adds DistAccrualBaseAmount to a
			// level-3 group. The group is keyed by the meter group's BillingMeterGroupID, its
			// BaseDistID and the branch and division of the meter's equipment, so one meter group
			// spreads over several groups when its meters sit in different branches.
			for (int l = 0; l < oAccrualContract.MeterGroups.Count; l++)
			{
				coSCBillingMeterGroup = oAccrualContract.MeterGroups[l];
				coSCBillingDistributionGroup = null;
				if (coSCBillingMeterGroup.BillMeterGroupBaseAmount)
				{
					for (int m = 0; m < coSCBillingMeterGroup.Meters.Count; m++)
					{
						CoSCBillingMeter coSCBillingMeter = coSCBillingMeterGroup.Meters[m];
						iBranchID = coSCBillingMeter.BillingEquipment.BranchID;
						iDivisionID = coSCBillingMeter.BillingEquipment.DivisionID;
						coSCBillingDistributionGroup = null;
						for (int n = 0; n < oAccrualContract.BaseDistributionGroups.Count; n++)
						{
							candidateGroup = oAccrualContract.BaseDistributionGroups[n];
							if (candidateGroup.BaseLevel == 3 && candidateGroup.BaseLevelRecordID == coSCBillingMeterGroup.BillingMeterGroupID && coSCBillingMeterGroup.BaseDistID == candidateGroup.BaseDistributionCodeID && iBranchID == candidateGroup.BranchID && iDivisionID == candidateGroup.DivisionID)
							{
								coSCBillingDistributionGroup = candidateGroup;
								break;
							}
						}
						if (coSCBillingDistributionGroup == null)
						{
							coSCBillingDistributionGroup = new CoSCBillingDistributionGroup();
							coSCBillingDistributionGroup.BranchID = iBranchID;
							coSCBillingDistributionGroup.DivisionID = iDivisionID;
							coSCBillingDistributionGroup.BalanceSheetGroupID = coSCBillingMeter.BillingEquipment.BalanceSheetGroupID;
							coSCBillingDistributionGroup.BaseDistributionCodeID = coSCBillingMeterGroup.BaseDistID;
							coSCBillingDistributionGroup.BaseLevel = 3;
							coSCBillingDistributionGroup.BaseLevelRecordID = coSCBillingMeterGroup.BillingMeterGroupID;
							oAccrualContract.BaseDistributionGroups.Add(coSCBillingDistributionGroup);
						}
						coSCBillingDistributionGroup.Amount += coSCBillingMeter.DistAccrualBaseAmount;
					}
				}
				coSCBillingMeterGroup = null;
			}
			// Groups that already have distributions are skipped. When a group is populated, every
			// later group with the same distribution code is populated too, with this group's
			// Distributions passed as the second argument, and is then skipped when the loop
			// reaches it. For groups A (code 7), B (code 9) and C (code 7), A is populated and C
			// is populated from A's list, then B on its own.
			for (int iGroup = 0; iGroup < oAccrualContract.BaseDistributionGroups.Count; iGroup++)
			{
				coSCBillingDistributionGroup = oAccrualContract.BaseDistributionGroups[iGroup];
				if (coSCBillingDistributionGroup.Distributions.Count == 0)
				{
					coSCBillingDistributionGroup.PopulateBaseDistributions(oAccrualContract);
					for (int iNext = iGroup + 1; iNext < oAccrualContract.BaseDistributionGroups.Count; iNext++)
					{
						if (oAccrualContract.BaseDistributionGroups[iNext].BaseDistributionCodeID == coSCBillingDistributionGroup.BaseDistributionCodeID)
						{
							oAccrualContract.BaseDistributionGroups[iNext].PopulateBaseDistributions(oAccrualContract, coSCBillingDistributionGroup.Distributions);
						}
					}
				}
			}
			// Each group's distributions are copied into new CoSCBillingDistribution objects
			// appended to BaseDistributions. The copies carry only the fields set here, and every
			// Amount is added to TotalOfAllDistributions.
			for (int iGroup = 0; iGroup < oAccrualContract.BaseDistributionGroups.Count; iGroup++)
			{
				coSCBillingDistributionGroup = oAccrualContract.BaseDistributionGroups[iGroup];
				for (int iDist = 0; iDist < coSCBillingDistributionGroup.Distributions.Count; iDist++)
				{
					CoSCBillingDistribution coSCBillingDistribution = new CoSCBillingDistribution();
					CoSCBillingDistribution sourceDistribution = coSCBillingDistributionGroup.Distributions[iDist];
					coSCBillingDistribution.BillingGLID = sourceDistribution.BillingGLID;
					coSCBillingDistribution.BillingDeptID = sourceDistribution.BillingDeptID;
					coSCBillingDistribution.BillingDiscGLID = sourceDistribution.BillingDiscGLID;
					coSCBillingDistribution.AccrualGLID = sourceDistribution.AccrualGLID;
					coSCBillingDistribution.AccrualDeptID = sourceDistribution.AccrualDeptID;
					coSCBillingDistribution.AccrualDiscGLID = sourceDistribution.AccrualDiscGLID;
					coSCBillingDistribution.Distribution = sourceDistribution.Distribution;
					coSCBillingDistribution.DiscGLID = sourceDistribution.DiscGLID;
					coSCBillingDistribution.DistCodeID = sourceDistribution.DistCodeID;
					coSCBillingDistribution.BaseLevel = sourceDistribution.BaseLevel;
					coSCBillingDistribution.BranchID = sourceDistribution.BranchID;
					coSCBillingDistribution.DivisionID = sourceDistribution.DivisionID;
					coSCBillingDistribution.BalanceSheetGroupID = sourceDistribution.BalanceSheetGroupID;
					coSCBillingDistribution.Amount = sourceDistribution.Amount;
					coSCBillingDistribution.DiscAmount = sourceDistribution.DiscAmount;
					oAccrualContract.BaseDistributions.Add(coSCBillingDistribution);
					oAccrualContract.TotalOfAllDistributions += coSCBillingDistribution.Amount;
					coSCBillingDistribution = null;
					sourceDistribution = null;
				}
				coSCBillingDistributionGroup = null;
			}
			// Lease groups are populated and flattened only for ExtendedTypeID 5. Here matching
			// also requires the same DistCodeDetailTypeID, so principal and interest groups on one
			// code are populated separately. The first group of a code is populated with null as
			// the second argument.
			if (oAccrualContract.ExtendedTypeID == 5)
			{
				for (int iGroup = 0; iGroup < oAccrualContract.LeaseDistributionGroups.Count; iGroup++)
				{
					coSCBillingDistributionGroup = oAccrualContract.LeaseDistributionGroups[iGroup];
					if (coSCBillingDistributionGroup.Distributions.Count == 0)
					{
						coSCBillingDistributionGroup.PopulateBaseDistributions(oAccrualContract, null);
						for (int iNext = iGroup + 1; iNext < oAccrualContract.LeaseDistributionGroups.Count; iNext++)
						{
							if (oAccrualContract.LeaseDistributionGroups[iNext].BaseDistributionCodeID == coSCBillingDistributionGroup.BaseDistributionCodeID && oAccrualContract.LeaseDistributionGroups[iNext].DistCodeDetailTypeID == coSCBillingDistributionGroup.DistCodeDetailTypeID)
							{
								oAccrualContract.LeaseDistributionGroups[iNext].PopulateBaseDistributions(oAccrualContract, coSCBillingDistributionGroup.Distributions);
							}
						}
					}
				}
				// Lease copies also carry GLID, DeptID and DistCodeDetailTypeID, and their Amount
				// is added to the same TotalOfAllDistributions as the base rows.
				for (int iGroup = 0; iGroup < oAccrualContract.LeaseDistributionGroups.Count; iGroup++)
				{
					coSCBillingDistributionGroup = oAccrualContract.LeaseDistributionGroups[iGroup];
					for (int iDist = 0; iDist < coSCBillingDistributionGroup.Distributions.Count; iDist++)
					{
						CoSCBillingDistribution leaseDistribution = new CoSCBillingDistribution();
						CoSCBillingDistribution sourceLeaseDistribution = coSCBillingDistributionGroup.Distributions[iDist];
						leaseDistribution.GLID = sourceLeaseDistribution.GLID;
						leaseDistribution.DeptID = sourceLeaseDistribution.DeptID;
						leaseDistribution.BillingGLID = sourceLeaseDistribution.BillingGLID;
						leaseDistribution.BillingDeptID = sourceLeaseDistribution.BillingDeptID;
						leaseDistribution.AccrualGLID = sourceLeaseDistribution.AccrualGLID;
						leaseDistribution.AccrualDeptID = sourceLeaseDistribution.AccrualDeptID;
						leaseDistribution.Distribution = sourceLeaseDistribution.Distribution;
						leaseDistribution.DiscGLID = sourceLeaseDistribution.DiscGLID;
						leaseDistribution.DistCodeID = sourceLeaseDistribution.DistCodeID;
						leaseDistribution.BaseLevel = sourceLeaseDistribution.BaseLevel;
						leaseDistribution.BranchID = sourceLeaseDistribution.BranchID;
						leaseDistribution.DivisionID = sourceLeaseDistribution.DivisionID;
						leaseDistribution.BalanceSheetGroupID = sourceLeaseDistribution.BalanceSheetGroupID;
						leaseDistribution.Amount = sourceLeaseDistribution.Amount;
						leaseDistribution.DiscAmount = sourceLeaseDistribution.DiscAmount;
						leaseDistribution.DistCodeDetailTypeID = sourceLeaseDistribution.DistCodeDetailTypeID;
						oAccrualContract.LeaseDistributions.Add(leaseDistribution);
						oAccrualContract.TotalOfAllDistributions += leaseDistribution.Amount;
						leaseDistribution = null;
						sourceLeaseDistribution = null;
					}
					coSCBillingDistributionGroup = null;
				}
			}
		}

		/// <summary>
		/// Queues accruals as of dtAccrual for the given contract IDs and returns how many
		/// SCQAccruals headers were written; an empty list returns 0 at once. Contracts come back
		/// from SC_Accruals. Those with GroupInvoices set are collected per run of identical
		/// bill-to and customer IDs and written together, while the rest are written as one accrual
		/// per contract. Each InsertQAccrual call begins and commits its own named transaction.
		/// </summary>
		public static int SC_InsertAutoQAccruals(System.DateTime dtAccrual, System.Collections.Generic.List<int> colContractIDs)
		{
			int insertedCount = 0;
			DG.DB.Results rs = null;
			DG.DB.Command command = null;
			CoSCBillingContract coSCBillingContract = null;
			CoSCBillingContracts coSCBillingContracts = new CoSCBillingContracts();
			CoSCBillingContracts groupedContracts = new CoSCBillingContracts();
			string sQLString = string.Empty;
			int accrualCount = 0;
			int timeoutSeconds = 0;
			bool timeoutChanged = false;
			if (colContractIDs.Count == 0)
			{
				return insertedCount;
			}
			// The BillingTimeout registry value is multiplied by 60, so it is read as minutes, and
			// only a result above 240 seconds changes the command timeout. A value of 10 gives 600
			// seconds and is applied; a value of 3 gives 180 and is ignored. The success path and
			// the inner catch set the timeout back to 240, not to any earlier value.
			timeoutSeconds = System.Convert.ToInt32(DG.DB.Utils.Core.GetRegValueEZ(DG.DB.Utils.Core.REG_SUBKEY_ENUM.ACCRUAL_PAGE, "BillingTimeout"));
			timeoutSeconds *= 60;
			if (timeoutSeconds > 240)
			{
				timeoutChanged = true;
				DG.DB.Connection.SetCommandTimeout(timeoutSeconds);
			}


			// The batch starts with null bill-to and customer IDs, so the first record normally
			// takes the change branch below, which sets them.
			CoSCQBilling coSCQBilling = new CoSCQBilling();
			coSCQBilling.BillToID = DG.DB.Utils.Basic.IDNull;
			coSCQBilling.CustomerID = DG.DB.Utils.Basic.IDNull;
			coSCQBilling.Description = "";
			coSCQBilling.GLID = DG.DB.Utils.Basic.IDNull;
			string tempTableName = string.Empty;
			string tempTableSQL = string.Empty;
			// The ## prefix makes a SQL Server global temporary table. Its name joins the
			// application user and the company database with spaces removed, so different users or
			// companies use different tables.
			tempTableName = ("##SCQAccrualsContractIDs_" + DG.DB.Utils.Basic.PrepareStringSQL(DG.Environment.Common.AppUserName.Trim()) + "_" + DG.DB.Utils.Basic.PrepareStringSQL(DG.Environment.Common.CompanyDatabase.Trim())).Replace(" ", "");
			tempTableSQL = "[" + tempTableName + "]";
			int contractID = DG.DB.Utils.Basic.IDNull;
			int lastContractID = DG.DB.Utils.Basic.IDNull;
			string contractNumber = "";
			string lastContractNumber = "";
			try
			{
				// Any table of that name left from an earlier run is dropped first, so CREATE
				// TABLE does not fail on it.
				sQLString = "IF EXISTS(SELECT name FROM tempdb..sysobjects WHERE  name = N'" + tempTableName + "' AND type = 'U') DROP TABLE " + tempTableSQL;
				DG.DB.Connection.Execute(sQLString);
				try
				{
					sQLString = "CREATE TABLE " + tempTableSQL + " (ContractID INTEGER NOT NULL)";
					DG.DB.Connection.Execute(sQLString);
					sQLString = "INSERT INTO " + tempTableSQL + " (ContractID) Values(";
					// Each contract ID is inserted with its own INSERT statement.
					for (int i = 0; i < colContractIDs.Count; i++)
					{
						DG.DB.Connection.Execute(sQLString + colContractIDs[i].ToString() + ")");
					}
					command = new DG.DB.Command();
					// SC_Accruals receives the accrual date and the bracketed temp table name, and
					// the records it returns drive the loop.
					command.SetProcedure("SC_Accruals", 2);
					command.AddDate("@vd_Date", dtAccrual);
					command.AddString("@vs_TempTable", tempTableSQL, 255);
					if (DG.DB.Connection.ExecuteCommandWithRs(command, out rs))
					{
						// The body runs once before HasMoreRecords is first checked.
						// contractNumber and lastContractNumber feed the message built in the
						// outer catch.
						do
						{
							contractID = rs.FieldValueInt("ContractID");
							contractNumber = rs.FieldValueString("ContractNumber");
							// When the bill-to or customer ID differs from the previous record,
							// the grouped contracts collected so far are written as one accrual
							// under the old IDs. The new IDs are then taken and the group is
							// cleared. Only consecutive records merge, so for records A, A, B, A
							// the grouped contracts give three accruals: two for A and one for B.
							if (coSCQBilling.BillToID != rs.FieldValueInt("BillToID") || coSCQBilling.CustomerID != rs.FieldValueInt("CustomerID"))
							{
								if (groupedContracts.Count != 0)
								{
									coSCQBilling.Contracts = groupedContracts;
									InsertQAccrual(coSCQBilling);
									accrualCount++;
								}
								coSCQBilling.BillToID = rs.FieldValueInt("BillToID");
								coSCQBilling.CustomerID = rs.FieldValueInt("CustomerID");
								groupedContracts.Clear();
							}
							// A contract with no accrual base from-date that is not billed for
							// services is accrued but never queued.
							coSCBillingContract = AccrueContract(rs, dtAccrual);
							if (!DG.DB.Utils.Basic.IsDateNull(coSCBillingContract.AccrualBaseFromDate) || coSCBillingContract.BillForServices)
							{
								// An ungrouped contract is written at once as its own accrual
								// under the current record's bill-to and customer IDs, even while
								// grouped contracts of the same pair are still waiting; those
								// follow in a later accrual.
								if (rs.FieldValueBool("GroupInvoices"))
								{
									groupedContracts.Add(coSCBillingContract);
								}
								else
								{
									coSCBillingContracts.Add(coSCBillingContract);
									coSCQBilling.Contracts = coSCBillingContracts;
									InsertQAccrual(coSCQBilling);
									accrualCount++;
									coSCBillingContracts.Clear();
								}
							}
							coSCBillingContract = null;
							lastContractID = contractID;
							lastContractNumber = contractNumber;
							rs.MoveNext();
						}
						while (rs.HasMoreRecords());
					}
					DG.DB.Connection.CloseResults(rs);
					command = null;
					// The last run of grouped contracts is written only after the records are
					// exhausted and closed.
					if (groupedContracts.Count != 0)
					{
						coSCQBilling.Contracts = groupedContracts;
						InsertQAccrual(coSCQBilling);
						accrualCount++;
					}
					insertedCount = accrualCount;
					if (timeoutChanged)
					{
						DG.DB.Connection.SetCommandTimeout(240);
					}
					// On success the temp table is dropped before the count is returned.
					sQLString = "IF EXISTS(SELECT name FROM tempdb..sysobjects WHERE  name = N'" + tempTableName + "' AND type = 'U') DROP TABLE " + tempTableSQL;
					DG.DB.Connection.Execute(sQLString);
					return insertedCount;
				}
				catch (System.Exception ex)
				{
					// On any failure the timeout is reset and the exception is reissued through
					// ReissuedException. The outer catch then wraps it in an ApplicationException
					// naming the contract being processed and the last one finished.
					if (timeoutChanged)
					{
						DG.DB.Connection.SetCommandTimeout(240);
					}
					throw DG.Exceptions.Utils.ReissuedException(ex);
				}
			}
			catch (System.Exception ex)
			{
				throw new System.ApplicationException("On Error Resume Next not handled properly: " + ex.Message + System.Environment.NewLine + System.Environment.NewLine + "Contract being processed: " + contractNumber + "; Last Contract Processed: " + lastContractNumber);
			}
		}


		private static int PostQAccrualToAccrual(int lAccrualID, int iCustomerID, string sDescription, System.DateTime dt, int lDatePeriod, int lperiod, ref string strBatch)
		{
			int result = 0;
			bool Rollback = false;
			DG.DB.Results rs = null;
			DG.DB.Command command = null;
			System.DateTime startDate = DG.DB.Utils.Basic.DateNull;
			int monthOffset = 0;
			CoSCBillingCycle coSCBillingCycle = null;
			DG.DB.SQLStatement sQLStatement = null;
			DG.DB.SQLString sQLString = null;
			try
			{
				DG.DB.Connection.BeginTrans("PostQAccrualToAccrual", ref Rollback);
				sQLString = new DG.DB.SQLString();
				// Reads each contract's current accrual schedule together with the period and
				// cycles accrued stored on its queued contract row.
				sQLString.Append(" SELECT c.ContractID,  c.BaseNextAccrualDate,  c.BaseLastAccrualDate,  c.BaseAccrualCycleID,  c.BaseAccrualStartDate,  c.BaseAccruedThruDate, bc.BaseCyclesAccrued,  bc.BaseFromDate,  bc.BaseToDate  FROM SCContracts c INNER JOIN SCQAccrualContracts bc ON bc.ContractID = c.ContractID  WHERE bc.AccrualID = [@AccrualID]");
				sQLString.addInt("@AccrualID", lAccrualID);
				if (DG.DB.Connection.GetNestedResults(sQLString.getSQLString(), out rs))
				{
					sQLStatement = new DG.DB.SQLStatement();
					while (rs.HasMoreRecords())
					{
						sQLStatement.Reset("SCContracts");
						bool modified = false;
						// Contracts whose queued row lacks a from-date or a to-date are left
						// unchanged; an update is issued only when both exist.
						if (!DG.DB.Utils.Basic.IsDateNull(rs.NZFieldValueDateTime("BaseFromDate")) && !DG.DB.Utils.Basic.IsDateNull(rs.NZFieldValueDateTime("BaseToDate")))
						{
							int cyclesAccrued = rs.FieldValueInt("BaseCyclesAccrued");
							// With an accrual cycle, the new dates are counted in cycles from a
							// start date plus a month offset.
							if (rs.NZFieldValueInt("BaseAccrualCycleID") != DG.DB.Utils.Basic.IDNull)
							{
								coSCBillingCycle = new CoSCBillingCycle();
								coSCBillingCycle.Load(rs.FieldValueInt("BaseAccrualCycleID"));
								startDate = rs.NZFieldValueDateTime("BaseAccrualStartDate");
								// The offset is 0 and the start is the last accrual date when the
								// contract has no start date but has an accrued-through date, or
								// when the cycle's Days is non-zero. Otherwise a missing start
								// date is taken from the last accrual date and saved as
								// BaseAccrualStartDate, and the offset is MonthDiff from the start
								// to the last accrual date.
								if ((startDate == DG.DB.Utils.Basic.DateNull && rs.NZFieldValueDateTime("BaseAccruedThruDate") != DG.DB.Utils.Basic.DateNull) || coSCBillingCycle.Days != 0)
								{
									monthOffset = 0;
									startDate = rs.NZFieldValueDateTime("BaseLastAccrualDate");
								}
								else
								{
									if (startDate == DG.DB.Utils.Basic.DateNull)
									{
										startDate = rs.NZFieldValueDateTime("BaseLastAccrualDate");
										sQLStatement.addZNDate("BaseAccrualStartDate", startDate);
									}
									monthOffset = DG.Utils.DateUtils.MonthDiff(startDate, rs.FieldValueDateTime("BaseLastAccrualDate"));
								}
								// The last and next dates are AddMonthlyCycleCount results for the
								// cycles accrued and for one more. With an offset of 3 and
								// BaseCyclesAccrued of 1, last = AddMonthlyCycleCount(start, 3, 1)
								// and next = AddMonthlyCycleCount(start, 3, 2).
								sQLStatement.addDate("BaseLastAccrualDate", coSCBillingCycle.AddMonthlyCycleCount(startDate, monthOffset, cyclesAccrued));
								sQLStatement.addDate("BaseNextAccrualDate", coSCBillingCycle.AddMonthlyCycleCount(startDate, monthOffset, cyclesAccrued + 1));
								coSCBillingCycle = null;
							}
							else
							{
								// Without a cycle ID, the last accrual date is written as the null
								// date and the next date is left as it is.
								sQLStatement.addZNDate("BaseLastAccrualDate", DG.DB.Utils.Basic.DateNull);
							}
							// Every updated contract also has AccrualAccountsLock set to true.
							sQLStatement.addBool("AccrualAccountsLock", true);
							sQLStatement.Where.Append("ContractID = [@ContractID]");
							sQLStatement.Where.addInt("@ContractID", rs.FieldValueInt("ContractID"));
							modified = true;
						}
						if (modified)
						{
							DG.DB.Connection.ExecuteStatement(sQLStatement, DG.DB.SQLStatement.StatementType.MODIFY);
						}
						rs.MoveNext();
					}
				}
				DG.DB.Connection.CloseResults(rs);
				sQLStatement = null;
				sQLString = null;
				command = new DG.DB.Command();
				command.SetProcedure("SC_PostQAccrualToAccrual", 8);
				command.AddString("@vs_UserID", DG.Environment.Common.AppUserName, 8);
				command.AddID("@vi_AccrualID", lAccrualID);
				// The accrual number comes from the accrual page registry counter with the
				// argument "A". The transaction type is fixed at 39, and the user ID parameter is
				// limited to 8 characters.
				command.AddString("@vs_AccrualNumber", DG.DB.Utils.Core.GetRegCounterEZ(DG.DB.Utils.Core.REG_SUBKEY_ENUM.ACCRUAL_PAGE, "A"), 15);
				command.AddDate("@vd_Date", dt);
				command.AddInt("@vi_DatePeriod", lDatePeriod);
				command.AddInt("@vi_Period", lperiod);
				command.AddString("@vs_Batch", strBatch, 15);
				command.AddID("@ri_AccrualID", 0, DG.DB.Command.ParameterDirection.OUTPUT);
				command.AddID("@vi_CustomerID", iCustomerID);
				command.AddString("@vs_Description", sDescription, 255);
				command.AddID("@vi_TransactionTypeID", 39);
				DG.DB.Connection.ExecuteCommand(command);
				result = command.ParameterID("@ri_AccrualID");
				command = null;
				// The queued rows are removed while this method's transaction is still open,
				// before its commit; DeleteQAccrual begins its own named transaction for that.
				DeleteQAccrual(lAccrualID);
				DG.DB.Connection.CommitTrans("PostQAccrualToAccrual", ref Rollback);
			}
			finally
			{
				if (Rollback)
				{
					DG.DB.Connection.RollbackTrans("PostQAccrualToAccrual", Rollback);
				}
			}
			return result;
		}

		/// <summary>
		/// Posts every queued accrual in AccrualID order with the same date, periods and batch, and
		/// returns how many were posted. Each posting removes its own queued rows. An exception
		/// from a posting ends the loop, and the accruals after it are not posted.
		/// </summary>
		public static int SC_PostQAccrualsToAccruals(System.DateTime dt, int lDatePeriod, int lperiod, ref string strBatch)
		{
			DG.DB.Results rsNested = null;
			int count = 0;
			if (DG.DB.Connection.GetNestedResults("SELECT AccrualID, CustomerID, Description FROM SCQAccruals ORDER BY AccrualID", out rsNested))
			{
				// The body runs once before HasMoreRecords is first checked.
				do
				{
					PostQAccrualToAccrual(rsNested.FieldValueInt("AccrualID"), rsNested.FieldValueInt("CustomerID"), rsNested.FieldValueString("Description"), dt, lDatePeriod, lperiod, ref strBatch);
					count++;
					rsNested.MoveNext();
				}
				while (rsNested.HasMoreRecords());
			}
			DG.DB.Connection.CloseResults(rsNested);
			return count;
		}

		/// <summary>
		/// Empties every queued-accrual table in one transaction, child tables before parents. The
		/// order matches DeleteQAccrual, but no AccrualID filter is applied.
		/// </summary>
		public static void SC_DeleteAllQAccruals()
		{
			bool Rollback = false;
			try
			{
				DG.DB.Connection.BeginTrans("SC_DeleteAllQAccruals", ref Rollback);
				DG.DB.SQLString sQLString2 = new DG.DB.SQLString();
				sQLString2.Append("DELETE SCQAccrualMeterBaseCycleCharges ");
				sQLString2.Append("DELETE SCQAccrualMeters ");
				sQLString2.Append("DELETE SCQAccrualMeterGroupBaseCycleCharges ");
				sQLString2.Append("DELETE SCQAccrualMeterGroups ");
				sQLString2.Append("DELETE SCQAccrualEquipmentBaseCycleCharges ");
				sQLString2.Append("DELETE SCQAccrualEquipments ");
				sQLString2.Append("DELETE SCQAccrualLeases ");
				sQLString2.Append("DELETE SCQAccrualBases ");
				sQLString2.Append("DELETE SCQAccrualContractBaseCycleCharges ");
				sQLString2.Append("DELETE SCQAccrualContracts ");
				sQLString2.Append("DELETE SCQAccruals ");
				DG.DB.Connection.ExecuteSQLString(sQLString2);
				sQLString2 = null;
				DG.DB.Connection.CommitTrans("SC_DeleteAllQAccruals", ref Rollback);
			}
			finally
			{
				if (Rollback)
				{
					DG.DB.Connection.RollbackTrans("SC_DeleteAllQAccruals", Rollback);
				}
			}
		}
	}
}
