/*
 * Exposes a list of CoSCBillingEquipment items through the ICoCollection and IListRemovableObject
 * interfaces by passing count, indexing, adding, removal and clearing straight to a backing
 * CoCollection that is created on first use.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using DG.Utils;

namespace DG.EA.BL
{
    [ProgId("CoSCBillingEquipments_NET.CoSCBillingEquipments")]
    public class CoSCBillingEquipments : ICoCollection<CoSCBillingEquipment>, IListRemovableObject
    {
        private CoCollection<CoSCBillingEquipment> _m_col;
        /// <summary>
        /// The backing collection is created on first read, so members never see null; assigning
        /// null makes the next read start a new empty collection.
        /// </summary>
        private CoCollection<CoSCBillingEquipment> _col
        {
            get
            {
                if (_m_col == null)
                {
                    _m_col = new CoCollection<CoSCBillingEquipment>();
                }
                return _m_col;
            }
            set { _m_col = value; }
        }

        public int Count { get { return _col.Count; } }

        public CoSCBillingEquipment this[int i]
        {
            get { return _col[i]; }
        }

        /// <summary>
        /// Returns the count after adding, e.g. 3 when two items were already held.
        /// </summary>
        public int Add(CoSCBillingEquipment detail)
        {
            _col.Add(detail);
            return _col.Count;
        }

        public int Add(CoSCBillingEquipment obj, string str)
        {
            throw new NotImplementedException("Add with key not implemented.");
        }

        public void ChangeKey(string str1, string str2)
        {
            throw new NotImplementedException("Change key not implemented.");
        }

        /// <summary>
        /// Removal by key or by index is passed to the backing collection, so a missing key or
        /// out-of-range index is handled there.
        /// </summary>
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
    }
}
