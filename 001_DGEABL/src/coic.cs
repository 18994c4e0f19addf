/*
 * Acts as the inventory-control entry point that callers reach through one object. It owns twelve
 * collection objects, created with the instance and handed out by read-only properties, and it
 * creates new entity objects. It also wraps list and library calls behind rights checks that run
 * before each insert, update, delete or void. Its largest part works out which bin and stocking
 * code a transaction line should default to: the public FindItemDefault* overloads fill any
 * omitted warehouse, branch or stock type with Basic.IDNull, and all of them funnel into the
 * private FindItemDefaultBinBase, which tries warehouse, item and stock-type defaults in a fixed
 * order. Other methods build SQL WHERE fragments for warehouses, bins and serial numbers, whose
 * table aliases the caller's query must define, and read or write quantities, barcode print rows
 * and lookup codes directly through Connection. The ProgId attribute registers the class for COM
 * callers under that name.
 */
using System;
using System.Runtime.InteropServices;
using DG.DB;
using DG.DB.Utils;

namespace DG.EA.BL
{
    using DG.Environment;
    //############################################################################
    // Description  : CoIC class
    //############################################################################
    [ProgId("CoIC_NET.CoIC")]
	public class CoIC
    {
		private const string ME_NAME = "CoIC";
		#region Instance Variables

		/// <summary>
		/// The collection objects are created once per CoIC instance and are readonly, so each
		/// property below returns the same instance for the life of this object, and anything a
		/// caller changes through one reference is visible through every other.
		/// </summary>
		private readonly CoICWarehouses _objWarehouses = new CoICWarehouses();
		private readonly CoICBins _objBins = new CoICBins();
		private readonly CoICUnits _objUnits = new CoICUnits();
		private readonly CoICItems _objItems = new CoICItems();
		private readonly CoICInventoryCodes _objInventoryCodes = new CoICInventoryCodes();
		private readonly CoICSalesCodes _objSalesCodes = new CoICSalesCodes();
		private readonly CoICServiceCodes _objServiceCodes = new CoICServiceCodes();
		private readonly CoICExpenseCodes _objExpenseCodes = new CoICExpenseCodes();
		private readonly CoICJobs _objJobs = new CoICJobs();
		private readonly CoICWorkOrders _objWorkOrders = new CoICWorkOrders();
		private readonly CoICMfgs _objMfgs = new CoICMfgs();
		private readonly CoICRelatedItemTypes _objRelatedItemTypes = new CoICRelatedItemTypes();
		#endregion Instance Variables

        public CoIC()
        {
            // Only the work-order and manufacturing collections get an Init call at construction,
            // and Mfgs is started with the mfgAS type; the other ten collections are used exactly
            // as their constructors leave them.
            _objWorkOrders.Init();
            _objMfgs.Init(CoICMfg.eMfgType.mfgAS);
        }

		/// <summary>
		/// Expression-bodied getters with no setters: callers can work with these collections but
		/// cannot swap them out, so the Init done in the constructor stays in effect.
		/// </summary>
		public CoICWarehouses Warehouses => _objWarehouses;
        public CoICBins Bins => _objBins;
        public CoICUnits Units => _objUnits;
        public CoICItems Items => _objItems;
        public CoICInventoryCodes InventoryCodes => _objInventoryCodes;
        public CoICSalesCodes SalesCodes => _objSalesCodes;
        public CoICServiceCodes ServiceCodes => _objServiceCodes;
        public CoICExpenseCodes ExpenseCodes => _objExpenseCodes;
        public CoICJobs Jobs => _objJobs;
        public CoICWorkOrders WorkOrders => _objWorkOrders;
        public CoICMfgs Mfgs => _objMfgs;
        public CoICRelatedItemTypes RelatedItemTypes => _objRelatedItemTypes;
        #region Factory methods
        //----------------------------------------------------------------------------------
        // Procedure   : CreateJob
        // Parameters  : None
        // Returns     : CoICJob
        //----------------------------------------------------------------------------------
        public CoICJob CreateJob()
        {
            // Most factory methods in this region return a fresh object built by its own
            // constructor, with no rights check and nothing saved; persisting it is up to the
            // matching Insert or Update method or to the object itself.
            return (new CoICJob());
        }

        //----------------------------------------------------------------------------------
        // Procedure   : CreateWarehouse
        // Parameters  : None
        // Returns     : CoICWarehouse
        //----------------------------------------------------------------------------------
        public CoICWarehouse CreateWarehouse()
        {
            // Unlike the plain factories, this one goes through the warehouses collection's
            // Create, so whatever setup that collection applies to a new warehouse also applies
            // here; bins and items below work the same way.
            return _objWarehouses.Create();
        }

        //----------------------------------------------------------------------------------
        // Procedure   : CreateBin
        // Parameters  : None
        // Returns     : CoICBin
        //----------------------------------------------------------------------------------
        public CoICBin CreateBin()
        {
            return _objBins.Create();
        }

        //----------------------------------------------------------------------------------
        // Procedure   : CreateMake
        // Parameters  : None
        // Returns     : CoICMake
        //----------------------------------------------------------------------------------
        public CoICMake CreateMake()
        {
            return (new CoICMake());
        }


        //----------------------------------------------------------------------------------
        // Procedure   : CreateAdjustmentCode
        // Parameters  : None
        // Returns     : CoICAdjustmentCode
        //----------------------------------------------------------------------------------
        public CoICAdjustmentCode CreateAdjustmentCode()
        {
            return (new CoICAdjustmentCode());
        }


        //----------------------------------------------------------------------------------
        // Procedure   : CreateModel
        // Parameters  : None
        // Returns     : CoICModel
        //----------------------------------------------------------------------------------
        public CoICModel CreateModel()
        {
            return (new CoICModel());
        }


        //----------------------------------------------------------------------------------
        // Procedure   : CreateInventoryCode
        // Parameters  : None
        // Returns     : CoICInventoryCode
        //----------------------------------------------------------------------------------
        public CoICInventoryCode CreateInventoryCode()
        {
            return (new CoICInventoryCode());
        }

        //----------------------------------------------------------------------------------
        // Procedure   : CreateSerialNumber
        // Parameters  : None
        // Returns     : CoICSerialNumber
        //----------------------------------------------------------------------------------
        public CoICSerialNumber CreateSerialNumber()
        {
            return (new CoICSerialNumber());
        }

        //----------------------------------------------------------------------------------
        // Procedure   : InsertJob
        // Parameters  : j
        // Returns     : Integer
        //----------------------------------------------------------------------------------
        public int InsertJob(CoICJob j)
        {
            // The insert right on ICJobs is checked before the row is written; the int returned is
            // whatever ICLists.IC_InsertJob produces for the new job.
            Core.CheckRights("ICJobs", Core.CO_RIGHTS_ENUM.CO_INSERT);

            return (ICLists.IC_InsertJob(j));

        }

        //----------------------------------------------------------------------------------
        // Procedure   : UpdateJob
        // Parameters  : lJobID, j
        // Returns     : None
        //----------------------------------------------------------------------------------
        public void UpdateJob(int lJobID, CoICJob j)
        {
            Core.CheckRights("ICJobs", Core.CO_RIGHTS_ENUM.CO_MODIFY);

            // The job is identified by lJobID, and the values come from j; the modify right is
            // checked first.
            ICLists.IC_UpdateJob(lJobID, j);
        }

        //----------------------------------------------------------------------------------
        // Procedure   : InsertInventoryCode
        // Parameters  : c
        // Returns     : Integer
        //----------------------------------------------------------------------------------
        public int InsertInventoryCode(CoICInventoryCode c)
        {
            Core.CheckRights("ICInventoryCodes", Core.CO_RIGHTS_ENUM.CO_INSERT);

            // Same pattern as InsertJob, but checked against the ICInventoryCodes insert right.
            return (ICLists.IC_InsertInventoryCode(c));

        }

        //----------------------------------------------------------------------------------
        // Procedure   : UpdateInventoryCode
        // Parameters  : lCategoryID, c
        // Returns     : None
        //----------------------------------------------------------------------------------
        public void UpdateInventoryCode(int lCategoryID, CoICInventoryCode c)
        {
            Core.CheckRights("ICInventoryCodes", Core.CO_RIGHTS_ENUM.CO_MODIFY);

            // The parameter is named lCategoryID, but it is passed through unchanged as the key of
            // the inventory code to update.
            ICLists.IC_UpdateInventoryCode(lCategoryID, c);
        }

        //----------------------------------------------------------------------------------
        // Procedure   : DeleteInventoryCode
        // Parameters  : lCategoryID
        // Returns     : None
        //----------------------------------------------------------------------------------
        public void DeleteInventoryCode(int lCategoryID)
        {
            Core.CheckRights("ICInventoryCodes", Core.CO_RIGHTS_ENUM.CO_DELETE);

            // Needs the ICInventoryCodes delete right; the key is again passed under the name
            // lCategoryID.
            ICLists.IC_DeleteInventoryCode(lCategoryID);
        }

        //----------------------------------------------------------------------------------
        // Procedure   : CreateExpenseCode
        // Parameters  : None
        // Returns     : CoICExpenseCode
        //----------------------------------------------------------------------------------
        public CoICExpenseCode CreateExpenseCode()
        {
            return (new CoICExpenseCode());
        }

        //----------------------------------------------------------------------------------
        // Procedure   : InsertExpenseCode
        // Parameters  : c
        // Returns     : Integer
        //----------------------------------------------------------------------------------
        public int InsertExpenseCode(CoICExpenseCode c)
        {
            Core.CheckRights("ICExpenseCodes", Core.CO_RIGHTS_ENUM.CO_INSERT);

            // Expense codes follow the same insert, update and delete pattern as inventory codes,
            // but they are checked against the ICExpenseCodes rights.
            return (ICLists.IC_InsertExpenseCode(c));
        }

        //----------------------------------------------------------------------------------
        // Procedure   : UpdateExpenseCode
        // Parameters  : lCategoryID, c
        // Returns     : None
        //----------------------------------------------------------------------------------
        public void UpdateExpenseCode(int lCategoryID, CoICExpenseCode c)
        {
            Core.CheckRights("ICExpenseCodes", Core.CO_RIGHTS_ENUM.CO_MODIFY);

            // The key passed as lCategoryID identifies the expense code that c overwrites.
            ICLists.IC_UpdateExpenseCode(lCategoryID, c);
        }

        //----------------------------------------------------------------------------------
        // Procedure   : DeleteExpenseCode
        // Parameters  : lCategoryID
        // Returns     : None
        //----------------------------------------------------------------------------------
        public void DeleteExpenseCode(int lCategoryID)
        {
            Core.CheckRights("ICExpenseCodes", Core.CO_RIGHTS_ENUM.CO_DELETE);

            // The delete goes straight to ICLists once the ICExpenseCodes delete right has been
            // checked.
            ICLists.IC_DeleteExpenseCode(lCategoryID);
        }

        //----------------------------------------------------------------------------------
        // Procedure   : CreateSalesCode
        // Parameters  : None
        // Returns     : CoICSalesCode
        //----------------------------------------------------------------------------------
        public CoICSalesCode CreateSalesCode()
        {
            return (new CoICSalesCode());
        }


        //----------------------------------------------------------------------------------
        // Procedure   : DeleteMake
        // Parameters  : lMakeID
        // Returns     : None
        //----------------------------------------------------------------------------------
        public void DeleteMake(int lMakeID)
        {
            Core.CheckRights("ICMakes", Core.CO_RIGHTS_ENUM.CO_DELETE);

            // Makes and models have delete wrappers here but no insert or update wrappers; their
            // creation goes through CreateMake and CreateModel and the returned objects.
            ICLists.IC_DeleteMake(lMakeID);
        }


        //----------------------------------------------------------------------------------
        // Procedure   : DeleteModel
        // Parameters  : lModelID
        // Returns     : None
        //----------------------------------------------------------------------------------
        public void DeleteModel(int lModelID)
        {
            Core.CheckRights("ICModels", Core.CO_RIGHTS_ENUM.CO_DELETE);

            // Checks the ICModels delete right before handing the ID to ICLists.
            ICLists.IC_DeleteModel(lModelID);
        }


        //----------------------------------------------------------------------------------
        // Procedure   : DeleteReturnCode
        // Parameters  : lReturnCodeID
        // Returns     : Boolean
        //----------------------------------------------------------------------------------
        public bool DeleteReturnCode(int lReturnCodeID)
        {
            // Unlike the other deletes, this one goes through a CoICReturnCode instance rather
            // than ICLists and reports success as a bool.
            bool functionReturnValue = false;
            CoICReturnCode objReturnCode = null;

            Core.CheckRights("ICReturnCodes", Core.CO_RIGHTS_ENUM.CO_DELETE);

            objReturnCode = CreateReturnCode();
            // lReturnCodeID is a value parameter, so anything Delete writes back through the ref
            // argument stays in this method and never reaches the caller; the method returns true
            // only when Delete reports true.
            if (objReturnCode.Delete(ref lReturnCodeID))
            {
                functionReturnValue = true;
            }
            objReturnCode = null;
            return functionReturnValue;

        }


        //----------------------------------------------------------------------------------
        // Procedure   : CreateEquipmentCode
        // Parameters  : None
        // Returns     : CoICEquipmentCode
        //----------------------------------------------------------------------------------
        public CoICEquipmentCode CreateEquipmentCode()
        {
            return (new CoICEquipmentCode());
        }


        //----------------------------------------------------------------------------------
        // Procedure   : InsertEquipmentCode
        // Parameters  : c
        // Returns     : Integer
        //----------------------------------------------------------------------------------
        public int InsertEquipmentCode(CoICEquipmentCode c)
        {
            Core.CheckRights("ICEquipmentCodes", Core.CO_RIGHTS_ENUM.CO_INSERT);

            // Equipment codes use the ICEquipmentCodes rights for insert, update and delete, in
            // the same way the inventory and expense codes do.
            return (ICLists.IC_InsertEquipmentCode(c));
        }

        //----------------------------------------------------------------------------------
        // Procedure   : UpdateEquipmentCode
        // Parameters  : lCategoryID, c
        // Returns     : None
        //----------------------------------------------------------------------------------
        public void UpdateEquipmentCode(int lCategoryID, CoICEquipmentCode c)
        {
            Core.CheckRights("ICEquipmentCodes", Core.CO_RIGHTS_ENUM.CO_MODIFY);

            // The key named lCategoryID identifies the equipment code to overwrite with c.
            ICLists.IC_UpdateEquipmentCode(lCategoryID, c);
        }


        //----------------------------------------------------------------------------------
        // Procedure   : DeleteEquipmentCode
        // Parameters  : lCategoryID
        // Returns     : None
        //----------------------------------------------------------------------------------
        public void DeleteEquipmentCode(int lCategoryID)
        {
            Core.CheckRights("ICEquipmentCodes", Core.CO_RIGHTS_ENUM.CO_DELETE);

            ICLists.IC_DeleteEquipmentCode(lCategoryID);
        }

        //----------------------------------------------------------------------------------
        // Procedure   : CreateCategory
        // Parameters  : None
        // Returns     : CoICCategory
        //----------------------------------------------------------------------------------
        public CoICCategory CreateCategory()
        {
            return (new CoICCategory());
        }

        //----------------------------------------------------------------------------------
        // Procedure   : InsertCategory
        // Parameters  : cat
        // Returns     : Integer
        //----------------------------------------------------------------------------------
        public int InsertCategory(CoICCategory cat)
        {
            Core.CheckRights("ICCategories", Core.CO_RIGHTS_ENUM.CO_INSERT);

            // Categories are inserted through ICLists after the ICCategories insert right has been
            // checked.
            return (ICLists.IC_InsertCategory(cat));
        }

        //----------------------------------------------------------------------------------
        // Procedure   : UpdateCategory
        // Parameters  : lCategoryID, cat
        // Returns     : None
        //----------------------------------------------------------------------------------
        public void UpdateCategory(int lCategoryID, CoICCategory cat)
        {
            Core.CheckRights("ICCategories", Core.CO_RIGHTS_ENUM.CO_MODIFY);

            // The modify right is checked before the category identified by lCategoryID is
            // replaced with cat.
            ICLists.IC_UpdateCategory(lCategoryID, cat);
        }



        //----------------------------------------------------------------------------------
        // Procedure   : CreateModelCategory
        // Parameters  : None
        // Returns     : CoICModelCategory
        //----------------------------------------------------------------------------------
        public CoICModelCategory CreateModelCategory()
        {
            return (new CoICModelCategory());
        }


        //----------------------------------------------------------------------------------
        // Procedure   : CreateReturnCode
        // Parameters  : None
        // Returns     : CoICReturnCode
        //----------------------------------------------------------------------------------
        public CoICReturnCode CreateReturnCode()
        {
            return (new CoICReturnCode());
        }


        //----------------------------------------------------------------------------------
        // Procedure   : DeleteAdjustmentCode
        // Parameters  : lAdjustmentCodeID
        // Returns     : None
        //----------------------------------------------------------------------------------
        public void DeleteAdjustmentCode(int lAdjustmentCodeID)
        {
            Core.CheckRights("ICAdjustmentCodes", Core.CO_RIGHTS_ENUM.CO_DELETE);

            // Adjustment codes have only a delete wrapper here; it checks the ICAdjustmentCodes
            // delete right.
            ICLists.IC_DeleteAdjustmentCode(lAdjustmentCodeID);
        }


        //----------------------------------------------------------------------------------
        // Procedure   : DeleteCategory
        // Parameters  : lCategoryID
        // Returns     : None
        //----------------------------------------------------------------------------------
        public void DeleteCategory(int lCategoryID)
        {
            Core.CheckRights("ICCategories", Core.CO_RIGHTS_ENUM.CO_DELETE);

            // Uses the same ICCategories rights key as InsertCategory and UpdateCategory.
            ICLists.IC_DeleteCategory(lCategoryID);
        }

        //----------------------------------------------------------------------------------
        // Procedure   : CreateItem
        // Parameters  : None
        // Returns     : CoICItem
        //----------------------------------------------------------------------------------
        public CoICItem CreateItem()
        {
            // Delegates to the items collection, like CreateWarehouse and CreateBin, instead of
            // calling new directly.
            return _objItems.Create();
        }


        //----------------------------------------------------------------------------------
        // Procedure   : GetPostPeriod
        // Parameters  : None
        // Returns     : CoGLPeriod
        //----------------------------------------------------------------------------------
        public CoGLPeriod GetPostPeriod()
        {
            // Reads the GL posting period that belongs to the IC module; ClosePostPeriod acts on
            // the same module's period.
            return CoDBUtilities.GL_GetPeriod(CoDBUtilities.GL_PERIOD_MODULE_ENUM.IC);
        }

        //----------------------------------------------------------------------------------
        // Procedure   : CreateDetailBin
        // Parameters  : None
        // Returns     : CoICDetailBin
        //----------------------------------------------------------------------------------
        public CoICDetailBin CreateDetailBin()
        {
            return (new CoICDetailBin());
        }

        //----------------------------------------------------------------------------------
        // Procedure   : CreateDetailBins
        // Parameters  : None
        // Returns     : CoICDetailBins
        //----------------------------------------------------------------------------------
        public CoICDetailBins CreateDetailBins()
        {
            return (new CoICDetailBins());
        }

        //----------------------------------------------------------------------------------
        // Procedure   : CreateJournal
        // Parameters  : None
        // Returns     : CoICJournal
        //----------------------------------------------------------------------------------
        public CoICJournal CreateJournal()
        {
            return (new CoICJournal());
        }

        //----------------------------------------------------------------------------------
        // Procedure   : CreateRequest
        // Parameters  : None
        // Returns     : CoICRequest
        //----------------------------------------------------------------------------------
        public CoICRequest CreateRequest()
        {
            return (new CoICRequest());
        }

        //----------------------------------------------------------------------------------
        // Procedure   : VoidRequest
        // Parameters  : lRequestID
        // Returns     : None
        //----------------------------------------------------------------------------------
        public void VoidRequest(int lRequestID)
        {
            Core.CheckRights("ICRequests", Core.CO_RIGHTS_ENUM.CO_DELETE);

            // Voiding a request needs the ICRequests delete right and is carried out by ICLibrary
            // rather than ICLists.
            ICLibrary.IC_VoidRequest(lRequestID);
        }

        //----------------------------------------------------------------------------------
        // Procedure   : PostPicket
        // Parameters  : strPicketNumber, lTOIDs, lWarehouseID, strBatch, dt
        // Returns     : Integer
        //----------------------------------------------------------------------------------
        public int PostPicket(string strPicketNumber, DG.Utils.CoLongs lTOIDs, int lWarehouseID, ref string strBatch, DateTime dt)
        {
            Core.CheckRights("ICPickets", Core.CO_RIGHTS_ENUM.CO_INSERT);

            // strBatch is passed by reference from the caller through to ICLibrary, so a batch
            // value set by the library reaches the caller. strPicketNumber is only a value
            // parameter here, so any change the library makes to it stays local.
            return (ICLibrary.IC_PostPicket(ref strPicketNumber, lTOIDs, lWarehouseID, ref strBatch, dt));
        }

        //----------------------------------------------------------------------------------
        // Procedure   : VoidPicket
        // Parameters  : lPicketID
        // Returns     : None
        //----------------------------------------------------------------------------------
        public void VoidPicket(int lPicketID)
        {
            Core.CheckRights("ICPickets", Core.CO_RIGHTS_ENUM.CO_DELETE);

            // Voiding a picket needs the delete right on ICPickets, the same key PostPicket checks
            // for insert.
            ICLibrary.IC_VoidPicket(lPicketID);
        }

        //----------------------------------------------------------------------------------
        // Procedure   : CreateTransfer
        // Parameters  : None
        // Returns     : CoICTransfer
        //----------------------------------------------------------------------------------
        public CoICTransfer CreateTransfer()
        {
            return (new CoICTransfer());
        }

        //----------------------------------------------------------------------------------
        // Procedure   : CreateTransferOrder
        // Parameters  : None
        // Returns     : CoICTransferOrder
        //----------------------------------------------------------------------------------
        public CoICTransferOrder CreateTransferOrder()
        {
            return (new CoICTransferOrder());
        }

        //----------------------------------------------------------------------------------
        // Procedure   : RecurseMaterials
        // Parameters  : 
        //              ParentID is the MaterialID 
        //              MaterialID is the id for the Item 
        //----------------------------------------------------------------------------------
        public int RecurseMaterials(int lMaterialID, int lParentID)
        {
            //ParentID is the MaterialID
            //MaterialID is the id for the Item
            return (ICLibrary.IC_RecurseMaterials(lMaterialID, lParentID));
        }

        //----------------------------------------------------------------------------------
        // Procedure   : ClosePostPeriod
        // Parameters  : None
        // Returns     : None
        //----------------------------------------------------------------------------------
        public void ClosePostPeriod()
        {
            // Closes the IC module's posting period with no rights check in this method.
            CoDBUtilities.GL_ClosePeriod(CoDBUtilities.GL_PERIOD_MODULE_ENUM.IC);
        }

        //----------------------------------------------------------------------------------
        // Procedure   : CreatePhysInv
        // Parameters  : None
        // Returns     : CoICPhysInv
        //----------------------------------------------------------------------------------
        public CoICPhysInv CreatePhysInv()
        {
            return (new CoICPhysInv());
        }

        //----------------------------------------------------------------------------------
        // Procedure   : CreatePhysInvList
        // Parameters  : None
        // Returns     : CoICPhysInvList
        //----------------------------------------------------------------------------------
        public CoICPhysInvList CreatePhysInvList()
        {
            return (new CoICPhysInvList());
        }

        //----------------------------------------------------------------------------------
        // Procedure   : UpdatePhysInv
        // Parameters  : lTag, pi
        // Returns     : Nothing
        //----------------------------------------------------------------------------------
        public void UpdatePhysInv(int lTag, CoICPhysInv pi)
        {
            Core.CheckRights("ICPhysInv", Core.CO_RIGHTS_ENUM.CO_MODIFY);

            // lTag identifies the physical inventory record that pi updates; the ICPhysInv modify
            // right is checked first.
            ICLists.IC_UpdatePhysInv(lTag, pi);
        }

        //----------------------------------------------------------------------------------
        // Procedure   : UpdateVendorCost
        // Description : Changes the vendor cost of an item
        // Parameters  : lngItemID, lngVendorID, curCost
        // Returns     : None
        //----------------------------------------------------------------------------------
        public void UpdateVendorCost(int lngItemID, int lngVendorID, currency curCost)
        {
            // A vendor cost change counts as an item modification, so it is checked against the
            // ICItems modify right.
            Core.CheckRights("ICItems", Core.CO_RIGHTS_ENUM.CO_MODIFY);
            ICLibrary.IC_UpdateVendorCost(lngItemID, lngVendorID, curCost);
        }

        //----------------------------------------------------------------------------------
        // Procedure   : GetItemBinDefaultByWarehouse
        // Parameters  : lItemID, lWarehouseID
        // Returns     : default BinID
        //----------------------------------------------------------------------------------
        public int GetItemBinDefaultByWarehouse(int lItemID, int lWarehouseID)
        {
            // Passes straight through to ICLibrary with no rights check and returns its bin ID.
            return (ICLibrary.IC_GetItemBinDefaultByWarehouse(lItemID, lWarehouseID));
        }

        //ISSUE 2607, 2608 - Clones of FindItemDefaultBinID that allow you to pass in the Stock Type you want to use
        public int FindItemDefaultBinID(
            string strTranType,
            int lngItemID,
            ref int lWarehouseID,
            ref int lStockTypeID)
        {

            // An unset stock type is replaced with the normal type, and because lStockTypeID is a
            // ref parameter the caller's variable is changed to that value as well.
            if (lStockTypeID == Basic.IDNull)
            {
                lStockTypeID = (int)ICLibrary.IC_STOCK_TYPES.IC_Normal_Type;
            }
            // The bin lookup itself happens in FindItemDefaultBinIDBase, which only searches when
            // a warehouse is given.
            return FindItemDefaultBinIDBase(lStockTypeID, strTranType, lngItemID, ref lWarehouseID);
        }
        /// <summary>
        /// Leaves the stock type unset so that the four-argument overload switches it to the normal
        /// type.
        /// </summary>
        public int FindItemDefaultBinID(
            string strTranType,
            int lngItemID,
            ref int lWarehouseID)
        {
            int lStockTypeID = Basic.IDNull;
            return FindItemDefaultBinID(strTranType, lngItemID, ref lWarehouseID, ref lStockTypeID);
        }
        /// <summary>
        /// With no warehouse this overload ends in FindItemDefaultBinIDBase's skip path. For
        /// example, FindItemDefaultBinID("SOF", 5) passes an IDNull warehouse, no lookup runs, and
        /// the result is Basic.IDNull.
        /// </summary>
        public int FindItemDefaultBinID(
            string strTranType,
            int lngItemID)
        {
            int lStockTypeID = Basic.IDNull;
            int lWarehouseID = Basic.IDNull;
            return FindItemDefaultBinID(strTranType, lngItemID, ref lWarehouseID, ref lStockTypeID);
        }
        /// <summary>
        /// Unlike FindItemDefaultBinID, this overload does not replace an IDNull stock type with
        /// the normal one; the stock type and the stocking code reach the base lookup exactly as
        /// given.
        /// </summary>
        public int FindItemDefaultBinID_ByStockType(
            int lStockTypeID,
            string strTranType,
            int lngItemID,
            ref int lWarehouseID,
            int lStockingCodeID)
        {
            return FindItemDefaultBinIDBase(lStockTypeID, strTranType, lngItemID, ref lWarehouseID, lStockingCodeID);
        }
        public int FindItemDefaultBinID_ByStockType(
            int lStockTypeID,
            string strTranType,
            int lngItemID,
            ref int lWarehouseID)
        {
            // Leaves the stocking code unset, so the lookup does not force the warehouse's
            // special-order or drop-ship bin.
            return FindItemDefaultBinID_ByStockType(lStockTypeID, strTranType, lngItemID, ref lWarehouseID, Basic.IDNull);
        }
        public int FindItemDefaultBinID_ByStockType(
            int lStockTypeID,
            string strTranType,
            int lngItemID)
        {
            int lWarehouseID = Basic.IDNull;
            // With a local IDNull warehouse, the call below always returns Basic.IDNull, because
            // FindItemDefaultBinIDBase searches only when a warehouse is given.
            return FindItemDefaultBinID_ByStockType(lStockTypeID, strTranType, lngItemID, ref lWarehouseID, Basic.IDNull);
        }

        private int FindItemDefaultBinIDBase(int lStockTypeID,
            string strTranType,
            int lngItemID,
            ref int lWarehouseID,
            int lStockingCodeID)
        {
            // The result stays Basic.IDNull unless a warehouse was supplied and a detail bin was
            // found for it.
            int lngBinID = Basic.IDNull;

            CoICDetailBin oCoICDetailBin = null;
            if (lWarehouseID != Basic.IDNull)
            {
                int lBranchID = Basic.IDNull;
                // A fresh IDNull branch is used, and bRequireBin is true, so
                // FindItemDefaultBin_ByStockType returns null rather than an empty detail bin when
                // it can't settle on a bin. Because the warehouse is already set, the base lookup
                // does not replace lWarehouseID.
                oCoICDetailBin = FindItemDefaultBin_ByStockType(lStockTypeID, strTranType, lngItemID, ref lWarehouseID, ref lBranchID, true, lStockingCodeID);
            }
            else
            {
                oCoICDetailBin = null;
            }

            if (oCoICDetailBin != null)
            {
                // Only the bin ID is taken from the detail bin; the stocking code and warehouse it
                // also carries are dropped.
                lngBinID = oCoICDetailBin.BinID;
                oCoICDetailBin = null;
            }

            return lngBinID;
        }
        private int FindItemDefaultBinIDBase(int lStockTypeID,
            string strTranType,
            int lngItemID,
            ref int lWarehouseID)
        {
            // Forwards with an unset stocking code.
            return FindItemDefaultBinIDBase(lStockTypeID, strTranType, lngItemID, ref lWarehouseID, Basic.IDNull);
        }
        private int FindItemDefaultBinIDBase(int lStockTypeID,
            string strTranType,
            int lngItemID)
        {
            int lWarehouseID = Basic.IDNull;
            // A local IDNull warehouse means this overload always returns Basic.IDNull.
            return FindItemDefaultBinIDBase(lStockTypeID, strTranType, lngItemID, ref lWarehouseID, Basic.IDNull);
        }


        /// <summary>
        /// Finds the default bin of the item for the normal stock type.
        /// </summary>
        public CoICDetailBin FindItemDefaultBin(
            string strTranType,
            int lngItemID,
            ref int lWarehouseID,
            ref int lBranchID,
            bool bRequireBin)
        {
            // The branch matters only when lWarehouseID is unset: the base lookup then asks the
            // connection for the branch's default warehouse and writes that ID back into the
            // caller's lWarehouseID.
            return FindItemDefaultBinBase((int)ICLibrary.IC_STOCK_TYPES.IC_Normal_Type, strTranType, lngItemID, ref lWarehouseID, ref lBranchID, bRequireBin);
        }
        public CoICDetailBin FindItemDefaultBin(
            string strTranType,
            int lngItemID,
            ref int lWarehouseID,
            ref int lBranchID)
        {
            // Requires a bin, so the result is either a populated detail bin or null.
            return FindItemDefaultBin(strTranType, lngItemID, ref lWarehouseID, ref lBranchID, true);
        }
        public CoICDetailBin FindItemDefaultBin(
            string strTranType,
            int lngItemID,
            ref int lWarehouseID)
        {
            int lBranchID = Basic.IDNull;
            // With no branch, a missing warehouse falls back to whatever default warehouse
            // CoConnection returns for an IDNull branch.
            return FindItemDefaultBin(strTranType, lngItemID, ref lWarehouseID, ref lBranchID, true);
        }
        public CoICDetailBin FindItemDefaultBin(
            string strTranType,
            int lngItemID)
        {
            int lWarehouseID = Basic.IDNull;
            int lBranchID = Basic.IDNull;
            // Both warehouse and branch start unset, so the warehouse comes entirely from
            // CoConnection's default for an IDNull branch; if that is also unset, the result is
            // null.
            return FindItemDefaultBin(strTranType, lngItemID, ref lWarehouseID, ref lBranchID, true);
        }

        public CoICDetailBin FindItemDefaultBin_ByReturnCode(
           int lStockTypeID,
           string strTranType,
           int lngItemID,
           ref int lWarehouseID,
           ref int lBranchID,
           bool bRequireBin,
           int lReturnCodeID
           )
        {
            // When a return code is given, it can change both the stock type and the warehouse
            // before the normal default-bin search runs, and it stamps its ID on the resulting
            // bin.
            CoICDetailBin functionReturnValue = null;
            CoICReturnCode objReturnCode = null;
            CoICDetailBin objDetailBin = null;

            if (lReturnCodeID != Basic.IDNull)
            {
                objReturnCode = new CoICReturnCode();
                // The code's settings are loaded once and then override the arguments: a set
                // StockTypeID on the return code replaces lStockTypeID.
                objReturnCode.Load(lReturnCodeID);
                //override the StockTypeID
                if (objReturnCode != null)
                {
                    if (objReturnCode.StockTypeID != Basic.IDNull)
                    {
                        lStockTypeID = objReturnCode.StockTypeID;
                    }

                    if (lBranchID != Basic.IDNull)
                    {
                        // Inside this block lReturnCodeID is already known to be set, so whenever
                        // a branch is given the warehouse is recomputed from the return code for
                        // that branch, whether or not the caller passed a warehouse. The new value
                        // is written back through the ref parameter.
                        if (lWarehouseID == Basic.IDNull || lReturnCodeID != Basic.IDNull)
                        {
                            lWarehouseID = objReturnCode.GetWarehouseIDFromBranchID(lBranchID, lWarehouseID);
                        }
                    }
                }
            }

            // The search always runs without a stocking code and without deriving one from the
            // bin; when no return code is given it behaves exactly like
            // FindItemDefaultBin_ByStockType with no stocking code.
            objDetailBin = FindItemDefaultBinBase(lStockTypeID, strTranType, lngItemID, ref lWarehouseID, ref lBranchID, bRequireBin);
            if (objReturnCode != null && objDetailBin != null)
            {
                // The return code is recorded on the bin, and ReturnOverriddenCost is reset to
                // false, only when both a return code and a bin exist; a null result passes
                // through unchanged.
                objDetailBin.ReturnCodeID = objReturnCode.ReturnCodeID;
                objDetailBin.ReturnOverriddenCost = false;
            }
            functionReturnValue = objDetailBin;
            objReturnCode = null;
            return functionReturnValue;
        }
        public CoICDetailBin FindItemDefaultBin_ByReturnCode(
           int lStockTypeID,
           string strTranType,
           int lngItemID,
           ref int lWarehouseID,
           ref int lBranchID,
           bool bRequireBin
           )
        {
            // Passes no return code, so neither the stock type nor the warehouse is overridden.
            return FindItemDefaultBin_ByReturnCode(lStockTypeID, strTranType, lngItemID, ref lWarehouseID, ref lBranchID, bRequireBin, Basic.IDNull);
        }
        public CoICDetailBin FindItemDefaultBin_ByReturnCode(
           int lStockTypeID,
           string strTranType,
           int lngItemID,
           ref int lWarehouseID,
           ref int lBranchID
           )
        {
            // Also requires a bin, so a failed search returns null.
            return FindItemDefaultBin_ByReturnCode(lStockTypeID, strTranType, lngItemID, ref lWarehouseID, ref lBranchID, true, Basic.IDNull);
        }
        public CoICDetailBin FindItemDefaultBin_ByReturnCode(
           int lStockTypeID,
           string strTranType,
           int lngItemID,
           ref int lWarehouseID
           )
        {
            int lBranchID = Basic.IDNull;
            // A local IDNull branch means the return-code warehouse override could never apply
            // here, even if a code were given.
            return FindItemDefaultBin_ByReturnCode(lStockTypeID, strTranType, lngItemID, ref lWarehouseID, ref lBranchID, true, Basic.IDNull);
        }
        public CoICDetailBin FindItemDefaultBin_ByReturnCode(
           int lStockTypeID,
           string strTranType,
           int lngItemID
           )
        {
            int lWarehouseID = Basic.IDNull;
            int lBranchID = Basic.IDNull;
            // Warehouse and branch both start unset, so the warehouse comes from CoConnection's
            // default for no branch.
            return FindItemDefaultBin_ByReturnCode(lStockTypeID, strTranType, lngItemID, ref lWarehouseID, ref lBranchID, true, Basic.IDNull);
        }
        public CoICDetailBin FindItemDefaultBin_ByStockType(
            int lStockTypeID,
            string strTranType,
            int lngItemID,
            ref int lWarehouseID,
            ref int lBranchID,
            bool bRequireBin,
            int lStockingCodeID)
        {
            // Passes the stocking code to the base lookup but leaves bCheckStockingCodeID false,
            // so the bin chosen never changes the stocking code on the result.
            return FindItemDefaultBinBase(lStockTypeID, strTranType, lngItemID, ref lWarehouseID, ref lBranchID, bRequireBin, lStockingCodeID);
        }
        public CoICDetailBin FindItemDefaultBin_ByStockType(
            int lStockTypeID,
            string strTranType,
            int lngItemID,
            ref int lWarehouseID,
            ref int lBranchID,
            bool bRequireBin)
        {
            // Forwards with an unset stocking code.
            return FindItemDefaultBin_ByStockType(lStockTypeID, strTranType, lngItemID, ref lWarehouseID, ref lBranchID, bRequireBin, Basic.IDNull);
        }
        public CoICDetailBin FindItemDefaultBin_ByStockType(
            int lStockTypeID,
            string strTranType,
            int lngItemID,
            ref int lWarehouseID,
            ref int lBranchID)
        {
            // Requires a bin, so a failed search returns null.
            return FindItemDefaultBin_ByStockType(lStockTypeID, strTranType, lngItemID, ref lWarehouseID, ref lBranchID, true, Basic.IDNull);
        }
        public CoICDetailBin FindItemDefaultBin_ByStockType(
            int lStockTypeID,
            string strTranType,
            int lngItemID,
            ref int lWarehouseID)
        {
            int lBranchID = Basic.IDNull;
            // The local branch only affects the default-warehouse lookup when lWarehouseID is
            // unset.
            return FindItemDefaultBin_ByStockType(lStockTypeID, strTranType, lngItemID, ref lWarehouseID, ref lBranchID, true, Basic.IDNull);
        }
        public CoICDetailBin FindItemDefaultBin_ByStockType(
            int lStockTypeID,
            string strTranType,
            int lngItemID)
        {
            int lWarehouseID = Basic.IDNull;
            int lBranchID = Basic.IDNull;
            // Warehouse and branch both start unset, so a null result means no default warehouse
            // could be found or no bin qualified.
            return FindItemDefaultBin_ByStockType(lStockTypeID, strTranType, lngItemID, ref lWarehouseID, ref lBranchID, true, Basic.IDNull);
        }


        public CoICDetailBin FindItemDefaultBinAndStockingCode(int lStockTypeID, int lngItemID, int lngItemStockingCodeID, int lWarehouseID, int lWarehouseStockingCodeID, ref CoICItemWarehouse objItemWarehouse, bool bRequireBin)
        {
            int lStockingCodeID;
            // A stocking code given at warehouse level is used as it is; otherwise one is resolved
            // from the item-warehouse record and the item, which can clear the caller's
            // objItemWarehouse (see FindStockingCodeID).
            if (lWarehouseStockingCodeID == Basic.IDNull)
            {
                lStockingCodeID = FindStockingCodeID(lngItemID, lngItemStockingCodeID, lWarehouseID, ref objItemWarehouse);
            }
            else
            {
                lStockingCodeID = lWarehouseStockingCodeID;
            }

            // binId starts as IDNull and is passed in the base's branch position, so a missing
            // warehouse falls back to CoConnection's default for an IDNull branch. lWarehouseID is
            // a value parameter here, so that fallback never reaches the caller.
            int binId = Basic.IDNull;

            // The transaction type is fixed at "SOF", and bCheckStockingCodeID is true, so when
            // the resolved code is ICSTOCK_STANDARD (1) or lower, the bin that is found decides
            // whether the result is marked special order, drop ship or standard.
            return FindItemDefaultBinBase(lStockTypeID, "SOF", lngItemID, ref lWarehouseID, ref binId, bRequireBin, lStockingCodeID, true);
        }
        public CoICDetailBin FindItemDefaultBinAndStockingCode(int lStockTypeID, int lngItemID, int lngItemStockingCodeID, int lWarehouseID, int lWarehouseStockingCodeID, ref CoICItemWarehouse objItemWarehouse)
        {
            return FindItemDefaultBinAndStockingCode(lStockTypeID, lngItemID, lngItemStockingCodeID, lWarehouseID, lWarehouseStockingCodeID, ref objItemWarehouse, true);
        }

        public int FindStockingCodeID(int lngItemID, int lngItemStockingCodeID, int lWarehouseID,
            ref CoICItemWarehouse objItemWarehouse, int lBinID)
        {
            DG.DB.Results objResults = null;

            // Stocking codes are resolved in this order: the bin's role in the warehouse (only
            // when a bin is given), then the item-warehouse record, then the passed item code,
            // then the ICItems row, and finally ICSTOCK_STANDARD.
            int lStockingCodeID = Basic.IDNull;
            if (lBinID != Basic.IDNull)
            {
                if (Connection.GetResults("SELECT SpecialOrderBinID, DropShipBinID, WarehouseTypeID FROM ICWarehouses WHERE WarehouseID = " + lWarehouseID, out objResults))
                {
                    // A bin equal to the warehouse's SpecialOrderBinID gives special order. A bin
                    // equal to its DropShipBinID, or any bin in a warehouse whose type is
                    // IC_DUMMY_TYPE, gives drop ship; any other bin falls through to the item
                    // checks below.
                    if (lBinID == objResults.NZFieldValueInt("SpecialOrderBinID"))
                    {
                        lStockingCodeID = (int)IC_STOCKING_CODE.ICSTOCK_NEW_SPECIAL_ORDER;
                    }
                    else if (lBinID == objResults.NZFieldValueInt("DropShipBinID") || objResults.FieldValueInt("WarehouseTypeID") == (int)ICLibrary.IC_WAREHOUSE_TYPE.IC_DUMMY_TYPE)
                    {
                        lStockingCodeID = (int)IC_STOCKING_CODE.ICSTOCK_NEW_DROP_SHIP;
                    }
                }
                // Results are closed even when GetResults returned false, because CloseResults is
                // called outside the if.
                Connection.CloseResults(objResults);
            }

            if (lStockingCodeID == Basic.IDNull)
            {
                // A passed item-warehouse record is reused only if it belongs to the same
                // warehouse; otherwise it is dropped and reloaded, so a caller can save a database
                // read by passing the record it already holds.
                if (objItemWarehouse != null && objItemWarehouse.WarehouseID != lWarehouseID)
                {
                    objItemWarehouse = null;
                }
                if (objItemWarehouse == null)
                {
                    objItemWarehouse = new CoICItemWarehouse();
                    // Loaded by item and warehouse IDs, with no existing result set.
                    objItemWarehouse.Load((DG.DB.Results)null, lngItemID, lWarehouseID);
                }

                lStockingCodeID = objItemWarehouse.StockingCodeID;
                if (lStockingCodeID == Basic.IDNull)
                {
                    // The passed item-level code counts only when the item-warehouse record has
                    // none. For example, with an IDNull warehouse code and lngItemStockingCodeID
                    // 2, the result is ICSTOCK_NEW_SPECIAL_ORDER; with both unset, StockingCodeID
                    // is read from the ICItems row.
                    if (lngItemStockingCodeID != Basic.IDNull)
                    {
                        lStockingCodeID = lngItemStockingCodeID;
                    }
                    else if (lngItemStockingCodeID == Basic.IDNull)
                    {
                        lStockingCodeID = Connection.GetSingleDBValueNZInt("StockingCodeID", "ICItems", "ItemID = " + lngItemID);
                    }
                }

                if (lStockingCodeID == Basic.IDNull)
                {
                    // When nothing else yields a code, the result is ICSTOCK_STANDARD.
                    lStockingCodeID = (int)IC_STOCKING_CODE.ICSTOCK_STANDARD;
                }

                // objItemWarehouse is a ref parameter, so this clears the caller's variable
                // whenever the item path runs; a caller that wants to keep the record must hold
                // its own copy.
                objItemWarehouse = null;
            }

            return lStockingCodeID;
        }
        public int FindStockingCodeID(int lngItemID, int lngItemStockingCodeID, int lWarehouseID,
            ref CoICItemWarehouse objItemWarehouse)
        {
            // Passes no bin, so the warehouse-bin checks are skipped and the item-based steps
            // decide the code.
            return FindStockingCodeID(lngItemID, lngItemStockingCodeID, lWarehouseID, ref objItemWarehouse, Basic.IDNull);
        }

        /// <summary>
        /// This method has been made private until it can be checked out more
        /// thoroughly.
        /// </summary>
        private CoICDetailBin FindItemDefaultBinBase(
           int lStockTypeID,
           string strTranType,
           int lngItemID,
           ref int lWarehouseID,
           ref int lBranchID,
           bool bRequireBin,
           int lStockingCodeID,
           bool bCheckStockingCodeID)
        {
            CoICDetailBin functionReturnValue = null;
            string strSQL = string.Empty;
            DG.DB.Results objResults = null;
            var objDetailBin = new CoICDetailBin();
            CoICWarehouse objWarehouse = null;

            // A missing warehouse is replaced with the branch's default, and because lWarehouseID
            // is a ref parameter the caller's variable receives it.
            if (lWarehouseID == Basic.IDNull)
            {
                lWarehouseID = CoConnection.Instance.GetDefaultWarehouseID(lBranchID);
            }

            if (lWarehouseID == Basic.IDNull)
            {
                // With no warehouse even after the branch fallback, the method returns null at
                // once, whatever bRequireBin says.
                return functionReturnValue;
            }

            if (objWarehouse == null)
            {
                objWarehouse = new CoICWarehouse();
                // objWarehouse is always null at this point, so the warehouse is loaded on every
                // call; Load_BinDefaultMode supplies the per-type default bins and the
                // special-order and drop-ship bins read below.
                objWarehouse.Load_BinDefaultMode(lWarehouseID);
            }

            // Issue 13695: For ICSTOCK_NEW_SPECIAL_ORDER and ICSTOCK_NEW_DROP_SHIP check
            // to see if we were supplied an associated value for lStockingCodeID.  If do,
            // use that value to determien WHEHER not not the bin being passed in is the
            // new bin being assigned by effect of adding CreatedBy Item records:
            if (lStockingCodeID != Basic.IDNull)
            {
                // A supplied stocking code is copied onto the result. For the special-order and
                // drop-ship codes it also fixes the bin to the warehouse's dedicated bin, which
                // skips the normal-type search below unless that warehouse bin is unset.
                objDetailBin.StockingCodeID = lStockingCodeID;
                objDetailBin.StockingCode = CoDBUtilities.GetStockingCode(lStockingCodeID);
                if (lStockingCodeID == (int)IC_STOCKING_CODE.ICSTOCK_NEW_SPECIAL_ORDER)
                {
                    objDetailBin.BinID = objWarehouse.SpecialOrderBinID;
                }
                else if (lStockingCodeID == (int)IC_STOCKING_CODE.ICSTOCK_NEW_DROP_SHIP)
                {
                    objDetailBin.BinID = objWarehouse.DropShipBinID;
                }
            }

            // The item and transaction-type search applies only to the normal stock type; other
            // stock types go directly to their own default bins.
            if ((lStockTypeID == (int)ICLibrary.IC_STOCK_TYPES.IC_Normal_Type) && objDetailBin.BinID == Basic.IDNull)
            {
                if (lWarehouseID != Basic.IDNull)
                {
                    // A per-item default for this transaction type and warehouse takes precedence
                    // over any warehouse-wide default.
                    strSQL = "SELECT WarehouseID, BinID FROM ICItemBinDefaults WHERE TranType = " + Basic.SQLQuotedString(strTranType) + " AND ItemID = " + lngItemID + " AND WarehouseID = " + lWarehouseID;
                    if (Connection.GetResults(strSQL, out objResults))
                    {
                        objDetailBin.WarehouseID = objResults.FieldValueInt("WarehouseID");
                        objDetailBin.BinID = objResults.FieldValueInt("BinID");
                    }
                    // Closed outside the if, so the results are released whether or not a row was
                    // found.
                    Connection.CloseResults(objResults);
                }

                if (objDetailBin.BinID == Basic.IDNull)
                {
                    // Each transaction type maps to one warehouse default bin. "ICTD" deliberately
                    // leaves the bin unset so the standard bin is used. Any other string throws
                    // ApplicationException, and that throw happens only on this normal-type path
                    // when no item default exists.
                    switch (strTranType)
                    {
                        case "ICI":
                            objDetailBin.BinID = objWarehouse.DefaultDecreaseBinID;
                            break;
                        case "ICR":
                            objDetailBin.BinID = objWarehouse.DefaultIncreaseBinID;
                            break;
                        case "ICAD":
                            objDetailBin.BinID = objWarehouse.DefaultPostAssemblyBinID;
                            break;
                        case "ICAS":
                            objDetailBin.BinID = objWarehouse.DefaultPreAssemblyBinID;
                            break;
                        case "POR":
                            objDetailBin.BinID = objWarehouse.DefaultReceivingBinID;
                            break;
                        case "SOF":
                            objDetailBin.BinID = objWarehouse.DefaultFulFillmentBinID;
                            break;
                        case "ICTS":
                            objDetailBin.BinID = objWarehouse.DefaultTransferBinID;
                            break;
                        case "ICTD":
                            break;
                        default:
                            throw new System.ApplicationException("System Error:  Unexpected TransType in FindItemDefaultBinBase.");
                    }

                    if (objDetailBin.BinID == Basic.IDNull)
                    {
                        // For example, "POR" with no item default and an unset
                        // DefaultReceivingBinID ends up on DefaultStandardBinID.
                        objDetailBin.BinID = objWarehouse.DefaultStandardBinID;
                    }
                }
            }

            if (objDetailBin.BinID == Basic.IDNull)
            {
                // Only the defective and unavailable stock types have their own warehouse default
                // bins; any other stock type with no bin yet goes to the protected-bin count
                // below.
                switch (lStockTypeID)
                {
                    case (int)ICLibrary.IC_STOCK_TYPES.IC_Defective_Type:
                        objDetailBin.BinID = objWarehouse.DefaultDefectiveBinID;
                        break;
                    case (int)ICLibrary.IC_STOCK_TYPES.IC_Unavailable_Type:
                        objDetailBin.BinID = objWarehouse.DefaultUnavailableBinID;
                        break;
                }
            }

            if (objDetailBin.BinID == Basic.IDNull)
            {
                // Use the only active bin with protection flag equal to 1.
                int iCount = Connection.GetSingleDBValueNZInt("COUNT(*)", "ICBins",
                      "Active = 1 AND ProtectionFlag = 1 AND WarehouseID = " + lWarehouseID +
                      " AND StockTypeID = " + lStockTypeID);
                if (iCount == 1)
                {
                    objDetailBin.BinID = Connection.GetSingleDBValueInt("BinID", "ICBins",
                          "Active = 1 AND ProtectionFlag = 1 AND WarehouseID = " + lWarehouseID +
                          " AND StockTypeID = " + lStockTypeID);
                    objDetailBin.WarehouseID = lWarehouseID;
                }
                else if (iCount == 0)
                {
                    throw new DG.Exceptions.InformationalException("The given warehouse has no bins (" + objWarehouse.Warehouse + ").  You must set up a bin in order to use this warehouse.");
                }
            }

            if (objDetailBin.BinID != Basic.IDNull)
            {
                // Whatever path found the bin, the result is tied to the warehouse that was
                // searched.
                objDetailBin.WarehouseID = lWarehouseID;

                // We're using a default bin.  See if we'll use that bin to default
                // the stocking code for this transaction.
                if (bCheckStockingCodeID)
                {
                    // Codes of ICSTOCK_STANDARD (1) or lower are replaced based on the bin that
                    // was found. For example, a standard code with a bin equal to DropShipBinID
                    // becomes ICSTOCK_NEW_DROP_SHIP; a special-order or drop-ship code passed in
                    // is kept.
                    if (objDetailBin.StockingCodeID <= 1)
                    {  // Standard stocking code, because not passed-in, so must have been inherited from item record.
                        if (objDetailBin.BinID == objWarehouse.SpecialOrderBinID)
                        {
                            objDetailBin.StockingCodeID = (int)IC_STOCKING_CODE.ICSTOCK_NEW_SPECIAL_ORDER;
                        }
                        else if (objDetailBin.BinID == objWarehouse.DropShipBinID)
                        {
                            objDetailBin.StockingCodeID = (int)IC_STOCKING_CODE.ICSTOCK_NEW_DROP_SHIP;
                        }
                        else
                        {
                            objDetailBin.StockingCodeID = (int)IC_STOCKING_CODE.ICSTOCK_STANDARD;
                        }
                        objDetailBin.StockingCode = CoDBUtilities.GetStockingCode(objDetailBin.StockingCodeID);
                    }
                }
            }
            objWarehouse = null;

            if (objDetailBin.BinID != Basic.IDNull)
            {
                // A found bin is populated and returned. When no bin is found and bRequireBin is
                // false, a shell with only warehouse and stock type is returned, with StockTypeID
                // assigned after Populate; otherwise the result is null.
                objDetailBin.Populate();
                functionReturnValue = objDetailBin;
            }
            else if (bRequireBin == false)
            {
                // With bRequireBin false but an IDNull stock type, no shell is built and the
                // result is still null.
                if (lStockTypeID != Basic.IDNull)
                {
                    objDetailBin.WarehouseID = lWarehouseID;
                    objDetailBin.Populate();
                    objDetailBin.StockTypeID = lStockTypeID;
                    functionReturnValue = objDetailBin;
                }
            }

            // ItemID is set after the result is chosen, but functionReturnValue refers to the same
            // object, so the returned bin carries the item ID too.
            objDetailBin.ItemID = lngItemID;
            return functionReturnValue;
        }
        private CoICDetailBin FindItemDefaultBinBase(
           int lStockTypeID,
           string strTranType,
           int lngItemID,
           ref int lWarehouseID,
           ref int lBranchID,
           bool bRequireBin,
           int lStockingCodeID)
        {
            // Public callers that pass a stocking code get it applied, but not derived from the
            // bin: the check flag is false here.
            return FindItemDefaultBinBase(lStockTypeID, strTranType, lngItemID, ref lWarehouseID, ref lBranchID, bRequireBin, lStockingCodeID, false);
        }
        private CoICDetailBin FindItemDefaultBinBase(
           int lStockTypeID,
           string strTranType,
           int lngItemID,
           ref int lWarehouseID,
           ref int lBranchID,
           bool bRequireBin)
        {
            // Forwards with no stocking code and no derivation.
            return FindItemDefaultBinBase(lStockTypeID, strTranType, lngItemID, ref lWarehouseID,
                       ref lBranchID, bRequireBin, Basic.IDNull, false);
        }
        private CoICDetailBin FindItemDefaultBinBase(
           int lStockTypeID,
           string strTranType,
           int lngItemID,
           ref int lWarehouseID,
           ref int lBranchID)
        {

            // The default requires a bin, so the result is a populated bin or null.
            return FindItemDefaultBinBase(lStockTypeID, strTranType, lngItemID, ref lWarehouseID,
                      ref lBranchID, true, Basic.IDNull, false);
        }
        private CoICDetailBin FindItemDefaultBinBase(
           int lStockTypeID,
           string strTranType,
           int lngItemID,
           ref int lWarehouseID)
        {
            int lBranchID = Basic.IDNull;
            // A local IDNull branch limits the warehouse fallback to CoConnection's default for no
            // branch.
            return FindItemDefaultBinBase(lStockTypeID, strTranType, lngItemID, ref lWarehouseID,
                       ref lBranchID, true, Basic.IDNull, false);
        }
        private CoICDetailBin FindItemDefaultBinBase(
           int lStockTypeID,
           string strTranType,
           int lngItemID)
        {
            int lWarehouseID = Basic.IDNull;
            int lBranchID = Basic.IDNull;
            // Warehouse and branch both start unset, so the search depends entirely on the
            // connection's default warehouse.
            return FindItemDefaultBinBase(lStockTypeID, strTranType, lngItemID, ref lWarehouseID,
                       ref lBranchID, true, Basic.IDNull, false);
        }
        //21677 - Checks that the warehouse has a protected active bin for the stock type.
        public bool DoesWarehouseHaveAnyActiveBinsForStockTypeID(int iWarehouseID, int iStockTypeID, string sWarehouse)
        {
            // Runs the same protected-bin count as the last step of FindItemDefaultBinBase. It
            // never returns false: it returns true or throws InformationalException naming
            // sWarehouse.
            int iCount = Connection.GetSingleDBValueNZInt("COUNT(*)", "ICBins",
                      "Active = 1 AND ProtectionFlag = 1 AND WarehouseID = " + iWarehouseID +
                      " AND StockTypeID = " + iStockTypeID);
            if (iCount == 0)
            {
                throw new DG.Exceptions.InformationalException("The given warehouse has no bins (" + sWarehouse + ").  You must set up a bin in order to use this warehouse.");
            }

            return true;
        }
        // ISSUE 14391 - Centralized method for retrieving a single Sales Code.
        public CoICSalesCode RetrieveSalesCode(int SalesCodeID)
        {
            CoICSalesCode objSalesCode = null;
            DG.DB.Results objResults = null;
            string strSQL = string.Empty;

            // The select right on ICSalesCodes is checked before the query runs.
            Core.CheckRights("ICSalesCodes", Core.CO_RIGHTS_ENUM.CO_SELECT);

            // The inner join to GLAccounts adds the sales account's protection type as
            // SalesGLIDProtectionTypeID. A sales code whose SalesGLID matches no account yields no
            // row, and the method then returns null.
            strSQL = "SELECT sc.*, a.AcctProtectionTypeID [SalesGLIDProtectionTypeID]" +
                     " FROM ICSalesCodes sc INNER JOIN GLAccounts a ON a.AccountID = sc.SalesGLID" +
                     " WHERE sc.SalesCodeID = " + SalesCodeID;
            if (Connection.GetResults(strSQL, out objResults))
            {
                objSalesCode = new CoICSalesCode();
                objSalesCode.Load(objResults);
            }

            // Closed on both outcomes; the caller gets null when no row came back.
            Connection.CloseResults(objResults);

            return objSalesCode;
        }

        // ISSUE 14391 - Centralized method for retrieving a single Service Code.
        public CoICServiceCode RetrieveServiceCode(int ServiceCodeID)
        {
            CoICServiceCode objServicedCode = null;
            DG.DB.Results objResults = null;
            string strSQL = string.Empty;

            Core.CheckRights("ICServiceCodes", Core.CO_RIGHTS_ENUM.CO_SELECT);

            // Reads every column for one service code; the method returns null when no row
            // matches.
            strSQL = "SELECT * FROM ICServiceCodes WHERE ServiceCodeID = " + ServiceCodeID;
            if (Connection.GetResults(strSQL, out objResults))
            {
                objServicedCode = new CoICServiceCode();
                objServicedCode.Load(objResults);
            }

            Connection.CloseResults(objResults);

            return objServicedCode;
        }

        // ISSUE 14391 - Centralized method for retrieving a single Inventory Code.
        public CoICInventoryCode RetrieveInventoryCode(int InventoryCodeID)
        {
            CoICInventoryCode objInventoryCode = null;
            DG.DB.Results objResults = null;
            string strSQL = string.Empty;

            Core.CheckRights("ICInventoryCodes", Core.CO_RIGHTS_ENUM.CO_SELECT);

            // Same pattern as RetrieveServiceCode, checked against the ICInventoryCodes select
            // right.
            strSQL = "SELECT * FROM ICInventoryCodes WHERE InventoryCodeID = " + InventoryCodeID;
            if (Connection.GetResults(strSQL, out objResults))
            {
                objInventoryCode = new CoICInventoryCode();
                objInventoryCode.Load(objResults);
            }

            Connection.CloseResults(objResults);

            return objInventoryCode;
        }

        // ISSUE 14391 - Centralized method for calling IC_GetInventorySerialized stored procedure
        public CoICInventorySerialized RetrieveInventorySerialized(int lItemID, string strSerialNum, bool bInstock)
        {
            CoICInventorySerialized functionReturnValue = null;
            DG.DB.Results objResults = null;
            Command cmd = null;

            Core.CheckRights("ICItems", Core.CO_RIGHTS_ENUM.CO_SELECT);

            cmd = new Command();

            // The stored procedure is declared with three parameters, matching the three added
            // below; the serial number parameter is sized at 30 characters.
            cmd.SetProcedure("IC_GetInventorySerialized", 3);

            cmd.AddInt("@vi_ItemID", lItemID);
            cmd.AddString("@vs_SerialNumber", strSerialNum, 30);
            cmd.AddBool("@vb_InStock", bInstock);

            // A result object is built only when the procedure returns a result set; otherwise the
            // method returns null.
            if (Connection.ExecuteCommandWithRs(cmd, out objResults))
            {
                functionReturnValue = new CoICInventorySerialized();
                functionReturnValue.Load(objResults);
            }

            Connection.CloseResults(objResults);
            cmd = null;

            return functionReturnValue;
        }

        // ISSUE 14391 - Centralized method for calling IC_GetInventorySerialized stored procedure
        //               when you don't pass InStock.  InStock defaults to true.
        public CoICInventorySerialized RetrieveInventorySerialized(int lItemID, string strSerialNum)
        {
            // Searches in-stock serials only.
            return RetrieveInventorySerialized(lItemID, strSerialNum, true);
        }

        // Issue 21325, 20875 - Centralize code to get SQL for limiting the allowed warehouses for views, parameter dlgs, etc
        // -- This function is basically replacing functions that were copied throughout all the QB2WCE/SOD2WCE/EIN2WCE/IC2IC dlls
        public string GetWarehouseConstraint(int lProtectionFlag, int lWarehouseCostingTypeFlag)
        {
            string strSQL = string.Empty;

            if (lProtectionFlag == 0)
            {
                // A zero flag is treated as "allow every warehouse type".
                lProtectionFlag = (int)ICLibrary.IC_WAREHOUSE_PROTECTION_FLAG.IC_Allow_All; //WH TYPES ALLOW ALL
            }

            // The fragment uses the aliases w, wt and, when a costing flag is given, wct, so the
            // caller's query must join those tables. The mask test keeps a row only when every bit
            // of wt.ProtectionFlag is also set in lProtectionFlag. For example, mask 5 passes type
            // flag 4 (5 & 4 = 4) but rejects type flag 2 (5 & 2 = 0).
            strSQL = " w.Active = 1 ";
            strSQL += " AND " + lProtectionFlag + " & wt.ProtectionFlag = wt.ProtectionFlag"; //WH TYPES ALLOW ALL

            if (lWarehouseCostingTypeFlag != 0)
            {
                // The costing clause is added only for a nonzero flag, and uses the same subset
                // test on wct.CostingFlag.
                strSQL += " AND " + lWarehouseCostingTypeFlag + " & wct.CostingFlag = wct.CostingFlag ";
            }

            return strSQL;
        }
        public string GetWarehouseConstraint(int lProtectionFlag)
        {  // added this overload for calls that don't use the optional 2nd parameter so we don't have to change them all...
            // A zero costing flag leaves the costing clause out.
            return (GetWarehouseConstraint(lProtectionFlag, 0));
        }

        // Issue 23157 - Centralize code to retrieve different types (based off bin protection flag) of Bins for Item Lot # 
        public string GetBinConstraint(int lStockTypeID, int lWarehouseProtectionFlag, int lBinProtectionFlag, int lWarehouseID, int lWarehouseCostingTypeFlag)
        {
            string strSQL = string.Empty;
            DG.DB.SQLString objSQLString = null;

            objSQLString = new DG.DB.SQLString();

            // using some defaults if they're not populated
            if (lWarehouseProtectionFlag == 0)
            {
                lWarehouseProtectionFlag = (int)ICLibrary.IC_WAREHOUSE_PROTECTION_FLAG.IC_Allow_All; //WH TYPES ALLOW ALL
            }
            if (lBinProtectionFlag == 0)
            {
                lBinProtectionFlag = (int)ICLibrary.IC_BIN_PROTECTION_FLAG.IC_Normal_Bin; // Normal Bin
            }

            objSQLString.Reset();
            // The bracketed names are placeholders that SQLString fills from the addInt calls. The
            // fragment expects aliases b, w and wt, plus st and wct when those clauses are added.
            objSQLString.Append(" b.Active = 1 AND w.Active = 1 AND [@lWarehouseProtectionFlag] & wt.ProtectionFlag = wt.ProtectionFlag AND [@lBinProtectionFlag] & b.ProtectionFlag = b.ProtectionFlag ");
            objSQLString.addInt("@lWarehouseProtectionFlag", lWarehouseProtectionFlag);
            objSQLString.addInt("@lBinProtectionFlag", lBinProtectionFlag);

            if (lStockTypeID != Basic.IDNull)
            {
                objSQLString.Append(" AND st.StockTypeID = [@lStockTypeID] ");
                objSQLString.addInt("@lStockTypeID", lStockTypeID);
            }

            // A specific warehouse takes precedence: the costing filter is applied only when no
            // warehouse is given and the costing flag is positive.
            if (lWarehouseID != Basic.IDNull)
            {
                objSQLString.Append(" AND w.WarehouseID = [@lWarehouseID] ");
                objSQLString.addInt("@lWarehouseID", lWarehouseID);
            }
            else if (lWarehouseCostingTypeFlag > 0)
            {
                objSQLString.Append(" AND [@WarehouseCostingTypeFlag] & wct.CostingFlag = wct.CostingFlag ");
                objSQLString.addInt("@WarehouseCostingTypeFlag", lWarehouseCostingTypeFlag);
            }

            // getSQLString returns the fragment with the added values in place of the
            // placeholders.
            strSQL = objSQLString.getSQLString();
            objSQLString = null;

            return strSQL;
        }
        public string GetBinConstraint(int lStockTypeID, int lWarehouseProtectionFlag, int lBinProtectionFlag, int lWarehouseID)
        {
            return (GetBinConstraint(lStockTypeID, lWarehouseProtectionFlag, lBinProtectionFlag, lWarehouseID, 0));
        }

        //Issue 23427 - Centralize code for building Serial Number Lot constraint
        public string GetSerialNumberConstraint(int lItemID, bool bReturn, int lStockTypeID, string strExcludedSerialNumbers,
            string strSerialNumberAllocationWhere, int lWarehouseID, int lBinID, int lWarehouseProtectionFlag, int lBinProtectionFlag, bool bShowAllocatedSerialNumbers = false)
        {
            string strSQL = string.Empty;
            var objSQLStr = new DG.DB.SQLString();

            objSQLStr.Reset();

            // The whole constraint is wrapped in one outer pair of parentheses, opened here and
            // closed at the end, so it can be combined with other clauses. An unset item ID leaves
            // the item test out.
            if (lItemID != Basic.IDNull)
            {
                objSQLStr.Append("(ics.ItemID = " + lItemID + " AND ");
            }
            else
            {
                objSQLStr.Append("(");
            }


            if (bReturn)
            {
                // Returns match Status 'X' only, with no stock-type, bin, warehouse or branch
                // filtering.
                objSQLStr.Append("(ics.Status = 'X') ");
            }
            else
            {
                objSQLStr.Append("(ics.Status = 'S') ");
                if (lStockTypeID != Basic.IDNull)
                {
                    objSQLStr.Append(" AND ics.StockTypeID = [@lStockTypeID]");
                    objSQLStr.addInt("@lStockTypeID", lStockTypeID);
                }
                // Non-returns need Status 'S' and a bin that passes the warehouse-type and bin
                // protection masks. The subquery's closing parenthesis is added by whichever of
                // the three branches below runs, so each branch has to close it.
                objSQLStr.Append(" AND ics.BinID IN (SELECT DISTINCT BinID FROM ICBins b "
                                 + " INNER JOIN ICWarehouses w ON w.WarehouseID = b.WarehouseID "
                                 + " INNER JOIN ICWarehouseTypes wt ON wt.WarehouseTypeID = w.WarehouseTypeID "
                                 + " WHERE ([@lWarehouseProtectionFlag] & wt.ProtectionFlag = wt.ProtectionFlag) "
                                 + "AND ([@lBinProtectionFlag] & b.ProtectionFlag = b.ProtectionFlag) ");

                if (Core.FilterByBranches)
                {
                    // When branch filtering is on, only bins in warehouses of the user's branches,
                    // or in warehouses shown in all branches, qualify.
                    objSQLStr.Append(" AND (w.BranchID IN " + Core.Cache.BranchIDList + " OR w.ShowInAllBranches = 1)");
                }

                // A specific bin takes precedence over a warehouse; with neither, the subquery is
                // closed with no location filter.
                if (lBinID != Basic.IDNull)
                {
                    objSQLStr.Append(" AND b.BinID = [@lBinID])");
                    objSQLStr.addInt("@lBinID", lBinID);
                }
                else if (lWarehouseID != Basic.IDNull)
                {
                    objSQLStr.Append(" AND w.WarehouseID = [@lWarehouseID])");
                    objSQLStr.addInt("@lWarehouseID", lWarehouseID);
                }
                else
                {
                    objSQLStr.Append(")");
                }

                // The mask values are added after the text that uses them; the order doesn't
                // matter because placeholders are filled by name in getSQLString.
                objSQLStr.addInt("@lWarehouseProtectionFlag", lWarehouseProtectionFlag);
                objSQLStr.addInt("@lBinProtectionFlag", lBinProtectionFlag);
            }

            // The excluded list is expected to be already quoted and comma-separated, as
            // GetSerialNumberToExcludeString produces, and is inserted as prepared text. A null
            // string here throws NullReferenceException because Length is read directly, so pass
            // "" for none.
            if (strExcludedSerialNumbers.Length > 0)
            {
                objSQLStr.Append(" AND ics.SerialNumber NOT IN ([@strExcludedSerialNumbers])");
                objSQLStr.addPreparedString("@strExcludedSerialNumbers", strExcludedSerialNumbers);
            }

            if (!bShowAllocatedSerialNumbers)
            {
                // Unless allocated serials are wanted, rows with SubStatus 'A' are dropped, except
                // those matched by the prepared allocation condition, which is appended directly
                // after "ics.".
                if (strSerialNumberAllocationWhere.Length > 0)
                {
                    objSQLStr.Append(" AND (ics.SubStatus <> 'A' OR ics.[@strSerialNumberAllocationWhere])");
                    objSQLStr.addPreparedString("@strSerialNumberAllocationWhere", strSerialNumberAllocationWhere);
                }
                else
                {
                    objSQLStr.Append(" AND (ics.SubStatus <> 'A')");
                }
            }

            // Closes the outer parenthesis opened at the start.
            objSQLStr.Append(")");

            strSQL = objSQLStr.getSQLString();

            objSQLStr = null;

            return strSQL;
        }

        public string GetSerialNumberConstraint(int lItemID, bool bReturn, int lStockTypeID, string strExcludedSerialNumbers,
            string strSerialNumberAllocationWhere, int lWarehouseID, int lBinID, int lWarehouseProtectionFlag)
        {
            // Uses the fixed bin protection mask 1 and hides allocated serials.
            return GetSerialNumberConstraint(lItemID, bReturn, lStockTypeID, strExcludedSerialNumbers,
                strSerialNumberAllocationWhere, lWarehouseID, lBinID, lWarehouseProtectionFlag, 1, false);
        }

        public string GetSerialNumberConstraint(int lItemID, bool bReturn, int lStockTypeID, string strExcludedSerialNumbers,
            string strSerialNumberAllocationWhere, int lWarehouseID, int lBinID)
        {
            // Fills in the fixed warehouse mask 63 and bin mask 1.
            return GetSerialNumberConstraint(lItemID, bReturn, lStockTypeID, strExcludedSerialNumbers,
                strSerialNumberAllocationWhere, lWarehouseID, lBinID, 63, 1, false);
        }

        public string GetSerialNumberConstraint(int lItemID, bool bReturn, int lStockTypeID, string strExcludedSerialNumbers,
            string strSerialNumberAllocationWhere, int lWarehouseID)
        {
            // With no bin, the subquery is limited by warehouse only, if one is given.
            return GetSerialNumberConstraint(lItemID, bReturn, lStockTypeID, strExcludedSerialNumbers,
                strSerialNumberAllocationWhere, lWarehouseID, Basic.IDNull, 63, 1, false);
        }

        public string GetSerialNumberConstraint(int lItemID, bool bReturn, int lStockTypeID, string strExcludedSerialNumbers,
            string strSerialNumberAllocationWhere)
        {
            // With neither bin nor warehouse, only the protection masks and branch filtering limit
            // the bins.
            return GetSerialNumberConstraint(lItemID, bReturn, lStockTypeID, strExcludedSerialNumbers,
                strSerialNumberAllocationWhere, Basic.IDNull, Basic.IDNull, 63, 1, false);
        }

        public string GetSerialNumberConstraint(int lItemID, bool bReturn, int lStockTypeID,
            string strExcludedSerialNumbers)
        {
            // Passes an empty allocation condition, so every SubStatus 'A' serial is excluded.
            return GetSerialNumberConstraint(lItemID, bReturn, lStockTypeID, strExcludedSerialNumbers, "", Basic.IDNull, Basic.IDNull, 63, 1, false);
        }

        // Issue 22285 - Shared method for clearing and populating barcode print list values
        public void AddItemToBarCodePrintList(int lItemID, int lQty, currency curPrice)
        {
            string strSQL = string.Empty;
            bool bTransactionStarted = false;

            try
            {
                // The rights check runs before BeginTrans, so a failed check leaves no transaction
                // open and the finally block has nothing to roll back.
                Core.CheckRights("ICBarCodes", Core.CO_RIGHTS_ENUM.CO_INSERT);
                Connection.BeginTrans("CoIC.AddItemToBarCodePrintList", ref bTransactionStarted);

                // Each unit of lQty becomes its own row, one per label; a zero or negative
                // quantity inserts nothing and commits an empty transaction.
                for (int i = 0; i < lQty; i++)
                {
                    strSQL = "INSERT INTO ICBarCodePrintList (ItemID, Price, CreatorID) VALUES (";
                    strSQL += lItemID + ",";
                    strSQL += curPrice + ",";
                    // Rows are stamped with the current application user, and
                    // ClearBarCodePrintList deletes by that same value, so users' lists stay
                    // separate.
                    strSQL += Basic.SQLQuotedString(Common.AppUserName) + ")";

                    Connection.Execute(strSQL);
                }

                // CommitTrans receives the flag by reference. The finally block rolls back only if
                // the flag is still true when the try block exits, for example when an insert
                // fails partway through.
                Connection.CommitTrans("CoIC.AddItemToBarCodePrintList", ref bTransactionStarted);
            }
            finally
            {
                if (bTransactionStarted) Connection.RollbackTrans("CoIC.AddItemToBarCodePrintList", bTransactionStarted);
            }
        }

        // Issue 22285 - Shared method for clearing and populating barcode print list values
        public void ClearBarCodePrintList()
        {
            string strSQL = string.Empty;
            bool bTransactionStarted = false;

            try
            {
                Core.CheckRights("ICBarCodes", Core.CO_RIGHTS_ENUM.CO_DELETE);
                Connection.BeginTrans("CoIC.ClearBarCodePrintList", ref bTransactionStarted);

                // Deletes only the current user's rows; other users' print lists are left in
                // place.
                strSQL = "DELETE FROM ICBarCodePrintList WHERE CreatorID = " + Basic.SQLQuotedString(Common.AppUserName);

                Connection.Execute(strSQL);
                Connection.CommitTrans("CoIC.ClearBarCodePrintList", ref bTransactionStarted);
            }
            finally
            {
                // Rolls back only while the transaction flag is still set after the delete or
                // commit.
                if (bTransactionStarted) Connection.RollbackTrans("CoIC.ClearBarCodePrintList", bTransactionStarted);
            }
        }

        /// <summary>
        ///  Gets the quantity on hand of an item in a particular bin.
        /// </summary>
        /// <param name="lngItemID">Item ID to use for Lookup.</param>
        /// <param name="lngWarehouseID">Warehouse ID to use for Lookup</param>
        /// <param name="lngBinID">Bin ID to use for Lookup</param>
        /// <returns>Total Quantity On Hand in particular Bin.</returns>
        public double GetOnHandQuantitybyBin(int lngItemID, int lngWarehouseID, int lngBinID)
        {
            // Sums every ICInventory quantity row for the item in that exact warehouse and bin,
            // across all other columns such as stock type.
            return Connection.GetSingleDBValueNZDouble("SUM(Quantity)", "ICInventory",
                                                       "ItemID = " + lngItemID +
                                                       " AND WarehouseID = " + lngWarehouseID +
                                                       " AND BinID = " + lngBinID);
        }

        // Issue 28217. This logic changed to get the two values off of ICItemWarehouses rather than
        //     trying to sum values off of SOAllocation, JCAllocation, etc.
        public void GetOnHandAndAvailableQuantitybyWarehouse(int lngItemID, int lngWarehouseID, ref double dblOnHandQty, ref double dblAvailableQty)
        {
            DG.DB.Results objResults = null;
            DG.DB.SQLString objSQLStr = new DG.DB.SQLString();

            // Both values come from the item-warehouse row rather than from summed transactions:
            // available is StandardQty - Allocated - TransferAllocated - PendingAllocated. For
            // example, 100 - 20 - 5 - 3 = 72.
            objSQLStr.Append("SELECT OnHandQty, StandardQty - Allocated - TransferAllocated - PendingAllocated [AvailableQty] ");
            objSQLStr.Append("FROM ICItemWarehouses ");
            objSQLStr.Append("WHERE ItemID = [@ItemID] AND WarehouseID = [@WarehouseID] ");

            objSQLStr.addInt("@ItemID", lngItemID);
            objSQLStr.addInt("@WarehouseID", lngWarehouseID);

            // When no row exists for the item and warehouse, the ref arguments are left as the
            // caller set them, so the caller should initialise them to a meaningful default.
            if (Connection.ExecuteSQLStringWithRs(objSQLStr, out objResults))
            {
                dblOnHandQty = objResults.FieldValueDouble("OnHandQty");
                dblAvailableQty = objResults.FieldValueDouble("AvailableQty");
            }

            Connection.CloseResults(objResults);

        }

        public double GetAvailableQuantitybyWarehouse(int lngItemID, int lngWarehouseID)
        {
            // Computes the same availability expression as
            // GetOnHandAndAvailableQuantitybyWarehouse, as a single value.
            return Connection.GetSingleDBValueNZDouble("StandardQty - Allocated - TransferAllocated - PendingAllocated", "ICItemWarehouses", "ItemID = " + lngItemID +
                                                       " AND WarehouseID = " + lngWarehouseID);
        }

        public double GetOnHandQuantitybyWarehouse(int lngItemID, int lngWarehouseID, int lngBinID, int lngStockTypeID)
        {
            double returnValue = 0.0;
            Command cmd = new Command();

            try
            {
                // Five parameters are declared; the output quantity comes first, and its value is
                // read back after execution.
                cmd.SetProcedure("IC_GetOnHandQtyByWarehouse", 5);
                cmd.AddDouble("@vd_Qty", 0, Command.ParameterDirection.pdOutput);
                cmd.AddID("@vi_ItemID", lngItemID);
                cmd.AddID("@vi_WarehouseID", lngWarehouseID);
                cmd.AddID("@vi_BinID", lngBinID);
                cmd.AddID("@vi_StockTypeID", lngStockTypeID);

                Connection.ExecuteCommand(cmd);

                returnValue = cmd.ParameterDouble("@vd_Qty");

                cmd = null;
            }
            catch (Exception ex)
            {
                cmd = null;
                // Any failure is rethrown through ReissuedException rather than returning a
                // partial value.
                throw Exceptions.Utils.ReissuedException(ex);
            }

            return returnValue;
        }

        public double GetOnHandQuantitybyWarehouse(int lngItemID, int lngWarehouseID, int lngBinID)
        {
            // Defaults the stock type to normal.
            return GetOnHandQuantitybyWarehouse(lngItemID, lngWarehouseID, lngBinID, (int)ICLibrary.IC_STOCK_TYPES.IC_Normal_Type);
        }

        public double GetOnHandQuantitybyWarehouse(int lngItemID, int lngWarehouseID)
        {
            // No bin is given, so the procedure receives an IDNull bin ID for the whole-warehouse
            // quantity.
            return GetOnHandQuantitybyWarehouse(lngItemID, lngWarehouseID, Basic.IDNull, (int)ICLibrary.IC_STOCK_TYPES.IC_Normal_Type);
        }

        public double GetOnHandQuantitybyWarehouse(int lngItemID)
        {
            // Both warehouse and bin are passed unset, together with the normal stock type.
            return GetOnHandQuantitybyWarehouse(lngItemID, Basic.IDNull, Basic.IDNull, (int)ICLibrary.IC_STOCK_TYPES.IC_Normal_Type);
        }

        public void einfoEnableItem(int lItemID, bool bEnable)
        {
            string strSQL = string.Empty;

            // Toggling web visibility is checked against the ICItems insert right, not the modify
            // right.
            Core.CheckRights("ICItems", Core.CO_RIGHTS_ENUM.CO_INSERT);

            strSQL = "UPDATE ICItems SET WebEnabled = ";

            // The flag is written as 1 or 0 into WebEnabled for the one item.
            if (bEnable)
                strSQL = strSQL + "1";
            else
                strSQL = strSQL + "0";

            strSQL = strSQL + " WHERE ItemID = " + lItemID;
            Connection.Execute(strSQL);
        }

        public string GetSerialNumberToExcludeString(object oParentObject1, int lItemID, int nDetailIndex)
        {
            // Get the string of serial numbers that should be excluded when searching SerialNumbersLot (Issue 21791)

            if (lItemID == Basic.IDNull) return "";
            // Builds the exclusion list for GetSerialNumberConstraint from the other detail lines
            // of the same parent document. An unset item ID returns "" at once, and so does any
            // parent type other than the four handled below.
            string strSerialNumberToExclude = "";
            var sb = new System.Text.StringBuilder();

            sb.Append(string.Empty);

            if (oParentObject1 is CoARInvoiceBase)
            {
                IBaseDetails colDetails = ((CoARInvoiceBase) oParentObject1).BaseDetails;
                for (int i = 0; i < colDetails.Count; i++)
                {
                    // Lines are skipped when they are the line being edited (nDetailIndex), belong
                    // to another item, have an empty serial, or hold the fixed literal compared
                    // here. For example, with details A and B for item 5 and C for item 7, index 0
                    // and item 5 give only the quoted B.
                    if (colDetails[i].SerialNumber != "?????????" && colDetails[i].SerialNumber.Length > 0 &&
                        i != nDetailIndex && lItemID == colDetails[i].ItemID)
                    {
                        sb.Append(Basic.SQLQuotedString(colDetails[i].SerialNumber) + ",");
                    }
                }
            }
            else if (oParentObject1 is CoSOShip)
            {
                // Shipments are handled the same way as invoices, through their own details
                // collection.
                CoSOShipDetails colDetails = ((CoSOShip) oParentObject1).Details;
                for (int i = 0; i < colDetails.Count; i++)
                {
                    if (colDetails[i].SerialNumber != "?????????" && colDetails[i].SerialNumber.Length > 0 &&
                        i != nDetailIndex && lItemID == colDetails[i].ItemID)
                    {
                        sb.Append(Basic.SQLQuotedString(colDetails[i].SerialNumber) + ",");
                    }
                }
            }
            else if (oParentObject1 is CoICJournal)
            {
                // Inventory journals use the same per-line filter.
                CoICJournalDetails colDetails = ((CoICJournal) oParentObject1).Details;
                for (int i = 0; i < colDetails.Count; i++)
                {
                    if (colDetails[i].SerialNumber != "?????????" && colDetails[i].SerialNumber.Length > 0 &&
                        i != nDetailIndex && lItemID == colDetails[i].ItemID)
                    {
                        sb.Append(Basic.SQLQuotedString(colDetails[i].SerialNumber) + ",");
                    }
                }
            }
            else if (oParentObject1 is CoICTransfer)
            {
                // Transfers use the same per-line filter.
                CoICTransferDetails colDetails = ((CoICTransfer) oParentObject1).Details;
                for (int i = 0; i < colDetails.Count; i++)
                {
                    if (colDetails[i].SerialNumber != "?????????" && colDetails[i].SerialNumber.Length > 0 &&
                        i != nDetailIndex && lItemID == colDetails[i].ItemID)
                    {
                        sb.Append(Basic.SQLQuotedString(colDetails[i].SerialNumber) + ",");
                    }
                }
            }

            strSerialNumberToExclude = sb.ToString();
            if (strSerialNumberToExclude.Length > 0)
            {
                // Every appended entry ends with a comma, so the last character is trimmed to
                // leave a plain comma-separated list; an empty list is left as "".
                strSerialNumberToExclude = strSerialNumberToExclude.Substring(0, strSerialNumberToExclude.Length - 1);
            }

            return strSerialNumberToExclude;
        }
        #endregion Factory methods

        /// <summary>ICBins.ProtectionFlag bits: standard storage bins, and bins kept out of use (shipped bins).</summary>
        public enum eProtectionFlag { pfStandardStorageBin = 1, pfProtectedNotUsable = 2 }
        /// <summary>ICBins.StockTypeID (as ICLibrary.IC_STOCK_TYPES).</summary>
        public enum eStockTypes { stDefective = 2 }
        /// <summary>ICWarehouses.WarehouseCostingTypeID.</summary>
        public enum eCostingTypes { ctAverageCost = 1 }
        /// <summary>StockingCodeID of ICItems, ICItemWarehouses and detail bins (ICStockingCodes).</summary>
        public enum IC_STOCKING_CODE { ICSTOCK_STANDARD = 1, ICSTOCK_NEW_SPECIAL_ORDER = 2, ICSTOCK_NEW_DROP_SHIP = 3 }
    }//end class
}//end namespace
