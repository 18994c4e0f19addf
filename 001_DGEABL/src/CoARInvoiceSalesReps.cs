/*
 * Keeps the sales reps of an invoice in a CoCollection built on first access; Create makes a new
 * rep, which only joins the list when it is passed to Add.
 */
namespace DG.EA.BL
{
    using DG.DB;
    using DG.DB.Utils;
    using DG.Utils;
    using System.Runtime.InteropServices;

    [ProgId("CoARInvoiceSalesReps_NET.CoARInvoiceSalesReps")]
    public class CoARInvoiceSalesReps
    {
        private CoCollection<CoARInvoiceSalesRep> _m_col;
        /// <summary>
        /// Routing all access through this getter keeps the collection from being null when read.
        /// </summary>
        private CoCollection<CoARInvoiceSalesRep> _col
        {
            get
            {
                if (this._m_col == null)
                {
                    this._m_col = new CoCollection<CoARInvoiceSalesRep>();
                }
                return this._m_col;
            }
            set
            {
                this._m_col = value;
            }
        }

        /// <summary>
        /// Returns the count after adding, e.g. 1 for the first rep.
        /// </summary>
        public int Add(CoARInvoiceSalesRep Detail)
        {
            this._col.Add(Detail);
            return this._col.Count;
        }

        public void Clear()
        {
            this._col.Clear();
        }

        public CoARInvoiceSalesRep Create()
        {
            return new CoARInvoiceSalesRep();
        }

        /// <summary>
        /// Removes by integer position as CoCollection interprets it.
        /// </summary>
        public void Remove(int iIndex)
        {
            this._col.Remove(iIndex);
        }

        public int Count
        {
            get
            {
                return this._col.Count;
            }
        }

        public CoARInvoiceSalesRep this[int i]
        {
            get
            {
                return this._col[i];
            }
        }
    }
}
