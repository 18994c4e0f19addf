/*
 * Maps a tax detail currency model, an order number and a detail ID to that same model type.
 */
using DG.EA.BL.Sales.DTOs;

namespace DG.EA.BL.Sales.ports
{
    interface IRefreshContextFromSalesOrderTaxDetail : InPlaceMap<(SalesOrderTaxDetailCurrencyModel model, string SONumber, int detailID), SalesOrderTaxDetailCurrencyModel>
    {
    }
}
