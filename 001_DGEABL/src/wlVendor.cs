/*
 * Represents the link between an inventory item and a vendor, along with a list of such links.
 * CoICItemVendor fills its properties from a row the caller passes in. If there is no row and both
 * IDs are positive, it runs its own query on ICItemVendors joined to APVendors and ICItems. After
 * the fields are set it loads the vendor's manufacturer numbers for the item, a second query that
 * needs both VendorID and the stored item ID. CoICItemVendors runs a caller's query and builds one
 * CoICItemVendor per row, giving each the item ID through InitData before its Load runs.
 */
using System;
using System.Collections.Generic;
using DG.Utils;
using DG.DB;
using DG.DB.Utils;
using System.Runtime.InteropServices;

namespace DG.EA.BL
{
	#region CoICItemVendor

	[ProgId("CoICItemVendor_NET.CoICItemVendor")]
	public class CoICItemVendor : ICoCollectable
	{
		private const string ME_NAME = "CoICItemVendor";

		#region " Properties "

		public string VendorNumber { get; set; } = string.Empty;

		public string VendorName { get; set; } = string.Empty;

		public string VendorItemNumber { get; set; } = string.Empty;

		public string OEMNumber { get; set; } = string.Empty;

		public string PurchaseUM { get; set; } = string.Empty;

		public currency Cost { get; set; } = 0;

		public int ItemID { get; set; }

		public int VendorID { get; set; }

		public double ConvFactor { get; set; }

		public double MinOrder { get; set; }

		public int LeadTime { get; set; }

		public bool Preferred { get; set; }

		public int BarcodeTypeID { get; set; }

		#endregion

		/// <summary>
		/// bCloseRS records whether this method opened the result set, so it closes only what it
		/// opened and never a caller's rs. A positive lItemID is stored for the manufacturer-number
		/// query even when a row is passed in.
		/// </summary>
		public void Load(Results rs, int lItemID, int lVendorID, bool bLoadMfgNumbers)
		{
			bool bCloseRS = false;

			if (lItemID > 0)
				_lngItemID = lItemID;

			if (rs == null && lItemID > 0 && lVendorID > 0)
			{
				bCloseRS = true;
				if (!Connection.GetResults("SELECT iv.*, v.VendorNumber, v.VendorName, i.OEMNumber " +
									"FROM ICItemVendors iv " +
									"INNER JOIN APVendors v ON v.VendorID = iv.VendorID " +
									"LEFT JOIN ICItems i ON i.ItemID = iv.ItemID " +
									"WHERE iv.ItemID = " + lItemID.ToString() +
									" AND iv.VendorID = " + lVendorID.ToString(),
									out rs))
				{
					// When the query fails, the set is closed here and bCloseRS is cleared so it
					// is not closed a second time at the end.
					Connection.CloseResults(rs);
					bCloseRS = false;
				}
			}
			else
			{
				bCloseRS = false;
			}

			if (rs != null)
			{
				VendorID = rs.FieldValueInt("VendorID");
				VendorNumber = rs.FieldValueString("VendorNumber");
				VendorName = rs.FieldValueString("VendorName");
				VendorItemNumber = rs.FieldValueString("MfgNumber");
				OEMNumber = rs.FieldValueString("OEMNumber");
				PurchaseUM = rs.FieldValueString("PurchaseUM");
				ConvFactor = rs.FieldValueDouble("ConvFactor");
				MinOrder = rs.FieldValueDouble("MinOrder");
				LeadTime = rs.FieldValueInt("LeadTime");
				Cost = rs.FieldValueCurrency("Cost");
				Preferred = rs.FieldValueBool("Preferred");
				BarcodeTypeID = rs.NZFieldValueInt("BarCodeTypeID");
			}
			else
			{
				// With no row, the fields go back to empty values. This also leaves VendorID at 0,
				// so LoadVendorNumbers runs no query.
				VendorID = 0;
				VendorNumber = "";
				VendorName = "";
				VendorItemNumber = "";
				PurchaseUM = "";
				ConvFactor = 0;
				MinOrder = 0;
				LeadTime = 0;
				Cost = 0;
				Preferred = false;
				BarcodeTypeID = 0;
			}

			// Every Load overload below passes true, so each load queries manufacturer numbers
			// whenever VendorID and the item ID are both positive.
			if (bLoadMfgNumbers)
				LoadVendorNumbers();

			if (bCloseRS)
				Connection.CloseResults(rs);
		}

		public void Load(Results rs, int lItemID, int lVendorID)
		{
			Load(rs, lItemID, lVendorID, true);
		}

		public void Load(Results rs, int lItemID)
		{
			Load(rs, lItemID, 0, true);
		}

		public void Load(Results rs)
		{
			Load(rs, 0, 0, true);
		}

		public void Load()
		{
			Load(null, 0, 0, true);
		}

		#region " OEM Numbers "
		private CoICItemOEMNumbers _colVendorNumbers;

		private int _lngItemID;

		/// <summary>
		/// The item ID must be stored first. Load(rs) passes 0 for lItemID, which does not set it,
		/// and LoadVendorNumbers needs it.
		/// </summary>
		internal void InitData(Results rs, int lngItemID)
		{
			_lngItemID = lngItemID;

			Load(rs);
		}
		
		/// <summary>
		/// Loads the numbers on first read if nothing has built them yet. A list assigned through
		/// the setter is returned as it is.
		/// </summary>
		public CoICItemOEMNumbers VendorNumbers
		{
			get
			{
				if (_colVendorNumbers == null)
					LoadVendorNumbers();

				return _colVendorNumbers;
			}
			set 
			{
				_colVendorNumbers = value;
			}
		}

		/// <summary>
		/// Always replaces the list, and leaves it empty when VendorID or the item ID is not
		/// positive. Rows come newest first by DateAdded. A number equal to OEMNumber is skipped,
		/// so the item's own OEM number does not appear among the vendor numbers.
		/// </summary>
		private void LoadVendorNumbers()
		{
			string sqlcmd = String.Empty;
			Results rs = null;

			_colVendorNumbers = new CoICItemOEMNumbers();

			if (VendorID > 0 && _lngItemID > 0)
			{
				sqlcmd = @"SELECT mn.MfgNumberID, mn.MfgNumber, mn.DateAdded, mn.VendorID
		                FROM dbo.ICItemVendorMfgNumbers mn
                        WHERE mn.VendorID = " + VendorID.ToString() + " AND mn.ItemID = " + _lngItemID.ToString() +
						" ORDER BY mn.DateAdded DESC ";

				if (Connection.GetResults(sqlcmd, out rs))
				{
					while (rs.HasMoreRecords())
					{
						if(rs.FieldValueString("MfgNumber") != OEMNumber)
						{
							CoICItemOEMNumber daOEMNumber = new CoICItemOEMNumber();

							daOEMNumber.NumberID = rs.FieldValueInt("MfgNumberID");
							daOEMNumber.VendorID = rs.FieldValueInt("VendorID");
							daOEMNumber.DateAdded = rs.NZFieldValueDateTime("DateAdded");
							daOEMNumber.Number = rs.FieldValueString("MfgNumber");

							_colVendorNumbers.Add(daOEMNumber);
						}
						rs.MoveNext();
					}
				}

				Connection.CloseResults(rs);
			}
		}

		#endregion

		~CoICItemVendor()
		{
			Dispose();
		}

		public void Dispose()
		{

		}

		/// <summary>
		/// Counts ICItemVendors rows that join to APVendors for the pair. Returns false when either
		/// ID is not positive or the query fails. bCloseRS is true here only after a successful
		/// query, so it also guards reading the count.
		/// </summary>
		public bool Exists(int lItemID, int lVendorID)
			{
			Results rs = null;
			bool bCloseRS = false ;
			bool bExists = false;

			if (lItemID > 0 && lVendorID > 0)
			{
				bCloseRS = true ;
				if (!Connection.GetResults("SELECT COUNT(*) as ItemVendorsCount " +
									"FROM ICItemVendors iv " +
									"INNER JOIN APVendors v ON v.VendorID = iv.VendorID " +
									"WHERE iv.ItemID = " + lItemID.ToString() +
									" AND iv.VendorID = " + lVendorID.ToString(),
									out rs))
				{
					Connection.CloseResults(rs);
					bCloseRS = false ;
				}
			}
			else
			{
				bCloseRS = false ;
			}

			if (bCloseRS)
			{
				bExists = rs.FieldValueInt("ItemVendorsCount") > 0;
				Connection.CloseResults(rs);
			}

			return bExists;
		}
	}

	#endregion

	#region CoICItemVendors

	[ProgId("CoICItemVendors_NET.CoICItemVendors")]
	public class CoICItemVendors
	{
		private const string ME_NAME = "CoICItemVendors";
		private CoCollection<CoICItemVendor> _m_col;
		private int _lngItemID;

		/// <summary>
		/// Created on first use so Count and the indexer never get null.
		/// </summary>
		private CoCollection<CoICItemVendor> _col
		{
			get
			{
				if (_m_col == null)
				{
					_m_col = new CoCollection<CoICItemVendor>();
				}
				return _m_col;
			}
			set
			{
				_m_col = value;
			}
		}

		/// <summary>
		/// The list is replaced before the query runs, so an empty query string leaves it empty.
		/// Each row goes through InitData so every vendor gets _lngItemID. When Load is called
		/// directly, _lngItemID keeps its last value, which is 0 for a new object.
		/// </summary>
		public void Load(string strQuery)
		{
			Results rs = null;
			CoICItemVendor obj_Vendor = null;
			_col = new CoCollection<CoICItemVendor>();

			if (strQuery.Length > 0)
			{
				if (Connection.GetResults(strQuery, out rs))
				{
					while (rs.HasMoreRecords())
					{
						obj_Vendor = new CoICItemVendor();
						obj_Vendor.InitData(rs, _lngItemID);
						_col.Add(obj_Vendor);
						obj_Vendor = null;
						rs.MoveNext();
					}
				}
				Connection.CloseResults(rs);
			}
		}

		/// <summary>
		/// The order matters: the item ID is stored before Load so that every vendor built from the
		/// rows receives it.
		/// </summary>
		internal void InitData(string strQuery, int lngItemID)
		{
			_lngItemID = lngItemID;

			Load(strQuery);
		}

		public int Count { get { return _col.Count; } }

		public CoICItemVendor this[int i]
		{
			get
			{
				return _col[i];
			}
		}

		public int Add(CoICItemVendor Detail)
		{
			_col.Add(Detail);
			return _col.Count;
		}

		public void Remove(int vIndex)
		{
			_col.Remove(vIndex);
		}

		public void Clear()
		{
			_col.Clear();
		}

		public CoICItemVendor Create()
		{
			return new CoICItemVendor();
		}

		~CoICItemVendors()
		{
			Dispose();
		}

		/// <summary>
		/// Disposes each vendor but keeps all of them in the list.
		/// </summary>
		public void Dispose()
		{
			if (_col != null)
			{
				for (int i = 0; i < _col.Count; i++)
				{
					_col[i].Dispose();
				}
			}
		}
	}

	#endregion
}
