/*
 * Keeps a list of recurring voucher detail lines behind a collection created on first use, so a
 * new instance needs no setup before Count, indexing, Add, Remove or Clear; Add returns the count
 * after adding.
 */
using System.Runtime.InteropServices;

using DG.Resources;

using DG.DB;
using DG.DB.Utils;
using static DG.DB.Utils.Core;

using DG.Exceptions;

using DG.Utils;

namespace DG.EA.BL
{
    [ProgId("CoAPVoucherDetails_NET.CoAPVoucherRecurringDetails")]
    public class CoAPVoucherRecurringDetails
    {
        private CoCollection<CoAPVoucherRecurringDetail> _m_col;
        
        public int Count => _col.Count;
        /// <summary>
        /// Assigning null here makes the next read create a fresh empty collection.
        /// </summary>
        CoCollection<CoAPVoucherRecurringDetail> _col
        {
            get
            {
                if (_m_col == null)
                {
                    _m_col = new CoCollection<CoAPVoucherRecurringDetail>();
                }
                return _m_col;
            }
            set
            {
                _m_col = value;
            }
        }

        public CoAPVoucherRecurringDetail this[int i] => _col[i];

        public int Add(CoAPVoucherRecurringDetail detail)
        {
            _col.Add(detail);
            return _col.Count;
        }
        public void Remove(int vIndex)
        {
            _col.Remove(vIndex);
        }
        public void Clear()
        {
            _col.Clear();
        }
    }
}
