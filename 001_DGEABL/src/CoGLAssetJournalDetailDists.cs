/*
 * Keeps distribution rows in a CoCollection that is created on first use, and exposes add, count,
 * indexed read, remove by index and clear, so outside callers never reach the collection directly.
 */
using DG.DB;
using System.Data.SqlClient;

namespace DG.EA.BL
{
	[System.Runtime.InteropServices.ProgId("CoGLAssetJournalDetailDists_NET.CoGLAssetJournalDetailDists")]
	public class CoGLAssetJournalDetailDists
	{
		const string ME_NAME = "CoGLAssetJournalDetailDists";

		private DG.Utils.CoCollection<CoGLAssetJournalDetailDist> _m_col;
		private DG.Utils.CoCollection<CoGLAssetJournalDetailDist> _col
		{
			get { 
				if (null == _m_col ) 
				{ 
					_m_col = new DG.Utils.CoCollection<CoGLAssetJournalDetailDist>();
				}
				return _m_col;
			}
			set { _m_col = value; }
		}

		public void Add(ref CoGLAssetJournalDetailDist obj )
		{ 
			_col.Add (obj);
			// Because obj is passed by ref, this clears the caller's variable, so it no longer
			// points to the added row.
			obj = null;   
		}

		public int Count
		{
			get { return _col.Count; }
		}

		public CoGLAssetJournalDetailDist this[int i]
		{ get { return (CoGLAssetJournalDetailDist)this._col[i]; } }

		~CoGLAssetJournalDetailDists ()
		{
		}

		public void Remove(int vIndex)
		{
			_col.Remove(vIndex);
		}

		public void Clear()
		{
			_col.Clear();
		}
	}
}
