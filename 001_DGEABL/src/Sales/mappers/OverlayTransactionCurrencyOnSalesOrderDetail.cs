/*
 * Writes a line snapshot's decimal price and amounts back onto an order line, casting each value
 * to currency.
 */
using DG.DB;
using DG.EA.BL.ports;
using DG.EA.BL.Sales.DTOs;
using DG.EA.BL.Sales.ports;

namespace DG.EA.BL.Sales.mappers
{
    /// <summary>
    /// In-place overlays the transaction currency on top of a given CoSOOrderDetail model.
    /// </summary>
    internal class OverlayTransactionCurrencyOnSalesOrderDetail : IOverlayTransactionCurrencyOnSalesOrderDetail
    {
        public CoSOOrderDetail InPlaceMap((CoSOOrderDetail detail, SalesOrderDetailCurrencyModel currencyModel) input)
        {
            var overlay = input.detail;

            // A null snapshot means no matching entry was found, so the line keeps its current
            // values.
            if (input.currencyModel != null)
            {
                overlay.Price = (currency)input.currencyModel.Price;
                overlay.Amount = (currency)input.currencyModel.Amount;
                overlay.DisplayAmount = (currency)input.currencyModel.DisplayAmount;
            }

            return overlay;
        }
    }
}
