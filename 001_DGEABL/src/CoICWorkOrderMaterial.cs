namespace DG.EA.BL
{
    using System;
    using System.Runtime.InteropServices;

    [ProgId("CoICWorkOrderMaterial_NET.CoICWorkOrderMaterial")]
    public class CoICWorkOrderMaterial : Utils.ICoCollectable
    {
        private const string ME_NAME = "CoICWorkOrderMaterial";
        private int _lngWorkOrderID = DG.DB.Utils.Basic.IDNull;
        private string _strBookmark = "";
        private int _lngDetailID = DG.DB.Utils.Basic.IDNull;
        private int _lngItemID = DG.DB.Utils.Basic.IDNull;
        private double _dblQuantity;
        private int _lStockTypeID = DG.DB.Utils.Basic.IDNull;
        private const int INDEX_DetailID = 0;
        private const int INDEX_ItemID = 1;
        private const int INDEX_Quantity = 2;
        private const int INDEX_Cost = 3;
        private double _dblOrderQuantity;
        private double _dblOrderFinished;
        private double _dblOrderCanceled;
        private DG.DB.currency _curCost = 0.0M;
        private CoICWorkOrders _objWorkOrders;
        private CoICItem _objItemID;
        private CoICItemWarehouse _oItemWarehouse;

        /// <summary>
        /// The amount (cost * extended qty).
        /// </summary>
        public DG.DB.currency Amount
        {
            get
            {
                // The product is computed in double and converted back to currency, so it can
                // differ slightly from decimal arithmetic.
                return (DG.DB.currency)((double)this.ExtQuantity * (double)this.Cost);
            }
        }

        /// <summary>
        /// The extended quantity canceled.
        /// </summary>
        public double Canceled
        {
            get
            {
                double num;
                // A zero order quantity returns 0 rather than dividing by zero.
                if (this._dblOrderQuantity == 0.0)
                {
                    num = 0.0;
                }
                else
                {
                    // Scales the extended quantity by the canceled share of the parent order; for
                    // example ExtQuantity 20, OrderCanceled 2 and OrderQuantity 10 give 4.
                    num = ((double)this.ExtQuantity * this._dblOrderCanceled) / this._dblOrderQuantity;
                }
                return num;
            }
        }

        /// <summary>
        /// Reads the field values of the specifed Results object into the local member variable(s).
        /// Initializes all info to empty values if no results object is supplied (NULL)
        /// </summary>
        /// <param name="rs"></param>
        private void Load(DG.DB.Results rs)
        {
            if (rs == null)
            {
                this._lngDetailID = DG.DB.Utils.Basic.IDNull;
                this._lngItemID = DG.DB.Utils.Basic.IDNull;
                this._dblQuantity = 0.0;
                this._curCost = (decimal)0.0;
            }
            else
            {
                this._lngDetailID = rs.FieldValueInt("DetailID");
                this._lngItemID = rs.FieldValueInt("ItemID");
                this._dblQuantity = rs.FieldValueDouble("Quantity");
                this._curCost = rs.FieldValueCurrency("Cost");
            }

            // The bookmark is rebuilt on every load, so it tells rows apart within this session,
            // including new rows that share the null detail ID.
            this._strBookmark = CoDBUtilities.MakeRandomKey(new object[] { this._lngItemID, this._lngDetailID });

            // Cached item and sub-order objects are dropped so that they reload lazily for the new
            // key values.
            this._objItemID = null;
            this._objWorkOrders = null;
        }

        /// <summary>
        /// Loads the work order(s) (if this material was produced by another work order(s)).
        /// </summary>
        private void LoadWorkOrders()
        {
            string strQuery = "";

            this._objWorkOrders = new CoICWorkOrders();
            // A line that was never stored has no sub-order links to query, so it starts with an
            // empty collection.
            if (this._lngDetailID == DB.Utils.Basic.IDNull)
            {
                this._objWorkOrders.InitNew();
            }
            else
            {
                // The IDs are ints, so they can only add digits to this concatenated SQL.
                strQuery = "SELECT * FROM ICWorkOrders WHERE WorkOrderID IN (SELECT SubWorkOrderID FROM ICWorkOrderMaterialOrders WHERE WorkOrderID = " + this._lngWorkOrderID.ToString() + " AND DetailID = " + this._lngDetailID.ToString() + ")";

                this._objWorkOrders.InitData(strQuery);
            }
        }

        /// <summary>
        /// Initializes a new object with the supplied work order key (to be added to a collection).
        /// </summary>
        /// <param name="lngWorkOrderID"></param>
        internal void InitNew(int lngWorkOrderID)
        {
            this._lngWorkOrderID = lngWorkOrderID;

            this.Load(null);
        }

        /// <summary>
        /// Initializes a new object with the supplied work order key and a set of results (to be added to a collection).
        /// </summary>
        /// <param name="rs"></param>
        internal void InitData(int lngWorkOrderID, DG.DB.Results rs)
        {
            this._lngWorkOrderID = lngWorkOrderID;

            this.Load(rs);
        }

        /// <summary>
        /// Writes the local member variables to the database (or creates new record if none exists).
        /// </summary>
        /// <param name="lngWorkOrderID"></param>
        /// <param name="lngCounter"></param>
        /// <param name="strModule"></param>
        /// <param name="strSource"></param>
        /// <param name="strReference"></param>
        /// <returns></returns>
        internal int Store(int lngWorkOrderID, int lngCounter, string strModule, string strSource, string strReference, int lPreAssemblyWarehouseID)
        {
            int lngDetailID = DB.Utils.Basic.IDNull;
            int lngSubWorkOrderID = DB.Utils.Basic.IDNull;

            // Deal with local pointers
            lngDetailID = this._lngDetailID;

            // Write data
            DG.DB.SQLStatement strSql = new DB.SQLStatement();
            strSql.Reset("ICWorkOrderMaterials");
            strSql.addDouble("Quantity", this._dblQuantity);
            // Cost is read through the property, so a line with sub-orders stores their averaged
            // cost.
            strSql.addCurrency("Cost", this.Cost);
            strSql.addZNInt("PreAssemblyWarehouseID", lPreAssemblyWarehouseID);
            strSql.addString("UpdatorID", DG.Environment.Common.AppUserName);

            // A null detail ID marks a new line; the caller passes the highest detail number in
            // use, and the new line takes the next one.
            if (lngDetailID == DG.DB.Utils.Basic.IDNull)
            {
                // With lngCounter 3, for example, the new line gets DetailID 4, which is also what
                // this method returns.
                lngDetailID = lngCounter + 1;

                // WorkOrderID, DetailID and ItemID are written only on insert, so an update never
                // changes the key or the item.
                strSql.addInt("WorkOrderID", lngWorkOrderID);
                strSql.addInt("DetailID", lngDetailID);
                strSql.addInt("ItemID", this._lngItemID);
                strSql.addString("CreatorID", DG.Environment.Common.AppUserName);

                DG.DB.Connection.ExecuteStatement(strSql, DB.SQLStatement.StatementType.sqlInsert, false);
            }
            else
            {
                strSql.addPreparedString("LastUpdate", "GETDATE()");

                strSql.Where.Append("WorkOrderID = [@WorkOrderID] AND DetailID = [@DetailID]");
                strSql.Where.addInt("@WorkOrderID", lngWorkOrderID);
                strSql.Where.addInt("@DetailID", lngDetailID);

                DG.DB.Connection.ExecuteStatement(strSql, DB.SQLStatement.StatementType.sqlUpdate);
            }

            // Store my sub orders
            if (this._objWorkOrders != null)
            {
                // This tests the field, not the local variable, so the delete runs only for lines
                // that existed before this call.
                if (this._lngDetailID != DG.DB.Utils.Basic.IDNull)
                {
                    // Discard links
                    strSql.Reset("ICWorkOrderMaterialOrders");
                    strSql.Where.Append("WorkOrderID = [@WorkOrderID] AND DetailID = [@DetailID]");
                    strSql.Where.addInt("@WorkOrderID", lngWorkOrderID);
                    strSql.Where.addInt("@DetailID", lngDetailID);

                    DG.DB.Connection.ExecuteStatement(strSql, DB.SQLStatement.StatementType.sqlDelete);
                }

                for (int i = 0; i < (this._objWorkOrders.Count); i++)
                {
                    // Each sub-order is stored first, because its returned ID is needed for the
                    // link row.
                    lngSubWorkOrderID = this._objWorkOrders[i].Store(strModule, strSource, strReference);

                    // Add links
                    strSql.Reset("ICWorkOrderMaterialOrders");
                    strSql.addInt("WorkOrderID", lngWorkOrderID);
                    strSql.addInt("DetailID", lngDetailID);
                    strSql.addInt("SubWorkOrderID", lngSubWorkOrderID);
                    strSql.addString("CreatorID", DG.Environment.Common.AppUserName);
                    strSql.addString("UpdatorID", DG.Environment.Common.AppUserName);

                    DG.DB.Connection.ExecuteStatement(strSql, DB.SQLStatement.StatementType.sqlInsert, false);
                }
            }
            strSql = (DG.DB.SQLStatement)null;

            return lngDetailID;
        }

        /// <summary>
        /// The order quantity represents the extended quantity ordered, from the parent order, of this materials item.
        /// </summary>
        public double OrderQuantity
        {
            get
            {
                return this._dblOrderQuantity;
            }
            set
            {
                this._dblOrderQuantity = value;
            }
        }

        /// <summary>
        /// The order finished represents the extended quantity of the parent order finished.
        /// </summary>
        internal double OrderFinished
        {
            get
            {
                return this._dblOrderFinished;
            }
            set
            {
                this._dblOrderFinished = value;
            }
        }

        /// <summary>
        /// The order canceled represents the extended quantity of the parent order canceled.
        /// </summary>
        public double OrderCanceled
        {
            get
            {
                return this._dblOrderCanceled;
            }
            set
            {
                this._dblOrderCanceled = value;
            }
        }

        /// <summary>
        /// Get the bookmark key (used for distinction between new records).
        /// </summary>
        public string Bookmark
        {
            get
            {
                return this._strBookmark;
            }
        }

        /// <summary>
        /// Get the detail ID (registrated as the "ID" of this object).
        /// </summary>
        public int DetailID
        {
            get
            {
                return this._lngDetailID;
            }
        }

        /// <summary>
        /// The item ID.
        /// </summary>
        public int ItemID
        {
            get
            {
                return this._lngItemID;
            }
            set
            {
                // The item is part of the stored key and Store never updates it, so changing it is
                // refused once the line has a detail ID.
                if (this._lngDetailID != DG.DB.Utils.Basic.IDNull)
                {
                    throw (new DG.Exceptions.InformationalException("The item cannot be changed when updating a work order."));
                }
                else if (value != this._lngItemID)
                {
                    // The cached item object is cleared so ItemID_Obj loads the new item on next
                    // access.
                    this._objItemID = null;
                    this._lngItemID = value;
                }
                return;
            }
        }
        /// <summary>
        /// The item object.
        /// </summary>
        public CoICItem ItemID_Obj
        {
            get
            {
                CoICItems objItems = null;

                // The item is looked up only when there is an ID and nothing is cached; with a
                // null ID this returns whatever was assigned, or null.
                if ((this._lngItemID != DG.DB.Utils.Basic.IDNull) && (this._objItemID == null))
                {
                    // Take from the collection
                    objItems = new CoICItems();
                    this._objItemID = objItems[this._lngItemID];
                    objItems = (CoICItems)null;
                }

                return this._objItemID;
            }
            set
            {
                this._objItemID = value;

                if (this._objItemID == null)
                {
                    this._lngItemID = DG.DB.Utils.Basic.IDNull;
                }
                else
                {
                    this._lngItemID = this._objItemID.ID;
                }

                return;
            }
        }

        public CoICItemWarehouse get_ItemWarehouse_obj(int lngWarehouseID)
        {
            if (this._oItemWarehouse != null)
            {
                // The cache holds a single warehouse, so asking for a different one replaces it.
                if (this._oItemWarehouse.WarehouseID != lngWarehouseID)
                {
                    //NOTE: We are reading the object in another warehouse. Discard 
                    //      old data since no validation will take place in the ui
                    this._oItemWarehouse = null;
                }
            }

            if (this._oItemWarehouse == null)
            {
                this._oItemWarehouse = new CoICItemWarehouse();
                // With a non-positive item or warehouse ID, an empty unloaded object is cached and
                // returned.
                if (this._lngItemID > 0 && lngWarehouseID > 0)
                {
                    this._oItemWarehouse.Load(null, this._lngItemID, lngWarehouseID);
                }
            }

            return this._oItemWarehouse;
        }

        /// <summary>
        /// Returns the cached object only, which is null until the overload with a warehouse ID has
        /// been called.
        /// </summary>
        public CoICItemWarehouse get_ItemWarehouse_obj()
        {
            return this._oItemWarehouse;
        }

        /// <summary>
        /// The quantity per unit.
        /// </summary>
        public double Quantity
        {
            get
            {
                return this._dblQuantity;
            }
            set
            {
                this._dblQuantity = value;
            }
        }

        /// <summary>
        /// Calculates shortage when populating qty from the ItemWarehouse object
        /// </summary>
        /// <returns></returns>
        public double Shortage()
        {
            double dblTmp = 0;
            if (this._oItemWarehouse == null)
                return 0;

            // Availability is StandardQty + Ordered - Allocated; a shortage is reported only when
            // this is not positive. For example 5 + 2 - 10 = -3 gives a shortage of 3.
            dblTmp = this._oItemWarehouse.StandardQty + this._oItemWarehouse.Ordered - this._oItemWarehouse.Allocated;

            if (dblTmp > 0)
                return 0;
            return -dblTmp;
        }

        public int StockTypeID
        {
            set
            {
                this._lStockTypeID = value;
            }
            get
            {
                return this._lStockTypeID;
            }
        }

        /// <summary>
        /// The cost per unit, or (when the material was produced by another work order) the average cost per unit.
        /// </summary>
        public DG.DB.currency Cost
        {
            get
            {
                double dblTmpQty = 0;
                DG.DB.currency curTmpAmt = (decimal)0.0;

                // The average is taken only when sub-orders are already loaded; reading Cost never
                // triggers a load.
                if (this._objWorkOrders != null)
                {
                    if (this._objWorkOrders.Count > 0)
                    {
                        // Average the cost
                        dblTmpQty = 0;
                        curTmpAmt = 0;

                        for (int i = 0; i < (this._objWorkOrders.Count); i++)
                        {
                            dblTmpQty = dblTmpQty + this._objWorkOrders[i].Quantity;
                            curTmpAmt = curTmpAmt + this._objWorkOrders[i].Amount;
                        }
                        // Sub-orders whose quantities total zero reset the cost to 0.
                        if (dblTmpQty != 0)
                        {
                            // This is the quantity-weighted average, written back to the field;
                            // for example amounts 30 and 50 over quantities 2 and 3 give 80 / 5 =
                            // 16.
                            this._curCost = (DG.DB.currency)((double)curTmpAmt / dblTmpQty);
                        }
                        else
                        {
                            this._curCost = (decimal)0.0;
                        }
                    }
                    // else : this material has no raw components, stick with existing cost
                }

                return this._curCost;
            }
            set
            {
                // Once sub-orders are loaded and not empty, the cost is derived from them and
                // cannot be set here.
                if (this._objWorkOrders == null)
                {
                    // Accept only cost values that are set from the ui or Store 
                    this._curCost = value;
                }
                else if (this._objWorkOrders.Count == 0)
                {
                    // Accept only cost values that are set from the ui or Store 
                    this._curCost = value;
                }
                else
                {
                    throw (new DG.Exceptions.InformationalException("Cost cannot be set if material has subsidiary work orders."));
                }
                return;
            }
        }

        /// <summary>
        /// The extended quantity ordered (extended quantity * order quantity).
        /// </summary>
        public double ExtQuantity
        {
            get
            {
                // Canceled units of the parent order are included; for example a per-unit quantity
                // of 2, with 10 ordered, gives 2 * 10 = 20.
                return (this._dblQuantity * this._dblOrderQuantity);
            }
        }

        /// <summary>
        /// The extended quantity finished.
        /// </summary>
        public double Finished
        {
            get
            {
                double num;
                if (this._dblOrderQuantity == 0.0)
                {
                    num = 0.0;
                }
                else
                {
                    // Same scaling as Canceled with the finished share; for example ExtQuantity
                    // 20, OrderFinished 5 and OrderQuantity 10 give 10.
                    num = ((double)this.ExtQuantity * this._dblOrderFinished) / this._dblOrderQuantity;
                }
                return num;
            }
        }

        /// <summary>
        /// The work order(s) (if this material was produced by another work order(s)).
        /// </summary>
        public CoICWorkOrders WorkOrders
        {
            get
            {
                // Sub-orders load lazily on first access, and that load also switches Store into
                // replacing the links.
                if (this._objWorkOrders == null)
                {
                    this.LoadWorkOrders();
                }

                return this._objWorkOrders;
            }
        }
    }
}
