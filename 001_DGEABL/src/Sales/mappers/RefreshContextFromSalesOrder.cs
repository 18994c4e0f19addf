/*
 * Re-stamps an existing currency model with an order's identifiers, position by position, and
 * leaves all of its amounts unchanged.
 */
using System;
using System.Linq;
using DG.EA.BL.ports;
using DG.EA.BL.Sales.DTOs;
using DG.EA.BL.Sales.ports;

namespace DG.EA.BL.Sales.mappers
{
    /// <summary>
    /// Refreshes model, which serves as an encapsulated context for performing various conversions from functional to transaction currencies, using a ridgid contract between the order and model's data.
    /// </summary>
    internal class RefreshContextFromSalesOrder : IRefreshContextFromSalesOrder
    {
        /// <summary>
        /// Both arguments are required. The model's lists must have at least as many entries as the
        /// order's lists, or indexing throws ArgumentOutOfRangeException; any extra model entries
        /// are left alone.
        /// </summary>
        public SalesOrderCurrencyModel InPlaceMap((CoSOOrder order, SalesOrderCurrencyModel model) input)
        {
            if (input.order == null)
                throw new ArgumentNullException("input.order");

            if (input.model == null)
                throw new ArgumentNullException("input.model");

            var refreshed = input.model;
            refreshed.SONumber = new string(input.order.SONumber.ToCharArray());
            
            if (input.order.Details != null)
            {
                // Line snapshots take the order line's own DetailID. For example, order lines with
                // DetailIDs 7 and 9 set Details[0] to 7 and Details[1] to 9.
                for (int i = 0; i < input.order.Details.Count; i++)
                    _refreshFromSalesOrderDetail.InPlaceMap((refreshed.Details[i], input.order.SONumber, input.order.Details[i].DetailID));
            }

            if (input.order.TaxDetails != null)
            {
                // Tax-line snapshots take their 1-based position instead, so two tax lines get 1
                // and 2.
                for (int i = 0; i < input.order.TaxDetails.Count; i++)
                    _refreshFromSalesOrderTaxDetail.InPlaceMap((refreshed.TaxDetails[i], input.order.SONumber, ( i + 1 )));
            }

            return refreshed;
        }

        private readonly IRefreshContextFromSalesOrderDetail _refreshFromSalesOrderDetail = new RefreshContextFromSalesOrderDetail();
        private readonly IRefreshContextFromSalesOrderTaxDetail _refreshFromSalesOrderTaxDetail = new RefreshContextFromSalesOrderTaxDetail();
    }
}
