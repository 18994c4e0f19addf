/*
 * Loads an item's material rows from a query the caller supplies into a CoCollection, one
 * CoICItemMaterial for each record, and exposes them by position. The _col property creates the
 * backing list on first access, so Count, Add and Clear work before any Load.
 */
using DG.Utils;

namespace DG.EA.BL
{
	[System.Runtime.InteropServices.ProgId("CoICItemMaterials_NET.CoICItemMaterials")]
	public class CoICItemMaterials
	{
		#region "Variables"

		private const string ME_NAME = "CoICItemMaterials";

		#endregion
		#region "Properties"

		private CoCollection<CoICItemMaterial> _m_col;
		private CoCollection<CoICItemMaterial> _col {
			get {
				if (_m_col == null) {
					_m_col = new CoCollection<CoICItemMaterial>();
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
			CoICItemMaterial detail;

			// Load puts in a new list instead of clearing the old one, so an empty query gives an
			// empty list. strQuery must not be null.
			_col = new CoCollection<CoICItemMaterial>();
			if (strQuery.Length > 0)
			{
				if (DG.DB.Connection.GetResults(strQuery, out rs))
				{
					while (rs.HasMoreRecords())
					{
						detail = new CoICItemMaterial();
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

		public CoICItemMaterial this[int i] { get { return _col[i]; } }

		public int Add(CoICItemMaterial Detail)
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

		public CoICItemMaterial Create()
		{
			return new CoICItemMaterial();
		}

		public void Dispose()
		{
			Clear();
		}
		#endregion
	}
}
