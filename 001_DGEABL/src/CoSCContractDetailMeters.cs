using System;
using System.Data.SqlClient;

namespace DG.EA.BL
{
	[System.Runtime.InteropServices.ProgId("CoSCContractDetailMeters_NET.CoSCContractDetailMeters")] 
	public class CoSCContractDetailMeters : ICoDirtyable, DG.Utils.ICoCollection<CoSCContractDetailMeter>
	{
		private const string ME_NAME = "CoSCContractDetailMeters";

	
		private DG.Utils.CoCollection<CoSCContractDetailMeter>	_m_colMeters = null;
		
		private bool                _bIsDirty = false;
		private bool				_bCurrentLoaded = false;



		/// <summary>
		/// Created on first access, so the collection reads as empty and never as null.
		/// </summary>
		private DG.Utils.CoCollection<CoSCContractDetailMeter> _colMeters
		{
			get
			{
				if(_m_colMeters == null)
				{
					_m_colMeters = new DG.Utils.CoCollection<CoSCContractDetailMeter>();
				}
				return(_m_colMeters);
			}
			set
			{
				_m_colMeters = value;
			}
		}



		/// <summary>
		/// Returns the index the item received. Passing false keeps the collection clean, as when
		/// loading from the database.
		/// </summary>
		public int Add(CoSCContractDetailMeter Item, bool bIsDirty)
		{

			if(bIsDirty == true)
			{
				IsDirty = true;
			}
			Item.Parent = this;
			return (_colMeters.Add(Item));
		}
		
		public int Add(CoSCContractDetailMeter Item)
		{
			return (Add(Item, true));
		}

		public int Add(CoSCContractDetailMeter Item,string sKey)
		{
			//' We will never use a Key in this implementation, just index for syncronizing with the collection
			//' belonging to the in-memory CoSCEquipment meters collection
			throw(new System.NotImplementedException("Add with key not implemented."));
		}


		public void ChangeKey(string sOldKey, string sNewKey)
		{
			//' We will never use a Key in this implementation, just index for syncronizing with the collection
			//' belonging to the in-memory CoSCEquipment meters collection
			throw(new System.NotImplementedException("Change key not implemented."));
		}

		public CoSCContractDetailMeter this[int i]
		{
			get
			{
				return(_colMeters[i]);
			}
		}

		/// <summary>
		/// The item leaves the collection and is no longer visited by Save. Database rows are
		/// removed only through an item's Deleted flag.
		/// </summary>
		public void Remove(int index)
		{
			IsDirty = true;
			_colMeters.Remove(index);

		}

		public int Count
		{
			get
			{
				return(_colMeters.Count);
			}
		}

		/// <summary>
		/// False for an empty collection.
		/// </summary>
		public bool AtLeaseOneNonDeletedExists
		{
			get 
			{
				bool bRetVal = false;

				for(int i = 0; i < _colMeters.Count; i++)
				{
					if(_colMeters[i].Deleted == false)
					{
						bRetVal = true;
						break;
					}
				}
				return(bRetVal);
			}
		}

		
		/// <summary>
		/// Sticky: once true it stays true, and assigning false has no effect.
		/// </summary>
		public bool IsDirty
		{
			get
			{
				return(_bIsDirty);
			}
			set
			{
				if(_bIsDirty == false)
				{
					_bIsDirty = value;
				}
			}
		}

		public void Save()
		{
			bool bStartedTrans = false;
			

			try
			{
				// Items are saved only when the collection itself is dirty. A dirty item in a
				// clean collection is skipped.
				if(_bIsDirty == true)
				{
					//'Start a transaction if one isn't already running
					DG.DB.Connection.BeginTrans("CoSCContractDetailMeters.Save", ref bStartedTrans);

					for(int i = 0; i < _colMeters.Count; i++)
					{
						// Zeroing the group first sends every item down the Delete or update path
						// rather than RemoveFromGroup. It also marks items that had a group as
						// dirty, so they are saved.
						_colMeters[i].ContractMeterGroupID = 0;
						_colMeters[i].Save();
					}
					DG.DB.Connection.CommitTrans("CoSCContractDetailMeters.Save", ref bStartedTrans);
				}
			}
			finally
			{
				if(bStartedTrans == true)
				{
					DG.DB.Connection.RollbackTrans("CoSCContractDetailMeters.Save", bStartedTrans);
				}
			}

			
		}
		
		public void LoadContractAvailableMeters(ref DG.DB.Results rs, CoSCContractDetails oContractDetails)
		{
			//'The DataReader (DG.DB.Results) returned by 
			//' -Current version-  CIM_SC_GetCurrentContractAvailableMeters or 
			//' -Historical version - CIM_SC_GetHistoricalContractAvailableMeters
			//' should be passed in along with the contract detail class

			while(rs.HasMoreRecords())
			{
				CoSCContractDetailMeter oCoSCContractDetailMeter = new CoSCContractDetailMeter();

				// Suppresses dirty marking so freshly read values leave both the item and the
				// collection clean.
				oCoSCContractDetailMeter.LoadingClass = true;
			
				oCoSCContractDetailMeter.ContractDetailID = rs.FieldValueInt("ContractDetailID");
				//'0 is an invalid index 
				oCoSCContractDetailMeter.ContractMeterGroupID = 0;
				oCoSCContractDetailMeter.EquipmentID = rs.FieldValueInt("EquipmentID");
				//'Use target monthly volume if no expected monthly volume filled in
				oCoSCContractDetailMeter.ExpectedMonthlyVolume = rs.FieldValueDouble("ExpectedMonthlyVolume") == 0 
																	? rs.FieldValueDouble("TargetMonthlyVolume") 
																	: rs.FieldValueDouble("ExpectedMonthlyVolume");
				oCoSCContractDetailMeter.ActualMonthlyVolume = rs.NZFieldValueDouble("ActualMonthlyVolume");
				oCoSCContractDetailMeter.MeterID = rs.FieldValueInt("MeterID");
				oCoSCContractDetailMeter.MeterType = rs.FieldValueString("MeterType");
				oCoSCContractDetailMeter.SequentialMeter = rs.FieldValueBool("SequentialMeter");
				//'Active is not NULL, unless it was just inserted and we won't reload it
				oCoSCContractDetailMeter.Active = rs.NZFieldValueBool("Active");

				oCoSCContractDetailMeter.Parent = this;
				
				Int32 lIndex = DG.Utils.Consts.INDEX_INVALID;
				//'Note: the minus one is because our indexes are not constructed like a normal VB collection								

				lIndex = rs.FieldValueInt("ContractDetailIndex") - 1;

				oCoSCContractDetailMeter.ContractDetail = oContractDetails[lIndex];
				// The result set and the detail collection must line up row for row. A mismatch
				// throws, and the meters read so far stay in the collection.
				if(oCoSCContractDetailMeter.ContractDetail.ContractDetailID !=
					oCoSCContractDetailMeter.ContractDetailID)
				{
					throw(new ApplicationException("ContractDetailIDs do not match on contract details and available meters"));
					
				}

				if (oCoSCContractDetailMeter.ContractDetail.EquipmentID != 
					oCoSCContractDetailMeter.EquipmentID)
				{
					throw(new ApplicationException("EquipmentIDs do not match on contract details and available meters"));
				}

				oCoSCContractDetailMeter.LoadingClass = false;

				Add(oCoSCContractDetailMeter, false);
				oCoSCContractDetailMeter = null;

				rs.MoveNext();
			}
		}

		
		/// <summary>
		/// Brings the meters of oContractDetail in line with oEquip's meters. It undeletes matches,
		/// adds unmatched active meters and marks meters no longer on the equipment as deleted.
		/// </summary>
		public void SyncContractDetailMeters(CoSCEquipment oEquip, CoSCContractDetail oContractDetail)
		{
			//'Pass in the current version of the equipment including the potentially
			//' newly added available meters.  Sync the contract detail meters to be 
			//' equal to the equipment available meters.
			//'Note that the class in memory functions as a cache of the data in the DB

			CoSCContractDetailMeter oSCContractDetailMeter = null;
			
			Int32 lTmpMeterID = DG.Utils.Consts.ID_INVALID;
			Boolean bFoundMeter = false;
			Boolean bIsDirty = false;
			CoSCContractDetailMeter oContractDetailMeter = null;
			CoSCContractDetailMeters oContractDetailMeters = null;
			Double dDetailInstance = 0;
			
			Int32 lEquipmentID = oContractDetail.EquipmentID;
			dDetailInstance = oContractDetail.DetailInstance;
			oContractDetailMeters = oContractDetail.GetAllEquipmentMeters();

			//'Check the equipment available meters 
			//'to see if we have already loaded it.  If we have it then see if
			//'it's deleted.  If it's deleted the user must have just added it
			//'back again, so undelete it.
			//' Otherwise if we haven't loaded then add the contract detail meter
			//'Now check the database loaded _oContractDetailMeters to see if have
			//'any that aren't in the current meter subcomponents of the equipment loaded.
			//'These will be the deleted meters 

			CoSCContractDetailMeter oNewCoSCContractDetailMeter = null;

			if(oEquip != null)
			{
				for(int i = 0; i < oEquip.get_Meters().Count; i++)
				{
					lTmpMeterID = oEquip.get_Meters()[i].ID;
					//'Now see if this is already part of the contract detail equipment meters
					bFoundMeter = false;
					for(int j = 0; j < oContractDetailMeters.Count; j++)
					{
						oSCContractDetailMeter = oContractDetailMeters[j];
						if(oSCContractDetailMeter.MeterID == lTmpMeterID
							//' Meter ID and contract detail instance number are compared, so the
							//' detail line really has to be for the current contract instance
							//' to be able to "undelete" it.  This keeps new contract detail lines
							//' from being added on an Adjust or Transfer when that detail line
							//' already exists and has been marked as deleted, and prevents
							//' duplicate key errors.
							&& oSCContractDetailMeter.ContractDetail.DetailInstance == dDetailInstance)
						{
							//'Check to see if this was previously deleted, which
							if(oSCContractDetailMeter.Deleted == true)
							{
								oSCContractDetailMeter.Deleted = false;
							}
							bFoundMeter = true;
							break;
						}
						oSCContractDetailMeter = null;
					}
					if(bFoundMeter == false)
					{
						//'a new group was added - add a contract detail group meter
						//'set inactive until Shift From active
						if(oEquip.get_Meters()[i].Active)
						{
							CoMTMeter oMeter = oEquip.get_Meters()[i];
							oNewCoSCContractDetailMeter = new CoSCContractDetailMeter();
							oNewCoSCContractDetailMeter.ContractDetailID = 0;
							oNewCoSCContractDetailMeter.LoadingClass = true;
							oNewCoSCContractDetailMeter.ContractDetail = oContractDetail;
							oNewCoSCContractDetailMeter.ContractMeterGroupID = 0;
							//'If this is new contractDetail, then contractDetailIDis 0
							oNewCoSCContractDetailMeter.EquipmentID = lEquipmentID;
							oNewCoSCContractDetailMeter.MeterID = oMeter.ID;
							oNewCoSCContractDetailMeter.MeterType = oMeter.MeterType.MeterType;
							oNewCoSCContractDetailMeter.SequentialMeter = oMeter.SequentialMeter;
							
							//' First check equipment meter targetmonthlyvolume, if that 0
							//' check model level in the db
							if(oMeter.TargetMonthlyVolume != 0)
							{
								oNewCoSCContractDetailMeter.ExpectedMonthlyVolume = oMeter.TargetMonthlyVolume;
							}
							else
							{
								// ModelID 12 with MeterTypeID 3 reads the row matching "ModelID =
								// 12 AND MeterTypeID = 3".
								oNewCoSCContractDetailMeter.ExpectedMonthlyVolume = DG.DB.Connection.GetSingleDBValueNZDouble
									("TargetMonthlyVolume", 
									"MTModelMeters",
									"ModelID = " + oEquip.ModelID.ToString()+ " AND MeterTypeID = " +  oMeter.MeterTypeID.ToString()
									);

							}

							// New lines stay inactive. Their ContractDetailID of 0 makes Save
							// write them even without further edits.
							oNewCoSCContractDetailMeter.Active = false;
							oNewCoSCContractDetailMeter.LoadingClass = false;
							oNewCoSCContractDetailMeter.Parent = this;
							// Parent is set before this call, so the collection is flagged dirty
							// here as well.
							oNewCoSCContractDetailMeter.SetIsDirty(true);
					
							Add(oNewCoSCContractDetailMeter, false);
							bIsDirty = true;
							oNewCoSCContractDetailMeter = null;
							oMeter = null;
						}
					}
				}
			}	
			//'Look for deleted meters in the database loaded contract detail meters
			for(int i = 0; oEquip != null && i < oContractDetailMeters.Count; i++)
			{
				oContractDetailMeter = oContractDetailMeters[i];
				bFoundMeter = false;
				for(int j = 0; j < oEquip.get_Meters().Count; j++)
				{
					//'look for a match on meterID
						if(oContractDetailMeter.MeterID == oEquip.get_Meters()[j].ID)
						{
							bFoundMeter = true;
							break;
						}
				}
				if(bFoundMeter == false)
				{
					// Meters in a group are left alone. Only ungrouped ones are marked deleted.
					if(oContractDetailMeter.ContractMeterGroupID == 0)
					{
						oContractDetailMeter.Deleted = true;
					}
				}
			}
			oContractDetailMeters = null;

			if(bIsDirty == true)
			{
				IsDirty = true;
			}
		}



		#region ICoGenericCollection interface implementation
		public void BeginStateRef()
		{
			_colMeters.BeginStateRef();
		}

		public void BeginState()
		{
			 _colMeters.BeginState();
		}

		public void RollbackState()
		{
			 _colMeters.RollbackState();
		}

		public void CommitState()
		{
			 _colMeters.CommitState();
		}
		#endregion

		public void DeleteAll()
		{
			//' This was created 11/15/06 to force a subsequent removal of unused, deleted meters
			//' prior to doing a save.  A bug existed where when meter removals actually were not
			//' supposed to take place, but were removed, the meter continued to remain deleted, when
			//' no unused meters existed, it tried to save the deleted meter and got unique key violations

			for(int i = 0; i < _colMeters.Count; i++)
			{
				// Because Save zeroes every group ID, each of these goes to Delete rather than
				// RemoveFromGroup.
				_colMeters[i].Deleted = true;
			}
			IsDirty = true;
		}
		/// <summary>
		/// Empties the collection without marking it dirty.
		/// </summary>
		public void Clear()
		{
			_colMeters.Clear();
		}
		public CoSCContractDetailMeters()
		{
			_colMeters = null;
		}
	}
}
