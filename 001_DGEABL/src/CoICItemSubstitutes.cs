/*
 * Loads an item's substitute rows from a query the caller supplies into a CoCollection that is
 * created on first use, one CoICItemSubstitute for each record, and exposes them by position.
 * Dispose and the finalizer both clear the list.
 */
using DG.Utils;

namespace DG.EA.BL
{
	[System.Runtime.InteropServices.ProgId("CoICItemSubstitutes_NET.CoICItemSubstitutes")]
	public class CoICItemSubstitutes
	{
		private const string ME_NAME = "CoICItemSubstitutes";

	    private CoCollection<CoICItemSubstitute> _m_col;
		private CoCollection<CoICItemSubstitute> _col {
			get {
				if (_m_col == null) {
					_m_col = new CoCollection<CoICItemSubstitute>();
				}
				return _m_col;
			} 
			set {
				_m_col = value;
			}
		}

		public void Load(string strQuery)
		{
			DG.DB.Results rs = null;
			CoICItemSubstitute detail = null;

			// Each Load puts in a new list, so an empty query or a failed query call leaves it
			// empty. strQuery must not be null.
			_col = new CoCollection<CoICItemSubstitute>();
			if (strQuery.Length > 0)
			{
				if (DG.DB.Connection.GetResults(strQuery, out rs))
				{
					while (rs.HasMoreRecords())
					{
						detail = new CoICItemSubstitute();
						detail.Load(rs);
						_col.Add(detail);
						detail = null;
						rs.MoveNext();
					}
				}
				DG.DB.Connection.CloseResults(rs);
			}
		}

		public int Count { 
			get { return _col.Count; } 
		}

		public CoICItemSubstitute this[int i] { 
			get { return _col[i]; } 
		}

		/// <summary>
		/// Returns the new count, e.g. 4 after adding to three items.
		/// </summary>
		public int Add(CoICItemSubstitute Detail)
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

		public CoICItemSubstitute Create()
		{
			return new CoICItemSubstitute();
		}

		~CoICItemSubstitutes()
		{
			Dispose();
		}

		public void Dispose()
		{
			Clear();
		}
	}
}
