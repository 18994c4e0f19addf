/*
 * Keeps an ordered list of CoSCQReportMaterial items, plus a second list of removed items that
 * already had a DetailID. An item can point at another item by position through
 * MoveOrderLinkedDetailIndex. Load resolves those positions from stored detail IDs, and MoveToEnd
 * and Remove rewrite them whenever positions shift. CreateClone keeps a snapshot that IsDirty
 * checks against. GetSerialNumberToExcludeString turns the serial numbers of matching items into a
 * comma-separated list of quoted strings.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;
using DG.DB;
using DG.DB.Utils;
using DG.Utils;
using DG.Exceptions;
using DG.Environment;
using DG.EA.BL;

namespace DG.EA.BL
{
    /// <summary>
    /// Exposes the collection to COM under this ProgId.
    /// </summary>
    [ProgId("CoSCQReportMaterials_NET.CoSCQReportMaterials")]
    public class CoSCQReportMaterials
    {
        private const string ME_NAME = "CoSCReportMaterials";
        #region Fields

        CoCollection<CoSCQReportMaterial> _m_col;
        /// <summary>
        /// Snapshot made by CreateClone. IsDirty treats a missing snapshot as dirty, and Dispose
        /// disposes the snapshot.
        /// </summary>
        CoSCQReportMaterials _oClone;
        //keep track of deleted items
        CoCollection<CoSCQReportMaterial> _m_colDeleted;
        #endregion
        #region private utility methods
        /// <summary>
        /// Creates the list on first access, so reads through this property never see null.
        /// </summary>
        private CoCollection<CoSCQReportMaterial> _col
        {
            get
            {
                if (_m_col == null)
                {
                    _m_col = new CoCollection<CoSCQReportMaterial>();
                }
                return _m_col;
            }
            set
            {
                _m_col = value;
            }
        }

        /// <summary>
        /// Created on first access, like _col, and filled only by Remove.
        /// </summary>
        private CoCollection<CoSCQReportMaterial> _colDeleted
        {
            get
            {
                if (_m_colDeleted == null)
                {
                    _m_colDeleted = new CoCollection<CoSCQReportMaterial>();
                }
                return _m_colDeleted;
            }
            set
            {
                _m_colDeleted = value;
            }
        }
        #endregion

        #region Properties
		public int Count
        {
            get { return _col.Count; }
        }

        public int DeletedCount
        {
            get { return _colDeleted.Count; }
        }

		public CoSCQReportMaterial this[int i]
		{
			get { return (CoSCQReportMaterial)_col[i]; }
		}

        public CoSCQReportMaterial DeletedItem(int vIndex)
        {
            return ((CoSCQReportMaterial)_colDeleted[vIndex]);
        }
        #endregion

        #region Methods
        /// <summary>
        /// Appends the item without touching any move-order link. Returns the new count, which is
        /// the item's 1-based position.
        /// </summary>
        public int Add(CoSCQReportMaterial entry)
        {
            _col.Add(entry);
            return _col.Count;
        }

        /// <summary>
        /// Moves item i to the end of the list. A move-order link pointing at position i follows the
        /// item to the end; any link pointing later is lowered by one to follow the shift.
        /// </summary>
        public void MoveToEnd(int i)
        {
            CoSCQReportMaterial oDetail = null;

            oDetail = (CoSCQReportMaterial)_col[i];        //get a copy to be moved
            _col.Remove(i);     //remove it from here
            _col.Add(oDetail);  //and add it to the end
            //now go through the linked items and adjust the index
            for (int lCnt = 0; lCnt < Count; lCnt++)
            {
                // Example with four items, moving index 1 to the end: a link to 1 becomes 3, links
                // to 2 and 3 become 1 and 2, and a link to 0 stays. Only items flagged
                // MoveOrderDetail are adjusted, and that includes the moved item itself.
                if (this[lCnt].MoveOrderDetail && this[lCnt].MoveOrderLinkedDetailIndex != Consts.INDEX_INVALID)
                {
                    if (this[lCnt].MoveOrderLinkedDetailIndex == i)
                    {
                        this[lCnt].MoveOrderLinkedDetailIndex = Count - 1;
                    }
                    else if (this[lCnt].MoveOrderLinkedDetailIndex > i)
                    {
                        this[lCnt].MoveOrderLinkedDetailIndex--;
                    }
                }
            }
        }

        public void Remove(int i)
        {
            // Only items with a DetailID above zero go to the deleted list; unsaved items are
            // simply dropped.
            if (this[i].DetailID > 0)
            {
                _colDeleted.Add(this[i]);
            }

			//reduce the linked detail count
			if (this[i].MoveOrderLinkedDetailIndex != Consts.INDEX_INVALID)
			{
                // This must run before _col.Remove, because the stored index still refers to
                // positions before the removal.
                this[this[i].MoveOrderLinkedDetailIndex].MoveOrderLinkedDetailCount -= 1;
			}
            _col.Remove(i);
            //now go through the linked items and adjust the index
            for (int lCnt = 0; lCnt < Count; lCnt++)
            {
                if (this[lCnt].MoveOrderDetail && this[lCnt].MoveOrderLinkedDetailIndex != Consts.INDEX_INVALID)
                {
                    // Example removing index 2 of five items: a link to 2 becomes INDEX_INVALID, a
                    // link to 4 becomes 3, and links to 0 or 1 stay.
                    if (this[lCnt].MoveOrderLinkedDetailIndex == i)
                    {
                        this[lCnt].MoveOrderLinkedDetailIndex = Consts.INDEX_INVALID;
                    }
                    else if (this[lCnt].MoveOrderLinkedDetailIndex > i)
                    {
                        this[lCnt].MoveOrderLinkedDetailIndex--;
                    }
                }
            }
        }

        public void Clear()
        {
            // Empties only the active list; the deleted list and the snapshot are kept.
            _col.Clear();
        }

        /// <summary>
        /// Returns a new item without adding it to the collection; the caller passes it to Add.
        /// </summary>
        public CoSCQReportMaterial Create()
        {
            CoSCQReportMaterial oRVal = null;
            CoSCQReportMaterial oM = null;

            oM = new CoSCQReportMaterial();
            oRVal = oM;
            oM = null;
            return oRVal;
        }

        /// <summary>
        /// Entry point for other classes in the assembly; it hands the result set to Load.
        /// </summary>
        internal void InitData(Results rs)
        {
            Load(rs);
        }

        private void Load(Results rs)
        {
            CoSCQReportMaterial oMaterial = null;

            // Replaces the active list, so any earlier items are dropped. The deleted list is not
            // reset.
            _col = new CoCollection<CoSCQReportMaterial>();

            while (rs.HasMoreRecords())
            {
                oMaterial = new CoSCQReportMaterial();
                oMaterial.InitData(rs);

                if (oMaterial.MoveOrderDetail && oMaterial.MoveOrderLinkedDetailID != Basic.IDNull)
                {
                    // Only items already loaded are searched, so the link resolves only when the
                    // linked detail comes earlier in rs. Otherwise the index stays as InitData set
                    // it. The first item with a matching DetailID wins.
                    for (int i = 0; i < Count; i++)
                    {
                        if (this[i].DetailID == oMaterial.MoveOrderLinkedDetailID)
                        {
                            oMaterial.MoveOrderLinkedDetailIndex = i;
                            break;
                        }
                    }
                }
                _col.Add(oMaterial);

                oMaterial = null;
                rs.MoveNext();
            }
        }
        #endregion

        #region Destructor
        ~CoSCQReportMaterials()
        {
            // Disposes the items and the snapshot when the garbage collector finalizes this
            // object.
            Dispose();
        }

        #endregion

        #region IDisposable Members

        public void Dispose()
        {
            if (_col != null)
            {
                for (int i = 0; i < _col.Count; i++)
                {
                    (_col[i]).Dispose();
                }
            }

            if (_colDeleted != null)
            {
                for (int i = 0; i < _colDeleted.Count; i++)
                {
                    ((CoSCQReportMaterial)_colDeleted[i]).Dispose();
                }
            }

            if (_oClone != null)
            {
                _oClone.Dispose();
                _oClone = null;
            }
        }

        #endregion
        
        #region Cloneable Members

        internal void CloneOf(CoSCQReportMaterials oMaterials)
        {
            for (int i = 0; i < oMaterials.Count; i++)
            {
                // Appends a clone of each item of oMaterials to this instance's list.
                _col.Add(oMaterials[i].CreateClone());
            }
        }

        public CoSCQReportMaterials CreateClone()
        {
            //clone the base object to get the shared variables
            _oClone = new CoSCQReportMaterials();
            // The returned clone is also kept in _oClone, so disposing this collection also
            // disposes the clone the caller holds.
            _oClone.CloneOf(this);

            return _oClone;
        }

        public bool IsDirty()
        {
            // Without a snapshot, the collection always counts as dirty.
            if (_oClone == null)
                return true;

            if (_col.Count != _oClone.Count)
                return true;

            for (int i = 0; i < _col.Count; i++)
            {
                // Items are not compared with the snapshot's items; each item's own IsDirty
                // decides.
                if (_col[i].IsDirty())
                    return true;
            }

            return false;
        }

        #endregion

        /// <summary>
        /// Builds the list of serial numbers used by other items with the same ItemID. nDetailIndex
        /// is 1-based, matching i + 1, and marks the item to leave out. Example: items 1 and 3 both
        /// have lItemID, with serials A and B; an nDetailIndex of 1 returns only the quoted form of
        /// B.
        /// </summary>
        public string GetSerialNumberToExcludeString(int lItemID, int nDetailIndex)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("");

            if (lItemID == Basic.IDNull)
            {
                return "";
            }

            for (int i = 0; i < _col.Count; i++)
            {
                // Entries whose serial is empty or equal to the question-mark literal are skipped.
                if (_col[i].SerialNumber != "?????????" && _col[i].SerialNumber.Length > 0 && i + 1 != nDetailIndex && lItemID == _col[i].ItemID)
                {
                    sb.Append(Basic.SQLQuotedString(Convert.ToString(_col[i].SerialNumber)) + ",");
                }
            }

            // Drops the trailing comma left by the loop; an empty result stays empty.
            if (sb.ToString().Length > 0)
            {
                // Trim off the last ","
                sb = new StringBuilder(sb.ToString().Substring(0, sb.ToString().Length - 1));
            }

            return sb.ToString();
        }

    }//end of class CoSCQReportMaterials
}
