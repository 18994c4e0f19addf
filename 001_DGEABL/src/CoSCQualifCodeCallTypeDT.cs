using System.Runtime.InteropServices;
using DG.DB;
using DG.Environment;
using DG.Utils;

namespace DG.EA.BL
{
	//---------------------------------------------------
	//Class:- CoSCQualifCodeCallTypeDT
	//Description:- Contained in SCQualificationCodes collection
	//---------------------------------------------------


	/// <summary>
	/// Required structure to store qualification code and call type detail data
	/// </summary>
	[ProgId("CoSCQualifCodeCallTypeDT_NET.CoSCQualifCodeCallTypeDT")]
	public class CoSCQualifCodeCallTypeDT : ICoCollectable
	{
		private const string ME_NAME = "CoSCQualifCodeCallTypeDT";


		//------private variables--------------
		private int _lDetailID;
		private int _lQualificationCodeID;
		private int _lCallTypeID;
		private bool _bDeleted;


		//----------properties-----------------

		/// <summary>
		/// Retrieve or set the DetailID property for the current object.
		/// </summary>
		public int DetailID
		{
			get { return (_lDetailID); }
			set { _lDetailID = value; }
		}


		/// <summary>
		/// Retrieve or set the QualificationCodeID property for the current object.
		/// </summary>
		public int QualificationCodeID
		{
			get { return (_lQualificationCodeID); }
			set { _lQualificationCodeID = value; }
		}


		/// <summary>
		/// Retrieve or set the CallTypeID property for the current object.
		/// </summary>
		public int CallTypeID
		{
			get { return (_lCallTypeID); }
			set { _lCallTypeID = value; }
		}

		/// <summary>
		/// Retrieve or set the CallType property for the current object.
		/// </summary>
		public string CallType { get; set; } = string.Empty;

		/// <summary>
		/// Retrieve or set the CallTypeDescription property for the current object.
		/// </summary>
		public string CallTypeDescription { get; set; } = string.Empty;

		/// <summary>
		/// Retrieve or set the CallTypeCategory property for the current object.
		/// </summary>
		public string CallTypeCategory { get; set; } = string.Empty;

		/// <summary>
		/// Retrieve the ID property for the current object.
		/// </summary>
		public int ID
		{
			get { return DetailID; }
		}

		/// <summary>
		/// Retrieve the DebugDisplay property for the current object.
		/// </summary>
		public string DebugDisplay
		{
			get { return CallType; }
		}

		/// <summary>
		/// Retrieve or set the Deleted property for the current object.
		/// </summary>
		public bool Deleted
		{
			get { return _bDeleted; }
			set { _bDeleted = value; }
		}


		//***********************CLASS CONSTRUCT/DESTRUCT***********************
		/// <summary>
		/// Constructor for the CoSCQualifCodeCallTypeDT class
		/// </summary>
		public CoSCQualifCodeCallTypeDT()
		{
		}

		/// <summary>
		/// Destructor for the CoSCQualifCodeCallTypeDT class
		/// </summary>
		~CoSCQualifCodeCallTypeDT()
		{
		}

		/// <summary>
		/// Cleanup oBject to clear memory
		/// </summary>
		private void Dispose()
		{

		}

		//----------Object standard Equal function----

		/// <summary>
		/// Perform an initial quick compare between this object and the one passed in to indicate if they
		///   represent the same object. This function compares everything in store function
		///   for the object whereas IsEqual performs a compare of all of the contained elements in
		/// the object. NOTE: Notice that this function will be a class function and instatiate this
		/// class.
		/// </summary>
		/// <param name="oRVal">Details record, this class to add to the comparison record.</param>
		public bool Equal(CoSCQualifCodeCallTypeDT oRVal)
		{
			// Matches either on the same DetailID, as long as it is above 0, or on the same call
			// type under the same qualification code. Two unsaved rows (DetailID 0) for one pair
			// therefore count as equal. Example: (DetailID 0, CallTypeID 5, QualificationCodeID 2)
			// equals (0, 5, 2), but two rows sharing only DetailID 0 never match through the first
			// test.
			if ((oRVal.DetailID == this.DetailID) && (oRVal.DetailID > 0) || (_lCallTypeID == oRVal.CallTypeID) && (_lQualificationCodeID == oRVal.QualificationCodeID))
				return true;
			else
				return false;
		}



		//'*******************STANDARD PUBLIC CLASS METHODS****************
		//'----------Procedures-----------------
		//'----------Object standard Assign function----

		/// <summary>
		/// Perform an assignment between the passed parameter and the object owning this 
		/// method. NOTE: The following bits don't get copied to balance the interface they 
		/// get removed. This may need to be revised fore certain classes? 
		///  
		/// * Not assigned - Object ID (contained object ID) 
		/// * Not assigned - Name this is the string name for presentation 
		/// * Not assigned - Deleted this only indicates that the object should be permenantly 
		/// removed at some stage.
		/// </summary>
		/// <param name="oRVal">Parameter object whose information is used for the assignment.
		///   This is likely to be a copy of the object or comparison object to the object 
		///   through which this method is accessed.</param>
		public void Assign(CoSCQualifCodeCallTypeDT oRVal)
		{
			// The IDs and two display strings are copied; Deleted keeps this object's own value.
			_lCallTypeID = oRVal.CallTypeID;
			_lDetailID = oRVal.DetailID;
			_lQualificationCodeID = oRVal.QualificationCodeID;
			CallType = oRVal.CallType;
			CallTypeDescription = oRVal.CallTypeDescription;
		}


		/// <summary>
		/// Creates a duplicate of the object, returned as a reference.
		/// </summary>
		public CoSCQualifCodeCallTypeDT Clone()
		{
			CoSCQualifCodeCallTypeDT lpClonedItem = null;


			lpClonedItem = new CoSCQualifCodeCallTypeDT();
			lpClonedItem.Assign(this);

			return lpClonedItem;
		}



		/// <summary>
		/// After setting the value of the DetailID this function is called to delete this entire section from the database
		/// </summary>
		public void Delete()
		{
			string strSQL = string.Empty;
			DG.DB.SQLStatement rsSQL = new DG.DB.SQLStatement();

			rsSQL.Reset("SCQualificationCodeCallTypeDetails");
			// Only the single detail row with the current DetailID is removed.
			rsSQL.Where.Append("DetailID = [@DetailID]");
			rsSQL.Where.addInt("@DetailID", _lDetailID);
			DG.DB.Connection.ExecuteStatement(rsSQL, DG.DB.SQLStatement.StatementType.StatementDelete);

			rsSQL = null;
		}

		//'-------Methods------
		//'-----------Functions------------

		/// <summary>
		/// Initialize the variables back to their raw state
		/// </summary>
		public void InitializeValues()
		{
			_lDetailID = 0;
			_lQualificationCodeID = 0;
			_lCallTypeID = 0;
		}


		/// <summary>
		/// Pull up the extra information on the Call Type record and store it in the object provided
		/// </summary>
		public void PopulateDisplayValues()
		{
			Results rs = null;
			string strSQL = string.Empty;

			// If no SCCallTypes row has this ID, the three display strings keep the values they
			// had before.
			strSQL = "SELECT CallType, Description, Category FROM SCCallTypes WHERE CallTypeID = " + _lCallTypeID.ToString();

			if (Connection.GetResults(strSQL, out rs))
			{
				this.CallType = rs.FieldValueString("CallType");
				this.CallTypeDescription = rs.FieldValueString("Description");
				this.CallTypeCategory = rs.FieldValueString("Category");
			}
			// Results are closed whether or not a row was found.
			Connection.CloseResults(rs);
		}
		//*******************Publicly Methods/Functions****************

		//'--------Methods------
		//'----------Functions----------

		/// <summary>
		/// Load the values, based on the 
		/// </summary>
		/// <param name="rs">The results to be used for loading the variables</param>
		/// <returns></returns>
		public bool LoadRS(DG.DB.Results rs)
		{
			//Class IDs
			_lDetailID = rs.FieldValueInt("DetailID");
			// The row must have the shape of the Load query: the detail columns plus CallType,
			// Description and Category from SCCallTypes. Description here is the call type's
			// description.
			_lQualificationCodeID = rs.FieldValueInt("QualificationCodeID");
			_lCallTypeID = rs.FieldValueInt("CallTypeID");

			//Extra Display values
			CallType = rs.FieldValueString("CallType");
			CallTypeDescription = rs.FieldValueString("Description");
			CallTypeCategory = rs.FieldValueString("Category");

			// Always true; Load returns false only when the ID is below 1 or no row comes back.
			return true;
		}
		//   '-------------Methods-------------
		//   '---------
		//   '---------Functions------

		/// <summary>
		/// Load based on the ID provided in the parameter lID
		/// </summary>
		/// <param name="lID">ID to be loaded with</param>
		/// <returns></returns>
		public bool Load(int lID)
		{
			bool lpLoad = false;
			string strSQL = string.Empty;
			Results lpRS = null;
			bool lpResult = false;

			lpResult = false;

			// An ID below 1 means a new object: the IDs are reset, no query runs and false is
			// returned.
			if (lID < 1)
			{
				//New object when no ID is given
				InitializeValues();
			}
			else
			{
				// The inner join means a detail whose call type row is missing is not found, so
				// Load resets the IDs and returns false.
				strSQL = "SELECT ct.CallType, ct.Description, ct.Category, dt.* " +
								"FROM SCQualificationCodeCallTypeDetails dt " +
								"INNER JOIN SCCallTypes ct " +
								"ON ct.CallTypeID = dt.CallTypeID " +
								"WHERE dt.DetailID = " + lID.ToString();

				if (Connection.GetResults(strSQL, out lpRS))
				{
					lpResult = LoadRS(lpRS);
				}
				else
				{
					InitializeValues();
				}

				lpLoad = lpResult;
			}
			// Also reached when no query ran and lpRS is still null.
			Connection.CloseResults(lpRS);
			return lpLoad;
		}


		/// <summary>
		/// Save the object against the provided QualificationCodeID
		/// </summary>
		/// <param name="lQualificationCodeID"></param>
		/// <returns></returns>
		public int Save(int lQualificationCodeID)
		{
			//Longs
			int lpID = 0;
			bool lpCreate = false;
			//Booleans
			bool lpTranStarted = false;

			DG.DB.SQLStatement rsSQL = new DG.DB.SQLStatement();

			try
			{
				// The row is always filed under the qualification code passed in, replacing any
				// value already held.
				_lQualificationCodeID = lQualificationCodeID;

				//Start the transaction going
				Connection.BeginTrans("CoSCQualifCodeCallTypeDT_Save", ref lpTranStarted);

				//Collect the values together
				rsSQL.Reset("SCQualificationCodeCallTypeDetails");
				// The values are gathered before the Deleted check; a delete ignores them and
				// builds its own statement.
				rsSQL.addInt("QualificationCodeID", _lQualificationCodeID);
				rsSQL.addInt("CallTypeID", _lCallTypeID);


				// A row flagged Deleted is removed instead of written, and its old DetailID is
				// still returned.
				if (_bDeleted)
				{
					Delete();
				}
				else
				{
					// DetailID 0 means the row is not stored yet: insert it and keep the key that
					// the insert returns.
					if (_lDetailID == 0)
					{
						lpCreate = true;
						//Insert the information and gather the new DetailID
						_lDetailID = Connection.ExecuteStatement(rsSQL, DG.DB.SQLStatement.StatementType.StatementInsert);
					}
					else
					{
						lpCreate = false;
						rsSQL.Where.Append("DetailID = [@DetailID]");
						rsSQL.Where.addInt("@DetailID", _lDetailID);
						Connection.ExecuteStatement(rsSQL, DG.DB.SQLStatement.StatementType.StatementUpdate);
					}
				}

				Connection.CommitTrans("CoSCQualifCodeCallTypeDT_Save", ref lpTranStarted);
				lpID = _lDetailID;
				rsSQL = null;
			}
			finally
			{
				// If the flag is still set here, the work in this transaction is rolled back.
				if (lpTranStarted)
				{
					// A rolled-back insert must not leave its new DetailID behind, or the next
					// Save would update a row that no longer exists instead of inserting it.
					if (lpCreate)
					{
						_lDetailID = 0;
					}

					Connection.RollbackTrans("CoSCQualifCodeCallTypeDT_Save", lpTranStarted);
				}
			}
			return lpID;
		}
	}
}
