using System;
using System.Collections.Generic;
using System.Linq;
using DG.DB;
using DG.EA.BL.ports;
using DG.EA.BL.Sales.DTOs;
using DG.EA.BL.Sales.ports;
using privilix.mivonex.common;

namespace DG.EA.BL.Sales.mappers
{
    /// <summary>
    /// In-place overlays the transaction currency on top of an already existing CoSOrder.  
    /// Specifically, the expected workflow for mapping is:
    /// 
    /// 1)  Request CoSOOrder from DGL.
    /// 2)  Extract all backing data from the generic CoSOOrder model.
    /// 3)  Discard CoSOOrder.
    /// 4)  Overlay the transaction currency in place on the CoSOrder.
    /// 5)  Return mapped CoSOrder to the client.
    /// </summary>
    internal class OverlayTransactionCurrencyOnSalesOrder : IOverlayTransactionCurrencyOnSalesOrder
    {
        /// <summary>
        /// A null currency model leaves the order unchanged; otherwise header currency, rate,
        /// freight and discount are always replaced.
        /// </summary>
        public CoSOOrder InPlaceMap((CoSOOrder order, SalesOrderCurrencyModel currencyModel) input)
        {
            if (input.order == null)
                throw new ArgumentNullException("input.order");

            if (input.currencyModel == null)
                return input.order;

            var overlay = input.order;

            overlay.Currency = new Currency(input.currencyModel.IsoCurrencyCode);
            overlay.ConversionRate = input.currencyModel.ConversionRate;
            overlay.Freight = (currency)input.currencyModel.Freight;
            overlay.Discount = (currency)input.currencyModel.Discount;

            // The order's own SONumber is used for matching, so saved models must carry the same
            // number, which RefreshContextFromSalesOrder sets.
            HandleDetailsInPlace(input.order.SONumber, overlay.Details, input.currencyModel.Details);
            HandleTaxDetailsInPlace(input.order.SONumber, overlay.TaxDetails, input.currencyModel.TaxDetails);

            return overlay;
        }

        private void HandleDetailsInPlace(string SONumber, CoSOOrderDetails details, List<SalesOrderDetailCurrencyModel> currencyModels)
        {
            if (details == null)
                return;

            if (currencyModels == null || currencyModels.Count == 0)
                return;

            // Lines without a saved model get null and are left unchanged by the detail overlay;
            // if several share a key, the first saved entry wins.
            for (int i = 0; i < details.Count; i++)
            {
                var detail = currencyModels.FirstOrDefault(x => x.SONumber == SONumber && x.DetailID == details[i].DetailID);
                _overlayTransactionCurrencyOnSalesOrderDetail.InPlaceMap((details[i], detail));
            }
        }

        private void HandleTaxDetailsInPlace(string SONumber, CoShTaxDetails taxDetails, List<SalesOrderTaxDetailCurrencyModel> currencyModels)
        {
            if (taxDetails == null || currencyModels == null || currencyModels.Count == 0)
                return;

            for (int i = 0; i < taxDetails.Count; i++)
            {
                // Tax lines are matched by SONumber and Key, so duplicate keys all receive the
                // first matching saved amounts.
                string keyValue = taxDetails[i].GetKey;
                var taxDetail = currencyModels.FirstOrDefault(x => x.SONumber == SONumber && x.Key == keyValue);
                _overlayTransactionCurrencyOnSalesOrderTaxDetail.InPlaceMap((taxDetails[i], taxDetail));
            }
        }

        private readonly IOverlayTransactionCurrencyOnSalesOrderDetail _overlayTransactionCurrencyOnSalesOrderDetail = new OverlayTransactionCurrencyOnSalesOrderDetail();
        private readonly IOverlayTransactionCurrencyOnSalesOrderTaxDetail _overlayTransactionCurrencyOnSalesOrderTaxDetail = new OverlayTransactionCurrencyOnSalesOrderTaxDetail();
    }
}
