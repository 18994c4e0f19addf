/*
 * Builds consolidated AR billings for a batch of invoices and holds them in two lazily created
 * collections. One is an ordered list of billings to save. The other is a dictionary keyed by
 * customer ID for customers whose billing did not reach its minimum amount. CreateBatchBillings
 * opens a transaction and writes the invoice IDs into a per-user, per-company global temp table.
 * It then runs AR_ConsolidatedBillingBatch against that table, sorts each returned row into one of
 * the two collections, saves the listed billings and commits.
 */
using System;
using System.Runtime.InteropServices;

using DG.Utils;
using DG.DB;

namespace DG.EA.BL {
	[ProgId("CoARConsolidatedBillings_NET.CoARConsolidatedBillings")]
	public class CoARConsolidatedBillings {
		private const string ME_NAME = "CoARConsolidatedBillings";
        /// <summary>
        /// Backing field for the main list; the _col property creates it on first access, so Count,
        /// Item and Add never see null.
        /// </summary>
        private CoCollection<CoARConsolidatedBilling> _m_col;
        private CoCollection<CoARConsolidatedBilling> _col {
            get {
                if (_m_col == null) {_m_col = new CoCollection<CoARConsolidatedBilling>();}
                return _m_col;
            }
            set { _m_col = value; }
        }
		public int Count { get { return _col.Count; } }
        public CoARConsolidatedBilling Item(int vIndex) { return _col[vIndex]; }
        public int Add(CoARConsolidatedBilling Detail) {
			_col.Add(Detail);
			return _col.Count;
		}
        public void Remove(int vIndex) { _col.Remove(vIndex); }
		public void Clear() { _col.Clear(); }

        /// <summary>
        /// Customers whose billing was held back for falling below its minimum, keyed by
        /// CustomerID; the same lazy creation applies.
        /// </summary>
        private System.Collections.Generic.Dictionary<int, CoARConsolidatedBilling> _m_col_ColB;
        private System.Collections.Generic.Dictionary<int, CoARConsolidatedBilling> _col_ColB {
            get {
                if (_m_col_ColB == null) { _m_col_ColB = new System.Collections.Generic.Dictionary<int, CoARConsolidatedBilling>(); }
                return _m_col_ColB;
            }
            set { _m_col_ColB = value; }
        }
        public System.Collections.Generic.Dictionary<int, CoARConsolidatedBilling>.KeyCollection Keys_ColB { get { return _col_ColB.Keys; } }
        public int Count_ColB { get { return _col_ColB.Count; } }
        public CoARConsolidatedBilling Item_ColB(int iKey) { return _col_ColB[iKey]; }
        /// <summary>
        /// Dictionary.Add throws on a duplicate key, so CreateBatchBillings checks ContainsKey
        /// before calling this.
        /// </summary>
        public int Add_ColB(int iKey, CoARConsolidatedBilling Detail) {
            _col_ColB.Add(iKey, Detail);
            return _col_ColB.Count;
        }
        public void Remove_ColB(int iKey) { _col_ColB.Remove(iKey); }
        public void Clear_ColB() { _col_ColB.Clear(); }

        /// <summary>
        /// Returns 0 for an empty invoice list and 1 after all listed billings are saved and
        /// committed; exceptions are not caught and propagate once the finally block has run.
        /// </summary>
        public int CreateBatchBillings(System.Collections.Generic.List<int> colInvoices, string strBatch, string strDescription, System.DateTime dtDate, bool bUseConsolidatedBillingDate) {
            int iRet = 0;
            int newkey = 0;
            Results rs = null;
            Command cmd = null;
            CoARConsolidatedBilling billing = null;
            string cmdSql = string.Empty;
            string strTableName = string.Empty;
            System.DateTime dtBillingDate = DG.DB.Utils.Basic.DateNull;
            int iRetVal = 0;

            bool blnProcessTransaction = false;

            // With no invoices, the method returns before any transaction or temp table is
            // created.
            if (colInvoices.Count == 0) {
                return iRet;
            }

            try {
                // The flag passed by ref decides, in the finally block, whether RollbackTrans
                // runs.
                Connection.BeginTrans("CoARConsolidatedBillings.Save", ref blnProcessTransaction);

                // The ## prefix makes a SQL Server global temp table, so the stored procedure can
                // read it by name; user and company in the name keep concurrent runs apart.
                strTableName = "##ARConsolidatedBillingInvoiceIDs_" + DG.DB.Utils.Basic.PrepareStringSQL(DG.Environment.Common.AppUserName.Trim()) + "_" + DG.DB.Utils.Basic.PrepareStringSQL(DG.Environment.Common.CompanyDatabase.Trim());
                strTableName = strTableName.Replace(" ", "");
                // Drops a table left from an earlier run so the CREATE below does not fail.
                cmdSql = "IF EXISTS(SELECT name FROM tempdb..sysobjects WHERE  name = N'" + strTableName + "' AND type = 'U') DROP TABLE " + strTableName;
                Connection.Execute(cmdSql);

                cmdSql = "CREATE TABLE " + strTableName + " (InvoiceID INTEGER NOT NULL)";
                Connection.Execute(cmdSql);
                cmdSql = "INSERT INTO " + strTableName + " (InvoiceID) Values(";
                // One INSERT per invoice; the IDs are ints, so only digits are concatenated into
                // the SQL.
                for (int i = 0; i < colInvoices.Count; i++) {
                    Connection.Execute(cmdSql + colInvoices[i].ToString() + ")");
                }

                cmd = new Command();
                cmd.SetProcedure("AR_ConsolidatedBillingBatch", 1);
                cmd.AddString("@vs_TempTableName", strTableName, 255);

                if (Connection.ExecuteCommandWithRs(cmd, out rs)) {
                    while (rs.HasMoreRecords()) {
                        billing = new CoARConsolidatedBilling();
                        // The customer's next consolidated billing date is used only when the
                        // caller asks for it and the field is not null; otherwise dtDate is used.
                        if (bUseConsolidatedBillingDate && !DG.DB.Utils.Basic.IsDateNull(rs.NZFieldValueDateTime("ConsolidatedBillingNextBillingDate"))) {
                            dtBillingDate = rs.NZFieldValueDateTime("ConsolidatedBillingNextBillingDate");
                        }
                        else {
                            dtBillingDate = dtDate;
                        }
                        // NextBillingDate ignores bUseConsolidatedBillingDate and falls back to
                        // the server date when the field is null.
                        billing.NextBillingDate = DG.DB.Utils.Basic.IsDateNull(rs.NZFieldValueDateTime("ConsolidatedBillingNextBillingDate")) ? DG.DB.Utils.General.GetServerDate() : rs.NZFieldValueDateTime("ConsolidatedBillingNextBillingDate");
                        billing.BillingCycleID = rs.NZFieldValueInt("ConsolidatedBillingCycleID");
                        billing.ARBranchID = rs.FieldValueInt("ARBranchID");
                        billing.PONumber = rs.FieldValueString("BlanketPO");
                        billing.BillingDate = dtBillingDate;
                        billing.BillingMajor = "(Next)";
                        billing.BillingMinor = "0";
                        billing.Batch = strBatch;
                        billing.CustomerID = rs.FieldValueInt("BillToID");
                        billing.Customer = rs.FieldValueString("CustomerName");
                        billing.Description = strDescription;
                        billing.IsDirty = true;
                        billing.Revised = false;
                        billing.Void = false;
                        // The due date is computed from dtDate and the row's terms, not from the
                        // chosen billing date.
                        billing.DueDate = ShLists.Sh_TermDueDate(dtDate, rs.NZFieldValueForceInt("DuePeriod"), rs.NZFieldValueInt("DueDay"), rs.NZFieldValueInt("DueMonths"), rs.NZFieldValueInt("DueMinPeriod"));
                        billing.MinBillingAmount = rs.NZFieldValueCurrency("ConsolidatedBillingMinBillingAmount");
                        billing.InitBatch(ref rs);
                        billing.CalcTotals();

                        // A billing goes to the main list when no minimum applies, or when it has
                        // a cycle ID and reaches the minimum. Otherwise only the first
                        // below-minimum billing per customer is kept. Example: with a minimum of
                        // 100, a total of 80 goes to the dictionary, and a later row for the same
                        // customer totalling 150 is listed and removes that entry.
                        if (billing.MinBillingAmount > 0) {
                            if (billing.BillingCycleID != DG.DB.Utils.Basic.IDNull && billing.Total >= billing.MinBillingAmount) {
                                newkey = Add(billing);
                                if (_col_ColB.ContainsKey(billing.CustomerID)) {
                                    _col_ColB.Remove(billing.CustomerID);
                                }
                            }
                            else {
                                if (!_col_ColB.ContainsKey(billing.CustomerID)) {
                                    Add_ColB(billing.CustomerID, billing);
                                }
                            }
                        }
                        else {
                            newkey = Add(billing);
                            if (_col_ColB.ContainsKey(billing.CustomerID)) {
                                _col_ColB.Remove(billing.CustomerID);
                            }
                        }
                        billing = null;
                    }
                }
                Connection.CloseResults(rs);

                // Only billings in the main list are saved; the dictionary entries are left
                // unsaved.
                for (int i = 0; i < this.Count; i++) {
                    iRetVal = this.Item(i).Save();
                }

                iRet = 1;

                cmd = null;

                Connection.CommitTrans("CoARConsolidatedBillings.Save", ref blnProcessTransaction);
            }
            finally {
                // Rolls back on an exception or any other path where the flag is still set after
                // CommitTrans.
                if (blnProcessTransaction) {
                    Connection.RollbackTrans("CoARConsolidatedBillings.Save", blnProcessTransaction);
                }
            }

            return iRet;
        }
    }
}
