/*
 * Holds one row of SCContractCodes, which carries a contract code's status, billing cycle,
 * pre-bill and distribution settings. Load reads the row joined to its base distribution code, and
 * it is from that join that Accrual is taken. Save inserts the row with a counter-assigned ID or
 * updates it, inside a transaction. BaseDistCode and BillingDiscountType are each computed on
 * first read and then cached on the instance.
 */
using System;
using System.Data;
using System.Runtime.InteropServices;
using Utils = DG.DB.Utils.Basic;
using DGConsts = DG.Utils.Consts;
using EnvCommon = DG.Environment.Common;
using Conn = DG.DB.Connection;
using Microsoft.VisualBasic;

namespace DG.EA.BL
{

	[ProgId("CoSCContractCode_NET.CoSCContractCode")]
	public class CoSCContractCode
	{
		private const string ME_NAME = "CoSCContractCode";
		/// <summary>
		/// Cached on the first read of BaseDistCode and never reloaded afterwards.
		/// </summary>
		private DG.EA.BL.CoSCContractBaseDistribution _BaseDistCode;
		private bool _BillingDiscountType_bQueried;
		/// <summary>
		/// Holds MAX(ContractID) from the discount-mode query, and _BillingDiscountType_bQueried
		/// marks that the query has run.
		/// </summary>
		private int _BillingDiscountType_lID;

		// Declare Class Constructor/Destructor
		// Attributes


		public int ContractCodeID { get; set; }
		public string ContractCode { get; set; } = string.Empty;
		public string Description { get; set; } = string.Empty;
		public bool Renewable { get; set; } = true;
		public bool Active { get; set; }
		public int BaseDistributionCodeID { get; set; }
		public bool BSABillForServices { get; set; }
		public int NewContractStatusID { get; set; }
		public int RenewalContractStatusID { get; set; }
		public int BillCodeID { get; set; }
		public int ReportDefinitionGroupID { get; set; }
		public int AdjCodeID { get; set; }
		public int BaseBillingCycleID { get; set; }
		public int RenewalCycleID { get; set; }
		public bool BaseArrears { get; set; }
		public int BasePreBillNoDays { get; set; }
		public int BasePreBillNoMonths { get; set; }
		public bool Accrual { get; set; }

		// Declare Properties
		public DG.EA.BL.CoSCContractBaseDistribution BaseDistCode
		{
			get
			{
				if (_BaseDistCode == null)
				{
					_BaseDistCode = new DG.EA.BL.CoSCContractBaseDistribution();
					// Uses the BaseDistributionCodeID that is set at first access, so changing
					// that ID later has no effect on the cached object.
					_BaseDistCode.Load(false, BaseDistributionCodeID);
				}

				return _BaseDistCode;
			}
		}

		public bool BillingDiscountType
		{
			get
			{
				// The query runs only for a positive ContractCodeID. With an ID of 0 the property
				// returns false and does not mark the query as run.
				if (!_BillingDiscountType_bQueried && ContractCodeID > 0)
				{
					// Returns true when any contract using this code has BSABillingDiscountMode 1,
					// because ISNULL turns "no such contract" into 0.
					_BillingDiscountType_lID = Conn.GetSingleDBValueInt("ISNULL(MAX(ContractID),0)", "SCContracts"
						, "BSABillingDiscountMode =1 AND ContractCodeID = " + ContractCodeID.ToString());

					_BillingDiscountType_bQueried = true;
				}

				return (_BillingDiscountType_lID > 0);
			}
		}

		// Declare Methods
		public void Load(int lContractCodeID, bool bPartialLoad)
		{
			string sSQL = string.Empty;
			DG.DB.Results oResults = null;

			// The ID is set before the query, so a code that is not found keeps the requested ID
			// with default fields.
			ContractCodeID = lContractCodeID;

			// The INNER JOIN means that a code whose BaseDistributionCodeID has no matching row in
			// SCContractBaseDistCodes loads no fields.
			sSQL = "SELECT cc.*, bd.Accrual FROM SCContractCodes cc "
				+ "INNER JOIN SCContractBaseDistCodes bd ON bd.BaseDistributionCodeID = cc.BaseDistributionCodeID"
				+ " WHERE cc.ContractCodeID = " + ContractCodeID.ToString() + ";";

			Conn.GetResults(sSQL, out oResults);

			if (oResults.HasMoreRecords())
			{
				ContractCode = oResults.FieldValueString("ContractCode");
				Description = oResults.FieldValueString("Description");
				Active = oResults.FieldValueBool("Active");

				BSABillForServices = oResults.NZFieldValueBool("BSABillForServices");
				NewContractStatusID = oResults.NZFieldValueInt("NewContractStatusID");
				RenewalContractStatusID = oResults.NZFieldValueInt("RenewalContractStatusID");
				BillCodeID = oResults.NZFieldValueInt("BillCodeID");
				ReportDefinitionGroupID = oResults.NZFieldValueInt("ReportDefinitionGroupID");
				AdjCodeID = oResults.NZFieldValueInt("AdjCodeID");
				BaseBillingCycleID = oResults.NZFieldValueInt("BaseBillingCycleID");
				Renewable = oResults.FieldValueBool("Renewable");
				RenewalCycleID = oResults.NZFieldValueInt("RenewalCycleID");
				BaseArrears = oResults.NZFieldValueBool("BaseArrears");
				BasePreBillNoDays = oResults.NZFieldValueInt("BasePreBillNoDays");
				BasePreBillNoMonths = oResults.NZFieldValueInt("BasePreBillNoMonths");
				BaseDistributionCodeID = oResults.NZFieldValueInt("BaseDistributionCodeID");
				// Accrual comes from the joined distribution code row.
				Accrual = oResults.FieldValueBool("Accrual");
			}

			Conn.CloseResults(oResults);
		}

		public void Load(int lContractCodeID)
		{
			Load(lContractCodeID, false);
		}

		/// <summary>
		/// Updates the row when ContractCodeID is positive, and otherwise inserts it under a new
		/// counter value. It returns the saved ID.
		/// </summary>
		public int Save()
		{
			int lReturn = 0;
			bool bTransactionOurs = false;
			DG.DB.SQLStatement sql = new DG.DB.SQLStatement();
			int lCounter = 0;
			double dData = 0;

			try
			{
				// Prepare for save, get out the object, initialize some values
				sql.Reset("SCContractCodes");

				// get the counter used for inserting new codes
				if (ContractCodeID <= 0)
				{
					// The counter is fetched before the transaction begins, and only for new
					// codes.
					lCounter = DG.DB.Utils.Core.GetCounter("SCContractCodes", "ContractCodeID");
				}

				// WHERE clause is used for updates
				sql.Where.Append("ContractCodeID = [@ContractCodeID]");
				sql.Where.addInt("@ContractCodeID", ContractCodeID);

				// Fields that are used by both update and updates
				// ------- begin transaction -------
				Conn.BeginTrans("CoSCContractCodeSaveContractCode", ref bTransactionOurs);

				sql.addString("ContractCode", ContractCode);
				sql.addString("Description", Description);
				sql.addBool("Active", Active);
				sql.addBool("BSABillForServices", BSABillForServices);
				sql.addZNInt("NewContractStatusID", NewContractStatusID);
				sql.addZNInt("RenewalContractStatusID", RenewalContractStatusID);

				sql.addZNInt("BillCodeID", BillCodeID);
				sql.addZNInt("ReportDefinitionGroupID", ReportDefinitionGroupID);
				sql.addZNInt("AdjCodeID", AdjCodeID);
				sql.addZNInt("BaseBillingCycleID", BaseBillingCycleID);
				sql.addBool("Renewable", Renewable);
				sql.addZNInt("RenewalCycleID", RenewalCycleID);
				sql.addBool("BaseArrears", BaseArrears);

				// These two counts are written with addInt, unlike the ID columns, which go
				// through addZNInt.
				sql.addInt("BasePreBillNoDays", BasePreBillNoDays);
				sql.addInt("BasePreBillNoMonths", BasePreBillNoMonths);
				sql.addZNInt("BaseDistributionCodeID", BaseDistributionCodeID);
				// Save writes Accrual into SCContractCodes, whereas Load reads it from
				// SCContractBaseDistCodes.
				sql.addBool("Accrual", Accrual);

				sql.addString("UpdatorID", EnvCommon.AppUserName);
				sql.addPreparedString("LastUpdate", "GETDATE()");

				if (ContractCodeID > 0)
				{
					// UPDATE add last update
					Conn.ExecuteStatement(sql, DG.DB.SQLStatement.StatementType.stUpdate);
				}
				else
				{
					// INSERT add create date/user
					sql.addInt("ContractCodeID", lCounter);

					sql.addString("CreatorID", EnvCommon.AppUserName);
					sql.addPreparedString("CreateDate", "GETDATE()");

					Conn.ExecuteStatement(sql, DG.DB.SQLStatement.StatementType.stInsert);
					// The object takes the counter value as its ID only after the insert statement
					// has run.
					ContractCodeID = lCounter;
				}

				sql = null;

				lReturn = ContractCodeID;
				Conn.CommitTrans("CoSCContractCodeSaveContractCode", ref bTransactionOurs);
			}
			finally
			{
				if (bTransactionOurs)
				{
					Conn.RollbackTrans("CoSCContractCodeSaveContractCode", bTransactionOurs);
				}
			}

			return lReturn;
		}

		public void Delete(int lContractCodeID)
		{
			bool bTransactionOurs = false;
			DG.DB.SQLStatement sql = null;

			try
			{
				// An ID of 0 or less returns before any transaction is opened.
				if (lContractCodeID <= 0)
				{
					return;
				}
				sql = new DG.DB.SQLStatement();

				// ------- begin transaction -------
				Conn.BeginTrans("SC_DeleteContractCode", ref bTransactionOurs);

				// Clear existing details
				sql.Reset("SCContractCodes");

				sql.Where.Append("ContractCodeID = [@ContractCodeID]");
				sql.Where.addInt("@ContractCodeID", lContractCodeID);

				// Reset sets the table, and the WHERE clause limits the delete to the single code.
				Conn.ExecuteStatement(sql, DG.DB.SQLStatement.StatementType.stDelete);
				sql = null;

				// ------- commit/rollback transaction -------
				Conn.CommitTrans("SC_DeleteContractCode", ref bTransactionOurs);
			}
			finally
			{
				if (bTransactionOurs)
				{
					Conn.RollbackTrans("SC_DeleteContractCode", bTransactionOurs);
				}
			}
		}

		~CoSCContractCode()
		{
		}
	}
}
