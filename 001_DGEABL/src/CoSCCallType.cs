/*
 * Represents one row of SCCallTypes as editable properties, with Load to read a row by ID, Save to
 * insert or update it, and Delete to remove a row by ID. A CallTypeID equal to IDNull marks an
 * unsaved record. Save uses that value to choose between the Add and Edit rights checks and
 * between an insert and an update. After the commit, Save stores the new ID, so a second Save
 * updates the same row. Save and Delete both run inside a transaction, and the finally block rolls
 * it back if the flag is still set.
 */
using DG.DB;
using DG.Utils;
using System;
using System.Linq;
using System.Runtime.InteropServices;

namespace DG.EA.BL
{
    using DG.Environment;
    [ProgId("CoSCCallType_NET.CoSCCallType")]
    public class CoSCCallType
    {
        #region "------ Private Declarations ------"

        public const string ME_NAME = "CoSCCallType";
        /// <summary>
        /// Holds the raw stored duration, where 0 means not set. The getter reports 60 for 0, but
        /// Save writes this raw field, so an unset duration stays 0 in the table.
        /// </summary>
        private int _EstDuration = 0;

        #endregion

        #region "------ General Properties ------"

        public int CallTypeID { get; set; } = DG.DB.Utils.Basic.IDNull;
        public string CallType { get; set; } = String.Empty;
        public string Description { get; set; } = String.Empty;
        public string Category { get; set; } = String.Empty;
        public int PriorityID { get; set; } = DG.DB.Utils.Basic.IDNull;
        public bool Active { get; set; } = true;
        public int ActivityCodeID { get; set; } = DG.DB.Utils.Basic.IDNull;
        public string Icon { get; set; } = String.Empty;
        /// <summary>
        /// Any nonzero value is returned as it is, negatives included: a stored 45 reads as 45, and
        /// a stored 0 reads as 60.
        /// </summary>
        public int EstDuration
        {
            get
            {
                // If they don't set the estimate time, make it an hour.
                if (_EstDuration != 0)
                {
                    return _EstDuration;
                }
                else
                {
                    return 60;
                }
            }
            set
            {
                _EstDuration = value;
            }
        }
        public bool Escalate { get; set; }

        #endregion

        #region "------ Public Methods ------"

        /// <summary>
        /// When no row matches, nothing is assigned, so the object keeps its previous values.
        /// CallTypeID is taken from the argument, not from the column.
        /// </summary>
        public void Load(int itemID)
        {
            string strSQL = "SELECT * FROM SCCallTypes WHERE CallTypeID = " + itemID.ToString();
            Results db = null;

            if (Connection.GetResults(strSQL, out db))
            {
                CallTypeID = itemID;
                CallType = db.FieldValueString("CallType");
                Description = db.FieldValueString("Description");
                PriorityID = db.FieldValueInt("PriorityID");
                Category = db.FieldValueString("Category");
                ActivityCodeID = db.FieldValueInt("ActivityCodeID");
                // Icon is the only column read with the NZ variant; the other strings use
                // FieldValueString.
                Icon = db.NZFieldValueString("Icon");
                Escalate = db.FieldValueBool("Escalate");
                // Assigned to the backing field, so a stored 0 stays 0 internally and only the
                // getter turns it into 60.
                _EstDuration = db.FieldValueInt("EstDuration");
                Active = db.FieldValueBool("Active");
            }
            Connection.CloseResults(db);
        }

        public void Save()
        {
            bool oTrans = false;
            int vId = 0;
            SQLStatement sqlStmt = null;

            try
            {
                // Rights are checked before any statement is built or any transaction is started.
                if (CallTypeID == DG.DB.Utils.Basic.IDNull) DG.DB.Utils.Core.CheckRights("SCCallTypes", DG.DB.Utils.Core.CO_RIGHTS_ENUM.Add);
                else DG.DB.Utils.Core.CheckRights("SCCallTypes", DG.DB.Utils.Core.CO_RIGHTS_ENUM.Edit);
                sqlStmt = new SQLStatement();
                sqlStmt.Reset("SCCallTypes");
                sqlStmt.addString("CallType", CallType);
                sqlStmt.addString("Description", Description);
                sqlStmt.addInt("EstDuration", _EstDuration);
                sqlStmt.addString("Category", Category);
                sqlStmt.addInt("PriorityID", PriorityID);
                sqlStmt.addString("Icon", Icon);
                sqlStmt.addBool("Escalate", Escalate);
                sqlStmt.addInt("ActivityCodeID", ActivityCodeID);
                sqlStmt.addBool("Active", Active);
                sqlStmt.addString("UpdatorID", Common.AppUserName);
                sqlStmt.addPreparedString("LastUpdate", "GETDATE()");
                // BeginTrans sets oTrans by reference. The finally block rolls back whenever
                // oTrans is still true after the try, for example when an exception skips
                // CommitTrans.
                Connection.BeginTrans("CoSCCallType.Save", ref oTrans);
                if (CallTypeID == DG.DB.Utils.Basic.IDNull) // When creating a new call type generate a unique ID
                {
                    // The new ID comes from GetCounter inside the transaction. Only inserts add
                    // CallTypeID, CreatorID and CreateDate; updates filter on the existing ID
                    // instead.
                    vId = DG.DB.Utils.Core.GetCounter("SCCallTypes", "CallTypeID");
                    sqlStmt.addInt("CallTypeID", vId);
                    sqlStmt.addString("CreatorID", Common.AppUserName);
                    sqlStmt.addPreparedString("CreateDate", "GETDATE()");
                    Connection.ExecuteStatement(sqlStmt, SQLStatement.StatementType.Insert, false);
                }
                else
                {
                    vId = CallTypeID;
                    sqlStmt.Where.Append("CallTypeID = [@CallTypeID]");
                    sqlStmt.Where.addInt("@CallTypeID", vId);
                    Connection.ExecuteStatement(sqlStmt, SQLStatement.StatementType.Update);
                }
                sqlStmt = null;
                Connection.CommitTrans("CoSCCallType.Save", ref oTrans);
                // CallTypeID is assigned only after the commit, so a failed insert leaves the
                // object marked as new.
                CallTypeID = vId;
            }
            finally
            {
                if (oTrans)
                {
                    Connection.RollbackTrans("CoSCCallType.Save", oTrans);
                }
            }
        }

        /// <summary>
        /// Deletes the row for the ID passed in rather than for this object's CallTypeID, and
        /// leaves the object's properties unchanged. It checks rights and handles the transaction
        /// the same way Save does.
        /// </summary>
        public void Delete(int iCallTypeID)
        {
            bool oTrans = false;
            string strSQL = String.Empty;

            try
            {
                DG.DB.Utils.Core.CheckRights("SCCallTypes", DG.DB.Utils.Core.CO_RIGHTS_ENUM.Delete);
                Connection.BeginTrans("SC_DeleteCallType", ref oTrans);
                strSQL = "DELETE FROM SCCallTypes WHERE CallTypeID = " + iCallTypeID.ToString() + "; ";
                Connection.Execute(strSQL);
                Connection.CommitTrans("SC_DeleteCallType", ref oTrans);
            }
            finally
            {
                if (oTrans == true)
                {
                    Connection.RollbackTrans("SC_DeleteCallType", oTrans);
                }
            }
        }

        #endregion
    }
}
