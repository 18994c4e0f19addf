/*
 * Maps a detail currency model, an order number and a detail ID to that same model type.
 */
using DG.EA.BL.Sales.DTOs;

namespace DG.EA.BL.Sales.ports
{
    interface IRefreshContextFromSalesOrderDetail : InPlaceMap<(SalesOrderDetailCurrencyModel model, string SONumber, int detailID), SalesOrderDetailCurrencyModel>
    {
    }
}
