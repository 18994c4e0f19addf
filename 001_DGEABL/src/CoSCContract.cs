using System;
using System.Collections.Generic;
using DG.EA.BL.Interfaces;


namespace DG.EA.BL
{
	/// <summary>
	/// Service contract class.
	/// </summary>
	[System.Runtime.InteropServices.ProgId("CoSCContract_NET.CoSCContract")]
	public partial class CoSCContract : ITGParent, CoObject, ICoSCContractBaseRateScheduler, ICoSCContractOvgRateScheduler, ICoDirtyable
	{
		



	#region Constants
		private static DG.DB.Utils.Core.CoGLAcctProtection _objAcctProtection_MiscChargeGLID = null;

		private const string ME_NAME = "CoSCContract";
	#endregion

	#region Private Members
		private ISCDistributionCodeService _distributionCodeService;
		private int _lngContractID;
		private int _lContractCodeID;
		private int _iServiceHourCodeID;
		private bool _bRecalcBaseScheduleDates = false;
		private bool _bRecalcOvgScheduleDates = false;
		private bool _bRecalcMGBaseScheduleDates = false;
		private bool _BaseRateScheduleIsRenewalType = false;
		private int _iBaseRateScheduleStartDateType = (int)ScheduleStartDateType.NONE;
		private bool _OvgRateScheduleIsRenewalType = false;
		private bool _MGBaseRateScheduleIsRenewalType = false;
		private int _iMGBaseRateScheduleStartDateType = (int)ScheduleStartDateType.NONE;
		private int _iNextBaseScheduleDetailID = 0;
		private int _iNextOvgScheduleDetailID = 0;
		private int _iNextMGBaseScheduleDetailID = 0;
		private double _dblRemainingHours;
		private CoSCContractDetails _objDetails;
		private int _lTempContractID;
		private CoSCContractMeterGroups _oContractMeterGroups = null;
		private CoSCContractRateSchedules _oContractBaseSchedule = null;
		private CoSCContractRateSchedules _oContractOvgSchedule = null;
		private CoSCContractRateSchedules _oContractMGBaseSchedule = null;
		private CoSCMiscChargeDetails _oContractMiscCharges = null;
		private CoSCContractBaseDistribution _oContractBaseDistCode = null;
		private CoSCContractOvgDistribution _oContractOvgDistCode = null;
		private CoShTGEntryTypes _oTGProperties = null;
		private bool _bCreateTGPropertiesCalled = false;
		private int _lContactID;
		private bool _bHasDBFiles = false;
		private CoSHDBFiles _oDBFiles;
		private bool _bBilled = false;
		private int _lChargeMethodID;
		private int _lChargeAccountID;
		private CoSCBillingCycle _oBaseBillingCycle = null;
		private CoSCBillingCycle _oBSABaseBillingCycle = null;
		private CoSCBillingCycle _oBaseAccrualCycle = null;
		private CoSCBillingCycle _oOverageCycle = null;
		private CoSCBillingCycle _oRenewalCycle = null;
		private bool _bIsRenewal;
		private int _lRenewedContractID;
		private bool _bRateScheduleChanged;
		private CoSCContractItemLimits _oContractItemLimits = null;
		private CoSCContractCode _oContractCode = null;
		private int _lNoteID;
		private int _lNoteFlag;
		private int _lContractStatusID;
		private int _lTerminationCodeID;
		private bool _bPrintOneTimeRemark;
		private bool _bQueried;
		private bool _bIsDirty = false;
		private ICoSCContractOverageMinimums _oContractOverageMinimums = null;
		private bool bLoaded_get_ContractItemLimits;
	#endregion

	#region Public Properties

		#region Properties that need more than a private member

		#region Public Properties that need more than a private member

		/// <summary>
		/// Customer id in the contract.
		/// </summary>
		public int CustomerID { get; set; }

		/// <summary>
		/// Bill to id in the contract.
		/// </summary>
		public int BillToID { get; set; }

		/// <summary>
		/// Service Distribution code id in the contract.
		/// </summary>
		public int BaseDistributionCodeID { get; set; }

		/// <summary>
		/// Bill code id in the contract.
		/// </summary>
		public int BillCodeID { get; set; }

		/// <summary>
		/// Indicates if the bill code should be locked.
		/// </summary>
		public bool LockBillCode { get; set; }

		/// <summary>
		/// Indicates if the contract will bill using the original transactions revenue on renewal.( Honor the contract rates as "Change Order" AR entries )
		/// </summary>
		public bool UseBillCodeRevOnRenewal { get; set; }

		/// <summary>
		/// Tax code id in the contract.
		/// </summary>
		public int TaxCodeID { get; set; }

		/// <summary>
		/// Indicates if the contract is taxable.
		/// </summary>
		public bool Taxable { get; set; }

		/// <summary>
		/// Tax exemptions id in the contract.
		/// </summary>
		public int TaxExemptCodeID { get; set; }

		/// <summary>
		/// Indicates if the contract will use individual tax codes assigned to the bill code.
		/// </summary>
		public bool UseIndividualTaxCodes { get; set; }

		/// <summary>
		///  Bill group id in the contract.
		/// </summary>
		public int BillGroupID { get; set; }

		/// <summary>
		/// The base number of copies until the contract expires.
		/// </summary>
		public int ExpCopiesBase { get; set; }

		/// <summary>
		/// The number of adjust copies until the contract expires.
		/// </summary>
		public int ExpAdjCopies { get; set; }

		/// <summary>
		/// Indicates if the overages should be rolled.
		/// </summary>
		public bool ExpCopiesRollOverages { get; set; }

		/// <summary>
		/// Maximum number of overage copies to roll.
		/// </summary>
		public int ExpCopiesMaxOveragesToRoll { get; set; }

		/// <summary>
		/// Actual number of overage copies to roll.
		/// </summary>
		public int ExpCopiesActualOveragesToRoll { get; set; }

		/// <summary>
		/// Contract base billing cycles.
		/// </summary>
		public int BaseBillingCycleID { get; set; }

		public int BSABaseBillingCycleID { get; set; }
		/// <summary>
		/// Indicates if the contract is in arreas.
		/// </summary>
		public bool BaseArrears { get; set; }

		/// <summary>
		/// How many days in advance the contract will be billed.
		/// </summary>
		public int BasePreBillingNoDays { get; set; }

		/// <summary>
		/// How many months in advance the contract will be billed.
		/// </summary>
		public int BasePreBillingNoMonths { get; set; }

		/// <summary>
		/// How many base monthly cycles ahead will the contract be billed.
		/// </summary>
		public int BaseBillingMonthlyCycleCount { get; set; }
		public int BSABaseBillingMonthlyCycleCount { get; set; }
		/// <summary>
		/// How many base monthly cycles ahead will the contract be billed.
		/// </summary>
		public int BaseAccrualMonthlyCycleCount { get; set; }

		/// <summary>
		/// How many overage billing monthly cycles ahead will the contract be billed.
		/// </summary>
		public int OverageBillingMonthlyCycleCount { get; set; }

		/// <summary>
		/// Indicates the contract base accrual cycle.
		/// </summary>
		public int BaseAccrualCycleID { get; set; }

		/// <summary>
		/// Indicates whether the contract is an accrual type contract.
		/// </summary>
		public bool Accrual { get; set; }

		/// <summary>
		/// Indicates whether the contract accrual accounts are locked.
		/// </summary>
		public bool AccrualAccountsLocked { get; set; }

		/// <summary>
		/// Indicates if individuals rates should be summed to determine the total base charge or if only the first matching individual rates should be used.
		/// </summary>
		public bool SumIndividualBaseRates { get; set; }

		/// <summary>
		/// Contract base rate period.
		/// </summary>
		public int BaseRatePeriod { get; set; }

		/// <summary>
		/// Contract base rate period type.
		/// </summary>
		public enumBaseRatePeriodType BaseRatePeriodType { get; set; }

		/// <summary>
		/// Contract overage billing cycle.
		/// </summary>
		public int OverageBillingCycleID { get; set; }


		/// <summary>
		/// Indicates if the contract will be billed for services.
		/// </summary>
		public bool BSABillForServices { get; set; }

		/// <summary>
		/// Bill for Services discount labor percentage.
		/// </summary>
		public double BSALaborDiscount { get; set; }

		/// <summary>
		/// Bill for Services discount material percentage.
		/// </summary>
		public double BSAMaterialsDiscount  { get; set; }

		/// <summary>
		/// Bill for Services discount billing percentage.
		/// </summary>

		public double BSABillingDiscount { get; set; }

		public bool BSABillingdiscountMode { get; set; }

		/// <summary>
		/// Bill for Services Minimum Spend rebill value.
		/// </summary>
		public int BSARebillType  { get; set; }

		/// <summary>
		/// Contract time block billing status.
		/// </summary>
		public bool TimeBlockBased { get; set; }

		/// <summary>
		/// Indicates if the invoices need to be combined.
		/// </summary>
		public bool GroupInvoices  { get; set; }

		/// <summary>
		/// Contract tax flag
		/// </summary>
		public int MiscChargeTaxFlag  { get; set; }

		/// <summary>
		/// Misc charge G/L account id.
		/// </summary>
		public int MiscChargeGLID { get; set; }

		/// <summary>
		/// Misc charge dept id.
		/// </summary>
		public int MiscChargeDeptID { get; set; }

		/// <summary>
		/// Misc charge bill cycle.
		/// </summary>
		public int MiscChargeBillCycleFlag { get; set; }

		/// <summary>
		/// Indicates if the contract will be billed.
		/// </summary>
		public bool Bill { get; set; }

		/// <summary>
		/// Indicates if the contract can be renewed.
		/// </summary>
		public bool Renewable { get; set; }

		/// <summary>
		/// Original ContractID to represent the original contract that this one was renewed from
		/// </summary>
		public int RenewedID { get; set; }

		/// <summary>
		/// Renewal Cycle
		/// </summary>
		public int RenewalCycleID { get; set; }

		/// <summary>
		/// Contract Extended type
		/// </summary>
		public int ExtendedTypeID { get; set; }

		/// <summary>
		/// Indicates if the lease will be used for all equipment on the contract.
		/// </summary>
		public bool UseLeaseOnAllEquipment { get; set; } 

		/// <summary>
		/// Contract term id
		/// </summary>
		public int TermID { get; set; }
		
		/// <summary>
		/// Contract sales rep id.
		/// </summary>
		public int SalesRepID { get; set; }

		/// <summary>
		/// Contract job id.
		/// </summary>
		public int JobID { get; set; }

		/// <summary>
		/// Contract SLAcode id.
		/// </summary>
		public int SLACodeID { get; set; }

		/// <summary>
		/// Contract Adjustment code id.
		/// </summary>
		public int ContractAdjCodeID { get; set; }

		/// <summary>
		/// DI contract overage bill to
		/// </summary>
		public bool UseAlternateOvgBillTo { get; set; }

		/// <summary>
		/// Alternate Ovg BillToID that may or may not be the same as the main contract's bill to
		/// </summary>
		public int OvgBillToID { get; set; }

		/// <summary>
		/// Alternate Ovg BillTo term id
		/// </summary>
		public int OvgBillToTermID { get; set; }

		/// <summary>
		/// Alternate Ovg BillTo charge method id
		/// </summary>
		public int OvgBillToChargeMethodID { get; set; }

		/// <summary>
		/// Alternate Ovg BillTo charge account id.
		/// </summary>
		public int OvgBillToChargeAccountID { get; set; }


		/// <summary>
		/// Indicates if the Alternate Ovg BillTo will be taxable.
		/// </summary>
		public bool OvgBillToTaxable { get; set; }

		/// <summary>
		/// Indicates if the Alternate Ovg BillTo will use Inividual Tax Codes
		/// </summary>
		public bool OvgBillToUseIndividualTaxCodes { get; set; }
		
		/// <summary>
		/// Indicates if the contract will allow meter estimation.
		/// </summary>
		public bool AllowMeterEstimation { get; set; }
		
		/// <summary>
		/// Indicates if the lease should be combined with base.
		/// </summary>
		public bool CombineLeaseAndBase { get; set; }

		/// <summary>
		/// Indicates if the BaseBillingStartDate should be cleared.
		/// </summary>
		public bool ClearBaseBillingStartDate { get; set; }

		/// <summary>
		/// Indicates if the OverageBillingStartDate should be cleared.
		/// </summary>
		public bool ClearOverageBillingStartDate { get; set; }

		public bool ClearBaseAccrualStartDate { get; set; }

		/// <summary>
		/// The delivery methods for the contract
		/// </summary>
		public int ReportDefinitionDocSendMethodID { get; set; }
		/// <summary>
		/// Determines if the report definitions are to use the 'contact' used with the service ticket that originated on the
		/// contract to send the contract report definition.
		/// </summary>
		public bool ReportDefinitionUseContactWithServiceInvoices { get; set; }

		/// <summary>
		/// The delivery methods for the optional overage bill to on the contract
		/// </summary>
		public int OvgBillToReportDefinitionDocSendMethodID { get; set; }

		/// <summary>
		/// Determines if the 'contact' to use with the overage bill to on the contract should be used when sending the 
		/// service tickets.
		/// </summary>
		public bool OvgBillToReportDefinitionUseContactWithServiceInvoices { get; set; }

		
		public bool PooledUsageLimit { get; set; }
		public int OvgRateScheduleStartDateType { get; set; }

		public int TrackingValueGroupID { get; set; }

		public bool CPPColumnsLoaded { get; set; }
		public int CPPMinimumPages { get; set; }
		public double CPPRate { get; set; }
		public double CPPServiceRate { get; set; }

		/// <summary>
		/// Determines if copies billed overages credits are issued for copies over an overage.
		/// </summary>
		public bool IssueCredit { get; set; }
		/// <summary>
		/// Determines if consolidation of base cycle cycle is allowed.
		/// </summary>
		public bool EnableBaseCycleConsolidation { get; set; }

		/// <summary>
		/// Determines if consolidation of overage cycle cycle is allowed.
		/// </summary>
		public bool EnableOverageCycleConsolidation { get; set; }

		
		public bool UseContractMinimum { get; set; }
		public bool IsCustomDistributionCode { get; set; }
		public int CustomBaseDistributionCodeID { get; set; }

		public int ServiceHourCodeID
		{
			get 
			{
				// The service hour code is looked up from the SLA code only while no value is set.
				// After that the cached ID is kept, even if SLACodeID changes later.
				if (_iServiceHourCodeID == DG.DB.Utils.Basic.IDNull && SLACodeID != DG.DB.Utils.Basic.IDNull)
				{
					_iServiceHourCodeID = DG.DB.Connection.GetSingleDBValueInt("ServiceHourCodeID", "SCSLACodes", "SLACodeID = " + SLACodeID.ToString());
				}
				return _iServiceHourCodeID; 
			}
			set { _iServiceHourCodeID = value; }
		}

		/// <summary>
		/// Indicates if the contract is in the exp by copy / bill overages mode.
		/// </summary>
		public bool IsInExpByCopyBillOveragesMode
		{
			get
			{
				return (ExpCopies != 0 && ExpCopiesBillOverages);
			}
		}

		public DateTime ExpDateEx
		{
			get
			{
				// An unset expiration date is treated as the SQL Server maximum date, so
				// comparisons and loops can treat the contract as never expiring.
				if (!(this.ExpDate == DG.DB.Utils.Basic.DateNull))
				{
					return this.ExpDate;
				}
				else
				{
					return DG.Utils.Consts.SQLSERVER_MAX_DATE;
				}
			}
		}

		public int ExpCopies
		{
			get
			{
				return ExpCopiesBase + ExpAdjCopies;
			}
		}

		public DateTime BaseBilledThruDateEx
		{
			get
			{
				// Uses the actual billed-thru date, falling back to the initial value when the
				// actual one is unset. The same pattern holds for the BSA, overage and accrual
				// variants below.
				return DG.DB.Utils.Basic.DateCoalesce(this.BaseBilledThruDate, this.BaseBilledThruDateInitial);
			}
		}

		public DateTime BSABaseBilledThruDateEx
		{
			get
			{
				return DG.DB.Utils.Basic.DateCoalesce(this.BSABaseBilledThruDate, this.BSABaseBilledThruDateInitial);
			}
		}


		public DateTime OverageBilledThruDateEx
		{
			get
			{
				return DG.DB.Utils.Basic.DateCoalesce(this.OverageBilledThruDate, this.OverageBilledThruDateInitial);
			}
		}

		public DateTime BaseAccruedThruDateEx
		{
			get
			{
				return DG.DB.Utils.Basic.DateCoalesce(this.BaseAccruedThruDate, this.BaseAccruedThruDateInitial);
			}
		}

		/// <summary>
		/// Indicates if the contract base billing is setup, have base billing date and billing cycle.
		/// </summary>
		public bool BaseBillingIsSetup
		{
			get
			{
                bool bReturn = false; ;
                if (this.BaseBillingCycleID != DG.DB.Utils.Basic.IDNull && this.BaseNextBillingDate != DG.DB.Utils.Basic.DateNull)
                {
                    // A cycle ID alone is not enough. The loaded cycle must also define a positive
                    // number of months or days, otherwise billing counts as not set up.
                    if (this.BaseBillingCycle.NumberOfMonths() > 0 || this.BaseBillingCycle.Days > 0)
                    {
                        bReturn = true;
                    }
                }
				return bReturn; 
			}
		}

		/// <summary>
		/// Indicates if the contract base billing is setup, have base billing date and billing cycle.
		/// </summary>
		public bool BSABaseBillingIsSetup
		{
			get
			{
                bool bReturn = false; ;
                if (this.BSABaseBillingCycleID != DG.DB.Utils.Basic.IDNull && this.BSABaseNextBillingDate != DG.DB.Utils.Basic.DateNull)
                {
                    if (this.BSABaseBillingCycle.NumberOfMonths() > 0 || this.BSABaseBillingCycle.Days > 0)
                    {
                        bReturn = true;
                    }
                }
				return bReturn; 
			}
		}


		/// <summary>
		/// Indicates if the contract base accruals is setup, have accrual cycle ID and accrual next date.
		/// </summary>
		public bool BaseAccrualsAreSetup
		{
			get
			{
				return this.BaseAccrualCycleID != DG.DB.Utils.Basic.IDNull  &&
					this.BaseNextAccrualDate != DG.DB.Utils.Basic.DateNull;
			}
		}

		/// <summary>
		/// Indicates if the contract overage billing is setup. Overage billing cycle id and Overage next date should have a value.
		/// </summary>
		public bool OverageBillingIsSetup
		{
			get
			{
				return this.OverageBillingCycleID != DG.DB.Utils.Basic.IDNull && this.OverageNextBillingDate != DG.DB.Utils.Basic.DateNull;
			}
		}

		/// <summary>
		/// Returns the contract item limits for this contract optionally loading the item limits from
		/// the DB.
		/// </summary>
		/// <param name="bLoad">True to load the item limits from the DB, false to only return the item limits object.  
		/// If loading from the DB is not disabled a load will be forced if the item limits object is null.</param>
		/// <returns></returns>
		public CoSCContractItemLimits get_ContractItemLimits(bool bLoad)
		{
			try
			{
				// Only builds and loads the limits when loading is requested and nothing is cached
				// yet. With bLoad false, this can return null.
				if (bLoad && _oContractItemLimits == null)
				{
					_oContractItemLimits = new CoSCContractItemLimits();
					_oContractItemLimits.LoadForContract(_lngContractID);
					bLoaded_get_ContractItemLimits = true;
				}

				return _oContractItemLimits;
			}
			catch (Exception e)
			{
				// On failure, the half-built object is discarded unless an earlier load succeeded,
				// so a later call can try again.
				if (!bLoaded_get_ContractItemLimits)
				{
					_oContractItemLimits = null;
				}
				throw DG.Exceptions.Utils.ReissuedException(e);
			}
		}

		/// <summary>
		/// Returns the contract item limits for this contract loading the object from the DB
		/// if necessary.
		/// </summary>
		/// <returns></returns>
		public CoSCContractItemLimits get_ContractItemLimits()
		{
			return get_ContractItemLimits(true);
		}

		private bool LeaseUseIndividualTaxCodes
		{
			get
			{
				return this._objContractLease != null && _objContractLease.UseIndividualTaxcodes;
			}
		}

		public bool get_HasDBFiles(bool bEnableInit)
		{
			bool bReturn = false;

			// The first call with init enabled loads the DB files to find out whether any exist.
			// Without init, it relies on the cached flag or compares the file header ID with 1.
			if (!_bHasDBFiles && bEnableInit)
			{
				DBFiles(bEnableInit);
				bReturn = _bHasDBFiles;
			}
			else if (_bHasDBFiles )
			{
				bReturn = _bHasDBFiles;
			}
			else if ( bEnableInit == false)
			{
				bReturn = _lDBFileHeaderID != 1;
			}
			return bReturn;
		}

		public bool get_HasDBFiles()
		{
			return get_HasDBFiles(true);
		}


		public int ContractCodeID 
		{ 
			get
			{
				return _lContractCodeID; 
			} 
			set
			{
				// Changing the contract code drops the cached code object, so the next
				// ContractCode access reloads it for the new ID.
				if (value != _lContractCodeID)
				{
					_oContractCode = null;
					_lContractCodeID = value;
				}
			}
		}

		/// <summary>
		/// This property determines whether this contract has generated lump sums or non-usage
		/// items.  The contract can not be deleted once it has been billed.
		/// </summary>
		public bool Billed
		{
			// Billed is true when a lump sum was recorded or the internal flag is set. The
			// contract cannot be deleted once it has been billed.
			get { return this.LastBilledAmount(1) != 0 || _bBilled; }
		}

		public DateTime NextBaseIncreaseDate
		{
			get { return this._dtNextBaseIncreaseDate; }
			set { _dtNextBaseIncreaseDate = value; }
		}

		public DateTime NextMGBaseIncreaseDate
		{
			get { return this._dtNextMGBaseIncreaseDate; }
			set { _dtNextMGBaseIncreaseDate = value; }
		}

		public DateTime NextOvgIncreaseDate
		{
			get { return this._dtNextOvgIncreaseDate; }
			set { _dtNextOvgIncreaseDate = value; }
		}

		public bool RecalcBaseScheduleDates
		{
			get { return _bRecalcBaseScheduleDates; }
			set { _bRecalcBaseScheduleDates = value; }
		}

		public bool RecalcMGBaseScheduleDates
		{
			get { return _bRecalcMGBaseScheduleDates; }
			set { _bRecalcMGBaseScheduleDates = value; }
		}

		public bool RecalcOvgScheduleDates
		{
			get { return _bRecalcOvgScheduleDates; }
			set { _bRecalcOvgScheduleDates = value; }
		}

		public bool RateScheduleChanged
		{
			get { return _bRateScheduleChanged; }
			set { _bRateScheduleChanged = value; }
		}

		public bool OvgRateScheduleIsRenewalType
		{
			get
			{
				return this._OvgRateScheduleIsRenewalType;
			}
			set
			{
				this._OvgRateScheduleIsRenewalType = value;
			}
		}

		public bool BaseRateScheduleIsRenewalType
		{
			get
			{
				return this._BaseRateScheduleIsRenewalType;
			}
			set
			{
				this._BaseRateScheduleIsRenewalType = value;
			}
		}

		public bool MGBaseRateScheduleIsRenewalType
		{
			get
			{
				return this._MGBaseRateScheduleIsRenewalType;
			}
			set
			{
				this._MGBaseRateScheduleIsRenewalType = value;
			}
		}

		public DateTime BaseRateScheduleStartDate
		{
			get
			{
				return this._dtBaseRateScheduleStartDate;
			}
			set
			{
				this._dtBaseRateScheduleStartDate = value;
			}
		}

		public DateTime MGBaseRateScheduleStartDate
		{
			get
			{
	
				return this._dtMGBaseRateScheduleStartDate;
			}
			set
			{
				this._dtMGBaseRateScheduleStartDate = value;
			}
		}

		public DateTime OvgRateScheduleStartDate
		{
			get
			{
				return this._dtOvgRateScheduleStartDate;
			}
			set
			{
				this._dtOvgRateScheduleStartDate = value;
			}
		}

		public int BaseRateScheduleStartDateType
		{
			get
			{
				return this._iBaseRateScheduleStartDateType;
			}
			set
			{
				this._iBaseRateScheduleStartDateType = value;
			}
		}

		public int MGBaseRateScheduleStartDateType
		{
			get
			{
				return this._iMGBaseRateScheduleStartDateType;
			}
			set
			{
				this._iMGBaseRateScheduleStartDateType = value;
			}
		}

		public int NextOvgScheduleDetailID 
		{
			get { return _iNextOvgScheduleDetailID; }
			set { _iNextOvgScheduleDetailID = value; }
		}

		public int NextBaseScheduleDetailID 
		{
			get { return _iNextBaseScheduleDetailID; }
			set { _iNextBaseScheduleDetailID = value; }
		}

		public int NextMGBaseScheduleDetailID
		{
			get { return _iNextMGBaseScheduleDetailID; }
			set { _iNextMGBaseScheduleDetailID = value; }
		}

		public int ChargeMethodID 
		{ 
			get { return _lChargeMethodID; } 
			set { _lChargeMethodID = value; }
		}

		public int ChargeAccountID 
		{ 
			get { return _lChargeAccountID; } 
			set { _lChargeAccountID = value; }
		}

		public int ContractStatusID
		{
			get
			{
				return _lContractStatusID;
			}
			set
			{
				_lContractStatusID = value;
			}
		}

		public int TerminationCodeID
		{
			get
			{
				return _lTerminationCodeID;
			}
			set
			{
				_lTerminationCodeID = value;
			}
		}

		public string OneTimeRemark
		{
			get
			{
				return _sOneTimeRemark;
			}
			set
			{
				_sOneTimeRemark = value;
			}
		}

		public bool PrintOneTimeRemark
		{
			get
			{
				return _bPrintOneTimeRemark;
			}
			set
			{
				_bPrintOneTimeRemark = value;
			}
		}
		#endregion

		#region Sub-Objects
		/// <summary>
		/// Contract meter groups.
		/// </summary>
		public CoSCContractMeterGroups ContractMeterGroups
		{ 
			get 
			{ 
				if(_oContractMeterGroups == null)
				{
					_oContractMeterGroups = new CoSCContractMeterGroups();
				}
				return _oContractMeterGroups; 
			} 
		}

		/// <summary>
		/// Contract misc charges
		/// </summary>
		public CoSCMiscChargeDetails ContractMiscCharges
		{ 
			get 
			{ 
				if(_oContractMiscCharges == null)
				{
					_oContractMiscCharges = new CoSCMiscChargeDetails();
				}
				return _oContractMiscCharges;
			} 
		}

		
		/// <summary>
		/// Contract code for this contract.
		/// </summary>
		public CoSCContractCode ContractCode
		{
			get
			{
				if (_oContractCode == null)
				{
					_oContractCode = new CoSCContractCode();
					// An unset or non-positive contract code ID leaves an empty, unloaded object
					// in place.
					if(_lContractCodeID > 0)
					{
                        _oContractCode.Load(_lContractCodeID, true);
					}
				}
				return _oContractCode;
			}
		}

		/// <summary>
		/// Contract base rate schedule.
		/// </summary>
		public CoSCContractRateSchedules ContractBaseSchedule
		{
			get { return this._oContractBaseSchedule; }
		}
		
		/// <summary>
		/// Contract overage rate schedule.
		/// </summary>
		public CoSCContractRateSchedules ContractOvgSchedule
		{
            get { return this._oContractOvgSchedule; }
		}

		/// <summary>
		/// Contract MG base rate schedule.
		/// </summary>
		public CoSCContractRateSchedules ContractMGBaseSchedule
		{
			get { return this._oContractMGBaseSchedule; }
		}

		/// <summary>
		/// Contract overage minimum.
		/// </summary>
		public ICoSCContractOverageMinimums ContractOverageMinimums
		{
			get
			{
	
				if (this._oContractOverageMinimums == null)
				{
					this._oContractOverageMinimums = new CoSCContractOverageMinimums();
				}
				return this._oContractOverageMinimums;
			}
		}
		#endregion

		#region Other
		/// <summary>
		/// G/L Account protection for misc charge.
		/// </summary>
		public static DG.DB.Utils.Core.CoGLAcctProtection AcctProtection_MiscChargeGLID
		{
			get
			{
				// Loaded once and shared by every instance, because the field is static.
				if (_objAcctProtection_MiscChargeGLID == null)
				{
					_objAcctProtection_MiscChargeGLID = new DG.DB.Utils.Core.CoGLAcctProtection();
					_objAcctProtection_MiscChargeGLID.Load("SCContracts", "MiscChargeGLID");
				}
				return _objAcctProtection_MiscChargeGLID;
			}
		}
	


		/// <summary>
		/// Gets/Sets the dirty flag.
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
			}
		}

		/// <summary>
		/// Default configuration ID.
		/// </summary>
		public int DefaultConfig
		{
			get { return _lDefaultConfigID; }
		}

		/// <summary>
		/// Contract tracking property entry type.
		/// </summary>
		public CoShTGEntryTypes TGProperties
		{
			get
			{
				CoTG objTempTG = null;

				// Creation is tried only once. After a successful create, the flag stops repeated
				// attempts even if the object is later set to null. When the create returns null,
				// the flag stays false, so the next access tries again.
				if (_oTGProperties == null && !_bCreateTGPropertiesCalled)
				{
					objTempTG = new CoTG();

					_oTGProperties = objTempTG.CreateEntryType((int)TGEntryType.TG_ET_MEASURE,
						DG.Utils.Consts.DialogOpenMode.CO_OPENADDNEW,
						505, TrackingValueGroupID, TrackingConfigID, (int)TrackingInputs.TI_CONTRACT, _lngContractID);

					if (_oTGProperties != null)
					{
						_oTGProperties.Parent = this;
						_bCreateTGPropertiesCalled = true;
						// Remembers the configuration the entry type was created with, so the
						// TrackingConfigID setter can tell a default from a changed configuration.
						this._lDefaultConfigID = _oTGProperties.TrackingConfigID;
					}

					objTempTG = null;
				}

				return _oTGProperties;
			}
		}

		
		/// <summary>
		/// Tracking configuration id for the contract.
		/// </summary>
		public int TrackingConfigID
		{
			get
			{
               // Always read from the database, not from the cached TG object, so it reflects the
               // saved value only.
               return DG.DB.Connection.GetSingleDBValueNZInt("ShTrackingConfigID", "SCContracts", "ContractID = " + this._lngContractID.ToString());
			}

			set
			{
				CoTG objTempTG = null;

				// -1 clears the tracking properties without creating new ones.
				if (value == -1)
				{
					_oTGProperties = null;
					return;
				}

				if (value == _lDefaultConfigID)
				{
				if (_oTGProperties != null)
					{
						// With the default configuration, entries are rebuilt only if the current
						// object was built for another configuration, which keeps entries already
						// entered.
						if (_oTGProperties.TrackingConfigID != _lDefaultConfigID)
						{
							objTempTG = new CoTG();
							_oTGProperties = objTempTG.CreateEntryType((int)TGEntryType.TG_ET_MEASURE,
								DG.Utils.Consts.DialogOpenMode.CO_OPENADDNEW,
								505, this.TrackingValueGroupID, value, (int)TrackingInputs.TI_CONTRACT, _lngContractID);

							if (_oTGProperties != null)
							{
								_oTGProperties.Parent = this;
							}
						}
					}
					else
					{
						 objTempTG = new CoTG();
						_oTGProperties = objTempTG.CreateEntryType((int)TGEntryType.TG_ET_MEASURE,
							DG.Utils.Consts.DialogOpenMode.CO_OPENADDNEW,
							505, this.TrackingValueGroupID, value, (int)TrackingInputs.TI_CONTRACT, _lngContractID);

						if (_oTGProperties != null)
						{
							_oTGProperties.Parent = this;
						}
					}
				}
				else
				{
					objTempTG = new CoTG();

					// A non-default configuration is created with a value group of -1 and is not
					// linked to this contract as its parent, unlike the other branches.
					_oTGProperties = objTempTG.CreateEntryType((int)TGEntryType.TG_ET_MEASURE,
						DG.Utils.Consts.DialogOpenMode.CO_OPENADDNEW,
						505, -1, value, (int)TrackingInputs.TI_CONTRACT, _lngContractID);
				}

				if (_oTGProperties != null)
				{
					_bCreateTGPropertiesCalled = true;
				}

				objTempTG = null;
			}
		}

		/// <summary>
		/// The lease contract ID of which this id is linked to.
		/// </summary>
		public int LinkID 
		{
			get { return _lTempContractID; }
		}

		/// <summary>
		/// LeaseID linked to this contract.
		/// </summary>
		public int LeaseID
		{
			get
			{
				if(_objContractLease != null )
				{
					return _objContractLease.LeaseID;
				}
				return DG.DB.Utils.Basic.IDNull;
			}
		}

		/// <summary>
		/// The contract lease data object.
		/// </summary>
		public CoSCContractLease ContractLease
		{
			get { return _objContractLease; }
		}

		/// <summary>
		/// Contract details
		/// </summary>
		public CoSCContractDetails Details
		{
			get
			{
				if(_objDetails == null)
				{
					_objDetails = new CoSCContractDetails();
				}
				return _objDetails;
			}
		}

		/// <summary>
		/// Contract ID for this contract.
		/// </summary>
		public int ContractID
		{
			get { return _lngContractID; }
		}

		/// <summary>
		/// CoObject interface method.
		/// </summary>
		public int ID
		{
			get { return _lngContractID; }
		}


		/// <summary>
		/// CoObject interface method.
		/// </summary>
		public string TextID
		{
			get { return this.ContractNumber; }
		}

		/// <summary>
		/// CoObject interface method.
		/// </summary>
		public string Description
		{
			get { return ""; }
		}

		/// <summary>
		/// Sets/Gets the misc charge amount on a contract.
		/// </summary>
		public DG.DB.currency MiscChargeAmount
		{
			get
			{
				return _curMiscChargeAmount;
			}
			set
			{
				// Currency values are rounded on assignment, so stored amounts never carry
				// sub-cent fractions.
				_curMiscChargeAmount = DG.Utils.Numeric.RoundCurrency(value);
			}
		}

		// deferred revenue amount
		/// <summary>
		/// Unearned Revenue balance for this contract.
		/// </summary>
		public DG.DB.currency UnearnedBalance
		{
			get
			{
				return _cUnearnedBalance;
			}
			set
			{
				_cUnearnedBalance = DG.Utils.Numeric.RoundCurrency(value);
			}
		}

		/// <summary>
		/// Unearned Revenue Lease balance for this contract.
		/// </summary>
		public DG.DB.currency UnearnedLeaseBalance
		{
			get { return _cUnearnedLeaseBalance; }
		}

		/// <summary>
		/// Unearned Revenue Interest balance for this contract.
		/// </summary>
		public DG.DB.currency UnearnedInterestBalance
		{
			get { return _cUnearnedInterestBalance; }
		}

		/// <summary>
		/// Unearned Revenue Lease Post Term balance for this contract.
		/// </summary>
		public DG.DB.currency UnearnedLeasePostTermBalance
		{
			get { return _cUnearnedLeasePostTermBalance; }
		}

		// remaining hours for the contract (Only for service hour based contracts)
		/// <summary>
		/// Remaining hours for this contract.
		/// </summary>
		public double RemainingHours
		{
			get
			{
				return _dblRemainingHours;
			}
			set
			{
                // Hours are rounded with currency rounding, so they are kept to currency
                // precision.
                _dblRemainingHours = (double)DG.Utils.Numeric.RoundCurrency((DG.DB.currency)value);
			}
		}

		
		/// <summary>
		/// Bill For Services services minimum spend balance
		/// </summary>
		public DG.DB.currency BSAMinimumBalance
		{
			get { return _curBSAMinimumBalance; }
			set { _curBSAMinimumBalance = DG.Utils.Numeric.RoundCurrency(value); }
		}

		
		/// <summary>
		/// Bill For Services services minimum amount to bill
		/// </summary>
		public DG.DB.currency BSAMinimumBilling
		{
			get { return _curBSAMinimumBilling; }
			set { _curBSAMinimumBilling = DG.Utils.Numeric.RoundCurrency(value); }
		}

		
		/// <summary>
		/// Contract contact id.
		/// </summary>
		public int ContactID
		{
			get
			{
				return _lContactID;
			}
			set
			{
				_lContactID = value;
			}
		}

		/// <summary>
		/// Note id for the note linked with the contract.
		/// </summary>
		public int NoteID
		{
			get
			{
				return _lNoteID;
			}
			set
			{
				_lNoteID = value;
			}
		}

		/// <summary>
		/// Note flag for the note linked with the contract.
		/// </summary>
		public int NoteFlag
		{
			get
			{
				return _lNoteFlag;
			}
			set
			{
				_lNoteFlag = value;
			}
		}

		private List<DateTime> _dtMeterGroupOverageCycleDates;
		/// <summary>
		/// Overage cycle dates used for the meter groups, built once and cached until the setter
		/// replaces the list. Returns null when no overage billing cycle ID is set. Dates run from
		/// the overage billing start date, or the last overage billing date when no start date is
		/// set, up to a cutoff. The cutoff is the expiration date, pushed one day past the base or
		/// overage billed-thru date when either is later.
		/// </summary>
		public List<DateTime> MeterGroupOverageCycleDates
		{
			get
			{
				if (_dtMeterGroupOverageCycleDates != null)
				{
					return _dtMeterGroupOverageCycleDates;
				}
				List<DateTime> results = null;
				DateTime dtStartDate = OverageBillingStartDate;
				int lCycleMonthCount = 0;
				int lDays = 0;
				int lCycleCount = 0;
				// Upper bound on the cycle count, set once the starting count is known.
				int lMaxDays = 0;
				if (OverageBillingCycleID > 0)
				{
					if (dtStartDate == DG.DB.Utils.Basic.DateNull)
					{
						dtStartDate = OverageLastBillingDate;
					}

					// A cycle with both months and days set gets an empty list here. But the
					// cached list below is still built and returned in that case, so this empty
					// list is replaced.
					if(OverageBillingCycle.NumberOfMonths() > 0 && OverageBillingCycle.Days > 0)
					{
						results = new List<DateTime>();
					}
					else if (OverageBillingCycle.NumberOfMonths() > 0)
					{
						DateTime dtMaxDate = OverageLastBillingDate;
						// With more than one meter group, the month count stops at the earliest
						// last billing date among groups on a different, set overage cycle. Groups
						// on the contract's own cycle or with no cycle are skipped.
						if (_oContractMeterGroups.Count > 1)
						{
							for (int idx = 0; idx < _oContractMeterGroups.Count; idx++)
							{
								if (_oContractMeterGroups[idx].OverageBillingCycleID != DG.DB.Utils.Basic.IDNull
									&& _oContractMeterGroups[idx].OverageBillingCycleID != OverageBillingCycleID
									&& _oContractMeterGroups[idx].OverageLastBillingDate < dtMaxDate)
								{
									dtMaxDate = _oContractMeterGroups[idx].OverageLastBillingDate;
								}
							}
						}
						// Whole months already billed, counted from the start date. For example, a
						// start of Jan 1 and a last billing of Apr 1 give 3, so the first listed
						// date is the start date moved 3 monthly cycles ahead.
						lCycleMonthCount = DG.Utils.DateUtils.MonthDiff(dtStartDate, dtMaxDate);
					}
					else if (OverageBillingCycle.Days > 0)
					{
						// For day-based cycles, the count of full cycles already billed. For
						// example, 95 days on a 30-day cycle gives 3.
						lDays = OverageLastBillingDate.Subtract(dtStartDate).Days;
						lCycleCount = lDays / OverageBillingCycle.Days;
					}

					// Caps the list for contracts with no expiration date. ExpDateEx then returns
					// the SQL Server maximum date, and without this cap the loops below would run
					// up to that date. The cap is 30 cycles past the starting cycle count, despite
					// the variable's name.
					lMaxDays = lCycleCount + 30;

					// Always true at this point, because a non-null cache returns at the top of
					// the getter.
					if(_dtMeterGroupOverageCycleDates == null)
					{
						_dtMeterGroupOverageCycleDates = new List<DateTime>();
						DateTime dtMax = ExpDateEx;
						// Moves the cutoff past any date already billed, so cycles billed after
						// expiration are still listed.
						if (dtMax < this.BaseBilledThruDate)
						{
							dtMax = this.BaseBilledThruDate.AddDays(1);
						}

						if (dtMax < this.OverageBilledThruDate)
						{
							dtMax = this.OverageBilledThruDate.AddDays(1);
						}

						// Month-based path. The first date is computed with AddMonthlyCycleCount.
						// Later dates add the growing cycle count to the month offset through
						// AddCycleCount, each time from the original start date rather than
						// stepping from the previous date.
						if(lCycleMonthCount > 0)
						{
							DateTime dtCheckDate = dtStartDate;
							// This overwrites the value just assigned on the previous line.
							dtCheckDate = OverageBillingCycle.AddMonthlyCycleCount(dtStartDate, lCycleMonthCount, 0);
							while (dtCheckDate < dtMax)
							{
								if (ExpDateEx == DG.Utils.Consts.SQLSERVER_MAX_DATE && lCycleCount > lMaxDays)
								{
									break;
								}
								_dtMeterGroupOverageCycleDates.Add(dtCheckDate);
								lCycleCount++;
								dtCheckDate = OverageBillingCycle.AddCycleCount(dtStartDate, lCycleMonthCount + lCycleCount);
							}
						}
						else
						{
							// Day-based path, or a month-based cycle with a zero month difference.
							// A date is added only while the start of the next cycle is still
							// before the cutoff, so the cycle running past the cutoff is left out.
							while (OverageBillingCycle.AddCycleCount(dtStartDate, lCycleCount + 1) < dtMax)
							{
								if ( ExpDateEx == DG.Utils.Consts.SQLSERVER_MAX_DATE && lCycleCount > lMaxDays)
								{
									break;
								}
								_dtMeterGroupOverageCycleDates.Add(OverageBillingCycle.AddCycleCount(dtStartDate, lCycleCount));
								lCycleCount++;
							}
						}
					}
					results = _dtMeterGroupOverageCycleDates;
				}
				else if(_dtMeterGroupOverageCycleDates != null)
				{
					// Without an overage billing cycle, null is returned even when a cached list
					// exists. The cache itself is not cleared.
					results = null;
				}
				return results;
			}
			set { _dtMeterGroupOverageCycleDates = value; }
		}

		/// <summary>
		/// Contract overage billing cycle object, loaded from the overage billing cycle id.
		/// </summary>
		public CoSCBillingCycle OverageBillingCycle
		{
			get
			{
				CoSCBillingCycle oCycle = null;

				if (OverageBillingCycleID > 0)
				{
					// Reloads the cycle when the ID changes. With no ID, null is returned, but the
					// stale cached object is kept here, unlike the renewal and base cycles, which
					// clear theirs.
					if (_oOverageCycle == null || _oOverageCycle.ID != OverageBillingCycleID)
					{
						_oOverageCycle = new CoSCBillingCycle();
						_oOverageCycle.Load(OverageBillingCycleID);
					}
					oCycle = _oOverageCycle;
				}
				return oCycle;
			}
		}

		/// <summary>
		/// Contract renewal cycle object, loaded from the renewal cycle id.
		/// </summary>
		public CoSCBillingCycle RenewalCycle
		{
			get
			{
				CoSCBillingCycle oCycle = null;

				if (RenewalCycleID > 0)
				{
					if (_oRenewalCycle == null || _oRenewalCycle.ID != RenewalCycleID)
					{
						_oRenewalCycle = new CoSCBillingCycle();
						_oRenewalCycle.Load(RenewalCycleID);
					}
					oCycle = _oRenewalCycle;
				}
				else
				{
					_oRenewalCycle = null;
				}
				return oCycle;
			}
		}

		/// <summary>
		/// Contract base billing cycle object, loaded from the base billing cycle id.
		/// </summary>
		public CoSCBillingCycle BaseBillingCycle
		{
			get
			{
				CoSCBillingCycle oCycle = null;

				if (BaseBillingCycleID > 0)
				{
					if (_oBaseBillingCycle == null || _oBaseBillingCycle.ID != BaseBillingCycleID)
					{
						_oBaseBillingCycle = new CoSCBillingCycle();
						_oBaseBillingCycle.Load(BaseBillingCycleID);
					}
					oCycle = _oBaseBillingCycle;
				}
				else
				{
					_oBaseBillingCycle = null;
				}
				return oCycle;
			}
		}

		/// <summary>
		/// Contract bill for services base billing cycle object, loaded from the BSA base billing cycle id.
		/// </summary>
		public CoSCBillingCycle BSABaseBillingCycle
		{
			get
			{
				CoSCBillingCycle oCycle = null;

				if (BSABaseBillingCycleID > 0)
				{
					if (_oBSABaseBillingCycle == null || _oBSABaseBillingCycle.ID != BSABaseBillingCycleID)
					{
						_oBSABaseBillingCycle = new CoSCBillingCycle();
						_oBSABaseBillingCycle.Load(BSABaseBillingCycleID);
					}
					oCycle = _oBSABaseBillingCycle;
				}
				else
				{
					_oBSABaseBillingCycle = null;
				}
				return oCycle;
			}
		}
	#endregion
	#endregion
	#endregion
		#region Data Caching

		private bool bQueried_HasValidBillingsOrAccruals;
		private int lID_HasValidBillingsOrAccruals;
		private bool bExists_AccrualAcctsExist;
		private bool bQueried_AccrualAcctsExist;
		private int lLastBaseDistributionCodeID_AccrualAcctsExist;
		private int lGLID_BillingDiscAcctsExist;
		private bool bQueried_BillingDiscAcctsExist;
		private int ID_BillingDiscAcctsExist;
		private bool bQueried_LastBilledAmount;
		private int lAccumCopies_GetExpCopiesAccumCopiesFromDB;
		private bool bQueried_GetExpCopiesAccumCopiesFromDB;

		#endregion
	}
}
