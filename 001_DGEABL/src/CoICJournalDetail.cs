/*
 * Holds one inventory journal line: item, quantity, cost, GL, department and branch ids, and its
 * bin distribution. Related objects are loaded lazily and cached: the item, its warehouse record,
 * the linked equipment and GL account protection. Each cache is dropped when the id it depends on
 * changes. The serialized entry type is set from the journal type code and adjusted by the sign of
 * the quantity when read. Bin data is summarized into a display string and a first-warehouse id on
 * first request. Assign and Clone copy the stored values and bins, but not the caches.
 */
using DG.Utils;
using System;
using System.Runtime.InteropServices;
using System.Text;
using DG.DB.Utils;
using DG.DB;
using DG.Exceptions;
using DG.Environment;
namespace DG.EA.BL
{
    [ProgId("CoICJournalDetail_NET.CoICJournalDetail")]
    public class CoICJournalDetail : ICoCollectable, IEHTrackingTransDetail, IClonableObject
    {
        #region "Variables"

        private const string ME_NAME = "CoICJournalDetail";

        #region members

        public string Item { get; set; } = string.Empty;
        public string ItemDesc { get; set; } = string.Empty;
        public bool Serialized { get; set; }
        string _sSerialNumber = string.Empty;
        public double Quantity { get; set; }
        public currency Cost { get; set; } = (currency)0;
        public int InventoryGLID { get; set; }
        public int InventoryDeptID { get; set; }
        public int AdjGLID { get; set; }
        public int AdjDeptID { get; set; }
        public int AdjBranchID { get; set; }
        public string AcctNumber { get; set; } = string.Empty;
        public string AcctName { get; set; } = string.Empty;
        public int GLID { get; set; }
        public int DeptID { get; set; }
        public string DeptNumber { get; set; } = string.Empty;
        public string DeptName { get; set; } = string.Empty;
        public int BranchID { get; set; }
        public string BranchNumber { get; set; } = string.Empty;
        public string BranchName { get; set; } = string.Empty;
        public int DivisionID { get; set; } = DB.Utils.Basic.IDNull;

        public int BalanceSheetGroupID { get; set; } = DB.Utils.Basic.IDNull;

        public int IntercompanyGLID { get; set; } = DB.Utils.Basic.IDNull;

        public int StockTypeID { get; set; }

        int _lngItemID = 0;

        public int PhysicalInventoryID { get; set; }
        public int AdjustmentCodeID { get; set; }
        public int EntryModeFlag { get; set; }
        public double SubComponentAdjustmentQuantity { get; set; }

        /// <summary>
        /// Loaded once on first read and shared by later reads of this line.
        /// </summary>
        public DG.DB.Utils.Core.CoGLAcctProtection AcctProtection_GLID
        {
            get
            {
                if ((object)_objAcctProtection_GLID == null)
                {
                    _objAcctProtection_GLID = new DG.DB.Utils.Core.CoGLAcctProtection();
                    _objAcctProtection_GLID.Load("ICJournalDetails", "GLID");
                }
                return _objAcctProtection_GLID;
            }
        }
        DG.DB.Utils.Core.CoGLAcctProtection _objAcctProtection_GLID;

        #endregion

        #region Daughters

        #region Equipment

        /// <summary>
        /// Cached linked equipment. It is dropped by ClearEquipment, which also runs when
        /// EquipmentID changes.
        /// </summary>
        CoSCEquipment _oSCEquipment = null;
        bool _bFirstEquipCalled = false;
        int _lSerializedEntryTypeID = 0;

        /// <summary> Get/Set the SerialNumber </summary>
        public string SerialNumber
        {
            get { return _sSerialNumber; }
            // Keeps an already loaded equipment object's serial number in step with the line.
            set
            {
                _sSerialNumber = value;
                if ((_oSCEquipment != null))
                {
                    _oSCEquipment.SerialNumber = value;
                }
            }
        }

        /// <summary>
        /// Gets the Serialized Entry Transaction Type ID,
        /// taking the sign of the quantity into account
        /// </summary>
        /// <returns>Type ID</returns>
        public int Serialized_EntryTypeID
        {
            get
            {
                if (this._lSerializedEntryTypeID == 54)
                {
                    return 54;
                }
                else if (this._lSerializedEntryTypeID == 52)
                {
                    if (Quantity < 0)
                        return 81;
                    else
                        return 52;
                }
                else
                {
                    if (this.Quantity < 0)
                        return 52;
                    else
                        return 81;
                }
            }
        }

        /// <summary>
        /// Gets the equipment.
        /// </summary>
        /// <param name="bPosting">if set to <c>true</c> [b posting].</param>
        /// <returns></returns>
        public CoSCEquipment get_Equipment(bool bPosting)
        {
            // A posting call sets the flag before the lookup. A later non-posting call never
            // clears it.
            if (bPosting)
            {
                _bFirstEquipCalled = true;
            }
            if ((_oSCEquipment == null))
            {
                // The lookup may change the flag, and that result is written back through the
                // property.
                bool tempBFirstEquipCalled = FirstEquipmentCalled;
                SCLibrary.SC_GetLinkedEquipment(ItemID, Serialized_EntryTypeID, ref tempBFirstEquipCalled, ref _oSCEquipment, this.SerialNumber, DB.Utils.Basic.IDNull, this._lEquipmentID);
                FirstEquipmentCalled = tempBFirstEquipCalled;
                // When a specific equipment id is set, the loaded equipment is told to obtain its
                // serial number id when it is saved.
                if (this._lEquipmentID != DB.Utils.Basic.IDNull)
                {
                    _oSCEquipment.GetSerialNumberIDOnSave = true;
                }
            }

            return _oSCEquipment;
        }

        /// <summary>
        /// Gets the SC equipment.
        /// </summary>
        /// <value></value>
        /// <remarks></remarks>
        public CoSCEquipment get_Equipment()
        {
            // Non-posting form, which leaves the first-call flag as it is.
            return get_Equipment(false);
        }

        int _lEquipmentID = 0;

        /// <summary> Get/Set the EquipmentID </summary>
        public int EquipmentID
        {
            get { return _lEquipmentID; }
            set
            {
                // Clearing first makes the next get_Equipment load equipment for the new id.
                ClearEquipment();
                _lEquipmentID = value;
            }
        }

        public bool FirstEquipmentCalled
        {
            get
            {
                bool retVal = false;
                retVal = _bFirstEquipCalled;
                return retVal;
            }

            set
            {
                _bFirstEquipCalled = value;
            }
        }

        #endregion /Equipment

        CoICItemWarehouse _oItemWarehouse = null;

        public int ItemID
        {
            get { return _lngItemID; }
            set
            {
                // Changing the id drops the cached item. Setting the same id keeps it.
                if (_lngItemID != value)
                {
                    _oItem = null;
                }
                _lngItemID = value;
            }
        }


        CoICItem _oItem = null;

        #region Read only

        public CoICItem Item_obj
        {
            get
            {
                if ((_oItem != null))
                {
                    // Also catches a stale cache when _lngItemID was set directly, as Assign does,
                    // without going through the ItemID setter.
                    if (_oItem.ItemID != this._lngItemID)
                    {
                        _oItem = null;
                    }
                }
                CoIC objICFactory = null;
                if ((_oItem == null))
                {
                    objICFactory = new CoIC();
                    _oItem = new CoICItem();

                    // With no positive item id this returns an empty CoICItem, not null.
                    if (this._lngItemID > 0)
                    {
                        _oItem = objICFactory.Items[_lngItemID];
                    }
                    objICFactory = null;
                }
                return _oItem;
            }
        }

        public CoICItem SetItem_obj
        {
            set
            {
                if (_oItem != null) { _oItem = null; }
                // An item for a different id is rejected, and the cache is left empty, so Item_obj
                // loads the right one later.
                if (value != null && value.ItemID == this._lngItemID) { _oItem = value; }
            }
        }


        /// <summary>
        /// Set only by the two getters below. Calling UpdateDateMembersFromBins directly refreshes
        /// the values without setting it.
        /// </summary>
        bool _bDateMembersFromBinsInited = false;
        int _lFirstWarehouseID = 0;

        /// <summary>
        /// Computed on first call only, so later bin changes are not seen until
        /// UpdateDateMembersFromBins runs again. Returns the first bin's warehouse when positive,
        /// otherwise the given default.
        /// </summary>
        public int get_DefaultDetailWarehouseID(int lDefaultWarehouseID)
        {
            if (!_bDateMembersFromBinsInited)
            {
                UpdateDateMembersFromBins();
                _bDateMembersFromBinsInited = true;
            }
            if (_lFirstWarehouseID > 0)
                return _lFirstWarehouseID;

            return lDefaultWarehouseID;
        }

        /// <summary>
        /// Caches one warehouse record at a time and replaces it when a different warehouse is
        /// asked for. With a non-positive item or warehouse id, the object is returned without
        /// loading.
        /// </summary>
        public CoICItemWarehouse get_ItemWarehouse_obj(int lngWarehouseID)
        {
            if (_oItemWarehouse != null)
            {
                if (_oItemWarehouse.WarehouseID != lngWarehouseID)
                {
                    _oItemWarehouse = null;
                }
            }
            if (_oItemWarehouse == null)
            {
                _oItemWarehouse = new CoICItemWarehouse();
                if (_lngItemID > 0 && lngWarehouseID > 0)
                    _oItemWarehouse.Load((Results)null, _lngItemID, lngWarehouseID);
            }

            return _oItemWarehouse;
        }

        string _strWarehousesAndBinsForGUI = string.Empty;
        /// <summary>
        /// Shares the one-time initialization with get_DefaultDetailWarehouseID.
        /// </summary>
        public string WarehousesAndBinsForGUI
        {
            get
            {
                if (!_bDateMembersFromBinsInited) { UpdateDateMembersFromBins(); _bDateMembersFromBinsInited = true; }
                return _strWarehousesAndBinsForGUI;
            }
        }

        #endregion /Read only

        // Bin References


        CoICDetailBins _cBins = new CoICDetailBins();

        public CoICDetailBins Bins
        {
            get { return _cBins; }
            set { _cBins = value; }
        }


        #endregion /Daughters

        #endregion

        #region "Misc. Members"

        /// <summary>
        /// Sets the type of the serialized entry.
        /// </summary>
        /// <param name="val">The val.</param>
        public void SetSerializedEntryTypeID(string val)
        {
            // Stores the code that Serialized_EntryTypeID later adjusts by sign. Unknown journal
            // types store -1.
            switch (val)
            {
                case "R":
                    _lSerializedEntryTypeID = 52;
                    break;
                case "I":
                    _lSerializedEntryTypeID = 81;
                    break;
                case "CA":
                    _lSerializedEntryTypeID = 54;
                    break;
                default:
                    _lSerializedEntryTypeID = -1;
                    break;
            }
        }

        // class Initialize
        public CoICJournalDetail()
        {
            FirstEquipmentCalled = false;
        }



        ~CoICJournalDetail()
        {
            _objAcctProtection_GLID = null;

            Bins = null;
            _oItemWarehouse = null;
            _oItem = null;
            ClearEquipment();
        }

        #endregion /End Misc. Members"

        #region "Public Interface"

        /// <summary>
        /// Resetting the flag as well makes the next get_Equipment behave as a first call.
        /// </summary>
        public void ClearEquipment()
        {
            if (!(this._oSCEquipment == null))
            {
                this._oSCEquipment.Clear();
            }
            this._oSCEquipment = null;
            FirstEquipmentCalled = false;
        }

        /// <summary>
        /// Valid requires a nonzero GL account, a non-blank serial number when the item is
        /// serialized, and at least one bin.
        /// </summary>
        public bool IsValid()
        {
            if (this.GLID != 0)
            {
                if ((!this.Serialized) || (this.SerialNumber.Trim() != ""))
                    return (this.Bins.Count >= 1);
            }
            return false;
        }

        /// <summary>
        /// Plain double sum of the bin quantities, with no rounding.
        /// </summary>
        public double SumBinTotalQty()
        {
            double dblRet = 0;

            for (int iBinIdx = 0; iBinIdx < this.Bins.Count; iBinIdx++)
            {
                dblRet = dblRet + this.Bins[iBinIdx].Quantity;
            }

            return dblRet;
        }


        /// <summary>
        /// Builds a "Warehouse-Bin" list joined by semicolons, skipping text already present. For
        /// example, bins A-1, A-2, A-1 give "A-1;A-2". Results longer than 200 characters are cut
        /// to 200 and "..." is appended.
        /// </summary>
        public void UpdateDateMembersFromBins(bool bUpdateQuantities)
        {
            //Collapse bins to update description fields
            StringBuilder strWarehousesAndBins = new StringBuilder();
            strWarehousesAndBins.Append(string.Empty);
            string strNextAdd = string.Empty;
            double dblTotalQtyFromBins = 0;
            // Reset so a line with no bins reports 0, which makes get_DefaultDetailWarehouseID
            // fall back to its default.
            _lFirstWarehouseID = 0;

            if ((this.Bins != null))
            {
                for (int iIdxBins = 0, loopTo = this.Bins.Count - 1; iIdxBins <= loopTo; iIdxBins++)
                {
                    dblTotalQtyFromBins += this.Bins[iIdxBins].Quantity;
                    strNextAdd = this.Bins[iIdxBins].Warehouse + "-" + this.Bins[iIdxBins].Bin;
                    if ((strWarehousesAndBins.ToString().IndexOf(strNextAdd) + 1) == 0)
                    {
                        strWarehousesAndBins.Append(strNextAdd + ";");
                    }
                    if (iIdxBins == 0)
                        _lFirstWarehouseID = this.Bins[iIdxBins].WarehouseID;
                }
            }

            // chop trailing semicolon
            if (strWarehousesAndBins.ToString().Length > 0)
            {
                //allow more characters for display in grid.
                if (strWarehousesAndBins.ToString().Length > 200)
                {
                    // The truncated form keeps any semicolon inside the first 200 characters.
                    strWarehousesAndBins = new StringBuilder(strWarehousesAndBins.ToString().Substring(0, Math.Min(strWarehousesAndBins.ToString().Length, 200)) + "...");
                }
                else
                {
                    // Removes the trailing semicolon added after the last entry.
                    strWarehousesAndBins = new StringBuilder(strWarehousesAndBins.ToString().Substring(0, strWarehousesAndBins.ToString().Length - 1));
                }
            }

            // When requested, the line quantity is overwritten with the bin total, making the line
            // agree with its bins.
            if (bUpdateQuantities)
                this.Quantity = dblTotalQtyFromBins;

            _strWarehousesAndBinsForGUI = strWarehousesAndBins.ToString();
        }
        public void UpdateDateMembersFromBins()
        {
            UpdateDateMembersFromBins(false);
        }

        /// <summary>
        /// Copies values through their backing fields where they exist. The serial number and item
        /// id therefore skip their setters, and this object's existing item and equipment caches
        /// are not cleared here.
        /// </summary>
        public void Assign(CoICJournalDetail oRVal)
        {
            #region Assign Detail

            _lngItemID = oRVal.ItemID;
            this.Item = oRVal.Item;
            this.ItemDesc = oRVal.ItemDesc;
            this.Serialized = oRVal.Serialized;
            this._sSerialNumber = oRVal.SerialNumber;
            this.Quantity = oRVal.Quantity;
            this.Cost = oRVal.Cost;
            this.InventoryGLID = oRVal.InventoryGLID;
            this.InventoryDeptID = oRVal.InventoryDeptID;
            this.AdjGLID = oRVal.AdjGLID;
            this.AdjDeptID = oRVal.AdjDeptID;
            this.AdjBranchID = oRVal.AdjBranchID;
            this.GLID = oRVal.GLID;
            this.AcctNumber = oRVal.AcctNumber;
            this.AcctName = oRVal.AcctName;
            this.DeptID = oRVal.DeptID;
            this.DeptNumber = oRVal.DeptNumber;
            this.DeptName = oRVal.DeptName;
            this.BranchID = oRVal.BranchID;
            this.BranchNumber = oRVal.BranchNumber;
            this.BranchName = oRVal.BranchName;
            this.DivisionID = oRVal.DivisionID;
            this.BalanceSheetGroupID = oRVal.BalanceSheetGroupID;
            this.IntercompanyGLID = oRVal.IntercompanyGLID;

            #endregion

            // A new collection, so later changes to this line's bin list do not alter the source's
            // list.
            Bins = new CoICDetailBins();
            this.Bins.Assign(oRVal.Bins);

            this.StockTypeID = oRVal.StockTypeID;
            this.PhysicalInventoryID = oRVal.PhysicalInventoryID;
            this.AdjustmentCodeID = oRVal.AdjustmentCodeID;
            this.EntryModeFlag = oRVal.EntryModeFlag;

            // Copies the stored type, not the sign-adjusted one, so the copy reports the same
            // type as the source at the same quantity.
            this._lSerializedEntryTypeID = oRVal._lSerializedEntryTypeID;
            // Copied without clearing any cached equipment, unlike the EquipmentID setter.
            this._lEquipmentID = oRVal.EquipmentID;
        }

        #endregion

        #region Members to Implement

        /// <summary>
        /// A fresh instance has empty caches, so the copy loads its own item, warehouse and
        /// equipment on demand.
        /// </summary>
        public object Clone()
        {
            CoICJournalDetail retval = new CoICJournalDetail();

            retval.Assign(this);

            return retval;
        }
        #endregion
    }
}
