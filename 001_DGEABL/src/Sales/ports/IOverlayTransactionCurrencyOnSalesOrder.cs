/*
 * Maps a sales order plus a SalesOrderCurrencyModel to a CoSOOrder.
 */
using DG.EA.BL.Sales.DTOs;

namespace DG.EA.BL.Sales.ports
{
    interface IOverlayTransactionCurrencyOnSalesOrder : InPlaceMap<(CoSOOrder order, SalesOrderCurrencyModel currencyModel), CoSOOrder>
    {
    }
}
