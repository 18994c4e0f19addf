/*
 * Posts the void of a service-contract billing inside one database transaction and returns the ID
 * of the new credit-memo invoice. When asked, it first rolls contract and meter-group billing
 * schedules back to the values recorded on the original billing. It then copies the original
 * invoice into a negated credit memo and re-checks delayed tax against a fresh calculation. Next
 * it writes void copies of the billing's child rows (contracts, cycle charges, distributions, misc
 * charges, equipment, overage minimums, tax details) keyed to the new invoice ID. A stored
 * procedure finishes the void in the database, after which the void link, notes and remarks are
 * saved and the given accruals are voided; third-party tax is settled from handlers added for
 * after commit and after rollback.
 */
using System;
using DG.DB;
using DG.EA.BL;
using DG.Environment;
using DG.Common.Diagnostics;

namespace DG.EA.BL
{
	internal partial class SCBillings
	{
		// ***********************************************************************
		/// <summary>
		/// Method that posts a billing void.
		/// </summary>
		/// <param name="b">Billing to be voided.</param>
		/// <param name="blnReset">Flag indicating whether the original billing should be reset for rebilling.</param>
		/// <param name="lngVoidID">Unique identifier of the void to associate with the billing void.</param>
		/// <param name="oAccruals">New accruals to be voided with this billing void.</param>
		/// <param name="sVoidNotes">Notes to be saved to record for void.</param>
		/// <param name="sVoidRemarks">Remarks to be saved to record for void.</param>
		/// <returns>The ID of the new void invoice.</returns>
		// ***********************************************************************
		public static int SC_PostVoidBilling(CoSCBilling b, Boolean blnReset, int lngVoidID, CoSCQAccrual[] oAccruals, String sVoidNotes, String sVoidRemarks)
		{
			//initialize
			int lngInvoiceID = 0;
			// Running DetailID for ARInvoiceTaxDetails rows. It is incremented once per saved tax
			// distribution across all tax details, so numbering starts at 1 and never restarts per
			// authority.
			int lngDetailID = 0;
			// Holds the current contract's ContractDetailID while its child rows are written. The
			// base, lease, equipment and overage-minimum rows use it, while the cycle-charge and
			// misc-charge rows use the loop position i + 1 instead.
			int lngContractDetailID = 0;
            // ID returned for the most recently inserted SCBillingEquipments row. The equipment's
            // base-cycle-charge and misc-charge rows take it as their BillingEquipmentID, so it
            // must be assigned before those inner loops run.
            int iVoidBillingEquipID = DG.DB.Utils.Basic.IDNull;
            // Passed by reference to BeginTrans and CommitTrans, which can change it. The finally
            // block, which runs on normal and exceptional exit alike, calls RollbackTrans only
            // when it is true.
            bool blnCommitted = false;

            // bTaxChanged decides whether the credit memo carries the negated original tax or the
            // billing's current TaxDetails total. curDiff keeps the absolute difference so the
            // after-commit handler can log it.
            bool bTaxChanged = false;
            currency curDiff = 0;
            // The tax cross-check runs only when the billing has tax details and the engine
            // reports delayed calculation. Otherwise bTaxChanged stays false and the original tax
            // is simply negated below.
            if (b.TaxDetails != null) {
                if (TaxEngine.EngineCalcDelayed(b)) {
                    currency curTax = b.TaxDetails.TotalTax;
                    // Recalculates tax for the same billing so it can be compared against the
                    // total already stored on b.TaxDetails.
                    currency curSysCalcTax = TaxEngine.CalcTax(b);

                    curDiff = Math.Abs(curTax - curSysCalcTax);
                    // Differences up to 0.004 are treated as rounding and ignored. Example: stored
                    // 10.00 against recalculated 10.01 gives 0.01, which sets the flag; 10.000
                    // against 10.003 gives 0.003, which does not.
                    if (curDiff > 0.004) {
                        bTaxChanged = true;
                    }
                }
            }

            //make sure yearly functionality resets before saving
            for (int i = 0; i < b.Contracts.Count; i++) {
                // Runs before the transaction starts, for every contract on the billing, so no
                // overage distribution groups are carried into the saves that follow.
                b.Contracts[i].OverageDistributionGroups.Clear();
            }
                

            // Everything from here to CommitTrans shares one transaction named SC_PostBilling. The
            // same name is used for the commit and for the rollback in finally.
            try
            {
                // Starts the transaction before any write, including the optional reset SQL, so
                // the reset, the credit memo and all child rows form one unit of work.
                Connection.BeginTrans("SC_PostBilling", ref blnCommitted);

                #region "Create Void Invoice"

                //Reset if called for
                if (blnReset)
                {
                    // The reset batch holds three UPDATE statements keyed by the original invoice:
                    // base schedule fields on SCContracts, overage schedule fields on SCContracts,
                    // and overage fields on SCContractMeterGroups. Each copies the non-adjusted
                    // dates and cycle values saved on the original billing back to the live
                    // record, and ISNULL keeps the live value wherever the billing column is null.
                    SQLString sqlReset = new SQLString();
                    sqlReset.Reset();
                    // Only contract rows whose billing entry was not a prorate bill-now
                    // (ProrateBillNow = 0, or ProrateBillNowOverages = 0 for overages) and has a
                    // To date are touched. Both contract updates also reactivate the contract and
                    // clear termination. Status becomes the proposal status when a proposal
                    // references the original invoice. Otherwise it reverts to
                    // PrevContractStatusID only if the status has not changed since billing, and
                    // is kept if it has.
                    sqlReset.Append(@"
UPDATE c SET BaseNextBillingDate = bc.NonAdjustedBaseNextBillingDate, BaseLastBillingDate = bc.NonAdjustedBaseLastBillingDate, 
BaseBillingCycleID = ISNULL(bc.BaseBillingCycleID, c.BaseBillingCycleID), 
BaseRate = ISNULL(bc.CurNonAdjustedBaseAmount, c.BaseRate) , 
BaseRatePeriod = ISNULL(bc.BaseRatePeriod, c.BaseRatePeriod) , 
BaseRatePeriodType = ISNULL(bc.BaseRatePeriodType, c.BaseRatePeriodType) , 
BaseBillingStartDate = ISNULL(bc.NonAdjustedBaseBillingStartDate, c.BaseBillingStartDate) , 
Terminated = NULL ,Active = 1, TerminationCodeID = NULL, 
ContractStatusID = CASE WHEN p.InvoiceID IS NOT NULL THEN [@ProposalStatus] WHEN bc.ContractStatusID = c.ContractStatusID THEN bc.PrevContractStatusID ELSE c.ContractStatusID END 
FROM SCContracts c 
   INNER JOIN SCBillingContracts bc ON bc.ContractID = c.ContractID AND bc.InvoiceID = [@InvoiceID] AND bc.ProrateBillNow = 0 AND bc.BaseToDate IS NOT NULL 
   LEFT JOIN SCProposals p ON p.InvoiceID = [@InvoiceID] 
UPDATE c SET OverageNextBillingDate = bc.NonAdjustedOverageNextBillingDate,
OverageLastBillingDate = bc.NonAdjustedOverageLastBillingDate,
OverageBillingCycleID = ISNULL(bc.OverageBillingCycleID, c.OverageBillingCycleID),
OverageBillingStartDate = ISNULL(bc.NonAdjustedOverageBillingStartDate, c.OverageBillingStartDate) , 
Terminated = NULL ,Active = 1, TerminationCodeID = NULL, 
ContractStatusID = CASE WHEN p.InvoiceID IS NOT NULL THEN [@ProposalStatus] WHEN bc.ContractStatusID = c.ContractStatusID THEN bc.PrevContractStatusID ELSE c.ContractStatusID END 
FROM SCContracts c 
   INNER JOIN SCBillingContracts bc ON bc.ContractID = c.ContractID AND bc.InvoiceID = [@InvoiceID] AND bc.ProrateBillNowOverages = 0 AND bc.OverageToDate IS NOT NULL 
   LEFT JOIN SCProposals p ON p.InvoiceID = [@InvoiceID] 
UPDATE c SET OverageNextBillingDate = bc.NonAdjustedOverageNextBillingDate,
OverageLastBillingDate = bc.NonAdjustedOverageLastBillingDate,
OverageBillingCycleID = bc.OverageBillingCycleID 
FROM SCContractMeterGroups c 
   INNER JOIN SCBillingMeterGroups bc ON bc.ContractMeterGroupID = c.ContractMeterGroupID AND bc.InvoiceID = [@InvoiceID] AND bc.OverageToDate IS NOT NULL 
                  
");
                    // [@InvoiceID] is the original invoice being voided (b.ApplyToID), not the new
                    // credit memo, which has not been saved yet at this point.
                    sqlReset.addInt("@InvoiceID", b.ApplyToID);
                    // Supplies the status value used in the CASE branch for contracts billed
                    // through a proposal.
                    sqlReset.addInt("@ProposalStatus", (int)CoSCContracts.contractStatusEnum.csProposal);
                    // Runs the reset before the credit memo exists, within the same transaction as
                    // the void rows written below.
                    Connection.ExecuteSQLString(sqlReset);
                }

                //use the original invoice to populate the new one for this void
                CoARInvoice invoice = new CoARInvoice();
                // The credit memo starts as a loaded copy of the original invoice. Any header
                // field not overwritten below carries over, including the NoteID used later for
                // the void notes and remarks.
                invoice.Load(b.ApplyToID);

                // Report definitions are loaded from the original so SaveReportDefinitions can
                // write them under the new invoice ID after Save.
                invoice.LoadReportDefinitions(b.ApplyToID);
                // Line details and tax details of the original are dropped. The void's tax rows
                // are written separately into ARInvoiceTaxDetails from b.TaxDetails further down.
                invoice.Details.Clear();
                // TaxDetails can be null on the loaded invoice, so it is checked before clearing.
                if (invoice.TaxDetails != null)
                {
                    invoice.TaxDetails.Clear();
                }

                //reverse the amounts
                invoice.InvoiceType = "CM";
                // The number the invoice holds after Save is copied into b.InvoiceNumber, which
                // the after-commit warning message reports.
                invoice.InvoiceNumber = "(Next)";
                // ApplyToID links the credit memo back to the original invoice. The dates, period,
                // description, terms, sales rep and GL that follow come from the billing b rather
                // than from the original invoice.
                invoice.ApplyToID = b.ApplyToID;
                invoice.TransDate = b.TransDate;
                invoice.DueDate = b.DueDate;
                invoice.Period = b.Period;
                invoice.DatePeriod = b.DatePeriod;

                invoice.Description = b.Description;
                invoice.TermDiscountDate = b.TermDiscountDate;
                invoice.TermDiscountRate = b.TermDiscountRate;

                invoice.SalesRepID = b.SalesRepID;
                invoice.GLID = b.GLID;

                // Source mirrors the invoice type set above, so it is CM.
                invoice.Module = "S/C";
                invoice.Source = invoice.InvoiceType;
                // Prepares the receivable record for a void before the totals are flipped. The tax
                // block below adjusts its Amount and distributions directly, so it must run after
                // this call.
                invoice.ReceivablePayable.SetForVoid();
                // Total and Tax are negated from the original's values. An original of Total 108
                // and Tax 8 becomes Total -108 and Tax -8.
                invoice.Total = -(invoice.Total);
                invoice.Tax = -(invoice.Tax);
                // When the recalculated tax differed, the negated original tax is taken out of
                // both the receivable amount and the invoice total, and b.TaxDetails.TotalTax is
                // put in its place. Example: Total -108 and Tax -8 with TotalTax t give Total -100
                // + t and Tax t. The receivable amount moves by the same two steps.
                if (bTaxChanged) {
                    invoice.ReceivablePayable.Amount -= invoice.Tax;
                    invoice.ReceivablePayable.Amount += b.TaxDetails.TotalTax;
                    invoice.Total -= invoice.Tax;
                    invoice.Total += b.TaxDetails.TotalTax;
                    invoice.Tax = b.TaxDetails.TotalTax;
                    // First pass: for each receivable distribution, the code looks for a saved tax
                    // distribution that matches it as a debit tax line with the same branch,
                    // division and balance sheet group. On a match, the distribution's existing
                    // Tax is removed from its Amount and Tax is zeroed, clearing the old tax
                    // before the second pass adds the new amounts.
                    for (int i = 0; i < invoice.ReceivablePayable.Distributions.Count; i++) {
                        for (int n = 0; n < b.TaxDetails.Count; n++) {
                            if (b.TaxDetails[n].SaveMe) {
                                for (int j = 0; j < b.TaxDetails[n].Distributions.Count; j++) {
                                    if (invoice.ReceivablePayable.Distributions[i].GLTypeID == Enums.SET_GLType.Debit
                                        && invoice.ReceivablePayable.Distributions[i].DistTypeID == Enums.SET_GLDistribution.Tax
                                        && invoice.ReceivablePayable.Distributions[i].BranchID == b.TaxDetails[n].Distributions[j].BranchID
                                        && invoice.ReceivablePayable.Distributions[i].DivisionID == b.TaxDetails[n].Distributions[j].DivisionID
                                        && invoice.ReceivablePayable.Distributions[i].BalanceSheetGroupID == b.TaxDetails[n].Distributions[j].BalanceSheetGroupID) {

                                        // Example: a matching distribution with Amount 110 and Tax
                                        // 10 becomes Amount 100 and Tax 0.
                                        invoice.ReceivablePayable.Distributions[i].Amount -= invoice.ReceivablePayable.Distributions[i].Tax;
                                        invoice.ReceivablePayable.Distributions[i].Tax = 0;
                                        // Setting n to the count and breaking ends both the j and
                                        // n loops for this distribution. A distribution matched by
                                        // several tax details is therefore cleared only once.
                                        n = b.TaxDetails.Count;
                                        break;
                                    }
                                }
                            }
                        }
                    }
                    // Second pass: every saved tax distribution is added to each matching
                    // receivable distribution, so several authorities on the same branch, division
                    // and balance sheet group accumulate. Continuing the example, authorities with
                    // 6 and 5 bring the distribution to Tax 11 and Amount 111.
                    for (int k = 0; k < b.TaxDetails.Count; k++) {
                        if (b.TaxDetails[k].SaveMe) {
                            for (int j = 0; j < b.TaxDetails[k].Distributions.Count; j++) {
                                for (int i = 0; i < invoice.ReceivablePayable.Distributions.Count; i++) {
                                    if (invoice.ReceivablePayable.Distributions[i].GLTypeID == Enums.SET_GLType.Debit
                                        && invoice.ReceivablePayable.Distributions[i].DistTypeID == Enums.SET_GLDistribution.Tax
                                        && invoice.ReceivablePayable.Distributions[i].BranchID == b.TaxDetails[k].Distributions[j].BranchID
                                        && invoice.ReceivablePayable.Distributions[i].DivisionID == b.TaxDetails[k].Distributions[j].DivisionID
                                        && invoice.ReceivablePayable.Distributions[i].BalanceSheetGroupID == b.TaxDetails[k].Distributions[j].BalanceSheetGroupID) {

                                        // Tax and Amount grow by the same value, so the non-tax
                                        // part left by the first pass is unchanged.
                                        invoice.ReceivablePayable.Distributions[i].Tax += b.TaxDetails[k].Distributions[j].Amount;
                                        invoice.ReceivablePayable.Distributions[i].Amount += b.TaxDetails[k].Distributions[j].Amount;
                                    }
                                }
                            }
                        }
                    }
                }
                // Due is zeroed for the credit memo regardless of its total.
                invoice.Due = 0;

                //show as void
                invoice.IsVoid = true;
                // b is marked void along with the invoice. TaxEngine.CommitTax later receives b in
                // this state.
                b.IsVoid = true;

                //save
                lngInvoiceID = invoice.Save(false, false);
                // Copied after Save so the after-commit warning reports the credit memo's number.
                b.InvoiceNumber = invoice.InvoiceNumber;

                // Must follow Save because it needs the new invoice ID.
                invoice.SaveReportDefinitions(lngInvoiceID);

                // One SQLStatement is reused for every insert below. Each Reset names the target
                // table before the columns for that row are added.
                SQLStatement s = new SQLStatement();
                // The header row goes to the table named by ME_NAME, with the new invoice ID, the
                // batch and the user stamps.
                s.Reset(ME_NAME);
                s.addInt("InvoiceID", lngInvoiceID);
                s.addString("Batch", b.Batch);
                s.addString("CreatorID", Environment.Common.AppUserName);
                s.addString("UpdatorID", Environment.Common.AppUserName);
                Connection.ExecuteStatement(s);

                //save detail
                for (int i = 0; i <= b.Contracts.Count - 1; i++)
                {
                    // One SCBillingContracts row per contract, copying the billing values under
                    // the new invoice ID. Void is set on each row, and VoidFlag records whether a
                    // reset was requested.
                    s.Reset("SCBillingContracts");
                    lngContractDetailID = b.Contracts[i].ContractDetailID;
                    s.addInt("InvoiceID", lngInvoiceID);
                    s.addInt("ContractDetailID", b.Contracts[i].ContractDetailID);
                    s.addInt("ContractID", b.Contracts[i].ContractID);
                    s.addZNInt("ExtendedTypeID", b.Contracts[i].ExtendedTypeID);
                    s.addString("PONumber", b.Contracts[i].PONumber);
                    s.addZNDateTime("BaseFromDate", b.Contracts[i].BaseFromDate);
                    s.addZNDateTime("BaseToDate", b.Contracts[i].BaseToDate);
                    s.addInt("BaseCyclesBilled", b.Contracts[i].BaseCyclesBilled);
                    s.addInt("BaseBillingTypeID", b.Contracts[i].BaseBillingTypeID);
                    s.addBool("SumIndividualBaseRates", b.Contracts[i].SumIndividualBaseRates);
                    s.addCurrency("BaseAmount", b.Contracts[i].BaseAmount);
                    s.addZNCurrency("MGBaseAmount", b.Contracts[i].MGBaseAmount);
                    // DiscAmount is stored negated in this column, while the Amount column below
                    // sums the contract's DiscAmount as it is.
                    s.addCurrency("DiscAmount", -(b.Contracts[i].DiscAmount));
                    s.addZNDateTime("OverageFromDate", b.Contracts[i].OverageFromDate);
                    s.addZNDateTime("OverageToDate", b.Contracts[i].OverageToDate);
                    s.addInt("OverageCyclesBilled", b.Contracts[i].OverageCyclesBilled);
                    // Copy counts are written as stored on the billing, without negation.
                    s.addDouble("Copies", b.Contracts[i].Copies);
                    s.addDouble("ExpCopies", b.Contracts[i].ExpCopies);
                    s.addDouble("AccumulatedCopies", b.Contracts[i].AccumulatedCopies);
                    s.addCurrency("OverageAmount", b.Contracts[i].OverageAmount);
                    s.addBool("BillForServices", b.Contracts[i].BillForServices);
                    s.addCurrency("BaseEarnedAmount", b.Contracts[i].BaseEarnedAmount);
                    s.addCurrency("DiscountEarnedAmount", b.Contracts[i].DiscountEarnedAmount);
                    s.addCurrency("MinimumBalance", b.Contracts[i].MinimumBalance);
                    s.addCurrency("MinimumBilling", b.Contracts[i].MinimumBilling);
                    s.addCurrency("UnearnedBalance", b.Contracts[i].UnearnedBalance);
                    // Amount is the sum of the eight component amounts. Example: base 100, overage
                    // 20, misc 5, discount -10 and the others 0 give 115.
                    s.addCurrency("Amount", b.Contracts[i].BaseAmount
                        + b.Contracts[i].MGBaseAmount
                        + b.Contracts[i].MiscChargeAmount
                        + b.Contracts[i].OverageAmount
                        + b.Contracts[i].LeaseAmount
                        + b.Contracts[i].DiscAmount
                        + b.Contracts[i].ContractAdjBaseAmount
                        + b.Contracts[i].ContractAdjOverageAmount);
                    s.addCurrency("MiscChargeAmount", b.Contracts[i].MiscChargeAmount);
                    s.addString("MiscChargeDescription", b.Contracts[i].MiscChargeDescription);
                    s.addZNInt("MiscChargeDeptID", b.Contracts[i].MiscChargeDeptID);
                    s.addZNInt("MiscChargeGLID", b.Contracts[i].MiscChargeGLID);
                    s.addInt("MiscChargeTaxFlagID", b.Contracts[i].MiscChargeTaxFlagID);
                    s.addInt("MiscChargeTaxFlag", b.Contracts[i].MiscChargeTaxFlag);
                    s.addBool("MiscContinuous", b.Contracts[i].MiscContinuous);
                    s.addInt("MiscChargeBillCycleFlag", b.Contracts[i].MiscChargeBillCycleFlag);
                    s.addString("ContractAdjDescription", b.Contracts[i].ContractAdjDescription);
                    s.addCurrency("ContractAdjBaseAmount", b.Contracts[i].ContractAdjBaseAmount);
                    s.addZNInt("ContractAdjBaseGLID", b.Contracts[i].ContractAdjBaseGLID);
                    s.addZNInt("ContractAdjBaseDeptID", b.Contracts[i].ContractAdjBaseDeptID);
                    s.addInt("ContractAdjBaseTaxFlagID", b.Contracts[i].ContractAdjBaseTaxFlagID);
                    s.addInt("ContractAdjBaseTaxFlag", b.Contracts[i].ContractAdjBaseTaxFlag);
                    s.addCurrency("ContractAdjOverageAmount", b.Contracts[i].ContractAdjOverageAmount);
                    s.addZNInt("ContractAdjOverageGLID", b.Contracts[i].ContractAdjOverageGLID);
                    s.addZNInt("ContractAdjOverageDeptID", b.Contracts[i].ContractAdjOverageDeptID);
                    s.addInt("ContractAdjOverageTaxFlagID", b.Contracts[i].ContractAdjOverageTaxFlagID);
                    s.addInt("ContractAdjOverageTaxFlag", b.Contracts[i].ContractAdjOverageTaxFlag);
                    s.addCurrency("LeaseAmount", b.Contracts[i].LeaseAmount);
                    s.addZNInt("LeaseTaxFlagID", b.Contracts[i].LeaseTaxFlagID);
                    s.addInt("LeaseTaxFlag", b.Contracts[i].LeaseTaxFlag);
                    s.addZNInt("LeaseGLID", b.Contracts[i].LeaseGLID);
                    s.addZNInt("LeaseDeptID", b.Contracts[i].LeaseDeptID);
                    s.addBool("LeaseSumIndividualAmounts", b.Contracts[i].LeaseSumIndividualAmounts);
                    s.addBool("LeaseUseIndividualTaxCodes", b.Contracts[i].LeaseUseIndividualTaxCodes);
                    s.addZNInt("SalesRepID", b.Contracts[i].SalesRepID);
                    s.addZNInt("JobID", b.Contracts[i].JobID);
                    s.addBool("UseIndividualTaxCodes", b.Contracts[i].UseIndividualTaxCodes);
                    s.addZNInt("TaxCodeID", b.Contracts[i].TaxCodeID);
                    s.addZNInt("TaxExemptCodeID", b.Contracts[i].TaxExemptCodeID);
                    s.addBool("Taxable", b.Contracts[i].Taxable);
                    s.addInt("BranchID", b.Contracts[i].BranchID);
                    s.addInt("DivisionID", b.Contracts[i].DivisionID);
                    s.addInt("BalanceSheetGroupID", b.Contracts[i].BalanceSheetGroupID);
                    s.addInt("LeaseDivisionID", b.Contracts[i].LeaseDivisionID);
                    s.addInt("LeaseBalanceSheetGroupID", b.Contracts[i].LeaseBalanceSheetGroupID);
                    // Void is true for every row written here, marking them as the void side of
                    // the billing.
                    s.addBool("Void", true);
                    // 1 when the void also reset the contract schedules, 0 otherwise.
                    s.addInt("VoidFlag", blnReset ? 1 : 0);
                    s.addBool("Accrual", b.Contracts[i].Accrual);
                    s.addBool("ProrateBillNow", b.Contracts[i].ProrateBillNowBase);
                    s.addBool("ProrateBillNowOverages", b.Contracts[i].ProrateBillNowOverages);
                    s.addString("CreatorID", Environment.Common.AppUserName);
                    s.addString("UpdatorID", Environment.Common.AppUserName);
                    Connection.ExecuteStatement(s);

                    //base cycle charges
                    for (int x = 0; x < b.Contracts[i].BaseCycleCharges.Count; x++)
                    {
                        // Contract-level base cycle charges. These rows key ContractDetailID by
                        // the contract's 1-based position i + 1.
                        CoSCBillingContractBaseCycleCharge bcac = b.Contracts[i].BaseCycleCharges[x];

                        s.Reset("SCBillingContractBaseCycleCharges");
                        s.addInt("InvoiceID", lngInvoiceID);
                        s.addInt("ContractDetailID", i + 1);
                        s.addInt("CycleChargeDetailID", bcac.CycleChargeDetailID);
                        s.addCurrency("BaseAmount", bcac.BaseAmount);
                        // A positive NextBaseAmount is written as a literal with two decimals, so
                        // 1234.5 becomes 1234.50. Zero or a negative value writes SQL NULL.
                        s.addPreparedString("NextBaseAmount", ((double)(bcac.NextBaseAmount) > 0.0F ? bcac.NextBaseAmount.ToString("###0.00") : "NULL"));
                        s.addCurrency("NonAdjustedBaseAmount", bcac.NonAdjustedBaseAmount);
                        s.addCurrency("LeaseAmount", bcac.LeaseAmount);
                        s.addCurrency("NonAdjustedLeaseAmount", bcac.NonAdjustedLeaseAmount);
                        s.addZNDateTime("BaseFromDate", bcac.BaseFromDate);
                        s.addZNDateTime("BaseToDate", bcac.BaseToDate);
                        // The rate-period and non-adjusted date columns are written only when
                        // BaseRatePeriod is non-zero. Otherwise they are left out of the insert.
                        if ((double)(bcac.BaseRatePeriod) != 0.0D)
                        {
                            s.addDouble("BaseRatePeriod", bcac.BaseRatePeriod);
                            s.addInt("BaseRatePeriodType", (int)(bcac.BaseRatePeriodType));
                            s.addZNDate("NonAdjustedBaseFromDate", bcac.NonAdjustedBaseFromDate);
                            s.addZNDate("NonAdjustedBaseToDate", bcac.NonAdjustedBaseToDate);
                            s.addZNDate("BaseBillingStartDate", bcac.BaseBillingStartDate);
                        }
                        s.addString("CreatorID", Environment.Common.AppUserName);
                        s.addString("UpdatorID", Environment.Common.AppUserName);
                        bcac = null;
                        Connection.ExecuteStatement(s);
                    }

                    //reset misc charge if this is a non-continuous contract
                    if ((blnReset) && (!b.Contracts[i].MiscContinuous) && (b.Contracts[i].MiscChargeGLID != DG.DB.Utils.Basic.IDNull))
                    {
                        // Applies only on reset, for contracts whose misc charge is not continuous
                        // and has a GL account. The contract's misc-charge fields are written with
                        // the negated billed amount, run as a Delta statement filtered to this
                        // ContractID.
                        s.Reset("SCContracts");
                        s.addCurrency("MiscChargeAmount", -(b.Contracts[i].MiscChargeAmount));
                        s.addString("MiscChargeDescription", b.Contracts[i].MiscChargeDescription);
                        s.addZNInt("MiscChargeDeptID", b.Contracts[i].MiscChargeDeptID);
                        s.addZNInt("MiscChargeGLID", b.Contracts[i].MiscChargeGLID);
                        s.addInt("MiscChargeTaxFlagID", b.Contracts[i].MiscChargeTaxFlagID);
                        s.addInt("MiscChargeTaxFlag", b.Contracts[i].MiscChargeTaxFlag);
                        s.addBool("MiscContinuous", b.Contracts[i].MiscContinuous);
                        s.addInt("MiscChargeBillCycleFlag", b.Contracts[i].MiscChargeBillCycleFlag);
                        s.addString("UpdatorID", Environment.Common.AppUserName);
                        s.Where.Append("ContractID = [@ContractID]");
                        s.Where.addInt("@ContractID", b.Contracts[i].ContractID);
                        Connection.ExecuteStatement(s, SQLStatement.StatementType.Delta);
                    }

                    //base distributions
                    for (int x = 0; x < b.Contracts[i].BaseDistributions.Count; x++)
                    {
                        // Base distributions are numbered 1, 2, 3 and so on by position in
                        // DetailID, under the contract's ContractDetailID.
                        s.Reset("SCBillingBases");
                        s.addInt("InvoiceID", lngInvoiceID);
                        s.addInt("ContractDetailID", lngContractDetailID);
                        s.addInt("DetailID", x + 1);
                        s.addInt("GLID", b.Contracts[i].BaseDistributions[x].GLID);
                        s.addZNInt("DeptID", b.Contracts[i].BaseDistributions[x].DeptID);
                        s.addZNInt("BillingGLID", b.Contracts[i].BaseDistributions[x].BillingGLID);
                        s.addZNInt("BillingDeptID", b.Contracts[i].BaseDistributions[x].BillingDeptID);
                        s.addDouble("Distribution", b.Contracts[i].BaseDistributions[x].Distribution);
                        s.addCurrency("Amount", b.Contracts[i].BaseDistributions[x].Amount);
                        s.addZNInt("DiscGLID", b.Contracts[i].BaseDistributions[x].DiscGLID);
                        s.addCurrency("DiscAmount", b.Contracts[i].BaseDistributions[x].DiscAmount);
                        s.addInt("TaxFlagID", b.Contracts[i].BaseDistributions[x].TaxFlagID);
                        s.addInt("TaxFlag", b.Contracts[i].BaseDistributions[x].TaxFlag);
                        s.addZNInt("TaxCodeID", b.Contracts[i].BaseDistributions[x].TaxCodeID);
                        s.addZNInt("TaxExemptCodeID", b.Contracts[i].BaseDistributions[x].TaxExemptCodeID);
                        s.addBool("Taxable", b.Contracts[i].BaseDistributions[x].Taxable);
                        s.addZNInt("LocationID", b.Contracts[i].BaseDistributions[x].LocationID);
                        s.addString("Address", b.Contracts[i].BaseDistributions[x].Address);
                        s.addString("City", b.Contracts[i].BaseDistributions[x].City);
                        s.addString("State", b.Contracts[i].BaseDistributions[x].State);
                        s.addString("Zip", b.Contracts[i].BaseDistributions[x].Zip);
                        s.addString("County", b.Contracts[i].BaseDistributions[x].County);
                        s.addString("Country", b.Contracts[i].BaseDistributions[x].Country);
                        s.addInt("DistCodeID", b.Contracts[i].BaseDistributions[x].DistCodeID);
                        s.addInt("BranchID", b.Contracts[i].BaseDistributions[x].BranchID);
                        s.addInt("DivisionID", b.Contracts[i].BaseDistributions[x].DivisionID);
                        s.addInt("BalanceSheetGroupID", b.Contracts[i].BaseDistributions[x].BalanceSheetGroupID);
                        s.addInt("BaseLevel", b.Contracts[i].BaseDistributions[x].BaseLevel);
                        s.addBool("Accrual", b.Contracts[i].BaseDistributions[x].Accrual);
                        s.addString("CreatorID", Environment.Common.AppUserName);
                        s.addString("UpdatorID", Environment.Common.AppUserName);
                        Connection.ExecuteStatement(s);
                    }

                    //lease distributions
                    for (int x = 0; x < b.Contracts[i].LeaseDistributions.Count; x++)
                    {
                        // Lease distributions follow the same keying and DetailID numbering as the
                        // base distributions above.
                        s.Reset("SCBillingLeases");
                        s.addInt("InvoiceID", lngInvoiceID);
                        s.addInt("ContractDetailID", lngContractDetailID);
                        s.addInt("DetailID", x + 1);
                        s.addInt("GLID", b.Contracts[i].LeaseDistributions[x].GLID);
                        s.addZNInt("DeptID", b.Contracts[i].LeaseDistributions[x].DeptID);
                        s.addCurrency("Amount", b.Contracts[i].LeaseDistributions[x].Amount);
                        s.addInt("TaxFlagID", b.Contracts[i].LeaseDistributions[x].TaxFlagID);
                        s.addInt("TaxFlag", b.Contracts[i].LeaseDistributions[x].TaxFlag);
                        s.addZNInt("TaxCodeID", b.Contracts[i].LeaseDistributions[x].TaxCodeID);
                        s.addZNInt("TaxExemptCodeID", b.Contracts[i].LeaseDistributions[x].TaxExemptCodeID);
                        s.addBool("Taxable", b.Contracts[i].LeaseDistributions[x].Taxable);
                        s.addZNInt("LocationID", b.Contracts[i].LeaseDistributions[x].LocationID);
                        s.addString("Address", b.Contracts[i].LeaseDistributions[x].Address);
                        s.addString("City", b.Contracts[i].LeaseDistributions[x].City);
                        s.addString("State", b.Contracts[i].LeaseDistributions[x].State);
                        s.addString("Zip", b.Contracts[i].LeaseDistributions[x].Zip);
                        s.addString("County", b.Contracts[i].LeaseDistributions[x].County);
                        s.addString("Country", b.Contracts[i].LeaseDistributions[x].Country);
                        s.addInt("BranchID", b.Contracts[i].LeaseDistributions[x].BranchID);
                        s.addInt("DivisionID", b.Contracts[i].LeaseDistributions[x].DivisionID);
                        s.addInt("BalanceSheetGroupID", b.Contracts[i].LeaseDistributions[x].BalanceSheetGroupID);
                        s.addZNInt("DistCodeID", b.Contracts[i].LeaseDistributions[x].DistCodeID);
                        s.addInt("DistCodeDetailTypeID", (int)b.Contracts[i].LeaseDistributions[x].DistCodeDetailTypeID);
                        s.addDouble("Distribution", b.Contracts[i].LeaseDistributions[x].Distribution);
                        s.addBool("Accrual", b.Contracts[i].LeaseDistributions[x].Accrual);
                        s.addString("CreatorID", Environment.Common.AppUserName);
                        s.addString("UpdatorID", Environment.Common.AppUserName);
                        Connection.ExecuteStatement(s);
                    }

                    //misc charges
                    for (int x = 0; x < b.Contracts[i].MiscCharges.Count; x++)
                    {
                        // A misc charge is written only if it has a base or an overage From date.
                        // A charge with neither is skipped, and so are its cycle charges.
                        CoSCBillingContractMiscCharge bcmc = new CoSCBillingContractMiscCharge();
                        bcmc = b.Contracts[i].MiscCharges[x];

                        if (bcmc.BaseFromDate != DG.DB.Utils.Basic.DateNull || bcmc.OverageFromDate != DG.DB.Utils.Basic.DateNull)
                        {
                            // ContractDetailID here is the 1-based contract position i + 1, as for
                            // the contract base cycle charges.
                            s.Reset("SCBillingContractMiscCharges");
                            s.addInt("InvoiceID", lngInvoiceID);
                            s.addInt("ContractDetailID", i + 1);

                            // Each date pair is added only when its From date is set, so the unset
                            // pair's columns are omitted from the insert.
                            if (bcmc.BaseFromDate != DG.DB.Utils.Basic.DateNull)
                            {
                                s.addZNDateTime("BaseFromDate", bcmc.BaseFromDate);
                                s.addZNDateTime("BaseToDate", bcmc.BaseToDate);
                            }

                            if (bcmc.OverageFromDate != DG.DB.Utils.Basic.DateNull)
                            {
                                s.addZNDateTime("OverageFromDate", bcmc.OverageFromDate);
                                s.addZNDateTime("OverageToDate", bcmc.OverageToDate);
                            }

                            // Contract-level charges reference ContractMiscChargeID.
                            // Equipment-level charges below reference ContractDetailMiscChargeID
                            // instead.
                            s.addInt("ContractMiscChargeID", (int)(bcmc.ContractMiscChargeID));
                            s.addZNInt("MiscChargeCodeID", bcmc.ChargeCodeID);
                            s.addString("Description", bcmc.Description);
                            s.addDouble("Quantity", bcmc.Quantity);
                            s.addDouble("Rate", bcmc.Rate);
                            s.addInt("GLID", bcmc.GLID);
                            s.addZNInt("DeptID", bcmc.DeptID);
                            s.addInt("TaxFlagID", bcmc.TaxFlagID);
                            s.addInt("TaxFlag", bcmc.TaxFlag);
                            s.addInt("BranchID", bcmc.BranchID);
                            s.addInt("DivisionID", bcmc.DivisionID);
                            s.addInt("BalanceSheetGroupID", bcmc.BalanceSheetGroupID);
                            s.addZNInt("TaxCodeID", bcmc.TaxCodeID);
                            s.addZNInt("TaxExemptCodeID", bcmc.TaxExemptCodeID);
                            s.addBool("Taxable", bcmc.Taxable);
                            s.addZNInt("LocationID", bcmc.LocationID);
                            s.addString("Address", bcmc.Address);
                            s.addString("City", bcmc.City);
                            s.addString("State", bcmc.State);
                            s.addString("Zip", bcmc.Zip);
                            s.addString("County", bcmc.County);
                            s.addString("Country", bcmc.Country);
                            s.addInt("BillWithID", (int)bcmc.BillWithID);
                            s.addInt("BillFrequencyID", (int)bcmc.BillFrequencyID);
                            s.addCurrency("Amount", bcmc.Amount);
                            s.addInt("Method", bcmc.Method);

                            // The percent limits are written only when flagged as set, so an unset
                            // limit is left out of the row rather than stored.
                            if (bcmc.PercentMinimumAmountIsSet)
                            {
                                s.addCurrency("PercentMinimumAmount", bcmc.PercentMinimumAmount);
                            }

                            if (bcmc.PercentMaximumAmountIsSet)
                            {
                                s.addCurrency("PercentMaximumAmount", bcmc.PercentMaximumAmount);
                            }

                            s.addString("CreatorID", Environment.Common.AppUserName);
                            s.addString("UpdatorID", Environment.Common.AppUserName);
                            // The value returned by the insert is kept as this row's ID and
                            // becomes BillingContractMiscChargeID for the cycle charges below.
                            Int32 lngBillingContractMiscChargeID = Connection.ExecuteStatement(s, SQLStatement.StatementType.Normal, true);


                            //cycle charges
                            for (int j = 0; j < bcmc.CycleCharges.Count; j++)
                            {
                                // Each cycle charge is written under the same invoice, contract
                                // position and parent misc-charge ID.
                                CoSCBillingContractMiscChargeCycleCharge bccmcc = new CoSCBillingContractMiscChargeCycleCharge();
                                bccmcc = bcmc.CycleCharges[j];

                                s.Reset("SCBillingContractMiscChargeCycleCharges");
                                s.addInt("InvoiceID", lngInvoiceID);
                                s.addInt("ContractDetailID", i + 1);
                                s.addInt("BillingContractMiscChargeID", lngBillingContractMiscChargeID);
                                s.addInt("CycleChargeDetailID", (int)(bccmcc.CycleChargeDetailID));
                                s.addDouble("Quantity", bccmcc.Quantity);
                                // Rate is cast to currency before being added.
                                s.addCurrency("Rate", (currency)(bccmcc.Rate));
                                s.addCurrency("Amount", bccmcc.Amount);
                                s.addCurrency("NonAdjustedAmount", bccmcc.NonAdjustedAmount);
                                s.addDateTime("FromDate", bccmcc.FromDate);
                                s.addDateTime("ToDate", bccmcc.ToDate);
                                s.addInt("BillWithID", (int)bccmcc.BillWithID);
                                s.addString("CreatorID", Environment.Common.AppUserName);
                                s.addString("UpdatorID", Environment.Common.AppUserName);
                                bccmcc = null;
                                Connection.ExecuteStatement(s);
                            }

                        }

                        bcmc = null;
                    }

                    //equipments
                    int iParentBillingEquipID = DG.DB.Utils.Basic.IDNull;
                    // iParentBillingEquipID starts as IDNull for each contract and holds the ID of
                    // the latest equipment without a parent. A child equipment takes that ID as
                    // ParentBillingEquipmentID, so each parent must appear before its children.
                    // Example: order P1, C1, C2, P2, C3 links C1 and C2 to P1's row and C3 to P2's
                    // row.
                    for (int j = 0; j < b.Contracts[i].Equipments.Count; j++)
                    {
                        s.Reset("SCBillingEquipments");
                        s.addInt("InvoiceID", lngInvoiceID);
                        s.addInt("ContractDetailID", lngContractDetailID);
                        s.addInt("EquipmentDetailID", b.Contracts[i].Equipments[j].EquipmentDetailID);
                        s.addZNInt("EquipmentID", b.Contracts[i].Equipments[j].EquipmentID);
                        s.addZNInt("ItemID", b.Contracts[i].Equipments[j].ItemID);
                        s.addString("Description", b.Contracts[i].Equipments[j].Description);
                        s.addDouble("SCContractDetailInstance", b.Contracts[i].Equipments[j].SCContractDetailInstance);
                        s.addInt("ContractDetailTypeID", b.Contracts[i].Equipments[j].ContractDetailTypeID);
                        s.addZNInt("SCContractDetailID", b.Contracts[i].Equipments[j].SCContractDetailID);

                        // Parent columns are written only for child equipment. If no parent row
                        // has been written yet in this contract, IDNull is passed.
                        if (b.Contracts[i].Equipments[j].ParentSCContractDetailID != DG.DB.Utils.Basic.IDNull)
                        {
                            s.addZNInt("ParentBillingEquipmentID", iParentBillingEquipID);
                            s.addZNDouble("ParentSCContractDetailID", b.Contracts[i].Equipments[j].ParentSCContractDetailID);
                            s.addBool("CombineWithParentBaseAmount", b.Contracts[i].Equipments[j].CombineWithParentBaseAmount);
                        }

                        s.addCurrency("BaseAmount", b.Contracts[i].Equipments[j].BaseAmount);
                        s.addDouble("Copies", b.Contracts[i].Equipments[j].Copies);
                        s.addInt("MeterCount", b.Contracts[i].Equipments[j].MeterCount);
                        s.addZNDateTime("BaseFromDate", b.Contracts[i].Equipments[j].BaseFromDate);
                        s.addZNDateTime("BaseToDate", b.Contracts[i].Equipments[j].BaseToDate);
                        s.addZNDateTime("BillBaseFromDate", b.Contracts[i].Equipments[j].BillBaseFromDate);
                        s.addZNDateTime("BillBaseToDate", b.Contracts[i].Equipments[j].BillBaseToDate);
                        s.addZNDateTime("OverageFromDate", b.Contracts[i].Equipments[j].OverageFromDate);
                        s.addZNDateTime("OverageToDate", b.Contracts[i].Equipments[j].OverageToDate);
                        s.addBool("ProrateStart", b.Contracts[i].Equipments[j].ProrateStart);
                        s.addBool("ProrateEnd", b.Contracts[i].Equipments[j].ProrateEnd);
                        s.addZNDateTime("PrevBaseFromDate", b.Contracts[i].Equipments[j].PrevBaseFromDate);
                        s.addZNDateTime("PrevBaseToDate", b.Contracts[i].Equipments[j].PrevBaseToDate);
                        s.addCurrency("PrevBaseAmount", b.Contracts[i].Equipments[j].PrevBaseAmount);
                        s.addCurrency("CurrentBaseAmount", b.Contracts[i].Equipments[j].CurrentBaseAmount);
                        s.addInt("BaseBillingTypeID", b.Contracts[i].Equipments[j].BaseBillingTypeID);
                        s.addInt("LocationID", b.Contracts[i].Equipments[j].LocationID);
                        s.addString("LocationName", b.Contracts[i].Equipments[j].LocationName);
                        s.addString("Address", b.Contracts[i].Equipments[j].Address);
                        s.addString("City", b.Contracts[i].Equipments[j].City);
                        s.addString("State", b.Contracts[i].Equipments[j].State);
                        s.addString("Zip", b.Contracts[i].Equipments[j].Zip);
                        s.addString("Country", b.Contracts[i].Equipments[j].Country);
                        s.addString("LocationNotes", b.Contracts[i].Equipments[j].LocationNotes);
                        s.addZNInt("TaxCodeID", b.Contracts[i].Equipments[j].TaxCodeID);
                        s.addZNInt("TaxExemptCodeID", b.Contracts[i].Equipments[j].TaxExemptCodeID);
                        s.addBool("Taxable", b.Contracts[i].Equipments[j].Taxable);
                        s.addCurrency("LeaseAmount", b.Contracts[i].Equipments[j].LeaseAmount);
                        s.addCurrency("DistTaxAmount", b.Contracts[i].Equipments[j].DistTaxAmount);
                        s.addCurrency("DistMGBaseAmount", b.Contracts[i].Equipments[j].DistMGBaseAmount);
                        s.addCurrency("DistContractAdjBaseAmount", b.Contracts[i].Equipments[j].DistContractAdjBaseAmount);
                        s.addDouble("Quantity", b.Contracts[i].Equipments[j].Quantity);
                        s.addCurrency("UnitBaseAmount", b.Contracts[i].Equipments[j].UnitBaseAmount);
                        s.addInt("DistCodeID", b.Contracts[i].Equipments[j].BaseDistCodeID);
                        s.addInt("BranchID", b.Contracts[i].Equipments[j].BranchID);
                        s.addInt("DivisionID", b.Contracts[i].Equipments[j].DivisionID);
                        s.addInt("BalanceSheetGroupID", b.Contracts[i].Equipments[j].BalanceSheetGroupID);

                        
                        s.addInt("LeaseDivisionID", b.Contracts[i].Equipments[j].LeaseDivisionID);
                        s.addInt("LeaseBalanceSheetGroupID", b.Contracts[i].Equipments[j].LeaseBalanceSheetGroupID);

                        s.addString("CreatorID", Environment.Common.AppUserName);
                        s.addString("UpdatorID", Environment.Common.AppUserName);
                        // The returned ID keys this equipment's base-cycle-charge and misc-charge
                        // rows. For a top-level item it also becomes the parent ID for the
                        // children that follow.
                        iVoidBillingEquipID = Connection.ExecuteStatement(s, SQLStatement.StatementType.Normal, true);
                        // Only equipment without a parent updates the parent ID, so a child never
                        // becomes the parent of later rows.
                        if (b.Contracts[i].Equipments[j].ParentSCContractDetailID == DG.DB.Utils.Basic.IDNull)
                        {
                            iParentBillingEquipID = iVoidBillingEquipID;
                        }

                        //base cycle charges
                        for (int x = 0; x < b.Contracts[i].Equipments[j].BaseCycleCharges.Count; x++)
                        {
                            // Equipment base cycle charges use the contract's ContractDetailID and
                            // link to the equipment row just inserted.
                            CoSCBillingEquipmentBaseCycleCharge becc = b.Contracts[i].Equipments[j].BaseCycleCharges[x];

                            s.Reset("SCBillingEquipmentBaseCycleCharges");
                            s.addInt("InvoiceID", lngInvoiceID);
                            s.addInt("ContractDetailID", lngContractDetailID);
                            s.addInt("BillingEquipmentID", iVoidBillingEquipID);
                            s.addInt("EquipmentDetailID", b.Contracts[i].Equipments[j].EquipmentDetailID);
                            s.addInt("CycleChargeDetailID", becc.CycleChargeDetailID);
                            s.addInt("DistCodeDetailTypeID", (int)(becc.DistCodeDetailTypeID));
                            s.addDouble("Quantity", becc.Quantity);
                            s.addCurrency("UnitBaseAmount", becc.UnitBaseAmount);
                            s.addCurrency("BaseAmount", becc.BaseAmount);
                            // Same NextBaseAmount rule as the contract-level cycle charges: a
                            // positive value becomes a two-decimal literal, otherwise NULL.
                            s.addPreparedString("NextBaseAmount", ((double)(becc.NextBaseAmount) > 0.0F ? becc.NextBaseAmount.ToString("###0.00") : "NULL"));
                            s.addCurrency("NonAdjustedBaseAmount", becc.NonAdjustedBaseAmount);
                            s.addCurrency("LeaseAmount", becc.LeaseAmount);
                            s.addCurrency("NonAdjustedLeaseAmount", becc.NonAdjustedLeaseAmount);
                            s.addCurrency("PrincipalAmount", becc.PrincipalAmount);
                            s.addCurrency("InterestAmount", becc.InterestAmount);
                            s.addZNDateTime("BaseFromDate", becc.BaseFromDate);
                            s.addZNDateTime("BaseToDate", becc.BaseToDate);
                            s.addBool("Bill", becc.Bill);
                            // Rate-period columns are again written only for a non-zero
                            // BaseRatePeriod.
                            if ((double)(becc.BaseRatePeriod) != 0.0D)
                            {
                                s.addDouble("BaseRatePeriod", becc.BaseRatePeriod);
                                s.addInt("BaseRatePeriodType", (int)(becc.BaseRatePeriodType));
                                s.addZNDate("NonAdjustedBaseFromDate", becc.NonAdjustedBaseFromDate);
                                s.addZNDate("NonAdjustedBaseToDate", becc.NonAdjustedBaseToDate);
                                s.addZNDate("BaseBillingStartDate", becc.BaseBillingStartDate);
                            }
                            s.addString("CreatorID", Environment.Common.AppUserName);
                            s.addString("UpdatorID", Environment.Common.AppUserName);
                            becc = null;
                            Connection.ExecuteStatement(s);
                        }

                        //misc charges
                        for (int x = 0; x < b.Contracts[i].Equipments[j].MiscCharges.Count; x++)
                        {
                            // Equipment misc charges follow the contract-level rule and are
                            // skipped unless a base or overage From date is set.
                            CoSCBillingContractMiscCharge bcmc = new CoSCBillingContractMiscCharge();
                            bcmc = b.Contracts[i].Equipments[j].MiscCharges[x];

                            if (bcmc.BaseFromDate != DG.DB.Utils.Basic.DateNull || bcmc.OverageFromDate != DG.DB.Utils.Basic.DateNull)
                            {
                                s.Reset("SCBillingEquipmentMiscCharges");
                                s.addInt("InvoiceID", lngInvoiceID);
                                // ContractDetailID and EquipmentDetailID are the 1-based positions
                                // i + 1 and j + 1, while BillingEquipmentID links to the inserted
                                // equipment row.
                                s.addInt("ContractDetailID", i + 1);
                                s.addInt("EquipmentDetailID", j + 1);
                                s.addInt("BillingEquipmentID", iVoidBillingEquipID);

                                if (bcmc.BaseFromDate != DG.DB.Utils.Basic.DateNull)
                                {
                                    s.addZNDateTime("BaseFromDate", bcmc.BaseFromDate);
                                    s.addZNDateTime("BaseToDate", bcmc.BaseToDate);
                                }

                                if (bcmc.OverageFromDate != DG.DB.Utils.Basic.DateNull)
                                {
                                    s.addZNDateTime("OverageFromDate", bcmc.OverageFromDate);
                                    s.addZNDateTime("OverageToDate", bcmc.OverageToDate);
                                }

                                s.addInt("ContractDetailMiscChargeID", (int)(bcmc.ContractDetailMiscChargeID));
                                s.addZNInt("MiscChargeCodeID", bcmc.ChargeCodeID);
                                s.addString("Description", bcmc.Description);
                                s.addDouble("Quantity", bcmc.Quantity);
                                s.addDouble("Rate", bcmc.Rate);
                                s.addInt("GLID", bcmc.GLID);
                                s.addZNInt("DeptID", bcmc.DeptID);
                                s.addInt("TaxFlagID", bcmc.TaxFlagID);
                                s.addInt("TaxFlag", bcmc.TaxFlag);
                                s.addInt("BranchID", bcmc.BranchID);
                                s.addInt("DivisionID", bcmc.DivisionID);
                                s.addInt("BalanceSheetGroupID", bcmc.BalanceSheetGroupID);
                                s.addZNInt("TaxCodeID", bcmc.TaxCodeID);
                                s.addZNInt("TaxExemptCodeID", bcmc.TaxExemptCodeID);
                                s.addBool("Taxable", bcmc.Taxable);
                                s.addZNInt("LocationID", bcmc.LocationID);
                                s.addString("Address", bcmc.Address);
                                s.addString("City", bcmc.City);
                                s.addString("State", bcmc.State);
                                s.addString("Zip", bcmc.Zip);
                                s.addString("County", bcmc.County);
                                s.addString("Country", bcmc.Country);
                                s.addInt("BillWithID", (int)bcmc.BillWithID);
                                s.addInt("BillFrequencyID", (int)bcmc.BillFrequencyID);
                                s.addCurrency("Amount", bcmc.Amount);
                                s.addInt("Method", bcmc.Method);

                                if (bcmc.PercentMinimumAmountIsSet)
                                {
                                    s.addCurrency("PercentMinimumAmount", bcmc.PercentMinimumAmount);
                                }

                                if (bcmc.PercentMaximumAmountIsSet)
                                {
                                    s.addCurrency("PercentMaximumAmount", bcmc.PercentMaximumAmount);
                                }

                                s.addString("CreatorID", Environment.Common.AppUserName);
                                s.addString("UpdatorID", Environment.Common.AppUserName);
                                // The returned ID becomes BillingEquipmentMiscChargeID for the
                                // nested cycle charges.
                                Int32 lngBillingEquipmentMiscChargeID = Connection.ExecuteStatement(s, SQLStatement.StatementType.Normal, true);


                                //cycle charges
                                for (int y = 0; y < bcmc.CycleCharges.Count; y++)
                                {
                                    // Equipment misc cycle charges carry both the equipment row ID
                                    // and the parent misc-charge ID.
                                    CoSCBillingContractMiscChargeCycleCharge bccmcc = new CoSCBillingContractMiscChargeCycleCharge();
                                    bccmcc = bcmc.CycleCharges[y];

                                    s.Reset("SCBillingEquipmentMiscChargeCycleCharges");
                                    s.addInt("InvoiceID", lngInvoiceID);
                                    s.addInt("ContractDetailID", i + 1);
                                    s.addInt("BillingEquipmentID", iVoidBillingEquipID);
                                    s.addInt("BillingEquipmentMiscChargeID", lngBillingEquipmentMiscChargeID);
                                    s.addInt("CycleChargeDetailID", (int)(bccmcc.CycleChargeDetailID));
                                    s.addDouble("Quantity", bccmcc.Quantity);
                                    s.addCurrency("Rate", (currency)(bccmcc.Rate));
                                    s.addCurrency("Amount", bccmcc.Amount);
                                    s.addCurrency("NonAdjustedAmount", bccmcc.NonAdjustedAmount);
                                    s.addDateTime("FromDate", bccmcc.FromDate);
                                    s.addDateTime("ToDate", bccmcc.ToDate);
                                    s.addInt("BillWithID", (int)bccmcc.BillWithID);
                                    s.addString("CreatorID", Environment.Common.AppUserName);
                                    s.addString("UpdatorID", Environment.Common.AppUserName);
                                    bccmcc = null;
                                    Connection.ExecuteStatement(s);
                                }

                            }

                            bcmc = null;
                        }
                    }

                    //bill overage minimums
                    if (b.Contracts[i].BilledContractOverageMinimums != null)
                    {
                        // Overage minimums save themselves. Each object's keys are set to the new
                        // invoice and this contract's ContractDetailID before Save.
                        CoSCBillingContractOverageMinimums bcom = b.Contracts[i].BilledContractOverageMinimums;
                        bcom.InvoiceID = lngInvoiceID;
                        bcom.ContractDetailID = lngContractDetailID;

                        bcom.Save();

                        // Distributions are renumbered 1, 2, 3 and so on, and their Amount is
                        // negated before each Save. An empty collection skips the loop.
                        if (bcom.OverageMinimumDistributions.Count > 0)
                        {
                            for (int j = 0; j < bcom.OverageMinimumDistributions.Count; j++)
                            {
                                CoSCBillingContractOverageMinimumDistributions bcomd = bcom.OverageMinimumDistributions[j];
                                bcomd.InvoiceID = lngInvoiceID;
                                bcomd.ContractDetailID = lngContractDetailID;
                                bcomd.DetailID = j+1;
                                // Example: a distribution of 25 is saved as -25.
                                bcomd.Amount = -bcomd.Amount;

                                bcomd.Save();
                            }
                        }

                        // Billing details are negated the same way. Their meter groups get the new
                        // keys but keep their values.
                        foreach (CoSCBillingContractOverageMinimumDetails bcomdet in bcom.OverageMinimumBillingDetails)
                        {
                            bcomdet.InvoiceID = lngInvoiceID;
                            bcomdet.ContractDetailID = lngContractDetailID;
                            bcomdet.Amount = -bcomdet.Amount;

                            bcomdet.Save();

                            foreach (CoSCBillingContractOverageMinimumMeterGroups bcommg in bcomdet.OverageMinimumBillingMeterGroups)
                            {
                                bcommg.InvoiceID = lngInvoiceID;
                                bcommg.ContractDetailID = lngContractDetailID;
                                bcommg.Save();
                            }
                        }
                    }
                }

                // Handler added for after commit. It calls CommitTax with false for this billing
                // and, when the tax totals were adjusted, logs a warning with the void number and
                // curDiff. Errors are traced and written to the activity log, not rethrown.
                Connection.AfterCommit_HandlerAdd(delegate(object sender, System.EventArgs args) {
                    try {
                        TaxEngine.CommitTax(b, false);
                        if (bTaxChanged) {
                            // curDiff is the absolute difference computed before the transaction
                            // began.
                            EventLog.ActivityLogEntry(System.Diagnostics.EventLogEntryType.Warning,
                                string.Format("Voiding tax calculated did not match original tax calculated for 3rd party tax integration.  Contract billing void {0}, difference: {1}", b.InvoiceNumber, curDiff.ToString()), "");
                        }
                    } catch (Exception e) {
                        System.Diagnostics.Trace.WriteLine(e.ToString());
                        EventLog.ActivityLogEntry(System.Diagnostics.EventLogEntryType.Error, "An error occurred while attempting to commit tax record with 3rd party.", e.ToString());
		            }
		    });
                // The rollback handler calls CommitTax with true instead. Its errors are likewise
                // caught and logged.
                Connection.AfterRollback_HandlerAdd(delegate(object sender, System.EventArgs args) {
                    try {
                        TaxEngine.CommitTax(b, true);
                    } catch (Exception e) {
                        System.Diagnostics.Trace.WriteLine(e.ToString());
                        EventLog.ActivityLogEntry(System.Diagnostics.EventLogEntryType.Error, "An error occurred while attempting to commit tax record with 3rd party.", e.ToString());
                    }
                });
                
                // Tax rows are written only for tax details flagged SaveMe, one row per
                // distribution, with DetailID running across all details. Example: two saved
                // details with two and one distributions produce DetailIDs 1, 2 and 3.
                if (b.TaxDetails != null)
                {
                    for (int i = 0; i < b.TaxDetails.Count; i++)
                    {
                        if (b.TaxDetails[i].SaveMe == true)
                        {
                            for (int j = 0; j < b.TaxDetails[i].Distributions.Count; j++)
                            {
                                lngDetailID++;

                                // Each row combines the tax detail's authority, rate, codes and
                                // liability GL with the distribution's branch, division, balance
                                // sheet group and amounts.
                                s.Reset("ARInvoiceTaxDetails");
                                s.addInt("InvoiceID", lngInvoiceID);
                                s.addInt("DetailID", lngDetailID);
                                s.addInt("TaxAuthorityID", b.TaxDetails[i].TaxAuthorityID);
                                s.addDouble("Rate", b.TaxDetails[i].Rate);
                                s.addInt("TaxFlags", b.TaxDetails[i].TaxFlags);
                                s.addZNInt("TaxFlagID", b.TaxDetails[i].TaxFlagID);
                                s.addInt("TaxCodeID", b.TaxDetails[i].TaxCodeID);
                                s.addZNInt("TaxExemptCodeID", b.TaxDetails[i].TaxExemptCodeID);
                                s.addZNInt("InvoiceExceptionID", b.TaxDetails[i].InvoiceExceptionID);
                                s.addZNInt("ItemUnitExceptionID", b.TaxDetails[i].ItemUnitExceptionID);
                                s.addZNInt("TaxFlagExceptionID", b.TaxDetails[i].TaxFlagExceptionID);
                                s.addZNInt("BranchID", b.TaxDetails[i].Distributions[j].BranchID);
                                s.addZNInt("DivisionID", b.TaxDetails[i].Distributions[j].DivisionID);
                                s.addInt("BalanceSheetGroupID", b.TaxDetails[i].Distributions[j].BalanceSheetGroupID);
                                s.addInt("DetailType", b.TaxDetails[i].Distributions[j].DetailType);
                                s.addCurrency("Taxed", b.TaxDetails[i].Distributions[j].Taxed);
                                s.addCurrency("NonTaxed", b.TaxDetails[i].Distributions[j].NonTaxed);
                                s.addCurrency("Amount", b.TaxDetails[i].Distributions[j].Amount);
                                s.addInt("GLID", b.TaxDetails[i].LiabilityGLID);
                                s.addBool("Taxable", b.TaxDetails[i].Taxable);
                                s.addString("UpdatorID", Environment.Common.AppUserName);
                                s.addString("CreatorID", Environment.Common.AppUserName);
                                Connection.ExecuteStatement(s);
                            }
                        }
                    }
                }

                #endregion

                //wait for return
                Int32 lngTimeout = Connection.SetCommandTimeout(3600);

                // The timeout is set to 3600 before the stored procedure runs. The previous value,
                // returned by SetCommandTimeout, is restored after the procedure returns.
                Command c = new Command();
                // SC_PostBillingVoid receives the new credit memo ID, the void ID, the user name
                // (sized to 10 characters) and the reset flag. It runs after all the rows above
                // are inserted in this transaction.
                c.SetProcedure("SC_PostBillingVoid");

                //add parameters
                c.AddID("@vi_InvoiceID", lngInvoiceID);
                // lngVoidID is passed even when it is 0 or negative. Only the AR link below
                // depends on it being positive.
                c.AddID("@vi_VoidID", lngVoidID);
                c.AddString("@vs_UserID", Environment.Common.AppUserName, 10);
                c.AddBool("@vb_Reset", blnReset);
                Connection.ExecuteCommand(c);
                c = null;

                // Restores the timeout saved before the call.
                Connection.SetCommandTimeout(lngTimeout);

                //update the voids if they are not null
                if (lngVoidID > 0)
                {
                    // Only a positive void ID is linked to the new invoice; 0 or a negative value
                    // skips this step.
                    DG.EA.BL.ARLibrary.AR_SetVoidID(lngVoidID, lngInvoiceID);
                }

                // Notes and remarks use the NoteID copied from the original invoice and are saved
                // against both the credit memo and the void ID.
                CoShNotesSvc bbl = new CoShNotesSvc();

                //save void notes
                if (!String.IsNullOrEmpty(sVoidNotes))
                {
                    // Empty or null notes are skipped. Notes pass false as the last flag.
                    CoShNote n = new CoShNote(sVoidNotes, invoice.NoteID, (Int32)CoShNote.NoteType.VOID, false);
                    bbl.SaveNoteForSCContractInvoice(n, lngInvoiceID, lngVoidID);
                }

                //save void remarks
                if (!String.IsNullOrEmpty(sVoidRemarks))
                {
                    // Remarks are saved the same way, but with true as the last flag.
                    CoShNote n = new CoShNote(sVoidRemarks, invoice.NoteID, (Int32)CoShNote.NoteType.VOID, true);
                    bbl.SaveNoteForSCContractInvoice(n, lngInvoiceID, lngVoidID);
                }

                #region "Void Accruals"

                // Accruals are voided last, inside the transaction, from the end of the array to
                // the start. A null array is skipped.
                if (oAccruals != null)
                    for (int i = oAccruals.Length - 1; i >= 0; i--)
                    {
                        oAccruals[i].Void();
                    }

                #endregion

                //save it
                Connection.CommitTrans("SC_PostBilling", ref blnCommitted);
            }
            finally
            {
                // Runs on success and on exception alike. RollbackTrans is called only when
                // blnCommitted is true at this point.
                if (blnCommitted) Connection.RollbackTrans("SC_PostBilling", blnCommitted);
            }

            // Returns the ID that Save gave the new credit memo invoice.
            return lngInvoiceID;
        }
    }
}
