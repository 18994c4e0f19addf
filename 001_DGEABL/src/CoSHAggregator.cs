/*
 * Accumulates a double for each integer ID, keyed by the ID's text, and lets callers read the
 * totals back by position. AppendValue adds to an ID's running value and SetValue replaces it.
 * Both create the entry when the lookup or replace throws.
 */
using System.Runtime.InteropServices;

using DG.Utils;

namespace DG.EA.BL
{
    [ProgId("CoSHAggregator_NET.CoSHAggregator")]
    public class CoSHAggregator
    {

        public class Storage : ICoCollectable
        {
            public int ID { get; set; }
            public double Value { get; set; }
        }

        // ------------------------------------------------------------------------------
        // class instance variables 
        // ------------------------------------------------------------------------------

        private CoCollection<Storage> _m_col;

        // ------------------------------------------------------------------------------
        // class properties
        // ------------------------------------------------------------------------------

        private CoCollection<Storage> _col { get { if (_m_col == null) { _m_col = new CoCollection<Storage>(); _m_col.EnableKeyedAccess(); } return _m_col; } set { _m_col = value; } }

        // ------------------------------------------------------------------------------
        // class methods
        // ------------------------------------------------------------------------------
        public void Clear()
        {
            _col.Clear();
        }

        /// <summary>
        /// Reads the entry under the ID's key, adds dblValue, then removes it and adds it again
        /// under the same key. If any of that throws, the catch stores a new entry. For example,
        /// with 2.5 held for ID 5, AppendValue(5, 1.5) leaves 4.0; for an unseen ID 7, it stores
        /// 1.5.
        /// </summary>
        public void AppendValue(int lID, double dblValue)
        {
            Storage oCurrent = new Storage();

            try
            {
                oCurrent = _col.ItemByKey(lID.ToString());
                oCurrent.Value = oCurrent.Value + dblValue;
                _col.Remove(_col.IndexByKey(lID.ToString()));
                _col.Add(oCurrent, lID.ToString());
            }
            catch
            {
                oCurrent.Value = dblValue;
                oCurrent.ID = lID;
                _col.Add(oCurrent, lID.ToString());

            }
        }

        /// <summary>
        /// Same lookup-and-replace path as AppendValue, but the old value is overwritten rather
        /// than added to.
        /// </summary>
        public void SetValue(int lID, double dblValue)
        {
            Storage oCurrent = new Storage();

            try
            {
                oCurrent = _col.ItemByKey(lID.ToString());
                oCurrent.Value = dblValue;
                _col.Remove(_col.IndexByKey(lID.ToString()));
                _col.Add(oCurrent, lID.ToString());
            }
            catch
            {
                oCurrent.Value = dblValue;
                oCurrent.ID = lID;
                _col.Add(oCurrent, lID.ToString());
            }
        }

        /// <summary>
        /// lIndex is a position in the collection, not an ID; ItemID at the same index gives the
        /// matching ID.
        /// </summary>
        public double ItemValue(int lIndex)
        {
            return _col[lIndex].Value;
        }

        public int ItemID(int lIndex)
        {
            return _col[lIndex].ID;
        }

        public int Count()
        {
            return _col.Count;
        }

    }

}
