/*
 * Maps one row of PRActivityCodeCategories onto an object: the fields hold the columns, Load
 * copies a row in by key, Save writes all fields back inside a transaction and Delete removes a
 * row by key. The ID field decides the Save path, with 0 meaning insert and any other value
 * meaning an update of that key, and Load and Delete both set it. The key column is
 * ActivityCodeCategoryID, and UseInService is stored in the UseInServiceCalls column; every other
 * property uses its own name as its column name.
 */
using System;
using System.Runtime.InteropServices;

// Default namespace for EA BL classes. Alias this namespace to "EABL" in the code.
namespace DG.EA.BL
{
    /// <summary>A call code category used in Payroll.</summary>
    [ProgId("CoPRActivityCodeCategory_NET.CoPRActivityCodeCategory")]
    public class CoPRActivityCodeCategory
    {
        private const string ME_NAME = "CoPRActivityCodeCategory";


        /// <summary />
        public CoPRActivityCodeCategory() { }


        #region Private data

        /// <summary>
        /// Zero marks an unsaved category; Save inserts when it sees 0 and stores here the key
        /// returned by the insert.
        /// </summary>
        private int _lID = 0;
        private string _sActivityCodeCategory = string.Empty;
        private string _sDescription = string.Empty;
        /// <summary>
        /// A new category is active, and every other flag is false until it is set or loaded.
        /// </summary>
        private bool _bActive = true;
        private bool _bBillable = false;
        private bool _bPaidTime = false;
        private bool _bWorkTime = false;
        private bool _bRequirePayrollAdminRights = false;
        private string _sPRExportCode = string.Empty;
        /// <summary>
        /// This flag is read and written through the UseInServiceCalls column, not through a column
        /// named after the property.
        /// </summary>
        private bool _bUseInService = false;
        private bool _bUseInTimeCardEntry = false;
        private bool _bUseInUnavailable = false;
        private bool _bBypassMeterReadingRequirement = false;
        #endregion


        /// <summary>Load</summary>
        /// <param name="lActivityCodeCategoryID" type="Integer">The primary key of the category to load.</param>
        /// <returns>Boolean</returns>
        public bool Load(int lActivityCodeCategoryID)
        {
            DG.DB.Results crsTemp = null;

            // Validate parameter and update info
            if (lActivityCodeCategoryID < 0)
            {
                return false;
            }

            // Select fields
            if (DG.DB.Connection.GetResults("SELECT * FROM PRActivityCodeCategories WHERE ActivityCodeCategoryID = " + lActivityCodeCategoryID.ToString(), out crsTemp))
            {
                // Unlike the activity code class, every column here goes through its public
                // setter, and each of those setters only assigns its field.
                this.ID = crsTemp.FieldValueInt("ActivityCodeCategoryID");
                this.ActivityCodeCategory = crsTemp.FieldValueString("ActivityCodeCategory");
                this.Description = crsTemp.FieldValueString("Description");
                this.Active = crsTemp.FieldValueBool("Active");
                this.UseInService = crsTemp.FieldValueBool("UseInServiceCalls");
                this.UseInTimeCardEntry = crsTemp.FieldValueBool("UseInTimeCardEntry");
                this.UseInUnavailable = crsTemp.FieldValueBool("UseInUnavailable");
                this.Billable = crsTemp.FieldValueBool("Billable");
                this.PaidTime = crsTemp.FieldValueBool("PaidTime");
                this.WorkTime = crsTemp.FieldValueBool("WorkTime");
                this.RequirePayrollAdminRights = crsTemp.FieldValueBool("RequirePayrollAdminRights");
                this.PRExportCode = crsTemp.FieldValueString("PRExportCode");
                this.BypassMeterReadingRequirement = crsTemp.FieldValueBool("BypassMeterReadingRequirement");
            }
            // The result set is closed both when the query succeeds and when it returns no
            // results.
            DG.DB.Connection.CloseResults(crsTemp);
            return true;
        }


        /// <summary>Save</summary>
        /// <returns is="Integer">The activitycodecategoryid of the saved category</returns>
        public int Save()
        {
            int lngNewActivityCodeCategoryID = 0;
            bool bIsNew = false;
            bool bTransActive = false;
            DG.DB.SQLStatement sqlSave = new DG.DB.SQLStatement();

            // Without a catch block, any exception leaves this method once the finally block has
            // run, so the caller sees the exception and no return value.
            try
            {
                // Save
                DG.DB.Connection.BeginTrans("CoPRActivityCodeCategory_Save", ref bTransActive);

                // Reset points the statement at PRActivityCodeCategories before the columns are
                // added; the same column list serves both the insert and the update.
                sqlSave.Reset("PRActivityCodeCategories");
                sqlSave.addString("ActivityCodeCategory", this._sActivityCodeCategory);
                sqlSave.addString("Description", this._sDescription);
                sqlSave.addBool("Active", this._bActive);
                sqlSave.addBool("UseInServiceCalls", this._bUseInService);
                sqlSave.addBool("UseInTimeCardEntry", this._bUseInTimeCardEntry);
                sqlSave.addBool("UseInUnavailable", this._bUseInUnavailable);
                sqlSave.addBool("Billable", this._bBillable);
                sqlSave.addBool("PaidTime", this._bPaidTime);
                sqlSave.addBool("WorkTime", this._bWorkTime);
                sqlSave.addBool("RequirePayrollAdminRights", this._bRequirePayrollAdminRights);
                // PRExportCode is saved exactly as the object holds it and is an empty string by
                // default.
                sqlSave.addString("PRExportCode", this._sPRExportCode);
                sqlSave.addBool("BypassMeterReadingRequirement", this._bBypassMeterReadingRequirement);
                // UpdatorID and LastUpdate are written on both insert and update, and the database
                // server evaluates GETDATE().
                sqlSave.addString("UpdatorID", DG.Environment.Common.AppUserName);
                sqlSave.addPreparedString("LastUpdate", "GETDATE()");

                // Example: a fresh object with ID 0 adds CreatorID and CreateDate and inserts;
                // after Load(7) the ID is 7, and the same fields update row 7 instead.
                if (this._lID == 0)
                {
                    bIsNew = true;
                    sqlSave.addString("CreatorID", DG.Environment.Common.AppUserName);
                    sqlSave.addPreparedString("CreateDate", "GETDATE()");
                    // The value returned by the insert becomes the object's key before the commit,
                    // which is why the rollback path below resets it.
                    this._lID = DG.DB.Connection.ExecuteStatement(sqlSave, DG.DB.SQLStatement.StatementType.stInsert);
                }
                else
                {
                    bIsNew = false;
                    // The key is bound as a parameter and referenced as [@ActivityCodeCategoryID]
                    // in the WHERE clause.
                    sqlSave.Where.addInt("@ActivityCodeCategoryID", this._lID);
                    sqlSave.Where.Append("ActivityCodeCategoryID = [@ActivityCodeCategoryID]");
                    DG.DB.Connection.ExecuteStatement(sqlSave, DG.DB.SQLStatement.StatementType.stUpdate);
                }

                DG.DB.Connection.CommitTrans("CoPRActivityCodeCategory_Save", ref bTransActive);

                // This is copied only after the commit, so the variable stays 0 on any path that
                // does not commit.
                lngNewActivityCodeCategoryID = this._lID;
                sqlSave = null;
            }
            finally
            {
                if (bTransActive)
                {
                    // There was an error
                    if (bIsNew)
                    {
                        // Only a failed insert clears the ID; a failed update keeps the key the
                        // object was loaded with.
                        this._lID = 0;
                    }
                    DG.DB.Connection.RollbackTrans("CoPRActivityCodeCategory_Save", bTransActive);
                }
            }
            return lngNewActivityCodeCategoryID;
        }


        /// <summary>Delete</summary>
        /// <param name="lActivityCodeCategoryID" type="Integer">The primary key of the category to delete. The parameter can be omitted, if so then the object's ID is used.</param>
        /// <returns type="Boolean">True if the category was deleted, False otherwise</returns>
        public bool Delete(int lActivityCodeCategoryID)
        {
            // With 0 or a negative argument the object's ID is used; a positive argument
            // overwrites the ID first. Example: Delete(0) on an object with ID 12 deletes row 12,
            // while Delete(5) sets the ID to 5 and deletes row 5.
            if (lActivityCodeCategoryID > 0)
            {
                this.ID = lActivityCodeCategoryID;
            }

            // If we don't get an error then the delete was OK
            DG.DB.Connection.Execute("DELETE FROM PRActivityCodeCategories WHERE ActivityCodeCategoryID = " + this.ID.ToString());

            // True means only that Execute did not throw; it does not depend on how many rows were
            // deleted.
            return true;
        }


        /// <summary>Delete</summary>
        /// <returns type="Boolean">True if the category was deleted, False otherwise</returns>
        public bool Delete()
        {
            // Passes 0 so that the object's own ID is used.
            return Delete(0);
        }


        #region Public Properties

        /// <summary>ID</summary>
        /// <value>Integer</value>
        /// <returns>Integer</returns>
        public int ID
        {
            get
            {
                return this._lID;
            }
            // A nonzero ID switches the next Save from insert to update.
            set
            {
                this._lID = value;
            }
        }


        /// <summary>ActivityCodeCategory</summary>
        /// <value>String</value>
        /// <returns>String</returns>
        public string ActivityCodeCategory
        {
            get
            {
                return this._sActivityCodeCategory;
            }

            set
            {
                this._sActivityCodeCategory = value;
            }
        }


        /// <summary>BypassMeterReadingRequirement</summary>
        /// <value>Boolean</value>
        /// <returns>Boolean</returns>
        public bool BypassMeterReadingRequirement
        {
            get
            {
                return this._bBypassMeterReadingRequirement;
            }

            set
            {
                this._bBypassMeterReadingRequirement = value;
            }
        }


        /// <summary>Description</summary>
        /// <value>String</value>
        /// <returns>String</returns>
        public string Description
        {
            get
            {
                return this._sDescription;
            }

            set
            {
                this._sDescription = value;
            }
        }


        /// <summary>Active</summary>
        /// <value>Boolean</value>
        /// <returns>Boolean</returns>
        public bool Active
        {
            get
            {
                return this._bActive;
            }

            set
            {
                this._bActive = value;
            }
        }


        /// <summary>UseInService</summary>
        /// <value>Boolean</value>
        /// <returns>Boolean</returns>
        public bool UseInService
        {
            get
            {
                return this._bUseInService;
            }

            set
            {
                this._bUseInService = value;
            }
        }


        /// <summary>UseInTimeCardEntry</summary>
        /// <value>Boolean</value>
        /// <returns>Boolean</returns>
        public bool UseInTimeCardEntry
        {
            get
            {
                return this._bUseInTimeCardEntry;
            }

            set
            {
                this._bUseInTimeCardEntry = value;
            }
        }


        /// <summary>UseInUnavailable</summary>
        /// <value>Boolean</value>
        /// <returns>Boolean</returns>
        public bool UseInUnavailable
        {
            get
            {
                return this._bUseInUnavailable;
            }

            set
            {
                this._bUseInUnavailable = value;
            }
        }


        /// <summary>Billable</summary>
        /// <value>Boolean</value>
        /// <returns>Boolean</returns>
        public bool Billable
        {
            get
            {
                return this._bBillable;
            }

            set
            {
                this._bBillable = value;
            }
        }


        /// <summary>PaidTime</summary>
        /// <value>Boolean</value>
        /// <returns>Boolean</returns>
        public bool PaidTime
        {
            get
            {
                return this._bPaidTime;
            }

            set
            {
                this._bPaidTime = value;
            }
        }


        /// <summary>WorkTime</summary>
        /// <value>Boolean</value>
        /// <returns>Boolean</returns>
        public bool WorkTime
        {
            get
            {
                return this._bWorkTime;
            }

            set
            {
                this._bWorkTime = value;
            }
        }


        /// <summary>RequirePayrollAdminRights</summary>
        /// <value>Boolean</value>
        /// <returns>Boolean</returns>
        public bool RequirePayrollAdminRights
        {
            get
            {
                return this._bRequirePayrollAdminRights;
            }

            set
            {
                this._bRequirePayrollAdminRights = value;
            }
        }


        /// <summary>PRExportCode</summary>
        /// <value>String</value>
        /// <returns>String</returns>
        public string PRExportCode
        {
            get
            {
                return this._sPRExportCode;
            }

            set
            {
                this._sPRExportCode = value;
            }
        }

        #endregion
    }
}
