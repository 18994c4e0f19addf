using System; // min
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text; // StringBuilder
using DG.DB;
using DG.DB.Utils; // Basic
using DG.Exceptions;
using DG.Resources; // Strings
using DG.Utils; // Blank

namespace DG.EA.BL
{
	/// <summary>
	/// CoSOFulfill
	/// </summary>
	public partial class CoSOFulfill : CoARInvoiceBase, IChargeAccountContainer
	{
		#region CoARInvoiceFulfillmentBase members
		//store a reference to the original fulfillment.
		private int _lngOrigFulfillID = Basic.IDNull;
		private int _lngOrigInvoiceID = Basic.IDNull;
		private string _sInvoiceType = String.Empty;
		private string _strShipmentNumber = "(Next)";
		private DateTime _dtmEstDeliveryDate = Basic.DateNull;
		private DateTime _dtmDeliveryDate = Basic.DateNull;
		#endregion

		/// <summary>
		/// Gets the Bin assigned to receive the fulfillment
		/// </summary>
		///
		private void GetAssembledBin(ref CoICBin oBin, int iWarehouseID)
		{
			SQLString oSQLString;
			SQLStatement oSQLStatement;
			Results oRs;

			if (oBin != null)
			{
				// A bin from another warehouse cannot receive this fulfillment, so it is discarded
				// and looked up again.
				if (oBin.WarehouseID != iWarehouseID)
				{
					oBin = null;
				}
			}

			if (oBin == null)
			{
				// Check to see if the company is using the assembled bin feature
				if (Core.GetRegValueEZBool(Core.REG_SUBKEY_ENUM.IC, "EnabledAssembledBinTracking"))
				{
					oBin = new CoICBin();

					// Check to see if the warehouse already has an assembled bin
					oSQLString = new SQLString();
					// Only an active bin that the warehouse names as its DefaultAssembledBinID
					// qualifies. When none matches, oBin stays new and its ID stays IDNull.
					oSQLString.Append(@"SELECT b.BinID, b.Bin, b.Description, b.StockTypeID, b.WarehouseID, w.BranchID FROM ICBins b INNER JOIN ICWarehouses w ON w.WarehouseID = b.WarehouseID AND w.DefaultAssembledBinID = b.BinID AND b.Active = 1 WHERE w.WarehouseID = [@WarehouseID]");
					oSQLString.addInt("@WarehouseID", iWarehouseID);
					if (Connection.ExecuteSQLStringWithRs(oSQLString, out oRs))
					{
						oBin.WarehouseID = oRs.FieldValueInt("WarehouseID");
						oBin.BinID = oRs.FieldValueInt("BinID");
						oBin.Bin = oRs.FieldValueString("Bin");
						oBin.Description = oRs.FieldValueString("Description");
						oBin.StockTypeID = oRs.FieldValueInt("StockTypeID");
						oBin.BranchID = oRs.FieldValueInt("BranchID");

						oBin.DivisionID = CoConnection.Instance.GL.Divisions.MainDivisionID;
						oBin.BalanceSheetGroupID = CoConnection.Instance.GL.BalanceSheetGroups.GetBalanceSheetGroupIDOrThrow(oBin.BranchID, oBin.DivisionID, ME_NAME);
					}
					oSQLString = null;
					Connection.CloseResults(oRs);

					// The warehouse doesn't have an assembled bin so create one
					if (oBin.ID == Basic.IDNull)
					{
						// Check to see if there is already a bin with the name 'assembled'
						oSQLString = new SQLString();
						oSQLString.Append(@"SELECT Bin FROM ICBins WHERE WarehouseID = [@WarehouseID] AND Bin = [@Bin] ");
						oSQLString.addID("@WarehouseID", iWarehouseID);
						oSQLString.addString("@Bin", "Assembled");
						string sBinName = Connection.GetSingleDBValueNZString(oSQLString.getSQLString());
						// An existing bin named "Assembled" that is not the default would clash
						// with the one created below. The user must link it by hand, so this
						// throws instead of creating a duplicate.
						if (sBinName != string.Empty)
						{
							string sWarehouse = Connection.GetSingleDBValueNZString("Warehouse", "ICWarehouses", "WarehouseID = " + iWarehouseID.ToString());
							throw new InformationalException(Strings.MessageStringGet(ME_NAME, "ABinByTheNameOfXXXAlreadyExistsButIsNotSetpAsTheDefaultAssembledBinOnTheWarehouse", sBinName, sWarehouse));
						}
						
						oSQLString = null;
                        
						oBin.Bin = "Assembled";
						oBin.Description = "Assembled";
						oBin.WarehouseID = iWarehouseID;
						oBin.StockTypeID = 3;
						oBin.BranchID = Connection.GetSingleDBValueInt("BranchID", "ICWarehouses", "WarehouseID = " + iWarehouseID.ToString());
						oBin.DivisionID = CoConnection.Instance.GL.Divisions.MainDivisionID;
						oBin.BalanceSheetGroupID = CoConnection.Instance.GL.BalanceSheetGroups.GetBalanceSheetGroupIDOrThrow(oBin.BranchID, oBin.DivisionID, ME_NAME);
						oBin.Active = true;
						// The bin must be saved first so that BinID is known before the
						// warehouse's DefaultAssembledBinID is pointed at it.
						oBin.Save();

						oSQLStatement = new SQLStatement();
						oSQLStatement.Reset("ICWarehouses");
						oSQLStatement.addInt("DefaultAssembledBinID", oBin.BinID);
						oSQLStatement.Where.Append("WarehouseID = [@WarehouseID]");
						oSQLStatement.Where.addInt("@WarehouseID", iWarehouseID);
						Connection.ExecuteStatement(oSQLStatement, SQLStatement.StatementType.Update);
						oSQLStatement = null;
					}
				}
			}
		}

		/// <summary>
		/// ValidateParentChildFulFillTogether
		/// </summary>
		/// <param name="colSOOrders"></param>
		/// <returns></returns>
		public bool ValidateParentChildFulFillTogether(CoLongs colSOOrders)
		{
			// Checks this fulfillment's own order first. The loop then stops at the first ship
			// order that fails.
			bool bValid = ValidateParentChildFulFillTogether(SOID);
			// if bValid is true, loop through ship orders and check each
			if (bValid)
			{
				for (int i = 0; i < colSOOrders.Count && bValid; i++)
				{
					bValid = ValidateParentChildFulFillTogether(colSOOrders[i]);
				}
			}

			return bValid;
		}//ValidateParentChildFulFillTogether

		/// <summary>
		/// Validates there are no mismatches between parent and child quantities. Ex: child to be shipped and not parent
		/// </summary>
		/// <param name="iSOID"></param>
		/// <returns></returns>
		private bool ValidateParentChildFulFillTogether(int iSOID)
		{
			Results oRs = null;

            SQLString oSQLString = new SQLString();
			oSQLString.Append(@"
SELECT DISTINCT d.DetailID, d.ParentID, 
CASE WHEN (d2.Quantity - d2.Canceled) = 0 THEN 0 ELSE (d.Quantity - d.Canceled) / (d2.Quantity - d2.Canceled) END [Ratio]  
FROM SOOrderDetails d
INNER JOIN SOOrderDetails d2 ON d.SOID = d2.SOID AND d.ParentID = d2.DetailID
WHERE d.SOID = [@SOID] AND d.ParentID > 0
UNION
SELECT DISTINCT DetailID, ParentID, " + CoSOParentRatio.NOPARENT.ToString() + @" [Ratio]
FROM SOOrderDetails
WHERE DetailID IN (SELECT DISTINCT ParentID FROM SOOrderDetails WHERE SOID = [@SOID] AND ParentID IS NOT NULL)
AND SOID = [@SOID] AND ParentID IS NULL
ORDER By d.DetailID, d.ParentID");
			oSQLString.addInt("@SOID", iSOID);

			Connection.ExecuteSQLStringWithRs(oSQLString, out oRs);

			// Add records in result set to Parent Ratio Collection
			Dictionary<int, CoSOParentRatio> colParentRatioAll = new Dictionary<int, CoSOParentRatio>();

			// For the current fulfilment
			Dictionary<int, CoSOParentRatio> colParentRatio = new Dictionary<int, CoSOParentRatio>();

			while (oRs.HasMoreRecords())
			{
				// Keys are order detail IDs. A DetailID returned by both halves of the UNION would
				// make Add throw.
				colParentRatioAll.Add(oRs.FieldValueInt("DetailID"), new CoSOParentRatio(oRs.NZFieldValueInt("ParentID"), oRs.NZFieldValueDouble("Ratio")));
				oRs.MoveNext();
			}
			Connection.CloseResults(oRs);

			//Determine the fulfillments to ratio
			CoSOFulfillDetail oChild = null;
			CoSOFulfillDetail oParent = null;
			double dRatio = 0;

			for (int i = 0; i < Details.Count; i++)
			{
				oChild = Details[i];
				if (oChild.SOID == iSOID)
				{
					if (oChild.ParentID <= Basic.IDNull)
					{
						dRatio = CoSOParentRatio.NOPARENT;
					}
					else
					{
						try
						{
							oParent = Details.Parent(i);

							if (oParent == null)
							{
								dRatio = CoSOParentRatio.NOPARENT;
							}
							else if (oParent.BillQuantity == 0)
							{
								// Parent Qty = 0, no good
								dRatio = CoSOParentRatio.PARENTQTYZERO;
                            }
							else
							{
								// Both operands are quantities, so a child of 4 against a parent
								// of 2 gives ratio 2. This must equal the order-level ratio from
								// the query to pass the check below.
								dRatio = (oChild.BillQuantity / oParent.BillQuantity);
                            }
						}
						catch
						{
							dRatio = CoSOParentRatio.NOPARENT;
                        }
					}

					if (oChild.BillQuantity > 0)
					{
						if (colParentRatio.ContainsKey(oChild.SODetailID))
						{
							// Sentinel ratios (NOPARENT, PARENTQTYZERO) are negative, so they are
							// left unchanged rather than accumulated.
							if (colParentRatio[oChild.SODetailID].Ratio > 0)
							{
								// A second fulfillment line for the same order detail folds its
								// quantity into the stored ratio. Example: stored 1.0 with parent
								// bill quantity 2, plus 2 more units, gives (1*2+2)/2 = 2. The
								// casts to int drop fractional quantities before dividing. oParent
								// here is whatever was last assigned in the loop above.
								colParentRatio[oChild.SODetailID].Ratio = (colParentRatio[oChild.SODetailID].Ratio * (int)oParent.BillQuantity + (int)oChild.Quantity) / (int)oParent.BillQuantity;
							}
						}
						else
						{
							colParentRatio.Add(oChild.SODetailID, new CoSOParentRatio(oChild.ParentID, dRatio));
						}
					}
				}
			} // for (int i = 0; i < Details.Count; i++)

			oChild = null;
			dRatio = 0;

			// For every line on this shipment, every order child of that line must also be shipped
			// at the same ratio. Also, a shipped child must have its parent on the shipment.
			foreach (KeyValuePair<int, CoSOParentRatio> kvpParentRatioItem in colParentRatio)
			{
				foreach (KeyValuePair<int, CoSOParentRatio> kvpParentRatioAllItem in colParentRatioAll)
				{
					if (kvpParentRatioAllItem.Value.ParentID == kvpParentRatioItem.Key)
					{
						//parent found

						//Determine ratio
						if (!colParentRatio.ContainsKey(kvpParentRatioAllItem.Key))
						{
							// A child with a positive ordered ratio is left off while its parent
							// ships, so the shipment is rejected. Children with no ordered
							// quantity are allowed to stay behind.
							if (kvpParentRatioAllItem.Value.Ratio > 0)
							{
								return false;
							}
							else
							{
								dRatio = 0;
							}
						}
						else
						{
							dRatio = colParentRatio[kvpParentRatioAllItem.Key].Ratio;
						}

						if (dRatio == CoSOParentRatio.PARENTQTYZERO)
						{
							return false;
						}
						else if ((double)(Math.Round(dRatio, 2)) != Math.Round(kvpParentRatioAllItem.Value.Ratio, 2) && (int)dRatio != CoSOParentRatio.NOPARENT)
						{
							//child and parent ratios are different
							return false;
						}
					}
				}

				// Runs for each shipped line. A child whose order parent is not on this shipment
				// fails, even when the ratios above matched.
				if (colParentRatioAll.ContainsKey(kvpParentRatioItem.Key) && colParentRatioAll[kvpParentRatioItem.Key].ParentID > 0)
				{
					//there's a parent, but its not on this shipment
					if (!colParentRatio.ContainsKey(colParentRatioAll[kvpParentRatioItem.Key].ParentID))
					{
						return false;
					}
				}
			}

			return true;
		}//ValidateParentChildFulFillTogether

		/// <summary>
		/// This overload detects Regions
		/// </summary>
		/// <param name="colDetailNoSub"></param>
		/// <param name="colSubNoDetail"></param>
		/// <returns></returns>
		public bool ValidateHostAccessoriesFulFillTogether(out CoSOParentChildCollection colDetailNoSub, out CoSOParentChildCollection colSubNoDetail)
		{
			return ValidateHostAccessoriesFulFillTogether(out colDetailNoSub, out colSubNoDetail, false);
		}//ValidateHostAccessoriesFulFillTogether

		/// <summary>
		/// Validates there are no mismatches between Actual items and subcomponent items. Basically checks the models
		/// and appropriate accessories are being shipped together
		/// </summary>
		/// <param name="colDetailNoSub"></param>
		/// <param name="colSubNoDetail"></param>
		/// <param name="bVoiding"></param>
		/// <returns></returns>
		public bool ValidateHostAccessoriesFulFillTogether(out CoSOParentChildCollection colDetailNoSub, out CoSOParentChildCollection colSubNoDetail, bool bVoiding)
		{
			colDetailNoSub = new CoSOParentChildCollection();
			colSubNoDetail = new CoSOParentChildCollection();

			// for subcomponents
			CoSCEquipmentSubComponents oSubs = null;
			bool bCredit;
            // loop through each detail
            for (int i = 0; i < this.Details.Count; i++)
			{
				// For a credit, the quantity comparisons below flip the sign of the child
				// quantity. A line with a parent takes the sign of the parent's quantity, and a
				// line without one takes its own. The bVoiding value assigned here is always
				// replaced by one of those two branches.
				bCredit = bVoiding;
				if (this.Details.Parent(i) != null)
				{
					// the parent determines if the quantity is negative
					bCredit = (this.Details.Parent(i).Quantity < 0);
				}
				else
				{
					// there's no parent so look at the child quantity
					bCredit = (this.Details[i].Quantity < 0);
				}

				// 1st make sure a detail line has an equipment detail if it has a parent
				if (!bVoiding && this.Details[i].ParentID != Basic.IDNull && this.Details[i].ContractDetailLinkFlag != 1
					&& this.Details.Parent(i) != null && this.Details.Parent(i).get_Equipment() != null)
				{
					bool bFound = false;	// default to not found

					// if there's a parent equipment detail
					if (this.Details.Parent(i).get_Equipment() != null)
					{
						// and there are subcomponents
						oSubs = this.Details.Parent(i).get_Equipment().get_Subcomponents();
						if (oSubs != null)
						{
							// loop through subcomponents to see if there's one that matches the child detail
							for (int j = 0; j < oSubs.Count; j++)
							{
								// ignore if this subcomponent's already been used to match to a child detail!
								if (!oSubs.Item(j).Consumed)
								{
									// fulfill now and the child itemid matches the subcomponent's child itemid
									if (this.Details[i].ItemID == oSubs.Item(j).ChildItemID && this.Details[i].FulfillNow)
									{
										//RQ: If the number of children shipped on this event do not match the parent quantity or SerialNumbers
										if (Details[i].Quantity * (bCredit ? -1 : 1) <= oSubs.Item(j).Quantity && this.Details[i].SerialNumber == oSubs.Item(j).SerialNumber)
										{
											// we found a subcomponent item that matches the detail's parent item's host and the child item id
											bFound = true;
											break;
										}
									}
								}
							}
						}
					}

					if (!bFound)
					{
						// if not found add it to the missing collection
						colDetailNoSub.Add(new CoSOParentChildDef(this.Details[i].ParentID, this.Details[i].ItemID, this.Details.Parent(i).Item, this.Details[i].Item, this.Details.Parent(i).SerialNumber));
					}
				}

				// 2nd make sure all included subcomponent details exist in the table
				if ((this.Details[i].get_Equipment() != null))
				{
					oSubs = this.Details[i].get_Equipment().get_Subcomponents();
					if (oSubs != null)
					{
						for (int j = 0; j < oSubs.Count; j++)
						{
							// ignore if this subcomponent's already been used to match to a child detail!
							if (!oSubs.Item(j).Consumed)
							{
								bool bFound = false; //default to not found
								for (int k = 0; k < this.Details.Count; k++)
								{
									// child item id matches subcomponents' child item id and the parent serial numbers match
									if (this.Details[k].ItemID == oSubs.Item(j).ChildItemID && ReferenceEquals(this.Details.Parent(k), this.Details[i]))
									{
										//RQ: If the number of children shipped on this event is less than the parent quantity or SerialNumbers do not match
										if (Details[k].Quantity * (bCredit ? -1 : 1)>= oSubs.Item(j).Quantity && this.Details[k].SerialNumber == oSubs.Item(j).SerialNumber)
										{
											bFound = true;
											break;
										}
									}
								}
								if (!bFound)
								{
									// if not found add it to the missing collection
									colSubNoDetail.Add(new CoSOParentChildDef(this.Details[i].ItemID, oSubs.Item(j).ChildItemID, this.Details[i].Item, oSubs.Item(j).Item, Details[i].SerialNumber));
								}
							}
						}
					}
				}
			}

			// both collections size must be 0 if all's well
			return (colSubNoDetail.Count == 0) && (colDetailNoSub.Count == 0);
		}//ValidateHostAccessoriesFulFillTogether

		/// <summary>
		///  Consolidates the Sales order bin assignments to a positive bin assignments.
		/// </summary>
		public CoSOFulfill ValidateAndConsolidate()
		{
			string strReturnInfo = string.Empty;
			int ReturnType = 0;
			double dTemp = 0.0;
			CoSOFulfill oFulfillment = null;
			currency cFreight = 0;
			SQLString oSQLString;

			ValidateMessage.Clear();

			for (int i = 0; i < ShipTos.Count; i++)
			{
				// Depends on a registry setting: when it is on, a non-taxable ship-to must carry
				// an exemption code.
				if (!(ShipTos[i].Taxable) && ShipTos[i].TaxExemptCodeID == Basic.IDNull && Core.GetRegValueEZBool(Core.REG_SUBKEY_ENUM.AR, "RequireTaxExemptCodeWhenNotTaxable"))
				{
					oSQLString = new SQLString();
					oSQLString.Append(@"SELECT SONumber FROM SOOrders WHERE SOID = [@SOID]");
					oSQLString.addInt("@SOID", ShipTos[i].SOID);
					string sSONumber = Connection.GetSingleDBValueNZString(oSQLString.getSQLString());
					oSQLString = null;
					ValidateMessage.AddValues(Strings.MessageStringGet(ME_NAME, "XXXExemptCodeIsRequired", sSONumber + " - " + ShipTos[i].ShipToName), -1);
				}
			}

			// Serial numbers now validated in NET.
			for (int i = 0; i < Details.Count; i++)
			{
				if (Details[i].FulfillNow)
				{
					// Make sure a serial number item has a serial number
					if (CoDBUtilities.cocn.IC.Items[Details[i].ItemID].Serialized)
					{
						// A serial number of all question marks counts as not entered, the same as
						// blank.
						if (Details[i].SerialNumber == "?????????" || Details[i].SerialNumber.Trim() == "")
						{
							ValidateMessage.AddValues(Details[i].ItemDesc + " - A serial number is required" + "\r\n", -1);
						}
					}

					// Make sure a bin was assigned
					dTemp = 0;
					strReturnInfo = "";
					if (!Details[i].ValidateBins(ref strReturnInfo, ref dTemp))
					{
						ValidateMessage.AddValues(strReturnInfo + "\r\n", -1);
					}

					// The quantity already fulfilled, plus this quantity, plus the canceled
					// quantity, must not exceed the ordered quantity. Example: ordered 10,
					// fulfilled 6, canceled 1 allows at most 3 now.
					if (Details[i].SOQuantity < Details[i].SOFulfilled + Details[i].Quantity + Details[i].SOCanceled)
					{
						ValidateMessage.AddValues(Details[i].ItemDesc + " - You may not fulfill more than was ordered." + "\r\n", -1);
					}

					// Only stocked items need bin quantities that total the line quantity. dTemp
					// is the total returned by ValidateBins.
					if (dTemp != Details[i].Quantity && Details[i].Stocked)
					{
						ValidateMessage.AddValues(Details[i].ItemDesc + " - The bin distribution does not match the quantity to fulfill." + "\r\n", -1);
					}
				}
			}

			for (int i = 0; i < FulfillDetailGroups.Count; i++)
			{
				if (FulfillDetailGroups[i].TypeID == 1)
				{
					if (SOOrder != null)
					{
						// The group's freight is replaced by the order's unshipped freight before
						// it is summed below.
						FulfillDetailGroups[i].ShipTo.Freight = this.SOOrder.UnShippedFreight;
						this.ShipTos[0].NewShipmentFreight = FulfillDetailGroups[i].ShipTo.Freight;
					}
					// DR 97894
					if (!FulfillDetailGroups[i].FreightBilled)
					{
						cFreight = cFreight + FulfillDetailGroups[i].ShipTo.Freight;
					}
				}
			}

			// The consolidated copy is what gets checked and returned. The defaults set on it
			// after this point do not touch this instance.
			oFulfillment = CreateConsolidatedFulFill();
			oFulfillment.Remarks = this.Remarks;

			// Check to see if the fulfillment will result in negative balances of Items on purchase orders
			strReturnInfo = "";
			clsNegativeInventoryCheck oCheck = new clsNegativeInventoryCheck();
			oCheck.ValidateSalesFulfillment(oFulfillment, out strReturnInfo, out ReturnType);
			if (strReturnInfo != "")
			{
				ValidateMessage.AddValues(strReturnInfo + "\r\n", ReturnType);
			}
			oCheck = null;

			// Set reasonable defaults.
			oFulfillment.InvoiceNumber = "(Next)";
			oFulfillment.TransDate = General.GetServerDate();
			oFulfillment.VoidTransDateOrig = oFulfillment.TransDate;

			// DatePeriod must be set before Period, because the post period is derived from it.
			oFulfillment.DatePeriod = Convert.ToInt32(CoDBUtilities.cocn.GL.MakeDatePeriod(CoDBUtilities.GL_GetPeriod(CoDBUtilities.GL_PERIOD_MODULE_ENUM.AR), oFulfillment.TransDate));
			oFulfillment.Period = Convert.ToInt32(CoDBUtilities.cocn.GL.MakePostPeriod(CoDBUtilities.GL_GetPeriod(CoDBUtilities.GL_PERIOD_MODULE_ENUM.AR), oFulfillment.DatePeriod));
			oFulfillment.OutCostNotes = oFulfillment.SOOrder.OutCostNotes;

			// Runs after TransDate is set, because term dates are counted from it.
			UpdateInvoiceTerms(oFulfillment);

			strReturnInfo = "";
			oFulfillment.PopulateAccrualBases(ref strReturnInfo, ref ReturnType);

			// The severity is inverted here: a result of 1 becomes -1 and anything else becomes 1,
			// before being added to the messages.
			if (strReturnInfo.Length > 0)
			{
				if (ReturnType == 1)
				{
					ReturnType = -1;
				}
				else
				{
					ReturnType = 1;
				}

				ValidateMessage.AddValues(strReturnInfo + "\r\n", ReturnType);
			}

			// Add any equipment tracking validation errors
			if (oFulfillment.TrackingEquipments != null && oFulfillment.TrackingEquipments.Count > 0)
			{
				ValidateMessage.AddValues("Equipment history tracking configurations prevent automatic invoicing." + "\r\n", -1);
			}

			return oFulfillment;
		}//ValidateAndConsolidate

		/// <summary>
		/// Fills the terms information on a sales order based on the term id and shipdate
		/// </summary>
		/// <param name="SOFulfillConsolidated"></param>
		private void UpdateInvoiceTerms(CoSOFulfill SOFulfillConsolidated)
		{
			string sqlString = string.Empty;
			Results r = null;

			int DiscountPeriod = 0;
			int DuePeriod = 0;
			int DueDay = 0;
			int DueMonths = 0;
			int DueMinPeriod = 0;

			sqlString = "SELECT DiscountPeriod, DuePeriod, DueDay, DueMonths, DueMinPeriod FROM ShTerms WHERE TermID = " + SOFulfillConsolidated.TermID.ToString();
			// With no matching term row, all term values stay 0.
			if (Connection.GetResults(sqlString, out r))
			{
				DiscountPeriod = r.FieldValueForceInt("DiscountPeriod");
				DuePeriod = r.FieldValueForceInt("DuePeriod");
				DueDay = r.FieldValueForceInt("DueDay");
				DueMonths = r.FieldValueForceInt("DueMonths");
				DueMinPeriod = r.FieldValueForceInt("DueMinPeriod");
			}
			Connection.CloseResults(r);

			// Find the discount date for the order
			if (SOFulfillConsolidated.TermID != Basic.IDNull)
			{
				SOFulfillConsolidated.TermDiscountDate = CoDBUtilities.cocn.SH.TermDueDate(SOFulfillConsolidated.TransDate, (int)DiscountPeriod, (int)DueDay, (int)DueMonths, (int)DueMinPeriod);

				// When consolidated billing is on and its next billing date is still ahead, the
				// due date is counted from that billing date rather than from the shipment date.
				if (SOFulfillConsolidated.ConsolidatedBillingNextBillingDate > SOFulfillConsolidated.TransDate && SOFulfillConsolidated.ConsolidateBill == true)
				{
					SOFulfillConsolidated.DueDate = CoDBUtilities.cocn.SH.TermDueDate(SOFulfillConsolidated.ConsolidatedBillingNextBillingDate, (int)DuePeriod, (int)DueDay, (int)DueMonths, (int)DueMinPeriod);
				}
				else
				{
					SOFulfillConsolidated.DueDate = CoDBUtilities.cocn.SH.TermDueDate(SOFulfillConsolidated.TransDate, (int)DuePeriod, (int)DueDay, (int)DueMonths, (int)DueMinPeriod);
				}
			}
		} // UpdateInvoiceTerms

		# region InvoiceProperties
		///
		/// ARInvoice Properties
		///

		private int _lngFulfillID = Basic.IDNull;
		private string _strFulfillNumber = "(Next)";
		private int _lngInvoiceID = Basic.IDNull;
		private string _strDescription = String.Empty;
		private string _strPONumber = String.Empty;
		private int _lngSOID = Basic.IDNull;
		private int _lngSalesRepID = Basic.IDNull;
		private int _lngPicketID = Basic.IDNull;
		private int _lngJobID = Basic.IDNull;
		private currency _curDiscount = 0;
		private int _iChargeMethodID = Basic.IDNull;
		private string _sChargeAccountInfo = String.Empty;
		public currency ConsolidatedBillingDefaultMin { get; set; } = 0;
		public DateTime ConsolidatedBillingNextBillingDate { get; set; } = Basic.DateNull;
		public CoARInvoiceCategories Categories { get; set; } = new CoARInvoiceCategories();
		public CoARInvoiceSalesReps AltSalesReps { get; set; } = new CoARInvoiceSalesReps();
		public coSHSpecialMessages Messages { get; set; } = new coSHSpecialMessages();
		public string UserStr1 { get; set; } = string.Empty;
		public string UserStr2 { get; set; } = string.Empty;
		public int TermID { get; set; } = Basic.IDNull;
		public DateTime TermDiscountDate { get; set; } = Basic.DateNull;
		public DateTime DueDate { get; set; } = Basic.DateNull;
		public string MailToName { get; set; } = string.Empty;
		public string MailToAttn { get; set; } = string.Empty;
		public string MailToAddress { get; set; } = string.Empty;
		public string MailToCity { get; set; } = string.Empty;
		public string MailToState { get; set; } = string.Empty;
		public string MailToZip { get; set; } = string.Empty;
		public string MailToCountry { get; set; } = string.Empty;
		public int DiscountGLID { get; set; } = Basic.IDNull;
		public int FreightGLID { get; set; } = Basic.IDNull;
		public int DiscountDeptID { get; set; } = Basic.IDNull;
		public int FreightDeptID { get; set; } = Basic.IDNull;
		public int ARBranchID { get; set; } = Basic.IDNull;
		public int GLID { get; set; } = Basic.IDNull;
		public currency InvoiceTotal { get; set; } = 0;
		public currency Tax { get; set; } = 0;
		public int ApplyToID { get; set; } = Basic.IDNull;
		public string InvoiceNumber { get; set; } = string.Empty;
		public int ReceivablePayableID { get; set; } = Basic.IDNull;
		public int SendContactID { get; set; } = Basic.IDNull;
		public string _strOrigInvoiceNumber { get; set; } = string.Empty;
		public string InvoiceModule { get; set; } = string.Empty;
		public int InvoiceTransactionTypeID { get; set; } = Basic.IDNull;
		public string Remarks { get; set; } = string.Empty;
		public int OnHoldCodeID { get; set; } = Basic.IDNull;
		public string OnHoldReleaserID { get; set; } = string.Empty;
		public int WarehouseID { get; set; } = Basic.IDNull;

		# endregion

		# region FulfillProperties
		///
		/// Fulfillment Properties
		///
		private string _strSONumber = string.Empty;
		private string _sOrigDescription = string.Empty;
		private string _sOrigRemarks = string.Empty;
		private string _sOutCostNotes = string.Empty;
		private string _sOrigOutCostNotes = string.Empty;
		private string _sOrigPONumber = string.Empty;

		# endregion
		public int OrderedByContactID { get; set; } = Basic.IDNull;
		private int _lngShipmentTransactionTypeID = Basic.IDNull;
		private int _iVoidedTransactionTypeID = Basic.IDNull;
		private int _iVoidID = Basic.IDNull;
		private int _lNoteID = Basic.IDNull;

		private class AccrualBasesWorkingSet
		{
			public int CONTRACTID;
			public string CONTRACTNUMBER;
			public currency CONTRACTCURAMOUNT;
			public currency CONTRACTDiscAMOUNT;
			public int MAX_INDEX;
			public currency CONTRACTUNEARNEDBALANCE;
			public double CONTRACTDISCOUNTRATE;
			public currency CONTRACTDiscDISCOUNT;
			public currency CONTRACTCURDISCOUNT;
			public int BranchID;
			public int DivisionID;
			public int BalanceSheetGroupID;
		}
		//*********************Begin Properties***********************
		/// <summary>
		/// Constructor
		/// </summary>
		public CoSOFulfill()
		{
			InitializeFields();
			BranchID = CoDBUtilities.cocn.GL.Branches.DefaultBranchID;
			GLID = Core.GetRegValueEZInt(Core.REG_SUBKEY_ENUM.AR, "ARGLID");
			DiscountGLID = Core.GetRegValueEZInt(Core.REG_SUBKEY_ENUM.AR, "ARDiscountGLID");
			DiscountDeptID = Core.GetRegValueEZInt(Core.REG_SUBKEY_ENUM.AR, "ARDiscountDeptID");
			FreightGLID = Core.GetRegValueEZInt(Core.REG_SUBKEY_ENUM.AR, "ARFreightGLID");
			FreightDeptID = Core.GetRegValueEZInt(Core.REG_SUBKEY_ENUM.AR, "ARFreightDeptID");
			this.ChargeMethodID = 3;
			Taxable = true;

			InvoiceType = "I";
			_bHasPrincipalReceivableItemWithoutSubLease = false;
		}

		/// <summary>
		/// Clears all of the fields out.
		/// </summary>
		public void InitializeFields()
		{
			FulfillNumber = "(Next)";
			InvoiceNumber = "(Next)";
			TransDate = General.GetServerDate();
			DueDate = TransDate;

			// The current IDs are kept as the originals before being cleared, so a re-initialized
			// object still refers back to the record it came from.
			_lngOrigFulfillID = _lngFulfillID;
			_lngOrigInvoiceID = _lngInvoiceID;

			_lngFulfillID = Basic.IDNull;
			_lngInvoiceID = Basic.IDNull;

			NoteID = Basic.IDNull;
		}

		public void DistributeFreightToLineItems()
		{
			CoARInvoice invoice = new CoARInvoice();
			invoice.DistributeFreightToLineItems(this);
			invoice = null;
		}

	}
}

namespace DG.EA.BL
{
	/// <summary>
	/// This class is a collection of item pairs.
	/// It's used by the method ValidateHostAccessoriesFulFillTogether
	/// </summary>
	public class CoSOParentChildCollection : List<CoSOParentChildDef>
	{

		public string ListNames()
		{
			return ListNames(Count);
		}
		/// <summary>
		/// Lists the item pairs
		/// </summary>
		/// <param name="NumRecordsToList"></param>
		/// <returns></returns>
		public string ListNames(int NumRecordsToList)
		{
			string sRet = "";

			for (int i = 0; i < Count && i < NumRecordsToList; i++)
			{
				sRet += this[i].Names + "\n";
			}

			// Adds an ellipsis when the list was cut short.
			if (NumRecordsToList < Count)
			{
				sRet += "...\n";
			}

			return sRet;
		}//ListNames
	} //CoSOParentChildCollection
}

namespace DG.EA.BL
{
	/// <summary>
	/// This object defines a pair of item id in SO Fulfillment Detail collection.
	/// </summary>
	public class CoSOParentChildDef
	{
		#region Members
		private const string ME_NAME = "CoSOParentChildDef";
		private int _iParentID = Basic.IDNull;
		private int _iChildID = Basic.IDNull;
		private string _sNames = "";
		#endregion

		#region Construction

		public CoSOParentChildDef()
		{
		}

		public CoSOParentChildDef(int iParentID, int iChildID, string sNames)
		{
			this._iParentID = iParentID;
			this._iChildID = iChildID;
			this._sNames = sNames;
		}
		public CoSOParentChildDef(int iParentID, int iChildID, string sParentName, string sChildName, string sParentSerialNumber)
		{
			this._iParentID = iParentID;
			this._iChildID = iChildID;
			// The serial number segment is added only when the parent serial number is not empty.
			this._sNames = Strings.StringGet(ME_NAME, "ParentItem", Ops.Colon) + sParentName + ", ";
			if (sParentSerialNumber != "")
			{
				this._sNames += Strings.StringGet(ME_NAME, "SerialNumber", Ops.ColonSpace) + sParentSerialNumber + ", ";
			}
			this._sNames += Strings.StringGet(ME_NAME, "ChildItem", Ops.Colon) + sChildName;

		}
		#endregion
		#region Property
		public int ParentID
		{
			get
			{
				return _iParentID;
			}
			set
			{
				_iParentID = value;
			}
		}
		public int ChildID
		{
			get
			{
				return _iChildID;
			}
			set
			{
				_iChildID = value;
			}
		}
		public string Names
		{
			get
			{
				return _sNames;
			}
			set
			{
				_sNames = value;
			}
		}

		#endregion

		public override string ToString()
		{
			return "ParentID:" + _iParentID.ToString() + "  ChildID:" + _iChildID.ToString() + "  Names:" + _sNames;
		}
	}
}

namespace DG.EA.BL
{
	/// <summary>
	/// Description of CoSOParentRatio.
	/// </summary>
	class CoSOParentRatio
	{
		#region Members
		/// <summary>
		/// Sentinel ratios. Both are negative, so a real quantity ratio (zero or positive) never
		/// collides with them.
		/// </summary>
		internal const int NOPARENT = -2;
		internal const int PARENTQTYZERO = -3;
		private int _iParentID = Basic.IDNull;
		private double _dRatio;
		#endregion

		#region Construction
		internal CoSOParentRatio()
		{
		}
		internal CoSOParentRatio(int iParentID, double dRatio)
		{
			_iParentID = iParentID;
			_dRatio = dRatio;
		}
		#endregion

		#region Property
		public int ParentID
		{
			get
			{
				return _iParentID;
			}
			set
			{
				_iParentID = value;
			}
		}
		public double Ratio
		{
			get
			{
				return _dRatio;
			}
			set
			{
				_dRatio = value;
			}
		}

		#endregion

		#region Methods

		public override string ToString()
		{
			return _iParentID.ToString() + "," + _dRatio.ToString();
		}
		#endregion
	}
}
