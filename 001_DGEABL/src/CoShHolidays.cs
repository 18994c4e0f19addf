/*
 * Holds the holiday entries of one service hour code, which are the rows of ShServiceHours whose
 * DayOfWeek is NULL, each turned into a CoShDay. Load replaces the collection with the stored rows
 * in date order, and callers edit it through the indexer, add and Remove. Save writes it back by
 * deleting every holiday row of the code and inserting one row per entry, inside a single
 * transaction. Entries from Create are not part of the collection until they are passed to add.
 */
using DG.DB;
using DG.Resources;
using DG.Utils;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.InteropServices;

namespace DG.EA.BL
{
	/// <summary>
	///   Control collection used to hold shServiceHours entries 
	///      that contain attributes for the Holidays Setup dialog
	/// </summary>
	[ProgId("CoShHolidays_NET.CoShHolidays")]
	public class CoShHolidays
	{
		private int _lServiceHourCodeID = DB.Utils.Basic.IDNull;
		private CoCollection<CoShDay> _m_cHolidays;
		private const string ME_NAME = "CoShHolidays";
		/// <summary>
		/// Created on first access, so the indexer, Count and add work even before Load or Clear
		/// has run.
		/// </summary>
		private CoCollection<CoShDay> _cHolidays {
			get {
				if (_m_cHolidays == null) {
					_m_cHolidays = new CoCollection<CoShDay>();
				}
				return _m_cHolidays;
			}
			set => _m_cHolidays = value;
		}

		internal void Load(int ServiceHourCodeID)
		{
			_lServiceHourCodeID = ServiceHourCodeID;
			string sSQL = "SELECT DayID, [Open], DateOfHoliday, [Description], OpeningTime,ClosingTime " +
				                               "FROM ShServiceHours " +
				                              "WHERE DayOfWeek IS NULL " +
				                                "AND ServiceHourCodeID = " + _lServiceHourCodeID + " " +
				                              "ORDER BY DateOfHoliday";

			Results objRS = null;
			CoShDay objDay = null;

			// The collection is replaced before reading, so entries from an earlier Load or add do
			// not survive.
			Clear();

			if ( Connection.GetResults(sSQL, out objRS) )
			{
				while (objRS.HasMoreRecords())
				{
					objDay = new CoShDay();
					objDay.bOpen = objRS.NZFieldValueBool("Open");
					objDay.iDayID = objRS.FieldValueInt("DayID");
					objDay.strDescription = objRS.NZFieldValueString("Description");
					objDay.dtDate = objRS.NZFieldValueDateTime("DateofHoliday");
					objDay.dtOpenTime = objRS.NZFieldValueDateTime("OpeningTime");
					objDay.dtCloseTime = objRS.NZFieldValueDateTime("ClosingTime");

					objRS.MoveNext();
					_cHolidays.Add(objDay);
				}
			}
			Connection.CloseResults(objRS);
		}

		public void Clear()
		{
			_cHolidays = new CoCollection<CoShDay>();
		}

		public CoShDay this[int i]
		{
			get => _cHolidays[i];
		}

		public void Remove(int vIndex)
		{
			_cHolidays.Remove(vIndex);
		}

		public CoShDay Create()
		{
			return new CoShDay();
		}

		public int Count()
		{
			return _cHolidays.Count;
		}

		public void add(CoShDay Day)
		{
			_cHolidays.Add(Day);
		}

		/// <summary>
		/// Inside Save this runs after BeginTrans, so a failed insert also rolls back the delete;
		/// called on its own it runs without a transaction.
		/// </summary>
		public void Delete(int lServiceHourCodeID)
		{
			string saySQL;
			saySQL = "DELETE shServiceHours " +
				"WHERE ServiceHourCodeID = " + lServiceHourCodeID + " " + 
				"AND DayOfWeek IS NULL";
			Connection.Execute(saySQL);
		}

		/// <summary>
		/// The code is passed by ref but never reassigned here; it becomes the held code used for
		/// the inserts.
		/// </summary>
		public void Save(ref int lServiceHourCodeID)
		{
			string strSQL = string.Empty;
			bool bStarted = false;

			try {
				_lServiceHourCodeID = lServiceHourCodeID;

				Connection.BeginTrans("CoShHolidays_Save", ref bStarted);

				Delete(lServiceHourCodeID);

				for (int i = 0; i < _cHolidays.Count; i++)
				{
					CoShDay obj = _cHolidays[i];
					strSQL = "INSERT INTO shServiceHours (" +
						"ServiceHourCodeID, [Open], DateOfHoliday, OpeningTime, " +
						"ClosingTime, [Description]) VALUES (";
					strSQL += _lServiceHourCodeID + ", ";
					// Closed days get 0 and NULL opening and closing times; open days store times
					// as 24-hour HH:mm, so 1:30 PM becomes '13:30'.
					if (obj.bOpen)
					{
						strSQL += "1, ";
					}
					else
					{
						strSQL += "0, ";
					}
					// The date is written as M/d/yyyy with the invariant culture, so the text does
					// not depend on the machine's regional settings.
					strSQL += "'" + obj.dtDate.ToString("M/d/yyyy", CultureInfo.InvariantCulture) + "', ";
					if (obj.bOpen)
					{
						strSQL += "'" + obj.dtOpenTime.ToString("HH:mm", CultureInfo.InvariantCulture) + "', ";
						strSQL += "'" + obj.dtCloseTime.ToString("HH:mm", CultureInfo.InvariantCulture) + "', ";
					}
					else
					{
						strSQL += "NULL, NULL, ";
					}
					// The description goes through SQLQuotedString to be quoted for the statement.
					strSQL += DB.Utils.Basic.SQLQuotedString(obj.strDescription) + ")";
					Connection.Execute(strSQL);
				}

				Connection.CommitTrans("CoShHolidays_Save", ref bStarted);
			} finally {

				if (bStarted) {
					Connection.RollbackTrans("CoShHolidays_Save", bStarted);
				}
			}
		}
	}
}
