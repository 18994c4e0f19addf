/*
 * Builds a decimal snapshot of one order line, tagged with the order number and the position
 * number that the caller passes in.
 */
using System;
using DG.EA.BL.ports;
using DG.EA.BL.Sales.DTOs;
using DG.EA.BL.Sales.ports;

namespace DG.EA.BL.Sales.mappers
{
    /// <summary>
    /// Extracts backing data from the CoSOrder for overlaying later on.
    /// </summary>
    internal class ExtractTransactionModelFromSalesOrderDetail : IExtractTransactionModelFromSalesOrderDetail
    {
        /// <summary>
        /// Keeps the caller's DetailID unchanged. A null orderNumber throws when ToCharArray is
        /// called.
        /// </summary>
        public SalesOrderDetailCurrencyModel InPlaceMap((CoSOOrderDetail detail, string orderNumber, int detailID) input)
        {
            var model = new SalesOrderDetailCurrencyModel
            {
                SONumber = new string(input.orderNumber.ToCharArray()),
                DetailID = input.detailID,
                Price = Convert.ToDecimal(input.detail.Price),
                Amount = Convert.ToDecimal(input.detail.Amount),
                DisplayAmount = Convert.ToDecimal(input.detail.DisplayAmount),
            };

            return model;
        }
    }
}
