/*
 * Holds one equipment-level base cycle charge: its cycle dates, base rate period and cycle length,
 * plus base, lease, interest and principal amounts with their non-adjusted counterparts. Every
 * constructor but the bool one passes its arguments to Init. Init takes the rate-period and cycle
 * settings from explicit arguments, from a billing cycle charge, or from a billing contract, in
 * that order of preference. SetAmount, GetAmount and GetNonAdjustedAmount map a distribution
 * detail type onto one of the amount properties, so callers can read and write amounts without
 * switching on the type themselves.
 */
using System;

using DG.DB;
using DG.DB.Utils;
using DG.Utils;
using DG.Exceptions;


namespace DG.EA.BL
{
    /// <summary>
    /// cosc concrete class
    /// </summary>
    public class CoSCBillingEquipmentBaseCycleCharge : ICoCollectable
    {
        /// ********************************************************************
        /// <summary>
        /// CTOR
        /// </summary>
        /// <param name="bNoInitRequired"></param>
        public CoSCBillingEquipmentBaseCycleCharge( bool bNoInitRequired )
        {
        }

        /// ********************************************************************
        /// <summary>
        /// CTOR
        /// </summary>
        /// <param name="oCycleCharge"></param>
        public CoSCBillingEquipmentBaseCycleCharge( CoSCBillingCycleCharge oCycleCharge, enumType eType )
        {
            if ( oCycleCharge.BaseRatePeriod == 0 )
                throw new AssertionFailedException( "cycle charge is not populated fully" );

            // Passing a null contract and 0 as the rate period sends Init down the cycle-charge
            // branch, so the zero and DateNull arguments are never copied.
            this.Init( null, oCycleCharge, eType, 0, 0, 0, CoSCContract.enumBaseRatePeriodType.btNotSet, Basic.DateNull, Basic.DateNull, Basic.DateNull );
        }

        /// ********************************************************************
        /// <summary>
        /// CTOR
        /// </summary>
        /// <param name="oBillingContract"></param>
        /// <param name="eType"></param>
        public CoSCBillingEquipmentBaseCycleCharge( CoSCBillingContract oBillingContract, enumType eType )
        {
            this.Init( oBillingContract, null, eType, 0, 0, 0, CoSCContract.enumBaseRatePeriodType.btNotSet, Basic.DateNull, Basic.DateNull, Basic.DateNull );
        }

        /// ********************************************************************
        /// <summary>
        /// CTOR
        /// </summary>
        /// <param name="oBillingContract"></param>
        /// <param name="eType"></param>
        public CoSCBillingEquipmentBaseCycleCharge( CoSCBillingContract oBillingContract,
                                                    enumType eType,
                                                    int iBaseCycleMonths,
                                                    int iBaseCycleDays,
                                                    int iBaseRatePeriod,
                                                    CoSCContract.enumBaseRatePeriodType enBaseRatePeriodType,
                                                    DateTime dCycleFromDate,
                                                    DateTime dCycleToDate,
                                                    DateTime dBillingStartDate )
        {
            this.Init( oBillingContract, null, eType, iBaseCycleMonths, iBaseCycleDays, iBaseRatePeriod, enBaseRatePeriodType, dCycleFromDate, dCycleToDate, dBillingStartDate );
        }


        /// ********************************************************************
        /// <summary>
        /// init oBillingContract variables
        /// </summary>
        /// <param name="oBillingContract"></param>
        private void Init( CoSCBillingContract oBillingContract,
                           CoSCBillingCycleCharge oCycleCharge,
                           enumType eType,
                           int iBaseCycleMonths,
                           int iBaseCycleDays,
                           int iBaseRatePeriod,
                           CoSCContract.enumBaseRatePeriodType enBaseRatePeriodType,
                           DateTime dCycleFromDate,
                           DateTime dCycleToDate,
                           DateTime dBillingStartDate )
        {
            // With neither source object the properties keep their declared defaults, and the
            // explicit values are dropped even when iBaseRatePeriod is positive.
            if ( oBillingContract == null && oCycleCharge == null )
                return;

            // Precedence is: a positive iBaseRatePeriod selects the explicit arguments, otherwise
            // the cycle charge if given, otherwise the contract. The period is the switch, so a
            // caller cannot supply explicit dates together with a zero period.
            if ( iBaseRatePeriod > 0 )
            {
                this.BaseRatePeriod = iBaseRatePeriod;
                this.BaseRatePeriodType = enBaseRatePeriodType;
                this.BaseBillingCycleMonths = iBaseCycleMonths;
                this.BaseBillingCycleDays = iBaseCycleDays;
                this.BaseBillingStartDate = dBillingStartDate;
                this.NonAdjustedBaseFromDate = dCycleFromDate;
                this.NonAdjustedBaseToDate = dCycleToDate;
            }
            else
            {
                // Only the cycle-charge branch fills the non-adjusted from and to dates, from
                // CycleFromDate and CycleToDate; the contract branch below has no cycle dates to
                // copy.
                if ( oCycleCharge != null ) 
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
        }

        /// <summary>
        /// Routes a value to one amount property by distribution type. Base goes to BaseAmount,
        /// while lease and lease-post-term both go to LeaseAmount. Types not listed are ignored
        /// without error.
        /// </summary>
        public void SetAmount( CoSCContractBaseDistributionDetail.enumDistCodeDetailType eDistType, currency cValue, int iMode )
        {
            switch ( eDistType )
            {
                case CoSCContractBaseDistributionDetail.enumDistCodeDetailType.enBase:
                    this.BaseAmount = cValue;
                    break;

                case CoSCContractBaseDistributionDetail.enumDistCodeDetailType.enLease:
                    this.LeaseAmount = cValue;
                    break;

                case CoSCContractBaseDistributionDetail.enumDistCodeDetailType.enInterestPrincipal:
                    // iMode 1 stores interest-principal amounts as InterestAmount. Any other mode
                    // treats them as lease, so SetAmount(enInterestPrincipal, 50, 2) overwrites
                    // LeaseAmount with 50.
                    if ( iMode == 1 )
                        this.InterestAmount = cValue;
                    else
                        this.LeaseAmount = cValue;
                    break;

                case CoSCContractBaseDistributionDetail.enumDistCodeDetailType.enLeasePostTerm:
                    this.LeaseAmount = cValue;
                    break;
            }
        }

        /// <summary>
        /// Mirrors SetAmount with the same type and iMode mapping, so a value written with one pair
        /// of arguments reads back with the same pair. Unlisted types return 0.
        /// </summary>
        public currency GetAmount( CoSCContractBaseDistributionDetail.enumDistCodeDetailType eDistType, int iMode )
        {
            currency oValue = (currency) 0;

            switch ( eDistType )
            {
                case CoSCContractBaseDistributionDetail.enumDistCodeDetailType.enBase:
                    oValue = this.BaseAmount;
                    break;

                case CoSCContractBaseDistributionDetail.enumDistCodeDetailType.enLease:
                    oValue = this.LeaseAmount;
                    break;

                case CoSCContractBaseDistributionDetail.enumDistCodeDetailType.enInterestPrincipal:
                    if ( iMode == 1 )
                        oValue = this.InterestAmount;
                    else
                        oValue = this.LeaseAmount;
                    break;

                case CoSCContractBaseDistributionDetail.enumDistCodeDetailType.enLeasePostTerm:
                    oValue = this.LeaseAmount;
                    break;
            }

            return oValue;
        }

        /// <summary>
        /// Reads the non-adjusted counterparts but takes no mode. Interest-principal therefore
        /// always maps to NonAdjustedLeaseAmount and never to NonAdjustedInterestAmount.
        /// </summary>
        public currency GetNonAdjustedAmount( CoSCContractBaseDistributionDetail.enumDistCodeDetailType eDistType )
        {
            currency oValue = (currency) 0;

            switch ( eDistType )
            {
                case CoSCContractBaseDistributionDetail.enumDistCodeDetailType.enBase:
                    oValue = this.NonAdjustedBaseAmount;
                    break;

                case CoSCContractBaseDistributionDetail.enumDistCodeDetailType.enLease:
                    oValue = this.NonAdjustedLeaseAmount;
                    break;

                case CoSCContractBaseDistributionDetail.enumDistCodeDetailType.enInterestPrincipal:
                    oValue = this.NonAdjustedLeaseAmount;
                    break;

                case CoSCContractBaseDistributionDetail.enumDistCodeDetailType.enLeasePostTerm:
                    oValue = this.NonAdjustedLeaseAmount;
                    break;
            }

            return oValue;
        }

        #region Nested Type: enumType
        /// <summary>
        /// The explicit values are 1 and 2; neither is 0, so default(enumType) matches no member.
        /// </summary>
        public enum enumType
        {
            enBilling = 1,
            enAccrual = 2
        }
        #endregion

        public bool Prorated { get; set; }

        public double Quantity { get; set; }

        /// <summary>
        /// Starts at Basic.IDNull rather than 0 until a detail ID is assigned.
        /// </summary>
        public int CycleChargeDetailID { get; set; } = Basic.IDNull;

        public DateTime BaseFromDate { get; set; } = Basic.DateNull ;

        public DateTime BaseToDate { get; set; } = Basic.DateNull;

        public DateTime NonAdjustedBaseFromDate { get; set; } = Basic.DateNull;

        public DateTime NonAdjustedBaseToDate { get; set; } = Basic.DateNull;

        /// <summary>
        /// Held as a double although constructors pass an int. The cycle-charge constructor treats
        /// 0 in its source as not fully populated.
        /// </summary>
        public double BaseRatePeriod { get; set; }

        public CoSCContract.enumBaseRatePeriodType BaseRatePeriodType { get; set; }

        public CoSCBillingCycleCharge.enumType CycleType { get; set; } = CoSCBillingCycleCharge.enumType.ectStandard;

        public currency UnitBaseAmount { get; set; } = (currency) 0;
        
        public currency BaseAmount { get; set; } = (currency) 0;

        public currency NextBaseAmount { get; set; } = (currency) 0;

        public currency NonAdjustedBaseAmount { get; set; } = (currency) 0;

        public DateTime BaseBillingStartDate { get; set; } = Basic.DateNull;
        
        public int BaseBillingCycleMonths { get; set; }

        public int BaseBillingCycleDays { get; set; }

        public double ProrateAdjustmentPercent { get; set; }

        public bool Bill { get; set; }

        public int CycleChargeCalculationFlag { get; set; }

        public bool DoAccrualCycleTrueUp { get; set; }

        public CoSCContractBaseDistributionDetail.enumDistCodeDetailType DistCodeDetailTypeID { get; set; } = CoSCContractBaseDistributionDetail.enumDistCodeDetailType.enBase;

        public int NextBaseMethod { get; set; }

        public double NextBaseRateIncreaseValue { get; set; }

        public int NextBaseRoundNoDigits { get; set; }

        public int NextBaseCycleMethod { get; set; }

        public int NextOvgMethod { get; set; }

        public double NextOvgRateIncreaseValue { get; set; }

        public int NextOvgRoundNoDigits { get; set; }

        public int NextOvgCycleMethod { get; set; }

        /// <summary>
        /// Of the lease, interest and principal group, only LeaseAmount, InterestAmount and
        /// NonAdjustedLeaseAmount are reachable through the Set and Get methods above.
        /// </summary>
        public currency LeaseAmount { get; set; } = (currency) 0;

        public currency NonAdjustedLeaseAmount { get; set; } = (currency) 0;

        public currency InterestAmount { get; set; } = (currency) 0;

        public currency PrincipalAmount { get; set; } = (currency) 0;

        public currency NonAdjustedInterestAmount { get; set; } = (currency) 0;

        public currency NonAdjustedPrincipalAmount { get; set; } = (currency) 0;
    }
}
