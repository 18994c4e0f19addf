/*
 * Represents one line of a contract: an equipment or item line, a child sublease line, or a repair
 * line. It holds the line's dates, rates, billed-through and accrued-through dates, proration
 * settings, meter reading groups and lease terms. Load fills it from a result set and Save writes
 * it back to SCContractDetails, as an update when it has an ID and an insert otherwise. Assign and
 * Clone copy a line, and SetToCopyMode then clears or moves its billing state for a copy or a
 * renewal. Related objects such as equipment, item, misc charges, item limits, meter groups and
 * tracking properties are built lazily on first access. Child lines point to their parent line and
 * to positions in the parent contract's Details collection.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;

using DG.DB;
using DG.DB.Utils;
using DG.Utils;
using DG.Tracking.DB;
using DG.Exceptions;


using static DG.DB.Utils.Basic;

namespace DG.EA.BL
{
    using DG.Environment;
    /// <summary>
    /// The ProgId attribute lets COM clients create this class under that name.
    /// </summary>
    [System.Runtime.InteropServices.ProgId("CoSCContractDetail_NET.CoSCContractDetail")]
    public class CoSCContractDetail : DG.Utils.ICoCollectable, ICoDirtyable, DG.Utils.IClonableObject, ICoSCContractBaseRateScheduler, ITGParent
    {
        /// <summary>
        /// Passed to MessageStringGet as the resource group name, so every validation message below
        /// is looked up under this class's key.
        /// </summary>
        private const string ME_NAME = "CoSCContractDetail";

        /// <summary>ContractDetailTypeID: a service (equipment) line, a lease (sublease) line, or a repair agreement line.</summary>
        public enum enumCDType { cdServiceAgreement = CONTRACTDETAILTYPES.EQUIPMENT, cdLease = CONTRACTDETAILTYPES.SUBLEASE, cdRepairAgreement = 3 }

        /// <summary>
        /// Equipment and item numbers are kept side by side, and EquipmentItemNumberForGUI picks
        /// one of them according to IsEquipmentDetail.
        /// </summary>
        private string _strEquipmentNumber = string.Empty;
        private string _strItemNumber = string.Empty;

        /// <summary>
        /// Writing LocationID through its property clears the cached location name, so LocationName
        /// queries again for the new customer.
        /// </summary>
        private int _lLocationID;
        /// <summary>
        /// Filled lazily by the ServiceHourCodeID getter from the line's SLA code when nothing has
        /// been assigned.
        /// </summary>
        private int _iServiceHourCodeID;
        /// <summary>
        /// Dirty flag for this line's own fields. The public IsDirty setter can only raise it. Only
        /// Load resets it to false, and Assign copies it from the source.
        /// </summary>
        private bool _bIsDirty;
        /// <summary>
        /// While true, GetStartMeterReadingGroup returns the cached group without loading or
        /// rebuilding one, so a save in progress does not trigger database reads.
        /// </summary>
        private bool _bSaving;

        /// <summary>
        /// Equipment is built on first access to the Equipment property. Item and amortization
        /// schedule are handled the same way by their own properties.
        /// </summary>
        private CoSCEquipment _oEquipment;
        private CoICItem _oItem;
        private CoSCContractAmortization _oAmortizationSchedule;

        /// <summary>
        /// Stays IDNull until the line is saved. Save inserts when this is not positive and then
        /// stores the new key. SetToCopyMode puts it back to IDNull so a copy is inserted as a new
        /// row.
        /// </summary>
        private int _lContractDetailID;

        /// <summary>
        /// The object is loaded lazily from the matching ID field by GetStartMeterReadingGroup.
        /// Assign clones it and SetToCopyMode replaces it.
        /// </summary>
        private CoMTMeterReadingGroup _oStartMeterReadingGroup;
        private int _lStartMeterReadingGroupID;
           
        /// <summary>
        /// Loaded lazily from the matching ID by GetEndMeterReadingGroup, but only when an end
        /// meter reading date is set.
        /// </summary>
        private CoMTMeterReadingGroup _oEndMeterReadingGroup;
        private int _lEndMeterReadingGroupID;

        /// <summary>
        /// Pending actions on end meter reading groups, held as IDs, with IDNull meaning nothing
        /// pending. Assign copies the decouple and delete entries, and SetToCopyMode clears them.
        /// </summary>
        private int _iEndMeterReadingGroupIDToBeDeCoupled = DG.DB.Utils.Basic.IDNull;
        private int _iEndMeterReadingGroupIDToBeDeCoupledAndInvalidated = DG.DB.Utils.Basic.IDNull;
        private int _iEndMeterReadingGroupIDToBeDeleted = DG.DB.Utils.Basic.IDNull;

        /// <summary>
        /// All dates start as DateNull. End dates are exclusive: the display strings show one day
        /// less than the stored value.
        /// </summary>
        private System.DateTime _dStartDate = DateNull;
        private System.DateTime _dBillStartDate = DateNull;
        private System.DateTime _dStartMeterReadingDate = DateNull;
        private System.DateTime _dEndDate = DateNull;
        private System.DateTime _dBillEndDate = DateNull;
        private System.DateTime _dEndMeterReadingDate = DateNull;

        /// <summary>
        /// Start and end proration settings. The auto-calc flags default to true and the amounts to
        /// zero, and each setter marks the line dirty.
        /// </summary>
        private bool _bProrateStart;
        private bool _bProrateStartBillNow;
        private bool _bProrateStartAutoCalc = true;
        private currency _cProrateStartAmount = 0;
        private bool _bProrateEnd;
        private bool _bProrateEndBillNow;
        private bool _bProrateEndAutoCalc = true;
        private currency _cProrateEndAmount = 0;

        /// <summary>
        /// Display strings, rebuilt from the dates by SetStartDateForGUICache and
        /// SetEndDateForGUICache. They hold "---" for an unset date.
        /// </summary>
        private string _strStartDateForGUI = string.Empty;
        private string _strBillStartDateForGUI = string.Empty;
        private string _strEndDateForGUI = string.Empty;
        private string _strBillEndDateForGUI = string.Empty;
        /// <summary>
        /// Cached by SetIsCurrentCache. It is true while EndDate is unset or later than today.
        /// </summary>
        private bool _bIsCurrent = true;
        private bool _bDeleted;

        /// <summary>
        /// Billed-through and accrued-through dates. The non-Initial values come from Load and are
        /// not written by Save. The Initial values are persisted and mark the line dirty when they
        /// change. The *Ex properties prefer the non-Initial value.
        /// </summary>
        private System.DateTime _dBaseBilledThruDate = DateNull;
        private System.DateTime _dBaseBilledThruDateInitial = DateNull;
        private System.DateTime _dBaseBillingCycledThruDate = DateNull;
        private System.DateTime _dOverageBilledThruDate = DateNull;
        private System.DateTime _dOverageBilledThruDateInitial = DateNull;
        private System.DateTime _dBaseAccruedThruDate = DateNull;
        private System.DateTime _dBaseAccruedThruDateInitial = DateNull;
        private System.DateTime _dBaseAccrualCycledThruDate = DateNull;

        /// <summary>
        /// Display strings built by SetBaseBilledThruForGUI and the matching overage and accrual
        /// helpers.
        /// </summary>
        private string _strBaseBilledThruForGUI = string.Empty;
        private string _strOverageBilledThruForGUI = string.Empty;
        private string _strBaseAccruedThruForGUI = string.Empty;

        /// <summary>
        /// Unearned balances are read-only to callers. Load and Assign fill them, and SetToCopyMode
        /// zeroes them.
        /// </summary>
        private currency _cUnEarnedBalance = 0;
        private currency _cUnEarnedLeaseBalance = 0;
        private currency _cUnEarnedInterestBalance = 0;
        private currency _cUnEarnedLeasePostTermBalance = 0;

        /// <summary>
        /// Base rate schedule, created once by ContractBaseSchedule_Load. Assign shares the same
        /// instance between copies.
        /// </summary>
        private CoSCContractRateSchedules _oContractBaseSchedule;
        private CoSCMiscChargeDetails _oContractDetailMiscCharges;
        /// <summary>
        /// Child lines such as subleases. They are added here by Load when a row names a parent
        /// index.
        /// </summary>
        private CoSCContractDetails _oChildrenContractDetails;
        private bool _bRecalcBaseScheduleDates;
        private bool _bBaseRateScheduleIsRenewalType;
        private int _iBaseRateScheduleStartDateType;
        private System.DateTime _dtBaseRateScheduleStartDate = DateNull;
        private System.DateTime _dtNextBaseIncreaseDate = DateNull;
        private int _lNextBaseScheduleDetailID;
        private bool _bRateUpdated;
        private int _lTerminationCodeID;

        /// <summary>
        /// Positions of this line's children inside the parent contract's Details collection.
        /// Assign rebuilds the list and checks each index against the contract.
        /// </summary>
        public List<int> ChidrenContractDetailIndexes = new List<int>();
        /// <summary>
        /// Position of this line in the parent contract's Details collection. It stays
        /// INDEX_INVALID until Load or a caller sets it, and Assign rejects children still holding
        /// that value.
        /// </summary>
        public int MyIndexInTheDetailsCollectionOfTheContract { get; set; } = Consts.INDEX_INVALID;
        /// <summary>
        /// Key built at the end of Load from the detail ID, equipment ID and item ID through
        /// MakeRandomKey.
        /// </summary>
        private string _strBookmark = "";
        public int BillingEquipmentIndex { get; set; } = Consts.INDEX_INVALID;

        public int EquipmentID { get; set; }
        public int EquipItemID { get; set; }
        public int ItemID { get; set; }
        public int NoteID { get; set; }
        public int NoteFlag { get; set; }
        public int NoteCount { get; set; }
        public string SerialNumber { get; set; } = string.Empty;
        public string EquipItem { get; set; } = string.Empty;
        public string EquipItemDesc { get; set; } = string.Empty;
        public string ItemDesc { get; set; } = string.Empty;
        public string LocationRemarks { get; set; } = string.Empty;
        public string Make { get; set; } = string.Empty;
        public string Model { get; set; } = string.Empty;
        /// <summary>
        /// Defaults to one unit for a new line.
        /// </summary>
        public double Quantity { get; set; } = 1.0;
        public currency UnitBaseRate { get; set; } = 0;
        public currency BaseRate { get; set; } = 0;
        public string IPAddress { get; set; } = string.Empty;
        public string MACAddress { get; set; } = string.Empty;
        public int BillCodeID { get; set; }
        public string BillCode { get; set; } = string.Empty;
        public int TaxCodeID { get; set; }
        public int TaxExemptCodeID { get; set; }
        public bool Taxable { get; set; }
        public bool OverrideTaxable { get; set; }
        /// <summary>
        /// Branch, division and balance sheet group IDs start as IDNull until Load or a caller
        /// assigns them.
        /// </summary>
        public int BranchID { get; set; } = DG.DB.Utils.Basic.IDNull;
        public string BranchName { get; set; } = string.Empty;
        public int DivisionID { get; set; } = DG.DB.Utils.Basic.IDNull;
        public int BalanceSheetGroupID { get; set; } = DG.DB.Utils.Basic.IDNull;
        public int LeaseBalanceSheetGroupID { get; set; } = DG.DB.Utils.Basic.IDNull;
        public bool UseContractLease { get; set; }
        public bool SyncLocationAddress { get; set; }
        /// <summary>
        /// Cache for LocationName, filled from Load, ReLoadAddress, or a lazy query on ARCustomers.
        /// </summary>
        private string _strLocationName = string.Empty;
        public string Address { get; set; } = string.Empty;
        public string City { get; set; } = string.Empty;
        public string State { get; set; } = string.Empty;
        public string Zip { get; set; } = string.Empty;
        public string Country { get; set; } = string.Empty;
        public int SLACodeID { get; set; }
        public int BaseDistributionCodeID { get; set; }
        public int ParentContractID { get; set; }
        public int LastEndMeterReadingCheckTickCount { get; set; }
        public int TrackingValueGroupID { get; set; }
        public bool IsCustomDistributionCode { get; set; }
        public int CustomBaseDistributionCodeID { get; set; }
        public CoSCContractOverageMinimumDetails ContractOverageMinimumDetails { get; set; }

        /// <summary>
        /// Setting this property stores the value directly. Reading it can query the database.
        /// </summary>
        public int ServiceHourCodeID
        {
            get
            {
                // Lazy fill: when no service hour code is held but an SLA code is, the code is
                // read from SCSLACodes for that SLA. For example, SLACodeID 7 produces the filter
                // "SLACodeID = 7", and the result is cached for later reads.
                if (_iServiceHourCodeID == IDNull && SLACodeID != IDNull)
                {
                    _iServiceHourCodeID = Connection.GetSingleDBValueInt("ServiceHourCodeID", "SCSLACodes", "SLACodeID = " + SLACodeID.ToString());
                }
                return _iServiceHourCodeID;
            }
            set
            {
                _iServiceHourCodeID = value;
            }
        }

        private bool _bCreateTGPropertiesCalled = false;
        /// <summary>
        /// Exposes the flag that Save checks before it saves custom tracking properties.
        /// </summary>
        public bool CreateTGPropertiedCalled 
        {
            get
            {
                return _bCreateTGPropertiesCalled;
            }
            set
            {
                _bCreateTGPropertiesCalled = value;
            } 
        }

        private int _iLeaseDetailID = IDNull;
        /// <summary>
        /// Read-only. Load sets it from the ContractLeaseDetailID column, and GetLeaseDetail and
        /// GetLeaseDetailIndex match on it.
        /// </summary>
        public int LeaseDetailID
        {
            get { return _iLeaseDetailID; }
        }

        /// <summary>
        /// IDNull means the line has no parent. Save writes the ParentContractDetailID column only
        /// when this is not IDNull.
        /// </summary>
        private int _iParentContractDetailID = IDNull;

        private string _sSubLeaseNumberMajor = string.Empty;
        /// <summary>
        /// The minor part starts at "01". SubLeaseNumber joins major and minor with a dash, so
        /// major "3" gives "3-01".
        /// </summary>
        private string _sSubLeaseNumberMinor = "01";

        private currency _cLeaseRate = 0d;

        /// <summary>
        /// New lines start as type 1, which SetToCopyMode treats as a rental line. Type 2 is
        /// handled as a lease.
        /// </summary>
        private int _iContractDetailTypeID = 1;

        private DateTime _dtLeasePaymentStartDate = DateNull;
        private DateTime _dtLeasePaymentEndDate = DateNull;

        private int _iLeaseTerminationCodeID = IDNull;

        private string _sAssetNumber = string.Empty;

        /// <summary>
        /// Cached by GetLeaseDetail once a matching contract lease detail is found.
        /// </summary>
        private CoSCContractLeaseDetail _oLeaseDetail;

        public CoSCContractLeaseDetail LeaseDetail
        {
            get
            {
                return _oLeaseDetail;
            }
            set
            {
                _oLeaseDetail = value;
            }
        }

        public string AssetNumber
        {
            get { return _sAssetNumber; }
            set { _sAssetNumber = value; }
        }

        /// <summary>
        /// Instance number of the same equipment or item within the contract. The fractional digits
        /// act as the child portion.
        /// </summary>
        private double _dblDetailInstance;

        public double DetailInstance
        {
            get
            { 
                return _dblDetailInstance;
            }
            set
            {
                _dblDetailInstance = value;
            }
        }

        public int DetailInstanceChildPortion
        {
            get
            {
                // Splits the default string form of DetailInstance on "." and parses the digits
                // after it. For example, 2.3 gives "3" and returns 3, 2.03 gives "03" and also
                // returns 3, and 2.0 prints as "2" and returns 0.
                string[] arrSplit = DetailInstance.ToString().Split(".".ToCharArray());
                if (arrSplit.Length > 1)
                {
                    return Convert.ToInt32(arrSplit[1]);
                }
                else
                {
                    return 0;
                }
            }
        }

        public int LeaseTerminationCodeID { get { return _iLeaseTerminationCodeID; } set { _iLeaseTerminationCodeID = value; } }

        /// <summary>
        /// Earlier of StartDate and BillStartDate, compared as raw values with no check for
        /// DateNull.
        /// </summary>
        public DateTime MinStartDate
        {
            get
            {
                // A StartDate equal to BillStartDate falls to the else branch, which returns the
                // same value anyway.
                if (StartDate < BillStartDate)
                {
                    return StartDate;
                }
                else
                {
                    return BillStartDate;
                }
            }
        }

        /// <summary>
        /// Later of EndDate and BillEndDate, but only when EndDate is set. An open-ended line
        /// reports SQLSERVER_MAX_DATE whatever BillEndDate holds.
        /// </summary>
        public DateTime MaxEndDate
        {
            get
            {
                if (EndDate != DateNull)
                {
                    if (EndDate > BillEndDate)
                    {
                        return EndDate;
                    }
                    else
                    {
                        return BillEndDate;
                    }
                }

                return Consts.SQLSERVER_MAX_DATE;
            }
        }

        private bool _bHasBeenAddedToDetailsCollectionOfTheContract;

        /// <summary>
        /// Plain flag carried across by Assign and not otherwise changed in this class.
        /// </summary>
        public bool HasBeenAddedToDetailsCollectionOfTheContract
        {
            get { return _bHasBeenAddedToDetailsCollectionOfTheContract; }
            set { _bHasBeenAddedToDetailsCollectionOfTheContract = value; }
        }

        public int ContractDetailTypeID
        {
            get
            {
                return _iContractDetailTypeID;
            }
            set
            {
                _iContractDetailTypeID = value;
            }
        }

        private CoSCContractDetail _oParentContractDetail;

        /// <summary>
        /// Linking a child to its parent also copies the parent's ContractDetailID. The value must
        /// therefore be non-null, because its ID is read at once.
        /// </summary>
        public CoSCContractDetail ParentContractDetail
        {
            get { return _oParentContractDetail; }
            set
            {
                _oParentContractDetail = value;
                // Load overwrites this copied ID with the stored ParentContractDetailID column
                // right after calling this setter.
                this.ParentContractDetailID = _oParentContractDetail.ContractDetailID;
            }
        }

        public int ParentContractDetailID
        {
            get
            {
                return _iParentContractDetailID;
            }
            set
            {
                _iParentContractDetailID = value;
            }
        }

        /// <summary>
        /// Combined sublease number. The overlap check among siblings uses it to recognise the line
        /// itself.
        /// </summary>
        public string SubLeaseNumber { get { return _sSubLeaseNumberMajor + "-" + _sSubLeaseNumberMinor; } }

        public string SubLeaseNumberMajor
        {
            get
            {
                return _sSubLeaseNumberMajor;
            }
            set
            {
                _sSubLeaseNumberMajor = value;
            }
        }

        public string SubLeaseNumberMinor
        {
            get
            {
                return _sSubLeaseNumberMinor;
            }
            set
            {
                _sSubLeaseNumberMinor = value;
            }
        }

        private int _iLeaseMonthlyTerms;
        /// <summary>
        /// Nullable backing fields. The getters return 0 when nothing has been set, and Assign
        /// copies through the getters, so a null becomes 0 on the copy.
        /// </summary>
        private double? _dLeaseAmountFinanced;
        private double? _dLeasePaymentAmount;

        public int LeaseMonthlyTerms
        {
            get
            {
                return _iLeaseMonthlyTerms;
            }
            set
            {
                _iLeaseMonthlyTerms = value;
            }
        }

        public double LeaseAmountFinanced
        {
            get
            {
                return _dLeaseAmountFinanced ?? 0d;
            }
            set
            {
                _dLeaseAmountFinanced = value;
            }
        }

        public double LeasePaymentAmount
        {
            get
            {
                return _dLeasePaymentAmount ?? 0d;
            }
            set
            {
                _dLeasePaymentAmount = value;
            }
        }

        public currency LeaseRate
        {
            get
            {
                return _cLeaseRate;
            }
            set
            {
                _cLeaseRate = value;
            }
        }

        private double _dLeaseRateFactor;
        private double _dLeaseInterestRate;
        private bool _bCombineWithParentBaseAmount;
        private double _dLeasePrincipalBalance;

        public double LeaseRateFactor
        {
            get
            {
                return _dLeaseRateFactor;
            }
            set
            {
                _dLeaseRateFactor = value;
            }
        }

        public double LeaseInterestRate
        {
            get
            {
                return _dLeaseInterestRate;
            }
            set
            {
                _dLeaseInterestRate = value;
            }
        }

        public bool CombineWithParentBaseAmount
        {
            get
            {
                return _bCombineWithParentBaseAmount;
            }
            set
            {
                _bCombineWithParentBaseAmount = value;
            }
        }

        public double LeasePrincipalBalance
        {
            get
            {
                return _dLeasePrincipalBalance;
            }
            set
            {
                _dLeasePrincipalBalance = value;
            }
        }

        public DateTime LeasePaymentStartDate
        {
            get
            {
                return _dtLeasePaymentStartDate;
            }
            set
            {
                _dtLeasePaymentStartDate = value;
            }
        }

        public DateTime LeasePaymentEndDate
        {
            get
            {
                return _dtLeasePaymentEndDate;
            }
            set
            {
                _dtLeasePaymentEndDate = value;
            }
        }

        public DateTime StartDateEx(DateTime dContactStartDate)
        {
            if (StartDate != DateNull & StartDate >= dContactStartDate)
            {
                return StartDate;
            }
            return dContactStartDate;
        }

        /// <summary>
        /// Same clamping as StartDateEx, applied to BillStartDate.
        /// </summary>
        public DateTime BillStartDateEx(DateTime dContactStartDate)
        {
            if (BillStartDate != DateNull & BillStartDate >= dContactStartDate)
            {
                return BillStartDate;
            }
            return dContactStartDate;
        }

        /// <summary>
        /// Effective end within a contract. It returns the line's EndDate only when that is set and
        /// not after the contract expiration given, and otherwise returns the contract expiration.
        /// </summary>
        public DateTime EndDateEx(DateTime dContactExpDateEx)
        {
            if (EndDate != DateNull & EndDate <= dContactExpDateEx)
            {
                return EndDate;
            }
            return dContactExpDateEx;
        }

        /// <summary>
        /// Same clamping as EndDateEx, applied to BillEndDate.
        /// </summary>
        public DateTime BillEndDateEx(DateTime dContactExpDateEx)
        {
            if (BillEndDate != DateNull & BillEndDate <= dContactExpDateEx)
            {
                return BillEndDate;
            }
            return dContactExpDateEx;
        }

        public int LocationID
        {
            get
            {
                return _lLocationID;
            }
            set
            {
                _lLocationID = value;
                // Clears the name cache so the next LocationName read queries ARCustomers for the
                // new ID.
                _strLocationName = "";
            }
        }

        /// <summary>
        /// Always reports false and discards any value assigned to it.
        /// </summary>
        public bool OvgRateScheduleIsRenewalType
        {
            get { return false; }
            set { }
        }

        /// <summary>
        /// Misc charges are created on first access and read from the database only when the line
        /// already has an ID. A new line starts with an empty collection.
        /// </summary>
        public CoSCMiscChargeDetails ContractDetailMiscCharges
        {
            get
            {
                if (_oContractDetailMiscCharges == null)
                {
                    // The field is assigned before ContractMiscCharges_Load runs. That method
                    // reads this property again, and assigning first stops it from re-entering
                    // this branch.
                    _oContractDetailMiscCharges = new CoSCMiscChargeDetails();
                    if (_lContractDetailID != DG.DB.Utils.Basic.IDNull)
                    {
                        ContractMiscCharges_Load();
                    }
                }
                return _oContractDetailMiscCharges;
            }
        }

        /// <summary>
        /// The children collection is created on first access and flagged as a child collection.
        /// </summary>
        public CoSCContractDetails ContractDetailChildrenDetails
        {
            get
            {
                if (_oChildrenContractDetails == null)
                {
                    _oChildrenContractDetails = new CoSCContractDetails();
                    _oChildrenContractDetails.IsChildCollection = true;
                }
                return _oChildrenContractDetails;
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

        public bool IsEquipmentDetail
        {
            get
            {
                return EquipmentID > IDNull;
            }
        }

        public bool IsItemDetail
        {
            get
            {
                return ItemID > IDNull;
            }
        }

        //////      IMPORTANT
        ////// YOU NEED THIS BOOLEAN BECAUSE IF LOAD FAILS IT IS IMPOSSIBLE TO DETERMINE IF THIS HAS BEEN LOADED! SET IT TO NOTHING ON FAILURE SO IT WILL TRY AGAIN.
        private bool bLoaded_get_ContractDetailItemLimits;

        /// <summary>
        /// Item limits are loaded only when bLoad is true and nothing is cached yet. With bLoad
        /// false, whatever is cached is returned, which may be null.
        /// </summary>
        public CoSCContractItemLimits get_ContractDetailItemLimits(bool bLoad)
        {
            try
            {
                if (bLoad && _oContractDetailItemLimits == null)
                {
                    _oContractDetailItemLimits = new CoSCContractItemLimits();
                    // Limits are loaded by contract and detail ID, so ParentContractID must be set
                    // first.
                    _oContractDetailItemLimits.LoadForContractDetail(ParentContractID, _lContractDetailID);
                    bLoaded_get_ContractDetailItemLimits = true;
                }
            }
            catch (Exception ex)
            {
                // After a failed first load the half-built collection is discarded, so the next
                // call tries again instead of returning it. The exception is then rethrown.
                if (!bLoaded_get_ContractDetailItemLimits)
                {
                    _oContractDetailItemLimits = null;
                }
                throw DG.Exceptions.Utils.ReissuedException(ex);
            }
            return _oContractDetailItemLimits;
        }

        /// <summary>
        /// Shortcut that loads the item limits if they are not loaded yet.
        /// </summary>
        public CoSCContractItemLimits get_ContractDetailItemLimits()
        {
            return get_ContractDetailItemLimits(true);
        }

        private CoSCContractItemLimits _oContractDetailItemLimits;

        /// <summary>
        /// The line is reported dirty when its own flag is set or when either cached meter reading
        /// group reports dirty.
        /// </summary>
        public bool IsDirty
        {
            get
            {
                bool bIsDirty = _bIsDirty;
                if (_oStartMeterReadingGroup != null)
                {
                    bIsDirty = _oStartMeterReadingGroup.IsDirty || bIsDirty;
                }
                if (_oEndMeterReadingGroup != null)
                {
                    bIsDirty = _oEndMeterReadingGroup.IsDirty || bIsDirty;
                }
                return bIsDirty;
            }
            set
            {
                // The setter can only raise the flag. Assigning false to a line that is already
                // dirty has no effect.
                if (!_bIsDirty)
                {
                    _bIsDirty = value;
                }
            }
        }

        public CoSCContractRateSchedules ContractBaseSchedule
        {
            get
            {
                return _oContractBaseSchedule;
            }
        }

        /// <summary>
        /// Changing either meter reading group ID marks the line dirty.
        /// </summary>
        public int StartMeterReadingGroupID
        {
            get
            {
                return _lStartMeterReadingGroupID;
            }
            set
            {
                _lStartMeterReadingGroupID = value;
                _bIsDirty = true;
            }
        }

        /// <summary>
        /// Set by the caller around a save. GetStartMeterReadingGroup skips its lazy loading while
        /// this is true.
        /// </summary>
        public bool Saving
        {
            get
            {
                return _bSaving;
            }
            set
            {
                _bSaving = value;
            }
        }

        public int EndMeterReadingGroupID
        {
            get
            {
                return _lEndMeterReadingGroupID;
            }
            set
            {
                _lEndMeterReadingGroupID = value;
                _bIsDirty = true;
            }
        }

        public int EndMeterReadingGroupIDToBeDeCoupled
        {
            get
            {
                return _iEndMeterReadingGroupIDToBeDeCoupled;
            }
            set
            {
                _iEndMeterReadingGroupIDToBeDeCoupled = value;
            }
        }

        public int EndMeterReadingGroupIDToBeDeCoupledAndInvalidated
        {
            get
            {
                return _iEndMeterReadingGroupIDToBeDeCoupledAndInvalidated;
            }
            set
            {
                _iEndMeterReadingGroupIDToBeDeCoupledAndInvalidated = value;
            }
        }

        public int EndMeterReadingGroupIDToBeDeleted
        {
            get
            {
                return _iEndMeterReadingGroupIDToBeDeleted;
            }
            set
            {
                _iEndMeterReadingGroupIDToBeDeleted = value;
            }
        }

        public DateTime StartDate
        {
            get
            {
                return _dStartDate;
            }
            // Each start date setter refreshes both start display strings and marks the line
            // dirty.
            set
            {
                _dStartDate = value;
                SetStartDateForGUICache();
                _bIsDirty = true;
            }
        }

        public string StartDateForGUI
        {
            get
            {
                return _strStartDateForGUI;
            }
        }

        public DateTime BillStartDate
        {
            get
            {
                return _dBillStartDate;
            }
            set
            {
                _dBillStartDate = value;
                SetStartDateForGUICache();
                _bIsDirty = true;
            }
        }

        public string BillStartDateForGUI
        {
            get
            {
                return _strBillStartDateForGUI;
            }
        }

        /// <summary>
        /// Works out the earliest date still to be billed for proration. The start is taken as the
        /// earlier of StartDate and a set BillStartDate. The start is dropped when the equipment
        /// already has a base billed-through date, and kept only when the contract has one. The end
        /// is kept only when EndDate is set and the equipment's billed-through date is later than
        /// BillEndDate. The start is returned when it was kept and does not pass EndDate. Otherwise
        /// the end, or DateNull, is returned.
        /// </summary>
        public DateTime GetEarliestUnBilledProrateDate(DateTime dContractBaseBilledThruDate, DateTime dEquipBaseBilledThruDate)
        {
            DateTime dtEarliestDateToBill = DateNull;
            DateTime dtStartDate = DateNull;
            DateTime dtEndDate = DateNull;

            DateTime dtRentalStartDate = StartDate;
            DateTime dtRentalEndDate = EndDate;            

            // Worked case: StartDate on the 10th and BillStartDate on the 1st give an effective
            // start of the 1st.
            if(dtRentalStartDate > BillStartDate && BillStartDate != DateNull)
            {
                //Start date billing switches to the Bill Start Date when it's before the rental start date.
                dtRentalStartDate = BillStartDate;
            }          

            // Worked case: with no equipment billed-through date and a contract billed-through
            // date on the last day of the previous month, the start is kept. If EndDate is also
            // unset, the method returns the 1st.
            if (dtRentalStartDate != DateNull && dEquipBaseBilledThruDate != DateNull)
            {
                //The start date doesn't need to be billed since the rental detail is skipping base billing
                dtStartDate = DateNull;
            }
            else if(dtRentalStartDate != DateNull && dContractBaseBilledThruDate != DateNull)
            {
                //The start date is relevant to the equipment detail and will be billed
                dtStartDate = dtRentalStartDate;
            }

            //Check if EndDate exists - Bill End will ALWAYS be populated. (Meter read or +60 days from start).
            if(dtRentalEndDate != DateNull &&  BillEndDate >= (DateCoalesce(dEquipBaseBilledThruDate, BillEndDate)))
            {
                //The end date does not need to be billed since base is skipping billing them thru the end of the agreement.
                dtEndDate = DateNull;
            }
            else if(dtRentalEndDate != DateNull)
            {
                //The end date is relevant to the equipment detail and will be billed.
                dtEndDate = dtRentalEndDate;
            }

            //Both dates are relevant in making this contract base proration decision.
            if (dtStartDate != DateNull && dtStartDate <= (DateCoalesce(dtRentalEndDate, dtStartDate)))
            {
                dtEarliestDateToBill = dtStartDate; //The earliest date to bill is the detail start date. (Bill Start Date if it exists and is earlier than the start date).
            }
            else
            {
                dtEarliestDateToBill = dtEndDate;   //The earliest date to bill is the end of the agreement.
            }

            return dtEarliestDateToBill;
        }

        /// <summary>
        /// Accrual counterpart of GetEarliestUnBilledProrateDate. It follows the same steps, using
        /// the contract and equipment accrued-through dates in place of the billed-through dates.
        /// </summary>
        public DateTime GetEarliestUnAccruedProrateDate(DateTime dContractBaseAccruedThruDate, DateTime dEquipBaseAccruedThruDate)
        {
            DateTime dtEarliestDateToBill = DateNull;
            DateTime dtStartDate = DateNull;
            DateTime dtEndDate = DateNull;

            DateTime dtRentalStartDate = StartDate;
            DateTime dtRentalEndDate = EndDate;

            if (dtRentalStartDate > BillStartDate && BillStartDate != DateNull)
            {
                //Start date billing switches to the Bill Start Date when it's before the rental start date.
                dtRentalStartDate = BillStartDate;
            }

            if (dtRentalStartDate != DateNull && dEquipBaseAccruedThruDate != DateNull)
            {
                //The start date doesn't need to be billed since the rental detail is skipping base billing
                dtStartDate = DateNull;
            }
            else if (dtRentalStartDate != DateNull && dContractBaseAccruedThruDate != DateNull)
            {
                //The start date is relevant to the equipment detail and will be billed
                dtStartDate = dtRentalStartDate;
            }

            //Check if EndDate exists - Bill End will ALWAYS be populated. (Meter read or +60 days from start).
            if (dtRentalEndDate != DateNull && BillEndDate >= (DateCoalesce(dEquipBaseAccruedThruDate, BillEndDate)))
            {
                //The end date does not need to be billed since base is skipping billing them thru the end of the agreement.
                dtEndDate = DateNull;
            }
            else if (dtRentalEndDate != DateNull)
            {
                //The end date is relevant to the equipment detail and will be billed.
                dtEndDate = dtRentalEndDate;
            }

            //Both dates are relevant in making this contract base proration decision.
            if (dtStartDate != DateNull && dtStartDate <= (DateCoalesce(dtRentalEndDate, dtStartDate)))
            {
                dtEarliestDateToBill = dtStartDate; //The earliest date to bill is the detail start date. (Bill Start Date if it exists and is earlier than the start date).
            }
            else
            {
                dtEarliestDateToBill = dtEndDate;   //The earliest date to accrue is the end of the agreement; using the start date here would make the proration calculate a one day amount for the accrual detail period.
            }

            return dtEarliestDateToBill;
        }

        /// <summary>
        /// Fills both start display strings, using the short date format or "---" when the date is
        /// unset. It is called after every direct write to the start dates.
        /// </summary>
        private void SetStartDateForGUICache()
        {
            if (!IsDateNull(_dStartDate))
            {
                _strStartDateForGUI = _dStartDate.ToShortDateString();
            }
            else
            {
                _strStartDateForGUI = "---";
            }
            if (!IsDateNull(_dBillStartDate))
            {
                _strBillStartDateForGUI = _dBillStartDate.ToShortDateString();
            }
            else
            {
                _strBillStartDateForGUI = "---";
            }
        }

        /// <summary>
        /// End dates are shown one day earlier than stored because they are exclusive. For example,
        /// a stored EndDate on the 1st of a month displays as the last day of the month before.
        /// </summary>
        private void SetEndDateForGUICache()
        {
            if (!IsDateNull(_dEndDate))
            {
                _strEndDateForGUI = _dEndDate.AddDays(-1).ToShortDateString();
            }
            else
            {
                _strEndDateForGUI = "---";
            }
            if (!IsDateNull(_dBillEndDate))
            {
                _strBillEndDateForGUI = _dBillEndDate.AddDays(-1).ToShortDateString();
            }
            else
            {
                _strBillEndDateForGUI = "---";
            }
        }

        public DateTime StartMeterReadingDate
        {
            get
            {
                return _dStartMeterReadingDate;
            }
            set
            {
                _dStartMeterReadingDate = value;
                _bIsDirty = true;
            }
        }

        public DateTime EndDate
        {
            get
            {
                return _dEndDate;
            }
            set
            {
                _dEndDate = value;
                SetEndDateForGUICache();
                // Ending a line also re-evaluates IsCurrent against today's date.
                SetIsCurrentCache();
                _bIsDirty = true;
            }
        }

        public string EndDateForGUI
        {
            get
            {
                return _strEndDateForGUI;
            }
        }

        public DateTime BillEndDate
        {
            get
            {
                return _dBillEndDate;
            }
            set
            {
                _dBillEndDate = value;
                SetEndDateForGUICache();
                SetIsCurrentCache();
                _bIsDirty = true;
            }
        }

        public string BillEndDateForGUI
        {
            get
            {
                return _strBillEndDateForGUI;
            }
        }

        public DateTime EndMeterReadingDate
        {
            get
            {
                return _dEndMeterReadingDate;
            }
            set
            {
                _dEndMeterReadingDate = value;
                _bIsDirty = true;
            }
        }

        /// <summary>
        /// IsCurrent is refreshed only here, so it reflects today's date as of the last setter,
        /// Load, Assign or SetToCopyMode call. Only EndDate is considered, even when BillEndDate
        /// triggered the call.
        /// </summary>
        private void SetIsCurrentCache()
        {
            if (!IsDateNull(_dEndDate))
            {
                // A line ending today counts as no longer current, because the end date is
                // exclusive.
                _bIsCurrent = !(_dEndDate <= DateTime.Today);
            }
            else
            {
                _bIsCurrent = true;
            }
        }

        public bool IsCurrent
        {
            get
            {
                return _bIsCurrent;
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
                // Deleting only flags the line. The overlap and encompass checks below skip
                // deleted children.
                _bDeleted = value;
                _bIsDirty = true;
            }
        }

        /// <summary>
        /// A line is treated as a child exactly when a parent line object is attached.
        /// ParentContractDetailID alone does not make it one.
        /// </summary>
        public bool IsChild
        {
            get
            {
                return ParentContractDetail != null;
            }
        }

        public currency UnearnedBalance
        {
            get
            {
                return _cUnEarnedBalance;
            }
        }

        public currency UnearnedLeaseBalance
        {
            get
            {
                return _cUnEarnedLeaseBalance;
            }
        }

        public currency UnearnedInterestBalance
        {
            get
            {
                return _cUnEarnedInterestBalance;
            }
        }

        public currency UnearnedLeasePostTermBalance
        {
            get
            {
                return _cUnEarnedLeasePostTermBalance;
            }
        }

        public bool ProrateStart
        {
            get
            {
                return _bProrateStart;
            }
            set
            {
                _bProrateStart = value;
                // Refreshing the display here keeps the start strings current even though they
                // depend only on the dates.
                SetStartDateForGUICache();
                _bIsDirty = true;
            }
        }

        public bool ProrateStartBillNow
        {
            get
            {
                return _bProrateStartBillNow;
            }
            set
            {
                _bProrateStartBillNow = value;
                _bIsDirty = true;
            }
        }

        public bool ProrateStartAutoCalc
        {
            get
            {
                return _bProrateStartAutoCalc;
            }
            set
            {
                _bProrateStartAutoCalc = value;
                _bIsDirty = true;
            }
        }

        public currency ProrateStartAmount
        {
            get
            {
                return _cProrateStartAmount;
            }
            set
            {
                _cProrateStartAmount = value;
                _bIsDirty = true;
            }
        }

        public bool ProrateEnd
        {
            get
            {
                return _bProrateEnd;
            }
            set
            {
                _bProrateEnd = value;
                SetEndDateForGUICache();
                _bIsDirty = true;
            }
        }

        public bool ProrateEndBillNow
        {
            get
            {
                return _bProrateEndBillNow;
            }
            set
            {
                _bProrateEndBillNow = value;
                _bIsDirty = true;
            }
        }

        public bool ProrateEndAutoCalc
        {
            get
            {
                return _bProrateEndAutoCalc;
            }
            set
            {
                _bProrateEndAutoCalc = value;
                _bIsDirty = true;
            }
        }

        public currency ProrateEndAmount
        {
            get
            {
                return _cProrateEndAmount;
            }
            set
            {
                _cProrateEndAmount = value;
                _bIsDirty = true;
            }
        }

        private bool _bIsRenewal;

        public bool IsRenewal
        {
            get
            {
                return _bIsRenewal;
            }
            set
            {
                _bIsRenewal = value;
                _bIsDirty = true;
            }
        }

        private bool _bIsTerminated;

        public bool IsTerminated
        {
            get
            {
                return _bIsTerminated;
            }
            set
            {
                _bIsTerminated = value;
                _bIsDirty = true;
            }
        }

        public int ContractDetailID
        {
            get
            {
                return _lContractDetailID;
            }
            // Writing the ID marks the line dirty. Because Save assigns the new key through this
            // property, a freshly inserted line ends up dirty.
            set
            {
                _lContractDetailID = value;
                _bIsDirty = true;
            }
        }

        private CoSCContract _oParentContract;

        public CoSCContract ParentContract
        {
            get
            {
                return _oParentContract;
            }
            set
            {
                _oParentContract = value;
            }
        }

        public string ItemNumber
        {
            get
            {
                return _strItemNumber;
            }
            set
            {
                _strItemNumber = value;
            }
        }

        public string EquipmentNumber
        {
            get
            {
                return _strEquipmentNumber;
            }
            set
            {
                _strEquipmentNumber = value;
            }
        }

        /// <summary>
        /// Label for grids. A DetailInstance above 1 is appended with up to four decimals, so
        /// equipment "E100" at instance 2.5 shows as "E100 (2.5)".
        /// </summary>
        public string EquipmentItemNumberForGUI
        {
            get
            {
                if (DetailInstance > 1.0)
                {
                    if (IsEquipmentDetail)
                        return _strEquipmentNumber + " (" + DetailInstance.ToString("0.####") + ")";
                    else
                        return _strItemNumber + " (" + DetailInstance.ToString("0.####") + ")";
                }
                else
                {
                    if (IsEquipmentDetail)
                        return _strEquipmentNumber;
                    else
                        return _strItemNumber;
                }

            }
        }

        /// <summary>
        /// The location name is built lazily from ARCustomers as "Name (Number)". If the query
        /// returns nothing, the cache stays empty and the next read queries again.
        /// </summary>
        public string LocationName
        {
            get
            {
                if (_strLocationName == "" && LocationID > 0)
                {
                    Results rs = null;
                    DG.DB.SQLString sql = new DG.DB.SQLString("SELECT CustomerName, CustomerNumber FROM ARCustomers WHERE CustomerID = [@CustomerID]");
                    sql.addID("@CustomerID", LocationID);
                    if (Connection.ExecuteSQLStringWithRs(sql, out rs))
                    {
                        _strLocationName = rs.FieldValueString("CustomerName") + " (" + rs.FieldValueString("CustomerNumber") + ")";
                    }
                }
                return _strLocationName;
            }
            set
            {
                _strLocationName = value;
            }
        }

        public DateTime BaseBilledThruDate
        {
            get
            {
                return _dBaseBilledThruDate;
            }
            // Assigning the actual billed-through date does not mark the line dirty, since Save
            // does not write it. It does refresh the display.
            set
            {
                _dBaseBilledThruDate = value;
                SetBaseBilledThruForGUI();
            }
        }

        public DateTime BaseBilledThruDateInitial
        {
            get
            {
                return _dBaseBilledThruDateInitial;
            }
            // The initial date is the one Save persists, so only a real change marks the line
            // dirty and refreshes the display.
            set
            {
                if (value != _dBaseBilledThruDateInitial)
                {
                    _bIsDirty = true;
                    _dBaseBilledThruDateInitial = value;
                    SetBaseBilledThruForGUI();
                }
            }
        }

        /// <summary>
        /// The display prefers the actual billed-through date, then falls back to the initial date,
        /// then to "---".
        /// </summary>
        private void SetBaseBilledThruForGUI()
        {
            if (_dBaseBilledThruDate != DateNull)
            {
                _strBaseBilledThruForGUI = _dBaseBilledThruDate.ToShortDateString();
            }
            else
            {
                if (_dBaseBilledThruDateInitial != DateNull)
                {
                    _strBaseBilledThruForGUI = _dBaseBilledThruDateInitial.ToShortDateString();
                }
                else
                {
                    _strBaseBilledThruForGUI = "---";
                }
            }
        }

        /// <summary>
        /// Carried along and cleared by SetToCopyMode, but never written by Save.
        /// </summary>
        public DateTime BaseBillingCycledThruDate
        {
            get
            {
                return _dBaseBillingCycledThruDate;
            }
            set
            {
                _dBaseBillingCycledThruDate = value;
            }
        }

        public string BaseBilledThruDateForGUI
        {
            get
            {
                return _strBaseBilledThruForGUI;
            }
        }

        public DateTime OverageBilledThruDate
        {
            get
            {
                return _dOverageBilledThruDate;
            }
            set
            {
                _dOverageBilledThruDate = value;
                SetOverageBilledThruForGUI();
            }
        }

        public DateTime OverageBilledThruDateInitial
        {
            get
            {
                return _dOverageBilledThruDateInitial;
            }
            set
            {
                if (value != _dOverageBilledThruDateInitial)
                {
                    _bIsDirty = true;
                    _dOverageBilledThruDateInitial = value;
                    SetOverageBilledThruForGUI();
                }
            }
        }

        /// <summary>
        /// Same fallback order as the base display: actual date, then initial date, then "---".
        /// </summary>
        private void SetOverageBilledThruForGUI()
        {
            if (_dOverageBilledThruDate != DateNull)
            {
                _strOverageBilledThruForGUI = _dOverageBilledThruDate.ToShortDateString();
            }
            else
            {
                if (_dOverageBilledThruDateInitial != DateNull)
                {
                    _strOverageBilledThruForGUI = _dOverageBilledThruDateInitial.ToShortDateString();
                }
                else
                {
                    _strOverageBilledThruForGUI = "---";
                }
            }
        }

        public string OverageBilledThruDateForGUI
        {
            get
            {
                return _strOverageBilledThruForGUI;
            }
        }

        public DateTime BaseAccruedThruDate
        {
            get
            {
                return _dBaseAccruedThruDate;
            }
            set
            {
                _dBaseAccruedThruDate = value;
                _strBaseAccruedThruForGUI = IsDateNull(value) ? "---" : value.ToShortDateString();
            }
        }

        public DateTime BaseAccruedThruDateInitial
        {
            get
            {
                return _dBaseAccruedThruDateInitial;
            }
            set
            {
                if (value != _dBaseAccruedThruDateInitial)
                {
                    _bIsDirty = true;
                    _dBaseAccruedThruDateInitial = value;
                    SetBaseAccruedThruForGUI();
                }
            }
        }

        /// <summary>
        /// Same fallback order for the accrual display: actual date, then initial date, then "---".
        /// </summary>
        private void SetBaseAccruedThruForGUI()
        {
            if (_dBaseAccruedThruDate != DateNull)
            {
                _strBaseAccruedThruForGUI = _dBaseAccruedThruDate.ToShortDateString();
            }
            else
            {
                if (_dBaseAccruedThruDateInitial != DateNull)
                {
                    _strBaseAccruedThruForGUI = _dBaseAccruedThruDateInitial.ToShortDateString();
                }
                else
                {
                    _strBaseAccruedThruForGUI = "---";
                }
            }
        }

        public DateTime BaseAccrualCycledThruDate
        {
            get
            {
                return _dBaseAccrualCycledThruDate;
            }
            set
            {
                _dBaseAccrualCycledThruDate = value;
            }
        }

        public string BaseAccruedThruDateForGUI
        {
            get
            {
                return _strBaseAccruedThruForGUI;
            }
        }

        /// <summary>
        /// Effective billed-through date: the actual date when set, otherwise the initial one.
        /// VerifyBilledOrAccruedThruDate reads the contract-level counterpart.
        /// </summary>
        public DateTime BaseBilledThruDateEx
        {
            get
            {
                return DateCoalesce(_dBaseBilledThruDate, _dBaseBilledThruDateInitial);
            }
        }

        public DateTime OverageBilledThruDateEx
        {
            get
            {
                return DateCoalesce(_dOverageBilledThruDate, _dOverageBilledThruDateInitial);
            }
        }

        public DateTime BaseAccruedThruDateEx
        {
            get
            {
                return DateCoalesce(_dBaseAccruedThruDate, _dBaseAccruedThruDateInitial);
            }
        }

        /// <summary>
        /// The equipment object is built on first read. It is loaded with its meters only when
        /// EquipmentID is positive, and otherwise it stays an empty object.
        /// </summary>
        public CoSCEquipment Equipment
        {
            get
            {
                if (_oEquipment == null)
                {
                    _oEquipment = new CoSCEquipment();
                    if (EquipmentID > 0)
                    {
                        _oEquipment.Load(EquipmentID);
                        _oEquipment.get_Meters(true);
                    }
                    // Copies number, serial, item, make and model from the equipment object onto
                    // this line, overwriting values that Load set.
                    ResetEquipmentInfoFromObject();
                }
                return _oEquipment;
            }
            set
            {
                _oEquipment = value;
            }
        }

        /// <summary>
        /// Re-fetches the item when none is cached but ItemID is set, or when the cached item no
        /// longer matches ItemID. Because &amp;&amp; binds tighter than ||, these are the two
        /// cases.
        /// </summary>
        public CoICItem Item
        {
            get
            {
                if (_oItem == null && ItemID != IDNull || _oItem != null && ItemID != _oItem.ItemID)
                {
                    CoIC oIC = new CoIC();
                    _oItem = oIC.Items[ItemID];
                    oIC = null;
                }
                return _oItem;
            }
        }

        /// <summary>
        /// The schedule is created empty on first access. The lease branches of SetToCopyMode fill
        /// it through CalculateAmortizationSchedule or read its rows.
        /// </summary>
        public CoSCContractAmortization AmortizationSchedule
        {
            get
            {
                if (_oAmortizationSchedule == null)
                {
                    _oAmortizationSchedule = new CoSCContractAmortization();
                }
                return _oAmortizationSchedule;
            }
            set
            {
                _oAmortizationSchedule = value;
            }
        }

        /// <summary>
        /// Copies a line field by field. Most private fields are written directly so the copy does
        /// not pick up the dirty flag from setters, and the flag is then copied from the source's
        /// IsDirty. Reading some source properties can trigger database loads on the source:
        /// location name, service hour code, item limits, meter groups and misc charges.
        /// </summary>
        public void Assign(CoSCContractDetail oRVal)
        {
            if (oRVal != null)
            {
                this.EquipmentID = oRVal.EquipmentID;
                this.EquipmentNumber = oRVal.EquipmentNumber;
                this.DetailInstance = oRVal.DetailInstance;
                this.ItemID = oRVal.ItemID;
                this.ItemDesc = oRVal.ItemDesc;
                this.LocationRemarks = oRVal.LocationRemarks;
                this.Quantity = oRVal.Quantity;
                this.UnitBaseRate = oRVal.UnitBaseRate;
                this.BaseRate = oRVal.BaseRate;
                this.NoteID = oRVal.NoteID;
                this.NoteFlag = oRVal.NoteFlag;
                this.NoteCount = oRVal.NoteCount;
                this.BillCodeID = oRVal.BillCodeID;
                this.TaxCodeID = oRVal.TaxCodeID;
                this.TaxExemptCodeID = oRVal.TaxExemptCodeID;
                this.Taxable = oRVal.Taxable;
                this.OverrideTaxable = oRVal.OverrideTaxable;
                this.BranchID = oRVal.BranchID;
                this.DivisionID = oRVal.DivisionID;
                this.BalanceSheetGroupID = oRVal.BalanceSheetGroupID;
                this.UseContractLease = oRVal.UseContractLease;
                this._cUnEarnedBalance = oRVal.UnearnedBalance;
                this._cUnEarnedLeaseBalance = oRVal.UnearnedLeaseBalance;
                this._cUnEarnedInterestBalance = oRVal.UnearnedInterestBalance;
                this._cUnEarnedLeasePostTermBalance = oRVal.UnearnedLeasePostTermBalance;
                this._bIsDirty = oRVal.IsDirty;
                this._dStartDate = oRVal.StartDate;
                this._dBillStartDate = oRVal.BillStartDate;
                this._dStartMeterReadingDate = oRVal.StartMeterReadingDate;
                this._strStartDateForGUI = oRVal.StartDateForGUI;
                this._dEndDate = oRVal.EndDate;
                this._dBillEndDate = oRVal.BillEndDate;
                this._dEndMeterReadingDate = oRVal.EndMeterReadingDate;
                this._strEndDateForGUI = oRVal.EndDateForGUI;
                this._bProrateStart = oRVal.ProrateStart;
                this._bProrateStartBillNow = oRVal.ProrateStartBillNow;
                this._bProrateStartAutoCalc = oRVal.ProrateStartAutoCalc;
                this._cProrateStartAmount = oRVal.ProrateStartAmount;
                this._bProrateEnd = oRVal.ProrateEnd;
                this._bProrateEndBillNow = oRVal.ProrateEndBillNow;
                this._bProrateEndAutoCalc = oRVal.ProrateEndAutoCalc;
                this._cProrateEndAmount = oRVal.ProrateEndAmount;
                this._bIsRenewal = oRVal.IsRenewal;
                this._bIsTerminated = oRVal.IsTerminated;
                this._lContractDetailID = oRVal.ContractDetailID;
                this._lLocationID = oRVal.LocationID;
                // Assigned through the property, so the source's getter may query ARCustomers
                // first.
                this.LocationName = oRVal.LocationName;
                this.SyncLocationAddress = oRVal.SyncLocationAddress;
                this.Address = oRVal.Address;
                this.City = oRVal.City;
                this.State = oRVal.State;
                this.Zip = oRVal.Zip;
                this.Country = oRVal.Country;
                // The billed-through setters are used here so the display strings are rebuilt. The
                // Initial setters mark the copy dirty only when the value changes.
                this.BaseBilledThruDate = oRVal.BaseBilledThruDate;
                this.BaseBilledThruDateInitial = oRVal.BaseBilledThruDateInitial;
                this.OverageBilledThruDate = oRVal.OverageBilledThruDate;
                this.OverageBilledThruDateInitial = oRVal.OverageBilledThruDateInitial;
                this.BaseAccruedThruDate = oRVal.BaseAccruedThruDate;
                this.BaseAccruedThruDateInitial = oRVal.BaseAccruedThruDateInitial;
                this.SLACodeID = oRVal.SLACodeID;
                this.ServiceHourCodeID = oRVal.ServiceHourCodeID;
                this.TerminationCodeID = oRVal.TerminationCodeID;
                // The base rate schedule is shared by reference, not cloned, so changes to it show
                // in both lines.
                this._oContractBaseSchedule = oRVal.ContractBaseSchedule;
                this._bBaseRateScheduleIsRenewalType = oRVal.BaseRateScheduleIsRenewalType;
                this._bRecalcBaseScheduleDates = oRVal.RecalcBaseScheduleDates;
                this._iBaseRateScheduleStartDateType = oRVal.BaseRateScheduleStartDateType;
                this._dtBaseRateScheduleStartDate = oRVal.BaseRateScheduleStartDate;
                this._dtNextBaseIncreaseDate = oRVal.NextBaseIncreaseDate;
                this._lNextBaseScheduleDetailID = oRVal.NextBaseScheduleDetailID;
                this._bRateUpdated = oRVal.RateUpdated;
                this.ParentContractID = oRVal.ParentContractID;
                // The no-argument overload loads the source's limits if they are not loaded yet.
                // The object created on the next line is immediately replaced by the clone.
                if (oRVal.get_ContractDetailItemLimits() != null)
                {
                    this._oContractDetailItemLimits = new CoSCContractItemLimits();
                    this._oContractDetailItemLimits = oRVal.get_ContractDetailItemLimits().Clone();
                }
                this._oStartMeterReadingGroup = null;
                this._oEndMeterReadingGroup = null;
                // Reading the source's groups can load them, but only when the source is not
                // saving and is not a child.
                if (oRVal.GetStartMeterReadingGroup() != null)
                {
                    this._oStartMeterReadingGroup = new CoMTMeterReadingGroup();
                    this._oStartMeterReadingGroup.Clone(oRVal.GetStartMeterReadingGroup());
                }
                this._lStartMeterReadingGroupID = oRVal.StartMeterReadingGroupID;
                if (oRVal.GetEndMeterReadingGroup() != null)
                {
                    this._oEndMeterReadingGroup = new CoMTMeterReadingGroup();
                    this._oEndMeterReadingGroup.Clone(oRVal.GetEndMeterReadingGroup());
                }
                this._lEndMeterReadingGroupID = oRVal.EndMeterReadingGroupID;

                this._iEndMeterReadingGroupIDToBeDeCoupled = oRVal.EndMeterReadingGroupIDToBeDeCoupled;
                this._iEndMeterReadingGroupIDToBeDeleted = oRVal.EndMeterReadingGroupIDToBeDeleted;

                this.BaseDistributionCodeID = oRVal.BaseDistributionCodeID;
                this.IsCustomDistributionCode = oRVal.IsCustomDistributionCode;
                // The custom code is taken from BaseDistributionCodeID, the same way Load fills
                // it.
                if(this.IsCustomDistributionCode)
                {
                    this.CustomBaseDistributionCodeID = oRVal.BaseDistributionCodeID;
                }
                this._iParentContractDetailID = oRVal.ParentContractDetailID;
                this._iContractDetailTypeID = oRVal.ContractDetailTypeID;
                this._sAssetNumber = oRVal.AssetNumber;
                this._iLeaseTerminationCodeID = oRVal.LeaseTerminationCodeID;
                this.LeaseBalanceSheetGroupID = oRVal.LeaseBalanceSheetGroupID;
                this._bCombineWithParentBaseAmount = oRVal.CombineWithParentBaseAmount;

                this._sSubLeaseNumberMajor = oRVal.SubLeaseNumberMajor;
                this._sSubLeaseNumberMinor = oRVal.SubLeaseNumberMinor;
                this._iLeaseMonthlyTerms = oRVal.LeaseMonthlyTerms;
                this._dLeaseAmountFinanced = oRVal.LeaseAmountFinanced;
                this._dLeasePaymentAmount = oRVal.LeasePaymentAmount;
                this._cLeaseRate = oRVal.LeaseRate;
                this._dLeaseRateFactor = oRVal.LeaseRateFactor;
                this._dLeaseInterestRate = oRVal.LeaseInterestRate;
                this._dLeasePrincipalBalance = oRVal.LeasePrincipalBalance;
                this._dtLeasePaymentStartDate = oRVal.LeasePaymentStartDate;
                this._dtLeasePaymentEndDate = oRVal.LeasePaymentEndDate;
                this._oContractDetailMiscCharges = new CoSCMiscChargeDetails();
                this._oContractDetailMiscCharges.Assign(oRVal.ContractDetailMiscCharges);
                this._oChildrenContractDetails = new CoSCContractDetails();
                this._oChildrenContractDetails.IsChildCollection = true;
                this.ChidrenContractDetailIndexes = new List<int>();
                // Records the index of each child of the source. Every child must already know its
                // position, or an assertion is thrown.
                for (int ii = 0; ii < oRVal.ContractDetailChildrenDetails.Count; ii++)
                {
                    CoSCContractDetail childDetail = oRVal.ContractDetailChildrenDetails[ii];
                    if (childDetail.MyIndexInTheDetailsCollectionOfTheContract == Consts.INDEX_INVALID)
                    {
                        throw new AssertionFailedException("MyIndexInParentCollection was not initialized");
                    }
                    // For equipment lines, the contract entry at the child's index must carry this
                    // line's equipment and item, which catches indexes that have shifted.
                    if (EquipmentID != IDNull)
                    {
                        if (oRVal.ParentContract.Details[childDetail.MyIndexInTheDetailsCollectionOfTheContract].EquipmentID != EquipmentID)
                            throw new AssertionFailedException("MyIndexInParentCollection is not pointing to the correct equipment");
                        if (oRVal.ParentContract.Details[childDetail.MyIndexInTheDetailsCollectionOfTheContract].ItemID != ItemID)
                            throw new AssertionFailedException("MyIndexInParentCollection is not pointing to the correct item");
                    }
                    this.ChidrenContractDetailIndexes.Add(childDetail.MyIndexInTheDetailsCollectionOfTheContract);
                }

                // The parent contract is shared, not copied, so the copy resolves child indexes
                // against the same Details collection.
                this._oParentContract = oRVal.ParentContract;
                this._bHasBeenAddedToDetailsCollectionOfTheContract = oRVal.HasBeenAddedToDetailsCollectionOfTheContract;
                this.MyIndexInTheDetailsCollectionOfTheContract = oRVal.MyIndexInTheDetailsCollectionOfTheContract;
                // Caches are recomputed because the date fields above were written directly,
                // bypassing the setters that refresh them.
                SetIsCurrentCache();
                SetStartDateForGUICache();
                SetEndDateForGUICache();
                this.SerialNumber = oRVal.SerialNumber;
                this.EquipItem = oRVal.EquipItem;
                this.EquipItemID = oRVal.EquipItemID;
                this.EquipItemDesc = oRVal.EquipItemDesc;
                this.Make = oRVal.Make;
                this.Model = oRVal.Model;
                // Overage minimums are deep-copied when present and left null otherwise.
                this.ContractOverageMinimumDetails = oRVal.ContractOverageMinimumDetails == null ? null : oRVal.ContractOverageMinimumDetails.Clone();
            }
        }

        /// <summary>
        /// Builds a new line and runs Assign on it. The rules and side effects of Assign apply here
        /// too.
        /// </summary>
        public object Clone()
        {
            CoSCContractDetail oDetail = new CoSCContractDetail();
            oDetail.Assign(this);
            return oDetail;
        }

        /// <summary>
        /// Turns a copied line into a new unsaved line. For a copy, bRenewal is false. For a
        /// renewal, dStartDate is the renewal start. Lease lines that are renewed get new term
        /// dates and amortization. Type-1 lines lose their dates, proration, billed misc charges
        /// and meter groups, but keep an end meter reading near the renewal date as the new start
        /// reading. All lines lose billed-through, accrued-through and unearned amounts. The ID is
        /// cleared last so Save inserts.
        /// </summary>
        public void SetToCopyMode(bool bRenewal, DateTime dStartDate)
        {
            if (!bRenewal)
            {
                this.IsRenewal = false;
            }
            else
            {
                this.IsRenewal = true;
                // The term calculation writes the lease payment start and end through ref
                // arguments to the private fields. The schedule is then rebuilt from that new
                // payment start.
                if (this.ContractDetailTypeID == 2)//lease
                {
                    CoSCBillingCycle oBillingCycle = new CoSCBillingCycle();
                    oBillingCycle.Load(this.ParentContract.BaseBillingCycleID);
                    DateTime dtPeriodFromDate = DateNull;
                    DateTime dtPeriodToDate = DateNull;
                    int iMonthCount = 0;
                    this.AmortizationSchedule.CalcLeaseTermStartAndEndDates(oBillingCycle, this.ParentContract.BaseLastBillingDate, this.ParentContract.BaseBillingStartDate, this.StartDate, this.LeaseMonthlyTerms, ref dtPeriodFromDate, ref dtPeriodToDate, ref iMonthCount, ref this._dtLeasePaymentStartDate, ref this._dtLeasePaymentEndDate);
                    this.AmortizationSchedule.CalculateAmortizationSchedule(this.LeasePaymentStartDate, this.LeasePaymentStartDate, dtPeriodToDate, iMonthCount, this.LeaseMonthlyTerms, this.LeaseInterestRate, (currency)this.LeasePaymentAmount, (currency)this.LeaseAmountFinanced, DateNull);
                }
            }

            if (this.ContractDetailTypeID == 1)//rental
            {
                CoMTMeterReadingGroup oEndMeterReadingGroupToDuplicate = null;

                // An end meter reading is carried over only for a renewal, and only when its date
                // falls within the registry tolerance around the renewal start. For example, with
                // a renewal on the 10th, a tolerance of 5 days before and 3 after accepts readings
                // from the 5th through the 13th.
                if (!IsDateNull(this._dEndMeterReadingDate) & bRenewal)
                {
                    if ((this._dEndMeterReadingDate >= dStartDate.AddDays(-CoDBUtilities.ClientRegistry.BillingMeterToleranceBefore) & this._dEndMeterReadingDate <= dStartDate.AddDays(CoDBUtilities.ClientRegistry.BillingMeterToleranceAfter)))
                    {
                        if (this.GetEndMeterReadingGroup() != null)
                        {
                            oEndMeterReadingGroupToDuplicate = this._oEndMeterReadingGroup.CopyOf();

                            String strMsg = "";
                            // A carried reading group must be fully validated. Otherwise the copy
                            // is stopped with the validation message.
                            if (!oEndMeterReadingGroupToDuplicate.AreAllReadingsValidated(ref strMsg))
                            {
                                throw new DG.Exceptions.InformationalException(strMsg);
                            }
                        }
                    }
                }


                // Without a carried group, the start reading date is cleared. With one, the old
                // end reading date becomes the new start reading date.
                if (oEndMeterReadingGroupToDuplicate == null)
                {
                    this._dStartMeterReadingDate = DateNull;
                    this._oStartMeterReadingGroup = null;
                }
                else
                {
                    this._dStartMeterReadingDate = this._dEndMeterReadingDate;
                }

                // Reading the property here makes sure the charges are loaded before the loop uses
                // the field directly.
                for (int ii = 0; ii < this.ContractDetailMiscCharges.Count; ii++)
                {
                    // Removes deleted charges, disabled charges, and bill-for-period charges whose
                    // bill end date falls before the new start. The index is stepped back after
                    // each removal so that the next charge, now at the same position, is not
                    // skipped.
                    if (_oContractDetailMiscCharges[ii].Deleted || !this._oContractDetailMiscCharges[ii].BillingEnabled || (this._oContractDetailMiscCharges[ii].BillFrequencyID == MiscChargeBillFrequencies.BillForPeriod && this._oContractDetailMiscCharges[ii].BillEndDate != DateNull && this._oContractDetailMiscCharges[ii].BillEndDate < dStartDate))
                    {
                        _oContractDetailMiscCharges.Remove(ii);
                        ii--;
                    }
                    else
                    {
                        // Kept charges lose their billed-through date and their ID, so they bill
                        // from scratch and save as new rows.
                        this._oContractDetailMiscCharges[ii].BilledThruDate = DateNull;
                        this._oContractDetailMiscCharges[ii].MiscChargeID = IDNull;
                    }
                }
                //This is to load limits to store them on the copy details so they can be copied when user copies limits.
                get_ContractDetailItemLimits(true);
                if (_oContractDetailItemLimits != null)
                {
                    this._oContractDetailItemLimits.SetToCopyMode();
                }
                // Group objects and IDs are dropped so the copy no longer refers to the source's
                // stored groups. Only the start group is rebuilt below.
                this._oStartMeterReadingGroup = null;
                this._oEndMeterReadingGroup = null;
                this._lStartMeterReadingGroupID = 0;
                this._lEndMeterReadingGroupID = 0;

                this._iEndMeterReadingGroupIDToBeDeCoupled = DG.DB.Utils.Basic.IDNull;
                this._iEndMeterReadingGroupIDToBeDeleted = DG.DB.Utils.Basic.IDNull;

                if (oEndMeterReadingGroupToDuplicate == null)
                {
                    // With no carried group, a new start group is built from the equipment's
                    // current meters.
                    this._oStartMeterReadingGroup = new CoMTMeterReadingGroup();
                    this._oStartMeterReadingGroup.LoadNewByEquipment(EquipmentID);
                    this._oStartMeterReadingGroup.MeterSourceID = 2;
                }
                else
                {
                    this._oStartMeterReadingGroup = oEndMeterReadingGroupToDuplicate;
                }
                this._dStartDate = DateNull;
                this._dBillStartDate = DateNull;
                this._dEndDate = DateNull;
                this._dBillEndDate = DateNull;
                this._dEndMeterReadingDate = DateNull;
                this._bProrateEnd = false;
                this._bProrateStart = false;
                this._bProrateEndBillNow = false;
                this._cProrateEndAmount = 0;
                this._cProrateStartAmount = 0;
                this._bProrateStartBillNow = false;
            }
            // The billed-through and accrued-through dates are cleared through their properties,
            // so the displays show "---". The Initial setters mark the line dirty if they held a
            // value.
            this.BaseBilledThruDate = DateNull;
            this.BaseBilledThruDateInitial = DateNull;
            this.BaseBillingCycledThruDate = DateNull;
            this.OverageBilledThruDate = DateNull;
            this.OverageBilledThruDateInitial = DateNull;
            this.BaseAccruedThruDate = DateNull;
            this.BaseAccruedThruDateInitial = DateNull;
            this.BaseAccrualCycledThruDate = DateNull;
            this._cUnEarnedBalance = 0;
            this._cUnEarnedBalance = 0;
            this._cUnEarnedLeaseBalance = 0;
            this._cUnEarnedInterestBalance = 0;
            this._cUnEarnedLeasePostTermBalance = 0;
            this._dLeasePrincipalBalance = 0;
            // Detaches the stored parent reference on the copy.
            this._iParentContractDetailID = 0;
            if (bRenewal)
            {
                if (this.ContractDetailTypeID == 2)
                {
                    // Renewal start before the lease payment start: the bill start is pushed up to
                    // the renewal date if it was earlier, and the term dates are recalculated from
                    // StartDate with the full number of monthly terms.
                    if (dStartDate < this._dtLeasePaymentStartDate)
                    {
                        if (this._dBillStartDate < dStartDate)
                        {
                            this._dBillStartDate = dStartDate;
                        }
                        CoSCBillingCycle oBillingCycle = new CoSCBillingCycle();
                        oBillingCycle.Load(this.ParentContract.BaseBillingCycleID);
                        DateTime dtPeriodFromDate = DateNull;
                        DateTime dtPeriodToDate = DateNull;
                        int iMonthCount = 0;
                        this.AmortizationSchedule.CalcLeaseTermStartAndEndDates(oBillingCycle, this.ParentContract.BaseLastBillingDate, this.ParentContract.BaseBillingStartDate, this.StartDate, this.LeaseMonthlyTerms, ref dtPeriodFromDate, ref dtPeriodToDate, ref iMonthCount, ref this._dtLeasePaymentStartDate, ref this._dtLeasePaymentEndDate);
                    }
                    else
                    {
                        if (dStartDate < this.LeasePaymentEndDate)
                        {
                            // Renewal start inside the term: the months already used are counted
                            // as a whole-month difference. For example, a payment start in January
                            // and a renewal in July give (0×12)+(7−1)=6, and the remaining terms
                            // drop by 6.
                            int iMonthsAlreadySpent = (dStartDate.Year - this._dtLeasePaymentStartDate.Year) * 12 + (dStartDate.Month - this._dtLeasePaymentStartDate.Month);
                            this._dStartDate = dStartDate;
                            this._dtLeasePaymentStartDate = dStartDate;
                            this._iLeaseMonthlyTerms = this._iLeaseMonthlyTerms - iMonthsAlreadySpent;
                            bool boolDateFound = false;
                            // The new financed amount is the balance of the amortization row whose
                            // period ends exactly on the renewal date. No such row means the date
                            // does not fit the billing cycle, and the renewal is refused.
                            for (int ii = 0; ii < this.AmortizationSchedule.Details.Count; ii++)
                            {
                                if (this.AmortizationSchedule.Details.get_Item(ii).PeriodToDate == dStartDate)
                                {
                                    this._dLeaseAmountFinanced = (double)(this.AmortizationSchedule.Details.get_Item(ii).BalanceAmount);
                                    boolDateFound = true;
                                    break;
                                }
                            }
                            if (!boolDateFound)
                            {
                                throw new DG.Exceptions.InformationalException("When carrying over leases a start date was used that didn't line up evenly with the billing cycle.\r\nWhen choosing a renewal/revision date the expiration dates should be limited to dates that will line up with the billing cycles, when there are sub-leases.");
                            }
                            else
                            {
                                // Once rebased, the lease term dates are recalculated from the new
                                // StartDate and the reduced number of terms.
                                this.ParentContractDetailID = IDNull;
                                CoSCBillingCycle oBillingCycle = new CoSCBillingCycle();
                                oBillingCycle.Load(this.ParentContract.BaseBillingCycleID);
                                DateTime dtPeriodFromDate = DateNull;
                                DateTime dtPeriodToDate = DateNull;
                                int iMonthCount = 0;
                                this.AmortizationSchedule.CalcLeaseTermStartAndEndDates(oBillingCycle, this.ParentContract.BaseLastBillingDate, this.ParentContract.BaseBillingStartDate, this.StartDate, this.LeaseMonthlyTerms, ref dtPeriodFromDate, ref dtPeriodToDate, ref iMonthCount, ref this._dtLeasePaymentStartDate, ref this._dtLeasePaymentEndDate);
                            }
                        }
                        else
                        {
                            // Renewal start at or after the term end but before the line ends: the
                            // line keeps running from the renewal date with all lease term and
                            // financing fields cleared.
                            if (dStartDate >= this.LeasePaymentEndDate && dStartDate < DateCoalesce(this._dEndDate, Consts.SQLSERVER_MAX_DATE))
                            {
                                this._dStartDate = dStartDate;
                                this._dtLeasePaymentStartDate = DateNull;
                                this._iLeaseMonthlyTerms = 0;
                                this._dtLeasePaymentEndDate = DateNull;
                                this._dLeaseAmountFinanced = 0;
                                this._dLeaseRateFactor = 0;
                                this._dLeaseInterestRate = 0;
                            }
                        }
                    }
                }
            }

            // Caches are rebuilt because most of the dates above were written directly. The ID is
            // cleared last, which makes Save insert the copy.
            SetIsCurrentCache();
            SetStartDateForGUICache();
            SetEndDateForGUICache();
            this._lContractDetailID = DG.DB.Utils.Basic.IDNull;
        }

        /// <summary>
        /// Overload with no renewal start date. Passing true still runs the lease renewal branches,
        /// comparing against DateNull.
        /// </summary>
        public void SetToCopyMode(bool bRenewal)
        {
            SetToCopyMode(bRenewal, DateNull);
        }

        public void SetToCopyMode()
        {
            SetToCopyMode(false, DateNull);
        }

        /// <summary>
        /// Loads the base schedule once. The contract's last billing date is used as the reference
        /// date, or the contract start when nothing has been billed yet. ParentContract must be
        /// set.
        /// </summary>
        public void ContractBaseSchedule_Load(bool bLoadAll)
        {
            if (_oContractBaseSchedule == null)
            {
                _oContractBaseSchedule = new CoSCContractRateSchedules();
                _oContractBaseSchedule.Load(_oParentContract.ContractID, IsDateNull(_oParentContract.BaseLastBillingDate) ? _oParentContract.StartDate : _oParentContract.BaseLastBillingDate, 3, this, _lContractDetailID, 0, _bIsRenewal, bLoadAll);
            }
        }

        /// <summary>
        /// Loads the charges stored under this line's ID into the collection returned by
        /// ContractDetailMiscCharges.
        /// </summary>
        public void ContractMiscCharges_Load()
        {
            this.ContractDetailMiscCharges.Load(this.ContractDetailID);
        }

        public void ContractBaseSchedule_Load()
        {
            ContractBaseSchedule_Load(false);
        }

        /// <summary>
        /// Returns the start meter reading group, loading it only for non-child lines outside a
        /// save. A stored group is loaded by ID. Otherwise a new one is built from the equipment's
        /// meters, or none when that fails. Child lines and saves get whatever is cached, which may
        /// be null.
        /// </summary>
        public CoMTMeterReadingGroup GetStartMeterReadingGroup()
        {
            if (!_bSaving && !IsChild)
            {
                if (_oStartMeterReadingGroup == null)
                {
                    if (_lStartMeterReadingGroupID > 0)
                    {
                        _oStartMeterReadingGroup = new CoMTMeterReadingGroup();
                        _oStartMeterReadingGroup.Load(this._lStartMeterReadingGroupID, null, true, false, true);
                        _oStartMeterReadingGroup.MeterSourceID = 2;
                    }
                    else if (EquipmentID > 0)
                    {
                        _oStartMeterReadingGroup = new CoMTMeterReadingGroup();
                        if (!_oStartMeterReadingGroup.LoadNewByEquipment(EquipmentID))
                        {
                            _oStartMeterReadingGroup = null;
                        }
                        else
                        {
                            _oStartMeterReadingGroup.MeterSourceID = 2;
                        }
                    }
                }
                else
                {
                    // If the equipment was changed after a group was attached, the start group is
                    // rebuilt for the new equipment and the end group is dropped, since both
                    // belong to the old equipment.
                    if (EquipmentID > 0 && _oStartMeterReadingGroup.EquipmentID != EquipmentID)
                    {
                        //this is for manually loaded groups, such as those in copy mode
                        _oStartMeterReadingGroup = null;
                        _oStartMeterReadingGroup = new CoMTMeterReadingGroup();
                        if (!_oStartMeterReadingGroup.LoadNewByEquipment(EquipmentID))
                        {
                            _oStartMeterReadingGroup = null;
                        }
                        else
                        {
                            _oStartMeterReadingGroup.MeterSourceID = 2;
                        }
                        _oEndMeterReadingGroup = null;
                    }
                }
            }

            return _oStartMeterReadingGroup;
        }

        /// <summary>
        /// Attaching a group marks the line dirty. IsDirty also checks the group's own flag.
        /// </summary>
        public void SetStartMeterReadingGroup(CoMTMeterReadingGroup newval)
        {
            _oStartMeterReadingGroup = newval;
            _bIsDirty = true;
        }

        /// <summary>
        /// The end group is loaded only once an end meter reading date exists, either from its
        /// stored ID or newly from the equipment. Any cached group is stamped with meter source 2
        /// on every call.
        /// </summary>
        public CoMTMeterReadingGroup GetEndMeterReadingGroup()
        {
            if (!IsDateNull(_dEndMeterReadingDate))
            {
                if (_oEndMeterReadingGroup == null)
                {
                    if (_lEndMeterReadingGroupID > 0)
                    {
                        _oEndMeterReadingGroup = new CoMTMeterReadingGroup();
                        _oEndMeterReadingGroup.Load(_lEndMeterReadingGroupID);
                    }
                    else if (EquipmentID > 0)
                    {
                        _oEndMeterReadingGroup = new CoMTMeterReadingGroup();
                        if (!_oEndMeterReadingGroup.LoadNewByEquipment(EquipmentID))
                        {
                            _oEndMeterReadingGroup = null;
                        }
                    }
                }
            }
            if (_oEndMeterReadingGroup != null)
            {
                _oEndMeterReadingGroup.MeterSourceID = 2;
            }
            return _oEndMeterReadingGroup;
        }

        /// <summary>
        /// Attaching an end group marks the line dirty.
        /// </summary>
        public void SetEndMeterReadingGroup(CoMTMeterReadingGroup Value)
        {
            _oEndMeterReadingGroup = Value;
            _bIsDirty = true;
        }

        /// <summary>
        /// Fills the line from one row. ParentContract must be set beforehand for child rows,
        /// because ParentIndexID is resolved through its Details. The dirty flag is cleared at the
        /// end because the state matches the database. The bookmark is built even when rs is null.
        /// </summary>
        private void Load(Results rs)
        {
            // Resets the remembered default tracking config, so the TrackingConfigID setter
            // compares against a value from this load.
            _lDefaultConfigID = -1;

            if (rs != null)
            {
                this.EquipmentID = rs.NZFieldValueInt("EquipmentID");
                this.ItemID = rs.NZFieldValueInt("ItemID");
                this.ItemDesc = rs.NZFieldValueString("Description");
                this.LocationRemarks = rs.NZFieldValueString("LocationRemarks");
                this._strEquipmentNumber = rs.NZFieldValueString("EquipmentNumber");
                this._strItemNumber = rs.NZFieldValueString("Item");
                this.Quantity = rs.FieldValueDouble("Quantity");
                this.UnitBaseRate = rs.FieldValueCurrency("UnitBaseRate");
                this.BaseRate = rs.NZFieldValueCurrency("BaseRate");
                this.NoteID = rs.NZFieldValueID("NoteID");
                this.NoteFlag = rs.NZFieldValueInt("NoteFlag");
                this.NoteCount = rs.NZFieldValueInt("NoteCount");
                this.BillCodeID = rs.NZFieldValueInt("BillCodeID");
                this.BillCode = rs.NZFieldValueString("BillCode");
                this.SerialNumber = rs.NZFieldValueString("SerialNumber");
                this.EquipItem = rs.NZFieldValueString("EquipItem");
                this.EquipItemID = rs.NZFieldValueInt("EquipItemID");
                this.EquipItemDesc = rs.NZFieldValueString("EquipItemDescription");
                this.TaxCodeID = rs.NZFieldValueInt("TaxCodeID");
                this.TaxExemptCodeID = rs.NZFieldValueInt("TaxExemptCodeID");
                this.Taxable = rs.FieldValueBool("Taxable");
                this.OverrideTaxable = rs.FieldValueBool("OverrideTaxable");
                this.BranchID = rs.FieldValueInt("BranchID");
                this.BranchName = rs.NZFieldValueString("BranchName");
                this.DivisionID = rs.FieldValueInt("DivisionID");
                this.BalanceSheetGroupID = rs.FieldValueInt("BalanceSheetGroupID");
                this.LeaseBalanceSheetGroupID = rs.NZFieldValueInt("LeaseBalanceSheetGroupID");
                this._cUnEarnedBalance = rs.FieldValueCurrency("UnearnedBalance");
                this._cUnEarnedLeaseBalance = rs.FieldValueCurrency("UnearnedLeaseBalance");
                this._cUnEarnedInterestBalance = rs.FieldValueCurrency("UnearnedInterestBalance");
                this._cUnEarnedLeasePostTermBalance = rs.FieldValueCurrency("UnearnedLeasePostTermBalance");
                // An empty make or model is shown as "---".
                this.Make = rs.NZFieldValueString("Make").Length == 0 ? "---" : rs.FieldValueString("Make");
                this.Model = rs.NZFieldValueString("Model").Length == 0 ? "---" : rs.FieldValueString("Model");
                this.UseContractLease = rs.FieldValueBool("UseContractLease");
                this._lContractDetailID = rs.FieldValueInt("ContractDetailID");
                this._lStartMeterReadingGroupID = rs.NZFieldValueInt("StartMeterReadingGroupID");
                this._lEndMeterReadingGroupID = rs.NZFieldValueInt("EndMeterReadingGroupID");
                this._dStartDate = rs.NZFieldValueDateTime("StartDate");
                this._dBillStartDate = rs.NZFieldValueDateTime("BillStartDate");
                this._dStartMeterReadingDate = rs.NZFieldValueDateTime("StartMeterReadingDate");
                this._dEndDate = rs.NZFieldValueDateTime("EndDate");
                this._dBillEndDate = rs.NZFieldValueDateTime("BillEndDate");
                this._dEndMeterReadingDate = rs.NZFieldValueDateTime("EndMeterReadingDate");
                this._bProrateStart = rs.FieldValueBool("ProrateStart");
                this._bProrateStartBillNow = rs.FieldValueBool("ProrateStartBillNow");
                this._bProrateStartAutoCalc = rs.FieldValueBool("ProrateStartAutoCalc");
                this._cProrateStartAmount = rs.FieldValueCurrency("ProrateStartAmount");
                this._bProrateEnd = rs.FieldValueBool("ProrateEnd");
                this._bProrateEndBillNow = rs.FieldValueBool("ProrateEndBillNow");
                this._bProrateEndAutoCalc = rs.FieldValueBool("ProrateEndAutoCalc");
                this._cProrateEndAmount = rs.FieldValueCurrency("ProrateEndAmount");
                this._lLocationID = rs.FieldValueInt("LocationID");
                this._strLocationName = rs.FieldValueString("CustomerName") + " (" + rs.FieldValueString("CustomerNumber") + ")";
                this.SyncLocationAddress = rs.FieldValueBool("SyncLocationAddress");
                this.Address = rs.FieldValueString("Address");
                this.City = rs.FieldValueString("City");
                this.State = rs.FieldValueString("State");
                this.Zip = rs.FieldValueString("Zip");
                this.Country = rs.FieldValueString("Country");
                this._dBaseBilledThruDate = rs.NZFieldValueDateTime("BaseBilledThruDate");
                this._dBaseBilledThruDateInitial = rs.NZFieldValueDateTime("BaseBilledThruDateInitial");
                SetBaseBilledThruForGUI();
                this.BaseBillingCycledThruDate = rs.NZFieldValueDateTime("BaseBillingCycledThruDate");
                this._dOverageBilledThruDate = rs.NZFieldValueDateTime("OverageBilledThruDate");
                this._dOverageBilledThruDateInitial = rs.NZFieldValueDateTime("OverageBilledThruDateInitial");
                SetOverageBilledThruForGUI();
                this._dBaseAccruedThruDate = rs.NZFieldValueDateTime("BaseAccruedThruDate");
                this._dBaseAccruedThruDateInitial = rs.NZFieldValueDateTime("BaseAccruedThruDateInitial");
                SetBaseAccruedThruForGUI();
                this.BaseAccrualCycledThruDate = rs.NZFieldValueDateTime("BaseAccrualCycledThruDate");
                this.BaseRateScheduleStartDate = rs.NZFieldValueDateTime("BaseRateScheduleStartDate");
                this.BaseRateScheduleStartDateType = rs.NZFieldValueInt("BaseRateScheduleStartDateType");
                this.BaseRateScheduleIsRenewalType = rs.NZFieldValueBool("BaseRateScheduleIsRenewalType");
                this.NextBaseIncreaseDate = rs.NZFieldValueDateTime("NextBaseIncreaseDate");
                this.NextBaseScheduleDetailID = rs.NZFieldValueInt("NextBaseScheduleDetailID");
                this.SLACodeID = rs.NZFieldValueInt("SLACodeID");
                this.ServiceHourCodeID = rs.NZFieldValueInt("ServiceHourCodeID");
                this.TerminationCodeID = rs.NZFieldValueInt("TerminationCodeID");
                this.BaseDistributionCodeID = rs.NZFieldValueInt("BaseDistributionCodeID");

                this.ContractDetailTypeID = rs.NZFieldValueInt("ContractDetailTypeID");

                this.DetailInstance = rs.FieldValueDouble("DetailInstance");

                // ParentIndexID is a 1-based position in the contract's Details. For example, 3
                // attaches this row to Details[2].
                if (rs.NZFieldValueInt("ParentIndexID") > 0)
                {
                    this.ParentContractDetail = this.ParentContract.Details[rs.NZFieldValueInt("ParentIndexID") - 1];
                    // This line's own index is taken as the current count of Details, which is
                    // correct only if the caller appends it to Details next.
                    this.MyIndexInTheDetailsCollectionOfTheContract = this.ParentContract.Details.Count;
                    this.ParentContractDetail.ContractDetailChildrenDetails.Add(this);
                    // Overwrites the ID that the ParentContractDetail setter copied from the
                    // parent object with the stored column value.
                    this.ParentContractDetailID = rs.NZFieldValueInt("ParentContractDetailID");
                    this.CombineWithParentBaseAmount = rs.FieldValueBool("CombineWithParentBaseAmount");

                    // Lease columns are read only for child rows of type 2.
                    if (rs.NZFieldValueInt("ContractDetailTypeID") == 2)
                    {
                        this.SubLeaseNumberMajor = rs.NZFieldValueString("SubLeaseMajor");
                        this.SubLeaseNumberMinor = rs.NZFieldValueString("SubLeaseMinor");
                        this.LeaseMonthlyTerms = rs.NZFieldValueInt("LeaseTerm");
                        this.LeasePaymentStartDate = rs.NZFieldValueDateTime("LeasePaymentStartDate");
                        this.LeasePaymentEndDate = rs.NZFieldValueDateTime("LeasePaymentEndDate");
                        this.LeaseRate = rs.NZFieldValueCurrency("LeaseRate");
                        this.LeaseRateFactor = rs.NZFieldValueDouble("LeaseRateFactor");
                        this.LeaseInterestRate = rs.NZFieldValueDouble("LeaseInterestRate");
                        this.LeaseAmountFinanced = rs.NZFieldValueDouble("LeaseFinancedAmount");
                        this.LeasePaymentAmount = rs.NZFieldValueDouble("LeasePaymentAmount");
                        this.LeasePrincipalBalance = rs.NZFieldValueDouble("LeasePrincipalBalance");
                        this.LeaseTerminationCodeID = rs.NZFieldValueID("LeaseTerminationCodeID");

                        this.AssetNumber = rs.FieldValueString("AssetNumber");
                    }
                }

                this._iLeaseDetailID = rs.NZFieldValueInt("ContractLeaseDetailID");

                // The custom distribution code mirrors BaseDistributionCodeID when the flag is
                // set.
                this.IsCustomDistributionCode = rs.NZFieldValueBool("IsCustomDistributionCode");
                if (this.IsCustomDistributionCode)
                {
                    this.CustomBaseDistributionCodeID = rs.NZFieldValueInt("BaseDistributionCodeID");
                }
                // Some property setters above may have raised the flag. Clearing it here marks the
                // freshly loaded line as clean.
                _bIsDirty = false;
                SetIsCurrentCache();
                SetStartDateForGUICache();
                SetEndDateForGUICache();
            }
            // Builds the bookmark key from the detail, equipment and item IDs.
            this._strBookmark = CoDBUtilities.MakeRandomKey(new object[] { this._lContractDetailID, this.EquipmentID, this.ItemID });
        }

        /// <summary>
        /// Refreshes location, address and tax fields from the stored row. Unsaved lines are
        /// skipped.
        /// </summary>
        public void ReLoadAddress()
        {
            //This doesn't apply to a new detail, because it doesn't have a contractdetailid yet
            if (ContractDetailID == DG.DB.Utils.Basic.IDNull)
                return;

            DG.DB.SQLString sql = null;
            Results rs = null;
            sql = new DG.DB.SQLString();

            // FOR ALL FIELDS THAT SHOULD BE UPDATED FROM SYNC FUNCTION - 
            // PLEASE MODIFY AUTOSYNCMODE USED IN MANUAL SYNC IN COCONTRACT, AUTOSYNCCONTRACTLOCATIONADDRESSES, COSCCONTRACTDETAIL, AND FRMSCCONTRACTWIZARD.
            // ALSO - CoSCContractDetail.ReLoadAddress does not refresh ConsolidateContractCharges values, be sure to update those on the page if you change query!

            sql.Append("SELECT cd.LocationID, cd.SyncLocationAddress, cd.Address, cd.City, cd.State, cd.Zip, cd.Country, l.CustomerName, l.CustomerNumber, cd.TaxExemptCodeID, cd.Taxable, cd.TaxCodeID " +
                "FROM SCContractDetails cd " +
                " INNER JOIN ARCustomers l ON l.CustomerID = cd.LocationID " +
                "WHERE cd.ContractDetailID = [@ContractDetailID]");
            // The INNER JOIN means a row whose location is missing returns nothing, and the fields
            // are then left unchanged.
            sql.addInt("@ContractDetailID", ContractDetailID);

            if (Connection.ExecuteSQLStringWithRs(sql, out rs))
            {
                // Assigning LocationID through its property clears the name cache, which is then
                // refilled from the same row.
                LocationID = rs.FieldValueInt("LocationID");
                _strLocationName = rs.FieldValueString("CustomerName") + " (" + rs.FieldValueString("CustomerNumber") + ")";
                SyncLocationAddress = rs.FieldValueBool("SyncLocationAddress");
                Address = rs.FieldValueString("Address");
                City = rs.FieldValueString("City");
                State = rs.FieldValueString("State");
                Zip = rs.FieldValueString("Zip");
                Country = rs.FieldValueString("Country");

                // The tax code is refreshed only when the line already holds one. The exempt code
                // and taxable flag are refreshed only when they are overridden on this line.
                if (TaxCodeID != DG.DB.Utils.Basic.IDNull)
                {
                    TaxCodeID = rs.NZFieldValueID("TaxCodeID");
                }

                if (OverrideTaxable)
                {
                    TaxExemptCodeID = rs.NZFieldValueID("TaxExemptCodeID");
                    Taxable = rs.FieldValueBool("Taxable");
                }
            }
            // Results are closed whether or not a row was found.
            Connection.CloseResults(rs);
            sql = null;
        }

        /// <summary>
        /// Collects the contract meters that belong to this line's equipment and detail instance.
        /// They come from the contract's available meters and from every contract meter group.
        /// Returns null when no parent contract is attached.
        /// </summary>
        public CoSCContractDetailMeters GetAllEquipmentMeters()
        {
            CoSCContractDetailMeters colMeters = null;
            CoSCContractDetailMeters TempColMeters = null;
            CoSCContractDetailMeter oMeter = null;

            if (this._oParentContract == null)
            {
                return colMeters;
            }
            TempColMeters = new CoSCContractDetailMeters();
            for (int i = 0; i < this._oParentContract.Details.AvailableMeters.Count; i++)
            {
                oMeter = this._oParentContract.Details.AvailableMeters[i];
                if (oMeter.EquipmentID == this.EquipmentID && oMeter.ContractDetail.DetailInstance == this.DetailInstance)
                {
                    TempColMeters.Add(oMeter);
                }
                oMeter = null;
            }
            for (int i = 0; i < this._oParentContract.ContractMeterGroups.Count; i++)
            {
                for (int iMeter = 0; iMeter < _oParentContract.ContractMeterGroups[i].Meters.Count; iMeter++)
                {
                    oMeter = _oParentContract.ContractMeterGroups[i].Meters[iMeter];
                    if (oMeter.EquipmentID == this.EquipmentID && oMeter.ContractDetail.DetailInstance == this.DetailInstance)
                    {
                        TempColMeters.Add(oMeter);
                    }
                    oMeter = null;
                }
            }

            colMeters = TempColMeters;
            TempColMeters = null;
            return colMeters;
        }

        /// <summary>
        /// Internal entry point through which the collection fills the line from a row.
        /// </summary>
        internal void InitData(Results rs)
        {
            Load(rs);
        }

        /// <summary>
        /// Asks the SC_Contract_GetCurrentItemRate_Base procedure for the item's contract rate. The
        /// contract's service hour code is used when it is positive, otherwise the branch's.
        /// </summary>
        public currency GetItemContractRate(int lItemID, int lBillingCycleID, int nBaseRatePeriod, CoSCContract.enumBaseRatePeriodType enBaseRatePeriodType, int lBillCodeID, int lContractServiceHourCodeID, int lBranchServiceHourCodeID, currency cCurrentBaseRate)
        {
            Command spCommand = new Command();
            spCommand.SetProcedure("SC_Contract_GetCurrentItemRate_Base");
            spCommand.AddInt("@vi_ItemID", lItemID);
            spCommand.AddInt("@vi_BillingCycleID", lBillingCycleID);
            spCommand.AddInt("@vi_BaseRatePeriod", nBaseRatePeriod);
            spCommand.AddInt("@vi_BaseRatePeriodType", (int)enBaseRatePeriodType);
            spCommand.AddInt("@vi_BillCodeID", lBillCodeID);
            spCommand.AddInt("@vi_ServiceHourCodeID", (lContractServiceHourCodeID > 0 ? lContractServiceHourCodeID : lBranchServiceHourCodeID));
            spCommand.AddCurrency("@rm_NextRate", 0, Command.ParameterDirection.Output);
            spCommand.AddInt("@ri_ItemContractRateID", 0, Command.ParameterDirection.Output);
            spCommand.AddBool("@rb_RateFound", false, Command.ParameterDirection.Output);
            DG.DB.Connection.ExecuteCommand(spCommand);
            // When the procedure finds no rate, the caller's current base rate is returned
            // unchanged.
            if (spCommand.ParameterBool("@rb_RateFound"))
            {
                return spCommand.ParameterCurrency("@rm_NextRate");
            }
            return cCurrentBaseRate;
        }
        /// <summary>
        /// Copies the equipment's descriptive fields onto the line, or blanks them all when no
        /// equipment object is held.
        /// </summary>
        public void ResetEquipmentInfoFromObject()
        {
            if (_oEquipment == null)
            {
                this.EquipmentNumber = "";
                this.SerialNumber = "";
                this.EquipItem = "";
                this.EquipItemID = 0;
                this.EquipItemDesc = "";
                this.Make = "";
                this.Model = "";
            }
            else
            {
                this.EquipmentNumber = _oEquipment.EquipmentNumber;
                this.SerialNumber = _oEquipment.SerialNumber;
                this.EquipItem = _oEquipment.Item;
                this.EquipItemID = _oEquipment.ItemID;
                this.EquipItemDesc = _oEquipment.ItemDesc;
                this.Make = _oEquipment.Make;
                this.Model = _oEquipment.Model;
            }
        }

        /// <summary>
        /// Checks that a manually entered billed-through or accrued-through date fits the
        /// contract's current period for one cycle type. Cycles that are not set up pass. The check
        /// applies only when an initial date was entered and no actual date exists. sMsg receives
        /// the resource message for a failure.
        /// </summary>
        public bool VerifyBilledOrAccruedThruDate(CoSCContract oContract, Consts.ContractCycleTypes nCycleType, string sEquipmentNumber, DateTime dBillStartDate, DateTime dBillEndDate, ref string sMsg)
        {
            bool bRtnValue = true;
            DateTime dContractDateToCompareTo = DateNull;
            DateTime dEquipDateToBeTested = DateNull;
            DateTime dEquipInitialDateToBeTested = DateNull;
            DateTime dLastBillingDate = DateNull;
            switch (nCycleType)
            {
                case Consts.ContractCycleTypes.BaseCycle:
                    if (!oContract.BaseBillingIsSetup)
                    {
                        return true;
                    }
                    dContractDateToCompareTo = oContract.BaseBilledThruDateEx;
                    dEquipDateToBeTested = this.BaseBilledThruDate;
                    dEquipInitialDateToBeTested = this.BaseBilledThruDateInitial;
                    dLastBillingDate = oContract.BaseLastBillingDate;
                    break;

                case Consts.ContractCycleTypes.OverageCycle:
                    if (!oContract.OverageBillingIsSetup)
                    {
                        return true;
                    }
                    dContractDateToCompareTo = oContract.OverageBilledThruDateEx;
                    dEquipDateToBeTested = this.OverageBilledThruDate;
                    dEquipInitialDateToBeTested = this.OverageBilledThruDateInitial;
                    dLastBillingDate = oContract.OverageLastBillingDate;
                    break;

                case Consts.ContractCycleTypes.AccrualCycle:
                    if (!oContract.BaseBillingIsSetup || !oContract.BaseAccrualsAreSetup)
                    {
                        return true;
                    }
                    dContractDateToCompareTo = oContract.BaseAccruedThruDateEx;
                    dEquipDateToBeTested = this.BaseAccruedThruDate;
                    dEquipInitialDateToBeTested = this.BaseAccruedThruDateInitial;
                    dLastBillingDate = oContract.BaseLastAccrualDate;
                    break;
            }

            if (dEquipInitialDateToBeTested != DateNull && dEquipDateToBeTested == DateNull)
            {
                // Accepted when the day after the entered date is the bill end date given, since
                // the entered date then covers the whole period.
                if (dEquipInitialDateToBeTested.AddDays(1) == dBillEndDate)
                {
                    bRtnValue = true;
                }
                else
                {
                    // Otherwise the day after the entered date must be the contract's last billing
                    // date. For example, a last billing date on the 1st requires an entry for the
                    // day before.
                    if (dEquipInitialDateToBeTested.AddDays(1) != dLastBillingDate)
                    {
                        switch (nCycleType)
                        {
                            case Consts.ContractCycleTypes.BaseCycle:
                                sMsg = DG.Resources.Strings.MessageStringGet(ME_NAME, "EquipmentXXXTheBaseBilledThruDateMustBeOneDayBeforeTheCurrentBillingPeriod", sEquipmentNumber);
                                break;
                            case Consts.ContractCycleTypes.OverageCycle:
                                sMsg = DG.Resources.Strings.MessageStringGet(ME_NAME, "EquipmentXXXTheOverageBilledThruDateMustBeOneDayBeforeTheCurrentBillingPeriod", sEquipmentNumber);
                                break;
                            case Consts.ContractCycleTypes.AccrualCycle:
                                sMsg = DG.Resources.Strings.MessageStringGet(ME_NAME, "EquipmentXXXTheBaseAccruedThruDateMustBeOneDayBeforeTheCurrentAccrualPeriod", sEquipmentNumber);
                                break;
                        }
                        bRtnValue = false;
                    }
                    else if (dBillStartDate > dLastBillingDate)
                    {
                        switch (nCycleType)
                        {
                            case Consts.ContractCycleTypes.BaseCycle:
                                sMsg = DG.Resources.Strings.MessageStringGet(ME_NAME, "EquipmentXXXTheBaseBilledThruDateNeedsToBeClearedSinceTheBillingStartDateIsNotBeforeTheCurrentBillingPeriod", sEquipmentNumber);
                                break; 
                            case Consts.ContractCycleTypes.OverageCycle:
                                sMsg = DG.Resources.Strings.MessageStringGet(ME_NAME, "EquipmentXXXTheOverageBilledThruDateNeedsToBeClearedSinceTheBillingStartDateIsNotBeforeTheCurrentBillingPeriod", sEquipmentNumber);
                                break;
                            case Consts.ContractCycleTypes.AccrualCycle:
                                sMsg = DG.Resources.Strings.MessageStringGet(ME_NAME, "EquipmentXXXTheBaseAccruedThruDateNeedsToBeClearedSinceTheBillingStartDateIsNotBeforeTheCurrentAccrualPeriod", sEquipmentNumber);
                                break;
                        }
                        bRtnValue = false;
                    }
                }
            }
            return bRtnValue;
        }

        /// <summary>
        /// Drops the cached equipment, then drops any meter group that no longer matches the
        /// equipment's meters, then refreshes the descriptive fields.
        /// </summary>
        public void ResetEquipmentObject()
        {
            if (_oEquipment != null)
            {
                _oEquipment.Clear();
                _oEquipment = null;
                // The cached equipment is already null here, so the sync check reads Equipment
                // again and compares against a fresh load from the database.
                if (this._oStartMeterReadingGroup != null && !IsTheEquipmentMetersAndMeterGroupInSync(this._oStartMeterReadingGroup))
                {
                    _oStartMeterReadingGroup = null;
                }
                if (this._oEndMeterReadingGroup != null && !IsTheEquipmentMetersAndMeterGroupInSync(this._oEndMeterReadingGroup))
                {
                    _oEndMeterReadingGroup = null;
                }
            }
            ResetEquipmentInfoFromObject();
        }

        /// <summary>
        /// Checks both ways that the group matches the equipment. Every active equipment meter must
        /// have a reading in the group, and every reading must refer to an active equipment meter.
        /// The Equipment getter creates an object when none is cached, so the check always runs.
        /// </summary>
        public bool IsTheEquipmentMetersAndMeterGroupInSync(CoMTMeterReadingGroup oGroup)
        {
            bool bReturn = true;
            if (Equipment != null)
            {
                for (int ii = 0; ii < _oEquipment.get_Meters().Count; ii++)
                {
                    DG.EA.BL.CoMTMeter oEquipMeter = _oEquipment.get_Meters()[ii];
                    if (oEquipMeter.Active)
                    {
                        int iEquipmentMeterID = oEquipMeter.ID;
                        DG.EA.BL.CoMTMeterReading oSeachReading = oGroup.GetMeterReadingByMeterID(iEquipmentMeterID);
                        if (oSeachReading == null)
                        {
                            bReturn = false;
                            break;
                        }
                    }
                    oEquipMeter = null;
                }
                if (bReturn)
                {
                    for (int ii = 0; ii < oGroup.Count; ii++)
                    {
                        CoMTMeterReading oGroupMeterReading = oGroup[ii];
                        bool blnFound = false;
                        for (int iii = 0; iii < _oEquipment.get_Meters().Count; iii++)
                        {
                            DG.EA.BL.CoMTMeter oMeter = _oEquipment.get_Meters()[iii];
                            if (oMeter.ID == oGroupMeterReading.MeterID && oMeter.Active)
                            {
                                blnFound = true;
                                break;
                            }
                            oMeter = null;
                        }
                        if (!blnFound)
                        {
                            bReturn = false;
                            break;
                        }
                        oGroupMeterReading = null;
                    }
                }
            }
            return bReturn;
        }

        /// <summary>
        /// For a child line, checks that a date lies within the parent line's start and end, using
        /// the contract start and then the contract expiration as fallbacks. Both parent objects
        /// must be attached.
        /// </summary>
        public bool IsDateWithinParentMinMaxDates(DateTime oDateTime)
        {
            return (oDateTime >= (_oParentContractDetail.MinStartDate != DateTime.MinValue ? _oParentContractDetail.MinStartDate : _oParentContract.StartDate) && oDateTime <= DateCoalesce(_oParentContractDetail.MaxEndDate, _oParentContract.ExpDate, Consts.SQLSERVER_MAX_DATE));
        }

        /// <summary>
        /// Checks the date against the parent line's earliest start, or the contract start when
        /// that is unset. The bound used is returned as text for the message.
        /// </summary>
        public bool IsDateLaterThanOrEqualToParentMinDate(DateTime oDateTime, ref string sMinStart)
        {
            sMinStart = (_oParentContractDetail.MinStartDate != DateNull ? _oParentContractDetail.MinStartDate : _oParentContract.StartDate).ToShortDateString();

            return oDateTime >= (_oParentContractDetail.MinStartDate != DateNull ? _oParentContractDetail.MinStartDate : _oParentContract.StartDate);
        }

        /// <summary>
        /// When the parent line is open-ended and the contract has an expiration date, the date is
        /// compared to the contract instead, and bComparedToParent reports which bound was used.
        /// The text shows the bound minus one day because end dates are exclusive.
        /// </summary>
        public bool IsDateEarlierThanOrEqualToParentMaxDate(DateTime oDateTime, ref string sMaxEnd, ref bool bComparedToParent)
        {
            if (_oParentContractDetail.MaxEndDate == Consts.SQLSERVER_MAX_DATE && _oParentContract.ExpDate != DateNull)
            {
                sMaxEnd = _oParentContract.ExpDate.AddDays(-1).ToShortDateString();
                bComparedToParent = false;
                return oDateTime <= _oParentContract.ExpDate;
            }
            else
            {
                sMaxEnd = _oParentContractDetail.MaxEndDate.AddDays(-1).ToShortDateString();
                bComparedToParent = true;
                return oDateTime <= _oParentContractDetail.MaxEndDate;
            }
        }

        /// <summary>
        /// Checks the date range against sibling subleases under the same parent. The line itself,
        /// identified by sublease number, and deleted siblings are skipped. Ranges are half-open
        /// and an unset end counts as the maximum date. For example, a sibling from March 1 to June
        /// 1 overlaps a new range from May 1 to July 1, but not one starting June 1.
        /// </summary>
        public bool DoStartAndEndDatesOverlapWithOtherChildDetailDates(DateTime oStartDate, DateTime oEndDate, ref string sMsg)
        {
            for (int ii = 0; ii < _oParentContractDetail.ContractDetailChildrenDetails.Count; ii++)
            {
                if (this.SubLeaseNumber != _oParentContractDetail.ContractDetailChildrenDetails[ii].SubLeaseNumber && !_oParentContractDetail.ContractDetailChildrenDetails[ii].Deleted
                        && DateCoalesce(oEndDate, Consts.SQLSERVER_MAX_DATE) > _oParentContractDetail.ContractDetailChildrenDetails[ii].StartDate
                        && oStartDate < DateCoalesce(_oParentContractDetail.ContractDetailChildrenDetails[ii].EndDate, Consts.SQLSERVER_MAX_DATE))
                {
                    // The lease number is shown as the contract lease number, a dot, and the
                    // sublease number.
                    string sLeaseNumber = _oParentContract.ContractLease.LeaseNumber + "." + _oParentContractDetail.ContractDetailChildrenDetails[ii].SubLeaseNumber;
                    if (_oParentContractDetail.ContractDetailChildrenDetails[ii].EndDate != DateNull)
                    {
                        sMsg = DG.Resources.Strings.MessageStringGet(ME_NAME, "ThisLeasesStartAndEndDatesOverlapWithAnotherLeaseLeaseThisLeaseMustEndBeforeStartDateOrStartAfterEndDateUnlessYouFirstChangeTheDateRangeOnLease", sLeaseNumber, _oParentContractDetail.ContractDetailChildrenDetails[ii].StartDate.ToShortDateString(), _oParentContractDetail.ContractDetailChildrenDetails[ii].EndDate.AddDays(-1).ToShortDateString(), sLeaseNumber);
                    }
                    else
                    {
                        sMsg = DG.Resources.Strings.MessageStringGet(ME_NAME, "ThisLeasesStartAndEndDatesOverlapWithAnotherLeaseLeaseThisLeaseMustEndBeforeStartDateUnlessYouFirstChangeTheDateRangeOnLease", sLeaseNumber, _oParentContractDetail.ContractDetailChildrenDetails[ii].StartDate.ToShortDateString(), sLeaseNumber);
                    }
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Checks that every non-deleted child fits inside the proposed start and end of this line.
        /// A child must not start before the minimum or end after the maximum, and its unset end
        /// counts as the maximum date. Returns false with a message at the first violation.
        /// </summary>
        public bool DoMinStartAndMaxEndDatesEncompassChildDetailDates(DateTime oMinStartDate, DateTime oMaxEndDate, ref string sMsg)
        {
            for (int ii = 0; ii < ContractDetailChildrenDetails.Count; ii++)
            {
                if (!ContractDetailChildrenDetails[ii].Deleted)
                {
                    if (ContractDetailChildrenDetails[ii].StartDate < oMinStartDate)
                    {
                        string sLeaseNumber = _oParentContract.ContractLease.LeaseNumber + "." + ContractDetailChildrenDetails[ii].SubLeaseNumber;
                        sMsg = DG.Resources.Strings.MessageStringGet(ME_NAME, "ThisEquipmentsStartDateIsNoLongerEqualToOrEarlierThanTheStartDateForLeaseLeaseTheLeaseMustStartOnOrAfterMinStartDate", sLeaseNumber, oMinStartDate.ToShortDateString());
                        return false;
                    }
                    if ((DateCoalesce(ContractDetailChildrenDetails[ii].EndDate, Consts.SQLSERVER_MAX_DATE) > oMaxEndDate))
                    {
                        string sLeaseNumber = _oParentContract.ContractLease.LeaseNumber + "." + ContractDetailChildrenDetails[ii].SubLeaseNumber;
                        sMsg = DG.Resources.Strings.MessageStringGet(ME_NAME, "ThisEquipmentsEndDateIsNoLongerEqualToOrLaterThanTheEndDateForLeaseLeaseTheLeaseMustEndOnOrBeforeMaxEndDate", sLeaseNumber, oMaxEndDate.AddDays(-1).ToShortDateString());
                        return false;
                    }
                    // Children with no end date are also checked by the end of their lease payment
                    // term.
                    if ((ContractDetailChildrenDetails[ii].EndDate == DateNull && ContractDetailChildrenDetails[ii].LeasePaymentEndDate > oMaxEndDate))
                    {
                        string sLeaseNumber = _oParentContract.ContractLease.LeaseNumber + "." + ContractDetailChildrenDetails[ii].SubLeaseNumber;
                        sMsg = DG.Resources.Strings.MessageStringGet(ME_NAME, "ThisEquipmentsEndDateIsNoLongerEqualToOrLaterThanTheLeaseTermEndDateForLeaseLeaseTheLeaseTermMustEndOnOrBeforeMaxEndDate", sLeaseNumber, oMaxEndDate.AddDays(-1).ToShortDateString());
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Builds the query that lists child lease lines for the spreadsheet, joining the lease,
        /// equipment, item, location, branch, distribution code, tax code and note.
        /// </summary>
        public static string GetChildrenDetailsForSpreadSheetQuery(bool bNoResults)
        {
            System.Text.StringBuilder oSB = new StringBuilder();

            oSB.Append(@"
SELECT cl.LeaseNumber, lc.LeaseCode, cd.SubLeaseMajor [SubLeaseNumber], cd.SubLeaseMinor [SubLeaseRevision], c.ContractNumber, derEq.EquipmentNumber, derEq.Make, derEq.Model, derEq.SerialNumber, cd.AssetNumber, 
i.Item, loc.CustomerNumber [LocationCustomer], cd.LeaseFinancedAmount, cd.LeasePaymentAmount, cd.LeaseRateFactor, cd.LeaseInterestRate, cd.StartDate, 
cd.LeasePaymentStartDate [LeaseTermStartDate], cd.LeaseTerm, cd.EndDate, cd.UnearnedLeaseBalance [UnearnedLease/PreTermBalance], cd.UnearnedInterestBalance, cd.UnearnedLeasePostTermBalance, 
cd.LeasePrincipalBalance, cd.BaseBilledThruDateInitial [BaseBilledThroughDate], b.BranchNumber, 
cbd.BaseDistributionCode [LeaseDistributionCode], tc.TaxCode, cd.CombineWithParentBaseAmount, n.Note [Notes]
FROM SCContractDetails cd
    INNER JOIN SCContracts c ON c.ContractID = cd.ContractID
    INNER JOIN SCContractLeases cl ON cl.ContractLeaseID = c.ContractLeaseID
    INNER JOIN SCLeaseCodes lc ON lc.LeaseCodeID = cl.LeaseCodeID
    LEFT JOIN (
		SELECT e.EquipmentID, e.EquipmentNumber, ma.Make, mo.Model, e.SerialNumber
		FROM SCEquipments e
		INNER JOIN ICModels mo ON mo.ModelID = e.ModelID
		INNER JOIN ICMakes ma ON ma.MakeID = mo.MakeID) derEq ON derEq.EquipmentID = cd.EquipmentID
	LEFT JOIN ICItems i ON cd.ItemID = i.ItemID
    INNER JOIN ARCustomers loc ON loc.CustomerID = cd.LocationID
    LEFT JOIN GLBranches b ON b.BranchID = cd.BranchID
    INNER JOIN SCContractBaseDistCodes cbd ON cbd.BaseDistributionCodeID = cd.BaseDistributionCodeID
    LEFT JOIN ShTaxCodes tc ON tc.TaxCodeID = cd.TaxCodeID
    LEFT JOIN SCContractDetailNotes n on cd.NoteID = n.NoteID
WHERE cd.ParentContractDetailID IS NOT NULL ");

            // With bNoResults, a filter on ContractDetailID = -1 is added, which lets a caller get
            // the column set without the data.
            if (bNoResults)
            {
                oSB.Append(" AND cd.ContractDetailID = -1 ");
            }
            oSB.Append(" ORDER BY cl.LeaseNumber, derEq.EquipmentNumber, i.Item, cd.SubLeaseMajor, cd.SubLeaseMinor ");

            return oSB.ToString();
        }

        /// <summary>
        /// Writes the line to SCContractDetails. It updates the row when the line has an ID and
        /// inserts otherwise. It returns the ID and does not clear the dirty flag. Only the Initial
        /// billed-through dates are written, and the lease columns only for type-2 lines.
        /// </summary>
        public int Save(bool bUseIndividualTaxCodes)
        {
            DG.DB.SQLStatement sqlContractDetails = new DG.DB.SQLStatement();
            CoTG oTG = null;
            sqlContractDetails.Reset("SCContractDetails");
            sqlContractDetails.addInt("ContractID", this.ParentContractID);
            sqlContractDetails.addZNInt("EquipmentID", this.EquipmentID);
            sqlContractDetails.addZNInt("ItemID", this.ItemID);
            sqlContractDetails.addZNString("Description", this.ItemDesc);
            sqlContractDetails.addString("LocationRemarks", this.LocationRemarks);
            sqlContractDetails.addDouble("Quantity", this.Quantity);
            sqlContractDetails.addCurrency("UnitBaseRate", this.UnitBaseRate);
            // The base rate is rounded to currency precision before it is stored.
            sqlContractDetails.addZNCurrency("BaseRate", DG.Utils.Numeric.RoundCurrency((currency)(double)this.BaseRate));
            sqlContractDetails.addZNDate("StartDate", this.StartDate);
            sqlContractDetails.addZNDate("BillStartDate", this.BillStartDate);
            sqlContractDetails.addZNDate("EndDate", this.EndDate);
            sqlContractDetails.addZNDate("BillEndDate", this.BillEndDate);
            sqlContractDetails.addBool("ProrateStart", this.ProrateStart);
            sqlContractDetails.addBool("ProrateStartBillNow", this.ProrateStartBillNow);
            sqlContractDetails.addBool("ProrateStartAutoCalc", this.ProrateStartAutoCalc);
            sqlContractDetails.addCurrency("ProrateStartAmount", this.ProrateStartAmount);
            sqlContractDetails.addBool("ProrateEnd", this.ProrateEnd);
            sqlContractDetails.addBool("ProrateEndBillNow", this.ProrateEndBillNow);
            sqlContractDetails.addBool("ProrateEndAutoCalc", this.ProrateEndAutoCalc);
            sqlContractDetails.addCurrency("ProrateEndAmount", this.ProrateEndAmount);
            sqlContractDetails.addInt("LocationID", this.LocationID);
            sqlContractDetails.addBool("SyncLocationAddress", this.SyncLocationAddress);
            sqlContractDetails.addString("Address", this.Address);
            sqlContractDetails.addString("City", this.City);
            sqlContractDetails.addString("State", this.State);
            sqlContractDetails.addString("Zip", this.Zip);
            sqlContractDetails.addString("Country", this.Country);
            // With contract-level taxes, 0 is passed in place of the line's own tax code.
            sqlContractDetails.addZNInt("TaxCodeID", (bUseIndividualTaxCodes ? this.TaxCodeID : 0));
            sqlContractDetails.addZNInt("TaxExemptCodeID", this.TaxExemptCodeID);
            sqlContractDetails.addBool("Taxable", this.Taxable);
            sqlContractDetails.addBool("OverrideTaxable", this.OverrideTaxable);
            sqlContractDetails.addInt("BranchID", this.BranchID);
            sqlContractDetails.addInt("DivisionID", this.DivisionID);
            sqlContractDetails.addInt("BalanceSheetGroupID", this.BalanceSheetGroupID);
            // A lease balance sheet group is written only for lines that use the contract lease.
            // IDNull is passed otherwise.
            if (this.UseContractLease)
            {
                sqlContractDetails.addZNInt("LeaseBalanceSheetGroupID", this.LeaseBalanceSheetGroupID);
            }
            else
            {
                sqlContractDetails.addZNInt("LeaseBalanceSheetGroupID", IDNull);
            }
            sqlContractDetails.addZNInt("BillCodeID", this.BillCodeID);
            sqlContractDetails.addZNInt("SLACodeID", this.SLACodeID);
            sqlContractDetails.addBool("UseContractLease", this.UseContractLease);
            sqlContractDetails.addZNInt("TerminationCodeID", this.TerminationCodeID);
            sqlContractDetails.addZNInt("BaseDistributionCodeID", this.BaseDistributionCodeID);
            sqlContractDetails.addZNDate("BaseBilledThruDateInitial", this.BaseBilledThruDateInitial);
            sqlContractDetails.addZNDate("BaseAccruedThruDateInitial", this.BaseAccruedThruDateInitial);
            sqlContractDetails.addZNDate("OverageBilledThruDateInitial", this.OverageBilledThruDateInitial);

            sqlContractDetails.addInt("ContractDetailTypeID", ContractDetailTypeID);
            sqlContractDetails.addDouble("DetailInstance", DetailInstance);

            // The parent ID column is written only when a parent is set.
            if (this.ParentContractDetailID != IDNull)
            {
                sqlContractDetails.addInt("ParentContractDetailID", this.ParentContractDetailID);
            }
            sqlContractDetails.addBool("CombineWithParentBaseAmount", this.CombineWithParentBaseAmount);
            if (this.ContractDetailTypeID == 2)
            {
                sqlContractDetails.addZNString("SubLeaseMajor", this.SubLeaseNumberMajor);
                sqlContractDetails.addZNString("SubLeaseMinor", this.SubLeaseNumberMinor);
                sqlContractDetails.addZNString("SubLeaseNumber", this.SubLeaseNumber);
                sqlContractDetails.addZNInt("LeaseTerm", this.LeaseMonthlyTerms);
                sqlContractDetails.addZNDate("LeasePaymentStartDate", this.LeasePaymentStartDate);
                sqlContractDetails.addZNDate("LeasePaymentEndDate", this.LeasePaymentEndDate);
                sqlContractDetails.addZNCurrency("LeaseRate", this.LeaseRate);
                sqlContractDetails.addZNDouble("LeaseRateFactor", this.LeaseRateFactor);
                sqlContractDetails.addZNDouble("LeaseInterestRate", this.LeaseInterestRate);
                sqlContractDetails.addZNCurrency("LeaseFinancedAmount", (currency)this.LeaseAmountFinanced);
                sqlContractDetails.addZNCurrency("LeasePaymentAmount", (currency)this.LeasePaymentAmount);

                sqlContractDetails.addZNInt("LeaseTerminationCodeID", LeaseTerminationCodeID);

                sqlContractDetails.addString("AssetNumber", AssetNumber);
            }
            sqlContractDetails.addString("UpdatorID", Common.AppUserName);
            sqlContractDetails.addPreparedString("LastUpdate", "GETDATE()");
            // Both contract and detail IDs are in the WHERE clause, so the update touches only
            // this contract's row.
            if (ContractDetailID > 0)
            {
                sqlContractDetails.Where.Append("ContractID = [@ContractID] AND ContractDetailID = [@ContractDetailID]");
                sqlContractDetails.Where.addInt("@ContractID", this.ParentContractID);
                sqlContractDetails.Where.addInt("@ContractDetailID", ContractDetailID);
                Connection.ExecuteStatement(sqlContractDetails, DG.DB.SQLStatement.StatementType.Update, false);
            }
            else
            {
                // Note and creator fields are set only on insert. The insert returns the new key,
                // which is stored through ContractDetailID.
                sqlContractDetails.addZNInt("NoteID", NoteID);
                sqlContractDetails.addInt("NoteFlag", NoteFlag);
                sqlContractDetails.addString("CreatorID", Common.AppUserName);
                sqlContractDetails.addPreparedString("CreateDate", "GETDATE()");
                ContractDetailID = Connection.ExecuteStatement(sqlContractDetails, DG.DB.SQLStatement.StatementType.Insert, true);
            }

            // Custom Properties
            if (System.Convert.ToDouble(DG.DB.Utils.Core.GetRegValue(0, "Config\\S/H", "EnableCustomProperties")) > 0)
            {
                if (_bCreateTGPropertiesCalled)
                {
                    if (TGProperties != null)
                    {
                        // The parent link is refreshed before saving, so a line that was just
                        // inserted passes its new ID.
                        TGProperties.Parent = this;
                        TGProperties.Save();
                    }
                    else
                    {
                        // Flagged as created but with no properties object: only the tracking
                        // config link is updated, with IDNull as the first argument.
                        oTG = new CoTG();

                        oTG.UpdateTrackingConfigLink(IDNull, ContractDetailID, DG.Tracking.DB.CoProcessID.PROCESSIDS.SCC_CONTRACTDETAIL);
                        oTG = null;

                    }
                }
            }
            return ContractDetailID;
        }

        /// <summary>
        /// Linear search of the contract lease details by LeaseDetailID. Returns INDEX_INVALID when
        /// none matches.
        /// </summary>
        public int GetLeaseDetailIndex()
        {
            for (int ii = 0; ii < _oParentContract.ContractLease.Details.Count; ii++)
            {
                if (_oParentContract.ContractLease.Details[ii].LeaseDetailID == this.LeaseDetailID)
                {
                    return ii;
                }
            }
            return Consts.INDEX_INVALID;
        }

        /// <summary>
        /// Finds the contract lease detail for this line and caches it. The lookup is by
        /// LeaseDetailID when known. Otherwise equipment lines match on equipment and detail
        /// instance, and item lines match on item, location and instance. Returns null when nothing
        /// matches.
        /// </summary>
        public CoSCContractLeaseDetail GetLeaseDetail()
        {
            if (this.LeaseDetail != null)
            {
                return LeaseDetail;
            }
            if (this.LeaseDetailID != IDNull)
            {
                for (int ii = 0; ii < this._oParentContract.ContractLease.Details.Count; ii++)
                {
                    if (_oParentContract.ContractLease.Details[ii].LeaseDetailID == this.LeaseDetailID)
                    {
                        _oLeaseDetail = _oParentContract.ContractLease.Details[ii];
                        break;
                    }

                }
            }
            else
            {
                for (int ii = 0; ii < this._oParentContract.ContractLease.Details.Count; ii++)
                {
                    if (this.EquipmentID != IDNull)
                    {
                        if (_oParentContract.ContractLease.Details[ii].EquipmentID == this.EquipmentID && _oParentContract.ContractLease.Details[ii].SCContractDetailInstance == this.DetailInstance)
                        {
                            _oLeaseDetail = _oParentContract.ContractLease.Details[ii];
                            break;
                        }
                    }
                    else
                    {
                        if (_oParentContract.ContractLease.Details[ii].ItemID == this.ItemID && _oParentContract.ContractLease.Details[ii].LocationID == this.LocationID && this._oParentContract.ContractLease.Details[ii].SCContractDetailInstance == this.DetailInstance)
                        {
                            _oLeaseDetail = _oParentContract.ContractLease.Details[ii];
                            break;
                        }
                    }
                }
            }
            return LeaseDetail;
        }
        /// <summary>
        /// Releases the tracking properties held by this line.
        /// </summary>
        public void Clear()
        {
            ClearTGProperties();
        }

        /// <summary>
        /// Clears the properties object before dropping the reference, so the next TGProperties
        /// read builds a new one.
        /// </summary>
        public void ClearTGProperties()
        {
            if (_oTGProperties != null)
            {
                _oTGProperties.Clear();
                _oTGProperties = null;
            }
        }

        private CoShTGEntryTypes _oTGProperties = null;

        /// <summary>
        /// Builds the tracking properties once, for this line's value group and stored config. The
        /// created flag and default config are recorded only on success, so a failed build is
        /// retried on the next read.
        /// </summary>
        public CoShTGEntryTypes TGProperties
        {
            get
            {
                CoTG oTG = null;

                if (_oTGProperties == null && !_bCreateTGPropertiesCalled)
                {
                    oTG = new CoTG();
                    _oTGProperties = oTG.CreateEntryType(DG.Utils.Consts.CO_COLLECT | DG.Utils.Consts.CO_UPDATE, DG.Utils.Consts.DialogOpenMode.Modal, 516, this.TrackingValueGroupID, this.TrackingConfigID, DG.Tracking.DB.CoProcessID.PROCESSIDS.SCC_CONTRACTDETAIL, this.ContractDetailID);
                    if (_oTGProperties != null)
                    {
                        _oTGProperties.Parent = this;
                        _bCreateTGPropertiesCalled = true;
                        _lDefaultConfigID = _oTGProperties.TrackingConfigID;
                    }
                    oTG = null;
                }
                return _oTGProperties;
            }
        }

        public int TrackingConfigID
        {
            get
            {
                // Reads the stored config from the database on every call, using the current
                // ContractDetailID.
                return DG.DB.Connection.GetSingleDBValueNZInt("ShTrackingConfigID", "SCContractDetails", "ContractDetailID = " + ContractDetailID.ToString());
            }
            set
            {
                CoTG oTG = null;
                // -1 drops the properties object without touching the created flag.
                if (value == -1)
                {
                    _oTGProperties = null;
                    return;
                }

                // Reselecting the default config rebuilds the properties only when none are cached
                // or the cached ones use another config.
                if (value == _lDefaultConfigID)
                {
                    if (_oTGProperties != null)
                    {
                        if (_oTGProperties.TrackingConfigID != _lDefaultConfigID)
                        {
                            oTG = new CoTG();
                            _oTGProperties = oTG.CreateEntryType(DG.Utils.Consts.CO_COLLECT | DG.Utils.Consts.CO_UPDATE, DG.Utils.Consts.DialogOpenMode.Modal, 516, this.TrackingValueGroupID, value, DG.Tracking.DB.CoProcessID.PROCESSIDS.SCC_CONTRACTDETAIL, this.ContractDetailID);
                            if (_oTGProperties != null)
                            {
                                _oTGProperties.Parent = this;
                            }
                        }
                    }
                    else
                    {
                        oTG = new CoTG();
                        _oTGProperties = oTG.CreateEntryType(DG.Utils.Consts.CO_COLLECT | DG.Utils.Consts.CO_UPDATE, DG.Utils.Consts.DialogOpenMode.Modal, 516, this.TrackingValueGroupID, value, DG.Tracking.DB.CoProcessID.PROCESSIDS.SCC_CONTRACTDETAIL, this.ContractDetailID);
                        if (_oTGProperties != null)
                        {
                            _oTGProperties.Parent = this;
                        }
                    }
                }
                else
                {
                    // A non-default config is built with value group -1 in place of the line's own
                    // group, and the parent link is not set here.
                    oTG = new CoTG();
                    _oTGProperties = oTG.CreateEntryType(DG.Utils.Consts.CO_COLLECT | DG.Utils.Consts.CO_UPDATE, DG.Utils.Consts.DialogOpenMode.Modal, 516, -1, value, DG.Tracking.DB.CoProcessID.PROCESSIDS.SCC_CONTRACTDETAIL, this.ContractDetailID);
                }
                // The created flag is raised only when an object was produced, so Save knows there
                // is something to store.
                if (_oTGProperties != null)
                {
                    _bCreateTGPropertiesCalled = true;
                }
            }
        }

        /// <summary>
        /// Link ID is the line's own ContractDetailID.
        /// </summary>
        public int LinkID
        {
            get
            {
                return ContractDetailID;
            }
        }

        /// <summary>
        /// Default tracking config. Load resets it to -1, and the first successful TGProperties
        /// build sets it.
        /// </summary>
        private int _lDefaultConfigID;

        public int DefaultConfig
        {
            get
            {
                return _lDefaultConfigID;
            }
        }

        /// <summary>
        /// The finalizer clears any equipment object still held.
        /// </summary>
        ~CoSCContractDetail()
        {
            if (_oEquipment != null)
            {
                _oEquipment.Clear();
            }
        }
    }
}
