/*
 * Holds the per-activity labor rate overrides of a bill code in a CoCollection that is created on
 * first use. CoSCBillCode.Load adds to it, and GetLaborRates reads it by position from 0 to Count
 * - 1.
 */
using System.Runtime.InteropServices;
using System.Security.Claims;
using DG.DB;
using DG.Utils;

namespace DG.EA.BL
{
    [ProgId("CoSCBillCodeActivities_NET.CoSCBillCodeActivities")]
    public class CoSCBillCodeActivities
    {
        //----------------------------------------------------------
        // A collection of CoSCBillCodeActivity instances
        //----------------------------------------------------------
        private const string ME_NAME = "CoSCBillCodeActivities";

        private CoCollection<CoSCBillCodeActivity> _m_col;  //'{19BA157A-C0FC-44A1-99C3-51ADB63EA4CC}'

        /// <summary>
        /// Creates the collection on first access, so members work on a new instance from the start
        /// and again after the setter is given null.
        /// </summary>
        private CoCollection<CoSCBillCodeActivity> _col {
            get
            {
                if (this._m_col == null)
                {
                    this._m_col = new CoCollection<CoSCBillCodeActivity>();
                }
                return this._m_col;
            }

            set { this._m_col = value; }
        }

        public int Count
        {
            get { return _col.Count; }
        }

        public CoSCBillCodeActivity this[int i] => _col[i];

        /// <summary>
        /// Returns the count after the add, which is the new item's 1-based position.
        /// </summary>
        public int Add(CoSCBillCodeActivity inc)
        {
            _col.Add(inc);
            return _col.Count;
        }

        public void Remove(string k)
        {
            _col.Remove(k);
        }

        public void Remove(int i)
        {
            _col.Remove(i);
        }

        public void Clear()
        {
            _col.Clear();
        }

        public void Dispose()
        {
            CoCollection<CoSCBillCodeActivity> _Oblivion;
            _Oblivion = _col;
        }

        public CoSCBillCodeActivities()
        {

        }

        ~CoSCBillCodeActivities()
        {
            Dispose();
        }
    }
}
