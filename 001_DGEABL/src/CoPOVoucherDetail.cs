#region Imports

using System;
using System.Data.SqlClient;

using DG.DB;
using DG.DB.Utils;
using DG.Exceptions;
using DG.Utils;
using Newtonsoft.Json;
using System.Runtime.InteropServices;

#endregion

namespace DG.EA.BL
{
	/// <summary>
	/// A purchase order voucher detail line.
	/// </summary>
	/// <remarks>
	/// This class was Generated using COEO
	/// </remarks>
	[ProgId("CoPOVoucherDetail_NET.CoPOVoucherDetail")]
	public class CoPOVoucherDetail : CoItemDetailBase
	{
		#region Constants

		private const string ME_NAME = "CoPOVoucherDetail";

		#endregion Constants

		#region Class Level Variables

		private CoICDetailBins _objBins = new CoICDetailBins();

		#endregion Class Level Variables

		#region Public Members

		public CoPOVoucherDetail() : base() { }
		#region Properties

		public int ReceiptID { get; set; }
		public int ReceiptDetailID { get; set; }
		public bool Serialized { get; set; }
		public double OrigQty { get; set; }
		public double OrigReceiptQty { get; set; }
		public int PurchaseGLID { get; set; }
		public int PurchaseDeptID { get; set; }
		public int AdjGLID { get; set; }
		public int AdjDeptID { get; set; }
		public int ReceiptGLID { get; set; }
		public int ReceiptDeptID { get; set; }
		public CoPOVoucherDetailCosts Costs { get; set; }
		public CoPOVoucherDetailCosts CostsOrig { get; set; }
		public int POID { get; set; }
		public int PODetailID { get; set; }
		public bool UpdateVendorCost { get; set; }
		/// <summary>
		/// gets sets excludeItemFromTermsDisc
		/// Name:		ExcludeItemFromTermsDisc
		/// Type:		Boolean
		/// Auto-Generated
		/// Default Value:	FALSE
		/// </summary>
		public bool ExcludeItemFromTermsDisc { get; set; }
		/// <summary>
		/// gets and sets excludeFreightFromTermsDisc
		/// Name:		ExcludeFreightFromTermsDisc
		/// Type:		Boolean
		/// Auto-Generated
		/// Default Value:	TRUE
		/// </summary>
		public bool ExcludeFreightFromTermsDisc { get; set; } = true;

		public int ReceiptBranchID { get; set; } = Basic.IDNull;
		public int ReceiptDivisionID { get; set; } = Basic.IDNull;
		public int ReceiptBalanceSheetGroupID { get; set; } = Basic.IDNull;
		public int PurchaseBranchID { get; set; } = Basic.IDNull;
		public int PurchaseDivisionID { get; set; } = Basic.IDNull;
		public int PurchaseBalanceSheetGroupID { get; set; } = Basic.IDNull;
		public int AdjBranchID { get; set; } = Basic.IDNull;
		public int AdjDivisionID { get; set; } = Basic.IDNull;
		public int AdjBalanceSheetGroupID { get; set; } = Basic.IDNull;

		/// <summary>
		/// gets and sets taxable flag
		/// This takes priority over the TaxExemptCode
		/// </summary>
		public bool Taxable { get; set; }

		/// <summary>
		/// gets and sets taxableFlag
		/// 
		/// Type:		Integer
		/// Auto-Generated
		/// Default Value:	0
		/// </summary>
		public int TaxFlag { get; set; }

		/// <summary>
		/// gets and sets Bins
		/// </summary>
		public override CoICDetailBins Bins
		{
			get
			{
				return _objBins;
			}
			set
			{
				_objBins = value;
			}
		}

		/// <summary>
		/// gets and sets Item
		/// Name:		Item
		/// Type:		String
		/// Auto-Generated
		/// Default Value:	""
		/// </summary>
		public string Item { get; set; } = string.Empty;

		/// <summary>
		/// gets and sets ItemMfgNumber
		/// Name:		ItemMfgNumber
		/// Type:		String
		/// Auto-Generated
		/// Default Value:	""
		/// </summary>
		public string ItemMfgNumber { get; set; } = string.Empty;

		/// <summary>
		/// Name:			ItemInventoryCodeID
		/// Type:			Integer
		/// Auto-Generated
		/// gets and sets ItemInventoryCodeID
		/// </summary>
		public int ItemInventoryCodeID { get; set; } = Basic.IDNull;

		/// <summary>
		/// Name:			ItemExpenseCodeID
		/// Type:			Integer
		/// Auto-Generated
		/// gets and sets ItemExpenseCodeID
		/// </summary>
		public int ItemExpenseCodeID { get; set; } = Basic.IDNull;

		/// <summary>
		/// gets and sets ReceiptNumber
		/// Name:		ReceiptNumber
		/// Type:		String
		/// Auto-Generated
		/// Default Value:	""
		/// </summary>
		public string ReceiptNumber { get; set; } = string.Empty;
		public int POBranchID { get; set; } = Basic.IDNull;

		/// <summary>
		/// gets and sets PONumber
		/// Name:		PONumber
		/// Type:		String
		/// Auto-Generated
		/// Default Value:	""
		/// </summary>
		public string PONumber { get; set; } = string.Empty;

		/// <summary>
		/// gets and sets Allocated
		/// Name:		Allocated
		/// Type:		Currency
		/// Auto-Generated
		/// Default Value:	0
		/// </summary>
		public currency Allocated { get; set; } = 0;

		/// <summary>
		/// gets and sets AcctNumber
		/// Name:		AcctNumber
		/// Type:		String
		/// Auto-Generated
		/// Default Value:	""
		/// </summary>
		public string AcctNumber { get; set; } = string.Empty;

		/// <summary>
		/// gets and sets AcctName
		/// Name:		AcctName
		/// Type:		String
		/// Auto-Generated
		/// Default Value:	""
		/// </summary>
		public string AcctName { get; set; } = string.Empty;

		/// <summary>
		/// gets and sets DeptNumber
		/// Name:		DeptNumber
		/// Type:		String
		/// Auto-Generated
		/// Default Value:	""
		/// </summary>
		public string DeptNumber { get; set; } = string.Empty;

		/// <summary>
		/// gets and sets DeptName
		/// Name:		DeptName
		/// Type:		String
		/// Auto-Generated
		/// Default Value:	""
		/// </summary>
		public string DeptName { get; set; } = string.Empty;

		/// <summary>
		/// Name:			TaxCodeID
		/// Type:			Integer
		/// Auto-Generated
		/// gets and sets TaxCodeID
		/// </summary>
		public int TaxCodeID { get; set; } = Basic.IDNull;

		/// <summary>
		/// Name:			TaxFlagID
		/// Type:			Integer
		/// Auto-Generated
		/// gets and sets TaxFlagID
		/// </summary>
		public int TaxFlagID { get; set; } = 1;

		/// <summary>
		/// Name:			TaxExemptCodeID
		/// Type:			Integer
		/// Auto-Generated
		/// gets and sets TaxExemptCodeID
		/// </summary>
		public int TaxExemptCodeID { get; set; } = Basic.IDNull;
		#endregion Properties

		#region Methods

		/// <summary>
		/// Rebuilds Costs from the receipt detail cost rows for this line's quantity, working in
		/// base units. Costs is always replaced, and it stays empty when ReceiptID is not positive.
		/// </summary>
		public void LoadCostFromReceipts()
		{
			var costQRY = new SQLString();
			Results costRS = null;
			currency dAmountRemaining = 0;
			currency dGeneratedVoucherAmount = 0;
			double dAmtToUse = 0;
			CoICInventorySerialized objICSerialized = null;
			bool bReturning = false;
			Costs = new CoPOVoucherDetailCosts();
			if (ReceiptID > 0)
			{
				CoPOReceiptDetailCosts colCostsUpdated = new CoPOReceiptDetailCosts();
				CoPOReceiptDetailCost objRDCost;
				// Store non-modified receipt detail costs in a new collection
				CoPOReceiptDetailCost objRDCostClone;
				// Base units. For example, 2 cases with a ConvFactor of 12 gives 24.
				double dQtyRemaining = Quantity * ConvFactor;
				// Update new receipt detail costs collection with costs that are not in the receipt detail
				if (CostsOrig != null && CostsOrig.Count > 0)
				{
					// Earlier costs are cloned as if nothing were vouchered: Vouchered is 0 and
					// Unvouchered is the full Amount. Clones stop once the requested quantity is
					// covered.
					for (int counter = 0; counter < CostsOrig.Count; counter++)
					{
						if (dQtyRemaining != 0)
						{
							objRDCostClone = new CoPOReceiptDetailCost();
							objRDCostClone.DetailID = DetailID;
							objRDCostClone.ReceiptDetailCostID = CostsOrig[counter].ReceiptDetailCostID;
							objRDCostClone.ItemID = ItemID;
							objRDCostClone.SerialNumber = SerialNumber;
							objRDCostClone.WarehouseID = CostsOrig[counter].WarehouseID;
							objRDCostClone.BinID = CostsOrig[counter].BinID;
							objRDCostClone.StockTypeID = CostsOrig[counter].StockTypeID;
							objRDCostClone.Quantity = CostsOrig[counter].Quantity;
							objRDCostClone.Vouchered = 0;
							objRDCostClone.Amount = CostsOrig[counter].Amount;
							objRDCostClone.Unvouchered = CostsOrig[counter].Amount;
							objRDCostClone.BranchID = CostsOrig[counter].ReceiptBranchID;
							objRDCostClone.DivisionID = CostsOrig[counter].ReceiptDivisionID;
							objRDCostClone.WarehouseBranchID = CostsOrig[counter].WarehouseBranchID;
							colCostsUpdated.Add(objRDCostClone);

							// Subtracts the smaller of the two magnitudes, for either sign. With
							// 24 remaining, a 30-unit cost leaves 0 and a 10-unit cost leaves 14.
							if (((objRDCostClone.Quantity > 0) && (objRDCostClone.Quantity > dQtyRemaining))
								|| (objRDCostClone.Quantity < 0 && objRDCostClone.Quantity < dQtyRemaining))
							{
								dQtyRemaining -= dQtyRemaining;
							}
							else
							{
								dQtyRemaining -= objRDCostClone.Quantity;
							}
							objRDCostClone = null;
						}
					}
				}

				// Add receipt detail costs collection to the new collection
				if (dQtyRemaining != 0)
				{
					// The database is only read when the earlier costs did not cover the whole
					// quantity.
					costQRY.Append(
						"SELECT rdc.*,  w.BranchID [WarehouseBranchID]  FROM POReceiptDetailCosts rdc    " +
						   "INNER JOIN ICWarehouses w ON w.WarehouseID = rdc.WarehouseID " +
						" WHERE ReceiptID = [@ReceiptID] AND DetailID = [@DetailID]");
					// If the line and the original receipt quantity have the same sign, rows with
					// unvouchered quantity are taken oldest first. Otherwise this is a return:
					// rows already vouchered are taken newest first.
					if ((Quantity > 0 && OrigReceiptQty > 0) || (Quantity < 0 && OrigReceiptQty < 0))
					{
						costQRY.Append(" AND (rdc.Quantity - rdc.Vouchered) <> 0 ");
						costQRY.Append(" ORDER BY ReceiptDetailCostID ASC");
					}
					else
					{
						costQRY.Append(" AND rdc.Vouchered <> 0 ");
						costQRY.Append(" ORDER BY ReceiptDetailCostID DESC");
						bReturning = true;
					}
					costQRY.addInt("@ReceiptID", ReceiptID);
					costQRY.addInt("@DetailID", ReceiptDetailID);
					if (Connection.ExecuteSQLStringWithRs(costQRY, out costRS))
					{
						while (costRS.HasMoreRecords())
						{
							objRDCost = new CoPOReceiptDetailCost();
							objRDCost.DetailID = DetailID;
							objRDCost.ReceiptDetailCostID = costRS.FieldValueInt("ReceiptDetailCostID");
							objRDCost.ItemID = ItemID;
							objRDCost.SerialNumber = SerialNumber;
							objRDCost.WarehouseID = costRS.FieldValueInt("WarehouseID");
							objRDCost.BinID = costRS.FieldValueInt("BinID");
							objRDCost.StockTypeID = costRS.FieldValueInt("StockTypeID");
							objRDCost.Quantity = costRS.FieldValueDouble("Quantity");
							objRDCost.Vouchered = costRS.FieldValueDouble("Vouchered");
							objRDCost.Amount = costRS.FieldValueCurrency("Amount");
							objRDCost.Unvouchered = (double)costRS.FieldValueCurrency("Unvouchered");
							objRDCost.BranchID = costRS.FieldValueInt("BranchID");
							objRDCost.DivisionID = costRS.FieldValueInt("DivisionID");
							objRDCost.WarehouseBranchID = costRS.FieldValueInt("WarehouseBranchID");

							// A database row that matches a cloned cost by cost ID and serial
							// number is added into the clone, so no cost appears twice.
							if (CostsOrig != null && CostsOrig.Count > 0)
							{
								for (int counter = 0; counter < colCostsUpdated.Count; counter++)
								{
									// if these costs are already in the column for the same serial number then add it to the existing column.
									if (colCostsUpdated[counter].ReceiptDetailCostID == objRDCost.ReceiptDetailCostID
										&& colCostsUpdated[counter].SerialNumber == objRDCost.SerialNumber)
									{
										colCostsUpdated[counter].Quantity += objRDCost.Quantity;
										colCostsUpdated[counter].Amount += objRDCost.Amount;
										colCostsUpdated[counter].Vouchered += objRDCost.Vouchered;
										colCostsUpdated[counter].Unvouchered += objRDCost.Unvouchered;
										objRDCost = null;
										break;
									}
								}
							}
							if (objRDCost != null)
							{
								colCostsUpdated.Add(objRDCost);
							}
							objRDCost = null;
							costRS.MoveNext();
						}
					}
					Connection.CloseResults(costRS);
				}

				// Counts down the base units still to assign. Costs after it reaches zero are
				// skipped.
				double dTmpQty = Quantity * ConvFactor;

				for (int iCounter = 0; iCounter < colCostsUpdated.Count; iCounter++)
				{
					// Create CoPOVoucherDetailCosts from the updated costs collection - Vouchering zero does nothing
					if (Math.Abs(dTmpQty) != 0)
					{
						double dQuantityToVoucher;
						currency dMV;
						CoPOVoucherDetailCost objPOVDCost = new CoPOVoucherDetailCost();
						objPOVDCost.DetailID = DetailID;
						objPOVDCost.ReceiptDetailCostID = colCostsUpdated[iCounter].ReceiptDetailCostID;
						objPOVDCost.ItemID = ItemID;
						objPOVDCost.SerialNumber = SerialNumber;
						objPOVDCost.WarehouseID = colCostsUpdated[iCounter].WarehouseID;
						objPOVDCost.BinID = colCostsUpdated[iCounter].BinID;
						objPOVDCost.StockTypeID = colCostsUpdated[iCounter].StockTypeID;
						#region update the costs in PO receipt detail cost

						double dTmpReceiptDetailCostQuantity = colCostsUpdated[iCounter].Quantity;
						double dTmpReceiptDetailCostVouchered = colCostsUpdated[iCounter].Vouchered;
						currency dTmpReceiptDetailAmount = colCostsUpdated[iCounter].Amount;
						currency dTmpReceiptDetailCostUnvouchered = (currency)colCostsUpdated[iCounter].Unvouchered;
						#endregion update the costs in PO receipt detail cost
						if (!bReturning)
						{
							// Available = Quantity - Vouchered. If that is more than is needed,
							// the Unvouchered amount is prorated. For example, 100.00 over 10
							// available with 4 needed gives 40.00.
							objPOVDCost.Quantity = dTmpReceiptDetailCostQuantity - dTmpReceiptDetailCostVouchered;
							dQuantityToVoucher = objPOVDCost.Quantity;
							if ((dQuantityToVoucher > 0 && dQuantityToVoucher > dTmpQty) || (dQuantityToVoucher < 0 && dQuantityToVoucher < dTmpQty))
							{
								objPOVDCost.Quantity = dTmpQty;
								objPOVDCost.ReceiptAmount = (currency)Math.Round((double)dTmpReceiptDetailCostUnvouchered * Math.Abs(objPOVDCost.Quantity / (dTmpReceiptDetailCostQuantity - dTmpReceiptDetailCostVouchered)), 2);
							}
							else
							{
								objPOVDCost.ReceiptAmount = dTmpReceiptDetailCostUnvouchered;
							}
						}
						else
						{
							// dMV is the amount already vouchered. dTmpQty is negative here, so a
							// sum of zero or less reverses the whole vouchered quantity and
							// amount.
							dMV = dTmpReceiptDetailAmount - dTmpReceiptDetailCostUnvouchered;
							dQuantityToVoucher = dTmpReceiptDetailCostVouchered + dTmpQty;
							if (dQuantityToVoucher <= 0) //ALL OF THE Receipt Detail is being vouchered
							{
								//Do not allow more than is available
								objPOVDCost.Quantity = -dTmpReceiptDetailCostVouchered;
								objPOVDCost.ReceiptAmount = -dMV;
							}
							else //NOT ALL OF THE Receipt Detail is being vouchered
							{
								objPOVDCost.Quantity = dTmpQty;
								// Partial reversal. With 10 vouchered, dMV 50.00 and -4 to return,
								// this gives -20.00.
								objPOVDCost.ReceiptAmount = -(currency)Math.Round((double)dMV * Math.Abs(objPOVDCost.Quantity / dTmpReceiptDetailCostVouchered), 2);
							}
						}
						// Starts equal to the receipt value and may be replaced below so the costs
						// sum to Amount.
						objPOVDCost.Amount = objPOVDCost.ReceiptAmount;

						objPOVDCost.ReceiptBranchID		= colCostsUpdated[iCounter].BranchID;
						objPOVDCost.ReceiptDivisionID	= colCostsUpdated[iCounter].DivisionID;
						objPOVDCost.ReceiptBalanceSheetGroupID = CoConnection.Instance.GL.BalanceSheetGroups.GetBalanceSheetGroupIDOrThrow(objPOVDCost.ReceiptBranchID, objPOVDCost.ReceiptDivisionID, "POVoucherDetailCost");
						// The purchase side uses the warehouse's branch and the main division. The
						// adjustment side mirrors the receipt side.
						objPOVDCost.PurchaseBranchID	= colCostsUpdated[iCounter].WarehouseBranchID;
						objPOVDCost.PurchaseDivisionID  = CoConnection.Instance.GL.Divisions.MainDivisionID;
						objPOVDCost.PurchaseBalanceSheetGroupID = CoConnection.Instance.GL.BalanceSheetGroups.GetBalanceSheetGroupIDOrThrow(objPOVDCost.PurchaseBranchID, objPOVDCost.PurchaseDivisionID, "POVoucherDetailCost");
						objPOVDCost.AdjBranchID			= objPOVDCost.ReceiptBranchID;
						objPOVDCost.AdjDivisionID		= objPOVDCost.ReceiptDivisionID;
						objPOVDCost.AdjBalanceSheetGroupID = objPOVDCost.ReceiptBalanceSheetGroupID;

						// When the serialized inventory record is found, it supplies the location
						// and the purchase branch, division and group.
						if (objPOVDCost.SerialNumber.Trim().Length > 0)
						{
							objICSerialized = null;
							objICSerialized = CoDBUtilities.cocn.IC.RetrieveInventorySerialized(objPOVDCost.ItemID, objPOVDCost.SerialNumber);
							if (objICSerialized != null)
							{
								objPOVDCost.BinID = objICSerialized.BinID;
								objPOVDCost.WarehouseID = objICSerialized.WarehouseID;
								objPOVDCost.StockTypeID = objICSerialized.StockTypeID;

								// Serialized items take their purchase branch, division and group from the serialized inventory
								objPOVDCost.PurchaseBranchID			= objICSerialized.BranchID;
								objPOVDCost.PurchaseDivisionID			= objICSerialized.DivisionID;
								objPOVDCost.PurchaseBalanceSheetGroupID = objICSerialized.BalanceSheetGroupID;
							}
							objICSerialized = null;
						}

						// Running total, compared with Amount below.
						dGeneratedVoucherAmount += objPOVDCost.ReceiptAmount;
						dTmpQty -= objPOVDCost.Quantity;
						Costs.Add(objPOVDCost);
						objPOVDCost = null;
					}
				}
				// When the receipt amounts do not sum to Amount, each cost gets a quantity share
				// rounded to a whole cent per unit, and the last cost takes the remainder. For
				// example, 100.00 over quantities 1 and 2 gives 33.33 and 66.67.
				dAmountRemaining = Amount;
				for (int iCostCounter = 0; iCostCounter < Costs.Count; iCostCounter++)
				{
					CoPOVoucherDetailCost currentVC = Costs[iCostCounter];
					#region Set the Voucher Amount so it will equal the amount in the detail
					if (Amount != dGeneratedVoucherAmount)
					{
						if (iCostCounter == Costs.Count - 1)
						{
							dAmtToUse = (double)dAmountRemaining;
						}
						else
						{
							// The quantity share is divided back out to get a per-unit amount, so
							// shares like 2 × 33.34 = 66.68 stay whole per unit.
							currency dAmount = (currency)Math.Round(Math.Abs(currentVC.Quantity / (Quantity * ConvFactor)) * (double)Amount, 2);
							currency dWhole = (currency)Math.Round((double)dAmount / Costs[iCostCounter].Quantity, 2);
							dAmtToUse = Costs[iCostCounter].Quantity * (double)dWhole;
						}
						dAmountRemaining -= (currency)dAmtToUse;
						currentVC.Amount = (currency)dAmtToUse;
					}
					#endregion
					#region check for intercompany balances - business logic
					// Intercompany accounts are filled only when the receipt and purchase groups
					// differ. The first argument tells whether the receipt amount exceeds the
					// voucher amount.
					if (currentVC.ReceiptBalanceSheetGroupID != currentVC.PurchaseBalanceSheetGroupID)
					{
						int iDRIntCompGLID = Basic.IDNull;
						int iCRIntCompGLID = Basic.IDNull;
						CoConnection.Instance.GL.BalanceSheetGroups.GetIntercompanyAccounts(((double)currentVC.ReceiptAmount > (double)currentVC.Amount)
							, currentVC.ReceiptBalanceSheetGroupID, currentVC.PurchaseBalanceSheetGroupID, ref iDRIntCompGLID, ref iCRIntCompGLID);
						currentVC.ReceiptIntercompanyGLID	= iDRIntCompGLID;
						currentVC.PurchaseIntercompanyGLID	= iCRIntCompGLID;
					}
					#endregion
				}
			}
			costQRY = null;
		}
		/// <summary>
		/// Acts only on stocked lines or when no inventory code is given. If an inventory code is
		/// given, the purchase GL becomes that code's inventory GL and the department is cleared. A
		/// stocked line with only an expense code throws, and so does a line with neither code.
		/// </summary>
		public void ResetItemDataToProtectInventorySubsidiaryLedger(int iInventoryCodeID, int iExpenseCodeID)
		{
			if (Stocked || iInventoryCodeID == Basic.IDNull)
			{
				// if removing inventory item from the PO fine.
				// if adding an expense item, do nothing fine.
				// Adding an inventory item is bad.. 
				if (iInventoryCodeID != Basic.IDNull)	// if we're adding an inventory item, fix up the IC offset
				{
					PurchaseGLID = CoConnection.Instance.IC.InventoryCodes.GetInventoryGLID(iInventoryCodeID);
					PurchaseDeptID = Basic.IDNull;
				}
				else if (iExpenseCodeID != Basic.IDNull)		// if no inventory item , and there is an expense item 
				{
					if (Stocked)
						throw new InformationalException(Resources.Strings.MessageStringGet(ME_NAME, "ItemXXXHadAnInventoryCodeWhenItWasReceivedButNowDoesNotHaveOneYouCannotUnlessTheItemIsGivenAnInventoryCode", this.Item));
				}
				else
					// No inventory or expense code for vouchering
					throw new InformationalException(Resources.Strings.MessageStringGet(ME_NAME, "ItemXXXRequiresAnExpenseCodeOrInventoryCode", this.Item));
			}
		}


		#region CreateVoucherDetailsFromKit
		/// <summary>
		/// One line per material of the parent's item. Quantity is the component quantity times the
		/// parent quantity, negated on CM vouchers: 2 per kit × 5 kits gives 10, or -10. Price is
		/// zero, there is no receipt, and accounts are copied from the parent.
		/// </summary>
		public CoPOVoucherDetails GetKittingSubComponents(CoPOVoucherDetail objParentDetail, CoAPVoucher objVoucher)
		{
			CoPOVoucherDetails objKitVouchDetails = new CoPOVoucherDetails();
			for (int i = 0; i < objParentDetail.Item_obj.Materials.Count; i++)
			{
				CoICItemMaterial currentRI = objParentDetail.Item_obj.Materials[i];

				CoPOVoucherDetail objKitVDetail = objVoucher.CreatePOVoucherDetail();
				objKitVDetail.InitializingObject = true;

				objKitVDetail.ReceiptID = Basic.IDNull;
				objKitVDetail.ReceiptDetailID = Basic.IDNull;
				objKitVDetail.ItemID = currentRI.MaterialID;
				objKitVDetail.Item = currentRI.Item;
				objKitVDetail.ItemDesc = currentRI.ItemDesc;
				objKitVDetail.Serialized = false;
				objKitVDetail.SerialNumber = "";
				objKitVDetail.Description = currentRI.ItemDesc;
				objKitVDetail.Quantity = ((objVoucher.VoucherType == "CM")) ? -(currentRI.Quantity * objParentDetail.Quantity) : currentRI.Quantity * objParentDetail.Quantity;
				objKitVDetail.UM = "";
				objKitVDetail.ConvFactor = 1;
				objKitVDetail.Price = 0;
				objKitVDetail.Discount = 0;
				objKitVDetail.Freight = 0;
				objKitVDetail.Stocked = false;
				objKitVDetail.PurchaseGLID = objParentDetail.PurchaseGLID;
				objKitVDetail.PurchaseDeptID = objParentDetail.PurchaseDeptID;
				objKitVDetail.PurchaseBranchID = objParentDetail.PurchaseBranchID;
				objKitVDetail.PurchaseDivisionID = objParentDetail.PurchaseDivisionID;
				objKitVDetail.PurchaseBalanceSheetGroupID = objParentDetail.PurchaseBalanceSheetGroupID;
				objKitVDetail.ReceiptBranchID = objParentDetail.ReceiptBranchID;
				objKitVDetail.ReceiptDivisionID = objParentDetail.ReceiptDivisionID;
				objKitVDetail.ReceiptBalanceSheetGroupID = objParentDetail.ReceiptBalanceSheetGroupID;
				objKitVDetail.AdjBranchID = objParentDetail.AdjBranchID;
				objKitVDetail.AdjDivisionID = objParentDetail.AdjDivisionID;
				objKitVDetail.AdjBalanceSheetGroupID = objParentDetail.AdjBalanceSheetGroupID;

				// Receipt and adjustment GL and department are cleared rather than copied from the
				// parent.
				objKitVDetail.AdjGLID = Basic.IDNull;
				objKitVDetail.AdjDeptID = Basic.IDNull;
				objKitVDetail.ReceiptGLID = Basic.IDNull;
				objKitVDetail.ReceiptDeptID = Basic.IDNull;
				objKitVDetail.ExcludeItemFromTermsDisc = objParentDetail.ExcludeItemFromTermsDisc;
				objKitVDetail.KitParent = objParentDetail;
				objKitVDetail.DisplayPrice = 0;
				objKitVDetail.KitComponentQuantity = currentRI.Quantity;
				objKitVDetail.KitComponentWeighting = 0;
				objKitVDetail.TrackKitDiscount = false;
				objParentDetail.KitComponents.Add(objKitVDetail);
				objKitVDetail.SetLineNumber();
				// InitializingObject is cleared on every returned line.
				objKitVDetail.InitializingObject = false;
				objKitVouchDetails.Add(objKitVDetail);
			}
			return objKitVouchDetails;
		}
		#endregion CreateVoucherDetailsFromKit
		#endregion Methods
		#endregion Public Members
		public void PopulateCosts()
		{
			// Discount is a fraction. 10 × 2.50 × (1 - 0.1) + 5.00 freight gives 27.50. Amount
			// must be set before the receipt costs load, because they are reconciled to it.
			Amount =Numeric.RoundCurrency((currency)(Quantity * (double)Price* (1 - Discount)) + Freight);
			if (this.ReceiptID > 0)
			{
				LoadCostFromReceipts(); 
			}
		}

	}
}
