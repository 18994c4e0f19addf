/*
 * Maps a sales order and a currency model to a SalesOrderCurrencyModel.
 */
using DG.EA.BL.Sales.DTOs;

namespace DG.EA.BL.Sales.ports
{
    interface IRefreshContextFromSalesOrder : InPlaceMap<(CoSOOrder order, SalesOrderCurrencyModel model), SalesOrderCurrencyModel>
    {
    }
}
