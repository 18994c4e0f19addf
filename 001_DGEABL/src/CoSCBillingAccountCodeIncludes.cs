/*
 * Keeps the ordered include rows of one billing account code in a CoCollection that is created on
 * first use. Load adds rows through Add, and Save walks them by Count and the indexer.
 */
using DG.DB;
using DG.Utils;
using System.Runtime.InteropServices;

namespace DG.EA.BL
{
    [ProgId("CoSCBillingAccountCodeIncludes_NET.CoSCBillingAccountCodeIncludes")]
    public class CoSCBillingAccountCodeIncludes
    {
        private const string ME_NAME = "SCBillingAccountCodeIncludes";

        private CoCollection<CoSCBillingAccountCodeInclude> _m_col = null;

        #region Collection data structures
        /// <summary>
        /// Every member goes through this property, so none needs its own null check.
        /// </summary>
        private CoCollection<CoSCBillingAccountCodeInclude> _col
        {
            get
            {
                if (_m_col == null)
                {
                    _m_col = new CoCollection<CoSCBillingAccountCodeInclude>();
                }
                return _m_col;
            }
            set
            {
                _m_col = value;
            }
        }

        public int Count
        {
            get
            {
                return _col.Count;
            }
        }

        /// <summary>
        /// The indexer is read-only, so items change only through Add and Remove.
        /// </summary>
        public CoSCBillingAccountCodeInclude this[int i]
        {
            get
            {
                return _col[i];
            }
        }
        #endregion

        #region Collection operations

        /// <summary>
        /// Returns the count after adding, which is the new item's 1-based position.
        /// </summary>
        public int Add(CoSCBillingAccountCodeInclude detail)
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

        public void Dispose()
        {
            _ = _col;
        }

        #endregion

        ~CoSCBillingAccountCodeIncludes()
        {
            Dispose();
        }
    }
}
