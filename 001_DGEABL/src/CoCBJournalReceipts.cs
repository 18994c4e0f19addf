/*
 * Wraps a collection of CoCBJournalReceipt items that is created on demand. It exposes count,
 * indexed read, add, remove by index and clear.
 */
namespace DG.EA.BL
{
    [System.Runtime.InteropServices.ProgId("CoCBJournalReceipts_NET.CoCBJournalReceipts")]
    public class CoCBJournalReceipts
    {
        private Utils.CoCollection<CoCBJournalReceipt> _m_col;

        /// <summary>
        /// Creates the collection on first read, so every member works on a new instance without a
        /// null check.
        /// </summary>
        private Utils.CoCollection<CoCBJournalReceipt> _col
        {
            get
            {
                if (_m_col == null)
                    _m_col = new Utils.CoCollection<CoCBJournalReceipt>();
                return _m_col;
            }
            set { _m_col = value; }
        }

        public int Count
        {
            get { return _col.Count; }
        }
        public CoCBJournalReceipt this[int i]
        {
            get { return (CoCBJournalReceipt)_col[i]; }
        }

        public CoCBJournalReceipts() { }

        /// <summary>
        /// Returns the count after adding, e.g. 3 when the collection held 2.
        /// </summary>
        public int Add(CoCBJournalReceipt detail)
        {
            _col.Add(detail);
            return _col.Count;
        }

        public void Remove(int iIndex)
        {
            _col.Remove(iIndex);
        }

        public void Clear()
        {
            _col.Clear();
        }
    }
}
