/*
 * Holds one billing meter group's state during billing: rates, covered-copies counts and balances,
 * cycle dates, schedule cursors, and collections of base, accrual and overage cycle charges,
 * meters and overage charges. The covered-copies multiplier setters compare the base cycle with
 * the overage or accrual cycle, counting a month as 30 days. They delegate the ratio to
 * CalcMultipliersForTwoCycles, always passing the shorter cycle first.
 * DoMeterGroupBaseAmountTrueUpOnMeters decides from the billing contract's dates whether the
 * group's base amount is trued up and which covered-copies balance to report. OverageBillingCycle
 * loads and caches the cycle record for OverageBillingCycleID on demand.
 */
using System;
using System.Text;

using DG.DB;
using DG.DB.Utils;
using DG.Utils;
using DG.Exceptions;


namespace DG.EA.BL
{
    /// <summary>
    /// cosc concrete class
    /// </summary>
    public class CoSCBillingMeterGroup : ICoCollectable
    {
        /// <summary>
        /// Cache behind OverageBillingCycle; it is replaced whenever OverageBillingCycleID no
        /// longer matches the cached ID.
        /// </summary>
        private CoSCBillingCycle _oOverageCycle;

        /// ********************************************************************
        /// <summary>
        /// SetCoveredCopiesBaseMultiplier
        /// if base cycle is 1 month and overage cycle is 3 months 
        /// dblCoveredCopiesBaseMultipler will be = 3.0
        /// then when we calculate the amount we use oCharge.BilledCoveredCopies / cTmpBaseMultiplier
        /// to account for the fact that we blly monthly while overages are annually.
        /// </summary>
        /// <param name="iBaseBillingCycleMonths"></param>
        /// <param name="iBaseBillingCycleDays"></param>
        /// <param name="iOverageBillingCycleMonths"></param>
        /// <param name="iOverageBillingCycleDays"></param>
        public void SetCoveredCopiesBaseMultiplier( int iBaseBillingCycleMonths, int iBaseBillingCycleDays, int iOverageBillingCycleMonths, int iOverageBillingCycleDays )
        {
            double dblCoveredCopiesBaseMultiplier = 0; 
            double dblCoveredCopiesBaseMultiplierReverse = 0;

            // Cycle lengths are compared as months*30+days, and in either order the result is
            // CoveredCopiesBaseMultiplier = base length / overage length, with Reverse as its
            // inverse. Base 1 month against overage 3 months gives 1/3 and 3. Base 3 months
            // against overage 1 month calls with the overage first, receives 1/3 and 3, and swaps
            // them to 3 and 1/3.
            if ( iBaseBillingCycleMonths * 30 + iBaseBillingCycleDays < iOverageBillingCycleMonths * 30 + iOverageBillingCycleDays )
            {
                CalcMultipliersForTwoCycles( iBaseBillingCycleMonths, iBaseBillingCycleDays, iOverageBillingCycleMonths, iOverageBillingCycleDays, ref dblCoveredCopiesBaseMultiplier, ref dblCoveredCopiesBaseMultiplierReverse );
                this.CoveredCopiesBaseMultiplier = dblCoveredCopiesBaseMultiplier;
                this.CoveredCopiesBaseMultiplierReverse = dblCoveredCopiesBaseMultiplierReverse;
            }
            else if ( iBaseBillingCycleMonths * 30 + iBaseBillingCycleDays > iOverageBillingCycleMonths * 30 + iOverageBillingCycleDays )
            {
                CalcMultipliersForTwoCycles( iOverageBillingCycleMonths, iOverageBillingCycleDays, iBaseBillingCycleMonths, iBaseBillingCycleDays, ref dblCoveredCopiesBaseMultiplier, ref dblCoveredCopiesBaseMultiplierReverse );
                this.CoveredCopiesBaseMultiplier = dblCoveredCopiesBaseMultiplierReverse;
                this.CoveredCopiesBaseMultiplierReverse = dblCoveredCopiesBaseMultiplier;
            }
            else
            {
                // Equal lengths, such as 1 month against 0 months 30 days, count as the same
                // cycle, so both multipliers are 1.
                this.CoveredCopiesBaseMultiplier = 1;
                this.CoveredCopiesBaseMultiplierReverse = 1;
            }
        }
        
        /// ********************************************************************
        /// <summary>
        /// SetCoveredCopiesAccrualMultiplier
        /// if base cycle is 1 month and overage cycle is 3 months 
        /// dblCoveredCopiesBaseMultipler will be = 3.0
        /// then when we calculate the amount we use oCharge.BilledCoveredCopies / cTmpBaseMultiplier
        /// to account for the fact that we blly monthly while overages are annually.
        /// </summary>
        /// <param name="iBaseBillingCycleMonths"></param>
        /// <param name="iBaseBillingCycleDays"></param>
        /// <param name="iAccrualBillingCycleMonths"></param>
        /// <param name="iAccrualBillingCycleDays"></param>
        public void SetCoveredCopiesAccrualMultiplier( int iBaseBillingCycleMonths, int iBaseBillingCycleDays, int iAccrualBillingCycleMonths, int iAccrualBillingCycleDays )
        {
            double dblCoveredCopiesAccrualMultiplier = 0;
            double dblCoveredCopiesAccrualMultiplierReverse = 0;

            // Same scheme as the base and overage multipliers, with the accrual cycle in place of
            // the overage cycle. CoveredCopiesAccrualMultiplier is base length over accrual
            // length: base 0 months 15 days against accrual 1 month gives 0.5, with reverse 2.
            if ( iBaseBillingCycleMonths * 30 + iBaseBillingCycleDays < iAccrualBillingCycleMonths * 30 + iAccrualBillingCycleDays )
            {
                CalcMultipliersForTwoCycles( iBaseBillingCycleMonths, iBaseBillingCycleDays, iAccrualBillingCycleMonths, iAccrualBillingCycleDays, ref dblCoveredCopiesAccrualMultiplier, ref dblCoveredCopiesAccrualMultiplierReverse );
                this.CoveredCopiesAccrualMultiplier = dblCoveredCopiesAccrualMultiplier;
                this.CoveredCopiesAccrualMultiplierReverse = dblCoveredCopiesAccrualMultiplierReverse;
            }
            else if ( iBaseBillingCycleMonths * 30 + iBaseBillingCycleDays > iAccrualBillingCycleMonths * 30 + iAccrualBillingCycleDays )
            {
                // The swapped call keeps the shorter cycle first, and the two outputs are stored
                // crosswise so the multiplier still means base over accrual.
                CalcMultipliersForTwoCycles( iAccrualBillingCycleMonths, iAccrualBillingCycleDays, iBaseBillingCycleMonths, iBaseBillingCycleDays, ref dblCoveredCopiesAccrualMultiplier, ref dblCoveredCopiesAccrualMultiplierReverse );
                this.CoveredCopiesAccrualMultiplier = dblCoveredCopiesAccrualMultiplierReverse;
                this.CoveredCopiesAccrualMultiplierReverse = dblCoveredCopiesAccrualMultiplier;
            }
            else
            {
                this.CoveredCopiesAccrualMultiplier = 1;
                this.CoveredCopiesAccrualMultiplierReverse = 1;
            }
        }

        /// ********************************************************************
        /// <summary>
        /// when baseToDate == overageToDate, we don't want to use the CoveredCopiesBalance
        /// for the current overage cycle because they are floor'd before proration
        /// (think 1000 copies should be 300.76 to account for proration is floor'd to 300.00 for instance 
        ///  so the remaining .76 of a copy will not get reflected in the equipbasecyclecharges
        ///  however, if we have unbilled overages then use the actual balance
        /// </summary>
        public void PrepHistoricalOverageCycleCharges()
        {
            // Walks AllOverageCycleCharges from the last entry to the first. For each charge it
            // writes the running balance into both the billed and the temp balance, then subtracts
            // the value it just wrote.
            double dblBalance = this.BilledCoveredCopiesBalance;

            for ( int i = this.AllOverageCycleCharges.Count - 1; i >= 0; i-- )
            {
                CoSCBillingMeterGroupOverageCycleCharge oOverageCycleCharge = this.AllOverageCycleCharges[ i ];
                oOverageCycleCharge.BilledCoveredCopiesBalance = dblBalance;
                oOverageCycleCharge.TempBilledCoveredCopiesBalance = dblBalance;
                dblBalance -= oOverageCycleCharge.BilledCoveredCopiesBalance;

                oOverageCycleCharge = null;
            }
        }

        /// ********************************************************************
        /// <summary>
        /// DoMeterGroupBaseAmountTrueUpOnMeters
        /// </summary>
        /// <param name="oBillingContract"></param>
        /// <param name="bBaseAndOverageCyclesToDatesMatch"></param>
        public bool DoMeterGroupBaseAmountTrueUpOnMeters( CoSCBillingContract oBillingContract,
                                                          ref bool bBaseAndOverageCyclesToDatesMatch )
        {
            // Overload for callers that need only the match flag; the balance outputs go into
            // locals and are dropped.
            bool bUseBilledCoveredCopiesBalanceAsCoveredCopies = false;
            double dblBilledCoveredCopiesBalance = 0;

            return this.DoMeterGroupBaseAmountTrueUpOnMeters( oBillingContract, ref bBaseAndOverageCyclesToDatesMatch, ref bUseBilledCoveredCopiesBalanceAsCoveredCopies, ref dblBilledCoveredCopiesBalance );
        }

        public bool DoMeterGroupBaseAmountTrueUpOnMeters( CoSCBillingContract oBillingContract,
                                                          ref bool bBaseAndOverageCyclesToDatesMatch, 
                                                          ref bool bUseBilledCoveredCopiesBalanceAsCoveredCopies ,
                                                          ref double dblBilledCoveredCopiesBalance )
        {
            bool bDoTrueUp = false;
            // bBaseAndOverageCyclesToDatesMatch is not reset here and is only ever set to true, so
            // its false case is whatever the caller passed in.
            bUseBilledCoveredCopiesBalanceAsCoveredCopies = false; // always initialize

            // Nothing is trued up unless the group bills a base amount and the contract has an
            // overage to-date. Each date test below uses TimeSpan.Days, which counts whole days
            // truncated toward zero, so dates up to 3 days apart in either direction count as
            // matching. A gap of 3 days 23 hours still matches; 4 days does not.
            if ( this.BillMeterGroupBaseAmount && oBillingContract.OverageToDate != Basic.DateNull )
            {
                if ( oBillingContract.BillBaseCycles )
                {
                    // First rule: the base from-date lies within 3 days of the overage to-date.
                    // The temp balance is then reported as the covered-copies figure.
                    if ( Math.Abs( oBillingContract.BaseFromDate.Subtract( oBillingContract.OverageToDate ).Days ) <= 3 )
                    {
                        bDoTrueUp = true;
                        bUseBilledCoveredCopiesBalanceAsCoveredCopies = true; // use tempbilledcc balance
                        dblBilledCoveredCopiesBalance = this.TempBilledCoveredCopiesBalance;
                    }
                }

                if ( !bDoTrueUp )
                {
                    if ( oBillingContract.BillBaseCycles )
                    {
                        // Second rule, tried only if the first failed: the base and overage
                        // to-dates fall within 3 days of each other. This is the only rule that
                        // reports the to-date match to the caller.
                        if ( Math.Abs( oBillingContract.BaseToDate.Subtract( oBillingContract.OverageToDate ).Days ) <= 3 )
                        {
                            bDoTrueUp = true;
                            bBaseAndOverageCyclesToDatesMatch = true;
                            bUseBilledCoveredCopiesBalanceAsCoveredCopies = true;
                            dblBilledCoveredCopiesBalance = this.TempBilledCoveredCopiesBalance;
                        }
                    }
                }

                if ( !bDoTrueUp )
                {
                    // Third rule: the contract flags a final overage cycle with no standard base
                    // cycle. This path reports BilledCoveredCopiesBalance rather than the temp
                    // balance.
                    if ( oBillingContract.FinalOverageCycleWithNoStandardBaseCycle )
                    {
                        bDoTrueUp = true;
                        bUseBilledCoveredCopiesBalanceAsCoveredCopies = true;
                        dblBilledCoveredCopiesBalance = this.BilledCoveredCopiesBalance;
                    }
                    else if ( oBillingContract.BaseCyclesBilled > 1 && this.BaseCycleCharges.Count > 1 )
                    {
                        // Last rule, checked only when more than one base cycle was billed and the
                        // group holds more than one base cycle charge. Any charge ending within 3
                        // days of the overage to-date triggers the true-up, but
                        // bUseBilledCoveredCopiesBalanceAsCoveredCopies stays false and
                        // dblBilledCoveredCopiesBalance is left as passed.
                        for ( int i = 0; i < this.BaseCycleCharges.Count; i++ )
                        {
                            if ( Math.Abs( this.BaseCycleCharges[ i ].BaseToDate.Subtract( oBillingContract.OverageToDate ).Days ) <= 3 )
                            {
                                bDoTrueUp = true;
                                break;
                            }
                        }
                    }
                }
            }

            return bDoTrueUp;
        }

        /// ********************************************************************
        /// <summary>
        /// PRIVATE
        /// </summary>
        /// <param name="iBaseBillingCycleMonths"></param>
        /// <param name="iBaseBillingCycleDays"></param>
        /// <param name="iOverageBillingCycleMonths"></param>
        /// <param name="iOverageBillingCycleDays"></param>
        /// <param name="dblCoveredCopiesBaseMultiplier"></param>
        /// <param name="dblCoveredCopiesBaseMultiplierReverse"></param>
        private void CalcMultipliersForTwoCycles( int iBaseBillingCycleMonths, int iBaseBillingCycleDays, int iOverageBillingCycleMonths, int iOverageBillingCycleDays, ref double dblCoveredCopiesBaseMultiplier, ref double dblCoveredCopiesBaseMultiplierReverse )
        {
            // Expects the first pair to be the shorter cycle. Both public callers guarantee this,
            // so the else branch returning 1 and 1 is not reached from them.
            if ( iBaseBillingCycleMonths * 30 + iBaseBillingCycleDays < iOverageBillingCycleMonths * 30 + iOverageBillingCycleDays )
            {
                // Whole-month cycles are divided by their month counts directly: 1 month against 3
                // months gives 1/3 and 3.
                if ( iOverageBillingCycleMonths != 0 & iOverageBillingCycleDays == 0
                     && iBaseBillingCycleDays == 0 )
                {
                    dblCoveredCopiesBaseMultiplier = Convert.ToDouble( iBaseBillingCycleMonths ) / Convert.ToDouble( iOverageBillingCycleMonths );
                    dblCoveredCopiesBaseMultiplierReverse = Convert.ToDouble( iOverageBillingCycleMonths ) / Convert.ToDouble( iBaseBillingCycleMonths );
                }
                else
                {
                    // Cycles mixing months and days use the 30-day approximation: 0 months 10 days
                    // against 1 month 0 days gives 10/30, about 0.333, and 3. The guard keeps a
                    // zero-length longer cycle from becoming a divisor, leaving the ref values as
                    // they were passed in.
                    if ( iOverageBillingCycleMonths * 30 + iOverageBillingCycleDays != 0 )
                    {
                        dblCoveredCopiesBaseMultiplier = Convert.ToDouble( iBaseBillingCycleMonths * 30 + iBaseBillingCycleDays ) / Convert.ToDouble( iOverageBillingCycleMonths * 30 + iOverageBillingCycleDays );
                        dblCoveredCopiesBaseMultiplierReverse = Convert.ToDouble( iOverageBillingCycleMonths * 30 + iOverageBillingCycleDays ) / Convert.ToDouble( iBaseBillingCycleMonths * 30 + iBaseBillingCycleDays );
                    }
                }
            }
            else
            {
                dblCoveredCopiesBaseMultiplier = 1;
                dblCoveredCopiesBaseMultiplierReverse = 1;
            }
        }



        /// ********************************************************************
        /// <summary>
        /// DebugBaseCharges
        /// </summary>
        public void DebugBaseCycleCharges()
        {
            // Collection ID 1 selects BaseCycleCharges.
            this.DebugCycleCharges( 1 );
        }

        /// ********************************************************************
        /// <summary>
        /// DebugAccrualBaseCharges
        /// </summary>
        public void DebugAccrualBaseCycleCharges()
        {
            // Any ID other than 1 selects AccrualCycleCharges; this passes 2.
            this.DebugCycleCharges( 2 );
        }

        /// ********************************************************************
        /// <summary>
        /// DebugCycleCharges
        /// </summary>
        /// <param name="iCycleCollectionID"></param>
        public void DebugCycleCharges( int iCycleCollectionID )
        {
            CoCollection<CoSCBillingMeterGroupBaseCycleCharge> oCycleCollection = new CoCollection<CoSCBillingMeterGroupBaseCycleCharge>();

            // Only 1 picks the base charges; every other ID, not just 2, falls through to the
            // accrual charges.
            if ( iCycleCollectionID == 1 )
                oCycleCollection = this.BaseCycleCharges;
            else
                oCycleCollection = this.AccrualCycleCharges;

            for ( int i = 0; i < oCycleCollection.Count; i++ )
            {
                CoSCBillingMeterGroupBaseCycleCharge oCycleCharge = oCycleCollection[ i ];
                StringBuilder sb = new StringBuilder();
                
                // Builds one line per charge from its from-date, billed covered copies, base
                // amount, true-up unearned covered copies and unearned balance.
                sb.Append( oCycleCharge.BaseFromDate.ToShortDateString() + " Charge: " + oCycleCharge.BilledCoveredCopies.ToString() + " : " + oCycleCharge.BaseAmount.ToString() + " Unearned: " + oCycleCharge.TrueUpUnearnedCoveredCopiesBalance.ToString() + " : " + oCycleCharge.TrueUpUnearnedBalance.ToString() );
                oCycleCharge = null;
                sb = null;
            }
        }

        public int BillingMeterGroupID { get; set; }

        public int ContractMeterGroupID { get; set; }

        public int MeterGroupDetailID { get; set; }

        /// <summary>
        /// Returns null unless OverageBillingCycleID is above 0. A positive ID loads the cycle on
        /// first use and reloads it when the ID has changed since the cached load, so switching the
        /// ID from 5 to 7 discards the cached cycle 5. A non-positive ID returns null but leaves
        /// the cached object in place.
        /// </summary>
        public CoSCBillingCycle OverageBillingCycle { 
            get {
                CoSCBillingCycle oBillingCycle = null;

                if ( this.OverageBillingCycleID > 0 )
                {
                    if ( this._oOverageCycle == null )
                    {
                        this._oOverageCycle = new CoSCBillingCycle();
                        this._oOverageCycle.Load( this.OverageBillingCycleID );
                    }
                    else if ( this._oOverageCycle.ID != this.OverageBillingCycleID )
                    {
                        this._oOverageCycle = null;
                        this._oOverageCycle = new CoSCBillingCycle();
                        this._oOverageCycle.Load( this.OverageBillingCycleID );
                    }
                    oBillingCycle = this._oOverageCycle;
                }
                else
                {
                    if ( this._oOverageCycle != null )
                        oBillingCycle = null;
                }

                return oBillingCycle;
            }
        }

        public currency OverageAmount { get; set; } = (currency) 0;

        public currency BaseAmount { get; set; } = (currency) 0;

        public DateTime BaseFromDate { get; set; } = Basic.DateNull;
        
        public DateTime BaseToDate { get; set; } = Basic.DateNull;

        public bool BaseFromDateModified { get; set; }

        public bool BaseToDateModified { get; set; }

        public string MeterGroupForGUI { get; set; } = string.Empty;

        public bool ApplyToExpiration { get; set; }

        /// <summary>
        /// Must be true for any true-up rule in DoMeterGroupBaseAmountTrueUpOnMeters to fire.
        /// </summary>
        public bool BillMeterGroupBaseAmount { get; set; }

        /// <summary>
        /// BilledCoveredCopiesBalance seeds PrepHistoricalOverageCycleCharges and is what the
        /// final-overage true-up rule reports. The temp balance is what the two date-match rules
        /// report.
        /// </summary>
        public double BilledCoveredCopiesBalance { get; set; }

        public double TempBilledCoveredCopiesBalance { get; set; }

        public currency UnearnedBalance { get; set; } = (currency) 0;

        public currency TempUnearnedBalance { get; set; } = (currency) 0;

        public double BilledCoveredCopies { get; set; }

        public double AccruedCoveredCopies { get; set; }

        public double UsedCoveredCopies { get; set; }

        public double NextCoveredCopies { get; set; }

        public double NonAdjustedNextCoveredCopies { get; set; }

        public Consts.enmCoveredCopiesPer CoveredCopiesPer { get; set; }

        public double BaseRatePerCopy { get; set; }

        public double OrigBaseRatePerCopy { get; set; }

        public double NextBaseRatePerCopy { get; set; }

        public double NonAdjustedBaseRatePerCopy { get; set; }

        public currency BaseRate { get; set; } = (currency) 0;

        public int RoundBaseAmountDigits { get; set; }

        public double AvgGroupRate { get; set; }

        public double EffectiveRate { get; set; }

        public currency DistContractAdjOverageAmount { get; set; } = (currency) 0;

        public int NextContractRateScheduleIndexToCheck { get; set; }

        public int NextMeterGroupRateScheduleIndexToCheck { get; set; }

        public int NextBillingMeterGroupCycleChargeIndexToCheck { get; set; }

        public int NextBillingMeterGroupOverageCycleChargeIndexToCheck { get; set; }

        public int NextBillingContractCycleChargeIndexToCheck { get; set; }

        public int NextAccrualContractCycleChargeIndexToCheck { get; set; }

        public int NextOvgRateScheduleIndexToCheck { get; set; }

        public string ContractMeterGroup { get; set; } = "";

        public string Description { get; set; } = "";

        public int OverageDistID { get; set; } = Basic.IDNull;

        public int BaseDistID { get; set; } = Basic.IDNull;

        public int ContractID { get; set; } = Basic.IDNull;
        
        public bool UseOverages { get; set; }

        public double CoveredCopies { get; set; }

        public double OrigCoveredCopies { get; set; }

        public double NonAdjustedCoveredCopies { get; set; }

        public double CreditRate { get; set; }

        public int NextBaseScheduleDetailID { get; set; }

        public int NextBaseMethod { get; set; }

        public double NextBaseRateIncreaseValue { get; set; }

        public int NextBaseRoundNoDigits { get; set; }

        /// <summary>
        /// Drives the OverageBillingCycle lookup; only values above 0 load a cycle.
        /// </summary>
        public int OverageBillingCycleID { get; set; } = Basic.IDNull;

        public int OverageCyclesBilled { get; set; }

        public int OverageCycleMonths { get; set; }

        public int OverageCycleDays { get; set; }

        public int OverageMethodID { get; set; } = Basic.IDNull;
        
        public int NextOvgMethod { get; set; }

        public double NextOvgRateIncreaseValue { get; set; }

        public int NextOvgRoundNoDigits { get; set; }

        /// <summary>
        /// Set by SetCoveredCopiesBaseMultiplier as base cycle length over overage cycle length;
        /// Reverse holds overage over base.
        /// </summary>
        public double CoveredCopiesBaseMultiplier { get; set; }

        public double CoveredCopiesBaseMultiplierReverse { get; set; }

        /// <summary>
        /// Set by SetCoveredCopiesAccrualMultiplier as base over accrual length, with Reverse
        /// holding its inverse.
        /// </summary>
        public double CoveredCopiesAccrualMultiplier { get; set; }

        public double CoveredCopiesAccrualMultiplierReverse { get; set; }

        public int CoveredCopiesOvgMultiplier { get; set; }

        public double CoveredCopiesProrateMultiplier { get; set; }

        public int MeterCount { get; set; }

        public double GroupCopies { get; set; }

        public double CountedCopies { get; set; }

        public double BillableCopies { get; set; }

        public DateTime NextBaseIncreaseDate { get; set; } = Basic.DateNull;

        public DateTime OverageFromDate { get; set; } = Basic.DateNull;

        public DateTime OverageToDate { get; set; } = Basic.DateNull;

        public DateTime NextCoveredCopiesDate { get; set; } = Basic.DateNull;

        public DateTime NonAdjustedNextCoveredCopiesDate { get; set; } = Basic.DateNull;

        public DateTime NonAdjustedOverageNextBillingDate { get; set; } = Basic.DateNull;

        public DateTime NonAdjustedOverageLastBillingDate { get; set; } = Basic.DateNull;

        public DateTime NonAdjustedOverageBillingStartDate { get; set; } = Basic.DateNull;

        public string OvgChargeType { get; set; } = "";

        public DateTime TempOverageLastBillingDate = Basic.DateNull;

        public DateTime TempOverageNextBillingDate = Basic.DateNull;

        public DateTime MaxOvgScheduleDate { get; set; } = Basic.DateNull;

        public DateTime MaxBaseScheduleDate { get; set; } = Basic.DateNull;

        public DateTime MinEquipmentStartDate { get; set; } = Basic.DateNull;

        public DateTime MaxEquipmentEndDate { get; set; } = Basic.DateNull;

        public int NextOvgScheduleDetailID { get; set; } = Basic.IDNull;

        public DateTime NextOvgIncreaseDate { get; set; } = Basic.DateNull;

        public currency AccrualBaseAmount { get; set; } = (currency) 0;

        public DateTime AccrualBaseFromDate { get; set; } = Basic.DateNull;

        public DateTime AccrualBaseToDate { get; set; } = Basic.DateNull;

        public bool ProrateBillNow { get; set; }

        public bool BillThisMeterGroup { get; set; }

        public bool ExcludeThisMeterGroupEntirelyFromBilling { get; set; }

        /// <summary>
        /// Starts at Consts.INDEX_INVALID so no meter counts as the largest until an index is
        /// assigned.
        /// </summary>
        public int LargestCountedCopiesIndex { get; set; } = Consts.INDEX_INVALID;
        
        public double LargestCountedCopiesMeterValue { get; set; }

        public bool ApplyToMinimumBilling { get; set; }

        public currency OverageAmountForMinimum { get; set; } = (currency) 0;

        /// <summary>
        /// BaseCycleCharges and AccrualCycleCharges are the two collections DebugCycleCharges
        /// chooses between. BaseCycleCharges is also scanned by the last true-up rule.
        /// </summary>
        public CoCollection<CoSCBillingMeterGroupBaseCycleCharge> BaseCycleCharges = new CoCollection<CoSCBillingMeterGroupBaseCycleCharge>();

        public CoCollection<CoSCBillingMeterGroupBaseCycleCharge> AccrualCycleCharges = new CoCollection<CoSCBillingMeterGroupBaseCycleCharge>();

        public CoCollection<CoSCBillingMeterGroupOverageCycleCharge> OverageCycleCharges = new CoCollection<CoSCBillingMeterGroupOverageCycleCharge>();

        public CoCollection<CoSCContractRateSchedule> MGBaseRateSchedules = new CoCollection<CoSCContractRateSchedule>();

        public CoCollection<CoSCContractRateSchedule> OvgRateSchedules = new CoCollection<CoSCContractRateSchedule>();

        /// <summary>
        /// AllOverageCycleCharges, not OverageCycleCharges, is the list
        /// PrepHistoricalOverageCycleCharges walks.
        /// </summary>
        public CoCollection<CoSCBillingMeterGroupOverageCycleCharge> AllOverageCycleCharges = new CoCollection<CoSCBillingMeterGroupOverageCycleCharge>();

        public CoCollection<CoSCBillingMeter> Meters = new CoCollection<CoSCBillingMeter>();

        public CoCollection<CoSCBillingOvgCharge> OvgCharges = new CoCollection<CoSCBillingOvgCharge>();
    }
}
