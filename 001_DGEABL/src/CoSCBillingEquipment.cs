/*
 * Holds the billing and accrual state for one piece of contract equipment: coverage and bill
 * dates, base, overage, lease and accrual amounts, and collections of cycle charges, rate
 * schedules and misc charges. SetStartAndEndDates derives the bill, min, max and contract-fallback
 * (Ex) dates. The Ex dates are later read by
 * InsertItemContractRates_AutoUpdateWhenBilling_RateScheduleDetails and
 * PopulateAmortizationScheduleAndRateSchedule, so those methods see DateNull defaults until it has
 * run. Both of those methods add rate schedules to BaseRateSchedules and advance
 * MaxBaseScheduleDate and NextBaseScheduleDetailID, and the lease method also reports
 * principal-balance mismatches through StatusMsg. The accessors keyed by distribution type map one
 * enum value onto the Base, Lease, Interest or LeasePostTerm variant of the accrual fields.
 */
namespace DG.EA.BL
{
    using System.Runtime.InteropServices;
    using DG.DB;
    using DG.DB.Utils;
    using DG.Resources;
    using DG.Utils;
    using DG.Utils.Obsolete;
    using System;
    using System.Text;

    /// <summary>
	/// Summary description for CoSCBillingEquipment.
	/// </summary>
	[ProgId("CoSCBillingEquipment_NET.CoSCBillingEquipment")]
    public class CoSCBillingEquipment : ICoCollectable
    {
        /// <summary>
        /// Resource section name handed to Strings.MessageStringGet when
        /// PopulateAmortizationScheduleAndRateSchedule appends a principal-balance mismatch message
        /// to StatusMsg.
        /// </summary>
        private const string ME_NAME = "CoSCBillingEquipment";

        /// <summary>BaseBillingTypeID: 1 is a plain base billing.</summary>
        public static class enumBaseBillingType
        {
            public const int enBaseBillingBase = 1;
        }
        /// <summary>
        /// Backing field for AmortizationSchedule. It stays null until the getter first runs or a
        /// caller assigns a value.
        /// </summary>
        private CoSCContractAmortization _oAmortizationSchedule;

        #region Public Properties

        /// <summary>This is the InvoiceID to which this equipment should be associated if saved to the database.</summary>
        public int BillingID { get; set; }
        /// <summary>This is the BillingEquipment ID that is saved in the database.</summary>
        public int BillingEquipmentID { get; set; }
        /// <summary>This ContractDetailID will be the same as the SCContractDetailID unless the equipment is a unit on a meter group.</summary>
        public int ContractDetailID { get; set; }
        public int EquipmentDetailID { get; set; }
        public int EquipmentID { get; set; }
        public int ItemID { get; set; }
        public int EquipmentItemID { get; set; }
        /// <summary>
        /// Stored as a double. SetEquipmentItemNumberForGUICache adds it in parentheses to the
        /// display number only when it is greater than 1, so an instance of 1 or 0 shows no suffix.
        /// </summary>
        public double SCContractDetailInstance { get; set; }
        public bool CombineWithParentBaseAmount { get; set; }
        public int NextContractRateScheduleIndexToCheck { get; set; }

		public int NextEquipmentRateScheduleIndexToCheck { get; set; }
		
        //Used to know whether to check for base cycles or catch-up base cycles.
		public int NextBaseBillingCycleChargeIndexToCheck { get; set; }
		public int BillStartDateType { get; set; }
        /// <summary>
        /// This BillEndDateType will always be btBaseCycle for Meter Units, but be btCoverage for each other equipment type
        /// </summary>
        public int BillEndDateType { get; set; }
        public bool HasBeenOverageBilledThruItsEndDate { get; set; }

        /// <summary>Used only when the NextBaseAmount for the equipment can be determined in advance of the cycle-to-date.</summary>
        public DateTime MaxBaseScheduleDate { get; set; } = Basic.DateNull;

        /// <summary>
        /// True only when MaxBaseScheduleDate equals MaxBaseScheduleDate_CycleOf and is not
        /// DateNull. Both dates start as DateNull, so a new instance reports false. The lease
        /// schedule builder and the insertion branch of the item-contract-rate method set both
        /// dates together, which makes this true. The early-return branch of that method raises
        /// only MaxBaseScheduleDate, which leaves this false unless _CycleOf already held the same
        /// date.
        /// </summary>
        public bool MaxBaseScheduleDateIsCycleOf
        {
            get
            {
                return (MaxBaseScheduleDate == MaxBaseScheduleDate_CycleOf) && (MaxBaseScheduleDate != Basic.DateNull);
            }
        }

        /// <summary>
        /// Gets and sets the MaxBaseScheduleDate_CycleOf.   This should only be used by core billing.
        /// The public property is for allowing core billing to properly set the variable.
        /// </summary>
        public DateTime MaxBaseScheduleDate_CycleOf { get; set; } = Basic.DateNull;

        /// <summary>Used only when the NextBaseAmount for the equipment can be determined in advance of the cycle-to-date.</summary>
        public int NextBaseScheduleDetailID { get; set; }

        /// <summary>Used only when the NextBaseAmount for the equipment can be determined in advance of the cycle-to-date.</summary>
        public int NextBaseMethod { get; set; }

        /// <summary>Used only when the NextBaseAmount for the equipment can be determined in advance of the cycle-to-date.</summary>
        public double NextBaseRateIncreaseValue { get; set; }

        /// <summary>Used only when the NextBaseAmount for the equipment can be determined in advance of the cycle-to-date.</summary>
        public int NextBaseRoundNoDigits { get; set; }

        /// <summary>Used only when the NextOvgAmount for the equipment can be determined in advance of the cycle-to-date.</summary>
        public int NextOvgMethod { get; set; }

        /// <summary>Used only when the NextOvgAmount for the equipment can be determined in advance of the cycle-to-date.</summary>
        public double NextOvgRateIncreaseValue { get; set; }

        /// <summary>Used only when the NextOvgAmount for the equipment can be determined in advance of the cycle-to-date.</summary>
        public int NextOvgRoundNoDigits { get; set; }

        /// <summary>The value at the equipment level that defines whether this equipment's base period should be prorated on its first billing.</summary>
        public bool ProrateStart { get; set; }

        /// <summary>The value at the equipment level that defines whether this equipment's base period should be prorated on its last billing.</summary>
        public bool ProrateEnd { get; set; }

        /// <summary>The amount that this equipment should be charged for if this equipment is a click charge</summary>
        public double Copies { get; set; }

        /// <summary>The number of meters that the user enters on the invoice for click charge equipment</summary>
        public int MeterCount { get; set; }

        /// <summary>This equipment's SCContractDetailID if this invoice has already been saved in the database.</summary>
        public int SCContractDetailID { get; set; }

        /// <summary>This equipment's LocationID if this invoice has already been saved in the database.</summary>
        public int LocationID { get; set; }

        public int BaseBillingTypeID { get; set; }

        public int TaxCodeID { get; set; }
        public int TaxExemptCodeID { get; set; }
        public bool OverrideTaxable { get; set; }
        public bool Taxable { get; set; }

        public string Description { get; set; } = "";


        public currency BaseAmount { get; set; } = 0;
        public currency NextBaseAmount { get; set; } = 0;  //NextBaseAmount is to be used when the NextBaseCycleTo dates are known.  Not currently being used, but is being set.
        public currency CurNonAdjustedBaseAmount { get; set; } = 0;  //CurNonAdjustedBaseAmount is to be used when the CurNonAdjustedBaseCycleTo dates are known.   Not currently being used, but is being set.
        public double Quantity { get; set; }
        public int BaseDistCodeID { get; set; }
        public int ContractDetailTypeID { get; set; } = Basic.IDNull;

        /// <summary>
        /// Starts at Consts.INDEX_INVALID, the same default as CurrentBaseCycleCharges_Index, so a
        /// new instance has neither index set to a position in a collection.
        /// </summary>
        public int ParentBillingEquipmentIndex { get; set; } = Consts.INDEX_INVALID;

        public int ParentBillingEquipmentID { get; set; } = Basic.IDNull;
        public int ParentSCContractDetailID { get; set; } = Basic.IDNull;

        /// <summary>
        /// Every date pair here starts at DateNull. IncludeEquipmentOnInvoice and
        /// IncludeEquipmentInAccrual treat a from/to window as present only when both ends differ
        /// from DateNull.
        /// </summary>
        public DateTime BaseFromDate { get; set; } = Basic.DateNull;
        public DateTime BaseToDate { get; set; } = Basic.DateNull;

        public DateTime BillBaseFromDate { get; set; } = Basic.DateNull;
        public DateTime BillBaseToDate { get; set; } = Basic.DateNull;

        public DateTime NonAdjustedBaseFromDate { get; set; } = Basic.DateNull;
        public DateTime NonAdjustedBaseToDate { get; set; } = Basic.DateNull;

        public DateTime OverageFromDate { get; set; } = Basic.DateNull;
        public DateTime OverageToDate { get; set; } = Basic.DateNull;

        /// <summary>
        /// PopulateAmortizationScheduleAndRateSchedule copies this before it builds the lease
        /// schedule. The copy can push the stop date past EndDateEx, picks the amortization period
        /// whose balance is checked, and, together with the property itself, decides whether the
        /// final financed-amount check runs.
        /// </summary>
        public DateTime BaseBilledThruDate { get; set; } = Basic.DateNull;
        public DateTime TempBaseBilledThruDate { get; set; } = Basic.DateNull;

        public DateTime OverageBilledThruDate { get; set; } = Basic.DateNull;
        public DateTime TempOverageBilledThruDate { get; set; } = Basic.DateNull;

        public DateTime BaseAccruedThruDate { get; set; } = Basic.DateNull;
        public DateTime TempBaseAccruedThruDate { get; set; } = Basic.DateNull;

        /// <summary>
        /// InsertItemContractRates_AutoUpdateWhenBilling_RateScheduleDetails returns without change
        /// when this is DateNull. Otherwise the day after this date becomes the begin date of the
        /// schedule it inserts.
        /// </summary>
        public DateTime EquipmentWarrantyDate { get; set; } = Basic.DateNull;

        public DateTime MaxBilledThruDateBeforeAnyCredits { get; set; } = Basic.DateNull;

        /// <summary>This field gets set to True after a MeterGroup's last unit has been billed to determine whether any meter group 
        /// units that were removed at some point during the overage period should have amounts assessed on the last billing.
        /// </summary>
        public bool MGUnearnedBalanceExists { get; set; } = false;

        public bool ThisEquipmentIsOnAMeterGroupThatIsBillingNow { get; set; } = false;
        public bool ThisEquipmentHasBeenRemovedButIsStillPartOfCurrentOveragePeriod { get; set; } = false;
        public bool UpdatedToCurrentItemContractRate { get; set; } = false;

        public bool TerminatedEquipmentThatShouldHaveAlreadyAccrued { get; set; } = false;

        public bool ThisEquipmentIsOnAnActiveMeterGroupWithBaseAmount { get; set; } = false;


        /// <summary>
        /// The coverage, bill, min and max dates are written together by SetStartAndEndDates. A
        /// bill date is DateNull whenever its coverage date is DateNull.
        /// </summary>
        public DateTime StartDate { get; set; } = Basic.DateNull;
        public DateTime EndDate { get; set; } = Basic.DateNull;
        public DateTime BillStartDate { get; set; } = Basic.DateNull;
        public DateTime MinStartDate { get; set; } = Basic.DateNull;
        public DateTime BillEndDate { get; set; } = Basic.DateNull;
        public DateTime MaxEndDate { get; set; } = Basic.DateNull;
        public DateTime MinEndDate { get; set; } = Basic.DateNull;
        /// <summary>
        /// Each Ex date equals its plain counterpart, or the contract's StartDateEx or ExpDateEx
        /// when the plain date is DateNull. The schedule-building methods read these, not the plain
        /// dates.
        /// </summary>
        public DateTime StartDateEx { get; set; } = Basic.DateNull;
        public DateTime BillStartDateEx { get; set; } = Basic.DateNull;
        public DateTime MinStartDateEx { get; set; } = Basic.DateNull;
        public DateTime EndDateEx { get; set; } = Basic.DateNull;
        public DateTime BillEndDateEx { get; set; } = Basic.DateNull;
        public DateTime MaxEndDateEx { get; set; } = Basic.DateNull;
        public DateTime MinEndDateEx { get; set; } = Basic.DateNull;
        public DateTime NextBaseIncreaseDate { get; set; } = Basic.DateNull;
        public int NextOvgScheduleDetailID { get; set; } = Basic.IDNull;
        public DateTime NextOvgIncreaseDate { get; set; } = Basic.DateNull;
        public bool ProrateStartAutoCalc { get; set; } = true;
        public bool ProrateEndAutoCalc { get; set; } = true;
        public bool DisqualifiedForOverageProrateBillNowInvoice { get; set; } = false;
        public currency ProrateStartAmount { get; set; } = 0;
        public currency ProrateEndAmount { get; set; } = 0;
        public DateTime PrevBaseFromDate { get; set; } = Basic.DateNull;
        public DateTime PrevBaseToDate { get; set; } = Basic.DateNull;
        public currency PrevBaseAmount { get; set; } = 0;
        public currency CurrentBaseAmount { get; set; } = 0;
        public string LocationName { get; set; } = string.Empty;
        public string LocationNumber { get; set; } = string.Empty;
        public string Address { get; set; } = string.Empty;
        public string City { get; set; } = string.Empty;
        public string State { get; set; } = string.Empty;
        public string Zip { get; set; } = string.Empty;
        public string Country { get; set; } = string.Empty;
        public string LocationNotes { get; set; } = "";
        public currency LeaseAmount { get; set; } = 0;
        public currency NonAdjustedLeaseAmount { get; set; } = 0;
        public currency TotalLeaseAmount { get; set; } = 0;
        public currency DistTaxAmount { get; set; } = 0;
        public currency UnitBaseAmount { get; set; } = 0;
        public currency MiscChargeAmount { get; set; } = 0;
        public currency DistMGBaseAmount { get; set; } = 0;
        public currency DistMGAccrualBaseAmount { get; set; } = 0;
        public currency DistContractAdjBaseAmount { get; set; } = 0;
        public currency DistOverageAmount { get; set; } = 0;
        public currency AccrualBaseAmount { get; set; } = 0;
        public currency AccrualLeaseAmount { get; set; } = 0;
        public currency AccrualInterestAmount { get; set; } = 0;
        public currency AccrualPrincipalAmount { get; set; } = 0;
        public currency AccrualLeasePostTermAmount { get; set; } = 0;
        public DateTime AccrualBaseFromDate { get; set; } = Basic.DateNull;
        public DateTime AccrualBaseToDate { get; set; } = Basic.DateNull;
        public DateTime AccrualBillBaseFromDate { get; set; } = Basic.DateNull;
        public DateTime AccrualBillBaseToDate { get; set; } = Basic.DateNull;
        public currency BilledAmountForAllBillingsAheadOfTheAccrualCycle_Base { get; set; } = 0;
        public currency BilledAmountForAllBillingsAheadOfTheAccrualCycle_Lease { get; set; } = 0;
        public currency BilledAmountForAllBillingsAheadOfTheAccrualCycle_Interest { get; set; } = 0;
        public currency BilledAmountForAllBillingsAheadOfTheAccrualCycle_LeasePostTerm { get; set; } = 0;
        public DateTime AccrualTrueUpDate_Base { get; set; } = Basic.DateNull;
        public DateTime AccrualTrueUpDate_Lease { get; set; } = Basic.DateNull;
        public DateTime AccrualTrueUpDate_Interest { get; set; } = Basic.DateNull;
        public DateTime AccrualTrueUpDate_LeasePostTerm { get; set; } = Basic.DateNull;
        public bool AccrualTrueUpHasBeenDone_Base { get; set; }
        public bool AccrualTrueUpHasBeenDone_Lease { get; set; }
        public bool AccrualTrueUpHasBeenDone_Interest { get; set; }
        public bool AccrualTrueUpHasBeenDone_LeasePostTerm { get; set; }
        /// <summary>
        /// Starts at Consts.INDEX_INVALID until a caller sets it.
        /// </summary>
        public int CurrentBaseCycleCharges_Index { get; set; } = Consts.INDEX_INVALID;
        public currency CurrentBaseCycleCharges_AmountThatWillBeAccruedThisAccrualSession { get; set; } = 0;
        /// <summary>
        /// PopulateAmortizationScheduleAndRateSchedule splits and rebuilds the existing
        /// BaseRateSchedules only when BaseRateSchedules is not empty, LeasePaymentStartDate is set
        /// and this date is later than LeasePaymentStartDate.
        /// </summary>
        public DateTime MaxHistoricalScheduleDate { get; set; } = Basic.DateNull;
        public DateTime MinHistoricalScheduleDate { get; set; } = Basic.DateNull;

        /// <summary>
        /// These public fields start as empty collections, so callers can add to them without
        /// creating them first. PopulateAmortizationScheduleAndRateSchedule and the
        /// item-contract-rate method both clear and rebuild BaseRateSchedules in place.
        /// </summary>
        public CoCollection<CoSCBillingEquipmentBaseCycleCharge> BaseCycleCharges = new CoCollection<CoSCBillingEquipmentBaseCycleCharge>();
        public CoCollection<CoSCBillingEquipmentBaseCycleCharge> AccrualCycleCharges = new CoCollection<CoSCBillingEquipmentBaseCycleCharge>();
        public CoCollection<CoSCContractRateSchedule> BaseRateSchedules = new CoCollection<CoSCContractRateSchedule>();
        public CoCollection<CoSCBillingContractMiscCharge> MiscCharges = new CoCollection<CoSCBillingContractMiscCharge>();


        //LEASE RELATED PROPERTIES
        //========================
        public string SubLeaseNumberMajor { get; set; } = string.Empty;
        public string SubLeaseNumberMinor { get; set; } = string.Empty;
        //LeasePaymentPeriodType will be collected at the contract level but will be used when creating the amortization schedule at each 
        //  equipment level.
        public DateTime LeasePaymentStartDate = Basic.DateNull;
        public DateTime LeasePaymentEndDate { get; set; } = Basic.DateNull;
        /// <summary>
        /// Passed with LeaseTerm, LeasePaymentAmount and LeaseFinancedAmount to
        /// CalculateAmortizationSchedule. These values decide the periods that become lease rate
        /// schedules.
        /// </summary>
        public double LeaseInterestRate { get; set; }
        /// <summary>
        /// Also used by CalcLeaseTermStartAndEndDates. A value of 0 skips the financed-amount check
        /// at the end of PopulateAmortizationScheduleAndRateSchedule.
        /// </summary>
        public int LeaseTerm { get; set; }
        public currency LeaseFinancedAmount { get; set; } = 0;
        public currency LeasePaymentAmount { get; set; } = 0;
        public currency UnearnedLeaseBalance { get; set; } = 0;
        public currency UnearnedInterestBalance { get; set; } = 0;
        public currency UnearnedLeasePostTermBalance { get; set; } = 0;
        /// <summary>
        /// Compared with the amortization detail's BalanceAmount for the period ending the day
        /// after the billed-thru date. When nothing has been billed yet, it is compared with
        /// LeaseFinancedAmount instead. A difference produces a status message.
        /// </summary>
        public currency PrincipalBalance { get; set; } = 0;
        public currency TempUnearnedLeaseBalance { get; set; } = 0;
        public currency TempUnearnedInterestBalance { get; set; } = 0;
        public currency TempUnearnedLeasePostTermBalance { get; set; } = 0;
        public currency TempPrincipalBalance { get; set; } = 0;
        /// <summary>
        /// Messages are only appended here and are never cleared by this class, so one run can add
        /// up to one message per amortization period plus the final financed-amount message.
        /// </summary>
        public string StatusMsg { get; set; } = "";
        /// <summary>
        /// Set to 1 whenever this class appends to StatusMsg, and not reset here.
        /// </summary>
        public int StatusMsgType { get; set; }

        /// <summary>
        /// Created on first read, so callers can use AmortizationSchedule.Details without a null
        /// check.
        /// </summary>
        public CoSCContractAmortization AmortizationSchedule
        {
            get
            {
                if (this._oAmortizationSchedule == null)
                {
                    this._oAmortizationSchedule = new CoSCContractAmortization();
                }
                return this._oAmortizationSchedule;
            }
            // Assigning null is accepted, and the next read replaces it with a new, empty
            // CoSCContractAmortization.
            set { this._oAmortizationSchedule = value; }
        }

        public string EquipmentNumber { get; set; } = string.Empty;
        public string EquipmentItemNumberForGUI { get; set; } = string.Empty;
        public string ItemNumber { get; set; } = string.Empty;
        public string SerialNumber { get; set; } = string.Empty;
        public string ItemDesc { get; set; } = string.Empty;
        public string Make { get; set; } = string.Empty;
        public string Model { get; set; } = string.Empty;
        public currency UnearnedBalance { get; set; } = 0;
        public currency TempUnearnedBalance { get; set; } = 0;
        public currency BaseRate { get; set; } = 0;
        public string StartDateForGUI { get; set; } = string.Empty;
        public string EndDateForGUI { get; set; } = string.Empty;

        public int BranchID { get; set; } = Basic.IDNull;
        public int DivisionID { get; set; } = Basic.IDNull;
        public int BalanceSheetGroupID { get; set; } = Basic.IDNull;
        public int LeaseDivisionID { get; set; } = Basic.IDNull;
        public int LeaseBalanceSheetGroupID { get; set; } = Basic.IDNull;
        public bool IncludeOnInvoice { get; set; } = true;
        public int BillCodeID { get; set; } = Basic.IDNull;
        public int ServiceHourCodeID { get; set; } = Basic.IDNull;

        #endregion


        #region constructor
        /// <summary>
        /// Does nothing itself. All defaults come from the property and field initializers.
        /// </summary>
        public CoSCBillingEquipment()
        {

        }
        #endregion


        #region Public Methods


        /// <summary>
        /// </summary>
        /// <param name="lSCContractDetailID"></param>
        /// <param name="lContractID"></param>
        /// <param name="dBaseToDate"></param>
        /// <param name="bHistoryExists"></param>
        /// <returns></returns>
        public currency GetDailyBaseAmountFromPrevBilling(int lSCContractDetailID, int lContractID, DateTime dBaseToDate
                                                        , ref bool bHistoryExists)
        {
            // Stays 0 when no matching row is found. Callers must read bHistoryExists to tell
            // missing history from a real zero daily amount.
            currency cDailyBaseAmount = 0;
            Results results = null;
            string sbCommand = string.Empty;

            // Picks the billing row for this contract detail whose BaseToDate equals dBaseToDate,
            // on a non-void contract that sums individual base rates. It skips rows whose from and
            // to dates are equal and divides BaseAmount by the inclusive day count. Example: from
            // Jan 1 to Jan 31 gives DATEDIFF(Jan 1, Feb 1) = 31, so a 310.00 base yields 10.00 per
            // day.
            sbCommand = "SELECT TOP 1 Amount = be.BaseAmount/DATEDIFF(d,be.BaseFromDate,DATEADD(d,1,be.BaseToDate)) " +
                "FROM SCBillingEquipments be INNER JOIN SCBillingContracts bc ON be.InvoiceID = bc.InvoiceID AND be.ContractDetailID = bc.ContractDetailID " +
                "WHERE be.SCContractDetailID = " + lSCContractDetailID.ToString() + " AND be.BaseToDate = " + AuSQL.Au_ExpDate(dBaseToDate) +
                " AND be.BaseFromDate <> be.BaseToDate AND be.BaseToDate IS NOT NULL AND bc.Void = 0 " +
                "AND bc.SumIndividualBaseRates = 1 ORDER BY be.BaseToDate DESC ";

            // bHistoryExists follows the result of GetResults, and the amount is read from the
            // computed Amount column only on that path.
            if (Connection.GetResults(sbCommand, out results))
            {
                cDailyBaseAmount = results.NZFieldValueCurrency("Amount");
                bHistoryExists = true;
            }
            else
            {
                bHistoryExists = false;
            }

            // Runs on both branches, so the results object is handed back whether or not a row was
            // read.
            Connection.CloseResults(results);
            return cDailyBaseAmount;
        }


        /// <summary>
        /// </summary>
        /// <param name="bBillBaseCycles"></param>
        /// <param name="bBillOverageCycles"></param>
        /// <param name="bBillForServices"></param>
        /// <returns></returns>
        public bool IncludeEquipmentInBillingQueue(bool bBillBaseCycles, bool bBillOverageCycles, bool bBillForServices)
        {
            // Wider than IncludeEquipmentOnInvoice: during base billing, removed equipment still
            // inside the current overage period is also queued, even though it may have no base or
            // overage window of its own.
            return (this.IncludeEquipmentOnInvoice(bBillBaseCycles, bBillOverageCycles, bBillForServices) || 
						(bBillBaseCycles && this.ThisEquipmentHasBeenRemovedButIsStillPartOfCurrentOveragePeriod));
        }


        /// <summary>
        /// </summary>
        /// <param name="bBillBaseCycles"></param>
        /// <param name="bBillOverageCycles"></param>
        /// <param name="bBillForServices"></param>
        /// <returns></returns>
        public bool IncludeEquipmentOnInvoice(bool bBillBaseCycles, bool bBillOverageCycles, bool bBillForServices)
        {
            // When bBillForServices is true, the equipment is included whatever its dates.
            // Otherwise it needs a complete base window while billing base cycles, or a complete
            // overage window while billing overage cycles.
            return ( (bBillBaseCycles && this.BaseFromDate != Basic.DateNull && this.BaseToDate != Basic.DateNull) ||
                     (bBillOverageCycles && this.OverageFromDate != Basic.DateNull && this.OverageToDate != Basic.DateNull) ) ||
                    bBillForServices;
        }


        /// <summary>
        /// </summary>
        /// <returns></returns>
        public bool IncludeEquipmentInAccrual()
        {

            // Accrual depends only on the accrual base window having both ends set. No flag
            // parameter is involved.
            return ((this.AccrualBaseFromDate != Basic.DateNull && this.AccrualBaseToDate != Basic.DateNull));
        }


        /// <summary>
        /// </summary>
        public void SetEquipmentItemNumberForGUICache()
        {

            // Example: equipment number E100 at instance 2 gives "E100 (2)". Equipment with no
            // EquipmentID uses item and location instead, so item I5 at location L9 gives "I5 - L9
            // (2)".
            if (this.SCContractDetailInstance > 1)
            {
                if (this.EquipmentID != Basic.IDNull)
                {
                    this.EquipmentItemNumberForGUI = this.EquipmentNumber + " (" + this.SCContractDetailInstance.ToString() + ")";
                }
                else
                {
                    this.EquipmentItemNumberForGUI = this.ItemNumber + " - " + this.LocationNumber + " (" + this.SCContractDetailInstance.ToString() + ")";
                }
            }
            else
            {
                // At instance 1 or lower no suffix is added, so the first instance shows just E100
                // or "I5 - L9".
                if (this.EquipmentID != Basic.IDNull)
                {
                    this.EquipmentItemNumberForGUI = this.EquipmentNumber;
                }
                else
                {
                    this.EquipmentItemNumberForGUI = this.ItemNumber + " - " + this.LocationNumber;
                }
            }
        }


        /// <summary>
        /// </summary>
        /// <param name="oBillingContract"></param>
        /// <param name="dCoverageStartDate"></param>
        /// <param name="dBillStartDate"></param>
        /// <param name="dCoverageEndDate"></param>
        /// <param name="dBillEndDate"></param>
        public void SetStartAndEndDates(CoSCBillingContract oBillingContract, DateTime dCoverageStartDate, DateTime dBillStartDate
                                            , DateTime dCoverageEndDate, DateTime dBillEndDate)
        {
            
            // A null coverage start forces a null bill start. A given coverage start with no bill
            // start makes the bill start equal the coverage start.
            this.StartDate = dCoverageStartDate;
            if (StartDate == Basic.DateNull)
            {
                BillStartDate = Basic.DateNull;
            }
            else if (dBillStartDate == Basic.DateNull)
            {
                BillStartDate = StartDate;
            }
            else
            {
                BillStartDate = dBillStartDate;
            }

            // End dates follow the same rule as start dates: a null coverage end nulls the bill
            // end, and a missing bill end copies the coverage end.
            this.EndDate = dCoverageEndDate;
            if (EndDate == Basic.DateNull)
            {
                BillEndDate = Basic.DateNull;
            }
            else if (dBillEndDate == Basic.DateNull)
            {
                BillEndDate = EndDate;
            }
            else
            {
                BillEndDate = dBillEndDate;
            }

            // MinStartDate takes the earlier of the coverage and bill start. Example: coverage Jan
            // 1 with bill start Feb 1 gives Jan 1. No max start date is derived.
            if (this.StartDate >= this.BillStartDate)
            {
                this.MinStartDate = this.BillStartDate;
            }
            else
            {
                this.MinStartDate = this.StartDate;
            }

            // MinEndDate takes the earlier end and MaxEndDate the later one. Example: coverage end
            // Dec 31 with bill end Nov 30 gives min Nov 30 and max Dec 31.
            if (this.EndDate >= this.BillEndDate)
            {
                this.MinEndDate = this.BillEndDate;
            }
            else
            {
                this.MinEndDate = this.EndDate;
            }

            if (this.EndDate <= this.BillEndDate)
            {
                this.MaxEndDate = this.BillEndDate;
            }
            else
            {
                this.MaxEndDate = this.EndDate;
            }


            // Any date still DateNull falls back to the contract's StartDateEx or ExpDateEx.
            // Equipment with open dates then inherits the contract's range in the Ex fields.
            StartDateEx = (StartDate == Basic.DateNull) ? oBillingContract.StartDateEx : StartDate;
            BillStartDateEx = (BillStartDate == Basic.DateNull) ? oBillingContract.StartDateEx : BillStartDate;
            MinStartDateEx = (MinStartDate == Basic.DateNull) ? oBillingContract.StartDateEx : MinStartDate;

            EndDateEx = (EndDate == Basic.DateNull) ? oBillingContract.ExpDateEx : EndDate;
            BillEndDateEx = (BillEndDate == Basic.DateNull) ? oBillingContract.ExpDateEx : BillEndDate;
            MaxEndDateEx = (MaxEndDate == Basic.DateNull) ? oBillingContract.ExpDateEx : MaxEndDate;
            MinEndDateEx = (MinEndDate == Basic.DateNull) ? oBillingContract.ExpDateEx : MinEndDate;
        }


        /// <summary>
        /// This function will insert a phantom rate schedule within the BaseRateSchedule collection for this equipment if the core billing 
        /// client registry setting EnableItemContractRates_AutoUpdateWhenBilling is enabled and the equipment meets the criteria to use the
        /// current item contract rate instead of the rate at the effective date provided by the contract rates.
        /// </summary>
        /// <param name="oBillingContract">The contract in which the equipment is attached to.</param>
        /// <param name="dtBillingCutoffDate">The cut-off date for the billing.</param>
        /// <param name="oBaseCycles">A collection of base cycle charges for the equipment.</param>
        public void InsertItemContractRates_AutoUpdateWhenBilling_RateScheduleDetails(CoSCBillingContract oBillingContract, DateTime dtBillingCutoffDate,
                                                                            CoCollection<CoSCBillingCycleCharge> oBaseCycles)
        {

            DateTime dStartDate = Basic.DateNull;
            DateTime dCycleEndDate = Basic.DateNull;
            CoSCContractRateSchedule oRateSchedule;
            CoCollection<CoSCContractRateSchedule> oRateSchedules;

            // Runs only when the client registry enables auto-update and the contract sums
            // individual base rates. Otherwise BaseRateSchedules and the max-schedule fields are
            // left untouched.
            if (CoDBUtilities.ClientRegistry.EnableItemContractRates_AutoUpdateWhenBilling && oBillingContract.SumIndividualBaseRates)
            {
                // A contract with zero base cycle months and zero days has no recurring base
                // cycle, so the method stops here.
                if (oBillingContract.BaseCycleMonths == 0 && oBillingContract.BaseCycleDays == 0)
                {
                    //ItemContractRates_AutoUpdateWhenBilling does not work on per event contracts as of 03/03/2016.
                    return;
                }

                if (this.ContractDetailTypeID == 2)
                {
                    //ItemContractRates_AutoUpdateWhenBilling does not work on service equipment as of 03/03/2016.
                    return;
                }

                // Both dates start at the contract's non-adjusted last billing date before being
                // moved by the equipment start and warranty dates.
                dStartDate = oBillingContract.NonAdjustedBaseLastBillingDate;
                dCycleEndDate = oBillingContract.NonAdjustedBaseLastBillingDate;

                // Without base cycles there is no last CycleToDate to compare against, so nothing
                // is inserted.
                if (oBaseCycles.Count == 0)
                {
                    return;
                }

                // dStartDate becomes the later of the contract's last billing date and the
                // equipment's own start date.
                if (this.StartDate != Basic.DateNull)
                {
                    if (this.StartDate > dStartDate)
                    {
                        dStartDate = this.StartDate;
                    }
                }

                if (this.EquipmentWarrantyDate != Basic.DateNull)
                {
                    // The new schedule begins the day after the warranty. Example: warranty Mar 31
                    // with start Mar 15 gives a cycle end of Apr 1. A warranty that ended two or
                    // more days before dStartDate ends the method without change.
                    if (this.EquipmentWarrantyDate.AddDays(1) >= dStartDate)
                    {
                        dCycleEndDate = this.EquipmentWarrantyDate.AddDays(1);
                    }
                    else
                    {
                        return;
                    }
                }
                else
                {
                    return;
                }

                // A date after the equipment's EndDateEx is ignored entirely.
                if (dCycleEndDate <= this.EndDateEx)
                {
                    if (oBaseCycles.Count > 0)
                    {
                        // When the last known base cycle already ends on or before the new date,
                        // no schedule is inserted. MaxBaseScheduleDate is raised and
                        // NextBaseScheduleDetailID is filled if still 0, but
                        // MaxBaseScheduleDate_CycleOf is not changed on this path.
                        if (oBaseCycles[oBaseCycles.Count - 1].CycleToDate <= dCycleEndDate)
                        {
                            if (dCycleEndDate > this.MaxBaseScheduleDate)
                            {
                                this.MaxBaseScheduleDate = dCycleEndDate;
                            }

                            if (this.NextBaseScheduleDetailID == 0)
                            {
                                this.NextBaseScheduleDetailID = 9999999;
                            }

                            return;
                        }
                    }

                    // Only an unset 0 is replaced, so an existing detail ID survives.
                    if (this.NextBaseScheduleDetailID == 0)
                    {
                        this.NextBaseScheduleDetailID = 9999999;
                    }

                    // The inserted schedule carries no rate increase and begins on dCycleEndDate.
                    // It has no cycle from or to dates of its own.
                    oRateSchedule = new CoSCContractRateSchedule();
                    oRateSchedule.DetailID = 9999999;   //The existence of 9999999 as the DetailID will signal the rating engine that recalculation is unnecessary.
                    oRateSchedule.Method = 2;
                    oRateSchedule.RateIncreaseValue = 0;
                    oRateSchedule.RoundNoDigits = 2;
                    oRateSchedule.BeginDate = dCycleEndDate;
                    oRateSchedule.CycleMethod = 1;


                    //Insert the item Contract Rate into the equipment's rate schedule collection.
                    oRateSchedules = new CoCollection<CoSCContractRateSchedule>();
                    // The current schedules are copied aside first, because the collection is
                    // cleared and refilled in order below.
                    for (int i = 0; i < this.BaseRateSchedules.Count; i++)
                    {
                        oRateSchedules.Add(this.BaseRateSchedules[i]);
                    }

                    this.BaseRateSchedules.Clear();
                    // Rebuilds the list in BeginDate order by placing the new schedule just before
                    // the first existing one that begins strictly later. Example: existing Jan 1
                    // and Jul 1 with a new Apr 1 gives Jan 1, Apr 1, Jul 1. An existing schedule
                    // with the same date stays ahead of it.
                    for (int i = 0; i < oRateSchedules.Count; i++)
                    {
                        if (oRateSchedule != null)
                        {
                            if (oRateSchedules[i].BeginDate > oRateSchedule.BeginDate)
                            {
                                this.BaseRateSchedules.Add(oRateSchedule);
                                // Clearing the local reference ensures the schedule is added only
                                // once inside the loop.
                                oRateSchedule = null;
                            }
                        }

                        this.BaseRateSchedules.Add(oRateSchedules[i]);
                    }

                    // Still set here when no existing schedule begins later, or when the list was
                    // empty, so it goes at the end.
                    if (oRateSchedule != null)
                    {
                        this.BaseRateSchedules.Add(oRateSchedule);
                    }
                    oRateSchedule = null;


                    // MaxBaseScheduleDate is raised only when the new date is later, and _CycleOf
                    // follows it, which makes MaxBaseScheduleDateIsCycleOf true.
                    if (dCycleEndDate > this.MaxBaseScheduleDate)
                    {
                        this.MaxBaseScheduleDate = dCycleEndDate;
                        this.MaxBaseScheduleDate_CycleOf = this.MaxBaseScheduleDate;
                    }
                }
            }
        }

        /// <summary>
        /// This function has the sole responsibility of calculating the amortization schedule for the equipment and pulling out the amortization 
        /// schedule details that must be imported to the Base Rate Schedules for Leases.
        /// The history that pertains to the lease equipment will either be imported from the database or created in client memory.
        /// </summary>
        /// <param name="oBillingContract">The contract that contains the equipment.</param>
        /// <param name="iMode">2 = Normal (Prod/User) Billing of Finalizing, 3 = Preview (Trial) Billing only.</param>
        /// <param name="dBillingCutoffDate">The cut-off date for the billing.</param>
        public void PopulateAmortizationScheduleAndRateSchedule(CoSCBillingContract oBillingContract, int iMode, DateTime dBillingCutoffDate)
        {
            DateTime dNonAdjustedLeaseFromDate = Basic.DateNull;
            DateTime dNonAdjustedLeaseToDate = Basic.DateNull;
            DateTime dLeaseNextBillingDate = Basic.DateNull;
            int lNumOfPeriodsBetweenDates = 0;

            //This equipment's BaseBilledThruDate that was loaded from the database. (From ContractDetail)
            DateTime dBaseBilledThruDate = this.BaseBilledThruDate;
            DateTime dStopDate = Basic.DateNull;
            DateTime dLastExerciseDate = Basic.DateNull;

            // Fills the lease from and to dates, the period count, LeasePaymentStartDate and the
            // next lease billing date through ref arguments. LeasePaymentStartDate is a field
            // rather than a property because C# cannot pass a property by ref.
            AmortizationSchedule.CalcLeaseTermStartAndEndDates(oBillingContract.BaseBillingCycle,
                                                                oBillingContract.NonAdjustedBaseLastBillingDate, oBillingContract.BaseBillingStartDate,
                                                                this.StartDateEx, LeaseTerm, ref dNonAdjustedLeaseFromDate,
                                                                ref dNonAdjustedLeaseToDate, ref lNumOfPeriodsBetweenDates,
                                                                ref LeasePaymentStartDate, ref dLeaseNextBillingDate);

            // The stop date is normally EndDateEx. When the equipment was already billed past that
            // date, it moves to the day after the billed-thru date. Example: EndDateEx Jun 30 with
            // billed-thru Aug 31 gives Sep 1.
            dStopDate = EndDateEx;
            if (dStopDate < dBaseBilledThruDate)
            {
                dStopDate = dBaseBilledThruDate.AddDays(1);
            }

            // Builds AmortizationSchedule.Details from the payment start, the lease end, term,
            // rate, payment and financed amount, bounded by dStopDate. The loop below turns those
            // details into rate schedules.
            AmortizationSchedule.CalculateAmortizationSchedule(LeasePaymentStartDate, LeasePaymentStartDate, dNonAdjustedLeaseToDate,
                                                                lNumOfPeriodsBetweenDates, LeaseTerm, LeaseInterestRate, LeasePaymentAmount,
                                                                LeaseFinancedAmount, dStopDate);

            // Upper bound on which amortization periods become schedules, starting at the
            // contract's non-adjusted next billing date.
            DateTime dBillingCutoffDateNextBillingDate = oBillingContract.NonAdjustedBaseNextBillingDate;

            // When the cutoff is later than the next billing date, the bound moves to one base
            // cycle past the cutoff plus 10 days. Example: if AddCycle turns a cutoff of Jun 30
            // into Jul 30, the bound becomes Aug 9.
            if (dBillingCutoffDate > dBillingCutoffDateNextBillingDate)
            {
                DateTime dReasonablyCloseToBillDateNextBillingDate = dBillingCutoffDate;
                dReasonablyCloseToBillDateNextBillingDate = oBillingContract.BaseBillingCycle.AddCycle(dReasonablyCloseToBillDateNextBillingDate);
                dBillingCutoffDateNextBillingDate = dReasonablyCloseToBillDateNextBillingDate.AddDays(10);
            }

            // Holding lists for existing schedules that lie wholly before or after the lease
            // payment window. They are re-added around the amortization-derived schedules so the
            // list stays in time order.
            CoCollection<CoSCContractRateSchedule> oPastEquipmentRateSchedules = new CoCollection<CoSCContractRateSchedule>();
            CoCollection<CoSCContractRateSchedule> oFutureEquipmentRateSchedules = new CoCollection<CoSCContractRateSchedule>();


            // When this condition is false, the existing schedules are neither sorted nor cleared,
            // and the amortization schedules below are appended after them.
            if ((BaseRateSchedules.Count > 0)
                    && (LeasePaymentStartDate != Basic.DateNull)
                    && (MaxHistoricalScheduleDate > LeasePaymentStartDate))
            {
                //Important to omit unexpected overlaps in the past, present, and future.
                for (int lLoopIterator = 0; lLoopIterator < BaseRateSchedules.Count; lLoopIterator++)
                {
                    // A schedule ending before the lease payment start is kept as history.
                    if (BaseRateSchedules[lLoopIterator].CycleToDate < LeasePaymentStartDate)
                    {
                        oPastEquipmentRateSchedules.Add(BaseRateSchedules[lLoopIterator]);
                        continue;
                    }
                    // A schedule starting on or after the lease payment end is kept as future.
                    // Schedules that overlap the payment window fit neither test and are dropped
                    // by the Clear below.
                    if (BaseRateSchedules[lLoopIterator].CycleFromDate >= LeasePaymentEndDate)
                    {
                        oFutureEquipmentRateSchedules.Add(BaseRateSchedules[lLoopIterator]);
                        continue;
                    }
                }
                BaseRateSchedules.Clear();
            }


            // Each re-added past schedule moves MaxBaseScheduleDate to its own from date, so after
            // the loop it holds the last past schedule's date and dLastExerciseDate the day after
            // its end.
            for (int lLoopIterator = 0; lLoopIterator < oPastEquipmentRateSchedules.Count; lLoopIterator++)
            {
                NextBaseScheduleDetailID = 9999999;
                MaxBaseScheduleDate = oPastEquipmentRateSchedules[lLoopIterator].CycleFromDate;
                MaxBaseScheduleDate_CycleOf = MaxBaseScheduleDate;
                dLastExerciseDate = oPastEquipmentRateSchedules[lLoopIterator].CycleToDate.AddDays(1);
                BaseRateSchedules.Add(oPastEquipmentRateSchedules[lLoopIterator]);
            }


            // Walks the amortization periods in order. Periods that start too early are skipped,
            // and the loop stops at the first period beyond the billing bound or reaching the stop
            // date.
            for (int lLoopIterator = 0; lLoopIterator < AmortizationSchedule.Details.Count; lLoopIterator++)
            {
                CoSCContractRateSchedule oRateSchedule = new CoSCContractRateSchedule();
                CoSCContractAmortizationDetail oAmortizationDetail = AmortizationSchedule.Details[lLoopIterator];
                DateTime dCycleFromDate = oAmortizationDetail.PeriodFromDate;
                // The cycle ends the day before the detail's PeriodToDate. Example: a period from
                // Jan 1 with PeriodToDate Feb 1 becomes the cycle Jan 1 to Jan 31.
                DateTime dCycleToDate = oAmortizationDetail.PeriodToDate.AddDays(-1);

                // The period whose PeriodToDate is the day after the billed-thru date is the last
                // billed one, so its scheduled balance should match the recorded PrincipalBalance.
                // A mismatch appends a message with both amounts to two decimals.
                if (dBaseBilledThruDate.AddDays(1) == oAmortizationDetail.PeriodToDate)
                {
                    if (oAmortizationDetail.BalanceAmount != PrincipalBalance)
                    {
                        StatusMsg = StatusMsg + Strings.MessageStringGet(ME_NAME, "TheActualPrincipalBalanceDoesNotMatchTheExpectedBalanceOnTheAmortizationSchedule", new object[] { SubLeaseNumberMajor + "." + SubLeaseNumberMinor, currency.Format(PrincipalBalance, 2), currency.Format(oAmortizationDetail.BalanceAmount, 2) });
                        StatusMsgType = 1;
                    }
                }

                //Checking the from date of the amortization schedule period with the start + 1 month date of the contract.
                if ((dCycleFromDate.AddMonths(1) >= StartDateEx)
                        && (dCycleFromDate <= dBillingCutoffDateNextBillingDate)
                        && (dCycleToDate < dStopDate))
                {
                    // The payment becomes a one-month rate with its principal and interest split.
                    // BilledAmount is preset to the payment, and the distribution type is
                    // interest/principal so accrual reads the Interest variant fields.
                    oRateSchedule.DetailID = 0;
                    oRateSchedule.Method = 0;
                    oRateSchedule.RateIncreaseValue = (double)oAmortizationDetail.PaymentAmount;
                    oRateSchedule.PrincipalAmount = oAmortizationDetail.PrincipalAmount;
                    oRateSchedule.InterestAmount = oAmortizationDetail.InterestAmount;
                    oRateSchedule.RoundNoDigits = 2;
                    oRateSchedule.BeginDate = dCycleFromDate;
                    oRateSchedule.CycleMethod = 1;
                    oRateSchedule.CycleFromDate = dCycleFromDate;
                    oRateSchedule.CycleToDate = dCycleToDate;
                    oRateSchedule.NonAdjustedCycleFromDate = dCycleFromDate;
                    oRateSchedule.NonAdjustedCycleToDate = dCycleToDate;
                    oRateSchedule.BaseRatePeriod = 1;
                    oRateSchedule.BaseRatePeriodType = CoSCContract.enumBaseRatePeriodType.btMonth;
                    oRateSchedule.BilledAmount = oAmortizationDetail.PaymentAmount;
                    oRateSchedule.BillingStartDate = dNonAdjustedLeaseToDate;
                    oRateSchedule.CycleMonths = 1;
                    oRateSchedule.DistCodeDetailTypeID = CoSCContractBaseDistributionDetail.enumDistCodeDetailType.enInterestPrincipal;

                    // Each accepted period advances the max schedule date to its start and records
                    // the day after its end as the last exercise date, which the post-term test
                    // below compares with LeasePaymentEndDate.
                    NextBaseScheduleDetailID = 9999999;
                    MaxBaseScheduleDate = dCycleFromDate;
                    MaxBaseScheduleDate_CycleOf = MaxBaseScheduleDate;
                    dLastExerciseDate = dCycleToDate.AddDays(1);

                    BaseRateSchedules.Add(oRateSchedule);
                }
                else if (dCycleFromDate > dBillingCutoffDateNextBillingDate)
                {
                    break;
                }
                else if (dCycleToDate >= dStopDate)
                {
                    break;
                }
                oRateSchedule = null;
                oAmortizationDetail = null;
            }

            // Future schedules are appended last, so the rebuilt list runs past, amortization
            // periods, future. Each one moves MaxBaseScheduleDate forward again.
            for (int lLoopIterator = 0; lLoopIterator < oFutureEquipmentRateSchedules.Count; lLoopIterator++)
            {
                NextBaseScheduleDetailID = 9999999;
                MaxBaseScheduleDate = oFutureEquipmentRateSchedules[lLoopIterator].CycleFromDate;
                MaxBaseScheduleDate_CycleOf = MaxBaseScheduleDate;
                dLastExerciseDate = oFutureEquipmentRateSchedules[lLoopIterator].CycleToDate.AddDays(1);

                BaseRateSchedules.Add(oFutureEquipmentRateSchedules[lLoopIterator]);
            }


            // A post-term schedule is added only when the last added cycle ends exactly at the
            // lease payment end, the equipment continues past it, and no future schedules were
            // kept.
            if ((LeasePaymentEndDate != Basic.DateNull)
                    && (dLastExerciseDate == LeasePaymentEndDate)
                    && (dLastExerciseDate < EndDateEx)
                    && (oFutureEquipmentRateSchedules.Count == 0))
            {
                CoSCContractRateSchedule oRateSchedule = new CoSCContractRateSchedule();

                oRateSchedule.DetailID = 0;
                oRateSchedule.Method = 0;
                // Billing continues at the lease payment amount from the payment end through
                // EndDateEx, with no principal or interest, and is distributed as lease post-term.
                oRateSchedule.RateIncreaseValue = (double)LeasePaymentAmount;
                oRateSchedule.PrincipalAmount = 0;
                oRateSchedule.InterestAmount = 0;
                oRateSchedule.RoundNoDigits = 2;
                oRateSchedule.BeginDate = LeasePaymentEndDate;
                oRateSchedule.CycleMethod = 1;
                oRateSchedule.CycleFromDate = LeasePaymentEndDate;
                oRateSchedule.CycleToDate = EndDateEx;
                oRateSchedule.NonAdjustedCycleFromDate = LeasePaymentEndDate;
                oRateSchedule.NonAdjustedCycleToDate = LeasePaymentEndDate;
                oRateSchedule.BaseRatePeriod = 1;
                oRateSchedule.BaseRatePeriodType = CoSCContract.enumBaseRatePeriodType.btMonth;
                oRateSchedule.BillingStartDate = dNonAdjustedLeaseToDate;
                oRateSchedule.CycleMonths = 1;
                oRateSchedule.DistCodeDetailTypeID = CoSCContractBaseDistributionDetail.enumDistCodeDetailType.enLeasePostTerm; ;

                NextBaseScheduleDetailID = 9999999;
                MaxBaseScheduleDate = LeasePaymentEndDate;
                MaxBaseScheduleDate_CycleOf = LeasePaymentEndDate;
                BaseRateSchedules.Add(oRateSchedule);
            }


            //Check LeaseFinancedAmount with ending principal balance.
            if (LeaseTerm != 0 && BaseBilledThruDate == Basic.DateNull)
            {
                if (LeaseFinancedAmount != PrincipalBalance)
                {
                    StatusMsg = StatusMsg + Strings.MessageStringGet(ME_NAME, "TheActualPrincipalBalanceDoesNotMatchTheExpectedBalanceOnTheAmortizationSchedule", new object[] { SubLeaseNumberMajor + "." + SubLeaseNumberMinor, currency.Format(PrincipalBalance, 2), currency.Format(LeaseFinancedAmount, 2) });
                    StatusMsgType = 1;
                }
            }

        }

        /// <summary>
        /// This procedure is for debugging purposes only.
        /// </summary>
        public void DebugBaseRateSchedules()
        {
            CoCollection<CoSCBillingMeterBaseCycleCharge> c;
            c = new CoCollection<CoSCBillingMeterBaseCycleCharge>();
            // Each schedule's detail ID, cycle dates, rate, principal, interest and billed amount
            // are formatted with ToShortDateString and ToString, so the text follows the current
            // culture.
            for (int lLoopIterator = 0; lLoopIterator < this.BaseRateSchedules.Count; lLoopIterator++)
            {
                StringBuilder oMsg = new StringBuilder();
                oMsg.Append("DetailID: " + this.BaseRateSchedules[lLoopIterator].DetailID.ToString() + "; " +
                            "From date: " + this.BaseRateSchedules[lLoopIterator].CycleFromDate.ToShortDateString() + " - " +
                                            this.BaseRateSchedules[lLoopIterator].CycleToDate.ToShortDateString() + "; " +
                            "RateIncreaseValue: " + this.BaseRateSchedules[lLoopIterator].RateIncreaseValue.ToString() + "; " +
                            "Principal: " + this.BaseRateSchedules[lLoopIterator].PrincipalAmount.ToString() + "; " +
                            "Interest: " + this.BaseRateSchedules[lLoopIterator].InterestAmount.ToString() + "; " +
                            "Billed: " + this.BaseRateSchedules[lLoopIterator].BilledAmount.ToString());
                oMsg = null;
            }
        }

        /// <summary>
        /// </summary>
        /// <param name="eDistType"></param>
        /// <returns></returns>
        public DateTime GetAccrualTrueUpdateDate(CoSCContractBaseDistributionDetail.enumDistCodeDetailType eDistType)
        {
            // A distribution type that matches no case returns DateNull, as does the unset default
            // of each field.
            DateTime dtAccrualTrueUpDate = Basic.DateNull;
            switch (eDistType)
            {
                case CoSCContractBaseDistributionDetail.enumDistCodeDetailType.enBase:
                    dtAccrualTrueUpDate = AccrualTrueUpDate_Base;
                    break;
                case CoSCContractBaseDistributionDetail.enumDistCodeDetailType.enLease:
                    dtAccrualTrueUpDate = AccrualTrueUpDate_Lease;
                    break;
                case CoSCContractBaseDistributionDetail.enumDistCodeDetailType.enInterestPrincipal:
                    dtAccrualTrueUpDate = AccrualTrueUpDate_Interest;
                    break;
                case CoSCContractBaseDistributionDetail.enumDistCodeDetailType.enLeasePostTerm:
                    dtAccrualTrueUpDate = AccrualTrueUpDate_LeasePostTerm;
                    break;
            }
            return dtAccrualTrueUpDate;
        }


        /// <summary>
        /// </summary>
        /// <param name="eDistType"></param>
        /// <returns></returns>
        public currency GetTempUnearnedBalance(CoSCContractBaseDistributionDetail.enumDistCodeDetailType eDistType)
        {
            // The base type maps to TempUnearnedBalance, which has no _Base suffix. A type that
            // matches no case returns 0.
            currency cTempUnearnedBalance = 0;
            switch (eDistType)
            {
                case CoSCContractBaseDistributionDetail.enumDistCodeDetailType.enBase:
                    cTempUnearnedBalance = TempUnearnedBalance;
                    break;
                case CoSCContractBaseDistributionDetail.enumDistCodeDetailType.enLease:
                    cTempUnearnedBalance = TempUnearnedLeaseBalance;
                    break;
                case CoSCContractBaseDistributionDetail.enumDistCodeDetailType.enInterestPrincipal:
                    cTempUnearnedBalance = TempUnearnedInterestBalance;
                    break;
                case CoSCContractBaseDistributionDetail.enumDistCodeDetailType.enLeasePostTerm:
                    cTempUnearnedBalance = TempUnearnedLeasePostTermBalance;
                    break;
            }
            return cTempUnearnedBalance;
        }


        /// <summary>
        /// </summary>
        /// <param name="eDistType"></param>
        /// <returns></returns>
        public currency GetUnearnedBalance(CoSCContractBaseDistributionDetail.enumDistCodeDetailType eDistType)
        {
            // Same mapping as GetTempUnearnedBalance but over the committed balances. The base
            // type reads UnearnedBalance, and an unmatched type returns 0.
            currency cUnearnedBalance = 0;
            switch (eDistType)
            {
                case CoSCContractBaseDistributionDetail.enumDistCodeDetailType.enBase:
                    cUnearnedBalance = UnearnedBalance;
                    break;
                case CoSCContractBaseDistributionDetail.enumDistCodeDetailType.enLease:
                    cUnearnedBalance = UnearnedLeaseBalance;
                    break;
                case CoSCContractBaseDistributionDetail.enumDistCodeDetailType.enInterestPrincipal:
                    cUnearnedBalance = UnearnedInterestBalance;
                    break;
                case CoSCContractBaseDistributionDetail.enumDistCodeDetailType.enLeasePostTerm:
                    cUnearnedBalance = UnearnedLeasePostTermBalance;
                    break;
            }
            return cUnearnedBalance;
        }


        /// <summary>
        /// </summary>
        /// <param name="eDistType"></param>
        /// <returns></returns>
        public currency GetAccrualAmount(CoSCContractBaseDistributionDetail.enumDistCodeDetailType eDistType)
        {
            // Interest/principal maps to AccrualInterestAmount, so AccrualPrincipalAmount is never
            // returned here. An unmatched type returns 0.
            currency cAccrualAmount = 0;
            switch (eDistType)
            {
                case CoSCContractBaseDistributionDetail.enumDistCodeDetailType.enBase:
                    cAccrualAmount = AccrualBaseAmount;
                    break;
                case CoSCContractBaseDistributionDetail.enumDistCodeDetailType.enLease:
                    cAccrualAmount = AccrualLeaseAmount;
                    break;
                case CoSCContractBaseDistributionDetail.enumDistCodeDetailType.enInterestPrincipal:
                    cAccrualAmount = AccrualInterestAmount;
                    break;
                case CoSCContractBaseDistributionDetail.enumDistCodeDetailType.enLeasePostTerm:
                    cAccrualAmount = AccrualLeasePostTermAmount;
                    break;
            }
            return cAccrualAmount;
        }


        /// <summary>
        /// </summary>
        /// <param name="eDistType"></param>
        /// <returns></returns>
        public currency GetBilledAmountForAllBillingsAheadOfTheAccrualCycle(CoSCContractBaseDistributionDetail.enumDistCodeDetailType eDistType)
        {
            // Reads the per-type total billed ahead of the accrual cycle, returning 0 for a type
            // that matches no case.
            currency cBilledAmountForAllBillingsAheadOfTheAccrualCycle = 0;
            switch (eDistType)
            {
                case CoSCContractBaseDistributionDetail.enumDistCodeDetailType.enBase:
                    cBilledAmountForAllBillingsAheadOfTheAccrualCycle = BilledAmountForAllBillingsAheadOfTheAccrualCycle_Base;
                    break;
                case CoSCContractBaseDistributionDetail.enumDistCodeDetailType.enLease:
                    cBilledAmountForAllBillingsAheadOfTheAccrualCycle = BilledAmountForAllBillingsAheadOfTheAccrualCycle_Lease;
                    break;
                case CoSCContractBaseDistributionDetail.enumDistCodeDetailType.enInterestPrincipal:
                    cBilledAmountForAllBillingsAheadOfTheAccrualCycle = BilledAmountForAllBillingsAheadOfTheAccrualCycle_Interest;
                    break;
                case CoSCContractBaseDistributionDetail.enumDistCodeDetailType.enLeasePostTerm:
                    cBilledAmountForAllBillingsAheadOfTheAccrualCycle = BilledAmountForAllBillingsAheadOfTheAccrualCycle_LeasePostTerm;
                    break;
            }
            return cBilledAmountForAllBillingsAheadOfTheAccrualCycle;
        }


        /// <summary>
        /// </summary>
        /// <param name="eDistType"></param>
        /// <returns></returns>
        public bool GetAccrualTrueUpHasBeenDone(CoSCContractBaseDistributionDetail.enumDistCodeDetailType eDistType)
        {
            // Returns false for a type that matches no case, the same as an unset flag.
            bool bTrueUpHasBeenDone = false;
            switch (eDistType)
            {
                case CoSCContractBaseDistributionDetail.enumDistCodeDetailType.enBase:
                    bTrueUpHasBeenDone = AccrualTrueUpHasBeenDone_Base;
                    break;
                case CoSCContractBaseDistributionDetail.enumDistCodeDetailType.enLease:
                    bTrueUpHasBeenDone = AccrualTrueUpHasBeenDone_Lease;
                    break;
                case CoSCContractBaseDistributionDetail.enumDistCodeDetailType.enInterestPrincipal:
                    bTrueUpHasBeenDone = AccrualTrueUpHasBeenDone_Interest;
                    break;
                case CoSCContractBaseDistributionDetail.enumDistCodeDetailType.enLeasePostTerm:
                    bTrueUpHasBeenDone = AccrualTrueUpHasBeenDone_LeasePostTerm;
                    break;
            }
            return bTrueUpHasBeenDone;
        }


        /// <summary>
        /// </summary>
        /// <param name="eDistType"></param>
        /// <param name="bValue"></param>
        public void SetAccrualTrueUpHasBeenDone(CoSCContractBaseDistributionDetail.enumDistCodeDetailType eDistType
                                                , bool bValue)
        {
            // A type that matches no case leaves every flag unchanged.
            switch (eDistType)
            {
                case CoSCContractBaseDistributionDetail.enumDistCodeDetailType.enBase:
                    AccrualTrueUpHasBeenDone_Base = bValue;
                    break;
                case CoSCContractBaseDistributionDetail.enumDistCodeDetailType.enLease:
                    AccrualTrueUpHasBeenDone_Lease = bValue;
                    break;
                case CoSCContractBaseDistributionDetail.enumDistCodeDetailType.enInterestPrincipal:
                    AccrualTrueUpHasBeenDone_Interest = bValue;
                    break;
                case CoSCContractBaseDistributionDetail.enumDistCodeDetailType.enLeasePostTerm:
                    AccrualTrueUpHasBeenDone_LeasePostTerm = bValue;
                    break;
            }
        }


        /// <summary>
        /// </summary>
        /// <param name="eDistType"></param>
        /// <param name="dtValue"></param>
        public void SetAccrualTrueUpDate(CoSCContractBaseDistributionDetail.enumDistCodeDetailType eDistType
                                            , DateTime dtValue)
        {
            // A type that matches no case writes nothing. GetAccrualTrueUpdateDate reads back the
            // same field for the same type.
            switch (eDistType)
            {
                case CoSCContractBaseDistributionDetail.enumDistCodeDetailType.enBase:
                    AccrualTrueUpDate_Base = dtValue;
                    break;
                case CoSCContractBaseDistributionDetail.enumDistCodeDetailType.enLease:
                    AccrualTrueUpDate_Lease = dtValue;
                    break;
                case CoSCContractBaseDistributionDetail.enumDistCodeDetailType.enInterestPrincipal:
                    AccrualTrueUpDate_Interest = dtValue;
                    break;
                case CoSCContractBaseDistributionDetail.enumDistCodeDetailType.enLeasePostTerm:
                    AccrualTrueUpDate_LeasePostTerm = dtValue;
                    break;
            }
        }


        /// <summary>
        /// </summary>
        /// <param name="eDistType"></param>
        /// <param name="cValue"></param>
        public void SetBilledAmountForAllBillingsAheadOfTheAccrualCycle(CoSCContractBaseDistributionDetail.enumDistCodeDetailType eDistType
                                                                        , currency cValue)
        {
            // A type that matches no case writes nothing.
            // GetBilledAmountForAllBillingsAheadOfTheAccrualCycle reads back the same field for
            // the same type.
            switch (eDistType)
            {
                case CoSCContractBaseDistributionDetail.enumDistCodeDetailType.enBase:
                    BilledAmountForAllBillingsAheadOfTheAccrualCycle_Base = cValue;
                    break;
                case CoSCContractBaseDistributionDetail.enumDistCodeDetailType.enLease:
                    BilledAmountForAllBillingsAheadOfTheAccrualCycle_Lease = cValue;
                    break;
                case CoSCContractBaseDistributionDetail.enumDistCodeDetailType.enInterestPrincipal:
                    BilledAmountForAllBillingsAheadOfTheAccrualCycle_Interest = cValue;
                    break;
                case CoSCContractBaseDistributionDetail.enumDistCodeDetailType.enLeasePostTerm:
                    BilledAmountForAllBillingsAheadOfTheAccrualCycle_LeasePostTerm = cValue;
                    break;
            }
        }

        #endregion

	}
}
