/*
 * Holds the detail lines of a receivable invoice in a List created on first access, and also
 * exposes them through IBaseDetails as the base detail type so shared code can walk them.
 */
namespace DG.EA.BL
{
    using DG.DB;
    using DG.DB.Utils;
    using System.Collections.Generic;
    using System.Runtime.InteropServices;

    [ProgId("CoARInvoiceDetails_NET.CoARInvoiceDetails")]
    public class CoARInvoiceDetails : IBaseDetails
    {
        private List<CoARInvoiceDetail> _col;

        public List<CoARInvoiceDetail> Col
        {
            get
            {
                if (this._col == null)
                {
                    this._col = new List<CoARInvoiceDetail>();
                }
                return this._col;
            }
            internal set
            {
                this._col = value;
            }
        }

        /// <summary>
        /// Returns Count after the add, which for this zero-based list is the new item's index plus
        /// one.
        /// </summary>
        public int Add(CoARInvoiceDetail detail)
        {
            this.Col.Add(detail);
            return this.Col.Count;
        }

        public void Clear()
        {
            this.Col.Clear();
        }

        public void Remove(int iIndex)
        {
            // RemoveAt shifts later items down one place; an index outside 0 to Count - 1 throws
            // ArgumentOutOfRangeException.
            this.Col.RemoveAt(iIndex);
        }

        public int Count
        {
            get
            {
                return this.Col.Count;
            }
        }

        public CoARInvoiceDetail this[int i]
        {
            get
            {
                return this.Col[i];
            }
        }

        CoItemDetailBase IBaseDetails.this[int i]
        {
            get
            {
                return this[i];
            }
        }
    }
}
