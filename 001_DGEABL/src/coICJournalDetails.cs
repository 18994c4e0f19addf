/*
 * Holds the detail lines of one inventory journal in a lazily created collection and fills them
 * from the database. Load runs one query that joins each detail to its bin rows, item, GL account
 * and optional department, ordered by DetailID. It then folds consecutive rows with the same
 * DetailID into a single detail that carries one bin per row. The public members only read,
 * append, remove or clear entries, while the internal Load appends to whatever the collection
 * already holds.
 */
using System.Data.SqlClient;
using System.Runtime.InteropServices;
using DG.DB;
using DG.Exceptions;
using DG.Utils;
using static DG.Utils.Consts;
namespace DG.EA.BL
{
    [ProgId("CoICJournalDetails_NET.CoICJournalDetails")]
    public class CoICJournalDetails
    {
        const string ME_NAME = "CoICJournalDetails";
        /// <summary>
        /// Backing store for _col; it stays null until the first access through _col.
        /// </summary>
        CoCollection<CoICJournalDetail> m_col;
        /// <summary>
        /// Creates the collection on the first get, so Count, the indexer and Add work without a
        /// separate setup step. Assigning null through the setter makes the next get build a new
        /// empty collection.
        /// </summary>
        CoCollection<CoICJournalDetail> _col
        {
            get
            {
                if (m_col == null)
                {
                    m_col = new CoCollection<CoICJournalDetail>();
                }
                return m_col;
            }
            set
            {
                m_col = value;
            }
        }

        public int Count
        {
            get
            {
                return _col.Count;
            }
        }

        public CoICJournalDetail this[int i]
        {
            get
            {
                return _col[i];
            }
        }

        /// <summary>
        /// Returns the count after appending, which is the added entry's position counted from 1;
        /// for example, it returns 3 when two entries were already present.
        /// </summary>
        public int Add(CoICJournalDetail detail)
        {
            _col.Add(detail);
            return _col.Count;
        }

        public void Remove(int lIndex)
        {
            _col.Remove(lIndex);
        }

        public void Clear()
        {
            _col.Clear();
        }

        /// <summary>
        /// Loads the journal's details in one pass over the ordered rows: every row yields a bin,
        /// and a new detail starts whenever DetailID differs from the previous row's. For rows with
        /// DetailIDs 5, 5, 7 it builds detail 5 with two bins and detail 7 with one. Detail 5 is
        /// added when the 7 row arrives, and detail 7 is added after the loop. Existing entries are
        /// not cleared first.
        /// </summary>
        internal bool Load(int lJournalID)
        {
            // Holds the previous row's DetailID; 0 means no row has been read yet, so the grouping
            // expects real DetailIDs to be nonzero.
            int lDetailID = 0;
            CoICJournalDetail oJournalDetail = null;
            CoICDetailBin oBin = null;

            SQLString SQL = null;
            Results oRs = null;

            SQL = new SQLString();
            SQL.Append("SELECT jd.DetailID, jd.ItemID, i.Item, i.Description [ItemDescription], i.Serialized,");
            SQL.Append(" jd.SerialNumber, jd.Quantity, jd.Cost, jd.InventoryGLID, jd.InventoryDeptID, jd.AdjGLID");
            SQL.Append(" , jd.AdjDeptID, jd.GLID, a.AccountNumber, a.AccountName, jd.DeptID, d.DeptNumber, d.DeptName");
            SQL.Append(", jd.StockTypeID, jd.BranchID");
            SQL.Append(", db.BinID, bin.Bin, bin.Description [BinDesc], ");
            SQL.Append(" db.WarehouseID, w.Warehouse, w.Description [WarehouseDesc], db.Quantity [BinQty], ");
            SQL.Append(" db.BranchID [WarehouseBranchID], db.DivisionID [WarehouseDivisionID], db.BalanceSheetGroupID [WarehouseBalanceSheetGroupID]");
            SQL.Append(" FROM ICJournalDetails jd");
            // Inner joins mean a detail appears only if it has at least one bin row plus matching
            // warehouse, bin, item and GL account rows.
            SQL.Append("   INNER JOIN ICJournalDetailBins db ON jd.JournalID = db.JournalID AND jd.DetailID = db.DetailID");
            SQL.Append("   INNER JOIN ICWarehouses w ON w.WarehouseID = db.WareHouseID");
            SQL.Append("   INNER JOIN ICBins bin ON bin.BinID = db.BinID");
            SQL.Append("   INNER JOIN ICItems i ON jd.ItemID = i.ItemID");
            SQL.Append("   INNER JOIN GLAccounts a ON jd.GLID = a.AccountID");
            // Department is a left join, so its columns can be null; they are read below with the
            // NZ readers.
            SQL.Append("   LEFT JOIN GLDepts d ON jd.DeptID = d.DeptID");
            SQL.Append(" WHERE jd.JournalID = [@lJournalID] ");
            SQL.Append(" ORDER BY jd.DetailID");

            SQL.addInt("@lJournalID", lJournalID);

            if (Connection.ExecuteSQLStringWithRs(SQL, out oRs))
            {
                lDetailID = 0;
                while (oRs.HasMoreRecords())
                {
                    if (lDetailID != oRs.FieldValueInt("DetailID"))
                    {
                        // Skipped on the first row, where there is no finished detail to add yet.
                        if (lDetailID > 0)
                        {
                            this.Add(oJournalDetail);
                            oJournalDetail = null;
                        }

                        oJournalDetail = new CoICJournalDetail();
                    }

                    oBin = new CoICDetailBin();
                    oBin.BinID = oRs.FieldValueInt("BinID");
                    oBin.Bin = oRs.FieldValueString("Bin");
                    oBin.BinDesc = oRs.FieldValueString("BinDesc");
                    oBin.WarehouseID = oRs.FieldValueInt("WarehouseID");
                    oBin.Warehouse = oRs.FieldValueString("Warehouse");
                    oBin.WarehouseDesc = oRs.FieldValueString("WarehouseDesc");
                    oBin.Quantity = oRs.FieldValueDouble("BinQty");
                    oBin.BranchID = oRs.FieldValueInt("WarehouseBranchID");
                    oBin.DivisionID = oRs.FieldValueInt("WarehouseDivisionID");
                    oBin.BalanceSheetGroupID = oRs.FieldValueInt("WarehouseBalanceSheetGroupID");

                    oJournalDetail.Bins.Add(oBin);
                    oBin = null;

                    // lDetailID still holds the previous row's ID here, so this is true only on
                    // the first row of each detail. Header fields are therefore copied once, and
                    // later rows of the same detail only add bins.
                    if (lDetailID != oRs.FieldValueInt("DetailID"))
                    {
                        oJournalDetail.ItemID = oRs.FieldValueInt("ItemID");
                        oJournalDetail.Item = oRs.FieldValueString("Item");
                        oJournalDetail.ItemDesc = oRs.FieldValueString("ItemDescription");
                        oJournalDetail.Serialized = oRs.FieldValueBool("Serialized");
                        oJournalDetail.SerialNumber = oRs.FieldValueString("SerialNumber");
                        oJournalDetail.Quantity = oRs.FieldValueDouble("Quantity");
                        oJournalDetail.Cost = oRs.FieldValueCurrency("Cost");
                        oJournalDetail.InventoryGLID = oRs.FieldValueInt("InventoryGLID");
                        oJournalDetail.InventoryDeptID = oRs.NZFieldValueInt("InventoryDeptID");
                        oJournalDetail.AdjGLID = oRs.NZFieldValueInt("AdjGLID");
                        oJournalDetail.AdjDeptID = oRs.NZFieldValueInt("AdjDeptID");
                        oJournalDetail.GLID = oRs.FieldValueInt("GLID");
                        oJournalDetail.AcctNumber = oRs.FieldValueString("AccountNumber");
                        oJournalDetail.AcctName = oRs.FieldValueString("AccountName");
                        oJournalDetail.DeptID = oRs.NZFieldValueInt("DeptID");
                        oJournalDetail.DeptNumber = oRs.NZFieldValueString("DeptNumber");
                        oJournalDetail.DeptName = oRs.NZFieldValueString("DeptName");
                        oJournalDetail.BranchID = oRs.NZFieldValueInt("BranchID");
                        oJournalDetail.StockTypeID = oRs.FieldValueInt("StockTypeID");
                    }

                    // Updated after both comparisons so that both of them see the prior row's ID.
                    lDetailID = oRs.FieldValueInt("DetailID");

                    oRs.MoveNext();
                }
                // Adds the last detail, which no following change of DetailID could add inside the
                // loop.
                this.Add(oJournalDetail);
                oJournalDetail = null;
            }

            // Results are closed whether or not the query produced rows.
            Connection.CloseResults(oRs);
            oRs = null;
            SQL = null;

            return false;
        }
    }
}
