/*
 * Represents one shipped line of a sales fulfillment. It loads its fields from a database row,
 * taking either the shipped quantity or, in reverse mode, the negated quantity still outstanding,
 * and it loads its bin distribution from SOFulFillDetailBins only when first needed. Store writes
 * the line, its bins and any source links back as new rows. InitNew or InitData must run first,
 * because they set the shipment ID and the reverse mode that Load and LoadBins read. BeginState,
 * RollbackState and CommitState keep a clone as an undo snapshot of quantity and serial number,
 * and ValidateBins checks the bins before posting, with extra link checks for RMA returns.
 */
using System;
using DG.DB;
using DG.DB.Utils;
using DG.Environment;

namespace DG.EA.BL
{
    /// <summary>Shipped Item Detail</summary>
    [System.Runtime.InteropServices.ProgId("CoSOShipDetail_NET.CoSOShipDetail")]
    public class CoSOShipDetail : CoSalesItemDetail, DG.Utils.ICoCollectable, IEHTrackingTransDetail, DG.Utils.IClonableObject
    {
        /// <summary>
        /// Resource group name used when ValidateBins looks up its localized messages.
        /// </summary>
        private const string ME_NAME = "CoSOShipDetail";

        /// <summary>
        /// Owning shipment, set by InitNew or InitData and handed to the bin collection; LoadBins
        /// skips its query when this is 0.
        /// </summary>
        private int _lngShipmentID = DG.DB.Utils.Basic.IDNull;
        private string _sItem = string.Empty;

        /// <summary>
        /// These out-cost flags and amounts are written to the detail row by Store exactly as
        /// callers set them; nothing in this class computes them.
        /// </summary>
        public bool OverrideOutCost { get; set; }
        public bool UseBaseOutCost { get; set; }
        public CoICOutCostManager _objOutCostManager { get; set; }
        /// <summary>
        /// Snapshot made by BeginState and cleared by RollbackState or CommitState; null means no
        /// snapshot is active.
        /// </summary>
        public CoSOShipDetail _oClone { get; set; }

        public string Item
        {
            get { return _sItem; }
            set { _sItem = value;  }
        }

        public double SOCanceled
        {
            get { return _dblSOCanceled; }
            set { _dblSOCanceled = value; }
        }
        /// <summary>
        /// The allocation flag backs both SerialNumberLocked and SerialNumberWasAllocated, and it
        /// decides between entry types 16 and 17 for negative quantities.
        /// </summary>
        private bool _bSerialNumberWasAllocated, _blnSerialized;
        /// <summary>
        /// When a row is loaded in reverse mode, Load derives the SO quantities from the
        /// outstanding quantity instead of reading them, while _dblOrigQuantity always keeps the
        /// raw ShipQuantity column.
        /// </summary>
        private double _dblSODetailCanceled, _dblSOBackOrdered, _dblSOCanceled, _dblSOShipped, _dblSOQuantity,
            _dblItemStardardQty, _dblOrigQuantity, _dblFulfilled, _dblReversed;
        public string ShipmentNumber { get; set; } = "";
        /// <summary>
        /// Reverse mode is set only by InitData and switches both Load and LoadBins to the reversal
        /// arithmetic and query.
        /// </summary>
        private bool _bIsReturn, _bReverseMode;
        /// <summary>
        /// Null until LoadBins builds it; Load sets it back to null so the next access queries
        /// again for the new state.
        /// </summary>
        private CoSOShipDetailBins _objBins;
        /// <summary>
        /// Passed by ref to SC_GetLinkedEquipment; set when get_Equipment is called for posting and
        /// reset by ClearEquipment.
        /// </summary>
        private bool _bFirstEquipCalled;

        public double SOBackOrdered
        {
            get { return _dblSOBackOrdered; }
            set { _dblSOBackOrdered = value; }
        }

        public double SOShipped
        {
            get { return _dblSOShipped; }
            set { _dblSOShipped = value; }
        }

        public double SOQuantity
        {
            get { return _dblSOQuantity; }
            set { _dblSOQuantity = value; }
        }

        public bool Serialized// Returns true if the sales and history item is serialized
        {
            get { return _blnSerialized; }
            set { _blnSerialized = value; }
        }

        /// <summary>
        /// Read-only view of the same flag that SerialNumberWasAllocated exposes.
        /// </summary>
        public bool SerialNumberLocked
        {
            get { return _bSerialNumberWasAllocated;  }
        }

        public bool SerialNumberWasAllocated
        {
            get { return _bSerialNumberWasAllocated; }
            set { _bSerialNumberWasAllocated = value; }
        }

        /// <summary>
        /// Entry type handed to the equipment lookup. For a non-return it is 15 when Quantity is
        /// zero or positive; otherwise it is 16 when no serial number was allocated and 17 when one
        /// was. Returns always give -1. Example: Quantity -2 with an allocated serial gives 17.
        /// </summary>
        public int Serialized_EntryTypeID
        {
            get
            {//Returns the Shipped Entry Type based on serialized status and qty.
                if (!_bIsReturn)
                {
                    if (Quantity >= 0) return 15;
                    else if (!_bSerialNumberWasAllocated) return 16;
                    else return 17;
                }
                else return -1;
            }
        }
        /// <summary>
        /// Returns the cached equipment without triggering a lookup; RollbackState uses it to take
        /// the snapshot's equipment reference.
        /// </summary>
        public CoSCEquipment get_EquipmentObject() { return _oSCEquipment; }
        /// <summary>
        /// Looks up the linked equipment once and caches it in _oSCEquipment, so later calls return
        /// the cached object until ClearEquipment runs. Returns never trigger the lookup and get
        /// whatever is cached, possibly null. Passing true sets the posting flag before the lookup
        /// reads it.
        /// </summary>
        public CoSCEquipment get_Equipment(bool bPosting)
        {
            if (bPosting) _bFirstEquipCalled = true;
            if (_oSCEquipment == null && !_bIsReturn)
                SCLibrary.SC_GetLinkedEquipment(ItemID, Serialized_EntryTypeID, ref _bFirstEquipCalled, ref _oSCEquipment, SerialNumber, DG.DB.Utils.Basic.IDNull, DG.DB.Utils.Basic.IDNull, ShipmentNumber);
            return _oSCEquipment;
        }
        /// <summary>
        /// Non-posting form, used when the equipment is only being read.
        /// </summary>
        public CoSCEquipment get_Equipment() { return get_Equipment(false); }

        public double OrigQuantity
        {
            get { return _dblOrigQuantity; }
            set { _dblOrigQuantity = value; }
        }
        public double Fulfilled
        {
            get { return _dblFulfilled; }
            set { _dblFulfilled = value; }            
        }
        public double Reversed
        {
            get { return _dblReversed; }
            set { _dblReversed = value; }
        }
        public double SODetailCanceled
        {
            get { return _dblSODetailCanceled; }
            set { _dblSODetailCanceled = value; }
        }
        /// <summary>
        /// Marking a line as a return skips the equipment lookup and makes the entry type -1.
        /// </summary>
        public bool IsReturn { get { return _bIsReturn; } set { _bIsReturn = value; } }

        /// <summary>
        /// ShipBins and Bins return the same collection, so the first access to either one may run
        /// the bin query.
        /// </summary>
        public CoSOShipDetailBins ShipBins
        {
            get
            {
                LoadBins();
                return _objBins;
            }
        }

        public override CoICDetailBins Bins
        {
            get
            {
                LoadBins();
                return _objBins;
            }
            // Assigning Bins always throws NotImplementedException; the collection is only
            // replaced through Load, LoadBins and SetDefaultBin.
            set => throw new NotImplementedException("Bins set is not implemented.");
        }

        /// <summary>
        /// Source links collected during a reversal Store and saved under the new detail ID.
        /// </summary>
        CoSOFulFillDetailSourceLinks _objSourceDetailLinks;
        /// <summary>
        /// _lngFulfillID scopes the bin query. The source IDs are copied from the loaded row's
        /// FulFillID and DetailID, so that a reversal can link back to the original shipment line.
        /// </summary>
        private int _lngFulfillID = DG.DB.Utils.Basic.IDNull, _lngSourceFulfillID = DG.DB.Utils.Basic.IDNull, _lngSourceDetailID = DG.DB.Utils.Basic.IDNull;
        public string SubcmptSerial { get; set; } = string.Empty;

        /// <summary>
        /// Created on first access so callers can add links; Store reads the field directly so that
        /// saving never creates an empty collection.
        /// </summary>
        public CoSOFulFillDetailSourceLinks SourceDetailLinks
        {
            get
            {
                if (_objSourceDetailLinks == null)
                    _objSourceDetailLinks = new CoSOFulFillDetailSourceLinks();
                return _objSourceDetailLinks;
            }
        }

        public double StandardQty
        {
            get { return _dblItemStardardQty; }
            set { _dblItemStardardQty = value; }
        }

        /// <summary>
        /// Default warehouse and bin are plain holders here; Load, Store and CopyFrom do not touch
        /// them.
        /// </summary>
        public int DefaultWarehouseID
        {
            get { return _lDefaultWarehouseID; }
            set { _lDefaultWarehouseID = value; }
        }

        public int DefaultBinID
        {
            get { return _lDefaultBinID; }
            set { _lDefaultBinID = value; }
        }
        public string LocationNotes { get; set; } = "";
        DG.DB.currency _curShipAmount = (DG.DB.currency)0;
        /// <summary>
        /// Changes only when SetShipAmount is called; changing the quantity or price does not
        /// recompute it.
        /// </summary>
        public DG.DB.currency ShipAmount { get { return _curShipAmount; } }
        public DG.DB.currency OutCost { get; set; } = (DG.DB.currency)0;
        public DG.DB.currency OutCostExtended { get; set; } = (DG.DB.currency)0;
        public DG.DB.currency CalculatedOutCost { get; set; } = (DG.DB.currency)0;

        private int _lDefaultWarehouseID = DG.DB.Utils.Basic.IDNull;
        private int _lDefaultBinID = DG.DB.Utils.Basic.IDNull;

        /// <summary>
        /// Computes quantity × price × (1 − Discount), rounded to two places, when the line is
        /// billable, and 0 otherwise. Discount is a fraction: 3 units at 10.00 with Discount 0.1
        /// give 27.00.
        /// </summary>
        public void SetShipAmount()
        {
            this._curShipAmount = (DG.DB.currency)(System.Math.Round(
                            this._bToBill ?
                                this._dblQuantity * (double)(this._curPrice) * ((1.0f) - this.Discount) : 0, 2));
        }

        /// <summary>
        /// Releases the cached equipment and resets the posting flag, so the next get_Equipment
        /// does a fresh lookup.
        /// </summary>
        public void ClearEquipment()
        {
            if (_oSCEquipment != null) _oSCEquipment.Clear();
            _oSCEquipment = null;
            _bFirstEquipCalled = false;
        }

        public CoSOShipDetail()
        {    
        }

        /// <summary>
        /// Runs ClearEquipment when the object is finalized.
        /// </summary>
        ~CoSOShipDetail()
        {
            ClearEquipment();
        }

        /// <summary>
        /// With null, resets the line to an empty new detail that is billable by default. With a
        /// row, copies the columns and applies reverse-mode arithmetic when that mode is set. In
        /// both cases the bins are dropped so they reload for the new state.
        /// </summary>
        private void Load(DG.DB.Results rs)
        {
            if (rs == null)
            {
                _lngDetailID = DG.DB.Utils.Basic.IDNull;
                SOID = DG.DB.Utils.Basic.IDNull;
                SODetailID = DG.DB.Utils.Basic.IDNull;
                _lngItemID = DG.DB.Utils.Basic.IDNull;
                _dblQuantity = 0;
                UMID = DG.DB.Utils.Basic.IDNull;
                _curPrice = (DG.DB.currency)0;
                Discount = 0;
                EquipmentID = DG.DB.Utils.Basic.IDNull;
                ContractID = DG.DB.Utils.Basic.IDNull;
                Bill = true;
                BSABillForServices = false;
                Amount = (DG.DB.currency)0;
                ConvFactor = 0;
                _strSerialNumber = "";
                Stocked = false;
                _dblSODetailCanceled = 0;
                BackOrdered = 0;
                Description = "";
                StockTypeID = DG.DB.Utils.Basic.IDNull;
                _dblOrigQuantity = 0;
                _dblFulfilled = 0;
                _dblReversed = 0;
                _bIsReturn = false;
                IsRMAReturn = false;
                _bSerialNumberWasAllocated = false;
            }
            else
            {
                _lngDetailID = rs.FieldValueInt("DetailID");
                // The line number falls back from SOLineNumber to LineNumber and then to the
                // detail ID as text, so it is never empty after a row is loaded.
                LineNumber = rs.NZFieldValueString("SOLineNumber");
                if (LineNumber.Length == 0)
                {
                    LineNumber = rs.NZFieldValueString("LineNumber");
                }
                if (LineNumber.Length == 0)
                {
                    LineNumber = _lngDetailID.ToString();
                }
                SOID = rs.NZFieldValueInt("SOID");
                SODetailID = rs.NZFieldValueInt("soDetailID");
                _lngItemID = rs.FieldValueInt("ItemID");
                _sItem = rs.FieldValueString("Item");
                UMID = rs.FieldValueInt("UMID");
                _curPrice = rs.FieldValueCurrency("Price");
                Discount = rs.FieldValueDouble("Discount");
                EquipmentID = rs.NZFieldValueInt("EquipmentID");
                ContractID = rs.NZFieldValueInt("ContractID");
                LocationNotes = rs.NZFieldValueString("LocationNotes");
                ShipToContactID = rs.NZFieldValueID("ShipToContactID");
                Bill = rs.FieldValueBool("Bill");
                BSABillForServices = rs.FieldValueBool("BSABillForServices");
                Amount = rs.FieldValueCurrency("Amount");
                ConvFactor = rs.FieldValueDouble("ConvFactor");
                _strSerialNumber = rs.FieldValueString("SerialNumber");
                // Stocked is read as a number, and any nonzero value counts as true.
                Stocked = ((System.Convert.ToDouble(rs.FieldValue("Stocked")) == 0 ? false : true));
                _bIsReturn = rs.FieldValueBool("IsReturn");
                this.IsRMAReturn = rs.FieldValueBool("IsRMAReturn");
                _bSerialNumberWasAllocated = rs.FieldValueBool("SerialNumberWasAllocated");
                BranchID = rs.FieldValueInt("BranchID");
                DivisionID = rs.FieldValueInt("DivisionID");
                BalanceSheetGroupID = rs.FieldValueInt("BalanceSheetGroupID");
                // OrigQuantity keeps the raw ShipQuantity in both modes; only _dblQuantity is
                // adjusted for reversal.
                this._dblOrigQuantity = rs.FieldValueDouble("ShipQuantity");
                if (!_bReverseMode)
                {
                    this._dblQuantity = rs.FieldValueDouble("ShipQuantity");
                    _dblSOCanceled = rs.FieldValueDouble("SOCanceled");
                    _dblSOBackOrdered = rs.FieldValueDouble("SOBackOrdered");
                    _dblSOQuantity = rs.FieldValueDouble("SOQuantity");
                    _dblSOShipped = rs.FieldValueDouble("SOShipped");
                    this._dblFulfilled = rs.FieldValueDouble("ShipQuantityFulfilled");
                    this._dblReversed = rs.FieldValueDouble("ShipQuantityReversed");
                }
                else
                {
                    // The quantity to reverse is shipped minus fulfilled minus already reversed.
                    // Example: 10 shipped, 3 fulfilled and 2 reversed leave 5. SO quantity and SO
                    // shipped take that 5, canceled and backordered become 0, and the line
                    // quantity becomes -5 so the reversal moves stock the other way.
                    this._dblQuantity = System.Convert.ToDouble(System.Convert.ToDouble(rs.FieldValueDouble("ShipQuantity") - rs.FieldValueDouble("ShipQuantityFulfilled")) - rs.FieldValueDouble("ShipQuantityReversed"));
                    _dblSOCanceled = 0;
                    _dblSOBackOrdered = 0;
                    _dblSOQuantity = _dblQuantity;
                    _dblSOShipped = _dblQuantity;
                    this._dblQuantity = -this._dblQuantity;
                    // In reverse mode the balance sheet group is resolved again from the branch
                    // and division just loaded, instead of being taken from the row.
                    BalanceSheetGroupID = CoConnection.Instance.GL.BalanceSheetGroups.GetBalanceSheetGroupIDOrThrow(BranchID, DivisionID, "SOShipDetail");

                }
                BackOrdered = rs.FieldValueDouble("BackOrdered");
                Description = rs.NZFieldValueString("Description");
                StockTypeID = rs.FieldValueInt("StockTypeID");
                // The fulfill ID and the source fulfill ID both come from FulFillID, and the
                // source detail comes from DetailID, so a loaded line remembers its origin for
                // reversal links.
                this._lngFulfillID = rs.FieldValueInt("FulFillID");
                this._lngSourceFulfillID = rs.FieldValueInt("FulFillID");
                this._lngSourceDetailID = rs.FieldValueInt("DetailID");
            }
            this._objBins = null;
        }

        /// <summary>
        /// Copies the business fields, but not the detail or shipment IDs, the fulfill IDs, the
        /// bins, the equipment, the source links, the location notes, the ship-to contact,
        /// ShipAmount, the out-cost fields or the SO canceled, backordered, quantity and shipped
        /// figures. A copy therefore loads its own bins and must have its amount recomputed.
        /// </summary>
        public void CopyFrom(CoSOShipDetail objShipDetail)
        {//This assumes that you want a full copy of the detail.
            SOID = objShipDetail.SOID;
            SODetailID = objShipDetail.SODetailID;
            ItemID = objShipDetail.ItemID;
            Item = objShipDetail.Item;
            ItemDesc = objShipDetail.ItemDesc;
            Quantity = objShipDetail.Quantity;
            UMID = objShipDetail.UMID;
            Price = objShipDetail.Price;
            Discount = objShipDetail.Discount;
            EquipmentID = objShipDetail.EquipmentID;
            ContractID = objShipDetail.ContractID;
            ConvFactor = objShipDetail.ConvFactor;
            Serialized = objShipDetail.Serialized;
            SerialNumber = objShipDetail.SerialNumber;
            Stocked = objShipDetail.Stocked;
            this.SODetailCanceled = objShipDetail.SODetailCanceled;
            BackOrdered = objShipDetail.BackOrdered;
            Description = objShipDetail.Description;
            StockTypeID = objShipDetail.StockTypeID;
            this.OrigQuantity = objShipDetail.OrigQuantity;
            this.Fulfilled = objShipDetail.Fulfilled;
            this.Reversed = objShipDetail.Reversed;
            BSABillForServices = objShipDetail.BSABillForServices;
            Bill = objShipDetail.Bill;
            _bIsReturn = objShipDetail.IsReturn;
            this.IsRMAReturn = objShipDetail.IsRMAReturn;
            this.BranchID = objShipDetail.BranchID;
            this.DivisionID = objShipDetail.DivisionID;
            this.BalanceSheetGroupID = objShipDetail.BalanceSheetGroupID;
            this.IntercompanyGLID = objShipDetail.IntercompanyGLID;
        }

        /// <summary>
        /// Same as CopyFrom; Clone calls it.
        /// </summary>
        public void Assign(CoSOShipDetail oRVal)
        {
            this.CopyFrom(oRVal);
        }

        /// <summary>
        /// Builds a new detail through Assign, so only the fields CopyFrom copies carry over.
        /// </summary>
        public object Clone()
        {
             CoSOShipDetail oRVal = null;
             oRVal = new CoSOShipDetail();
             oRVal.Assign(this);
             return oRVal;
        }

        /// <summary>
        /// Takes a snapshot for RollbackState; calling it again replaces the earlier snapshot.
        /// </summary>
        public void BeginState()
        {
            this._oClone = (CoSOShipDetail)this.Clone();
        }

        /// <summary>
        /// Restores quantity, serial number and the equipment reference only when quantity or
        /// serial number differ from the snapshot; no other field is restored. It does nothing when
        /// no snapshot exists, and it always clears the snapshot afterwards.
        /// </summary>
        public void RollbackState()
        {
            if (this._oClone != null)
            {
                if (this.Quantity != _oClone.Quantity || SerialNumber != _oClone.SerialNumber)
                {
                    this.Quantity = _oClone.Quantity;
                    this.SerialNumber = this._oClone.SerialNumber;
                    this._oSCEquipment = this._oClone.get_EquipmentObject();
                }

                this._oClone = null;
            }
        }
        /// <summary>
        /// Keeps the current values and discards the snapshot.
        /// </summary>
        public void CommitState()
        {
            this._oClone = null;
        }

        /// <summary>
        /// Builds the bin collection once and reuses it until Load resets it; when the detail or
        /// shipment ID is 0 the collection stays empty. Reverse mode selects bins that still have
        /// an outstanding quantity and reports their ship quantity as the SO bin quantity and as
        /// shipped, with 0 backordered and 0 canceled. Normal mode takes the order bin figures from
        /// SOOrderDetailBins and skips bins with a zero ship quantity.
        /// </summary>
        private void LoadBins()
        {
            string sSQL = string.Empty;
            if (_objBins == null)
            {
                _objBins = new CoSOShipDetailBins();
                if (_lngDetailID != 0 && this._lngShipmentID != 0)
                {
                    if (_bReverseMode)
                    {
                        sSQL = "SELECT fdb.*, fdb.ShipQuantity [SODetailBinQty], 0 [SODetailBinBackOrderedQty], 0 [SODetailBinCanceledQty]," +
                            " fdb.ShipQuantity [SODetailBinShippedQty], w.Warehouse, w.Description [WarehouseDesc], w.BranchID [WarehouseBranchID]," +
                            " b.Bin, b.Description [BinDesc]" +
                            "  FROM SOFulFillDetailBins fdb " +
                            "   INNER JOIN ICWarehouses w ON w.WarehouseID = fdb.WarehouseID" +
                            "   INNER JOIN ICBins b ON b.BinID = fdb.BinID" +
                            "  WHERE fdb.FulFillID = " + this._lngFulfillID.ToString() +
                            " AND fdb.DetailID = " + this._lngDetailID.ToString() +
                            "   AND (fdb.ShipQuantity - fdb.ShipQuantityFulFilled - fdb.ShipQuantityReversed) <> 0";
                    }
                    else
                    {
                        sSQL = "SELECT fdb.*, sdb.Quantity [SODetailBinQty], sdb.BackOrdered [SODetailBinBackOrderedQty], sdb.Canceled [SODetailBinCanceledQty]," +
                            " sdb.Shipped [SODetailBinShippedQty], w.Warehouse, w.Description [WarehouseDesc], w.BranchID [WarehouseBranchID]," +
                            " b.Bin, b.Description [BinDesc]" +
                            "  FROM SOFulFillDetailBins fdb " +
                            "   INNER JOIN ICWarehouses w ON w.WarehouseID = fdb.WarehouseID" +
                            "   INNER JOIN ICBins b ON b.BinID = fdb.BinID " +
                            "   LEFT JOIN SOOrderDetailBins sdb ON sdb.SODetailBinID = fdb.SODetailBinID" +
                            "  WHERE fdb.ShipQuantity <> 0 AND fdb.FulFillID = " + this._lngFulfillID.ToString() +
                            " AND fdb.DetailID = " + this._lngDetailID.ToString();
                    }
                    // The collection runs the query and loads itself, using the shipment, detail
                    // and reverse flag.
                    _objBins.InitData(sSQL, _lngShipmentID, _lngDetailID, _bReverseMode);
                }
            }
        }

        /// <summary>
        /// Prepares an empty detail for the shipment; the reverse mode keeps its current value.
        /// </summary>
        internal void InitNew(int lngShipmentID)
        {
            this._lngShipmentID = lngShipmentID;
            this.Load(null);
        }

        /// <summary>
        /// Reverse mode is set before Load because Load branches on it.
        /// </summary>
        internal void InitData(DG.DB.Results rs, int lngShipmentID, bool bReverseMode)
        {
            this._lngShipmentID = lngShipmentID;
            this._bReverseMode = bReverseMode;
            this.Load(rs);
        }

        /// <summary>
        /// Inserts one SOFulFillDetails row under the given fulfill ID, then one
        /// SOFulFillDetailBins row for each loaded bin, then saves the source links, and returns
        /// the new detail ID. The detail ID is the caller's counter plus one, so a counter of 0
        /// gives 1, and each line needs a distinct counter. Bin rows are written only if the bins
        /// were loaded or set beforehand.
        /// </summary>
        internal int Store(int lngFulfillID, ref int lngShipmentID, int lngCounter, bool bIsReversal)
        {//Writes the record to the table
            int lngDetailID = DG.DB.Utils.Basic.IDNull;
            string strSQL = string.Empty;
            CoSOFulFillDetailSourceLink objNewItem = null;

            lngDetailID = (lngCounter + 1);
            DG.DB.SQLStatement insertFulFillDetails = new DG.DB.SQLStatement();

            insertFulFillDetails.Reset("SOFulFillDetails");
            insertFulFillDetails.addInt("FulfillID", lngFulfillID);
            insertFulFillDetails.addInt("ShipmentID", lngShipmentID);
            insertFulFillDetails.addInt("DetailID", lngDetailID);
            insertFulFillDetails.addZNInt("SOID", this.SOID);
            insertFulFillDetails.addZNInt("SODetailID", this.SODetailID);
            insertFulFillDetails.addInt("ItemID", this._lngItemID);
            // Ordered and bill quantities are written as 0; only ShipQuantity carries the line
            // quantity.
            insertFulFillDetails.addDouble("Quantity", 0);
            insertFulFillDetails.addDouble("ShipQuantity", this._dblQuantity);
            insertFulFillDetails.addDouble("BillQuantity", 0);
            // Writes the amount from the last SetShipAmount call.
            insertFulFillDetails.addCurrency("ShipAmount", this.ShipAmount);
            insertFulFillDetails.addString("Description", this.Description);
            insertFulFillDetails.addInt("UMID", this.UMID);
            insertFulFillDetails.addCurrency("Price", _curPrice);
            // For a reversal the line quantity is also recorded as reversed on the new row.
            if (bIsReversal) insertFulFillDetails.addDouble("ShipQuantityReversed", this._dblQuantity);
            insertFulFillDetails.addDouble("Discount", this.Discount);
            insertFulFillDetails.addZNInt("EquipmentID", this.EquipmentID);

            insertFulFillDetails.addZNInt("ContractID", this.ContractID);
            insertFulFillDetails.addZNString("LocationNotes", this.LocationNotes);
            insertFulFillDetails.addZNInt("ShipToContactID", this.ShipToContactID);
            insertFulFillDetails.addDouble("ConvFactor", this.ConvFactor);
            insertFulFillDetails.addString("SerialNumber", _strSerialNumber);
            insertFulFillDetails.addBool("Stocked", this.Stocked);
            insertFulFillDetails.addInt("StockTypeID", this.StockTypeID);
            insertFulFillDetails.addBool("IsReturn", this._bIsReturn);
            insertFulFillDetails.addBool("IsRMAReturn", this.IsRMAReturn);

            insertFulFillDetails.addBool("SerialNumberWasAllocated", _bSerialNumberWasAllocated);

            insertFulFillDetails.addDouble("Canceled", this._dblSODetailCanceled);
            insertFulFillDetails.addDouble("BackOrdered", this.BackOrdered);
            insertFulFillDetails.addBool("BSABillForServices", this.BSABillForServices);
            insertFulFillDetails.addBool("Bill", this.Bill);
            insertFulFillDetails.addInt("TaxFlagID", 1);

            insertFulFillDetails.addInt("TaxFlag", 0);

            insertFulFillDetails.addDouble("Ordered", 0);

            insertFulFillDetails.addDouble("OutCostRate", this.OutCostRate);
            insertFulFillDetails.addCurrency("OutCost", this.OutCost);
            insertFulFillDetails.addCurrency("OutCostExtended", this.OutCostExtended);
            insertFulFillDetails.addCurrency("CalculatedOutCost", this.CalculatedOutCost);
            insertFulFillDetails.addBool("OverrideOutCost", this.OverrideOutCost);
            insertFulFillDetails.addBool("UseBaseOutCost", this.UseBaseOutCost);
            insertFulFillDetails.addInt("BranchID", this.BranchID);
            insertFulFillDetails.addInt("DivisionID", this.DivisionID);
            insertFulFillDetails.addInt("BalanceSheetGroupID", this.BalanceSheetGroupID);
            insertFulFillDetails.addInt("ShipToDetailID", 1);

            insertFulFillDetails.addString("UpdatorID", DG.Environment.Common.AppUserName);
            insertFulFillDetails.addString("CreatorID", DG.Environment.Common.AppUserName);

            DG.DB.Connection.ExecuteStatement(insertFulFillDetails, DG.DB.SQLStatement.StatementType.SQLInsert, false);
            #region Bins
            if (this._objBins != null)
            {
                lngCounter = 0;
                for (int b = 0; b < _objBins.Count; b++)
                {
                    // The same statement object is reset and reused for each bin row.
                    insertFulFillDetails.Reset("SOFulFillDetailBins");
                    insertFulFillDetails.addInt("FulfillID", lngFulfillID);
                    insertFulFillDetails.addInt("DetailID", lngDetailID);
                    insertFulFillDetails.addInt("WarehouseID", _objBins[b].WarehouseID);
                    insertFulFillDetails.addInt("BinID", _objBins[b].BinID);
                    insertFulFillDetails.addInt("StockTypeID", _objBins[b].StockTypeID);
                    insertFulFillDetails.addInt("ShippedBinID", _objBins[b].ShippedBinID);
                    insertFulFillDetails.addDouble("Quantity", 0);
                    insertFulFillDetails.addDouble("ShipQuantity", _objBins[b].Quantity);
                    insertFulFillDetails.addDouble("ConvFactor", ConvFactor);
                    insertFulFillDetails.addDouble("Canceled", _objBins[b].CanceledQty);
                    insertFulFillDetails.addZNInt("SODetailBinID", _objBins[b].SourceDetailBinID);
                    insertFulFillDetails.addInt("BranchID", _objBins[b].BranchID);
                    insertFulFillDetails.addInt("DivisionID", _objBins[b].DivisionID);
                    insertFulFillDetails.addInt("BalanceSheetGroupID", _objBins[b].BalanceSheetGroupID);
                    insertFulFillDetails.addString("Notes", _objBins[b].Notes);

                    insertFulFillDetails.addZNInt("ReturnCodeID", _objBins[b].ReturnCodeID);
                    insertFulFillDetails.addBool("OverriddenCost", _objBins[b].ReturnOverriddenCost);
                    insertFulFillDetails.addCurrency("ReturnCost", _objBins[b].ReturnUnitCost);
                    insertFulFillDetails.addCurrency("OrigCost", _objBins[b].OrigUnitCost);
                    insertFulFillDetails.addZNInt("OrigVendorID", _objBins[b].OrigVendorID);
                    insertFulFillDetails.addZNInt("OrigReceiptDetailBinID", _objBins[b].OrigReceiptDetailBinID);
                    insertFulFillDetails.addCurrency("OrigReceiptCost", _objBins[b].OrigReceiptCost);
                    insertFulFillDetails.addZNInt("OrigFulfillDetailBinID", _objBins[b].OrigFulfillDetailBinID);
                    insertFulFillDetails.addZNInt("OrigReportMaterialBinID", _objBins[b].OrigReportMaterialBinID);
                    insertFulFillDetails.addCurrency("OutCost", _objBins[b].OutCost);
                    insertFulFillDetails.addCurrency("OutCostExtended", _objBins[b].OutCostExtended);
                    insertFulFillDetails.addCurrency("CalculatedOutCost", _objBins[b].CalculatedOutCost);
                    insertFulFillDetails.addBool("OverrideOutCost", _objBins[b].OverrideOutCost);
                    // A reversal adds one source link per bin, pointing at the original fulfill,
                    // detail and bin row, with that bin's quantity.
                    if (bIsReversal)
                    {//For the transaction details we need to create FulfillSources link records
                        objNewItem = new CoSOFulFillDetailSourceLink();
                        objNewItem.SourceFulfillID = _lngSourceFulfillID;
                        objNewItem.SourceDetailID = _lngSourceDetailID;
                        objNewItem.SourceFulFillDetailBinID = this._objBins[b].ID;
                        objNewItem.ShipQuantityReversed = this._objBins[b].Quantity;
                        this.SourceDetailLinks.Add(objNewItem);
                        objNewItem = null;
                        insertFulFillDetails.addDouble("ShipQuantityReversed", this._objBins[b].Quantity);//Leave this to keep all the extra data
                    }

                    insertFulFillDetails.addString("UpdatorID", DG.Environment.Common.AppUserName);
                    insertFulFillDetails.addString("CreatorID", DG.Environment.Common.AppUserName);

                    DG.DB.Connection.ExecuteStatement(insertFulFillDetails, DG.DB.SQLStatement.StatementType.SQLInsert, false);
                }
            }
            #endregion
            insertFulFillDetails = null;
            // If no links exist after the bin loop, one link for the whole line quantity is added,
            // so that the reversal still points at its source line.
            if (bIsReversal && this.SourceDetailLinks.Count == 0)
            {//Create a Source Link Record for the original quantity being reversed.
                objNewItem = new CoSOFulFillDetailSourceLink();
                objNewItem.SourceFulfillID = _lngSourceFulfillID;
                objNewItem.SourceDetailID = _lngSourceDetailID;
                objNewItem.ShipQuantityReversed = this._dblQuantity;
                this.SourceDetailLinks.Add(objNewItem);
                objNewItem = null;
            }
            // Links are saved only after the detail row exists, with the new detail ID.
            if (this._objSourceDetailLinks != null)
            {//If there are any source links save them
                for (int i = 0; i < this._objSourceDetailLinks.Count; i++)
                {
                    this._objSourceDetailLinks.Item(i).Save(lngFulfillID, lngDetailID);
                }
            }
            // From here on this object refers to the row it just wrote.
            this._lngDetailID = lngDetailID;
            return lngDetailID;
        }

        /// <summary>
        /// Replaces the bin distribution with the item's default bin for the stock type, holding
        /// the whole quantity. Nothing happens for a null item ID or a zero quantity. If no default
        /// bin is found, the distribution is left empty. LoadBins runs first so that Clear has a
        /// collection to work on, even though any loaded rows are then discarded.
        /// </summary>
        public void SetDefaultBin(int lngItemID, int lStockTypeID, double dblQuantity, int lBranchID)
        {
            CoICDetailBin objBin = null;
            CoIC objIC = null;

            if (lngItemID != DG.DB.Utils.Basic.IDNull && dblQuantity != 0)
            {
                objIC = new CoIC();
                int lItemWHID = DG.DB.Utils.Basic.IDNull;
                objBin = objIC.FindItemDefaultBin_ByStockType(lStockTypeID, "SOF", lngItemID, ref lItemWHID, ref lBranchID);
                objIC = null;
                LoadBins();
                _objBins.Clear();
                if (objBin != null)
                {
                    objBin.Quantity = dblQuantity;
                    _objBins.Add(objBin);
                }
                objBin = null;
            }
        }

        /// <summary>
        /// Sums the bin quantities as stored, loading the bins first if needed; returns 0 when
        /// there are no bins.
        /// </summary>
        public double SumBinQuantities()
        {
            double dblTotal = 0.0;
            LoadBins();
            for (int i = 0; i < _objBins.Count; i++)
            {
                dblTotal += _objBins[i].Quantity;
            }
            return dblTotal;
        }

        /// <summary>
        /// Adds each bin's quantity to dblBinQuantity, so the caller's starting value is kept and 0
        /// gives a plain total. It stops at the first failing bin and returns false with a
        /// localized message in strMsg; in that case the total covers only the bins checked so far.
        /// Every bin needs a bin ID. For RMA returns into a warehouse of type 9, the linked PO
        /// order detail bins must cover the return quantity and all be in the same bin.
        /// </summary>
        public bool ValidateBins(ref string strMsg, ref double dblBinQuantity)
        {
            double dblRTVLinksQty = 0.0;
            bool bValidBins = false;
            DG.DB.Results rsBinLinks = null;
            DG.DB.SQLString sql = null;
            
            for (int i = 0; i < this.ShipBins.Count; i++)
            {
                dblBinQuantity = dblBinQuantity + this.ShipBins[i].Quantity;
                if (ShipBins[i].BinID == DG.DB.Utils.Basic.IDNull)
                {
                    strMsg = DG.Resources.Strings.MessageStringGet(ME_NAME, "BinsAreRequiredOnAllWarehouseBinDistributionsItemNumberThisItem", new object[] { this.Item });                                                        
                    return false;
                }
                if (this.IsRMAReturn)
                {
                    // The warehouse type is filled in on demand before it is compared.
                    if (ShipBins[i].WarehouseTypeID == DG.DB.Utils.Basic.IDNull) ShipBins[i].Populate();
                    if (ShipBins[i].WarehouseTypeID == 9)
                    {
                        //Validate that there is a POOrderDetailBin that is linked to this SODetailBin
                        sql = new DG.DB.SQLString();
                        //Get the link record
                        sql.Append("SELECT BinID, ((pdb.Quantity - pdb.Canceled) * pdb.ConvFactor) [LinkedQty] FROM POOrderDetailBins pdb WHERE pdb.SODetailBinID = [@SODetailBinID]");
                        sql.addInt("@SODetailBinID", ShipBins[i].SourceDetailBinID);
                        // The link total and the bin match flag are reset for each bin.
                        dblRTVLinksQty = 0.0;
                        bValidBins = true;
                        if (DG.DB.Connection.ExecuteSQLStringWithRs(sql, out rsBinLinks))
                        {
                            while (rsBinLinks.HasMoreRecords())
                            {
                                // LinkedQty is (quantity − canceled) × ConvFactor, so it can be
                                // compared with the bin quantity × ConvFactor.
                                dblRTVLinksQty = dblRTVLinksQty + rsBinLinks.FieldValueDouble("LinkedQty");
                                //The links have to be against the same bins as the return
                                if (rsBinLinks.NZFieldValueInt("BinID") != ShipBins[i].BinID) bValidBins = false;
                                rsBinLinks.MoveNext();
                            }
                        }
                        DG.DB.Connection.CloseResults(rsBinLinks);
                        // Magnitudes are compared, so negative return quantities work. Example: a
                        // bin of -4 at factor 1 with links totalling 3 fails, while links
                        // totalling 4 or more pass.
                        if (System.Math.Abs(dblRTVLinksQty) < System.Math.Abs(ShipBins[i].Quantity * ShipBins[i].ConvFactor))
                        {
                            strMsg = DG.Resources.Strings.MessageStringGet(ME_NAME, "RTVLinksAreRequiredOnAllRMAItemsBeingReturnedIntoAnRTVTypeWarehouseItemNumberThisItemReturnQuantityRTVLinkedQuantityDbllinkedquantityTostring", new object[] { this.Item, (ShipBins[i].Quantity * ShipBins[i].ConvFactor).ToString(), dblRTVLinksQty.ToString() });
                            return false;
                        }

                        if (!bValidBins)
                        {
                            strMsg = DG.Resources.Strings.MessageStringGet(ME_NAME, "TheBinsOnTheRTVLinksDoNotMatchTheBinsOnTheRMAItemNumberThisItem", new object[] { this.Item });
                            return false;
                        }
                    }
                }
            }
            return true;
        }
    }
}
