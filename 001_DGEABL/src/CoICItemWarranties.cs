/*
 * Keeps an item's warranty records as a list of CoICItemWarranty objects and builds the SQL that
 * fills the list. A caller gets a query string from SQL_List_ItemWarranties or
 * SQL_WarrantiesByTransactionType and passes it to Load. Load runs the query and fills one new
 * CoICItemWarranty per row through LoadRS. The caller then reads the list through Count, the
 * indexer and CountByType. Both query builders share the column list from SQL_Columns, and only
 * the transaction-type query adds the warranty-code detail columns.
 */
using System;
using System.Collections.Generic;
using DG.Utils;
using DG.DB;
using DG.DB.Utils;
using System.Runtime.InteropServices;

namespace DG.EA.BL
{
	#region CoICItemWarranties

	[ProgId("CoICItemWarranties_NET.CoICItemWarranties")]
	public class CoICItemWarranties
	{
		private const string ME_NAME = "CoICItemWarranties";

		#region " Column Fields "
		/// <summary>
		/// The list is replaced first, so an empty query string or a failed GetResults leaves an
		/// empty collection instead of the previous entries. bLoadWarranty goes unchanged to every
		/// LoadRS call, and of the two builders here only SQL_WarrantiesByTransactionType selects
		/// the extra ICWarrantyCodes columns.
		/// </summary>
		public void Load(string strQuery, bool bLoadWarranty)
		{
			Results rs = null;
			CoICItemWarranty obj_Warranty = null;
			_col = new CoCollection<CoICItemWarranty>();

			if (strQuery.Length > 0)
			{
				if (Connection.GetResults(strQuery, out rs))
				{
					while (rs.HasMoreRecords())
					{
						obj_Warranty = new CoICItemWarranty();
						obj_Warranty.LoadRS(rs, bLoadWarranty);
						_col.Add(obj_Warranty);
						obj_Warranty = null;
						rs.MoveNext();
					}
				}
				// CloseResults runs whether or not GetResults succeeded, so the result set is
				// released on both paths.
				Connection.CloseResults(rs);
			}
		}

		// This method does not load Warranty Data and should only be used in special cases where only
		// Item Warranty Data is required.
		public void Load(string strQuery)
		{
			Load(strQuery, false);
		}

		/// <summary>
		/// Ends with a space and no comma, so a caller can append a FROM clause directly, or a
		/// comma and more columns.
		/// </summary>
		private string SQL_Columns()
		{
			string strSQL = "SELECT ICItemWarranties.ItemWarrantyID, ";
			strSQL += "ICItemWarranties.ItemID,";
			strSQL += "ICItemWarranties.WarrantyCodeID,";
			strSQL += "ICItemWarranties.StartDate,";
			strSQL += "ICItemWarranties.EndDate,";
			strSQL += "ICItemWarranties.Active,";
			strSQL += "ICItemWarranties.CreatorID,";
			strSQL += "ICItemWarranties.UpdatorID,";
			strSQL += "ICItemWarranties.CreateDate,";
			strSQL += "ICItemWarranties.LastUpdate,";
			strSQL += "ICItemWarrantyTypes.ItemWarrantyTypeID,";
			strSQL += "ICWarrantyCodes.Description,";
			strSQL += "ICWarrantyCodes.WarrantyCode,";
			strSQL += "ICItemWarranties.ItemID,";
			strSQL += "ICWarrantyTypes.WarrantyTypeID ";
			return strSQL;
		}

		public string SQL_List_ItemWarranties(int lItemID)
		{
			string strTables = "FROM ICItemWarranties INNER JOIN ";
			strTables += "ICWarrantyCodes ON ICItemWarranties.WarrantyCodeID = ICWarrantyCodes.WarrantyCodeID INNER JOIN ";
			strTables += "ICWarrantyTypes ON ICWarrantyCodes.WarrantyTypeID = ICWarrantyTypes.WarrantyTypeID INNER JOIN ";
			strTables += "ICItemWarrantyTypes ON ICWarrantyTypes.ItemWarrantyTypeID = ICItemWarrantyTypes.ItemWarrantyTypeID ";
			// Only rows with Active = 1 for this item are listed. The ID is an int, so the text
			// added to the query is only digits.
			strTables = strTables + "WHERE ICItemWarranties.Active = 1 And ICItemWarranties.ItemID = " + lItemID.ToString();
			return SQL_Columns() + strTables;
		}

		/// <summary>
		/// Selects the item's active warranties whose warranty type is linked to the transaction
		/// type through ICWarrantyTypesTransactions. The warranty's dates must also cover the
		/// transaction date: StartDate on or before it, and EndDate null or on or after it. A
		/// warranty that started earlier and has no EndDate qualifies, but one whose EndDate is the
		/// day before does not.
		/// </summary>
		public string SQL_WarrantiesByTransactionType(int lItemID, int lTransActionTypeID, System.DateTime dtTransActionDate)
		{
			string strQuery;
			string strTables = "FROM ICItemWarranties INNER JOIN ";
			strTables += " ICWarrantyCodes ON ICItemWarranties.WarrantyCodeID = ICWarrantyCodes.WarrantyCodeID INNER JOIN ";
			strTables += " ICWarrantyTypes ON ICWarrantyCodes.WarrantyTypeID = ICWarrantyTypes.WarrantyTypeID INNER JOIN ";
			strTables += " ICItemWarrantyTypes ON ICWarrantyTypes.ItemWarrantyTypeID = ICItemWarrantyTypes.ItemWarrantyTypeID INNER JOIN ";
			strTables += " ICWarrantyTypesTransactions ON ICWarrantyTypes.WarrantyTypeID = ICWarrantyTypesTransactions.WarrantyTypeID ";
			strTables = strTables + " WHERE (ICItemWarranties.Active = 1 AND TransactionTypeID = " + lTransActionTypeID.ToString() + " AND ICItemWarranties.ItemID = " + lItemID.ToString() + " AND ICItemWarranties.StartDate <= " + Basic.SQLQuotedDateString(dtTransActionDate) + ")";
			strTables = strTables + " AND (ICItemWarranties.Active = 1 AND TransactionTypeID = " + lTransActionTypeID.ToString() + " AND ICItemWarranties.ItemID = " + lItemID.ToString();
			strTables = strTables + " AND (ICItemWarranties.EndDate IS NULL OR ICItemWarranties.EndDate >= " + Basic.SQLQuotedDateString(dtTransActionDate) + "))";

			// The comma joins the two column lists because SQL_Columns ends without one.
			strQuery = SQL_Columns() + "," + SQL_Warranty_Columns() + strTables;
			return strQuery;
		}

		private string SQL_Warranty_Columns()
		{
			string strSQL = "ICWarrantyCodes.COGSGLID, ";
			strSQL += "ICWarrantyCodes.DepartmentID, ";
			strSQL += "ICWarrantyCodes.WarrantyCoverageCodeID, ";
			strSQL += "ICWarrantyCodes.ManufactureID, ";
			strSQL += "ICWarrantyCodes.WarrantyDescription, ";
			strSQL += "ICWarrantyCodes.Remarks, ";
			strSQL += "ICWarrantyCodes.UserWarrantyNotice, ";
			strSQL += "ICWarrantyCodes.WarrantyMeterTypeID, ";
			strSQL += "ICWarrantyCodes.PartCalenderCoverage, ";
			strSQL += "ICWarrantyCodes.PartWarrantyPeriodID, ";
			strSQL += "ICWarrantyCodes.PartUsageCoverage, ";
			strSQL += "ICWarrantyCodes.PartUsageInterval, ";
			strSQL += "ICWarrantyCodes.LaborCalenderCoverage, ";
			strSQL += "ICWarrantyCodes.LaborWarrantyPeriodID, ";
			strSQL += "ICWarrantyCodes.LaborUsageCoverage, ";
			strSQL += "ICWarrantyCodes.LaborUsageInterval, ";
			strSQL += "ICWarrantyCodes.DBFileHeaderID ";
			return strSQL;
		}
		#endregion

		#region " Get Warranty Information "
		public int Count
		{
			get
			{
				return _col.Count;
			}
		}

		/// <summary>
		/// Scans the whole list and counts the entries whose ItemWarrantyTypeID equals lItemType.
		/// An empty collection gives 0.
		/// </summary>
		public int CountByType(int lItemType)
		{
			int lWarrantyTypeCount = 0;
			lWarrantyTypeCount = 0;
			//  This is here to cover null values.
			for (int i = 0; i < _col.Count; i++)
			{
				//  The check below effectiely excludes deleted items,
				//  because a deleted item will be an empty collection
				//  which does not have an itemType.
				if (this[i].ItemWarrantyTypeID == lItemType)
				{
					lWarrantyTypeCount++;
				}
			}
			return lWarrantyTypeCount;
		}

		public CoICItemWarranty this[int i]
		{
			get
			{
				return _col[i];
			}
		}

		/// <summary>
		/// Returns the count after adding, which is the 1-based position of the new entry: adding
		/// to a list of two returns 3.
		/// </summary>
		public int Add(CoICItemWarranty detail)
		{
			_col.Add(detail);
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

		public CoICItemWarranty Create()
		{
			return new CoICItemWarranty();
		}

		/// <summary>
		/// Only the first entry with a matching ID is flagged Deleted, and it stays in the list, so
		/// Count and indexes do not change. If nothing matches, nothing happens.
		/// </summary>
		public void DeleteByID(int lID)
		{
			if (_col != null)
			{
				for (int i = 0; i < _col.Count; i++)
				{
					if (Convert.ToDouble(_col[i].ID) == lID)
					{
						_col[i].Deleted = true;
						return;
					}
				}
			}
		}

		#endregion

		/// <summary>
		/// Calls Dispose on each entry but leaves every entry in the list.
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
		/// <summary>
		/// Created at construction so that Count and the indexer work before any Load. Each Load
		/// replaces it.
		/// </summary>
		private CoCollection<CoICItemWarranty> _col = new CoCollection<CoICItemWarranty>();
	}

	#endregion
}
