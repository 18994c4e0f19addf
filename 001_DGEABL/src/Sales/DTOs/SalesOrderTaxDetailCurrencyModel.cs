/*
 * Holds one tax line's basis and amount values as decimals, keyed by SONumber and Key so the
 * matching tax line can be found again.
 */
using DG.EA.BL.Sales.ports;

namespace DG.EA.BL.Sales.DTOs
{
    public class SalesOrderTaxDetailCurrencyModel : ISalesOrderTaxDetailCurrencyModel
    {
        public string SONumber { get; set; } = string.Empty;

        /// <summary>
        /// The overlay step compares this value with the tax line's GetKey value, not with
        /// DetailID.
        /// </summary>
        public string Key { get; set; } = string.Empty;

        public int DetailID { get; set; }

        public decimal Amount { get; set; }

        public decimal CalcBasis { get; set; }

        public decimal NRAmount { get; set; }

        public decimal NonTaxed { get; set; }

        public decimal OrigBasis { get; set; }

        public decimal Taxed { get; set; }
    }
}
