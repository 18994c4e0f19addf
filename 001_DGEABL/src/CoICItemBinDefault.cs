/*
 * Holds one default warehouse-and-bin row for an item: the transaction type, the warehouse and bin
 * IDs, and their codes and descriptions. Load fills it from the current record of a Results set,
 * and CoICItemBinDefaults builds one instance for each record.
 */
namespace DG.EA.BL
{
    [System.Runtime.InteropServices.ProgId("CoICItemBinDefault_NET.CoICItemBinDefault")]
    public class CoICItemBinDefault : DG.Utils.ICoCollectable
    {
        private const string ME_NAME = "CoICItemBinDefault";

        public string TranType {get;set;} = string.Empty;

        public int WarehouseID { get; set; }
        public int BinID { get; set; }

        public string Warehouse { get; set; } = "";
        public string WarehouseDesc { get; set; } = "";
        public string Bin { get; set; } = "";
        public string BinDesc {get;set;} = "";

        /// <summary>
        /// Reads only the current record and leaves advancing to the caller. A null row resets
        /// every field to zero or empty, so a reused instance keeps nothing from before.
        /// </summary>
        public void Load(DG.DB.Results rs)
        {
            if (rs != null)
            {
                TranType = rs.FieldValueString("TranType");
                WarehouseID = rs.FieldValueInt("WarehouseID");
                BinID = rs.FieldValueInt("BinID");
                Warehouse = rs.FieldValueString("Warehouse");
                WarehouseDesc = rs.FieldValueString("WarehouseDesc");
                Bin = rs.FieldValueString("Bin");
                BinDesc = rs.FieldValueString("BinDesc");
            }
            else
            {
                TranType = "";
                WarehouseID = 0;
                BinID = 0;
                Warehouse = "";
                WarehouseDesc = "";
                Bin = "";
                BinDesc = "";
            }
        }
    }
}
