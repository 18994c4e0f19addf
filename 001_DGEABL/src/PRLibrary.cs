/*
 * Records employee time cards in PRTimeCards, tracks each employee's open card in PREmployees, and
 * exports a batch of cards to a tab-delimited TIMEACT file. Clocking in inserts a card and stores
 * its new ID on the employee row. Clocking out reads that ID back, stamps TimeOut on the card, and
 * sets the employee's card and department columns to 0. The add, load, update and remove methods
 * work directly on a CoPRTimeCard or its ID. Every writing method wraps its statements in
 * BeginTrans and CommitTrans under its own name, and its finally block calls RollbackTrans while
 * the ref flag is still true.
 */
using DG.DB;
using DG.DB.Utils;
using DG.Utils;
using System;
using System.IO;

namespace DG.EA.BL
{
	internal class PRLibrary
	{
		private const string ME_NAME = "PRLibrary";

		/// <summary>
		/// Opens a card and links it to the employee in one transaction, so PR_ClockOut can later
		/// find the card through PREmployees.TimeCardID.
		/// </summary>
		public static void PR_ClockIn(int lEmployeeID, int lDeptID, int lActivityCodeID)
		{
			// Set through ref by BeginTrans and CommitTrans; the finally block rolls back only
			// while this is true.
			bool blnTransactionExternal = false;

			int lTimeCardID = 0;

			try
			{
				DG.DB.Connection.BeginTrans("PR_ClockIn", ref blnTransactionExternal);

				SQLStatement objStatement = new SQLStatement();

				// Insert new time card
				objStatement.Reset("PRTimeCards");
				// TimeIn comes from the database clock and TimeOut starts as NULL, which leaves
				// the card open until PR_ClockOut stamps it.
				objStatement.addPreparedString("TimeIn", "GETDATE()");
				objStatement.addPreparedString("TimeOut", "NULL");
				objStatement.addInt("EmployeeID", lEmployeeID);
				objStatement.addZNInt("DeptID", lDeptID);
				objStatement.addInt("ActivityCodeID", lActivityCodeID);
				// An empty Batch makes the card eligible for PR_ExportTCtoQB, which stamps only
				// cards whose Batch is ''.
				objStatement.addString("Batch", "");
				objStatement.addString("CreatorID", DG.Environment.Common.AppUserName);
				objStatement.addString("UpdatorID", DG.Environment.Common.AppUserName);
				// The insert's return value is kept as the new card's ID and written to the
				// employee row by the next statement.
				lTimeCardID = DG.DB.Connection.ExecuteStatement(objStatement, DG.DB.SQLStatement.StatementType.stInsert);

				// Update last time card for employee
				objStatement.Reset("PREmployees");
				objStatement.addInt("TimeCardID", lTimeCardID);
				objStatement.addZNInt("ClockedInDeptID", lDeptID);
				objStatement.addString("UpdatorID", DG.Environment.Common.AppUserName);
				objStatement.addPreparedString("LastUpdate", "GETDATE()");
				objStatement.Where.Append("EmployeeID=[@EmployeeID]");
				objStatement.Where.addInt("@EmployeeID", lEmployeeID);
				DG.DB.Connection.ExecuteStatement(objStatement, DG.DB.SQLStatement.StatementType.stUpdate);

				DG.DB.Connection.CommitTrans("PR_ClockIn", ref blnTransactionExternal);
			}
			finally
			{
				// Reached after success or after an exception; the flag decides whether the work
				// is rolled back.
				if (blnTransactionExternal)
				{
					DG.DB.Connection.RollbackTrans("PR_ClockIn", blnTransactionExternal);
				}
			}
		}		

		/// <summary>
		/// Closes whatever card PREmployees points at, then clears the employee's link regardless
		/// of whether a card was found.
		/// </summary>
		public static void PR_ClockOut(int lEmployeeID, int lDeptID)
		{
			Results objResults = null;
			int lTimeCardID = 0;
			DateTime dteTimeIn = Basic.DateNull;
			bool blnTransactionExternal = false;

			try
			{
				// Get lasted timecard for employee
				DG.DB.SQLString strSQL = new DG.DB.SQLString();
				strSQL.Append(" SELECT e.TimeCardID " +
					" FROM PREmployees e " +
					" WHERE e.EmployeeID = [@EmployeeID] ");
				strSQL.addInt("@EmployeeID", lEmployeeID);
				// With no employee row, lTimeCardID stays 0 and the card update below is skipped.
				if (DG.DB.Connection.ExecuteSQLStringWithRs(strSQL, out objResults))
				{
					lTimeCardID = objResults.NZFieldValueInt("TimeCardID");
				}
				DG.DB.Connection.CloseResults(objResults);

				// The lookup above runs before the transaction starts; only the two updates are
				// inside it.
				DG.DB.Connection.BeginTrans("PR_ClockOut", ref blnTransactionExternal);

				SQLStatement objStatement = null;

				// Update timecard w/ timeout
				if (lTimeCardID > 0)
				{
					objStatement = new SQLStatement();
					objStatement.Reset("PRTimeCards");
					objStatement.addPreparedString("TimeOut", "GETDATE()");
					objStatement.addString("UpdatorID", DG.Environment.Common.AppUserName);
					objStatement.addPreparedString("LastUpdate", "GETDATE()");
					objStatement.Where.Append("TimeCardID=[@TimeCardID]");
					objStatement.Where.addInt("@TimeCardID", lTimeCardID);
					DG.DB.Connection.ExecuteStatement(objStatement, DG.DB.SQLStatement.StatementType.stUpdate);
				}

				// Needed when no open card was found, because objStatement is only created inside
				// the branch above.
				if (objStatement == null)
				{
					objStatement = new SQLStatement();
				}

				// Update last time card for employee
				objStatement.Reset("PREmployees");
				// Resetting both columns to 0 marks the employee as clocked out; this runs even
				// when lTimeCardID was 0.
				objStatement.addZNInt("TimeCardID", 0);
				objStatement.addZNInt("ClockedInDeptID", 0);
				objStatement.addString("UpdatorID", DG.Environment.Common.AppUserName);
				objStatement.addPreparedString("LastUpdate", "GETDATE()");
				objStatement.Where.Append("EmployeeID=[@EmployeeID]");
				objStatement.Where.addInt("@EmployeeID", lEmployeeID);
				DG.DB.Connection.ExecuteStatement(objStatement, DG.DB.SQLStatement.StatementType.stUpdate);

				DG.DB.Connection.CommitTrans("PR_ClockOut", ref blnTransactionExternal);
			}
			finally
			{
				if (blnTransactionExternal)
				{
					DG.DB.Connection.RollbackTrans("PR_ClockOut", blnTransactionExternal);
				}
			}
		}

		/// <summary>
		/// Inserts a complete card with caller-supplied times, writes the new ID back into
		/// timeCard.TimeCardID and also returns it.
		/// </summary>
		public static int PR_AddTimeCard(CoPRTimeCard timeCard)
		{
			bool blnTransactionExternal = false;

			try
			{
				DG.DB.Connection.BeginTrans("PR_AddTimeCard", ref blnTransactionExternal);

				SQLStatement objStatement = new SQLStatement();

				// Insert new time card
				objStatement.Reset("PRTimeCards");
				objStatement.addDateTime("TimeIn", timeCard.TimeIn);
				objStatement.addDateTime("TimeOut", timeCard.TimeOut);
				objStatement.addInt("EmployeeID", timeCard.EmployeeID);
				objStatement.addZNInt("DeptID", timeCard.DepartmentID);
				objStatement.addInt("ActivityCodeID", timeCard.ActivityCodeID);
				objStatement.addString("Batch", timeCard.Batch);
				// A missing odometer reading is passed to addZNDouble as 0; PR_LoadTimeCard leaves
				// the property unset when the column is null.
				if (timeCard.BeginingOdometer.HasValue)
				{
					objStatement.addDouble("BeginOdometer", (double)timeCard.BeginingOdometer);
				}
				else
				{
					objStatement.addZNDouble("BeginOdometer", 0);
				}
				if (timeCard.EndingOdometer.HasValue)
				{
					objStatement.addZNDouble("EndOdometer", (double)timeCard.EndingOdometer);
				}
				else
				{
					objStatement.addZNDouble("EndOdometer", 0);
				}
				objStatement.addString("CreatorID", DG.Environment.Common.AppUserName);
				objStatement.addString("UpdatorID", DG.Environment.Common.AppUserName);
				timeCard.TimeCardID = DG.DB.Connection.ExecuteStatement(objStatement, DG.DB.SQLStatement.StatementType.stInsert);

				objStatement = null;

				DG.DB.Connection.CommitTrans("PR_AddTimeCard", ref blnTransactionExternal);

				return timeCard.TimeCardID;
			}
			finally
			{
				if (blnTransactionExternal)
				{
					DG.DB.Connection.RollbackTrans("PR_AddTimeCard", blnTransactionExternal);
				}
			}
		}

		/// <summary>
		/// Returns null when no row matches timeCardID; otherwise it fills every field from the
		/// single row read.
		/// </summary>
		public static CoPRTimeCard PR_LoadTimeCard(int timeCardID)
		{
			CoPRTimeCard timeCard = null;
			Results objResults = null;
			// timeCardID is an int, so concatenating it puts only digits into the query text.
			string strSQL = @"
                SELECT EmployeeID,
                    TimeIn,
                    TimeOut, 
                    Batch, 
                    ActivityCodeID, 
                    DeptID,
                    BeginOdometer,
                    EndOdometer 
                FROM PRTimeCards 
                WHERE TimeCardID = " + timeCardID.ToString();
			// The results are closed after this block whether or not a row was found.
			if (DG.DB.Connection.GetResults(strSQL, out objResults))
			{
				timeCard = new CoPRTimeCard()
				{
					TimeCardID = timeCardID,
					EmployeeID = objResults.FieldValueInt("EmployeeID"),
					TimeIn = DateUtils.RoundSeconds(objResults.FieldValueDateTime("TimeIn")),
					TimeOut = DateUtils.RoundSeconds(objResults.FieldValueDateTime("TimeOut")),
					Batch = objResults.FieldValueString("Batch"),
					DepartmentID = objResults.NZFieldValueInt("DeptID"),
					ActivityCodeID = objResults.NZFieldValueInt("ActivityCodeID")
				};

				// Odometers stay null on the object when the column is null, so HasValue
				// distinguishes a missing reading from 0.
				if (!objResults.FieldValueIsNull("BeginOdometer"))
				{
					timeCard.BeginingOdometer = objResults.NZFieldValueDouble("BeginOdometer");
				}

				if (!objResults.FieldValueIsNull("EndOdometer"))
				{
					timeCard.EndingOdometer = objResults.NZFieldValueDouble("EndOdometer");
				}
			}
			DG.DB.Connection.CloseResults(objResults);

			return timeCard;
		}

		/// <summary>
		/// Overwrites every editable column of the card whose ID is timeCard.TimeCardID; CreatorID
		/// is left as it was, and LastUpdate is set from GETDATE().
		/// </summary>
		public static void PR_UpdateTimeCard(CoPRTimeCard timeCard)
		{
			bool blnTransactionExternal = false;

			try
			{
				DG.DB.Connection.BeginTrans("PR_UpdateTimeCard", ref blnTransactionExternal);

				SQLStatement objStatement = new SQLStatement();

				// Update time card
				objStatement.Reset("PRTimeCards");
				objStatement.addDateTime("TimeIn", timeCard.TimeIn);
				objStatement.addDateTime("TimeOut", timeCard.TimeOut);
				objStatement.addInt("EmployeeID", timeCard.EmployeeID);
				objStatement.addZNInt("DeptID", timeCard.DepartmentID);
				objStatement.addInt("ActivityCodeID", timeCard.ActivityCodeID);
				objStatement.addString("Batch", timeCard.Batch);
				if (timeCard.BeginingOdometer.HasValue)
				{
					objStatement.addDouble("BeginOdometer", (double)timeCard.BeginingOdometer);
				}
				else
				{
					objStatement.addZNDouble("BeginOdometer", 0);
				}
				if (timeCard.EndingOdometer.HasValue)
				{
					objStatement.addZNDouble("EndOdometer", (double)timeCard.EndingOdometer);
				}
				else
				{
					objStatement.addZNDouble("EndOdometer", 0);
				}
				objStatement.addString("UpdatorID", DG.Environment.Common.AppUserName);
				objStatement.addPreparedString("LastUpdate", "GETDATE()");
				objStatement.Where.Append("TimeCardID=[@TimeCardID]");
				objStatement.Where.addInt("@TimeCardID", timeCard.TimeCardID);
				DG.DB.Connection.ExecuteStatement(objStatement, DG.DB.SQLStatement.StatementType.stUpdate, true);

				objStatement = null;

				DG.DB.Connection.CommitTrans("PR_UpdateTimeCard", ref blnTransactionExternal);
			}
			finally
			{
				if (blnTransactionExternal)
				{
					DG.DB.Connection.RollbackTrans("PR_UpdateTimeCard", blnTransactionExternal);
				}
			}
		}

		/// <summary>
		/// Deletes the card row only; an employee whose TimeCardID still points to it is not
		/// changed here.
		/// </summary>
		public static void PR_RemoveTimeCard(int lTimeCardID)
		{
			bool blnTransactionExternal = false;

			try
			{
				DG.DB.Connection.BeginTrans("PR_RemoveTimeCard", ref blnTransactionExternal);

				SQLStatement objStatement = new SQLStatement();

				// Remove Timecard
				objStatement.Reset("PRTimeCards");
				objStatement.Where.Append("TimeCardID=[@TimeCardID]");
				objStatement.Where.addInt("@TimeCardID", lTimeCardID);
				DG.DB.Connection.ExecuteStatement(objStatement, DG.DB.SQLStatement.StatementType.stDelete);

				DG.DB.Connection.CommitTrans("PR_RemoveTimeCard", ref blnTransactionExternal);
			}
			finally
			{
				if (blnTransactionExternal)
				{
					DG.DB.Connection.RollbackTrans("PR_RemoveTimeCard", blnTransactionExternal);
				}
			}
		}

		/// <summary>
		/// Stamps eligible cards with strBatch, writes one output line per calendar day each
		/// stamped card spans, and returns the number of lines written rather than the number of
		/// cards.
		/// </summary>
		public static int PR_ExportTCtoQB(string strBatch, DateTime dtmStartDate, DateTime dtmEndDate, string strPItem, string strFilename)
		{
			string strSQL = string.Empty;
			Results objResults = null;
			bool blnTransactionExternal = false;

			string strEmployeeName = string.Empty;
			int shDayIndex = 0;
			int shDays = 0;
			int lDurationMins = 0;
			int lDurationHR = 0;
			int lDurationMin = 0;
			DateTime dteTimeIn = Basic.DateNull;
			DateTime dteTimeOut = Basic.DateNull;
			DateTime dteCurrentDate = Basic.DateNull;
			string strTimeDuration = string.Empty;
			string strNote = string.Empty;
			string strOutputString = string.Empty;
			bool blnBatchExists = false;
			int lExportRecords = 0;
			TextWriter txtWriter = null;

			try
			{
				// Start a transaction
				DG.DB.Connection.BeginTrans("PR_ExportTCtoQB", ref blnTransactionExternal);

				// Check if export batch already exists, don't allow the same batch multiple times
				strSQL = "SELECT Batch FROM PRTimeCards WHERE Batch = " + Basic.SQLQuotedString(strBatch);
				// True when at least one card already carries strBatch; the results are closed
				// straight away because only this flag is used.
				blnBatchExists = DG.DB.Connection.GetResults(strSQL, out objResults);
				DG.DB.Connection.CloseResults(objResults);

				// Check if time cards already include a batch, if so they have alread been exported
				if (!blnBatchExists)
				{
					// Assign export batch number to all time cards that need to be exported
					strSQL = @"
                        UPDATE tc 
                        SET Batch = " + Basic.SQLQuotedString(strBatch) + @"
                        FROM PRTimeCards tc
                        INNER JOIN PREmployees e ON tc.EmployeeID = e.EmployeeID 
                        WHERE e.AllowTCExport = 1 
                        AND tc.TimeIn BETWEEN " + Basic.SQLQuotedDateString(DateUtils.DateTruncate(dtmStartDate, DateUtils.DatePart.dpDay)) + " AND " + Basic.SQLQuotedDateString(DateUtils.DateEndValue(dtmEndDate)) + @"
                        AND tc.Batch = ''";
					// Stamps cards whose employee has AllowTCExport = 1, whose TimeIn lies from
					// midnight of dtmStartDate through DateEndValue(dtmEndDate), and whose Batch
					// is still empty; when the batch already exists, no new cards are added and
					// the file lists the cards already carrying it.
					DG.DB.Connection.Execute(strSQL);
				}

				// Open the qbrs export file
				txtWriter = new StreamWriter(strFilename);

				// Write the header information out to the file
				txtWriter.WriteLine("!TIMEACT" + "\t" + "DATE" + "\t" + "JOB" + "\t" + "EMP" + "\t" + "ITEM" + "\t" + "PITEM" + "\t" + "DURATION" + "\t" + "PROJ" + "\t" + "NOTE" + "\t" + "XFERTOPAYROLL" + "\t" + "BILLINGSTATUS");

				// Now write the processed amount body to the file
				strSQL = @"
                    SELECT TimeCardID, 
                        Emp = RTRIM(a.LastName + ', ' + a.FirstName + ' ' + a.MiddleName), 
                        TimeIn, 
                        TimeOut 
                    FROM PRTimecards tc 
                    INNER JOIN SHAgents a ON tc.EmployeeID = a.AgentID 
                    WHERE DATEDIFF(minute, TimeIN, TimeOut) > 0 
                        AND tc.Batch = " + Basic.SQLQuotedString(strBatch) + @" 
                    ORDER BY TimeIN ASC";
				// The query keeps only cards with a positive minute difference between TimeIn and
				// TimeOut, ordered by TimeIn.
				lExportRecords = 0;
				if (DG.DB.Connection.GetResults(strSQL, out objResults))
				{
					while (objResults.HasMoreRecords())
					{
						shDayIndex = 0;
						// The cast truncates to whole days: a Monday 8:00 PM to Wednesday 9:00 PM
						// card spans 49 hours, so TotalDays is about 2.04 and shDays is 2.
						shDays = (int)(objResults.FieldValueDateTime("TimeOut") - objResults.FieldValueDateTime("TimeIn")).TotalDays;

						// Writes shDays + 1 lines; the 49-hour example gives three lines: 04:00,
						// 24:00 and 21:00.
						while (shDayIndex < shDays + 1)
						{
							// First time through, for 1 day or less, set time to time in
							if (shDayIndex > 0)
							{
								// From the second line on, each day starts at midnight after the
								// previous day's start, for example Tuesday 12:00 AM and then
								// Wednesday 12:00 AM.
								dteCurrentDate = dteCurrentDate.AddDays(1).Date;
							}
							else
							{
								// The first day starts at the actual clock-in time, not at
								// midnight.
								dteCurrentDate = objResults.FieldValueDateTime("TimeIn");
							}
							// Setup the From and To times, for more than 1 day, From must be 12 AM, first day seconds get set to the following day
							if (shDays == 0)
							{
								// A card under a whole day is written as a single line covering
								// its real TimeIn to TimeOut.
								dteTimeIn = objResults.FieldValueDateTime("TimeIn");
								dteTimeOut = objResults.FieldValueDateTime("TimeOut");
							}
							else if (shDays == shDayIndex)
							{
								// The last day runs from midnight to the real TimeOut, for example
								// Wednesday 12:00 AM to 9:00 PM, which is 1260 minutes.
								dteTimeIn = dteCurrentDate;
								dteTimeOut = objResults.FieldValueDateTime("TimeOut");
							}
							else
							{
								// The first day and any middle day end at the following midnight,
								// so a middle day counts a full 1440 minutes.
								dteTimeIn = dteCurrentDate;
								dteTimeOut = dteCurrentDate.AddDays(1).Date;
							}

							// Build the time duration string out of the time duration in minutes
							lDurationMins = (int)(dteTimeOut - dteTimeIn).TotalMinutes;
							// Splits the minutes into hours and remainder: 1260 gives 21 and 0,
							// and 135 gives 2 and 15.
							lDurationHR = lDurationMins / 60;
							lDurationMin = lDurationMins % 60;

							strEmployeeName = objResults.FieldValueString("emp");
							// Formats the duration as HH:MM, so 135 minutes becomes "02:15" and a
							// full middle day becomes "24:00".
							strTimeDuration = lDurationHR.ToString("00") + ":" + lDurationMin.ToString("00");
							// The note records the card ID and the span this line covers, so split
							// lines can be traced back to one card.
							strNote = "TCID: " + objResults.FieldValueInt("TimeCardID").ToString() + " From: " + dteTimeIn.ToString("MM/dd/yyyy hh:mm tt") + " To: " + dteTimeOut.ToString("MM/dd/yyyy hh:mm tt");
							// Caps the note at 1000 characters; a shorter note is kept whole.
							strNote = strNote.Substring(0, Math.Min(strNote.Length, 1000));
							// Fills the 11 header columns in order: JOB, ITEM, PROJ and
							// XFERTOPAYROLL are left empty, and BILLINGSTATUS is 0.
							strOutputString = "TIMEACT" + "\t" + dteCurrentDate.ToShortDateString() + "\t" + "" + "\t" + strEmployeeName + "\t" + "" + "\t" + strPItem + "\t" + strTimeDuration + "\t\t" + strNote + "\t\t" + 0;

							// Write the output and move on to the next record
							txtWriter.WriteLine(strOutputString);

							shDayIndex = shDayIndex + 1;
							// Counted once per line written, so a card split over three days adds
							// 3.
							lExportRecords = lExportRecords + 1;
						}

						// Advances only after every day of the current card has been written.
						objResults.MoveNext();
					}
				}

				// Commit the transaction
				DG.DB.Connection.CommitTrans("PR_ExportTCtoQB", ref blnTransactionExternal);

				// The transaction is committed before this returns, so the batch stamps stay.
				return lExportRecords;
			}
			finally
			{
				// An exception after BeginTrans leaves the flag true and rolls back the batch
				// stamping, but lines already written to the file remain.
				if (blnTransactionExternal)
				{
					DG.DB.Connection.RollbackTrans("PR_ExportTCtoQB", blnTransactionExternal);
				}
				// Null when the failure happened before the file was opened.
				if (txtWriter != null)
				{
					txtWriter.Close();
				}

				// Closes the export query's results, or the earlier batch check's results when the
				// export query was never run.
				DG.DB.Connection.CloseResults(objResults);
			}
		}
	}
}
