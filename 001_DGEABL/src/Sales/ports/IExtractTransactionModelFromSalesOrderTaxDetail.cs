/*
 * Maps a tax detail, an order number and a detail ID to a SalesOrderTaxDetailCurrencyModel.
 */
using DG.EA.BL.Sales.DTOs;

namespace DG.EA.BL.Sales.ports
{
    interface IExtractTransactionModelFromSalesOrderTaxDetail : InPlaceMap<(CoShTaxDetail taxDetail, string orderNumber, int detailID), SalesOrderTaxDetailCurrencyModel>
    {
    }
}
