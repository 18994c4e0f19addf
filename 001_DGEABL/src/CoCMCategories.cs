using System.Runtime.InteropServices;
using static DG.Utils.Obsolete.Format;
using DG.Utils;

namespace DG.EA.BL {
	/// <summary>
	/// The CoCMCategories class.
	/// </summary>
	[ProgId("CoCMCategories_NET.CoCMCategories")]
	public class CoCMCategories
    {
		private CoCollection<CoCMCategory>? _m_col = null;

		/// <summary>
		/// The backing collection is created on first read and replaced whenever the setter is
		/// used.
		/// </summary>
		private CoCollection<CoCMCategory> _col {
			get {
				return this._m_col ??= new CoCollection<CoCMCategory>();
			}
			set {
				this._m_col = value;
			}
		}

		#region "ReadOnly Properties"
		/// <summary>
		/// The number of items in the list, or 0.
		/// </summary>
		public int Count {
			get {
				return this._col.Count;
			}
		}
		#endregion

		#region "Function to retrieve an item"
		/// <summary>
		/// Return a reference to the item with the index specified.
		/// </summary>
		/// <param name="i"></param>
		public CoCMCategory this[int i] {
			get {
				// Bounds checking is left to CoCollection, and an int index here has no 255 limit.
				return this._col[i];
			}
		}
		#endregion

		#region "Function to add an item"
		/// <summary>
		/// Add an item to the collection.
		/// </summary>
		/// <param name="detail">The item to add.</param>
		/// <returns>The number of items in the collection.</returns>
		public int Add(CoCMCategory detail) {
			this._col.Add(detail);
			// The count is read after the add, so the first add returns 1.
			return this._col.Count;
		}
		#endregion

		#region "Function to remove an item"
		/// <summary>
		/// Remove an item with the given index from the collection.
		/// </summary>
		/// <param name="iIndex"></param>
		/// <remarks>After the element is removed, the elements
		/// following the the element being removed are moved
		/// up one position. This also may invalidate the object
		/// reference if it is being held elsewhere.</remarks>
		public void Remove(int iIndex) {
			// Later items shift down one position, which changes the index of every item after
			// iIndex.
			this._col.Remove(iIndex);
		}
		#endregion

		#region "Remove all elements from the collection"

		/// <summary>
		/// Removes all elements from the collection.
		/// </summary>
		public void Clear() {
			this._col.Clear();
		}
		#endregion
	}
}
