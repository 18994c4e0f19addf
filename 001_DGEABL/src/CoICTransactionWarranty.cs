namespace DG.EA.BL 
{
	using System;
	using System.Runtime.InteropServices;
	using DG;
	using DG.DB.Utils;
	using DG.EA;
	using DG.Environment;
	using System.Data;
	using DG.DB;

	/// <summary>
	/// Class to model the ICTransactionWarranties table
	/// </summary>
    [ProgId("CoICTransactionWarranty_NET.CoICTransactionWarranty")]
	public class CoICTransactionWarranty : DG.Utils.ICoCollectable
	{
		private const string ME_NAME = "CoICTransactionWarranty";

		/// <summary>
		/// Placeholders replaced by InvalidMeterConfiguration when building the note.
		/// </summary>
		private const string MISCONFIG_REPORT_METER = "%meter%";
		private const string MISCONFIG_REPORT_WARRANTYTYPE = "%warrantytype%";
		private const string MISCONFIG_REPORT_WARRANTYTYPE1 = "%warrantytype1%";
		private const string MISCONFIG_REPORT_WARRANTYGROUP = "%warrantygroup%";
		private const string MISCONFIG_REPORT = "Due to an incorrectly configured warranty the system will not be able to track warranties for this item.";
		private const string MISCONFIG_REPORT_REASONS = "The following are possible reasons why the system can not track warranties.";
		private const string MISCONFIG_REPORT_WARRANTY_EXPIREBYUSAGE = "The warranty for this item was configured is expire by usage.";
		private const string MISCONFIG_REPORT_WARRANTY_METERMISSING_CREATE = "The system will not create the '%warrantytype%' warranty because it requires the '%meter%' meter.";
		private const string MISCONFIG_REPORT_WARRANTY_METERMISSING = "The %warrantytype1% '%warrantytype%' warranty for group '%warrantygroup%' requires the '%meter%' meter.";

		public int ID
		{
			get { return _lTransactionWarrantyID; }
		}

		public int TransactionWarrantyID
		{
			get 
			{ 
				return _lTransactionWarrantyID; 
			}
			set
			{
				// Once set, the dirty flag stays on until ResetIsDirtyFlag or a load clears it;
				// assigning the current value leaves it unchanged.
				_bIsDirty = _lTransactionWarrantyID != value || _bIsDirty;
				_lTransactionWarrantyID = value;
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

		public int WarrantyCodeID 
		{
			get 
			{ 
				return _lWarrantyCodeID; 
			}
			set
			{
				_bIsDirty = _lWarrantyCodeID != value || _bIsDirty;
				_lWarrantyCodeID = value;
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
				_bIsDirty = _lItemWarrantyTypeID != value || _bIsDirty;
				_lItemWarrantyTypeID = value;
			}
		}

		public int WarrantyTypeID 
		{
			get 
			{ 
				return _lWarrantyTypeID; 
			}
			set
			{
				_bIsDirty = _lWarrantyTypeID != value || _bIsDirty;
				_lWarrantyTypeID = value;

				// Warranty type 1 (Company) maps to item warranty type 1, and every other type
				// maps to 2 (Manufacturer). Because this overwrites ItemWarrantyTypeID, set that
				// property afterwards when a different value is needed.
				if (_lWarrantyTypeID == 1)
				{
					_lItemWarrantyTypeID = 1;
				}
				else
				{
					_lItemWarrantyTypeID = 2;
				}
			}
		}

		/// <summary>
		/// Gets or sets the ID of the warranty meter type
		/// </summary>
		public int WarrantyMeterTypeID
		{
			get
			{
				return _lWarrantyMeterTypeID;
			}
			set
			{
				_bIsDirty = _lWarrantyMeterTypeID != value || _bIsDirty;
				_lWarrantyMeterTypeID = value;

				// Keeps the owning group's meter type in step with this warranty.
				if (_oParentGroup != null)
				{
					_oParentGroup.WarrantyMeterTypeID = _lWarrantyMeterTypeID;
				}
			}
		}

		public System.DateTime PartEndDate 
		{
			get 
			{ 
				return _dtPartEndDate; 
			}
			set
			{
				_bIsDirty = _dtPartEndDate != value || _bIsDirty;
				_dtPartEndDate = value;

				// WarrantyEndDate follows as the later of the part and labour end dates.
				SetWarrantyEndDate();

				// Set date part coverage
				PartCoverage = (System.DateTime.Compare(_dtPartEndDate,DG.DB.Utils.Basic.DateNull) != 0 || _dblPartEndMeter != 0);
			}
		}

		/// <summary>
		/// Gets or sets the warranty part end meter
		/// </summary>
		public double PartEndMeter 
		{
			get 
			{ 
				return _dblPartEndMeter; 
			}
			set
			{
				_bIsDirty = _dblPartEndMeter != value || _bIsDirty;
				_dblPartEndMeter = value;

				// Set meter part coverage
				PartCoverage = (System.DateTime.Compare(_dtPartEndDate,DG.DB.Utils.Basic.DateNull) != 0 || _dblPartEndMeter != 0);

				// The warranty expires by usage if any
				// warrranty meter end was set to greater than 0
				PartUsageCoverage = (_dblPartEndMeter != 0);

				// WarrantyEndMeter becomes the larger end meter; for example, part 5000 and labour
				// 3000 give 5000.
				SetWarrantyEndMeter();
			}
		}

		public System.DateTime  LaborEndDate 
		{
			get 
			{ 
				return _dtLaborEndDate; 
			}
			set
			{
				_bIsDirty = _dtLaborEndDate != value || _bIsDirty;
				_dtLaborEndDate = value;

				SetWarrantyEndDate();

				// Set date labor coverage
				LaborCoverage = (System.DateTime.Compare(_dtLaborEndDate,DG.DB.Utils.Basic.DateNull) != 0 || _dblLaborEndMeter != 0);
			}
		}

		/// <summary>
		/// Gets or sets the warranty labor end meter
		/// </summary>
		public double LaborEndMeter 
		{
			get 
			{ 
				return _dblLaborEndMeter; 
			}
			set
			{
				_bIsDirty = _dblLaborEndMeter != value || _bIsDirty;
				_dblLaborEndMeter = value;

				SetWarrantyEndMeter();

				// Set meter labor coverage
				LaborCoverage = (System.DateTime.Compare(_dtLaborEndDate,DG.DB.Utils.Basic.DateNull) != 0 || _dblLaborEndMeter != 0);

				// The warranty expires by usage if any
				// warrranty meter end was set to greater than 0
				LaborUsageCoverage = (_dblLaborEndMeter != 0);
			}
		}

		public System.DateTime  WarrantyEndDate 
		{
			get 
			{ 
				return _dtWarrantyEndDate; 
			}
			set
			{
				_bIsDirty = _dtWarrantyEndDate != value || _bIsDirty;
				// Setting the part or labour end date overwrites this value. The same holds for
				// WarrantyEndMeter when an end meter is set.
				_dtWarrantyEndDate = value;
			}
		}

		/// <summary>
		/// Gets or sets the warranty end meter
		/// </summary>
		public double WarrantyEndMeter 
		{
			get 
			{ 
				return _dblWarrantyEndMeter; 
			}
			set
			{
				_bIsDirty = _dblWarrantyEndMeter != value || _bIsDirty;
				_dblWarrantyEndMeter = value;
			}
		}

		public string UserWarrantyNotice 
		{
			get 
			{ 
				return _sUserWarrantyNotice; 
			}
			set
			{
				_bIsDirty = _sUserWarrantyNotice != value || _bIsDirty;
				_sUserWarrantyNotice = value;
			}
		}

		/// <summary>
		/// Gets or sets the ID of the meter reading group
		/// </summary>
		public int ExpiringMeterReadingGroupID 
		{
			get 
			{ 
				return _lExpiringMeterReadingGroupID; 
			}
			set
			{
				_bIsDirty = _lExpiringMeterReadingGroupID != value || _bIsDirty;
				_lExpiringMeterReadingGroupID = value;
			}
		}

		public double MostRecentActual 
		{
			get 
			{ 
				return _dblMostRecentActual; 
			}
			set
			{
				_bIsDirty = _dblMostRecentActual != value || _bIsDirty;
				_dblMostRecentActual = value;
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
				_bIsDirty = _bActive != value || _bIsDirty;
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
				// Always marks dirty, even when the value is unchanged, so Save reaches the delete
				// path.
				_bDeleted = value;
				_bIsDirty = true;
			}
		}

		private DateTime _dtPartEndDate = DG.DB.Utils.Basic.DateNull;
		private DateTime _dtLaborEndDate = DG.DB.Utils.Basic.DateNull;
		private DateTime _dtWarrantyEndDate = DG.DB.Utils.Basic.DateNull;

		private string _sUserWarrantyNotice = string.Empty;
		private string _sCreatorID = string.Empty;
		private string _sUpdatorID = string.Empty;

		private DateTime _dtCreateDate = DG.DB.Utils.Basic.DateNull;
		private DateTime _dtLastUpdate = DG.DB.Utils.Basic.DateNull;

		public bool IsDirty
		{
			get 
			{ 
				return _bIsDirty; 
			}
		}

		/// <summary>
		/// Property that sets/gets the COGSGLID.
		/// </summary>
		public int COGSGLID
		{
			get 
			{ 
				return _lCOGSGLID; 
			}
			set 
			{ 
				// COGSGLID, DepartmentID, Selected and Locked are not tracked by the dirty flag
				// and are not written by Save.
				_lCOGSGLID = value;			
			}
		}

		/// <summary>
		/// Property that sets/gets the DepartmentID.
		/// </summary>
		public int DepartmentID
		{
			get 
			{ 
				return _lDepartmentID; 
			}
			set 
			{ 
				_lDepartmentID = value;			
			}
		}

		/// <summary>
		/// Gets or sets if this warranty is selected.
		/// </summary>
		public bool Selected
		{
			get 
			{ 
				return _bSelected; 
			}
			set 
			{ 
				_bSelected = value;			
			}
		}

		/// <summary>
		/// Gets or sets if this warranty object is locked for selection.
		/// </summary>
		public bool Locked
		{
			get 
			{ 
				return _bLocked; 
			}
			set 
			{ 
				_bLocked = value;			
			}
		}


		// Private class specific variables		
		private int _lTransactionWarrantyID;			// The warranty ID
		private int _lTransactionWarrantyGroupID;		// The warranty group ID
		private int _lWarrantyCodeID;					// The warranty ID to which this item warranty is linked
		private int _lItemWarrantyTypeID;				// The item warranty type { 1-Company, 2-Manufacturer }
		private int _lWarrantyTypeID;					// The warranty type	
		private int _lCOGSGLID;							// The COGS GL ID.
		private int _lDepartmentID;						// The COGS Department ID.
		private int _lWarrantyMeterTypeID;				// The warranty meter type that needs to be read
		private double _dblPartEndMeter;				// The warranty part end meter reading
		private double _dblLaborEndMeter;				// The warranty labor end meter reading
		private double _dblWarrantyEndMeter;			// The warranty end meter reading
		private int _lExpiringMeterReadingGroupID;		// The meter reading group that caused the expiring
		private double _dblMostRecentActual;			// The most recent reading that was used to determine coverage

		private bool _bActive;			// Whether the warranty is active or not
		private bool _bDeleted;			// Mark as to be deleted		
		private bool _bIsDirty;			// Whether any of the properties have been updates or not				
		private bool _bPartCoverage;	// Whether this warranty has part coverage or not
		private bool _bLaborCoverage;	// Whether this warranty has labor coverage or not
		private bool _bCoveringLabor;	// Whether this warranty is covering labor or not
		private bool _bCoveringPart;	// Whether this warranty is covering part or not
		private bool _bPartUsageCoverage;// Whether this warranty has meter expiration for part coverage or not
		private bool _bLaborUsageCoverage;// Whether this warranty has meter expiration for labor coverage or not
		private bool _bWarrantyMeterTypeNotFound;// Whether the warranty meter to group meter type was linked properly
		private string _sInvalidConfigurationNotes = string.Empty;// To log why did this warranty failed the meter match
		private bool _bInvalidMeterConfiguration;
		private bool _bSelected;		// Whether this warranty is selected or not.
		private bool _bLocked;			// Whether this warranty is locked.
		private bool _bCreatedByItemWarranty;// Whether this warranty is created when an item warranty was added to a repair order
		private CoICWarrantyCode _oWarrantyCode;		// The corresponding warranty code
		private CoICTransactionWarrantyGroup _oParentGroup; // The warranty group that owns this transaction warranty
		private CoMTMeterReading _oMTMeterReading;		//The meter reading used to linked to this warranty transaction
		private CoSCEqWarrantyConsumer _oWarrantyConsumer;// The warranty consumer that was created against this IT warranty

		public CoMTMeterReading MeterReading
		{
			get
			{
				return _oMTMeterReading;
			}
			set
			{
				_oMTMeterReading = value;

				// Setting null keeps the previous MostRecentActual and coverage flags.
				if (_oMTMeterReading != null)
				{
					UpdateMeterReading(_oMTMeterReading.Meter.MeterTypeID);
				}
			}
		}

		/// <summary>
		/// Gets the warranty code that this transaction warranty referes to.
		/// </summary>
		public CoICWarrantyCode WarrantyCode
		{
			get
			{
				// Loaded once and cached; changing WarrantyCodeID afterwards does not reload this
				// object.
				if (_lWarrantyCodeID > 0 && _oWarrantyCode == null)
				{
					_oWarrantyCode = new CoICWarrantyCode();
					(_oWarrantyCode as CoICWarrantyCode).Load(_lWarrantyCodeID);
				}

				return _oWarrantyCode;
			}
		}

		/// <summary>
		/// Gets or sets the parent warranty group that owns this warranty.
		/// </summary>
		public CoICTransactionWarrantyGroup ParentGroup
		{
			get
			{
				return _oParentGroup;
			}
			set
			{
				// Assigning the group does not copy this warranty's coverage flags to it; LoadRS
				// and the coverage setters do that.
				_oParentGroup = value;
			}
		}

		/// <summary>
		/// Get or set the parts coverage if any.
		/// </summary>
		public bool PartCoverage
		{
			get
			{
				return _bPartCoverage;
			}
			set
			{
				_bPartCoverage = value;

				if (_oParentGroup != null)
				{
					_oParentGroup.PartCoverage = _bPartCoverage;
				}
			}
		}

		/// <summary>
		/// Get or set the labor coverage if any.
		/// </summary>
		public bool LaborCoverage
		{
			get
			{
				return _bLaborCoverage;
			}
			set
			{
				_bLaborCoverage = value;

				if (_oParentGroup != null)
				{
					_oParentGroup.LaborCoverage = _bLaborCoverage;
				}
			}
		}

		/// <summary>
		/// Get if the warranty is expired.
		/// </summary>
		public bool Expired
		{
			get
			{
				// Expired only when neither part nor labour is covered; one remaining coverage
				// keeps the warranty in force.
				return !_bPartCoverage && !_bLaborCoverage;
			}
		}

		/// <summary>
		/// Property that sets/gets if this warranty is covering part.
		/// </summary>
		public bool CoveringPart
		{
			get
			{
				return _bCoveringPart;
			}
			set
			{
				_bCoveringPart = value;
			}
		}

		/// <summary>
		/// Property that sets/gets if this warranty is covering labor.
		/// </summary>
		public bool CoveringLabor
		{
			get
			{
				return _bCoveringLabor;
			}
			set
			{
				_bCoveringLabor = value;
			}
		}

		/// <summary>
		/// Gets or sets if this warranty expires by usage for part coverage.
		/// </summary>
		public bool PartUsageCoverage
		{
			get
			{
				return _bPartUsageCoverage;
			}
			set
			{
				_bPartUsageCoverage = value;

				if (_oParentGroup != null)
				{
					_oParentGroup.PartUsageCoverage = _bPartUsageCoverage;
				}
			}
		}

		/// <summary>
		/// Gets or sets if this warranty expires by usage for labor coverage.
		/// </summary>
		public bool LaborUsageCoverage
		{
			get
			{
				return _bLaborUsageCoverage;
			}
			set
			{
				_bLaborUsageCoverage = value;

				if (_oParentGroup != null)
				{
					_oParentGroup.LaborUsageCoverage = _bLaborUsageCoverage;
				}
			}
		}

		/// <summary>
		/// Gets if the warranty meter type could not be found in the parent group's meter readings.
		/// </summary>
		public bool WarrantyMeterTypeNotFound
		{
			get
			{
				return _bWarrantyMeterTypeNotFound;
			}
		}

		/// <summary>
		/// Gets or sets if this warranty was created by the IC item warranty forms.
		/// </summary>
		public bool CreatedByItemWarranty
		{
			get
			{
				return _bCreatedByItemWarranty;
			}
			set
			{
				_bCreatedByItemWarranty = value;
			}
		}

		/// <summary>
		/// Gets whether any of the warranties expires by usage.
		/// </summary>
		public bool WarrantiesExpireByUsage
		{
			get 
			{ 
				return (_bLaborUsageCoverage || _bPartUsageCoverage); 
			}
		}

		/// <summary>
		/// Gets or sets the SC warranty consumer.
		/// </summary>
		public CoSCEqWarrantyConsumer WarrantyConsumer
		{
			get
			{
				return _oWarrantyConsumer;
			}
			set
			{
				_oWarrantyConsumer = value;
			}
		}
		
		/// <summary>
		/// Gets the warranty type description in string.
		/// </summary>
		public string WarrantyTypeDescription
		{
			get
			{
				switch (_lWarrantyTypeID)
				{
					case 1:
						return "Company";
					case 2:
						return "Manufacturer";
					case 3:
						return "Manufacturer Installation";
					case 4:
						return "Manufacturer Registration";
					case 5:
						return "Manufacturer Date";
					case 6:
						return "Manufacturer Sale";
		
					default:
						// Types outside 1 to 6 give an empty description, which then appears empty
						// in invalid configuration notes.
						return "";
				}
			}
		}
		
		/// <summary>
		/// Gets the reason on why this warranty is marked as invalid.
		/// </summary>
		public string InvalidConfigurationNotes
		{
			get
			{
				return _sInvalidConfigurationNotes;
			}
		}

		/// <summary>
		/// Resets the dirty flag
		/// </summary>
		public void ResetIsDirtyFlag()
		{
			_bIsDirty = false;
		}

		/// <summary>
		/// Creates a copy of this warranty
		/// </summary>
		public CoICTransactionWarranty Clone()
		{
			CoICTransactionWarranty oReturn = null;

			oReturn = new CoICTransactionWarranty();

			oReturn.Assign(this);

			return oReturn;
		}

		public bool Equal(CoICTransactionWarranty oRVal)
		{
			bool bReturn = false;

			bReturn = false;

			// Unsaved warranties with ID 0 never compare equal, not even to themselves. oRVal must
			// not be null.
			if (oRVal.TransactionWarrantyID == _lTransactionWarrantyID
				&& _lTransactionWarrantyID > 0)
			{
				bReturn = true;
			}

			return bReturn;
		}

		public void Assign(CoICTransactionWarranty oRVal)
		{
			// Parent group, warranty code, meter reading, consumer, coverage flags, Deleted and
			// CreatedByItemWarranty are not copied, so a Clone keeps them at their initial values.
			// Fields are set directly, so the WarrantyTypeID mapping and the pushes to the parent
			// group do not run.
			_lTransactionWarrantyID = oRVal.TransactionWarrantyID;
			_lTransactionWarrantyGroupID = oRVal.TransactionWarrantyGroupID;
			_lWarrantyCodeID = oRVal.WarrantyCodeID;
			_lItemWarrantyTypeID = oRVal.ItemWarrantyTypeID;
			_lWarrantyTypeID = oRVal.WarrantyTypeID;
			_lCOGSGLID = oRVal.COGSGLID;
			_lDepartmentID = oRVal.DepartmentID;
			_lWarrantyMeterTypeID = oRVal.WarrantyMeterTypeID;
			_dtPartEndDate = oRVal.PartEndDate;
			_dblPartEndMeter = oRVal.PartEndMeter;
			_dtLaborEndDate = oRVal.LaborEndDate;
			_dblLaborEndMeter = oRVal.LaborEndMeter;
			_dtWarrantyEndDate = oRVal.WarrantyEndDate;
			_dblWarrantyEndMeter = oRVal.WarrantyEndMeter;
			_sUserWarrantyNotice = oRVal.UserWarrantyNotice;
			_lExpiringMeterReadingGroupID = oRVal.ExpiringMeterReadingGroupID;
			_dblMostRecentActual = oRVal.MostRecentActual;

			_bActive = oRVal.Active;
			_bSelected = oRVal.Selected;
			_bLocked = oRVal.Locked;
			_bIsDirty = oRVal.IsDirty;
		}

		/// <summary>
		/// Constructor
		/// </summary>
		public CoICTransactionWarranty()
		{
			InitializeValues();
		}

		~CoICTransactionWarranty()
		{
		}
		#region IDisposable Members

		public void Dispose()
		{
			// Only the warranty code this object loaded is disposed; the parent group and the
			// consumer are just released.
			if (_oWarrantyCode != null)
			{
				_oWarrantyCode.Dispose();

				_oWarrantyCode = null;
			}

			_oParentGroup = null;
			_oWarrantyConsumer = null;
		}
		#endregion

		/// <summary>
		/// Method used to initialize the class' members
		/// </summary>
		public void InitializeValues()
		{
			_lTransactionWarrantyID = 0;
			_lTransactionWarrantyGroupID = 0;
			_lWarrantyCodeID = 0;
			_lItemWarrantyTypeID = 0;
			_lWarrantyTypeID = 0;
			_lCOGSGLID = 0;
			_lDepartmentID = 0;
			_lWarrantyMeterTypeID = 0;
			_dtPartEndDate = DG.DB.Utils.Basic.DateNull;
			_dblPartEndMeter = 0;
			_dtLaborEndDate = DG.DB.Utils.Basic.DateNull;
			_dblLaborEndMeter = 0;
			_dtWarrantyEndDate = DG.DB.Utils.Basic.DateNull;
			_dblWarrantyEndMeter = 0;
			_sUserWarrantyNotice = "";
			_lExpiringMeterReadingGroupID = 0;
			_dblMostRecentActual = 0;

			// New warranties start active and selected.
			_bActive = true;
			_sCreatorID = "";
			_sUpdatorID = "";
			_dtCreateDate = DG.DB.Utils.Basic.DateNull;
			_dtLastUpdate = DG.DB.Utils.Basic.DateNull;

			// The parent is cleared before the property setters below run, so resetting
			// CoveringLabor and LaborUsageCoverage does not reach any group. Neither the dirty
			// flag nor the deleted flag is reset here.
			_oParentGroup = null;
			_oWarrantyCode = null;

			_bPartCoverage = false;
			_bLaborCoverage = false;
			_bCoveringPart = false;
			this.CoveringLabor = false;
			_bPartUsageCoverage = false;
			this.LaborUsageCoverage = false;
			_bCreatedByItemWarranty = false;
			_bWarrantyMeterTypeNotFound = false;

			_sInvalidConfigurationNotes = "";
			_bInvalidMeterConfiguration = false;
			_bSelected = true;
			_bLocked = false;
			_oMTMeterReading = null;
			_oWarrantyConsumer = null;
		}

		/// <summary>
		/// Method used to load the class' members from the supplied results set object and check
		/// if any of the specified warranties have not yet expired.
		/// </summary>
		/// <param name="oRs">The results object that contains the ICTransactionWarranty record</param>
		/// <returns>true/false: whether the process was able to load the object successfully.</returns>
		public bool LoadRS(DG.DB.Results oRs)
		{
			_lTransactionWarrantyID = oRs.FieldValueInt("TransactionWarrantyID");
			_lTransactionWarrantyGroupID = oRs.FieldValueInt("TransactionWarrantyGroupID");
			_lWarrantyCodeID = oRs.NZFieldValueInt("WarrantyCodeID");
			_lItemWarrantyTypeID = oRs.FieldValueInt("ItemWarrantyTypeID");
			_lWarrantyTypeID = oRs.FieldValueInt("WarrantyTypeID");
			_lWarrantyMeterTypeID = oRs.NZFieldValueInt("WarrantyMeterTypeID");
			_dtPartEndDate = oRs.NZFieldValueDateTime("PartEndDate");
			_dblPartEndMeter = oRs.NZFieldValueDouble("PartEndMeter");
			_dtLaborEndDate = oRs.NZFieldValueDateTime("LaborEndDate");
			_dblLaborEndMeter = oRs.NZFieldValueDouble("LaborEndMeter");
			_dtWarrantyEndDate = oRs.NZFieldValueDateTime("WarrantyEndDate");
			_dblWarrantyEndMeter = oRs.NZFieldValueDouble("WarrantyEndMeter");
			_sUserWarrantyNotice = oRs.FieldValueString("UserWarrantyNotice");
			_lExpiringMeterReadingGroupID = oRs.NZFieldValueInt("ExpiringMeterReadingGroupID");
			_dblMostRecentActual = oRs.NZFieldValueDouble("MostRecentActual");

			_bActive = oRs.FieldValueBool("Active");
			_sCreatorID = oRs.FieldValueString("CreatorID");
			_sUpdatorID = oRs.FieldValueString("UpdatorID");
			_dtCreateDate = oRs.FieldValueDateTime("CreateDate");
			_dtLastUpdate = oRs.FieldValueDateTime("LastUpdate");

			// If the warranty expires in usage, indicate here
			if (_dblPartEndMeter != 0)
			{
				_bPartUsageCoverage = true;
			}

			if (_dblLaborEndMeter != 0)
			{
				_bLaborUsageCoverage = true;
			}

			// Mark initial values for coverage
			if (System.DateTime.Compare(_dtPartEndDate,DG.DB.Utils.Basic.DateNull) != 0 || _dblPartEndMeter != 0)
			{
				_bPartCoverage = true;
			}

			if (System.DateTime.Compare(_dtLaborEndDate,DG.DB.Utils.Basic.DateNull) != 0 || _dblLaborEndMeter != 0)
			{
				_bLaborCoverage = true;
			}

			// If the parent group has a valid transaction date, check the warranty expirations
			if (_oParentGroup != null && _oParentGroup.TransactionDate != DG.DB.Utils.Basic.DateNull && _oParentGroup.MeterReadingGroup != null)
			{
				ExpirationCheck();
			}

			// Pushed after the expiration check so the group sees the final flags. Fields were
			// assigned directly above, so no setter has pushed anything to the group yet.
			if (_oParentGroup != null)
			{
				_oParentGroup.PartCoverage = _bPartCoverage;
				_oParentGroup.LaborCoverage = _bLaborCoverage;
				_oParentGroup.PartUsageCoverage = _bPartUsageCoverage;
				_oParentGroup.LaborUsageCoverage = _bLaborUsageCoverage;
				_oParentGroup.WarrantyMeterTypeID = _lWarrantyMeterTypeID;
			}

			_bIsDirty = false;
			_bDeleted = false;

			// Clear all the invalid configuration
			_sInvalidConfigurationNotes = "";
			_bInvalidMeterConfiguration = false;

			return true;
		}

		/// <summary>
		/// Method used to check if this warranty has or has not yet expired
		/// </summary>
		private void ExpirationCheck()
		{
			// FindRequiredMeter runs first because assigning the found reading to MeterReading
			// refreshes _dblMostRecentActual, which the usage tests below compare against. If the
			// meter is missing, the previous reading stays and the warranty is flagged invalid.
			FindRequiredMeter();

			// Test if the warranty has not yet expired
			if ((System.DateTime.Compare(_dtPartEndDate,_oParentGroup.TransactionDate) > 0)
				|| (_bPartUsageCoverage && (_dblPartEndMeter >= _dblMostRecentActual)))
			{
				_bPartCoverage = true;
			}
			else
			{
				_bPartCoverage = false;
			}

			// Test if the warranty has not yet expired
			if ((System.DateTime.Compare(_dtLaborEndDate,_oParentGroup.TransactionDate) >  0)
				|| (_bLaborUsageCoverage && (_dblLaborEndMeter >= _dblMostRecentActual)))
			{
				_bLaborCoverage = true;
			}
			else
			{
				_bLaborCoverage = false;
			}
		}

		/// <summary>
		/// Method used to load the class' members from the database based on the specified
		/// warranty ID
		/// </summary>
		/// <param name="lID">The warranty ID to load</param>
		/// <returns>true/false: whether the process was able to load the object successfully.</returns>
		public bool Load(int lID)
		{
			bool bReturn = false;
			string sSql = string.Empty;

			DG.DB.Results oRs = null;

			// IDs below 1 reset the object and return false.
			if (lID < 1)
			{
				InitializeValues();
			}
			else
			{
				sSql = "SELECT * FROM ICTransactionWarranties WHERE TransactionWarrantyID = " + lID.ToString();
				if (Connection.GetResults(sSql, out oRs))
				{
					bReturn = this.LoadRS(oRs);
				}
				else
				{
					InitializeValues();
				}

				// Any ID of 1 or more returns true, whether or not the query succeeded; a failed
				// query leaves the object reset.
				bReturn = true;
			}

			_bIsDirty = false;
			_bDeleted = false;

			Connection.CloseResults(oRs);

			return bReturn;
		}

		/// <summary>
		/// Method used to save the class' members to the database
		/// </summary>
		/// <param name="eSaveLocation">The optional save location to allow the system the save warranties in one table</param>
		/// <param name="lTransactionID">The memorized transaction record ID to reapply when the save location is on the client table</param>
		/// <param name="lTransactionDetailID">The memorized detail transaction record ID to reapply when the save location is the client table</param>
		/// <returns>The ID of the saved record</returns>
		public int Save(CoICTransactionWarrantyGroup.enumWarrantySaveLocation eSaveLocation, ref int lTransactionID, ref int lTransactionDetailID)
		{
			bool bIsNew = false;
			bool bTransBegin = false;
			int lReturn = 0;

			SQLStatement oSql = new SQLStatement();

			try
			{
				// Do not save if any transaction warranties has invalid configuration
				if (_bInvalidMeterConfiguration)
				{
					return lReturn;
				}

				bIsNew = false;

				// Of the other locations, only SCReportMaterialWarranties writes anything. That
				// insert ignores the dirty and deleted flags and replaces TransactionWarrantyID
				// with the new report row ID, while the method still returns 0.
				if (eSaveLocation != CoICTransactionWarrantyGroup.enumWarrantySaveLocation.WARRANTY_SAVELOCATION_ICTRANSACTIONWARRANTIES)
				{
					Connection.BeginTrans("CoICTransactionWarranty_Save", ref bTransBegin);

					// Based on the save location, cater to the transfer save
					if (eSaveLocation == CoICTransactionWarrantyGroup.enumWarrantySaveLocation.WARRANTY_SAVELOCATION_SCREPORTMATERIALWARRANTIES)
					{
						// Insert into the system report material warranties
						oSql.Reset("SCReportMaterialWarranties");
						oSql.addInt("ReportID",lTransactionID);
						oSql.addInt("DetailID",lTransactionDetailID);
						oSql.addZNInt("WarrantyCodeID",_lWarrantyCodeID);
						oSql.addInt("ItemWarrantyTypeID",_lItemWarrantyTypeID);
						oSql.addZNDateTime("PartEndDate",_dtPartEndDate);
						oSql.addZNDouble("PartEndMeter",_dblPartEndMeter);
						oSql.addZNDateTime("LaborEndDate",_dtLaborEndDate);
						oSql.addZNDouble("LaborEndMeter",_dblLaborEndMeter);
						oSql.addZNDateTime("WarrantyEndDate",_dtWarrantyEndDate);
						oSql.addZNDouble("WarrantyEndMeter",_dblWarrantyEndMeter);
						oSql.addZNDouble("MostRecentActual",_dblMostRecentActual);

						_lTransactionWarrantyID = Connection.ExecuteStatement(oSql, SQLStatement.StatementType.Insert);
					}
				}
				else
				{
					if (!_bIsDirty)
					{
						return lReturn;
					}
					
					// Update parental aspect of warranty
					_lTransactionWarrantyGroupID = _oParentGroup.ID;
					
					oSql.Reset("ICTransactionWarranties");

					// A deleted warranty needs only the WHERE clause, so no column values are
					// added.
					if (!_bDeleted)
					{
						oSql.addInt("TransactionWarrantyGroupID",_lTransactionWarrantyGroupID);
						oSql.addZNInt("WarrantyCodeID",_lWarrantyCodeID);
						oSql.addInt("ItemWarrantyTypeID",_lItemWarrantyTypeID);
						oSql.addInt("WarrantyTypeID",_lWarrantyTypeID);
						oSql.addString("UserWarrantyNotice",_sUserWarrantyNotice);
						oSql.addZNInt("WarrantyMeterTypeID",_lWarrantyMeterTypeID);
						oSql.addZNDateTime("PartEndDate",_dtPartEndDate);
						oSql.addZNDouble("PartEndMeter",_dblPartEndMeter);
						oSql.addZNDateTime("LaborEndDate",_dtLaborEndDate);
						oSql.addZNDouble("LaborEndMeter",_dblLaborEndMeter);
						oSql.addZNDateTime("WarrantyEndDate",_dtWarrantyEndDate);
						oSql.addZNDouble("WarrantyEndMeter",_dblWarrantyEndMeter);
						oSql.addZNInt("ExpiringMeterReadingGroupID",_lExpiringMeterReadingGroupID);
						oSql.addZNDouble("MostRecentActual",_dblMostRecentActual);
						oSql.addBool("Active",_bActive);
						oSql.addString("UpdatorID",Common.AppUserName);
						oSql.addPreparedString("LastUpdate","GETDATE()");
					}

					Connection.BeginTrans("CoICTransactionWarranty_Save", ref bTransBegin);

					if (_bDeleted)
					{
						oSql.Where.Append("TransactionWarrantyID = [@TransactionWarrantyID]");
						oSql.Where.addInt("@TransactionWarrantyID",_lTransactionWarrantyID);

						Connection.ExecuteStatement(oSql, SQLStatement.StatementType.Delete);
						lReturn = 0;
					}
					else
					{
						// An ID of 0 means the row was never saved; the insert returns the new
						// identity, which also becomes the return value.
						if (_lTransactionWarrantyID == 0)
						{
							bIsNew = true;
						
							oSql.addString("CreatorID",Common.AppUserName);
							oSql.addPreparedString("CreateDate","GETDATE()");

							_lTransactionWarrantyID = Connection.ExecuteStatement(oSql, SQLStatement.StatementType.Insert);
						}
						else
						{
							oSql.Where.Append("TransactionWarrantyID = [@TransactionWarrantyID]");
							oSql.Where.addInt("@TransactionWarrantyID",_lTransactionWarrantyID);

							Connection.ExecuteStatement(oSql, SQLStatement.StatementType.Update);
						}
					
						lReturn = _lTransactionWarrantyID;
					}
				}
				
				Connection.CommitTrans("CoICTransactionWarranty_Save", ref bTransBegin);
				
				oSql = null;
			}
			finally 
			{ 
				// CommitTrans takes bTransBegin by ref; the flag is still set here only when the
				// commit was not reached, so the work is rolled back and a freshly assigned insert
				// ID is cleared to leave the object unsaved.
				if (bTransBegin)
				{
					// Cancel the ID that was gathered
					if (bIsNew)
					{
						_lTransactionWarrantyID = 0;
					}

					Connection.RollbackTrans("CoICTransactionWarranty_Save", bTransBegin);
				}
			}
			
			return lReturn;
		}

		public int Save(CoICTransactionWarrantyGroup.enumWarrantySaveLocation eSaveLocation, ref int lTransactionID)
		{
			int lReturn = 0;

			// Passes 0 as the detail ID, which only the report material location uses.
			return (Save(eSaveLocation, ref lTransactionID, ref lReturn));
		}

		public int Save(CoICTransactionWarrantyGroup.enumWarrantySaveLocation eSaveLocation)
		{
			int lReturn = 0;
			int lTransactionID = 0;

			// Passes 0 for both IDs; the ICTransactionWarranties location does not use them.
			return (Save(eSaveLocation, ref lTransactionID, ref lReturn));
		}

		private void SetWarrantyEndDate()
		{
			// Set the warranty end date
			if (System.DateTime.Compare(_dtPartEndDate,_dtLaborEndDate) > 0)
			{
				_dtWarrantyEndDate = _dtPartEndDate;
			}
			else
			{
				_dtWarrantyEndDate = _dtLaborEndDate;
			}
		}

		private void SetWarrantyEndMeter()
		{
			// Set the warranty end meter
			if (_dblPartEndMeter > _dblLaborEndMeter)
			{
				_dblWarrantyEndMeter = _dblPartEndMeter;
			}
			else
			{
				_dblWarrantyEndMeter = _dblLaborEndMeter;
			}
		}

		/// <summary>
		/// Records why the warranty's meter cannot be tracked and blocks Save until the record is
		/// reloaded or reinitialised. Precondition: ParentGroup must be set. Example: type 1,
		/// ItemID 0, group 12, not created by an item warranty, gives "The equipment 'Company'
		/// warranty for group '12' requires the '...' meter."
		/// </summary>
		public void InvalidMeterConfiguration(CoMTMeterType oMTMeter)
		{
			string sInvalidNote = string.Empty;

			CoMTMeterType oMeterType = oMTMeter;

			// Load the meter type when not provided
			if (oMeterType == null)
			{
				oMeterType = new CoMTMeterType();
				oMeterType.Load(_lWarrantyMeterTypeID);
			}

			// Construct the invalid notes
			if (oMeterType != null)
			{
				// Warranties created from the item warranty forms use the wording that says the
				// warranty will not be created.
				if (_bCreatedByItemWarranty)
				{
					sInvalidNote = MISCONFIG_REPORT_WARRANTY_METERMISSING_CREATE;
				}
				else
				{
					sInvalidNote = MISCONFIG_REPORT_WARRANTY_METERMISSING;
				}

				// An ItemID of 0 selects the equipment wording.
				if (_oParentGroup.ItemID == 0)
				{
					sInvalidNote = sInvalidNote.Replace(MISCONFIG_REPORT_WARRANTYTYPE1, "equipment");
				}
				else
				{
					sInvalidNote = sInvalidNote.Replace(MISCONFIG_REPORT_WARRANTYTYPE1, "materail");
				}

				sInvalidNote = sInvalidNote.Replace(MISCONFIG_REPORT_WARRANTYTYPE, WarrantyTypeDescription);
				sInvalidNote = sInvalidNote.Replace(MISCONFIG_REPORT_METER, oMeterType.Name);
				sInvalidNote = sInvalidNote.Replace(MISCONFIG_REPORT_WARRANTYGROUP, _oParentGroup.ID.ToString());
			}
			else
			{
				sInvalidNote = MISCONFIG_REPORT_WARRANTY_EXPIREBYUSAGE;
			}

			_sInvalidConfigurationNotes = sInvalidNote;
			_bWarrantyMeterTypeNotFound = true;
			_bInvalidMeterConfiguration = true;
		}

		public void InvalidMeterConfiguration()
		{
			InvalidMeterConfiguration(null);
		}

		/// <summary>
		/// Method used to find out the matching meter to link the warranty
		/// </summary>
		public bool FindRequiredMeter()
		{
			bool bReturn = false;
			CoMTMeterReading oMeterReading = null;
			bool bAsRequired = false;

			bAsRequired = false;

			// Nothing is expiring in meter, do not continue
			if (_lWarrantyMeterTypeID == 0)
			{
				bAsRequired = true;
				return bAsRequired;
			}

			// Find the meter reading
			if (_oParentGroup != null)
			{
				// Parent group has no meter reading
				if (_oParentGroup.MeterReadingGroup == null)
				{
					InvalidMeterConfiguration();
					return bAsRequired;
				}

				oMeterReading = _oParentGroup.MeterReadingGroup.GetMeterReadingByTypeID(_lWarrantyMeterTypeID);

				// Can not find the required meter reading in the parent
				if (oMeterReading == null)
				{
					bAsRequired = false;
					InvalidMeterConfiguration();
					return bAsRequired;
				}

				// Mark this meter reading as the basis for this warranty
				this.MeterReading = oMeterReading;

				// Find the required meter reading and mark it as such.
				bAsRequired = oMeterReading.MarkMetersAsRequired();

				return bAsRequired;
			}

			// Without a parent group only the note is set; the invalid flag stays off, so this
			// path does not block Save.
			bReturn = bAsRequired;
			_sInvalidConfigurationNotes = "Find required meter failed because warranty group can not be found.";

			return bReturn;
		}

		/// <summary>
		/// Method used to determine if this warranty has complete meter readings
		/// to proceed the calculation of expirations.
		/// </summary>
		/// <returns>True/False whether the warranty is valid based on the meter reading</returns>
		public bool HasMeterReading()
		{
			bool bReturn = true;

			// If the meter type id for this warranty can not be found
			// prohibit meter calculations
			if ((_lWarrantyMeterTypeID > 0 
				&& _bWarrantyMeterTypeNotFound))
			{
				bReturn = false;
			}
				// If there is no meter reading, prohibit meter calculations.
			else if (_lWarrantyMeterTypeID > 0
				&& (_oMTMeterReading == null || _oMTMeterReading.Actual < 0))
			{
				bReturn = false;
			}

			return bReturn;
		}

		/// <summary>
		/// Method used to set, update, or clear the associated meter reading
		/// </summary>
		/// <param name="lMeterTypeID">The meter type ID that is required to expire a warranty</param>
		/// <returns>True/False whether the warranty is valid based on the meter reading</returns>
		public bool UpdateMeterReading(int lMeterTypeID)
		{
			bool bReturn = false;

			// Update the meter reading and expiration based on the meter readings
			if (_lWarrantyMeterTypeID == lMeterTypeID)
			{
				// Set the most recent and highest actual readings
				_dblMostRecentActual = _oMTMeterReading.Actual;

				// Reset the expiration based on the previously saved end meter and the new meter reading
				_bPartCoverage = (_dblPartEndMeter >= _dblMostRecentActual);
				_bLaborCoverage = (_dblLaborEndMeter >= _dblMostRecentActual);
			}
			else
			{
				// Invalidate the whole transaction if the expiring meter 
				// was not found through parent group meter reading group
				bReturn = (_bWarrantyMeterTypeNotFound 
							// Invalidated when user tries to put usage coverage 
							// but there is no meter group configured
							|| (_lWarrantyMeterTypeID == 0));
			}
			
			return bReturn;
		}
	}
}
