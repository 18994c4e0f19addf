using System;
using System.Data;
using DG.Utils;
using DG.DB;
using DG.Exceptions;

namespace DG.EA.BL
{
	using DG.Environment;
	[System.Runtime.InteropServices.ProgId("CoCBInstantCheckAudit_NET.CoCBInstantCheckAudit")]
	public class CoCBInstantCheckAudit
	{
        private const string ME_NAME = "CoCBInstantCheckAudit";

        private string _sCheckNumber = "";
        public Int32 VoidID { get; set; } = 0;
        public string CheckNumber
        {
            get { return _sCheckNumber; }
            set { _sCheckNumber = value; }
        }
        public DateTime transdate { get; set; } = DG.DB.Utils.Basic.DateNull;
        public DateTime CheckDate { get; set; } = DG.DB.Utils.Basic.DateNull;
        public String Description { get; set; } = String.Empty;
        public currency Amount { get; set; } = 0;

			   
		/// <summary>
		/// Gives the audit row a new ID from the table counter, inserts it and returns that ID. An
		/// empty check number is stored as null.
		/// </summary>
		public static int InsertCBInstantCheckAudit(CoCBInstantCheckAudit objCheckAudit)
		{
			int lID = 0;
            lID = Core.GetCounter(TableName.CBInstantCheckAudit, ColumnName.InstantCheckID); 

            SQLStatement sqlStmt = new SQLStatement();

            sqlStmt.Reset(TableName.CBInstantCheckAudit);
            sqlStmt.addInt(ColumnName.InstantCheckID, lID);
            sqlStmt.addDate(ColumnName.Date, objCheckAudit.transdate);
            sqlStmt.addZNString(ColumnName.CheckNumber, objCheckAudit.CheckNumber);
            sqlStmt.addZNDateTime(ColumnName.CheckDate, objCheckAudit.CheckDate);
            sqlStmt.addString(ColumnName.Description, objCheckAudit.Description);
            sqlStmt.addCurrency(ColumnName.Amount, Numeric.RoundCurrency((currency)(double)objCheckAudit.Amount));
            sqlStmt.addString(ColumnName.CreatorID, Common.AppUserName);

            Connection.ExecuteStatement(sqlStmt, SQLStatement.StatementType.stINSERT);

            return lID;
		}

		/// <summary>
		/// Deletes the audit row with this ID and returns the ID it was given, whether or not a row
		/// matched.
		/// </summary>
		public static int DeleteCBInstantCheckAudit(int InstantCheckAuditID)
		{
            SQLStatement sqlStmt = new SQLStatement();

            sqlStmt.Reset(TableName.CBInstantCheckAudit);
            sqlStmt.Where.Append(ColumnName.InstantCheckID + " = [@_lngInstantCheckAuditID]");
            sqlStmt.Where.addInt("@_lngInstantCheckAuditID", InstantCheckAuditID);

            Connection.ExecuteStatement(sqlStmt, SQLStatement.StatementType.stDELETE, true);

            return InstantCheckAuditID;
		}
		
	}
}
