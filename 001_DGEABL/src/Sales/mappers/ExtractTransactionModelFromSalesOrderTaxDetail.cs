/*
 * Builds a decimal snapshot of one tax line, tagged with the order number, a position number and
 * the tax line's own key.
 */
using System;
using System.Linq;
using DG.EA.BL.ports;
using DG.EA.BL.Sales.DTOs;
using DG.EA.BL.Sales.ports;

namespace DG.EA.BL.Sales.mappers
{
    /// <summary>
    /// Extracts backing data from the CoSOrder for overlaying later on.
    /// </summary>
    internal class ExtractTransactionModelFromSalesOrderTaxDetail : IExtractTransactionModelFromSalesOrderTaxDetail
    {
        /// <summary>
        /// The key is read once and stored as a new string. A null key or orderNumber throws when
        /// ToCharArray is called.
        /// </summary>
        public SalesOrderTaxDetailCurrencyModel InPlaceMap((CoShTaxDetail taxDetail, string orderNumber, int detailID) input)
        {
            // This Key, together with SONumber, is what OverlayTransactionCurrencyOnSalesOrder
            // uses to find the snapshot for a tax line.
            string key = input.taxDetail.GetKey;

            var model = new SalesOrderTaxDetailCurrencyModel
            {
                SONumber = new string(input.orderNumber.ToCharArray()),
                DetailID = input.detailID,
                Key = new string(key.ToCharArray()),
                Amount = Convert.ToDecimal(input.taxDetail.Amount),
                CalcBasis = Convert.ToDecimal(input.taxDetail.CalcBasis),
                NRAmount = Convert.ToDecimal(input.taxDetail.NRAmount),
                NonTaxed = Convert.ToDecimal(input.taxDetail.NonTaxed),
                OrigBasis = Convert.ToDecimal(input.taxDetail.OrigBasis),
                Taxed = Convert.ToDecimal(input.taxDetail.Taxed)
            };

            return model;
        }
    }
}
