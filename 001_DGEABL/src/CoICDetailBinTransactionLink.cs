/*
 * Holds one link between a detail bin and either a purchase order line (the PO fields) or a
 * transfer order line (the TO fields), together with its quantities, dates, cost and working
 * flags. CoICDetailBinTransactionLinks creates these objects and fills only one side's fields from
 * a query row. The other side keeps its defaults: zero, an empty string or Basic.DateNull.
 * CopyFrom overwrites an existing instance and CopyOf builds a new one. Both copy field by field,
 * but they leave out different fields.
 */
#region References

using System;
using DG.DB;
using DG.DB.Utils;
using DG.Utils;

#endregion

namespace DG.EA.BL
{
    /// <summary>
    /// Data Object for Item Detail Bin Transaction Links
    /// </summary>
    [System.Runtime.InteropServices.ProgId("CoICDetailBinTransactionLink_NET.CoICDetailBinTransactionLink")]
    public class CoICDetailBinTransactionLink : ICoCollectable
    {
        private const string ME_NAME = "CoICDetailBinTransactionLink";

        #region Properties
        public int POID { get; set; }
        public int PODetailID { get; set; }
        public int PODetailBinID { get; set; }
        public string PONumber { get; set; } = string.Empty;
        public string VendorNumber { get; set; } = string.Empty;
        public string VendorName { get; set; } = string.Empty;
        public double Quantity { get; set; }

        public double Canceled { get; set; }

        public double Received { get; set; }

        public double Transfered { get; set; }

        public string Purchaser { get; set; } = string.Empty;

        /// <summary>
        /// Starts as Basic.DateNull until a loader sets it from a row.
        /// </summary>
        public DateTime TransDate { get; set; } = Basic.DateNull;

        public DateTime ReqDate { get; set; } = Basic.DateNull;

        public int TOID { get; set; }

        public int TODetailID { get; set; }

        public string TONumber { get; set; } = string.Empty;

        public string SourceWarehouse { get; set; } = string.Empty;

        public currency Cost { get; set; } = (currency)0;

        public string ShipTo { get; set; } = string.Empty;

        public double QuantityAvailable { get; set; }

        public double LinkNowQuantity { get; set; }

        /// <summary>
        /// The loaders read this from the Locked column. Neither CopyFrom nor CopyOf carries it
        /// over, so a copy made by CopyOf starts with false.
        /// </summary>
        public bool Locked { get; set; }

        public bool CancelNow { get; set; }

        public int POReservationID { get; set; }

        public int TOReservationID { get; set; }

        public double LastReservedQuantity { get; set; }

        /// <summary>
        /// The loaders set false for links read as already stored, and true for candidate orders
        /// from LoadAvailableLinks.
        /// </summary>
        public bool NewLink { get; set; }
        #endregion

        #region Methods

        /// <summary>
        /// Copy From another object of same type
        /// </summary>
        public void CopyFrom(CoICDetailBinTransactionLink obj)
        {
            // Copies field by field onto this instance, and a null obj throws
            // NullReferenceException at the first read. Locked, POReservationID, TOReservationID
            // and LastReservedQuantity are not copied and keep this instance's values.
            this.POID = obj.POID;
            this.PODetailID = obj.PODetailID;
            this.PODetailBinID = obj.PODetailBinID;
            this.PONumber = obj.PONumber;
            this.VendorNumber = obj.VendorNumber;
            this.VendorName = obj.VendorName;
            this.Quantity = obj.Quantity;
            this.Canceled = obj.Canceled;
            this.Received = obj.Received;
            this.Transfered = obj.Transfered;
            this.Purchaser = obj.Purchaser;
            this.TransDate = obj.TransDate;
            this.ReqDate = obj.ReqDate;
            this.TOID = obj.TOID;
            this.TODetailID = obj.TODetailID;
            this.TONumber = obj.TONumber;
            this.SourceWarehouse = obj.SourceWarehouse;
            this.Cost = obj.Cost;
            this.ShipTo = obj.ShipTo;
            this.NewLink = obj.NewLink;
            this.QuantityAvailable = obj.QuantityAvailable;
            this.LinkNowQuantity = obj.LinkNowQuantity;
            this.CancelNow = obj.CancelNow;

        }

        public CoICDetailBinTransactionLink CopyOf()
        {
            // Unlike CopyFrom, the copy also takes the two reservation IDs and
            // LastReservedQuantity. Locked is the one property left at its default, false.
            CoICDetailBinTransactionLink oRT = null;

            oRT = new CoICDetailBinTransactionLink();
            oRT.POID = POID;
            oRT.PODetailID = PODetailID;
            oRT.PODetailBinID = PODetailBinID;
            oRT.PONumber = PONumber;
            oRT.VendorNumber = VendorNumber;
            oRT.VendorName = VendorName;
            oRT.LinkNowQuantity = LinkNowQuantity;
            oRT.QuantityAvailable = QuantityAvailable;
            oRT.Quantity = Quantity;
            oRT.Canceled = Canceled;
            oRT.Received = Received;
            oRT.Transfered = Transfered;
            oRT.Purchaser = Purchaser;
            oRT.TransDate = TransDate;
            oRT.ReqDate = ReqDate;
            oRT.TOID = TOID;
            oRT.TODetailID = TODetailID;
            oRT.TONumber = TONumber;
            oRT.SourceWarehouse = SourceWarehouse;
            oRT.Cost = Cost;
            oRT.ShipTo = ShipTo;
            oRT.CancelNow = CancelNow;
            oRT.POReservationID = POReservationID;
            oRT.TOReservationID = TOReservationID;
            oRT.LastReservedQuantity = LastReservedQuantity;
            oRT.NewLink = NewLink;
            return oRT;
        }

        #endregion
    }
}
