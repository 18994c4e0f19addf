/*
 * Maps a detail, with an order number and a detail ID, to a SalesOrderDetailCurrencyModel.
 */
using DG.EA.BL.Sales.DTOs;

namespace DG.EA.BL.Sales.ports
{
    interface IExtractTransactionModelFromSalesOrderDetail : InPlaceMap<(CoSOOrderDetail detail, string orderNumber, int detailID), SalesOrderDetailCurrencyModel>
    {
    }
}
