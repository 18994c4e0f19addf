/*
 * Multiplies every monetary field of one tax line by the currency factor and passes each product
 * through RoundCurrency.
 */
using System;
using DG.EA.BL.ports;
using DG.EA.BL.Sales.ports;
using static DG.Utils.Numeric;

namespace DG.EA.BL.Sales.mappers
{
    /// <summary>
    /// In-place maps the CoSOrderTaxDetail object to accounting currency.
    /// </summary>
    internal class ConvertSalesOrderTaxDetailToAccountingCurrency : IConvertSalesOrderTaxDetailToAccountingCurrency
    {
        /// <summary>
        /// A factor of exactly 1 returns the tax line untouched, with no rounding. There is no null
        /// or range check here; ConvertSalesOrderToAccountingCurrency checks both before it calls
        /// this method.
        /// </summary>
        public CoShTaxDetail InPlaceMap((CoShTaxDetail taxDetail, decimal currencyFactor) input)
        {
            if (input.currencyFactor == 1m)
                return input.taxDetail;

            var converted = input.taxDetail;
            // For example, a factor of 1.25 turns an Amount of 8 into RoundCurrency(10).
            converted.Amount = RoundCurrency(converted.Amount * Convert.ToDouble(input.currencyFactor));
            converted.CalcBasis = RoundCurrency(converted.CalcBasis * Convert.ToDouble(input.currencyFactor));
            converted.NRAmount = RoundCurrency(converted.NRAmount * Convert.ToDouble(input.currencyFactor));
            converted.NonTaxed = RoundCurrency(converted.NonTaxed * Convert.ToDouble(input.currencyFactor));
            converted.OrigBasis = RoundCurrency(converted.OrigBasis * Convert.ToDouble(input.currencyFactor));
            converted.Taxed = RoundCurrency(converted.Taxed * Convert.ToDouble(input.currencyFactor));

            return converted;
        }
    }
}
