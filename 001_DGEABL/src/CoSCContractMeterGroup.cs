/*
 * Holds one meter group of a service contract: its covered copies, credit and base rates,
 * distribution codes, overage billing cycle and dates, and the state of its overage and base rate
 * schedules, plus the meter and overage collections that belong to it. The group is filled from a
 * result row by Load or copied with Assign or Clone. Most setters mark it dirty, and dirtiness is
 * pushed up to the parent group collection. Rate schedules must be loaded through the two schedule
 * loaders before Save if their dates are to be recalculated. Save then recalculates the schedule
 * dates and, inside one transaction, deletes, updates or inserts the group row and saves the child
 * collections against the group's ID.
 */
using System;
using System.Data;
using DG.Utils;
using DG.DB;
using DG.DB.Utils;

namespace DG.EA.BL
{
	/// <summary>
	/// The ProgId attribute gives the class a fixed COM registration name.
	/// </summary>
	[System.Runtime.InteropServices.ProgId("CoSCContractMeterGroup_NET.CoSCContractMeterGroup")]
	public class CoSCContractMeterGroup:ICoSCContractOvgRateScheduler,ICoSCContractBaseRateScheduler,ICoDirtyable,ICoCollectable,IClonableObject
	{
		/// <summary>
		/// Prefix for the transaction names passed to BeginTrans, CommitTrans and RollbackTrans in
		/// Save.
		/// </summary>
		private const string ME_NAME = "CoSCContractMeterGroup";

		#region Class Data

		private int _lContractID;
		private int _lID;
		private bool _bApplyToExpiration;
		private bool _bUseOverages;
		private string _sContractMeterGroup = string.Empty;
		private string _sDescription = string.Empty;

		private int _lOverageDistID;
		private int _lOverageMethodID;
		private int _lBaseDistID;
		private string _strOverageDist = string.Empty;
		private string _strBaseDist = string.Empty;

		/// <summary>
		/// The four balance fields are linked. Load sets the transaction part to balance minus
		/// adjustment and keeps the loaded adjustment as the original. A later adjustment rebuilds
		/// the balance from those parts. For example, a balance of 1000 with an adjustment of 200
		/// gives a transaction part of 800; a new adjustment of 50 then gives a balance of 850.
		/// </summary>
		private double _dBilledCoveredCopiesBalance;
		private double _dBilledCoveredCopiesBalanceAdjustment;
		private double _dBilledCoveredCopiesBalanceAdjustmentOrig;
		private double _dBilledCoveredCopiesBalanceTransactionCalculated;
		private double _dNextCoveredCopies;
		private DateTime _dtNextCoveredCopiesDate = Basic.DateNull;
		private bool _bBillMeterGroupBaseAmount;
		private double _dBaseRatePerCopy;
		/// <summary>
		/// Defaults to two digits until Load or Assign overwrites it.
		/// </summary>
		private int _iRoundBaseAmountDigits=2;
		/// <summary>
		/// Only Load and Assign put a real value here, because the public setter always writes
		/// zero.
		/// </summary>
		private currency _cUnearnedBalance=0;
		private string _strOverageRate = string.Empty;

		private double _dblCoveredCopies;
		private DG.Utils.Consts.enmCoveredCopiesPer _eCoveredCopiesPer;
		private double _dblCreditRate;

		private int _lInitialMeterCount;

		private bool _bRecalcOvgScheduleDates;
		private bool _bOvgRateScheduleIsRenewalType=false;
		private DateTime _dtOvgRateScheduleStartDate = Basic.DateNull;
		private int _iOvgRateScheduleStartDateType;
		private DateTime _dtNextOvgIncreaseDate = Basic.DateNull;
		private int _lNextOvgScheduleDetailID;
		private bool _bRateUpdated;
		/// <summary>
		/// Holds the cached answer of BilledOrAccrued. The field below records that the database
		/// has already been asked, so the lookup runs only once per instance.
		/// </summary>
		private bool _bBilledOrAccrued;
		private bool _bBilledOrAccruedSet;

		private bool _bRecalcBaseScheduleDates;
		private bool _bBaseRateScheduleIsRenewalType = false;
		private DateTime _dtBaseRateScheduleStartDate = Basic.DateNull;
		private int _iBaseRateScheduleStartDateType;
		private DateTime _dtNextBaseIncreaseDate = Basic.DateNull;
		private int _lNextBaseScheduleDetailID;
		private bool _bBaseRateUpdated;

		/// <summary>
		/// Starts as Basic.IDNull. OverageBillingCycle loads a cycle only when this value is above
		/// zero.
		/// </summary>
		private int _lOverageBillingCycleID = Basic.IDNull;
		/// <summary>
		/// Cycle object cached by OverageBillingCycle. It is reloaded whenever its ID no longer
		/// matches OverageBillingCycleID.
		/// </summary>
		private CoSCBillingCycle _oOverageCycle;
		private DateTime _dtOverageBilledThruDate = Basic.DateNull;
		private DateTime _dtOverageNextBillingDate = Basic.DateNull;
		private DateTime _dtOverageLastBillingDate = Basic.DateNull;
		private DateTime _dtOverageBilledThruDateInitial = Basic.DateNull;
		
		private bool _bDeleted;
		private CoSCContractMeterGroupMeters _colMeters;
		private CoSCContractMeterGroupOverages _colOverages;
		private CoSCContractDetails _oContractDetails;
		private bool _bIsDirty;
		private CoSCContractMeterGroups _oParent;
		private CoSCContractRateSchedules _oContractOvgSchedule;
		private CoSCContractRateSchedules _oContractBaseSchedule;
		/// <summary>
		/// Only Assign sets this; Load leaves it untouched.
		/// </summary>
		private bool _bCurrentLoaded;
		public int AccumCopies { get; set; } 

		#region Use Overages
		public int CustomBaseDistributionCodeID { get; set; }
		public int CustomOverageDistributionCodeID { get; set; }
		private bool _bIsCustomDistributionForBase = false;
		private bool _bIsCustomDistributionForOverage = false;
		#endregion //Use Overages
		#region Use Minimum
		private bool _bApplyToMinimumBilling = false;
		public CoSCContractOverageMinimumMeterGroups ContractOverageMinimumMeterGroup { get; set; }
		public CoSCContractOverageMinimumDetails ContractOverageMinimumDetails { get; set; }
		#endregion Use Minimum

		#endregion

		#region Properties
    #region Time of Day Rate Schedules

		public CoSCContractRateSchedules ContractOvgSchedule
		{
			get
			{
				return _oContractOvgSchedule;
			}
		}

		/// <summary>
		/// Setting this always marks the group dirty, even when the value is the same. Save reads
		/// it to decide whether schedule dates get recalculated.
		/// </summary>
		public bool RecalcOvgScheduleDates
		{
			get
			{
				return _bRecalcOvgScheduleDates;
			}
			set
			{
				_bRecalcOvgScheduleDates = value;
				this.IsDirty = true;
			}
		}

		/// <summary>
		/// Unlike most setters, this one does not mark the group dirty; Load assigns it through
		/// this property.
		/// </summary>
		public bool OvgRateScheduleIsRenewalType
		{
			get
			{
				return _bOvgRateScheduleIsRenewalType;
			}
			set
			{
				_bOvgRateScheduleIsRenewalType = value;
			}
		}

		/// <summary>
		/// Marks the group dirty only when the ID actually changes. The cached cycle object is left
		/// alone here and is swapped on the next read of OverageBillingCycle.
		/// </summary>
		public int OverageBillingCycleID
		{
			get
			{
				return (_lOverageBillingCycleID);
			}
			set
			{
				if (value!=_lOverageBillingCycleID)
				{
					_lOverageBillingCycleID = value;
					this.IsDirty = true;
				}
			}
		}

		/// <summary>
		/// Lazily loads the cycle for OverageBillingCycleID and caches it. If the cached cycle
		/// belongs to a different ID, a fresh one is loaded. When the ID is zero or below, the
		/// result is null in both inner branches, and any cached cycle is kept but not returned.
		/// </summary>
		public CoSCBillingCycle OverageBillingCycle
		{
			get
			{
				CoSCBillingCycle oCycle = null;
				if (this.OverageBillingCycleID > 0)
				{
					if (_oOverageCycle == null)
					{
						_oOverageCycle = new CoSCBillingCycle();
						_oOverageCycle.Load(this.OverageBillingCycleID);
					}
					else
					{
						if (_oOverageCycle.ID != this.OverageBillingCycleID)
						{
							_oOverageCycle = null;  //dereference just in case something is holding a reference
							_oOverageCycle = new CoSCBillingCycle();
							_oOverageCycle.Load(this.OverageBillingCycleID);
						}
					}
					oCycle = _oOverageCycle;
				}
				else
				{
					if (_oOverageCycle != null)
					{
						oCycle = null;
					}
				}
				return oCycle;
			}
		}

		/// <summary>
		/// This date is stored without marking the group dirty.
		/// </summary>
		public DateTime OverageBilledThruDate
		{
			get
			{
				return _dtOverageBilledThruDate;
			}
			set
			{
				_dtOverageBilledThruDate = value;
			}
		}

		public DateTime OverageNextBillingDate
		{
			get
			{
				return (_dtOverageNextBillingDate);
			}
			set
			{
				_dtOverageNextBillingDate = value;
			}
		}

		/// <summary>
		/// Unlike the next billing date, changing the last billing date marks the group dirty.
		/// </summary>
		public DateTime OverageLastBillingDate
		{
			get
			{
				return (_dtOverageLastBillingDate);
			}
			set
			{
				if (value!=_dtOverageLastBillingDate)
				{
					_dtOverageLastBillingDate = value;
					this.IsDirty = true;
				}
			}
		}

		public DateTime OverageBilledThruDateInitial
		{
			get
			{
				return (_dtOverageBilledThruDateInitial);
			}
			set
			{
				_dtOverageBilledThruDateInitial = value;
			}
		}

		public int OvgRateScheduleStartDateType
		{
			get
			{
				return _iOvgRateScheduleStartDateType;
			}
			set
			{
				_iOvgRateScheduleStartDateType = value;
			}
		}

		public DateTime OvgRateScheduleStartDate
		{
			get
			{
				return _dtOvgRateScheduleStartDate;
			}
			set
			{
				_dtOvgRateScheduleStartDate = value;
			}
		}

		public DateTime NextOvgIncreaseDate
		{
			get
			{
				return _dtNextOvgIncreaseDate;
			}
			set
			{
				_dtNextOvgIncreaseDate = value;
			}
		}

		public int NextOvgScheduleDetailID
		{
			get
			{
				return _lNextOvgScheduleDetailID;
			}
			set
			{
				_lNextOvgScheduleDetailID = value;
			}
		}

		public bool RateUpdated
		{
			get
			{
				return _bRateUpdated;
			}
			set
			{
				_bRateUpdated = value;
			}
		}

		public CoSCContractRateSchedules ContractBaseSchedule
		{
			get
			{
				return _oContractBaseSchedule;
			}
		}

		public bool RecalcBaseScheduleDates
		{
			get
			{
				return _bRecalcBaseScheduleDates;
			}
			set
			{
				_bRecalcBaseScheduleDates = value;
				this.IsDirty = true;
			}
		}

		/// <summary>
		/// Asks the database once whether any billing meter group row, or failing that any accrual
		/// meter group row, references this group's ID. The answer is then cached for the life of
		/// the instance, so a later change of ID is not reflected. A group whose ID is Basic.IDNull
		/// skips the queries and reports false.
		/// </summary>
		public bool BilledOrAccrued
		{
			get
			{
				if (!_bBilledOrAccruedSet)
				{
					_bBilledOrAccruedSet = true;
					if (ID != Basic.IDNull)
					{
						if (Connection.GetSingleDBValueNZInt("BillingMeterGroupID", "SCBillingMeterGroups", "ContractMeterGroupID = " + ID.ToString()) != Basic.IDNull)
						{
							_bBilledOrAccrued = true;
							return true;
						}
						if (Connection.GetSingleDBValueNZInt("AccrualMeterGroupID", "SCAccrualMeterGroups", "ContractMeterGroupID = " + ID.ToString()) != Basic.IDNull)
						{
							_bBilledOrAccrued = true;
							return true;
						}
					}
				}
				return _bBilledOrAccrued;
			}
		}

		public bool BaseRateScheduleIsRenewalType
		{
			get
			{
				return _bBaseRateScheduleIsRenewalType;
			}
			set
			{
				_bBaseRateScheduleIsRenewalType = value;
			}
		}

		public int BaseRateScheduleStartDateType
		{
			get
			{
				return _iBaseRateScheduleStartDateType;
			}
			set
			{
				_iBaseRateScheduleStartDateType = value;
			}
		}

		public DateTime BaseRateScheduleStartDate
		{
			get
			{
				return _dtBaseRateScheduleStartDate;
			}
			set
			{
				_dtBaseRateScheduleStartDate = value;
			}
		}

		public DateTime NextBaseIncreaseDate
		{
			get
			{
				return _dtNextBaseIncreaseDate;
			}
			set
			{
				_dtNextBaseIncreaseDate = value;
			}
		}

		public int NextBaseScheduleDetailID
		{
			get
			{
				return _lNextBaseScheduleDetailID;
			}
			set
			{
				_lNextBaseScheduleDetailID = value;
			}
		}

		public bool BaseRateUpdated
		{
			get
			{
				return _bBaseRateUpdated;
			}
			set
			{
				_bBaseRateUpdated = value;
			}
		}

		#endregion //Time of Day Rate Schedules
		public CoSCContractMeterGroups Parent
		{
			get
			{
				return _oParent;
			}
			set
			{
				_oParent = value;
			}
		}

		public CoSCContractDetails ContractDetails
		{
			get
			{
				return _oContractDetails;
			}
			set
			{
				_oContractDetails = value;
			}
		}

		/// <summary>
		/// Setting true also calls SetIsDirty(true) on the parent collection when there is one.
		/// Setting false clears only this object and leaves the parent flag as it was.
		/// </summary>
		public bool IsDirty
		{
			get
			{
				return _bIsDirty;
			}
			set
			{
				_bIsDirty = value;
				if (_oParent != null & value == true)
				{
					_oParent.SetIsDirty(true);
				}
			}
		}

		public bool CurrentLoaded
		{
			get
			{
				return _bCurrentLoaded;
			}
		}

		/// <summary>
		/// Created on first access, so this property never returns null. Methods that use the
		/// _colMeters field directly instead rely on it having been created here or by Assign.
		/// </summary>
		public CoSCContractMeterGroupMeters Meters
		{
			get
			{
				if (_colMeters == null)
				{
					_colMeters = new CoSCContractMeterGroupMeters();
				}
				return _colMeters;
			}
		}

		/// <summary>
		/// Created on first access. Clear and Save use the _colOverages field directly.
		/// </summary>
		public CoSCContractMeterGroupOverages Overages
		{
			get
			{
				if (_colOverages == null)
				{
					_colOverages = new CoSCContractMeterGroupOverages();
				}
				return _colOverages;
			}
		}

		/// <summary>
		/// Marks the group dirty only on a real change. Setting true also calls DeleteAll on both
		/// child collections. The rows are removed from the database only when Save runs, and
		/// setting false does not restore the children.
		/// </summary>
		public bool Deleted
		{
			get
			{
				return _bDeleted;
			}
			set
			{
				if (value != _bDeleted)
				{
					this.IsDirty = true;
				}
				_bDeleted = value;
				if (value == true)
				{
					this.Meters.DeleteAll();
					this.Overages.DeleteAll();
				}
			}
		}

		public string ContractMeterGroup
		{
			get
			{
				return _sContractMeterGroup;
			}
			set
			{
				if (value != _sContractMeterGroup)
				{
					this.IsDirty = true;
				}
				_sContractMeterGroup = value;
			}
		}

		public string Description
		{
			get
			{
				return _sDescription;
			}
			set
			{
				if (value != _sDescription)
				{
					this.IsDirty = true;
				}
				_sDescription = value;
			}
		}

		public bool ApplyToExpiration
		{
			get
			{
				return _bApplyToExpiration;
			}
			set
			{
				if (value != _bApplyToExpiration)
				{
					this.IsDirty = true;
				}
				_bApplyToExpiration = value;
			}
		}

		public double CoveredCopies
		{
			get
			{
				return _dblCoveredCopies;
			}
			set
			{
				if (value != _dblCoveredCopies)
				{
					this.IsDirty = true;
				}
				_dblCoveredCopies = value;
			}
		}

		public double CreditRate
		{
			get
			{
				return _dblCreditRate;
			}
			set
			{
				if (value != _dblCreditRate)
				{
					this.IsDirty = true;
				}
				_dblCreditRate = value;
			}
		}

		/// <summary>
		/// Both the dirty flag and the stored value change only when the new ID differs.
		/// </summary>
		public int OverageMethodID
		{
			get
			{
				return _lOverageMethodID;
			}
			set
			{
				if (value != _lOverageMethodID)
				{
					this.IsDirty = true;
					_lOverageMethodID = value;
				}
			}
		}

		/// <summary>
		/// On a change, refreshes the cached overage type text with a database lookup for positive
		/// IDs and clears it for zero or negative IDs. An unchanged ID keeps the text that Load
		/// read from the row.
		/// </summary>
		public int OverageDistID
		{
			get
			{
				return _lOverageDistID;
			}
			set
			{
				if (value != _lOverageDistID)
				{
					this.IsDirty = true;
					if (value > 0)
					{
						_strOverageDist = Connection.GetSingleDBValueString("ContractOverageType", "SCContractOverageTypes", "ContractOverageTypeID = " + value.ToString());
					}
					else
					{
						_strOverageDist = "";
					}
				}
				_lOverageDistID = value;
			}
		}

		/// <summary>
		/// Works the same way as OverageDistID, but reads the base distribution code text for the
		/// ID.
		/// </summary>
		public int BaseDistID
		{
			get
			{
				return _lBaseDistID;
			}
			set
			{
				if (value != _lBaseDistID)
				{
					this.IsDirty = true;
					if (value > 0)
					{
						_strBaseDist = Connection.GetSingleDBValueString("BaseDistributionCode", "SCContractBaseDistCodes", "BaseDistributionCodeID = " + value.ToString());
					}
					else
					{
						_strBaseDist = "";
					}
				}
				_lBaseDistID = value;
			}
		}

		/// <summary>
		/// Read-only text kept in step with OverageDistID by its setter, Load and Assign.
		/// </summary>
		public string OverageDist
		{
			get
			{
				return _strOverageDist;
			}
		}

		public string BaseDist
		{
			get
			{
				return _strBaseDist;
			}
		}

		public double BilledCoveredCopiesBalance
		{
			get
			{
				return _dBilledCoveredCopiesBalance;
			}
			set
			{
				if (value != _dBilledCoveredCopiesBalance)
				{
					this.IsDirty = true;
				}
				_dBilledCoveredCopiesBalance = value;
			}
		}

		/// <summary>
		/// Read-only. It changes only through Load, Assign or
		/// DistributeBilledCoveredCopiesBalanceAdjustment.
		/// </summary>
		public double BilledCoveredCopiesBalanceAdjustment
		{
			get
			{
				return _dBilledCoveredCopiesBalanceAdjustment;
			}
		}

		/// <summary>
		/// The adjustment as it was loaded. Update compares the current adjustment with it to
		/// report whether the adjustment changed.
		/// </summary>
		public double BilledCoveredCopiesBalanceAdjustmentOrig
		{
			get
			{
				return _dBilledCoveredCopiesBalanceAdjustmentOrig;
			}
		}

		/// <summary>
		/// Balance minus adjustment, as computed by Load.
		/// </summary>
		public double BilledCoveredCopiesBalanceTransactionCalculated
		{
			get
			{
				return _dBilledCoveredCopiesBalanceTransactionCalculated;
			}
		}

		public double NextCoveredCopies
		{
			get
			{
				return _dNextCoveredCopies;
			}
			set
			{
				if (value != _dNextCoveredCopies)
				{
					this.IsDirty = true;
				}
				_dNextCoveredCopies = value;
			}
		}

		public DateTime NextCoveredCopiesDate
		{
			get
			{
				return _dtNextCoveredCopiesDate;
			}
			set
			{
				if (value != _dtNextCoveredCopiesDate)
				{
					this.IsDirty = true;
				}
				_dtNextCoveredCopiesDate = value;
			}
		}

		public DG.Utils.Consts.enmCoveredCopiesPer CoveredCopiesPer
		{
			get
			{
				return _eCoveredCopiesPer;
			}
			set
			{
				if (value != _eCoveredCopiesPer)
				{
					this.IsDirty = true;
				}
				_eCoveredCopiesPer = value;
			}
		}

		public bool BillMeterGroupBaseAmount
		{
			get
			{
				return _bBillMeterGroupBaseAmount;
			}
			set
			{
				if (value != _bBillMeterGroupBaseAmount)
				{
					this.IsDirty = true;
				}
				_bBillMeterGroupBaseAmount = value;
			}
		}

		public double BaseRatePerCopy
		{
			get
			{
				return _dBaseRatePerCopy;
			}
			set
			{
				if (value != _dBaseRatePerCopy)
				{
					this.IsDirty = true;
				}
				_dBaseRatePerCopy = value;
			}
		}

		public int RoundBaseAmountDigits
		{
			get
			{
				return _iRoundBaseAmountDigits;

			}
			set
			{
				if (value != _iRoundBaseAmountDigits)
				{
					this.IsDirty = true;
				}
				_iRoundBaseAmountDigits = value;
			}
		}

		/// <summary>
		/// Whatever value is assigned, the setter resets the balance to zero.
		/// </summary>
		public currency UnearnedBalance
		{
			get
			{
				return _cUnearnedBalance;
			}
			set
			{
				_cUnearnedBalance = 0; //toggle off
			}
		}

		public bool UseOverages
		{
			get
			{
				return _bUseOverages;
			}
			set
			{
				if (value != _bUseOverages)
				{
					this.IsDirty = true;
				}
				_bUseOverages = value;
			}
		}

		public int ContractID
		{
			get
			{
				return _lContractID;
			}
			set
			{
				if (value != _lContractID)
				{
					this.IsDirty = true;
				}
				_lContractID = value;
			}
		}

		public int ID
		{
			get
			{
				return _lID;
			}
			set
			{
				if (value != _lID)
				{
					this.IsDirty = true;
				}
				_lID = value;
			}
		}

		/// <summary>
		/// Marks the group dirty only when an existing non-empty rate is replaced. The first
		/// assignment over an empty value stores the rate silently.
		/// </summary>
		public string OverageRate
		{
			get
			{
				return _strOverageRate;
			}
			set
			{
				if (value != _strOverageRate && _strOverageRate != "")
				{
					IsDirty = true;
				}
				_strOverageRate = value;
			}
		}
		public bool ApplyToMinimumBilling
		{
			get
			{
				return this._bApplyToMinimumBilling;
			}
			set
			{
				if (value != this._bApplyToMinimumBilling)
				{
					this.IsDirty = true;
				}
				this._bApplyToMinimumBilling = value;
			}
		}
		public bool IsCustomDistributionForBase
		{
			get
			{
				return this._bIsCustomDistributionForBase;
			}
			set
			{
				if (value != this._bIsCustomDistributionForBase)
				{
					this.IsDirty = true;
				}
				this._bIsCustomDistributionForBase = value;
			}
		}
		public bool IsCustomDistributionForOverage
		{
			get
			{
				return this._bIsCustomDistributionForOverage;
			}
			set
			{
				if (value != this._bIsCustomDistributionForOverage)
				{
					this.IsDirty = true;
				}
				this._bIsCustomDistributionForOverage = value;
			}
		}
		#endregion

		#region Public methods

		#region Base Rate Schedules-methods
		/// <summary>
		/// Creates and loads the overage schedule only on the first call. Later calls, even with
		/// another cutoff date or flags, keep the schedule already loaded. ContractID and ID should
		/// be set first because both are passed to the loader, together with this group as owner.
		/// </summary>
		public void ContractOvgSchedule_Load(DateTime dtCutoffDate, bool bRenewal, bool bLoadAll)
		{
			if (_oContractOvgSchedule == null)
			{
				_oContractOvgSchedule = new CoSCContractRateSchedules();
				_oContractOvgSchedule.Load(_lContractID, dtCutoffDate, (int)Consts.enmContractRelatedTo.rateOvgMeterGroup, this, _lID, 0, bRenewal, bLoadAll);
			}
		}
		/// <summary>
		/// Overload that loads a non-renewal schedule.
		/// </summary>
		public void ContractOvgSchedule_Load(DateTime dtCutoffDate, bool bLoadAll)
		{
			this.ContractOvgSchedule_Load(dtCutoffDate, false, bLoadAll);
		}
		/// <summary>
		/// Overload that loads a non-renewal schedule and passes false for bLoadAll.
		/// </summary>
		public void ContractOvgSchedule_Load(DateTime dtCutoffDate)
		{
			this.ContractOvgSchedule_Load(dtCutoffDate, false, false);
		}

		/// <summary>
		/// Same single-load rule as the overage loader, but for the base rate schedule.
		/// </summary>
		public void ContractBaseSchedule_Load(DateTime dtCutoffDate, bool bRenewal, bool bLoadAll)
		{
			if (_oContractBaseSchedule == null)
			{
				_oContractBaseSchedule = new CoSCContractRateSchedules();
				_oContractBaseSchedule.Load(_lContractID, dtCutoffDate, (int)Consts.enmContractRelatedTo.rateBaseMeterGroup, this, _lID, 0, bRenewal, bLoadAll);
			}
		}
		public void ContractBaseSchedule_Load(DateTime dtCutoffDate, bool bLoadAll)
		{
			this.ContractBaseSchedule_Load(dtCutoffDate, false, bLoadAll);
		}
		public void ContractBaseSchedule_Load(DateTime dtCutoffDate)
		{
			this.ContractBaseSchedule_Load(dtCutoffDate, false, false);
		}
		#endregion //Base Rate Schedules-methods

		/// <summary>
		/// Checks to see if the passed in parameter's ContractID, ID and ContractMeterGroup
		/// are equal to this instance's values.
		/// <para>This checks the ContractID, ID, and ContractMeterGroup.</para>
		/// <para><seealso cref="CoSCContractMeterGroup"/></para>
		/// </summary>
		/// <param name='oRVal'><see cref="CoSCContractMeterGroup"/>Object to compare against this one.</param>
		/// <returns>Boolean value indicating completely equal or not.</returns>
		public bool Equal(CoSCContractMeterGroup oRVal)
		{
			bool bRet=false;
			// String equality here is case-sensitive. A null argument throws when its properties
			// are read.
			if (oRVal.ContractID == this.ContractID && oRVal.ID == this.ID && oRVal.ContractMeterGroup == this.ContractMeterGroup)
			{
				bRet = true;
			}
			return bRet;
		}

		/// <summary>
		/// Assigns all of the properties of the passed in parameter to this object.
		/// <para><seealso cref="CoSCContractMeterGroup"/></para>
		/// </summary>
		/// <param name='oRVal'><see cref="CoSCContractMeterGroup"/>Object to assign values from.</param>
		/// <returns>Nothing.</returns>
		public void Assign(CoSCContractMeterGroup oRVal)
		{
			// Fields are written directly rather than through the setters, so the copy triggers no
			// dirty propagation and no distribution text lookups.
			_bApplyToExpiration = oRVal.ApplyToExpiration;
			_lContractID = oRVal.ContractID;
			_sContractMeterGroup = oRVal.ContractMeterGroup;
			_dblCoveredCopies = oRVal.CoveredCopies;
			_dblCreditRate = oRVal.CreditRate;
			_sDescription = oRVal.Description;
			_lID = oRVal.ID;
			// Fresh collections are created so that the copy does not hold the source's collection
			// objects; their contents come from each collection's Assign.
			_colMeters = new CoSCContractMeterGroupMeters();
			Meters.Assign(oRVal.Meters);
			_bCurrentLoaded = oRVal.CurrentLoaded;
			_colOverages = new CoSCContractMeterGroupOverages();
			Overages.Assign(oRVal.Overages);
			_strOverageRate = oRVal.OverageRate;
			_lOverageDistID = oRVal.OverageDistID;
			_lBaseDistID = oRVal.BaseDistID;
			_dBilledCoveredCopiesBalance = oRVal.BilledCoveredCopiesBalance;
			_dBilledCoveredCopiesBalanceAdjustment = oRVal.BilledCoveredCopiesBalanceAdjustment;
			_dBilledCoveredCopiesBalanceAdjustmentOrig = oRVal._dBilledCoveredCopiesBalanceAdjustmentOrig;
			_dBilledCoveredCopiesBalanceTransactionCalculated = oRVal._dBilledCoveredCopiesBalanceTransactionCalculated;
			_dNextCoveredCopies = oRVal.NextCoveredCopies;
			_dtNextCoveredCopiesDate = oRVal.NextCoveredCopiesDate;
			_eCoveredCopiesPer = oRVal.CoveredCopiesPer;
			_bBillMeterGroupBaseAmount = oRVal.BillMeterGroupBaseAmount;
			_dBaseRatePerCopy = oRVal.BaseRatePerCopy;
			_iRoundBaseAmountDigits = oRVal.RoundBaseAmountDigits;
			_cUnearnedBalance = oRVal.UnearnedBalance;
			_lOverageMethodID = oRVal.OverageMethodID;
			_strOverageDist = oRVal.OverageDist;
			_strBaseDist = oRVal.BaseDist;
			_bUseOverages = oRVal.UseOverages;
			//TOD Rate Schedules
			_oParent = oRVal.Parent;
			_oContractDetails = oRVal.ContractDetails;
			_oContractOvgSchedule = oRVal.ContractOvgSchedule;
			_bOvgRateScheduleIsRenewalType = oRVal.OvgRateScheduleIsRenewalType;
			_bRecalcOvgScheduleDates = oRVal.RecalcOvgScheduleDates;
			_iOvgRateScheduleStartDateType = oRVal.OvgRateScheduleStartDateType;
			_dtOvgRateScheduleStartDate = oRVal.OvgRateScheduleStartDate;
			_dtNextOvgIncreaseDate = oRVal.NextOvgIncreaseDate;
			_lNextOvgScheduleDetailID = oRVal.NextOvgScheduleDetailID;
			_bRateUpdated = oRVal.RateUpdated;
			_oContractBaseSchedule = oRVal.ContractBaseSchedule;
			_bBaseRateScheduleIsRenewalType = oRVal.BaseRateScheduleIsRenewalType;
			_bRecalcBaseScheduleDates = oRVal.RecalcBaseScheduleDates;
			_iBaseRateScheduleStartDateType = oRVal.BaseRateScheduleStartDateType;
			_dtBaseRateScheduleStartDate = oRVal.BaseRateScheduleStartDate;
			_dtNextBaseIncreaseDate = oRVal.NextBaseIncreaseDate;
			_lNextBaseScheduleDetailID = oRVal.NextBaseScheduleDetailID;
			_bBaseRateUpdated = oRVal.BaseRateUpdated;
			_dtOverageNextBillingDate = oRVal._dtOverageNextBillingDate;
			_dtOverageLastBillingDate = oRVal._dtOverageLastBillingDate;
			_lOverageBillingCycleID = oRVal._lOverageBillingCycleID;
			_bApplyToMinimumBilling = oRVal.ApplyToMinimumBilling;
			_bIsCustomDistributionForBase = oRVal.IsCustomDistributionForBase;
			_bIsCustomDistributionForOverage = oRVal.IsCustomDistributionForOverage;
			// Custom distribution IDs are taken from the source's distribution IDs, and only when
			// the matching custom flag is set.
			if(_bIsCustomDistributionForBase)
            {
				this.CustomBaseDistributionCodeID = oRVal.BaseDistID;
            }
			if (_bIsCustomDistributionForOverage)
			{
				this.CustomOverageDistributionCodeID = oRVal.OverageDistID;
			}
			// The null-conditional operator leaves these null when the source has none; otherwise
			// each is cloned.
			this.ContractOverageMinimumDetails = oRVal.ContractOverageMinimumDetails?.Clone();
			this.ContractOverageMinimumMeterGroup = oRVal.ContractOverageMinimumMeterGroup?.Clone();
			//end TOD Rate Schedules
			_bIsDirty = oRVal.IsDirty;
			//rest of Meters and Overages is assigned above
		}

		/// <summary>
		/// Makes a copy of this instance.
		/// <para><seealso cref="CoSCContractMeterGroup"/></para>
		/// </summary>
		/// <returns><see cref="CoSCContractMeterGroup"/>Copy of this instance.</returns>
		public object Clone()
		{
			// The new instance gets every value through Assign, so it shares the parent and the
			// schedules with this one.
			CoSCContractMeterGroup oRVal = new CoSCContractMeterGroup();

			oRVal.Assign(this);
			return oRVal;
		}

		public bool DistributeBilledCoveredCopiesBalanceAdjustment(DateTime dContractStartDate, DateTime dContractExpDateEx, DateTime dOverageLastBillingDate, DateTime dOverageNextBillingDate, double dblNewAdjustmentAmount)
		{
			// The meter collection decides whether the new adjustment can be spread over the
			// period. Only on success is the adjustment stored and the balance rebuilt as the
			// transaction part plus the new adjustment. On failure nothing changes and false is
			// returned.
			if (_colMeters.DistributeBilledCoveredCopiesBalanceAdjustment(dContractStartDate, dContractExpDateEx, dOverageLastBillingDate, dOverageNextBillingDate, dblNewAdjustmentAmount))
			{
				_dBilledCoveredCopiesBalanceAdjustment = dblNewAdjustmentAmount;
				_dBilledCoveredCopiesBalance = _dBilledCoveredCopiesBalanceTransactionCalculated + _dBilledCoveredCopiesBalanceAdjustment;
				this.IsDirty = true;
				return true;
			}
			else
			{
				return false;
			}
		}

		public void Clear()
		{
			// Uses the fields directly, so both collections must already exist.
			_colMeters.Clear();
			_colOverages.Clear();
		}

		public void Load(Results rs)
		{
			// Child meters and overages are not read here, and the dirty flag is not reset.
			_lID = rs.FieldValueInt("ContractMeterGroupID");
			_lContractID = rs.FieldValueInt("ContractID");
			_sContractMeterGroup = rs.FieldValueString("ContractMeterGroup");
			_sDescription = rs.FieldValueString("Description");
			_bApplyToExpiration = rs.NZFieldValueBool("ApplyToExpiration");
			_lOverageDistID = rs.NZFieldValueInt("OverageTypeID");
			_lBaseDistID = rs.NZFieldValueInt("BaseDistributionCodeID");
			_dBilledCoveredCopiesBalance = rs.FieldValueDouble("BilledCoveredCopiesBalance");
			_dBilledCoveredCopiesBalanceAdjustment = rs.FieldValueDouble("BilledCoveredCopiesBalanceAdjustment");
			// Keeping the loaded adjustment lets Update tell the stored procedure whether the
			// adjustment was changed.
			_dBilledCoveredCopiesBalanceAdjustmentOrig = _dBilledCoveredCopiesBalanceAdjustment;
			// Example: a balance of 1200 with an adjustment of -100 gives a transaction part of
			// 1300.
			_dBilledCoveredCopiesBalanceTransactionCalculated = _dBilledCoveredCopiesBalance - _dBilledCoveredCopiesBalanceAdjustment;
			_dNextCoveredCopies = rs.NZFieldValueDouble("NextCoveredCopies");
			_dtNextCoveredCopiesDate = rs.NZFieldValueDateTime("NextCoveredCopiesDate");
			_eCoveredCopiesPer = (DG.Utils.Consts.enmCoveredCopiesPer)rs.FieldValueInt("CoveredCopiesPer");
			_bBillMeterGroupBaseAmount = rs.FieldValueBool("BillMeterGroupBaseAmount");
			_dBaseRatePerCopy = rs.FieldValueDouble("BaseRatePerCopy");
			_iRoundBaseAmountDigits = rs.FieldValueInt("RoundBaseAmountDigits");
			_cUnearnedBalance = rs.FieldValueCurrency("UnearnedBalance");
			_lOverageMethodID = rs.FieldValueInt("OverageMethodID");
			_strOverageDist = rs.NZFieldValueString("ContractOverageType");
			_strBaseDist = rs.NZFieldValueString("BaseDistributionCode");
			_bUseOverages = rs.NZFieldValueBool("UseOverages");
            //TOD Rate Schedules stuff
			OvgRateScheduleIsRenewalType = rs.NZFieldValueBool("OvgRateScheduleIsRenewalType");
			OvgRateScheduleStartDate = rs.NZFieldValueDateTime("OvgRateScheduleStartDate");
			OvgRateScheduleStartDateType = rs.NZFieldValueInt("OvgRateScheduleStartDateType");
			NextOvgIncreaseDate = rs.NZFieldValueDateTime("NextOvgIncreaseDate");
			NextOvgScheduleDetailID = rs.NZFieldValueInt("NextOvgScheduleDetailID");
			BaseRateScheduleIsRenewalType = rs.NZFieldValueBool("BaseRateScheduleIsRenewalType");
			BaseRateScheduleStartDate = rs.NZFieldValueDateTime("BaseRateScheduleStartDate");
			BaseRateScheduleStartDateType = rs.NZFieldValueInt("BaseRateScheduleStartDateType");
			NextBaseIncreaseDate = rs.NZFieldValueDateTime("NextBaseIncreaseDate");
			NextBaseScheduleDetailID = rs.NZFieldValueInt("NextBaseScheduleDetailID");

			_dblCoveredCopies = rs.NZFieldValueDouble("CoveredCopies");
			_dblCreditRate = rs.NZFieldValueDouble("CreditRate");

			// The meter count stored on the row, kept apart from the live collection count that
			// Insert and Update send.
			_lInitialMeterCount = rs.FieldValueInt("MeterCount");

			_lOverageBillingCycleID = rs.NZFieldValueInt("OverageBillingCycleID");
			_dtOverageLastBillingDate = rs.NZFieldValueDateTime("OverageLastBillingDate");
			_dtOverageNextBillingDate = rs.NZFieldValueDateTime("OverageNextBillingDate");
			_dtOverageBilledThruDate = rs.NZFieldValueDateTime("OverageBilledThruDate");
			_dtOverageBilledThruDateInitial = rs.NZFieldValueDateTime("OverageBilledThruDateInitial");
			_bApplyToMinimumBilling = rs.NZFieldValueBool("ApplyToMinimumBilling");
			_bIsCustomDistributionForBase = rs.NZFieldValueBool("IsCustomDistributionCodeForBase");
			_bIsCustomDistributionForOverage = rs.NZFieldValueBool("IsCustomDistributionCodeForOverage");
			// The custom IDs are read from the same columns as the base and overage distribution
			// IDs.
			if (_bIsCustomDistributionForBase)
			{
				this.CustomBaseDistributionCodeID = rs.NZFieldValueInt("BaseDistributionCodeID");
			}
			if (_bIsCustomDistributionForOverage)
			{
				this.CustomOverageDistributionCodeID = rs.NZFieldValueInt("OverageTypeID");
			}
		}

		public void CheckForEmpty()
		{
			// When no counted meters remain, setting Deleted flags the group and also empties both
			// child collections.
			if (_colMeters.RealCount == 0)
			{
				this.Deleted = true;
			}
		}

		public void Save(DateTime dContractStartDate, DateTime dLastBillingDate, DateTime dExpirationDate, int lCycleID, int lRenewalCycleID,
			DateTime dOverageBillingStartDate, DateTime dBaseBillingStartDate, bool bIsRenewal)
		{
			// Set by BeginTrans. The finally block uses it to decide on a rollback.
			bool bStartedTrans = false;

			try
			{
				//rate schedule stuff
				DateTime dtTempDate = Basic.DateNull;
				int lTempID = 0;
				DateTime dtBillingStart = Basic.DateNull;

				// Nothing is recalculated or written unless the group is dirty.
				if (this.IsDirty)
				{
					// This runs first so that a group left without meters is marked deleted and
					// skips the schedule work below.
					CheckForEmpty();
					if (_oContractOvgSchedule != null && !this.Deleted)
					{
						if (this.RecalcOvgScheduleDates) 
						{ 
							// A renewal-type schedule can be recalculated only with a renewal
							// cycle and an expiration date; without them every entry is deleted.
							if (this.OvgRateScheduleIsRenewalType)
							{
								if (lRenewalCycleID > 0 && !Basic.IsDateNull(dExpirationDate))
								{
									_oContractOvgSchedule.RecalcDates(dContractStartDate, dLastBillingDate, this.OvgRateScheduleStartDateType, dExpirationDate, lCycleID, lRenewalCycleID);
								}
								else
								{
									_oContractOvgSchedule.DeleteAll();
								}
							}
							else
							{
								// A non-renewal schedule needs a billing cycle, a last billing
								// date and a positive start date type. If the overage billing
								// start date is null, the last billing date is used as the billing
								// start, both for the start date and for the billing offset.
								if (lCycleID > 0 && !Basic.IsDateNull(dLastBillingDate) && this.OvgRateScheduleStartDateType > 0)
								{
									dtBillingStart = _oContractOvgSchedule.RecalcStartDate(dContractStartDate, dLastBillingDate, Basic.IsDateNull(dOverageBillingStartDate) ? dLastBillingDate : dOverageBillingStartDate, this.OvgRateScheduleStartDateType, lCycleID);
									_oContractOvgSchedule.CalcBillingOffset(lCycleID, Basic.IsDateNull(dOverageBillingStartDate) ? dLastBillingDate : dOverageBillingStartDate, dtBillingStart);
									_oContractOvgSchedule.RecalcDates(dContractStartDate, dLastBillingDate, this.OvgRateScheduleStartDateType, dExpirationDate, lCycleID, lRenewalCycleID, dtBillingStart);
								}
								else
								{
									_oContractOvgSchedule.DeleteAll();
								}
							}
						}
						// For a renewal of a group not yet inserted, schedules older than the
						// contract start are removed.
						if (bIsRenewal && _lID == 0)
						{
							_oContractOvgSchedule.RemoveOldSchedules(dContractStartDate);
						}
						// The next increase is looked up from the expiration date for renewal-type
						// schedules and from the last billing date otherwise. A renewal type with
						// no expiration date skips the lookup.
						if (this.OvgRateScheduleIsRenewalType)
						{
							if (!Basic.IsDateNull(dExpirationDate))
								_oContractOvgSchedule.GetNextRateSchedule(dExpirationDate, ref dtTempDate, ref lTempID);
						}
						else
						{
							_oContractOvgSchedule.GetNextRateSchedule(dLastBillingDate, ref dtTempDate, ref lTempID);
						}
						this.NextOvgIncreaseDate = dtTempDate;
						this.NextOvgScheduleDetailID = lTempID;
					}
					// Mirrors the overage block for the base schedule, using the base billing
					// start date.
					if (_oContractBaseSchedule != null && !this.Deleted)
					{
						if (this.RecalcBaseScheduleDates)
						{
							if (this.BaseRateScheduleIsRenewalType)
							{
								if (lRenewalCycleID > 0 && !Basic.IsDateNull(dExpirationDate))
								{
									_oContractBaseSchedule.RecalcDates(dContractStartDate, dLastBillingDate, this.BaseRateScheduleStartDateType, dExpirationDate, lCycleID, lRenewalCycleID);
								}
								else
								{
									_oContractBaseSchedule.DeleteAll();
								}
							}
							else
							{
								if (lCycleID > 0 && !Basic.IsDateNull(dLastBillingDate) && this.BaseRateScheduleStartDateType > 0)
								{
									dtBillingStart = _oContractBaseSchedule.RecalcStartDate(dContractStartDate, dLastBillingDate, Basic.IsDateNull(dBaseBillingStartDate) ? dLastBillingDate : dBaseBillingStartDate, this.BaseRateScheduleStartDateType, lCycleID);
									_oContractBaseSchedule.CalcBillingOffset(lCycleID, Basic.IsDateNull(dBaseBillingStartDate) ? dLastBillingDate : dBaseBillingStartDate, dtBillingStart);
									_oContractBaseSchedule.RecalcDates(dContractStartDate, dLastBillingDate, this.BaseRateScheduleStartDateType, dExpirationDate, lCycleID, lRenewalCycleID, dtBillingStart);
								}
								else
								{
									_oContractBaseSchedule.DeleteAll();
								}
							}
						}
						if (bIsRenewal && _lID == 0)
						{
							_oContractBaseSchedule.RemoveOldSchedules(dContractStartDate);
						}
						// dtTempDate and lTempID are not reset after the overage block. When this
						// lookup is skipped, the base fields receive whatever that block left, or
						// DateNull and 0.
						if (this.BaseRateScheduleIsRenewalType)
						{
							if (!Basic.IsDateNull(dExpirationDate))
								_oContractBaseSchedule.GetNextRateSchedule(dExpirationDate, ref dtTempDate, ref lTempID);
						}
						else
						{
							_oContractBaseSchedule.GetNextRateSchedule(dLastBillingDate, ref dtTempDate, ref lTempID);
						}
						this.NextBaseIncreaseDate = dtTempDate;
						this.NextBaseScheduleDetailID = lTempID;
					}
					//end rate schedule stuff
					Connection.BeginTrans(ME_NAME + ".Save", ref bStartedTrans);
					// A deleted group that was never inserted needs no database work; only the
					// commit runs.
					if (!this.Deleted || _lID != 0)
					{
						// Child rows are saved first; the Deleted setter has already marked them
						// for deletion. The minimum meter group link is removed next, and the
						// group row is deleted last.
						if (this.Deleted && _lID > 0)
						{
							if (_colMeters != null)
							{
								_colMeters.Save(_lID);
							}
							if (_colOverages != null)
							{
								_colOverages.Save(ref _lID);
							}
							if (this.ContractOverageMinimumMeterGroup != null && this.ContractOverageMinimumMeterGroup.MeterGroupID > 0)
							{
								this.ContractOverageMinimumMeterGroup.DeleteMeterGroup(_lID);
							}
							Delete();
						}
						else
						{
                            // Insert returns the new ID before the children are saved, so the
                            // meters and overages are written against it.
                            if (_lID > 0)
                            {
                                Update();
                            }
                            else
                            {
                                _lID = Insert();
                            }
                            if (_colMeters != null)
                            {
                                _colMeters.Save(_lID);
                            }
                            if (_colOverages != null)
                            {
                                _colOverages.Save(ref _lID);
                            }
                        }
                    }
                    // If this commit is not reached, the flag is still set in the finally block
                    // and the transaction is rolled back.
                    Connection.CommitTrans(ME_NAME + ".Save", ref bStartedTrans);
                }
            }
            finally
            {
                if (bStartedTrans)
                {
                    Connection.RollbackTrans(ME_NAME + ".Save", bStartedTrans);
                }
            }
        }

		#endregion

		#region Private methods

		/// <summary>
		/// Sends every persisted field to the insert procedure and reads the new group ID back from
		/// the output parameter. Names are sent with a limit of 64 characters, descriptions 128 and
		/// the updater ID 8. The meter count comes from the live collection, so _colMeters must
		/// exist.
		/// </summary>
		private int Insert()
		{
			Command oCmd = new Command();

			oCmd.SetProcedure("SC_ContractMeterGroup_Insert", 30);

			oCmd.AddID("@vi_ContractMeterGroupID", _lID, Command.ParameterDirection.Output);
			oCmd.AddString("@vi_ContractMeterGroup", _sContractMeterGroup, 64);
			oCmd.AddString("@vs_Description", _sDescription, 128);
			oCmd.AddID("@vi_ContractID", _lContractID);
			oCmd.AddDouble("@vi_CoveredCopies", _dblCoveredCopies);
			oCmd.AddDouble("@vi_CreditRate", _dblCreditRate);
			oCmd.AddBool("@vb_ApplyToExpiration", _bApplyToExpiration);
			oCmd.AddZNID("@vi_OverageTypeID", _lOverageDistID);
			oCmd.AddZNID("@vi_BaseDistributionCodeID", _lBaseDistID);
			oCmd.AddDouble("@vd_BilledCoveredCopiesBalanceAdjustment", _dBilledCoveredCopiesBalanceAdjustment);
			oCmd.AddZNDouble("@vd_NextCoveredCopies", _dNextCoveredCopies);
			oCmd.AddZNDateTime("@vdt_NextCoveredCopiesDate", _dtNextCoveredCopiesDate);
			oCmd.AddInt("@vi_CoveredCopiesPer", (int)_eCoveredCopiesPer);
			oCmd.AddBool("@vb_BillMeterGroupBaseAmount", _bBillMeterGroupBaseAmount);
			oCmd.AddDouble("@vd_BaseRatePerCopy", _dBaseRatePerCopy);
			oCmd.AddInt("@vi_RoundBaseAmountDigits", _iRoundBaseAmountDigits);
			oCmd.AddZNID("@vi_OverageMethodID", _lOverageMethodID);
			oCmd.AddBool("@vb_UseOverages", _bUseOverages);
			//TOD Rate Sechedules stuff
			oCmd.AddBool("@vb_OvgRateScheduleIsRenewalType", this.OvgRateScheduleIsRenewalType);
			oCmd.AddZNDate("@vdt_OvgRateScheduleStartDate", this.OvgRateScheduleStartDate);
			oCmd.AddInt("@vdt_OvgRateScheduleStartDateType", this.OvgRateScheduleStartDateType);
			oCmd.AddZNDate("@vdt_NextOvgIncreaseDate", this.NextOvgIncreaseDate);
			oCmd.AddID("@vdt_NextOvgScheduleDetailID", this.NextOvgScheduleDetailID);
			oCmd.AddBool("@vb_BaseRateScheduleIsRenewalType", this.BaseRateScheduleIsRenewalType);
			oCmd.AddZNDate("@vdt_BaseRateScheduleStartDate", this.BaseRateScheduleStartDate);
			oCmd.AddInt("@vdt_BaseRateScheduleStartDateType", this.BaseRateScheduleStartDateType);
			oCmd.AddZNDate("@vdt_NextBaseIncreaseDate", this.NextBaseIncreaseDate);
			oCmd.AddID("@vdt_NextBaseScheduleDetailID", this.NextBaseScheduleDetailID);
			//end TOD Rate Sechedules stuff

			oCmd.AddInt("@vi_MeterCount", _colMeters.RealCount);
			oCmd.AddString("@vs_UpdatorID", Environment.Common.AppUserName, 8);
			oCmd.AddZNDate("@vdt_OverageNextBillingDate", this.OverageNextBillingDate);
			oCmd.AddZNDate("@vdt_OverageLastBillingDate", this.OverageLastBillingDate);
			oCmd.AddZNDate("@vdt_OverageBilledThruDateInitial", this.OverageBilledThruDateInitial);
			oCmd.AddZNInt("@vi_OverageBillingCycleID", this.OverageBillingCycleID);
			oCmd.AddBool("@vb_ApplyToMinimumBilling", _bApplyToMinimumBilling);

			Connection.ExecuteCommand(oCmd);
			return oCmd.ParameterInt("@vi_ContractMeterGroupID");
		}

		/// <summary>
		/// Sends the same fields as Insert, with the existing ID as input. It also sends a flag
		/// saying whether the adjustment differs from the value captured at load.
		/// </summary>
		private void Update()
		{
			Command oCmd = new Command();

			oCmd.SetProcedure("SC_ContractMeterGroup_Update", 31);
			oCmd.AddID("@vi_ContractMeterGroupID", _lID);
			oCmd.AddString("@vi_ContractMeterGroup", _sContractMeterGroup, 64);
			oCmd.AddString("@vs_Description", _sDescription, 128);
			oCmd.AddID("@vi_ContractID", _lContractID);
			oCmd.AddDouble("@vi_CoveredCopies", _dblCoveredCopies);
			oCmd.AddDouble("@vi_CreditRate", _dblCreditRate);
			oCmd.AddBool("@vb_ApplyToExpiration", _bApplyToExpiration);
			oCmd.AddZNID("@vi_OverageTypeID", _lOverageDistID);
			oCmd.AddZNID("@vi_BaseDistributionCodeID", _lBaseDistID);
			oCmd.AddDouble("@vd_BilledCoveredCopiesBalanceAdjustment", _dBilledCoveredCopiesBalanceAdjustment);
			oCmd.AddBool("@vb_BilledCoveredCopiesBalanceAdjustmentChanged", (_dBilledCoveredCopiesBalanceAdjustment == _dBilledCoveredCopiesBalanceAdjustmentOrig ? false : true));
			oCmd.AddZNDouble("@vd_NextCoveredCopies", _dNextCoveredCopies);
			oCmd.AddZNDateTime("@vdt_NextCoveredCopiesDate", _dtNextCoveredCopiesDate);
			oCmd.AddInt("@vi_CoveredCopiesPer", (int)_eCoveredCopiesPer);
			oCmd.AddBool("@vb_BillMeterGroupBaseAmount", _bBillMeterGroupBaseAmount);
			oCmd.AddDouble("@vd_BaseRatePerCopy", _dBaseRatePerCopy);
			oCmd.AddInt("@vi_RoundBaseAmountDigits", _iRoundBaseAmountDigits);
			oCmd.AddZNID("@vi_OverageMethodID", _lOverageMethodID);
			oCmd.AddBool("@vb_UseOverages", _bUseOverages);
			//TOD Rate Sechedules stuff
			oCmd.AddBool("@vb_OvgRateScheduleIsRenewalType", this.OvgRateScheduleIsRenewalType);
			oCmd.AddZNDate("@vdt_OvgRateScheduleStartDate", this.OvgRateScheduleStartDate);
			oCmd.AddInt("@vdt_OvgRateScheduleStartDateType", this.OvgRateScheduleStartDateType);
			oCmd.AddZNDate("@vdt_NextOvgIncreaseDate", this.NextOvgIncreaseDate);
			oCmd.AddID("@vdt_NextOvgScheduleDetailID", this.NextOvgScheduleDetailID);
			oCmd.AddBool("@vb_BaseRateScheduleIsRenewalType", this.BaseRateScheduleIsRenewalType);
			oCmd.AddZNDate("@vdt_BaseRateScheduleStartDate", this.BaseRateScheduleStartDate);
			oCmd.AddInt("@vdt_BaseRateScheduleStartDateType", this.BaseRateScheduleStartDateType);
			oCmd.AddZNDate("@vdt_NextBaseIncreaseDate", this.NextBaseIncreaseDate);
			oCmd.AddID("@vdt_NextBaseScheduleDetailID", this.NextBaseScheduleDetailID);
			//end TOD Rate Sechedules stuff

			oCmd.AddInt("@vi_MeterCount", _colMeters.RealCount);
			oCmd.AddString("@vs_UpdatorID", Environment.Common.AppUserName, 8);
			oCmd.AddZNDate("@vdt_OverageNextBillingDate", this.OverageNextBillingDate);
			oCmd.AddZNDate("@vdt_OverageLastBillingDate", this.OverageLastBillingDate);
			oCmd.AddZNDate("@vdt_OverageBilledThruDateInitial", this.OverageBilledThruDateInitial);
			oCmd.AddZNInt("@vi_OverageBillingCycleID", this.OverageBillingCycleID);
			oCmd.AddBool("@vb_ApplyToMinimumBilling", _bApplyToMinimumBilling);
			Connection.ExecuteCommand(oCmd);
		}

		/// <summary>
		/// Removes the group row by ID. Save has already saved the child collections and removed
		/// the minimum meter group link before calling this.
		/// </summary>
		private void Delete()
		{
			Command oCmd = new Command();

			oCmd.SetProcedure("SC_ContractMeterGroup_Delete", 1);
			oCmd.AddID("@vi_ContractMeterGroupID", _lID);
			Connection.ExecuteCommand(oCmd);
		}

		public void AutoCalcCoveredCopiesForEndPeriod(CoSCContract oContract, CoSCContractDetail oDetail)
		{
			// Runs only when the contract has overage billing set up and the group has exactly one
			// meter; otherwise nothing changes.
			if(oContract.OverageBillingIsSetup)
			{
				if (this.Meters.Count != 1)
				{
					return;
				}
				DateTime dOvgLastBillDate = Basic.DateNull;
				DateTime dOvgNextBillDate = Basic.DateNull;
				DateTime dLastBillingEnd = oDetail.BillStartDateEx(oContract.StartDate);
				DateTime dNextBillingEnd = oDetail.BillEndDateEx(oContract.ExpDateEx);
				double dblNumTransDays = 0.0;
				double dblNumProrateDays = 0.0;
				double dblProratedCoveredCopiesUsed = 0.0;
				CoSCBillingMeter oMeterCalcDummy = new CoSCBillingMeter();
				CoSCBillingCycle oCycle = null;

				// Uses the group's own overage cycle and dates when it has a cycle ID, and the
				// contract's cycle and dates otherwise.
				if(this.OverageBillingCycleID != Basic.IDNull)
				{
					oCycle = this.OverageBillingCycle;
					dOvgLastBillDate = this.OverageLastBillingDate;
					dOvgNextBillDate = this.OverageNextBillingDate;
				}
				else
				{
					oCycle = oContract.OverageBillingCycle;
					dOvgLastBillDate = oContract.OverageLastBillingDate;
					dOvgNextBillDate = oContract.OverageNextBillingDate;
				}
				// Steps the overage period forward one cycle at a time until its next billing date
				// reaches the detail's bill end date, leaving the period that contains that end.
				while (dOvgNextBillDate < oDetail.BillEndDate)
				{
					oCycle.GetNextCycleDates(oContract.OverageBillingStartDate, ref dOvgLastBillDate, ref dOvgNextBillDate, 1);
				}
				// The billing meter is used only as a calculator for the prorated covered copies
				// and is discarded afterwards.
				oMeterCalcDummy.ProrateEndAutoCalculate = true;
				oMeterCalcDummy.EndCoveredCopies = this.CoveredCopies;

				// Proration runs only when the detail's billing window overlaps the overage
				// period; otherwise the used amount stays 0.
				if (dLastBillingEnd < dOvgNextBillDate && dNextBillingEnd > dOvgLastBillDate)
				{
					oMeterCalcDummy.CalculateProratedCoveredCopies(oCycle, dOvgLastBillDate, dOvgNextBillDate, dOvgLastBillDate, dOvgNextBillDate, oContract.OverageBillingStartDate,
							dLastBillingEnd, dNextBillingEnd, oDetail.BillStartDate, oDetail.BillEndDate, ref dblNumTransDays, ref dblNumProrateDays, ref dblProratedCoveredCopiesUsed);
				}
				oMeterCalcDummy = null;
				// For example, 3000 covered copies with 1200 prorated as used leaves 1800 for the
				// meter's prorated end amount. The full 3000 becomes its end amount.
				this.Meters[0].ProrateEndCoveredCopies = this.CoveredCopies - dblProratedCoveredCopiesUsed;
				this.Meters[0].EndCoveredCopies = this.CoveredCopies;
				// When the period found still starts at the contract's overage last billing date,
				// the group's covered copies are set to zero.
				if(dOvgLastBillDate == oContract.OverageLastBillingDate)
				{
					this.CoveredCopies = 0.0;
				}
				// Both the group and its meter collection are flagged so that the next Save writes
				// the new amounts.
				this.IsDirty = true;
				this.Meters.IsDirty = true;
			}
		}
		#endregion

		#region Constructors

		/// <summary>
		/// Collections are created lazily by Meters and Overages, so a new group has none until
		/// first access.
		/// </summary>
		public CoSCContractMeterGroup()
		{
		}

		/// <summary>
		/// Runs only when the garbage collector finalizes the object and just drops the references;
		/// nothing is released earlier.
		/// </summary>
		~CoSCContractMeterGroup()
		{
			// Call Dereference on any globally created objects
			_oParent = null;
			_oContractDetails = null;
			_colMeters = null;
			_colOverages = null;
		}
		#endregion Constructors
	}
}
