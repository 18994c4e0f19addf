/*
 * Keeps tax basis rows in a CoCollection created on first access, adding them one at a time and
 * reading or removing them by position.
 */
namespace DG.EA.BL
{
    using DG.DB;
    using DG.DB.Utils;
    using DG.Utils;
    using System.Runtime.InteropServices;

    [ProgId("CoARInvoiceDetailTaxBases_NET.CoARInvoiceDetailTaxBases")]
    public class CoARInvoiceDetailTaxBases
    {
        private CoCollection<CoARInvoiceDetailTaxBase> _m_col;
        private CoCollection<CoARInvoiceDetailTaxBase> _col
        {
            get
            {
                if (this._m_col == null)
                {
                    this._m_col = new CoCollection<CoARInvoiceDetailTaxBase>();
                }
                return this._m_col;
            }
            set
            {
                this._m_col = value;
            }
        }

        public int Add(CoARInvoiceDetailTaxBase detail)
        {
            this._col.Add(detail);
            return this._col.Count;
        }

        public void Clear()
        {
            this._col.Clear();
        }

        /// <summary>
        /// The index is a byte, so only positions 0 to 255 can be addressed; it is widened to int
        /// for the collection.
        /// </summary>
        public void Remove(byte vIndex)
        {
            this._col.Remove((int)vIndex);
        }

        public int Count
        {
            get
            {
                return this._col.Count;
            }
        }

        /// <summary>
        /// Takes the same byte position as Remove and is a plain method rather than an indexer, so
        /// callers use Item(n).
        /// </summary>
        public CoARInvoiceDetailTaxBase Item(byte vIndex)
        {
            return this._col[(int)vIndex];
        }
    }
}
