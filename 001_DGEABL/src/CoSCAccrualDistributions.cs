/*
 * Wraps a CoCollection of CoSCAccrualDistribution items in the same way as the contract list,
 * creating the inner collection lazily when it is first touched.
 */
using System.Runtime.InteropServices;
using DG.DB;
using DG.Utils;
using DG.DB.Utils;

// CoSCAccrualDistributions_NET.CoSCAccrualDistributions
namespace DG.EA.BL
{
	[ProgId("CoSCAccrualDistributions_NET.CoSCAccrualDistributions")]
	public class CoSCAccrualDistributions
	{
		#region Properties:
		private CoCollection<CoSCAccrualDistribution> _m_col;
		private CoCollection<CoSCAccrualDistribution> _col
		{
			get
			{
				if (_m_col == null)
					_m_col = new CoCollection<CoSCAccrualDistribution>();
				return _m_col;
			}
			set
			{
				_m_col = value;
			}
		}
		#endregion
		#region Public Methods
		public int Count
		{
			get
			{
				return _col.Count;
			}
		}
		public CoSCAccrualDistribution this[int i]
		{
			get
			{
				return _col[i];
			}
		}
		/// <summary>
		/// Returns the Count read right after the add, not a key or index that Remove(string) would
		/// accept.
		/// </summary>
		public int Add(CoSCAccrualDistribution detail)
		{
			_col.Add(detail);
			return _col.Count;
		}
		public void Remove(string k)
		{
			_col.Remove(k);
		}
		public void Remove(int i)
		{
			_col.Remove(i);
		}
		/// <summary>
		/// Clears the items but keeps the same inner collection object.
		/// </summary>
		public void Clear()
		{
			_col.Clear();
		}
		#endregion
	}
}
