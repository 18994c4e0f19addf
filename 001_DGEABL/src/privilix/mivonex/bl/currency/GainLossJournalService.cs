/*
 * Posts a two-line GL journal for a foreign-currency payment's gain or loss. RecordGainLoss skips
 * the operating currency and zero amounts. Inside an operating-currency context it resolves the
 * gain/loss account and the currency's AP account, builds a journal dated now, and hands it to the
 * dependencies for posting. An account lookup that fails or yields no number raises
 * ApplicationException.
 */
using System;
using DG.DB;
using DG.EA.BL;
using privilix.mivonex.common;

namespace privilix.mivonex.bl.currency
{
	internal class GainLossJournalService
	{
		/// <summary>
		/// Uses the default collaborators; the internal constructor accepts substitutes and rejects
		/// any null.
		/// </summary>
		public GainLossJournalService(Currency operatingCurrency)
			: this(operatingCurrency, new GlAccountManager(), new GainLossJournalServiceDependencies(), new CurrencyContextFactory())
		{ }

		internal GainLossJournalService(Currency operatingCurrency, IGlAccountManager glAccountManager, IGainLossJournalServiceDependencies dependencies, ICurrencyContextFactory factory)
		{
			_OperatingCurrency = operatingCurrency ?? throw new ArgumentNullException(nameof(operatingCurrency));
			_GlAccountManager = glAccountManager ?? throw new ArgumentNullException(nameof(glAccountManager));
			_Dependencies = dependencies ?? throw new ArgumentNullException(nameof(dependencies));
			_ContextFactory = factory ?? throw new ArgumentNullException(nameof(factory));
		}

		public void RecordGainLoss(Currency currency, decimal gainloss)
		{
			if (null == currency)
				throw new ArgumentNullException(nameof(currency));

			// No journal is made for a payment in the operating currency.
			if (_OperatingCurrency == currency)
				return;

			if (gainloss == decimal.Zero)
				return;

			using (_ContextFactory.GetCurrencyContext(_OperatingCurrency))
			{
				var gainLossAccount = FindAndValidateGlAccount(() => _GlAccountManager.GetCurrencyGainLossAccount(), "currency gain/loss");
				var currencyApAccount = FindAndValidateGlAccount(() => _GlAccountManager.GetApAccountForCurrency(currency), $"{currency.IsoCurrencyCode} ap");
				var postingTrans = MakeGainLossJournal(gainLossAccount, currencyApAccount, gainloss);
				_Dependencies.PostJournal(postingTrans);
			}
		}

		/// <summary>
		/// An exception from findAccount, a null result and a blank Number all end in the same
		/// ApplicationException naming the account.
		/// </summary>
		private GeneralLedgerAccountModel FindAndValidateGlAccount(Func<GeneralLedgerAccountModel> findAccount, string accountDescription)
		{
			try
			{
				var glAccount = findAccount();
				if (!String.IsNullOrWhiteSpace(glAccount?.Number))
					return glAccount;
			}
			catch
			{ }

			throw new ApplicationException("Could not find " + accountDescription + " gl account");
		}

		/// <summary>
		/// The two lines cancel out: with amount 50 the gain/loss account gets +50 and the currency
		/// AP account gets -50.
		/// </summary>
		private CoGLJournal MakeGainLossJournal(GeneralLedgerAccountModel gainlossAccount, GeneralLedgerAccountModel currencyApAccount, decimal amount)
		{
			var journal = new CoGLJournal();
			journal.TransDate = DateTime.Now;
			// DatePeriod comes from the transaction date and Period from that DatePeriod, so this
			// order is needed.
			journal.DatePeriod = _Dependencies.GetDatePeriod(journal.TransDate);
			journal.Period = _Dependencies.GetPostPeriod(journal.DatePeriod);

			journal.Details.Add(MakeGainLossDetail(gainlossAccount, amount));
			journal.Details.Add(MakeGainLossDetail(currencyApAccount, -1.0m * amount));

			return journal;
		}

		private CoGLJournalDetail MakeGainLossDetail(GeneralLedgerAccountModel glAccount, decimal amount)
		{
			// Queried for each detail, so every journal runs this query twice.
			var balanceSheetGroupId = _Dependencies.GetDefaultBalanceSheetGroupId();

			return new CoGLJournalDetail()
			{
				GLID = glAccount.Id,
				AcctName = glAccount.Name,
				AcctNumber = glAccount.Number,
				Amount = amount,
				BalanceSheetGroupID = balanceSheetGroupId,
			};
		}

		private Currency _OperatingCurrency { get; }
		private IGlAccountManager _GlAccountManager { get; }
		private IGainLossJournalServiceDependencies _Dependencies { get; }
		private ICurrencyContextFactory _ContextFactory { get; }
	}
}
