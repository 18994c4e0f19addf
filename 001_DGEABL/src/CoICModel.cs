/*
 * Represents one ICModels row as an object. Load fills the fields from the row for a model ID,
 * callers change the properties, and Save writes them back inside a transaction, inserting when
 * the ID is 0 and updating otherwise. Meters, custom tracking properties and database files are
 * attached objects, each created lazily on first access and keyed by the model ID. Save writes the
 * model row, the accessed meters and the tracking properties in the same transaction. Merge calls
 * a stored procedure to fold one model into another. Static helpers build a listing query or look
 * up a model ID from its Model text.
 */
using System;
using System.Data;
using System.Runtime.InteropServices;
using DG.DB;
using DG.Exceptions;
using DG.Utils;
using static DG.Utils.Consts;
using DG.DB.Utils;
using static DG.DB.Utils.Basic;
namespace DG.EA.BL
{
	using DG.Environment;
	[ProgId("CoICModel_NET.CoICModel")]
	public class CoICModel : ITGParent, CoObject, IMergeable
	{
		/// <summary>
		/// Prefixes the transaction names passed to BeginTrans, CommitTrans and RollbackTrans in
		/// Save and Merge.
		/// </summary>
		private static readonly string ME_NAME = "CoICModel";
        /// <summary>
        /// Read-only. It stays 0 until Load finds a row or Save commits, and Save treats 0 as the
        /// signal to insert rather than update.
        /// </summary>
        public int ID
        {
            get
            {
                return _lModelID;
            }
        }
        public int MakeID { get; set; }
        
		public string Model { get; set; } = string.Empty;
        
		public string Description
		{
			get
			{
				return _sDescription;
			}
			set
			{
				_sDescription = value;
			}
		}
        
		public int ModelCategoryID { get; set; }

        public string Remarks { get; set; } = string.Empty;
        
		public int TrackingValueGroupID { get; set; }
	
		public bool Active { get; set; }
		
		/// <summary>
		/// Returns the Model text, so the text identifier and Model always match.
		/// </summary>
		public string TextID
		{
			get 
			{
				return Model;
			}
		}
		
		/// <summary>
		/// Holds the ID used by the most recent Save: the value returned by the insert, or the
		/// existing ID for an update. Unlike ID, it is assigned before the commit, so it can hold a
		/// value from a save that later rolled back.
		/// </summary>
		public int LinkID
		{
			get 
			{
				return _lTempModelID;
			}
		}
		
		public bool UseSystemCBCAParams
		{
			get 
			{
				return _bUseSystemCBCAParams;
			}
			set 
			{
				_bUseSystemCBCAParams = value;
			}
		}
		
		public int CallBackNoDays
		{
			get 
			{
				return _iCallBackNoDays;
			}
			set 
			{
				_iCallBackNoDays = value;
			}
		}
		
		public int CallBackNoClicks
		{
			get 
			{
				return _iCallBackNoClicks;
			}
			set 
			{
				_iCallBackNoClicks = value;
			}
		}
		
		public int CallAlertNoDays
		{
			get 
			{
				return _iCallAlertNoDays;
			}
			set 
			{
				_iCallAlertNoDays = value;
			}
		}
		
		public int CallAlertNoCalls
		{
			get 
			{
				return _iCallAlertNoCalls;
			}
			set 
			{
				_iCallAlertNoCalls = value;
			}
		}
		
		public int CallAlertNoClicks
		{
			get 
			{
				return _iCallAlertNoClicks;
			}
			set 
			{
				_iCallAlertNoClicks = value;
			}
		}
		
		/// <summary>
		/// Save forces this back to false whenever IsMetered is false, so only metered models can
		/// be stored with it set.
		/// </summary>
		public bool RequireMeteronServiceCalls
		{
			get 
			{
				return _bRequireMeteronServiceCalls;
			}
			set 
			{
				_bRequireMeteronServiceCalls = value;
			}
		}
		
		public bool IsHost
		{
			get 
			{
				return _bIsHost;
			}
			set 
			{
				_bIsHost = value;
			}
		}
		
		public bool IsMetered
		{
			get 
			{
				return _bIsMetered;
			}
			set 
			{
				_bIsMetered = value;
			}
		}
		
		public bool IsAccessory
		{
			get 
			{
				return _bIsAccessory;
			}
			set 
			{
				_bIsAccessory = value;
			}
		}

        public int PriorityID
        {
            get
            {
                return _lPriorityID;
            }
            set
            {
                _lPriorityID = value;
            }
        }

        public double PriorityWeight
        {
            get
            {
                return _dPriorityWeight;
            }
            set
            {
                _dPriorityWeight = value;
            }
        }
		public string MeterInstructions
		{
			get 
			{
				return _sMeterInstructions;
			}
			set 
			{
				_sMeterInstructions = value;
			}
		}

        public int NoteID
        {
            get
            {
                return _lNoteID;
            }
            set
            {
                _lNoteID = value;
            }
        }
        public int NoteFlag
        {
            get
            {
                return _lNoteFlag;
            }
            set
            {
                _lNoteFlag = value;
            }
        }

		/// <summary>
		/// DateNull marks an unset date. Save writes the three date properties through addZNDate,
		/// and Load reads them through NZFieldValueDateTime.
		/// </summary>
		public System.DateTime IntroductionDate
		{
			get 
			{
				return _dtIntroductionDate;
			}
			set 
			{
				_dtIntroductionDate = value;
			}
		}
		public System.DateTime MfgDiscontinuedDate
		{
			get 
			{
				return _dtMfgDiscontinuedDate;
			}
			set 
			{
				_dtMfgDiscontinuedDate = value;
			}
		}
		public System.DateTime ServiceDiscontinuedDate
		{
			get 
			{
				return _dtServiceDiscontinuedDate;
			}
			set 
			{
				_dtServiceDiscontinuedDate = value;
			}
		}

		/// <summary>
		/// Created on first access and cached after that. Rows are read only when the model already
		/// has a positive ID, so a new model starts with an empty collection that Save later stores
		/// under the new ID.
		/// </summary>
		public CoMTMeters Meters
        {
            get
            {
                if (_objMeters == null)
                {
                    _objMeters = new CoMTMeters();
                    if (_lModelID > 0)
                    {
                        _objMeters.LoadModelMeters(_lModelID);
                    }
                }

                return _objMeters;
            }
        }
		
		/// <summary>
		/// Built at most once through CoTG.CreateEntryType, using the current TrackingValueGroupID
		/// and the configuration stored in the database for this model. The created flag is set
		/// only when an object comes back, so a null result is retried on the next access.
		/// </summary>
		public CoShTGEntryTypes TGProperties
        {
            get
            {
                CoTG objTG = null;

                // Once the flag is set, a later null is returned as it is instead of being
                // rebuilt. This happens after ClearTGProperties or after setting TrackingConfigID
                // to -1.
                if (_oTGProperties == null && !_bCreateTGPropertiesCalled)
                {
                    objTG = new CoTG();
                    _oTGProperties = objTG.CreateEntryType(
                        3,
                        DialogOpenMode.AllowApply,
                        502,
                        TrackingValueGroupID,
                        TrackingConfigID,
                        3, _lModelID);
                    if (_oTGProperties != null)
                    {
                        _oTGProperties.Parent = this;
                        _bCreateTGPropertiesCalled = true;
                        // Records the configuration the entry type actually used. The
                        // TrackingConfigID setter compares incoming values against it.
                        _lDefaultConfigID = _oTGProperties.TrackingConfigID;
                    }
                    objTG = null;
                }
                return _oTGProperties;
            }
        }
		/// <summary>
		/// The getter queries ShTrackingConfigID from this model's ICModels row on every read
		/// rather than caching it. For an unsaved model, the query filters on ModelID = 0.
		/// </summary>
		public int TrackingConfigID
		{
			get 
			{
				return Connection.GetSingleDBValueNZInt("ShTrackingConfigID", "ICModels", "ModelID = " + _lModelID.ToString());
			}
			set 
			{
				CoTG objTG = null; 
                // -1 drops the cached properties but leaves the created flag alone. If properties
                // had already been created, the getter then returns null and Save clears the
                // configuration link instead of saving properties.
                if (value == -1) 
                { 
                    _oTGProperties = null;
                    return;
                }
			
				// Returning to the default configuration keeps the model's value group. An
				// existing object is rebuilt only when it was built for another configuration:
				// with default 4, properties on 7 are rebuilt with 4, and properties already on 4
				// are kept. A missing object is built fresh.
				if (value == _lDefaultConfigID)
				{
					if(_oTGProperties != null)
					{
						if (_oTGProperties.TrackingConfigID != _lDefaultConfigID)
						{
							objTG = new CoTG();
							_oTGProperties = objTG.CreateEntryType(3,
								DialogOpenMode.AllowApply,
								502,
								TrackingValueGroupID,
								value,
								3, _lModelID );
							if(_oTGProperties != null)
							{
								_oTGProperties.Parent = this;
							}
						}
					}
					else
					{
						objTG = new CoTG();
						_oTGProperties = objTG.CreateEntryType(3,
							DialogOpenMode.AllowApply,
							502,
							TrackingValueGroupID,
							value,
							3, _lModelID );
						if(_oTGProperties != null)
						{
							_oTGProperties.Parent = this;
						}
					}

				}
				else
				{
					// Any non-default configuration is built with value group -1 instead of the
					// model's TrackingValueGroupID.
					objTG = new CoTG();
					_oTGProperties = objTG.CreateEntryType(3,
						DialogOpenMode.AllowApply,
						502,
						-1,
						value,
						3, _lModelID );
				}
				// Setting the flag stops the getter from replacing this object with one built from
				// the stored configuration.
				if(_oTGProperties != null)
				{
					_bCreateTGPropertiesCalled = true;
				}
			}
		}

		/// <summary>
		/// There are three cases. With no files object yet and init allowed, DBFiles creates one
		/// and the answer is true. If one was created earlier, the answer is true. With init
		/// disallowed, the answer is whether DBFileHeaderID differs from 1. Example: a loaded row
		/// with header ID 1 and bEnableInit false gives false and creates nothing.
		/// </summary>
		public bool get_HasDBFiles(bool bEnableInit)
        {
            bool result = false;
            if (!_bHasDBFiles & bEnableInit)
            {
                DBFiles(bEnableInit);
                result = _bHasDBFiles;
            }
            else if (_bHasDBFiles)
            {
                result = _bHasDBFiles;
            }
            else if (!bEnableInit)
            {
                result = _lDBFileHeaderID != 1;
            }

            return result;
        }
        /// <summary>
        /// Allows init by default, so calling this creates the files object as a side effect.
        /// </summary>
        public bool get_HasDBFiles()
        {
            return get_HasDBFiles(true);
        }

        /// <summary>
        /// Creates the files object once when allowed, initialising it with this model as owner and
        /// the stored header ID. With init disallowed and nothing created yet, it returns null.
        /// </summary>
        public CoSHDBFiles DBFiles(bool bEnableInit)
        {
            if (_oDBFiles == null & bEnableInit)
            {
                _oDBFiles = new CoSHDBFiles();
                _oDBFiles.InitData(5, (CoObject)this, _lDBFileHeaderID);
                _bHasDBFiles = true;
            }

            return _oDBFiles;
        }
        public CoSHDBFiles DBFiles()
        {
            return DBFiles(true);
        }

        /// <summary>
        /// This is -1 after a missed Load. Otherwise it is the configuration recorded when
        /// TGProperties was first built, or 0 if it never was.
        /// </summary>
        public int DefaultConfig
        {
            get
            {
                return _lDefaultConfigID;
            }
        }

        /// <summary>
        /// Releases only the tracking properties. Field values, meters and files remain as they
        /// are.
        /// </summary>
        public void Clear()
        {
            ClearTGProperties();
        }
        
		/// <summary>
		/// Clears the entry types before dropping the reference. The created flag stays set, so the
		/// getter does not rebuild them afterwards.
		/// </summary>
		public void ClearTGProperties()
		{
			if(_oTGProperties != null)
			{
				_oTGProperties.Clear();
				_oTGProperties = null;
			}
		}

		
		/// <summary>
		/// Reads the row with a query built by concatenating the integer ID. On a miss, the fields
		/// are reset to new-model defaults: ID 0 so the next Save inserts, Active true and header
		/// ID 1. Cached meters, tracking properties and files are not touched either way.
		/// </summary>
		public bool Load(int lModelID)
		{
            bool functionReturnValue = false;
            string sSQL = string.Empty;
            Results oResults = null;
            sSQL = "SELECT * FROM ICModels WHERE ModelID = " + lModelID.ToString();
            if (!Connection.GetResults(sSQL, out oResults))
            {
                //Not found
                functionReturnValue = false;

                _lModelID = 0;
                Model = "";
                Description = "";
                MakeID = 0;
                ModelCategoryID = 0;
                Remarks = "";
                TrackingValueGroupID = 0;
                Active = true;
                _lDefaultConfigID = -1;


                _bIsHost = false;
                _bIsAccessory = false;
                _bIsMetered = false;
                _bRequireMeteronServiceCalls = false;
                _lPriorityID = 0;
                _dPriorityWeight = 0d;
                _bUseSystemCBCAParams = true;
                _iCallAlertNoCalls = 0;
                _iCallAlertNoClicks = 0;
                _iCallAlertNoDays = 0;
                _iCallBackNoDays = 0;
                _iCallBackNoClicks = 0;
                _sMeterInstructions = "";
                _lDBFileHeaderID = 1;
                _lNoteID = 0;
                _lNoteFlag = 0;
                _dtIntroductionDate = DateNull;
                _dtMfgDiscontinuedDate = DateNull;
                _dtServiceDiscontinuedDate = DateNull;
            }
            else
            {
                functionReturnValue = true;

                _lModelID = oResults.FieldValueInt("ModelID");
                Model = oResults.FieldValueString("Model");
                Description = oResults.FieldValueString("Description");
                MakeID = oResults.FieldValueInt("MakeID");
                ModelCategoryID = oResults.FieldValueInt("ModelCategoryID");
                Remarks = oResults.FieldValueString("Remarks");
                Active = oResults.FieldValueBool("Active");

                _bIsHost = oResults.FieldValueBool("IsHost");
                _bIsAccessory = oResults.FieldValueBool("IsAccessory");
                _bIsMetered = oResults.FieldValueBool("IsMetered");
                _bRequireMeteronServiceCalls = oResults.FieldValueBool("RequireMeteronServiceCalls");
                _lPriorityID = oResults.NZFieldValueInt("PriorityID");
                _dPriorityWeight = oResults.NZFieldValueDouble("PriorityWeight");

                _bUseSystemCBCAParams = oResults.NZFieldValueBool("UseSystemCBCAParams");
                _iCallAlertNoCalls = oResults.NZFieldValueInt("CANoCalls");
                _iCallAlertNoClicks = oResults.NZFieldValueForceInt("CANoClicks");
                _iCallAlertNoDays = oResults.NZFieldValueInt("CANoDays");
                _iCallBackNoDays = oResults.NZFieldValueInt("CBNoDays");
                _iCallBackNoClicks = oResults.NZFieldValueForceInt("CBNoClicks");
                _sMeterInstructions = oResults.FieldValueString("MeterInstructions");
                _lDBFileHeaderID = oResults.FieldValueInt("DBFileHeaderID");
                _lNoteID = oResults.NZFieldValueInt("NoteID");
                _lNoteFlag = oResults.FieldValueInt("NoteFlag");
                _dtIntroductionDate = oResults.NZFieldValueDateTime("IntroductionDate");
                _dtMfgDiscontinuedDate = oResults.NZFieldValueDateTime("MfgDiscontinuedDate");
                _dtServiceDiscontinuedDate = oResults.NZFieldValueDateTime("ServiceDiscontinuedDate");
            }
            // The results are closed whether or not the row was found.
            Connection.CloseResults(oResults);
            return functionReturnValue;
        }
        
		/// <summary>
		/// Writes the model row, then its meters and tracking properties, in one transaction and
		/// returns the model ID. ID is updated only after the commit. If any step throws, the
		/// finally block rolls back and ID keeps its previous value, which is 0 for a new model.
		/// </summary>
		public int Save()
		{
            SQLStatement sqlStmt = null;
            bool bTransBegun = false;
            CoTG objTGPropLink = null;

            try
            {
                // Enforces, before the row is built, that meter readings are required only for
                // metered models.
                if (!_bIsMetered && _bRequireMeteronServiceCalls)
                {
                    _bRequireMeteronServiceCalls = false;
                }
                Connection.BeginTrans(ME_NAME + ".Save", ref bTransBegun);
                sqlStmt = new SQLStatement();
                sqlStmt.Reset("ICModels");
                sqlStmt.addString("Model", Model);
                sqlStmt.addString("Description", Description);
                sqlStmt.addInt("MakeID", MakeID);
                sqlStmt.addInt("ModelCategoryID", ModelCategoryID);
                sqlStmt.addBool("IsHost", _bIsHost);
                sqlStmt.addBool("IsAccessory", _bIsAccessory);
                sqlStmt.addBool("IsMetered", _bIsMetered);
                sqlStmt.addBool("RequireMeteronServiceCalls", _bRequireMeteronServiceCalls);
                sqlStmt.addZNInt("PriorityID", _lPriorityID);
                sqlStmt.addDouble("PriorityWeight", _dPriorityWeight);
                sqlStmt.addBool("UseSystemCBCAParams", _bUseSystemCBCAParams);
                sqlStmt.addInt("CANoCalls", _iCallAlertNoCalls);
                sqlStmt.addInt("CANoClicks", _iCallAlertNoClicks);
                sqlStmt.addInt("CANoDays", _iCallAlertNoDays);
                sqlStmt.addInt("CBNoDays", _iCallBackNoDays);
                sqlStmt.addInt("CBNoClicks", _iCallBackNoClicks);
                sqlStmt.addString("Remarks", Remarks);
                sqlStmt.addBool("Active", Active);
                sqlStmt.addZNInt("NoteID", NoteID);
                sqlStmt.addInt("NoteFlag", NoteFlag);
                sqlStmt.addString("MeterInstructions", _sMeterInstructions);
                sqlStmt.addZNDate("IntroductionDate", IntroductionDate);
                sqlStmt.addZNDate("MfgDiscontinuedDate", MfgDiscontinuedDate);
                sqlStmt.addZNDate("ServiceDiscontinuedDate", ServiceDiscontinuedDate);
                // UpdatorID and LastUpdate are written on every save, and the creator columns only
                // on insert. GETDATE() is passed as prepared text, so the database server supplies
                // the time.
                sqlStmt.addString("UpdatorID", Common.AppUserName);
                sqlStmt.addPreparedString("LastUpdate", "GETDATE()");
                if (_lModelID == 0)
                {
                    sqlStmt.addString("CreatorID", Common.AppUserName);
                    sqlStmt.addPreparedString("CreateDate", "GETDATE()");
                    // The value returned by the insert becomes the working ID used by the meter
                    // and tracking saves below.
                    _lTempModelID = Connection.ExecuteStatement(sqlStmt, SQLStatement.StatementType.Insert, true);
                }
                else
                {
                    _lTempModelID = _lModelID;
                    sqlStmt.Where.Append("ModelID = [@ModelID]");
                    sqlStmt.Where.addInt("@ModelID", _lTempModelID);
                    Connection.ExecuteStatement(sqlStmt, SQLStatement.StatementType.Update, false);
                }
                sqlStmt = null;
                
                // Meters are saved only if the Meters property was accessed. Stored meters that
                // were never loaded are left untouched.
                if (_objMeters != null)
                {
                    // When the model is not metered, every loaded meter is flagged as deleted
                    // before SaveModelMeter runs.
                    if (!_bIsMetered)
                    {
                        for (int nObj = 0; nObj < _objMeters.Count; nObj++)
                        {
                            _objMeters[nObj].Deleted = true;
                        }
                    }
                    _objMeters.SaveModelMeter(_lTempModelID);
                }
                if (System.Convert.ToDouble(DG.DB.Utils.Core.GetRegValue(0, "Config\\S/H", "EnableCustomProperties")) 
                    > 0 && _bCreateTGPropertiesCalled)
                {
                    // Because the created flag is set, this getter only returns the cached object
                    // and never rebuilds it here.
                    if (TGProperties != null)
                    {
                        TGProperties.Parent = this;
                        TGProperties.Save();
                    }
                    else
                    {
                        // With the properties discarded, the model's configuration link is set to
                        // IDNull instead.
                        objTGPropLink = new CoTG();
                        objTGPropLink.UpdateTrackingConfigLink(DG.DB.Utils.Basic.IDNull, _lTempModelID, 3);
                        objTGPropLink = null;
                    }
                }

                Connection.CommitTrans(ME_NAME + ".Save", ref bTransBegun);
                _lModelID = _lTempModelID;
                return _lModelID;
            }
            finally
            {
                if (bTransBegun)
                {
                    Connection.RollbackTrans(ME_NAME + ".Save", bTransBegun);
                }
            }
        }
		/// <summary>
		/// Runs IC_Models_Merge in a transaction and hands back its result set and output severity
		/// through the ref parameters. Example: if rows come back with severity 2, verify mode
		/// gives false and a real merge gives true. With severity 1, both give false. With no rows,
		/// both give true.
		/// </summary>
		public bool Merge(int lMergeID, int lMergeIntoID, bool bVerifyMode, ref DG.DB.Results oResultSet, ref int nErrSeverity)
        {
            bool functionReturnValue = false;
            bool bTransBegun = false;
            Command cmd = null;

            try
            {
                functionReturnValue = false;
                Connection.BeginTrans(ME_NAME + ".Merge", ref bTransBegun);
                cmd = new Command();
                cmd.SetProcedure("IC_Models_Merge", 5);
                cmd.AddID("@vi_MergeID", lMergeID);
                cmd.AddID("@vi_MergeIntoID", lMergeIntoID);
                cmd.AddBool("@vb_VerifyMode", bVerifyMode);
                cmd.AddString("@vs_User", Common.AppUserName, 10);
                // The caller's severity is sent as the output parameter's starting value, and it
                // is overwritten from that parameter after execution.
                cmd.AddInt("@ri_Msg_Severity", nErrSeverity, Command.ParameterDirection.Output);
                Connection.ExecuteCommandWithRs(cmd, out oResultSet);
                nErrSeverity = cmd.NZParameterInt("@ri_Msg_Severity");
                if (bVerifyMode)
                {
                    functionReturnValue = !oResultSet.HasMoreRecords();
                }
                else
                {
                    functionReturnValue = !oResultSet.HasMoreRecords() || !(nErrSeverity == 1);
                }
                cmd = null;
                Connection.CommitTrans(ME_NAME + ".Merge", ref bTransBegun);
            }
            finally
            {
                if (bTransBegun)
                {
                    Connection.RollbackTrans(ME_NAME + ".Merge", bTransBegun);
                }
            }

            return functionReturnValue;
        }
        /// <summary>
        /// When the collector finalises the model, this clears the tracking properties and disposes
        /// the files object. Meters are only dereferenced.
        /// </summary>
        ~CoICModel()
        {
            if (_oTGProperties != null)
            {
                _oTGProperties.Clear();
            }
            _oTGProperties = null;
            _objMeters = null;
            if (_oDBFiles != null)
            {
                _oDBFiles.Dispose();
                _oDBFiles = null;
            }
        }
        /// <summary>
        /// Builds the listing query that joins each model to its make and category names, sorted by
        /// Model.
        /// </summary>
        public static string GetQuery(bool bNoResults)
        {
            System.Text.StringBuilder sbSQL = new System.Text.StringBuilder();

            sbSQL.Append("SELECT " + "mo.Model, " + "mo.Description, " + "ma.Make, " + "mc.ModelCategory, " + 
                "mo.IsHost, " + "mo.IsAccessory, " + "mo.Active " +
                "FROM " + "ICModels mo " + "INNER JOIN ICMakes ma ON ma.MakeID = mo.MakeID " +
                "INNER JOIN ICModelCategories mc ON mc.ModelCategoryID = mo.ModelCategoryID ");
            if (bNoResults)
            {
                // Appended straight after the last join, this becomes part of the category join's
                // ON clause. Only a model with ID -1 can match, so the query returns the column
                // layout with no rows.
                sbSQL.Append(" AND mo.ModelID = -1 ");
            }

            sbSQL.Append(" ORDER BY Model");
            return sbSQL.ToString();
        }
        /// <summary>
        /// Looks a model up by its Model text through a bound parameter. It reads ModelID from the
        /// first row returned, or returns IDNull when nothing matches. The finally block closes the
        /// results on both paths.
        /// </summary>
        public static int GetIdForNumber(string sModel)
        {
            Results oResults = null;
            try
            {
                SQLString sqlString = new SQLString();

                sqlString.Append(" SELECT ModelID " + 
                    " FROM ICModels " +
                    " WHERE Model = [@Model]");
                sqlString.addString("@Model", sModel);
                if (Connection.ExecuteSQLStringWithRs(sqlString, out oResults))
                {
                    return oResults.FieldValueID("ModelID");
                }
                else
                {
                    return DG.DB.Utils.Basic.IDNull;
                }
            }
            finally
            {
                Connection.CloseResults(oResults);
            }
        }
        /// <summary>
        /// Same lookup as GetIdForNumber, restricted to one MakeID as well as the Model text.
        /// </summary>
        public static int GetIdForNumberAndMakeId(string sModel, int iMakeID)
        {
            Results oResults = null;
            try
            {
                SQLString sqlString = new SQLString();

                sqlString.Append(" SELECT ModelID " +
                    " FROM ICModels " +
                    " WHERE Model = [@Model] " + 
                    " AND MakeID = [@MakeID] ");
                sqlString.addString("@Model", sModel);
                sqlString.addInt("@MakeID", iMakeID);
                if (Connection.ExecuteSQLStringWithRs(sqlString, out oResults))
                {
                    return oResults.FieldValueID("ModelID");
                }
                else
                {
                    return DG.DB.Utils.Basic.IDNull;
                }
            }
            finally
            {
                Connection.CloseResults(oResults);
            }
        }
        private int _lModelID;
		private string _sMeterInstructions = string.Empty;
        private string _sDescription;
		private System.DateTime _dtIntroductionDate = DateNull;
		private System.DateTime _dtMfgDiscontinuedDate = DateNull;
		private System.DateTime _dtServiceDiscontinuedDate = DateNull;
        private bool _bIsHost;
        private bool _bIsAccessory;
        private bool _bIsMetered;
        private int _lPriorityID;
        private double _dPriorityWeight;
        private bool _bRequireMeteronServiceCalls;
        private bool _bUseSystemCBCAParams;
        private int _iCallBackNoDays;
        private int _iCallBackNoClicks;
        private int _iCallAlertNoDays;
        private int _iCallAlertNoCalls;
        private int _iCallAlertNoClicks;
        private int _lNoteID;
        private int _lNoteFlag;
        /// <summary>
        /// Working ID during Save, exposed through LinkID.
        /// </summary>
        private int _lTempModelID;
	
		private CoShTGEntryTypes _oTGProperties = null;
        /// <summary>
        /// Set once tracking properties have been created. From then on the getter never rebuilds
        /// them, and Save writes them or clears their link.
        /// </summary>
        private bool _bCreateTGPropertiesCalled;
        private int _lDefaultConfigID;
		
		private CoMTMeters _objMeters;
        private bool _bHasDBFiles;
        /// <summary>
        /// get_HasDBFiles(false) reports files only when this differs from 1, the value a new
        /// object and a missed Load both use.
        /// </summary>
        private int _lDBFileHeaderID = 1;
        private CoSHDBFiles _oDBFiles;
    }
}
