/*
 * Loads, prices, saves and deletes one adjustment row in the SCAdjustment table. Load, called
 * directly or through LoadByCust, fills the properties from the row. CalcAdjustment turns
 * material, labor and travel amounts into a fee using the flags, percentage, base rate, limits and
 * type. Save writes the properties back, inserting when no ID is held and updating otherwise. Save
 * and Delete each run in their own transaction and roll it back if an exception leaves it open.
 */
using System; 
using System.Data;
using System.Runtime.InteropServices;

using DG.DB;
using DG.DB.Utils;
using DG.EA.BL;

// CoSCAdjustment_NET.CoSCAdjustment
namespace DG.EA.BL
{
	using DG.Environment;
	[ProgId("CoSCAdjustment_NET.CoSCAdjustment")]
	public class CoSCAdjustment
	{
		private const string ME_NAME = "CoSCAdjustment";

		/// <summary>
		/// These bit values are tested against Flags and can be combined, so Flags 5 makes both
		/// items and travel count.
		/// </summary>
		private const int ITEMS_FLAG = 1;
		private const int LABOR_FLAG = 2;
		private const int TRAVEL_FLAG = 4;
		#region Properties:
		public int _iAdjustmentID { get; set; } = Basic.IDNull;

		public int AdjustmentID
		{
			get
			{
				return _iAdjustmentID;
			}
		}
		public string Adjustment { get; set; } = string.Empty;

		public string Description { get; set; } = string.Empty;

		public int GLID { get; set; } = Basic.IDNull;

		public int GLDeptID { get; set; } = Basic.IDNull;

		public int AdjustmentType { get; set; }

		public DB.currency BaseRate { get; set; } = (DB.currency)0;

		public double PercentOfTotal { get; set; } = (double)0;

		public int Flags { get; set; } = (int)0;

		public DB.currency MinimumFee { get; set; } = (DB.currency)0;

		public DB.currency MaximumFee { get; set; } = (DB.currency)0;

		public bool Active { get; set; }
		#endregion
		#region Methods:
		/// <summary>
		/// Looks up the customer's AdjustmentID in ARCustomers and loads it; an IDNull customer
		/// resets the object and returns false.
		/// </summary>
		public bool LoadByCust(int iCustomerID)
		{
			if (iCustomerID == Basic.IDNull)
				return Load(Basic.IDNull);

			return Load(
				Connection.GetSingleDBValueNZInt("AdjustmentID", "ARCustomers",
				"CustomerID = " + iCustomerID.ToString()));
		}

		// Load - returns true if successful, else false
		public bool Load(int iAdjustmentID)
		{
			bool lRet = false;
			Results results = null;
			string strSQL = "";

			// With no ID, every property goes back to its default, with Active true and
			// AdjustmentType IDNull, and the method returns false.
			if (iAdjustmentID == Basic.IDNull)
			{
				_iAdjustmentID = Basic.IDNull;
				Adjustment = "";
				Description = "";
				GLID = Basic.IDNull;
				GLDeptID = Basic.IDNull;
				AdjustmentType = Basic.IDNull;
				BaseRate = (DB.currency)0;
				PercentOfTotal = (double)0;
				Flags = 0;
				MinimumFee = (DB.currency)0;
				MaximumFee = (DB.currency)0;
				Active = true;

				return false;
			}

			strSQL = "SELECT * FROM SCAdjustment WHERE AdjustmentID = " + iAdjustmentID.ToString();
			try
			{
				// If the query fails, the method returns false and leaves the properties
				// untouched; the finally block still closes the results.
				if (!Connection.GetResults(strSQL, out results))
					return false;

				_iAdjustmentID = results.FieldValueInt("AdjustmentID");
				Adjustment = results.FieldValueString("AdjustmentCode");
				Description = results.FieldValueString("Description");
				GLID = results.FieldValueInt("GLID");
				// GLDeptID is read with the NZ variant and written in Save with addZNInt, unlike
				// GLID.
				GLDeptID = results.NZFieldValueInt("GLDeptID");
				AdjustmentType = results.FieldValueInt("Type");
				BaseRate = results.FieldValueCurrency("BaseRate");
				PercentOfTotal = results.FieldValueDouble("PercentOfTotal");
				Flags = results.FieldValueInt("Flags");
				MinimumFee = results.FieldValueCurrency("MinimumFee");
				MaximumFee = results.FieldValueCurrency("MaximumFee");
				Active = results.FieldValueBool("Active");

				lRet = true;
			}
			finally
			{
				Connection.CloseResults(results);
			}

			return lRet;
		}
		public bool IsLaborFlag()
		{
			return ((Flags & LABOR_FLAG) != 0);
		}
		public bool IsItemFlag()
		{
			return ((Flags & ITEMS_FLAG) != 0);
		}
		public bool IsTravelFlag()
		{
			return ((Flags & TRAVEL_FLAG) != 0);
		}
		
		/// <summary>
		/// Each flagged share is rounded on its own, then BaseRate is added, then the total is
		/// clamped. Example: Flags 3, PercentOfTotal 0.1, amounts 200/50/30, BaseRate 5, Min 10,
		/// Max 100 gives 20 plus 5, with travel skipped, plus 5, so 30. That stays 30 after the
		/// clamp, and Type 2 turns it into -30.
		/// </summary>
		public DB.currency CalcAdjustment(
			DB.currency MaterialAmount,
			DB.currency LaborAmount,
			DB.currency TravelAmount
			)
		{
			DB.currency aRetVal = (DB.currency)0;

			if (IsItemFlag())
				aRetVal = Utils.Numeric.RoundCurrency((DB.currency)((double)MaterialAmount * PercentOfTotal));

			if (IsLaborFlag())
				aRetVal += Utils.Numeric.RoundCurrency((DB.currency)((double)LaborAmount * PercentOfTotal));

			if (IsTravelFlag())
				aRetVal += Utils.Numeric.RoundCurrency((DB.currency)((double)TravelAmount * PercentOfTotal));

			aRetVal += BaseRate;

			// MinimumFee is applied before MaximumFee, so if Minimum is greater than Maximum the
			// result is Maximum.
			aRetVal = (DB.currency)Math.Max((double)aRetVal, (double)MinimumFee);
			aRetVal = (DB.currency)Math.Min((double)aRetVal, (double)MaximumFee);
			if (AdjustmentType == 2)
				aRetVal = (DB.currency)(((double)aRetVal) * -1);

			return aRetVal;
		}
		

		/// <summary>
		/// Deletes by the ID passed in, not by _iAdjustmentID, and leaves this object's properties
		/// unchanged.
		/// </summary>
		public void Delete(int lAdjustmentID)
		{
			bool lInTrans = false;
			string strSQL = "";
			string mstrCompName = ME_NAME + ".Delete";

			try
			{
				// lInTrans is passed by ref, so the finally block rolls back only if the
				// transaction is still marked open after an exception.
				Connection.BeginTrans(mstrCompName, ref lInTrans);

				strSQL = "DELETE FROM SCAdjustment WHERE AdjustmentID = " + lAdjustmentID.ToString() + "; ";
				Connection.Execute(strSQL);

				Connection.CommitTrans(mstrCompName, ref lInTrans);
			}
			finally
			{
				if (lInTrans)
					Connection.RollbackTrans(mstrCompName, lInTrans);
			}
		}

		// Save - returns id of SCAdjustment record if successful
		public int Save()
		{
			int lRetVal = (int)Basic.IDNull;
			bool lInTrans = false;
			string mstrCompName = "CoSCAdjustment.Save";

			try
			{
				// The column list is built before the transaction opens, and UpdatorID and
				// LastUpdate are written on every save.
				SQLStatement stmntUpdate = new SQLStatement();
				stmntUpdate.Reset("SCAdjustment");
				stmntUpdate.addString("AdjustmentCode", Adjustment);
				stmntUpdate.addString("Description", Description);
				stmntUpdate.addInt("GLID", GLID);
				stmntUpdate.addZNInt("GLDeptID", GLDeptID);
				stmntUpdate.addInt("Type", AdjustmentType);
				stmntUpdate.addCurrency("BaseRate", BaseRate);
				stmntUpdate.addDouble("PercentOfTotal", PercentOfTotal);
				stmntUpdate.addInt("Flags", Flags);
				stmntUpdate.addCurrency("MinimumFee", MinimumFee);
				stmntUpdate.addCurrency("MaximumFee", MaximumFee);
				stmntUpdate.addBool("Active", Active);
				stmntUpdate.addString("UpdatorID", Common.AppUserName);
				stmntUpdate.addPreparedString("LastUpdate", "GETDATE()");

				Connection.BeginTrans(mstrCompName, ref lInTrans);

				// An object with no ID is inserted and then keeps the new ID, so the next Save
				// updates the same row; CreatorID and CreateDate are set only on insert.
				if (_iAdjustmentID == Basic.IDNull)
				{
					stmntUpdate.addString("CreatorID", Common.AppUserName);
					stmntUpdate.addPreparedString("CreateDate", "GETDATE()");
					_iAdjustmentID = Connection.ExecuteStatement(stmntUpdate, SQLStatement.StatementType.INSERT);
				}
				else
				{
					stmntUpdate.Where.Append("AdjustmentID=[@AdjustmentID]");
					stmntUpdate.Where.addInt("@AdjustmentID", _iAdjustmentID);
					Connection.ExecuteStatement(stmntUpdate, SQLStatement.StatementType.UPDATE);
				}

				// The ID is returned only when no exception is raised, because an exception leaves
				// the method through the finally block without reaching the return.
				lRetVal = _iAdjustmentID;

				Connection.CommitTrans(mstrCompName, ref lInTrans);
			}
			finally
			{
				if (lInTrans)
					Connection.RollbackTrans(mstrCompName, lInTrans);
			}

			return lRetVal;
		}
		#endregion
	}
}
