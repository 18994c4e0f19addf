/*
 * Converts an order's header amounts into accounting currency and hands each line and tax line to
 * the per-line converters with the same factor.
 */
using System;
using DG.EA.BL.ports;
using DG.EA.BL.Sales.ports;
using static DG.Utils.Numeric;

namespace DG.EA.BL.Sales.mappers
{
    /// <summary>
    /// In-place maps the CoSOrder object to accounting currency.
    /// </summary>
    internal class ConvertSalesOrderToAccountingCurrency : IConvertSalesOrderToAccountingCurrency
    {
        /// <summary>
        /// Throws if the order is null or the factor is zero or negative. A factor of exactly 1
        /// returns the order without rounding anything.
        /// </summary>
        public CoSOOrder InPlaceMap((CoSOOrder order, decimal currencyFactor) input)
        {
            if (input.order == null)
                throw new ArgumentNullException("input.order");

            if (input.currencyFactor <= 0.0m)
                throw new ArgumentOutOfRangeException("input.currencyFactor");

            if (input.currencyFactor == 1m)
                return input.order;

            var converted = input.order;
            // For example, a factor of 1.25 turns a Freight of 8 into RoundCurrency(10).
            converted.Freight = RoundCurrency(converted.Freight * Convert.ToDouble(input.currencyFactor));
            converted.Discount = RoundCurrency(converted.Discount * Convert.ToDouble(input.currencyFactor));

            // Null line or tax-line collections are skipped rather than treated as an error. The
            // return values of the per-line converters are not used.
            if (converted.Details != null)
            {
                for (int i = 0; i < converted.Details.Count; i++)
                    _convertDetail.InPlaceMap((converted.Details[i], input.currencyFactor));
            }

            if (converted.TaxDetails != null)
            {
                for (int i = 0; i < converted.TaxDetails.Count; i++)
                    _convertTaxDetail.InPlaceMap((converted.TaxDetails[i], input.currencyFactor));
            }

            return converted;
        }

        private readonly IConvertSalesOrderDetailToAccountingCurrency _convertDetail = new ConvertSalesOrderDetailToAccountingCurrency();
        private readonly IConvertSalesOrderTaxDetailToAccountingCurrency _convertTaxDetail = new ConvertSalesOrderTaxDetailToAccountingCurrency();
    }
}
