using System;
using System.Collections.Generic;
using DG.Utils;
using System.Runtime.InteropServices;
using DG.DB;
using DG.EA.BL;
using DG.Exceptions;

namespace DG.EA.BL
{
    //	CoSCContractMeterGroupMeters Class
	[ProgId("CoSCContractMeterGroupMeters_NET.CoSCContractMeterGroupMeters")]
	public class CoSCContractMeterGroupMeters : ICoDirtyable, ICoCollection<CoSCContractDetailMeter>, IEnumerable<CoSCContractDetailMeter>
	{
		const string ME_NAME = "CoSCContractMeterGroupMeters";

		//  member variables
		private CoCollection<CoSCContractDetailMeter> _m_colMeters;
		private bool _bIsDirty;
		private int _lRealCount;
		private int _lCurrentCount;
		private string _strCountForGUI = string.Empty;
		private CoSCContractMeterGroup _oParent;
		private CoCollection<CoSCContractDetailMeter> _colMeters
		{
			get
			{
				if (_m_colMeters == null)
				{
					_m_colMeters = new CoCollection<CoSCContractDetailMeter>();
				}
				return _m_colMeters;
			}
			set { _m_colMeters = value; }
		}
		public void Assign(CoSCContractMeterGroupMeters oRVal)
		{
			// Meters are cloned and added without dirtying. The counts, parent and dirty flag are
			// then copied directly, so the copy matches the source rather than reflecting the
			// additions.
			Clear();
			CoSCContractDetailMeter tmpMeter = null;
			for (int i = 0; i < oRVal.Count; i++)
			{
				tmpMeter = (CoSCContractDetailMeter)oRVal[i].Clone();
				Add(tmpMeter, false);
			}
			this._lRealCount = oRVal.RealCount;
			this._lCurrentCount = oRVal.CurrentCount;
			this._strCountForGUI = oRVal.CountForGUI;
			this._oParent = oRVal.Parent;
			this._bIsDirty = oRVal.IsDirty;
		}

		/// Assign the value to the local 'Parent' memeber variable
		public CoSCContractMeterGroup Parent
		{
			get { return (_oParent); }
			set { _oParent = value; }
		}

		/// Returns count of Meters
		/// Count integer
		public int Count
		{
			get { return (_colMeters.Count); }
		}

		/// Returns count of non-deleted Meters
		/// Count integer
		public int RealCount
		{
			get { return (_lRealCount); }
			set
			{
				_lRealCount = value;
				SetCountForGUI();
			}
		}
		/// Returns count of current Meters
		/// Count integer
		public int CurrentCount
		{
			get { return (_lCurrentCount); }
			set
			{
				_lCurrentCount = value;
				SetCountForGUI();
			}
		}
		/// This returns the count for gui display, generally currentcount : realcount or currentcount if equal
		public string CountForGUI
		{
			get { return (_strCountForGUI); }
		}
		
		/// returns the isdirty flag
		public bool IsDirty
		{
			get { return (_bIsDirty); }
			set
			{
				_bIsDirty = value;
				// Only a true value propagates to the parent, so clearing this flag never clears
				// the group's flag.
				if (null != _oParent && value)
				{
					_oParent.IsDirty = true;
				}
			}
		}
		/// This adds a new Meter to the collection
		/// Meter value
		/// value indicating whether to set isdirty, and return the last one added
		public int Add(CoSCContractDetailMeter Item, bool bIsDirty)
		{
			Item.Parent = this;
			if (bIsDirty)
			{
				IsDirty = true;
			}
			return _colMeters.Add(Item);
		}
		/// This adds a new Meter to the collection
		/// Meter value
		public int Add(CoSCContractDetailMeter Item)
		{
			return Add(Item, true);
		}
		/// This adds a new Meter with key to the collection
		/// Meter value
		/// KEY in collection - not implemented
		public int Add(CoSCContractDetailMeter Item, string sKey)
		{
			throw (new NotImplementedException("Add with key not implemented."));
		}
		/// This changes a key to the collection
		/// OldKey in collection - not implemented
		/// New in collection - not implemented
		public void ChangeKey(string sOldKey, string sNewKey)
		{
			throw (new NotImplementedException("Change key not implemented."));
		}

		/// This returns a Meter object in the collection
		/// Index in collection
		/// Meter object based on index passed
		public CoSCContractDetailMeter this[int i]
		{
			get { return (_colMeters[i]); }
		}

		/// This removes a Meter object from the collection
		/// Index in collection of item to remove
		public void Remove(int Index)
		{
			IsDirty = true;
			_colMeters.Remove(Index);
		}

		/// Sets the _strCountForGUI based on _lCurrentCount and _lRealCount values
		private void SetCountForGUI()
		{
			// When all meters are current, only one number is shown. Otherwise the text reads as
			// "current : total", for example "2 : 3".
			if (_lCurrentCount == _lRealCount)
			{
				_strCountForGUI = _lRealCount.ToString();
			}
			else
			{
				_strCountForGUI = _lCurrentCount.ToString().Trim() + " : " + _lRealCount.ToString().Trim();
			}
		}
		/// <summary>
		/// Deleted meters are left out of both counts. A meter is current when its detail has no
		/// end date or the end date is today or later.
		/// </summary>
		public void ReCalculateCounts()
		{
			this._lRealCount = 0;
			this._lCurrentCount = 0;
			CoSCContractDetailMeter tmpMeter;
			for (int i = 0; i < this._colMeters.Count; i++)
			{
				tmpMeter = this._colMeters[i];
				if (false == tmpMeter.Deleted)
				{
					this._lRealCount += 1;
					if (false == DG.DB.Utils.Basic.IsDateNull(tmpMeter.ContractDetail.EndDate))
					{
						//not null date
						if (tmpMeter.ContractDetail.EndDate >= System.DateTime.Today)
						{
							//still current
							this._lCurrentCount += 1;
						}
					}
					else
					{
						//null end date
						this._lCurrentCount += 1;
					}

				}
			}
			SetCountForGUI();
		}

		/// <summary>
		/// Spreads a covered-copies balance adjustment across the non-deleted meters whose detail
		/// overlaps the window from the last to the next overage billing date, in proportion to
		/// monthly volume. Actual volume is used when it is non-zero, otherwise expected volume,
		/// each rounded to a whole number. Returns false when no meter qualifies.
		/// </summary>
		public bool DistributeBilledCoveredCopiesBalanceAdjustment(System.DateTime dContractStartDate, System.DateTime dContractExpDateEx,
				System.DateTime dOverageLastBillingDate, System.DateTime dOverageNextBillingDate, double dblNewAdjustmentAmount)
		{
			double dblAmountStillNeedingAdjusted = dblNewAdjustmentAmount;
			double dblVolSum = 0;
			CoSCContractDetailMeter objDetailMeter;
			int lMaxVolumeIndex = DG.Utils.Consts.INDEX_INVALID;
			double dblLargestVol = 0;
			int lMetersInUse = 0;

			//' Step 2: find volume being used for all currentish meters (i.e. contract end date included in range)
			for (int i = 0; i < this._colMeters.Count; i++)
			{
				objDetailMeter = this._colMeters[i];

				if (false == objDetailMeter.Deleted)
				{
					//'step 1: determine if detail has billing in range we are dealing with
					if ((objDetailMeter.ContractDetail.EndDateEx(dContractExpDateEx) >= dOverageLastBillingDate)
					 && (objDetailMeter.ContractDetail.StartDateEx(dContractStartDate) <= dOverageNextBillingDate))
					{
						//'The meter is still current for BILLING, and used in this billing cycle, record its data for balance adjustments and amount use
						dblVolSum += Math.Round((objDetailMeter.ActualMonthlyVolume != 0) ? objDetailMeter.ActualMonthlyVolume : objDetailMeter.ExpectedMonthlyVolume, 0);
						lMetersInUse += 1;
					}
					else
					{
						//'The meter is NOT still current for BILLING, or not used this billing cycle, ignore volume for this detail for balance adjustments
					}
				}
			}

			//' Step 3: do amount distribution logic
			for (int i = 0; i < this._colMeters.Count; i++)
			{
				objDetailMeter = this._colMeters[i];

				if (false == objDetailMeter.Deleted)
				{
					//' step 1: determine if detail has billing in range we are dealing with
					if ((objDetailMeter.ContractDetail.EndDateEx(dContractExpDateEx) >= dOverageLastBillingDate)
					 && (objDetailMeter.ContractDetail.StartDateEx(dContractStartDate) <= dOverageNextBillingDate))
					{
						//' The meter is still current for BILLING, and used in this billing cycle, record its data for balance adjustments and amount use
						double dblVol = Math.Round((objDetailMeter.ActualMonthlyVolume != 0) ? objDetailMeter.ActualMonthlyVolume : objDetailMeter.ExpectedMonthlyVolume, 0);
						// When every qualifying volume rounds to zero, the amount is split equally
						// instead. lMetersInUse is at least one here because this branch only runs
						// for a meter that was counted in the first pass.
						if (dblVolSum != 0)
						{
							objDetailMeter.BilledCoveredCopiesBalanceAdjustment = Math.Round((dblNewAdjustmentAmount * (dblVol / dblVolSum)), 0); //' round to nearest int
						}
						else
						{
							//' If all math is done right, following code should never run. However, if set to yearly and the amount is zero, it blows up at running.
							// Defaulting to simple equal split and appending rounding difference to end should fix that situation.
							objDetailMeter.BilledCoveredCopiesBalanceAdjustment = Math.Round((dblNewAdjustmentAmount * (1 / (double)lMetersInUse)), 0); //' round to nearest int
						}

						// Balance is rebuilt from the transaction-calculated part plus the new
						// adjustment, so an adjustment replaces any earlier one rather than
						// stacking on it; the load step derives the transaction part as balance
						// minus stored adjustment.
						objDetailMeter.BilledCoveredCopiesBalance = objDetailMeter.BilledCoveredCopiesBalanceTransactionCalculated + objDetailMeter.BilledCoveredCopiesBalanceAdjustment;
						dblAmountStillNeedingAdjusted -= objDetailMeter.BilledCoveredCopiesBalanceAdjustment;

						// The >= comparison means a later meter with equal volume wins the tie, so
						// the remainder always lands on the last of the largest meters in
						// collection order. A meter with zero volume can still be chosen when
						// every volume is zero.
						if (dblVol >= dblLargestVol)
						{
							dblLargestVol = dblVol;
							lMaxVolumeIndex = i;
						}
					}
				}
			}

			// No meter fell inside the billing window, so nothing was adjusted and the caller is
			// told the distribution did not take place.
			if (lMaxVolumeIndex == DG.Utils.Consts.INDEX_INVALID)
			{
				return false;
			}

			//' Step 4: clean up rounding differences
			if (dblAmountStillNeedingAdjusted != 0)
			{
				// Each share is rounded to a whole number, so the shares may not add back to the
				// requested amount; the remainder goes to the largest-volume meter. Example: 100
				// split over volumes 1, 1, 1 gives 33 each, and the 1 left over lands on the last
				// of the tied meters.
				this._colMeters[lMaxVolumeIndex].BilledCoveredCopiesBalanceAdjustment += dblAmountStillNeedingAdjusted;
				this._colMeters[lMaxVolumeIndex].BilledCoveredCopiesBalance += dblAmountStillNeedingAdjusted;
			}
			return true;
		}
		public void Save(int lMeterGroupID)
		{
			bool bAutonomous = false;
			try
			{
				if (true == _bIsDirty)
				{
					// BeginTrans reports through bAutonomous whether this call opened the
					// transaction. The finally block rolls back only in that case, so a successful
					// commit has to reset the flag, or the rollback would run after it.
					DG.DB.Connection.BeginTrans("CoSCContractMeterGroupMeters.Save", ref bAutonomous);

					//Insert/delete appropriately
					CoSCContractDetailMeter tmpMeter;
					for (int i = 0; i < _colMeters.Count; i++)
					{
						tmpMeter = _colMeters[i];
						// The group ID is pushed down before each save, so new meters get the ID
						// of a group that may have only just been inserted.
						tmpMeter.ContractMeterGroupID = lMeterGroupID; //push value down
						tmpMeter.Save();
					}
					DG.DB.Connection.CommitTrans("CoSCContractMeterGroupMeters.Save", ref bAutonomous);
				}
			}
			finally
			{
				if (bAutonomous)
				{
					DG.DB.Connection.RollbackTrans("CoSCContractMeterGroupMeters.Save", bAutonomous);
				}
			}
		}
		public void BeginStateRef()
		{
			this._colMeters.BeginStateRef();
		}
		public void BeginState()
		{
			this._colMeters.BeginState();
		}
		public void RollbackState()
		{
			this._colMeters.RollbackState();
		}
		public void CommitState()
		{
			this._colMeters.CommitState();
		}
		public void DeleteAll()
		{
			CoSCContractDetailMeter oMeter;
			for (int i = 0; i < _colMeters.Count; i++)
			{
				oMeter = _colMeters[i];
				oMeter.Deleted = true;
			}
			IsDirty = true;
		}
		public void Clear()
		{
			this._colMeters.Clear();
		}

		//' ----------------------------------------------------------
		//'  The following items are used to support the foreach loop using IEnumerator and IEnumerable
		//' ----------------------------------------------------------
		/// This returns the enumerator for the collection
		/// Enumerator object
		public System.Collections.Generic.IEnumerator<CoSCContractDetailMeter> GetEnumerator()
		{ return ((System.Collections.Generic.IEnumerator<CoSCContractDetailMeter>)_colMeters.GetEnumerator()); }

		//' ----------------------------------------------------------
		//'  The following items are used to support the foreach loop using IEnumerator and IEnumerable
		//' ----------------------------------------------------------
		/// This returns the enumerator for the collection
		/// Enumerator object
		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{ return _colMeters.GetEnumerator(); }

	}// end of CoSCContractMeterGroupMeters Class

	//	CoSCContractMeterGroupOverage Class
	[ProgId("CoSCContractMeterGroupOverage_NET.CoSCContractMeterGroupOverage")]
	public class CoSCContractMeterGroupOverage : ICoCollectable
	{
		const string ME_NAME = "CoSCContractMeterGroupOverage";

		//  member variables
		private bool _bLoadingClass;
		private int _lDetailID;
		private int _lMeterGroupID;
		private double _RangeEnding;
		private double _Rate;
		private bool _bIsDirty;
		private CoSCContractMeterGroupOverages _oParent;

		/// <summary>
		/// credit rate used for AEO level credit in over all contract; not part of save for this class
		/// </summary>
		public double CreditRate { get; set; }

		public void Assign(CoSCContractMeterGroupOverage oRVal)
		{
			this._lDetailID = oRVal.DetailID;
			this._lMeterGroupID = oRVal.MeterGroupID;
			this._RangeEnding = oRVal.RangeEnding;
			this._Rate = oRVal.Rate;
			this._oParent = oRVal.Parent;
			this._bIsDirty = oRVal.GetIsDirty();
		}
		/// <summary>
		/// Assign the value to the local 'LoadingClass' memeber variable
		/// </summary>
		public bool LoadingClass
		{
			set { _bLoadingClass = value; }
		}
		/// <summary>
		/// Assign the value to the local 'Parent' memeber variable
		/// </summary>
		public CoSCContractMeterGroupOverages Parent
		{
			get { return (this._oParent); }
			set { this._oParent = value; }
		}
		public int DetailID
		{
			get { return (_lDetailID); }
			set
			{
				if (value != _lDetailID)
				{
					//' set the entire class as dirty
					bool bIsDirty = true;
					SetIsDirty(ref bIsDirty);
				}
				_lDetailID = value;
			}
		}
		public int MeterGroupID
		{
			get { return (_lMeterGroupID); }
			set
			{
				if (value != _lMeterGroupID)
				{
					//' set the entire class as dirty
					bool bIsDirty = true;
					SetIsDirty(ref bIsDirty);
				}
				_lMeterGroupID = value;
			}
		}
		public double RangeEnding
		{
			get { return (_RangeEnding); }
			set
			{
				if (value != _RangeEnding)
				{
					//' set the entire class as dirty
					bool bIsDirty = true;
					SetIsDirty(ref bIsDirty);
				}
				_RangeEnding = value;
			}
		}
		public double Rate
		{
			get { return (_Rate); }
			set
			{
				if (value != _Rate)
				{
					//' set the entire class as dirty
					bool bIsDirty = true;
					SetIsDirty(ref bIsDirty);
				}
				_Rate = value;
			}
		}

		/// This clones the current object
		/// Clone of the current object
		public CoSCContractMeterGroupOverage Clone()
		{
			// Clone a copy of ourselves
			CoSCContractMeterGroupOverage Clone_er = null;

			Clone_er = new CoSCContractMeterGroupOverage();
			Clone_er.Assign(this);

			return (Clone_er);
		}
		/// returns the isdirty flag
		public bool GetIsDirty()
		{
			return (_bIsDirty);
		}

		/// This method notifies the parent object that a child object is out of sync with the database
		/// Is Dirty value.
		internal void SetIsDirty(ref bool bIsDirty)
		{
			// While loading, property setters change values without marking the object or its
			// parent dirty.
			if (_bLoadingClass)
			{
				return;
			}
			this._bIsDirty = bIsDirty;

			if (_oParent != null)
			{
				_oParent.SetIsDirty(bIsDirty);
			}
		}
		/// This method will save the class without determining if the class is dirty!
		/// Utilized by the Save method on the collection object which will determine
		/// if the class is dirty!
		public void Save()
		{
			Boolean bAutonomous = false;
			try
			{
				// Determine whether we are running within our own transaction.
				if (true == _bIsDirty)
				{
					DG.DB.Connection.BeginTrans("CoSCContractMeterGroupOverage.Save", ref bAutonomous);
					Insert();
					DG.DB.Connection.CommitTrans("CoSCContractMeterGroupOverage.Save", ref bAutonomous);
				}
			}
			finally
			{
				if (bAutonomous)
				{
					DG.DB.Connection.RollbackTrans("CoSCContractMeterGroupOverage.Save", bAutonomous);
				}
			}

		}
		/// This will insert this object into the database
		private void Insert()
		{
			DG.DB.Command tmpCommand = new DG.DB.Command();
			tmpCommand.SetProcedure("SC_ContractMeterGroupOverages_Insert", 5);

			tmpCommand.AddID("@vi_ContractMeterGroupID", _lMeterGroupID);
			tmpCommand.AddID("@vi_OverageDetailID", _lDetailID);
			tmpCommand.AddDouble("@vd_Rate", _Rate);
			tmpCommand.AddDouble("@vi_RangeEnding", _RangeEnding);
			tmpCommand.AddString("@vs_UpdatorID", DG.Environment.Common.AppUserName, 8);

			DG.DB.Connection.ExecuteCommand(tmpCommand);
		}
		private void Delete()
		{
			DG.DB.Command tmpCommand = new DG.DB.Command();

			tmpCommand.SetProcedure("SC_ContractMeterGroupOverages_Delete", 2);
			tmpCommand.AddID("@vi_ContractMeterGroupID", _lMeterGroupID);
			tmpCommand.AddID("@vi_OverageDetailID", _lDetailID);
			DG.DB.Connection.ExecuteCommand(tmpCommand);
		}

	}// end of CoSCContractMeterGroupOverage Class

	//	CoSCContractMeterGroupOverages Class
	[ProgId("CoSCContractMeterGroupOverages_NET.CoSCContractMeterGroupOverages")]
	public class CoSCContractMeterGroupOverages : ICoCollection<CoSCContractMeterGroupOverage>
	{
		const string ME_NAME = "CoSCContractMeterGroupOverages";

		//  member variables
		private CoCollection<CoSCContractMeterGroupOverage> _m_colOverages;
		private bool _bIsDirty;
		private bool _bLoadingClass;
		private CoSCContractMeterGroup _oParent;
		private CoCollection<CoSCContractMeterGroupOverage> _colOverages
		{
			get
			{
				if (_m_colOverages == null)
				{
					_m_colOverages = new CoCollection<CoSCContractMeterGroupOverage>();
				}
				return _m_colOverages;
			}
			set { _m_colOverages = value; }
		}

		public void Assign(CoSCContractMeterGroupOverages oRVal)
		{
			Clear();
			CoSCContractMeterGroupOverage tmpOverage = null;
			for (int i = 0; i < oRVal.Count; i++)
			{
				tmpOverage = oRVal[i].Clone();
				Add(tmpOverage, false);
			}
			SetIsDirty(oRVal.GetIsDirty());
		}
		/// <summary>
		/// Assign the value to the local 'LoadingClass' memeber variable
		/// </summary>
		public bool LoadingClass
		{
			set { _bLoadingClass = value; }
		}
		/// Assign the value to the local 'Parent' memeber variable
		public CoSCContractMeterGroup Parent
		{
			set
			{
				_oParent = value;
				// A collection that became dirty before it had a parent passes that state up as
				// soon as the parent is attached.
				if (GetIsDirty())
				{
					_oParent.IsDirty = true;
				}
			}
		}
		/// Returns count of Overages
		/// Count integer
		public int Count
		{
			get { return (_colOverages.Count); }
		}

		/// returns the isdirty flag
		public bool GetIsDirty()
		{
			return (_bIsDirty);
		}

		/// This method notifies the parent object that a child object is out of sync with the database
		/// Is Dirty value.
		internal void SetIsDirty(bool bIsDirty)
		{
			this._bIsDirty = bIsDirty;
			if (_oParent != null && bIsDirty)
			{
				_oParent.IsDirty = bIsDirty;
			}
		}
		/// This adds a new Overage to the collection
		/// Overage value
		/// value indicating whether to set isdirty, and return the last one added
		public int Add(CoSCContractMeterGroupOverage Item, bool bIsDirty)
		{
			Item.Parent = this;

			if (true == bIsDirty)
			{
				SetIsDirty(true);
			}
			return _colOverages.Add(Item);
		}

		/// This adds a new Overage to the collection
		/// Overage value
		public int Add(CoSCContractMeterGroupOverage Item)
		{
			return Add(Item, true);
		}
		/// This adds a new Overage with key to the collection
		/// Overage value
		/// KEY in collection - not implemented
		public int Add(CoSCContractMeterGroupOverage Item, string sKey)
		{
			throw (new NotImplementedException("Add with key not implemented."));
		}
		/// This changes a key to the collection
		/// OldKey in collection - not implemented
		/// New in collection - not implemented
		public void ChangeKey(string sOldKey, string sNewKey)
		{
			throw (new NotImplementedException("Change key not implemented."));
		}

		/// This returns a Overage object in the collection
		/// Index in collection
		/// Overage object based on index passed
		public CoSCContractMeterGroupOverage this[int i]
		{
			get { return (_colOverages[i]); }
		}
		/// This removes a Overage object from the collection
		/// Index in collection of item to remove
		public void Remove(int Index)
		{
			SetIsDirty(true);
			_colOverages.Remove(Index);
		}
		public void Clear()
		{
			this._colOverages.Clear();
		}
		/// This method will store all contained objects of the collection to the database
		/// MeterGroupID
		public void Save(ref int lMeterGroupID)
		{
			bool bAutonomous = false;
			try
			{
				// Determine whether we are running within our own transaction.
				if (true == _bIsDirty)
				{
					DG.DB.Connection.BeginTrans("CoSCContractMeterGroupOverages.Save", ref bAutonomous);
					//Delete all overages that match the meter group ID
					//This will just handle the scenario where a detail is deleted.
					DeleteGroup(ref lMeterGroupID);

					//Insert/delete appropriately
					CoSCContractMeterGroupOverage tmpOverage;
					for (int i = 0; i < _colOverages.Count; i++)
					{
						tmpOverage = _colOverages[i];
						tmpOverage.MeterGroupID = lMeterGroupID; //push value down
						// Detail IDs are renumbered from 1 in collection order on every save,
						// after the whole group was deleted. Any removed tier therefore leaves no
						// gap and no orphaned row.
						tmpOverage.DetailID = i + 1;
						// Every tier is re-inserted after the group delete, changed or not.
						bool bIsDirty = true;
						tmpOverage.SetIsDirty(ref bIsDirty);
						tmpOverage.Save();
					}
					DG.DB.Connection.CommitTrans("CoSCContractMeterGroupOverages.Save", ref bAutonomous);
				}
			}
			finally
			{
				if (bAutonomous)
				{
					DG.DB.Connection.RollbackTrans("CoSCContractMeterGroupOverages.Save", bAutonomous);
				}
			}
		}

		private void DeleteGroup(ref int lMeterGroupID)
		{
			DG.DB.Command tmpCommand = new DG.DB.Command();
			tmpCommand.SetProcedure("SC_ContractMeterGroupOverages_Delete", 2);
			tmpCommand.AddID("@vi_ContractMeterGroupID", lMeterGroupID);
			// A detail ID of 0 is passed here to delete every overage row for the group rather
			// than a single tier.
			tmpCommand.AddID("@vi_OverageDetailID", 0);
			DG.DB.Connection.ExecuteCommand(tmpCommand);
		}
		/// This method will clear all children and mark the collection dirty
		public void DeleteAll()
		{
			// The tiers are cleared outright and the collection is marked dirty, so the next
			// save's group delete removes every stored tier.
			this.Clear(); //if group is marked deleted, it should zero out associated overage collections
			this.SetIsDirty(true);
		}
	}// end of CoSCContractMeterGroupOverages Class

	//	CoSCContractMeterGroups Class
	[ProgId("CoSCContractMeterGroups_NET.CoSCContractMeterGroups")]
	public class CoSCContractMeterGroups : ICoCollection<CoSCContractMeterGroup>, IEnumerable<CoSCContractMeterGroup>
	{
		const string ME_NAME = "CoSCContractMeterGroups";

		//  member variables
		private CoCollection<CoSCContractMeterGroup> _colContractMeterGroups = new CoCollection<CoSCContractMeterGroup>();
		private bool _bIsDirty;

		/// Returns count of Meter Groups
		/// Count integer
		public int Count
		{
			get { return (_colContractMeterGroups.Count); }
		}
		/// This method will return true if non-deleted Meter Groups exist
		public bool AtLeaseOneNonDeletedExists
		{
			get
			{
				bool bValue;
				CoSCContractMeterGroup tmpGroup;

				bValue = false;
				for (int i = 0; i < _colContractMeterGroups.Count; i++)
				{
					tmpGroup = _colContractMeterGroups[i];
					if (!tmpGroup.Deleted)
					{
						bValue = true;
						break;
					}
				}
				return (bValue);
			}
		}
		/// This method will return true if non-deleted Meter Groups exist that have overages enabled
		public bool AtLeaseOneNonDeletedUseOverageMeterGroupExists
		{
			get
			{
				bool bValue;
				CoSCContractMeterGroup tmpGroup;

				bValue = false;
				for (int i = 0; i < _colContractMeterGroups.Count; i++)
				{
					tmpGroup = _colContractMeterGroups[i];
					if (!tmpGroup.Deleted)
					{
						if (tmpGroup.UseOverages)
						{
							bValue = true;
							break;
						}
					}
				}
				return (bValue);
			}
		}
		/// This method will return true if non-deleted Meter Groups exist that have base rate billing enabled
		public bool AtLeastOneNonDeletedUseMeterGroupBaseRateExists
		{
			get
			{
				bool bValue;
				CoSCContractMeterGroup tmpGroup;

				bValue = false;
				for (int i = 0; i < _colContractMeterGroups.Count; i++)
				{
					tmpGroup = _colContractMeterGroups[i];
					if (!tmpGroup.Deleted)
					{
						if (tmpGroup.BillMeterGroupBaseAmount)
						{
							bValue = true;
							break;
						}
					}
				}
				return (bValue);
			}
		}
		/// This method will return the index in the _colContractMeterGroups collection containing the specific MeterID passed
		public void GetGroupAndMeterIndexByMeterID(int lMeterID, double dDetailInstance, ref int lGroupIndex, ref int lMeterIndex)
		{
			CoSCContractDetailMeter tmpMeter = null;
			lGroupIndex = -1;
			lMeterIndex = -1;
			CoSCContractMeterGroup tmpCMG;
			for (int i = 0; i < _colContractMeterGroups.Count; i++)
			{
				tmpCMG = _colContractMeterGroups[i];
				if (false == tmpCMG.Deleted)
				{
					for (int j = 0; j < tmpCMG.Meters.Count; j++)
					{
						tmpMeter = tmpCMG.Meters[j];
						// Deleted groups and deleted meters are skipped. A meter matches only when
						// both its meter ID and its detail instance agree. Both indexes stay -1
						// when no meter matches.
						if (tmpMeter.MeterID == lMeterID && false == tmpMeter.Deleted && tmpMeter.ContractDetail.DetailInstance == dDetailInstance)
						{
							lGroupIndex = i;
							lMeterIndex = j;
							return;
						}
						else
						{
							tmpMeter = null;
						}
					}
				}
			}
		}
		public void Clear()
		{
			CoSCContractMeterGroup oCMG;
			// The loop runs backward so that removing an item does not shift the indexes still to
			// be visited.
			for (int i = _colContractMeterGroups.Count - 1; i >= 0; i--)
			{
				oCMG = _colContractMeterGroups[i];
				oCMG.Clear();
				_colContractMeterGroups.Remove(i);
			}
		}
		public void Load(ref DG.DB.Results rs, CoSCContractDetails oContractDetails)
		{
			CoSCContractMeterGroup tmpMeterGroup = null;

			while (rs.HasMoreRecords())
			{
				tmpMeterGroup = new CoSCContractMeterGroup();
				tmpMeterGroup.Load(rs);
				tmpMeterGroup.ContractDetails = oContractDetails;
				Add(tmpMeterGroup, false);
				tmpMeterGroup = null;

				rs.MoveNext();
			}
		}
		public void LoadMeters(ref DG.DB.Results rs, CoSCContractDetails oContractDetails)
		{
			CoSCContractMeterGroup tmpMeterGroup = null;
			int tmpMeterGroupID = DG.DB.Utils.Basic.IDNull;
			int lMeterGroupIDHold = DG.DB.Utils.Basic.IDNull;
			int nonCurrentCount = 0;
			int iIndex = DG.Utils.Consts.INDEX_INVALID;
			int iDetailIndex = DG.Utils.Consts.INDEX_INVALID;

			//Store meters onto their group
			while (rs.HasMoreRecords())
			{
				tmpMeterGroupID = rs.FieldValueInt("ContractMeterGroupID");

				// Records are expected to arrive grouped by meter group ID. Each time the ID
				// changes, the counts for the group just finished are set. If one group's rows
				// were split apart, the later call would overwrite its counts using only the
				// meters seen in that run.
				if (lMeterGroupIDHold != tmpMeterGroupID && lMeterGroupIDHold != DG.DB.Utils.Basic.IDNull && null != tmpMeterGroup)
				{
					// nonCurrentCount is reset together with the group, so each group's current
					// count covers only its own meters.
					UpdateContractMeterGroupForMeters(ref tmpMeterGroup, nonCurrentCount);
					tmpMeterGroup = null;
					nonCurrentCount = 0;
				}
				lMeterGroupIDHold = tmpMeterGroupID;

				// Group index in the record set is 1-based, while the collection is 0-based.
				// Groups must already be loaded in the same order through Load before meters are
				// attached.
				iIndex = rs.FieldValueInt("ContractMeterGroupIndex") - 1; //' not 0 based from database...
				tmpMeterGroup = _colContractMeterGroups[iIndex];
				if (tmpMeterGroup.ID != tmpMeterGroupID)
				{
					//' should never happen, but here to rule some odd javascript tricks.
					throw new DG.Exceptions.InformationalException("ContractMeterGroupIDs do not match");
				}
				CoSCContractDetailMeter tmpMeter = new CoSCContractDetailMeter();
				// LoadingClass is set while fields are filled in, so database values can be
				// applied without marking the meter as changed.
				tmpMeter.LoadingClass = true;

				tmpMeter.ContractDetailID = rs.FieldValueInt("ContractDetailID");
				tmpMeter.ContractMeterGroupID = tmpMeterGroupID;
				tmpMeter.EquipmentID = rs.FieldValueInt("EquipmentID");
				tmpMeter.MeterID = rs.FieldValueInt("MeterID");
				tmpMeter.MeterType = rs.FieldValueString("MeterType");
				// When expected volume is zero, the target volume is used in its place, so
				// distribution later has a non-zero fallback when actual volume is also zero.
				tmpMeter.ExpectedMonthlyVolume = (rs.FieldValueDouble("ExpectedMonthlyVolume") == 0) ? rs.FieldValueDouble("TargetMonthlyVolume") : rs.FieldValueDouble("ExpectedMonthlyVolume");
				tmpMeter.ActualMonthlyVolume = rs.NZFieldValueDouble("ActualMonthlyVolume");
				tmpMeter.StartCoveredCopies = rs.NZFieldValueDouble("StartCoveredCopies");
				tmpMeter.ProrateStartAutoCalculate = rs.FieldValueBool("ProrateStartAutoCalculate");
				tmpMeter.ProrateStartCoveredCopies = rs.NZFieldValueDouble("ProrateStartCoveredCopies");
				tmpMeter.EndCoveredCopies = rs.NZFieldValueDouble("EndCoveredCopies");
				tmpMeter.ProrateEndAutoCalculate = rs.FieldValueBool("ProrateEndAutoCalculate");
				tmpMeter.ProrateEndCoveredCopies = rs.NZFieldValueDouble("ProrateEndCoveredCopies");
				tmpMeter.UnearnedBalance = rs.FieldValueCurrency("UnearnedBalance");
				tmpMeter.BilledCoveredCopiesBalance = rs.FieldValueDouble("BilledCoveredCopiesBalance");
				tmpMeter.BilledCoveredCopiesBalanceAdjustment = rs.FieldValueDouble("BilledCoveredCopiesBalanceAdjustment");
				tmpMeter.BilledCoveredCopiesBalanceAdjustmentOrig = tmpMeter.BilledCoveredCopiesBalanceAdjustment;
				// This is the balance with the stored adjustment taken out.
				// DistributeBilledCoveredCopiesBalanceAdjustment adds a new adjustment back onto
				// it.
				tmpMeter.BilledCoveredCopiesBalanceTransactionCalculated = tmpMeter.BilledCoveredCopiesBalance - tmpMeter.BilledCoveredCopiesBalanceAdjustment;
				tmpMeter.UnearnedCoveredCopiesBalance = rs.FieldValueDouble("UnearnedCoveredCopiesBalance");
				tmpMeter.StartCoveredCopiesHasBeenSet = rs.FieldValueBool("StartCoveredCopiesHasBeenSet");
				tmpMeter.EndCoveredCopiesHasBeenSet = rs.FieldValueBool("EndCoveredCopiesHasBeenSet");
				tmpMeter.SequentialMeter = rs.FieldValueBool("SequentialMeter");
				tmpMeter.Active = rs.NZFieldValueBool("Active");//invoked to avoid error of False/null being passed to datacontrol bindings

				// The detail index is 1-based in the database. The ID and equipment checks below
				// catch a detail list that is out of step with the meter rows.
				iDetailIndex = rs.FieldValueInt("ContractDetailIndex") - 1; //' not 0 based from database...
				tmpMeter.ContractDetail = oContractDetails[iDetailIndex];
				if (tmpMeter.ContractDetail.ContractDetailID != tmpMeter.ContractDetailID)
				{
					throw new DG.Exceptions.InformationalException("ContractDetailIDs do not match on contract details and available meters");
				}

				if (tmpMeter.ContractDetail.EquipmentID != tmpMeter.EquipmentID)
				{
					throw new DG.Exceptions.InformationalException("EquipmentIDs do not match on contract details and available meters");
				}

				if (!tmpMeter.ContractDetail.IsCurrent)
				{
					nonCurrentCount += 1;
				}
				tmpMeter.LoadingClass = false;
				// Adding with false keeps a freshly loaded group clean.
				tmpMeterGroup.Meters.Add(tmpMeter, false);
				tmpMeter = null;
				rs.MoveNext();
			}
			//update remaining as well
			if (null != tmpMeterGroup)
			{
				UpdateContractMeterGroupForMeters(ref tmpMeterGroup, nonCurrentCount);
				tmpMeterGroup = null;
				nonCurrentCount = 0;
			}
		}
		public void LoadOverages(ref DG.DB.Results rs, CoSCContractDetails oContractDetails)
		{
			CoSCContractMeterGroup tmpMeterGroup = null;
			int tmpMeterGroupID = DG.DB.Utils.Basic.IDNull;
			int lMeterGroupIDHold = DG.DB.Utils.Basic.IDNull;
			int iIndex = DG.Utils.Consts.INDEX_INVALID;

			//Store overages onto their group
			while (rs.HasMoreRecords())
			{
				tmpMeterGroupID = rs.FieldValueInt("ContractMeterGroupID");

				if (lMeterGroupIDHold != tmpMeterGroupID && lMeterGroupIDHold != DG.DB.Utils.Basic.IDNull && null != tmpMeterGroup)
				{
					UpdateContractMeterGroupForOverages(ref tmpMeterGroup);
					tmpMeterGroup = null;
				}
				lMeterGroupIDHold = tmpMeterGroupID;

				iIndex = rs.FieldValueInt("ContractMeterGroupIndex") - 1; //' not 0 based from database...
				tmpMeterGroup = _colContractMeterGroups[iIndex];
				if (tmpMeterGroup.ID != tmpMeterGroupID)
				{
					//' should never happen, but here to rule some odd javascript tricks.
					throw new System.ApplicationException("ContractMeterGroupIDs do not match");
				}
				CoSCContractMeterGroupOverage tmpOverage = new CoSCContractMeterGroupOverage();
				tmpOverage.LoadingClass = true;

				tmpOverage.MeterGroupID = tmpMeterGroupID;
				tmpOverage.DetailID = rs.FieldValueInt("OverageDetailID");
				tmpOverage.RangeEnding = rs.FieldValueDouble("RangeEnding");
				tmpOverage.Rate = rs.FieldValueDouble("Rate");
				tmpOverage.LoadingClass = false;
				tmpMeterGroup.Overages.Add(tmpOverage, false);
				tmpOverage = null;
				rs.MoveNext();
			}
			//update remaining as well
			if (null != tmpMeterGroup)
			{
				UpdateContractMeterGroupForOverages(ref tmpMeterGroup);
				tmpMeterGroup = null;
			}
		}
		/// This method will update the metergroup after meters are loaded into it with field settings not otherwise able to be loaded
		private void UpdateContractMeterGroupForMeters(ref CoSCContractMeterGroup objGroup, int iNonCurrentCount)
		{
			objGroup.Meters.Parent = objGroup;
			// Current count is computed from the IsCurrent flag at load time. ReCalculateCounts
			// computes it from end dates instead, so the two can differ.
			objGroup.Meters.CurrentCount = objGroup.Meters.Count - iNonCurrentCount;
			objGroup.Meters.RealCount = objGroup.Meters.Count;
		}
		private void UpdateContractMeterGroupForOverages(ref CoSCContractMeterGroup objGroup)
		{
			objGroup.Overages.Parent = objGroup;
			if (objGroup.UseOverages)
			{
				// A single tier is shown as its rate, and several tiers are shown as a label. With
				// no tiers, OverageRate is left unchanged.
				if (objGroup.Overages.Count == 1)
				{
					objGroup.OverageRate = objGroup.Overages[0].Rate.ToString();
				}
				else if (objGroup.Overages.Count > 1)
				{
					objGroup.OverageRate = "Tiered Rate";
				}
			}
		}
		public void Save(ref int lContractID, System.DateTime dContractStartDate, System.DateTime dLastBillingDate,
						System.DateTime dExpirationDate, int lCycleID, int lRenewalCycleID,
						System.DateTime dBillingStartDate, bool bIsRenewal)
		{
			bool bAutonomous = false;
			try
			{
				if (true == GetIsDirty())
				{
					DG.DB.Connection.BeginTrans("CoSCContractMeterGroups.Save", ref bAutonomous);

					//Insert/delete appropriately
					CoSCContractMeterGroup tmpMeterGroup;
					for (int i = 0; i < _colContractMeterGroups.Count; i++)
					{
						tmpMeterGroup = _colContractMeterGroups[i];
						tmpMeterGroup.ContractID = lContractID;

						//' load overage schedule dates if not set

						if (null == tmpMeterGroup.ContractOvgSchedule && true == tmpMeterGroup.RecalcOvgScheduleDates)
						{
							// The schedule start is taken from the last billing date, or from the
							// contract start date when there has been no billing yet.
							tmpMeterGroup.ContractOvgSchedule_Load((DG.DB.Utils.Basic.IsDateNull(dLastBillingDate) ? dContractStartDate : dLastBillingDate), true);
						}

						//  This is done to make sure that the billing basis is reloaded from the database where the smallest starting point is given so tier rates get retrieved
						if (null == tmpMeterGroup.ContractBaseSchedule && tmpMeterGroup.RecalcBaseScheduleDates)
						{
							tmpMeterGroup.ContractBaseSchedule_Load((DG.DB.Utils.Basic.IsDateNull(dLastBillingDate) ? dContractStartDate : dLastBillingDate), true);
						}


						// This must be computed before the group is saved, because the
						// minimum-billing link is updated only after the save has produced the
						// group ID.
						tmpMeterGroup.ApplyToMinimumBilling = tmpMeterGroup.ContractOverageMinimumMeterGroup != null
											&& !tmpMeterGroup.ContractOverageMinimumMeterGroup.IsDeleted
											&& tmpMeterGroup.ContractOverageMinimumMeterGroup.IncludeInMinimumBilling;

						tmpMeterGroup.Save(dContractStartDate, dLastBillingDate, dExpirationDate, lCycleID,
										lRenewalCycleID, dBillingStartDate, dBillingStartDate, bIsRenewal);
						if (null != tmpMeterGroup.ContractOvgSchedule)
						{
							tmpMeterGroup.ContractOvgSchedule.Save(lContractID, tmpMeterGroup.ID);
						}
						if (null != tmpMeterGroup.ContractBaseSchedule)
						{
							tmpMeterGroup.ContractBaseSchedule.Save(lContractID, tmpMeterGroup.ID);
						}
						if (null != tmpMeterGroup.ContractOverageMinimumMeterGroup)
						{
							// The group ID is available only after the group save above, which is
							// why this link is updated last and its Deleted flag is copied across.
							tmpMeterGroup.ContractOverageMinimumMeterGroup.MeterGroupID = tmpMeterGroup.ID;
							tmpMeterGroup.ContractOverageMinimumMeterGroup.IsDeleted = tmpMeterGroup.Deleted;
						}
					}
					DG.DB.Connection.CommitTrans("CoSCContractMeterGroups.Save", ref bAutonomous);
				}
			}
			finally
			{
				if (bAutonomous)
				{
					DG.DB.Connection.RollbackTrans("CoSCContractMeterGroups.Save", bAutonomous);
				}
			}
		}
		public void DeleteAll()
		{
			//mark all as deleted, which will be saved on the parent save

			for (int i = _colContractMeterGroups.Count - 1; i >= 0; i--)
			{
				_colContractMeterGroups[i].Deleted = true;
			}
		}

		/// This adds a new contract meter group to the collection
		/// Meter Group value
		/// value indicating whether to set isdirty and return the last one added
		public int Add(CoSCContractMeterGroup Item, bool bIsDirty)
		{
			Item.Parent = this;
			if (bIsDirty)
			{
				SetIsDirty(true);
			}
			return _colContractMeterGroups.Add(Item);
		}
		/// This adds a new contract meter group to the collection
		/// Meter Group value
		public int Add(CoSCContractMeterGroup Item)
		{
			return Add(Item, true);
		}
		/// This adds a new contract meter group with key to the collection
		/// Meter Group value
		/// KEY in collection
		public int Add(CoSCContractMeterGroup Item, string sKey)
		{
			throw (new NotImplementedException("Add with key not implemented."));
		}
		/// This changes a key to the collection
		/// OldKey in collection - not implemented
		/// New Key in collection - not implemented
		public void ChangeKey(string sOldKey, string sNewKey)
		{
			throw (new NotImplementedException("Change key not implemented."));
		}
		/// This returns a contract meter group object in the collection
		/// Index in collection
		/// contract meter group object based on index passed
		public CoSCContractMeterGroup this[int i]
		{
			get { return (_colContractMeterGroups[i]); }
		}
		/// This removes a contract meterr group object from the collection
		/// Index in collection of item to remove
		public void Remove(int index)
		{
			SetIsDirty(true);
			_colContractMeterGroups.Remove(index);
		}
		/// returns the isdirty flag
		public bool GetIsDirty()
		{
			return (_bIsDirty);
		}

		/// This method notifies the parent object that a child object is out of sync with the database
		/// Is Dirty value.
		internal void SetIsDirty(bool bIsDirty)
		{
			// The flag only ever goes from false to true. Once set, passing false does not clear
			// it.
			if (!_bIsDirty)
			{
				_bIsDirty = bIsDirty;
			}
		}
		public void BeginStateRef()
		{
			this._colContractMeterGroups.BeginStateRef();
		}
		public void BeginState()
		{
			this._colContractMeterGroups.BeginState();
		}
		public void CommitState()
		{
			this._colContractMeterGroups.CommitState();
		}
		public void RollbackState()
		{
			this._colContractMeterGroups.RollbackState();
		}
		public void BeginState_ByIndexes(List<int> oIndexes)
		{
			this._colContractMeterGroups.BeginState_ByIndexes(oIndexes);
		}
		public void BeginState_ByIndexes_AppendTo(int iAdditionalIndex)
		{
			this._colContractMeterGroups.BeginState_ByIndexes_AppendTo(iAdditionalIndex);
		}
		public void CommitState_ByIndexes()
		{
			this._colContractMeterGroups.CommitState_ByIndexes();
		}
		public void RollbackState_ByIndexes()
		{
			this._colContractMeterGroups.RollbackState_ByIndexes();
		}

		//' ----------------------------------------------------------
		//'  The following items are used to support the foreach loop using IEnumerator and IEnumerable
		//' ----------------------------------------------------------
		/// This returns the enumerator for the collection
		/// Enumerator object
		public System.Collections.Generic.IEnumerator<CoSCContractMeterGroup> GetEnumerator()
		{ return ((IEnumerator<CoSCContractMeterGroup>)_colContractMeterGroups.GetEnumerator()); }

		//' ----------------------------------------------------------
		//'  The following items are used to support the foreach loop using IEnumerator and IEnumerable
		//' ----------------------------------------------------------
		/// This returns the enumerator for the collection
		/// Enumerator object
		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{ return _colContractMeterGroups.GetEnumerator(); }

	}// end of CoSCContractMeterGroups Class

}// end of Namespace
