/*
 * Turns one contract row of a billing or accrual run into a fully loaded CoSCBillingContract and
 * runs the calculation on it. BillOrAccrueContract first copies the contract-level fields from the
 * caller's row, choosing the fields by iMode (1 reads billing-only fields, 2 reads accrual-only
 * fields). It then asks SC_BillOrAccrueContract_PopulateCycles for the base, overage and accrual
 * cycles. When base or overage work remains, it reads a multi-result stored procedure in a fixed
 * order to attach rate schedules, misc charges, equipment, meter groups, meters, historical cycles
 * and overage minimums. Finally it hands the contract and the cycle collections to the Phase1
 * calculation, and in accrual mode also to Phase2 and the accrual calculation.
 */
using System;
using System.Collections.Generic;

using DG;
using DG.Utils;
using DG.Resources;

using DG.DB.Utils;

using DG.DB;

using DG.Exceptions;

using Newtonsoft.Json.Linq;

namespace DG.EA.BL
{
	internal partial class SCBillings
	{
		/// <summary>
		/// Returns the populated contract after the calculation steps have run on it. The row in rs
		/// must already be positioned on the contract and must carry every column read here for the
		/// given iMode. iMode is compared both with the literals 1 and 2 and with the
		/// cintDateModeBilling / cintDateModeAccrual constants.
		/// </summary>
		private static CoSCBillingContract BillOrAccrueContract(Results rs,
															   DateTime dtBillingDate,
															   int iMode
															   )
		{
			// These three collections are filled by SC_BillOrAccrueContract_PopulateCycles through
			// ref parameters. The same instances are then passed to the Phase1 and accrual
			// calculations, so the cycles found here are exactly the cycles billed or accrued.
			CoCollection<CoSCBillingCycleCharge> colBaseCycleCharges = new CoCollection<CoSCBillingCycleCharge>();
			CoCollection<CoSCBillingCycleCharge> colOvgCycleCharges = new CoCollection<CoSCBillingCycleCharge>();
			CoCollection<CoSCBillingCycleCharge> colAccrualCycleCharges = new CoCollection<CoSCBillingCycleCharge>();
			CoSCBillingContract oBillingContract = null;

			// These flags start false and are set by mode, then by the service-contract amount
			// check, and last by the cycle counts from PopulateCycles. The last assignment wins,
			// so a later block can turn off a flag that an earlier block turned on.
			bool bDoBase, bDoOverage, bDoAccrual;

			bDoBase = false;
			bDoOverage = false;
			bDoAccrual = false;

			oBillingContract = new CoSCBillingContract();

			currency curUnearnedBalance;
			// Every later comparison with stored dates uses .Date values. A time part left here
			// would make equal days compare as unequal.
			dtBillingDate = dtBillingDate.Date; //take out the time if it was passed

			oBillingContract.BillToID_ForDoubleCheckOnGroupingLogic = rs.FieldValueInt("BillToID");
			oBillingContract.ContractID = rs.FieldValueInt("ContractID");
			oBillingContract.ContractNumber = rs.FieldValueString("ContractNumber");
			oBillingContract.PONumber = rs.FieldValueString("PONumber");

			oBillingContract.UnearnedBalance = rs.FieldValueCurrency("UnearnedBalance");
			// The Temp copy is the working balance that later schedule logic draws down. The
			// meter-group loop subtracts each group's unearned balance from both fields.
			oBillingContract.TempUnearnedBalance = oBillingContract.UnearnedBalance;

			// Only accrual mode reads this column, so in billing mode UnearnedBalanceExists keeps
			// the object's default.
			if (iMode == 2)
			{
				// in accrual we need to know unearned balance has been calc or not
				oBillingContract.UnearnedBalanceExists = rs.FieldValueBool("UnearnedBalanceExists");
			}

			oBillingContract.SumIndividualBaseRates = rs.FieldValueBool("SumIndividualBaseRates");

			oBillingContract.StartDateEx = rs.FieldValueDateTime("StartDate");
			// A missing expiration is replaced by the SQL Server max date, so open-ended contracts
			// compare as never expiring in all the ExpDateEx checks below.
			if ((rs.NZFieldValueDateTime("ExpDate") == Basic.DateNull))
				oBillingContract.ExpDateEx = Consts.SQLSERVER_MAX_DATE;
			else
				oBillingContract.ExpDateEx = rs.FieldValueDateTime("ExpDate");

			oBillingContract.IssueCreditEnabled = rs.FieldValueBool("IssueCredit");
			oBillingContract.ExpCopiesActualExpDate = rs.NZFieldValueDateTime("ExpCopiesActualExpDate");

			oBillingContract.Terminated = rs.NZFieldValueDateTime("Terminated");

			oBillingContract.BaseDistCodeID = rs.NZFieldValueInt("BaseDistributionCodeID");
			oBillingContract.BaseBillingCycleID = rs.NZFieldValueID("BaseBillingCycleID");
			oBillingContract.BaseCycleMonths = rs.NZFieldValueInt("BaseBillingCycleMonths");
			oBillingContract.BaseCycleDays = rs.NZFieldValueInt("BaseBillingCycleDays");

			// The cycle object is given the same months and days as the plain fields.
			// NumberOfMonths() and SubtractCycle() on it are used later to derive the rate period
			// and to walk back through cycles.
			oBillingContract.BaseBillingCycle.Months = oBillingContract.BaseCycleMonths;
			oBillingContract.BaseBillingCycle.Days = oBillingContract.BaseCycleDays;

			oBillingContract.BillForServices = rs.FieldValueBool("BSABillForServices");

			oBillingContract.BSADiscountBalance = rs.FieldValueCurrency("BSABillingDiscountBalance");  // carry the balance at a higher level

			// MinimumBilling is read only in billing mode. In accrual mode it keeps the object's
			// default.
			if (iMode == 1)
			{
				oBillingContract.MinimumBilling = rs.NZFieldValueCurrency("BSAMinimumBilling");
			}

			// Both base dates are cut to whole days. They feed the rate period, the true-up
			// defaults and the procedure parameters below.
			oBillingContract.NonAdjustedBaseLastBillingDate = rs.NZFieldValueDateTime("BaseLastBillingDate").Date;
			oBillingContract.NonAdjustedBaseNextBillingDate = rs.NZFieldValueDateTime("BaseNextBillingDate").Date;


			// Service contracts with a base billing cycle get their base from the minimum billing
			// amount. Any other contract takes its base rate and period straight from the row.
			if (oBillingContract.BillForServices && oBillingContract.BaseBillingCycleID != Basic.IDNull)
			{

				oBillingContract.BaseEarnedAmount = rs.FieldValueCurrency("BaseEarnedAmount");
				if (iMode == 1)
				{
					oBillingContract.DiscountEarnedAmount = rs.FieldValueCurrency("DiscountEarnedAmount");
				}
				else
				{
					oBillingContract.DiscountEarnedAmount = 0;
				}

				// The minimum billing moves into CurNonAdjustedBaseAmount and is then zeroed. In
				// this branch, the BaseAmount sums further down therefore add nothing from
				// MinimumBilling and come only from the unearned balances and the discount amount.
				oBillingContract.CurNonAdjustedBaseAmount = oBillingContract.MinimumBilling; //initializing
				oBillingContract.MinimumBilling = 0;

				// Picks the rate period unit from the cycle shape. For example, a cycle of 3
				// months and 0 days gives period 3 of type month, and a cycle of 0 months and 14
				// days gives period 14 of type day.
				if (oBillingContract.BaseBillingCycle.Days == 0)
				{
					oBillingContract.BaseRatePeriod = oBillingContract.BaseBillingCycle.NumberOfMonths();
					oBillingContract.BaseRatePeriodType = CoSCContract.enumBaseRatePeriodType.btMonth;
				}
				else if (oBillingContract.BaseBillingCycle.NumberOfMonths() == 0)
				{
					oBillingContract.BaseRatePeriod = oBillingContract.BaseBillingCycle.Days;
					oBillingContract.BaseRatePeriodType = CoSCContract.enumBaseRatePeriodType.btDay;
				}
				else //when a cycle crosses both months and days
				{
					// A mixed cycle is measured in actual days between the last and next base
					// billing dates. For example, a next date 45 days after the last date gives
					// period 45 of type day, so the period length follows the calendar.
					oBillingContract.BaseRatePeriod = (int)oBillingContract.NonAdjustedBaseNextBillingDate.Subtract(oBillingContract.NonAdjustedBaseLastBillingDate).TotalDays;
					oBillingContract.BaseRatePeriodType = CoSCContract.enumBaseRatePeriodType.btDay;
				}
			}
			else
			{
				// The row's base rate is rounded once here as the starting amount. Later
				// adjustments start from this rounded value.
				oBillingContract.CurNonAdjustedBaseAmount = Numeric.RoundCurrency(rs.FieldValueCurrency("BaseRate")); //initializing
				oBillingContract.BaseRatePeriod = rs.FieldValueDouble("BaseRatePeriod");
				oBillingContract.BaseRatePeriodType = (CoSCContract.enumBaseRatePeriodType)(rs.FieldValueInt("BaseRatePeriodType"));
			}


			oBillingContract.JobID = rs.NZFieldValueInt("JobID");
			oBillingContract.SalesRepID = rs.NZFieldValueInt("SalesRepID");
			oBillingContract.BaseArrears = rs.FieldValueBool("BaseArrears");

			// When a contract has slightly different billing anniversary (base cycle from dates) for different equipment and then the contract renewed with a fresh start date
			// Solution: The latest earliest billed date among equipment
			oBillingContract.EarliestUnBilledProrateDate = rs.NZFieldValueDateTime("EarliestUnBilledProrateDate");

			// The billed-thru date uses DateCoalesce with the initial billed-thru value as the
			// fallback. The Temp copy next to it is the working value that billing logic may move
			// while the original is kept.
			oBillingContract.BaseBilledThruDate = Basic.DateCoalesce(rs.NZFieldValueDateTime("BaseBilledThruDate"), rs.NZFieldValueDateTime("BaseBilledThruDateInitial"));


			oBillingContract.TempBaseBilledThruDate = oBillingContract.BaseBilledThruDate;

			oBillingContract.BranchID = rs.NZFieldValueInt("BranchID");
			oBillingContract.DivisionID = rs.NZFieldValueInt("DivisionID");
			// Resolves the contract's balance sheet group from its branch and division. The label
			// built from the contract number goes into the lookup so that a failure names the
			// contract.
			oBillingContract.BalanceSheetGroupID = CoConnection.Instance.GL.BalanceSheetGroups.GetBalanceSheetGroupIDOrThrow
				(
					oBillingContract.BranchID,
					oBillingContract.DivisionID,
					Strings.StringGet(ME_NAME, "Contract", Ops.endElement) + " " + oBillingContract.ContractNumber
				);

			oBillingContract.BillCodeID = rs.NZFieldValueInt("BillCodeID");
			oBillingContract.ServiceHourCodeID = rs.NZFieldValueInt("ServiceHourCodeID");

			oBillingContract.MaxBaseScheduleDate = rs.NZFieldValueDateTime("MaxBaseScheduleDate");
			oBillingContract.Accrual = rs.FieldValueBool("Accrual");

			// This block holds billing-only fields. The lease division falls back to the contract
			// division when empty.
			if (iMode == 1)
			{
				oBillingContract.LeaseDivisionID = rs.NZFieldValueInt("LeaseDivisionID");
				if (oBillingContract.LeaseDivisionID == Basic.IDNull)
				{
					oBillingContract.LeaseDivisionID = oBillingContract.DivisionID;
				}

				// When the lease division equals the contract division, the group already found is
				// reused and no second lookup is done.
				if (oBillingContract.LeaseDivisionID == oBillingContract.DivisionID)
				{
					oBillingContract.LeaseBalanceSheetGroupID = oBillingContract.BalanceSheetGroupID;
				}
				else
				{
					oBillingContract.LeaseBalanceSheetGroupID = CoConnection.Instance.GL.BalanceSheetGroups.GetBalanceSheetGroupIDOrThrow
						(
							oBillingContract.BranchID,
							oBillingContract.LeaseDivisionID,
							Strings.StringGet(ME_NAME, "Contract", Ops.endElement) + " " + oBillingContract.ContractNumber
						);
				}

				oBillingContract.MinimumBalance = rs.FieldValueCurrency("BSAMinimumBalance");

				oBillingContract.ProrateBillNowBase = rs.FieldValueBool("ProrateBillNowBase");
				oBillingContract.ProrateBillNowOverages = rs.FieldValueBool("ProrateBillNowOverages");

				oBillingContract.UseIndividualTaxCodes = rs.FieldValueBool("UseIndividualTaxCodes");

				oBillingContract.TaxCodeID = rs.NZFieldValueInt("TaxCodeID");
				oBillingContract.TaxExemptCodeID = rs.NZFieldValueInt("TaxExemptCodeID");
				oBillingContract.Taxable = rs.NZFieldValueBool("Taxable");
				oBillingContract.ContractStatusID = rs.FieldValueInt("ContractStatusID");

				oBillingContract.ExpCopies = rs.FieldValueDouble("ExpCopies");


				bDoBase = rs.FieldValueBool("BillBase");
				bDoOverage = rs.FieldValueBool("BillOverage");
				// Credit is issued when the contract expires before the day after the billed-thru
				// date. For example, expiry on day 10 with billing through day 15 gives 10 < 16,
				// so credit is issued. Expiry on day 15 with billing through day 15 also
				// qualifies.
				if (oBillingContract.IssueCreditEnabled
					&& (oBillingContract.ExpDateEx < Basic.DateAddDays(oBillingContract.BaseBilledThruDate, 1)))
				{
					oBillingContract.IssueCredit = true;
				}
				oBillingContract.EnableBaseCycleConsolidation = rs.FieldValueBool("EnableBaseCycleConsolidation");
				oBillingContract.EnableOverageCycleConsolidation = rs.FieldValueBool("EnableOverageCycleConsolidation");

				oBillingContract.Message = rs.FieldValueString("Message");
				// Acknowledgment is required only when the flag is set and the message is not
				// empty. A flagged but blank message gets ymfNone.
				oBillingContract.MessageAcknowledgeFlag = (rs.FieldValueBool("MessReqAcknowledgment")) && (oBillingContract.Message.Length > 0) ? enumContractMessageFlag.ymfRequired : enumContractMessageFlag.ymfNone;
			}
			else if (iMode == 2)
			{
				// Accrual mode always sets bDoBase and never overage at this point. Both may be
				// overwritten after PopulateCycles.
				oBillingContract.ExpCopies = rs.NZFieldValueDouble("ExpCopies");
				bDoBase = true;
				bDoOverage = false;

				// The accrued-thru date uses DateCoalesce with the initial value as the fallback,
				// the same way as the billed-thru date. The credit test below then uses accrual
				// progress instead of billing progress.
				oBillingContract.BaseAccruedThruDate = Basic.DateCoalesce(rs.NZFieldValueDateTime("BaseAccruedThruDate"), rs.NZFieldValueDateTime("BaseAccruedThruDateInitial"));

				if (oBillingContract.IssueCreditEnabled
					&& (oBillingContract.ExpDateEx < Basic.DateAddDays(oBillingContract.BaseAccruedThruDate, 1)))
				{
					oBillingContract.IssueCredit = true;
				}
			}

			// These cutoff dates stay DateNull for non-service contracts unless PopulateCycles
			// fills them through its ref parameters. They are then passed to the stored procedure,
			// with and without a 4-day tolerance.
			DateTime dtMinUnexpiredPreCutoffBeginDate = Basic.DateNull;
			DateTime dtMaxUnexpiredPostCutoffEndDate = Basic.DateNull;
			DateTime dtLastBilledDate = Basic.DateNull;
			DateTime dtNextBilledDate = Basic.DateNull;

			// NonAdjustedBaseBillingStartDate keeps the raw start date. BaseBillingStartDate may
			// be replaced just below.
			oBillingContract.NonAdjustedBaseBillingStartDate = rs.NZFieldValueDateTime("BaseBillingStartDate").Date;
			oBillingContract.BaseBillingStartDate = rs.NZFieldValueDateTime("BaseBillingStartDate").Date;

			// When neither a billing start nor a billed-thru date exists, the contract has no
			// billing history. The last base billing date is then used as the starting point.
			if ((oBillingContract.BaseBillingStartDate == Basic.DateNull) &&
				(rs.NZFieldValueDateTime("BaseBilledThruDate") == Basic.DateNull))
			{
				oBillingContract.BaseBillingStartDate = oBillingContract.NonAdjustedBaseLastBillingDate;
			}

			// These two locals start from the billing dates. The accrual branch for non-service
			// contracts switches them to the accrual dates.
			dtLastBilledDate = oBillingContract.NonAdjustedBaseLastBillingDate;

			dtNextBilledDate = oBillingContract.NonAdjustedBaseNextBillingDate;

			// -1 marks "no next method chosen yet". The same reset is repeated before the rate
			// schedules are loaded.
			oBillingContract.NextBaseMethod = -1;

			if (oBillingContract.BillForServices)
			{
				// Service contracts use the whole contract term as the cutoff window sent to the
				// procedure.
				dtMinUnexpiredPreCutoffBeginDate = oBillingContract.StartDateEx;
				dtMaxUnexpiredPostCutoffEndDate = oBillingContract.ExpDateEx;

				if (iMode == 1)
				{
					// Only a negative unearned balance counts, as its absolute value. For example,
					// -120.00 becomes 120.00, and any zero or positive balance becomes 0.
					curUnearnedBalance = oBillingContract.UnearnedBalance;
					if (curUnearnedBalance < (currency)0)
					{
						curUnearnedBalance = (currency)Math.Abs(curUnearnedBalance);
					}
					else
					{
						curUnearnedBalance = (currency)0;
					}


					// The discount balance gets the same sign rule: a negative value becomes
					// positive and anything else becomes 0.
					currency curUnearnedDiscountBalance = (currency)rs.FieldValueDouble("BSABillingDiscountBalance");
					if (curUnearnedDiscountBalance < (currency)0)
					{
						curUnearnedDiscountBalance = (currency)Math.Abs(curUnearnedDiscountBalance);
					}
					else
					{
						curUnearnedDiscountBalance = (currency)0;
					}

					//Rebill scenario
					if (rs.FieldValueInt("BSARebillType") == (int)CoSCContract.enumBSARebillTypeID.btUnearnedRateBalance)
					{
						// For unearned-rate rebills, the unearned balances alone become the base
						// and discount when either is non-zero. When both are zero, the amounts
						// are built the normal way.
						if ((curUnearnedBalance != (currency)0) || (curUnearnedDiscountBalance != (currency)0))
						{
							oBillingContract.BaseAmount = curUnearnedBalance;
							oBillingContract.DiscAmount = curUnearnedDiscountBalance;
						}
						else
						{ //no unearned balance to use for re-bill
							oBillingContract.BaseAmount = oBillingContract.MinimumBilling + curUnearnedBalance;
							oBillingContract.DiscAmount = rs.FieldValueCurrency("BSABillingDiscountAmount") + curUnearnedDiscountBalance;
						}
					}
					else
					{
						oBillingContract.BaseAmount = oBillingContract.MinimumBilling + curUnearnedBalance;
						oBillingContract.DiscAmount = rs.FieldValueCurrency("BSABillingDiscountAmount") + curUnearnedDiscountBalance;
					}

					oBillingContract.BaseAmount = Numeric.RoundCurrency(oBillingContract.BaseAmount);

					//THIS IS AN UGLY HACK: match VB, VB's rounding works o.k.
					oBillingContract.DiscAmount = Numeric.RoundCurrency(oBillingContract.BaseAmount - Numeric.RoundCurrency(oBillingContract.BaseAmount - oBillingContract.DiscAmount));
				}
				else
				{
					// Accrual for service contracts takes its amounts from the stored balances.
					// Clearing BaseBillingCycleID makes the PopulateCycles test below false and
					// skips the opening-balance date changes that check the cycle ID.
					oBillingContract.AccrualBaseAmount = oBillingContract.UnearnedBalance;
					oBillingContract.AccrualDiscAmount = oBillingContract.BSADiscountBalance;
					oBillingContract.BaseBillingCycleID = Basic.IDNull;
				}

				// A non-zero base or discount forces base work, even without cycles, so the
				// procedure is still called for these contracts.
				if ((oBillingContract.BaseAmount != 0) || (oBillingContract.DiscAmount != 0))
				{
					bDoBase = true;
				}
			}
			else //not service contract
			{
				DateTime dtLastOverageBilledDate = Basic.DateNull;
				DateTime dtNextOverageBilledDate = Basic.DateNull;
				// Non-service contracts load their own overage cycle dates and shape here. Service
				// contracts leave these fields at their defaults.
				oBillingContract.NonAdjustedOverageLastBillingDate = rs.NZFieldValueDateTime("OverageLastBillingDate").Date;
				oBillingContract.NonAdjustedOverageNextBillingDate = rs.NZFieldValueDateTime("OverageNextBillingDate").Date;
				oBillingContract.NonAdjustedOverageBillingStartDate = rs.NZFieldValueDateTime("OverageBillingStartDate").Date;

				oBillingContract.OverageCycleMonths = rs.NZFieldValueInt("OverageBillingCycleMonths");
				oBillingContract.OverageCycleDays = rs.NZFieldValueInt("OverageBillingCycleDays");
				oBillingContract.OverageBillingCycle.Months = oBillingContract.OverageCycleMonths;
				oBillingContract.OverageBillingCycle.Days = oBillingContract.OverageCycleDays;

				oBillingContract.OverageBillingCycleID = rs.NZFieldValueID("OverageBillingCycleID");
				// A cycle ID whose months, years and days add up to 0 is treated as no cycle. This
				// avoids a zero-length overage cycle.
				if ((oBillingContract.OverageBillingCycleID != Basic.IDNull) && (oBillingContract.OverageBillingCycle.Months + oBillingContract.OverageBillingCycle.Years + oBillingContract.OverageBillingCycle.Days == 0))
				{
					oBillingContract.OverageBillingCycleID = Basic.IDNull;
				}

				oBillingContract.OverageBillingStartDate = rs.NZFieldValueDateTime("OverageBillingStartDate").Date;
				oBillingContract.OverageBilledThruDate = Basic.DateCoalesce(rs.NZFieldValueDateTime("OverageBilledThruDate").Date, rs.NZFieldValueDateTime("OverageBilledThruDateInitial").Date);

				// Same fallback as the base start date: with no overage start and no overage
				// billed-thru date, the last overage billing date is used as the start.
				if ((oBillingContract.OverageBillingStartDate == Basic.DateNull) &&
					(rs.NZFieldValueDateTime("OverageBilledThruDate") == Basic.DateNull))
				{
					oBillingContract.OverageBillingStartDate = oBillingContract.NonAdjustedOverageLastBillingDate;
				}

				oBillingContract.BasePreBillingNoDays = rs.FieldValueInt("BasePreBillingNoDays");
				oBillingContract.BasePreBillingNoMonths = rs.FieldValueInt("BasePreBillingNoMonths");

				oBillingContract.ExtendedTypeID = rs.NZFieldValueInt("ExtendedTypeID");
				oBillingContract.LeaseSumIndividualAmounts = false;

				// This extended type always sums individual amounts. Billing mode may still
				// override LeaseSumIndividualAmounts from the lease row below.
				if (oBillingContract.ExtendedTypeID == (int)CoSCContract.enumExtendedTypeID.etEasternAL)
				{
					oBillingContract.LeaseSumIndividualAmounts = true;
				}

				oBillingContract.NextMGBaseMethod = -1;
				oBillingContract.NextOvgMethod = -1;

				if (iMode == 1)
				{
					oBillingContract.ContractAdjCodeID = rs.NZFieldValueInt("ContractAdjCodeID");
					// The adjustment fields are read only when an adjustment code exists. Without
					// one, they keep their defaults.
					if (oBillingContract.ContractAdjCodeID != Basic.IDNull)
					{
						oBillingContract.ContractAdjBaseTaxFlagID = rs.NZFieldValueInt("ContractAdjBaseTaxFlagID");
						oBillingContract.ContractAdjBaseTaxFlag = rs.NZFieldValueInt("ContractAdjBaseTaxFlag");
						oBillingContract.ContractAdjOverageTaxFlagID = rs.NZFieldValueInt("ContractAdjOverageTaxFlagID");
						oBillingContract.ContractAdjOverageTaxFlag = rs.NZFieldValueInt("ContractAdjOverageTaxFlag");
						oBillingContract.ContractAdjBaseGLID = rs.NZFieldValueInt("ContractAdjBaseGLID");
						oBillingContract.ContractAdjBaseDeptID = rs.NZFieldValueInt("ContractAdjBaseDeptID");
						oBillingContract.ContractAdjOverageGLID = rs.NZFieldValueInt("ContractAdjOverageGLID");
						oBillingContract.ContractAdjOverageDeptID = rs.NZFieldValueInt("ContractAdjOverageDeptID");
						oBillingContract.ContractAdjDescription = rs.NZFieldValueString("ContractAdjDescription");
						oBillingContract.ContractAdjBaseRate = rs.NZFieldValueCurrency("ContractAdjBaseRate");
						oBillingContract.ContractAdjBasePercent = (double)rs.NZFieldValueCurrency("ContractAdjBasePercent");
						oBillingContract.ContractAdjOverageRate = rs.NZFieldValueCurrency("ContractAdjOverageRate");
						oBillingContract.ContractAdjOveragePercent = (double)rs.NZFieldValueCurrency("ContractAdjOveragePercent");
					}

					int iLeaseID = rs.NZFieldValueInt("LeaseID");

					// Lease fields are taken only when the contract has both a lease and a last
					// base billing date.
					if ((iLeaseID != Basic.IDNull) && (oBillingContract.NonAdjustedBaseLastBillingDate != Basic.DateNull))
					{
						oBillingContract.LeaseID = iLeaseID;
						oBillingContract.LeaseSumIndividualAmounts = rs.FieldValueBool("LeaseSumIndividualAmounts");
						oBillingContract.LeaseUseIndividualTaxCodes = rs.FieldValueBool("LeaseUseIndividualTaxCodes");
					}

					// The lease payment and misc charge defaults are read unless the contract
					// prorates base now without issuing credit. The misc defaults set here are the
					// fallbacks used for misc charges that have no GL, department or tax flag of
					// their own.
					if ((!oBillingContract.ProrateBillNowBase) || (oBillingContract.IssueCredit))
					{
						if ((rs.FieldValueInt("ExtendedTypeID") == (int)CoSCContract.enumExtendedTypeID.etLease) ||
							(rs.FieldValueInt("ExtendedTypeID") == (int)CoSCContract.enumExtendedTypeID.etLeaseRental))
						{
							if (oBillingContract.NonAdjustedBaseLastBillingDate != Basic.DateNull)
							{
								oBillingContract.NonAdjustedLeaseAmount = rs.NZFieldValueCurrency("LeasePaymentAmount");
								oBillingContract.LeaseGLID = rs.NZFieldValueInt("LeaseGLAccountID");
								oBillingContract.LeaseDeptID = rs.NZFieldValueInt("LeaseGLDeptID");
								oBillingContract.LeaseTaxFlagID = rs.NZFieldValueInt("LeaseTaxFlagID");
								oBillingContract.LeaseTaxFlag = rs.NZFieldValueInt("LeaseTaxFlag");
							}
						}

						oBillingContract.MiscChargeDeptID = rs.NZFieldValueInt("MiscChargeDeptID");
						oBillingContract.MiscChargeGLID = rs.NZFieldValueInt("MiscChargeGLID");
						oBillingContract.MiscChargeTaxFlagID = rs.FieldValueInt("MiscChargeTaxFlagID");
						oBillingContract.MiscChargeTaxFlag = rs.FieldValueInt("MiscChargeTaxFlag");
					}
				}
				else if (iMode == 2)
				{
					// Accrual mode for non-service contracts uses its own accrual cycle and dates
					// in place of the billing ones.
					oBillingContract.AccrualCycleMonths = rs.NZFieldValueInt("BaseAccrualCycleMonths");
					oBillingContract.AccrualCycleDays = rs.NZFieldValueInt("BaseAccrualCycleDays");
					oBillingContract.BaseAccrualCycle.Months = oBillingContract.AccrualCycleMonths;
					oBillingContract.BaseAccrualCycle.Days = oBillingContract.AccrualCycleDays;

					oBillingContract.NonAdjustedBaseLastAccrualDate = rs.NZFieldValueDateTime("BaseLastAccrualDate").Date;
					oBillingContract.NonAdjustedBaseNextAccrualDate = rs.NZFieldValueDateTime("BaseNextAccrualDate").Date;
					oBillingContract.NonAdjustedBaseAccrualStartDate = rs.NZFieldValueDateTime("BaseAccrualStartDate").Date;

					oBillingContract.BaseAccrualCycleID = rs.NZFieldValueID("BaseAccrualCycleID");
					oBillingContract.BaseAccrualStartDate = rs.NZFieldValueDateTime("BaseAccrualStartDate").Date;

					// Same start-date fallback as for billing: with no accrual start and no
					// accrued-thru date, the last accrual date is used.
					if ((oBillingContract.BaseAccrualStartDate == Basic.DateNull) &&
						(rs.NZFieldValueDateTime("BaseAccruedThruDate") == Basic.DateNull))
					{
						oBillingContract.BaseAccrualStartDate = oBillingContract.NonAdjustedBaseLastAccrualDate;
					}

					dtLastBilledDate = oBillingContract.NonAdjustedBaseLastAccrualDate;

					dtNextBilledDate = oBillingContract.NonAdjustedBaseNextAccrualDate;


					oBillingContract.EarliestUnAccruedProrateDate = rs.NZFieldValueDateTime("EarliestUnAccruedProrateDate").Date;
					oBillingContract.BilledBaseAmountForAllBillingsAheadOfTheAccrualCycle = 0;  // loaded from SC_BilledAccrualTrueUp_LoadForPhase1
					oBillingContract.AccrualTrueUpDate = oBillingContract.NonAdjustedBaseLastBillingDate; // overriden from SC_BilledAccrualTrueUp_LoadForPhase1


				}

				// Non-service contracts start with overage off. PopulateCycles turns it on when it
				// returns overage cycles.
				bDoOverage = false;

			}

			// Cycles are built for all non-service contracts and for service contracts that still
			// have a base cycle. In accrual mode, service contracts had their cycle cleared, so
			// they skip this call.
			if ((!oBillingContract.BillForServices) || (oBillingContract.BaseBillingCycleID != Basic.IDNull))
			{
				SC_BillOrAccrueContract_PopulateCycles
					(
						oBillingContract: oBillingContract,
						dtBillingDate: dtBillingDate,
						iMode: iMode,
						bFirstCycleOnly: false,
						oBaseCycles: ref colBaseCycleCharges,
						oOverageCycles: ref colOvgCycleCharges,
						oAccrualCycles: ref colAccrualCycleCharges,
						bPreviewMode: false,
						dOuterMinCutoffDate: ref dtMinUnexpiredPreCutoffBeginDate,
						dOuterMaxCutoffDate: ref dtMaxUnexpiredPostCutoffEndDate
					);


				// The min cutoff may have been moved by PopulateCycles through the ref parameter.
				// The stored value and the procedure parameters below use the updated dates.
				oBillingContract.OuterMinCutoffDate = dtMinUnexpiredPreCutoffBeginDate;

				bDoOverage = colOvgCycleCharges.Count > 0;

				if (iMode == 2)
				{
					// Whenever cycles are built in accrual mode, bDoAccrual is set. The Phase1
					// call receives it as its bDoBase argument.
					bDoAccrual = true;  //some times getting the accrual for contract happened just by bDoBase[unexpired service contracts], especially in the initial case when bDoBase will be false because UD will be zero and non expired service contract has base accrual that must happen  
				}

				// Base work is needed when either base or accrual cycles exist. This overrides
				// whatever earlier blocks set.
				bDoBase = (colBaseCycleCharges.Count > 0) || (colAccrualCycleCharges.Count > 0);
			}

			if (!oBillingContract.BillForServices)
			{
				// The contract-level base amount is zeroed for non-service contracts, so the base
				// amount is not carried at contract level for them.
				oBillingContract.BaseAmount = 0;   // for it to go into SC_BillOrAccrueContract_PopulateCycles method, this will be taken care of in null base amount equipmment
			}


			// Everything inside this block depends on the procedure returning its result sets in
			// the order they are read here. Each NextResults step must match one result set, and
			// the accrual-only sets are read only in accrual mode, which is passed as @vb_Mode.
			if (bDoBase || bDoOverage)
			{
				Results rs2 = null;
				Command cmd = new Command();
				cmd.SetProcedure("SC_Billing_LoadForPhase1_GetBillingContractData", 14);
				cmd.AddInt("@vi_ContractID", rs.FieldValueInt("ContractID"));
				cmd.AddDate("@vd_SQLMinDate", Consts.SQLSERVER_MIN_DATE);
				cmd.AddDate("@vd_OuterMinCutoffDate", dtMinUnexpiredPreCutoffBeginDate);
				cmd.AddDate("@vd_OuterMaxCutoffDate", dtMaxUnexpiredPostCutoffEndDate);
				// The widened window reaches 4 days beyond each cutoff date on either side.
				cmd.AddDate("@vd_OuterMinCutoffDateWithTolerance", dtMinUnexpiredPreCutoffBeginDate.AddDays(-4));
				cmd.AddDate("@vd_OuterMaxCutoffDateWithTolerance", dtMaxUnexpiredPostCutoffEndDate.AddDays(4));
				// DateNull dates are sent as the SQL Server min date. The overage date uses min
				// date plus one day.
				cmd.AddDate("@vd_BaseLastBillingDate", (oBillingContract.NonAdjustedBaseLastBillingDate != Basic.DateNull) ? oBillingContract.NonAdjustedBaseLastBillingDate : Consts.SQLSERVER_MIN_DATE);
				cmd.AddDate("@vd_OverageLastBillingDate", (oBillingContract.NonAdjustedOverageLastBillingDate != Basic.DateNull) ? oBillingContract.NonAdjustedOverageLastBillingDate : Consts.SQLSERVER_MIN_DATE.AddDays(1));
				cmd.AddDate("@vd_BaseLastAccrualDate", (oBillingContract.NonAdjustedBaseLastAccrualDate != Basic.DateNull) ? oBillingContract.NonAdjustedBaseLastAccrualDate : Consts.SQLSERVER_MIN_DATE);
				cmd.AddInt("@vi_LeaseID", oBillingContract.LeaseID); //RevLease only
				cmd.AddInt("@vi_MiscChargeBillFrequencyID", (int)MiscChargeBillFrequencies.BillOnce);
				cmd.AddBool("@vb_DoBase", bDoBase);
				cmd.AddBool("@vb_DoOverage", bDoOverage);
				cmd.AddBool("@vb_BillForServices", oBillingContract.BillForServices);

				cmd.AddInt("@vb_Mode", iMode);

				Connection.ExecuteCommandWithRs(cmd, out rs2);

				// The next-method markers and the schedule index are reset before the schedules
				// are read, so the calculation starts scanning from the first schedule.
				oBillingContract.NextBaseMethod = -1;
				oBillingContract.NextMGBaseMethod = -1;
				oBillingContract.NextOvgMethod = -1;
				oBillingContract.NextBaseRateScheduleIndexToCheck = 0;


				// First result set: contract-level base rate schedules, including cycle ranges and
				// billed amounts.
				while (rs2.HasMoreRecords())
				{
					CoSCContractRateSchedule oCSCRS = new CoSCContractRateSchedule();
					oCSCRS.DetailID = rs2.FieldValueInt("DetailID");
					oCSCRS.Method = rs2.NZFieldValueInt("Method");
					oCSCRS.RateIncreaseValue = rs2.NZFieldValueDouble("RateIncreaseValue");
					oCSCRS.RoundNoDigits = rs2.NZFieldValueInt("RoundNoDigits");
					oCSCRS.BeginDate = rs2.FieldValueDateTime("BeginDate");
					oCSCRS.CycleMethod = rs2.NZFieldValueInt("CycleMethod");
					oCSCRS.CycleFromDate = rs2.NZFieldValueDateTime("CycleFromDate");
					oCSCRS.CycleToDate = rs2.NZFieldValueDateTime("CycleToDate");
					oCSCRS.NonAdjustedCycleFromDate = rs2.NZFieldValueDateTime("NonAdjustedCycleFromDate");
					oCSCRS.NonAdjustedCycleToDate = rs2.NZFieldValueDateTime("NonAdjustedCycleToDate");
					oCSCRS.BaseRatePeriod = rs2.NZFieldValueInt("BaseRatePeriod");
					oCSCRS.BaseRatePeriodType = (CoSCContract.enumBaseRatePeriodType)(rs2.FieldValueInt("BaseRatePeriodType"));
					oCSCRS.BilledAmount = rs2.NZFieldValueCurrency("BaseAmount");
					oCSCRS.BillingStartDate = rs2.NZFieldValueDateTime("BillingStartDate");

					SetMonthsAndDaysFromDateRange(oCSCRS); //: startDate must be less than endDate           
					#region change start date for opening balance detail
					// In billing mode with a base cycle, opening-balance rows have their begin
					// date moved onto a cycle boundary. See the equipment schedule loop for the
					// same logic.
					if (iMode == cintDateModeBilling)
					{
						if (oBillingContract.BaseBillingCycleID != Basic.IDNull)
						{
							if (rs2.FieldValueBool("OpeningBalanceAdjustment"))
							{

								DateTime backCycleDate = oBillingContract.NonAdjustedBaseLastBillingDate;
								// The loop walks back from the last billing date one cycle at a
								// time until the date is no later than BeginDate. With a 1-month
								// cycle, a last billing date on the 1st and a BeginDate on the
								// 10th three months earlier, it steps back 3 times and the begin
								// date becomes the 1st of that month. A BeginDate on or after the
								// last billing date is set to the last billing date.
								while (oCSCRS.BeginDate < backCycleDate)
								{
									backCycleDate = oBillingContract.BaseBillingCycle.SubtractCycle(backCycleDate);
								}

								oCSCRS.BeginDate = backCycleDate;
							}
						}
					}
					#endregion

					oBillingContract.BaseRateSchedules.Add(oCSCRS);
					oCSCRS = null;
					rs2.MoveNext();
				}

				// Second result set: contract overage schedules. Only method, increase, rounding
				// and begin data are read.
				rs2.NextResults();
				while (rs2.HasMoreRecords())
				{
					CoSCContractRateSchedule oCSOCRS = new CoSCContractRateSchedule();
					oCSOCRS.DetailID = rs2.FieldValueInt("DetailID");
					oCSOCRS.Method = rs2.NZFieldValueInt("Method");
					oCSOCRS.RateIncreaseValue = rs2.NZFieldValueDouble("RateIncreaseValue");
					oCSOCRS.RoundNoDigits = rs2.NZFieldValueInt("RoundNoDigits");
					oCSOCRS.BeginDate = rs2.FieldValueDateTime("BeginDate");
					oCSOCRS.CycleMethod = rs2.NZFieldValueInt("CycleMethod");
					oBillingContract.OverageRateSchedules.Add(oCSOCRS);
					oCSOCRS = null;
					rs2.MoveNext();
				}

				// Third result set: contract meter-group base schedules, read the same way as the
				// overage schedules.
				rs2.NextResults();
				while (rs2.HasMoreRecords())
				{
					CoSCContractRateSchedule oCSMGBase = new CoSCContractRateSchedule();
					oCSMGBase.DetailID = rs2.FieldValueInt("DetailID");
					oCSMGBase.Method = rs2.NZFieldValueInt("Method");
					oCSMGBase.RateIncreaseValue = rs2.NZFieldValueDouble("RateIncreaseValue");
					oCSMGBase.RoundNoDigits = rs2.NZFieldValueInt("RoundNoDigits");
					oCSMGBase.BeginDate = rs2.FieldValueDateTime("BeginDate");
					oCSMGBase.CycleMethod = rs2.NZFieldValueInt("CycleMethod");

					oBillingContract.MGBaseRateSchedules.Add(oCSMGBase);
					oCSMGBase = null;
					rs2.MoveNext();
				}

				// Fourth result set: contract-level misc charges.
				rs2.NextResults();
				while (rs2.HasMoreRecords())
				{
					CoSCBillingContractMiscCharge oCSCMC = new CoSCBillingContractMiscCharge();

					oCSCMC.ContractMiscChargeID = rs2.NZFieldValueInt("MiscChargeID");
					oCSCMC.ChargeCodeID = rs2.NZFieldValueInt("ChargeCodeID");
					oCSCMC.ChargeCode = rs2.NZFieldValueString("MiscChargeCode");
					oCSCMC.Description = rs2.NZFieldValueString("Description");
					oCSCMC.Quantity = rs2.NZFieldValueDouble("Quantity");
					oCSCMC.Rate = rs2.NZFieldValueDouble("Rate");
					oCSCMC.BranchID = rs2.NZFieldValueInt("BranchID");
					oCSCMC.BillingEnabled = rs2.FieldValueBool("BillingEnabled");
					oCSCMC.BillWithID = (MiscChargeBillWiths)rs2.NZFieldValueInt("BillWithID");
					oCSCMC.BillFrequencyID = (MiscChargeBillFrequencies)rs2.NZFieldValueInt("BillFrequencyID");
					oCSCMC.BillStartDate = rs2.NZFieldValueDateTime("BillStartDate");
					oCSCMC.BillEndDate = rs2.NZFieldValueDateTime("BillEndDate");
					// GL and department fall back to the contract's misc charge defaults, which
					// stay at their defaults when those fields were not loaded above.
					oCSCMC.GLID = rs2.NZFieldValueInt("GLID") != Basic.IDNull ? rs2.FieldValueInt("GLID") : oBillingContract.MiscChargeGLID;
					oCSCMC.DeptID = rs2.NZFieldValueInt("DeptID") != Basic.IDNull ? rs2.FieldValueInt("DeptID") : oBillingContract.MiscChargeDeptID;
					oCSCMC.Method = rs2.FieldValueInt("Method");
					oCSCMC.PercentMinimumAmountIsSet = !rs2.FieldValueIsNull("PercentMinimumAmount");
					oCSCMC.PercentMinimumAmount = rs2.NZFieldValueCurrency("PercentMinimumAmount");
					oCSCMC.PercentMaximumAmountIsSet = !rs2.FieldValueIsNull("PercentMaximumAmount");
					oCSCMC.PercentMaximumAmount = rs2.NZFieldValueCurrency("PercentMaximumAmount");


					// A charge gets its own balance sheet group only when both branch and division
					// are set. Otherwise it inherits the contract's branch, division and group.
					if ((rs2.NZFieldValueInt("BranchID") != Basic.IDNull) && (rs2.NZFieldValueInt("DivisionID") != Basic.IDNull))
					{
						oCSCMC.BranchID = rs2.FieldValueInt("BranchID");
						oCSCMC.DivisionID = rs2.NZFieldValueInt("DivisionID");
						oCSCMC.BalanceSheetGroupID = CoConnection.Instance.GL.BalanceSheetGroups.GetBalanceSheetGroupIDOrThrow
							(
								oCSCMC.BranchID,
								oCSCMC.DivisionID,
								Strings.StringGet(ME_NAME, "Contract", Ops.endElement) + " " + oBillingContract.ContractNumber +
								"\r\n" + Strings.StringGet(ME_NAME, "MiscCharge", Ops.endElement) + " " + oCSCMC.ChargeCode
							);
					}
					else
					{
						oCSCMC.BranchID = oBillingContract.BranchID;
						oCSCMC.DivisionID = oBillingContract.DivisionID;
						oCSCMC.BalanceSheetGroupID = oBillingContract.BalanceSheetGroupID;
					}

					// The tax code falls back to the contract's. Tax flags come from the row only
					// when the charge has a charge code; otherwise the contract's misc charge
					// flags are used.
					oCSCMC.TaxCodeID = rs2.NZFieldValueInt("TaxCodeID") != Basic.IDNull ? rs2.FieldValueInt("TaxCodeID") : oBillingContract.TaxCodeID;
					oCSCMC.TaxFlagID = oCSCMC.ChargeCodeID != Basic.IDNull ? rs2.FieldValueInt("TaxFlagID") : oBillingContract.MiscChargeTaxFlagID;
					oCSCMC.TaxFlag = oCSCMC.ChargeCodeID != Basic.IDNull ? rs2.FieldValueInt("TaxFlag") : oBillingContract.MiscChargeTaxFlag;

					oCSCMC.LocationID = rs2.NZFieldValueInt("LocationID");
					oCSCMC.Address = rs2.FieldValueString("Address");
					oCSCMC.City = rs2.FieldValueString("City");
					oCSCMC.State = rs2.FieldValueString("State");
					oCSCMC.Zip = rs2.FieldValueString("Zip");
					oCSCMC.County = rs2.FieldValueString("County");
					oCSCMC.Country = rs2.FieldValueString("Country");

					// Taxability comes from the row only when the row overrides it; otherwise it
					// comes from the contract.
					if (rs2.FieldValueBool("OverrideTaxable"))
					{
						oCSCMC.TaxExemptCodeID = rs2.NZFieldValueInt("TaxExemptCodeID");
						oCSCMC.Taxable = rs2.NZFieldValueBool("Taxable");
					}
					else
					{
						oCSCMC.TaxExemptCodeID = oBillingContract.TaxExemptCodeID;
						oCSCMC.Taxable = oBillingContract.Taxable;
					}

					oBillingContract.MiscCharges.Add(oCSCMC);
					oCSCMC = null;
					rs2.MoveNext();
				}

				rs2.NextResults();

				#region Equipments
				// The rows arrive with each parent before its children. A top-level row records
				// its future index in Equipments, and the child rows that follow point back to it.
				int iParentEquipIndex = Consts.INDEX_INVALID;  // child equipment will look to this iteam for parent
				var revLeaseEquipmentIndices = new List<int>();
				while (rs2.HasMoreRecords())
				{
					CoSCBillingEquipment oBE = new CoSCBillingEquipment();

					oBE.EquipmentID = rs2.NZFieldValueInt("EquipmentID");
					oBE.EquipmentNumber = rs2.NZFieldValueString("EquipmentNumber");

					oBE.SCContractDetailInstance = rs2.FieldValueDouble("DetailInstance");
					oBE.SetEquipmentItemNumberForGUICache();

					oBE.ItemID = rs2.NZFieldValueInt("ItemID");
					oBE.Description = rs2.NZFieldValueString("Description");
					oBE.ItemNumber = rs2.NZFieldValueString("ItemNumber");

					oBE.EquipmentItemID = rs2.NZFieldValueInt("EquipmentItemID");

					oBE.ContractDetailTypeID = rs2.FieldValueInt("ContractDetailTypeID");
					oBE.ParentSCContractDetailID = rs2.NZFieldValueInt("ParentContractDetailID");

					if (oBE.ParentSCContractDetailID != Basic.IDNull)
					{
						oBE.ParentBillingEquipmentIndex = iParentEquipIndex;

						// The link is checked against the parent's detail ID, so a child that does
						// not follow its own parent stops the load.
						if (oBillingContract.Equipments[oBE.ParentBillingEquipmentIndex].SCContractDetailID != oBE.ParentSCContractDetailID)
						{
							throw new AssertionFailedException("Child is not linked to the correct parent.");
						}
					}
					else
					{
						// The count is taken before the Add below, so it is the index this row
						// will have. Child rows do not change it.
						iParentEquipIndex = oBillingContract.Equipments.Count; //last item replaced with the correct logic - detailid would not work because a lease is recorded with detail id = 0 along with unlinked purchase
					}

					oBE.SCContractDetailID = rs2.FieldValueInt("ContractDetailID");

					oBE.BaseDistCodeID = rs2.NZFieldValueInt("DistCodeID");

					oBE.LocationID = rs2.NZFieldValueInt("LocationID");

					//"Field" is 0 for buy items,, always create new addr instances for each detail object
					if (rs2.FieldValueInt("ContractDetailTypeID") == (int)CoSCContractDetail.enumCDType.cdRepairAgreement)
					{
						oBE.Address = oBillingContract.Equipments[iParentEquipIndex].Address;
						oBE.City = oBillingContract.Equipments[iParentEquipIndex].City;
						oBE.State = oBillingContract.Equipments[iParentEquipIndex].State;
						oBE.Zip = oBillingContract.Equipments[iParentEquipIndex].Zip;
						oBE.Country = oBillingContract.Equipments[iParentEquipIndex].Country;
					}
					else
					{
						oBE.Address = rs2.FieldValueString("Address");
						oBE.City = rs2.FieldValueString("City");
						oBE.State = rs2.FieldValueString("State");
						oBE.Zip = rs2.FieldValueString("Zip");
						oBE.Country = rs2.FieldValueString("Country");
					}

					oBE.LocationNotes = rs2.FieldValueString("LocationNotes");

					// Equipment keeps its own tax code only when the contract or its lease uses
					// individual tax codes. Otherwise IDNull leaves the tax code to higher levels.
					if ((oBillingContract.UseIndividualTaxCodes) || (oBillingContract.LeaseUseIndividualTaxCodes))
					{
						oBE.TaxCodeID = rs2.NZFieldValueInt("TaxCodeID");
					}
					else
					{
						oBE.TaxCodeID = Basic.IDNull;
					}

					oBE.OverrideTaxable = rs2.FieldValueBool("OverrideTaxable");

					if (oBE.OverrideTaxable)
					{
						oBE.TaxExemptCodeID = rs2.NZFieldValueInt("TaxExemptCodeID");
						oBE.Taxable = rs2.NZFieldValueBool("Taxable");
					}
					else
					{
						oBE.TaxExemptCodeID = oBillingContract.TaxExemptCodeID;
						oBE.Taxable = oBillingContract.Taxable;
					}

					oBE.BranchID = rs2.NZFieldValueInt("BranchID");
					oBE.DivisionID = rs2.NZFieldValueInt("DivisionID");

					// Equipment in the contract's branch and division reuses the contract's group.
					// Any other combination needs its own lookup.
					if ((oBE.BranchID == oBillingContract.BranchID) &&
						(oBE.DivisionID == oBillingContract.DivisionID))
					{
						oBE.BalanceSheetGroupID = oBillingContract.BalanceSheetGroupID;
					}
					else
					{
						oBE.BalanceSheetGroupID = CoConnection.Instance.GL.BalanceSheetGroups.GetBalanceSheetGroupIDOrThrow
						(
							oBE.BranchID,
							oBE.DivisionID,
							Strings.StringGet(ME_NAME, "Contract", Ops.endElement) + " " + oBillingContract.ContractNumber +
							"\r\n" + Strings.StringGet(ME_NAME, "EquipmentItem", Ops.endElement) + " " + oBE.EquipmentItemNumberForGUI
						);
					}

					// For leased rows of most extended types, the contract's lease division is
					// used, and a new lookup is needed only when the branch differs. The
					// etEasternAL type uses the equipment's own division and group instead.
					if (rs2.NZFieldValueInt("ContractLeaseID") != Basic.IDNull)
					{
						if (oBillingContract.ExtendedTypeID != (int)CoSCContract.enumExtendedTypeID.etEasternAL)
						{
							if ((oBillingContract.ExtendedTypeID == (int)CoSCContract.enumExtendedTypeID.etLease) || (oBillingContract.ExtendedTypeID == (int)CoSCContract.enumExtendedTypeID.etLeaseRental))
							{
								oBE.NonAdjustedLeaseAmount = rs2.FieldValueCurrency("LeaseAmount");
							}

							oBE.LeaseDivisionID = oBillingContract.LeaseDivisionID;

							if (oBE.BranchID == oBillingContract.BranchID)
							{
								oBE.LeaseBalanceSheetGroupID = oBillingContract.LeaseBalanceSheetGroupID;
							}
							else
							{
								oBE.LeaseBalanceSheetGroupID = CoConnection.Instance.GL.BalanceSheetGroups.GetBalanceSheetGroupIDOrThrow
									(
										oBE.BranchID,
										oBE.LeaseDivisionID,
										Strings.StringGet(ME_NAME, "Contract", Ops.endElement) + " " + oBillingContract.ContractNumber +
										"\r\n" + Strings.StringGet(ME_NAME, "EquipmentItem", Ops.endElement) + " " + oBE.EquipmentItemNumberForGUI
									);
							};
						}
						else
						{
							oBE.LeaseDivisionID = oBE.DivisionID;
							oBE.LeaseBalanceSheetGroupID = oBE.BalanceSheetGroupID;
						}
					}
					else
					{
						oBE.LeaseDivisionID = oBillingContract.DivisionID;
						oBE.LeaseBalanceSheetGroupID = oBillingContract.BalanceSheetGroupID;
					}

					oBE.BaseDistCodeID = rs2.NZFieldValueInt("BaseDistributionCodeID");
					// An empty distribution code on the row inherits the contract's base
					// distribution code.
					oBE.BaseDistCodeID = oBE.BaseDistCodeID != Basic.IDNull ? oBE.BaseDistCodeID : oBillingContract.BaseDistCodeID;
					oBE.Quantity = rs2.FieldValueDouble("Quantity");
					oBE.UnitBaseAmount = rs2.NZFieldValueCurrency("UnitBaseRate");
					oBE.CurNonAdjustedBaseAmount = Numeric.RoundCurrency(rs2.NZFieldValueCurrency("BaseRate")); //initializing
					oBE.UnearnedBalance = rs2.FieldValueCurrency("UnearnedBalance");
					oBE.TempUnearnedBalance = oBE.UnearnedBalance;
					oBE.StartDate = rs2.NZFieldValueDateTime("StartDate");
					oBE.BillStartDate = rs2.NZFieldValueDateTime("BillStartDate");
					oBE.EndDate = rs2.NZFieldValueDateTime("EndDate");
					oBE.BillEndDate = rs2.NZFieldValueDateTime("BillEndDate");

					// SetStartAndEndDates derives the StartDateEx/EndDateEx values used in the
					// range checks below. It runs again when the end date is cut back for credit.
					oBE.SetStartAndEndDates(oBillingContract, oBE.StartDate, oBE.BillStartDate, oBE.EndDate, oBE.BillEndDate);

					bool bProrateEndAutoCalcForced = false;
					// When issuing credit, equipment billed to or past the contract expiry is
					// ended at expiry with automatic end proration, so that the excess can be
					// credited.
					if (oBillingContract.IssueCredit)
					{
						if (oBE.BillEndDateEx >= oBillingContract.ExpDateEx)
						{
							oBE.EndDate = oBillingContract.ExpDateEx;
							oBE.BillEndDate = oBillingContract.ExpDateEx;
							oBE.ProrateEndAutoCalc = true;
							bProrateEndAutoCalcForced = true;
							oBE.SetStartAndEndDates(oBillingContract, oBE.StartDate, oBE.BillStartDate, oBE.EndDate, oBE.BillEndDate);
						}
					}

					// Equipment must lie inside the contract term. A start before the contract
					// start or an end after the expiration throws and stops the whole contract.
					if (oBillingContract.StartDateEx > oBE.StartDateEx)
					{
						throw new ApplicationException(Strings.StringGet(ME_NAME, "ContractNumber", Ops.endElement) + " " + oBillingContract.ContractNumber + ";  " + Strings.MessageStringGet(ME_NAME, "EquipmentItemEquipmentnumberHasAStartDateBeforeTheStartDateOfTheContract", oBE.EquipmentItemNumberForGUI));
					}

					if (oBillingContract.ExpDateEx < oBE.EndDateEx)
					{
						throw new ApplicationException(Strings.StringGet(ME_NAME, "ContractNumber", Ops.endElement) + " " + oBillingContract.ContractNumber + ";  " + Strings.MessageStringGet(ME_NAME, "EquipmentItemEquipmentnumberHasAEndDateAfterTheExpirationDateOfTheContract", oBE.EquipmentItemNumberForGUI));
					}

					oBE.ProrateStartAutoCalc = rs2.FieldValueBool("ProrateStartAutoCalc") && (oBE.BillStartDate != Basic.DateNull);
					// The forced flag keeps the proration set during credit handling, because this
					// line would otherwise replace it with the row value. Proration also needs a
					// bill date; without one it stays off.
					oBE.ProrateEndAutoCalc = (rs2.FieldValueBool("ProrateEndAutoCalc") || bProrateEndAutoCalcForced) && (oBE.BillEndDate != Basic.DateNull);
					oBE.NextBaseScheduleDetailID = rs2.NZFieldValueInt("NextBaseScheduleDetailID");

					oBE.NextBaseMethod = -1;
					oBE.MaxBaseScheduleDate = rs2.NZFieldValueDateTime("MaxBaseScheduleDate");
					oBE.MaxBaseScheduleDate_CycleOf = rs2.NZFieldValueDateTime("MaxBaseScheduleDate_CycleOf");

					// Proration amounts are read only when the matching bill date exists. They are
					// rounded on load.
					if (oBE.BillStartDate != Basic.DateNull)
					{
						oBE.ProrateStartAmount = Numeric.RoundCurrency(rs2.FieldValueCurrency("ProrateStartAmount"));
					}

					if (oBE.BillEndDate != Basic.DateNull)
					{
						oBE.ProrateEndAmount = Numeric.RoundCurrency(rs2.FieldValueCurrency("ProrateEndAmount"));
					}
					oBE.BaseBilledThruDate = Basic.DateCoalesce(rs2.NZFieldValueDateTime("BaseBilledThruDate"), rs2.NZFieldValueDateTime("BaseBilledThruDateInitial"));
					oBE.TempBaseBilledThruDate = oBE.BaseBilledThruDate;
					oBE.BaseAccruedThruDate = Basic.DateCoalesce(rs2.NZFieldValueDateTime("BaseAccruedThruDate"), rs2.NZFieldValueDateTime("BaseAccruedThruDateInitial"));
					oBE.TempBaseAccruedThruDate = oBE.BaseAccruedThruDate;

					oBE.OverageBilledThruDate = Basic.DateCoalesce(rs2.NZFieldValueDateTime("OverageBilledThruDate"), rs2.NZFieldValueDateTime("OverageBilledThruDateInitial"));
					oBE.EquipmentWarrantyDate = rs2.NZFieldValueDateTime("WarrantyDate");
					oBE.ItemID = rs2.NZFieldValueInt("ItemID");
					oBE.BillCodeID = rs2.NZFieldValueInt("BillCodeID");
					// Bill code and service hour code inherit the contract values when the row has
					// none.
					oBE.BillCodeID = oBE.BillCodeID != Basic.IDNull ? oBE.BillCodeID : oBillingContract.BillCodeID;
					oBE.ServiceHourCodeID = rs2.NZFieldValueInt("ServiceHourCodeID");
					oBE.ServiceHourCodeID = oBE.ServiceHourCodeID != Basic.IDNull ? oBE.ServiceHourCodeID : oBillingContract.ServiceHourCodeID;
					oBE.BaseBillingTypeID = CoSCBillingEquipment.enumBaseBillingType.enBaseBillingBase; //default
					oBE.NextContractRateScheduleIndexToCheck = 0;
					oBE.NextEquipmentRateScheduleIndexToCheck = 0;
					oBE.CombineWithParentBaseAmount = rs2.FieldValueBool("CombineWithParentBaseAmount");


					// Lease rows load their amortization inputs and unearned balances, with Temp
					// working copies. Their index is recorded for the amortization pass after the
					// schedules are loaded.
					if (oBE.ContractDetailTypeID == (int)CoSCContractDetail.enumCDType.cdLease)
					{
						oBE.SubLeaseNumberMajor = rs2.NZFieldValueString("SubLeaseMajor");
						oBE.SubLeaseNumberMinor = rs2.NZFieldValueString("SubLeaseMinor");
						oBE.LeasePaymentStartDate = rs2.NZFieldValueDateTime("LeasePaymentStartDate");
						oBE.LeasePaymentEndDate = rs2.NZFieldValueDateTime("LeasePaymentEndDate");
						oBE.LeaseFinancedAmount = rs2.NZFieldValueCurrency("LeaseFinancedAmount");
						oBE.LeasePaymentAmount = rs2.NZFieldValueCurrency("LeasePaymentAmount");
						oBE.LeaseInterestRate = rs2.NZFieldValueDouble("LeaseInterestRate");
						oBE.PrincipalBalance = rs2.NZFieldValueCurrency("LeasePrincipalBalance");
						oBE.LeaseTerm = rs2.NZFieldValueInt("LeaseTerm");
						oBE.NonAdjustedLeaseAmount = rs2.NZFieldValueCurrency("LeaseRate");
						oBE.UnearnedLeaseBalance = rs2.FieldValueCurrency("UnearnedLeaseBalance");
						oBE.TempUnearnedLeaseBalance = oBE.UnearnedLeaseBalance;
						oBE.UnearnedInterestBalance = rs2.FieldValueCurrency("UnearnedInterestBalance");
						oBE.TempUnearnedInterestBalance = oBE.UnearnedInterestBalance;
						oBE.UnearnedLeasePostTermBalance = rs2.FieldValueCurrency("UnearnedLeasePostTermBalance");
						oBE.TempUnearnedLeasePostTermBalance = oBE.UnearnedLeasePostTermBalance;
						revLeaseEquipmentIndices.Add(oBillingContract.Equipments.Count);
					}

					// In accrual mode, the true-up date of each distribution type defaults to the
					// last base billing date with a zero billed-ahead amount. The accrual result
					// sets below may replace both.
					if (iMode == cintDateModeAccrual)
					{
						if (oBE.ContractDetailTypeID == (int)CoSCContractDetail.enumCDType.cdServiceAgreement)
						{
							oBE.BilledAmountForAllBillingsAheadOfTheAccrualCycle_Base = 0;
							oBE.SetAccrualTrueUpDate(CoSCContractBaseDistributionDetail.enumDistCodeDetailType.enBase, oBillingContract.NonAdjustedBaseLastBillingDate);
						}
						else
						{
							oBE.BilledAmountForAllBillingsAheadOfTheAccrualCycle_Lease = 0;
							oBE.BilledAmountForAllBillingsAheadOfTheAccrualCycle_Interest = 0;
							oBE.BilledAmountForAllBillingsAheadOfTheAccrualCycle_LeasePostTerm = 0;

							oBE.SetAccrualTrueUpDate(CoSCContractBaseDistributionDetail.enumDistCodeDetailType.enLease, oBillingContract.NonAdjustedBaseLastBillingDate);
							oBE.SetAccrualTrueUpDate(CoSCContractBaseDistributionDetail.enumDistCodeDetailType.enInterestPrincipal, oBillingContract.NonAdjustedBaseLastBillingDate);
							oBE.SetAccrualTrueUpDate(CoSCContractBaseDistributionDetail.enumDistCodeDetailType.enLeasePostTerm, oBillingContract.NonAdjustedBaseLastBillingDate);
						}
					}

					oBillingContract.Equipments.Add(oBE);
					rs2.MoveNext();
				}

				// Rows carry a 1-based BillingEquipmentIndex, so the procedure must number
				// equipment in the same order as the equipment result set above.
				rs2.NextResults(); // base rate schedules table
				while (rs2.HasMoreRecords())
				{
					int itBillingEquipmentIndex = rs2.FieldValueInt("BillingEquipmentIndex") - 1;
					CoSCBillingEquipment balBillingEquip = oBillingContract.Equipments[itBillingEquipmentIndex];
					CoSCContractRateSchedule oCSES = new CoSCContractRateSchedule();
					oCSES.DetailID = rs2.FieldValueInt("DetailID");
					oCSES.Method = rs2.NZFieldValueInt("Method");
					oCSES.RateIncreaseValue = rs2.NZFieldValueDouble("RateIncreaseValue");
					oCSES.RoundNoDigits = rs2.NZFieldValueInt("RoundNoDigits");
					oCSES.BeginDate = rs2.FieldValueDateTime("BeginDate");
					oCSES.CycleMethod = rs2.NZFieldValueInt("CycleMethod");
					oCSES.CycleFromDate = rs2.NZFieldValueDateTime("CycleFromDate");
					oCSES.CycleToDate = rs2.NZFieldValueDateTime("CycleToDate");
					oCSES.NonAdjustedCycleFromDate = rs2.NZFieldValueDateTime("NonAdjustedCycleFromDate");
					oCSES.NonAdjustedCycleToDate = rs2.NZFieldValueDateTime("NonAdjustedCycleToDate");
					oCSES.BaseRatePeriod = rs2.NZFieldValueInt("BaseRatePeriod");
					oCSES.BaseRatePeriodType = (CoSCContract.enumBaseRatePeriodType)(rs2.FieldValueInt("BaseRatePeriodType"));
					oCSES.BilledAmount = rs2.NZFieldValueCurrency("BaseAmount");
					oCSES.BillingStartDate = rs2.NZFieldValueDateTime("BillingStartDate");
					oCSES.DistCodeDetailTypeID = (CoSCContractBaseDistributionDetail.enumDistCodeDetailType)rs2.FieldValueInt("DistCodeDetailTypeID");

					oCSES.PrincipalAmount = rs2.NZFieldValueCurrency("PrincipalAmount");
					oCSES.InterestAmount = rs2.NZFieldValueCurrency("InterestAmount");

					SetMonthsAndDaysFromDateRange(oCSES); //no hit to db

					// Rows with an empty DetailID widen the historical range. The minimum ignores
					// DateNull from-dates, and the maximum takes the last such row's to-date, so
					// it depends on row order.
					if (oCSES.DetailID == Basic.IDNull) //detailID should not be null for now
					{
						if ((balBillingEquip.MinHistoricalScheduleDate == Basic.DateNull) || ((balBillingEquip.MinHistoricalScheduleDate > oCSES.CycleFromDate) && (oCSES.CycleFromDate != Basic.DateNull)))
							balBillingEquip.MinHistoricalScheduleDate = oCSES.CycleFromDate;

						balBillingEquip.MaxHistoricalScheduleDate = oCSES.CycleToDate; //this is less lifely to birng issues than the above
					}

					#region change start date for opening balance detail
					// Same opening-balance realignment as for contract schedules: the begin date
					// becomes the latest cycle boundary at or before it, counted back from the
					// last billing date.
					if (iMode == cintDateModeBilling)
					{
						if (oBillingContract.BaseBillingCycleID != Basic.IDNull)
						{
							if (rs2.FieldValueBool("OpeningBalanceAdjustment"))
							{
								DateTime backCycleDate = oBillingContract.NonAdjustedBaseLastBillingDate;
								while (oCSES.BeginDate < backCycleDate)
								{
									backCycleDate = oBillingContract.BaseBillingCycle.SubtractCycle(backCycleDate);
								}
								oCSES.BeginDate = backCycleDate;
							}
						}
					}
					#endregion

					balBillingEquip.BaseRateSchedules.Add(oCSES);

					oCSES = null;
					rs2.MoveNext();
				}


				// Automatic rate updates run only when the registry option is on, the contract
				// sums individual base rates and its base cycle is non-zero. They run after every
				// equipment schedule is loaded: each equipment item first, then the contract.
				if (CoDBUtilities.ClientRegistry.EnableItemContractRates_AutoUpdateWhenBilling && oBillingContract.SumIndividualBaseRates)
				{
					if (oBillingContract.BaseCycleMonths != 0 || oBillingContract.BaseCycleDays != 0)
					{
						for (int ilocEIdx = 0; ilocEIdx < oBillingContract.Equipments.Count; ilocEIdx++)
						{
							oBillingContract.Equipments[ilocEIdx].InsertItemContractRates_AutoUpdateWhenBilling_RateScheduleDetails(oBillingContract, dtBillingDate, colBaseCycleCharges);
						}

						oBillingContract.InsertItemContractRates_AutoUpdateWhenBilling_RateScheduleDetails(dtBillingDate);

					}
				}
				#region Amortization SchedulesInAllEquipment

				// Amortization is built only for the lease rows recorded during the equipment
				// load, using the schedules loaded just above.
				for (int ilocEIdx = 0; ilocEIdx < revLeaseEquipmentIndices.Count; ilocEIdx++)
				{
					oBillingContract.Equipments[revLeaseEquipmentIndices[ilocEIdx]].PopulateAmortizationScheduleAndRateSchedule(oBillingContract, iMode, dtBillingDate);
				}
				#endregion

				rs2.NextResults(); // equipment additional charges
				while (rs2.HasMoreRecords())
				{
					// Equipment misc charges also use a 1-based equipment index from the
					// procedure.
					int bmebic_EquipmentIndex = rs2.FieldValueInt("BillingEquipmentIndex") - 1;
					CoSCBillingEquipment bmebic_BillingEquip = oBillingContract.Equipments[bmebic_EquipmentIndex];
					CoSCBillingContractMiscCharge bmebic_BillingMiscCharge = new CoSCBillingContractMiscCharge();

					bmebic_BillingMiscCharge.ContractDetailMiscChargeID = rs2.NZFieldValueInt("MiscChargeID");
					bmebic_BillingMiscCharge.ChargeCodeID = rs2.NZFieldValueInt("ChargeCodeID");
					bmebic_BillingMiscCharge.ChargeCode = rs2.NZFieldValueString("MiscChargeCode");
					bmebic_BillingMiscCharge.Description = rs2.NZFieldValueString("Description");
					bmebic_BillingMiscCharge.Quantity = rs2.NZFieldValueDouble("Quantity");
					bmebic_BillingMiscCharge.Rate = rs2.NZFieldValueDouble("Rate");
					bmebic_BillingMiscCharge.BillingEnabled = rs2.FieldValueBool("BillingEnabled");
					bmebic_BillingMiscCharge.BillWithID = (MiscChargeBillWiths)rs2.NZFieldValueInt("BillWithID");
					bmebic_BillingMiscCharge.BillFrequencyID = (MiscChargeBillFrequencies)rs2.NZFieldValueInt("BillFrequencyID");
					bmebic_BillingMiscCharge.BillStartDate = rs2.NZFieldValueDateTime("BillStartDate");
					bmebic_BillingMiscCharge.BillEndDate = rs2.NZFieldValueDateTime("BillEndDate");
					bmebic_BillingMiscCharge.GLID = rs2.NZFieldValueInt("GLID") != Basic.IDNull ? rs2.FieldValueInt("GLID") : oBillingContract.MiscChargeGLID;
					bmebic_BillingMiscCharge.DeptID = rs2.NZFieldValueInt("DeptID") != Basic.IDNull ? rs2.FieldValueInt("DeptID") : oBillingContract.MiscChargeDeptID;
					bmebic_BillingMiscCharge.Method = rs2.FieldValueInt("Method");
					bmebic_BillingMiscCharge.PercentMinimumAmountIsSet = !rs2.FieldValueIsNull("PercentMinimumAmount");
					bmebic_BillingMiscCharge.PercentMinimumAmount = rs2.NZFieldValueCurrency("PercentMinimumAmount");
					bmebic_BillingMiscCharge.PercentMaximumAmountIsSet = !rs2.FieldValueIsNull("PercentMaximumAmount");
					bmebic_BillingMiscCharge.PercentMaximumAmount = rs2.NZFieldValueCurrency("PercentMaximumAmount");

					// A charge with its own branch and division gets its own group. Otherwise it
					// inherits from its equipment, not from the contract.
					if ((rs2.NZFieldValueInt("BranchID") != Basic.IDNull) && (rs2.NZFieldValueInt("DivisionID") != Basic.IDNull))
					{
						bmebic_BillingMiscCharge.BranchID = rs2.FieldValueInt("BranchID");
						bmebic_BillingMiscCharge.DivisionID = rs2.NZFieldValueInt("DivisionID");
						bmebic_BillingMiscCharge.BalanceSheetGroupID = CoConnection.Instance.GL.BalanceSheetGroups.GetBalanceSheetGroupIDOrThrow
						(
							bmebic_BillingMiscCharge.BranchID,
							bmebic_BillingMiscCharge.DivisionID,
							Strings.StringGet(ME_NAME, "Contract", Ops.endElement) + " " + oBillingContract.ContractNumber +
							"\r\n" + Strings.StringGet(ME_NAME, "EquipmentItem", Ops.endElement) + " " + bmebic_BillingEquip.EquipmentItemNumberForGUI +
							"\r\n" + Strings.StringGet(ME_NAME, "MiscCharge", Ops.endElement) + " " + bmebic_BillingMiscCharge.ChargeCode
						);
					}
					else
					{
						bmebic_BillingMiscCharge.BranchID = bmebic_BillingEquip.BranchID;
						bmebic_BillingMiscCharge.DivisionID = bmebic_BillingEquip.DivisionID;
						bmebic_BillingMiscCharge.BalanceSheetGroupID = bmebic_BillingEquip.BalanceSheetGroupID;
					}

					//Tax Code prority order = misc charge -> equipment -> contract
					if (rs2.NZFieldValueInt("TaxCodeID") != Basic.IDNull)
					{
						bmebic_BillingMiscCharge.TaxCodeID = rs2.FieldValueInt("TaxCodeID");
					}
					else if (bmebic_BillingEquip.TaxCodeID != Basic.IDNull)
					{
						bmebic_BillingMiscCharge.TaxCodeID = bmebic_BillingEquip.TaxCodeID;
					}
					else
					{
						bmebic_BillingMiscCharge.TaxCodeID = oBillingContract.TaxCodeID;
					}

					// Taxability follows the same priority as the tax code: the row override
					// first, then an equipment override, then the contract.
					if (rs2.FieldValueBool("OverrideTaxable"))
					{
						bmebic_BillingMiscCharge.TaxExemptCodeID = rs2.NZFieldValueInt("TaxExemptCodeID");
						bmebic_BillingMiscCharge.Taxable = rs2.NZFieldValueBool("Taxable");
					}
					else if (bmebic_BillingEquip.OverrideTaxable)
					{
						bmebic_BillingMiscCharge.TaxExemptCodeID = bmebic_BillingEquip.TaxExemptCodeID;
						bmebic_BillingMiscCharge.Taxable = bmebic_BillingEquip.Taxable;
					}
					else
					{
						bmebic_BillingMiscCharge.TaxExemptCodeID = oBillingContract.TaxExemptCodeID;
						bmebic_BillingMiscCharge.Taxable = oBillingContract.Taxable;
					}

					// Tax flags come from the row when a charge code exists. Otherwise the
					// contract's misc charge flags are used.
					bmebic_BillingMiscCharge.TaxFlagID = bmebic_BillingMiscCharge.ChargeCodeID != Basic.IDNull ? rs2.FieldValueInt("TaxFlagID") : oBillingContract.MiscChargeTaxFlagID;
					bmebic_BillingMiscCharge.TaxFlag = bmebic_BillingMiscCharge.ChargeCodeID != Basic.IDNull ? rs2.FieldValueInt("TaxFlag") : oBillingContract.MiscChargeTaxFlag;

					bmebic_BillingMiscCharge.LocationID = rs2.NZFieldValueInt("LocationID");
					bmebic_BillingMiscCharge.Address = rs2.FieldValueString("Address");
					bmebic_BillingMiscCharge.City = rs2.FieldValueString("City");
					bmebic_BillingMiscCharge.State = rs2.FieldValueString("State");
					bmebic_BillingMiscCharge.Zip = rs2.FieldValueString("Zip");
					bmebic_BillingMiscCharge.County = rs2.FieldValueString("County");
					bmebic_BillingMiscCharge.Country = rs2.FieldValueString("Country");


					bmebic_BillingEquip.MiscCharges.Add(bmebic_BillingMiscCharge);
					rs2.MoveNext();
				}

				rs2.NextResults(); //meter group results
				while (rs2.HasMoreRecords())
				{
					// One object per contract meter group. Its index in MeterGroups is the 1-based
					// BillingMeterGroupIndex minus one that the following result sets use.
					CoSCBillingMeterGroup oBMG = new CoSCBillingMeterGroup();
					oBMG.ContractID = rs2.FieldValueInt("ContractID");
					oBMG.ContractMeterGroupID = rs2.FieldValueInt("ContractMeterGroupID");
					oBMG.ContractMeterGroup = rs2.FieldValueString("ContractMeterGroup");
					oBMG.Description = rs2.FieldValueString("Description");
					oBMG.ApplyToExpiration = rs2.NZFieldValueBool("ApplyToExpiration");
					oBMG.OverageDistID = rs2.NZFieldValueInt("OverageTypeID");
					oBMG.BaseDistID = rs2.NZFieldValueInt("BaseDistributionCodeID");
					oBMG.BillMeterGroupBaseAmount = rs2.FieldValueBool("BillMeterGroupBaseAmount");
					oBMG.BilledCoveredCopiesBalance = rs2.FieldValueDouble("BilledCoveredCopiesBalance");
					oBMG.TempBilledCoveredCopiesBalance = oBMG.BilledCoveredCopiesBalance;
					oBMG.NextCoveredCopies = rs2.NZFieldValueDouble("NextCoveredCopies");
					oBMG.NonAdjustedNextCoveredCopies = oBMG.NextCoveredCopies;
					oBMG.NextCoveredCopiesDate = rs2.NZFieldValueDateTime("NextCoveredCopiesDate");
					oBMG.NonAdjustedNextCoveredCopiesDate = oBMG.NextCoveredCopiesDate;
					oBMG.CoveredCopiesPer = (Consts.enmCoveredCopiesPer)rs2.FieldValueInt("CoveredCopiesPer");
					oBMG.BaseRatePerCopy = rs2.FieldValueDouble("BaseRatePerCopy");
					oBMG.NonAdjustedBaseRatePerCopy = oBMG.BaseRatePerCopy;
					oBMG.RoundBaseAmountDigits = rs2.FieldValueInt("RoundBaseAmountDigits");
					oBMG.UnearnedBalance = rs2.FieldValueCurrency("UnearnedBalance");
					oBMG.TempUnearnedBalance = oBMG.UnearnedBalance;

					// MG billing cycle
					oBMG.OverageBillingCycleID = rs2.NZFieldValueInt("OverageBillingCycleID");

					// A group with its own overage cycle keeps its own last and next dates.
					// Otherwise it copies the contract's overage cycle shape.
					if (oBMG.OverageBillingCycleID != Basic.IDNull)
					{
						oBMG.NonAdjustedOverageLastBillingDate = rs2.NZFieldValueDateTime("OverageLastBillingDate");
						oBMG.NonAdjustedOverageNextBillingDate = rs2.NZFieldValueDateTime("OverageNextBillingDate");
						oBMG.TempOverageLastBillingDate = oBMG.NonAdjustedOverageLastBillingDate; // db Now
						oBMG.TempOverageNextBillingDate = oBMG.NonAdjustedOverageNextBillingDate; // future dt, May be used if needed
						oBMG.OverageCycleMonths = oBMG.OverageBillingCycle.NumberOfMonths();
						oBMG.OverageCycleDays = oBMG.OverageBillingCycle.Days;


					}
					else
					{

						oBMG.OverageCycleMonths = oBillingContract.OverageCycleMonths;
						oBMG.OverageCycleDays = oBillingContract.OverageCycleDays;
					}
					// Group unearned balances are taken out of the contract's balance and its
					// working copy. For example, a contract balance of 500.00 with one group
					// holding 200.00 leaves 300.00 for the contract.
					oBillingContract.UnearnedBalance -= oBMG.UnearnedBalance;
					oBillingContract.TempUnearnedBalance -= oBMG.UnearnedBalance;  // TempUnearned is used in rate schedule functions 

					oBMG.OverageMethodID = rs2.FieldValueInt("OverageMethodID");
					oBMG.UseOverages = rs2.NZFieldValueBool("UseOverages");
					// CoveredCopies starts at 0 while the stored value is kept as
					// NonAdjustedCoveredCopies, so covered copies are worked out again by the
					// calculation.
					oBMG.CoveredCopies = 0;
					oBMG.NonAdjustedCoveredCopies = rs2.NZFieldValueDouble("CoveredCopies");
					oBMG.CreditRate = rs2.NZFieldValueDouble("CreditRate");
					oBMG.NextBaseScheduleDetailID = rs2.NZFieldValueInt("NextBaseScheduleDetailID");
					oBMG.NextBaseIncreaseDate = rs2.NZFieldValueDateTime("NextBaseIncreaseDate");
					oBMG.NextOvgScheduleDetailID = rs2.NZFieldValueInt("NextOvgScheduleDetailID");
					oBMG.NextOvgIncreaseDate = rs2.NZFieldValueDateTime("NextOvgIncreaseDate");

					oBMG.NextContractRateScheduleIndexToCheck = 0;
					oBMG.NextMeterGroupRateScheduleIndexToCheck = 0;

					oBMG.NextBaseMethod = -1;
					oBMG.NextOvgMethod = -1;

					oBMG.MaxOvgScheduleDate = rs2.NZFieldValueDateTime("MaxOvgScheduleDate");
					oBMG.MaxBaseScheduleDate = rs2.NZFieldValueDateTime("MaxBaseScheduleDate");

					oBMG.OverageCyclesBilled = 0; //there is no overage in an append contract (only base)

					oBMG.ApplyToMinimumBilling = rs2.NZFieldValueBool("ApplyToMinimumBilling");
					oBillingContract.MeterGroups.Add(oBMG);
					oBMG = null;

					rs2.MoveNext();
				}

				// Each overage tier row is added to the meter group given by its 1-based index and
				// takes the group's credit rate.
				rs2.NextResults();   // MG Ovg old
				while (rs2.HasMoreRecords())
				{
					int iBMGIdx = rs2.FieldValueInt("BillingMeterGroupIndex") - 1;
					CoSCBillingMeterGroup oBMG = oBillingContract.MeterGroups[iBMGIdx];
					CoSCBillingOvgCharge oOC = new CoSCBillingOvgCharge();
					oOC.OverageDetailID = rs2.FieldValueInt("OverageDetailID");
					oOC.OverageRate = rs2.NZFieldValueDouble("Rate");
					oOC.CreditRate = oBMG.CreditRate;
					oOC.RangeEnding = rs2.NZFieldValueInt("RangeEnding");
					oBMG.OvgCharges.Add(oOC);
					oOC = null;
					oBMG = null;

					rs2.MoveNext();
				}

				rs2.NextResults();   // MG Ovg schedules
				while (rs2.HasMoreRecords())
				{
					int iBMGIdx = rs2.FieldValueInt("BillingMeterGroupIndex") - 1;
					CoSCBillingMeterGroup oBMG = oBillingContract.MeterGroups[iBMGIdx];

					CoSCContractRateSchedule oMGCSRS = new CoSCContractRateSchedule();
					oMGCSRS.DetailID = rs2.FieldValueInt("DetailID");
					oMGCSRS.Method = rs2.NZFieldValueInt("Method");
					oMGCSRS.RateIncreaseValue = rs2.NZFieldValueDouble("RateIncreaseValue");
					oMGCSRS.RoundNoDigits = rs2.NZFieldValueInt("RoundNoDigits");
					oMGCSRS.BeginDate = rs2.FieldValueDateTime("BeginDate");
					oMGCSRS.CycleMethod = rs2.NZFieldValueInt("CycleMethod");
					oBMG.OvgRateSchedules.Add(oMGCSRS);
					oMGCSRS = null;
					oBMG = null;

					rs2.MoveNext();
				}

				// Meter-group base schedules get the same opening-balance realignment as contract
				// and equipment schedules.
				rs2.NextResults();   // MG base schedules
				while (rs2.HasMoreRecords())
				{
					int iBMGIdx = rs2.FieldValueInt("BillingMeterGroupIndex") - 1;
					CoSCBillingMeterGroup oBMG = oBillingContract.MeterGroups[iBMGIdx];

					CoSCContractRateSchedule oMGCSRS = new CoSCContractRateSchedule();
					oMGCSRS.DetailID = rs2.FieldValueInt("DetailID");
					oMGCSRS.Method = rs2.NZFieldValueInt("Method");
					oMGCSRS.RateIncreaseValue = rs2.NZFieldValueDouble("RateIncreaseValue");
					oMGCSRS.RoundNoDigits = rs2.NZFieldValueInt("RoundNoDigits");
					oMGCSRS.BeginDate = rs2.FieldValueDateTime("BeginDate");
					oMGCSRS.CycleMethod = rs2.NZFieldValueInt("CycleMethod");

					if (iMode == cintDateModeBilling)
					{
						if (oBillingContract.BaseBillingCycleID != Basic.IDNull)
						{
							if (rs2.FieldValueBool("OpeningBalanceAdjustment"))
							{
								DateTime backCycleDate = oBillingContract.NonAdjustedBaseLastBillingDate;
								while (oMGCSRS.BeginDate < backCycleDate)
								{
									backCycleDate = oBillingContract.BaseBillingCycle.SubtractCycle(backCycleDate);
								}
								oMGCSRS.BeginDate = backCycleDate;
							}
						}
					}

					oBMG.MGBaseRateSchedules.Add(oMGCSRS);
					oMGCSRS = null;
					oBMG = null;

					rs2.MoveNext();
				}

				rs2.NextResults();   // MG Meters
				while (rs2.HasMoreRecords())
				{
					// Each meter row names both its meter group and its equipment, so the meter
					// links to the equipment object already loaded.
					int iBMGIdx = rs2.FieldValueInt("BillingMeterGroupIndex") - 1;
					int iBEIdx = rs2.FieldValueInt("BillingEquipmentIndex") - 1;
					CoSCBillingMeterGroup oBMG = oBillingContract.MeterGroups[iBMGIdx];
					CoSCBillingEquipment oBE = oBillingContract.Equipments[iBEIdx];

					CoSCBillingMeter oBM = new CoSCBillingMeter();
					oBM.BillingEquipment = oBE;
					oBM.MeterID = rs2.FieldValueInt("MeterID");
					oBM.MeterType = rs2.FieldValueString("MeterType");
					oBM.MeterDescription = rs2.FieldValueString("MeterDescription");
					oBM.EquipmentID = rs2.FieldValueInt("EquipmentID");
					oBM.SCContractDetailID = rs2.FieldValueInt("ContractDetailID");
					oBM.ActualMonthlyVolume = rs2.NZFieldValueDouble("ActualMonthlyVolume");
					// A stored actual monthly volume replaces the expected volume. Otherwise the
					// expected volume is used.
					if (rs2.FieldValue("ActualMonthlyVolume") != DBNull.Value)
					{
						oBM.ExpectedMonthlyVolume = rs2.NZFieldValueDouble("ActualMonthlyVolume");
					}
					else
						oBM.ExpectedMonthlyVolume = rs2.NZFieldValueDouble("ExpectedMonthlyVolume");
					oBM.StartCoveredCopies = rs2.NZFieldValueDouble("StartCoveredCopies");
					oBM.ProrateStartAutoCalculate = rs2.FieldValueBool("ProrateStartAutoCalculate");
					oBM.ProrateStartCoveredCopies = rs2.NZFieldValueDouble("ProrateStartCoveredCopies");
					oBM.EndCoveredCopies = rs2.NZFieldValueDouble("EndCoveredCopies");
					oBM.ProrateEndAutoCalculate = rs2.FieldValueBool("ProrateEndAutoCalculate");
					oBM.ProrateEndCoveredCopies = rs2.NZFieldValueDouble("ProrateEndCoveredCopies");
					oBM.BilledCoveredCopiesBalance = rs2.NZFieldValueDouble("BilledCoveredCopiesBalance");
					oBM.UnearnedBalance = rs2.FieldValueCurrency("UnearnedBalance");
					oBM.UnearnedCoveredCopiesBalance = rs2.NZFieldValueDouble("UnearnedCoveredCopiesBalance");
					oBM.TempUnearnedBalance = oBM.UnearnedBalance;
					oBM.TempUnearnedCoveredCopiesBalance = oBM.UnearnedCoveredCopiesBalance;
					oBM.BilledCoveredCopiesBalance = rs2.NZFieldValueDouble("BilledCoveredCopiesBalance");
					oBM.TempBilledCoveredCopiesBalance = oBM.BilledCoveredCopiesBalance;

					// Each group keeps the earliest start and latest end across the equipment of
					// its meters.
					if ((oBMG.MinEquipmentStartDate > oBE.StartDateEx) ||
						(oBMG.MinEquipmentStartDate == Basic.DateNull))
						oBMG.MinEquipmentStartDate = oBE.StartDateEx;

					if (oBMG.MaxEquipmentEndDate < oBE.EndDateEx)
						oBMG.MaxEquipmentEndDate = oBE.EndDateEx;

					// Any unearned amount or unearned copies on a meter flags its equipment as
					// having meter-group unearned balance.
					if (oBM.UnearnedBalance != 0 || oBM.UnearnedCoveredCopiesBalance != 0)
					{
						oBM.BillingEquipment.MGUnearnedBalanceExists = true;
					}
					// In accrual mode, equipment counts as active on a base-amount group when it
					// has no end date, is not billed exactly to its bill end date, or still has
					// unearned amounts.
					if (
					(iMode == cintDateModeAccrual && oBMG.BillMeterGroupBaseAmount)
					&&
					(oBE.EndDate == Basic.DateNull
					|| oBE.BillEndDate != oBE.BaseBilledThruDate.AddDays(1)
					|| (oBM.UnearnedBalance != 0 || oBM.UnearnedCoveredCopiesBalance != 0)
					)
					) //No baseamount MG without overage
					{
						oBE.ThisEquipmentIsOnAnActiveMeterGroupWithBaseAmount = true;
					}
					// The billing-mode test is the same, except that a non-zero billed
					// covered-copies balance takes the place of the unearned test.
					if (
					(iMode == cintDateModeBilling && oBMG.BillMeterGroupBaseAmount)
					&&
					(oBE.EndDate == Basic.DateNull
					|| oBE.BillEndDate != oBE.BaseBilledThruDate.AddDays(1)
					|| oBM.BilledCoveredCopiesBalance != 0
					)
					)
					{
						oBE.ThisEquipmentIsOnAnActiveMeterGroupWithBaseAmount = true;
					}
					oBMG.Meters.Add(oBM);
					oBM = null;
					oBMG = null;

					rs2.MoveNext();
				}


				rs2.NextResults();   // MG overage cycles
				if (rs2.HasMoreRecords())
				{
					CoSCBillingMeterGroup oBMG = null;
					int BMGCurrentIndex = Consts.INDEX_INVALID;

					// Rows are grouped by meter group. When the index changes, the previous
					// group's history is prepared, so the rows of one group must be next to each
					// other.
					while (rs2.HasMoreRecords())
					{
						int iBMGIdx = rs2.FieldValueInt("BillingMeterGroupIndex") - 1;
						if ((BMGCurrentIndex != iBMGIdx) && (oBMG != null))
						{
							oBMG.PrepHistoricalOverageCycleCharges(); //: by the time this method is called we have all historical information including 
						}

						oBMG = oBillingContract.MeterGroups[iBMGIdx];




						CoSCBillingMeterGroupOverageCycleCharge oBMGOvgC = new CoSCBillingMeterGroupOverageCycleCharge();

						oBMGOvgC.OverageFromDate = rs2.FieldValueDateTime("OverageFromDate");
						// One day is added to the stored to-date, so overage cycles carry an end
						// date one day past the stored value.
						oBMGOvgC.OverageToDate = rs2.FieldValueDateTime("OverageToDate").AddDays(1);
						oBMGOvgC.NonAdjustedOverageFromDate = rs2.FieldValueDateTime("OverageFromDate");
						oBMGOvgC.NonAdjustedOverageToDate = rs2.FieldValueDateTime("OverageToDate").AddDays(1);
						oBMGOvgC.CoveredCopies = rs2.NZFieldValueDouble("CoveredCopies");
						oBMGOvgC.NonAdjustedCoveredCopies = rs2.NZFieldValueDouble("NonAdjustedCoveredCopies");

						// Meters must already be loaded on the group, because PopulateMeters reads
						// them from oBMG.
						oBMGOvgC.PopulateMeters(oBMG);


						oBMG.AllOverageCycleCharges.Add(oBMGOvgC);
						oBMGOvgC = null;
						BMGCurrentIndex = iBMGIdx;
						rs2.MoveNext();
					}

					//handle last meter group added
					if (oBMG != null)
					{
						oBMG.PrepHistoricalOverageCycleCharges();
						oBMG = null;
					}

				}

				// These result sets exist only in accrual mode. Reading them in billing mode would
				// shift every set that follows.
				if (iMode == cintDateModeAccrual)
				{
					#region Accrual Base true up Billing

					rs2.NextResults(); // Get Unbilled within accrual cycle

					if (rs2.HasMoreRecords())
					{
						oBillingContract.BilledBaseAmountForAllBillingsAheadOfTheAccrualCycle = rs2.NZFieldValueCurrency("BilledBaseAmount");

						oBillingContract.AccrualTrueUpDate = rs2.NZFieldValueDateTime("MinBaseFromDate");
						// When no unbilled line lies within the accrual cycle, the contract-level
						// true-up date falls back to the last base billing date.
						if (oBillingContract.AccrualTrueUpDate == Basic.DateNull)
						{
							//if no unbilled line item within accrual cycle, set 
							oBillingContract.AccrualTrueUpDate = oBillingContract.NonAdjustedBaseLastBillingDate;
						}
					}

					rs2.NextResults(); // Get Unbilled within accrual cycle by distributed code (Equipment/ Lease)
					while (rs2.HasMoreRecords())//populate equipment wise
					{
						int billEquipmentIndex = rs2.FieldValueInt("BillingEquipmentIndex") - 1;
						CoSCBillingEquipment tempBillEquipmentIndex = oBillingContract.Equipments[billEquipmentIndex];
						CoSCContractBaseDistributionDetail.enumDistCodeDetailType distCodeDetailTypeID = (CoSCContractBaseDistributionDetail.enumDistCodeDetailType)rs2.NZFieldValueInt("DistCodeDetailTypeID");

						tempBillEquipmentIndex.SetBilledAmountForAllBillingsAheadOfTheAccrualCycle(distCodeDetailTypeID, rs2.NZFieldValueCurrency("BilledBaseAmount"));

						// Per-equipment true-up values replace the defaults set during the
						// equipment load, and each row covers one distribution type. A missing
						// from-date falls back to the last base billing date.
						tempBillEquipmentIndex.SetAccrualTrueUpDate(distCodeDetailTypeID, rs2.NZFieldValueDateTime("MinBaseFromDate"));
						if (tempBillEquipmentIndex.GetAccrualTrueUpdateDate(distCodeDetailTypeID) == Basic.DateNull)
						{
							//if no unbilled line item within accrual cycle, set 
							tempBillEquipmentIndex.SetAccrualTrueUpDate(distCodeDetailTypeID, oBillingContract.NonAdjustedBaseLastBillingDate);
						}

						rs2.MoveNext();
					}
					#endregion

					#region Base Cycle Charges
					rs2.NextResults(); // Base cycle occurances  - This Second rs ins NOT ordered. Need to get across meter groups
					if (rs2.HasMoreRecords())
					{
						CoSCBillingMeter oBM = null;
						int tempInt = Consts.INDEX_INVALID;
						int tempIntM = Consts.INDEX_INVALID;
						while (rs2.HasMoreRecords())
						{
							int iBMGIdx = rs2.FieldValueInt("BillingMeterGroupIndex") - 1;
							int iBMIdx = rs2.FieldValueInt("BillingMeterIndex") - 1;
							CoSCBillingMeterGroup oBMG = oBillingContract.MeterGroups[iBMGIdx];
							// History is prepared whenever the pair of group and meter index
							// changes. A meter whose rows are not consecutive would be prepared
							// more than once.
							if ((tempInt != iBMGIdx) || (tempIntM != iBMIdx))
							{
								if (oBM != null)
								{
									oBM.PrepHistoricalBaseCycleCharges(); //: by the time this method is called we have all historical information including 
								}

								oBM = oBMG.Meters[iBMIdx];
							}

							CoSCBillingMeterBaseCycleCharge oBMBaseC = null;

							//This entry is needed to calc the covered copies / shortage for that period where one not available for such equipments
							if (iMode == cintDateModeAccrual && rs2.FieldValueDateTime("BaseFromDate") > oBillingContract.NonAdjustedBaseLastAccrualDate
								&& oBM.HistoricalBaseCycleCharges.Count == 0 && oBM.BillingEquipment.StartDateEx < rs2.FieldValueDateTime("BaseFromDate"))
							{
								oBMBaseC = new CoSCBillingMeterBaseCycleCharge();
								oBMBaseC.BaseFromDate = oBillingContract.NonAdjustedBaseLastAccrualDate;
								oBMBaseC.BaseToDate = rs2.FieldValueDateTime("BaseFromDate");
								oBMBaseC.DistBilledCoveredCopies = 0;
								oBMBaseC.DistBaseAmount = 0;
								oBM.HistoricalBaseCycleCharges.Add(oBMBaseC);
								oBMBaseC = null;

							}
							oBMBaseC = new CoSCBillingMeterBaseCycleCharge();

							oBMBaseC.BaseFromDate = rs2.FieldValueDateTime("BaseFromDate");
							oBMBaseC.BaseToDate = rs2.FieldValueDateTime("BaseToDate");
							oBMBaseC.DistBilledCoveredCopies = rs2.FieldValueDouble("DistBilledCoveredCopies");
							oBMBaseC.DistBaseAmount = rs2.FieldValueCurrency("DistBaseAmount");
							oBM.HistoricalBaseCycleCharges.Add(oBMBaseC);
							tempInt = iBMGIdx;
							tempIntM = iBMIdx;
							oBMBaseC = null;
							oBMG = null;
							rs2.MoveNext();
						}

						//handle last meter added
						if (oBM != null)
						{
							oBM.PrepHistoricalBaseCycleCharges();
							oBM = null;
						}
					}
					#endregion
				}

				rs2.NextResults();    // Cutoff for Temp_MGUnbilledOverages
				if (rs2.HasMoreRecords())
				{
					// The contract's overage minimum header is set only when this result set has a
					// row. The two sets that follow add details to it.
					CoSCQBillingContractOverageMinimums locContractSpecificOverageMin = new CoSCQBillingContractOverageMinimums();
					locContractSpecificOverageMin.LoadForPhase1(rs2);
					oBillingContract.ContractOverageMinimums = locContractSpecificOverageMin;
				}

				rs2.NextResults(); // minimum detail
				if (rs2.HasMoreRecords())
				{
					while (rs2.HasMoreRecords())
					{
						CoSCQBillingContractOverageMinimumDetails locContractSpecificOverageMinDetail = new CoSCQBillingContractOverageMinimumDetails();
						locContractSpecificOverageMinDetail.LoadForPhase1(rs2);
						oBillingContract.ContractOverageMinimums.OverageMinimumBillingDetails.Add(locContractSpecificOverageMinDetail);
						rs2.MoveNext();
					}
				}
				rs2.NextResults(); // Ovg min MGs
				if (rs2.HasMoreRecords())
				{
					while (rs2.HasMoreRecords())
					{
						CoSCQBillingContractOverageMinimumMeterGroups locOverageMinimumDetailMeterGroup = new CoSCQBillingContractOverageMinimumMeterGroups();
						locOverageMinimumDetailMeterGroup.LoadForPhase1(rs2);

						// Each meter-group row is attached to every detail with the same DetailID.
						// A row whose DetailID matches no detail is not stored.
						foreach (CoSCQBillingContractOverageMinimumDetails locOveraggeMinDetail in oBillingContract.ContractOverageMinimums.OverageMinimumBillingDetails)
						{
							if (locOveraggeMinDetail.DetailID == locOverageMinimumDetailMeterGroup.DetailID)
							{
								locOveraggeMinDetail.OverageMinimumBillingMeterGroups.Add(locOverageMinimumDetailMeterGroup);
							}
						}
						rs2.MoveNext();
					}
				}




				#endregion
			}

			// bDoOverage is passed as both overage flags.
			SC_CalcBillingForContract_Phase1(
											 oBillingContract: oBillingContract,
											 dtBillingDate: dtBillingDate,
											 iMode: iMode,
											 oBaseCycles: colBaseCycleCharges,
											 bTryToBillBase: bDoBase,
											 bDoBase: bDoAccrual,
											 oOverageCycles: colOvgCycleCharges,
											 bTryToBillOverages: bDoOverage,
											 bDoOverages: bDoOverage,
											 bPreviewMode: false);

			// Accrual mode also runs Phase2 and then the accrual calculation. It uses the same
			// cycle collections that PopulateCycles filled, and bDoAccrual is again passed as
			// bDoBase.
			if (iMode == cintDateModeAccrual)
			{
				SC_CalcBillingForContract_Phase2(oBillingContract);
				SC_CalcAccrualForContract(
										  oAccrualContract: oBillingContract,
										  dtBillingDate: dtBillingDate,
										  oAccrualCycles: colAccrualCycleCharges,
										  oBaseBillingCycles: colBaseCycleCharges,
										  bTryToBillBase: bDoBase,
										  bDoBase: bDoAccrual,
										  oOverageCycles: colOvgCycleCharges,
										  bPreviewMode: false);
			}
			// The returned contract carries the amounts and schedules computed by the calculation
			// calls, along with its equipment, meter groups and charges.
			return oBillingContract;
		}
	}
}
