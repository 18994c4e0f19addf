/*
 * Maintains a contract's overage-minimum setup across three tables: one per-contract row in
 * SCContractOverageMinimums, amount rows in SCContractOverageMinimumDetails, and meter-group rows
 * in SCContractOverageMinimumMeterGroups that carry a DetailID. A detail insert hands back its
 * DetailID on the passed object, and meter-group inserts then need that value. The combined delete
 * removes meter groups before details. Each method runs its statements at once, and where audit
 * columns are written they take the application user and GETDATE().
 */
using DG;
using DG.DB;
using DG.EA.BL.ports;

namespace DG.EA.BL.DataStore
{
    public class ServiceContractStore : IServiceContractStore
    {
        /// <summary>
        /// Inserts the contract's row with Active true and both the create and update audit fields.
        /// Nothing here checks for an existing row; IsOverageMinimumRecordExists reports that.
        /// </summary>
        public void InsertIntoOverageMinimums(CoSCContractOverageMinimums contractOverageMinimums)
        {
            SQLStatement sqlStmt = new SQLStatement();
            sqlStmt.Reset("SCContractOverageMinimums");
            sqlStmt.addInt("ContractID", contractOverageMinimums.ContractID);
            sqlStmt.addZNInt("MinimumTypeID", contractOverageMinimums.MinimumTypeID);
            sqlStmt.addBool("Active", true);
            sqlStmt.addString("CreatorID", Environment.Common.AppUserName);
            sqlStmt.addString("UpdatorID", Environment.Common.AppUserName);
            sqlStmt.addPreparedString("CreateDate", "GETDATE()");
            sqlStmt.addPreparedString("LastUpdate", "GETDATE()");
            Connection.ExecuteStatement(sqlStmt, SQLStatement.StatementType.stInsert, false);
        }

        /// <summary>
        /// Changes MinimumTypeID and the update audit fields on every row for the ContractID.
        /// Active and the creation fields are left as they were.
        /// </summary>
        public void UpdateIntoOverageMinimums(CoSCContractOverageMinimums contractOverageMinimums)
        {
            SQLStatement sqlStmt = new SQLStatement();
            sqlStmt.Reset("SCContractOverageMinimums");
            sqlStmt.addZNInt("MinimumTypeID", contractOverageMinimums.MinimumTypeID);
            sqlStmt.addString("UpdatorID", Environment.Common.AppUserName);
            sqlStmt.addPreparedString("LastUpdate", "GETDATE()");
            sqlStmt.Where.Append("ContractID = [@ContractID]");
            sqlStmt.Where.addInt("@ContractID", contractOverageMinimums.ContractID);
            Connection.ExecuteStatement(sqlStmt, SQLStatement.StatementType.stUpdate, false);
        }

        /// <summary>
        /// This method is deprecated. Do not use in production code.
        /// </summary>
        [System.Obsolete("This method is deprecated. Do not use in production code.")]
        public void UpdateOverageMinimumStatus(int ContractID, bool Active)
        {
            // Sets Active on every row of the contract and touches the update audit fields, but
            // not MinimumTypeID.
            SQLStatement sqlStmt = new SQLStatement();
            sqlStmt.Reset("SCContractOverageMinimums");
            sqlStmt.addBool("Active", Active);
            sqlStmt.addString("UpdatorID", Environment.Common.AppUserName);
            sqlStmt.addPreparedString("LastUpdate", "GETDATE()");
            sqlStmt.Where.Append("ContractID = [@ContractID]");
            sqlStmt.Where.addInt("@ContractID", ContractID);
            Connection.ExecuteStatement(sqlStmt, SQLStatement.StatementType.stUpdate, false);
        }
        /// <summary>
        /// Removes only the contract's rows in SCContractOverageMinimums. Details and meter groups
        /// are cleared by DeleteAllOverageMinimumDetailsWithMeterGroup.
        /// </summary>
        public void DeleteOverageMinimum(int lContractID)
        {
            SQLStatement sqlStmt = new SQLStatement();
            sqlStmt.Reset("SCContractOverageMinimums");
            sqlStmt.Where.Append("ContractID = [@ContractID]");
            sqlStmt.Where.addInt("@ContractID", lContractID);
            Connection.ExecuteStatement(sqlStmt, SQLStatement.StatementType.stDelete, false);
        }

        public bool IsOverageMinimumRecordExists(int lContractID)
        {
            // The ContractID of a matching row comes back, so any value above zero means a row
            // exists. A contract ID of 0 or below always reports false.
            int contractID = Connection.GetSingleDBValueNZInt("ContractID", "SCContractOverageMinimums", "ContractID = " + lContractID.ToString()); ;
            if (contractID > 0)
            {
                return true;
            }
            return false;
        }
        public void InsertIntoOverageMinimumDetails(CoSCContractOverageMinimumDetails contractOverageMinimumDetails)
        {
            SQLStatement sqlStmt = new SQLStatement();
            sqlStmt.Reset("SCContractOverageMinimumDetails");
            sqlStmt.addInt("ContractID", contractOverageMinimumDetails.ContractID);
            sqlStmt.addCurrency("Amount", contractOverageMinimumDetails.Amount);
            // Passing true here, unlike the other inserts, makes use of the call's return value.
            // That value is stored in the passed object's DetailID for callers that go on to
            // insert meter groups.
            contractOverageMinimumDetails.DetailID = Connection.ExecuteStatement(sqlStmt, SQLStatement.StatementType.stInsert, true);
        }

        public void DeleteAllOverageMinimumDetailsWithMeterGroup(int contractID)
        {
            SQLStatement sqlStmt = new SQLStatement();
            sqlStmt.Reset("SCContractOverageMinimumMeterGroups");
            sqlStmt.Where.Append("ContractID = [@ContractID]");
            sqlStmt.Where.addInt("@ContractID", contractID);
            // Meter-group rows, which carry DetailID, are deleted first, and the detail rows for
            // the same contract follow on a new statement.
            Connection.ExecuteStatement(sqlStmt, SQLStatement.StatementType.stDelete, false);

            sqlStmt = new SQLStatement();
            sqlStmt.Reset("SCContractOverageMinimumDetails");
            sqlStmt.Where.Append("ContractID = [@ContractID]");
            sqlStmt.Where.addInt("@ContractID", contractID);
            Connection.ExecuteStatement(sqlStmt, SQLStatement.StatementType.stDelete, false);
        }

    public bool IsOverageMinimumDetailsExists(int contractID)
        {
            // Same existence test as IsOverageMinimumRecordExists, but read from DetailID: a
            // returned DetailID above zero means the contract has at least one detail row.
            int detailID = Connection.GetSingleDBValueNZInt("DetailID", "SCContractOverageMinimumDetails", " ContractID = " + contractID.ToString()); ;
            if (detailID > 0)
            {
                return true;
            }
            return false;
        }

        public void InsertIntoOverageMinimumMeterGroups(CoSCContractOverageMinimumMeterGroups contractOverageMinimumMeterGroups)
        {
            SQLStatement sqlStmt = new SQLStatement();
            sqlStmt.Reset("SCContractOverageMinimumMeterGroups");
            sqlStmt.addInt("ContractID", contractOverageMinimumMeterGroups.ContractID);
            // DetailID should be the value written back by InsertIntoOverageMinimumDetails for the
            // detail this meter group belongs to.
            sqlStmt.addInt("DetailID", contractOverageMinimumMeterGroups.DetailID);
            sqlStmt.addInt("MeterGroupID", contractOverageMinimumMeterGroups.MeterGroupID);
            Connection.ExecuteStatement(sqlStmt, SQLStatement.StatementType.stInsert, false);
        }
        public void DeleteOverageMinimumMeterGroup(int meterGroupID)
        {
            SQLStatement sqlStmt = new SQLStatement();
            sqlStmt.Reset("SCContractOverageMinimumMeterGroups");
            // This filters on MeterGroupID alone, so the meter group is removed from every
            // contract and detail that lists it.
            sqlStmt.Where.Append("MeterGroupID = [@MeterGroupID]");
            sqlStmt.Where.addInt("@MeterGroupID", meterGroupID);
            Connection.ExecuteStatement(sqlStmt, SQLStatement.StatementType.stDelete, false);
        }
    }
}
