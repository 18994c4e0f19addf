/*
 * Models one technician's labor entry on a service call report. An entry is first filled by
 * InitNew with defaults for a call type and bill code, or by InitData from a result set row.
 * SetBillCodeInfo copies rates and increment, rounding and grouping options from a bill code.
 * RecalcTotals then turns the dispatch, arrival and departure times, the odometer readings and the
 * interrupts into travel, actual, labor and overtime hours and mileage. Store writes the entry and
 * its interrupts to SCQReportLabors and SCQReportInterrupts in one transaction. CreateClone keeps
 * a snapshot that IsDirty compares against to detect edits.
 */
using System;
using System.Runtime.InteropServices;

using DG.DB;
using DG.Exceptions;
using DG.Utils;
using DG.Utils.Obsolete.Conversion;


namespace DG.EA.BL
{
	/// <summary>
	/// Registers the class for COM under this ProgId.
	/// </summary>
	[ProgId("CoSCQReportLabor_NET.CoSCQReportLabor")]
	public class CoSCQReportLabor
		: ICoCollectable
	{
		const string ME_NAME = "CoSCQReportLabor";

		#region MemberVariables...........................................
		/// <summary>
		/// Backing field for TechnicianID. Load writes it directly so that reading a row does not
		/// trigger the technician lookup in the property setter.
		/// </summary>
		private int	_lTechnicianID	              = 0;

		// Begin - Billing Stuff
		public bool Assist { get; set; } = false;

		public double OvertimeHours = 0;
		public double TravelHours { get; set; } = 0;

		/// <summary>
		/// A reading of -1 means no reading. Store writes -1 as NULL, Load turns NULL back into -1,
		/// and RecalcTotals computes mileage only when both readings are above -1.
		/// </summary>
		public double BeginOdometer { get; set; }
		public double EndOdometer { get; set; }
		/// <summary>
		/// Store forces this to false whenever either odometer reading is negative.
		/// </summary>
		public bool Rollover { get; set; }
		/// <summary>
		/// Mileage is the distance driven and BillableMileage is the distance charged. CalcMileage
		/// sets both, and they differ when customer distance billing is switched on.
		/// </summary>
		public double Mileage { get; set; }
		public double BillableMileage { get; set; }

		// Begin - Billing Stuff
		public DG.DB.currency LaborRate
		{
			// Reads the warranty rate when IsWarrantied is true, but the setter always writes the
			// non-warranty field. For example, setting 85 on a warrantied entry whose warranty
			// rate is 0 still reads back 0.
			get { return (IsWarrantied == true ? _dblWarrantyLaborRate : _dblLaborRate); }
			set { _dblLaborRate = value; }
		} 
		public DG.DB.currency WarrantyLaborRate
		{
			get { return _dblWarrantyLaborRate; }
			set { _dblWarrantyLaborRate = value; }
		} 
		public DG.DB.currency OvertimeRate
		{
			// Follows the same split as LaborRate: the getter picks the rate by IsWarrantied, and
			// the setter writes only the non-warranty overtime field.
			get { return (IsWarrantied == true ? _dblWarrantyOvertimeRate : _dblOvertimeRate); }
			set { _dblOvertimeRate = value; }
		}
		public DG.DB.currency WarrantyOvertimeRate
		{
			get { return _dblWarrantyOvertimeRate; }
			set { _dblWarrantyOvertimeRate = value; }
		}
		public double LaborIncrementPeriod { get; set; } = 0.0d;
		public double OvertimeIncrementPeriod { get; set; } = 0.0d;
		public bool LaborCombineHoursForBilling { get; set; } = false;
		/// <summary>
		/// These defaults match the values that SetBillCodeInfo resets to before it copies from a
		/// bill code.
		/// </summary>
		public CoSCBillingLaborCode.IncrementalBillingOptions LaborIncrementalOption { get; set; } = CoSCBillingLaborCode.IncrementalBillingOptions.BillActual;
		public CoSCBillingLaborCode.IncrementalRoundingOption LaborRoundingOption { get; set; } = CoSCBillingLaborCode.IncrementalRoundingOption.NextHighest;
		public CoSCBillingLaborCode.IncrementalRoundingOption OvertimeRoundingOption { get; set; } = CoSCBillingLaborCode.IncrementalRoundingOption.NextHighest;
		public bool AggregateLabor { get; set; } = false;
		public CoSCBillingLaborCode.GroupLabor GroupLaborBy { get; set; } = CoSCBillingLaborCode.GroupLabor.None;

		/// <summary>
		/// Given in hours. CalcTravelHours turns it into whole minutes, so 0.25 becomes 15.
		/// </summary>
		public double TravelIncrementPeriod { get; set; } = 0.0d;
		public CoSCBillingTravelCode.IncrementalBillingOptions TravelIncrementalOption { get; set; } = CoSCBillingTravelCode.IncrementalBillingOptions.BillActual;
		public CoSCBillingTravelCode.IncrementalRoundingOption TravelRoundingOption { get; set; } = CoSCBillingTravelCode.IncrementalRoundingOption.NextHighest;

		public int GLID { get; set; } = 0;
		public int DeptID { get; set; } = 0;
		public int CostGLID { get; set; } = 0;
		public int CostDeptID { get; set; } = 0;
		public int CostAppliedGLID { get; set; } = 0;
		public int CostAppliedDeptID { get; set; } = 0;

		public bool IsWarrantied { get; set; } = false;
		public int WarrantyBillingCodeID { get; set; } = 0;
		public int ReportMaterialID { get; set; } = 0;
		// End - Billing Stuff

		public string TechNumber { get; set; } = string.Empty;
		public string TechName { get; set; } = string.Empty;
		public DateTime DispatchDate { get; set; } = DG.DB.Utils.Basic.DateNull;
		/// <summary>
		/// Holds the arrival time. The ArrivalDate property reads and writes this same value, and
		/// DateNull marks an arrival that is not set.
		/// </summary>
		public DateTime _dtArrivalDate { get; set; } = DG.DB.Utils.Basic.DateNull;
		public DateTime DepartureDate { get; set; } = DG.DB.Utils.Basic.DateNull;

		// Begin - Billing Stuff
		public double LaborMinimumPeriod { get; set; } = 1.0d;
		public int LaborGroupID { get; set; } = DG.DB.Utils.Basic.IDNull;
		/// <summary>
		/// A new object starts at one hour. Load replaces it with the stored value, and
		/// RecalcTotals replaces it with the computed value.
		/// </summary>
		public double LaborHours = 1.0d;
		public double ActualHours { get; set; } = 0;
		public double ActualTravelHours { get; set; } = 0;
		/// <summary>
		/// Filled from the technician lookup or from the loaded row, then written by Store.
		/// </summary>
		public DG.DB.currency BurdenRate { get; set; } = 0;

		// Override Stuff
		private DG.DB.currency _dblLaborRate = 0;
		private DG.DB.currency _dblWarrantyLaborRate = 0;
		private DG.DB.currency _dblOvertimeRate = 0;
		private DG.DB.currency _dblWarrantyOvertimeRate = 0;

		public DG.DB.currency Amount { get; set; } = 0;
		public DG.DB.currency TravelAmount { get; set; } = 0;
		public DG.DB.currency MileageAmount { get; set; } = 0;
		public DG.DB.currency Cost { get; set; } = 0;
		public DG.DB.currency TravelCost { get; set; } = 0;
		public DG.DB.currency MileageCost { get; set; } = 0;
		public DG.DB.currency EarnedAmount { get; set; } = 0;
		public DG.DB.currency TravelEarnedAmount { get; set; } = 0;
		public DG.DB.currency MileageEarnedAmount { get; set; } = 0;
		// End - Billing Stuff

		private string			_strDispatcher				  = string.Empty;

		/// <summary>
		/// TaxFlag holds the bit value for TaxFlagID. On fallback paths it comes from
		/// TaxFlagsCache.GetBitValue; otherwise it is read from the database.
		/// </summary>
		public int TaxFlagID { get; set; } = 1;
		public int TaxFlag { get; set; }

		private string			_strActivityCodeDesc      = string.Empty;
		private int				_lActivityCodeID		      = 0;

		/// <summary>
		/// Comes from the activity code's category through SetActivityCode or Load.
		/// </summary>
		private bool			_bBypassMeterReading	= false;

		/// <summary>
		/// When set, Store deletes the row instead of saving it.
		/// </summary>
		private bool			_bDeleted				= false;

		public string Remarks { get; set; } = "";

		public string Notes { get; set; } = "";

		/// <summary>
		/// Load reads this only for rows whose ReportID is 0. RecalcTotals clears it, and Store
		/// always writes false.
		/// </summary>
		public bool ReCalcNeeded { get; set; }

		public bool Responded { get; set; }

		// Even though multiple Interrupts can be associated with a Labor record,
		// the SUM of the Interrupt Hours is used to calculate Actual Hours in the Database,
		// and therefore during the CalcCallHours locally
		public double  InterruptHours = 0;

		private int				_lngCallID				      = 0;
		/// <summary>
		/// Zero means the entry has not been saved. Store assigns a counter value only after a
		/// successful commit, and Delete does nothing while it is zero.
		/// </summary>
		private int				_lngReportLaborID		    = 0;

		// Odometer stuff
		private bool			_blnFoundMinOdometer	  = false;
		/// <summary>
		/// Set by GetMinOdometer and copied into BeginOdometer by SetMinOdometer.
		/// </summary>
		private double			_dblCalculatedBeginOdometer;

		/// <summary>
		/// Snapshot made by CreateClone. IsDirty treats a null snapshot as dirty.
		/// </summary>
		private CoSCQReportLabor		_oClone					      = null;

		// Cached settings for CalcMileage
		private bool			bGetMilesFromCustomer_CalcMileage = false;
		/// <summary>
		/// Becomes true after the first CalcMileage call. From then on, that call's registry
		/// setting and customer miles are reused for the rest of the object's life, even if a later
		/// call passes another location.
		/// </summary>
		private bool			bFirstTime_CalcMileage = false;
		private double			dblMilesFromCustomer_CalcMileage = 0;

		#region Interrupts
		/// <summary>
		/// Created on demand by GetInterrupts and replaced by LoadInterrupts and SetInterrupts.
		/// </summary>
		private CoSCReportInterrupts	_oInterrupts = null;
		/// <summary>
		/// Returns a new interrupt that is not yet in this entry's collection; the caller adds it
		/// through GetInterrupts.
		/// </summary>
		public CoSCReportInterrupt CreateReportInterrupt() { return new CoSCReportInterrupt(); }

		#endregion
		#endregion

		#region MemberMethods ............................................

		/// <summary>
		/// Leaves the object at its field defaults. Callers fill it through InitNew or InitData.
		/// </summary>
		public CoSCQReportLabor()
		{
		}

		/// <summary>
		/// The finalizer releases the clone chain through Dispose.
		/// </summary>
		~CoSCQReportLabor()
		{
			Dispose();
		}

		// Property - TechnicianID 
		public int TechnicianID
		{
			get
			{ return _lTechnicianID; }
			// Every assignment queries the database for the technician's number, name and burden
			// rate. CloneOf also goes through this setter.
			set 
			{
				_lTechnicianID = value;
				GetTechnicianInfo(true);
			}
		}

		public bool BypassMeterReading
		{
			get { return _bBypassMeterReading; }
			set { _bBypassMeterReading = value; }
		}

		public bool Deleted
		{
			get { return _bDeleted; }
			set { _bDeleted = value; }
		}

		public string Dispatcher
		{
			get { return _strDispatcher; }
		}

		public string ID
		{
			get { return _lngReportLaborID.ToString(); }
		}

		public int ReportLaborID
		{
			get { return _lngReportLaborID; }
			set { _lngReportLaborID = value; }
		}

		public bool FoundMinOdometer
		{
			get { return _blnFoundMinOdometer; }
		}

		public double CalculatedBeginOdometer
		{
			get { return _dblCalculatedBeginOdometer; }
		}

		public CoSCQReportLabor Clone
		{
			get { return _oClone; }
		}

		/// <summary>
		/// Joins PREmployees to ShAgents on AgentID = EmployeeID. When GetResults does not report
		/// success, the number and name become empty and the burden rate becomes zero. The result
		/// set is closed on both paths.
		/// </summary>
		private void GetTechnicianInfo(bool bAll)
		{
			DG.DB.Results oResults = null;
			string strSQL = string.Empty;

			strSQL = "SELECT AgentNumber, PrefFullName, BurdenRate " + 
					 "FROM PREmployees, ShAgents " +
					 "WHERE AgentID = EmployeeID " +
					 "AND AgentID = " + _lTechnicianID.ToString();
			
			if (DG.DB.Connection.GetResults(strSQL, out oResults))
			{
				{
					TechNumber = oResults.FieldValueString("AgentNumber");
					TechName = oResults.FieldValueString("PrefFullName");
					BurdenRate = oResults.FieldValueCurrency("BurdenRate");
				}
			}
			else
			{
				TechNumber = "";
				TechName = "";
				BurdenRate = 0;
			}

			DG.DB.Connection.CloseResults(oResults);
		}

		public int ActivityCodeID
		{
			get { return _lActivityCodeID;	}
			// Assigning an ID also reloads ActivityCodeDescription from PRActivityCodes. Load and
			// SetActivityCode write the field directly and so skip this query.
			set 
			{
				_lActivityCodeID = value;
				SetActivityCodeDescription();
			}
		}

		private CoPRActivityCode _objActivityCode = null;

		/// <summary>
		/// Loads the activity code once, on first read. A later change to ActivityCodeID does not
		/// reset the cached object, so it keeps returning the first code loaded.
		/// </summary>
		public CoPRActivityCode ActivityCode
		{
			get
			{
				if (_objActivityCode == null)
				{
					_objActivityCode = new CoPRActivityCode();
					_objActivityCode.Load(_lActivityCodeID);
				}

				return _objActivityCode;
			}
		}

		public string ActivityCodeDescription
		{
			get { return _strActivityCodeDesc; }
			set { _strActivityCodeDesc = value; }
		}

		/// <summary>
		/// Looks up the description for _lActivityCodeID with a parameterized query. When no row
		/// comes back, the description becomes empty.
		/// </summary>
		private void SetActivityCodeDescription()
		{
			DG.DB.Results oResults = null;
			DG.DB.SQLString oSQL = null;

			oSQL = new DG.DB.SQLString();
			oSQL.Append("SELECT Description FROM PRActivityCodes ");
			oSQL.Append("WHERE ActivityCodeID = [@ActivityCodeID]");
 
			oSQL.addInt("@ActivityCodeID", _lActivityCodeID);

			if (DG.DB.Connection.ExecuteSQLStringWithRs(oSQL, out oResults))
				ActivityCodeDescription = oResults.FieldValueString("Description");
			else
				ActivityCodeDescription = "";
 
			DG.DB.Connection.CloseResults(oResults);
			oResults = null;
			oSQL = null;
		}


		/// <summary>
		/// Loads the bill code by ID, then applies it through the object overload.
		/// </summary>
		public void SetBillCodeInfo(int lBillCodeID)
		{
			CoSCBillCode objBillCode = new CoSCBillCode();

			objBillCode.Load(lBillCodeID);

			SetBillCodeInfo(objBillCode);

			objBillCode = null;
		}


		/// <summary>
		/// Resets every billing option to its default, then copies the options from the bill code's
		/// labor and travel codes. Rates are filled only while they read zero, so a rate that was
		/// loaded or set earlier is kept. A null bill code is replaced by a new, unloaded
		/// CoSCBillCode.
		/// </summary>
		public void SetBillCodeInfo(CoSCBillCode objBillCode)
		{
			// Utilize the default values to initialize.
			LaborMinimumPeriod = 1;

			LaborCombineHoursForBilling = false;
			LaborIncrementalOption = CoSCBillingLaborCode.IncrementalBillingOptions.BillActual;
			LaborIncrementPeriod = 0;
			LaborRoundingOption = CoSCBillingLaborCode.IncrementalRoundingOption.NextHighest;
			OvertimeIncrementPeriod = 0;
			OvertimeRoundingOption = CoSCBillingLaborCode.IncrementalRoundingOption.NextHighest;
			AggregateLabor = false;
			GroupLaborBy = CoSCBillingLaborCode.GroupLabor.None;

			if (objBillCode == null)
				objBillCode = new CoSCBillCode();

			TravelIncrementalOption = CoSCBillingTravelCode.IncrementalBillingOptions.BillActual;
			TravelRoundingOption = CoSCBillingTravelCode.IncrementalRoundingOption.NextHighest;
			TravelIncrementPeriod = 0;

			// For example, with LaborRate at 0, a base rate of 80 and an override of 95 for this
			// entry's activity code, the result is 95. If LaborRate is already 70, it stays 70. On
			// a warrantied entry the zero test reads the warranty rate.
			bool bHasLaborRate = (LaborRate == 0 ? false : true);
			bool bHasOTRate = (OvertimeRate == 0 ? false : true);

			// Set the Labor Rate if not already set.
			if (!bHasLaborRate)
				LaborRate = objBillCode.LaborCode.LaborRate;
			// Set the Overtime Rate if not already set
			if (!bHasOTRate)
				OvertimeRate = objBillCode.LaborCode.OvertimeRate;

			// Validate that there is not an override for the activity code.
			for (int i = 0; i < objBillCode.LaborCode.OverrideCodes.Count; i++)
			{
				// The first override whose activity code matches wins; the loop ends at the break.
				if (objBillCode.LaborCode.OverrideCodes[i].ActivityCodeID == ActivityCodeID)
				{
					// Set the Labor Rate if not already set.
					if (!bHasLaborRate)
						LaborRate = objBillCode.LaborCode.OverrideCodes[i].LaborRate;
					// Set the Overtime Rate if not already set
					if (!bHasOTRate)
						OvertimeRate = objBillCode.LaborCode.OverrideCodes[i].OvertimeRate;

					break;
				}
			}

			// From here on, the values are copied from the bill code without a zero check, so the
			// earlier defaults hold only for values the bill code does not supply.
			LaborMinimumPeriod = objBillCode.LaborCode.MinimumPeriod;

			LaborCombineHoursForBilling = objBillCode.LaborCode.CombineHoursForBilling;
			LaborIncrementalOption = objBillCode.LaborCode.IncrementalBillingOption;
			LaborIncrementPeriod = objBillCode.LaborCode.LaborIncrementPeriod;
			LaborRoundingOption = objBillCode.LaborCode.LaborRoundingOption;
			OvertimeIncrementPeriod = objBillCode.LaborCode.OvertimeIncrementPeriod;
			OvertimeRoundingOption = objBillCode.LaborCode.OvertimeRoundingOption;
			AggregateLabor = objBillCode.LaborCode.AggregateLabor;
			GroupLaborBy = objBillCode.LaborCode.GroupLaborBy;

			TravelIncrementalOption = objBillCode.TravelCode.IncrementalBillingOption;
			TravelRoundingOption = objBillCode.TravelCode.TravelRoundingOption;
			TravelIncrementPeriod = objBillCode.TravelCode.TravelIncrementPeriod;
		}

		/// <summary>
		/// Resolves the rates for any bill code and activity code without touching this object's
		/// state. Unlike SetBillCodeInfo, it always overwrites both outputs. A matching override
		/// replaces the base rates, and the first match returns at once.
		/// </summary>
		public void GetRatesFromBillCode(int lBillCodeID, int lActivityCodeID, ref DG.DB.currency curLaborRate, ref DG.DB.currency curOvertimeRate)
		{
			curLaborRate = 0;
			curOvertimeRate = 0;

			CoSCBillCode objBillCode = new CoSCBillCode();
			objBillCode.Load(lBillCodeID);

			curLaborRate = objBillCode.LaborCode.LaborRate;
			curOvertimeRate = objBillCode.LaborCode.OvertimeRate;

			// Validate that there is not an override for the activity code.
			for (int i = 0; i < objBillCode.LaborCode.OverrideCodes.Count; i++)
			{
				if (objBillCode.LaborCode.OverrideCodes[i].ActivityCodeID == lActivityCodeID)
				{
					curLaborRate = objBillCode.LaborCode.OverrideCodes[i].LaborRate;
					curOvertimeRate = objBillCode.LaborCode.OverrideCodes[i].OvertimeRate;
					return;
				}
			}
		}

		/// <summary>
		/// Takes the activity code, tax flags and meter bypass flag from the call type's default
		/// activity code. Because the joins are inner joins, a call type with no activity code or
		/// no category returns no row. In that case the code becomes -1 and the tax flag comes from
		/// the registry value DefaultTaxFlagLabor.
		/// </summary>
		public void SetActivityCode(int lCallTypeID)
		{ // if we're using the call type, just get the default and set it
			DG.DB.Results oResults = null;
			string strSQL = string.Empty;
			DG.DB.SQLString oSQL = new DG.DB.SQLString();

			oSQL.Append("SELECT ac.Description, ac.TaxFlag, ac.TaxFlagID, ct.ActivityCodeID, acc.BypassMeterReadingRequirement ");
			oSQL.Append("FROM SCCallTypes ct ");
			oSQL.Append("  INNER JOIN PRActivityCodes ac ON ac.ActivityCodeID = ct.ActivityCodeID ");
			oSQL.Append("  INNER JOIN PRActivityCodeCategories acc ON acc.ActivityCodeCategoryID = ac.ActivityCodeCategoryID ");
			oSQL.Append("WHERE CallTypeID = [@CallTypeID]");
			oSQL.addInt("@CallTypeID", lCallTypeID);

			
			if (DG.DB.Connection.ExecuteSQLStringWithRs(oSQL, out oResults))
			{
				_lActivityCodeID = oResults.FieldValueInt("ActivityCodeID");
				_strActivityCodeDesc = oResults.FieldValueString("Description");
				TaxFlagID = oResults.FieldValueInt("TaxFlagID");
				TaxFlag = oResults.FieldValueInt("TaxFlag");
				_bBypassMeterReading = oResults.FieldValueBool("BypassMeterReadingRequirement");
			}
			else
			{ // no default work code specified for calltype, so get stuff for naw
				_lActivityCodeID = -1;
				_strActivityCodeDesc = "";

				TaxFlagID = DG.DB.Utils.Core.GetRegValueEZInt(DG.DB.Utils.Core.REG_SUBKEY_ENUM.REG_SUBKEY_SHARED_ID, "DefaultTaxFlagLabor"); ;
				TaxFlag = CoDBUtilities.ClientRegistry.TaxFlagsCache.GetBitValue(TaxFlagID);
				_bBypassMeterReading = false;
			}

			DG.DB.Connection.CloseResults(oResults);
			oResults = null;
			oSQL = null;
		}

		/// <summary>
		/// Returns the activity code's tax flag ID without changing the object, or the registry
		/// default DefaultTaxFlagLabor when the lookup fails.
		/// </summary>
		public int GetDefaultTaxFlagID(int lActivityCodeID)
		{
			int lTaxFlagID = 0;

			DG.DB.Results rs = null;
			string strSQL = string.Empty;

			strSQL = "SELECT TaxFlagID FROM PRActivityCodes " +
					"WHERE ActivityCodeID = " + lActivityCodeID.ToString();

			if (DG.DB.Connection.GetResults(strSQL, out rs))
			{
				lTaxFlagID = rs.FieldValueInt("TaxFlagID");
			}
			else
			{
				lTaxFlagID = DG.DB.Utils.Core.GetRegValueEZInt(DG.DB.Utils.Core.REG_SUBKEY_ENUM.REG_SUBKEY_SHARED_ID, "DefaultTaxFlagLabor"); ;
			}

			DG.DB.Connection.CloseResults(rs);

			return lTaxFlagID;
		}


		/// <summary>
		/// Besides filling the out parameters, it also sets this object's TaxFlagID and TaxFlag. It
		/// leaves ActivityCodeID and ActivityCodeDescription unchanged.
		/// </summary>
		public void GetActivityCodeInfo(int lActivityCodeID, out int iTaxFlagID, out bool bBypassMeterReading,
			out string sActivityCodeDescription)
		{
			DG.DB.Results rs = null;
			string strSQL = string.Empty;

			strSQL = " SELECT ac.TaxFlag, ac.TaxFlagID, ac.Description, acc.BypassMeterReadingRequirement" +
					" FROM PRActivityCodes ac " +
					"     INNER JOIN PRActivityCodeCategories acc on acc.ActivityCodeCategoryID = ac.ActivityCodeCategoryID " +
					"     WHERE ac.ActivityCodeID = " + lActivityCodeID.ToString();

			if (DG.DB.Connection.GetResults(strSQL, out rs))
			{
				iTaxFlagID = TaxFlagID = rs.FieldValueInt("TaxFlagID");
				TaxFlag = rs.FieldValueInt("TaxFlag");
				bBypassMeterReading = rs.FieldValueBool("BypassMeterReadingRequirement");
				sActivityCodeDescription = rs.FieldValueString("Description");
			}
			else
			{
				iTaxFlagID = TaxFlagID = DG.DB.Utils.Core.GetRegValueEZInt(DG.DB.Utils.Core.REG_SUBKEY_ENUM.REG_SUBKEY_SHARED_ID, "DefaultTaxFlagLabor"); ;
				TaxFlag = CoDBUtilities.ClientRegistry.TaxFlagsCache.GetBitValue(TaxFlagID);
				bBypassMeterReading = false;
				sActivityCodeDescription = string.Empty;
			}

			DG.DB.Connection.CloseResults(rs);
		}


		public DateTime ArrivalDate
		{
			get { return _dtArrivalDate; }
			set { _dtArrivalDate = value; }
		}

		/// <summary>
		/// Does the same as CreateReportInterrupt: it returns a new interrupt that is not yet in
		/// the collection.
		/// </summary>
		public CoSCReportInterrupt CreateInterrupt()
		{
			return new CoSCReportInterrupt();
		}

		#region Clone
		/// <summary>
		/// A null result set sets up a new entry; otherwise the current row is read. On an
		/// exception it closes the result set and rethrows through ReissuedException. On success
		/// the result set stays open, and the caller owns it.
		/// </summary>
		private void Load(DG.DB.Results rs, int lm_lTechnicianID, CoSCBillCode oBillCode, int lCallTypeID)
		{
			try
			{
				if (rs == null)
				{
					_lTechnicianID = lm_lTechnicianID;

					Assist = false;
					DispatchDate = DG.DB.Utils.General.GetServerDate();
					DepartureDate = _dtArrivalDate = DG.DB.Utils.Basic.DateNull;
					TravelHours = 0;
					Rollover = false;
					Mileage = 0;
					BillableMileage = 0;
					// The registry tax defaults set here are a fallback. SetActivityCode below
					// replaces them with the call type's values when it finds a row.
					TaxFlagID = DG.DB.Utils.Core.GetRegValueEZInt(DG.DB.Utils.Core.REG_SUBKEY_ENUM.REG_SUBKEY_SHARED_ID, "DefaultTaxFlagLabor");
					TaxFlag = CoDBUtilities.ClientRegistry.TaxFlagsCache.GetBitValue(TaxFlagID);

					GetTechnicianInfo(true);

					// Must run before SetBillCodeInfo, because override rates are matched against
					// the ActivityCodeID set here.
					SetActivityCode(lCallTypeID);
					SetBillCodeInfo(oBillCode);
					// -1 marks both odometer readings as missing.
					BeginOdometer = EndOdometer = -1;
				}
				else
				{
					_lngReportLaborID = rs.FieldValueInt("ReportLaborID");
					_lngCallID = rs.FieldValueInt("CallID");
					_lTechnicianID = rs.FieldValueInt("TechnicianID");
					TechNumber = rs.FieldValueString("AgentNumber");
					TechName = rs.FieldValueString("PrefFullName");
					BurdenRate = rs.FieldValueCurrency("BurdenRate");

					// Runs before the row's activity code and rates are read. The rates it fills
					// are then replaced by the stored LaborRate and OvertimeRate below, so what
					// this call contributes on this path is mainly the increment, rounding and
					// grouping options.
					SetBillCodeInfo(oBillCode);

					_lActivityCodeID = rs.FieldValueInt("ActivityCodeID");
					ActivityCodeDescription = rs.FieldValueString("ActivityCodeDescription");
					_bBypassMeterReading = rs.FieldValueBool("BypassMeterReadingRequirement");
					DispatchDate = rs.FieldValueDateTime("DispatchDate");
					_dtArrivalDate = rs.NZFieldValueDateTime("ArrivalDate");
					DepartureDate = rs.NZFieldValueDateTime("DepartureDate");
					TravelHours = rs.NZFieldValueDouble("TravelHours");
					// NullToNegOne maps a database NULL to -1, which mirrors how Store writes -1
					// as NULL.
					BeginOdometer = ConvertNull.NullToNegOne(rs.FieldValue("BeginOdometer"));
					EndOdometer = ConvertNull.NullToNegOne(rs.FieldValue("EndOdometer"));

					Rollover = rs.NZFieldValueBool("Rollover");
					Mileage = rs.NZFieldValueDouble("Mileage");
					BillableMileage = rs.NZFieldValueDouble("BillableMileage");

					LaborHours = rs.NZFieldValueDouble("LaborHours");
					// The loaded rates go into the non-warranty fields. Once IsWarrantied is set
					// true below, the rate getters return the warranty fields instead.
					LaborRate = rs.NZFieldValueCurrency("LaborRate");

					OvertimeHours = rs.NZFieldValueDouble("OvertimeHours");
					OvertimeRate = rs.NZFieldValueCurrency("OvertimeRate");

					_strDispatcher = rs.NZFieldValueString("Dispatcher");

					IsWarrantied = rs.FieldValueBool("IsWarrantied");

					ActualHours = rs.NZFieldValueDouble("ActualHours");

					InterruptHours = rs.NZFieldValueDouble("InterruptHours");

					Remarks = rs.FieldValueString("Remarks");
		
					Notes = rs.FieldValueString("Notes");

					TaxFlagID = rs.FieldValueInt("TaxFlagID");
					TaxFlag = rs.FieldValueInt("TaxFlag");
					Assist = rs.NZFieldValueBool("Assist");
					Responded = rs.FieldValueBool("Responded");

					// Replaces the interrupt collection with the rows that the stored procedure
					// returns for this labor row.
					LoadInterrupts(rs.FieldValueInt("ReportLaborID"), rs.FieldValueInt("DetailID"), rs.FieldValueInt("ReportID"));

					// ReCalcNeeded is read only for rows with ReportID 0; for any other row it
					// keeps its current value.
					if (rs.FieldValueInt("ReportID") == 0)
						ReCalcNeeded = rs.FieldValueBool("ReCalcNeeded");

				}
			}
			catch (Exception e)
			{
				DG.DB.Connection.CloseResults(rs);
				throw DG.Exceptions.Utils.ReissuedException(e);
			}
		}


		/// <summary>
		/// The shorter overloads pass a call type of 0 and, where omitted, a null bill code.
		/// </summary>
		private void Load(DG.DB.Results rs, int lm_lTechnicianID, CoSCBillCode oBillCode)
		{
			Load(rs, lm_lTechnicianID, oBillCode, 0);
		}

		private void Load(DG.DB.Results rs, int lm_lTechnicianID)
		{
			Load(rs, lm_lTechnicianID, null, 0);
		}

		private void Load(DG.DB.Results rs)
		{
			Load(rs, 0, null, 0);
		}

		// Populate just the interrupts only
		private void LoadInterrupts(int lReportLaborID, int lDetailID, int lReportID)
		{
			DG.DB.Results rs = null;

			try
			{
				string strSQL = string.Empty;
				CoSCReportInterrupt oInterrupt = null;

				_oInterrupts = new CoSCReportInterrupts();

				strSQL = "EXEC SC_GetCallReportLaborInterruptsInfo " + lReportLaborID.ToString() + "," + lDetailID.ToString() + "," + lReportID.ToString();

				if (DG.DB.Connection.GetResults(strSQL, out rs))
				{
					while (rs.HasMoreRecords())
					{
						oInterrupt = new CoSCReportInterrupt();

						oInterrupt.InterruptCodeID = rs.FieldValueInt("InterruptCodeID");
						oInterrupt.IntCode = rs.FieldValueString("InterruptCode");
						oInterrupt.IntCodeDesc = rs.FieldValueString("IntCodeDesc");
						oInterrupt.Description = rs.FieldValueString("Description");
						oInterrupt.Hours = rs.FieldValueDouble("Hours");

						this.GetInterrupts().Add(oInterrupt);

						oInterrupt = null;
						rs.MoveNext();
					} 
				}

				DG.DB.Connection.CloseResults(rs);
			}
			catch (Exception e)
			{
				DG.DB.Connection.CloseResults(rs);
				throw DG.Exceptions.Utils.ReissuedException(e);
			}
		}

		/// <summary>
		/// Sets up an unsaved entry: its ReportLaborID stays 0 until Store inserts it.
		/// </summary>
		internal void InitNew(int lm_lTechnicianID, CoSCBillCode oBillCode, int lCallTypeID)
		{
			Load(null, lm_lTechnicianID, oBillCode, lCallTypeID);
		}

		/// <summary>
		/// Loads from the current row. Because no bill code is passed, SetBillCodeInfo works with a
		/// new, unloaded CoSCBillCode.
		/// </summary>
		internal void InitData(DG.DB.Results rs)
		{
			Load(rs);
		}

		/// <summary>
		/// A deleted entry is removed and the method returns before any transaction starts.
		/// Otherwise one statement with every column is built. A new entry gets an ID from
		/// GetCounter inside the transaction and is inserted with a CreatorID. An existing entry is
		/// updated with LastUpdate set to GETDATE(). The lCallID argument is written, not the
		/// loaded call ID.
		/// </summary>
		internal void Store(int lCallID)
		{
			bool blnTransactionStarted = false;

			try
			{
				int iReportLaborID = 0;
				DG.DB.SQLStatement oSQL = null;

				oSQL = new DG.DB.SQLStatement();

				if (Deleted)
				{
					Delete();
					return;
				}

				// Housekeeping details
				if (_lngReportLaborID > 0)
					iReportLaborID = _lngReportLaborID;


				oSQL.Reset("SCQReportLabors");

				oSQL.addInt("CallID", lCallID);
				oSQL.addInt("TechnicianID", _lTechnicianID);

				oSQL.addBool("Assist", Assist);
				oSQL.addZNDateTime("DispatchDate", DispatchDate);
				oSQL.addZNDateTime("ArrivalDate", _dtArrivalDate);
				oSQL.addZNDateTime("DepartureDate", DepartureDate);
				oSQL.addDouble("TravelHours", TravelHours);

				// -1 is written as SQL NULL; any other reading is written as its text form.
				oSQL.addPreparedString( "BeginOdometer", BeginOdometer == -1 ? "NULL" : BeginOdometer.ToString() );
				oSQL.addPreparedString( "EndOdometer",   EndOdometer == -1   ? "NULL" : EndOdometer.ToString() );
				// For example, Begin -1 and End 500 store Rollover as false, whatever the property
				// holds.
				if ( BeginOdometer < 0 || EndOdometer < 0 )
					oSQL.addBool( "Rollover", false );
				else
					oSQL.addBool( "Rollover", Rollover );

				oSQL.addDouble("Mileage", Mileage);
				oSQL.addDouble("BillableMileage", BillableMileage);

				oSQL.addDouble("LaborHours", LaborHours);
				oSQL.addCurrency("LaborRate", LaborRate);

				oSQL.addDouble("ActualHours", ActualHours);
				oSQL.addDouble("InterruptHours", InterruptHours);
				oSQL.addDouble("OvertimeHours", OvertimeHours);
				oSQL.addCurrency("OvertimeRate", OvertimeRate);
				oSQL.addCurrency("BurdenRate", BurdenRate);
				oSQL.addInt("TaxFlagID", TaxFlagID);
				oSQL.addInt("TaxFlag", TaxFlag);
				oSQL.addString("Dispatcher", Dispatcher);
				oSQL.addBool("IsWarrantied", IsWarrantied);

				oSQL.addInt("ActivityCodeID", _lActivityCodeID);

				oSQL.addCurrency("Amount", Amount);

				oSQL.addString("Remarks", Remarks);
				oSQL.addString("Notes", Notes);
				// Always written as false, whatever the property holds.
				oSQL.addBool("ReCalcNeeded", false);
				oSQL.addZNInt("LaborGroupID", LaborGroupID);
				oSQL.addBool("Responded", Responded);

				oSQL.addString("UpdatorID", DG.Environment.Common.AppUserName);
				

				// The started flag is passed by reference, so the finally block can tell whether
				// the transaction is still open.
				DG.DB.Connection.BeginTrans("Store", ref blnTransactionStarted);

				if (iReportLaborID <= 0)
				{
					// The counter is taken inside the transaction, together with the insert.
					iReportLaborID = DG.DB.Utils.Core.GetCounter("SCQReportLabors", "ReportLaborID");

					oSQL.addInt("ReportLaborID", iReportLaborID);
					oSQL.addString("CreatorID", DG.Environment.Common.AppUserName);

					DG.DB.Connection.ExecuteStatement(oSQL, DG.DB.SQLStatement.StatementType.xlInsert, false);
				}
				else
				{
					// In the update path the statement also gets a WHERE clause on ReportLaborID.
					oSQL.addPreparedString("LastUpdate", "GETDATE()");
					oSQL.Where.Append("ReportLaborID = [@ReportLaborID]");
					oSQL.Where.addInt("@ReportLaborID", iReportLaborID);
					DG.DB.Connection.ExecuteStatement(oSQL, DG.DB.SQLStatement.StatementType.xlUpdate);

					DG.DB.SQLStatement oDelSQL = new DG.DB.SQLStatement();
					oDelSQL.Reset("SCQReportInterrupts");
					oDelSQL.Where.Append("ReportLaborID = [@ReportLaborID]");
					oDelSQL.Where.addInt("@ReportLaborID", iReportLaborID);
					DG.DB.Connection.ExecuteStatement(oDelSQL, DG.DB.SQLStatement.StatementType.xlDelete);
				}

				// Interrupts are inserted with DetailID numbered 1..n in collection order. Existing
				// rows for an already saved entry are removed first.
				for (int i = 0; i < GetInterrupts().Count; i++)
				{
					// Reset with the table name starts a new statement for each interrupt, reusing
					// the same object.
					oSQL.Reset("SCQReportInterrupts");

					oSQL.addInt("ReportLaborID", iReportLaborID);
					oSQL.addInt("DetailID", i+1);
					oSQL.addString("Description", GetInterrupts()[i].Description);
					oSQL.addInt("InterruptCodeID", GetInterrupts()[i].InterruptCodeID);
					oSQL.addDouble("Hours", GetInterrupts()[i].Hours);
					oSQL.addString("UpdatorID", DG.Environment.Common.AppUserName);
					oSQL.addString("CreatorID", DG.Environment.Common.AppUserName);

					DG.DB.Connection.ExecuteStatement(oSQL, DG.DB.SQLStatement.StatementType.xlInsert, false);
				}

				DG.DB.Connection.CommitTrans("Store", ref blnTransactionStarted);

				// Assigned only after the commit, so if the insert fails the object still counts
				// as unsaved.
				_lngReportLaborID = iReportLaborID;
			}
			finally
			{
				// A rollback happens only if the flag is still true when the block exits, for
				// example after an exception between BeginTrans and CommitTrans.
				if (blnTransactionStarted == true)
				{
					DG.DB.Connection.RollbackTrans("Store", blnTransactionStarted);
				}
			}
		}

		/// <summary>
		/// Deletes the SCQReportLabors row only when the entry has an ID above zero. It returns
		/// false on every path and leaves _lngReportLaborID unchanged.
		/// </summary>
		public bool Delete()
		{
			DG.DB.SQLStatement oSQL = null;

			if (_lngReportLaborID > 0)
			{
				oSQL = new DG.DB.SQLStatement();

				oSQL.Reset("SCQReportLabors");
				oSQL.Where.Append("ReportLaborID = [@ReportLaborID]");
				oSQL.Where.addInt("@ReportLaborID", _lngReportLaborID);
				DG.DB.Connection.ExecuteStatement(oSQL, DG.DB.SQLStatement.StatementType.xlDelete);

				oSQL = null;
			}

			return false;
		}
		

		/// <summary>
		/// Creates an empty collection on first use, so callers never receive null.
		/// </summary>
		public CoSCReportInterrupts GetInterrupts()
		{
			if (_oInterrupts == null)
				_oInterrupts = new CoSCReportInterrupts();

			return _oInterrupts;
		}

		/// <summary>
		/// Keeps the caller's collection by reference. Passing null makes the next GetInterrupts
		/// call create an empty collection.
		/// </summary>
		public void SetInterrupts(CoSCReportInterrupts oINT)
		{
			_oInterrupts = oINT;
		}

		/// <summary>
		/// Searches by the entry's own arrival date when it is set, and by the argument otherwise.
		/// Each table gives the latest EndOdometer for this technician, and the larger value is
		/// kept. For example, 45210 in SCReportLabors and 45300 in SCQReportLabors gives 45300. The
		/// found flag changes only when a query returns a row.
		/// </summary>
		public void GetMinOdometer(System.DateTime dtArrivalDate)
		{
			DG.DB.Results rs = null;

			try
			{
				double dblValue = 0;
				DateTime dtDate = DG.DB.Utils.Basic.DateNull;

				if (DG.DB.Utils.Basic.IsDateNull(_dtArrivalDate))
					dtDate = dtArrivalDate;
				else
					dtDate = _dtArrivalDate;

				// The first query reads SCReportLabors; only a larger value from SCQReportLabors
				// below replaces its result.
				if (DG.DB.Connection.GetResults(GetMidOdometerSQLstmt("SCReportLabors", dtDate), out rs))
				{
					if (!Convert.IsDBNull(rs.FieldValue("EndOdometer")))
					{
						dblValue = rs.FieldValueDouble("EndOdometer");
						_blnFoundMinOdometer = true;
					}
					else
					{
						_blnFoundMinOdometer = false;
					}
				}

				DG.DB.Connection.CloseResults(rs);

				if (DG.DB.Connection.GetResults(GetMidOdometerSQLstmt("SCQReportLabors", dtDate), out rs))
				{
					if (!Convert.IsDBNull(rs.FieldValue("EndOdometer")))
					{
						if (dblValue < rs.FieldValueDouble("EndOdometer"))
						{
							dblValue = rs.FieldValueDouble("EndOdometer");
							_blnFoundMinOdometer = true;
						}
					}
				}

				DG.DB.Connection.CloseResults(rs);
				// Stays 0 when neither table returns a reading.
				_dblCalculatedBeginOdometer = dblValue;
			}
			catch (Exception e)
			{
				DG.DB.Connection.CloseResults(rs);
				throw DG.Exceptions.Utils.ReissuedException(e);
			}
		}

		/// <summary>
		/// Passes DateNull, so the search relies on the entry's arrival date.
		/// </summary>
		public void GetMinOdometer()
		{
			GetMinOdometer(DG.DB.Utils.Basic.DateNull);
		}

		/// <summary>
		/// TOP 1 with DepartureDate descending selects the most recent departure on or before the
		/// date. The technician is taken from TechnicianID.
		/// </summary>
		private string GetMidOdometerSQLstmt(string strTable, DateTime dDate)
		{
			string strSQL = "SELECT TOP 1 EndOdometer FROM " + strTable +
				" WHERE TechnicianID = " + TechnicianID.ToString() +
				" AND DepartureDate <= " + DG.DB.Utils.Basic.SQLQuotedDateString(dDate) +
				"  AND EndOdometer IS NOT NULL " +
				" ORDER BY DepartureDate DESC ";

			return strSQL;
		}

		/// <summary>
		/// When no reading is found, BeginOdometer becomes 0, not -1.
		/// </summary>
		public void SetMinOdometer()
		{
			GetMinOdometer();
			BeginOdometer = _dblCalculatedBeginOdometer;
		}


		/// <summary>
		/// Does nothing unless the dispatch, arrival and departure times are all set. It computes
		/// travel hours, actual hours and the interrupt sum first, because the labor calculation
		/// uses them. Mileage is computed only when both odometer readings are present. Travel time
		/// is taken to exist when dispatch is earlier than arrival.
		/// </summary>
		public void RecalcTotals(int lLocationID, int lCallServiceHourCodeID, int lCustomerTimeZoneCodeID, CoSCBillingLaborCode.GroupLabor nAggregateLaborFlag, double dblMinLaborHours, int lBillCodeID)
		{
			double dblLaborHours = 0, dblOTHours = 0, dblMileage = 0, dblBillableMileage = 0;
			bool bRollover = false;

			if (!DG.DB.Utils.Basic.IsDateNull(DispatchDate)
				&& !DG.DB.Utils.Basic.IsDateNull(_dtArrivalDate)
				&& !DG.DB.Utils.Basic.IsDateNull(DepartureDate))
			{
				TravelHours = CalcTravelHours(DispatchDate, _dtArrivalDate);

				ActualHours = CalcActualHours(_dtArrivalDate, DepartureDate);

				InterruptHours = SumInterruptHours();

				// InterruptHours is passed by reference, so it must be a field rather than a
				// property. dblMinLaborHours may come back zeroed.
				CalcLaborHours(lCallServiceHourCodeID, lCustomerTimeZoneCodeID, _dtArrivalDate,
							   DepartureDate, ref InterruptHours, nAggregateLaborFlag, 
							   ref dblMinLaborHours, ref dblLaborHours, ref dblOTHours, lBillCodeID);

				LaborHours = dblLaborHours;
				OvertimeHours = dblOTHours;

				if (BeginOdometer > -1 && EndOdometer > -1)
				{
					// bRollover is a local value that is always false. When mileage is computed,
					// Rollover is therefore set to false; CalcMileage detects a rollover on its
					// own from begin being greater than end.
					CalcMileage(lLocationID, BeginOdometer, EndOdometer, ref dblMileage, ref dblBillableMileage, bRollover, (DispatchDate < _dtArrivalDate));
					Mileage = dblMileage;
					BillableMileage = dblBillableMileage;
					Rollover = bRollover;
				}

				ReCalcNeeded = false;
			}
		}

		/// <summary>
		/// When the begin reading is greater than the end reading, the odometer is taken to have
		/// wrapped. It wraps at 1,000,000 when the begin reading is above 100,000, and at 100,000
		/// otherwise. For example, begin 99,950 and end 30 gives 100000 - 99950 + 30 = 80. Begin
		/// 1,000 and end 1,250 gives 250.
		/// </summary>
		public void CalcMileage(int lLocationID, double dblBegOdometer, double dblEndOdometer, ref double dblMileage, ref double dblBillableMileage, bool bIsRollOver, bool bTravelTimeExists)
		{
			int iMaxOdom = 0;
			bool bGetMilesFromCustomer = false;
			double dblMilesFromCustomer = 0;
			// if begin is greater than end, it was a rollover
			if (dblBegOdometer > dblEndOdometer)
			{
				if (dblBegOdometer > 100000)
					iMaxOdom = 1000000; // we're using six digit odometers
				else
					iMaxOdom = 100000; // nope, low miles, five digits

				dblMileage = iMaxOdom - dblBegOdometer + dblEndOdometer;
			}
			else
			{
				dblMileage = dblEndOdometer - dblBegOdometer;
			}


			// On the first call, this reads the DefaultMileageToCustomersDistance registry setting
			// and the customer's Miles from ARCustomers; later calls reuse the cached values.
			if (!bFirstTime_CalcMileage)
				bGetMilesFromCustomer_CalcMileage = DG.DB.Utils.Core.GetRegValueEZBool(DG.DB.Utils.Core.REG_SUBKEY_ENUM.REG_SUBKEY_DISPATCHER, "DefaultMileageToCustomersDistance");

			bGetMilesFromCustomer = bGetMilesFromCustomer_CalcMileage;

			if (bGetMilesFromCustomer)
			{
				if (!bFirstTime_CalcMileage)
					dblMilesFromCustomer_CalcMileage = DG.DB.Connection.GetSingleDBValueNZDouble("Miles", "ARCustomers", "CustomerID = " + lLocationID.ToString());

				// With customer distance billing on, the billable mileage is the customer's fixed
				// distance when there was travel time, and 0 otherwise. The driven mileage is
				// ignored.
				if (bTravelTimeExists)
				{
					dblMilesFromCustomer = dblMilesFromCustomer_CalcMileage;
					dblBillableMileage = dblMilesFromCustomer;
				}
				else
				{
					dblBillableMileage = 0;
				}
			}
			else
			{
				dblBillableMileage = dblMileage;
			}

			bFirstTime_CalcMileage = true;
		}

		/// <summary>
		/// Adds up the hours of all interrupts; an empty collection gives 0.
		/// </summary>
		public double SumInterruptHours()
		{
			double dblSum = 0;

			for (int i = 0; i < GetInterrupts().Count; i++)
			{
				dblSum = dblSum + GetInterrupts()[i].Hours;
			}

			return dblSum;
		}

		/// <summary>
		/// Rounds to four decimals, so 8:00 to 10:20 gives 2.3333. A departure before the arrival
		/// gives a negative value.
		/// </summary>
		public double CalcActualHours(DateTime dArrivalDate, DateTime dDepartureDate)
		{
			return Math.Round((dDepartureDate - dArrivalDate).TotalHours, 4);
		}

		/// <summary>
		/// BillActual cuts the elapsed time to whole minutes and divides by 60, so 1 h 37 min 40 s
		/// gives 97 / 60 = 1.6167 hours. The other options round the minute count to an increment
		/// of TravelIncrementPeriod × 60 minutes, using the helper that TravelRoundingOption
		/// selects.
		/// </summary>
		public double CalcTravelHours(DateTime dDispatchDate, DateTime dArrivalDate)
		{
			if (TravelIncrementalOption == CoSCBillingTravelCode.IncrementalBillingOptions.BillActual)
				return ((int)((TimeSpan)(dArrivalDate - dDispatchDate)).TotalMinutes) / 60.0d;
			else
			{
				switch (TravelRoundingOption)
				{
					case CoSCBillingTravelCode.IncrementalRoundingOption.Nearest:
						return DG.Utils.Numeric.RoundIntToNearestIncrement((int)Math.Round(TravelIncrementPeriod * 60), (int)((TimeSpan)(dArrivalDate - dDispatchDate)).TotalMinutes) / 60.0d;
					// NextHighest and any option not listed both use RoundIntUpToIncrement.
					case CoSCBillingTravelCode.IncrementalRoundingOption.NextHighest:
					default:
						return DG.Utils.Numeric.RoundIntUpToIncrement((int)Math.Round(TravelIncrementPeriod * 60), (int)((TimeSpan)(dArrivalDate - dDispatchDate)).TotalMinutes) / 60.0d;
					case CoSCBillingTravelCode.IncrementalRoundingOption.NextLowest:
						return DG.Utils.Numeric.RoundIntDownToIncrement((int)Math.Round(TravelIncrementPeriod * 60), (int)((TimeSpan)(dArrivalDate - dDispatchDate)).TotalMinutes) / 60.0d;
				}
			}
		}

		/// <summary>
		/// The minimum is passed by reference, so the caller's value is zeroed as well. The method
		/// reloads the bill code's settings through SetBillCodeInfo, which may also fill rates that
		/// are zero, before CoShServiceHours writes the labor and overtime hours.
		/// </summary>
		public void CalcLaborHours(int lCallServiceHourCodeID, int lCustomerTimeZoneCodeID, DateTime dArrivalDate, 
								   DateTime dDepartureDate, ref double dblInterruptHours, 
								   CoSCBillingLaborCode.GroupLabor nAggregateLaborFlag, 
								   ref double dblMinLaborHours, ref double dblLaborHours, ref double dblOvertimeHours, 
								   int lBillCodeID)
		{
			if (nAggregateLaborFlag != CoSCBillingLaborCode.GroupLabor.None)
			// if it's blank, null, or group by something, zero it out
				dblMinLaborHours = 0;

			// Utilize the Service Hour Code to Calculate Labor Hours
			SetBillCodeInfo(lBillCodeID);
			CoShServiceHours objServiceHours = new CoShServiceHours();
			objServiceHours.CustomerCalculateLaborHours(lCallServiceHourCodeID, dArrivalDate, dDepartureDate, dblInterruptHours, dblMinLaborHours, ref dblLaborHours, ref dblOvertimeHours, lCustomerTimeZoneCodeID, this.LaborCombineHoursForBilling, this.LaborIncrementalOption, this.LaborIncrementPeriod, this.LaborRoundingOption, this.OvertimeIncrementPeriod, this.OvertimeRoundingOption);
			objServiceHours = null;
		}
		#endregion


		#region InternalClone
		/// <summary>
		/// TechnicianID and ActivityCodeID are assigned through their setters, so cloning runs the
		/// technician and description queries. LaborRate and OvertimeRate copy the source's
		/// effective rates into the clone's non-warranty fields; the warranty fields are not
		/// copied. Each interrupt is copied through its own CreateClone.
		/// </summary>
		internal void CloneOf(CoSCQReportLabor oLabor)
		{
			Assist = oLabor.Assist;

			DispatchDate = oLabor.DispatchDate;
			ArrivalDate = oLabor.ArrivalDate;
			DepartureDate = oLabor.DepartureDate;
			
			BeginOdometer = oLabor.BeginOdometer;
			EndOdometer = oLabor.EndOdometer;
			LaborHours = oLabor.LaborHours;
			LaborRate = oLabor.LaborRate;
			ActualHours = oLabor.ActualHours;
			InterruptHours = oLabor.InterruptHours;
			OvertimeHours = oLabor.OvertimeHours;
			OvertimeRate = oLabor.OvertimeRate;
			Rollover = oLabor.Rollover;
			TechnicianID = oLabor.TechnicianID;
			TravelHours = oLabor.TravelHours;
			IsWarrantied = oLabor.IsWarrantied;
			TaxFlagID = oLabor.TaxFlagID;
			TaxFlag = oLabor.TaxFlag;
			ActivityCodeID = oLabor.ActivityCodeID;

			LaborMinimumPeriod = oLabor.LaborMinimumPeriod;
			LaborCombineHoursForBilling = oLabor.LaborCombineHoursForBilling;
			LaborIncrementalOption = oLabor.LaborIncrementalOption;
			LaborIncrementPeriod = oLabor.LaborIncrementPeriod;
			LaborRoundingOption = oLabor.LaborRoundingOption;
			OvertimeIncrementPeriod = oLabor.OvertimeIncrementPeriod;
			OvertimeRoundingOption = oLabor.OvertimeRoundingOption;
			AggregateLabor = oLabor.AggregateLabor;
			GroupLaborBy = oLabor.GroupLaborBy;
			TravelIncrementalOption = oLabor.TravelIncrementalOption;
			TravelIncrementPeriod = oLabor.TravelIncrementPeriod;
			TravelRoundingOption = oLabor.TravelRoundingOption;

			Remarks = oLabor.Remarks;
			Notes = oLabor.Notes;
			Mileage = oLabor.Mileage;
			BillableMileage = oLabor.BillableMileage;

			for (int i = 0; i < oLabor.GetInterrupts().Count; i++)
			{
				this.GetInterrupts().Add(oLabor.GetInterrupts()[i].CreateClone());
			}

		}

		/// <summary>
		/// Replaces any earlier snapshot without disposing it, and returns the new one. Call this
		/// after loading or saving, so that IsDirty compares against that state.
		/// </summary>
		public CoSCQReportLabor CreateClone()
		{
			_oClone = new CoSCQReportLabor();

			_oClone.CloneOf(this);

			return _oClone;
		}
		#endregion


		/// <summary>
		/// Compares the listed fields with the snapshot, stopping at the first difference.
		/// Interrupts count as changed when the counts differ or when any interrupt's own IsDirty
		/// is true. Fields not listed here, such as the amounts and LaborGroupID, never make the
		/// entry dirty.
		/// </summary>
		public bool IsDirty()
		{
			if (_oClone == null)
				return true;

			if (_oClone.Assist != Assist)
				return true;

			if (_oClone.IsWarrantied != IsWarrantied)
			    return true;

			if (_oClone.DispatchDate != DispatchDate)
				return true;
			if (_oClone.ArrivalDate != ArrivalDate)
				return true;
			if (_oClone.DepartureDate != DepartureDate)
				return true;
			

			if (_oClone.BeginOdometer != BeginOdometer)
				return true;
			if (_oClone.EndOdometer != EndOdometer)
				return true;
			if (_oClone.Mileage != Mileage)
				return true;
			if (_oClone.BillableMileage != BillableMileage)
				return true;

			if (_oClone.LaborHours != LaborHours)
				return true;
			if (_oClone.LaborRate != LaborRate)
				return true;

			if (_oClone.OvertimeHours != OvertimeHours)
				return true;
			if (_oClone.OvertimeRate != OvertimeRate)
				return true;
			if (_oClone.Rollover != Rollover)
				return true;
			if (_oClone.TechnicianID != TechnicianID)
				return true;
			if (_oClone.TravelHours != TravelHours)
				return true;
			if (_oClone.TaxFlagID != TaxFlagID)
				return true;
			if (_oClone.TaxFlag != TaxFlag)
				return true;

			if (_oClone.ActivityCodeID != ActivityCodeID)
				return true;

			if (_oClone.Remarks != Remarks)
				return true;
			if (_oClone.Notes != Notes)
				return true;

			if (GetInterrupts().Count != _oClone.GetInterrupts().Count)
				return true;

			for (int i = 0; i < GetInterrupts().Count; i++)
			{
				if (GetInterrupts()[i].IsDirty() == true)
					return true;
			}

			return false;
		}

		/// <summary>
		/// Releases the clone chain one clone at a time and drops the interrupt collection. The
		/// object stays usable, and GetInterrupts then returns a new, empty collection.
		/// </summary>
		public void Dispose()
		{
			if (_oClone != null)
			{
				_oClone.Dispose();
				_oClone = null;
			}

			_oInterrupts = null;
		}

		#endregion
	}
}
