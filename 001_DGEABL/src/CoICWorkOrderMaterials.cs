namespace DG.EA.BL
{
    using System;
    using System.Runtime.InteropServices;

    [ProgId("CoICWorkOrderMaterials_NET.CoICWorkOrderMaterials")]
    public class CoICWorkOrderMaterials
    {
        private const string ME_NAME = "CoICWorkOrderMaterials";
        private int _lngWorkOrderID;
        private double _dblOrderQuantity;
        private double _dblOrderFinished;
        private double _dblOrderCanceled;
        private DG.Utils.CoCollection<CoICWorkOrderMaterial> _colMaterials;

        /// <summary>
        /// Loads the current collection based on the supplied query.
        /// </summary>
        /// <param name="strQuery"></param>
        private void Load(string strQuery)
        {
            DG.DB.Results rsMaterials = null;
            CoICWorkOrderMaterial oMaterial = null;

            this._colMaterials = new DG.Utils.CoCollection<CoICWorkOrderMaterial>();

            // An empty query gives an empty collection without touching the database.
            if (strQuery.Length > 0)
            {
                if (DB.Connection.GetResults(strQuery, out rsMaterials))
                {
                    while (rsMaterials.HasMoreRecords())
                    {
                        oMaterial = new CoICWorkOrderMaterial();
                        // Each loaded line gets the parent's order amounts, so its extended
                        // figures match the parent.
                        oMaterial.InitData(this._lngWorkOrderID, rsMaterials);
                        oMaterial.OrderQuantity = this._dblOrderQuantity;
                        oMaterial.OrderFinished = this._dblOrderFinished;
                        oMaterial.OrderCanceled = this._dblOrderCanceled;
                        this._colMaterials.Add(oMaterial);
                        oMaterial = null;
                        rsMaterials.MoveNext();
                    }
                }
                // Results are closed even when GetResults reports failure.
                DB.Connection.CloseResults(rsMaterials);
            }
        }

        /// <summary>
        /// Initializes a new object with the supplied work order key (to be added to a collection).
        /// </summary>
        /// <param name="lngWorkOrderID"></param>
        internal void InitNew(int lngWorkOrderID)
        {
            this._lngWorkOrderID = lngWorkOrderID;

            this.Load("");
        }

        /// <summary>
        /// Initializes a new object with the supplied work order key and a one-table select statement (to be added to a collection).
        /// </summary>
        /// <param name="lngWorkOrderID"></param>
        internal void InitData(int lngWorkOrderID, string strQuery)
        {
            this._lngWorkOrderID = lngWorkOrderID;

            this.Load(strQuery);
        }

        /// <summary>
        /// The order quantity represents the quantity ordered from the parent collection.
        /// </summary>
        internal double OrderQuantity
        {
            get
            {
                return this._dblOrderQuantity;
            }
            // Setting this pushes the value to every current line; lines added later get it from
            // Create or Load.
            set
            {
                this._dblOrderQuantity = value;

                for (int i = 0; i < (this._colMaterials.Count); i++)
                {
                    this._colMaterials[i].OrderQuantity = this._dblOrderQuantity;
                }
            }
        }

        /// <summary>
        /// The order finished represents the quantity of the parent collection finished.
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

                for (int i = 0; i < (this._colMaterials.Count); i++)
                {
                    this._colMaterials[i].OrderFinished = this._dblOrderFinished;
                }
            }
        }

        /// <summary>
        /// The order canceled represents the quantity of the parent collection canceled.
        /// </summary>
        internal double OrderCanceled
        {
            get
            {
                return this._dblOrderCanceled;
            }
            set
            {
                this._dblOrderCanceled = value;

                for (int i = 0; i < (this._colMaterials.Count); i++)
                {
                    this._colMaterials[i].OrderCanceled = this._dblOrderCanceled;
                }
            }
        }

        /// <summary>
        /// The number of work order material objects.
        /// </summary>
        public int Count
        {
            get
            {
                return (this._colMaterials.Count);
            }
        }

        /// <summary>
        /// Add a new work order material to the collection and return a reference.
        /// </summary>
        /// <returns></returns>
        public CoICWorkOrderMaterial Create()
        {
            CoICWorkOrderMaterial oMaterial = new CoICWorkOrderMaterial();
            // New lines carry the null detail ID, so Store inserts them and deletes are allowed.
            oMaterial.InitNew(this._lngWorkOrderID);
            oMaterial.OrderQuantity = this._dblOrderQuantity;
            oMaterial.OrderFinished = this._dblOrderFinished;
            oMaterial.OrderCanceled = this._dblOrderCanceled;
            this._colMaterials.Add(oMaterial);

            return oMaterial;
        }

        /// <summary>
        /// This property is provided as the default property.  This means that the key for this object is not required.
        /// </summary>
        public CoICWorkOrderMaterial this[int i]
        {
            get
            {
                return this._colMaterials[i];
            }
        }

        /// <summary>
        /// Delete a work order material in the collection.
        /// Note that work order materials cannot be deleted in this procedure when the work order is posted.
        /// </summary>
        /// <param name="lIndex"></param>
        public void Delete(int lIndex)
        {
            // A detail ID other than 0 counts as posted and is refused; whether a null detail ID
            // passes depends on the value of IDNull.
            if (System.Convert.ToDouble(this._colMaterials[lIndex].DetailID) != 0)
            {
                throw new DG.Exceptions.InformationalException("Posted work order materials cannot be deleted.");
            }

            this._colMaterials.Remove(lIndex);
        }

        /// <summary>
        /// Delete a work order material in the collection.
        /// Note that work order materials cannot be deleted in this procedure when the work order is posted.
        /// </summary>
        /// <param name="strBookmark"></param>
        public void DeleteByBookmark(string strBookmark)
        {
            for (int i = 0; i < (this._colMaterials.Count); i++)
            {
                if (this._colMaterials[i].Bookmark == strBookmark)
                {
                    // This matches on bookmark; if no line has it, nothing happens and nothing is
                    // thrown.
                    if (this._colMaterials[i].DetailID != 0)
                    {
                        throw new DG.Exceptions.InformationalException("Posted work order materials cannot be deleted.");
                    }
                    this._colMaterials.Remove(i);

                    break;
                }
            }
        }

        /// <summary>
        /// Delete all work order materials in the collection.
        /// Note that work order materials cannot be deleted in this procedure when the work order is posted.
        /// </summary>
        public void DeleteAll()
        {
            // Every line is checked before anything is removed, so one posted line leaves the
            // whole collection unchanged.
            for (int i = 0; i < (this._colMaterials.Count); i++)
            {
                if (this._colMaterials[i].DetailID != 0)
                {
                    throw new DG.Exceptions.InformationalException("Posted work order materials cannot be deleted.");
                }
            }
            this._colMaterials.Clear();
        }
    }
}
