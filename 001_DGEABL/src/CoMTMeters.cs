/*
 * Keeps the meters of one piece of equipment or one model in a single collection and saves them
 * back after checking that no meter type is repeated. LoadMeters and LoadModelMeters fill the list
 * from MT_Meters_List or MT_ModelMeters_List and make this collection each meter's ParentList.
 * SaveMeter and SaveModelMeter first run a conflict query against the stored meters, then stamp
 * the equipment or model ID on every meter and save it. Read-only properties summarise the list:
 * whether any meter has history, a default flag or PM by clicks, and counts that skip deleted or
 * inactive meters.
 */
using System;
using DG.Utils;
using DG.DB;
using DG.Exceptions;
using DG.Resources;
using System.Text;
using DG.DB.Utils;

namespace DG.EA.BL
{
    /// <summary>
    /// Creates a meters collection object.
    /// </summary>
    [System.Runtime.InteropServices.ProgId("CoMTMeters_NET.CoMTMeters")]
    public class CoMTMeters
    {
        private const string ME_NAME = "CoMTMeters";

        /// <summary>
        /// Created in the constructor; every member below assumes it is not null.
        /// </summary>
        private DG.Utils.CoCollection<CoMTMeter> _oMeterList;

        /// <summary>
        /// Meters are appended to whatever the list already holds, so a second load adds
        /// duplicates. Returns false only when the procedure cannot run; on an exception the result
        /// set is closed and the error is rethrown through ReissuedException.
        /// </summary>
        public bool LoadMeters(int lEquipmentID, bool bActiveOnly)
        {
            bool success = false;
            Results results = null;
            try
            {
                Command modCommand = null;
                CoMTMeter meter = null;

                modCommand = new Command();
                success = false;
                modCommand.SetProcedure("MT_Meters_List", 2);
                modCommand.AddID("@vi_EquipmentID", lEquipmentID);
                modCommand.AddBool("@vb_ActiveOnly", bActiveOnly);
                if (Connection.ExecuteCommandWithRs(modCommand, out results))
                {
                    while (results.HasMoreRecords())
                    {
                        meter = new CoMTMeter();
                        if (meter.LoadMeter(results.FieldValueInt("MeterID"), results)) // fill the object
                        {
                            Add(meter);
                            // Add sets ParentList only when it is empty; this assignment makes
                            // this list the parent in every case.
                            meter.ParentList = this;
                        }
                        meter = null;
                        results.MoveNext(); // move to next rs record
                    }
                    success = true;
                }
                Connection.CloseResults(results);

                return success;
            }
            catch (Exception ex)
            {
                Connection.CloseResults(results);
                throw Exceptions.Utils.ReissuedException(ex);
            }
        }

        public bool LoadMeters(int lEquipmentID)
        {
            return (this.LoadMeters(lEquipmentID, false));
        }

        /// <summary>
        /// Works the same way as LoadMeters, but rows come from MT_ModelMeters_List, are keyed by
        /// ModelMeterID and are loaded through LoadModelMeter.
        /// </summary>
        public bool LoadModelMeters(int lModelID, bool bActiveOnly)
        {
            bool success = false;
            Results results = null;
            try
            {
                Command modCommand = null;
                CoMTMeter meter = null;

                modCommand = new Command();
                success = false;
                modCommand.SetProcedure("MT_ModelMeters_List", 2);
                modCommand.AddID("@vi_ModelID", lModelID);
                modCommand.AddBool("@vb_ActiveOnly", bActiveOnly);
                if (Connection.ExecuteCommandWithRs(modCommand, out results))
                {
                    while (results.HasMoreRecords())
                    {
                        meter = new CoMTMeter();
                        if (meter.LoadModelMeter(results.FieldValueInt("ModelMeterID"), results)) // fill the object
                        {
                            Add(meter);
                            meter.ParentList = this;
                        }
                        meter = null;
                        results.MoveNext(); // move to next rs record
                    }
                    success = true;
                }
                Connection.CloseResults(results);

                return success;
            }
            catch (Exception ex)
            {
                Connection.CloseResults(results);
                throw Exceptions.Utils.ReissuedException(ex);
            }
        }

        /// <summary>
        /// Checks for an active meter which has the DoPMbyClicks flag set.
        /// </summary>
        /// <returns></returns>
        public bool DoPMByClicks()
        {
            bool retVal = false;
            for (int m = 0; m < this.Count; m++)
            {
                if (_oMeterList[m].Active)
                {
                    // A meter counts only when it is active, has DoPMbyClicks set, and has a
                    // positive PMDueClicks or PMIntervalClicks. Example: an active flagged meter
                    // with both values at 0 gives false and the loop moves to the next meter; the
                    // first match ends the loop with true.
                    retVal = (_oMeterList[m].DoPMbyClicks && ((_oMeterList[m].PMDueClicks > 0) || (_oMeterList[m].PMIntervalClicks > 0)));
                    if (retVal)
                    {
                        break;
                    }
                }
            }
            return retVal;
        }


        public bool LoadModelMeters(int lModelID)
        {
            return (this.LoadModelMeters(lModelID, false));
        }

        public bool Save()
        {
            // Saves every meter with no conflict check and no parent ID update; SaveMeter and
            // SaveModelMeter do both.
            for (int m = 0; m < this.Count; m++)
            {
                this[m].Save();
            }
            return true;
        }

        public bool SaveMeter(int lEquipmentID)
        {
            //DevTrack 12256 - Must find out if meter types are being duplicated
            FindMeterTypeConflicts((lEquipmentID > 0 || this.Count == 0) ? lEquipmentID : this[0].EquipmentID);

            for (int m = 0; m < this.Count; m++)
            {
                // Only a positive ID is stamped on the meters; the -1 from the parameterless
                // overload keeps each meter's own EquipmentID.
                if (lEquipmentID > 0)
                {
                    this[m].EquipmentID = lEquipmentID;
                }
                this[m].Save();
            }
            return true;
        }

        public bool SaveMeter()
        {
            return this.SaveMeter(-1);
        }

        public bool SaveModelMeter(int lModelID)
        {
            //DevTrack 12256 - Must find out if meter types are being duplicated
            FindModelMeterTypeConflicts((lModelID > 0 || this.Count == 0) ? lModelID : this[0].ModelID);

            for (int m = 0; m < this.Count; m++)
            {

                // As in SaveMeter, only a positive model ID overwrites each meter's ModelID before
                // it is saved.
                if (lModelID > 0)
                {
                    this[m].ModelID = lModelID;
                }
                this[m].Save();
            }
            return true;
        }

        public bool SaveModelMeter()
        {
            return this.SaveModelMeter(-1);
        }

        /// <summary>
        /// Compares every stored meter of the equipment with every meter in this list and throws an
        /// InformationalException for the first pair that shares a MeterTypeID but has different
        /// meter IDs. A stored row that matches a list meter's own ID is that same meter, so it
        /// passes. Only rows in the database are compared, not list meters with each other. The
        /// finally block closes the result set whether the loop ends or throws.
        /// </summary>
        private void FindMeterTypeConflicts(int EquipmentID)
        {
            SQLString search = new SQLString();
            Results results = null;

            //DevTrack 12256 - Find the count on the equipment, not the model.
            search.Append("\r\nSELECT mm.MeterID, mt.MeterTypeID, mt.MeterType\r\nFROM MTMeters mm\r\nINNER JOIN MTMeterTypes mt ON mm.MeterTypeID = mt.MeterTypeID\r\nWHERE EquipmentID = [@EquipmentID]");
            search.addInt("@EquipmentID", EquipmentID);

            try
            {

                if (Connection.ExecuteSQLStringWithRs(search, out results))
                {
                    while (results.HasMoreRecords())
                    {
                        for (int meter = 0; meter < this.Count; meter++)
                        {
                            // Example: the database holds meter 10 of type 3 and the list holds a
                            // new type 3 meter with another ID; the types match and the IDs
                            // differ, so the save is refused and the type's name appears in the
                            // message.
                            if (_oMeterList[meter].MeterTypeID == results.FieldValueInt("MeterTypeID") && _oMeterList[meter].ID != results.FieldValueInt("MeterID"))
                            {
                                throw new InformationalException(Strings.MessageStringGet(ME_NAME, "MeterTypeAlreadyExistsOnThisEquipment", _oMeterList[meter].MeterType.MeterType)); //informational - Meter type 'XXXXXX' already exists on this equipment. You cannot add another one.
                            }
                        }
                        results.MoveNext();
                    }
                }
            }
            finally
            {
                Connection.CloseResults(results);
                results = null;
                search = null;
            }
        }

        /// <summary>
        /// Model version of FindMeterTypeConflicts: rows come from MTModelMeters for the model,
        /// list meters are matched against ModelMeterID, and a shared type under a different ID
        /// throws the same way.
        /// </summary>
        private void FindModelMeterTypeConflicts(int ModelID)
        {
            SQLString search = new SQLString();
            Results results = null;

            search.Append("\r\nSELECT mm.ModelMeterID, mt.MeterTypeID, mt.MeterType\r\nFROM MTModelMeters mm\r\nINNER JOIN MTMeterTypes mt ON mm.MeterTypeID = mt.MeterTypeID\r\nWHERE ModelID = [@ModelID]");
            search.addInt("@ModelID", ModelID);

            try
            {

                if (Connection.ExecuteSQLStringWithRs(search, out results))
                {
                    while (results.HasMoreRecords())
                    {
                        for (int meter = 0; meter < this.Count; meter++)
                        {
                            if (_oMeterList[meter].MeterTypeID == results.FieldValueInt("MeterTypeID") && _oMeterList[meter].ID != results.FieldValueInt("ModelMeterID"))
                            {
                                throw new InformationalException(Strings.MessageStringGet(ME_NAME, "MeterTypeAlreadyExistsOnThisModel", _oMeterList[meter].MeterType.MeterType)); //informational - Meter type 'XXXXXX' already exists on this model. You cannot add another one.
                            }
                        }
                        results.MoveNext();
                    }
                }
            }
            finally
            {
                Connection.CloseResults(results);
                results = null;
                search = null;
            }
        }

        /// <summary>
        /// Sets ID and ModelID to 0 and flags every meter as an equipment meter, detaching them in
        /// memory from their model meter rows. A later SaveMeter with a positive equipment ID
        /// stamps that equipment on each meter. Because 0 differs from every stored ID, any stored
        /// meter of the same type on that equipment then counts as a conflict.
        /// </summary>
        public bool ChangeToEquipmentMeters()
        {
            for (int m = 0; m < Count; m++)
            {
                this[m].ID = 0;
                this[m].ModelID = 0;
                this[m].IsEquipmentMeter = true;
            }
            return true;
        }

        /// <summary>
        /// Returns the first meter in list order with that type, or null when none matches; meters
        /// flagged as deleted are included.
        /// </summary>
        public CoMTMeter GetMeterByTypeID(int lMeterTypeID)
        {
            for (int m = 0; m < Count; m++)
            {
                if (this[m].MeterTypeID== lMeterTypeID)
                {
                    return this[m];
                }
            }
            return null;

        }

        /// <summary>
        /// Linear search by ID that returns the first match or null. After ChangeToEquipmentMeters
        /// every ID is 0, so a lookup of 0 returns the first meter.
        /// </summary>
        public CoMTMeter GetMeterByID(int lMeterID)
        {
            for (int m = 0; m < Count; m++)
            {
                if (this[m].ID == lMeterID)
                {
                    return this[m];
                }
            }
            return null;

        }

        /// <summary>
        /// True as soon as one meter reports history, including meters flagged as deleted;
        /// DeleteEquipmentMeters relies on it.
        /// </summary>
        public bool MetersHistoryExists
        {
            get
            {
                bool blnMetersHistoryExists = false;
                for (int m = 0; m < this.Count; m++)
                {
                    if (this[m].MeterHasHistory)
                    {
                        blnMetersHistoryExists = true;
                        break;
                    }
                }
                return (blnMetersHistoryExists);
            }
        }

        public CoMTMeter this[int lIndex]
        {
            get
            {
                return _oMeterList[lIndex];
            }
            set
            {
                // A meter that already has a parent keeps it; only an unparented meter is attached
                // to this list.
                if (value.ParentList == null)
                {
                    value.ParentList = this;
                }
                _oMeterList[lIndex] = value;
            }
        }

        /// <summary>
        /// Counts every entry, including meters flagged as deleted; RealCount and RealActiveCount
        /// filter those out.
        /// </summary>
        public int Count
        {
            get
            {
                return _oMeterList.Count;
            }
        }

        /// <summary>
        /// Example: four meters with one flagged Deleted give Count 4 and RealCount 3; if one of
        /// the other three is inactive, RealActiveCount is 2.
        /// </summary>
        public int RealCount
        {
            get
            {
                int realCount = 0;
                for (int m = 0; m < _oMeterList.Count; m++)
                {
                    if (!_oMeterList[m].Deleted)
                    {
                        realCount++;
                    }
                }
                return realCount;
            }
        }

        public int RealActiveCount
        {
            get
            {
                int realCount = 0;
                for (int m = 0; m < _oMeterList.Count; m++)
                {
                    if (!_oMeterList[m].Deleted && _oMeterList[m].Active)
                    {
                        realCount++;
                    }
                }
                return realCount;
            }
        }

        /// <summary>
        /// Returns false and deletes nothing when any meter has history. Otherwise it calls Delete
        /// on every meter and returns true without looking at each Delete's result.
        /// </summary>
        public bool DeleteEquipmentMeters()
        {

            bool retVal = false;
            if (this.MetersHistoryExists)
            {
                return retVal;
            }
            for (int m = 0; m < this.Count; m++)
            {
                this[m].Delete();
            }
            return true;
        }

        /// <summary>
        /// Sets the parent only when the meter has none, then appends the meter; duplicates are not
        /// checked.
        /// </summary>
        public void Add(CoMTMeter oM)
        {
            if (oM.ParentList == null)
            {
                oM.ParentList = this;
            }
            _oMeterList.Add(oM);
        }

        public void Remove(int lIndex)
        {
            _oMeterList.Remove(lIndex);
        }

        public bool HasDefaultMeter
        {
            get
            {
                for (int m = 0; m < _oMeterList.Count; m++)
                {
                    if (_oMeterList[m].IsDefault)
                    {
                        return true;
                    }
                }
                return false;
            }
        }



        public CoMTMeters()
        {
            _oMeterList = new DG.Utils.CoCollection<CoMTMeter>();
        }

        /// <summary>
        /// Disposes each meter but leaves it in the list, so Count is unchanged afterwards.
        /// </summary>
        public void Dispose()
        {
            // dispose of this collection of objects
            if (_oMeterList != null)
            {
                for (int ctr = 0; ctr < _oMeterList.Count; ctr++)
                {
                    _oMeterList[ctr].Dispose();
                }
            }
        }
        ~CoMTMeters()
        {
        }

        public void SetAsCopy()
        {
            for (int m = 0; m < _oMeterList.Count; m++)
            {
                _oMeterList[m].SetAsCopy();
            }
        }

        /// <summary>
        /// builds a query based on the record set
        /// </summary>
        /// <returns></returns>
        public static string GetQuery(bool bNoResults)
        {
            StringBuilder sbSQL = new StringBuilder();
            sbSQL.Append("SELECT ");
            sbSQL.Append("       Mo.Model, ");
            sbSQL.Append("       ma.Make, ");
            sbSQL.Append("       MeterType=mt.MeterType, ");
            sbSQL.Append("       m.Active, ");
            sbSQL.Append("       MeterDigits=m.MeterDigits, ");
            sbSQL.Append("       WarrantyClicks=m.WarrantyClicks, ");
            sbSQL.Append("       PMInterval=m.PMIntervalClicks, ");
            sbSQL.Append("       MfgMonthlyVolume=m.MfgSuggestedMonthlyVolume ");
            sbSQL.Append("FROM ICModels mo ");
            sbSQL.Append("       INNER JOIN MTModelMeters m ON mo.ModelID = m.ModelID ");
            sbSQL.Append("       INNER JOIN MTMeterTypes mt ON mt.MeterTypeID = m.MeterTypeID ");
            sbSQL.Append("       INNER JOIN ICMakes ma ON mo.MakeID = ma.MakeID ");
            // The filter is joined onto the ON clause of the last inner join, so the query keeps
            // its column list but matches only models with ID -1.
            if (bNoResults)
            {
                sbSQL.Append(" AND mo.ModelID = -1 ");
            }
            sbSQL.Append(" ORDER BY mo.Model");
            return sbSQL.ToString();
        }


    }
}
