/*
 * Holds one contract's billing state for a run. This covers base, overage, lease, miscellaneous
 * charge, adjustment and accrual amounts and dates, plus the cycle, rate schedule, cycle charge
 * and distribution collections that other billing code fills and reads. A few members compute from
 * that state: GetAdjustedBaseFromCutoffDate moves a date back by the pre-billing months and days,
 * and the rate-schedule method walks base cycles with it to append placeholder schedule entries.
 * Assign and the clone methods copy scalar fields one by one but leave collections and cycle
 * objects as each instance's own. ContractNumber is read from the database on first use while
 * empty, and the amount helpers total the components and then add or subtract DiscAmount.
 */
using System;
using System.Linq;
using DG.DB;
using DG.DB.Utils;
using DG.Utils;

namespace DG.EA.BL
{
    /// <summary>
    /// The ProgId attribute gives COM clients a name by which they can create this class.
    /// </summary>
    [System.Runtime.InteropServices.ProgId("CoSCBillingContract_NET.CoSCBillingContract")]
    public class CoSCBillingContract : ICoCollectable
    {
        #region Private/Internal Memeber Variables

        /// <summary>
        /// Used by the ContractNumber getter to build the lookup condition, so it should be set
        /// before ContractNumber is first read.
        /// </summary>
        public int ContractID { get; set; }
        public int ContractDetailID { get; set; }
        /// <summary>
        /// Basic.DateNull marks a date as not set. Code in this class compares against it directly
        /// or through Basic.IsDateNull.
        /// </summary>
        public DateTime BaseFromDate { get; set; } = Basic.DateNull;
        public DateTime BaseToDate { get; set; } = Basic.DateNull;
        public int BaseCyclesBilled { get; set; }
        public double AllBaseCyclesBilled { get; set; }

        public DateTime NonAdjustedBaseNextBillingDate { get; set; } = Basic.DateNull; // base billing

        public DateTime NonAdjustedBaseLastBillingDate { get; set; } = Basic.DateNull; // base billing

        /// <summary>
        /// BaseBillingStartDate, a few lines below, anchors the cycle arithmetic in
        /// GetAdjustedBaseFromCutoffDate and in the rate-schedule insert loop. When it is null, the
        /// cutoff adjustment falls back to plain calendar subtraction.
        /// </summary>
        public DateTime NonAdjustedBaseBillingStartDate { get; set; } = Basic.DateNull; // base billing

        public DateTime BaseBillingStartDate { get; set; } = Basic.DateNull; // base billing

        public DateTime BaseAccrualStartDate { get; set; } = Basic.DateNull;

        public DateTime OverageBillingStartDate { get; set; } = Basic.DateNull;

        /// <summary>
        /// When both BaseCycleMonths and BaseCycleDays are zero,
        /// InsertItemContractRates_AutoUpdateWhenBilling_RateScheduleDetails does nothing.
        /// </summary>
        public int BaseCycleMonths { get; set; }
        public int BaseCycleDays { get; set; }
        public int AccrualCycleMonths { get; set; }
        public int AccrualCycleDays { get; set; }
        /// <summary>
        /// Together with a client registry flag, this gates the automatic insertion of base rate
        /// schedule entries.
        /// </summary>
        public bool SumIndividualBaseRates { get; set; }
        public double BaseRatePeriod { get; set; }

        public CoSCContract.enumBaseRatePeriodType BaseRatePeriodType { get; set; }

        /// <summary>
        /// One of the seven components summed in CalculateAmountWithoutDiscount.
        /// </summary>
        public currency BaseAmount { get; set; } = 0; // base billing

        /// <summary>
        /// Added to the component total in PostVoidBillingAmount and subtracted from it in
        /// SaveForPhase2Amount.
        /// </summary>
        public currency DiscAmount { get; set; } = 0; // base billing

        public DateTime BaseBilledThruDate { get; set; } = Basic.DateNull;

        public DateTime TempBaseBilledThruDate { get; set; } = Basic.DateNull;

        public DateTime BaseAccruedThruDate { get; set; } = Basic.DateNull;

        public DateTime OverageBilledThruDate { get; set; } = Basic.DateNull;

        public DateTime TempOverageBilledThruDate { get; set; } = Basic.DateNull;

        public currency NextBaseAmount { get; set; } = 0; // base billing

        public currency NextMGBaseAmount { get; set; } = 0; // base billing

        public currency CurNonAdjustedBaseAmount { get; set; } = 0; // base billing
        public int NextBaseMethod { get; set; }
        public double NextBaseRateIncreaseValue { get; set; }
        public int NextBaseRoundNoDigits { get; set; }

        /// <summary>
        /// Defaults to IDNull. The insert method replaces it only when it is exactly zero.
        /// </summary>
        public int NextBaseScheduleDetailID { get; set; } = Basic.IDNull;

        public int NextMGBaseMethod { get; set; }
        public double NextMGBaseRateIncreaseValue { get; set; }
        public int NextMGBaseRoundNoDigits { get; set; }

        public int NextMGBaseScheduleDetailID { get; set; } = Basic.IDNull;

        public DateTime NextBaseIncreaseDate { get; set; } = Basic.DateNull;

        public currency BaseEarnedAmount { get; set; } = 0; // base billing

        public currency DiscountEarnedAmount { get; set; } = 0; // base billing

        public currency MGBaseAmount { get; set; } = 0; // base billing

        public DateTime NextMGBaseIncreaseDate { get; set; } = Basic.DateNull;

        public DateTime OverageFromDate { get; set; } = Basic.DateNull;

        public DateTime OverageToDate { get; set; } = Basic.DateNull;

        public int OverageCyclesBilled { get; set; }

        public DateTime NonAdjustedOverageNextBillingDate { get; set; } = Basic.DateNull;

        public DateTime NonAdjustedOverageLastBillingDate { get; set; } = Basic.DateNull;

        public DateTime NonAdjustedOverageBillingStartDate { get; set; } = Basic.DateNull;

        public int OverageBillingCycleID { get; set; } = Basic.IDNull;

        public int OverageCycleMonths { get; set; }
        public int OverageCycleDays { get; set; }
        public int NextOvgMethod { get; set; }
        public double NextOvgRateIncreaseValue { get; set; }
        public int NextOvgRoundNoDigits { get; set; }

        public DateTime NextOvgIncreaseDate { get; set; } = Basic.DateNull;

        public int NextOvgScheduleDetailID { get; set; } = Basic.IDNull;

        public bool IsBaseBillingWithSeparateOvgBillToBilling { get; set; }

        public double Copies { get; set; }
        public double ExpCopies { get; set; }
        public double AccumulatedCopies { get; set; }
        public currency OverageAmount { get; set; } = 0;

        public currency TotalOfAllDistributions { get; set; } = 0;

        public currency MinimumBalance { get; set; } = 0; // base billing

        public currency MinimumBilling { get; set; } = 0; // base billing

        public currency UnearnedBalance { get; set; } = 0; // base billing

        public currency TempUnearnedBalance { get; set; } = 0; // base billing

        public currency BSADiscountBalance { get; set; } = 0;

        public int TaxCodeID { get; set; }
        public int TaxExemptCodeID { get; set; }
        public bool Taxable { get; set; }
        /// <summary>
        /// When BasePreBillingNoDays and BasePreBillingNoMonths sum to more than zero,
        /// GetAdjustedBaseFromCutoffDate shifts dates back by them. Otherwise it returns the date
        /// unchanged.
        /// </summary>
        public int BasePreBillingNoDays { get; set; }
        public int BasePreBillingNoMonths { get; set; }
        public bool BillForServices { get; set; }
        public bool UnearnedBalanceExists { get; set; } // base billing

        public int MiscChargeTaxFlag { get; set; }
        public int MiscChargeGLID { get; set; }
        public int MiscChargeDeptID { get; set; }
        public bool MiscContinuous { get; set; }
        public int MiscChargeTaxFlagID { get; set; } = 1;

        /// <summary>
        /// Starts empty so that the first UpdateMiscChargeDescription call stores a description
        /// without a leading separator.
        /// </summary>
        public string MiscChargeDescription { get; set; } = string.Empty;

        public string MiscChargeDescriptionBaseOnly { get; set; } = string.Empty;

        public currency MiscChargeAmount { get; set; } = 0; // base billing

        public int MiscChargeBillCycleFlag { get; set; }
        public int LeaseID { get; set; }

        public currency LeaseAmount { get; set; } = 0;

        public currency NonAdjustedLeaseAmount { get; set; } = 0;

        public int LeaseTaxFlagID { get; set; } = 1;

        public int LeaseTaxFlag { get; set; }
        public int LeaseGLID { get; set; }
        public int LeaseDeptID { get; set; }
        public bool LeaseUseIndividualTaxCodes { get; set; }
        public bool LeaseSumIndividualAmounts { get; set; }
        public bool BaseArrears { get; set; }

        /// <summary>
        /// Each instance creates its own distribution lists. Assign does not copy them, so a clone
        /// starts with empty lists.
        /// </summary>
        public CoSCBillingDistributionList BaseDistributions { get; set; } = new CoSCBillingDistributionList(); // base billing

        public CoSCBillingDistributionList LeaseDistributions { get; set; } = new CoSCBillingDistributionList();

        public CoSCBillingDistributionList OverageDistributions { get; set; } = new CoSCBillingDistributionList();

        public int BaseDistCodeID { get; set; } = Basic.IDNull;

        public int SalesRepID { get; set; }
        public int JobID { get; set; }
        public currency ContractAdjBaseAmount { get; set; } = 0; // base billing

        public currency ContractAdjBaseRate { get; set; } = 0; // base billing

        public currency ContractAdjBaseMaximumFee { get; set; } = 0; // base billing

        public currency ContractAdjBaseMinimumFee { get; set; } = 0; // base billing

        public bool ProrateBillNowBase { get; set; }
        public bool ProrateBillNowOverages { get; set; }
        public int ContractAdjCodeID { get; set; }

        public string ContractAdjDescription { get; set; } = string.Empty;

        public double ContractAdjBasePercent { get; set; }
        public int ContractAdjBaseGLID { get; set; }
        public int ContractAdjBaseDeptID { get; set; }
        public int ContractAdjBaseTaxFlagID { get; set; } = 1;

        public int ContractAdjBaseTaxFlag { get; set; }
        public currency ContractAdjOverageAmount { get; set; } = 0;

        public currency ContractAdjOverageRate { get; set; } = 0;

        public currency ContractAdjOverageMaximumFee { get; set; } = 0;

        public currency ContractAdjOverageMinimumFee { get; set; } = 0;

        public double ContractAdjOveragePercent { get; set; }
        public int ContractAdjOverageGLID { get; set; }
        public int ContractAdjOverageDeptID { get; set; }
        public int ContractAdjOverageTaxFlagID { get; set; } = 1;

        public int ContractAdjOverageTaxFlag { get; set; }
        public bool UseIndividualTaxCodes { get; set; }
        public int ContractStatusID { get; set; }

        public string Remarks { get; set; } = string.Empty;

        public string OrigRemarks { get; set; } = string.Empty;

        /// <summary>
        /// Backing field for ContractNumber. An empty string means "not loaded yet" and triggers a
        /// database read on the next get.
        /// </summary>
        private string _sContractNumber = string.Empty;

        public string PONumber { get; set; } = "";

        public int NextBaseRateScheduleIndexToCheck { get; set; }
        public int NextBaseBillingCycleChargeIndexToCheck { get; set; }
        public int NextOvgRateScheduleIndexToCheck { get; set; }
        public int NextMGBaseRateScheduleIndexToCheck { get; set; }
        public bool BillBaseCycles { get; set; }
        public bool BillOverageCycles { get; set; }
        public bool IssueCreditEnabled { get; set; }
        public bool IssueCredit { get; set; }
        public bool EnableBaseCycleConsolidation { get; set; }
        public bool EnableOverageCycleConsolidation { get; set; }
        public bool Accrual { get; set; }

        public int BaseAccrualCycleID { get; set; } = Basic.IDNull;
        public int BaseBillingCycleID { get; set; } = Basic.IDNull;
        public int BaseCyclesAccrued { get; set; } = Basic.IDNull;

        public int BillCodeID { get; set; } = Basic.IDNull;

        public int CountOfParentEquipment { get; set; }

        public CoSCBillingEquipments Equipments { get; set; } = new CoSCBillingEquipments();
        /// <summary>
        /// The insert method appends a placeholder schedule only for cycle start dates later than
        /// this value. Nothing in this class updates it.
        /// </summary>
        public DateTime MaxBaseScheduleDate { get; set; } = Basic.DateNull;

        public int MessageAcknowledgeFlag { get; set; }

        public bool FinalOverageCycleWithNoStandardBaseCycle { get; set; }
        public bool DoNotReconcileToUnearnedBalance { get; set; }
        public bool ClearUnearnedBalances { get; set; }

        public int ServiceHourCodeID { get; set; } = Basic.IDNull;

        public DateTime NonAdjustedBaseLastAccrualDate { get; set; } = Basic.DateNull;

        public DateTime NonAdjustedBaseNextAccrualDate { get; set; } = Basic.DateNull;

        public bool AccrualTrueUpHasBeenDone { get; set; }
        public DateTime NonAdjustedBaseAccrualStartDate { get; set; } = Basic.DateNull;

        public DateTime StartDateEx { get; set; } = Basic.DateNull;

        /// <summary>
        /// Upper bound for the insert method's cycle walk: a cycle is only considered while its
        /// start is before this date.
        /// </summary>
        public DateTime ExpDateEx { get; set; } = Basic.DateNull;

        public DateTime ExpCopiesActualExpDate { get; set; } = Basic.DateNull;

        public DateTime Terminated { get; set; } = Basic.DateNull;

        public currency AccrualMGBaseAmount { get; set; } = 0; // accrual billing

        public currency AccrualBaseAmount { get; set; } = 0; // accrual billing

        public currency AccrualDiscAmount { get; set; } = 0; // accrual billing

        public DateTime AccrualBaseFromDate { get; set; } = Basic.DateNull;

        public DateTime AccrualBaseToDate { get; set; } = Basic.DateNull;

        public currency AccrualLeaseAmount { get; set; } = 0; // accrual billing

        public currency AccrualInterestAmount { get; set; } = 0; // accrual billing

        public currency AccrualLeasePostTermAmount { get; set; } = 0; // accrual billing

        public currency AccrualPrincipalAmount { get; set; } = 0; // accrual billing

        public int BaseBillingTypeID { get; set; } = 1;

        public DateTime EarliestUnBilledProrateDate { get; set; } = Basic.DateNull;

        public DateTime EarliestUnAccruedProrateDate { get; set; } = Basic.DateNull;

        public bool UseContractMinimums { get; set; }
        public int BranchID { get; set; } = Basic.IDNull;
        public int DivisionID { get; set; } = Basic.IDNull;
        public int BalanceSheetGroupID { get; set; } = Basic.IDNull;

        public int LeaseDivisionID { get; set; } = Basic.IDNull;

        public int LeaseBalanceSheetGroupID { get; set; } = Basic.IDNull;

        public string Message { get; set; } = string.Empty;

        public DateTime OuterMinCutoffDate { get; set; } = Basic.DateNull;

        public currency BilledBaseAmountForAllBillingsAheadOfTheAccrualCycle { get; set; } = 0; // base billing

        public DateTime AccrualTrueUpDate { get; set; } = Basic.DateNull;

        public int BillToID_ForDoubleCheckOnGroupingLogic { get; set; } = Basic.IDNull;

        public int ExtendedTypeID { get; set; } = Basic.IDNull;
        public bool DoLastAccrualCycleTrueUp { get; set; }

        private CoCollection<CoSCBillingDistributionGroup> _overageMinimuDistributionGroups;
        /// <summary>
        /// Created on first read and then kept, so every later read returns the same collection.
        /// There is no setter, so outside code can add to it but not replace it.
        /// </summary>
        internal CoCollection<CoSCBillingDistributionGroup> OverageMinimuDistributionGroups
        {
            get
            {
                if (_overageMinimuDistributionGroups == null)
                {
                    _overageMinimuDistributionGroups = new CoCollection<CoSCBillingDistributionGroup>();
                }

                return _overageMinimuDistributionGroups; // here we never need to return a value that is not set because of null;
            }
        } // billing

        /// <summary>
        /// Has no initializer, so it stays null until assigned, unlike the cycle and collection
        /// members around it.
        /// </summary>
        public CoSCQBillingContractOverageMinimums ContractOverageMinimums { get; set; }
        public CoSCBillingContractOverageMinimums BilledContractOverageMinimums { get; set; }
        public currency OverageAmountForMinimum { get; set; } = 0;
        /// <summary>
        /// Used by GetAdjustedBaseFromCutoffDate and the insert method for cycle date arithmetic.
        /// Assign copies BaseBillingCycleID but not this object, so a clone holds a fresh default
        /// cycle.
        /// </summary>
        public CoSCBillingCycle BaseBillingCycle { get; set; } = new CoSCBillingCycle();

        public CoSCBillingCycle OverageBillingCycle { get; set; } = new CoSCBillingCycle();

        public CoSCBillingCycle BaseAccrualCycle { get; set; } = new CoSCBillingCycle();

        /// <summary>
        /// The cycle charge, rate schedule, meter group, distribution group and misc charge
        /// collections are created per instance and are not copied by Assign, Clone or
        /// CloneHeaderOnly.
        /// </summary>
        public CoCollection<CoSCBillingContractBaseCycleCharge> BaseCycleCharges = new CoCollection<CoSCBillingContractBaseCycleCharge>();

        public CoCollection<CoSCBillingContractBaseCycleCharge> AccrualCycleCharges = new CoCollection<CoSCBillingContractBaseCycleCharge>();

        public CoCollection<CoSCBillingContractOverageCycleCharge> OverageCycleCharges = new CoCollection<CoSCBillingContractOverageCycleCharge>();

        /// <summary>
        /// InsertItemContractRates_AutoUpdateWhenBilling_RateScheduleDetails appends placeholder
        /// entries to this list.
        /// </summary>
        public CoCollection<CoSCContractRateSchedule> BaseRateSchedules = new CoCollection<CoSCContractRateSchedule>();

        public CoCollection<CoSCContractRateSchedule> OverageRateSchedules = new CoCollection<CoSCContractRateSchedule>();

        public CoCollection<CoSCContractRateSchedule> MGBaseRateSchedules = new CoCollection<CoSCContractRateSchedule>();

        public CoCollection<CoSCBillingMeterGroup> MeterGroups = new CoCollection<CoSCBillingMeterGroup>();

        public CoCollection<CoSCBillingDistributionGroup> BaseDistributionGroups = new CoCollection<CoSCBillingDistributionGroup>(); // base billing
        public CoCollection<CoSCBillingDistributionGroup> BaseAdjDistributionGroups = new CoCollection<CoSCBillingDistributionGroup>();

        public CoCollection<CoSCBillingDistributionGroup> OverageDistributionGroups = new CoCollection<CoSCBillingDistributionGroup>();

        public CoCollection<CoSCBillingDistributionGroup> OverageAdjDistributionGroups = new CoCollection<CoSCBillingDistributionGroup>();

        public CoCollection<CoSCBillingDistributionGroup> LeaseDistributionGroups = new CoCollection<CoSCBillingDistributionGroup>();

        public CoCollection<CoSCBillingContractMiscCharge> MiscCharges = new CoCollection<CoSCBillingContractMiscCharge>();

        /// <summary>
        /// All defaults come from the member initializers above, so a new instance has null dates,
        /// IDNull ids, zero amounts and empty collections.
        /// </summary>
        public CoSCBillingContract()
		{
		}

        #endregion Private/Internal Memeber Variables
        #region public CoSCBillingDistribution CreateBillingDistribution() {return new CoSCBillingDistribution();}
        /// <summary>
        /// Returns a new, unattached distribution. Nothing is added to this contract's lists; the
        /// caller must do that.
        /// </summary>
        public CoSCBillingDistribution CreateBillingDistribution()
        {
            return new CoSCBillingDistribution();
        }

        #endregion public CoSCBillingDistribution CreateBillingDistribution() {return new CoSCBillingDistribution();}

        #region public CoSCBillingEquipment CreateBillingEquipment() {return new CoSCBillingEquipment();}
        /// <summary>
        /// Returns a new, unattached equipment object. It is not added to Equipments.
        /// </summary>
        public CoSCBillingEquipment CreateBillingEquipment()
        {
            return new CoSCBillingEquipment();
        }
        #endregion

        #region public CoSCBillingMeterGroup CreateBillingMeterGroup() {return new CoSCBillingMeterGroup();}
        /// <summary>
        /// Returns a new, unattached meter group. It is not added to MeterGroups.
        /// </summary>
        public CoSCBillingMeterGroup CreateBillingMeterGroup()
        {
            return new CoSCBillingMeterGroup();
        }
        #endregion public
        #region public string ContractNumber {get {if (_sContractNumber == "") {_sContractNumber = Connection.GetSingleDBValueString("ContractNumber", "SCContracts", "ContractID = " + ContractID.ToString());} return _sContractNumber;} set {_sContractNumber = value;}}

        /// <summary>
        /// Reads the number from SCContracts by ContractID while the cached value is empty. If the
        /// database yields an empty string, every later get queries again. Setting any non-empty
        /// value means no query is made.
        /// </summary>
        public string ContractNumber
        {
            get
            {
                if (_sContractNumber == "")
                {
                    // The condition is built by concatenating the integer ContractID, so it
                    // contains only digits.
                    _sContractNumber = Connection.GetSingleDBValueString("ContractNumber", "SCContracts", "ContractID = " + ContractID.ToString());
                }

                return _sContractNumber;
            }
            set
            {
                _sContractNumber = value;
            }
        }

        #endregion public string ContractNumber {get {if (_sContractNumber == "") {_sContractNumber = Connection.GetSingleDBValueString("ContractNumber", "SCContracts", "ContractID = " + ContractID.ToString());} return _sContractNumber;} set {_sContractNumber = value;}}
        #region public DateTime GetAdjustedBaseFromCutoffDate(DateTime dDate)

        /// <summary>
        /// Shifts dDate back by the pre-billing months and then the days. With a null
        /// BaseBillingStartDate this is plain calendar math: 15 June with 1 month and 5 days gives
        /// 15 May, then 10 May. Months go first because AddMonths clamps the day. From 31 May with
        /// 1 month and 1 day, months-first gives 30 April then 29 April, while days-first would
        /// give 30 May then 30 April.
        /// </summary>
        public DateTime GetAdjustedBaseFromCutoffDate(DateTime dDate)
        {
            DateTime dAdjFromCutoffDate = dDate;

            // With no pre-billing offset, the input date is returned as is.
            if (BasePreBillingNoDays + BasePreBillingNoMonths > 0)
            {
                int iMonths = DateUtils.MonthDiff(BaseBillingStartDate, dDate);

                if (Basic.IsDateNull(BaseBillingStartDate))
                {
                    dAdjFromCutoffDate = dDate.AddMonths(-BasePreBillingNoMonths).AddDays(-BasePreBillingNoDays);
                }
                else
                {
                    // With a start date, the result is rebuilt from BaseBillingStartDate by
                    // stepping the month gap minus the pre-billing months through the base cycle.
                    // This keeps it aligned to the start date's cycle before the days are
                    // subtracted.
                    dAdjFromCutoffDate = BaseBillingCycle.AddMonthlyCycleCount(BaseBillingStartDate, (iMonths - BasePreBillingNoMonths)).AddDays(-BasePreBillingNoDays);
                }
            }

            return dAdjFromCutoffDate;
        }

        #endregion public DateTime GetAdjustedBaseFromCutoffDate(DateTime dDate)
        #region public void InsertItemContractRates_AutoUpdateWhenBilling_RateScheduleDetails(DateTime dtBillingCutoffDate)
        /// <summary>
        /// Appends a placeholder base rate schedule entry for each base cycle starting after
        /// MaxBaseScheduleDate whose pre-billed cutoff has been reached. It runs only when the
        /// registry flag, SumIndividualBaseRates and a non-zero base cycle are all present. Because
        /// nothing here records what was added, calling it again with the same state appends the
        /// same entries again.
        /// </summary>
        public void InsertItemContractRates_AutoUpdateWhenBilling_RateScheduleDetails(DateTime dtBillingCutoffDate)
        {
            if (CoDBUtilities.ClientRegistry.EnableItemContractRates_AutoUpdateWhenBilling && SumIndividualBaseRates)
            {
                if (BaseCycleMonths != 0 || BaseCycleDays !=0)
                {
                  

                    DateTime dtFrom = Basic.DateNull;
                    DateTime dtTo = Basic.DateNull;
                    DateTime dtTemp = this.NonAdjustedBaseLastBillingDate;
                    DateTime dtDummy = Basic.DateNull;
                    // Walks from the last billing date one cycle at a time. It stops at ExpDateEx,
                    // or at the first cycle whose adjusted cutoff from
                    // GetAdjustedBaseFromCutoffDate is after the billing cutoff, so pre-billing
                    // lets cycles up to that offset ahead of the cutoff be included.
                    while (dtTemp < this.ExpDateEx && GetAdjustedBaseFromCutoffDate(dtTemp) <= dtBillingCutoffDate)
                    {
                        dtFrom = dtTemp;
                        // Advances dtTemp by one base cycle in place. Loop progress depends
                        // entirely on this call moving dtTemp forward. dtDummy only receives the
                        // other output.
                        BaseBillingCycle.GetNextCycleDates(BaseBillingStartDate, ref dtTemp, ref dtDummy, 1);
                        dtTo = dtTemp;

                        // dtFrom is the cycle start captured before advancing. Only starts that
                        // are set and beyond the existing schedule range get an entry.
                        if (dtFrom != Basic.DateNull && dtFrom > MaxBaseScheduleDate)
                        {
                            // Only a zero ID is replaced. Any other value, including the IDNull
                            // default, is left as it was.
                            if (NextBaseScheduleDetailID == 0)
                            {
                                NextBaseScheduleDetailID = 9999999;
                            }

                            // Every inserted entry uses the same fixed DetailID, method, zero
                            // increase value, two rounding digits and cycle method, and differs
                            // only in BeginDate.
                            CoSCContractRateSchedule oRateSchedule = new CoSCContractRateSchedule();
                            oRateSchedule.DetailID = 9999999;
                            oRateSchedule.Method = 2;
                            oRateSchedule.RateIncreaseValue = 0;
                            oRateSchedule.RoundNoDigits = 2;
                            oRateSchedule.BeginDate = dtFrom;
                            oRateSchedule.CycleMethod = 1;
                           
                            BaseRateSchedules.Add(oRateSchedule);
                            oRateSchedule = null;
                        }
                    }
                }
            }
        }
        #endregion public void InsertItemContractRates_AutoUpdateWhenBilling_RateScheduleDetails(DateTime dtBillingCutoffDate)
        #region public void Assign(CoSCBillingContract oRVal)
        
        /// <summary>
        /// Copies the listed scalar fields from oRVal into this instance. Collections, cycle
        /// objects and equipments keep their own current contents. A null oRVal throws a
        /// NullReferenceException on the first copy.
        /// </summary>
        public void Assign(CoSCBillingContract oRVal)
        {
            AssignInternal(oRVal, false);
        }

        #endregion public void Assign(CoSCBillingContract oRVal)
        #region private void AssignInternal(CoSCBillingContract oRVal, bool bHeaderOnly)
        /// <summary>
        /// Copies field by field in a fixed list, and only fields named here are carried over.
        /// Members such as AllBaseCyclesBilled, ExpCopies and the distribution lists are not in it.
        /// </summary>
        private void AssignInternal(CoSCBillingContract oRVal, bool bHeaderOnly)
        {
            this.ContractID = oRVal.ContractID;
            this.ContractDetailID = oRVal.ContractDetailID;
            this.BaseFromDate = oRVal.BaseFromDate;
            this.BaseToDate = oRVal.BaseToDate;
            this.BaseCyclesBilled = oRVal.BaseCyclesBilled;
            this.NonAdjustedBaseNextBillingDate = oRVal.NonAdjustedBaseNextBillingDate;
            this.NonAdjustedBaseLastBillingDate = oRVal.NonAdjustedBaseLastBillingDate;
            this.BaseBillingStartDate = oRVal.BaseBillingStartDate;
            this.BaseAccrualStartDate = oRVal.BaseAccrualStartDate;
            this.OverageBillingStartDate = oRVal.OverageBillingStartDate;
            this.BaseCycleMonths = oRVal.BaseCycleMonths;
            this.BaseCycleDays = oRVal.BaseCycleDays;
            this.AccrualCycleMonths = oRVal.AccrualCycleMonths;
            this.AccrualCycleDays = oRVal.AccrualCycleDays;
            this.SumIndividualBaseRates = oRVal.SumIndividualBaseRates;
            this.BaseRatePeriod = oRVal.BaseRatePeriod;
            this.BaseAmount = oRVal.BaseAmount;
            this.DiscAmount = oRVal.DiscAmount;
            this.NextBaseAmount = oRVal.NextBaseAmount;
            this.NextMGBaseAmount = oRVal.NextMGBaseAmount;
            this.CurNonAdjustedBaseAmount = oRVal.CurNonAdjustedBaseAmount;
            this.NextBaseMethod = oRVal.NextBaseMethod;
            this.NextBaseRateIncreaseValue = oRVal.NextBaseRateIncreaseValue;
            this.NextBaseRoundNoDigits = oRVal.NextBaseRoundNoDigits;
            this.NextBaseScheduleDetailID = oRVal.NextBaseScheduleDetailID;
            this.NextBaseIncreaseDate = oRVal.NextBaseIncreaseDate;
            this.MGBaseAmount = oRVal.MGBaseAmount;
            this.NextMGBaseMethod = oRVal.NextMGBaseMethod;
            this.NextMGBaseRateIncreaseValue = oRVal.NextMGBaseRateIncreaseValue;
            this.NextMGBaseRoundNoDigits = oRVal.NextMGBaseRoundNoDigits;
            this.NextMGBaseScheduleDetailID = oRVal.NextMGBaseScheduleDetailID;
            this.NextMGBaseIncreaseDate = oRVal.NextMGBaseIncreaseDate;
            this.OverageFromDate = oRVal.OverageFromDate;
            this.OverageToDate = oRVal.OverageToDate;
            this.OverageCyclesBilled = oRVal.OverageCyclesBilled;
            this.NonAdjustedOverageNextBillingDate = oRVal.NonAdjustedOverageNextBillingDate;
            this.NonAdjustedOverageLastBillingDate = oRVal.NonAdjustedOverageLastBillingDate;
            this.OverageBillingCycleID = oRVal.OverageBillingCycleID;
            this.OverageCycleMonths = oRVal.OverageCycleMonths;
            this.OverageCycleDays = oRVal.OverageCycleDays;
            this.NextOvgMethod = oRVal.NextOvgMethod;
            this.NextOvgRateIncreaseValue = oRVal.NextOvgRateIncreaseValue;
            this.NextOvgRoundNoDigits = oRVal.NextOvgRoundNoDigits;
            this.NextOvgIncreaseDate = oRVal.NextOvgIncreaseDate;
            this.NextOvgScheduleDetailID = oRVal.NextOvgScheduleDetailID;
            this.Copies = oRVal.Copies;
            this.OverageAmount = oRVal.OverageAmount;
            this.TaxCodeID = oRVal.TaxCodeID;
            this.TaxExemptCodeID = oRVal.TaxExemptCodeID;
            this.Taxable = oRVal.Taxable;
            this.BasePreBillingNoDays = oRVal.BasePreBillingNoDays;
            this.BasePreBillingNoMonths = oRVal.BasePreBillingNoMonths;
            this.BillForServices = oRVal.BillForServices;
            this.MinimumBalance = oRVal.MinimumBalance;
            this.MinimumBilling = oRVal.MinimumBilling;
            this.UnearnedBalance = oRVal.UnearnedBalance;
            this.MiscChargeTaxFlagID = oRVal.MiscChargeTaxFlagID;
            this.MiscChargeTaxFlag = oRVal.MiscChargeTaxFlag;
            this.MiscChargeDescription = oRVal.MiscChargeDescription;
            this.MiscChargeDescriptionBaseOnly = oRVal.MiscChargeDescriptionBaseOnly;
            this.MiscChargeGLID = oRVal.MiscChargeGLID;
            this.MiscChargeDeptID = oRVal.MiscChargeDeptID;
            this.MiscContinuous = oRVal.MiscContinuous;
            this.MiscChargeAmount = oRVal.MiscChargeAmount;
            this.MiscChargeBillCycleFlag = oRVal.MiscChargeBillCycleFlag;
            this.LeaseID = oRVal.LeaseID;
            this.LeaseAmount = oRVal.LeaseAmount;
            this.LeaseTaxFlagID = oRVal.LeaseTaxFlagID;
            this.LeaseTaxFlag = oRVal.LeaseTaxFlag;
            this.LeaseGLID = oRVal.LeaseGLID;
            this.LeaseDeptID = oRVal.LeaseDeptID;
            this.LeaseUseIndividualTaxCodes = oRVal.LeaseUseIndividualTaxCodes;
            this.LeaseSumIndividualAmounts = oRVal.LeaseSumIndividualAmounts;
            this.BaseArrears = oRVal.BaseArrears;

            this.SalesRepID = oRVal.SalesRepID;
            this.JobID = oRVal.JobID;
            this.ProrateBillNowBase = oRVal.ProrateBillNowBase;
            this.ProrateBillNowOverages = oRVal.ProrateBillNowOverages;
            this.ContractAdjCodeID = oRVal.ContractAdjCodeID;
            this.ContractAdjDescription = oRVal.ContractAdjDescription;
            this.ContractAdjBaseAmount = oRVal.ContractAdjBaseAmount;
            this.ContractAdjBaseGLID = oRVal.ContractAdjBaseGLID;
            this.ContractAdjBaseDeptID = oRVal.ContractAdjBaseDeptID;
            this.ContractAdjBaseTaxFlagID = oRVal.ContractAdjBaseTaxFlagID;
            this.ContractAdjBaseTaxFlag = oRVal.ContractAdjBaseTaxFlag;
            this.ContractAdjOverageAmount = oRVal.ContractAdjOverageAmount;
            this.ContractAdjOverageGLID = oRVal.ContractAdjOverageGLID;
            this.ContractAdjOverageDeptID = oRVal.ContractAdjOverageDeptID;
            this.ContractAdjOverageTaxFlagID = oRVal.ContractAdjOverageTaxFlagID;
            this.ContractAdjOverageTaxFlag = oRVal.ContractAdjOverageTaxFlag;
            this.UseIndividualTaxCodes = oRVal.UseIndividualTaxCodes;

            this.ContractStatusID = oRVal.ContractStatusID;
            this.Remarks = oRVal.Remarks;
            this.OrigRemarks = oRVal.OrigRemarks;
            this.Message = oRVal.Message;
            this.MessageAcknowledgeFlag = oRVal.MessageAcknowledgeFlag;
            // Reading oRVal.ContractNumber runs the source's lazy getter, so if the source has not
            // loaded its number this can query the database for it before storing it here.
            this.ContractNumber = oRVal.ContractNumber;
            this.PONumber = oRVal.PONumber;
            this.NextBaseRateScheduleIndexToCheck = oRVal.NextBaseRateScheduleIndexToCheck;
            this.NextOvgRateScheduleIndexToCheck = oRVal.NextOvgRateScheduleIndexToCheck;
            this.NextMGBaseRateScheduleIndexToCheck = oRVal.NextMGBaseRateScheduleIndexToCheck;
            this.BaseDistCodeID = oRVal.BaseDistCodeID;
            this.BaseAccrualCycleID = oRVal.BaseAccrualCycleID;
            this.BaseBillingCycleID = oRVal.BaseBillingCycleID;
            this.BaseCyclesAccrued = oRVal.BaseCyclesAccrued;
            this.NonAdjustedBaseLastAccrualDate = oRVal.NonAdjustedBaseLastAccrualDate;
            this.NonAdjustedBaseNextAccrualDate = oRVal.NonAdjustedBaseNextAccrualDate;
            this.BillBaseCycles = oRVal.BillBaseCycles;
            this.BillOverageCycles = oRVal.BillOverageCycles;
            this.BranchID = oRVal.BranchID;
            this.DivisionID = oRVal.DivisionID;
            this.BalanceSheetGroupID = oRVal.BalanceSheetGroupID;
            this.StartDateEx = oRVal.StartDateEx;
            this.ExpDateEx = oRVal.ExpDateEx;
            this.AccrualMGBaseAmount = oRVal.AccrualMGBaseAmount;
            this.AccrualBaseAmount = oRVal.AccrualBaseAmount;
            this.AccrualBaseFromDate = oRVal.AccrualBaseFromDate;
            this.AccrualBaseToDate = oRVal.AccrualBaseToDate;
            this.EarliestUnBilledProrateDate = oRVal.EarliestUnBilledProrateDate;
            this.EarliestUnAccruedProrateDate = oRVal.EarliestUnAccruedProrateDate;
        }
        #endregion private void AssignInternal(CoSCBillingContract oRVal, bool bHeaderOnly)
        #region public object Clone()

        /// <summary>
        /// The new instance gets fresh empty collections from its initializers and then the scalar
        /// copy from Assign. It is returned as object, so callers must cast.
        /// </summary>
        public object Clone()
        {
            CoSCBillingContract oCloned = new CoSCBillingContract();
            oCloned.Assign(this);
            return oCloned;
        }

        #endregion public object Clone()
        #region public object CloneHeaderOnly() 
        /// <summary>
        /// Calls AssignInternal directly with bHeaderOnly set to true. The result is a new instance
        /// with its own freshly created collections, returned as object.
        /// </summary>
        public object CloneHeaderOnly()
        {
            CoSCBillingContract oCloned = new CoSCBillingContract();
            oCloned.AssignInternal(this, true);
            return oCloned;
        } 
        #endregion public object CloneHeaderOnly()

        #region public void UpdateMiscChargeDescription(CoSCBillingContractMiscCharge oMiscCharge)
        /// <summary>
        /// Adds the charge's description to MiscChargeDescription unless it already appears there.
        /// ChargeCodeDescription is preferred, and Description is used only when that is empty.
        /// </summary>
        public void UpdateMiscChargeDescription(CoSCBillingContractMiscCharge oMiscCharge)
        {
            string sDesc = oMiscCharge.ChargeCodeDescription.Length == 0 ? oMiscCharge.Description : oMiscCharge.ChargeCodeDescription;

            // Contains is a substring test. An empty sDesc is always contained, so nothing is
            // added. A description that is part of one already present, such as "Toner" after
            // "Toner Fee", is also skipped.
            if (!MiscChargeDescription.Contains(sDesc))
            {
                if (MiscChargeDescription.Length == 0)
                {
                    MiscChargeDescription = sDesc;
                }
                else
                {
                    // Later descriptions are joined with a comma and a space, in the order the
                    // calls are made.
                    MiscChargeDescription = MiscChargeDescription + ", " + sDesc; // testing data setup step 2 - issue 9 - extra comma in misc chg description when some are included in base and some in overage amount; 
                }
            }
        }
        #endregion public void UpdateMiscChargeDescription(CoSCBillingContractMiscCharge oMiscCharge)

        /// <summary>
        /// Returns the component total plus DiscAmount. With BaseAmount 100, OverageAmount 20,
        /// other components 0 and DiscAmount 10, this gives 130.
        /// </summary>
        internal currency PostVoidBillingAmount()
        {
            return CalculateAmountWithoutDiscount() + DiscAmount;
        }
        /// <summary>
        /// Returns the component total minus DiscAmount. With the same figures as above, 120 minus
        /// 10 gives 110.
        /// </summary>
        internal currency SaveForPhase2Amount()
        {
            return CalculateAmountWithoutDiscount() - DiscAmount;
        }

        /// <summary>
        /// Sums base, MG base, misc charge, overage, lease and both contract adjustment amounts.
        /// The accrual amounts are not part of this total.
        /// </summary>
        private currency CalculateAmountWithoutDiscount()
        {
            return BaseAmount + MGBaseAmount + MiscChargeAmount + OverageAmount + LeaseAmount + ContractAdjBaseAmount + ContractAdjOverageAmount;

        }
    }
}
