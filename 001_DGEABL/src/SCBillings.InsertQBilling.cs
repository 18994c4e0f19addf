/*
 * Copies one in-memory queued billing into the SCQBilling tables and returns the new BillingID;
 * the billing holds contracts, equipment, meter groups and meters, each with cycle and
 * miscellaneous charges. InsertQBilling first builds the billing's Description and PONumber from
 * its contracts, then opens a transaction. In secure mode it refuses any contract already queued
 * by another user. It then takes a BillingID from a counter, inserts the header row, and walks
 * each contract depth-first, inserting parent rows before child rows because children carry ids
 * returned from those parent inserts. Ids and invoice flags written back onto equipment and meter
 * group objects are read again by the meter inserts of the same contract, and a finally block
 * rolls back when transAlreadyOpen is true.
 */
using System;
using System.Linq;
using DG.DB;
using DG.Exceptions;
using DG.Utils;

namespace DG.EA.BL
{
    using DG.Environment;
    internal partial class SCBillings
    {
        /// <summary>
        /// Returns the new BillingID on success, or DG.DB.Utils.Basic.IDNull when secure mode finds
        /// a contract already queued by another user; a BillToID mismatch throws instead. qMode is
        /// stored on the header as BillingQueueModeID, turns on the secure pre-check, and decides
        /// whether the session lease id is written. The method also changes the objects it is
        /// given: SCQBilling.Description, possibly SCQBilling.PONumber, and the detail ids,
        /// BillingEquipmentID, IncludeOnInvoice, BillingMeterID and overage minimum keys on child
        /// objects, so callers see those values afterwards.
        /// </summary>
        static int InsertQBilling(CoSCQBilling SCQBilling, Consts.enumBilling_Q_Modes qMode)
        {
            // Stays 0 until GetCounter assigns it, which happens only after the secure-mode check
            // has passed.
            int billingID = 0;
            // subTotal and tax are not changed anywhere below, so the header's Tax and Total
            // columns are written as 0 and 0 + 0 = 0.
            currency subTotal = 0;
            currency tax = 0;
            currency baseAmount = 0;
            currency discAmount = 0;
            currency mgBaseAmount = 0;
            currency leaseAmount = 0;
            currency miscAmount = 0;
            // Comma-joined contract numbers, later stored as the billing Description and written
            // to the header row.
            String contractNumbers = "";
            String firstPONumber = "";
            // Set when any contract's PONumber differs from the first contract's; this is only
            // checked when there are two or more contracts.
            Boolean foundSplitPO = false;
            Boolean firstPONumberCheck = false;
            Int32 numContracts = 0;
            CoSCBillingContract contract = null;
            // Passed by ref to BeginTrans and CommitTrans; its value when the try block ends
            // decides whether the finally block calls RollbackTrans.
            Boolean transAlreadyOpen = false;
            // One SQLStatement instance is reused for all row inserts below; each insert starts
            // with Reset and the name of the next target table.
            SQLStatement sql = null;

            try
            {
                // The Description/PO logic branches on this count: 0 contracts leave Description
                // empty, 1 uses that contract's number unchanged and keeps the billing's PONumber,
                // 2 or more build a list and compare POs.
                numContracts = SCQBilling.Contracts.Count;

                if (numContracts > 1)
                {
                    // True only for the first pass of the loop, so firstPONumber is taken from
                    // Contracts[0] and then compared with each contract, the first one included.
                    firstPONumberCheck = true;

                    for (int i = 0; i < numContracts; i++)
                    {
                        contract = SCQBilling.Contracts[i];
                        // Each number is followed by a comma, e.g. contracts A1 and B2 give
                        // "A1,B2," before trimming.
                        contractNumbers += contract.ContractNumber + ",";

                        if (firstPONumberCheck)
                            firstPONumber = contract.PONumber;

                        firstPONumberCheck = false;

                        // Example: PONumbers X, X, Y set foundSplitPO on the third contract; X, X,
                        // X leave it false and the billing keeps its own PONumber.
                        if (contract.PONumber != firstPONumber)
                            foundSplitPO = true;

                        contract = null;
                    }

                    // Overwrites the billing's PONumber, which is then written to the header row;
                    // the per-contract PONumbers are still written unchanged to
                    // SCQBillingContracts.
                    if (foundSplitPO)
                        SCQBilling.PONumber = "SPLIT PO";

                    //strip trailing comma
                    if (contractNumbers.Length > 0)
                    {
                        // Lists longer than 255 characters are cut to their first 255 characters;
                        // shorter ones lose only the final comma, e.g. "A1,B2," (6 characters)
                        // becomes "A1,B2".
                        if (contractNumbers.Length > 255)
                            contractNumbers = contractNumbers.Substring(0, 255);
                        else
                            contractNumbers = contractNumbers.Substring(0, contractNumbers.Length - 1);
                    }
                }
                else if (numContracts == 1)
                    contractNumbers = SCQBilling.Contracts[0].ContractNumber;

                // Set before the header insert, which reads SCQBilling.Description.
                SCQBilling.Description = contractNumbers;

                // The transaction begins after the in-memory Description/PO work, so nothing above
                // touches the database; from here on every exit passes through the finally block.
                Connection.BeginTrans("InsertQBilling", ref transAlreadyOpen);

                // Secure-mode pre-check: it runs before the counter and before any insert, so a
                // refusal writes no rows from this call.
                if (qMode == Consts.enumBilling_Q_Modes.eqBilling_Mode_Secure)
                {
                    for (int i = 0; i < SCQBilling.Contracts.Count; i++)
                    {
                        contract = SCQBilling.Contracts[i];
                        SQLString sqlCheckSecure = new SQLString();
                        Results rs = null;

                        // Counts queued billing contracts for this ContractID that were created by
                        // a different user and belong to a billing whose BillingQueueModeID is 0;
                        // the id and user name are bound as parameters.
                        sqlCheckSecure.Append("SELECT COUNT(*) [Cnt] FROM SCQBillingContracts bc INNER JOIN SCQBillings b ON b.BillingID = bc.BillingID WHERE bc.ContractID = [@ContractID] AND bc.CreatorID <> [@CreatorID] AND b.BillingQueueModeID = 0");
                        sqlCheckSecure.addInt("@ContractID", contract.ContractID);
                        sqlCheckSecure.addString("@CreatorID", Common.AppUserName);

                        // The count is read only when ExecuteSQLStringWithRs returns true; if the
                        // query fails, the contract is not refused and the loop goes on.
                        if (Connection.ExecuteSQLStringWithRs(sqlCheckSecure, out rs) && rs.FieldValueInt("Cnt") > 0)
                        {
                            Connection.CloseResults(rs);
                            // Returns IDNull instead of throwing; the return leaves through the
                            // finally block, which calls RollbackTrans when transAlreadyOpen is
                            // true. Later contracts are not checked once one is refused.
                            return DG.DB.Utils.Basic.IDNull; //Cannot Bill Contract in Secure Mode if it was created by someone else.
                        }

                        // Results are closed on both the refusal path and the pass path before the
                        // next contract is checked.
                        Connection.CloseResults(rs);

                        contract = null;
                    }
                }

                // The key comes from a counter for SCQBillings.BillingID rather than from the
                // header insert, so it is known before any row is written and can be put into the
                // header and child rows.
                billingID = DG.DB.Utils.Core.GetCounter("SCQBillings", "BillingID");

                sql = new SQLStatement();
                // Header row: the columns below copy the billing's customer, bill-to, addresses,
                // terms, charge method and accounting ids from SCQBilling.
                sql.Reset("SCQBillings");

                sql.addInt("BillingID", billingID);
                sql.addInt("CustomerID", SCQBilling.CustomerID);
                sql.addInt("BillToID", SCQBilling.BillToID);
                sql.addString("Description", SCQBilling.Description);
                sql.addString("PONumber", SCQBilling.PONumber);
                sql.addZNInt("TermID", SCQBilling.TermID);
                sql.addZNInt("SalesRepID", SCQBilling.SalesRepID);
                sql.addString("MailToAttn", SCQBilling.MailToAttn);
                sql.addString("MailToName", SCQBilling.MailToName);
                sql.addString("MailToAddress", SCQBilling.MailToAddress);
                sql.addString("MailToCity", SCQBilling.MailToCity);
                sql.addString("MailToState", SCQBilling.MailToState);
                sql.addString("MailToZip", SCQBilling.MailToZip);
                sql.addString("MailToCountry", SCQBilling.MailToCountry);
                sql.addString("ShipToAttn", SCQBilling.ShipToAttn);
                sql.addString("ShipToName", SCQBilling.ShipToName);
                sql.addString("ShipToAddress", SCQBilling.ShipToAddress);
                sql.addString("ShipToCity", SCQBilling.ShipToCity);
                sql.addString("ShipToState", SCQBilling.ShipToState);
                sql.addString("ShipToZip", SCQBilling.ShipToZip);
                sql.addString("ShipToCountry", SCQBilling.ShipToCountry);
                sql.addBool("Taxable", SCQBilling.Taxable);
                sql.addZNInt("ChargeMethodID", SCQBilling.ChargeMethodID);
                sql.addZNInt("ChargeAccountID", SCQBilling.ChargeAccountID);
                sql.addCurrency("Tax", tax);
                sql.addInt("GLID", SCQBilling.GLID);
                sql.addInt("BranchID", SCQBilling.BranchID);
                sql.addInt("ARBranchID", SCQBilling.ARBranchID);
                sql.addCurrency("Total", subTotal + tax);
                sql.addZNInt("ProposalID", SCQBilling.ProposalID);
                sql.addString("CreatorID", Common.AppUserName);
                sql.addString("UpdatorID", Common.AppUserName);
                // Stored as the enum's integer value; the secure-mode query above filters existing
                // billings on BillingQueueModeID = 0.
                sql.addInt("BillingQueueModeID", (int)qMode);
                sql.addInt("ReportDefinitionGroupID", SCQBilling.ReportDefinitionGroupID);
                sql.addInt("SendMethodID", SCQBilling.SendMethodID);
                sql.addZNInt("SendContactID", SCQBilling.SendContactID);

                // Only standard mode records Common.LeaseID on the header; in other modes
                // UserSessionLeaseID is left out of the insert.
                if (qMode == Consts.enumBilling_Q_Modes.eqBilling_Mode_Standard)
                {
                    sql.addZNInt("UserSessionLeaseID", Common.LeaseID);
                }

                // The header is inserted before any SCQBillingContracts row, and those rows refer
                // to it by BillingID.
                Connection.ExecuteStatement(sql);

                // For each contract, rows are written in this order: contract, contract base cycle
                // charges, contract misc charges with their cycle charges, equipment with their
                // charges, meter groups with overages, meters and base cycle charges, then overage
                // minimums.
                for (int i = 0; i < SCQBilling.Contracts.Count; i++)
                {
                    contract = SCQBilling.Contracts[i];

                    // Guards the grouping that put these contracts on one billing. A contract with
                    // another BillToID throws InformationalException after the header and the
                    // earlier contracts' rows were inserted, and the finally block then rolls back
                    // if transAlreadyOpen is true.
                    if (contract.BillToID_ForDoubleCheckOnGroupingLogic != SCQBilling.BillToID)
                    {
                        throw new InformationalException("The BillToID on the contract does not match the BillToID on the billing.");
                    }

                    sql.Reset("SCQBillingContracts");

                    sql.addInt("BillingID", billingID);
                    // ContractDetailID is the 1-based position in SCQBilling.Contracts (the third
                    // contract gets 3); all child rows of this contract reuse i + 1 to point back
                    // to it.
                    sql.addInt("ContractDetailID", i + 1);
                    sql.addInt("ContractID", contract.ContractID);
                    sql.addZNInt("ExtendedTypeID", contract.ExtendedTypeID);
                    sql.addString("PONumber", contract.PONumber);
                    sql.addBool("SumIndividualBaseRates", contract.SumIndividualBaseRates);
                    // Base amount is kept when billing base cycles or services, MG base only with
                    // base cycles, and discount only with services. E.g. services only, with
                    // BaseAmount 100, MGBaseAmount 20 and DiscAmount 5, writes 100, 0 and 5.
                    sql.addCurrency("BaseAmount", (contract.BillBaseCycles || contract.BillForServices) ? contract.BaseAmount : 0);
                    sql.addCurrency("MGBaseAmount", (contract.BillBaseCycles) ? contract.MGBaseAmount : 0);
                    sql.addCurrency("DiscAmount", (contract.BillForServices) ? contract.DiscAmount : 0);
                    sql.addInt("BaseDistCodeID", contract.BaseDistCodeID);
                    sql.addInt("BaseBillingTypeID", contract.BaseBillingTypeID);
                    sql.addInt("BranchID", contract.BranchID);
                    sql.addInt("DivisionID", contract.DivisionID);
                    sql.addInt("BalanceSheetGroupID", contract.BalanceSheetGroupID);
                    sql.addInt("LeaseDivisionID", contract.LeaseDivisionID);
                    sql.addInt("LeaseBalanceSheetGroupID", contract.LeaseBalanceSheetGroupID);
                    sql.addString("Message", contract.Message);
                    sql.addInt("MessageAcknowledgeFlag", contract.MessageAcknowledgeFlag);

                    // Base cycle fields are written only when base cycles are billed; otherwise
                    // only BaseCyclesBilled = 0 is set and the rest are left out of the insert.
                    if (contract.BillBaseCycles)
                    {
                        sql.addInt("BaseCyclesBilled", contract.BaseCyclesBilled);
                        sql.addDouble("AllBaseCyclesBilled", contract.AllBaseCyclesBilled);
                        sql.addDateTime("BaseFromDate", contract.BaseFromDate);
                        // A stored to-date is one day before the in-memory value, e.g. a
                        // BaseToDate on the first of a month is written as the last day of the
                        // month before; most to-dates written below get the same shift.
                        sql.addDateTime("BaseToDate", contract.BaseToDate.AddDays(-1));
                        // When SumIndividualBaseRates is set, the contract-level non-adjusted base
                        // amount is written as 0.
                        sql.addCurrency("CurNonAdjustedBaseAmount", contract.SumIndividualBaseRates ? 0 : contract.CurNonAdjustedBaseAmount);
                        sql.addDouble("BaseRatePeriod", contract.BaseRatePeriod);
                        sql.addInt("BaseRatePeriodType", (int)contract.BaseRatePeriodType);
                    }
                    else
                    {
                        sql.addInt("BaseCyclesBilled", 0);
                    }

                    sql.addZNDateTime("NonAdjustedBaseLastBillingDate", contract.NonAdjustedBaseLastBillingDate);
                    sql.addZNDateTime("NonAdjustedBaseNextBillingDate", contract.NonAdjustedBaseNextBillingDate);
                    sql.addZNDateTime("NonAdjustedBaseBillingStartDate", contract.NonAdjustedBaseBillingStartDate);

                    // A NextBaseMethod of -1 leaves all Next* base columns out of the insert;
                    // otherwise NextBaseAmount is written as 0 when SumIndividualBaseRates is set.
                    if (contract.BillBaseCycles && contract.NextBaseMethod != -1)
                    {
                        sql.addCurrency("NextBaseAmount", contract.SumIndividualBaseRates ? 0 : contract.NextBaseAmount);
                        sql.addInt("NextBaseMethod", contract.NextBaseMethod);
                        sql.addDouble("NextBaseRateIncreaseValue", contract.NextBaseRateIncreaseValue);
                        sql.addInt("NextBaseRoundNoDigits", contract.NextBaseRoundNoDigits);
                        sql.addZNDate("NextBaseIncreaseDate", contract.NextBaseIncreaseDate);
                        sql.addZNInt("NextBaseScheduleDetailID", contract.NextBaseScheduleDetailID);
                    }

                    // Same pattern for the MG base increase, keyed on NextMGBaseMethod;
                    // NextMGBaseAmount is written unchanged, with no SumIndividualBaseRates
                    // override.
                    if (contract.BillBaseCycles && contract.NextMGBaseMethod != -1)
                    {
                        sql.addCurrency("NextMGBaseAmount", contract.NextMGBaseAmount);
                        sql.addInt("NextMGBaseMethod", contract.NextMGBaseMethod);
                        sql.addDouble("NextMGBaseRateIncreaseValue", contract.NextMGBaseRateIncreaseValue);
                        sql.addInt("NextMGBaseRoundNoDigits", contract.NextMGBaseRoundNoDigits);
                        sql.addZNDate("NextMGBaseIncreaseDate", contract.NextMGBaseIncreaseDate);
                        sql.addZNInt("NextMGBaseScheduleDetailID", contract.NextMGBaseScheduleDetailID);
                    }

                    // Overage cycle fields follow the base pattern: they are written only with
                    // BillOverageCycles, otherwise only OverageCyclesBilled = 0 is set.
                    if (contract.BillOverageCycles)
                    {
                        sql.addInt("OverageCyclesBilled", contract.OverageCyclesBilled);
                        sql.addDateTime("OverageFromDate", contract.OverageFromDate);
                        sql.addDateTime("OverageToDate", contract.OverageToDate.AddDays(-1));
                    }
                    else
                    {
                        sql.addInt("OverageCyclesBilled", 0);
                    }

                    sql.addZNDateTime("NonAdjustedOverageLastBillingDate", contract.NonAdjustedOverageLastBillingDate);
                    sql.addZNDateTime("NonAdjustedOverageNextBillingDate", contract.NonAdjustedOverageNextBillingDate);
                    sql.addZNDateTime("NonAdjustedOverageBillingStartDate", contract.NonAdjustedOverageBillingStartDate);

                    // At contract level no next overage amount is stored; when NextOvgMethod is
                    // not -1, only the method, increase value, rounding, date and schedule id are
                    // written.
                    if (contract.BillOverageCycles && contract.NextOvgMethod != -1)
                    {
                        sql.addInt("NextOvgMethod", contract.NextOvgMethod);
                        sql.addDouble("NextOvgRateIncreaseValue", contract.NextOvgRateIncreaseValue);
                        sql.addInt("NextOvgRoundNoDigits", contract.NextOvgRoundNoDigits);
                        sql.addZNDate("NextOvgIncreaseDate", contract.NextOvgIncreaseDate);
                        sql.addZNInt("NextOvgScheduleDetailID", contract.NextOvgScheduleDetailID);
                    }

                    sql.addDouble("Copies", contract.Copies);
                    sql.addDouble("ExpCopies", contract.ExpCopies);
                    sql.addBool("BillForServices", contract.BillForServices);
                    sql.addCurrency("BaseEarnedAmount", contract.BaseEarnedAmount);
                    sql.addCurrency("DiscountEarnedAmount", contract.DiscountEarnedAmount);
                    sql.addCurrency("MinimumBalance", contract.MinimumBalance);
                    sql.addCurrency("MinimumBilling", contract.MinimumBilling);
                    sql.addCurrency("UnearnedBalance", contract.UnearnedBalance);

                    sql.addCurrency("MiscChargeAmount", contract.MiscChargeAmount);
                    sql.addInt("MiscChargeTaxFlagID", contract.MiscChargeTaxFlagID);
                    sql.addInt("MiscChargeTaxFlag", contract.MiscChargeTaxFlag);
                    sql.addString("MiscChargeDescription", contract.MiscChargeDescription);
                    sql.addString("MiscChargeDescriptionBaseOnly", contract.MiscChargeDescriptionBaseOnly);
                    sql.addZNInt("MiscChargeGLID", contract.MiscChargeGLID);
                    sql.addZNInt("MiscChargeDeptID", contract.MiscChargeDeptID);
                    sql.addBool("MiscContinuous", contract.MiscContinuous);
                    sql.addInt("MiscChargeBillCycleFlag", contract.MiscChargeBillCycleFlag);

                    sql.addZNInt("ContractAdjCodeID", contract.ContractAdjCodeID);
                    // Adjustment tax flags, GL, department and description are written only when
                    // an adjustment code is set; ContractAdjCodeID itself is added on the line
                    // above in every case.
                    if (contract.ContractAdjCodeID != DG.DB.Utils.Basic.IDNull)
                    {
                        sql.addInt("ContractAdjBaseTaxFlagID", contract.ContractAdjBaseTaxFlagID);
                        sql.addInt("ContractAdjBaseTaxFlag", contract.ContractAdjBaseTaxFlag);
                        sql.addInt("ContractAdjOverageTaxFlagID", contract.ContractAdjOverageTaxFlagID);
                        sql.addInt("ContractAdjOverageTaxFlag", contract.ContractAdjOverageTaxFlag);
                        sql.addZNInt("ContractAdjBaseGLID", contract.ContractAdjBaseGLID);
                        sql.addZNInt("ContractAdjBaseDeptID", contract.ContractAdjBaseDeptID);
                        sql.addZNInt("ContractAdjOverageGLID", contract.ContractAdjOverageGLID);
                        sql.addZNInt("ContractAdjOverageDeptID", contract.ContractAdjOverageDeptID);
                        sql.addString("ContractAdjDescription", contract.ContractAdjDescription);
                    }

                    // Without base cycles the lease columns get fixed values: amount 0,
                    // LeaseTaxFlagID 1, LeaseTaxFlag 0, and IDNull for GL and department.
                    sql.addCurrency("LeaseAmount", contract.BillBaseCycles ? contract.LeaseAmount : 0);
                    sql.addInt("LeaseTaxFlagID", contract.BillBaseCycles ? contract.LeaseTaxFlagID : 1);
                    sql.addInt("LeaseTaxFlag", contract.BillBaseCycles ? contract.LeaseTaxFlag : 0);
                    sql.addZNInt("LeaseGLID", contract.BillBaseCycles ? contract.LeaseGLID : DG.DB.Utils.Basic.IDNull);
                    sql.addZNInt("LeaseDeptID", contract.BillBaseCycles ? contract.LeaseDeptID : DG.DB.Utils.Basic.IDNull);
                    sql.addBool("LeaseSumIndividualAmounts", contract.LeaseSumIndividualAmounts);
                    sql.addBool("LeaseUseIndividualTaxCodes", contract.LeaseUseIndividualTaxCodes);
                    // With base cycles, Amount is BaseAmount + MGBaseAmount + MiscChargeAmount +
                    // LeaseAmount, e.g. 100 + 20 + 5 + 30 = 155; without them it is
                    // MiscChargeAmount only (5). DiscAmount is not part of it, even when
                    // BillForServices is set.
                    sql.addCurrency("Amount", contract.BillBaseCycles ? contract.BaseAmount + contract.MGBaseAmount + contract.MiscChargeAmount + contract.LeaseAmount : contract.MiscChargeAmount);
                    sql.addBool("ProrateBillNow", contract.ProrateBillNowBase);
                    sql.addBool("ProrateBillNowOverages", contract.ProrateBillNowOverages);
                    sql.addBool("UseIndividualTaxCodes", contract.UseIndividualTaxCodes);
                    sql.addZNInt("TaxCodeID", contract.TaxCodeID);
                    sql.addZNInt("TaxExemptCodeID", contract.TaxExemptCodeID);
                    sql.addBool("Taxable", contract.Taxable);
                    sql.addInt("ContractStatusID", contract.ContractStatusID);
                    sql.addBool("Accrual", contract.Accrual);
                    sql.addZNDateTime("OuterMinCutoffDate", contract.OuterMinCutoffDate);
                    sql.addString("CreatorID", Common.AppUserName);
                    sql.addString("UpdatorID", Common.AppUserName);

                    // Inserted without asking for a returned id; the contract's child rows link
                    // back through BillingID plus ContractDetailID.
                    Connection.ExecuteStatement(sql);

                    // Contract base cycle charges are written only when billing base cycles; the
                    // loop bound reads SCQBilling.Contracts[i], the same object as contract.
                    if (contract.BillBaseCycles)
                    {
                        for (int j = 0; j < SCQBilling.Contracts[i].BaseCycleCharges.Count; j++)
                        {
                            CoSCBillingContractBaseCycleCharge charge = contract.BaseCycleCharges[j];
                            sql.Reset("SCQBillingContractBaseCycleCharges");

                            sql.addInt("BillingID", billingID);
                            sql.addInt("ContractDetailID", i + 1);
                            sql.addInt("CycleChargeDetailID", charge.CycleChargeDetailID);
                            sql.addCurrency("BaseAmount", charge.BaseAmount);

                            // NextBaseAmount is written only when this charge has a next method;
                            // -1 leaves it out.
                            if (charge.NextBaseMethod != -1)
                            {
                                sql.addCurrency("NextBaseAmount", charge.NextBaseAmount);
                            }

                            sql.addCurrency("NonAdjustedBaseAmount", charge.NonAdjustedBaseAmount);
                            sql.addCurrency("LeaseAmount", charge.LeaseAmount);
                            sql.addCurrency("NonAdjustedLeaseAmount", charge.NonAdjustedLeaseAmount);
                            sql.addDateTime("BaseFromDate", charge.BaseFromDate);
                            sql.addDateTime("BaseToDate", charge.BaseToDate.AddDays(-1));

                            // Rate-period, cycle-length and non-adjusted date columns are written
                            // only for charges with a non-zero BaseRatePeriod.
                            if (charge.BaseRatePeriod != 0)
                            {
                                sql.addInt("BaseBillingCycleMonths", charge.BaseBillingCycleMonths);
                                sql.addInt("BaseBillingCycleDays", charge.BaseBillingCycleDays);
                                sql.addDouble("BaseRatePeriod", charge.BaseRatePeriod);
                                sql.addInt("BaseRatePeriodType", (int)charge.BaseRatePeriodType);
                                sql.addDate("NonAdjustedBaseFromDate", charge.NonAdjustedBaseFromDate);
                                sql.addDate("NonAdjustedBaseToDate", charge.NonAdjustedBaseToDate.AddDays(-1));
                                sql.addZNDate("BaseBillingStartDate", charge.BaseBillingStartDate);
                            }

                            sql.addString("CreatorID", Common.AppUserName);
                            sql.addString("UpdatorID", Common.AppUserName);
                            
                            // Clearing the local before executing does not affect sql, whose
                            // values were already added.
                            charge = null;

                            Connection.ExecuteStatement(sql);
                        }
                    }

                    // Numbers only the misc charges that are actually inserted, so ids stay
                    // consecutive: charges [dated, undated, dated] get 1 and 2.
                    Int32 chargeID = 0;

                    for (int j = 0; j < SCQBilling.Contracts[i].MiscCharges.Count; j++)
                    {
                        CoSCBillingContractMiscCharge charge = new CoSCBillingContractMiscCharge();
                        charge = contract.MiscCharges[j];

                        // A misc charge with neither a base nor an overage from-date is skipped
                        // entirely, its cycle charges included, and does not use up a chargeID.
                        if (charge.BaseFromDate == DG.DB.Utils.Basic.DateNull && charge.OverageFromDate == DG.DB.Utils.Basic.DateNull)
                        {
                            continue;
                        }

                        chargeID++;

                        sql.Reset("SCQBillingContractMiscCharges");

                        sql.addInt("BillingID", billingID);
                        sql.addInt("ContractDetailID", i + 1);
                        sql.addInt("ContractMiscChargeDetailID", chargeID);

                        // Each date range is written only when its from-date is set, so a charge
                        // row can carry base dates, overage dates or both.
                        if (charge.BaseFromDate != DG.DB.Utils.Basic.DateNull)
                        {
                            sql.addZNDateTime("BaseFromDate", charge.BaseFromDate);
                            sql.addZNDateTime("BaseToDate", charge.BaseToDate.AddDays(-1));
                        }

                        if (charge.OverageFromDate != DG.DB.Utils.Basic.DateNull)
                        {
                            sql.addZNDateTime("OverageFromDate", charge.OverageFromDate);
                            sql.addZNDateTime("OverageToDate", charge.OverageToDate.AddDays(-1));
                        }

                        sql.addInt("ContractMiscChargeID", charge.ContractMiscChargeID);
                        sql.addZNInt("MiscChargeCodeID", charge.ChargeCodeID);
                        sql.addString("Description", charge.Description);
                        sql.addDouble("Quantity", charge.Quantity);
                        sql.addDouble("Rate", charge.Rate);
                        sql.addInt("GLID", charge.GLID);
                        sql.addZNInt("DeptID", charge.DeptID);
                        sql.addInt("TaxFlagID", charge.TaxFlagID);
                        sql.addInt("TaxFlag", charge.TaxFlag);
                        sql.addInt("BranchID", charge.BranchID);
                        sql.addInt("DivisionID", charge.DivisionID);
                        sql.addInt("BalanceSheetGroupID", charge.BalanceSheetGroupID);
                        sql.addZNInt("TaxCodeID", charge.TaxCodeID);
                        sql.addZNInt("TaxExemptCodeID", charge.TaxExemptCodeID);
                        sql.addBool("Taxable", charge.Taxable);
                        sql.addZNInt("LocationID", charge.LocationID);
                        sql.addString("Address", charge.Address);
                        sql.addString("City", charge.City);
                        sql.addString("State", charge.State);
                        sql.addString("Zip", charge.Zip);
                        sql.addString("County", charge.County);
                        sql.addString("Country", charge.Country);
                        sql.addInt("BillWithID", (int)charge.BillWithID);
                        sql.addInt("BillFrequencyID", (int)charge.BillFrequencyID);
                        sql.addCurrency("Amount", charge.Amount);
                        sql.addInt("Method", charge.Method);

                        if (charge.PercentMinimumAmountIsSet)
                            sql.addCurrency("PercentMinimumAmount", charge.PercentMinimumAmount);

                        if (charge.PercentMaximumAmountIsSet)
                            sql.addCurrency("PercentMaximumAmount", charge.PercentMaximumAmount);

                        sql.addString("CreatorID", Common.AppUserName);
                        sql.addString("UpdatorID", Common.AppUserName);

                        // This insert asks for a returned id; the cycle-charge rows below store it
                        // as BillingContractMiscChargeID next to the ContractDetailID/chargeID
                        // pair.
                        int miscChargeResultID = Connection.ExecuteStatement(sql, SQLStatement.StatementType.Insert, true);

                        // All cycle charges of an inserted misc charge are written, with no date
                        // or type filter.
                        for (int k = 0; k < charge.CycleCharges.Count; k++)
                        {
                            CoSCBillingContractMiscChargeCycleCharge cycleCharge = new CoSCBillingContractMiscChargeCycleCharge();
                            cycleCharge = charge.CycleCharges[k];

                            sql.Reset("SCQBillingContractMiscChargeCycleCharges");

                            sql.addInt("BillingID", billingID);
                            sql.addInt("ContractDetailID", i + 1);
                            sql.addInt("BillingContractMiscChargeID", miscChargeResultID);
                            sql.addInt("ContractMiscChargeDetailID", chargeID);

                            sql.addInt("CycleChargeDetailID", cycleCharge.CycleChargeDetailID);
                            sql.addDouble("Quantity", cycleCharge.Quantity);
                            sql.addCurrency("Rate", cycleCharge.Rate);
                            sql.addCurrency("Amount", cycleCharge.Amount);
                            sql.addCurrency("NonAdjustedAmount", cycleCharge.NonAdjustedAmount);
                            sql.addDateTime("FromDate", cycleCharge.FromDate);
                            sql.addDateTime("ToDate", cycleCharge.ToDate.AddDays(-1));
                            sql.addInt("BillWithID", (int)cycleCharge.BillWithID);

                            sql.addString("CreatorID", Common.AppUserName);
                            sql.addString("UpdatorID", Common.AppUserName);

                            cycleCharge = null;

                            Connection.ExecuteStatement(sql);
                        }

                        charge = null;
                    }


                    // Counts only equipment that passes IncludeEquipmentInBillingQueue; the number
                    // is written back to equip so meter rows later in this contract can use it.
                    Int32 equipDetailID = 0;

                    for (int j = 0; j < contract.Equipments.Count; j++)
                    {
                        CoSCBillingEquipment equip = contract.Equipments[j];
                        // The check uses the contract's three billing flags. Excluded equipment
                        // gets no row, its EquipmentDetailID and BillingEquipmentID are not set
                        // here, and its charges are skipped.
                        if (!equip.IncludeEquipmentInBillingQueue(contract.BillBaseCycles, contract.BillOverageCycles, contract.BillForServices))
                            continue;

                        sql.Reset("SCQBillingEquipments");

                        equipDetailID++;

                        // Written back onto the object because the meter loop below reads
                        // meter.BillingEquipment.EquipmentDetailID.
                        equip.EquipmentDetailID = equipDetailID;

                        sql.addInt("BillingID", billingID);
                        sql.addInt("ContractDetailID", i + 1);
                        sql.addInt("EquipmentDetailID", equip.EquipmentDetailID);
                        sql.addZNInt("EquipmentID", equip.EquipmentID);
                        sql.addZNInt("ItemID", equip.ItemID);
                        sql.addString("Description", equip.Description);
                        sql.addDouble("SCContractDetailInstance", equip.SCContractDetailInstance);
                        sql.addInt("ContractDetailTypeID", equip.ContractDetailTypeID);
                        // Parent columns are read from contract.Equipments at
                        // ParentBillingEquipmentIndex. The parent's BillingEquipmentID is set by
                        // its own insert in this loop, so the parent must come earlier in the list
                        // and pass the queue check for its id to belong to this billing.
                        if (equip.ParentBillingEquipmentIndex != Consts.INDEX_INVALID)
                        {
                            sql.addZNInt("ParentBillingEquipmentID", contract.Equipments[equip.ParentBillingEquipmentIndex].BillingEquipmentID);
                            sql.addZNDouble("ParentSCContractDetailID", contract.Equipments[equip.ParentBillingEquipmentIndex].SCContractDetailID);
                            sql.addBool("CombineWithParentBaseAmount", equip.CombineWithParentBaseAmount);
                        }
                        sql.addDouble("Quantity", equip.Quantity);

                        // IncludeOnInvoice is computed once here and stored on equip. It then
                        // gates the base and overage columns, the equipment's cycle and misc
                        // charges, and, through meter.BillingEquipment, the meter rows' overage
                        // dates and base cycle charges.
                        equip.IncludeOnInvoice = equip.IncludeEquipmentOnInvoice(contract.BillBaseCycles, contract.BillOverageCycles, contract.BillForServices);
                        sql.addBool("IncludeOnInvoice", equip.IncludeOnInvoice);

                        // Equipment that is on the queue but not on the invoice, or has no base
                        // cycles, gets zero amounts and BaseBillingTypeID 1 instead of its own
                        // values.
                        if (contract.BillBaseCycles && equip.IncludeOnInvoice)
                        {
                            sql.addZNDateTime("BaseFromDate", equip.BaseFromDate);
                            // A null to-date is passed through unchanged instead of being shifted
                            // back a day.
                            sql.addZNDateTime("BaseToDate", equip.BaseToDate != DG.DB.Utils.Basic.DateNull ? equip.BaseToDate.AddDays(-1) : DG.DB.Utils.Basic.DateNull);
                            sql.addZNDateTime("BillBaseFromDate", equip.BillBaseFromDate);
                            sql.addZNDateTime("BillBaseToDate", equip.BillBaseToDate != DG.DB.Utils.Basic.DateNull ? equip.BillBaseToDate.AddDays(-1) : DG.DB.Utils.Basic.DateNull);
                            sql.addCurrency("BaseAmount", equip.BaseAmount);
                            sql.addCurrency("UnitBaseAmount", equip.UnitBaseAmount);
                            sql.addCurrency("CurNonAdjustedBaseAmount", equip.CurNonAdjustedBaseAmount);
                            sql.addCurrency("LeaseAmount", equip.LeaseAmount);
                            sql.addBool("ProrateStart", equip.ProrateStart);
                            sql.addBool("ProrateEnd", equip.ProrateEnd);

                            sql.addZNDateTime("PrevBaseFromDate", equip.PrevBaseFromDate);
                            // PrevBaseToDate is written as held, without the one-day shift applied
                            // to the other to-dates.
                            sql.addZNDateTime("PrevBaseToDate", equip.PrevBaseToDate);
                            sql.addCurrency("PrevBaseAmount", equip.PrevBaseAmount);
                            sql.addCurrency("CurrentBaseAmount", equip.CurrentBaseAmount);
                            sql.addInt("BaseBillingTypeID", equip.BaseBillingTypeID);
                        }
                        else
                        {
                            sql.addCurrency("BaseAmount", 0);
                            sql.addCurrency("UnitBaseAmount", 0);
                            sql.addCurrency("PrevBaseAmount", 0);
                            sql.addCurrency("CurrentBaseAmount", 0);
                            sql.addCurrency("LeaseAmount", 0);
                            sql.addInt("BaseBillingTypeID", 1);
                        }

                        // Next base columns need base cycles, invoice inclusion and a
                        // NextBaseMethod other than -1.
                        if (contract.BillBaseCycles && equip.IncludeOnInvoice && equip.NextBaseMethod != -1)
                        {
                            sql.addCurrency("NextBaseAmount", equip.NextBaseAmount);
                            sql.addInt("NextBaseMethod", equip.NextBaseMethod);
                            sql.addDouble("NextBaseRateIncreaseValue", equip.NextBaseRateIncreaseValue);
                            sql.addInt("NextBaseRoundNoDigits", equip.NextBaseRoundNoDigits);
                            sql.addZNDate("NextBaseIncreaseDate", equip.NextBaseIncreaseDate);
                            sql.addZNInt("NextBaseScheduleDetailID", equip.NextBaseScheduleDetailID);
                        }

                        // Overage dates are written only with overage cycles and invoice
                        // inclusion.
                        if (contract.BillOverageCycles && equip.IncludeOnInvoice)
                        {
                            sql.addZNDateTime("OverageFromDate", equip.OverageFromDate);
                            sql.addZNDateTime("OverageToDate", equip.OverageToDate != DG.DB.Utils.Basic.DateNull ? equip.OverageToDate.AddDays(-1) : DG.DB.Utils.Basic.DateNull);
                        }

                        sql.addInt("MeterCount", equip.MeterCount);
                        sql.addDouble("Copies", equip.Copies);
                        sql.addInt("SCContractDetailID", equip.SCContractDetailID);
                        sql.addInt("LocationID", equip.LocationID);
                        sql.addString("Address", equip.Address);
                        sql.addString("City", equip.City);
                        sql.addString("State", equip.State);
                        sql.addString("Zip", equip.Zip);
                        sql.addString("Country", equip.Country);
                        sql.addString("LocationNotes", equip.LocationNotes);
                        sql.addZNInt("TaxCodeID", equip.TaxCodeID);
                        sql.addZNInt("TaxExemptCodeID", equip.TaxExemptCodeID);
                        sql.addBool("Taxable", equip.Taxable);
                        sql.addCurrency("DistTaxAmount", equip.DistTaxAmount);
                        sql.addCurrency("DistMGBaseAmount", equip.DistMGBaseAmount);
                        sql.addInt("DistCodeID", equip.BaseDistCodeID);
                        sql.addInt("BranchID", equip.BranchID);
                        sql.addInt("DivisionID", equip.DivisionID);
                        sql.addInt("BalanceSheetGroupID", equip.BalanceSheetGroupID);
                        sql.addInt("LeaseDivisionID", equip.LeaseDivisionID);
                        sql.addInt("LeaseBalanceSheetGroupID", equip.LeaseBalanceSheetGroupID);
                        sql.addString("StatusMsg", equip.StatusMsg);
                        sql.addInt("StatusMsgType", equip.StatusMsgType);
                        sql.addString("CreatorID", Common.AppUserName);
                        sql.addString("UpdatorID", Common.AppUserName);
                        // The returned id is stored on equip; child charge rows, parent lookups by
                        // later equipment and the meter rows all read BillingEquipmentID from the
                        // object.
                        equip.BillingEquipmentID = Connection.ExecuteStatement(sql, SQLStatement.StatementType.Insert, true);

                        // Equipment base cycle charges use the same gate as the base columns
                        // above.
                        if (contract.BillBaseCycles && equip.IncludeOnInvoice)
                        {
                            for (int k = 0; k < equip.BaseCycleCharges.Count; k++)
                            {
                                CoSCBillingEquipmentBaseCycleCharge charge = equip.BaseCycleCharges[k];
                                sql.Reset("SCQBillingEquipmentBaseCycleCharges");

                                sql.addInt("BillingID", billingID);
                                sql.addInt("ContractDetailID", i + 1);
                                sql.addInt("EquipmentDetailID", equip.EquipmentDetailID);
                                sql.addInt("BillingEquipmentID", equip.BillingEquipmentID);
                                sql.addInt("CycleChargeDetailID", charge.CycleChargeDetailID);
                                sql.addInt("DistCodeDetailTypeID", (int)charge.DistCodeDetailTypeID);
                                sql.addDouble("Quantity", charge.Quantity);
                                sql.addCurrency("UnitBaseAmount", charge.UnitBaseAmount);
                                sql.addCurrency("BaseAmount", charge.BaseAmount);

                                if (charge.NextBaseMethod != -1)
                                {
                                    sql.addCurrency("NextBaseAmount", charge.NextBaseAmount);
                                }

                                sql.addCurrency("NonAdjustedBaseAmount", charge.NonAdjustedBaseAmount);
                                sql.addCurrency("LeaseAmount", charge.LeaseAmount);
                                sql.addCurrency("NonAdjustedLeaseAmount", charge.NonAdjustedLeaseAmount);
                                sql.addCurrency("PrincipalAmount", charge.PrincipalAmount);
                                sql.addCurrency("InterestAmount", charge.InterestAmount);
                                sql.addDateTime("BaseFromDate", charge.BaseFromDate);
                                sql.addDateTime("BaseToDate", charge.BaseToDate.AddDays(-1));
                                sql.addBool("Bill", charge.Bill);

                                if (charge.BaseRatePeriod != 0)
                                {
                                    sql.addInt("BaseBillingCycleMonths", charge.BaseBillingCycleMonths);
                                    sql.addInt("BaseBillingCycleDays", charge.BaseBillingCycleDays);
                                    sql.addDouble("BaseRatePeriod", charge.BaseRatePeriod);
                                    sql.addInt("BaseRatePeriodType", (int)charge.BaseRatePeriodType);
                                    sql.addDate("NonAdjustedBaseFromDate", charge.NonAdjustedBaseFromDate);
                                    sql.addDate("NonAdjustedBaseToDate", charge.NonAdjustedBaseToDate.AddDays(-1));
                                    sql.addZNDate("BaseBillingStartDate", charge.BaseBillingStartDate);
                                }

                                sql.addString("CreatorID", Common.AppUserName);
                                sql.addString("UpdatorID", Common.AppUserName);
                                
                                charge = null;
                                Connection.ExecuteStatement(sql);
                            }
                        }

                        // Per-equipment counter, restarted for each equipment, that numbers only
                        // the misc charges actually inserted.
                        Int32 chargeID2 = 0;

                        for (int k = 0; k < equip.MiscCharges.Count; k++)
                        {
                            CoSCBillingContractMiscCharge charge = new CoSCBillingContractMiscCharge();
                            charge = equip.MiscCharges[k];

                            // Equipment not on the invoice gets no misc charge rows at all;
                            // otherwise undated charges are skipped as for contract misc charges.
                            if (!equip.IncludeOnInvoice || (charge.BaseFromDate == DG.DB.Utils.Basic.DateNull && charge.OverageFromDate == DG.DB.Utils.Basic.DateNull))
                            {
                                continue;
                            }

                            chargeID2++;

                            sql.Reset("SCQBillingEquipmentMiscCharges");

                            sql.addInt("BillingID", billingID);
                            sql.addInt("ContractDetailID", i + 1);
                            sql.addInt("EquipmentDetailID", equip.EquipmentDetailID);
                            sql.addInt("BillingEquipmentID", equip.BillingEquipmentID);
                            sql.addInt("EquipmentMiscChargeDetailID", chargeID2);

                            if (charge.BaseFromDate != DG.DB.Utils.Basic.DateNull)
                            {
                                sql.addZNDateTime("BaseFromDate", charge.BaseFromDate);
                                sql.addZNDateTime("BaseToDate", charge.BaseToDate.AddDays(-1));
                            }

                            if (charge.OverageFromDate != DG.DB.Utils.Basic.DateNull)
                            {
                                sql.addZNDateTime("OverageFromDate", charge.OverageFromDate);
                                sql.addZNDateTime("OverageToDate", charge.OverageToDate.AddDays(-1));
                            }

                            sql.addInt("ContractDetailMiscChargeID", charge.ContractDetailMiscChargeID);
                            sql.addZNInt("MiscChargeCodeID", charge.ChargeCodeID);
                            sql.addString("Description", charge.Description);
                            sql.addDouble("Quantity", charge.Quantity);
                            sql.addDouble("Rate", charge.Rate);
                            sql.addInt("GLID", charge.GLID);
                            sql.addZNInt("DeptID", charge.DeptID);
                            sql.addInt("TaxFlagID", charge.TaxFlagID);
                            sql.addInt("TaxFlag", charge.TaxFlag);
                            sql.addInt("BranchID", charge.BranchID);
                            sql.addInt("DivisionID", charge.DivisionID);
                            sql.addInt("BalanceSheetGroupID", charge.BalanceSheetGroupID);
                            sql.addZNInt("TaxCodeID", charge.TaxCodeID);
                            sql.addZNInt("TaxExemptCodeID", charge.TaxExemptCodeID);
                            sql.addBool("Taxable", charge.Taxable);
                            sql.addZNInt("LocationID", charge.LocationID);
                            sql.addString("Address", charge.Address);
                            sql.addString("City", charge.City);
                            sql.addString("State", charge.State);
                            sql.addString("Zip", charge.Zip);
                            sql.addString("County", charge.County);
                            sql.addString("Country", charge.Country);
                            sql.addInt("BillWithID", (int)charge.BillWithID);
                            sql.addInt("BillFrequencyID", (int)charge.BillFrequencyID);
                            sql.addCurrency("Amount", charge.Amount);
                            sql.addInt("Method", charge.Method);

                            if (charge.PercentMinimumAmountIsSet)
                                sql.addCurrency("PercentMinimumAmount", charge.PercentMinimumAmount);

                            if (charge.PercentMaximumAmountIsSet)
                                sql.addCurrency("PercentMaximumAmount", charge.PercentMaximumAmount);

                            sql.addString("CreatorID", Common.AppUserName);
                            sql.addString("UpdatorID", Common.AppUserName);

                            // Id of the equipment misc charge row, stored on each of its
                            // cycle-charge rows as BillingEquipmentMiscChargeID.
                            int miscChargeResultID = Connection.ExecuteStatement(sql, SQLStatement.StatementType.Insert, true);

                            for (int l = 0; l < charge.CycleCharges.Count; l++)
                            {
                                CoSCBillingContractMiscChargeCycleCharge cycleCharge = new CoSCBillingContractMiscChargeCycleCharge();
                                cycleCharge = charge.CycleCharges[l];

                                sql.Reset("SCQBillingEquipmentMiscChargeCycleCharges");

                                sql.addInt("BillingID", billingID);
                                sql.addInt("ContractDetailID", i + 1);
                                sql.addInt("EquipmentDetailID", equip.EquipmentDetailID);
                                sql.addInt("BillingEquipmentID", equip.BillingEquipmentID);
                                sql.addInt("EquipmentMiscChargeDetailID", chargeID2);
                                sql.addInt("BillingEquipmentMiscChargeID", miscChargeResultID);
                                sql.addInt("CycleChargeDetailID", cycleCharge.CycleChargeDetailID);
                                sql.addDouble("Quantity", cycleCharge.Quantity);
                                sql.addCurrency("Rate", cycleCharge.Rate);
                                sql.addCurrency("Amount", cycleCharge.Amount);
                                sql.addCurrency("NonAdjustedAmount", cycleCharge.NonAdjustedAmount);
                                sql.addDateTime("FromDate", cycleCharge.FromDate);
                                sql.addDateTime("ToDate", cycleCharge.ToDate.AddDays(-1));
                                sql.addInt("BillWithID", (int)cycleCharge.BillWithID);

                                sql.addString("CreatorID", Common.AppUserName);
                                sql.addString("UpdatorID", Common.AppUserName);

                                cycleCharge = null;

                                Connection.ExecuteStatement(sql);
                            }

                            charge = null;
                        }


                        equip = null;
                    }

                    // Numbers only meter groups with at least one meter; the number is written
                    // back to group for its child rows.
                    Int32 groupDetailID = 0;

                    for (int j = 0; j < SCQBilling.Contracts[i].MeterGroups.Count; j++)
                    {
                        CoSCBillingMeterGroup group = contract.MeterGroups[j];
                        // Groups with MeterCount 0 or below are skipped along with their overages,
                        // meters and cycle charges; the overage-minimums block below applies the
                        // same MeterCount > 0 rule.
                        if (group.MeterCount <= 0)
                            continue;

                        groupDetailID++;

                        group.MeterGroupDetailID = groupDetailID;

                        sql.Reset("SCQBillingMeterGroups");

                        sql.addInt("BillingID", billingID);
                        sql.addInt("ContractDetailID", i + 1);
                        sql.addInt("MeterGroupDetailID", group.MeterGroupDetailID);
                        sql.addInt("ContractMeterGroupID", group.ContractMeterGroupID);
                        sql.addZNInt("BaseDistributionCodeID", group.BaseDistID);
                        sql.addInt("OverageTypeID", group.OverageDistID);
                        sql.addInt("OverageMethodID", group.OverageMethodID);
                        sql.addString("ContractMeterGroup", group.ContractMeterGroup);
                        sql.addString("ContractMeterGroupDescription", group.Description);
                        sql.addDouble("CoveredCopies", group.CoveredCopies);
                        sql.addDouble("NonAdjustedCoveredCopies", group.NonAdjustedCoveredCopies);

                        if (contract.BillOverageCycles)
                        {
                            // Overage dates come from the contract when the group has no billing
                            // cycle of its own (IDNull). A group with its own cycle uses its own
                            // dates and cycles billed, and writes no dates when its OverageToDate
                            // is null.
                            if (group.OverageBillingCycleID == DG.DB.Utils.Basic.IDNull)
                            {
                                sql.addZNDateTime("OverageFromDate", contract.OverageFromDate);
                                sql.addZNDateTime("OverageToDate", contract.OverageToDate.AddDays(-1));
                            }
                            else if (group.OverageToDate != DG.DB.Utils.Basic.DateNull)
                            {
                                sql.addZNDateTime("OverageFromDate", group.OverageFromDate);
                                sql.addZNDateTime("OverageToDate", group.OverageToDate.AddDays(-1));
                                sql.addZNInt("OverageCyclesBilled", group.OverageCyclesBilled);
                            }
                            
                            sql.addDouble("NextCoveredCopies", group.NextCoveredCopies);
                            sql.addZNDate("NonAdjustedNextCoveredCopiesDate", group.NonAdjustedNextCoveredCopiesDate);
                            sql.addDouble("UsedCoveredCopies", group.UsedCoveredCopies);
                        }
                        else
                            sql.addDouble("UsedCoveredCopies", 0);

                        sql.addZNInt("OverageBillingCycleID", group.OverageBillingCycleID);
                        sql.addZNDateTime("NonAdjustedOverageLastBillingDate", group.NonAdjustedOverageLastBillingDate);
                        sql.addZNDateTime("NonAdjustedOverageNextBillingDate", group.NonAdjustedOverageNextBillingDate);
                        sql.addInt("CoveredCopiesPer", (int)group.CoveredCopiesPer);
                        sql.addDouble("CoveredCopiesOvgMultiplier", group.CoveredCopiesOvgMultiplier);
                        sql.addDouble("CoveredCopiesBaseMultiplier", group.CoveredCopiesBaseMultiplier);
                        sql.addBool("BillMeterGroupBaseAmount", group.BillMeterGroupBaseAmount);

                        // Base amount and billed covered-copy balances are written only with base
                        // cycles; otherwise BaseAmount is 0.
                        if (contract.BillBaseCycles)
                        {
                            sql.addCurrency("BaseAmount", group.BaseAmount);
                            sql.addDouble("BilledCoveredCopiesBalance", group.BilledCoveredCopiesBalance);
                            sql.addDouble("BilledCoveredCopies", group.BilledCoveredCopies);
                        }
                        else
                            sql.addCurrency("BaseAmount", 0);

                        sql.addString("OvgChargeType", group.OvgChargeType);
                        sql.addDouble("AvgGroupRate", group.AvgGroupRate);
                        sql.addDouble("EffectiveRate", group.EffectiveRate);
                        sql.addDouble("BaseRatePerCopy", group.BaseRatePerCopy);
                        sql.addDouble("NonAdjustedBaseRatePerCopy", group.NonAdjustedBaseRatePerCopy);
                        sql.addInt("RoundBaseAmountDigits", group.RoundBaseAmountDigits);
                        sql.addInt("MeterCount", group.MeterCount);

                        if (contract.BillBaseCycles && group.NextBaseMethod != -1)
                        {
                            sql.addDouble("NextBaseRatePerCopy", group.NextBaseRatePerCopy);
                            sql.addInt("NextBaseMethod", group.NextBaseMethod);
                            sql.addDouble("NextBaseRateIncreaseValue", group.NextBaseRateIncreaseValue);
                            sql.addInt("NextBaseRoundNoDigits", group.NextBaseRoundNoDigits);
                            sql.addZNDate("NextBaseIncreaseDate", group.NextBaseIncreaseDate);
                            sql.addZNInt("NextBaseScheduleDetailID", group.NextBaseScheduleDetailID);
                        }

                        if (contract.BillOverageCycles && group.NextOvgMethod != -1)
                        {
                            sql.addInt("NextOvgMethod", group.NextOvgMethod);
                            sql.addDouble("NextOvgRateIncreaseValue", group.NextOvgRateIncreaseValue);
                            sql.addInt("NextOvgRoundNoDigits", group.NextOvgRoundNoDigits);
                            sql.addZNDate("NextOvgIncreaseDate", group.NextOvgIncreaseDate);
                            sql.addZNInt("NextOvgScheduleDetailID", group.NextOvgScheduleDetailID);
                        }

                        sql.addString("CreatorID", Common.AppUserName);
                        sql.addString("UpdatorID", Common.AppUserName);
                        sql.addBool("ApplyToMinimumBilling", group.ApplyToMinimumBilling);
                        // The returned id links this group's overage rates, overage cycle charges,
                        // meters and base cycle charges.
                        int meterGroupID = Connection.ExecuteStatement(sql, SQLStatement.StatementType.Insert, true);

                        if (contract.BillOverageCycles)
                        {
                            // Every overage rate tier of the group is written, with rate, credit
                            // rate and range ending as held.
                            for (int mgrates = 0; mgrates < group.OvgCharges.Count; mgrates++)
                            {
                                CoSCBillingOvgCharge ovg = group.OvgCharges[mgrates];
                                sql.Reset("SCQBillingMeterGroupOverages");

                                sql.addInt("BillingID", billingID);
                                sql.addInt("ContractDetailID", i + 1);
                                sql.addInt("BillingMeterGroupID", meterGroupID);
                                sql.addInt("MeterGroupDetailID", group.MeterGroupDetailID);
                                sql.addInt("OverageDetailID", ovg.OverageDetailID);
                                sql.addDouble("Rate", ovg.OverageRate);
                                sql.addDouble("CreditRate", ovg.CreditRate);
                                sql.addDouble("RangeEnding", ovg.RangeEnding);
                                sql.addString("CreatorID", Common.AppUserName);
                                sql.addString("UpdatorID", Common.AppUserName);

                                ovg = null;
                                Connection.ExecuteStatement(sql);
                            }

                            for (int agcycles = 0; agcycles < group.OverageCycleCharges.Count; agcycles++)
                            {
                                CoSCBillingMeterGroupOverageCycleCharge charge = new CoSCBillingMeterGroupOverageCycleCharge();
                                charge = group.OverageCycleCharges[agcycles];

                                // Only Standard and Prorate cycle types are stored; any other type
                                // is skipped.
                                if (charge.CycleType != CoSCBillingCycleCharge.enumType.ectStandard && charge.CycleType != CoSCBillingCycleCharge.enumType.ectProrate)
                                {
                                    charge = null;
                                    continue;
                                }

                                sql.Reset("SCQBillingMeterGroupOverageCycleCharges");

                                sql.addInt("BillingID", billingID);
                                sql.addInt("ContractDetailID", i + 1);
                                sql.addInt("MeterGroupDetailID", group.MeterGroupDetailID);
                                sql.addInt("BillingMeterGroupID", meterGroupID);
                                sql.addDateTime("OverageFromDate", charge.OverageFromDate);
                                sql.addDateTime("OverageToDate", charge.OverageToDate.AddDays(-1));
                                sql.addInt("CycleChargeDetailID", charge.CycleChargeDetailID);
                                sql.addDouble("CoveredCopies", charge.CoveredCopies);
                                sql.addDouble("NonAdjustedCoveredCopies", charge.NonAdjustedCoveredCopies);
                                sql.addString("CreatorID", Common.AppUserName);
                                sql.addString("UpdatorID", Common.AppUserName);

                                charge = null;
                                Connection.ExecuteStatement(sql);
                            }
                        }

                        // Per-group meter counter that numbers only the meters whose equipment is
                        // on the queue.
                        Int32 meterDetailID = 0;
                        for (int k = 0; k < group.Meters.Count; k++)
                        {
                            CoSCBillingMeter meter = new CoSCBillingMeter();
                            meter = group.Meters[k];

                            // Applies the same queue check, with the same three contract flags,
                            // that decided whether this meter's equipment got a row above; the
                            // EquipmentDetailID and BillingEquipmentID written below are the ones
                            // that loop stored on it.
                            if (!meter.BillingEquipment.IncludeEquipmentInBillingQueue(contract.BillBaseCycles, contract.BillOverageCycles, contract.BillForServices))
                            {
                                meter = null;
                                continue;
                            }
                            
                            meterDetailID++;

                            // SCQBillingMeters rows carry no BillingID or ContractDetailID; they
                            // link to the billing through BillingMeterGroupID and to the equipment
                            // through BillingEquipmentID.
                            sql.Reset("SCQBillingMeters");

                            sql.addInt("MeterGroupDetailID", group.MeterGroupDetailID);
                            sql.addInt("MeterDetailID", meterDetailID);
                            sql.addInt("BillingMeterGroupID", meterGroupID);
                            sql.addInt("EquipmentDetailID", meter.BillingEquipment.EquipmentDetailID);
                            sql.addInt("BillingEquipmentID", meter.BillingEquipment.BillingEquipmentID);
                            sql.addInt("MeterID", meter.MeterID);
                            sql.addString("MeterType", meter.MeterType);
                            sql.addString("MeterDescription", meter.MeterDescription);
                            sql.addInt("EquipmentID", meter.EquipmentID);
                            sql.addInt("SCContractDetailID", meter.SCContractDetailID);
                            sql.addDouble("ExpectedMonthlyVolume", meter.ExpectedMonthlyVolume);
                            sql.addDouble("DistUsedCoveredCopies", meter.DistUsedCoveredCopies);
                            sql.addDouble("DistBilledCoveredCopies", meter.DistBilledCoveredCopies);
                            sql.addDouble("BilledCoveredCopiesBalance", meter.BilledCoveredCopiesBalance);
                            // Meter overage dates need overage cycles, an overage to-date on the
                            // meter, its group and its equipment, and the equipment on the
                            // invoice; if any of these is missing, the meter row has no overage
                            // dates.
                            if (contract.BillOverageCycles && meter.OverageToDate != DG.DB.Utils.Basic.DateNull && group.OverageToDate != DG.DB.Utils.Basic.DateNull && meter.BillingEquipment.OverageToDate != DG.DB.Utils.Basic.DateNull && meter.BillingEquipment.IncludeOnInvoice)
                            {
                                sql.addZNDateTime("OverageFromDate", meter.OverageFromDate);
                                sql.addZNDateTime("OverageToDate", meter.OverageToDate.AddDays(-1));
                            }
                            sql.addCurrency("DistBaseAmount", meter.DistBaseAmount);
                            sql.addString("CreatorID", Common.AppUserName);
                            sql.addString("UpdatorID", Common.AppUserName);
                            // The returned id is stored on the meter and used as BillingMeterID on
                            // its base cycle charges.
                            meter.BillingMeterID = Connection.ExecuteStatement(sql, SQLStatement.StatementType.Insert, true);

                            if (contract.BillBaseCycles && meter.BillingEquipment.IncludeOnInvoice)
                            {
                                for (int metercycles = 0; metercycles < meter.BaseCycleCharges.Count; metercycles++)
                                {
                                    CoSCBillingMeterBaseCycleCharge charge = meter.BaseCycleCharges[metercycles];

                                    sql.Reset("SCQBillingMeterBaseCycleCharges");

                                    // These rows also carry no BillingID; they link through
                                    // BillingMeterGroupID, MeterDetailID and BillingMeterID.
                                    sql.addInt("BillingMeterGroupID", meterGroupID);
                                    sql.addInt("MeterDetailID", meterDetailID);
                                    sql.addInt("BillingMeterID", meter.BillingMeterID);
                                    sql.addInt("CycleChargeDetailID", charge.CycleChargeDetailID);
                                    sql.addDouble("DistBilledCoveredCopies", charge.DistBilledCoveredCopies);
                                    sql.addCurrency("DistPercent", charge.DistPercent);
                                    sql.addCurrency("DistBaseAmount", charge.DistBaseAmount);
                                    sql.addDateTime("BaseFromDate", charge.BaseFromDate);
                                    sql.addDateTime("BaseToDate", charge.BaseToDate.AddDays(-1));
                                    // Meter cycle charges take Accrual from the contract, not from
                                    // the charge.
                                    sql.addBool("Accrual", contract.Accrual);
                                    sql.addString("CreatorID", Common.AppUserName);
                                    sql.addString("UpdatorID", Common.AppUserName);

                                    charge = null;
                                    Connection.ExecuteStatement(sql);
                                }
                            }
                            meter = null;
                        }

                        // Group base cycle charges are inserted after the group's meters, and only
                        // Standard and Prorate cycle types are kept.
                        if (contract.BillBaseCycles)
                        {
                            for (int mgcycles = 0; mgcycles < group.BaseCycleCharges.Count; mgcycles++)
                            {
                                CoSCBillingMeterGroupBaseCycleCharge charge = group.BaseCycleCharges[mgcycles];
                                if (charge.CycleType != CoSCBillingCycleCharge.enumType.ectStandard && charge.CycleType != CoSCBillingCycleCharge.enumType.ectProrate)
                                {
                                    charge = null;
                                    continue;
                                }

                                sql.Reset("SCQBillingMeterGroupBaseCycleCharges");

                                sql.addInt("BillingID", billingID);
                                sql.addInt("ContractDetailID", i + 1);
                                sql.addInt("MeterGroupDetailID", group.MeterGroupDetailID);
                                sql.addInt("BillingMeterGroupID", meterGroupID);
                                sql.addInt("CycleChargeDetailID", charge.CycleChargeDetailID);
                                sql.addDateTime("BaseFromDate", charge.BaseFromDate);
                                sql.addDateTime("BaseToDate", charge.BaseToDate.AddDays(-1));
                                sql.addDateTime("NonAdjustedBaseFromDate", charge.NonAdjustedBaseFromDate);
                                sql.addDateTime("NonAdjustedBaseToDate", charge.NonAdjustedBaseToDate.AddDays(-1));
                                // The covered-copy columns are written as 0 on these rows,
                                // whatever values the charge holds.
                                sql.addDouble("BilledCoveredCopies", 0.0);
                                sql.addDouble("CoveredCopies", 0.0);
                                sql.addDouble("NonAdjustedCoveredCopies", 0.0);
                                sql.addCurrency("BaseAmount", charge.BaseAmount);
                                sql.addDouble("BaseRatePerCopy", charge.BaseRatePerCopy);

                                if (charge.NextBaseMethod != -1)
                                {
                                    sql.addDouble("NextBaseRatePerCopy", charge.NextBaseRatePerCopy);
                                }

                                sql.addDouble("NonAdjustedBaseRatePerCopy", charge.NonAdjustedBaseRatePerCopy);
                                sql.addString("CreatorID", Common.AppUserName);
                                sql.addString("UpdatorID", Common.AppUserName);

                                charge = null;
                                Connection.ExecuteStatement(sql);
                            }
                        }

                        group = null;
                    }

                    // Runs only when the contract carries an overage minimums object with a
                    // positive MinimumTypeID.
                    if (SCQBilling.Contracts[i].ContractOverageMinimums != null && contract.ContractOverageMinimums.MinimumTypeID > 0)
                    {
                        //If we are performing an overage minimums contract (Minimim type of None i.e. 0 means we aren't;
                        CoSCQBillingContractOverageMinimums contractOverageMinimums = new CoSCQBillingContractOverageMinimums();
                        // The assignment replaces the new instance with the contract's own object,
                        // so the keys set below are set on contract.ContractOverageMinimums itself
                        // before Save.
                        contractOverageMinimums = contract.ContractOverageMinimums;
                        contractOverageMinimums.BillingID = billingID;
                        contractOverageMinimums.ContractID = contract.ContractOverageMinimums.ContractID;
                        // Uses the same i + 1 as this contract's other rows.
                        contractOverageMinimums.ContractDetailID = i + 1;
                        contractOverageMinimums.Save();

                        // A detail is saved once, just before its first meter group that matches a
                        // non-empty billing meter group; a detail whose groups all fail that test
                        // is not saved. E.g. with groups G1 (MeterCount 0) and G2 (3 meters), the
                        // detail and G2 are saved and G1 is not.
                        foreach (var overageMinimumBillingDetail in contract.ContractOverageMinimums.OverageMinimumBillingDetails)
                        {
                            Boolean detailHasGroups = false;

                            foreach (var overageMeterGroup in overageMinimumBillingDetail.OverageMinimumBillingMeterGroups)
                            {
                                // Matches by ContractMeterGroupID; FirstOrDefault gives null when
                                // no meter group has that id, and the group is then skipped.
                                var meterGroup = contract.MeterGroups.FirstOrDefault(mg => mg.ContractMeterGroupID == overageMeterGroup.MeterGroupID);
                                if (meterGroup != null && meterGroup.MeterCount > 0) //Only save meter groups that are not empty.
                                {
                                    if (!detailHasGroups)
                                    {
                                        overageMinimumBillingDetail.BillingID = billingID;
                                        overageMinimumBillingDetail.ContractID = contract.ContractOverageMinimums.ContractID;
                                        overageMinimumBillingDetail.ContractDetailID = contractOverageMinimums.ContractDetailID;
                                        overageMinimumBillingDetail.Save();
                                        detailHasGroups = true;
                                    }

                                    overageMeterGroup.BillingID = billingID;
                                    overageMeterGroup.ContractID = contract.ContractOverageMinimums.ContractID;
                                    overageMeterGroup.ContractDetailID = contractOverageMinimums.ContractDetailID;
                                    overageMeterGroup.Save();
                                }
                            }
                        }
                    }


                    contract = null;
                }

                // Committed only after all contracts have been written; BeginTrans and CommitTrans
                // use the same name and the same ref flag.
                Connection.CommitTrans("InsertQBilling", ref transAlreadyOpen);

                // The value returned is the counter value taken before the inserts.
                return billingID;
            }
            finally
            {
                // Runs on every exit from the try block, including the IDNull return and any
                // exception; rollback happens only when transAlreadyOpen is true at this point.
                if (transAlreadyOpen)
                    Connection.RollbackTrans("InsertQBilling", transAlreadyOpen);
            }
        }
    }
}
