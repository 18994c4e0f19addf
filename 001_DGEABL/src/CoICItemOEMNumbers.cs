using DG.DB;
using DG.Utils;

namespace DG.EA.BL
{
	#region CoICItemOEMNumberss class

	/// <summary>
	/// Represents a collection of ICItemOEMNumber objects.
	/// </summary>
	public class CoICItemOEMNumbers
	{
		private CoCollection<CoICItemOEMNumber> _m_col;
		private int _lngItemID;

		/// <summary>
		/// The collection of OEM Numbers 
		/// </summary>
		CoCollection<CoICItemOEMNumber> _col
		{
			get{
				if(_m_col == null)
					_m_col = new CoCollection<CoICItemOEMNumber>();
				return _m_col;
			}
			set{ _m_col = value;}
		}

		private void Load(string strQuery)
		{
			Results oRs = null;
			// Set to null after each add so every row gets its own new object.
			CoICItemOEMNumber OItem = null;

			// Each load replaces the collection, so a failed query or an empty query string leaves
			// it empty.
			_col = new CoCollection<CoICItemOEMNumber>();
			if(strQuery.Length > 0)
			{
				// Rows are added in the order the query returns them.
				if(Connection.GetResults(strQuery,out oRs))
				{
					while(oRs.HasMoreRecords())
					{
						OItem = new CoICItemOEMNumber();
						OItem.InitData(oRs, _lngItemID);
						_col.Add(OItem);
						OItem = null;
						oRs.MoveNext();
					}
				}
				Connection.CloseResults(oRs);
			}
		}
	
		/// <summary>
		/// Initialize the data for the object
		/// </summary>
		/// <param name="strQuery">The string to use to load the data</param>
		/// <param name="lngItemID">The ID of the Inventory Item the OEM Numbers are for</param>
		internal void InitData(string strQuery, int lngItemID)
		{
			_lngItemID = lngItemID;
			Load(strQuery);
		}

		/// <summary>
		/// The number of objects in the collection.
		/// </summary>
		public int Count
		{
			get{{return _col.Count;}}
		}

		/// <summary>
		/// Gets a reference to an object at the specified index in the collection.
		/// </summary>
		/// <param name="i">The index of the object to be returned.</param>
		/// <returns>A reference to an object at the specified index.</returns>
		public CoICItemOEMNumber this[int i]
		{
			get{return _col[i];}
		}

		/// <summary>
		/// Add an Inventory OEM Number object to the collection.
		/// </summary>
		/// <param name="Detail"></param>
		/// <returns></returns>
		public int Add(CoICItemOEMNumber Detail)
		{ 
			_col.Add(Detail);
			// Returns the new count, which is the item's 1-based position.
			return _col.Count;
		}

		/// <summary>
		/// Removes an item at a specified index in the collection.
		/// </summary>
		/// <param name="vIndex">The index of the object to be removed.</param>
		public void Remove(int vIndex)
		{
			_col.Remove(vIndex);			
		}

		/// <summary>
		/// Removes the CoICItemOEMNumber object from the collection.
		/// </summary>
		/// <param name="number">CoICItemOEMNumber object to be removed.</param>
		public void Remove(CoICItemOEMNumber number)
		{
			// The loop keeps going after a removal, so every reference-equal entry is tested, not
			// just the first.
			for(int i = 0; i< _col.Count; i++)
				if(_col[i] == number)
					_col.Remove(i);
		}

		/// <summary>
		/// Removes all objects from the collection.
		/// </summary>
		public void Clear()
		{
			_col.Clear();
		}

		/// <summary>
		/// Create a new Inventory OEM Number. Not added to the collection.
		/// </summary>
		/// <returns></returns>
		public CoICItemOEMNumber Create()
		{
			return new CoICItemOEMNumber();
		}

		/// <summary>
		/// Creates a copy of this collection.
		/// </summary>
		/// <returns>A copy of this collection.</returns>
		public CoICItemOEMNumbers Clone()
		{
			// A deep copy: each entry is a new object, so changing the clone leaves this
			// collection untouched.
			CoICItemOEMNumbers cloned = new CoICItemOEMNumbers();
			for(int i = 0; i < _col.Count; i++)
			{
				CoICItemOEMNumber src = _col[i];
				CoICItemOEMNumber dest = new CoICItemOEMNumber ();
				dest.DateAdded = src.DateAdded;
				dest.ItemID = src.ItemID;
				dest.Number = src.Number;
				dest.NumberID = src.NumberID;
				dest.VendorID = src.VendorID;
				cloned.Add(dest);
			}
			return cloned;
		}

	}
	#endregion //CoICItemOEMNumberss class
}
