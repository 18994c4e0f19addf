/*
 * Collects inventory movement lines and merges lines for the same item, serial number and bin into
 * one net line. The collection is created on first use. ConsolidateItems builds a new collection
 * and replaces the old one, setting merged source lines to zero along the way. It reports a serial
 * number that ends up with an absolute quantity above one.
 */
using System;
using System.Runtime.InteropServices;
using DG.DB;

using DG.Utils;

namespace DG.EA.BL
{
	[ProgId("clsICValidateMoves_NET.clsICValidateMoves")]
	public class clsICValidateMoves
	{
		#region   Functions
            
		#region Friend Functions

		private CoCollection<clsICValidateMove> _m_col;
		/// <summary>
		/// Created on first use, so Count and the indexer never meet a null collection unless null
		/// is assigned.
		/// </summary>
		private CoCollection<clsICValidateMove> _col
		{
			get
			{
				if (_m_col == null)
				{
					_m_col = new CoCollection<clsICValidateMove>();
				}

				return _m_col;
			}
			set
			{
				_m_col = value;
			}
		}
		#endregion 
		#region Public Functions

		public clsICValidateMoves() : base()
		{
		}

		#endregion

		#endregion
		#region   Initializations

		private const string ME_NAME = "clsValidateMoves";

		#endregion

		#region   Properties

		public int Count
		{
			get
			{
				return _col.Count;
			}
		}

		public clsICValidateMove this[int i]
		{
			get
			{
				return _col[i];
			}
			set
			{
				_col[i] = value;
			}
		}

		/// <summary>
		/// Adds the line to the shared collection that ConsolidateItems later merges.
		/// </summary>
		public void Add(ref clsICValidateMove obj)
		{
			_col.Add(obj);
		}

		#endregion

		#region   Methods

		/// <summary>
		/// Example: lines A (item 5, bin 2, qty 3), B (item 5, bin 7, qty 1), C (item 5, bin 2, qty
		/// -3). At A, C matches and is zeroed, and A nets to 0, so it is dropped. At B nothing
		/// matches, so B is kept with qty 1. C is now 0 and skipped, leaving one line.
		/// </summary>
		public bool ConsolidateItems(out string messageText)
		{
			messageText = string.Empty;

			CoCollection<clsICValidateMove> cColItems_new = new CoCollection<clsICValidateMove>();
			clsICValidateMove objValidateMove_Base = null;
			clsICValidateMove objValidateMove_Check = null;

			for (int i = 0; i < _col.Count; i++)
			{
				// Zero lines, including those zeroed by an earlier merge, are skipped, so each
				// line is counted at most once.
				if (_col[i].Quantity != 0)
				{
					objValidateMove_Base = new clsICValidateMove();

					objValidateMove_Base.ItemID = _col[i].ItemID;
					// Reading ItemDesc, WarehouseDesc and BinDesc from the source runs the
					// database lookup if they are still empty.
					objValidateMove_Base.ItemDesc = _col[i].ItemDesc;
					objValidateMove_Base.SerialNumber = _col[i].SerialNumber;
					objValidateMove_Base.DBAllocated = _col[i].DBAllocated;
					objValidateMove_Base.Quantity = _col[i].Quantity;
					objValidateMove_Base.WarehouseID = _col[i].WarehouseID;
					objValidateMove_Base.WarehouseDesc = _col[i].WarehouseDesc;
					objValidateMove_Base.BinID = _col[i].BinID;
					objValidateMove_Base.BinDesc = _col[i].BinDesc;
					objValidateMove_Base.StockTypeID = _col[i].StockTypeID;

					// Scans from the last line down to i + 1; the j == i pass does nothing.
					for (int j = _col.Count - 1; j >= i; j--)
					{
						if (j > i)
						{
							objValidateMove_Check = _col[j];
							// Warehouse is not compared, so lines in different warehouses but with
							// the same bin ID are merged.
							if (objValidateMove_Check.ItemID == objValidateMove_Base.ItemID && objValidateMove_Check.Quantity != 0 &&
								objValidateMove_Check.SerialNumber == objValidateMove_Base.SerialNumber && objValidateMove_Check.BinID == objValidateMove_Base.BinID)
							{
								objValidateMove_Base.Quantity += objValidateMove_Check.Quantity;
								objValidateMove_Base.DBAllocated += objValidateMove_Check.DBAllocated;
								// Zeroing the merged line changes the original line and makes the
								// outer loop skip it later.
								objValidateMove_Check.Quantity = 0;
								objValidateMove_Check.DBAllocated = 0;
							}
							objValidateMove_Check = null;
						}
					}

					// Only the last duplicate found stays in messageText, since each one
					// overwrites the one before. "(Next)" is exempt from the check.
					if (objValidateMove_Base.SerialNumber.Length > 0 && Math.Abs(objValidateMove_Base.Quantity) > 1 && objValidateMove_Base.SerialNumber != "(Next)")
					{
						messageText = "SerialNumber '" + objValidateMove_Base.SerialNumber + "' is duplicated on this transaction for item '" + objValidateMove_Base.ItemDesc + "'";
					}

					// Lines whose quantities cancel to zero are left out of the result.
					if (objValidateMove_Base.Quantity != 0)
					{
						cColItems_new.Add(objValidateMove_Base);
					}

					objValidateMove_Base = null;
				}
			}
			_col = null;
			// The merged list replaces the collection even when a duplicate was found.
			_col = cColItems_new;
			cColItems_new = null;

			// True only when no duplicated serial number was reported.
			return (messageText.Length == 0);
		}
		#endregion
	}
}
