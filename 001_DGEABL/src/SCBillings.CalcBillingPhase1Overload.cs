/*
 * Runs phase one of the billing calculation for one contract by forwarding to the overload that
 * takes one extra boolean, always passing false for it.
 */
using System;
using Newtonsoft.Json.Linq;
using DG.Utils;

namespace DG.EA.BL
{
    internal partial class SCBillings
    {
        public static void SC_CalcBillingForContract_Phase1(CoSCBillingContract oBillingContract, DateTime dtBillingDate, int iMode,
            CoCollection<CoSCBillingCycleCharge> oBaseCycles, bool bTryToBillBase, bool bDoBase, CoCollection<CoSCBillingCycleCharge> oOverageCycles, bool bTryToBillOverages, bool bDoOverages)
        {
            // Each argument goes through unchanged and in the same order, so callers of this
            // shorter form cannot set the final flag.
            SC_CalcBillingForContract_Phase1(oBillingContract, dtBillingDate, iMode, oBaseCycles, bTryToBillBase, bDoBase, oOverageCycles, bTryToBillOverages, bDoOverages, false);
        }
    }
}
