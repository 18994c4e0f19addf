using DG.EA.BL.ports;
using DG.EA.BL.Sales.DTOs;
using DG.EA.BL.Sales.ports;

namespace DG.EA.BL.Sales.mappers
{
    /// <summary>
    /// Refreshes model, which serves as an encapsulated context for performing various conversions from functional to transaction currencies, using a ridgid contract between the order and model's data.
    /// </summary>
    internal class RefreshContextFromSalesOrderDetail : IRefreshContextFromSalesOrderDetail
    {
        /// <summary>
        /// Rewrites the key fields of an existing model in place; amounts are left untouched.
        /// </summary>
        public SalesOrderDetailCurrencyModel InPlaceMap((SalesOrderDetailCurrencyModel model, string SONumber, int detailID) input)
        {
            var refreshed = input.model;
            refreshed.SONumber = new string(input.SONumber.ToCharArray());
            refreshed.DetailID = input.detailID;
            return refreshed;
        }
    }
}
