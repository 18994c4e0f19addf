/*
 * Wraps a CoCollection of billing distribution objects, creating it on first access so no member
 * meets a null collection. It exposes a count, index access, add, remove by key or by index, and
 * clear.
 */
using System.Collections.Generic;
using DG.DB;
using DG.Exceptions;
using DG.Utils;
using DG.Environment;

namespace DG.EA.BL
{
	[System.Runtime.InteropServices.ProgId("CoSCBillingDistributions_NET.CoSCBillingDistributions")]
	public class CoSCBillingDistributionList
    {        
        private CoCollection<CoSCBillingDistribution> _m_col;

        private const string ME_NAME = "CoSCBillingDistributions";

        private CoCollection<CoSCBillingDistribution> _col
        {
            get
            {
                if (_m_col == null)
                {
                    _m_col = new CoCollection<CoSCBillingDistribution>();
                }
                return _m_col;
            }
            set
            {
                _m_col = value;
            }
        }
        
        #region "Count"
        public int Count
        {
            get
            {
                return _col.Count;
            }
        }
        #endregion
        #region "Item"
        public CoSCBillingDistribution this[int i]
        {
            get
            {
                return _col[i];
            }
        }
        #endregion
        #region "Add"
        /// <summary>
        /// Returns the count after adding, so it gives 3 when two items were already present.
        /// </summary>
        public int Add(CoSCBillingDistribution detail)
        {
            _col.Add(detail);
            return _col.Count;
        }
        #endregion
        #region "Remove"
        public void Remove(string k)
        {
            _col.Remove(k);
        }
        public void Remove(int i)
        {
            _col.Remove(i);
        }
        #endregion
        #region "Clear"
        public void Clear()
        {
            _col.Clear();
        }
        #endregion
    }
}
