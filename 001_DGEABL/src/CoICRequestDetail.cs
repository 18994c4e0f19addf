/*
 * Holds one line of an inventory request: item, quantity, unit of measure, warehouse, bin, and the
 * transferred, ordered and canceled amounts, all filled from a result row by Load. Beside the
 * loaded OnHandQty, two on-hand figures are read lazily from ICInventory as the sum of Quantity
 * for the item in one warehouse. Each figure has its own cache keyed on the last item and
 * warehouse IDs queried, so repeated reads cost one query until either ID changes.
 */
using System;

namespace DG.EA.BL
{
    [System.Runtime.InteropServices.ProgId("CoICRequestDetail_NET.CoICRequestDetail")]
    public class CoICRequestDetail : DG.Utils.ICoCollectable
    {
        private const string ME_NAME = "CoICRequestDetail";

        /// <summary>
        /// Cache for OnHandQtyByWarehouse: the item and warehouse IDs of the last query and its
        /// result. All start at 0, so a read with ItemID 0 and WarehouseID 0 returns 0 without a
        /// query.
        /// </summary>
        private int _lOnHandQtyByWarehouse_LastItemID;
        private int _lOnHandQtyByWarehouse_LastWarehouseID;
        private double _dblOnHandQtyByWarehouse_OnHandQty;
        /// <summary>
        /// Separate cache for get_OnHandQtyByDefaultWarehouse, so calls with a passed warehouse
        /// leave the cache for the detail's own WarehouseID alone.
        /// </summary>
        private int _lOnHandQtyByDefaultWarehouse_LastItemID;
        private int _lOnHandQtyByDefaultWarehouse_LastWarehouseID;
        private double _dblOnHandQtyByDefaultWarehouse_OnHandQty;

        public int DetailID { get; set; }

        public int ItemID { get; set; }

        public string Item { get; set; } = string.Empty;

        public string ItemDesc { get; set; } = string.Empty;

        public double Quantity { get; set; }

        public string _strUM { get; set; } = string.Empty;

        /// <summary>
        /// The setter keeps at most the first four characters, so "BOXES" becomes "BOXE". The value
        /// must not be null, since its Length is read.
        /// </summary>
        public string UM
        {
            get
            {
                return _strUM;
            }
            set
            {
                _strUM = value.Substring(0, Math.Min(value.Length, 4));
            }
        }

        public int WarehouseID { get; set; }

        public string Warehouse { get; set; } = string.Empty;

        public string WarehouseDesc { get; set; } = string.Empty;

        public int BinID { get; set; }

        public string Bin { get; set; } = string.Empty;

        public string BinDesc { get; set; } = string.Empty;

        public double OnHandQty { get; set; }

        public double OnHandQtyByWarehouse
        {
            get
            {
                // Query again only when the item or warehouse differs from the last query.
                // Example: ItemID 10 and WarehouseID 3 sum the rows with both IDs, a second read
                // returns the cached sum, and setting WarehouseID to 4 runs a new sum. Changes to
                // ICInventory are not seen while both IDs stay the same.
                if (((this.ItemID != _lOnHandQtyByWarehouse_LastItemID) ||
                     (this.WarehouseID != _lOnHandQtyByWarehouse_LastWarehouseID)))
                {
                    // With no positive WarehouseID nothing is queried and the cache IDs stay as
                    // they were, so the sum from the last query (0 if none ran) is returned.
                    if (this.WarehouseID > 0)
                    {
                        _dblOnHandQtyByWarehouse_OnHandQty = DG.DB.Connection.GetSingleDBValueNZDouble("SUM(Quantity)", "ICInventory", "ItemID = " + this.ItemID.ToString() + " AND WarehouseID = " + this.WarehouseID.ToString());
                        _lOnHandQtyByWarehouse_LastWarehouseID = this.WarehouseID;
                        _lOnHandQtyByWarehouse_LastItemID = this.ItemID;
                    }
                }
                return _dblOnHandQtyByWarehouse_OnHandQty;
            }
        }

        /// <summary>
        /// Same caching as OnHandQtyByWarehouse, but the warehouse comes from the argument; an
        /// argument of 0 or less returns the last cached sum.
        /// </summary>
        public double get_OnHandQtyByDefaultWarehouse(int lDefWarehouseID)
        {
            if (((this.ItemID != _lOnHandQtyByDefaultWarehouse_LastItemID) ||
                 (lDefWarehouseID != _lOnHandQtyByDefaultWarehouse_LastWarehouseID)))
            {
                if (lDefWarehouseID > 0)
                {
                    _dblOnHandQtyByDefaultWarehouse_OnHandQty = DG.DB.Connection.GetSingleDBValueNZDouble("SUM(Quantity)", "ICInventory", "ItemID = " + this.ItemID.ToString() + " AND WarehouseID = " + lDefWarehouseID.ToString());
                    _lOnHandQtyByDefaultWarehouse_LastWarehouseID = lDefWarehouseID;
                    _lOnHandQtyByDefaultWarehouse_LastItemID = this.ItemID;
                }
            }
            return _dblOnHandQtyByDefaultWarehouse_OnHandQty;
        }

        public double Transfered { get; set; }

        public double PurchaseOrdered { get; set; }

        public double TransferOrdered { get; set; }

        public double Canceled { get; set; }

        public bool Deleted { get; set; }

        internal void Load(DG.DB.Results rs)
        {
            this.DetailID = rs.FieldValueInt("DetailID");
            this.ItemID = rs.FieldValueInt("ItemID");
            this.Item = rs.FieldValueString("Item");
            this.ItemDesc = rs.FieldValueString("ItemDesc");
            this.Quantity = rs.FieldValueDouble("Quantity");
            // Assigned to the backing property, so a loaded unit is stored as read and not cut to
            // four characters by the UM setter.
            this._strUM = rs.FieldValueString("UM");
            this.WarehouseID = rs.FieldValueInt("WarehouseID");
            this.Warehouse = rs.FieldValueString("Warehouse");
            this.WarehouseDesc = rs.FieldValueString("WarehouseDesc");
            this.BinID = rs.NZFieldValueInt("BinID");
            this.Bin = rs.NZFieldValueString("Bin");
            this.BinDesc = rs.NZFieldValueString("BinDesc");
            this.OnHandQty = rs.FieldValueDouble("OnHandQty");
            this.Transfered = rs.FieldValueDouble("Transfered");
            this.PurchaseOrdered = rs.FieldValueDouble("PurchaseOrdered");
            this.TransferOrdered = rs.FieldValueDouble("TransferOrdered");
            this.Canceled = rs.FieldValueDouble("Canceled");
            this.RequestDetailID = rs.FieldValueInt("RequestDetailID");
        }

        /// <summary>
        /// Starts at IDNull until Load reads it from the row.
        /// </summary>
        public int RequestDetailID { get; set; } = DG.DB.Utils.Basic.IDNull;
    }
}
