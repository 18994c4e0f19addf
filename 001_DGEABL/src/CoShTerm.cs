/*
 * Represents one payment term row of the ShTerms table. Load, Save and Delete read and write it
 * through the DG.DB connection helpers, and GetIDForNumber finds a row by its term name.
 * GetDueDate and GetTermDiscountDate turn a transaction date into due and discount dates. They
 * measure from the next consolidation date instead when one is given and the transaction falls on
 * or before it.
 */
using System;
using DG.DB;

namespace DG.EA.BL
{
	[System.Runtime.InteropServices.ProgId("CoShTerm_NET.CoShTerm")]
	public class CoShTerm
	{
		private const string ME_NAME = "CoShTerm";

		public int TermID { get; set; } = DG.DB.Utils.Basic.IDNull;

		public string Term { get; set; } = string.Empty;

		public string Description { get; set; } = string.Empty;

		public double DiscountRate { get; set; }

		public int DiscountPeriod { get; set; }

		public int DuePeriod { get; set; }

		/// <summary>
		/// DueDay starts at 1 rather than 0 and is passed with DueMonths and DueMinPeriod to
		/// ShLists.Sh_TermDueDate.
		/// </summary>
		public int DueDay { get; set; } = 1;

		public int DueMonths { get; set; }

		public int DueMinPeriod { get; set; }

		public bool Active { get; set; } = true;

        public void Delete(Int32 iTermID)
        {            
			// An IDNull argument falls back to this object's own TermID.
			iTermID = iTermID != DG.DB.Utils.Basic.IDNull ? iTermID : TermID;

			string strSQL = "DELETE FROM ShTerms WHERE TermID = " + iTermID.ToString();

			DG.DB.Connection.Execute(strSQL);
		}

		/// <param name="iTermID">Term ID.</param>
		public void Load(int iTermID)
		{
			Results rs = null;
			SQLString sql = null;
			try
			{
				sql = new SQLString();
				sql.Append("SELECT * FROM ShTerms WHERE TermID = [@TermID]");
				sql.addInt("@TermID", iTermID);
				// When no row is found, the properties keep their current values.
				if (Connection.ExecuteSQLStringWithRs(sql, out rs))
				{
					TermID = (int)rs.FieldValueID("TermID");
					Term = (string)rs.FieldValueString("Term");
					Description = (string)rs.FieldValueString("Description");
					DiscountRate = (double)rs.FieldValueDouble("DiscountRate");
					DiscountPeriod = (int)rs.FieldValueForceInt("DiscountPeriod");
					DuePeriod = (int)rs.FieldValueForceInt("DuePeriod");
					DueDay = (int)rs.FieldValueForceInt("DueDay");
					DueMonths = (int)rs.FieldValueForceInt("DueMonths");
					DueMinPeriod = (int)rs.FieldValueForceInt("DueMinPeriod");
					Active = (bool)rs.FieldValueBool("Active");
				}
			}
			finally
			{
				Connection.CloseResults(rs);
				sql = null;
			}
		}

		public void Save()
		{
			bool blnTransMgmt = false;
			int lngID = 0;
			SQLStatement sqlStat = null;

			try
			{
				// Creating needs create rights and updating needs update rights on SHTerms; the
				// check runs before any SQL is built.
				if (TermID == (int)DG.DB.Utils.Basic.IDNull)
				{
					DG.DB.Utils.Core.CheckRights("SHTerms", DG.DB.Utils.Core.CO_RIGHTS_ENUM.rightCANCREATE);
				}
				else
				{
					DG.DB.Utils.Core.CheckRights("SHTerms", DG.DB.Utils.Core.CO_RIGHTS_ENUM.rightCANUPDATE);
				}

				sqlStat = new SQLStatement();
				sqlStat.Reset("SHTerms");

				sqlStat.addString("Term", Term);
				sqlStat.addString("Description", Description);
				sqlStat.addDouble("DiscountRate", DiscountRate);
				sqlStat.addInt("DiscountPeriod", DiscountPeriod);
				sqlStat.addInt("DuePeriod", DuePeriod);
				sqlStat.addInt("DueDay", DueDay);
				sqlStat.addInt("DueMonths", DueMonths);
				sqlStat.addInt("DueMinPeriod", DueMinPeriod);
				sqlStat.addBool("Active", Active);
				sqlStat.addString("UpdatorID", Environment.Common.AppUserName);

				Connection.BeginTrans("CoShTerm.Save", ref blnTransMgmt);

				if (TermID == (int)DG.DB.Utils.Basic.IDNull)
				{
					// The new ID comes from the SHTerms counter inside the transaction, and
					// creator and creation date are written only on insert.
					lngID = DG.DB.Utils.Core.GetCounter("SHTerms", "TermID");
					sqlStat.addInt("TermID", lngID);
					sqlStat.addString("CreatorID", Environment.Common.AppUserName);
					sqlStat.addPreparedString("CreateDate", "GETDATE()");
					Connection.ExecuteStatement(sqlStat, SQLStatement.StatementType.stmtINSERT, false);
				}
				else
				{
					lngID = TermID;
					sqlStat.Where.Append("TermID = [@TermID]");
					sqlStat.Where.addInt("@TermID", TermID);
					Connection.ExecuteStatement(sqlStat, SQLStatement.StatementType.stmtUPDATE);
				}

				sqlStat = null;
				Connection.CommitTrans("CoShTerm.Save", ref blnTransMgmt);

				// TermID takes the new ID only after the commit, so a failed insert leaves it
				// IDNull and the next Save again tries an insert.
				TermID = lngID;
			}
			finally
			{
				// blnTransMgmt is passed by ref to BeginTrans and CommitTrans; if it is still true
				// here, the transaction is rolled back.
				if (blnTransMgmt)
					Connection.RollbackTrans("CoShTerm.Save", blnTransMgmt);
			}
		}

		public CoShTerm Clone()
		{
			// DueDay, DueMonths and DueMinPeriod are copied along with the other settings.
			CoShTerm oNew = new CoShTerm();

			oNew.TermID = TermID;
			oNew.Term = Term;
			oNew.Description = Description;
			oNew.DiscountRate = DiscountRate;
			oNew.DiscountPeriod = DiscountPeriod;
			oNew.DuePeriod = DuePeriod;
			oNew.DueDay = DueDay;
			oNew.DueMonths = DueMonths;
			oNew.DueMinPeriod = DueMinPeriod;
			oNew.Active = Active;

			return oNew;
		}

		public void Reset()
		{
			TermID = DG.DB.Utils.Basic.IDNull;
			Term = string.Empty;
			Description = string.Empty;
			DiscountRate = 0;
			DiscountPeriod = 0;
			DuePeriod = 0;
			Active = false;
		}

		public static int GetIDForNumber(string Term)
		{
			Results rs = null;
			try
			{
				SQLString sql = new SQLString();

				sql.Append(" SELECT TermID FROM ShTerms WHERE Term = [@Term]");
				sql.addString("@Term", Term);

				// Returns IDNull when no term has that name.
				if (Connection.ExecuteSQLStringWithRs(sql, out rs))
					return rs.FieldValueInt("TermID");

				else
					return DG.DB.Utils.Basic.IDNull;
			}
			finally
			{
				Connection.CloseResults(rs);
			}
		}

		/// <summary>
		/// Returns the due date for this term, based on the provided transaction date:
		/// </summary>
		/// <param name="dTransDate">Transaction date to calculate from</param>
		/// <returns>Due date</returns>
		public DateTime GetDueDate(DateTime dTransDate, DateTime dtNextConsolidationDate)
		{
			// Example: with a consolidation date on the 10th and DuePeriod 30, a transaction on
			// the 5th is due 30 days after the 10th. A transaction on the 12th goes to
			// Sh_TermDueDate instead. The time of day is dropped either way.
			if (!DG.DB.Utils.Basic.IsDateNull(dtNextConsolidationDate) && dTransDate <= dtNextConsolidationDate)
				return dtNextConsolidationDate.AddDays(DuePeriod).Date;
			else
				return ShLists.Sh_TermDueDate(dTransDate, DuePeriod, DueDay, DueMonths, DueMinPeriod).Date;
		}

		/// <summary>
		/// Returns the discount date for this term, based on the provided transaction date:
		/// </summary>
		/// <param name="dTransDate">Transaction date to calculate from</param>
		/// <returns>Calculated discount date</returns>
		public DateTime GetTermDiscountDate(DateTime dTransDate, DateTime dtNextConsolidationDate)
		{
			// A term with no positive discount rate has no discount date and returns DateNull.
			// Otherwise DiscountPeriod days are added to the consolidation date or to the
			// transaction date, chosen as in GetDueDate.
			if (DiscountRate > 0)
				if (!DG.DB.Utils.Basic.IsDateNull(dtNextConsolidationDate) && dTransDate <= dtNextConsolidationDate)
					return ((dtNextConsolidationDate).AddDays(DiscountPeriod)).Date;
				else
					return (dTransDate.AddDays(DiscountPeriod)).Date;
			else
				return DG.DB.Utils.Basic.DateNull;
		}
	}
}
