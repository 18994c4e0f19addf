/*
 * Models an item's stocking data at one warehouse, along with a list of such records.
 * CoICItemWarehouse fills itself from a row the caller passes in. If there is no row and both IDs
 * are above zero, it queries ICItemWarehouses itself. If that query fails, it falls back to a row
 * built from the warehouse alone, with zero quantities and a cost taken from the cost pool or the
 * item. ExistingItemWarehouse tells which source was used. The class also computes AvailableQty,
 * rounds stocking levels to a set size and copies one instance into another. CoICItemWarehouses
 * loads a list from a caller's query and looks up a warehouse ID by warehouse number.
 */
using System.Collections.Generic;
using System.Linq;
using DG.Utils;
using DG.DB;
using DG.DB.Utils;
using System.Runtime.InteropServices;

namespace DG.EA.BL
{
	#region CoICItemWarehouse

	[ProgId("CoICItemWarehouse_NET.CoICItemWarehouse")]
	public class CoICItemWarehouse : ICoCollectable
	{
		private const string ME_NAME = "CoICItemWarehouse";
		/// <summary>
		/// Set true when the fields come from an ICItemWarehouses row or from a row the caller
		/// passed in. It is left unchanged when the fallback row is used, and cleared when no row
		/// is available.
		/// </summary>
		private bool _bExistingItemWarehouse;

		#region " Properties "
		public string Warehouse { get; set; } = string.Empty;

		public string WarehouseDesc { get; set; } = string.Empty;

		public int WarehouseID { get; set; }

		public int StockingCodeID { get; set; }

		public string StockingCode { get; set; } = string.Empty;

		public double StockMin { get; set; }

		public double StockMax { get; set; }

		public bool AllowAutoStockQtyUpdates { get; set; }

		public double StandardQty { get; set; }

		public double DefectiveQty { get; set; }

		public double UnavailableQty { get; set; }

		public currency AvgCost { get; set; } = 0;

		public double Ordered { get; set; }

		public double TransferOrdered { get; set; }

		public double Allocated { get; set; }

		public double TransferAllocated { get; set; }

		public double PendingAllocated { get; set; }

		public double BackOrdered { get; set; }

		public double TransferBackOrdered { get; set; }
		public int WarehouseTypeID { get; set; }
		public int WarehouseCostingTypeID { get; set; }

		public double TempReleaseBOQty { get; set; }

		public int ItemID { get; set; }
		#endregion

		/// <summary>
		/// bCloseRS records whether this method opened the result set, so it closes only its own.
		/// bIsItemWarehouse is true only when the fallback query supplied the row.
		/// </summary>
		public void Load(Results rs, int lItemID, int lWarehouseID)
		{
			bool bCloseRS = false;
			bool bIsItemWarehouse = false;
			bIsItemWarehouse = false;

			if (rs == null && lItemID > 0 && lWarehouseID > 0)
			{

				bCloseRS = true;
				if (!Connection.GetResults("SELECT iw.*, w.Warehouse, w.Description, w.WarehouseTypeID, w.WarehouseCostingTypeID, sc.StockingCode, cpi.AvgCost " +
										"FROM ICItemWarehouses iw " +
										"INNER JOIN ICWarehouses w ON w.WarehouseID = iw.WarehouseID " +
										"LEFT JOIN ICStockingCodes sc ON sc.StockingCodeID = iw.StockingCodeID " +
										"LEFT JOIN ICCostPoolItems cpi ON cpi.CostPoolID = w.CostPoolID AND cpi.ItemID = iw.ItemID " +
										"WHERE iw.ItemID = " + lItemID.ToString() + " AND iw.WarehouseID = " + lWarehouseID.ToString(),
										out rs))
				{
					// The first query failed, so a default row is built from the warehouse.
					// Quantities, stock levels and the stocking code are zero or empty. AvgCost is
					// the cost-pool value when there is one. Without it, AvgCost is 0 for costing
					// type 3 and the item's AvgCost for any other type.
					Connection.CloseResults(rs);
					SQLString Q = new SQLString();
					Q.Append(@"
SELECT  WarehouseID = w.WarehouseID, Warehouse = w.Warehouse, Description = w.Description, w.WarehouseTypeID, w.WarehouseCostingTypeID, StockingCodeID = 0, StockingCode = '', StockMin = 0, StockMax = 0, Ordered = 0, TransferOrdered = 0, Allocated = 0, TransferAllocated = 0, PendingAllocated = 0, BackOrdered = 0, TransferBackOrdered = 0,
    AllowAutoStockQtyUpdates = CAST(0 AS BIT), 
    StandardQty = 0, 
    DefectiveQty = 0, 
    UnavailableQty = 0, 
    ISNULL(cpi.AvgCost,CASE WHEN w.WarehouseCostingTypeID = 3 THEN 0 ELSE i.AvgCost END) [AvgCost] 
FROM ICWarehouses w 
    INNER JOIN ICItems i ON i.ItemID = [@ItemID] 
    LEFT JOIN ICCostPoolItems cpi ON cpi.CostPoolID = w.CostPoolID AND cpi.ItemID = [@ItemID]
WHERE w.WarehouseID = [@WarehouseID]");
					// The IDs are passed as named parameters through SQLString, not concatenated
					// into the text.
					Q.addInt("@ItemID", lItemID);
					Q.addInt("@WarehouseID", lWarehouseID);
					// If the fallback also fails, the set is closed here and bCloseRS is cleared
					// so it is not closed again at the end.
					if (!Connection.ExecuteSQLStringWithRs(Q, out rs))
					{
						Connection.CloseResults(rs);
						bCloseRS = false;
					}
					else
						bIsItemWarehouse = true;
				}
			}
			else
			{
				bCloseRS = false;
			}

			if (rs != null)
			{
				if (!bIsItemWarehouse) _bExistingItemWarehouse = true;

				// ItemID comes from the argument, not from the row, so a row loaded through
				// Load(rs) gets Basic.IDNull.
				ItemID = lItemID;
				WarehouseID = rs.FieldValueInt("WarehouseID");
				Warehouse = rs.FieldValueString("Warehouse");
				WarehouseDesc = rs.FieldValueString("Description");
				WarehouseTypeID = rs.FieldValueInt("WarehouseTypeID");
				WarehouseCostingTypeID = rs.FieldValueInt("WarehouseCostingTypeID");
				StockMin = rs.FieldValueDouble("StockMin");
				StockMax = rs.FieldValueDouble("StockMax");
				//Drop-ship defaults ( Store To Ship) use case
				if (WarehouseTypeID == (int)Enums.WarehouseTypes.DropShip)
				{
					//Bug 9671: Force drop ship warehouse to be D/S
					StockingCodeID = (int)Enums.DOStockingCodes.DropShip;
					// For a drop-ship warehouse the stocking code is fixed, whatever the row's
					// stocking columns hold.
					StockingCode = "Drop-ship";
				}
				else
				{
					// In this method's own query these columns come from a LEFT JOIN on
					// ICStockingCodes, so they can be null.
					StockingCodeID = rs.NZFieldValueInt("StockingCodeID");
					StockingCode = rs.NZFieldValueString("StockingCode");
				}
				AllowAutoStockQtyUpdates = rs.FieldValueBool("AllowAutoStockQtyUpdates");
				StandardQty = rs.FieldValueDouble("StandardQty");
				DefectiveQty = rs.FieldValueDouble("DefectiveQty");
				UnavailableQty = rs.FieldValueDouble("UnavailableQty");
				Ordered = rs.FieldValueDouble("Ordered");
				TransferOrdered = rs.FieldValueDouble("TransferOrdered");
				Allocated = rs.FieldValueDouble("Allocated");
				TransferAllocated = rs.FieldValueDouble("TransferAllocated");
				PendingAllocated = rs.FieldValueDouble("PendingAllocated");
				BackOrdered = rs.FieldValueDouble("BackOrdered");
				TransferBackOrdered = rs.FieldValueDouble("TransferBackOrdered");
				// In the first query AvgCost comes from a LEFT JOIN on ICCostPoolItems and can be
				// null.
				AvgCost = rs.NZFieldValueCurrency("AvgCost");
				
			}
			else
			{
				// With no row, the fields are reset and the object counts as not existing.
				_bExistingItemWarehouse = false;
				ItemID = 0;
				WarehouseID = 0;
				Warehouse = "";
				WarehouseDesc = "";
				WarehouseTypeID = 0;
				WarehouseCostingTypeID = 0;
				StockMin = 0;
				StockMax = 0;
				StockingCode = "";
				StockingCodeID = 0;
				AllowAutoStockQtyUpdates = false;
				StandardQty = 0;
				DefectiveQty = 0;
				UnavailableQty = 0;
				Ordered = 0;
				TransferOrdered = 0;
				Allocated = 0;
				TransferAllocated = 0;
				BackOrdered = 0;
				TransferBackOrdered = 0;

			}

			if (bCloseRS)
				Connection.CloseResults(rs);

			return ;
		}

		public void Load(Results rs, int lItemID)
		{
			// The shorter overloads pass Basic.IDNull for the missing IDs. When a row is given, no
			// query runs and lItemID is used only for ItemID.
			Load(rs, lItemID, Basic.IDNull);
		}

		public void Load(Results rs)
		{
			Load(rs, Basic.IDNull, Basic.IDNull);
		}

		public void Load()
		{
			Load(null, Basic.IDNull, Basic.IDNull);
		}
		
		public bool ExistingItemWarehouse
		{
			get { return _bExistingItemWarehouse; }
		}

		/// <summary>
		/// Rounds both levels up to the next multiple of dStockingSetSize and leaves exact
		/// multiples unchanged. With a size of 6, a minimum of 10 has remainder 4 and becomes 10 +
		/// (6 - 4) = 12, and a maximum of 25 has remainder 1 and becomes 30. A size of 0 gives a
		/// NaN remainder, so both values become NaN.
		/// </summary>
		public void ValidateStockingSetSize(double dStockingSetSize, ref double lMaxStock, ref double lMinStock)
		{
			// Validate stocking set size against stocking level data
			double lRemainder = 0.0 ;

			lRemainder = lMinStock % dStockingSetSize;
			if (lRemainder != 0)
			{

				lMinStock = lMinStock + (dStockingSetSize - (lMinStock % dStockingSetSize));
				
			}

			lRemainder = lMaxStock % dStockingSetSize;
			if (lRemainder != 0)
			{
				lMaxStock = lMaxStock + (dStockingSetSize - (lMaxStock % dStockingSetSize));
			}
		}
		
		/// <summary>
		/// Standard stock minus every kind of allocation; DefectiveQty, UnavailableQty and ordered
		/// amounts take no part. With 100 standard, 30 allocated, 5 transfer-allocated and 10
		/// pending it is 55, and it can go below zero.
		/// </summary>
		public double AvailableQty {
			get { return this.StandardQty - this.Allocated - this.TransferAllocated - this.PendingAllocated ; }
		}


		/// <summary>
		/// Copies the existence flag, the warehouse identity, the stock levels, the stocking code
		/// and every quantity. ItemID, AvgCost and TempReleaseBOQty keep this object's own values.
		/// </summary>
		public void CopyFrom(CoICItemWarehouse objItemWarehouse)
		{
			this._bExistingItemWarehouse = objItemWarehouse.ExistingItemWarehouse;
			this.WarehouseID = objItemWarehouse.WarehouseID;
			this.Warehouse = objItemWarehouse.Warehouse;
			this.WarehouseDesc = objItemWarehouse.WarehouseDesc;
			this.WarehouseTypeID = objItemWarehouse.WarehouseTypeID;
			this.WarehouseCostingTypeID = objItemWarehouse.WarehouseCostingTypeID;

			this.StockMin = objItemWarehouse.StockMin;
			this.StockMax = objItemWarehouse.StockMax;
			this.StockingCode = objItemWarehouse.StockingCode;
			this.StockingCodeID = objItemWarehouse.StockingCodeID;
			this.AllowAutoStockQtyUpdates = objItemWarehouse.AllowAutoStockQtyUpdates;
			this.StandardQty = objItemWarehouse.StandardQty;
			this.DefectiveQty = objItemWarehouse.DefectiveQty;
			this.UnavailableQty = objItemWarehouse.UnavailableQty;

			this.Ordered = objItemWarehouse.Ordered;
			this.TransferOrdered = objItemWarehouse.TransferOrdered;
			this.Allocated = objItemWarehouse.Allocated;
			this.TransferAllocated = objItemWarehouse.TransferAllocated;
			this.PendingAllocated = objItemWarehouse.PendingAllocated;
			this.BackOrdered = objItemWarehouse.BackOrdered;
			this.TransferBackOrdered = objItemWarehouse.TransferBackOrdered;
		}


	}

	#endregion

	#region CoICItemWarehouses

	[ProgId("CoICItemWarehouses_NET.CoICItemWarehouses")]
	public class CoICItemWarehouses
	{
		private const string ME_NAME = "CoICItemWarehouses";
		private CoCollection<CoICItemWarehouse> _m_col;

		/// <summary>
		/// Created on first use so Count and the indexer never get null.
		/// </summary>
		private CoCollection<CoICItemWarehouse> _col
		{
			get
			{
				if (_m_col == null)
				{
					_m_col = new CoCollection<CoICItemWarehouse>();
				}
				return _m_col;
			}
			set
			{
				_m_col = value;
			}
		}

		/// <summary>
		/// The list is replaced before the query runs. Each row is passed to Load(rs), which reads
		/// it without querying again, so every entry has ExistingItemWarehouse true and ItemID set
		/// to Basic.IDNull.
		/// </summary>
		public void Load(string strQuery)
		{
			Results rs = null;
			CoICItemWarehouse obj_ItemWarehouse = null;
			_col = new CoCollection<CoICItemWarehouse>();

			if (strQuery.Length > 0)
			{
				if (Connection.GetResults(strQuery, out rs))
				{
					while (rs.HasMoreRecords())
					{
						obj_ItemWarehouse = new CoICItemWarehouse();
						obj_ItemWarehouse.Load(rs);
						_col.Add(obj_ItemWarehouse);
						obj_ItemWarehouse = null;
						rs.MoveNext();
					}
				}
				Connection.CloseResults(rs);
			}
		}

		public int Count { get { return _col.Count; } }

		public CoICItemWarehouse this[int i]
		{
			get
			{
				return _col[i];
			}
		}

		/// <summary>
		/// Returns the count after adding, which is the 1-based position of the new entry.
		/// </summary>
		public int Add(CoICItemWarehouse Detail)
		{
			_col.Add(Detail);
			return _col.Count;
		}

		public void Remove(int lIndex)
		{
			_col.Remove(lIndex);
		}

		public void Clear()
		{
			_col.Clear();
		}

		public CoICItemWarehouse Create()
		{
			return new CoICItemWarehouse();
		}

		~CoICItemWarehouses()
		{
			Dispose();
		}

		/// <summary>
		/// Clears the list without disposing the entries. The finalizer also calls this.
		/// </summary>
		public void Dispose()
		{
			Clear();
		}

		//
		//STG-1064 - Added to allow WLTransactions.cls to convert the transaction's warehouse into its ID
		//when the transaction is not initialized via the warehouse collection (i.e. still using the old
		//AddPartTransaction method)
		//
		public static int GetIDForNumber(string sWarehouse)
		{
			// Returns the WarehouseID from the result set when the query succeeds, and
			// Basic.IDNull when it fails. The finally block closes the result set on every path,
			// including an exception.
			Results rs = null;
			try
			{
				SQLString Q = new SQLString();

				Q.Append(" SELECT WarehouseID " +
				         " FROM ICWarehouses " +
					 " WHERE Warehouse = [@Warehouse]");
					 	
				Q.addString("@Warehouse", sWarehouse);
				
				if(Connection.ExecuteSQLStringWithRs(Q, out rs))
				{
					return rs.FieldValueID("WarehouseID");
				}
				else
				{
					return Basic.IDNull;
				}
			}
			finally
			{
				Connection.CloseResults(rs);
			}
		}
	}

	#endregion
}
