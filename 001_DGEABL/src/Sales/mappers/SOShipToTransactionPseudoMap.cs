/*
 * Writes an IShipment's currency, rate and freight back onto the shipment record that has the same
 * number, and changes that record in place.
 */
using System;
using DG.DB;
using DG.EA.BL.Sales.domain.ports;
using DG.EA.BL.ports;
using privilix.mivonex.common;

namespace DG.EA.BL.Sales.mappers
{
    /// <summary>
    /// PSEUDO Maps IShipment back to CoSOShip.  For Save use only.
    /// </summary>
    internal class SOShipToTransactionPseudoMap : IMap<(CoSOShip soShip, IShipment shipment), CoSOShip>
    {
        public CoSOShip Map((CoSOShip soShip, IShipment shipment) input)
        {
            if (input.soShip == null)
                throw new ArgumentNullException(nameof(input.soShip));
            if (input.shipment == null)
                throw new ArgumentNullException(nameof(input.shipment));
            // When the numbers differ, the record is returned unchanged with no error, so the
            // caller cannot tell a mismatch from a successful write.
            if (input.soShip.ShipmentNumber != input.shipment.Code)
                return input.soShip;

            input.soShip.TransactionCurrency = new Currency(input.shipment.IsoCurrencyCode);
            input.soShip.ConversionRate = input.shipment.ConversionRate;
            input.soShip.Freight = (currency)input.shipment.Freight;
            return input.soShip;
        }
    }
}
