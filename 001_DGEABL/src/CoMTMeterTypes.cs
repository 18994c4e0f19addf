/*
 * Loads meter types from MT_MeterTypes_List into a collection and saves them as a group. LoadTypes
 * builds each CoMTMeterType from the shared result set one row at a time. On any exception it
 * closes the results before rethrowing through ReissuedException. Nothing clears the list first,
 * so loading twice appends a second copy. The item accessors and Count all work on the one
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
    /// Provides the class for the collection of MeterType entries.
    /// </summary>
    [System.Runtime.InteropServices.ProgId("CoMTMeterTypes_NET.CoMTMeterTypes")]
    public class CoMTMeterTypes
    {
        private const string ME_NAME = "CoMTMeterTypes";

        private DG.Utils.CoCollection<CoMTMeterType> _oMeterTypeList = new DG.Utils.CoCollection<CoMTMeterType>();

        /// <summary>
        /// Returns true whenever no exception escapes, even if the procedure did not run. The
        /// parameterless overload passes false, so it asks for inactive types too.
        /// </summary>
        public bool LoadTypes(bool bActiveOnly)
        {
            Results modResults = null;

            Command modCommand;
            CoMTMeterType type;

            try
            {
                modCommand = new Command();
                modCommand.SetProcedure("MT_MeterTypes_List", 1);
                modCommand.AddBool("@vb_ActiveOnly", bActiveOnly);
                if (Connection.ExecuteCommandWithRs(modCommand, out modResults)) // Use the stored procedure
                {
                    while (modResults.HasMoreRecords())
                    {
                        type = new CoMTMeterType();
                        if (type.Load(modResults.FieldValueInt("MeterTypeID"), modResults))
                        {
                            this.Add(type); // call add method to update count
                        }
                        type = null;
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
                throw DG.Exceptions.Utils.ReissuedException(ex);
            }

            return true;
        }

        public bool LoadTypes()
        {
            return this.LoadTypes(false);
        }

        public bool Save()
        {
            bool success = false;

            // Each type inserts or updates by its own ID and the returned keys are ignored.
            // success becomes true once the loop ends, so an exception is the only failure signal.
            for (int i = 0; i < Count; i++)
                _oMeterTypeList[i].Save();
            success = true;
            return success;
        }

        public CoMTMeterType GetItem(int lIndex)
        {
            return _oMeterTypeList[lIndex];
        }
        public void SetItem(int lIndex, CoMTMeterType oMT)
        {
            _oMeterTypeList[lIndex] = oMT;
        }
        public void Add(CoMTMeterType oMT)
        {
            _oMeterTypeList.Add(oMT);
        }
        public void Remove(int lIndex)
        {
            _oMeterTypeList.Remove(lIndex);
        }

        public int Count
        {
            get { return _oMeterTypeList.Count; }
        }
    }
}
