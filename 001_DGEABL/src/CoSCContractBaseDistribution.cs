/*
 * Represents a base distribution code: one header row in SCContractBaseDistCodes plus detail lines
 * held in BaseDistributions. Each detail line has a type, a fraction or fixed amount, and accrual
 * GL accounts. Load reads the header and then has the detail list load itself using BaseRate. Save
 * runs the percentage validation, writes the header inside a transaction, and has the detail list
 * clear and rewrite its rows in that same transaction. The validators group detail lines by type:
 * base codes check only base lines, while other codes check lease, interest, principal and
 * post-term lines. Delete removes the details before the header, and Merge hands the work to a
 * stored procedure.
 */
using System.Linq;
using DG.DB;
using DG.DB.Utils;
using DG.Exceptions;
using DG.Utils;
using DG.Resources;
using DG.Utils.Obsolete;

namespace DG.EA.BL
{
    using DG.Environment;
    public class CoSCContractBaseDistribution : ICoCollectable, IMergeable
    {
        /// <summary>
        /// Resource section name passed to Strings.MessageStringGet for every message this class
        /// builds.
        /// </summary>
        private const string ME_NAME = "CoSCContractBaseDistCode";
        #region Private variables
        /// <summary>
        /// Cache for the Accrual property: the flag records that the lookup has run, and the ID
        /// holds the highest matching contract ID, which is 0 when none matches.
        /// </summary>
        private bool _Accrual_bQueried;
        private int _Accrual_lID;
        private bool _bIsCustomDistribution;
        /// <summary>
        /// BaseRate is neither read from nor written to SCContractBaseDistCodes; callers set it,
        /// and Load and Save pass it on to the detail list.
        /// </summary>
        private double _baseRate;
        #endregion
        #region Constructors
        public CoSCContractBaseDistribution()
        {
        }
        #endregion

        #region Public variables

        public string BaseDistributionCode { get; set; } = string.Empty;
        public string Description { get; set; } = string.Empty;
        public bool Active { get; set; } = true;
        public CoSCContractBaseDistributionDetailList BaseDistributions { get; set; } = new CoSCContractBaseDistributionDetailList();
        /// <summary>
        /// Stored as an integer in the BaseDistCodeTypeID column; every type other than enBase
        /// takes the lease branches of the validators.
        /// </summary>
        public enum enumDistCodeType
        {
            enBase = 1,
            enLease = 2
        }
        public enumDistCodeType BaseDistCodeTypeID { get; set; } = enumDistCodeType.enBase;
        #endregion

        #region Public properties
        public int BaseDistributionCodeID { get; set; }
        public bool AllowAccruals { get; set; }
        /// <summary>
        /// Determines if the account has been posted to.
        /// </summary>
        /// <remarks>Very expensive to seek out.</remarks>
        public bool Accrual
        {
            get
            {
                // The query runs at most once per instance and only for a saved code (ID above
                // zero); later changes in the database are not seen after the first read.
                if (!_Accrual_bQueried && BaseDistributionCodeID > 0)
                {
                    // First searches contract headers that are accrual-locked and use this code;
                    // ISNULL turns "no match" into 0.
                    _Accrual_lID = Connection.GetSingleDBValueInt("ISNULL(MAX(ContractID),0)",
                        "SCContracts", "AccrualAccountsLock =1 AND BaseDistributionCodeID = " + this.BaseDistributionCodeID);
                    // When the header search yields Basic.IDNull, accrual-locked contracts whose
                    // detail lines carry this code are searched instead.
                    if (_Accrual_lID == Basic.IDNull)
                    {
                        _Accrual_lID = Connection.GetSingleDBValueInt(
                            "ISNULL(MAX(c.ContractID),0)",
                            "SCContracts c INNER JOIN SCContractDetails cd ON cd.ContractID = c.ContractID ",
                            "c.AccrualAccountsLock =1 AND cd.BaseDistributionCodeID = " + this.BaseDistributionCodeID);
                    }
                    _Accrual_bQueried = true;
                }
                // Any positive contract ID means at least one accrual-locked contract uses the
                // code.
                return _Accrual_lID > 0;
            }
        }

        public bool IsCustomDistribution
        {
            get { return _bIsCustomDistribution; }
            set
            {
                _bIsCustomDistribution = value;
            }
        }

        public double BaseRate
        {
            get { return _baseRate; }
            set 
            {
                _baseRate = value;
            }
        }
        #endregion

        #region Public methods

        /// <summary>
        /// Returns a new detail line that is not yet in BaseDistributions; the caller must add it.
        /// </summary>
        public CoSCContractBaseDistributionDetail CreateContractCodeBase()
        {
            return new CoSCContractBaseDistributionDetail();
        }

        /// <summary>
        /// Reloads using the ID already held by this instance.
        /// </summary>
        public void Load(bool bPartialLoad)
        {
            Load(bPartialLoad, BaseDistributionCodeID);
        }

        public void Load(bool bPartialLoad, int iBaseDistributionCodeID)
        {
            Results oResults = null;
            SQLString oSQL = new SQLString();

            // The ID is assigned before the query, so the detail load below uses it even when no
            // header row is found.
            BaseDistributionCodeID = iBaseDistributionCodeID;
            oSQL.Append("SELECT * FROM SCContractBaseDistCodes WHERE BaseDistributionCodeID = [@BaseDistributionCodeID]");
            oSQL.addID("@BaseDistributionCodeID", this.BaseDistributionCodeID);
            // When no row comes back, the header fields keep whatever values they already had.
            if (Connection.ExecuteSQLStringWithRs(oSQL, out oResults))
            {
                BaseDistributionCode = oResults.FieldValueString("BaseDistributionCode");
                Description = oResults.FieldValueString("Description");
                Active = oResults.FieldValueBool("Active");
                AllowAccruals = oResults.FieldValueBool("Accrual");
                // The stored integer is cast with no range check; 1 and 2 are the defined members.
                BaseDistCodeTypeID = (enumDistCodeType)oResults.FieldValueInt("BaseDistCodeTypeID");
                this._bIsCustomDistribution = oResults.NZFieldValueBool("IsCustomDistributionCode");
            }
            Connection.CloseResults(oResults);
            // Details load after the header and receive BaseRate, which this method does not read
            // from the table, so it must be set beforehand.
            BaseDistributions.Load(BaseDistributionCodeID, bPartialLoad, this.BaseRate);
        }


        public bool ValidateDistributionsUseOnlyOneAccrualAccountByType(CoSCContractBaseDistributionDetail.enumDistCodeDetailType eType, bool bRequireType, ref string sMessage)
        {
            // Walks the lines of type eType, comparing each with the previous line of that type.
            // Example: base lines with AccrualGLID 10, 10, 12 fail on the third line.
            int lPrevAccrualAccountID = Basic.IDNull;
            int lCurrentAccrualAccountID = Basic.IDNull;
            int lPrevAccrualDiscAccountID = Basic.IDNull;
            int lCurrentAccrualDiscAccountID = Basic.IDNull;
            bool bFailedValidation = false;

            for (int i = 0; i < BaseDistributions.Count; i++)
            {
                CoSCContractBaseDistributionDetail tBaseDist = BaseDistributions[i];
                if (tBaseDist.BaseDistCodeDetailTypeID == eType)
                {
                    // The first matching line only seeds the previous values; comparison starts
                    // from the next line of that type.
                    if (lPrevAccrualAccountID != Basic.IDNull)
                    {
                        lCurrentAccrualAccountID = tBaseDist.AccrualGLID;
                        lCurrentAccrualDiscAccountID = tBaseDist.AccrualDiscGLID;

                        if (lCurrentAccrualAccountID != lPrevAccrualAccountID)
                        {
                            bFailedValidation = true;
                        }

                        // The discount accrual account must also stay the same, but only on base
                        // lines.
                        if (lCurrentAccrualDiscAccountID != lPrevAccrualDiscAccountID && tBaseDist.BaseDistCodeDetailTypeID == CoSCContractBaseDistributionDetail.enumDistCodeDetailType.enBase)
                        {
                            bFailedValidation = true;
                        }
                    }
                    lPrevAccrualAccountID = tBaseDist.AccrualGLID;
                    lPrevAccrualDiscAccountID = tBaseDist.AccrualDiscGLID;
                }
            }

            // The message names the detail type that failed, using the type's display text.
            if (bFailedValidation == true)
            {
                sMessage = Strings.MessageStringGet(
                    ME_NAME, 
                    "TheAccrualAccountsAreNotTheSameOnAllXXXDistributions", 
                    CoSCContractBaseDistributionDetail.GetTextForDistCodeDetailType(eType));
            }
            // Returns true when all matching lines agree or fewer than two match; sMessage is left
            // untouched on success.
            return !bFailedValidation;
        }

        public bool ValidateDistributionsUseOnlyOneAccrualAccount(ref string sMessage)
        {
            // Base codes check only base lines. Other codes check lease, principal, interest and
            // post-term lines in that order and stop at the first failure, so sMessage holds a
            // single message.
            if (BaseDistCodeTypeID == enumDistCodeType.enBase)
            {
                if (!ValidateDistributionsUseOnlyOneAccrualAccountByType(CoSCContractBaseDistributionDetail.enumDistCodeDetailType.enBase, true, ref sMessage))
                {
                    return false;
                }
            }
            else
            {
                if (!ValidateDistributionsUseOnlyOneAccrualAccountByType(CoSCContractBaseDistributionDetail.enumDistCodeDetailType.enLease, true, ref sMessage))
                {
                    return false;
                }

                if (!ValidateDistributionsUseOnlyOneAccrualAccountByType(CoSCContractBaseDistributionDetail.enumDistCodeDetailType.enPrincipal, false, ref sMessage))
                {
                    return false;
                }

                if (!ValidateDistributionsUseOnlyOneAccrualAccountByType(CoSCContractBaseDistributionDetail.enumDistCodeDetailType.enInterest, false, ref sMessage))
                {
                    return false;
                }

                if (!ValidateDistributionsUseOnlyOneAccrualAccountByType(CoSCContractBaseDistributionDetail.enumDistCodeDetailType.enLeasePostTerm, true, ref sMessage))
                {
                    return false;
                }
            }
            return true;
        }

        public bool ValidateDistributionsSumTo100PercentByType(CoSCContractBaseDistributionDetail.enumDistCodeDetailType eType, bool bRequireType, ref string sMessage)
        {
            double dSum = 0.0;
            double dSumFixedAmount = 0.0;
            // bFound starts as bRequireType, so a required type with no lines is still checked (a
            // non-custom sum of 0 fails), while an optional type with no lines passes.
            bool bFound = bRequireType;

            for (int i = 0; i < BaseDistributions.Count; i++)
            {
                if (BaseDistributions[i].BaseDistCodeDetailTypeID == eType)
                {
                    // Distribution is a fraction where 1 stands for 100%; fixed amounts are
                    // totalled separately for custom codes.
                    dSum += BaseDistributions[i].Distribution;
                    dSumFixedAmount += BaseDistributions[i].DistributionFixedAmount;
                    bFound = true;
                }
            }

            // Custom codes have their own rules: an unsaved one (ID 0) must have fixed amounts
            // that total BaseRate after rounding to four places, while a saved one only may not
            // exceed 100%.
            if (IsCustomDistribution == true) 
            {
                if (BaseDistributionCodeID == 0)
                {
                    if (System.Math.Round(dSumFixedAmount, 4) != BaseRate && bFound)
                    {
                        sMessage = Strings.MessageStringGet(ME_NAME, "TheSumOfTheBaseDistributionsMustEqualCurrentBaseDistributionsTotalDGUtilsFormatCoFormatpercent",
                        Format.Co_FormatCurrency((currency)System.Math.Round(dSumFixedAmount, 4)),
                        Format.Co_FormatCurrency((currency)BaseRate, 2),
                        CoSCContractBaseDistributionDetail.GetTextForDistCodeDetailType(eType));
                    }
                }
                else 
                {
                    // Example: saved custom lines of 0.6 and 0.5 round to 1.1 and fail, while 0.6
                    // alone passes.
                    if (System.Math.Round(dSum, 4) > 1 && bFound)
                    {
                        sMessage = Strings.MessageStringGet(ME_NAME, "TheSumOfTheXXXDistributionsDoesNotEqual100Percent", CoSCContractBaseDistributionDetail.GetTextForDistCodeDetailType(eType));
                    }
                }
            }
            else
            {
                // Non-custom lines must total exactly 1 after rounding to four places; 0.3333 +
                // 0.3333 + 0.3334 gives 1 and passes.
                if (System.Math.Round(dSum, 4) != 1 && bFound)
                {
                    sMessage = Strings.MessageStringGet(ME_NAME, "TheSumOfTheXXXDistributionsDoesNotEqual100Percent", CoSCContractBaseDistributionDetail.GetTextForDistCodeDetailType(eType));
                }
            }
            

            // The result only tests whether sMessage is empty, so callers must pass in an empty
            // string; any text already present makes this return false.
            return sMessage.Length == 0;
        }

        public bool ValidateDistributionsSumTo100Percent(ref string sMessage)
        {

            // Checks run in order and stop at the first failure, leaving one message in sMessage.
            if (BaseDistCodeTypeID == enumDistCodeType.enBase)
            {
                if (!ValidateDistributionsSumTo100PercentByType(CoSCContractBaseDistributionDetail.enumDistCodeDetailType.enBase, true, ref sMessage))
                {
                    return false;
                }
            }
            else
            {
                if (!ValidateDistributionsSumTo100PercentByType(CoSCContractBaseDistributionDetail.enumDistCodeDetailType.enLease, true, ref sMessage))
                {
                    return false;
                }

                if (!ValidateDistributionsSumTo100PercentByType(CoSCContractBaseDistributionDetail.enumDistCodeDetailType.enInterest, false, ref sMessage))
                {
                    return false;
                }

                // Principal lines become required only when interest lines exist, so interest
                // lines without principal lines fail the check (a sum of 0 is not 1).
                bool bIntReqd = BaseDistributions.Any(x => x.BaseDistCodeDetailTypeID == CoSCContractBaseDistributionDetail.enumDistCodeDetailType.enInterest);
                if (!ValidateDistributionsSumTo100PercentByType(CoSCContractBaseDistributionDetail.enumDistCodeDetailType.enPrincipal, bIntReqd, ref sMessage))
                {
                    return false;
                }

                if (!ValidateDistributionsSumTo100PercentByType(CoSCContractBaseDistributionDetail.enumDistCodeDetailType.enLeasePostTerm, true, ref sMessage))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Returns the total fixed amount of lines of type eType with nothing subtracted, or 0 when
        /// none match.
        /// </summary>
        public double GetRemainderForDistTypeFixAmount(CoSCContractBaseDistributionDetail.enumDistCodeDetailType eType)
        {
            double dSum = 0.0;

            for (int i = 0; i < BaseDistributions.Count; i++)
            {
                if (BaseDistributions[i].BaseDistCodeDetailTypeID == eType)
                {
                    dSum += BaseDistributions[i].DistributionFixedAmount;
                }
            }
            return dSum;
        }

        /// <summary>
        /// Returns the unallocated fraction: lines at 0.25 and 0.5 give 0.25, and over-allocation
        /// gives a negative value.
        /// </summary>
        public double GetRemainderForDistType(CoSCContractBaseDistributionDetail.enumDistCodeDetailType eType)
        {
            double dSum = 0.0;

            for (int i = 0; i < BaseDistributions.Count; i++)
            {
                if (BaseDistributions[i].BaseDistCodeDetailTypeID == eType)
                {
                    dSum += BaseDistributions[i].Distribution;
                }
            }
            return 1.0 - dSum;
        }

        public int Save()
        {
            bool bTransCreated = false;
            SQLStatement oStatement = new SQLStatement();

            // Must start empty, because the validators signal failure by leaving text in it.
            string sMessage = "";
            
            // Validate before saving
            if (!ValidateDistributionsSumTo100Percent(ref sMessage))
            {
                // Validation failure throws before any transaction opens, so nothing is written.
                throw new InformationalException(sMessage);
            }

            try
            {

                // Reset targets the header table; the columns added below are shared by both the
                // update and the insert.
                oStatement.Reset("SCContractBaseDistCodes");
                    
                oStatement.addString("BaseDistributionCode", BaseDistributionCode);

                oStatement.addString("Description", Description);
                oStatement.addBool("Active", Active);
                oStatement.addBool("Accrual", AllowAccruals);
                oStatement.addInt("BaseDistCodeTypeID", (int)BaseDistCodeTypeID);
                oStatement.addString("UpdatorID", Common.AppUserName);
                // LastUpdate is sent as the GETDATE() expression rather than a client time.
                oStatement.addPreparedString("LastUpdate", "GETDATE()");
                oStatement.addBool("IsCustomDistributionCode", IsCustomDistribution);

                // bTransCreated is passed by reference; the finally block rolls back while it is
                // still set, so an exception before CommitTrans undoes both the header write and
                // the detail rewrite.
                Connection.BeginTrans("CoSCContractBaseDistCodeSaveBaseDistCode", ref bTransCreated);

                // An ID other than Basic.IDNull updates the existing row; otherwise a row is
                // inserted and ExecuteStatement returns its new ID.
                if (BaseDistributionCodeID != Basic.IDNull)
                {
                    oStatement.Where.Append("BaseDistributionCodeID = [@BaseDistributionCodeID]");
                    oStatement.Where.addInt("@BaseDistributionCodeID", BaseDistributionCodeID);
                    Connection.ExecuteStatement(oStatement, SQLStatement.StatementType.stUpdate, false);
                }
                else
                {
                    oStatement.addString("CreatorID", DG.Environment.Common.AppUserName);
                    oStatement.addPreparedString("CreateDate", "GETDATE()");
                    // The new ID is stored before the details are saved, because ClearAndSave
                    // writes the detail rows under it.
                    BaseDistributionCodeID = Connection.ExecuteStatement(oStatement, SQLStatement.StatementType.stInsert, true);
                }

                // Details are cleared and rewritten in the same transaction as the header, with
                // the accrual flag, custom flag and BaseRate passed through.
                this.BaseDistributions.ClearAndSave(BaseDistributionCodeID, AllowAccruals, IsCustomDistribution, BaseRate);

                Connection.CommitTrans("CoSCContractBaseDistCodeSaveBaseDistCode", ref bTransCreated);
            }
            finally
            {
                if (bTransCreated)
                {
                    Connection.RollbackTrans("CoSCContractBaseDistCodeSaveBaseDistCode", bTransCreated);
                }
            }
            // Returns the ID of the updated row or of the newly inserted one.
            return BaseDistributionCodeID;
        }

        public void Delete(int BaseDistributionCodeID)
        {
            bool bTransCreated = false;
            SQLStatement oStatement = null;
            try
            {
                // Uses the argument, which shadows the property, not this instance's ID; zero or
                // negative IDs return before any transaction opens.
                if (BaseDistributionCodeID <= 0)
                {
                    return;
                }

                oStatement = new SQLStatement();
                Connection.BeginTrans("SC_DeleteBaseDistCode", ref bTransCreated);

                // Delete the details of the Distribution Code
                oStatement.Reset("SCContractBaseDistCodeDetails");
                oStatement.Where.Append("BaseDistributionCodeID = [@BaseDistributionCodeID]");
                oStatement.Where.addInt("@BaseDistributionCodeID", BaseDistributionCodeID);
                Connection.ExecuteStatement(oStatement, SQLStatement.StatementType.stDelete, false);

                // The header row is deleted after its detail rows, both inside one transaction.
                oStatement.Reset("SCContractBaseDistCodes");
                oStatement.Where.Append("BaseDistributionCodeID = [@BaseDistributionCodeID]");
                oStatement.Where.addInt("@BaseDistributionCodeID", BaseDistributionCodeID);
                Connection.ExecuteStatement(oStatement, SQLStatement.StatementType.stDelete, false);

                oStatement = null;

                Connection.CommitTrans("SC_DeleteBaseDistCode", ref bTransCreated);
            }
            finally
            {
                if (bTransCreated)
                {
                    Connection.RollbackTrans("SC_DeleteBaseDistCode", bTransCreated);
                }
            }
        }

        public bool Merge(int lMergeID, int lMergeIntoID, bool bVerifyMode, ref Results oResultSet, ref int nErrSeverity)
        {
            bool bSucceeded = false;
            bool bTransCreated = false;

            Command oCmd = null;

            try
            {
                bSucceeded = false;
                // The procedure runs inside a transaction, and that transaction is committed in
                // verify mode as well.
                Connection.BeginTrans("CoSCContractBaseDistCode.Merge", ref bTransCreated);
                oCmd = new Command();
                // The procedure is declared with five parameters, matching the five added below.
                oCmd.SetProcedure("SC_ContractBaseDistCode_Merge", 5);
                oCmd.AddID("@vi_MergeID", lMergeID);
                oCmd.AddID("@vi_MergeIntoID", lMergeIntoID);

                oCmd.AddBool("@vb_VerifyMode", bVerifyMode);
                oCmd.AddString("@vs_User", Common.AppUserName, 10);
                // nErrSeverity is sent in and read back as an in/out parameter, so the caller's
                // value is replaced.
                oCmd.AddInt("@ri_Msg_Severity", nErrSeverity, Command.ParameterDirection.pmInputOutput);

                Connection.ExecuteCommandWithRs(oCmd, out oResultSet);
                nErrSeverity = oCmd.NZParameterInt("@ri_Msg_Severity");

                // In verify mode success means the procedure returned no rows. Otherwise rows are
                // acceptable unless the severity equals 1; for example, rows with severity 2 still
                // count as success.
                if (bVerifyMode)
                {
                    bSucceeded = !oResultSet.HasMoreRecords();
                }
                else
                {
                    bSucceeded = !oResultSet.HasMoreRecords() || nErrSeverity != 1;
                }

                oCmd = null;
                Connection.CommitTrans("CoSCContractBaseDistCode.Merge", ref bTransCreated);
            }
            finally
            {

                if (bTransCreated)
                {
                    Connection.RollbackTrans("CoSCContractBaseDistCode.Merge", bTransCreated);
                }
            }

            return bSucceeded;
        }

        /// <summary>
        /// Looks up a code by its text and type, returning Basic.IDNull when no row matches.
        /// </summary>
        public static int GetIDForNumber(string sDistCode, int iDistCodeType)
        {
            Results oResults = null;
            try
            {
                var oSQL = new SQLString();

                oSQL.Append(" SELECT BaseDistributionCodeID " +
                            " FROM SCContractBaseDistCodes " +
                            " WHERE BaseDistributionCode = [@BaseDistributionCode] " +
                            " AND BaseDistCodeTypeID = [@BaseDistCodeTypeID] "
                            );
                oSQL.addString("@BaseDistributionCode", sDistCode);
                oSQL.addInt("@BaseDistCodeTypeID", iDistCodeType);

                if (Connection.ExecuteSQLStringWithRs(oSQL, out oResults))
                {
                    return oResults.FieldValueID("BaseDistributionCodeID");
                }
                else
                {
                    return Basic.IDNull;
                }
            }
            finally
            {
                // Runs on both return paths, so the results are closed whether or not a row was
                // found.
                Connection.CloseResults(oResults);
            }

        }

        /// <summary>
        /// Checks one distribution value and sets message only when the value is invalid.
        /// </summary>
        public bool ValidateBaseDistributionEitherEqualOrGreaterThanZero(double distribution, out string message)
        {
            bool valid = true;
            message = "";

            // Negative values always fail. Zero passes only for a custom code that is already
            // saved: custom with ID 5 and value 0 is valid, custom with ID 0 and value 0 is
            // invalid, non-custom with value 0 is invalid.
            if (distribution < 0) 
            {
                valid = false;
            }
            
            if (distribution == 0 && !(this.IsCustomDistribution)) 
            {
                valid = false;
            }

            if (distribution == 0 && BaseDistributionCodeID == 0 && this.IsCustomDistribution)
            {
                valid = false;
            }

            if (!valid)
            {
                message = Strings.MessageStringGet(ME_NAME, "DistributionMustBeGreaterThanZero");
            }
            return valid;
        }

        #endregion
    }
}
