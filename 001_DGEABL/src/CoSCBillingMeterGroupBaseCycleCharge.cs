/*
 * Holds the base-charge state of one meter group for one billing cycle. It records the adjusted
 * and non-adjusted base period, per-copy rates, and billed, accrued and covered copy counts. It
 * also tracks split-cycle and true-up figures against a master cycle, and start and end proration
 * adjustments. Three collections hang off it: the group's meter entries, its overage cycle
 * charges, and index lists into the meter entries. Those index lists mark the meters prorated at
 * the start, prorated at the end and billable. Every member has an inline default, so a new
 * instance is usable before any field is filled.
 */
using DG.DB;
using DG.DB.Utils;
using DG.Utils;
using System;
using System.Collections.Generic;

namespace DG.EA.BL
{
	public class CoSCBillingMeterGroupBaseCycleCharge : ICoCollectable
	{
		public int BillingMeterGroupBaseCycleChargeID { get; set; } = Basic.IDNull;
		public int CycleChargeDetailID { get; set; } = Basic.IDNull;
		/// <summary>
		/// Links this charge to a master cycle; the split-cycle fields below only make sense
		/// together with this ID.
		/// </summary>
		public int MasterCycleChargeDetailID { get; set; } = Basic.IDNull;
		public bool Prorated { get; set; } = false;
		public double ProratePercent { get; set; } = 0.0;
		public bool BaseFromDateModified { get; set; } = false;
		public bool BaseToDateModified { get; set; } = false;
		public DateTime BaseFromDate { get; set; } = Basic.DateNull;
		public DateTime BaseToDate { get; set; } = Basic.DateNull;
		/// <summary>
		/// The non-adjusted dates and counts are kept next to the adjusted ones, so both views of
		/// the same cycle can be read at once.
		/// </summary>
		public DateTime NonAdjustedBaseFromDate { get; set; } = Basic.DateNull;
		public DateTime NonAdjustedBaseToDate { get; set; } = Basic.DateNull;
		public CoSCBillingCycleCharge.enumType CycleType { get; set; } = CoSCBillingCycleCharge.enumType.ectStandard;
		public currency BaseAmount { get; set; } = 0;
		public double BaseRatePerCopy { get; set; } = 0.0;
		public double RoundBaseAmountDigits { get; set; } = 0.0;
		public double NextBaseRatePerCopy { get; set; } = 0.0;//cycles use real
		public double NonAdjustedBaseRatePerCopy { get; set; } = 0.0;//virtual cycles use virt
		public double BilledCoveredCopies { get; set; } = 0.0;
		public double AccruedCoveredCopies { get; set; } = 0.0;
		public double NonAdjustedBilledCoveredCopies { get; set; } = 0.0;
		public double CoveredCopies { get; set; } = 0.0;
		public double NonAdjustedCoveredCopies { get; set; } = 0.0;//for adjusted virtual this will be useless
		public double AccruedCoveredCopiesBalanceJustForThisCycle { get; set; } = 0.0;
		public double TotalWeightedExpectedVolume { get; set; } = 0.0;
		/// <summary>
		/// Split-cycle flags and the accrued and target accrued covered copies for the master cycle
		/// describe this charge as one piece of a master cycle that may be billed in several parts.
		/// </summary>
		public bool SplitCycleCharge { get; set; } = false;
		public bool LastSplitCycleChargeForThisMasterCycle { get; set; } = false;
		public bool IsACleanSplitForThisMasterCycle { get; set; } = false;
		public double AccruedCoveredCopiesForThisMasterCycle { get; set; } = 0.0;
		public double TargetAccruedCoveredCopiesForThisMasterCycle { get; set; } = 0.0;
		public bool ProratedEquipmentWereAddedOrRemovedThisCycle { get; set; } = false;
		/// <summary>
		/// The true-up flag goes with the unearned covered-copy and currency balances below it.
		/// </summary>
		public bool PerformTrueUp { get; set; } = false;
		public double TrueUpUnearnedCoveredCopiesBalance { get; set; } = 0.0;
		public double FullCycleNonAdjustedCoveredCopies { get; set; } = 0.0;
		public double FullCycleNonAdjustedStartCoveredCopies { get; set; } = 0.0;
		public double FullCycleNonAdjustedEndCoveredCopies { get; set; } = 0.0;
		public double ProratedStartCoveredCopiesAdjustment { get; set; } = 0.0;
		public double ProratedEndCoveredCopiesAdjustment { get; set; } = 0.0;
		public double ProratedStartCoveredCopiesAdjustmentOutOfBaseCycle { get; set; } = 0.0;
		public double ProratedEndCoveredCopiesAdjustmentOutOfBaseCycle { get; set; } = 0.0;
		public currency TrueUpUnearnedBalance { get; set; } = 0;
		public int NextBaseMethod { get; set; } = 0;
		public int NextBaseCycleMethod { get; set; } = 0;
		/// <summary>
		/// Starts at Consts.INDEX_INVALID, meaning no meter has yet been picked as the one with the
		/// largest expected volume.
		/// </summary>
		public int IndexOfLargestExpectedVolumeMeter { get; set; } = Consts.INDEX_INVALID;

		/// <summary>
		/// Collections are created inline, so they are never null on a new instance, and the index
		/// lists start empty.
		/// </summary>
		public CoCollection<CoSCBillingMeterBaseCycleChargeMeter> MetersExt = new CoCollection<CoSCBillingMeterBaseCycleChargeMeter>();
		public CoCollection<CoSCBillingMeterGroupOverageCycleCharge> OverageCycleCharges = new CoCollection<CoSCBillingMeterGroupOverageCycleCharge>();
		/// <summary>
		/// These hold positions in MetersExt, not IDs, so reordering or removing entries there
		/// makes stored indexes point at the wrong meters.
		/// </summary>
		public List<int> ProratedStartMeterIndexes = new List<int>();
		public List<int> ProratedEndMeterIndexes = new List<int>();
		public List<int> BillableMeterIndexes = new List<int>();//meter indexes relative to previous collection (the ones that need charging for this contract)
	}
}
