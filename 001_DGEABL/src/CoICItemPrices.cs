/*
 * Holds an item's price rows in a List, loaded from a query the caller supplies with one
 * CoICItemPrice for each record, and checks them for overlapping entries. IsValid compares one
 * candidate's level, quantity and dates with every other row and sets HasConflict on the rows that
 * clash. GetConflictList turns those flags into display text, so it must be called after IsValid.
 */
using System;
using System.Collections.Generic;
using DG.DB;
using DG.Resources;

namespace DG.EA.BL
{
	[System.Runtime.InteropServices.ProgId("CoICItemPrices_NET.CoICItemPrices")]
	public class CoICItemPrices
	{
		private const string ME_NAME = "CoICItemPrices";

		private List<CoICItemPrice> _m_col;
		private List<CoICItemPrice> _col { 
			get
			{
				if (_m_col == null)
				{
					_m_col = new List<CoICItemPrice>();
				}
				return _m_col;
			} 
			set {
				_m_col = value;
			}
		}

		public void Load(string strQuery)
		{
			Results rs = null;
			CoICItemPrice detail = null;

			_col = new List<CoICItemPrice>();
			if (strQuery.Length > 0) {
				if (DG.DB.Connection.GetResults(strQuery, out rs)) {
					while (rs.HasMoreRecords()) {
						detail = new CoICItemPrice();
						detail.Load(rs);
						_col.Add(detail);
						detail = null;
						rs.MoveNext();
					}
				}
				DG.DB.Connection.CloseResults(rs);
			}
		}

		public int Count { get { return _col.Count; } }

		public CoICItemPrice this[int i] { get { return _col[i]; } }

		public int Add(CoICItemPrice Detail)
		{
			_col.Add(Detail);
			return _col.Count;
		}

		public void Remove(int lIndex)
		{
			// Positions here are zero-based List indexes.
			_col.RemoveAt(lIndex);
		}

		public void Clear()
		{
			_col.Clear();
		}

		/// <summary>
		/// The new row has its ItemID preset and is not added to the list.
		/// </summary>
		public CoICItemPrice Create(int iItemID)
		{
			CoICItemPrice key = new CoICItemPrice();
			key.ItemID = iItemID;
			return key;
		}

		public void ClearAllComputedPrices()
		{
			for (int i = 0; i < Count; i++) {
				this[i].ClearComputedPrices();
			}
		}


		~CoICItemPrices()
		{
			Dispose();
		}

		public void Dispose()
		{
			Clear();
		}

		/// <summary>
		/// Index names the row being checked so that it is skipped; a value outside 0..Count-1
		/// compares against every row. Quantity must match exactly, and all earlier flags are
		/// cleared first.
		/// </summary>
		public bool IsValid(int Index, int PriceLevelID, double Qty, DateTime StartDate, DateTime EndDate)
		{
			bool valid = true;

			ClearConflicts();

			for (int i = 0; i < _col.Count; i++)
			{
				CoICItemPrice detail = _col[i];
				
                if (i != Index){
					if ((PriceLevelID == detail.PriceLevelID) && (Qty == detail.Quantity)) {	// PriceLevel and Quantity match a different detail row
						// The bounds are inclusive: a candidate for 1 to 31 January clashes with a
						// row for 31 January to 28 February.
						if (!(EndDate < detail.StartDate) && !(StartDate > detail.EndDate)) {	// a conflict if the date ranges overlap
							detail.HasConflict = true;
							valid = false;
						}
					}
                }
            }

			return valid;
		}

		private void ClearConflicts()
		{
			foreach(CoICItemPrice detail  in _col) {
				detail.HasConflict = false;
			}
		}

		/// <summary>
		/// Lists at most MaxResults flagged rows, one per line, and shows dates only when the start
		/// date is set. Once the count passes MaxResults it appends ... and stops, so MaxResults 2
		/// with three conflicts gives two lines and then ....
		/// </summary>
		public string GetConflictList(int MaxResults)
		{
			string s = "";
			string sPriceLevel = Strings.StringGet(ME_NAME, "PriceLevel", Ops.INCLUDE_SEMI) + " ";
			string sQty = ", " + Strings.StringGet(ME_NAME, "Qty") + ": ";
			string sStartDate = ", " + Strings.StringGet(ME_NAME, "StartDate", Ops.INCLUDE_SEMI) + " ";
			string sEndDate = ", " + Strings.StringGet(ME_NAME, "EndDate", Ops.INCLUDE_SEMI) + " ";

			int conflicts = 0;

			foreach (CoICItemPrice detail in _col) {
				if (detail.HasConflict) {
					conflicts++;
					if (conflicts <= MaxResults) {
						if (detail.StartDate == DG.DB.Utils.Basic.DateNull) {
							s = s + sPriceLevel + detail.PriceLevel + sQty + detail.Quantity.ToString() + "\n";
						} else {
							s = s + sPriceLevel + detail.PriceLevel + sQty + detail.Quantity.ToString() + sStartDate + detail.StartDate.ToShortDateString() + sEndDate + detail.EndDate.ToShortDateString() + "\n";
						}
					}
				}
				
				if (conflicts > MaxResults) {
					s += "...";
					break;
				}
			}

			return s;
		}

	}
}
