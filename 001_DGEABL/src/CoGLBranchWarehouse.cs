/*
 * Represents one branch-to-warehouse link row. Load copies a result row's columns into the
 * properties, or zeroes them all when given no row. Save writes the current values back as a new
 * GLBranchWarehouses row. The LinkName and WarehouseDesc values that Load reads are not written by
 * Save, so they exist only when the row comes from a joined query.
 */
using System;

using DG.DB;
using DG.DB.Utils;
using DG.Utils;

namespace DG.EA.BL
{
    [System.Runtime.InteropServices.ProgId("CoGLBranchWarehouse_NET.CoGLBranchWarehouse")]
    public class CoGLBranchWarehouse : ICoCollectable
    {
        #region P R O P E R T I E S

        private const string ME_NAME = "CoGLBranchWarehouse";

        public int BranchID { get; set; }

        public int TypeID { get; set; }

        public string LinkName { get; set; } = string.Empty;

        public int LinkID { get; set; }

        public int WarehouseID { get; set; }

        public string Warehouse { get; set; } = string.Empty;

        #endregion

        public void Load(Results rs)
        {
            // A null row resets every property to zero or empty text rather than leaving earlier
            // values in place.
            if (rs != null)
            {
                BranchID = rs.FieldValueInt("BranchID");
                TypeID = rs.FieldValueInt("TypeID");
                LinkName = rs.FieldValueString("LinkName");
                LinkID = rs.FieldValueInt("LinkID");
                WarehouseID = rs.FieldValueInt("WarehouseID");
                // The description is read from the WarehouseDesc column, so any query feeding Load
                // must supply that column name.
                Warehouse = rs.FieldValueString("WarehouseDesc");
            }
            else
            {
                BranchID = 0;
                TypeID = 0;
                LinkName = "";
                LinkID = 0;
                WarehouseID = 0;
                Warehouse = "";
            }
        }

        /// <summary>
        /// Always issues an insert with no existence check, so saving the same values twice sends
        /// two inserts.
        /// </summary>
        public void Save()
        {
            SQLStatement statement = null;

            statement = new SQLStatement();

            statement.Reset("GLBranchWarehouses");
            statement.addInt("BranchID", BranchID);
            statement.addInt("TypeID", TypeID);
            statement.addInt("LinkID", LinkID);
            statement.addInt("WarehouseID", WarehouseID);
            // Both updator and creator are stamped with the current application user, since every
            // save is an insert.
            statement.addString("UpdatorID", DG.Environment.Common.AppUserName);
            statement.addString("CreatorID", DG.Environment.Common.AppUserName);

            Connection.ExecuteStatement(statement, SQLStatement.StatementType.SS_INSERT, false);

            statement = null;
        }
    }
}
