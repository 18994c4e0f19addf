using System;
using System.Runtime.InteropServices;

using DG.Utils;
using DG.DB;
using DG.DB.Utils;

namespace DG.EA.BL
{
	/// <summary>
	/// Class to represent the warranty of an item. Implements the
	/// ICoCollectable interface.
	/// </summary>
	[ProgId("CoICItemWarranty_NET.CoICItemWarranty")]
	public class CoICItemWarranty : DG.Utils.ICoCollectable
	{
		private const string ME_NAME		= "CoICItemWarranty";

		private int _lItemWarrantyID		= 0;
		private int _lItemID			= 0;
		private int _lWarrantyCodeID		= 0;
		private bool _bActive			= false;
		private bool _bDeleted			= false;
		/// <summary>
		/// Raised by the setters of the saved columns; cleared only by a load, a committed Save or
		/// ResetIsDirtyFlag.
		/// </summary>
		private bool _bIsDirty			= false;
		
		/// <summary>
		/// These three come from the warranty code lookup. Save never writes them, and their
		/// setters do not mark the object dirty.
		/// </summary>
		private int _lItemWarrantyTypeID	= 0;	
		private int _lWarrantyTypeID		= 0;
		
		private DateTime _dtStartDate	= Basic.DateNull;
		private DateTime _dtEndDate		= Basic.DateNull;

		private string _sCreatorID		= string.Empty;
		private string _sUpdatorID		= string.Empty;
		private DateTime _dtCreateDate	= Basic.DateNull;
		private DateTime _dtLastUpdate	= Basic.DateNull;

		private string _sWarrantyDescription = string.Empty;

		// Here so that ICoCollectable requirement is met.
		public int ID
		{
			get { return ItemWarrantyID; }
		}

		public int ItemWarrantyID
		{
			get { return _lItemWarrantyID; }
			set
			{
				// Dirty is raised only when the value really changes and, once raised, stays set:
				// assigning 5 to an ID that is already 5 leaves IsDirty as it was.
				_bIsDirty = (_lItemWarrantyID != value) || _bIsDirty;
				_lItemWarrantyID = value;
			}
		}

		public int ItemID
		{
			get { return _lItemID; }
			set
			{
				_bIsDirty = (_lItemID != value) || _bIsDirty;
				_lItemID = value;
			}
		}

		public int WarrantyCodeID
		{
			get 
			{
				return _lWarrantyCodeID; 
			}
			set 
			{
				_bIsDirty		= (_lWarrantyCodeID != value) || _bIsDirty;
				_lWarrantyCodeID	= value;
			}
		}

		public DateTime StartDate
		{
			get { return _dtStartDate; }
			set
			{
				_bIsDirty = (_dtStartDate != value) || _bIsDirty;
				_dtStartDate = value;
			}
		}

		public DateTime EndDate
		{
			get { return _dtEndDate; }
			set
			{
				_bIsDirty = (_dtEndDate != value) || _bIsDirty;
				_dtEndDate = value;
			}
		}

		public bool Active
		{
			get { return _bActive; }
			set
			{
				_bIsDirty = (_bActive != value) || _bIsDirty;
				_bActive = value;
			}
		}

		public bool Deleted
		{
			get { return _bDeleted; }
			set 
			{ 
				// Any assignment marks the object dirty, even assigning false again, so the next
				// Save always runs.
				_bDeleted = value; 
				_bIsDirty = true; 
			}
		}

		public bool IsDirty
		{
			get { return _bIsDirty; }
		}

		// This object will be instantiated only when needed.
		private CoICWarrantyCode _oWarrantyCode = null;
		public CoICWarrantyCode WarrantyCode
		{
			get
			{
				// Loaded on first access, and only for a code ID above zero; otherwise null is
				// returned. Once created, the object is kept even if WarrantyCodeID later changes.
				if (_lWarrantyCodeID > 0 && _oWarrantyCode == null)
				{
					_oWarrantyCode = new CoICWarrantyCode();
					_oWarrantyCode.Load(_lWarrantyCodeID);
				}

				return _oWarrantyCode;
			}
		}

		public int ItemWarrantyTypeID
		{
			get { return _lItemWarrantyTypeID;}
			set { _lItemWarrantyTypeID = value;}
		}

		public string WarrantyDescription
		{
			get { return _sWarrantyDescription;}
			set { _sWarrantyDescription = value;}
		}

		public int WarrantyTypeID
		{
			get { return _lWarrantyTypeID; }
			set { _lWarrantyTypeID = value; }
		}
		
		/******************************************************
		 * ResetIsDirtyFlag
		 *------------------------------------------------------
		 * Brief Description: Used to resest the Is Dirty flag.  
		 * IsDirty indicates that a property has been changed 
		 * and needs to be saved.  This should be run after a 
		 * save and load is called.
		 *------------------------------------------------------
		 * Parameters:   N/A
		 *   
		 * 
		 * Return Values   
		 *	N/A
		 *
		 ******************************************************/
		public void ResetIsDirtyFlag()
		{
			_bIsDirty	= false;
		}

		/******************************************************
		 * Clone
		 *------------------------------------------------------
		 * Brief Description: Used to create a new CoICItemWarranty 
		 * Object and have all the properties be equal to this one.
		 *------------------------------------------------------
		 * Parameters:   N/A
		 *   
		 * 
		 * Return Values   
		 * oIWarranty 
		 *
		 ******************************************************/
		public CoICItemWarranty Clone()
		{
			CoICItemWarranty oIWarranty = null;

			oIWarranty = new CoICItemWarranty();
			// The copy starts out not dirty, because Assign writes the fields directly rather than
			// through the setters.
			oIWarranty.Assign(this);

			return oIWarranty;
		}


		/******************************************************
		 * Equal
		 *------------------------------------------------------
		 * Brief Description: Used to check if the 2 obj are equal.
		 *------------------------------------------------------
		 * Parameters:   N/A
		 *   
		 * 
		 * Return Values   
		 * bRetVal 
		 *
		 ******************************************************/
		public bool Equal(CoICItemWarranty oRVal)
		{
			bool	bRetVal;

			// Unsaved objects (ID 0) are never equal, not even to themselves.
			bRetVal		= false;

			// If the primary keys are same, then two objects are equal
			if (oRVal.ItemWarrantyID == _lItemWarrantyID && _lItemWarrantyID > 0)
				bRetVal = true;

			return bRetVal;
		}

		/******************************************************
		 * Assign
		 *------------------------------------------------------
		 * Brief Description: Used to assign one obj's value to another.
		 *------------------------------------------------------
		 * Parameters:   N/A
		 *   
		 * 
		 * Return Values   
		 * N/A
		 *
		 ******************************************************/
		public void Assign(CoICItemWarranty oRVal)
		{
			// Only the key and the saved data columns are copied. The audit fields, lookup values,
			// cached warranty code and the dirty and deleted flags are left as they are.
			_lItemWarrantyID	= oRVal.ItemWarrantyID;
			_lItemID			= oRVal.ItemID;
			_lWarrantyCodeID	= oRVal.WarrantyCodeID;
			_dtStartDate		= oRVal.StartDate;
			_dtEndDate			= oRVal.EndDate;
			_bActive			= oRVal.Active;
		}

		public CoICItemWarranty()
		{
			InitializeValues();
		}
		~CoICItemWarranty()
		{
		}
		
		public void Dispose()
		{
		}
		
		/******************************************************
		 * InitializeValues
		 *------------------------------------------------------
		 * Brief Description:  Initializes all member variables 
		 *------------------------------------------------------
		 * Parameters: none 
		 * 
		 * Return Values.
		 *	void 
		 ******************************************************/
		public void InitializeValues()
		{
			// The dirty and deleted flags, the lookup values and the cached warranty code are not
			// reset here.
			_lItemWarrantyID	= 0;
			_lItemID			= 0;
			_lWarrantyCodeID	= 0;
			_dtStartDate		= Basic.DateNull;
			_dtEndDate			= Basic.DateNull;
			_bActive			= false;
			_sCreatorID 		= "";
			_sUpdatorID 		= "";
			_dtCreateDate		= Basic.DateNull;
			_dtLastUpdate		= Basic.DateNull;

		}


		/******************************************************
		 * LoadRS
		 *------------------------------------------------------
		 * Brief Description: Loads the property values from an open
		 * recordset.  This is used internally so that a recordset
		 * of multiple items can be returned in one execution.
		 ******************************************************/
		public bool LoadRS(Results oRs)
		{
			return this.LoadRS(oRs, false);
		}
	
		/******************************************************
		 * LoadRS
		 *------------------------------------------------------
		 * Brief Description: Loads the property values from an open
		 * recordset.  This is used internally so that a recordset
		 * of multiple items can be returned in one execution.
		 ******************************************************/
		public bool LoadRS(Results oRs, bool bLoadWarranty)
		{
			_lItemWarrantyID	= oRs.FieldValueInt("ItemWarrantyID");
			_lItemID			= oRs.FieldValueInt("ItemID");
			_lWarrantyCodeID	= oRs.FieldValueInt("WarrantyCodeID");
			_dtStartDate		= oRs.FieldValueDateTime("StartDate");
			_dtEndDate			= oRs.NZFieldValueDateTime("EndDate");
			_bActive			= oRs.FieldValueBool("Active");
			_sCreatorID 		= oRs.FieldValueString("CreatorID");
			_sUpdatorID 		= oRs.FieldValueString("UpdatorID");
			_dtCreateDate		= oRs.FieldValueDateTime("CreateDate");
			_dtLastUpdate		= oRs.FieldValueDateTime("LastUpdate");
			// The object now matches the row, so no change is pending.
			_bIsDirty			= false;
			_bDeleted			= false;

			// The same record set is passed on, so it must also carry ItemWarrantyTypeID,
			// Description and WarrantyTypeID. With bLoadWarranty it must also carry the columns
			// that CoICWarrantyCode.LoadRS reads.
			LoadAdditionalValues(oRs, bLoadWarranty);

			return true;
		}

		/******************************************************
		 * Load
		 *------------------------------------------------------
		 * Brief Description: Loads the property values for the spcified
		 * ID.
		 ******************************************************/
		public bool Load(int lID)
		{
			bool		bRetVal;
			string		sSQL;
			Results		oRs = null;

			bRetVal	= false;

			// IDs below 1 reset the object and return false without a query.
			if (lID < 1)
			{
				this.InitializeValues();
			}
			else
			{
				sSQL = "SELECT * FROM ICItemWarranties WHERE ItemWarrantyID = " + lID;
				if (Connection.GetResults(sSQL, out oRs))
				{
					bRetVal = this.LoadRS(oRs);
				}
				else
				{
					// When GetResults fails, the fields are reset rather than kept from an earlier
					// load.
					this.InitializeValues();
				}
			}

			_bIsDirty = false;
			_bDeleted = false;

			Connection.CloseResults(oRs);

			return bRetVal;
		}

		/******************************************************
		 * Save
		 *------------------------------------------------------
		 * Brief Description: Save the spcified ID.
		 ******************************************************/
		public int Save()
		{
			int				lResult = 0;
			bool			bNewRecord = false;
			bool			bStartedTransaction = false;
			SQLStatement	oSQL;

			try
			{
				// With nothing pending there is no statement and no transaction. 0 is returned,
				// the same value a delete returns.
				if (!_bIsDirty)
				{
					return 0;
				}

				lResult				= 0;
				bNewRecord			= false;
				oSQL				= new SQLStatement();
				oSQL.Reset("ICItemWarranties");

				// Don't trouble with zeroing out the unused fields if deleted
				if (!_bDeleted)
				{
					oSQL.addInt	("ItemID",			_lItemID);
					oSQL.addInt	("WarrantyCodeID",	_lWarrantyCodeID);
					oSQL.addDateTime("StartDate",	_dtStartDate);
					oSQL.addZNDateTime("EndDate",	_dtEndDate);
					oSQL.addBool("Active",			_bActive);
					// UpdatorID and LastUpdate are stamped on every insert and update; GETDATE()
					// takes the database server's clock.
					oSQL.addString("UpdatorID",		Environment.Common.AppUserName);
					oSQL.addPreparedString("LastUpdate", "GETDATE()");
				}

				bStartedTransaction = false;
				Connection.BeginTrans("CoICItemWarranty_Save", ref bStartedTransaction);

				// A delete sends only the key; the column values above were skipped for it.
				if (_bDeleted)
				{
					oSQL.Where.Append("ItemWarrantyID = [@ItemWarrantyID]");
					oSQL.Where.addInt("@ItemWarrantyID", _lItemWarrantyID);
					Connection.ExecuteStatement(oSQL, SQLStatement.StatementType.Delete);
				}
				else
				{
					if (_lItemWarrantyID == 0)
					{
						bNewRecord	= true;
						// Creator fields are set only on insert, so an update never overwrites
						// them.
						oSQL.addString("CreatorID", Environment.Common.AppUserName);
						oSQL.addPreparedString("CreateDate", "GETDATE()");

						// The insert returns the new key, which becomes this object's ID and the
						// return value.
						_lItemWarrantyID = Connection.ExecuteStatement(oSQL, SQLStatement.StatementType.Insert);
					}
					else
					{
						oSQL.Where.Append("ItemWarrantyID = [@ItemWarrantyID]");
						oSQL.Where.addInt("@ItemWarrantyID", _lItemWarrantyID);
						Connection.ExecuteStatement(oSQL, SQLStatement.StatementType.Update);
					}
					
					lResult = _lItemWarrantyID;
				}

				Connection.CommitTrans("CoICItemWarranty_Save", ref bStartedTransaction);

				// Flags are cleared only after the commit, so a failed save leaves the changes
				// pending for a retry.
				_bIsDirty = false;
				_bDeleted = false;

				oSQL = null;
			}
			finally
			{
				// The rollback runs while bStartedTransaction is still true. A new record's ID
				// goes back to 0, so the next Save inserts again rather than updating a key from a
				// rolled-back insert.
				if (bStartedTransaction)
				{
					if (bNewRecord) _lItemWarrantyID = 0;
					Connection.RollbackTrans("CoICItemWarranty_Save", bStartedTransaction);
				}
			}

			return lResult;
		}

		public string SQL_ItemWarrantyAdditionalValues(int lWarrantyCodeID)
		{
			string	sSQL;

			// Inner joins: no row comes back unless the code is active and linked to both a
			// warranty type and an item warranty type. The code ID is an int, so only digits reach
			// the SQL text.
			sSQL  = "SELECT ICWarrantyTypes.WarrantyTypeID, ";
			sSQL += "ICWarrantyCodes.Description, ";
			sSQL += "ICItemWarrantyTypes.ItemWarrantyTypeID ";

			sSQL += "FROM ICWarrantyCodes INNER JOIN ";
			sSQL += "ICWarrantyTypes ON ICWarrantyCodes.WarrantyTypeID = ICWarrantyTypes.WarrantyTypeID INNER JOIN ";
			sSQL += "ICItemWarrantyTypes ON ICWarrantyTypes.ItemWarrantyTypeID = ICItemWarrantyTypes.ItemWarrantyTypeID ";
			sSQL += "WHERE ICWarrantyCodes.Active = 1 AND ICWarrantyCodes.WarrantyCodeID = " + lWarrantyCodeID;

			return sSQL;
		}

		public bool LoadAdditionalValues(Results oRs, bool bLoadWarranty)
		{
			string		sSQL;
			bool		bRetVal;
			
			bRetVal = false;

			// Without a record set the values are looked up by WarrantyCodeID. A code ID of 0 or
			// less, or no matching row, leaves them as they were.
			if (oRs == null)
			{
				if (_lWarrantyCodeID > 0)
				{
					sSQL = SQL_ItemWarrantyAdditionalValues(_lWarrantyCodeID);

					if (Connection.GetResults(sSQL, out oRs))
					{
						this.ItemWarrantyTypeID = oRs.FieldValueInt("ItemWarrantyTypeID");
						this.WarrantyDescription = oRs.FieldValueString("Description");
						this.WarrantyTypeID = oRs.FieldValueInt("WarrantyTypeID");
					}
					Connection.CloseResults(oRs);
				}
			}
			else
			{
				this.ItemWarrantyTypeID = oRs.FieldValueInt("ItemWarrantyTypeID");
				this.WarrantyDescription = oRs.FieldValueString("Description");
				this.WarrantyTypeID = oRs.FieldValueInt("WarrantyTypeID");
				// The cached warranty code is replaced from this row only on request and only on
				// this path; the lookup path never creates it.
				if (bLoadWarranty)
				{
					_oWarrantyCode = new CoICWarrantyCode();
					_oWarrantyCode.LoadRS(oRs);
				}
			}


			// True is returned whether or not anything was found.
			bRetVal = true;

			return bRetVal;
		}

		public bool LoadAdditionalValues(Results oRs)
		{
			return this.LoadAdditionalValues(oRs, false);
		}

		public bool LoadAdditionalValues()
		{
			// Always takes the lookup path.
			return this.LoadAdditionalValues(null);
		}


		/// <summary>ICItemWarrantyTypes.ItemWarrantyTypeID.</summary>
		public enum enumWarrantyType
		{
			EQUIPMENT_MANUFACTURER_WARRANTY = 2
		}
	}
}
