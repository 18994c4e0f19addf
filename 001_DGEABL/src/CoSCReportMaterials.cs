/*
 * Keeps material lines in a CoCollection created on first use, with count, add, clear, read by
 * byte index and remove by int index.
 */
using DG.Utils;

namespace DG.EA.BL
{
    [System.Runtime.InteropServices.ProgIdAttribute("CoSCReportMaterials_NET.CoSCReportMaterials")]
    public class CoSCReportMaterials
    {
        private const string ME_NAME = "CoSCReportMaterials";

        private CoCollection<CoSCReportMaterial> _m_col = null;
        private CoCollection<CoSCReportMaterial> _col
        {
            get
            {
                if ((_m_col == null)) { _m_col = new CoCollection<CoSCReportMaterial>(); }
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
        /// The index is a byte, so only positions 0 to 255 can be read here, while Remove accepts
        /// any int.
        /// </summary>
        public CoSCReportMaterial Item(byte vIndex)
        {
            return _col[vIndex];
        }

        /// <summary>
        /// Returns the count after the add, for example 1 for the first entry.
        /// </summary>
        public int Add(CoSCReportMaterial entry)
        {
            _col.Add(entry);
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
