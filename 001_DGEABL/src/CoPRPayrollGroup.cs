/*
 * Reads, writes and deletes one PRPayrollGroups row holding a group code, a description and an
 * active flag. An ID of 0 marks a group not yet stored. In that case Save inserts and keeps the
 * returned key; otherwise it updates the row with that ID. Delete works on a given positive ID or
 * on the one already held.
 */
using DG.Utils;
using DG.Utils.Obsolete.Conversion;
using DG.DB;
using DG.DB.Utils;

namespace DG.EA.BL
{
	using DG.Environment;
	[System.Runtime.InteropServices.ProgId("CoPRPayrollGroup_NET.CoPRPayrollGroup")]
	public class CoPRPayrollGroup
	{
		private const string ME_NAME = "CoPRPayrollGroup";

		#region Public Methods

		public bool Load(int lPayrollGroupID)
		{
			Results RS = null;

			// Negative IDs are refused with false. For 0 or a positive ID, true is returned even
			// when no row matches, in which case the properties are unchanged.
			if (lPayrollGroupID < 0)
				return false;

			var SQL = new SQLString();
			SQL.Append("SELECT * FROM PRPayrollGroups WHERE PayrollGroupID = [@PayrollGroupID] ");
			SQL.addInt("@PayrollGroupID", lPayrollGroupID);

			if (Connection.ExecuteSQLStringWithRs(SQL, out RS) == true)
			{
				this.ID					= RS.FieldValueInt("PayrollGroupID");
				this.PayrollGroup		= RS.FieldValueString("PayrollGroup");
				this.Description		= RS.FieldValueString("Description");
				this.Active				= RS.FieldValueBool("Active");
			}

			Connection.CloseResults(RS);

			SQL = null;
			return true;

		}		

		public int Save()
		{
			int lReturnID = 0;
			bool bIsInsert = false;
			bool bBeganTrans = false;
			SQLStatement statement = null;
			try
			{
				statement = new SQLStatement();
				statement.Reset("PRPayrollGroups");
				
				statement.addString("PayrollGroup", this._sPayrollGroup);
				statement.addString("Description", this._sDescription);
				statement.addBool("Active", this._bActive);
				statement.addString("UpdatorID", Common.AppUserName);
				// LastUpdate is stamped with the server time on both insert and update.
				statement.addPreparedString("LastUpdate", "GETDATE()");
		
				Connection.BeginTrans("CoPRPayrollGroup_Save", ref bBeganTrans);

				if (this._lID == 0)
				{
					/* Insert */
					bIsInsert = true;
					statement.addString("CreatorID", Common.AppUserName);
					statement.addPreparedString("CreateDate", "GETDATE()");
					// The insert returns the new key, which is stored before the commit.
					_lID = Connection.ExecuteStatement(statement, SQLStatement.StatementType.eInsert);
				}
				else
				{
					/* Update */
					bIsInsert = false;
					
					statement.Where.Append("PayrollGroupID = [@PayrollGroupID] ");
					statement.Where.addInt("@PayrollGroupID", this._lID);
					Connection.ExecuteStatement(statement, SQLStatement.StatementType.eUpdate);
				}

				Connection.CommitTrans("CoPRPayrollGroup_Save", ref bBeganTrans);
		
				lReturnID = this._lID;
				statement = null;
			}		
			finally
			{
				if (bBeganTrans == true) 
				{
					// When the flag is still set on exit after an insert, the key is reset to 0
					// before rolling back, so the object is again treated as new on the next Save.
					if (bIsInsert == true) 
					{ 
						this._lID = 0; 
					}

					Connection.RollbackTrans("CoPRPayrollGroup_Save", bBeganTrans);
				}
			}

			return lReturnID;
		}

		public bool Delete(int lPayrollGroupID)
		{
			// An argument of 0 or below, as in the parameterless overload, deletes the group this
			// object already holds.
			if (lPayrollGroupID > 0)
				this._lID = lPayrollGroupID;
			
			SQLStatement statement = null;
			statement = new SQLStatement();
			
			statement.Reset("PRPayrollGroups");
			statement.Where.Append("PayrollGroupID = [@PayrollGroupID] ");
			statement.Where.addInt("@PayrollGroupID", this._lID);
			Connection.ExecuteStatement(statement, SQLStatement.StatementType.eDelete);

			statement = null;
			return true;
		}

		public bool Delete()
		{
			return Delete(0);
		}
		#endregion  Public Method

		#region Public Properties
		public int ID
		{
			get
			{
				return _lID;
			}
			set
			{
				_lID = value;
			}
		}

		public string PayrollGroup
		{
			get
			{
				return _sPayrollGroup;
			}
			set
			{
				_sPayrollGroup = value;
			}
		}

		public string Description
		{
			get
			{
				return _sDescription;
			}
			set
			{
				_sDescription = value;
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
		#endregion Public Properties

		#region Private Data Members
		private string _sPayrollGroup = string.Empty;
		private string _sDescription = string.Empty;
		private bool _bActive = true;
		/// <summary>
		/// 0 means the group has not been inserted; Save and Delete rely on this.
		/// </summary>
		private int _lID = 0;
		#endregion // Private Data Members

	}
}
