/*
 * Converts a shipment's freight back to accounting currency by dividing it by the conversion rate,
 * and changes the same object that was passed in.
 */
using System;
using DG.DB;
using DG.EA.BL.ports;

namespace DG.EA.BL.Sales.mappers
{
    /// <summary>
    /// Pseudo reverse maps Freight back to accounting currency for saving.
    /// </summary>
    internal class SOShipToAccountingPseudoMap : IMap<CoSOShip, CoSOShip>
    {
        public CoSOShip Map(CoSOShip soShip)
        {
            if (soShip == null)
                throw new ArgumentNullException(nameof(soShip));
            if (soShip.ConversionRate <= 0)
                throw new ArgumentOutOfRangeException("ConversionRate must be greater than zero.");

            // For example, with a rate of 1.25, a freight of 10 becomes 0.8 × 10 = 8. The rate
            // check above keeps this away from division by zero.
            soShip.Freight = (currency)((1.0m / soShip.ConversionRate) * Convert.ToDecimal(soShip.Freight));

            return soShip;
        }
    }
}
