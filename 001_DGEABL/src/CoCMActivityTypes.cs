using System.Runtime.InteropServices;
using static DG.Utils.Obsolete.Format;
using DG.Utils;
using DG.DB;
using DG.DB.Utils;
using static DG.DB.Utils.Core;

namespace DG.EA.BL {
	/// <summary>
	/// The CoCMActivityTypes class.
	/// </summary>
	[ProgId("CoCMActivityTypes_NET.CoCMActivityTypes")]
	public class CoCMActivityTypes
    {
		private CoCollection<CoCMActivityType>? _m_col = null;

		/// <summary>
		/// The backing collection is created on first read. After the setter stores null, the next
		/// read creates a fresh empty collection.
		/// </summary>
		private CoCollection<CoCMActivityType> _col
        {
			get
            {
				return _m_col ??= new
					CoCollection<CoCMActivityType>();
			}
			set
            {
				_m_col = value;
			}
		}

		#region "ReadOnly Properties"
		/// <summary>
		/// The number of items in the list, or 0.
		/// </summary>
		public int Count {
			// Reading Count on an untouched list creates the empty collection and returns 0.
			get {
				return _col.Count;
			}
		}
		#endregion

		#region "Function to retrieve an item"
		/// <summary>
		/// Return a reference to the item with the index specified.
		/// </summary>
		/// <param name="vIndex">The index to use to find the item.</param>
		/// <returns>A CoCMActivityType object.</returns>
		public CoCMActivityType Item(byte vIndex) {
            // The byte parameter limits the index to values up to 255, and the same limit applies
            // to Remove.
            return _col[vIndex];
        }
		#endregion

		#region "Function to add an item"
		/// <summary>
		/// Add an item to the collection.
		/// </summary>
		/// <param name="detail">The item to add.</param>
		/// <returns>The number of items in the collection.</returns>
		public int Add(CoCMActivityType detail) {
			_col.Add(detail);
			// The count is read after the add, so the first add returns 1.
			return this._col.Count;
		}
		#endregion

		#region "Function to remove an item"
		/// <summary>
		/// Remove an item with the given index from the collection.
		/// </summary>
		/// <param name="vIndex">The index of the item to remove.</param>
		/// <remarks>After the element is removed, the elements
		/// following the the element being removed are moved
		/// up one position. This also may invalidate the object
		/// reference if it is being held elsewhere.</remarks>
		public void Remove(byte vIndex) {
			_col.Remove(vIndex);
		}
		#endregion

		#region "Remove all elements from the collection"
		/// <summary>
		/// Removes all elements from the collection.
		/// </summary>
		public void Clear() {
			_col.Clear();
		}
		#endregion
	}
}
