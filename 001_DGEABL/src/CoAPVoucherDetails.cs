/*
 * Wraps a typed collection of voucher detail lines behind a count, an indexer, add, remove, clear
 * and enumeration, creating the underlying collection on first use.
 */
using System;
using System.Runtime.InteropServices;
using Object = System.Object;

namespace DG.EA.BL
{
	[ProgId( "CoAPVoucherDetails_NET.CoAPVoucherDetails" )]
	public class CoAPVoucherDetails : System.Collections.Generic.IEnumerable<CoAPVoucherDetail>
	{
		private DG.Utils.CoCollection<CoAPVoucherDetail> _m_col;
		private DG.Utils.CoCollection<CoAPVoucherDetail> _col
		{
			get
			{
				// Every member reaches the list through this getter, so a new wrapper reports
				// Count 0 instead of failing on a null field.
				if( (_m_col == null) )
				{
					_m_col = new DG.Utils.CoCollection<CoAPVoucherDetail>();
				}

				return (_m_col);
			}
			set
			{
				_m_col = value;
			}
		}

		public int Count
		{
			get { return (this._col.Count); }
		}

		public CoAPVoucherDetail this[ int i ]
		{
			get
			{
				return ((this._col[ i ] as CoAPVoucherDetail));
			}
		}

		public int Add( CoAPVoucherDetail detail )
		{
			this._col.Add( detail );
			// Returns the count after adding: adding to an empty list returns 1, adding to a list
			// of three returns 4.
			return (this._col.Count);
		}


		public void Remove( int vIndex )
		{
			this._col.Remove( vIndex );
		}

		public void Clear()
		{
			this._col.Clear();
		}

		#region IEnumerable Members
		public System.Collections.Generic.IEnumerator<CoAPVoucherDetail> GetEnumerator()
		{
			return (System.Collections.Generic.IEnumerator<CoAPVoucherDetail>)(this._col.GetEnumerator());
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return (System.Collections.IEnumerator)(this._col.GetEnumerator());
		}
		#endregion

	}
}
