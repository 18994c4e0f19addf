/*
 * Holds one row of the SCQReportMaterialWarranties table in memory and moves it to and from the
 * database. Load fetches a row by key and hands the result set to LoadRS, which copies the row's
 * columns into the private fields. Callers may also call LoadRS directly with a result set that is
 * already positioned. Save writes the same fields back in a single transaction. It deletes the row
 * when Deleted is set, inserts it when the key is still zero, and updates it otherwise. Clone and
 * Assign copy the persisted business values between instances without touching the database.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using DG.EA.BL;
using DG.Utils;
using DG.Exceptions;
using System.Data;
using DG.DB;
using DG.DB.Utils;
using DG.Environment;

namespace DG.EA.BL
{
    /// <summary>
    /// Exposes the class to COM under this ProgId, so COM clients create it by that name.
    /// </summary>
    [ProgId("CoSCQReportMaterialWarranty_NET.CoSCQReportMaterialWarranty")]
    public class CoSCQReportMaterialWarranty
    {
        /// <summary>
        /// Prefix for the transaction names that Save passes to BeginTrans, CommitTrans and
        /// RollbackTrans.
        /// </summary>
        private const string ME_NAME = "CoSCQReportMaterialWarranty";

        #region Fields
        /// <summary>
        /// Primary key of the row. Zero means the row is not inserted yet, and that is the value
        /// Save tests to choose an insert over an update.
        /// </summary>
        private int _lSCQReportMaterialWarrantyID;
        private int _lCallID;
        private int _lDetailID;
        private int _lWarrantyID;
        private int _lItemWarrantyTypeID;
		private int _lWarrantyMeterTypeID;
		/// <summary>
		/// The date fields start at Basic.DateNull rather than at DateTime's default, which matches
		/// what InitializeValues resets them to.
		/// </summary>
		private System.DateTime _dtPartEndDate = Basic.DateNull;
		private double _dblPartEndMeter;
        private System.DateTime _dtLaborEndDate = Basic.DateNull;
		private double _dblLaborEndMeter;
        private System.DateTime _dtWarrantyEndDate = Basic.DateNull;
		private double _dblWarrantyEndMeter;
		private bool _bActive;
        /// <summary>
        /// The audit values are filled only by LoadRS. Save never writes them from these fields; it
        /// stamps the current application user and the database time instead.
        /// </summary>
        private string _sCreatorID = string.Empty;
        private string _sUpdatorID = string.Empty;
        private System.DateTime _dtCreateDate = Basic.DateNull;
        private System.DateTime _dtLastUpdate = Basic.DateNull;
        /// <summary>
        /// Set by callers through Deleted so that the next Save deletes the row instead of writing
        /// it. LoadRS clears it again.
        /// </summary>
        private bool _bDeleted;
		/// <summary>
		/// Cleared by LoadRS and exposed read-only through IsDirty.
		/// </summary>
		private bool _bIsDirty;
        #endregion

        #region Properties
        /// <summary>
        /// Read-only alias of SCQReportMaterialWarrantyID.
        /// </summary>
        public int ID
        {
            get
            {
                return SCQReportMaterialWarrantyID;
            }
        }

        public int SCQReportMaterialWarrantyID
        {
            get
            {
                return _lSCQReportMaterialWarrantyID;
            }
            set
            {
                _lSCQReportMaterialWarrantyID = value;
            }
        }

        public int CallID
        {
            get
            {
                return _lCallID;
            }
            set
            {
                _lCallID = value;
            }
        }

        public int DetailID
        {
            get
            {
                return _lDetailID;
            }
            set
            {
                _lDetailID = value;
            }
        }

        public int WarrantyID
        {
            get
            {
                return _lWarrantyID;
            }
            set
            {
                _lWarrantyID = value;
            }
        }

        public int ItemWarrantyTypeID
        {
            get
            {
                return _lItemWarrantyTypeID;
            }
            set
            {
                _lItemWarrantyTypeID = value;
            }
        }

        public int WarrantyMeterTypeID
		{
			get
			{
				return _lWarrantyMeterTypeID;
			}
			set
			{
				_lWarrantyMeterTypeID = value;
			}
		}

		public DateTime PartEndDate
		{
			get
			{
				return _dtPartEndDate;
			}
			set
			{
				_dtPartEndDate = value;
			}
		}

		public Double PartEndMeter
		{
			get
			{
				return _dblPartEndMeter;
			}
			set
			{
				_dblPartEndMeter = value;
			}
		}

		public DateTime LaborEndDate
		{
			get
			{
				return _dtLaborEndDate;
			}
			set
			{
				_dtLaborEndDate = value;
			}
		}

		public Double LaborEndMeter
		{
			get
			{
				return _dblLaborEndMeter;
			}
			set
			{
				_dblLaborEndMeter = value;
			}
		}

		public DateTime WarrantyEndDate
		{
			get
			{
				return _dtWarrantyEndDate;
			}
			set
			{
				_dtWarrantyEndDate = value;
			}
		}

		public Double WarrantyEndMeter
		{
			get
			{
				return _dblWarrantyEndMeter;
			}
			set
			{
				_dblWarrantyEndMeter = value;
			}
		}

        public bool Active
        {
            get
            {
                return _bActive;
            }
            set
            {
                _bActive = value;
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
                _bDeleted = value;
            }
        }

		public bool IsDirty
		{
			get
			{
				return _bIsDirty;
			}
		}
		#endregion

        #region Methods

        /// <summary>
        /// Returns a new instance filled by Assign. It carries the key and the business values, but
        /// the audit fields, Deleted and IsDirty stay at their constructor defaults.
        /// </summary>
        public CoSCQReportMaterialWarranty Clone()
        {
            CoSCQReportMaterialWarranty oRVal = null;

            oRVal = new CoSCQReportMaterialWarranty();
            oRVal.Assign(this);

            return oRVal;
        }

        /// <summary>
        /// Two instances are equal only when they hold the same positive key. An unsaved record
        /// with key 0 is never equal to anything, not even itself. oRVal must not be null, because
        /// its key is read without a check.
        /// </summary>
        public bool Equal(CoSCQReportMaterialWarranty oRVal)
        {
            bool bRVal = false;

            bRVal = false;
            if (oRVal.SCQReportMaterialWarrantyID == this._lSCQReportMaterialWarrantyID && this._lSCQReportMaterialWarrantyID > 0)
            {
                bRVal = true;
            }
            return bRVal;
        }

        /// <summary>
        /// Copies the key, the foreign keys, the warranty dates and meters, and Active from oRVal.
        /// The creator and updator, the create and update dates, Deleted and IsDirty keep their
        /// current values.
        /// </summary>
        public void Assign(CoSCQReportMaterialWarranty oRVal)
        {
            _lSCQReportMaterialWarrantyID = oRVal.SCQReportMaterialWarrantyID;
            _lCallID = oRVal.CallID;
            _lDetailID = oRVal.DetailID;
            _lWarrantyID = oRVal.WarrantyID;
            _lItemWarrantyTypeID = oRVal.ItemWarrantyTypeID;
            _lWarrantyMeterTypeID = oRVal.WarrantyMeterTypeID;
            _dtPartEndDate = oRVal.PartEndDate;
            _dblPartEndMeter = oRVal.PartEndMeter;
            _dtLaborEndDate = oRVal.LaborEndDate;
            _dblLaborEndMeter = oRVal.LaborEndMeter;
            _dtWarrantyEndDate = oRVal.WarrantyEndDate;
            _dblWarrantyEndMeter = oRVal.WarrantyEndMeter;
            _bActive = oRVal.Active;
        }
        #endregion

		#region Constructor/Destructor

		public CoSCQReportMaterialWarranty()
        {
        }

		~CoSCQReportMaterialWarranty()
		{
		}

		public void Dispose()
		{
		}

		#endregion

        #region Private/Public Methods
        /// <summary>
        /// Resets every persisted value to zero, false, an empty string or Basic.DateNull. Deleted
        /// and IsDirty keep their current values.
        /// </summary>
        public void InitializeValues()
        {
            _lSCQReportMaterialWarrantyID = 0;
            _lCallID = 0;
            _lDetailID = 0;
            _lWarrantyID = 0;
            _lItemWarrantyTypeID = 0;
            _lWarrantyMeterTypeID = 0;
            _dtPartEndDate = Basic.DateNull;
            _dblPartEndMeter = 0.0;
            _dtLaborEndDate = Basic.DateNull;
            _dblLaborEndMeter = 0.0;
            _dtWarrantyEndDate = Basic.DateNull;
            _dblWarrantyEndMeter = 0.0;
            _bActive = false;
            _sCreatorID = "";
            _sUpdatorID = "";
            _dtCreateDate = Basic.DateNull;
            _dtLastUpdate = Basic.DateNull;
        }


        /// <summary>
        /// Reads the current row of oRs without moving it, so the caller positions the result set
        /// and closes it. It always returns true.
        /// </summary>
        public bool LoadRS(Results oRs)
        {
            _lSCQReportMaterialWarrantyID = oRs.FieldValueInt("SCQReportMaterialWarrantyID");
            _lCallID = oRs.FieldValueInt("CallID");
            _lDetailID = oRs.FieldValueInt("DetailID");
            _lWarrantyID = oRs.FieldValueInt("WarrantyID");
            _lItemWarrantyTypeID = oRs.FieldValueInt("ItemWarrantyTypeID");
            // From this column on, values are read with the NZ variants, unlike the key and
            // foreign-key columns above.
            _lWarrantyMeterTypeID = oRs.NZFieldValueInt("WarrantyMeterTypeID");
            _dtPartEndDate = oRs.NZFieldValueDateTime("PartEndDate");
            _dblPartEndMeter = oRs.NZFieldValueDouble("PartEndMeter");
            _dtLaborEndDate = oRs.NZFieldValueDateTime("LaborEndDate");
            _dblLaborEndMeter = oRs.NZFieldValueDouble("LaborEndMeter");
            _dtWarrantyEndDate = oRs.NZFieldValueDateTime("WarrantyEndDate");
            _dblWarrantyEndMeter = oRs.NZFieldValueDouble("WarrantyEndMeter");
            _bActive = oRs.FieldValueBool("Active");
            _sCreatorID = oRs.FieldValueString("CreatorID");
            _sUpdatorID = oRs.FieldValueString("UpdatorID");
            _dtCreateDate = oRs.FieldValueDateTime("CreateDate");
            _dtLastUpdate = oRs.FieldValueDateTime("LastUpdate");
            // A freshly loaded record starts clean and not marked for deletion.
            _bIsDirty = false;
            _bDeleted = false;

            return true;
        }

		/// <summary>
		/// Loads the row whose key is lID. If the key is below 1, or GetResults reports failure,
		/// the fields are cleared through InitializeValues and the method returns false.
		/// </summary>
		public bool Load(int lID)
		{
			bool bValue = false;
			string sSQL = string.Empty;
			Results oRs = null;

			if (lID < 1)
			{
				InitializeValues();
				return false;
			}

			sSQL = "SELECT * FROM SCQReportMaterialWarranties WHERE SCQReportMaterialWarrantyID = " + lID.ToString();
			if (Connection.GetResults(sSQL, out oRs))
			{
                bValue = LoadRS(oRs);
			}
			else
			{
				InitializeValues();
			}

			// The result set is closed on both paths, after LoadRS has copied what it needs.
			Connection.CloseResults(oRs);
			return bValue;
		}

		/// <summary>
		/// Writes the record in one transaction and returns its key: 0 after a delete, the new
		/// identity after an insert, or the existing key after an update. Exceptions are not caught
		/// here; the finally block only rolls back and lets them propagate.
		/// </summary>
		public int Save()
		{
			int lValue = 0;
			bool bAddMode = false;
			bool bInTransaction = false;
			SQLStatement oSQLStatement = new SQLStatement();

			try
			{
				bAddMode = false;

				//
				// Initialize the SQL Statement:
				//
				oSQLStatement.Reset("SCQReportMaterialWarranties");

                // A delete needs only the WHERE clause, so column values are added only for
                // inserts and updates.
                if (_bDeleted == false)
                {
                    //
				    // Add all fields to be saved to the SQL Statement:
				    //

				    // this is an implied zero-safe field , so use an addInt
                    oSQLStatement.addInt("CallID", _lCallID);

                    // this is an implied zero-safe field , so use an addInt
                    oSQLStatement.addInt("DetailID", _lDetailID);

                    // this is an implied zero-safe field , so use an addInt
                    oSQLStatement.addInt("WarrantyID", _lWarrantyID);

                    // this is an implied zero-safe field , so use an addInt
                    oSQLStatement.addInt("ItemWarrantyTypeID", _lItemWarrantyTypeID);

                    // this is an explicit zero-safe field , so use an addZNInt
                    oSQLStatement.addZNInt("WarrantyMeterTypeID", _lWarrantyMeterTypeID);

                    // this is an explicit zero-safe field , so use an addZNDateTime
                    oSQLStatement.addZNDateTime("PartEndDate", _dtPartEndDate);

                    // this is an explicit zero-safe field , so use an addZNDouble
                    oSQLStatement.addZNDouble("PartEndMeter", _dblPartEndMeter);

                    // this is an explicit zero-safe field , so use an addZNDateTime
                    oSQLStatement.addZNDateTime("LaborEndDate", _dtLaborEndDate);

                    // this is an explicit zero-safe field , so use an addZNDouble
                    oSQLStatement.addZNDouble("LaborEndMeter", _dblLaborEndMeter);

                    // this is an explicit zero-safe field , so use an addZNDateTime
                    oSQLStatement.addZNDateTime("WarrantyEndDate", _dtWarrantyEndDate);

                    // this is an explicit zero-safe field , so use an addZNDouble
                    oSQLStatement.addZNDouble("WarrantyEndMeter", _dblWarrantyEndMeter);

                    // this is an implied zero-safe field , so use an addBool
                    oSQLStatement.addBool("Active", _bActive);

                    // The updator and update time are set on every insert and update. They come
                    // from the application user name and the database's GETDATE() expression, not
                    // from any value held in the object.
                    oSQLStatement.addString("UpdatorID", DG.Environment.Common.AppUserName);
                    oSQLStatement.addPreparedString("LastUpdate", "GETDATE()");
                }

                //
                // Start the transaction:
                //
				Connection.BeginTrans(ME_NAME + "_Save", ref bInTransaction);

                //
                // Delete the current record or save the current record:
                //
                if (_bDeleted == true)
                {
                    // Deletes by key. The in-memory fields, including the key, stay unchanged even
                    // though 0 is returned.
                    oSQLStatement.Where.Append("SCQReportMaterialWarrantyID = [@SCQReportMaterialWarrantyID]");
                    oSQLStatement.Where.addInt("@SCQReportMaterialWarrantyID", _lSCQReportMaterialWarrantyID);

                    Connection.ExecuteStatement(oSQLStatement, SQLStatement.StatementType.stDelete);
                    lValue = 0;
                }
                else if (_lSCQReportMaterialWarrantyID == 0)
                {
                    //
                    // Add a new record:
                    //

                    // make a note that we're in Add mode
                    bAddMode = true;

                    //
                    // Set the creator's ID to the current user's login ID:
                    //
                    oSQLStatement.addString("CreatorID", DG.Environment.Common.AppUserName);
                    // Creator and create time are added only on this insert path, so an update
                    // never overwrites them.
                    oSQLStatement.addPreparedString("CreateDate", "GETDATE()");

                    // The insert's return value becomes the new key, so later calls to Save take
                    // the update branch.
                    _lSCQReportMaterialWarrantyID = Connection.ExecuteStatement(oSQLStatement, SQLStatement.StatementType.stInsert);

                    lValue = _lSCQReportMaterialWarrantyID;
                }
                else
                {
                    //
                    // Modify an existing record:
                    //
                    oSQLStatement.Where.Append("SCQReportMaterialWarrantyID = [@SCQReportMaterialWarrantyID]");
                    oSQLStatement.Where.addInt("@SCQReportMaterialWarrantyID", _lSCQReportMaterialWarrantyID);
                    Connection.ExecuteStatement(oSQLStatement, SQLStatement.StatementType.stUpdate);

                    lValue = _lSCQReportMaterialWarrantyID;
                }


				//
				// Commit the transaction:
				//
				Connection.CommitTrans(ME_NAME + "_Save", ref bInTransaction);

				oSQLStatement = null;
			}
			finally
			{
				//
				// if an exception was thrown 
				// and its not commited/rolledback , then we should rollback
				if (bInTransaction)
				{
					// This runs while bInTransaction is still true, meaning the commit was not
					// reached. If an insert had already set the key, the key is put back to 0 so a
					// retry inserts again instead of updating a row the rollback removed. For
					// example, the insert returns 57 and the commit throws; the key goes back to 0
					// and the next Save inserts.
					if (bAddMode)
					{
						_lSCQReportMaterialWarrantyID = 0; //make sure its clean
					}

					Connection.RollbackTrans(ME_NAME + "_Save", bInTransaction);
				}
			}

			return lValue;
		}
        #endregion
    }//end of class CoSCQReportMaterialWarranty
}
