/*
 * Holds one period when an agent is unavailable, with an optional backup technician and an
 * activity code, and writes it to SHAgentUnavailableHistory. LoadRS fills it from a result row
 * that already carries the backup technician's name. Otherwise the name is looked up in SHAgents
 * on first read and cached. Save runs only when IsDirty is set, and chooses insert, update or
 * delete from ID and Deleted.
 */
using System;
using System.Runtime.InteropServices;
using DG.Utils;
using DG.DB;

namespace DG.EA.BL
{
    using DG.Environment;

    [ProgId("CoSHAgentUnavailableDate_NET.CoSHAgentUnavailableDate")]
    public class CoSHAgentUnavailableDate : DG.Utils.ICoCollectable
    {
        private const string ME_NAME = "CoSHAgentUnavailableDate";

        public int ID { get => _lID; set { _lID = value; } }
        public int AgentID { get => _lAgentID; set { _lAgentID = value; } }
        /// <summary>
        /// Changing the ID clears the cached-name flag, so the next read of BackupTechnician
        /// queries the name again.
        /// </summary>
        public int BackupTechnicianID { get => _lBackupTechnicianID; set { _lBackupTechnicianID = value; _bBackupTechnicianKnown = false; } }
        /// <summary>
        /// Empty when no backup is set, meaning an ID of zero or below. Otherwise it returns the
        /// cached name, which is looked up once if not yet known.
        /// </summary>
        public string BackupTechnician
        {
            get
            {
                string vntRetVal = string.Empty ;

				if (_lBackupTechnicianID > 0)
				{
					if (_bBackupTechnicianKnown == true)
					{
						vntRetVal = _sBackupTechnician;
					}
					else
					{
						LookupBackupTechnicianString();
						vntRetVal = _sBackupTechnician;
					}
				}
         return vntRetVal;
            }
        }
    public DateTime UnavailableFrom { get => _dUnavailableFrom; set { _dUnavailableFrom = value; } }
    public DateTime UnavailableTo { get => _dUnavailableTo; set { _dUnavailableTo = value; } }
    public string Description { get => _sDescription; set { _sDescription = value; } }
    public bool IsDirty { get => _bIsDirty; set { _bIsDirty = value; } }
    public bool Deleted { get => _bDeleted; set { _bDeleted = value; } }
    public int ActivityCodeID { get => _lActivityCodeID; set => _lActivityCodeID = value; }
    public string ActivityCodeDescription { get => _strActivityCodeDesc; set => _strActivityCodeDesc = value; }

        private int _lID = 0;
        private int _lAgentID = 0;
        private int _lBackupTechnicianID = 0;
        /// <summary>
        /// True once _sBackupTechnician matches _lBackupTechnicianID, whether it came from LoadRS
        /// or a lookup.
        /// </summary>
        private bool _bBackupTechnicianKnown = false;
        private DateTime _dUnavailableFrom = DG.DB.Utils.Basic.DateNull;
        private DateTime _dUnavailableTo = DG.DB.Utils.Basic.DateNull;
        private string _sDescription = string.Empty;
        private bool _bIsDirty = false;
        private bool _bDeleted = false;
        private string _sBackupTechnician = string.Empty;
        private int _lActivityCodeID = 0;
        private string _strActivityCodeDesc = string.Empty;

        /// <summary>
        /// Reads PrefFullName for the backup ID, and the name becomes empty when no row comes back.
        /// The flag is set in both cases, so a missing agent is not queried again until the ID
        /// changes.
        /// </summary>
        private void LookupBackupTechnicianString()
        {
            string vntSQL = string.Empty;
			DG.DB.Results objRs = null ;

			vntSQL = "SELECT PrefFullName FROM SHAgents WHERE AgentID = " + _lBackupTechnicianID;
			if (DG.DB.Connection.GetResults(vntSQL, out objRs ) == true)
			{
				_sBackupTechnician = objRs.NZFieldValueString("PrefFullName");
			}
			else
			{
				_sBackupTechnician = "";
			}
			DG.DB.Connection.CloseResults(objRs);
			_bBackupTechnicianKnown = true;

        }


        public void Save()
        {
            SQLStatement oSQL = null;
            // A clean entry is not written at all.
            if (this.IsDirty == true)
            {

                oSQL = new SQLStatement();
                oSQL.Reset("SHAgentUnavailableHistory");
                oSQL.addInt("AgentID", this.AgentID);
                oSQL.addDateTime("UnavailableFrom", this.UnavailableFrom);
                oSQL.addDateTime("UnavailableTo", this.UnavailableTo);
                oSQL.addString("Description", this.Description);
                oSQL.addPreparedString("LastUpdate", "GETDATE()");
                oSQL.addString("UpdatorID", Common.AppUserName);
                oSQL.addZNInt("BackupTechnicianID", this.BackupTechnicianID);
                oSQL.addInt("ActivityCodeID", this.ActivityCodeID);

                // ID 0 means the entry is not yet stored. The insert runs and its returned key
                // becomes ID, so a later Save updates that row.
                if (this.ID == 0)
                {
                    oSQL.addPreparedString("CreateDate", "GETDATE()");
                    oSQL.addString("CreatorID", Common.AppUserName);
                    this.ID = Connection.ExecuteStatement(oSQL, SQLStatement.StatementType.stINSERT);
                }
                else if (this.Deleted == false)
                {
                    oSQL.Where.Append("UnavailableHistoryID = [@UnavailableHistoryID]");
                    oSQL.Where.addInt("@UnavailableHistoryID", this.ID);
                    Connection.ExecuteStatement(oSQL, SQLStatement.StatementType.stUPDATE);
                }
                else if (this.Deleted == true)
                {
                    oSQL.Where.Append("UnavailableHistoryID = [@UnavailableHistoryID]");
                    oSQL.Where.addInt("@UnavailableHistoryID", this.ID);
                    Connection.ExecuteStatement(oSQL, SQLStatement.StatementType.stDELETE);
                }
                // Cleared after any write, so a repeat Save does nothing until IsDirty is set
                // again.
                IsDirty = false;
                oSQL = null;
            }
        }

        public void LoadRS(Results rs)
        {
            this.ID = rs.FieldValueInt("UnavailableHistoryID");
            this.AgentID = rs.FieldValueInt("AgentID");
            this.UnavailableFrom = rs.FieldValueDateTime("UnavailableFrom");
            this.UnavailableTo = rs.FieldValueDateTime("UnavailableTo");
            this.Description = rs.FieldValueString("Description");
            // Order matters here. Assigning BackupTechnicianID clears the known flag, so the name
            // and flag must be set after it, or the next read would query SHAgents again.
            this.BackupTechnicianID = rs.NZFieldValueInt("BackupTechnicianID");
            this._sBackupTechnician = rs.NZFieldValueString("BackupTechnician");
            this._bBackupTechnicianKnown = true;
            this.ActivityCodeID  = rs.FieldValueInt("ActivityCodeID");
            this.ActivityCodeDescription = rs.FieldValueString("ActivityCodeDescription");

        }

    }

}
