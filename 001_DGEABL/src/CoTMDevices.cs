/*
 * Wraps a CoCollection of CoTMDevice that is created on the first use of _col, so Count, the
 * indexer, Add, Remove and Clear all work on a new instance without setup. Add returns the count
 * after adding.
 */
using System.Data.SqlClient;
using DG.Resources;
using DG.Utils;
using DG.DB;

namespace DG.EA.BL
{
	[System.Runtime.InteropServices.ProgId("CoTMDevices_NET.CoTMDevices")]
	public class CoTMDevices
	{
		private CoCollection<CoTMDevice> _m_col = null;

		private CoCollection<CoTMDevice> _col
		{
			get { if (_m_col == null) _m_col = new CoCollection<CoTMDevice>(); return _m_col; }
			set { _m_col = value; }
		}

		public int Count
		{
			get { return _col.Count; }
		}
		public CoTMDevice this[int i]
		{
			get { return _col[i]; }
		}

		public int Add(CoTMDevice detail)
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
	} // class CoTMDevices
}
