/*
 * Holds one equipment build header and its detail lines. Load reads them from SCEquipmentBuilds
 * and SCEquipmentBuildDetails, and Save writes both back in one transaction. Save rewrites the
 * header, replaces every detail row and records equipment history. It can also move the built
 * equipment to NewEquipItemID and, for an order-linked build, allocate its serial to the order bin
 * and reprice it. The linked equipment and the tracking list are built lazily and cached.
 * TrackingEquipments must be read before Save for history to be written, and ClearEquipment or
 * ClearTrackingEquipments force a rebuild.
 */
using System;
using DG.Utils;
using DG.DB;
using DG.DB.Utils;
using DG.Exceptions;

using static DG.DB.Connection;
using static DG.DB.Command;

namespace DG.EA.BL
{
    using DG.Environment;
    /// <summary>
    /// Contains the equipment build header information
    /// </summary>
    [System.Runtime.InteropServices.ProgId("CoSCEquipmentBuild_NET.CoSCEquipmentBuild")]
    public class CoSCEquipmentBuild
    {
        #region "     Structure:  Constructors, Destructor, & Regions    "

        //-</ Private CONSTANTS >------------------------------------------

        private const string ME_NAME = "CoSCEquipmentBuild";

        //-</ Private Variables, Local to Instance >------------------------

        private int _lBuildID;
        /// <summary>
        /// A value greater than 0 is not required here; get_Equipment passes it to
        /// SC_GetLinkedEquipment, and UpdateEquipItem updates this equipment.
        /// </summary>
        private int _lEquipmentID;
        private int _lBranchID;
        private string _sBuildNumber = string.Empty;
        /// <summary>
        /// Starts as Basic.DateNull until set or loaded; Save writes it as the header Date and
        /// passes it to the history save.
        /// </summary>
        private DateTime _dBuildDate = Basic.DateNull;
        private int _lWarehouseID;
        private int _lBinID;
        private int _lMfgID;
        private int _lTransferID;
        /// <summary>
        /// IDNull means no sales order link; SODetailBinID is the switch that
        /// Serialized_EntryTypeID, Save and UpdateEquipItem check before every order-related step.
        /// </summary>
        private int _iSOID = Basic.IDNull;
        private int _iSODetailBinID = Basic.IDNull;
        /// <summary>
        /// Created on first read of Details, so callers never get null from Details even after it
        /// is set to null.
        /// </summary>
        private CoSCEquipmentBuildDetails _oDetails;
        /// <summary>
        /// Filled only by LoadTrackingEquipments and left null when equipment tracking is disabled;
        /// Save writes history only when this list exists and is non-empty.
        /// </summary>
        private CoSCTrackingEquipments _objTrEquipments;

        /// <summary>
        /// Cached result of get_Equipment; it stays until ClearEquipment, so later changes to
        /// EquipmentID or SODetailBinID do not reach an already fetched object.
        /// </summary>
        private CoSCEquipment _oSCEquipment;
        /// <summary>
        /// Passed by reference to SC_GetLinkedEquipment, which may change it; set to true by
        /// get_Equipment(true) and reset by ClearEquipment.
        /// </summary>
        private bool _bFirstEquipCalled;
        private string _sLinkedTransactionNumber = "";
        /// <summary>
        /// Only matters together with a set SODetailBinID: then Save allocates the serial and may
        /// reprice the order bin, and the entry type becomes 113.
        /// </summary>
        private bool _bSerialNumberNeedToBeAllocated;

        #endregion

        #region "     Properties    "

        public int Period { get; set; }

        public int DatePeriod { get; set; }

        /// <summary>
        /// Read-only. Load and the insert in Save set it, and a failed Save of a new build resets
        /// it to 0. A value of 0 means the build has not been inserted, which makes Save insert.
        /// </summary>
        public int BuildID => _lBuildID;

        public int EquipmentID
        {
            get { return _lEquipmentID; }
            set { _lEquipmentID = value; }
        }

        public int BranchID
        {
            get
            {
                return _lBranchID;
            }
            set
            {
                _lBranchID = value;
            }
        }

        public string BuildNumber
        {
            get
            {
                return _sBuildNumber;
            }
            set
            {
                _sBuildNumber = value;
            }
        }

        public string Description { get; set; } = string.Empty;
        public DateTime BuildDate
        {
            get
            {
                return _dBuildDate;
            }
            set
            {
                _dBuildDate = value;
            }
        }

        public int WarehouseID
        {
            get
            {
                return _lWarehouseID;
            }
            set
            {
                _lWarehouseID = value;
            }
        }

        public int BinID
        {
            get
            {
                return _lBinID;
            }
            set
            {
                _lBinID = value;
            }
        }

        public int MfgID
        {
            get
            {
                return _lMfgID;
            }
            set
            {
                _lMfgID = value;
            }
        }

        public int TransferID
        {
            get
            {
                return _lTransferID;
            }
            set
            {
                _lTransferID = value;
            }
        }

        public int SOID
        {
            get
            {
                return _iSOID;
            }
            set
            {
                _iSOID = value;
            }
        }

        public int SODetailBinID
        {
            get
            {
                return _iSODetailBinID;
            }
            set
            {
                _iSODetailBinID = value;
            }
        }

        /// <summary>
        /// When not IDNull, Save moves the built equipment to this item through UpdateEquipItem,
        /// and LoadTrackingEquipments adds a history note about the change.
        /// </summary>
        public int NewEquipItemID { get; set; } = Basic.IDNull;

        public string LinkedTransactionNumber
        {
            get
            {
                return _sLinkedTransactionNumber;
            }
            set
            {
                _sLinkedTransactionNumber = value;
            }
        }

        public bool SerialNumberNeedToBeAllocated
        {
            get
            {
                return _bSerialNumberNeedToBeAllocated;
            }
            set
            {
                _bSerialNumberNeedToBeAllocated = value;
            }
        }

        /// <summary>
        /// Lazily creates an empty collection, so Load, CreateDetail and Save can add or iterate
        /// without a null check.
        /// </summary>
        public CoSCEquipmentBuildDetails Details
        {
            get
            {
                if (null == _oDetails)
                {
                    _oDetails = new CoSCEquipmentBuildDetails();
                }
                return _oDetails;
            }
            set
            {
                _oDetails = value;
            }
        }

        /// <summary>
        /// Builds the tracking list on first read; when tracking is disabled the field stays null,
        /// so every read retries the load and returns null.
        /// </summary>
        public CoSCTrackingEquipments TrackingEquipments
        {
            get
            {
                if (null == _objTrEquipments)
                {
                    LoadTrackingEquipments();
                }
                return _objTrEquipments;
            }
        }

        /// <summary>Get the Equipment Entry Type based on whether it is associate with an order or not</summary>
        /// <returns>Entry type associated with the object</returns>
        /// <remarks>If an order is supplying serials then the context for this component is different it is also applicable if
        ///          the serial issue is being treated as an allocation. Otherwise its just a normal serial issue.</remarks>
        public int Serialized_EntryTypeID
        {
            get
            {
                // Example: SODetailBinID 42 with allocation requested gives 113; the same order
                // link without allocation, or no link at all, gives 110.
                if (SODetailBinID != Basic.IDNull && _bSerialNumberNeedToBeAllocated)
                {
                    return 113;
                }
                else
                {
                    return 110;
                }
            }
        }

        /// <summary>
        /// Fetches the linked equipment once and caches it; bPosting only sets the first-call flag
        /// before the fetch, so it changes nothing once the cache is filled. The call passes -1 and
        /// blank strings for the item and serial arguments together with the current EquipmentID
        /// and entry type.
        /// </summary>
        public CoSCEquipment get_Equipment(bool bPosting)
        {
            if (bPosting)
            {
                _bFirstEquipCalled = true;
            }
            if (null == _oSCEquipment)
            {
                SCLibrary.SC_GetLinkedEquipment(-1, Serialized_EntryTypeID, ref _bFirstEquipCalled, ref _oSCEquipment, "", -1,
                                                        EquipmentID, "");
            }
            return _oSCEquipment;
        }
        /// <summary>
        /// Same as get_Equipment(false): returns or fills the cache without setting the posting
        /// flag.
        /// </summary>
        public CoSCEquipment get_Equipment()
        {
            return get_Equipment(false);
        }

        #endregion //Properties

        #region "     Methods: Public    "

        /// <summary>
        /// Adds the new empty detail to Details before returning it, so the caller fills in an
        /// object already in the collection and Save will write it.
        /// </summary>
        public CoSCEquipmentBuildDetail CreateDetail()
        {
            CoSCEquipmentBuildDetail oSCEquipmentBuildDetail = null;
            CoSCEquipmentBuildDetail oSCEquipmentBuildDetailRtn;

            oSCEquipmentBuildDetail = new CoSCEquipmentBuildDetail();
            Details.Add(oSCEquipmentBuildDetail);
            oSCEquipmentBuildDetailRtn = oSCEquipmentBuildDetail;
            oSCEquipmentBuildDetail = null;

            return oSCEquipmentBuildDetailRtn;
        }

        /// <summary>
        /// Reads the header row and then all detail rows for lBuildID. If no header row exists, the
        /// header fields and BuildID keep their prior values, yet the detail query still runs and
        /// appends any rows found. Details is appended to without being cleared first.
        /// </summary>
        public void Load(int lBuildID)
        {
            CoSCEquipmentBuildDetail oSCEquipmentBuildDetail = null;
            Results oRS = null;
            SQLString oSQL = null;
            oSQL = new SQLString();

            oSQL.Append("SELECT * FROM SCEquipmentBuilds WHERE BuildID = [@BuildID]");
            oSQL.addInt("@BuildID", lBuildID);
            if (ExecuteSQLStringWithRs(oSQL, out oRS))
            {
                // BuildID is set only when the header row is found, which makes a later Save
                // update this row instead of inserting.
                _lBuildID = lBuildID;
                EquipmentID = oRS.FieldValueInt("EquipmentID");
                BranchID = oRS.FieldValueInt("BranchID");
                Period = oRS.FieldValueInt("Period");
                DatePeriod = oRS.FieldValueInt("DatePeriod");
                BuildNumber = oRS.FieldValueString("BuildNumber");
                BuildDate = oRS.FieldValueDateTime("Date");
                WarehouseID = oRS.NZFieldValueInt("WarehouseID");
                BinID = oRS.NZFieldValueInt("BinID");
                MfgID = oRS.NZFieldValueInt("MfgID");
                TransferID = oRS.NZFieldValueInt("TransferID");
                Description = oRS.FieldValueString("Description");
            }
            CloseResults(oRS);

            // The SQL text is reset and @BuildID is added again for the detail query.
            oSQL.Reset();
            // Left joins keep detail rows that have no item or no equipment; item, equipment
            // number, equipment serial, make and model come from the joined tables for display
            // only and are not saved back.
            oSQL.Append("SELECT d.*, " +
                        "   i.Item [Item]," +
                        "   i.Description [ItemDescription]," +
                        "   e.EquipmentNumber [EquipmentNumber]," +
                        "   e.SerialNumber [EquipmentSN]," +
                        "   ma.Description [MakeName]," +
                        "   m.Description [ModelName]" +
                        " FROM SCEquipmentBuildDetails d" +
                        "    LEFT JOIN ICItems i ON i.ItemID = d.ItemID" +
                        "    LEFT JOIN SCEquipments e ON e.EquipmentID = d.EquipmentID" +
                        "    LEFT JOIN ICModels m ON m.ModelID = e.ModelID" +
                        "    LEFT JOIN ICMakes ma ON ma.MakeID = m.MakeID" +
                        "  WHERE d.BuildID = [@BuildID]");
            oSQL.addInt("@BuildID", lBuildID);
            if (ExecuteSQLStringWithRs(oSQL, out oRS))
            {
                while (oRS.HasMoreRecords())
                {
                    oSCEquipmentBuildDetail = new CoSCEquipmentBuildDetail();
                    oSCEquipmentBuildDetail.BuildID = oRS.FieldValueInt("BuildID");
                    oSCEquipmentBuildDetail.EquipmentID = oRS.NZFieldValueInt("EquipmentID");
                    oSCEquipmentBuildDetail.ItemID = oRS.FieldValueInt("ItemID");
                    oSCEquipmentBuildDetail.Quantity = oRS.FieldValueInt("Quantity");
                    oSCEquipmentBuildDetail.SerialNumber = oRS.FieldValueString("SerialNumber");
                    oSCEquipmentBuildDetail.Consumed = oRS.FieldValueBool("Consumed");
                    oSCEquipmentBuildDetail.WarehouseID = oRS.NZFieldValueInt("WarehouseID");
                    oSCEquipmentBuildDetail.BinID = oRS.NZFieldValueInt("BinID");
                    oSCEquipmentBuildDetail.Cost = oRS.FieldValueCurrency("Cost");
                    oSCEquipmentBuildDetail.MfgMaterialDetailID = oRS.NZFieldValueInt("MfgMaterialDetailID");
                    oSCEquipmentBuildDetail.TransferDetailID = oRS.NZFieldValueInt("TransferDetailID");
                    oSCEquipmentBuildDetail.Item = oRS.FieldValueString("Item");
                    oSCEquipmentBuildDetail.ItemDescription = oRS.FieldValueString("ItemDescription");
                    oSCEquipmentBuildDetail.EquipmentNumber = oRS.NZFieldValueString("EquipmentNumber");
                    // For lines tied to equipment, the serial from SCEquipments replaces the one
                    // stored on the detail row; with EquipmentID 0 the detail's own SerialNumber
                    // stays.
                    if (oSCEquipmentBuildDetail.EquipmentID > 0)
                    {
                        oSCEquipmentBuildDetail.SerialNumber = oRS.FieldValueString("EquipmentSN");
                    }
                    oSCEquipmentBuildDetail.MakeName = oRS.NZFieldValueString("MakeName");
                    oSCEquipmentBuildDetail.ModelName = oRS.NZFieldValueString("ModelName");
                    Details.Add(oSCEquipmentBuildDetail);
                    oSCEquipmentBuildDetail = null;
                    oRS.MoveNext();
                }
            }
            CloseResults(oRS);
            oRS = null;
            oSQL = null;
        }

        /// <summary>
        /// Writes the build in one transaction and returns its BuildID; exceptions propagate after
        /// the rollback in the finally block. Order cost data and the build number are resolved
        /// before the transaction begins. Header, detail rows, history, the item change, allocation
        /// and the order bin update all run inside it, so a failure in any of them rolls all back.
        /// </summary>
        public int Save()
        {
            int lRtn = 0;  // Return code
            bool bTrans = false;  // Transfer code set to off
            SQLStatement oSQL = null;  // SQL statement
            // Remembered so a rollback resets _lBuildID to 0 only for a build that was new when
            // Save began.
            bool bNewBuild = (BuildID == 0);
            try
            {
                Results oRS = null;
                // These defaults mean no repricing: unless the order line says otherwise, only the
                // serial number is written to the order bin later.
                bool bUseBaseOutCost = true;
                currency cOutCostRate = (currency)0;
                currency cActualCost = (currency)0;
                // Order cost data is read only for an order-linked build that allocates its
                // serial.
                if (SODetailBinID != Basic.IDNull)
                {
                    if (_bSerialNumberNeedToBeAllocated)
                    {
                        SQLString oSQLServerString = new SQLString();
                        oRS = null;
                        oSQLServerString.Append("SELECT sd.UseBaseOutCost, sd.OutCostRate ");
                        oSQLServerString.Append(" FROM SOOrderDetails sd ");
                        oSQLServerString.Append("     INNER JOIN SOOrderDetailBins sdb ON sdb.SOID = sd.SOID AND sdb.DetailID = sd.DetailID");
                        oSQLServerString.Append(" WHERE sdb.SODetailBinID = [@SODetailBinID]");
                        oSQLServerString.addInt("@SODetailBinID", SODetailBinID);
                        if (ExecuteSQLStringWithRs(oSQLServerString, out oRS))
                        {
                            bUseBaseOutCost = oRS.FieldValueBool("UseBaseOutCost");
                            cOutCostRate = oRS.FieldValueCurrency("OutCostRate");
                        }
                        CloseResults(oRS);

                        // The actual cost comes from the serial-number record under the linked
                        // equipment's current item and serial, read before UpdateEquipItem can
                        // change that item.
                        if (!bUseBaseOutCost)
                        {
                            oSQLServerString.Reset();
                            oSQLServerString.Append("SELECT Cost ");
                            oSQLServerString.Append(" FROM ICSerialNumbers ");
                            oSQLServerString.Append(" WHERE ItemID = [@ItemID] AND SerialNumber = [@SerialNumber]");
                            oSQLServerString.addInt("@ItemID", get_Equipment().ItemID);
                            oSQLServerString.addString("@SerialNumber", get_Equipment().SerialNumber);
                            if (ExecuteSQLStringWithRs(oSQLServerString, out oRS))
                            {
                                cActualCost = oRS.FieldValueCurrency("Cost");
                            }
                            CloseResults(oRS);
                        }
                    }
                }

                oRS = null;
                // When BuildNumber is the next-counter key, numbers are drawn from
                // Core.GetRegCounterEZ until one is found that no row in SCEquipmentBuilds already
                // uses; any other BuildNumber is saved as given.
                bool bNextReg = Consts.IsNextRegCounterKey(BuildNumber);
                if (bNextReg)
                {
                    // Generate a new RegCounter
                    while (bNextReg)
                    {
                        BuildNumber = Core.GetRegCounterEZ(Core.REG_SUBKEY_ENUM.EquipmentBuild, "EquipmentBuild");
                        SQLString oSQLBuildNumber = new SQLString();
                        oSQLBuildNumber.Append("SELECT 1 FROM SCEquipmentBuilds WHERE BuildNumber = [@BuildNumber]");
                        oSQLBuildNumber.addString("@BuildNumber", BuildNumber);
                        // No row returned means the number is free and ends the loop; a taken
                        // number draws another.
                        if (!ExecuteSQLStringWithRs(oSQLBuildNumber, out oRS))
                        {
                            bNextReg = false;
                        }
                        CloseResults(oRS);
                    }
                }
                oRS = null;
                // bTrans is passed by reference so the finally block can tell whether a rollback
                // is still needed.
                BeginTrans("CoSCEquipmentBuildSaveEquipmentBuild", ref bTrans);

                oSQL = new SQLStatement();
                oSQL.Reset("SCEquipmentBuilds");
                oSQL.addInt("EquipmentID", EquipmentID);
                oSQL.addString("BuildNumber", BuildNumber);
                oSQL.addInt("BranchID", BranchID);
                oSQL.addString("Description", Description);
                oSQL.addDate("Date", BuildDate);
                oSQL.addInt("Period", Period);
                oSQL.addInt("DatePeriod", DatePeriod);
                // Every build header is stored with transaction type 66; the same value is passed
                // to the equipment history save below.
                oSQL.addInt("TransactionTypeID", 66);
                oSQL.addZNInt("WarehouseID", WarehouseID);
                oSQL.addZNInt("BinID", BinID);
                oSQL.addZNInt("MfgID", MfgID);
                oSQL.addZNInt("TransferID", TransferID);
                oSQL.addZNInt("NewEquipItemID", NewEquipItemID);
                oSQL.addString("UpdatorID", Common.AppUserName);
                oSQL.addPreparedString("LastUpdate", "GETDATE()");
                // A BuildID of 0 inserts and takes the new ID returned by ExecuteStatement; any
                // other value updates that row.
                if (BuildID == 0)
                {
                    oSQL.addString("CreatorID", Common.AppUserName);
                    oSQL.addPreparedString("CreateDate", "GETDATE()");
                    _lBuildID = ExecuteStatement(oSQL, SQLStatement.StatementType.smInsert, true);
                }
                else
                {
                    oSQL.Where.Append("BuildID = [@BuildID]");
                    oSQL.Where.addInt("@BuildID", BuildID);
                    ExecuteStatement(oSQL, SQLStatement.StatementType.smUpdate, false);
                }

                // Detail rows are replaced, not merged: all existing rows for this build are
                // deleted and the collection is reinserted with DetailID numbered from 1 in
                // collection order, e.g. three lines become DetailIDs 1, 2 and 3.
                // LoadTrackingEquipments uses the same lLoop + 1 numbering for
                // TrackingTransDetailID.
                oSQL.Reset("SCEquipmentBuildDetails");
                oSQL.Where.Append("BuildID = [@BuildID]");
                oSQL.Where.addInt("@BuildID", BuildID);
                ExecuteStatement(oSQL, SQLStatement.StatementType.smDelete, false);
                for (int i = 0; i < Details.Count; i++)
                {
                    oSQL.Reset("SCEquipmentBuildDetails");
                    oSQL.addInt("BuildID", BuildID);
                    oSQL.addInt("DetailID", i + 1);
                    oSQL.addZNInt("EquipmentID", Details[i].EquipmentID);
                    oSQL.addInt("ItemID", Details[i].ItemID);
                    oSQL.addInt("Quantity", Details[i].Quantity);
                    oSQL.addString("SerialNumber", Details[i].SerialNumber);
                    oSQL.addBool("Consumed", Details[i].Consumed);
                    oSQL.addZNInt("WarehouseID", Details[i].WarehouseID);
                    oSQL.addZNInt("BinID", Details[i].BinID);
                    oSQL.addCurrency("Cost", Details[i].Cost);
                    oSQL.addZNInt("MfgMaterialDetailID", Details[i].MfgMaterialDetailID);
                    oSQL.addZNInt("TransferDetailID", Details[i].TransferDetailID);
                    oSQL.addString("CreatorID", Common.AppUserName);
                    oSQL.addString("UpdatorID", Common.AppUserName);
                    oSQL.addPreparedString("CreateDate", "GETDATE()");
                    oSQL.addPreparedString("LastUpdate", "GETDATE()");
                    ExecuteStatement(oSQL, SQLStatement.StatementType.smInsert, false);
                }
                oSQL = null;
                // History is written only if TrackingEquipments was read before Save; a null or
                // empty list skips this step.
                if (null != _objTrEquipments && _objTrEquipments.Count > 0)
                {
                    // Build date, number, period, transaction type 66 and BuildID are passed so
                    // the history entries refer back to this build.
                    CoDBUtilities.EquipmentHistoryTracking_Save(ref _objTrEquipments, BuildDate, BuildNumber, Period, 66, "", BuildID);
                }

                // Runs after the history save and before allocation, so the allocation below can
                // find the serial under NewEquipItemID.
                UpdateEquipItem();
                if (SODetailBinID != Basic.IDNull)
                {
                    if (_bSerialNumberNeedToBeAllocated)
                    {
                        Command oCmd = new Command();
                        oCmd.SetProcedure("IC_SerialNumberSetAllocated", 9);
                        // After UpdateEquipItem the equipment belongs to NewEquipItemID, so the
                        // serial is allocated under that item when set, otherwise under the linked
                        // equipment's item.
                        if (NewEquipItemID != Basic.IDNull)
                        {
                            oCmd.AddInt("@vi_ItemID", NewEquipItemID);
                        }
                        else
                        {
                            oCmd.AddInt("@vi_ItemID", get_Equipment().ItemID);
                        }

                        // The serial is sent with a length of 64, as is the linked transaction
                        // number.
                        oCmd.AddString("@vs_SerialNumber", get_Equipment().SerialNumber, 64);
                        oCmd.AddBool("@vb_Allocate", true);
                        oCmd.AddBool("@vb_AllocateForReturn", false);
                        oCmd.AddString("@vs_UserID", Common.AppUserName, 16);
                        oCmd.AddString("@vs_LinkedTransactionNumber", LinkedTransactionNumber, 64);
                        oCmd.AddInt("@vi_SOID", SOID);
                        oCmd.AddInt("@vi_CallID", 0);
                        oCmd.AddInt("@vi_GroupReservationID", Basic.IDNull);
                        ExecuteCommand(oCmd);
                        oCmd = null;

                        // The order bin always gets the equipment's serial; its out costs are
                        // recalculated only when the order line does not use base out cost.
                        SQLString oSQLServerString = new SQLString();
                        oSQLServerString.Append("UPDATE SOOrderDetailBins SET ");
                        if (!bUseBaseOutCost)
                        {
                            oSQLServerString.Append("SerialNumber = [@SerialNumber], ");
                            // Example: ActualCost 200, Quantity 2, ConvFactor 1, OutCostRate 0.25
                            // gives OutCost 200/2*1.25 = 125.00 and OutCostExtended 200*1.25 =
                            // 250.00, rounded to 2 places. An overridden out cost keeps OutCost
                            // and sets the extended value to OutCost times the converted quantity.
                            // A zero converted quantity keeps the old unit values, while
                            // CalculatedOutCost is recomputed even when overridden.
                            oSQLServerString.Append("OutCost = ROUND(CASE WHEN OverrideOutCost = 0 AND (Quantity * ConvFactor) <> 0 THEN ([@ActualCost]/(Quantity * ConvFactor)) * (1 + [@OutCostRate]) ELSE OutCost END,2),");
                            oSQLServerString.Append("OutCostExtended = ROUND(CASE WHEN OverrideOutCost = 0 THEN ([@ActualCost]) * (1 + [@OutCostRate]) ELSE OutCost * (Quantity * ConvFactor) END,2),");
                            oSQLServerString.Append("CalculatedOutCost = ROUND(CASE WHEN (Quantity * ConvFactor) <> 0 THEN ([@ActualCost]/(Quantity * ConvFactor)) * (1 + [@OutCostRate]) ELSE CalculatedOutCost END,2)");
                        }
                        else
                        {
                            oSQLServerString.Append("SerialNumber = [@SerialNumber] ");
                        }
                        oSQLServerString.Append(" WHERE SODetailBinID = [@SODetailBinID]");
                        oSQLServerString.addInt("@SODetailBinID", SODetailBinID);
                        oSQLServerString.addString("@SerialNumber", get_Equipment().SerialNumber);
                        if (!bUseBaseOutCost)
                        {
                            oSQLServerString.addDouble("@ActualCost", (double)cActualCost);
                            oSQLServerString.addDouble("@OutCostRate", (double)cOutCostRate);
                        }
                        ExecuteSQLString(oSQLServerString);
                    }
                }

                // BuildID is captured before the commit and returned once the commit has run.
                lRtn = BuildID;
                CommitTrans("CoSCEquipmentBuildSaveEquipmentBuild", ref bTrans);
            }
            // Send Transaction for rollback, if equipment build was not saved
            finally
            {
                // bTrans still set here means the commit was not reached; a new build gets BuildID
                // 0 back so a retry inserts again rather than updating a row the rollback removed.
                if (bTrans)
                {
                    RollbackTrans("CoSCEquipmentBuildSaveEquipmentBuild", bTrans);
                    if (bNewBuild)
                    {
                        _lBuildID = 0;
                    }
                }
            }
            return lRtn;
        }

        /// <summary>
        /// Called from Save inside its transaction; does nothing while NewEquipItemID is IDNull. In
        /// one batched SQL string it sets the equipment's item, serial lookup and model, plus, for
        /// an order-linked build, the status whose entry name is 'Allocated'. It refreshes
        /// descriptions on lines of active contracts and on calls that have reports and are not in
        /// status X or I. With an order link it also changes the item on the order bin and order
        /// line.
        /// </summary>
        private void UpdateEquipItem()
        {
            if (NewEquipItemID != Basic.IDNull)
            {
                SQLString oSQLStr = new SQLString();
                oSQLStr.Append("UPDATE SCEquipments SET ");
                oSQLStr.Append("ItemID = [@NewEquipItemID], ");
                // SerialNumberID is looked up by the new item and the equipment's current serial,
                // so the serial record must already exist under the new item, otherwise the
                // subquery gives NULL.
                oSQLStr.Append("SerialNumberID = (SELECT LookupID FROM ICSerialNumbers WHERE ItemID = [@NewEquipItemID] AND SerialNumber = [@NewSerialNumber]),");
                if (SODetailBinID != Basic.IDNull)
                {
                    oSQLStr.Append("StatusID = (SELECT ShEntryTypeID FROM ShEntryTypes WHERE TypeID = 3 AND EntryName = 'Allocated'),");
                }
                oSQLStr.Append("ModelID = (SELECT ModelID FROM ICItems WHERE ItemID = [@NewEquipItemID])");
                oSQLStr.Append(" WHERE EquipmentID = [@EquipmentID]  ");

                oSQLStr.Append("UPDATE cd SET ");
                oSQLStr.Append("Description = i.Description ");
                oSQLStr.Append("FROM SCContractDetails cd INNER JOIN SCContracts c ON c.ContractID = cd.ContractID");
                oSQLStr.Append(" INNER JOIN ICItems i ON i.ItemID = [@NewEquipItemID]");
                oSQLStr.Append(" WHERE cd.EquipmentID = [@EquipmentID] AND c.Active = 1 ");

                oSQLStr.Append("UPDATE cl SET ");
                oSQLStr.Append("EquipDescription = i.Description, ");
                oSQLStr.Append("EquipModelID = i.ModelID ");
                oSQLStr.Append("FROM SCCalls cl INNER JOIN SCQReports r ON r.CallID = cl.CallID AND cl.Status NOT IN('X','I')");
                oSQLStr.Append(" INNER JOIN ICItems i ON i.ItemID = [@NewEquipItemID]");
                oSQLStr.Append(" WHERE cl.EquipmentID = [@EquipmentID]  ");

                if (SODetailBinID != Basic.IDNull)
                {
                    oSQLStr.Append("UPDATE b SET ");
                    oSQLStr.Append("ItemID = [@NewEquipItemID] ");
                    oSQLStr.Append("FROM SOOrderDetailBins b WHERE b.SODetailBinID = [@SODetailBinID]  ");
                    oSQLStr.Append("UPDATE o SET ");
                    oSQLStr.Append("ItemID = [@NewEquipItemID], ");
                    oSQLStr.Append("Description = i.Description ");
                    oSQLStr.Append("FROM SOOrderDetails o ");
                    oSQLStr.Append("INNER JOIN ICItems i ON i.ItemID = [@NewEquipItemID] ");
                    oSQLStr.Append("INNER JOIN SOOrderDetailBins b ON b.SOID = o.SOID AND b.DetailID = o.DetailID AND b.SODetailBinID = [@SODetailBinID]  ");
                    // This parameter is added only along with the order statements that use it.
                    oSQLStr.addInt("@SODetailBinID", SODetailBinID);
                }

                oSQLStr.addInt("@EquipmentID", EquipmentID);
                oSQLStr.addInt("@NewEquipItemID", NewEquipItemID);
                // Uses the linked equipment's serial; get_Equipment fetches and caches it here if
                // it was not loaded yet.
                oSQLStr.addString("@NewSerialNumber", get_Equipment().SerialNumber);
                ExecuteSQLString(oSQLStr);
            }
        }

        /// <summary>
        /// Drops the cached tracking list so the next TrackingEquipments read rebuilds it from the
        /// current Details and equipment.
        /// </summary>
        public void ClearTrackingEquipments()
        {
            _objTrEquipments = null;
        }

        /// <summary>
        /// Builds the list only when equipment tracking is enabled. The build's own equipment comes
        /// first, with TrackingTransDetailID 0 and quantity 1. Each detail line with equipment
        /// follows, numbered lLoop + 1 to match the DetailID that Save writes. Sub-components are
        /// marked as identified only when the build's own equipment is found.
        /// </summary>
        private void LoadTrackingEquipments()
        {
            CoSCTrackingEquipment oNew = null;        // reused DaType var  
            CoSCEquipment oEquip = null;

            if (CoDBUtilities.ClientRegistry.EquipmentTrackingEnabled)
            {
                _objTrEquipments = new CoSCTrackingEquipments();
                oEquip = get_Equipment();
                if (null != oEquip)
                {
                    oNew = _objTrEquipments.Create();
                    oNew.Equipment = oEquip;
                    oNew.TrackingTransDetailID = 0;
                    oNew.Quantity = 1;
                    oNew.TransBranchID = BranchID;
                    _objTrEquipments.SubComponentsAreIdentified = true;
                    if (NewEquipItemID != Basic.IDNull)
                    {
                        // The note names the new item read from ICItems and the equipment's
                        // current item, read before Save changes it.
                        oNew.SetToInsertEzHistory(Serialized_EntryTypeID, "Equipment item Changed to: " + GetSingleDBValueString("Item", "ICItems", "ItemID = " + NewEquipItemID.ToString()) + " from: " + oEquip.Item, "");
                    }
                    _objTrEquipments.Add(oNew);
                    oNew = null;
                }
                oEquip = null;
                for (int lLoop = 0; lLoop < Details.Count; lLoop++)
                {
                    // Lines without equipment (EquipmentID 0 or below) are skipped, but the index
                    // still advances, so a second line with equipment gets 2 even if the first has
                    // none.
                    if (Details[lLoop].EquipmentID > 0)
                    {
                        oEquip = Details[lLoop].get_Equipment();
                        if (null != oEquip)
                        {
                            oNew = _objTrEquipments.Create();
                            oNew.Equipment = oEquip;
                            oNew.TrackingTransDetailID = lLoop + 1;
                            // The detail's quantity is copied as is, including negative values.
                            oNew.Quantity = Details[lLoop].Quantity;
                            _objTrEquipments.Add(oNew);
                            oNew = null;
                        }
                        oEquip = null;
                    }
                }
            }
        }

        /// <summary>
        /// Calls Clear on the cached equipment before dropping it and resets the first-call flag,
        /// so the next get_Equipment fetches again with the then-current values.
        /// </summary>
        public void ClearEquipment()
        {
            if (null != _oSCEquipment)
            {
                _oSCEquipment.Clear();
            }
            _oSCEquipment = null;
            _bFirstEquipCalled = false;
        }


        #endregion // public methods


        #region "     Destructor    "

        /// <summary>
        /// Finalizer: releases the detail and tracking references and clears the cached equipment;
        /// it does no database work.
        /// </summary>
        ~CoSCEquipmentBuild()
        {
            if (null != _oDetails)
            {
                _oDetails = null;
            }
            _objTrEquipments = null;
            ClearEquipment();
        }

        #endregion
    }
}
