using System;

namespace DG.EA.BL
{
    /// <summary>
    /// Miscellaneous contract charge whose total Amount is split across CycleCharges; minimum and
    /// maximum limits apply only when their IsSet flags are true.
    /// </summary>
    public class CoSCBillingContractMiscCharge: DG.Utils.ICoCollectable
    {

        public int ID { get; set; } = DG.DB.Utils.Basic.IDNull;

        public int ContractMiscChargeID { get; set; }

        public int ContractDetailMiscChargeID { get; set; }
  
        public DateTime BaseFromDate { get; set; } = DG.DB.Utils.Basic.DateNull;

        public DateTime BaseToDate { get; set; } = DG.DB.Utils.Basic.DateNull;

        public DateTime OverageFromDate { get; set; } = DG.DB.Utils.Basic.DateNull;

        public DateTime OverageToDate { get; set; } = DG.DB.Utils.Basic.DateNull;

        public DateTime BillThruDate { get; set; } = DG.DB.Utils.Basic.DateNull;

        public int ParentID { get; set; }

        public int ChargeCodeID { get; set; }

        public string ChargeCode { get; set; }

        public string ChargeCodeDescription { get; set; } = string.Empty;

        public string Description { get; set; }

        public double Quantity { get; set; }

        public double Rate { get; set; }

        public DG.DB.currency Amount { get; set; } = 0;


        public int BranchID { get; set; }

        public string Branch { get; set; }

        public int DivisionID { get; set; } = DG.DB.Utils.Basic.IDNull;

        public int BalanceSheetGroupID { get; set; } = DG.DB.Utils.Basic.IDNull;

        public int TaxCodeID { get; set; }

        public bool Taxable { get; set; }

        public string TaxCode { get; set; }

        public int TaxExemptCodeID { get; set; } = DG.DB.Utils.Basic.IDNull;

        public int LocationID { get; set; }


        public bool BillingEnabled { get; set; }

        public MiscChargeBillWiths BillWithID { get; set; }

        public MiscChargeBillFrequencies BillFrequencyID { get; set; }

        public string BillFrequency { get; set; }

        public string Notes { get; set; }

        public string Address { get; set; } = string.Empty;

        public string City { get; set; } = string.Empty;

        public string State { get; set; } = string.Empty;

        public string Zip { get; set; } = string.Empty;

        public string County { get; set; } = string.Empty;

        public string Country { get; set; } = string.Empty;

       
        public DateTime BillStartDate { get; set; } = DG.DB.Utils.Basic.DateNull;

        public DateTime BillEndDate { get; set; } = DG.DB.Utils.Basic.DateNull;

        public int GLID { get; set; }

        public int DeptID { get; set; }


        public DateTime BilledThruDate { get; set; } = DG.DB.Utils.Basic.DateNull;

        public int TaxFlagID { get; set; }

        public int TaxFlag { get; set; }

        public int Method { get; set; }

        public DG.DB.currency PercentMinimumAmount { get; set; } = 0;

        public bool PercentMinimumAmountIsSet { get; set; }

        public DG.DB.currency PercentMaximumAmount { get; set; } = 0;

        public bool PercentMaximumAmountIsSet { get; set; }

        /// <summary>
        /// The cycle amounts are expected to add up to Amount; ApplyMinMaxLogic keeps that sum
        /// after clamping.
        /// </summary>
        public DG.Utils.CoCollection<CoSCBillingContractMiscChargeCycleCharge> CycleCharges = new DG.Utils.CoCollection<CoSCBillingContractMiscChargeCycleCharge>();

        public void ApplyMinMaxLogic(bool bInvertAmount)
        {
            // First save copy of default amount as we might want to invert
            if (bInvertAmount)
                Amount = -Amount;

            // Then decide if Amount falls within Actual or percent values
            bool lChangedAmountOnAccountOfMinMax = false;
            // Keeps the pre-clamp total, which is the divisor when each cycle's share is rescaled.
            DG.DB.currency decMinMaxDefaultAmount = Amount;
            // Clamping is done on the sign-flipped value when bInvertAmount is true, so the limits
            // are compared against a positive figure for charges that are stored negative.
            if (Amount < PercentMinimumAmount && PercentMinimumAmountIsSet)
            {
                Amount = PercentMinimumAmount;
                lChangedAmountOnAccountOfMinMax = true;
            }
            if (Amount > PercentMaximumAmount && PercentMaximumAmountIsSet)
            {
                Amount = PercentMaximumAmount;
                lChangedAmountOnAccountOfMinMax = true;
            }

            // If we are inverting, lets go back as we are doing our calcs below off positive
            if (bInvertAmount)
            {
                Amount = -Amount;
                decMinMaxDefaultAmount = -decMinMaxDefaultAmount;
            }

            // If we modified based on percentages, we need to now proportionally apply to each cycle charge
            DG.DB.currency decRunningTotal = 0;
            DG.DB.currency decLargestAmount = 0;
            int iIndexOfLargestAmount = DG.Utils.Consts.INDEX_INVALID;
            // Cycles are rescaled only when a limit changed the total; otherwise their amounts
            // stay as they were.
            if (lChangedAmountOnAccountOfMinMax == true)
            {
                for (int iIndex = 0; iIndex < CycleCharges.Count; iIndex++)
                {
                    CoSCBillingContractMiscChargeCycleCharge oCycleCharge = CycleCharges.Item(iIndex);
                    // Each cycle keeps its share of the old total, for example 40 out of 100
                    // capped to 80 gives 32. An old total of zero leaves the cycle at zero.
                    if (decMinMaxDefaultAmount == 0)
                        oCycleCharge.Amount = 0;
                    else
                        oCycleCharge.Amount = DG.Utils.Numeric.RoundCurrency((DG.DB.currency)((oCycleCharge.Amount / decMinMaxDefaultAmount) * Amount));
                    // The first cycle is taken when no larger amount has been found yet.
                    if (oCycleCharge.Amount > decLargestAmount || iIndexOfLargestAmount == DG.Utils.Consts.INDEX_INVALID)
                    {
                        decLargestAmount = oCycleCharge.Amount;
                        iIndexOfLargestAmount = iIndex;
                    }
                    decRunningTotal += oCycleCharge.Amount;
                }

                // Now if we are off final roll, we auto-adjust the largest amount to be off the difference
                if (decRunningTotal != Amount && iIndexOfLargestAmount != DG.Utils.Consts.INDEX_INVALID)
                {
                    // The rounding remainder goes to the largest cycle, for example three cycles
                    // of 33.33 against a total of 100 have 0.01 added to the largest. With no
                    // cycles there is nothing to adjust.
                    CycleCharges.Item(iIndexOfLargestAmount).Amount -= (decRunningTotal - Amount);
                }
            }
        }
    }
}
