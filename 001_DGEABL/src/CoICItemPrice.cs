/*
 * Represents one price row of an item: the price level, the quantity break, the pricing method,
 * the price, the date range, and the level's place in a price-level hierarchy. Load maps a Results
 * record and fills the master-level fields from the row's own level when none is given.
 * ComputedPrice asks CoICPriceManager for a price on the first read and caches it until
 * ClearComputedPrices resets the flag.
 */
using System;
using DG.DB;
using DG.DB.Utils;
using DG.Resources;

namespace DG.EA.BL
{
	[System.Runtime.InteropServices.ProgId("CoICItemPrice_NET.CoICItemPrice")]
	public class CoICItemPrice : DG.Utils.ICoCollectable
	{
		private const string ME_NAME = "CoICItemPrice";

		private int _ItemPriceID;
		/// <summary>
		/// True once _curComputedPrice holds a result from ComputePrice; only ClearComputedPrices
		/// sets it back to false.
		/// </summary>
		private bool _bPriceComputed;
		private int _lngItemID;

		private DG.DB.currency _curComputedPrice = 0;

		public int PriceLevelID { get; set; }
		public string PriceLevel { get; set; } = string.Empty;
		public string PriceLevelDesc { get; set; } = string.Empty;
		public double Quantity { get; set; }
		public string Method { get; set; } = string.Empty;
		public currency Price { get; set; } = 0;
		public DateTime StartDate { get; set; } = Basic.DateNull;
		public DateTime EndDate { get; set; } = Basic.DateNull;
		public string MethodDescription { get; set; } = string.Empty;
		public int HierarchyLevel { get; set; }
		public int MasterBasePriceLevelID { get; set; }
		public string MasterBasePriceLevel { get; set; } = string.Empty;
		public string MasterBasePriceLevelDesc { get; set; } = string.Empty;
		public bool DefPrice { get; set; }
		public bool HasConflict { get; set; }

		/// <summary>
		/// Reads only the current record. A null row resets every field, including the item and
		/// price IDs, to zero, empty or DateNull.
		/// </summary>
		public void Load(DG.DB.Results rs)
		{
			if (rs != null)
			{
				_lngItemID = rs.FieldValueInt("ItemID");
				_ItemPriceID = rs.FieldValueInt("ItemPriceID");
				PriceLevelID = rs.FieldValueInt("PriceLevelID");
				PriceLevel = rs.FieldValueString("PriceLevel");
				PriceLevelDesc = rs.FieldValueString("Description");
				Quantity = rs.FieldValueDouble("Quantity");
				Method = rs.FieldValueString("Method");
				MethodDescription = rs.FieldValueString("CodeDescription");
				Price = rs.FieldValueCurrency("Price");
				DefPrice = rs.FieldValueBool("DefPrice");
				HierarchyLevel = rs.FieldValueInt("HierarchyLevel");
				MasterBasePriceLevelID = rs.NZFieldValueInt("MasterBasePriceLevelID");
				MasterBasePriceLevel = rs.NZFieldValueString("MasterBasePriceLevel");
				MasterBasePriceLevelDesc = rs.NZFieldValueString("MasterBasePriceLevelDesc");
				StartDate = rs.NZFieldValueDateTime("StartDate");
				EndDate = rs.NZFieldValueDateTime("EndDate");

				// if the price level isn't part of a hierarchy, just show the price level itself
				if (MasterBasePriceLevelID == 0)
				{
					// Example: level 7 with a zero master ID ends up with master ID 7 and level
					// 7's own code and description.
					MasterBasePriceLevelID = PriceLevelID;	
					MasterBasePriceLevel = PriceLevel;
					MasterBasePriceLevelDesc = PriceLevelDesc;
				}
			}
			else
			{
				_lngItemID = 0;
				_ItemPriceID = 0;
				PriceLevelID = 0;
				PriceLevel = "";
				PriceLevelDesc = "";
				Quantity = 0;
				Method = "";
				MethodDescription = "";
				Price = 0;
				DefPrice = false;
				HierarchyLevel = 0;
				MasterBasePriceLevelID = 0;
				MasterBasePriceLevel = "";
				MasterBasePriceLevelDesc = "";
				StartDate = Basic.DateNull;
				EndDate = Basic.DateNull;
			}
		}

		public int ItemID {
			set { _lngItemID = value; }
			get { return _lngItemID; }
		}

		public int ItemPriceID {
			set { _ItemPriceID = value; }
			get { return _ItemPriceID; }
		}

		/// <summary>
		/// The first read runs the lookup. Later reads return the cached value, even if Quantity or
		/// PriceLevelID has changed since, until ClearComputedPrices is called.
		/// </summary>
		public currency ComputedPrice {
			get {
				if (!_bPriceComputed) {
					ComputePrice();
				}
				return _curComputedPrice;
			}
		}

		private void ComputePrice()
		{
			CoICPriceManager cPriceManager = new CoICPriceManager();
			// The price is worked out for this row's item, level and quantity, as of the server
			// date at the moment of the first read.
			cPriceManager.SetInfo(_lngItemID, "", this.PriceLevelID, 1, this.Quantity, -1, DG.DB.Utils.General.GetServerDate());

			_curComputedPrice = cPriceManager.ComputePrice();
			cPriceManager = null;

			_bPriceComputed = true;
		}

		public void ClearComputedPrices()
		{
			_bPriceComputed = false;
		}
	}
}
