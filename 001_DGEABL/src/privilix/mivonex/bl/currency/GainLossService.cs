/*
 * Computes the currency gain or loss on an A/P payment: the average receipt exchange rate minus
 * the payment-date rate, times the payment amount. Receipts are gathered through the dependencies
 * for each payment detail, weighted by their amounts and priced with the exchange service. A
 * missing rate throws ApplicationException. A zero result means no gain or loss.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.DB;
using DG.EA.BL;
using privilix.mivonex.common;

namespace privilix.mivonex.bl.currency
{
	internal class GainLossService
	{
		public GainLossService(Currency operatingCurrency)
			: this(operatingCurrency, new CurrencyExchangeService(), new GainLossServiceDependencies(), new CurrencyContextFactory())
		{ }

		internal GainLossService(Currency operatingCurrency, ICurrencyExchangeService exchangeService, IGainLossServiceDependencies dependencies, ICurrencyContextFactory factory)
		{
			_OperatingCurrency = operatingCurrency ?? throw new ArgumentNullException(nameof(operatingCurrency));
			_ExchangeService = exchangeService ?? throw new ArgumentNullException(nameof(exchangeService));
			_Dependencies = dependencies ?? throw new ArgumentNullException(nameof(dependencies));
			_ContextFactory = factory ?? throw new ArgumentNullException(nameof(factory));
		}

		public decimal CalculateGainLossForPayment(CoAPPayment p)
		{
			// A null payment, a null transaction currency or the operating currency all give zero.
			if (_OperatingCurrency == (p?.TransactionCurrency ?? _OperatingCurrency))
				return decimal.Zero;

			var paymentExchangeRate = GetPaymentExchangeRate(p);
			var receiptExchangeRate = GetReceiptExchangeRate(p);
			// With no receipts there is no receipt rate to compare, so no gain or loss.
			if (receiptExchangeRate == decimal.Zero)
				return decimal.Zero;

			// Example: receipt rate 1.25, payment rate 1.20 and amount 1000 give (1.25 - 1.20) *
			// 1000 = 50; a payment rate above the receipt rate gives a negative value.
			return ComputeGainLoss(receiptExchangeRate, paymentExchangeRate, Convert.ToDecimal((double)p.Amount));
		}

		private decimal GetPaymentExchangeRate(CoAPPayment p)
		{
			// The rate runs from the transaction currency to the operating currency on the
			// payment's TransDate.
			using (_ContextFactory.GetCurrencyContext(_OperatingCurrency))
			{
				var maybePaymentExchangeRate = _ExchangeService.GetExchangeRate(p.TransactionCurrency, _OperatingCurrency, p.TransDate);
				if (maybePaymentExchangeRate == null)
					throw new ApplicationException("Could not get payment exchange rate");

				return maybePaymentExchangeRate.GetValueOrDefault();
			}
		}

		private decimal GetReceiptExchangeRate(CoAPPayment p)
		{
			var maybeDates = new List<(DateTime date, decimal amount)>();

			// Receipts are read in the transaction currency's context, and each detail's ApplyToID
			// is passed as the voucher ID.
			using (_ContextFactory.GetCurrencyContext(p.TransactionCurrency))
			{
				for (int i = 0; i < p.Details.Count; i++)
				{
					CoShDepositDetail d = p.Details[i];
					maybeDates.AddRange(_Dependencies.GetPOReceipts(d.ApplyToID));
				}
			}

			return ComputeAverageReceiptExchangeRate(maybeDates, p.TransactionCurrency);
		}

		/// <summary>
		/// Weighted average: receipts of 100 at 1.10 and 300 at 1.30 give (110 + 390) / 400 = 1.25.
		/// </summary>
		private decimal ComputeAverageReceiptExchangeRate(IEnumerable<(DateTime date, decimal amount)> receipts, Currency transactionCurrency)
		{
			decimal total = decimal.Zero;
			decimal amount = decimal.Zero;

			using (_ContextFactory.GetCurrencyContext(_OperatingCurrency))
			{
				total = receipts.Sum(r =>
				{
					// Multiplying by a null rate yields null, which is turned into an exception.
					var maybeExchangeRate = r.amount * _ExchangeService.GetExchangeRate(transactionCurrency, _OperatingCurrency, r.date);

					if (maybeExchangeRate == null)
						throw new ApplicationException("Could not get receipt exchange rate");

					return maybeExchangeRate.GetValueOrDefault();
				});

				amount = receipts.Sum(r => r.amount);
			}

			// With no receipts the average is zero, which the caller takes as no gain or loss.
			if (amount != decimal.Zero)
				return total / amount;

			// Amounts that sum to zero, not only an empty list, also return zero.
			return decimal.Zero;
		}

		private decimal ComputeGainLoss(decimal openingExchangeRate, decimal closingExchangeRate, decimal amount)
		{
			return (openingExchangeRate - closingExchangeRate) * amount;
		}

		private Currency _OperatingCurrency { get; }
		private ICurrencyExchangeService _ExchangeService { get; }
		private IGainLossServiceDependencies _Dependencies { get; }
		private ICurrencyContextFactory _ContextFactory { get; }
	}
}
