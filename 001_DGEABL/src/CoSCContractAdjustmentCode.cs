/*
 * Holds one row of SCContractAdjustmentCodes, with separate GL, department, tax and fee settings
 * for base billing and for overage billing. Load fills the properties from the row with the given
 * ID. Save inserts the row or updates it inside a transaction and returns the ID. The two Calc
 * methods turn a billed amount into an adjustment: a flat rate plus a percentage of the amount,
 * raised to the minimum fee when it falls below it.
 */
using System;
using System.Data;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Microsoft.VisualBasic.CompilerServices;
using Utils = DG.DB.Utils.Basic;
using DGConsts = DG.Utils.Consts;
using EnvCommon = DG.Environment.Common;
using Conn = DG.DB.Connection;
using Microsoft.VisualBasic;
using Core = DG.DB.Utils.Core;
using DG.Utils;
using static DG.Utils.Consts;

namespace DG.EA.BL
{
	/// <summary>
	/// Registers the class for COM under this ProgId.
	/// </summary>
	[ProgId("CoSCContractAdjustmentCode_NET.CoSCContractAdjustmentCode")]
	public class CoSCContractAdjustmentCode
	{
		private const string ME_NAME = "CoSCContractAdjustmentCode";

		public int ContractAdjCodeID { get; set; }

		public string ContractAdjCode { get; set; } = string.Empty;

		public string Description { get; set; } = string.Empty;

		public int BaseGLID { get; set; }

		public int BaseDeptID { get; set; }

		/// <summary>
		/// New codes start with tax flag ID 1 for base billing, and the same default applies to
		/// overage.
		/// </summary>
		public int BaseTaxFlagID { get; set; } = 1;

		public int BaseTaxFlag { get; set; }

		public int OverageGLID { get; set; }

		public int OverageDeptID { get; set; }

		public int OverageTaxFlagID { get; set; } = 1;

		public int OverageTaxFlag { get; set; }

		public DG.DB.currency BaseRate { get; set; } = (DG.DB.currency)0;

		public double BasePercent { get; set; }

		public DG.DB.currency BaseMinimumFee { get; set; } = (DG.DB.currency)0;

		public DG.DB.currency BaseMaximumFee { get; set; } = (DG.DB.currency)0;

		public DG.DB.currency OverageRate { get; set; } = (DG.DB.currency)0;

		public double OveragePercent { get; set; }

		public DG.DB.currency OverageMinimumFee { get; set; } = (DG.DB.currency)0;

		public DG.DB.currency OverageMaximumFee { get; set; } = (DG.DB.currency)0;

		public bool Active { get; set; } = true;

		/// <summary>
		/// Returns false when the query finds no row, and then every property keeps the value it
		/// already had.
		/// </summary>
		public bool Load(int lContractAdjCodeID)
		{
			// 1. Determine Success = True/False
			// 2. Load attributes of this class from table.
			// 3. Return Success

			bool bSuccess = false;
			string sSQL = string.Empty;
			DG.DB.Results oResults = null;

			sSQL = "SELECT * FROM SCContractAdjustmentCodes WHERE ContractAdjCodeID = " + lContractAdjCodeID.ToString();

			if (Conn.GetResults(sSQL, out oResults) == false)
			{
				// bSuccess set to false if no reseults
				bSuccess = false;
			}
			else
			{
				// If there is results, bSuccess become true
				bSuccess = true;

				// LOAD any attributes/properties from database
				ContractAdjCodeID = oResults.FieldValueInt("ContractAdjCodeID");
				ContractAdjCode = oResults.FieldValueString("ContractAdjCode");
				Description = oResults.FieldValueString("Description");

				BaseGLID = oResults.FieldValueInt("BaseGLID");
				// The department IDs are read with NZFieldValueInt, which pairs with the addZNInt
				// calls that write them in Save.
				BaseDeptID = oResults.NZFieldValueInt("BaseDeptID");
				BaseTaxFlagID = oResults.FieldValueInt("BaseTaxFlagID");
				BaseTaxFlag = oResults.FieldValueInt("BaseTaxFlag");

				OverageGLID = oResults.FieldValueInt("OverageGLID");
				OverageDeptID = oResults.NZFieldValueInt("OverageDeptID");
				OverageTaxFlagID = oResults.FieldValueInt("OverageTaxFlagID");
				OverageTaxFlag = oResults.FieldValueInt("OverageTaxFlag");

				BaseRate = oResults.FieldValueCurrency("BaseRate");
				BasePercent = oResults.FieldValueDouble("BasePercent");
				BaseMinimumFee = oResults.FieldValueCurrency("BaseMinimumFee");
				BaseMaximumFee = oResults.FieldValueCurrency("BaseMaximumFee");

				OverageRate = oResults.FieldValueCurrency("OverageRate");
				OveragePercent = oResults.FieldValueDouble("OveragePercent");
				OverageMinimumFee = oResults.FieldValueCurrency("OverageMinimumFee");
				OverageMaximumFee = oResults.FieldValueCurrency("OverageMaximumFee");

				Active = oResults.FieldValueBool("Active");
			}

			// Results are closed on both the found path and the not-found path.
			Conn.CloseResults(oResults);

			return bSuccess;
		}

		/// <summary>
		/// Decides between insert and update by whether ContractAdjCodeID is positive, and returns
		/// the ID of the saved row.
		/// </summary>
		public int Save()
		{
			int lReturn = 0;
			bool bTransactionOurs = false;
			DG.DB.SQLStatement sql = null;

			try
			{
				sql = new DG.DB.SQLStatement();
				bool bUpdate = false;
				string lCounter = string.Empty;

				sql.Reset("SCContractAdjustmentCodes");

				// Set TRUE if data we are saving is just update
				bUpdate = ContractAdjCodeID > 0;

				// Determines which  we are saving
				sql.addString("ContractAdjCode", ContractAdjCode);
				sql.addString("Description", Description);

				sql.addInt("BaseGLID", BaseGLID);
				sql.addZNInt("BaseDeptID", BaseDeptID);
				sql.addInt("BaseTaxFlagID", BaseTaxFlagID);
				sql.addInt("BaseTaxFlag", BaseTaxFlag);

				sql.addInt("OverageGLID", OverageGLID);
				sql.addZNInt("OverageDeptID", OverageDeptID);
				sql.addInt("OverageTaxFlagID", OverageTaxFlagID);
				sql.addInt("OverageTaxFlag", OverageTaxFlag);

				sql.addCurrency("BaseRate", BaseRate);
				sql.addDouble("BasePercent", BasePercent);
				sql.addCurrency("BaseMinimumFee", BaseMinimumFee);
				sql.addCurrency("BaseMaximumFee", BaseMaximumFee);

				sql.addCurrency("OverageRate", OverageRate);
				sql.addDouble("OveragePercent", OveragePercent);
				sql.addCurrency("OverageMinimumFee", OverageMinimumFee);
				sql.addCurrency("OverageMaximumFee", OverageMaximumFee);

				sql.addBool("Active", Active);

				sql.addString("UpdatorID", EnvCommon.AppUserName);

				// ------- begin transaction -------
				Conn.BeginTrans("SCContractAdjustmentCode", ref bTransactionOurs);

				if (bUpdate == false)
				{
					// INSERT add create date/user
					sql.addString("CreatorID", EnvCommon.AppUserName);
					// On insert the new ID comes back from ExecuteStatement and is stored on the
					// object before the commit.
					ContractAdjCodeID = Conn.ExecuteStatement(sql, DG.DB.SQLStatement.StatementType.stInsert);
				}
				else
				{
					// UPDATE add last update
					sql.addPreparedString("LastUpdate", "GETDATE()");

					// WHERE restriction
					sql.Where.Append("ContractAdjCodeID = [@ContractAdjCodeID]");
					// Only an update sets LastUpdate, and only an insert adds CreatorID.
					sql.Where.addInt("@ContractAdjCodeID", ContractAdjCodeID);

					Conn.ExecuteStatement(sql, DG.DB.SQLStatement.StatementType.stUpdate);
				}

				DG.DB.Connection.CommitTrans("SCContractAdjustmentCode", ref bTransactionOurs);

				lReturn = ContractAdjCodeID;

				sql = null;
			}
			finally
			{
				// The flag is passed by ref to BeginTrans and CommitTrans. If an exception skips
				// the commit, the flag is still set here and the transaction is rolled back.
				if (bTransactionOurs)
				{
					DG.DB.Connection.RollbackTrans("SCContractAdjustmentCode", bTransactionOurs);
				}
			}

			return lReturn;
		}

		/// <summary>
		/// Deletes the row with the given ID directly, with no transaction, and returns false on
		/// every path.
		/// </summary>
		public bool Delete(int lContractAdjCodeID)
		{
			string sSQL = string.Empty;

			sSQL = "DELETE FROM SCContractAdjustmentCodes WHERE ContractAdjCodeID = " + lContractAdjCodeID.ToString();

			DG.DB.Connection.Execute(sSQL);

			return false;
		}

		/// <summary>
		/// Example: BaseRate 5, BasePercent 0.1 and BaseAmount 200 give 5 + 20 = 25. With a
		/// BaseMinimumFee of 30 the result becomes 30.
		/// </summary>
		public DG.DB.currency CalcBaseAdjustment(DG.DB.currency BaseAmount)
		{
			DG.DB.currency lReturn = (DG.DB.currency)0;

			lReturn = BaseRate;
			lReturn += (DG.DB.currency)((double)BaseAmount * BasePercent);

			// The floor is applied through double arithmetic, and the value is then cast back to
			// currency.
			lReturn = (DG.DB.currency)System.Math.Max((double)lReturn, (double)BaseMinimumFee);

			return lReturn;
		}

		/// <summary>
		/// Follows the same rule as CalcBaseAdjustment, using the overage rate, percent and minimum
		/// fee.
		/// </summary>
		public DG.DB.currency CalcOverageAdjustment(DG.DB.currency OverageAmount)
		{
			DG.DB.currency lReturn = (DG.DB.currency)0;

			lReturn = OverageRate;
			lReturn += (DG.DB.currency)((double)OverageAmount * OveragePercent);

			lReturn = (DG.DB.currency)System.Math.Max((double)lReturn, (double)OverageMinimumFee);

			return lReturn;
		}

	}

}
