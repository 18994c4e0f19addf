/*
 * Holds one row of GLDivisions and reads and writes it. Load fills the fields with a parameterized
 * query. Save inserts or updates inside a transaction and, for a new division, may also add it to
 * the main balance sheet group before committing. Delete removes the row directly, and the static
 * GetIDForNumber looks up a division by its number.
 */
using System;
using static DG.DB.SQLStatement;
using DG.DB;
using DG.DB.Utils;
using DG.Exceptions;
using DG.Utils;

namespace DG.EA.BL {
    using DG.Environment;
    /// <summary>
    /// The EA CoGLDivision data class
    /// </summary>
    public class CoGLDivision : ICoCollectable {
        private const string ME_NAME = "CoGLDivision";

        public int DivisionID { get; set; } = Basic.IDNull;
        public string DivisionNumber { get; set; } = string.Empty;
        public string DivisionName { get; set; } = string.Empty;
        public int NoteID { get; set; } = Basic.IDNull;
        public int NoteFlag { get; set; } = 0;
        public bool Active { get; set; } = true;

        /// <summary>Constructor</summary>
        public CoGLDivision() {
            ResetValues();
        }
        /// <summary>
        /// Resets all properties to their default values by passing control to ResetForCopy.
        /// </summary>
        public void ResetValues() {
            ResetForCopy();
        }
        /// <summary>
        /// Resets all properties, including the primary key, to their default values.<br />
        /// </summary>
        public void ResetForCopy() {
            DivisionID = Basic.IDNull;
            DivisionNumber = string.Empty;
            DivisionName = string.Empty;
            NoteID = Basic.IDNull;
            NoteFlag = 0;
            Active = true;
        }

        //----------------------------------------------------------------
        /// <summary>
        /// Loads this object from the database.
        /// </summary>
        /// <param name="iDivisionID">ID of the division to load</param>
        public void Load(int iDivisionID) {
            Results rs = null;
            SQLString strSQLString = new SQLString();
            // The key is set before querying, so if no row is found this ID stays in place while
            // the other fields keep their previous values.
            DivisionID = iDivisionID;

            strSQLString.Append("SELECT * FROM GLDivisions WHERE DivisionID = [@DivisionID]");
            strSQLString.addID("@DivisionID", DivisionID);

            if (Connection.ExecuteSQLStringWithRs(strSQLString, out rs)) {
                DivisionNumber = rs.FieldValueString("DivisionNumber");
                DivisionName = rs.FieldValueString("DivisionName");
                Active = rs.FieldValueBool("Active");
                // The note fields are read with NZ readers because they can be null; Save does not
                // write them back.
                NoteID = rs.NZFieldValueInt("NoteID");
                NoteFlag = rs.NZFieldValueInt("NoteFlag");
            }
            Connection.CloseResults(rs);
        }
        //----------------------------------------------------------------
        /// <summary>
        /// Saves the current property values to the database.
        /// </summary>
        /// <returns>The unique database ID of the saved record</returns>
        public int Save() {
            // BeginTrans sets the flag and CommitTrans receives it by ref. The finally block rolls
            // back while the flag is still set, so a failure in the insert, the update or the
            // balance sheet call undoes the division write.
            bool bTransStarted = false;
            SQLStatement SQLStmt = new SQLStatement();
            try {
                // The columns shared by update and insert are added first; CreatorID and
                // CreateDate are added only on the insert path.
                SQLStmt.Reset("GLDivisions");
                SQLStmt.addString("DivisionNumber", DivisionNumber);
                SQLStmt.addString("DivisionName", DivisionName);
                SQLStmt.addBool("Active", Active);
                SQLStmt.addString("UpdatorID", Common.AppUserName);
                SQLStmt.addPreparedString("LastUpdate", "GETDATE()");

                //explicitly start the trans
                Connection.BeginTrans("CoGLDivisionSaveGLDivision", ref bTransStarted);

                if (DivisionID != Basic.IDNull) {
                    SQLStmt.Where.Append("DivisionID = [@DivisionID]");
                    SQLStmt.Where.addInt("@DivisionID", DivisionID);
                    Connection.ExecuteStatement(SQLStmt, StGenTypeUpdate, false);
                } else {
                    SQLStmt.addString("CreatorID", Common.AppUserName);
                    SQLStmt.addPreparedString("CreateDate", "GETDATE()");
                    // Passing true returns the generated key, which the balance sheet step below
                    // needs.
                    this.DivisionID = Connection.ExecuteStatement(SQLStmt, StGenTypeInsert, true);

                    //add new division to default balance sheet group only 
                    //if the option to use multiple balance sheets is not enabled
                    if (!CoConnection.Instance.GL.BalanceSheetGroups.ShowMultipleBalanceSheetGroups) {
                        // This call runs before the commit, so if it throws, the new division row
                        // is rolled back too.
                        CoConnection.Instance.GL.BalanceSheetGroups.MainBalanceSheetGroup_obj.AddNewDivisionWithAllBranches(this.DivisionID);
                    }
                }

                SQLStmt = null;
                Connection.CommitTrans("CoGLDivisionSaveGLDivision", ref bTransStarted);

            } finally {
                if (bTransStarted) {
                    Connection.RollbackTrans("CoGLDivisionSaveGLDivision", bTransStarted);
                }
            }
            return DivisionID;
        }
        //------------------------------------------------------------------------
        public void Delete(int DivisionID) {
            SQLStatement SQLStmt = null;
            try {
                if (DivisionID <= 0) {
                    return;
                }

                SQLStmt = new SQLStatement();
                SQLStmt.Reset("GLDivisions");
                SQLStmt.Where.Append("DivisionID = [@DivisionID]");
                SQLStmt.Where.addInt("@DivisionID", DivisionID);
                Connection.ExecuteStatement(SQLStmt, StGenTypeDelete, false);
                SQLStmt = null;
                return;
            } catch (Exception exc) {
                throw Exceptions.Utils.ReissuedException(exc);
            }
        }
        //------------------------------------------------------------------------
        public static int GetIDForNumber(string sNumber) {
            bool bActive = false;
            return GetIDForNumber(sNumber, ref bActive);
        }
        /// <summary>
        /// Returns the DivisionID of the first row with this number, or IDNull when none exists.
        /// bActive is set only when a row is found, so on a miss it keeps the caller's value. The
        /// finally block closes the results on both paths.
        /// </summary>
        public static int GetIDForNumber(string sNumber, ref bool bActive) {
            Results rs = null;
            try {
                SQLString StrSQLSTR = new SQLString();
                StrSQLSTR.Append(" SELECT DivisionID, Active FROM GLDivisions WHERE DivisionNumber = [@Number]");
                StrSQLSTR.addString("@Number", sNumber);
                if (Connection.ExecuteSQLStringWithRs(StrSQLSTR, out rs)) {
                    bActive = rs.FieldValueBool("Active");
                    return rs.FieldValueInt("DivisionID");
                } else
                    return Basic.IDNull;
            } finally {
                Connection.CloseResults(rs);
            }
        }
    }
}
