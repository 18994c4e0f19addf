/*
 * Builds a header-only currency model from an order: number, freight, ISO code and rate. Discount
 * stays 0 and both lists stay empty, and the strings are assigned by reference.
 */
using System;
using DG.EA.BL.ports;
using DG.EA.BL.Sales.DTOs;

namespace DG.EA.BL.Sales.mappers
{
    internal class SOOrderToOrderMap : IMap<CoSOOrder, SalesOrderCurrencyModel>
    {
        public SalesOrderCurrencyModel Map(CoSOOrder soOrder)
        {
            if (soOrder == null)
            {
                throw new ArgumentNullException(nameof(soOrder));
            }

            return new SalesOrderCurrencyModel
            {
                SONumber = soOrder.SONumber,
                Freight = Convert.ToDecimal(soOrder.Freight),
                IsoCurrencyCode = soOrder.Currency.IsoCurrencyCode,
                ConversionRate = soOrder.ConversionRate
            };
        }
    }
}
