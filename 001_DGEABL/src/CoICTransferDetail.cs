/*
 * Holds one line of an inventory transfer: the item, quantities, source warehouse and bin, and
 * links to a request, sales order, call and purchase order. It also carries GL accounts and an
 * optional fixed asset. The item, asset and service equipment objects are loaded lazily and cached
 * in private fields. The ItemID and AssetID setters drop a cached object when the ID changes, and
 * Asset_obj also drops it when the cached asset's own ID no longer matches. ValidateAsset checks
 * an asset against quantity and warehouse types, and SetGLInfo copies accounts from the item's
 * inventory code and the asset code. get_Equipment picks a service entry type from the PO and SO
 * links and fetches linked equipment once, until ClearEquipment resets it.
 */
using DG.DB;
using DG.DB.Utils;
using DG.Utils;
using DG.Resources;
using Newtonsoft.Json;

namespace DG.EA.BL
{
    #region CLASS CoICTransferDetail

    /// <summary>
    /// implements <see cref="DG.EA.BL.CoICTransferDetail"/>
    /// </summary>
    [System.Runtime.InteropServices.ProgId("CoICTransferDetail_NET.CoICTransferDetail")]
    public class CoICTransferDetail : ICoCollectable, IEHTrackingTransDetail
    {
        #region private declarations
        private const string ME_NAME = "CoICTransferDetail";
        /// <summary>
        /// Cached item for _lngItemID; null means the next Item_obj read fetches it again.
        /// </summary>
        private CoICItem _oItem = null;
        /// <summary>
        /// Cached asset; Asset_obj discards it whenever its AssetID differs from _lAssetID.
        /// </summary>
        private CoGLAsset _oAsset;
        /// <summary>
        /// Cached linked equipment, filled by get_Equipment and released by ClearEquipment.
        /// </summary>
        private CoSCEquipment _oSCEquipment = null;
        /// <summary>
        /// Set by a posting call to get_Equipment and reset by ClearEquipment.
        /// </summary>
        private bool _bFirstEquipCalled;
        #endregion

        #region public declarations
        /// <summary>
        /// Serialized
        /// </summary>
        public bool Serialized
        {
            get;
            set;
        }

        /// <summary>
        /// Quantity
        /// </summary>
        public double Quantity
        {
            get;
            set;
        }

        /// <summary>
        /// Ordered
        /// </summary>
        public double Ordered
        {
            get;
            set;
        }

        /// <summary>
        /// Requested
        /// </summary>
        public double Requested
        {
            get;
            set;
        }

        /// <summary>
        /// Transferred
        /// </summary>
        public double Transferred
        {
            get;
            set;
        }

        /// <summary>
        /// Canceled
        /// </summary>
        public double Canceled
        {
            get;
            set;
        }

        /// <summary>
        /// RequestID
        /// </summary>
        public int RequestID
        {
            get;
            set;
        } = Basic.IDNull;

        /// <summary>
        /// RequestDetailID
        /// </summary>
        public int RequestDetailID
        {
            get;
            set;
        } = Basic.IDNull;

        /// <summary>
        /// TOID
        /// </summary>
        [JsonIgnore]
        public int TOID
        {
            get;
            set;
        } = Basic.IDNull;

        /// <summary>
        /// TODetailID
        /// </summary>
        [JsonIgnore]
        public int TODetailID
        {
            get;
            set;
        } = Basic.IDNull;

        /// <summary>
        /// SOID
        /// </summary>
        public int SOID
        {
            get;
            set;
        }

        /// <summary>
        /// CallID
        /// </summary>
        public int CallID
        {
            get;
            set;
        }

        /// <summary>
        /// SODetailBinID
        /// </summary>
        public int SODetailBinID
        {
            get;
            set;
        }

        /// <summary>
        /// CallMaterialBinID
        /// </summary>
        public int CallMaterialBinID
        {
            get;
            set;
        }

        /// <summary>
        /// LinkedTransactionTransferredTo
        /// </summary>
        public bool LinkedTransactionTransferredTo
        {
            get;
            set;
        }

        /// <summary>
        /// IsAllocated
        /// </summary>
        public bool IsAllocated
        {
            get;
            set;
        }
        #endregion

        #region private fields and property
        private int _lngItemID = Basic.IDNull;

        /// <summary>
        /// Internal value for <see cref="DG.EA.BL.CoICTransferDetail.ItemID"/>
        /// </summary>
        public int ItemID
        {
            get
            {
                return _lngItemID;
            }
            set
            {
                // Only a real change drops the cached item, so assigning the same ID again keeps
                // it.
                if (_lngItemID != value)
                {
                    _oItem = null;
                }
                _lngItemID = value;
            }
        }

        /// <summary>
        /// Item
        /// </summary>
        [JsonIgnore]
        public string Item
        {
            get;
            set;
        } = string.Empty;

        /// <summary>
        /// ItemDesc
        /// </summary>
        public string ItemDesc
        {
            get;
            set;
        } = string.Empty;

        private string _sSerialNumber = string.Empty;

        /// <summary>
        /// SerialNumberID
        /// </summary>
        public int SerialNumberID
        {
            get;
            set;
        } = Basic.IDNull;

        /// <summary>
        /// UM
        /// </summary>
        public string UM
        {
            get;
            set;
        } = string.Empty;

        /// <summary>
        /// WarehouseID
        /// </summary>
        public int WarehouseID
        {
            get;
            set;
        } = Basic.IDNull;

        /// <summary>
        /// Warehouse
        /// </summary>
        public string Warehouse
        {
            get;
            set;
        } = string.Empty;

        /// <summary>
        /// WarehouseDesc
        /// </summary>
        public string WarehouseDesc
        {
            get;
            set;
        } = string.Empty;

        /// <summary>
        /// BinID
        /// </summary>
        public int BinID
        {
            get;
            set;
        } = Basic.IDNull;

        /// <summary>
        /// Bin
        /// </summary>
        public string Bin
        {
            get;
            set;
        } = string.Empty;

        /// <summary>
        /// BinDesc
        /// </summary>
        public string BinDesc
        {
            get;
            set;
        } = string.Empty;

        /// <summary>
        /// StockTypeID
        /// </summary>
        public int StockTypeID
        {
            get;
            set;
        } = Basic.IDNull;

        /// <summary>
        /// SourceStockTypeID
        /// </summary>
        public int SourceStockTypeID
        {
            get;
            set;
        } = Basic.IDNull;
        #endregion Item Details Scope

        #region Asset Details Scope

        private int _iBranchID = Basic.IDNull;
        private int _iDivisionID = Basic.IDNull;
        private int _iBalanceSheetGroupID = Basic.IDNull;
        private int _iIntercompanyGLID = Basic.IDNull;
        /// <summary>
        /// ValidateAsset writes this field directly as well as through AssetID, which is why
        /// Asset_obj rechecks the cached asset's ID.
        /// </summary>
        private int _lAssetID = Basic.IDNull;

        /// <summary>
        /// AssetCodeID
        /// </summary>
        public int AssetCodeID
        {
            get;
            set;
        } = Basic.IDNull;

        /// <summary>
        /// InventoryGLID
        /// </summary>
        public int InventoryGLID
        {
            get;
            set;
        } = Basic.IDNull;

        /// <summary>
        /// InventoryDeptID
        /// </summary>
        public int InventoryDeptID
        {
            get;
            set;
        } = Basic.IDNull;

        /// <summary>
        /// AdjGLID
        /// </summary>
        public int AdjGLID
        {
            get;
            set;
        } = Basic.IDNull;

        /// <summary>
        /// AdjDeptID
        /// </summary>
        public int AdjDeptID
        {
            get;
            set;
        } = Basic.IDNull;

        /// <summary>
        /// AssetGLID
        /// </summary>
        public int AssetGLID
        {
            get;
            set;
        } = Basic.IDNull;

        /// <summary>
        /// AccumDeprGLID
        /// </summary>
        public int AccumDeprGLID
        {
            get;
            set;
        } = Basic.IDNull;
        #endregion

        /// <summary>
        /// LinkedTransactionNumber
        /// </summary>
        public string LinkedTransactionNumber
        {
            get;
            set;
        } = string.Empty;

        /// <summary>
        /// LinkedTransactionNewBinID
        /// </summary>
        public int LinkedTransactionNewBinID
        {
            get;
            set;
        } = Basic.IDNull;

        /// <summary>
        /// FirstEquipmentCalled
        /// </summary>
        public bool FirstEquipmentCalled
        {
            get
            {
                return _bFirstEquipCalled;
            }
            set
            {
                _bFirstEquipCalled = value;
            }
        }

        /// <summary>
        /// Bins
        /// </summary>
        public CoICDetailBins Bins
        {
            get;
            set;
        } = new CoICDetailBins();

        /// <summary>
        /// SetItem_obj
        /// </summary>
        [JsonIgnore]
        public CoICItem SetItem_obj
        {
            set
            {
                // Any previous item is dropped first. The new one is kept only when its ItemID
                // matches _lngItemID; otherwise _oItem stays null and the next Item_obj read
                // fetches the item by ID. Set ItemID before assigning an item object, or the
                // object is ignored.
                if (_oItem != null)
                {
                    _oItem = null;
                }

                if (value != null && value.ItemID == _lngItemID)
                {
                    _oItem = value;
                }
            }
        }

        /// <summary>
        /// Item_obj
        /// </summary>
        [JsonIgnore]
        public CoICItem Item_obj
        {
            get
            {
                if (_oItem == null)
                {
                    // A real ID fetches the item from the shared connection's IC item collection.
                    // With no ID, a new empty item is cached instead.
                    if (_lngItemID != Basic.IDNull)
                    {
                        _oItem = CoConnection.Instance.IC.Items[_lngItemID];
                    }
                    else // user probably hasn't selected an item yet...
                    {
                        _oItem = new CoICItem();
                    }
                }
                return _oItem;
            }
        }

        /// <summary>
        /// AssetID
        /// </summary>
        public int AssetID
        {
            get
            {
                return _lAssetID;
            }
            set
            {
                if (_lAssetID != value)
                {
                    _oAsset = null;
                }
                _lAssetID = value;
            }
        }

        /// <summary>
        /// Asset_obj
        /// </summary>
        [JsonIgnore]
        public CoGLAsset Asset_obj
        {
            get
            {
                // Catches a stale cache left when ValidateAsset changed _lAssetID without clearing
                // _oAsset.
                if (_oAsset != null && _oAsset.AssetID != _lAssetID)
                {
                    _oAsset = null;
                }
                // With AssetID at Basic.IDNull nothing is loaded and the getter returns null, so
                // callers check the ID first, as SetGLInfo does.
                if (_oAsset == null && _lAssetID != Basic.IDNull)
                {
                    _oAsset = new CoGLAsset();
                    _oAsset.Load(_lAssetID);
                }
                return _oAsset;
            }
        }

        /// <summary>
        /// ResetAsset_obj
        /// </summary>
        public void ResetAsset_obj()
        {
            _oAsset = null;
        }

        /// <summary>
        /// BranchID
        /// </summary>
        [JsonIgnore]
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

        /// <summary>
        /// DivisionID
        /// </summary>
        [JsonIgnore]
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

        /// <summary>
        /// BalanceSheetGroupID
        /// </summary>
        [JsonIgnore]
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

        /// <summary>
        /// IntercompanyGLID
        /// </summary>
        [JsonIgnore]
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

        /// <summary>
        /// SerialNumber
        /// </summary>
        [JsonIgnore]
        public string SerialNumber
        {
            get
            {
                return _sSerialNumber;
            }
            set
            {
                _sSerialNumber = value;
                // Keeps the cached equipment's serial number in step. When no equipment is cached
                // yet, get_Equipment passes the current SerialNumber when it loads one.
                if (_oSCEquipment != null)
                {
                    _oSCEquipment.SerialNumber = value;
                }
            }
        }

        /// <summary>
        /// Serialized_EntryTypeID
        /// </summary>
        [JsonIgnore]
        public int Serialized_EntryTypeID
        {
            get
            {
                // Cases are tested in this order, so a PO link with a positive quantity wins over
                // an SO link. Example: PODetailBinID set and Quantity 5 gives ServiceToStock. With
                // PODetailBinID at Basic.IDNull, SODetailBinID set and Quantity 0, the result is
                // NegativeShippedAsService, because only a quantity above zero counts as shipped.
                if (PODetailBinID != Basic.IDNull && Quantity > 0)
                {
                    // goods back from service location are transferred with 87 (direction in)
                    return SCEntryType.ServiceToStock;
                }
                else if (SODetailBinID != Basic.IDNull)
                {
                    if (Quantity > 0)
                    {
                        // goods were shipped to customer as service
                        return SCEntryType.ShippedAsService;
                    }
                    else
                    {
                        // goods were returned from billed service and put back into stock inventory
                        return SCEntryType.NegativeShippedAsService;
                    }
                }
                else
                {
                    // In all other cases use regular serial number transfer
                    return SCEntryType.LaborAndMaterials;
                }
            }
        }

        /// <summary>
        /// Method get_Equipment
        /// </summary>
        /// <param name="bPosting"></param>
        /// <returns></returns>
        public CoSCEquipment get_Equipment(bool bPosting)
        {
            // A posting call marks the first equipment call; the flag only matters to the lookup
            // below when no equipment is cached yet.
            if (bPosting)
            {
                _bFirstEquipCalled = true;
            }
            // The lookup runs once, and later calls return the cached object until ClearEquipment
            // empties it. The flag goes through a local copy, so a value written back through that
            // ref parameter is not stored in _bFirstEquipCalled. _oSCEquipment, by contrast,
            // receives the equipment directly.
            if (_oSCEquipment == null)
            {
                bool tempRefParam = FirstEquipmentCalled;
                SCLibrary.SC_GetLinkedEquipment(ItemID, Serialized_EntryTypeID, ref tempRefParam, ref _oSCEquipment, SerialNumber, Basic.IDNull, Basic.IDNull, TransferNumber);
            }
            return _oSCEquipment;
        }

        /// <summary>
        /// Method get_Equipment
        /// </summary>
        /// <returns></returns>
        public CoSCEquipment get_Equipment()
        {
            // Non-posting form; it leaves the first-equipment flag as it is.
            return get_Equipment(false);
        }

        /// <summary>
        /// Method ValidateAsset
        /// </summary>
        /// <param name="iAssetID"></param>
        /// <param name="dblQuantity"></param>
        /// <param name="iSrcBinID"></param>
        /// <param name="iSrcWarehouseTypeID"></param>
        /// <param name="iDestBinID"></param>
        /// <param name="iDestWarehouseTypeID"></param>
        /// <param name="strMessage"></param>
        /// <returns></returns>
        public bool ValidateAsset(int iAssetID, double dblQuantity, int iSrcBinID, int iSrcWarehouseTypeID, int iDestBinID, int iDestWarehouseTypeID, ref string strMessage)
        {
            // Assigns the backing field directly, so the cached asset is not cleared here.
            // Asset_obj detects the ID mismatch and loads the asset for iAssetID.
            _lAssetID = iAssetID;
            if (iAssetID != Basic.IDNull)
            {
                CoGLAsset oAsset = Asset_obj;
                // Checks stop at the first failure and leave a single message. Example: an asset
                // of quantity 1 sent with dblQuantity 2 reports the quantity mismatch, and the bin
                // checks are not reached. An asset with a bin must leave from that bin. An asset
                // with no bin may not leave a fixed asset warehouse and must go into one.
                if (oAsset.Quantity != dblQuantity)
                {
                    strMessage = Strings.MessageStringGet(ME_NAME, "TheQuantityBeingTransferredDoesNotMatchTheQuantityOnTheFixedAsset", new object[] { oAsset.AssetNumber });
                }
                else if (oAsset.BinID != Basic.IDNull && oAsset.BinID != iSrcBinID)
                {
                    strMessage = Strings.MessageStringGet(ME_NAME, "TheSourceWarehouseAndBinDoesNotMatchTheWarehouseAndBinOnTheFixedAsset", new object[] { oAsset.AssetNumber });
                }
                else if (oAsset.BinID == Basic.IDNull && iSrcWarehouseTypeID == CoICWarehouseTypeEnum.FixedAsset)
                {
                    strMessage = Strings.MessageStringGet(ME_NAME, "TheSourceWarehouseCannotBeAFixedAssetWarehouse", new object[] { oAsset.AssetNumber });
                }
                else if (oAsset.BinID == Basic.IDNull && iDestWarehouseTypeID != CoICWarehouseTypeEnum.FixedAsset)
                {
                    strMessage = Strings.MessageStringGet(ME_NAME, "TheDestinationWarehouseMustBeAFixedAssetWarehouse", new object[] { oAsset.AssetNumber });
                }
                oAsset = null;
            }
            else if (iSrcWarehouseTypeID == CoICWarehouseTypeEnum.FixedAsset)
            {
                strMessage = Strings.MessageStringGet(ME_NAME, "TheSourceWarehouseCannotBeAFixedAssetWarehouseIfAFixedAssetIsNotBeingTransferred");
            }
            else if (iDestWarehouseTypeID == CoICWarehouseTypeEnum.FixedAsset)
            {
                strMessage = Strings.MessageStringGet(ME_NAME, "TheDestinationWarehouseCannotBeAFixedAssetWarehouseIfAFixedAssetIsNotBeingTransferred");
            }
            // Success means the message is empty, so strMessage must be non-null on entry. A
            // message already present on entry also makes the result false.
            return strMessage.Length == 0;
        }

        /// <summary>
        /// Method SetGLInfo
        /// </summary>
        public void SetGLInfo()
        {
            // Inventory and adjustment accounts come from the item's inventory code.
            // InventoryDeptID is set to 0, and the code's InventoryDeptID goes into AdjDeptID
            // instead.
            InventoryGLID = Item_obj.InventoryCode.InventoryGLID;
            InventoryDeptID = 0;
            AdjGLID = Item_obj.InventoryCode.AdjGLID;
            AdjDeptID = Item_obj.InventoryCode.InventoryDeptID;
            // Asset accounts are filled only when an asset ID is set, which avoids reading
            // Asset_obj when it would return null.
            if (_lAssetID != Basic.IDNull)
            {
                AssetGLID = Asset_obj.AssetCode_obj.AssetGLID;
                AccumDeprGLID = Asset_obj.AssetCode_obj.AccumDeprGLID;
            }
        }

        /// <summary>
        /// TransferNumber
        /// </summary>
        [JsonIgnore]
        public string TransferNumber
        {
            get;
            set;
        } = "";

        #region "Command and Acte Fields"

        /// <summary>
        /// PODetailBinID
        /// </summary>
        public int PODetailBinID
        {
            get;
            set;
        } = Basic.IDNull;

        /// <summary>
        /// LineNumber
        /// </summary>
        public string LineNumber
        {
            get;
            set;
        } = "";

        /// <summary>
        /// WarehouseTypeID
        /// </summary>
        [JsonIgnore]
        public int WarehouseTypeID
        {
            get;
            set;
        } = Basic.IDNull;
        #endregion

        #region public constructors and destructors
        /// <summary>
        /// CoICTransferDetail
        /// </summary>
        public CoICTransferDetail()
        {
            FirstEquipmentCalled = false;
        }

        /// <summary>
        /// On finalization the equipment is cleared and any cached item is disposed.
        /// </summary>
        ~CoICTransferDetail()
        {
            ClearEquipment();
            if (_oItem != null)
            {
                _oItem.Dispose();
                _oItem = null;
            }
        }
        #endregion public

        #region public methods
        /// <summary>
        /// Method ClearEquipment
        /// </summary>
        public void ClearEquipment()
        {
            // Clears the equipment object's own state before dropping the reference. It also
            // resets the first-call flag so the next get_Equipment starts a fresh lookup.
            if (_oSCEquipment != null)
            {
                _oSCEquipment.Clear();
            }
            _oSCEquipment = null;
            _bFirstEquipCalled = false;
        }
        #endregion public
    }
    #endregion
}
