/*
 * Upserts a shipment into the JSON shipment store: it reads the whole dictionary, replaces any
 * entry with the same code, and writes the entire dictionary back.
 */
namespace DG.EA.BL.Sales.adapters.commands
{
	using DG.EA.BL.ports;
	using DG.EA.BL.Sales.domain.ports;
	using DG.EA.BL.Sales.Services;
	using DG.EA.BL.Sales.models;

	using System.Collections.Generic;


	internal class PutShipmentJsonStoreCommand : ICommand<IShipment>
	{
		/// <summary>
		/// Inserts or Updates a Shipment record
		/// </summary>
		/// <param name="shipment">Shipment data</param>
		public void Execute(IShipment shipment)
		{
			if (shipment == null){ return; }

      var service = new Services.ShipmentJsonDataStore();
      var shipments = service.Get() ?? new Dictionary<string, Shipment>();

      // Removing first lets Add succeed for an existing code, since Add throws on a duplicate key.
      if (shipments.ContainsKey(shipment.Code)){ shipments.Remove(shipment.Code); }
      shipments.Add(shipment.Code, shipment as Shipment);
      service.Set(shipments);
    }
    }
}
