/*
 * Wraps a collection of CoCBJournalTransfer items that is created on demand. It exposes count,
 * indexed read, add, clear and removal by either an int index or a string key.
 */
using System.Runtime.InteropServices;

namespace DG.EA.BL
{
    [System.Runtime.InteropServices.ProgId("CoCBJournalTransfers_NET.CoCBJournalTransfers")]
    public class CoCBJournalTransfers
    {
        private Utils.CoCollection<CoCBJournalTransfer> _m_col;

        /// <summary>
        /// Creates the collection on first read. The setter replaces it outright.
        /// </summary>
        private Utils.CoCollection<CoCBJournalTransfer> _col
        {
            get
            {
                if (_m_col == null)
                    _m_col = new Utils.CoCollection<CoCBJournalTransfer>();
                return _m_col;
            }
            set { _m_col = value; }
        }

        public int Count
        {
            get { return _col.Count; }
        }
        public CoCBJournalTransfer this[int i]
        {
            get { return (CoCBJournalTransfer)_col[i]; }
        }

        public CoCBJournalTransfers() { }

        /// <summary>
        /// Returns the count after adding, e.g. 1 for the first transfer.
        /// </summary>
        public int Add(CoCBJournalTransfer detail)
        {
            _col.Add(detail);
            return _col.Count;
        }

        public void Remove(int iIndex)
        {
            _col.Remove(iIndex);
        }

        /// <summary>
        /// Passes the string key on to the collection's own Remove, beside the int overload above.
        /// </summary>
        public void Remove(string sIndex)
        {
            _col.Remove(sIndex);
        }

        public void Clear()
        {
            _col.Clear();
        }
    }
}
