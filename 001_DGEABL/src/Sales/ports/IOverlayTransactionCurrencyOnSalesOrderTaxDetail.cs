/*
 * Maps a tax detail plus a tax detail currency model to a CoShTaxDetail.
 */
using DG.EA.BL.Sales.DTOs;

namespace DG.EA.BL.Sales.ports
{
    interface IOverlayTransactionCurrencyOnSalesOrderTaxDetail : InPlaceMap<(CoShTaxDetail taxDetail, SalesOrderTaxDetailCurrencyModel currencyModel), CoShTaxDetail>
    {
    }
}
