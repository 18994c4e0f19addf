/*
 * Holds per-meter working figures for a base cycle charge: the billing meter, weighted expected
 * volume, the true-up and absolute-distribution flags and values, and the covered-copy proration
 * adjustments. It has no logic of its own, and HistoricalBaseChargesIndex stays INDEX_INVALID
 * until a caller sets an index.
 */
namespace DG.EA.BL
{
    public class CoSCBillingMeterBaseCycleChargeMeter: DG.Utils.ICoCollectable
    {
        public CoSCBillingMeter BillingMeter {get; set;}

	    public double WeightedExpectedVolume {get; set;}

	    public bool PerformTrueUp {get; set;}

	    public bool DoAbsoluteDistribution {get; set;}

	    public double AbsoluteDistributionOfBilledCoveredCopies {get; set;}

	    public double AbsoluteDistributionOfBaseAmount {get; set;}

        public double FullCycleNonAdjustedCoveredCopies { get; set; }

        public double ProratedStartCoveredCopiesAdjustment { get; set; }

        public double ProratedEndCoveredCopiesAdjustment { get; set; }

        public double ProratedStartCoveredCopiesAdjustmentOutOfBaseCycle { get; set; }

        public double ProratedEndCoveredCopiesAdjustmentOutOfBaseCycle { get; set; }

        public int HistoricalBaseChargesIndex { get; set; } = DG.Utils.Consts.INDEX_INVALID;
    }
}
