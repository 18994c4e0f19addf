/*
 * Models one sales-order or RMA line. InitData fills it from a result row and InitNew starts it
 * blank. Its warehouse and bin allocations load lazily through SO_OrderGetDetailBins, and Store
 * writes the line row, its new or dirty bin rows and any serial-number allocations. Between load
 * and save, callers set item defaults, default bins, kit components, a core charge line, out
 * costs, cancellation or a sign flip. Stocked lines keep their quantities in bins, which must add
 * up to the line Quantity. Several lookups are cached on the instance, some keyed on the ID they
 * were read for.
 */
using System;
using System.Data.SqlTypes;
using System.Runtime.InteropServices;
using System.Text;
using DG.DB;
using DG.DB.Utils;
using DG.Utils;
using DG.Exceptions;
using DG.Resources;

namespace DG.EA.BL
{
    /// <summary>
    /// <para>A line item for the sales order.</para>
    /// </summary>
    [ProgId("CoSOOrderDetail_NET.CoSOOrderDetail")]
    public class CoSOOrderDetail : CoSalesItemDetail, ICoTreeCollectable, ICoCollectable
    {
        #region Constants

        /// <summary>
        /// Passed as the first argument to Strings.MessageStringGet, which selects the message text
        /// CoreChargeItem reports.
        /// </summary>
        private const string ME_NAME = "CoSOOrderDetail";

        /// <summary>
        /// Indicates that this line item is in a sales order.
        /// </summary>
        private const int MODE_SO = 1;

        /// <summary>
        /// Indicates that this line item is in an RMA.
        /// </summary>
        private const int MODE_RMA = 2;
        #endregion
        #region Fields

        /// <summary>
        /// The collection that owns this line, set by InitNew or InitData; CoreChargeItem and
        /// MakeCopy create their new lines through it, so both need it set first.
        /// </summary>
        CoSOOrderDetails _objParentCollection;
        /// <summary>
        /// Set by Store to true when the current save inserted a new row (DetailID was unset) and
        /// to false when it updated an existing one; read through Inserting.
        /// </summary>
        bool _blnInserting;

        /// <summary>
        /// The collection of bins.
        /// </summary>
        CoICDetailBins _objBins;

        /// <summary>
        /// The bookmark (ordering) of the line item
        ///  		Note: this is an [overkill] marker because it
        ///  		is used for listing.
        /// </summary>
        string _strBookmark = string.Empty;

        /// <summary>
        /// TRUE indicates that there are bins that have links.
        /// </summary>
        bool _bLinksExist = false;

        /// <summary>
        /// A string containing the warehouses and bins (first) referenced by this detail.
        /// </summary>
        string _strWarehousesAndBinsForGUI = string.Empty;

        /// <summary>
        /// Guards the lazy bin summary: WarehousesAndBinsForGUI, LinksExist and
        /// get_DefaultDetailWarehouseID run UpdateDateMembersFromBins once, then reuse the values
        /// it stored.
        /// </summary>
        bool _bDateMembersFromBinsInited = false;

        /// <summary>
        /// Indicates whether this detail is part of a sales order or an RMA.
        /// </summary>
        int _nMode;

        /// <summary>
        /// Indicates whether the outcost was overridden or not.
        /// </summary>
        bool _OverrideOutCost;

        /// <summary>
        /// Indicates whether the outcost was set to the base outcost or not.
        /// </summary>
        bool _UseBaseOutCost = false;

        /// <summary>
        /// Collection of kit components. This is a list of type SODetail
        /// </summary>
        CoSOOrderDetails _KitDetails;

        /// <summary>
        /// The core charge item.
        /// </summary>
        CoSOOrderDetail _oCoreChargeItem;

        /// <summary>
        /// Original value for Canceled.
        /// </summary>
        double _canceled_Orig;

        /// <summary>
        /// Useful to cache item materials count.
        /// </summary>
        int _ItemMaterialCount_lItemID = Basic.IDNull;

        /// <summary>
        /// Cached result of the ICItemMaterials count, valid only while _ItemMaterialCount_lItemID
        /// matches the current item ID.
        /// </summary>
        int _ItemMaterialCount_lCount;

        /// <summary>
        /// Indicates that the out costs have been calculated for this detail already
        /// </summary>
        bool bRateQueried_CalcOutCosts;
        #endregion

        #region Properties

        public bool _bOrderDetailHasBeenCheckedForDups { get; set; }

        /// <summary>
        /// Indicates whether the outcost was overridden or not.
        /// </summary>
        public bool OverrideOutCost
        {
            // A true value makes CalcOutCosts keep a non-stocked line's OutCost instead of
            // replacing it with the calculated one, unless a recalculation is forced.
            get { return _OverrideOutCost; }
            set { _OverrideOutCost = value; }
        }

        /// <summary>
        /// Indicates whether the outcost was set to the base outcost on unstocked items only or not.
        /// </summary>
        public bool UseBaseOutCost
        {
            // CalcOutCosts overwrites this from the item each time it runs, so a value set here
            // lasts only until the next out-cost calculation.
            get { return _UseBaseOutCost; }
            set { _UseBaseOutCost = value; }
        }

        /// <summary>
        /// OutCost Manager object
        /// </summary>
        public CoICOutCostManager _objOutCostManager { get; set; }

        /// <summary>
        /// Used for temporary flag of bill to prevent locking no bill items
        /// </summary>
        public bool _blnTempBill { get; set; }

        /// <summary>
        /// Collection of kit components. This is a list of type SODetail
        /// </summary>
        public CoSOOrderDetails KitDetails
        {
            // Holds whatever collection a caller assigns; GetKittingSubComponents returns its own
            // new collection rather than filling this one.
            get { return _KitDetails; }
            set { _KitDetails = value; }
        }

        /// <summary>
        /// Original value for Canceled.
        /// </summary>
        public double OrigCanceled
        {
            // Load sets this to the Canceled value read from the database, so it holds the
            // canceled count as last saved; ReverseQuantity negates it along with Canceled.
            get { return _canceled_Orig; }
            set { _canceled_Orig = value; }
        }

        /// <summary>
        /// Gets whether this detail is part of a sales order or an RMA.
        /// </summary>
        public bool SOMode
        {
            // True only when the mode given to InitData, SetMode or CopyFrom equals MODE_SO; a
            // line started by InitNew keeps mode 0 and is neither SO nor RMA.
            get { return _nMode == MODE_SO; }
        }

        /// <summary>
        /// Gets whether this detail is part of a sales order or an RMA.
        /// </summary>
        public bool RMAMode
        {
            // True only when the mode equals MODE_RMA; Store uses the same mode constant to decide
            // whether IsRMAReturn follows the sign of Quantity.
            get { return _nMode == MODE_RMA; }
        }

        public int SetMode
        {
            // Write-only setter for the mode; MakeCopy uses it to carry the mode over to the copy.
            set { _nMode = value; }
        }

        public int GetMode
        {
            get { return _nMode; }
        }

        public string LineType
        {
            // A negative Quantity marks a return; zero or positive counts as a shipment, so a
            // zero-quantity line reports "Ship".
            get { return (Quantity < 0) ? "Return" : "Ship"; }
        }

        public string Bookmark
        {
            // Built in Load from the SOID, DetailID and item ID; it is not rebuilt when DetailID
            // is assigned later in Store.
            get { return _strBookmark; }
        }

        public bool Inserting
        {
            get { return _blnInserting; }
        }

        /// <summary>
        /// Related detail ID
        /// </summary>
        public int RelatedDetailID { get; set; } = Basic.IDNull;

        public int StatusID { get; set; } = 1;

        public string Status { get; set; } = string.Empty;

        /// <summary>
        /// The picket count (for items picketed by Logistics)
        /// </summary>
        public double Picketed { get; set; }

        /// <summary>
        /// The ship count
        /// </summary>
        public double Shipped { get; set; }

        /// <summary>
        /// The fulfilled count (for items counted by Logistics)
        /// </summary>
        public double Fulfilled { get; set; }

        /// <summary>
        /// The bill count
        /// </summary>
        public double Billed { get; set; }

        /// <summary>
        /// The pre-bill count
        /// </summary>
        public double PreBilled { get; set; }

        /// <summary>
        /// The To-Bill count based on a pending W/O or W/I
        /// </summary>
        public double ToBill { get; set; }

        /// <summary>
        /// The out cost
        /// </summary>
        public currency OutCost { get; set; } = (currency)0;

        /// <summary>
        /// The labor extended out cost
        /// </summary>
        public currency OutCostExtended { get; set; } = (currency)0;

        /// <summary>
        /// The labor extended calculated out cost
        /// </summary>
        public currency CalculatedOutCost { get; set; } = (currency)0;

        public int OrigVendorID { get; set; } = Basic.IDNull;

        public int OrigPOID { get; set; } = Basic.IDNull;

        public int OrigPOOrderDetailID { get; set; } = Basic.IDNull;

        public currency OrigPOCost { get; set; } = (currency)0;

        public string TrackingNumber { get; set; } = string.Empty;

        /// <summary>
        /// The serial number.
        /// </summary>
        public string EquipmentNumber
        {
            // Looks up the number for the current equipment ID and caches it. A change of
            // EquipmentID clears the cache, and so does an empty result, so an empty number is
            // queried again on every read.
            get
            {
                if (EquipmentID == Basic.IDNull)
                    return "";
                
                if (_EquipmentNumber_lEquipmentID != EquipmentID)
                    _EquipmentNumber_strEquipmentNumber = "";
                if (_EquipmentNumber_strEquipmentNumber == "")
                {
                    _EquipmentNumber_lEquipmentID = EquipmentID;
                    _EquipmentNumber_strEquipmentNumber = Connection.GetSingleDBValueString("EquipmentNumber", "SCEquipments", "EquipmentID = " + EquipmentID);
                }
                return _EquipmentNumber_strEquipmentNumber;
            }
        }

        private int _lFirstWarehouseID = Basic.IDNull;

        /// <summary>
        /// The contract number.
        /// </summary>
        public string ContractNumber
        {
            // Same caching scheme as EquipmentNumber, keyed on ContractID. The NZ lookup variant
            // is used, so a missing contract number comes back as an empty string and is
            // re-queried on the next read.
            get
            {
                if (ContractID == Basic.IDNull)
                    return "";

                if (_ContractNumber_lContractID != ContractID)
                    _ContractNumber_strContractNumber = "";
                if (_ContractNumber_strContractNumber == "")
                {
                    _ContractNumber_lContractID = ContractID;
                    _ContractNumber_strContractNumber = Connection.GetSingleDBValueNZString("ContractNumber", "SCContracts", "ContractID = " + ContractID);
                }
                return _ContractNumber_strContractNumber;
            }
        }

        public int ContractDetailID { get; set; } = Basic.IDNull;

        public int ContractDetailLinkFlag { get; set; }

        public int WorkOrderID { get; set; } = Basic.IDNull;

        private string _EquipmentNumber_strEquipmentNumber = string.Empty;

        private int _EquipmentNumber_lEquipmentID = Basic.IDNull;

        private string _ContractNumber_strContractNumber = string.Empty;

        private int _ContractNumber_lContractID = Basic.IDNull;

        public int ReturnCodeID { get; set; } = Basic.IDNull;

        public string ReturnRemarks { get; set; } = string.Empty;

        public string Remarks { get; set; } = string.Empty;

        public string Notes { get; set; } = string.Empty;

        public bool IsReturn
        {
            get { return Quantity < 0.0; }
        }

        public void GetListOfAvailableSerialNumbers()
        {
            string strSQLQuery = string.Empty;
            Results rs;
            if (Connection.GetResults(strSQLQuery, out rs))
            {
                do
                {
                } while (rs.HasMoreRecords());
            }
        }

        /// <summary>
        /// OutCost Manager object
        /// </summary>
        public CoICOutCostManager OutCostManager
        {
            // Creates the out-cost manager on first use; CalcOutCosts reads the rate through it.
            get
            {
                if (_objOutCostManager == null)
                    _objOutCostManager = new CoICOutCostManager();
                return _objOutCostManager;
            }
        }

        /// <summary>
        /// The warehouse, bin and allocated quantity
        /// </summary>
        public override CoICDetailBins Bins
        {
            // Lazy load: the first read creates an empty collection and fills it from the database
            // only when both SOID and DetailID are set. A new, unsaved line therefore starts with
            // no bins, and assigning a collection through the setter skips the database load.
            get
            {
                if (_objBins == null)
                {
                    _objBins = new CoICDetailBins();

                    if (SOID != Basic.IDNull && DetailID != Basic.IDNull)
                        LoadBins(SOID, DetailID);
                }
                return _objBins;
            }
            set { _objBins = value; }
        }

        /// <summary>
        /// Indicates whether the detail has an overridden cost
        /// </summary>
        public bool OverriddenCost { get; set; }

        /// <summary>
        /// Gets a string list of the warehouses and bins references by this detail.
        /// </summary>
        public string WarehousesAndBinsForGUI
        {
            get
            {
                // The summary is computed once, without touching quantities; after the bins
                // change, call UpdateDateMembersFromBins directly to refresh it.
                if (!_bDateMembersFromBinsInited)
                {
                    UpdateDateMembersFromBins();
                    _bDateMembersFromBinsInited = true;
                }
                return _strWarehousesAndBinsForGUI;
            }
        }

        public bool LinksExist
        {
            get
            {
                // True when any bin reports a non-zero AllLinkedOrderedQty. For a non-stocked
                // line, UpdateDateMembersFromBins does not set this, so it stays at its previous
                // value.
                if (!_bDateMembersFromBinsInited)
                {
                    UpdateDateMembersFromBins();
                    _bDateMembersFromBinsInited = true;
                }
                return _bLinksExist;
            }
        }

        public int ItemMaterialCount
        {
            get
            {
                // A changed item ID resets the cache key, so the next branch queries again. For
                // example, after the item changes from 12 to 15 the key becomes IDNull and the
                // count is read for item 15.
                if (_lngItemID != _ItemMaterialCount_lItemID)
                    _ItemMaterialCount_lItemID = Basic.IDNull;

                if (_ItemMaterialCount_lItemID == Basic.IDNull)
                {
                    _ItemMaterialCount_lItemID = _lngItemID;
                    // Counts the material rows for the item; GetKittingSubComponents builds one
                    // component line per material.
                    _ItemMaterialCount_lCount = Connection.GetSingleDBValueInt("COUNT(*)", "ICItemMaterials", "ItemID = " + _ItemMaterialCount_lItemID);
                }
                return _ItemMaterialCount_lCount;
            }
        }

        public int get_DefaultDetailWarehouseID(int lDefaultWarehouseID)
        {
            // Makes sure _lFirstWarehouseID has been computed from the bins before it is read.
            if (!_bDateMembersFromBinsInited)
            {
                UpdateDateMembersFromBins();
                _bDateMembersFromBinsInited = true;
            }
            // Returns the first bin's warehouse when there is one; for a line without bins, or a
            // non-stocked line, the caller's default comes back unchanged.
            if (_lFirstWarehouseID != Basic.IDNull)
                return _lFirstWarehouseID;

            return lDefaultWarehouseID;
        }
        #endregion

        #region Constructor

        public CoSOOrderDetail()
        {
            // STOCKTYPE
            StockTypeID = (int)CoStockType.INVENTORY;
        }
        #endregion // Constructor

        /// <summary>
        /// Builds one component line per item material of objSODetail. Each component gets
        /// quantities scaled by the material quantity and its own computed price, and is linked to
        /// the kit through KitParent and KitComponents. The kit price is then either reduced by the
        /// components' worth, when discount tracking is on, or spread over the components by
        /// weighting. The components are added to the returned collection, not to KitDetails.
        /// </summary>
        public CoSOOrderDetails GetKittingSubComponents(CoSOOrderDetail objSODetail, CoSOOrder objSOOrder, int lPriceLevelID)
        {
            CoSOOrderDetails colComponents = new CoSOOrderDetails();

            for (int i = 0; i < objSODetail.Item_obj.Materials.Count; i++)
            {
                CoICItemMaterial objComponent = objSODetail.Item_obj.Materials[i];

                // Creating the line through the order's Details collection sets its parent
                // collection; the same object is then added both to the kit's KitComponents and to
                // the returned list.
                CoSOOrderDetail objSOSubDetail = objSOOrder.Details.Create();
                objSOSubDetail.InitializingObject = true;
                objSOSubDetail.KitParent = objSODetail;
                objSODetail.KitComponents.Add(objSOSubDetail);
                objSOSubDetail.KitComponentQuantity = objComponent.Quantity;
                objSOSubDetail.ItemID = objComponent.MaterialID;
                objSOSubDetail.ConvFactor = 1;
                objSOSubDetail.RollUpPrice = true;
                objSOSubDetail.PriceManager.PriceSourceID = objSODetail.PriceManager.PriceSourceID;
                objSOSubDetail.Description = objSOSubDetail.Item_obj.Description;
                objSOSubDetail.UMID = objSOSubDetail.Item_obj.UMID;
                objSOSubDetail.UM = CoConnection.Instance.IC.Units[objSOSubDetail.UMID].TextID;
                // A component counts as stocked only when its item carries an inventory code.
                objSOSubDetail.Stocked = objSOSubDetail.Item_obj.InventoryCodeID != Basic.IDNull;

                //Quantity and Price calculations below need to be weighted for the subcomponent quantity
                objSOSubDetail.Quantity = objSODetail.Quantity * objComponent.Quantity;
                objSOSubDetail.Canceled = objSODetail.Canceled * objComponent.Quantity;
                objSOSubDetail.BackOrdered = objSODetail.BackOrdered * objComponent.Quantity;
                objSOSubDetail.ToBill = objSODetail.ToBill * objComponent.Quantity;
                // The component is priced for its own scaled quantity, the order's customer and
                // the transaction date, at the given price level.
                objSOSubDetail.PriceManager.SetInfo(objSOSubDetail.ItemID, "", lPriceLevelID, objSOSubDetail.ConvFactor, objSOSubDetail.Quantity, objSOOrder.CustomerID, objSOOrder.TransDate);
                objSOSubDetail.Price = objSOSubDetail.PriceManager.ComputePrice();

                objSOSubDetail.RollUpPrice = true;
                objSOSubDetail.DisplayPrice = objSOSubDetail.Price;
                objSOSubDetail.TaxFlagID = objSOSubDetail.Item_obj.TaxFlagID;
                objSOSubDetail.TaxFlag = objSOSubDetail.Item_obj.TaxFlag;
                objSOSubDetail.EquipmentID = Basic.IDNull;
                objSOSubDetail.ContractID = Basic.IDNull;
                objSOSubDetail.Bill = true;
                objSOSubDetail.DeptID = objSODetail.DeptID;
                objSOSubDetail.SetGLInfo(true);
                colComponents.Add(objSOSubDetail);
            }

            // The registry setting chooses between the two pricing branches below and is stored on
            // the kit line as TrackKitDiscount.
            bool bTrackDiscountsEnabled = Core.GetRegValueEZBool(Core.REG_SUBKEY_ENUM.GENERAL, "EnabledNonInventoryKitTrackingSales");
            objSODetail.TrackKitDiscount = bTrackDiscountsEnabled;

            Double dblTotalWorthOfComponents = 0;
            // Captured before either branch changes objSODetail.Price, so it is the kit's price as
            // it stood on entry.
            Double dblTotalWorthOfKit = (double)objSODetail.Price;

            for (int i = 0; i < colComponents.Count; i++)
            {
                // Each component's worth is its unit price times its per-kit quantity. For
                // example, components at 10 x 2 and 30 x 2 give a total worth of 80.
                dblTotalWorthOfComponents = dblTotalWorthOfComponents + ((Double)colComponents[i].Price * colComponents[i].KitComponentQuantity);
            }

            if (bTrackDiscountsEnabled)
            {
                if (objSODetail.Price != 0 && objSODetail.Price != objSODetail.DisplayPrice)
                {
                    // Assume $Price was overridden
                    objSODetail.DisplayPrice = objSODetail.Price;
                }
                // With tracking on, the kit keeps only the difference: a kit priced 100 over
                // components worth 80 is left at 20. If the components are worth more than the
                // kit, the result is negative.
                objSODetail.Price = (currency)(dblTotalWorthOfKit - dblTotalWorthOfComponents);
            }
            else
            {
                if (objSODetail.Price != 0 && objSODetail.Price != objSODetail.DisplayPrice)
                {
                    // Assume $Price was overridden
                    objSODetail.DisplayPrice = objSODetail.Price;
                }

                // Weightings must be set before DistributePriceToKitComponents runs on the next
                // step, which uses them to spread the kit's displayed price.
                for (int j = 0; j < colComponents.Count; j++)
                {
                    // Each component's share of the total component worth. Example: 20 out of 80
                    // gives 0.25. If every component is priced at 0, the weighting is 0.
                    colComponents[j].KitComponentWeighting = (dblTotalWorthOfComponents == 0) ? 0 :
                        ((Double)colComponents[j].Price * colComponents[j].KitComponentQuantity)
                        / dblTotalWorthOfComponents;
                }

                // The kit line's Price becomes the value returned after DisplayPrice and Discount
                // have been distributed to the components.
                objSODetail.Price = objSODetail.DistributePriceToKitComponents(objSODetail.DisplayPrice, objSODetail.Discount);
            }

            return colComponents;
        }

        /// <summary>
        /// After the base class updates quantities, each component's ToBill is set to the kit's
        /// ToBill times its per-kit quantity, and its Bill flag is copied from the kit. For
        /// example, ToBill 3 with a per-kit quantity of 2 gives 6.
        /// </summary>
        public override void UpdateKittingSubcomponentQuantities()
        {
            base.UpdateKittingSubcomponentQuantities();

            //Quantity's must be weighted for each kit subcomponent
            foreach (CoSOOrderDetail objSODetail in KitComponents)
            {
                objSODetail.ToBill = ToBill * objSODetail.KitComponentQuantity;
                objSODetail.Bill = Bill;
            }
        }

        public CoSOOrderDetail CoreChargeItem(int iCustomerID, int iPriceLevelID, int iSalesRepID, DateTime dtTransDate, ref string sMessage)
        {
            // Same as the full overload with a line-number offset of 0.
            return CoreChargeItem(iCustomerID, iPriceLevelID, iSalesRepID, dtTransDate, ref sMessage, 0);
        }

        public CoSOOrderDetail CoreChargeItem(int iCustomerID, int iPriceLevelID, int iSalesRepID, DateTime dtTransDate, ref string sMessage, int iLineNumberOffset)
        {
            // Creates the core charge line at most once per detail and returns the cached one on
            // later calls. A line is made only for a returnable item that names a core charge
            // item. The new line takes the detail's quantity, a computed price with no discount,
            // and zeroed canceled, back-ordered and to-bill counts. If the core charge item is
            // unsuitable, sMessage is set and null is returned.
            sMessage = "";
            if (_oCoreChargeItem == null && Item_obj.Returnable && Item_obj.CoreChargeItemID != Basic.IDNull)
            {
                _oCoreChargeItem = this._objParentCollection.Create();
                // The line number is the parent collection's next number plus the offset, so
                // callers adding several lines in one pass can keep numbers apart.
                _oCoreChargeItem.LineNumber = (this._objParentCollection.NextLineNumberInt + iLineNumberOffset).ToString();
                _oCoreChargeItem.ItemID = Item_obj.CoreChargeItemID;
                _oCoreChargeItem.ConvFactor = 1;

                // The case-insensitive checks append the source item number in parentheses only
                // when the core charge description contains neither this line's description nor
                // the item number.
                if (_oCoreChargeItem.Item_obj.Description.ToUpper().IndexOf(Description.ToUpper()) == -1 &&
                    _oCoreChargeItem.Item_obj.Description.ToUpper().IndexOf(_oItem.Item.ToUpper()) == -1)
                    _oCoreChargeItem.Description = _oCoreChargeItem.Item_obj.Description + " (" + _oItem.Item + ")";
                else
                    _oCoreChargeItem.Description = _oCoreChargeItem.Item_obj.Description;

                _oCoreChargeItem.UMID = _oCoreChargeItem.Item_obj.UMID;
                _oCoreChargeItem.UM = CoConnection.Instance.IC.Units[_oCoreChargeItem.UMID].TextID;
                _oCoreChargeItem.Quantity = Quantity;
                _oCoreChargeItem.Stocked = false;

                _oCoreChargeItem.PriceManager.SetInfo(_oCoreChargeItem.ItemID, "", iPriceLevelID, _oCoreChargeItem.ConvFactor, _oCoreChargeItem.Quantity, iCustomerID, dtTransDate);
                _oCoreChargeItem.Price = _oCoreChargeItem.PriceManager.ComputePrice();
                _oCoreChargeItem.DisplayPrice = _oCoreChargeItem.Price;
                _oCoreChargeItem.Discount = 0;
                _oCoreChargeItem.TaxFlagID = _oCoreChargeItem.Item_obj.TaxFlagID;
                _oCoreChargeItem.TaxFlag = _oCoreChargeItem.Item_obj.TaxFlag;
                _oCoreChargeItem.Canceled = 0;
                _oCoreChargeItem.BackOrdered = 0;
                _oCoreChargeItem.ToBill = 0;
                _oCoreChargeItem.EquipmentID = Basic.IDNull;
                _oCoreChargeItem.ContractID = Basic.IDNull;
                _oCoreChargeItem.Bill = true;

                _oCoreChargeItem.SetGLInfo(true);

                // The core charge item must have a sales code and no inventory code. Otherwise the
                // cache is cleared and null is returned, so a later call builds and checks the
                // line again.
                if (_oCoreChargeItem.Item_obj.SalesCodeID == Basic.IDNull || _oCoreChargeItem.Item_obj.InventoryCodeID != Basic.IDNull)
                {
                    sMessage = Strings.MessageStringGet(ME_NAME, "NoSalesCodeHasInventoryCode",
                        Item_obj.Item, Item_obj.Description,
                        _oCoreChargeItem.Item_obj.Item, _oCoreChargeItem.Description);
                    _oCoreChargeItem = null;
                    return _oCoreChargeItem;
                }

                // The item's cost is copied only when costing of non-inventory sales items is
                // enabled and its sales code names a cost-of-goods-applied account.
                if (CoDBUtilities.ClientRegistry.EnableCostingOnNonInventorySalesItems && _oCoreChargeItem.Item_obj.SalesCode.CostOfGoodsAppliedGLID != Basic.IDNull)
                    _oCoreChargeItem.UnitCost = _oCoreChargeItem.Item_obj.Cost;

                // Forces a fresh rate query and out-cost calculation for the new line, since it is
                // non-stocked and its override flag starts false.
                _oCoreChargeItem.CalcOutCosts(iSalesRepID, dtTransDate, true);
            }
            return _oCoreChargeItem;
        }

        public void CalcOutCosts(int lSalesRepID, DateTime dDate)
        {
            // The plain form reuses a rate already queried for this instance.
            CalcOutCosts(lSalesRepID, dDate, false);
        }

        public void CalcOutCosts(int lSalesRepID, DateTime dDate, bool bRecalculate)
        {
            // The rate is fetched from the out-cost manager on the first call or when a
            // recalculation is forced, and reused otherwise. The sales rep ID is passed by
            // reference, so the manager can change the caller's copy.
            if (!bRateQueried_CalcOutCosts | bRecalculate)
            {
                OutCostRate = OutCostManager.CalcOutCostRate(ref lSalesRepID, Item_obj.OutCostGroupID, dDate);
                bRateQueried_CalcOutCosts = true;
            }

            UseBaseOutCost = Item_obj.UseBaseOutCost;
            // For stocked lines, each bin computes its own out cost. The line total adds every
            // bin's out cost times its net quantity (quantity minus canceled) times its conversion
            // factor, each rounded to two places. Serial numbers are passed only for positive
            // bins.
            if (Stocked)
            {
                OutCostExtended = 0;
                for (int Index = 0; Index <= Bins.Count - 1; Index++)
                {
                    Bins[Index].CalcOutCosts(OutCostRate, UseBaseOutCost, Item_obj.BaseOutCost, (Bins[Index].Quantity > 0) ? Bins[Index].SerialNumber : "", bRecalculate);
                    OutCostExtended = OutCostExtended + (currency)Math.Round((double)Bins[Index].OutCost * (Bins[Index].Quantity - Bins[Index].CanceledQty) * Bins[Index].ConvFactor, 2);
                }
            }
            else
            {
                // The calculated cost is the base (the item's base out cost or this line's unit
                // cost) marked up by the rate. For example, rate 0.10 on a unit cost of 20 gives
                // 22.00.
                CalculatedOutCost = (currency)Math.Round((1.0 + OutCostRate) * (double)(UseBaseOutCost ? Item_obj.BaseOutCost : UnitCost), 2);
                // A manual override survives unless a recalculation is forced; when overwritten,
                // the override flag is cleared. For example, OutCost 22 with quantity 5, 1
                // canceled and factor 1 gives an extended cost of 88.00.
                if (bRecalculate || !OverrideOutCost)
                {
                    OutCost = CalculatedOutCost;
                    OutCostExtended = (currency)Math.Round((double)OutCost * (Quantity - Canceled) * ConvFactor, 2);
                    OverrideOutCost = false;
                }
            }
        }

        public void CalcOutCostExtended()
        {
            // Recomputes only the extended total from out costs already stored on the bins or the
            // line, without querying rates or changing any out cost.
            OutCostExtended = 0;
            if (Stocked)
                for (int Index = 0; Index <= Bins.Count - 1; Index++)
                    OutCostExtended = OutCostExtended + (currency)Math.Round((double)Bins[Index].OutCost * (Bins[Index].Quantity - Bins[Index].CanceledQty) * Bins[Index].ConvFactor, 2);
            else
                OutCostExtended = (currency)Math.Round((double)OutCost * (Quantity - Canceled) * ConvFactor, 2);
        }

        /// <summary>
        /// <para>Destructor for SODetail.</para>
        /// </summary>
        ~CoSOOrderDetail()
        {
            // Releases the same references as Dispose when the object is finalized.
            Dispose();
        }

        /// <summary>
        /// <para>Clears the class members from memory.</para>
        /// </summary>
        public void Dispose()
        {
            // Drops the references to the price manager and parent collection, disposes and clears
            // the bins and the item object, and forgets the item-warehouse object.
            _oICPriceManager = null;
            _objParentCollection = null;

            if (_objBins != null)
            {
                _objBins.Dispose();
                _objBins = null;
            }

            if (_oItem != null)
            {
                _oItem.Dispose();
                _oItem = null;
            }

            if (_oItemWarehouse != null)
                _oItemWarehouse = null;
        }

        /// <summary>
        /// <para>Sets the detail's bin defaults based on the given stock style items.</para>
        /// </summary>
        /// <param name="lngItemID">The item ID</param>
        /// <param name="lStockTypeID">The stock type</param>
        /// <param name="dblQuantity">The quantity</param>
        /// <param name="dblConvFactor">The multiple that convert the transactions UM (Units of Measure) to the items inventory UM</param>
        /// <param name="lWarehouseID">The original warehouse (such as return from drop ship)</param>
        /// <param name="lBranchID">The current branch. Important for situations where the PO's branch is different from the shipment's branch.</param>
        public void SetDefaultBin(int lngItemID, int lStockTypeID, double dblQuantity, double dblConvFactor, int lWarehouseID, int lBranchID,
            ref int lStockingCodeID, ref int lReturnCodeID)
        {
            // Replaces the bins with a single default bin for the item and quantity. Positive
            // quantities look up the default bin through the stocking code; negative ones look it
            // up through the return code. Nothing happens when the item is unset or the quantity
            // is zero. A non-null lStockingCodeID also becomes the warehouse filter, while a null
            // one is filled in from the item.
            CoICDetailBin objBin = null;
            int lWarehouseFilter = Basic.IDNull;
            CoIC cIC = null;

            if ((lngItemID != Basic.IDNull) && (dblQuantity != 0))
            {
                cIC = new CoIC();

                if (lStockingCodeID == Basic.IDNull)
                    lStockingCodeID = Item_obj.StockingCodeID;
                else
                    lWarehouseFilter = lStockingCodeID;

                // Shipments search by stocking code within the given warehouse's item-warehouse
                // record; returns go to the return-code search, which can change the warehouse and
                // branch IDs it is given.
                if (dblQuantity > 0)
                {
                    CoICItemWarehouse cItemWarehouse = get_ItemWarehouse_obj(lWarehouseID);
                    objBin = cIC.FindItemDefaultBinAndStockingCode(lStockTypeID, lngItemID, lStockingCodeID, lWarehouseID,
                        lWarehouseFilter, ref cItemWarehouse);
                }
                else
                {
                    objBin = cIC.FindItemDefaultBin_ByReturnCode(lStockTypeID, "SOF",
                        lngItemID, ref lWarehouseID, ref lBranchID, true, lReturnCodeID);
                }
                cIC = null;

                // Existing bins are cleared even when no default bin is found, which leaves the
                // line with no bins at all.
                if (_objBins == null)
                    _objBins = new CoICDetailBins();
                else
                    _objBins.Clear();

                if (objBin != null)
                {
                    // The line takes the found bin's stock type, and the bin carries the full
                    // quantity, so a single bin matches the line Quantity.
                    StockTypeID = objBin.StockTypeID;

                    objBin.TransactionTypeID = (int)CoICDetailBin.CoTransactionType.SOF;
                    objBin.ConvFactor = dblConvFactor;
                    objBin.Quantity = dblQuantity;
                    _objBins.Add(objBin);
                }
                objBin = null;
            }
        }

        public void SetDefaultBin(int lngItemID, int lStockTypeID, double dblQuantity, double dblConvFactor, int lWarehouseID, int lBranchID, ref int lStockingCodeID)
        {
            // Passes 0 as the return code; its updated value is discarded.
            int lRetCode = 0;

            SetDefaultBin(lngItemID, lStockTypeID, dblQuantity, dblConvFactor, lWarehouseID, lBranchID, ref lStockingCodeID, ref lRetCode);
        }

        public void SetDefaultBin(int lngItemID, int lStockTypeID, double dblQuantity, double dblConvFactor, int lWarehouseID, int lBranchID)
        {
            // Passes 0 for both the stocking code and the return code, so the stocking code is
            // used as the warehouse filter rather than read from the item.
            int lStockingCodeID = 0;
            int lRetCode = 0;

            SetDefaultBin(lngItemID, lStockTypeID, dblQuantity, dblConvFactor, lWarehouseID, lBranchID, ref lStockingCodeID, ref lRetCode);
        }

        /// <summary>
        /// For a serialized item with more than one unit, splits each bin into bins of one unit
        /// each, all with the line's sign. Each bin's PO and TO links are moved into temporary
        /// pools and then handed out one unit at a time to the bins that carry back-ordered
        /// quantity.
        /// </summary>
        public void SplitBinsForSerialized()
        {
            CoICDetailBin objBin = null;
            CoICDetailBin objBinSplittedInto1s = null;
            double dblBinQuantity = 0;
            double dblBinBackOrderedQty = 0;
            int nSigneMultiplier = 0;

            CoICDetailBinTransactionLink objLink = null;
            CoICDetailBinTransactionLinks oPOLinks = null;
            CoICDetailBinTransactionLinks oTOLinks = null;

            if (_lngItemID != Basic.IDNull)
            {
                // Lines of one unit or less, and non-serialized items, are left unchanged.
                if (Math.Abs(Quantity) > 1)
                {
                    if (this.Item_obj.Serialized)
                    {
                        // New one-unit bins are appended to the same collection, so the loop also
                        // reaches them. Because their quantity is already ±1, their remainder is
                        // zero and they add no further bins.
                        for (int Index = 0; Index < Bins.Count; Index++)
                        {
                            objBin = Bins[Index];

                            oPOLinks = new CoICDetailBinTransactionLinks();
                            oTOLinks = new CoICDetailBinTransactionLinks();

                            // Links are copied into the pool and removed from the bin, walking
                            // backward so that removing by index does not skip entries.
                            for (int i = objBin.POTransactionLinks.Count - 1; i >= 0; i--)
                            {
                                objLink = new CoICDetailBinTransactionLink();
                                objLink.CopyFrom(objBin.POTransactionLinks[i]);
                                oPOLinks.Add(objLink);
                                objBin.POTransactionLinks.Remove(i);
                                objLink = null;
                            }

                            for (int i = objBin.TOTransactionLinks.Count - 1; i >= 0; i--)
                            {
                                objLink = new CoICDetailBinTransactionLink();
                                objLink.CopyFrom(objBin.TOTransactionLinks[i]);
                                oTOLinks.Add(objLink);
                                objBin.TOTransactionLinks.Remove(i);
                                objLink = null;
                            }

                            objBin.ClearPOAvailableTransactionLinks();
                            objBin.ClearTOAvailableTransactionLinks();

                            dblBinQuantity = objBin.Quantity;
                            dblBinBackOrderedQty = objBin.BackOrderedQty;

                            // The sign follows the line, not the bin: a line of -3 yields bins of
                            // -1.
                            if (Quantity > 0)
                                nSigneMultiplier = 1;
                            else
                                nSigneMultiplier = -1;

                            // The original bin is reduced to one unit and the rest is counted
                            // down. For example, a bin of 3 with 2 back-ordered keeps 1 unit and 1
                            // back-ordered, then the loop adds two one-unit bins, only the first
                            // of which takes the last back-ordered unit.
                            objBin.Quantity = nSigneMultiplier;
                            dblBinQuantity = dblBinQuantity - nSigneMultiplier;

                            if (dblBinBackOrderedQty != 0)
                            {
                                objBin.BackOrderedQty = nSigneMultiplier;
                                dblBinBackOrderedQty = dblBinBackOrderedQty - nSigneMultiplier;
                                AllocateLinksForSerialized(objBin, oPOLinks,oTOLinks, nSigneMultiplier);
                            }

                            // Absolute values let the countdown loop work the same for negative
                            // (return) lines.
                            dblBinQuantity = Math.Abs(dblBinQuantity);
                            dblBinBackOrderedQty = Math.Abs(dblBinBackOrderedQty);

                            while ((dblBinQuantity > 0) != false)
                            {
                                objBinSplittedInto1s = new CoICDetailBin();

                                objBinSplittedInto1s.CopyFrom(objBin);
                                objBinSplittedInto1s.Quantity = nSigneMultiplier;

                                if (dblBinBackOrderedQty > 0)
                                {
                                    objBinSplittedInto1s.BackOrderedQty = nSigneMultiplier;
                                    dblBinBackOrderedQty--;

                                    AllocateLinksForSerialized(objBinSplittedInto1s, oPOLinks, oTOLinks, nSigneMultiplier);
                                }

                                _objBins.Add(objBinSplittedInto1s);
                                objBinSplittedInto1s = null;
                                dblBinQuantity--;
                            }
                            objBin = null;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Gives objBin one unit from every link left in the PO and TO pools. Each pooled link's
        /// remaining LinkNowQuantity drops by one, and a link is removed from its pool once it
        /// reaches zero. Iterating backward keeps the index valid after removals.
        /// </summary>
        private void AllocateLinksForSerialized(CoICDetailBin objBin, CoICDetailBinTransactionLinks oPOLinks, CoICDetailBinTransactionLinks oTOLinks, int nSignMultiplier)
        {
            CoICDetailBinTransactionLink objLink = null;
            for (int i = oPOLinks.Count - 1; i >= 0; i--)
            {
                objLink = new CoICDetailBinTransactionLink();
                objLink.CopyFrom(oPOLinks[i]);
                objLink.LinkNowQuantity = nSignMultiplier;
                objBin.POTransactionLinks.Add(objLink);
                oPOLinks[i].LinkNowQuantity = oPOLinks[i].LinkNowQuantity - 1;
                if (oPOLinks[i].LinkNowQuantity == 0)
                {
                    oPOLinks.Remove(i);
                }
                objLink = null;
            }

            for (int i = oTOLinks.Count - 1; i >= 0; i--)
            {
                objLink = new CoICDetailBinTransactionLink();
                objLink.CopyFrom(oTOLinks[i]);
                objLink.LinkNowQuantity = nSignMultiplier;
                objBin.TOTransactionLinks.Add(objLink);
                oTOLinks[i].LinkNowQuantity = oTOLinks[i].LinkNowQuantity - 1;
                if (oTOLinks[i].LinkNowQuantity == 0)
                {
                    oTOLinks.Remove(i);
                }
                objLink = null;
            }

        }

        public double GetBackOrderedQtyFromBins()
        {
            // Sums only bins already loaded; when the bins have not been read yet, this returns 0
            // rather than triggering the database load.
            double retVal = 0;

            if (_objBins != null)
            {
                for (int i = 0; i < _objBins.Count; i++)
                {
                    retVal = retVal + _objBins[i].BackOrderedQty;
                }
            }

            return retVal;
        }

        public double GetQtyFromBins()
        {
            // Like the back-order sum, this reads _objBins directly and returns 0 for bins not yet
            // loaded.
            double retVal = 0;

            if (_objBins != null)
            {
                for (int i = 0; i < _objBins.Count; i++)
                {
                    retVal = retVal + _objBins[i].Quantity;
                }
            }

            return retVal;
        }

        public double GetCanceledQtyFromBins()
        {
            // Sums canceled quantities over the bins already loaded, with no lazy load.
            double retVal = 0;

            if (_objBins != null)
            {
                for (int i = 0; i < _objBins.Count; i++)
                {
                    retVal = retVal + _objBins[i].CanceledQty;
                }
            }

            return retVal;
        }

        /// <summary>
        /// For a stocked line, walks the bins (loading them if needed) to total the quantity,
        /// back-ordered and canceled counts, collect distinct "Warehouse-Bin" pairs for display,
        /// detect linked orders, note the first bin's warehouse and rebuild the extended out cost.
        /// The totals are copied to the line only when bUpdateQuantities is true. A non-stocked
        /// line only gets its extended out cost recomputed from its own values.
        /// </summary>
        public void UpdateDateMembersFromBins(bool bUpdateQuantities)
        {
            double dblTotalQuantity = 0;
            double dblTotalBackOrdered = 0;
            double dblTotalCanceled = 0;
            StringBuilder sbWarehouses = new StringBuilder();
            sbWarehouses.Append(string.Empty);

            string strWarehousesAndBins = string.Empty;
            bool bLinksExist = false;

            // Reset on every run, so a non-stocked line or a line without bins reports no first
            // warehouse.
            _lFirstWarehouseID = Basic.IDNull;

            if (Stocked)
            {
                OutCostExtended = 0;

                if (Bins != null)
                {
                    for (int Index = 0; Index < Bins.Count; Index++)
                    {
                        dblTotalQuantity += Bins[Index].Quantity;
                        dblTotalBackOrdered += Bins[Index].BackOrderedQty;
                        dblTotalCanceled += Bins[Index].CanceledQty;

                        strWarehousesAndBins = Bins[Index].Warehouse + "-" + Bins[Index].Bin;

                        // A pair is appended, followed by ";", only if its text does not already
                        // occur in the list.
                        if ((sbWarehouses.ToString().IndexOf(strWarehousesAndBins) + 1) == 0)
                            sbWarehouses.Append(strWarehousesAndBins + ";");

                        if (!bLinksExist)
                            bLinksExist = Bins[Index].AllLinkedOrderedQty != 0;

                        if (Index == 0)
                            _lFirstWarehouseID = Bins[Index].WarehouseID;

                        OutCostExtended = OutCostExtended + (currency)Math.Round((double)Bins[Index].OutCost * (Bins[Index].Quantity - Bins[Index].CanceledQty) * Bins[Index].ConvFactor, 2);
                    }
                }

                // Short lists lose their trailing ";", so "A-1;B-2;" becomes "A-1;B-2". Lists over
                // 200 characters are cut to their first 200 characters and then get "...".
                if (sbWarehouses.ToString().Length > 0)
                {
                    if (sbWarehouses.ToString().Length > 200)
                        sbWarehouses = new StringBuilder(sbWarehouses.ToString().Substring(0, Math.Min(sbWarehouses.ToString().Length, 200)) + "...");
                    else
                        sbWarehouses = new StringBuilder(sbWarehouses.ToString().Substring(0, sbWarehouses.ToString().Length - 1));
                }

                if (bUpdateQuantities)
                {
                    Quantity = dblTotalQuantity;
                    BackOrdered = dblTotalBackOrdered;
                    Canceled = dblTotalCanceled;
                }

                _bLinksExist = bLinksExist;
                _strWarehousesAndBinsForGUI = sbWarehouses.ToString();
            }
            else
                OutCostExtended = (currency)Math.Round((double)OutCost * (Quantity - Canceled) * ConvFactor, 2);

        }

        /// <summary>
        /// Refreshes the display summary and out-cost total without changing the line's quantities.
        /// </summary>
        public void UpdateDateMembersFromBins()
        {
            UpdateDateMembersFromBins(false);
        }

        public void ClearItemWarehouse_obj()
        {
            // Forgets the cached item-warehouse object; SaveReservations clears it the same way
            // after reserving.
            _oItemWarehouse = null;
        }

        /// <summary>
        /// Tests whether the quantity that has been accumulated for all bins equal the quantity ordored.
        /// </summary>
        public bool ValidateBins()
        {
            // Throws an InformationalException when a stocked line's bins do not add up to
            // Quantity; otherwise it returns true. A non-stocked line, or one with no loaded or
            // empty bins, passes. The decimal casts round away binary noise, so bins of 0.1 and
            // 0.2 match a quantity of 0.3.
            double dblTotalQuantity = 0;
            if (Stocked)
            {
                if ((_objBins != null))
                {
                    if (_objBins.Count != 0)
                    {
                        dblTotalQuantity = 0;

                        for (int Index = 0; Index < _objBins.Count; Index++)
                        {
                            dblTotalQuantity = dblTotalQuantity + _objBins[Index].Quantity;
                        }

                        if ((decimal)dblTotalQuantity != (decimal)Quantity)
                            throw new InformationalException("The quantity distribution of the bins does not match." + System.Environment.NewLine + System.Environment.NewLine + " - Line Item: '"
                                + DetailID + "' - Item number: '" + Item_obj.Item + "'");
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Cancels whatever has not yet been processed. A non-stocked line works on its own counts;
        /// a stocked line cancels bin by bin, then rolls the bin totals back up to the line.
        /// </summary>
        public void Cancel()
        {
            CoICDetailBin objBin = null;
            double dblCanceledQty = 0;

            if (!Stocked)
            {
                if (Quantity >= 0)
                {
                    // For a shipment, the largest of the shipped, billed, fulfilled, back-ordered
                    // and picked counts is kept and the rest is canceled. For example, quantity 10
                    // with shipped 3, back-ordered 4 and picked 1 cancels 6 and leaves 4
                    // back-ordered.
                    Canceled = Quantity - Math.Max(Math.Max(Math.Max(Math.Max(Shipped, Billed), Fulfilled), BackOrdered), Picketed);
                    BackOrdered = Math.Min(BackOrdered, Quantity - Canceled);
                }
                else
                    Canceled = Quantity - Math.Min(Math.Min(Math.Min(Math.Min(Shipped, Billed), Fulfilled), BackOrdered), Picketed);

                CalcOutCostExtended();
            }
            else
            {
                for (int i = 0; i < Bins.Count; i++)
                {
                    objBin = Bins[i];
                    if (objBin.Quantity >= 0)
                    {
                        // For example, a bin of 10 with 3 processed and 2 picked cancels 5, and
                        // its back-order is capped at 10 - (3 + 5) = 2.
                        objBin.CanceledQty = objBin.Quantity - objBin.ProcessedQty - objBin.PicketedQty;
                        objBin.BackOrderedQty = Math.Min(objBin.BackOrderedQty, objBin.Quantity - (objBin.ProcessedQty + objBin.CanceledQty));

                        // A single-unit serialized bin that is fully canceled gives up its serial
                        // number.
                        if (objBin.SerialNumber != string.Empty && objBin.CanceledQty == 1)
                            objBin.SerialNumber = string.Empty;

                        if (objBin.CanceledQty > 0)
                        {
                            // Links are set up as an order-cancellation transaction. Every PO and
                            // TO link with uncanceled quantity is then given a negative
                            // LinkNowQuantity of that amount and the bin is marked dirty, so the
                            // links are released when saved.
                            objBin.InitTransactionLinks((int)CoICDetailBin.CoTransactionType.ORDER_CANCELLATION, BranchID, Basic.IDNull, true, false, false);

                            for (int j = 0; j < objBin.POTransactionLinks.Count; j++)
                            {
                                dblCanceledQty = objBin.POTransactionLinks[j].Quantity - objBin.POTransactionLinks[j].Canceled;
                                if (dblCanceledQty > 0)
                                {
                                    objBin.POTransactionLinks[j].LinkNowQuantity = -dblCanceledQty;
                                    objBin.TransactionLinksAreDirty = true;
                                }
                            }

                            for (int j = 0; j < objBin.TOTransactionLinks.Count; j++)
                            {
                                dblCanceledQty = objBin.TOTransactionLinks[j].Quantity - objBin.TOTransactionLinks[j].Canceled;
                                if (dblCanceledQty > 0)
                                {
                                    objBin.TOTransactionLinks[j].LinkNowQuantity = -dblCanceledQty;
                                    objBin.TransactionLinksAreDirty = true;
                                }
                            }
                        }
                    }
                    else  // RMA in this case
                    {
                        // Return bins get the same unprocessed-remainder formula, with negative
                        // values, and no transaction links are touched.
                        objBin.CanceledQty = objBin.Quantity - objBin.ProcessedQty - objBin.PicketedQty;
                        if (objBin.SerialNumber != string.Empty && objBin.CanceledQty == -1)
                            objBin.SerialNumber = string.Empty;

                    }
                    objBin = null;
                }
                // Passing true copies the new bin totals back onto Quantity, BackOrdered and
                // Canceled.
                UpdateDateMembersFromBins(true);
            }
        }

        public void SaveReservations(int lTransactionTypeID, ref int lGroupReservationID)
        {
            // Saves reservations without the remove flag.
            SaveReservations(lTransactionTypeID, ref lGroupReservationID, false);
        }

        public void SaveReservations(int lTransactionTypeID, ref int lGroupReservationID, bool bRemove)
        {
            // When the bins have never been loaded or set, there is nothing to reserve and the
            // group ID is left as it was.
            if (_objBins == null)
                return;

            for (int i = 0; i < _objBins.Count; i++)
            {
                // The first bin saved without a group ID creates one and hands it back through
                // lGroupReservationID. The following bins then join that group, so the whole line
                // ends up under one group reservation.
                if (lGroupReservationID != DG.DB.Utils.Basic.IDNull)
                    _objBins[i].SaveReservations(lTransactionTypeID, ref lGroupReservationID, bRemove);
                else
                {
                    // A local version ID is passed in place of a group ID and its updated value is
                    // discarded.
                    int iVersionID = 0;
                    lGroupReservationID = _objBins[i].SaveReservations(lTransactionTypeID, ref iVersionID, bRemove);
                }
            }
            // The cached item-warehouse object is dropped after reserving, so later reads do not
            // use it as it was before the reservation.
            _oItemWarehouse = null;
        }

        public bool SetFromItem(int lngItemID, int lCustomerID, DateTime dDate, double dblQuantity, int lngPriceLevelID, int lWarehouseID, int lBranchID, int lStockTypeID, int lReturnCodeID)
        {
            // Fills the line from the item master: description, units, price for the given
            // customer, level, quantity and date, tax flags, department and GL accounts, with no
            // discount or cancellation. It returns true whether or not an item ID was given.
            if (lngItemID != Basic.IDNull)
            {
                ItemID = lngItemID;

                ConvFactor = 1;
                Description = Item_obj.Description;
                Quantity = dblQuantity;
                UMID = Item_obj.UMID;
                UM = Item_obj.UM;

                PriceManager.SetInfo(ItemID, "", lngPriceLevelID, ConvFactor, Quantity, lCustomerID, dDate);
                Price = PriceManager.ComputePrice();
                Discount = 0;
                Stocked = Item_obj.InventoryCodeID != 0;
                TaxFlagID = Item_obj.TaxFlagID;
                TaxFlag = Item_obj.TaxFlag;

                Canceled = 0;
                DeptID = Item_obj.SalesCode.SalesDeptID;

                ReturnCodeID = lReturnCodeID;

                Bill = true;

                SetGLInfo(true);

                StockTypeID = lStockTypeID;

                // A default bin is chosen only when a warehouse is given; otherwise the line keeps
                // whatever bins it had.
                if (lWarehouseID != Basic.IDNull)
                {
                    int lStockingCodeID = 0;
                    SetDefaultBin(ItemID, lStockTypeID, Quantity, ConvFactor, lWarehouseID, lBranchID, ref lStockingCodeID, ref lReturnCodeID);
                }
            }
            return true;
        }


        /// <summary>
        /// <para>Copies properties from another detail to this object.</para>
        /// </summary>
        /// <param name="objDetail">The detail being copied from</param>
        public void CopyFrom(CoSOOrderDetail objDetail)
        {
            // Copies the pricing, accounting, out-cost, kit and display fields, the mode and the
            // line number from another line onto this one. It leaves this line's identity, bins,
            // and shipped, billed and fulfilled counts untouched; MakeCopy is the variant that
            // creates a new line and copies bins.
            IsRMAReturn = objDetail.IsRMAReturn;
            ItemID = objDetail.ItemID;
            Description = objDetail.Description;
            Quantity = objDetail.Quantity;
            UMID = objDetail.UMID;
            UM = objDetail.UM;
            ConvFactor = objDetail.ConvFactor;
            Price = objDetail.Price;
            Discount = objDetail.Discount;
            Stocked = objDetail.Stocked;
            BSABillForServices = objDetail.BSABillForServices;
            ContractID = objDetail.ContractID;
            EquipmentID = objDetail.EquipmentID;
            Bill = objDetail.Bill;
            TaxFlagID = objDetail.TaxFlagID;
            TaxFlag = objDetail.TaxFlag;
            GLID = objDetail.GLID;
            DeptID = objDetail.DeptID;
            CostGLID = objDetail.CostGLID;
            CostDeptID = objDetail.CostDeptID;
            CostAppliedGLID = objDetail.CostAppliedGLID;
            CostAppliedDeptID = objDetail.CostAppliedDeptID;
            UnearnedRevenueGLID = objDetail.UnearnedRevenueGLID;
            StockTypeID = objDetail.StockTypeID;
            BackOrdered = objDetail.BackOrdered;
            Remarks = objDetail.Remarks;
            ReturnRemarks = objDetail.ReturnRemarks;
            OverriddenCost = objDetail.OverriddenCost;
            ReturnCodeID = objDetail.ReturnCodeID;
            OutCostRate = objDetail.OutCostRate;
            CalculatedOutCost = objDetail.CalculatedOutCost;
            OutCost = objDetail.OutCost;
            UseBaseOutCost = objDetail.UseBaseOutCost;
            OverrideOutCost = objDetail.OverrideOutCost;
            ParentID = objDetail.ParentID;
            RollUpPrice = objDetail.RollUpPrice;
            Hidden = objDetail.Hidden;
            PriceManager.PriceSourceID = objDetail.PriceManager.PriceSourceID;
            PriceManager.SystemComputedPrice = objDetail.PriceManager.SystemComputedPrice;
            _nMode = objDetail.GetMode;
            HideOnPackingList = objDetail.HideOnPackingList;
            HideOnPickingList = objDetail.HideOnPickingList;
            LineNumber = objDetail.LineNumber;
            ParentKitID = objDetail.ParentKitID;
            DisplayPrice = objDetail.DisplayPrice;
            KitComponentQuantity = objDetail.KitComponentQuantity;
            KitComponentWeighting = objDetail.KitComponentWeighting;
            TrackKitDiscount = objDetail.TrackKitDiscount;
            SODBranchID = objDetail.SODBranchID;
        }

        public void ReverseQuantity()
        {
            // Flips the sign of every count on the line, including the stored original canceled
            // value. The bins are loaded if needed and each is reversed the same way, so a
            // shipment becomes a return and the bin totals still match the line.
            Quantity = -Quantity;
            Canceled = -Canceled;
            _canceled_Orig = -_canceled_Orig;
            BackOrdered = -BackOrdered;
            Shipped = -Shipped;
            Fulfilled = -Fulfilled;
            Billed = -Billed;
            Picketed = -Picketed;
            for (int i = 0; i < Bins.Count; i++)
            {
                Bins[i].ReverseQuantity();
            }
        }

        private void LoadBins(int lSOID, int lDetailID)
        {
            CoICDetailBin objBin = null;

            string strSQL = string.Empty;

            // The bins come from a stored procedure keyed on the order and detail IDs, one row per
            // bin.
            strSQL = "EXEC SO_OrderGetDetailBins "
                + lSOID.ToString() + "," + lDetailID.ToString();

            Results rs;
            if (Connection.GetResults(strSQL, out rs))
            {
                while (rs.HasMoreRecords())
                {
                    objBin = new CoICDetailBin();

                    objBin.ID = rs.FieldValueInt("SODetailBinID");

                    objBin.ItemID = rs.FieldValueInt("ItemID");
                    objBin.WarehouseID = rs.FieldValueInt("WarehouseID");
                    objBin.Warehouse = rs.FieldValueString("Warehouse");
                    objBin.WarehouseDesc = rs.FieldValueString("WarehouseDesc");
                    objBin.BinID = rs.NZFieldValueInt("BinID");
                    objBin.Bin = rs.NZFieldValueString("Bin");
                    objBin.BinDesc = rs.NZFieldValueString("BinDesc");
                    objBin.StockTypeID = rs.FieldValueInt("StockTypeID");
                    objBin.StockingCodeID = rs.NZFieldValueInt("StockingCodeID");
                    objBin.StockingCode = rs.FieldValueString("StockingCode");

                    objBin.SerialNumber = rs.FieldValueString("SerialNumber");

                    objBin.Quantity = rs.FieldValueDouble("Quantity");
                    // Bins take the line's current conversion factor rather than a stored one.
                    objBin.ConvFactor = ConvFactor;

                    objBin.BackOrderedQty = rs.FieldValueDouble("BackOrdered");
                    objBin.CanceledQty = rs.FieldValueDouble("Canceled");

                    // The procedure's shipped count becomes the bin's processed quantity, which
                    // Cancel and the serial-number checks later read.
                    objBin.ProcessedQty = rs.FieldValueDouble("Shipped");
                    objBin.FulfilledQty = rs.FieldValueDouble("FulFilled");
                    objBin.PicketedQty = rs.FieldValueDouble("Picketed");
                    objBin.OrigDBWarehouseID = objBin.WarehouseID;

                    // The quantity still allocated in stock units is recorded only for positive
                    // inventory bins with an open remainder. For example, 10 ordered, 2
                    // back-ordered, 1 canceled and 3 shipped leaves 4, and at a factor of 12 that
                    // records 48.
                    if (objBin.StockTypeID == (int)CoStockType.INVENTORY && objBin.Quantity > 0 && (objBin.Quantity - objBin.BackOrderedQty - objBin.CanceledQty - objBin.ProcessedQty) > 0)
                        objBin.OrigDBAllocated = (objBin.Quantity - objBin.BackOrderedQty - objBin.CanceledQty - objBin.ProcessedQty) * objBin.ConvFactor;

                    objBin.OrderedQty = rs.FieldValueDouble("Ordered");
                    objBin.ReceivedQty = rs.FieldValueDouble("Received");
                    objBin.LinkedPurchaseOrderExists = rs.FieldValueBool("LinkedPurchaseOrderExists");

                    objBin.TransferOrderedQty = rs.FieldValueDouble("TransferOrdered");
                    objBin.TransferedQty = rs.FieldValueDouble("Transfered");
                    objBin.LinkedTransferOrderExists = rs.FieldValueBool("LinkedTransferOrderExists");

                    objBin.TransactionTypeID = (int)CoICDetailBin.CoTransactionType.SOF;

                    objBin.Notes = rs.FieldValueString("Notes");
                    objBin.ReturnCodeID = rs.NZFieldValueInt("ReturnCodeID");

                    objBin.ReturnOverriddenCost = rs.FieldValueBool("OverriddenCost");
                    objBin.ReturnUnitCost = rs.FieldValueCurrency("ReturnCost");
                    objBin.OrigUnitCost = rs.FieldValueCurrency("OrigCost");
                    objBin.OrigVendorID = rs.NZFieldValueInt("OrigVendorID");
                    objBin.OrigReceiptDetailBinID = rs.NZFieldValueInt("OrigReceiptDetailBinID");
                    objBin.OrigReceiptCost = rs.FieldValueCurrency("OrigReceiptCost");
                    objBin.OrigFulfillDetailBinID = rs.NZFieldValueInt("OrigFulfillDetailBinID");
                    objBin.OrigReportMaterialBinID = rs.NZFieldValueInt("OrigReportMaterialBinID");
                    objBin.DefaultAssembledBinID = rs.NZFieldValueInt("DefaultAssembledBinID");
                    objBin.OutCost = rs.FieldValueCurrency("OutCost");
                    objBin.CalculatedOutCost = rs.FieldValueCurrency("CalculatedOutCost");
                    objBin.OverrideOutCost = rs.FieldValueBool("OverrideOutCost");
                    // A clone is taken of the loaded state; Store later uses it
                    // (Clone.SerialNumber) to release the serial number the bin held when it was
                    // read.
                    objBin.CreateClone();

                    _objBins.Add(objBin);

                    objBin = null;
                    rs.MoveNext();
                }
            }
            // The result set is closed even when the query returned nothing.
            Connection.CloseResults(rs);
        }

        /// <summary>
        /// <para>Creates a copy of this detail in the parent collection.</para>
        /// </summary>
        public CoSOOrderDetail MakeCopy()
        {
            // Creates a new line through the owning collection and copies this line's item,
            // pricing, accounting, counts, out cost, kit and display fields onto it, with a copy
            // of the bins. The copy gets no SOID or DetailID, so a later Store inserts it as a new
            // row.
            CoSOOrderDetail objCopy = _objParentCollection.Create();

            objCopy.ItemID = ItemID;
            objCopy.Description = Description;
            objCopy.Quantity = Quantity;
            objCopy.UMID = UMID;
            objCopy.UM = UM;
            objCopy.ConvFactor = ConvFactor;
            objCopy.Price = Price;
            objCopy.Discount = Discount;
            objCopy.Stocked = Stocked;
            objCopy.GLID = GLID;
            objCopy.DeptID = DeptID;
            objCopy.TaxFlagID = TaxFlagID;
            objCopy.TaxFlag = TaxFlag;
            objCopy.CostGLID = CostGLID;
            objCopy.CostDeptID = CostDeptID;
            objCopy.CostAppliedGLID = CostAppliedGLID;
            objCopy.CostAppliedDeptID = CostAppliedDeptID;
            objCopy.UnearnedRevenueGLID = UnearnedRevenueGLID;
            objCopy.Cost = Cost;
            objCopy.UnitCost = UnitCost;
            objCopy.BackOrdered = BackOrdered;
            objCopy.Picketed = Picketed;
            objCopy.Shipped = Shipped;
            objCopy.Fulfilled = Fulfilled;
            objCopy.Canceled = Canceled;
            objCopy._canceled_Orig = _canceled_Orig;
            objCopy.Billed = Billed;
            objCopy.PreBilled = PreBilled;
            objCopy.BranchID = BranchID;
            objCopy.WorkOrderID = WorkOrderID;
            objCopy.EquipmentID = EquipmentID;
            objCopy.ContractID = ContractID;
            objCopy.ContractDetailID = ContractDetailID;
            objCopy.ContractDetailLinkFlag = ContractDetailLinkFlag;

            objCopy.PriceManager.PriceSourceID = PriceManager.PriceSourceID;
            objCopy.PriceManager.SystemComputedPrice = PriceManager.SystemComputedPrice;


            objCopy.StockTypeID = StockTypeID;
            objCopy.ReturnCodeID = ReturnCodeID;
            objCopy.ReturnRemarks = ReturnRemarks;
            objCopy.OverriddenCost = OverriddenCost;
            objCopy.Bill = Bill;

            // Reading Bins first loads this line's bins from the database if needed, so the copy
            // receives them.
            objCopy.Bins = Bins.CopyOf();

            objCopy.IsRMAReturn = IsRMAReturn;
            objCopy.ContractItemLimitID = ContractItemLimitID;
            objCopy.Remarks = Remarks;
            objCopy.Notes = Notes;
            objCopy.SetMode = _nMode;
            objCopy.OutCostRate = OutCostRate;
            objCopy.CalculatedOutCost = CalculatedOutCost;
            objCopy.OutCost = OutCost;
            objCopy.UseBaseOutCost = UseBaseOutCost;
            objCopy.OverrideOutCost = OverrideOutCost;
            objCopy.ParentID = ParentID;
            objCopy.RollUpPrice = RollUpPrice;
            objCopy.Hidden = Hidden;
            objCopy.SortOrder = SortOrder;

            objCopy.LineNumber = LineNumber;
            objCopy.ParentKitID = ParentKitID;
            objCopy.DisplayPrice = DisplayPrice;
            objCopy.KitComponentQuantity = KitComponentQuantity;
            objCopy.KitComponentWeighting = KitComponentWeighting;
            objCopy.TrackKitDiscount = TrackKitDiscount;

            objCopy.HideOnPackingList = HideOnPackingList;
            objCopy.HideOnPickingList = HideOnPickingList;

            return objCopy;
        }

        internal void InitNew(CoSOOrderDetails objParent)
        {
            // A new line has no mode set, so neither SOMode nor RMAMode is true until SetMode is
            // called.
            _objParentCollection = objParent;

            Load(null);
        }

        internal void InitData(CoSOOrderDetails objParent, Results rs, int nMode)
        {
            // Sets the owning collection and the SO/RMA mode before Load, then fills the fields
            // from the current row of rs.
            _objParentCollection = objParent;
            _nMode = nMode;
            Load(rs);
        }

        private void Load(Results rs)
        {
            // A null result set resets the line to blank defaults: IDs unset, counts and prices
            // zero, taxable, inventory stock type and billable.
            if (rs == null)
            {
                SOID = Basic.IDNull;

                DetailID = Basic.IDNull;
                _lngItemID = Basic.IDNull;
                Description = string.Empty;
                Quantity = 0;
                ConvFactor = 0;
                _curPrice = 0;
                Discount = 0;
                Stocked = false;
                _curAmount = 0;
                TaxFlagID = (int)CoTaxFlag.TAXABLE;
                TaxFlag = 0;
                base.UM = string.Empty;
                DeptID = Basic.IDNull;
                UMID = Basic.IDNull;

                UnearnedRevenueGLID = Basic.IDNull;
                GLID = Basic.IDNull;
                CostGLID = Basic.IDNull;
                CostDeptID = Basic.IDNull;
                CostAppliedGLID = Basic.IDNull;
                CostAppliedDeptID = Basic.IDNull;
                Cost = 0;
                UnitCost = 0;

                BackOrdered = 0;
                Picketed = 0;
                Shipped = 0;
                Fulfilled = 0;
                Canceled = 0;
                _canceled_Orig = 0;
                Billed = 0;
                PreBilled = 0;
                _branchID = 0;

                WorkOrderID = Basic.IDNull;
                EquipmentID = Basic.IDNull;
                ContractID = Basic.IDNull;
                StockTypeID = (int)CoStockType.INVENTORY;

                IsRMAReturn = false;
                ReturnCodeID = Basic.IDNull;
                ReturnRemarks = string.Empty;

                OverriddenCost = false;
                Bill = true;

                _lContractItemLimitID = Basic.IDNull;
                Remarks = string.Empty;

                Notes = string.Empty;

                ParentID = Basic.IDNull;
                RollUpPrice = false;
                Hidden = false;
                SortOrder = 0;
                Depth = 0;

                HideOnPackingList = false;
                HideOnPickingList = false;
                LineNumber = string.Empty;
                ParentKitID = Basic.IDNull;
                DisplayPrice = 0;
                KitComponentQuantity = 0;
                KitComponentWeighting = 0;
                TrackKitDiscount = false;
                ContractDetailID = Basic.IDNull;
                ContractDetailLinkFlag = 0;
            }
            else
            {
                SOID = rs.FieldValueInt("SOID");

                DetailID = rs.FieldValueInt("DetailID");
                RelatedDetailID = rs.NZFieldValueInt("RelatedDetailID");
                StatusID = rs.FieldValueInt("DetailStatusID");
                Status = rs.FieldValueString("DetailStatus");
                _lngItemID = rs.NZFieldValueInt("ItemID");
                Description = rs.FieldValueString("Description");
                Quantity = rs.FieldValueDouble("Quantity");
                // The loaded quantity is also kept in TempQuantity.
                TempQuantity = Quantity;
                UMID = rs.FieldValueInt("UMID");
                base.UM = rs.FieldValueString("UM");
                ConvFactor = rs.FieldValueDouble("ConvFactor");
                _curPrice = rs.FieldValueCurrency("Price");

                Discount = rs.FieldValueDouble("Discount");
                Stocked = rs.FieldValueBool("Stocked");

                GLID = rs.FieldValueInt("GLID");
                UnearnedRevenueGLID = rs.NZFieldValueInt("UnearnedRevenueGLID");

                DeptID = rs.NZFieldValueInt("DeptID");
                _curAmount = rs.FieldValueCurrency("Amount");
                TaxFlagID = rs.NZFieldValueInt("TaxFlagID");
                TaxFlag = rs.FieldValueInt("TaxFlag");

                CostGLID = rs.NZFieldValueInt("CostGLID");
                CostDeptID = rs.NZFieldValueInt("CostDeptID");
                CostAppliedGLID = rs.NZFieldValueInt("CostAppliedGLID");
                CostAppliedDeptID = rs.NZFieldValueInt("CostAppliedDeptID");
                Cost = rs.FieldValueCurrency("Cost");
                UnitCost = rs.FieldValueCurrency("UnitCost");

                BackOrdered = rs.FieldValueDouble("BackOrdered");
                Picketed = rs.FieldValueDouble("Picketed");
                Shipped = rs.FieldValueDouble("Shipped");
                Fulfilled = rs.FieldValueDouble("Fulfilled");
                Canceled = rs.FieldValueDouble("Canceled");
                // The canceled count as read is kept so later code can compare against the saved
                // value.
                _canceled_Orig = Canceled;
                Billed = rs.FieldValueDouble("Billed");
                PreBilled = rs.FieldValueDouble("PreBilled");
                _branchID = rs.NZFieldValueInt("BranchID");
                SODBranchName = rs.NZFieldValueString("SODBranchName");

                WorkOrderID = rs.NZFieldValueInt("WorkOrderID");
                EquipmentID = rs.NZFieldValueInt("EquipmentID");
                ContractID = rs.NZFieldValueInt("ContractID");
                StockTypeID = rs.FieldValueInt("StockTypeID");
                IsRMAReturn = rs.FieldValueBool("IsRMAReturn");
                TrackingNumber = rs.FieldValueString("TrackingNumber");

                Bill = rs.FieldValueBool("Bill");
                // The temporary bill flag starts equal to the stored Bill value.
                _blnTempBill = Bill;

                //This value gets sent to sub-components if the detail will become part of a kit.
                BSABillForServices = rs.FieldValueBool("BSABillForServices");

                // Price setup
                PriceManager.PriceSourceID = rs.FieldValueInt("PriceSourceID");
                // The price source and system-computed price are restored so the price manager
                // starts from the saved pricing state.
                PriceManager.SystemComputedPrice = rs.FieldValueCurrency("SystemComputedPrice");
                _lContractItemLimitID = rs.NZFieldValueInt("ContractItemLimitID");
                Remarks = rs.FieldValueString("Remarks");
                Notes = rs.FieldValueString("Notes");
                OutCostRate = (double)rs.FieldValueCurrency("OutCostRate");
                CalculatedOutCost = rs.FieldValueCurrency("CalculatedOutCost");
                OutCost = rs.FieldValueCurrency("OutCost");
                UseBaseOutCost = rs.FieldValueBool("UseBaseOutCost");
                OverrideOutCost = rs.FieldValueBool("OverrideOutCost");
                ParentID = rs.NZFieldValueInt("ParentID");
                // The stored roll-up flag counts only for a line that has a parent; top-level
                // lines always load as false.
                RollUpPrice = (ParentID != Basic.IDNull) ? rs.FieldValueBool("RollUpPrice") : false;
                Hidden = rs.FieldValueBool("Hidden");
                SortOrder = rs.FieldValueInt("SortOrder");
                Depth = rs.FieldValueForceInt("Depth");

                ShipToContactID = rs.NZFieldValueInt("ShipToContactID");
                ShipToAttention = rs.NZFieldValueString("ShipToAttention");

                HideOnPackingList = rs.FieldValueBool("HideOnPackingList");
                HideOnPickingList = rs.FieldValueBool("HideOnPickingList");

                LineNumber = rs.NZFieldValueString("LineNumber");
                ParentKitID = rs.NZFieldValueInt("ParentKitID");
                DisplayPrice = rs.FieldValueCurrency("DisplayPrice");
                KitComponentQuantity = rs.NZFieldValueDouble("KitComponentQuantity");
                KitComponentWeighting = rs.NZFieldValueDouble("KitComponentWeighting");
                TrackKitDiscount = rs.FieldValueBool("TrackKitDiscount");

                ContractDetailID = rs.NZFieldValueInt("ContractDetailID");
                ContractDetailLinkFlag = rs.NZFieldValueInt("ContractDetailLinkFlag");
            }

            // Runs for both the blank and loaded paths, so every line gets a bookmark from its
            // current SOID, DetailID and item ID.
            _strBookmark = CoDBUtilities.MakeRandomKey(SOID, DetailID, _lngItemID);
        }

        /// <summary>
        /// <para>Stores this object to the RDBMS.</para>
        /// </summary>
        /// <param name="lngSOID">The sales order</param>
        /// <param name="lngCounter">The counter returned by SOListCounters.Counter</param>
        /// <param name="strSONumber">The sales order number</param>
        /// <param name="lGroupReservationID">The group reservation ID</param>
        /// <returns>The given counter</returns>
        internal int Store(int lngSOID, int lngCounter, string strSONumber, int lGroupReservationID, int nMode)
        {
            // Writes the line to SOOrderDetails, inserting when DetailID is unset and updating
            // otherwise, then saves the bin rows and their serial-number allocations. A new line
            // takes the next counter value as its DetailID. Because each call adds ToBill into
            // PreBilled before saving, a second call adds it again. After the bins are written, it
            // throws if they do not add up to Quantity.
            string strSQLInsert = string.Empty;
            SQLStatement objSQL = null;
            Command oCommand = null;
            double dblTotalQty = 0;
            int nBinID = Basic.IDNull;
            PreBilled = PreBilled + ToBill;
            // In RMA mode, the return flag is recomputed from the sign of Quantity on every save.
            if (nMode == MODE_RMA)
                IsRMAReturn = Quantity < 0;

            objSQL = new SQLStatement();
            objSQL.Reset("SOOrderDetails");

            // When the base class asks for a GL refresh on save, only billable lines get their
            // accounts reset from the item.
            if (_bRefreshGLIDsOnSave)
            {
                if (Bill)
                    SetGLInfo(true);
            }

            // A new line takes the next counter value as its DetailID and starts in ACTIVE status.
            // For example, counter 7 gives DetailID 8, and 8 is returned to the caller for the
            // next line.
            if (DetailID == Basic.IDNull)
            {
                lngCounter++;
                DetailID = lngCounter;
                _blnInserting = true;

                objSQL.addInt("SOID", lngSOID);
                objSQL.addInt("DetailID", DetailID);
                objSQL.addInt("DetailStatusID", (int)CoSOOrderDetailStatus.ACTIVE);
            }
            else
                _blnInserting = false;

            objSQL.addZNInt("RelatedDetailID", RelatedDetailID);
            objSQL.addInt("ItemID", _lngItemID);
            objSQL.addString("Description", Description);
            objSQL.addDouble("Quantity", Quantity);
            objSQL.addInt("UMID", UMID);
            objSQL.addString("UM", _strUM);
            objSQL.addDouble("ConvFactor", ConvFactor);
            objSQL.addCurrency("Price", _curPrice);
            objSQL.addDouble("Discount", Discount);
            objSQL.addDouble("DisplayDiscount", DisplayDiscount);
            objSQL.addBool("Stocked", Stocked);
            objSQL.addZNInt("EquipmentID", EquipmentID);
            objSQL.addZNInt("ContractID", ContractID);
            objSQL.addZNInt("ContractDetailID", ContractDetailID);
            objSQL.addZNInt("ContractDetailLinkFlag", ContractDetailLinkFlag);
            objSQL.addBool("BSABillForServices", BSABillForServices);
            objSQL.addBool("Bill", Bill);
            objSQL.addZNInt("TaxFlagID", TaxFlagID);
            objSQL.addInt("TaxFlag", TaxFlag);
            objSQL.addZNInt("GLID", GLID);
            objSQL.addZNInt("UnearnedRevenueGLID", UnearnedRevenueGLID);
            objSQL.addZNInt("DeptID", DeptID);

            // Costing info
            objSQL.addZNInt("CostGLID", CostGLID);
            objSQL.addZNInt("CostDeptID", CostDeptID);
            objSQL.addZNInt("CostAppliedGLID", CostAppliedGLID);
            objSQL.addZNInt("CostAppliedDeptID", CostAppliedDeptID);
            // Cost and unit cost are saved only when a cost-of-goods account is set; otherwise
            // zeros are written.
            if (CostGLID != Basic.IDNull)
            {
                objSQL.addCurrency("Cost", Cost);
                objSQL.addCurrency("UnitCost", UnitCost);
            }
            else
            {
                objSQL.addCurrency("Cost", (currency)0);
                objSQL.addCurrency("UnitCost", (currency)0);
            }

            objSQL.addDouble("BackOrdered", BackOrdered);
            objSQL.addDouble("Canceled", Canceled);
            objSQL.addDouble("PreBilled", PreBilled);
            objSQL.addZNInt("BranchID", _branchID);
            objSQL.addZNInt("WorkOrderID", WorkOrderID);
            objSQL.addInt("StockTypeID", StockTypeID);
            objSQL.addInt("PriceSourceID", PriceManager.PriceSourceID);
            objSQL.addCurrency("SystemComputedPrice", PriceManager.SystemComputedPrice);
            objSQL.addBool("IsReturn", IsReturn);
            objSQL.addBool("IsRMAReturn", IsRMAReturn);
            objSQL.addDouble("OutCostRate", OutCostRate);
            objSQL.addCurrency("CalculatedOutCost",CalculatedOutCost);
            objSQL.addCurrency("OutCost",OutCost);
            objSQL.addCurrency("OutCostExtended",OutCostExtended);
            objSQL.addBool("UseBaseOutCost", UseBaseOutCost);
            objSQL.addBool("OverrideOutCost", OverrideOutCost);

            // A kit component always takes its parent ID as its kit parent; such a line is then
            // saved with roll-up on and depth 1.
            if(IsItemAKitComponent)
                ParentKitID = ParentID;

            if(ParentKitID != 0 && IsItemAKitComponent)
            {
                objSQL.addZNInt("ParentID", ParentKitID);
                objSQL.addBool("RollUpPrice", true);
                objSQL.addInt("Depth", 1);
            }
            else
            {
                objSQL.addZNInt("ParentID", ParentID);
                // Outside kits, roll-up is saved as true only when the line has a parent.
                objSQL.addBool("RollUpPrice", ParentID != Basic.IDNull ? RollUpPrice : false);
                objSQL.addInt("Depth", Depth);
            }

            objSQL.addBool("Hidden", Hidden);
            objSQL.addInt("SortOrder", SortOrder);
            objSQL.addBool("HideOnPackingList", HideOnPackingList);
            objSQL.addBool("HideOnPickingList", HideOnPickingList);

            objSQL.addString("LineNumber", LineNumber);
            objSQL.addZNInt("ParentKitID", ParentKitID);
            objSQL.addCurrency("DisplayPrice", DisplayPrice);
            objSQL.addCurrency("DisplayAmount", DisplayAmount);
            objSQL.addZNDouble("KitComponentQuantity", KitComponentQuantity);
            objSQL.addZNDouble("KitComponentWeighting", KitComponentWeighting);
            objSQL.addBool("TrackKitDiscount", TrackKitDiscount);

            objSQL.addString("TrackingNumber", TrackingNumber);
            objSQL.addZNInt("ContractItemLimitID", _lContractItemLimitID);
            objSQL.addString("Remarks", Remarks);
            objSQL.addString("Notes", Notes);
            objSQL.addZNInt("ShipToContactID", ShipToContactID);
            
            objSQL.addString("UpdatorID", Environment.Common.AppUserName);


            // CreatorID is written only on insert. Updates stamp LastUpdate with the server's
            // GETDATE() and are limited to this order and detail.
            if (_blnInserting)
            {
                objSQL.addString("CreatorID", Environment.Common.AppUserName);
                Connection.ExecuteStatement(objSQL, SQLStatement.StatementType.INSERT, false);
            }
            else
            {
                objSQL.addPreparedString("LastUpdate", "GETDATE()");

                objSQL.Where.Append("SOID = [@SOID] AND DetailID = [@DetailID]");
                objSQL.Where.addInt("@SOID", SOID);
                objSQL.Where.addInt("@DetailID", DetailID);

                Connection.ExecuteStatement(objSQL, SQLStatement.StatementType.UPDATE, false);
            }

            // Resave the price when inserting a new detail or if modified.
            if (PriceManager.SetToSave)
                PriceManager.SavePrice(_curPrice);

            dblTotalQty = 0;
            //
            // Store the bins
            if (_objBins != null)
            {
                // Every loaded bin counts toward the quantity check and gets its reservation links
                // updated, but only new or dirty bins are written to the database.
                for (int Index = 0; Index < Bins.Count; Index++)
                {
                    dblTotalQty = dblTotalQty + Bins[Index].Quantity;

                    // Bins missing a stocking code or stock type are filled in from the default
                    // stocking code and the line's stock type before saving.
                    if (Bins[Index].StockingCodeID == Basic.IDNull)
                        Bins[Index].StockingCodeID = (int)CoICStock_StockingCode.DEFAULT;

                    if (Bins[Index].StockTypeID == Basic.IDNull)
                        Bins[Index].StockTypeID = StockTypeID;

                    objSQL.Reset("SOOrderDetailBins");
                    nBinID = Basic.IDNull;

                    if ((Bins[Index].ID == Basic.IDNull) || Bins[Index].IsDirty())
                    {
                        if (Bins[Index].ID == Basic.IDNull)
                        {
                            objSQL.addInt("SOID", lngSOID);
                            objSQL.addInt("DetailID", DetailID);
                            objSQL.addInt("ItemID", _lngItemID);
                        }
                        else
                        {
                            // When an existing bin is fully canceled, its serial number is cleared
                            // before saving, so the row no longer holds it.
                            if (Bins[Index].CanceledQty == Bins[Index].Quantity && Bins[Index].SerialNumber != string.Empty)
                                Bins[Index].SerialNumber = string.Empty;
                        }

                        objSQL.addInt("WarehouseID", Bins[Index].WarehouseID);
                        objSQL.addZNInt("BinID", Bins[Index].BinID);
                        objSQL.addInt("StockTypeID", Bins[Index].StockTypeID);
                        objSQL.addInt("StockingCodeID", Bins[Index].StockingCodeID);
                        objSQL.addDouble("Quantity", Bins[Index].Quantity);
                        objSQL.addString("SerialNumber", Bins[Index].SerialNumber);
                        objSQL.addDouble("ConvFactor", Bins[Index].ConvFactor);
                        objSQL.addDouble("BackOrdered", Bins[Index].BackOrderedQty);
                        objSQL.addDouble("Canceled", Bins[Index].CanceledQty);
                        objSQL.addString("Notes", Bins[Index].Notes);

                        objSQL.addZNInt("ReturnCodeID", Bins[Index].ReturnCodeID);
                        objSQL.addBool("OverriddenCost", Bins[Index].ReturnOverriddenCost);
                        objSQL.addCurrency("ReturnCost", Bins[Index].ReturnUnitCost);
                        objSQL.addCurrency("OrigCost", Bins[Index].OrigUnitCost);
                        objSQL.addZNInt("OrigVendorID", Bins[Index].OrigVendorID);
                        objSQL.addZNInt("OrigReceiptDetailBinID", Bins[Index].OrigReceiptDetailBinID);
                        objSQL.addCurrency("OrigReceiptCost",Bins[Index].OrigReceiptCost);
                        objSQL.addZNInt("OrigFulfillDetailBinID", Bins[Index].OrigFulfillDetailBinID);
                        objSQL.addZNInt("OrigReportMaterialBinID", Bins[Index].OrigReportMaterialBinID);
                        objSQL.addCurrency("OutCost",Bins[Index].OutCost);
                        objSQL.addCurrency("OutCostExtended", (currency)((double)Bins[Index].OutCost * (Bins[Index].Quantity - Bins[Index].CanceledQty) * Bins[Index].ConvFactor));
                        objSQL.addCurrency("CalculatedOutCost",Bins[Index].CalculatedOutCost);
                        objSQL.addBool("OverrideOutCost",Bins[Index].OverrideOutCost);
                        objSQL.addString("UpdatorID", Environment.Common.AppUserName);

                        if (Bins[Index].ID == Basic.IDNull)
                        {
                            objSQL.addString("CreatorID", Environment.Common.AppUserName);
                            // For a new bin row, the value returned by the insert is stored as
                            // both the bin's TempID and its ID.
                            nBinID = Connection.ExecuteStatement(objSQL, SQLStatement.StatementType.INSERT, true);
                            Bins[Index].TempID = nBinID;
                            Bins[Index].ID = nBinID;
                        }
                        else
                        {
                            objSQL.addPreparedString("LastUpdate", "GETDATE()");

                            objSQL.Where.Append("SODetailBinID = [@SODetailBinID]");
                            objSQL.Where.addInt("@SODetailBinID", Bins[Index].ID);

                            Connection.ExecuteStatement(objSQL, SQLStatement.StatementType.UPDATE, false);
                        }

                        // Are we changing the serial number allocation information?
                        if (Bins[Index].SerialNumberHasChanged())
                        {
                            // Are we allocating a new serial number?
                            if (this.AllocateSerialNumber(Index))
                            {
                                // Marks the bin's current serial number as allocated to this order
                                // under the group reservation, flagged as a return allocation when
                                // the bin quantity is negative.
                                oCommand = new Command();
                                oCommand.SetProcedure("IC_SerialNumberSetAllocated", 9);
                                oCommand.AddInt("@vi_ItemID", _lngItemID);
                                oCommand.AddString("@vs_SerialNumber", Bins[Index].SerialNumber, 64);
                                oCommand.AddBool("@vb_Allocate", true);
                                oCommand.AddBool("@vb_AllocateForReturn", (Bins[Index].Quantity < 0));
                                oCommand.AddString("@vs_UserID", Environment.Common.AppUserName, 16);
                                oCommand.AddString("@vs_LinkedTransactionNumber", strSONumber, 64);
                                oCommand.AddInt("@vi_SOID", lngSOID);
                                oCommand.AddInt("@vi_CallID", 0);
                                oCommand.AddInt("@vi_GroupReservationID", lGroupReservationID);

                                Connection.ExecuteCommand(oCommand);

                                oCommand = null;
                            }

                            // Clear the old serial number allocation? Do this here in case the same serial number was allocated over and over.  BEFORE of the next message
                            if (this.CancelAllocateSerialNumber(Index))
                            {
                                // Releases the serial number the bin held when it was loaded, read
                                // from the clone, with the same arguments and the allocate flag
                                // false.
                                oCommand = new Command();

                                oCommand.SetProcedure("IC_SerialNumberSetAllocated", 9);
                                oCommand.AddInt("@vi_ItemID", _lngItemID);
                                oCommand.AddString("@vs_SerialNumber", Bins[Index].Clone.SerialNumber, 64);
                                oCommand.AddBool("@vb_Allocate", false);
                                oCommand.AddBool("@vb_AllocateForReturn", (Bins[Index].Quantity < 0));
                                oCommand.AddString("@vs_UserID", Environment.Common.AppUserName, 16);
                                oCommand.AddString("@vs_LinkedTransactionNumber", strSONumber, 64);
                                oCommand.AddInt("@vi_SOID", lngSOID);
                                oCommand.AddInt("@vi_CallID", 0);
                                oCommand.AddInt("@vi_GroupReservationID", lGroupReservationID);

                                Connection.ExecuteCommand(oCommand);

                                oCommand = null;
                            }
                        }
                    }

                    // Stop unnecessary analysis
                    if (nBinID == Basic.IDNull)
                        nBinID = Bins[Index].ID;

                    // Transaction-link reservations are updated only within a group reservation.
                    // They use the bin ID just inserted or, for an unchanged bin, its existing ID.
                    if (lGroupReservationID != Basic.IDNull)
                        Bins[Index].UpdateTransactionLinkReservationsForSalesOrder(strSONumber, lngSOID, ref nBinID);
                }

                // An empty bin list skips the quantity check entirely.
                if (Bins.Count > 0)
                {
                    // The bins' total quantity must equal the line Quantity, compared as decimals
                    // so tenths add up, or the save throws. The rows already written by this call
                    // are not rolled back here.
                    if ((decimal)dblTotalQty != (decimal)Quantity)
                        throw new InformationalException("The quantity distribution of the bins does not match." + System.Environment.NewLine + System.Environment.NewLine + " - Line Item: '"
                                    + DetailID + "' - Item number: '" + Item_obj.Item + "'");
                }
            }
            objSQL = null;
            // For an update, this is the counter that was passed in; for an insert, it is one
            // higher.
            return lngCounter;
        }


        public bool AllocateSerialNumber(int nBinIndex)
        {
            // A bin allocates its serial number only when the serial changed, a new serial is
            // present, and nothing on it has been fulfilled or shipped. For example, changing an
            // open bin from no serial to a given serial allocates it.
            return (_objBins[nBinIndex].SerialNumberHasChanged() && _objBins[nBinIndex].SerialNumber != "" && _objBins[nBinIndex].FulfilledQty == 0 && _objBins[nBinIndex].ProcessedQty == 0);
        }

        public bool CancelAllocateSerialNumber(int nBinIndex)
        {
            // The mirror check for the old value: the bin's loaded serial, read from the clone, is
            // released only when it was non-empty and the bin is still untouched by fulfillment or
            // shipment.
            return (_objBins[nBinIndex].SerialNumberHasChanged() && _objBins[nBinIndex].Clone.SerialNumber != "" && _objBins[nBinIndex].FulfilledQty == 0 && _objBins[nBinIndex].ProcessedQty == 0);
        }

        /// <summary>
        /// Sets the line's GL accounts and departments from the item's sales code and inventory
        /// code. If the labor-applied account cannot be read from the registry, the exception is
        /// ignored and that account stays unset. With blnSetAccounts false, only the cost
        /// departments and the list-hiding flags are recomputed from the accounts already on the
        /// line.
        /// </summary>
        public new void SetGLInfo(bool blnSetAccounts)
        {
            string strSQLQuery = string.Empty;
            int lLaborAppliedGLID = Basic.IDNull;

            try { lLaborAppliedGLID = Core.GetRegValueEZInt(Core.REG_SUBKEY_ENUM.PREFERENCES, "SOCostOfLaborAppliedGLID"); }
            catch { }

            strSQLQuery = "SELECT sc.SalesGLID, sc.CostOfGoodsGLID, sc.UnearnedRevenueGLID, ic.InventoryGLID " +
                          "FROM ICSalesCodes sc INNER JOIN ICItems i ON i.SalesCodeID = sc.SalesCodeID " +
                          "LEFT JOIN ICInventoryCodes ic ON i.InventoryCodeID = ic.InventoryCodeID WHERE i.ItemID =  " + _lngItemID;

            Results rs;
            if (Connection.GetResults(strSQLQuery, out rs))
            {
                if (blnSetAccounts)
                {
                    GLID = rs.FieldValueInt("SalesGLID");
                    UnearnedRevenueGLID = rs.NZFieldValueInt("UnearnedRevenueGLID");
                    // Items with an inventory code use its inventory GL as the cost-applied
                    // account; other items fall back to the labor-applied account. The
                    // cost-of-goods account is set only when a cost-applied account exists.
                    CostAppliedGLID = (rs.NZFieldValueID("InventoryGLID") != Basic.IDNull) ? rs.FieldValueInt("InventoryGLID") : lLaborAppliedGLID;
                    CostGLID = (CostAppliedGLID != Basic.IDNull) ? rs.FieldValueInt("CostOfGoodsGLID") : Basic.IDNull;
                }

                // Department IDs follow the line's department only where an account is set. The
                // applied department is filled only for items without an inventory GL, where the
                // labor account is used.
                CostDeptID = (CostGLID != Basic.IDNull) ? DeptID : Basic.IDNull;
                CostAppliedDeptID = ((CostAppliedGLID != Basic.IDNull) && (rs.NZFieldValueID("InventoryGLID") == Basic.IDNull)) ? DeptID : Basic.IDNull;
                
                // Lines whose item has no inventory GL are hidden from the packing and picking
                // lists.
                if (rs.NZFieldValueID("InventoryGLID") == Basic.IDNull)
                {
                    HideOnPackingList = true;
                    HideOnPickingList = true;
                }
            }
            Connection.CloseResults(rs);
        }

        public void RemoveContractAndEquipment()
        {
            // Detaches the line from its contract and equipment and makes it billable.
            EquipmentID = Basic.IDNull;
            ContractID = Basic.IDNull;
            Bill = true;
        }

    }
}
