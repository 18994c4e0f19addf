/*
 * Holds one overage rate band: its detail ID, its copy range from start to end, its overage,
 * credit and next rates, and the copies and amount billed.
 */
namespace DG.EA.BL
{
    public class CoSCBillingOvgCharge : DG.Utils.ICoCollectable
    {
        public int OverageDetailID { get; set; } = DG.DB.Utils.Basic.IDNull;

        public double OverageRate { get; set; }

        public DG.DB.currency AmountBilled { get; set; } = 0;

        public double CreditRate { get; set; }

        public double NextOvgRate { get; set; }

        public double BilledCopies { get; set; }

        public double RangeStarting { get; set; }

        public double RangeEnding { get; set; }
    }
}
