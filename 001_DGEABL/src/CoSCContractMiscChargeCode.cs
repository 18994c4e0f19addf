/*
 * Represents one miscellaneous charge code stored in SCContractMiscChargeCodes, with its GL
 * account, department, tax flag, quantity, rate, method and optional minimum and maximum charges.
 * Load fills the fields from one joined query that also brings in account, department and tax flag
 * names. Save checks that the code text is unique, then inserts or updates inside a transaction
 * and returns the ID. Delete removes one row by ID. MinChargeSet and MaxChargeSet record whether
 * each limit exists, because the amounts themselves default to zero.
 */
using DG.DB;
using DG.DB.Utils;
using DG.Resources;
using DG.Utils;

namespace DG.EA.BL
{
    using DG.Environment;
    public class CoSCContractMiscChargeCode : ICoCollectable
    {
        private const string ME_NAME = "CoSCContractMiscChargeCode";
        #region Constructors
        public CoSCContractMiscChargeCode()
        {
        }
        #endregion
        #region Public variables
        public string MiscChargeCode { get; set; } = string.Empty;
        public string Description { get; set; } = string.Empty;
        public string GLAccountNumber { get; set; } = string.Empty;
        public string GLAccountName { get; set; } = string.Empty;
        public string DepartmentNumber { get; set; } = string.Empty;
        public string DepartmentName { get; set; } = string.Empty;
        public int TaxFlagID { get; set; } = 2;
        public int TaxFlag { get; set; } = 1;
        public string TaxFlagName { get; set; } = string.Empty;
        public bool Active { get; set; } = true;
        public currency MinimumCharge { get; set; } = (currency)0;
        public currency MaximumCharge { get; set; } = (currency)0;
        #endregion
        #region Public properties
        public int MiscChargeCodeID { get; set; }
        public int GLAccountID { get; set; }
        public int DepartmentID { get; set; }
        public int Method { get; set; }
        public double Quantity { get; set; }
        public double Rate { get; set; }
        /// <summary>
        /// True when the matching limit column holds a value; Save writes the stored amount only
        /// when its flag is set.
        /// </summary>
        public bool MinChargeSet { get; set; }
        public bool MaxChargeSet { get; set; }
        public int BillWithFlag { get; set; }
        #endregion
        #region Public methods
        /// <summary>
        /// Returns a new, empty instance with all defaults; nothing is read from or written to the
        /// database.
        /// </summary>
        public CoSCContractMiscChargeCode CreateCoSCContractMiscChargeCode()
        {
            return new CoSCContractMiscChargeCode();
        }

        public void Load(bool bPartialLoad)
        {
            Load(bPartialLoad, MiscChargeCodeID);
        }

        public void Load(bool bPartialLoad, int iMiscChargeCodeID)
        {
            Results oResults = null;
            SQLString oSQL = new SQLString();

            // The ID is assigned first, so it stays even when no row matches and the other fields
            // keep their old values.
            MiscChargeCodeID = iMiscChargeCodeID;
            // The account join is INNER, so a code whose GLID has no GLAccounts row returns no row
            // at all. The department and tax flag joins are LEFT and may give nulls, which is why
            // those names are read with the NZ variants below.
            oSQL.Append(@"SELECT mcc.*,
		                        acc.AccountName GLAccountName, acc.AccountNumber GLAccountNumber, 
		                        dept.DeptName DepartmentName, dept.DeptNumber DepartmentNumber, 
		                        tax.TaxFlag [TaxFlagName]
                        FROM SCContractMiscChargeCodes mcc 
                        INNER JOIN GLAccounts acc ON acc.AccountID = mcc.GLID
                        LEFT JOIN GLDepts dept ON dept.DeptID = mcc.DeptID
                        LEFT JOIN SHTaxFlags tax ON tax.TaxFlagID = mcc.TaxFlagID
                        WHERE mcc.MiscChargeCodeID = [@MiscChargeCodeID]
                        ");
            oSQL.addID("@MiscChargeCodeID", this.MiscChargeCodeID);
            if (Connection.ExecuteSQLStringWithRs(oSQL, out oResults))
            {
                MiscChargeCode = oResults.FieldValueString("MiscChargeCode");
                Description = oResults.FieldValueString("Description");
                GLAccountID = oResults.FieldValueInt("GLID");
                DepartmentID = oResults.NZFieldValueInt("DeptID");
                TaxFlagID = oResults.FieldValueInt("TaxFlagID");
                TaxFlag = oResults.FieldValueInt("TaxFlag");
                Active = oResults.FieldValueBool("Active");
                GLAccountName = oResults.FieldValueString("GLAccountName");
                GLAccountNumber = oResults.FieldValueString("GLAccountNumber");
                DepartmentName = oResults.NZFieldValueString("DepartmentName");
                DepartmentNumber = oResults.NZFieldValueString("DepartmentNumber");
                TaxFlagName = oResults.NZFieldValueString("TaxFlagName");
                Quantity = oResults.FieldValueDouble("Quantity");
                Rate = oResults.FieldValueDouble("Rate");
                Method = oResults.FieldValueInt("Method");
                // The BillWithID column feeds BillWithFlag, and Save writes it back to the same
                // column.
                BillWithFlag = oResults.FieldValueInt("BillWithID");
                // A null limit column means no limit: the flag is cleared and the amount set to
                // zero instead of reading the null as currency.
                if (oResults.FieldValueIsNull("PercentMinimumAmount"))
                {
                    MinChargeSet = false;
                    MinimumCharge = (currency)0;
                }
                else
                {
                    MinChargeSet = true;
                    MinimumCharge = oResults.FieldValueCurrency("PercentMinimumAmount");
                }
                if (oResults.FieldValueIsNull("PercentMaximumAmount"))
                {
                    MaxChargeSet = false;
                    MaximumCharge = (currency)0;
                }
                else
                {
                    MaxChargeSet = true;
                    MaximumCharge = oResults.FieldValueCurrency("PercentMaximumAmount");
                }
            }
            // Called whether or not a row was found.
            Connection.CloseResults(oResults);
        }

        public int Save(ref string sErrMessage)
        {
            bool bTransCreated = false;

            SQLStatement oStatement = new SQLStatement();

            try
            {
                //Validate if the code already exists
                SQLString oCountSQL = new SQLString();
                // Uniqueness is checked by code text before any transaction opens or any column is
                // built.
                oCountSQL.Append("SELECT COUNT(*) AS CodeCount FROM SCContractMiscChargeCodes WHERE MiscChargeCode = [@MiscChargeCode]");
                oCountSQL.addString("@MiscChargeCode", MiscChargeCode);
                if (this.MiscChargeCodeID != Basic.IDNull)
                {
                    //We are updating so exclude the current contract code being updated so that it doesn't error out.
                    oCountSQL.Append(" AND MiscChargeCodeID != [@MiscChargeCodeID]");
                    oCountSQL.addInt("@MiscChargeCodeID", this.MiscChargeCodeID);
                }

                Results oCountResults = null;
                int iCount = 0;
                if (Connection.ExecuteSQLStringWithRs(oCountSQL, out oCountResults))
                {
                    iCount = oCountResults.FieldValueInt("CodeCount");
                }
                Connection.CloseResults(oCountResults);

                // A duplicate appends the message with a *** prefix, so earlier text in
                // sErrMessage is kept. It then returns 0 without writing; no transaction exists
                // yet, so the finally block has nothing to roll back.
                if (iCount > 0)
                {
                    sErrMessage += "***" + Strings.StringGet(ME_NAME, "MiscChargeCodeWithThisNameIsAlreadyInTheList");
                    return 0;
                }
                oStatement.Reset("SCContractMiscChargeCodes");
                oStatement.addString("MiscChargeCode", MiscChargeCode);
                oStatement.addString("Description", Description);
                oStatement.addInt("GLID", GLAccountID);
                oStatement.addZNInt("DeptID", DepartmentID);
                oStatement.addInt("TaxFlagID", TaxFlagID);
                oStatement.addInt("TaxFlag", TaxFlag);
                oStatement.addBool("Active", Active);
                oStatement.addDouble("Quantity", Quantity);
                oStatement.addDouble("Rate", Rate);
                oStatement.addInt("Method", Method);
                oStatement.addInt("BillWithID", BillWithFlag);
                // Only a set limit writes its stored amount.
                if (MinChargeSet)
                {
                    oStatement.addCurrency("PercentMinimumAmount", MinimumCharge);
                }
                else
                {
                    // An unset limit passes zero through the ZN variant rather than MinimumCharge,
                    // so an old amount left on the object is never saved.
                    oStatement.addZNCurrency("PercentMinimumAmount", (currency)0);
                }
                if (MaxChargeSet)
                {
                    oStatement.addCurrency("PercentMaximumAmount", MaximumCharge);
                }
                else
                {
                    oStatement.addZNCurrency("PercentMaximumAmount", (currency)0);
                }
                oStatement.addString("UpdatorID", Common.AppUserName);
                oStatement.addPreparedString("LastUpdate", "GETDATE()");

                // The transaction opens only after the duplicate check and the column list are
                // done.
                Connection.BeginTrans("CoSCContractMiscChargeCodeSaveSCMiscChargeCode", ref bTransCreated);

                // An ID other than Basic.IDNull updates the existing row; otherwise a row is
                // inserted and its new ID is kept.
                if (MiscChargeCodeID != Basic.IDNull)
                {
                    oStatement.Where.Append("MiscChargeCodeID = [@MiscChargeCodeID]");
                    oStatement.Where.addInt("@MiscChargeCodeID", MiscChargeCodeID);
                    Connection.ExecuteStatement(oStatement, SQLStatement.StatementType.stUpdate, false);
                }
                else
                {
                    oStatement.addString("CreatorID", DG.Environment.Common.AppUserName);
                    oStatement.addPreparedString("CreateDate", "GETDATE()");
                    MiscChargeCodeID = Connection.ExecuteStatement(oStatement, SQLStatement.StatementType.stInsert, true);
                }

                oStatement = null;
                Connection.CommitTrans("CoSCContractMiscChargeCodeSaveSCMiscChargeCode", ref bTransCreated);
            }
            finally
            {
                if (bTransCreated)
                {
                    Connection.RollbackTrans("CoSCContractMiscChargeCodeSaveSCMiscChargeCode", bTransCreated);
                }
            }
            // Returns the saved ID; the duplicate path returns 0 instead.
            return MiscChargeCodeID;
        }
        public void Delete(int miscChargeCodeID)
        {
            bool bTransCreated = false;
            SQLStatement oStatement = null;
            try
            {
                // Zero or negative IDs return before any transaction opens; only the
                // SCContractMiscChargeCodes row is deleted here.
                if (miscChargeCodeID <= 0)
                {
                    return;
                }

                oStatement = new SQLStatement();
                Connection.BeginTrans("SC_DeleteContractMiscChargeCode", ref bTransCreated);
                oStatement.Reset("SCContractMiscChargeCodes");
                oStatement.Where.Append("MiscChargeCodeID = [@MiscChargeCodeID]");
                oStatement.Where.addInt("@MiscChargeCodeID", miscChargeCodeID);
                Connection.ExecuteStatement(oStatement, SQLStatement.StatementType.stDelete, false);
                oStatement = null;

                Connection.CommitTrans("SC_DeleteContractMiscChargeCode", ref bTransCreated);
            }
            finally
            {
                if (bTransCreated)
                {
                    Connection.RollbackTrans("SC_DeleteContractMiscChargeCode", bTransCreated);
                }
            }
        }
        #endregion
    }
}
