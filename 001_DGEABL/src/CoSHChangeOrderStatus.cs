/*
 * Represents one change order status and reads, writes and removes its row in
 * SHChangeOrderStatuses. Load fills the fields from the row with the given ID. Save checks rights
 * and name uniqueness before inserting or updating, and Delete removes the row unless it is a
 * system status. The private ID stays Basic.IDNull until Load finds a row or Save inserts one, and
 * Save and Delete key everything on that value.
 */
using DG.Utils;
using DG.DB;
using DG.DB.Utils;
using DG.Exceptions;
using DG.Resources;

namespace DG.EA.BL {
    using DG.Environment;
    public class CoSHChangeOrderStatus {

        private bool _bSystemStatus = false;

        public const string ME_NAME = "CoSHChangeOrderStatus";

        /// <summary>
        /// Basic.IDNull marks an unsaved status. Save uses this value to choose between add and
        /// update rights, and between insert and update.
        /// </summary>
        private int _iChangeOrderStatusID = Basic.IDNull;
        public int ChangeOrderStatusID { get { return this._iChangeOrderStatusID; } }

        private string _sChangeOrderStatus = "";
        public string ChangeOrderStatus { get { return this._sChangeOrderStatus; } set { this._sChangeOrderStatus = value; } }

        private string _sDescription = "";
        public string Description { get { return this._sDescription; } set { this._sDescription = value; } }


        public bool SystemStatus { get { return _bSystemStatus; } }

        private bool _bOpenStatus = true;
        public bool OpenStatus { get { return _bOpenStatus; } set { _bOpenStatus = value; } }

        private bool _bActive = true;
        public bool Active { get { return _bActive; } set { _bActive = value; } }

        public void Load(int iID) {
            SQLString oSQLString = new SQLString();
            oSQLString.Append("SELECT * FROM SHChangeOrderStatuses WHERE ChangeOrderStatusID = [@ChangeOrderStatusID]");
            oSQLString.addID("@ChangeOrderStatusID", iID);
            Results rsChangeOrderStatus;
            // When no row matches, every field keeps its earlier value, including the ID.
            if(Connection.ExecuteSQLStringWithRs(oSQLString, out rsChangeOrderStatus)) {
                this._iChangeOrderStatusID = rsChangeOrderStatus.FieldValueID("ChangeOrderStatusID");
                this._sChangeOrderStatus = rsChangeOrderStatus.FieldValueString("ChangeOrderStatus");
                this._sDescription = rsChangeOrderStatus.FieldValueString("Description");
                this._bSystemStatus = rsChangeOrderStatus.FieldValueBool("SystemStatus");
                this._bOpenStatus = rsChangeOrderStatus.FieldValueBool("OpenStatus");
                this._bActive = rsChangeOrderStatus.FieldValueBool("Active");
            }
            Connection.CloseResults(rsChangeOrderStatus);
        }

        public void Save() {
            // Add rights are checked for new records and update rights for existing ones, before
            // any query runs.
            if(this._iChangeOrderStatusID == Basic.IDNull) {
                Core.CheckRights("SHChangeOrderStatuses", Core.CO_RIGHTS_ENUM.OBJ_ADDONLY);
            } else {
                Core.CheckRights("SHChangeOrderStatuses", Core.CO_RIGHTS_ENUM.OBJ_UPDATEONLY);
            }
            //Check that another status with the same name doesn't already exist.
            SQLString sqlCheckDuplicate = new SQLString();
            // Returns a row, read as true, when another status already uses this name. For an
            // existing record its own row is excluded, so saving it unchanged is not reported as a
            // duplicate.
            sqlCheckDuplicate.Append("SELECT CAST(1 AS BIT) FROM SHChangeOrderStatuses WHERE ChangeOrderStatus = [@ChangeOrderStatus]");
            sqlCheckDuplicate.addString("@ChangeOrderStatus", this._sChangeOrderStatus);
            if(this._iChangeOrderStatusID != Basic.IDNull) {
                sqlCheckDuplicate.Append(" AND ChangeOrderStatusID <> [@ChangeOrderStatusID]");
                sqlCheckDuplicate.addID("@ChangeOrderStatusID", this._iChangeOrderStatusID);
            }
            if(Connection.GetSingleDBValueNZBool(sqlCheckDuplicate.getSQLString()) == true) {
                // Thrown before any write, so a duplicate name leaves the table untouched.
                throw new InformationalException(Strings.MessageStringGet("CoSHChangeOrderStatus", "TheChangeOrderStatusSchangeorderstatusAlreadyExists", _sChangeOrderStatus));
            }

            SQLStatement oSQLStatement = new SQLStatement("SHChangeOrderStatuses");
            oSQLStatement.addString("ChangeOrderStatus", this._sChangeOrderStatus);
            oSQLStatement.addString("Description", this._sDescription);
            // Every save writes SystemStatus as false, even when updating a row loaded as a system
            // status.
            oSQLStatement.addBool("SystemStatus", false);
            oSQLStatement.addBool("OpenStatus", this._bOpenStatus);
            oSQLStatement.addBool("Active", this._bActive);
            oSQLStatement.addString("UpdatorID", Common.AppUserName);
            oSQLStatement.addPreparedString("LastUpdate", "GETDATE()");

            // An existing record keeps its CreatorID and CreateDate, since only the insert branch
            // adds them.
            if(this._iChangeOrderStatusID != Basic.IDNull) { //update status
                oSQLStatement.Where.Append("ChangeOrderStatusID = [@ChangeOrderStatusID]");
                oSQLStatement.Where.addID("@ChangeOrderStatusID", this._iChangeOrderStatusID);
                Connection.ExecuteStatement(oSQLStatement, SQLStatement.StatementType.Update);
            } else { //insert status
                oSQLStatement.addString("CreatorID", Common.AppUserName);
                oSQLStatement.addPreparedString("CreateDate", "GETDATE()");
                // The returned value becomes the ID, so a later Save or Delete on this instance
                // targets the new row.
                this._iChangeOrderStatusID = Connection.ExecuteStatement(oSQLStatement, SQLStatement.StatementType.Insert);
            }
        }

        /// <summary>
        /// Does nothing for a status loaded as a system status. Otherwise it checks delete rights
        /// and removes the row.
        /// </summary>
        public void Delete() {
            //do not allow deletion of system statuses
            if(this._bSystemStatus == false) {
                Core.CheckRights("SHChangeOrderStatuses", Core.CO_RIGHTS_ENUM.OBJ_DELETEONLY);
                SQLStatement oSQLStatement = new SQLStatement("SHChangeOrderStatuses");
                // SystemStatus = 0 in the filter keeps a row from being deleted when the database
                // marks it as a system status, whatever this object holds.
                oSQLStatement.Where.Append("ChangeOrderStatusID = [@ChangeOrderStatusID] AND SystemStatus = 0");
                oSQLStatement.Where.addID("@ChangeOrderStatusID", this._iChangeOrderStatusID);
                Connection.ExecuteStatement(oSQLStatement, SQLStatement.StatementType.Delete);
            }
        }
    }
}
