/*
 * Maps a tax detail and a decimal currency factor to a CoShTaxDetail.
 */
namespace DG.EA.BL.Sales.ports
{
    interface IConvertSalesOrderTaxDetailToAccountingCurrency : InPlaceMap<(CoShTaxDetail taxDetail, decimal currencyFactor), CoShTaxDetail>
    {
    }
}
