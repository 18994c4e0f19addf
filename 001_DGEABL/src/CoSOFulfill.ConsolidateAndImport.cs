/*
 * Builds and reshapes the detail lines of a sales fulfillment. It turns a query row into a
 * fulfillment bin, spreads billable quantity across fulfillment lines, and merges lines that share
 * a sales-order detail into a new fulfillment. It also rebuilds parent/child ordering, reverses
 * quantities, applies a return code to return bins, collects tracked equipment, and imports return
 * lines from transaction links. Both consolidation methods build a new CoSOFulfill and then call
 * SetNewParentIDs, ReuniteChildrenWithParents and ResetMissingParentIDs in that order, so ParentID
 * holds a 1-based position in the new detail list before children are relinked. Most other methods
 * change this instance's detail lines in place.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.DB;
using DG.Utils;
using static DG.DB.Utils.Basic;

namespace DG.EA.BL
{
    #region CoSOFulfill

    public partial class CoSOFulfill : CoARInvoiceBase, IChargeAccountContainer
    {
        #region Methods

        /// <summary>
        /// Returns null for non-stocked rows. For a stocked row with a WarehouseID above zero, it
        /// fills a new bin from the row's columns. Otherwise it asks objIC for the item's default
        /// bin for the row's stock type and "SOF", and copies Quantity and ShipQuantity from
        /// oFulfillDetail when both exist. In the warehouse path, oFulfillDetail must not be null.
        /// That check happens only after the warehouse, bin and Quantity fields have been set.
        /// </summary>
        private CoICDetailBin CreateFulfillDetailBinFromRS(Results rs, CoIC objIC, CoSOFulfillDetail oFulfillDetail)
        {
            CoICDetailBin objDetailBin = null;

            // Only stocked rows get a bin; a non-stocked row skips every branch and falls through
            // to return null.
            if (rs.FieldValueBool("Stocked") == true)
            {
                // A positive warehouse selects the explicit path. A missing or non-positive
                // warehouse goes to the default-bin lookup in the else branch.
                if (rs.NZFieldValueID("WarehouseID") > 0)
                {
                    objDetailBin = objIC.CreateDetailBin();
                    objDetailBin.WarehouseID = rs.FieldValueID("WarehouseID");
                    objDetailBin.Warehouse = rs.FieldValueString("Warehouse");
                    objDetailBin.WarehouseDesc = rs.FieldValueString("WarehouseDesc");
                    objDetailBin.WarehouseTypeID = rs.FieldValueID("WarehouseTypeID");
                    // A row without a BinID gets the item's default bin for its stock type. The
                    // warehouse is passed by ref, so the lookup may change iWhse, but that changed
                    // value is not copied back to the bin's WarehouseID.
                    if (rs.NZFieldValueID("BinID") == IDNull)
                    {
                        //get default bin
                        int iWhse = rs.FieldValueID("WarehouseID");
                        objDetailBin.BinID = objIC.FindItemDefaultBinID_ByStockType(rs.FieldValueID("StockTypeID"), "SOF", rs.FieldValueID("ItemID"), ref iWhse);
                        if (objDetailBin.BinID != IDNull)
                        {
                            // Populate is called only once a real BinID is known.
                            objDetailBin.Populate();
                        }
                        else
                        {
                            // StockTypeID 1 is also the value tested by the allocation check
                            // further down, so a binless row is treated as that stock type there.
                            objDetailBin.StockTypeID = 1;  //make sure that we don't have a null stock type
                        }
                    }
                    else
                    {
                        // With an explicit bin, identity and stock type come straight from the
                        // row, and the bin's own stock type column (BinStockTypeID) is used rather
                        // than the line's.
                        objDetailBin.BinID = rs.FieldValueID("BinID");
                        objDetailBin.Bin = rs.FieldValueString("Bin");
                        objDetailBin.BinDesc = rs.FieldValueString("BinDesc");
                        objDetailBin.StockTypeID = rs.FieldValueID("BinStockTypeID");
                    }
                    objDetailBin.Quantity = rs.FieldValueDouble("BinQuantity");

                    if (oFulfillDetail == null)
                    {
                        // Thrown after the warehouse and bin fields are set but before anything
                        // that reads the fulfillment detail.
                        throw new System.Exception("32768, , System Error:  oFulfillDetail cannot be nothing., , ");
                    }

                    // GroupTypeID 2 marks a return line; it starts with ShipQuantity 0, while any
                    // other line ships the whole bin Quantity.
                    if (oFulfillDetail.GroupTypeID == 2)  //return
                    {
                        objDetailBin.ShipQuantity = 0;  //return lines ship at -0 by default
                    }
                    else
                    {
                        objDetailBin.ShipQuantity = objDetailBin.Quantity;
                    }

                    //set orig quantity
                    objDetailBin.OrigQuantity = objDetailBin.Quantity;

                    //Set SO Detail Bin Information
                    objDetailBin.SourceDetailBinID = rs.NZFieldValueID("SODetailBinID");
                    // These sales-order bin quantities feed the allocation computation below and
                    // are also kept on the bin.
                    objDetailBin.SourceDetailBinQuantity = rs.FieldValueDouble("SOBinQuantity");
                    objDetailBin.SourceDetailBinCanceledQty = rs.FieldValueDouble("SOBinCanceled");
                    objDetailBin.SourceDetailBinFulfilledQty = rs.FieldValueDouble("SOBinFulfilled");
                    objDetailBin.SourceDetailBinProcessedQty = rs.FieldValueDouble("SOBinShipped");
                    objDetailBin.SourceDetailBinBackOrderedQty = rs.FieldValueDouble("SOBinBackOrdered");

                    objDetailBin.ConvFactor = rs.FieldValueDouble("ConvFactor");

                    // OrigDBAllocated is set only for non-return lines of stock type 1 whose
                    // sales-order bin quantity is positive. Example: SO bin quantity 10, canceled
                    // 1, shipped 3, backordered 2 gives 4. When that difference is zero or
                    // negative, the assignment is skipped and OrigDBAllocated keeps its existing
                    // value.
                    if (oFulfillDetail.GroupTypeID != 2 &&  //R/O is not a return          
                        objDetailBin.StockTypeID == 1 &&
                        objDetailBin.SourceDetailBinQuantity > 0)  //Get OrigDBQty and OrigDBAllocated for Quantity Stocked Items
                    {
                        objDetailBin.OrigDBWarehouseID = objDetailBin.WarehouseID;

                        if (objDetailBin.SourceDetailBinQuantity - objDetailBin.SourceDetailBinCanceledQty - objDetailBin.SourceDetailBinProcessedQty - objDetailBin.SourceDetailBinBackOrderedQty > 0)  //Backordered qty is still part of allocation.
                        {
                            objDetailBin.OrigDBAllocated = objDetailBin.SourceDetailBinQuantity - objDetailBin.SourceDetailBinCanceledQty - objDetailBin.SourceDetailBinProcessedQty -
                               objDetailBin.SourceDetailBinBackOrderedQty;
                        }

                        // Only a factor above 1 scales the value; example 4 with ConvFactor 12
                        // becomes 48, while a factor of 1 or less leaves 4 unchanged.
                        if (objDetailBin.ConvFactor > 1)
                        {
                            objDetailBin.OrigDBAllocated = objDetailBin.OrigDBAllocated * objDetailBin.ConvFactor;  //Convert to invtory units                        
                        }
                    }

                    //Set extended members
                    objDetailBin.ID = rs.NZFieldValueID("FulFillDetailBinID");
                    // The remaining fields are copied one-to-one from the row, covering notes,
                    // return-code and cost data, and links to the original receipt, fulfillment
                    // and material bins.
                    objDetailBin.Notes = rs.FieldValueString("BinNotes");
                    objDetailBin.ReturnCodeID = rs.NZFieldValueID("ReturnCodeID");
                    objDetailBin.ReturnOverriddenCost = rs.FieldValueBool("OverriddenCost");
                    objDetailBin.ReturnUnitCost = rs.FieldValueCurrency("ReturnCost");
                    objDetailBin.OrigUnitCost = rs.FieldValueCurrency("OrigCost");
                    objDetailBin.OrigVendorID = rs.NZFieldValueID("OrigVendorID");
                    objDetailBin.OrigReceiptDetailBinID = rs.NZFieldValueID("OrigReceiptDetailBinID");
                    objDetailBin.OrigReceiptCost = rs.FieldValueCurrency("OrigReceiptCost");
                    objDetailBin.OrigFulfillDetailBinID = rs.NZFieldValueID("OrigFulfillDetailBinID");
                    // The applied fulfillment and material bin IDs start equal to the original
                    // ones read from the row.
                    objDetailBin.AppliedFulfillDetailBinID = objDetailBin.OrigFulfillDetailBinID;
                    objDetailBin.OrigReportMaterialBinID = rs.NZFieldValueID("OrigReportMaterialBinID");
                    objDetailBin.AppliedReportMaterialBinID = objDetailBin.OrigReportMaterialBinID;

                    //Out costs
                    objDetailBin.OutCost = rs.FieldValueCurrency("OutCost");
                    objDetailBin.CalculatedOutCost = rs.FieldValueCurrency("CalculatedOutCost");
                    objDetailBin.OverrideOutCost = rs.FieldValueBool("OverrideOutCost");

                    //Set branch, division, and balance sheet group.
                    objDetailBin.BranchID = rs.FieldValueInt("WarehouseBranchID");
                    // The division is always the main division; the balance-sheet group is
                    // resolved from the warehouse branch plus that division, with "Sales
                    // Fulfillment" passed as the context text.
                    objDetailBin.DivisionID = DG.EA.BL.CoConnection.Instance.GL.Divisions.MainDivisionID;
                    objDetailBin.BalanceSheetGroupID = DG.EA.BL.CoConnection.Instance.GL.BalanceSheetGroups.GetBalanceSheetGroupIDOrThrow(objDetailBin.BranchID, objDetailBin.DivisionID, "Sales Fulfillment");
                }
                else
                {
                    //get default bin
                    int iWhse = rs.FieldValueID("WarehouseID");
                    // Without a warehouse, the whole bin comes from the default lookup; the row's
                    // bin and cost columns are not read in this path.
                    objDetailBin = objIC.FindItemDefaultBin_ByStockType(rs.FieldValueID("StockTypeID"), "SOF", rs.FieldValueID("ItemID"), ref iWhse);
                    if (oFulfillDetail != null && objDetailBin != null)
                    {
                        objDetailBin.Quantity = oFulfillDetail.Quantity;
                        objDetailBin.ShipQuantity = oFulfillDetail.ShipQuantity;
                    }
                }
            }

            // Null when the row is not stocked, or when the default-bin lookup returns no bin.
            return objDetailBin;
        }


        /// <summary>
        /// Passing IDNull makes the overload process every line instead of one sales-order detail.
        /// </summary>
        public void SetBillQuantityForFulfillDetails()
        {
            SetBillQuantityForFulfillDetails(IDNull);
        }
        /// <summary>
        /// Sets BillQuantity for every line whose SODetailID matches, or for all lines when
        /// iSODetailID is IDNull. A line billed the same amount as fulfilled, a return, a line
        /// without an SO detail, or a non-positive quantity bills its whole Quantity. Otherwise the
        /// amount already billed ahead of fulfillment is deducted across the FulfillNow lines of
        /// that SO detail in list order. A line not being fulfilled bills 0.
        /// </summary>
        public void SetBillQuantityForFulfillDetails(int iSODetailID)
        {
            //this sets the bill quantity for the lines of a specific fulfillment record

            for (int i = 0; i < _objDetails.Count; i++)
            {
                CoSOFulfillDetail objCurrentDetail = _objDetails[i];
                if (iSODetailID == objCurrentDetail.SODetailID || iSODetailID == IDNull)
                {
                    //only the qty to fulfill matters when checking for items that have been billed.
                    //the FulfillNow checkbox is meaningless in this case since the bill quantity will
                    //always be reduced to zero by the lines that do get fulfilled
                    if (objCurrentDetail.SODetailID != IDNull && objCurrentDetail.IsReturn == false && objCurrentDetail.Quantity > 0 &&
                        objCurrentDetail.SOOrderBilled != objCurrentDetail.SOOrderFulfilled)
                    {
                        // Lines not fulfilled now get no bill quantity, so the billed-ahead amount
                        // is spent only on lines actually shipping.
                        if (objCurrentDetail.FulfillNow == true)
                        {
                            //we need to see if we've already set the bill qty for this items fulfillment line
                            //if so, skip this record else try and set it now.
                            bool bJustSetTheQty = true;
                            // Only the first FulfillNow line of an SO detail runs the
                            // distribution. That pass also writes BillQuantity for every later
                            // FulfillNow line of the same detail, so finding an earlier FulfillNow
                            // match means this line was already handled.
                            for (int z = 0; z < i; z++)
                            {
                                if (objCurrentDetail.SODetailID == _objDetails[z].SODetailID && _objDetails[z].FulfillNow == true)
                                {
                                    bJustSetTheQty = false;
                                    break;
                                }
                            }
                            if (bJustSetTheQty == true)
                            {
                                // The amount billed but not yet fulfilled, which these lines
                                // consume before any new billing is needed.
                                double m_curLeftToBill = objCurrentDetail.SOOrderBilled - objCurrentDetail.SOOrderFulfilled;
                                double m_curToBeBilled = 0;
                                double m_curRemainingToBill = 0;
                                double m_curRecordBillQty = 0;
                                //loop all the subsequent records to see if there are any that need to be seen to
                                for (int j = i; j < _objDetails.Count; j++)
                                {
                                    if (objCurrentDetail.SODetailID == _objDetails[j].SODetailID && _objDetails[j].FulfillNow == true)
                                    {
                                        m_curToBeBilled += _objDetails[j].Quantity;
                                    }
                                }

                                // Example: billed 10 and fulfilled 4 leaves 6. Two FulfillNow
                                // lines of 5 and 3 total 8, so 2 remain to bill. Fulfilling 6 or
                                // less clamps the result to 0.
                                m_curRemainingToBill = System.Math.Max(m_curToBeBilled - m_curLeftToBill, 0);

                                //Logically we've already made sure that the order has enough to fulfill (otherwise something is wrong)
                                //now we need to assign the billable qty to the records. The criteria is to have them match on the fulfillment
                                //lines in order of fulfillment.
                                for (int j = i; j < _objDetails.Count; j++)
                                {
                                    if (objCurrentDetail.SODetailID == _objDetails[j].SODetailID && _objDetails[j].FulfillNow == true)
                                    {
                                        // Continuing the example, the first line gets min(5, 2) =
                                        // 2 and the remainder drops to 0, so the second line gets
                                        // 0. Earlier lines therefore take the billable quantity
                                        // first.
                                        m_curRecordBillQty = System.Math.Min(_objDetails[j].Quantity, m_curRemainingToBill);
                                        m_curRemainingToBill = m_curRemainingToBill - m_curRecordBillQty;
                                        _objDetails[j].BillQuantity = m_curRecordBillQty;
                                    }
                                }

                            }
                        }
                        else
                        {
                            //not fulfilling this one just leave it at zero
                            objCurrentDetail.BillQuantity = 0;
                        }
                    }
                    else
                    {
                        // Lines outside the billed-ahead case bill everything they fulfill.
                        objCurrentDetail.BillQuantity = objCurrentDetail.Quantity;
                    }
                } //not the right detail
                objCurrentDetail = null;
            }
        }

        /// <summary>
        /// First resets this fulfillment's own lines: clears ConsolidatedDetail, and sets
        /// ShipQuantity to 0 for returns or to Quantity otherwise. Then it copies the header into a
        /// new fulfillment and, for each FulfillNow line not yet absorbed, adds a new detail with
        /// copied bins. A line without a serial number also absorbs every later FulfillNow line
        /// with the same SOID, SODetailID and ShipTo instance, summing quantities, bill quantity
        /// and freight. Ends by rebuilding parent links, depth and line numbers on the copy.
        /// </summary>
        public CoSOFulfill CreateConsolidatedFulFill()
        {
            CoSOFulfill objConsolidatedFF = null;
            CoSOFulfillDetail objFFDetail = null;
            CoSOFulfillDetail objFFDetailToConsolidate = null;
            CoICDetailBin objFFDetailBin = null;
            int iSODetailID = IDNull;
            int iSOID = IDNull;
            CoSOFulfillShipTo objShipTo = null;
            System.Int32 iCurrent = Consts.INDEX_INVALID;
            System.DateTime dShipDate = DateNull;

            //Copy Myself
            objConsolidatedFF = new CoSOFulfill();
            // The copy starts from this header; ship-tos on the new details are later found in it
            // by CopyID.
            objConsolidatedFF.CopyFrom(this);
            CoSOFulFillDetailSourceLink objSourceLink = null;

            //Now we need to make sure that we have no pre-existing consolidated Details
            for (int i = 0; i < _objDetails.Count; i++)
            {
                // Flags from an earlier consolidation run are cleared first; otherwise lines
                // marked then would be skipped by the loop below.
                _objDetails[i].ConsolidatedDetail = false; //set all to false
                if (_objDetails[i].FulfillNow == true)  //check if this detail is being fulfilled
                {
                    //set ship quantity to default
                    if (_objDetails[i].GroupTypeID == 2)  //RETURN
                    {
                        // Return links are cleared here because the loop below rebuilds them from
                        // the bins or line quantity of each return line.
                        _objDetails[i].ShipQuantity = 0;
                        _objDetails[i].SourceDetailLinks.Clear();
                        for (int j = 0; j < _objDetails[i].FulfillBins.Count; j++)
                        {
                            _objDetails[i].FulfillBins[j].ShipQuantity = 0;
                        }
                    }
                    else
                    {
                        // A non-return line and each of its bins ship their full quantity again,
                        // undoing any earlier edit to ship quantities.
                        _objDetails[i].ShipQuantity = _objDetails[i].Quantity;
                        for (int j = 0; j < _objDetails[i].FulfillBins.Count; j++)
                        {
                            _objDetails[i].FulfillBins[j].ShipQuantity = _objDetails[i].FulfillBins[j].Quantity;
                        }
                    }
                }
            }

            //Loop through all details and consolidate any childless records that have matching SODetailIDs
            System.Int32 iDetailCounter = IDNull;
            // Outer pass: each surviving line starts a new consolidated detail, and later matching
            // lines are folded into it and flagged so this loop skips them.
            for (int i = 0; i < _objDetails.Count; i++)
            {
                // Skips lines already absorbed into an earlier consolidated detail and lines not
                // being fulfilled now.
                if (!_objDetails[i].ConsolidatedDetail && _objDetails[i].FulfillNow == true)
                {
                    objFFDetail = Details.Create();
                    // The counter starts at IDNull and is pre-incremented, so new details get
                    // consecutive DetailIDs one above IDNull.
                    objFFDetail.DetailID = ++iDetailCounter;

                    objFFDetail.CopyFrom(_objDetails[i]);

                    objFFDetail.FulfillNow = _objDetails[i].FulfillNow;
                    // The ShipTo is swapped for the copy's matching ship-to, found by CopyID, so
                    // the new detail points into the consolidated fulfillment rather than this
                    // one.
                    objFFDetail.ShipTo = objConsolidatedFF.ShipTos.GetShipToByCopyID(_objDetails[i].ShipTo.CopyID);

                    //Load Bins
                    if (_objDetails[i].FulfillBins.Count > 0)
                    {
                        for (int j = 0; j < _objDetails[i].FulfillBins.Count; j++)
                        {
                            objFFDetailBin = objFFDetail.FulfillBins.Create();
                            objFFDetailBin.CopyFrom(_objDetails[i].FulfillBins[j]);
                            // For a return, each copied bin also gets a source link holding the
                            // original fulfillment, detail and bin ID, with the bin quantity as
                            // the quantity fulfilled.
                            if (_objDetails[i].GroupTypeID == 2)
                            {
                                objSourceLink = new CoSOFulFillDetailSourceLink();
                                objSourceLink.SourceFulfillID = _objDetails[i].SourceFulfillID;
                                objSourceLink.SourceDetailID = _objDetails[i].SourceDetailID;
                                objSourceLink.SourceFulFillDetailBinID = objFFDetailBin.ID;
                                objSourceLink.ShipQuantityFulfilled = objFFDetailBin.Quantity;
                                objFFDetail.SourceDetailLinks.Add(objSourceLink);
                                objSourceLink = null;
                            }
                            objFFDetail.FulfillBins.Add(objFFDetailBin);
                            objFFDetailBin = null;
                        }
                    }
                    else if (_objDetails[i].GroupTypeID == 2)
                    {
                        // A return line without bins gets a single source link carrying the whole
                        // line quantity.
                        objSourceLink = new CoSOFulFillDetailSourceLink();
                        objSourceLink.SourceFulfillID = _objDetails[i].SourceFulfillID;
                        objSourceLink.SourceDetailID = _objDetails[i].SourceDetailID;
                        objSourceLink.ShipQuantityFulfilled = _objDetails[i].Quantity;
                        objFFDetail.SourceDetailLinks.Add(objSourceLink);
                        objSourceLink = null;
                    }

                    // The SOID, SODetailID and ShipTo instance saved here form the key later lines
                    // must match to be merged.
                    iCurrent = i;  //save current record
                    iSODetailID = objFFDetail.SODetailID;
                    iSOID = objFFDetail.SOID;
                    objShipTo = _objDetails[i].ShipTo;

                    //If there is more serial number and consolidated detail no longer matches the Serial number
                    //of the current detail, then do not consolidate it
                    if (objFFDetail.SerialNumber == "")
                    {
                        // Merging happens only when the starting line has an empty serial number;
                        // a serial-numbered line is added alone without MergeDuplicates.
                        if (iCurrent < _objDetails.Count - 1)
                        {
                            for (int j = iCurrent + 1; j < _objDetails.Count; j++)
                            {
                                objFFDetailToConsolidate = _objDetails[j];
                                // ShipTo is compared as object references, so two separate ship-to
                                // objects with equal content are not merged. A candidate's
                                // ConsolidatedDetail flag and serial number are not part of this
                                // test.
                                if (objFFDetailToConsolidate.SOID == iSOID && objFFDetailToConsolidate.SODetailID == iSODetailID &&
                                    (object)objFFDetailToConsolidate.ShipTo == (object)objShipTo && objFFDetailToConsolidate.FulfillNow == true)
                                {
                                    //Load Bins
                                    if (objFFDetailToConsolidate.FulfillBins.Count > 0)
                                    {
                                        for (int x = 0; x < objFFDetailToConsolidate.FulfillBins.Count; x++)
                                        {
                                            objFFDetailBin = objFFDetail.FulfillBins.Create();
                                            objFFDetailBin.CopyFrom(objFFDetailToConsolidate.FulfillBins[x]);
                                            if (objFFDetailToConsolidate.GroupTypeID == 2)
                                            {
                                                objSourceLink = new CoSOFulFillDetailSourceLink();
                                                objSourceLink.SourceFulfillID = objFFDetailToConsolidate.SourceFulfillID;
                                                objSourceLink.SourceDetailID = objFFDetailToConsolidate.SourceDetailID;
                                                objSourceLink.SourceFulFillDetailBinID = objFFDetailBin.ID;
                                                objSourceLink.ShipQuantityFulfilled = objFFDetailBin.Quantity;
                                                objFFDetail.SourceDetailLinks.Add(objSourceLink);
                                                objSourceLink = null;
                                            }
                                            // Quantities grow per copied bin; example: a start
                                            // line of 3 plus a later line with bins of 2 and 1
                                            // gives Quantity 6, and ShipQuantity grows by the
                                            // bins' ship quantities.
                                            objFFDetail.Quantity = objFFDetail.Quantity + objFFDetailBin.Quantity;
                                            objFFDetail.ShipQuantity = objFFDetail.ShipQuantity + objFFDetailBin.ShipQuantity;
                                            objFFDetail.FulfillBins.Add(objFFDetailBin);
                                            objFFDetailBin = null;
                                        }
                                    }
                                    else
                                    {
                                        if (objFFDetailToConsolidate.GroupTypeID == 2)
                                        {
                                            objSourceLink = new CoSOFulFillDetailSourceLink();
                                            objSourceLink.SourceFulfillID = objFFDetailToConsolidate.SourceFulfillID;
                                            objSourceLink.SourceDetailID = objFFDetailToConsolidate.SourceDetailID;
                                            objSourceLink.ShipQuantityFulfilled = objFFDetailToConsolidate.Quantity;
                                            objFFDetail.SourceDetailLinks.Add(objSourceLink);
                                            objSourceLink = null;
                                        }
                                        // A binless candidate adds its line totals instead of
                                        // per-bin amounts.
                                        objFFDetail.Quantity = objFFDetail.Quantity + objFFDetailToConsolidate.Quantity;
                                        objFFDetail.ShipQuantity = objFFDetail.ShipQuantity + objFFDetailToConsolidate.ShipQuantity;
                                    }

                                    // Bill quantity and freight are summed whether or not the
                                    // candidate had bins.
                                    objFFDetail.BillQuantity = objFFDetail.BillQuantity + objFFDetailToConsolidate.BillQuantity;
                                    objFFDetail.Freight = objFFDetail.Freight + objFFDetailToConsolidate.Freight;

                                    // The flag makes the outer loop skip this line, since its
                                    // quantities now live in the consolidated detail.
                                    objFFDetailToConsolidate.ConsolidatedDetail = true;
                                }
                                objFFDetailToConsolidate = null;
                            }
                        }

                        //Merge Duplicate Bins
                        objFFDetail.FulfillBins.MergeDuplicates();
                    }

                    // The new detail goes to the copy's Details, even though it was created
                    // through this instance's Details.Create.
                    objConsolidatedFF.Details.Add(objFFDetail);
                    objFFDetail = null;
                }
            }

            // Note and consolidated-billing defaults are copied explicitly onto the new
            // fulfillment.
            objConsolidatedFF.NoteFlag = NoteFlag;
            objConsolidatedFF.NoteID = NoteID;
            objConsolidatedFF.ConsolidateBillingDefault = ConsolidateBillingDefault;
            objConsolidatedFF.ConsolidatedBillingDefaultMin = ConsolidatedBillingDefaultMin;

            // SetNewParentIDs must run first: it turns ParentID into 1-based positions that the
            // relinking calls below rely on.
            objConsolidatedFF.SetNewParentIDs();

            // .02609
            objConsolidatedFF.Details.ReuniteChildrenWithParents(false);
            objConsolidatedFF.Details.ResetMissingParentIDs(null);
            // Line numbers are reassigned because merging changes how many lines exist and their
            // order.
            objConsolidatedFF.Details.AssignLineNumbers(null, "");

            // The groups are assigned from this instance rather than rebuilt for the copy.
            objConsolidatedFF._objFulfillDetailGroups = this._objFulfillDetailGroups; //pass groups

            return objConsolidatedFF;
        }

        /// <summary>
        /// Builds a bare fulfillment carrying only SOID. It holds one detail per SODetailID and
        /// SOID pair among FulfillNow lines, matched regardless of ship-to, serial number or bins.
        /// The first matching line supplies item, line number, price and parent fields; each later
        /// match adds its Quantity, BillQuantity and Canceled. DetailIDs count up from 1.
        /// </summary>
        public CoSOFulfill CreateFullQtyConsolidatedFulFill()
        {
            CoSOFulfill objConsolidatedFF = new CoSOFulfill();
            CoSOFulfillDetail objDetailTemp = null;
            CoSOFulfillDetail objFFDetail = null;
            int iDetailCounter = 0;

            objConsolidatedFF.SOID = this.SOID;

            //Loop through all details and consolidate any childless records that have matching SODetailIDs
            for (int i = 0; i < this.Details.Count; i++)
            {
                objDetailTemp = this.Details[i];
                if (objDetailTemp.FulfillNow)
                {
                    // Find returns the index of the detail already made for this SODetailID and
                    // SOID, or Consts.INDEX_INVALID when there is none yet.
                    int idx = objConsolidatedFF.Details.Find((CoSOFulfillDetail fd) => { return objDetailTemp.SODetailID == fd.SODetailID && objDetailTemp.SOID == fd.SOID; });
                    if (idx == Consts.INDEX_INVALID)
                    {
                        objFFDetail = new CoSOFulfillDetail();
                        objFFDetail.ItemID = objDetailTemp.ItemID;
                        objFFDetail.Item = objDetailTemp.Item;
                        objFFDetail.LineNumber = objDetailTemp.LineNumber;
                        objFFDetail.DetailID = ++iDetailCounter;
                        objFFDetail.SODetailID = objDetailTemp.SODetailID;
                        objFFDetail.SOID = objDetailTemp.SOID;
                        objFFDetail.SOOrderQuantity = objDetailTemp.SOOrderQuantity;
                        objFFDetail.Quantity = objDetailTemp.Quantity;
                        objFFDetail.BillQuantity = objDetailTemp.BillQuantity;
                        objFFDetail.Canceled = objDetailTemp.Canceled;
                        objFFDetail.Price = objDetailTemp.Price;
                        objFFDetail.SOParentID = objDetailTemp.SOParentID;
                        objFFDetail.ParentID = objDetailTemp.ParentID;
                        objFFDetail.ParentKitID = objDetailTemp.ParentKitID;
                        objConsolidatedFF.Details.Add(objFFDetail);
                    }
                    else
                    {
                        // Only these three quantities accumulate; price and other fields stay as
                        // taken from the first line.
                        objConsolidatedFF.Details[idx].Quantity += objDetailTemp.Quantity;
                        objConsolidatedFF.Details[idx].BillQuantity += objDetailTemp.BillQuantity;
                        objConsolidatedFF.Details[idx].Canceled += objDetailTemp.Canceled;
                    }
                }
            }

            // Same relinking sequence as the full consolidation, without assigning line numbers.
            objConsolidatedFF.SetNewParentIDs();
            objConsolidatedFF.Details.ReuniteChildrenWithParents(false);
            objConsolidatedFF.Details.ResetMissingParentIDs(null);

            return objConsolidatedFF;
        }

        /// <summary>
        /// Two passes. First, each ParentID holding a parent's SODetailID becomes the 1-based
        /// position of the line with that SODetailID and the same SOID; when no such line exists,
        /// ParentID becomes IDNull. Second, [position, parent] pairs are ordered so each child
        /// follows its parent, and the second element is turned into depth. The final loop writes
        /// SortOrder and Depth onto each detail.
        /// </summary>
        internal void SetNewParentIDs()
        {
            int i = 0;
            int j = 0;
            bool bFound = false;

            //ParentID should be SOParentID (id for related record, if any) for only Parent AND
            //Child items that are related together.
            for (i = 0; i < this.Details.Count; i++)
            {
                bFound = false;
                // Lines whose ParentID is IDNull are skipped and stay top-level.
                if (this.Details[i].ParentID != IDNull)
                {
                    for (j = 0; j < this.Details.Count; j++)
                    {
                        if (this.Details[j].SODetailID == this.Details[i].ParentID && this.Details[j].SOID == this.Details[i].SOID && j != i)
                        {
                            // Example: a line whose parent SODetailID sits on the third detail
                            // gets ParentID 3; the j != i test keeps a line from matching itself.
                            this.Details[i].ParentID = (j + 1);
                            bFound = true;
                            break;
                        }
                    }
                    if (!bFound)
                    {
                        this.Details[i].ParentID = IDNull;
                    }
                }
            }

            //Remap all ParentIDs to that they reference the correct parent
            CoLongArrays arr0 = new CoLongArrays();
            CoLongArrays arr1 = new CoLongArrays();
            int[] arr = null;


            for (i = 0; i < this.Details.Count; i++)
            {
                arr = new int[2];
                // Each pair starts as [1-based position, parent position].
                arr[0] = i + 1;
                arr[1] = this.Details[i].ParentID;
                arr0.Add(arr);
            }

            //First Sort out all top level Parent-Only Items
            i = 0;
            while (i < arr0.Count)
            {
                // Pairs with parent 0 are top-level; they move to arr1 unchanged, so their second
                // element 0 now means depth 0.
                if (arr0[i][1] == 0)
                {
                    arr1.Add(arr0[i]);
                    arr0.Remove(i);
                }
                else
                {
                    i++;
                }
            }

            int x = 0;
            int iParentID = IDNull;
            // Repeats until every child pair is placed; this requires each remaining parent
            // reference to reach an entry that ends up in arr1, either directly or through other
            // children.
            while (arr0.Count > 0)
            {
                // Walking backwards keeps Remove(i) from shifting pairs this pass has not yet
                // visited.
                for (i = arr0.Count - 1; i >= 0; i--)
                {
                    //get parent id
                    iParentID = arr0[i][1];
                    // The code uses ValueIsInMe to find the placed entry for a position; -1 means
                    // the parent is not placed yet, so the child waits for a later pass.
                    x = arr1.ValueIsInMe(iParentID);
                    if (x > -1)
                    {
                        arr = new int[2];
                        arr[0] = arr0[i][0];
                        arr[1] = (arr1[x][1] + 1);

                        //add right after parent
                        arr1.AddAfterItem(arr, ref x);
                        arr0.Remove(i);
                    }
                }
            }

            for (i = 0; i < this.Details.Count; i++)
            {
                // SortOrder is the 1-based index of the line's entry in arr1, and Depth is that
                // entry's stored depth.
                x = arr1.ValueIsInMe(i + 1);
                this.Details[i].SortOrder = x + 1;
                this.Details[i].Depth = arr1[x][1];
            }
        }

        /// <summary>
        /// Negates the quantities of ship-tos and details, negates the discount, and negates the
        /// cost of non-stocked lines. Tax details are put into their void state when present.
        /// bSetForReverseTransaction is passed through to each detail's own ReverseQuantity.
        /// </summary>
        public void ReverseQuantity(bool bSetForReverseTransaction)
        {
            //Tax details are pre-calculated first so we don't have to worry about it.
            for (int i = 0; i < ShipTos.Count; i++)
            {
                ShipTos[i].ReverseQuantity();
            }
            // The currency value is negated by converting it to double and back.
            _curDiscount = (currency)(-(double)_curDiscount);
            for (int i = 0; i < Details.Count; i++)
            {
                Details[i].ReverseQuantity(bSetForReverseTransaction);
                if (Details[i].Stocked == false)
                {
                    Details[i].Cost = -Details[i].Cost;  //Set Cost Negative
                }
            }
            if (TaxDetails != null)
            {
                TaxDetails.SetForVoid();
            }
        }

        /// <summary>
        /// Defaults to a reversal not flagged for a reverse transaction.
        /// </summary>
        public void ReverseQuantity()
        {
            ReverseQuantity(false);
        }

        /// <summary>
        /// Loads the charge account only once, for a saved invoice with charge-account info and
        /// ChargeMethodID 1. The cast to object makes the null test a plain reference comparison,
        /// and later calls reuse the loaded account.
        /// </summary>
        public void LoadChargeAccountInfo()
        {
            if (InvoiceID != IDNull && ChargeAccountInfo.Length > 0 && ChargeMethodID == 1 && ((object)_objChargeAccount == null))
            {
                _objChargeAccount = new CoARChargeAccount();
                _objChargeAccount.LoadByTransaction(InvoiceID, CoARChargeAccount.enumChargeAccountDestType.cadtARInvoiceTransaction);
            }
        }

        /// <summary>
        /// Applies lReturnCodeID to every bin of each line with negative Quantity whose bin has a
        /// different return code. If the return code's stock type or warehouse differs, the bin
        /// moves to that warehouse's default bin. An overridden return cost is cleared when the
        /// code forbids overriding for that costing type and serialization. Every line, return or
        /// not, then refreshes its date members from its bins.
        /// </summary>
        public void SetReturnCode(int lReturnCodeID, int lDefWarehouseID, int lBranchID)
        {
            CoICReturnCode objReturnCode = null;
            CoIC objIC = new CoIC();
            CoICDetailBin objDetailBin = null;
            int iWarehouse = IDNull;
            bool bReturnCodeCanOverrideCost = false;

            objReturnCode = new CoICReturnCode();
            objReturnCode.Load(lReturnCodeID);

            for (int i = 0; i < Details.Count; i++)
            {
                // A negative Quantity is what identifies a return line here; bins already carrying
                // this return code are left untouched.
                if (Details[i].Quantity < 0)  //Return
                {
                    for (int j = 0; j < Details[i].FulfillBins.Count; j++)
                    {
                        objDetailBin = Details[i].FulfillBins[j];
                        if (objDetailBin.ReturnCodeID != lReturnCodeID)
                        {
                            objDetailBin.ReturnCodeID = lReturnCodeID;

                            // The warehouse comes from the return code for the fulfillment's
                            // BranchID, with lDefWarehouseID passed along.
                            iWarehouse = objReturnCode.GetWarehouseIDFromBranchID(BranchID, lDefWarehouseID);
                            // The line's StockTypeID, not the bin's, is compared with the return
                            // code's stock type.
                            if (Details[i].StockTypeID != objReturnCode.StockTypeID || iWarehouse != objDetailBin.WarehouseID)
                            {
                                objDetailBin.WarehouseID = iWarehouse;
                                objDetailBin.StockTypeID = objReturnCode.StockTypeID;

                                int whse = objDetailBin.WarehouseID;
                                int sT = objDetailBin.StockTypeID;
                                // Warehouse and stock type go in by ref, but only the returned
                                // BinID is stored before Populate.
                                objDetailBin.BinID = objIC.FindItemDefaultBinID("SOF", Details[i].ItemID, ref whse, ref sT);
                                objDetailBin.Populate();
                            }

                            // The override check uses the bin's warehouse costing type and whether
                            // the item is serialized; an existing override is only ever turned off
                            // here, never on.
                            bReturnCodeCanOverrideCost = objReturnCode.CostCanBeOverridden(objDetailBin.WarehouseCostingTypeID, Details[i].Item_obj.Serialized);

                            if (!bReturnCodeCanOverrideCost && objDetailBin.ReturnOverriddenCost)
                            {
                                objDetailBin.ReturnOverriddenCost = false;
                            }
                        }
                    }
                }

                // Runs for every line, so non-return lines also refresh their date members.
                Details[i].UpdateDateMembersFromBins();
            }
            objReturnCode = null;
            objIC = null;
        }

        /// <summary>
        /// Drops the equipment list; LoadTrackingEquipments builds a new one.
        /// </summary>
        public void ClearTrackingEquipments() 
        {
            _objTrEquipments = null;
        }

        /// <summary>
        /// Only when equipment tracking is enabled and details exist, builds a new list. It adds
        /// one entry per line that has a serial number, a quantity of exactly +1 or -1, an
        /// equipment object and an item tracking configuration. When tracking is disabled or
        /// details are null, the existing list is left as it is.
        /// </summary>
        private void LoadTrackingEquipments()
        {
            CoSCTrackingEquipment objTrackingEquipment = null;
            CoSCEquipment objEquipment = null;
        
            if (CoDBUtilities.ClientRegistry.EquipmentTrackingEnabled) //Create transaction trackings only for specific case, subsequentely removing the need for dynamic instantiation
            {
                if (_objDetails != null)
                {
                    _objTrEquipments = new CoSCTrackingEquipments();
                    for (int i = 0; i < _objDetails.Count; i++)
                    {             
                        if (_objDetails[i].SerialNumber.Length > 0 && System.Math.Abs(_objDetails[i].Quantity) == 1D)
                        {
                            objEquipment = _objDetails[i].get_Equipment();                   
                            if (objEquipment != null && _objDetails[i].Item_obj.TrackingConfigEquipID != IDNull)
                            {
                                objTrackingEquipment = _objTrEquipments.Create();
                                objTrackingEquipment.Equipment = objEquipment;
                                // The tracking detail ID is the line's 1-based position, so it
                                // matches only while the detail order stays the same.
                                objTrackingEquipment.TrackingTransDetailID = i + 1;
                                objTrackingEquipment.Quantity = _objDetails[i].Quantity;
                                objTrackingEquipment.TransBranchID = BranchID;
                                objTrackingEquipment.ShipTo = _objDetails[i].ShipTo;

                                // For Invoice editing, set the tracking details to insert history
                                if (_objDetails[i].InInvoiceEditMode && _objDetails[i].SerialNumber == _objDetails[i].OrigSerialNumber)
                                {
                                    // In invoice edit mode with an unchanged serial number, the
                                    // entry is set to insert a history record with text naming the
                                    // original invoice as edited.
                                    objTrackingEquipment.SetToInsertEzHistory(_objDetails[i].Serialized_EntryTypeID,
                                            "Invoice " + _strOrigInvoiceNumber + " Edited", "");
                                }

                                _objTrEquipments.Add(objTrackingEquipment);
                                objTrackingEquipment = null;
                            }
                            objEquipment = null;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Replaces all current lines with return lines built from each link marked DoImport, then
        /// links kit components to their kits. Each line's quantity is the negated ReturnQuantity.
        /// Stocked lines get a default bin in a chosen warehouse, and when exactly one bin results,
        /// it receives the link's original bin, cost and sales-order data. Returns true once all
        /// links are processed.
        /// </summary>
        public Boolean ImportTransactionLinks(CoSOTransactionLinks oTransactionLinks, Int32 lCustomerID, DateTime dDate, Int32 lPriceLevelID, Int32 lWarehouseID,
            Int32 lReturnCodeID, Int32 nReturnCodeWarehouseCostingTypeFlag, Boolean bUseOrigInvoiceWarehouses)
        {
            CoSOFulfillDetail objFulfillDetail = null;
            CoICDetailBin objDetailBin = null;
            CoICBin objAssembledBin = null;
            int nWarehouseID = IDNull;
            Results rs = null;
            SQLString str = null;

            //  clear out the lines
            _objDetails.Clear();

            for (int i = 0; i < oTransactionLinks.Count; i++)
            {
                if (oTransactionLinks[i].DoImport == true)
                {
                    //add lines
                    objFulfillDetail = Details.Create();
                    // A line number is assigned here so the new detail has one during setup.
                    AssignNextLineNumber(objFulfillDetail, Consts.INDEX_INVALID, IDNull);
                    objFulfillDetail.ItemID = oTransactionLinks[i].ItemID;
                    objFulfillDetail.ConvFactor = oTransactionLinks[i].ConvFactor;
                    objFulfillDetail.Description = objFulfillDetail.Item_obj.Description; //default to item so description err will be detected correctly
                    // Example: ReturnQuantity 3 gives Quantity, BillQuantity and ShipQuantity of
                    // -3, so the whole return is billed and shipped by default.
                    objFulfillDetail.Quantity = -oTransactionLinks[i].ReturnQuantity;
                    objFulfillDetail.BillQuantity = objFulfillDetail.Quantity; //Default to all items returned to be billed
                    objFulfillDetail.ShipQuantity = objFulfillDetail.Quantity; //Default to all items returned to be billed
                    objFulfillDetail.UMID = oTransactionLinks[i].UMID;
                    objFulfillDetail.UM = oTransactionLinks[i].UM;
                    // The price manager gets the item, price level, conversion factor, the
                    // negative quantity, the customer and the date.
                    objFulfillDetail.PriceManager.SetInfo(objFulfillDetail.ItemID, "", lPriceLevelID, 
                        objFulfillDetail.ConvFactor, objFulfillDetail.Quantity, lCustomerID, dDate);
                    objFulfillDetail.Price = objFulfillDetail.PriceManager.ComputePrice();
                    // A line counts as stocked when its item has an inventory code.
                    objFulfillDetail.Stocked = (objFulfillDetail.Item_obj.InventoryCodeID != IDNull);
                    objFulfillDetail.Canceled = 0;
                    objFulfillDetail.StockTypeID = 1;
                    objFulfillDetail.Price = oTransactionLinks[i].Price;
                    objFulfillDetail.DisplayPrice = oTransactionLinks[i].DisplayPrice;
                    objFulfillDetail.Discount = oTransactionLinks[i].Discount;
                    objFulfillDetail.EquipmentID = oTransactionLinks[i].EquipmentID;
                    objFulfillDetail.ContractID = oTransactionLinks[i].ContractID;
                    objFulfillDetail.BSABillForServices = oTransactionLinks[i].BSABillForServices;
                    objFulfillDetail.Bill = oTransactionLinks[i].Bill;
                    objFulfillDetail.Serialized = objFulfillDetail.Item_obj.Serialized;
                    objFulfillDetail.SerialNumber = oTransactionLinks[i].SerialNumber;
                    objFulfillDetail.SerialNumberWasAllocated = oTransactionLinks[i].SerialNumberWasAllocated;
                    objFulfillDetail.ContractItemLimitID = oTransactionLinks[i].ContractItemLimitID;
                    //Save all taxing GLIDs
                    objFulfillDetail.TaxFlagID = oTransactionLinks[i].TaxFlagID;
                    objFulfillDetail.TaxFlag = oTransactionLinks[i].TaxFlag;
                    objFulfillDetail.GLID = oTransactionLinks[i].GLID;
                    objFulfillDetail.UnearnedRevenueGLID = oTransactionLinks[i].UnearnedRevenueGLID;
                    objFulfillDetail.DeptID = oTransactionLinks[i].DeptID;
                    objFulfillDetail.CostGLID = oTransactionLinks[i].CostGLID;
                    objFulfillDetail.CostDeptID = oTransactionLinks[i].CostDeptID;
                    objFulfillDetail.CostAppliedGLID = oTransactionLinks[i].CostAppliedGLID;
                    objFulfillDetail.CostAppliedDeptID = oTransactionLinks[i].CostAppliedDeptID;
                    //.00287 Save Out Cost info
                    objFulfillDetail.OutCostRate = oTransactionLinks[i].OutCostRate;
                    objFulfillDetail.OutCostExtended = oTransactionLinks[i].OutCostExtended;
                    objFulfillDetail.UseBaseOutCost = oTransactionLinks[i].UseBaseOutCost;
                    objFulfillDetail.SODetailID = oTransactionLinks[i].SODetailID;
                    objFulfillDetail.SOID = oTransactionLinks[i].SOID;
                    objFulfillDetail.SONumber = oTransactionLinks[i].SONumber;
                    objFulfillDetail.ContractDetailID = oTransactionLinks[i].ContractDetailID;
                    objFulfillDetail.ContractDetailLinkFlag = oTransactionLinks[i].ContractDetailLinkFlag;
                    // The ship-to is added to this fulfillment's ship-to list and the same object
                    // is then referenced by the line.
                    ShipTos.AddWithCheck(oTransactionLinks[i].ShipTo);
                    objFulfillDetail.ShipTo = oTransactionLinks[i].ShipTo;
                    // Warranty groups are set up only when warranties are enabled and the item has
                    // warranties for dDate.
                    if (CoDBUtilities.ClientRegistry.WarrantyEnabled && objFulfillDetail.Item_obj.WarrantiesForDate(dDate))
                    {
                        objFulfillDetail.WarrantyGroup.Init(dDate, this.InvoiceTransactionTypeID);
                    }

                    // Non-stocked lines keep out-cost data on the line itself; stocked lines keep
                    // it on their single bin further down.
                    if (objFulfillDetail.Stocked == false)
                    {
                        objFulfillDetail.CalculatedOutCost = oTransactionLinks[i].CalculatedOutCost;
                        objFulfillDetail.OutCost = oTransactionLinks[i].OutCost;
                        objFulfillDetail.OverrideOutCost = oTransactionLinks[i].OverrideOutCost;
                    }
                    else
                    {
                        //get warehouse for ff detail
                        if (!bUseOrigInvoiceWarehouses)
                        {
                            // Without the original-warehouse option, every stocked line returns
                            // into lWarehouseID.
                            nWarehouseID = lWarehouseID;
                        }
                        else
                        {
                            //if orig. whse is valid as a return code override, then use that, else set to default.
                            if ((nReturnCodeWarehouseCostingTypeFlag & CoDBUtilities.GetWarehouseCostingTypeFlag(oTransactionLinks[i].WarehouseCostingTypeID)) != 0)
                            {
                                // The original warehouse is kept only when its costing-type flag
                                // shares a bit with nReturnCodeWarehouseCostingTypeFlag; otherwise
                                // lWarehouseID is used.
                                nWarehouseID = oTransactionLinks[i].WarehouseID;
                            }
                            else
                            {
                                nWarehouseID = lWarehouseID;
                            }
                        }

                        // SetDefaultBin receives the negative quantity, the chosen warehouse, the
                        // branch and the return code.
                        objFulfillDetail.SetDefaultBin(objFulfillDetail.ItemID, objFulfillDetail.StockTypeID,
                                objFulfillDetail.Quantity, nWarehouseID, BranchID, lReturnCodeID);

                        // Only a single default bin is filled in; with zero or several bins the
                        // line keeps whatever SetDefaultBin created.
                        if (objFulfillDetail.FulfillBins.Count == 1)
                        {
                            objDetailBin = objFulfillDetail.FulfillBins[0];
                            objDetailBin.ReturnCodeID = lReturnCodeID;
                            objDetailBin.OrigFulfillDetailBinID = oTransactionLinks[i].FulfillDetailBinID;
                            objDetailBin.AppliedFulfillDetailBinID = oTransactionLinks[i].AppliedFulfillDetailBinID;

                            // Pre .01544 Cached Result Caveat: For cached transactions, the applied fulfill must have been null
                            // since that data element was not something we actually persisted.
                            if (objDetailBin.AppliedFulfillDetailBinID == IDNull)
                            {
                                // When the link has no applied fulfillment bin, the original
                                // fulfillment bin stands in for it; the material bin gets the same
                                // treatment below.
                                objDetailBin.AppliedFulfillDetailBinID = oTransactionLinks[i].FulfillDetailBinID;
                            }

                            objDetailBin.OrigReportMaterialBinID = oTransactionLinks[i].ReportMaterialBinID;
                            objDetailBin.AppliedReportMaterialBinID = oTransactionLinks[i].AppliedReportMaterialBinID;
                            if (objDetailBin.AppliedReportMaterialBinID == IDNull)
                            {
                                objDetailBin.AppliedReportMaterialBinID = oTransactionLinks[i].ReportMaterialBinID;
                            }
                            objDetailBin.OrigVendorID = oTransactionLinks[i].VendorID;
                            objDetailBin.OrigReceiptDetailBinID = oTransactionLinks[i].POReceiptDetailBinID;
                            objDetailBin.OrigReceiptCost = oTransactionLinks[i].POReceiptCost;
                            objDetailBin.OrigUnitCost = oTransactionLinks[i].OrigUnitCost;
                            objDetailBin.ReturnOverriddenCost = false;  // Env. default is false;

                            // .00314 Out Cost Handled at Per-Bin Level
                            objDetailBin.CalculatedOutCost = oTransactionLinks[i].CalculatedOutCost;
                            objDetailBin.OutCost = oTransactionLinks[i].OutCost;
                            objDetailBin.OverrideOutCost = oTransactionLinks[i].OverrideOutCost;

                            // .00248 Touch Sales Order Source Info
                            objDetailBin.SourceDetailBinID = oTransactionLinks[i].SODetailBinID;
                            // For a linked sales-order bin, its quantities are read from
                            // SOOrderDetailBins with a parameterized query; the fields stay
                            // unchanged when the query fails, and the results are closed either
                            // way.
                            if (objDetailBin.SourceDetailBinID != IDNull)
                            {
                                str = new SQLString();
                                str.Append("SELECT * FROM SOOrderDetailBins WHERE SODetailBinID = [@SODetailBinID]");
                                str.addInt("@SODetailBinID", objDetailBin.SourceDetailBinID);
                                if (DG.DB.Connection.ExecuteSQLStringWithRs(str, out rs))
                                {
                                    objDetailBin.SourceDetailBinQuantity = rs.FieldValueDouble("Quantity");
                                    objDetailBin.SourceDetailBinCanceledQty = rs.FieldValueDouble("Canceled");
                                    objDetailBin.SourceDetailBinProcessedQty = rs.FieldValueDouble("Shipped");
                                    objDetailBin.SourceDetailBinFulfilledQty = rs.FieldValueDouble("Fulfilled");
                                    objDetailBin.SourceDetailBinBackOrderedQty = rs.FieldValueDouble("BackOrdered");
                                }
                                DG.DB.Connection.CloseResults(rs);
                                str = null;
                            }

                            // .00287 If Warehouse is somehow different from return warehouse and is the
                            // orig sales warehouse and bin is different from it's orig issued bin, then
                            // set the return bin to it.
                            if (oTransactionLinks[i].IsAssembledBin == false &&
                                oTransactionLinks[i].WarehouseID == objDetailBin.WarehouseID &&
                                oTransactionLinks[i].BinID != objDetailBin.BinID &&
                                oTransactionLinks[i].BinID != IDNull &&
                                oTransactionLinks[i].StockTypeID == objDetailBin.StockTypeID)
                            {
                                // The original issued bin is used instead when the link is not an
                                // assembled bin, its warehouse and stock type match the bin, and
                                // its BinID is set and differs.
                                objDetailBin.BinID = oTransactionLinks[i].BinID;
                                objDetailBin.Populate();
                            }
                            else if (oTransactionLinks[i].IsAssembledBin == true)
                            {
                                // objAssembledBin is declared outside the loop and passed by ref,
                                // so whatever GetAssembledBin leaves in it carries over to later
                                // assembled lines.
                                GetAssembledBin(ref objAssembledBin, objDetailBin.WarehouseID);
                                objDetailBin.BinID = objAssembledBin.BinID;
                                objDetailBin.Populate();
                            }

                            objDetailBin = null;
                        }
                    }

                    //recalculate UnitCost
                    objFulfillDetail.CalcOutCostExtended();

                    // Kit data and the link's line number are applied after costs, replacing the
                    // line number assigned earlier.
                    objFulfillDetail.KitComponentQuantity = oTransactionLinks[i].KitComponentQuantity;
                    objFulfillDetail.KitComponentWeighting = oTransactionLinks[i].KitComponentWeighting;
                    objFulfillDetail.ParentKitID = oTransactionLinks[i].ParentKitID;
                    objFulfillDetail.LineNumber = oTransactionLinks[i].LineNumber;

                    Details.Add(objFulfillDetail);
                    objFulfillDetail = null;
                }
            }

            //Make sure all components are grouped with kit, too
            for (int i = 0; i < Details.Count; i++)
            {
                // Each component whose ParentKitID equals a kit line's SODetailID gets that kit as
                // KitParent and is added to its KitComponents; every pair of lines is compared.
                if (Details[i].IsItemAKit)
                {
                    for (int j = 0; j < Details.Count; j++)
                    {
                        if (j != i && Details[j].ParentKitID == Details[i].SODetailID)
                        {
                            Details[j].KitParent = Details[i];
                            Details[i].KitComponents.Add(Details[j]);
                        }
                    }
                }
            }

            // Returns true on every path that completes.
            return true;
        }

        #endregion Methods

        #region Destructor

        /// <summary>
        /// The finalizer drops references to the owned collections and disposes the validation
        /// message object when one exists.
        /// </summary>
        ~CoSOFulfill()
        {
            _TaxDetails = null;
            _objDetails = null;
            _objFulfillDetailGroups = null;
            _oFulfillmentAccrualBases = null;
            Categories = null;
            Messages = null;
            AltSalesReps = null;
            _objTrEquipments = null;
            _oSOOrder = null;

            if ((object)_oValidateMessage != null)
            {
                _oValidateMessage.Dispose();
                _oValidateMessage = null;
            }
        }

        #endregion
    }

    #endregion
}
