/*
 * Wraps a CoCollection of CoSCAccrualContract items and passes Count, indexing, Add, Remove and
 * Clear straight through to it. The inner collection is built lazily on first access. Because the
 * setter can replace it, even with null, the next access after a null assignment creates a new
 * empty one.
 */
using System.Runtime.InteropServices;

using DG.DB;
using DG.Utils;
using DG.DB.Utils;
using DG.Environment;

// CoSCAccrualContracts_NET.CoSCAccrualContracts
namespace DG.EA.BL
{
	[ProgId("CoSCAccrualContracts_NET.CoSCAccrualContracts")]
	public class CoSCAccrualContracts
	{
		#region Properties:
		private CoCollection<CoSCAccrualContract> _m_col;
		private CoCollection<CoSCAccrualContract> _col
		{
			get
			{
				if (_m_col == null)
					_m_col = new CoCollection<CoSCAccrualContract>();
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
		public CoSCAccrualContract this[int i]
		{
			get
			{
				return _col[i];
			}
		}
		public int Add(CoSCAccrualContract detail)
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
		public void Clear()
		{
			_col.Clear();
		}
		#endregion
	}
}
