using DG.DB;
using DG.DB.Utils;
using DG.EA.BL;
using static DG.Utils.Consts;

namespace DG.Environment
{
	public static class eAutomate
	{
		/// <summary>
		/// Settable by any caller; nothing here works it out.
		/// </summary>
		private static DGTriState _iMapPointInstalled = DGTriState.Old;
		private static bool _bAgentLoaded = false;
		private static CoShAgent _objAppUserAgent = null;
		private static CoTimeZones _TimeZones = null;

		public static DGTriState MapPointInstalled
		{
			get { return _iMapPointInstalled; }
			set { _iMapPointInstalled = value; }
		}

		public static CoTimeZones TimeZones
		{
			get
			{
				// Created lazily on first read; not thread-safe, so two threads may each make one.
				if (_TimeZones == null)
				{
					_TimeZones = new CoTimeZones();
				}
				return _TimeZones;
			}
			set
			{
				_TimeZones = value;
			}
		}

		public static string WebUserName
		{
			get
			{
                return (Core.GetCoSystemRegValueString("WebUserName"));
			}
		}

		/// <summary>
		/// Read from system settings on each access and not cached.
		/// </summary>
		public static string WebAdminUserPassword
		{
			get
			{
                return (Core.GetCoSystemRegValueString("WebAdminUserPassword"));
			}
		}

		public static string WebRegUserPassword
		{
			get
			{
                return (Core.GetCoSystemRegValueString("WebRegUserPassword"));
			}
		}

		/// <summary>
		/// The agent for the current user is looked up only once per process, so a later change of
		/// user or of agent records is not picked up.
		/// </summary>
		private static CoShAgent AppUserAgent_Obj
		{
			get // get app user agent info, if user is an purchaser/accountexec/ersonnel then return that info
			{
				int lAgentID = 0;

                if (!_bAgentLoaded)
                {
                    lAgentID = Connection.GetSingleDBValueNZInt("AgentID", "ShAgents", "UserID = " + Basic.SQLQuotedString(Common.AppUserName));

                    // With no agent the null result is cached too, and every role property then
                    // returns 0 or "".
                    if (lAgentID > 0)
                    {
                        _objAppUserAgent = new CoShAgent();
                        _objAppUserAgent.Load(lAgentID);
                    }

                    _bAgentLoaded = true;
                }

                return _objAppUserAgent;
			}
		}

		public static int AppUserPurchaserID
		{
			get // get app user purchaser, if user is an purchaser then return aginInformation
			{
				// The getter call loads the agent first; the field is read only after that.
				if (AppUserAgent_Obj != null && _objAppUserAgent.ActivePurchaser)
					return _objAppUserAgent.AgentID;
				else
					return 0;
			}
		}

		public static int AppUserEmployeeID
		{
			get // get app user employee, if user is an employee then return aginInformation
			{
				if (AppUserAgent_Obj != null && _objAppUserAgent.ActiveEmployee)
					return _objAppUserAgent.AgentID;
				else
					return 0;
			}
		}

		public static string AppUserEmployeeNumber
		{
			get // get app user employee number, if user is an employee then return aginInformation
			{
				if (AppUserAgent_Obj != null && _objAppUserAgent.ActiveEmployee)
					return _objAppUserAgent.AgentNumber;
				else
					return "";
			}
		}

		public static int AppUserSalesRepID
		{
			get // get app user sales rep, if user is an salesrep then return aginInformation
			{
				if (AppUserAgent_Obj != null && _objAppUserAgent.ActiveSalesRep)
					return _objAppUserAgent.AgentID;
				else
					return 0;
			}
		}

		public static int AppUserTechnicianID
		{
			get // get app user technician, if user is an technician then return aginInformation
			{
				if (AppUserAgent_Obj != null && _objAppUserAgent.ActiveTechnician)
					return _objAppUserAgent.AgentID;
				else
					return 0;
			}
		}

		public static int AppUserAgentID
		{
			get // get app user agent info
			{
				if (AppUserAgent_Obj != null)
					return _objAppUserAgent.AgentID;
				else
					return 0;
			}
		}
	}
}
