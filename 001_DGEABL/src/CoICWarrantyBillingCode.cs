using System;
using System.Runtime.InteropServices;
using System.Data;

using DG.DB;
using DG.DB.Utils;
using DG.Environment;

namespace DG.EA.BL
{
	/// <summary>
	/// Business Logic Component for the ICWarrantyBillingCodes Table
	/// </summary>
	[ProgId("CoICWarrantyBillingCode_NET.CoICWarrantyBillingCode")]
	public class CoICWarrantyBillingCode
	{
		/// <summary>
		/// Holds one ICWarrantyBillingCodes row. Setters mark it dirty, and Save writes nothing
		/// until it is dirty.
		/// </summary>
		private const string ME_NAME = "CoICWarrantyBillingCode";
		private int _lWarrantyBillingCodeID = 0;
		private string _sWarrantyBillingCode = String.Empty;
		private int _lSystemType = 0;
		private string _sDescription = String.Empty;
		private int _lLaborGLID = 0;
		private int _lLaborDeptID = 0;
		private currency _curLaborRate = 0;
		private currency _curOvertimeRate = 0;
		private double _dblMinHours = 0.00;
		private bool _bCoverTravel = false;
		private int _lLaborCostGLID = 0;
		private int _lLaborCostAppliedGLID = 0;
		private int _lServiceDeptID = 0;
		private int _lServiceCostOfGoodsGLID = 0;
		private bool _bActive = false;
		private string _sCreatorID = String.Empty;
		private string _sUpdatorID = String.Empty;
		private DateTime _dtCreateDate = Basic.DateNull;
		private DateTime _dtLastUpdate = Basic.DateNull;
		private bool _bDeleted = false;
		private bool _bIsDirty = false;

		/// <summary>
		/// Gets the primary key
		/// </summary>
		public int ID
		{
			get
			{
				return WarrantyBillingCodeID;
			}
		}

		/// <summary>
		/// Gets/Sets the primary key (WarrantyBillingCodeID)
		/// </summary>
		public int WarrantyBillingCodeID
		{
			get
			{
				return _lWarrantyBillingCodeID;
			}
			set
			{
				// Once set, the dirty flag stays set through later setters, even one that restores
				// the old value. Only ResetIsDirtyFlag, Load, LoadRS and Save clear it.
				if ((_lWarrantyBillingCodeID != value) || _bIsDirty)
				{
					_bIsDirty = true;
				}
				_lWarrantyBillingCodeID = value;
			}
		}

		/// <summary>
		/// Gets/Sets the WarrantyBillingCode property.
		/// </summary>
		public string WarrantyBillingCode
		{
			get
			{
				return _sWarrantyBillingCode;
			}
			set
			{
				if ((_sWarrantyBillingCode != value) || _bIsDirty)
				{
					_bIsDirty = true;
				}
				_sWarrantyBillingCode = value;
			}
		}

		/// <summary>
		/// Gets/Sets the SystemType property.
		/// </summary>
		public int SystemType
		{
			get
			{
				return _lSystemType;
			}
			set
			{
				if ((_lSystemType != value) || _bIsDirty)
				{
					_bIsDirty = true;
				}
				_lSystemType = value;
			}
		}

		/// <summary>
		/// Gets/Sets the Description property.
		/// </summary>
		public string Description
		{
			get
			{
				return _sDescription;
			}
			set
			{
				if ((_sDescription != value) || _bIsDirty)
				{
					_bIsDirty = true;
				}
				_sDescription = value;
			}
		}

		/// <summary>
		/// Gets/Sets the LaborGLID property.
		/// </summary>
		public int LaborGLID
		{
			get
			{
				return _lLaborGLID;
			}
			set
			{
				if ((_lLaborGLID != value) || _bIsDirty)
				{
					_bIsDirty = true;
				}
				_lLaborGLID = value;
			}
		}

		/// <summary>
		/// Gets/Sets the LaborDeptID property.
		/// </summary>
		public int LaborDeptID
		{
			get
			{
				return _lLaborDeptID;
			}
			set
			{
				if ((_lLaborDeptID != value) || _bIsDirty)
				{
					_bIsDirty = true;
				}
				_lLaborDeptID = value;
			}
		}

		/// <summary>
		/// Gets/Sets the LaborRate property.
		/// </summary>
		public currency LaborRate
		{
			get
			{
				return _curLaborRate;
			}
			set
			{
				if ((_curLaborRate != value) || _bIsDirty)
				{
					_bIsDirty = true;
				}
				_curLaborRate = value;
			}
		}

		/// <summary>
		/// Gets/Sets the OvertimeRate property.
		/// </summary>
		public currency OvertimeRate
		{
			get
			{
				return _curOvertimeRate;
			}
			set
			{
				if ((_curOvertimeRate != value) || _bIsDirty)
				{
					_bIsDirty = true;
				}
				_curOvertimeRate = value;
			}
		}

		/// <summary>
		/// Gets/Sets the MinHours property.
		/// </summary>
		public double MinHours
		{
			get
			{
				return _dblMinHours;
			}
			set
			{
				if ((_dblMinHours != value) || _bIsDirty)
				{
					_bIsDirty = true;
				}
				_dblMinHours = value;
			}
		}

		/// <summary>
		/// Gets/Sets the CoverTravel property.
		/// </summary>
		public bool CoverTravel
		{
			get
			{
				return _bCoverTravel;
			}
			set
			{
				if ((_bCoverTravel != value) || _bIsDirty)
				{
					_bIsDirty = true;
				}
				_bCoverTravel = value;
			}
		}

		/// <summary>
		/// Gets/Sets the LaborCostGLID property.
		/// </summary>
		public int LaborCostGLID
		{
			get
			{
				return _lLaborCostGLID;
			}
			set
			{
				if ((_lLaborCostGLID != value) || _bIsDirty)
				{
					_bIsDirty = true;
				}
				_lLaborCostGLID = value;
			}
		}

		/// <summary>
		/// Gets/Sets the LaborCostAppliedGLID property.
		/// </summary>
		public int LaborCostAppliedGLID
		{
			get
			{
				return _lLaborCostAppliedGLID;
			}
			set
			{
				if ((_lLaborCostAppliedGLID != value) || _bIsDirty)
				{
					_bIsDirty = true;
				}
				_lLaborCostAppliedGLID = value;
			}
		}

		/// <summary>
		/// Gets/Sets the ServiceDeptID property.
		/// </summary>
		public int ServiceDeptID
		{
			get
			{
				return _lServiceDeptID;
			}
			set
			{
				if ((_lServiceDeptID != value) || _bIsDirty)
				{
					_bIsDirty = true;
				}
				_lServiceDeptID = value;
			}
		}

		/// <summary>
		/// Gets/Sets the ServiceCostOfGoodsGLID property.
		/// </summary>
		public int ServiceCostOfGoodsGLID
		{
			get
			{
				return _lServiceCostOfGoodsGLID;
			}
			set
			{
				if ((_lServiceCostOfGoodsGLID != value) || _bIsDirty)
				{
					_bIsDirty = true;
				}
				_lServiceCostOfGoodsGLID = value;
			}
		}

		/// <summary>
		/// Gets/Sets the Active property.
		/// </summary>
		public bool Active
		{
			get
			{
				return _bActive;
			}
			set
			{
				if ((_bActive != value) || _bIsDirty)
				{
					_bIsDirty = true;
				}
				_bActive = value;
			}
		}

		/// <summary>
		/// Gets/Sets the Deleted property.
		/// </summary>
		public bool Deleted
		{
			get
			{
				return _bDeleted;
			}
			set
			{
				// Always marks dirty, even if the value is unchanged, so a later Save acts on the
				// delete request.
				_bDeleted = value;
				_bIsDirty = true;
			}
		}

		/// <summary>
		/// Gets the DirtyFlag property.
		/// </summary>
		public bool IsDirty
		{
			get
			{
				return _bIsDirty;
			}
		}

		/// <summary>
		///provide a means to reset the dirty flag after a save.
		///</summary>
		public void ResetIsDirtyFlag()
		{
			_bIsDirty = false;
		}

		/// <summary>
		/// Clone an ICWarrantyBillingCode
		/// </summary>
		public DG.EA.BL.CoICWarrantyBillingCode Clone()
		{
			//declare locals for cloning
			DG.EA.BL.CoICWarrantyBillingCode oNewVal =  null;
			
			//make a new obj
			oNewVal = new DG.EA.BL.CoICWarrantyBillingCode();
			
			//fill it
			oNewVal.Assign(this);
			
			//return the fill object
			return oNewVal;
		}
		
		/// <summary>
		/// Compare an ICWarrantyBillingCode
		/// </summary>
		public bool Equal(DG.EA.BL.CoICWarrantyBillingCode oRVal)
		{
			//declare locals
			bool bEqual = false;
			
			//make comparison
			bEqual = false;
			// An unsaved object, whose ID is 0, never equals anything, not even itself. oRVal must
			// not be null.
			if ((oRVal.WarrantyBillingCodeID == this._lWarrantyBillingCodeID) && (_lWarrantyBillingCodeID > 0)) 
			{
				bEqual = true;
			}
			
			return bEqual;
		}
		
		/// <summary>
		/// Assign an ICWarrantyBillingCode
		/// </summary>
		public void Assign(DG.EA.BL.CoICWarrantyBillingCode oRVal)
		{
			// Writes fields directly, bypassing the setters, so the dirty flag is untouched. Audit
			// fields, Deleted and the dirty flag are not copied, so a Clone keeps its constructor
			// defaults for those.
			this._lWarrantyBillingCodeID = oRVal.WarrantyBillingCodeID;
			this._sWarrantyBillingCode = oRVal.WarrantyBillingCode;
			this._lSystemType = oRVal.SystemType;
			this._sDescription = oRVal.Description;
			this._lLaborGLID = oRVal.LaborGLID;
			this._lLaborDeptID = oRVal.LaborDeptID;
			this._curLaborRate = oRVal.LaborRate;
			this._curOvertimeRate = oRVal.OvertimeRate;
			this._dblMinHours = oRVal.MinHours;
			this._bCoverTravel = oRVal.CoverTravel;
			this._lLaborCostGLID = oRVal.LaborCostGLID;
			this._lLaborCostAppliedGLID = oRVal.LaborCostAppliedGLID;
			this._lServiceDeptID = oRVal.ServiceDeptID;
			this._lServiceCostOfGoodsGLID = oRVal.ServiceCostOfGoodsGLID;
			this._bActive = oRVal.Active;
		}
		
		/// <summary>
		/// Create a new CoICWarrantyBillingCode
		/// </summary>
		public CoICWarrantyBillingCode()
		{
			//default an ICWarrantyBillingCode
			InitializeValues();
		}
		
		/// <summary>
		/// Destroy a CoICWarrantyBillingCode
		/// </summary>
		~CoICWarrantyBillingCode()
		{
		}
		
		/// <summary>
		/// Destroy a CoICWarrantyBillingCode
		/// </summary>
		public void Dispose()
		{
		}
		
		/// <summary>
		/// Default all memeber variables
		/// </summary>
		public void InitializeValues()
		{
			// Leaves _bIsDirty and _bDeleted as they are; callers reset those themselves.
			_lWarrantyBillingCodeID = 0;
			_sWarrantyBillingCode = "";
			_lSystemType = 0;
			_sDescription = "";
			_lLaborGLID = 0;
			_lLaborDeptID = 0;
			_curLaborRate = 0;
			_curOvertimeRate = 0;
			_dblMinHours = 0;
			_bCoverTravel = false;
			_lLaborCostGLID = 0;
			_lLaborCostAppliedGLID = 0;
			_lServiceDeptID = 0;
			_lServiceCostOfGoodsGLID = 0;
			// New records default to active, unlike the field initializer above.
			_bActive = true;
			_sCreatorID = "";
			_sUpdatorID = "";
			_dtCreateDate = Basic.DateNull;
			_dtLastUpdate = Basic.DateNull;
		}
		
		/// <summary>
		/// Populates a CoICWarrantyBillingCode from a RecordSet
		/// </summary>
		public bool LoadRS(DG.DB.Results oRs)
		{
			//fill member variables
			this._lWarrantyBillingCodeID = oRs.FieldValueInt("WarrantyBillingCodeID");
			this._sWarrantyBillingCode = oRs.FieldValueString("WarrantyBillingCode");
			this._lSystemType = oRs.FieldValueInt("SystemType");
			this._sDescription = oRs.FieldValueString("Description");
			// These link columns are read with NZFieldValueInt and written with addZNInt in Save.
			// Keep the two paired when adding a column of this kind.
			this._lLaborGLID = oRs.NZFieldValueInt("LaborGLID");
			this._lLaborDeptID = oRs.NZFieldValueInt("LaborDeptID");
			this._curLaborRate = oRs.FieldValueCurrency("LaborRate");
			this._curOvertimeRate = oRs.FieldValueCurrency("OvertimeRate");
			this._dblMinHours = oRs.FieldValueDouble("MinHours");
			this._bCoverTravel = oRs.FieldValueBool("CoverTravel");
			this._lLaborCostGLID = oRs.NZFieldValueInt("LaborCostGLID");
			this._lLaborCostAppliedGLID = oRs.NZFieldValueInt("LaborCostAppliedGLID");
			this._lServiceDeptID = oRs.NZFieldValueInt("ServiceDeptID");
			this._lServiceCostOfGoodsGLID = oRs.NZFieldValueInt("ServiceCostOfGoodsGLID");
			this._bActive = oRs.FieldValueBool("Active");
			this._sCreatorID = oRs.FieldValueString("CreatorID");
			this._sUpdatorID = oRs.FieldValueString("UpdatorID");
			this._dtCreateDate = oRs.FieldValueDateTime("CreateDate");
			this._dtLastUpdate = oRs.FieldValueDateTime("LastUpdate");

			// A freshly loaded row counts as unchanged and not marked for deletion.
			this._bIsDirty = false;
			this._bDeleted = false;

			return true;
		}
		
		/// <summary>
		/// Populate a CoICWarrantyBillingCode by its primarykey
		/// </summary>
		public bool Load(int lID)
		{
			//Declare locals
			bool bLoad = false;
			string sSQL = String.Empty;
			DG.DB.Results oRs = null;

			//If this is not a new record, retrieve the data
			if (lID < 1)
			{
				// IDs below 1 mean a new record, so defaults are set and false is returned.
				InitializeValues();
			}
			else
			{
				//form SQL(whatever part is appropriate)
				sSQL = "SELECT * FROM ICWarrantyBillingCodes WHERE WarrantyBillingCodeID = " + lID;

				//fetch data(if appropriate)
				if (Connection.GetResults(sSQL, out oRs))
				{
					//get the data
					bLoad = LoadRS(oRs);
				}
				else
				{
					//no data found -- set defaults
					InitializeValues();
				}

				// True for any ID of 1 or more, including when no row matched and defaults were
				// set instead.
				bLoad = true;
			}

			//reset the dirty flag
			this._bIsDirty = false;
			this._bDeleted = false;

			//cleanup
			DG.DB.Connection.CloseResults(oRs);

			return bLoad;
		}
		
		/// <summary>
		/// Saves this CoICWarrantyBillingCode
		/// </summary>
		public int Save()
		{
			//Declare locals
			int lRetVal = 0;
			bool INSERT = false;
			// Set by BeginTrans only when this call opens the transaction. The finally block rolls
			// back while it is still set.
			bool bOwnTransaction = false;
			DG.DB.SQLStatement sql = new DG.DB.SQLStatement();

			// There is no catch, so exceptions reach the caller after the finally block has undone
			// any transaction this call began.
			try
			{
				//If it hasn't been modified, just get out of here
				if (this._bIsDirty == false) return lRetVal;

				INSERT = false;

				//INSERT or UPDATE
				sql.Reset("ICWarrantyBillingCodes");

				// Column values are only needed for insert or update; a delete uses just the Where
				// clause.
				if (!_bDeleted)
				{
					sql.addString("WarrantyBillingCode", _sWarrantyBillingCode);
					sql.addInt("SystemType", _lSystemType);
					sql.addString("Description", _sDescription);
					sql.addZNInt("LaborGLID", _lLaborGLID);
					sql.addZNInt("LaborDeptID", _lLaborDeptID);
					sql.addCurrency("LaborRate", _curLaborRate);
					sql.addCurrency("OvertimeRate", _curOvertimeRate);
					sql.addDouble("MinHours", _dblMinHours);
					sql.addBool("CoverTravel", _bCoverTravel);
					sql.addZNInt("LaborCostGLID", _lLaborCostGLID);
					sql.addZNInt("LaborCostAppliedGLID", _lLaborCostAppliedGLID);
					sql.addZNInt("ServiceDeptID", _lServiceDeptID);
					sql.addZNInt("ServiceCostOfGoodsGLID", _lServiceCostOfGoodsGLID);
					sql.addBool("Active", _bActive);
					sql.addString("UpdatorID", DG.Environment.Common.AppUserName);
					// GETDATE() goes in as an expression, so the database server's clock stamps
					// the row, not the client's.
					sql.addPreparedString("LastUpdate", "GETDATE()");
				}

				//own the db transaction, if not inside a larger db transaction
				DG.DB.Connection.BeginTrans("CoICWarrantyBillingCode_Save", ref bOwnTransaction);

				//Save this CoICWarrantyBillingCode...
				if (_bDeleted)
				{
					sql.Where.Append("WarrantyBillingCodeID = [@WarrantyBillingCodeID]");
					sql.Where.addInt("@WarrantyBillingCodeID", _lWarrantyBillingCodeID);
					Connection.ExecuteStatement(sql, SQLStatement.StatementType.sttDelete);
					lRetVal = 0;
				}
				else
				{
					// ID 0 means the record was never saved, so it is inserted. Any other value,
					// negative included, goes to update.
					if (this._lWarrantyBillingCodeID == 0)
					{
						//get ready to insert...
						INSERT = true;
						// Creator fields are sent only on insert, so updates never overwrite them.
						sql.addString("CreatorID", DG.Environment.Common.AppUserName);
						sql.addPreparedString("CreateDate", "GETDATE()");

						//save the new CoICWarrantyBillingCode and get its new ID
						_lWarrantyBillingCodeID = Connection.ExecuteStatement(sql, SQLStatement.StatementType.sttInsert);
					}
					else
					{
						sql.Where.Append("WarrantyBillingCodeID = [@WarrantyBillingCodeID]");
						sql.Where.addInt("@WarrantyBillingCodeID", _lWarrantyBillingCodeID);
						Connection.ExecuteStatement(sql, SQLStatement.StatementType.sttUpdate);
					}

					lRetVal = _lWarrantyBillingCodeID;
				}

				// Passed by ref. The finally block rolls back whenever bOwnTransaction is still
				// set, so it must be cleared here after a successful commit.
				Connection.CommitTrans("CoICWarrantyBillingCode_Save", ref bOwnTransaction);

				//reset the dirty flag
				this._bIsDirty = false;
				// After a delete the ID keeps its old value; only the flags are cleared.
				this._bDeleted = false;

				//teardown
				sql = null;
			}
			finally
			{
				// Inside an outer transaction nothing is rolled back or reset here; the outer
				// owner decides.
				if (bOwnTransaction)
				{
					if (INSERT)
					{
						// The insert was rolled back, so the ID it returned no longer exists.
						// Restoring 0 makes a retry insert again instead of updating a missing
						// row.
						_lWarrantyBillingCodeID = 0;
					}

					DG.DB.Connection.RollbackTrans("CoICWarrantyBillingCode_Save", bOwnTransaction);
				}
			}

			// 0 when nothing was dirty or the row was deleted, otherwise the saved row's ID.
			return lRetVal;
		}
	}
}
