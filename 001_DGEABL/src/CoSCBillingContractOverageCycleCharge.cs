/*
 * Holds a contract's overage state for one billing cycle. This covers the overage period and
 * whether it was prorated or had its bounds changed, the covered copies and per-copy rates for
 * this cycle and the next, and the settings for the next overage change. It is a plain data holder
 * with defaults only, and ICoCollectable lets it sit in a CoCollection.
 */
using DG.DB;
using DG.DB.Utils;
using DG.Utils;
using System;

namespace DG.EA.BL
{
	public class CoSCBillingContractOverageCycleCharge : ICoCollectable
	{
		public int CycleChargeDetailID { get; set; } = Basic.IDNull;
		public CoSCBillingCycleCharge.enumType CycleType { get; set; } = CoSCBillingCycleCharge.enumType.ectStandard;
		public bool Prorated { get; set; } = false;
		public bool OverageFromDateModified { get; set; } = false;
		public bool OverageToDateModified { get; set; } = false;
		/// <summary>
		/// Unset dates start as Basic.DateNull and unset IDs as Basic.IDNull, not the language
		/// defaults, so "not set" means equal to those values.
		/// </summary>
		public DateTime OverageFromDate { get; set; } = Basic.DateNull;
		public DateTime OverageToDate { get; set; } = Basic.DateNull;
		public currency BaseAmount { get; set; } = (currency)0;
		public double CoveredCopies { get; set; } = 0.0;
		public double NextCoveredCopies { get; set; } = 0.0;
		public DateTime NextCoveredCopiesDate { get; set; } = Basic.DateNull;
		public double BaseRatePerCopy { get; set; } = 0.0;
		public double NextBaseRatePerCopy { get; set; } = 0.0;
		public double NonAdjustedBaseRatePerCopy { get; set; } = 0.0;
		public double BilledCoveredCopies { get; set; } = 0.0;
		public int NextOvgMethod { get; set; } = 0;
		public double NextOvgRateIncreaseValue { get; set; } = 0;
		public int NextOvgRoundNoDigits { get; set; } = 0;
		public int NextOvgCycleMethod { get; set; } = 0;
	}

}
