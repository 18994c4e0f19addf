using System;
using System.Linq;
using DG.DB.Utils;
using System.Runtime.InteropServices;
using DG.DB;
using static DG.DB.Utils.Basic;

namespace DG.EA.BL
{
	/// <summary>
	/// The ProgId is the name COM callers use to create this class, so renaming it breaks them.
	/// </summary>
	[ProgId("CoICSerialNumber_NET.CoICSerialNumber")]
	public class CoICSerialNumber
	{
//Methods to fill the Serial Number class with data from the database.
//vars and definations
		private const string	ME_NAME = "CoICSerialNumber";
		private int				_lLookupID = IDNull;
		private int				_lItemID = IDNull;
		private string			_strItem = string.Empty;
		private string			_strItemDescription = string.Empty;
		private string			_strSerialNumber = string.Empty;
		private string			_strStatus = string.Empty;
		private string			_strStatusDesc = string.Empty;
		private currency		_curCost = (currency)0;
		private int				_lBinID = IDNull;
		private int				_lWarehouseID = IDNull;
		private string			_strBin = string.Empty;
		private string			_strWarehouse = string.Empty;
		private int				_lEquipmentID = IDNull; 
		private string			_strEquipmentNumber = string.Empty;
		/// <summary>
		/// This holds the serial as loaded. Only Load sets it, so Save can hand both the old and
		/// the new value to the subcomponent update.
		/// </summary>
		private string			_originalSerialNumber;
		private CoSCEquipment	_oSCEquipment;
		private bool			_bFirstEquipCalled;
		
		/// <summary>
		/// This function loads the properties with data from the database
		/// </summary>
		/// <param name="lLookupID">IN: The record to load.</param>
		/// <param name="lItemID">IN: The item that is our serial number is linked to.</param>
		/// <param name="strSerialNumber">IN: The serial number to look up.</param>
		public void Load (int lLookupID, int lItemID, string strSerialNumber) 
		{
			Results		rs			= null;
			string		strQuery	= "EXEC IC_SerialNumber_Load "
										+ lLookupID.ToString() + ","
										+ lItemID.ToString() + ","
										+ Basic.SQLQuotedString(strSerialNumber);

			// When no row comes back, every field keeps its previous value. On a fresh object
			// LookupID stays IDNull, which ValidateNewSerialNumber reads as "no such serial".
			if (Connection.GetResults (strQuery, out rs))
			{
				_lLookupID				= rs.FieldValueInt("LookupID");
				_lItemID				= rs.FieldValueInt("ItemID");
				_originalSerialNumber	= rs.FieldValueString("SerialNumber");
				_strSerialNumber		= rs.FieldValueString("SerialNumber");
				_strStatus				= rs.FieldValueString("Status");
				_strStatusDesc			= rs.FieldValueString("StatusDesc");
				_curCost				= rs.FieldValueCurrency("Cost");

				// Item passed so display it format code and description.
				// Although it is not needed by load itself it will be needed by other
				// non-db related functions and it cheaper to load them here rather than
				// re-doing the query again each time.
				_strItem				= rs.FieldValueString("Item");
				_strItemDescription		= rs.FieldValueString("ItemDesc");

				// Bin and warehouse are filled only when the row has a BinID. Otherwise they keep
				// IDNull and empty strings on a fresh object.
				if (rs.NZFieldValueID("BinID") != IDNull)
				{
					_lBinID					= rs.FieldValueInt("BinID");
					_lWarehouseID			= rs.FieldValueInt("WarehouseID");
					_strBin					= rs.FieldValueString("Bin");
					_strWarehouse			= rs.FieldValueString("Warehouse");
				}
				if (rs.NZFieldValueID("EquipmentID") != IDNull)
				{
					_lEquipmentID			= rs.FieldValueInt("EquipmentID");
					_strEquipmentNumber		= rs.FieldValueString("EquipmentNumber");
				}
			}
			// Results are closed whether or not the query found a row.
			Connection.CloseResults(rs);
		}
		
		/// <summary>
		/// This function loads the properties with data from the database
		/// </summary>
		/// <param name="lLookupID">IN: The record to load.</param>
		/// <param name="lItemID">IN: The item that is our serial number is linked to.</param>
		public void Load (int lLookupID, int lItemID)
		{
			Load (lLookupID, lItemID, "");
		}

		/// <summary>
		/// This function loads the properties with data from the database
		/// </summary>
		/// <param name="lLookupID">IN: The record to load.</param>
		public void Load (int lLookupID)
		{
			Load (lLookupID, IDNull, "");
		}
		
		/// <summary>
		/// This function updates/inserts the details of this serial number class into the database.
		/// </summary>
		/// <returns> Returns the serial numbers lookup id. </returns>
		public int Save()
		{

			int					lResult					= 0;
			DG.DB.Command		oCommand				= null;
			string				strProcedure			= string.Empty;
			bool				bTransactionActive		= false;
			CoSCTrackingEquipments	oTrackingEquipments = null;
			CoSCTrackingEquipment oTrackingEquipment = null;
			CoSCEquipment oSCEquipment = null;
			int iBranchID = IDNull;

			try
			{
				// The serial update and the equipment history share one transaction. CommitTrans
				// clears the flag, so the finally block rolls back only when an exception left the
				// transaction open.
				Connection.BeginTrans( "CoICSerialNumber.Save", ref bTransactionActive );

				oCommand = new Command();
				oCommand.SetProcedure("IC_SerialNumber_Save");
				oCommand.AddID("@vi_LookupID", this._lLookupID);
				oCommand.AddString("@vs_NewSerialNumber", this._strSerialNumber , 32);
				Connection.ExecuteCommand(oCommand);

				// Without linked equipment, subcomponent rows of this item that carry the old
				// serial are switched to the new one. With equipment, the change is recorded in
				// equipment history instead.
				oSCEquipment = get_Equipment();
				if (oSCEquipment == null)
				{
					CoSCEquipmentSubComponents.UpdateSerialNumberForItem(_lItemID, _originalSerialNumber, _strSerialNumber);
				}
				else
				{
					// History is written only when the equipment returns history properties.
					// Otherwise the serial change is saved with no history entry.
					if (oSCEquipment.TGHistoryProperties(IDNull, IDNull, true) != null)
					{
					
						// The branch falls back in order: the equipment's branch, then the branch
						// of this serial's warehouse, then the session branch. Equipment with no
						// branch in warehouse 7 gets warehouse 7's branch.
						iBranchID = IDNull;
					
						if (oSCEquipment.BranchID != IDNull)
							iBranchID = oSCEquipment.BranchID;

						if ((iBranchID == IDNull) && (_lWarehouseID != IDNull))
							iBranchID = Connection.GetSingleDBValueNZInt("BranchID", "ICWarehouses", "WarehouseID = " + _lWarehouseID.ToString());

						if (iBranchID == IDNull)
							iBranchID = Environment.Common.BranchID;

						oTrackingEquipments = new CoSCTrackingEquipments();
						oTrackingEquipment = oTrackingEquipments.Create();
						oTrackingEquipment.Equipment = oSCEquipment;
						oTrackingEquipment.TransBranchID = iBranchID;

						// Not 100% sure why this note only in tracking table but not equipment
						oTrackingEquipment.Equipment.TGHistoryProperties(IDNull, IDNull, true).HistoryDescription
							= oTrackingEquipment.Equipment.SerialNumber + " to: " + SerialNumber;

						// Now get new serial number into EQ object
						oTrackingEquipment.Equipment.SerialNumber = _strSerialNumber;
						// The history description above reads the equipment serial before it is
						// overwritten, giving e.g. "A100 to: A200". Reversing those two steps
						// would show the new value on both sides.
						oTrackingEquipments.Add(oTrackingEquipment);
						oTrackingEquipment = null;
					
						// Do the insert
						CoDBUtilities.EquipmentHistoryTracking_Save(
							ref oTrackingEquipments,
							General.GetServerDate(),
							"-1",
							IDNull,
							Navigation.Link_CreationEntryType.EntryType_EquipmentItemChanged,
							string.Empty,
							LookupID
							);

						oTrackingEquipments = null;
					}
				}

				Connection.CommitTrans("CoICSerialNumber.Save", ref bTransactionActive);
				// The lookup ID is returned only after commit. On failure the exception propagates
				// after rollback.
				lResult = _lLookupID;
			}
			finally
			{
				if (bTransactionActive)
					Connection.RollbackTrans("CoICSerialNumber.Save", bTransactionActive);
				
				oCommand = null;
			}
			return lResult;
		}
		
		/// <summary>
		/// This enumerates the serivce entry type as "Parts and Labor" which is used to determine
		/// if the serial number is associated with an item that has an equipment attached (e.g. an
		/// equipment item with an equipment number).
		/// </summary>
		/// <value>This public property is read only and returns the service entry type "Parts and Labor"</value>
		public int Serialized_EntryTypeID
		{
			get
			{
				return Navigation.Link_CreationEntryType.EntryType_PartsAndLabor;
			}
		}

		/// <summary>
		/// This returns a pre-populated equipment class set up for the item if the item has an
		/// equipment record associated with it.
		/// </summary>
		/// <param name="bPosting"></param>
		/// <returns></returns>
		public CoSCEquipment get_Equipment(bool bPosting)
		{
			// A posting call sets the flag even when the equipment is already cached. It stays set
			// until ClearEquipment.
			if (bPosting)
				_bFirstEquipCalled = true;

			// Once equipment is cached, later changes to ItemID or SerialNumber do not trigger a
			// new lookup. A null result is not cached, so the lookup runs again on the next call.
			if (_oSCEquipment == null)
				// Only do the complex query once. If there is a linked equipment that
				// the ICSerialNumber class caches it for reuse later on.
				SCLibrary.SC_GetLinkedEquipment(
					ItemID,
					Serialized_EntryTypeID,
					ref _bFirstEquipCalled,
					ref _oSCEquipment,
					SerialNumber);

			return _oSCEquipment;
		}

		/// <summary>
		/// This returns a pre-populated equipment class set up for the item if the item has an
		/// equipment record associated with it.
		/// </summary>
		/// <returns>The CoSCEquipment class if equipment is assocated with the service code.</returns>
		public CoSCEquipment get_Equipment()
		{
			return get_Equipment(false);
		}

		//The propeties to be exposed 

		#region Properties and Methods

		/// <summary>
		/// Entity ID of item associated with serial number
		/// </summary>
		/// <value></value>
		public int ItemID
		{
			get { return _lItemID; }
		}

		/// <summary>
		/// Code of item full format associated with serial number
		/// </summary>
		/// <value></value>
		public string Item
		{
			get { return _strItem; }
		}

		/// <summary>
		/// Description of item associated with serial number
		/// </summary>
		/// <value></value>
		public string ItemDescription
		{
			get { return _strItemDescription; }
		}

		/// <summary>
		/// Serial Number
		/// </summary>
		/// <value></value>
		public string SerialNumber
		{
			get { return _strSerialNumber; }
			// The setter changes only the in-memory value. Save sends it to the database, and
			// _originalSerialNumber keeps the loaded value.
			set { _strSerialNumber = value; }
		}

		/// <summary>
		/// Serial Number Status (A=Available, S=Sold)
		/// </summary>
		/// <value></value>
		public string Status
		{
			get { return _strStatus; }
		}

		/// <summary>
		///  Serial Number Status Descrtiption
		/// </summary>
		/// <value></value>
		public string StatusDesc
		{
			get { return _strStatusDesc; }
		}

		/// <summary>
		/// Cost of serial number assocaited with item
		/// </summary>
		/// <value></value>
		public currency Cost
		{
			get { return _curCost; }
		}

		// Warehouse\bin for serial number
		/// <summary>
		/// Code of the bin the serial number is in
		/// </summary>
		/// <value></value>
		public string Bin
		{
			get { return _strBin; }
		}

		/// <summary>
		/// Code of the warehouse the serial number is in
		/// </summary>
		/// <value></value>
		public string Warehouse
		{
			get { return _strWarehouse; }
		}

		/// <summary>
		/// Entity ID of the bin the serial number is in
		/// </summary>
		/// <value></value>
		public int BinID
		{
			get { return _lBinID; }
		}

		/// <summary>
		/// Entity ID of the warehouse the serial number is in
		/// </summary>
		/// <value></value>
		public int WarehouseID
		{
			get { return _lWarehouseID; }
		}

		/// <summary>
		/// Entity ID the equipment associated with the serial number
		/// </summary>
		/// <value></value>
		public int EquipmentID
		{
			get { return _lEquipmentID; }
		}

		/// <summary>
		/// Equipment Number associated with the serial number
		/// </summary>
		/// <value></value>
		public string EquipmentNumber
		{
			get { return _strEquipmentNumber; }
		}
		#endregion
		#region Properties and Methods

		/// <summary>
		/// Entity ID of the serial number
		/// </summary>
		/// <value></value>
		public int LookupID
		{
			get { return _lLookupID; }
		}

		/// <summary>
		/// Clears the related equipment object variable to make sure that the parent
		/// (cached) object does not hold on to a reference to its self.
		/// </summary>
		public void ClearEquipment()
		{
			// The equipment is cleared before the reference is dropped, and the posting flag is
			// reset so the next get_Equipment starts fresh.
			if (_oSCEquipment != null)
				_oSCEquipment.Clear();

			_oSCEquipment = null;
			_bFirstEquipCalled = false;
		}

		/// <summary>
		/// The finalizer calls ClearEquipment, so the cached equipment is cleared even if callers
		/// never do it.
		/// </summary>
		~CoICSerialNumber()
		{
			ClearEquipment();
		}
		#endregion

		// Check for existing equipment or serial number to avoid existing serial number error.
		public bool ValidateNewSerialNumber(string strNewSerialNumber, ref string strError, ref int iErrorSeverity)
		{
			CoICSerialNumber oSourceSerialNumber = null;
			Results oRS = null;
			int iRecordCount = 0;

			// Re-entering the current serial counts as an error because there is nothing to
			// change.
			if (strNewSerialNumber == _strSerialNumber)
			{
				strError = Resources.Strings.MessageStringGet(ME_NAME, "TheSerialNumberHasNotChangedPleaseChooseADifferentSerialNumber");
				iErrorSeverity = 1;
			}
			else
			{
				oSourceSerialNumber = new CoICSerialNumber();
				// The new serial is looked up for the same item. A LookupID other than IDNull
				// means a serial record already exists.
				oSourceSerialNumber.Load(IDNull, _lItemID, strNewSerialNumber);
				if (oSourceSerialNumber.LookupID != IDNull)
				{
					// The comparison trims and upper-cases the status, so " s" also counts as
					// sold. An existing unsold serial with no equipment passes.
					if (oSourceSerialNumber.Status.Trim().ToUpper() == "S") //Sold serial number. 
					{
						strError = Resources.Strings.MessageStringGet(ME_NAME, "ThisSerialNumberAlreadyExistsInInventoryPleaseChooseADifferentSerialNumber");
						iErrorSeverity = 1;
					}
					else if (oSourceSerialNumber.EquipmentID != IDNull) //Equipment attached.
					{
						// The equipment number fills both placeholders of the message.
						strError = Resources.Strings.MessageStringGet(ME_NAME, "ThisSerialNumberIsNotInStockButIsCurrentlyLinkedToEquipmentOserialnumberEquipmentnumberPleaseChooseADifferentSerialNumberOrChangeTheSerialNumberOnEquipmentOserialnumberEquipmentnumber", oSourceSerialNumber.EquipmentNumber, oSourceSerialNumber.EquipmentNumber);
						iErrorSeverity = 1;
					}
				}
				else
				{
					// This check runs only when no serial record exists and this serial has
					// equipment. It looks for other equipment of the same item with the new
					// serial, and the EquipmentID filter leaves out this serial's own equipment.
					if (EquipmentID != IDNull)
					{
						if (Connection.GetResults("SELECT EquipmentNumber FROM SCEquipments WHERE ItemID = " + _lItemID.ToString() + " AND SerialNumber = " + Basic.SQLQuotedString(strNewSerialNumber) + " AND EquipmentID <> " + EquipmentID.ToString(), out oRS))
						{
							while (oRS.HasMoreRecords())
							{
								iRecordCount = iRecordCount + 1;
								// Each match adds a tab-indented line, e.g. "\t - EQ1\r\n\t -
								// EQ2\r\n". The list then becomes the message argument and
								// strError is replaced by the message.
								strError = strError + "\t - " + oRS.FieldValueString("EquipmentNumber") + "\r\n";
								oRS.MoveNext();
							}

							if (iRecordCount > 0)
							{
								strError = Resources.Strings.MessageStringGet(ME_NAME, "ThisSerialNumberIsTheSameSerialNumberLinkedToTheFollowingEquipmentSStrerrorIfYouWantToMakeThisSerialNumberChangeYouMustFirstChangeTheSerialNumberOnTheEquipmentSListedAbove", new object[1] { strError });
								iErrorSeverity = 1;
							}
						}
						Connection.CloseResults(oRS);
					}
				}
				oSourceSerialNumber = null;
			}
			// Success means strError is empty, so callers must pass it in empty. iErrorSeverity is
			// touched only when an error is set.
			return (strError.Length == 0);
		}
	}//end of class
}//end of namespace
