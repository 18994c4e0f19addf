using System;
using System.Runtime.InteropServices;
using DG.DB;
using DG.DB.Utils;
using DG.Utils;
namespace DG.EA.BL
{
	/// <summary>
	/// A collection of PO Order Details
	/// </summary>
	/// <remarks>
	/// Internal Details:
	/// Methods of interfacing to this object; VBA references, other
	/// direct references, Lists
	/// External Inputs: Description and purpose of inputs from other
	/// objects, forms and user
	/// External Outputs: Description and purpose of outputs to other
	/// objects, forms and user
	/// </remarks>
	[ProgId("CoPOOrderDetails_NET.CoPOOrderDetails")]
	public class CoPOOrderDetails : ICoCollection<CoPOOrderDetail>
	{
		/// <summary>
		/// Backing field for _col; stays null until the first access through _col.
		/// </summary>
		private CoCollection<CoPOOrderDetail> _m_col;
		private CoCollection<CoPOOrderDetail> _col
		{
			get
			{
				// Lazy creation, so Count, indexing and Clear work on a collection that has never
				// been filled.
				if (_m_col == null)
					_m_col = new CoCollection<CoPOOrderDetail>();

				return _m_col;
			}
			set { _m_col = value; }
		}

		/// <summary>
		/// Returns the count 
		/// </summary>
		public int Count
		{
			get { return _col.Count; }
		}
		/// <summary>
		/// Returns the i'th item.
		/// </summary>
		/// <param name="i">Index</param>
		/// <returns></returns>
		public CoPOOrderDetail this[int i]
		{
			get { return _col[i]; }
		}
		/// <summary>
		/// Adds a detail.
		/// </summary>
		/// <param name="Detail"></param>
		/// <returns>New count. Sequence is NOT returned (compatibility with VB6)</returns>
		public int Add(CoPOOrderDetail Detail)
		{
			// Details are appended in call order, and the index used by the indexer and Remove
			// follows that order.
			_col.Add(Detail);
			// Returns the new count, not the position of the added detail; the detail's index is
			// one less.
			return _col.Count;
		}

		/// <summary>
		/// Adds a detail with a specified key
		/// </summary>
		/// <param name="Detail"></param>
		/// <param name="sKey"></param>
		/// <returns></returns>
		public int Add(CoPOOrderDetail Detail, string sKey)
		{
			throw new System.NotImplementedException("Add with key not implemented.");
		}

		/// <summary>
		/// Changes the key
		/// </summary>
		/// <param name="sOldKey"></param>
		/// <param name="sNewKey"></param>
		public void ChangeKey(string sOldKey, string sNewKey)
		{
			throw new System.NotImplementedException("Change key not implemented.");
		}

		/// <summary>
		/// Removes a detail.
		/// </summary>
		/// <param name="vIndex"></param>
		public void Remove(int vIndex)
		{
			// Removes by position, so every later detail moves down one index.
			_col.Remove(vIndex);
		}
		/// <summary>
		/// Clears the collection
		/// </summary>
		public void Clear()
		{
			_col.Clear();
		}
	}
}
