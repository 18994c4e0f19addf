/*
 * Represents one material line of a manufacturing record: item, serial number, quantity, cost,
 * ledger account, department, and adjustment and removal-cost values, with Amount as quantity
 * times cost. The owning collection passes the manufacturing type and MfgID through InitNew or
 * InitData before Load fills the fields. LoadBinDetails uses that MfgID to fetch the warehouse and
 * bin split. Store inserts the material row and then one row per bin under the same detail number,
 * and it fails when the bin quantities don't add up to the material quantity. ValidateAsset checks
 * warehouse types for a move with or without a fixed asset.
 */
using System.Runtime.InteropServices;
using DG.DB;
using DG.DB.Utils;
using DG.Exceptions;
using DG.Utils;
using static DG.DB.Utils.Basic;

namespace DG.EA.BL
{
    using DG.Environment;
    [ProgId("CoICMfgMaterial_NET.CoICMfgMaterial")]
    public class CoICMfgMaterial : ICoCollectable
    {
        // FIELDS

        // constants
        private const string ME_NAME = "CoICMfgMaterial";
        /// <summary>
        /// Warehouse type value that ValidateAsset treats as a fixed-asset warehouse.
        /// </summary>
        private const int WAREHOUSE_TYPE_FIXED_ASSET = 7;

        // long integers
        private int _lngMfgID = IDNull;
        /// <summary>
        /// IDNull for a line not loaded from the database; a loaded line carries its stored detail
        /// number, which LoadBinDetails needs to find its bins.
        /// </summary>
        private int _lngDetailID = IDNull;
        private int _lngItemID = IDNull;
        private string _strSerialNumber = string.Empty;
        /// <summary>
        /// Load neither reads nor resets this value; only the StockTypeID property changes it, and
        /// Store writes it.
        /// </summary>
        private int _lStockTypeID = IDNull;
        private currency _curCost = (currency)0;

        private int _lngGLID = IDNull;
        private int _lngDeptID = IDNull;

        // branches
        public int BranchID { get; set; } = IDNull;

        // divisions
        public int DivisionID { get; set; } = IDNull;

        // balance sheet groups
        public int BalanceSheetGroupID { get; set; } = IDNull;

        // intercompany ledger account numbers
        public int IntercompanyGLID { get; set; } = IDNull;

        /// <summary>
        /// Load sets these six values together with the private fields, either from the row or to
        /// their blank defaults.
        /// </summary>
        public int AdjGLID { get; set; } = IDNull;
        public int AdjDeptID { get; set; } = IDNull;
        public currency InventoryRemovalCost { get; set; } = (currency)0;
        public currency AssetCostOrBasisRemovalCost { get; set; } = (currency)0;
        public currency AssetAccumDeprRemovalCost { get; set; } = (currency)0;
        /// <summary>
        /// When false, Store leaves InventoryRemovalCost out of the inserted row.
        /// </summary>
        public bool OverrideCost { get; set; } = false;

        // doubles
        private double _dblQuantity = 0;

        // collections
        private CoICDetailBins _objDetailBins;

        // objects
        private CoGL _objGL;
        /// <summary>
        /// Cached lookups behind the _Obj properties; each ID setter drops its cache only when the
        /// ID actually changes.
        /// </summary>
        private CoICItem _objItemID;
        private CoGLAccount _objGLID;
        private CoGLDept _objDeptID;

        // special variables
        private CoICMfg.eMfgType _eMfgType;

        // special procedures

        private void Load(Results rs)
        {
            // The InitNew path sets the IDs to IDNull, the costs to zero and OverrideCost to
            // false.
            if (rs is null)
            {
                _lngDetailID = IDNull;
                _lngItemID = IDNull;
                _strSerialNumber = "";
                _dblQuantity = IDNull;
                _curCost = (currency)0;
                _lngGLID = IDNull;
                _lngDeptID = IDNull;
                AdjGLID = IDNull;
                AdjDeptID = IDNull;
                InventoryRemovalCost = (currency)0;
                AssetCostOrBasisRemovalCost = (currency)0;
                AssetAccumDeprRemovalCost = (currency)0;
                OverrideCost = false;
            }
            else
            {
                _lngDetailID = rs.FieldValueInt("DetailID");
                _lngItemID = rs.FieldValueInt("ItemID");
                _dblQuantity = rs.FieldValueDouble("Quantity");
                _curCost = rs.FieldValueCurrency("Cost");
                _strSerialNumber = rs.FieldValueString("SerialNumber");
                _lngGLID = rs.FieldValueInt("GLID");
                _lngDeptID = rs.NZFieldValueInt("DeptID");
                AdjGLID = rs.NZFieldValueInt("AdjGLID");
                AdjDeptID = rs.NZFieldValueInt("AdjDeptID");
                InventoryRemovalCost = rs.NZFieldValueCurrency("InventoryRemovalCost");
                AssetCostOrBasisRemovalCost = rs.NZFieldValueCurrency("AssetCostOrBasisRemovalCost");
                AssetAccumDeprRemovalCost = rs.NZFieldValueCurrency("AssetAccumDeprRemovalCost");
                OverrideCost = rs.FieldValueBool("OverrideCost");
            }

            // The item and bin caches are dropped on every load, so both are fetched fresh for the
            // new data; the GL account and department caches are not reset here.
            _objItemID = null;
            _objDetailBins = null;
        }

        /// <summary>
        /// Always replaces the bin collection. For a line lacking either MfgID or DetailID, such as
        /// a new line, the collection stays empty and no query runs. Otherwise each joined row
        /// becomes a CoICDetailBin holding warehouse and bin IDs, codes, descriptions and quantity.
        /// </summary>
        private void LoadBinDetails()
        {
            string strQuery = string.Empty;
            CoICDetailBin objBin = null;
            Results objResults = null;

            _objDetailBins = new();

            if (this._lngMfgID != IDNull && _lngDetailID != IDNull)
            {
                strQuery = "SELECT m.Quantity, w.WarehouseID, w.Warehouse, WarehouseDesc = w.Description, ";
                strQuery = strQuery + "b.BinID, b.Bin, BinDesc = b.Description ";
                strQuery = strQuery + "FROM ICMfgMaterialBins m ";
                strQuery = strQuery + "INNER JOIN ICWarehouses w ON w.WarehouseID = m.WarehouseID ";
                strQuery = strQuery + "INNER JOIN ICBins b ON b.BinID = m.BinID ";
                // The IDs are appended as integers, so the WHERE clause matches only the bin rows
                // stored under this material's MfgID and DetailID.
                strQuery = strQuery + " WHERE m.MfgID = " + this._lngMfgID.ToString() + " AND m.DetailID = " + _lngDetailID.ToString();

                if (Connection.GetResults(strQuery, out objResults))
                {
                    while (objResults.HasMoreRecords())
                    {
                        objBin = new();
                        objBin.WarehouseID = objResults.FieldValueInt("WarehouseID");
                        objBin.Warehouse = objResults.FieldValueString("Warehouse");
                        objBin.WarehouseDesc = objResults.FieldValueString("WarehouseDesc");
                        objBin.BinID = objResults.FieldValueInt("BinID");
                        objBin.Bin = objResults.FieldValueString("Bin");
                        objBin.BinDesc = objResults.FieldValueString("BinDesc");
                        objBin.Quantity = objResults.FieldValueDouble("Quantity");
                        _objDetailBins.Add(objBin);
                        objBin = null;
                        objResults.MoveNext();
                    }
                }
                // Runs even when GetResults returned false.
                Connection.CloseResults(objResults);
            }
        }

        // methods
        internal void InitNew(CoICMfg.eMfgType eType, int lngMfgID)
        {
            _eMfgType = eType;
            _lngMfgID = lngMfgID;
            Load(null);
        }

        internal void InitData(CoICMfg.eMfgType eType, int lngMfgID, Results rs)
        {
            _eMfgType = eType;
            _lngMfgID = lngMfgID;
            Load(rs);
        }

        /// <summary>
        /// Returns 0 without writing anything when the quantity is zero, so the caller's counter is
        /// not advanced. Otherwise it inserts the material with DetailID = lngCounter + 1, then
        /// each bin under that same number, and returns the number. For example, counter 2 with
        /// quantity 5 and bins of 2 and 3 writes detail 3 and two bin rows, then returns 3.
        /// </summary>
        internal int Store(int lngMfgID, int lngCounter)
        {
            int functionReturnValue = IDNull;
            double dblReturn = 0;
            SQLStatement objStatement = null;

            if (_dblQuantity == 0)
                return 0;

            objStatement = new();

            functionReturnValue = lngCounter + 1;

            objStatement.Reset("ICMfgMaterials");
            objStatement.addInt("MfgID", lngMfgID);
            objStatement.addInt("DetailID", functionReturnValue);
            objStatement.addInt("ItemID", _lngItemID);
            objStatement.addString("SerialNumber", _strSerialNumber);
            objStatement.addDouble("Quantity", _dblQuantity);
            objStatement.addInt("StockTypeID", _lStockTypeID);
            objStatement.addInt("GLID", _lngGLID);
            objStatement.addZNInt("DeptID", _lngDeptID);
            objStatement.addZNInt("AdjGLID", AdjGLID);
            objStatement.addZNInt("AdjDeptID", AdjDeptID);
            objStatement.addBool("OverrideCost", OverrideCost);
            // The inventory removal cost is stored only when the cost is overridden; the other two
            // removal costs are always written.
            if (OverrideCost)
                objStatement.addCurrency("InventoryRemovalCost", InventoryRemovalCost);
            objStatement.addCurrency("AssetCostOrBasisRemovalCost", AssetCostOrBasisRemovalCost);
            objStatement.addCurrency("AssetAccumDeprRemovalCost", AssetAccumDeprRemovalCost);
            objStatement.addString("CreatorID", Common.AppUserName);
            objStatement.addString("UpdatorID", Common.AppUserName);
            Connection.ExecuteStatement(objStatement);

            // dblReturn becomes the running total of bin quantities. If Bins was never read, the
            // collection is null, no bin rows are written and the total stays 0, so any nonzero
            // quantity fails the check below.
            dblReturn = 0;

            // store the detail bins
            if (_objDetailBins is not null)
            {
                int i;
                for (i = 0; i < _objDetailBins.Count; i++)
                {
                    // total the quantity of the detail bins
                    dblReturn = dblReturn + _objDetailBins[i].Quantity;

                    // Reset reuses the same statement object for each bin row, keyed by the new
                    // detail number so the bins stay tied to the material row.
                    objStatement.Reset("ICMfgMaterialBins");
                    objStatement.addInt("MfgID", lngMfgID);
                    objStatement.addInt("DetailID", functionReturnValue);
                    objStatement.addInt("WarehouseID", _objDetailBins[i].WarehouseID);
                    objStatement.addInt("BinID", _objDetailBins[i].BinID);

                    // Branch, division, balance sheet group and intercompany account come from
                    // each bin, not from this material's properties of the same names.
                    objStatement.addInt("BranchID", _objDetailBins[i].BranchID);
                    objStatement.addInt("DivisionID", _objDetailBins[i].DivisionID);
                    objStatement.addInt("BalanceSheetGroupID", _objDetailBins[i].BalanceSheetGroupID);
                    objStatement.addZNInt("IntercompanyGLID", _objDetailBins[i].IntercompanyGLID);

                    objStatement.addDouble("Quantity", _objDetailBins[i].Quantity);
                    objStatement.addString("CreatorID", Common.AppUserName);
                    objStatement.addString("UpdatorID", Common.AppUserName);
                    Connection.ExecuteStatement(objStatement);
                }
            }

            // make sure the bins total the quantity of the material
            if ((decimal)_dblQuantity != (decimal)dblReturn)
            {
                // Reached only after the material and bin rows have already been executed; both
                // totals are converted to decimal before they are compared. For example, quantity
                // 5 with bins of 2 and 2.5 throws.
                throw new InformationalException("The quantity of the bin distributions does not match the material used.");
            }

            objStatement = null;

            return functionReturnValue;
        }

        // PROPERTIES
        public int DetailID => _lngDetailID;

        public int ItemID
        {
            get
            {
                return _lngItemID;
            }
            set
            {
                // Clears the cached item only on an actual change.
                if(value != _lngItemID)
                {
                    _objItemID = null;
                    _lngItemID = value;
                }
            }
        }

        public CoICItem ItemID_Obj
        {
            get
            {
                CoICItems oItems;
                // Fetched through a new CoICItems only when an ID is set and nothing is cached;
                // with IDNull and no cached item the result is null.
                if (_lngItemID != IDNull && _objItemID is null)
                {
                    oItems = new();
                    _objItemID = oItems[_lngItemID];

                    oItems = null;
                }
                return _objItemID;
            }
            set
            {
                // Assigning an object also sets the ID from it, and assigning null sets IDNull.
                _objItemID = value;
                if(_objItemID is null)
                    _lngItemID = IDNull;
                else
                    _lngItemID = _objItemID.ID;
            }
        }

        public string SerialNumber { get { return _strSerialNumber; } set { _strSerialNumber = value; } }
        public double Quantity { get { return _dblQuantity; } set { _dblQuantity = value; } }
        public int StockTypeID
        {
            get => _lStockTypeID;
            set => _lStockTypeID = value;
        }

        public currency Cost { get { return _curCost; } set { _curCost = value; } }

        public int GLID 
        { 
            get { return _lngGLID; }
            set
            {
                // Only a changed account number drops the cached account.
                if (_lngGLID != value)
                {
                    _lngGLID = value;
                    _objGLID = null;
                }
            }  
        }

        public CoGLAccount GLID_Obj 
        {
            get
            {
                if (_lngGLID != IDNull && _objGLID is null)
                {
                    _objGLID = _objGL.Accounts[_lngGLID];
                }
                return _objGLID;
            }

            set
            {
                _objGLID = value;
                if (_objGLID is null)
                    _lngGLID = IDNull;
                else
                    _lngGLID = _objGLID.ID;
            }
        }

        public int DeptID 
        { 
            get { return _lngDeptID; }
            set
            {
                if (_lngDeptID != value)
                {
                    _lngDeptID = value;
                    _objDeptID = null;
                }
            }  
        }

        public CoGLDept DeptID_Obj 
        {
            get
            {
                if (_lngDeptID != IDNull && _objDeptID is null)
                {
                    _objDeptID.Load(_lngDeptID);
                }
                return _objDeptID;
            }

            set
            {
                _objDeptID = value;
                if (_objDeptID is null)
                    _lngDeptID = IDNull;
                else
                    _lngDeptID = _objDeptID.ID;
            }
        }

        /// <summary>
        /// Quantity times cost in doubles, cast to currency; for example, 4 units at 2.5 gives 10.
        /// </summary>
        public currency Amount => (currency)(_dblQuantity * (double)_curCost);

        public CoICDetailBins Bins
        {
            get
            {
                // Loaded on first access, and again only after Load has dropped the collection.
                if (_objDetailBins is null)
                {
                    LoadBinDetails();
                }
                return _objDetailBins;
            }
        }

        /// <summary>
        /// Returns true when strMessage is empty after the checks. With an asset (iAssetID not
        /// IDNull), the source warehouse must not be of type WAREHOUSE_TYPE_FIXED_ASSET and the
        /// destination must be; without an asset, neither may be. Only the first failing rule sets
        /// a message. A non-empty incoming message is kept when no rule fails, so it still yields
        /// false. For example, with an asset, source type 3, destination WAREHOUSE_TYPE_FIXED_ASSET
        /// and an empty message, the method returns true.
        /// </summary>
        public bool ValidateAsset(int iAssetID, string sAssetNumber, double dblQuantity, 
            int iSrcBinID, int iSrcWarehouseTypeID, 
            int iDestBinID, int iDestWarehouseTypeID,
            ref string strMessage)
        {
            if (iAssetID != IDNull)
            {
                if (iSrcWarehouseTypeID == WAREHOUSE_TYPE_FIXED_ASSET)
                    strMessage = Resources.Strings.MessageStringGet(ME_NAME, "TheSourceWarehouseCannotBeAFixedAssetWarehouse", new object[] {sAssetNumber});
                else if (iDestWarehouseTypeID != WAREHOUSE_TYPE_FIXED_ASSET)
                    strMessage = Resources.Strings.MessageStringGet(ME_NAME, "TheDestinationWarehouseMustBeAFixedAssetWarehouse", new object[] { sAssetNumber });
            }
            else
            {
                if (iSrcWarehouseTypeID == WAREHOUSE_TYPE_FIXED_ASSET)
                    strMessage = Resources.Strings.MessageStringGet(ME_NAME, "TheSourceWarehouseCannotBeAFixedAssetWarehouseIfAFixedAssetIsNotBeingTransferred");
                else if (iDestWarehouseTypeID == WAREHOUSE_TYPE_FIXED_ASSET)
                    strMessage = Resources.Strings.MessageStringGet(ME_NAME, "TheDestinationWarehouseCannotBeAFixedAssetWarehouseIfAFixedAssetIsNotBeingTransferred");
            }

            return strMessage.Length == 0 ? true : false;
        }

    }
}
