/*
 * Reads the rate for an exact from/to ISO pair and date from currency.ExchangeRates; no
 * nearest-date lookup is made.
 */
using System;
using DG.DB;

namespace privilix.mivonex.bl.currency
{
	internal class CurrencyExchangeServiceDependencies : ICurrencyExchangeServiceDependencies
	{
		public decimal GetExchangeRateFromDatabase(string fromIsoCode, string toIsoCode, DateTime date)
		{
			var sql = new SQLString(@"
SELECT
    Rate
FROM currency.ExchangeRates
WHERE FromIsoCode = [@fromIsoCode]
    AND ToIsoCode = [@toIsoCode]
    AND Date = [@date]");

			sql.addString("@fromIsoCode", fromIsoCode);
			sql.addString("@toIsoCode", toIsoCode);
			sql.addDate("@date", date);

			// The value is read as a currency and converted through double to decimal.
			return Convert.ToDecimal((double)Connection.GetSingleDBValueCurrency(sql.getSQLString()));
		}
	}
}
