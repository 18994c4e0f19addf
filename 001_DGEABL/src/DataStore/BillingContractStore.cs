/*
 * Writes overage-minimum billing records for service contracts, one table per method. Tables with
 * a Q prefix are keyed by BillingID, and their twins without it mostly carry the same columns
 * keyed by InvoiceID, so each Q insert has a matching non-Q insert. A method builds a new
 * SQLStatement, resets it to the target table, adds column or where values and executes it once;
 * the class keeps no state between calls. Each row repeats ContractID and ContractDetailID, and
 * detail and meter-group rows also repeat DetailID, so the caller supplies matching IDs across the
 * inserts.
 */
using DG;
using DG.DB;
using DG.EA.BL.ports;

namespace DG.EA.BL.DataStore
{
    public class BillingContractStore : IBillingContractStore
    {
        /// <summary>
        /// Inserts one row for a billing, contract and contract detail with its MinimumTypeID. The
        /// invoice-keyed counterpart is InsertIntoBillingContractOverageMinimums.
        /// </summary>
        public void InsertIntoQBillingContractOverageMinimums(CoSCQBillingContractOverageMinimums qBillingContractOverageMinimums)
        {
            SQLStatement sqlStmt = new SQLStatement();
            // Reset names the target table before any column is added, and the methods here start
            // that way on a new statement.
            sqlStmt.Reset("SCQBillingContractOverageMinimums");
            sqlStmt.addInt("BillingID", qBillingContractOverageMinimums.BillingID);
            sqlStmt.addInt("ContractID", qBillingContractOverageMinimums.ContractID);
            sqlStmt.addInt("ContractDetailID", qBillingContractOverageMinimums.ContractDetailID);
            // MinimumTypeID goes through addZNInt while the three keys use addInt. The non-Q twin
            // uses the same split, and the two should stay matched.
            sqlStmt.addZNInt("MinimumTypeID", qBillingContractOverageMinimums.MinimumTypeID);
            // The inserts in this class pass false here. In these stores,
            // ServiceContractStore.InsertIntoOverageMinimumDetails passes true and uses the return
            // value.
            Connection.ExecuteStatement(sqlStmt, SQLStatement.StatementType.stInsert, false);
        }

        /// <summary>
        /// This method is deprecated. Do not use in production code.
        /// </summary>
        [System.Obsolete("This method is deprecated. Do not use in production code.")]
        public void UpdateContractOverageMinimumAmountToBill(int BillingID, int ContractDetailID, int ContractID, currency AmountToBill)
        {

        }

        /// <summary>
        /// This method is deprecated. Do not use in production code.
        /// </summary>
        [System.Obsolete("This method is deprecated. Do not use in production code.")]
        public void InsertIntoQBillingContractOverageMinimumDistributions(CoSCQBillingContractOverageMinimumDistributions qBillingContractOverageMinimumDistributions)
        {
            // Fills every column of a distribution row in one statement: the billing and contract
            // keys, DetailID, the currency Amount, the GL and organisational IDs, the Distribution
            // value as a double, and the tax fields.
            SQLStatement sqlStmt = new SQLStatement();
            sqlStmt.Reset("SCQBillingContractOverageMinimumDistributions");
            sqlStmt.addInt("BillingID", qBillingContractOverageMinimumDistributions.BillingID);
            sqlStmt.addInt("ContractID", qBillingContractOverageMinimumDistributions.ContractID);
            sqlStmt.addInt("ContractDetailID", qBillingContractOverageMinimumDistributions.ContractDetailID);
            sqlStmt.addInt("DetailID", qBillingContractOverageMinimumDistributions.DetailID);
            sqlStmt.addCurrency("Amount", qBillingContractOverageMinimumDistributions.Amount);
            sqlStmt.addInt("GLID", qBillingContractOverageMinimumDistributions.GLID);
            // DeptID uses addZNInt, like TaxCodeID and TaxExemptCodeID below, while the other IDs
            // use addInt.
            sqlStmt.addZNInt("DeptID", qBillingContractOverageMinimumDistributions.DeptID);
            sqlStmt.addInt("BranchID", qBillingContractOverageMinimumDistributions.BranchID);
            sqlStmt.addInt("DivisionID", qBillingContractOverageMinimumDistributions.DivisionID);
            sqlStmt.addInt("BalanceSheetGroupID", qBillingContractOverageMinimumDistributions.BalanceSheetGroupID);
            sqlStmt.addDouble("Distribution", qBillingContractOverageMinimumDistributions.Distribution);
            sqlStmt.addBool("Taxable", qBillingContractOverageMinimumDistributions.Taxable);
            sqlStmt.addZNInt("TaxCodeID", qBillingContractOverageMinimumDistributions.TaxCodeID);
            sqlStmt.addZNInt("TaxExemptCodeID", qBillingContractOverageMinimumDistributions.TaxExemptCodeID);
            sqlStmt.addInt("TaxFlag", qBillingContractOverageMinimumDistributions.TaxFlag);
            sqlStmt.addInt("TaxFlagID", qBillingContractOverageMinimumDistributions.TaxFlagID);
            // Creator and updator are both the current application user, so a newly inserted row
            // shows identical create and update audit values.
            sqlStmt.addString("UpdatorID", Environment.Common.AppUserName);
            // GETDATE() is handed to addPreparedString, unlike the user name given to addString,
            // so the timestamp comes from the SQL Server function and not from a client-side
            // value.
            sqlStmt.addPreparedString("LastUpdate", "GETDATE()");
            sqlStmt.addString("CreatorID", Environment.Common.AppUserName);
            sqlStmt.addPreparedString("CreateDate", "GETDATE()");
            Connection.ExecuteStatement(sqlStmt, SQLStatement.StatementType.stInsert, false);
        }


        /// <summary>
        /// This method is deprecated. Do not use in production code.
        /// </summary>
        [System.Obsolete("This method is deprecated. Do not use in production code.")]
        public void DeleteQBillingContractOverageMinimumDistributions(int BillingID, int ContractDetailID)
        {
            // Deletes every distribution row for the billing and contract detail, whatever its
            // ContractID or DetailID, because the where clause tests only those two keys.
            SQLStatement sqlStmt = new SQLStatement();
            sqlStmt.Reset("SCQBillingContractOverageMinimumDistributions");
            sqlStmt.Where.Append("BillingID = [@BillingID] AND ContractDetailID = [@ContractDetailID] ");
            sqlStmt.Where.addInt("@BillingID", BillingID);
            // The names @BillingID and @ContractDetailID must match the bracketed placeholder
            // names in the where text.
            sqlStmt.Where.addInt("@ContractDetailID", ContractDetailID);
            Connection.ExecuteStatement(sqlStmt, SQLStatement.StatementType.stDelete, false);
        }

        /// <summary>
        /// Invoice-keyed counterpart of InsertIntoQBillingContractOverageMinimums. It writes the
        /// same ContractID, ContractDetailID and MinimumTypeID columns, with InvoiceID where the Q
        /// table has BillingID.
        /// </summary>
        public void InsertIntoBillingContractOverageMinimums(CoSCBillingContractOverageMinimums BillingContractOverageMinimums)
        {
            SQLStatement sqlStmt = new SQLStatement();
            sqlStmt.Reset("SCBillingContractOverageMinimums");
            sqlStmt.addInt("InvoiceID", BillingContractOverageMinimums.InvoiceID);
            sqlStmt.addInt("ContractID", BillingContractOverageMinimums.ContractID);
            sqlStmt.addInt("ContractDetailID", BillingContractOverageMinimums.ContractDetailID);
            sqlStmt.addZNInt("MinimumTypeID", BillingContractOverageMinimums.MinimumTypeID);
            Connection.ExecuteStatement(sqlStmt, SQLStatement.StatementType.stInsert, false);
        }
        /// <summary>
        /// This method is deprecated. Do not use in production code.
        /// </summary>
        [System.Obsolete("This method is deprecated. Do not use in production code.")]
        public void InsertIntoBillingContractOverageMinimumDistributions(CoSCBillingContractOverageMinimumDistributions BillingContractOverageMinimumDistributions)
        {
            // Same column list and audit handling as
            // InsertIntoQBillingContractOverageMinimumDistributions, with InvoiceID in place of
            // BillingID. Keep the two column lists aligned when editing either one.
            SQLStatement sqlStmt = new SQLStatement();
            sqlStmt.Reset("SCBillingContractOverageMinimumDistributions");
            sqlStmt.addInt("InvoiceID", BillingContractOverageMinimumDistributions.InvoiceID);
            sqlStmt.addInt("ContractID", BillingContractOverageMinimumDistributions.ContractID);
            sqlStmt.addInt("ContractDetailID", BillingContractOverageMinimumDistributions.ContractDetailID);
            sqlStmt.addInt("DetailID", BillingContractOverageMinimumDistributions.DetailID);
            sqlStmt.addCurrency("Amount", BillingContractOverageMinimumDistributions.Amount);
            sqlStmt.addInt("GLID", BillingContractOverageMinimumDistributions.GLID);
            sqlStmt.addZNInt("DeptID", BillingContractOverageMinimumDistributions.DeptID);
            sqlStmt.addInt("BranchID", BillingContractOverageMinimumDistributions.BranchID);
            sqlStmt.addInt("DivisionID", BillingContractOverageMinimumDistributions.DivisionID);
            sqlStmt.addInt("BalanceSheetGroupID", BillingContractOverageMinimumDistributions.BalanceSheetGroupID);
            sqlStmt.addDouble("Distribution", BillingContractOverageMinimumDistributions.Distribution);
            sqlStmt.addBool("Taxable", BillingContractOverageMinimumDistributions.Taxable);
            sqlStmt.addZNInt("TaxCodeID", BillingContractOverageMinimumDistributions.TaxCodeID);
            sqlStmt.addZNInt("TaxExemptCodeID", BillingContractOverageMinimumDistributions.TaxExemptCodeID);
            sqlStmt.addInt("TaxFlag", BillingContractOverageMinimumDistributions.TaxFlag);
            sqlStmt.addInt("TaxFlagID", BillingContractOverageMinimumDistributions.TaxFlagID);
            sqlStmt.addString("UpdatorID", Environment.Common.AppUserName);
            sqlStmt.addPreparedString("LastUpdate", "GETDATE()");
            sqlStmt.addString("CreatorID", Environment.Common.AppUserName);
            sqlStmt.addPreparedString("CreateDate", "GETDATE()");
            Connection.ExecuteStatement(sqlStmt, SQLStatement.StatementType.stInsert, false);
        }

        /// <summary>
        /// Inserts a detail row that holds both Amount and AmountToBill.
        /// UpdateContractOverageMinimuDetailsAmountToBill can later change only AmountToBill on the
        /// row matched by the same four IDs.
        /// </summary>
        public void InsertIntoQBillingContractOverageMinimumDetails(CoSCQBillingContractOverageMinimumDetails qBillingContractOverageMinimumDetails)
        {
            SQLStatement sqlStmt = new SQLStatement();
            sqlStmt.Reset("SCQBillingContractOverageMinimumDetails");
            sqlStmt.addInt("BillingID", qBillingContractOverageMinimumDetails.BillingID);
            sqlStmt.addInt("ContractID", qBillingContractOverageMinimumDetails.ContractID);
            sqlStmt.addInt("DetailID", qBillingContractOverageMinimumDetails.DetailID);
            sqlStmt.addInt("ContractDetailID", qBillingContractOverageMinimumDetails.ContractDetailID);
            sqlStmt.addCurrency("Amount", qBillingContractOverageMinimumDetails.Amount);
            sqlStmt.addCurrency("AmountToBill", qBillingContractOverageMinimumDetails.AmountToBill);
            Connection.ExecuteStatement(sqlStmt, SQLStatement.StatementType.stInsert, false);
        }

        /// <summary>
        /// Updates AmountToBill alone. BillingID, ContractDetailID, ContractID and DetailID from
        /// the passed object select the row, and Amount and the other columns stay as inserted.
        /// </summary>
        public void UpdateContractOverageMinimuDetailsAmountToBill(CoSCQBillingContractOverageMinimumDetails qBillingContractOverageMinimumDetails)
        {
            SQLStatement sqlStmt = new SQLStatement();
            sqlStmt.Reset("SCQBillingContractOverageMinimumDetails");
            sqlStmt.addCurrency("AmountToBill", qBillingContractOverageMinimumDetails.AmountToBill);
            // All four keys must match. For BillingID 7, ContractID 3, ContractDetailID 12 and
            // DetailID 40, only a detail row inserted with exactly those values changes, and a
            // mismatch in any one key updates nothing.
            sqlStmt.Where.Append("BillingID = [@BillingID] AND ContractDetailID = [@ContractDetailID] AND ContractID = [@ContractID] AND DetailID = [@DetailID] ");
            sqlStmt.Where.addInt("@BillingID", qBillingContractOverageMinimumDetails.BillingID);
            sqlStmt.Where.addInt("@ContractDetailID", qBillingContractOverageMinimumDetails.ContractDetailID);
            sqlStmt.Where.addInt("@ContractID", qBillingContractOverageMinimumDetails.ContractID);
            sqlStmt.Where.addInt("@DetailID", qBillingContractOverageMinimumDetails.DetailID);
            Connection.ExecuteStatement(sqlStmt, SQLStatement.StatementType.stUpdate, false);
        }

        /// <summary>
        /// Invoice-keyed counterpart of InsertIntoQBillingContractOverageMinimumDetails, but it
        /// stores only Amount. The non-Q details table gets no AmountToBill column from this
        /// method.
        /// </summary>
        public void InsertIntoBillingContractOverageMinimumDetails(CoSCBillingContractOverageMinimumDetails billingContractOverageMinimumDetails)
        {
            SQLStatement sqlStmt = new SQLStatement();
            sqlStmt.Reset("SCBillingContractOverageMinimumDetails");
            sqlStmt.addInt("InvoiceID", billingContractOverageMinimumDetails.InvoiceID);
            sqlStmt.addInt("ContractID", billingContractOverageMinimumDetails.ContractID);
            sqlStmt.addInt("DetailID", billingContractOverageMinimumDetails.DetailID);
            sqlStmt.addInt("ContractDetailID", billingContractOverageMinimumDetails.ContractDetailID);
            sqlStmt.addCurrency("Amount", billingContractOverageMinimumDetails.Amount);
            Connection.ExecuteStatement(sqlStmt, SQLStatement.StatementType.stInsert, false);
        }

        /// <summary>
        /// Inserts one row that ties a meter group to a billing's contract detail and DetailID.
        /// Each call stores a single MeterGroupID, so several meter groups need several calls.
        /// </summary>
        public void InsertIntoQBillingContractOverageMinimumMeterGroups(CoSCQBillingContractOverageMinimumMeterGroups qBillingContractOverageMinimumMeterGroups)
        {
            SQLStatement sqlStmt = new SQLStatement();
            sqlStmt.Reset("SCQBillingContractOverageMinimumMeterGroups");
            sqlStmt.addInt("BillingID", qBillingContractOverageMinimumMeterGroups.BillingID);
            sqlStmt.addInt("ContractID", qBillingContractOverageMinimumMeterGroups.ContractID);
            sqlStmt.addInt("DetailID", qBillingContractOverageMinimumMeterGroups.DetailID);
            sqlStmt.addInt("ContractDetailID", qBillingContractOverageMinimumMeterGroups.ContractDetailID);
            sqlStmt.addInt("MeterGroupID", qBillingContractOverageMinimumMeterGroups.MeterGroupID);
            Connection.ExecuteStatement(sqlStmt, SQLStatement.StatementType.stInsert, false);
        }

        /// <summary>
        /// Invoice-keyed counterpart of InsertIntoQBillingContractOverageMinimumMeterGroups, with
        /// the same ContractID, DetailID, ContractDetailID and MeterGroupID columns.
        /// </summary>
        public void InsertIntoBillingContractOverageMinimumMeterGroups(CoSCBillingContractOverageMinimumMeterGroups billingContractOverageMinimumMeterGroups)
        {
            SQLStatement sqlStmt = new SQLStatement();
            sqlStmt.Reset("SCBillingContractOverageMinimumMeterGroups");
            sqlStmt.addInt("InvoiceID", billingContractOverageMinimumMeterGroups.InvoiceID);
            sqlStmt.addInt("ContractID", billingContractOverageMinimumMeterGroups.ContractID);
            sqlStmt.addInt("DetailID", billingContractOverageMinimumMeterGroups.DetailID);
            sqlStmt.addInt("ContractDetailID", billingContractOverageMinimumMeterGroups.ContractDetailID);
            sqlStmt.addInt("MeterGroupID", billingContractOverageMinimumMeterGroups.MeterGroupID);
            Connection.ExecuteStatement(sqlStmt, SQLStatement.StatementType.stInsert, false);
        }
    }
}
