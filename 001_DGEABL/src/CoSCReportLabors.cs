/*
 * Keeps labor lines in a CoCollection that is created on first use, with count, add, clear, and
 * read or remove by a byte index.
 */
using DG.DB;
using DG.Utils.Obsolete.Conversion;
using DG.Utils;

namespace DG.EA.BL
{
    [System.Runtime.InteropServices.ProgIdAttribute("CoSCReportLabors_NET.CoSCReportLabors")]
    public class CoSCReportLabors
    {
        private CoCollection<CoSCReportLabor> _m_col = null;
        private CoCollection<CoSCReportLabor> _col
        {
            get
            {
                if ((_m_col == null)) { _m_col = new CoCollection<CoSCReportLabor>(); }
                return _m_col;
            }
            set
            {
                _m_col = value;
            }
        }

        public int Count { get { return _col.Count; } }

        /// <summary>
        /// The index is a byte, so only positions 0 to 255 can be reached through Item or Remove.
        /// </summary>
        public CoSCReportLabor Item(byte vIndex)
        {
            return _col[vIndex];
        }

        /// <summary>
        /// Returns the count after the add.
        /// </summary>
        public int Add(CoSCReportLabor entry)
        {
            _col.Add(entry);
            return _col.Count;
        }

        public void Remove(byte vIndex)
        {
            _col.Remove(vIndex);
        }

        public void Clear()
        {
            _col.Clear();
        }
    }
}
