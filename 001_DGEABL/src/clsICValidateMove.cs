/*
 * Describes one inventory movement line to check: item, quantity, database allocation, warehouse,
 * bin, stock type and serial number. Item, warehouse and bin descriptions are fetched from the
 * database the first time they are read while still empty. They can also be set directly, which
 * skips the lookup.
 */
using System.Runtime.InteropServices;
using DG.DB;
using DG.Exceptions;
using DG.Utils;

namespace DG.EA.BL
{
    [ProgId("clsICValidateMove_NET.clsICValidateMove")]
    public class clsICValidateMove : ICoCollectable
    {
        #region   Initializations

        private const string ME_NAME = "clsICValidateMove";

        /// <summary>
        /// An empty string here means "not yet loaded" to the description getters.
        /// </summary>
        private string _strItemDesc = string.Empty;
        private string _strWarehouseDesc = string.Empty;
        private string _strBinDesc = string.Empty;

        #endregion

        #region   Properties

        public int ItemID { get; set; }
        public double Quantity { get; set; }
        public double DBAllocated { get; set; }
        public int WarehouseID { get; set; }
        public int BinID { get; set; }
        public int StockTypeID { get; set; }

        #region Complex Properties

        public string SerialNumber { get; set; } = string.Empty;

        /// <summary>
        /// One query fills both the warehouse and bin descriptions. It selects from both tables,
        /// each filtered by its own ID, so it gives one row when both IDs exist and none otherwise.
        /// With no row, both fields stay empty and the results are still closed.
        /// </summary>
        private void GetWarehouseAndBinDesc()
        {
            Results rs = null;
            string strSQL = string.Empty;

            strSQL = "Select w.Warehouse, WareDesc = w.Description, b.Bin, BinDesc = b.Description, b.StockTypeID " +
                "FROM ICWarehouses w, ICBins b " +
                "WHERE w.WarehouseID = " + WarehouseID.ToString() + " " +
                "AND b.BinID = " + BinID.ToString();

            if (Connection.GetResults(strSQL, out rs))
            {
                _strWarehouseDesc = rs.FieldValueString("WareDesc");
                _strBinDesc = rs.FieldValueString("BinDesc");
            }

            Connection.CloseResults(rs);
        }

        private void GetItemDesc()
        {
            // Builds the text as the item code, " : ", then the description, from ICItems for the
            // current ItemID.
            _strItemDesc = Connection.GetSingleDBValueString("Item + ' : ' + Description", "ICItems", "ItemID = " + ItemID.ToString());
        }


        public string ItemDesc
        {
            get
            {
                // If the lookup also gives "", each later read runs the query again.
                if (_strItemDesc == "") GetItemDesc();
                return _strItemDesc;
            }
            set { _strItemDesc = value; }
        }

        public string WarehouseDesc
        {
            get
            {
                // Reading either WarehouseDesc or BinDesc runs the shared query, which fills both
                // fields.
                if (_strWarehouseDesc == "") GetWarehouseAndBinDesc();
                return _strWarehouseDesc;
            }
            set { _strWarehouseDesc = value; }
        }

        public string BinDesc
        {
            get
            {
                if (_strBinDesc == "") GetWarehouseAndBinDesc();
                return _strBinDesc;
            }
            set { _strBinDesc = value; }
        }

        #endregion

        #endregion
    }
}
