/*
 * Loads SC contracts by ID or number, and builds the SQL filter that selects contracts due for
 * accrual on a given date. The filter reads a registry setting. It also holds single delay-code
 * records from SCDelayCodes. A delay code loads by ID. It inserts or updates inside a transaction
 * depending on whether it already has an ID, and it deletes by ID. Its SQL is built by
 * concatenating integer IDs and quoted strings.
 */
using System;
using DG.Utils;
using DG.DB;
using DG.Exceptions;

namespace DG.EA.BL
{
#pragma warning disable CS0109
    #region "SC Contracts"
    /// <summary>
    /// A class for interacting with SC Contracts
    /// </summary>
    [System.Runtime.InteropServices.ProgId("CoSCContracts_NET.CoSCContracts")]
    public class CoSCContracts {

        const string ME_NAME = "CoSCContracts";

        /// <summary>SCContracts.ContractStatusID: 2 is a proposal pending approval, 4 an approved one.</summary>
        public enum contractStatusEnum { csPending = 1, csProposal = 3, csAcitve = 6, csPendingPayment1 = 7, csPendingPayment2 = 8 }
        /// <summary>
        /// Create a new Contract
        /// </summary>
        /// <returns>Created Contract</returns>
        public CoSCContract Create()
        {
            // Returns a new, unsaved contract without a rights check or a database call.
            return new CoSCContract();
        }

        /// <summary>
        /// Load an object
        /// <returns>Loaded Contract</returns>
        /// </summary>
        /// <param name="iKey">ID of the Contract to load</param>
        public CoSCContract this[int iKey]
        {
            get
            {
                // The integer key is concatenated straight into the stored procedure call.
                return getthis("EXEC SC_Contract_Load " + iKey);
            }
        }

        /// <summary>
        /// Load an object
        /// </summary>
        /// <param name="sKey">The number of the Contract to load</param>
        /// <returns>Loaded Contract</returns>
        public CoSCContract this[string sKey]
        {
            get
            {
                // The contract number is resolved to an ID, then loaded through the integer
                // indexer, so the same rights check applies.
                return this[CoSCContract.GetIdForNumber(sKey)];
            }
        }
        private CoSCContract getthis(string str)
        {
            CoSCContract oResult = null;
            DG.DB.Results oRes = null;

            // The view-rights check runs before the query.
            DG.DB.Utils.Core.CheckRights("SCContracts", DG.DB.Utils.Core.CO_RIGHTS_ENUM.VIEW);
            if (DG.DB.Connection.GetResults(str, out oRes))
            {
                oResult = new CoSCContract();
                oResult.InitData(oRes);
            }

            Connection.CloseResults(oRes);

            return oResult;
        }

        /// <summary>
        /// Returns a WHERE fragment that refers to the contracts table under the alias c, so the
        /// caller's query must use that alias. The accrual date and the SQL Server maximum date are
        /// bound in before it is returned.
        /// </summary>
        public string AccruableCriteria(DateTime dtmAccrualDate)
        {

            // With AccrueOnLastDayOfCycle on, a contract qualifies one day earlier, when the
            // accrual date reaches the day before its next accrual date.
            string strV9567Sql = DG.DB.Utils.Core.GetRegValueEZBool(DG.DB.Utils.Core.REG_SUBKEY_ENUM.COAPP_CO,
                "AccrueOnLastDayOfCycle") ? 
                "AND [@AccrualDate] >= DATEADD(d,-1,c.BaseNextAccrualDate)" : "AND [@AccrualDate] >= c.BaseNextAccrualDate";

            // A contract qualifies when it is terminated with an unearned balance; or it is a
            // billed, accrual-enabled contract outside BSA billing with its accrual dates and
            // cycle set and its date reached; or it is BSA-billed and terminated with an unearned
            // or discount balance. It must also either be an unterminated arrears contract not yet
            // accrued to the day before its next billing, or carry an unearned balance, or sum
            // individual rates while only its detail rows hold unearned balances.
            string sqlPostV9501 = "( (  (c.Terminated IS NOT NULL AND c.UnearnedBalance <> 0)  OR (    c.Bill = 1     "
                + " AND c.BSABillForServices = 0      AND NOT c.BaseNextAccrualDate IS NULL      AND NOT c.BaseLastAccrualDate IS NULL      " +
                "AND NOT c.BaseAccrualCycleID IS NULL      " + strV9567Sql +
                "      AND c.Accrual = 1     )  OR (c.BSABillForServices = 1 " +
                "AND c.Terminated IS NOT NULL AND (c.UnearnedBalance <> 0 OR c.BSABillingDiscountBalance <> 0)) ) " +
                "AND (  ( ISNULL(c.BaseAccruedThruDate,c.StartDate) < ISNULL(DATEADD(dd,-1,c.BaseNextBillingDate),c.StartDate)"
                + "\t" +
                "AND ISNULL(c.ExpDate,[@SQLMAXDATE]) > ISNULL(DATEADD(dd,1,c.BaseAccruedThruDate),c.StartDate)"
                + "\t" 
                + "AND c.Terminated IS NULL AND c.BaseArrears = 1  )" 
                + "  OR" 
                +"  (c.UnearnedBalance <> 0 OR c.UnearnedInterestBalance <> 0 OR c.UnearnedLeaseBalance <> 0 OR c.UnearnedLeasePostTermBalance <> 0 )" 
                + "  OR " 
                +" (" 
                +"   " 
                + " c.SumIndividualBaseRates = 1 " 
                + "\tAND c.UnearnedBalance = 0 " 
                + "\tAND c.UnearnedInterestBalance = 0 " 
                + "\tAND c.UnearnedLeaseBalance = 0" 
                + "\tAND c.UnearnedLeasePostTermBalance = 0" 
                + "\tAND c.ContractID IN " 
                + "(SELECT ContractID FROM SCContractDetails WHERE UnearnedBalance <> 0 OR " 
                + "UnearnedInterestBalance <> 0 OR UnearnedLeaseBalance <> 0 OR " 
                + "UnearnedLeasePostTermBalance <> 0)  ) ))";

            DG.DB.SQLString ss = new DG.DB.SQLString();
            ss.Append(sqlPostV9501);
            ss.addDateTime("@AccrualDate", dtmAccrualDate);
            // A null ExpDate is compared as the SQL Server maximum date, so open-ended contracts
            // pass the expiration test.
            ss.addDateTime("@SQLMAXDATE", DG.Utils.Consts.SQLSERVER_MAX_DATE);
            return ss.getSQLString();
        }
    }
    #endregion

    #region "SCCo.SCDelayCode"
    /// <summary>
    /// Holds one SCDelayCodes row. An ID of 0 means the row is not yet stored, and Save then
    /// inserts it.
    /// </summary>
    [System.Runtime.InteropServices.ProgId("CoSCDelayCode_NET.CoSCDelayCode")]
    public class CoSCDelayCode
    {
        const string ME_NAME = "CoSCDelayCode";

        private int _lDelayCodeID;
        /// <summary>
        /// Holds the new or existing ID during Save, so the public ID changes only after the commit
        /// succeeds.
        /// </summary>
        private int _lTempDelayCodeID;

        public string DelayCode { get; set; } = string.Empty;
        public string Description { get; set; } = string.Empty;
        public bool Active { get; set; }

        public int ID
        {
            get
            {
                return _lDelayCodeID;
            }
        }

        #region Database Calls

        #region Load
        /// <summary>
        /// Load a delay code using the delayCodeId
        /// </summary>
        /// <param name="lDelayCodeID">ID of the Delay Code.  If 0 (Not Found) then pull the defaults</param>
        /// <returns>Was Load successful</returns>
        public bool Load(int lDelayCodeID)
        {
            bool bLoaded = false;
            string strSQL = string.Empty;
            DG.DB.Results oRes = null;

            strSQL = "SELECT * FROM SCDelayCodes WHERE DelayCodeID = " + lDelayCodeID;
            // When no row is found, the object resets to an unsaved code with Active true and ID
            // 0, so the next Save inserts it.
            if (!Connection.GetResults(strSQL, out oRes))
            {
                bLoaded = false;
                _lDelayCodeID = 0;
                DelayCode = "";
                Description = "";
                Active = true;
            }
            else
            {
                bLoaded = true;
                _lDelayCodeID = oRes.FieldValueInt("DelayCodeID");
                DelayCode = oRes.FieldValueString("DelayCode");
                Description = oRes.FieldValueString("Description");
                Active = oRes.FieldValueBool("Active");
            }

            Connection.CloseResults(oRes);
            return bLoaded;
        }
        #endregion

        #region Save
        /// <summary>
        /// Save the code
        /// </summary>
        /// <returns>The lDelayCodeID ID value  </returns>
        public int Save()
        {
            string strSQL = string.Empty;
            bool bInTrans = false;
            DG.DB.Results oRes = null;

            try
            {
                Connection.BeginTrans("CoSCDelayCode.Save", ref bInTrans);
                //StartTransaction
                if (_lDelayCodeID == 0)
                {
                    // INSERT ... SELECT with column aliases. The text values pass through
                    // SQLQuotedString before concatenation, and the current application user is
                    // recorded as both creator and updater.
                    strSQL = "INSERT INTO SCDelayCodes (DelayCode, Description, Active, CreatorID, UpdatorID)";
                    strSQL += "\r\nSELECT "; 
                    strSQL += "\r\nDelayCode = " + DG.DB.Utils.Basic.SQLQuotedString(DelayCode) + ",";
                    strSQL += "\r\nDescription = " + DG.DB.Utils.Basic.SQLQuotedString(Description) + ",";
                    // True is written as -1.
                    strSQL += "\r\nActive = " + (Active ? -1 : 0) + ","; //-1 = "True" else "False"
                    strSQL += "\r\nCreatorID = " + DG.DB.Utils.Basic.SQLQuotedString(Environment.Common.AppUserName) + ",";
                    strSQL += "\r\nUpdatorID = " + DG.DB.Utils.Basic.SQLQuotedString(Environment.Common.AppUserName);
                    Connection.Execute(strSQL);

                    // @@IDENTITY returns the last identity value created on the connection in any
                    // scope, and it is read inside the same transaction.
                    strSQL = "SELECT @@IDENTITY AS 'Identity'";
                    if (Connection.GetResults(strSQL, out oRes))
                    {
                        _lTempDelayCodeID = oRes.FieldValueForceInt("Identity");
                    }
                    Connection.CloseResults(oRes);
                }
                else
                {
                    _lTempDelayCodeID = _lDelayCodeID;
                    //Update
                    strSQL = "UPDATE SCDelayCodes SET ";
                    strSQL += "\r\nDelayCode = " + DG.DB.Utils.Basic.SQLQuotedString(DelayCode) + ",";
                    strSQL += "\r\nDescription = " + DG.DB.Utils.Basic.SQLQuotedString(Description) + ",";
                    strSQL += "\r\nActive = " + (Active ? -1 : 0) + ",";  //-1 = "True" else "False"
                    strSQL += "\r\nUpdatorID = " + DG.DB.Utils.Basic.SQLQuotedString(Environment.Common.AppUserName) + ",";
                    // The update stamps LastUpdate with the server's current time.
                    strSQL += "\r\nLastUpdate = GETDATE()";
                    strSQL += "\r\nWHERE DelayCodeID = " + _lTempDelayCodeID;
                    Connection.Execute(strSQL);
                }

                Connection.CommitTrans("CoSCDelayCode.Save",ref bInTrans);
                // The ID is stored only after the commit, so a failed insert leaves the object
                // marked unsaved.
                _lDelayCodeID = _lTempDelayCodeID;
                return _lDelayCodeID;
            }
            finally
            {
                if (bInTrans)
                {
                    // Reached with bInTrans still set only when an exception came before the
                    // commit.
                    Connection.RollbackTrans("CoSCDelayCode.Save", bInTrans);
                }
            }

        }
        #endregion

        #region Delete
        /// <summary>
        /// Delete a delay code
        /// </summary>
        /// <param name="lDelayCodeID">ID of the delay code</param>
        /// <returns>Were they deleted</returns>
        public bool Delete(int lDelayCodeID)
        {

            // Returns true however many rows were deleted, including none.
            Connection.Execute("DELETE FROM SCDelayCodes WHERE DelayCodeID = " + lDelayCodeID);
            return true;
        }

        /// <summary>
        /// Delete this delay code, note: That other delay codes may still exist
        /// </summary>
        /// <returns>Were they deleted</returns>
        public bool Delete()
        {
            // This object's ID and fields are left unchanged after the delete.
            return this.Delete(_lDelayCodeID);
        }
        #endregion
        #endregion //Database Calls
    }
    #endregion

#pragma warning restore CS0109
}
