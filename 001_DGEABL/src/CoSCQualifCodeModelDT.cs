using System.Runtime.InteropServices;
using DG.DB;
using DG.Environment;
using DG.Utils;

namespace DG.EA.BL
{
	//---------------------------------------------------
	//Class:- CoSCQualifCodeModelDT
	//Description:- Contained in SCQualificationCodes collection
	//---------------------------------------------------


	/// <summary>
	/// Required structure to store qualification code and model detail data
	/// </summary>
	[ProgId("CoSCQualifCodeModelDT_NET.CoSCQualifCodeModelDT")]
	public class CoSCQualifCodeModelDT : ICoCollectable
	{
		private const string ME_NAME = "CoSCQualifCodeModelDT";


		//------private variables--------------
		private int _lDetailID;
		private int _lQualificationCodeID;
		private int _lModelID;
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
		/// Retrieve or set the ModelID property for the current object.
		/// </summary>
		public int ModelID
		{
			get { return (_lModelID); }
			set { _lModelID = value; }
		}

		/// <summary>
		/// Retrieve or set the Model property for the current object.
		/// </summary>
		public string Model { get; set; } = string.Empty;

		/// <summary>
		/// Retrieve or set the ModelDescription property for the current object.
		/// </summary>
		public string ModelDescription { get; set; } = string.Empty;

		/// <summary>
		/// Retrieve or set the ModelMake property for the current object.
		/// </summary>
		public string ModelMake { get; set; } = string.Empty;

		/// <summary>
		/// Retrieve or set the ModelCategory property for the current object.
		/// </summary>
		public string ModelCategory { get; set; } = string.Empty;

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
			get { return Model; }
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
		/// Constructor for the CoSCQualifCodeModelDT class
		/// </summary>
		public CoSCQualifCodeModelDT()
		{
		}

		/// <summary>
		/// Destructor for the CoSCQualifCodeModelDT class
		/// </summary>
		~CoSCQualifCodeModelDT()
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
		public bool Equal(CoSCQualifCodeModelDT oRVal)
		{
			bool lpEqual = false;

			lpEqual = false;

			// Matches either on the same DetailID, as long as it is above 0, or on the same model
			// under the same qualification code. Two unsaved rows (DetailID 0) for one pair
			// therefore count as equal. Example: (DetailID 0, ModelID 7, QualificationCodeID 2)
			// equals (0, 7, 2).
			if ((oRVal.DetailID == this.DetailID) && (oRVal.DetailID > 0) || (_lModelID == oRVal.ModelID) && (_lQualificationCodeID == oRVal.QualificationCodeID))
				lpEqual = true;


			return lpEqual;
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
		public void Assign(CoSCQualifCodeModelDT oRVal)
		{
			// The IDs, Model and ModelDescription are copied; Deleted keeps this object's own
			// value.
			_lModelID = oRVal.ModelID;
			_lDetailID = oRVal.DetailID;
			_lQualificationCodeID = oRVal.QualificationCodeID;
			Model = oRVal.Model;
			ModelDescription = oRVal.ModelDescription;
		}


		/// <summary>
		/// Creates a duplicate of the object, returned as a reference.
		/// </summary>
		public CoSCQualifCodeModelDT Clone()
		{
			CoSCQualifCodeModelDT lpClonedItem = null;

			lpClonedItem = new CoSCQualifCodeModelDT();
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

			rsSQL.Reset("SCQualificationCodeModelDetails");
			rsSQL.Where.Append("DetailID = [@DetailID]");
			// Only the single detail row with the current DetailID is removed.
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
			_lModelID = 0;
		}


		//'---------Functions------

		/// <summary>
		/// Load the values, based on the 
		/// </summary>
		/// <param name="rs">The results to be used for loading the variables</param>
		/// <returns></returns>
		public bool LoadRS(DG.DB.Results rs)
		{
			//Class IDs
			_lDetailID = rs.FieldValueInt("DetailID");
			// The row must have the shape of the Load query: the detail columns plus Model,
			// Description, Make and ModelCategory. Description here is the model's description.
			_lQualificationCodeID = rs.FieldValueInt("QualificationCodeID");
			_lModelID = rs.FieldValueInt("ModelID");

			//Extra Display values
			Model = rs.FieldValueString("Model");
			ModelDescription = rs.FieldValueString("Description");
			ModelMake = rs.FieldValueString("Make");
			ModelCategory = rs.FieldValueString("ModelCategory");

			// Always true; Load returns false only when the ID is below 1 or no row comes back.
			return true;
		}


		/// <summary>
		/// Pull up the extra information on the Model record and store it in the object provided
		/// </summary>
		public void PopulateDisplayValues()
		{
			Results rs = null;
			string strSQL = string.Empty;

			// A model with no matching category or make row returns nothing, and the display
			// strings then keep the values they had before.
			strSQL = "SELECT md.Model, md.Description, mc.ModelCategory, ma.Make " +
							"FROM ICModels md " +
							"INNER JOIN ICModelCategories mc on md.ModelCategoryID = mc.ModelCategoryID " +
							"INNER JOIN ICMakes ma on md.MakeID = ma.MakeID Where ModelID = " + _lModelID.ToString();

			if (Connection.GetResults(strSQL, out rs))
			{
				this.Model = rs.FieldValueString("Model");
				this.ModelDescription = rs.FieldValueString("Description");
				this.ModelMake = rs.FieldValueString("Make");
				this.ModelCategory = rs.FieldValueString("ModelCategory");
			}
			// Results are closed whether or not a row was found.
			Connection.CloseResults(rs);
		}
		//*******************Publicly Methods/Functions****************

		//'--------Methods------
		//'----------Functions----------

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
				// All three inner joins must match; a detail whose model, category or make row is
				// missing is not found, so Load resets the IDs and returns false.
				strSQL = "SELECT md.Model, md.Description, mc.ModelCategory, ma.Make, dt.* " +
								"FROM SCQualificationCodeModelDetails dt " +
								"INNER JOIN ICModels md " +
								"ON md.ModelID = dt.ModelID " +
								"INNER JOIN ICModelCategories mc on md.ModelCategoryID = mc.ModelCategoryID " +
								"INNER JOIN ICMakes ma on md.MakeID = ma.MakeID " +
								"Where dt.DetailID = " + lID.ToString();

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
				Connection.BeginTrans("CoSCQualifCodeModelDT_Save", ref lpTranStarted);


				// A row flagged Deleted is removed instead of written, and its old DetailID is
				// still returned.
				if (_bDeleted)
				{
					Delete();
				}
				else
				{
					//Collect the values together
					rsSQL.Reset("SCQualificationCodeModelDetails");
					rsSQL.addInt("QualificationCodeID", _lQualificationCodeID);
					rsSQL.addInt("ModelID", _lModelID);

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

				Connection.CommitTrans("CoSCQualifCodeModelDT_Save", ref lpTranStarted);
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

					Connection.RollbackTrans("CoSCQualifCodeModelDT_Save", lpTranStarted);
				}
			}
			return lpID;
		}
	}
}
