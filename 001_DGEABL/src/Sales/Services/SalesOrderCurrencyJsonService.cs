/*
 * Stores one currency model per sales-order number in a JSON file beside the running application,
 * through an IDictionaryDataStore. Save rewrites the whole store after replacing the entry for the
 * model's SONumber, and Load looks up an entry by that number.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DG.EA.BL.Sales.DTOs;
using DG.EA.BL.Sales.ports;
using privilix.mivonex.common;

namespace DG.EA.BL.Sales.Services
{
    using Common = DG.Environment.Common;
    public class SalesOrderCurrencyJsonService : ISalesOrderCurrencyService
    {
        private readonly IDictionaryDataStore<string, SalesOrderCurrencyModel> _DataStore;

        public SalesOrderCurrencyJsonService()
            : this(new JsonDataStore<SalesOrderCurrencyModel>(JsonDataStorePath))
        {
        }

        private static string JsonDataStorePath
        {
            // The path is built from the directory of Common.ExecutingAppPath plus the file name,
            // then normalized to an absolute path.
            get { return Path.GetFullPath(Path.GetDirectoryName(Common.ExecutingAppPath) + @"\SalesOrderCurrencyStore.json"); }
        }

        /// <summary>
        /// Any store can be supplied here; the parameterless constructor uses the JSON file.
        /// </summary>
        public SalesOrderCurrencyJsonService(IDictionaryDataStore<string, SalesOrderCurrencyModel> dataStore)
        {
            _DataStore = dataStore;
        }

        public void Save(SalesOrderCurrencyModel model)
        {
            if (model == null)
            {
                return;
            }

            // Saving is skipped when at most one currency is supported and the model uses the
            // operating currency, so such orders get no entry and Load returns null for them.
            if (Currency.SupportedCurrencies.Count() <= 1 &&
                model.IsoCurrencyCode == Currency.OperatingCurrency.IsoCurrencyCode)
            {
                return;
            }

            var store = _DataStore.Get() ?? new Dictionary<string, SalesOrderCurrencyModel>();
            // Removing and then adding replaces any existing entry for the same SONumber.
            if (store.ContainsKey(model.SONumber))
            {
                store.Remove(model.SONumber);
            }

            store.Add(model.SONumber, model);
            _DataStore.Set(store);
        }

        public SalesOrderCurrencyModel Load(string SONumber)
        {
            // A null, empty or whitespace number returns null without reading the store.
            if (string.IsNullOrWhiteSpace(SONumber))
            {
                return null;
            }

            var store = _DataStore.Get();
            return !store.ContainsKey(SONumber)
                ? null
                : store[SONumber];
        }
    }
}
