/*
 * Holds one row of the ICTransactionWarrantyVoids table in memory and keeps it in step with the
 * database. Load reads a row by its key and hands the result set to LoadRS, which copies the
 * columns into the fields and clears the status flags. The property setters raise a dirty flag
 * that stays up until a load, a successful Save or ResetIsDirtyFlag. Save then picks a delete, an
 * insert or an update from the Deleted flag and from whether the key is still zero, and runs that
 * statement inside a transaction.
 */
namespace DG.EA.BL
{
    using System.Runtime.InteropServices;
    using System;
    using DG.DB;
    using DG.Environment;
    using DG.Utils;

    [ProgId("CoICTransactionWarrantyVoid_NET.CoICTransactionWarrantyVoid")]
    public class CoICTransactionWarrantyVoid : ICoCollectable
    {
        // Constants
        private const string ME_NAME = "CoICTransactionWarrantyVoid";

        // Class variables
        private int _lICTransactionWarrantyVoidID;
        private int _lTransactionWarrantyGroupID;
        private int _lQuantity;
        private bool _bIsVoid;
        private string _sVoidingReason = string.Empty;

        // Status variables
        private bool _bDeleted;
        /// <summary>
        /// Raised by any setter that changes a value and by Deleted; Save returns at once without
        /// touching the database while it is false.
        /// </summary>
        private bool _bIsDirty;

        #region Class properties

        /// <summary>
        /// Read-only alias of the primary key; zero means the row has not been inserted yet, which
        /// is how Save chooses an insert.
        /// </summary>
        public int ID
        {
            get
            {
                return this.ICTransactionWarrantyVoidID;
            }
        }

        public int ICTransactionWarrantyVoidID
        {
            get
            {
                return _lICTransactionWarrantyVoidID;
            }
            set
            {
                // The flag only ever rises here: setting the same value, such as Quantity from 5
                // to 5, keeps an earlier true rather than clearing it.
                _bIsDirty = _lICTransactionWarrantyVoidID != value || _bIsDirty;
                _lICTransactionWarrantyVoidID = value;
            }
        }

        public int TransactionWarrantyGroupID
        {
            get
            {
                return _lTransactionWarrantyGroupID;
            }
            set
            {
                _bIsDirty = _lTransactionWarrantyGroupID != value || _bIsDirty;
                _lTransactionWarrantyGroupID = value;
            }
        }

        public int Quantity
        {
            get
            {
                return _lQuantity;
            }
            set
            {
                _bIsDirty = _lQuantity != value || _bIsDirty;
                _lQuantity = value;
            }
        }

        public bool IsVoid
        {
            get
            {
                return _bIsVoid;
            }
            set
            {
                _bIsDirty = _bIsVoid != value || _bIsDirty;
                _bIsVoid = value;
            }
        }

        public string VoidingReason
        {
            get
            {
                return _sVoidingReason;
            }
            set
            {
                _bIsDirty = _sVoidingReason != value || _bIsDirty;
                _sVoidingReason = value;
            }
        }

        public bool Deleted
        {
            get
            {
                return _bDeleted;
            }
            set
            {
                // Unlike the other setters, this marks the object dirty even when the value does
                // not change, so setting Deleted to false still makes the next Save write the row.
                _bDeleted = value;
                _bIsDirty = true;
            }
        }
        
 
        public bool IsDirty
           {
               get
               {
                   bool bReturn = false;

                   bReturn = _bIsDirty;
    
                   return bReturn;
               }
           }

        #endregion

        #region Internal class functions

        public void ResetIsDirtyFlag()
        {
            this._bIsDirty = false;
        }

        /// <summary>
        /// The copy gets every data field through Assign but starts with both status flags false,
        /// so a clone of an edited or deleted object is clean and will not be saved until it is
        /// changed.
        /// </summary>
        public CoICTransactionWarrantyVoid Clone()
        {
            CoICTransactionWarrantyVoid oReturn = null;

            oReturn = new CoICTransactionWarrantyVoid();
            oReturn.Assign(this);

            return oReturn;
        }

        /// <summary>
        /// Compares primary keys only; an unsaved object with key 0 is never equal to anything, not
        /// even to itself, and a null argument throws when its key is read.
        /// </summary>
        public bool Equal(CoICTransactionWarrantyVoid oRVal)
        {
            bool bReturn = false;

            bReturn = false;

            // ** Field(s) which make up the primary key should be compared here. **
            if (oRVal.ICTransactionWarrantyVoidID == _lICTransactionWarrantyVoidID && _lICTransactionWarrantyVoidID > 0)
            {
                bReturn = true;
            }

            return bReturn;
        }

        /// <summary>
        /// Copies the five data fields directly, bypassing the setters, so this object's dirty and
        /// deleted flags keep whatever values they had.
        /// </summary>
        public void Assign(CoICTransactionWarrantyVoid oRVal)
        {
            _lICTransactionWarrantyVoidID = oRVal.ICTransactionWarrantyVoidID;
            _lTransactionWarrantyGroupID = oRVal.TransactionWarrantyGroupID;
            _lQuantity = oRVal.Quantity;
            _bIsVoid = oRVal.IsVoid;
            _sVoidingReason = oRVal.VoidingReason;
        }

        #endregion

        #region Constructor /Destructor

        public CoICTransactionWarrantyVoid()
        {
            this.InitializeValues();
        }

        ~CoICTransactionWarrantyVoid()
        {

        }

        public void Dispose()
        {

        }
        #endregion
        #region Class Functions

        /// <summary>
        /// Resets the data fields only; the dirty and deleted flags are left to the callers.
        /// </summary>
        public void InitializeValues()
        {
            _lICTransactionWarrantyVoidID = 0;
            _lTransactionWarrantyGroupID = 0;
            _lQuantity = 0;
            _bIsVoid = false;
            _sVoidingReason = "";
        }

        //populates this.
        public bool LoadRS(DG.DB.Results oRs)
        {
            // Reads the current row by column name; the flags are cleared afterwards because the
            // object now matches the database, and the method always returns true.
            _lICTransactionWarrantyVoidID = oRs.FieldValueInt("ICTransactionWarrantyVoidID");
            _lTransactionWarrantyGroupID = oRs.FieldValueInt("TransactionWarrantyGroupID");
            _lQuantity = oRs.FieldValueInt("Quantity");
            _bIsVoid = oRs.FieldValueBool("IsVoid");
            _sVoidingReason = oRs.FieldValueString("VoidingReason");

            _bIsDirty = false;
            _bDeleted = false;
    
            return true;
        }
        
        /// <summary>
        /// Returns true only when the row query succeeds; an ID below 1 or a failed query resets
        /// the fields to their defaults and returns false, and both flags end cleared on every
        /// path.
        /// </summary>
        public bool Load(int lID)
        {
            bool bReturn = false;
            string sSQL = string.Empty;
            DG.DB.Results oRs = null;

            if (lID < 1)
            {
                //IC transaction warranty voids ID is required
                this.InitializeValues();
            }
            else 
            {
                sSQL = "SELECT * FROM ICTransactionWarrantyVoids WHERE ICTransactionWarrantyVoidID = " + lID.ToString();

                if (DG.DB.Connection.GetResults(sSQL, out oRs))
                {
                    bReturn = this.LoadRS(oRs);
                }
                else
                {
                    this.InitializeValues();
                }
            }

            this._bIsDirty = false;
            this._bDeleted = false;

            // Reached on all three paths, including the lID < 1 path where oRs is still null.
            DG.DB.Connection.CloseResults(oRs);

            return bReturn;
        }

        /// <summary>
        /// Returns 0 when nothing was dirty or the row was deleted, otherwise the row's key: an
        /// insert that the database numbers 42 returns 42 and keeps it in the key field.
        /// </summary>
        public int Save()
        {
            int lReturn = 0;

            bool bHasMaxBeenUpdated = false; // set to true if we used LAST_INSERTED_ID to test if we need to roll back the trans.

            bool bTransactionBegan = false;

            DG.DB.SQLStatement oSQL = new DG.DB.SQLStatement();

            try
            {
                if (!_bIsDirty)
                {
                    return lReturn;
                }

                bHasMaxBeenUpdated = false;

                oSQL.Reset("ICTransactionWarrantyVoids");


                // A delete needs no column values, so the column list is built only for an insert
                // or an update.
                if (!this._bDeleted)
                {
                    oSQL.addInt("TransactionWarrantyGroupID", _lTransactionWarrantyGroupID);
                    oSQL.addInt("Quantity", _lQuantity);
                    oSQL.addBool("IsVoid", _bIsVoid);
                    oSQL.addString("VoidingReason", _sVoidingReason);
                }

                // bTransactionBegan is passed by reference so the finally block can tell whether a
                // transaction is still open.
                DG.DB.Connection.BeginTrans("CoICTransactionWarrantyVoid_Save", ref bTransactionBegan);

                if (this._bDeleted)
                {
                    //Add the ID where condition to the SQL statement
                    oSQL.Where.Append("ICTransactionWarrantyVoidID = [@ICTransactionWarrantyVoidID]");
                    oSQL.Where.addInt("@ICTransactionWarrantyVoidID", _lICTransactionWarrantyVoidID);
                    DG.DB.Connection.ExecuteStatement(oSQL, DG.DB.SQLStatement.StatementType.stDelete);
                    lReturn = 0;
                }
                else
                {

                    // A zero key means the row was never inserted, so an insert is chosen; any
                    // other key updates that row.
                    if (_lICTransactionWarrantyVoidID == 0)
                    {
                        bHasMaxBeenUpdated = true;

                        //There is no ID, therefore we want to do an insert 
                        oSQL.addString("CreatorID", DG.Environment.Common.AppUserName);
                        // The creator and creation date are written only on insert; updates leave
                        // those columns untouched.
                        oSQL.addPreparedString("CreateDate", "GETDATE()"); 
                        // The value ExecuteStatement returns for the insert becomes this object's
                        // key.
                        _lICTransactionWarrantyVoidID = DG.DB.Connection.ExecuteStatement(oSQL, DG.DB.SQLStatement.StatementType.stInsert);
                    }
                    else
                    {
                        //Add the ID where condition to the SQL statement
                        oSQL.Where.Append("ICTransactionWarrantyVoidID = [@ICTransactionWarrantyVoidID]");
                        oSQL.Where.addInt("@ICTransactionWarrantyVoidID", _lICTransactionWarrantyVoidID);

                        DG.DB.Connection.ExecuteStatement(oSQL, DG.DB.SQLStatement.StatementType.stUpdate);
                    }

                    //Return our ICTransactionWarrantyVoidID
                    lReturn = _lICTransactionWarrantyVoidID;
                
                }

                // The flags are cleared only after the commit, so a failure before this point
                // leaves the object dirty for a retry.
                DG.DB.Connection.CommitTrans("CoICTransactionWarrantyVoid_Save", ref bTransactionBegan);

                this._bIsDirty = false;
                this._bDeleted = false;
     
                oSQL = null;
                
            }
            finally
            {
                // Runs on every exit from the try, including the early return for a clean object;
                // a rollback happens only when bTransactionBegan is still true, which covers an
                // exception between BeginTrans and a completed commit.
                if (bTransactionBegan)
                {
                    if (bHasMaxBeenUpdated)
                    {
                        // A rolled-back insert must not leave its new key behind, or the next Save
                        // would try to update a row that does not exist instead of inserting it.
                        _lICTransactionWarrantyVoidID = 0;
                    }
                     
                    DG.DB.Connection.RollbackTrans("CoICTransactionWarrantyVoid_Save", bTransactionBegan);
                }
     
            }

            return lReturn;
        }
        #endregion

    }
}
