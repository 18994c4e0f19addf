/*
 * Represents one make row in ICMakes together with its optional custom tracking properties. Load
 * reads the row by ID, or resets the fields to new-make defaults with ID 0 when no row comes back.
 * Save inserts when the ID is 0 and updates otherwise, then, in the same transaction, saves or
 * unlinks the tracking properties if the registry enables custom properties. The properties are
 * built lazily by TGProperties or replaced through the TrackingConfigID setter, and
 * _bCreateTGPropertiesCalled records that one of these ran so Save knows to handle them. Static
 * helpers look up a make ID by name and build a listing query.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Runtime.InteropServices;
using DG.DB;
using DG.DB.Utils;
using DG.Exceptions;
using DG.Utils;
using static DG.Utils.Consts;

namespace DG.EA.BL
{
    [ProgId("CoICMake_NET.CoICMake")]
    public class CoICMake : ITGParent
    {
        const string ME_NAME = "CoICMake";

        public bool Active { get; set; }
        /// <summary>
        /// Builds the properties on the first read from the make's stored tracking config and value
        /// group, and records that config as the default. If CreateEntryType returns null the flag
        /// stays false, so the next read tries again. Once the flag is set, a null field (for
        /// example after ClearTGProperties or after setting -1) is returned as null and is not
        /// rebuilt.
        /// </summary>
        public CoShTGEntryTypes TGProperties
        {
            get
            {
                CoTG oTG = null;
                if (_oTGProperties == null && !_bCreateTGPropertiesCalled)
                {
                    oTG = new CoTG();
                    _oTGProperties = oTG.CreateEntryType(
                                (int)IComTGEntryLevel.ebtgMakes,
                                DialogOpenMode.MODE_ADD,
                                (int)CoTG.TGIconTypes.TG_MAKE, //Icon Type
                                TrackingValueGroupID, //Tracking Value Group ID
                                TrackingConfigID, //Config ID
                                (int)CoShTGEntryTypes.ebtrackingConfigLevels.etrackTypeSpecific, //Property Type
                                _lMakeID //Make ID
                              );
                    if ((_oTGProperties != null))
                    {
                        _oTGProperties.Parent = this;
                        _bCreateTGPropertiesCalled = true;
                        _lDefaultConfigID = _oTGProperties.TrackingConfigID;
                    }
                    oTG = null;
                }
                return _oTGProperties;
            }
        }

        /// <summary>
        /// Current tracking properties; null until built, and null again after being cleared or
        /// reset with -1.
        /// </summary>
        CoShTGEntryTypes _oTGProperties;
        /// <summary>
        /// True once the getter or setter has created properties; Save checks it to decide whether
        /// to handle properties at all. Clearing the properties does not reset it.
        /// </summary>
        private bool _bCreateTGPropertiesCalled;

        /// <summary>
        /// The getter queries ICMakes for the current make ID on every read, so it returns the
        /// stored config, not the last value assigned through the setter.
        /// </summary>
        public int TrackingConfigID
        {
            get
            {
                return Connection.GetSingleDBValueNZInt("ShTrackingConfigID", "ICMakes", "MakeID = " + _lMakeID.ToString());
            }
            // The setter changes only the in-memory properties. Setting -1 drops them, and setting
            // the default config keeps or rebuilds properties for that config with the make's
            // value group. Any other config builds new properties with value group -1. Example:
            // with a default of 4, setting 4 when the properties already use 4 changes nothing,
            // while setting 9 always builds new properties for config 9.
            set
            {
                CoTG oTG = null;

                if (value == -1)
                {
                    _oTGProperties = null;
                }
                else
                {
                    if (value == _lDefaultConfigID)
                    {
                        if ((_oTGProperties != null))
                        {
                            // Rebuilds only when the current properties were switched to another
                            // config; if they already use the default, they are left as they are.
                            if (_oTGProperties.TrackingConfigID != _lDefaultConfigID)
                            {
                                //Set the property back to the default
                                oTG = new CoTG();
                                _oTGProperties = oTG.CreateEntryType(
                                    (int)IComTGEntryLevel.ebtgMakes,
                                    DialogOpenMode.MODE_ADD,
                                    (int)CoTG.TGIconTypes.TG_MAKE,//Icon Type
                                    TrackingValueGroupID, //Tracking Value Group ID
                                    value, //TrackingConfig ID
                                    (int)CoShTGEntryTypes.ebtrackingConfigLevels.etrackTypeSpecific, //Property Type
                                    _lMakeID //Make ID
                                  );
                                if ((_oTGProperties != null))
                                {
                                    _oTGProperties.Parent = this;
                                }
                            }
                        }
                        else
                        {//No properties created so, 
                            //Create a new property instance
                            oTG = new CoTG();
                            _oTGProperties = oTG.CreateEntryType(
                                (int)IComTGEntryLevel.ebtgMakes,
                                DialogOpenMode.MODE_ADD,
                                (int)CoTG.TGIconTypes.TG_MAKE, //Icon Type
                                TrackingValueGroupID, //Tracking Value Group ID
                                value, //Tracking Config ID
                                (int)CoShTGEntryTypes.ebtrackingConfigLevels.etrackTypeSpecific, //Property Type
                                _lMakeID //Make ID
                              );
                            if ((_oTGProperties != null))
                            {
                                _oTGProperties.Parent = this;
                            }
                        }
                    }
                    else
                    {
                        //It's not the default, so just set some stuff.
                        oTG = new CoTG();
                        // Parent is not assigned in this branch; Save sets it before saving the
                        // properties.
                        _oTGProperties = oTG.CreateEntryType(
                                    (int)IComTGEntryLevel.ebtgMakes,
                                    DialogOpenMode.MODE_ADD,
                                    (int)CoTG.TGIconTypes.TG_MAKE,
                                    -1, //Tracking Value Group ID
                                    value, //TrackingConfig ID
                                    (int)CoShTGEntryTypes.ebtrackingConfigLevels.etrackTypeSpecific, //Property Type
                                    _lMakeID //Make ID
                                  );
                    }
                }
                // Marks creation only when a non-null instance resulted, so setting -1 leaves the
                // flag as it was.
                if (_oTGProperties != null)
                {
                    _bCreateTGPropertiesCalled = true;
                }
            }
        }

        public int TrackingValueGroupID { get; set; }
        public int NoteID { get; set; }
        public int NoteFlag { get; set; }

        /// <summary>
        /// Gets the make tracking configuration ID.
        /// The Default Config is the Make's tracking config ID at the time the properties were created.
        /// You can use this value to determine if custom properties were created so we can properly
        /// save them.
        /// </summary>
        public int DefaultConfig
        {
            get
            {
                return _lDefaultConfigID;
            }
        }
        /// <summary>
        /// Get the Make ID
        /// </summary>
        public int ID
        {
            get
            {
                return this._lMakeID;
            }
        }
        /// <summary>
        /// Clear the instance that was created for this make
        /// </summary>
        public void Clear()
        {
            ClearTGProperties();
        }
        /// <summary>
        /// Calls Clear on the properties before dropping the reference. The created flag is not
        /// reset, so a later TGProperties read returns null until the setter rebuilds them.
        /// </summary>
        public void ClearTGProperties()
        {
            if ((_oTGProperties != null))
            {
                _oTGProperties.Clear();
                _oTGProperties = null;
            }
        }

        /// <summary>
        /// ID of the make as loaded or last committed; 0 marks a make not yet inserted, which Save
        /// uses to choose insert over update.
        /// </summary>
        int _lMakeID;
        /// <summary>
        /// ID written by a Save in progress. It is set before the custom properties are saved and
        /// is copied into _lMakeID only after commit; LinkID exposes it.
        /// </summary>
        int _lTempMakeID;
        /// <summary>
        /// Config ID captured when TGProperties first built the properties; Load sets it to -1 when
        /// no row is found.
        /// </summary>
        int _lDefaultConfigID;
        public int LinkID
        {
            get
            {
                return _lTempMakeID;
            }
        }

        /// <summary>
        /// Returns true when the query yields the row. On success it leaves _lDefaultConfigID and
        /// any existing tracking properties untouched; on failure it resets the fields so the
        /// object acts as a new make.
        /// </summary>
        public bool Load(int lMakeID)
        {
            bool bResult = false;

            SQLString SQL = null;
            Results oRs = null;

            SQL = new SQLString();
            SQL.Append("SELECT * FROM ICMakes WHERE MakeID = [@MakeID]");
            SQL.addInt("@MakeID", lMakeID);
            if (!Connection.ExecuteSQLStringWithRs(SQL, out oRs))
            {
                bResult = false;
                // instanciate make with default settings;
                _lMakeID = 0;
                this.Make = "";
                this.Description = "";
                this.Remarks = "";
                this.Active = true;
                _lDefaultConfigID = -1;
                this.NoteID = 0;
                this.NoteFlag = 0;
            }
            else
            {
                bResult = true;
                _lMakeID = oRs.FieldValueInt("MakeID");
                this.Make = oRs.FieldValueString("Make");
                this.Description = oRs.FieldValueString("Description");
                this.Remarks = oRs.FieldValueString("Remarks");
                this.Active = oRs.FieldValueBool("Active");
                this.NoteID = oRs.NZFieldValueInt("NoteID");
                this.NoteFlag = oRs.FieldValueInt("NoteFlag");

            }
            Connection.CloseResults(oRs);
            SQL = null;

            return bResult;
        }

        public string Make { get; set; } = string.Empty;

        public string Description { get; set; } = string.Empty;

        public string Remarks { get; set; } = string.Empty;

        /// <summary>
        /// Saves the make to the database. If custom properties are enabled and were
        /// created, they are saved as well. Returns the ID of the make.
        /// </summary>
        public int Save()
        {
            const string METHOD_NAME = ME_NAME + ".Save";

            SQLStatement stmt = null;
            bool bTransStarted = false;
            CoTG oTG = null;
            try
            {
                #region Save the base level Make

                // These fields are common to insert and update. UpdatorID and LastUpdate are
                // stamped on every save, with LastUpdate taken from the server clock through
                // GETDATE().
                stmt = new SQLStatement();
                stmt.Reset("ICMakes");

                stmt.addString("Make", this.Make);
                stmt.addString("Description", this.Description);
                stmt.addString("Remarks", this.Remarks);
                stmt.addBool("Active", this.Active);
                stmt.addZNInt("NoteID", this.NoteID);
                stmt.addString("UpdatorID", DG.Environment.Common.AppUserName);
                stmt.addPreparedString("LastUpdate", "GETDATE()");

                // The ref flag records whether a transaction is open. The finally block rolls back
                // while the flag is still set, which covers both the row write and the property
                // save below.
                Connection.BeginTrans(METHOD_NAME, ref bTransStarted);
                // For a new make, the creation fields are added and the insert's returned ID
                // becomes the temporary ID. _lMakeID stays 0 until commit, so a failure leaves the
                // object still treated as new.
                if (_lMakeID == 0)
                {
                    stmt.addInt("NoteFlag", this.NoteFlag);
                    stmt.addString("CreatorID", DG.Environment.Common.AppUserName);
                    stmt.addPreparedString("CreateDate", "GETDATE()");
                    _lTempMakeID = Connection.ExecuteStatement(stmt, SQLStatement.StatementType.stINSERT);
                }
                else
                {
                    _lTempMakeID = _lMakeID;
                    stmt.Where.Append("MakeID=[@MakeID]");
                    stmt.Where.addInt("@MakeID", _lTempMakeID);
                    Connection.ExecuteStatement(stmt, SQLStatement.StatementType.stUPDATE);
                }

                stmt = null;
                #endregion

                #region Save the custom properties for this make
                // Properties are handled only when the registry setting is above 0 and the getter
                // or setter has created them. Because the flag is true here, reading TGProperties
                // returns the existing field and never builds new properties.
                if ((Convert.ToDouble(DG.DB.Utils.Core.GetRegValue(0, "Config\\S/H", "EnableCustomProperties")) > 0) && _bCreateTGPropertiesCalled)
                {
                    //Check if the custom properties were instantiated
                    if ((TGProperties != null))
                    {
                        //Save the properties if they have been instantiated
                        TGProperties.Parent = this;
                        TGProperties.Save();
                    }
                    else
                    {
                        //No custom properties were instantiated, but we need to clear the TrackingConfigID
                        //Which point to a default config.
                        oTG = new CoTG();
                        // The flag is set but the properties were dropped (for example by setting
                        // TrackingConfigID to -1), so the make's stored config link is set to
                        // IDNull.
                        oTG.UpdateTrackingConfigLink(DG.DB.Utils.Basic.IDNull, _lTempMakeID, 2);
                        oTG = null;
                    }
                }
                #endregion

                Connection.CommitTrans(METHOD_NAME, ref bTransStarted);
                // _lMakeID takes the new ID only after a successful commit.
                _lMakeID = _lTempMakeID;
                return _lMakeID;
            }
            finally
            {
                if (bTransStarted)
                {
                    Connection.RollbackTrans(METHOD_NAME, bTransStarted);
                }
            }
        }

        /// <summary>
        /// Get the ID of the Make with the specified name. Return Basic.IDNull if not found.
        /// </summary>
        public static int GetIDForNumber(string sMake)
        {
            SQLString oSql = null;

            Results oRs = null;
            try
            {
                oSql = new SQLString();
                oSql.Append(" SELECT MakeID " +
                            " FROM ICMakes " +
                            " WHERE Make = [@Make]");

                oSql.addString("@Make", sMake);

                // The ID is read from the row the results are positioned on; Basic.IDNull comes
                // back when the query yields nothing.
                if (Connection.ExecuteSQLStringWithRs(oSql, out oRs))
                {
                    return oRs.FieldValueID("MakeID");
                }
                else
                {
                    return Basic.IDNull; //Value does not exist, so return Basic.IDNull
                }
            }
            finally
            {
                // Closes the results on both paths, including when no row was returned.
                Connection.CloseResults(oRs);
            }
        }

        /// <summary>
        /// Builds a query that lists makes sorted by name. With bNoResults it filters on MakeID -1,
        /// which gives the column layout with no rows as long as no make has that ID.
        /// </summary>
        public static string GetQuery(bool bNoResults)
        {
            System.Text.StringBuilder SQL = new System.Text.StringBuilder();

            SQL.Append("SELECT Make, Description, Active ");
            SQL.Append("FROM ICMakes m ");
            if (bNoResults)
            {
                SQL.Append(" WHERE m.MakeID = -1 ");
            }
            SQL.Append(" ORDER BY m.Make");
            return SQL.ToString();
        }

        /// <summary>
        /// When the object is finalized, the tracking properties are cleared if they are still
        /// held.
        /// </summary>
        ~CoICMake()
        {
            if ((_oTGProperties != null))
            {
                _oTGProperties.Clear();
            }
        }
    }
}
