/*
 * Sums currency amounts per string key, so callers can total amounts by key and then read each key
 * and its total by index. The keyed collection is created on first use. Append either adds to an
 * existing key's total or starts a new entry with the given amount.
 */
using DG;
using DG.DB;
using DG.Utils;
using System.Runtime.InteropServices;

namespace DG.EA.BL
{
    [ProgId("CoAggregatorCurrency_NET.CoAggregatorCurrency")]
    public class CoAggregatorCurrency
    {
        public class KeyAmountStorage : ICoCollectable
        {
            public string Key { get; set; }
            public currency Amount { get; set; }
        }
        private CoCollection<KeyAmountStorage> _m_col;

        private CoCollection<KeyAmountStorage> _col
        {
            get {
                if (_m_col == null)
                {
                    _m_col = new CoCollection<KeyAmountStorage>();
                    _m_col.EnableKeyedAccess();
                }
                return _m_col;
            }
            set { _m_col = value; }
        }

        public void Clear()
        {
            _col.Clear();
        }

        /// <summary>
        /// Any exception raised in the try, including a missing key, is treated as "new key". The
        /// stored amount is then just cAmount; for example, appending 5 and then 3 under "A" gives
        /// a total of 8 for "A".
        /// </summary>
        public void Append(string strKey, currency cAmount)
        {
            KeyAmountStorage ksa = new KeyAmountStorage();
            try
            {
                ksa = _col.get_ItemByKey(strKey);
                ksa.Amount += cAmount;

                _col.Remove(strKey);
                _col.Add(ksa,strKey);
            }
            catch // no item exists with that key 
            {
                ksa.Amount = cAmount;
                ksa.Key = strKey;
                _col.Add(ksa, strKey);
            }
        }

        public currency ItemAmount(int lIndex)
        {
            return _col[lIndex].Amount;
        }

        public string ItemKey(int lIndex)
        {
            return _col[lIndex].Key;
        }

        public int Count()
        {
            return _col.Count;
        }
    }
}
