/*
 * Holds one meter group's overage state for a billing cycle. This covers the adjusted and
 * non-adjusted overage period, running balances of billed covered copies, covered-copy counts, a
 * credit rate and settings for the next overage increase. PopulateMeters fills Meters with the
 * group's meters whose equipment dates overlap the non-adjusted period. The multiplier fields are
 * kept next to that list.
 */
using DG.DB;
using DG.DB.Utils;
using DG.Utils;
using System;

namespace DG.EA.BL
{
	public class CoSCBillingMeterGroupOverageCycleCharge : ICoCollectable
	{
		public int CycleChargeDetailID { get; set; } = Basic.IDNull;
		public int MeterGroupID { get; set; }
		public CoSCBillingCycleCharge.enumType CycleType { get; set; } = CoSCBillingCycleCharge.enumType.ectStandard;
		public bool Prorated { get; set; } = false;
		public bool OverageFromDateModified { get; set; } = false;
		public bool OverageToDateModified { get; set; } = false;
		public DateTime OverageFromDate { get; set; } = Basic.DateNull;
		public DateTime OverageToDate { get; set; } = Basic.DateNull;
		public DateTime NonAdjustedOverageFromDate { get; set; } = Basic.DateNull;
		public DateTime NonAdjustedOverageToDate { get; set; } = Basic.DateNull;
		/// <summary>
		/// BilledCoveredCopiesBalance has a temporary copy and a this-cycle-only copy, so a working
		/// value can be changed without touching the running balance.
		/// </summary>
		public double BilledCoveredCopiesBalance { get; set; } = 0.0;
		public double TempBilledCoveredCopiesBalance { get; set; } = 0.0;
		public double BilledCoveredCopiesBalanceJustForThisCycle { get; set; } = 0.0;
		public double UsedCoveredCopies { get; set; } = 0.0;
		public double  AvgGroupRate { get; set; } = 0.0;
		/// <summary>
		/// Defaults to 0, the first position, as the next rate-schedule entry to examine.
		/// </summary>
		public int NextRateScheduleIndexToCheck { get; set; } = 0;
		public double CoveredCopies { get; set; } = 0.0;
		public double OrigCoveredCopies { get; set; } = 0.0;
		public double CreditRate { get; set; } = 0.0;
		public double NextCoveredCopies { get; set; } = 0.0;//cycles use real
		public bool NextCoveredCopiesUpdated { get; set; } = false;
		public double NonAdjustedCoveredCopies { get; set; } = 0.0;//virtual cycles use virt
		public DateTime NextOvgIncreaseDate { get; set; } = Basic.DateNull;
		public int NextOvgScheduleDetailID { get; set; } = Basic.IDNull;
		public double CoveredCopyFullPeriodAdjustments { get; set; } = 0.0;
		public double ProratedStartCoveredCopiesAdjustmentForNextCycle { get; set; } = 0.0;
		public double ProratedEndCoveredCopiesAdjustmentForNextCycle { get; set; } = 0.0;
		public int NextOvgMethod { get; set; } = 0;
		public int NextOvgCycleMethod { get; set; } = 0;
		public double NextOvgRateIncreaseValue { get; set; } = 0;
		public int NextOvgRoundNoDigits { get; set; } = 0;

	    /// <summary>
	    /// Reads NonAdjustedOverageFromDate and NonAdjustedOverageToDate, so both must be set
	    /// before the call.
	    /// </summary>
	    public void PopulateMeters( CoSCBillingMeterGroup oBillingMeterGroup )
        {
            // Meters is appended to and never cleared here, so each call adds every overlapping
            // meter again.
            for( int i = 0; i < oBillingMeterGroup.Meters.Count; ++i)
            {
		        CoSCBillingMeter oBillingMeter = oBillingMeterGroup.Meters[i];

		        // Both comparisons are strict. For a period of 1 Jan to 1 Feb, equipment ending
		        // exactly 1 Jan or starting exactly 1 Feb is left out, while equipment running 15
		        // Dec to 2 Jan is added.
		        if(( (oBillingMeter.BillingEquipment.StartDateEx < this.NonAdjustedOverageToDate ) && (oBillingMeter.BillingEquipment.EndDateEx > this.NonAdjustedOverageFromDate ) ))
                {
			        Meters.Add( oBillingMeter);
	            }
            }
        }
		/// <summary>
		/// Created inline, so it is empty rather than null until PopulateMeters adds meters.
		/// </summary>
		public CoCollection<CoSCBillingMeter> Meters = new CoCollection<CoSCBillingMeter>();
		public int CoveredCopiesBaseMultiplier { get; set; } = 0;
		public int CoveredCopiesOvgMultiplier { get; set; } = 0;
		public double CoveredCopiesProrateMultiplier { get; set; } = 0;

	}

}
