/*
 * Holds one row of ShTimeZoneCodes, loaded either by its own id or through a customer's
 * TimeZoneCodeID, and reports the name and bias that apply right now. Whether daylight time
 * applies is worked out on the first request through CoTimeZoneTransitionCode for the row's
 * transition id. The answer is then kept in two flags for the rest of the instance's life. The
 * CurrentName and CurrentBias setters build a zone by hand: they overwrite the standard values and
 * fix daylight time as not in effect, so later reads return what was set.
 */
using System;
using System.Data.SqlClient;
using DG.DB;

namespace DG.EA.BL
{
	[System.Runtime.InteropServices.ProgId("CoTimeZone_NET.CoTimeZone")]
	public class CoTimeZone
	{
		private const string ME_NAME = "CoTimeZone";

		private string _sDisplayName = string.Empty;

		private int _lTimeZoneCodeID;
		private int _lWindowsTZIndex;
		private string _sStandardName = string.Empty;
		private int _lStandardBias;
		private bool _bUsesDST;
		private string _sDaylightName = string.Empty;
		private int _lDaylightBias;
		private int _lTimeZoneTransitionID;
		private bool _bActive;
		private string _sCreatorID = string.Empty;
		private string _sUpdatorID = string.Empty;
		private DateTime _dtCreateDate = DG.DB.Utils.Basic.DateNull;
		private DateTime _dtLastUpdate = DG.DB.Utils.Basic.DateNull;

		/// <summary>
		/// The first flag says whether the second already holds the answer. Together they keep
		/// DaylightIsInEffect from querying the transition table more than once.
		/// </summary>
		bool _bDaylightEffectIsKnown = false;
		bool _bKnownDaylightEffect = false;

		public int ID
		{
			get { return _lTimeZoneCodeID; }
		}

		public string DisplayName
		{
			get { return _sDisplayName; }
			set { _sDisplayName = value; }
		}

		public string CurrentName
		{
			get
			{
				if (DaylightIsInEffect)
					return _sDaylightName;
				else
					return _sStandardName;
			}
			set
			{
				_bDaylightEffectIsKnown = true;
				_bKnownDaylightEffect = false;
				_sStandardName = value;
			}
		}

		public bool DaylightIsInEffect
		{
			get
			{
				bool bKnown = false;

				bKnown = false;

				// A zone without DST returns false without touching the flags or the database.
				if (_bUsesDST)
				{
					if (_bDaylightEffectIsKnown)
					{
						bKnown = _bKnownDaylightEffect;
					}
					else
					{
						CalculateDaylightEffectThisYear();
						bKnown = _bKnownDaylightEffect;
					}
				}
				return bKnown;
			}
		}

		public double CurrentBias
		{
			get
			{
				double dblOut = 0;

				if (DaylightIsInEffect)
					dblOut = _lDaylightBias;
				else
					dblOut = _lStandardBias;
				// The stored bias is divided by 60, so -300 gives -5.0. The setter multiplies back
				// and rounds to a whole number, so 5.5 is stored as 330.
				return dblOut / 60;
			}
			set
			{
				_bDaylightEffectIsKnown = true;
				_bKnownDaylightEffect = false;
				_lStandardBias = Convert.ToInt32(value * 60);
			}
		}

		public bool Load(int lTimeZoneID)
		{
			bool bOut = false;
			string sSQL = string.Empty;
			DG.DB.Results rs = null;

			bOut = false;

			sSQL = "SELECT * From ShTimeZoneCodes Where TimeZoneCodeID = " + lTimeZoneID.ToString();

			// Returns false and leaves every field unchanged when no row matches.
			if (DG.DB.Connection.GetResults(sSQL, out rs))
			{
				_lTimeZoneCodeID = rs.FieldValueInt("TimeZoneCodeID");
				_lWindowsTZIndex = rs.FieldValueInt("WindowsTZIndex");
				_sDisplayName = rs.FieldValueString("DisplayName");
				_sStandardName = rs.FieldValueString("StandardName");
				_lStandardBias = rs.FieldValueInt("StandardBias");
				_bUsesDST = rs.FieldValueBool("UsesDST");
				_sDaylightName = rs.FieldValueString("DaylightName");
				_lDaylightBias = rs.FieldValueInt("DaylightBias");
				_lTimeZoneTransitionID = rs.NZFieldValueInt("TimeZoneTransitionID");
				_bActive = rs.FieldValueBool("Active");
				_sCreatorID = rs.FieldValueString("CreatorID");
				_sUpdatorID = rs.FieldValueString("UpdatorID");
				_dtCreateDate = rs.FieldValueDateTime("CreateDate");
				_dtLastUpdate = rs.FieldValueDateTime("LastUpdate");

				bOut = true;
			}
			DG.DB.Connection.CloseResults(rs);
			rs = null;
			return bOut;
		}

		public bool LoadFromCustomer(int lCustomerID)
		{
			bool bLoadFromCustomer = false;
			string sSQL = string.Empty;
			DG.DB.Results rs = null;

			bLoadFromCustomer = false;

			// The inner join goes through the customer's TimeZoneCodeID, so an unknown customer,
			// or one with no zone set, gives false.
			sSQL = "SELECT tz.* FROM ARCustomers c INNER JOIN SHTimeZoneCodes tz ON c.TimeZoneCodeID = tz.TimeZoneCodeID WHERE c.CustomerID = " + lCustomerID.ToString();

			if (DG.DB.Connection.GetResults(sSQL, out rs))
			{
				_lTimeZoneCodeID = rs.FieldValueInt("TimeZoneCodeID");
				_lWindowsTZIndex = rs.FieldValueInt("WindowsTZIndex");
				_sDisplayName = rs.FieldValueString("DisplayName");
				_sStandardName = rs.FieldValueString("StandardName");
				_lStandardBias = rs.FieldValueInt("StandardBias");
				_bUsesDST = rs.FieldValueBool("UsesDST");
				_sDaylightName = rs.FieldValueString("DaylightName");
				_lDaylightBias = rs.FieldValueInt("DaylightBias");
				_lTimeZoneTransitionID = rs.NZFieldValueInt("TimeZoneTransitionID");
				_bActive = rs.FieldValueBool("Active");
				_sCreatorID = rs.FieldValueString("CreatorID");
				_sUpdatorID = rs.FieldValueString("UpdatorID");
				_dtCreateDate = rs.FieldValueDateTime("CreateDate");
				_dtLastUpdate = rs.FieldValueDateTime("LastUpdate");

				bLoadFromCustomer = true;
			}
			DG.DB.Connection.CloseResults(rs);
			rs = null;
			return bLoadFromCustomer;
		}

		/// <summary>
		/// Throws ApplicationException when the transition row can't be loaded. The known flag then
		/// stays false, so the next read tries again.
		/// </summary>
		private void CalculateDaylightEffectThisYear()
		{
			CoTimeZoneTransitionCode TransitionInfo = null;

			_bKnownDaylightEffect = false;

			TransitionInfo = new CoTimeZoneTransitionCode();
			if (TransitionInfo.Load(_lTimeZoneTransitionID))
			{
				if (TransitionInfo.IsWithinDSTRightNow())
					_bKnownDaylightEffect = true;
			}
			else
				throw new ApplicationException("Can't load Timezone DST Transition Information.");
			_bDaylightEffectIsKnown = true;
		}
	}
}
