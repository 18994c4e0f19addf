/*
 * Wraps a CoCollection of labor entries and exposes count, indexed read, add, removal by key or
 * position, and clear. The inner collection is created on first use.
 */
using System.Collections.Generic;
using DG.Utils;

namespace DG.EA.BL
{
    [System.Runtime.InteropServices.ProgId("CoSCBillingAccountCodeLabors_NET.CoSCBillingAccountCodeLabors")]
    public class CoSCBillingAccountCodeLabors
    {
        CoCollection<CoSCBillingAccountCodeLabor> _m_col;
        const string ME_NAME = "SCBillingAccountCodeLabors";

        /// <summary>
        /// Creating the collection on first access lets Count return 0 on a new instance instead of
        /// failing on null.
        /// </summary>
        CoCollection<CoSCBillingAccountCodeLabor> _col
        {
            get
            {
                if (_m_col == null)
                    _m_col = new CoCollection<CoSCBillingAccountCodeLabor>();

                return _m_col;
            }
            set { _m_col = value; }
        }

        public int Count
        {
            get { return _col.Count; }
        }

        public CoSCBillingAccountCodeLabor this[int i]
        {
            get { return _col[i]; }
        }

        /// <summary>
        /// Returns the count after the add, so the first add on an empty list returns 1.
        /// </summary>
        public int Add(CoSCBillingAccountCodeLabor detail)
        {
            _col.Add(detail);
            return _col.Count;
        }

        /// <summary>
        /// The key and index are passed straight to CoCollection, which decides what happens when
        /// they match no entry.
        /// </summary>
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
            var dummy = _col;
        }

        ~CoSCBillingAccountCodeLabors()
        {
            Dispose();
        }
    }
}
