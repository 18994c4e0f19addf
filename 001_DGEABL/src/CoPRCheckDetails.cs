using System.Runtime.InteropServices;
using DB = DG.DB;

// Default namespace for EA BL classes. Alias this namespace to "EABL" in the code.
namespace DG.EA.BL
{
    /// <summary>Collection of Payroll Check detail objects</summary>
    [ProgId("CoPRCheckDetails_NET.CoPRCheckDetails")]
    public class CoPRCheckDetails
    {
        private Utils.CoCollection<CoPRCheckDetail> _m_col = null;
        /// <summary>
        /// The collection is created on first use, so Count and Add work on a new instance.
        /// </summary>
        private Utils.CoCollection<CoPRCheckDetail> _col { get { if ((_m_col == null)) _m_col = new Utils.CoCollection<DG.EA.BL.CoPRCheckDetail>(); return _m_col; } set { _m_col = value; } }

        public int Count { get { return _col.Count; } }

        public CoPRCheckDetail this[int i] { get { return _col[i]; } }

        public int Add(CoPRCheckDetail detail)
        {
            _col.Add(detail);
            // Add returns the count after adding, so the first Add returns 1.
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
    }
}
