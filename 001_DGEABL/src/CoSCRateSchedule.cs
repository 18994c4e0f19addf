/*
 * Holds one detail step of a rate schedule: a billing cycle number, a method code, an increase
 * value and a rounding digit count. Instances are built and owned by CoSCRateSchedules, which
 * fills them from its joined query through LoadRS and sets Parent. Before saving, the collection
 * stamps each one with the schedule's ID and a fresh DetailID. The Parent link lets a detail raise
 * the collection's dirty flag.
 */
using System.Runtime.InteropServices;
using DG.Environment;
using DG.DB;
using DG.Exceptions;
using DG.Utils;

namespace DG.EA.BL
{
	//----------------------------------------------------------
	// This object is contained within CoSCRateSchedules collection
	// Interfaces:
	//----------------------------------------------------------

	//'@CLASSNAME CoSCRateSchedule_NET.CoSCRateSchedule
	/// <summary>
	/// Contained within the RateSchedules collection
	/// 
	///                       Central reference for Rate Schedules
	/// </summary>
	[ProgId("CoSCRateSchedule_NET.CoSCRateSchedule")]
	public class CoSCRateSchedule : ICoCollectable
	{
		private const string ME_NAME = "CoSCRateSchedule";

		private int _lScheduleID;
		private int _lDetailID;
		private int _iBillingCycleNumber;
		private int _iMethod;
		private double _dbRateIncreaseValue;
		private int _iRoundNoDigits;

		private CoSCRateSchedules _oParent;


		internal void Assign(CoSCRateSchedule oRVal)
		{
			_lDetailID = oRVal.DetailID;
			_lScheduleID = oRVal.ScheduleID;
			_iBillingCycleNumber = oRVal.BillingCycleNumber;
			_iMethod = oRVal.Method;
			_dbRateIncreaseValue = oRVal.RateIncreaseValue;
			_iRoundNoDigits = oRVal.RoundNoDigits;
			// Parent is copied as a reference together with the values; a collection that takes
			// the copy sets itself as its parent.
			_oParent = oRVal.Parent;
		}


		public CoSCRateSchedules Parent

		{
			get
			{
				return _oParent;
			}
			set
			{
				_oParent = value;
			}
		}

		public int DetailID

		{
			get
			{
				return _lDetailID;
			}
			set
			{
				_lDetailID = value;
			}
		}

		public int ScheduleID

		{
			get
			{
				return _lScheduleID;
			}
			set
			{
				_lScheduleID = value;
			}
		}

		public int BillingCycleNumber

		{
			get
			{
				return _iBillingCycleNumber;
			}
			set
			{
				_iBillingCycleNumber = value;
			}
		}

		public int Method

		{
			get
			{
				return _iMethod;
			}
			set
			{
				_iMethod = value;
			}
		}

		public double RateIncreaseValue

		{
			get
			{
				return _dbRateIncreaseValue;
			}
			set
			{
				_dbRateIncreaseValue = value;
			}
		}

		public int RoundNoDigits

		{
			get
			{
				return _iRoundNoDigits;
			}
			set
			{
				_iRoundNoDigits = value;
			}
		}

		/// <summary>
		/// Write-only; only a true value is forwarded, and only when a parent is set, so assigning
		/// false never clears the parent's flag.
		/// </summary>
		public bool IsDirty

		{
			set
			{
				if (_oParent != null)
				{
					if (value == true)
						_oParent.IsDirty = true;
				}
			}
		}

		/// <summary>
		/// Reads the current row without moving it; ScheduleID is not read here and keeps its value
		/// until the collection's Save assigns it.
		/// </summary>
		public void LoadRS(Results rs)
		{
			_lDetailID = rs.FieldValueInt("DetailID");
			_iMethod = rs.FieldValueInt("Method");
			_dbRateIncreaseValue = rs.FieldValueDouble("RateIncreaseValue");
			_iRoundNoDigits = rs.NZFieldValueInt("RoundNoDigits");
			_iBillingCycleNumber = rs.FieldValueInt("BillingCycleNumber");

			IsDirty = false;
		}

		/// <summary>
		/// Always inserts: the collection's Save first deletes every detail row of the schedule, so
		/// each detail is rewritten, not updated.
		/// </summary>
		public void Save()
		{
			Insert();
		}

		private void Insert()
		{
			DG.DB.SQLStatement oSQL = new DG.DB.SQLStatement();


			oSQL.Reset("SCRateScheduleDetails");

			oSQL.addInt("ScheduleID", _lScheduleID);
			// DetailID is written from the value the collection set (1, 2, 3 ... by position), not
			// generated by the database, and the insert's return value is not used.
			oSQL.addInt("DetailID", _lDetailID);
			oSQL.addInt("Method", _iMethod);
			oSQL.addDouble("RateIncreaseValue", _dbRateIncreaseValue);
			oSQL.addInt("RoundNoDigits", _iRoundNoDigits);
			oSQL.addInt("BillingCycleNumber", _iBillingCycleNumber);

			DG.DB.Connection.ExecuteStatement(oSQL, DG.DB.SQLStatement.StatementType.StatementInsert, false);
			oSQL = null;
		}

	}
}
