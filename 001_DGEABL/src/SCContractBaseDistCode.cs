/*
 * Maintains a base distribution code: a header row in SCContractBaseDistCodes plus its detail
 * lines in SCContractBaseDistCodeDetails, held in memory in BaseDists. Load fills the header and
 * then appends the lines, with or without the joined account, department and type names. The
 * validation methods group lines by detail type and check that each group sums to 100 percent and
 * shares one accrual account. Save runs the sum check, then writes the header and replaces every
 * stored detail line inside one transaction. Delete, Merge and GetIDForNumber work on the database
 * by ID or code without using the loaded lines.
 */
namespace DG.EA.BL
{
	using System;


	using DG.DB;
	using DG.DB.Utils;
	using static DG.DB.Utils.Core;
	using DG.Environment;
	using DG.Exceptions;
	using DG.Utils;

	using DG.Resources;

	/// <summary>
	/// BaseDists must hold every wanted detail line before Save, because Save deletes all stored
	/// lines for the code and writes back only these.
	/// </summary>
	public class CoSCContractBaseDistCode : ICoCollectable, IMergeable
	{
		private const string ME_NAME = "CoSCContractBaseDistCode";
		#region Members

		public int BaseDistributionCodeID;
		public string BaseDistributionCode = string.Empty;
		public string Description = string.Empty;
		public bool Active = true;
		
		/// <summary>
		/// Load appends to this collection without clearing it, so loading twice on one instance
		/// leaves each line in it twice.
		/// </summary>
		public CoSCContractBaseDists BaseDists= new CoSCContractBaseDists();
		
		/// <summary>
		/// Read from and saved to the Accrual column. When false, Save writes 0 for every line's
		/// accrual account, department and discount account.
		/// </summary>
		public bool AllowAccruals;
		/// <summary>
		/// Cache for the Accrual property: set once the lookup has run, with the found contract ID
		/// kept in _Accrual_lID.
		/// </summary>
		private bool _Accrual_bQueried = false;
		private int _Accrual_lID;

		/// <summary>
		/// Set by the per-type sum check when it meets a principal or interest line.
		/// ValidateDistributionsSumTo100Percent clears both before its lease-code checks, so
		/// earlier calls do not carry over.
		/// </summary>
		private bool _bInterestDistExists;
		private bool _bPrincipalDistExists;
		
        /// <summary>
        /// Stored as BaseDistCodeTypeID. It selects which detail types the validation methods
        /// check: only enBase for base codes, or the lease, principal, interest and post-term
        /// groups otherwise.
        /// </summary>
        public enum enumDistCodeType
        {
            enBase = 1,         // Lease Agreement, Guaranty
            enLease = 2,        // Equipment Schedule
        }
        public enumDistCodeType BaseDistCodeTypeID = enumDistCodeType.enBase;

		#endregion
		#region Properties

		/// <summary>
		/// True when some contract with AccrualAccountsLock = 1 uses this code, either on its
		/// header or on one of its details. The lookup runs once per instance and the answer is
		/// cached.
		/// </summary>
		public bool Accrual
		{
			get
			{
				if ((_Accrual_bQueried == false) && BaseDistributionCodeID > 0)
				{
					// ISNULL(MAX(...),0) makes the query yield a single number even when no
					// contract matches.
					_Accrual_lID = Connection.GetSingleDBValueInt("ISNULL(MAX(ContractID),0)","SCContracts","AccrualAccountsLock =1 AND BaseDistributionCodeID = " + this.BaseDistributionCodeID.ToString());
					// Only when the header query yields Basic.IDNull are contract detail rows
					// searched for the code.
					if (_Accrual_lID == Basic.IDNull)
					{
						_Accrual_lID = Connection.GetSingleDBValueInt("ISNULL(MAX(c.ContractID),0)","SCContracts c INNER JOIN SCContractDetails cd ON cd.ContractID = c.ContractID ", "c.AccrualAccountsLock =1 AND cd.BaseDistributionCodeID = " + this.BaseDistributionCodeID.ToString());
					}
					// Set only inside the branch. With an ID of 0 or less no query runs, and the
					// property returns false because _Accrual_lID is still 0.
					_Accrual_bQueried = true;
				}
				return (_Accrual_lID > 0);
			}
		}
		#endregion
		#region Methods

		/// <summary>
		/// Factory that Load calls once per detail row.
		/// </summary>
		public CoSCContractBaseDist CreateContractCodeBase()
		{
			return new CoSCContractBaseDist();
		}

		/// <summary>
		/// Reloads the code whose ID is already set on this instance.
		/// </summary>
		public void Load(bool bPartialLoad)
		{
			Load(bPartialLoad, BaseDistributionCodeID);
		}

		/// <summary>
		/// Sets the ID, reads the header row, then appends one CoSCContractBaseDist per detail row
		/// to BaseDists. With bPartialLoad true, only detail columns are read and no account,
		/// department or type names are joined.
		/// </summary>
		public void Load(bool bPartialLoad, int iBaseDistributionCodeID)
		{
			CoSCContractBaseDist objBaseDist = null;
			DG.DB.Results objResultSet = null;
			DG.DB.SQLString sqlSelectString = new SQLString();

			// The ID is stored before the query, so it stays set even when no header row exists.
			this.BaseDistributionCodeID = iBaseDistributionCodeID;
			sqlSelectString.Append("SELECT * FROM SCContractBaseDistCodes WHERE BaseDistributionCodeID = [@BaseDistributionCodeID]");
			sqlSelectString.addID("@BaseDistributionCodeID", this.BaseDistributionCodeID);

			// If no header row comes back, the code, description, flags and type keep whatever
			// values they had before.
			if (Connection.ExecuteSQLStringWithRs(sqlSelectString, out objResultSet))
			{
				this.BaseDistributionCode = objResultSet.FieldValueString("BaseDistributionCode");
				this.Description = objResultSet.FieldValueString("Description");
				this.Active = objResultSet.FieldValueBool("Active");
				this.AllowAccruals = objResultSet.FieldValueBool("Accrual");
                this.BaseDistCodeTypeID = (enumDistCodeType)objResultSet.FieldValueInt("BaseDistCodeTypeID");
			}

			// Closed here because the same variable receives the detail results next.
			Connection.CloseResults(objResultSet);


			string sql = " SELECT d.* ";
			// Full load adds the display columns from the joins that follow.
			if (!bPartialLoad)
			{
				sql +=
					", BillingAcctNumber = a1.AccountNumber"
					+ ", BillingAcctName = a1.AccountName"
					+ ", BillingDeptNumber = d1.DeptNumber"
					+ ", BillingDiscAcctNumber = a3.AccountNumber"
					+ ", BillingDiscAcctName = a3.AccountName"
					+ ", BillingDeptName = d1.DeptName"
					+ ", AccrualAcctNumber = a2.AccountNumber"
					+ ", AccrualAcctName = a2.AccountName"
					+ ", AccrualDeptNumber = d2.DeptNumber"
					+ ", AccrualDeptName = d2.DeptName"
					+ ", AccrualDiscAcctNumber = a4.AccountNumber"
					+ ", AccrualDiscAcctName = a4.AccountName, t.BaseDistCodeDetailType ";
			}
			sql +=
				"FROM SCContractBaseDistCodeDetails d ";
			// The inner joins on the billing account and the detail type mean a full load returns
			// only lines with matching GLAccounts and detail-type rows. A partial load returns
			// every line of the code.
			if (!bPartialLoad)
			{
				sql += 
					" INNER JOIN GLAccounts a1 ON d.BillingGLID = a1.AccountID " 
					+ "   LEFT JOIN GLDepts d1 ON d.BillingDeptID = d1.DeptID "				
					+ "   LEFT JOIN GLAccounts a2 ON d.AccrualGLID = a2.AccountID "				
					+ "   LEFT JOIN GLDepts d2 ON d.AccrualDeptID = d2.DeptID "					
					+ "   LEFT JOIN GLAccounts a3 ON d.BillingDiscGLID = a3.AccountID "
					+ "   LEFT JOIN GLAccounts a4 ON d.AccrualDiscGLID = a4.AccountID "
					+ "   INNER JOIN SCContractBaseDistCodeDetailTypes t ON d.BaseDistCodeDetailTypeID = t.BaseDistCodeDetailTypeID ";
			}
			// The ordering puts lines that share accrual and discount accounts next to each other.
			sql +=
				" WHERE d.BaseDistributionCodeID = " + this.BaseDistributionCodeID.ToString()
				+ " ORDER BY d.AccrualGLID, d.AccrualDeptID, d.BillingDiscGLID, d.AccrualDiscGLID ;";

			try
			{
			if (Connection.GetResults(sql, out objResultSet))
			{
				while (objResultSet.HasMoreRecords())
				{
					objBaseDist			= this.CreateContractCodeBase();
					objBaseDist.Description	= objResultSet.FieldValueString("Description");
					objBaseDist.BillingGLID = objResultSet.FieldValueInt("BillingGLID");
					objBaseDist.BillingDeptID = objResultSet.NZFieldValueInt("BillingDeptID");
					objBaseDist.BillingDiscGLID = objResultSet.NZFieldValueInt("BillingDiscGLID");
					
					objBaseDist.AccrualGLID	= objResultSet.NZFieldValueInt("AccrualGLID");
					objBaseDist.AccrualDeptID	= objResultSet.NZFieldValueInt("AccrualDeptID");
					objBaseDist.AccrualDiscGLID = objResultSet.NZFieldValueInt("AccrualDiscGLID");

					if (!bPartialLoad)
					{
						objBaseDist.BillingAcctNumber = objResultSet.FieldValueString("BillingAcctNumber");
						objBaseDist.BillingAcctName = objResultSet.FieldValueString("BillingAcctName");
						objBaseDist.BillingDeptNumber = objResultSet.NZFieldValueString("BillingDeptNumber");
						objBaseDist.BillingDeptName = objResultSet.NZFieldValueString("BillingDeptName");
						objBaseDist.BillingDiscAcctNumber = objResultSet.NZFieldValueString("BillingDiscAcctNumber");
						objBaseDist.BillingDiscAcctName = objResultSet.NZFieldValueString("BillingDiscAcctName");
						objBaseDist.AccrualAcctNumber = objResultSet.NZFieldValueString("AccrualAcctNumber");
						objBaseDist.AccrualAcctName = objResultSet.NZFieldValueString("AccrualAcctName");
						objBaseDist.AccrualDeptNumber = objResultSet.NZFieldValueString("AccrualDeptNumber");
						objBaseDist.AccrualDeptName = objResultSet.NZFieldValueString("AccrualDeptName");
						objBaseDist.AccrualDiscAcctNumber = objResultSet.NZFieldValueString("AccrualDiscAcctNumber");
						objBaseDist.AccrualDiscAcctName = objResultSet.NZFieldValueString("AccrualDiscAcctName");
						// The type's name is read only in a full load, because only that query
						// joins the type table.
						objBaseDist.BaseDistributionCodeType = objResultSet.FieldValueString("BaseDistCodeDetailType");

					}

					objBaseDist.Distribution		= objResultSet.FieldValueDouble("Distribution");
					objBaseDist.TaxFlagID		= objResultSet.FieldValueInt("TaxFlagID");
					objBaseDist.TaxFlag		= objResultSet.FieldValueInt("TaxFlag");

					// The stored integer is cast straight to the enum, so a number with no member
					// keeps its numeric value.
					objBaseDist.BaseDistCodeDetailTypeID =
						(CoSCContractBaseDist.enumDistCodeDetailType)
							objResultSet.FieldValueInt("BaseDistCodeDetailTypeID");

					this.BaseDists.Add(objBaseDist);
					// Cleared so each row builds a new object instead of overwriting one already
					// added.
					objBaseDist = null;
					
					objResultSet.MoveNext();
				}
			}
			}
			finally
			{
				// Closes the detail results even when reading a row throws.
				Connection.CloseResults(objResultSet);
			}
		}

		/// <summary>
		/// Walks the lines of type eType in collection order. The first line sets the reference
		/// AccrualGLID and AccrualDiscGLID; each later line must match them. For example, accrual
		/// accounts 10, 10, 12 fail at the third line. Returns false and fills sMessage on a
		/// mismatch.
		/// </summary>
		public bool ValidateDistributionsUseOnlyOneAccrualAccountByType(CoSCContractBaseDist.enumDistCodeDetailType eType,
			bool bRequireType, ref string sMessage)
		{
			System.Int32 iValidateAccrualGLID = Basic.IDNull;
			System.Int32 iValidateAccrualDept = Basic.IDNull;
			System.Int32 iValidateAccrualDiscGLID = Basic.IDNull;
			System.Int32 iValidateAccrualDiscDept = Basic.IDNull;

			bool bError = false;

			for (int i = 0; i < BaseDists.Count; i++)
			{
				CoSCContractBaseDist baseDist = BaseDists[i];

				if (baseDist.BaseDistCodeDetailTypeID == eType)
				{
					// Comparison starts only once a reference AccrualGLID has been stored that
					// differs from Basic.IDNull.
					if (iValidateAccrualGLID != Basic.IDNull)
					{
						iValidateAccrualDept = baseDist.AccrualGLID;
						iValidateAccrualDiscDept = baseDist.AccrualDiscGLID;
                        if (iValidateAccrualDept != iValidateAccrualGLID)
						{
							bError = true;
						}
                        // The discount accrual account must also match, but only for enBase lines.
                        if ((iValidateAccrualDiscDept!= iValidateAccrualDiscGLID)
                            && (baseDist.BaseDistCodeDetailTypeID == CoSCContractBaseDist.enumDistCodeDetailType.enBase))
						{
							bError = true;
						}
					}

					// The reference moves to the current line, so each line is compared with the
					// one before it of the same type.
					iValidateAccrualGLID = baseDist.AccrualGLID;
					iValidateAccrualDiscGLID = baseDist.AccrualDiscGLID;
				}
			}
			
			if (bError)
			{
				sMessage =
					Strings.MessageStringGet("CoSCContractBaseDistCode",
					                         "TheAccrualAccountsAreNotTheSameOnAllXXXDistributions",
					                         new object[] {CoSCContractBaseDist.GetTextForDistCodeDetailType(eType)});
			}

			return !bError;
		}
		
		/// <summary>
		/// Runs the accrual-account check per detail type and stops at the first failure, so
		/// sMessage names only that type. Interest/principal and overage lines are not checked.
		/// </summary>
		public bool ValidateDistributionsUseOnlyOneAccrualAccount(ref string sMessage)
		{
            if (this.BaseDistCodeTypeID == enumDistCodeType.enBase)
            {
                if (!ValidateDistributionsUseOnlyOneAccrualAccountByType(CoSCContractBaseDist.enumDistCodeDetailType.enBase, 
					true, ref sMessage))
                    return false;
            }
            else
			{
                if (!ValidateDistributionsUseOnlyOneAccrualAccountByType(CoSCContractBaseDist.enumDistCodeDetailType.enLease,
					true, ref sMessage))
                    return false;

                if (!ValidateDistributionsUseOnlyOneAccrualAccountByType(CoSCContractBaseDist.enumDistCodeDetailType.enPrincipal,
					false, ref sMessage))
                    return false;
                if (!ValidateDistributionsUseOnlyOneAccrualAccountByType(CoSCContractBaseDist.enumDistCodeDetailType.enInterest,
					false, ref sMessage))
                    return false;
                if (!ValidateDistributionsUseOnlyOneAccrualAccountByType(CoSCContractBaseDist.enumDistCodeDetailType.enLeasePostTerm,
					true, ref sMessage))
                    return false;
			}
			return true;
		}

		/// <summary>
		/// Adds the Distribution fractions of lines of type eType. The group must total 100 percent
		/// if it has any lines, or if bRequireType is true even when it has none.
		/// </summary>
		public bool ValidateDistributionsSumTo100PercentByType(CoSCContractBaseDist.enumDistCodeDetailType eType,
			bool bRequireType, ref string sMessage)
		{
			double dSum = 0.0;
			// With bRequireType false and no lines of the type, the check is skipped.
			bool bValidate = bRequireType;

			for (int i = 0; i < BaseDists.Count; i++)
			{
				if (BaseDists[i].BaseDistCodeDetailTypeID == eType)
				{
					dSum += BaseDists[i].Distribution;
					bValidate = true;

                    if (eType == CoSCContractBaseDist.enumDistCodeDetailType.enPrincipal)
                        _bPrincipalDistExists = true;
                    else if (eType == CoSCContractBaseDist.enumDistCodeDetailType.enInterest)
                        _bInterestDistExists = true;
				}
			}
			
			// Convert.ToInt32 rounds, so a sum within half a percent passes. For example, 0.5 +
			// 0.498 gives 99.8, which becomes 100 and passes. 0.5 + 0.25 gives 75 and fails, and a
			// required type with no lines sums to 0 and fails.
			if (Convert.ToInt32(dSum*100) != 100
				&& bValidate)
			{
				sMessage =
					Strings.MessageStringGet("CoSCContractBaseDistCode",
					                         "TheSumOfTheXXXDistributionsDoesNotEqual100Percent",
					                         new object[] {CoSCContractBaseDist.GetTextForDistCodeDetailType(eType)});
			}
			// The result is read from sMessage, so the caller must pass an empty string. Any
			// earlier text makes this return false.
			return (sMessage.Length == 0);
		}
		
		/// <summary>
		/// Base codes need their enBase lines to total 100 percent. Lease codes need lease and
		/// post-term groups always, interest only when present, and principal whenever interest
		/// lines exist. The first failure returns false.
		/// </summary>
		public bool ValidateDistributionsSumTo100Percent(ref string sMessage)
		{
			if (this.BaseDistCodeTypeID == enumDistCodeType.enBase)
			{
				if (!ValidateDistributionsSumTo100PercentByType(CoSCContractBaseDist.enumDistCodeDetailType.enBase, true, ref sMessage))
					return false;
			}
			else
			{
                this._bInterestDistExists = false;
                this._bPrincipalDistExists = false;
                if (!ValidateDistributionsSumTo100PercentByType(CoSCContractBaseDist.enumDistCodeDetailType.enLease, true, ref sMessage))
                    return false;

                if (!ValidateDistributionsSumTo100PercentByType(CoSCContractBaseDist.enumDistCodeDetailType.enInterest, false, ref sMessage))
                    return false;

                // The interest check has just run and set _bInterestDistExists, which makes
                // principal lines required whenever interest lines are present.
                if (!ValidateDistributionsSumTo100PercentByType(CoSCContractBaseDist.enumDistCodeDetailType.enPrincipal, 
                    (this._bInterestDistExists ? true : false), ref sMessage))
                    return false;

				if (!ValidateDistributionsSumTo100PercentByType(CoSCContractBaseDist.enumDistCodeDetailType.enLeasePostTerm, true, ref sMessage))
					return false;
			}
	
			return true;
		}

		/// <summary>
		/// Fraction of the type still unassigned. For example, lines of 0.6 and 0.25 leave 0.15.
		/// The result is negative when lines exceed 100 percent.
		/// </summary>
		public double GetRemainderForDistType(CoSCContractBaseDist.enumDistCodeDetailType eType)
		{
			double dSum = 0.0;
			for (int i = 0; i < BaseDists.Count; i++)
			{
				if (BaseDists[i].BaseDistCodeDetailTypeID == eType)
				{
					dSum += BaseDists[i].Distribution;
				}
			}
			return (1.0 - dSum);
		}
		
		/// <summary>
		/// Saves the header and all lines and returns the code's ID, which is newly assigned on
		/// insert. The accrual-account check is not run here.
		/// </summary>
		public Int32 Save()
		{
			bool bMyTrans = false;
			SQLStatement stmtASQL = new SQLStatement();

			string sMessage = "";
			// Runs before the transaction starts, so a failing sum throws InformationalException
			// with nothing written.
			if (!ValidateDistributionsSumTo100Percent(ref sMessage))
			{
				throw new InformationalException(sMessage);
			}

			try
			{
				stmtASQL.Reset("SCContractBaseDistCodes");
				stmtASQL.addString("BaseDistributionCode",  BaseDistributionCode);
				stmtASQL.addString("Description",  Description);
				stmtASQL.addBool("Active",  Active);
				stmtASQL.addBool("Accrual",  this.AllowAccruals);
                stmtASQL.addInt("BaseDistCodeTypeID", (int)this.BaseDistCodeTypeID);
				stmtASQL.addString("UpdatorID", Common.AppUserName);
				stmtASQL.addPreparedString("LastUpdate","GETDATE()");

				Connection.BeginTrans("CoSCContractBaseDistCodeSaveBaseDistCode", ref bMyTrans);

				// Basic.IDNull means the code was never saved. The insert branch keeps the ID that
				// ExecuteStatement returns, so the detail rows below can reference it.
				if (BaseDistributionCodeID != Basic.IDNull)
				{	// ...Update...
					stmtASQL.Where.Append("BaseDistributionCodeID = [@BaseDistributionCodeID]");
					stmtASQL.Where.addInt("@BaseDistributionCodeID", BaseDistributionCodeID);
					Connection.ExecuteStatement(stmtASQL, SQLStatement.StatementType.Update, false);
				}
				else
				{	// ...Insert...
					stmtASQL.addString("CreatorID", Common.AppUserName);
					stmtASQL.addPreparedString("CreateDate","GETDATE()");
					BaseDistributionCodeID = Connection.ExecuteStatement(stmtASQL, SQLStatement.StatementType.Insert, true);
				}

				// delete old copies
				stmtASQL.Reset("SCContractBaseDistCodeDetails");
				// Every stored line of the code is deleted and then rewritten from BaseDists, so
				// lines removed from the collection disappear from the table.
				stmtASQL.Where.Append("BaseDistributionCodeID = [@BaseDistributionCodeID]");
				stmtASQL.Where.addInt("@BaseDistributionCodeID", this.BaseDistributionCodeID);
				Connection.ExecuteStatement(stmtASQL, SQLStatement.StatementType.Delete);

				// add in new copies
				for(int i=0; i < BaseDists.Count; i++)
				{
					stmtASQL.Reset("SCContractBaseDistCodeDetails");
					stmtASQL.addInt("BaseDistributionCodeID", this.BaseDistributionCodeID);
					// Detail IDs are renumbered 1 to n in collection order on every save.
					stmtASQL.addInt("BaseDistributionCodeDetailID", (i + 1));
					stmtASQL.addString("Description", BaseDists[i].Description);

					stmtASQL.addInt("BillingGLID", BaseDists[i].BillingGLID);
					stmtASQL.addZNInt("BillingDeptID", BaseDists[i].BillingDeptID);
					stmtASQL.addZNInt("BillingDiscGLID", BaseDists[i].BillingDiscGLID);

					// When accruals are not allowed, 0 is written for each accrual field, whatever
					// the line holds.
					stmtASQL.addZNInt("AccrualGLID", (this.AllowAccruals ? BaseDists[i].AccrualGLID : 0));
					stmtASQL.addZNInt("AccrualDeptID", (this.AllowAccruals ? BaseDists[i].AccrualDeptID : 0));
					stmtASQL.addZNInt("AccrualDiscGLID", (this.AllowAccruals ? BaseDists[i].AccrualDiscGLID : 0));
					stmtASQL.addDouble("Distribution", BaseDists[i].Distribution);
					stmtASQL.addInt("TaxFlagID", BaseDists[i].TaxFlagID);
					stmtASQL.addInt("TaxFlag", BaseDists[i].TaxFlag);
					stmtASQL.addString("CreatorID", Common.AppUserName);
					stmtASQL.addString("UpdatorID", Common.AppUserName);
					stmtASQL.addPreparedString("CreateDate","GETDATE()");
					stmtASQL.addPreparedString("LastUpdate","GETDATE()");

					stmtASQL.addInt("BaseDistCodeDetailTypeID",
						(int)BaseDists[i].BaseDistCodeDetailTypeID);

					Connection.ExecuteStatement(stmtASQL, SQLStatement.StatementType.Insert, false);
				}

				stmtASQL = null;

				// CommitTrans takes bMyTrans by reference. The finally block rolls back only while
				// it is still set, so a failure before this point undoes the header and detail
				// writes together.
				Connection.CommitTrans("CoSCContractBaseDistCodeSaveBaseDistCode", ref bMyTrans);		
			}
			finally
			{
				if (bMyTrans) Connection.RollbackTrans("CoSCContractBaseDistCodeSaveBaseDistCode", bMyTrans);
			}

			return BaseDistributionCodeID;
		}

		/// <summary>
		/// The parameter hides the field of the same name, so any ID can be deleted and this
		/// instance's fields stay unchanged. IDs of 0 or less return before a transaction starts.
		/// Details are deleted before the header.
		/// </summary>
		public void Delete(Int32 BaseDistributionCodeID)
		{
			bool bMyTrans = false;

			SQLStatement stmtSQL = null;

			try
			{
				if (BaseDistributionCodeID <= 0)
					return;

				stmtSQL = new SQLStatement();

				Connection.BeginTrans("SC_DeleteBaseDistCode", ref bMyTrans);

				// Delete the detail line(s)
				stmtSQL.Reset("SCContractBaseDistCodeDetails");
				stmtSQL.Where.Append("BaseDistributionCodeID = [@BaseDistributionCodeID]");
				stmtSQL.Where.addInt("@BaseDistributionCodeID",BaseDistributionCodeID);
				Connection.ExecuteStatement(stmtSQL, SQLStatement.StatementType.Delete, false);

				// Delete the master line
				stmtSQL.Reset("SCContractBaseDistCodes");
				stmtSQL.Where.Append("BaseDistributionCodeID = [@BaseDistributionCodeID]");
				stmtSQL.Where.addInt("@BaseDistributionCodeID",BaseDistributionCodeID);
				Connection.ExecuteStatement(stmtSQL, SQLStatement.StatementType.Delete, false);

				stmtSQL = null;

				Connection.CommitTrans("SC_DeleteBaseDistCode", ref bMyTrans);		
			}
			finally
			{
				if (bMyTrans) Connection.RollbackTrans("SC_DeleteBaseDistCode", bMyTrans);
			}
		}

		/// <summary>
		/// Calls SC_ContractBaseDistCode_Merge with the two IDs, the verify flag and the user name.
		/// The procedure's rows are returned open in oResultSet, so the caller must close them.
		/// nErrSeverity goes in and comes back updated.
		/// </summary>
		public bool Merge(int lMergeID, int lMergeIntoID, bool bVerifyMode,
			ref DG.DB.Results oResultSet, ref int nErrSeverity)
		{
			bool bWasSuccessful = false;
			bool bMyTrans = false;

			DG.DB.Command oCmd = null;

			try
			{
				bWasSuccessful = false;

				DG.DB.Connection.BeginTrans("CoSCContractBaseDistCode.Merge", ref bMyTrans);
				oCmd = new DG.DB.Command();
				oCmd.SetProcedure("SC_ContractBaseDistCode_Merge", 5);
				oCmd.AddID("@vi_MergeID", lMergeID);
				oCmd.AddID("@vi_MergeIntoID", lMergeIntoID);
				oCmd.AddBool("@vb_VerifyMode", bVerifyMode);
				oCmd.AddString("@vs_User", DG.Environment.Common.AppUserName, 10);
				oCmd.AddInt("@ri_Msg_Severity", nErrSeverity, DG.DB.Command.ParameterDirection.InputOutput);

				DG.DB.Connection.ExecuteCommandWithRs(oCmd, out oResultSet);
				nErrSeverity = oCmd.NZParameterInt("@ri_Msg_Severity");
                // In verify mode, success means the procedure returned no rows.
                if (bVerifyMode)
                {
                    bWasSuccessful = (! oResultSet.HasMoreRecords())
                             ?  true
                             :  false
                             ;
                }
                else
                {
                    // Otherwise, success means no rows came back, or the returned severity is
                    // anything other than 1.
                    bWasSuccessful = (! oResultSet.HasMoreRecords()) || (nErrSeverity != 1)
                             ?  true 
                             :  false
                             ;
                }

				oCmd = null;
				// The transaction is committed in both modes once the procedure has run.
				DG.DB.Connection.CommitTrans("CoSCContractBaseDistCode.Merge", ref bMyTrans);
			}
			finally
			{
				if (bMyTrans) DG.DB.Connection.RollbackTrans("CoSCContractBaseDistCode.Merge", bMyTrans);
			}

			return bWasSuccessful;
		}

		
		/// <summary>
		/// Looks up a code's ID by its code text and type number. Both must match, so the same code
		/// text can exist once per type. Returns Basic.IDNull if none is found.
		/// </summary>
		public static int GetIDForNumber(string sDistCode, int iDistCodeType)
		{
			Results objResultSet = null;
			try
			{
				SQLString sql =	new SQLString();
				sql.Append(
					" SELECT BaseDistributionCodeID " + 
					" FROM SCContractBaseDistCodes " +
					" WHERE BaseDistributionCode = [@BaseDistributionCode] " +
					" AND BaseDistCodeTypeID = [@BaseDistCodeTypeID] ");
				sql.addString("@BaseDistributionCode", sDistCode);
				sql.addInt("@BaseDistCodeTypeID", iDistCodeType);
			
				if (Connection.ExecuteSQLStringWithRs(sql, out objResultSet))
				{
					return objResultSet.FieldValueID("BaseDistributionCodeID");
				}

				
				return Basic.IDNull;
			}
			finally
			{
				// Runs after either return, so the result set is closed on found, not found and
				// error alike.
				Connection.CloseResults(objResultSet);
			}
		}
		#endregion		
	}

	/// --------------------------------------------------------------------------------
	/// <summary>
	/// CoSCContractBaseDistCodes Class
	/// </summary>
	/// --------------------------------------------------------------------------------
	class CoSCContractBaseDistCodes
	{
		/// <summary>
		/// Internal collection of whole codes, created on first read the same way as
		/// CoSCContractBaseDists.
		/// </summary>
		private CoCollection<CoSCContractBaseDistCode> _m_col = null;
		
		private CoCollection<CoSCContractBaseDistCode> _col
		{
			get
			{
				if(_m_col == null)
				{
					_m_col = new CoCollection<CoSCContractBaseDistCode>();
				}
				return _m_col;
			}
			set { _m_col = value; }
		}
		
		public int Count { get { return _col.Count; } }

		public CoSCContractBaseDistCode this[int i] { get { return _col[i]; } }

		/// <summary>
		/// Returns the count after adding, so the first Add on an empty collection returns 1.
		/// </summary>
		public int Add(CoSCContractBaseDistCode detail)
		{
			_col.Add(detail);
			return _col.Count;
		}
		public void Remove(string k)
		{
			_col.Remove(k);
		}

		public void Remove(int i)
		{
			_col.Remove(i);
		}

		public void Clear()
		{
			_col.Clear();
		}
	}
}
