/*
 * Converts dates between the database server's clock, the user's (client) zone and a customer's
 * zone, using biases given in hours from UTC. Construction runs Init, which reads the server's
 * bias from the database clock and caches a "Server" zone with that bias under id 0. The branch's
 * zone replaces it as the default when one is set, and the default then becomes the client zone.
 * CoTimeZone objects are shared through a cache keyed by the id as text. _iKnownZones holds one
 * bit for the client zone and one for the customer zone, and conversions throw when the bit they
 * need is clear.
 */
using System;
using System.Data.SqlClient;
using DG.Resources;
using DG.Utils;
using DG.DB;

namespace DG.EA.BL
{
	[System.Runtime.InteropServices.ProgId("CoTimeZones_NET.CoTimeZones")]
	public class CoTimeZones
	{
		private const string ME_NAME = "CoTimeZones";

		private CoCache _m_oInternalZoneCache = null;

		private CoCache _oInternalZoneCache
		{
			get { if (_m_oInternalZoneCache == null) _m_oInternalZoneCache = new CoCache(); return _m_oInternalZoneCache; }
			set { _m_oInternalZoneCache = value; }
		}

		private double _dblServerBias = 0;

		/// <summary>
		/// Zone id used by ResetClientZone: 0 for the server zone, or the branch's zone once it
		/// loads.
		/// </summary>
		private int _lDefaultZoneID;

		private int _lClientZoneID;
		private CoTimeZone _oClientZone;

		private int _lCustomerID;
		private int _lCustomerZoneID;
		private CoTimeZone _oCustomerZone;

		private const int ZONE_INFO_NONE = 0;
		private const int ZONE_INFO_CUSTOMER = 1;
		private const int ZONE_INFO_CLIENT = 2;

		/// <summary>
		/// A bit set of ZONE_INFO_CLIENT and ZONE_INFO_CUSTOMER. A bit is set only while the
		/// matching CoTimeZone field is non-null.
		/// </summary>
		private int _iKnownZones = 0;

		public CoTimeZones()
		{ // constructor
			Init();
		} // constructor

		// Init() will force a datumtime and clienttimezonecodeid retrieval from the correct
		//   places, and set content.
		public bool Init()
		{
			bool bOut = false;

			_lDefaultZoneID = 0;
			// ObtainServerBias always returns true, so the result comes from ResetClientZone.
			if (ObtainServerBias())
			{
				GetDefaultZone();
				bOut = ResetClientZone();
			}
			return bOut;
		}

		private void GetDefaultZone()
		{
			int lZoneID = 0;
			DG.DB.Results rs = null;
			// Only a branch with a TimeZoneCodeID set yields a row; otherwise the server zone
			// stays the default.
			string sSQL = "SELECT b.TimeZoneCodeID FROM GLBranches b WHERE b.TimeZoneCodeID IS NOT NULL AND b.BranchID = " + DG.Environment.Common.BranchID.ToString();
			
			if (DG.DB.Connection.GetResults(sSQL, out rs))
			{
				lZoneID = rs.FieldValueInt("TimeZoneCodeID");
				DG.DB.Connection.CloseResults(rs);
			}
			else
			{
				DG.DB.Connection.CloseResults(rs);
				return;
			}

			CoTimeZone oZone = new CoTimeZone();

			// The zone enters the cache and becomes the default only when its row loads.
			if (oZone.Load(lZoneID))
			{
				_oInternalZoneCache.WriteValue(oZone.ID.ToString(), oZone);
				_lDefaultZoneID = oZone.ID;
			}
		}

		/// <summary>
		/// Looks up a zone id by a name that matches its display, daylight or standard name, taking
		/// the first match. IDNull is returned when nothing matches. The name is passed as a
		/// parameter, and the finally block closes the results on both paths.
		/// </summary>
		public static int GetIDForNumber (string TimeZone)
        {
			DG.DB.Results rs = null;

			try
			{
				DG.DB.SQLString sSQL = new DG.DB.SQLString();

				sSQL.Append(" SELECT TOP 1 TimeZoneCodeID FROM SHTimeZoneCodes WHERE DisplayName = [@TimeZone] "
							+ " OR DaylightName = [@TimeZone] "
							+ " OR StandardName = [@TimeZone] ");

				sSQL.addString("@TimeZone", TimeZone);

				if (DG.DB.Connection.ExecuteSQLStringWithRs(sSQL, out rs))
					return rs.FieldValueInt("TimeZoneCodeID");
				else
					return DG.DB.Utils.Basic.IDNull;
			}
			finally
			{
				DG.DB.Connection.CloseResults(rs);
			}

		}

        private void CreateServerZone()
		{	
			CoTimeZone oZone = new CoTimeZone();

			// Setting the bias and name this way marks daylight time as not in effect, so the zone
			// always reports the server's bias and the given text.
			oZone.CurrentBias = _dblServerBias;
			oZone.DisplayName = "Server";
			oZone.CurrentName = "You are operating in the same zone as the sql server.";

			// The zone was never loaded, so its ID is 0 and it is cached under "0". FindTimeZone
			// relies on that key.
			_lDefaultZoneID = oZone.ID;

			_oInternalZoneCache.WriteValue(_lDefaultZoneID.ToString(), oZone);
		}

		////////////////////
		// Information that might be necessary to find out
		public int CurrentClientZoneCodeID
		{ // property CurrentClientZoneCodeID
			// Each of these read-only properties returns 0 or false, instead of throwing, when its
			// zone is not known.
			get { if ((_iKnownZones & ZONE_INFO_CLIENT) == ZONE_INFO_CLIENT) return _oClientZone.ID; else return 0; }
		} // property CurrentClientZoneCodeID

		public double CurrentClientZoneBias
		{ // property CurrentClientZoneBias
			get { if ((_iKnownZones & ZONE_INFO_CLIENT) == ZONE_INFO_CLIENT) return _oClientZone.CurrentBias; else return 0; }
		} // property CurrentClientZoneBias

		public int CurrentCustomerZoneCodeID
		{ // property CurrentCustomerZoneCodeID
			get { if ((_iKnownZones & ZONE_INFO_CUSTOMER) == ZONE_INFO_CUSTOMER) return _oCustomerZone.ID; else return 0; }
		} // property CurrentCustomerZoneCodeID

		public double CurrentCustomerZoneBias
		{ // property CurrentCustomerZoneBias
			get { if ((_iKnownZones & ZONE_INFO_CUSTOMER) == ZONE_INFO_CUSTOMER) return _oCustomerZone.CurrentBias; else return 0; }
		} // property CurrentCustomerZoneBias

		public bool CurrentCustomerZoneDST
		{ // property CurrentCustomerZoneDST
			get { if ((_iKnownZones & ZONE_INFO_CUSTOMER) == ZONE_INFO_CUSTOMER) return _oCustomerZone.DaylightIsInEffect; else return false; }
		} // property CurrentCustomerZoneDST

		public double ServerTimezoneBias()
		{
			return _dblServerBias;
		}

		///////////////
		// Core function.
		//
		// After you have your database time, convert it to the correct time option
		// for the current operator and any optional parameters
		//
		public DateTime DBToUI(DateTime dtIn)
		{
			// A null date passes through unchanged. Example: a server bias of -5 and a client bias
			// of +1 give an offset of 6, so a database time of 10:00 shows as 16:00.
			if (DG.DB.Utils.Basic.IsDateNull(dtIn)) return dtIn;

			DateTime dtOut = DG.DB.Utils.Basic.DateNull;

			if ((_iKnownZones & ZONE_INFO_CLIENT) != ZONE_INFO_CLIENT)
			{
				throw new Exception("32768, , Client Time Zone not known!, , ");
			}

			dtOut = AdjustTime(dtIn, GetOffsetFromServer(_oClientZone.CurrentBias));

			return dtOut;
		}

		// use this function only when you want to SEND a date to the database!
		public DateTime UIToDB(DateTime dtIn)
		{
			if (DG.DB.Utils.Basic.IsDateNull(dtIn)) return dtIn;

			DateTime dtOut = DG.DB.Utils.Basic.DateNull;
			if ((_iKnownZones & ZONE_INFO_CLIENT) != ZONE_INFO_CLIENT)
			{
				throw new Exception("32768, , Client Time Zone not known!, , ");
			}

			// The negated offset undoes DBToUI: with the same biases, 16:00 entered goes back to
			// 10:00.
			dtOut = AdjustTime(dtIn, -GetOffsetFromServer(_oClientZone.CurrentBias));

			return dtOut;
		}

		public DateTime UIToCustomer(DateTime dtIn)
		{
			if (DG.DB.Utils.Basic.IsDateNull(dtIn)) return dtIn;

			DateTime dtOut = DG.DB.Utils.Basic.DateNull;

			if ((_iKnownZones & ZONE_INFO_CUSTOMER) != ZONE_INFO_CUSTOMER)
			{
				throw new Exception("32768, , Customer Time Zone not known!, , ");
			}
			// The date is first moved to server time with the client offset, then on to the
			// customer's zone.
			dtOut = InternalDBToCustomer(UIToDB(dtIn));
			return dtOut;
		}

		public DateTime DBToCustomer(DateTime dtIn, int lCustomerTimeZoneCodeID)
		{
			if (DG.DB.Utils.Basic.IsDateNull(dtIn)) return dtIn;

			double dblBias = 0;

			// The zone comes from the cache or the database; id 0 reruns Init and returns the
			// server zone.
			CoTimeZone tz = FindTimeZone(lCustomerTimeZoneCodeID);
			if(tz == null)	throw new ApplicationException("Customer Time Zone not found!");
			dblBias = tz.CurrentBias;

			// Passing an explicit bias skips the current-customer lookup in InternalDBToCustomer.
			return InternalDBToCustomer(dtIn, ref dblBias);
		}

		public DateTime CustomerToDB(DateTime dtIn, int lCustomerTimeZoneCodeID)
		{
			if (DG.DB.Utils.Basic.IsDateNull(dtIn)) return dtIn;

			double dblBias = 0;

			CoTimeZone tz = FindTimeZone(lCustomerTimeZoneCodeID);
			if (tz == null) throw new ApplicationException("Customer Time Zone not found!");
			dblBias = tz.CurrentBias;

			return InternalCustomerToDB(dtIn, ref dblBias);
		}

		////////////////////
		public string ExtendedInformation(DateTime dtIn, bool bCustomerTime, bool bServerTime)
		{
			return ExtendedInformation(dtIn, bCustomerTime, bServerTime, false);
		}

		public string ExtendedInformation(DateTime dtIn, bool bCustomerTime, bool bServerTime, bool bGMT)
		{
			string sOut = string.Empty;

			sOut = "";

			if ((_iKnownZones & ZONE_INFO_CLIENT) == ZONE_INFO_CLIENT)
			{
				// Subtracting the client bias from a UI time gives UTC.
				if (bGMT)
					sOut = sOut + "UTC: " + AdjustTime(dtIn, -_oClientZone.CurrentBias).ToString() + "\r\n";

				if (bServerTime)
					sOut = sOut + Strings.StringGet(ME_NAME, "ServerTime", Ops.GENERAL, Array.Empty<object>()) + " " + UIToDB(dtIn).ToString() + "\r\n";
			}

			if (bCustomerTime && (_iKnownZones & ZONE_INFO_CUSTOMER) == ZONE_INFO_CUSTOMER)
			{
				// This part checks only the customer bit, but the UIToDB call inside it throws if
				// the client zone is unknown.
				sOut = sOut + Strings.StringGet(ME_NAME, "CustomerTime", Ops.GENERAL, Array.Empty<object>()) + " "
					+ InternalDBToCustomer(UIToDB(dtIn)).ToString() + " " + _oCustomerZone.CurrentName;
			}

			return sOut;
		} // public function ExtendedInformation

		public string ExtendedInformation(DateTime dtIn, bool bCustomerTime)
		{
			return ExtendedInformation(dtIn, bCustomerTime, false, false);
		}

		public string ExtendedInformation(DateTime dtIn)
		{
			return ExtendedInformation(dtIn, true, false, false);
		}

		////////////////////
		// Server bias is obtained with a simple query using Getdate() and Getutcdate().
		// This buys us DST independence, since the operating system receiving Getdate() and Getutcdate()
		// will assume responsibility for handling any time change four us.
		private bool ObtainServerBias()
		{
			DG.DB.Results rs = null;
			string sSQL = string.Empty;

			// DateDiff returns different RESULTS depending on what two Dates are switched. 
			// We want Getdate-utcdate

			sSQL = "SELECT Expr=DateDiff(n, GetUTCDate(),GetDate())";

			if (DG.DB.Connection.GetResults(sSQL, out rs))
			{
				// Minutes become hours, so -300 gives -5.0. A failed query leaves the previous
				// bias (0 on first use), and the server zone is created anyway.
				_dblServerBias = rs.FieldValueDouble("Expr") / 60;
			}
			DG.DB.Connection.CloseResults(rs);
			rs = null;

			CreateServerZone();

			return true;
		}

		////////////////////
		// Correct form of these two functions are call ClearClientZone and SetClientZoneCodeID
		// but that's too close to what the VBA names are and it guarantees mistakes
		public bool ResetClientZone()
		{
			// -1 matches no zone id, so OverrideClientZone can't take its early return and always
			// reapplies the default.
			_lClientZoneID = -1;
			return OverrideClientZone(_lDefaultZoneID);
		}

		public bool OverrideClientZone(int lTimeZoneID)
		{
			CoTimeZone oZone = null;

			// Asking for the current client zone again returns true with no lookup.
			if (lTimeZoneID == _lClientZoneID) return true;

			// is zone in cache?
			oZone = (CoTimeZone)_oInternalZoneCache.ReadValue(lTimeZoneID.ToString());

			if (oZone != null)
			{
				_lClientZoneID = lTimeZoneID;
				_oClientZone = oZone;
				oZone = null;
				_iKnownZones |= ZONE_INFO_CLIENT;
				return true;
			}

			oZone = new CoTimeZone();

			// A zone becomes the client zone only if it both loads and is written to the cache.
			if (oZone.Load(lTimeZoneID) && _oInternalZoneCache.WriteValue(lTimeZoneID.ToString(), oZone))
			{
				_lClientZoneID = lTimeZoneID;
				_oClientZone = oZone;
				oZone = null;
				_iKnownZones |= ZONE_INFO_CLIENT;
				return true;
			}

			// On failure the client bit is cleared, so client conversions throw until a zone is
			// set again.
			_lClientZoneID = 0;
			_oClientZone = null;
			_iKnownZones &= ~ZONE_INFO_CLIENT;
			return false;
		}

		public void ClearCustomerZoneInfo()
		{
			_lCustomerID = 0;
			_lCustomerZoneID = 0;
			_oCustomerZone = null;
			_iKnownZones &= ~ZONE_INFO_CUSTOMER;
		}

		/// <summary>
		/// Unlike OverrideClientZone this has no early return; each call looks the zone up through
		/// FindTimeZone.
		/// </summary>
		public bool SetCustomerZoneCodeID(int lTimeZoneID)
		{
			CoTimeZone oZone = null;

			oZone = FindTimeZone(lTimeZoneID);

			if (oZone != null)
			{
				_lCustomerZoneID = lTimeZoneID;
				_lCustomerID = 0;
				_oCustomerZone = oZone;
				oZone = null;
				_iKnownZones |= ZONE_INFO_CUSTOMER;
				return true;
			}

			_lCustomerID = 0;
			_lCustomerZoneID = 0;
			_oCustomerZone = null;
			_iKnownZones &= ~ZONE_INFO_CUSTOMER;
			return false;
		}

		public bool SetCustomerZoneCustomer(int lCustomerID)
		{
			int lTimeZoneID = 0;
			CoTimeZone oZone = null;

			//Result (Integer): 
			//False if we do not find a corresponding Zone

			if (lCustomerID == _lCustomerID) return true;

			// Reads the customer's TimeZoneCodeID. A result of 0 is taken as no zone and clears
			// the customer state.
			lTimeZoneID = Connection.GetSingleDBValueNZInt("TimeZoneCodeID", "ARCustomers", "CustomerID=" + lCustomerID.ToString());
			if (lTimeZoneID != 0)
			{
				oZone = FindTimeZone(lTimeZoneID);
				if (oZone != null)
				{
					_lCustomerZoneID = lTimeZoneID;
					_lCustomerID = 0;
					_oCustomerZone = oZone;
					oZone = null;
					_iKnownZones |= ZONE_INFO_CUSTOMER;
					return true;
				}
			}

			_lCustomerID = 0;
			_lCustomerZoneID = 0;
			_oCustomerZone = null;
			_iKnownZones &= ~ZONE_INFO_CUSTOMER;
			return false;
		}

		/// <summary>
		/// Returns the cached zone, or loads and caches it from ShTimeZoneCodes, or returns null.
		/// Id 0 instead reruns Init, which also recomputes the server bias and resets the client
		/// zone to the default, and then reads the server zone from key "0".
		/// </summary>
		private CoTimeZone FindTimeZone(int lTimeZoneID)
		{
			CoTimeZone oZone = null;

			CoTimeZone oAddZone = null;

			CoTimeZone oOutZone = null;

			//Arguments (IN):
			//lTimeZoneID (Integer):
			// Identifier in ShTimeZoneCodes
			//Result (Object):
			//Nothing, or the requested object.

			oOutZone = null;
			oAddZone = null;

			oZone = (CoTimeZone)_oInternalZoneCache.ReadValue(lTimeZoneID.ToString());

			if (oZone != null)
			{
				oOutZone = oZone;
			}
			else
			{
				// if we don't have a time zone code id yet, assume we're from the past and 
				// do init
				if (lTimeZoneID == 0)
				{
					Init();
					oOutZone = (CoTimeZone)_oInternalZoneCache.ReadValue(lTimeZoneID.ToString());
				}
				else
				{
					oAddZone = new CoTimeZone();

					if (oAddZone.Load(lTimeZoneID))
					{
						if (_oInternalZoneCache.WriteValue(lTimeZoneID.ToString(), oAddZone))
						{
							oOutZone = oAddZone;
						}
					}
				}
			}

			// nothing? then Nothing
			return oOutZone;
		}

		////////////
		///// IMPLEMENTATIONS
		///// Can only be used by the code before you, not by higher order code
		///// Assume that they know what they are doing, since they know that by
		///// implementing this they have to know more about how this all works.



		private System.DateTime InternalDBToCustomer(System.DateTime dtIn, ref double dblCustomerBias)
		{
			// 999999 is the marker the one-argument overload passes to mean the current customer
			// zone. The resolved bias is written back through ref.
			if (dblCustomerBias == 999999)
			{
				if ((_iKnownZones & ZONE_INFO_CUSTOMER) != ZONE_INFO_CUSTOMER)
				{
					throw new Exception("32768, , Customer Time Zone not known!, , ");
				}
				dblCustomerBias = _oCustomerZone.CurrentBias;
			}

			// Example: a customer bias of +2 and a server bias of -5 give +7 hours from server
			// time.
			return AdjustTime(dtIn, GetOffsetFromServer(dblCustomerBias));
		}

		private System.DateTime InternalDBToCustomer(System.DateTime dtIn)
		{
			double dblCustomerBias = 999999;
			return InternalDBToCustomer(dtIn, ref dblCustomerBias);
		}

		private System.DateTime InternalCustomerToDB(System.DateTime dtIn, ref double dblCustomerBias)
		{
			if (dblCustomerBias == 999999)
			{
				if ((_iKnownZones & ZONE_INFO_CUSTOMER) != ZONE_INFO_CUSTOMER)
				{
					throw new Exception("32768, , Customer Time Zone not known!, , ");
				}
				dblCustomerBias = _oCustomerZone.CurrentBias;
			}

			// The negated offset reverses InternalDBToCustomer.
			return AdjustTime(dtIn, -GetOffsetFromServer(dblCustomerBias));
		}

		private System.DateTime InternalCustomerToDB(System.DateTime dtIn)
		{
			double dblCustomerBias = 999999;
			return InternalCustomerToDB(dtIn, ref dblCustomerBias);
		}

		////////////
		///// INFORMATION
		///// Show useful information the big bosses may use for verification or trouble
		///// shooting
		private double ControlPanelOffset()
		{
			// Reads the local machine's zone through the TIME_ZONE_INFORMATION wrapper and divides
			// its Bias by 60.0.
			DG.Utils.operatingsystem.WinBL.TIME_ZONE_INFORMATION tzi;
			int lRValue = 0;

			tzi = new Utils.operatingsystem.WinBL.TIME_ZONE_INFORMATION();
			lRValue = tzi.GetTimeZoneInformation();
			return tzi.Bias / 60.0;
		}

		private bool ControlPanelAdjustForDST()
		{
			bool bOut = false;
			DG.Utils.operatingsystem.WinBL.TIME_ZONE_INFORMATION tzi;
			int lRValue = 0;

			tzi = new Utils.operatingsystem.WinBL.TIME_ZONE_INFORMATION();
			lRValue = tzi.GetTimeZoneInformation();
			if (lRValue == 2)
			{
				if (tzi.DaylightDate.wMonth != 0) bOut = true;
			}
			return bOut;
		}

		public double GetCurrentCustomerOffsetFromServer()
		{
			double dblOut = 0;

			if ((_iKnownZones & ZONE_INFO_CUSTOMER) != ZONE_INFO_CUSTOMER)
			{
				throw new Exception("32768, , Customer Time Zone not known!, , ");
			}

			// This is the same offset that InternalDBToCustomer adds for the current customer.
			dblOut = GetOffsetFromServer(_oCustomerZone.CurrentBias);

			return dblOut;
		}

		public double GetCurrentClientOffsetFromServer()
		{
			double dblOut = 0;

			if ((_iKnownZones & ZONE_INFO_CLIENT) != ZONE_INFO_CLIENT)
			{
				throw new Exception("32768, , Client Time Zone not known!, , ");
			}

			dblOut = GetOffsetFromServer(_oClientZone.CurrentBias);

			return dblOut;
		}

		private double GetOffsetFromServer(double dblOffsetFromGMT)
		{
			// Biases are hours from UTC, so a zone's offset from the server is its bias minus the
			// server's.
			return dblOffsetFromGMT - _dblServerBias;
		}

		private System.DateTime AdjustTime(System.DateTime dtIn, double dblOffset)
		{
			try
			{
				// AddHours keeps fractional hours, so an offset of 5.5 moves the time by 5 h 30
				// min. If the result would fall outside DateTime's range, AddHours throws and the
				// current local time is returned.
				return dtIn.AddHours(dblOffset);
			}
			catch
			{
				return DateTime.Now;
			}
		}
	}
}
