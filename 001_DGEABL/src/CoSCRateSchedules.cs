/*
 * Keeps a rate schedule's header values together with an ordered list of CoSCRateSchedule details.
 * Load fills both from one joined query. When the dirty flag is set, Save deletes the stored
 * detail rows, inserts or updates the header, then inserts each detail again numbered by position,
 * all in one transaction. Details hold a back-reference to this object so that they can raise its
 * dirty flag.
 */
using System.Runtime.InteropServices;
using DG.EA.BL;
using DG.DB;
using DG.Utils;

namespace DG.EA.BL
{
	using DG.Environment;
	//----------------------------------------------------------
	// Stand-alone collection
	// Interfaces:
	//----------------------------------------------------------

	//'@CLASSNAME CoSCRateSchedules_NET.CoSCRateSchedules

	/// <summary>
	/// Collection of the rate schedule details
	/// 
	///                       Central reference for Rate Schedules
	/// </summary>
	[ProgId("CoSCRateSchedules_NET.CoSCRateSchedules")]
	public class CoSCRateSchedules
	{
		private const string ME_NAME = "CoSCRateSchedules";

		private bool _bIsDirty;
		private int _lScheduleID;
		private string _strSchedule = string.Empty;
		private string _strDescription = string.Empty;
		private int _iScheduleType;
		private DG.Utils.CoCollection<CoSCRateSchedule> _colRateSchedules = new CoCollection<CoSCRateSchedule>();
		private int _lBillingCycleID;
		private bool _bActive;



		/// <summary>
		/// Makes this a deep copy of oRVal: each detail is copied into a new item reparented to
		/// this collection and added in loading mode so the adds do not mark it dirty; the dirty
		/// flag is then copied directly, bypassing the property setter.
		/// </summary>
		public void Assign(CoSCRateSchedules oRVal)
		{
			CoSCRateSchedule rsRateSchedule = null;
			int i = 0;

			Clear();

			for (i = 0; i < oRVal.Count; i++)
			{
				rsRateSchedule = new CoSCRateSchedule();
				rsRateSchedule.Assign(oRVal.Item(i));
				rsRateSchedule.Parent = this;
				Add(ref rsRateSchedule, true);
				rsRateSchedule = null;
			}

			_lScheduleID = oRVal.GetScheduleID();
			_iScheduleType = oRVal.ScheduleType;
			_strSchedule = oRVal.Schedule;
			_strDescription = oRVal.Description;
			_lBillingCycleID = oRVal.BillingCycleID;
			_bActive = oRVal.Active;
			_bIsDirty = oRVal.IsDirty;
		}



		public CoSCRateSchedules Clone()
		{
			CoSCRateSchedules rsNewEntity = null;

			rsNewEntity = new CoSCRateSchedules();
			rsNewEntity.Assign(this);
			return rsNewEntity;
		}

		public bool Active
		{
			get
			{
				return _bActive;
			}
			set
			{
				// Each setter marks the object dirty only when the new value differs, so
				// re-assigning the same value does not trigger a save.
				if (_bActive != value)
					_bIsDirty = true;

				_bActive = value;
			}
		}

		public int BillingCycleID
		{
			get
			{
				return _lBillingCycleID;
			}
			set
			{
				if (_lBillingCycleID != value)
					_bIsDirty = true;

				_lBillingCycleID = value;
			}
		}

		public int ScheduleType
		{
			get
			{
				return _iScheduleType;
			}
			set
			{
				if (_iScheduleType != value)
					_bIsDirty = true;

				_iScheduleType = value;
			}
		}

		public string Schedule
		{
			get
			{
				return _strSchedule;
			}
			set
			{

				if (_strSchedule != value)
					_bIsDirty = true;

				_strSchedule = value;
			}
		}

		public string Description
		{
			get
			{
				return _strDescription;
			}
			set
			{

				if (_strDescription != value)
					_bIsDirty = true;

				_strDescription = value;
			}
		}

		public int Count
		{
			get
			{
				return _colRateSchedules.Count;
			}
		}

		/// <summary>
		/// The setter can only raise the flag: once it is true, assigning false leaves it true.
		/// Only Assign writes the field to false.
		/// </summary>
		public bool IsDirty
		{
			get
			{
				return _bIsDirty;
			}
			set
			{
				if (!_bIsDirty)
					_bIsDirty = value;
			}
		}


		public int GetScheduleID()
		{
			return _lScheduleID;
		}

		internal void SetScheduleID(int lScheduleID)
		{
			_lScheduleID = lScheduleID;
		}

		~CoSCRateSchedules()
		{
		}

		public void Clear()
		{

			_colRateSchedules.Clear();
		}

		public void Load(int lScheduleID)
		{
			Results rs = null;

			try
			{
				string strSQL = string.Empty;
				CoSCRateSchedule rsSchedule = null;

				_lScheduleID = lScheduleID;
				// The inner join returns one row per detail, each repeating the header columns,
				// which are read once from the first row before the loop; a schedule with no
				// detail rows returns no rows from this query.
				strSQL = "SELECT r.Schedule,r.ScheduleType,r.Description,r.BillingCycleID,r.Active,s.DetailID, s.Method, s.RateIncreaseValue, s.RoundNoDigits,s.BillingCycleNumber FROM SCRateSchedules r INNER JOIN SCRateScheduleDetails s ON r.ScheduleID = s.ScheduleID WHERE r.ScheduleID = " + _lScheduleID;

				if (Connection.GetResults(strSQL, out rs))
				{
					IsDirty = false;

					_lScheduleID = lScheduleID;
					_iScheduleType = rs.FieldValueInt("ScheduleType");
					_strSchedule = rs.FieldValueString("Schedule");
					_strDescription = rs.FieldValueString("Description");
					_lBillingCycleID = rs.FieldValueInt("BillingCycleID");
					_bActive = rs.FieldValueBool("Active");

					// Items already held are dropped before the loaded ones are added.
					_colRateSchedules.Clear();
					while (rs.HasMoreRecords())
					{
						rsSchedule = new CoSCRateSchedule();
						rsSchedule.LoadRS(rs);
						rsSchedule.Parent = this;
						_colRateSchedules.Add(rsSchedule);
						rsSchedule = null;
						rs.MoveNext();
					}
				}
				Connection.CloseResults(rs);
			}
			catch (System.Exception excep)
			{
				Connection.CloseResults(rs);
				throw DG.Exceptions.Utils.ReissuedException(excep);
			}

		}

		/// <summary>
		/// Returns 0 and writes nothing when the object is not dirty; otherwise returns the
		/// schedule ID, which for a new schedule is the one the header insert returned.
		/// </summary>
		public int Save()
		{
			int lReturn = 0;
			bool lWeCreatedTrans = false;
			DG.DB.SQLStatement oSQL = new DG.DB.SQLStatement();


			try
			{
				if (IsDirty)
				{

					oSQL.Reset("SCRateScheduleDetails");
					oSQL.Where.Append("ScheduleID = [@ScheduleID]");
					oSQL.Where.addInt("@ScheduleID", _lScheduleID);

					Connection.BeginTrans("CoSCRateSchedules.Save", ref lWeCreatedTrans);

					// A new schedule (ID 0 or less) has no stored details, so the delete runs only
					// for an existing one.
					if (_lScheduleID > 0)
					{
						Connection.ExecuteStatement(oSQL, DG.DB.SQLStatement.StatementType.StatementDelete);
					}

					oSQL.Reset("SCRateSchedules");

					oSQL.addInt("ScheduleType", _iScheduleType);
					oSQL.addString("Schedule", _strSchedule);
					oSQL.addString("Description", _strDescription);
					oSQL.addInt("BillingCycleID", _lBillingCycleID);
					oSQL.addBool("Active", _bActive);

					oSQL.addString("UpdatorID", Common.AppUserName);
					// The date is passed as a prepared expression so the database evaluates
					// GETDATE() itself; creator fields are added only on insert.
					oSQL.addPreparedString("LastUpdate", "GETDATE()");

					if (_lScheduleID > 0)
					{
						oSQL.Where.Append("ScheduleID = [@ScheduleID]");
						oSQL.Where.addInt("@ScheduleID", _lScheduleID);

						Connection.ExecuteStatement(oSQL, DG.DB.SQLStatement.StatementType.StatementUpdate, false);
					}
					else
					{
						oSQL.addString("CreatorID", Common.AppUserName);
						oSQL.addPreparedString("CreateDate", "GETDATE()");
						_lScheduleID = Connection.ExecuteStatement(oSQL, DG.DB.SQLStatement.StatementType.StatementInsert, true);
					}

					oSQL = null;
					CoSCRateSchedule rsRateSchedule;
					for (int i = 0; i < _colRateSchedules.Count; i++)
					{
						rsRateSchedule = _colRateSchedules[i];
						rsRateSchedule.ScheduleID = _lScheduleID;
						// Details are renumbered from 1 by list position on every save; for
						// example, after removing the second of four details the remaining three
						// are saved as 1, 2 and 3.
						rsRateSchedule.DetailID = i + 1;
						rsRateSchedule.Save();
					}


					lReturn = _lScheduleID;
					Connection.CommitTrans("CoSCRateSchedules.Save", ref lWeCreatedTrans);
				}
			}
			finally
			{
				// The flag is passed by reference to BeginTrans and CommitTrans; if it is still
				// set on the way out, such as after an exception before the commit, the
				// transaction is rolled back.
				if (lWeCreatedTrans)
				{
					Connection.RollbackTrans("CoSCRateSchedules.Save", lWeCreatedTrans);
				}
			}
			return lReturn;
		}

		/// <summary>
		/// Deletes by the given ID rather than this object's own, detail rows first and then the
		/// header, in one transaction; the loaded values and list are left unchanged.
		/// </summary>
		public void DeleteSchedule(int lScheduleID)
		{
			bool lWeCreatedTrans = false;
			string sSQL = string.Empty;

			Connection.BeginTrans("CoSCRateSchedules.Delete", ref lWeCreatedTrans);

			try
			{
				sSQL = "DELETE FROM SCRateScheduleDetails WHERE ScheduleID = " + lScheduleID;
				Connection.Execute(sSQL);

				sSQL = "DELETE FROM SCRateSchedules WHERE ScheduleID = " + lScheduleID;
				Connection.Execute(sSQL);

				Connection.CommitTrans("CoSCRateSchedules.Delete", ref lWeCreatedTrans);
			}
			finally
			{
				if (lWeCreatedTrans)
				{
					Connection.RollbackTrans("CoSCRateSchedules.Delete", lWeCreatedTrans);
				}
			}
		}

		/// <summary>
		/// Does not set the item's Parent; Load and Assign set it before adding so the item can
		/// raise this collection's dirty flag. With bLoading true the add does not mark the
		/// collection dirty.
		/// </summary>
		public void Add(ref CoSCRateSchedule Item, bool bLoading)
		{

			if (!bLoading)
				_bIsDirty = true;
			_colRateSchedules.Add(Item);
		}

		public void Add(ref CoSCRateSchedule Item)
		{

			Add(ref Item, false);
		}

		public CoSCRateSchedule Item(int lIndex)
		{

			return _colRateSchedules[lIndex];
		}

		/// <summary>
		/// Marking dirty here makes the next Save rewrite the detail rows without the removed one.
		/// </summary>
		public void Remove(int index)
		{
			IsDirty = true;
			_colRateSchedules.Remove(index);
		}
	}
}
