/*
 * Static inventory helpers that void requests and pickets, open pickets for transfer orders, run
 * the IC_RecurseMaterials procedure, update vendor costs and look up default bins. The write
 * operations share one pattern: a transaction is begun with a flag passed by reference, the
 * statements or stored procedures run, the transaction is committed, and a finally block rolls
 * back if the flag is still set. IC_PostPicket also draws batch and picket numbers from registry
 * counters, repeating each draw until the number is unused.
 */
using DG.DB;
using DG.DB.Utils;
using DG.Resources;
using DG.Utils;

namespace DG.EA.BL
{
    using DG.Environment;
    internal class ICLibrary
    {
        #region Named Constants

        private const string ME_NAME = "ICLibrary";

        /// <summary>ICBins.StockTypeID.</summary>
        internal enum IC_STOCK_TYPES { IC_Normal_Type = 1, IC_Defective_Type = 2, IC_Unavailable_Type = 3 }
        /// <summary>Masks over ICWarehouseTypes.ProtectionFlag (1 standard, 2 defective, 4 unavailable).</summary>
        internal enum IC_WAREHOUSE_PROTECTION_FLAG { IC_Allow_All = 7 }
        /// <summary>Masks over ICBins.ProtectionFlag.</summary>
        internal enum IC_BIN_PROTECTION_FLAG { IC_Normal_Bin = 1 }
        /// <summary>ICWarehouses.WarehouseTypeID of the dummy (drop-ship) warehouse.</summary>
        internal enum IC_WAREHOUSE_TYPE { IC_DUMMY_TYPE = 6 }

        #endregion

        /// <summary>
        /// Voids a request in one transaction. It stamps the header and sets Canceled on each
        /// detail line to the quantity left after Transfered, Picketed, TransferOrdered and
        /// PurchaseOrdered.
        /// </summary>
        public static void IC_VoidRequest(int lRequestID)
        {
            string strSQL = string.Empty;
            bool bInTransaction = false;

            try
            {
                //Start the database transaction
                Connection.BeginTrans(nameof(IC_VoidRequest), ref bInTransaction);

                //Update the ICRequests table:
                strSQL = "UPDATE ICRequests SET UpdatorID = " + Basic.SQLQuotedString(Common.AppUserName) + ", ";
                strSQL += "LastUpdate = getdate() ";
                // The ID is an int, so it is appended as a number without quoting.
                strSQL = strSQL + "WHERE RequestID = " + lRequestID.ToString();
                Connection.Execute(strSQL);

                //Update the ICRequestDetails table:
                strSQL = "UPDATE ICRequestDetails SET UpdatorID = " + Basic.SQLQuotedString(Common.AppUserName) + ", ";
                strSQL += "LastUpdate = getdate() , ";
                // Example: Quantity 10 with 2 transferred, 3 picketed, 1 transfer-ordered and none
                // purchase-ordered gives Canceled 4.
                strSQL += "Canceled = Quantity - Transfered - Picketed - TransferOrdered - PurchaseOrdered ";
                strSQL = strSQL + "WHERE RequestID = " + lRequestID.ToString();
                Connection.Execute(strSQL);

                // Everything when A-Okay, so Commit the transaction...
                Connection.CommitTrans(nameof(IC_VoidRequest), ref bInTransaction);
            }
            finally
            {
                // The flag, passed by ref to BeginTrans and CommitTrans, decides whether this
                // rollback runs, so both updates succeed or fail together.
                if (bInTransaction)
                {
                    // Something failed, rollback the transaction
                    Connection.RollbackTrans(nameof(IC_VoidRequest), bInTransaction);
                }
            }
        }

        /// <summary>
        /// Opens one picket per transfer order ID in lTOIDs, all within one transaction and sharing
        /// one batch. It returns the ID of the last picket opened, or 0 when the list is empty.
        /// strBatch comes back holding the batch used, and strPicketNumber ends as "(Next)" once
        /// any picket is opened.
        /// </summary>
        public static int IC_PostPicket(ref string strPicketNumber, CoLongs lTOIDs, int lWarehouseID,
                        ref string strBatch, System.DateTime dt)
        {
            int lPicketID = 0;
            bool bInTransaction = false;
            bool bNextCounterKey = false;
            Results rsPicket = null;
            Command myCommand = null;

            try
            {
                //Start the database transaction
                Connection.BeginTrans(nameof(IC_PostPicket), ref bInTransaction);

                // A batch is drawn only when the caller's value is a counter placeholder;
                // otherwise the given batch is used as it is.
                if (Consts.IsNextRegCounterKey(strBatch))
                {
                    bNextCounterKey = true;
                    while (bNextCounterKey)
                    {
                        strBatch = Core.GetRegCounterEZ(Core.REG_SUBKEY_ENUM.COUNTERS, "B");
                        // A row here means the batch number is taken and another must be drawn; no
                        // row ends the loop.
                        if (!Connection.GetResults("SELECT 1 FROM SOPickets WHERE Batch = " + Basic.SQLQuotedString(strBatch), out rsPicket))
                        {
                            bNextCounterKey = false;
                        }

                        Connection.CloseResults(rsPicket);
                    }
                }

                // The batch is chosen once, before this loop, so every picket in the call shares
                // it.
                for (int iIndex = 0; iIndex < lTOIDs.Count; iIndex++)
                {
                    // A caller-supplied picket number serves only the first transfer order,
                    // because the value is reset after each iteration and later ones draw from the
                    // counter.
                    if (Consts.IsNextRegCounterKey(strPicketNumber))
                    {
                        bNextCounterKey = true;
                        while (bNextCounterKey)
                        {
                            strPicketNumber = Core.GetRegCounterEZ(Core.REG_SUBKEY_ENUM.COUNTERS, "P");
                            // The same search against ICPickets, looking for an unused picket
                            // number.
                            if (!Connection.GetResults("SELECT 1 FROM ICPickets WHERE PicketNumber = " + Basic.SQLQuotedString(strPicketNumber), out rsPicket))
                            {
                                bNextCounterKey = false;
                            }

                            Connection.CloseResults(rsPicket);
                        }
                    }

                    // Create the command object...
                    myCommand = new Command();
                    // The count passed here matches the seven parameters added below.
                    myCommand.SetProcedure("IC_OpenPicket", 7);
                    myCommand.AddString("@vs_UserID", Common.AppUserName, 8);
                    myCommand.AddString("@vs_PicketNumber", strPicketNumber, 15);
                    myCommand.AddID("@vi_TOID", lTOIDs[iIndex]);
                    myCommand.AddID("@vi_WarehouseID", lWarehouseID);
                    myCommand.AddString("@vs_Batch", strBatch, 15);
                    myCommand.AddDate("@vd_Date", dt);
                    // The return value of IC_OpenPicket becomes the picket ID, and each iteration
                    // overwrites it.
                    myCommand.AddID("@ri_PicketID", lPicketID, Command.ParameterDirection.pdReturnValue);
                    Connection.ExecuteCommand(myCommand);
                    lPicketID = myCommand.ParameterInt("@ri_PicketID");
                    myCommand = null;  // NOTE: We must clean up after ourselves and not leave an open SP

                    // Don't let this Next back into the loop
                    strPicketNumber = "(Next)";
                }

                // Everything when A-Okay, so Commit the transaction...
                Connection.CommitTrans(nameof(IC_PostPicket), ref bInTransaction);
            }
            finally
            {
                if (bInTransaction)
                {
                    // Something failed, rollback the transaction
                    Connection.RollbackTrans(nameof(IC_PostPicket), bInTransaction);
                }
            }

            // Reached only when no exception escaped the try block.
            return lPicketID;
        }

        /// <summary>
        /// Closes a picket by calling IC_ClosePicket with status C inside its own transaction.
        /// </summary>
        public static void IC_VoidPicket(int lPicketID)
        {
            bool bInTransaction = false;
            Command myCommand = null;

            try
            {
                //Start the database transaction
                Connection.BeginTrans(nameof(IC_VoidPicket), ref bInTransaction);

                // Create the command object...
                myCommand = new Command();
                // The count passed here matches the three parameters added below.
                myCommand.SetProcedure("IC_ClosePicket", 3);
                myCommand.AddString("@vs_UserID", Common.AppUserName, 8);
                myCommand.AddID("@vi_PicketID", lPicketID);
                myCommand.AddString("@vs_Status", "C", 2);
                Connection.ExecuteCommand(myCommand);
                myCommand = null; // NOTE: We must clean up after ourselves and not leave an open SP

                // Everything when A-Okay, so Commit the transaction...
                Connection.CommitTrans(nameof(IC_VoidPicket), ref bInTransaction);
            }
            finally
            {
                if (bInTransaction)
                {
                    // Something failed, rollback the transaction
                    Connection.RollbackTrans(nameof(IC_VoidPicket), bInTransaction);
                }
            }
        }

        /// <summary>
        /// Runs IC_RecurseMaterials without a transaction and returns the procedure's return value
        /// unchanged.
        /// </summary>
        public static int IC_RecurseMaterials(int lMaterialID, int lParentID)
        {
            int lFoundID = 0;

            // Create the command object...
            Command myCommand = new Command();

            myCommand.SetProcedure("IC_RecurseMaterials", 3);
            myCommand.AddID("@vi_MaterialID", lMaterialID);
            myCommand.AddID("@vi_ParentID", lParentID);
            // lFoundID is only the initial value passed in; the result is read back after
            // execution.
            myCommand.AddID("@vi_FoundID", lFoundID, Command.ParameterDirection.pdReturnValue);
            Connection.ExecuteCommand(myCommand);

            // Retrieve any [out] Parameters
            lFoundID = myCommand.ParameterInt("@vi_FoundID");

            // NOTE: We must clean up after ourselves and not leave an
            // open SP
            myCommand = null;

            return lFoundID;
        }

        /// <summary>
        /// Sets the cost and the update stamp on the ICItemVendors row for one item and vendor
        /// pair, inside its own transaction.
        /// </summary>
        public static void IC_UpdateVendorCost(int lngItemID, int lngVendorID, currency curCost)
        {
            bool bInTransaction = false;

            try
            {
                //Start the database transaction
                Connection.BeginTrans(nameof(IC_UpdateVendorCost), ref bInTransaction);

                // Create the SQLStatement object...
                SQLStatement mySQLStatement = new SQLStatement("ICItemVendors");

                mySQLStatement.addCurrency("Cost", curCost);
                mySQLStatement.addString("UpdatorID", Common.AppUserName);
                mySQLStatement.addPreparedString("LastUpdate", "GETDATE()");
                // Both IDs are bound as parameters rather than concatenated into the condition.
                mySQLStatement.Where.Append("ItemID = [@ItemID] AND VendorID = [@VendorID]");
                mySQLStatement.Where.addID("@ItemID", lngItemID);
                mySQLStatement.Where.addID("@VendorID", lngVendorID);

                Connection.ExecuteStatement(mySQLStatement, SQLStatement.StatementType.stUpdate);

                // Everything when A-Okay, so Commit the transaction...
                Connection.CommitTrans(nameof(IC_UpdateVendorCost), ref bInTransaction);
            }
            finally
            {
                if (bInTransaction)
                {
                    // Something failed, rollback the transaction
                    Connection.RollbackTrans(nameof(IC_UpdateVendorCost), bInTransaction);
                }
            }
        }

        public static int IC_GetItemBinDefaultByWarehouse(int lItemID, int lWarehouseID)
        {
            // Reads the default bin for the item and warehouse where TranType is SOF. Both IDs are
            // ints, so they are appended to the condition as numbers.
            return Connection.GetSingleDBValueNZInt("BinID", "ICItemBinDefaults",
                "ItemID = " + lItemID.ToString() + " AND " +
                "WarehouseID = " + lWarehouseID.ToString() + " AND " +
                "TranType = 'SOF'");
        }

    }

}
