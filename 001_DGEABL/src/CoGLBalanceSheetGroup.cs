/*
 * Holds one balance sheet group row with its branch and division detail rows, and moves them to
 * and from the GLBalanceSheetGroups and GLBalanceSheetGroupDetails tables. Load fills the header
 * first and then appends detail rows to Details. Its partial mode skips the joins that supply
 * account, branch and division numbers and names. Save writes the header, then replaces every
 * detail row of the group with the contents of Details inside one transaction, and Delete removes
 * the details before the header. The two AddNew methods work on the main group's detail rows
 * rather than on this object's own ID. Save and Delete end by asking the shared
 * CoGLBalanceSheetGroups held by CoConnection.Instance to reload its detail list, so branch and
 * division lookups see the change.
 */
using System;
using DG.DB;
using DG.DB.Utils;
using DG.Utils;

namespace DG.EA.BL
{
    using DG.Environment;
    /// <summary>
    /// Main class for Balance Sheet Group
    /// </summary>
    public class CoGLBalanceSheetGroup : ICoCollectable
    {
        private const string ME_NAME = "CoGLBalanceSheetGroup";
        /// <summary>
        /// Detail rows of this group: Load appends to it, and Save rewrites the group's rows in the
        /// table from it, so it must hold the full set before Save is called.
        /// </summary>
        public CoCollection<CoGLBalanceSheetGroupDetail> Details;
        /// <summary>
        /// Basic.IDNull marks a group not yet stored: Save inserts when the ID equals it and
        /// updates otherwise.
        /// </summary>
        public int BalanceSheetGroupID { get; set; } = Basic.IDNull;
        public string BalanceSheetGroupNumber { get; set; } = "";
        public string BalanceSheetGroupName { get; set; } = "";
        public int GLReceivableAccountID { get; set; } = Basic.IDNull;
        /// <summary>
        /// The account numbers and names are filled only by a full Load (bPartialLoad false), and
        /// Save never writes them.
        /// </summary>
        public string GLReceivableAccountNumber { get; set; } = "";
        public string GLReceivableAccountName { get; set; } = "";
        public int GLPayableAccountID { get; set; } = Basic.IDNull;
        public string GLPayableAccountNumber { get; set; } = "";
        public string GLPayableAccountName { get; set; } = "";
        /// <summary>
		/// Note ID for the General Ledger Account
		/// </summary>
		public int NoteID { get; set; } = Basic.IDNull;
        /// <summary>
		/// Flag that indicates if the account contains a note (0 no note, 1 note)
		/// </summary>
		public int NoteFlag { get; set; }
        public bool Active { get; set; } = true;
        /// <summary>
        /// ResetValues repeats the property defaults and creates the empty Details collection that
        /// Load appends to.
        /// </summary>
        public CoGLBalanceSheetGroup()
        {
            this.ResetValues();
        }

        public void ResetValues()
        {
            this.ResetForCopy();
            this.Details = new CoCollection<CoGLBalanceSheetGroupDetail>();
        }

        /// <summary>
        /// Clears only the identity, number, name and Active flag, while account IDs, note fields
        /// and Details stay. After this, Save sees BalanceSheetGroupID as IDNull, inserts a new
        /// header and writes the kept detail rows under the new ID, which gives a copy of the
        /// group.
        /// </summary>
        public void ResetForCopy()
        {
            this.BalanceSheetGroupID = Basic.IDNull;
            this.BalanceSheetGroupNumber = string.Empty;
            this.BalanceSheetGroupName = string.Empty;
            this.Active = true;
        }

        /// <summary>
        /// Returns a new, empty instance that shares nothing with this one's values.
        /// </summary>
        public CoGLBalanceSheetGroup CreateCoGLBalanceSheetGroup()
        {
            return new CoGLBalanceSheetGroup();
        }

        /// <summary>
        /// Reloads using whatever BalanceSheetGroupID currently holds.
        /// </summary>
        public void Load(bool bPartialLoad)
        {
            this.Load(bPartialLoad, this.BalanceSheetGroupID);
        }
        /// <summary>
        /// BalanceSheetGroupID is set before querying, so it holds the requested ID even when no
        /// header row is found. In that case the other header fields keep their current values.
        /// </summary>
        public void Load(bool bPartialLoad, Int32 iBalanceSheetGroupID)
        {
            Results oResults = null;
            SQLString oSQLString = new SQLString();
            this.BalanceSheetGroupID = iBalanceSheetGroupID;

            oSQLString.Append("SELECT g.* ");
            // A full load adds the receivable and payable account number and name from two joins
            // on GLAccounts.
            if (!bPartialLoad)
            {
                oSQLString.Append(", GLReceivableAccountNumber = a1.AccountNumber, ");
                oSQLString.Append(" GLReceivableAccountName = a1.AccountName, ");
                oSQLString.Append(" GLPayableAccountNumber = a2.AccountNumber, ");
                oSQLString.Append(" GLPayableAccountName = a2.AccountName ");
            }
            oSQLString.Append("FROM GLBalanceSheetGroups g ");
            if (!bPartialLoad)
            {
                // LEFT JOIN keeps the group row even when an account ID has no matching GLAccounts
                // row. Those account columns are then null in the result.
                oSQLString.Append(" LEFT JOIN GLAccounts a1 ON a1.AccountID = g.GLReceivableAccountID " +
                                                            " LEFT JOIN GLAccounts a2 ON a2.AccountID = g.GLPayableAccountID ");
            }
            oSQLString.Append(" WHERE g.BalanceSheetGroupID = [@BalanceSheetGroupID] ");
            oSQLString.addID("@BalanceSheetGroupID", this.BalanceSheetGroupID);

            if (Connection.ExecuteSQLStringWithRs(oSQLString, out oResults))
            {
                this.BalanceSheetGroupNumber = oResults.FieldValueString("BalanceSheetGroupNumber");
                this.BalanceSheetGroupName = oResults.FieldValueString("BalanceSheetGroupName");
                this.GLReceivableAccountID = oResults.NZFieldValueID("GLReceivableAccountID");
                this.GLPayableAccountID = oResults.NZFieldValueID("GLPayableAccountID");
                this.NoteID = oResults.NZFieldValueInt("NoteID");
                this.NoteFlag = oResults.NZFieldValueInt("NoteFlag");
                this.Active = oResults.FieldValueBool ("Active");
                if (!bPartialLoad)
                {
                    this.GLReceivableAccountNumber = oResults.NZFieldValueString("GLReceivableAccountNumber");
                    this.GLReceivableAccountName = oResults.NZFieldValueString("GLReceivableAccountName");
                    this.GLPayableAccountNumber = oResults.NZFieldValueString("GLPayableAccountNumber");
                    this.GLPayableAccountName = oResults.NZFieldValueString("GLPayableAccountName");
                }
            }
            // The header results are closed before oResults is reused for the detail query.
            Connection.CloseResults(oResults);

            // Details
            String strSQL = " SELECT gd.* ";
            if (!bPartialLoad)
            {
                strSQL += ", BranchNumber = b.BranchNumber, " +
                          " BranchName = b.BranchName, " +
                          " DivisionNumber = d.DivisionNumber, " +
                          " DivisionName = d.DivisionName ";
            }
            strSQL += "FROM GLBalanceSheetGroupDetails gd ";
            if (!bPartialLoad)
            {
                // Unlike the header query, these are INNER JOINs. A full load therefore leaves out
                // a detail whose BranchID or DivisionID has no match in GLBranches or GLDivisions,
                // while a partial load, which has no joins, keeps it.
                strSQL += " INNER JOIN GLBranches b ON b.BranchID = gd.BranchID " +
                          " INNER JOIN GLDivisions d ON d.DivisionID = gd.DivisionID ";
            }
            strSQL += " WHERE gd.BalanceSheetGroupID = " + this.BalanceSheetGroupID.ToString();
            if (Connection.GetResults(strSQL, out oResults))
            {
                while (oResults.HasMoreRecords())
                {
                    CoGLBalanceSheetGroupDetail oDetail = new CoGLBalanceSheetGroupDetail();
                    oDetail.BalanceSheetGroupDetailID = oResults.NZFieldValueInt("BalanceSheetGroupDetailID");
                    oDetail.BalanceSheetGroupID = oResults.NZFieldValueInt("BalanceSheetGroupID");
                    oDetail.BranchID = oResults.NZFieldValueInt("BranchID");
                    oDetail.DivisionID = oResults.NZFieldValueInt("DivisionID");
                    if (!bPartialLoad)
                    {
                        oDetail.BranchNumber = oResults.NZFieldValueString("BranchNumber");
                        oDetail.BranchName = oResults.NZFieldValueString("BranchName");
                        oDetail.DivisionNumber = oResults.NZFieldValueString("DivisionNumber");
                        oDetail.DivisionName = oResults.NZFieldValueString("DivisionName");
                    }
                    // Rows are appended, not merged. Load does not clear Details, so each call
                    // adds to what is already there, and a new object starts with the empty
                    // collection made by its constructor.
                    this.Details.Add(oDetail);
                    oDetail = null;
                    oResults.MoveNext();
                }
            }
            Connection.CloseResults(oResults);
        }

        /// <summary>
        /// Returns the group ID; for a new group this is the value handed back by the insert.
        /// </summary>
        public Int32 Save()
        {
            bool bBegunTrans = false;
            SQLStatement oSQLStatement = new SQLStatement();
            try
            {
                // Only the columns added below are written; NoteID and NoteFlag, which Load reads,
                // are not part of the statement.
                oSQLStatement.Reset("GLBalanceSheetGroups");
                oSQLStatement.addString("BalanceSheetGroupNumber", this.BalanceSheetGroupNumber);
                oSQLStatement.addString("BalanceSheetGroupName", this.BalanceSheetGroupName);
                oSQLStatement.addInt("GLReceivableAccountID", this.GLReceivableAccountID);
                oSQLStatement.addInt("GLPayableAccountID", this.GLPayableAccountID);
                oSQLStatement.addBool("Active", this.Active);
                oSQLStatement.addString("UpdatorID", Common.AppUserName);
                oSQLStatement.addPreparedString("LastUpdate", "GETDATE()");

                // bBegunTrans is passed by ref, so BeginTrans and CommitTrans can record whether a
                // transaction is open. The finally block rolls back only while the flag is still
                // true, which covers any exception thrown between them.
                Connection.BeginTrans("CoGLBalanceSheetGroupSaveGLBalanceSheetGroup", ref bBegunTrans);

                if (this.BalanceSheetGroupID != Basic.IDNull)
                {
                    oSQLStatement.Where.Append("BalanceSheetGroupID = [@BalanceSheetGroupID]");
                    oSQLStatement.Where.addInt("@BalanceSheetGroupID", this.BalanceSheetGroupID);
                    Connection.ExecuteStatement(oSQLStatement, SQLStatement.StatementType.stUpdate);
                }
                else
                {
                    oSQLStatement.addString("CreatorID", Common.AppUserName);
                    oSQLStatement.addPreparedString("CreateDate", "GETDATE()");
                    // Creator columns are added only on insert. The value returned here becomes
                    // the group's ID, which the detail rows below need.
                    this.BalanceSheetGroupID = Connection.ExecuteStatement(oSQLStatement, SQLStatement.StatementType.stInsert, true);
                }

                // Details
                oSQLStatement.Reset("GLBalanceSheetGroupDetails");
                // Every existing detail row of the group is deleted, then one row is inserted per
                // Details entry. The table ends up matching Details exactly, and detail IDs from
                // an earlier Load no longer exist.
                oSQLStatement.Where.Append("BalanceSheetGroupID = [@BalanceSheetGroupID]");
                oSQLStatement.Where.addInt("@BalanceSheetGroupID", this.BalanceSheetGroupID);
                Connection.ExecuteStatement(oSQLStatement, SQLStatement.StatementType.stDelete);

                // Example: Details holding branch 2 with divisions 1 and 3 gives two inserts, each
                // carrying the group ID just saved. The entries' own BalanceSheetGroupDetailID and
                // BalanceSheetGroupID are not used.
                for (int i = 0; i < Details.Count; i++)
                {
                    oSQLStatement.Reset("GLBalanceSheetGroupDetails");
                    oSQLStatement.addInt("BalanceSheetGroupID", this.BalanceSheetGroupID);
                    oSQLStatement.addZNInt("BranchID", Details[i].BranchID);
                    oSQLStatement.addZNInt("DivisionID", Details[i].DivisionID);
                    oSQLStatement.addString("CreatorID", Common.AppUserName);
                    oSQLStatement.addString("UpdatorID", Common.AppUserName);
                    oSQLStatement.addPreparedString("CreateDate", "GETDATE()");
                    oSQLStatement.addPreparedString("LastUpdate", "GETDATE()");
                    Connection.ExecuteStatement(oSQLStatement, SQLStatement.StatementType.stInsert); 
                }
                
                oSQLStatement = null;
                Connection.CommitTrans("CoGLBalanceSheetGroupSaveGLBalanceSheetGroup", ref bBegunTrans);
            }
            finally
            {
                if (bBegunTrans)
                {
                    Connection.RollbackTrans("CoGLBalanceSheetGroupSaveGLBalanceSheetGroup", bBegunTrans);
                }
            }

            // Reached only when the try block finished without an exception, so the shared detail
            // list is reloaded after a commit and not after a failure.
            CoConnection.Instance.GL.BalanceSheetGroups.RefreshBalanceSheetGroups();

            return this.BalanceSheetGroupID;
        }

        /// <summary>
        /// Deletes a GL Balance Sheet Group
        /// </summary>
        /// <param name="iBalanceSheetGroupID">GL Balance Sheet Group ID to delete</param>
        public void Delete(Int32 iBalanceSheetGroupID)
        {
            bool bBegunTrans = false;
            SQLStatement oSQLStatement = null;
            try
            {
                // IDs of zero or below return before any transaction starts, so the finally block
                // has nothing to roll back.
                if (iBalanceSheetGroupID <= 0)
                {
                    return;
                }
                oSQLStatement = new SQLStatement();

                Connection.BeginTrans("GL_DeleteBalanceSheetGroup", ref bBegunTrans);

                // Detail rows go first, so no detail row is left referring to a removed group.
                // Both deletes commit or roll back together.
                oSQLStatement.Reset("GLBalanceSheetGroupDetails");
                oSQLStatement.Where.Append("BalanceSheetGroupID = [@BalanceSheetGroupID]");
                oSQLStatement.Where.addInt("@BalanceSheetGroupID", iBalanceSheetGroupID);
                Connection.ExecuteStatement(oSQLStatement, SQLStatement.StatementType.stDelete);
                
                oSQLStatement.Reset("GLBalanceSheetGroups");
                oSQLStatement.Where.Append("BalanceSheetGroupID = [@BalanceSheetGroupID]");
                oSQLStatement.Where.addInt("@BalanceSheetGroupID", iBalanceSheetGroupID);
                Connection.ExecuteStatement(oSQLStatement, SQLStatement.StatementType.stDelete);

                oSQLStatement = null;
                Connection.CommitTrans("GL_DeleteBalanceSheetGroup", ref bBegunTrans);
                
                // Placed after the commit inside the try, so the shared lookup reloads only when
                // both deletes succeeded.
                CoConnection.Instance.GL.BalanceSheetGroups.RefreshBalanceSheetGroups();
            }
            finally
            {
                if (bBegunTrans)
                {
                    Connection.RollbackTrans("GL_DeleteBalanceSheetGroup", bBegunTrans);
                }
            }
        }

        /// <summary>
        /// Adds a branch with all divisions to the balance sheet groups
        /// </summary>
        /// <param name="iBranchID">Branch ID</param>
        /// <returns>True if record saved, false if failed</returns>
        public bool AddNewBranchWithAllDivisions(Int32 iBranchID)
        {
            // Get the divisions and then add a row for EVERY division
            CoCollection<CoGLDivision> oColl = CoGLDivisions.LoadAllDivisions();
            bool bBegunTrans = false;
            SQLStatement oSQLStatement = new SQLStatement();
            try
            {
                Connection.BeginTrans("CoGLBalanceSheetGroupAddNewBranchWithAllDivisions", ref bBegunTrans);

                // Delete any old connections for this Branch
                oSQLStatement.Reset("GLBalanceSheetGroupDetails");
                oSQLStatement.Where.Append("BalanceSheetGroupID = [@BalanceSheetGroupID] AND BranchID = [@BranchID]");
                // The rows always belong to the main group from the shared CoGLBalanceSheetGroups;
                // this method never reads this object's BalanceSheetGroupID.
                oSQLStatement.Where.addInt("@BalanceSheetGroupID", CoConnection.Instance.GL.BalanceSheetGroups.MainBalanceSheetGroupID);
                oSQLStatement.Where.addInt("@BranchID", iBranchID);
                // Deleting this branch's rows first lets the method run again for the same branch
                // without duplicating pairs.
                Connection.ExecuteStatement(oSQLStatement, SQLStatement.StatementType.stDelete);

                // Example: with divisions 1, 2 and 5 loaded and branch 7, three rows are inserted,
                // (7,1), (7,2) and (7,5), all under the main group ID.
                for (int i = 0; i < oColl.Count; i++)
                {
                    oSQLStatement.Reset("GLBalanceSheetGroupDetails");
                    oSQLStatement.addInt("BalanceSheetGroupID", CoConnection.Instance.GL.BalanceSheetGroups.MainBalanceSheetGroupID);
                    oSQLStatement.addZNInt("BranchID", iBranchID);
                    oSQLStatement.addZNInt("DivisionID", oColl[i].DivisionID);
                    oSQLStatement.addString("CreatorID", Common.AppUserName);
                    oSQLStatement.addString("UpdatorID", Common.AppUserName);
                    oSQLStatement.addPreparedString("CreateDate", "GETDATE()");
                    oSQLStatement.addPreparedString("LastUpdate", "GETDATE()");
                    Connection.ExecuteStatement(oSQLStatement, SQLStatement.StatementType.stInsert);
                }

                oSQLStatement = null;
                Connection.CommitTrans("CoGLBalanceSheetGroupAddNewBranchWithAllDivisions", ref bBegunTrans);
            }
            finally
            {
                if (bBegunTrans)
                {
                    Connection.RollbackTrans("CoGLBalanceSheetGroupAddNewBranchWithAllDivisions", bBegunTrans);
                }
            }

            // True is the only value returned; a failure surfaces as an exception after the
            // rollback in finally.
            return true;
        }

        /// <summary>
        /// Adds a Divison with all branches to the balance sheet groups
        /// </summary>
        /// <param name="iDivisionID">Division ID</param>
        /// <returns>True if record saved, false if failed</returns>
        public bool AddNewDivisionWithAllBranches(Int32 iDivisionID)
        {
            // Get the branches and then add a row for EVERY branch
            CoCollection<CoGLBranch> oColl = CoGLBranches.LoadAllBranches();
            bool bBegunTrans = false;
            SQLStatement oSQLStatement = new SQLStatement();
            try
            {
                Connection.BeginTrans("CoGLBalanceSheetGroupAddNewDivisionWithAllBranches", ref bBegunTrans);

                // Delete any old connections for this Division
                oSQLStatement.Reset("GLBalanceSheetGroupDetails");
                // Same steps as AddNewBranchWithAllDivisions with the roles swapped: this
                // division's rows in the main group are removed, then one row is inserted per
                // loaded branch.
                oSQLStatement.Where.Append("BalanceSheetGroupID = [@BalanceSheetGroupID] AND DivisionID = [@DivisionID]");
                oSQLStatement.Where.addInt("@BalanceSheetGroupID", CoConnection.Instance.GL.BalanceSheetGroups.MainBalanceSheetGroupID);
                oSQLStatement.Where.addInt("@DivisionID", iDivisionID);
                Connection.ExecuteStatement(oSQLStatement, SQLStatement.StatementType.stDelete);

                for (int i = 0; i < oColl.Count; i++)
                {
                    oSQLStatement.Reset("GLBalanceSheetGroupDetails");
                    oSQLStatement.addInt("BalanceSheetGroupID", CoConnection.Instance.GL.BalanceSheetGroups.MainBalanceSheetGroupID);
                    oSQLStatement.addZNInt("BranchID", oColl[i].BranchID);
                    oSQLStatement.addZNInt("DivisionID", iDivisionID);
                    oSQLStatement.addString("CreatorID", Common.AppUserName);
                    oSQLStatement.addString("UpdatorID", Common.AppUserName);
                    oSQLStatement.addPreparedString("CreateDate", "GETDATE()");
                    oSQLStatement.addPreparedString("LastUpdate", "GETDATE()");
                    Connection.ExecuteStatement(oSQLStatement, SQLStatement.StatementType.stInsert);
                }

                oSQLStatement = null;
                Connection.CommitTrans("CoGLBalanceSheetGroupAddNewDivisionWithAllBranches", ref bBegunTrans);
            }
            finally
            {
                if (bBegunTrans)
                {
                    Connection.RollbackTrans("CoGLBalanceSheetGroupAddNewDivisionWithAllBranches", bBegunTrans);
                }
            }

            // As in the branch method, false is never returned and errors propagate as exceptions.
            return true;
        }
    }
}
