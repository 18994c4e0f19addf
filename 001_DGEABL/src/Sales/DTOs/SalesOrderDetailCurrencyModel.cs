/*
 * Holds one order line's price and amounts as decimals, keyed by SONumber and DetailID so the line
 * can be found again.
 */
using DG.EA.BL.Sales.ports;

namespace DG.EA.BL.Sales.DTOs
{
    public class SalesOrderDetailCurrencyModel : ISalesOrderDetailCurrencyModel
    {
        public string SONumber { get; set; } = string.Empty;

        public int DetailID { get; set; }

        public decimal Price { get; set; }

        public decimal Amount { get; set; }

        public decimal DisplayAmount { get; set; }
    }
}
