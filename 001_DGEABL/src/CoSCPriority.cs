/*
 * Keeps one row of the SCPriorities table in memory. Load fills the properties from a row, or
 * resets them to defaults for a new record. Save inserts or updates that row, and Delete removes a
 * row by ID. Save and Delete each run inside a transaction and then call the SC_PriorityRankSync
 * procedure, so the rank adjustment commits or rolls back together with the row change.
 */
using DG;
using DG.DB;
using DG.Exceptions;
using DG.Utils;
using System.Runtime.InteropServices;

namespace DG.EA.BL
{
    using DG.Environment;
    [ProgId("CoSCPriority_NET.CoSCPriority")]
    public class CoSCPriority
    {
        private const string ME_NAME = nameof(CoSCPriority);

        #region Properties

        public string Priority { get; set; } = string.Empty;

        public string Description { get; set; } = string.Empty;

        /// <summary>
        /// Holding IDNull marks the object as unsaved, and Save uses this to choose between insert
        /// and update. Only Save and Load change it.
        /// </summary>
        private int _iPriorityID = DB.Utils.Basic.IDNull;

        public int PriorityID => _iPriorityID;

        public int Rank { get; set; }

        public int Color { get; set; }

        public bool Active { get; set; }

        /// <summary>
        /// Read only by Save. When it is true, Save passes the saved ID to the rank sync; otherwise
        /// it passes IDNull. Load always resets it to false.
        /// </summary>
        public bool IncrementRanks { get; set; }

        #endregion

        #region Methods

        public int Save()
        {
            int functionReturnValue = DB.Utils.Basic.IDNull;

            bool blnDoingTrans = false;

            int lngPriorityID;

            SQLStatement objSQLStmt = new SQLStatement();


            try
            {
                // Columns shared by insert and update are added first. The ID, creator and create
                // date are added only on the insert branch.
                objSQLStmt.Reset("SCPriorities");
                objSQLStmt.addString("Priority", Priority);
                objSQLStmt.addString("Description", Description);
                objSQLStmt.addInt("Rank", Rank);
                objSQLStmt.addZNInt("Color", Color);
                objSQLStmt.addBool("Active", Active);
                objSQLStmt.addString("UpdatorID", Common.AppUserName);
                // LastUpdate, and CreateDate below, take the SQL expression getdate() rather than
                // a client-side value.
                objSQLStmt.addPreparedString("LastUpdate", "getdate()");

                // BeginTrans and CommitTrans take the flag by ref. The finally block rolls back
                // only if the flag is still true, for example when an exception skips the commit.
                Connection.BeginTrans("CoSCPriority.Save", ref blnDoingTrans);

                if (_iPriorityID == DB.Utils.Basic.IDNull)
                {
                    // The new ID is drawn from the counter inside the same transaction as the
                    // insert.
                    lngPriorityID = DB.Utils.Core.GetCounter("SCPriorities", "PriorityID");

                    objSQLStmt.addInt("PriorityID", lngPriorityID);
                    objSQLStmt.addString("CreatorID", Common.AppUserName);
                    objSQLStmt.addPreparedString("CreateDate", "getdate()");

                    Connection.ExecuteStatement(objSQLStmt, SQLStatement.StatementType.stINSERT, false);

                    // The field is set only after the insert runs, so a later Save on this object
                    // takes the update path.
                    _iPriorityID = lngPriorityID;
                }
                else
                {
                    objSQLStmt.Where.Append("PriorityID = [@PriorityID]");
                    objSQLStmt.Where.addInt("@PriorityID", _iPriorityID);

                    Connection.ExecuteStatement(objSQLStmt, SQLStatement.StatementType.stUPDATE);
                }

                functionReturnValue = _iPriorityID;

                // With IncrementRanks true and ID 7, this executes "EXEC SC_PriorityRankSync 7".
                // With it false, the IDNull value is passed instead.
                if (IncrementRanks)
                {
                    SC_PrioritySync(_iPriorityID);
                }
                else
                {
                    SC_PrioritySync(DB.Utils.Basic.IDNull);
                }

                Connection.CommitTrans("CoSCPriority.Save", ref blnDoingTrans);
            }
            finally
            {
                // Exceptions are not caught here. They propagate after the rollback, and the
                // method then returns nothing.
                if (blnDoingTrans)
                {
                    Connection.RollbackTrans("CoSCPriority.Save", blnDoingTrans);
                }
            }
            return functionReturnValue;
        }

        /// <summary>
        /// Works only from the given ID. It neither reads nor changes this object's properties.
        /// </summary>
        public void Delete(int lPriorityID)
        {
            bool blnDoingTrans = false;

            string strSQL = string.Empty;

            try
            {
                Connection.BeginTrans("CoSCPriority.Delete", ref blnDoingTrans);

                strSQL = "DELETE FROM SCPriorities WHERE PriorityID = " + lPriorityID.ToString() + "; ";

                Connection.Execute(strSQL);

                SC_PrioritySync(DB.Utils.Basic.IDNull);

                Connection.CommitTrans("CoSCPriority.Delete", ref blnDoingTrans);
            }
            finally
            {
                if (blnDoingTrans)
                {
                    Connection.RollbackTrans("CoSCPriority.Delete", blnDoingTrans);
                }
            }
        }

        /// <summary>
        /// The ID is appended as text to the EXEC statement.
        /// </summary>
        private static void SC_PrioritySync(int lPriorityID)
        {
            Connection.Execute("EXEC SC_PriorityRankSync " + lPriorityID.ToString());
        }

        public void Load(int ID)
        {
            string strSQL = string.Empty;

            Results objResults = null;

            // For a real ID, the properties change only when GetResults returns true. If no row is
            // found, the previous values stay.
            if (ID != DB.Utils.Basic.IDNull)
            {
                strSQL = "SELECT * FROM SCPriorities WHERE PriorityID = " + ID.ToString();

                if (Connection.GetResults(strSQL, out objResults))
                {
                    _iPriorityID = ID;

                    Priority = objResults.FieldValueString("Priority");

                    Description = objResults.FieldValueString("Description");

                    Rank = objResults.FieldValueForceInt("Rank");

                    Color = objResults.NZFieldValueForceInt("Color");

                    Active = objResults.FieldValueBool("Active");

                    IncrementRanks = false;
                }

                // The results are closed whether or not a row was read.
                Connection.CloseResults(objResults);
            }
            else
            {
                // Passing IDNull prepares a new record: Active defaults to true, and the other
                // values are cleared to empty or zero.
                Active = true;

                Color = 0;

                Description = "";

                IncrementRanks = false;

                _iPriorityID = DB.Utils.Basic.IDNull;

                Priority = "";

                Rank = 0;
            }
        }

        #endregion
    }
}
