/*
 * Loads meter sources from MT_MeterSources_List into a collection and saves them as a group.
 * LoadSources fills each CoMTMeterSource from the shared result set one row at a time. On any
 * exception it closes the results and then rethrows through ReissuedException. The list is never
 * cleared, so repeated loads append. GetItem, SetItem, Add, Remove and Count all act on the one
 * collection created with the object.
 */
using System;
using DG.DB;
using DG.Utils;
using DG.Exceptions;
using DG.Resources;
using DG.DB.Utils;

namespace DG.EA.BL
{
    /// <summary>
    /// Provides the class for the collection of MeterSource entries.
    /// </summary>
    [System.Runtime.InteropServices.ProgId("CoMTMeterSources_NET.CoMTMeterSources")]
    public class CoMTMeterSources
    {
        private const string ME_NAME = "CoMTMeterSources";

        private DG.Utils.CoCollection<CoMTMeterSource> _oMeterSourceList = new DG.Utils.CoCollection<CoMTMeterSource>();

        /// <summary>
        /// bActiveOnly goes straight to the procedure; the parameterless overload passes false, so
        /// it asks for inactive sources too. Returns true whenever no exception escapes, including
        /// when the query does not run.
        /// </summary>
        public bool LoadSources(bool bActiveOnly)
        {
            Results modResults = null;

            Command modCommand;
            CoMTMeterSource source;

            try
            {
                modCommand = new Command();
                modCommand.SetProcedure("MT_MeterSources_List", 1);
                modCommand.AddBool("@vb_ActiveOnly", bActiveOnly);
                if (Connection.ExecuteCommandWithRs(modCommand, out modResults))  // Use the stored procedure
                {
                    while (modResults.HasMoreRecords())
                    {
                        source = new CoMTMeterSource();
                        if (source.Load(modResults.FieldValueInt("MeterSourceID"), modResults))
                        {
                            this.Add(source); // call add method to update count
                        }
                        source = null;
                        modResults.MoveNext();
                    }
                }

                Connection.CloseResults(modResults);
                modResults = null;
            }

            catch (Exception ex)
            {
                Connection.CloseResults(modResults);
                modResults = null;
                throw Exceptions.Utils.ReissuedException(ex);
            }

            return true;
        }

        public bool LoadSources()
        {
            return this.LoadSources(false);
        }

        public bool Save()
        {
            // Each source chooses insert or update from its own ID. The keys returned are
            // discarded, and the result is always true unless a save throws.
            for (int i = 0; i < Count; i++)
                _oMeterSourceList[i].Save();

            return true;
        }
        public CoMTMeterSource GetItem(int lIndex)
        {
            return _oMeterSourceList[lIndex];
        }
        public void SetItem(int lIndex, CoMTMeterSource oMS)
        {
            _oMeterSourceList[lIndex] = oMS;
        }
        public void Add(CoMTMeterSource oMS)
        {
            _oMeterSourceList.Add(oMS);
        }
        public void Remove(int lIndex)
        {
            _oMeterSourceList.Remove(lIndex);
        }

        public int Count
        {
            get { return _oMeterSourceList.Count; }
        }
    }
}
