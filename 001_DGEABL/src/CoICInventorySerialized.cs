/*
 * Holds one inventory row: item, warehouse, bin, quantity, serial lookup, asset, the two
 * protection flags, and branch, division and balance sheet group IDs. Load fills the fields from a
 * database result set, or clears them when given null. On a real row, the division comes from the
 * shared connection rather than the row. The balance sheet group is then resolved from the branch
 * and that division. Callers read the values through properties, and only a few of those
 * properties can be set.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using DG;
using DG.DB;
using DG.DB.Utils;
using DG.EA.BL;


namespace DG.EA.BL
{
    [ProgId("CoICInventorySerialized_NET.CoICInventorySerialized")]
    public class CoICInventorySerialized
    {
        #region Public Methods

        /*************************************************************************
        Load
        Loads the values from the given result set, or resets them when it is null.
       *************************************************************************/
        public void Load(
            DG.DB.Results rs)
        {
            // A null result set resets every field. Branch, division and group go to IDNull rather
            // than 0, which matches their field initializers.
            if (null == rs)
            {
                _lItemID = 0;
                _lWarehouseID = 0;
                _lBinID = 0;
                _strBin = "";
                _strBinDesc = "";
                _strWarehouse = "";
                _strWarehouseDesc = "";
                _dblQuantity = 0;
                _lStockTypeID = 0;
                _lSerialNumberID = 0;
                _lAssetID = 0;
                _lWarehouseTypeID = 0;
                this.BinProtectionFlag = 0;
                this.WarehouseProtectionFlag = 0;
                _iBranchID = DG.DB.Utils.Basic.IDNull;
                _iDivisionID = DG.DB.Utils.Basic.IDNull;
                _iBalanceSheetGroupID = DG.DB.Utils.Basic.IDNull;
            }
            else
            {
                // Item, warehouse, bin, quantity and asset use the NZ accessors, while the stock
                // type, lookup, warehouse type, flags and branch use the plain ones; keep that
                // split when adding columns.
                _lItemID = rs.NZFieldValueInt("ItemID");
                _lWarehouseID = rs.NZFieldValueInt("WarehouseID");
                _lBinID = rs.NZFieldValueInt("BinID");
                // Text columns are trimmed, so padded values come back without surrounding spaces.
                _strBin = rs.FieldValueString("Bin").Trim();
                _strBinDesc = rs.FieldValueString("BinDesc").Trim();
                _strWarehouse = rs.FieldValueString("Warehouse").Trim();
                _strWarehouseDesc = rs.FieldValueString("WarehouseDesc").Trim();
                _dblQuantity = rs.NZFieldValueDouble("Quantity");
                _lStockTypeID = rs.FieldValueInt("StockTypeID");
                // SerialNumberID is taken from the LookupID column, not a column of its own name.
                _lSerialNumberID = rs.FieldValueInt("LookupID");
                _lAssetID = rs.NZFieldValueInt("AssetID");
                _lWarehouseTypeID = rs.FieldValueInt("WarehouseTypeID");
                this.BinProtectionFlag = rs.FieldValueInt("BinProtectionFlag");
                this.WarehouseProtectionFlag = rs.FieldValueInt("WarehouseProtectionFlag");
                _iBranchID = rs.FieldValueInt("BranchID");
                // Division is never read from the row. It must be set before the next line, which
                // passes it to the group lookup.
                _iDivisionID = CoConnection.Instance.GL.Divisions.MainDivisionID;
                // If this lookup throws, the earlier fields have already been overwritten, leaving
                // the object partly loaded.
                _iBalanceSheetGroupID = CoConnection.Instance.GL.BalanceSheetGroups.GetBalanceSheetGroupIDOrThrow(_iBranchID, _iDivisionID, "ICInventorySerialized");
            }
        }

        #endregion

        #region Private Member Variables

        private const string ME_NAME = "CoICInventorySerialized";

        private int _lItemID;
        private int _lWarehouseID;
        private int _lBinID;
        private string _strBin = String.Empty;
        private string _strBinDesc = String.Empty;
        private string _strWarehouse = String.Empty;
        private string _strWarehouseDesc = String.Empty;
        private double _dblQuantity;

        private int _lSerialNumberID;
        private int _lAssetID;
        private int _lWarehouseTypeID;
        private int _lStockTypeID;

        public int BinProtectionFlag { get; set; }

        public int WarehouseProtectionFlag { get; set; }

        /// <summary>
        /// These start at IDNull, so a fresh object reports the same IDs as one after Load(null).
        /// </summary>
        private int _iBranchID = DG.DB.Utils.Basic.IDNull;
        private int _iDivisionID = DG.DB.Utils.Basic.IDNull;
        private int _iBalanceSheetGroupID = DG.DB.Utils.Basic.IDNull;

        #endregion

        /// <summary>
        /// Only ItemID, Quantity, StockTypeID and the three branch properties are writable; the
        /// rest change only through Load.
        /// </summary>
        public int ItemID { get { return _lItemID; } set { _lItemID = value; } }
        public int AssetID { get { return _lAssetID; } }
        public int WarehouseTypeID { get { return _lWarehouseTypeID; } }
        public int WarehouseID { get { return _lWarehouseID; } }
        public string Warehouse { get { return _strWarehouse; } }
        public string WarehouseDesc { get { return _strWarehouseDesc; } }
        public int BinID { get { return _lBinID; } }
        public string Bin { get { return _strBin; } }
        public string BinDesc { get { return _strBinDesc; } }
        public double Quantity { get { return _dblQuantity; } set { _dblQuantity = value; } }
        public int StockTypeID { get { return _lStockTypeID; } set { _lStockTypeID = value; } }
        public int SerialNumberID { get { return _lSerialNumberID; } }
        /// <summary>
        /// Setting BranchID or DivisionID does not recompute BalanceSheetGroupID, which is derived
        /// only inside Load.
        /// </summary>
        public int BranchID
        {
            get { return _iBranchID; }
            set { _iBranchID = value; }
        }
        public int DivisionID
        {
            get { return _iDivisionID; }
            set { _iDivisionID = value; }
        }
        public int BalanceSheetGroupID
        {
            get { return _iBalanceSheetGroupID; }
            set { _iBalanceSheetGroupID = value; }
        }
    }
}
