using System;
using System.Data.SqlTypes;
using System.Runtime.InteropServices;
using DG.Utils;
namespace DG.EA.BL
{
	/// <summary>
	/// POOrderTransactionLink.
	/// </summary>
	/// <remarks>
	/// Internal Details:
	/// Methods of interfacing to this object; VBA references, other
	/// direct references, Lists 
	/// External Inputs: Description and purpose of inputs from other
	/// objects, forms and user 
	/// External Outputs: Description and purpose of outputs to other
	/// objects, forms and user 
	/// </remarks>
	[ProgId("CoPOOrderTransactionLink_NET.CoPOOrderTransactionLink")]
    public class CoPOOrderTransactionLink : ICoCollectable
    {
		/// <summary>
		/// Type name constant, kept alongside the same constant in the other classes of this
		/// module.
		/// </summary>
		private const string ME_NAME = "CoPOOrderTransactionLink";
        /// <summary>
        /// Sales Order ID
        /// </summary>
		public int SOID { get; set; }
        /// <summary>
        /// Sales Order Detail BIN ID
        /// </summary>
        public int SODetailBinID { get; set; }
        /// <summary>
        /// Call ID
        /// </summary>
        public int CallID { get; set; }
        /// <summary>
        /// Call Material Bin ID
        /// </summary>
        public int CallMaterialBinID { get; set; }
        /// <summary>
        /// Request ID
        /// </summary>
        public int RequestID { get; set; }
        /// <summary>
        /// Request Detail ID
        /// </summary>
        public int RequestDetailID { get; set; }
        /// <summary>
        /// Linked transaction number
        /// </summary>
        public string LinkedTransactionNumber { get; set; } = string.Empty;
        /// <summary>
        /// Linked transaction type string
        /// </summary>
        public string LinkedTransactionType { get; set; } = string.Empty;
        /// <summary>
        /// Item ID
        /// </summary>
        public int ItemID { get; set; }
        /// <summary>
        /// Item string
        /// </summary>
        public string Item { get; set; } = string.Empty;
        /// <summary>
        /// MFG Number
        /// </summary>
        public string MFGNumber { get; set; } = string.Empty;
        /// <summary>
        /// Purchasing Unit of Measure
        /// </summary>
        public string PurchaseUM { get; set; } = string.Empty;
        /// <summary>
        /// Purchasing Conversion Factor
        /// </summary>
        public string PurchaseConvFactor { get; set; } = string.Empty;
        /// <summary>
        /// Item Description
        /// </summary>
        public string ItemDesc { get; set; } = string.Empty;
        /// <summary>
        /// Quantity
        /// </summary>
        public int Quantity { get; set; }
        /// <summary>
        /// Warehouse ID
        /// </summary>
        public int WarehouseID { get; set; }
        /// <summary>
        /// Warehouse string
        /// </summary>
        public string Warehouse { get; set; } = string.Empty;
        /// <summary>
        /// Bin ID
        /// </summary>
        public int BinID { get; set; }
        /// <summary>
        /// Bin string
        /// </summary>
        public string Bin { get; set; } = string.Empty;
        /// <summary>
        /// Stock Type ID
        /// </summary>
        public int StockTypeID { get; set; }
        /// <summary>
        /// Stock Type string
        /// </summary>
        public string StockType { get; set; } = string.Empty;
        /// <summary>
        /// Item Category string
        /// </summary>
        public string ItemCategory { get; set; } = string.Empty;
        /// <summary>
        /// A bool to indicate that vendor items are expected.
        /// </summary>
        public bool IsVendorItem { get; set; }
        /// <summary>
        /// A bool to indicate if checkbox should be checked by default
        /// </summary>
        public bool IsCheckedByDefault { get; set; }
        /// <summary>
        /// Quantity available.
        /// </summary>
        public double Available { get; set; }
        /// <summary>
        /// Quantity on order.
        /// </summary>
        public double Ordered { get; set; }
        /// <summary>
        /// Quantity on hand.
        /// </summary>
        public double OnHandQty { get; set; }
        /// <summary>
        /// Quantity allocated.
        /// </summary>
        public double Allocated { get; set; }
        /// <summary>
        /// The Stocking Code ID
        /// </summary>
        public int StockingCodeID { get; set; }
    }
}
