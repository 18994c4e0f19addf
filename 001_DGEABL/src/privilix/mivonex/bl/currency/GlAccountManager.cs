/*
 * Resolves the GL accounts used by currency gain/loss journals, returning an empty model instead
 * of throwing on lookup failure.
 */
using System;
using privilix.mivonex.common;

namespace privilix.mivonex.bl.currency
{
	public class GlAccountManager : IGlAccountManager
	{
		public GlAccountManager()
			: this(new GlAccountManagerDependencies())
		{ }

		internal GlAccountManager(IGlAccountManagerDependencies dependencies)
		{
			_Dependencies = dependencies;
		}

		/// <summary>
		/// The AP account for a currency is the base AP number followed by '-' and the ISO code,
		/// for example '2000' and EUR give '2000-EUR'. Any failure returns an empty model with a
		/// null Number.
		/// </summary>
		public GeneralLedgerAccountModel GetApAccountForCurrency(Currency currency)
		{
			if (null == currency)
				throw new ArgumentNullException("currency");

			try
			{
				var number = _Dependencies.ApGlAccountNumber;
				var currencyNumber = $"{number}-{currency.IsoCurrencyCode}";
				return _Dependencies.LoadGlAccount(currencyNumber);
			}
			catch
			{ }

			return new GeneralLedgerAccountModel();
		}

		/// <summary>
		/// Failures return an empty model rather than throwing.
		/// </summary>
		public GeneralLedgerAccountModel GetCurrencyGainLossAccount()
		{
			try
			{
				var number = _Dependencies.GainLossGlAccountNumber;
				return _Dependencies.LoadGlAccount(number);
			}
			catch
			{ }

			return new GeneralLedgerAccountModel();
		}

		private IGlAccountManagerDependencies _Dependencies { get; }
	}
}
