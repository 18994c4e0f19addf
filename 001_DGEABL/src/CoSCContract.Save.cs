/*
 * Saves a service contract and the records that hang off it, and returns the contract's ID. Save
 * checks rights and the misc-charge rule first. For a new contract it then finds a free
 * ContractMajor/ContractMinor pair and an ID, and it prepares the base, overage and MG base rate
 * schedules, all before any transaction opens. Inside one transaction it matches the lease to the
 * extended type, writes the SCContracts row, the schedules, each detail with its meter groups,
 * schedules, limits and charges, and the deletion of removed details, then the remaining child
 * collections. If the transaction flag is still set on exit, the finally block rolls back and
 * restores the contract ID held on entry.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

using DG.Environment;
using DG.Exceptions;
using DG.DB;
using DG.DB.Utils;
using DG.Utils;

using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;

namespace DG.EA.BL
{
        public partial class CoSCContract : ITGParent, CoObject, ICoSCContractBaseRateScheduler, ICoSCContractOvgRateScheduler, ICoDirtyable
        {
                /// <summary>
                /// Returns the contract ID that was written: the existing ID on an update, or the
                /// counter value taken for a new contract. Any exception propagates after the
                /// finally block, so no value is returned on failure. A saved ContractID above
                /// Basic.IDNull selects UPDATE; otherwise the contract is inserted.
                /// </summary>
                public int Save()
		{
		// Holds 0 until the end of the try block sets it to lTempContractID, so a normal return
		// always carries the saved ID.
		int functionReturnValue = 0;
		// Passed by ref to BeginTrans and CommitTrans. The finally block rolls back only while it
		// is set, so exceptions thrown before BeginTrans roll nothing back.
		bool blnTransNotOpen = false;
		SQLStatement objSQLStatement = null;
		SQLString objSQLString = null;
		Results objResults = null;
		string strProcName = "";
		string strProcDetails = "";
		// Starts as Basic.IDNull. It gets the counter value for a new contract or _lngContractID
		// for an existing one, and every child save below is keyed by it.
		int lTempContractID = Basic.IDNull;
		int lngOrigContractID = _lngContractID;
		bool blnRecordExists = false;

		CoTG objTG = null;

		// The rights check and validation run before any database work, so a refusal leaves
		// nothing to undo.
		try
		{
			//Check rights
			if (_lngContractID == Basic.IDNull)
			{
				//New Contract
				Core.CheckRights("SCContracts", Core.CO_RIGHTS_ENUM.CO_CREATE); // Create
			}
			else
			{
				//Existing Contract
				Core.CheckRights("SCContracts", Core.CO_RIGHTS_ENUM.CO_UPDATE); // Update
			}

			//Validate values
			if (_curMiscChargeAmount != (currency)0 && MiscChargeGLID == 0)
			{
				// Thrown before the transaction opens. For example, a MiscChargeAmount of 10 with
				// MiscChargeGLID 0 stops the save. A zero amount passes whatever the GL ID is.
				throw new InformationalException("Misc. charge account must be set when misc. charge amount is non-zero.");
			}

			//Increment contract number
			objSQLString = new SQLString();

			// Number allocation runs only for new contracts; an existing contract keeps its
			// ContractMajor and ContractMinor. These lookups and the counter call at the end run
			// outside the transaction.
			if (_lngContractID == Basic.IDNull)
			{
				//Loop until find an unused ContractMajor/ContractMinor combo
				if (Consts.IsNextRegCounterKey(ContractMajor))
				{
					//Special key indicating we should pop off the next in line from PPV_ServiceRegistry

					blnRecordExists = true;
					// Each pass takes a fresh major from the registry counter and keeps
					// ContractMinor fixed. The loop ends at the first major whose pair has no
					// SCContracts row. A true result from ExecuteSQLStringWithRs counts as "pair
					// already used".
					while (blnRecordExists)
					{
						// The registry counter is read on every pass, so each collision consumes
						// another major number before the next check.
						ContractMajor = Core.GetRegCounterEZ(Core.REG_SUBKEY_ENUM.PPV_ServiceRegistry, "NextContractMajor");
						// Both values are trimmed before the lookup, so padded majors or minors
						// still match stored rows.
						objSQLString.Append(" SELECT 1 " + " FROM SCContracts WHERE ContractMajor = [@ContractMajor] AND ContractMinor = [@ContractMinor]");
						objSQLString.addString("@ContractMajor", ContractMajor.Trim());
						objSQLString.addString("@ContractMinor", ContractMinor.Trim());
						if (Connection.ExecuteSQLStringWithRs(objSQLString, out objResults))
						{
							//Good - one found
						}
						else
						{
							//Good - no more found
							blnRecordExists = false;
						}
						// The result set is closed and the SQLString is reset every pass. Without
						// the reset, the next Append would add a second SELECT and duplicate
						// parameters to the same string.
						Connection.CloseResults(objResults);
						objSQLString.Reset();
					}
				}
				else
				{
					//We drive the incrementation of major & minor
					blnRecordExists = true;
					// In this branch the major stays as entered and only the minor is stepped
					// until an unused pair is found.
					while (blnRecordExists)
					{
						// Same existence probe as the registry branch, run against the current
						// ContractMinor.
						objSQLString.Append(" SELECT 1 " + " FROM SCContracts WHERE ContractMajor = [@ContractMajor] AND ContractMinor = [@ContractMinor]");
						objSQLString.addString("@ContractMajor", ContractMajor.Trim());
						objSQLString.addString("@ContractMinor", ContractMinor.Trim());
						if (Connection.ExecuteSQLStringWithRs(objSQLString, out objResults))
						{
							//increment minor
							ContractMinor = (Convert.ToDouble(ContractMinor) + 1).ToString("00");
							blnRecordExists = true;
						}
						else
						{
							blnRecordExists = false;
						}
						// Closing and resetting each pass keeps one result set open at a time and
						// clears the parameters before the next probe.
						Connection.CloseResults(objResults);
						objSQLString.Reset();
					}
				}

				//Get the next id
				lTempContractID = Core.GetCounter("SCContracts", "ContractID");
			}

			//If no base rate schedule go ahead and load from contract defaults
			if (ContractBaseSchedule == null && RecalcBaseScheduleDates)
			{
				// The default base schedule is loaded only when none is attached and dates are to
				// be recalculated. RateSchedulePreSaveBase below is called either way, even when
				// the schedule is still null.
				ContractBaseSchedule_Load(-1, true);
			}
			RateSchedulePreSaveBase(this, ContractBaseSchedule);

			//Ovg schedule
			if (ContractOvgSchedule == null && RecalcOvgScheduleDates)
			{
				// The overage schedule follows the same rule: load the defaults only when it is
				// missing and RecalcOvgScheduleDates is set.
				ContractOvgSchedule_Load(-1, true);
			}
			// Runs whether or not a schedule was loaded, before the transaction and before the
			// SCContracts row, which writes the NextOvg* fields.
			RateSchedulePreSaveOvg(ContractOvgSchedule);

			//Mg Base schedule
			if (ContractMGBaseSchedule == null && RecalcMGBaseScheduleDates)
			{
				// The MG base schedule uses the same load-if-missing rule with its own recalc
				// flag.
				ContractMGBaseSchedule_Load(-1, true);
			}
			// Last pre-save step; everything after BeginTrans is rolled back together on failure.
			RateSchedulePreSaveMGBase(ContractMGBaseSchedule);

			//Begin Tran...
			Connection.BeginTrans("CoSCContractSaveSCContracts", ref blnTransNotOpen);

			//LEASE
			bool blnDeleteSubLeases = false;
			// Lease cleanup runs only when the extended type differs from the type the contract
			// was loaded with.
			if (OrigExtendedTypeID != ExtendedTypeID) {
				//Changed contract type - delete leases as required
				if (OrigExtendedTypeID == (int)CONTRACT_EXTENDED_TYPES_ENUM.CETSales ||
					OrigExtendedTypeID == (int)CONTRACT_EXTENDED_TYPES_ENUM.CETLease ||
					OrigExtendedTypeID == (int)CONTRACT_EXTENDED_TYPES_ENUM.CETMaster ||
					OrigExtendedTypeID == (int)CONTRACT_EXTENDED_TYPES_ENUM.CETSubLease) {

					if (ContractLease.LeaseID != Basic.IDNull && ExtendedTypeID != (int)CONTRACT_EXTENDED_TYPES_ENUM.CETSales &&
						ExtendedTypeID != (int)CONTRACT_EXTENDED_TYPES_ENUM.CETLease &&
						ExtendedTypeID != (int)CONTRACT_EXTENDED_TYPES_ENUM.CETMaster &&
						ExtendedTypeID != (int)CONTRACT_EXTENDED_TYPES_ENUM.CETSubLease) {
						//Delete lease (Update as required in the Upgrade section later in this method)
						blnDeleteSubLeases = true;
					} else {
						//turning aggregation lease contract type into sublease contract
						//remove all sublease details
						if (ExtendedTypeID == (int)CONTRACT_EXTENDED_TYPES_ENUM.CETSubLease) {
							// Switching to SubLease drops from ContractLease.Details every lease
							// detail tied to a non-sublease contract detail that uses the contract
							// lease. Sublease details keep their lease details.
							for (int lngDetailIdx = 0; lngDetailIdx < Details.Count; lngDetailIdx++) {
								if (Details[lngDetailIdx].UseContractLease &&
									Details[lngDetailIdx].ContractDetailTypeID != (int)ENUM.CONTRACTDETAILTYPES.CONTRACTDETAILTYPESUBLEASEDETAIL) {
									//remove lease detail from lease object
									int lngLeaseDetailIdx = Details[lngDetailIdx].GetLeaseDetailIndex();
									// A detail with no matching lease detail returns INDEX_INVALID
									// or less and is skipped.
									if (lngLeaseDetailIdx > Consts.INDEX_INVALID) {
										ContractLease.Details.Remove(lngLeaseDetailIdx);
									}
								} //Remove all sublease details
                            }//Loop through details
                        }//If turning aggr lease into sublease
                    }//Upgrading to Lease type
                }//Cleaning up leases
            }//Type has changed

            //Upgrade contract to Lease Contract
            if (ExtendedTypeID == (int)CONTRACT_EXTENDED_TYPES_ENUM.CETSales ||
				ExtendedTypeID == (int)CONTRACT_EXTENDED_TYPES_ENUM.CETLease ||
				ExtendedTypeID == (int)CONTRACT_EXTENDED_TYPES_ENUM.CETMaster ||
				ExtendedTypeID == (int)CONTRACT_EXTENDED_TYPES_ENUM.CETSubLease) {

				//Recalc contract-level information before saving based on contract detail totals
				if (ExtendedTypeID == (int)CONTRACT_EXTENDED_TYPES_ENUM.CETSubLease) {
					// For subleases, the contract-level lease is rebuilt from the detail totals
					// before it is saved: the earliest start, the latest end, and summed financed
					// and payment amounts.
					DateTime dttMinSubLeaseStart = Details.GetMinSubLeaseStartDate();
					DateTime dttMaxSubLeaseEnd = Details.GetMaxSubLeaseEndDate();
					// With no sublease start dates, the lease starts on the contract's StartDate.
					if (dttMinSubLeaseStart != Basic.DateNull) {
						_objContractLease.StartDate = dttMinSubLeaseStart;
					} else {
						_objContractLease.StartDate = StartDate;
					}
					// SQLSERVER_MAX_DATE is treated as "no end", so it falls through to ExpDate or
					// a null termination date.
					if (dttMaxSubLeaseEnd == Consts.SQLSERVER_MAX_DATE) {
						dttMaxSubLeaseEnd = Basic.DateNull;
					}
					if (dttMaxSubLeaseEnd != Basic.DateNull) {
						// The termination date is the day before the latest sublease end. An end
						// on the first of a month gives a termination on the last day of the month
						// before. The ExpDate fallback uses the same minus-one-day rule.
						_objContractLease.TerminationDate = dttMaxSubLeaseEnd.AddDays(-1);
					} else if (ExpDate != Basic.DateNull) {
						_objContractLease.TerminationDate = ExpDate.AddDays(-1);
					} else {
						_objContractLease.TerminationDate = Basic.DateNull;
					}
					// Totals come only from sublease details, and they overwrite whatever amounts
					// the lease held.
					_objContractLease.FinancedAmount = Details.GetTotalSubLeaseFinancedAmounts();
					_objContractLease.PaymentAmount = Details.GetTotalSubLeasePaymentAmounts();
				}

				// Save Lease
				_objContractLease.Save();
			}

			//Initial Create
			objSQLStatement = new SQLStatement();
			// Reset names the target table. The statement object is reused for every table below,
			// each time after another Reset.
			objSQLStatement.Reset("SCContracts");

			//Common
			objSQLStatement.addString("ContractNumber", ContractNumber);
			objSQLStatement.addString("ContractMajor", ContractMajor);
			objSQLStatement.addString("ContractMinor", ContractMinor);
			objSQLStatement.addInt("CustomerID", CustomerID);
			objSQLStatement.addZNInt("ContactID", ContactID);
			objSQLStatement.addString("Contact", Contact);
			objSQLStatement.addString("Phone", Phone);
			objSQLStatement.addString("Fax", Fax);

			objSQLStatement.addInt("BillToID", BillToID);
			objSQLStatement.addString("BillToAttn", BillToAttn);
			objSQLStatement.addString("BillToAddress", BillToAddress);
			objSQLStatement.addString("BillToCity", BillToCity);
			objSQLStatement.addString("BillToState", BillToState);
			objSQLStatement.addString("BillToZip", BillToZip);
			objSQLStatement.addString("BillToCountry", BillToCountry);
			objSQLStatement.addBool("SyncBillToAddress", SyncBillToAddress);

			objSQLStatement.addBool("UseAlternateOvgBillTo", UseAlternateOvgBillTo);
			objSQLStatement.addZNInt("OvgBillToID", OvgBillToID);
			objSQLStatement.addString("OvgBillToAttn", OvgBillToAttn);
			objSQLStatement.addString("OvgBillToAddress", OvgBillToAddress);
			objSQLStatement.addString("OvgBillToCity", OvgBillToCity);
			objSQLStatement.addString("OvgBillToState", OvgBillToState);
			objSQLStatement.addString("OvgBillToZip", OvgBillToZip);
			objSQLStatement.addString("OvgBillToCountry", OvgBillToCountry);
			objSQLStatement.addBool("SyncOvgBillToAddress", SyncOvgBillToAddress);
			objSQLStatement.addZNInt("OvgBillToTermID", OvgBillToTermID);
			objSQLStatement.addZNInt("OvgBillToChargeMethodID", OvgBillToChargeMethodID);
			objSQLStatement.addZNInt("OvgBillToChargeAccountID", OvgBillToChargeAccountID);
			objSQLStatement.addBool("OvgBillToTaxable", OvgBillToTaxable);
			objSQLStatement.addZNInt("OvgBillToTaxCodeID", OvgBillToTaxCodeID);
			// A taxable overage bill-to stores no exempt code, whatever OvgBillToTaxExemptCodeID
			// holds.
			objSQLStatement.addZNInt("OvgBillToTaxExemptCodeID", OvgBillToTaxable ? Basic.IDNull : OvgBillToTaxExemptCodeID);
			objSQLStatement.addBool("OvgBillToUseIndividualTaxCodes", OvgBillToUseIndividualTaxCodes);

			objSQLStatement.addBool("AllowMeterEstimation", AllowMeterEstimation);
			objSQLStatement.addBool("CombineLeaseAndBase", CombineLeaseAndBase);
			objSQLStatement.addInt("ContractCodeID", ContractCodeID);
			objSQLStatement.addInt("BaseDistributionCodeID", BaseDistributionCodeID);
			objSQLStatement.addInt("BillCodeID", BillCodeID);
			objSQLStatement.addBool("LockBillCode", LockBillCode);
			objSQLStatement.addBool("UseBillCodeRevOnRenewal", UseBillCodeRevOnRenewal);
			objSQLStatement.addZNInt("TaxCodeID", TaxCodeID);
			objSQLStatement.addZNInt("TaxExemptCodeID", TaxExemptCodeID);
			objSQLStatement.addBool("Taxable", Taxable);
			objSQLStatement.addBool("UseIndividualTaxCodes", UseIndividualTaxCodes);
			objSQLStatement.addZNInt("BillGroupID", BillGroupID);

			objSQLStatement.addDate("StartDate", StartDate);
			objSQLStatement.addZNDate("ExpDateInitial", ExpDateInitial);
			objSQLStatement.addZNDate("ExpDate", ExpDate);
			objSQLStatement.addZNInt("ExpCopies", ExpCopies);
			objSQLStatement.addInt("ExpCopiesBase", ExpCopiesBase);
			// Adjusted copies are kept only when there is a copy base. With ExpCopiesBase 0,
			// ExpAdjCopies is stored as 0.
			objSQLStatement.addInt("ExpAdjCopies", (ExpCopiesBase != 0) ? ExpAdjCopies : 0);
			objSQLStatement.addZNDate("ExpCopiesActualExpDate", ExpCopiesActualExpDate);
			// Overage billing on copy expiration needs both the flag and a non-zero ExpCopiesBase;
			// for example, a flag of true with base 0 stores false.
			objSQLStatement.addBool("ExpCopiesBillOverages", (ExpCopiesBillOverages && ExpCopiesBase != 0));
			// Rolling is stored only when ExpCopiesBillOverages is also set.
			objSQLStatement.addBool("ExpCopiesRollOverages", ExpCopiesRollOverages && ExpCopiesBillOverages);
			objSQLStatement.addInt("ExpCopiesMaxOveragesToRoll", ExpCopiesMaxOveragesToRoll);
			objSQLStatement.addInt("ExpCopiesActualOveragesToRoll", ExpCopiesActualOveragesToRoll);

			// Bill-for-services contracts take their base billing dates and cycle from the BSA
			// properties. Arrears, pre-billing offsets and cycle consolidation are forced to false
			// or 0, so values left on the regular base properties are not written.
			if (BSABillForServices)
			{
				//1.)No regular base schedule (BSA uses the ContractRateSchedItemTypes base schedules), but fill in the nulls
				objSQLStatement.addZNDate("BaseNextBillingDate", BSABaseNextBillingDate);
				objSQLStatement.addZNDate("BaseLastBillingDate", BSABaseLastBillingDate);

					//Bug #30861 - BSABaseBillingCycleID in scheduledtl object
                    objSQLStatement.addZNInt("BaseBillingCycleID", BSABaseBillingCycleID);

				objSQLStatement.addZNDate("BaseBilledThruDateInitial", BSABaseBilledThruDateInitial);
				objSQLStatement.addBool("BaseArrears", false);
				objSQLStatement.addInt("BasePreBillingNoDays", 0);
				objSQLStatement.addInt("BasePreBillingNoMonths", 0);
				objSQLStatement.addBool("EnableBaseCycleConsolidation", false);
			}
			else
			{
				// Regular contracts write their own base billing settings unchanged.
				objSQLStatement.addZNDate("BaseNextBillingDate", BaseNextBillingDate);
				objSQLStatement.addZNDate("BaseLastBillingDate", BaseLastBillingDate);
				objSQLStatement.addZNInt("BaseBillingCycleID", BaseBillingCycleID);
				objSQLStatement.addZNDate("BaseBilledThruDateInitial", BaseBilledThruDateInitial);
				objSQLStatement.addBool("BaseArrears", BaseArrears);
				objSQLStatement.addInt("BasePreBillingNoDays", BasePreBillingNoDays);
				objSQLStatement.addInt("BasePreBillingNoMonths", BasePreBillingNoMonths);
				objSQLStatement.addBool("EnableBaseCycleConsolidation", EnableBaseCycleConsolidation);
			}

			objSQLStatement.addZNDate("BaseNextAccrualDate", BaseNextAccrualDate);
			objSQLStatement.addZNDate("BaseLastAccrualDate", BaseLastAccrualDate);
			objSQLStatement.addZNDate("BaseAccruedThruDateInitial", BaseAccruedThruDateInitial);
			objSQLStatement.addZNInt("BaseAccrualCycleID", BaseAccrualCycleID);
			objSQLStatement.addBool("Accrual", Accrual);
			objSQLStatement.addBool("AccrualAccountsLock", AccrualAccountsLocked);

			objSQLStatement.addBool("SumIndividualBaseRates", SumIndividualBaseRates);
			objSQLStatement.addCurrency("BaseRate", BaseRate);
			objSQLStatement.addInt("BaseRatePeriod", BaseRatePeriod);
			objSQLStatement.addInt("BaseRatePeriodType", (int) BaseRatePeriodType);

			objSQLStatement.addZNDate("OverageNextBillingDate", OverageNextBillingDate);
			objSQLStatement.addZNDate("OverageLastBillingDate", OverageLastBillingDate);
			objSQLStatement.addZNDate("OverageBilledThruDateInitial", OverageBilledThruDateInitial);
			objSQLStatement.addZNInt("OverageBillingCycleID", OverageBillingCycleID);
			objSQLStatement.addBool("BSABillForServices", BSABillForServices);
			// Labor and materials discounts are zeroed unless the contract bills for services.
			objSQLStatement.addZNDouble("BSALaborDiscount", BSABillForServices ? BSALaborDiscount : 0);
			objSQLStatement.addZNDouble("BSAMaterialsDiscount", BSABillForServices ? BSAMaterialsDiscount : 0);
			// The billing-discount trio is written only when the contract bills for services and
			// discount mode is on. Otherwise the discount, balance and mode are all stored as 0 or
			// false together.
			if (BSABillForServices && BSABillingdiscountMode)
			{
				objSQLStatement.addZNDouble("BSABillingDiscount", BSABillingDiscount);
				objSQLStatement.addCurrency("BSABillingDiscountBalance", BSABillingDiscountBalance);
				objSQLStatement.addBool("BSABillingdiscountMode", BSABillingdiscountMode);
			}
			else
			{
				objSQLStatement.addZNDouble("BSABillingDiscount", 0);
				objSQLStatement.addCurrency("BSABillingDiscountBalance", (currency)0);
				objSQLStatement.addBool("BSABillingdiscountMode", false);
			}
			// The rebill type is 0 for contracts that do not bill for services.
			objSQLStatement.addInt("BSARebillType", BSABillForServices ? BSARebillType : 0);

			objSQLStatement.addCurrency("BSAMinimumBalance", BSAMinimumBalance);
			objSQLStatement.addCurrency("BSAMinimumBilling", BSAMinimumBilling);
			objSQLStatement.addBool("TimeBlockBased", TimeBlockBased);

			objSQLStatement.addString("LeaseSchedule", LeaseSchedule);

			objSQLStatement.addBool("BaseRateScheduleIsRenewalType", BaseRateScheduleIsRenewalType);
			objSQLStatement.addZNDate("BaseRateScheduleStartDate", BaseRateScheduleStartDate);
			objSQLStatement.addBool("BaseRateScheduleStartDateType", (BaseRateScheduleStartDateType != 0));
			objSQLStatement.addZNDate("NextBaseIncreaseDate", NextBaseIncreaseDate);
			objSQLStatement.addZNInt("NextBaseScheduleDetailID", NextBaseScheduleDetailID);

			objSQLStatement.addBool("MGBaseRateScheduleIsRenewalType", MGBaseRateScheduleIsRenewalType);
			objSQLStatement.addZNDate("MGBaseRateScheduleStartDate", MGBaseRateScheduleStartDate);
			objSQLStatement.addBool("MGBaseRateScheduleStartDateType", (MGBaseRateScheduleStartDateType != 0));
			objSQLStatement.addZNDate("NextMGBaseIncreaseDate", NextMGBaseIncreaseDate);
			objSQLStatement.addZNInt("NextMGBaseScheduleDetailID", NextMGBaseScheduleDetailID);
			//Overage Schedule
			objSQLStatement.addBool("OvgRateScheduleIsRenewalType", OvgRateScheduleIsRenewalType);
			objSQLStatement.addZNDate("OvgRateScheduleStartDate", OvgRateScheduleStartDate);
			objSQLStatement.addInt("OvgRateScheduleStartDateType", OvgRateScheduleStartDateType);
			objSQLStatement.addZNDate("NextOvgIncreaseDate", NextOvgIncreaseDate);
			objSQLStatement.addZNInt("NextOvgScheduleDetailID", NextOvgScheduleDetailID);

			objSQLStatement.addBool("GroupInvoices", GroupInvoices);
			objSQLStatement.addString("PONumber", PONumber);

			objSQLStatement.addCurrency("MiscChargeAmount", MiscChargeAmount);
			objSQLStatement.addInt("MiscChargeTaxFlagID", MiscChargeTaxFlagID);
			objSQLStatement.addInt("MiscChargeTaxFlag", MiscChargeTaxFlag);
			objSQLStatement.addInt("MiscChargeBillCycleFlag", MiscChargeBillCycleFlag);
			objSQLStatement.addString("MiscChargeDescription", MiscChargeDescription);
			objSQLStatement.addZNInt("MiscChargeGLID", MiscChargeGLID);
			objSQLStatement.addZNInt("MiscChargeDeptID", MiscChargeDeptID);
			objSQLStatement.addBool("MiscContinuous", MiscContinuous);

			objSQLStatement.addString("Remarks", Remarks);
			objSQLStatement.addString("Message", Message);

			objSQLStatement.addBool("MessReqAcknowledgment", MessageRequireAcknowledgment);

			// UnearnedBalance is left out of the statement unless the contract bills for services,
			// so an update then leaves the stored column untouched.
			if (BSABillForServices)
			{
				objSQLStatement.addCurrency("UnearnedBalance", UnearnedBalance);
			}

			objSQLStatement.addBool("Bill", Bill);

			objSQLStatement.addZNDateTime("Activated", Activated);
			objSQLStatement.addZNDateTime("Terminated", Terminated);

			// Active is derived, not taken from a property: true only when Activated is set and
			// Terminated is not. A terminated contract is stored inactive even if it was
			// activated.
			objSQLStatement.addBool("Active", (!Basic.IsDateNull(Activated) && Basic.IsDateNull(Terminated)));

			objSQLStatement.addBool("Renewable", Renewable);
			objSQLStatement.addZNDate("Renewed", Renewed);
			objSQLStatement.addZNInt("RenewalCycleID", RenewalCycleID);

			objSQLStatement.addZNInt("ContractLeaseID", LeaseID);

			objSQLStatement.addInt("BranchID", BranchID);
			objSQLStatement.addInt("DivisionID", DivisionID);
			objSQLStatement.addInt("BalanceSheetGroupID", BalanceSheetGroupID);
			objSQLStatement.addZNInt("LeaseDivisionID", LeaseDivisionID);
			objSQLStatement.addZNInt("LeaseBalanceSheetGroupID", LeaseBalanceSheetGroupID);

			objSQLStatement.addZNInt("ExtendedTypeID", ExtendedTypeID);
			objSQLStatement.addBool("UseLeaseOnAllEquipment", UseLeaseOnAllEquipment);

			objSQLStatement.addZNInt("TermID", TermID);
			objSQLStatement.addZNInt("SalesRepID", SalesRepID);
			objSQLStatement.addZNInt("JobID", JobID);
			objSQLStatement.addZNInt("SLACodeID", SLACodeID);

			objSQLStatement.addZNInt("ChargeMethodID", ChargeMethodID);
			objSQLStatement.addZNInt("ChargeAccountID", ChargeAccountID);
			objSQLStatement.addBool("PooledUsageLimit", PooledUsageLimit);
			objSQLStatement.addBool("EnableAgentUsageAlert", EnableAgentUsageAlert);
			objSQLStatement.addZNInt("ContractAdjCodeID", ContractAdjCodeID);
			objSQLStatement.addZNInt("NoteID", NoteID);
			objSQLStatement.addInt("ContractStatusID", ContractStatusID);
			objSQLStatement.addZNInt("TerminationCodeID", TerminationCodeID);
			objSQLStatement.addString("OneTimeRemark", OneTimeRemark);
			objSQLStatement.addBool("PrintOneTimeRemark", PrintOneTimeRemark);
			objSQLStatement.addBool("IssueCredit", IssueCredit);
			objSQLStatement.addBool("EnableOverageCycleConsolidation", EnableOverageCycleConsolidation);

			// The clear flags add the column only when clearing. Without a flag the start date is
			// absent from the statement, so an update keeps the stored value.
			if (ClearBaseBillingStartDate)
			{
				objSQLStatement.addZNDate("BaseBillingStartDate", Basic.DateNull);
			}
			if (ClearOverageBillingStartDate)
			{
				objSQLStatement.addZNDate("OverageBillingStartDate", Basic.DateNull);
			}
			if (ClearBaseAccrualStartDate)
			{
				objSQLStatement.addZNDate("BaseAccrualStartDate", Basic.DateNull);
			}
			// The CPP columns are written only if they were loaded, so a contract loaded without
			// them does not overwrite the stored CPP values with defaults.
			if (CPPColumnsLoaded)
			{
				objSQLStatement.addInt("CPPMinimumPages", CPPMinimumPages);
				objSQLStatement.addDouble("CPPRate", CPPRate);
				objSQLStatement.addCurrency("CPPHardwareAmount", CPPHardwareAmount);
				objSQLStatement.addDouble("CPPServiceRate", CPPServiceRate);
			}

			//Reports
			objSQLStatement.addInt("ReportDefinitionGroupID", ReportDefinitionGroupID);
			objSQLStatement.addZNInt("ReportDefinitionContactID", ReportDefinitionContactID);
			objSQLStatement.addZNInt("ReportDefinitionDocSendMethodID", ReportDefinitionDocSendMethodID);
			objSQLStatement.addBool("ReportDefinitionUseContactWithServiceInvoices", ReportDefinitionUseContactWithServiceInvoices);
			objSQLStatement.addZNInt("OvgBillToReportDefinitionGroupID", OvgBillToReportDefinitionGroupID);
			objSQLStatement.addZNInt("OvgBillToReportDefinitionContactID", OvgBillToReportDefinitionContactID);
			objSQLStatement.addZNInt("OvgBillToReportDefinitionDocSendMethodID", OvgBillToReportDefinitionDocSendMethodID);
			objSQLStatement.addBool("OvgBillToReportDefinitionUseContactWithServiceInvoices", OvgBillToReportDefinitionUseContactWithServiceInvoices);

			// Audit columns are set on every save. GETDATE() is added as a prepared string, so the
			// server supplies the timestamp.
			objSQLStatement.addString("UpdatorID", DG.Environment.Common.AppUserName);
			objSQLStatement.addPreparedString("LastUpdate", "GETDATE()");

			//Save
			if (ContractID > Basic.IDNull)
			{
				// For an existing contract the ID used by child saves becomes the current ID, and
				// the UPDATE is limited to that one row.
				lTempContractID = _lngContractID;
				objSQLStatement.Where.Append("ContractID = [@ContractID]");
				objSQLStatement.Where.addInt("@ContractID", ContractID);
				Connection.ExecuteStatement(objSQLStatement, SQLStatement.StatementType.gsSQL_UPDATE);
			}
			else
			{
				// RemarksInternal, NoteFlag, CreatorID and CreateDate appear only in the INSERT,
				// so later saves never change them. The ContractID value is the counter taken at
				// allocation.
				objSQLStatement.addString("RemarksInternal", RemarksInternal);
				objSQLStatement.addInt("NoteFlag", _lNoteFlag);
				objSQLStatement.addInt("ContractID", lTempContractID);
				objSQLStatement.addString("CreatorID", DG.Environment.Common.AppUserName);
				objSQLStatement.addPreparedString("CreateDate", "GETDATE()");
				Connection.ExecuteStatement(objSQLStatement, SQLStatement.StatementType.gsSQL_INSERT);
			}

			//Save base rate sched
			if (ContractBaseSchedule != null)
			{
				// Schedules are saved after the contract row exists and are keyed by
				// lTempContractID, which is the new ID for an inserted contract.
				ContractBaseSchedule.Save(lTempContractID);
			}
			if (ContractOvgSchedule != null)
			{
				ContractOvgSchedule.Save(lTempContractID);
			}

			//MG Base schedule
			if (ContractMGBaseSchedule != null)
			{
				ContractMGBaseSchedule.Save(lTempContractID);
			}

			// Details
			List<int> lstIndexesToRemove = new List<int>();
			// Details are saved in collection order. A child detail needs its parent's
			// ContractDetailID, so the parent must be saved earlier in this loop or already have
			// an ID.
			for (int lngDetailIdx = 0; lngDetailIdx < Details.Count; lngDetailIdx++)
			{
				//RateSchedule
				if (Details[lngDetailIdx].ContractBaseSchedule == null && Details[lngDetailIdx].RecalcBaseScheduleDates)
				{
					// Sets the back reference before loading the detail's default schedule when it
					// is missing.
					if (Details[lngDetailIdx].ParentContract == null)
					{
						// Update reference.
						Details[lngDetailIdx].ParentContract = this;
					}
					Details[lngDetailIdx].ContractBaseSchedule_Load(true);
				}
				// Every detail gets the base pre-save step, including clean and deleted ones,
				// before the dirty check.
				RateSchedulePreSaveBase(Details[lngDetailIdx], Details[lngDetailIdx].ContractBaseSchedule);

				//Detail Equipment/items
				if (Details[lngDetailIdx].IsDirty || Details[lngDetailIdx].ContractDetailID == 0)
				{
					// A detail is written when it is dirty or has no ID yet (ContractDetailID 0),
					// and only if it is not marked deleted.
					if (Details[lngDetailIdx].Deleted == false)
					{
						//***If Details[lngDetailIdx].Saving is true then we are here doing this from an EAEquipment save
						// so that we don't say it is a problem that we are saving an ESLm, parentdetail that has
						// already been deleted.  This is for RFE#30181 Case delete and misc/service charge
						// delete are the two instances you must pay attention to.
						Details[lngDetailIdx].Saving = true;


						//Meter Group Creation For Standalone

						if (Details[lngDetailIdx].GetStartMeterReadingGroup() != null)
						{
							// Meter groups are saved only for contracts that do not bill for
							// services, and only when dirty. They are saved before the detail row
							// so the returned group IDs go into StartMeterReadingGroupID and
							// EndMeterReadingGroupID.
							if (BSABillForServices == false)
							{
								if (Details[lngDetailIdx].GetStartMeterReadingGroup().IsDirty)
								{
									Details[lngDetailIdx].GetStartMeterReadingGroup().ReferenceID = lTempContractID;
									// The reference is built from the contract number, for example
									// major "1234" and minor "01" give "1234-01 : Start".
									Details[lngDetailIdx].GetStartMeterReadingGroup().Reference = ContractMajor + "-" + ContractMinor + " : Start";
									Details[lngDetailIdx].GetStartMeterReadingGroup().MeterSourceID = (int)CoMTMeterSource.ENUM.MTMeterSourceContract;
									Details[lngDetailIdx].StartMeterReadingGroupID = Details[lngDetailIdx].GetStartMeterReadingGroup().Save(true, false, true);
								}
							}
						}

						if (Details[lngDetailIdx].GetEndMeterReadingGroup() != null)
						{
							if (BSABillForServices == false)
							{
								if (Details[lngDetailIdx].GetEndMeterReadingGroup().IsDirty)
								{
									Details[lngDetailIdx].GetEndMeterReadingGroup().ReferenceID = lTempContractID;
									Details[lngDetailIdx].GetEndMeterReadingGroup().Reference = ContractMajor + "-" + ContractMinor + " : End";
									Details[lngDetailIdx].GetEndMeterReadingGroup().MeterSourceID = (int)CoMTMeterSource.ENUM.MTMeterSourceContract;
									// The end group gets the same reference pattern with " : End",
									// and the ID returned by Save becomes the detail's end group
									// ID.
									Details[lngDetailIdx].EndMeterReadingGroupID = Details[lngDetailIdx].GetEndMeterReadingGroup().Save(true, false, true);
								}
							}
						}

						objSQLStatement.Reset("SCContractDetails");

						objSQLStatement.addInt("ContractID", lTempContractID);
						objSQLStatement.addZNInt("EquipmentID", Details[lngDetailIdx].EquipmentID);
						objSQLStatement.addZNInt("ItemID", Details[lngDetailIdx].ItemID);
						objSQLStatement.addString("Description", Details[lngDetailIdx].ItemDesc);
						// Location remarks are kept only for details without equipment. Equipment
						// details store an empty string.
						objSQLStatement.addString("LocationRemarks", (Details[lngDetailIdx].EquipmentID == Basic.IDNull ? Details[lngDetailIdx].LocationRemarks : ""));
						objSQLStatement.addDouble("Quantity", Details[lngDetailIdx].Quantity);
						objSQLStatement.addCurrency("UnitBaseRate", Details[lngDetailIdx].UnitBaseRate);
						// The detail base rate is rounded to currency precision before storing.
						objSQLStatement.addZNCurrency("BaseRate", Numeric.RoundCurrency((currency)(double) Details[lngDetailIdx].BaseRate));
                        objSQLStatement.addBool("BaseRateScheduleIsRenewalType", Details[lngDetailIdx].BaseRateScheduleIsRenewalType);
                        objSQLStatement.addZNDate("BaseRateScheduleStartDate", Details[lngDetailIdx].BaseRateScheduleStartDate);
                        objSQLStatement.addInt("BaseRateScheduleStartDateType", Details[lngDetailIdx].BaseRateScheduleStartDateType);
                        objSQLStatement.addZNDateTime("NextBaseIncreaseDate", Details[lngDetailIdx].NextBaseIncreaseDate);
                        objSQLStatement.addZNInt("NextBaseScheduleDetailID", Details[lngDetailIdx].NextBaseScheduleDetailID);

						//"MeterStart"
						objSQLStatement.addZNInt("StartMeterReadingGroupID", Details[lngDetailIdx].StartMeterReadingGroupID);
						objSQLStatement.addZNDate("StartMeterReadingDate", Details[lngDetailIdx].StartMeterReadingDate);
						//"MeterEnd"
						objSQLStatement.addZNInt("EndMeterReadingGroupID", Details[lngDetailIdx].EndMeterReadingGroupID);
						objSQLStatement.addZNDate("EndMeterReadingDate", Details[lngDetailIdx].EndMeterReadingDate);


						objSQLStatement.addZNDate("StartDate", Details[lngDetailIdx].StartDate);
						objSQLStatement.addZNDate("BillStartDate", Details[lngDetailIdx].BillStartDate);
						objSQLStatement.addZNDate("EndDate", Details[lngDetailIdx].EndDate);
						objSQLStatement.addZNDate("BillEndDate", Details[lngDetailIdx].BillEndDate);

						//Proration Details
						objSQLStatement.addBool("ProrateStart", Details[lngDetailIdx].ProrateStart);
						objSQLStatement.addBool("ProrateStartBillNow", Details[lngDetailIdx].ProrateStartBillNow);
						objSQLStatement.addBool("ProrateStartAutoCalc", Details[lngDetailIdx].ProrateStartAutoCalc);
						objSQLStatement.addCurrency("ProrateStartAmount", Details[lngDetailIdx].ProrateStartAmount);

						objSQLStatement.addBool("ProrateEnd", Details[lngDetailIdx].ProrateEnd);
						objSQLStatement.addBool("ProrateEndBillNow", Details[lngDetailIdx].ProrateEndBillNow);
						objSQLStatement.addBool("ProrateEndAutoCalc", Details[lngDetailIdx].ProrateEndAutoCalc);
						objSQLStatement.addCurrency("ProrateEndAmount", Details[lngDetailIdx].ProrateEndAmount);

						objSQLStatement.addInt("LocationID", Details[lngDetailIdx].LocationID);
						objSQLStatement.addBool("SyncLocationAddress", Details[lngDetailIdx].SyncLocationAddress);
						objSQLStatement.addString("Address", Details[lngDetailIdx].Address);
						objSQLStatement.addString("City", Details[lngDetailIdx].City);
						objSQLStatement.addString("State", Details[lngDetailIdx].State);
						objSQLStatement.addString("Zip", Details[lngDetailIdx].Zip);
						objSQLStatement.addString("Country", Details[lngDetailIdx].Country);

						// The detail's own tax code is kept if any individual-tax-code flag is set
						// (contract, overage bill-to or lease). Otherwise 0 is written.
						objSQLStatement.addZNInt("TaxCodeID", (UseIndividualTaxCodes || OvgBillToUseIndividualTaxCodes || LeaseUseIndividualTaxCodes ? Details[lngDetailIdx].TaxCodeID : (int) 0));
						objSQLStatement.addZNInt("TaxExemptCodeID", Details[lngDetailIdx].TaxExemptCodeID);
						objSQLStatement.addBool("Taxable", Details[lngDetailIdx].Taxable);
						objSQLStatement.addBool("OverrideTaxable", Details[lngDetailIdx].OverrideTaxable);

						objSQLStatement.addInt("BranchID", Details[lngDetailIdx].BranchID);
						objSQLStatement.addInt("DivisionID", Details[lngDetailIdx].DivisionID);
						objSQLStatement.addInt("BalanceSheetGroupID", Details[lngDetailIdx].BalanceSheetGroupID);
						objSQLStatement.addZNInt("NoteID", Details[lngDetailIdx].NoteID);
						objSQLStatement.addInt("NoteFlag", Details[lngDetailIdx].NoteFlag);

						if (Details[lngDetailIdx].UseContractLease)
						{
							// The lease balance sheet group is stored only for details that use
							// the contract lease.
							objSQLStatement.addZNInt("LeaseBalanceSheetGroupID", Details[lngDetailIdx].LeaseBalanceSheetGroupID);
						}
						else
						{
							objSQLStatement.addZNInt("LeaseBalanceSheetGroupID", Basic.IDNull);
						}

						objSQLStatement.addZNInt("BillCodeID", Details[lngDetailIdx].BillCodeID);
						objSQLStatement.addZNInt("SLACodeID", Details[lngDetailIdx].SLACodeID);

						objSQLStatement.addBool("UseContractLease", Details[lngDetailIdx].UseContractLease);
						objSQLStatement.addZNInt("TerminationCodeID", Details[lngDetailIdx].TerminationCodeID);

						objSQLStatement.addZNInt("BaseDistributionCodeID", Details[lngDetailIdx].BaseDistributionCodeID);

						objSQLStatement.addZNDate("BaseBilledThruDateInitial", Details[lngDetailIdx].BaseBilledThruDateInitial);
						objSQLStatement.addZNDate("BaseAccruedThruDateInitial", Details[lngDetailIdx].BaseAccruedThruDateInitial);
						objSQLStatement.addZNDate("OverageBilledThruDateInitial", Details[lngDetailIdx].OverageBilledThruDateInitial);

						objSQLStatement.addInt("ContractDetailTypeID", Details[lngDetailIdx].ContractDetailTypeID);
						objSQLStatement.addDouble("DetailInstance", Details[lngDetailIdx].DetailInstance);

						// A parent reference without a parent ID throws AssertionFailedException
						// inside the transaction, which ends the save with a rollback.
						if (!(Details[lngDetailIdx].ParentContractDetail == null))
						{
							if (Details[lngDetailIdx].ParentContractDetail.ContractDetailID != Basic.IDNull)
							{
								objSQLStatement.addInt("ParentContractDetailID", Details[lngDetailIdx].ParentContractDetail.ContractDetailID);
								//update database here to avoid research of records we already are adding.
								if (Details[lngDetailIdx].ParentContractDetailID == Basic.IDNull)
								{
									// The parent ID is copied onto the child only when the child
									// has none yet.
									Details[lngDetailIdx].ParentContractDetailID = Details[lngDetailIdx].ParentContractDetail.ContractDetailID;
								}
							}
							else
							{
								throw new AssertionFailedException("The detail has a parent reference but the parent has no ContractDetailID");
							}
						}

						objSQLStatement.addBool("CombineWithParentBaseAmount", Details[lngDetailIdx].CombineWithParentBaseAmount);

						//Sublease
						if (Details[lngDetailIdx].ContractDetailTypeID == (int) ENUM.CONTRACTDETAILTYPES.CONTRACTDETAILTYPESUBLEASEDETAIL)
						{
							objSQLStatement.addZNString("SubLeaseMajor", Details[lngDetailIdx].SubLeaseNumberMajor);
							objSQLStatement.addZNString("SubLeaseMinor", Details[lngDetailIdx].SubLeaseNumberMinor);
							objSQLStatement.addZNString("SubLeaseNumber", Details[lngDetailIdx].SubLeaseNumber);
							objSQLStatement.addZNInt("LeaseTerm", Details[lngDetailIdx].LeaseMonthlyTerms);
							objSQLStatement.addZNDate("LeasePaymentStartDate", Details[lngDetailIdx].LeasePaymentStartDate);
							objSQLStatement.addZNDate("LeasePaymentEndDate", Details[lngDetailIdx].LeasePaymentEndDate);
							objSQLStatement.addZNCurrency("LeaseRate", Details[lngDetailIdx].LeaseRate);
							objSQLStatement.addZNDouble("LeaseRateFactor", Details[lngDetailIdx].LeaseRateFactor);
							objSQLStatement.addZNDouble("LeaseInterestRate", Details[lngDetailIdx].LeaseInterestRate);
							objSQLStatement.addZNCurrency("LeaseFinancedAmount", (currency)Details[lngDetailIdx].LeaseAmountFinanced);
							objSQLStatement.addZNCurrency("LeasePaymentAmount", (currency)Details[lngDetailIdx].LeasePaymentAmount);
							objSQLStatement.addZNInt("LeaseTerminationCodeID", Details[lngDetailIdx].LeaseTerminationCodeID);
                            objSQLStatement.addString("AssetNumber", Details[lngDetailIdx].AssetNumber);
                        }

						// A live lease detail is linked through ContractLeaseDetailID. The
						// detail's own LeaseDetailID is preferred, and the lease detail object's
						// ID is the fallback.
						if (!(Details[lngDetailIdx].LeaseDetail == null || Details[lngDetailIdx].LeaseDetail.Deleted))
						{
							//Update - non-sublease version
							if (Details[lngDetailIdx].LeaseDetailID != Basic.IDNull)
							{
								objSQLStatement.addZNInt("ContractLeaseDetailID", Details[lngDetailIdx].LeaseDetailID);
							}
							else
							{
								objSQLStatement.addZNInt("ContractLeaseDetailID", Details[lngDetailIdx].LeaseDetail.LeaseDetailID);
							}
						}

						objSQLStatement.addString("UpdatorID", DG.Environment.Common.AppUserName);
						objSQLStatement.addPreparedString("LastUpdate", "GETDATE()");

						// A positive ContractDetailID means UPDATE, keyed by both contract and
						// detail ID. Otherwise the detail is inserted and the ID returned by the
						// insert is stored on it, for the meter, schedule, limit and charge saves
						// below.
						if (Details[lngDetailIdx].ContractDetailID > 0)
						{
							objSQLStatement.Where.Append("ContractID = [@ContractID] AND ContractDetailID = [@ContractDetailID]");
							objSQLStatement.Where.addInt("@ContractID", ContractID);
							objSQLStatement.Where.addInt("@ContractDetailID", Details[lngDetailIdx].ContractDetailID);
							Connection.ExecuteStatement(objSQLStatement, SQLStatement.StatementType.gsSQL_UPDATE);
						}
						else
						{
							objSQLStatement.addString("CreatorID", DG.Environment.Common.AppUserName);
							objSQLStatement.addPreparedString("CreateDate", "GETDATE()");
							Details[lngDetailIdx].ContractDetailID = Connection.ExecuteStatement(objSQLStatement, SQLStatement.StatementType.gsSQL_INSERT, true);
						}

						// Custom properties are handled only when the registry flag is on and
						// properties were created for the detail. A null TGProperties then means
						// unlink: the tracking config link is updated with Basic.IDNull.
						if (Core.GetRegValueEZBool(Core.REG_SUBKEY_ENUM.PPV_Administration, "EnableCustomProperties"))
						{
							if (Details[lngDetailIdx].CreateTGPropertiedCalled)
							{
								if (Details[lngDetailIdx].TGProperties != null)
								{
									Details[lngDetailIdx].TGProperties.Parent = Details[lngDetailIdx];
									Details[lngDetailIdx].TGProperties.Save();
								}
								else
								{
									//really attempting to delete since TGProperties is set to 'Nothing' here
									objTG = new CoTG();
                                        objTG.UpdateTrackingConfigLink(Basic.IDNull, Details[lngDetailIdx].ContractDetailID, ((int) ENUMS.OBJECT_TYPES.DSCCONTRACTDETAIL));
                                    objTG = null;
								}
							}
						}

						//System can create these so do not assume to delete anything since we will be sending a Nothing in
						// as the EndGroupID
						//"MeterEnd"
						if (Details[lngDetailIdx].EndMeterReadingGroupIDToBeDeleted != Basic.IDNull)
						{
							if (Details[lngDetailIdx].EndMeterReadingGroupIDToBeDeleted != Basic.IDNull)
							{
								int tempEndMeterReadingGroupID = Details[lngDetailIdx].EndMeterReadingGroupIDToBeDeleted;
								CoMTMeterReadingGroup objMeterGroup = new CoMTMeterReadingGroup();
                                objMeterGroup.Delete(ref tempEndMeterReadingGroupID);
                                objMeterGroup = null;
                            }
                        }
						else if (Details[lngDetailIdx].EndMeterReadingGroupIDToBeDeCoupled != Basic.IDNull)
						{
							//This will always be the end for a group for a an equipment/item
							objSQLStatement.Reset("MTMeterReadingGroups");
							// A decoupled group stays in MTMeterReadingGroups with a reference
							// marking it as removed from the contract.
							objSQLStatement.addString("Reference", ContractMajor + "-" + ContractMinor + " : End [Removed from contract]");
							objSQLStatement.Where.Append("MeterReadingGroupID = [@MeterReadingGroupID] ");
							objSQLStatement.Where.addInt("@MeterReadingGroupID", Details[lngDetailIdx].EndMeterReadingGroupIDToBeDeCoupled);
							Connection.ExecuteStatement(objSQLStatement, SQLStatement.StatementType.gsSQL_UPDATE);
						}
						else if (Details[lngDetailIdx].EndMeterReadingGroupIDToBeDeCoupledAndInvalidated != Basic.IDNull)
						{
							//This will always be the end for a group for a an equipment/item
							objSQLStatement.Reset("MTMeterReadingGroups");
							objSQLStatement.addString("Reference", ContractMajor + "-" + ContractMinor + " : End [Removed from contract]");
							objSQLStatement.addBool("Isvalid", false);
							objSQLStatement.Where.Append("MeterReadingGroupID = [@MeterReadingGroupID] ");
							objSQLStatement.Where.addInt("@MeterReadingGroupID", Details[lngDetailIdx].EndMeterReadingGroupIDToBeDeCoupledAndInvalidated);
							Connection.ExecuteStatement(objSQLStatement, SQLStatement.StatementType.gsSQL_UPDATE);

							//Check for overage items in the plan - these sht be zeroed out / removed / not accrued or billed
							objSQLStatement.Reset("MTMeterReadings");
							// Readings in an invalidated group are zeroed and flagged invalid and
							// not valid for billing.
							objSQLStatement.addZNDouble("Actual", 0);
							objSQLStatement.addBool("Isvalid", false);
							objSQLStatement.addBool("IsValidForBilling", false);
							objSQLStatement.Where.Append("MeterReadingGroupID = [@MeterReadingGroupID] ");
							objSQLStatement.Where.addInt("@MeterReadingGroupID", Details[lngDetailIdx].EndMeterReadingGroupIDToBeDeCoupledAndInvalidated);
							Connection.ExecuteStatement(objSQLStatement, SQLStatement.StatementType.gsSQL_UPDATE);
						}

						//Standalone - RateSchedule
						if (Details[lngDetailIdx].ContractBaseSchedule != null)
						{
							// The detail schedule is saved after the detail row, since it needs
							// the ContractDetailID that an insert has just assigned.
							Details[lngDetailIdx].ContractBaseSchedule.Save(lTempContractID, Details[lngDetailIdx].ContractDetailID);
						}

						// Detail item limits if available
						if (Details[lngDetailIdx].get_ContractDetailItemLimits(false) != null)
						{
							// The getter is called with false both times. Limits are saved only
							// when it returns an object.
							Details[lngDetailIdx].get_ContractDetailItemLimits(false).SaveForContractDetail(lTempContractID, Details[lngDetailIdx].ContractDetailID);
						}

						// Detail Misc. Charges
						Details[lngDetailIdx].ContractDetailMiscCharges.Save(Details[lngDetailIdx].ContractDetailID);
					}
				}
				// Deleted child details are removed right away in this loop, whether or not they
				// are dirty. References from proposal and billing equipments are nulled first.
				// Note rows go before notes, and both before the detail row, because their
				// subqueries read NoteID from that detail row.
				if (Details[lngDetailIdx].Deleted == true && Details[lngDetailIdx].IsChild == true)
				{
					objSQLString.Reset();
					objSQLString.Append("\r\nUPDATE SCProposalEquipments SET ParentSCContractDetailID = NULL WHERE ParentSCContractDetailID = [@ContractDetailID]");
					objSQLString.Append("\r\nUPDATE SCBillingEquipments SET ParentSCContractDetailID = NULL WHERE ParentSCContractDetailID = [@ContractDetailID]");
					objSQLString.Append("\r\nDELETE FROM SCContractDetailMeters WHERE ContractDetailID = [@ContractDetailID]");
					objSQLString.Append("\r\nDELETE FROM SCContractScheduleRates WHERE ParentDetailID = [@ContractDetailID] AND ScheduleType = 3 AND ContractID = [@ContractID]");
					objSQLString.Append("\r\nDELETE FROM SCContractDetailMiscCharges WHERE ContractDetailID = [@ContractDetailID]");
					objSQLString.Append("\r\nDELETE FROM SCContractDetailNoteDetails WHERE NoteID IN ( SELECT NoteID FROM SCContractDetails WHERE ContractDetailID = [@ContractDetailID] )");
					objSQLString.Append("\r\nDELETE FROM SCContractDetailNotes WHERE NoteID IN ( SELECT NoteID FROM SCContractDetails WHERE ContractDetailID = [@ContractDetailID] )");
					objSQLString.Append("\r\nDELETE FROM SCContractDetails WHERE ContractDetailID = [@ContractDetailID] ");
					// Both parameters are bound once and shared by every statement in the batch.
					objSQLString.addInt("@ContractDetailID", Details[lngDetailIdx].ContractDetailID);
					objSQLString.addInt("@ContractID", lTempContractID);
					Connection.ExecuteSQLString(objSQLString);
					//Added here, can not be deleted b4. service equipment was reinserted b/c it is deleted 1st b4 parent. doing 2 loops does not handle this scenario
				}
				else if (Details[lngDetailIdx].Deleted == true && Details[lngDetailIdx].IsChild == false)
				{
					// Deleted parent details are only queued here and removed after the loop. The
					// Details collection itself is not changed, so the queued indexes stay valid.
					lstIndexesToRemove.Add(lngDetailIdx);
				}
			}

			// Each queued detail has its references nulled in billing, accrual, proposal, meter
			// and call tables, then its dependent rows and the detail row are deleted, in the same
			// order as the child case.
			for (int i = 0; i < lstIndexesToRemove.Count; i++)
			{
				objSQLString.Reset();
				objSQLString.Append("\r\nUPDATE SCBillingEquipments SET SCContractDetailID = NULL WHERE SCContractDetailID = [@ContractDetailID]");
				objSQLString.Append("\r\nUPDATE SCAccrualEquipments SET SCContractDetailID = NULL WHERE SCContractDetailID = [@ContractDetailID]");
				objSQLString.Append("\r\nUPDATE SCProposalEquipments SET SCContractDetailID = NULL WHERE SCContractDetailID = [@ContractDetailID]");
				objSQLString.Append("\r\nUPDATE SCProposalMeters SET SCContractDetailID = NULL WHERE SCContractDetailID = [@ContractDetailID]");
				objSQLString.Append("\r\nUPDATE SCBillingMeters SET SCContractDetailID = NULL WHERE SCContractDetailID = [@ContractDetailID]");
				objSQLString.Append("\r\nUPDATE SCAccrualMeters SET SCContractDetailID = NULL WHERE SCContractDetailID = [@ContractDetailID]");
				objSQLString.Append("\r\nUPDATE SCCalls SET ContractDetailID = NULL WHERE ContractDetailID = [@ContractDetailID]");
				objSQLString.Append("\r\nDELETE FROM SCContractDetailMeters WHERE ContractDetailID = [@ContractDetailID]");
				objSQLString.Append("\r\nDELETE FROM SCContractScheduleRates WHERE ParentDetailID = [@ContractDetailID] AND ScheduleType = 3 AND ContractID = [@ContractID]");
				objSQLString.Append("\r\nDELETE FROM SCContractDetailMiscCharges WHERE ContractDetailID = [@ContractDetailID]");
				objSQLString.Append("\r\nDELETE FROM SCContractDetailNoteDetails WHERE NoteID IN ( SELECT NoteID FROM SCContractDetails WHERE ContractDetailID = [@ContractDetailID] )");
				objSQLString.Append("\r\nDELETE FROM SCContractDetailNotes WHERE NoteID IN ( SELECT NoteID FROM SCContractDetails WHERE ContractDetailID = [@ContractDetailID] )");
				objSQLString.Append("\r\nDELETE FROM SCContractDetails WHERE ContractDetailID = [@ContractDetailID] ");
				objSQLString.addInt("@ContractDetailID", Details[lstIndexesToRemove[i]].ContractDetailID);
				objSQLString.addInt("@ContractID", lTempContractID);
				Connection.ExecuteSQLString(objSQLString);
			}

			//Resolve previous lease information
			if (blnDeleteSubLeases)
			{
				ContractLease.Delete(ContractID, ContractLease.LeaseID);
			}

			//Save availableMeters Collection
			if (Details.AvailableMeters != null)
			{
				// Available meters are saved whenever the collection exists, regardless of the
				// contract type.
				Details.AvailableMeters.Save();
			}

			//Meters   if contract has a countertype then we do not want meters
			if (_oContractMeterGroups != null && BSABillForServices == false)
			{
				// Contract meter groups are skipped for contracts that bill for services. The ID
				// is passed by ref along with the contract's date and cycle settings.
				_oContractMeterGroups.Save(ref lTempContractID, StartDate, OverageLastBillingDate, ExpDate, OverageBillingCycleID, RenewalCycleID, OverageBillingStartDate, false);
			}

			// Misc Charges from defaults
			if (_oContractMiscCharges != null)
			{
				_oContractMiscCharges.Save(lTempContractID);
			}

			//Overage minimums
			if (_oContractOverageMinimums != null)
			{
				// Overage minimums are saved through a separate method, only when the collection
				// was created.
				ContractOverageMinimumSave(lTempContractID);
			}

			//set contract here
			_lTempContractID = lTempContractID;

			//For CAN-00043861, gets saved within the system Gen block.
			if (Core.GetRegValueEZBool(Core.REG_SUBKEY_ENUM.PPV_Administration, "EnableCustomProperties") && _bCreateTGPropertiesCalled)
			{
				// A null TGProperties with the flag on means unlink, as for details, using the
				// contract object type.
				if (TGProperties != null)
				{
					TGProperties.Parent = this;
					TGProperties.Save();
				}
				else
				{
					//really attempting to delete since TGProperties is set to 'Nothing' here
					objTG = new CoTG();
                        objTG.UpdateTrackingConfigLink(Basic.IDNull, lTempContractID, ((int) ENUMS.OBJECT_TYPES.SCMCONTRACT));
                    objTG = null;
				}
			}
			//item limits
			if (_oContractItemLimits != null)
			{
				// Item limits are saved only when the collection was created.
				_oContractItemLimits.SaveForContract(lTempContractID);
			}

			// The ID is assigned before commit. If the transaction is later rolled back, the
			// finally block restores the value captured on entry.
			_lngContractID = lTempContractID;
			functionReturnValue = lTempContractID;

			objSQLStatement = null;
			objSQLString = null;

			// If the contract number has changed then rename any custom distribution code names that were using tags
			if (ContractNumberPlaceHolder != ContractNumber)
			{
				// Renaming custom distribution code names runs inside the transaction, only when
				// ContractNumber differs from ContractNumberPlaceHolder.
				ReplaceCustomDistributionCodeNames(ContractNumberPlaceHolder, ContractNumber);
			}


			//Commit on the last one opened
			Connection.CommitTrans("CoSCContractSaveSCContracts", ref blnTransNotOpen);
		}
		finally
		{
			if (blnTransNotOpen)
			{
				// The rollback and the ID restore run only while the flag is still set. An
				// exception thrown before BeginTrans leaves it false, so neither runs.
				Connection.RollbackTrans("CoSCContractSaveSCContracts", blnTransNotOpen);
				_lngContractID = lngOrigContractID;
			}
		}

		return functionReturnValue;
	}
    }
}
