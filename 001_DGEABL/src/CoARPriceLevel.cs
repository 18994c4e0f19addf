/*
 * Loads, edits and saves one price level row of ARPriceLevels. Load fills the fields from a result
 * set, or resets them to new-record defaults when given null. Save inserts or updates the row
 * inside one transaction, and can also clear the default flag on other levels and point a customer
 * at this level. The chain of base levels is built lazily by LoadHierarchy, which also refreshes
 * the master base ID and hierarchy level that Save writes back.
 */
namespace DG.EA.BL
{
    using DG.DB;
    using DG.DB.Utils;
    using static DG.DB.Utils.Core;
    using DG.Utils.Obsolete;
    using System;
    using System.Runtime.InteropServices;
    using Env = DG.Environment;

    [ProgId("CoARPriceLevel_NET.CoARPriceLevel")]
    public class CoARPriceLevel
    {
        private string _strPriceLevel = string.Empty;
        private string _strDescription = string.Empty;
        /// <summary>
        /// Zero means the level has not been saved yet; Save uses this to choose between insert and
        /// update.
        /// </summary>
        private int _lngPriceLevelID;
        private int _lngBasePriceLevelID;
        /// <summary>
        /// Root of the chain of base levels; set by Load or LoadHierarchy, and set to the new ID on
        /// insert while it is still zero.
        /// </summary>
        private int _lngMasterBasePriceLevelID;
        /// <summary>
        /// Changes only through Load or LoadHierarchy, so after BasePriceLevelID changes Save
        /// writes the old level unless the hierarchy is reloaded first.
        /// </summary>
        private int _lngHierarchyLevel;
        private int _lngCustomerID;
        private bool _blnDefPrice;
        private bool _blnActive;
        private string _strRemarks = string.Empty;
        /// <summary>
        /// Built on first read of Hierarchy or by ReloadHierarchy.
        /// </summary>
        private CoHierarchy _objHierarchy;
        private const string ME_NAME = "CoARPriceLevel";

        /// <summary>
        /// A null result set resets the object to a new record: every ID zero, text empty, Active
        /// true.
        /// </summary>
        public void Load(Results rs)
        {
            if (rs == null)
            {
                this._lngPriceLevelID = 0;
                this._strPriceLevel = "";
                this._strDescription = "";
                this._lngBasePriceLevelID = 0;
                this._lngMasterBasePriceLevelID = 0;
                this._lngHierarchyLevel = 0;
                this._lngCustomerID = 0;
                this._blnDefPrice = false;
                this._blnActive = true;
                this._strRemarks = "";
                return;
            }
            this._lngPriceLevelID = rs.FieldValueInt("PriceLevelID");
            this._strPriceLevel = rs.FieldValueString("PriceLevel");
            this._strDescription = DG.Utils.Obsolete.Conversion.ConvertNull.Zns(rs.FieldValueString("Description"));
            // The base, master base and customer IDs are read with NZFieldValueInt and saved with
            // addZNInt; CustomerID at least can be NULL in the table, as the IS NULL filter in
            // CoARPriceLevels.GetIDForNumber shows.
            this._lngBasePriceLevelID = rs.NZFieldValueInt("BasePriceLevelID");
            this._lngMasterBasePriceLevelID = rs.NZFieldValueInt("MasterBasePriceLevelID");
            this._lngHierarchyLevel = rs.FieldValueInt("HierarchyLevel");
            this._lngCustomerID = rs.NZFieldValueInt("CustomerID");
            this._blnDefPrice = rs.FieldValueBool("DefPrice");
            this._blnActive = rs.FieldValueBool("Active");
            this._strRemarks = rs.FieldValueString("Remarks");
        }

        public int ID
        {
            get
            {
                return this._lngPriceLevelID;
            }
        }

        /// <summary>
        /// Returns the price level code, the same value as PriceLevel.
        /// </summary>
        public string TextID
        {
            get
            {
                return this._strPriceLevel;
            }
        }

        public string PriceLevel
        {
            get
            {
                return this._strPriceLevel;
            }
            set
            {
                this._strPriceLevel = value;
            }
        }

        public string Description
        {
            get
            {
                return this._strDescription;
            }
            set
            {
                this._strDescription = value;
            }
        }

        public bool DefPrice
        {
            get
            {
                return this._blnDefPrice;
            }
            set
            {
                this._blnDefPrice = value;
            }
        }

        public bool Active
        {
            get
            {
                return this._blnActive;
            }
            set
            {
                this._blnActive = value;
            }
        }

        public int BasePriceLevelID
        {
            get
            {
                return this._lngBasePriceLevelID;
            }
            set
            {
                this._lngBasePriceLevelID = value;
            }
        }

        public int MasterBasePriceLevelID
        {
            get
            {
                return this._lngMasterBasePriceLevelID;
            }
        }

        /// <summary>
        /// Text for the root of this level's chain, queried on every read: a master ID of 7 on
        /// level 12 yields row 7's PriceLevel and Description joined by " - ", while a level that
        /// is its own master or has none shows "---".
        /// </summary>
        public string MasterBasePriceLevel
        {
            get
            {
                if (this._lngMasterBasePriceLevelID > 0 && this._lngMasterBasePriceLevelID != this._lngPriceLevelID)
                {
                    return Connection.GetSingleDBValueString("PriceLevel + ' - ' + Description", "ARPriceLevels", "PricelevelID = " + this._lngMasterBasePriceLevelID);
                }
                return "---";
            }
        }

        public int CustomerID
        {
            get
            {
                return this._lngCustomerID;
            }
            set
            {
                this._lngCustomerID = value;
            }
        }

        public int HierarchyLevel
        {
            get
            {
                return this._lngHierarchyLevel;
            }
        }

        public string Remarks
        {
            get
            {
                return this._strRemarks;
            }
            set
            {
                this._strRemarks = value;
            }
        }

        /// <summary>
        /// Lazily built; a changed BasePriceLevelID is not reflected until ReloadHierarchy is
        /// called.
        /// </summary>
        public CoHierarchy Hierarchy
        {
            get
            {
                if (this._objHierarchy == null)
                {
                    this.LoadHierarchy();
                }
                return this._objHierarchy;
            }
        }

        /// <summary>
        /// Rights are checked before the transaction starts: add rights for a new level (ID zero),
        /// modify rights otherwise.
        /// </summary>
        public void Save()
        {
            bool flag = false;
            int lngNewID = 0;
            try
            {
                SQLStatement stmt = new SQLStatement();
                if (this._lngPriceLevelID == 0)
                {
                    Core.CheckRights("ARPriceLevels", Core.CO_RIGHTS_ENUM.conrAdd);
                }
                else
                {
                    Core.CheckRights("ARPriceLevels", Core.CO_RIGHTS_ENUM.conrModify);
                }
                // flag is passed by ref to BeginTrans and CommitTrans, and the finally block rolls
                // back when it is still true on exit.
                Connection.BeginTrans("CoARPriceLevel.Save", ref flag);

                // The clear must run before this row is written: it matches every row with
                // DefPrice = 1, this one included if it was already default, and the write below
                // sets this row back to true, leaving it as the only default.
                if (this._blnDefPrice)
                {
                    //remove the DefPrice from any other PriceLevel
                    stmt.Reset("ARPriceLevels");
                    stmt.addBool("DefPrice", false);
                    stmt.addString("UpdatorID", Env.Common.AppUserName);
                    stmt.addPreparedString("LastUpdate", "GETDATE()");
                    stmt.Where.Append("DefPrice = 1");
                    Connection.ExecuteStatement(stmt, SQLStatement.StatementType.UPDATE);
                }

                stmt.Reset("ARPriceLevels");
                stmt.addString("PriceLevel", this._strPriceLevel);
                stmt.addString("Description", this._strDescription);
                stmt.addZNInt("BasePriceLevelID", this._lngBasePriceLevelID);
                stmt.addInt("HierarchyLevel", this._lngHierarchyLevel);
                stmt.addZNInt("CustomerID", this._lngCustomerID);
                stmt.addBool("DefPrice", this._blnDefPrice);
                stmt.addBool("Active", this._blnActive);
                stmt.addString("Remarks", this._strRemarks);
                stmt.addString("UpdatorID", Env.Common.AppUserName);
                stmt.addPreparedString("LastUpdate", "GETDATE()");

                if (this._lngPriceLevelID == 0)
                {
                    // A new level saved without a master base becomes its own master, e.g. new ID
                    // 15 with master 0 stores MasterBasePriceLevelID 15.
                    lngNewID = Core.GetCounter("ARPriceLevels", "PriceLevelID");
                    if (this._lngMasterBasePriceLevelID == 0)
                    {
                        this._lngMasterBasePriceLevelID = lngNewID;
                    }
                    stmt.addZNInt("MasterBasePriceLevelID", this._lngMasterBasePriceLevelID);
                    stmt.addInt("PriceLevelID", lngNewID);
                    stmt.addString("CreatorID", Env.Common.AppUserName);
                    stmt.addPreparedString("CreateDate", "GETDATE()");
                    Connection.ExecuteStatement(stmt, SQLStatement.StatementType.INSERT, false);
                }
                else
                {
                    lngNewID = this._lngPriceLevelID;
                    stmt.addZNInt("MasterBasePriceLevelID", this._lngMasterBasePriceLevelID);
                    // The update keys on the stored ID and leaves CreatorID and CreateDate as they
                    // were.
                    stmt.Where.Append("PriceLevelID = [@PriceLevelID]");
                    stmt.Where.addInt("@PriceLevelID", lngNewID);
                    Connection.ExecuteStatement(stmt, SQLStatement.StatementType.UPDATE);
                }

                // A customer-specific level sets that customer's CustomPriceLevelID; lngNewID is
                // used so a level inserted just above also works.
                if (this._lngCustomerID > 0)
                {
                    //update the Customer with this CustomPriceLevelID
                    stmt.Reset("ARCustomers");
                    stmt.addInt("CustomPriceLevelID", lngNewID);
                    stmt.Where.Append("CustomerID = [@CustomerID]");
                    stmt.Where.addInt("@CustomerID", this._lngCustomerID);
                    Connection.ExecuteStatement(stmt, SQLStatement.StatementType.UPDATE);
                }

                Connection.CommitTrans("CoARPriceLevel.Save", ref flag);
                stmt = null;

                // The ID is assigned only after the commit, so a failed save leaves a new object
                // at zero and a retry inserts again.
                this._lngPriceLevelID = lngNewID;
            }
            finally
            {
                if (flag)
                {
                    Connection.RollbackTrans("CoARPriceLevel.Save", flag);
                }
            }
        }

        /// <summary>
        /// Call after BasePriceLevelID or PriceLevelID changes so MasterBasePriceLevelID and
        /// HierarchyLevel are recalculated.
        /// </summary>
        public void ReloadHierarchy()
        {
            this.LoadHierarchy();
        }

        private void LoadHierarchy()
        {
            if (this._objHierarchy != null)
            {
                this._objHierarchy = null;
            }
            this._objHierarchy = new CoHierarchy();
            // With a base or own ID the hierarchy is read from ARPriceLevels and overwrites the
            // master base and level; otherwise the level is a lone root whose master is its own ID
            // (zero when unsaved) at level 0.
            if (this._lngBasePriceLevelID > 0 || this._lngPriceLevelID > 0)
            {
                this._objHierarchy.Load(this._lngPriceLevelID, this._lngBasePriceLevelID, "ARPriceLevels", "PriceLevelID", "BasePriceLevelID", "PriceLevel", "Description");
                this._lngMasterBasePriceLevelID = this._objHierarchy.MasterBaseHierarchyID;
                this._lngHierarchyLevel = this._objHierarchy.MyLevel;
            }
            else
            {
                this._lngMasterBasePriceLevelID = this._lngPriceLevelID;
                this._lngHierarchyLevel = 0;
            }
        }
    }
}
