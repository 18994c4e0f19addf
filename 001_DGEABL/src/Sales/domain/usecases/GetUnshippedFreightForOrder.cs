using System;
using System.Collections.Generic;
using System.Linq;
using DG.EA.BL.domain.usecases;
using DG.EA.BL.ports;
using DG.EA.BL.Sales.domain.ports;

namespace DG.EA.BL.Sales.domain.usecases
{
    /// <summary>
    /// Given a sales order, this use case will determine if there's a freight rollover
    /// balance based on the difference between the order and total of the shipments.
    /// </summary>
    internal class GetUnshippedFreightForOrder : ActionUseCaseWithQueryAndParams<decimal, string, IEnumerable<IShipment>>
    {
        internal GetUnshippedFreightForOrder(decimal freight, IQuery<string, IEnumerable<IShipment>> query)
            : base(query)
        {
            _OrderFreight = freight;
        }

        /// <summary>
        /// Returns the order freight not yet covered, e.g. order 100 with shipments 30 and 20 gives
        /// 50; no shipments gives the full freight.
        /// </summary>
        protected override decimal Act(IEnumerable<IShipment> data)
        {
            if (data == null)
                throw new ArgumentNullException(nameof(data));

            var totalFreight = data.Sum(x => x.Freight);

            // If the order freight's absolute value is greater the shipments'
            if (Math.Abs(_OrderFreight) > Math.Abs(totalFreight))
            {
                return _OrderFreight - totalFreight;
            }

            return 0;
        }

        private readonly decimal _OrderFreight;
    }
}
