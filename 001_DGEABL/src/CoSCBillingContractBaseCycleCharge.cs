/*
 * Holds the base-charge figures for one billing or accrual cycle of a contract and fills in its
 * cycle settings from one of three sources. Each seeding constructor calls Init, which uses the
 * explicit arguments when iBaseRatePeriod is above zero, otherwise a cycle charge when one is
 * given, and otherwise the billing contract. EstimateAccumulatedCopiesAndBilledAmount then asks a
 * stored procedure for estimated copies, the billed amount and the billed and accrue-to spans up
 * to BaseToDate, so BaseToDate must be set before it is called. Most amount and date properties
 * start at zero or the library's null date or ID until callers set them.
 */
using System;

namespace DG.EA.BL
{
    public class CoSCBillingContractBaseCycleCharge: DG.Utils.ICoCollectable        
    {
        public CoSCBillingCycleCharge.enumType CycleType {get; set;} = CoSCBillingCycleCharge.enumType.ectStandard;

        public int CycleChargeDetailID {get; set;} = DG.DB.Utils.Basic.IDNull;

        public DateTime BaseFromDate {get; set;} = DG.DB.Utils.Basic.DateNull;

        public DateTime BaseToDate {get; set;} = DG.DB.Utils.Basic.DateNull;

        public DG.DB.currency BaseAmount {get; set;} = 0;

        public DG.DB.currency NextBaseAmount {get; set;} = 0;

        public DG.DB.currency NonAdjustedBaseAmount {get; set;} = 0;

        public DG.DB.currency MGBaseAmount {get; set;} = 0;

        public DG.DB.currency LeaseAmount {get; set;} = 0;

        public DG.DB.currency NonAdjustedLeaseAmount {get; set;} = 0;

        public bool Prorated {get; set;}

        public bool MGProrated {get; set;}

	    /// <summary>
	    /// Stored as a double, although the explicit-argument path passes an int; otherwise it is
	    /// copied from the cycle charge or the contract.
	    /// </summary>
	    public double BaseRatePeriod {get; set;}

        public CoSCContract.enumBaseRatePeriodType BaseRatePeriodType { get; set; }
        
        /// <summary>
        /// Comes from CycleMonths and CycleDays on the cycle-charge path, or from BaseCycleMonths
        /// and BaseCycleDays on the contract path.
        /// </summary>
        public int BaseBillingCycleMonths {get; set;}

        public int BaseBillingCycleDays {get; set;}

        public DateTime BaseBillingStartDate {get; set;} = DG.DB.Utils.Basic.DateNull;

        /// <summary>
        /// Only the explicit and cycle-charge paths set the non-adjusted dates, so they stay at the
        /// null date when Init falls back to the contract.
        /// </summary>
        public DateTime NonAdjustedBaseFromDate {get; set;} = DG.DB.Utils.Basic.DateNull;

        public DateTime NonAdjustedBaseToDate {get; set;} = DG.DB.Utils.Basic.DateNull;

        /// <summary>
        /// This value and the estimate, billed and accrue-to counts below are filled only by
        /// EstimateAccumulatedCopiesAndBilledAmount.
        /// </summary>
        public DG.DB.currency BilledAmount {get; set;} = 0;

        public double AccumulatedCopiesEst {get; set;}

        public int BilledMonths {get; set;}

        public int BilledDays {get; set;}

        public int AccrueToMonths {get; set;}

        public int AccrueToDays {get; set;}

	    public bool UseAccrueToBilledDays {get; set;}

        public int CycleChargeCalculationFlag {get; set;}

	    public bool DoAccrualCycleTrueUp {get; set;}

        
	    /// <summary>
	    /// The Next* settings only hold values here; no code in this class reads or sets them.
	    /// </summary>
	    public int NextBaseMethod {get; set;}

	    public double NextBaseRateIncreaseValue {get; set;}

        public int NextBaseRoundNoDigits {get; set;}

        public int NextBaseCycleMethod {get; set;}

	    public int NextOvgMethod {get; set;}

	    public double NextOvgRateIncreaseValue {get; set;}

        public int NextOvgRoundNoDigits {get; set;}

        public int NextOvgCycleMethod {get; set;}

	    public int NextMGBaseMethod {get; set;}

	    public double NextMGBaseRateIncreaseValue {get; set;}

        public int NextMGBaseRoundNoDigits {get; set;}

        public int NextMGBaseCycleMethod {get; set;}

	    public enum enumType
        {
            enBilling = 1,
            enAccrual = 2
	    };

        /// <summary>CalculationFlag values after CoSCBillingBase.enumCalculationType.enTerminated.</summary>
        public enum enumCalculationType { enEarlyUsageSpecialCase1 = 2, enEarlyUsageSpecialCase2 = 3, enEarlyUsageSpecialCase3 = 4, enEarlyUsageSpecialCase4 = 5 }

        /// <summary>An equipment's BaseBillingTypeID: 2 reverses what was billed ahead.</summary>
        public enum enumBaseBillingType { ebbtPrepaidToLivePost = DG.EA.ContractDetailBaseBillingType.P2PreBilled }

        /// <summary>
        /// Runs no Init, so every property keeps its initializer default; the flag is not read.
        /// </summary>
        public CoSCBillingContractBaseCycleCharge(bool bNoInitRequired)
        {
        }

        /// <summary>
        /// A cycle charge with a BaseRatePeriod of zero throws before Init runs. Because the rate
        /// period passed to Init is zero, the cycle-charge branch is taken and all seven cycle
        /// fields, including both non-adjusted dates, are copied from it.
        /// </summary>
        public CoSCBillingContractBaseCycleCharge(CoSCBillingCycleCharge oCycleCharge, CoSCBillingContractBaseCycleCharge.enumType eType)
        {
            if (oCycleCharge.BaseRatePeriod == 0)
                throw new DG.Exceptions.AssertionFailedException("cycle charge is not populated fully");

            Init(null, oCycleCharge, eType, 0, 0, 0, CoSCContract.enumBaseRatePeriodType.btNotSet, DG.DB.Utils.Basic.DateNull, DG.DB.Utils.Basic.DateNull, DG.DB.Utils.Basic.DateNull);
        }

        /// <summary>
        /// Passes a zero rate period, so Init takes the contract branch. That branch copies only
        /// the rate period, its type, the cycle months and days and the billing start date.
        /// </summary>
        public CoSCBillingContractBaseCycleCharge(CoSCBillingContract oBillingContract, CoSCBillingContractBaseCycleCharge.enumType eType)
        {
            Init(oBillingContract, null, eType, 0, 0, 0, CoSCContract.enumBaseRatePeriodType.btNotSet, DG.DB.Utils.Basic.DateNull, DG.DB.Utils.Basic.DateNull, DG.DB.Utils.Basic.DateNull);
        }

        /// <summary>
        /// The given cycle values are used only when iBaseRatePeriod is above zero, for example 3.
        /// With 0 or a negative value they are ignored and the contract values are used instead.
        /// </summary>
        public CoSCBillingContractBaseCycleCharge(CoSCBillingContract oBillingContract, CoSCBillingContractBaseCycleCharge.enumType eType, int iBaseCycleMonths, int iBaseCycleDays, int iBaseRatePeriod, CoSCContract.enumBaseRatePeriodType enBaseRatePeriodType, DateTime dCycleFromDate, DateTime dCycleToDate, DateTime dBillingStartDate)
        {
            Init(oBillingContract, null, eType, iBaseCycleMonths, iBaseCycleDays, iBaseRatePeriod, enBaseRatePeriodType, dCycleFromDate, dCycleToDate, dBillingStartDate);
        }


        private void Init(CoSCBillingContract oBillingContract, CoSCBillingCycleCharge oCycleCharge, CoSCBillingContractBaseCycleCharge.enumType eType, int iBaseCycleMonths, int iBaseCycleDays, int iBaseRatePeriod, CoSCContract.enumBaseRatePeriodType enBaseRatePeriodType, DateTime dCycleFromDate, DateTime dCycleToDate, DateTime dBillingStartDate)
        {
	        // With neither source, Init returns at once, so even explicit arguments with a
	        // positive rate period are not applied and every default stays in place.
	        if (oBillingContract == null && oCycleCharge == null)
		        return;


            // Cycle specific var
            if (iBaseRatePeriod > 0)
            {
                this.BaseRatePeriod = iBaseRatePeriod;
                this.BaseRatePeriodType = enBaseRatePeriodType;
                this.BaseBillingCycleMonths = iBaseCycleMonths;
                this.BaseBillingCycleDays = iBaseCycleDays;
                this.BaseBillingStartDate = dBillingStartDate;
                this.NonAdjustedBaseFromDate = dCycleFromDate;
                this.NonAdjustedBaseToDate = dCycleToDate;
            }
            else if (oCycleCharge != null)
            {
                this.BaseRatePeriod = oCycleCharge.BaseRatePeriod;
                this.BaseRatePeriodType = oCycleCharge.BaseRatePeriodType;
                this.BaseBillingCycleMonths = oCycleCharge.CycleMonths;
                this.BaseBillingCycleDays = oCycleCharge.CycleDays;
                this.BaseBillingStartDate = oCycleCharge.BillingStartDate;
                this.NonAdjustedBaseFromDate = oCycleCharge.CycleFromDate;
                this.NonAdjustedBaseToDate = oCycleCharge.CycleToDate;
            }
            else
            {
                this.BaseRatePeriod = oBillingContract.BaseRatePeriod;
                this.BaseRatePeriodType = oBillingContract.BaseRatePeriodType;
                this.BaseBillingCycleMonths = oBillingContract.BaseCycleMonths;
                this.BaseBillingCycleDays = oBillingContract.BaseCycleDays;
                this.BaseBillingStartDate = oBillingContract.BaseBillingStartDate;
            }
        }
         

        /// <summary>
        /// This function will estimate (or use the actuals if complete DB access) the accumulated copies and billed amount that should be present to the
        /// cycle typed in this class instance.
        /// </summary>
        public void EstimateAccumulatedCopiesAndBilledAmount(int iContractID)
        {
            DG.DB.Command oCmd = new DG.DB.Command();
            DG.DB.Results oRs = new DG.DB.Results();
            oCmd.SetProcedure("SC_Accruals_GetEstimatedAccumulatedCopiesAndBilledAmount", 2);
            oCmd.AddID("@vi_ContractID", iContractID);
            // BaseToDate is the target date, so calling this before it is set sends the null date.
            oCmd.AddDateTime("@vd_TargetDate", this.BaseToDate);


            // If the command does not run, every estimate field keeps its earlier value. Otherwise
            // the fields are read from the current row of the result.
            if (DG.DB.Connection.ExecuteCommandWithRs(oCmd, out oRs))
            {
                this.AccumulatedCopiesEst = oRs.FieldValueDouble("EstCopies");
                this.BilledAmount = oRs.FieldValueCurrency("BilledAmount");
                this.BilledMonths = oRs.FieldValueInt("BilledMonths");
                this.BilledDays = oRs.FieldValueInt("BilledDays");
                // Set only when both returned flags are true.
                this.UseAccrueToBilledDays = oRs.FieldValueBool("UseAccrueToDays") && oRs.FieldValueBool("UseBilledDays");
                this.AccrueToMonths = oRs.FieldValueInt("AccrueToMonths");
                this.AccrueToDays = oRs.FieldValueInt("AccrueToDays");

            }
        }
    }
}
