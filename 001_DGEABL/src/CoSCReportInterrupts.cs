/*
 * Keeps interrupt entries in a CoCollection that is created on first use, and offers count,
 * indexed read, add, remove by key or position, and clear.
 */
using DG.DB;
using DG.Utils.Obsolete.Conversion;
using DG.Utils;

namespace DG.EA.BL
{
    [System.Runtime.InteropServices.ProgIdAttribute("CoSCReportInterrupts_NET.CoSCReportInterrupts")]
    public class CoSCReportInterrupts
    {
        private CoCollection<CoSCReportInterrupt> _m_col = null;
        /// <summary>
        /// The getter creates the collection when it is first read, so Count on a new instance
        /// returns 0 rather than failing on null.
        /// </summary>
        private CoCollection<CoSCReportInterrupt> _col
        {
            get
            {
                if ((_m_col == null)) { _m_col = new CoCollection<CoSCReportInterrupt>(); }
                return _m_col;
            }
            set
            {
                _m_col = value;
            }
        }

        public int Count { get { return _col.Count; } }

        public CoSCReportInterrupt this[int i]
        {
            get
            {
                return _col[i];
            }
        }

        /// <summary>
        /// Returns the count after the add, for example 3 when the list already held two entries.
        /// </summary>
        public int Add(CoSCReportInterrupt detail)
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
    }
}
