/*
 * Loads and saves one row of the MTMeterSources table, keyed by MeterSourceID, through the DG.DB
 * connection helpers. Load fills the properties from a SELECT and reports whether a row came back.
 * Save inserts when the ID is zero and reads back the new identity, or updates the existing row,
 * and returns the ID either way. The ID is read-only outside this class, so updates depend on an
 * earlier Load or Save.
 */
using System;
using System.Runtime.InteropServices;

using DG;
using DG.DB.Utils;
namespace DG.EA.BL
{
    [ProgId("CoSCMeterSource_NET.CoSCMeterSource")]
    public class CoSCMeterSource
    {
        #region Fields

        private const string ME_NAME = "CoSCMeterSource";
        
        /// <summary>
        /// Zero marks an object with no database row yet, which makes Save insert.
        /// </summary>
        private int _lMeterSourceID = 0;

        #endregion Fields
        
        #region Properties

        public bool Active { get; set; }

        public string MeterSource { get; set; } = string.Empty;

        public string Description { get; set; } = string.Empty;

        public int ID
        {
            get { return this._lMeterSourceID; }
        }

        #endregion Properties

        #region Methods Public

        public bool Load(int lMeterSourceID)
        {
            bool lRetVal = false;

            DG.DB.Results oResults = null;

            try
            {
                string sQuery = string.Empty;
                // The integer ID is appended straight into the query text.
                sQuery = "SELECT * FROM MTMeterSources WHERE MeterSourceID = " + lMeterSourceID.ToString();
                
                if (DG.DB.Connection.GetResults(sQuery, out oResults))
                {
                    // This preset is overwritten by the Active column a few lines below.
                    this.Active = true;
                    lRetVal = true;

                    this._lMeterSourceID = oResults.FieldValueInt("MeterSourceID");
                    this.MeterSource = oResults.FieldValueString("MeterSource");
                    this.Description = oResults.FieldValueString("Description");
                    this.Active = oResults.FieldValueBool("Active");

                }
                else
                {
                    // When no row is found, the strings are cleared but the ID and Active keep
                    // their previous values.
                    lRetVal = false;
                    this.MeterSource = "";
                    this.Description = "";
                }
                // Results are closed on both paths here, and again in the catch before the
                // exception is reissued.
                DG.DB.Connection.CloseResults(oResults);
            }
                

            catch (Exception oEx)
            {
                DG.DB.Connection.CloseResults(oResults);
                throw DG.Exceptions.Utils.ReissuedException(oEx);
            }
 
            return lRetVal;
        }

        public int Save()
        {
            bool bConnectionOpen = false;

            try
            {
                string sQuery = string.Empty;
                DG.DB.Results oResults = null;
                int lMeterSourceID = 0;

                // A zero ID selects the INSERT branch; any other value updates that row.
                if (this._lMeterSourceID == 0)
                {
                    sQuery = "INSERT INTO MTMeterSources (MeterSource, Description, Active, CreatorID, UpdatorID)";
                    sQuery += "\r\nSELECT ";
                    sQuery += "\r\nMeterSource = " + Basic.SQLQuotedString(this.MeterSource) + ",";
                    sQuery += "\r\nDescription = " + Basic.SQLQuotedString(this.Description) + ",";
                    // Active is written as -1 for true and 0 for false.
                    sQuery += "\r\nActive = " + (this.Active ? -1 : 0) + ",";
                    // On insert, both the creator and the updator are the current application
                    // user.
                    sQuery += "\r\nCreatorID = " + Basic.SQLQuotedString(DG.Environment.Common.AppUserName) + ",";
                    sQuery += "\r\nUpdatorID = " + Basic.SQLQuotedString(DG.Environment.Common.AppUserName);

                    DG.DB.Connection.BeginTrans("CoSCMeterSource.Save", ref bConnectionOpen);
                    DG.DB.Connection.Execute(sQuery);

                    // The new row's ID is read as the last identity value generated on this
                    // connection, inside the same transaction. If no row comes back, the ID stays
                    // 0 and the object still counts as new.
                    sQuery = "SELECT @@IDENTITY AS 'Identity'";
                    if(DG.DB.Connection.GetResults(sQuery,out oResults))
                    {
                        lMeterSourceID = oResults.FieldValueForceInt("Identity");
                    }
                    DG.DB.Connection.CloseResults(oResults);

                    DG.DB.Connection.CommitTrans("CoSCMeterSource.Save", ref bConnectionOpen);
                }
                else
                {
                    sQuery = "UPDATE MTMeterSources SET ";
                    sQuery += "\r\nMeterSource = " + Basic.SQLQuotedString(this.MeterSource) + ",";
                    sQuery += "\r\nDescription = " + Basic.SQLQuotedString(this.Description) + ",";
                    sQuery += "\r\nActive = " + (this.Active ? -1 : 0) + ",";
                    sQuery += "\r\nUpdatorID = " + Basic.SQLQuotedString(DG.Environment.Common.AppUserName) + ",";
                    // LastUpdate is stamped with the server clock only on update.
                    sQuery += "\r\nLastUpdate = GETDATE()";
                    sQuery += "\r\nWHERE MeterSourceID = " + this._lMeterSourceID.ToString();

                    DG.DB.Connection.BeginTrans("CoSCMeterSource.Save", ref bConnectionOpen);
                    DG.DB.Connection.Execute(sQuery);
                    DG.DB.Connection.CommitTrans("CoSCMeterSource.Save", ref bConnectionOpen);

                    lMeterSourceID = this._lMeterSourceID;
                }

                // The ID is stored before returning, so a second Save updates instead of inserting
                // again.
                this._lMeterSourceID = lMeterSourceID;

                return this._lMeterSourceID;

            }
            finally
            {
                // Rolls back whenever the flag is still set on exit, which covers an exception
                // raised between BeginTrans and CommitTrans.
                if (bConnectionOpen)
                {
                    DG.DB.Connection.RollbackTrans("CoSCMeterSource.Save", bConnectionOpen);
                }
            }
        }

        #endregion Methods

    }
}
