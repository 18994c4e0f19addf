/*
 * Models one bin-level line of an inventory transaction: warehouse and bin, a family of
 * quantities, serial number and equipment, costs, GL branch, division and balance sheet group, and
 * the purchase-order and transfer-order links behind its reservations. Populate fills warehouse
 * and bin data, CreateClone snapshots current values for IsDirty and SerialNumberHasChanged, and
 * CopyOf and CopyFrom duplicate a bin. Several getters cache database lookups in private fields
 * keyed on item, bin, serial number or cost pool, and refetch only when a key changes.
 * InitTransactionLinks must run before saved or available links can load, and SaveReservations
 * writes ICReservations, POReservations and ICTransferOrderReservations rows, sending only what
 * changed since the last save.
 */
using System;
using System.Runtime.InteropServices;
using System.Data;
using DG.DB;
using DG.DB.Utils;
using DG.Utils;
using DG.EA.BL.DataModel;
using DG.EA.BL.DataStore;
using DG.Environment;
using static DG.Environment.Common;


namespace DG.EA.BL
{
    /// <summary>
    /// The ProgId attribute gives COM clients a string name under which this class can be created.
    /// </summary>
    [ProgId("CoICDetailBin_NET.CoICDetailBin")]
    public class CoICDetailBin : DG.Utils.ICoCollectable
    {
        /// <summary>
        /// Set only from outside this class. IsDirty checks it last, so a change confined to the PO
        /// or TO links still marks the bin dirty when every compared field matches the snapshot.
        /// </summary>
        public bool TransactionLinksAreDirty { get; set; }
        public double ReleaseBOQty { get; set; }
        /// <summary>
        /// Copied by CopyFrom, CopyOf and CloneOf and compared in IsDirty; nothing else in this
        /// class reads or sets it.
        /// </summary>
        public bool ReturnOverriddenCost { get; set; }
        /// <summary>
        /// When true, CalcOutCosts still refreshes CalculatedOutCost but leaves OutCost alone
        /// unless told to recalculate; CalcOutCosts sets it back to false whenever it overwrites
        /// OutCost.
        /// </summary>
        public bool OverrideOutCost { get; set; }
        

        // Gets and Sets for Properties
        public int TempID { get; set; } = Basic.IDNull;

        /// <summary>
        /// Lazy snapshot used for change detection. The getter creates an empty CoICDetailBin on
        /// first read, so reads never return null; before CreateClone runs, IsDirty and
        /// SerialNumberHasChanged compare against that default-valued instance, whose IDs are
        /// IDNull, quantities 0 and serial number empty.
        /// </summary>
        private CoICDetailBin _oClone
        {
            get
            {
                if (_m_oClone == null)
                {
                    _m_oClone = new CoICDetailBin();
                }
                return _m_oClone;
            }
            set
            {
                _m_oClone = value;
            }
        }
        private IWarehouseStore _warehouseStore;
        /// <summary>
        /// Created on first use; only Populate reads warehouse and bin details through it.
        /// </summary>
        private IWarehouseStore WarehouseStore
        {
            get
            {
                if (_warehouseStore == null)
                {
                    _warehouseStore = new WarehouseStore();
                }
                return _warehouseStore;
            }
        }


        // Public functions
        public void Populate()
        {
            // The lookup uses the current WarehouseID and BinID, so both must be set before
            // calling. get_GetUnitCost calls this method whenever the cost pool is still IDNull.
            var detail = WarehouseStore.RetrieveWareHouseBinDetails(WarehouseID, BinID);
            // When no detail comes back the bin is left untouched, including an IDNull cost pool,
            // so the next get_GetUnitCost call will call Populate again.
            if (detail != null)
            {
                Warehouse = detail.WareHouse;
                WarehouseDesc = detail.WareHouseDescription;
                Bin = detail.Bin;
                BinDesc = detail.BinDescription;
                StockTypeID = detail.StockTypeID;
                _lWarehouseTypeID = detail.WareHouseTypeID;
                _lWarehouseCostingTypeID = detail.WarehouseCostingTypeID;
                // This cost pool is what get_GetUnitCost joins against for average cost and uses
                // as part of its cache key.
                _lWarehouseCostPoolID = detail.CostPoolID;
                BranchID = detail.BranchID;
                _strWareHouseCostingTypeName = detail.WarehouseCostingTypeName;
                _warehouseCostingFlag = detail.WareHouseCostingFlag;
                // DivisionID is always replaced by the main division, whatever it held before. The
                // balance sheet group is then resolved from the branch just loaded and that
                // division, with ME_NAME passed as the last argument.
                DivisionID = CoConnection.Instance.GL.Divisions.MainDivisionID;
                BalanceSheetGroupID = CoConnection.Instance.GL.BalanceSheetGroups.GetBalanceSheetGroupIDOrThrow(BranchID, DivisionID, ME_NAME);
                // The three Orig GL values are reset to the freshly loaded ones, so the current
                // and original sets agree right after Populate; CopyFrom, CopyOf and CloneOf carry
                // the two sets separately.
                OrigBranchID = BranchID;
                OrigDivisionID = DivisionID;
                OrigBalanceSheetGroupID = BalanceSheetGroupID;
            }
        }
        /// <summary>
        /// Overwrites this bin with another bin's warehouse, bin, quantity, serial, cost and GL
        /// values, together with its reservation bookkeeping, so a later SaveReservations here
        /// starts from the other bin's last saved reservation. CanceledQty, BackOrderedQty and the
        /// other progress quantities, the SO, call and request IDs, ShippedBinID, the snapshot, the
        /// PO and TO links and the target-transaction fields are not copied and keep this bin's
        /// values.
        /// </summary>
        public void CopyFrom(CoICDetailBin objDetailBin)
        {
            ID = objDetailBin.ID;
            WarehouseID = objDetailBin.WarehouseID;
            Warehouse = objDetailBin.Warehouse;
            WarehouseDesc = objDetailBin.WarehouseDesc;
            WarehouseTypeID = objDetailBin.WarehouseTypeID;
            WarehouseCostingTypeID = objDetailBin.WarehouseCostingTypeID;
            WarehouseCostPoolID = objDetailBin.WarehouseCostPoolID;
            BinID = objDetailBin.BinID;
            Bin = objDetailBin.Bin;
            BinDesc = objDetailBin.BinDesc;
            Quantity = objDetailBin.Quantity;
            ShipQuantity = objDetailBin.ShipQuantity;
            BillQuantity = objDetailBin.BillQuantity;
            OrigQuantity = objDetailBin.OrigQuantity;
            Scanned = objDetailBin.Scanned;
            ConvFactor = objDetailBin.ConvFactor;
            SerialNumber = objDetailBin.SerialNumber;
            SerialNumberLocked = objDetailBin.SerialNumberLocked;
            StockTypeID = objDetailBin.StockTypeID;
            StockingCodeID = objDetailBin.StockingCodeID;
            StockingCode = objDetailBin.StockingCode;
            SourceDetailBinID = objDetailBin.SourceDetailBinID;
            SourceDetailBinQuantity = objDetailBin.SourceDetailBinQuantity;
            SourceDetailBinCanceledQty = objDetailBin.SourceDetailBinCanceledQty;
            SourceDetailBinProcessedQty = objDetailBin.SourceDetailBinProcessedQty;
            ReservationID = objDetailBin.ReservationID;
            // The last-reserved values are written straight into the backing fields, carrying over
            // the other bin's record of what its previous SaveReservations wrote.
            _lLastReservedWarehouseID = objDetailBin.LastReservedWarehouseID;
            _dblLastReservedAllocated = objDetailBin.LastReservedAllocated;
            _strLastReservedSerialNumber = objDetailBin.LastReservedSerialNumber;
            // Goes through the OrigDBAllocated getter, so the value copied is 0 whenever the
            // source's WarehouseID no longer equals its OrigDBWarehouseID.
            _dblOrigDBAllocated = objDetailBin.OrigDBAllocated;
            _lOrigDBWarehouseID = objDetailBin.OrigDBWarehouseID;
            // The serialized record is fetched only when the source already holds one. Passing
            // IDNull makes the source reuse the item ID of its last lookup, and it queries again
            // if its serial number changed since then; the resulting object is shared by both
            // bins.
            if (!objDetailBin.IsInventorySerializedNothing())
            {
                _oInventorySerialized = objDetailBin.get_GetInventorySerialized(Basic.IDNull);
            }
            ItemID = objDetailBin.ItemID; 
            TransactionTypeID = objDetailBin.TransactionTypeID; 
            // get_Equipment() throws unless the source has an ItemID and a TransactionTypeID that
            // get_Serialized_EntryTypeID accepts. Since the source already holds equipment it
            // returns that object, and both bins then reference it.
            if (!objDetailBin.IsEquipmentObjectNothing())
            {
                _oSCEquipment = objDetailBin.get_Equipment();
            }
            // The source already holds an original-equipment object, so get_EquipmentOriginal()
            // returns it without a lookup; the reference is shared.
            if (!objDetailBin.IsEquipmentOriginalObjectNothing())
            {
                _oSCEquipmentOriginal = objDetailBin.get_EquipmentOriginal();
            }
            
            Cost = objDetailBin.Cost;
            Notes = objDetailBin.Notes;
            ReturnCodeID = objDetailBin.ReturnCodeID;
            ReturnUnitCost = objDetailBin.ReturnUnitCost;
            OrigUnitCost = objDetailBin.OrigUnitCost;
            ReturnOverriddenCost = objDetailBin.ReturnOverriddenCost;
            OrigVendorID = objDetailBin.OrigVendorID;
            OrigReceiptDetailBinID = objDetailBin.OrigReceiptDetailBinID;
            AppliedReceiptDetailBinID = objDetailBin.AppliedReceiptDetailBinID;
            OrigReceiptCost = objDetailBin.OrigReceiptCost;
            OrigFulfillDetailBinID = objDetailBin.OrigFulfillDetailBinID;
            AppliedFulfillDetailBinID = objDetailBin.AppliedFulfillDetailBinID;
            OrigReportMaterialBinID = objDetailBin.OrigReportMaterialBinID;
            AppliedReportMaterialBinID = objDetailBin.AppliedReportMaterialBinID;
            OutCost = objDetailBin.OutCost;
            CalculatedOutCost = objDetailBin.CalculatedOutCost;
            OverrideOutCost = objDetailBin.OverrideOutCost;
            DistAmount = objDetailBin.DistAmount;
            DistBillAmount = objDetailBin.DistBillAmount;
            BranchID = objDetailBin.BranchID;
            DivisionID = objDetailBin.DivisionID;
            BalanceSheetGroupID = objDetailBin.BalanceSheetGroupID;
            OrigBranchID = objDetailBin.OrigBranchID;
            OrigDivisionID = objDetailBin.OrigDivisionID;
            OrigBalanceSheetGroupID = objDetailBin.OrigBalanceSheetGroupID;
            WareHouseCostingTypeName = objDetailBin.WareHouseCostingTypeName;
            WareHouseCostingFlag = objDetailBin.WareHouseCostingFlag;
        }

        /// <summary>
        /// Builds a new bin with nearly all of this bin's state, including the progress quantities,
        /// SO, call and request IDs and target-transaction fields that CopyFrom skips. Reference
        /// members (snapshot, serialized record and both equipment objects) are assigned, so copy
        /// and original share them, while the PO and TO link collections are rebuilt from each
        /// link's own CopyOf. ShippedBinID and ClearEquipmentOnTerminate are not carried over.
        /// </summary>
        public CoICDetailBin CopyOf()
        {
            CoICDetailBin objDetailBin = default;
            CoICDetailBinTransactionLink objTransactionLink = default;
            int i = 0;
            objDetailBin = new CoICDetailBin();
            objDetailBin.ID = ID;
            objDetailBin.Bin = Bin;
            objDetailBin.BinDesc = BinDesc;
            objDetailBin.BinID = BinID;
            objDetailBin.Quantity = Quantity;
            objDetailBin.ShipQuantity = ShipQuantity;
            objDetailBin.BillQuantity = BillQuantity;
            // From here most values are read from backing fields instead of properties, which
            // matters where a getter computes its result rather than just returning the field.
            objDetailBin.OrigQuantity = _dblOrigQuantity;
            objDetailBin.Scanned = _dblScanned;
            objDetailBin.CanceledQty = _dblCanceledQty;
            objDetailBin.BackOrderedQty = _dblBackOrderedQty;
            objDetailBin.ShippedQty = _dblShippedQty;
            objDetailBin.FulfilledQty = _dblFulfilledQty;
            objDetailBin.ProcessedQty = _dblProcessedQty;
            objDetailBin.PicketedQty = _dblPicketedQty;
            objDetailBin.OrderedQty = _dblOrderedQty;
            objDetailBin.TransferOrderedQty = _dblTransferOrderedQty;
            objDetailBin.ReceivedQty = _dblReceivedQty;
            objDetailBin.TransferedQty = _dblTransferedQty;
            objDetailBin.DisposedQty = _dblDisposedQty;
            objDetailBin.ArrivedQty = _dblArrivedQty;
            objDetailBin.ConvFactor = _dblConvFactor;
            // SerialNumber is assigned before SetEquipment installs the equipment, so the setter's
            // check against a cached equipment object has nothing to compare and drops nothing.
            objDetailBin.SerialNumber = _strSerialNumber;
            objDetailBin.Warehouse = Warehouse;
            objDetailBin.WarehouseDesc = WarehouseDesc;
            objDetailBin.WarehouseID = WarehouseID;
            objDetailBin.WarehouseTypeID = WarehouseTypeID;
            objDetailBin.WarehouseCostingTypeID = WarehouseCostingTypeID;
            objDetailBin.WarehouseCostPoolID = WarehouseCostPoolID;
            objDetailBin.StockTypeID = StockTypeID;
            objDetailBin.StockingCodeID = StockingCodeID;
            objDetailBin.StockingCode = StockingCode;
            objDetailBin.SourceDetailBinID = SourceDetailBinID;
            objDetailBin.SourceDetailBinQuantity = _dblSourceDetailBinQuantity;
            objDetailBin.SourceDetailBinBackOrderedQty = _dblSourceDetailBinBackOrderedQty;
            objDetailBin.SourceDetailBinCanceledQty = _dblSourceDetailBinCanceledQty;
            objDetailBin.SourceDetailBinProcessedQty = _dblSourceDetailBinProcessedQty;
            objDetailBin.SourceDetailBinFulfilledQty = _dblSourceDetailBinFulfilledQty;
            
            objDetailBin.SOID = _lSOID;
            objDetailBin.SODetailBinID = _lSODetailBinID;
            objDetailBin.CallID = _lCallID;
            objDetailBin.CallMaterialBinID = _lCallMaterialBinID;
            objDetailBin.RequestID = _lRequestID;
            objDetailBin.RequestDetailID = _lRequestDetailID;
            objDetailBin.BranchID = _iBranchID;
            objDetailBin.DivisionID = _iDivisionID;
            objDetailBin.BalanceSheetGroupID = _iBalanceSheetGroupID;
            objDetailBin.IntercompanyGLID = _iIntercompanyGLID;
            objDetailBin.OrigBranchID = _iOrigBranchID;
            objDetailBin.OrigDivisionID = _iOrigDivisionID;
            objDetailBin.OrigBalanceSheetGroupID = _iOrigBalanceSheetGroupID;
            objDetailBin.LinkedTransactionNumber = _strLinkedTransactionNumber;
            objDetailBin.LinkedPurchaseOrderExists = _bLinkedPurchaseOrderExists;
            objDetailBin.LinkedTransferOrderExists = _bLinkedTransferOrderExists;
            objDetailBin.ClosedBinItem = _bClosedBinItem;
            objDetailBin.ReservationID = _lReservationID;
            objDetailBin.LastReservedAllocated = _dblLastReservedAllocated;
            objDetailBin.LastReservedSerialNumber = _strLastReservedSerialNumber;
            objDetailBin.LastReservedWarehouseID = _lLastReservedWarehouseID;
            objDetailBin.DefaultAssembledBinID = _iDefaultAssembledBinID;
            // Reads the backing field, so the full stored allocation is copied even when
            // WarehouseID no longer matches OrigDBWarehouseID; CopyFrom, by going through the
            // getter, copies 0 in that case.
            objDetailBin.OrigDBAllocated = _dblOrigDBAllocated;
            objDetailBin.OrigDBWarehouseID = _lOrigDBWarehouseID;
            // The copy shares this bin's snapshot. If CreateClone was never called, reading
            // _oClone here first creates an empty snapshot, and that instance is then shared too.
            objDetailBin.Clone = _oClone;
            objDetailBin.SetInventorySerialized = _oInventorySerialized;
            objDetailBin.SerialNumber = _strSerialNumber;
            objDetailBin.SerialNumberLocked = _bSerialNumberLocked;
            objDetailBin.ItemID = _lItemID;
            objDetailBin.TransactionTypeID = _lTransactionTypeID;
            objDetailBin.WarehouseAndBinLocked = _bWarehouseAndBinLocked;
            objDetailBin.SetEquipment = _oSCEquipment;
            objDetailBin.SetEquipmentOriginal = _oSCEquipmentOriginal;
            objDetailBin.WareHouseCostingTypeName = WareHouseCostingTypeName;
            objDetailBin.WareHouseCostingFlag = WareHouseCostingFlag;
            // Only collections already built are copied. Because SetPOTransactionLinks installs a
            // collection first, the POTransactionLinks getter used for Add returns it directly and
            // never loads from the database.
            if (_objPOTransactionLinks != null)
            {
                objDetailBin.SetPOTransactionLinks = new CoICDetailBinTransactionLinks();
                for (i = 0; i < _objPOTransactionLinks.Count; i++)
                {
                    objTransactionLink = new CoICDetailBinTransactionLink();
                    objTransactionLink = _objPOTransactionLinks[i].CopyOf();
                    objDetailBin.POTransactionLinks.Add(objTransactionLink);
                    objTransactionLink = null;
                }
            }
            // A null collection leaves the copy's field null as well, so the copy loads on its
            // first read; InitTransactionLinks state is not copied, so that read throws on a saved
            // copy until InitTransactionLinks is called on it.
            if (_objTOTransactionLinks != null)
            {
                objDetailBin.SetTOTransactionLinks = new CoICDetailBinTransactionLinks();
                for (i = 0; i < _objTOTransactionLinks.Count; i++)
                {
                    objTransactionLink = new CoICDetailBinTransactionLink();
                    objTransactionLink = _objTOTransactionLinks[i].CopyOf();
                    objDetailBin.TOTransactionLinks.Add(objTransactionLink);
                    objTransactionLink = null;
                }
            }
            objDetailBin.Cost = Cost;
            objDetailBin.Notes = Notes;
            objDetailBin.ReturnCodeID = ReturnCodeID;
            objDetailBin.ReturnUnitCost = ReturnUnitCost;
            objDetailBin.OrigUnitCost = OrigUnitCost;
            objDetailBin.ReturnOverriddenCost = ReturnOverriddenCost;
            objDetailBin.OrigVendorID = OrigVendorID;
            objDetailBin.OrigReceiptDetailBinID = OrigReceiptDetailBinID;
            objDetailBin.AppliedReceiptDetailBinID = AppliedReceiptDetailBinID;
            objDetailBin.OrigReceiptCost = OrigReceiptCost;
            objDetailBin.OrigFulfillDetailBinID = OrigFulfillDetailBinID;
            objDetailBin.AppliedFulfillDetailBinID = AppliedFulfillDetailBinID;
            objDetailBin.OrigReportMaterialBinID = OrigReportMaterialBinID;
            objDetailBin.AppliedReportMaterialBinID = AppliedReportMaterialBinID;
            objDetailBin.OutCost = OutCost;
            objDetailBin.CalculatedOutCost = CalculatedOutCost;
            objDetailBin.OverrideOutCost = OverrideOutCost;
            objDetailBin.DistAmount = DistAmount;
            objDetailBin.DistBillAmount = DistBillAmount;
            // The three target-transaction fields are copied here and in CloneOf but not in
            // CopyFrom.
            objDetailBin.TargetTransactionTypeID = TargetTransactionTypeID;
            objDetailBin.TargetTransactionDetailTableFlag = TargetTransactionDetailTableFlag;
            objDetailBin.TargetTransactionDetailTableRecordID = TargetTransactionDetailTableRecordID;
            return objDetailBin;
        }
        public int ID
        {
            get
            {
                return _lID;
            }
            set
            {
                _lID = value;
            }
        }
        public int WarehouseID
        {
            get
            {
                return _lWarehouseID;
            }
            set
            {
                _lWarehouseID = value;
            }
        }

        public int WarehouseTypeID
        {
            get
            {
                return _lWarehouseTypeID;
            }
            set
            {
                _lWarehouseTypeID = value;
            }
        }
        public int WarehouseCostingTypeID
        {
            get
            {
                return _lWarehouseCostingTypeID;
            }
            set
            {
                _lWarehouseCostingTypeID = value;
            }
        }

        public string WareHouseCostingTypeName
        {
            get
            {
                return _strWareHouseCostingTypeName;
            }
            set
            {
                _strWareHouseCostingTypeName = value;
            }
        }
        public int WareHouseCostingFlag
        {
            get
            {
                return _warehouseCostingFlag;
            }
            set
            {
                _warehouseCostingFlag = value;
            }
        }
        public int WarehouseCostPoolID
        {
            get
            {
                return _lWarehouseCostPoolID;
            }
            set
            {
                _lWarehouseCostPoolID = value;
            }
        }
        public string Warehouse
        {
            get
            {
                return _strWarehouse;
            }
            set
            {
                _strWarehouse = value;
            }
        }
        public string WarehouseDesc
        {
            get
            {
                return _strWarehouseDesc;
            }
            set
            {
                _strWarehouseDesc = value;
            }
        }
        public int BinID
        {
            get
            {
                return _lBinID;
            }
            set
            {
                _lBinID = value;
            }
        }
        public string Bin
        {
            get
            {
                return _strBin;
            }
            set
            {
                _strBin = value;
            }
        }
        public string BinDesc
        {
            get
            {
                return _strBinDesc;
            }
            set
            {
                _strBinDesc = value;
            }
        }
        /// <summary>
        /// CloneOf copies this value; CopyOf and CopyFrom leave it untouched in the result.
        /// </summary>
        public int ShippedBinID
        {
            get
            {
                return _lShippedBinID;
            }
            set
            {
                _lShippedBinID = value;
            }
        }
        /// <summary>
        /// Quantity drives several results: SaveReservations reserves (Quantity − BackOrderedQty) ×
        /// ConvFactor, OutCostExtended multiplies by Quantity − CanceledQty, and
        /// get_Serialized_EntryTypeID picks its entry type by the sign.
        /// </summary>
        public double Quantity
        {
            get
            {
                return _dblQuantity;
            }
            set
            {
                _dblQuantity = value;
            }
        }
        public double ShipQuantity
        {
            get
            {
                return _dblShipQuantity;
            }
            set
            {
                _dblShipQuantity = value;
            }
        }
        public double BillQuantity
        {
            get
            {
                return _dblBillQuantity;
            }
            set
            {
                _dblBillQuantity = value;
            }
        }
        public double OrigQuantity
        {
            get
            {
                return _dblOrigQuantity;
            }
            set
            {
                _dblOrigQuantity = value;
            }
        }
        public double Scanned
        {
            get
            {
                return _dblScanned;
            }
            set
            {
                _dblScanned = value;
            }
        }
        /// <summary>
        /// When CanceledQty equals Quantity, SerialNumberHasChanged blanks the serial number as a
        /// side effect before comparing.
        /// </summary>
        public double CanceledQty
        {
            get
            {
                return _dblCanceledQty;
            }
            set
            {
                _dblCanceledQty = value;
            }
        }
        public double BackOrderedQty
        {
            get
            {
                return _dblBackOrderedQty;
            }
            set
            {
                _dblBackOrderedQty = value;
            }
        }
        public double ShippedQty
        {
            get
            {
                return _dblShippedQty;
            }
            set
            {
                _dblShippedQty = value;
            }
        }
        public double FulfilledQty
        {
            get
            {
                return _dblFulfilledQty;
            }
            set
            {
                _dblFulfilledQty = value;
            }
        }
        public double ProcessedQty
        {
            get
            {
                return _dblProcessedQty;
            }
            set
            {
                _dblProcessedQty = value;
            }
        }
        public double PicketedQty
        {
            get
            {
                return _dblPicketedQty;
            }
            set
            {
                _dblPicketedQty = value;
            }
        }
        public double OrderedQty
        {
            get
            {
                return _dblOrderedQty;
            }
            set
            {
                _dblOrderedQty = value;
            }
        }
        public double TransferOrderedQty
        {
            get
            {
                return _dblTransferOrderedQty;
            }
            set
            {
                _dblTransferOrderedQty = value;
            }
        }
        public double ReceivedQty
        {
            get
            {
                return _dblReceivedQty;
            }
            set
            {
                _dblReceivedQty = value;
            }
        }
        public double TransferedQty
        {
            get
            {
                return _dblTransferedQty;
            }
            set
            {
                _dblTransferedQty = value;
            }
        }
        public double DisposedQty
        {
            get
            {
                return _dblDisposedQty;
            }
            set
            {
                _dblDisposedQty = value;
            }
        }
        public double ArrivedQty
        {
            get
            {
                return _dblArrivedQty;
            }
            set
            {
                _dblArrivedQty = value;
            }
        }
        /// <summary>
        /// Starts at 1, so a bin that never sets it reserves exactly Quantity − BackOrderedQty;
        /// SaveReservations multiplies by it.
        /// </summary>
        public double ConvFactor
        {
            get
            {
                return _dblConvFactor;
            }
            set
            {
                _dblConvFactor = value;
            }
        }
        public int SourceDetailBinID
        {
            get
            {
                return _lSourceDetailBinID;
            }
            set
            {
                _lSourceDetailBinID = value;
            }
        }
        public int StockTypeID
        {
            get
            {
                return _lStockTypeID;
            }
            set
            {
                _lStockTypeID = value;
            }
        }
        public int DefaultAssembledBinID
        {
            get
            {
                return _iDefaultAssembledBinID;
            }
            set
            {
                _iDefaultAssembledBinID = value;
            }
        }
        public int StockingCodeID
        {
            get
            {
                return _lStockingCodeID;
            }
            set
            {
                _lStockingCodeID = value;
            }
        }
        public string StockingCode
        {
            get
            {
                return _strStockingCode;
            }
            set
            {
                _strStockingCode = value;
            }
        }
        public double SourceDetailBinQuantity
        {
            get
            {
                return _dblSourceDetailBinQuantity;
            }
            set
            {
                _dblSourceDetailBinQuantity = value;
            }
        }
        public double SourceDetailBinBackOrderedQty
        {
            get
            {
                return _dblSourceDetailBinBackOrderedQty;
            }
            set
            {
                _dblSourceDetailBinBackOrderedQty = value;
            }
        }
        public double SourceDetailBinProcessedQty
        {
            get
            {
                return _dblSourceDetailBinProcessedQty;
            }
            set
            {
                _dblSourceDetailBinProcessedQty = value;
            }
        }
        public double SourceDetailBinFulfilledQty
        {
            get
            {
                return _dblSourceDetailBinFulfilledQty;
            }
            set
            {
                _dblSourceDetailBinFulfilledQty = value;
            }
        }
        public double SourceDetailBinCanceledQty
        {
            get
            {
                return _dblSourceDetailBinCanceledQty;
            }
            set
            {
                _dblSourceDetailBinCanceledQty = value;
            }
        }
        public int SOID
        {
            get
            {
                return _lSOID;
            }
            set
            {
                _lSOID = value;
            }
        }
        public int SODetailBinID
        {
            get
            {
                return _lSODetailBinID;
            }
            set
            {
                _lSODetailBinID = value;
            }
        }
        public int CallID
        {
            get
            {
                return _lCallID;
            }
            set
            {
                _lCallID = value;
            }
        }
        public int CallMaterialBinID
        {
            get
            {
                return _lCallMaterialBinID;
            }
            set
            {
                _lCallMaterialBinID = value;
            }
        }
        public int RequestID
        {
            get
            {
                return _lRequestID;
            }
            set
            {
                _lRequestID = value;
            }
        }
        public int RequestDetailID
        {
            get
            {
                return _lRequestDetailID;
            }
            set
            {
                _lRequestDetailID = value;
            }
        }
        public int BranchID
        {
            get
            {
                return _iBranchID;
            }
            set
            {
                _iBranchID = value;
            }
        }
        public int DivisionID
        {
            get
            {
                return _iDivisionID;
            }
            set
            {
                _iDivisionID = value;
            }
        }
        public int BalanceSheetGroupID
        {
            get
            {
                return _iBalanceSheetGroupID;
            }
            set
            {
                _iBalanceSheetGroupID = value;
            }
        }
        public int IntercompanyGLID
        {
            get
            {
                return _iIntercompanyGLID;
            }
            set
            {
                _iIntercompanyGLID = value;
            }
        }
        public int OrigBranchID
        {
            get
            {
                return _iOrigBranchID;
            }
            set
            {
                _iOrigBranchID = value;
            }
        }
        public int OrigDivisionID
        {
            get
            {
                return _iOrigDivisionID;
            }
            set
            {
                _iOrigDivisionID = value;
            }
        }
        public int OrigBalanceSheetGroupID
        {
            get
            {
                return _iOrigBalanceSheetGroupID;
            }
            set
            {
                _iOrigBalanceSheetGroupID = value;
            }
        }
        public int TargetTransactionTypeID
        {
            get
            {
                return _iTargetTransactionTypeID;
            }
            set
            {
                _iTargetTransactionTypeID = value;
            }
        }
        public int TargetTransactionDetailTableRecordID
        {
            get
            {
                return _iTargetTransactionDetailTableRecordID;
            }
            set
            {
                _iTargetTransactionDetailTableRecordID = value;
            }
        }
        public int TargetTransactionDetailTableFlag
        {
            get
            {
                return _iTargetTransactionDetailTableFlag;
            }
            set
            {
                _iTargetTransactionDetailTableFlag = value;
            }
        }
        /// <summary>
        /// Set by callers and copied by CopyOf; CopyFrom and CloneOf do not carry it.
        /// </summary>
        public string LinkedTransactionNumber
        {
            get
            {
                return _strLinkedTransactionNumber;
            }
            set
            {
                _strLinkedTransactionNumber = value;
            }
        }

        /// <summary>
        /// True when the number has any non-blank character, so a value of only spaces counts as no
        /// linked transaction.
        /// </summary>
        public bool LinkedTransactionExists
        {
            get
            {
                return _strLinkedTransactionNumber.Trim() != "";
            }
        }
        public bool LinkedPurchaseOrderExists
        {
            get
            {
                return _bLinkedPurchaseOrderExists;
            }
            set
            {
                _bLinkedPurchaseOrderExists = value;
            }
        }
        public bool LinkedTransferOrderExists
        {
            get
            {
                return _bLinkedTransferOrderExists;
            }
            set
            {
                _bLinkedTransferOrderExists = value;
            }
        }
        public int ReservationID
        {
            get
            {
                return _lReservationID;
            }
            set
            {
                _lReservationID = value;
            }
        }
        public int LastReservedWarehouseID
        {
            get
            {
                return _lLastReservedWarehouseID;
            }
            set
            {
                _lLastReservedWarehouseID = value;
            }
        }
        public double LastReservedAllocated
        {
            get
            {
                return _dblLastReservedAllocated;
            }
            set
            {
                _dblLastReservedAllocated = value;
            }
        }
        public string LastReservedSerialNumber
        {
            get
            {
                return _strLastReservedSerialNumber;
            }
            set
            {
                _strLastReservedSerialNumber = value;
            }
        }
        public bool ClosedBinItem
        {
            get
            {
                return _bClosedBinItem;
            }
            set
            {
                _bClosedBinItem = value;
            }
        }

        public string SerialNumber
        {
            get
            {
                return _strSerialNumber;
            }
            set
            {
                _strSerialNumber = value;
                // A cached equipment object belongs to one serial number. When the new serial
                // differs from the equipment's, the object and the stored equipment number are
                // dropped so get_Equipment looks up equipment for the new serial; an equal serial
                // keeps the cached object.
                if (_oSCEquipment != null)
                {
                    if (_oSCEquipment.SerialNumber != _strSerialNumber)
                    {
                        _oSCEquipment = null;
                        _strEquipmentNumber = "";
                    }
                }
            }
        }
        public bool SerialNumberLocked
        {
            get
            {
                return _bSerialNumberLocked;
            }
            set
            {
                _bSerialNumberLocked = value;
            }
        }
        public bool WarehouseAndBinLocked
        {
            get
            {
                return _bWarehouseAndBinLocked;
            }
            set
            {
                _bWarehouseAndBinLocked = value;
            }
        }
        public int TransactionTypeID
        {
            get
            {
                return _lTransactionTypeID;
            }
            set
            {
                _lTransactionTypeID = value;
            }
        }
        public int ItemID
        {
            get
            {
                return _lItemID;
            }
            set
            {
                _lItemID = value;
            }
        }
        /// <summary>
        /// Returns the serialized-inventory record for an item and this bin's serial number, cached
        /// on the pair used last. Example: a first call for item 5 with an empty serial number
        /// builds a placeholder with Quantity −1; after the serial changes, a call with IDNull
        /// reuses item 5, sees the new serial and queries again.
        /// </summary>
        public CoICInventorySerialized get_GetInventorySerialized(int lItemID, bool bInstock)
        {
            // IDNull means reuse the item ID of the previous lookup, which lets CopyFrom and
            // CloneOf ask for the cached record without knowing the item.
            if (lItemID == Basic.IDNull)
            {
                lItemID = _GetInventorySerialized_lLastItemID;
            }
            // Any change of item or serial since the last lookup invalidates the cached object.
            if (lItemID != _GetInventorySerialized_lLastItemID || _strSerialNumber != _GetInventorySerialized_strSerialNumber)
            {
                _oInventorySerialized = null;
            }
            if (_oInventorySerialized == null)
            {
                // With no item ID, from the caller or from a previous lookup, nothing is fetched
                // and whatever is cached, possibly null, is returned.
                if (lItemID != Basic.IDNull)
                {
                    if (_oIC == null) { _oIC = new CoIC(); }

                    // The database is queried only for a non-empty serial number; bInstock is
                    // passed through to that query.
                    if (_strSerialNumber.Length > 0)
                    {
                        _oInventorySerialized = _oIC.RetrieveInventorySerialized(lItemID, _strSerialNumber, bInstock);
                    }
                    // With no serial or no record found, a placeholder is returned with the item
                    // ID, StockTypeID 1 and Quantity −1, so callers always get an object once an
                    // item is known.
                    if (_oInventorySerialized == null)
                    {
                        _oInventorySerialized = new CoICInventorySerialized();
                        _oInventorySerialized.ItemID = lItemID;
                        _oInventorySerialized.StockTypeID = 1;
                        _oInventorySerialized.Quantity = -1;
                    }
                    // The cache keys are recorded only after a successful build, so a call made
                    // without an item ID leaves them unchanged.
                    _GetInventorySerialized_lLastItemID = lItemID;
                    _GetInventorySerialized_strSerialNumber = _strSerialNumber;
                }
            }
            return _oInventorySerialized;
        }
        /// <summary>
        /// Same lookup with bInstock set to true.
        /// </summary>
        public CoICInventorySerialized get_GetInventorySerialized(int lItemID)
        {
            return get_GetInventorySerialized(lItemID, true);
        }
        /// <summary>
        /// Write-only. It installs an object without touching the cache keys, so the next
        /// get_GetInventorySerialized keeps it only while the item ID and serial match the last
        /// lookup.
        /// </summary>
        public CoICInventorySerialized SetInventorySerialized
        {
            set
            {
                _oInventorySerialized = value;
            }
        }
        /// <summary>
        /// Returns the total ICInventory quantity for the given item in this bin, cached until the
        /// item or bin changes. The sum covers every row with that ItemID and BinID. When BinID is
        /// IDNull nothing is queried and the previous cached total, 0 initially, is returned.
        /// </summary>
        public double get_OnHandQty(int lItemID)
        {
            if (lItemID != _OnHandQty_lLastItemID || _lBinID != _OnHandQty_lLastBinID)
            {
                if (_lBinID != Basic.IDNull)
                {
                    // The WHERE text is built by concatenating the two integer IDs.
                    _OnHandQty_dblOnHandQty = Connection.GetSingleDBValueNZDouble("SUM(Quantity)", "ICInventory", "ItemID = " + lItemID + " AND BinID = " + _lBinID);
                    _OnHandQty_lLastBinID = _lBinID;
                    _OnHandQty_lLastItemID = lItemID;
                }
            }
            return _OnHandQty_dblOnHandQty;
        }
        /// <summary>
        /// Public access to the lazy snapshot: reads never yield null, and assigning null only
        /// makes the next read create a new empty instance.
        /// </summary>
        public CoICDetailBin Clone
        {
            get
            {
                return _oClone;
            }
            set
            {
                _oClone = value;
            }
        }
        /// <summary>
        /// Chooses the equipment entry type for this bin. Only TransactionTypeID 107 is handled;
        /// for it a quantity of zero or more yields 10, or 12 when bOriginal asks about the
        /// snapshot's serial number, and a negative quantity yields IDNull. Example: Quantity −2
        /// gives IDNull either way. Any other transaction type throws.
        /// </summary>
        public int get_Serialized_EntryTypeID(bool bOriginal)
        {
            int lEntryTypeID = default;
            int _with10 = _lTransactionTypeID;
            if (_with10 == 107)
            {
                if (!bOriginal)
                {
                    // The test uses the current Quantity even when bOriginal is true, so the
                    // snapshot's quantity plays no part.
                    if (Quantity >= 0)
                    {
                        lEntryTypeID = 10;
                        // adjustment
                    }
                    else
                    {
                        lEntryTypeID = Basic.IDNull;
                    }
                }
                else
                {
                    if (Quantity >= 0)
                    {
                        lEntryTypeID = 12;
                    }
                    else
                    {
                        lEntryTypeID = Basic.IDNull;
                    }
                }
            }
            else
            {
                // Thrown for every TransactionTypeID other than 107, including one that was set to
                // another value.
                throw new ApplicationException("TransactiontypeID was not set on ICDetailBin");
            }
            return lEntryTypeID;
        }
        public int get_Serialized_EntryTypeID()
        {
            return get_Serialized_EntryTypeID(false);
        }

        /// <summary>
        /// True only when the serial number differs from the snapshot and the current entry type is
        /// positive. Reading it can blank the serial number through SerialNumberHasChanged, and it
        /// throws for transaction types get_Serialized_EntryTypeID rejects.
        /// </summary>
        public bool EquipmentTrack
        {
            get
            {
                return SerialNumberHasChanged() && get_Serialized_EntryTypeID() > 0;
            }
        }

        /// <summary>
        /// Returns the equipment linked to this bin's serial number. With bPosting true it only
        /// checks ItemID and returns whatever is cached, possibly null. Otherwise it looks up
        /// equipment once and caches it, or installs a placeholder numbered "---".
        /// </summary>
        public CoSCEquipment get_Equipment(bool bPosting)
        {
            bool bCreateIfNone = false;
            if (bPosting == true)
            {
                bCreateIfNone = true;
            }
            else
            {
                bCreateIfNone = false;
            }
            // Checked before anything else, so a bin without ItemID throws even when posting or
            // when equipment is already cached.
            if (_lItemID == Basic.IDNull)
            {
                throw new ApplicationException("ItemID was not set on ICDetailBin");
            }
            int lEntryType = Basic.IDNull;
            if (!bPosting)
            {
                // This call throws for unsupported transaction types, so a non-posting read of
                // equipment needs TransactionTypeID 107 even when equipment is already cached.
                lEntryType = get_Serialized_EntryTypeID();
                if (_oSCEquipment == null)
                {
                    // Lookup only happens for a non-empty serial number; bCreateIfNone is false on
                    // this path because bPosting is false.
                    if (_strSerialNumber.Length > 0)
                    {
                        SCLibrary.SC_GetLinkedEquipment(_lItemID, get_Serialized_EntryTypeID(), ref bCreateIfNone, ref _oSCEquipment, _strSerialNumber);
                    }
                    // With no serial number or nothing found, a new equipment object numbered
                    // "---" is cached, so later calls return it without another lookup.
                    if (_oSCEquipment == null)
                    {
                        _oSCEquipment = new CoSCEquipment();
                        _oSCEquipment.EquipmentNumber = "---";
                    }
                    else if (_oSCEquipment.ID == Basic.IDNull && get_Serialized_EntryTypeID() == Basic.IDNull)
                    {
                        // A found object without an ID gets the "---" number as well when the
                        // entry type is IDNull, which happens for negative quantities.
                        _oSCEquipment.EquipmentNumber = "---";
                    }
                }
            }
            return _oSCEquipment;
        }
        public CoSCEquipment get_Equipment()
        {
            return get_Equipment(false);
        }
        public CoSCEquipment SetEquipment
        {
            set
            {
                _oSCEquipment = value;
            }
        }
        /// <summary>
        /// Returns the equipment for the snapshot's serial number, caching it once found. A lookup
        /// runs only when not posting, the serial number differs from the snapshot and the
        /// snapshot's serial is non-blank; otherwise the cached value, possibly null, is returned.
        /// </summary>
        public CoSCEquipment get_EquipmentOriginal(bool bPosting)
        {
            bool bCreateIfNone = false;
            if (bPosting == true)
            {
                bCreateIfNone = true;
            }
            else
            {
                bCreateIfNone = false;
            }
            if (_oSCEquipmentOriginal == null)
            {
                // SerialNumberHasChanged runs first and may blank the current serial number when
                // the whole quantity is canceled.
                if (SerialNumberHasChanged() && Clone.SerialNumber.Trim().Length > 0 && bPosting == false)
                {
                    SCLibrary.SC_GetLinkedEquipment(_lItemID, get_Serialized_EntryTypeID(true), ref bCreateIfNone, ref _oSCEquipmentOriginal, Clone.SerialNumber);
                }
            }
            return _oSCEquipmentOriginal;
        }
        public CoSCEquipment get_EquipmentOriginal()
        {
            return get_EquipmentOriginal(false);
        }

        public CoSCEquipment SetEquipmentOriginal
        {
            set
            {
                _oSCEquipmentOriginal = value;
            }
        }

        /// <summary>
        /// Installs a collection as given; the lazy loader in POTransactionLinks is skipped from
        /// then on because the field is no longer null. CopyOf uses this.
        /// </summary>
        public CoICDetailBinTransactionLinks SetPOTransactionLinks
        {
            set
            {
                _objPOTransactionLinks = value;
            }
        }
        /// <summary>
        /// Built on first read with the item ID and TypeID 1. For a new bin (ID still IDNull) it
        /// stays empty; for a saved bin it loads the bin's links for the source form given to
        /// InitTransactionLinks. Throws when ItemID is IDNull, or when the bin is saved and
        /// InitTransactionLinks has not run.
        /// </summary>
        public CoICDetailBinTransactionLinks POTransactionLinks
        {
            get
            {
                if (_objPOTransactionLinks == null)
                {
                    _objPOTransactionLinks = new CoICDetailBinTransactionLinks();
                    _objPOTransactionLinks.ItemID = _lItemID;
                    _objPOTransactionLinks.TypeID = 1;
                    if (_lItemID == Basic.IDNull)
                    {
                        throw new ApplicationException("ItemID was not set on ICDetailBin");
                    }
                    // A new bin has nothing saved to load, so the init check applies only to saved
                    // bins.
                    if (_lID != Basic.IDNull)
                    {
                        if (!_bTransactionLinksInited)
                        {
                            throw new ApplicationException("Transaction links not inited on ICDetailBin");
                        }
                        _objPOTransactionLinks.LoadLinks(_lID, _lSourceFormID);
                    }
                }
                return _objPOTransactionLinks;
            }
        }

        /// <summary>
        /// Lists links this bin could take, built once and kept until
        /// ClearPOAvailableTransactionLinks. Unlike the saved links it always requires
        /// InitTransactionLinks, even for a new bin, and it passes the drop-ship customer, the
        /// branch given to InitTransactionLinks, the current warehouse and the three type flags.
        /// </summary>
        public CoICDetailBinTransactionLinks POAvailableTransactionLinks
        {
            get
            {
                if (_objPOAvailableTransactionLinks == null)
                {
                    _objPOAvailableTransactionLinks = new CoICDetailBinTransactionLinks();
                    _objPOAvailableTransactionLinks.ItemID = _lItemID;
                    _objPOAvailableTransactionLinks.TypeID = 1;
                    if (_lItemID == Basic.IDNull)
                    {
                        throw new ApplicationException("ItemID was not set on ICDetailBin");
                    }
                    if (!_bTransactionLinksInited)
                    {
                        throw new ApplicationException("Transaction links not inited on ICDetailBin");
                    }
                    // The warehouse is read at build time, so after WarehouseID changes the list
                    // stays stale until it is cleared and read again.
                    _objPOAvailableTransactionLinks.LoadAvailableLinks(_lSourceFormID, _lDropShipCustomerID, _lBranchID, _lWarehouseID, _bIncludePOBaseType, _bIncludeRTVBaseType, _bReturn);
                }
                return _objPOAvailableTransactionLinks;
            }
        }
        public CoICDetailBinTransactionLinks SetTOTransactionLinks
        {
            set
            {
                _objTOTransactionLinks = value;
            }
        }
        /// <summary>
        /// Same lazy loading as POTransactionLinks but with TypeID 2; throws under the same
        /// conditions.
        /// </summary>
        public CoICDetailBinTransactionLinks TOTransactionLinks
        {
            get
            {
                if (_objTOTransactionLinks == null)
                {
                    _objTOTransactionLinks = new CoICDetailBinTransactionLinks();
                    _objTOTransactionLinks.ItemID = _lItemID;
                    _objTOTransactionLinks.TypeID = 2;
                    if (_lItemID == Basic.IDNull)
                    {
                        throw new ApplicationException("ItemID was not set on ICDetailBin");
                    }
                    if (_lID != Basic.IDNull)
                    {
                        if (!_bTransactionLinksInited)
                        {
                            throw new ApplicationException("Transaction links not inited on ICDetailBin");
                        }
                        _objTOTransactionLinks.LoadLinks(_lID, _lSourceFormID);
                    }
                }
                return _objTOTransactionLinks;
            }
        }

        /// <summary>
        /// Same as POAvailableTransactionLinks with TypeID 2, except the drop-ship customer is
        /// passed as IDNull; it is kept until ClearTOAvailableTransactionLinks.
        /// </summary>
        public CoICDetailBinTransactionLinks TOAvailableTransactionLinks
        {
            get
            {
                if (_objTOAvailableTransactionLinks == null)
                {
                    _objTOAvailableTransactionLinks = new CoICDetailBinTransactionLinks();
                    _objTOAvailableTransactionLinks.ItemID = _lItemID;
                    _objTOAvailableTransactionLinks.TypeID = 2;
                    if (_lItemID == Basic.IDNull)
                    {
                        throw new ApplicationException("ItemID was not set on ICDetailBin");
                    }
                    if (!_bTransactionLinksInited)
                    {
                        throw new ApplicationException("Transaction links not inited on ICDetailBin");
                    }
                    _objTOAvailableTransactionLinks.LoadAvailableLinks(_lSourceFormID, Basic.IDNull, _lBranchID, _lWarehouseID, _bIncludePOBaseType, _bIncludeRTVBaseType, _bReturn);
                }
                return _objTOAvailableTransactionLinks;
            }
        }

        /// <summary>
        /// OrderedQty plus TransferOrderedQty plus LinkNowQuantity of every link in collections
        /// already built; reading the fields directly means no lazy load is triggered. Example:
        /// ordered 3, transfer-ordered 2 and links of 1.5 and 0.5 give 7.
        /// </summary>
        public double AllLinkedOrderedQty
        {
            get
            {
                double dblQty = 0;
                if (_objPOTransactionLinks != null)
                {
                    for(int i = 0; i < _objPOTransactionLinks.Count; i++)
                    {
                        dblQty = dblQty + _objPOTransactionLinks[i].LinkNowQuantity;
                    }
                }
                if (_objTOTransactionLinks != null)
                {
                    for (int i = 0; i < _objTOTransactionLinks.Count; i++)
                    {
                        dblQty = dblQty + _objTOTransactionLinks[i].LinkNowQuantity;
                    }
                }
                return _dblOrderedQty + _dblTransferOrderedQty + dblQty;
            }
        }
        /// <summary>
        /// Decides whether ClearEquipment calls Clear on the equipment objects before dropping
        /// them; Dispose forces it to true, and CloneOf copies it into the snapshot.
        /// </summary>
        public bool ClearEquipmentOnTerminate
        {
            get
            {
                return _bClearEquipmentOnTerminate;
            }
            set
            {
                _bClearEquipmentOnTerminate = value;
            }
        }
        /// <summary>
        /// The allocation stored for this bin counts only while the bin is still in the warehouse
        /// it was recorded for. Example: 5 allocated with OrigDBWarehouseID 10 reads as 5 in
        /// warehouse 10 and as 0 once WarehouseID becomes 11.
        /// </summary>
        public double OrigDBAllocated
        {
            get
            {
                if (_lWarehouseID == _lOrigDBWarehouseID)
                {
                    return _dblOrigDBAllocated;
                }
                else
                {
                    return 0;
                }
            }
            set
            {
                _dblOrigDBAllocated = value;
            }
        }
        public int OrigDBWarehouseID
        {
            get
            {
                return _lOrigDBWarehouseID;
            }
            set
            {
                _lOrigDBWarehouseID = value;
            }
        }
        /// <summary>
        /// Adds the last saved reservation when it was made in the current warehouse. Example:
        /// OrigDBAllocated 5 and LastReservedAllocated 3, both in warehouse 10, give 8 there; moved
        /// to warehouse 11, neither matches and the result is 0.
        /// </summary>
        public double DBAllocated
        {
            get
            {
                if (_lWarehouseID == _lLastReservedWarehouseID)
                {
                    return OrigDBAllocated + _dblLastReservedAllocated;
                }
                else
                {
                    return OrigDBAllocated;
                }
            }
        }
        /// <summary>
        /// Returns the unit cost for this item, cached until the cost pool or the given serial
        /// number changes. It first tries the cost stored for that serial number, then the average
        /// cost from the warehouse's cost pool, falling back to the item's own average. Costing
        /// type 3 always yields 0.
        /// </summary>
        public currency get_GetUnitCost(string strSerialNumber)
        {
            SQLString strSQL = null;
            Results rs = null;
            bool bNotFoundInAnyCostSource = false;
            // Loads warehouse data, and with it the cost pool, when Populate has not supplied one
            // yet; this can reach the database even when the cached cost would still serve.
            if (_lWarehouseCostPoolID == Basic.IDNull)
            {
                Populate();
            }
            if (_lWarehouseCostingTypeID == 3)
            {
                return (currency)0;//Consignment Has no cost
            }
            // The strSerialNumber argument, not the bin's own SerialNumber, forms part of the
            // cache key, so callers pass the serial number they want priced.
            if (_lWarehouseCostPoolID != _GetUnitCost_lWarehouseCostPoolID || _GetUnitCost_sSerialNumber != strSerialNumber)
            {
                bNotFoundInAnyCostSource = true;
                if (strSerialNumber != "")
                {
                    // Try to get from serial number first
                    strSQL = new SQLString();
                    strSQL.Append("SELECT Cost " +
                                  "FROM ICSerialNumbers " +
                                  "WHERE ItemID = [@ItemID] " +
                                  "AND SerialNumber = [@SerialNumber] ");
                    strSQL.addInt("@ItemID", _lItemID);
                    strSQL.addString("@SerialNumber", strSerialNumber);
                    if (Connection.ExecuteSQLStringWithRs(strSQL, out rs))
                    {
                        _GetUnitCost_dblCost = rs.FieldValueCurrency("Cost");
                        bNotFoundInAnyCostSource = false;
                    }
                    Connection.CloseResults(rs);
                }
                // The average-cost query runs when no serial number is given or the serial lookup
                // returned nothing.
                if (bNotFoundInAnyCostSource)
                {
                    strSQL = new SQLString();
                    // The LEFT JOIN keeps the item row even when the cost pool has no entry for
                    // it, and ISNULL then falls back to the item's own AvgCost.
                    strSQL.Append("SELECT ISNULL(ip.AvgCost, i.AvgCost) [AvgCost] " +
                                  " FROM ICItems i " +
                                  "   LEFT JOIN ICCostPoolItems ip " +
                                  "ON ip.CostPoolID = [@WarehouseCostPoolID] " +
                                  "AND ip.ItemID = i.ItemID " +
                                  " WHERE i.ItemID = [@ItemID] ");
                    strSQL.addInt("@ItemID", _lItemID);
                    strSQL.addInt("@WarehouseCostPoolID", _lWarehouseCostPoolID);
                    if (Connection.ExecuteSQLStringWithRs(strSQL, out rs))
                    {
                        _GetUnitCost_dblCost = rs.FieldValueCurrency("AvgCost");
                        bNotFoundInAnyCostSource = false;
                    }
                    Connection.CloseResults(rs);
                }

                // Both keys are recorded after the lookup so a repeat call with the same pool and
                // serial skips both queries.
                _GetUnitCost_lWarehouseCostPoolID = _lWarehouseCostPoolID;
                _GetUnitCost_sSerialNumber = strSerialNumber;
            }
            return _GetUnitCost_dblCost;
        }

        /// <summary>
        /// OutCost times the uncanceled quantity, rounded to two places with Math.Round's default
        /// midpoint rule, which rounds an exact half to the even digit. Example: 12.345 × (5 − 1) =
        /// 49.38.
        /// </summary>
        public currency OutCostExtended
        {
            get
            {
                return (currency)Math.Round((double)OutCost * (Quantity - CanceledQty), 2);
            }
        }

        /// <summary>
        /// Tests the cached field without triggering a lookup, unlike get_GetInventorySerialized;
        /// CopyFrom relies on this to avoid creating a placeholder.
        /// </summary>
        public bool IsInventorySerializedNothing()
        {
            return _oInventorySerialized == null;
        }

        // Private variables
        const string ME_NAME = "CoICDetailBin"; // Use in Error Catching Mesage so ErrorLog can report accordingly
        /// <summary>
        /// IDs start at Basic.IDNull, text at empty strings and quantities at 0; the tests
        /// throughout the class compare against IDNull to decide whether a value has been set.
        /// </summary>
        private int _lID = Basic.IDNull;
        private int _lWarehouseID = Basic.IDNull;
        private string _strWarehouse = "";
        private string _strWarehouseDesc = "";
        private int _lBinID = Basic.IDNull;
        private int _lShippedBinID = Basic.IDNull;
        private string _strBin = "";
        private string _strBinDesc = "";
        private double _dblQuantity = 0;
        private double _dblShipQuantity = 0;
        private double _dblBillQuantity = 0;
        private double _dblOrigQuantity = 0;
        private double _dblScanned = 0;
        private double _dblBackOrderedQty = 0;
        private double _dblCanceledQty = 0;
        private double _dblShippedQty = 0;
        private double _dblProcessedQty = 0;
        private double _dblFulfilledQty = 0;
        private double _dblPicketedQty = 0;
        private double _dblOrderedQty = 0;
        private double _dblTransferOrderedQty = 0;
        private double _dblReceivedQty = 0;
        private double _dblTransferedQty = 0;
        private double _dblDisposedQty = 0;
        private double _dblArrivedQty = 0;
        private double _dblConvFactor = 1;
        private int _lSourceDetailBinID = Basic.IDNull;
        private int _lStockTypeID = Basic.IDNull;
        private int _lStockingCodeID = Basic.IDNull;
        private int _iDefaultAssembledBinID = Basic.IDNull;
        private string _strStockingCode = "";
        private double _dblSourceDetailBinQuantity = 0;
        private double _dblSourceDetailBinBackOrderedQty = 0;
        private double _dblSourceDetailBinCanceledQty = 0;
        private double _dblSourceDetailBinProcessedQty = 0;
        private double _dblSourceDetailBinFulfilledQty = 0;
        private int _lSOID = Basic.IDNull;
        private int _lSODetailBinID = Basic.IDNull;
        private int _lCallID = Basic.IDNull;
        private int _lCallMaterialBinID = Basic.IDNull;
        private int _lRequestID = Basic.IDNull;
        private int _lRequestDetailID = Basic.IDNull;
        private int _iBranchID = Basic.IDNull;
        private int _iDivisionID = Basic.IDNull;
        private int _iBalanceSheetGroupID = Basic.IDNull;
        private int _iIntercompanyGLID = Basic.IDNull;
        private int _iOrigBranchID = Basic.IDNull;
        private int _iOrigDivisionID = Basic.IDNull;
        private int _iOrigBalanceSheetGroupID = Basic.IDNull;
        private int _iTargetTransactionTypeID = Basic.IDNull;
        private int _iTargetTransactionDetailTableRecordID = Basic.IDNull;
        private int _iTargetTransactionDetailTableFlag = Basic.IDNull;
        private string _strLinkedTransactionNumber = "";
        private string _strSerialNumber = "";
        private string _strEquipmentNumber = "";
        private string _strWareHouseCostingTypeName = "";
        private int _lTransactionTypeID = Basic.IDNull;
        private int _lItemID = Basic.IDNull;
        /// <summary>
        /// These four are set only by InitTransactionLinks and feed the link loaders.
        /// </summary>
        private int _lSourceFormID = Basic.IDNull;
        private int _lDropShipCustomerID = Basic.IDNull;
        /// <summary>
        /// Separate from _iBranchID behind BranchID: the available-link loaders use this value,
        /// while Populate and the GL fields use the other.
        /// </summary>
        private int _lBranchID = Basic.IDNull;
        private int _lReservationID = Basic.IDNull;
        /// <summary>
        /// The LastReserved warehouse, serial and allocated values record what the last
        /// SaveReservations wrote, or what CloneOf took from the source, so the next save can skip
        /// unchanged columns.
        /// </summary>
        private int _lLastReservedWarehouseID = Basic.IDNull;
        private string _strLastReservedSerialNumber = "";
        /// <summary>
        /// Pairs with _dblOrigDBAllocated: the stored allocation counts only while WarehouseID
        /// equals this.
        /// </summary>
        private int _lOrigDBWarehouseID = Basic.IDNull;
        private int _lWarehouseTypeID = Basic.IDNull;
        private int _lWarehouseCostingTypeID = Basic.IDNull;
        private int _lWarehouseCostPoolID = Basic.IDNull;
        private bool _bLinkedPurchaseOrderExists;
        private bool _bLinkedTransferOrderExists;
        private bool _bClosedBinItem;
        private CoICInventorySerialized _oInventorySerialized;
        private CoIC _oIC;
        private bool _bSerialNumberLocked;
        private CoSCEquipment _oSCEquipment;
        private CoSCEquipment _oSCEquipmentOriginal;
        /// <summary>
        /// Access goes through _oClone so a snapshot always exists when read.
        /// </summary>
        private CoICDetailBin _m_oClone;
        private int _warehouseCostingFlag;
        private bool _bClearEquipmentOnTerminate;
        private CoICDetailBinTransactionLinks _objPOTransactionLinks;
        private CoICDetailBinTransactionLinks _objPOAvailableTransactionLinks;
        private CoICDetailBinTransactionLinks _objTOTransactionLinks;
        private CoICDetailBinTransactionLinks _objTOAvailableTransactionLinks;
        /// <summary>
        /// Set only by InitTransactionLinks and never reset; the link getters throw while it is
        /// false.
        /// </summary>
        private bool _bTransactionLinksInited;
        private double _dblLastReservedAllocated;
        private double _dblOrigDBAllocated;
        private bool _bIncludePOBaseType;
        private bool _bIncludeRTVBaseType;
        private bool _bReturn;
        private bool _bWarehouseAndBinLocked;
        /// <summary>
        /// Cached total for get_OnHandQty, valid for the item and bin in the two key fields below.
        /// </summary>
        private double _OnHandQty_dblOnHandQty;
        public currency Cost { get; set; } = (currency)0;
        public string Notes { get; set; } = string.Empty;
        public int ReturnCodeID { get; set; } = Basic.IDNull;
        public currency ReturnUnitCost { get; set; } = (currency)0;
        public int OrigVendorID { get; set; } = Basic.IDNull;
        public int OrigReceiptDetailBinID { get; set; } = Basic.IDNull;
        public int AppliedReceiptDetailBinID { get; set; } = Basic.IDNull;
        public currency OrigReceiptCost { get; set; } = (currency)0;
        public int OrigFulfillDetailBinID { get; set; } = Basic.IDNull;
        public int AppliedFulfillDetailBinID { get; set; } = Basic.IDNull;
        public int OrigReportMaterialBinID { get; set; } = Basic.IDNull;
        public int AppliedReportMaterialBinID { get; set; } = Basic.IDNull;
        public currency OrigUnitCost { get; set; } = (currency)0;
        /// <summary>
        /// Compared in IsDirty, scaled by OutCostExtended and overwritten by CalcOutCosts unless
        /// OverrideOutCost holds.
        /// </summary>
        public currency OutCost { get; set; } = (currency)0;
        public currency CalculatedOutCost { get; set; } = (currency)0;
        public currency DistAmount { get; set; } = (currency)0;
        public currency DistBillAmount { get; set; } = (currency)0;
        /// <summary>
        /// Cache keys for get_GetInventorySerialized: the item and serial number of the last
        /// successful lookup.
        /// </summary>
        private int _GetInventorySerialized_lLastItemID = Basic.IDNull;
        private string _GetInventorySerialized_strSerialNumber = "";
        /// <summary>
        /// Cache keys for get_OnHandQty; they change only when a query actually runs.
        /// </summary>
        private int _OnHandQty_lLastItemID = Basic.IDNull;
        private int _OnHandQty_lLastBinID = Basic.IDNull;
        /// <summary>
        /// Cache keys and value for get_GetUnitCost.
        /// </summary>
        private int _GetUnitCost_lWarehouseCostPoolID = Basic.IDNull;
        private currency _GetUnitCost_dblCost = (currency)0;
        private string _GetUnitCost_sSerialNumber = "";

        // Public functions
        public CoICDetailBin()
        {
        }
        /// <summary>
        /// Drops references and runs ClearEquipment, which calls Clear on equipment only when
        /// ClearEquipmentOnTerminate is set.
        /// </summary>
        ~CoICDetailBin()
        {
            _oClone = null;
            _oInventorySerialized = null;
            _oIC = null;
            ClearEquipment();
        }
        /// <summary>
        /// Fills this instance, used as the snapshot, from the live bin. It copies every field
        /// IsDirty compares, and it seeds the last-reserved values from the source's current
        /// warehouse, serial number and Quantity − BackOrderedQty.
        /// </summary>
        internal void CloneOf(CoICDetailBin oDetailBin) 
        {
            _lID = oDetailBin.ID;
            _lWarehouseID = oDetailBin.WarehouseID;
            _lBinID = oDetailBin.BinID;
            _lShippedBinID = oDetailBin.ShippedBinID;
            _lStockTypeID = oDetailBin.StockTypeID;
            _lStockingCodeID = oDetailBin.StockingCodeID;
            _iDefaultAssembledBinID = oDetailBin.DefaultAssembledBinID;
            _dblQuantity = oDetailBin.Quantity;
            _dblShipQuantity = oDetailBin.ShipQuantity;
            _dblBillQuantity = oDetailBin.BillQuantity;
            _dblBackOrderedQty = oDetailBin.BackOrderedQty;
            _dblCanceledQty = oDetailBin.CanceledQty;
            _dblConvFactor = oDetailBin.ConvFactor;
            _lSOID = oDetailBin.SOID;
            _lSODetailBinID = oDetailBin.SODetailBinID;
            _lCallID = oDetailBin.CallID;
            _lCallMaterialBinID = oDetailBin.CallMaterialBinID;
            _lRequestID = oDetailBin.RequestID;
            _lRequestDetailID = oDetailBin.RequestDetailID;
            _iBranchID = oDetailBin.BranchID;
            _iDivisionID = oDetailBin.DivisionID;
            _iBalanceSheetGroupID = oDetailBin.BalanceSheetGroupID;
            _iIntercompanyGLID = oDetailBin.IntercompanyGLID;
            _iOrigBranchID = oDetailBin.OrigBranchID;
            _iOrigDivisionID = oDetailBin.OrigDivisionID;
            _iOrigBalanceSheetGroupID = oDetailBin.OrigBalanceSheetGroupID;
            _strSerialNumber = oDetailBin.SerialNumber;
            _bSerialNumberLocked = oDetailBin.SerialNumberLocked;
            // Asks the source for its serialized record with IDNull, which can run a query if the
            // source's serial changed since its last lookup.
            _oInventorySerialized = oDetailBin.get_GetInventorySerialized(Basic.IDNull);
            _bClearEquipmentOnTerminate = oDetailBin.ClearEquipmentOnTerminate;
            _lLastReservedWarehouseID = oDetailBin.WarehouseID;
            _strLastReservedSerialNumber = oDetailBin.SerialNumber;
            // Example: Quantity 10 with 4 back-ordered records 6 as last reserved; ConvFactor is
            // not applied here, unlike SaveReservations.
            _dblLastReservedAllocated = (double)(oDetailBin.Quantity - oDetailBin.BackOrderedQty);
            Cost = oDetailBin.Cost;
            Notes = oDetailBin.Notes;
            ReturnCodeID = oDetailBin.ReturnCodeID;
            ReturnUnitCost = oDetailBin.ReturnUnitCost;
            OrigUnitCost = oDetailBin.OrigUnitCost;
            ReturnOverriddenCost = oDetailBin.ReturnOverriddenCost;
            OrigVendorID = oDetailBin.OrigVendorID;
            OrigReceiptDetailBinID = oDetailBin.OrigReceiptDetailBinID;
            AppliedReceiptDetailBinID = oDetailBin.AppliedReceiptDetailBinID;
            OrigReceiptCost = oDetailBin.OrigReceiptCost;
            OrigFulfillDetailBinID = oDetailBin.OrigFulfillDetailBinID;
            AppliedFulfillDetailBinID = oDetailBin.AppliedFulfillDetailBinID;
            OrigReportMaterialBinID = oDetailBin.OrigReportMaterialBinID;
            AppliedReportMaterialBinID = oDetailBin.AppliedReportMaterialBinID;
            TransactionTypeID = oDetailBin.TransactionTypeID;
            OutCost = oDetailBin.OutCost;
            CalculatedOutCost = oDetailBin.CalculatedOutCost;
            OverrideOutCost = oDetailBin.OverrideOutCost;
            DistAmount = oDetailBin.DistAmount;
            DistBillAmount = oDetailBin.DistBillAmount;
            TargetTransactionTypeID = oDetailBin.TargetTransactionTypeID;
            TargetTransactionDetailTableFlag = oDetailBin.TargetTransactionDetailTableFlag;
            TargetTransactionDetailTableRecordID = oDetailBin.TargetTransactionDetailTableRecordID;
        }
        /// <summary>
        /// Replaces the snapshot with a fresh copy of the current values and returns it; later
        /// IsDirty, SerialNumberHasChanged and get_EquipmentOriginal compare against this one.
        /// </summary>
        public CoICDetailBin CreateClone() 
        {
            _oClone = new CoICDetailBin();
            _oClone.CloneOf(this);
            return _oClone;
        }
        /// <summary>
        /// Compares a fixed list of fields with the snapshot and stops at the first difference,
        /// checking TransactionLinksAreDirty last. ShipQuantity, BillQuantity, Cost, the Applied
        /// IDs, DistAmount and the GL fields are not compared, so changing only those leaves the
        /// bin clean.
        /// </summary>
        public bool IsDirty()
        {
            bool bDirty = false;
            if (_oClone == null) {
                bDirty = true;
            }
            if (_oClone.WarehouseID != WarehouseID) {
                bDirty = true;
            } else if (_oClone.BinID != BinID) {
                bDirty = true;
            } else if (_oClone.Quantity != Quantity) {
                bDirty = true;
            } else if (_oClone.BackOrderedQty != BackOrderedQty) {
                bDirty = true;
            } else if (_oClone.CanceledQty != CanceledQty) {
                bDirty = true;
            } else if (_oClone.ConvFactor != ConvFactor) {
                bDirty = true;
            } else if (_oClone.SOID != SOID) {
                bDirty = true;
            } else if (_oClone.SODetailBinID != SODetailBinID) {
                bDirty = true;
            } else if (_oClone.CallID != CallID) {
                bDirty = true;
            } else if (_oClone.CallMaterialBinID != CallMaterialBinID) {
                bDirty = true;
            } else if (_oClone.RequestID != RequestID) {
                bDirty = true;
            } else if (_oClone.RequestDetailID != RequestDetailID) {
                bDirty = true;
            } else if (_oClone.StockingCodeID != StockingCodeID) {
                bDirty = true;
            } else if (_oClone.StockTypeID != StockTypeID) {
                bDirty = true;
            } else if (_oClone.SerialNumber != SerialNumber) {
                bDirty = true;
            } else if (_oClone.Notes != Notes) {
                bDirty = true;
            } else if (_oClone.ReturnCodeID != ReturnCodeID) {
                bDirty = true;
            } else if (_oClone.ReturnUnitCost != ReturnUnitCost) {
                bDirty = true;
            } else if (_oClone.ReturnOverriddenCost != ReturnOverriddenCost) {
                bDirty = true;
            } else if (_oClone.OrigVendorID != OrigVendorID) {
                bDirty = true;
            } else if (_oClone.OrigReceiptDetailBinID != OrigReceiptDetailBinID) {
                bDirty = true;
            } else if (_oClone.OrigReceiptCost != OrigReceiptCost) {
                bDirty = true;
            } else if (_oClone.OrigFulfillDetailBinID != OrigFulfillDetailBinID) {
                bDirty = true;
            } else if (_oClone.OrigReportMaterialBinID != OrigReportMaterialBinID) {
                bDirty = true;
            } else if (_oClone.OutCost != OutCost) {
                bDirty = true;
            } else if (_oClone.CalculatedOutCost != CalculatedOutCost) {
                bDirty = true;
            } else if (_oClone.OverrideOutCost != OverrideOutCost) {
                bDirty = true;
            } else if (TransactionLinksAreDirty) {
                bDirty = true;
            }
            return bDirty;
        }
        public bool IsEquipmentObjectNothing()
        {
            return _oSCEquipment == null;
        }
        public bool IsEquipmentOriginalObjectNothing()
        {
            return _oSCEquipmentOriginal == null;
        }
        /// <summary>
        /// Releases both equipment objects, calling Clear on each first only when
        /// ClearEquipmentOnTerminate is set; afterwards get_Equipment builds or looks up a new one.
        /// </summary>
        public void ClearEquipment()
        {
            if (IsEquipmentObjectNothing() == false)
            {
                if (_bClearEquipmentOnTerminate)
                {
                    _oSCEquipment.Clear();
                }
                _oSCEquipment = null;
            }
            if (IsEquipmentOriginalObjectNothing() == false)
            {
                if (_bClearEquipmentOnTerminate)
                {
                    _oSCEquipmentOriginal.Clear();
                }
                _oSCEquipmentOriginal = null;
            }
        }
        /// <summary>
        /// Reports whether the serial number differs from the snapshot's. Reading it can change
        /// state: when the canceled quantity equals the quantity, a non-empty serial number is
        /// blanked first. Example: Quantity 2, CanceledQty 2, serial "X" becomes "" and is compared
        /// with the snapshot's serial.
        /// </summary>
        public bool SerialNumberHasChanged()
        {
            if (_oClone != null)
            {
                if (CanceledQty == Quantity && _strSerialNumber.Length > 0)
                {
                    // The backing field is written directly, so the setter's equipment check does
                    // not run and cached equipment stays in place.
                    _strSerialNumber = "";
                }
                return _strSerialNumber != Clone.SerialNumber;
            }
            else
            {
                return _strSerialNumber != "";
            }
        }
        /// <summary>
        /// Stores the parameters every link loader needs and unlocks the link getters. Call it
        /// before the first read of any link collection on a saved bin, and before any read of the
        /// available links.
        /// </summary>
        public void InitTransactionLinks(int lSourceFormID, int lBranchID, int lDropShipCustomerID, bool bIncludePOBaseType, bool bIncludeRTVBaseType, bool bReturn)
        {
            _lSourceFormID = lSourceFormID;
            _lBranchID = lBranchID;
            _lDropShipCustomerID = lDropShipCustomerID;
            _bIncludePOBaseType = bIncludePOBaseType;
            _bIncludeRTVBaseType = bIncludeRTVBaseType;
            _bReturn = bReturn;
            _bTransactionLinksInited = true;
        }

        /// <summary>
        /// Discards the available-link list so the next read reloads it with current warehouse and
        /// settings.
        /// </summary>
        public void ClearPOAvailableTransactionLinks()
        {
            _objPOAvailableTransactionLinks = null;
        }
        public void ClearTOAvailableTransactionLinks()
        {
            _objTOAvailableTransactionLinks = null;
        }

        /// <summary>
        /// Forces equipment to be cleared, then drops the snapshot, serialized record and all four
        /// link collections; a later read of a collection rebuilds it.
        /// </summary>
        public void Dispose()
        {
            _bClearEquipmentOnTerminate = true;
            ClearEquipment();
            _oClone = null;
            _oInventorySerialized = null;
            _oIC = null;
            _objPOTransactionLinks = null;
            _objPOAvailableTransactionLinks = null;
            _objTOTransactionLinks = null;
            _objTOAvailableTransactionLinks = null;
        }

        /// <summary>
        /// Runs SaveReservations in remove mode only when the bin holds an ICReservations row,
        /// starting from group ID 0.
        /// </summary>
        public void DeleteReservations(int lTransactionTypeID)
        {
            int lGroupReservationID = default;
            if (_lReservationID != Basic.IDNull)
            {
                lGroupReservationID = 0;
                SaveReservations(lTransactionTypeID, ref lGroupReservationID, true);
            }
        }
        /// <summary>
        /// Saves without removing.
        /// </summary>
        public int SaveReservations(int lTransactionTypeID, ref int lGroupReservationID)
        {
            return SaveReservations(lTransactionTypeID, ref lGroupReservationID, false);
        }
        /// <summary>
        /// Brings reservation rows in line with the bin and returns the group reservation ID, which
        /// the caller passes by ref so several bins can share one group. The ICReservations step
        /// runs inside a transaction; the PO and TO steps follow it. Example: Quantity 10,
        /// back-ordered 2, ConvFactor 12 and OrigDBAllocated 24 reserve (10 − 2) × 12 − 24 = 72.
        /// </summary>
        public int SaveReservations(int lTransactionTypeID, ref int lGroupReservationID, bool bRemove)
        {
            bool bCommitedInternally = false;
            try
            {
                Command objCmd = null;
                SQLStatement objSQL = null;
                double dblReserveQty = 0;
                dblReserveQty = _dblQuantity - _dblBackOrderedQty;
                dblReserveQty = dblReserveQty * _dblConvFactor;
                dblReserveQty -= OrigDBAllocated;
                // we have to insert a reservation or delete an existing one
                if (bRemove || dblReserveQty > 0 || _lReservationID != Basic.IDNull || _strLastReservedSerialNumber != _strSerialNumber)
                {
                    // Writes happen only when removing or when quantity, warehouse or serial
                    // differ from what was last saved. Example: 4 reserved, then saved again
                    // unchanged, gives no database call. A quantity that falls to zero or below on
                    // an existing reservation is updated to that value; only bRemove deletes.
                    if (bRemove || dblReserveQty != _dblLastReservedAllocated || _lLastReservedWarehouseID != _lWarehouseID || _strLastReservedSerialNumber != _strSerialNumber)
                    {
                        objCmd = new Command();
                        // Opens a transaction named after this method; the ref flag is shared with
                        // CommitTrans and with the rollback in the finally block.
                        Connection.BeginTrans("CoICDetailBin.SaveReservations", ref bCommitedInternally);
                        // Creates a group row only when the caller's ID is IDNull; otherwise the
                        // passed ID is kept.
                        lGroupReservationID = GetGroupReservationID(lTransactionTypeID, ref lGroupReservationID);
                        objSQL = new SQLStatement();
                        objSQL.Reset("ICReservations");
                        // Removal deletes by the stored reservation ID and clears it, so a later
                        // save inserts a new row.
                        if (bRemove)
                        {
                            objSQL.Where.Append("ReservationID = [@ReservationID]");
                            objSQL.Where.addInt("@ReservationID", _lReservationID);
                            Connection.ExecuteStatement(objSQL, SQLStatement.StatementType.Delete);
                            _lReservationID = Basic.IDNull;
                        }
                        else
                        {
                            objSQL.addInt("GroupReservationID", lGroupReservationID);
                            objSQL.addInt("ItemID", _lItemID);
                            // On update only the changed columns among quantity, warehouse and
                            // serial are sent; an insert has no reservation ID yet, so all three
                            // are included.
                            if (dblReserveQty != _dblLastReservedAllocated || _lReservationID == Basic.IDNull)
                            {
                                objSQL.addDouble("Quantity", dblReserveQty);
                            }
                            if (_lLastReservedWarehouseID != _lWarehouseID || _lReservationID == Basic.IDNull)
                            {
                                objSQL.addInt("WarehouseID", _lWarehouseID);
                            }
                            if (_strLastReservedSerialNumber != _strSerialNumber || _lReservationID == Basic.IDNull)
                            {
                                objSQL.addString("SerialNumber", _strSerialNumber);
                            }
                            // BinID goes through addZNInt, unlike the other integer columns.
                            objSQL.addZNInt("BinID", _lBinID);
                            objSQL.addString("UpdatorID", AppUserName);
                            objSQL.addPreparedString("LastUpdate", "GETDATE()");
                            if (_lReservationID != Basic.IDNull)
                            {
                                objSQL.Where.Append("ReservationID = [@ReservationID]");
                                objSQL.Where.addInt("@ReservationID", _lReservationID);
                                Connection.ExecuteStatement(objSQL, SQLStatement.StatementType.Update);
                            }
                            else
                            {
                                // add the creator audit field if we are inserting
                                objSQL.addString("CreatorID", AppUserName);
                                _lReservationID = Connection.ExecuteStatement(objSQL, SQLStatement.StatementType.Insert);
                            }
                        }
                        objSQL = null;
                        Connection.CommitTrans("CoICDetailBin.SaveReservations", ref bCommitedInternally);
                        // The last-reserved values are updated after commit, including after a
                        // removal, so the next comparison starts from what was just written.
                        _dblLastReservedAllocated = dblReserveQty;
                        _lLastReservedWarehouseID = _lWarehouseID;
                        _strLastReservedSerialNumber = _strSerialNumber;
                    }
                }
                // Now save PO reservations
                if (_objPOTransactionLinks != null)
                {
                    // Runs only for link collections already built. Each link is touched only when
                    // LinkNowQuantity differs from LastReservedQuantity, in remove mode as well.
                    for (int i = 0; i <= _objPOTransactionLinks.Count - 1; i++)
                    {
                        if (_objPOTransactionLinks[i].LinkNowQuantity != _objPOTransactionLinks[i].LastReservedQuantity)
                        {
                            lGroupReservationID = GetGroupReservationID(lTransactionTypeID, ref lGroupReservationID);
                            objSQL = new SQLStatement();
                            objSQL.Reset("POReservations");
                            if (bRemove)
                            {
                                objSQL.Where.Append("POReservationID = [@ReservationID]");
                                objSQL.Where.addInt("@ReservationID", _objPOTransactionLinks[i].POReservationID);
                                Connection.ExecuteStatement(objSQL, SQLStatement.StatementType.Delete);
                            }
                            else
                            {
                                objSQL.addInt("POID", _objPOTransactionLinks[i].POID);
                                objSQL.addZNInt("PODetailID", _objPOTransactionLinks[i].PODetailID);
                                objSQL.addInt("GroupReservationID", lGroupReservationID);
                                objSQL.addInt("ItemID", _lItemID);
                                objSQL.addDouble("Quantity", _objPOTransactionLinks[i].LinkNowQuantity);
                                objSQL.addInt("WarehouseID", _lWarehouseID);
                                objSQL.addZNInt("BinID", _lBinID);
                                objSQL.addInt("StockTypeID", _lStockTypeID);
                                objSQL.addPreparedString("LastUpdate", "GETDATE()");
                                objSQL.addString("UpdatorID", AppUserName);
                                if (_objPOTransactionLinks[i].POReservationID != Basic.IDNull)
                                {
                                    objSQL.Where.Append("POReservationID = [@ReservationID]");
                                    objSQL.Where.addInt("@ReservationID", _objPOTransactionLinks[i].POReservationID);
                                    Connection.ExecuteStatement(objSQL, SQLStatement.StatementType.Update);
                                }
                                else
                                {
                                    // add the creator audit field if we are inserting
                                    objSQL.addString("CreatorID", AppUserName);
                                    // The new POReservationID is stored on the link so the next
                                    // save updates rather than inserts.
                                    _objPOTransactionLinks[i].POReservationID = Connection.ExecuteStatement(objSQL, SQLStatement.StatementType.Insert);
                                }
                                // Recorded only on insert or update, so an unchanged link is
                                // skipped next time.
                                _objPOTransactionLinks[i].LastReservedQuantity = _objPOTransactionLinks[i].LinkNowQuantity;
                            }
                            objSQL = null;
                        }
                    }
                }
                // Now save TO reservations
                if (_objTOTransactionLinks != null)
                {
                    // Same pattern as the PO loop against ICTransferOrderReservations, keyed by
                    // TOReservationID.
                    for (int i = 0; i <= _objTOTransactionLinks.Count - 1; i++)
                    {
                        if (_objTOTransactionLinks[i].LinkNowQuantity != _objTOTransactionLinks[i].LastReservedQuantity)
                        {
                            lGroupReservationID = GetGroupReservationID(lTransactionTypeID, ref lGroupReservationID);
                            objSQL = new SQLStatement();
                            objSQL.Reset("ICTransferOrderReservations");
                            if (bRemove)
                            {
                               objSQL.Where.Append("TOReservationID = [@ReservationID]");
                               objSQL.Where.addInt("@ReservationID", _objTOTransactionLinks[i].TOReservationID);
                                Connection.ExecuteStatement(objSQL, SQLStatement.StatementType.Delete);
                            }
                            else
                            {
                                objSQL.addInt("TOID", _objTOTransactionLinks[i].TOID);
                                objSQL.addZNInt("TODetailID", _objTOTransactionLinks[i].TODetailID);
                                objSQL.addInt("GroupReservationID", lGroupReservationID);
                                objSQL.addInt("ItemID", _lItemID);
                                objSQL.addDouble("Quantity", _objTOTransactionLinks[i].LinkNowQuantity);
                                objSQL.addInt("WarehouseID", _lWarehouseID);
                                objSQL.addZNInt("BinID", _lBinID);
                                objSQL.addInt("StockTypeID", _lStockTypeID);
                                objSQL.addPreparedString("LastUpdate", "GETDATE()");
                                objSQL.addString("UpdatorID", AppUserName);
                                if (_objTOTransactionLinks[i].TOReservationID != Basic.IDNull)
                                {
                                    objSQL.Where.Append("TOReservationID = [@ReservationID]");
                                    objSQL.Where.addInt("@ReservationID", _objTOTransactionLinks[i].TOReservationID);
                                    Connection.ExecuteStatement(objSQL, SQLStatement.StatementType.Update);
                                }
                                else
                                {
                                    // add the creator audit field if we are inserting
                                    objSQL.addString("CreatorID", AppUserName);
                                    _objTOTransactionLinks[i].TOReservationID = Connection.ExecuteStatement(objSQL, SQLStatement.StatementType.Insert);
                                }
                                _objTOTransactionLinks[i].LastReservedQuantity = _objTOTransactionLinks[i].LinkNowQuantity;
                            }
                            objSQL = null;
                        }
                    }
                }
                // The returned ID is the group used or created by any write above, or the caller's
                // value when nothing was written.
                return lGroupReservationID;
            }
            finally
            {
                // When the flag is still set on leaving, by return or by exception, it is passed
                // to RollbackTrans.
                if (bCommitedInternally)
                {
                    Connection.RollbackTrans("CoICDetailBin.SaveReservations", bCommitedInternally);
                }
            }
        }
        /// <summary>
        /// Creates a group reservation row through IC_GroupReservations_Insert when the ID is
        /// IDNull and writes the new ID back through the ref parameter; otherwise it returns the ID
        /// unchanged.
        /// </summary>
        private int GetGroupReservationID(int lTransactionTypeID, ref int lGroupReservationID)
        {
            Command objCmd = null;
            if (lGroupReservationID == Basic.IDNull)
            {
                objCmd = new Command();
                objCmd.SetProcedure("IC_GroupReservations_Insert", 3);
                objCmd.AddString("@vs_UserID", AppUserName, 16);
                objCmd.AddInt("@vi_TransactionTypeID", lTransactionTypeID);
                // Seeded with −1 as an input/output parameter; the procedure's value is read back
                // after execution.
                objCmd.AddInt("@ri_GroupReservationID", -1, Command.ParameterDirection.InputOutput);
                Connection.ExecuteCommand(objCmd);
                lGroupReservationID = objCmd.ParameterInt("@ri_GroupReservationID");
                objCmd = null;
            }
            return lGroupReservationID;
        }
        /// <summary>
        /// Stamps the bin's saved PO and TO reservations with the sales order; the call IDs are
        /// passed as 0 and the return value is always 0.
        /// </summary>
        public int UpdateTransactionLinkReservationsForSalesOrder(string strSONumber, int lSOID, ref int lSODetailBinID)
        {
            UpdateTransactionLinkReservations(strSONumber, lSOID, ref lSODetailBinID, 0, 0);
            return 0;
        }
        /// <summary>
        /// Stamps the saved reservations with the service call; SOID is passed as 0 and the return
        /// value is always 0.
        /// </summary>
        public int UpdateTransactionLinkReservationsForServiceCall(string strCallNumber, int lCallID, int lCallMaterialBinID)
        {
            int lSalesOrderDetailBinID = 0;
            UpdateTransactionLinkReservations(strCallNumber, 0, ref lSalesOrderDetailBinID, lCallID, lCallMaterialBinID);
            return 0;
        }
        /// <summary>
        /// Updates every PO and TO reservation that already has an ID with the linked transaction
        /// number and either the SO or the call IDs. lSODetailBinID is passed by ref but only read
        /// here. Links without a saved reservation are skipped, so SaveReservations must run first.
        /// </summary>
        private int UpdateTransactionLinkReservations(string strLinkedTransactionNumber, int lSOID, ref int lSODetailBinID, int lCallID, int lCallMaterialBinID)
        {
            SQLStatement objSQL = null;
            if (_objPOTransactionLinks != null)
            {
                for (int i = 0; i <= _objPOTransactionLinks.Count - 1; i++)
                {
                    if (_objPOTransactionLinks[i].POReservationID != Basic.IDNull)
                    {
                        objSQL = new SQLStatement();
                       objSQL.Reset("POReservations");
                        // SO IDs take precedence when lSOID is not IDNull; call IDs are written
                        // only when lCallID is not IDNull; otherwise only the number and audit
                        // fields change.
                        if (lSOID != Basic.IDNull)
                        {
                            objSQL.addInt("SOID", lSOID);
                            objSQL.addInt("SODetailBinID", lSODetailBinID);
                        }
                        else if (lCallID != Basic.IDNull)
                        {
                            objSQL.addInt("CallID", lCallID);
                            objSQL.addInt("CallMaterialBinID", lCallMaterialBinID);
                        }
                        objSQL.addString("LinkedTransactionNumber", strLinkedTransactionNumber);
                        objSQL.addPreparedString("LastUpdate", "GETDATE()");
                        objSQL.addString("UpdatorID", AppUserName);
                        objSQL.Where.Append("POReservationID = [@ReservationID]");
                        objSQL.Where.addInt("@ReservationID", _objPOTransactionLinks[i].POReservationID);
                        Connection.ExecuteStatement(objSQL, SQLStatement.StatementType.Update);
                        objSQL = null;
                    }
                }
            }
            if (_objTOTransactionLinks != null)
            {
                for (int i = 0; i <= _objTOTransactionLinks.Count - 1; i++)
                {
                    if (_objTOTransactionLinks[i].TOReservationID != Basic.IDNull)
                    {
                        objSQL = new SQLStatement();
                        objSQL.Reset("ICTransferOrderReservations");
                        if (lSOID != Basic.IDNull)
                        {
                            objSQL.addInt("SOID", lSOID);
                            objSQL.addInt("SODetailBinID", lSODetailBinID);
                        }
                        else if (lCallID != Basic.IDNull)
                        {
                            objSQL.addInt("CallID", lCallID);
                            objSQL.addInt("CallMaterialBinID", lCallMaterialBinID);
                        }
                        objSQL.addString("LinkedTransactionNumber", strLinkedTransactionNumber);
                        objSQL.addPreparedString("LastUpdate", "GETDATE()");
                        objSQL.addString("UpdatorID", AppUserName);
                        objSQL.Where.Append("TOReservationID = [@ReservationID]");
                        objSQL.Where.addInt("@ReservationID", _objTOTransactionLinks[i].TOReservationID);
                        Connection.ExecuteStatement(objSQL, SQLStatement.StatementType.Update);
                        objSQL = null;
                    }
                }
            }
            return 0;
        }
        /// <summary>
        /// Flips the sign of the movement and progress quantities, for example 5 becomes −5.
        /// OrigQuantity, Scanned, OrderedQty, TransferOrderedQty, ConvFactor and costs keep their
        /// signs.
        /// </summary>
        public void ReverseQuantity()
        {
            Quantity = ReverseMe(Quantity);
            ShipQuantity = ReverseMe(ShipQuantity);
            BillQuantity = ReverseMe(BillQuantity);
            ShippedQty = ReverseMe(ShippedQty);
            BackOrderedQty = ReverseMe(BackOrderedQty);
            CanceledQty = ReverseMe(CanceledQty);
            ProcessedQty = ReverseMe(ProcessedQty);
            FulfilledQty = ReverseMe(FulfilledQty);
            PicketedQty = ReverseMe(PicketedQty);
            ArrivedQty = ReverseMe(ArrivedQty);
            TransferedQty = ReverseMe(TransferedQty);
            DisposedQty = ReverseMe(DisposedQty);
            ReceivedQty = ReverseMe(ReceivedQty);
            SourceDetailBinBackOrderedQty = ReverseMe(SourceDetailBinBackOrderedQty);
            SourceDetailBinCanceledQty = ReverseMe(SourceDetailBinCanceledQty);
            SourceDetailBinFulfilledQty = ReverseMe(SourceDetailBinFulfilledQty);
            SourceDetailBinProcessedQty = ReverseMe(SourceDetailBinProcessedQty);
            SourceDetailBinQuantity = ReverseMe(SourceDetailBinQuantity);
        }
        /// <summary>
        /// Any value equal to zero, including negative zero, comes back as plain 0; every other
        /// value is negated.
        /// </summary>
        private double ReverseMe(double dblQuantity)
        {
            if (dblQuantity != (double)0)
            {
                return 0 - dblQuantity;
            }
            else
            {
                return 0;
            }
        }
        /// <summary>
        /// Clears the origin IDs and source-bin figures and zeroes OrigDBAllocated. After this,
        /// SaveReservations subtracts nothing for earlier allocations and DBAllocated reflects only
        /// LastReservedAllocated.
        /// </summary>
        public void SetForCopy()
        {
            OrigVendorID = Basic.IDNull;
            OrigReportMaterialBinID = Basic.IDNull;
            OrigReceiptDetailBinID = Basic.IDNull;
            OrigFulfillDetailBinID = Basic.IDNull;
            OrigDBAllocated = 0;
            SourceDetailBinID = Basic.IDNull;
            SourceDetailBinBackOrderedQty = 0;
            SourceDetailBinCanceledQty = 0;
            SourceDetailBinFulfilledQty = 0;
            SourceDetailBinProcessedQty = 0;
            SourceDetailBinQuantity = 0;
        }

        /// <summary>
        /// Sets CalculatedOutCost to (1 + rate) × base, rounded to two places, where the base is
        /// cItemOutCost when bUseOutCost holds and otherwise get_GetUnitCost for strSerialNumber.
        /// Example: rate 0.1 on a base of 20 gives 22.00.
        /// </summary>
        public void CalcOutCosts(double dblOutCostRate, bool bUseOutCost, currency cItemOutCost, string strSerialNumber, bool bRecalculate)
        {
            currency cOutCostUsed = (currency)0;

            if (bUseOutCost)
            {
                CalculatedOutCost = (currency)Math.Round((1 + dblOutCostRate) * (double)cItemOutCost, 2);
            }
            else
            {
                // Goes through the cost cache, so this can call Populate and run queries when the
                // pool or serial changed.
                cOutCostUsed = get_GetUnitCost(strSerialNumber);

                CalculatedOutCost = (currency)Math.Round((1 + dblOutCostRate) * (double)cOutCostUsed, 2);
            }
            // OutCost follows the calculation unless overridden; bRecalculate replaces an override
            // and clears the flag.
            if (bRecalculate || !OverrideOutCost)
            {
                OutCost = CalculatedOutCost;
                OverrideOutCost = false;
            }
        }

        /// <summary>
        /// The sales forms that a bin's transaction links and reservations belong to: the
        /// fulfillment and the order cancellation (source forms of the SO link procedures).
        /// </summary>
        public enum CoTransactionType
        {
            SOF = 210,
            ORDER_CANCELLATION = 212
        }
    }
}
