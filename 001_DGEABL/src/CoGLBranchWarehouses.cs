/*
 * Holds the return-type warehouse links of one branch. Load runs a joined query for a branch and
 * fills a fresh collection with CoGLBranchWarehouse items. Count, the indexer, Add and Remove then
 * work on that collection. Add, Remove and Create set IsDirty, while Load and Clear leave it
 * unchanged. Delete is static and removes the stored rows for a branch directly in the database,
 * separate from any loaded collection.
 */
using System;

using DG.DB;
using DG.DB.Utils;
using DG.Utils;

namespace DG.EA.BL
{
    [System.Runtime.InteropServices.ProgId("CoGLBranchWarehouses_NET.CoGLBranchWarehouses")]
    public class CoGLBranchWarehouses
    {
        private const string ME_NAME = "CoGLBranchWarehouses";

        private CoCollection<CoGLBranchWarehouse> _m_col;

        /// <summary>
        /// The getter builds the backing collection on first access, so Count is 0 rather than an
        /// error before Load is called.
        /// </summary>
        private CoCollection<CoGLBranchWarehouse> _col
        {
            get
            {
                if (_m_col == null)
                {
                    _m_col = new CoCollection<CoGLBranchWarehouse>();
                }
                return _m_col;
            }
            set { _m_col = value; }
        }

        public bool IsDirty { get; set; }

        #region L O A D I N G   M E T H O D S

        public void Load(Int32 lBranchID)
        {
            SQLString sql = new SQLString();
            sql.Reset();
            sql.Append("SELECT bw.*,rc.Description [LinkName], w.Description [WarehouseDesc] ");
            sql.Append("FROM GLBranchWarehouses bw  ");
            // The TypeID test sits in an inner join, so it filters like a WHERE clause. Only rows
            // of the return type whose LinkID matches an ICReturnCodes row, and whose warehouse
            // exists in ICWarehouses, come back.
            sql.Append("INNER JOIN ICReturnCodes rc ON rc.ReturnCodeID = bw.LinkID AND bw.TypeID = [@TypeID]  ");
            sql.Append("INNER JOIN ICWarehouses w ON w.WarehouseID = bw.WarehouseID  ");
            sql.Append("WHERE bw.BranchID = [@BranchID] ");
            sql.addInt("@TypeID", (int)GLBranchWarehouseTypeEnum.GLBW_RETURNTYPE);
            sql.addInt("@BranchID", lBranchID);

            // Earlier contents are replaced before reading, so reloading does not append
            // duplicates. If the query returns nothing, the collection stays empty.
            _col = new CoCollection<CoGLBranchWarehouse>();
            Results rs = null;

            try
            {
                if (Connection.ExecuteSQLStringWithRs(sql, out rs))
                {
                    CoGLBranchWarehouse item = null;
                    while (rs.HasMoreRecords())
                    {
                        item = new CoGLBranchWarehouse();
                        item.Load(rs);
                        _col.Add(item);
                        // Advancing the cursor after each item is what ends the loop; without it
                        // the same row would be read forever.
                        rs.MoveNext();
                    }
                    item = null;
                }
            }
            finally
            {
                // Results are closed in finally, so the reader is released even when an item's
                // Load throws.
                Connection.CloseResults(rs);
            }

            sql = null;
        }

        #endregion

        #region C O L L E C T I O N   C O N T R O L

        public Int32 Count
        {
            get { return _col.Count; }
        }

        public CoGLBranchWarehouse this[Int32 i]
        {
            get { return _col[i]; }
        }

        /// <summary>Add an item to the collection.</summary>
        public int Add(CoGLBranchWarehouse Detail)
        {
            // Returns the count after adding, e.g. 3 when two items were already held.
            IsDirty = true;
            _col.Add(Detail);
            return _col.Count;
        }

        /// <summary>Removes an item from the collection.</summary>
        public void Remove(Int32 lIndex)
        {
            _col.Remove(lIndex);
            IsDirty = true;
        }

        /// <summary>Clear the collection</summary>
        public void Clear()
        {
            _col.Clear();
        }

        /// <summary>
        /// Skips the delete entirely when the ID equals Basic.IDNull; otherwise every row for that
        /// branch is removed, whatever its TypeID.
        /// </summary>
        public static void Delete(Int32 lBranchID)
        {
            if (lBranchID != Basic.IDNull)
            {
                SQLStatement objStatement = new SQLStatement();
                objStatement.Reset("GLBranchWarehouses");
                objStatement.Where.Append("BranchID = [@BranchID]");
                objStatement.Where.addInt("@BranchID", lBranchID);
                Connection.ExecuteStatement(objStatement, SQLStatement.StatementType.SS_DELETE);
            }
        }

        /// <summary>Creates a new CoGLBranchWarehouse object to add to the collection.</summary>
        public CoGLBranchWarehouse Create()
        {
            // The new item is not added to the collection; the caller must pass it to Add, yet
            // IsDirty is already set here.
            CoGLBranchWarehouse bw = new CoGLBranchWarehouse();
            IsDirty = true;
            return bw;
        }

        #endregion
        #region D E S T R U C T O R

        /// <summary>Ensure that the Dispose method gets called when this object is destroyed.</summary>
        ~CoGLBranchWarehouses()
        {
            // Dispose runs at finalization, so the collection is cleared even when no caller
            // disposes the object.
            Dispose();
        }

        /// <summary>Perform manual cleanup of object</summary>
        public void Dispose()
        {
            //Ensure that any objects in the collection are also destroyed
            Clear();
        }

        #endregion

    }
}
