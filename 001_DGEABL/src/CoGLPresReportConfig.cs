/*
 * Describes one mapping row in RPPresMappings. It links an account, a transaction type and an
 * optional department, model category and meter type to a presentation account, category and
 * configuration, with a percentage. GetDBIDs turns the number and name fields into their database
 * IDs, and Save inserts a row from those IDs, so GetDBIDs is expected to run first when only the
 * text fields were filled. Delete removes a mapping by MapID.
 */
using System;
using static DG.DB.SQLStatement;
using DG.DB;
using DG.DB.Utils;
using DG.Exceptions;
using DG.Utils;

using System.Runtime.InteropServices;


namespace DG.EA.BL {
    [ProgId("CoGLPresReportConfig_NET.CoGLPresReportConfig")]
    public class CoGLPresReportConfig {
        private const string ME_NAME = "CoGLPresReportConfig";

        public int MapID { get; set; } = Basic.IDNull;
        public int AccountID { get; set; } = Basic.IDNull;
        public string AccountNumber { get; set; } = string.Empty;
        public int DeptID { get; set; } = Basic.IDNull;
        public string DeptNumber { get; set; } = string.Empty;
        public int ModelCategoryID { get; set; } = Basic.IDNull;
        public string ModelCategory { get; set; } = string.Empty;
        public int MeterTypeID { get; set; } = Basic.IDNull;
        public string MeterType { get; set; } = string.Empty;
        public int TransactionTypeID { get; set; } = Basic.IDNull;
        public string TransactionType { get; set; } = string.Empty;
        public double Percentage { get; set; } = Basic.IDNull;
        public int PresAccountID { get; set; } = Basic.IDNull;
        public int CategoryID { get; set; } = Basic.IDNull;
        public int ConfigurationID { get; set; } = Basic.IDNull;
        public bool Map { get; set; }

        /// <summary>
        /// Builds a single cross-join query. Account and transaction type are always matched by
        /// text; each optional table is added only when its text is non-blank, and otherwise a NULL
        /// column with the same name is selected. For example, with DeptNumber filled and the other
        /// two blank, the query selects d.DeptID plus NULL ModelCategoryID and MeterTypeID from
        /// three tables.
        /// </summary>
        public void GetDBIDs() {
            SQLString StrSQLSTR = new SQLString();
            string strFrom = string.Empty;
            string strWhere = string.Empty;
            Results rs = null;

            StrSQLSTR.Append("SELECT a.AccountID, t.TransactionTypeID ");
            strFrom = "From GLAccounts a, SHTransactionTypes t ";
            strWhere = "WHERE a.AccountNumber = [@AccountNumber] AND t.TransactionType = [@TransactionType] ";

            StrSQLSTR.addString("@AccountNumber", this.AccountNumber);
            StrSQLSTR.addString("@TransactionType", this.TransactionType);

            if (this.DeptNumber.Trim().Length > 0) {
                StrSQLSTR.Append(",d.DeptID");
                strFrom += ",GLDepts d ";
                strWhere += "AND d.DeptNumber = [@DeptNumber] ";
                StrSQLSTR.addString("@DeptNumber", this.DeptNumber);
            }
            else {
                StrSQLSTR.Append(",NULL [DeptID]");
            }

            if (this.ModelCategory.Trim().Length > 0) {
                StrSQLSTR.Append(", m.ModelCategoryID");
                strFrom += ",ICModelCategories m ";
                strWhere += "AND m.ModelCategory = [@Model] ";
                StrSQLSTR.addString("@Model", this.ModelCategory);
            }
            else {
                StrSQLSTR.Append(",NULL [ModelCategoryID]");
            }

            if (this.MeterType.Trim().Length > 0) {
                StrSQLSTR.Append(", mt.MeterTypeID");
                strFrom += ",MTMeterTypes mt ";
                strWhere += "AND mt.MeterType = [@MeterType] ";
                StrSQLSTR.addString("@MeterType", this.MeterType);
            }
            else {
                StrSQLSTR.Append(",NULL [MeterTypeID]");
            }

            // If any supplied text has no match, the join yields no row and every ID keeps its
            // previous value; with several matches, the first row is used.
            StrSQLSTR.Append(strFrom + strWhere);

            if (Connection.ExecuteSQLStringWithRs(StrSQLSTR, out rs)) {
                this.AccountID = rs.FieldValueInt("AccountID");
                this.TransactionTypeID = rs.FieldValueInt("TransactionTypeID");
                this.DeptID = rs.NZFieldValueInt("DeptID");
                this.ModelCategoryID = rs.NZFieldValueInt("ModelCategoryID");
                this.MeterTypeID = rs.NZFieldValueInt("MeterTypeID");
            }
            Connection.CloseResults(rs);

            StrSQLSTR = null;
        }

        /// <summary>
        /// Always inserts a new row; MapID is neither read nor updated, so saving the same object
        /// twice creates two mappings. Optional keys go through addZNInt and required ones through
        /// addInt.
        /// </summary>
        public void Save() {
            SQLStatement StrSTMT = new SQLStatement();

            StrSTMT.Reset("RPPresMappings");
            StrSTMT.addInt("AccountID", this.AccountID);
            StrSTMT.addZNInt("DeptID", this.DeptID);
            StrSTMT.addZNInt("ModelCategoryID", this.ModelCategoryID);
            StrSTMT.addZNInt("MeterTypeID", this.MeterTypeID);
            StrSTMT.addInt("TransactionTypeID", this.TransactionTypeID);
            StrSTMT.addInt("PresAccountID", this.PresAccountID);
            StrSTMT.addZNInt("CategoryID", this.CategoryID);
            StrSTMT.addDouble("Percentage", this.Percentage);
            StrSTMT.addInt("ConfigurationID", this.ConfigurationID);

            Connection.ExecuteStatement(StrSTMT, StGenTypeInsert);
            StrSTMT = null;
        }

        /// <summary>
        /// Removes the mapping whose MapID equals lID; this object's fields are not changed.
        /// </summary>
        public void Delete(int lID) {
            SQLStatement StrSTMT = new SQLStatement();

            StrSTMT.Reset("RPPresMappings");
            StrSTMT.Where.Append("MapID = [@MapID] ");
            StrSTMT.Where.addZNInt("@MapID", lID);
            Connection.ExecuteStatement(StrSTMT, StGenTypeDelete);
            StrSTMT = null;
        }
    }
}
