/*
 * Holds a sales order's header currency, conversion rate, freight and discount as decimals, plus
 * one entry per order line and per tax line. Both constructors start with an empty SONumber and
 * empty lists, so callers can add to Details and TaxDetails without null checks.
 */
using System.Collections.Generic;
using DG.EA.BL.Sales.ports;

namespace DG.EA.BL.Sales.DTOs
{
    public class SalesOrderCurrencyModel : ISalesOrderCurrencyModel
    {
        public string SONumber { get; set; }

        public string IsoCurrencyCode { get; set; }

        public decimal ConversionRate { get; set; }

        public decimal Freight { get; set; }

        public decimal Discount { get; set; }

        public List<SalesOrderDetailCurrencyModel> Details { get; set; }

        public List<SalesOrderTaxDetailCurrencyModel> TaxDetails { get; set; }

        public SalesOrderCurrencyModel()
        {
            SONumber = string.Empty;
            // The parameterless constructor defaults to a fresh copy of the static LegacyCurrency
            // ISO code. Object initializers that use this constructor overwrite that default.
            IsoCurrencyCode = new string(privilix.mivonex.common.Currency.LegacyCurrency.IsoCurrencyCode.ToCharArray());
            Details = new List<SalesOrderDetailCurrencyModel>();
            TaxDetails = new List<SalesOrderTaxDetailCurrencyModel>();
        }

        /// <summary>
        /// Takes the currency code as given, with no copy or check, so a null argument leaves
        /// IsoCurrencyCode null.
        /// </summary>
        public SalesOrderCurrencyModel(string currencyCode)
        {
            SONumber = string.Empty;
            IsoCurrencyCode = currencyCode;
            Details = new List<SalesOrderDetailCurrencyModel>();
            TaxDetails = new List<SalesOrderTaxDetailCurrencyModel>();
        }
    }
}
