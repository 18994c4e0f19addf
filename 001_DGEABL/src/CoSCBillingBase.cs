using System.Data.SqlTypes;
using System.Security.Claims;

using DG.DB;

namespace DG.EA.BL
{
    public abstract class CoSCBillingBase : CoARInvoiceBase
    {
        /// <summary>A cycle charge's CalculationFlag.</summary>
        public enum enumCalculationType { enTerminated = 1 }

        /// <summary>The run that a calculation serves, as DG.EA.EA.btBase and btAccrual.</summary>
        public static class enumChargeType
        {
            public const int enCharge = DG.EA.EA.btAccrual;
        }

        protected CoSCBillingBase()
        {
        }

        /// <summary>
        /// The base class has no contracts: the getter returns null and the setter discards the
        /// value. Callers must handle null unless a subclass overrides both.
        /// </summary>
        public virtual CoSCBillingContracts Contracts { get { return null; } internal set { } }
    }
}
