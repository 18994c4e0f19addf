/*
 * Keeps an asset journal's detail rows in a CoCollection created on first access, and exposes add,
 * count, indexed read, removal by index or by string key, and clear.
 */
using DG.DB;
using System.Data.SqlClient;

namespace DG.EA.BL
{
	[System.Runtime.InteropServices.ProgId("CoGLAssetJournalDetails_NET.CoGLAssetJournalDetails")]
	public class CoGLAssetJournalDetails
	{
		const string ME_NAME = "CoGLAssetJournalDetails";

		private DG.Utils.CoCollection<CoGLAssetJournalDetail> _m_col;
		private DG.Utils.CoCollection<CoGLAssetJournalDetail> _col
		{
			get { 
				// This null check lets every member work on a fresh instance without a separate
				// setup call.
				if (null == _m_col ) 
				{ 
					_m_col = new DG.Utils.CoCollection<CoGLAssetJournalDetail>();
				}
				return _m_col;
			}
			set { _m_col = value; }
		}

		public void Add(CoGLAssetJournalDetail obj )
		{ 
			_col.Add (obj);
			obj = null;   
		}

		public int Count
		{
			get { return _col.Count; }
		}

		public CoGLAssetJournalDetail this[int i]
		{ get { return (CoGLAssetJournalDetail)this._col[i]; } }


		public void Remove(int i)
		{
			_col.Remove(i);
		}

		/// <summary>
		/// Passes the key string straight to the collection's own Remove.
		/// </summary>
		public void Remove (string k)
		{
			_col.Remove (k);
		}

		public void Clear()
		{
			_col.Clear();
		}
	}
}
