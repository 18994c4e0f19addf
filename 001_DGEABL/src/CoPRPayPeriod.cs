/*
 * Reads, writes and deletes one PRPayPeriods row, keeping its dates, payroll group and active flag
 * in private fields. Basic.IDNull marks a period that has no row yet. Load treats that value as a
 * request for a blank period, Save inserts instead of updating and stores the new key, and Delete
 * falls back to the current key when given it. Description is derived from the two dates and is
 * saved with the row.
 */
using System;
using DG.Utils;
using DG.Utils.Obsolete.Conversion;
using DG.DB.Utils;
using DG.DB;

namespace DG.EA.BL
{
	using DG.Environment;
	[System.Runtime.InteropServices.ProgId("CoPRPayPeriod_NET.CoPRPayPeriod")]
	public class CoPRPayPeriod
	{
		private const string ME_NAME = "CoPRPayPeriod";

		#region Public Methods
		public bool Load(int lPayPeriodID)
		{
			Results RS = null;

			// No query runs for an unset ID: both dates become the current time and false is
			// returned, leaving the other fields as they were.
			if (lPayPeriodID == Basic.IDNull)
			{
				_dPayFromDate		= DateTime.Now;
				_dPayToDate			= DateTime.Now;
				return false;
			}

			var SQL = new SQLString();
			SQL.Append("SELECT * FROM PRPayPeriods WHERE PayPeriodID = [@PayPeriodID]");
			SQL.addInt("@PayPeriodID", lPayPeriodID);

			// When no row matches, the fields keep their values and true is still returned.
			if (Connection.ExecuteSQLStringWithRs(SQL, out RS) == true)
			{
				_lPayPeriodID				= RS.FieldValueInt("PayPeriodID");
				_dPayFromDate				= RS.FieldValueDateTime("PayFromDate");
				_dPayToDate					= RS.FieldValueDateTime("PayToDate");
				_lPayrollGroupID			= RS.FieldValueInt("PayrollGroupID");
				_bActive					= RS.FieldValueBool("Active");
			}

			Connection.CloseResults(RS);
			SQL = null;

			return true;
		}		
		
		public int Save()
		{
			int lReturnID = 0;
			bool bBeganTrans = false;
			
			SQLStatement statement = null;
			
			try
			{
				statement = new SQLStatement();
				Connection.BeginTrans("CoPRPayPeriod_Save", ref bBeganTrans);

				statement.Reset("PRPayPeriods");
				statement.addInt("PayrollGroupID", _lPayrollGroupID);
				statement.addDate("PayFromDate", _dPayFromDate);
				// Whatever time PayToDate holds, the stored value is one minute before the next
				// midnight, so a period ending on a given day covers up to 23:59 of that day.
				statement.addDateTime("PayToDate", (_dPayToDate.Date.AddDays(1)).AddMinutes( - 1));	// Midnight 
				// This is the text computed from the two dates in the form (from - to), using
				// short date strings and the unadjusted PayToDate.
				statement.addString("Description", Description);
				statement.addBool("Active", _bActive);
				statement.addString("UpdatorID", Common.AppUserName);
				statement.addPreparedString("LastUpdate", "GETDATE()");
		
				if (_lPayPeriodID == Basic.IDNull)
				{
					statement.addString("CreatorID", Common.AppUserName);
					statement.addPreparedString("CreateDate", "GETDATE()");
					// The insert returns the new key, which becomes the object's ID and the
					// method's return value.
					_lPayPeriodID = Connection.ExecuteStatement(statement, DB.SQLStatement.StatementType.eInsert);
				}
				else
				{
					statement.Where.Append("PayPeriodID = [@PayPeriodID] ");
					statement.Where.addInt("@PayPeriodID", _lPayPeriodID);
					Connection.ExecuteStatement(statement, DB.SQLStatement.StatementType.eUpdate);
				}

				Connection.CommitTrans("CoPRPayPeriod_Save", ref bBeganTrans);

				lReturnID = _lPayPeriodID;
				statement = null;
			}		
			finally
			{
				// Rolls back only while the flag is still set, for example when a statement throws
				// before the commit.
				if (bBeganTrans == true)
					Connection.RollbackTrans("CoPRPayPeriod_Save", bBeganTrans);
			}

			return lReturnID;
		}

		public bool Delete(int lPayPeriodID)
		{
			// Passing IDNull, as the parameterless overload does, deletes the period already held
			// by this object.
			if (lPayPeriodID != Basic.IDNull)
				_lPayPeriodID = lPayPeriodID;

			SQLStatement statement = null;
			statement = new SQLStatement();
			
			statement.Reset("PRPayPeriods");
			statement.Where.Append("PayPeriodID = [@PayPeriodID] ");
			statement.Where.addInt("@PayPeriodID", _lPayPeriodID);
			Connection.ExecuteStatement(statement, DB.SQLStatement.StatementType.eDelete);

			statement = null;
			return true;
		}

		public bool Delete()
		{
			return Delete(Basic.IDNull);
		}
		#endregion Public Methods

		#region Private Data Members
		/// <summary>
		/// The defaults describe a new, active period with unset dates and group.
		/// </summary>
		private int _lPayPeriodID = Basic.IDNull;
		private DateTime _dPayFromDate = Basic.DateNull;
		private DateTime _dPayToDate = Basic.DateNull;
		private int _lPayrollGroupID = Basic.IDNull;
		private bool _bActive = true;
		#endregion // Private Data Members

		#region Public Properties
		public int ID
		{
			get
			{
				return _lPayPeriodID;
			}
			set
			{
				_lPayPeriodID = value;
			}
		}

		public int PayrollGroupID
		{
			get
			{
				return _lPayrollGroupID;
			}
			set
			{
				_lPayrollGroupID = value;
			}
		}

		public DateTime PayFromDate
		{
			get
			{
				return _dPayFromDate;
			}
			set
			{
				_dPayFromDate = value;
			}
		}

		public DateTime PayToDate
		{
			get
			{
				return _dPayToDate;
			}
			set
			{
				_dPayToDate = value;
			}
		}

		public string Description
		{
			get
			{
				return "(" + PayFromDate.ToShortDateString() + " - " + PayToDate.ToShortDateString() + ")";
			}
		}

		public bool Active
		{
			get
			{
				return _bActive;
			}
			set
			{
				_bActive = value;
			}
		}		
		#endregion // Public Properties

	}
}
