/*
 * Describes one base or overage billing cycle: its type, whether it was billed, its rate period,
 * its length in months and days, and its from, to and billing-start dates. The base cycle charge
 * constructor copies these fields and throws when BaseRatePeriod is zero, so callers must fill
 * that value first.
 */
using System;

namespace DG.EA.BL
{
    public class CoSCBillingCycleCharge : DG.Utils.ICoCollectable
    {
        public enum enumDateType
        {
            edtBase = 1,
            edtOverage = 2
        };

        public enum enumType
        {
            ectStandard = 1,
            ectProrate = 2,
            ectFuture = 3,
            ectExludeMe = 4
        };

        public enumDateType DateType { get; set; }

        public enumType Type { get; set; }

        public bool Billed { get; set; }

        public double BaseRatePeriod { get; set; }

        public CoSCContract.enumBaseRatePeriodType BaseRatePeriodType { get; set; }

        public int CycleMonths { get; set; }

        public int CycleDays { get; set; }

        public DateTime CycleFromDate { get; set; } = DG.DB.Utils.Basic.DateNull;

        public DateTime CycleToDate { get; set; } = DG.DB.Utils.Basic.DateNull;

        public DateTime BillingStartDate { get; set; } = DG.DB.Utils.Basic.DateNull;
    }
}
