/*
 * Loads the meter reading groups for one piece of equipment from the MT_MeterReadingGroups_List
 * procedure into an in-memory collection, and saves or disposes them as a batch. Load builds each
 * CoMTMeterReadingGroup from the shared result set one row at a time and keeps only the groups
 * whose own Load returns true. Load appends without clearing earlier entries, so calling it twice
 * doubles the list. The indexer, Count, Add and Remove all act on the one collection created in
 * the constructor.
 */
using DG.DB;

namespace DG.EA.BL
{
    /// <summary>
    /// Creates a Meter Reading Groups list object
    /// </summary>
    [System.Runtime.InteropServices.ProgId("CoMTMeterReadingGroups_NET.CoMTMeterReadingGroups")]
    public class CoMTMeterReadingGroups
    {
        private const string ME_NAME = "CoMTMeterReadingGroups";
        private DG.Utils.CoCollection<CoMTMeterReadingGroup> _oMeterReadingGroupList;

        /// <summary>
        /// Loads the meter reading groups.
        /// </summary>
        public bool Load(int lEquipmentID, ref bool bNonOverriddenOnly)
        {
            Command modCommand = null;
            Results modResults = null;
            CoMTMeterReadingGroup meterReadingGroup = null;

            modCommand = new Command();
            modCommand.SetProcedure("MT_MeterReadingGroups_List", 1);

            modCommand.AddID("@vi_EquipmentID", lEquipmentID);

            if (Connection.ExecuteCommandWithRs(modCommand, out modResults)) // Hit the database
            {
                while (modResults.HasMoreRecords())
                {
                    meterReadingGroup = new CoMTMeterReadingGroup();
                    if (meterReadingGroup.Load(modResults.FieldValueInt("MeterReadingGroupID"), modResults, bNonOverriddenOnly))
                    {
                        Add(meterReadingGroup);
                    }
                    meterReadingGroup = null;
                    modResults.MoveNext();
                }
            }

            Connection.CloseResults(modResults);
            modResults = null;

            return true;
        }

        public bool Load(int lEquipmentID)
        {
            bool bTemp = true;
            // Defaults the filter to true, so the short overload passes true to every group.
            return Load(lEquipmentID, ref bTemp);
        }

        public int Save()
        {
            // Saves each group in index order and ignores their results; the return value is
            // always 0.
            for (int i = 0; i < Count; i++)
                this[i].Save();
            return 0;
        }

        public CoMTMeterReadingGroup this[int lIndex]
        {
            get
            {
                return _oMeterReadingGroupList[lIndex];
            }
            set
            {
                _oMeterReadingGroupList[lIndex] = value;
            }
        }
        public int Count
        {
            get
            {
                return _oMeterReadingGroupList.Count;
            }
        }
        public void Add(CoMTMeterReadingGroup oMR)
        {
            _oMeterReadingGroupList.Add(oMR);
        }
        public void Remove(int lIndex)
        {
            _oMeterReadingGroupList.Remove(lIndex);
        }
        #region "Other"
        public void Dispose()
        {
            // dispose of this collection of objects
            if (_oMeterReadingGroupList != null)
            {
                for (int ctr = 0; ctr < _oMeterReadingGroupList.Count; ctr++)
                {
                    _oMeterReadingGroupList[ctr].Dispose();
                }
            }

        }
        public CoMTMeterReadingGroups()
        {
            _oMeterReadingGroupList = new DG.Utils.CoCollection<CoMTMeterReadingGroup>();
        }
        ~CoMTMeterReadingGroups()
        {
        }
        #endregion
    }
}
