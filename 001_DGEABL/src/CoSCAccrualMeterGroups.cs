/*
 * Wraps a CoCollection of accrual meter groups behind the ICoCollection and IListRemovableObject
 * contracts. Count, unkeyed add, removal by key or index, clear and indexed reads are all passed
 * straight to that inner collection. The inner collection is created the first time it is touched.
 * Keyed adding and key changes throw NotImplementedException, so callers must use the
 * single-argument Add.
 */
using DG.DB;
using DG.Exceptions;
using DG.Resources;
using DG.Utils;
using System;

namespace DG.EA.BL
{
    [System.Runtime.InteropServices.ProgId("CoSCAccrualMeterGroups_NET.CoSCAccrualMeterGroups")]
    public class CoSCAccrualMeterGroups : ICoCollection<CoSCAccrualMeterGroup>, IListRemovableObject
    {
        #region Private variables

        private CoCollection<CoSCAccrualMeterGroup> _m_col = null;

        #endregion

        #region Private properties

        /// <summary>
        /// Every member reaches the inner collection through this getter, which creates it when
        /// _m_col is null, so no member ever reads a null collection.
        /// </summary>
        private CoCollection<CoSCAccrualMeterGroup> _col
        {
            get
            {
                if (_m_col == null)
                {
                    _m_col = new CoCollection<CoSCAccrualMeterGroup>();
                }
                return _m_col;
            }

            set
            {
                _m_col = value;
            }
        }

        #endregion

        #region Public properties

        public int Count
        {
            get { return _col.Count; }
        }

        #endregion

        #region Public methods

        public int Add(CoSCAccrualMeterGroup obj, string str)
        {
            throw new NotImplementedException("Add with key not implemented.");
        }

        public void ChangeKey(string str1, string str2)
        {
            throw new NotImplementedException("Change key not implemented.");
        }

        public int Add(CoSCAccrualMeterGroup detail)
        {
            _col.Add(detail);
            // Returns the count after adding, for example 3 when two groups were already held.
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

        public CoSCAccrualMeterGroup this[int i]
        {
            get
            {
                return _col[i];
            }
        }

        #endregion
    }
}
