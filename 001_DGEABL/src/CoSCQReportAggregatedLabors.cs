/*
 * Keeps an ordered list of aggregated labor entries behind Add, Remove, Clear, Count and an
 * indexer.
 */
using DG.Utils;

namespace DG.EA.BL
{
    public class CoSCQReportAggregatedLabors
    {
        /// <summary>
        /// Assigned only through _col, which fills it on first read.
        /// </summary>
        private CoCollection<CoSCQReportAggregatedLabor> _m_col;

        /// <summary>
        /// Creates the backing collection on first use, so no member ever sees a null list.
        /// </summary>
        private CoCollection<CoSCQReportAggregatedLabor> _col
        {
            get
            {
                if (null == _m_col)
                {
                    _m_col = new CoCollection<CoSCQReportAggregatedLabor>();
                }
                return _m_col;
            }
            set { _m_col = value; }
        }

        public int Count
        {
            get { return _col.Count; }
        }

        public CoSCQReportAggregatedLabor this[int i]
        {
            get { return _col[i]; }
        }

        public int Add(CoSCQReportAggregatedLabor Detail)
        {
            _col.Add(Detail);
            return _col.Count;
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
