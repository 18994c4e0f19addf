/*
 * Keeps reports in a CoCollection created on first use, with count, add and indexed read; there is
 * no remove or clear.
 */
using DG.Utils;

namespace DG.EA.BL
{
    [System.Runtime.InteropServices.ProgIdAttribute("CoSCReports_NET.CoSCReports")]
    public class CoSCReports
    {
        private const string ME_NAME = "CoSCReports";

        private CoCollection<CoSCReport> _m_col = null;
        private CoCollection<CoSCReport> _col
        {
            get
            {
                if ((_m_col == null)) { _m_col = new CoCollection<CoSCReport>(); }
                return _m_col;
            }
            set
            {
                _m_col = value;
            }
        }

        public int Count { get { return _col.Count; } }

        public int Add(CoSCReport entry)
        {
            _col.Add(entry);
            return _col.Count;
        }

        /// <summary>
        /// The new report is not added to the collection; pass it to Add to keep it.
        /// </summary>
        public CoSCReport Create()
        {
            return new CoSCReport();
        }

        public CoSCReport this[int i]
        {
            get
            {
                return _col[i];
            }
        }
    }
}
