namespace DG.EA.BL
{
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// A work order (ICWorkOrders): an item to produce in a quantity, with the materials it takes
    /// (ICWorkOrderMaterials). A material may in turn be produced by sub work orders, whose
    /// average cost becomes its cost.
    /// </summary>
    [ProgId("CoICWorkOrder_NET.CoICWorkOrder")]
    public class CoICWorkOrder : DG.Utils.ICoCollectable
    {
        private const string ME_NAME = "CoICWorkOrder";
        private int _lngWorkOrderID = DG.DB.Utils.Basic.IDNull;
        private string _strWorkOrderNumber = "(Next)";
        private string _strBookmark = "";
        private int _lngItemID = DG.DB.Utils.Basic.IDNull;
        private double _dblQuantity;
        private double _dblFinished;
        private double _dblCanceled;
        private CoICWorkOrderMaterials _objMaterials;

        public DateTime TransDate { get; set; } = DG.DB.Utils.Basic.DateNull;
        public int PreAssemblyWarehouseID { get; set; } = DG.DB.Utils.Basic.IDNull;

        /// <summary>
        /// A null result set gives a new work order, numbered on its first Store.
        /// </summary>
        private void Load(DG.DB.Results rs)
        {
            if (rs == null)
            {
                _lngWorkOrderID = DG.DB.Utils.Basic.IDNull;
                _strWorkOrderNumber = "(Next)";
                _lngItemID = DG.DB.Utils.Basic.IDNull;
                _dblQuantity = 0;
                _dblFinished = 0;
                _dblCanceled = 0;
                TransDate = DG.DB.Utils.Basic.DateNull;
                PreAssemblyWarehouseID = DG.DB.Utils.Basic.IDNull;
            }
            else
            {
                _lngWorkOrderID = rs.FieldValueInt("WorkOrderID");
                _strWorkOrderNumber = rs.NZFieldValueString("WorkOrderNumber");
                _lngItemID = rs.NZFieldValueInt("ItemID");
                _dblQuantity = rs.NZFieldValueDouble("Quantity");
                _dblFinished = rs.NZFieldValueDouble("Finished");
                _dblCanceled = rs.NZFieldValueDouble("Canceled");
                TransDate = rs.NZFieldValueDateTime("Date");
                PreAssemblyWarehouseID = rs.NZFieldValueInt("PreAssemblyWarehouseID");
            }
            _strBookmark = CoDBUtilities.MakeRandomKey(new object[] { _lngItemID, _lngWorkOrderID });
            _objMaterials = null;
        }

        /// <summary>
        /// blnPersist marks a work order read on its own rather than as part of a collection.
        /// </summary>
        internal void InitNew(bool blnPersist)
        {
            Load(null);
        }

        internal void InitData(bool blnPersist, DG.DB.Results rs)
        {
            Load(rs);
        }

        public string Bookmark => _strBookmark;
        public int ID => _lngWorkOrderID;
        public int WorkOrderID => _lngWorkOrderID;
        public string WorkOrderNumber => _strWorkOrderNumber;

        public int ItemID
        {
            get { return _lngItemID; }
            set
            {
                // The item is what the order produces, so a stored order keeps it.
                if (_lngWorkOrderID != DG.DB.Utils.Basic.IDNull && value != _lngItemID)
                    throw new DG.Exceptions.InformationalException("The item cannot be changed when updating a work order.");
                _lngItemID = value;
            }
        }

        /// <summary>
        /// The quantity ordered; the materials' extended quantities follow it.
        /// </summary>
        public double Quantity
        {
            get { return _dblQuantity; }
            set
            {
                _dblQuantity = value;
                if (_objMaterials != null)
                    _objMaterials.OrderQuantity = value;
            }
        }

        public double Finished => _dblFinished;
        public double Canceled => _dblCanceled;

        /// <summary>
        /// The cost of the order: the sum of its materials' amounts.
        /// </summary>
        public DG.DB.currency Amount
        {
            get
            {
                DG.DB.currency curAmount = 0;
                for (int i = 0; i < Materials.Count; i++)
                    curAmount = curAmount + Materials[i].Amount;
                return curAmount;
            }
        }

        public CoICWorkOrderMaterials Materials
        {
            get
            {
                if (_objMaterials == null)
                {
                    _objMaterials = new CoICWorkOrderMaterials();
                    if (_lngWorkOrderID == DG.DB.Utils.Basic.IDNull)
                        _objMaterials.InitNew(_lngWorkOrderID);
                    else
                        _objMaterials.InitData(_lngWorkOrderID, "SELECT * FROM ICWorkOrderMaterials WHERE WorkOrderID = " + _lngWorkOrderID.ToString() + " ORDER BY DetailID");
                    _objMaterials.OrderQuantity = _dblQuantity;
                    _objMaterials.OrderFinished = _dblFinished;
                    _objMaterials.OrderCanceled = _dblCanceled;
                }
                return _objMaterials;
            }
        }

        /// <summary>
        /// Writes the order and its materials (a new order gets its ID and number here) and returns
        /// the ID. Module, source and reference tell which transaction the order was made for.
        /// </summary>
        internal int Store(string strModule, string strSource, string strReference)
        {
            DG.DB.SQLStatement sql = new DG.DB.SQLStatement();
            bool bNew = _lngWorkOrderID == DG.DB.Utils.Basic.IDNull;

            if (bNew)
            {
                _lngWorkOrderID = DG.DB.Utils.Core.GetCounter("ICWorkOrders", "WorkOrderID");
                if (DG.Utils.Consts.IsNextRegCounterKey(_strWorkOrderNumber))
                    _strWorkOrderNumber = DG.DB.Utils.Core.GetRegCounterEZ(DG.DB.Utils.Core.REG_SUBKEY_ENUM.TransPrefix, "WO");
            }

            sql.Reset("ICWorkOrders");
            sql.addString("WorkOrderNumber", _strWorkOrderNumber);
            sql.addZNDate("Date", TransDate);
            sql.addInt("ItemID", _lngItemID);
            sql.addDouble("Quantity", _dblQuantity);
            sql.addZNInt("PreAssemblyWarehouseID", PreAssemblyWarehouseID);
            sql.addString("Module", strModule);
            sql.addString("Source", strSource);
            sql.addString("Reference", strReference);
            sql.addString("UpdatorID", DG.Environment.Common.AppUserName);
            sql.addPreparedString("LastUpdate", "GETDATE()");
            if (bNew)
            {
                sql.addInt("WorkOrderID", _lngWorkOrderID);
                sql.addString("CreatorID", DG.Environment.Common.AppUserName);
                DG.DB.Connection.ExecuteStatement(sql, DG.DB.SQLStatement.StatementType.Insert, false);
            }
            else
            {
                sql.Where.Append("WorkOrderID = [@WorkOrderID]");
                sql.Where.addInt("@WorkOrderID", _lngWorkOrderID);
                DG.DB.Connection.ExecuteStatement(sql, DG.DB.SQLStatement.StatementType.Update);
            }

            if (_objMaterials != null)
            {
                // New lines number on from the highest detail ID in use.
                int lngCounter = 0;
                for (int i = 0; i < _objMaterials.Count; i++)
                    if (_objMaterials[i].DetailID != DG.DB.Utils.Basic.IDNull && _objMaterials[i].DetailID > lngCounter)
                        lngCounter = _objMaterials[i].DetailID;
                for (int i = 0; i < _objMaterials.Count; i++)
                {
                    int lngDetailID = _objMaterials[i].Store(_lngWorkOrderID, lngCounter, strModule, strSource, strReference, PreAssemblyWarehouseID);
                    if (lngDetailID > lngCounter)
                        lngCounter = lngDetailID;
                }
            }

            return _lngWorkOrderID;
        }
    }
}
