/*
 * Loads a sales fulfillment, or the invoice built on it, from one stored procedure that returns a
 * series of result sets; it also copies a fulfillment and loads or negates its contract accrual
 * bases. Load reads the sets strictly in order: the header, then a user-string set for invoices
 * only, then ship-tos, detail lines and detail bins, and for invoices only tax rows, categories
 * and alternate sales reps. When details are not wanted it still steps past the skipped sets so
 * that the later sets line up. After the lines are read it links children to their parents and
 * groups kit components, and bins are tied back to lines through a 1-based DetailIndex. All of
 * Load runs under a transaction flag, and the finally block rolls back if that flag is still set.
 */
using System;
using DG.DB;
using DG.DB.Utils;
using DG.Utils;
using DG.Exceptions;
using System.Linq;

namespace DG.EA.BL
{
	#region CoSOFulfill

	/// <summary>
	/// Implementation of CoSOFulfill.
	/// </summary>
	public partial class CoSOFulfill : CoARInvoiceBase, IChargeAccountContainer 
	{
		#region Loading

		/// <summary>
		/// Either ID may be IDNull but not both. bEditMode is handed to every detail line and makes
		/// each bin take a clone of itself. bGetDetails controls whether ship-tos, lines and bins
		/// are built. bCopyMode stops the stored charge method and charge account text from being
		/// read, and stops the charge account load.
		/// </summary>
		public void Load(int iFulfillID, int iInvoiceID, bool bEditMode, bool bGetDetails, bool bCopyMode)
		{
			Results oResult				= null;
			CoSOFulfillDetail oFFDetail	= null;
			CoShTaxDetail oInvoiceTax	= null;
			CoARInvoiceCategory oCategory = null;
			CoARInvoiceSalesRep oSalesRep = null;
			CoSOFulfillShipTo oShipTo = null;
			// Passed by ref to BeginTrans and CommitTrans. The finally block calls RollbackTrans
			// whenever it is still true as Load exits, including when Load exits by an exception.
			bool sinTrans = false;
			try
			{
				//if this function is called by CoARInvoiceBase we won't already be in a transaction, so begin one.
				if (iFulfillID == DG.DB.Utils.Basic.IDNull && iInvoiceID == DG.DB.Utils.Basic.IDNull)
				{
					// Checked before BeginTrans, so this failure leaves no transaction to roll
					// back.
					throw new ApplicationException("Fulfillment ID and Invoice ID are both missing.");
				}
				Connection.BeginTrans("Load", ref sinTrans);
				Command oCommand = new Command();
				// An invoice ID takes precedence. If both IDs are given, iFulfillID is not sent,
				// and the fulfillment ID is taken from the returned row instead.
				if (iInvoiceID != DG.DB.Utils.Basic.IDNull)
				{
					oCommand.SetProcedure("SO_RetrieveInvoice");
					oCommand.AddInt("@vi_InvoiceID", iInvoiceID);
				}
				else
				{
					oCommand.SetProcedure("SO_RetrieveFulfill");
					oCommand.AddInt("@vi_FulfillID", iFulfillID);
				}
				// A false return leads to the "Invoice does not exist." exception further down,
				// even when loading by fulfillment ID.
				if (Connection.ExecuteCommandWithRs(oCommand, out oResult))
				{
					//General Header
					_lngInvoiceID			= oResult.NZFieldValueID("InvoiceID");
					_strFulfillNumber		= oResult.FieldValueString("FulfillNumber");
					BillToID				= oResult.NZFieldValueID("BillToID");
					CustomerID				= oResult.FieldValueID("CustomerID");
					TransDate				= oResult.FieldValueDateTime("Date");
					// The original transaction date comes from the same Date column, so both
					// values start equal after a load.
					VoidTransDateOrig		= oResult.FieldValueDateTime("Date");
					DatePeriod = oResult.FieldValueInt("DatePeriod");
					Description				= oResult.FieldValueString("Description");
					// The _sOrig fields keep a snapshot of the text as loaded. The same pattern is
					// used for PONumber, OutCostNotes, InvoiceNumber and Remarks.
					_sOrigDescription		= Description;
					// FulfillID is read from the result, so loading by invoice ID also fills in
					// the fulfillment that the invoice belongs to.
					_lngFulfillID			= oResult.NZFieldValueID("FulfillID");
					BranchID				= oResult.FieldValueID("BranchID");
					JobID					= oResult.NZFieldValueID("JobID");
					Period					= oResult.FieldValueInt("Period");
					PONumber				= oResult.FieldValueString("PONumber");
					_sOrigPONumber			= PONumber;
					SalesRepID				= oResult.NZFieldValueID("SalesRepID");
					SOID					= oResult.NZFieldValueID("SOID");
					IsVoid					= oResult.FieldValueBool("Void");
					NoteID = oResult.NZFieldValueID("NoteID");
					NoteFlag = oResult.FieldValueInt("NoteFlag");
					OutCostNotes				= oResult.FieldValueString("OutCostNotes");
					_sOrigOutCostNotes			= OutCostNotes;
					WarehouseID				= oResult.NZFieldValueID("WarehouseID");
					DeptID					= oResult.NZFieldValueID("DeptID");
					SendShippingNotifications = oResult.FieldValueBool("SendShippingNotifications");
					SendShippingNotificationToOrderByContact = oResult.FieldValueBool("SendShippingNotificationToOrderByContact");
					ShippingNotificationAdditionalEmails = oResult.FieldValueString("ShippingNotificationAdditionalEmails");
                    //**************
                    //AR
                    //**************

                    if (iInvoiceID != DG.DB.Utils.Basic.IDNull)
					{
						// Only the invoice path reads these AR columns. On the fulfillment path
						// they keep whatever values the object already had.
						ApplyToID				= oResult.NZFieldValueID("ApplyToID");
						LocationID				= oResult.NZFieldValueID("LocationID");
						DiscountGLID			= oResult.NZFieldValueID("DiscountGLID");
						DiscountDeptID			= oResult.NZFieldValueID("DiscountDeptID");
						DiscountRate			= oResult.FieldValueDouble("DiscountRate");
						Discount				= oResult.FieldValueCurrency("Discount");
						DueDate					= oResult.FieldValueDateTime("DueDate");
						FreightGLID				= oResult.NZFieldValueID("FreightGLID");
						FreightDeptID			= oResult.NZFieldValueID("FreightDeptID");
						GLID					= oResult.FieldValueID("GLID");
						ARBranchID				= oResult.FieldValueID("ARBranchID");
						InvoiceNumber			= oResult.FieldValueString("InvoiceNumber");
						_strOrigInvoiceNumber	= InvoiceNumber;
						// Trim removes surrounding spaces from the stored type code before it is
						// kept.
						InvoiceType				= oResult.FieldValueString("Type").Trim();
						MailToAttn				= oResult.FieldValueString("MailToAttn");
						MailToAddress			= oResult.FieldValueString("MailToAddress");
						MailToCity				= oResult.FieldValueString("MailToCity");
						MailToCountry			= oResult.FieldValueString("MailToCountry");
						MailToName				= oResult.FieldValueString("MailToName");
						MailToState				= oResult.FieldValueString("MailToState");
						MailToZip				= oResult.FieldValueString("MailToZip");
						Remarks					= oResult.FieldValueString("Remarks");
						_sOrigRemarks			= Remarks;
						TermDiscountDate		= oResult.NZFieldValueDateTime("TermDiscountDate");
						TermDiscountRate		= oResult.FieldValueDouble("TermDiscountRate");
						TermID					= oResult.NZFieldValueID("TermID");
						InvoiceTotal			= oResult.FieldValueCurrency("Total");
						Tax						= oResult.FieldValueCurrency("Tax");
						Taxable					= oResult.FieldValueBool("Taxable");
						if (!bCopyMode)
						{
							ChargeMethodID			= oResult.NZFieldValueID("ChargeMethodID");
							ChargeAccountInfo		= oResult.FieldValueString("ChargeAccountInfo");
						}
						else
						{
							// In copy mode the charge method is set to 3 and ChargeAccountInfo is
							// not read. Together with the bCopyMode test below, this keeps the
							// charge account load from running.
							ChargeMethodID			= 3;
						}
						IsVoid					= oResult.FieldValueBool("Void");
						NoteID = oResult.NZFieldValueID("NoteID");
						NoteFlag = oResult.FieldValueInt("NoteFlag");
						OutCostNotes				= oResult.FieldValueString("OutCostNotes");
						_sOrigOutCostNotes			= OutCostNotes;
						WarehouseID				= oResult.NZFieldValueID("WarehouseID");
						DeptID					= oResult.NZFieldValueID("DeptID");
						OrderedByContactID		= oResult.NZFieldValueID("OrderedByContactID");	
						ReceivablePayableID		= oResult.FieldValueID("ReceivablePayableID");
						SendContactID			= oResult.NZFieldValueInt("SendContactID");

						// This is the second result set, on the invoice path only. Each user
						// string is assigned only when its column is non-empty; otherwise the
						// current value stays. The fulfillment path never reads this set, so its
						// ship-to set comes second.
						if (oResult.NextResults())
						{
							if (!string.IsNullOrEmpty(oResult.NZFieldValueString("UserStr1")))
							{
								this.UserStr1 = oResult.NZFieldValueString("UserStr1");
							}

							if (!string.IsNullOrEmpty(oResult.FieldValueString("UserStr2")))
							{
								this.UserStr2 = oResult.NZFieldValueString("UserStr2");
							}
						}

                            // A detail collection from an earlier load is cleared here before a
                            // fresh one replaces it below. On the fulfillment path the old
                            // collection is simply replaced without Clear.
                            if (_objDetails != null)
                            {
                                _objDetails.Clear();
                                _objDetails = null;
                            }
                       } //End AR

                    //Fulfill details
                    _objDetails = new CoSOFulfillDetails();

						// Ship-tos must be read before lines, because each line picks its ship-to
						// by position in ShipTos. Rows are appended to ShipTos as they arrive.
						if (bGetDetails)
						{
							//Fulfillment Shipto information
							if (oResult.NextResults())
							{
								// Row order sets each ship-to's list position, and that position
								// is what the 1-based ShipToIndex of a detail line refers to.
								while (oResult.HasMoreRecords())
								{
									oShipTo = new CoSOFulfillShipTo();

									oShipTo.DetailIndex = oResult.FieldValueInt("DetailIndex");
									oShipTo.ShipToIdentifier = oResult.FieldValueString("ShiptoIdentifier");
									oShipTo.SOID = oResult.NZFieldValueInt("SOID");
									oShipTo.CustomerID = oResult.FieldValueInt("CustomerID");
									oShipTo.ShipToNumber = oResult.FieldValueString("CustomerNumber");
									oShipTo.ShipToName = oResult.FieldValueString("ShipToName");
									oShipTo.Attn = oResult.FieldValueString("Attn");
									oShipTo.Address = oResult.FieldValueString("Address");
									oShipTo.City = oResult.FieldValueString("City");
									oShipTo.State = oResult.FieldValueString("State");
									oShipTo.Zip = oResult.FieldValueString("Zip");
									oShipTo.Country = oResult.FieldValueString("Country");
									oShipTo.BranchID = oResult.NZFieldValueInt("BranchID");
									oShipTo.Branch = oResult.FieldValueString("BranchName");
									oShipTo.ShipMethodID = oResult.NZFieldValueInt("ShipMethodID");
									oShipTo.ShipMethod = oResult.FieldValueString("ShipMethod");
									oShipTo.TaxCodeID = oResult.NZFieldValueInt("TaxCodeID");
									oShipTo.TaxCode = oResult.FieldValueString("TaxCode");
									oShipTo.Taxable = oResult.FieldValueBool("Taxable");
									oShipTo.TaxExemptCodeID = oResult.NZFieldValueInt("TaxExemptCodeID");
									oShipTo.Freight = oResult.FieldValueCurrency("Freight");
									oShipTo.FreightTaxFlag = oResult.NZFieldValueInt("FreightTaxFlag");
									oShipTo.FreightTaxFlagID = oResult.NZFieldValueInt("FreightTaxFlagID");
									oShipTo.IsDefault = oResult.FieldValueBool("IsDefault");
									ShipTos.Add(oShipTo);
									oResult.MoveNext();
								}
							}
						//Details
						if (oResult.NextResults())
						{
							while (oResult.HasMoreRecords()) 
							{
								// One line object is created per row. Details keeps row order, and
								// the bin set below relies on that order through DetailIndex.
								oFFDetail = new CoSOFulfillDetail();
								//General Header
								oFFDetail.FulfillID						= oResult.FieldValueID("FulfillID");
								oFFDetail.DetailID						= oResult.FieldValueID("DetailID");
								//General Details
								oFFDetail.BackOrdered					= oResult.FieldValueDouble("BackOrdered");
								oFFDetail.Bill							= oResult.FieldValueBool("Bill");
								oFFDetail.BSABillForServices			= oResult.FieldValueBool("BSABillForServices");
								oFFDetail.Canceled						= oResult.FieldValueDouble("Canceled");
								oFFDetail.ContractID					= oResult.NZFieldValueID("ContractID");
								oFFDetail.ContractDetailID				= oResult.NZFieldValueID("ContractDetailID");
								oFFDetail.ContractDetailLinkFlag		= oResult.NZFieldValueInt("ContractDetailLinkFlag");
								oFFDetail.ConvFactor					= oResult.FieldValueDouble("ConvFactor");
								oFFDetail.Cost							= oResult.FieldValueCurrency("Cost");
								oFFDetail.UnitCost						= oResult.FieldValueCurrency("UnitCost");
								oFFDetail.ItemInventoryCodeID			= oResult.NZFieldValueID("InventoryCodeID");
								oFFDetail.ItemSalesCodeID				= oResult.NZFieldValueID("SalesCodeID");
								oFFDetail.CostAppliedDeptID				= oResult.NZFieldValueID("CostAppliedDeptID");
								oFFDetail.CostAppliedGLID				= oResult.NZFieldValueID("CostAppliedGLID");
								oFFDetail.CostDeptID					= oResult.NZFieldValueID("CostDeptID");
								oFFDetail.CostGLID						= oResult.NZFieldValueID("CostGLID");
								oFFDetail.DeptID						= oResult.NZFieldValueID("DeptID");
								oFFDetail.Description					= oResult.NZFieldValueString("Description");
								oFFDetail.OrigDescription				= oFFDetail.Description;
								oFFDetail.Discount						= oResult.FieldValueDouble("Discount");
								oFFDetail.EquipmentID					= oResult.NZFieldValueID("EquipmentID");
								oFFDetail.LocationNotes					= oResult.NZFieldValueString("LocationNotes");
								oFFDetail.ShipToContactID				= oResult.NZFieldValueID("ShipToContactID");
								oFFDetail.ShipToAttention				= oResult.NZFieldValueString("ShipToAttention");
								oFFDetail.GLID							= oResult.NZFieldValueID("GLID");
								oFFDetail.UnearnedRevenueGLID			= oResult.NZFieldValueID("UnearnedRevenueGLID");
								oFFDetail.Item							= oResult.FieldValueString("Item");
								// ItemDesc and Description are both filled from the same
								// Description column.
								oFFDetail.ItemDesc						= oResult.NZFieldValueString("Description");
								oFFDetail.ItemID						= oResult.NZFieldValueID("ItemID");
								oFFDetail.StockTypeID					= oResult.FieldValueID("StockTypeID");
								oFFDetail.Price							= oResult.FieldValueCurrency("Price");
								oFFDetail.Quantity						= oResult.FieldValueDouble("Quantity");
								oFFDetail.BillQuantity					= oResult.FieldValueDouble("BillQuantity");
								oFFDetail.ShipQuantity					= oResult.FieldValueDouble("ShipQuantity");
								oFFDetail.SerialNumber					= oResult.FieldValueString("SerialNumber");
								oFFDetail.OrigSerialNumber				= oFFDetail.SerialNumber;
								oFFDetail.Serialized					= oResult.FieldValueBool("Serialized");
								oFFDetail.SODetailID					= oResult.NZFieldValueID("soDetailID");
								oFFDetail.SOID							= oResult.NZFieldValueID("SOID");
								oFFDetail.SONumber						= oResult.NZFieldValueString("SONumber");
								oFFDetail.Stocked						= oResult.FieldValueBool("Stocked");
								oFFDetail.TaxFlagID						= oResult.NZFieldValueInt("TaxFlagID");
								oFFDetail.TaxFlag						= oResult.FieldValueInt("TaxFlag");
								oFFDetail.UM							= oResult.FieldValueString("UM");
								oFFDetail.UMID							= oResult.FieldValueID("UMID");
								// On the fulfillment path InvoiceNumber is whatever value the
								// object already held, because the AR block that reads it was
								// skipped.
								oFFDetail.InvoiceNumber					= InvoiceNumber;
								oFFDetail.FulfillNumber					= FulfillNumber;
								//Pricing Support object
								oFFDetail.PriceManager.PriceSourceID	= oResult.FieldValueID("PriceSourceID");
								oFFDetail.PriceManager.SystemComputedPrice = oResult.FieldValueCurrency("SystemComputedPrice");
								//Out Cost Support properties
								oFFDetail.OutCostRate					= oResult.FieldValueDouble("OutCostRate");
								oFFDetail.CalculatedOutCost				= oResult.FieldValueCurrency("CalculatedOutCost");
								oFFDetail.OutCost						= oResult.FieldValueCurrency("OutCost");
								oFFDetail.OrigOutCostExtended			= oResult.FieldValueCurrency("OutCostExtended");
								oFFDetail.UseBaseOutCost				= oResult.FieldValueBool("UseBaseOutCost");
								oFFDetail.OverrideOutCost				= oResult.FieldValueBool("OverrideOutCost");
								oFFDetail.IsReturn						= oResult.FieldValueBool("IsReturn");
								oFFDetail.IsRMAReturn					= oResult.FieldValueBool("ISRMAReturn");
								oFFDetail.ContractItemLimitID			= oResult.NZFieldValueID("ContractItemLimitID");
								oFFDetail.SerialNumberWasAllocated		= oResult.FieldValueBool("SerialNumberWasAllocated");
								// True only when nothing is shipped on this line but a serial
								// number is present. ShipQuantity 0 with serial A1 gives true;
								// ShipQuantity 1 gives false.
								oFFDetail.SerialNumberWasShipped = oFFDetail.ShipQuantity == 0 && oFFDetail.SerialNumber.Length > 0;
								oFFDetail.Remarks = oResult.FieldValueString("Remarks");
								oFFDetail.OrigRemarks = oFFDetail.Remarks;
								oFFDetail.Notes = oResult.FieldValueString("Notes");
								oFFDetail.OrigNotes = oFFDetail.Notes;
								oFFDetail.InInvoiceEditMode				= bEditMode;	//Important that this flag be set prior to any Price Info being set which
                                oFFDetail.RefreshGLIDsOnSave = false;

								oFFDetail.ParentID						= oResult.NZFieldValueID("ParentID");
								// Only child lines read RollUpPrice. A line with no parent is
								// always false, whatever the column holds.
								oFFDetail.RollUpPrice = (oFFDetail.ParentID != DG.DB.Utils.Basic.IDNull) ? oResult.FieldValueBool("RollUpPrice") : false;
								//Transient fields
								oFFDetail.Hidden						= oResult.FieldValueBool("Hidden");
								oFFDetail.SortOrder						= oResult.FieldValueInt("SortOrder");
								oFFDetail.Depth							= oResult.FieldValueForceInt("Depth");
								oFFDetail.SODBranchID					= oResult.FieldValueInt("BranchID");
								// Both branch properties come from the same BranchID column, so
								// they start equal.
								oFFDetail.BranchID						= oResult.FieldValueInt("BranchID");
								oFFDetail.DivisionID = oResult.FieldValueInt("DivisionID");
								oFFDetail.BalanceSheetGroupID = oResult.FieldValueInt("BalanceSheetGroupID");
								oFFDetail.LineNumber					= oResult.NZFieldValueString("LineNumber");
								oFFDetail.ParentKitID					= oResult.NZFieldValueID("ParentKitID");
								oFFDetail.KitComponentQuantity			= oResult.NZFieldValueDouble("KitComponentQuantity");
								oFFDetail.KitComponentWeighting			= oResult.NZFieldValueDouble("KitComponentWeighting");								
								oFFDetail.DisplayPrice					= oResult.FieldValueCurrency("DisplayPrice");
								oFFDetail.TrackKitDiscount				= oResult.FieldValueBool("TrackKitDiscount");
								// ShipToIndex is 1-based: a value of 2 selects ShipTos[1]. A value
								// of 0, or any value above the list size, has no entry to map to.
								oFFDetail.ShipTo						= ShipTos[oResult.FieldValueInt("ShipToIndex") - 1];//Will throw if not found.
								oFFDetail.DetailIndex					= oResult.FieldValueInt("DetailIndex");

								// Stocked lines start with QuantityReversed at 0, because the bin
								// rows below add each bin's reversed quantity onto it. Non-stocked
								// lines keep their initial value.
								if (oFFDetail.Stocked)
								    oFFDetail.QuantityReversed = 0;
								
								// bins of lines
								oFFDetail.CreateBins();
								
								Details.Add(oFFDetail);
								oFFDetail = null;

								oResult.MoveNext();
							}
						}
						// Holds the result of Find on UnSplitDetails. INDEX_INVALID means no
						// matching component has been grouped yet for the current kit.
						var tupleIndex = DG.Utils.Consts.INDEX_INVALID;

						// Linking runs only after every line is loaded, so a parent that appears
						// later in the result can still be found. Each kit line scans all lines
						// for its components, so the work grows with the square of the line count.
						for (int iIndex = 0; iIndex < _objDetails.Count; iIndex++)
						{
							if (_objDetails[iIndex].ParentID != DG.DB.Utils.Basic.IDNull)
							{
								_objDetails.AssignParent(iIndex, _objDetails[iIndex].ParentID, true);
							}
							//to support kit details look aheads
							if (_objDetails[iIndex].IsItemAKit)
							{
								// UnSplitDetails gets one clone per distinct ParentID and ItemID
								// pair among the kit's components, with quantities summed. For
								// example, two rows of item A with quantities 2 and 3 give one
								// clone with Quantity 5 and BillQuantity 5.
								_objDetails[iIndex].UnSplitDetails = new CoSOFulfillDetails();
								for (int iIndex1 = 0; iIndex1 < _objDetails.Count; iIndex1++)
								{
									// A line belongs to this kit when its ParentKitID or its
									// ParentID equals the kit's DetailID. Its ParentKitID is then
									// overwritten with its ParentID.
									if (_objDetails[iIndex1].ParentKitID == _objDetails[iIndex].DetailID || _objDetails[iIndex1].ParentID == _objDetails[iIndex].DetailID)
									{
										_objDetails[iIndex1].ParentKitID = _objDetails[iIndex1].ParentID;
										_objDetails[iIndex1].KitParent = _objDetails[iIndex];
										_objDetails[iIndex].KitComponents.Add(_objDetails[iIndex1]);
										// Grouping compares the component's ParentID and ItemID
										// against the clones gathered so far for this kit.
										tupleIndex = _objDetails[iIndex].UnSplitDetails.Find(fd => _objDetails[iIndex1].ParentID == fd.ParentID && _objDetails[iIndex1].ItemID == fd.ItemID);
										if (tupleIndex == DG.Utils.Consts.INDEX_INVALID)
										{
											// The first occurrence is tagged with its own position
											// in the list before it is cloned. Later duplicates
											// copy that tag from the clone, so all split pieces of
											// one component share one identifier.
											_objDetails[iIndex1].ComponentIdentifier = iIndex1;
											_objDetails[iIndex].UnSplitDetails.Add((CoSOFulfillDetail) _objDetails[iIndex1].Clone());
										}
										else
										{	//already have one of this detail, increment the quantity!
											_objDetails[iIndex1].ComponentIdentifier = _objDetails[iIndex].UnSplitDetails[tupleIndex].ComponentIdentifier;
											_objDetails[iIndex].UnSplitDetails[tupleIndex].Quantity += _objDetails[iIndex1].Quantity;
											_objDetails[iIndex].UnSplitDetails[tupleIndex].BillQuantity = _objDetails[iIndex].UnSplitDetails[tupleIndex].Quantity;
											_objDetails[iIndex].UnSplitDetails[tupleIndex].ShipQuantity = _objDetails[iIndex].UnSplitDetails[tupleIndex].ShipQuantity;
											if (_objDetails[iIndex1].Serialized)
											{	 
												// Serialized components recompute their per-kit
												// quantity from the merged total: a merged Quantity
												// of 4 under a kit Quantity of 2 gives 2. Their
												// weightings are summed. The values are doubles, so
												// a kit Quantity of 0 yields infinity or NaN rather
												// than an exception.
												_objDetails[iIndex].UnSplitDetails[tupleIndex].KitComponentQuantity = _objDetails[iIndex].UnSplitDetails[tupleIndex].Quantity / _objDetails[iIndex].Quantity;
												_objDetails[iIndex].UnSplitDetails[tupleIndex].KitComponentWeighting += _objDetails[iIndex1].KitComponentWeighting;
											}
										}
									}
								}
							}
						}
					}// bGetDetails
					else
					{
						//The second resultset is the invoice's shipto information
						oResult.NextResults();
						//The third resultset is the invoice detail's level information
						oResult.NextResults();
					}
					// NextResults is evaluated before bGetDetails, so the bin set is always
					// stepped past. Together with the two skips in the else branch, this keeps the
					// cursor on the tax set when details are not loaded.
					if (oResult.NextResults() && bGetDetails)
					{
						//Do the detail bins.
						while (oResult.HasMoreRecords())
						{
							CoICDetailBin oICDetailBin = new CoICDetailBin();
							
							oICDetailBin.ID					= oResult.FieldValueInt("FulfillDetailBinID");
							oICDetailBin.WarehouseID		= oResult.FieldValueInt("WarehouseID");
							oICDetailBin.Warehouse			= oResult.FieldValueString("Warehouse");
							oICDetailBin.WarehouseDesc		= oResult.FieldValueString("WarehouseDesc");
							oICDetailBin.BinID				= oResult.FieldValueInt("BinID");
							oICDetailBin.Bin				= oResult.FieldValueString("Bin");
							oICDetailBin.BinDesc			= oResult.FieldValueString("BinDesc");
							oICDetailBin.StockTypeID		= oResult.FieldValueInt("StockTypeID");
							oICDetailBin.Quantity			= oResult.FieldValueDouble("Quantity");
							oICDetailBin.ConvFactor			= oResult.FieldValueDouble("ConvFactor");
							oICDetailBin.ShipQuantity		= oResult.FieldValueDouble("ShipQuantity");
							oICDetailBin.SourceDetailBinID	= oResult.NZFieldValueInt("SODetailBinID");
							oICDetailBin.SourceDetailBinQuantity = oResult.NZFieldValueDouble("SODetailBinQty");
							oICDetailBin.SourceDetailBinBackOrderedQty = oResult.NZFieldValueDouble("SODetailBinBackOrderedQty");
							oICDetailBin.SourceDetailBinCanceledQty = oResult.NZFieldValueDouble("SODetailBinCanceledQty");
							oICDetailBin.SourceDetailBinProcessedQty = 0; //try to set this to zero to avoid problems.
							oICDetailBin.Cost				= oResult.FieldValueCurrency("Cost");
							oICDetailBin.Notes				= oResult.FieldValueString("Notes");
							oICDetailBin.ReturnCodeID		= oResult.NZFieldValueInt("ReturnCodeID");
							oICDetailBin.ReturnOverriddenCost = oResult.FieldValueBool("OverriddenCost");
							oICDetailBin.ReturnUnitCost		= oResult.FieldValueCurrency("ReturnCost");
							oICDetailBin.OrigUnitCost		= oResult.FieldValueCurrency("OrigCost");
							oICDetailBin.OrigVendorID		= oResult.NZFieldValueInt("OrigVendorID");
							oICDetailBin.OrigReceiptDetailBinID = oResult.NZFieldValueInt("OrigReceiptDetailBinID");
							oICDetailBin.OrigReceiptCost	= oResult.FieldValueCurrency("OrigReceiptCost");
							oICDetailBin.OrigFulfillDetailBinID = oResult.NZFieldValueInt("OrigFulfillDetailBinID");
							oICDetailBin.AppliedFulfillDetailBinID = oResult.NZFieldValueInt("AppliedFulfillDetailBinID");
							oICDetailBin.OrigReportMaterialBinID = oResult.NZFieldValueInt("OrigReportMaterialBinID");
							oICDetailBin.AppliedReportMaterialBinID = oResult.NZFieldValueInt("AppliedReportMaterialBinID");
							oICDetailBin.OutCost			= oResult.FieldValueCurrency("OutCost");
							oICDetailBin.CalculatedOutCost	= oResult.FieldValueCurrency("CalculatedOutCost");
							oICDetailBin.OverrideOutCost	= oResult.FieldValueBool("OverrideOutCost");

							oICDetailBin.BranchID			= oResult.FieldValueInt("BranchID");
							oICDetailBin.DivisionID = oResult.FieldValueInt("DivisionID");
							oICDetailBin.BalanceSheetGroupID = oResult.FieldValueInt("BalanceSheetGroupID");
							if (bEditMode)
							{							
								// In edit mode each bin takes a clone of its loaded state before
								// it is attached to its line.
								oICDetailBin.CreateClone();
							}

							// DetailIndex is 1-based into Details: a value of 3 selects
							// Details[2]. The DetailID check confirms that bins and lines came
							// back in the same order. A mismatch throws, and the finally block
							// then rolls back.
							CoSOFulfillDetail ff = Details[oResult.FieldValueInt("DetailIndex")- 1];
							if (ff.DetailID != oResult.FieldValueInt("DetailID"))
							{//Shouldn't happen, but is critical
								throw new AssertionFailedException("When loading bins for fulfillment details the DetailIDs are not sequential.");
							}
							// Reversed quantity is summed over all bins of the line, so bins
							// reversing 1 and 2 leave the line at 3.
							ff.QuantityReversed += oResult.FieldValueDouble("QuantityReversed");
							ff.Bins.Add(oICDetailBin);
							ff = null;
							oICDetailBin = null;
							oResult.MoveNext();
						}
					} //bGetDetails - bins

					//Do the tax details.  Must do regardless of GetDetails setting
						_TaxDetails = new CoShTaxDetails();
						// The tax collection is replaced on both paths, but tax rows, categories
						// and alternate sales reps are read only when loading by invoice ID.
						if (iInvoiceID != DG.DB.Utils.Basic.IDNull)
							{
								if (oResult.NextResults())
								{
									//Loop for as long as we have data.
									string sKey = "";
									// Rows merge only while consecutive rows share a key built
									// without the rate, so the rows must arrive sorted by that
									// key. A key that reappears after a different one starts a
									// second entry under the same key.
									string sNextKey = "";
									while (oResult.HasMoreRecords())
									{
										//To get around the issue with a single tax authority but multiple rates and the fact the GL doesn't
										//include the rate in the primary key.  We have to treat them as a single distribution line.  Here we build
										//that key.
										CoShTaxDetail oKeyTax = new CoShTaxDetail();
										oKeyTax.TaxAuthorityID = oResult.FieldValueInt("TaxAuthorityID");
										oKeyTax.TaxCodeID = oResult.FieldValueInt("TaxCodeID");
										oKeyTax.TaxExemptCodeID = oResult.NZFieldValueInt("TaxExemptCodeID");
										oKeyTax.TaxFlags = oResult.FieldValueInt("TaxFlags");
										oKeyTax.TaxFlagID = oResult.NZFieldValueInt("TaxFlagID");
										oKeyTax.DetailType = oResult.FieldValueInt("DetailType");
										oKeyTax.Taxable = oResult.FieldValueBool("Taxable");
										oKeyTax.TaxAuthorityDescription = oResult.FieldValueString("TaxAuthorityDescription");
										oKeyTax.TaxFlagCode = oResult.NZFieldValueString("TaxFlagCode");
										oKeyTax.BranchID = oResult.FieldValueInt("BranchID");
										
										sKey = oKeyTax.GetKey;
										oKeyTax = null;
										// A key change closes the previous group: it is added
										// under its own key, and a new summary starts from this
										// row. That row's GLID and Rate then stand for the whole
										// group.
										if(sKey != sNextKey)
										{
											//don't do this on the first record because we don't have anything yet.
											if (oInvoiceTax != null)
											{
												TaxDetails.Add(oInvoiceTax,sNextKey);
											}
											sNextKey = "";
											
											//We have a new key, create a new detail item
											oInvoiceTax = new CoShTaxDetail();
											//We're using the first rate detail we find as the summary level
											oInvoiceTax.LiabilityGLID = oResult.FieldValueInt("GLID");
											oInvoiceTax.Rate = oResult.FieldValueDouble("Rate");
											oInvoiceTax.TaxAuthorityID = oResult.FieldValueInt("TaxAuthorityID");
											oInvoiceTax.TaxCodeID = oResult.FieldValueInt("TaxCodeID");
											oInvoiceTax.TaxExemptCodeID = oResult.NZFieldValueInt("TaxExemptCodeID");
											oInvoiceTax.TaxFlags = oResult.FieldValueInt("TaxFlags");
											oInvoiceTax.TaxFlagID = oResult.NZFieldValueInt("TaxFlagID");
											oInvoiceTax.InvoiceExceptionID = oResult.NZFieldValueInt("InvoiceExceptionID");
											oInvoiceTax.ItemUnitExceptionID = oResult.NZFieldValueInt("ItemUnitExceptionID");
											oInvoiceTax.TaxFlagExceptionID = oResult.NZFieldValueInt("TaxFlagExceptionID");
											oInvoiceTax.DetailType = oResult.FieldValueInt("DetailType");
											oInvoiceTax.Taxable = oResult.FieldValueBool("Taxable");							
											oInvoiceTax.TaxAuthorityDescription = oResult.FieldValueString("TaxAuthorityDescription");
											oInvoiceTax.TaxFlagCode = oResult.NZFieldValueString("TaxFlagCode");
											oInvoiceTax.BranchID = oResult.FieldValueInt("BranchID");
											
										}
										// Every row adds its Amount, Taxed and NonTaxed to the
										// group summary. It is also kept as its own distribution
										// with its branch, division and balance sheet group. For
										// example, two rows of one authority at different rates
										// with amounts 10 and 4 give one entry with Amount 14, the
										// first row's rate and two distributions.
										oInvoiceTax.Amount = oInvoiceTax.Amount + oResult.FieldValueCurrency("Amount");
										oInvoiceTax.Taxed = oInvoiceTax.Taxed + oResult.FieldValueCurrency("Taxed");
										oInvoiceTax.NonTaxed = oInvoiceTax.NonTaxed + oResult.FieldValueCurrency("NonTaxed");
										CoShTaxDetail oTax = new CoShTaxDetail();
										oTax.BranchID = oResult.FieldValueInt("BranchID");
										oTax.DivisionID = oResult.FieldValueInt("DivisionID");
										oTax.BalanceSheetGroupID = oResult.FieldValueInt("BalanceSheetGroupID");
										oTax.Amount = oResult.FieldValueCurrency("Amount");
										oTax.Taxed = oResult.FieldValueCurrency("Taxed");
										oTax.NonTaxed = oResult.FieldValueCurrency("NonTaxed");
										oTax.DetailType = oResult.FieldValueInt("DetailType");
										oTax.Taxable = oResult.FieldValueBool("Taxable");
										oInvoiceTax.Distributions.Add(oTax);
										oTax = null;

										sNextKey = sKey;
										oResult.MoveNext();
									}
									// The last group is never added inside the loop, so it is
									// added here. With no tax rows, both keys are still at their
									// starting values and nothing is added.
									if (sNextKey != "" && sKey != "")
									{//don't add an empty object if we're not using it.
									TaxDetails.Add(oInvoiceTax,sKey);
									}
									oInvoiceTax = null;	
								}

                            if (oResult.NextResults())
							{
							//Category details
								while (oResult.HasMoreRecords())
							{
								oCategory = new CoARInvoiceCategory();
								oCategory.Category = oResult.FieldValueString("Category");
								oCategory.CategoryID = oResult.FieldValueID("CategoryID");
								oCategory.Description = oResult.FieldValueString("Description");
								// Categories are appended in row order.
								Categories.Add(oCategory);
								oCategory = null;
								oResult.MoveNext();
							}
						}

							//Alternate SalesRep details
							if (oResult.NextResults())
						    {
							while (oResult.HasMoreRecords())
							{
								oSalesRep = new CoARInvoiceSalesRep();
								oSalesRep.AgentNumber = oResult.FieldValueString("AgentNumber");
								oSalesRep.PrefFullName = oResult.FieldValueString("PrefFullName");
								oSalesRep.SalesRepID = oResult.FieldValueID("SalesRepID");
								// The primary sales rep is left out, so AltSalesReps holds only
								// reps other than SalesRepID.
								if (SalesRepID != oSalesRep.SalesRepID)
								{
									AltSalesReps.Add(oSalesRep);
								}
								oSalesRep = null; 
								oResult.MoveNext();
							}
						}
					}//Taxdetails, categories, altsalesreps
					
				}//if  CoSOFulfill
				else
				{
					//We didn't have a fulfill or invoice to load.
					throw new ApplicationException("Invoice does not exist.");
				}
				// The results are closed before the charge account load runs, and that load still
				// runs inside the same transaction.
				DG.DB.Connection.CloseResults(oResult);
				//If the invoice uses a charge account and we're not copying it, load that data into the details.
				if (ChargeMethodID == 1  && ChargeAccountInfo.Length > 0 && !bCopyMode)
				{
					// Runs only for charge method 1 with non-empty account text, and never in copy
					// mode.
					LoadChargeAccountInfo();
				}
				// Reached only when every result set was read without an exception.
				Connection.CommitTrans("Load", ref sinTrans);
            }
			finally
			{
				if (sinTrans)
				{
					Connection.RollbackTrans("Load", sinTrans);
				}
				
			}

        }//Load

        /// <summary>
        /// Always creates an empty detail collection, then throws if the object already has a
        /// fulfillment ID. It is therefore only usable for a new, unsaved object; Load builds
        /// details itself.
        /// </summary>
        private void LoadDetails()
		{
			_objDetails = new CoSOFulfillDetails();
			if (_lngFulfillID != Basic.IDNull)
			{//If we have two functions initialize the details differently, this one ok for new object.  Other one used in Load.
				throw new ApplicationException("LoadDetails should not be called anymore unless it's a new.");
			}
		}
		#endregion

		#region Copy


		/// <summary>
		/// Copies header, AR and notification fields, then appends copies of the source's ship-tos;
		/// detail lines are not copied here. Accrual bases are read from the database for the
		/// source's FulfillID, but only when bLoadAccrualBases is true and the source has an ID.
		/// </summary>
		public void CopyFrom(CoSOFulfill objFulfill, bool bLoadAccrualBases)
		{
			//Info from Fulfill
			_strFulfillNumber			= objFulfill.FulfillNumber;
			_lngInvoiceID				= objFulfill.InvoiceID;
			TransDate					= objFulfill.TransDate;
			VoidTransDateOrig			= objFulfill.VoidTransDateOrig;
			CustomerID					= objFulfill.CustomerID;
			_lngLocationID				= objFulfill.LocationID;
			BillToID					= objFulfill.BillToID;
			_strDescription				= objFulfill.Description;
			_strPONumber				= objFulfill.PONumber;
			_lngSOID					= objFulfill.SOID;
			_lngSalesRepID				= objFulfill.SalesRepID;
			_lngPicketID				= objFulfill.PicketID;
			_lngJobID					= objFulfill.JobID;
			BranchID					= objFulfill.BranchID;
			_dblDiscountRate			= objFulfill.DiscountRate;
			IsVoid						= objFulfill.IsVoid;
			_iVoidID					= objFulfill.VoidID;
			_bIsReversal				= objFulfill.IsReversal;
			_dtmDeliveryDate			= objFulfill.DeliveryDate;
		
			TermID						= objFulfill.TermID;
			TermDiscountRate			= objFulfill.TermDiscountRate;
			TermDiscountDate			= objFulfill.TermDiscountDate;
			DueDate						= objFulfill.DueDate;
			MailToName					= objFulfill.MailToName;
			MailToAttn					= objFulfill.MailToAttn;
			MailToAddress				= objFulfill.MailToAddress;
			MailToCity					= objFulfill.MailToCity;
			MailToState					= objFulfill.MailToState;
			MailToZip					= objFulfill.MailToZip;
			MailToCountry				= objFulfill.MailToCountry;
			DiscountGLID				= objFulfill.DiscountGLID;
			FreightGLID					= objFulfill.FreightGLID;
			DiscountDeptID				= objFulfill.DiscountDeptID;
			FreightDeptID				= objFulfill.FreightDeptID;
			ARBranchID					= objFulfill.ARBranchID;
			ChargeMethodID				= objFulfill.ChargeMethodID;
			GLID						= objFulfill.GLID;
			ChargeAccountInfo			= objFulfill.ChargeAccountInfo;
			TaxDetails					= objFulfill.TaxDetails;
			OrderedByContactID			= objFulfill.OrderedByContactID;
			ShippingNotificationAdditionalEmails = objFulfill.ShippingNotificationAdditionalEmails;
			SendShippingNotifications	= objFulfill.SendShippingNotifications;
			SendShippingNotificationToOrderByContact = objFulfill.SendShippingNotificationToOrderByContact;
            DeptID						= objFulfill.DeptID;
			WarehouseID					= objFulfill.WarehouseID;

			if (bLoadAccrualBases && objFulfill.FulfillID != Basic.IDNull)
				_oFulfillmentAccrualBases = objFulfill.LoadAccrualBases(objFulfill.FulfillID);

		// Copied ship-tos are appended after any ship-tos this object already has.
		CopyShipTosFrom(objFulfill);
		}

		/// <summary>
		/// Copies without reading accrual bases.
		/// </summary>
		public void CopyFrom(CoSOFulfill objFulfill)
		{
			CopyFrom(objFulfill, false);
		}

		/// <summary>
		/// Gives the i-th source ship-to and its new copy the same CopyID i, so the third ship-to
		/// gets CopyID 2 on both objects.
		/// </summary>
		private void CopyShipTosFrom(CoSOFulfill objFulfill)
		{
			for(int i = 0; i < objFulfill.ShipTos.Count; i++)
			{
				objFulfill.ShipTos[i].CopyID = i; //sets CopyID on the source
				CoSOFulfillShipTo objShipTo = new CoSOFulfillShipTo();
				objShipTo.CopyFrom(objFulfill.ShipTos[i]);
				ShipTos.Add(objShipTo);//sets CopyID on the destination
				objShipTo.CopyID = i; //this is already correct since it's new, but just to be safe
			}//For
		}

		#endregion

		#region Legacy Functions

		/// <summary>
		/// Flips the sign of Amount and DiscAmount on each accrual base, so 25.00 becomes -25.00. A
		/// second call restores the original signs.
		/// </summary>
		internal void ReverseAccrualBases()
		{
			var accrualBases = GetFulfillmentAccrualBases();
			foreach (var accrualBase in accrualBases) accrualBase.Amount = -accrualBase.Amount;
			foreach (var accrualBase in accrualBases) accrualBase.DiscAmount = -accrualBase.DiscAmount;
		}

		/// <summary>
		/// Reads every SOFulfillsAccrualBases row for the given fulfillment into a new list, which
		/// stays empty when the query yields nothing. Any exception is rethrown through
		/// ReissuedException, and the results are closed in finally on both paths.
		/// </summary>
		internal CoSCContractBaseDistributionDetailList LoadAccrualBases(int lFulfillID)
		{
			Results objResult = null;
			CoSCContractBaseDistributionDetailList oAccrualBases = null;

			try
			{
				CoSCContractBaseDistributionDetail oCBD = null;

				oAccrualBases = new CoSCContractBaseDistributionDetailList();

				string strSQL = "SELECT * FROM SOFulfillsAccrualBases " + " WHERE FulfillID = " + lFulfillID.ToString();

				if (Connection.GetResults(strSQL, out objResult))
				{
					while (objResult.HasMoreRecords())
					{
						oCBD = new CoSCContractBaseDistributionDetail();

						oCBD.ContractID			= objResult.FieldValueID("ContractID");
						oCBD.Description		= objResult.FieldValueString("Description");
						oCBD.DistributionGLID	= objResult.FieldValueID("BillingGLID");
						oCBD.DistributionDeptID	= objResult.NZFieldValueID("BillingDeptID");
						oCBD.AccrualGLID		= objResult.FieldValueID("AccrualGLID");
						oCBD.AccrualDeptID		= objResult.NZFieldValueID("AccrualDeptID");
						oCBD.BillingDiscGLID	= objResult.NZFieldValueID("BillingDiscGLID");
						oCBD.AccrualDiscGLID	= objResult.NZFieldValueID("AccrualDiscGLID");
						oCBD.Amount				= objResult.FieldValueCurrency("Amount");
						oCBD.DiscAmount			= objResult.FieldValueCurrency("DiscAmount");
						oCBD.Distribution		= objResult.FieldValueDouble("Distribution");
						oCBD.TaxFlagID			= objResult.FieldValueInt("TaxFlagID");
						oCBD.TaxFlag			= objResult.FieldValueInt("TaxFlag");
						oCBD.BranchID = objResult.FieldValueInt("BranchID");
						oCBD.DivisionID = objResult.FieldValueInt("DivisionID");
						oCBD.BalanceSheetGroupID = objResult.FieldValueInt("BalanceSheetGroupID");

						oAccrualBases.Add(oCBD);
						oCBD = null;
						objResult.MoveNext();
					}
				}
			}
			catch(Exception ex)
			{
				throw DG.Exceptions.Utils.ReissuedException(ex);
			}
			finally
			{
				Connection.CloseResults(objResult);
			}

            return oAccrualBases;
		}
        #endregion protected bits

        /// <summary>
        /// Has an empty body, so calling it has no effect.
        /// </summary>
        public void FixBranchAndDivisionAndBalanceSheetGroupBeforeSave()
        {
        }
	}

	#endregion

}
