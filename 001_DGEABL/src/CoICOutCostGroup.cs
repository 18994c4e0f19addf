/*
 * Maps one ICOutCostGroups row to an object with Load, Save and Delete, plus a static lookup of a
 * group ID by its name. The private ID starts as IDNull. Save inserts while it is IDNull and
 * updates otherwise, always inside a transaction. IsSystemGroup is read by Load, but Save writes
 * it only as false on insert.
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

    [ProgId("CoICOutCostGroup_NET.CoICOutCostGroup")]
    public class CoICOutCostGroup
    {
        private static readonly string ME_NAME = "CoICOutCostGroup";
        public string OutCostGroup { get; set; } = string.Empty;

        public string Description { get; set; } = string.Empty;

        public bool Active { get; set; }
        public double DefaultRate { get; set; }
        /// <summary>
        /// Settable on the object, but Save never sends its value. New rows get false and existing
        /// rows keep whatever the database holds.
        /// </summary>
        public bool IsSystemGroup { get; set; }

        private int _lOutCostGroupID = IDNull;

        public int ID
        {
            get
            {
                return _lOutCostGroupID;
            }
        }

        public bool Load(int lOutCostGroupID)
        {
            bool functionReturnValue = false;
            Results oResults = null;
            try
            {
                SQLString sqlString = null;
                sqlString = new SQLString();
                sqlString.Append("SELECT * FROM ICOutCostGroups WHERE OutCostGroupID = [@OutCostGroupID]");
                sqlString.addInt("@OutCostGroupID", lOutCostGroupID);
                // The ID is taken from the argument rather than the row, and the remaining fields
                // come from the first row returned.
                if (Connection.ExecuteSQLStringWithRs(sqlString, out oResults))
                {
                    _lOutCostGroupID = lOutCostGroupID;
                    OutCostGroup = oResults.FieldValueString("OutCostGroup");
                    Description = oResults.FieldValueString("Description");
                    Active = oResults.FieldValueBool("Active");
                    DefaultRate = oResults.FieldValueDouble("DefaultRate");
                    IsSystemGroup = oResults.FieldValueBool("IsSystemGroup");
                    functionReturnValue = true;
                }
                else
                {
                    // A miss resets the name, description, Active and the ID, so the next Save
                    // inserts. DefaultRate and IsSystemGroup are not reset and keep their prior
                    // values.
                    _lOutCostGroupID = Basic.IDNull;
                    OutCostGroup = "";
                    Description = "";
                    Active = true;
                    functionReturnValue = false;
                }
                Connection.CloseResults(oResults);
                oResults = null;
                sqlString = null;
            }
            catch (Exception ex)
            {
                // The results are closed before the exception is reissued, so a failed read does
                // not leave them open.
                Connection.CloseResults(oResults);
                throw DG.Exceptions.Utils.ReissuedException(ex);
            }
            return functionReturnValue;
        }

        public int Save()
        {
            bool bTransBegun = false;
            try
            {
                SQLStatement sqlStmt = null;
                sqlStmt = new SQLStatement();
                Connection.BeginTrans("CoICOutCostGroup.Save", ref bTransBegun);
                sqlStmt.Reset("ICOutCostGroups");
                sqlStmt.addString("OutCostGroup", OutCostGroup);
                sqlStmt.addString("Description", Description);
                sqlStmt.addBool("Active", Active);
                // New groups are always stored as non-system groups. Updates omit the column, so
                // its stored value stays as it is.
                if (_lOutCostGroupID == Basic.IDNull)
                {
                    sqlStmt.addBool("IsSystemGroup", false);
                }
                sqlStmt.addDouble("DefaultRate", DefaultRate);
                sqlStmt.addString("UpdatorID", Common.AppUserName);
                sqlStmt.addPreparedString("LastUpdate", "GETDATE()");
                // An insert stamps the creator columns and keeps the returned value as the new ID.
                // An update targets the existing ID through a parameter.
                if (_lOutCostGroupID == Basic.IDNull)
                {
                    sqlStmt.addString("CreatorID", Common.AppUserName);
                    sqlStmt.addPreparedString("CreateDate", "GETDATE()");
                    _lOutCostGroupID = Connection.ExecuteStatement(sqlStmt, SQLStatement.StatementType.Insert, true);
                }
                else
                {
                    sqlStmt.Where.Append("OutCostGroupID = [@OutCostGroupID]");
                    sqlStmt.Where.addInt("@OutCostGroupID", _lOutCostGroupID);
                    Connection.ExecuteStatement(sqlStmt, SQLStatement.StatementType.Update, false);
                }
                // If an exception skips this commit, the finally block sees the flag still set and
                // rolls back.
                Connection.CommitTrans("CoICOutCostGroup.Save", ref bTransBegun);
                sqlStmt = null;
                return _lOutCostGroupID;
            }
            finally
            {
                if (bTransBegun)
                    Connection.RollbackTrans("CoICOutCostGroup.Save", bTransBegun);
            }
        }

        /// <summary>
        /// Runs the delete without a transaction and returns true whenever ExecuteStatement does
        /// not throw, whether or not a row matched.
        /// </summary>
        public bool Delete(int lOutCostGroupID)
        {
            SQLStatement sqlStmt = null;
            sqlStmt = new SQLStatement();
            sqlStmt.Reset("ICOutCostGroups");
            sqlStmt.Where.Append("OutCostGroupID = [@OutCostGroupID]");
            sqlStmt.Where.addInt("@OutCostGroupID", lOutCostGroupID);
            Connection.ExecuteStatement(sqlStmt, SQLStatement.StatementType.Delete, false);
            sqlStmt = null;
            return true;
        }
        /// <summary>
        /// Matches the group name through a bound parameter and returns IDNull when nothing
        /// matches. The results are closed in the finally block on both paths.
        /// </summary>
        public static int GetIDForNumber(string sOutCostGroup)
        {
            Results oResults = null;
            try
            {
                SQLString sqlString = new SQLString();

                sqlString.Append(" SELECT OutCostGroupID " +
                    " FROM ICOutCostGroups " +
                    " WHERE OutCostGroup = [@OutCostGroup]");
                sqlString.addString("@OutCostGroup", sOutCostGroup);
                if (Connection.ExecuteSQLStringWithRs(sqlString, out oResults))
                {
                    return oResults.FieldValueID("OutCostGroupID");
                }
                else
                {
                    return IDNull;
                }
            }
            finally
            {
                Connection.CloseResults(oResults);
            }
        }
    }
}
