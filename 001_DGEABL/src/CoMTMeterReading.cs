/*
 * Holds one meter reading and its flags, loads it from a stored procedure, and writes it back with
 * an insert or an update procedure. Display and Actual use -1 to mean "no value", and most setters
 * mark the object dirty so Save can skip unchanged rows that are already stored. Validate passes
 * the entered value to a stored procedure and turns the severity codes it returns into user
 * messages. Virtual meters build their values from sibling readings in the parent group by filling
 * a formula and evaluating it with a SQL SELECT. Meter and ParentGroup load lazily, but Save,
 * Validate and the neighbour lookups read the _oParentGroup field directly, so a group must be
 * assigned or loaded through ParentGroup first.
 */
using System;
using System.Runtime.InteropServices;
using DG.DB;
using DG.DB.Utils;
using DG.Utils.Obsolete.Conversion;
using DG.Utils;
using DG.Environment;
using DG.Exceptions;
using DG.Resources;
using DG.Common;

namespace DG.EA.BL
{
	[ProgId("CoMTMeterReading_NET.CoMTMeterReading")]
	public class CoMTMeterReading : ICoCollectable
	{
		/// <summary>
		/// Database key. Zero means the reading has not been inserted yet, and Save uses that to
		/// choose the insert procedure.
		/// </summary>
		private int _lID;
		private int _lMeterReadingGroupID;
		private int _lMeterID;
		/// <summary>
		/// -1 means no display value was entered. WillExistAfterSave only keeps readings whose
		/// display is above -1.
		/// </summary>
		private double _dblDisplay;
		/// <summary>
		/// -1 means no actual value. Load maps a null Actual column to -1, and Save sends 0.0
		/// through AddZNDouble in that case.
		/// </summary>
		private double _dblActual;
		private double _dblCredits;
		private string _sRemarks = string.Empty;
		private bool _bIsValidForBilling;
		private bool _bIsEstimate;
		private bool _bIsOverEstimate;
		private bool _bBasedOnEstimated;
		private int _lOverriderID;
		private int _lOverriddenByID;
		private bool _bWasReset;
		private double _dblResetValue;
		private bool _bIsRollOver;
		/// <summary>
		/// Save reads this field, not the IsVirtualMeter property, to decide whether to
		/// recalculate. In this class only Clone assigns it.
		/// </summary>
		private bool _bIsVirtualMeter;

		/// <summary>
		/// Set by most property setters and cleared at the end of Load. Save returns early for rows
		/// that are already stored and are not dirty.
		/// </summary>
		private bool _bIsDirty;
		private bool _bDeleted;
		/// <summary>
		/// Holds the IsValid result of the last Validate call. Its setter does not mark the reading
		/// dirty.
		/// </summary>
		private bool _bHasReadingBeenValidated;
		private bool _bIsValid;
		/// <summary>
		/// Loaded from the database and read-only here. CanBeDeletedInvalidated uses it to block
		/// removing the reading on its own.
		/// </summary>
		private bool _bWasRequired;
		private int _lModelMeterID;
		/// <summary>
		/// Validate sets these two flags from severity types 2 and 1. After writing the row, Save
		/// uses them to run a follow-up estimate procedure.
		/// </summary>
		private bool _bPrevIsOverestimate;
		private bool _bNextIsOverestimate;
		/// <summary>
		/// When set, Save updates the existing row even if the reading was used for billing.
		/// </summary>
		private bool _bInvalidateMode;
		/// <summary>
		/// Loaded from the database. When true, Save inserts a new row and passes the old ID as the
		/// overridden ID.
		/// </summary>
		private bool _bWasUsedForBilling;

		private CoMTMeter _oMeter = null;
		private CoMTMeterReadingGroup _oParentGroup = null;
		private CoMTMeterReading _oPreviousMeterReading = null;
		private CoMTMeterReading _oNextMeterReading = null;
		private CoShTGAttributes _oTGAttribute = null;
				
		/// <summary>
		/// These three dates are the key of the last GetReadingByDate query. A call with the same
		/// three dates reuses the cached result instead of querying again.
		/// </summary>
		private DateTime _dTargetReadingDateCached = Basic.DateNull;
		private DateTime _dMinCachedDate = Basic.DateNull;
		private DateTime _dMaxCachedDate = Basic.DateNull;
		
		/// <summary>
		/// Cached result of GetReadingByDate. Before the first query the cached date is the null
		/// date.
		/// </summary>
		private bool _bAlreadyQueried = false;
		private double _dblCachedActual = 0;
		private DateTime _dCachedReadingDate = Basic.DateNull;

		private const string ME_NAME = "CoMTMeterReading";
		/// <summary>
		/// Static format string shared by all instances. It is used for every number shown in the
		/// GUI strings and in Validate messages.
		/// </summary>
		private static string _sMeterFormat = Common.Utils.Format.DecimalFormatString(0);

		public int LastCheckTickCount
		{
			get;
			set;
		}

		/// <summary>
		/// A new reading starts valid and billable, with Display and Actual at the -1 sentinel.
		/// WillExistAfterSave therefore stays false until a display value is set.
		/// </summary>
		public CoMTMeterReading()
		{
			_bIsValid			= true;
			_bIsValidForBilling = true;
			_dblDisplay			= -1;
			_dblActual			= -1;
		}
		
		/// <summary>
		/// Only drops the meter reference. Dispose is what disposes owned objects.
		/// </summary>
		~CoMTMeterReading()
		{
			_oMeter = null;
		}

		#region Properties
		public int ID
		{
			get{return _lID;}
			set
			{
				_lID = value;
				_bIsDirty = true;
			}
		}

		public int MeterReadingGroupID
		{
			get{return _lMeterReadingGroupID;}
			set
			{
				_lMeterReadingGroupID = value;
				_bIsDirty = true;
			}
		}
		
		public int ModelMeterID
		{
			get{return _lModelMeterID;}
			set
			{
				_lModelMeterID = value;
				_bIsDirty = true;
			}
		}

		public int MeterID
		{
			get{return _lMeterID;}
			set
			{
				_lMeterID = value;
				_bIsDirty = true;
			}
		}

		/// <summary>
		/// Writes are ignored for virtual meters, whose value comes from CalcVirtualMeter, and in
		/// that case the reading is not marked dirty. The IsVirtualMeter check may lazily load the
		/// Meter.
		/// </summary>
		public double Display
		{
			get{return _dblDisplay;}
			set
			{
				if (IsVirtualMeter)
				{
					return;
				}
				else
				{
					_dblDisplay = value;
				}
				_bIsDirty = true;
			}
		}

		/// <summary>
		/// The -1 sentinel is shown as "---". Any other value is formatted with the shared meter
		/// format.
		/// </summary>
		public string DisplayForGUIDashes
		{
			get
			{
				if (_dblDisplay != -1)
				{
					return _dblDisplay.ToString(_sMeterFormat);
				}
				else
				{
					return "---";
				}
			}
		}

		/// <summary>
		/// For numeric controls the -1 sentinel becomes 0.
		/// </summary>
		public double DisplayForGUI
		{
			get
			{
				if (_dblDisplay != -1)
				{
					return _dblDisplay;
				}
				else
				{
					return 0;
				}
			}
		}

		/// <summary>
		/// Only GetActual sets this flag, from the CalcActual procedure's output.
		/// </summary>
		public bool BasedOnEstimated
		{
			get{return _bBasedOnEstimated;}
		}

		/// <summary>
		/// Same virtual-meter rule as Display: writes are ignored and the dirty flag is left alone.
		/// </summary>
		public double Actual
		{
			get{return _dblActual;}
			set
			{
				if (IsVirtualMeter)
				{
					return;
				}
				else
				{
					_dblActual = value;
				}
				_bIsDirty = true;
			}
		}

		public string ActualForGUIDashes
		{
			get
			{
				if(_dblActual != -1)
				{
					return _dblActual.ToString(_sMeterFormat);
				}
				else
				{
					return "---";
				}
			}
		}

		public double ActualForGUI
		{
			get
			{
				if(_dblActual != -1)
				{
					return _dblActual;
				}
				else
				{
					return 0;
				}
			}
		}

		public double Credits
		{
			get{return _dblCredits;}
			set
			{
				_dblCredits = value;
				_bIsDirty = true;
			}
		}

		/// <summary>
		/// Unlike Display and Actual, credits use zero as the empty value, and zero is shown as
		/// "---".
		/// </summary>
		public string CreditsForGUIDashes
		{
			get
			{
				if(_dblCredits != 0)
				{
					return _dblCredits.ToString(_sMeterFormat);
				}
				else
				{
					return "---";
				}
			}
		}

		public double CreditsForGUI
		{
			get
			{
				if(_dblCredits != 0)
				{
					return _dblCredits;
				}
				else
				{
					return 0;
				}
			}
		}

		public string Remarks
		{
			get{return _sRemarks;}
			set
			{
				_sRemarks = value;
				_bIsDirty = true;
			}
		}

		public bool IsValidForBilling
		{
			get{return _bIsValidForBilling;}
			set
			{
				_bIsValidForBilling = value;
				_bIsDirty = true;
			}
		}

		public bool IsEstimate
		{
			get{return _bIsEstimate;}
			set
			{
				_bIsEstimate = value;
				_bIsDirty = true;
			}
		}

		public bool IsOverEstimate
		{
			get{return _bIsOverEstimate;}
			set
			{
				_bIsOverEstimate = value;
				_bIsDirty = true;
			}
		}

		public int OverriderID
		{
			get{return _lOverriderID;}
			set
			{
				_lOverriderID = value;
				_bIsDirty = true;
			}
		}

		public int OverriddenByID
		{
			get{return _lOverriddenByID;}
			set
			{
				_lOverriddenByID = value;
				_bIsDirty = true;
			}
		}

		public bool WasReset
		{
			get{return _bWasReset;}
			set
			{
				_bWasReset = value;
				_bIsDirty = true;
			}
		}

		public bool HasReadingBeenValidated
		{
			get
			{
				return _bHasReadingBeenValidated;
			}
			set
			{
				_bHasReadingBeenValidated = value;
			}
		}

		public bool IsValid
		{
			get{return _bIsValid;}
			set
			{
				_bIsValid = value;
				_bIsDirty = true;
			}
		}

		/// <summary>
		/// Write-only. See _bInvalidateMode for how it changes Save.
		/// </summary>
		public bool InvalidateMode
		{
			set{_bInvalidateMode = value;}
		}

		public double ResetValue
		{
			get{return _dblResetValue;}
			set
			{
				_dblResetValue = value;
				_bIsDirty = true;
			}
		}

		public bool IsRollOver
		{
			get{return _bIsRollOver;}
			set
			{
				_bIsRollOver = value;
				_bIsDirty = true;
			}
		}

		/// <summary>
		/// The public setter lets callers clear or set the flag directly, bypassing the property
		/// setters.
		/// </summary>
		public bool IsDirty
		{
			get{return _bIsDirty;}
			set{_bIsDirty = value;}
		}

		public bool Deleted
		{
			get{return _bDeleted;}
			set
			{
				_bDeleted = value;
				_bIsDirty = true;
			}
		}

		public bool WasRequired
		{
			get{return _bWasRequired;}
		}

		/// <summary>
		/// Returns false when no meter can be resolved, that is when MeterID is 0 or less and none
		/// was assigned. Reading Meter here may query the database.
		/// </summary>
		public bool IsVirtualMeter
		{
			get
			{
				bool bIsVirtualMeter = false;

				if(Meter != null)
				{
					bIsVirtualMeter = Meter.IsVirtualMeter;
				}
				return bIsVirtualMeter;
			}
		}

		public bool PrevIsOverestimate
		{
			get{return _bPrevIsOverestimate;}
			set{_bPrevIsOverestimate = value;}
		}

		public bool NextIsOverestimate
		{
			get{return _bNextIsOverestimate;}
			set{_bNextIsOverestimate = value;}
		}

		
		/// <summary>
		/// Created and loaded on first access when MeterID is positive. Otherwise it stays null
		/// unless a meter is assigned through the setter.
		/// </summary>
		public CoMTMeter Meter
		{
			get
			{
				if(_oMeter == null && MeterID > 0)
				{
					_oMeter = new CoMTMeter();
					_oMeter.LoadMeter(MeterID);
				}
				return _oMeter;
			}
			set{_oMeter = value;}
		}

		public CoShTGAttributes TGAttribute
		{
			get{return _oTGAttribute;}
			set{_oTGAttribute = value;}
		}

		/// <summary>
		/// On first access the group is loaded from _lMeterReadingGroupID, and that ID is not
		/// checked first. The setter lets the owning group hand itself in so no load is needed.
		/// </summary>
		public CoMTMeterReadingGroup ParentGroup
		{
			get
			{
				if(_oParentGroup == null)
				{
					_oParentGroup = new CoMTMeterReadingGroup();
					_oParentGroup.Load(_lMeterReadingGroupID);
				}
				return _oParentGroup;
			}
			set{_oParentGroup = value;}
		}

		public bool WasUsedForBilling
		{
			get{return _bWasUsedForBilling;}
		}

		#endregion
		
		#region Main Methods

		/// <summary>
		/// If oRsIN is given, the current row is read from the caller's result set, which stays
		/// open. Otherwise the load procedure runs and its results are closed here. Negative IDs
		/// return false, but zero is queried. Fields are assigned directly, except ID, and the
		/// dirty flag is cleared at the end, so a loaded reading counts as unchanged.
		/// </summary>
		public bool Load(int lMeterReadingID, Results oRsIN)
		{
			Command oCmd = null;
			Results oRs = null;

			if (lMeterReadingID < 0)
			{
				return false;
			}

			if (oRsIN != null)
			{
				oRs = oRsIN;
			}
			else
			{
				oCmd = new Command();
				oCmd.SetProcedure("MT_MeterReadings_Load", 1);
				oCmd.AddID("@vi_MeterReadingID", lMeterReadingID);
				// If the procedure fails, any results it produced are closed before returning
				// false.
				if (! Connection.ExecuteCommandWithRs(oCmd, out oRs))
				{
					if (oRsIN == null)
					{
						Connection.CloseResults(oRs);
					}
					oRs = null;
					return false;
				}
				oCmd = null;
			}

			// ID goes through its setter, which marks the reading dirty. The flag is cleared again
			// at the end of Load.
			ID							= oRs.FieldValueInt("MeterReadingID");
			_lMeterReadingGroupID		= oRs.FieldValueInt("MeterReadingGroupID");
			_lMeterID					= oRs.FieldValueInt("MeterID");
			_dblDisplay					= oRs.FieldValueDouble("Display");
			// A null Actual column becomes the -1 "no value" sentinel.
			_dblActual					= ConvertNull.NullToNegOne(oRs.FieldValue("Actual"));
			_dblCredits					= oRs.NZFieldValueDouble("Credits");
			_sRemarks					= oRs.NZFieldValueString("Remarks");
			_bIsValidForBilling			= oRs.FieldValueBool("IsValidForBilling");
			_bIsEstimate				= oRs.FieldValueBool("IsEstimate");
			_bIsOverEstimate			= oRs.FieldValueBool("IsOverEstimate");
			_lOverriddenByID			= oRs.NZFieldValueInt("OverriddenByID");
			_bWasReset					= oRs.FieldValueBool("WasReset");
			_dblResetValue				= oRs.FieldValueDouble("ResetValue");
			_bIsRollOver				= oRs.FieldValueBool("IsRollOver");
			_bIsValid					= oRs.FieldValueBool("IsValid");
			_bWasRequired				= oRs.FieldValueBool("WasRequired");
			_bWasUsedForBilling			= oRs.FieldValueBool("WasUsedForBilling");
			
			// The meter is reloaded by ID on every Load and replaces any meter assigned earlier.
			_oMeter = new CoMTMeter();
			_oMeter.LoadMeter(this.MeterID);

			if (oRsIN == null)
			{
				Connection.CloseResults(oRs);
			}
			
			_bIsDirty = false;
			
			return true;
		}

		public bool Load(int lMeterReadingID)
		{
			return Load(lMeterReadingID,null);
		}

		/// <summary>
		/// A reading is written only if it has a display value and is not flagged deleted. For
		/// example, a new reading still at Display -1 returns false, and Save returns 0.
		/// </summary>
		public bool WillExistAfterSave()
		{
			return (_dblDisplay > -1 && ! _bDeleted);
		}

		/// <summary>
		/// Returns the stored ID, or 0 when nothing was written. It picks insert or update, sends
		/// the values, reads back a new key, then may call an overestimate procedure flagged by
		/// Validate. Any exception is reissued after resetting ID on the insert paths.
		/// </summary>
		public int Save(bool bPostToMTMeters, bool bPostToContractMeters)
		{
			bool bIsNew = false;
			try
			{
				Command oCmd = null;
				int lMeterReadingSaveID = 0;
				string sProcedure = string.Empty;
				

				//If we are attempting to delete this reading or saving sanity check values to main tables then we don't want to save
				//to the database...
				if(! WillExistAfterSave())
				{
					// Deleted readings and readings without a display value return 0 without
					// touching the database.
					return 0;
				}

				//no need to save, everything is from the Db
				if (ID > 0 && ! _bIsDirty)
				{
					// A stored reading that has not changed needs no write, so 0 is returned.
					return 0;
				}

				if(_bIsVirtualMeter)
				{
					// Recomputes the virtual meter's values from sibling readings before they are
					// sent.
					CalcVirtualMeter();
				}

				//If the meter reading is new, we must always INSERT
				if (ID == 0)
				{
					bIsNew = true;
				}
				else if (_bInvalidateMode)
				{
					// If invalidation mode, we must always UPDATE
					// (so that all of the Dates and Flags are properly saved).

					bIsNew = false;
				}
				else if (this.WasUsedForBilling)
				{
					//If this contract has been billed already, insert instead of update
					bIsNew = true;
					// For a billed reading a new row is inserted, and its old ID travels in
					// @vi_OverriddenID. After execution, ID becomes the new row's key.
					lMeterReadingSaveID = ID;
				}
				else
				{
					bIsNew = false;
				}

				if (bIsNew == true)
				{
					sProcedure = "MT_MeterReadings_Insert";	
				}
				else
				{
					sProcedure = "MT_MeterReadings_Update";	
				}

				oCmd = new Command();
				oCmd.SetProcedure(sProcedure,19);
				
				if (bIsNew)
				{
					// An output parameter returns the key generated for the inserted row.
					oCmd.AddID("@vi_MeterReadingID",0,Command.ParameterDirection.Output);
				}
				else
				{
					oCmd.AddID("@vi_MeterReadingID",ID);
				}
				
				// An invalid parent group makes the reading invalid, and an invalid reading loses
				// its actual (set to -1 and sent as 0). This line needs _oParentGroup to have been
				// set.
				if(!_oParentGroup.IsValid)
				{
					_bIsValid = false;
				}
				if(!_bIsValid)
				{
					_dblActual = -1;
				}

				oCmd.AddID("@vi_MeterReadingGroupID",_lMeterReadingGroupID);
				oCmd.AddID("@vi_MeterID",_lMeterID);
				oCmd.AddDouble("@vd_Display",_dblDisplay);            
				// The -1 sentinel is sent as 0.0 through AddZNDouble rather than as a real value.
				if (_dblActual == -1)
				{
					oCmd.AddZNDouble("@vd_Actual", 0.0);
				}
				else
				{
					oCmd.AddDouble("@vd_Actual", _dblActual);
				}
				oCmd.AddZNDouble("@vd_Credits",_dblCredits);
				oCmd.AddString("@vs_Remarks",_sRemarks,255);
				oCmd.AddBool("@vb_IsValidForBilling",_bIsValidForBilling);
				oCmd.AddBool("@vb_IsEstimate",_bIsEstimate);
				oCmd.AddBool("@vb_IsOverEstimate",_bIsOverEstimate);
				// Zero for normal inserts and updates. For the billed re-insert it carries the
				// replaced reading's ID.
				oCmd.AddZNID("@vi_OverriddenID",lMeterReadingSaveID);
				oCmd.AddBool("@vb_WasReset",_bWasReset);
				oCmd.AddDouble("@vb_ResetValue",_dblResetValue);
				oCmd.AddBool("@vb_IsRollOver",_bIsRollOver);
				oCmd.AddBool("@vb_IsValid",_bIsValid);
				// The current application user name is sent as the updater, with a length of 8.
				oCmd.AddString("@vs_UpdatorID",DG.Environment.Common.AppUserName,8);
								
				oCmd.AddBool("@vb_PostGeneral",true);
				oCmd.AddBool("@vb_PostToMTMeters",bPostToMTMeters);
				oCmd.AddBool("@vb_PostToSCContractDetailMeters",bPostToContractMeters);

				Connection.ExecuteCommand(oCmd);

				if (bIsNew)
				{
					// From here on, ID identifies the newly inserted row, and the follow-up
					// procedures use it.
					ID = oCmd.ParameterInt("@vi_MeterReadingID");
				}
				oCmd = null;

				// Runs only for non-estimates that Validate flagged. The previous-overestimate
				// case takes precedence, so at most one of the two procedures runs. It passes this
				// reading's ID, meter, actual (0 for -1) and the group's reading date.
				if (PrevIsOverestimate && ! IsEstimate)
				{
					oCmd = new Command();
					oCmd.SetProcedure("MT_PrevIsOverEstimate",4);

					oCmd.AddID("@vi_MeterReadingID",ID);
					oCmd.AddID("@vi_MeterID",MeterID);
					if (_dblActual == -1)
					{
						oCmd.AddZNDouble("@vd_Actual", 0.0);
					}
					else
					{
						oCmd.AddDouble("@vd_Actual", _dblActual);
					}
					oCmd.AddDateTime("@vs_ReadingDate",_oParentGroup.ReadingDate);
								
					Connection.ExecuteCommand(oCmd);
					oCmd = null;
				}
				else if(NextIsOverestimate && !IsEstimate)
				{
					oCmd = new Command();
					oCmd.SetProcedure("MT_NextIsOverEstimate",4);

					oCmd.AddID("@vi_MeterReadingID",ID);
					oCmd.AddID("@vi_MeterID",MeterID);
					if (_dblActual == -1)
					{
						oCmd.AddZNDouble("@vd_Actual", 0.0);
					}
					else
					{
						oCmd.AddDouble("@vd_Actual", _dblActual);
					}
					oCmd.AddDateTime("@vs_ReadingDate",_oParentGroup.ReadingDate);
								
					Connection.ExecuteCommand(oCmd);
					oCmd = null;
				}
			}
			catch(Exception ex)
			{
				// On any insert path, including the billed re-insert, ID is put back to 0 so the
				// object does not keep a key for a row that may not exist.
				if (bIsNew)
				{
					ID = 0;
				}
				throw (DG.Exceptions.Utils.ReissuedException(ex));
			}

			return ID;
		
		}

		/// <summary>
		/// Overload that posts to contract meters by default.
		/// </summary>
		public int Save(bool bPostToMTMeters)
		{
			return Save(bPostToMTMeters,true);
		}

		/// <summary>
		/// Overload that posts to both meter tables by default.
		/// </summary>
		public int Save()
		{
			return Save(true,true);
		}

		/// <summary>
		/// Uses the lMeterReadingID argument, not ID. If the group holds other readings, only this
		/// row is deleted inside a transaction, and success comes from the output flag. If this is
		/// the group's only reading, the whole group is deleted.
		/// </summary>
		public bool Delete(ref int lMeterReadingID)
		{
			//Delete the meter reading

			bool bSuccess = false;
			bool bInTrans = false;

			try
			{
				Command oCmd = null;
				bSuccess = false;

				if(ParentGroup.Count > 1)
				{
					oCmd = new Command();
					oCmd.SetProcedure("MT_MeterReadings_Delete", 2);
					oCmd.AddID("@vi_MeterReadingID", lMeterReadingID);
					oCmd.AddBool("@vb_Success",false,Command.ParameterDirection.Output);
					Connection.BeginTrans("CoMTMeterReading.Delete",ref bInTrans);
					Connection.ExecuteCommand(oCmd);
					bSuccess = oCmd.ParameterBool("@vb_Success");
					Connection.CommitTrans("CoMTMeterReading.Delete",ref bInTrans);
					oCmd = null;
				}
				else
				{
					int lMeterReadingGroupID = ParentGroup.ID;
					bSuccess = ParentGroup.Delete(ref lMeterReadingGroupID);
				}
			}
			finally
			{
				// bInTrans is passed by ref to BeginTrans and CommitTrans. If it is still set
				// here, the rollback runs.
				if(bInTrans)
				{
					Connection.RollbackTrans("CoMTMeterReading.Delete",bInTrans);
				}
			}
				
			return bSuccess;

		}

		/// <summary>
		/// Checks run in order, and the first one that fails sets sMessage and returns false. A
		/// reset reading is blocked while later valid readings exist, and a required reading cannot
		/// be removed alone from a group that has others. Warranty use blocks both actions. For
		/// deletion only, billing use or a transaction type above 0 other than 52 also blocks; for
		/// example, type 0 or 52 passes and type 7 blocks deletion but not invalidation.
		/// </summary>
		public bool CanBeDeletedInvalidated(ref string sMessage, bool bInvalidate)
		{
			if(WasReset)
			{
				if(FutureReadingsExist())
				{
					// The delete wording is chosen first and replaced by the invalidate wording
					// when bInvalidate is true. The next two checks follow the same pattern.
					sMessage = Strings.MessageStringGet(ME_NAME, "ThisMeterReadingWasResetAndCannotBeDeletedUntilAllMeterReadingsAfterThisMeterReadingHaveBeenDeleted");
					if(bInvalidate)
					{
						sMessage = Strings.MessageStringGet(ME_NAME, "ThisMeterReadingWasResetAndCannotBeInvalidatedUntilAllMeterReadingsAfterThisMeterReadingHaveBeenInvalidated");
					}
					return false;
				}
			}

			if(WasRequired && ParentGroup.Count > 1)
			{
				sMessage = Strings.MessageStringGet(ME_NAME, "ThisMeterReadingWasRequiredAtTheTimeOfEntryAndCannotBeDeletedIndividuallyToDeleteThisMeterReadingDeleteTheGroup");
				if(bInvalidate)
				{
					sMessage = Strings.MessageStringGet(ME_NAME, "ThisMeterReadingWasRequiredAtTheTimeOfEntryAndCannotBeInvalidatedIndividuallyToInvalidateThisMeterReadingInvalidateTheGroup");
				}
				return false;
			}

			if(ParentGroup.UsedByWarranty)
			{
				sMessage = Strings.MessageStringGet(ME_NAME, "ThisMeterReadingHasBeenUsedForWarrantyTrackingAndCannotBeDeletedToDeleteThisMeterReadingRemoveItFromTheWarranty");
				if(bInvalidate)
				{
					sMessage = Strings.MessageStringGet(ME_NAME, "ThisMeterReadingHasBeenUsedForWarrantyTrackingAndCannotBeInvalidatedToInvalidateThisMeterReadingRemoveItFromTheWarranty");
				}
				return false;
			}

			if(!bInvalidate)//this is for deletion
			{
				if(WasUsedForBilling)
				{
					sMessage = Strings.MessageStringGet(ME_NAME, "ThisMeterReadingHasBeenUsedForContractBillingAndCannotBeDeleted");
					return false;
				}
				else if((ParentGroup.TransactionTypeID != 52) && (ParentGroup.TransactionTypeID > 0))
                {
					sMessage = Strings.MessageStringGet(ME_NAME, "ThisMeterReadingIsBeingReferencedInOtherContextsOfTheSystemAndCannotBeDeleted");
					return false;
				}
			}

			return true;
		}

		public bool CanBeDeletedInvalidated(ref string sMessage)
		{
			return CanBeDeletedInvalidated(ref sMessage, false);
		}
		
		/// <summary>
		/// True when the query returns a row: a valid reading of the same meter and equipment,
		/// dated on or after this group's date, with a higher ID. The SQL is built by
		/// concatenation, with the date quoted by SQLQuotedDateString and the IDs as numbers.
		/// </summary>
		private bool FutureReadingsExist()
		{
			bool bFutureReadingsExist = false;
			DG.DB.Results oRs = null;

			if (Connection.GetResults("SELECT MeterReadingID FROM MTMeterReadings mtr INNER JOIN MTMeterReadingGroups mtg ON mtg.MeterReadingGroupID = mtr.MeterReadingGroupID " +
				"WHERE mtg.ReadingDate >= "  + Basic.SQLQuotedDateString(this.ParentGroup.ReadingDate) +
				" AND mtr.MeterReadingID > " + this.ID.ToString() +
				"  AND EquipmentID = " + this.ParentGroup.EquipmentID.ToString() +
				" AND mtr.IsValid = 1" +
				" AND mtr.MeterID = " + this.MeterID.ToString(),out oRs))
			{
				bFutureReadingsExist = true;
				Connection.CloseResults(oRs);
			}
			else
			{
				bFutureReadingsExist = false;
			}

			Connection.CloseResults(oRs);
			return bFutureReadingsExist;
		}


		/// <summary>
		/// A null source does nothing. Otherwise field values are copied from the source, including
		/// its ID and dirty flag, and this reading is given the same Meter object. Reading the
		/// source's IsVirtualMeter and Meter may lazily load its meter. The parent group,
		/// billing-use and model meter fields keep their current values.
		/// </summary>
		public void Clone(CoMTMeterReading oTEMPMR)
		{
			if(oTEMPMR != null)
			{
				this._lID = oTEMPMR.ID;
				this._lMeterReadingGroupID = oTEMPMR.MeterReadingGroupID;
				this._lMeterID = oTEMPMR.MeterID;
				this._dblDisplay = oTEMPMR.Display;
				this._dblActual = oTEMPMR.Actual;
				this._dblCredits = oTEMPMR.Credits;
				this._sRemarks = oTEMPMR.Remarks;
				this._bIsValidForBilling = oTEMPMR.IsValidForBilling;
				this._bIsEstimate = oTEMPMR.IsEstimate;
				this._bIsOverEstimate = oTEMPMR.IsOverEstimate;
				this._lOverriderID = oTEMPMR.OverriderID;
				this._lOverriddenByID	= oTEMPMR.OverriddenByID;
				this._bWasReset = oTEMPMR.WasReset;
				this._dblResetValue = oTEMPMR.ResetValue;
				this._bIsRollOver = oTEMPMR.IsRollOver;
				this._bIsDirty = oTEMPMR.IsDirty;
				this._bDeleted = oTEMPMR.Deleted;
				this._bIsVirtualMeter = oTEMPMR.IsVirtualMeter;
				this._bIsValid = oTEMPMR.IsValid;
				this._bWasRequired = oTEMPMR.WasRequired;
				this._oMeter = oTEMPMR.Meter;
			}
		}

		/// <summary>
		/// The meter formula is a comma list: an expression with '?' placeholders, then IDs passed
		/// to GetMeterReadingByTypeID. For example, "?+?,3,5" with actuals 100 and 50 becomes
		/// "100+50". SELECT Value = 100+50 returns 150, so Actual is 150, and Display is calculated
		/// the same way from the sibling displays.
		/// </summary>
		public void CalcVirtualMeter()
		{
			Results oRs = null;
			try
			{
				string sFormula = string.Empty;
				string[] aryFormula = null;
                string sDisplayFormula = string.Empty;
				CoMTMeterReading oEXTMR = null;
				string sSQL = string.Empty;
				double dblReturn = 0.0;


				// Returns silently when no meter object is loaded, when the meter is not virtual,
				// or when it has no formula. This uses the _oMeter field, not the lazy Meter
				// property.
				if(_oMeter == null)
				{
					return;
				}
				if(!_oMeter.IsVirtualMeter)
				{
					return;
				}
				if(_oMeter.MeterFormula.Length<1)
				{
					return;
				}

				aryFormula = _oMeter.MeterFormula.Split(',');
				sFormula = aryFormula[0];

                //Maintain a "Display" version of the formula also
                sDisplayFormula = sFormula;

				// Starts at 1 because element 0 is the expression itself. int.Parse throws on a
				// non-numeric element, and the catch reissues that exception.
				for (int i = 1; i < aryFormula.Length; i++)
                { 
					oEXTMR = _oParentGroup.GetMeterReadingByTypeID(int.Parse(aryFormula[i]));
					if (oEXTMR == null)
					{
						throw (new InformationalException(DG.Resources.Strings.MessageStringGet(ME_NAME,"TheVirtualMeterDidNoFindAllMeterReadingsDefinedInTheFormulaTheFormulaMayBeInvalid")));
					}
					// If any source reading has no actual, this reading becomes empty (-1 for both
					// values) and no SQL runs.
					if (oEXTMR.Actual == -1)
					{
						_dblActual = -1;
						_dblDisplay = -1;
						oEXTMR = null;
						return;
					}

					//Replace Actual Values
					int nIndex = sFormula.IndexOf("?");
					sFormula = sFormula.Remove(nIndex, 1);
					sFormula = sFormula.Insert(nIndex, oEXTMR.Actual.ToString());

					//Now do the same with the Display
					nIndex = sDisplayFormula.IndexOf("?");
					sDisplayFormula = sDisplayFormula.Remove(nIndex, 1);
					sDisplayFormula = sDisplayFormula.Insert(nIndex, oEXTMR.Display.ToString());
					
					oEXTMR = null;
				}

				// If placeholders remain because the formula lists fewer IDs than '?', the stored
				// values are left unchanged.
				if (sFormula.IndexOf('?') >= 0)
				{
					return;
				}

				if (sDisplayFormula.IndexOf('?') >= 0)
				{
					return;
				}

				// The filled expression is evaluated by the database as a one-column SELECT.
				sSQL = "SELECT Value = " + sFormula;
				if (Connection.GetResults(sSQL,out oRs) == false)
				{
					return;
				}

				dblReturn = oRs.FieldValueDouble("Value");
				Connection.CloseResults(oRs);
				
				// Math.Round with no mode rounds halves to even, so 150.5 becomes 150 and 151.5
				// becomes 152.
				_dblActual = System.Math.Round(dblReturn,0);

				//Don't recalculate the formula if they are the same
				if (sFormula == sDisplayFormula)
				{
					_dblDisplay = System.Math.Round(dblReturn,0);
				}
				else
				{
					sSQL = "SELECT Value = " + sDisplayFormula;
					if (Connection.GetResults(sSQL,out oRs) == false)
					{
						return;
					}

					dblReturn = oRs.FieldValueDouble("Value");
					Connection.CloseResults(oRs);

					_dblDisplay = System.Math.Round(dblReturn,0);
				}

				// Marks the reading dirty so the recomputed values are written on the next Save.
				_bIsDirty = true;

			}
			catch(Exception ex)
			{
				// Closes any open results before the reissued exception leaves the method.
				Connection.CloseResults(oRs);
				throw (DG.Exceptions.Utils.ReissuedException(ex));
			}

			return;
		}

		/// <summary>
		/// Returns the procedure's IsValid result and writes the computed actual to dblActual.
		/// strMessage explains a rejection or an estimate conflict, strSanityMessage warns about
		/// unusual usage, and nSeverity carries the severity. Readings with MeterID 0 take a local
		/// digit check instead of the procedure call.
		/// </summary>
		public bool Validate(double dblDisplay, bool bIsEstimate, bool bIsRollOver, bool bCalcRollover, ref double dblActual, ref string strMessage, ref string strSanityMessage, ref int nSeverity)
		{
			bool bIsValid = false;
			Command oCmd = null;
			bool bWithinSanityCheck = false;
			double dblAverageUsage;
			double dblNextDisplay;
			DateTime dteNextDate = Basic.DateNull;
			double dblNextNonEstDisplay;
			DateTime dteNextNonEstDate = Basic.DateNull;
			double dblPrevNonEstDisplay;
			double dblPrevResetValue;
			bool blnPrevReset;
			DateTime dteDateReading = Basic.DateNull;
			double dblDisplayReading;
			DateTime dteDisplayFoundReading = Basic.DateNull;
			double dblEstimatedDisplay;
			double dblToleranceBuffer;
			int nSeverityType = 0;


			bIsValid = false;

			//Must consider the following:
			//If the meter is a model meter, then don't go through this set of code.
			if (MeterID == 0)
			{
				if (ModelMeterID > 0)
				{
					if (Meter.MeterDigits == 0)
					{
						dblActual = dblDisplay;
						bIsValid = true;
                    
					}
					else if (dblDisplay.ToString().Trim().Length <= Meter.MeterDigits)
					{
						dblActual = dblDisplay;
						bIsValid = true;
					}
					else
					{
						strMessage = "This meter reading exceeds the meter digits of (" + Meter.MeterDigits.ToString() + ") set on this meter";
						bIsValid = false;
					}

				}
				return bIsValid;
			}

			oCmd = new Command();

			oCmd.SetProcedure("MT_MeterReadings_Validate_Ex",42);

			oCmd.AddID("@vi_MeterID",MeterID);
			// The parent group's reading date comes from _oParentGroup, which must already be set.
			oCmd.AddDateTime("@vd_Date",this._oParentGroup.ReadingDate);
			oCmd.AddID("@vi_MeterReadingID",ID);
			oCmd.AddBool("@vb_IsEstimate",bIsEstimate);
			oCmd.AddDouble("@vd_Display",dblDisplay);
			oCmd.AddBool("@vb_CalcRollover",bCalcRollover);


			oCmd.AddBool("@rb_IsRollover",bIsRollOver,Command.ParameterDirection.InputOutput);
			oCmd.AddDecimal("@rd_Actual",0,18,6,Command.ParameterDirection.Output);
			oCmd.AddInt("@ri_Severity",0,Command.ParameterDirection.Output);
			oCmd.AddBool("@rb_IsValid",false,Command.ParameterDirection.Output);
			oCmd.AddBool("@rb_WithinSanityCheck",false,Command.ParameterDirection.Output);
			oCmd.AddInt("@ri_SeverityType",0,Command.ParameterDirection.Output);
			oCmd.AddID("@ri_PrevMeterReadingID",0,Command.ParameterDirection.Output);
			oCmd.AddDecimal("@rd_PrevDisplay",0,18,6,Command.ParameterDirection.Output);
			oCmd.AddDecimal("@rd_PrevActual",0,18,6,Command.ParameterDirection.Output);
			oCmd.AddDate("@rd_PrevDate",Basic.DateNull,Command.ParameterDirection.Output);
			oCmd.AddBool("@rb_PrevWasReset",false,Command.ParameterDirection.Output);
			oCmd.AddDecimal("@rd_PrevResetValue",0,18,6,Command.ParameterDirection.Output);
            oCmd.AddBool("@rb_PrevIsEstimate",false,Command.ParameterDirection.Output);
			oCmd.AddID("@ri_PrevMeterReadingID_NonEst",0,Command.ParameterDirection.Output);
			oCmd.AddDecimal("@rd_PrevDisplay_NonEst",0,18,6,Command.ParameterDirection.Output);
			oCmd.AddDecimal("@rd_PrevActual_NonEst",0,18,6,Command.ParameterDirection.Output);
			oCmd.AddDateTime("@rd_PrevDate_NonEst",Basic.DateNull,Command.ParameterDirection.Output);
			oCmd.AddBool("@rb_PrevWasReset_NonEst",false,Command.ParameterDirection.Output);
			oCmd.AddDecimal("@rd_PrevResetValue_NonEst",0,18,6,Command.ParameterDirection.Output);
			oCmd.AddID("@ri_NextMeterReadingID",0,Command.ParameterDirection.Output);
			oCmd.AddDecimal("@rd_NextDisplay",0,18,6,Command.ParameterDirection.Output);
			oCmd.AddDecimal("@rd_NextActual",0,18,6,Command.ParameterDirection.Output);
			oCmd.AddDateTime("@rd_NextDate",Basic.DateNull,Command.ParameterDirection.Output);
			oCmd.AddBool("@rb_NextWasReset",false,Command.ParameterDirection.Output);
			oCmd.AddDecimal("@rd_NextResetValue",0,18,6,Command.ParameterDirection.Output);
            oCmd.AddBool("@rb_NextIsEstimate",false,Command.ParameterDirection.Output);
			oCmd.AddID("@ri_NextMeterReadingID_NonEst",0,Command.ParameterDirection.Output);
			oCmd.AddDecimal("@rd_NextDisplay_NonEst",0,18,6,Command.ParameterDirection.Output);
			oCmd.AddDecimal("@rd_NextActual_NonEst",0,18,6,Command.ParameterDirection.Output);
			oCmd.AddDateTime("@rd_NextDate_NonEst",Basic.DateNull,Command.ParameterDirection.Output);
			oCmd.AddBool("@rb_NextWasReset_NonEst",false,Command.ParameterDirection.Output);
			oCmd.AddDecimal("@rd_NextResetValue_NonEst",0,18,6,Command.ParameterDirection.Output);
			oCmd.AddDecimal("@rd_Avg",0,18,6,Command.ParameterDirection.Output);
			oCmd.AddDecimal("@rd_EstDisplay",0,18,6,Command.ParameterDirection.Output);
			oCmd.AddDecimal("@rd_EstActual",0,18,6,Command.ParameterDirection.Output);
			oCmd.AddBool("@rb_EstIsRollover",false,Command.ParameterDirection.Output);

			// The validated flag and both overestimate flags are cleared before execution, so a
			// failed call leaves them false.
			_bHasReadingBeenValidated = false;

			PrevIsOverestimate = false;
			NextIsOverestimate = false;
			Connection.ExecuteCommand(oCmd);

			nSeverity = oCmd.ParameterInt("@ri_Severity");
			_bHasReadingBeenValidated = oCmd.ParameterBool("@rb_IsValid");
			nSeverityType = oCmd.ParameterInt("@ri_SeverityType");
			// A null sanity result counts as within the check, so no sanity warning is produced.
			bWithinSanityCheck = oCmd.ParameterIsNull("@rb_WithinSanityCheck") || oCmd.ParameterBool("@rb_WithinSanityCheck") ? true : false;
			dblAverageUsage = oCmd.NZParameterDouble("@rd_Avg");
			dblNextDisplay = oCmd.NZParameterDouble("@rd_NextDisplay");
			dteNextDate = oCmd.NZParameterDateTime("@rd_NextDate");
			dblNextNonEstDisplay = oCmd.NZParameterDouble("@rd_NextDisplay_NonEst");
			dteNextNonEstDate = oCmd.NZParameterDateTime("@rd_NextDate_NonEst");
			dblPrevNonEstDisplay = oCmd.NZParameterDouble("@rd_PrevDisplay_NonEst");
			dblPrevResetValue = oCmd.NZParameterDouble("@rd_PrevResetValue_NonEst");
			blnPrevReset = oCmd.NZParameterBool("@rb_PrevWasReset_NonEst");
			dteDateReading = oCmd.NZParameterDateTime("@rd_PrevDate_NonEst");
			dblDisplayReading = oCmd.NZParameterDouble("@rd_PrevDisplay");
			dteDisplayFoundReading = oCmd.NZParameterDateTime("@rd_PrevDate");
			dblEstimatedDisplay = oCmd.NZParameterDouble("@rd_EstDisplay");

			// The computed actual is passed back only when the procedure accepted the reading.
			// Otherwise the caller gets 0.
			if (_bHasReadingBeenValidated)
			{
				dblActual = oCmd.NZParameterDouble("@rd_Actual");
			}
			else
			{
				dblActual = 0;
			}
									
			// Only the first matching branch sets the message. Severity types 1 and 2 describe
			// conflicts with estimated neighbours and set the overestimate flags Save acts on.
			// Types 3 to 6 cover being below the previous or above the next non-estimated reading,
			// a future date, and too many digits. A severity of 2 with any other type gets a
			// generic message.
			if ( nSeverityType == 1 && dblNextNonEstDisplay > 0 )
			{
				strMessage = "This meter reading is greater than the estimated meter reading of " + dblNextDisplay.ToString(_sMeterFormat) + " entered on " + DG.Utils.Obsolete.Format.Co_FormatDate(dteNextDate) + ", but is less than the next non-estimated meter reading of " + dblNextNonEstDisplay.ToString(_sMeterFormat) + " entered on " + DG.Utils.Obsolete.Format.Co_FormatDate(dteNextNonEstDate) + ".";
				NextIsOverestimate = true;
			}
			else if (nSeverityType == 1 && !(dblNextNonEstDisplay > 0))
			{
				strMessage = "This meter reading is greater than the estimated meter reading of " + dblNextDisplay.ToString(_sMeterFormat) + " entered on " + DG.Utils.Obsolete.Format.Co_FormatDate(dteNextDate) + ".";
			}
			else if (nSeverityType == 2 && dblPrevNonEstDisplay > 0)
			{
				strMessage = "This meter reading is less than the estimated meter reading of " + dblDisplayReading.ToString(_sMeterFormat) + " entered on " + DG.Utils.Obsolete.Format.Co_FormatDate(dteDisplayFoundReading) + ", but is greater than the previous non-estimated meter reading of " + dblPrevNonEstDisplay.ToString(_sMeterFormat) + " entered on " + DG.Utils.Obsolete.Format.Co_FormatDate(dteDateReading) + ".";
				PrevIsOverestimate = true;
			}
			else if (nSeverityType == 2 && !(dblPrevNonEstDisplay > 0))
			{
				strMessage = "This meter reading is less than the estimated meter reading of " + dblDisplayReading.ToString(_sMeterFormat) + " entered on " + DG.Utils.Obsolete.Format.Co_FormatDate(dteDisplayFoundReading) + ".";
				PrevIsOverestimate = true;
			}
			else if (nSeverityType == 3)
			{
				if (!blnPrevReset)
				{
					strMessage = "This meter reading is less than the previous non-estimated meter reading of (" + dblPrevNonEstDisplay.ToString(_sMeterFormat) + ") entered on " + DG.Utils.Obsolete.Format.Co_FormatDate(dteDateReading) + ".";
				}
				else
				{
					// When the previous non-estimated reading was a reset, its reset value is
					// quoted instead of its display.
					strMessage = "This meter reading is less than the previous non-estimated meter reading of (" + dblPrevResetValue.ToString(_sMeterFormat) + ") entered on " + DG.Utils.Obsolete.Format.Co_FormatDate(dteDateReading) + ".";
				}
			}
			else if (nSeverityType == 4)
			{
				strMessage = "This meter reading is greater than the next non-estimated meter reading of " + dblNextDisplay.ToString(_sMeterFormat) + " entered on " + DG.Utils.Obsolete.Format.Co_FormatDate(dteNextDate) + ".";
			}
			else if (nSeverityType == 5)
			{
				strMessage = "This meter reading date of " + DG.Utils.Obsolete.Format.Co_FormatDate(this._oParentGroup.ReadingDate) + " is in the future.";
			}
			else if (nSeverityType == 6)
			{
				strMessage = "This meter reading has more than the allowed digits of " + Meter.MeterDigits.ToString();
			}
			else if (nSeverity == 2)
			{
				strMessage = "This meter reading can't be accepted. (Severity Type: " + nSeverityType.ToString() + ")";
			}
			else
			{
				strMessage = "";
			}

			// Built independently of strMessage. The registry buffer is multiplied by 100 for the
			// percentage shown, so 0.25 appears as 25.
			if (bWithinSanityCheck == false)
			{
				dblToleranceBuffer = DG.DB.Utils.Core.GetRegValueEZDouble(Core.REG_SUBKEY_ENUM.MULTITREK,"MeterValidationBuffer");
				dblToleranceBuffer = dblToleranceBuffer * 100;

				strSanityMessage = "The entered meter reading exceeds the tolerance buffer for the given time period.\n\n" +
					"The system is configured to issue this warning if a meter is too high based on a " +
					dblToleranceBuffer.ToString() + "% buffer on the predicted \n" +
					"amount based on a monthly average usage of (" +
					dblAverageUsage.ToString(_sMeterFormat) + ") for this meter.  ";			
			}
			else
			{
				strSanityMessage = "";	
			}

			bIsValid = _bHasReadingBeenValidated;

			oCmd = null;
			return bIsValid;
		}

		/// <summary>
		/// Asks the CalcActual procedure for the actual that matches the current display and
		/// rollover flag. It also records whether that actual relied on estimated readings, and
		/// marks the reading dirty.
		/// </summary>
		private void GetActual()
		{
			Command oCmd = null;
			oCmd = new Command();
			oCmd.SetProcedure("MT_MeterReadings_CalcActual", 7);
			oCmd.AddID("@vi_MeterID",MeterID);
			oCmd.AddDateTime("@vd_Date",this._oParentGroup.ReadingDate);
			oCmd.AddID("@vi_MeterReadingID",ID);
			oCmd.AddDouble("@vd_Display",Display);
			oCmd.AddBool("@vb_IsRollover",IsRollOver);
			oCmd.AddDecimal("@rd_Actual",0,18,6,Command.ParameterDirection.Output);
			oCmd.AddBool("@rb_BasedOnEstimated",false,Command.ParameterDirection.Output);
    
			Connection.ExecuteCommand(oCmd);

			_dblActual = oCmd.NZParameterDouble("@rd_Actual");
			_bBasedOnEstimated = oCmd.ParameterBool("@rb_BasedOnEstimated");

			oCmd = null;
			_bIsDirty = true;
			
		}

		/// <summary>
		/// Disposes the owned meter and the cached neighbour readings. The parent group and TG
		/// attribute references are dropped without being disposed.
		/// </summary>
		public void Dispose()
		{
			if(_oMeter != null)
			{
				_oMeter.Dispose();
				_oMeter = null;
			}
			if(_oParentGroup != null)
			{
				_oParentGroup = null;
			}
			if(_oPreviousMeterReading != null)
			{
				_oPreviousMeterReading.Dispose();
				_oPreviousMeterReading = null;
			}
			if(_oNextMeterReading != null)
			{
				_oNextMeterReading.Dispose();
				_oNextMeterReading = null;
			}
			if(_oTGAttribute != null)
			{
				_oTGAttribute = null;
			}
		}



		#endregion
		#region Individualized Methods

		/// <summary>
		/// Checks SCBillingMeters first and then SCProposalMeters, returning true as soon as either
		/// count for this reading's ID, as begin or end, is above zero.
		/// </summary>
		public bool IsReferencedInBilling()
		{
			SQLString oString = new SQLString();
			// [@MeterReadingID] is a placeholder that SQLString fills from the addInt call below.
			oString.Append("SELECT COUNT(*) FROM SCBillingMeters WHERE BeginMeterReadingID = [@MeterReadingID] OR EndMeterReadingID = [@MeterReadingID]");
			oString.addInt("@MeterReadingID",_lID);
			if (Connection.GetSingleDBValueNZInt(oString.getSQLString()) > 0)
			{
				oString = null;
				return true;
			}

			oString = new SQLString();
			oString.Append("SELECT COUNT(*) FROM SCProposalMeters WHERE BeginMeterReadingID = [@MeterReadingID] OR EndMeterReadingID = [@MeterReadingID]");
			oString.addInt("@MeterReadingID",_lID);
			if(Connection.GetSingleDBValueNZInt(oString.getSQLString()) > 0)
			{
				oString = null;
				return true;
			}
			
			oString = null;
			return false;
		}

		/// <summary>
		/// Same test as IsReferencedInBilling, against the billing queue table only.
		/// </summary>
		public bool IsReferencedInBillingQueue()
		{
			SQLString oString = new SQLString();
			oString.Append("SELECT COUNT(*) FROM SCQBillingMeters WHERE BeginMeterReadingID = [@MeterReadingID] OR EndMeterReadingID = [@MeterReadingID]");
			oString.addInt("@MeterReadingID",_lID);
			if (Connection.GetSingleDBValueNZInt(oString.getSQLString()) > 0)
			{
				oString = null;
				return true;
			}
			
			oString = null;
			return false;
		}

		/// <summary>
		/// Each read runs the procedure again and returns the ID of the previous non-estimated
		/// reading of this meter. As a side effect it marks this reading dirty. _oParentGroup must
		/// already be set.
		/// </summary>
		public int GetPreviousReadingID
		{
			get
			{
				int lID=0;
				Command oCmd = new Command();
				oCmd.SetProcedure("MT_MeterReadings_GetPrevious_NonEstimated", 9);
				oCmd.AddID("@vi_MeterID",MeterID);
				oCmd.AddDateTime("@vd_Date",this._oParentGroup.ReadingDate);
				oCmd.AddID("@vi_MeterReadingID",ID);
				oCmd.AddID("@rb_PrevMeterReadingID",0,Command.ParameterDirection.Output);
				oCmd.AddDecimal("@rd_PrevDisplay",0,18,6,Command.ParameterDirection.Output);
				oCmd.AddDecimal("@rd_PrevActual",0,18,6,Command.ParameterDirection.Output);
				oCmd.AddDateTime("@rd_PrevDate",Basic.DateNull,Command.ParameterDirection.Output);
				oCmd.AddBool("@rb_PrevWasReset",false,Command.ParameterDirection.Output);
				oCmd.AddDecimal("@rd_PrevResetValue",0,18,6,Command.ParameterDirection.Output);
				Connection.ExecuteCommand(oCmd);
				lID = oCmd.ParameterInt("@rb_PrevMeterReadingID");
				oCmd = null;
				_bIsDirty = true;
				return lID;
			}
		}

		/// <summary>
		/// Mirror of GetPreviousReadingID for the next non-estimated reading, read back through
		/// ParameterID.
		/// </summary>
		public int GetNextReadingID
		{
			get
			{
				int lID=0;
				Command oCmd = new Command();
				oCmd.SetProcedure("MT_MeterReadings_GetNext_NonEstimated", 9);
				oCmd.AddID("@vi_MeterID",MeterID);
				oCmd.AddDateTime("@vd_Date",this._oParentGroup.ReadingDate);
				oCmd.AddID("@vi_MeterReadingID",ID);
				oCmd.AddID("@rb_NextMeterReadingID",0,Command.ParameterDirection.Output);
				oCmd.AddDecimal("@rd_NextDisplay",0,18,6,Command.ParameterDirection.Output);
				oCmd.AddDecimal("@rd_NextActual",0,18,6,Command.ParameterDirection.Output);
				oCmd.AddDateTime("@rd_NextDate",Basic.DateNull,Command.ParameterDirection.Output);
				oCmd.AddBool("@rb_NextWasReset",false,Command.ParameterDirection.Output);
				oCmd.AddDecimal("@rd_NextResetValue",0,18,6,Command.ParameterDirection.Output);
				Connection.ExecuteCommand(oCmd);
				lID = oCmd.ParameterID("@rb_NextMeterReadingID");
				oCmd = null;
				_bIsDirty = true;
				return lID;
			}
		}

		/// <summary>
		/// The first found reading is cached until ClearPreviousMeterReading runs. If no ID above
		/// zero comes back, nothing is cached, null is returned, and the next call queries again.
		/// </summary>
		public CoMTMeterReading get_PreviousMeterReading(int lIndex)
		{
			CoMTMeterReading oMR = null;
			int lID = 0;
			if(_oPreviousMeterReading == null)
			{
				lID = GetPreviousReadingID;
				if(lID > 0)
				{
					oMR = new CoMTMeterReading();
					oMR.Load(lID);
					_oPreviousMeterReading = oMR;
					oMR = null;
				}
			}
			return _oPreviousMeterReading;
		}

		/// <summary>
		/// Same caching rule as get_PreviousMeterReading, cleared by ClearNextMeterReading.
		/// </summary>
		public CoMTMeterReading get_NextMeterReading(int lIndex)
		{
			CoMTMeterReading oMR = null;
			int lID = 0;
			if(_oNextMeterReading == null)
			{
				lID = GetNextReadingID;
				if(lID > 0)
				{
					oMR = new CoMTMeterReading();
					oMR.Load(lID);
					_oNextMeterReading = oMR;
					oMR = null;
				}
			}
			return _oNextMeterReading;
		}

		public void ClearPreviousMeterReading()
		{
			_oPreviousMeterReading = null;
		}

		public void ClearNextMeterReading()
		{
			_oNextMeterReading = null;
		}

		/// <summary>
		/// With no parent group, nothing is marked. For a virtual meter, each source reading found
		/// in the group from index 1 on has its meter and TG attribute marked required and visible;
		/// a missing source stops the loop early. A plain meter marks only itself.
		/// </summary>
		public bool MarkMetersAsRequired()
		{
			bool bMark = false;
			CoMTMeterReading oMRTemp = null;

			bMark = false;

			if(_oParentGroup == null)
			{
				return bMark;
			}

			if(IsVirtualMeter)
			{
				for(int n=1;n<Meter.VirtualMeter().Count;n++)
				{
					oMRTemp = _oParentGroup.GetMeterReadingByTypeID(Convert.ToInt32(Meter.VirtualMeter().get_Item(n)));
					if(oMRTemp == null)
					{
						return bMark;
					}

					oMRTemp.Meter.RequireReading = true;

					if(oMRTemp.TGAttribute != null)
					{
						oMRTemp.TGAttribute.Required = true;
						oMRTemp.TGAttribute.Hidden = false;
					}

					oMRTemp = null;
				}
				bMark = true;
			
			}
			else
			{
				bMark = true;
				Meter.RequireReading = true;
				if(TGAttribute != null)
				{
					TGAttribute.Required = true;
					TGAttribute.Hidden = false;
				}
			}

			return false;
		}

		/// <summary>
		/// Builds an unsaved reading with ID 0 that has the same values but no group. MeterID is
		/// set first, so the Display and Actual setters may load the meter; for a virtual meter
		/// they ignore the values, which stay -1.
		/// </summary>
		public CoMTMeterReading CopyOf()
		{
			CoMTMeterReading oCR = new CoMTMeterReading();
			oCR.MeterID = _lMeterID;
			oCR.Display = _dblDisplay;
			oCR.Actual = _dblActual;
			oCR.Credits = _dblCredits;
			oCR.Remarks = _sRemarks;
			oCR.IsValidForBilling = _bIsValidForBilling;
			oCR.IsEstimate = _bIsEstimate;
			oCR.IsOverEstimate = _bIsOverEstimate;
			oCR.IsValid = _bIsValid;

			return oCR;
		}

		/// <summary>
		/// Finds the valid reading of this meter whose group date lies in [dMinDate, dMaxDate] and
		/// is closest in days to the target. For example, with a target of day 15 and readings on
		/// days 10 and 18, day 18 wins at 3 days against 5. The result is cached per date triple.
		/// </summary>
		public bool GetReadingByDate(DateTime dTargetReadingDate, DateTime dMinDate, DateTime dMaxDate, bool bForceRequery, bool bSetObject, ref double dblActual, ref DateTime dReadingDate)
		{
		
			bool bRet = false;
			SQLString oString;
			Results oRs;
			bool bOK;

			// The query runs again when nothing is cached yet, when any of the three dates
			// differs, or when bForceRequery is set.
			if((!_bAlreadyQueried || _dTargetReadingDateCached != dTargetReadingDate || 
				_dMinCachedDate != dMinDate || _dMaxCachedDate != dMaxDate) || bForceRequery)
			{
				oString = new SQLString();

				oString.Append(" SELECT TOP 1 mr.Display, mr.Actual, mr.IsEstimate, mrg.ReadingDate ");
				oString.Append(" FROM MTMeterReadings mr ");
				oString.Append("     INNER JOIN MTMeterReadingGroups mrg ON mrg.MeterReadingGroupID = mr.MeterReadingGroupID ");
				oString.Append(" WHERE mr.MeterID = [@MeterID] AND mr.IsValid = 1 ");
				oString.Append(" AND mrg.ReadingDate >= [@MinDate] AND mrg.ReadingDate <= [@MaxDate] ");
				oString.addDate("@MinDate",dMinDate);
				oString.addDate("@MaxDate",dMaxDate);
				oString.Append(" ORDER BY ABS(DATEDIFF(d,mrg.ReadingDate,[@TargetDate])) ASC ");
				oString.addID("@MeterID",_lMeterID);
				oString.addDate("@TargetDate",dTargetReadingDate);
	
				bOK = Connection.ExecuteSQLStringWithRs(oString,out oRs);
				if(bOK)
				{
					// With bSetObject the found values are also written onto this reading, without
					// marking it dirty.
					if(bSetObject)
					{
						_dblDisplay = oRs.FieldValueDouble("Display");
						_dblActual = oRs.FieldValueDouble("Actual");
						_bIsEstimate = oRs.FieldValueBool("IsEstimate");
					}
					dblActual = oRs.FieldValueDouble("Actual");
					dReadingDate = oRs.FieldValueDateTime("ReadingDate");
					bRet = true;
                    
				}
				Connection.CloseResults(oRs);

				// The cache is refreshed even when no row was found. In that case it stores the
				// ref values exactly as the caller passed them in.
				_bAlreadyQueried = true;
				_dTargetReadingDateCached = dTargetReadingDate;
				_dMinCachedDate = dMinDate;
				_dMaxCachedDate = dMaxDate;
				_dblCachedActual = dblActual;
				_dCachedReadingDate = dReadingDate;

			}
			else	//Use the object....
			{
				// A cache hit reports success only when the cached reading date is not the null
				// date. Otherwise it returns false and leaves the ref values untouched.
				if (!Basic.IsDateNull(_dCachedReadingDate))
				{
				bRet = true;
				dblActual = _dblCachedActual;
				dReadingDate = _dCachedReadingDate;
			}
			}
			return bRet;
		}

		#endregion
	}
}
