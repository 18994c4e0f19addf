/*
 * Loads, holds and saves sales-order related records read from database query results.
 * CoSOFulFillDetailSourceLinks and CoSOOrderCategories each rebuild their inner collection from a
 * query string, reading rows through Connection.GetResults until HasMoreRecords is false and then
 * closing the results. Each order category keeps a reference to the collection that made it, so
 * MakeCopy can go back through that collection's Create. Store writes one category row for a sales
 * order, and disposing the category collection drops every item's parent link.
 */
using System;
using DG.Utils;
using DG;
using DG.DB;
using System.Runtime.InteropServices;

namespace DG.EA.BL
{

	[ProgId("CoSOFulFillDetailSourceLinks_NET.CoSOFulFillDetailSourceLinks")]
	public class CoSOFulFillDetailSourceLinks
	{

		private const string ME_NAME = "CoSOFulFillDetailSourceLinks";

		private int _lngFulfillID;
		private int _lngDetailID;

		private CoCollection<CoSOFulFillDetailSourceLink> _col = new CoCollection<CoSOFulFillDetailSourceLink>();

		/// <summary>
		/// The collection is replaced before the query is checked, so an empty query still discards
		/// any items loaded earlier.
		/// </summary>
		private void Load(string strQuery)
		{
			Results rs = null;
			CoSOFulFillDetailSourceLink o = null;

			_col = new CoCollection<CoSOFulFillDetailSourceLink>();

			// An empty query never touches the database, and CloseResults is reached only inside
			// this branch, even when GetResults reports failure.
			if (strQuery.Length > 0)
			{
				if (Connection.GetResults(strQuery, out rs))
				{
					while (rs.HasMoreRecords())
					{
						o = new CoSOFulFillDetailSourceLink();
						o.FulfillID = rs.FieldValueInt("FulfillID");
						o.DetailID = rs.FieldValueInt("DetailID");
						o.SourceDetailID = rs.FieldValueInt("SourceDetailID");
						o.SourceFulfillID = rs.FieldValueInt("SourceFulfillID");
						o.SourceFulFillDetailBinID = rs.NZFieldValueInt("SourceFulFillDetailBinID");
						o.ShipQuantityFulfilled = rs.FieldValueDouble("ShipQuantityFulfilled");
						o.ShipQuantityReversed = rs.FieldValueDouble("ShipQuantityReversed");
						_col.Add(o);
						o = null;
						rs.MoveNext();
					}
				}
				Connection.CloseResults(rs);
			}
		}


		/// <summary>
		/// The two IDs are saved before loading, but Load itself builds rows only from the query.
		/// </summary>
		internal void InitData(string strQuery, int lngFulfillID, int lngDetailID)
		{
			_lngFulfillID = lngFulfillID;
			_lngDetailID = lngDetailID;
			Load(strQuery);
		}

		public int Count
		{
			get{return _col.Count;}
		}

		public CoSOFulFillDetailSourceLink Create()
		{
			return new CoSOFulFillDetailSourceLink();
		}

		/// <summary>
		/// Convert.ToInt32 rounds to the nearest integer, with ties going to the even one, so a key
		/// of 2.5 reads item 2 and 3.5 reads item 4.
		/// </summary>
		public CoSOFulFillDetailSourceLink Item(double vntKey)
		{
			return _col[System.Convert.ToInt32(vntKey)];
		}

		public int Add(CoSOFulFillDetailSourceLink obj)
		{
			// The returned count includes the item just added.
			_col.Add(obj);
			return _col.Count;
		}
		public void Remove(int i)
		{
			_col.Remove(i);
		}
		public void Remove(string k)
		{
			_col.Remove(k);
		}
		public void Clear()
		{
			_col.Clear();
		}
	}

	[ProgId("CoSOFulfills_NET.CoSOFulfills")]
	public class CoSOFulfills
	{

		private const string ME_NAME = "CoSOFulfills";

		public CoSOFulfill Create()
		{
			return new CoSOFulfill();
		}
	}



	[ProgId("CoSOOrderCategories_NET.CoSOOrderCategories")]
	public class CoSOOrderCategories
	{

		private const string ME_NAME = "CoSOOrderCategories";

		private CoCollection<CoSOOrderCategory> _colSOOrderCategories = new CoCollection<CoSOOrderCategory>();

		public void Load(string strQuery)
		{
			Results rs = null;
			CoSOOrderCategory o = null;

			_colSOOrderCategories = new CoCollection<CoSOOrderCategory>();
			// Keyed access is switched on for the fresh collection before any item is added with
			// its bookmark as key.
			_colSOOrderCategories.EnableKeyedAccess();

			if (strQuery.Length > 0)
			{
				if (Connection.GetResults(strQuery, out rs))
				{
					while (rs.HasMoreRecords())
					{
						o = new CoSOOrderCategory();
						o.InitData(this, rs);
						_colSOOrderCategories.Add(o, o.Bookmark);
						o = null;
						rs.MoveNext();
					}
				}
				Connection.CloseResults(rs);
			}
		}

		public int Count
		{
			get{return _colSOOrderCategories.Count;}
		}

		public CoSOOrderCategory Create()
		{
			CoSOOrderCategory objSOOrderCategories = null;
			
			objSOOrderCategories = new CoSOOrderCategory();
			objSOOrderCategories.InitNew(this);
			return objSOOrderCategories;
		}

		public CoSOOrderCategory this[int i]
		{
			get
			{
				return _colSOOrderCategories[i];
			}
		}

		public int Add(CoSOOrderCategory obj)
		{
			// Keyed access is turned on only when the collection is empty, which covers a new
			// collection and one emptied by Clear.
			if (_colSOOrderCategories.Count == 0)
			{
				_colSOOrderCategories.EnableKeyedAccess();
			}
			_colSOOrderCategories.Add(obj, obj.Bookmark);

			return _colSOOrderCategories.Count;
		}
		public void Remove(int i)
		{
			_colSOOrderCategories.Remove(i);
		}
		public void Clear()
		{
			_colSOOrderCategories.Clear();
		}

		~CoSOOrderCategories()
		{
			// The finalizer uses the same Dispose path, so each item's parent reference is cleared
			// when the collection is collected.
			Dispose();
		}

		public void Dispose()
		{
			if (_colSOOrderCategories != null)
			{
				for (int i = 0; i < _colSOOrderCategories.Count; i++)
				{
					// Each item's Dispose only drops its parent link and leaves the item in the
					// collection.
					_colSOOrderCategories[i].Dispose();
				}
			}
		}
	}


	[ProgId("CoSOOrderCategory_NET.CoSOOrderCategory")]
	public class CoSOOrderCategory : ICoCollectable
	{

		private const string ME_NAME = "CoSOOrderCategory";

		private int _lngDetailID;
		private int _lngCategoryID;
		private string _strBookmark = string.Empty;

		private CoSOOrderCategories _objParentCollection;

		/// <summary>
		/// A null result set stands for a new record, so both IDs start at zero.
		/// </summary>
		private void Load(Results rs)
		{
			if (rs == null)
			{
				_lngDetailID = 0;
				_lngCategoryID = 0;
			}
			else
			{
				_lngDetailID = rs.FieldValueInt("DetailID");
				_lngCategoryID = rs.FieldValueInt("CategoryID");
			}

			// The bookmark is computed once here from the category and detail IDs, and later
			// changes to CategoryID or DetailID do not update it.
			_strBookmark = CoDBUtilities.MakeRandomKey(_lngCategoryID, _lngDetailID);
		}

		/// <summary>
		/// Only CategoryID is copied, and the copy starts from InitNew, so its DetailID is zero
		/// until Store assigns one. The parent collection must have been set by InitNew or InitData
		/// first.
		/// </summary>
		public CoSOOrderCategory MakeCopy()
		{
			CoSOOrderCategory o = _objParentCollection.Create();

			o.CategoryID = CategoryID;

			return o;
		}


		internal void InitNew(CoSOOrderCategories objParent)
		{
			_objParentCollection = objParent;
			Load(null);
		}

		internal void InitData(CoSOOrderCategories objParent, Results rs)
		{
			_objParentCollection = objParent;
			Load(rs);
		}

		public string Bookmark
		{
			get{return _strBookmark;}
		}

		public int DetailID
		{
			get{return _lngDetailID;}
		}

		public int CategoryID
		{
			get{return _lngCategoryID;}
			set{_lngCategoryID = value;}
		}

		internal int Store(int lngSOID, int lngCounter)
		{
			int lngResult = 0;
			int lngDetailID = 0;
			SQLStatement sqlStm = new SQLStatement();

			// The counter is zero-based, so a counter of 3 writes DetailID 4, which is also kept
			// on the object and returned.
			lngDetailID = lngCounter + 1;

			sqlStm.Reset("SOOrderCategories");
			sqlStm.addInt("SOID", lngSOID);
			sqlStm.addInt("DetailID", lngDetailID);
			sqlStm.addInt("CategoryID", _lngCategoryID);
			// Both the creator and the updator are stamped with the current application user.
			sqlStm.addString("CreatorID", DG.Environment.Common.AppUserName);
			sqlStm.addString("UpdatorID", DG.Environment.Common.AppUserName);
			Connection.ExecuteStatement(sqlStm);

			_lngDetailID = lngDetailID;
			lngResult = lngDetailID;
			sqlStm = null;
			return lngResult;
		}

		~CoSOOrderCategory()
		{
			Dispose();
		}

		public void Dispose()
		{
			_objParentCollection = null;
		}
	}
}
