/*
 * Reads and writes one inventory transfer order header and its detail lines, using either the
 * regular tables or the ICQ variants that QMode selects. Load fills the header from one row, and
 * LoadFromRequest builds an unsaved order from a request, keeping only lines with quantity still
 * open. Details loads the lines of a saved order lazily. Save runs in one transaction: it numbers
 * a new order if needed, inserts or updates the header, then writes each line and renumbers
 * DetailID by position. Cancel marks the remaining quantity of unpicked lines as canceled. Set
 * QMode before touching Details, Load or Save, because the table and key names follow it.
 */
using System;
using DG.DB;
using DG.DB.Utils;
using DG.Utils;

namespace DG.EA.BL
{
    #region CLASS CoICTransferOrder

    /// <summary>
    /// Implementation of CoICTransferOrder
    /// </summary>
    [System.Runtime.InteropServices.ProgId("CoICTransferOrder_NET.CoICTransferOrder")]
    public class CoICTransferOrder : IShipTo
    {
        #region private declarations
        private const string ME_NAME = "CoICTransferOrder";
        /// <summary>
        /// Database key of the loaded order; 0 means the order is unsaved, which Save, Details and
        /// Cancel all test.
        /// </summary>
        private int _lTOID;
        private int _nShipToTypeID;
        private int _nShipToID;
        /// <summary>
        /// Created lazily by Details or replaced by LoadFromRequest. Save writes detail rows only
        /// once this exists.
        /// </summary>
        private CoICTransferOrderDetails _objDetails = null;
        private bool _bQMode;
        #endregion

        #region public properties
        /// <summary>
        /// Method AgentID
        /// </summary>
        public int AgentID
        {
            get;
            set;
        }

        /// <summary>
        /// Method BranchID
        /// </summary>
        public int BranchID
        {
            get;
            set;
        }

        /// <summary>
        /// Method SourceWarehouseID
        /// </summary>
        public int SourceWarehouseID
        {
            get;
            set;
        }

        /// <summary>
        /// Method DestWarehouseID
        /// </summary>
        public int DestWarehouseID
        {
            get;
            set;
        }

        /// <summary>
        /// Method ShipToTypeID
        /// </summary>
        public int ShipToTypeID
        {
            get
            {
                return _nShipToTypeID;
            }
            set
            {
                _nShipToTypeID = value;
            }
        }

        /// <summary>
        /// Method ShipToID
        /// </summary>
        public int ShipToID
        {
            get
            {
                return _nShipToID;
            }
            set
            {
                _nShipToID = value;
            }
        }

        /// <summary>
        /// Method TONumber
        /// </summary>
        public string TONumber
        {
            get;
            // Default placeholder. Save draws a number from the counter only when
            // Consts.IsNextRegCounterKey accepts the current value.
            set;
        } = "(Next)";

        /// <summary>
        /// Method TransDate
        /// </summary>
        public System.DateTime TransDate
        {
            get;
            set;
        } = Basic.DateNull;

        private string _strShipToAttn = string.Empty;

        /// <summary>
        /// Method ShipToAttn
        /// </summary>
        public string ShipToAttn
        {
            get
            {
                return _strShipToAttn;
            }
            set
            {
                _strShipToAttn = value;
            }
        }

        private string _strShipToName = string.Empty;

        /// <summary>
        /// Method ShipToName
        /// </summary>
        public string ShipToName
        {
            get
            {
                return _strShipToName;
            }
            set
            {
                _strShipToName = value;
            }
        }

        private string _strShipToAddress = string.Empty;

        /// <summary>
        /// Method ShipToAddress
        /// </summary>
        public string ShipToAddress
        {
            get
            {
                return _strShipToAddress;
            }
            set
            {
                _strShipToAddress = value;
            }
        }

        private string _strShipToCity = string.Empty;

        /// <summary>
        /// Method ShipToCity
        /// </summary>
        public string ShipToCity
        {
            get
            {
                return _strShipToCity;
            }
            set
            {
                _strShipToCity = value;
            }
        }

        private string _strShipToState = string.Empty;

        /// <summary>
        /// Method ShipToState
        /// </summary>
        public string ShipToState
        {
            get
            {
                return _strShipToState;
            }
            set
            {
                _strShipToState = value;
            }
        }

        private string _strShipToZip = string.Empty;

        /// <summary>
        /// Method ShipToZip
        /// </summary>
        public string ShipToZip
        {
            get
            {
                return _strShipToZip;
            }
            set
            {
                _strShipToZip = value;
            }
        }

        private string _strShipToCountry = string.Empty;

        /// <summary>
        /// Method ShipToCountry
        /// </summary>
        public string ShipToCountry
        {
            get
            {
                return _strShipToCountry;
            }
            set
            {
                _strShipToCountry = value;
            }
        }

        /// <summary>
        /// Method Description
        /// </summary>
        public string Description
        {
            get;
            set;
        } = string.Empty;

        /// <summary>
        /// Method ReqDate
        /// </summary>
        public System.DateTime ReqDate
        {
            get;
            set;
        } = Basic.DateNull;

        /// <summary>
        /// Method Remarks
        /// </summary>
        public string Remarks
        {
            get;
            set;
        } = string.Empty;

        /// <summary>
        /// Method NoteID
        /// </summary>
        public int NoteID
        {
            get;
            set;
        }

        /// <summary>
        /// Method NoteFlag
        /// </summary>
        public int NoteFlag
        {
            get;
            set;
        }
        #endregion

        /// <summary>
        /// Method ID
        /// </summary>
        public int ID
        {
            // Read-only; set by Load and reset to 0 by LoadFromRequest.
            get
            {
                return _lTOID;
            }
        }

        /// <summary>
        /// Method QMode
        /// </summary>
        public bool QMode
        {
            // Write-only switch between the regular and ICQ tables. Details copies it when it
            // first creates the detail list, so later changes do not reach that list.
            set
            {
                _bQMode = value;
            }
        }

        private string GetICTransferOrdersName
        {
            get
            {
                if (!_bQMode)
                {
                    return "ICTransferOrders";
                }
                else
                {
                    return "ICQTransferOrders";
                }
            }
        }

        /// <summary>
        /// Key column name: TOID in the regular tables, TOQID in the ICQ ones.
        /// </summary>
        private string GetTOIDName
        {
            get
            {
                if (!_bQMode)
                {
                    return "TOID";
                }
                else
                {
                    return "TOQID";
                }
            }
        }

        private string GetICTransferOrderDetailsName
        {
            get
            {
                if (!_bQMode)
                {
                    return "ICTransferOrderDetails";
                }
                else
                {
                    return "ICQTransferOrderDetails";
                }
            }
        }

        /// <summary>
        /// Method Details
        /// </summary>
        public CoICTransferOrderDetails Details
        {
            get
            {
                // Created once. For an unsaved order (ID 0) the list starts empty instead of
                // loading.
                if (_objDetails == null)
                {
                    _objDetails = new CoICTransferOrderDetails();
                    _objDetails.QMode = _bQMode;
                    if (_lTOID > 0)
                    {
                        _objDetails.Load(_lTOID);
                    }
                }
                return _objDetails;
            }
        }

        /// <summary>
        /// Method CreateTransferOrderDetail
        /// </summary>
        public CoICTransferOrderDetail CreateTransferOrderDetail()
        {
            CoICTransferOrderDetail objDetail = null;
            objDetail = new CoICTransferOrderDetail();
            // The new line gets the order's mode so it uses the same table set.
            objDetail.QMode = _bQMode;

            return objDetail;
        }

        /// <summary>
        /// Method Load
        /// </summary>
        public bool Load(int lTOID)
        {
            Results rs = null;

            // On a miss the method returns before changing any property, so the object keeps its
            // earlier state.
            if (Connection.GetResults("SELECT * FROM " + GetICTransferOrdersName + " WHERE " + GetTOIDName + " = " + lTOID.ToString(), out rs))
            {
                // A detail list that already exists is not reloaded here; only a first Details
                // access after Load reads this order's lines.
                _lTOID = lTOID;

                TONumber = rs.FieldValueString("TONumber");
                AgentID = rs.NZFieldValueInt("AgentID");
                BranchID = rs.FieldValueInt("BranchID");
                SourceWarehouseID = rs.NZFieldValueInt("SourceWarehouseID");
                DestWarehouseID = rs.NZFieldValueInt("DestWarehouseID");
                ShipToTypeID = rs.NZFieldValueInt("ShipToTypeID");
                ShipToID = rs.NZFieldValueInt("ShipToID");
                TransDate = rs.FieldValueDateTime("Date");
                Description = rs.FieldValueString("Description");
                ReqDate = rs.NZFieldValueDateTime("ReqDate");
                Remarks = rs.FieldValueString("Remarks");
                ShipToName = rs.FieldValueString("ShipToName");
                ShipToAttn = rs.FieldValueString("ShipToAttn");
                ShipToAddress = rs.FieldValueString("ShipToAddress");
                ShipToCity = rs.FieldValueString("ShipToCity");
                ShipToState = rs.FieldValueString("ShipToState");
                ShipToZip = rs.FieldValueString("ShipToZip");
                ShipToCountry = rs.FieldValueString("ShipToCountry");
                // In QMode the note columns are not read, and both note values are set to 0.
                if (!_bQMode)
                {
                    NoteID = rs.NZFieldValueInt("NoteID");
                    NoteFlag = rs.FieldValueInt("NoteFlag");
                }
                else
                {
                    NoteID = 0;
                    NoteFlag = 0;
                }

                Connection.CloseResults(rs);
                return true;
            }

            // This returns false when no row was found.
            return false;
        }

        /// <summary>
        /// Method LoadFromRequest
        /// </summary>
        public bool LoadFromRequest(int lRequestID)
        {
            bool functionReturnValue = false;
            CoICRequest objRequest = null;
            CoICTransferOrderDetail oTransferOrderDetail = null;

            // The request is loaded without checking the outcome. The order becomes a new, unsaved
            // one (ID 0) whose header comes from the request, with source warehouse, ship-to and
            // notes cleared.
            objRequest = new CoICRequest();
            objRequest.Load(lRequestID);

            _lTOID = 0;
            AgentID = objRequest.AgentID;
            BranchID = objRequest.BranchID;
            SourceWarehouseID = 0;
            ShipToTypeID = CoICShipToTypeEnum.None;
            ShipToID = 0;
            Description = objRequest.Description;
            ReqDate = objRequest.ReqDate;
            Remarks = objRequest.Remarks;
            ShipToName = "";
            ShipToAttn = "";
            ShipToAddress = "";
            ShipToCity = "";
            ShipToState = "";
            ShipToZip = "";
            ShipToCountry = "";
            NoteID = 0;
            NoteFlag = 0;

            // Replaces any existing details. Each line's quantity is what the request still has
            // open, and a line with 0 or less is dropped. Example: requested 10, with 4
            // transferred and 6 already on transfer or purchase orders, leaves 0 and is skipped.
            _objDetails = new CoICTransferOrderDetails();
            for (int lRequestDetailIndex = 0; lRequestDetailIndex < objRequest.Details.Count; lRequestDetailIndex++)
            {
                oTransferOrderDetail = new CoICTransferOrderDetail();
                oTransferOrderDetail.LoadFromRequestDetailObject(objRequest.Details[lRequestDetailIndex], lRequestID);
                if (oTransferOrderDetail.Quantity > 0)
                {
                    _objDetails.Add(oTransferOrderDetail);
                }
                oTransferOrderDetail = null;
            }

            objRequest = null;
            // Always true; the request load's outcome is not reported here.
            functionReturnValue = true;
            return functionReturnValue;
        }

        /// <summary>
        /// Method Save
        /// </summary>
        public int Save()
        {
            int lTOID = 0;
            SQLStatement buildSQL = null;
            bool bTrans = false;
            try
            {
                Connection.BeginTrans("Save", ref bTrans);
                Results rs = null;
                bool bPossDone = false;

                lTOID = _lTOID;

                //Generate a new TO number
                if (lTOID == 0)
                {
                    // Only a new order gets a number, and only when TONumber is the counter key.
                    // Counter values are drawn until one is not found in ICTransferOrders: a row
                    // from GetResults means the number is taken, so the loop draws again.
                    if (Consts.IsNextRegCounterKey(TONumber))
                    {
                        bPossDone = true;
                        while (bPossDone)
                        {
                            TONumber = Core.GetRegCounter(0, "Config\\I/C", "TO");
                            if (!Connection.GetResults("SELECT 1 FROM ICTransferOrders WHERE TONumber = " + Basic.SQLQuotedString(TONumber), out rs))
                            {
                                bPossDone = false;
                            }
                            Connection.CloseResults(rs);
                        }
                    }
                }

                //Insert/Update ICTransferOrders
                buildSQL = new SQLStatement();

                // One statement builder serves both insert and update. Columns are added first,
                // then the branch below picks the statement type.
                buildSQL.Reset(GetICTransferOrdersName);
                buildSQL.addString("TONumber", TONumber);
                buildSQL.addZNInt("AgentID", AgentID);
                buildSQL.addInt("BranchID", BranchID);
                buildSQL.addInt("SourceWarehouseID", SourceWarehouseID);
                buildSQL.addZNInt("DestWarehouseID", DestWarehouseID);
                buildSQL.addDate("Date", TransDate);
                buildSQL.addString("Description", Description);
                buildSQL.addZNDate("ReqDate", ReqDate);
                buildSQL.addString("Remarks", Remarks);
                buildSQL.addZNInt("ShipToTypeID", ShipToTypeID);
                buildSQL.addZNInt("ShipToID", ShipToID);
                buildSQL.addString("ShipToName", ShipToName);
                buildSQL.addString("ShipToAttn", ShipToAttn);
                buildSQL.addString("ShipToAddress", ShipToAddress);
                buildSQL.addString("ShipToCity", ShipToCity);
                buildSQL.addString("ShipToState", ShipToState);
                buildSQL.addString("ShipToZip", ShipToZip);
                buildSQL.addString("ShipToCountry", ShipToCountry);
                // Note columns are written only outside QMode. NoteFlag goes in on insert only, so
                // updates leave it unchanged.
                if (!_bQMode)
                {
                    buildSQL.addZNInt("NoteID", NoteID);
                }
                buildSQL.addString("UpdatorID", Environment.Common.AppUserName);
                if (lTOID == 0)
                {
                    if (!_bQMode)
                    {
                        buildSQL.addInt("NoteFlag", NoteFlag);
                    }
                    buildSQL.addString("CreatorID", Environment.Common.AppUserName);
                    // The insert's returned value becomes the order ID that detail rows reference
                    // and that Save returns.
                    lTOID = Connection.ExecuteStatement(buildSQL, SQLStatement.StatementType.Insert, true);
                }
                else
                {
                    // Updates stamp LastUpdate with the database clock and match the row on the
                    // mode's key column.
                    buildSQL.addPreparedString("LastUpdate", "GETDATE()");
                    buildSQL.Where.Append(GetTOIDName + " = [@TOID]");
                    buildSQL.Where.addInt("@TOID", lTOID);
                    Connection.ExecuteStatement(buildSQL, SQLStatement.StatementType.Update);
                }

                //Insert/Update ICTransferOrderDetails
                if (_objDetails != null)
                {
                    for (int lTransferOrderDetailIndex = 0; lTransferOrderDetailIndex < Details.Count; lTransferOrderDetailIndex++)
                    {
                        buildSQL = new SQLStatement();

                        buildSQL.Reset(GetICTransferOrderDetailsName);
                        // A new line (DetailID 0) gets the parent key and is inserted; an existing
                        // line is updated by its current DetailID.
                        if (Details[lTransferOrderDetailIndex].DetailID == 0)
                        {
                            buildSQL.addInt(GetTOIDName, lTOID);
                        }
                        // DetailID is rewritten as the one-based position. Example: stored lines
                        // with DetailIDs 1 and 3, at positions 0 and 1, are saved as 1 and 2, with
                        // the second updated WHERE DetailID = 3.
                        buildSQL.addInt("DetailID", lTransferOrderDetailIndex + 1);
                        buildSQL.addInt("ItemID", Details[lTransferOrderDetailIndex].ItemID);
                        buildSQL.addDouble("Quantity", Details[lTransferOrderDetailIndex].Quantity);
                        buildSQL.addDouble("Canceled", Details[lTransferOrderDetailIndex].Canceled);
                        buildSQL.addString("UM", Details[lTransferOrderDetailIndex].UM);
                        buildSQL.addInt("WarehouseID", Details[lTransferOrderDetailIndex].WarehouseID);
                        buildSQL.addZNInt("BinID", Details[lTransferOrderDetailIndex].BinID);
                        // Each line stores the header's source warehouse rather than a value of
                        // its own.
                        buildSQL.addZNInt("SourceWarehouseID", SourceWarehouseID);
                        buildSQL.addZNInt("RequestID", Details[lTransferOrderDetailIndex].RequestID);
                        buildSQL.addZNInt("RequestDetailID", Details[lTransferOrderDetailIndex].RequestDetailID);
                        buildSQL.addZNInt("CallID", Details[lTransferOrderDetailIndex].CallID);
                        buildSQL.addZNInt("CallMaterialBinID", Details[lTransferOrderDetailIndex].CallMaterialBinID);
                        buildSQL.addZNInt("SOID", Details[lTransferOrderDetailIndex].SOID);
                        buildSQL.addZNInt("SODetailBinID", Details[lTransferOrderDetailIndex].SODetailBinID);
                        buildSQL.addString("LinkedTransactionNumber", Details[lTransferOrderDetailIndex].LinkedTransactionNumber);
                        buildSQL.addString("UpdatorID", Environment.Common.AppUserName);
                        if (Details[lTransferOrderDetailIndex].DetailID == 0)
                        {
                            buildSQL.addString("CreatorID", Environment.Common.AppUserName);
                            Connection.ExecuteStatement(buildSQL, SQLStatement.StatementType.Insert, false);
                        }
                        else
                        {
                            buildSQL.addPreparedString("LastUpdate", "GETDATE()");
                            buildSQL.Where.Append(GetTOIDName + " = [@TOID] AND DetailID = [@DetailID]");
                            buildSQL.Where.addInt("@TOID", lTOID);
                            buildSQL.Where.addInt("@DetailID", Details[lTransferOrderDetailIndex].DetailID);
                            Connection.ExecuteStatement(buildSQL, SQLStatement.StatementType.Update);
                        }
                    }
                }

                // bTrans goes by ref to BeginTrans and CommitTrans. If an exception leaves it
                // true, the finally block rolls back the header and all detail writes together.
                Connection.CommitTrans("Save", ref bTrans);
                return lTOID;
            }
            finally
            {
                if (bTrans)
                {
                    Connection.RollbackTrans("Save", bTrans);
                }
            }
        }

        /// <summary>
        /// Method Cancel
        /// </summary>
        public bool Cancel(ref int lTOID)
        {
            string strSQL = string.Empty;
            bool bTrans = false;
            try
            {
                // An argument of 0 falls back to this order's ID, and because the parameter is by
                // ref, that ID is passed back to the caller.
                if (lTOID == 0)
                {
                    lTOID = _lTOID;
                }
                // Only lines with Picketed = 0 change, and their Canceled becomes the
                // untransferred rest. Example: Quantity 10 with Transfered 4 gives Canceled 6. The
                // statement names the regular detail table and TOID column whatever QMode is.
                strSQL = "UPDATE ICTransferOrderDetails SET Canceled = Quantity - Transfered WHERE Picketed = 0 AND TOID = " + lTOID.ToString();

                Connection.BeginTrans("Cancel", ref bTrans);
                Connection.Execute(strSQL);
                Connection.CommitTrans("Cancel", ref bTrans);
                // True once committed; an error propagates as an exception after the rollback in
                // finally.
                return true;
            }
            finally
            {
                if (bTrans)
                {
                    Connection.RollbackTrans("Cancel", bTrans);
                }
            }
        }
    }
    #endregion
}
