/*
 * Reads a stock request header by ID and its lines on demand. Load fills the header fields and
 * drops any cached lines, and the Details getter then reads the lines of whichever request Load
 * last found. The lines come from one query that joins the item, bin and warehouse of each line.
 */
using System;
using System.Runtime.InteropServices;
using DG.DB;
using DG.DB.Utils;

namespace DG.EA.BL
{
    /// <summary>
    /// A stock request (ICRequests) with its lines (ICRequestDetails); a transfer order is made
    /// from what is still open on it.
    /// </summary>
    [ProgId("CoICRequest_NET.CoICRequest")]
    public class CoICRequest
    {
        private const string ME_NAME = "CoICRequest";
        /// <summary>
        /// Stays IDNull until Load finds a row; Details reads lines from the database only when
        /// this is above zero.
        /// </summary>
        private int _lRequestID = Basic.IDNull;
        /// <summary>
        /// Null means the lines have not been read yet for the current request.
        /// </summary>
        private CoICRequestDetails _objDetails = null;

        public int AgentID { get; set; }
        public int BranchID { get; set; }
        public string Description { get; set; } = string.Empty;
        public DateTime ReqDate { get; set; } = Basic.DateNull;
        public string Remarks { get; set; } = string.Empty;

        /// <summary>
        /// Lines load on first access, in DetailID order, for a loaded request only.
        /// </summary>
        public CoICRequestDetails Details
        {
            get
            {
                if (_objDetails == null)
                {
                    _objDetails = new CoICRequestDetails();
                    // A request that was never loaded keeps an empty collection, and Details hands
                    // back that same collection on later calls.
                    if (_lRequestID > 0)
                        LoadDetails();
                }
                return _objDetails;
            }
        }

        /// <summary>
        /// When no row is found, nothing changes and false is returned.
        /// </summary>
        public bool Load(int lRequestID)
        {
            Results rs = null;
            SQLString sql = new SQLString();
            bool bFound = false;

            sql.Append("SELECT * FROM ICRequests WHERE RequestID = [@RequestID]");
            sql.addInt("@RequestID", lRequestID);
            if (Connection.ExecuteSQLStringWithRs(sql, out rs))
            {
                _lRequestID = lRequestID;
                AgentID = rs.NZFieldValueInt("AgentID");
                BranchID = rs.FieldValueInt("BranchID");
                Description = rs.NZFieldValueString("Description");
                ReqDate = rs.NZFieldValueDateTime("ReqDate");
                Remarks = rs.NZFieldValueString("Remarks");
                // Without this, the lines of a request loaded earlier would stay cached and be
                // handed out for this one.
                _objDetails = null;
                bFound = true;
            }
            Connection.CloseResults(rs);
            return bFound;
        }

        private void LoadDetails()
        {
            Results rs = null;
            SQLString sql = new SQLString();

            // The line's own DetailID is what a transfer order line points back to.
            sql.Append("SELECT rd.*, RequestDetailID = rd.DetailID, i.Item, ItemDesc = i.Description, i.OnHandQty, " +
                       "b.Bin, BinDesc = b.Description, w.Warehouse, WarehouseDesc = w.Description " +
                       "FROM ICRequestDetails rd " +
                       "INNER JOIN ICItems i ON i.ItemID = rd.ItemID " +
                       "LEFT JOIN ICBins b ON b.BinID = rd.BinID " +
                       "INNER JOIN ICWarehouses w ON w.WarehouseID = rd.WarehouseID " +
                       "WHERE rd.RequestID = [@RequestID] ORDER BY rd.DetailID");
            sql.addInt("@RequestID", _lRequestID);
            if (Connection.ExecuteSQLStringWithRs(sql, out rs))
            {
                // Each row becomes one detail. MoveNext must follow, or the loop would load the
                // same row without end.
                while (rs.HasMoreRecords())
                {
                    CoICRequestDetail oDetail = new CoICRequestDetail();
                    oDetail.Load(rs);
                    _objDetails.Add(oDetail);
                    rs.MoveNext();
                }
            }
            Connection.CloseResults(rs);
        }
    }
}
