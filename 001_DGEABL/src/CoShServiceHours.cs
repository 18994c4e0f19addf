using System;
using DG.DB;
using DG.Utils.Conversion;
using static DG.Utils.Numeric;
using static DG.DB.Utils.Basic;

namespace DG.EA.BL
{
		using DG.Environment;
		/// <summary>
		/// The ProgId exposes this class to COM callers under this name, so renaming it breaks
		/// those callers.
		/// </summary>
		[System.Runtime.InteropServices.ProgId ("CoShServiceHours_NET.CoShServiceHours")]
		public class CoShServiceHours
		{

		#region Private Variables
		private const string ME_NAME = "CoShServiceHours";

		private CoShHolidays _Holidays;
		private CoShRegularDays _RegularDays;

		private int _lServiceHourCodeID;
		private string _sServiceHourCode = string.Empty;
		private string _sDescription = string.Empty;
		private bool _bActive;
		#endregion

		#region Public Properties
		/// <summary>
		/// Created on first read, so this getter never returns null even after Dispose or after
		/// null is assigned.
		/// </summary>
		public CoShHolidays Holidays
		{
			get
			{
				if (_Holidays == null)
				{
					_Holidays = new CoShHolidays();
				}
				return (_Holidays);
			}
			set
			{
				_Holidays = value;
			}
		}

		/// <summary>
		/// Created on first read, like Holidays, so Save, Load and Delete can call it without a
		/// null check.
		/// </summary>
		public CoShRegularDays RegularDays
		{
			get
			{
				if (_RegularDays == null)
				{
					_RegularDays = new CoShRegularDays();
				}
				return (_RegularDays);
			}
			set
			{
				_RegularDays = value;
			}
		}

		public string ServiceHourCode
		{
			get
			{
				return (_sServiceHourCode);
			}
			set
			{
				_sServiceHourCode = value;
			}
		}

		// Having this Read-Only at the moment to be consistent with the API. However, there could be reasons
		// to be able to set it, in which case the save routines would need to be made consistent.
		public int ServiceHourCodeID
		{
			get
			{
				return (_lServiceHourCodeID);
			}
		}

		public string Description
		{
			get
			{
				return (_sDescription);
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
				return (_bActive);
			}
			set
			{
				_bActive = value;
			}
		}
		#endregion

		#region Private Method
		/// <summary>
		/// Inserts when no ID is held yet and updates otherwise. On insert the value returned by
		/// ExecuteStatement becomes the ID, and the child tables need that ID.
		/// </summary>
		private int SaveHeader()
		{
			// update the record
			SQLStatement SQLServiceCalendarHeaderStatement = new SQLStatement();

			SQLServiceCalendarHeaderStatement.Reset("SHServiceHourCodes");

			// The length limits of 16 and 64 are passed with the values for these two columns.
			SQLServiceCalendarHeaderStatement.addString("ServiceHourCode", _sServiceHourCode, 16);
			SQLServiceCalendarHeaderStatement.addString("[Description]", _sDescription, 64);
			SQLServiceCalendarHeaderStatement.addBool("Active", _bActive);
			
			SQLServiceCalendarHeaderStatement.addString("UpdatorID", Common.AppUserName);
			// IDs of zero or below count as a new record, so those go to the insert branch.
			if (_lServiceHourCodeID > 0)
			{
				SQLServiceCalendarHeaderStatement.Where.Append("ServiceHourCodeID = [@ServiceHourCodeID]");
				SQLServiceCalendarHeaderStatement.Where.addInt("@ServiceHourCodeID", _lServiceHourCodeID );

				Connection.ExecuteStatement(SQLServiceCalendarHeaderStatement, SQLStatement.StatementType.Update);
			}
			else
			{
				SQLServiceCalendarHeaderStatement.addString("CreatorID", Common.AppUserName);
				// CreateDate is sent as a prepared string, so the database server's clock sets it
				// rather than the client's.
				SQLServiceCalendarHeaderStatement.addPreparedString("CreateDate", "GETDATE()");

				_lServiceHourCodeID = Connection.ExecuteStatement(SQLServiceCalendarHeaderStatement, SQLStatement.StatementType.Insert);
			}
			SQLServiceCalendarHeaderStatement = null;
			
			return (_lServiceHourCodeID);
			
		}

		/// <summary>
		/// LoadHeader should only be called by Load
		/// </summary>
		/// <param name="ServiceHourCodeID"></param>
		private void LoadHeader(int ServiceHourCodeID)
		{
			string Statement = string.Empty;
			Results Data = null;

			// The ID is kept even when no row is found. In that case the code, description and
			// active flag keep their earlier values.
			_lServiceHourCodeID = ServiceHourCodeID;

			Statement = "SELECT ServiceHourCode, [Description], Active FROM SHServiceHourCodes WHERE ServiceHourCodeID=" + _lServiceHourCodeID.ToString();
			if ( Connection.GetResults (Statement, out Data) )
			{
				_sServiceHourCode = Data.FieldValueString("ServiceHourCode");
				_sDescription = Data.FieldValueString("Description");
				_bActive = Data.FieldValueBool("Active");
			}

			Connection.CloseResults (Data);
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// Save the record and all of its subtables within a single transaction.
		/// </summary>
		public void Save() 
		{
			bool TransactionCreated=false;
      
			try 
			{
				// The header is saved first because the child collections take the ID by ref and
				// need it filled in after an insert. All three saves share one transaction.
				Connection.BeginTrans("CoShServiceHours_Save", ref TransactionCreated);

				_lServiceHourCodeID = this.SaveHeader();
				Holidays.Save(ref _lServiceHourCodeID);
				RegularDays.Save(ref _lServiceHourCodeID);

				Connection.CommitTrans("CoShServiceHours_Save", ref TransactionCreated);
			}
			finally
			{
				// Rollback runs only while the flag is still set, so an exception thrown before
				// the commit undoes the header and both child saves together.
				if (TransactionCreated) 
				{
					Connection.RollbackTrans("CoShServiceHours_Save", TransactionCreated);
				}
			}
		}

		/// <summary>
		/// Deletes the record 
		/// </summary>
		public void Delete(int lServiceHourCodeID)
		{
			bool TransactionCreated=false;

			try
			{
				SQLStatement SQLServiceHourCodesDeleteStatement = new SQLStatement();

				SQLServiceHourCodesDeleteStatement.Reset("SHServiceHourCodes");
				
				// Don't allow delete of the "Standard" service hour code.
				if (lServiceHourCodeID > 1)
				{
					Connection.BeginTrans("CoShServiceHours_Delete", ref TransactionCreated );
					
					SQLServiceHourCodesDeleteStatement.Where.Append("ServiceHourCodeID = [@ServiceHourCodeID]");
					SQLServiceHourCodesDeleteStatement.Where.addInt("@ServiceHourCodeID", lServiceHourCodeID );

					// The header and both child collections are deleted inside the same
					// transaction. A failure in any of them rolls back all three.
					Connection.ExecuteStatement(SQLServiceHourCodesDeleteStatement, SQLStatement.StatementType.Delete);

					Holidays.Delete(lServiceHourCodeID);
					RegularDays.Delete(lServiceHourCodeID);

					Connection.CommitTrans("CoShServiceHours_Delete", ref TransactionCreated);
				}
				SQLServiceHourCodesDeleteStatement = null;
			}
			finally
			{
				if (TransactionCreated) 
				{
					Connection.RollbackTrans("CoShServiceHours_Delete", TransactionCreated);
				}
			}		
		}

		/// <summary>
		/// The header and both collections are read separately. The collections are loaded by the
		/// ID passed in, even when no header row exists.
		/// </summary>
		public void Load(int ServiceHourCodeID)
		{
			LoadHeader(ServiceHourCodeID);

			Holidays.Load(ServiceHourCodeID);
			RegularDays.Load(ServiceHourCodeID);
		}

		public double CustomerWorkDateDiff(int lServiceHourCodeID, DateTime dtStart, DateTime dtEnd, int lCustomerTimeZoneCodeID, ref double Overtime)
		{
			// Both times are moved from database time into the customer's time zone before the
			// calendar is applied, so service hours are matched against the customer's local
			// clock.
			DateTime dtStartCustomer = DG.Environment.eAutomate.TimeZones.DBToCustomer(dtStart, lCustomerTimeZoneCodeID);
			DateTime dtEndCustomer = DG.Environment.eAutomate.TimeZones.DBToCustomer(dtEnd, lCustomerTimeZoneCodeID); 
			return WorkDateDiff(lServiceHourCodeID, dtStartCustomer, dtEndCustomer, ref Overtime);
		}

		public double CustomerWorkDateDiff(int lServiceHourCodeID, DateTime dtStart, DateTime dtEnd, int lCustomerTimeZoneCodeID)
		{
			double Overtime = 0;
			return CustomerWorkDateDiff(lServiceHourCodeID, dtStart, dtEnd, lCustomerTimeZoneCodeID, ref Overtime);
		}
		/**
		 * WorkDateDiff returns the number of "Work Minutes" between
		 * the two date times that are passed in based on the Service
		 * Hours that are currently setup.
		*/
		public double WorkDateDiff(int lServiceHourCodeID, DateTime dtStart, DateTime dtEnd, ref double Overtime, int RoundDirection, int Increment)
		{
			double dResult = 0;

			Command cmd = new Command();

			// The count given with the procedure matches the five parameters added below, two of
			// which are outputs.
			cmd.SetProcedure("Sh_DiffWorkHours", 5);

			cmd.AddID ( "@vi_ServiceHourCodeID", lServiceHourCodeID );
			cmd.AddDateTime ( "@vd_StartTime", dtStart );
			cmd.AddDateTime ( "@vd_EndTime", dtEnd );
			cmd.AddDouble ( "@vd_Labor", 0, Command.ParameterDirection.Output );
			cmd.AddDouble ( "@vd_Overtime", 0, Command.ParameterDirection.Output );

			Connection.ExecuteCommand(cmd);

			// Labor comes back in work minutes, and Overtime receives the procedure's overtime
			// output.
			dResult = cmd.ParameterDouble ("@vd_Labor");
			Overtime = cmd.ParameterDouble("@vd_Overtime");
			
			cmd = null;

			return (dResult);
		}

		public double WorkDateDiff(int lServiceHourCodeID, DateTime dtStart, DateTime dtEnd, ref double Overtime, int RoundDirection)
		{
			return WorkDateDiff(lServiceHourCodeID, dtStart, dtEnd, ref Overtime, RoundDirection, 0);
		}

		public double WorkDateDiff(int lServiceHourCodeID, DateTime dtStart, DateTime dtEnd, ref double Overtime)
		{
			return WorkDateDiff(lServiceHourCodeID, dtStart, dtEnd, ref Overtime, 0, 0);
		}

		public double WorkDateDiff(int lServiceHourCodeID, DateTime dtStart, DateTime dtEnd)
		{
			double Overtime = 0;
			return WorkDateDiff(lServiceHourCodeID, dtStart, dtEnd, ref Overtime, 0, 0);
		}
		/**
		 * WorkDateAdd adds the number of "Work Minutes" between
		 * the two date times that are passed in based on the Service
		 * Hours that are currently setup.  
		 * 
		 * NOTE: the TimeZones API is used to avoid errors associated with
		 * the Offset Start Point (up to 9) from being null in the CsTimeZones table.
		 * if there comes a time when that is no longer a bug this can be
		 * changed to take the Customer Time Zone rather than the Local Time
		 * Zone and save a conversion in the database. 
		*/
		public DateTime CustomerWorkDateAdd(int lServiceHourCodeID, DateTime dtStart, ref double dblHours, int lCustomerTimeZoneCodeID)
		{
			// The calendar is applied in the customer's time zone, and the resulting end time is
			// converted back to database time before it is returned.
			DateTime dtStartCustomer = DG.Environment.eAutomate.TimeZones.DBToCustomer(dtStart, lCustomerTimeZoneCodeID);
			DateTime dtEndCustomer = WorkDateAdd(lServiceHourCodeID, dtStartCustomer, ref dblHours); 
			return DG.Environment.eAutomate.TimeZones.CustomerToDB(dtEndCustomer, lCustomerTimeZoneCodeID);
		}

		public DateTime WorkDateAdd(int lServiceHourCodeID, DateTime dtStart, ref double dblHours)
		{
			// Starts as DateNull and is only replaced by the procedure's output parameter.
			DateTime dtResult = DateNull;
			
			Command cmd = new Command();

			cmd.SetProcedure("Sh_AddWorkHours", 4);

			cmd.AddID ( "@vi_ServiceHourCodeID", lServiceHourCodeID );
			cmd.AddDateTime ( "@vd_StartTime", dtStart );
			// The value of dblHours is passed in as the labor amount. This method never writes
			// back to it even though it is a ref parameter.
			cmd.AddDouble ( "@vd_Labor", dblHours );
			cmd.AddDateTime ( "@vd_EndTime", DateNull, Command.ParameterDirection.Output );

			Connection.ExecuteCommand(cmd);

			dtResult = cmd.ParameterDateTime ("@vd_EndTime");
			
			cmd = null;

			return (dtResult);
		}
			
		// LaborMinimum is the minimum hours per call
		/// <summary>
		/// This routine now calls CalculateLaborHours, which actually does the real work of calculating the
		/// various labor and overtime hours.
		/// </summary>
		/// <param name="lServiceHourCodeID"></param>
		/// <param name="dtArrivalDate"></param>
		/// <param name="dtDepartureDate"></param>
		/// <param name="dbInterruptHours"></param>
		/// <param name="dbMinHours"></param>
		/// <param name="dbLaborHours"></param>
		/// <param name="dbOvertimeHours"></param>
		/// <param name="lCustomerTimeZoneCodeID"></param>
		/// <param name="bLaborCombineHoursForBilling"></param>
		/// <param name="optLaborIncrementalOption"></param>
		/// <param name="dbLaborIncrementPeriod"></param>
		/// <param name="optLaborRoundingOption"></param>
		/// <param name="dbOvertimeIncrementPeriod"></param>
		/// <param name="optOvertimeRoundingOption"></param>
		public void CustomerCalculateLaborHours(int lServiceHourCodeID, DateTime dtArrivalDate, DateTime dtDepartureDate, double dbInterruptHours, double dbMinHours, ref double dbLaborHours, ref double dbOvertimeHours, int lCustomerTimeZoneCodeID, bool bLaborCombineHoursForBilling, CoSCBillingLaborCode.IncrementalBillingOptions optLaborIncrementalOption, double dbLaborIncrementPeriod, CoSCBillingLaborCode.IncrementalRoundingOption optLaborRoundingOption, double dbOvertimeIncrementPeriod, CoSCBillingLaborCode.IncrementalRoundingOption optOvertimeRoundingOption)
		{
			DateTime dtArrivalDateCustomer = DG.Environment.eAutomate.TimeZones.DBToCustomer(dtArrivalDate, lCustomerTimeZoneCodeID);
			DateTime dtDepartureDateCustomer = DG.Environment.eAutomate.TimeZones.DBToCustomer(dtDepartureDate, lCustomerTimeZoneCodeID);

			CalculateLaborHours(lServiceHourCodeID, dtArrivalDateCustomer, dtDepartureDateCustomer, dbInterruptHours, dbMinHours,
				ref dbLaborHours, ref dbOvertimeHours, bLaborCombineHoursForBilling, optLaborIncrementalOption, dbLaborIncrementPeriod,
				optLaborRoundingOption, dbOvertimeIncrementPeriod, optOvertimeRoundingOption);
		}

		public void CustomerCalculateLaborHours(int lServiceHourCodeID, DateTime dtArrivalDate, DateTime dtDepartureDate, double dbInterruptHours, double dbMinHours, ref double dbLaborHours, ref double dbOvertimeHours, int lCustomerTimeZoneCodeID, int RoundDirection)
		{
			// 1 and any unlisted value round up, 2 rounds down and 3 rounds to nearest. Every case
			// bills actual time with increment periods of zero.
			switch( RoundDirection ) 
			{
				case 1: // round up
				default:
					CustomerCalculateLaborHours(lServiceHourCodeID, dtArrivalDate, dtDepartureDate, dbInterruptHours, dbMinHours,
					ref dbLaborHours, ref dbOvertimeHours, lCustomerTimeZoneCodeID, false, CoSCBillingLaborCode.IncrementalBillingOptions.BillActual,
					0, CoSCBillingLaborCode.IncrementalRoundingOption.NextHighest,
					0, CoSCBillingLaborCode.IncrementalRoundingOption.NextHighest);
					break;

				case 2: // round down
					CustomerCalculateLaborHours(lServiceHourCodeID, dtArrivalDate, dtDepartureDate, dbInterruptHours, dbMinHours,
					ref dbLaborHours, ref dbOvertimeHours, lCustomerTimeZoneCodeID, false, CoSCBillingLaborCode.IncrementalBillingOptions.BillActual,
					0, CoSCBillingLaborCode.IncrementalRoundingOption.NextLowest,
					0, CoSCBillingLaborCode.IncrementalRoundingOption.NextLowest);
					break;
					
				case 3: // go to standard rounding
					CustomerCalculateLaborHours(lServiceHourCodeID, dtArrivalDate, dtDepartureDate, dbInterruptHours, dbMinHours,
					ref dbLaborHours, ref dbOvertimeHours, lCustomerTimeZoneCodeID, false, CoSCBillingLaborCode.IncrementalBillingOptions.BillActual,
					0, CoSCBillingLaborCode.IncrementalRoundingOption.Nearest,
					0, CoSCBillingLaborCode.IncrementalRoundingOption.Nearest);
					break;
			}
		}
		
		public void CustomerCalculateLaborHours(int lServiceHourCodeID, DateTime dtArrivalDate, DateTime dtDepartureDate, double dbInterruptHours, double dbMinHours, ref double dbLaborHours, ref double dbOvertimeHours, int lCustomerTimeZoneCodeID)
		{
			CustomerCalculateLaborHours(lServiceHourCodeID, dtArrivalDate, dtDepartureDate, dbInterruptHours, dbMinHours,
				ref dbLaborHours, ref dbOvertimeHours, lCustomerTimeZoneCodeID, false, CoSCBillingLaborCode.IncrementalBillingOptions.BillActual,
				0, CoSCBillingLaborCode.IncrementalRoundingOption.NextHighest, 
				0, CoSCBillingLaborCode.IncrementalRoundingOption.NextHighest);
		}

		//This routine is the actual work horse of the various CalculateLaborHours functions.  It first calculates the actual time spent,
		//in work time, from the start and end dates/times that are supplied.  If factors in any Interrupt Hours, then computes the total
		//regular and overtime hours based on the different billing options provided.  Once the total hours are known, it calls back
		//to the next-level routine to perform the actual rounding and adjusting for regular and overtime hours.
		public void CalculateLaborHours(int lServiceHourCodeID, DateTime dtArrivalDate, DateTime dtDepartureDate, double dInterruptHours, double dMinHours, ref double dLaborHours, ref double dOvertimeHours, bool bLaborCombineHoursForBilling, CoSCBillingLaborCode.IncrementalBillingOptions optLaborIncrementalOption, double dLaborIncrementPeriod, CoSCBillingLaborCode.IncrementalRoundingOption optLaborRoundingOption, double dOvertimeIncrementPeriod, CoSCBillingLaborCode.IncrementalRoundingOption optOvertimeRoundingOption)
		{
			double dTotalHours = 0;
			double Regular = 0;
			double Overtime = 0;
			double dInterruptMinutes;
			
			//Get to seconds out of the picture
			dtDepartureDate = dtDepartureDate.AddSeconds((double)(-1 * dtDepartureDate.Second));
			dtDepartureDate = dtDepartureDate.AddMilliseconds((double)(-1 * dtDepartureDate.Millisecond));
			dtArrivalDate = dtArrivalDate.AddSeconds((double)(-1 * dtArrivalDate.Second));
			dtArrivalDate = dtArrivalDate.AddMilliseconds((double)(-1 * dtArrivalDate.Millisecond));

			// Despite its name this holds minutes. In the example above it is 135.
			dTotalHours = Math.Round((dtDepartureDate - dtArrivalDate).TotalMinutes);

			//Calculate Work Time first
			Regular = WorkDateDiff(lServiceHourCodeID, dtArrivalDate, dtDepartureDate);

			//And compute Overtime
			Overtime = dTotalHours - Regular;

			// Interrupt time is given in hours and converted to minutes here, so 0.5 becomes 30.
			dInterruptMinutes = dInterruptHours * 60;
			if (dInterruptMinutes > 0)
			{
				//If Interrupt Hours are greater than zero, we adjust the overall hours first before doing anythig else
				if (General.ConvertToBool (DG.DB.Utils.Core.GetRegValue (0, "Config\\S/C", "InterruptHours").ToString()))
				{
					//Interrupt Hours are being calculated as Overtime
					if (Overtime >= dInterruptMinutes)
					{
						Overtime = Overtime - dInterruptMinutes;
					}
					else
					{
						// When overtime is smaller than the interrupt, the shortfall comes out of
						// regular time. With overtime 20 and interrupt 30, regular drops by 10 and
						// overtime becomes 0.
						Regular = Regular + (Overtime - dInterruptMinutes);
						Overtime = 0;
					}
				}
				else
				{
					//Interrupt Hours are being calculated as Regular Hours
					if (Regular >= dInterruptMinutes)
					{
						Regular = Regular - dInterruptMinutes;
					}
					else
					{
						// When regular time is smaller than the interrupt, the remainder comes out
						// of overtime. With regular 20, overtime 45 and interrupt 30, the result
						// is overtime 35 and regular 0.
						Overtime = (Regular + Overtime) - dInterruptMinutes;
						Regular = 0;
					}
				}
			}

			// Regular and Overtime are still in minutes here, and the overload called below
			// expects minutes.
			CalculateLaborHours(Regular, Overtime, dMinHours, ref dLaborHours, ref dOvertimeHours, bLaborCombineHoursForBilling, optLaborIncrementalOption, dLaborIncrementPeriod, optLaborRoundingOption, dOvertimeIncrementPeriod, optOvertimeRoundingOption);
		}

		//This is the core logic of the 'CalculateLaborHours' routines.  It takes the number of regular and overtime hours,
		//performs any necessary rounding, and takes into account the minimum labor hours for the service call.  It has pretty
		//much become 'Ground Zero' for all labor hour calculations.  Make changes sparingly.
		public void CalculateLaborHours(double regularHours, double overtimeHours, double dMinHours, ref double dLaborHours, ref double dOvertimeHours, bool bLaborCombineHoursForBilling, CoSCBillingLaborCode.IncrementalBillingOptions optLaborIncrementalOption, double dLaborIncrementPeriod, CoSCBillingLaborCode.IncrementalRoundingOption optLaborRoundingOption, double dOvertimeIncrementPeriod, CoSCBillingLaborCode.IncrementalRoundingOption optOvertimeRoundingOption)
		{
			// The minute values passed in as regularHours and overtimeHours are converted to hours
			// only when the outputs are written.
			double dMinimum = 0;
			double tempOvertime;
			double leftoverOvertime;
			double leftoverRegular;
			double incrementMinutes;

			switch(optLaborIncrementalOption)
			{
				case CoSCBillingLaborCode.IncrementalBillingOptions.BillActual:
					// Minimum hours are converted to minutes so they can be compared with the
					// minute totals, so 2 hours becomes 120.
					dMinimum = (double)(dMinHours * (double)60);
				
					//Combine for billing is ON - treat Regular and Overtime as the same
					if (bLaborCombineHoursForBilling)
					{
						// With combined billing the minimum applies to the total, and all of it
						// goes to the larger bucket, with ties going to overtime. With a minimum
						// of 120, regular 30 and overtime 60, the result is regular 0 and overtime
						// 120.
						if( dMinimum >= (regularHours + overtimeHours))
						{
							if ((regularHours == 0) && (overtimeHours == 0))
								regularHours = dMinimum;
							else if (regularHours > overtimeHours)
							{
								regularHours = dMinimum;
								overtimeHours = 0;
							}
							else
							{
								regularHours = 0;
								overtimeHours = dMinimum;
							}
						}
					}
					//Combine for billing is OFF - treat Regular and Overtime separately
					else
					{
						// With separate billing only one bucket is raised. Both at zero gives
						// regular the minimum. Regular at zero raises overtime. Otherwise only
						// regular is raised. With a minimum of 60, regular 20 and overtime 50, the
						// result is regular 60 and overtime 50.
						if ((regularHours == 0) && (overtimeHours == 0))
							regularHours = dMinimum;
						else if ((regularHours == 0) && (dMinimum >= overtimeHours))
							overtimeHours = dMinimum;
						else if ((dMinimum > regularHours) && (regularHours != 0))
							regularHours = dMinimum;
					}

					// Minutes are converted back to hours and kept to four decimals, so 135
					// minutes gives 2.25.
					dLaborHours = Math.Round((double)(regularHours / 60), 4);
					dOvertimeHours = Math.Round((double)(overtimeHours / 60), 4);
					break;

				case CoSCBillingLaborCode.IncrementalBillingOptions.BillSeparateIncrements:
					switch(optLaborRoundingOption)
					{
						case CoSCBillingLaborCode.IncrementalRoundingOption.Nearest:
							// The increment period is in hours and becomes whole minutes, so 0.25
							// becomes 15. The casts drop any fraction of a minute from the value
							// being rounded.
							regularHours = RoundIntToNearestIncrement((int)Math.Round(dLaborIncrementPeriod * 60), (int)regularHours);
							break;
						
						case CoSCBillingLaborCode.IncrementalRoundingOption.NextHighest:
						default:
							regularHours = RoundIntUpToIncrement((int)Math.Round(dLaborIncrementPeriod * 60), (int)regularHours);
							break;

						case CoSCBillingLaborCode.IncrementalRoundingOption.NextLowest:
							regularHours = RoundIntDownToIncrement((int)Math.Round(dLaborIncrementPeriod * 60), (int)regularHours);
							break;
					}
					
					switch(optOvertimeRoundingOption)
					{
						case CoSCBillingLaborCode.IncrementalRoundingOption.Nearest:
							overtimeHours = RoundIntToNearestIncrement((int)Math.Round(dOvertimeIncrementPeriod * 60), (int)overtimeHours);
							break;
						
						case CoSCBillingLaborCode.IncrementalRoundingOption.NextHighest:
						default:
							overtimeHours = RoundIntUpToIncrement((int)Math.Round(dOvertimeIncrementPeriod * 60), (int)overtimeHours);
							break;

						case CoSCBillingLaborCode.IncrementalRoundingOption.NextLowest:
							overtimeHours = RoundIntDownToIncrement((int)Math.Round(dOvertimeIncrementPeriod * 60), (int)overtimeHours);
							break;
					}
					
					// The minimum is applied after rounding, so rounding can never take a bucket
					// below it.
					dMinimum = (double)(dMinHours * (double)60);
					
					//Combine for billing is ON - treat Regular and Overtime as the same
					if (bLaborCombineHoursForBilling)
					{
						if( dMinimum >= (regularHours + overtimeHours))
						{
							if ((regularHours == 0) && (overtimeHours == 0))
								regularHours = dMinimum;
							else if (regularHours > overtimeHours)
							{
								regularHours = dMinimum;
								overtimeHours = 0;
							}
							else
							{
								regularHours = 0;
								overtimeHours = dMinimum;
							}
						}
					}
					//Combine for billing is OFF - treat Regular and Overtime separately
					else
					{
						if ((regularHours == 0) && (overtimeHours == 0))
							regularHours = dMinimum;
						else if ((regularHours == 0) && (dMinimum >= overtimeHours))
							overtimeHours = dMinimum;
						else if ((dMinimum > regularHours) && (regularHours != 0))
							regularHours = dMinimum;
					}

					dLaborHours = Math.Round((double)(regularHours / 60), 4);
					dOvertimeHours = Math.Round((double)(overtimeHours / 60), 4);

					break;

				// Regular time is first cut down to whole increments. Any remainder is filled up
				// to one increment from overtime, and that block is then rounded and given to
				// whichever side supplied more of it.
				case CoSCBillingLaborCode.IncrementalBillingOptions.BillCombinedIncrements:
					leftoverRegular = regularHours;
					tempOvertime = 0;
					incrementMinutes = Math.Round(dLaborIncrementPeriod * 60);
					regularHours = RoundIntDownToIncrement((int)incrementMinutes, (int)regularHours);

					leftoverRegular -= regularHours;
					if (leftoverRegular > 0) 
					{
						if ((overtimeHours + leftoverRegular) >= incrementMinutes)
						{
							// With an increment of 15, regular 50 and overtime 20, regular becomes
							// 45 and the leftover is 5, so 10 minutes are borrowed from overtime.
							tempOvertime = incrementMinutes - leftoverRegular;
						}
						else
						{
							tempOvertime = overtimeHours;
						}
						overtimeHours -= tempOvertime;
					
						leftoverOvertime = tempOvertime + leftoverRegular;
					
						switch(optLaborRoundingOption)
						{
							case CoSCBillingLaborCode.IncrementalRoundingOption.Nearest:
								leftoverOvertime = RoundIntToNearestIncrement((int)incrementMinutes, (int)leftoverOvertime);
								break;
						
							case CoSCBillingLaborCode.IncrementalRoundingOption.NextHighest:
							default:
								leftoverOvertime = RoundIntUpToIncrement((int)incrementMinutes, (int)leftoverOvertime);
								break;

							case CoSCBillingLaborCode.IncrementalRoundingOption.NextLowest:
								leftoverOvertime = RoundIntDownToIncrement((int)incrementMinutes, (int)leftoverOvertime);
								break;
						}

						// In that example the 10 borrowed minutes outweigh the 5 leftover minutes,
						// so the 15-minute block is added to overtime, giving 10 + 15 = 25 before
						// the final rounding.
						if (tempOvertime >= leftoverRegular)
						{
							overtimeHours += leftoverOvertime;
						}
						else
							regularHours += leftoverOvertime;
					}

					// In this mode overtime is rounded using the labor increment and the labor
					// rounding option.
					switch(optLaborRoundingOption)
					{
						case CoSCBillingLaborCode.IncrementalRoundingOption.Nearest:
							overtimeHours = RoundIntToNearestIncrement((int)incrementMinutes, (int)overtimeHours);
							break;
						
						case CoSCBillingLaborCode.IncrementalRoundingOption.NextHighest:
						default:
							overtimeHours = RoundIntUpToIncrement((int)incrementMinutes, (int)overtimeHours);
							break;

						case CoSCBillingLaborCode.IncrementalRoundingOption.NextLowest:
							overtimeHours = RoundIntDownToIncrement((int)incrementMinutes, (int)overtimeHours);
							break;
					}

					// As in the other modes, the minimum is checked only after all rounding is
					// done.
					dMinimum = (double)(dMinHours * (double)60);
					
					//Combine for billing is ON - treat Regular and Overtime as the same
					if (bLaborCombineHoursForBilling)
					{
						if( dMinimum >= (regularHours + overtimeHours))
						{
							if ((regularHours == 0) && (overtimeHours == 0))
								regularHours = dMinimum;
							else if (regularHours > overtimeHours)
							{
								regularHours = dMinimum;
								overtimeHours = 0;
							}
							else
							{
								regularHours = 0;
								overtimeHours = dMinimum;
							}
						}
					}
					//Combine for billing is OFF - treat Regular and Overtime separately
					else
					{
						if ((regularHours == 0) && (overtimeHours == 0))
							regularHours = dMinimum;
						else if ((regularHours == 0) && (dMinimum >= overtimeHours))
							overtimeHours = dMinimum;
						else if ((dMinimum > regularHours) && (regularHours != 0))
							regularHours = dMinimum;
					}

					dLaborHours = Math.Round((double)(regularHours / 60), 4);
					dOvertimeHours = Math.Round((double)(overtimeHours / 60), 4);
					break;
			}
		}

		// LaborMinimum is the minimum hours per call
		public void CalculateLaborHours(int lServiceHourCodeID, DateTime dtArrivalDate, DateTime dtDepartureDate, double dbInterruptHours, double dbMinHours, ref double dbLaborHours, ref double dbOvertimeHours, ref int RoundDirection)
		{
			// Uses the same mapping as the customer overload: 1 and unlisted values round up, 2
			// rounds down and 3 rounds to nearest. RoundDirection is passed by ref but never
			// changed.
			switch( RoundDirection ) 
			{
				case 1: // round up
				default:
					CalculateLaborHours(lServiceHourCodeID, dtArrivalDate, dtDepartureDate, dbInterruptHours, dbMinHours,
						ref dbLaborHours, ref dbOvertimeHours, false, CoSCBillingLaborCode.IncrementalBillingOptions.BillActual,
						0, CoSCBillingLaborCode.IncrementalRoundingOption.NextHighest, 
						0, CoSCBillingLaborCode.IncrementalRoundingOption.NextHighest);
					break;
				case 2: // round down
					CalculateLaborHours(lServiceHourCodeID, dtArrivalDate, dtDepartureDate, dbInterruptHours, dbMinHours,
						ref dbLaborHours, ref dbOvertimeHours, false, CoSCBillingLaborCode.IncrementalBillingOptions.BillActual,
						0, CoSCBillingLaborCode.IncrementalRoundingOption.NextLowest, 
						0, CoSCBillingLaborCode.IncrementalRoundingOption.NextLowest);
					break;
				case 3: // go to standard rounding
					CalculateLaborHours(lServiceHourCodeID, dtArrivalDate, dtDepartureDate, dbInterruptHours, dbMinHours,
						ref dbLaborHours, ref dbOvertimeHours, false, CoSCBillingLaborCode.IncrementalBillingOptions.BillActual,
						0, CoSCBillingLaborCode.IncrementalRoundingOption.Nearest,
						0, CoSCBillingLaborCode.IncrementalRoundingOption.Nearest);
					break;
			}
		}
		
		public void CalculateLaborHours(int lServiceHourCodeID, DateTime dtArrivalDate, DateTime dtDepartureDate, double dbInterruptHours, double dbMinHours, ref double dbLaborHours, ref double dbOvertimeHours)
		{
			CalculateLaborHours(lServiceHourCodeID, dtArrivalDate, dtDepartureDate, dbInterruptHours, dbMinHours,
				ref dbLaborHours, ref dbOvertimeHours, false, CoSCBillingLaborCode.IncrementalBillingOptions.BillActual,
				0, CoSCBillingLaborCode.IncrementalRoundingOption.NextHighest, 
				0, CoSCBillingLaborCode.IncrementalRoundingOption.NextHighest);
		}
		#endregion

		#region Shared Methods

		/// <summary>
		/// Returns IDNull when no service hour code matches the given code.
		/// </summary>
		public static int GetIDForNumber(string sCode)
		{
			int lID;
			Results Data = null;

			try
			{
				SQLString SQL = new SQLString();
				SQL.Append(" SELECT ServiceHourCodeID " +
					" FROM SHServiceHourCodes " +
					" WHERE ServiceHourCode = [@ServiceHourCode]");
				SQL.addString("@ServiceHourCode",sCode);
	
				if ( Connection.ExecuteSQLStringWithRs(SQL, out Data) )
				{
					lID = Data.FieldValueID("ServiceHourCodeID");
				}
				else
				{
					lID = IDNull;
				}
			}
			finally
			{
				Connection.CloseResults (Data);
			}
			return lID;
		}
		#endregion

		#region Destroy
		/// <summary>
		/// Drops the references to the child collections. Reading either property afterwards
		/// creates a new, empty collection.
		/// </summary>
		public void Dispose()
		{
			Holidays = null;
			RegularDays = null;
		}

		~CoShServiceHours()
		{
			Dispose();
		}
		#endregion

	}
}
