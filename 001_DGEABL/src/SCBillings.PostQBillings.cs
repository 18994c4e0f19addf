/*
 * Turns queued billings (SCQBillings and the queue tables around them) into proposals or billings,
 * and clears that queue. The two public posting methods walk a list of step records and report
 * progress each time the step value changes. For each record they read the queued billing's
 * payment terms, work out a discount date and a due date, and pass the billing to a routine that
 * posts one billing. A -1 from that routine stops the run and is returned to the caller.
 * PostQBillingToProposals checks that the current user owns the billing, sets active contracts to
 * pending, picks a proposal number not yet in use and calls a stored procedure, all inside one
 * named transaction. The delete methods remove queued billings one ID at a time, or empty every
 * queue table in a single transaction.
 */
using System;
using System.Collections.Generic;

using DG.DB;
using DG.DB.Utils;

using static DG.Environment.Common;

using DG.Common;
using DG.Common.Diagnostics;


using DG.Utils;
using DG.Resources;
using static DG.Utils.ProgressIndicatorUtils;

namespace DG.EA.BL
{
    partial class SCBillings
    {
        /// <summary>
        /// Posts one queued billing as a proposal. It returns the proposal ID produced by the
        /// stored procedure. It returns 0 when the billing has no SCQBillingContracts row or its
        /// UpdatorID is another user. It returns -1 when the procedure reports failure, after
        /// rolling back.
        /// </summary>
        private static int PostQBillingToProposals(int lBillingID, DateTime dt, double dTermDiscountRate,
            DateTime dtTermDiscountDate, DateTime dtDueDate, string strBatch, bool bFirstTime)
        {
            int PostQBillingToProposalsRet = 0;

            Results rsQBill = null;
            SQLStatement stSCStatement = null;
            Command cmSCCommand = null;
            string sProposalNumber = string.Empty;

            bool bTrans = false;

            int lOldContractLeaseID;
            int lOldExtendedtypeID;



            try
            {
                //This check prevents posting a billing that is not assigned to the user without having to change the whole
                //billing process. (AWE Security)
                if (Connection.GetResults("SELECT UpdatorID FROM SCQBillingContracts WHERE BillingID = " + lBillingID.ToString(), out rsQBill))
                {
                    // Only the stored name is trimmed, and both sides are lowercased, so a stored
                    // "ADMIN " matches an app user "admin". On a mismatch the method returns 0
                    // before any transaction is opened, so nothing needs to be rolled back.
                    if (rsQBill.FieldValueString("UpdatorID").Trim().ToLower() != AppUserName.ToLower())
                    {
                        Connection.CloseResults(rsQBill);
                        return PostQBillingToProposalsRet; //Baseline return value is 0;
                    }
                }
                else
                {
                    // No row for this BillingID means there is nothing to post, so the method
                    // returns the baseline 0.
                    Connection.CloseResults(rsQBill);
                    return PostQBillingToProposalsRet; //Baseline return value is 0;
                }

                Connection.CloseResults(rsQBill);

                // The transaction starts only after the ownership check. The status updates, the
                // proposal-number check and the stored procedure therefore all commit or roll back
                // together under the name "CreateProposals".
                Connection.BeginTrans("CreateProposals", ref bTrans);
                
                stSCStatement = new SQLStatement();

                // Reads the contracts joined to this billing's queued contract rows. Rows flagged
                // ProrateBillNow are left out unless they have an OverageToDate. Only ContractID
                // and ContractStatusID are used in the loop below.
                if (Connection.GetNestedResults("SELECT " +
                    "c.ExpDate, " +
                    "c.BaseNextBillingDate, " +
                    "c.BaseLastBillingDate, " +
                    "c.BaseBillingCycleID, " +
                    "bc.BaseFromDate, " +
                    "bc.BaseToDate, " +
                    "c.BaseBillingStartDate, " +
                    " c.BaseBilledThruDate, " +
                    "c.BaseAccrualStartDate, " +
                    "c.OverageBillingStartDate, " +
                    " c.OverageBilledThruDate, " +
                    " c.OverageNextBillingDate, " +
                    " c.OverageLastBillingDate, " +
                    " c.OverageBillingCycleID, " +
                    " bc.OverageFromDate, " +
                    " bc.OverageToDate," +
                    "bc.NextBaseAmount," +
                    "bc.NextBaseMethod," +
                    "bc.NextOvgMethod, " +
                    "c.MiscContinuous, " +
                    "c.MiscChargeAmount, " +
                    "c.ContractID, " +
                    "c.ContractLeaseID, " +
                    "c.ExtendedTypeID," +
                    "c.BSABillForServices, " +
                    "c.SumIndividualBaseRates, " +
                    "bc.ProrateBillNow, " +
                    "c.RenewedID, " +
                    "c.ContractStatusID " +
                    "FROM SCContracts c, SCQBillingContracts bc " +
                    "WHERE bc.ContractID = c.ContractID AND (bc.ProrateBillNow = 0 OR bc.OverageToDate IS NOT NULL) " +
                    "AND bc.BillingID = " + lBillingID.ToString(), out rsQBill))
                {
                    lOldContractLeaseID = rsQBill.NZFieldValueInt("ContractLeaseID");
                    lOldExtendedtypeID = rsQBill.NZFieldValueInt("ExtendedTypeID");

                    while (rsQBill.HasMoreRecords())
                    {
                        // Reset runs for every row, so the column and WHERE clause built for the
                        // previous contract don't pile up in the next statement.
                        stSCStatement.Reset("SCContracts");
                        bool updateContract = false;

                        // Only contracts with status csAcitve are moved to csPending. Contracts
                        // with any other status are left as they are, and no statement is executed
                        // for them.
                        if (rsQBill.FieldValueInt("ContractStatusID") == (int)CoSCContracts.contractStatusEnum.csAcitve)
                        {
                            stSCStatement.addInt("ContractStatusID", (int)CoSCContracts.contractStatusEnum.csPending);
                            updateContract = true;
                        }

                        stSCStatement.Where.Append(" ContractID = [@ContractID]");
                        stSCStatement.Where.addInt("@ContractID", rsQBill.FieldValueInt("ContractID"));

                        // The statement runs only when the status column was added. Rows whose
                        // status is kept cause no database write.
                        if (updateContract) { Connection.ExecuteStatement(stSCStatement); }

                        rsQBill.MoveNext();
                    }
                }

                Connection.CloseResults(rsQBill);

                // Draws counter values until one is not already used as a ProposalNumber in
                // SCProposals. This keeps a value that already exists in the table from being
                // reused. Each pass queries with the newly drawn number.
                bool existingNumber = true;
                while (existingNumber)
                {
                    sProposalNumber = Core.GetRegCounterEZ(Core.REG_SUBKEY_ENUM.SCEA_ASSETS, "ProposalNumber");
                    if (!Connection.GetResults("SELECT 1 FROM SCProposals WHERE ProposalNumber = " + Basic.SQLQuotedString(sProposalNumber), out rsQBill))
                    {
                        existingNumber = false;
                    }

                    Connection.CloseResults(rsQBill);
                }

                cmSCCommand = new Command();
                // Eleven parameters are added below: ten inputs and the output @ri_ProposalID.
                cmSCCommand.SetProcedure("SC_PostQBillingToProposal", 11);
                cmSCCommand.AddString("@vs_UserID", AppUserName, 8);
                cmSCCommand.AddInt("@vi_BillingID", lBillingID);
                cmSCCommand.AddString("@vs_ProposalNumber", sProposalNumber, 15);
                cmSCCommand.AddString("@vs_Type", "P", 2);
                cmSCCommand.AddDouble("@vf_TermDiscountRate", dTermDiscountRate);
                // A discount date is sent only when there is a discount rate. For example, rate
                // 0.02 sends the computed date, while rate 0 sends Basic.DateNull whatever date
                // the caller passed.
                cmSCCommand.AddZNDate("@vd_TermDiscountDate", dTermDiscountRate != 0 ? dtTermDiscountDate : Basic.DateNull);
                cmSCCommand.AddDateTime("@vd_Date", dt);
                
                cmSCCommand.AddDate("@vd_DueDate", dtDueDate);
                cmSCCommand.AddString("@vs_Batch", strBatch, 15);
                cmSCCommand.AddBool("@vb_FirstTime", bFirstTime);
                cmSCCommand.AddInt("@ri_ProposalID", 0, Command.ParameterDirection.Output);

                Connection.ExecuteCommand(cmSCCommand);

                // The procedure's output proposal ID becomes this method's return value.
                PostQBillingToProposalsRet = cmSCCommand.ParameterInt("@ri_ProposalID");

                stSCStatement = null;


                // The procedure reports failure with -1. The transaction is rolled back here and
                // -1 is passed up, so the calling loop stops posting further billings.
                if (PostQBillingToProposalsRet == -1)
                {
                    cmSCCommand = null;
                    Connection.RollbackTrans("CreateProposals", bTrans);
                    return PostQBillingToProposalsRet;
                }

                cmSCCommand = null;

                Connection.CommitTrans("CreateProposals", ref bTrans);
            }
            finally
            {
                // Runs on every exit, including exceptions thrown by the queries or the procedure.
                // It rolls back only while bTrans is still true.
                if (bTrans) Connection.RollbackTrans("CreateProposals", bTrans);
            }

            return PostQBillingToProposalsRet;
        }

        /// <summary>
        /// Posts each listed queued billing as a proposal. It returns how many billings were found,
        /// or -1 as soon as one posting fails. Proposals already posted in earlier iterations went
        /// through their own transactions and are not undone here.
        /// </summary>
        public static int SC_PostQBillingsToProposals(DateTime dt, string strBatch, List<StepRecord> oBillingRecords, IProgressIndicator oProgressListener)
        {
            int iSC_PostQBillingsToProposalsRet = 0;

            Results rsQBill = null;

            double dTermDiscountRate = 0;
            DateTime dtTermDiscountDate = Basic.DateNull;
            DateTime dtDueDate = Basic.DateNull;

            int lInvoiceCount = 0;

            SQLString queryString = new SQLString();

            int lastStepValue = -1;
            int stepCount = 0;
            for (int iCounter = 0; iCounter < oBillingRecords.Count; ++iCounter)
            {
                // Progress moves once for each run of equal StepValue, not once per record. Step
                // values 1,1,2 give two AdvanceStep calls, numbered 1 and 2. Values 1,2,1 give
                // three, because only a change from the previous record counts.
                if (oProgressListener != null && lastStepValue != oBillingRecords[iCounter].StepValue)
                {
                    stepCount++;
                    oProgressListener.AdvanceStep(Strings.MessageStringGet(ME_NAME, "CreatingContractProposals") +
                        Strings.MessageStringGet(ME_NAME, "XofY", oBillingRecords[iCounter].StepStartDisplayValue.ToString(), oBillingRecords.Count.ToString()), stepCount);
                }
                lastStepValue = oBillingRecords[iCounter].StepValue;

                // One query per billing ID. The GROUP BY and ORDER BY act only on the rows of that
                // single BillingID, and only the current row of the result is read.
                queryString = new SQLString();
                queryString.Append("\r\nSELECT q.BillingID, q.TermID, t.DiscountRate, t.DiscountPeriod, t.DuePeriod, t.DueDay, t.DueMonths, t.DueMinPeriod, billtocust.CustomerNumber \r\n");
                queryString.Append("FROM SCQBillings q   \r\n");
                queryString.Append("    LEFT JOIN ShTerms t ON q.TermID = t.TermID \r\n");
                queryString.Append("    INNER JOIN ARCustomers billtocust ON billtocust.CustomerID = q.BillToID \r\n");
                queryString.Append("WHERE q.BillingID = [@BillingID]\r\n");
                queryString.Append("GROUP BY q.BillingID, q.TermID, t.DiscountRate, t.DiscountPeriod, t.DuePeriod, t.DueDay, t.DueMonths, t.DueMinPeriod, billtocust.CustomerNumber\r\n");
                queryString.Append("ORDER BY billtocust.CustomerNumber, q.BillingID ");
                queryString.addID("@BillingID", oBillingRecords[iCounter].ID);

                if (Connection.GetNestedResults(queryString.getSQLString(), out rsQBill))
                {
                    // Counts billings that were found. IDs with no queued billing, or with no
                    // matching ARCustomers bill-to row because of the inner join, are skipped
                    // without being counted.
                    lInvoiceCount++;

                    // Reset for every billing so the previous billing's terms don't carry over.
                    // Without terms there is no discount, and the due date is the posting date dt.
                    dTermDiscountRate = 0;
                    dtTermDiscountDate = Basic.DateNull;
                    dtDueDate = dt;

                    // A TermID of 0 keeps the defaults above. Otherwise the discount rate and the
                    // due-date settings come from the joined ShTerms row.
                    if (rsQBill.NZFieldValueInt("TermID") != 0)
                    {
                        dTermDiscountRate = rsQBill.FieldValueDouble("DiscountRate");
                        if (dTermDiscountRate != 0)
                        {
                            // The discount date is computed only for a nonzero rate, counting
                            // DiscountPeriod from the posting date dt.
                            dtTermDiscountDate = ShLists.Sh_TermDiscountDate(dt, rsQBill.FieldValueForceInt("DiscountPeriod"));
                        }

                        // The due date is derived from dt and the four ShTerms due settings.
                        // DuePeriod is read with FieldValueForceInt here because this query does
                        // not cast it.
                        dtDueDate = ShLists.Sh_TermDueDate(dt, rsQBill.FieldValueForceInt("DuePeriod"),
                                        rsQBill.FieldValueForceInt("DueDay"), rsQBill.FieldValueForceInt("DueMonths"), rsQBill.FieldValueForceInt("DueMinPeriod"));
                    }

                    // If this billing's post returns -1, the results are closed and -1 is returned
                    // at once. Later records in the list are not processed.
                    if (PostQBillingToProposals(rsQBill.FieldValueInt("BillingID"), dt, dTermDiscountRate, dtTermDiscountDate,
                                        dtDueDate, strBatch, lInvoiceCount == 0) == -1)
                    {
                        iSC_PostQBillingsToProposalsRet = -1;
                        Connection.CloseResults(rsQBill);
                        return iSC_PostQBillingsToProposalsRet;
                    }
                }

                Connection.CloseResults(rsQBill);
            }

            // On success the caller gets the number of billings found, not the proposal IDs.
            return lInvoiceCount;
        }

        /// <summary>
        /// Works like SC_PostQBillingsToProposals but posts each queued billing as a billing
        /// through PostQBillingToBilling. lDatePeriod, lperiod, lNewStatusID and bFromProposal are
        /// passed through unchanged. It returns the number of billings found, or -1 on the first
        /// failure.
        /// </summary>
        public static int SC_PostQBillingsToBillings(DateTime dt, int lDatePeriod, int lperiod, string strBatch, int lNewStatusID,
                                bool bFromProposal, List<StepRecord> oBillingRecords, IProgressIndicator oProgressListener)
        {
            int iSC_PostQBillingsToBillingsRet = 0;

            Results rsQBill = null;

            double dTermDiscountRate = 0;
            DateTime dtTermDiscountDate = Basic.DateNull;
            DateTime dtDueDate = Basic.DateNull;

            int lInvoiceCount = 0;
            int lastStepValue = -1;
            int stepCount = 0;
            for (int iCounter = 0; iCounter < oBillingRecords.Count; ++iCounter)
            {
                if (oProgressListener != null && lastStepValue != oBillingRecords[iCounter].StepValue)
                {
                    stepCount++;
                    oProgressListener.AdvanceStep(Strings.MessageStringGet(ME_NAME, "CreatingContractInvoices") +
                    Strings.MessageStringGet(ME_NAME, "XofY", oBillingRecords[iCounter].StepStartDisplayValue.ToString(), oBillingRecords.Count.ToString()), stepCount);
                }
                lastStepValue = oBillingRecords[iCounter].StepValue;

                SQLString queryString = new SQLString();


                // DiscountPeriod and DuePeriod are cast to INT in SQL, which is why below they are
                // read with FieldValueInt rather than FieldValueForceInt.
                queryString.Append("SELECT q.BillingID, q.TermID, t.DiscountRate, CAST(t.DiscountPeriod AS INT) [DiscountPeriod], CAST(t.DuePeriod AS INT) [DuePeriod] ");
                queryString.Append(", t.DueDay, t.DueMonths, t.DueMinPeriod");
                queryString.Append(" FROM SCQBillings q LEFT JOIN ShTerms t ON q.TermID = t.TermID INNER JOIN ARCustomers billtocust ON billtocust.CustomerID = q.BillToID ");
                queryString.Append(" WHERE q.BillingID = [@BillingID] ");
                queryString.Append("ORDER BY billtocust.CustomerNumber, q.BillingID ");
                queryString.addID("@BillingID", oBillingRecords[iCounter].ID);


                if (Connection.GetNestedResults(queryString.getSQLString(), out rsQBill))
                {
                    lInvoiceCount++;

                    dTermDiscountRate = 0;
                    dtTermDiscountDate = Basic.DateNull;
                    dtDueDate = dt;

                    // Same term rules as the proposal path: a TermID of 0 leaves no discount, and
                    // the due date equals dt.
                    if (rsQBill.NZFieldValueInt("TermID") != 0)
                    {
                        dTermDiscountRate = rsQBill.FieldValueDouble("DiscountRate");
                        if (dTermDiscountRate != 0)
                        {
                            dtTermDiscountDate = ShLists.Sh_TermDiscountDate(dt, rsQBill.FieldValueInt("DiscountPeriod"));
                        }

                        dtDueDate = ShLists.Sh_TermDueDate(dt, rsQBill.FieldValueInt("DuePeriod"),
                                        rsQBill.FieldValueForceInt("DueDay"), rsQBill.FieldValueForceInt("DueMonths"), rsQBill.FieldValueForceInt("DueMinPeriod"));
                    }

                    // A -1 from the single-billing post stops the loop. Billings posted before it
                    // are left as they are.
                    if (PostQBillingToBilling(rsQBill.FieldValueInt("BillingID"), dt, lDatePeriod, lperiod,
                            dTermDiscountRate, dtTermDiscountDate, dtDueDate, strBatch, lInvoiceCount == 0, lNewStatusID, bFromProposal) == -1)
                    {
                        iSC_PostQBillingsToBillingsRet = -1;
                        Connection.CloseResults(rsQBill);
                        return iSC_PostQBillingsToBillingsRet;
                    }
                }

                Connection.CloseResults(rsQBill);


            }

            return lInvoiceCount;
        }

        /// <summary>
        /// Deletes each listed queued billing through DeleteQBilling, in list order. No transaction
        /// covers the whole list here, so a failure partway leaves the earlier deletions in place.
        /// </summary>
        public static void SC_DeleteSomeQBillingsbyBillingID(List<int> colBillIDs)
        {
            for (int iCounter = 0; iCounter < colBillIDs.Count; ++iCounter)
            {
                DeleteQBilling(colBillIDs[iCounter]);
            }
        }

        /// <summary>
        /// Empties every queued-billing table in one transaction, whatever billing or user the rows
        /// belong to.
        /// </summary>
        public static void SC_DeleteAllQBillings()
        {
            bool bTrans = false;
            try
            {
                Connection.BeginTrans("SC_DeleteAllQBillings", ref bTrans);


                SQLString queryString = new SQLString();
                // The DELETEs are joined with spaces into one batch and run by a single
                // ExecuteSQLString call. The order goes from detail tables such as tax details and
                // cycle charges up to SCQBillingContracts, with SCQBillings deleted last.
                queryString.Append("DELETE SCQBillingTaxDetails ");
                queryString.Append("DELETE SCQBillingOverages ");
                queryString.Append("DELETE SCQBillingBases ");
                queryString.Append("DELETE SCQBillingLeases ");
                queryString.Append("DELETE FROM SCQBillingMeterBaseCycleCharges ");
                queryString.Append("DELETE FROM SCQBillingMeters ");
                queryString.Append("DELETE SCQBillingEquipmentMiscChargeCycleCharges ");
                queryString.Append("DELETE SCQBillingEquipmentMiscCharges ");
                queryString.Append("DELETE SCQBillingEquipmentBaseCycleCharges ");
                queryString.Append("DELETE SCQBillingEquipments ");
                queryString.Append("DELETE FROM SCQBillingOvgCharges ");
                queryString.Append("DELETE SCQBillingMeterGroupOverageCycleCharges ");
                queryString.Append("DELETE SCQBillingMeterGroupBaseCycleCharges ");
                queryString.Append("DELETE SCQBillingMeterGroups ");
                queryString.Append("DELETE SCQBillingContractMiscChargeCycleCharges ");
                queryString.Append("DELETE SCQBillingContractMiscCharges ");
                queryString.Append("DELETE SCQBillingContractBaseCycleCharges ");
                queryString.Append("DELETE SCQBillingContracts ");
                queryString.Append("DELETE SCQBillings ");

                Connection.ExecuteSQLString(queryString);

                queryString = null;
                bTrans = false;
                Connection.CommitTrans("SC_DeleteAllQBillings", ref bTrans);
            }
            finally
            {
                // Rolls back only when an exception leaves bTrans true. That happens if
                // ExecuteSQLString throws before the flag is cleared.
                if (bTrans) Connection.RollbackTrans("SC_DeleteAllQBillings", bTrans);
            }
        }
    }
}
