/*
 * Ties a JsonDataStore of Shipment values to ShipmentStore.json in the directory of the running
 * application, resolved to a full path each time the constructor runs.
 */
using System;
using DG.EA.BL.Sales;

namespace DG.EA.BL.Sales.Services
{
    internal class ShipmentJsonDataStore : JsonDataStore<Sales.models.Shipment>
    {
        public ShipmentJsonDataStore()
            : base(JsonDataStorePath)
        {
        }

        private static string JsonDataStorePath
        {
            get { return System.IO.Path.GetFullPath(System.IO.Path.GetDirectoryName(Environment.Common.ExecutingAppPath) + @"\ShipmentStore.json"); }
        }
    }
}
