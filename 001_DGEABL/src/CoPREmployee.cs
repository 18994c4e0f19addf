/*
 * Holds one payroll employee row from PREmployees, keyed by the same number as its agent. Load
 * fills the fields either with defaults (through InitNew) or from a result row (through InitData).
 * The properties expose and change those fields, with the agent object looked up lazily through
 * CoSh. Save writes everything back as an insert or an update inside a transaction. Throughout,
 * the object counts as new while _lngEmployeeID is 0; once Save succeeds that ID is set, and from
 * then on the agent can no longer be changed.
 */
using System;
using System.Data;

using DG.Utils;
using DG.Utils.Obsolete.Conversion;
using DG.DB;
using DG.DB.Utils;

namespace DG.EA.BL
{
	using DG.Environment;
	[System.Runtime.InteropServices.ProgId("CoPREmployee_NET.CoPREmployee")]
	public class CoPREmployee
	{
		private const string ME_NAME = "CoPREmployee";
		/// <summary>
		/// Created on first use of AgentID_Obj and then reused for later agent lookups.
		/// </summary>
		private CoSh _objSH;

		/// <summary>
		/// 0 means the row has not been saved yet; Save and both agent setters branch on it.
		/// </summary>
		private int _lngEmployeeID;
		private int _lngAgentID;				// FK (EA Agent)
		private int _lngDeptID;				// FK
		private currency _curPayRate = 0;
		private currency _curBurdenRate = 0;
		private bool _blnAllowTCExport;
		private string _strRemarks = string.Empty;
		private bool _blnActive;

		/// <summary>
		/// Cached agent for _lngAgentID; it is cleared when the ID changes and refilled by
		/// AgentID_Obj.
		/// </summary>
		private CoShAgent _objAgentID;			// LAZZY

		#region Private Methods

		/// <summary>
		/// A null RS gives the defaults for a new employee, with export and active both on;
		/// otherwise every field comes from the current row.
		/// </summary>
		private void Load(Results RS) 
		{
			if (RS == null)
			{
				_lngEmployeeID = 0;
				_lngAgentID = 0;
				_lngDeptID = 0;
				_curPayRate = 0;
				_curBurdenRate = 0;
				_blnAllowTCExport = true;
				_strRemarks = "";
				_blnActive = true;
			}
			else
			{
				_lngEmployeeID = RS.FieldValueInt("EmployeeID");
				// Employee and agent share one ID, so the agent of a stored employee is its own
				// EmployeeID.
				_lngAgentID = _lngEmployeeID;
				_lngDeptID = RS.NZFieldValueInt("DeptID");
				_curPayRate = RS.FieldValueCurrency("PayRate");
				_curBurdenRate = RS.FieldValueCurrency("BurdenRate");
				// The flag columns are read as numbers, so any nonzero value such as 1 or -1
				// becomes true.
				_blnAllowTCExport = Convert.ToDouble(RS.FieldValue("AllowTCExport")) != 0;
				_strRemarks = ConvertNull.Zns(RS.FieldValueString("Remarks"));
				_blnActive = Convert.ToDouble(RS.FieldValue("Active")) != 0;
			}
		}

		# endregion Private Methods

		internal void InitNew()
		{
			this.Load(null);
		}

		internal void InitData(Results RS)
		{
			this.Load(RS);
		}

		#region Public Properties
		public int ID
		{
			get { return _lngEmployeeID; }
		}

		public string TextID
		{
			get 
			{
				if (this.AgentID_Obj != null)
					return this.AgentID_Obj.TextID;
				else 
					return "";
			}
		}
		
		public string Description
		{
			get
			{
				if (this.AgentID_Obj != null)
					return this.AgentID_Obj.Description;
				else 
					return "";
			}
		}

		public int EmployeeID 
		{
			get
			{
				return _lngEmployeeID;
			}
		}

		public int AgentID 
		{
			get
			{
				return _lngAgentID;
			}
			set
			{
				// Only a new employee may pick its agent, because the agent ID becomes the row key
				// on insert.
				if (_lngEmployeeID != 0)
					throw new ApplicationException("AgentID cannot be changed on update.");

				if (_lngAgentID != value)
				{
					_lngAgentID = value;
					// Drops the cached agent so that AgentID_Obj looks up the new one.
					_objAgentID = null;
				}
			}
		}

		public CoShAgent AgentID_Obj
		{
			get 
			{
				if (_objSH == null)
					_objSH = new CoSh();
				
				// No lookup happens for agent 0, so TextID and Description then return empty
				// strings.
				if (_lngAgentID !=0 && _objAgentID == null)
					_objAgentID = _objSH.Agents[_lngAgentID];
				
				return _objAgentID;
			}
			set
			{
				if (_lngEmployeeID != 0)
					throw new ApplicationException("AgentID cannot be changed on update.");

				// Keeps the ID in step with the object, with null meaning agent 0.
				_objAgentID = value;
				if (_objAgentID == null)
					_lngAgentID = 0;
				else
					_lngAgentID = _objAgentID.AgentID;
			}
		}

		public int DeptID 
		{
			get
			{
				return _lngDeptID;
			}
			set
			{
				_lngDeptID = value;
			}
		}

		public currency PayRate 
		{
			get
			{
				return _curPayRate;
			}
			set
			{
				_curPayRate = value;
			}
		}

		public currency BurdenRate 
		{
			get
			{
				return _curBurdenRate;
			}
			set
			{
				_curBurdenRate = value;
			}
		}

		public bool AllowTCExport 
		{
			get
			{
				return _blnAllowTCExport;
			}
			set
			{
				_blnAllowTCExport = value;
			}
		}

		public string Remarks 
		{
			get
			{
				return _strRemarks;
			}
			set
			{
				_strRemarks = value;
			}
		}

		public bool Active
		{
			get
			{
				return _blnActive;
			}
			set
			{
				_blnActive = value;
			}
		}
		#endregion Public Properties

		#region Public Methods
		public void Save()
		{
            bool blnBeganTrans = false;
			int lngProcessID = 0;
			SQLStatement objStatement = null;
	
			try	
			{
				if (_lngAgentID == 0)
					throw new ApplicationException("AgentID cannot be 0.");

				// Which rights are checked depends on whether this is an insert or an update, and
				// the check runs before any transaction begins.
				if (_lngEmployeeID == 0)
					DG.DB.Utils.Core.CheckRights("PREmployees", DG.DB.Utils.Core.CO_RIGHTS_ENUM.eAdd);
				else
					DG.DB.Utils.Core.CheckRights("PREmployees", DG.DB.Utils.Core.CO_RIGHTS_ENUM.eUpdate);

				objStatement = new SQLStatement();
				objStatement.Reset("PREmployees");
				objStatement.addZNInt("DeptID", _lngDeptID);
				objStatement.addCurrency("PayRate", _curPayRate);
				objStatement.addCurrency("BurdenRate", _curBurdenRate);
				objStatement.addBool("AllowTCExport", _blnAllowTCExport);
				objStatement.addString("Remarks", _strRemarks);
				objStatement.addBool("Active", _blnActive);
 			  	objStatement.addString("UpdatorID", Common.AppUserName);

		  		// The flag set here is what the finally block tests before rolling back.
		  		Connection.BeginTrans(ME_NAME + ".Save", ref blnBeganTrans);

				if (_lngEmployeeID == 0)
				{
					// On insert the new row's EmployeeID is the agent ID, so agent 42 becomes
					// employee 42.
					lngProcessID = _lngAgentID;
					objStatement.addInt("EmployeeID", lngProcessID);
					objStatement.addString("CreatorID", Common.AppUserName);
					Connection.ExecuteStatement(objStatement, DB.SQLStatement.StatementType.eInsert, false);
				}
				else
				{
					lngProcessID = _lngEmployeeID;
					// Only updates stamp LastUpdate with the server time and restrict the
					// statement to the existing row.
					objStatement.addPreparedString("LastUpdate", "GETDATE()");
					objStatement.Where.Append("EmployeeID=[@EmployeeID]");
					objStatement.Where.addInt("@EmployeeID", lngProcessID);
					Connection.ExecuteStatement(objStatement, DB.SQLStatement.StatementType.eUpdate);
				}

				Connection.CommitTrans(ME_NAME + ".Save", ref blnBeganTrans);
		
				objStatement = null;
				// Set only after the commit, so a failed save leaves a new object still new.
				_lngEmployeeID = lngProcessID;
			}
			finally
			{
				// Reached on every exit; it rolls back if the flag is still set, for example after
				// an exception between begin and commit.
				if (blnBeganTrans == true) 
				{ 
					Connection.RollbackTrans(ME_NAME + ".Save", blnBeganTrans);
				}
			}
		}
		#endregion Public Methods
	}
}
