namespace DG.EA.BL
{
    using System;
    using System.Runtime.InteropServices;

    [ProgId("CoICWorkOrders_NET.CoICWorkOrders")]
    public class CoICWorkOrders
    {
        private const string ME_NAME = "CoICWorkOrders";
        private DG.Utils.CoCollection<CoICWorkOrder> _colWorkOrders;

        /// <summary>
        /// Loads the current collection (both key and work order objects) based on the supplied query.
        /// A query for loading one work order ("strQuery" = "SELECT * FROM ICWorkOrders WHERE WorkOrderID = " & iKey) is defined in Property Get this(iKey).
        /// </summary>
        /// <param name="strQuery"></param>
        private void Load(string strQuery)
        {
            DG.DB.Results rsOrders = null;
            CoICWorkOrder oOrder = null;

            // Keyed access lets the indexer look orders up by key; Load registers each order under
            // its bookmark.
            this._colWorkOrders = new DG.Utils.CoCollection<CoICWorkOrder>();
            this._colWorkOrders.EnableKeyedAccess();

            // An empty query gives an empty collection without querying.
            if (strQuery.Length > 0)
            {
                if (DB.Connection.GetResults(strQuery, out rsOrders))
                {
                    while (rsOrders.HasMoreRecords())
                    {
                        oOrder = new CoICWorkOrder();
                        oOrder.InitData(false, rsOrders);
                        this._colWorkOrders.Add(oOrder, oOrder.Bookmark);
                        oOrder = null;
                        rsOrders.MoveNext();
                    }
                }

                DB.Connection.CloseResults(rsOrders);
            }
        }

        public CoICWorkOrders()
        { }

        /// <summary>
        /// Initializes a new object (obsolete).
        /// </summary>
        internal void Init() { }

        /// <summary>
        /// Initializes a new object (to be added to a collection).
        /// </summary>
        internal void InitNew()
        {
            this.Load("");
        }

        /// <summary>
        /// Initializes a new object (to be added to a collection) with the given query.
        /// A query for the sub work orders of a material is defined in CoICWorkOrderMaterial.LoadWorkOrders.
        /// </summary>
        /// <param name="strQuery"></param>
        internal void InitData(string strQuery)
        {
            this.Load(strQuery);
        }

        /// <summary>
        /// Used to specify the number of objects in the current collection.
        /// </summary>
        public int Count
        {
            get
            {
                // A null collection means persistent mode, in which InitNew and InitData were
                // never called; the indexer then reads from the database.
                if (this._colWorkOrders == null)
                {
                    throw new System.ApplicationException("The 'Count' property is not supported in persistant mode.");
                }

                return (this._colWorkOrders.Count);
            }
        }

        /// <summary>
        /// Add a new work order to the collection (in case of persistent mode) and return a reference.
        /// </summary>
        /// <returns></returns>
        public CoICWorkOrder Create()
        {
            CoICWorkOrder oOrder = new CoICWorkOrder();
            if (this._colWorkOrders == null)
            {
                // In persistent mode, true is passed to InitNew; the order is not added to any
                // collection here.
                oOrder.InitNew(true);
            }
            else
            {
                oOrder.InitNew(false);
                // This order will be added to the collection when the Store method is executed
            }

            return oOrder;
        }

        /// <summary>
        /// This property is provided as the default property.  This means that the key for this object is required.
        /// </summary>
        public CoICWorkOrder this[int iKey]
        {
            get
            {
                CoICWorkOrder objOrder = null;
                DB.Results rsOrder = null;
                string strQuery = "";

                if (this._colWorkOrders == null)
                {
                    // Persistent lookups check browse rights, then read the single order from the
                    // database; when no results come back, null is returned.
                    DB.Utils.Core.CheckRights("ICWorkOrders", DB.Utils.Core.CO_RIGHTS_ENUM.Browse);
                    strQuery = "SELECT * FROM ICWorkOrders WHERE WorkOrderID = " + iKey.ToString();
                    if (DB.Connection.GetResults(strQuery, out rsOrder))
                    {
                        objOrder = new CoICWorkOrder();
                        objOrder.InitData(true, rsOrder);
                    }
                    DB.Connection.CloseResults(rsOrder);
                }
                else
                {
                    // In collection mode, lookup goes through the collection's own indexer.
                    objOrder = this._colWorkOrders[iKey];
                }

                return objOrder;
            }
        }

        public void Add(CoICWorkOrder oWorkOrder)
        {
            // This throws in persistent mode because the collection is null.
            this._colWorkOrders.Add(oWorkOrder);
        }

        /// <summary>
        /// Delete a work order in the collection.
        /// Note that no work orders are deleted in this procedure (they must be handled by the caller when in persistent mode (DeleteAll)).
        /// </summary>
        /// <param name="lKey"></param>
        public void Delete(int lKey)
        {
            if (this._colWorkOrders == null)
            {
                throw new System.ApplicationException("The 'Delete' method is not supported in persistant mode.");
            }

            // A work order ID other than 0 counts as posted and cannot be deleted.
            if (System.Convert.ToDouble(this._colWorkOrders[lKey].WorkOrderID) != 0)
            {
                throw new DG.Exceptions.InformationalException("Posted work orders cannot be deleted.");
            }

            this._colWorkOrders.Remove(lKey);
        }

        public void DeleteAll()
        {
            if (this._colWorkOrders == null)
            {
                throw new System.ApplicationException("The 'DeleteAll' method is not supported in persistant mode.");
            }

            // Every order is validated first, so the removal below is all or nothing.
            for (int i = 0; i < (this._colWorkOrders.Count); i++)
            {
                if (this._colWorkOrders[i].WorkOrderID != 0)
                {
                    throw new DG.Exceptions.InformationalException("Posted work orders cannot be deleted.");
                }
            }

            // Remove(0) is called until the collection is empty, matching the zero-based indexing
            // used by the loop above.
            while (this._colWorkOrders.Count > 0)
            {
                this._colWorkOrders.Remove(0);
            }
        }
    }
}
