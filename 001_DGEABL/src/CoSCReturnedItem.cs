/*
 * Maps one row of SCReturnedItems: the shipping date, the item, vendor, customer and call it
 * relates to, a claim number, a tracking number and remarks. Insert, Update and Delete all go
 * through the private Save, which builds one statement for the chosen type and runs it without a
 * transaction. Retrieve fills the properties from the row whose key is the current ReturnedItemID,
 * and Reset clears everything back to defaults.
 */
using System;
using DG.DB;
using DG.Utils.Obsolete.Conversion;
using DG.Utils;

namespace DG.EA.BL
{
    [System.Runtime.InteropServices.ProgIdAttribute("CoSCReturnedItem_NET.CoSCReturnedItem")]
    public class CoSCReturnedItem
    {
        private const string ME_NAME = "CoSCReturnedItem";

        public int ReturnedItemID { get; set; } = 0;
        public DateTime ShippedDate { get; set; } = DG.DB.Utils.Basic.DateNull;
        public int ItemID { get; set; } = 0;
        public int VendorID { get; set; } = 0;
        public string ClaimNumber { get; set; } = string.Empty;
        public string TrackingNumber { get; set; } = string.Empty;
        public int CustomerID { get; set; } = 0;
        public int CallID { get; set; } = 0;
        public string Remarks { get; set; } = string.Empty;

        /// <summary>
        /// Every path returns ReturnedItemID, including after a delete, which leaves the ID set.
        /// </summary>
        private int Save(SQLStatement.StatementType SaveType)
        {
            int _SaveRet = 0;
            SQLStatement oSQLStatement = new SQLStatement();

            oSQLStatement.Reset("SCReturnedItems");

            if (SaveType == SQLStatement.StatementType.stDelete)
            {
                oSQLStatement.Where.Append("ReturnedItemID = [@ReturnedItemID]");
                oSQLStatement.Where.addInt("@ReturnedItemID", this.ReturnedItemID);
                Connection.ExecuteStatement(oSQLStatement, SQLStatement.StatementType.stDelete);
            }
            else
            {
                // These columns are written on both insert and update.
                oSQLStatement.addDate("ShippedDate", this.ShippedDate);
                oSQLStatement.addInt("ItemID", this.ItemID);
                oSQLStatement.addString("ClaimNumber", this.ClaimNumber);
                oSQLStatement.addString("TrackingNumber", this.TrackingNumber);
                oSQLStatement.addZNInt("CustomerID", this.CustomerID);
                oSQLStatement.addZNInt("CallID", this.CallID);
                oSQLStatement.addString("Remarks", this.Remarks);
                oSQLStatement.addString("UpdatorID", DG.Environment.Common.AppUserName);

                if (SaveType == SQLStatement.StatementType.stInsert)
                {
                    // The next key comes from the counter before the insert runs, and the object
                    // keeps it even if the insert then fails.
                    this.ReturnedItemID = DG.DB.Utils.Core.GetCounter("SCReturnedItems", "ReturnedItemID");
                    oSQLStatement.addInt("ReturnedItemID", this.ReturnedItemID);
                    // VendorID is written only on insert, so Update never changes the stored
                    // vendor.
                    oSQLStatement.addInt("VendorID", this.VendorID);
                    oSQLStatement.addString("CreatorID", DG.Environment.Common.AppUserName);
                    Connection.ExecuteStatement(oSQLStatement, SQLStatement.StatementType.stInsert, false);
                }
                else if (SaveType == SQLStatement.StatementType.stUpdate)
                {
                    // The update uses the current ReturnedItemID as its key, so that ID must
                    // already be set.
                    oSQLStatement.Where.Append("ReturnedItemID = [@ReturnedItemID]");
                    oSQLStatement.Where.addInt("@ReturnedItemID", this.ReturnedItemID);
                    Connection.ExecuteStatement(oSQLStatement, SQLStatement.StatementType.stUpdate);
                }
            }

            _SaveRet = this.ReturnedItemID;
            oSQLStatement = null;

            return _SaveRet;
        }

        public void Delete()
        {
            this.Save(SQLStatement.StatementType.stDelete);
        }

        public void Update()
        {
            this.Save(SQLStatement.StatementType.stUpdate);
        }

        /// <summary>
        /// The only one of the three public save calls that returns the key.
        /// </summary>
        public int Insert()
        {
            return this.Save(SQLStatement.StatementType.stInsert);
        }

        /// <summary>
        /// Set ReturnedItemID before calling. If no row is found, every property keeps its previous
        /// value. The results are closed on success and on error, and the catch passes the
        /// exception on.
        /// </summary>
        public void Retrieve()
        {
            Results oRs = null;
            try
            {
                SQLString oSQLString = new SQLString();
                oSQLString.Append("SELECT * FROM SCReturnedItems WHERE ReturnedItemID = [@ReturnedItemID]");
                oSQLString.addInt("@ReturnedItemID", this.ReturnedItemID);
                if (Connection.ExecuteSQLStringWithRs(oSQLString, out oRs))
                {
                    this.ReturnedItemID = oRs.FieldValueInt("ReturnedItemID");
                    this.ShippedDate = oRs.FieldValueDateTime("ShippedDate");
                    this.ItemID = oRs.FieldValueInt("ItemID");
                    this.VendorID = oRs.FieldValueInt("VendorID"); ;
                    this.ClaimNumber = ConvertNull.Zns(oRs.FieldValueString("ClaimNumber"));
                    this.TrackingNumber = ConvertNull.Zns(oRs.FieldValueString("TrackingNumber"));
                    this.CustomerID = oRs.NZFieldValueInt("CustomerID");
                    this.CallID = oRs.NZFieldValueInt("CallID");
                    this.Remarks = oRs.FieldValueString("Remarks");
                }
                Connection.CloseResults(oRs);
            }
            catch
            {
                Connection.CloseResults(oRs);
                throw;
            }
        }

        /// <summary>
        /// Clears the key too, so a following Retrieve looks up ID 0.
        /// </summary>
        public void Reset()
        {
            this.ReturnedItemID = 0;
            this.ShippedDate = DG.DB.Utils.Basic.DateNull;
            this.ItemID = 0;
            this.VendorID = 0;
            this.ClaimNumber = string.Empty;
            this.TrackingNumber = string.Empty;
            this.CustomerID = 0;
            this.CallID = 0;
            this.Remarks = string.Empty;
        }
    }
}
