using System.Data.SqlTypes;
using System.Security.Claims;

using DG.DB;

namespace DG.EA.BL
{
    public abstract class CoSCBillingBase : CoARInvoiceBase
    {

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
