/*
 * Wraps a lazily created CoCollection of build detail lines, exposing count, indexed read, add,
 * remove by index or key, and clear. CoSCEquipmentBuild reads it by index from 0 to Count - 1 in
 * Save and LoadTrackingEquipments.
 */
using DG.Utils;

namespace DG.EA.BL
{
    /// <summary>
    /// Collection of equipment build details
    /// </summary>
     [System.Runtime.InteropServices.ProgId("CoSCEquipmentBuildDetails_NET.CoSCEquipmentBuildDetails")]
    public class CoSCEquipmentBuildDetails 
    {


        #region  "    Common    "

        private CoCollection<CoSCEquipmentBuildDetail> _m_col;

        /// <summary>
        /// Created on first access so every member works on a new object without setup.
        /// </summary>
        private CoCollection<CoSCEquipmentBuildDetail> _col
        {
            get
            {
                if (null == _m_col)
                {
                    _m_col = new CoCollection<CoSCEquipmentBuildDetail>();
                }
                return _m_col;
            }
            set
            {
                _m_col = value;
            }
        }

        #endregion // local stuff


        #region "     Properties    "

        public int Count => _col.Count;

        public CoSCEquipmentBuildDetail this[int i] => _col.Item(i);
        #endregion // Properties

        #region "     Methods: Public    "

        /// <summary>
        /// Returns the count after adding the detail.
        /// </summary>
        public int Add(CoSCEquipmentBuildDetail detail)
        {
            _col.Add(detail);
            return _col.Count;
        }

        public void Remove(int i)
        {
            _col.Remove(i);
        }

        public void Remove(string k)
        {
            _col.Remove(k);
        }

        public void Clear()
        {
            _col.Clear();
        }
        
        #endregion // Methods
    }
}
