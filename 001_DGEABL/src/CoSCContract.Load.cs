/*
 * Fills a service contract object from a database reader that holds several result sets, or sets
 * defaults when no reader is given. Load reads the contract's own columns from the first result
 * set. It then steps through the later result sets in a fixed order, handing each one to the
 * matching child collection: details, meter groups, overages, meters, available meters, misc
 * charges and overage minimums. It also links overage-minimum meter groups to their details by
 * DetailID. InitData is the internal entry point into Load, LoadCPPColumns runs its own query for
 * four CPP columns when called, and ContractNumber builds the display number from the major and
 * minor parts.
 */
using DG.DB;
using DG.DB.Utils;
using DG.EA.BL.Interfaces;
using DG.Utils;
using DG.Utils.Obsolete;


namespace DG.EA.BL {
    public partial class CoSCContract : DG.EA.BL.ITGParent, CoObject, ICoSCContractBaseRateScheduler, ICoSCContractOvgRateScheduler, ICoDirtyable {

        #region Load
        /// <summary>
        /// Expects the reader to be on the first row of the contract result set, with the child
        /// result sets after it in exactly the order read below. Passing null sets up a new,
        /// unsaved contract instead.
        /// </summary>
        private void Load(Results rs) {
            //Reset all variables
            bQueried_GetExpCopiesAccumCopiesFromDB = false;
            // These flags are cleared before the null check, so both a new contract and a reloaded
            // existing one start with every one of them false.
            bQueried_BillingDiscAcctsExist = false;
            bQueried_HasValidBillingsOrAccruals = false;
            bQueried_LastBilledAmount = false;
            bLoaded_get_ContractItemLimits = false;

            // A new contract gets ID 0, default config -1 and file header 1, and returns at once.
            // Because of that early return, no result sets are advanced and no child collections
            // are loaded for a new contract.
            if (rs == null) { //setting for new contract
                _lngContractID = 0; _lDefaultConfigID = -1; _lDBFileHeaderID = 1;
                EnableAgentUsageAlert = true;
                PooledUsageLimit = false;
                return;
            } else {
                // The ID is read first because ContractLease.Load further down uses
                // _lngContractID. Columns are read with either the FieldValue or the NZFieldValue
                // form, chosen column by column, and each column keeps the form it has here.
                _lngContractID = rs.FieldValueInt("ContractID");
                ContractMajor = rs.FieldValueString("ContractMajor");
                ContractMinor = rs.FieldValueString("ContractMinor");
                CustomerID = rs.FieldValueInt("CustomerID");
                ContactID = rs.NZFieldValueInt("ContactID");
                Contact = rs.FieldValueString("Contact");
                Phone = rs.FieldValueString("Phone");
                Fax = rs.FieldValueString("Fax");
                BillToID = rs.FieldValueInt("BillToID");
                BillToName = rs.NZFieldValueString("BillToName");
                BillToAttn = rs.FieldValueString("BillToAttn");
                BillToAddress = rs.FieldValueString("BillToAddress");
                BillToCity = rs.FieldValueString("BillToCity");
                BillToState = rs.FieldValueString("BillToState");
                BillToZip = rs.FieldValueString("BillToZip");
                BillToCountry = rs.FieldValueString("BillToCountry");
                SyncBillToAddress = rs.FieldValueBool("SyncBillToAddress");
                UseAlternateOvgBillTo = rs.FieldValueBool("UseAlternateOvgBillTo");
                OvgBillToID = rs.NZFieldValueInt("OvgBillToID");
                OvgBillToName = rs.NZFieldValueString("OvgBillToName");
                OvgBillToAttn = rs.FieldValueString("OvgBillToAttn");
                OvgBillToAddress = rs.FieldValueString("OvgBillToAddress");
                OvgBillToCity = rs.FieldValueString("OvgBillToCity");
                OvgBillToState = rs.FieldValueString("OvgBillToState");
                OvgBillToZip = rs.FieldValueString("OvgBillToZip");
                OvgBillToCountry = rs.FieldValueString("OvgBillToCountry");
                SyncOvgBillToAddress = rs.FieldValueBool("SyncOvgBillToAddress");
                OvgBillToTermID = rs.NZFieldValueInt("OvgBillToTermID");
                OvgBillToChargeAccountID = rs.NZFieldValueInt("OvgBillToChargeAccountID");
                OvgBillToChargeMethodID = rs.NZFieldValueInt("OvgBillToChargeMethodID");
                OvgBillToTaxable = rs.FieldValueBool("OvgBillToTaxable");
                OvgBillToTaxCodeID = rs.NZFieldValueInt("OvgBillToTaxCodeID");
                OvgBillToTaxExemptCodeID = rs.NZFieldValueInt("OvgBillToTaxExemptCodeID");
                OvgBillToUseIndividualTaxCodes = rs.FieldValueBool("OvgBillToUseIndividualTaxCodes");
                AllowMeterEstimation = rs.FieldValueBool("AllowMeterEstimation");
                CombineLeaseAndBase = rs.FieldValueBool("CombineLeaseAndBase");
                ContractCodeID = rs.FieldValueInt("ContractCodeID");
                BaseDistributionCodeID = rs.FieldValueInt("BaseDistributionCodeID");
                BillCodeID = rs.FieldValueInt("BillCodeID");
                LockBillCode = rs.FieldValueBool("LockBillCode");
                UseBillCodeRevOnRenewal = rs.FieldValueBool("UseBillCodeRevOnRenewal");
                TaxCodeID = rs.NZFieldValueInt("TaxCodeID");
                TaxExemptCodeID = rs.NZFieldValueInt("TaxExemptCodeID");
                Taxable = rs.FieldValueBool("Taxable");
                UseIndividualTaxCodes = rs.FieldValueBool("UseIndividualTaxCodes");
                BillGroupID = rs.NZFieldValueInt("BillGroupID");
                StartDate = rs.FieldValueDateTime("StartDate");
                ExpDate = rs.NZFieldValueDateTime("ExpDate");
                ExpDateInitial = rs.NZFieldValueDateTime("ExpDateInitial");
                ExpCopiesBase = rs.NZFieldValueInt("ExpCopiesBase");
                ExpAdjCopies = rs.FieldValueInt("ExpAdjCopies");
                ExpCopiesActualExpDate = rs.NZFieldValueDateTime("ExpCopiesActualExpDate");
                ExpCopiesBillOverages = rs.FieldValueBool("ExpCopiesBillOverages");
                ExpCopiesRollOverages = rs.FieldValueBool("ExpCopiesRollOverages");
                ExpCopiesMaxOveragesToRoll = rs.FieldValueInt("ExpCopiesMaxOveragesToRoll");
                ExpCopiesActualOveragesToRoll = rs.FieldValueInt("ExpCopiesActualOveragesToRoll");

                BSABillForServices = rs.FieldValueBool("BSABillForServices");

                // This flag decides which set of properties receives the shared base billing
                // columns. When it is true, the BSA-prefixed properties are filled. When it is
                // false, the plain Base properties are filled. The method never assigns the other
                // set.
                if (BSABillForServices) {
                    BSABaseNextBillingDate = rs.NZFieldValueDateTime("BaseNextBillingDate");
                    BSABaseLastBillingDate = rs.NZFieldValueDateTime("BaseLastBillingDate");
                    BSABaseBilledThruDate = rs.NZFieldValueDateTime("BaseBilledThruDate");
                    BSABaseBillingCycleID = rs.NZFieldValueInt("BaseBillingCycleID");
                    BSABaseBillingStartDate = rs.NZFieldValueDateTime("BaseBillingStartDate");
                    BSABaseBilledThruDateInitial = rs.NZFieldValueDateTime("BaseBilledThruDateInitial");

                    // The monthly cycle count is derived only when a billing start date is stored.
                    // With no start date it is forced to 0 and MonthDiff is not called. The last
                    // billing date must already be read, which the lines above ensure.
                    if(!DG.DB.Utils.Basic.IsDateNull(BSABaseBillingStartDate)) {
                        BSABaseBillingMonthlyCycleCount = DG.Utils.DateUtils.MonthDiff(BSABaseBillingStartDate, BSABaseLastBillingDate);
                    } else {
                        BSABaseBillingMonthlyCycleCount = 0;
                    }
                } else {
                    BaseNextBillingDate = rs.NZFieldValueDateTime("BaseNextBillingDate");
                    BaseLastBillingDate = rs.NZFieldValueDateTime("BaseLastBillingDate");
                    BaseBilledThruDate = rs.NZFieldValueDateTime("BaseBilledThruDate");
                    BaseBillingCycleID = rs.NZFieldValueInt("BaseBillingCycleID");
                    BaseBillingStartDate = rs.NZFieldValueDateTime("BaseBillingStartDate");
                    BaseBilledThruDateInitial = rs.NZFieldValueDateTime("BaseBilledThruDateInitial");

                    // This is the same derivation as the BSA branch, but for the plain base
                    // billing properties: MonthDiff from start date to last billing date, or 0
                    // when the start date is null.
                    if(!DG.DB.Utils.Basic.IsDateNull(BaseBillingStartDate)) {
                        BaseBillingMonthlyCycleCount = DG.Utils.DateUtils.MonthDiff(BaseBillingStartDate, BaseLastBillingDate);
                    } else {
                        BaseBillingMonthlyCycleCount = 0;
                    }
                }

                BaseArrears = rs.FieldValueBool("BaseArrears");
                BaseAccrualStartDate = rs.NZFieldValueDateTime("BaseAccrualStartDate");
                BaseNextAccrualDate = rs.NZFieldValueDateTime("BaseNextAccrualDate");
                BaseLastAccrualDate = rs.NZFieldValueDateTime("BaseLastAccrualDate");
                _bBilled = rs.FieldValueBool("Billed");

                // Both accrual dates are read on the lines just above, so MonthDiff gets the
                // stored start and last accrual dates. If the accrual start date is null, the
                // count is 0.
                if (!DG.DB.Utils.Basic.IsDateNull(BaseAccrualStartDate)) {
                    BaseAccrualMonthlyCycleCount = DG.Utils.DateUtils.MonthDiff(BaseAccrualStartDate, BaseLastAccrualDate);
                } else {
                    BaseAccrualMonthlyCycleCount = 0;
                }

                BaseAccrualCycleID = rs.NZFieldValueInt("BaseAccrualCycleID");
                BaseAccruedThruDate = rs.NZFieldValueDateTime("BaseAccruedThruDate");
                BaseAccruedThruDateInitial = rs.NZFieldValueDateTime("BaseAccruedThruDateInitial");

                Accrual = rs.FieldValueBool("Accrual");
                AccrualAccountsLocked = rs.FieldValueBool("AccrualAccountsLock");
                SumIndividualBaseRates = rs.FieldValueBool("SumIndividualBaseRates");

                BaseRate = rs.FieldValueCurrency("BaseRate");
                BaseRatePeriod = rs.FieldValueInt("BaseRatePeriod");
                // The stored integer is cast straight to the enum with no range check. A value
                // with no matching enum member is kept as an unnamed enum value rather than
                // causing an error.
                BaseRatePeriodType = (enumBaseRatePeriodType)rs.FieldValueInt("BaseRatePeriodType");
                BasePreBillingNoDays = rs.FieldValueInt("BasePreBillingNoDays");
                BasePreBillingNoMonths = rs.FieldValueInt("BasePreBillingNoMonths");

                OverageBillingStartDate = rs.NZFieldValueDateTime("OverageBillingStartDate");
                OverageNextBillingDate = rs.NZFieldValueDateTime("OverageNextBillingDate");
                OverageLastBillingDate = rs.NZFieldValueDateTime("OverageLastBillingDate");

                // Overage cycles follow the same rule as the base and accrual counts: months from
                // the start date to the last billing date, or 0 when no start date is stored.
                if (!DG.DB.Utils.Basic.IsDateNull(OverageBillingStartDate))
                {
                    OverageBillingMonthlyCycleCount = DG.Utils.DateUtils.MonthDiff(OverageBillingStartDate, OverageLastBillingDate);
                }
                else
                {
                    OverageBillingMonthlyCycleCount = 0;
                }

                OverageBillingCycleID = rs.NZFieldValueInt("OverageBillingCycleID");
                OverageBilledThruDate = rs.NZFieldValueDateTime("OverageBilledThruDate");
                OverageBilledThruDateInitial = rs.NZFieldValueDateTime("OverageBilledThruDateInitial");

                BSALaborDiscount = rs.NZFieldValueDouble("BSALaborDiscount");
                BSAMaterialsDiscount = rs.NZFieldValueDouble("BSAMaterialsDiscount");
                BSABillingDiscount = rs.NZFieldValueDouble("BSABillingDiscount");
                BSABillingDiscountBalance = rs.FieldValueCurrency("BSABillingDiscountBalance");
                BSABillingdiscountMode = rs.FieldValueBool("BSABillingDiscountMode");
                BSARebillType = rs.FieldValueInt("BSARebillType");
                // These two minimums are written to backing fields directly, not through
                // properties, so any logic in a property setter is skipped here.
                _curBSAMinimumBalance = rs.FieldValueCurrency("BSAMinimumBalance");
                _curBSAMinimumBilling = rs.FieldValueCurrency("BSAMinimumBilling");

                TimeBlockBased = rs.FieldValueBool("TimeBlockBased");

                LeaseSchedule = rs.NZFieldValueString("LeaseSchedule");
                GroupInvoices = rs.FieldValueBool("GroupInvoices");
                PONumber = DG.Utils.Obsolete.Conversion.ConvertNull.Zns(rs.FieldValueString("PONumber"));
                MiscChargeAmount = rs.FieldValueCurrency("MiscChargeAmount");
                MiscChargeDeptID = rs.NZFieldValueInt("MiscChargeDeptID");
                MiscChargeGLID = rs.NZFieldValueInt("MiscChargeGLID");
                MiscChargeDescription = DG.Utils.Obsolete.Conversion.ConvertNull.Zns(rs.FieldValueString("MiscChargeDescription"));
                MiscChargeTaxFlagID = rs.FieldValueInt("MiscChargeTaxFlagID");
                MiscChargeTaxFlag = rs.FieldValueInt("MiscChargeTaxFlag");
                MiscChargeBillCycleFlag = rs.FieldValueInt("MiscChargeBillCycleFlag");
                MiscContinuous = rs.FieldValueBool("MiscContinuous");
                Remarks = DG.Utils.Obsolete.Conversion.ConvertNull.Zns(rs.FieldValueString("Remarks"));
                RemarksInternal = rs.FieldValueString("RemarksInternal");
                Message = rs.FieldValueString("Message");
                MessageRequireAcknowledgment = rs.FieldValueBool("MessReqAcknowledgment");

                // The unearned balances also go straight into private fields, so this load does
                // not pass through any setter.
                _cUnearnedBalance = rs.FieldValueCurrency("UnearnedBalance");
                _cUnearnedLeaseBalance = rs.FieldValueCurrency("UnearnedLeaseBalance");
                _cUnearnedInterestBalance = rs.FieldValueCurrency("UnearnedInterestBalance");
                _cUnearnedLeasePostTermBalance = rs.FieldValueCurrency("UnearnedLeasePostTermBalance");

                Bill = rs.FieldValueBool("Bill");

                Activated = rs.NZFieldValueDateTime("Activated");
                Terminated = rs.NZFieldValueDateTime("Terminated");
                TerminationCodeID = rs.NZFieldValueInt("TerminationCodeID");
                Renewable = rs.FieldValueBool("Renewable");
                Renewed = rs.NZFieldValueDateTime("Renewed");
                RenewedID = rs.NZFieldValueInt("RenewedID");

                RenewalCycleID = rs.NZFieldValueInt("RenewalCycleID");

                // Lease data is loaded by contract ID rather than from this reader. It depends on
                // _lngContractID having been read at the top of this branch and does not use or
                // move rs.
                ContractLease.Load(_lngContractID);

                BranchID = rs.FieldValueInt("BranchID");
                DivisionID = rs.FieldValueInt("DivisionID");

                BalanceSheetGroupID = rs.FieldValueInt("BalanceSheetGroupID");
                LeaseDivisionID = rs.NZFieldValueInt("LeaseDivisionID");
                LeaseBalanceSheetGroupID = rs.NZFieldValueInt("LeaseBalanceSheetGroupID");

                ExtendedTypeID = rs.NZFieldValueInt("ExtendedTypeID");
                // Keeps the extended type exactly as it was loaded. After this, ExtendedTypeID can
                // be changed while OrigExtendedTypeID still holds the stored value.
                OrigExtendedTypeID = ExtendedTypeID;
                UseLeaseOnAllEquipment = rs.FieldValueBool("UseLeaseOnAllEquipment");
                TermID = rs.NZFieldValueInt("TermID");
                SalesRepID = rs.NZFieldValueInt("SalesRepID");
                JobID = rs.NZFieldValueInt("JobID");
                ChargeAccountID = rs.NZFieldValueInt("ChargeAccountID");
                ChargeMethodID = rs.NZFieldValueInt("ChargeMethodID");
                
                // The file header ID from the row replaces the default of 1 that only a new
                // contract receives.
                _lDBFileHeaderID = rs.FieldValueInt("DBFileHeaderID");

                BaseRateScheduleIsRenewalType = rs.NZFieldValueBool("BaseRateScheduleIsRenewalType");
                BaseRateScheduleStartDate = rs.NZFieldValueDateTime("BaseRateScheduleStartDate");
                BaseRateScheduleStartDateType = rs.NZFieldValueInt("BaseRateScheduleStartDateType");
                NextBaseIncreaseDate = rs.NZFieldValueDateTime("NextBaseIncreaseDate");
                NextBaseScheduleDetailID = rs.NZFieldValueInt("NextBaseScheduleDetailID");
                MGBaseRateScheduleIsRenewalType = rs.NZFieldValueBool("MGBaseRateScheduleIsRenewalType");
                MGBaseRateScheduleStartDate = rs.NZFieldValueDateTime("MGBaseRateScheduleStartDate");
                MGBaseRateScheduleStartDateType = rs.NZFieldValueInt("MGBaseRateScheduleStartDateType");
                NextMGBaseIncreaseDate = rs.NZFieldValueDateTime("NextMGBaseIncreaseDate");
                NextMGBaseScheduleDetailID = rs.NZFieldValueInt("NextMGBaseScheduleDetailID");

                OvgRateScheduleIsRenewalType = rs.NZFieldValueBool("OvgRateScheduleIsRenewalType");
                OvgRateScheduleStartDate = rs.NZFieldValueDateTime("OvgRateScheduleStartDate");
                OvgRateScheduleStartDateType = rs.NZFieldValueInt("OvgRateScheduleStartDateType");
                NextOvgIncreaseDate = rs.NZFieldValueDateTime("NextOvgIncreaseDate");
                NextOvgScheduleDetailID = rs.NZFieldValueInt("NextOvgScheduleDetailID");

				EnableAgentUsageAlert = rs.FieldValueBool("EnableAgentUsageAlert");
                PooledUsageLimit = rs.FieldValueBool("PooledUsageLimit");

                SLACodeID = rs.NZFieldValueInt("SLACodeID");
                ServiceHourCodeID = rs.NZFieldValueInt("ServiceHourCodeID");
                ContractAdjCodeID = rs.NZFieldValueInt("ContractAdjCodeID");

                NoteID = rs.NZFieldValueInt("NoteID");
                NoteFlag = rs.FieldValueInt("NoteFlag");

                ContractStatusID = rs.FieldValueInt("ContractStatusID");

                OneTimeRemark = rs.FieldValueString("OneTimeRemark");
                PrintOneTimeRemark = rs.FieldValueBool("PrintOneTimeRemark");

                ReportDefinitionGroupID = rs.FieldValueInt("ReportDefinitionGroupID");
                ReportDefinitionContactID = rs.NZFieldValueInt("ReportDefinitionContactID");

                // The doc send method IDs are the only columns in this method read with
                // NZFieldValueForceInt. Both of them use that form.
                ReportDefinitionDocSendMethodID = rs.NZFieldValueForceInt("ReportDefinitionDocSendMethodID");
                ReportDefinitionUseContactWithServiceInvoices = rs.FieldValueBool("ReportDefinitionUseContactWithServiceInvoices");

                OvgBillToReportDefinitionGroupID = rs.NZFieldValueInt("OvgBillToReportDefinitionGroupID");
                OvgBillToReportDefinitionContactID = rs.NZFieldValueInt("OvgBillToReportDefinitionContactID");

                OvgBillToReportDefinitionDocSendMethodID = rs.NZFieldValueForceInt("OvgBillToReportDefinitionDocSendMethodID");
                OvgBillToReportDefinitionUseContactWithServiceInvoices = rs.FieldValueBool("OvgBillToReportDefinitionUseContactWithServiceInvoices");

                IssueCredit = rs.FieldValueBool("IssueCredit");

                EnableBaseCycleConsolidation = rs.FieldValueBool("EnableBaseCycleConsolidation");
                EnableOverageCycleConsolidation = rs.FieldValueBool("EnableOverageCycleConsolidation");

                UseContractMinimum = rs.NZFieldValueBool("UseContractMinimum");
                IsCustomDistributionCode = rs.NZFieldValueBool("IsCustomDistributionCode");

                // This must come after ContractMajor and ContractMinor are set, because
                // ContractNumber joins them. For example, major "A100" and minor "2" give
                // "A100-2".
                ContractNumberPlaceHolder = ContractNumber;
            }

            // Each NextResults call moves to the next result set in the batch. The order of the
            // calls below must match the order the query returns them, or a collection would read
            // another set's rows. Details gets this contract as its parent.
            rs.NextResults();
            Details.Load(rs, true, this);

            rs.NextResults();
            // All three meter group loads take Details, so Details must be loaded first. The
            // reader is passed by ref to these loads.
            ContractMeterGroups.Load(ref rs, Details);
            rs.NextResults();
            ContractMeterGroups.LoadOverages(ref rs, Details);
            rs.NextResults();
            ContractMeterGroups.LoadMeters(ref rs, Details);

            rs.NextResults();
            // Available meters come from their own result set and are added to the already loaded
            // Details.
            Details.LoadAvailableMeters(ref rs);

            rs.NextResults();
            // Misc charges are read from the next result set. The false argument is passed through
            // to the collection's Load unchanged.
            ContractMiscCharges.Load(ref rs, false);

            //Contract Overage minimums
            rs.NextResults();
            // This result set holds the overage minimum header. Its details and meter groups
            // follow in the next two result sets.
            ContractOverageMinimums.Load(rs);

            //Contract Overage minimums - load the overage minimum details
            rs.NextResults();
            // Each row in this result set becomes a new details object that is appended to the
            // overage minimums. An empty result set leaves the list as it was.
            while (rs.HasMoreRecords()) {
                CoSCContractOverageMinimumDetails OverageMinimumDetails = new CoSCContractOverageMinimumDetails();
                OverageMinimumDetails.Load(rs);
                ContractOverageMinimums.OverageMinimumDetails.Add(OverageMinimumDetails);
                // Moving to the next row here is what lets the loop end. Without it,
                // HasMoreRecords would stay true on the same row.
                rs.MoveNext();
            }

            //Contract Overage minimums - load the meter group collections for the above collection
            rs.NextResults();
            // Each meter group row is compared against every loaded detail and added to each
            // detail whose DetailID matches. A row that matches no detail is read and then
            // dropped. If two details share a DetailID, both get the same object. The work grows
            // with rows times details.
            while (rs.HasMoreRecords()) {
                CoSCContractOverageMinimumMeterGroups OverageMinimumMeterGroups = new CoSCContractOverageMinimumMeterGroups();
                OverageMinimumMeterGroups.Load(rs);

                foreach (CoSCContractOverageMinimumDetails OverageMinimumDetail in ContractOverageMinimums.OverageMinimumDetails) {
                    if (OverageMinimumDetail.DetailID == OverageMinimumMeterGroups.DetailID) {
                        OverageMinimumDetail.OverageMinimumMeterGroups.Add(OverageMinimumMeterGroups);
                    }
                }

                rs.MoveNext();
            }
        }
        #endregion Load

        #region Public methods
        /// <summary>
        /// Reads the CPP columns on demand, using the current _lngContractID. For a new contract
        /// that ID is still 0.
        /// </summary>
        public void LoadCPPColumns() {
            Results rs = null;
            SQLString sql = null;

            sql = new SQLString();
            sql.Append("SELECT CPPMinimumPages, CPPRate, CPPHardwareAmount, CPPServiceRate FROM SCContracts WHERE ContractID = [@ContractID]");
            // The ID is bound as a parameter to the [@ContractID] placeholder rather than joined
            // into the SQL text.
            sql.addID("@ContractID", _lngContractID);

            // The properties are set only when the query call reports success, and then only from
            // the reader's current row. On failure, CPPColumnsLoaded keeps whatever value it had
            // before.
            if (Connection.ExecuteSQLStringWithRs(sql, out rs)) {
                CPPMinimumPages = rs.FieldValueInt("CPPMinimumPages");

                CPPRate = rs.FieldValueDouble("CPPRate");
                CPPHardwareAmount = rs.FieldValueCurrency("CPPHardwareAmount");

                CPPServiceRate = rs.FieldValueDouble("CPPServiceRate");

                CPPColumnsLoaded = true;
            }

            // CloseResults is called on both the success path and the failure path, so the reader
            // is handed back either way.
            DG.DB.Connection.CloseResults(rs);
        }
        #endregion Public methods

        #region Private methods
        /// <summary>
        /// Joins the major and minor parts with a hyphen. A null part is treated as an empty string
        /// by C# string concatenation, so a null minor with major "A100" gives "A100-".
        /// </summary>
        private string ContractNumber {
            get { return ContractMajor + "-" + ContractMinor; }
        }
        #endregion Private methods

        #region Internal methods
        /// <summary>
        /// Lets other code in the same assembly run Load, including the new-contract path when rs
        /// is null. The same reader order rules apply.
        /// </summary>
        internal void InitData(Results rs) {
            Load(rs);
        }
        #endregion //InternalMethods
    }
}
