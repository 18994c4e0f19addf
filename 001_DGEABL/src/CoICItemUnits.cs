/*
 * Loads an item's unit-of-measure rows from a query the caller supplies into a CoCollection that
 * is created on first use, one CoICItemUnit for each record, and exposes them by position. The
 * finalizer and the lower-case dispose both clear the list.
 */
using DG.Utils;

namespace DG.EA.BL
{
	[System.Runtime.InteropServices.ProgId("CoICItemUnits_NET.CoICItemUnits")]
	public class CoICItemUnits
	{
		#region "Variables"

		private const string ME_NAME = "CoICItemUnits";

        #endregion
        #region "Properties"

        private CoCollection<CoICItemUnit> _m_col;
		private CoCollection<CoICItemUnit> _col {
			get {
				if (_m_col == null) {
					_m_col = new CoCollection<CoICItemUnit>();
				}
				return _m_col;
			}
			set {
				_m_col = value;
			}
		}

		#endregion
		#region "Methods"

		public void Load(string strQuery)
		{
			DG.DB.Results rs = null;
			CoICItemUnit detail = null;

			// Each Load starts from a new list, so an empty query or a failed query call leaves
			// none. strQuery must not be null.
			_col = new CoCollection<CoICItemUnit>();
			if (strQuery.Length > 0)
			{
				if (DG.DB.Connection.GetResults(strQuery, out rs))
				{
					while (rs.HasMoreRecords())
					{
						detail = new CoICItemUnit();
						detail.Load(rs);
						_col.Add(detail);
						detail = null;
						rs.MoveNext();
					}
				}
				DG.DB.Connection.CloseResults(rs);
			}
		}

		public int Count { get { return _col.Count; } }

		public CoICItemUnit this[int i] { get { return _col[i]; } }

		/// <summary>
		/// Returns the count after the add, e.g. 2 for the second unit.
		/// </summary>
		public int Add(CoICItemUnit Detail)
		{
			_col.Add(Detail);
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

		public CoICItemUnit Create()
		{
			return new CoICItemUnit();
		}

		~CoICItemUnits()
		{
			dispose();
		}

		public void dispose()
		{
			Clear();
		}
		#endregion
	}
}
