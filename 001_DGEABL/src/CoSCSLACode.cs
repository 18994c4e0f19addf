using System;
using DG.DB;
using DG.Utils;
using DG.DB.Utils;
using DG.Exceptions;
using DG.Resources;

namespace DG.EA.BL
{
    using DG.Environment;
    /// <summary>
    /// CoSCSLACode handles interaction with the SCSLACodes table.
    /// </summary>
    public class CoSCSLACode
    {
        private const string ME_NAME = "CoSCSLACode";
        /// This class handles interaction with the SCSLACodes table.
        private int _iSLACodeID = Basic.IDNull;
        /// <summary>
        /// Cache for ServiceHourCode; it stays empty until first read.
        /// </summary>
        private string _sServiceHourCode = "";

        /// <summary>
        /// The unique identifier for this object.
        /// </summary>
        public int ID { get { return _iSLACodeID; } }

        /// <summary>
        /// The Number associated with this SLA code.
        /// </summary>
        public string SLACode { get; set; } = "";

        /// <summary>
        /// The Description associated with this SLA code.
        /// </summary>
        public string Description { get; set; } = "";

        /// <summary>
        /// The target response time associated with this SLA code.
        /// </summary>
        public int ResponseTime { get; set; }

        /// <summary>
        /// The target resolution time associated with this SLA code.
        /// </summary>
        public int ResolutionTime { get; set; }

        /// <summary>
        /// The record ID of the ServiceHourCode that is tied to this SLA code.
        /// This is primarily used to define the service hours schedule.
        /// </summary>
        public int ServiceHourCodeID { get; set; } = Basic.IDNull;

        /// <summary>
        /// The friendly name of the ServiceHourCode for this SLA code.
        /// This is primarily used to define the service hours schedule.
        /// </summary>
        public string ServiceHourCode
        {
            get
            {
                // Looked up once and then cached. Changing ServiceHourCodeID afterwards does not
                // refresh the cached name.
                if(string.IsNullOrEmpty(_sServiceHourCode) && ServiceHourCodeID != Basic.IDNull)
                {
                    _sServiceHourCode = Connection.GetSingleDBValueString("ServiceHourCode", "SHServiceHourCodes", "ServiceHourCodeID=" + ServiceHourCodeID.ToString());
                }
                return _sServiceHourCode;
            }
        }

        /// <summary>
        /// A flag to determine whether this SLACode is active or not.
        /// If the SLACode is inactive, then it should not be available to link with contracts.
        /// </summary>
        public bool Active { get; set; } = true;

        /// <summary>
        /// Initializes a new instance of the CoSCSLACode class.
        /// </summary>
        public CoSCSLACode()
        {

        }

        /// <summary>
        /// Initializes a new instance of the CoSCSLACode class using an existing database ID.
        /// </summary>
        /// <param name="ID"></param>
        public CoSCSLACode(int ID)
        {
            this.Load(ID);
        }

        /// <summary>
        /// Loads the specified SLA code.
        /// </summary>
        /// <param name="iSLACodeID"></param>
        public void Load(int iSLACodeID)
        {
            // IDNull resets the values without a query. ID itself is not reset, so a loaded object
            // keeps its previous ID.
            if (iSLACodeID == Basic.IDNull)
            {
                SLACode = "";
                Description = "";
                ServiceHourCodeID = Basic.IDNull;
                ResponseTime = 0;
                ResolutionTime = 0;
                Active = true;
                return;
            }

            Results rs = null;

            SQLString oSQLString = new SQLString("SELECT * FROM SCSLACodes WHERE SLACodeID = [@SLACodeID]");
            oSQLString.addInt("@SLACodeID", iSLACodeID);

            try
            {
                if (Connection.ExecuteSQLStringWithRs(oSQLString, out rs))
                {
                    // ID is set only when the row is found; a missing row leaves every field
                    // unchanged.
                    _iSLACodeID = iSLACodeID;
                    SLACode = rs.FieldValueString("SLACode");
                    Description = rs.FieldValueString("Description");
                    ServiceHourCodeID = rs.FieldValueInt("ServiceHourCodeID");
                    ResponseTime = rs.NZFieldValueInt("ResponseTime");
                    ResolutionTime = rs.NZFieldValueInt("ResolutionTime");
                    Active = rs.FieldValueBool("Active");
                }
            }
            finally
            {
                Connection.CloseResults(rs);
                oSQLString = null;
                rs = null;
            }
        }

        /// <summary>
        /// Saves the SLA code to the database.
        /// </summary>
        public int Save()
        {
            Boolean bTransStarted = false;
            SQLStatement oSQLStatement = null;

            try
            {
                //check rights
                if (_iSLACodeID == Basic.IDNull)
                    Core.CheckRights("SCSLACodes", Core.CO_RIGHTS_ENUM.OBJ_ADDONLY);
                else
                    Core.CheckRights("SCSLACodes", Core.CO_RIGHTS_ENUM.OBJ_UPDATEONLY);

                //save
                oSQLStatement = new SQLStatement();
                oSQLStatement.Reset("SCSLACodes");

                oSQLStatement.addString("SLACode", this.SLACode);
                oSQLStatement.addString("Description", this.Description);
                oSQLStatement.addInt("ServiceHourCodeID", this.ServiceHourCodeID);
                // A zero time goes through addZNInt, so an unset target is not stored as a
                // zero-minute target.
                oSQLStatement.addZNInt("ResponseTime", this.ResponseTime);
                oSQLStatement.addZNInt("ResolutionTime", this.ResolutionTime);
                oSQLStatement.addBool("Active", this.Active);

                //Auomatically set "update" (and create if new record) values when saving. 
                oSQLStatement.addString("UpdatorID", Common.AppUserName);

                Connection.BeginTrans("SCSLACode", ref bTransStarted);
                if (this._iSLACodeID == Basic.IDNull)
                {
                    oSQLStatement.addString("CreatorID", Common.AppUserName);
                    // The insert returns the new identity, which moves this object into update
                    // mode for later saves.
                    this._iSLACodeID = Connection.ExecuteStatement(oSQLStatement, SQLStatement.StatementType.Insert, true);
                }
                else
                {
                    oSQLStatement.addPreparedString("LastUpdate", "GETDATE()");
                    oSQLStatement.Where.Append("SLACodeID = [@SLACodeID]");
                    oSQLStatement.Where.addInt("@SLACodeID", this._iSLACodeID);
                    Connection.ExecuteStatement(oSQLStatement, SQLStatement.StatementType.Update);
                }
                Connection.CommitTrans("SCSLACode", ref bTransStarted);
                return this._iSLACodeID;
            }
            finally
            {
                if (bTransStarted == true)
                    Connection.RollbackTrans("SCSLACode", bTransStarted);
            }
        }

        /// <summary>
        /// Deletes the SLA code from the database.
        /// </summary>
        public static void Delete(int iSLACodeID)
        {
            // Verify ID saved for this class.
            if (iSLACodeID == Basic.IDNull)
                return;

            //check rights
            Core.CheckRights("SCSLACodes", Core.CO_RIGHTS_ENUM.OBJ_DELETEONLY);

            //delete record from database
            string sSQL = "DELETE FROM SCSLACodes WHERE SLACodeID = " + iSLACodeID.ToString();
            Connection.Execute(sSQL);
        }

        /// <summary>
        /// Retrieves SLA record associated with the given SLA Code.
        /// </summary>
        /// <param name="sSLACode"></param>
        /// <returns></returns>
        public static int GetIDForNumber(string sSLACode)
        {
            Results rs = null;

            try
            {
                SQLString oSQLString = new SQLString();
                oSQLString.Append("SELECT SLACodeID FROM SCSLACodes WHERE SLACode = [@SLACode]");
                oSQLString.addString("@SLACode", sSLACode);
                if (Connection.ExecuteSQLStringWithRs(oSQLString, out rs))
                    return rs.FieldValueInt("SLACodeID");
                else
                    return Basic.IDNull;
            }
            finally
            {
                Connection.CloseResults(rs);
            }
        }
    }
}
