#region Imports

using DG.Utils;
using DG.DB;
using DG.DB.Utils;
using System.Runtime.InteropServices;
using Newtonsoft.Json;
#endregion

namespace DG.EA.BL
{
	/// <summary>
	/// A cost line of a purchase order voucher detail.
	/// </summary>
	/// <remarks>
	/// This class was Generated using COEO
	/// </remarks>

	[ProgId("CoPOVoucherDetailCost_NET.CoPOVoucherDetailCost")]
	public class CoPOVoucherDetailCost : ICoCollectable
	{
		#region Constants

		private const string ME_NAME = "CoPOVoucherDetailCost";

		#endregion Constants

		#region Public Members
		#region Properties
		/// <summary>
		/// One share of a voucher detail, tied to one receipt detail cost row, with receipt,
		/// purchase and adjustment branch, division and group.
		/// </summary>
		public int VoucherID { get; set; }
		public int DetailID { get; set; }
		public int ReceiptDetailCostID { get; set; }
		public int ItemID { get; set; }

		/// <summary>
		/// gets and sets SerialNumber
		/// Name:		SerialNumber
		/// Type:		String
		/// Auto-Generated
		/// Default Value:	""
		/// </summary>
		public string SerialNumber { get; set; } = string.Empty;
		public int WarehouseID { get; set; }
		public int BinID { get; set; }
		public int StockTypeID { get; set; }
		/// <summary>
		/// Base units, negative when stock is returned.
		/// </summary>
		public double Quantity { get; set; }

		/// <summary>
		/// gets and sets amount
		/// Name:		Amount
		/// Type:		Currency
		/// Auto-Generated
		/// Default Value:	0
		/// </summary>
		public currency Amount { get; set; } = 0;

		/// <summary>
		/// gets and sets receiptBranchID
		/// Name:		ReceiptBranchID
		/// Type:		Integer
		/// Auto-Generated
		/// Default Value:	IDNull
		/// </summary>
		public int ReceiptBranchID { get; set; } = Basic.IDNull;

		/// <summary>
		/// gets and sets ReceiptBalanceSheetGroupID
		/// Name:		ReceiptBalanceSheetGroupID
		/// Type:		Integer
		/// Auto-Generated
		/// Default Value:	IDNull
		/// </summary>
		public int ReceiptBalanceSheetGroupID { get; set; } = Basic.IDNull;

		/// <summary>
		/// gets and sets PurchaseBranchID
		/// Name:		PurchaseBranchID
		/// Type:		Integer
		/// Auto-Generated
		/// Default Value:	IDNull
		/// </summary>
		public int PurchaseBranchID { get; set; } = Basic.IDNull;

		/// <summary>
		/// gets and sets PurchaseBalanceSheetGroupID
		/// Name:		PurchaseBalanceSheetGroupID
		/// Type:		Integer
		/// Auto-Generated
		/// Default Value:	IDNull
		/// </summary>
		public int PurchaseBalanceSheetGroupID { get; set; } = Basic.IDNull;

		/// <summary>
		/// gets and sets AdjBranchID
		/// Name:		AdjBranchID
		/// Type:		Integer
		/// Auto-Generated
		/// Default Value:	IDNull
		/// </summary>
		public int AdjBranchID { get; set; } = Basic.IDNull;

		/// <summary>
		/// gets and sets ReceiptIntercompanyGLID
		/// Name:		ReceiptIntercompanyGLID
		/// Type:		Integer
		/// Auto-Generated
		/// Default Value:	IDNull
		/// </summary>
		public int ReceiptIntercompanyGLID { get; set; } = Basic.IDNull;

		/// <summary>
		/// gets and sets PurchaseDivisionID
		/// Name:		PurchaseDivisionID
		/// Type:		Integer
		/// Auto-Generated
		/// Default Value:	IDNull
		/// </summary>
		public int PurchaseDivisionID { get; set; } = Basic.IDNull;

		/// <summary>
		/// gets and sets PurchaseIntercompanyGLID
		/// Name:		PurchaseIntercompanyGLID
		/// Type:		Integer
		/// Auto-Generated
		/// Default Value:	IDNull
		/// </summary>
		public int PurchaseIntercompanyGLID { get; set; } = Basic.IDNull;

		/// <summary>
		/// gets and sets ReceiptDivisionID
		/// Name:		ReceiptDivisionID
		/// Type:		Integer
		/// Auto-Generated
		/// Default Value:	IDNull
		/// </summary>
		public int ReceiptDivisionID { get; set; } = Basic.IDNull;

		/// <summary>
		/// gets and sets AdjDivisionID
		/// Name:		AdjDivisionID
		/// Type:		Integer
		/// Auto-Generated
		/// Default Value:	IDNull
		/// </summary>
		public int AdjDivisionID { get; set; } = Basic.IDNull;
		/// <summary>
		/// Set from the receipt group when costs are built from receipts.
		/// </summary>
		public int AdjBalanceSheetGroupID { get; set; } = Basic.IDNull;

		/// <summary>
		/// gets and sets WarehouseBranchID
		/// Auto-Generated
		/// </summary>
		public int WarehouseBranchID { get; set; } = Basic.IDNull;

		/// <summary>
		/// gets and sets PurchaseAmount
		/// Name:		PurchaseAmount
		/// Type:		Currency
		/// Auto-Generated
		/// Default Value:	0
		/// </summary>
		public currency PurchaseAmount { get; set; } = 0;

		/// <summary>
		/// gets and sets AdjAmount
		/// Name:		AdjAmount
		/// Type:		Currency
		/// Auto-Generated
		/// Default Value:	0
		/// </summary>
		public currency AdjAmount { get; set; } = 0;

		/// <summary>
		/// gets and sets ReceiptAmount
		/// Name:		ReceiptAmount
		/// Type:		Currency
		/// Auto-Generated
		/// Default Value:	0
		/// </summary>
		public currency ReceiptAmount { get; set; } = 0;

		/// <summary>
		/// gets and sets Freight
		/// Name:		Freight
		/// Type:		Currency
		/// Auto-Generated
		/// Default Value:	0
		/// </summary>
		public currency Freight { get; set; } = 0;

		/// <summary>
		/// gets and sets CostPoolID
		/// Name:		CostPoolID
		/// Type:		Integer
		/// Auto-Generated
		/// Default Value:	0
		/// </summary>
		public int CostPoolID { get; set; } = 0;

		/// <summary>
		/// A copy of the instance.
		/// </summary>
		/// <returns></returns>
		public CoPOVoucherDetailCost CopyOf()
		{
			// Field-by-field copy. A new property is not carried over unless it is added here.
			CoPOVoucherDetailCost _Cost = new CoPOVoucherDetailCost();

			_Cost.VoucherID = VoucherID;
			_Cost.DetailID = DetailID;
			_Cost.ReceiptDetailCostID = ReceiptDetailCostID;
			_Cost.ItemID = ItemID;
			_Cost.SerialNumber = SerialNumber;
			_Cost.WarehouseID = WarehouseID;
			_Cost.BinID = BinID;
			_Cost.StockTypeID = StockTypeID;
            _Cost.ReceiptBranchID = ReceiptBranchID;
            _Cost.ReceiptDivisionID = ReceiptDivisionID;
            _Cost.ReceiptBalanceSheetGroupID = ReceiptBalanceSheetGroupID;
            _Cost.ReceiptIntercompanyGLID = ReceiptIntercompanyGLID;
            _Cost.PurchaseBranchID = PurchaseBranchID;
            _Cost.PurchaseDivisionID = PurchaseDivisionID;
            _Cost.PurchaseBalanceSheetGroupID = PurchaseBalanceSheetGroupID;
            _Cost.PurchaseIntercompanyGLID = PurchaseIntercompanyGLID;
            _Cost.AdjBranchID = AdjBranchID;
            _Cost.AdjDivisionID = AdjDivisionID;
            _Cost.AdjBalanceSheetGroupID = AdjBalanceSheetGroupID;
            _Cost.WarehouseBranchID = WarehouseBranchID;
            _Cost.Quantity = Quantity;
			_Cost.Amount = Amount;
			_Cost.PurchaseAmount = PurchaseAmount;
			_Cost.AdjAmount = AdjAmount;
			// Value taken from the receipt. Amount may differ from it after reconciliation to the
			// detail amount.
			_Cost.ReceiptAmount = ReceiptAmount;
			_Cost.Freight = Freight;
			// Defaults to 0, not Basic.IDNull like the other IDs.
			_Cost.CostPoolID = CostPoolID;

			return _Cost;
		}



        #endregion Properties

        #endregion Public Members
    }
}
