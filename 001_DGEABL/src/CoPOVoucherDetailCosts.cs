/*
 * Holds the cost lines of one voucher detail in a collection that is created on first use. Count,
 * the indexer, Add, Remove and Clear all go through the _col getter, which creates the backing
 * collection the first time it is read, so none of them meets a null collection.
 */
#region Imports

using DG.Utils;

using System.Runtime.InteropServices;

#endregion
namespace DG.EA.BL
{
	/// <summary>
	/// Collection of purchase order voucher detail costs.
	/// </summary>
	/// <remarks>
	/// This class was Generated using COEO
	/// </remarks>

	[ProgId("CoPOVoucherDetailCosts_NET.CoPOVoucherDetailCosts")]
	public class CoPOVoucherDetailCosts
	{
		#region Constants

		private const string ME_NAME = "CoPOVoucherDetailCosts";

		#endregion Constants
		#region Private Members
		private CoCollection<CoPOVoucherDetailCost> _m_col;

		private CoCollection<CoPOVoucherDetailCost> _col
		{
			get
			{
				if (_m_col == null)
				{
					_m_col = new CoCollection<CoPOVoucherDetailCost>();
				}
				return _m_col;
			}
			set
			{
				_m_col = value;
			}
		}
		/// <summary>
		/// Count property
		/// </summary>
		public int Count
		{
			get
			{
				return _col.Count;
			}
		}
		public CoPOVoucherDetailCost this[int i]
		{
			get
			{
				return _col[i];
			}
		}
		public int Add(CoPOVoucherDetailCost detail)
		{
			_col.Add(detail);
			// Returns the count after the add, so adding to two held lines returns 3.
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
		#endregion Private Members
	}
}
