using System;
using DG.EA.BL.ports;
using DG.EA.BL.Sales.ports;
using static DG.Utils.Numeric;

namespace DG.EA.BL.Sales.mappers
{
    /// <summary>
    /// In-place maps the CoSOrderDetail object to accounting currency.
    /// </summary>
    internal class ConvertSalesOrderDetailToAccountingCurrency : IConvertSalesOrderDetailToAccountingCurrency
    {
        /// <summary>
        /// Multiplies each amount by the factor and rounds, e.g. price 10.00 at factor 1.25 becomes
        /// 12.50; the detail is changed in place.
        /// </summary>
        public CoSOOrderDetail InPlaceMap((CoSOOrderDetail detail, decimal currencyFactor) input)
        {
            // Convert all monetary amounts from 
            // transaction currency to 
            // accounting/company functional currency.
            if (input.currencyFactor == 1m)
                return input.detail;

            var converted = input.detail;

            converted.Price = RoundCurrency(converted.Price * Convert.ToDouble(input.currencyFactor));
            converted.Amount = RoundCurrency(converted.Amount * Convert.ToDouble(input.currencyFactor));
            converted.DisplayAmount = RoundCurrency(converted.DisplayAmount * Convert.ToDouble(input.currencyFactor));

            return converted;
        }
    }
}
