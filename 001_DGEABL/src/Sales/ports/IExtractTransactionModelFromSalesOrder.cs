/*
 * Maps a CoSOOrder alone, with no factor, to a SalesOrderCurrencyModel.
 */
using DG.EA.BL.Sales.DTOs;

namespace DG.EA.BL.Sales.ports
{
    interface IExtractTransactionModelFromSalesOrder : InPlaceMap<CoSOOrder, SalesOrderCurrencyModel>
    {
    }
}
