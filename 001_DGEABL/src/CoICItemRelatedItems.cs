/*
 * Loads an item's related-item rows from a query the caller supplies into a CoCollection, one
 * CoICItemRelatedItem for each record, and exposes them by position through Add, Remove and Clear.
 * The finalizer and the lower-case dispose both just clear the list.
 */
using DG.Utils;

namespace DG.EA.BL
{
    [System.Runtime.InteropServices.ProgId("CoICItemRelatedItems_NET.CoICItemRelatedItems")]
    public class CoICItemRelatedItems
    {
        #region "Variables"

        private const string ME_NAME = "CoICItemRelatedItems";

        #endregion
        #region "Properties"

        private CoCollection<CoICItemRelatedItem> _col = new CoCollection<CoICItemRelatedItem>();

        #endregion
        #region "Methods"

        public void Load(string strQuery)
        {
            DG.DB.Results rs = null;
            CoICItemRelatedItem detail = null;

            // Load replaces the list with a new instance instead of clearing it, so an empty query
            // or a failed query call leaves the collection empty. strQuery must not be null.
            _col = new CoCollection<CoICItemRelatedItem>();
            if (strQuery.Length > 0)
            {
                if (DG.DB.Connection.GetResults(strQuery, out rs))
                {
                    while (rs.HasMoreRecords())
                    {
                        detail = new CoICItemRelatedItem();
                        detail.Load(rs);
                        _col.Add(detail);
                        detail = null;
                        rs.MoveNext();
                    }
                }
                DG.DB.Connection.CloseResults(rs);
            }
        }

        public int Count { get { return _col.Count; } }

        public CoICItemRelatedItem this[int i] { get { return _col[i]; } }

        /// <summary>
        /// Returns the count after adding, e.g. 1 for the first item.
        /// </summary>
        public int Add(CoICItemRelatedItem Detail)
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

        public CoICItemRelatedItem Create()
        {
            return new CoICItemRelatedItem();
        }

        ~CoICItemRelatedItems()
        {
            dispose();
        }

        public void dispose()
        {
            Clear();
        }
        #endregion
    }
}
