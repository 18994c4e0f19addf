/*
 * Loads all shipments of a sales order from its order number. One SQL query collects the shipment
 * IDs by joining shipments to fulfills for that order. Then each ID loads a CoSOShip record, which
 * the mapper turns into an IShipment.
 */
namespace DG.EA.BL.Sales.adapters.queries
{
	using DG.DB;
	using DG.EA.BL.ports;
	using DG.EA.BL.Sales.domain.ports;
	using DG.EA.BL.Sales.mappers;

	using System.Collections.Generic;


	internal class GetShipmentsForOrderQuery : IQuery<string, IEnumerable<IShipment>>
	{
		/// <summary>
		/// Queries shipments for an so order.
		/// </summary>
		/// <param name="selector">The selector.</param>
		/// <returns></returns>
		public IEnumerable<IShipment> Execute(string[] selector)
		{
			Results nestedRs = null;
			SQLString sqlString = null;
			sqlString = new SQLString();
			sqlString.Reset();
			sqlString.Append(@"SELECT s.ShipmentID FROM SOShipments s     INNER JOIN SOFulfills f ON f.FulFillID = s.FulfillID WHERE f.SOID = (SELECT SOID FROM SOOrders WHERE SONumber = [@SONumber]) ");
			sqlString.addString("@SONumber", selector[0]);
			var shipmentids = new List<int>();

			try
			{
				if (Connection.ExecuteNestedSQLStringWithRs(sqlString, out nestedRs))
				{
					while (nestedRs.HasMoreRecords())
					{
						shipmentids.Add(nestedRs.FieldValueID("ShipmentID"));
						nestedRs.MoveNext();
					}
				}
			}
			finally
			{
				// Runs in finally so the result set is closed even if reading a record throws.
				Connection.CloseResults(nestedRs);
			}

			var lstShipments = new List<IShipment>();
			var mapper = new SOShipToShipmentMap();

			// Every ID is read and the result set closed before any shipment loads; an order with
			// no shipments returns an empty list, not null.
			foreach (var id in shipmentids)
			{
				var shipment = new CoSOShip();
				shipment.Load(id);
				lstShipments.Add(mapper.Map(shipment));
			}
			return lstShipments;
		}
	}
}
