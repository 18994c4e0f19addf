/*
 * Wraps a lazily created CoCollection of quote lines. It exposes the lines both as CoSOQuoteDetail
 * and, through IBaseDetails, as CoItemDetailBase.
 */
using System.Runtime.InteropServices;
using DG.Utils;

namespace DG.EA.BL
{
    [ProgId("CoSOQuoteDetails_NET.CoSOQuoteDetails")]
	public class CoSOQuoteDetails : IBaseDetails
	{
		private const string ME_NAME = "CoSOQuoteDetails";

		private CoCollection<CoSOQuoteDetail> _m_col;

		/// <summary>
		/// Creates the collection on first access, so Count, Add and the indexer never see null.
		/// </summary>
		private CoCollection<CoSOQuoteDetail> _col
		{
			get
			{
				if (_m_col == null)
				{
					_m_col = new CoCollection<CoSOQuoteDetail>();
				}

				return _m_col;
			}

			set
			{
				_m_col = value;
			}
		}

		public int Count => _col.Count;

		public CoSOQuoteDetail this[int i] => _col[i];
        CoItemDetailBase IBaseDetails.this[int i]
        {
            get
            {
                return this[i];
            }
        }

        /// <summary>
        /// Returns the count after adding, for example 3 when two lines were already held.
        /// </summary>
        public int Add(CoSOQuoteDetail detail)
		{
			_col.Add(detail);
			return _col.Count;
		}

		public void Remove(int i)
		{
			_col.Remove(i);
		}

		public void Clear()
		{
			_col.Clear();
		}

		~CoSOQuoteDetails()
		{
			Dispose();
		}

		/// <summary>
		/// Disposes each held line but leaves the lines in the collection.
		/// </summary>
		public void Dispose()
        {
            if (_col != null)
            {
				for (int i = 0; i < _col.Count; i++)
                {
					_col[i].Dispose();
                }
            }
		}
    }
}
