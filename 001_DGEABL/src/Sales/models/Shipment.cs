/*
 * Immutable shipment values set once in the constructor. The constructor does no validation;
 * GetShipmentByNumber's post-condition rules check code, ISO code and rate.
 */
using DG.EA.BL.Sales.domain.ports;

namespace DG.EA.BL.Sales.models
{
    internal class Shipment : IShipment
    {
        public decimal Freight { get; }

        public string IsoCurrencyCode { get; }

        public decimal ConversionRate { get; }

        public string Code { get; }

        public Shipment(string code, decimal freight, string isoCurrencyCode, decimal conversionRate)
        {
            Code = code;
            Freight = freight;
            IsoCurrencyCode = isoCurrencyCode;
            ConversionRate = conversionRate;
        }
    }
}
