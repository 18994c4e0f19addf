/*
 * Maps a sales order detail plus a detail currency model to a CoSOOrderDetail.
 */
using DG.EA.BL.Sales.DTOs;

namespace DG.EA.BL.Sales.ports
{
    interface IOverlayTransactionCurrencyOnSalesOrderDetail : InPlaceMap<(CoSOOrderDetail detail, SalesOrderDetailCurrencyModel currencyModel), CoSOOrderDetail>
    {
    }
}
