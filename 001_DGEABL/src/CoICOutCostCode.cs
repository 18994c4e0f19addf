/*
 * Maps one ICOutCostCodes row to an object. Load reads the row by ID, Save inserts or updates it
 * in a transaction and returns the ID, and Delete removes a row by the ID it is given. The private
 * ID starts as IDNull, which makes Save choose an insert.
 */
using System;
using System.Data;
using System.Runtime.InteropServices;
using DG.DB;
using DG.DB.Utils;
using DG.Exceptions;
using static DG.DB.Utils.Basic;


namespace DG.EA.BL
{
	using DG.Environment;
	
	[ProgId("CoICOutCostCode_NET.CoICOutCostCode")]
	public class CoICOutCostCode
	{
		private static readonly string ME_NAME = "CoICOutCostCode";
        public string OutCostCode { get; set; } = string.Empty;

        public string Description { get; set; } = string.Empty;

        public int OutCostGroupID { get; set; } = IDNull;
        public double Rate { get; set; }
		
		public bool Active { get; set; }
		private int _lOutCostCodeID = IDNull;
		
		public int ID
		{
			get 
			{
				return _lOutCostCodeID;
			}
		}
		
		public bool Load(int lOutCostCodeID)
		{
			bool functionReturnValue = false;
			Results oResults = null;
			try
			{
				SQLString sqlString = null;
				sqlString = new SQLString();
				sqlString.Append("SELECT * FROM ICOutCostCodes WHERE OutCostCodeID = [@OutCostCodeID]");
				sqlString.addInt("@OutCostCodeID", lOutCostCodeID);
				if (Connection.ExecuteSQLStringWithRs(sqlString,out oResults))
				{
					_lOutCostCodeID = lOutCostCodeID;
					OutCostCode = oResults.FieldValueString("OutCostCode");
					Description = oResults.FieldValueString("Description");
					OutCostGroupID = oResults.FieldValueInt("OutCostGroupID");
					Rate = oResults.FieldValueDouble("Rate");
					Active = oResults.FieldValueBool("Active");
					functionReturnValue = true;
				}
				else
				{
					// A miss resets every field to new-record defaults, including the ID, so a
					// later Save inserts rather than updating.
					_lOutCostCodeID = Basic.IDNull;
					OutCostCode = "";
					Description = "";
					OutCostGroupID = Basic.IDNull;
					Rate = 0;
					Active = true;
					functionReturnValue = false;
				}
				Connection.CloseResults(oResults);
				oResults = null;
				sqlString = null;
			}
			catch (Exception ex)
			{
				// Results are closed before the exception is rethrown, so a failed read does not
				// leave them open.
				Connection.CloseResults(oResults);
				throw DG.Exceptions.Utils.ReissuedException(ex);
			}
			return functionReturnValue;
		}
		
		public int Save()
		{
			bool bTransBegun = false;
			try
			{
				SQLStatement sqlStmt = null;
				sqlStmt = new SQLStatement();
				Connection.BeginTrans("CoICOutCostCode.Save", ref bTransBegun);
				sqlStmt.Reset("ICOutCostCodes");
				sqlStmt.addString("OutCostCode", OutCostCode);
				sqlStmt.addString("Description", Description);
				sqlStmt.addInt("OutCostGroupID", OutCostGroupID);
				sqlStmt.addDouble("Rate", Rate);
				sqlStmt.addBool("Active", Active);
				sqlStmt.addString("UpdatorID", Common.AppUserName);
				sqlStmt.addPreparedString("LastUpdate", "GETDATE()");
				// An insert stamps the creator columns and keeps the returned value as the new ID.
				// An update targets the existing ID through a parameter.
				if (_lOutCostCodeID == Basic.IDNull)
				{
					sqlStmt.addString("CreatorID", Common.AppUserName);
					sqlStmt.addPreparedString("CreateDate", "GETDATE()");
					_lOutCostCodeID = Connection.ExecuteStatement(sqlStmt, SQLStatement.StatementType.Insert, true);
				}
				else
				{
					sqlStmt.Where.Append("OutCostCodeID = [@OutCostCodeID]");
					sqlStmt.Where.addInt("@OutCostCodeID", _lOutCostCodeID);
					Connection.ExecuteStatement(sqlStmt, SQLStatement.StatementType.Update, false);
				}
				// If an exception skips this commit, the finally block sees the flag still set and
				// rolls back.
				Connection.CommitTrans("CoICOutCostCode.Save", ref bTransBegun);
				sqlStmt = null;
				return _lOutCostCodeID;
			}
			finally
			{
				if (bTransBegun)
					Connection.RollbackTrans("CoICOutCostCode.Save", bTransBegun);
			}
		}
		
		/// <summary>
		/// Runs the delete without a transaction. It returns true whenever ExecuteStatement does
		/// not throw, whether or not a row matched, and leaves this object's fields unchanged.
		/// </summary>
		public bool Delete(int lOutCostCodeID)
		{
			SQLStatement sqlStmt = null;
			sqlStmt = new SQLStatement();
			sqlStmt.Reset("ICOutCostCodes");
			sqlStmt.Where.Append("OutCostCodeID = [@OutCostCodeID]");
			sqlStmt.Where.addInt("@OutCostCodeID", lOutCostCodeID);
			Connection.ExecuteStatement(sqlStmt, SQLStatement.StatementType.Delete, false);
			sqlStmt = null;
			return true;
		}
	}
}
