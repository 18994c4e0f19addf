/*
 * Maps a sales order detail and a decimal currency factor to a CoSOOrderDetail.
 */
namespace DG.EA.BL.Sales.ports
{
    interface IConvertSalesOrderDetailToAccountingCurrency : InPlaceMap<(CoSOOrderDetail detail, decimal currencyFactor), CoSOOrderDetail>
    {
    }
}
