/*
 * Loads, edits and saves a billing labor code row together with its per-activity override rates.
 * Load fills the properties from SCBillingLaborCodes and then rebuilds OverrideCodes from the
 * override table joined to activity codes. Save writes the main row inside a transaction, then
 * replaces the override rows with the current list. The aggregate-labor settings pass through a
 * registry flag when read, so with the flag off AggregateLabor reads false and GroupLaborBy reads
 * None whatever is stored, and Save writes those gated values back.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;

using DG.DB;
using DG.DB.Utils;

namespace DG.EA.BL
{
	/// <summary>
	/// Labor codes used by Billing
	/// </summary>
	[ProgId("CoSCBillingLaborCode_NET.CoSCBillingLaborCode")]
	public class CoSCBillingLaborCode
	{
		// ---------------------------------------------------------------------------------
		// Constants
		// ---------------------------------------------------------------------------------
		private const string ME_NAME = "CoSCBillingLaborCode";

		/// <summary>
		/// Save stores the integer value and Load casts it back, so the numbers must not change.
		/// </summary>
		public enum IncrementalBillingOptions
		{
			BillActual = 0,
			BillCombinedIncrements = 1,
			BillSeparateIncrements = 2
		}

		/// <summary>
		/// Stored as its integer in GroupLaborBy and cast back on load, so the numbers must stay
		/// fixed.
		/// </summary>
		public enum GroupLabor
		{
			None = 0,
			ActivityCode = 1,
			Rate = 2
		}
		/// <summary>
		/// Used for both LaborRoundingOption and OvertimeRoundingOption and stored by integer
		/// value.
		/// </summary>
		public enum IncrementalRoundingOption
		{
			Nearest = 0,
			NextHighest = 1,
			NextLowest = 2
		}
		// ---------------------------------------------------------------------------------
		// SCBillingLaborCodes
		// ---------------------------------------------------------------------------------
		private bool _bAggregateLabor = false;
		private GroupLabor _enmGroupLaborBy = GroupLabor.None;

		public int BillingLaborCodeID { get; set; }
		public string BillingLaborCode { get; set; } = string.Empty;
		public string Description { get; set; } = string.Empty;
		public currency LaborRate { get; set; } = 0;
		public currency OvertimeRate { get; set; } = 0;
		/// <summary>
		/// Defaults to 60 for a new code; Load replaces it with the stored value.
		/// </summary>
		public double MinimumPeriod { get; set; } = 60;
		public bool CombineHoursForBilling { get; set; } = true;
		public IncrementalBillingOptions IncrementalBillingOption { get; set; }
		public double LaborIncrementPeriod { get; set; }
		public IncrementalRoundingOption LaborRoundingOption { get; set; }
		public double OvertimeIncrementPeriod { get; set; }
		public IncrementalRoundingOption OvertimeRoundingOption { get; set; }
		public bool AggregateLabor { 
			// True only when both the registry setting and the assigned flag are true.
			get => Core.GetRegValueEZBool(Core.REG_SUBKEY_ENUM.REG_SUBKEY_EA, "EnableAggregateLaborRecords") && _bAggregateLabor; 
			set => _bAggregateLabor = value; }
		public GroupLabor GroupLaborBy { 
			// Returns None while the registry setting is off, whatever value was assigned.
			get => Core.GetRegValueEZBool(Core.REG_SUBKEY_ENUM.REG_SUBKEY_EA, "EnableAggregateLaborRecords") ? _enmGroupLaborBy : GroupLabor.None; 
			set => _enmGroupLaborBy = value; }
		public bool Active { get; set; } = true;
		/// <summary>
		/// Load clears and refills this list; Save replaces the database override rows with exactly
		/// its contents.
		/// </summary>
		public List<CoSCBillCodeActivity> OverrideCodes = new List<CoSCBillCodeActivity>();

		public CoSCBillingLaborCode()
		{
		} // Constructor void

		public void Load(int lBillingLaborCodeID)
		{
			Results oResults = null;
			SQLString oSQL = null;

			// Cleared before the ID check, so an ID of zero or below empties the overrides but
			// leaves every other property as it was.
			OverrideCodes.Clear();

			if (lBillingLaborCodeID > 0) {
				oSQL = new SQLString();
				oSQL.Reset();
				oSQL.Append("SELECT " +
					"b.BillingLaborCode, b.Description, b.LaborRate, b.OvertimeRate, " +
					"b.MinimumPeriod, b.CombineHoursForBilling, b.Active, " +
					"b.IncrementalBillingOption, b.LaborIncrementPeriod, b.LaborRoundingOption, " +
					"b.OvertimeIncrementPeriod, b.OvertimeRoundingOption, b.CombineIncrementalHours, " +
					"b.AggregateLabor, b.GroupLaborBy " +
					"FROM SCBillingLaborCodes b " +
					"WHERE BillingLaborCodeID = [@BillingLaborCodeID]");
				oSQL.addInt("@BillingLaborCodeID", lBillingLaborCodeID);

				// If the header query fails, no property or override is filled and
				// BillingLaborCodeID keeps its earlier value.
				if (Connection.ExecuteSQLStringWithRs(oSQL, out oResults)) {
					this.BillingLaborCodeID = lBillingLaborCodeID;
					this.BillingLaborCode = oResults.FieldValueString("BillingLaborCode");
					this.Description = oResults.FieldValueString("Description");
					this.LaborRate = oResults.FieldValueCurrency("LaborRate");
					this.OvertimeRate = oResults.FieldValueCurrency("OvertimeRate");
					this.MinimumPeriod = oResults.FieldValueDouble("MinimumPeriod");
					this.CombineHoursForBilling = oResults.FieldValueBool("CombineHoursForBilling");

					// The stored integers are cast straight to the enums; a C# enum cast does not
					// check range, so an undefined code is kept as is.
					this.IncrementalBillingOption = (IncrementalBillingOptions)oResults.FieldValueInt("IncrementalBillingOption");
					this.LaborIncrementPeriod = oResults.NZFieldValueDouble("LaborIncrementPeriod");
					this.LaborRoundingOption = (IncrementalRoundingOption)oResults.NZFieldValueInt("LaborRoundingOption");
					this.OvertimeIncrementPeriod = oResults.NZFieldValueDouble("OvertimeIncrementPeriod");
					this.OvertimeRoundingOption = (IncrementalRoundingOption)oResults.NZFieldValueInt("OvertimeRoundingOption");
					// These setters store the raw values; the registry gate applies only when the
					// properties are read.
					this.AggregateLabor = oResults.FieldValueBool("AggregateLabor");
					this.GroupLaborBy = (GroupLabor)oResults.FieldValueInt("GroupLaborBy");
					this.Active = oResults.FieldValueBool("Active");

					// The header result set is closed before oResults is reused for the override
					// query.
					Connection.CloseResults(oResults);

					// Retrieve Override Codes
					oSQL.Reset();
					oSQL.Append("SELECT \t " +
									"bc.BillingLaborCodeID, " +
									" bc.ActivityCodeID, " +
									" ac.ActivityCode, " +
									"ac.Description, " +
									"bc.LaborRate, " +
									" bc.OvertimeRate " +
								"FROM SCBillingLaborCodeOverrides bc " +
								"INNER JOIN PRActivityCodes ac ON ac.ActivityCodeID = bc.ActivityCodeID " +
								"WHERE bc.BillingLaborCodeID = [@BillingLaborCodeID] ");
					// Reset cleared the earlier parameter along with the text, so the ID is added
					// again for the second query.
					oSQL.addInt("@BillingLaborCodeID", lBillingLaborCodeID);

					if (Connection.ExecuteSQLStringWithRs(oSQL, out oResults)) {
						while (oResults.HasMoreRecords()) {
							var oCode = new CoSCBillCodeActivity();

							oCode.ActivityCodeID = oResults.FieldValueInt("ActivityCodeID");
							oCode.ActivityCode = oResults.FieldValueString("ActivityCode");
							oCode.Description = oResults.FieldValueString("Description");
							// Rates are read as doubles and cast to currency.
							oCode.LaborRate = (currency)oResults.FieldValueDouble("LaborRate");
							oCode.OvertimeRate = (currency)oResults.FieldValueDouble("OvertimeRate");

							this.OverrideCodes.Add(oCode);

							oResults.MoveNext();
						}
					}
				}
				// Runs on both paths, closing the override results or, when the header query
				// failed, the header results.
				Connection.CloseResults(oResults);
				oSQL = null;
			}
		}

		/// <summary>
		/// Returns the row's ID, which after an insert is the new key.
		/// </summary>
		public int Save()
		{
			bool bBegunTransaction = false;
			SQLStatement oSQL = new SQLStatement();
			bool bInsertStatement = false;

			try {
				// The flag is passed by reference; the finally block rolls back only while it is
				// still set, so an exception before CommitTrans undoes both the main row and the
				// override changes.
				Connection.BeginTrans("CoSCBillingLaborCodeSaveSCBillingLaborCode", ref bBegunTransaction);

				oSQL.Reset("SCBillingLaborCodes");
				oSQL.addString("BillingLaborCode", this.BillingLaborCode);
				oSQL.addString("Description", this.Description);
				oSQL.addCurrency("LaborRate", this.LaborRate);
				oSQL.addCurrency("OvertimeRate", this.OvertimeRate);
				oSQL.addDouble("MinimumPeriod", this.MinimumPeriod);
				oSQL.addBool("CombineHoursForBilling", this.CombineHoursForBilling);
				oSQL.addInt("IncrementalBillingOption", (int)this.IncrementalBillingOption);
				oSQL.addDouble("LaborIncrementPeriod", this.LaborIncrementPeriod);
				oSQL.addInt("LaborRoundingOption", (int)this.LaborRoundingOption);
				oSQL.addDouble("OvertimeIncrementPeriod", this.OvertimeIncrementPeriod);
				oSQL.addInt("OvertimeRoundingOption", (int)this.OvertimeRoundingOption);
				oSQL.addBool("AggregateLabor", this.AggregateLabor);
				oSQL.addInt("GroupLaborBy", (int)this.GroupLaborBy);
				// The code is also written as its own major part, with minor part "0" and
				// CurrentRev set.
				oSQL.addString("BillingLaborCodeMajor", this.BillingLaborCode);
				oSQL.addString("BillingLaborCodeMinor", "0");
				oSQL.addBool("CurrentRev", true);
				oSQL.addBool("Active", this.Active);

				// Any ID other than IDNull is treated as an existing row and updated; otherwise a
				// row is inserted.
				if (this.BillingLaborCodeID != Basic.IDNull) {
					oSQL.addString("UpdatorID", DG.Environment.Common.AppUserName);
					oSQL.addPreparedString("LastUpdate", "GETDATE()");
					oSQL.Where.Append("BillingLaborCodeID = [@BillingLaborCodeID]");
					oSQL.Where.addInt("@BillingLaborCodeID", BillingLaborCodeID);
					Connection.ExecuteStatement(oSQL, SQLStatement.StatementType.Update);
				} else {
					oSQL.addString("UpdatorID", DG.Environment.Common.AppUserName);
					oSQL.addString("CreatorID", DG.Environment.Common.AppUserName);
					oSQL.addPreparedString("CreateDate", "GETDATE()");
					oSQL.addPreparedString("LastUpdate", "GETDATE()");
					// The new key is stored before the override rows are written, so they
					// reference it.
					this.BillingLaborCodeID = Connection.ExecuteStatement(oSQL, SQLStatement.StatementType.Insert, true);
					bInsertStatement = true;
				}

				// Save Override Codes
				// Must delete the current override codes.
				if (!bInsertStatement) {
					oSQL.Reset("SCBillingLaborCodeOverrides");
					oSQL.Where.Append("BillingLaborCodeID = [@BillingLaborCodeID]");
					oSQL.Where.addInt("@BillingLaborCodeID", this.BillingLaborCodeID);
					Connection.ExecuteStatement(oSQL, SQLStatement.StatementType.Delete);
				}
				foreach (CoSCBillCodeActivity oCode in this.OverrideCodes) {
					oSQL.Reset("SCBillingLaborCodeOverrides");
					oSQL.addInt("BillingLaborCodeID", this.BillingLaborCodeID);
					oSQL.addInt("ActivityCodeID", oCode.ActivityCodeID);
					// Rates are written as doubles even though they are held as currency.
					oSQL.addDouble("LaborRate", (double)oCode.LaborRate);
					oSQL.addDouble("OvertimeRate", (double)oCode.OvertimeRate);
					oSQL.addString("CreatorID", DG.Environment.Common.AppUserName);
					oSQL.addString("UpdatorID", DG.Environment.Common.AppUserName);
					oSQL.addPreparedString("CreateDate", "GETDATE()");
					oSQL.addPreparedString("LastUpdate", "GETDATE()");
					Connection.ExecuteStatement(oSQL, SQLStatement.StatementType.Insert);
				}

				oSQL = null;
				Connection.CommitTrans("CoSCBillingLaborCodeSaveSCBillingLaborCode", ref bBegunTransaction);
			} finally {
				if (bBegunTransaction) {
					Connection.RollbackTrans("CoSCBillingLaborCodeSaveSCBillingLaborCode", bBegunTransaction);
				}
			}

			return BillingLaborCodeID;
		}
	}
}
