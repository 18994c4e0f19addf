/*
 * Looks up one shipment by code in the JSON shipment store using only the first selector, and
 * returns null when no entry has that code.
 */
namespace DG.EA.BL.Sales.adapters.queries
{
	using DG.EA.BL.ports;
	using DG.EA.BL.Sales.domain.ports;
	


	/// <seealso cref="DG.EA.BL.ports.IQuery{T, U}" />
	internal class GetShipmentByNumberJsonStoreQuery : IQuery<string, IShipment>
	{
		public IShipment Execute(params string[] selector)
		{
            var service = new Services.ShipmentJsonDataStore();
            var shipments = service.Get();

            if (shipments.ContainsKey(selector[0]))
            {
                return shipments[selector[0]] as IShipment;
            }
            return null;
        }
    }
}
