/*
 * Wraps a CoCollection of CoICRequestDetail objects, creating it on first use, and exposes count,
 * indexed read, add, remove and clear.
 */
namespace DG.EA.BL
{
    [System.Runtime.InteropServices.ProgId("CoICRequestDetails_NET.CoICRequestDetails")]
    public class CoICRequestDetails
    {
        private DG.Utils.CoCollection<CoICRequestDetail> _m_col;
        /// <summary>
        /// Lazy creation means a new instance reads as empty rather than null, and every member
        /// goes through this property.
        /// </summary>
        private DG.Utils.CoCollection<CoICRequestDetail> _col
        {
            get
            {
                if (_m_col == null)
                    _m_col = new DG.Utils.CoCollection<CoICRequestDetail>();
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

        public CoICRequestDetail this[int i]
        {
            get
            {
                return _col[i];
            }
        }

        /// <summary>
        /// Returns the count after adding, for example 3 when two details were already present.
        /// </summary>
        public int Add(CoICRequestDetail Detail)
        {
            _col.Add(Detail);
            return _col.Count;
        }

        public void Remove(int lIndex)
        {
            _col.Remove(lIndex);
        }

        public void Clear()
        {
            _col.Clear();
        }
    }
}
