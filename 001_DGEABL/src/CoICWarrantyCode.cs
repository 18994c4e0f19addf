using System;
using System.Runtime.InteropServices;
using DG.DB;
using DG.DB.Utils;

namespace DG.EA.BL
{
	using DG.Environment;
	/// <summary>
	/// Business object for one ICWarrantyCodes row, exposed to COM under this ProgId. Setters mark
	/// the object dirty, and Save writes only when it is dirty.
	/// </summary>
	[ProgId("CoICWarrantyCode_NET.CoICWarrantyCode")] 
	public class CoICWarrantyCode: CoObject // CoObject
	{
	private const string ME_NAME  = "CoICWarrantyCode";

	// ==Begin Property Member Variables==
	private int _lWarrantyCodeID = Basic.IDNull; // Primary key of ICWarrantyCodes
	private int _lWarrantyTypeID = Basic.IDNull; // WarrantyTypeID
	private int _lCOGSGLID = Basic.IDNull; // COGS General Ledger index
	private int _lDepartmentID = Basic.IDNull; // Department Index
	private int _lWarrantyCoverageCodeID = Basic.IDNull; // WarrantyCoverageCodeID
	private string _sWarrantyCode = string.Empty; // Warranty Coverage Code
	private string _sDescription = string.Empty; // Description
	private string _sUserWarrantyNotice = string.Empty; // UserWarrantyNotice
	private string _sRemarks = string.Empty; // Remarks
	private int _lManufactureID = Basic.IDNull; // Foreign key for the Manufacture/Supplier Table
	private string _sWarrantyDescription = string.Empty; // WarrantyDescription
	private int _lWarrantyMeterTypeID = Basic.IDNull; // Points to Meter Type
	private bool _bPartCalenderCoverage = false; // Whether or not this warranty code include part coverage for calendar base
	private bool _bPartUsageCoverage = false; // Whether or not this warranty code include part coverage for usage base
	private int _lPartUsageInterval = 0; // Number of units used as the part usage base
	private bool _bLaborCalenderCoverage = false; // Whether or not this warranty code include labor coverage for calendar base
	private bool _bLaborUsageCoverage = false; // Whether or not this warranty code include labor coverage for usage base
	private int _lLaborUsageInterval = 0; // Number of units used as the labor usage base
	private int _lDBFileHeaderID = Basic.IDNull; // Pointer to the WarrantyCode datafilelink
	private int _lPartWarrantyPeriodID = Basic.IDNull; 
	private int _lLaborWarrantyPeriodID = Basic.IDNull; 
	private bool _bActive = false; // Is this warranty code active
	private string _sCreatorID = string.Empty; // Person who created this record
	private string _sUpdatorID = string.Empty; // Person who updated this record last
	private DateTime _dtCreateDate = Basic.DateNull; // Date this record was created
	private DateTime _dtLastUpdate = Basic.DateNull; // Date this record was last updated
	private bool _bDeleted = false;
	/// <summary>
	/// Set by any setter whose value changes and by Deleted. Cleared by Load, LoadRS,
	/// ResetIsDirtyFlag and a committed Save. Save does nothing while it is false.
	/// </summary>
	private bool _bIsDirty = false;
	/// <summary>
	/// True once the file collection has been created in this instance. It does not tell whether
	/// any files exist.
	/// </summary>
	private bool _bHasDBFiles;
	// ==Begin Object Member Variables==
	private CoSHDBFiles _oDBFiles =  null;
	/// <summary>
	/// With bEnableInit false this never creates the collection, so it returns false until DBFiles
	/// has been built. With true it builds the collection and then always returns true.
	/// </summary>
	public bool get_HasDBFiles(bool bEnableInit)
		{
			if (!_bHasDBFiles)
			{
				DBFiles(bEnableInit);
			}
			return _bHasDBFiles;
		}

	public bool get_HasDBFiles()
		{
			return get_HasDBFiles(true);
		}

	// ==End Object Member Variables==
	// ==End Property Member Variables==

		// ==Begin Property Procedures==
		public int ID
		{
			get { return WarrantyCodeID;}
		}

		public string TextID
		{
			get { return WarrantyCode;}
		}

		public int WarrantyCodeID 
		{
			get { return _lWarrantyCodeID;}
			set
			{
				// OR-ing with the old flag keeps the object dirty once any field has changed.
				// Assigning the same value leaves the flag as it was. The other setters follow the
				// same rule.
				_bIsDirty = (_lWarrantyCodeID != value) || _bIsDirty;
				_lWarrantyCodeID = value;
			}
		}


		/// <summary>
		/// Foreign key for ICWarrantyTypes index
		/// </summary>
		public int WarrantyTypeID 
		{
			get { return _lWarrantyTypeID;}
			set
			{
				_bIsDirty = (_lWarrantyTypeID != value) || _bIsDirty;
				_lWarrantyTypeID = value;
			}
		}


		/// <summary>
		/// COGS General Ledger index
		/// </summary>
		public int COGSGLID 
		{
			get { return _lCOGSGLID;}
			set
			{
				_bIsDirty = (_lCOGSGLID != value) || _bIsDirty;
				_lCOGSGLID = value;
			}
		}


		/// <summary>
		/// Foreign key for Departments
		/// </summary>
		public int DepartmentID 
		{
			get { return _lDepartmentID;}
			set
			{
				_bIsDirty = (_lDepartmentID != value) || _bIsDirty;
				_lDepartmentID = value;
			}
		}


		/// <summary>
		/// WarrantyCoverageCodeID
		/// </summary>
		public int WarrantyCoverageCodeID 
		{
			get { return _lWarrantyCoverageCodeID;}
			set
			{
				_bIsDirty = (_lWarrantyCoverageCodeID != value) || _bIsDirty;
				_lWarrantyCoverageCodeID = value;
			}
		}


		/// <summary>
		/// Warranty Coverage Code
		/// </summary>
		public string WarrantyCode 
		{
			get { return _sWarrantyCode;}
			set
			{
				_bIsDirty = (_sWarrantyCode != value) || _bIsDirty;
				_sWarrantyCode = value;
			}
		}


		/// <summary>
		/// Description
		/// </summary>
		public string Description 
		{
			get { return _sDescription;}
			set
			{
				_bIsDirty = (_sDescription != value) || _bIsDirty;
				_sDescription = value;
			}
		}


		/// <summary>
		/// UserWarrantyNotice
		/// </summary>
		public string UserWarrantyNotice 
		{
			get { return _sUserWarrantyNotice;}
			set
			{
				_bIsDirty = (_sUserWarrantyNotice != value) || _bIsDirty;
				_sUserWarrantyNotice = value;
			}
		}


		/// <summary>
		/// Remarks
		/// </summary>
		public string Remarks 
		{
			get { return _sRemarks;}
			set
			{
				_bIsDirty = (_sRemarks != value) || _bIsDirty;
				_sRemarks = value;
			}
		}


		/// <summary>
		/// Foreign key for the Manufacture/Supplier Table
		/// </summary>
		public int ManufactureID 
		{
			get { return _lManufactureID;}
			set
			{
				_bIsDirty = (_lManufactureID != value) || _bIsDirty;
				_lManufactureID = value;
			}
		}


		/// <summary>
		/// WarrantyDescription
		/// </summary>
		public string WarrantyDescription 
		{
			get { return _sWarrantyDescription;}
			set
			{
				_bIsDirty = (_sWarrantyDescription != value) || _bIsDirty;
				_sWarrantyDescription = value;
			}
		}


		/// <summary>
		/// Points to Meter Type
		/// </summary>
		public int WarrantyMeterTypeID 
		{
			get { return _lWarrantyMeterTypeID;}
			set
			{
				_bIsDirty = (_lWarrantyMeterTypeID != value) || _bIsDirty;
				_lWarrantyMeterTypeID = value;
			}
		}


		/// <summary>
		/// Whether or not this warranty code include part coverage for calendar base
		/// </summary>
		public bool PartCalenderCoverage 
		{
			get { return _bPartCalenderCoverage;}
			set
			{
				_bIsDirty = (_bPartCalenderCoverage != value) || _bIsDirty;
				_bPartCalenderCoverage = value;
			}
		}

		public int PartWarrantyPeriodID 
		{
			get { return _lPartWarrantyPeriodID;}
			set
			{
				_bIsDirty = (_lPartWarrantyPeriodID != value) || _bIsDirty;
				_lPartWarrantyPeriodID = value;
			}
		}
		/// <summary>
		/// Whether or not this warranty code include labor coverage for calendar base
		/// </summary>
		public bool LaborCalenderCoverage 
		{
			get { return _bLaborCalenderCoverage;}
			set
			{
				_bIsDirty = (_bLaborCalenderCoverage != value) || _bIsDirty;
				_bLaborCalenderCoverage = value;
			}
		}

		public int LaborWarrantyPeriodID 
		{
			get { return _lLaborWarrantyPeriodID;}
			set
			{
				_bIsDirty = (_lLaborWarrantyPeriodID != value) || _bIsDirty;
				_lLaborWarrantyPeriodID = value;
			}
		}

		/// <summary>
		/// Whether or not this warranty code include part coverage for usage base
		/// </summary>
		public bool PartUsageCoverage 
		{
			get { return _bPartUsageCoverage;}
			set
			{
				_bIsDirty = (_bPartUsageCoverage != value) || _bIsDirty;
				_bPartUsageCoverage = value;
			}
		}


		/// <summary>
		/// Number of units used as the part usage base
		/// </summary>
		public int PartUsageInterval 
		{
			get { return _lPartUsageInterval;}
			set
			{
				_bIsDirty = (_lPartUsageInterval != value) || _bIsDirty;
				_lPartUsageInterval = value;
			}
		}


		/// <summary>
		/// Whether or not this warranty code include labor coverage for usage base
		/// </summary>
		public bool LaborUsageCoverage 
		{
			get { return _bLaborUsageCoverage;}
			set
			{
				_bIsDirty = (_bLaborUsageCoverage != value) || _bIsDirty;
				_bLaborUsageCoverage = value;
			}
		}


		/// <summary>
		/// Number of units used as the labor usage base
		/// </summary>
		public int LaborUsageInterval 
		{
			get { return _lLaborUsageInterval;}
			set
			{
				_bIsDirty = (_lLaborUsageInterval != value) || _bIsDirty;
				_lLaborUsageInterval = value;
			}
		}


		/// <summary>
		/// Pointer to the WarrantyCode datafilelink
		/// </summary>
		public int DBFileHeaderID 
		{
			get { return _lDBFileHeaderID;}
			set
			{
				_bIsDirty = (_lDBFileHeaderID != value) || _bIsDirty;
				_lDBFileHeaderID = value;
			}
		}

		/// <summary>
		/// Is this warranty code active
		/// </summary>
		public bool Active 
		{
			get { return _bActive;}
			set
			{
				_bIsDirty = (_bActive != value) || _bIsDirty;
				_bActive = value;
			}
		}

		public bool Deleted 
		{
			get { return _bDeleted;}
			set
			{
				_bDeleted = value;
				// Always marks the object dirty, even when clearing the flag or setting its
				// current value, so the next Save runs.
				_bIsDirty = true;
			}
		}

		public bool IsDirty 
		{
			get { return _bIsDirty;}
		}

		/// <summary>
		/// True when labor is covered on either basis, calendar or usage.
		/// </summary>
		public bool LaborCoverage 
		{
			get { return _bLaborUsageCoverage || _bLaborCalenderCoverage;}
		}

		/// <summary>
		/// True when parts are covered on either basis, calendar or usage.
		/// </summary>
		public bool PartCoverage 
		{
			get { return _bPartUsageCoverage || _bPartCalenderCoverage;}
		}
		// ==Begin Object Property Procedures==
		public CoSHDBFiles DBFiles(bool bEnableInit)
		{
			// The collection is built at most once, and only when bEnableInit is true. With false
			// this can return null.
			if(_oDBFiles==null & bEnableInit)
			{
				_oDBFiles = new CoSHDBFiles();
				_oDBFiles.InitData(9, this, _lDBFileHeaderID);
				_bHasDBFiles = true;
			}
			return _oDBFiles;
		}

		public CoSHDBFiles DBFiles() 
		{
			return DBFiles(true);
		}

		// ==End Object Property Procedures==
		// ==End Property Procedures==

		public void ResetIsDirtyFlag()
		{
			_bIsDirty = false;
		}

		/// <summary>
		/// The copy is built by Assign, so it is not dirty or deleted. It has no creator, updator,
		/// dates or file collection.
		/// </summary>
		public CoICWarrantyCode Clone() 
		{                      
			CoICWarrantyCode oNewCopy = null;
			oNewCopy = new CoICWarrantyCode();
			oNewCopy.Assign(this);
			return oNewCopy; 
		}

		public bool Equal(CoICWarrantyCode oRVal) 
		{                     
			bool bRVal = false;
			bRVal = false;
			// Records with no positive ID never compare equal, even to themselves. oRVal must not
			// be null.
			if ((oRVal.WarrantyCodeID == _lWarrantyCodeID) & (_lWarrantyCodeID > 0))
			{
				bRVal = true;
			}

			return bRVal;
		}

		/// <summary>
		/// Copies the ID and the editable fields only. This object's dirty and deleted flags,
		/// creator, updator, dates and file collection are left unchanged.
		/// </summary>
		public void Assign(CoICWarrantyCode oRVal) 
		{
			_lWarrantyCodeID = oRVal.WarrantyCodeID;
			_lWarrantyTypeID = oRVal.WarrantyTypeID;
			_lCOGSGLID = oRVal.COGSGLID;
			_lDepartmentID = oRVal.DepartmentID;
			_lWarrantyCoverageCodeID = oRVal.WarrantyCoverageCodeID;
			_sWarrantyCode = oRVal.WarrantyCode;
			_sDescription = oRVal.Description;
			_sUserWarrantyNotice = oRVal.UserWarrantyNotice;
			_sRemarks = oRVal.Remarks;
			_lManufactureID = oRVal.ManufactureID;
			_sWarrantyDescription = oRVal.WarrantyDescription;
			_lWarrantyMeterTypeID = oRVal.WarrantyMeterTypeID;
			_bPartCalenderCoverage = oRVal.PartCalenderCoverage;
			_lPartWarrantyPeriodID = oRVal.PartWarrantyPeriodID;
			_bLaborCalenderCoverage = oRVal.LaborCalenderCoverage;
			_lLaborWarrantyPeriodID = oRVal.LaborWarrantyPeriodID;
			_bPartUsageCoverage = oRVal.PartUsageCoverage;
			_lPartUsageInterval = oRVal.PartUsageInterval;
			_bLaborUsageCoverage = oRVal.LaborUsageCoverage;
			_lLaborUsageInterval = oRVal.LaborUsageInterval;
			_lDBFileHeaderID = oRVal.DBFileHeaderID;
			_bActive = oRVal.Active;
		}
		// ==Begin Constructor Destructor==
		public CoICWarrantyCode()
		{
			InitializeValues();
		}

		/// <summary>
		/// The finalizer does nothing, so call Dispose to release the file collection.
		/// </summary>
		~CoICWarrantyCode()
		{
		}

		public void Dispose()
		{
			if(_oDBFiles!=null)
			{
				_oDBFiles.Dispose();
				_oDBFiles = null;
			}
		}
		// ==End Constructor Destructor==

		public void InitializeValues()
		{
			// Resets the fields to the empty state but leaves the dirty and deleted flags alone.
			// Callers clear those themselves.
			_lWarrantyCodeID = Basic.IDNull;
			_lWarrantyTypeID = Basic.IDNull;
			_lCOGSGLID = Basic.IDNull;
			_lDepartmentID = Basic.IDNull;
			_lWarrantyCoverageCodeID = Basic.IDNull;
			_sDescription = "";
			_sUserWarrantyNotice = "";
			_sRemarks = "";
			_lManufactureID = Basic.IDNull;
			_sWarrantyDescription = "";
			_sWarrantyCode = "";
			_lWarrantyMeterTypeID = Basic.IDNull;
			_bPartCalenderCoverage = false;
			_lPartWarrantyPeriodID = Basic.IDNull;
			_bLaborCalenderCoverage = false;
			_lLaborWarrantyPeriodID = Basic.IDNull;
			_bPartUsageCoverage = false;
			_lPartUsageInterval = 0;
			_bLaborUsageCoverage = false;
			_lLaborUsageInterval = 0;
			// A reset record starts with DBFileHeaderID 1, not the IDNull that the field
			// initializer gives.
			_lDBFileHeaderID = 1;
			// Records start out active.
			_bActive = true;
			_sCreatorID = "";
			_sUpdatorID = "";
			_dtCreateDate = Basic.DateNull;
			_dtLastUpdate = Basic.DateNull;
		}

		/// <summary>
		/// Fills every field from the current row of oRs and marks the object clean. The columns
		/// read with NZFieldValueInt are the ones Save writes with addZNInt, so keep the two lists
		/// in step.
		/// </summary>
		public bool LoadRS(Results oRs)
		{
			_lWarrantyCodeID = oRs.FieldValueInt("WarrantyCodeID");
			_lWarrantyTypeID = oRs.FieldValueInt("WarrantyTypeID");
			_lCOGSGLID = oRs.FieldValueInt("COGSGLID");
			_lDepartmentID = oRs.FieldValueInt("DepartmentID");
			_lWarrantyCoverageCodeID = oRs.NZFieldValueInt("WarrantyCoverageCodeID");
			_sWarrantyCode = oRs.FieldValueString("WarrantyCode");
			_sDescription = oRs.FieldValueString("Description");
			_sUserWarrantyNotice = oRs.FieldValueString("UserWarrantyNotice");
			_sRemarks = oRs.FieldValueString("Remarks");
			_lManufactureID = oRs.NZFieldValueInt("ManufactureID");
			_sWarrantyDescription = oRs.FieldValueString("WarrantyDescription");
			_lWarrantyMeterTypeID = oRs.NZFieldValueInt("WarrantyMeterTypeID");
			_bPartCalenderCoverage = oRs.FieldValueBool("PartCalenderCoverage");
			_lPartWarrantyPeriodID = oRs.NZFieldValueInt("PartWarrantyPeriodID");
			_bLaborCalenderCoverage = oRs.FieldValueBool("LaborCalenderCoverage");
			_lLaborWarrantyPeriodID = oRs.NZFieldValueInt("LaborWarrantyPeriodID");
			_bPartUsageCoverage = oRs.FieldValueBool("PartUsageCoverage");
			_lPartUsageInterval = oRs.FieldValueInt("PartUsageInterval");
			_bLaborUsageCoverage = oRs.FieldValueBool("LaborUsageCoverage");
			_lLaborUsageInterval = oRs.FieldValueInt("LaborUsageInterval");
			_lDBFileHeaderID = oRs.FieldValueInt("DBFileHeaderID");
			_bActive = oRs.FieldValueBool("Active");
			_sCreatorID = oRs.FieldValueString("CreatorID");
			_sUpdatorID = oRs.FieldValueString("UpdatorID");
			_dtCreateDate = oRs.FieldValueDateTime("CreateDate");
			_dtLastUpdate = oRs.FieldValueDateTime("LastUpdate");
			
			_bIsDirty = false;
			_bDeleted = false;
			return true;
		}

		/// <summary>
		/// IDNull gives a blank record without querying. If the query gives no results, the record
		/// is reset instead.
		/// </summary>
		public bool Load(int lID)
		{
			bool bRVal = false;
			string sSQL = "";
			Results oRs = null;
			if (lID == Basic.IDNull)
			{
				InitializeValues();
			}
			else
			{
				sSQL = "SELECT * FROM ICWarrantyCodes WHERE WarrantyCodeID = " + (lID).ToString();
				if (Connection.GetResults(sSQL, out oRs)) 
				{
					bRVal = LoadRS(oRs);
				}
				else
				{
					InitializeValues();
				}
			}
			
			// Loading always leaves the object clean and not deleted, whichever branch ran.
			_bIsDirty = false;
			_bDeleted = false;
			Connection.CloseResults(oRs);

			return bRVal;
		}

		/// <summary>
		/// Writes pending changes in one transaction. It deletes when Deleted is set, inserts when
		/// the ID is IDNull, and updates otherwise.
		/// </summary>
		public int Save()
		{
			// returns the primary key value of the newly saved record or null
			int lRetVal = Basic.IDNull;
			bool bNew = false;
			// BeginTrans and CommitTrans update this by ref. If it is still true in finally, the
			// commit did not happen and the transaction is rolled back.
			bool bInTransaction = false;
			SQLStatement oSql = new SQLStatement();

			try
			{
				// A clean object returns IDNull and writes nothing. This return comes before
				// BeginTrans, so finally has nothing to roll back.
				if (!_bIsDirty)
				{
					return  lRetVal;
				}
				bNew = false;
				oSql.Reset("ICWarrantyCodes");
				// A delete needs only the WHERE clause, so no columns are added.
				if (!_bDeleted)
				{
					oSql.addInt("WarrantyTypeID", _lWarrantyTypeID);
					oSql.addInt("COGSGLID", _lCOGSGLID);
					oSql.addInt("DepartmentID", _lDepartmentID);
					oSql.addZNInt("WarrantyCoverageCodeID", _lWarrantyCoverageCodeID);
					oSql.addString("WarrantyCode", _sWarrantyCode);
					oSql.addString("Description", _sDescription);
					oSql.addString("UserWarrantyNotice", _sUserWarrantyNotice);
					oSql.addString("Remarks", _sRemarks);
					oSql.addZNInt("ManufactureID", _lManufactureID);
					oSql.addString("WarrantyDescription", _sWarrantyDescription);
					oSql.addZNInt("WarrantyMeterTypeID", _lWarrantyMeterTypeID);
					oSql.addBool("PartCalenderCoverage", _bPartCalenderCoverage);
					oSql.addZNInt("PartWarrantyPeriodID", _lPartWarrantyPeriodID);
					oSql.addBool("LaborCalenderCoverage", _bLaborCalenderCoverage);
					oSql.addZNInt("LaborWarrantyPeriodID", _lLaborWarrantyPeriodID);
					oSql.addBool("PartUsageCoverage", _bPartUsageCoverage);
					oSql.addInt("PartUsageInterval", _lPartUsageInterval);
					oSql.addBool("LaborUsageCoverage", _bLaborUsageCoverage);
					oSql.addInt("LaborUsageInterval", _lLaborUsageInterval);
					oSql.addInt("DBFileHeaderID", _lDBFileHeaderID);
					oSql.addBool("Active", _bActive);
					// UpdatorID and LastUpdate are stamped on inserts and updates alike. The
					// timestamp is the SQL expression GETDATE(), not a client DateTime.
					oSql.addString("UpdatorID", Common.AppUserName);
					oSql.addPreparedString("LastUpdate", "GETDATE()");
				}
				Connection.BeginTrans("CoICWarrantyCode_Save", ref bInTransaction);
				if (_bDeleted)
				{
					oSql.Where.Append("WarrantyCodeID = [@WarrantyCodeID]");
					oSql.Where.addInt("@WarrantyCodeID", _lWarrantyCodeID);
					Connection.ExecuteStatement(oSql, SQLStatement.StatementType.stDelete);
					lRetVal = Basic.IDNull;
				}
				else
				{
					if (_lWarrantyCodeID == Basic.IDNull)
					{
						bNew = true;
						// Creator and create date are stamped only on insert.
						oSql.addString("CreatorID", Common.AppUserName);
						oSql.addPreparedString("CreateDate", "GETDATE()");
						// The new key is stored before commit. If the commit fails, finally puts
						// IDNull back, so a retry inserts again rather than updating a row that
						// was rolled back.
						_lWarrantyCodeID = Connection.ExecuteStatement(oSql, SQLStatement.StatementType.stInsert);

					}
					else
					{
						oSql.Where.Append("WarrantyCodeID = [@WarrantyCodeID]");
						oSql.Where.addInt("@WarrantyCodeID", _lWarrantyCodeID);
						Connection.ExecuteStatement(oSql, SQLStatement.StatementType.stUpdate);
					}
					lRetVal = _lWarrantyCodeID;
				}

				Connection.CommitTrans("CoICWarrantyCode_Save", ref bInTransaction);
				// Flags are cleared only after a successful commit, so a failed save stays dirty
				// and can be retried.
				_bIsDirty = false;
				_bDeleted = false;
				oSql = null;

			}

			finally
			{
				if (bInTransaction)
				{
					if (bNew)
					{
						_lWarrantyCodeID = Basic.IDNull;
					}
					Connection.RollbackTrans("CoICWarrantyCode_Save", bInTransaction);
				}
			}

			return lRetVal;
		}
	}
}
