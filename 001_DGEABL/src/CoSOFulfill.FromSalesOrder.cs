/*
 * Builds the contents of a sales fulfillment from sales order records. CreateFromSalesOrder clears
 * the fulfillment and loads header fields, consolidated-billing settings, a ship-to and the
 * order's items. AddFromSalesOrder merges another order's remarks, out-cost notes, ship-to and
 * items into a fulfillment that is already loaded, and returns only the groups it added. Both read
 * the order header first, then run SO_GetItemsToFulfill: its first result set gives the detail
 * groups and its second gives the detail rows, which CreateFulfillDetailFromRS turns into details,
 * each with its first bin. Groups must be loaded before details, because each detail finds its
 * ship-to by GroupIndex into the group list.
 */
using DG.Utils;
using DG.DB.Utils;
using DG.Resources;
using System;
using DG.DB;

using DataSourceAccessStringType = System.Byte;
using TraceType = System.Int32;

using ProcessTypeEnum = System.Int32;
using DBI_Long = System.Int32;

#region SOFulfill

namespace DG.EA.BL
{
    public partial class CoSOFulfill : CoARInvoiceBase, DG.EA.BL.IChargeAccountContainer
    {

        // ----------------------
        // Public cla sub/Function
        // ----------------------

        public CoSOFulfillDetailGroups AddFromSalesOrder(int lSOID)
        {
              // ----------------------
              // Local variable declarations.
              // ----------------------
              CoSOFulfillDetailGroups oFulfillDetailGroups = null;
              // Merges sales order lSOID into this fulfillment without clearing what is already
              // loaded. If the item query fails, the return value stays null, but the header merge
              // and the bill-quantity and tax refresh at the end still run.
              Results rs = null;
              string sSQL = string.Empty;
              DBI_Long iDetailID = DG.DB.Utils.Basic.IDNull;
              string sDetailID = string.Empty;
              string sDetailID_Prev = string.Empty;
              CoIC objIC = new CoIC();
              CoICDetailBin objBin = null;
              int iOldFulfillGroupIndex = Consts.INDEX_INVALID;
              string sNumber = string.Empty;
              CoSOFulfillDetailGroup objFulfillDetailGroup = null;
              CoSOFulfillDetail objFulfillDetail = null;
              // Number of groups present before this merge. The procedure numbers GroupIndex from
              // zero for this order alone, so this value is added to every GroupIndex. For
              // example, with 2 groups already loaded, a row with GroupIndex 1 refers to position
              // 3.
              int iDetailCountBefore = CoUtilities.getNZInt(FulfillDetailGroups.Count);
              // Stays true when the header query returns no row. It then feeds the Taxable flag of
              // any ship-to created for an existing shipment.
              bool taxable = true;
              CoSOFulfillShipTo objShipTo = null;

              // The ship-to customer is the order's LocationID, or its CustomerID when there is no
              // location. Because customer and branch are inner joins, an order with no matching
              // customer or branch row returns nothing, and the header block below is skipped.
              sSQL = @"
SELECT o.*, ISNULL(o.LocationID,o.CustomerID) [ShipToID], s.CustomerNumber [ShipToNumber], b.BranchName, sm.ShipMethod, tc.TaxCode
FROM SOOrders o 
INNER JOIN ARCustomers s ON s.CustomerID = ISNULL(o.LocationID, o.CustomerID)
INNER JOIN GLBranches b ON o.BranchID = b.BranchID
LEFT JOIN SHShipMethods sm ON sm.ShipMethodID = o.ShipMethodID
LEFT JOIN SHTaxCodes tc ON tc.TaxCodeID = o.TaxCodeID
WHERE SOID = " + lSOID.ToString();

              // setting some header properties
              if (Connection.GetResults(sSQL, out rs))
              {
                    // The added order's remarks replace the current Remarks; they are not
                    // appended.
                    Remarks = rs.FieldValueString("Remarks");
                    taxable = rs.FieldValueBool("Taxable");
                    // Out-cost notes are merged only when the added order has some of its own.
                    if (rs.FieldValueString("OutCostNotes").Length > 0)
                    {
                          if (OutCostNotes.Length > 0)
                          {
                                // The current notes get a label with this fulfillment's SONumber
                                // only while they still equal the original text, so the label is
                                // added once, on the first merge. Example: notes "A" unchanged,
                                // SONumber 100, added order 200 with notes "B" gives "<label>
                                // 100\r\nA\r\n<label> 200\r\nB".
                                if (OutCostNotes == OrigOutCostNotes)
                                {
                                      OutCostNotes = Strings.StringGet(ME_NAME, "SalesOrders", Ops.GeneralOp) + " " + SONumber + "\r\n" + OutCostNotes;
                                }
                                OutCostNotes += "\r\n";
                          }
                          // Each merged order's notes are preceded by the same resource label and
                          // that order's number on a line of its own.
                          OutCostNotes += Strings.StringGet(ME_NAME, "SalesOrders", Ops.GeneralOp) + " " + rs.FieldValueString("SONumber") + "\r\n" + rs.FieldValueString("OutCostNotes");
                    }

                    //Creating the list of shipping destinations
                    objShipTo = new CoSOFulfillShipTo();
                    // A single ship-to is built from the header row. It is shared by every group
                    // of this order that has no existing shipment.
                    objShipTo.SOID = lSOID;
                    objShipTo.CustomerID = rs.FieldValueInt("ShipToID");
                    objShipTo.ShipToNumber = rs.FieldValueString("ShipToNumber");
                    objShipTo.ShipToName = rs.FieldValueString("ShipToName");
                    objShipTo.Attn = rs.FieldValueString("ShipToAttn");
                    objShipTo.Address = rs.FieldValueString("ShipToAddress");
                    objShipTo.City = rs.FieldValueString("ShipToCity");
                    objShipTo.State = rs.FieldValueString("ShipToState");
                    objShipTo.Zip = rs.FieldValueString("ShipToZip");
                    objShipTo.Country = rs.FieldValueString("ShipToCountry");
                    // Header freight is kept here; the item loop may replace it with the order's
                    // unshipped freight.
                    objShipTo.Freight = rs.FieldValueCurrency("Freight");
                    objShipTo.BranchID = rs.NZFieldValueInt("BranchID");
                    objShipTo.Branch = rs.FieldValueString("BranchName");
                    objShipTo.ShipMethodID = rs.NZFieldValueID("ShipMethodID");
                    objShipTo.ShipMethod = rs.NZFieldValueString("ShipMethod");
                    objShipTo.TaxCodeID = rs.NZFieldValueID("TaxCodeID");
                    objShipTo.TaxCode = rs.NZFieldValueString("TaxCode");
                    objShipTo.Taxable = rs.FieldValueBool("Taxable");
                    objShipTo.TaxExemptCodeID = rs.NZFieldValueInt("TaxExemptCodeID");

              }
              // Results are closed whether or not the query returned a row.
              Connection.CloseResults(rs);

              // Now retrieve the Items

              sSQL = "EXEC [SO_GetItemsToFulfill] " + lSOID.ToString() + "," + System.Convert.ToString(CoDBUtilities.cocn.GetDefaultWarehouseID(this.BranchID));
              // Runs the procedure with the order ID and the default warehouse of this
              // fulfillment's BranchID, not the added order's branch. Its first result set holds
              // one row per detail group.
              if (Connection.GetResults(sSQL, out rs))
              {
                    // This collection holds only the groups created by this call; each one is also
                    // appended to FulfillDetailGroups further down.
                    oFulfillDetailGroups = new CoSOFulfillDetailGroups();
                    while (rs.HasMoreRecords())
                    {
                          objFulfillDetailGroup = new CoSOFulfillDetailGroup();
                          oFulfillDetailGroups.Add(objFulfillDetailGroup);
                          objFulfillDetailGroup.TypeID = rs.FieldValueID("GroupTypeID");
                          objFulfillDetailGroup.ShipmentID = rs.NZFieldValueID("ShipmentID");
                          objFulfillDetailGroup.SONumber = rs.NZFieldValueString("SONumber");
                          // A group with no shipment uses the header ship-to. The Contains check
                          // makes sure it is registered and given an identifier only once, however
                          // many groups share it.
                          if (objFulfillDetailGroup.ShipmentID == DG.DB.Utils.Basic.IDNull)
                          {
                                if (!_oSOFulfillShipTos.Col.Contains(objShipTo))
                                {
                                      objShipTo.ShipToIdentifier = _oSOFulfillShipTos.GetNextShipToIdentifier(objShipTo.ShipToNumber);
                                      _oSOFulfillShipTos.Add(objShipTo);
                                }
                                objFulfillDetailGroup.Populate(objShipTo);
                                // A non-zero header freight is replaced by the order's unshipped
                                // freight, loaded through a new CoSO. If the order is not found,
                                // the header freight stays.
                                if (objShipTo.Freight != 0)
                                {
                                      CoSO cAdd = new CoSO();
                                      CoSOOrder GetFreight = new CoSOOrder();
                                      GetFreight = cAdd.SalesOrders[lSOID];
                                      if(GetFreight != null)
                                      {
                                            objFulfillDetailGroup.ShipTo.Freight = GetFreight.UnShippedFreight;
                                      }
                                      cAdd = null;
                                      GetFreight = null;
                                }

                          }
                          else
                          {
                                // A group tied to an existing shipment gets a new ship-to from
                                // Add, built from this fulfillment's LocationID and the order ID.
                                // The index Add returns is used to fetch it. ShipmentExists is
                                // then set on the last entry, which relies on Add appending it.
                                objFulfillDetailGroup.Populate(_oSOFulfillShipTos[_oSOFulfillShipTos.Add(new CoSOFulfillShipTo(), LocationID, lSOID)]);
                                _oSOFulfillShipTos[_oSOFulfillShipTos.Count - 1].ShipmentExists = true;
                                objFulfillDetailGroup.ShipTo.Taxable = taxable;
                          }
                          // The ship amount starts at zero; the detail loop below builds it up.
                          objFulfillDetailGroup.ShipTo.TotalShipAmount = 0;
                          FulfillDetailGroups.Add(objFulfillDetailGroup);
                          objFulfillDetailGroup = null;

                          rs.MoveNext();
                    }


                    // The second result set has one row per bin. Consecutive rows with the same
                    // DetailGroupID belong to a single non-serialized detail.
                    rs.NextResults();
                    while (rs.HasMoreRecords())
                    {
                          iDetailID = rs.FieldValueID("DetailID");
                          sDetailID = rs.FieldValueString("DetailGroupID");
                          // When DetailGroupID changes, the previous non-serialized detail is
                          // complete, so its amount is added to its group's ship total. Example:
                          // bins of 2 and 3 at price 10 with discount 0.1 add 5 × 10 × 0.9 = 45.
                          if (sDetailID != sDetailID_Prev && sDetailID_Prev != "" && objFulfillDetail != null && iOldFulfillGroupIndex != Consts.INDEX_INVALID)
                          {
                                _objFulfillDetailGroups[iOldFulfillGroupIndex].ShipTo.TotalShipAmount += (currency)(objFulfillDetail.Quantity * (double)objFulfillDetail.Price * (1 - objFulfillDetail.Discount));
                          }

                          // A serialized row becomes one detail per unit instead of one detail
                          // with bins.
                          if (rs.FieldValueBool("Serialized"))
                          {
                                // CreateFulfillDetailFromRS gives each serialized detail a
                                // quantity of 1, or -1 when SOQuantity is negative. The count is
                                // reduced by that quantity until it reaches zero, so a BinQuantity
                                // of 3 yields three details.
                                int iCount = (int)rs.FieldValueDouble("BinQuantity");
                                while (iCount != 0)
                                {
                                      objFulfillDetail = CreateFulfillDetailFromRS(rs, ref objIC, iDetailCountBefore);
                                      Details.Add(objFulfillDetail);
                                      iOldFulfillGroupIndex = rs.FieldValueInt("GroupIndex") + iDetailCountBefore;
                                      // Each serialized detail adds its own amount right away,
                                      // because no later bin rows will change its quantity.
                                      _objFulfillDetailGroups[iOldFulfillGroupIndex].ShipTo.TotalShipAmount += (currency)(objFulfillDetail.Quantity * (double)objFulfillDetail.Price * (1 - objFulfillDetail.Discount));
                                      // Clearing the index stops the boundary check and the final
                                      // flush from adding this amount a second time.
                                      iOldFulfillGroupIndex = Consts.INDEX_INVALID;
                                      iCount = Convert.ToInt32(iCount - objFulfillDetail.Quantity);
                                      objFulfillDetail = null;
                                }

                          }
                          else if (sDetailID != sDetailID_Prev)
                          {
                                // A new non-serialized detail. Its amount is added only when the
                                // detail is complete, because later bin rows can still raise its
                                // quantity.
                                objFulfillDetail = CreateFulfillDetailFromRS(rs, ref objIC, iDetailCountBefore);
                                iOldFulfillGroupIndex = rs.FieldValueInt("GroupIndex") + iDetailCountBefore;
                                _objDetails.Add(objFulfillDetail);
                          }
                          else
                          {
                                // Same DetailGroupID as the previous row: this row is another bin
                                // of the most recently added detail, so its quantities are added
                                // to that detail.
                                objFulfillDetail = _objDetails[_objDetails.Count - 1];
                                objBin = CreateFulfillDetailBinFromRS(rs, objIC, objFulfillDetail);
                                objFulfillDetail.FulfillBins.Add(objBin);
                                objFulfillDetail.Quantity += objBin.Quantity;
                                objFulfillDetail.ShipQuantity += objBin.ShipQuantity;
                                // BillQuantity follows the summed quantity only while the order's
                                // fulfilled and billed totals are equal.
                                if (objFulfillDetail.SOOrderFulfilled == objFulfillDetail.SOOrderBilled)
                                      objFulfillDetail.BillQuantity = objFulfillDetail.Quantity;
                                objFulfillDetail.FulfillNow = true;
                                // For service items, the sales order quantities from each bin are
                                // added up too, so the detail covers all of its bins.
                                if (objFulfillDetail.GroupTypeID == Enums.ARItemType.Service)
                                {
                                      objFulfillDetail.SOQuantity += objBin.SourceDetailBinQuantity;
                                      objFulfillDetail.SOShipped += objBin.SourceDetailBinProcessedQty;
                                      objFulfillDetail.SOFulfilled += objBin.SourceDetailBinFulfilledQty;
                                      objFulfillDetail.SOCanceled += objBin.SourceDetailBinCanceledQty;
                                      objFulfillDetail.SOBackOrdered += objBin.SourceDetailBinBackOrderedQty;
                                }
                                objBin = null;
                          }

                          // The previous-row key drives both the bin grouping and the boundary
                          // flush above.
                          sDetailID_Prev = sDetailID;
                          rs.MoveNext();
                    }

                    // The last detail never meets a boundary inside the loop, so its amount is
                    // added here.
                    if (objFulfillDetail != null && iOldFulfillGroupIndex != Consts.INDEX_INVALID)
                    {
                          _objFulfillDetailGroups[iOldFulfillGroupIndex].ShipTo.TotalShipAmount += (currency)(objFulfillDetail.Quantity * (double)objFulfillDetail.Price * (1 - objFulfillDetail.Discount));
                    }
                    objFulfillDetail = null;

                    // Parent references that point to details not loaded are removed before
                    // children are reattached to their parents.
                    _objDetails.RemoveMissingParentReferences();
                    _objDetails.ReuniteChildrenWithParents(false);
              }
              Connection.CloseResults(rs);

              // Runs even when the item query failed, over whatever details are now present.
              SetBillQuantityForFulfillDetails();

              objIC = null;
              objBin = null;
              // Tax details are reloaded from the tax code IDs of the fulfillment as it now
              // stands, which includes any ship-tos added above.
              TaxDetails = CoConnection.Instance.SH.GetTaxDetailsForMultipleTaxCodes(this.GetTaxCodeIDString());
              // Null when the item query failed; otherwise only the groups created by this call.
              return oFulfillDetailGroups;
        }

        public void CreateFromSalesOrder(int lngSOID, int lPicketID)
        {

            // ----------------------
            // Local variable declarations.
            // ----------------------
            Results rs = null;
            // Rebuilds this fulfillment from sales order lngSOID. When lPicketID is not IDNull, it
            // is passed on to the item procedure.
            string sSQL = string.Empty;
            DBI_Long iDetailID = DG.DB.Utils.Basic.IDNull;
            string sDetailID = string.Empty;
            string sDetailID_Prev = string.Empty;
            CoIC objIC = new CoIC();
            CoICDetailBin objBin = null;
            int iOldFulfillGroupIndex = Consts.INDEX_INVALID;
            string sNumber = string.Empty;
            CoSOFulfillDetailGroup objFulfillDetailGroup = null;
            CoSOFulfillDetail objFulfillDetail = null;
            CoSOFulfillShipTo objShipTo = null;

            // All collections are emptied first, so each GroupIndex from the procedure maps
            // straight to a position with no offset.
            _bHasPrincipalReceivableItemWithoutSubLease = false;
            ShipTos.Clear();
            Details.Clear();
            FulfillDetailGroups.Clear();

            // Same header query as AddFromSalesOrder, plus a join to the bill-to customer for its
            // consolidated-billing settings. That join is an inner join, so an order without a
            // bill-to customer row loads no header.
            sSQL = @"
SELECT o.*, ISNULL(o.LocationID,o.CustomerID) [ShipToID], s.CustomerNumber [ShipToNumber], b.BranchName, sm.ShipMethod, tc.TaxCode,
c.ConsolidatedBillingEnabled, c.ConsolidatedBillingFlag, c.ConsolidatedBillingDefaultMin, c.ConsolidatedBillingNextBillingDate 
FROM SOOrders o 
INNER JOIN ARCustomers c ON c.CustomerID = o.BillToID 
INNER JOIN ARCustomers s ON s.CustomerID = ISNULL(o.LocationID, o.CustomerID)
INNER JOIN GLBranches b ON o.BranchID = b.BranchID
LEFT JOIN SHShipMethods sm ON sm.ShipMethodID = o.ShipMethodID
LEFT JOIN SHTaxCodes tc ON tc.TaxCodeID = o.TaxCodeID
WHERE SOID = " + lngSOID.ToString();

            // setting some header properties
            if (Connection.GetResults(sSQL, out rs))
            {
                // The transaction date is today, and the void original date starts equal to it.
                TransDate = DateTime.Today;
                VoidTransDateOrig = TransDate;
                // The literal "(Next)" is stored as the fulfillment number, the same text
                // CreateFulfillDetailFromRS uses for blank group numbers.
                FulfillNumber = "(Next)";
                CustomerID = rs.FieldValueID("CustomerID");
                BillToID = rs.FieldValueID("BillToID");
                // LocationID comes from ShipToID, which is the order's location or, failing that,
                // its customer.
                LocationID = rs.NZFieldValueID("ShipToID");
                Description = rs.FieldValueString("Description");
                MailToAttn = rs.FieldValueString("MailToAttn");
                MailToAddress = rs.FieldValueString("MailToAddress");
                MailToCity = rs.FieldValueString("MailToCity");
                MailToCountry = rs.FieldValueString("MailToCountry");
                MailToName = rs.FieldValueString("MailToName");
                MailToState = rs.FieldValueString("MailToState");
                MailToZip = rs.FieldValueString("MailToZip");
                DueDate = rs.NZFieldValueDateTime("Duedate");
                TermID = rs.NZFieldValueID("TermID");
                TermDiscountDate = rs.NZFieldValueDateTime("TermDiscountDate");
                TermDiscountRate = rs.NZFieldValueDouble("TermDiscountRate");
                DiscountGLID = rs.NZFieldValueID("DiscountGLID");
                DiscountDeptID = rs.NZFieldValueID("DiscountDeptID");
                DiscountRate = rs.FieldValueDouble("DiscountRate");
                FreightGLID = rs.NZFieldValueID("FreightGLID");
                FreightDeptID = rs.NZFieldValueID("FreightDeptID");
                GLID = rs.FieldValueID("GLID");
                ARBranchID = rs.FieldValueID("ARBranchID");
                ChargeMethodID = rs.NZFieldValueID("ChargeMethodID");
                ChargeAccountInfo = rs.FieldValueString("ChargeAccountInfo");
                PONumber = rs.FieldValueString("PONumber");
                SOID = lngSOID;
                SalesRepID = rs.NZFieldValueID("SalesRepID");

                // PicketID is set to IDNull no matter what lPicketID holds; the parameter only
                // shapes the procedure call.
                PicketID = DG.DB.Utils.Basic.IDNull;
                JobID = rs.NZFieldValueID("JobID");

                BranchID = rs.FieldValueID("BranchID");
                _bTaxable = rs.FieldValueBool("Taxable");
                Remarks = rs.FieldValueString("Remarks");
                // Original remarks and out-cost notes are stored so later edits can be compared
                // with them; AddFromSalesOrder checks the original notes before adding its label.
                _sOrigRemarks = Remarks;
                OutCostNotes = rs.FieldValueString("OutCostNotes");
                _sOrigOutCostNotes = this.OutCostNotes;

                OrderedByContactID = rs.NZFieldValueID("OrderedByContactID");

                ShippingNotificationAdditionalEmails = rs.FieldValueString("ShippingNotificationAdditionalEmails");
                SendShippingNotifications = rs.FieldValueBool("SendShippingNotifications");
                SendShippingNotificationToOrderByContact = rs.FieldValueBool("SendShippingNotificationToOrderByContact");
                DeptID = rs.NZFieldValueInt("DeptID");
                WarehouseID = rs.NZFieldValueInt("WarehouseID");

                //Creating the list of shipping destinations
                objShipTo = new CoSOFulfillShipTo();
                objShipTo.SOID = lngSOID;
                objShipTo.CustomerID = rs.FieldValueInt("ShipToID");
                objShipTo.ShipToNumber = rs.FieldValueString("ShipToNumber");
                objShipTo.ShipToName = rs.FieldValueString("ShipToName");
                objShipTo.Attn = rs.FieldValueString("ShipToAttn");
                objShipTo.Address = rs.FieldValueString("ShipToAddress");
                objShipTo.City = rs.FieldValueString("ShipToCity");
                objShipTo.State = rs.FieldValueString("ShipToState");
                objShipTo.Zip = rs.FieldValueString("ShipToZip");
                objShipTo.Country = rs.FieldValueString("ShipToCountry");
                objShipTo.Freight = rs.FieldValueCurrency("Freight");
                objShipTo.FreightTaxFlag = rs.NZFieldValueInt("FreightTaxFlag");
                objShipTo.FreightTaxFlagID = rs.NZFieldValueInt("FreightTaxFlagID");
                objShipTo.BranchID = rs.NZFieldValueInt("BranchID");
                objShipTo.Branch = rs.FieldValueString("BranchName");
                objShipTo.ShipMethodID = rs.NZFieldValueID("ShipMethodID");
                objShipTo.ShipMethod = rs.NZFieldValueString("ShipMethod");
                objShipTo.TaxCodeID = rs.NZFieldValueID("TaxCodeID");
                objShipTo.TaxCode = rs.NZFieldValueString("TaxCode");
                // The ship-to's Taxable flag comes from the order header.
                objShipTo.Taxable = _bTaxable;
                objShipTo.TaxExemptCodeID = rs.NZFieldValueID("TaxExemptCodeID");


                // Bit value 4 of ConsolidatedBillingFlag turns on consolidation by default and
                // takes the customer's minimum. With consolidation enabled but bit 4 clear,
                // consolidation is only available, and the minimum is 0. With it disabled, all
                // flags are off.
                if (rs.FieldValueBool("ConsolidatedBillingEnabled") && ((rs.FieldValueInt("ConsolidatedBillingFlag") & 4) == 4))
                {
                    ConsolidationEnabled = true;
                    ConsolidateBillingDefault = true;
                    ConsolidateBill = true;
                    ConsolidatedBillingDefaultMin = rs.FieldValueCurrency("ConsolidatedBillingDefaultMin");
                    System.DateTime ndt = rs.NZFieldValueDateTime("ConsolidatedBillingNextBillingDate");
                    // In every branch, a null next billing date falls back to the server date.
                    ConsolidatedBillingNextBillingDate = DG.DB.Utils.Basic.IsDateNull(ndt) ? General.GetServerDate() : ndt;
                }
                else if (rs.FieldValueBool("ConsolidatedBillingEnabled"))
                {
                    ConsolidationEnabled = true;
                    ConsolidateBillingDefault = false;
                    ConsolidateBill = false;
                    ConsolidatedBillingDefaultMin = 0;
                    System.DateTime ndt = rs.NZFieldValueDateTime("ConsolidatedBillingNextBillingDate");
                    ConsolidatedBillingNextBillingDate = DG.DB.Utils.Basic.IsDateNull(ndt) ? General.GetServerDate() : ndt;
                }
                else
                {
                    ConsolidationEnabled = false;
                    ConsolidateBillingDefault = false;
                    ConsolidateBill = false;
                    ConsolidatedBillingDefaultMin = 0;
                    System.DateTime ndt = rs.NZFieldValueDateTime("ConsolidatedBillingNextBillingDate");
                    ConsolidatedBillingNextBillingDate = DG.DB.Utils.Basic.IsDateNull(ndt) ? General.GetServerDate() : ndt;
                }

            }
            Connection.CloseResults(rs);

            // Now retrieve the Items

            sSQL = "EXEC [SO_GetItemsToFulfill] " + lngSOID.ToString() + "," + System.Convert.ToString(CoDBUtilities.cocn.GetDefaultWarehouseID(this.BranchID)) + (lPicketID != DG.DB.Utils.Basic.IDNull ? "," + lPicketID.ToString() : "");
            // The picket argument is appended only when it differs from IDNull, so the call is
            // either "EXEC [SO_GetItemsToFulfill] 500,3" or "EXEC [SO_GetItemsToFulfill] 500,3,7".
            int iCount = 0;
            if (Connection.GetResults(sSQL, out rs))
            {
                while (rs.HasMoreRecords())
                {
                    objFulfillDetailGroup = new CoSOFulfillDetailGroup();
                    objFulfillDetailGroup.TypeID = rs.FieldValueID("GroupTypeID");
                    objFulfillDetailGroup.ShipmentID = rs.NZFieldValueID("ShipmentID");
                    objFulfillDetailGroup.SONumber = rs.NZFieldValueString("SONumber");
                    if (objFulfillDetailGroup.ShipmentID == DG.DB.Utils.Basic.IDNull)
                    {
                        // Same sharing rule as in AddFromSalesOrder: the header ship-to is
                        // registered once and reused by every group without a shipment.
                        if (!_oSOFulfillShipTos.Col.Contains(objShipTo))
                        {
                            objShipTo.ShipToIdentifier = _oSOFulfillShipTos.GetNextShipToIdentifier(objShipTo.ShipToNumber);
                            _oSOFulfillShipTos.Add(objShipTo);
                        }
                        objFulfillDetailGroup.Populate(objShipTo);
                        if (objShipTo.Freight != 0)
                        {
                            // Here the unshipped freight comes from this fulfillment's own SOOrder
                            // rather than from a newly loaded CoSO.
                            if(this.SOOrder != null)
                            {
                                objFulfillDetailGroup.ShipTo.Freight = SOOrder.UnShippedFreight;
                            }
                        }

                    }
                    else
                    {
                        objFulfillDetailGroup.Populate(_oSOFulfillShipTos[_oSOFulfillShipTos.Add(new CoSOFulfillShipTo(), LocationID, lngSOID)]);
                        _oSOFulfillShipTos[_oSOFulfillShipTos.Count - 1].ShipmentExists = true;
                        // A ship-to for an existing shipment takes the Taxable flag from the
                        // header.
                        objFulfillDetailGroup.ShipTo.Taxable = _bTaxable;
                    }
                    objFulfillDetailGroup.ShipTo.TotalShipAmount = 0;
                    FulfillDetailGroups.Add(objFulfillDetailGroup);
                    objFulfillDetailGroup = null;
                    rs.MoveNext();
                }


                rs.NextResults();
                while (rs.HasMoreRecords())
                {
                    iDetailID = rs.FieldValueID("DetailID");
                    sDetailID = rs.FieldValueString("DetailGroupID");
                    if (sDetailID != sDetailID_Prev && sDetailID_Prev != "" && objFulfillDetail != null && iOldFulfillGroupIndex != Consts.INDEX_INVALID)
                    {
                        _objFulfillDetailGroups[iOldFulfillGroupIndex].ShipTo.TotalShipAmount += (currency)(objFulfillDetail.Quantity * (double)objFulfillDetail.Price * (1 - objFulfillDetail.Discount));
                    }

                    if (rs.FieldValueBool("Serialized"))
                    {
                        iCount = (int)rs.FieldValueDouble("BinQuantity");
                        while (iCount != 0)
                        {
                            objFulfillDetail = CreateFulfillDetailFromRS(rs, ref objIC);

                            Details.Add(objFulfillDetail);
                            // The flag is raised for any detail with ContractDetailLinkFlag 1 and
                            // no ContractDetailID. It is checked in the serialized, new-detail and
                            // bin branches alike.
                            if (objFulfillDetail.ContractDetailLinkFlag == 1 && objFulfillDetail.ContractDetailID == DG.DB.Utils.Basic.IDNull)
                            {
                                _bHasPrincipalReceivableItemWithoutSubLease = true;
                            }

                            // No offset is added, because the group list was cleared at the start.
                            iOldFulfillGroupIndex = rs.FieldValueInt("GroupIndex");
                            _objFulfillDetailGroups[iOldFulfillGroupIndex].ShipTo.TotalShipAmount += (currency)(objFulfillDetail.Quantity * (double)objFulfillDetail.Price * (1 - objFulfillDetail.Discount));
                            iOldFulfillGroupIndex = Consts.INDEX_INVALID;

                            iCount = Convert.ToInt32(iCount - objFulfillDetail.Quantity);
                            objFulfillDetail = null;
                        }

                    }
                    else if (sDetailID != sDetailID_Prev)
                    {
                        objFulfillDetail = CreateFulfillDetailFromRS(rs, ref objIC);
                        if (objFulfillDetail.ContractDetailLinkFlag == 1 && objFulfillDetail.ContractDetailID == DG.DB.Utils.Basic.IDNull)
                        {
                            _bHasPrincipalReceivableItemWithoutSubLease = true;
                        }
                        iOldFulfillGroupIndex = rs.FieldValueInt("GroupIndex");
                        _objDetails.Add(objFulfillDetail);
                    }
                    else
                    {
                        // Adds a bin row to the detail that is still open, exactly as in
                        // AddFromSalesOrder.
                        objFulfillDetail = _objDetails[_objDetails.Count - 1];
                        objBin = CreateFulfillDetailBinFromRS(rs, objIC, objFulfillDetail);
                        objFulfillDetail.FulfillBins.Add(objBin);
                        objFulfillDetail.Quantity += objBin.Quantity;
                        objFulfillDetail.ShipQuantity += objBin.ShipQuantity;
                        if (objFulfillDetail.SOOrderFulfilled == objFulfillDetail.SOOrderBilled)
                            objFulfillDetail.BillQuantity = objFulfillDetail.Quantity;
                        objFulfillDetail.FulfillNow = true;
                        if (objFulfillDetail.GroupTypeID == Enums.ARItemType.Service)
                        {
                            objFulfillDetail.SOQuantity += objBin.SourceDetailBinQuantity;
                            objFulfillDetail.SOShipped += objBin.SourceDetailBinProcessedQty;
                            objFulfillDetail.SOFulfilled += objBin.SourceDetailBinFulfilledQty;
                            objFulfillDetail.SOCanceled += objBin.SourceDetailBinCanceledQty;
                            objFulfillDetail.SOBackOrdered += objBin.SourceDetailBinBackOrderedQty;
                        }
                        if (objFulfillDetail.ContractDetailLinkFlag == 1 && objFulfillDetail.ContractDetailID == DG.DB.Utils.Basic.IDNull)
                        {
                            _bHasPrincipalReceivableItemWithoutSubLease = true;
                        }
                        objBin = null;

                    }

                    sDetailID_Prev = sDetailID;
                    rs.MoveNext();
                }

                if (objFulfillDetail != null && iOldFulfillGroupIndex != Consts.INDEX_INVALID)
                {
                    _objFulfillDetailGroups[iOldFulfillGroupIndex].ShipTo.TotalShipAmount += (currency)(objFulfillDetail.Quantity * (double)objFulfillDetail.Price * (1 - objFulfillDetail.Discount));
                }
                objFulfillDetail = null;

                _objDetails.RemoveMissingParentReferences();
                // Unlike AddFromSalesOrder, this call passes no argument, so the method's default
                // applies.
                _objDetails.ReuniteChildrenWithParents();
            }
            Connection.CloseResults(rs);

            SetBillQuantityForFulfillDetails();

            objIC = null;
            objBin = null;
        }
        public void CreateFromSalesOrder(int lngSOID)
        {
              // Passes 0 as the picket ID; it reaches the procedure call only if 0 differs from
              // IDNull.
              CreateFromSalesOrder(lngSOID, 0);
        }

        // ----------------------
        // Private class sub/function
        // ----------------------
        private CoSOFulfillDetail CreateFulfillDetailFromRS(Results rs, ref CoIC objIC)
        {
              // Offset 0 fits CreateFromSalesOrder, where the group list holds only this order's
              // groups.
              return CreateFulfillDetailFromRS(rs, ref objIC, 0);
        }
        /// <summary>
        /// Builds one detail from the current item row and attaches the bin from that row. The
        /// group at GroupIndex plus iGroupIndexOffset must already exist, because the detail takes
        /// its ShipTo from it. The detail is not added to any collection here; callers do that
        /// themselves.
        /// </summary>
        private CoSOFulfillDetail CreateFulfillDetailFromRS(Results rs, ref CoIC objIC, int iGroupIndexOffset)
        {
              // ----------------------
              // Local variable declarations.
              // ----------------------
              CoSOFulfillDetail objFulfillDetail = null;
              CoICDetailBin objBin = null;

              objFulfillDetail = Details.Create();
              objFulfillDetail.GroupNumber = rs.FieldValueString("GroupNumber");
              // A blank group number is replaced with the literal "(Next)".
              if (objFulfillDetail.GroupNumber == "")
              {
                    objFulfillDetail.GroupNumber = "(Next)";
              }
              objFulfillDetail.GroupTypeID = rs.FieldValueID("GroupTypeID");
              objFulfillDetail.SOID = rs.FieldValueID("SOID");
              objFulfillDetail.SONumber = rs.FieldValueString("SONumber");
              // SODetailID and DetailID both start from the row's DetailID.
              objFulfillDetail.SODetailID = rs.FieldValueID("DetailID");
              objFulfillDetail.DetailID = rs.FieldValueID("DetailID");
              objFulfillDetail.IsReturn = rs.FieldValueBool("IsReturn");
              objFulfillDetail.IsRMAReturn = rs.FieldValueBool("IsRMAReturn");
              objFulfillDetail.ItemID = rs.FieldValueID("ItemID");
              objFulfillDetail.Item = rs.FieldValueString("Item");
              objFulfillDetail.SOBackOrdered = rs.FieldValueDouble("SOBackOrdered");
              objFulfillDetail.SOCanceled = rs.FieldValueDouble("SOCanceled");
              objFulfillDetail.SOShipped = rs.FieldValueDouble("SOShipped");
              objFulfillDetail.SOFulfilled = rs.FieldValueDouble("SOFulfilled");
              objFulfillDetail.SOQuantity = rs.FieldValueDouble("SOQuantity");
              objFulfillDetail.SOOrderCanceled = rs.FieldValueDouble("SOOrderCanceled");
              objFulfillDetail.SOOrderShipped = rs.FieldValueDouble("SOOrderShipped");
              objFulfillDetail.SOOrderFulfilled = rs.FieldValueDouble("SOOrderFulfilled");
              objFulfillDetail.SOOrderBilled = rs.FieldValueDouble("SOOrderBilled");
              objFulfillDetail.SOOrderPreBilled = rs.FieldValueDouble("SOOrderPreBilled");
              objFulfillDetail.SOOrderQuantity = rs.FieldValueDouble("SOOrderQuantity");
              objFulfillDetail.Serialized = rs.FieldValueBool("Serialized");
              objFulfillDetail.SerialNumber = rs.FieldValueString("SerialNumber");

              if (objFulfillDetail.Serialized)
              {
                    // A serialized detail always stands for one unit; its sign follows SOQuantity,
                    // so returns count as -1.
                    objFulfillDetail.Quantity = objFulfillDetail.SOQuantity < 0 ? -1 : 1;
                    // With no serial number allocated, a row of question marks is shown instead;
                    // otherwise the serial is flagged as allocated.
                    if (objFulfillDetail.SerialNumber == "")
                          objFulfillDetail.SerialNumber = "?????????";
                    else
                          objFulfillDetail.SerialNumberWasAllocated = true;
                    // For an RMA return held in a defective-inventory warehouse, the purchase
                    // order bins linked to this sales order bin are summed. The serial is flagged
                    // as RTV shipped when that sum equals IDNull, and as RTV allocated otherwise.
                    if (objFulfillDetail.IsRMAReturn && rs.FieldValueID("WarehouseTypeID") == Enums.ICWarehouseTypes.DefectiveInventory)
                    {
                          if (Connection.GetSingleDBValueNZDouble("SUM(pdb.Shipped)", "POOrderDetailBins pdb", "pdb.SODetailBinID = " + rs.FieldValueID("SODetailBinID").ToString()) == DG.DB.Utils.Basic.IDNull)
                          {
                                objFulfillDetail.SerialNumberIsRTVShipped = true;
                          }
                          else
                          {
                                objFulfillDetail.SerialNumberIsRTVAllocated = true;
                          }
                    }
              }
              else
              {
                    // A non-serialized detail starts with this row's quantity; the caller adds
                    // later bin rows to it.
                    objFulfillDetail.Quantity = rs.FieldValueDouble("Quantity");
                    objFulfillDetail.SerialNumber = "";
              }
              // BillQuantity is set only when the order's fulfilled and billed totals are equal;
              // otherwise it is left for SetBillQuantityForFulfillDetails.
              if (objFulfillDetail.SOOrderFulfilled == objFulfillDetail.SOOrderBilled)
                    objFulfillDetail.BillQuantity = objFulfillDetail.Quantity;
              objFulfillDetail.FulfillNow = true;
              objFulfillDetail.UMID = rs.FieldValueID("UMID");
              objFulfillDetail.UM = rs.FieldValueString("UM");
              objFulfillDetail.Price = rs.FieldValueCurrency("Price");
              objFulfillDetail.Discount = rs.FieldValueDouble("Discount");
              objFulfillDetail.TaxFlagID = rs.NZFieldValueInt("TaxFlagID");
              objFulfillDetail.TaxFlag = rs.FieldValueInt("TaxFlag");
              objFulfillDetail.EquipmentID = rs.NZFieldValueID("EquipmentID");
              objFulfillDetail.ContractID = rs.NZFieldValueID("ContractID");
              objFulfillDetail.ContractDetailID = rs.NZFieldValueID("ContractDetailID");
              objFulfillDetail.ContractDetailLinkFlag = rs.NZFieldValueInt("ContractDetailLinkFlag");
              objFulfillDetail.LocationNotes = rs.NZFieldValueString("LocationNotes");
              objFulfillDetail.ShipToContactID = rs.NZFieldValueID("ShipToContactID");
              objFulfillDetail.BSABillForServices = rs.FieldValueBool("BSABillForServices");
              objFulfillDetail.Bill = rs.FieldValueBool("Bill");
              objFulfillDetail.ConvFactor = rs.FieldValueDouble("ConvFactor");
              objFulfillDetail.Stocked = rs.FieldValueBool("Stocked");
              // Cancellations and the employee always start empty on a new fulfillment detail.
              objFulfillDetail.Canceled = 0;
              objFulfillDetail.BackOrdered = rs.FieldValueDouble("BackOrdered");
              objFulfillDetail.EmployeeID = DG.DB.Utils.Basic.IDNull;

              objFulfillDetail.PriceManager.PriceSourceID = rs.FieldValueID("PriceSourceID");
              objFulfillDetail.PriceManager.SystemComputedPrice = rs.FieldValueCurrency("SystemComputedPrice");


              objFulfillDetail.OutCostRate = rs.FieldValueDouble("OutCostRate");
              objFulfillDetail.UseBaseOutCost = rs.FieldValueBool("UseBaseOutCost");
              objFulfillDetail.GLID = rs.NZFieldValueID("GLID");
              objFulfillDetail.UnearnedRevenueGLID = rs.NZFieldValueID("UnearnedRevenueGLID");
              objFulfillDetail.CostAppliedGLID = rs.NZFieldValueID("CostAppliedGLID");
              // CostGLID is read only when CostAppliedGLID is set, DeptID only when GLID is set,
              // and CostDeptID only when CostGLID is set. Each one is IDNull otherwise.
              objFulfillDetail.CostGLID = (objFulfillDetail.CostAppliedGLID != DG.DB.Utils.Basic.IDNull ? rs.NZFieldValueID("CostGLID") : DG.DB.Utils.Basic.IDNull);
              objFulfillDetail.DeptID = (objFulfillDetail.GLID != DG.DB.Utils.Basic.IDNull ? rs.NZFieldValueID("DeptID") : DG.DB.Utils.Basic.IDNull);
              objFulfillDetail.CostDeptID = (objFulfillDetail.CostGLID != DG.DB.Utils.Basic.IDNull ? rs.NZFieldValueID("CostDeptID") : DG.DB.Utils.Basic.IDNull);

              // Inventory and sales code IDs from the row are passed to the detail's reset step,
              // with false as the third argument.
              objFulfillDetail.ResetItemDataToProtectInventorySubsidiaryLedger(rs.NZFieldValueID("InventoryCodeID"), rs.NZFieldValueID("SalesCodeID"), false);

              // Out-cost values from the row are used only for non-stocked items.
              if (!objFulfillDetail.Stocked)
              {
                    objFulfillDetail.CalculatedOutCost = rs.FieldValueCurrency("CalculatedOutCost");
                    objFulfillDetail.OutCost = rs.FieldValueCurrency("OutCost");
                    objFulfillDetail.OverrideOutCost = rs.FieldValueBool("OverrideOutCost");
              }

              // When costing on non-inventory sales items is enabled for a non-stocked item with a
              // cost-applied account, Cost is UnitCost × Quantity rounded to 2 places; for
              // example, 0.333 × 4 = 1.332 gives 1.33. Otherwise UnitCost is 0 and Cost comes
              // straight from the row.
              if (CoDBUtilities.ClientRegistry.EnableCostingOnNonInventorySalesItems && !objFulfillDetail.Stocked && objFulfillDetail.CostAppliedGLID != DG.DB.Utils.Basic.IDNull)
              {
                    objFulfillDetail.UnitCost = rs.FieldValueCurrency("UnitCost");
                    objFulfillDetail.Cost = (currency)Math.Round((double)objFulfillDetail.UnitCost * objFulfillDetail.Quantity, 2);
              }
              else
              {
                    objFulfillDetail.UnitCost = 0;
                    objFulfillDetail.Cost = rs.FieldValueCurrency("Cost");
              }

              objFulfillDetail.ItemDesc = rs.FieldValueString("Description");
              objFulfillDetail.Description = rs.FieldValueString("Description");
              objFulfillDetail.StandardQty = rs.FieldValueDouble("StandardQty");
              objFulfillDetail.StockTypeID = rs.FieldValueID("StockTypeID");
              objFulfillDetail.SourceDetailID = rs.NZFieldValueID("SourceDetailID");
              objFulfillDetail.SourceFulfillID = rs.NZFieldValueID("SourceFulFillID");
              objFulfillDetail.Remarks = rs.FieldValueString("Remarks");
              objFulfillDetail.Notes = rs.FieldValueString("Notes");
              objFulfillDetail.SOParentID = rs.NZFieldValueID("ParentID");
              objFulfillDetail.ParentID = rs.NZFieldValueID("ParentID");
              // RollUpPrice is read only for child details; a detail without a parent never rolls
              // up.
              objFulfillDetail.RollUpPrice = (objFulfillDetail.ParentID != DG.DB.Utils.Basic.IDNull ? rs.FieldValueBool("RollUpPrice") : false);
              objFulfillDetail.Hidden = rs.FieldValueBool("Hidden");
              objFulfillDetail.SortOrder = rs.FieldValueInt("SortOrder");
              objFulfillDetail.Depth = rs.FieldValueForceInt("Depth");
              objFulfillDetail.LineNumber = rs.NZFieldValueString("LineNumber");
              // The sales order line number is kept apart from LineNumber, which may change later.
              objFulfillDetail.SOLineNumber = objFulfillDetail.LineNumber;
              objFulfillDetail.ParentKitID = rs.NZFieldValueInt("ParentKitID");
              objFulfillDetail.DisplayPrice = rs.FieldValueCurrency("DisplayPrice");
              objFulfillDetail.KitComponentQuantity = rs.NZFieldValueDouble("KitComponentQuantity");
              objFulfillDetail.KitComponentWeighting = rs.NZFieldValueDouble("KitComponentWeighting");
              objFulfillDetail.TrackKitDiscount = rs.FieldValueBool("TrackKitDiscount");
              objFulfillDetail.RefreshGLIDsOnSave = false;
              objFulfillDetail.ContractItemLimitID = rs.NZFieldValueID("ContractItemLimitID");
              objFulfillDetail.BranchID = rs.NZFieldValueID("SOBranchID");
              // BranchID and SODBranchID both come from the sales order's branch column.
              objFulfillDetail.SODBranchID = rs.NZFieldValueID("SOBranchID");
              objFulfillDetail.DivisionID = CoConnection.Instance.GL.Divisions.MainDivisionID;
              // The balance sheet group is looked up for the detail's branch and the main
              // division, with "Sales Fulfillment" passed as the context text.
              objFulfillDetail.BalanceSheetGroupID = CoConnection.Instance.GL.BalanceSheetGroups.GetBalanceSheetGroupIDOrThrow(objFulfillDetail.BranchID, objFulfillDetail.DivisionID, "Sales Fulfillment");
              // The detail shares the ShipTo object of its group, so group rows must be loaded
              // before any detail row.
              objFulfillDetail.ShipTo = _objFulfillDetailGroups[rs.FieldValueInt("GroupIndex") + iGroupIndexOffset].ShipTo;

              // The row's bin is attached only when CreateFulfillDetailBinFromRS returns one.
              objBin = CreateFulfillDetailBinFromRS(rs, objIC, objFulfillDetail);
              if (objBin != null)
                    objFulfillDetail.FulfillBins.Add(objBin);

              return objFulfillDetail;
        }


    }
}

#endregion SOFulfill
