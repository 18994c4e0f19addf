/*
 * Wraps a CoCollection of budget details, created lazily so Count, the indexer, Add, Remove and
 * Clear work without setup. Unlike the branch warehouse collection, it tracks no dirty flag.
 */
using System;

using DG.Utils;

namespace DG.EA.BL
{
    [System.Runtime.InteropServices.ProgId("CoGLBudgetDetails_NET.CoGLBudgetDetails")]
    public class CoGLBudgetDetails
    {
        //Declare a private variable to store the collection
        private CoCollection<CoGLBudgetDetail> _m_col;

        /// <summary>
        /// The getter creates the collection on first use, so a new object reports Count 0 instead
        /// of failing.
        /// </summary>
        private CoCollection<CoGLBudgetDetail> _col
        {
            get
            {
                if (_m_col == null)
                {
                    _m_col = new CoCollection<CoGLBudgetDetail>();
                }
                return _m_col;
            }
            set
            {
                _m_col = value;
            }
        }

        public Int32 Count
        {
            get
            {
                return _col.Count;
            }
        }

        public CoGLBudgetDetail this[int i]
        {
            get
            {
                return _col[i];
            }
        }

        /// <summary>
        /// Returns the count after adding, e.g. 1 for the first detail.
        /// </summary>
        public int Add(CoGLBudgetDetail Detail)
        {
            _col.Add(Detail);
            return _col.Count;
        }

        public void Remove(Int32 vIndex)
        {
            _col.Remove(vIndex);
        }

        public void Clear()
        {
            _col.Clear();
        }

        public CoGLBudgetDetails()
        {

        }
    }
}
