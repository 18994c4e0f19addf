/*
 * Keeps a list of invoice category objects in a CoCollection that is only created on first use, so
 * a new instance holds nothing until something is added.
 */
namespace DG.EA.BL
{
    using System.Runtime.InteropServices;

    [ProgId("CoARInvoiceCategories_NET.CoARInvoiceCategories")]
    public class CoARInvoiceCategories
    {
        private DG.Utils.CoCollection<DG.EA.BL.CoARInvoiceCategory> _m_col;
        /// <summary>
        /// Every member goes through this property, so the backing collection is never null when
        /// read; assigning null just makes the next access start a new, empty one.
        /// </summary>
        private DG.Utils.CoCollection<DG.EA.BL.CoARInvoiceCategory> _col
        {
            get
            {
                if (this._m_col == null)
                {
                    this._m_col = new DG.Utils.CoCollection<DG.EA.BL.CoARInvoiceCategory>();
                }
                return this._m_col;
            }
            set
            {
                this._m_col = value;
            }
        }

        /// <summary>
        /// Returns Count after the add, e.g. 3 when the list already held two items.
        /// </summary>
        public int Add(DG.EA.BL.CoARInvoiceCategory Detail)
        {
            this._col.Add(Detail);
            return this._col.Count;
        }

        public void Clear()
        {
            this._col.Clear();
        }

        /// <summary>
        /// Returns a new category that is not in the list; pass it to Add to put it there.
        /// </summary>
        public DG.EA.BL.CoARInvoiceCategory Create()
        {
            return new DG.EA.BL.CoARInvoiceCategory();
        }

        public void Remove(int iIndex)
        {
            this._col.Remove(iIndex);
        }

        public void Remove(string sIndex)
        {
            this._col.Remove(sIndex);
        }

        public int Count
        {
            get
            {
                return this._col.Count;
            }
        }

        public DG.EA.BL.CoARInvoiceCategory this[int i]
        {
            get
            {
                return this._col[i];
            }
        }
    }
}
