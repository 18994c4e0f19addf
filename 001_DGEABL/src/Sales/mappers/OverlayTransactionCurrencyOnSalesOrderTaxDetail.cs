/*
 * Writes a tax-line snapshot's six decimal values back onto a tax line, casting each value to
 * currency.
 */
using DG.DB;
using DG.EA.BL.ports;
using DG.EA.BL.Sales.DTOs;
using DG.EA.BL.Sales.ports;

namespace DG.EA.BL.Sales.mappers
{
    /// <summary>
    /// In-place overlays the transaction currency on top of a given CoSOOrderTaxDetail model.
    /// </summary>
    internal class OverlayTransactionCurrencyOnSalesOrderTaxDetail : IOverlayTransactionCurrencyOnSalesOrderTaxDetail
    {
        public CoShTaxDetail InPlaceMap((CoShTaxDetail taxDetail, SalesOrderTaxDetailCurrencyModel currencyModel) input)
        {
            var overlay = input.taxDetail;

            // A null snapshot, meaning no entry had a matching SONumber and Key, leaves the tax
            // line unchanged.
            if (input.currencyModel != null)
            {
                overlay.Amount = (currency)input.currencyModel.Amount;
                overlay.CalcBasis = (currency)input.currencyModel.CalcBasis;
                overlay.NRAmount = (currency)input.currencyModel.NRAmount;
                overlay.NonTaxed = (currency)input.currencyModel.NonTaxed;
                overlay.OrigBasis = (currency)input.currencyModel.OrigBasis;
                overlay.Taxed = (currency)input.currencyModel.Taxed;
            }

            return overlay;
        }
    }
}
