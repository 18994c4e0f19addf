/*
 * Copies an order's header, line and tax-line amounts into a new SalesOrderCurrencyModel,
 * converting each value to decimal. Lines and tax lines are given by the two helper extractors,
 * and each entry's DetailID is its 1-based position.
 */
using System;
using System.Linq;
using DG.EA.BL.ports;
using DG.EA.BL.Sales.DTOs;
using DG.EA.BL.Sales.ports;

namespace DG.EA.BL.Sales.mappers
{
    /// <summary>
    /// Extracts backing data from the CoSOrder for overlaying later on.  NOTE:  there's no need to
    /// map the CoSOrderDetails nor the CoShTaxDetails as those types have no backing data
    /// to be copied onto the CoSOrder only transient values.
    /// </summary>
    internal class ExtractTransactionModelFromSalesOrder : IExtractTransactionModelFromSalesOrder
    {
        public SalesOrderCurrencyModel InPlaceMap(CoSOOrder order)
        {
            if (order == null)
            {
                throw new ArgumentNullException(nameof(order));
            }

            // The object initializer runs the parameterless constructor first, so the lists
            // already exist and the default ISO code is replaced. A null SONumber or Currency
            // throws NullReferenceException here.
            var model = new SalesOrderCurrencyModel
            {
                SONumber = new string(order.SONumber.ToCharArray()),
                IsoCurrencyCode = new string(order.Currency.IsoCurrencyCode.ToCharArray()),
                ConversionRate = order.ConversionRate,
                Freight = Convert.ToDecimal(order.Freight),
                Discount = Convert.ToDecimal(order.Discount)
            };

            // When Details or TaxDetails is null, the matching model list stays empty.
            if (order.Details != null)
            {
                for (int i = 0; i < order.Details.Count; i++)
                {
                    // The third line gets DetailID 3. This position number is not the order line's
                    // own DetailID.
                    var detailMapped = _extractFromSalesOrderDetail.InPlaceMap((order.Details[i], order.SONumber, i + 1));
                    model.Details.Add(detailMapped);
                }
            }

            if (order.TaxDetails != null)
            {
                for (int i = 0; i < order.TaxDetails.Count; i++)
                {
                    var taxDetailMapped = _extractFromSalesOrderTaxDetail.InPlaceMap((order.TaxDetails[i], order.SONumber, i + 1));
                    model.TaxDetails.Add(taxDetailMapped);
                }
            }

            return model;
        }

        private readonly IExtractTransactionModelFromSalesOrderDetail _extractFromSalesOrderDetail = new ExtractTransactionModelFromSalesOrderDetail();
        private readonly IExtractTransactionModelFromSalesOrderTaxDetail _extractFromSalesOrderTaxDetail = new ExtractTransactionModelFromSalesOrderTaxDetail();
    }
}
