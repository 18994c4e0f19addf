/*
 * Maps one row of the PRActivityCodes table onto an object: the private fields hold the column
 * values, Load fills them from the row with a given key, Save writes them back inside a
 * transaction and Delete removes a row by key. The ID field is the shared state that ties these
 * together: it is 0 for an object that has never been saved, Save inserts in that case and updates
 * the row with that key otherwise, and Load and Delete both set it, so a Save after either of them
 * targets the same key.
 */
using System;
using System.Runtime.InteropServices;

// Default namespace for EA BL classes. Alias this namespace to "EABL" in the code.
namespace DG.EA.BL
{
    /// <summary>Object to represent a Payroll activity code.</summary>
    [ProgId("CoPRActivityCode_NET.CoPRActivityCode")]
    public class CoPRActivityCode
    {
        private const string ME_NAME = "CoPRActivityCode";


        /// <summary />
        public CoPRActivityCode() { }


        #region Private data

        /// <summary>
        /// Zero means there is no row yet; Save inserts when it sees 0 and then stores here the key
        /// that the insert returns.
        /// </summary>
        private int _lID = 0;
        private string _sActivityCode = string.Empty;
        private string _sDescription = string.Empty;
        private int _lActivityCodeCategoryID = 0;
        private bool _bActive = true;
        /// <summary>
        /// These defaults are what Save writes for a new object whose TaxFlag and TaxFlagID were
        /// never set or loaded.
        /// </summary>
        private int _iTaxFlag = 2;
        private int _iTaxFlagID = 3;
        private bool _bResponded = true;
        /// <summary>
        /// Only Load fills this field, and it is exposed read-only through IsSystemCode; Save does
        /// not write this column, so the value in the table is left as it is.
        /// </summary>
        private bool _bIsSystemCode;

        #endregion


        /// <summary>Load</summary>
        /// <param name="lActivityCodeID" type="Integer">Primary key of the code to load.</param>
        /// <returns>Boolean</returns>
        public bool Load(int lActivityCodeID)
        {
            DG.DB.Results crsTemp = null;

            // Validate parameter and update info
            if (lActivityCodeID < 0)
            {
                return false;
            }

            // Select fields
            if (DG.DB.Connection.GetResults("SELECT * FROM PRActivityCodes WHERE ActivityCodeID = " + lActivityCodeID.ToString(), out crsTemp))
            {
                this.ID = crsTemp.FieldValueInt("ActivityCodeID");
                this.ActivityCode = crsTemp.FieldValueString("ActivityCode");
                this.Description = crsTemp.FieldValueString("Description");
                // Columns whose properties are not used here are written straight into the fields;
                // IsSystemCode has no setter, so its field must be set this way.
                this._lActivityCodeCategoryID = crsTemp.FieldValueInt("ActivityCodeCategoryID");
                this._iTaxFlag = crsTemp.FieldValueInt("TaxFlag");
                this._iTaxFlagID = crsTemp.FieldValueInt("TaxFlagID");
                this.Active = crsTemp.FieldValueBool("Active");
                this._bResponded = crsTemp.FieldValueBool("Responded");
                this._bIsSystemCode = crsTemp.FieldValueBool("IsSystemCode");
            }
            // This runs whether or not the query succeeded, so the result set is closed on both
            // paths.
            DG.DB.Connection.CloseResults(crsTemp);

            return true;
        }


        /// <summary>Save</summary>
        /// <returns is="Integer">The lngActivityCodeID of the saved activity code</returns>
        public int Save()
        {
            int lngNewActivityCodeID = 0;
            bool bIsNew = false;
            bool bTransActive = false;
            DG.DB.SQLStatement sqlSave = new DG.DB.SQLStatement();

            // There is no catch, so an exception propagates to the caller after the finally block
            // has rolled back; the return statement is reached only on success.
            try
            {
                // Save
                DG.DB.Connection.BeginTrans("CoPRActivityCode_Save", ref bTransActive);

                sqlSave.Reset("PRActivityCodes");
                sqlSave.addString("ActivityCode", this._sActivityCode);
                sqlSave.addString("Description", this._sDescription);
                sqlSave.addInt("ActivityCodeCategoryID", this._lActivityCodeCategoryID);
                sqlSave.addInt("TaxFlag", this._iTaxFlag);
                sqlSave.addInt("TaxFlagID", this._iTaxFlagID);
                sqlSave.addBool("Responded", this._bResponded);
                sqlSave.addBool("Active", this._bActive);
                sqlSave.addString("UpdatorID", DG.Environment.Common.AppUserName);
                // addPreparedString passes GETDATE() through as an SQL expression, so the database
                // server's clock stamps the row.
                sqlSave.addPreparedString("LastUpdate", "GETDATE()");

                // Example: a new object with ID 0 takes this branch, also writes CreatorID and
                // CreateDate, and gets the key returned by the insert; an object loaded with ID 42
                // takes the update branch for row 42.
                if (this._lID == 0)
                {
                    bIsNew = true;
                    sqlSave.addString("CreatorID", DG.Environment.Common.AppUserName);
                    sqlSave.addPreparedString("CreateDate", "GETDATE()");
                    this._lID = DG.DB.Connection.ExecuteStatement(sqlSave, DG.DB.SQLStatement.StatementType.stInsert);
                }
                else
                {
                    bIsNew = false;
                    // The key is bound as a parameter and referred to as [@ActivityCodeID] in the
                    // WHERE text.
                    sqlSave.Where.addInt("@ActivityCodeID", this._lID);
                    sqlSave.Where.Append("ActivityCodeID = [@ActivityCodeID]");
                    DG.DB.Connection.ExecuteStatement(sqlSave, DG.DB.SQLStatement.StatementType.stUpdate);
                }

                DG.DB.Connection.CommitTrans("CoPRActivityCode_Save", ref bTransActive);

                lngNewActivityCodeID = this._lID;
                sqlSave = null;
            }
            finally
            {
                if (bTransActive)
                {
                    // There was an error
                    if (bIsNew)
                    {
                        // A failed insert has already stored a key that the rollback undoes, so ID
                        // goes back to 0 and the next Save inserts again.
                        this._lID = 0;
                    }
                    DG.DB.Connection.RollbackTrans("CoPRActivityCode_Save", bTransActive);
                }
            }

            return lngNewActivityCodeID;
        }


        /// <summary>Delete</summary>
        /// <param name="lActivityCodeID" type="Integer">The ActivityCodeID to delete. This parameter can be omitted, in that case the ID used will be the object's ID.</param>
        /// <returns is="Boolean">True if the activity code was deleted, False otherwise</returns>
        public bool Delete(int lActivityCodeID)
        {
            bool fDelete = false;

            // A key of 0 or less keeps the object's current ID; otherwise the argument replaces
            // it, so afterward the object refers to the deleted key.
            if (lActivityCodeID > 0)
            {
                this.ID = lActivityCodeID;
            }

            // If we don't get an error then the delete was OK
            DG.DB.Connection.Execute("DELETE FROM PRActivityCodes WHERE ActivityCodeID = " + this.ID.ToString());
            // The result is true whenever Execute returns without throwing, including when no row
            // matched.
            fDelete = true;

            return fDelete;
        }


        /// <summary>Delete</summary>
        /// <returns type="Boolean">True if the activity code was deleted, False otherwise</returns>
        public bool Delete()
        {
            // Passes 0 so that the one-argument overload falls back to the object's own ID.
            return Delete(0);
        }


        #region Public properties

        /// <summary>ID</summary>
        /// <value>Integer</value>
        /// <returns>Integer</returns>
        public int ID
        {
            get
            {
                return this._lID;
            }
            // Setting a nonzero ID makes the next Save update that row instead of inserting one.
            set
            {
                this._lID = value;
            }
        }


        /// <summary>ActivityCode</summary>
        /// <value>String</value>
        /// <returns>String</returns>
        public string ActivityCode
        {
            get
            {
                return this._sActivityCode;
            }
            set
            {
                this._sActivityCode = value;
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


        /// <summary>ActivityCodeCategoryID</summary>
        /// <value>Integer</value>
        /// <returns>Integer</returns>
        public int ActivityCodeCategoryID
        {
            get
            {
                return this._lActivityCodeCategoryID;
            }
            set
            {
                this._lActivityCodeCategoryID = value;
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


        /// <summary>Responded</summary>
        /// <value>Boolean</value>
        /// <returns>Boolean</returns>
        public bool Responded
        {
            get
            {
                return this._bResponded;
            }
            set
            {
                this._bResponded = value;
            }
        }


        /// <summary>TaxFlag</summary>
        /// <value>Integer</value>
        /// <returns>Integer</returns>
        public int TaxFlag
        {
            get
            {
                return this._iTaxFlag;
            }
            set
            {
                this._iTaxFlag = value;
            }
        }


        /// <summary>TaxFlagID</summary>
        /// <value>Integer</value>
        /// <returns>Integer</returns>
        public int TaxFlagID
        {
            get
            {
                return this._iTaxFlagID;
            }
            set
            {
                this._iTaxFlagID = value;
            }
        }


        /// <summary>IsSystemCode</summary>
        /// <returns>Boolean</returns>
        public bool IsSystemCode
        {
            // Read-only, so only Load can change this value.
            get
            {
                return this._bIsSystemCode;
            }
        }

        #endregion
    }
}
