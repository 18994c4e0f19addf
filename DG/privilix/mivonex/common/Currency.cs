using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;

namespace privilix.mivonex.common {
    /// <summary>
    /// A currency by its ISO code. The operating currency and the supported ones come from the
    /// app config (appSettings "privilix.mivonex.OperatingCurrency", default USD, and
    /// "privilix.mivonex.SupportedCurrencies", a comma list, default the operating one alone);
    /// each is one shared instance, so == on currencies compares those instances.
    /// </summary>
    public class Currency {
        public Currency(string isoCurrencyCode) {
            IsoCurrencyCode = isoCurrencyCode;
        }

        public string IsoCurrencyCode { get; }

        public static Currency OperatingCurrency { get; } =
            new Currency((ConfigurationManager.AppSettings["privilix.mivonex.OperatingCurrency"] ?? "USD").Trim().ToUpperInvariant());

        /// <summary>The currency that amounts stored before currencies were kept are in: the operating one.</summary>
        public static Currency LegacyCurrency => OperatingCurrency;

        public static IEnumerable<Currency> SupportedCurrencies { get; } = LoadSupported();

        private static List<Currency> LoadSupported() {
            var list = new List<Currency> { OperatingCurrency };
            string sCodes = ConfigurationManager.AppSettings["privilix.mivonex.SupportedCurrencies"] ?? string.Empty;
            foreach (string sCode in sCodes.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(c => c.Trim().ToUpperInvariant()))
                if (sCode.Length > 0 && !list.Any(c => c.IsoCurrencyCode == sCode)) list.Add(new Currency(sCode));
            return list;
        }
    }

    /// <summary>A business document that is kept in a currency.</summary>
    public interface ITransaction { }

    /// <summary>The scope of work done in one currency; disposing it ends the scope.</summary>
    public interface ICurrencyContext : IDisposable { }

    public interface ICurrencyContextFactory {
        ICurrencyContext GetCurrencyContext(Currency currency);
    }

    /// <summary>Opens currency scopes: while one is open, currency.CurrencyService.CurrentCurrency is its currency.</summary>
    public class CurrencyContextFactory : ICurrencyContextFactory {
        public ICurrencyContext GetCurrencyContext(Currency currency) {
            return new CurrencyContext(currency ?? throw new ArgumentNullException(nameof(currency)));
        }

        private sealed class CurrencyContext : ICurrencyContext {
            private readonly Currency _previous;
            private bool _disposed;

            public CurrencyContext(Currency currency) {
                _previous = global::privilix.mivonex.common.currency.CurrencyService.CurrentCurrency;
                global::privilix.mivonex.common.currency.CurrencyService.CurrentCurrency = currency;
            }

            public void Dispose() {
                if (_disposed) return;
                _disposed = true;
                global::privilix.mivonex.common.currency.CurrencyService.CurrentCurrency = _previous;
            }
        }
    }
}

namespace privilix.mivonex.common.currency {
    public static class CurrencyService {
        [ThreadStatic] private static Currency _current;

        /// <summary>The currency the books are kept in: the operating currency.</summary>
        public static Currency AccountingCurrency => Currency.OperatingCurrency;

        /// <summary>The currency of the innermost open currency scope; the accounting currency outside any.</summary>
        public static Currency CurrentCurrency {
            get => _current ?? AccountingCurrency;
            internal set => _current = value;
        }
    }
}
