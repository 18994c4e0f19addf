/*
 * Looks up an exchange rate between two currencies on a date. It returns 1 for equal currencies
 * and null when no positive rate is found.
 */
using System;
using privilix.mivonex.common;

namespace privilix.mivonex.bl.currency
{
	public class CurrencyExchangeService : ICurrencyExchangeService
	{
		public CurrencyExchangeService()
			: this(new CurrencyExchangeServiceDependencies())
		{ }

		internal CurrencyExchangeService(ICurrencyExchangeServiceDependencies dependencies)
		{
			_Dependencies = dependencies;
		}

		/// <summary>
		/// Both currencies must be non-null with a non-blank ISO code, or an argument exception is
		/// thrown before any lookup.
		/// </summary>
		public decimal? GetExchangeRate(Currency from, Currency to, DateTime date)
		{
			decimal oneToOne = 1.0m;

			if (from == null)
				throw new ArgumentNullException("from");

			if (String.IsNullOrWhiteSpace(from.IsoCurrencyCode))
				throw new ArgumentException("from must have a valid ISO code");

			if (to == null)
				throw new ArgumentNullException("to");

			if (String.IsNullOrWhiteSpace(to.IsoCurrencyCode))
				throw new ArgumentException("to must have a valid ISO code");

			if (from == to)
				return oneToOne;

			decimal? result = null;

			// Any exception from the database lookup is swallowed, leaving result null.
			try
			{
				result = _Dependencies.GetExchangeRateFromDatabase(from.IsoCurrencyCode, to.IsoCurrencyCode, date);
			}
			catch
			{ }

			// A null, zero or negative rate comes back as null.
			if (result > 0)
				return result;

			return null;
		}

		private ICurrencyExchangeServiceDependencies _Dependencies { get; }
	}
}
