/*
 * Holds the sales-specific state of one item line: GL account, department and cost details, tax
 * and billing values, sales-order links, parent/child display options, and cached lookups. The
 * department name, price manager, item and item-warehouse objects are loaded or created on demand
 * and cached against the ID they were loaded for. Changing DeptID, the item or the warehouse makes
 * the next read reload or drop the cached object.
 */
using System;

using DG.Utils;
using DG.DB;
using DG.DB.Utils;
using DG.Environment;

namespace DG.EA.BL
{
  public abstract class CoSalesItemDetail : CoItemDetailBase, ICoCollectable
  {
    /// <summary>
    /// Builds the last-invoice lookup from this line's ItemID and EquipmentID together with the
    /// given customer, location and date.
    /// </summary>
    public LastSalesServiceInvoiceInformation GetLastInvoiceInformation(int customerid, int locationid, DateTime transDate)
    {
      return new LastSalesServiceInvoiceInformation(customerid, locationid, transDate, this.ItemID, this.EquipmentID);
    }
    public int ContractID { get; set; }
    public int EquipmentID { get; set; }
    
    public string AcctNumber { get; set; } = string.Empty;
    public string AcctName { get; set; } = string.Empty;
    public string BranchNumber { get; set; } = "";
    public string BranchName { get; set; } = "";
    public string DivisionNumber { get; set; } = "";
    public string DivisionName { get; set; } = "";
    public string BalanceSheetGroupNumber { get; set; } = "";
    public string BalanceSheetGroupName { get; set; } = "";
    public string DeptNumber { get; set; } = "";
    #region Curve
    protected bool _bRefreshGLIDsOnSave = false;
    public bool RefreshGLIDsOnSave { get { return _bRefreshGLIDsOnSave; } set { _bRefreshGLIDsOnSave = value; } }
    public int UnearnedRevenueGLID { get; set; }

    #endregion curve
    #region Contracts
    protected int _iContractItemLimitLevel = 0;
    public int ContractItemLimitLevel { get { return _iContractItemLimitLevel; } set { _iContractItemLimitLevel = value; } }
    protected int _lContractItemLimitID;
    public int ContractItemLimitID { get { return _lContractItemLimitID; } set { _lContractItemLimitID = value; } }
    #endregion contracts
    public bool BSABillForServices { get; set; }

    public string ShipToAttention { get; set; }
    public int ShipToContactID { get; set; }

    #region DeptName
    protected int _DeptName_lDeptID;
    protected string _DeptName_strDeptName = string.Empty;
    /// <summary>
    /// Department ID 0 gives an empty name without a query. Otherwise the name is cached for the
    /// DeptID last looked up and cleared when DeptID changes. An empty name is never treated as
    /// cached, so a department with no name is queried on every read. A name assigned through the
    /// setter lasts only while DeptID equals the cached ID.
    /// </summary>
    public string DeptName
    {
      get
      {
        if (this.DeptID == 0) return "";
        if (_DeptName_lDeptID != DeptID) _DeptName_strDeptName = "";
        if (_DeptName_strDeptName == "")
        {
          _DeptName_lDeptID = this.DeptID;
          _DeptName_strDeptName = Connection.GetSingleDBValueString("DeptName", "GLDepts", "DeptID = " + this.DeptID.ToString());
        }
        return _DeptName_strDeptName;
      }
      set { _DeptName_strDeptName = value;}
    }
    #endregion DeptName

    #region Cost, CostDeptID, CostGLID
    public int CostGLID { get; set; }

    public int CostDeptID { get; set; }

    public int CostAppliedGLID { get; set; }

    public int CostAppliedDeptID { get; set; }

        public string CostAcctNumber { get; set; } = string.Empty;
        public string CostAcctName { get; set; } = string.Empty;

        public string CostDeptNumber { get; set; } = string.Empty;
        public string CostDeptName { get; set; } = string.Empty;

        public string CostAppAcctNumber { get; set; } = string.Empty;
        public string CostAppAcctName { get; set; } = string.Empty;

        public string CostAppDeptNumber { get; set; } = string.Empty;
        public string CostAppDeptName { get; set; } = string.Empty;

    #endregion Cost, CostDeptID, CostGLID

    public bool Taxable { get; set; }
    public int UMID { get; set; }
    public int TaxFlag { get; set; }

    protected bool _bToBill;
    protected double _dblBillQuantity = 0.0;

    protected CoSCEquipment _oSCEquipment = null;

    public currency Cost { get; set; }
    public currency UnitCost { get; set; }
    /// <summary>
    /// Setting Bill also overwrites TempBill, so TempBill must be set after Bill to keep a
    /// different value.
    /// </summary>
    public bool Bill { get { return _bToBill; } set { _bToBill = value; TempBill = value; } }
    public double BillQuantity { get { return _dblBillQuantity; } set { _dblBillQuantity = value; } }
    public bool IsRMAReturn { get; set; }
    public double OutCostRate { get; set; }

    /// <summary>
    /// Keeps the attached service equipment's serial number in step when equipment is present.
    /// </summary>
    public override string SerialNumber { get { return base.SerialNumber; } set { base.SerialNumber = value; if (_oSCEquipment != null) _oSCEquipment.SerialNumber = value; } }

    protected double _dblShipQuantity;
    public double ShipQuantity { get { return _dblShipQuantity; } set { _dblShipQuantity = value; } }

    public bool TempBill { get; set; }

    public int TaxCodeID { get; set; } = DG.DB.Utils.Basic.IDNull;
    public int TaxExemptCodeID { get; set; } = DG.DB.Utils.Basic.IDNull;
    public int TaxFlagID { get; set; } = 1;
    public string SONumber { get; set; } = "";
    public int SOID { get; set; } = DG.DB.Utils.Basic.IDNull;
    public int SODetailID { get; set; } = DG.DB.Utils.Basic.IDNull;
    public int SOParentID { get; set; } = DG.DB.Utils.Basic.IDNull;
    public int ParentID { get; set; } = DG.DB.Utils.Basic.IDNull;

    protected CoICPriceManager _oICPriceManager;
    public CoICPriceManager PriceManager
    {
      get
      {
        if (_oICPriceManager == null)
        {
          _oICPriceManager = new CoICPriceManager();
        }
        return this._oICPriceManager;
      }
    }
 
    /// <summary>
    /// Write-only. It always drops the cached item, then keeps the given one only when its ItemID
    /// matches this line's item. A mismatched or null value leaves no cached item.
    /// </summary>
    public CoICItem SetItem_obj { set { if (_oItem != null) { _oItem = null; } if (value != null && value.ItemID == _lngItemID) { _oItem = value; } } }

    protected CoICItemWarehouse _oItemWarehouse = null;
    
    /// <summary>
    /// The cached warehouse record is reused only for the same warehouse ID. A new record is loaded
    /// only when both the item and warehouse IDs are positive; otherwise an empty, unloaded object
    /// is cached and returned.
    /// </summary>
    public CoICItemWarehouse get_ItemWarehouse_obj(int lngWarehouseID)
    {
      if (_oItemWarehouse != null && _oItemWarehouse.WarehouseID != lngWarehouseID)
      {
        _oItemWarehouse = null;
      }
      if (_oItemWarehouse == null)
      {
        _oItemWarehouse = new CoICItemWarehouse();
        if (_lngItemID > 0 && lngWarehouseID > 0)
        {
          _oItemWarehouse.Load(null, _lngItemID, lngWarehouseID);
        }
      }
      return _oItemWarehouse;
    }
    /// <summary>
    /// Returns whatever the warehouse-specific overload last cached, which is null if that overload
    /// has not been called.
    /// </summary>
    public override CoICItemWarehouse get_ItemWarehouse_obj()
    {
      return _oItemWarehouse;
    }
    public CoSalesItemDetail ParentDetail { get; set; }
    public bool RollUpPrice { get; set; }

    public bool Hidden { get; set; }
    public bool HideOnSalesOrder { get; set; }
    public bool HideOnPickingList { get; set; }
    public bool HideOnPackingList { get; set; }
    public bool UnHidden { get; set; }
    public int SortOrder { get; set; }
    public int Depth { get; set; }
    public double MatchedQuantity { get; set; }
    public int MatchedSubComponentIndex { get; set; }
  }
}
