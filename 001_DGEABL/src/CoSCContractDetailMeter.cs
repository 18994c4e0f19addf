/*
 * Holds one meter's row on a contract detail line: meter, equipment and group IDs, expected and
 * actual monthly volume, start and end covered copies with their proration settings, and billed
 * and unearned balances. Setters for values that Insert writes call SetIsDirty, which does nothing
 * while LoadingClass is true and otherwise also marks the Parent. Setters for informational values
 * skip the dirty flag. Save opens or joins a transaction and then removes the row from its group,
 * deletes it, or writes it through Insert. Assign and Clone copy the state into another instance,
 * and the owning CoSCContractDetailMeters collection sets itself as Parent so that changes reach
 * it.
 */
using System;
using System.Data.SqlClient;

namespace DG.EA.BL
{
	/// <summary>
	/// The ProgId attribute lets COM clients create this class by that name.
	/// </summary>
	[System.Runtime.InteropServices.ProgId("CoSCContractDetailMeter_NET.CoSCContractDetailMeter")] 
	public class CoSCContractDetailMeter : DG.Utils.ICoCollectable, DG.Utils.IClonableObject
	{
		private const string ME_NAME = "CoSCContractDetailMeter";

		private int        _lContractMeterGroupID = 0;
		private int        _lMeterID = 0;
		private int        _lEquipmentID = 0;
		private int        _lContractDetailID = 0;
		private bool			_bSequentialMeter = false;
		private string	_strMeterType = "";
		private double		_dblExpectedMonthlyVolume = 0;
		private double		_dblActualMonthlyVolume = 0;
		private double		_dblStartCoveredCopies = 0;
		private bool		_bProrateStartAutoCalculate = true;
		private double		_dblProrateStartCoveredCopies = 0;
		private double		_dblEndCoveredCopies = 0;
		private bool		_bProrateEndAutoCalculate = true;
		private double		_dblProrateEndCoveredCopies = 0;
		private double		_dblBilledCoveredCopiesBalance = 0;
		private double		_dblBilledCoveredCopiesBalanceAdjustment = 0;
		/// <summary>
		/// The adjustment value as loaded, kept as a baseline so that Insert can report whether
		/// BilledCoveredCopiesBalanceAdjustment has moved away from it.
		/// </summary>
		private double		_dblBilledCoveredCopiesBalanceAdjustmentOrig = 0;
		private double		_dblBilledCoveredCopiesBalanceTransactionCalculated = 0;
		private double		_dblUnearnedCoveredCopiesBalance = 0;
		private DG.DB.currency _cUnearnedBalance = 0;
		private bool		_bStartCoveredCopiesHasBeenSet = false;
		private bool		_bEndCoveredCopiesHasBeenSet = false;
		private bool		_bActive = false;
		/// <summary>
		/// Filled on first use by the oMeter getter.
		/// </summary>
		private CoMTMeter	_oMeter = null;
		private CoSCContractDetail	_oContractDetail = null;
		private bool        _bIsDirty = false;
		private bool        _bDeleted = false;
		private bool        _bLoadingClass = false;
		/// <summary>
		/// Told about changes by SetIsDirty; the collection sets this to itself in Add and when
		/// loading.
		/// </summary>
		private ICoDirtyable	_oParent = null;


		/// <summary>
		/// Compares only MeterID and ContractMeterGroupID, so two rows for meter 7, one in group 0
		/// and one in group 5, are not equal, while rows that differ only in volumes or covered
		/// copies are.
		/// </summary>
		public bool Equal(CoSCContractDetailMeter oRVal)
		{
			bool bRetVal = false;

			//'I didn't include IsDirty or LastDirtyValue, since they change.
			if(
				(oRVal.MeterID == MeterID) &&
				(oRVal.ContractMeterGroupID == ContractMeterGroupID) 
			)
			{
				bRetVal = true;
			}

			return(bRetVal);
		}

		/// <summary>
		/// Write-only switch. While it is true, SetIsDirty returns at once, so the loaders in the
		/// collection can fill every property without marking this row or its parent dirty.
		/// </summary>
		public bool LoadingClass
		{
			set
			{
				_bLoadingClass = value;
			}
		}

		public	CoSCContractDetail ContractDetail
		{
			get
			{
				return(_oContractDetail);
			}
			set
			{
				_oContractDetail = value;
			}
		}

		public ICoDirtyable  Parent
		{
			get
			{
				return(_oParent);
			}
			set
			{
				_oParent = value;
			}
		}

		/// <summary>
		/// Loads the meter from _lMeterID on first access and keeps it. A later MeterID change does
		/// not reload it, and Assign does not copy it, so a clone loads its own.
		/// </summary>
		public CoMTMeter oMeter 
		{
			get
			{
				if(_oMeter == null)
				{
					_oMeter = new CoMTMeter();
					_oMeter.LoadMeter(_lMeterID);
				}
				return(_oMeter);
			}
		}
		/// <summary>
		/// Zero means the row belongs to no group. Save relies on this to choose between
		/// RemoveFromGroup (group above zero) and Delete. CoSCContractDetailMeters.Save sets it to
		/// zero on every meter before saving each one.
		/// </summary>
		public int ContractMeterGroupID
		{
			get
			{
				return(_lContractMeterGroupID);
			}
			set
			{
				// Only a real change marks the row dirty, so assigning the current value again
				// leaves a clean row clean. The other tracked setters follow the same rule.
				if(value != _lContractMeterGroupID)
				{
					SetIsDirty(true);
				}
				_lContractMeterGroupID = value;
			}
		}

		public bool SequentialMeter
		{
			get
			{
				return(_bSequentialMeter);
			}
			// Changing only this flag leaves the row clean, and Insert does not send it, so it
			// stays in memory only.
			set
			{
				//'Let just a recompute flow through without flagging it as dirty
				// since we are changed this in the contract edit stuff.  Will
				// need to do this anyway if user changes it.
				_bSequentialMeter = value;
			}
		}

		public int MeterID
		{
			get
			{
				return(_lMeterID);
			}
			set
			{
				if(value != _lMeterID)
				{
					SetIsDirty(true);
				}
				_lMeterID = value;
			}
		}
		public double ActualMonthlyVolume
		{
			get
			{
				return(_dblActualMonthlyVolume);
			}
			set
			{
				//'Let just flow through without flagging it as dirty since we got it
				//' from DM and we are updating it for informational purposes
				_dblActualMonthlyVolume = value;
			}
		}
		public double ExpectedMonthlyVolume
		{
			get
			{
				return(_dblExpectedMonthlyVolume);
			}
			set
			{
				// This is an exact double comparison: setting 1000 over 1000 does nothing, but
				// 1000.0001 counts as a change.
				if(value != _dblExpectedMonthlyVolume)
				{
					SetIsDirty(true);
				}
				_dblExpectedMonthlyVolume = value;
			}
		}

		public bool ProrateStartAutoCalculate
		{
			get
			{
				return(_bProrateStartAutoCalculate);
			}
			set
			{
				if(value != _bProrateStartAutoCalculate)
				{
					SetIsDirty(true);
				}
				_bProrateStartAutoCalculate = value;
			}
		}

		public double ProrateStartCoveredCopies
		{
			get
			{
				return(_dblProrateStartCoveredCopies);
			}
			set
			{
				if(value != _dblProrateStartCoveredCopies)
				{
					SetIsDirty(true);
				}
				_dblProrateStartCoveredCopies = value;
			}
		}
		public double StartCoveredCopies
		{
			get
			{
				return(_dblStartCoveredCopies);
			}
			set
			{
				if(value != _dblStartCoveredCopies)
				{
					SetIsDirty(true);
				}
				_dblStartCoveredCopies = value;
			}
		}
		public bool ProrateEndAutoCalculate
		{
			get
			{
				return(_bProrateEndAutoCalculate);
			}
			set
			{
				if(value != _bProrateEndAutoCalculate)
				{
					SetIsDirty(true);
				}
				_bProrateEndAutoCalculate = value;
			}
		}

		public double ProrateEndCoveredCopies
		{
			get
			{
				return(_dblProrateEndCoveredCopies);
			}
			set
			{
				if(value != _dblProrateEndCoveredCopies)
				{
					SetIsDirty(true);
				}
				_dblProrateEndCoveredCopies = value;
			}
		}
		
		public double EndCoveredCopies
		{
			get
			{
				return(_dblEndCoveredCopies);
			}
			set
			{
				if(value != _dblEndCoveredCopies)
				{
					SetIsDirty(true);
				}
				_dblEndCoveredCopies = value;
			}
		}

		public double BilledCoveredCopiesBalance
		{
			get
			{
				return(_dblBilledCoveredCopiesBalance);
			}
			set
			{
				//'Flow the same as ActualMonthlyVolume
				_dblBilledCoveredCopiesBalance = value;
			}
		}

		public double BilledCoveredCopiesBalanceAdjustment
		{
			get
			{
				return(_dblBilledCoveredCopiesBalanceAdjustment);
			}
			set
			{
				if(value != _dblBilledCoveredCopiesBalanceAdjustment)
				{
					SetIsDirty(true);
				}
				_dblBilledCoveredCopiesBalanceAdjustment = value;
			}
		}

		/// <summary>
		/// Insert compares this with BilledCoveredCopiesBalanceAdjustment. With Orig 50 and
		/// Adjustment 75 it sends true. If Adjustment is set back to 50 it sends false, even though
		/// the row stays dirty.
		/// </summary>
		public double BilledCoveredCopiesBalanceAdjustmentOrig
		{
			get
			{
				return(_dblBilledCoveredCopiesBalanceAdjustmentOrig);
			}
			set
			{
				//'Flow the same as ActualMonthlyVolume
				_dblBilledCoveredCopiesBalanceAdjustmentOrig = value;
			}
		}

		public double BilledCoveredCopiesBalanceTransactionCalculated
		{
			get
			{
				return(_dblBilledCoveredCopiesBalanceTransactionCalculated);
			}
			set
			{
				//'Flow the same as ActualMonthlyVolume
				_dblBilledCoveredCopiesBalanceTransactionCalculated = value;
			}
		}

		public double UnearnedCoveredCopiesBalance
		{
			get
			{
				return(_dblUnearnedCoveredCopiesBalance);
			}
			set
			{
				//'Flow the same as ActualMonthlyVolume
				_dblUnearnedCoveredCopiesBalance = value;
			}
		}
		public DG.DB.currency UnearnedBalance
		{
			get
			{
				return(_cUnearnedBalance);
			}
			set
			{
				//'Flow the same as ActualMonthlyVolume
				_cUnearnedBalance = value;
			}
		}
		public int EquipmentID
		{
			get
			{
				return(_lEquipmentID);
			}
			set
			{
				if(value != _lEquipmentID)
				{
					SetIsDirty(true);
				}
				_lEquipmentID = value;
			}
		}

		public int ContractDetailID
		{
			get
			{
				return(_lContractDetailID);
			}
			set
			{
				if(value != _lContractDetailID)
				{
					SetIsDirty(true);
				}
				_lContractDetailID = value;
			}
		}


		public string MeterType
		{
			get
			{
				return(_strMeterType);
			}
			set
			{
				//'This property is readonly - just let it flow through
				_strMeterType = value;
			}
		}

		public bool Active 
		{
			get
			{
				return(_bActive);
			}
			set
			{
				if(value != _bActive)
				{
					SetIsDirty(true);
				}
				_bActive = value;
			}
		}

		public bool Deleted 
		{
			get
			{
				return(_bDeleted);
			}
			set
			{
				if(value != _bDeleted)
				{
					SetIsDirty(true);
				}
				_bDeleted = value;
			}
		}

		public bool StartCoveredCopiesHasBeenSet
		{
			get
			{
				return(_bStartCoveredCopiesHasBeenSet);
			}
			set
			{
				_bStartCoveredCopiesHasBeenSet = value;
			}
		}

		public bool EndCoveredCopiesHasBeenSet
		{
			get
			{
				return(_bEndCoveredCopiesHasBeenSet);
			}
			set
			{
				_bEndCoveredCopiesHasBeenSet = value;
			}
		}

		/// <summary>
		/// Copies every field except the cached meter and the loading switch. ContractDetail and
		/// Parent are shared references, so a clone's later changes mark the same parent. The dirty
		/// flag is copied directly rather than through SetIsDirty, so the parent is not marked.
		/// </summary>
		public void Assign(CoSCContractDetailMeter oRVal)
		{
			_bActive = oRVal.Active;
			_lContractDetailID = oRVal.ContractDetailID;
			_lContractMeterGroupID = oRVal.ContractMeterGroupID; 
			_lEquipmentID = oRVal.EquipmentID; 
			_strMeterType = oRVal.MeterType; 
			_lMeterID = oRVal.MeterID;
			_bSequentialMeter = oRVal.SequentialMeter;
			_dblExpectedMonthlyVolume = oRVal.ExpectedMonthlyVolume;
			_dblActualMonthlyVolume = oRVal.ActualMonthlyVolume;
			_dblStartCoveredCopies = oRVal.StartCoveredCopies;
			_bProrateStartAutoCalculate = oRVal.ProrateStartAutoCalculate;
			_bStartCoveredCopiesHasBeenSet = oRVal.StartCoveredCopiesHasBeenSet;
			_bEndCoveredCopiesHasBeenSet = oRVal.EndCoveredCopiesHasBeenSet;
			_dblProrateStartCoveredCopies = oRVal.ProrateStartCoveredCopies;
			_dblEndCoveredCopies = oRVal.EndCoveredCopies;
			_bProrateEndAutoCalculate = oRVal.ProrateEndAutoCalculate;
			_dblProrateEndCoveredCopies = oRVal.ProrateEndCoveredCopies;
			_cUnearnedBalance = oRVal.UnearnedBalance;
			_dblBilledCoveredCopiesBalance = oRVal.BilledCoveredCopiesBalance;
			_dblBilledCoveredCopiesBalanceAdjustment = oRVal.BilledCoveredCopiesBalanceAdjustment;
			_dblBilledCoveredCopiesBalanceAdjustmentOrig = oRVal.BilledCoveredCopiesBalanceAdjustmentOrig;
			_dblBilledCoveredCopiesBalanceTransactionCalculated = oRVal.BilledCoveredCopiesBalanceTransactionCalculated;
			_dblUnearnedCoveredCopiesBalance = oRVal.UnearnedCoveredCopiesBalance;
			_oContractDetail = oRVal.ContractDetail;
			_oParent = oRVal.Parent;
			_bIsDirty = oRVal.GetIsDirty();
			_bDeleted = oRVal._bDeleted;

		}

		/// <summary>
		/// Returns a new instance filled by Assign; callers cast the result back from object.
		/// </summary>
		public object Clone()
		{
			CoSCContractDetailMeter oRVal = null;
			
			oRVal = new CoSCContractDetailMeter();
			oRVal.Assign(this);

			return(oRVal);
		}
	
		public bool GetIsDirty()
		{
			return(_bIsDirty);
		}

		/// <summary>
		/// When not loading, false clears only this row's flag. Only true is passed up, and the
		/// collection's IsDirty setter only ever moves from false to true, so the parent stays
		/// dirty once marked.
		/// </summary>
		internal void SetIsDirty(bool bIsDirty)
		{
			if(_bLoadingClass == true)
			{
				return;
			} 

			_bIsDirty = bIsDirty;
			if(_oParent != null & bIsDirty == true)
			{
				_oParent.IsDirty = true;
			}
		}

		/// <summary>
		/// Also writes a clean row whose ContractDetailID is still zero. Deleted rows are removed
		/// from their group or deleted; all other rows go through Insert.
		/// </summary>
		public void Save()
		{
			// Passed by ref to BeginTrans and CommitTrans. The finally block calls RollbackTrans
			// whenever it is still true on exit, for example after an exception thrown before the
			// commit.
			bool bStartedTrans = false;

			try
			{
				if(_bIsDirty == true || _lContractDetailID == 0)
				{
					//'Start a transaction if one isn't already running
					DG.DB.Connection.BeginTrans("CoSCContractDetailMeter.Save", ref bStartedTrans);

					if(Deleted == true)
					{
						//'If it's part of a group we won't 
						//' really delete it from the database, but instead we'll 
						//' make it's meter group ID zero.
						if(_lContractMeterGroupID > 0)
						{
							RemoveFromGroup();
						}
						else
						{
							Delete();
						}
					}
					else
					{
						// The ID is copied into the field directly, not through the
						// ContractDetailID setter, so the dirty flag is not touched.
						if(_lContractDetailID == 0)
						{
							//'in SC_ContractDetailMeters_Update if this is an update (it already exists)
							//' we have to have the ContractDetailID, so put it in CoSCContractDetailMeter
							//' if it's not already there.
							_lContractDetailID = _oContractDetail.ContractDetailID;
						}
						// Inserts and updates share this path, because the procedure Insert calls
						// handles a row that already exists.
						Insert();
					}
					DG.DB.Connection.CommitTrans("CoSCContractDetailMeter.Save", ref bStartedTrans);
				}
			}
			finally
			{
				if(bStartedTrans == true)
				{
					DG.DB.Connection.RollbackTrans("CoSCContractDetailMeter.Save", bStartedTrans);
				}
			}

		}


		/// <summary>
		/// Does nothing while ContractDetailID is zero or negative; Save still commits in that
		/// case. The 17 given to SetProcedure matches the seventeen parameters added below.
		/// </summary>
		private void Insert()
		{

			DG.DB.Command oDBCmd = null;

			//'This will be called only for current (unclosed contracts)

			if(_lContractDetailID > 0)
			{
				oDBCmd = new DG.DB.Command();
				oDBCmd.SetProcedure("SC_ContractDetailGroupMeters_Update", 17);
				
				oDBCmd.AddID("@vi_ContractDetailID", _lContractDetailID);
				oDBCmd.AddZNID("@vi_ContractMeterGroupID", _lContractMeterGroupID);
				oDBCmd.AddID("@vi_MeterID", _lMeterID);
				oDBCmd.AddID("@vi_EquipmentID", _lEquipmentID);
				oDBCmd.AddDouble("@vi_ExpectedMonthlyVolume", _dblExpectedMonthlyVolume);
				oDBCmd.AddDouble("@vd_StartCoveredCopies", _dblStartCoveredCopies);
				oDBCmd.AddBool("@vd_ProrateStartAutoCalculate", _bProrateStartAutoCalculate);
				oDBCmd.AddDouble("@vd_ProrateStartCoveredCopies", _dblProrateStartCoveredCopies);
				oDBCmd.AddDouble("@vd_EndCoveredCopies", _dblEndCoveredCopies);
				oDBCmd.AddBool("@vd_ProrateEndAutoCalculate", _bProrateEndAutoCalculate);
				oDBCmd.AddDouble("@vd_ProrateEndCoveredCopies", _dblProrateEndCoveredCopies);
				oDBCmd.AddDouble("@vd_BilledCoveredCopiesBalanceAdjustment", _dblBilledCoveredCopiesBalanceAdjustment);
				// True only when the adjustment differs from its loaded value, so the procedure
				// can tell a user edit from an unchanged balance.
				oDBCmd.AddBool("@vb_BilledCoveredCopiesBalanceAdjustmentChanged", _dblBilledCoveredCopiesBalanceAdjustment != _dblBilledCoveredCopiesBalanceAdjustmentOrig);
				oDBCmd.AddBool("@vb_StartCoveredCopiesHasBeenSet", _bStartCoveredCopiesHasBeenSet);
				oDBCmd.AddBool("@vb_EndCoveredCopiesHasBeenSet", _bEndCoveredCopiesHasBeenSet);
				oDBCmd.AddBool("@vb_Active", _bActive);
				oDBCmd.AddString("@vs_CreatorID", DG.Environment.Common.AppUserName, 8);
				
				DG.DB.Connection.ExecuteCommand(oDBCmd);
				oDBCmd = null;

			}


		}

		/// <summary>
		/// Matched by group and meter, not by contract detail. Per Save, the row stays in the
		/// database but leaves the group.
		/// </summary>
		private void RemoveFromGroup()
		{
			DG.DB.Command oDBCmd = new DG.DB.Command();
			
			oDBCmd.SetProcedure("SC_ContractDetailGroupMeters_Remove", 2);
				
			oDBCmd.AddID("@vi_ContractMeterGroupID", _lContractMeterGroupID);
			oDBCmd.AddID("@vi_MeterID", _lMeterID);

			DG.DB.Connection.ExecuteCommand(oDBCmd);
		}
		/// <summary>
		/// Matched by ContractDetailID and MeterID; Save calls this only for deleted rows with
		/// group ID zero.
		/// </summary>
		private void Delete()
		{

			//'This will be called only for current (unclosed contracts)
			DG.DB.Command oDBCmd = new DG.DB.Command();

			oDBCmd.SetProcedure("SC_ContractDetailMeters_Delete", 2);
				
			oDBCmd.AddID("@vi_ContractDetailID", _lContractDetailID);
			oDBCmd.AddID("@vi_MeterID", _lMeterID);

			DG.DB.Connection.ExecuteCommand(oDBCmd);
		}

		~CoSCContractDetailMeter()
		{
		}
	}
}
