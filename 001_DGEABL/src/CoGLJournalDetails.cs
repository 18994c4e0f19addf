/*
 * Holds the detail lines of one general ledger journal and can fill them from the database. The
 * lines live in a collection that is created lazily. Load runs one query per journal. The query
 * joins each GLJournalDetails row to its account and, where set, to its department, branch,
 * division, balance sheet group, customer and job. It builds one CoGLJournalDetail per row and
 * appends it through Add. Count, the indexer, Add, Remove and Clear all go through the _col
 * property, so the backing collection exists before first use.
 */
namespace DG.EA.BL {
    using System.Collections.Generic;
    using DG.DB;
    using DG.DB.Utils;
    using DG.Utils;

    [System.Runtime.InteropServices.ProgId("CoGLJournalDetails_NET.CoGLJournalDetails")]
    public class CoGLJournalDetails : IListRemovableObject
    {
        const string ME_NAME = "CoGLJournalDetails";
        /// <summary>
        /// Backing store for the lines; it stays null until _col is first read, and the _col setter
        /// can replace it.
        /// </summary>
        private CoCollection<CoGLJournalDetail> _m_col;

        /// <summary>
        /// Creates the collection on first access, so no member needs a null check. A null assigned
        /// through the setter is replaced by a new empty collection on the next read.
        /// </summary>
        CoCollection<CoGLJournalDetail> _col
        {
            get
            {
                if (_m_col == null) { _m_col = new CoCollection<CoGLJournalDetail>(); }

                return _m_col;
            }
            set => _m_col = value;
        }

        public int Count
        { get { return _col.Count; } }

        public CoGLJournalDetail this[int i]
        { get { return _col[i]; } }

        /// <summary>
        /// Returns the count after adding. For example, adding to a list of 2 lines returns 3.
        /// </summary>
        public int Add(CoGLJournalDetail Detail)
        {
            _col.Add(Detail);
            return _col.Count;
        }

        public void Remove(int iIndex)
        { _col.Remove(iIndex); }

        public void Remove(string sIndex)
        { _col.Remove(sIndex); }

        public void Clear()
        { _col.Clear(); }

        /// <summary>
        /// For Basic.IDNull, empties the list and returns false at once. For any other ID the list
        /// is not cleared first, so loaded rows are appended after whatever it already holds.
        /// </summary>
        internal bool Load(int lJournalID)
        {
            if (lJournalID == Basic.IDNull)
            {
                _col.Clear();
                return false;
            }

            string SQL = "";

            // The INNER JOIN on GLAccounts drops any line whose GLID has no account row. The LEFT
            // JOINs keep lines with no department, branch, division, group, customer or job and
            // return NULL for their number and name columns, which is why those fields use the NZ
            // readers.
            SQL = "SELECT jd.*, \r\n                        a.AccountNumber, a.AccountName, \r\n                        d.DeptNumber, d.DeptName, \r\n                        b.BranchNumber, b.BranchName, \r\n                        div.DivisionNumber, div.DivisionName,\r\n                        bsg.BalanceSheetGroupNumber, bsg.BalanceSheetGroupName, \r\n                        c.CustomerNumber, c.CustomerName, j.JobNumber\r\n                   FROM GLJournalDetails jd\r\n                   INNER JOIN GLAccounts a ON jd.GLID = a.AccountID\r\n                   LEFT JOIN GLDepts d ON jd.DeptID = d.DeptID \r\n                   LEFT JOIN GLBranches b ON jd.BranchID = b.BranchID  \r\n                   LEFT JOIN GLDivisions div ON jd.DivisionID = div.DivisionID  \r\n                   LEFT JOIN GLBalanceSheetGroups bsg ON jd.BalanceSheetGroupID = bsg.BalanceSheetGroupID  \r\n                   LEFT JOIN ARCustomers c ON jd.CustomerID = c.CustomerID  \r\n                   LEFT JOIN ICJobs j ON jd.JobID = j.JobID\r\n                   WHERE jd.JournalID = " + lJournalID.ToString();

            Results rsJournalLines = null;
            CoGLJournalDetail item;

            try
            {
                // When GetResults reports false, no lines are added. The finally block closes the
                // results whether or not rows were read or an exception was thrown.
                if (Connection.GetResults(SQL, out rsJournalLines))
                {
                    while (rsJournalLines.HasMoreRecords())
                    {
                        item = new CoGLJournalDetail();

                        item.Description = rsJournalLines.FieldValueString("Description");
                        item.GLID = rsJournalLines.FieldValueID("GLID");
                        item.AcctNumber = rsJournalLines.FieldValueString("AccountNumber");
                        item.AcctName = rsJournalLines.FieldValueString("AccountName");

                        // nullable values
                        item.DeptID = rsJournalLines.NZFieldValueID("DeptID");
                        item.DeptNumber = rsJournalLines.NZFieldValueString("DeptNumber");
                        item.DeptName = rsJournalLines.NZFieldValueString("DeptName");
                        item.BranchID = rsJournalLines.NZFieldValueID("BranchID");
                        item.BranchNumber = rsJournalLines.NZFieldValueString("BranchNumber");
                        item.BranchName = rsJournalLines.NZFieldValueString("BranchName");
                        item.DivisionID = rsJournalLines.NZFieldValueID("DivisionID");
                        item.DivisionNumber = rsJournalLines.NZFieldValueString("DivisionNumber");
                        item.DivisionName = rsJournalLines.NZFieldValueString("DivisionName");
                        item.BalanceSheetGroupID = rsJournalLines.NZFieldValueID("BalanceSheetGroupID");
                        item.BalanceSheetGroupNumber = rsJournalLines.NZFieldValueString("BalanceSheetGroupNumber");
                        item.BalanceSheetGroupName = rsJournalLines.NZFieldValueString("BalanceSheetGroupName");
                        // Amount is read with the non-NZ currency reader, unlike the optional
                        // columns around it.
                        item.Amount = rsJournalLines.FieldValueCurrency("Amount");
                        item.CustomerID = rsJournalLines.NZFieldValueID("CustomerID");
                        item.CustomerNumber = rsJournalLines.NZFieldValueString("CustomerNumber");
                        item.CustomerName = rsJournalLines.NZFieldValueString("CustomerName");
                        item.JobID = rsJournalLines.NZFieldValueID("JobID");
                        item.JobNumber = rsJournalLines.NZFieldValueString("JobNumber");
                        // This value comes only from jd.*; no join supplies a number or name for
                        // this group.
                        item.IntercompanyBalanceSheetGroupID = rsJournalLines.NZFieldValueID("IntercompanyBalanceSheetGroupID");

                        Add(item);

                        // Moving to the next row is what lets HasMoreRecords eventually end the
                        // loop.
                        rsJournalLines.MoveNext();
                    }
                }
            }
            finally { Connection.CloseResults(rsJournalLines); }

            return false;
        } // Load

    }
}
