/*
 * Holds one cycle's share of a miscellaneous charge: its period, cycle type, proration flag,
 * quantity, rate and amounts. When a min or max caps the charge total,
 * CoSCBillingContractMiscCharge.ApplyMinMaxLogic rescales each Amount in proportion and adds the
 * rounding remainder to the largest cycle.
 */
using System;

namespace DG.EA.BL
{
    public class CoSCBillingContractMiscChargeCycleCharge: DG.Utils.ICoCollectable
    {
 
        public int ID { get; set; } = DG.DB.Utils.Basic.IDNull;

        public int CycleChargeDetailID { get; set; } = DG.DB.Utils.Basic.IDNull;

        public CoSCBillingCycleCharge.enumType CycleType {get;set;} = CoSCBillingCycleCharge.enumType.ectStandard;

        public DateTime FromDate {get;set;} = DG.DB.Utils.Basic.DateNull;

        public DateTime ToDate {get;set;} = DG.DB.Utils.Basic.DateNull;

        public bool Prorated { get; set; }

        public DG.DB.currency Amount { get; set; } = 0;

        public DG.DB.currency NonAdjustedAmount { get; set; } = 0;

        public double Quantity { get; set; }

        public double Rate { get; set; }

        public MiscChargeBillWiths BillWithID { get; set; }
    }
}
