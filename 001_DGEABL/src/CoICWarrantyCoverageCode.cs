using System;
using System.Runtime.InteropServices;
using DG.DB;
using DG.DB.Utils;

namespace DG.EA.BL
{
	using DG.Environment;
	/// <summary>
	/// Business object for one ICWarrantyCoverageCodes row, exposed to COM under this ProgId.
	/// Unlike CoICWarrantyCode, it uses 0 rather than Basic.IDNull to mean no ID.
	/// </summary>
	[ProgId("CoICWarrantyCoverageCode_NET.CoICWarrantyCoverageCode")] 
	public class CoICWarrantyCoverageCode
	{
	private const string ME_NAME  = "CoICWarrantyCoverageCode";

	// ==Begin Property Member Variables==
	private int _lWarrantyCoverageCodeID = 0; // WarrantyCoverageCodeID
	private string _sWarrantyCoverageCode = string.Empty; // WarrantyCoverageCode
	private string _sDescription = string.Empty; // Description
	private int _lWarrantyMeterTypeID = 0; // WarrantyMeterTypeID
	private bool _bPartCalenderCoverage = false; // Whether or not this warranty code include part coverage
	private int _lPartWarrantyPeriodID = 0; // PartWarrantyPeriodID
	private bool _bPartUsageCoverage = false; // Whether or not this warranty code include part coverage for usage base
	private int _lPartUsageInterval = 0; // Number of units used as the part usage base
	private bool _bLaborCalenderCoverage = false; // Whether or not this warranty code include labor coverage
	private int _lLaborWarrantyPeriodID = 0; // LaborWarrantyPeriodID
	private bool _bLaborUsageCoverage = false; // Whether or not this warranty code include labor coverage for usage base
	private int _lLaborUsageInterval = 0; // Number of units used as the labor usage base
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
	// ==Begin Object Member Variables==
	// ==End Object Member Variables==
	// ==End Property Member Variables==

		// ==Begin Property Procedures==
		public int ID
		{
			get { return WarrantyCoverageCodeID;}
		}

		/// <summary>
		/// WarrantyCoverageCodeID
		/// </summary>
		public int WarrantyCoverageCodeID 
		{
			get { return _lWarrantyCoverageCodeID;}
			set
			{
				// OR-ing with the old flag keeps the object dirty once any field has changed.
				// Assigning the same value leaves the flag as it was. The other setters follow the
				// same rule.
				_bIsDirty = (_lWarrantyCoverageCodeID != value) || _bIsDirty;
				_lWarrantyCoverageCodeID = value;
			}
		}


		/// <summary>
		/// WarrantyCoverageCode
		/// </summary>
		public string WarrantyCoverageCode 
		{
			get { return _sWarrantyCoverageCode;}
			set
			{
				_bIsDirty = (_sWarrantyCoverageCode != value) || _bIsDirty;
				_sWarrantyCoverageCode = value;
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
		/// WarrantyMeterTypeID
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
		/// Whether or not this warranty code include part coverage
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


		/// <summary>
		/// PartWarrantyPeriodID
		/// </summary>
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
		/// Whether or not this warranty code include labor coverage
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


		/// <summary>
		/// LaborWarrantyPeriodID
		/// </summary>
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
		// ==Begin Object Property Procedures==
		// ==End Object Property Procedures==
		// ==End Property Procedures==

		public void ResetIsDirtyFlag()
		{
			_bIsDirty = false;
		}

		/// <summary>
		/// The copy is built by Assign, so it is not dirty or deleted and has no creator, updator
		/// or dates.
		/// </summary>
		public CoICWarrantyCoverageCode Clone() 
		{                      
			CoICWarrantyCoverageCode oNewCopy = null;
			oNewCopy = new CoICWarrantyCoverageCode();
			oNewCopy.Assign(this);
			return oNewCopy; 
		}

		public bool Equal(CoICWarrantyCoverageCode oRVal) 
		{                     
			bool bRVal = false;
			bRVal = false;
			// Records with no positive ID never compare equal, even to themselves. oRVal must not
			// be null.
			if ((oRVal.WarrantyCoverageCodeID == _lWarrantyCoverageCodeID) & (_lWarrantyCoverageCodeID > 0))
			{
				bRVal = true;
			}

			return bRVal;
		}

		/// <summary>
		/// Copies the ID and the editable fields only. This object's dirty and deleted flags,
		/// creator, updator and dates are left unchanged.
		/// </summary>
		public void Assign(CoICWarrantyCoverageCode oRVal) 
		{
			_lWarrantyCoverageCodeID = oRVal.WarrantyCoverageCodeID;
			_sWarrantyCoverageCode = oRVal.WarrantyCoverageCode;
			_sDescription = oRVal.Description;
			_lWarrantyMeterTypeID = oRVal.WarrantyMeterTypeID;
			_bPartCalenderCoverage = oRVal.PartCalenderCoverage;
			_lPartWarrantyPeriodID = oRVal.PartWarrantyPeriodID;
			_bPartUsageCoverage = oRVal.PartUsageCoverage;
			_lPartUsageInterval = oRVal.PartUsageInterval;
			_bLaborCalenderCoverage = oRVal.LaborCalenderCoverage;
			_lLaborWarrantyPeriodID = oRVal.LaborWarrantyPeriodID;
			_bLaborUsageCoverage = oRVal.LaborUsageCoverage;
			_lLaborUsageInterval = oRVal.LaborUsageInterval;
			_bActive = oRVal.Active;
		}
		// ==Begin Constructor Destructor==
		public CoICWarrantyCoverageCode()
		{
			InitializeValues();
		}

		/// <summary>
		/// Neither the finalizer nor Dispose releases anything, since this class holds no child
		/// objects.
		/// </summary>
		~CoICWarrantyCoverageCode()
		{
		}

		public void Dispose()
		{
		}
		// ==End Constructor Destructor==

		public void InitializeValues()
		{
			// Resets the fields to the empty state but leaves the dirty and deleted flags alone.
			// Callers clear those themselves.
			_lWarrantyCoverageCodeID = 0;
			_sWarrantyCoverageCode = "";
			_sDescription = "";
			_lWarrantyMeterTypeID = 0;
			_bPartCalenderCoverage = false;
			_lPartWarrantyPeriodID = 0;
			_bPartUsageCoverage = false;
			_lPartUsageInterval = 0;
			_bLaborCalenderCoverage = false;
			_lLaborWarrantyPeriodID = 0;
			_bLaborUsageCoverage = false;
			_lLaborUsageInterval = 0;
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
			_lWarrantyCoverageCodeID = oRs.FieldValueInt("WarrantyCoverageCodeID");
			_sWarrantyCoverageCode = oRs.FieldValueString("WarrantyCoverageCode");
			_sDescription = oRs.FieldValueString("Description");
			_lWarrantyMeterTypeID = oRs.NZFieldValueInt("WarrantyMeterTypeID");
			_bPartCalenderCoverage = oRs.FieldValueBool("PartCalenderCoverage");
			_lPartWarrantyPeriodID = oRs.NZFieldValueInt("PartWarrantyPeriodID");
			_bPartUsageCoverage = oRs.FieldValueBool("PartUsageCoverage");
			_lPartUsageInterval = oRs.FieldValueInt("PartUsageInterval");
			_bLaborCalenderCoverage = oRs.FieldValueBool("LaborCalenderCoverage");
			_lLaborWarrantyPeriodID = oRs.NZFieldValueInt("LaborWarrantyPeriodID");
			_bLaborUsageCoverage = oRs.FieldValueBool("LaborUsageCoverage");
			_lLaborUsageInterval = oRs.FieldValueInt("LaborUsageInterval");
			_bActive = oRs.FieldValueBool("Active");
			_sCreatorID = oRs.FieldValueString("CreatorID");
			_sUpdatorID = oRs.FieldValueString("UpdatorID");
			_dtCreateDate = oRs.FieldValueDateTime("CreateDate");
			_dtLastUpdate = oRs.FieldValueDateTime("LastUpdate");
			
			_bIsDirty = false;
			_bDeleted = false;
			return true;
		}

		public bool Load(int lID)
		{
			bool bRVal = false;
			string sSQL = "";
			Results oRs = null;
			// Any ID below 1 gives a blank record without querying, in line with 0 meaning no ID.
			if (lID < 1)
			{
				InitializeValues();
			}
			else
			{
				sSQL = "SELECT * FROM ICWarrantyCoverageCodes WHERE WarrantyCoverageCodeID = " + (lID).ToString();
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
		/// the ID is 0, and updates otherwise.
		/// </summary>
		public int Save()
		{
			// returns the primary key value of the newly saved record or null
			int lRetVal = 0;
			bool bNew = false;
			// BeginTrans and CommitTrans update this by ref. If it is still true in finally, the
			// commit did not happen and the transaction is rolled back.
			bool bInTransaction = false;
			SQLStatement oSql = new SQLStatement();

			try
			{
				// A clean object returns 0 and writes nothing. This return comes before
				// BeginTrans, so finally has nothing to roll back.
				if (!_bIsDirty)
				{
					return  lRetVal;
				}
				bNew = false;
				oSql.Reset("ICWarrantyCoverageCodes");
				// A delete needs only the WHERE clause, so no columns are added.
				if (!_bDeleted)
				{
					oSql.addString("WarrantyCoverageCode", _sWarrantyCoverageCode);
					oSql.addString("Description", _sDescription);
					oSql.addZNInt("WarrantyMeterTypeID", _lWarrantyMeterTypeID);
					oSql.addBool("PartCalenderCoverage", _bPartCalenderCoverage);
					oSql.addZNInt("PartWarrantyPeriodID", _lPartWarrantyPeriodID);
					oSql.addBool("PartUsageCoverage", _bPartUsageCoverage);
					oSql.addInt("PartUsageInterval", _lPartUsageInterval);
					oSql.addBool("LaborCalenderCoverage", _bLaborCalenderCoverage);
					oSql.addZNInt("LaborWarrantyPeriodID", _lLaborWarrantyPeriodID);
					oSql.addBool("LaborUsageCoverage", _bLaborUsageCoverage);
					oSql.addInt("LaborUsageInterval", _lLaborUsageInterval);
					oSql.addBool("Active", _bActive);
					// UpdatorID and LastUpdate are stamped on inserts and updates alike. The
					// timestamp is the SQL expression GETDATE(), not a client DateTime.
					oSql.addString("UpdatorID", Common.AppUserName);
					oSql.addPreparedString("LastUpdate", "GETDATE()");
				}
				Connection.BeginTrans("CoICWarrantyCoverageCode_Save", ref bInTransaction);
				if (_bDeleted)
				{
					oSql.Where.Append("WarrantyCoverageCodeID = [@WarrantyCoverageCodeID]");
					oSql.Where.addInt("@WarrantyCoverageCodeID", _lWarrantyCoverageCodeID);
					Connection.ExecuteStatement(oSql, SQLStatement.StatementType.stDelete);
					lRetVal = 0;
				}
				else
				{
					if (_lWarrantyCoverageCodeID == 0)
					{
						bNew = true;
						// Creator and create date are stamped only on insert.
						oSql.addString("CreatorID", Common.AppUserName);
						oSql.addPreparedString("CreateDate", "GETDATE()");
						// The new key is stored before commit. If the commit fails, finally puts 0
						// back, so a retry inserts again rather than updating a row that was
						// rolled back.
						_lWarrantyCoverageCodeID = Connection.ExecuteStatement(oSql, SQLStatement.StatementType.stInsert);

					}
					else
					{
						oSql.Where.Append("WarrantyCoverageCodeID = [@WarrantyCoverageCodeID]");
						oSql.Where.addInt("@WarrantyCoverageCodeID", _lWarrantyCoverageCodeID);
						Connection.ExecuteStatement(oSql, SQLStatement.StatementType.stUpdate);
					}
					lRetVal = _lWarrantyCoverageCodeID;
				}

				Connection.CommitTrans("CoICWarrantyCoverageCode_Save", ref bInTransaction);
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
						_lWarrantyCoverageCodeID = 0;
					}
					Connection.RollbackTrans("CoICWarrantyCoverageCode_Save", bInTransaction);
				}
			}

			return lRetVal;
		}
	}
}
