/*
 * Builds a read-only Shipment from a shipment record's number, freight converted to decimal,
 * transaction currency ISO code and rate. A null TransactionCurrency throws here.
 */
using System;
using DG.EA.BL.Sales.domain.ports;
using DG.EA.BL.ports;

namespace DG.EA.BL.Sales.mappers
{
    /// <summary>
    /// Maps CoSOShip to IShipment for simple getters.
    /// </summary>
    internal class SOShipToShipmentMap : IMap<CoSOShip, IShipment>
    {
        public IShipment Map(CoSOShip soShip)
        {
            if (soShip == null)
                throw new ArgumentNullException(nameof(soShip));

            return new models.Shipment(
                soShip.ShipmentNumber,
                Convert.ToDecimal(soShip.Freight),
                soShip.TransactionCurrency.IsoCurrencyCode,
                soShip.ConversionRate);
        }
    }
}
