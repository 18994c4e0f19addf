/*
 * Loads an item's bin-default rows from a query the caller supplies into a private CoCollection
 * and exposes them by position. Load walks the result set, builds and fills one CoICItemBinDefault
 * for each record, then closes the results. Add, Remove and Clear edit the same list, and Dispose
 * and the finalizer both just clear it.
 */
using DG.Utils;

namespace DG.EA.BL
{
    [System.Runtime.InteropServices.ProgId("CoICItemBinDefaults_NET.CoICItemBinDefaults")]
    public class CoICItemBinDefaults
    {
        #region "Variables"

        private const string ME_NAME = "CoICItemBinDefaults";

        #endregion
        #region "Properties"

        private CoCollection<CoICItemBinDefault> _col = new CoCollection<CoICItemBinDefault>();

        #endregion
        #region "Methods"

        /// <summary>
        /// The list is cleared first, so an empty query or a failed query call leaves it empty.
        /// strQuery must not be null, because its Length is read.
        /// </summary>
        public void Load(string strQuery)
        {
            DG.DB.Results rs = null;
            CoICItemBinDefault detail = null;

            _col.Clear();
            if (strQuery.Length > 0)
            {
                if (DG.DB.Connection.GetResults(strQuery, out rs))
                {
                    while (rs.HasMoreRecords())
                    {
                        detail = new CoICItemBinDefault();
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

        public CoICItemBinDefault this[int i] { get { return _col[i]; } }

        /// <summary>
        /// Returns the count after the add, e.g. 3 when two items were already held.
        /// </summary>
        public int Add(CoICItemBinDefault detail)
        {
            _col.Add(detail);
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

        public CoICItemBinDefault Create()
        {
            return new CoICItemBinDefault();
        }

        ~CoICItemBinDefaults()
        {
            Dispose();
        }

        public void Dispose()
        {
            Clear();
        }
        #endregion
    }
}
