#region Imports

using System;
using System.Data;
using System.Data.SqlClient;
using System.Runtime.InteropServices;

using DG.DB;
using DG.DB.Utils;
using DG.Exceptions;

#endregion

namespace DG.EA.BL
{
	/// <summary>
	///  Stores a record to be used for display in a list of things
	///  All primitives are strings
	/// </summary>
	/// <remarks>
	/// This class was Generated using COEO
	/// </remarks>

	[ProgId("CoPOStatus_NET.CoPOStatus")]
	public class CoPOStatus
	{
		#region Constants

		private const string ME_NAME = "CoPOStatus";

		#endregion Constants

		#region Member Variables

		private int _lID;
		private string _sStatus = string.Empty;
		private string _sDescription = string.Empty;
		/// <summary>
		/// Stays -1 until a row is loaded or the property is set.
		/// </summary>
		private int _nTypeFlag = -1;
		private bool _bActive = true;
		private bool _bIsSystemStatus;
		#endregion Member Variables

		#region Public Methods
		#region Load
		/// <summary>
		/// Loads any existing status from the database
		/// </summary>
		/// <param name="lStatusID">
		/// The status to load.
		/// </param>
		/// <returns>
		/// Returns false if the status ID is negative, true otherwise
		/// </returns>
		public bool Load(int lStatusID)
		{
			Results results = null;

			// Negative IDs are rejected without a query. Zero is still looked up.
			if (lStatusID < 0)
				return false;

			// If no row comes back, every field keeps its current value and the method still
			// returns true.
			if (Connection.GetResults("SELECT * FROM POStatuses" + " WHERE StatusID = " + lStatusID, out results))
			{
				_lID = results.FieldValueInt("StatusID");
				_sStatus = results.FieldValueString("Status");
				_sDescription = results.FieldValueString("Description");
				_nTypeFlag = results.FieldValueInt("TypeFlag");
				_bActive = results.FieldValueBool("Active");
				_bIsSystemStatus = results.FieldValueBool("IsSystemStatus");
			}
			// Results are closed whether or not the query found a row.
			Connection.CloseResults(results);

			return true;
		}
		#endregion Load

		#region Save
		/// <summary>
		/// Saves any relevant changes to the database.
		/// </summary>
		/// <returns>
		/// Returns the ID of the item that was just saved.
		/// </returns>
		public int Save()
		{
			int lReturnValue = 0;
			var isInsert = false;
			var bTransStarted = false;
			SQLStatement cmd = new SQLStatement();
			try
			{
				// Any exception before the commit leaves bTransStarted true, and the finally block
				// then rolls the statement back.
				Connection.BeginTrans("CoPOStatus_Save", ref bTransStarted);

				cmd.Reset("POStatuses");

				cmd.addString("Status", _sStatus);
				cmd.addString("Description", _sDescription);
				cmd.addInt("TypeFlag", _nTypeFlag);
				// IsSystemStatus is read by Load but never written here, so saving cannot change
				// it.
				cmd.addBool("Active", _bActive);

				cmd.addString("UpdatorID", Environment.Common.AppUserName);
				cmd.addPreparedString("LastUpdate", "GETDATE()");

				// An ID of zero means the status is new. The identity returned by the insert
				// becomes the ID.
				if (_lID == 0)
				{
					isInsert = true;

					cmd.addString("CreatorID", Environment.Common.AppUserName);
					cmd.addPreparedString("CreateDate", "GETDATE()");

					_lID = (int)Connection.ExecuteStatement(cmd, SQLStatement.StatementType.Insert);
				}
				else
				{
					isInsert = false;

					cmd.Where.Append("StatusID = [@StatusID]");
					cmd.Where.addInt("@StatusID", _lID);

					Connection.ExecuteStatement(cmd, SQLStatement.StatementType.Update);
				}

				Connection.CommitTrans("CoPOStatus_Save", ref bTransStarted);

				lReturnValue = _lID;

				cmd = null;
			}
			finally
			{
				if (bTransStarted)
				{
					// After a failed insert the ID goes back to zero, so a retry inserts again
					// instead of updating a row that was rolled back.
					if (isInsert)
					{
						_lID = 0;
					}

					Connection.RollbackTrans("CoPOStatus_Save", bTransStarted);
				}
			}

			return lReturnValue;
		}
		#endregion Save

		#region Delete
		/// <summary>
		/// Deletes the specified or current status
		/// </summary>
		/// <returns>
		/// Returns true
		/// </returns>
		public bool Delete(int lStatusID)
		{
			// A positive argument replaces the current ID before deleting. Zero or negative
			// deletes whatever ID is already set. The result is true even if no row matched.
			if (lStatusID > 0)
				ID = lStatusID;

			Connection.Execute("DELETE FROM POStatuses WHERE StatusID = " + ID);

			return true;
		}

		/// <summary>
		/// Deletes the current status
		/// </summary>
		/// <returns>
		/// Returns true
		/// </returns>
		public bool Delete()
		{
			return Delete(0);
		}
		#endregion Delete
		#endregion Public Methods

		#region Public Properties
		/// <summary>
		/// Gets and sets the ID of the status.
		/// </summary>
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
		/// <summary>
		/// Gets and sets the status
		/// </summary>
		public string Status
		{
			get
			{
				return _sStatus;
			}

			set
			{
				_sStatus = value;
			}
		}

		/// <summary>
		/// Gets and sets the description 
		/// </summary>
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

		/// <summary>
		/// Gets and sets the status type flag 
		/// </summary>
		public int TypeFlag
		{
			get
			{
				return _nTypeFlag;
			}

			set
			{
				_nTypeFlag = value;
			}
		}

		/// <summary>
		/// Gets and sets the active 
		/// </summary>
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

		/// <summary>
		/// Gets the IsSystemStatus. This was a system status, so it is never deleteable
		/// </summary>
		public bool IsSystemStatus
		{
			get
			{
				return _bIsSystemStatus;
			}
		}
		#endregion Public Properties
	}
}
