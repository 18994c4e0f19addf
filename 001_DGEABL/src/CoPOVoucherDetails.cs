#region Imports

using DG.Utils;
using System.Runtime.InteropServices;

#endregion

namespace DG.EA.BL
{
    /// <summary>
    /// Collection of purchase order voucher details.
    /// </summary>
    /// <remarks>
    /// This class was Generated using COEO
    /// </remarks>

    [ProgId("CoPOVoucherDetails_NET.CoPOVoucherDetails")]
	public class CoPOVoucherDetails
	{
		#region Private Members
		private CoCollection<CoPOVoucherDetail> _m_col;

		/// <summary>
		/// Created on first access, so Count, Add and Clear never meet a null list.
		/// </summary>
		private CoCollection<CoPOVoucherDetail> _col
		{
			get
			{
				if (_m_col == null)
				{
					_m_col = new CoCollection<CoPOVoucherDetail>();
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
		public CoPOVoucherDetail this[int i]
		{
			get
			{
				return _col[i];
			}
		}
		public int Add(CoPOVoucherDetail Detail)
		{
			_col.Add(Detail);
			// Returns the new count, not the index of the added item.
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
