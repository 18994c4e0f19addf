/*
 * Builds an in-memory billing meter group for a billing or accrual preview out of one contract
 * meter group, and returns it to the caller. It copies the group's settings, its overage tiers,
 * its non-past overage rate schedules and those meters whose contract detail has a billing
 * equipment index, and takes the group's unearned balance off the billing contract's running
 * totals. When a history cutoff date applies, it reads earlier accrual and billing cycle charges
 * from the database to seed base rate schedules, historical overage cycle charges and per-meter
 * historical base cycle charges. It then appends the contract's non-past base rate schedules. The
 * two public entry points pass mode 1 or mode 2 into the shared preview routine.
 */
using DG.DB;
using DG.DB.Utils;
using DG.EA.BL;
using DG.Utils;
using Newtonsoft.Json.Linq;
using System;

namespace DG.EA.BL
{
	internal partial class SCBillings
	{


		private static CoSCBillingMeterGroup PreviewCalcBillingOrAccualForContract_PopulateBillingMeterGroup(CoSCContract oContract
			, CoSCBillingContract oBillingContract
			, DateTime dtBillingDate
			, int iMode
			, CoSCContractMeterGroup oContractMeterGroup)
		{

			// One result set variable is reused by each query below and is handed to CloseResults
			// after some of them.
			Results rs = null;
			CoSCBillingMeterGroup oBillingMeterGroup = new CoSCBillingMeterGroup();

			//Contract Meter Group
			oBillingMeterGroup.ContractID = oContractMeterGroup.ContractID;
			oBillingMeterGroup.ContractMeterGroupID = oContractMeterGroup.ID;
			oBillingMeterGroup.ContractMeterGroup = oContractMeterGroup.ContractMeterGroup;
			oBillingMeterGroup.Description = oContractMeterGroup.Description;
			oBillingMeterGroup.ApplyToExpiration = oContractMeterGroup.ApplyToExpiration;
			oBillingMeterGroup.OverageDistID = oContractMeterGroup.OverageDistID;
			oBillingMeterGroup.BaseDistID = oContractMeterGroup.BaseDistID;
			oBillingMeterGroup.BillMeterGroupBaseAmount = oContractMeterGroup.BillMeterGroupBaseAmount;
			oBillingMeterGroup.BilledCoveredCopiesBalance = oContractMeterGroup.BilledCoveredCopiesBalance;
			// The Temp and NonAdjusted twins of balances, dates and rates start out equal to the
			// value just loaded, so each pair matches when this method returns.
			oBillingMeterGroup.TempBilledCoveredCopiesBalance = oBillingMeterGroup.BilledCoveredCopiesBalance;
			oBillingMeterGroup.NextCoveredCopies = oContractMeterGroup.NextCoveredCopies;
			oBillingMeterGroup.NonAdjustedNextCoveredCopies = oBillingMeterGroup.NextCoveredCopies;
			oBillingMeterGroup.NextCoveredCopiesDate = oContractMeterGroup.NextCoveredCopiesDate;
			oBillingMeterGroup.NonAdjustedNextCoveredCopiesDate = oBillingMeterGroup.NextCoveredCopiesDate;
			oBillingMeterGroup.CoveredCopiesPer = oContractMeterGroup.CoveredCopiesPer;
			oBillingMeterGroup.BaseRatePerCopy = oContractMeterGroup.BaseRatePerCopy;
			oBillingMeterGroup.NonAdjustedBaseRatePerCopy = oBillingMeterGroup.BaseRatePerCopy;
			oBillingMeterGroup.RoundBaseAmountDigits = oContractMeterGroup.RoundBaseAmountDigits;
			oBillingMeterGroup.UnearnedBalance = oContractMeterGroup.UnearnedBalance;
			//Overages
			oBillingMeterGroup.OverageCyclesBilled = 0;
			// Overage cycle data is taken from the group only when it has both a cycle ID and a
			// next billing date. Otherwise the cycle length falls back to the billing contract's
			// overage months and days.
			if (oContractMeterGroup.OverageBillingCycleID != Basic.IDNull && oContractMeterGroup.OverageNextBillingDate != Basic.DateNull)
			{
				oBillingMeterGroup.OverageBillingCycleID = oContractMeterGroup.OverageBillingCycleID;
				oBillingMeterGroup.OverageFromDate = oContractMeterGroup.OverageLastBillingDate;
				// The to-date is one day before the next billing date, which makes it inclusive. A
				// next billing date on the 1st gives a to-date on the last day of the month
				// before.
				oBillingMeterGroup.OverageToDate = oContractMeterGroup.OverageNextBillingDate.AddDays(-1);
				oBillingMeterGroup.NonAdjustedOverageLastBillingDate = oContractMeterGroup.OverageLastBillingDate;
				oBillingMeterGroup.NonAdjustedOverageNextBillingDate = oContractMeterGroup.OverageNextBillingDate;
				oBillingMeterGroup.TempOverageLastBillingDate = oContractMeterGroup.OverageLastBillingDate;
				oBillingMeterGroup.TempOverageNextBillingDate = oContractMeterGroup.OverageNextBillingDate;
				oBillingMeterGroup.OverageCycleMonths = oBillingMeterGroup.OverageBillingCycle.NumberOfMonths();
				oBillingMeterGroup.OverageCycleDays = oBillingMeterGroup.OverageBillingCycle.Days;
			}
			else
			{
				oBillingMeterGroup.OverageCycleMonths = oBillingContract.OverageCycleMonths;
				oBillingMeterGroup.OverageCycleDays = oBillingContract.OverageCycleDays;
			}

			// Each call lowers the contract's unearned balance and its temp twin by this group's
			// balance. Building the same group twice therefore subtracts it twice.
			oBillingContract.UnearnedBalance -= oBillingMeterGroup.UnearnedBalance;
			oBillingContract.TempUnearnedBalance -= oBillingMeterGroup.UnearnedBalance;
			oBillingMeterGroup.OverageMethodID = oContractMeterGroup.OverageMethodID;
			oBillingMeterGroup.UseOverages = oContractMeterGroup.UseOverages;
			// CoveredCopies starts at zero, while the contract's own value is kept in
			// NonAdjustedCoveredCopies.
			oBillingMeterGroup.CoveredCopies = 0;
			oBillingMeterGroup.NonAdjustedCoveredCopies = oContractMeterGroup.CoveredCopies;
			oBillingMeterGroup.CreditRate = oContractMeterGroup.CreditRate;
			oBillingMeterGroup.NextBaseScheduleDetailID = oContractMeterGroup.NextBaseScheduleDetailID;
			oBillingMeterGroup.NextBaseIncreaseDate = oContractMeterGroup.NextBaseIncreaseDate;
			// Both schedule index counters start at the first entry, and both next-method markers
			// start at -1.
			oBillingMeterGroup.NextContractRateScheduleIndexToCheck = 0;
			oBillingMeterGroup.NextMeterGroupRateScheduleIndexToCheck = 0;
			oBillingMeterGroup.NextBaseMethod = -1;
			oBillingMeterGroup.NextOvgMethod = -1;
			// One overage charge is made per overage tier, in tier order, and each one takes the
			// group-level CreditRate.
			for (int i = 0; i < oContractMeterGroup.Overages.Count; i++)
			{
				CoSCBillingOvgCharge oOvgCharge = new CoSCBillingOvgCharge();
				oOvgCharge.OverageDetailID = oContractMeterGroup.Overages[i].DetailID;
				oOvgCharge.OverageRate = oContractMeterGroup.Overages[i].Rate;
				oOvgCharge.CreditRate = oContractMeterGroup.CreditRate;
				oOvgCharge.RangeEnding = oContractMeterGroup.Overages[i].RangeEnding;
				oBillingMeterGroup.OvgCharges.Add(oOvgCharge);
				oOvgCharge = null;
			}

			// The overage schedule is loaded for the billing contract's non-adjusted last billing
			// date before its entries are read.
			oContractMeterGroup.ContractOvgSchedule_Load(oBillingContract.NonAdjustedBaseLastBillingDate);
			for (int i = 0; i < oContractMeterGroup.ContractOvgSchedule.Count; i++)
			{
				CoSCContractRateSchedule oContractRateSched = new CoSCContractRateSchedule();
				CoSCContractRateSchedule oContractRateSchedSrc = new CoSCContractRateSchedule();
				oContractRateSchedSrc = oContractMeterGroup.ContractOvgSchedule[i];
				if (!oContractRateSchedSrc.PastSchedule)
				{
					// DetailID 1 marks entries copied from the contract schedule. Rows built from
					// history get DetailID 0.
					oContractRateSched.DetailID = 1;
					oContractRateSched.Method = oContractRateSchedSrc.Method;
					oContractRateSched.RateIncreaseValue = oContractRateSchedSrc.RateIncreaseValue;
					oContractRateSched.RoundNoDigits = oContractRateSchedSrc.RoundNoDigits;
					oContractRateSched.BeginDate = oContractRateSchedSrc.BeginDate;
					oContractRateSched.CycleMethod = oContractRateSchedSrc.CycleMethod;
					// This is overwritten on each non-past entry, so it ends up holding the
					// BeginDate of the last non-past entry in list order.
					oBillingMeterGroup.MaxOvgScheduleDate = oContractRateSchedSrc.BeginDate;
					oBillingMeterGroup.OvgRateSchedules.Add(oContractRateSched);
				}
				oContractRateSched = null;
			}
			//Meters
			for (int i = 0; i < oContractMeterGroup.Meters.Count; i++)
			{
				CoSCContractDetailMeter oContractMeter = oContractMeterGroup.Meters[i];
				// Meters whose contract detail has no billing equipment index are skipped. Any
				// history rows for such meters later find no match and are dropped.
				if (oContractMeter.ContractDetail.BillingEquipmentIndex != Consts.INDEX_INVALID)
				{
					// The billing meter shares the billing contract's equipment object instead of
					// building its own.
					CoSCBillingEquipment oEquipment = oBillingContract.Equipments[oContractMeter.ContractDetail.BillingEquipmentIndex];
					CoSCBillingMeter oBillingMeter = new CoSCBillingMeter();
					oBillingMeter.BillingEquipment = oEquipment;
					oBillingMeter.MeterID = oContractMeter.MeterID;
					oBillingMeter.EquipmentID = oContractMeter.EquipmentID;
					oBillingMeter.SCContractDetailID = oContractMeter.ContractDetail.ContractDetailID;
					oBillingMeter.ExpectedMonthlyVolume = oContractMeter.ExpectedMonthlyVolume;
					oBillingMeter.ProrateStartAutoCalculate = oContractMeter.ProrateStartAutoCalculate;
					oBillingMeter.StartCoveredCopies = oContractMeter.StartCoveredCopies;
					oBillingMeter.ProrateStartCoveredCopies = oContractMeter.ProrateStartCoveredCopies;
					oBillingMeter.ProrateEndAutoCalculate = oContractMeter.ProrateEndAutoCalculate;
					oBillingMeter.EndCoveredCopies = oContractMeter.EndCoveredCopies;
					oBillingMeter.ProrateEndCoveredCopies = oContractMeter.ProrateEndCoveredCopies;
					oBillingMeter.UnearnedBalance = oContractMeter.UnearnedBalance;
					oBillingMeter.UnearnedCoveredCopiesBalance = oContractMeter.UnearnedCoveredCopiesBalance;
					oBillingMeter.TempUnearnedBalance = oBillingMeter.UnearnedBalance;
					oBillingMeter.TempUnearnedCoveredCopiesBalance = oBillingMeter.UnearnedCoveredCopiesBalance;
					oBillingMeter.BilledCoveredCopiesBalance = oContractMeter.BilledCoveredCopiesBalance;
					oBillingMeter.TempBilledCoveredCopiesBalance = oBillingMeter.BilledCoveredCopiesBalance;
					oBillingMeterGroup.Meters.Add(oBillingMeter);
					oBillingMeter = null;
				}
				oContractMeter = null;
			}

			// The cutoff stays null unless the contract has an ID and a base billed-thru date, and
			// mode and credit conditions also hold. While it is null, every history query below is
			// skipped.
			DateTime dtOuterMinCutoffDate = Basic.DateNull;
			if (oContract.ContractID != Basic.IDNull &&
				oBillingContract.BaseBilledThruDate != Basic.DateNull)
			{
				//Prepopulate our outer min cutoff date (we don't want to get records that are older than this..if we're racking them up into historical buckets)
				//Only need outer min prior to the outer min cutoff date. We're trying to identify proration changes that occurred around the cutoffdate (within a tolerance bucket)
				if (iMode == 1 &&
					oBillingContract.IssueCredit)
				{
					// In mode 1 the cutoff is the earliest unbilled prorate date, but only when a
					// credit is being issued.
					dtOuterMinCutoffDate = oBillingContract.EarliestUnBilledProrateDate;
				}
				else if (iMode == 2 &&
					(oBillingContract.IssueCredit ||
						oBillingContract.NonAdjustedBaseLastAccrualDate < oBillingContract.NonAdjustedBaseLastBillingDate))
				{
					// Takes the earlier of the earliest unbilled prorate date and the last accrual
					// date, ignoring the prorate date when it is null. If the prorate date is the
					// 3rd and the last accrual date is the 10th, the cutoff is the 3rd. If the
					// prorate date is null, the cutoff is the 10th.
					dtOuterMinCutoffDate = oBillingContract.EarliestUnBilledProrateDate < oBillingContract.NonAdjustedBaseLastAccrualDate && oBillingContract.EarliestUnBilledProrateDate != Basic.DateNull ? oBillingContract.EarliestUnBilledProrateDate : oBillingContract.NonAdjustedBaseLastAccrualDate;
				}
			}
			if (dtOuterMinCutoffDate != Basic.DateNull)
			{
				// Opening-balance accrual history applies only in mode 2, and only when the group
				// bills its base amount and the contract has a base billing cycle.
				if (iMode == 2 &&
					oBillingMeterGroup.BillMeterGroupBaseAmount &&
					oContract.BaseBillingCycleID != Basic.IDNull)
				{
					//History BillMeterGroupBaseAmounts
					SQLString sq2 = new SQLString();
					// Each row is shaped as a rate schedule: DetailID 0, Method 3, RoundNoDigits 2
					// and CycleMethod 1, with the accrued base rate per copy as the value.
					sq2.Append("SELECT CAST(0 AS INT) [DetailID], CAST(3 AS INT) [Method], cc.BaseRatePerCopy [RateIncreaseValue], CAST(2 AS INT) [RoundNoDigits], cc.BaseFromDate [BeginDate], CAST(1 AS INT) [CycleMethod] ");
					sq2.Append("FROM SCAccrualMeterGroupBaseCycleCharges cc ");
					sq2.Append(" INNER JOIN SCAccrualMeterGroups bmg ON bmg.AccrualMeterGroupID = cc.AccrualMeterGroupID ");
					sq2.Append(" INNER JOIN SCAccrualContracts ac ON ac.AccrualID = bmg.AccrualID AND ac.ContractDetailID = bmg.ContractDetailID ");
					sq2.Append(" INNER JOIN SCAccruals a ON a.AccrualID = ac.AccrualID ");
					sq2.Append(" INNER JOIN SCContracts c ON c.ContractID = ac.ContractID ");
					// The derived table holds each contract's earliest non-void billing from-date.
					// Rows must end before it, or the contract must have no billing yet.
					sq2.Append("	LEFT JOIN (SELECT ContractID, MIN(BaseFromDate) [BaseFromDate] FROM SCBillingContracts WHERE Void = 0 GROUP BY ContractID) der ON der.ContractID = ac.ContractID ");
					sq2.Append("WHERE ac.Void = 0 AND ac.ContractID = [@ContractID] AND bmg.ContractMeterGroupID = [@ContractMeterGroupID] ");
					// AdjustmentType 1 restricts the rows to accrual adjustments. Zero-length
					// cycle charges are excluded by the from-before-to test.
					sq2.Append(" AND a.AdjustmentType = 1 ");
					sq2.Append(" AND cc.BaseFromDate < cc.BaseToDate ");
					sq2.Append(" AND cc.BaseToDate >= [@OuterMinCutoffDateWithTolerance] ");
					sq2.Append(" AND cc.BaseToDate < [@BaseLastBillingDate] ");
					sq2.Append(" AND (cc.BaseToDate < der.BaseFromDate OR der.BaseFromDate IS NULL) ");
					sq2.Append(" ORDER BY cc.BaseFromDate ");
					sq2.addInt("@ContractID", oContract.ContractID);
					sq2.addInt("@ContractMeterGroupID", oContractMeterGroup.ID);
					// The lower bound is four days before the cutoff, so a charge ending a few
					// days before the cutoff still counts. A cutoff on the 10th admits charges
					// ending on the 6th or later.
					sq2.addDate("@OuterMinCutoffDateWithTolerance", dtOuterMinCutoffDate.AddDays(-4));
					// With no last billing date, a fixed minimum-date constant is bound in place
					// of the null date.
					sq2.addDate("@BaseLastBillingDate", oBillingContract.NonAdjustedBaseLastBillingDate != Basic.DateNull ? oBillingContract.NonAdjustedBaseLastBillingDate : (DateTime)Consts.SQLSERVER_MIN_DATE);
					if (Connection.ExecuteSQLStringWithRs(sq2, out rs))
					{
						// At most one row is allowed. A second row throws before it is read, so
						// the whole preview stops.
						int iCount = 0;
						while (rs.HasMoreRecords())
						{
							CoSCContractRateSchedule oContractRateSched = new CoSCContractRateSchedule();
							if (iCount > 0)
							{
								throw new Exceptions.InformationalException("You can only one one non-voided opening balance accrual adjustment");
							}
							oContractRateSched.DetailID = rs.FieldValueInt("DetailID");
							oContractRateSched.Method = rs.NZFieldValueInt("Method");
							oContractRateSched.RateIncreaseValue = rs.NZFieldValueDouble("RateIncreaseValue");
							oContractRateSched.RoundNoDigits = rs.NZFieldValueInt("RoundNoDigits");
							oContractRateSched.BeginDate = rs.FieldValueDateTime("BeginDate");
							oContractRateSched.CycleMethod = rs.NZFieldValueInt("CycleMethod");
							//now we need to shift this begin date so that it lines up on a cycle
							DateTime dtNewBeginDate = oContract.BaseLastBillingDate;
							while (oContractRateSched.BeginDate < dtNewBeginDate)
							{
								dtNewBeginDate = oContract.BaseBillingCycle.SubtractCycle(dtNewBeginDate);
							}
							oContractRateSched.BeginDate = dtNewBeginDate;
							oBillingMeterGroup.MGBaseRateSchedules.Add(oContractRateSched);
							oContractRateSched = null;
							iCount++;
							rs.MoveNext();
						}
					}
					Connection.CloseResults(rs);
				}
				//History BillMeterGroupBaseSchedule
				SQLString sq = new SQLString();
				// Past billed base rates come from non-void billings of base billing type 1 for
				// this contract and group. They are shaped like the opening-balance row and
				// appended after it in from-date order. The non-adjusted rate is used here.
				sq.Append("SELECT CAST(0 AS INT) [DetailID], CAST(3 AS INT) [Method], cc.NonAdjustedBaseRatePerCopy [RateIncreaseValue], CAST(2 AS INT) [RoundNoDigits], cc.BaseFromDate [BeginDate], CAST(1 AS INT) [CycleMethod] ");
				sq.Append("FROM SCBillingMeterGroupBaseCycleCharges cc ");
				sq.Append(" INNER JOIN SCBillingMeterGroups bmg ON bmg.BillingMeterGroupID = cc.BillingMeterGroupID ");
				sq.Append(" INNER JOIN SCBillingContracts bc ON bc.InvoiceID = bmg.InvoiceID AND bc.ContractDetailID = bmg.ContractDetailID AND bc.BaseBillingTypeID = 1 ");
				sq.Append("WHERE bc.Void = 0 AND bc.ContractID = [@ContractID] AND bmg.ContractMeterGroupID = [@ContractMeterGroupID] ");
				sq.Append(" AND cc.BaseToDate >= [@OuterMinCutoffDateWithTolerance] ");
				sq.Append(" AND cc.BaseToDate < [@BaseLastBillingDate] ");
				sq.Append(" ORDER BY cc.BaseFromDate ");
				sq.addInt("@ContractID", oContract.ContractID);
				sq.addInt("@ContractMeterGroupID", oContractMeterGroup.ID);
				sq.addDate("@OuterMinCutoffDateWithTolerance", dtOuterMinCutoffDate.AddDays(-4));
				// Uses the same four-day-tolerance window as the accrual query: to-date on or
				// after the cutoff less four days, and before the last billing date.
				sq.addDate("@BaseLastBillingDate", oBillingContract.NonAdjustedBaseLastBillingDate != Basic.DateNull ? oBillingContract.NonAdjustedBaseLastBillingDate : (DateTime)Consts.SQLSERVER_MIN_DATE);
				if (Connection.ExecuteSQLStringWithRs(sq, out rs))
				{
					while (rs.HasMoreRecords())
					{
						CoSCContractRateSchedule oContractRateSched = new CoSCContractRateSchedule();
						oContractRateSched.DetailID = rs.FieldValueInt("DetailID");
						oContractRateSched.Method = rs.NZFieldValueInt("Method");
						oContractRateSched.RateIncreaseValue = rs.NZFieldValueDouble("RateIncreaseValue");
						oContractRateSched.RoundNoDigits = rs.NZFieldValueInt("RoundNoDigits");
						oContractRateSched.BeginDate = rs.FieldValueDateTime("BeginDate");
						oContractRateSched.CycleMethod = rs.NZFieldValueInt("CycleMethod");
						oBillingMeterGroup.MGBaseRateSchedules.Add(oContractRateSched);
						oContractRateSched = null;
						rs.MoveNext();
					}
				}
				Connection.CloseResults(rs);
				// When there is a last billing date, the group's current base rate per copy is
				// added as the schedule starting on that date. It follows every historical row and
				// comes before the contract's own future schedules.
				if (oBillingContract.NonAdjustedBaseLastBillingDate != Basic.DateNull)
				{
					//Popualte with our last billed schedule!
					CoSCContractRateSchedule oContractRateSched = new CoSCContractRateSchedule();
					oContractRateSched.DetailID = 0;
					oContractRateSched.Method = 3;
					oContractRateSched.RateIncreaseValue = oContractMeterGroup.BaseRatePerCopy;
					oContractRateSched.RoundNoDigits = 2;
					oContractRateSched.BeginDate = oBillingContract.NonAdjustedBaseLastBillingDate;
					oContractRateSched.CycleMethod = 1;
					oBillingMeterGroup.MGBaseRateSchedules.Add(oContractRateSched);
					oContractRateSched = null;
				}

				//History Overage Cycle Charges 
				sq.Reset();
				// This query filters on the contract meter group ID alone, over non-void billings.
				// It keeps cycles starting more than one day before the last billing date and
				// ending on or after the cutoff less four days.
				sq.Append("\tSELECT bmgc.OverageFromDate [OverageFromDate], bmgc.OverageToDate [OverageToDate], bmgc.CoveredCopies, bmgc.NonAdjustedCoveredCopies    ");
				sq.Append("\tFROM SCBillingMeterGroupOverageCycleCharges bmgc ");
				sq.Append("  \tINNER JOIN SCBillingMeterGroups bmg ON bmg.BillingMeterGroupID = bmgc.BillingMeterGroupID ");
				sq.Append("  \tINNER JOIN SCBillingContracts bc ON bc.InvoiceID = bmgc.InvoiceID AND bc.ContractDetailID = bmg.ContractDetailID  ");
				sq.Append("\tWHERE bc.Void = 0 AND bmg.ContractMeterGroupID = [@ContractMeterGroupID] AND bmgc.OverageFromDate < DATEADD(d,-1,[@BaseLastBillingDate])  ");
				sq.Append("\t  AND bmgc.OverageToDate >= [@OuterMinCutoffDateWithTolerance]  ");
				sq.Append("\tORDER BY bmgc.OverageFromDate, bmgc.OverageToDate   ");
				sq.addInt("@ContractMeterGroupID", oContractMeterGroup.ID);
				sq.addDate("@OuterMinCutoffDateWithTolerance", dtOuterMinCutoffDate.AddDays(-4));
				sq.addDate("@BaseLastBillingDate", oBillingContract.NonAdjustedBaseLastBillingDate != Basic.DateNull ? oBillingContract.NonAdjustedBaseLastBillingDate : (DateTime)Consts.SQLSERVER_MIN_DATE);
				if (Connection.ExecuteSQLStringWithRs(sq, out rs))
				{
					while (rs.HasMoreRecords())
					{
						CoSCBillingMeterGroupOverageCycleCharge oPriorOverageCycleCharge = new CoSCBillingMeterGroupOverageCycleCharge();
						oPriorOverageCycleCharge.OverageFromDate = rs.FieldValueDateTime("OverageFromDate");
						// One day is added back to the stored to-date, so these historical charges
						// hold an exclusive end date. The group's own OverageToDate, by contrast,
						// is inclusive.
						oPriorOverageCycleCharge.OverageToDate = rs.FieldValueDateTime("OverageToDate").AddDays(1);
						oPriorOverageCycleCharge.NonAdjustedOverageFromDate = rs.FieldValueDateTime("OverageFromDate");
						oPriorOverageCycleCharge.NonAdjustedOverageToDate = rs.FieldValueDateTime("OverageToDate").AddDays(1);
						oPriorOverageCycleCharge.CoveredCopies = rs.NZFieldValueDouble("CoveredCopies");
						oPriorOverageCycleCharge.NonAdjustedCoveredCopies = rs.NZFieldValueDouble("NonAdjustedCoveredCopies");
						// The group's Meters list is already filled by the meter loop above, so
						// that loop must run before this one.
						oPriorOverageCycleCharge.PopulateMeters(oBillingMeterGroup);
						oBillingMeterGroup.AllOverageCycleCharges.Add(oPriorOverageCycleCharge);
						oPriorOverageCycleCharge = null;
						rs.MoveNext();
					}
				}
				// This runs once, after every historical overage charge for the group has been
				// added.
				oBillingMeterGroup.PrepHistoricalOverageCycleCharges();

				//Base Meter Cycle Charges
				sq.Reset();
				// Accrual opening-balance adjustments are combined with billed base cycle charges
				// for groups that bill the base amount. Accrued copies and amounts are negated to
				// match the billed columns.
				sq.Append("\tSELECT bm.MeterID, bm.SCContractDetailID, bmcc.BaseFromDate, bmcc.BaseToDate, -bmcc.DistAccruedCoveredCopies [DistBilledCoveredCopies], -bmcc.DistBaseAmount [DistBaseAmount] ");
				sq.Append("\tFROM SCAccrualMeterBaseCycleCharges bmcc ");
				sq.Append("\t INNER JOIN SCAccrualMeters bm ON bm.AccrualMeterID = bmcc.AccrualMeterID ");
				sq.Append("\t INNER JOIN SCAccrualMeterGroups bmg ON bmg.AccrualMeterGroupID = bm.AccrualMeterGroupID ");
				sq.Append("\t INNER JOIN SCAccrualContracts bc ON bc.AccrualID = bmg.AccrualID AND bc.ContractDetailID = bmg.ContractDetailID ");
				sq.Append("\t INNER JOIN SCAccruals a ON a.AccrualID = bc.AccrualID  ");
				sq.Append("\tWHERE a.AdjustmentType = 1 AND bc.Void = 0 AND bmg.ContractMeterGroupID = [@ContractMeterGroupID] ");
				sq.Append("\t AND bmcc.BaseToDate > [@OuterMinCutoffDateWithTolerance] ");
				sq.Append(" UNION ALL ");
				sq.Append("\tSELECT bm.MeterID, bm.SCContractDetailID, bmcc.BaseFromDate, bmcc.BaseToDate, bmcc.DistBilledCoveredCopies [DistBilledCoveredCopies], bmcc.DistBaseAmount [DistBaseAmount] ");
				sq.Append("\tFROM SCBillingMeterBaseCycleCharges bmcc ");
				sq.Append("\t INNER JOIN SCBillingMeters bm ON bm.BillingMeterID = bmcc.BillingMeterID ");
				sq.Append("\t INNER JOIN SCBillingMeterGroups bmg ON bmg.BillingMeterGroupID = bm.BillingMeterGroupID AND bmg.BillMeterGroupBaseAmount = 1 ");
				sq.Append("\t INNER JOIN SCBillingContracts bc ON bc.InvoiceID = bmg.InvoiceID AND bc.ContractDetailID = bmg.ContractDetailID ");
				// In mode 2 only billing cycle charges flagged as accruals are taken. In mode 1
				// every non-void one is.
				sq.Append("\tWHERE " + (iMode == 2 ? " bmcc.Accrual = 1 AND " : "") + " bc.Void = 0 AND bmg.ContractMeterGroupID = [@ContractMeterGroupID] ");
				// Unlike the other queries, this one needs the to-date to be strictly after the
				// cutoff less four days.
				sq.Append("\t AND bmcc.BaseToDate > [@OuterMinCutoffDateWithTolerance] ");
				// Ordering by meter and contract detail first keeps each meter's rows together,
				// which the grouping loop below relies on.
				sq.Append("\tORDER BY bm.MeterID, bm.SCContractDetailID, bmcc.BaseFromDate, bmcc.baseToDate    ");
				sq.addInt("@ContractMeterGroupID", oContractMeterGroup.ID);
				sq.addDate("@OuterMinCutoffDateWithTolerance", dtOuterMinCutoffDate.AddDays(-4));
				// Sentinel IDs make the first row differ from the last key, which starts a meter
				// lookup.
				int iLastMeterID = Basic.IDNull;
				int iLastContractDetailID = Consts.INDEX_INVALID;
				CoSCBillingMeter oCurrentBillingMeter = null;
				if (Connection.ExecuteSQLStringWithRs(sq, out rs))
				{
					while (rs.HasMoreRecords())
					{
						int iCurrentMeterID = rs.FieldValueInt("MeterID");
						int iCurrentContractDetailID = rs.FieldValueInt("SCContractDetailID");
						// On a new meter and detail pair, the previous meter's history is
						// finished, and the pair is searched for by linear scan in the group's
						// Meters.
						if (iCurrentMeterID != iLastMeterID ||
							iCurrentContractDetailID != iLastContractDetailID)
						{
							// PrepHistoricalBaseCycleCharges runs once per matched meter, after
							// all of that meter's rows are in.
							if (oCurrentBillingMeter != null)
							{
								oCurrentBillingMeter.PrepHistoricalBaseCycleCharges();
							}
							oCurrentBillingMeter = null;
							for (int i = 0; i < oBillingMeterGroup.Meters.Count; i++)
							{
								if (oBillingMeterGroup.Meters[i].MeterID == iCurrentMeterID &&
									oBillingMeterGroup.Meters[i].SCContractDetailID == iCurrentContractDetailID)
								{
									oCurrentBillingMeter = oBillingMeterGroup.Meters[i]; //matched to our meter
									break;
								}
							}
						}
						// Rows with no matching billing meter are dropped. The last IDs are not
						// updated for them, so each row of an unmatched pair repeats the search.
						if (oCurrentBillingMeter != null)
						{

							CoSCBillingMeterBaseCycleCharge oMeterBaseCycleCharge = null;
							// The zero filler is added only in mode 2, only before a meter's first
							// historical row, and only if that row starts after the last accrual
							// date and after the equipment start date. With the last accrual on
							// the 1st and a first row from the 1st of the next cycle, the filler
							// spans that gap with zero copies and amount.
							if (iMode == 2 &&
								rs.FieldValueDateTime("BaseFromDate") > oBillingContract.NonAdjustedBaseLastAccrualDate &&
								oCurrentBillingMeter.HistoricalBaseCycleCharges.Count == 0 &&
								oCurrentBillingMeter.BillingEquipment.StartDateEx < rs.FieldValueDateTime("BaseFromDate"))
							{
								//Dummy cycle charge with 0 coveredcopies to fill in where the contracts regualr pattern would imply we should have gotten a cycle charge...but didn't accrue.
								//Solves 2 limited problems- having the processor think this meter is NOT in scope (if it's 0 base copies prior to the cutoffdate) and dropping any recently added copies
								//Solves the problem of picking back up the prior accrual cycle charge...and not re-picking up the current one (phase 1 prior cycle charges is intentionally based on the find point.)
								oMeterBaseCycleCharge = new CoSCBillingMeterBaseCycleCharge();
								oMeterBaseCycleCharge.BaseFromDate = oBillingContract.NonAdjustedBaseLastAccrualDate;
								oMeterBaseCycleCharge.BaseToDate = rs.FieldValueDateTime("BaseFromDate");
								oMeterBaseCycleCharge.DistBilledCoveredCopies = 0;
								oMeterBaseCycleCharge.DistBaseAmount = (currency)0;
								oCurrentBillingMeter.HistoricalBaseCycleCharges.Add(oMeterBaseCycleCharge);
								oMeterBaseCycleCharge = null;
							}
							oMeterBaseCycleCharge = new CoSCBillingMeterBaseCycleCharge();
							oMeterBaseCycleCharge.BaseFromDate = rs.FieldValueDateTime("BaseFromDate");
							oMeterBaseCycleCharge.BaseToDate = rs.FieldValueDateTime("BaseToDate");
							oMeterBaseCycleCharge.DistBilledCoveredCopies = rs.FieldValueDouble("DistBilledCoveredCopies");
							oMeterBaseCycleCharge.DistBaseAmount = rs.FieldValueCurrency("DistBaseAmount");
							oCurrentBillingMeter.HistoricalBaseCycleCharges.Add(oMeterBaseCycleCharge);
							oMeterBaseCycleCharge = null;
							//Remember last meter/contractdetail added
							iLastMeterID = iCurrentMeterID;
							iLastContractDetailID = iCurrentContractDetailID;
						}
						rs.MoveNext();
					}
					// The loop finishes a meter only when the next key arrives, so the final meter
					// is finished here.
					if (oCurrentBillingMeter != null)
					{
						oCurrentBillingMeter.PrepHistoricalBaseCycleCharges();
						oCurrentBillingMeter = null;
					}
				}
			}

			//Base Rate Schedules
			oContractMeterGroup.ContractBaseSchedule_Load(oBillingContract.NonAdjustedBaseLastBillingDate);
			// The base schedule is loaded for the non-adjusted last billing date. Non-past entries
			// are appended after any historical and last-billed rows, so MGBaseRateSchedules runs
			// from history to future.
			for (int i = 0; i < oContractMeterGroup.ContractBaseSchedule.Count; i++)
			{
				CoSCContractRateSchedule oContractRateSched = new CoSCContractRateSchedule();
				CoSCContractRateSchedule oContractRateSchedSrc = new CoSCContractRateSchedule();
				oContractRateSchedSrc = oContractMeterGroup.ContractBaseSchedule[i];
				//If the contractMeterGroup Base Schedule is in the past, the rest should apply to the previously billed amount (we aren't retro altering)
				if (!oContractRateSchedSrc.PastSchedule)
				{
					oContractRateSched.DetailID = 1;
					oContractRateSched.Method = oContractRateSchedSrc.Method;
					oContractRateSched.RateIncreaseValue = oContractRateSchedSrc.RateIncreaseValue;
					oContractRateSched.RoundNoDigits = oContractRateSchedSrc.RoundNoDigits;
					oContractRateSched.BeginDate = oContractRateSchedSrc.BeginDate;
					oContractRateSched.CycleMethod = oContractRateSchedSrc.CycleMethod;
					// Like MaxOvgScheduleDate, this ends up holding the BeginDate of the last
					// non-past entry in list order.
					oBillingMeterGroup.MaxBaseScheduleDate = oContractRateSchedSrc.BeginDate;
					oBillingMeterGroup.MGBaseRateSchedules.Add(oContractRateSched);
				}
				oContractRateSched = null;
			}
			// The new group is returned without being attached to the billing contract. The only
			// change made to the contract is the unearned balance reduction.
			return oBillingMeterGroup;
		}






		//--- INTERNAL INTERFACE -------------------------


		public static CoSCBillingContract SC_PreviewCalcBillingForContract(CoSCContract oContract
			, DateTime dtBillingDate
			, Boolean bFirstCycleOnly
			, CoSCContractDetail oContractDetailOnly
			, CoSCContractMeterGroup oContractMeterGroupOnly
			)
		{
			// The billing preview passes mode 1 and the caller's first-cycle-only flag to the
			// shared routine.
			return PreviewCalcBillingOrAccualForContract(oContract, dtBillingDate, bFirstCycleOnly, 1, oContractDetailOnly, oContractMeterGroupOnly);
		}
		public static CoSCBillingContract SC_PreviewCalcAccrualForContract(CoSCContract oContract
			, DateTime dtBillingDate
			, CoSCContractDetail oContractDetailOnly
			, CoSCContractMeterGroup oContractMeterGroupOnly)
		{
			// The accrual preview passes mode 2, and its first-cycle-only flag is always false.
			return PreviewCalcBillingOrAccualForContract(oContract, dtBillingDate, false, 2, oContractDetailOnly, oContractMeterGroupOnly);
		}



	}


}
