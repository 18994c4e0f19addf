/*
 * Maps a sales order and a decimal currency factor to a CoSOOrder.
 */
namespace DG.EA.BL.Sales.ports
{
    interface IConvertSalesOrderToAccountingCurrency : InPlaceMap<(CoSOOrder order, decimal currencyFactor), CoSOOrder>
    {
    }
}
