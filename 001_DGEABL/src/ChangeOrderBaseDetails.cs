/*
 * Keeps an ordered, lazily created list of change-order detail lines. Lines can be added, indexed,
 * removed by position or cleared, but the keyed operations throw.
 */
using System;
using System.Collections.Generic;

namespace DG.EA.BL
{
	public class ChangeOrderBaseDetails : DG.Utils.ICoCollection<ChangeOrderBaseDetail>
	{

		#region handle self outer collection
		private DG.Utils.CoCollection<ChangeOrderBaseDetail> _m_col;
		protected virtual string ME_NAME { get { return "IChangeOrderDetails"; } }
		/// <summary>
		/// The backing collection is created on first read, so the members below never see null
		/// unless the setter is given null.
		/// </summary>
		protected DG.Utils.CoCollection<ChangeOrderBaseDetail> _col
		{
			get
			{
				if (_m_col == null)
				{
					_m_col = new DG.Utils.CoCollection<ChangeOrderBaseDetail>();
				}
				return _m_col;
			}
			set { _m_col = value; }
		}
		#endregion handle self outer collection
		public int Count
		{
			get
			{
				return _col.Count;
			}
		}
		public virtual ChangeOrderBaseDetail this[int iIndex]
		{
			get
			{
				return _col[iIndex];
			}
		}
		/// <summary>
		/// Returns the new count, which is the one-based position of the added line, not its
		/// zero-based index.
		/// </summary>
		public virtual int Add(ChangeOrderBaseDetail value)
		{
			_col.Add(value);
			return _col.Count;
		}
		/// <summary>
		/// Keys are not supported, so this always throws NotImplementedException. ChangeKey below
		/// does the same.
		/// </summary>
		public int Add(ChangeOrderBaseDetail value, string key)
		{
			throw new NotImplementedException("Add with key not implemented.");
		}
		public void Remove(int iIndex)
		{
			_col.Remove(iIndex);
		}
		public void ChangeKey(string sOldKey, string sNewKey)
		{
			throw new NotImplementedException("Change key not implemented.");
		}
		public void Clear()
		{
			_col.Clear();
		}
	}
}
