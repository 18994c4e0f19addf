/*
 * Holds a GL distribution code: a header row in GLDistributionCodes plus a collection of
 * CoGLDistributionCodeDetail lines, each sending a share of an amount to a GL account with an
 * optional department, branch and division. Load fills the header with a parameterized query, then
 * rebuilds Details from GLDistributionCodeDetails, and can join lookup tables to get display
 * numbers and names. Save first checks that the shares sum to exactly 1, then inserts or updates
 * the header and replaces the detail rows in one transaction. Delete removes the details before
 * the header, also in one transaction. DistributionCodeID is the key that ties the header to its
 * details.
 */
using DG.DB;
using DG.DB.Utils;
using DG.Exceptions;
using DG.Resources;
using DG.Utils;
using System;
using static DG.DB.SQLStatement;

namespace DG.EA.BL {
    public class CoGLDistributionCode : ICoCollectable {
        private const string ME_NAME = "CoGLDistributionCode";

        public int DistributionCodeID { get; set; } = Basic.IDNull;
        public string DistributionCode { get; set; } = string.Empty;
        public string Description { get; set; } = string.Empty;
        public bool Active { get; set; } = true;
        /// <summary>
        /// Detail lines in the order they were loaded or added; Save writes all of them back and
        /// ValidateDistributions sums their DistributionPercentage. The constructor, ResetValues
        /// and every Load replace it with a new empty collection.
        /// </summary>
        public CoCollection<CoGLDistributionCodeDetail> Details;

        //------------------------------------------------------------------------
        public CoGLDistributionCode() {
            ResetValues();
        }
        //------------------------------------------------------------------------
        public void ResetValues() {
            ResetForCopy();
            Details = new CoCollection<CoGLDistributionCodeDetail>();
        }
        //------------------------------------------------------------------------
        public void ResetForCopy() {
            DistributionCodeID = Basic.IDNull;
            DistributionCode = string.Empty;
            Description = string.Empty;
            Active = true;
        }
        //------------------------------------------------------------------------
        public CoGLDistributionCode CreateCoGLDistributionCode() {
            return new CoGLDistributionCode();
        }
        //------------------------------------------------------------------------
        public void Load(bool bPartialLoad) {
            Load(bPartialLoad, this.DistributionCodeID);
        }
        //------------------------------------------------------------------------
        public void Load(bool bPartialLoad, int iDistributionCodeID) {
            string strSQL;
            Results rs = null;
            SQLString strSQLString = new SQLString();

            // The key is set before querying, so if no header row is found this ID stays in place,
            // the other header fields keep their previous values, and Details comes back empty.
            this.DistributionCodeID = iDistributionCodeID;

            strSQLString.Append("SELECT * FROM GLDistributionCodes WHERE DistributionCodeID = [@DistributionCodeID]");
            strSQLString.addID("@DistributionCodeID", this.DistributionCodeID);

            if (Connection.ExecuteSQLStringWithRs(strSQLString, out rs)) {
                DistributionCode = rs.FieldValueString("DistributionCode");
                Description = rs.FieldValueString("Description");
                Active = rs.FieldValueBool("Active");
            }
            Connection.CloseResults(rs);

            // The detail query is built as plain text. A partial load reads only the detail
            // table's own columns, while a full load adds display numbers and names from the
            // lookup tables.
            strSQL = " SELECT cd.* ";

            if (!bPartialLoad) {
                strSQL +=
                    ", AccountNumber = a.AccountNumber, " +
                    " AccountName = a.AccountName, " +
                    " DepartmentNumber = d.DeptNumber, " +
                    " DepartmentName = d.DeptName, " +
                    " BranchNumber = b.BranchNumber, " +
                    " BranchName = b.BranchName, " +
                    " DivisionNumber = div.DivisionNumber, " +
                    " DivisionName = div.DivisionName ";
            }

            strSQL += "FROM GLDistributionCodeDetails cd ";

            if (!bPartialLoad) {
                // The account join is INNER, so a full load leaves out any detail whose GLID
                // matches no GLAccounts row; department, branch and division use LEFT joins, which
                // leave their display columns null when the detail has no such ID.
                strSQL += " INNER JOIN GLAccounts a ON a.AccountID = cd.GLID " +
                    "LEFT JOIN GLDepts d ON d.DeptID = cd.DeptID " +
                    "LEFT JOIN GLBranches b ON b.BranchID = cd.BranchID " +
                    "LEFT JOIN GLDivisions div ON div.DivisionID = cd.DivisionID ";
            }

            // Lines are ordered by their distribution share, smallest first.
            strSQL += " WHERE cd.DistributionCodeID = " +
                this.DistributionCodeID.ToString() +
                " ORDER BY cd.Distribution ";

            Details = new CoCollection<CoGLDistributionCodeDetail>();
            if (Connection.GetResults(strSQL, out rs)) {
                while (rs.HasMoreRecords()) {
                    CoGLDistributionCodeDetail DetailObj = new CoGLDistributionCodeDetail();
                    // NZ readers are used for every column because the optional ID columns and the
                    // LEFT-joined columns can be null.
                    DetailObj.DistributionCodeDetailID = rs.NZFieldValueInt("DistributionCodeDetailID");
                    DetailObj.DistributionCodeID = rs.NZFieldValueInt("DistributionCodeID");
                    DetailObj.GLAccountID = rs.NZFieldValueInt("GLID");
                    DetailObj.DepartmentID = rs.NZFieldValueInt("DeptID");
                    DetailObj.BranchID = rs.NZFieldValueInt("BranchID");
                    DetailObj.DivisionID = rs.NZFieldValueInt("DivisionID");
                    DetailObj.DistributionPercentage = rs.NZFieldValueDouble("Distribution");

                    // These columns exist in the result only on a full load, so a partial load
                    // skips reading them.
                    if (!bPartialLoad) {
                        DetailObj.GLAccountNumber = rs.NZFieldValueString("AccountNumber");
                        DetailObj.GLAccountName = rs.NZFieldValueString("AccountName");
                        DetailObj.DepartmentNumber = rs.NZFieldValueString("DepartmentNumber");
                        DetailObj.DepartmentName = rs.NZFieldValueString("DepartmentName");
                        DetailObj.BranchNumber = rs.NZFieldValueString("BranchNumber");
                        DetailObj.BranchName = rs.NZFieldValueString("BranchName");
                        DetailObj.DivisionNumber = rs.NZFieldValueString("DivisionNumber");
                        DetailObj.DivisionName = rs.NZFieldValueString("DivisionName");
                    }

                    this.Details.Add(DetailObj);

                    DetailObj = null;

                    rs.MoveNext();
                }
            }
            Connection.CloseResults(rs);
        }
        //------------------------------------------------------------------------
        public static int GetIDForNumber(string strDistributionCode) {
            Results rs = null;

            try {
                SQLString StrSQLSTR = new SQLString();

                StrSQLSTR.Append(
                    " SELECT DistributionCodeID " +
                    " FROM GLDistributionCodes " +
                    " WHERE DistributionCode = [@DistributionCode]");

                StrSQLSTR.addString("@DistributionCode", strDistributionCode);

                if (Connection.ExecuteSQLStringWithRs(StrSQLSTR, out rs)) {
                    return rs.FieldValueID("DistributionCodeID");
                }
                else {
                    return Basic.IDNull;
                }
            }
            finally {
                Connection.CloseResults(rs);
            }
        }
        //------------------------------------------------------------------------
        public bool ValidateDistributions(ref string strErrorMessage) {
            decimal dcmlDistributionTotal;
            int DistributionCounter = 0;

            dcmlDistributionTotal = new decimal();

            for (DistributionCounter = 0; DistributionCounter < Details.Count; DistributionCounter++) {
                dcmlDistributionTotal = dcmlDistributionTotal + (decimal)Details[DistributionCounter].DistributionPercentage;
            }

            if (dcmlDistributionTotal != 1) {
                strErrorMessage = Strings.MessageStringGet(ME_NAME, "TheSumOfTheDistributionsDoesNotEqual100");
            }

            if (strErrorMessage.Length > 0) {
                return false;
            }
            else {
                return true;
            }
        }

        //=========================================================================
        // Insert / Update record in database
        //=========================================================================
        public int Save() {
            bool bTransStarted = false;
            SQLStatement SQLStmt = new SQLStatement();
            string strErrorMessage = "";

            if (!ValidateDistributions(ref strErrorMessage)) {
                throw new InformationalException(strErrorMessage);
            }

            try {
                //store distribution info 
                SQLStmt.Reset("GLDistributionCodes");
                SQLStmt.addString("DistributionCode", this.DistributionCode);
                SQLStmt.addString("Description", this.Description);
                SQLStmt.addBool("Active", this.Active);
                SQLStmt.addString("UpdatorID", DG.Environment.Common.AppUserName);
                SQLStmt.addPreparedString("LastUpdate", "GETDATE()");

                // The flag is passed by ref to BeginTrans and CommitTrans, and the finally block
                // rolls back whenever it is still set; an exception anywhere between here and the
                // commit therefore undoes the header and detail writes together.
                Connection.BeginTrans("CoGLDistributionCodeSaveGLDistCode", ref bTransStarted);

                // An existing key means update; otherwise the insert returns the new key. The
                // header must be written first because the detail rows below depend on that key.
                if (DistributionCodeID != Basic.IDNull) {
                    SQLStmt.Where.Append("DistributionCodeID = [@DistributionCodeID]");
                    SQLStmt.Where.addInt("@DistributionCodeID", this.DistributionCodeID);
                    Connection.ExecuteStatement(SQLStmt, StGenTypeUpdate, false);
                }
                else {
                    SQLStmt.addString("CreatorID", DG.Environment.Common.AppUserName);
                    SQLStmt.addPreparedString("CreateDate", "GETDATE()");
                    this.DistributionCodeID = Connection.ExecuteStatement(SQLStmt, StGenTypeInsert, true);
                }

                //delete existing details
                SQLStmt.Reset("GLDistributionCodeDetails");
                // Detail rows are replaced wholesale: every row for the code is deleted and the
                // current Details are inserted again, so the table ends up matching the
                // collection. Detail IDs held in memory are not refreshed.
                SQLStmt.Where.Append("DistributionCodeID = [@DistributionCodeID]");
                SQLStmt.Where.addInt("@DistributionCodeID", this.DistributionCodeID);
                Connection.ExecuteStatement(SQLStmt, StGenTypeDelete);

                //insert the details
                for (int iDetails = 0; iDetails < Details.Count; iDetails++) {
                    SQLStmt.Reset("GLDistributionCodeDetails");
                    SQLStmt.addInt("DistributionCodeID", this.DistributionCodeID);
                    SQLStmt.addInt("GLID", Details[iDetails].GLAccountID);
                    // Department, branch and division are optional keys and go through addZNInt,
                    // while GLID is written through addInt.
                    SQLStmt.addZNInt("DeptID", Details[iDetails].DepartmentID);
                    SQLStmt.addZNInt("BranchID", Details[iDetails].BranchID);
                    SQLStmt.addZNInt("DivisionID", Details[iDetails].DivisionID);
                    SQLStmt.addDouble("Distribution", Details[iDetails].DistributionPercentage);
                    SQLStmt.addString("CreatorID", DG.Environment.Common.AppUserName);
                    SQLStmt.addString("UpdatorID", DG.Environment.Common.AppUserName);
                    SQLStmt.addPreparedString("CreateDate", "GETDATE()");
                    SQLStmt.addPreparedString("LastUpdate", "GETDATE()");
                    Connection.ExecuteStatement(SQLStmt, StGenTypeInsert, false);
                }

                SQLStmt = null;

                Connection.CommitTrans("CoGLDistributionCodeSaveGLDistCode", ref bTransStarted);

            }
            finally {
                if (bTransStarted) {
                    Connection.RollbackTrans("CoGLDistributionCodeSaveGLDistCode", bTransStarted);
                }
            }

            // Returns the key, which after an insert is the newly assigned ID.
            return this.DistributionCodeID;
        }
        //------------------------------------------------------------------------
        public void Delete(int DistributionCodeID) {
            bool bTransStarted = false;
            SQLStatement SQLStmt = null;

            try {
                if (DistributionCodeID <= 0) {
                    return;
                }

                SQLStmt = new SQLStatement();

                Connection.BeginTrans("GL_DeleteDistributionCode", ref bTransStarted);

                //remove the distribution code details
                SQLStmt.Reset("GLDistributionCodeDetails");
                // Details are deleted before the header row they refer to; both deletes share one
                // transaction and roll back together if either fails.
                SQLStmt.Where.Append("DistributionCodeID = [@DistributionCodeID]");
                SQLStmt.Where.addInt("@DistributionCodeID", DistributionCodeID);
                Connection.ExecuteStatement(SQLStmt, StGenTypeDelete, false);

                //remove the distribution code
                SQLStmt.Reset("GLDistributionCodes");
                SQLStmt.Where.Append("DistributionCodeID = [@DistributionCodeID]");
                SQLStmt.Where.addInt("@DistributionCodeID", DistributionCodeID);
                Connection.ExecuteStatement(SQLStmt, StGenTypeDelete, false);
                SQLStmt = null;

                Connection.CommitTrans("GL_DeleteDistributionCode", ref bTransStarted);
            }
            finally {
                if (bTransStarted) {
                    Connection.RollbackTrans("GL_DeleteDistributionCode", bTransStarted);
                }
            }
        }
    }
}
