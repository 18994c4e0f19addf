/*
 * Business objects that read and write change order data through the DG.DB connection layer. The
 * objects are change order types, equipment-move detail lines, the change order header that owns
 * those lines, and the link between a note type and a user. CoSHChangeOrder.Load reads the header
 * row and then, for equipment-move orders, rebuilds Details from a joined query that each
 * CoSHCOEquipmentMoveDetail parses. CoSHChangeOrder.Save works inside one transaction: it assigns
 * a number and ID to new orders and writes the header. It then numbers new detail lines, links
 * lines to each other by equipment, saves the live lines, and saves the deleted lines last.
 */
using System;
using System.Runtime.InteropServices;

using DG.DB;
using DG.DB.Utils;
using DG.EA.BL;
using DG.Exceptions;
using DG.Resources;
using DG.Utils;

namespace DG.EA.BL
{
    using DG.Environment;
    #region Change Order Type ------------------------------------------------------------------------------------
    /// <summary>
    /// One row of SHChangeOrderTypes. ChangeOrderTypeID and SystemType have no setters, so they
    /// only change through Load, or through the insert in Save.
    /// </summary>
    public class CoSHChangeOrderType
    {
        /// <summary>
        /// Message group key passed to Strings.MessageStringGet when Save reports a duplicate name.
        /// </summary>
        public const string ME_NAME = "CoSHChangeOrderType";

        /// <summary>
        /// Basic.IDNull means the type has not been saved yet. Save uses this to choose between the
        /// ADD and EDIT rights checks and between insert and update.
        /// </summary>
        private int _iChangeOrderTypeID = Basic.IDNull;
        private string _sChangeOrderType = "";
        private string _sDescription = "";
        /// <summary>
        /// Filled only by Load. When true, Delete does nothing.
        /// </summary>
        private bool _bSystemType = false;
        private bool _bVisibleInEinfo = true;
        private bool _bVisibleInRT = true;
        private bool _bActive = true;

        public CoSHChangeOrderType() { }

        public int ChangeOrderTypeID { get { return _iChangeOrderTypeID; } }
        public string ChangeOrderType { get { return _sChangeOrderType; } set { _sChangeOrderType = value; } }
        public string Description { get { return _sDescription; } set { _sDescription = value; } }
        public bool SystemType { get { return _bSystemType; } }
        public bool VisibleInEinfo { get { return _bVisibleInEinfo; } set { _bVisibleInEinfo = value; } }
        public bool VisibleInRT { get { return _bVisibleInRT; } set { _bVisibleInRT = value; } }
        public bool Active { get { return _bActive; } set { _bActive = value; } }

        /// <summary>
        /// Reads the row whose ID is iID into the fields. If no row matches, every field, the ID
        /// included, keeps its current value.
        /// </summary>
        public void Load(int iID)
        {
            SQLString strSQL = new SQLString();
            strSQL.Append("SELECT * FROM SHChangeOrderTypes WHERE ChangeOrderTypeID = [@ChangeOrderTypeID]");
            strSQL.addID("@ChangeOrderTypeID", iID);

            Results rs;
            if (Connection.ExecuteSQLStringWithRs(strSQL, out rs))
            {
                _iChangeOrderTypeID = rs.FieldValueID("ChangeOrderTypeID");
                _sChangeOrderType = rs.FieldValueString("ChangeOrderType");
                _sDescription = rs.FieldValueString("Description");
                _bSystemType = rs.FieldValueBool("SystemType");
                _bVisibleInEinfo = rs.FieldValueBool("VisibleInEinfo");
                _bVisibleInRT = rs.FieldValueBool("VisibleInRT");
                _bActive = rs.FieldValueBool("Active");
            }

            // The results are closed whether or not the query returned a row.
            _ = Connection.CloseResults(rs);
        }

        /// <summary>
        /// Checks rights, rejects a duplicate name for new records, then updates the row by ID or
        /// inserts it and keeps the new ID. A failed rights check or a duplicate name throws before
        /// anything is written.
        /// </summary>
        public void Save()
        {
            if (_iChangeOrderTypeID == Basic.IDNull)
            {
                Core.CheckRights("SHChangeOrderTypes", Core.CO_RIGHTS_ENUM.ADD);
            }
            else
            {
                Core.CheckRights("SHChangeOrderTypes", Core.CO_RIGHTS_ENUM.EDIT);
            }

            SQLString strSQL = new SQLString();
            strSQL.Append("SELECT CAST(1 AS BIT) FROM SHChangeOrderTypes WHERE ChangeOrderType = [@ChangeOrderType]");
            strSQL.addString("@ChangeOrderType", _sChangeOrderType);
            // Only an insert is blocked. The lookup does not exclude the record's own row, so an
            // existing record saved under its unchanged name would always match itself.
            if (Connection.GetSingleDBValueNZBool(strSQL.getSQLString()) && _iChangeOrderTypeID == Basic.IDNull)
            {
                throw new InformationalException(Strings.MessageStringGet(ME_NAME, "TheChangeOrderTypeSchangeordertypeAlreadyExists", _sChangeOrderType));
            }

            SQLStatement sqlStatement = new SQLStatement("SHChangeOrderTypes");
            sqlStatement.addString("ChangeOrderType", _sChangeOrderType);
            sqlStatement.addString("Description", _sDescription);
            // SystemType is always written as false, whatever value was loaded.
            sqlStatement.addBool("SystemType", false);
            sqlStatement.addBool("VisibleInEinfo", _bVisibleInEinfo);
            sqlStatement.addBool("VisibleInRT", _bVisibleInRT);
            sqlStatement.addBool("Active", _bActive);
            sqlStatement.addString("UpdatorID", Common.AppUserName);
            // LastUpdate is given the expression GETDATE() rather than a client-side DateTime.
            sqlStatement.addPreparedString("LastUpdate", "GETDATE()");

            if (_iChangeOrderTypeID != Basic.IDNull)
            {
                sqlStatement.Where.Append("ChangeOrderTypeID = [@ChangeOrderTypeID]");
                sqlStatement.Where.addID("@ChangeOrderTypeID", _iChangeOrderTypeID);
                _ = Connection.ExecuteStatement(sqlStatement, SQLStatement.StatementType.Update);
            }
            else
            {
                // The creator columns are written only on insert, so an update keeps the original
                // creator and create date.
                sqlStatement.addString("CreatorID", Common.AppUserName);
                sqlStatement.addPreparedString("CreateDate", "GETDATE()");

                // The value returned by the insert becomes the object's ID, so a later Save on the
                // same object updates instead of inserting again.
                _iChangeOrderTypeID = Connection.ExecuteStatement(sqlStatement, SQLStatement.StatementType.Insert);
            }
        }

        /// <summary>
        /// Removes the row by ID. For a system type it returns quietly, with no exception.
        /// </summary>
        public void Delete()
        {
            if (!_bSystemType)
            {
                SQLStatement sqlStatement = new SQLStatement("SHChangeOrderTypes");
                sqlStatement.Where.Append("ChangeOrderTypeID = [@ChangeOrderTypeID]");
                sqlStatement.Where.addID("@ChangeOrderTypeID", _iChangeOrderTypeID);
                _ = Connection.ExecuteStatement(sqlStatement, SQLStatement.StatementType.Delete);
            }
        }
    }

    #endregion ---------------------------------------------------------------------------------------------------

    #region Change Order Equipment Move Detail -------------------------------------------------------------------

    /// <summary>
    /// One line of SHCOEquipmentMoveDetails: a piece of equipment moving from a source customer
    /// location to a destination customer location, optionally linked to another line in the same
    /// order. _iChangeOrderID, _iDetailID and _bDeleted come from ChangeOrderBaseDetail. The ID
    /// setters look up display text at once, while Load takes that text from the joined query.
    /// </summary>
    public class CoSHCOEquipmentMoveDetail : ChangeOrderBaseDetail
    {
        private int _iEquipmentID = Basic.IDNull;
        private string _sEquipmentNumber = "";
        private string _sItem = "";
        private string _sSerialNumber = "";
        private string _sStatus = "";
        private int _iSrcLocationID = Basic.IDNull;
        private string _sSrcLocation = "";
        private string _sSrcLocationRemarks = "";
        private int _iDestLocationID = Basic.IDNull;
        private string _sDestLocation = "";
        private string _sDestLocationRemarks = "";
        /// <summary>
        /// Equipment of another line in the same change order. CoSHChangeOrder.Save turns it into
        /// LinkedDetailID.
        /// </summary>
        private int _iLinkedEquipmentID = Basic.IDNull;
        private string _sLinkedEquipmentNumber = "";
        /// <summary>
        /// Not loaded from the database. CoSHChangeOrder.Save recomputes it before every save of
        /// the lines.
        /// </summary>
        private int _iLinkedDetailID = Basic.IDNull;

        /// <summary>
        /// A non-null value fetches the equipment number, item and serial number. If the lookup
        /// finds no row, nothing changes, not even the ID. IDNull clears the ID and all three
        /// texts.
        /// </summary>
        public int EquipmentID
        {
            get => _iEquipmentID;
            set
            {
                if (value != Basic.IDNull)
                {
                    SQLString strSQL = new SQLString();
                    strSQL.Append("SELECT e.EquipmentNumber, i.Item, e.SerialNumber FROM SCEquipments e INNER JOIN ICItems i ON e.ItemID = i.ItemID WHERE e.EquipmentID = [@EquipmentID]");
                    strSQL.addID("@EquipmentID", value);
                    if (Connection.ExecuteSQLStringWithRs(strSQL, out Results rs))
                    {
                        _sEquipmentNumber = rs.FieldValueString("EquipmentNumber");
                        _sItem = rs.FieldValueString("Item");
                        _sSerialNumber = rs.FieldValueString("SerialNumber");
                        _iEquipmentID = value;
                    }
                }
                else
                {
                    _sEquipmentNumber = "";
                    _sItem = "";
                    _sSerialNumber = "";
                    _iEquipmentID = Basic.IDNull;
                }
            }
        }

        public string EquipmentNumber => _sEquipmentNumber;

        public string Item => _sItem;

        public string SerialNumber => _sSerialNumber;

        public string Status { get => _sStatus; set => _sStatus = value; }

        /// <summary>
        /// A location is an ARCustomers row, and SrcLocation shows its CustomerNumber. Unlike
        /// EquipmentID, the ID is stored whatever the lookup returns.
        /// </summary>
        public int SrcLocationID
        {
            get => _iSrcLocationID;
            set
            {
                if (value != Basic.IDNull)
                {
                    _sSrcLocation = Connection.GetSingleDBValueString("SELECT CustomerNumber FROM ARCustomers WHERE CustomerID = " + value.ToString());
                    _iSrcLocationID = value;
                }
                else
                {
                    _sSrcLocation = "";
                    _iSrcLocationID = Basic.IDNull;
                }
            }
        }

        public string SrcLocation => _sSrcLocation;

        public string SrcLocationRemarks { get => _sSrcLocationRemarks; set => _sSrcLocationRemarks = value; }

        /// <summary>
        /// Same pattern as SrcLocationID, for the destination customer.
        /// </summary>
        public int DestLocationID
        {
            get => _iDestLocationID;
            set
            {
                if (value != Basic.IDNull)
                {
                    _sDestLocation = Connection.GetSingleDBValueString("SELECT CustomerNumber FROM ARCustomers WHERE CustomerID = " + value.ToString());
                    _iDestLocationID = value;
                }
                else
                {
                    _sDestLocation = "";
                    _iDestLocationID = Basic.IDNull;
                }
            }
        }

        public string DestLocation => _sDestLocation;

        public string DestLocationRemarks { get => _sDestLocationRemarks; set => _sDestLocationRemarks = value; }

        /// <summary>
        /// Stores the ID and looks up its equipment number from SCEquipments. IDNull clears both.
        /// </summary>
        public int LinkedEquipmentID
        {
            get => _iLinkedEquipmentID;
            set
            {
                if (value != Basic.IDNull)
                {
                    _sLinkedEquipmentNumber = Connection.GetSingleDBValueString("SELECT EquipmentNumber FROM SCEquipments WHERE EquipmentID = " + value.ToString());
                    _iLinkedEquipmentID = value;
                }
                else
                {
                    _sLinkedEquipmentNumber = "";
                    _iLinkedEquipmentID = Basic.IDNull;
                }
            }
        }

        internal int LinkedDetailID { get => _iLinkedDetailID; set => _iLinkedDetailID = value; }

        /// <summary>
        /// Settable on its own, so the text can differ from what LinkedEquipmentID would look up.
        /// </summary>
        public string LinkedEquipmentNumber { get => _sLinkedEquipmentNumber; set => _sLinkedEquipmentNumber = value; }

        /// <summary>
        /// Reads the current row of the joined query in CoSHChangeOrder.Load. EquipmentNumber,
        /// Item, SerialNumber, SrcLocation, DestLocation and the linked columns are join aliases,
        /// not detail-table columns. The linked values and the remarks use NZ readers because the
        /// partner join is a LEFT JOIN and may give nulls. Status is trimmed of surrounding
        /// whitespace.
        /// </summary>
        public override void Load(Results rs)
        {
            _iChangeOrderID = rs.FieldValueInt("ChangeOrderID");
            _iDetailID = rs.FieldValueInt("DetailID");
            _iEquipmentID = rs.FieldValueInt("EquipmentID");
            _sEquipmentNumber = rs.FieldValueString("EquipmentNumber");
            _sItem = rs.FieldValueString("Item");
            _sSerialNumber = rs.FieldValueString("SerialNumber");
            _sStatus = rs.FieldValueString("Status").Trim();
            _iSrcLocationID = rs.FieldValueInt("SrcLocationID");
            _sSrcLocation = rs.FieldValueString("SrcLocation");
            _sSrcLocationRemarks = rs.NZFieldValueString("SrcLocationRemarks");
            _iDestLocationID = rs.FieldValueInt("DestLocationID");
            _sDestLocation = rs.FieldValueString("DestLocation");
            _sDestLocationRemarks = rs.NZFieldValueString("DestLocationRemarks");
            _iLinkedEquipmentID = rs.NZFieldValueInt("LinkedEquipmentID");
            _sLinkedEquipmentNumber = rs.NZFieldValueString("LinkedEquipmentNumber");
        }

        /// <summary>
        /// Gives a DetailID only to lines that have none. iNewDetailID is a running counter shared
        /// across the calls for one order. Each new line takes the larger of counter + 1 and the
        /// database max + 1. Example: the counter starts at -1 and the stored max is 4, so the
        /// first new line gets max(0, 5) = 5 and the second gets max(6, 5) = 6. This works because
        /// nothing is written between these calls.
        /// </summary>
        internal void GetNewDetailID(int iChangeOrderID, ref int iNewDetailID)
        {
            if (_iDetailID == Basic.IDNull)
            {
                // Each call runs the max query again. The running counter is what keeps two new
                // lines in one save from getting the same ID.
                iNewDetailID = Math.Max(iNewDetailID + 1, Connection.GetSingleDBValueInt("SELECT COALESCE(MAX(DetailID),0) + 1 FROM SHCOEquipmentMoveDetails WHERE ChangeOrderID = " + iChangeOrderID.ToString()));
                _iDetailID = iNewDetailID;
            }
        }

        /// <summary>
        /// A deleted line removes its row by its stored keys. Otherwise the line inserts under the
        /// parent ID passed in when it has never been saved, or updates by its keys. GetNewDetailID
        /// must run first so an inserted line has a DetailID. Returns the DetailID.
        /// </summary>
        public override int Save(int iChangeOrderID)
        {
            SQLStatement sqlStatement = new SQLStatement("SHCOEquipmentMoveDetails");

            if (_bDeleted)
            {
                sqlStatement.Where.Append("ChangeOrderID = [@ChangeOrderID] AND DetailID = [@DetailID]");
                sqlStatement.Where.addInt("@ChangeOrderID", _iChangeOrderID);
                sqlStatement.Where.addInt("@DetailID", _iDetailID);
                _ = Connection.ExecuteStatement(sqlStatement, SQLStatement.StatementType.Delete);
            }
            else
            {
                sqlStatement.addInt("EquipmentID", _iEquipmentID);
                sqlStatement.addString("Status", _sStatus);
                sqlStatement.addInt("SrcLocationID", _iSrcLocationID);
                sqlStatement.addZNString("SrcLocationRemarks", _sSrcLocationRemarks);
                sqlStatement.addInt("DestLocationID", _iDestLocationID);
                sqlStatement.addZNString("DestLocationRemarks", _sDestLocationRemarks);
                // The partner line's DetailID is stored here. The loading query joins it back to
                // the partner row to get LinkedEquipmentID.
                sqlStatement.addZNInt("ConjugateLinkedDetailID", _iLinkedDetailID);
                sqlStatement.addString("UpdatorID", Common.AppUserName);
                sqlStatement.addPreparedString("LastUpdate", "GETDATE()");
                if (_iChangeOrderID == Basic.IDNull)
                {
                    sqlStatement.addInt("ChangeOrderID", iChangeOrderID);
                    sqlStatement.addString("CreatorID", Common.AppUserName);
                    sqlStatement.addPreparedString("CreateDate", "GETDATE()");
                    sqlStatement.addInt("DetailID", _iDetailID);
                    _ = Connection.ExecuteStatement(sqlStatement, SQLStatement.StatementType.Insert, false);
                    // The parent ID is recorded only after the insert, so the next Save of this
                    // line takes the update branch.
                    _iChangeOrderID = iChangeOrderID;
                }
                else
                {
                    // The key columns are written back with their current values and are also used
                    // in the WHERE clause.
                    sqlStatement.addInt("ChangeOrderID", _iChangeOrderID);
                    sqlStatement.addInt("DetailID", _iDetailID);
                    sqlStatement.Where.Append("ChangeOrderID = [@ChangeOrderID] AND DetailID = [@DetailID]");
                    sqlStatement.Where.addInt("@ChangeOrderID", _iChangeOrderID);
                    sqlStatement.Where.addInt("@DetailID", _iDetailID);
                    _ = Connection.ExecuteStatement(sqlStatement, SQLStatement.StatementType.Update);
                }
            }

            return _iDetailID;
        }
    }
    #endregion ---------------------------------------------------------------------------------------------------

    #region Change Order -----------------------------------------------------------------------------------------
    /// <summary>
    /// Change order header stored in SHChangeOrders, together with its Details collection. Only
    /// TYPE_EQUIPMENT_MOVE orders load or save details. Orders of any other type save only the
    /// header.
    /// </summary>
    public class CoSHChangeOrder
    {
        /// <summary>
        /// Default type for a new order and the only type whose details are handled.
        /// </summary>
        public const int TYPE_EQUIPMENT_MOVE = 1;
        public const string ME_NAME = "CoSHChangeOrder";

        private int _iChangeOrderID = Basic.IDNull;
        private string _sChangeOrderNumber = "";
        private DateTime _dtDate = Basic.DateNull;
        private int _iApplyToID = Basic.IDNull;
        private int _iChangeOrderTypeID = TYPE_EQUIPMENT_MOVE;
        private int _iChangeOrderStatusID = 1;
        private string _sAssignedToID = "";
        private DateTime _dtRequiredDate = Basic.DateNull;
        private DateTime _dtCloseDate = Basic.DateNull;
        private int _iCustomerID = Basic.IDNull;
        private int _iInvoiceID = Basic.IDNull;
        private int _iReportID = Basic.IDNull;
        private int _iCallID = Basic.IDNull;
        private string _sDescription = "";
        private string _sRemarks = "";

        public ChangeOrderBaseDetails Details { get; set; } = new ChangeOrderBaseDetails();

        /// <summary>
        /// A new order is dated now and numbered "(Next)". Save passes that text to
        /// Consts.IsNextRegCounterKey to decide whether to draw a number from the registry counter.
        /// </summary>
        public CoSHChangeOrder()
        {
            _dtDate = DateTime.Now;
            _sChangeOrderNumber = "(Next)";
        }

        public int CustomerID { get => _iCustomerID; set => _iCustomerID = value; }

        public int ChangeOrderTypeID { get => _iChangeOrderTypeID; set => _iChangeOrderTypeID = value; }

        public int ChangeOrderStatusID { get => _iChangeOrderStatusID; set => _iChangeOrderStatusID = value; }

        public string Description { get => _sDescription; set => _sDescription = value; }

        public string ChangeOrderNumber { get => _sChangeOrderNumber; set => _sChangeOrderNumber = value; }

        public DateTime Date { get => _dtDate; set => _dtDate = value; }

        public string AssignedToID { get => _sAssignedToID; set => _sAssignedToID = value; }

        public DateTime RequiredDate { get => _dtRequiredDate; set => _dtRequiredDate = value; }

        public DateTime CloseDate { get => _dtCloseDate; set => _dtCloseDate = value; }

        public string Remarks { get => _sRemarks; set => _sRemarks = value; }

        /// <summary>
        /// Header fields are set only if a row with iChangeOrderID exists. Details are always
        /// cleared. They are then reloaded for that ID when the current type, loaded or left over,
        /// is equipment move.
        /// </summary>
        public void Load(int iChangeOrderID)
        {
            SQLString strSQL = new SQLString();
            strSQL.Append("SELECT * FROM SHChangeOrders WHERE ChangeOrderID = [@ChangeOrderID]");
            strSQL.addID("@ChangeOrderID", iChangeOrderID);
            if (Connection.ExecuteSQLStringWithRs(strSQL, out Results rsMaster))
            {
                _iChangeOrderID = iChangeOrderID;
                _sChangeOrderNumber = rsMaster.FieldValueString("ChangeOrderNumber");
                _dtDate = rsMaster.FieldValueDateTime("Date");
                _iApplyToID = rsMaster.NZFieldValueInt("ApplyToID");
                _iChangeOrderTypeID = rsMaster.FieldValueInt("ChangeOrderTypeID");
                _iChangeOrderStatusID = rsMaster.FieldValueInt("ChangeOrderStatusID");
                _sAssignedToID = rsMaster.NZFieldValueString("AssignedToID");
                _dtRequiredDate = rsMaster.NZFieldValueDateTime("ReqDate");
                _dtCloseDate = rsMaster.NZFieldValueDateTime("CloseDate");
                _iCustomerID = rsMaster.FieldValueInt("CustomerID");
                _iInvoiceID = rsMaster.NZFieldValueInt("InvoiceID");
                _iReportID = rsMaster.NZFieldValueInt("ReportID");
                _iCallID = rsMaster.NZFieldValueInt("CallID");
                _sDescription = rsMaster.FieldValueString("Description");
                _sRemarks = rsMaster.FieldValueString("Remarks");

            }
            _ = Connection.CloseResults(rsMaster);
            // Cleared even when no header row was found, so lines from an earlier load never
            // remain.
            Details.Clear();
            if (_iChangeOrderTypeID == TYPE_EQUIPMENT_MOVE)
            {
                strSQL.Reset();
                // Because of the INNER JOINs, a detail whose equipment, item, source or
                // destination row is missing is not returned. The two LEFT JOINs follow
                // ConjugateLinkedDetailID to the partner line in the same order and then to that
                // line's equipment.
                strSQL.Append("SELECT emd.*, e.EquipmentNumber, i.Item, e.SerialNumber, src.CustomerNumber [SrcLocation], dest.CustomerNumber [DestLocation], linkedEquipment.EquipmentID [LinkedEquipmentID], linkedEquipment.EquipmentNumber [LinkedEquipmentNumber] FROM SHCOEquipmentMoveDetails emd INNER JOIN SCEquipments e ON emd.EquipmentID = e.EquipmentID INNER JOIN ICItems i ON e.ItemID = i.ItemID INNER JOIN ARCustomers src ON emd.SrcLocationID = src.CustomerID INNER JOIN ARCustomers dest ON emd.DestLocationID = dest.CustomerID LEFT JOIN SHCOEquipmentMoveDetails linkedDetail ON emd.ChangeOrderID = linkedDetail.ChangeOrderID AND emd.ConjugateLinkedDetailID = linkedDetail.DetailID LEFT JOIN SCEquipments linkedEquipment ON linkedDetail.EquipmentID = linkedEquipment.EquipmentID WHERE emd.ChangeOrderID = [@ChangeOrderID]");
                strSQL.addID("@ChangeOrderID", iChangeOrderID);
                if (Connection.ExecuteSQLStringWithRs(strSQL, out Results rs))
                {
                    while (rs.HasMoreRecords())
                    {
                        // Each loaded line has its ChangeOrderID set from the row, so saving it
                        // later updates rather than inserts.
                        ChangeOrderBaseDetail detail = new CoSHCOEquipmentMoveDetail();
                        detail.Load(rs);
                        Details.Add(detail);
                        rs.MoveNext();
                    }
                }
                _ = Connection.CloseResults(rs);
            }
        }

        /// <summary>
        /// Saves the header and, for equipment-move orders, every detail line, then returns the
        /// order ID. There is no catch, so any exception propagates. The finally block calls
        /// RollbackTrans whenever bTransChild is still true at exit.
        /// </summary>
        public int Save()
        {
            bool bTransChild = false;
            try
            {
                Connection.BeginTrans("SHChangeOrder", ref bTransChild);
                if (_iChangeOrderID == Basic.IDNull)
                {
                    Core.CheckRights("SHChangeOrders", Core.CO_RIGHTS_ENUM.ADD);
                    // A new order drawing from the counter takes one value per loop pass. It keeps
                    // drawing until no row has that number.
                    if (Consts.IsNextRegCounterKey(_sChangeOrderNumber))
                    {
                        SQLString strSQLExist = new SQLString();
                        bool gotDuplicateKey = true;

                        while (gotDuplicateKey)     // to prevent counter not updated
                        {
                            _sChangeOrderNumber = Core.GetRegCounterEZ(Core.REG_SUBKEY_ENUM.CHANGE_ORDER, "CO");
                            strSQLExist.Reset();
                            strSQLExist.Append("SELECT 1 FROM SHChangeOrders WHERE ChangeOrderNumber = [@ChangeOrderNumber]");
                            strSQLExist.addString("@ChangeOrderNumber", _sChangeOrderNumber);
                            // A number counts as free when the existence query returns no row.
                            if (!Connection.ExecuteSQLStringWithRs(strSQLExist, out Results rsTmp))
                            {
                                gotDuplicateKey = false;
                            }
                            _ = Connection.CloseResults(rsTmp);
                        }
                    }
                }
                else
                {
                    Core.CheckRights("SHChangeOrders", Core.CO_RIGHTS_ENUM.EDIT);
                }

                // Excludes the order's own row. For a new order the ID is IDNull, so the number is
                // checked against every row. This also catches a number typed in by the user.
                SQLString strSQL = new SQLString();
                strSQL.Append("SELECT CAST(1 AS BIT) FROM SHChangeOrders WHERE ChangeOrderNumber = [@ChangeOrderNumber] AND ChangeOrderID <> [@ChangeOrderID]");
                strSQL.addString("@ChangeOrderNumber", _sChangeOrderNumber);
                strSQL.addInt("@ChangeOrderID", _iChangeOrderID);
                if (Connection.GetSingleDBValueNZBool(strSQL.getSQLString()))
                {
                    throw new InformationalException(Strings.MessageStringGet(ME_NAME, "TheChangeOrderNumberSchangeordernumberAlreadyExists", _sChangeOrderNumber));
                }

                SQLStatement sqlStatement = new SQLStatement("SHChangeOrders");
                sqlStatement.addString("ChangeOrderNumber", _sChangeOrderNumber);
                sqlStatement.addDateTime("Date", _dtDate);
                sqlStatement.addZNInt("ApplyToID", _iApplyToID);
                sqlStatement.addInt("ChangeOrderTypeID", _iChangeOrderTypeID);
                sqlStatement.addInt("ChangeOrderStatusID", _iChangeOrderStatusID);
                sqlStatement.addZNString("AssignedToID", _sAssignedToID);
                sqlStatement.addZNDate("ReqDate", _dtRequiredDate);
                sqlStatement.addZNDate("CloseDate", _dtCloseDate);
                sqlStatement.addInt("CustomerID", _iCustomerID);
                sqlStatement.addZNInt("InvoiceID", _iInvoiceID);
                sqlStatement.addZNInt("ReportID", _iReportID);
                sqlStatement.addZNInt("CallID", _iCallID);
                sqlStatement.addString("Description", _sDescription);
                sqlStatement.addString("Remarks", _sRemarks);
                sqlStatement.addString("UpdatorID", Common.AppUserName);
                sqlStatement.addPreparedString("LastUpdate", "GETDATE()");
                if (_iChangeOrderID == Basic.IDNull)
                {
                    // The new ID comes from Core.GetCounter and is inserted explicitly. The object
                    // keeps it only after the insert returns.
                    int iNewId = Core.GetCounter("SHChangeOrders", "ChangeOrderID");
                    sqlStatement.addInt("ChangeOrderID", iNewId);
                    sqlStatement.addString("CreatorID", Common.AppUserName);
                    sqlStatement.addPreparedString("CreateDate", "GETDATE()");
                    _ = Connection.ExecuteStatement(sqlStatement, SQLStatement.StatementType.Insert, false);
                    _iChangeOrderID = iNewId;
                }
                else
                {
                    sqlStatement.Where.Append("ChangeOrderID = [@ChangeOrderID]");
                    sqlStatement.Where.addID("@ChangeOrderID", _iChangeOrderID);
                    _ = Connection.ExecuteStatement(sqlStatement, SQLStatement.StatementType.Update);
                }

                if (_iChangeOrderTypeID == TYPE_EQUIPMENT_MOVE)
                {
                    // Starting at -1 makes the first new line's ID max(0, stored max + 1). That is
                    // never below the next free number in the database.
                    int iNewDetailID = -1;
                    // Deleted lines get no new DetailID, so a removed line that was never saved
                    // keeps IDNull.
                    for (int ii = 0; ii < Details.Count; ii++)
                    {
                        if (!Details[ii].Deleted)
                        {
                            ((CoSHCOEquipmentMoveDetail)Details[ii]).GetNewDetailID(_iChangeOrderID, ref iNewDetailID);
                        }
                    }

                    // link the linked
                    for (int ii = 0; ii < Details.Count; ii++)
                    {
                        ((CoSHCOEquipmentMoveDetail)Details[ii]).LinkedDetailID = Basic.IDNull;
                        if (!Details[ii].Deleted && ((CoSHCOEquipmentMoveDetail)Details[ii]).LinkedEquipmentID != Basic.IDNull)
                        {
                            // Each match overwrites the previous one, so if several live lines
                            // hold the equipment, the last one in Details wins.
                            for (int jj = 0; jj < Details.Count; jj++)
                            {
                                if (!Details[jj].Deleted && ((CoSHCOEquipmentMoveDetail)Details[ii]).LinkedEquipmentID == ((CoSHCOEquipmentMoveDetail)Details[jj]).EquipmentID)
                                {
                                    ((CoSHCOEquipmentMoveDetail)Details[ii]).LinkedDetailID = ((CoSHCOEquipmentMoveDetail)Details[jj]).DetailID;
                                }
                            }
                        }
                    }

                    // Set when any line is marked deleted. The second pass runs only when this
                    // flag is set.
                    bool bDeletedDetails = false;
                    // commit
                    for (int ii = 0; ii < Details.Count; ii++)
                    {
                        // Live lines are written first, in collection order. A line's link column
                        // may name a partner that is inserted later in the same pass, but all of
                        // this happens inside the same transaction.
                        if (!Details[ii].Deleted)
                        {
                            Details[ii].Save(_iChangeOrderID);
                        }
                        else
                        {
                            bDeletedDetails = true;
                        }
                    }

                    // delete last to prevent fk error
                    if (bDeletedDetails)
                    {
                        for (int ii = 0; ii < Details.Count; ii++)
                        {
                            if (Details[ii].Deleted)
                            {
                                // Save on a deleted line takes its delete branch and removes the
                                // row by its stored keys.
                                Details[ii].Save(_iChangeOrderID);
                            }
                        }

                    }
                }

                // Reached only when every step above succeeded.
                Connection.CommitTrans("SHChangeOrder", ref bTransChild);
            }
            finally
            {
                if (bTransChild)
                {
                    Connection.RollbackTrans("SHChangeOrder", bTransChild);
                }
            }
            // For a new order this is the ID taken from Core.GetCounter.
            return _iChangeOrderID;
        }
    }

    #endregion ---------------------------------------------------------------------------------------------------
}

namespace DG.EA.BL
{
    /// <summary>
    /// Links a user to a note type. Only NoteTypeID and UserID are stored in SHNoteTypeUsers. The
    /// remaining fields are display data gathered from user, agent, employee, department and
    /// technician tables. Values come from the lookup constructor, from LoadRS or from Assign. Load
    /// and PopulateDisplayValues throw instead.
    /// </summary>
    [ProgId("CoSHNoteTypeUser_NET.CoSHNoteTypeUser")]
    public class CoSHNoteTypeUser : ICoCollectable
    {
        private const string ME_NAME = "CoSHNoteTypeUser";

        /// <summary>
        /// Not a table column. The lookup constructor echoes the caller's value back through the
        /// query.
        /// </summary>
        private int _rowID;
        private int _noteTypeID;
        private string _userID;
        private string _userName;
        private int _agentID;
        private string _agentNumber;
        private string _departmentNumber;
        private bool _isEmployee;
        private bool _isTechnician;
        private bool _bDeleted;

        #region Public Property (RVal)

        public int RowID
        {
            get { return _rowID; }
            set { _rowID = value; }
        }

        public int NoteTypeID
        {
            get { return _noteTypeID; }
            set { _noteTypeID = value; }
        }

        public string UserID
        {
            get { return _userID; }
            set { _userID = value; }
        }

        public int AgentID
        {
            get { return _agentID; }
            set { _agentID = value; }
        }

        public string UserName
        {
            get { return _userName; }
            set { _userName = value; }
        }

        public string AgentNumber
        {
            get { return _agentNumber; }
            set { _agentNumber = value; }
        }

        public string DeptNumber
        {
            get { return _departmentNumber; }
            set { _departmentNumber = value; }
        }

        public bool IsEmployee
        {
            get { return _isEmployee; }
            set { _isEmployee = value; }
        }

        public bool IsTechnician
        {
            get { return _isTechnician; }
            set { _isTechnician = value; }
        }

        public bool Deleted
        {
            get { return _bDeleted; }
            set { _bDeleted = value; }
        }

        #endregion

        #region Public Method

        public CoSHNoteTypeUser()
        {
            _rowID = 0;
            _noteTypeID = 0;
            _userID = string.Empty;
            _agentID = 0;
            _agentNumber = string.Empty;
            _departmentNumber = string.Empty;
            _isEmployee = false;
            _isTechnician = false;
        }

        /// <summary>
        /// Looks up the user by ID and echoes rowID and noteTypeID back as constant columns. A null
        /// userID is sent as an empty string. The employee and technician joins require Active = 1,
        /// so an inactive employee reads as false. If no user matches, LoadRS is not called:
        /// strings stay null and numbers stay 0, because this constructor sets no defaults.
        /// </summary>
        public CoSHNoteTypeUser(int rowID, int noteTypeID, string userID)
        {
            SQLString strSQL = new SQLString();
            strSQL.Append("SELECT " + rowID.ToString() + " AS RowID, " + noteTypeID.ToString() + " AS NoteTypeID, u.UserID, u.UserName, a.AgentID, a.AgentNumber, d.DeptNumber, CAST(CASE WHEN e.EmployeeID IS NOT NULL THEN 1 ELSE 0 END AS BIT) AS IsEmployee, CAST(CASE WHEN t.TechnicianID IS NOT NULL THEN 1 ELSE 0 END AS BIT) AS IsTech" + System.Environment.NewLine +
                            "FROM      CoUsers       u" + System.Environment.NewLine +
                            "LEFT JOIN ShAgents      a ON a.UserID = u.UserID" + System.Environment.NewLine +
                            "LEFT JOIN PREmployees   e ON e.EmployeeID = a.AgentID AND e.Active = 1" + System.Environment.NewLine +
                            "LEFT JOIN GLDepts       d ON d.DeptID = e.DeptID" + System.Environment.NewLine +
                            "LEFT JOIN SCTechnicians t ON t.TechnicianID = a.AgentID AND t.Active = 1" + System.Environment.NewLine +
                            "WHERE  u.UserID=[@UserID]");
            strSQL.addString("@UserID", userID ?? string.Empty);

            if (Connection.GetResults(strSQL.getSQLString(), out Results rs))
            {
                LoadRS(rs);
            }

            Connection.CloseResults(rs);
        }

        ~CoSHNoteTypeUser()
        {

        }

        private void Dispose()
        {

        }

        /// <summary>
        /// Compares only the two stored key columns, the same pair Delete uses. Display fields and
        /// RowID are ignored.
        /// </summary>
        public bool Equal(CoSHNoteTypeUser oRVal)
        {
            bool bEqual = (oRVal.NoteTypeID == _noteTypeID) &&
                          (oRVal.UserID == _userID);

            return bEqual;
        }

        /// <summary>
        /// Copies every field except Deleted.
        /// </summary>
        public void Assign(CoSHNoteTypeUser oRVal)
        {
            _rowID = oRVal.RowID;
            _noteTypeID = oRVal.NoteTypeID;
            _userID = oRVal.UserID;
            _userName = oRVal.UserName;
            _agentID = oRVal.AgentID;
            _agentNumber = oRVal.AgentNumber;
            _departmentNumber = oRVal.DeptNumber;
            _isEmployee = oRVal.IsEmployee;
            _isTechnician = oRVal.IsTechnician;
        }

        /// <summary>
        /// The clone starts from the default constructor and takes values through Assign, so its
        /// Deleted flag is always false.
        /// </summary>
        public CoSHNoteTypeUser Clone()
        {
            CoSHNoteTypeUser oCloned = null;

            oCloned = new CoSHNoteTypeUser();

            oCloned.Assign(this);

            return oCloned;
        }

        /// <summary>
        /// Deletes the SHNoteTypeUsers row identified by this object's NoteTypeID and UserID.
        /// </summary>
        public void Delete()
        {
            string strSQL = string.Empty;
            SQLStatement statement = new SQLStatement();

            statement.Reset("SHNoteTypeUsers");
            statement.Where.Append("NoteTypeID = [@NoteTypeID]");
            statement.Where.Append("UserID = [@UserID]");

            statement.Where.addInt("@NoteTypeID", _noteTypeID);
            statement.Where.addString("@UserID", _userID);

            Connection.ExecuteStatement(statement, DG.DB.SQLStatement.StatementType.Delete);

            statement = null;
        }

        /// <summary>
        /// Resets to the default-constructor values and also clears Deleted. _userName is left as
        /// it was.
        /// </summary>
        public void InitializeValues()
        {
            _rowID = 0;
            _noteTypeID = 0;
            _userID = string.Empty;
            _agentID = 0;
            _agentNumber = string.Empty;
            _departmentNumber = string.Empty;
            _isEmployee = false;
            _isTechnician = false;
            _bDeleted = false;
        }

        public void PopulateDisplayValues()
        {
            throw new ApplicationException("JQD: unexpected call to CoSHNoteTypeUser.PopulateDisplayValues!");
        }

        /// <summary>
        /// Expects the column names and aliases produced by the lookup constructor, such as IsTech.
        /// AgentID and the later columns use NZ readers because they come from LEFT JOINs. Always
        /// returns true.
        /// </summary>
        public bool LoadRS(Results rs)
        {
            _rowID = rs.FieldValueID("RowID");
            _noteTypeID = rs.FieldValueInt("NoteTypeID");
            _userID = rs.FieldValueString("UserID");
            _userName = rs.FieldValueString("UserName");
            _agentID = rs.NZFieldValueInt("AgentID");
            _agentNumber = rs.NZFieldValueString("AgentNumber");
            _departmentNumber = rs.NZFieldValueString("DeptNumber");
            _isEmployee = rs.NZFieldValueBool("IsEmployee");
            _isTechnician = rs.NZFieldValueBool("IsTech");

            return true;
        }

        public bool Load(int lID)
        {
            throw new ApplicationException("JQD: unexpected call to CoSHNoteTypeUser.Load()!");
        }

        /// <summary>
        /// Inserts only NoteTypeID and UserID, inside its own transaction, and always returns 0.
        /// The display fields, RowID and Deleted are not written.
        /// </summary>
        public int Save()
        {
            int result = 0;
            bool bTransChild = false;
            SQLStatement statement = new SQLStatement();

            try
            {
                Connection.BeginTrans("CoSHNoteTypeUser_Save", ref bTransChild);

                statement.Reset("SHNoteTypeUsers");
                statement.addInt("NoteTypeID", _noteTypeID);
                statement.addString("UserID", _userID);
                Connection.ExecuteStatement(statement, SQLStatement.StatementType.Insert);

                Connection.CommitTrans("CoSHNoteTypeUser_Save", ref bTransChild);
            }
            finally
            {
                if (bTransChild)
                    Connection.RollbackTrans("CoSHNoteTypeUser_Save", bTransChild);
            }

            return result;
        }
        #endregion

    }
}
