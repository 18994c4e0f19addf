using System;
using System.Runtime.InteropServices;

using DG.DB;
using DG.DB.Utils;
using DG.EA;
using DG.EA.BL;

namespace DG.EA.BL
{
	/// <summary>
	/// Business Logic Component for the ICWarehouses Table
	/// </summary>
	[ProgId("CoICWarehouses_NET.CoICWarehouses")]
	public class CoICWarehouses
	{
		/// <summary>
		/// Each database call below first passes Core.CheckRights for ICWarehouses, with SEL for
		/// reads and DEL for deletes.
		/// </summary>
		private const string ME_NAME = "CoICWarehouses";
		/// <summary>
		///Create an interface to a ICWarehouse entity
		///</summary>
		public DG.EA.BL.CoICWarehouse Create()
		{
		
			return new DG.EA.BL.CoICWarehouse();
		}
		/// <summary>
		/// Gets a ICWarehouse record by its primary key (WarehouseID).
		/// </summary>
		public DG.EA.BL.CoICWarehouse this[int lWarehouseID]
		{
			 get
			{
				//declare locals
				DG.EA.BL.CoICWarehouse CoICWarehouseVal =  null;
				Results oRsVal =  null;
				string sSQL = string.Empty;
				
				//make sure permissions are okay...
				Core.CheckRights("ICWarehouses", Core.CO_RIGHTS_ENUM.SEL);
				
				//build query
				sSQL = "SELECT * FROM ICWarehouses WHERE WarehouseID = " + lWarehouseID;
				
				//fetch data
				if (Connection.GetResults(sSQL, out oRsVal))
				{
					CoICWarehouseVal = new DG.EA.BL.CoICWarehouse();
					CoICWarehouseVal.Load(oRsVal);
				}
				// Runs whether or not the fetch succeeded, so a result set is released before
				// returning.
				Connection.CloseResults(oRsVal);
				
				// Null when no row was fetched, so callers must check before use.
				return CoICWarehouseVal;
				
			}
		}

		/// <summary>
		/// Delete a ICWarehouse by its primary key (WarehouseID).
		/// </summary>
		public void Delete(string vntKey)
		{
			// Convert.ToInt32 throws on non-numeric text, after the rights check but before any
			// delete runs.
			string sSQL = string.Empty;
			
			//make sure permissions are okay...
			Core.CheckRights("ICWarehouses", Core.CO_RIGHTS_ENUM.DEL);
			
			//construct DELETE query
			sSQL = "DELETE FROM ICWarehouses WHERE WarehouseID = " + Convert.ToInt32(vntKey);
			
			//delete CoICWarehouse
			Connection.Execute(sSQL);
			
		}

		/// <summary>
		/// Delete a ICWarehouse by its primary key (WarehouseID).
		/// </summary>
		public void Delete(int vntKey)
		{
			Delete(vntKey.ToString());
		}
		
	}
}
