/*
 * Represents one row of SCCancelCodes as editable properties, with Load, Save and Delete. A
 * CancelCodeID equal to IDNull marks an unsaved record. Save checks Add or Edit rights, then
 * inserts with a GetCounter ID or updates by CancelCodeID inside a transaction, and stores the new
 * ID only after the commit. The finally blocks roll back whenever the transaction flag is still
 * set.
 */
using DG.DB;
using DG.Utils;
using System;
using System.Data;
using System.Linq;
using System.Runtime.InteropServices;

namespace DG.EA.BL
{
    using DG.Environment;
    [ProgId("CoSCCancelCode_NET.CoSCCancelCode")]
    public class CoSCCancelCode
    {
        #region "------ Private Declarations ------"

        public const string ME_NAME = "CoSCCancelCode";

        #endregion

        #region "------ General Properties ------"

        public int CancelCodeID { get; set; } = DG.DB.Utils.Basic.IDNull;

        public string CancelCode { get; set; } = String.Empty;

        public string Description { get; set; } = String.Empty;

        public bool Active { get; set; } = true;

        #endregion

        #region "------ Public Methods ------"

        /// <summary>
        /// When no row matches, every property goes back to its default: IDNull, empty strings and
        /// Active = true. A later Save on this object would therefore insert a new row.
        /// </summary>
        public void Load(int iCancelCodeID)
        {
            string strSQL = string.Empty;
            Results rs = null;

            strSQL = "SELECT * FROM SCCancelCodes WHERE CancelCodeID = " + iCancelCodeID.ToString();

            if (Connection.GetResults(strSQL, out rs))
            {
                CancelCodeID = iCancelCodeID;
                CancelCode = rs.FieldValueString("CancelCode");
                Description = rs.FieldValueString("Description");
                Active = rs.FieldValueBool("Active");
            }
            else
            {
                CancelCodeID = DG.DB.Utils.Basic.IDNull;
                CancelCode = "";
                Description = "";
                Active = true;
            }

            Connection.CloseResults(rs);
        }

        /// <summary>
        /// Deletes the row for the ID passed in and leaves this object unchanged. Rights are
        /// checked before the transaction starts, and the finally block rolls back if the flag is
        /// still true.
        /// </summary>
        public void Delete(int lCancelCodeID)
        {
            bool oTrans = false;
            string strSQL = String.Empty;

            try
            {
                DG.DB.Utils.Core.CheckRights("SCCancelCodes", DG.DB.Utils.Core.CO_RIGHTS_ENUM.Delete);
                Connection.BeginTrans("SC_DeleteCancelCode", ref oTrans);
                strSQL = "DELETE FROM SCCancelCodes WHERE CancelCodeID = " + lCancelCodeID.ToString() + "; ";
                Connection.Execute(strSQL);
                Connection.CommitTrans("SC_DeleteCancelCode", ref oTrans);
            }
            finally
            {
                if (oTrans == true)
                {
                    Connection.RollbackTrans("SC_DeleteCancelCode", oTrans);
                }
            }
        }

        /// <summary>
        /// Builds the shared column list first, then starts the transaction and adds the fields
        /// specific to an insert or an update.
        /// </summary>
        public void Save()
        {
            bool oTrans = false;
            int vId = 0;
            SQLStatement sqlStmt = null;

            try
            {
                if (CancelCodeID == DG.DB.Utils.Basic.IDNull)
                {
                    DG.DB.Utils.Core.CheckRights("SCCancelCodes", DG.DB.Utils.Core.CO_RIGHTS_ENUM.Add);
                }
                else
                {
                    DG.DB.Utils.Core.CheckRights("SCCancelCodes", DG.DB.Utils.Core.CO_RIGHTS_ENUM.Edit);
                }
                
                sqlStmt = new SQLStatement();
                sqlStmt.Reset("SCCancelCodes");
                sqlStmt.addString("CancelCode", CancelCode);
                sqlStmt.addString("Description", Description);
                sqlStmt.addBool("Active", Active);
                sqlStmt.addString("UpdatorID", Common.AppUserName);
                sqlStmt.addPreparedString("LastUpdate", "GETDATE()");
                Connection.BeginTrans("CoSCCancelCode.Save", ref oTrans);
                // An insert adds the counter ID, creator and create date. An update instead
                // filters on the existing CancelCodeID through a Where parameter.
                if (CancelCodeID == DG.DB.Utils.Basic.IDNull)
                {
                    vId = DG.DB.Utils.Core.GetCounter("SCCancelCodes", "CancelCodeID");
                    sqlStmt.addInt("CancelCodeID", vId);
                    sqlStmt.addString("CreatorID", Common.AppUserName);
                    sqlStmt.addPreparedString("CreateDate", "GETDATE()");
                    Connection.ExecuteStatement(sqlStmt, SQLStatement.StatementType.Insert, false);
                }
                else
                {
                    vId = CancelCodeID;
                    sqlStmt.Where.Append("CancelCodeID = [@CancelCodeID]");
                    sqlStmt.Where.addInt("@CancelCodeID", CancelCodeID);
                    Connection.ExecuteStatement(sqlStmt, SQLStatement.StatementType.Update);
                }
                sqlStmt = null;
                Connection.CommitTrans("CoSCCancelCode.Save", ref oTrans);
                // Set only after a successful commit, so a failed insert leaves CancelCodeID as
                // IDNull.
                CancelCodeID = vId;

            }
            finally
            {
                if (oTrans)
                {
                    Connection.RollbackTrans("CoSCCancelCode.Save", oTrans);
                }
            }
        }

        #endregion
    }
}
