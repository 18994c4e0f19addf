/*
 * Builds an in-memory preview of one contract's billing or accrual run and returns it as a
 * CoSCBillingContract. PreviewCalcBillingOrAccualForContract copies contract settings onto a new
 * billing contract, picking the regular or bill-for-services cycle fields by mode and flag. It
 * then finds the earliest unbilled and unaccrued prorate dates across the contract details and
 * fills the base, overage and accrual cycle lists. Next it adds equipment and meter groups, either
 * all of them or just the one detail or meter group passed in. Finally it runs the calculation
 * phases in preview mode, adding the accrual step only in mode 2. SC_BillContract and
 * SC_AccrueContract are wrappers that call BillOrAccrueContract with mode 1 or 2.
 */
using System;
using System.Data.SqlTypes;
using System.Xml.Serialization;
using DG.DB;
using DG.DB.Utils;
using DG.Utils;


namespace DG.EA.BL
{
    internal partial class SCBillings
    {

        /// <summary>
        /// Returns a new billing contract; it reads oContract and its details, and on each detail
        /// it touches it writes only BillingEquipmentIndex. bFirstCycleOnly is passed straight to
        /// cycle population. When oContractDetailOnly is set, only that detail becomes equipment
        /// and no meter groups are added. When oContractMeterGroupOnly is set instead, only that
        /// group's meters and that group are used. If both are set, the detail path wins for
        /// equipment and the meter group path wins for meter groups.
        /// </summary>
        private static CoSCBillingContract PreviewCalcBillingOrAccualForContract(CoSCContract oContract, System.DateTime dtBillingDate, bool bFirstCycleOnly, int iMode, CoSCContractDetail oContractDetailOnly, CoSCContractMeterGroup oContractMeterGroupOnly)
        {
            // mode is a value 1 for billing, 2 for accrual

            CoSCBillingContract oBillingContract = null;
            // Set only on the bill-for-services path when that path yields a nonzero base amount;
            // later passed to phase 1 and the accrual calculation.
            bool bCalcUnearnedRevenue = false;
            bool bCycleBased;
            bool bPeriodBased;
            // Running earliest dates from which billing or accrual must be credited or prorated;
            // they start as null and are seeded below from the expiration date or from the
            // details.
            System.DateTime dtContractIssueCreditDate = Basic.DateNull;
            System.DateTime dtContractIssueCreditAccrualDate = Basic.DateNull;
            oBillingContract = new CoSCBillingContract();
            
            // Scratch amount for the bill-for-services branch; it holds the positive size of a
            // negative unearned balance, or zero.
            currency curContractUnearned;
            // Drops the time part so that every later comparison with the date-only contract
            // fields works on whole days.
            dtBillingDate = dtBillingDate.Date;
            oBillingContract.ContractID = oContract.ContractID;
            oBillingContract.PONumber = oContract.PONumber;
            oBillingContract.UnearnedBalance = oContract.UnearnedBalance;
            // May be switched to true later by any detail with a nonzero unearned balance of any
            // kind, so the contract-level balance alone does not decide it.
            oBillingContract.UnearnedBalanceExists = oBillingContract.UnearnedBalance != 0;
            oBillingContract.SumIndividualBaseRates = oContract.SumIndividualBaseRates;
            oBillingContract.StartDateEx = oContract.StartDate;
            // A null expiration is replaced by the SQL Server maximum date, so an open-ended
            // contract compares as never expiring in the date tests below.
            oBillingContract.ExpDateEx = oContract.ExpDate == Basic.DateNull ? Utils.Consts.SQLSERVER_MAX_DATE : oContract.ExpDate;
            oBillingContract.Terminated = oContract.Terminated;
            oBillingContract.IssueCreditEnabled = oContract.IssueCredit;
            oBillingContract.ExpCopies = oContract.ExpCopies;
            oBillingContract.ExpCopiesActualExpDate = oContract.ExpCopiesActualExpDate;
            oBillingContract.BaseRatePeriod = oContract.BaseRatePeriod;
            oBillingContract.BaseRatePeriodType = oContract.BaseRatePeriodType;
            oBillingContract.MinimumBilling = oContract.BSAMinimumBilling;
            // For bill-for-services contracts that have a base cycle, the minimum billing becomes
            // the non-adjusted base amount and MinimumBilling is zeroed. As a result, the base
            // amount computed later for such contracts holds only the unearned part.
            if (oContract.BSABillForServices && oContract.BSABaseBillingCycleID != Basic.IDNull)
            {
                oBillingContract.CurNonAdjustedBaseAmount = oContract.BSAMinimumBilling;
                oBillingContract.MinimumBilling = 0;
            }
            else
            {
                oBillingContract.CurNonAdjustedBaseAmount = oContract.BaseRate;
            }
            oBillingContract.BaseArrears = oContract.BaseArrears;
            oBillingContract.EnableBaseCycleConsolidation = oContract.EnableBaseCycleConsolidation;
            oBillingContract.EnableOverageCycleConsolidation = oContract.EnableOverageCycleConsolidation;
            oBillingContract.Accrual = oContract.Accrual;
            oBillingContract.BillCodeID = oContract.BillCodeID;
            oBillingContract.ServiceHourCodeID = oContract.ServiceHourCodeID;
            // Mode 1 (billing) copies the tax and bill-for-services settings and decides cycle or
            // period basing from the contract's last and next dates. Mode 2 leaves
            // bill-for-services off and is always cycle based and never period based.
            if (iMode == 1)
            {
                oBillingContract.BillForServices = oContract.BSABillForServices;
                oBillingContract.MinimumBalance = oContract.BSAMinimumBalance;
                oBillingContract.UseIndividualTaxCodes = oContract.UseIndividualTaxCodes;
                oBillingContract.TaxCodeID = oContract.TaxCodeID;
                oBillingContract.TaxExemptCodeID = oContract.TaxExemptCodeID;
                oBillingContract.Taxable = oContract.Taxable;
                var baseBCID = oContract.BaseBillingCycleID;
                // Cycle based only when both the last and next base billing dates are set;
                // bPeriodBased applies the same test to the overage dates.
                bCycleBased = oContract.BaseLastBillingDate != Basic.DateNull && oContract.BaseNextBillingDate != Basic.DateNull;
                var overageBCID = oContract.OverageBillingCycleID;
                bPeriodBased = oContract.OverageLastBillingDate != Basic.DateNull && oContract.OverageNextBillingDate != Basic.DateNull;
                // Adding one day makes this true when the contract expires on or before the day it
                // is billed through. Example: billed through day 31 and expiring on day 20, so 20
                // < 32 and credit starts from day 20.
                if (oBillingContract.IssueCreditEnabled && oBillingContract.ExpDateEx < Basic.DateAddDays(oContract.BaseBilledThruDateEx, 1))
                {
                    oBillingContract.IssueCredit = true;
                    dtContractIssueCreditDate = oBillingContract.ExpDateEx;
                }
            }
            else
            {
                oBillingContract.BillForServices = false;
                bCycleBased = true;
                bPeriodBased = false;
                // Same expiry test as in billing mode, but against the date the base has been
                // accrued through, seeding the accrual credit date instead.
                if (oBillingContract.IssueCreditEnabled && oBillingContract.ExpDateEx < Basic.DateAddDays(oContract.BaseAccruedThruDate, 1))
                {
                    oBillingContract.IssueCredit = true;
                    dtContractIssueCreditAccrualDate = oBillingContract.ExpDateEx;
                }
            }
            oBillingContract.TempUnearnedBalance = oContract.UnearnedBalance;
            // The non-adjusted last and next dates are the contract's stored dates with the time
            // removed.
            oBillingContract.NonAdjustedBaseLastBillingDate = oContract.BaseLastBillingDate.Date;
            oBillingContract.NonAdjustedBaseNextBillingDate = oContract.BaseNextBillingDate.Date;
            // The overage cycle ID starts null and is set further down only when the contract's
            // overage cycle has a nonzero length.
            oBillingContract.OverageBillingCycleID = Basic.IDNull;
            // The regular base cycle is used unless the contract bills for services, in which case
            // the BSA cycle is used. The billing contract holds the object returned by Clone, not
            // the contract's own cycle instance. If neither cycle is present, the cycle and its
            // month and day counts are left as constructed.
            if (oContract.BaseBillingCycle != null && !oContract.BSABillForServices)
            {
                oBillingContract.BaseBillingCycle = (CoSCBillingCycle)oContract.BaseBillingCycle.Clone();
                oBillingContract.BaseCycleMonths = oContract.BaseBillingCycle.NumberOfMonths();
                oBillingContract.BaseCycleDays = oContract.BaseBillingCycle.Days;
            }
            else if (oContract.BSABaseBillingCycle != null && oContract.BSABillForServices)
            {
                oBillingContract.BaseBillingCycle = (CoSCBillingCycle)oContract.BSABaseBillingCycle.Clone();
                oBillingContract.BaseCycleMonths = oContract.BSABaseBillingCycle.NumberOfMonths();
                oBillingContract.BaseCycleDays = oContract.BSABaseBillingCycle.Days;
            }
            // The start and billed-through dates come from the BSA fields when billing for
            // services and from the regular base fields otherwise. TempBaseBilledThruDate keeps a
            // copy of the result.
            if (!oContract.BSABillForServices)
            {
                oBillingContract.BaseBillingCycleID = oContract.BaseBillingCycleID;
                oBillingContract.BaseBillingStartDate = oContract.BaseBillingStartDate.Date;
                oBillingContract.BaseBilledThruDate = oContract.BaseBilledThruDateEx.Date;
            }
            else
            {
                oBillingContract.BaseBillingCycleID = oContract.BSABaseBillingCycleID;
                oBillingContract.BaseBillingStartDate = oContract.BSABaseBillingStartDate.Date;
                oBillingContract.BaseBilledThruDate = oContract.BSABaseBilledThruDateEx.Date;
            }
            oBillingContract.TempBaseBilledThruDate = oBillingContract.BaseBilledThruDate;
            // A contract that has neither a billing start nor a billed-through date has never been
            // billed, so billing starts from its last billing date.
            if (oBillingContract.BaseBillingStartDate == Basic.DateNull && oContract.BaseBilledThruDate == Basic.DateNull)
            {
                oBillingContract.BaseBillingStartDate = oBillingContract.NonAdjustedBaseLastBillingDate;
            }
            // Bill-for-services amount: only a negative unearned balance counts, taken as its
            // absolute value, and a positive balance counts as zero. Example: an unearned balance
            // of -250 with rebill type 2 gives a base of 250 and the discount balance made
            // positive. Any other rebill type gives the minimum billing plus 250.
            if (oBillingContract.BillForServices)
            {
                curContractUnearned = oBillingContract.UnearnedBalance;
                if (curContractUnearned < 0)
                {
                    curContractUnearned = Math.Abs(curContractUnearned);
                }
                else
                {
                    curContractUnearned = 0;
                }
                if (oContract.BSARebillType == 2 && curContractUnearned != 0)
                {
                    oBillingContract.BaseAmount = curContractUnearned;
                    oBillingContract.DiscAmount = Math.Abs(oContract.BSABillingDiscountBalance);
                }
                else
                {
                    oBillingContract.BaseAmount = oBillingContract.MinimumBilling + curContractUnearned;
                    oBillingContract.DiscAmount = oContract.BSABillingDiscount;
                }
                oBillingContract.BaseAmount = Numeric.RoundCurrency(oBillingContract.BaseAmount);
                oBillingContract.DiscAmount = Numeric.RoundCurrency(oBillingContract.DiscAmount);
                // Only a nonzero rounded bill-for-services amount turns on unearned revenue
                // calculation.
                if (oBillingContract.BaseAmount != 0)
                {
                    bCalcUnearnedRevenue = true;
                }
            }
            else
            {
                oBillingContract.NonAdjustedOverageLastBillingDate = oContract.OverageLastBillingDate.Date;
                oBillingContract.NonAdjustedOverageNextBillingDate = oContract.OverageNextBillingDate.Date;
                if (oContract.OverageBillingCycle != null)
                {
                    oBillingContract.OverageBillingCycle = (CoSCBillingCycle)oContract.OverageBillingCycle.Clone();
                    oBillingContract.OverageCycleMonths = oContract.OverageBillingCycle.NumberOfMonths();
                    oBillingContract.OverageCycleDays = oContract.OverageBillingCycle.Days;
                }
                // The overage cycle ID is copied only when the cycle's months, years and days add
                // up to more than zero, so a zero-length overage cycle leaves the ID null.
                if (oContract.OverageBillingCycleID != Basic.IDNull && oContract.OverageBillingCycle.Months + oContract.OverageBillingCycle.Years + oContract.OverageBillingCycle.Days > 0)
                {
                    oBillingContract.OverageBillingCycleID = oContract.OverageBillingCycleID;
                }
                // Accrual mode copies the accrual cycle and dates here. As with billing, a
                // never-accrued contract starts accruing from its last accrual date.
                if (iMode == 2)
                {
                    if (oContract.BaseAccrualCycle != null)
                    {
                        oBillingContract.BaseAccrualCycle = (CoSCBillingCycle)oContract.BaseAccrualCycle.Clone();
                        oBillingContract.AccrualCycleMonths = oContract.BaseAccrualCycle.NumberOfMonths();
                        oBillingContract.AccrualCycleDays = oContract.BaseAccrualCycle.Days;
                    }
                    oBillingContract.NonAdjustedBaseLastAccrualDate = oContract.BaseLastAccrualDate.Date;
                    oBillingContract.NonAdjustedBaseNextAccrualDate = oContract.BaseNextAccrualDate.Date;
                    oBillingContract.BaseAccrualCycleID = oContract.BaseAccrualCycleID;
                    oBillingContract.BaseAccrualStartDate = oContract.BaseAccrualStartDate.Date;
                    oBillingContract.BaseAccruedThruDate = oContract.BaseAccruedThruDateEx.Date;
                    if (oBillingContract.BaseAccrualStartDate == Basic.DateNull && oContract.BaseAccruedThruDate == Basic.DateNull)
                    {
                        oBillingContract.BaseAccrualStartDate = oBillingContract.NonAdjustedBaseLastAccrualDate;
                    }
                }
                oBillingContract.OverageBillingStartDate = oContract.OverageBillingStartDate.Date;
                oBillingContract.OverageBilledThruDate = oContract.OverageBilledThruDateEx.Date;
                // Same never-billed rule as for the base, applied to overage: start from the last
                // overage billing date.
                if (oBillingContract.OverageBillingStartDate == Basic.DateNull && oContract.OverageBilledThruDate == Basic.DateNull)
                {
                    oBillingContract.OverageBillingStartDate = oBillingContract.NonAdjustedOverageLastBillingDate;
                }
                oBillingContract.BasePreBillingNoDays = oContract.BasePreBillingNoDays;
                oBillingContract.BasePreBillingNoMonths = oContract.BasePreBillingNoMonths;
                oBillingContract.LeaseID = oContract.LeaseID;
                oBillingContract.ExtendedTypeID = oContract.ExtendedTypeID;
                // Extended type 5 forces the sum-individual-amounts flag on. If the contract has a
                // lease and a last billing date, the next step replaces the flag with the lease's
                // own setting.
                if (oBillingContract.ExtendedTypeID == 5)
                {
                    oBillingContract.LeaseSumIndividualAmounts = true;
                }
                if (oContract.ContractLease != null && oBillingContract.NonAdjustedBaseLastBillingDate != Basic.DateNull)
                {
                    oBillingContract.LeaseSumIndividualAmounts = oContract.ContractLease.SumIndividualAmounts;
                    oBillingContract.LeaseUseIndividualTaxCodes = oContract.ContractLease.UseIndividualTaxcodes;
                }
                // The lease amount and the misc-charge settings are copied only when
                // ProrateBillNowBase is not set on the billing contract.
                if (!oBillingContract.ProrateBillNowBase)
                {
                    if (oContract.ContractLease != null)
                    {
                        // The lease payment and tax flag are copied only for extended types 3 and
                        // 4, and only once a last base billing date exists.
                        if (oContract.ExtendedTypeID == 3 || oContract.ExtendedTypeID == 4)
                        {
                            if (oBillingContract.NonAdjustedBaseLastBillingDate != Basic.DateNull)
                            {
                                oBillingContract.NonAdjustedLeaseAmount = oContract.ContractLease.PaymentAmount;
                                oBillingContract.LeaseTaxFlagID = oContract.ContractLease.TaxFlagID;
                                oBillingContract.LeaseTaxFlag = oContract.ContractLease.TaxFlag;
                            }
                        }
                    }
                    oBillingContract.ContractAdjCodeID = oContract.ContractAdjCodeID;
                    oBillingContract.MiscChargeDeptID = oContract.MiscChargeDeptID;
                    oBillingContract.MiscChargeGLID = oContract.MiscChargeGLID;
                    oBillingContract.MiscChargeTaxFlagID = oContract.MiscChargeTaxFlagID;
                    oBillingContract.MiscChargeTaxFlag = oContract.MiscChargeTaxFlag;
                }
            }
            // The earliest prorate dates and the unearned flag come from the single requested
            // detail if one is given, otherwise from every detail of the contract.
            if (oContractDetailOnly != null)
            {
                System.DateTime dtEarliestUnBilledProrateDateDetail = Basic.DateNull;
                System.DateTime dtEarliestUnAccruedProrateDateDetail = Basic.DateNull;
                // For the single-detail case in accrual mode, a null date is passed instead of the
                // detail's billed-through date.
                dtEarliestUnBilledProrateDateDetail = oContractDetailOnly.GetEarliestUnBilledProrateDate(oBillingContract.BaseBilledThruDate, iMode == 2 ? Basic.DateNull : oContractDetailOnly.BaseBilledThruDateEx);
                dtEarliestUnAccruedProrateDateDetail = oContractDetailOnly.GetEarliestUnAccruedProrateDate(oBillingContract.BaseAccruedThruDate, oContractDetailOnly.BaseAccruedThruDateEx);
                // Keeps the earlier of the running date and this detail's date, ignoring a null
                // detail date. When the running date is still null, the detail date is compared
                // with itself and taken. Example: running day 20 and detail day 15 gives day 15.
                if (dtEarliestUnBilledProrateDateDetail != Basic.DateNull && dtEarliestUnBilledProrateDateDetail <= Basic.DateCoalesce(dtContractIssueCreditDate, dtEarliestUnBilledProrateDateDetail))
                {
                    dtContractIssueCreditDate = dtEarliestUnBilledProrateDateDetail;
                }
                if (dtEarliestUnAccruedProrateDateDetail != Basic.DateNull && dtEarliestUnAccruedProrateDateDetail <= Basic.DateCoalesce(dtContractIssueCreditAccrualDate, dtEarliestUnAccruedProrateDateDetail))
                {
                    dtContractIssueCreditAccrualDate = dtEarliestUnAccruedProrateDateDetail;
                }
                if (oContractDetailOnly.UnearnedBalance != 0 || oContractDetailOnly.UnearnedLeaseBalance != 0 || oContractDetailOnly.UnearnedInterestBalance != 0 || oContractDetailOnly.UnearnedLeasePostTermBalance != 0)
                {
                    oBillingContract.UnearnedBalanceExists = true;
                }
            }
            else
            {
                for (int iDet = 0; iDet < oContract.Details.Count; iDet++)
                {
                    var oContractDetail = oContract.Details[iDet];
                    System.DateTime dtEarliestUnBilledProrateDateDetail = Basic.DateNull;
                    System.DateTime dtEarliestUnAccruedProrateDateDetail = Basic.DateNull;
                    // In accrual mode the earlier of the detail's accrued-through and
                    // billed-through dates is passed; billing mode always passes the
                    // billed-through date.
                    dtEarliestUnBilledProrateDateDetail = oContractDetail.GetEarliestUnBilledProrateDate(oBillingContract.BaseBilledThruDate, iMode == 2 && oContractDetail.BaseAccruedThruDateEx < oContractDetail.BaseBilledThruDateEx ? oContractDetail.BaseAccruedThruDateEx : oContractDetail.BaseBilledThruDateEx);
                    dtEarliestUnAccruedProrateDateDetail = oContractDetail.GetEarliestUnAccruedProrateDate(oBillingContract.BaseAccruedThruDate, oContractDetail.BaseAccruedThruDateEx);
                    if (dtEarliestUnBilledProrateDateDetail != Basic.DateNull && dtEarliestUnBilledProrateDateDetail <= Basic.DateCoalesce(dtContractIssueCreditDate, dtEarliestUnBilledProrateDateDetail))
                    {
                        dtContractIssueCreditDate = dtEarliestUnBilledProrateDateDetail;
                    }
                    if (dtEarliestUnAccruedProrateDateDetail != Basic.DateNull && dtEarliestUnAccruedProrateDateDetail <= Basic.DateCoalesce(dtContractIssueCreditAccrualDate, dtEarliestUnAccruedProrateDateDetail))
                    {
                        dtContractIssueCreditAccrualDate = dtEarliestUnAccruedProrateDateDetail;
                    }
                    if (oContractDetail.UnearnedBalance != 0 || oContractDetail.UnearnedLeaseBalance != 0 || oContractDetail.UnearnedInterestBalance != 0 || oContractDetail.UnearnedLeasePostTermBalance != 0)
                    {
                        oBillingContract.UnearnedBalanceExists = true;
                    }
                    oContractDetail = null;
                }
            }
            // Credit Memo Project 02/2011
            oBillingContract.EarliestUnBilledProrateDate = dtContractIssueCreditDate;
            // These two dates are the final earliest credit or prorate dates. Each is the contract
            // expiry seeded above or an earlier detail date, or null.
            oBillingContract.EarliestUnAccruedProrateDate = dtContractIssueCreditAccrualDate;
            var oBaseCycles = new CoCollection<CoSCBillingCycleCharge>();
            var oOverageCycles = new CoCollection<CoSCBillingCycleCharge>();
            var oAccrualCycles = new CoCollection<CoSCBillingCycleCharge>();
            bool bExpCopiesOnly;
            System.DateTime dtEarliestCycleBillFromDate = Basic.DateNull;
            System.DateTime dtEarliestCycleBillToDate = Basic.DateNull;
            bExpCopiesOnly = false;
            // Fills the base, overage and accrual cycle lists by reference in preview mode. This
            // must run before any equipment is built, because each equipment receives the base
            // cycle list.
            SC_BillOrAccrueContract_PopulateCycles(oBillingContract, dtBillingDate, iMode, bFirstCycleOnly, ref oBaseCycles, ref oOverageCycles, ref oAccrualCycles, bPreviewMode: true, dOuterMinCutoffDate: ref dtEarliestCycleBillFromDate, dOuterMaxCutoffDate: ref dtEarliestCycleBillToDate);
            // True whenever at least one overage cycle was produced.
            bExpCopiesOnly = oOverageCycles.Count > 0;
            // The base amount is cleared before the billing contract is populated; the
            // bill-for-services amount has already been captured in bCalcUnearnedRevenue.
            oBillingContract.BaseAmount = 0;
            PreviewCalcBillingOrAccualForContract_PopulateBillingContract(oContract, oBillingContract, dtBillingDate, iMode);
            if (oContractDetailOnly != null)
            {
                var oEq = PreviewCalcBillingOrAccualForContract_PopulateBillingEquipment(oContract, oBillingContract, dtBillingDate, iMode, oContractDetailOnly, oBaseCycles);
                // The index is taken from Count before Add, so it equals the new equipment's
                // position in the list. Example: with 3 equipments already present it gets index
                // 3.
                oContractDetailOnly.BillingEquipmentIndex = oBillingContract.Equipments.Count;
                oBillingContract.Equipments.Add(oEq);
                oEq = null;
            }
            else if (oContractMeterGroupOnly == null)
            {
                for (int iDet = 0; iDet < oContract.Details.Count; iDet++)
                {
                    var oContractDetail = oContract.Details[iDet];
                    // Every detail is reset to an invalid index first, so a detail left out of
                    // this run carries no index from an earlier run.
                    oContractDetail.BillingEquipmentIndex = Utils.Consts.INDEX_INVALID;
                    var bIncludeEquipment = false;
                    // In billing mode, a detail is included when any of these holds: it ends after
                    // the last billing date; the contract issues credit and the detail runs to
                    // expiry; it was billed past its bill end; or it started before the last
                    // billing but was never billed. Accrual mode applies the same tests with
                    // accrual dates, and also includes any detail that still has an unearned
                    // balance.
                    if (oContract.BaseBillingIsSetup && iMode == 1)
                    {
                        // add it to the billings equipment if its billing
                        if (oContractDetail.EndDateEx(oContract.ExpDateEx) > oContract.BaseLastBillingDate)
                        {
                            bIncludeEquipment = true;
                        }
                        else if (oContract.IssueCredit && oContractDetail.EndDateEx(oContract.ExpDateEx) >= oContract.ExpDate)
                        {
                            bIncludeEquipment = true;
                        }
                        else if (oContractDetail.BillEndDateEx(oContract.ExpDateEx) < oContractDetail.BaseBilledThruDate)
                        {
                            bIncludeEquipment = true;
                        }
                        else if (oContractDetail.BillStartDateEx(oContract.StartDate) < oContract.BaseLastBillingDate && oContractDetail.BaseBilledThruDateEx == Basic.DateNull)
                        {  //10/2010, Fix for billing equipment contract details that have not be billed AND received new DateIn after last billing date
                            bIncludeEquipment = true;
                        }
                    }
                    else if (oContract.BaseAccrualsAreSetup && iMode == 2)
                    {
                        // add it to the billings equipment if its billing
                        if (oContractDetail.EndDateEx(oContract.ExpDateEx) > oContract.BaseLastAccrualDate)
                        {
                            bIncludeEquipment = true;
                        }
                        else if (oContract.IssueCredit && oContractDetail.EndDateEx(oContract.ExpDateEx) >= oContract.ExpDate)
                        {
                            bIncludeEquipment = true;
                        }
                        else if (oContractDetail.BillEndDateEx(oContract.ExpDateEx) < oContractDetail.BaseBilledThruDate)
                        {
                            bIncludeEquipment = true;
                        }
                        else if (oContractDetail.BillStartDateEx(oContract.StartDate) < oContract.BaseLastAccrualDate && oContractDetail.BaseAccruedThruDateEx == Basic.DateNull)
                        {  //10/2010, Fix for billing equipment contract details that have not be billed AND received new DateIn after last billing date
                            bIncludeEquipment = true;
                        }
                        else if (oContractDetail.UnearnedBalance != 0 || oContractDetail.UnearnedLeaseBalance != 0 || oContractDetail.UnearnedInterestBalance != 0 || oContractDetail.UnearnedLeasePostTermBalance != 0)
                        { // We need to accrue for any equipment on the last accrual if unearned balances
                            bIncludeEquipment = true;
                        }
                    }
                    //03/2011 Credit Memo Project, always put a piece of equipment in the billing if its on overage and if we are billing
                    // Previously (originally), overage pieces were picked up above under Contract.ExpDate > Contract.BaseBillingThruDate in
                    // that they were billed to prevent us missing a huge, overdue overage charge but if they were returned before the expdate
                    // they they we not picked up.  With proration, we need to bill off the overage dailys for unreturned equipment 
                    if (!bIncludeEquipment && oContractDetail.EndDateEx(oContract.ExpDateEx) > oContract.OverageLastBillingDate && oContract.OverageBillingIsSetup && iMode == 1)
                    {
                        bIncludeEquipment = true;
                    }
                    if (bIncludeEquipment)
                    {
                        // add it to the billings equipment
                        var oEq = PreviewCalcBillingOrAccualForContract_PopulateBillingEquipment(oContract, oBillingContract, dtBillingDate, iMode, oContractDetail, oBaseCycles);
                        oContractDetail.BillingEquipmentIndex = oBillingContract.Equipments.Count;
                        oBillingContract.Equipments.Add(oEq);
                        oEq = null;
                    }
                    oContractDetail = null;
                }
            }
            else
            {
                // Each meter in the chosen group is tested through its contract detail, using the
                // same billing tests as above. In accrual mode there is no unearned-balance test
                // on this path.
                for (int iMG = 0; iMG < oContractMeterGroupOnly.Meters.Count; iMG++)
                {
                    var oContractDetail = oContractMeterGroupOnly.Meters[iMG].ContractDetail;
                    oContractDetail.BillingEquipmentIndex = Utils.Consts.INDEX_INVALID;
                    var bIncludeEquipment = false;
                    if (oContract.BaseBillingIsSetup && iMode == 1)
                    {
                        // add it to the billings equipment if its billing
                        if (oContractDetail.EndDateEx(oContract.ExpDateEx) > oContract.BaseLastBillingDate)
                        {
                            bIncludeEquipment = true;
                        }
                        else if (oContract.IssueCredit && oContractDetail.EndDateEx(oContract.ExpDateEx) >= oContract.ExpDate)
                        {
                            bIncludeEquipment = true;
                        }
                        else if (oContractDetail.BillEndDateEx(oContract.ExpDateEx) < oContractDetail.BaseBilledThruDate)
                        {
                            bIncludeEquipment = true;
                        }
                        else if (oContractDetail.BillStartDateEx(oContract.StartDate) < oContract.BaseLastBillingDate && oContractDetail.BaseBilledThruDateEx == Basic.DateNull)
                        {  //10/2010, Fix for billing equipment contract details that have not be billed AND received new DateIn after last billing date
                            bIncludeEquipment = true;
                        }
                    }
                    else if (oContract.BaseAccrualsAreSetup && iMode == 2)
                    {
                        // add it to the billings equipment if its billing
                        if (oContractDetail.EndDateEx(oContract.ExpDateEx) > oContract.BaseLastAccrualDate)
                        {
                            bIncludeEquipment = true;
                        }
                        else if (oContract.IssueCredit && oContractDetail.EndDateEx(oContract.ExpDateEx) >= oContract.ExpDate)
                        {
                            bIncludeEquipment = true;
                        }
                        else if (oContractDetail.BillEndDateEx(oContract.ExpDateEx) < oContractDetail.BaseBilledThruDate)
                        {
                            bIncludeEquipment = true;
                        }
                        else if (oContractDetail.BillStartDateEx(oContract.StartDate) < oContract.BaseLastAccrualDate && oContractDetail.BaseAccruedThruDateEx == Basic.DateNull)
                        {  //10/2010, Fix for billing equipment contract details that have not be billed AND received new DateIn after last billing date
                            bIncludeEquipment = true;
                        }
                    }
                    //03/2011 Credit Memo Project, always put a piece of equipment in the billing if its on overage and if we are billing
                    // Previously (originally), overage pieces were picked up above under Contract.ExpDate > Contract.BaseBillingThruDate in
                    // that they were billed to prevent us missing a huge, overdue overage charge but if they were returned before the expdate
                    // they they we not picked up.  With proration, we need to bill off the overage dailys for unreturned equipment 
                    if (!bIncludeEquipment && oContractDetail.EndDateEx(oContract.ExpDateEx) > oContract.OverageLastBillingDate && oContract.OverageBillingIsSetup && iMode == 1)
                    {
                        bIncludeEquipment = true;
                    }
                    if (bIncludeEquipment)
                    {
                        // add it to the billings equipment
                        var oEq = PreviewCalcBillingOrAccualForContract_PopulateBillingEquipment(oContract, oBillingContract, dtBillingDate, iMode, oContractDetail, oBaseCycles);
                        oContractDetail.BillingEquipmentIndex = oBillingContract.Equipments.Count;
                        oBillingContract.Equipments.Add(oEq);
                        oEq = null;
                    }
                    oContractDetail = null;
                }
            }
            // Only the requested meter group is added when one is given. All meter groups are
            // added only when no single detail was requested.
            if (oContractMeterGroupOnly != null)
            {
                var oMG = PreviewCalcBillingOrAccualForContract_PopulateBillingMeterGroup(oContract, oBillingContract, dtBillingDate, iMode, oContractMeterGroupOnly);
                oBillingContract.MeterGroups.Add(oMG);
                oMG = null;
            }
            else if (oContractDetailOnly == null)
            {
                for (int iMG = 0; iMG < oContract.ContractMeterGroups.Count; iMG++)
                {
                    var oMG = PreviewCalcBillingOrAccualForContract_PopulateBillingMeterGroup(oContract, oBillingContract, dtBillingDate, iMode, oContract.ContractMeterGroups[iMG]);
                    oBillingContract.MeterGroups.Add(oMG);
                    oMG = null;
                }
            }
            //Populate the rate schedules if the flag for indy rates is set
            if (CoDBUtilities.ClientRegistry.EnableItemContractRates_AutoUpdateWhenBilling && oBillingContract.SumIndividualBaseRates)
            {
                //Only insert the rate schedule dates if its not a 0 cycle contract
                if (oBillingContract.BaseCycleMonths != 0 || oBillingContract.BaseCycleDays != 0)
                {
                    oBillingContract.InsertItemContractRates_AutoUpdateWhenBilling_RateScheduleDetails(dtBillingDate);
                }
            }
            // Phase 1 calculates from the cycle lists and flags set above, and phase 2 runs after
            // it, both in preview mode. The accrual calculation follows in mode 2 only and also
            // uses the accrual cycle list.
            SC_CalcBillingForContract_Phase1(oBillingContract, dtBillingDate, iMode, oBaseCycles, bCycleBased, bCalcUnearnedRevenue, oOverageCycles, bPeriodBased, bExpCopiesOnly, bPreviewMode: true);
            SC_CalcBillingForContract_Phase2(oBillingContract, bPreviewMode: true);
            if (iMode == 2)
            {
                SC_CalcAccrualForContract(oBillingContract, dtBillingDate, oAccrualCycles, oBaseCycles, bCycleBased, bCalcUnearnedRevenue, oOverageCycles, bPreviewMode: true);
            }
            return oBillingContract;
        }



        /// <summary>
        /// Billing entry point: passes mode 1 and returns the result of BillOrAccrueContract.
        /// </summary>
        public static CoSCBillingContract SC_BillContract(Results rs, System.DateTime dtBillingDate)
        {
            // Note: this method is only used for EM, CSC, Swap or Reconfiguration and Service Contracts;
            // not for lease, CSC type 2, project billing or other new ExtendedType contracts
            //
            return BillOrAccrueContract(rs, dtBillingDate, 1);
        }

        /// <summary>
        /// Accrual entry point: the same call with mode 2.
        /// </summary>
        public static CoSCBillingContract SC_AccrueContract(Results rs, System.DateTime dtBillingDate)
        {
            return BillOrAccrueContract(rs, dtBillingDate, 2);
        }
    }
}
