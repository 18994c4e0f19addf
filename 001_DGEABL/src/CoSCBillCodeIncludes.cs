/*
 * Keeps CoSCBillCodeInclude entries in a CoCollection created on first use, with a count, indexed
 * read, add, removal by index and clear.
 */
using System.Data.SqlTypes;
using System.Runtime.InteropServices;
using System.Security.Claims;
using DG.DB;
using DG.Utils;

namespace DG.EA.BL
{
    [ProgId("CoSCBillCodeIncludes_NET.CoSCBillCodeIncludes")]
    public class CoSCBillCodeIncludes
    {
        //----------------------------------------------------------
        // A collection of CoSCBillCodeInclude instances
        //----------------------------------------------------------
        private const string ME_NAME = "CoSCBillCodeIncludes";

        private CoCollection<CoSCBillCodeInclude> _m_col;  //'{F5B8AACB-19FC-4ECA-B534-3D5A0B4D3C0E}'

        /// <summary>
        /// The ternary assigns a new collection when the field is null, so callers never reach a
        /// null collection, even after the setter is given null.
        /// </summary>
        private CoCollection<CoSCBillCodeInclude> _col { get { return (this._m_col == null) ? this._m_col = new CoCollection<CoSCBillCodeInclude>() : this._m_col; } set { this._m_col = value; } }

        public int Count { get { return _col.Count; } }

        //'{B107F37C-C7FD-42E4-909F-1495216D9D9A}'
        public CoSCBillCodeInclude Item(byte vIndex)
        {
            // The index is a byte, so only positions 0 to 255 can be read through this method.
            return _col[vIndex];
        }

        public int Add(CoSCBillCodeInclude inc)
        {
            // Returns the count after the add, which is the new entry's 1-based position.
            _col.Add(inc);
            return _col.Count;
        }

        /// <summary>
        /// Removal takes a byte position as well, so it is limited to the same range as Item.
        /// </summary>
        public void Remove(byte vIndex)
        {
            _col.Remove(vIndex);
        }

        public void Clear()
        {
            _col.Clear();
        }

        public void Dispose()
        {
            CoCollection<CoSCBillCodeInclude> _Oblivion;
            _Oblivion = _col;
        }

        public CoSCBillCodeIncludes()
        {

        }

        ~CoSCBillCodeIncludes()
        {
            Dispose();
        }
    }
}
