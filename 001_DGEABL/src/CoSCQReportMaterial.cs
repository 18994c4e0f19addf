/*
 * Represents one material line on a service call report and persists it. It adds warehouse bin
 * allocations, out-cost pricing, warranty lookup and move-order linking to a sales item detail,
 * and writes to the SCQReportMaterials and SCQReportMaterialBins tables. InitData fills the line
 * from a result set, and Bins loads the bin rows on first access when CallID is positive.
 * CreateClone takes a snapshot that IsDirty, the serial-number checks and the lazy bin load
 * compare against or copy into. Store writes the header row, then serial allocations, then changed
 * bins; Delete removes bins, links, warranties and the row inside one transaction.
 */
using DG.Utils;

using DG.DB;
using DG.DB.Utils;
using DG.Resources;
using System;
using System.Text;
using System.Runtime.InteropServices;
using Newtonsoft.Json;

#pragma warning disable

namespace DG.EA.BL
{
    using DG.Environment;
    /// <summary>
    /// Registers the class for COM under this ProgId, so COM clients create it by that name rather
    /// than by the .NET type.
    /// </summary>
    [ProgId("CoSCQReportMaterial_NET.CoSCQReportMaterial")]
    public class CoSCQReportMaterial : CoSalesItemDetail, ICoCollectable
    {
        // constants
        private const string ME_NAME = "CoSCQReportMaterial";


        // public data
        public int CallID { get; set; } = 0;
        /// <summary>
        /// Item code text, filled from the "Item" column by Load and copied only by a complete
        /// clone.
        /// </summary>
        public string Item { get; set; } = string.Empty;
        /// <summary>
        /// Holds the status as text; the constructor sets it to the numeric text of Pending and
        /// Load overwrites it from the UsageStatus column, while UsageStatusID holds the value the
        /// logic tests.
        /// </summary>
        public string UsageStatus { get; set; } = string.Empty;
        /// <summary>
        /// Basic.DateNull means no required date; Store writes it through addZNDate.
        /// </summary>
        public DateTime ReqDate { get; set; } = Basic.DateNull;
        public Boolean Serialized { get; set; }
        public Boolean Returnable { get; set; }
        public currency OutCost { get; set; } = (currency)0;
        public currency OutCostExtended { get; set; } = (currency)0;
        public currency CalculatedOutCost { get; set; } = (currency)0;
        public currency EarnedAmount { get; set; } = (currency)0;
        public int InventoryCodeID { get; set; }
        public Boolean WarrantyStarted { get; set; }
        public Boolean IsWarrantied { get; set; }
        public int TransactionWarrantyID { get; set; } = 0;
        /// <summary>
        /// A public field rather than a property, loaded from ServiceCodeID and copied only when a
        /// complete clone is made.
        /// </summary>
        public int ServiceCodeID = 0;
        public int DeliveryMethodID { get; set; }

        /// <summary>
        /// When true, a non-stocked CalcOutCosts call leaves OutCost and OutCostExtended as they
        /// are unless it is asked to recalculate, and a recalculation sets this back to false.
        /// </summary>
        public Boolean OverrideOutCost { get; set; } = false;
        /// <summary>
        /// Overwritten from the item on every CalcOutCosts call, so a value assigned directly lasts
        /// only until the next calculation.
        /// </summary>
        public Boolean UseBaseOutCost { get; set; } = false;
        /// <summary>
        /// Backing store for OutCostManager, which creates the manager on first use when this is
        /// still null.
        /// </summary>
        public CoICOutCostManager _objOutCostManager { get; set; } = null;

        // Move Order attributes
        private Boolean _bMoveOrderDetail;
        /// <summary>
        /// Remarks are kept only while the line is a move-order detail; the
        /// MoveOrderLocationRemarks setter ignores assignments otherwise.
        /// </summary>
        private string _sMoveOrderLocationRemarks = "";
        /// <summary>
        /// Turning the move-order flag off clears the remarks and the linked index. A later
        /// MoveOrderLinkedDetailID assignment is then rejected, because that setter needs a valid
        /// index.
        /// </summary>
        public Boolean MoveOrderDetail
        {
            get { return _bMoveOrderDetail; }
            set
            {
                if (!value)
                {
                    _sMoveOrderLocationRemarks = "";
                    // Resetting the index here keeps a non-move-order line from carrying a link to
                    // another detail.
                    _iMoveOrderLinkedDetailIndex = Utils.Consts.INDEX_INVALID;
                }
                _bMoveOrderDetail = value;
            }
        }
        public string MoveOrderLocationRemarks
        {
            get { return _sMoveOrderLocationRemarks; }
            // Assignments are dropped silently unless MoveOrderDetail is already true, so set the
            // flag before the remarks.
            set { if (_bMoveOrderDetail) _sMoveOrderLocationRemarks = value; }
        }
        /// <summary>
        /// Load writes this field directly. The setter below would reset it to Basic.IDNull,
        /// because the index starts out invalid and is not saved.
        /// </summary>
        private int _iMoveOrderLinkedDetailID = Basic.IDNull;
        public int MoveOrderLinkedDetailID
        {
            get { return _iMoveOrderLinkedDetailID; }
            set
            {
                // Accepts the ID only for a move-order line that already has a linked index; any
                // other assignment stores Basic.IDNull instead.
                if (_bMoveOrderDetail && (_iMoveOrderLinkedDetailIndex != Utils.Consts.INDEX_INVALID))
                    _iMoveOrderLinkedDetailID = value;
                else
                    _iMoveOrderLinkedDetailID = Basic.IDNull;
            }
        }

        /// <summary>
        /// Position of the linked detail in its collection; it is not loaded from the database and
        /// starts as INDEX_INVALID.
        /// </summary>
        private int _iMoveOrderLinkedDetailIndex = Utils.Consts.INDEX_INVALID;
        public int MoveOrderLinkedDetailIndex
        {
            get { return _iMoveOrderLinkedDetailIndex; }
            set
            {
                // Accepts a valid index on a move-order line with positive quantity, or an invalid
                // index on a line with negative quantity; anything else becomes INDEX_INVALID. For
                // example, quantity 3 with index 2 stores 2, and quantity -1 with index 2 stores
                // INDEX_INVALID. Both branches reset the linked ID, so assign
                // MoveOrderLinkedDetailID after the index.
                if ((((_bMoveOrderDetail && (_dblQuantity > 0.0)) && (value != Utils.Consts.INDEX_INVALID))
                    || ((_dblQuantity < 0.0) && (value == Utils.Consts.INDEX_INVALID))))
                {
                    _iMoveOrderLinkedDetailIndex = value;
                    _iMoveOrderLinkedDetailID = Basic.IDNull;
                }
                else
                {
                    _iMoveOrderLinkedDetailIndex = Utils.Consts.INDEX_INVALID;
                    _iMoveOrderLinkedDetailID = Basic.IDNull;
                }
            }
        }

        private Int32 _iMoveOrderLinkedDetailCount = 0;
        /// <summary>
        /// Number of other details that refer to this one. Delete tests it for zero before it
        /// clears links that point at this detail.
        /// </summary>
        public Int32 MoveOrderLinkedDetailCount
        {
            get { return _iMoveOrderLinkedDetailCount; }
            set
            {
                // Only a move-order line with negative quantity accepts a count, and only when the
                // count is zero or more; other assignments leave the old value in place.
                if (_bMoveOrderDetail && (_dblQuantity < 0.0) && (value >= 0))
                    _iMoveOrderLinkedDetailCount = value;
            }
        }

        // warranty
        private CoICTransactionWarranty _oTransactionWarranty;
        public CoICTransactionWarranty TransactionWarranty
        {
            get { return _oTransactionWarranty; }
            set { _oTransactionWarranty = value; }
        }
        private DateTime _dtWarrantyEndDate = Basic.DateNull;
        public DateTime WarrantyEndDate
        {
            get { return _dtWarrantyEndDate; }
            set { _dtWarrantyEndDate = value; }
        }
        private double _dblWarrantyEndMeter = 0;
        public double WarrantyEndMeter
        {
            get { return _dblWarrantyEndMeter; }
            set { _dblWarrantyEndMeter = value; }
        }
        private double _dblPartsCovered = 0.0;
        public double PartsCovered
        {
            get { return _dblPartsCovered; }
            set { _dblPartsCovered = value; }
        }
        /// <summary>
        /// Shows "---" when no end date is known; otherwise the date in the current culture's short
        /// format.
        /// </summary>
        public string WarrantyEndDateForGUI
        {
            get
            {
                if (Basic.IsDateNull(_dtWarrantyEndDate))
                {
                    return ("---");
                }
                return (_dtWarrantyEndDate.ToShortDateString());
            }
        }
        public string WarrantyEndMeterForGUI
        {
            get
            {
                // A meter of exactly 0 counts as no meter limit and shows "---", the same as the
                // reset done by GetWarrantyExpiration when warranties are disabled.
                if (_dblWarrantyEndMeter == 0)
                {
                    return ("---");
                }
                return (_dblWarrantyEndMeter.ToString());
            }
        }

        private CoSCQReportMaterials _oWarrantyMaterials = null;
        public CoSCQReportMaterials WarrantyMaterials
        {
            get { return _oWarrantyMaterials; }
            set { _oWarrantyMaterials = value; }
        }
        private CoICTransactionWarrantyGroup _oWarrantyGroup = null;
        /// <summary>
        /// Created on first read, so callers always get an object. WarrantiesLoadInfo tests the
        /// field rather than this property, so it does nothing until something has read or set the
        /// group.
        /// </summary>
        public CoICTransactionWarrantyGroup WarrantyGroup
        {
            get
            {
                if (_oWarrantyGroup == null)
                {
                    _oWarrantyGroup = new CoICTransactionWarrantyGroup();
                }
                return (_oWarrantyGroup);
            }
            set { _oWarrantyGroup = value; }
        }

        // private data
        private int _lUsageStatusID = 0;
        /// <summary>
        /// Built by UpdateDateMembersFromBins as a list of warehouse and bin pairs separated by
        /// semicolons.
        /// </summary>
        private string _strWarehousesAndBinsForGUI = string.Empty;
        /// <summary>
        /// Set after the first WarehousesAndBinsForGUI read. Later bin edits show there only if
        /// UpdateDateMembersFromBins is called again directly.
        /// </summary>
        private Boolean _bDateMembersFromBinsInited;
        /// <summary>
        /// Report ID read by Load and passed to LoadBins to select this report's bin rows.
        /// </summary>
        private int _lReportID = 0;

        // private data
        private CoICDetailBins _oBins = null;
        /// <summary>
        /// Snapshot made by CreateClone; IsDirty, the serial-number checks and the lazy bin load
        /// compare against it or copy into it.
        /// </summary>
        private CoSCQReportMaterial _oClone = null;

        // public properties
        public int UsageStatusID
        {
            get { return _lUsageStatusID; }
            set
            {
                _lUsageStatusID = value;
            }
        }
        /// <summary>
        /// Loads bins on first access. A line with CallID of zero or less gets an empty collection
        /// and never queries the database.
        /// </summary>
        public override CoICDetailBins Bins
        {
            get
            {
                if (_oBins == null)
                {
                    _oBins = new CoICDetailBins();
                    // CallID is set by Load, so a line that has not been loaded stays with an
                    // empty bin list.
                    if (CallID > 0)
                    {
                        LoadBins(CallID, DetailID, _lReportID);
                        // Init individual bin clone
                        if (_oClone != null)
                        {
                            // When a snapshot already exists, it gets its own copies of the
                            // freshly loaded bins, so IsDirty starts out seeing no difference in
                            // the bins.
                            _oClone.CreateBins();
                            for (int i = 0; i < _oBins.Count; i++)
                            {
                                _oClone.Bins.Add(_oBins[i].CopyOf());
                            }
                        }
                    }
                }
                return (_oBins);
            }
            set
            {
                // Replacing the collection is not supported; callers change the collection
                // returned by the getter, or call CreateBins.
                throw new NotImplementedException("Bins set is not implemented.");
            }
        }
        public CoICOutCostManager OutCostManager
        {
            get
            {
                if (_objOutCostManager == null)
                {
                    _objOutCostManager = new CoICOutCostManager();
                }
                return (_objOutCostManager);
            }
        }
        public string WarehousesAndBinsForGUI
        {
            get
            {
                // Builds the display string once on the first read, which also triggers the lazy
                // bin load.
                if (!_bDateMembersFromBinsInited)
                {
                    UpdateDateMembersFromBins();
                    _bDateMembersFromBinsInited = true;
                }
                return _strWarehousesAndBinsForGUI;
            }
        }

        // internal members

        internal bool BinsObjectIsNothing
        {
            // Lets CloneOf check whether bins were ever loaded without firing the lazy database
            // load in the Bins getter.
            get { return _oBins == null; }
        }

        public CoSCQReportMaterial Clone
        {
            get { return _oClone; }
        }

        // Constructor
        public CoSCQReportMaterial()
        {
            // New lines start as Pending, both as ID and as its numeric text; Load replaces both.
            UsageStatusID = (int)UsageTypes.Pending;
            UsageStatus = ((int)UsageTypes.Pending).ToString();
        }


        // public members

        public void Dispose()
        {
            // Drops references to the price manager, bins, snapshot and cached item objects; the
            // finalizer calls this as well.
            _oICPriceManager = null;
            _oBins = null;
            _oClone = null;
            _oItem = null;
            _oItemWarehouse = null;
        }
        ~CoSCQReportMaterial()
        {
            Dispose();
        }
        /// <summary>
        /// Reads the warranty end date and end meter for one equipment and item as of the
        /// transaction date.
        /// </summary>
        public void GetWarrantyExpiration(int lEquipmentID, DateTime dtTransdate)
        {
            string strSQL = string.Empty;
            DG.DB.Results results = null;
            if (CoDBUtilities.ClientRegistry.WarrantyEnabled)
            {
                // Runs the IC_WarrantySummary procedure with the equipment ID, this line's item ID
                // and a quoted date, built as one command string.
                strSQL = "IC_WarrantySummary "
                       + lEquipmentID.ToString() + ","
                       + _lngItemID.ToString() + ","
                       + Basic.SQLQuotedDateString(dtTransdate);
                // Only the first returned row is read; when no row comes back, the end date and
                // meter keep their earlier values.
                if (Connection.GetResults(strSQL, out results) && results.HasMoreRecords())
                {
                    _dtWarrantyEndDate = results.NZFieldValueDateTime("WarrantyEndDate");
                    _dblWarrantyEndMeter = results.NZFieldValueDouble("WarrantyEndMeter");

                }
                Connection.CloseResults(results);
            }
            else
            {
                // With warranties switched off, both values are reset to their "none" forms, which
                // the GUI properties show as "---".
                _dblWarrantyEndMeter = 0;
                _dtWarrantyEndDate = DG.DB.Utils.Basic.DateNull;
            }
        }
        public void WarrantiesLoadInfo()
        {
            if (CoDBUtilities.ClientRegistry.WarrantyEnabled && _oWarrantyGroup != null)
            {
                // The quantity passed is in base units, Quantity times ConvFactor rounded by
                // Convert.ToInt32; for example 2.5 × 2 gives 5.
                _oWarrantyGroup.LoadItemWarranties(_lngItemID, -1, Convert.ToInt32(Quantity * ConvFactor));
                if (_oWarrantyGroup.TransactionWarranties.Count > 0)
                {
                    // CanTrackWarranties is called only when the load returned at least one
                    // transaction warranty.
                    _oWarrantyGroup.CanTrackWarranties();
                }
            }
        }
        /// <summary>
        /// Works out each bin's back-ordered quantity and returns the total through the ref
        /// argument, starting from zero. Only lines in Fulfill status back-order anything; every
        /// bin of any other line gets zero.
        /// </summary>
        private void ResetBackOrderedQty(ref double dblBackOrdered)
        {
            double dblTransferred = 0;
            dblBackOrdered = 0;
            if (Bins != null)
            {
                for (int i = 0; i < _oBins.Count; i++)
                {
                    if (_lUsageStatusID == (int)UsageTypes.Fulfill)
                    {
                        // intialize dblReceived
                        if (_oBins[i].ID > 0)
                        {
                            // Counts what has already arrived for this bin: purchase-order
                            // receipts converted to base units plus transfer-order quantities. A
                            // bin not yet saved (ID not positive) counts as nothing transferred.
                            dblTransferred = Connection.GetSingleDBValueNZDouble("SUM(Received * ConvFactor)", "POOrderDetailBins", "CallMaterialBinID = " + _oBins[i].ID.ToString());
                            dblTransferred += Connection.GetSingleDBValueNZDouble("SUM(Transfered)", "ICTransferOrderDetails", "CallMaterialBinID = " + _oBins[i].ID.ToString());
                        }
                        else
                        {
                            dblTransferred = 0;
                        }

                        // Back-ordered quantity is quantity minus canceled minus transferred,
                        // floored at zero. For example 10 − 2 − 4 gives 6, while 10 − 2 − 9 gives
                        // 0.
                        if (_oBins[i].Quantity - _oBins[i].CanceledQty - dblTransferred > 0)
                        {
                            _oBins[i].BackOrderedQty = _oBins[i].Quantity - _oBins[i].CanceledQty - dblTransferred;
                        }
                        else
                        {
                            _oBins[i].BackOrderedQty = 0;
                        }
                        dblBackOrdered += _oBins[i].BackOrderedQty;
                    }
                    else
                    {
                        _oBins[i].BackOrderedQty = 0;
                    }
                }
            }
        }
        /// <summary>
        /// Sets out costs for the line. The rate comes from the out-cost manager for the sales rep,
        /// the item's out-cost group and the date.
        /// </summary>
        public void CalcOutCosts(int lSalesRepID, DateTime dDate, Boolean bRecalculate)
        {
            currency cTemp = (currency)0;
            // The rate is looked up once per object and then reused, unless bRecalculate asks for
            // a fresh lookup.
            if (!bRateQueried_CalcOutCosts || bRecalculate)
            {
                OutCostRate = OutCostManager.CalcOutCostRate(ref lSalesRepID, GetItem_obj().OutCostGroupID, dDate);
                bRateQueried_CalcOutCosts = true;
            }

            UseBaseOutCost = GetItem_obj().UseBaseOutCost;
            if (Stocked)
            {
                for (int i = 0; i < Bins.Count; i++)
                {
                    // Bins that have no item ID yet take the line's item ID before they calculate
                    // their own out cost.
                    if (Bins[i].ItemID == 0)
                    {
                        Bins[i].ItemID = _lngItemID;
                    }

                    // A serial number is passed only for bins with positive quantity; return bins
                    // get an empty string.
                    Bins[i].CalcOutCosts(OutCostRate, UseBaseOutCost, GetItem_obj().BaseOutCost, Bins[i].Quantity > 0 ? Bins[i].SerialNumber : string.Empty, bRecalculate);
                }
            }
            else
            {
                // Rounds (1 + rate) × base cost to cents, where the base is the item's base out
                // cost or the line's unit cost. For example a rate of 0.15 on 20.00 gives 23.00.
                // In this branch, OutCostExtended is recomputed only when OutCost is replaced; the
                // stocked branch leaves it to CalcOutCostExtended.
                CalculatedOutCost = (currency)Math.Round((1.0 + OutCostRate) * ((double)(UseBaseOutCost ? GetItem_obj().BaseOutCost : UnitCost)), 2);
                // A manual override survives an ordinary recalculation; with bRecalculate the
                // calculated value wins and the override flag is cleared.
                if (bRecalculate || !OverrideOutCost)
                {
                    OutCost = CalculatedOutCost;
                    OutCostExtended = (currency)Math.Round((double)OutCost * Quantity * ConvFactor, 2);
                    OverrideOutCost = false;
                }
            }
        }
        public void CalcOutCosts(int lSalesRepID, DateTime dDate)
        {
            this.CalcOutCosts(lSalesRepID, dDate, false);
        }
        /// <summary>
        /// Recomputes the extended out cost, from the bins for stocked lines and from the line
        /// fields otherwise.
        /// </summary>
        public void CalcOutCostExtended()
        {
            OutCostExtended = (currency)0;
            if (Stocked)
            {
                for (int i = 0; i < Bins.Count; i++)
                {
                    // Each bin adds out cost × (quantity − canceled) × conversion factor, rounded
                    // to cents before it is summed. For example 2.50 × (5 − 1) × 2 adds 20.00.
                    OutCostExtended += (currency)Math.Round((double)Bins[i].OutCost * (Bins[i].Quantity - Bins[i].CanceledQty) * Bins[i].ConvFactor, 2);
                }
            }
            else
            {
                OutCostExtended = (currency)Math.Round((double)OutCost * Quantity * ConvFactor, 2);
            }
        }
        /// <summary>
        /// Replaces any existing bins with an empty collection; the Bins getter uses this on the
        /// snapshot before it copies loaded bins in.
        /// </summary>
        public void CreateBins()
        {
            _oBins = new CoICDetailBins();
        }
        /// <summary>
        /// Entry point for filling a line from a result set; it only forwards to Load.
        /// </summary>
        internal void InitData(DG.DB.Results rs)
        {
            Load(rs);
        }
        /// <summary>
        /// Copies one result row into the line. A null result set leaves every field at its
        /// default.
        /// </summary>
        private void Load(DG.DB.Results rs)
        {
            string strSKU = string.Empty;
            if (rs != null)
            {
                CallID = rs.FieldValueInt("CallID");
                ItemID = rs.FieldValueInt("ItemID");
                DetailID = rs.FieldValueInt("DetailID");
                SerialNumber = rs.FieldValueString("SerialNumber");
                Description = rs.FieldValueString("Description");
                Quantity = rs.FieldValueDouble("Quantity");

                UMID = rs.FieldValueInt("UMID");
                UM = rs.FieldValueString("UM");
                ConvFactor = rs.FieldValueDouble("ConvFactor");

                Price = rs.FieldValueCurrency("Price");
                Discount = rs.FieldValueDouble("Discount");

                Bill = rs.FieldValueBool("Bill");
                Stocked = rs.FieldValueBool("Stocked");
                DeptID = rs.NZFieldValueInt("DeptID");
                TaxFlagID = rs.NZFieldValueInt("TaxFlagID");
                TaxFlag = rs.NZFieldValueInt("TaxFlag");
                Cost = rs.FieldValueCurrency("Cost");
                UnitCost = rs.FieldValueCurrency("UnitCost");
                StockTypeID = rs.NZFieldValueInt("StockTypeID");
                // Price source and system price go into the inherited price manager rather than
                // into fields on this class.
                PriceManager.PriceSourceID = rs.FieldValueInt("PriceSourceID");
                PriceManager.SystemComputedPrice = rs.FieldValueCurrency("SystemComputedPrice");
                Item = rs.FieldValueString("Item");
                ItemDesc = rs.FieldValueString("ItemDesc");
                Serialized = (bool)rs.FieldValueBool("Serialized");
                WarrantyStarted = rs.FieldValueBool("WarrantyStarted");
                IsWarrantied = rs.FieldValueBool("IsWarrantied");
                TransactionWarrantyID = rs.NZFieldValueInt("TransactionWarrantyID");
                UsageStatus = rs.FieldValueString("UsageStatus");
                // Writes the backing field directly. LoadBins later reads UsageStatusID, so the
                // status must be loaded before Bins is first accessed.
                _lUsageStatusID = rs.FieldValueInt("UsageStatusID");
                ReqDate = rs.NZFieldValueDateTime("ReqDate");
                DeliveryMethodID = rs.NZFieldValueInt("DeliveryMethodID");
                InventoryCodeID = rs.NZFieldValueInt("InventoryCodeID");
                ServiceCodeID = rs.NZFieldValueInt("ServiceCodeID");
                Returnable = rs.FieldValueBool("IsReturnable");
                _lReportID = rs.FieldValueInt("ReportID");

                // v2022 Q1
                _bMoveOrderDetail = rs.FieldValueBool("MoveOrderDetail");
                // The move-order fields go straight into their backing fields, skipping the setter
                // rules that depend on the linked index, which is never loaded.
                _sMoveOrderLocationRemarks = rs.NZFieldValueString("MoveOrderLocation");
                _iMoveOrderLinkedDetailID = rs.NZFieldValueInt("MoveOrderLinkedDetailID");
                _iMoveOrderLinkedDetailCount = rs.NZFieldValueInt("MoveOrderLinkedDetailCount");
            }
        }
        /// <summary>
        /// Replaces the bin collection with the rows returned by SC_GetCallReportMaterialBinsInfo
        /// for this call, detail and report; each row becomes one bin in returned order.
        /// </summary>
        private void LoadBins(int lCallID, int lDetailID, int lReportID)
        {
            Results rs = null;
            CoICDetailBin objBin = null;
            string strSQL = string.Empty;
            _oBins = new CoICDetailBins();

            strSQL = "SC_GetCallReportMaterialBinsInfo " + lCallID.ToString() + "," + lDetailID.ToString() + "," + lReportID.ToString();
            if (Connection.GetResults(strSQL, out rs))
            {
                while (rs.HasMoreRecords())
                {
                    objBin = new CoICDetailBin();

                    objBin.ID = (int)rs.NZFieldValueInt("CallMaterialBinID");
                    objBin.WarehouseID = (int)rs.FieldValueInt("WarehouseID");
                    objBin.Warehouse = rs.FieldValueString("Warehouse");
                    objBin.WarehouseDesc = rs.FieldValueString("WarehouseDesc");
                    objBin.BranchID = (int)rs.FieldValueInt("WarehouseBranchID");
                    // Division is not read from the row; every loaded bin gets the main division
                    // of the general ledger.
                    objBin.DivisionID = CoConnection.Instance.GL.Divisions.MainDivisionID;

                    objBin.BinID = (int)rs.FieldValueInt("BinID");
                    objBin.Bin = rs.FieldValueString("Bin");
                    objBin.BinDesc = rs.FieldValueString("BinDesc");

                    objBin.Quantity = rs.FieldValueDouble("Quantity");
                    objBin.CanceledQty = rs.FieldValueDouble("Canceled");
                    objBin.OrderedQty = rs.FieldValueDouble("Ordered");
                    objBin.ReceivedQty = rs.FieldValueDouble("Received");
                    objBin.BackOrderedQty = rs.FieldValueDouble("BackOrdered");
                    objBin.LinkedPurchaseOrderExists = rs.FieldValueBool("LinkedPurchaseOrderExists");

                    // For Material Transfers w/Fulfill
                    objBin.TransferOrderedQty = rs.FieldValueDouble("TransferOrdered");
                    objBin.TransferedQty = rs.FieldValueDouble("Transfered");
                    objBin.LinkedTransferOrderExists = rs.FieldValueBool("LinkedTransferOrderExists");

                    objBin.StockTypeID = (int)rs.FieldValueInt("StockTypeID");
                    // Records the warehouse as it was loaded, so a later warehouse change on the
                    // bin can be told apart from the stored one.
                    objBin.OrigDBWarehouseID = objBin.WarehouseID;
                    // Setup starting point for CDBIN.DBAllocated, CBIN.Allocated, _oQtyDiff
                    if ((objBin.StockTypeID == (int)StockTypes.StockType) && (objBin.Quantity > 0) && (UsageStatusID != (int)UsageTypes.Fulfill))
                    {
                        objBin.OrigDBAllocated = (objBin.Quantity - objBin.CanceledQty);
                    }

                    objBin.Notes = rs.FieldValueString("Notes");
                    objBin.ReturnCodeID = (int)rs.NZFieldValueInt("ReturnCodeID");
                    objBin.ReturnOverriddenCost = rs.FieldValueBool("OverriddenCost");
                    objBin.ReturnUnitCost = rs.FieldValueCurrency("ReturnCost");
                    objBin.OrigUnitCost = rs.FieldValueCurrency("OrigCost");
                    objBin.OrigVendorID = (int)rs.NZFieldValueInt("OrigVendorID");
                    objBin.OrigReceiptDetailBinID = (int)rs.NZFieldValueInt("OrigReceiptDetailBinID");
                    objBin.OrigReceiptCost = rs.FieldValueCurrency("OrigReceiptCost");
                    objBin.OrigFulfillDetailBinID = (int)rs.NZFieldValueInt("OrigFulfillDetailBinID");
                    objBin.OrigReportMaterialBinID = (int)rs.NZFieldValueInt("OrigReportMaterialBinID");
                    _oBins.Add(objBin);
                    objBin = null;

                    rs.MoveNext();
                }
            }
            // Results are closed after the loop whether or not the query returned rows.
            Connection.CloseResults(rs);
        }

        /// <summary>
        /// Saves the line and its bins and returns the detail ID the line ends up with. The
        /// argument i is the line's position, used to number new rows.
        /// </summary>
        internal int Store(int lCallID, int i, string strCallNumber)
        {
            int lDetailID = 0;
            int lSeqNum = 0;

            SQLStatement cmdContent = null;
            Command cmdMaterialQ = null;
            double dblBackOrdered = 0;
            Boolean bUsingPurcs = false;

            // v2022 Q1
            Boolean bIsNewOrNewFulfilled = false;  // SCQMat has a new parent SCQReport (SCQR), or was moved from another SCQR's pool as a Fulfill
            Boolean bIsMoved = false;              // SCQMat detail is moved; the bins should follow

            // New lines, and move-order lines whose DetailID is below their linked detail's ID,
            // are renumbered from their position: position 4 gives 5. Any other line keeps its
            // DetailID.
            if ((DetailID == 0) || (MoveOrderDetail && DetailID < MoveOrderLinkedDetailID))
            {
                lSeqNum = (i + 1);
            }
            else
            {
                lSeqNum = DetailID;
            }
            // A line with a snapshot and no changes is skipped, but the caller still gets its
            // sequence number.
            if (!IsDirty())
            {
                return lSeqNum;
            }
            // Back-ordered totals are recalculated only when bins have been loaded; otherwise the
            // BackOrdered column is not written at all.
            if (_oBins != null)
            {
                ResetBackOrderedQty(ref dblBackOrdered);
            }
            bUsingPurcs = false;

            // v2022 Q1
            bIsNewOrNewFulfilled = (DetailID == 0) || (MoveOrderDetail && DetailID < MoveOrderLinkedDetailID);
            // Renumbered lines are inserted as new rows. Moved lines are also flagged so that
            // their bins are rewritten under the new number and the old header row is deleted
            // afterwards.
            bIsMoved = (MoveOrderDetail && DetailID < MoveOrderLinkedDetailID);

            cmdContent = new SQLStatement();
            cmdContent.Reset("SCQReportMaterials");
            cmdContent.addInt("CallID", lCallID);
            cmdContent.addInt("DetailID", lSeqNum);
            cmdContent.addZNInt("ItemID", ItemID);
            cmdContent.addString("SerialNumber", SerialNumber);
            cmdContent.addString("Description", Description);
            cmdContent.addDouble("Quantity", Quantity);
            cmdContent.addInt("UMID", UMID);
            cmdContent.addString("UM", UM);
            cmdContent.addDouble("ConvFactor", ConvFactor);
            cmdContent.addCurrency("Price", Price);
            cmdContent.addDouble("Discount", Discount);
            cmdContent.addBool("Bill", Bill);
            cmdContent.addBool("Stocked", Stocked);
            cmdContent.addZNInt("DeptID", DeptID);
            cmdContent.addZNInt("TaxFlagID", TaxFlagID);
            cmdContent.addInt("TaxFlag", TaxFlag);
            cmdContent.addCurrency("Cost", Cost);
            cmdContent.addCurrency("UnitCost", UnitCost);
            cmdContent.addZNInt("StockTypeID", StockTypeID);
            cmdContent.addInt("PriceSourceID", PriceManager.PriceSourceID);
            cmdContent.addCurrency("SystemComputedPrice", PriceManager.SystemComputedPrice);
            cmdContent.addBool("WarrantyStarted", WarrantyStarted);
            cmdContent.addBool("IsWarrantied", IsWarrantied);
            cmdContent.addZNInt("TransactionWarrantyID", TransactionWarrantyID);
            cmdContent.addInt("UsageStatusID", UsageStatusID);
            if (_oBins != null)
            {
                // Lines that are not in Fulfill status write zero back-ordered quantity, and the
                // flag makes every bin written below store zero as well.
                if (_lUsageStatusID != (int)UsageTypes.Fulfill)
                {
                    bUsingPurcs = true;
                    cmdContent.addDouble("BackOrdered", 0);
                }
                else
                {
                    cmdContent.addDouble("BackOrdered", dblBackOrdered);
                }
            }
            cmdContent.addZNDate("ReqDate", ReqDate);
            cmdContent.addZNInt("DeliveryMethodID", DeliveryMethodID);
            cmdContent.addZNInt("ContractItemLimitID", ContractItemLimitID);
            // Move-order columns are written only when the flag is set; otherwise the update
            // leaves those columns unchanged.
            if (_bMoveOrderDetail)
            {
                cmdContent.addBool("MoveOrderDetail", _bMoveOrderDetail);
                cmdContent.addZNInt("MoveOrderLinkedDetailID", _iMoveOrderLinkedDetailID);
                cmdContent.addZNString("MoveOrderLocation", _sMoveOrderLocationRemarks);
            }
            cmdContent.addString("UpdatorID", Common.AppUserName);
            cmdContent.addPreparedString("LastUpdate", "GETDATE()");

            // Inserts carry a CreatorID, while updates match on CallID and the sequence number and
            // leave the creator unchanged.
            if (bIsNewOrNewFulfilled)
            {
                cmdContent.addString("CreatorID", Common.AppUserName);
                Connection.ExecuteStatement(cmdContent, SQLStatement.StatementType.Insert, false);
            }
            else
            {
                cmdContent.Where.Append("CallID = [@CallID] AND DetailID = [@DetailID]");
                cmdContent.Where.addInt("@CallID", lCallID);
                cmdContent.Where.addInt("@DetailID", lSeqNum);
                Connection.ExecuteStatement(cmdContent, SQLStatement.StatementType.Update);
            }

            // For SerialNumber allocation; we now look at CoOrder.SerialNumberAllocateOnOrder property
            if (SerialNumberHasChanged())
            {
                // The new serial number is marked allocated against this call. Allocation counts
                // as a return when quantity is negative.
                if (AllocateSerialNumber())
                {
                    cmdMaterialQ = new Command();
                    cmdMaterialQ.SetProcedure("IC_SerialNumberSetAllocated", 8);  // 8 Params
                    cmdMaterialQ.AddInt("@vi_ItemID", _lngItemID);
                    cmdMaterialQ.AddString("@vs_SerialNumber", SerialNumber, 64);
                    cmdMaterialQ.AddBool("@vb_Allocate", true);
                    cmdMaterialQ.AddBool("@vb_AllocateForReturn", ((Quantity < 0))); // only true when quantity is negative on non-move order transaction
                    cmdMaterialQ.AddString("@vs_UserID", Common.AppUserName, 16);
                    cmdMaterialQ.AddString("@vs_LinkedTransactionNumber", strCallNumber, 64);
                    cmdMaterialQ.AddInt("@vi_SOID", 0);
                    cmdMaterialQ.AddInt("@vi_CallID", lCallID);
                    Connection.ExecuteCommand(cmdMaterialQ);
                    cmdMaterialQ = null;
                }
                // The snapshot's serial number is released for lines that already existed.
                // Changing an existing line from serial A to B allocates B and releases A.
                if (CancelAllocateSerialNumber())
                {
                    cmdMaterialQ = new Command();
                    cmdMaterialQ.SetProcedure("IC_SerialNumberSetAllocated", 8);  // 8 Params
                    cmdMaterialQ.AddInt("@vi_ItemID", _lngItemID);
                    cmdMaterialQ.AddString("@vs_SerialNumber", _oClone.SerialNumber, 64);
                    cmdMaterialQ.AddBool("@vb_Allocate", false);
                    cmdMaterialQ.AddBool("@vb_AllocateForReturn", ((Quantity < 0))); // only true when quantity is negative on non-move order transaction
                    cmdMaterialQ.AddString("@vs_UserID", Common.AppUserName, 16);
                    cmdMaterialQ.AddString("@vs_LinkedTransactionNumber", strCallNumber, 64);
                    cmdMaterialQ.AddInt("@vi_SOID", 0);
                    cmdMaterialQ.AddInt("@vi_CallID", lCallID);
                    Connection.ExecuteCommand(cmdMaterialQ);
                    cmdMaterialQ = null;
                }
            }
            if (_oBins != null)
            {
                for (int b = 0; b < Bins.Count; b++)
                {
                    // A line without a DetailID treats every bin as new, so bins that came with an
                    // ID are inserted instead of updating rows they were copied from.
                    if (DetailID == 0 && Bins[b].ID != 0)
                    {
                        Bins[b].ID = 0;
                    }

                    // Bins are written when new, changed by their own IsDirty, or when the line
                    // moved, so that moved bins are rewritten with the new DetailID.
                    if ((Bins[b].ID == 0) || (Bins[b].IsDirty() || bIsMoved))
                    {
                        cmdContent.Reset("SCQReportMaterialBins");
                        cmdContent.addInt("CallID", lCallID);
                        cmdContent.addInt("DetailID", lSeqNum);
                        cmdContent.addInt("ItemID", ItemID);
                        cmdContent.addInt("WarehouseID", Bins[b].WarehouseID);
                        cmdContent.addInt("BinID", Bins[b].BinID);
                        cmdContent.addDouble("Quantity", Bins[b].Quantity);
                        cmdContent.addDouble("ConvFactor", Bins[b].ConvFactor);
                        cmdContent.addDouble("Canceled", Bins[b].CanceledQty);
                        // Mirrors the header: in non-Fulfill status every bin stores zero
                        // back-ordered quantity, otherwise the value from ResetBackOrderedQty.
                        if (bUsingPurcs)
                        {
                            cmdContent.addDouble("BackOrdered", 0);
                        }
                        else
                        {
                            cmdContent.addDouble("BackOrdered", Bins[b].BackOrderedQty);
                        }
                        cmdContent.addString("Notes", Bins[b].Notes);
                        cmdContent.addZNInt("ReturnCodeID", Bins[b].ReturnCodeID);
                        cmdContent.addInt("StockTypeID", Bins[b].StockTypeID);
                        cmdContent.addBool("OverriddenCost", Bins[b].ReturnOverriddenCost);
                        cmdContent.addCurrency("ReturnCost", Bins[b].ReturnUnitCost);
                        cmdContent.addCurrency("OrigCost", Bins[b].OrigUnitCost);
                        cmdContent.addZNInt("OrigVendorID", Bins[b].OrigVendorID);
                        cmdContent.addZNInt("OrigReceiptDetailBinID", Bins[b].OrigReceiptDetailBinID);
                        cmdContent.addCurrency("OrigReceiptCost", Bins[b].OrigReceiptCost);
                        cmdContent.addZNInt("OrigFulfillDetailBinID", Bins[b].OrigFulfillDetailBinID);
                        cmdContent.addZNInt("OrigReportMaterialBinID", Bins[b].OrigReportMaterialBinID);
                        cmdContent.addString("UpdatorID", Common.AppUserName);
                        cmdContent.addPreparedString("LastUpdate", "GETDATE()");
                        // New bins are inserted; existing bins are updated by their
                        // CallMaterialBinID, which for a moved line changes their DetailID to the
                        // new sequence number.
                        if (Bins[b].ID == 0)
                        {
                            cmdContent.addString("CreatorID", Common.AppUserName);
                            Connection.ExecuteStatement(cmdContent, SQLStatement.StatementType.Insert, false);
                        }
                        else
                        {
                            cmdContent.Where.Append("CallMaterialBinID = [@CallMaterialBinID]");
                            cmdContent.Where.addInt("@CallMaterialBinID", Bins[b].ID);
                            Connection.ExecuteStatement(cmdContent, SQLStatement.StatementType.Update);
                        }
                    }
                }
            }
            // After the moved line and its bins are written under the new number, the header row
            // under the old DetailID is deleted.
            if (bIsMoved)
            {
                cmdContent.Reset("SCQReportMaterials");
                cmdContent.Where.Append("CallID = [@CallID] AND DetailID = [@DetailID]");
                cmdContent.Where.addInt("@CallID", lCallID);
                cmdContent.Where.addInt("@DetailID", DetailID);
                Connection.ExecuteStatement(cmdContent, SQLStatement.StatementType.Delete);
            }
            // DetailID changes only at the end, because the serial and bin checks above depend on
            // whether DetailID was still 0 when Store began.
            DetailID = lSeqNum;
            lDetailID = lSeqNum;

            cmdContent = null;

            return lDetailID;
        }
        /// <summary>
        /// Reports true when the line has a serial number and is either new or differs from the
        /// snapshot's serial. An emptied serial number returns false, so Store makes no allocation
        /// calls for it.
        /// </summary>
        private Boolean SerialNumberHasChanged()
        {
            // If a Serial Number was Added
            Boolean bSerialHasChanged = false;
            if (SerialNumber.Length > 0)
            {

                if ((DetailID == 0) || ((_oClone != null) && (SerialNumber != _oClone.SerialNumber)))
                {
                    bSerialHasChanged = true;
                }
            }
            return bSerialHasChanged;
        }
        private Boolean AllocateSerialNumber()
        {
            return SerialNumberHasChanged() && (SerialNumber.Length > 0);
        }
        private Boolean CancelAllocateSerialNumber()
        {
            Boolean bCancelAllocate = false;
            bCancelAllocate = false;
            // Only lines that already existed can release a serial number, and only when the
            // snapshot had one.
            if (DetailID > 0)
            {
                bCancelAllocate = (_oClone.SerialNumber.Length > 0);
            }
            return bCancelAllocate;
        }
        /// <summary>
        /// Removes the line and everything that hangs off it inside one transaction.
        /// </summary>
        public Boolean Delete()
        {
            Boolean bInTrans = false;
            try
            {
                string strSQL = string.Empty;
                Command cmdMaterialQ = null;

                // Every statement below runs in the transaction started here; reading Bins can
                // first load the bin rows from the database.
                Connection.BeginTrans("CoSCQReportMaterial.Delete",ref bInTrans);

                for (int i = 0; i < Bins.Count; i++)
                {
                    strSQL = "";

                    // Purchase-order links are removed by a procedure that also receives a note
                    // and an e-mail subject and body taken from the message resources.
                    if (Bins[i].LinkedPurchaseOrderExists)
                    {
                        cmdMaterialQ = new Command();
                        cmdMaterialQ.SetProcedure("SC_QReportMaterial_RemovePOLink", 5);  // 5 Params
                        cmdMaterialQ.AddInt("@vi_CallMaterialBinID", Bins[i].ID);
                        cmdMaterialQ.AddString("@vs_UserID", Common.AppUserName, 8);
                        cmdMaterialQ.AddString("@vs_Note", Resources.Strings.MessageStringGet(ME_NAME, "OrderedItemRemovedFromServiceCallMessage"), 3000);
                        cmdMaterialQ.AddString("@vs_EmailSubject", Resources.Strings.MessageStringGet(ME_NAME, "OrderedItemRemovedFromServiceCallSubject"), 255);
                        cmdMaterialQ.AddString("@vs_EmailMessage", Resources.Strings.MessageStringGet(ME_NAME, "OrderedItemRemovedFromServiceCallMessage"), 4000);
                        Connection.ExecuteCommand(cmdMaterialQ);
                        cmdMaterialQ = null;
                    }
                    // Linked transfer-order rows are kept. Their transaction number gets a
                    // "[Del]-" prefix and their bin link is cleared before the bin row goes.
                    if (Bins[i].LinkedTransferOrderExists)
                    {
                        strSQL = " UPDATE ICTransferOrderDetails SET LinkedTransactionNumber = '[Del]-' + LinkedTransactionNumber, CallMaterialBinID = NULL WHERE CallMaterialBinID = " + Bins[i].ID.ToString() + "\r\n";
                    }
                    // The transfer update, when present, and the bin delete are sent together as
                    // one batch for each bin.
                    strSQL += " DELETE FROM SCQReportMaterialBins WHERE CallMaterialBinID = " + Bins[i].ID.ToString();
                    Connection.Execute(strSQL);
                }

                // For SerialNumber deallocation; we now look at CoOrder.SerialNumberAllocateOnOrder property
                if (SerialNumber.Length > 0)
                {
                    cmdMaterialQ = new Command();
                    cmdMaterialQ.SetProcedure("IC_SerialNumberSetAllocated", 8);  // 8 Params
                    cmdMaterialQ.AddInt("@vi_ItemID", _lngItemID);
                    cmdMaterialQ.AddString("@vs_SerialNumber", SerialNumber, 64);
                    cmdMaterialQ.AddBool("@vb_Allocate", false);
                    cmdMaterialQ.AddBool("@vb_AllocateForReturn", false);
                    cmdMaterialQ.AddString("@vs_UserID", Common.AppUserName, 16);
                    cmdMaterialQ.AddString("@vs_LinkedTransactionNumber", string.Empty, 64);
                    cmdMaterialQ.AddInt("@vi_SOID", 0);
                    cmdMaterialQ.AddInt("@vi_CallID", CallID);
                    Connection.ExecuteCommand(cmdMaterialQ);
                    cmdMaterialQ = null;
                }

                // Warranty rows for this call and detail are deleted before the header row.
                strSQL = "DELETE FROM SCQReportMaterialWarranties WHERE CallID = " + CallID.ToString() + " AND DetailID = " + DetailID.ToString();
                Connection.Execute(strSQL);

                // v2022 Q1 delete the SCQReportMaterial or reset parent's connection count if 0 references to move order fulfillment
                if (MoveOrderLinkedDetailCount == 0)
                {
                    // When no other details are counted as linked, any line on the same call that
                    // still points at this detail has its link cleared.
                    strSQL = "UPDATE SCQReportMaterials SET MoveOrderLinkedDetailID = NULL WHERE CallID = " + CallID.ToString() + " AND MoveOrderLinkedDetailID = " + DetailID.ToString();
                    Connection.Execute(strSQL);
                }

                strSQL = "DELETE FROM SCQReportMaterials WHERE CallID = " + CallID.ToString() + " AND DetailID = " + DetailID.ToString();
                Connection.Execute(strSQL);
                Connection.CommitTrans("CoSCQReportMaterial.Delete",ref bInTrans);
            }
            finally
            {
                // If an exception skips the commit, bInTrans is still set on exit and the
                // transaction is rolled back.
                if (bInTrans)
                {
                    Connection.RollbackTrans("CoSCQReportMaterial.Delete", bInTrans);
                }
            }
            return false;
        }
        /// <summary>
        /// Sums quantity and back-ordered amounts over the bins and builds the warehouse and bin
        /// display string. Non-stocked lines change nothing, and their display string stays empty.
        /// </summary>
        public void UpdateDateMembersFromBins(Boolean bUpdateQuantities)
        {

            double dblTempQuantity = 0;
            double dblTempBackOrdered = 0;
            double dblTempCanceledQty = 0;
            StringBuilder strTempWarehouses = new StringBuilder();
            strTempWarehouses.Append(string.Empty);
            string strTemp = string.Empty;


            if (Stocked)
            {
                if (Bins != null)
                {
                    for (int i = 0; i < Bins.Count; i++)
                    {
                        dblTempQuantity += Bins[i].Quantity;
                        dblTempCanceledQty += Bins[i].CanceledQty;
                        dblTempBackOrdered += Bins[i].BackOrderedQty;
                        strTemp = Bins[i].Warehouse + "-" + Bins[i].Bin;
                        // A pair is added only if its "Warehouse-Bin" text is not already in the
                        // list; IndexOf returns −1 when it is missing, so −1 + 1 is 0. Bins W1/A,
                        // W1/A and W2/B give "W1-A;W2-B".
                        if (strTempWarehouses.ToString().IndexOf(strTemp) + 1 == 0)
                        {
                            strTempWarehouses.Append(strTemp + ";");
                        }
                    }
                }
                if (strTempWarehouses.ToString().Length > 0)
                {
                    // Text longer than 200 characters is cut to 200 characters plus "..."; shorter
                    // text just loses its trailing semicolon.
                    if (strTempWarehouses.ToString().Length > 200)
                    {
                        strTempWarehouses = new StringBuilder(strTempWarehouses.ToString().Substring(0, Math.Min(strTempWarehouses.ToString().Length, 200)) + "...");
                    }
                    else
                    {
                        strTempWarehouses = new StringBuilder(strTempWarehouses.ToString().Substring(0, strTempWarehouses.ToString().Length - 1));
                    }
                }
                // Only when asked does the line take the summed bin quantity and back-ordered
                // total as its own values.
                if (bUpdateQuantities)
                {
                    _dblQuantity = dblTempQuantity;
                    BackOrdered = dblTempBackOrdered;
                }
                _strWarehousesAndBinsForGUI = strTempWarehouses.ToString();
            }
        }
        public void UpdateDateMembersFromBins()
        {

            this.UpdateDateMembersFromBins(false);
        }
        /// <summary>
        /// Returns the cached item object and reloads it when the item ID has changed. An item ID
        /// of zero or less gives an empty item object.
        /// </summary>
        public CoICItem GetItem_obj()
        {
            CoIC objIC = new CoIC();
            if (_oItem == null)
            {
                _oItem = new CoICItem();
                if (_lngItemID > 0)
                {
                    _oItem = objIC.Items[_lngItemID];
                }
                objIC = null;
            }
            else if (_oItem.ItemID != _lngItemID)
            {
                _oItem = null;
                _oItem = new CoICItem();
                if (_lngItemID > 0)
                {
                    _oItem = objIC.Items[_lngItemID];
                }
                objIC = null;
            }
            return _oItem;
        }
        public CoSCQReportMaterial CreateClone(Boolean bComplete)
        {

            // Each call replaces the previous snapshot, so IsDirty afterwards compares against the
            // state at this moment.
            _oClone = new CoSCQReportMaterial();
            _oClone.CloneOf(this, bComplete);
            return _oClone;
        }
        public CoSCQReportMaterial CreateClone()
        {
            return (CreateClone(false));
        }
        internal void CloneOf(CoSCQReportMaterial oMaterial, Boolean bComplete)
        {

            Description = oMaterial.Description;
            TaxFlagID = oMaterial.TaxFlagID;
            TaxFlag = oMaterial.TaxFlag;
            Discount = oMaterial.Discount;
            ItemID = oMaterial.ItemID;
            SerialNumber = oMaterial.SerialNumber;
            Quantity = oMaterial.Quantity;
            Price = oMaterial.Price;
            UMID = oMaterial.UMID;
            DeptID = oMaterial.DeptID;
            Bill = oMaterial.Bill;
            StockTypeID = oMaterial.StockTypeID;
            _lUsageStatusID = oMaterial.UsageStatusID;
            ReqDate = oMaterial.ReqDate;
            DeliveryMethodID = oMaterial.DeliveryMethodID;
            Cost = oMaterial.Cost;
            UnitCost = oMaterial.UnitCost;
            // Bins are copied one by one only if the source loaded them, so cloning never triggers
            // the lazy database load.
            if (!oMaterial.BinsObjectIsNothing)
            {
                _oBins = new CoICDetailBins();
                for (int b = 0; b < oMaterial.Bins.Count; b++)
                {
                    _oBins.Add(oMaterial.Bins[b].CopyOf());
                }
            }
            // A complete clone also copies call, item, unit of measure, stocking, code,
            // price-source and warranty-group fields; a partial clone leaves them at their
            // defaults.
            if (bComplete)
            {
                CallID = oMaterial.CallID;
                Item = oMaterial.Item;
                ItemDesc = oMaterial.ItemDesc;
                Serialized = oMaterial.Serialized;
                UM = oMaterial.UM;
                ConvFactor = oMaterial.ConvFactor;
                Stocked = oMaterial.Stocked;
                ServiceCodeID = oMaterial.ServiceCodeID;
                InventoryCodeID = oMaterial.InventoryCodeID;
                PriceManager.SystemComputedPrice = oMaterial.PriceManager.SystemComputedPrice;
                PriceManager.PriceSourceID = oMaterial.PriceManager.PriceSourceID;
                WarrantyGroup.Assign(oMaterial.WarrantyGroup);
            }
        }
        internal void CloneOf(CoSCQReportMaterial oMaterial)
        {
            this.CloneOf(oMaterial, false);
        }
        /// <summary>
        /// Compares the line with its snapshot field by field and stops at the first difference.
        /// </summary>
        public Boolean IsDirty()
        {

            CoICDetailBin objMyBin;
            CoICDetailBin objCloneBin;

            // Without a snapshot the line always counts as changed, so Store writes it.
            if (_oClone == null)
            {
                return true;
            }
            if (_oClone.Description != Description)
            {
                return true;
            }
            if (_oClone.TaxFlagID != TaxFlagID)
            {
                return true;
            }
            if (_oClone.TaxFlag != TaxFlag)
            {
                return true;
            }
            if (_oClone.Discount != this.Discount)
            {
                return true;
            }
            if (_oClone.ItemID != this.ItemID)
            {
                return true;
            }
            if (_oClone.SerialNumber != this.SerialNumber)
            {
                return true;
            }
            if (_oClone.Quantity != this.Quantity)
            {
                return true;
            }
            if (_oClone.Price != this.Price)
            {
                return true;
            }
            if (_oClone.UMID != UMID)
            {
                return true;
            }
            if (_oClone.DeptID != DeptID)
            {
                return true;
            }
            if (_oClone.Bill != Bill)
            {
                return true;
            }
            if (_oClone.StockTypeID != StockTypeID)
            {
                return true;
            }
            if (_oClone.Cost != Cost)
            {
                return true;
            }
            if (_oClone.UnitCost != UnitCost)
            {
                return true;
            }
            if (_oClone.UsageStatusID != UsageStatusID)
            {
                return true;
            }
            if (_oClone.ReqDate != ReqDate)
            {
                return true;
            }
            if (_oClone.DeliveryMethodID != DeliveryMethodID)
            {
                return true;
            }

            // v2022 Q1
            if (_oClone.MoveOrderDetail != MoveOrderDetail)
                return true;
            if (_oClone.MoveOrderLinkedDetailCount != MoveOrderLinkedDetailCount)
                return true;
            if (_oClone.MoveOrderLinkedDetailIndex != MoveOrderLinkedDetailIndex)
                return true;
            if (_oClone.MoveOrderLocationRemarks != MoveOrderLocationRemarks)
                return true;

            // Bins are compared only if this line loaded them: first the count, then warehouse,
            // bin and quantity at each position. Other bin edits are caught by the per-bin IsDirty
            // check in Store.
            if (_oBins != null)
            {
                if (Bins.Count != _oClone.Bins.Count)
                {
                    return true;
                }
                else
                {
                    for (int i = 0; i < Bins.Count; i++)
                    {
                        objMyBin = Bins[i];
                        objCloneBin = _oClone.Bins[i];
                        if (objCloneBin.WarehouseID != objMyBin.WarehouseID)
                        {
                            return true;
                        }
                        if (objCloneBin.BinID != objMyBin.BinID)
                        {
                            return true;
                        }
                        if (objCloneBin.Quantity != objMyBin.Quantity)
                        {
                            return true;
                        }
                        objMyBin = null;
                        objCloneBin = null;
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// Set after the first out-cost rate lookup, so that later CalcOutCosts calls reuse
        /// OutCostRate unless told to recalculate.
        /// </summary>
        Boolean bRateQueried_CalcOutCosts;
    }
}
