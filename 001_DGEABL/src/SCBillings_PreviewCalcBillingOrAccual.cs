/*
 * Builds the billing-equipment record for one contract detail when a billing or accrual is
 * previewed. It copies identifiers, location, tax, distribution, dates and prorate amounts from
 * the detail, using the billing contract's values where the detail leaves a field null, and throws
 * an InformationalException if the equipment dates fall outside the contract. For a saved contract
 * whose equipment has a billed-through date, iMode selects a cutoff date, and cycle charges near
 * that date are loaded from the accrual and billing tables into BaseRateSchedules. A partial-cycle
 * schedule is then added, and in backfillforward mode the amounts billed ahead of the last accrual
 * are recorded as true-up data. After that it appends the detail's current rate schedules, calls
 * the equipment-level rate and amortization steps, copies the miscellaneous charges and returns
 * the record.
 */
using System;
using DG.Exceptions;
using DG.Resources;
using DG.DB;
using DG.Utils;
using Strings = DG.Resources.Strings;
using Z_Basic = DG.DB.Utils.Basic;

namespace DG.EA.BL
{
    internal partial class SCBillings
    {
        /// <summary>
        /// iMode is compared only against enumAccrualAmountForBilledEndDate values. It decides
        /// which cutoff date is chosen, whether accrual history and true-up totals are loaded, and
        /// it is passed on to the amortization step. dtBillingDate and oBaseCycles are used only by
        /// the equipment-level calls near the end. oContractDetail must not be null, and its
        /// Equipment is read for the warranty date whatever EquipmentID holds. The method throws
        /// before any history is loaded if the equipment dates fall outside the contract.
        /// </summary>
        private static CoSCBillingEquipment PreviewCalcBillingOrAccualForContract_PopulateBillingEquipment(CoSCContract oContract, CoSCBillingContract oBillingContract, DateTime dtBillingDate, int iMode, CoSCContractDetail oContractDetail, CoCollection<CoSCBillingCycleCharge> oBaseCycles)
        {
            CoSCBillingEquipment oBillingEquipment = new CoSCBillingEquipment();

            // This assigns the contract to the caller's detail object, so the change lasts after
            // this method returns, not only on the returned equipment.
            oContractDetail.ParentContract = oContract;
            oBillingEquipment.EquipmentID = oContractDetail.EquipmentID;

            // A detail with an equipment ID takes its item from the linked equipment record. A
            // detail without one uses its own ItemID.
            if (oBillingEquipment.EquipmentID != Z_Basic.IDNull)
            {
                oBillingEquipment.ItemID = oContractDetail.Equipment.ItemID;
            }
            else
            {
                oBillingEquipment.ItemID = oContractDetail.ItemID;
            }

            oBillingEquipment.EquipmentItemNumberForGUI = oContractDetail.EquipmentItemNumberForGUI;
            oBillingEquipment.SCContractDetailID = oContractDetail.ContractDetailID;
            oBillingEquipment.ContractDetailTypeID = oContractDetail.ContractDetailTypeID;
            oBillingEquipment.ParentSCContractDetailID = oContractDetail.ParentContractDetailID;
            oBillingEquipment.BaseDistCodeID = oContractDetail.BaseDistributionCodeID;
            oBillingEquipment.LocationID = oContractDetail.LocationID;
            oBillingEquipment.Address = oContractDetail.Address;
            oBillingEquipment.City = oContractDetail.City;
            oBillingEquipment.State = oContractDetail.State;
            oBillingEquipment.Zip = oContractDetail.Zip;
            oBillingEquipment.Country = oContractDetail.Country;

            // The detail's tax code is kept only when the billing contract turns on either
            // individual tax code flag. Otherwise TaxCodeID is set to IDNull, and any code on the
            // detail is ignored.
            if (oBillingContract.UseIndividualTaxCodes || oBillingContract.LeaseUseIndividualTaxCodes)
            {
                oBillingEquipment.TaxCodeID = oContractDetail.TaxCodeID;
            }
            else
            {
                oBillingEquipment.TaxCodeID = Z_Basic.IDNull;
            }

            // The exempt code and the taxable flag always come from the same source: both from the
            // detail when it overrides taxability, otherwise both from the billing contract. They
            // are never mixed.
            if (oContractDetail.OverrideTaxable)
            {
                oBillingEquipment.TaxExemptCodeID = oContractDetail.TaxExemptCodeID;
                oBillingEquipment.Taxable = oContractDetail.Taxable;
            }
            else
            {
                oBillingEquipment.TaxExemptCodeID = oBillingContract.TaxExemptCodeID;
                oBillingEquipment.Taxable = oBillingContract.Taxable;
            }


            oBillingEquipment.BaseDistCodeID = oContractDetail.BaseDistributionCodeID;

            // When the detail has no distribution code, the billing contract's code is used. For
            // example, a detail with IDNull and a contract code of 7 gives the equipment code 7.
            if (oBillingEquipment.BaseDistCodeID == Z_Basic.IDNull)
            {
                oBillingEquipment.BaseDistCodeID = oBillingContract.BaseDistCodeID;
            }

            oBillingEquipment.Quantity = oContractDetail.Quantity;
            oBillingEquipment.UnitBaseAmount = (currency)oContractDetail.UnitBaseRate;

            // The rounded value is used again further down as the RateIncreaseValue of the
            // partial-cycle schedule.
            oBillingEquipment.CurNonAdjustedBaseAmount = Numeric.RoundCurrency(oContractDetail.BaseRate); // Round #104853, 2020-10-28

            // This gets clobbered if we're in Reverse Accrual mode, set it to the same value always to be safe
            oBillingEquipment.UnearnedBalance = oContractDetail.UnearnedBalance;
            oBillingEquipment.TempUnearnedBalance = oContractDetail.UnearnedBalance;

            // IssueCredit then need to set end dates to contract expiration date
            oBillingEquipment.SetStartAndEndDates(oBillingContract, oContractDetail.StartDate, oContractDetail.BillStartDate, oContractDetail.EndDate, oContractDetail.BillEndDate);

            // With IssueCredit on, an equipment billed to or past the contract expiration has both
            // end dates clamped to the expiration date, and the dates are recomputed from the
            // clamped values. For example, an expiration of 30 June and a bill end of 31 July give
            // end dates of 30 June.
            if (oBillingContract.IssueCredit && oBillingEquipment.BillEndDateEx >= oBillingContract.ExpDateEx)
            {
                oBillingEquipment.EndDate = oBillingContract.ExpDateEx;
                oBillingEquipment.BillEndDate = oBillingContract.ExpDateEx;
                oBillingEquipment.ProrateEndAutoCalc = true;
                oBillingEquipment.SetStartAndEndDates(oBillingContract, oContractDetail.StartDate, oContractDetail.BillStartDate, oBillingEquipment.EndDate, oBillingEquipment.BillEndDate);
            }

            // These checks run after the clamp above, so they see the clamped end dates. Either
            // failure stops the whole preview with a message that names the equipment number.
            if (oBillingContract.StartDateEx > oBillingEquipment.StartDateEx)
            {
                throw new InformationalException(Resources.Strings.MessageStringGet(ME_NAME, "EquipmentEquipmentnumberHasAStartDateBeforeTheStartDateOfTheContract", oBillingEquipment.EquipmentItemNumberForGUI));
            }

            if (oBillingContract.ExpDateEx < oBillingEquipment.EndDateEx)
            {
                throw new InformationalException(Resources.Strings.MessageStringGet(ME_NAME, "EquipmentEquipmentnumberHasAEndDateAfterTheExpirationDateOfTheContract", oBillingEquipment.EquipmentItemNumberForGUI));
            }

            oBillingEquipment.ProrateStartAutoCalc = oContractDetail.ProrateStartAutoCalc;
            oBillingEquipment.ProrateEndAutoCalc = oContractDetail.ProrateEndAutoCalc;
            oBillingEquipment.NextBaseScheduleDetailID = oContractDetail.NextBaseScheduleDetailID;
            oBillingEquipment.NextBaseMethod = -1;

            // Start by checking the lease schedules, if they exist - we'll not mess with the BaseAmount at this point
            if (oContractDetail.UseContractLease && oContract.LeaseID != Z_Basic.IDNull)
            {
                if (oContract.ExtendedTypeID == (int)CoSCContract.enumExtendedType.enPostSale || oContract.ExtendedTypeID == (int)CoSCContract.enumExtendedType.enPreSalePostSale)
                {
                    // Populate lease detail
                    CoSCContractLeaseDetail oLeaseDetail = oContractDetail.GetLeaseDetail();

                    if (oLeaseDetail != null)
                    {
                        oBillingEquipment.NonAdjustedLeaseAmount = oLeaseDetail.PaymentAmount;
                        oLeaseDetail = null;
                    }
                }
            }

            oBillingEquipment.SCContractDetailInstance = oContractDetail.DetailInstance;

            // A prorate amount is copied, rounded, only when its matching bill date is set.
            // Otherwise the equipment keeps its default prorate amount.
            if (oBillingEquipment.BillStartDate != Z_Basic.DateNull)
            {
                oBillingEquipment.ProrateStartAmount = Numeric.RoundCurrency(oContractDetail.ProrateStartAmount);
            }

            if (oBillingEquipment.BillEndDate != Z_Basic.DateNull)
            {
                oBillingEquipment.ProrateEndAmount = Numeric.RoundCurrency(oContractDetail.ProrateEndAmount);
            }

            // Each billed-through and accrued-through date also gets a Temp copy that starts with
            // the same value as the date it copies.
            oBillingEquipment.BaseBilledThruDate = oContractDetail.BaseBilledThruDateEx;
            oBillingEquipment.TempBaseBilledThruDate = oBillingEquipment.BaseBilledThruDate;
            oBillingEquipment.BaseAccruedThruDate = oContractDetail.BaseAccruedThruDateEx;
            oBillingEquipment.TempBaseAccruedThruDate = oBillingEquipment.BaseAccruedThruDate;
            oBillingEquipment.OverageBilledThruDate = oContractDetail.OverageBilledThruDateEx;
            oBillingEquipment.EquipmentWarrantyDate = oContractDetail.Equipment.WarrantyDate;

            // Both the bill code and the service hour code use the detail's value when it is set,
            // and the billing contract's value otherwise.
            if (oContractDetail.BillCodeID != Z_Basic.IDNull)
            {
                oBillingEquipment.BillCodeID = oContractDetail.BillCodeID;
            }
            else
            {
                oBillingEquipment.BillCodeID = oBillingContract.BillCodeID;
            }

            if (oContractDetail.ServiceHourCodeID != Z_Basic.IDNull)
            {
                oBillingEquipment.ServiceHourCodeID = oContractDetail.ServiceHourCodeID;
            }
            else
            {
                oBillingEquipment.ServiceHourCodeID = oBillingContract.ServiceHourCodeID;
            }

            // Every record built here is marked as base billing, whatever the detail type.
            oBillingEquipment.BaseBillingTypeID = CoSCBillingEquipment.enumBaseBillingType.enBaseBillingBase;

            oBillingEquipment.NextContractRateScheduleIndexToCheck = 0;
            oBillingEquipment.NextEquipmentRateScheduleIndexToCheck = 0;
            oBillingEquipment.CombineWithParentBaseAmount = oContractDetail.CombineWithParentBaseAmount;

            // Only subleases carry lease terms, financed and payment amounts, the interest rate
            // and principal, and the unearned lease, interest and post-term balances. Each balance
            // also gets a Temp copy with the same starting value.
            if (oBillingEquipment.ContractDetailTypeID == CoSCContract.enumDetailType.enSublease)
            {
                oBillingEquipment.SubLeaseNumberMajor = oContractDetail.SubLeaseNumberMajor;
                oBillingEquipment.SubLeaseNumberMinor = oContractDetail.SubLeaseNumberMinor;
                oBillingEquipment.LeasePaymentStartDate = oContractDetail.LeasePaymentStartDate;
                oBillingEquipment.LeasePaymentEndDate = oContractDetail.LeasePaymentEndDate;
                oBillingEquipment.LeaseFinancedAmount = (currency)oContractDetail.LeaseAmountFinanced;
                oBillingEquipment.LeasePaymentAmount = (currency)oContractDetail.LeasePaymentAmount;
                oBillingEquipment.LeaseInterestRate = oContractDetail.LeaseInterestRate;
                oBillingEquipment.PrincipalBalance = (currency)oContractDetail.LeasePrincipalBalance;
                oBillingEquipment.LeaseTerm = oContractDetail.LeaseMonthlyTerms;
                oBillingEquipment.NonAdjustedLeaseAmount = oContractDetail.LeaseRate;
                oBillingEquipment.UnearnedLeaseBalance = oContractDetail.UnearnedLeaseBalance;
                oBillingEquipment.TempUnearnedLeaseBalance = oContractDetail.UnearnedLeaseBalance;
                oBillingEquipment.UnearnedInterestBalance = oContractDetail.UnearnedInterestBalance;
                oBillingEquipment.TempUnearnedInterestBalance = oContractDetail.UnearnedInterestBalance;
                oBillingEquipment.UnearnedLeasePostTermBalance = oContractDetail.UnearnedLeasePostTermBalance;
                oBillingEquipment.TempUnearnedLeasePostTermBalance = oContractDetail.UnearnedLeasePostTermBalance;
            }

            // The cutoff stays DateNull unless the contract is saved, the equipment has a
            // billed-through date, and iMode is one of the two modes handled below. DateNull skips
            // all history loading. In jumptoflatcontraintcharges mode a DateNull
            // EarliestUnBilledProrateDate also leaves it DateNull.
            DateTime dtNonadjustedLastBillingDate = Z_Basic.DateNull;

            if (oContract.ContractID != Z_Basic.IDNull)
            {
                if (oBillingEquipment.BaseBilledThruDate != Z_Basic.DateNull)
                {
                    if (iMode == (int)enumAccrualAmountForBilledEndDate.jumptoflatcontraintcharges)
                    {
                        if (oBillingEquipment.BillEndDate != Z_Basic.DateNull)
                        {
                            // when we know there's billed end dates then we should use billingcontract.EarliestUnBilledProrateDate
                            dtNonadjustedLastBillingDate = oBillingContract.EarliestUnBilledProrateDate;
                        }
                    }//get nonadjusted last billing date for accrual contract billing end dates and for reversals
                    else if (iMode == (int)enumAccrualAmountForBilledEndDate.backfillforward)
                    {
                        // The earlier of the earliest unbilled prorate date and the last accrual
                        // date is taken, ignoring a DateNull prorate date. For example, a prorate
                        // date of 15 Feb and a last accrual of 1 Mar give 15 Feb. A DateNull
                        // prorate date gives 1 Mar.
                        if (oBillingEquipment.BillEndDate != Z_Basic.DateNull || oBillingContract.NonAdjustedBaseLastAccrualDate < oBillingContract.NonAdjustedBaseLastBillingDate)
                        {
                            // this ensures we grab the oldest cutoff date between last billing and last accrual date or billed prorate start (reversal)
                            dtNonadjustedLastBillingDate = (oBillingContract.EarliestUnBilledProrateDate < oBillingContract.NonAdjustedBaseLastAccrualDate && oBillingContract.EarliestUnBilledProrateDate != Z_Basic.DateNull) ? oBillingContract.EarliestUnBilledProrateDate : oBillingContract.NonAdjustedBaseLastAccrualDate;
                        }
                    }
                }
            }

            // Don't load the cycles if we're on the new contract
            if (dtNonadjustedLastBillingDate != Z_Basic.DateNull)
            {
                // The same results variable and SQL builder serve the up to three queries below.
                // Each query closes its results before the next one runs.
                Results oResults = null;
                SQLString oSQL = new SQLString();

                // Accrual history is read only in backfillforward mode, for a contract with a base
                // billing cycle, and only when the contract sums individual base rates or the
                // detail is a sublease.
                if (iMode == (int)enumAccrualAmountForBilledEndDate.backfillforward && oContract.BaseBillingCycleID != Z_Basic.IDNull)
                {
                    // Load up base rate cycles saved to the accrual tables before the last billing date
                    if (oContract.SumIndividualBaseRates || oBillingEquipment.ContractDetailTypeID == CoSCContract.enumDetailType.enSublease)
                    {
                        // One row is returned per distribution type and contract rate period. Each
                        // row holds the negated sum of the base amount (type 1) or the lease
                        // amount (other types), the negated interest sum, the earliest from-date
                        // and the latest to-date, along with fixed DetailID, Method, RoundNoDigits
                        // and CycleMethod values.
                        oSQL.Append("SELECT cc.DistCodeDetailTypeID, CAST(0 AS INT) [DetailID], CAST(3 AS INT) [Method], -SUM(CASE cc.DistCodeDetailTypeID WHEN 1 THEN cc.BaseAmount ELSE cc.LeaseAmount END) [RateIncreaseValue], CAST(2 AS INT) [RoundNoDigits], MIN(cc.BaseFromDate) [BeginDate], CAST(1 AS INT) [CycleMethod], -SUM(CASE cc.DistCodeDetailTypeID WHEN 1 THEN cc.BaseAmount ELSE cc.LeaseAmount END) [BaseAmount], MIN(cc.BaseFromDate) [BaseFromDate], MAX(cc.BaseToDate) [BaseToDate], -SUM(cc.InterestAmount) [InterestAmount] ");
                        oSQL.Append("FROM SCAccrualEquipmentBaseCycleCharges cc  ");
                        oSQL.Append(" INNER JOIN SCAccrualEquipments ae ON ae.AccrualID = cc.AccrualID AND ae.ContractDetailID = cc.ContractDetailID AND ae.EquipmentDetailID = cc.EquipmentDetailID ");
                        oSQL.Append(" INNER JOIN SCAccrualContracts ac ON ac.AccrualID = ae.AccrualID AND ac.ContractDetailID = ae.ContractDetailID ");
                        oSQL.Append(" INNER JOIN SCAccruals a ON a.AccrualID = ac.AccrualID ");
                        oSQL.Append(" INNER JOIN SCContracts c ON c.ContractID = ac.ContractID ");
                        // The derived table gives the contract's earliest non-voided billing
                        // from-date. The filter below keeps only accrual cycles that end before
                        // that billing, or every cycle when the contract has no billing.
                        oSQL.Append("\tLEFT JOIN (SELECT ContractID, MIN(BaseFromDate) [BaseFromDate] FROM SCBillingContracts WHERE Void = 0 GROUP BY ContractID) der ON der.ContractID = ac.ContractID ");
                        oSQL.Append("WHERE ac.Void = 0 AND ac.ContractID = [@ContractID] AND ae.SCContractDetailID = [@SCContractDetailID] ");
                        oSQL.Append(" AND a.AdjustmentType = 1 ");
                        oSQL.Append(" AND a.AdjustmentTypeID <> 2 ");
                        // Lease-type rows are kept only when they carry a lease or interest
                        // amount. Cycles whose from-date is not before their to-date are dropped.
                        oSQL.Append(" AND (ae.ContractDetailTypeID = 1 OR (ae.ContractDetailTypeID = 2 AND (cc.LeaseAmount <> 0 OR cc.InterestAmount <> 0))) ");
                        oSQL.Append(" AND cc.BaseFromDate < cc.BaseToDate ");
                        oSQL.Append(" AND cc.BaseToDate >= [@OuterMinCutoffDateWithTolerance] ");
                        oSQL.Append(" AND cc.BaseToDate < [@BaseLastBillingDate] ");
                        oSQL.Append(" AND (cc.BaseToDate < der.BaseFromDate OR der.BaseFromDate IS NULL) ");
                        oSQL.Append(" GROUP BY cc.DistCodeDetailTypeID, c.BaseRatePeriod");
                        oSQL.addInt("@ContractID", oContract.ContractID);
                        oSQL.addInt("@SCContractDetailID", oBillingEquipment.SCContractDetailID);
                        // The window starts four days before the cutoff. For example, a cutoff of
                        // 10 Mar admits cycles ending on or after 6 Mar and strictly before the
                        // last billing date.
                        oSQL.addDate("@OuterMinCutoffDateWithTolerance", dtNonadjustedLastBillingDate.AddDays(-4));
                        // When the billing contract has no last billing date, the upper bound
                        // falls back to Consts.SQLSERVER_MIN_DATE.
                        oSQL.addDate("@BaseLastBillingDate", oBillingContract.NonAdjustedBaseLastBillingDate != Z_Basic.DateNull ? oBillingContract.NonAdjustedBaseLastBillingDate : Consts.SQLSERVER_MIN_DATE);
                        // Rows are read only when the execute call reports success. The results
                        // are still closed afterwards either way.
                        if (Connection.ExecuteSQLStringWithRs(oSQL, out oResults))
                        {
                            while (oResults.HasMoreRecords())
                            {
                                CoSCContractRateSchedule oRateSched = new CoSCContractRateSchedule();

                                // These rows always carry DetailID 0 from the query, while
                                // contract schedules added later carry 1. Only entries whose
                                // DetailID equals Z_Basic.IDNull widen the historical date range
                                // below.
                                oRateSched.DetailID = oResults.FieldValueInt("DetailID");

                                // Set the schedule method
                                oRateSched.Method = oResults.NZFieldValueInt("Method");

                                oRateSched.RateIncreaseValue = oResults.NZFieldValueDouble("RateIncreaseValue");

                                oRateSched.RoundNoDigits = oResults.NZFieldValueInt("RoundNoDigits");

                                oRateSched.BeginDate = oResults.FieldValueDateTime("BeginDate");
                                oRateSched.CycleMethod = oResults.NZFieldValueInt("CycleMethod");

                                oRateSched.BilledAmount = (currency)oResults.NZFieldValueDouble("BaseAmount");
                                oRateSched.CycleFromDate = oResults.NZFieldValueDateTime("BaseFromDate");
                                oRateSched.CycleToDate = oResults.NZFieldValueDateTime("BaseToDate");
                                oRateSched.DistCodeDetailTypeID = (CoSCContractBaseDistributionDetail.enumDistCodeDetailType)oResults.FieldValueInt("DistCodeDetailTypeID");
                                oRateSched.InterestAmount = oResults.NZFieldValueCurrency("InterestAmount");

                                // Step back from the last billing date one cycle at a time until the cycle start is not after the schedule begin date
                                DateTime dtNewCycleStartDate = oContract.BaseLastBillingDate;
                                while (oRateSched.BeginDate < dtNewCycleStartDate)
                                {
                                    dtNewCycleStartDate = oContract.BaseBillingCycle.SubtractCycle(dtNewCycleStartDate);
                                }

                                oRateSched.BeginDate = dtNewCycleStartDate;

                                if (oRateSched.DetailID == Z_Basic.IDNull)
                                {
                                    // The minimum becomes the earliest non-null cycle from-date
                                    // seen. The maximum is the to-date of the last row read, not
                                    // necessarily the latest one, because this accrual query has
                                    // no ORDER BY.
                                    if (oBillingEquipment.MinHistoricalScheduleDate == Z_Basic.DateNull || (oBillingEquipment.MinHistoricalScheduleDate > oRateSched.CycleFromDate && oRateSched.CycleFromDate != Z_Basic.DateNull))
                                    {
                                        oBillingEquipment.MinHistoricalScheduleDate = oRateSched.CycleFromDate;
                                    }

                                    oBillingEquipment.MaxHistoricalScheduleDate = oRateSched.CycleToDate;
                                }
                                oBillingEquipment.BaseRateSchedules.Add(oRateSched);
                                oRateSched = null;

                                oResults.MoveNext();
                            }
                        }

                        Connection.CloseResults(oResults);
                    }
                }

                // Billing history is loaded for every mode once a cutoff exists. It returns one
                // row per base-billing cycle charge in the same four-day-tolerance window, ordered
                // by from-date.
                oSQL = new SQLString();
                // RateIncreaseValue takes the non-adjusted base or lease amount, and BaseAmount
                // takes the billed one. Both are chosen by distribution type 1 against the other
                // types, the same way as in the accrual query.
                oSQL.Append("SELECT CAST(0 AS INT) [DetailID], CAST(3 AS INT) [Method], CASE cc.DistCodeDetailTypeID WHEN 1 THEN cc.NonAdjustedBaseAmount ELSE cc.NonAdjustedLeaseAmount END [RateIncreaseValue], CAST(2 AS INT) [RoundNoDigits], cc.BaseFromDate [BeginDate], CAST(1 AS INT) [CycleMethod], cc.BaseFromDate, cc.BaseToDate, cc.BaseRatePeriod, cc.BaseRatePeriodType, CASE cc.DistCodeDetailTypeID WHEN 1 THEN cc.BaseAmount ELSE cc.LeaseAmount END [BaseAmount], cc.BaseBillingStartDate, cc.NonAdjustedBaseFromDate, cc.NonAdjustedBaseToDate, cc.DistCodeDetailTypeID, cc.PrincipalAmount, cc.InterestAmount ");
                oSQL.Append("FROM SCBillingEquipmentBaseCycleCharges cc ");
                oSQL.Append(" INNER JOIN SCBillingEquipments be ON be.BillingEquipmentID = cc.BillingEquipmentID AND be.BaseBillingTypeID = 1 ");
                oSQL.Append(" INNER JOIN SCBillingContracts bc ON bc.InvoiceID = cc.InvoiceID AND bc.ContractDetailID = be.ContractDetailID ");
                oSQL.Append("WHERE bc.Void = 0 AND bc.ContractID = [@ContractID] AND be.SCContractDetailID = [@SCContractDetailID] ");
                oSQL.Append(" AND cc.BaseToDate >= [@OuterMinCutoffDateWithTolerance] ");
                oSQL.Append(" AND cc.BaseToDate < [@BaseLastBillingDate] ");

                oSQL.Append(" ORDER BY cc.BaseFromDate ");
                oSQL.addInt("@ContractID", oContract.ContractID);
                oSQL.addInt("@SCContractDetailID", oBillingEquipment.SCContractDetailID);
                // If we're going to load from some backdated date, intuitively you'd use the billed thru date as the max date to query, but due to
                // some time lag possibilities, this will not work.  You have to do a Biling cutoff date calculation instead. (DTS2012050400003)
                oSQL.addDate("@OuterMinCutoffDateWithTolerance", dtNonadjustedLastBillingDate.AddDays(-4));
                oSQL.addDate("@BaseLastBillingDate", oBillingContract.NonAdjustedBaseLastBillingDate != Z_Basic.DateNull ? oBillingContract.NonAdjustedBaseLastBillingDate : Consts.SQLSERVER_MIN_DATE);

                if (Connection.ExecuteSQLStringWithRs(oSQL, out oResults))
                {
                    while (oResults.HasMoreRecords())
                    {
                        CoSCContractRateSchedule oRateSched = new CoSCContractRateSchedule();

                        oRateSched.DetailID = oResults.FieldValueInt("DetailID");
                        // Set the schedule method
                        oRateSched.Method = oResults.NZFieldValueInt("Method");
                        oRateSched.RateIncreaseValue = oResults.NZFieldValueDouble("RateIncreaseValue");
                        oRateSched.RoundNoDigits = oResults.NZFieldValueInt("RoundNoDigits");
                        oRateSched.BeginDate = oResults.FieldValueDateTime("BeginDate");
                        oRateSched.CycleMethod = oResults.NZFieldValueInt("CycleMethod");
                        oRateSched.CycleFromDate = oResults.NZFieldValueDateTime("BaseFromDate");
                        oRateSched.CycleToDate = oResults.NZFieldValueDateTime("BaseToDate");
                        oRateSched.NonAdjustedCycleFromDate = oResults.NZFieldValueDateTime("NonAdjustedBaseFromDate");
                        oRateSched.NonAdjustedCycleToDate = oResults.NZFieldValueDateTime("NonAdjustedBaseToDate");
                        oRateSched.BaseRatePeriod = oResults.NZFieldValueInt("BaseRatePeriod");
                        oRateSched.BaseRatePeriodType = (CoSCContract.enumBaseRatePeriodType)oResults.FieldValueInt("BaseRatePeriodType");
                        oRateSched.BilledAmount = oResults.NZFieldValueCurrency("BaseAmount");
                        oRateSched.BillingStartDate = oResults.NZFieldValueDateTime("BaseBillingStartDate");
                        oRateSched.DistCodeDetailTypeID = (CoSCContractBaseDistributionDetail.enumDistCodeDetailType)oResults.FieldValueInt("DistCodeDetailTypeID");
                        oRateSched.PrincipalAmount = oResults.NZFieldValueCurrency("PrincipalAmount");
                        oRateSched.InterestAmount = oResults.NZFieldValueCurrency("InterestAmount");

                        // Billing cycle periods come in several varieties, so derive the cycle from the date range
                        SetMonthsAndDaysFromDateRange(oRateSched);

                        // Because these rows are read in from-date order, the maximum historical
                        // date ends as the to-date of the latest-starting billed cycle.
                        if (oRateSched.DetailID == Z_Basic.IDNull)
                        {
                            if (oBillingEquipment.MinHistoricalScheduleDate == Z_Basic.DateNull || (oBillingEquipment.MinHistoricalScheduleDate > oRateSched.CycleFromDate && oRateSched.CycleFromDate != Z_Basic.DateNull))
                            {
                                oBillingEquipment.MinHistoricalScheduleDate = oRateSched.CycleFromDate;
                            }

                            oBillingEquipment.MaxHistoricalScheduleDate = oRateSched.CycleToDate;
                        }

                        oBillingEquipment.BaseRateSchedules.Add(oRateSched);
                        oRateSched = null;

                        oResults.MoveNext();
                    }
                }

                Connection.CloseResults(oResults);

                // DTU010E - DTS2013102100025 - In this section, we need to take into account any new "Nonadjusted" values from the billing tables, since we may have
                // prorate outs specified. (DTS2013111800016)
                //
                // If your prorate in date is after the last billing date, there's no non-adjusted value for that cycle.
                //

                if (oBillingContract.NonAdjustedBaseLastBillingDate != Z_Basic.DateNull && !(oBillingEquipment.ContractDetailTypeID == CoSCContract.enumDetailType.enSublease && oBillingContract.NonAdjustedBaseLastBillingDate >= oBillingEquipment.LeasePaymentStartDate && oBillingContract.NonAdjustedBaseNextBillingDate <= oBillingEquipment.LeasePaymentEndDate)) // Only add partial cycle if last billing date is specified as there can't be a "partial" cycle at the first billing of a new contract.
                {
                    // SCD005 - Additionally, we need to push the rate schedule, newest partial bill, in case our non-adjusted base has shifted. (DTS2013102100025)
                    CoSCContractRateSchedule oRateSched = new CoSCContractRateSchedule();

                    oRateSched.DetailID = 0;
                    oRateSched.Method = 3;
                    // The partial cycle uses the rounded current non-adjusted base amount. For
                    // example, last billing 1 Jun and next billing 1 Jul give a cycle from 1 Jun
                    // to 30 Jun.
                    oRateSched.RateIncreaseValue = (double)oBillingEquipment.CurNonAdjustedBaseAmount;
                    oRateSched.RoundNoDigits = 2;
                    // The begin date should always match LastBillingDate, since this portion of the cycle would be before any
                    // possible rate schedule change
                    oRateSched.BeginDate = oBillingContract.NonAdjustedBaseLastBillingDate;
                    oRateSched.CycleMethod = 1;
                    // We're computing a partial-cycle with the end date of the cycle ahead

                    //DTU009F - CAUTION:  On a partial bill, we only compute DownTo NextBillingDate-1, not up to the actual NextBillingDate.  Hence, our end
                    //date is shifted by one day!
                    oRateSched.CycleFromDate = oBillingContract.NonAdjustedBaseLastBillingDate;
                    oRateSched.CycleToDate = oBillingContract.NonAdjustedBaseNextBillingDate.AddDays(-1);
                    // Cycle months, days and rate period are taken from the billing contract, not
                    // derived from the date range as they are for the loaded billing rows.
                    oRateSched.CycleMonths = oBillingContract.BaseCycleMonths;
                    oRateSched.CycleDays = oBillingContract.BaseCycleDays;
                    oRateSched.BaseRatePeriod = oBillingContract.BaseRatePeriod;
                    oRateSched.BaseRatePeriodType = oBillingContract.BaseRatePeriodType;
                    oRateSched.BillingStartDate = oBillingContract.BaseBillingStartDate;

                    oBillingEquipment.BaseRateSchedules.Add(oRateSched);
                    oRateSched = null;
                }

                // In backfillforward mode the ahead-of-accrual billed totals are first zeroed, and
                // the true-up dates default to the last billing date. Base details reset one
                // distribution type. Every other detail type resets the lease, interest/principal
                // and post-term types. The query below then overwrites these only for the types
                // that have billings.
                if (iMode == (int)enumAccrualAmountForBilledEndDate.backfillforward)
                {
                    //Ensure flat amounts at least get the appropriate billed amounts, since they will likely not be picked up by the above schedule load
                    if (oBillingEquipment.ContractDetailTypeID == CoSCContract.enumDetailType.enBase)
                    {
                        oBillingEquipment.BilledAmountForAllBillingsAheadOfTheAccrualCycle_Base = (currency)0;
                        oBillingEquipment.SetAccrualTrueUpDate(CoSCContractBaseDistributionDetail.enumDistCodeDetailType.enBase, oBillingContract.NonAdjustedBaseLastBillingDate);
                    }
                    else
                    {
                        oBillingEquipment.BilledAmountForAllBillingsAheadOfTheAccrualCycle_Lease = (currency)0;
                        oBillingEquipment.BilledAmountForAllBillingsAheadOfTheAccrualCycle_Interest = (currency)0;
                        oBillingEquipment.BilledAmountForAllBillingsAheadOfTheAccrualCycle_LeasePostTerm = (currency)0;

                        oBillingEquipment.SetAccrualTrueUpDate(CoSCContractBaseDistributionDetail.enumDistCodeDetailType.enLease, oBillingContract.NonAdjustedBaseLastBillingDate);
                        oBillingEquipment.SetAccrualTrueUpDate(CoSCContractBaseDistributionDetail.enumDistCodeDetailType.enInterestPrincipal, oBillingContract.NonAdjustedBaseLastBillingDate);
                        oBillingEquipment.SetAccrualTrueUpDate(CoSCContractBaseDistributionDetail.enumDistCodeDetailType.enLeasePostTerm, oBillingContract.NonAdjustedBaseLastBillingDate);
                    }

                    // Now that we've got the cycles properly worked into the list, we need to total up the billed amounts from AeD.  This is then subtracted from
                    // the computed averaged list, designated as "BaseTrueUp" amounts
                    oSQL.Reset();
                    // Billed base amounts (type 1) or lease amounts are summed per distribution
                    // type for non-voided billings whose cycle starts strictly after the last
                    // accrual date. Unlike the billing history query, this one applies no base
                    // billing type filter and no tolerance window.
                    oSQL.Append("SELECT cc.DistCodeDetailTypeID, MIN(cc.BaseFromDate) [MinBaseFromDate],  SUM(CASE WHEN cc.DistCodeDetailTypeID = 1 THEN cc.BaseAmount ELSE cc.LeaseAmount END) [BilledBaseAmount] ");
                    oSQL.Append("FROM SCBillingEquipmentBaseCycleCharges cc ");
                    oSQL.Append(" INNER JOIN SCBillingEquipments be ON be.BillingEquipmentID = cc.BillingEquipmentID ");
                    oSQL.Append(" INNER JOIN SCBillingContracts bc ON bc.InvoiceID = cc.InvoiceID AND bc.ContractDetailID = be.ContractDetailID ");
                    oSQL.Append("WHERE bc.Void = 0 AND bc.ContractID = [@ContractID] AND be.SCContractDetailID = [@SCContractDetailID] ");
                    oSQL.Append(" AND cc.BaseFromDate > [@BaseLastAccrualDate] ");

                    oSQL.Append(" GROUP BY cc.DistCodeDetailTypeID ");
                    oSQL.addInt("@ContractID", oContract.ContractID);
                    oSQL.addInt("@SCContractDetailID", oBillingEquipment.SCContractDetailID);
                    oSQL.addDate("@BaseLastAccrualDate", oBillingContract.NonAdjustedBaseLastAccrualDate);

                    if (Connection.ExecuteSQLStringWithRs(oSQL, out oResults))
                    {
                        while (oResults.HasMoreRecords())
                        {
                            CoSCContractBaseDistributionDetail.enumDistCodeDetailType eDistType = (CoSCContractBaseDistributionDetail.enumDistCodeDetailType)oResults.NZFieldValueInt("DistCodeDetailTypeID");

                            // DTS2013110800041
                            oBillingEquipment.SetBilledAmountForAllBillingsAheadOfTheAccrualCycle(eDistType, oResults.NZFieldValueCurrency("BilledBaseAmount"));
                            // The earliest billed cycle start after the last accrual becomes that
                            // type's true-up date, replacing the default set above.
                            oBillingEquipment.SetAccrualTrueUpDate(eDistType, oResults.NZFieldValueDateTime("MinBaseFromDate"));

                            // If there are no accruals affecting out PC schedule, there won't be any dates in the SCBilligEquipCC tables, so use the previous LBBD date SCB850 
                            if (oBillingEquipment.GetAccrualTrueUpdateDate(eDistType) == Z_Basic.DateNull)
                            {
                                oBillingEquipment.SetAccrualTrueUpDate(eDistType, oBillingContract.NonAdjustedBaseLastBillingDate);
                            }

                            oResults.MoveNext();
                        }
                    }

                    Connection.CloseResults(oResults);
                }
            }

            // We need to get the contract's baserate schedule, and it is ordered by begin date before returning
            oContractDetail.ContractBaseSchedule_Load(false);

            // Past schedules are skipped. Each remaining schedule is copied with DetailID 1 and
            // with CycleMethod set to 1 when its Method is 2, otherwise 0. MaxBaseScheduleDate
            // ends as the BeginDate of the last such schedule, which is the latest one given the
            // load order. The cycle-method variant tracks only schedules with CycleMethod 1.
            for (int i = 0; i < oContractDetail.ContractBaseSchedule.Count; i++)
            {
                CoSCContractRateSchedule oRateSched = new CoSCContractRateSchedule();
                CoSCContractRateSchedule oSource = new CoSCContractRateSchedule();
                oSource = oContractDetail.ContractBaseSchedule[i];
                
                if (!oSource.PastSchedule)
                {
                    oRateSched.DetailID = 1;
                    oRateSched.Method = oSource.Method;
                    oRateSched.RateIncreaseValue = oSource.RateIncreaseValue;
                    oRateSched.RoundNoDigits = oSource.RoundNoDigits;
                    oRateSched.BeginDate = oSource.BeginDate;
                    oRateSched.CycleMethod = (oSource.Method == 2) ? 1 : 0;

                    // DTS2012073000051 - we're now tracking our own flag regarding "future" rate changes.
                    oBillingEquipment.MaxBaseScheduleDate = oSource.BeginDate;

                    // Only cycle/proration schedules get to be "egregiously" scheduled before the last billing cycle.
                    if (oRateSched.CycleMethod == 1)
                    {
                        oBillingEquipment.MaxBaseScheduleDate_CycleOf = oSource.BeginDate;
                    }

                    oBillingEquipment.BaseRateSchedules.Add(oRateSched);
                }
                oRateSched = null;
            }

            // DTS1032, Note we append the rate changes at the equipment level too, not just at contract level
            oBillingEquipment.InsertItemContractRates_AutoUpdateWhenBilling_RateScheduleDetails(oBillingContract, dtBillingDate, oBaseCycles);

            // If it is a lease, populate the amortization schedule and its rate schedule
            if (oBillingEquipment.ContractDetailTypeID == CoSCContract.enumDetailType.enSublease)
            {
                oBillingEquipment.PopulateAmortizationScheduleAndRateSchedule(oBillingContract, iMode, dtBillingDate);
            }

            // DTS1032, for Miscellaneous Charges
            // *** DO NOT USE REF TO LOAD SCBILLINGMISCCHARGE ***
            for (int i = 0; i < oContractDetail.ContractDetailMiscCharges.Count; i++)
            {
                CoSCBillingContractMiscCharge oMiscCharge = new CoSCBillingContractMiscCharge();
                CoSCMiscChargeDetail oSourceChg = oContractDetail.ContractDetailMiscCharges[i];

                oMiscCharge.ChargeCode = oSourceChg.ChargeCode;
                oMiscCharge.ChargeCodeDescription = oSourceChg.Description;
                oMiscCharge.Description = oSourceChg.Description;
                oMiscCharge.Quantity = oSourceChg.Quantity;
                oMiscCharge.Rate = oSourceChg.Rate;
                oMiscCharge.BillingEnabled = oSourceChg.BillingEnabled;

                // Copy appropriate fields from master SC record to SCBilling record
                oMiscCharge.BillWithID = oSourceChg.BillWithID;
                oMiscCharge.BillFrequencyID = oSourceChg.BillFrequencyID;
                oMiscCharge.BillStartDate = oSourceChg.BillStartDate;
                oMiscCharge.BillEndDate = oSourceChg.BillEndDate;

                oBillingEquipment.MiscCharges.Add(oMiscCharge);
                oMiscCharge = null;
            }

            // The caller receives a new, fully populated record. Apart from the ParentContract
            // link and the base schedule load, the caller's detail is only read.
            return oBillingEquipment;
        }
    }
}
