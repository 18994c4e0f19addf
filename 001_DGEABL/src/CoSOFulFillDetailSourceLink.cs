/*
 * Holds one source link for a sales-order fulfillment detail: the fulfill and detail it belongs
 * to, the source fulfill, detail and bin it points at, and the fulfilled and reversed ship
 * quantities. Save writes the link as one row of SOFulFillDetailSourceLinks, and CopyFrom copies
 * every field from another link.
 */
using System.Runtime.InteropServices;
using DG.DB;
using DG.DB.Utils;
using DG.Utils;

namespace DG.EA.BL
{
    [ProgId("CoSOFulFillDetailSourceLink_NET.CoSOFulFillDetailSourceLink")]
    public class CoSOFulFillDetailSourceLink : ICoCollectable
    {
        #region Constants

        private const string ME_NAME = "CoSOFulFillDetailSourceLink";

        #endregion
        #region Public Properties

        public int FulfillID { get; set; }

        public int DetailID { get; set; }

        public int SourceFulfillID { get; set; }
      
        public int SourceDetailID { get; set; }

        public int SourceFulFillDetailBinID { get; set; }

        public double ShipQuantityFulfilled { get; set; }

        public double ShipQuantityReversed { get; set; }

        #endregion
        #region Internal Subs

        /// <summary>
        /// The row's FulFillID and DetailID come from the arguments, not from the FulfillID and
        /// DetailID properties, so the caller decides which detail the link is saved under.
        /// </summary>
        internal void Save(int lngFulfillID, int lngDetailID)
        {
            var sql = new SQLStatement();
            sql.Reset("SOFulFillDetailSourceLinks");
            sql.addInt("FulFillID", lngFulfillID);
            sql.addInt("DetailID", lngDetailID);
            sql.addInt("SourceFulFillID", SourceFulfillID);
            sql.addInt("SourceDetailID", SourceDetailID);
            sql.addZNInt("SourceFulFillDetailBinID", SourceFulFillDetailBinID);
            sql.addDouble("ShipQuantityFulfilled", ShipQuantityFulfilled);
            sql.addDouble("ShipQuantityReversed", ShipQuantityReversed);
            Connection.ExecuteStatement(sql, SQLStatement.StatementType.AutoInsertOrUpdate, false);
            sql = null;
        }

        /// <summary>
        /// Copies all seven properties, FulfillID and DetailID included; a null obj throws
        /// NullReferenceException.
        /// </summary>
        internal void CopyFrom(CoSOFulFillDetailSourceLink obj)
        {
            FulfillID = obj.FulfillID;
            DetailID = obj.DetailID;
            SourceFulfillID = obj.SourceFulfillID;
            SourceDetailID = obj.SourceDetailID;
            SourceFulFillDetailBinID = obj.SourceFulFillDetailBinID;
            ShipQuantityFulfilled = obj.ShipQuantityFulfilled;
            ShipQuantityReversed = obj.ShipQuantityReversed;
        }

        #endregion
    }
}
