/*
 * Holds one row of ShTimeZoneTransitions, which gives the month, weekday occurrence, hour and
 * minute at which daylight time starts and at which standard time returns. IsWithinDSTRightNow
 * turns both rules into local DateTime values for the current year and tests the current local
 * time against them.
 */
using System;
using System.Data.SqlClient;
using DG.DB;

namespace DG.EA.BL
{
	[System.Runtime.InteropServices.ProgId("CoTimeZoneTransitionCode_NET.CoTimeZoneTransitionCode")]
	public class CoTimeZoneTransitionCode
	{
		private const string ME_NAME = "CoTimeZoneTransitionCode";

		private int _lTimeZoneTransitionID;
		private string _sName = string.Empty;
		private string _sDescription = string.Empty;
		private int _lStandardMonth;
		private int _lStandardDayOfWeek;
		private int _lStandardDay;
		private int _lStandardHour;
		private int _lStandardMinute;
		private int _lDaylightMonth;
		private int _lDaylightDayOfWeek;
		private int _lDaylightDay;
		private int _lDaylightHour;
		private int _lDaylightMinute;
		private string _sCreatorID = string.Empty;
		private string _sUpdatorID = string.Empty;
		private DateTime _dtCreateDate = DG.DB.Utils.Basic.DateNull;
		private DateTime _dtLastUpdate = DG.DB.Utils.Basic.DateNull;

		public bool Load(int lTransitionID)
		{
			bool bOut = false;
			string sSQL = string.Empty;
			DG.DB.Results rs = null;

			bOut = false;

			sSQL = "SELECT * From ShTimeZoneTransitions Where TimeZoneTransitionID = " + lTransitionID.ToString();

			if (DG.DB.Connection.GetResults(sSQL, out rs))
			{
				_lTimeZoneTransitionID = rs.FieldValueInt("TimeZoneTransitionID");
				_sName = rs.FieldValueString("Name");
				_sDescription = rs.FieldValueString("Description");
				_lStandardMonth = rs.FieldValueInt("StandardMonth");
				_lStandardDayOfWeek = rs.FieldValueInt("StandardDayOfWeek");
				_lStandardDay = rs.FieldValueInt("StandardDay");
				_lStandardHour = rs.FieldValueInt("StandardHour");
				_lStandardMinute = rs.FieldValueInt("StandardMinute");
				_lDaylightMonth = rs.FieldValueInt("DaylightMonth");
				_lDaylightDayOfWeek = rs.FieldValueInt("DaylightDayOfWeek");
				_lDaylightDay = rs.FieldValueInt("DaylightDay");
				_lDaylightHour = rs.FieldValueInt("DaylightHour");
				_lDaylightMinute = rs.FieldValueInt("DaylightMinute");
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

		public bool IsWithinDSTRightNow()
		{
			bool bOut = false;
			DateTime dtTime = DateTime.Now;

			// Both ends are excluded, so at the exact start or end instant the result is false.
			if (dtTime > BeginDaylightRange() && dtTime < EndDaylightRange()) bOut = true;

			return bOut;
		}

		private DateTime BeginDaylightRange()
		{ // function BeginDaylightRange()
			return TransitionTime(_lDaylightMonth, _lDaylightDay, _lDaylightDayOfWeek, _lDaylightHour, _lDaylightMinute);
		} // function BeginDaylightRange()

		private DateTime EndDaylightRange()
		{ // function EndDaylightRange()
			return TransitionTime(_lStandardMonth, _lStandardDay, _lStandardDayOfWeek, _lStandardHour, _lStandardMinute);
		} // function EndDaylightRange()

		private System.DateTime TransitionTime(int lMonth, int lDay, int lDayOfWeek, int lHour, int lMinute)
		{ // function TransitionTime()
			// The year always comes from the current clock, so the range is rebuilt on each call.
			return CalculateTransitionTime(DateTime.Now.Year, lMonth, lDay, lDayOfWeek, lHour, lMinute);
		} // function TransitionTime()

		/// <summary>
		/// Walks forward from the first day of the month to the requested occurrence of the
		/// weekday, then adds the time of day. Example: month 3, occurrence 2 and dayofweek 0
		/// (Sunday in System.DayOfWeek) finds the first Sunday of month 3, steps one day, finds the
		/// next Sunday, and returns that second Sunday plus the hour and minute.
		/// </summary>
		internal System.DateTime CalculateTransitionTime(int year, int month, int occurrence, int dayofweek, int hour, int minute)
		{ // function CalculateTransitionTime()
			DateTime dt = new DateTime(year, 1, 1); // Jan 1

			dt = dt.AddMonths(month - 1);

			// With an occurrence of 0 or less the loop doesn't run, and the first day of the month
			// is used as it is.
			for (int i = 0; i < occurrence; i++)
			{
				// Stepping one day first keeps a date already on the weekday from matching again.
				if (i > 0) dt = dt.AddDays(1);

				while ((int)dt.DayOfWeek != dayofweek)
				{
					dt = dt.AddDays(1);
				}
			}

			dt = dt.AddHours(hour);
			dt = dt.AddMinutes(minute);

			return dt;
		} // function CalculateTransitionTime()
	}
}
