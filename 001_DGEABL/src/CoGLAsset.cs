/*
 * Holds one fixed-asset row of the GLAssets table in private fields and writes it back together
 * with the records tied to it. Load fills the fields from the row, or resets them when no row
 * matches, and the properties expose them; the asset code, item and depreciation cycle are loaded
 * only when first asked for. Load also keeps copies of the warehouse, bin, serial number and
 * equipment IDs, and Save compares against these copies to decide which inventory, serial-number
 * and equipment updates to run. Save writes the row inside a transaction, then posts any prior and
 * current journals the caller attached, so journals and GLJournalPeriod must be set before Save.
 */
using System;
using System.Linq;
using System.Text;
using System.Runtime.InteropServices;
using DG.DB;
using DG.Utils.Obsolete;

namespace DG.EA.BL
{
	[ProgId("CoGLAsset_NET.CoGLAsset")]
	public class CoGLAsset
	{
		/// <summary>
		/// Passed to the message lookup in MoveInventory to pick the text of the exception raised
		/// when no inventory adjustment account is configured.
		/// </summary>
		const string ME_NAME = "CoGLAsset";

		// Member variables ...
		int _lngAssetID = DG.DB.Utils.Basic.IDNull;
		/// <summary>
		/// Save passes the asset number to IsNextRegCounterKey; when that check accepts it, Save
		/// replaces it with a fresh counter value before writing.
		/// </summary>
		string _strAssetNumber = "(Next)";
		string _strDescription = string.Empty;
		int _lngAssetCodeID = DG.DB.Utils.Basic.IDNull;
		int _lngAssetDeprCodeID = DG.DB.Utils.Basic.IDNull;
		int _lngBranchID = DG.DB.Utils.Basic.IDNull;
		int _lngDivisionID = DG.DB.Utils.Basic.IDNull;
		int _lngBalanceSheetGroupID = DG.DB.Utils.Basic.IDNull;
		DateTime _dtAcquiredDate = DG.DB.Utils.Basic.DateNull;
		DateTime _dtActivatedDate = DG.DB.Utils.Basic.DateNull;
		DateTime _vDisposalDate = DG.DB.Utils.Basic.DateNull;
		int _lngDeprCycleID = DG.DB.Utils.Basic.IDNull;
		DateTime _dtLastDeprDate = DG.DB.Utils.Basic.DateNull;
		DateTime _dtNextDeprDate = DG.DB.Utils.Basic.DateNull;
		DateTime _vDeprThruDate = DG.DB.Utils.Basic.DateNull;
		int _lngEquipmentID = DG.DB.Utils.Basic.IDNull;
		/// <summary>
		/// Copies taken by Load; Save compares the current IDs with them to decide whether to
		/// unlink old records and link new ones.
		/// </summary>
		int _lngEquipmentIDOrig = DG.DB.Utils.Basic.IDNull;
		int _lngItemID = DG.DB.Utils.Basic.IDNull;
		string _strSerialNumber = string.Empty;
		/// <summary>
		/// These use the program's own currency type; Load converts cost and book depreciation
		/// through double and decimal to measure their scale.
		/// </summary>
		currency _curCostOrBasis = 0;
		currency _curAccumDeprBook = 0;
		currency _curAccumDeprTax = 0;
		currency _curSalvageValue = 0;
		currency _curMarketValue = 0;
		int _lngRecoveryPeriodBook;
		int _lngRecoveryPeriodTax;
		string _strLocation = string.Empty;
		string _strRemarks = string.Empty;
		bool _blnActive = true;
		int _lWarehouseID = DG.DB.Utils.Basic.IDNull;
		int _lBinID = DG.DB.Utils.Basic.IDNull;
		int _lSerialNumberID = DG.DB.Utils.Basic.IDNull;
		int _lSerialNumberIDOrig = DG.DB.Utils.Basic.IDNull;
		int _lWarehouseIDOrig = DG.DB.Utils.Basic.IDNull;
		int _lBinIDOrig = DG.DB.Utils.Basic.IDNull;
		/// <summary>
		/// A new asset starts with a quantity of one; MoveInventory moves this quantity in or out
		/// of stock.
		/// </summary>
		double _dblQuantity = 1;
		int _lNoteID = DG.DB.Utils.Basic.IDNull;
		/// <summary>
		/// Save writes NoteFlag only when inserting, so a change to it on an existing asset is not
		/// stored.
		/// </summary>
		int _lNoteFlag = 0;
		CoSCBillingCycle _oDeprCycle = null;
		/// <summary>
		/// Cached lazily by AssetCode_obj and dropped by the AssetCodeID setter when the ID
		/// changes.
		/// </summary>
		CoGLAssetCode _objAssetCode;
		CoICItem _objItem = null;
		/// <summary>
		/// Optional journals set by the caller and posted by SaveGLAssetJournals during Save; a
		/// null journal is skipped.
		/// </summary>
		CoGLAssetJournal _oPriorJournal;
		CoGLAssetJournal _oCurrentJournal;
		CoGLPeriod _oGLJournalPeriod;
        bool _usesExtendedPrecision = false;

		/// <summary>
		/// Reads the asset with the given ID. The ID is an int, so the concatenated SQL holds only
		/// digits. When no row comes back, every field returns to its new-asset default, except
		/// that the asset number becomes empty instead of "(Next)".
		/// </summary>
		public void Load(int lID)
		{
			DG.DB.Results rst = null;

			// Columns read with the NZ variants may be null in the table; the other reads expect a
			// value.
			if (DG.DB.Connection.GetResults("SELECT * FROM GLAssets WHERE AssetID = " + lID.ToString(), out rst))
			{
				_lngAssetID = rst.FieldValueInt("AssetID");
				_strAssetNumber = DG.Utils.Obsolete.Conversion.ConvertNull.Zns(rst.FieldValueString("AssetNumber"));
				_strDescription = DG.Utils.Obsolete.Conversion.ConvertNull.Zns(rst.FieldValueString("Description"));
				_lngAssetCodeID = rst.FieldValueInt("AssetCodeID");
				_lngAssetDeprCodeID = rst.FieldValueInt("AssetDeprCodeID");
				_lngBranchID = rst.FieldValueInt("BranchID");
				_lngDivisionID = rst.FieldValueInt("DivisionID");
				_dtAcquiredDate = rst.FieldValueDateTime("AcquiredDate");
				_dtActivatedDate = rst.FieldValueDateTime("ActivatedDate");
				_vDisposalDate = rst.NZFieldValueDateTime("DisposalDate");
				_lngDeprCycleID = rst.FieldValueInt("DeprCycleID");
				_dtLastDeprDate = rst.FieldValueDateTime("LastDeprDate");
				_dtNextDeprDate = rst.FieldValueDateTime("NextDeprDate");
				_vDeprThruDate = rst.NZFieldValueDateTime("DeprThruDate");
				_lngEquipmentID = rst.NZFieldValueInt("EquipmentID");
				// Equipment, warehouse, bin and serial number originals are captured right after
				// loading, so Save treats only later edits as changes.
				_lngEquipmentIDOrig = _lngEquipmentID;
				_lngItemID = rst.NZFieldValueInt("ItemID");
				_strSerialNumber = rst.FieldValueString("SerialNumber");
				_dblQuantity = rst.FieldValueDouble("Quantity");
				_curCostOrBasis = rst.FieldValueCurrency("CostOrBasis");
				_curAccumDeprBook = rst.FieldValueCurrency("AccumDeprBook");
				_curAccumDeprTax = rst.FieldValueCurrency("AccumDeprTax");
				_curSalvageValue = rst.FieldValueCurrency("SalvageValue");
				_curMarketValue = rst.FieldValueCurrency("MarketValue");
				_lngRecoveryPeriodBook = rst.FieldValueInt("RecoveryPeriodBook");
				_lngRecoveryPeriodTax = rst.FieldValueInt("RecoveryPeriodTax");
				_strLocation = rst.FieldValueString("Location");
				_strRemarks = DG.Utils.Obsolete.Conversion.ConvertNull.Zns(rst.FieldValueString("Remarks"));
				_lWarehouseID = rst.NZFieldValueInt("WarehouseID");
				_lBinID = rst.NZFieldValueInt("BinID");
				_lWarehouseIDOrig = _lWarehouseID;
				_lBinIDOrig = _lBinID;
				_lSerialNumberID = rst.NZFieldValueInt("SerialNumberID");
				_lSerialNumberIDOrig = _lSerialNumberID;
				_blnActive = rst.FieldValueBool("Active");
				_lNoteID = rst.NZFieldValueInt("NoteID");
				_lNoteFlag = rst.FieldValueInt("NoteFlag");
				// Cached related objects are cleared so the lazy getters reload them for the newly
				// loaded IDs.
				_oDeprCycle = null;
				_objAssetCode = null;
				_objItem = null;

                // The cost goes through double into decimal, and element 3 of GetBits holds the
                // flags word, whose third byte (bits 16 to 23 on little-endian machines) is the
                // decimal scale. A cost of 12.345 has scale 3. Going through double can leave
                // extra digits where the double is not exact.
                Int32 nPrecisionCost = System.BitConverter.GetBytes(decimal.GetBits((decimal)(double)_curCostOrBasis)[3])[2];
                Int32 nPrecisionAccumDepr = System.BitConverter.GetBytes(decimal.GetBits((decimal)(double)_curAccumDeprBook)[3])[2];
                // True when either the cost or the book depreciation has more than two decimal
                // places; for example 100.50 has scale 2 and gives false, while 100.505 gives
                // true.
                _usesExtendedPrecision = nPrecisionCost > 2 || nPrecisionAccumDepr > 2;
			}
			else
			{
				// No row matched, so the object is reset to an unsaved asset; _lngAssetID becomes
				// IDNull and Save will insert.
				_lngAssetID = DG.DB.Utils.Basic.IDNull;
				_strAssetNumber = string.Empty;
				_strDescription = string.Empty;
				_lngAssetCodeID = DG.DB.Utils.Basic.IDNull;
				_lngAssetDeprCodeID = DG.DB.Utils.Basic.IDNull;
				_lngBranchID = DG.DB.Utils.Basic.IDNull;
				_lngDivisionID = DG.DB.Utils.Basic.IDNull;
				_lngBalanceSheetGroupID = DG.DB.Utils.Basic.IDNull;
				_dtAcquiredDate = DG.DB.Utils.Basic.DateNull;
				_dtActivatedDate = DG.DB.Utils.Basic.DateNull;
				_vDisposalDate = DG.DB.Utils.Basic.DateNull;
				_lngDeprCycleID = DG.DB.Utils.Basic.IDNull;
				_dtLastDeprDate = DG.DB.Utils.Basic.DateNull;
				_dtNextDeprDate = DG.DB.Utils.Basic.DateNull;
				_vDeprThruDate = DG.DB.Utils.Basic.DateNull;
				_lngEquipmentID = DG.DB.Utils.Basic.IDNull;
				_lngEquipmentIDOrig = DG.DB.Utils.Basic.IDNull;
				_lngItemID = DG.DB.Utils.Basic.IDNull;
				_strSerialNumber = string.Empty;
				_dblQuantity = 1;
				_curCostOrBasis = 0;
				_curAccumDeprBook = 0;
				_curAccumDeprTax = 0;
				_curSalvageValue = 0;
				_curMarketValue = 0;
				_lngRecoveryPeriodBook = 0;
				_lngRecoveryPeriodTax = 0;
				_strLocation = string.Empty;
				_strRemarks = string.Empty;
				_lWarehouseID = DG.DB.Utils.Basic.IDNull;
				_lBinID = DG.DB.Utils.Basic.IDNull;
				_lWarehouseIDOrig = DG.DB.Utils.Basic.IDNull;
				_lBinIDOrig = DG.DB.Utils.Basic.IDNull;
				_lSerialNumberID = DG.DB.Utils.Basic.IDNull;
				_lSerialNumberIDOrig = DG.DB.Utils.Basic.IDNull;
				_blnActive = true;
				_lNoteID = DG.DB.Utils.Basic.IDNull;
				_lNoteFlag = 0;
				_oDeprCycle = null;
				_objAssetCode = null;
				_objItem = null;
                _usesExtendedPrecision = false;
			}
			// Runs after either branch, so the result set is closed whether or not a row was
			// found.
			DG.DB.Connection.CloseResults(rst);
		}

		public int ID
		{
			get
			{
				return _lngAssetID;
			}
		}

        public bool UsesExtendedPrecision
        {
            get { return _usesExtendedPrecision; }
        }

		public int AssetID
		{
			get
			{
				return _lngAssetID;
			}
		}

		public string AssetNumber
		{
			get
			{
				return _strAssetNumber;
			}
			set
			{
				_strAssetNumber = value;
			}
		}

		public String Description
		{
			get
			{
				return _strDescription;
			}
			set
			{
				_strDescription = value;
			}
		}

		public string Remarks
		{
			get
			{
				return _strRemarks;
			}
			set
			{
				_strRemarks = value;
			}
		}

		public int AssetCodeID
		{
			get
			{
				return _lngAssetCodeID;
			}
			set
			{
				// The cached asset code is discarded only when the ID really changes, so setting
				// the same ID keeps the loaded object.
				if (_lngAssetCodeID != value)
				{
					_objAssetCode = null;
					_lngAssetCodeID = value;
				}

			}
		}

		public int AssetDeprCodeID
		{
			get
			{
				return _lngAssetDeprCodeID;
			}
			set
			{
				_lngAssetDeprCodeID = value;
			}
		}

		public int BranchID
		{
			get
			{
				return _lngBranchID;
			}
			set
			{
				_lngBranchID = value;
			}
		}

		public int DivisionID
		{
			get
			{
				return _lngDivisionID;
			}
			set
			{
				_lngDivisionID = value;
			}
		}

		public int BalanceSheetGroupID
		{
			get
			{
				return _lngBalanceSheetGroupID;
			}
			set
			{
				_lngBalanceSheetGroupID = value;
			}
		}

		public double Quantity
		{
			get
			{
				return _dblQuantity;
			}
			set
			{
				_dblQuantity = value;
			}
		}

		public DateTime AcquiredDate
		{
			get
			{
				return _dtAcquiredDate;
			}
			set
			{
				_dtAcquiredDate = value;
			}
		}

		public DateTime ActivatedDate
		{
			get
			{
				return _dtActivatedDate;
			}
			set
			{
				_dtActivatedDate = value;
			}
		}

		public DateTime DisposalDate
		{
			get
			{
				return _vDisposalDate;
			}
			set
			{
				_vDisposalDate = value;
			}
		}

		public int DeprCycleID
		{
			get
			{
				return _lngDeprCycleID;
			}
			set
			{
				_lngDeprCycleID = value;
			}
		}

		public DateTime LastDeprDate
		{
			get
			{
				return _dtLastDeprDate;
			}
			set
			{
				_dtLastDeprDate = value;
			}
		}

		public DateTime NextDeprDate
		{
			get
			{
				return _dtNextDeprDate;
			}
			set
			{
				_dtNextDeprDate = value;
			}
		}

		public DateTime DeprThruDate
		{
			get
			{
				return _vDeprThruDate;
			}
			set
			{
				_vDeprThruDate = value;
			}
		}

		public int EquipmentID
		{
			get
			{
				return _lngEquipmentID;
			}
			set
			{
				_lngEquipmentID = value;
			}
		}

		public int ItemID
		{
			get
			{
				return _lngItemID;
			}
			set
			{
				// As with AssetCodeID, a changed item ID drops the cached item so Item_obj reloads
				// it on next use.
				if (_lngItemID != value)
				{
					_objItem = null;
					_lngItemID = value;
				}

			}
		}

		public string SerialNumber
		{
			get
			{
				return _strSerialNumber;
			}
			set
			{
				_strSerialNumber = value;
			}
		}

		public currency CostOrBasis
		{
			get
			{
				return _curCostOrBasis;
			}
			set
			{
				_curCostOrBasis = value;
			}
		}

		public currency AccumDeprBook
		{
			get
			{
				return _curAccumDeprBook;
			}
			set
			{
				_curAccumDeprBook = value;
			}
		}

		public currency AccumDeprTax
		{
			get
			{
				return _curAccumDeprTax;
			}
			set
			{
				_curAccumDeprTax = value;
			}
		}

		public currency SalvageValue
		{
			get
			{
				return _curSalvageValue;
			}
			set
			{
				_curSalvageValue = value;
			}
		}

		public currency MarketValue
		{
			get
			{
				return _curMarketValue;
			}
			set
			{
				_curMarketValue = value;
			}
		}

		public int RecoveryPeriodBook
		{
			get
			{
				return _lngRecoveryPeriodBook;
			}
			set
			{
				_lngRecoveryPeriodBook = value;
			}
		}

		public int RecoveryPeriodTax
		{
			get
			{
				return _lngRecoveryPeriodTax;
			}
			set
			{
				_lngRecoveryPeriodTax = value;
			}
		}

		public string Location
		{
			get
			{
				return _strLocation;
			}
			set
			{
				_strLocation = value;
			}
		}

		public bool Active
		{
			get
			{
				return _blnActive;
			}
			set
			{
				_blnActive = value;
			}
		}

		/// <summary>
		/// Read-only: it reports the warehouse ID that Load captured, not the current WarehouseID.
		/// </summary>
		public int OrigWarehouseID
		{
			get
			{
				return _lWarehouseIDOrig;
			}
		}

		public int NoteID
		{
			get
			{
				return _lNoteID;
			}
			set
			{
				_lNoteID = value;
			}
		}

		public int NoteFlag
		{
			get
			{
				return _lNoteFlag;
			}
			set
			{
				_lNoteFlag = value;
			}
		}

		public int WarehouseID
		{
			get
			{
				return _lWarehouseID;
			}
			set
			{
				_lWarehouseID = value;
			}
		}

		public int BinID
		{
			get
			{
				return _lBinID;
			}
			set
			{
				_lBinID = value;
			}
		}

		public int SerialNumberID
		{
			get
			{
				return _lSerialNumberID;
			}
			set
			{
				_lSerialNumberID = value;
			}
		}

		public CoGLAssetJournal PriorJournal
		{
			get
			{
				return _oPriorJournal;
			}
			set
			{
				_oPriorJournal = value;
			}
		}

		public CoGLAssetJournal CurrentJournal
		{
			get
			{
				return _oCurrentJournal;
			}
			set
			{
				_oCurrentJournal = value;
			}
		}

		public CoGLPeriod GLJournalPeriod
		{
			get
			{
				return _oGLJournalPeriod;
			}
			set
			{
				_oGLJournalPeriod = value;
			}
		}

		/// <summary>
		/// Returns null when DeprCycleID is IDNull. Otherwise it reuses the cached cycle if its ID
		/// still matches and loads a new one if not. A null ID leaves the old cached object in the
		/// field but does not return it.
		/// </summary>
		public CoSCBillingCycle DeprCycle
		{
			get
			{
				CoSCBillingCycle coSCBillingCycle = null;

				if (_lngDeprCycleID != DG.DB.Utils.Basic.IDNull)
				{
					if (_oDeprCycle == null || _oDeprCycle.ID != _lngDeprCycleID)
					{
						_oDeprCycle = new CoSCBillingCycle();
						_oDeprCycle.Load(_lngDeprCycleID);
					}
					coSCBillingCycle = _oDeprCycle;
				}
				else
				{
					if (_oDeprCycle != null)
					{
						coSCBillingCycle = null;
					}
				}
				return coSCBillingCycle;
			}
		}

		// *************************************************
		//   objAssetCode
		//   {Member of CoGLAsset}
		//
		//   Public Get routine for the CoGLAssetCode
		//   object.
		// *************************************************
		public CoGLAssetCode AssetCode_obj
		{
			// Loads the asset code once and keeps it until the AssetCodeID setter clears it.
			// Returns null while AssetCodeID is IDNull; SaveGLAssetJournals reads AssetGLID from
			// it, so an asset with journals needs an asset code.
			get
			{
				//  Create the CoGLAssetCode object only if it
				//  has not already been created.   
				if (_objAssetCode == null)
				{
					//  Make sure the _lngAssetCodeID contains a valid ID
					if (_lngAssetCodeID != DG.DB.Utils.Basic.IDNull)
					{
						_objAssetCode = new CoGLAssetCode();
						_objAssetCode.Load(_lngAssetCodeID);
					}
				}
				return _objAssetCode;
			}
		}


		public CoICItem Item_obj
		{
			get
			{
				// Returns null while ItemID is IDNull; MoveInventory reads Serialized and
				// InventoryCode from the item, so moving inventory needs an item.
				if (_objItem == null)
				{
					if (_lngItemID != DG.DB.Utils.Basic.IDNull)
					{
						CoIC coIC = new CoIC();
						_objItem = new CoICItem();
						if (_lngItemID != DG.DB.Utils.Basic.IDNull)
						{
							// The item comes from the Items collection of a new CoIC by ID,
							// replacing the empty CoICItem created just before.
							_objItem = coIC.Items[_lngItemID];
						}
						coIC = null;
					}
				}

				return _objItem;
			}
		}

		/// <summary>
		/// Inserts when _lngAssetID is IDNull, otherwise updates, checking the matching right
		/// first. After the row is written it runs the dependent steps in order: inventory move,
		/// serial-number relink, equipment relink, journals. The Orig fields are not refreshed
		/// afterwards, so saving the same object again repeats the change-driven steps.
		/// </summary>
		public void Save()
		{
			bool blnTransStarted = false;
			int iAssetID = DG.DB.Utils.Basic.IDNull;
			string strSQLselect = string.Empty;
			SQLStatement objSQLStatement = new SQLStatement();
			DG.DB.Results rst = null;
			bool fNext = false;

			try
			{
				if (_lngAssetID == DG.DB.Utils.Basic.IDNull)
				{
					DG.DB.Utils.Core.CheckRights("GLAssets", DG.DB.Utils.Core.CO_RIGHTS_ENUM.CO_RIGHTS_INSERT);
				}
				else
				{
					DG.DB.Utils.Core.CheckRights("GLAssets", DG.DB.Utils.Core.CO_RIGHTS_ENUM.CO_RIGHTS_EDIT);
					iAssetID = _lngAssetID;
				}

				// Assign the next asset number if we have the string constant
				if (DG.Utils.Consts.IsNextRegCounterKey(_strAssetNumber))
				{
					fNext = true;
					// Keeps drawing counter values until the SELECT finds no asset with that
					// number, so an existing number is never reused. This loop runs before the
					// transaction starts.
					while (fNext == true)
					{
						_strAssetNumber = DG.DB.Utils.Core.GetRegCounterEZ(DG.DB.Utils.Core.REG_SUBKEY_ENUM.CO_REG_COUNTERS, "GLAssetNumber");
						strSQLselect = "SELECT 1 FROM GLAssets WHERE AssetNumber = " + DG.DB.Utils.Basic.SQLQuotedString(_strAssetNumber);
						if (DG.DB.Connection.GetResults(strSQLselect, out rst) == false)
							fNext = false;
						DG.DB.Connection.CloseResults(rst);
					}
				}

				DG.DB.Connection.BeginTrans("GLAssets", ref blnTransStarted);

				objSQLStatement.Reset("GLAssets");

				objSQLStatement.addString("AssetNumber", _strAssetNumber);
				objSQLStatement.addString("Description", _strDescription);
				objSQLStatement.addInt("AssetCodeID", _lngAssetCodeID);
				objSQLStatement.addInt("AssetDeprCodeID", _lngAssetDeprCodeID);
				objSQLStatement.addInt("BranchID", _lngBranchID);
				objSQLStatement.addInt("DivisionID", _lngDivisionID);
				// The balance sheet group is looked up from branch and division on every save and
				// written to the row; the _lngBalanceSheetGroupID field is not updated from it.
				objSQLStatement.addInt("BalanceSheetGroupID",
					DG.EA.BL.CoConnection.Instance.GL.BalanceSheetGroups.GetBalanceSheetGroupIDOrThrow
						(
							_lngBranchID, _lngDivisionID,
							"GLAsset"
						)
				);
				objSQLStatement.addDateTime("AcquiredDate", this._dtAcquiredDate);
				objSQLStatement.addDateTime("ActivatedDate", this._dtActivatedDate);
				objSQLStatement.addZNDateTime("DisposalDate", _vDisposalDate);
				objSQLStatement.addInt("DeprCycleID", _lngDeprCycleID);
				objSQLStatement.addDateTime("LastDeprDate", _dtLastDeprDate);
				objSQLStatement.addDateTime("NextDeprDate", _dtNextDeprDate);
				objSQLStatement.addZNInt("EquipmentID", _lngEquipmentID);
				objSQLStatement.addZNInt("ItemID", _lngItemID);
				objSQLStatement.addString("SerialNumber", _strSerialNumber);
				objSQLStatement.addZNInt("SerialNumberID", _lSerialNumberID);
				objSQLStatement.addDouble("Quantity", _dblQuantity);
				// The column list has no CostOrBasis, AccumDeprBook or DeprThruDate, so changes to
				// those properties are not written by this statement.
				objSQLStatement.addCurrency("AccumDeprTax", _curAccumDeprTax);
				objSQLStatement.addCurrency("SalvageValue", _curSalvageValue);
				objSQLStatement.addCurrency("MarketValue", _curMarketValue);
				objSQLStatement.addInt("RecoveryPeriodBook", _lngRecoveryPeriodBook);
				objSQLStatement.addInt("RecoveryPeriodTax", _lngRecoveryPeriodTax);
				objSQLStatement.addString("Location", _strLocation);
				objSQLStatement.addString("Remarks", _strRemarks);
				// Active is derived from the disposal date: true while DisposalDate is null,
				// whatever the Active property holds.
				objSQLStatement.addBool("Active", DG.DB.Utils.Basic.IsDateNull(_vDisposalDate));
				objSQLStatement.addString("UpdatorID", DG.Environment.Common.AppUserName);
				objSQLStatement.addDateTime("LastUpdate", DG.DB.Utils.General.GetServerDate());
				objSQLStatement.addZNInt("NoteID", this.NoteID);

				if (_lngAssetID != DG.DB.Utils.Basic.IDNull)
				{
					objSQLStatement.Where.Append(" AssetID = [@AssetID]");
					objSQLStatement.Where.addInt("@AssetID", _lngAssetID);
					DG.DB.Connection.ExecuteStatement(objSQLStatement, SQLStatement.StatementType.ST_UPDATE, false);
				}
				else
				{
					objSQLStatement.addInt("NoteFlag", this.NoteFlag);
					objSQLStatement.addString("CreatorID", DG.Environment.Common.AppUserName);
					objSQLStatement.addDateTime("CreateDate", DG.DB.Utils.General.GetServerDate());
					// Passing true returns the new identity, which the later steps use to link
					// serial numbers, equipment and journals to the new asset.
					iAssetID = DG.DB.Connection.ExecuteStatement(objSQLStatement, SQLStatement.StatementType.ST_INSERT, true);
				}

				//  Remove the inventory from the equipment or stock it.
				if (_lWarehouseID != _lWarehouseIDOrig)
				{
					if (_lWarehouseID <= 0)
					{
						// MoveInventory opens its own named transaction inside this one and
						// updates the same GLAssets row with the final warehouse, bin and serial
						// number.
						this.MoveInventory("I", iAssetID);
					}
					else
					{
						this.MoveInventory("R", iAssetID);
					}
				}

				//  If the serial number has changed, update the serial number
				if (_lSerialNumberID != _lSerialNumberIDOrig)
				{
					// The old serial-number row is unlinked by writing 0 through addZNInt before
					// the new row is linked, so a serial number is tied to only this asset.
					if (_lSerialNumberIDOrig != DG.DB.Utils.Basic.IDNull)
					{
						objSQLStatement.Reset("ICSerialNumbers");
						objSQLStatement.addZNInt("AssetID", 0);
						objSQLStatement.Where.Append("LookupID  = [@SerialNumberID]");
						objSQLStatement.Where.addInt("@SerialNumberID", _lSerialNumberIDOrig);
						DG.DB.Connection.ExecuteStatement(objSQLStatement, SQLStatement.StatementType.ST_UPDATE, false);
					}
					if (_lSerialNumberID != DG.DB.Utils.Basic.IDNull)
					{
						objSQLStatement.Reset("ICSerialNumbers");
						objSQLStatement.addZNInt("AssetID", iAssetID);
						objSQLStatement.Where.Append("LookupID  = [@SerialNumberID]");
						objSQLStatement.Where.addInt("@SerialNumberID", _lSerialNumberID);
						DG.DB.Connection.ExecuteStatement(objSQLStatement, SQLStatement.StatementType.ST_UPDATE, false);
					}
				}

				//  If the equipment has changed adjust the new and old equipment
				if (_lngEquipmentID != _lngEquipmentIDOrig)
				{
					// Same unlink-then-link order as the serial numbers, applied to the
					// SCEquipments rows.
					if (_lngEquipmentIDOrig != DG.DB.Utils.Basic.IDNull)
					{
						objSQLStatement.Reset("SCEquipments");
						objSQLStatement.addZNInt("AssetID", 0);
						objSQLStatement.Where.Append("EquipmentID  = [@EquipmentID]");
						objSQLStatement.Where.addInt("@EquipmentID", _lngEquipmentIDOrig);
						DG.DB.Connection.ExecuteStatement(objSQLStatement, SQLStatement.StatementType.ST_UPDATE, false);
					}
					if (_lngEquipmentID != DG.DB.Utils.Basic.IDNull)
					{
						objSQLStatement.Reset("SCEquipments");
						objSQLStatement.addZNInt("AssetID", iAssetID);
						objSQLStatement.Where.Append("EquipmentID  = [@EquipmentID]");
						objSQLStatement.Where.addInt("@EquipmentID", _lngEquipmentID);
						DG.DB.Connection.ExecuteStatement(objSQLStatement, SQLStatement.StatementType.ST_UPDATE, false);
					}
				}

				objSQLStatement = null;

				//  GL Journal
				SaveGLAssetJournals(iAssetID);

				// The commit happens only after the journals post; any exception before this
				// leaves blnTransStarted true, so the finally block rolls back.
				DG.DB.Connection.CommitTrans("GLAssets", ref blnTransStarted);
				// The object takes the new ID only after the commit, so a failed insert leaves it
				// marked as unsaved.
				_lngAssetID = iAssetID;

			}
			finally
			{
				if (blnTransStarted == true) //  always rollback (if necessary).
				{
					DG.DB.Connection.RollbackTrans("GLAssets", blnTransStarted);
				}
			}
		}  //  end of Save()

		/// <summary>
		/// Posts the attached journals for the saved asset. The year start comes from the first
		/// four characters of the period for LastDeprDate followed by "01"; a period 123456 gives
		/// 123401. The prior journal covers ActivatedDate up to the day before that start, and the
		/// current journal covers that start up to the day before LastDeprDate. Each journal must
		/// have at least one detail, since only Details[0] is filled in.
		/// </summary>
		private void SaveGLAssetJournals(int lAssetID)
		{
			CoGL objCoGL = new CoGL();
			int lDatePeriod = 0;

			//  Get the current gl post period
			lDatePeriod = objCoGL.MakeDatePeriod(CoDBUtilities.GL_GetPeriod(CoDBUtilities.GL_PERIOD_MODULE_ENUM.GL), LastDeprDate);

			//  Figure out the beginning and end of the month
			System.DateTime dtPeriodStart = GLLibrary.GL_GetPeriodStartDate(Convert.ToInt32(lDatePeriod.ToString().Substring(0, 4) + "01"));
			// The day before the period start closes the prior journal's range, so the two
			// journals cover consecutive days without overlap.
			System.DateTime dtPeriodsEnd = dtPeriodStart.AddDays(-1);

			//  Handle the Prior Journal
			if (_oPriorJournal != null)
			{
				_oPriorJournal.Details[0].AssetID = lAssetID;

				// A journal without a transaction date gets the day before LastDeprDate.
				if (_oPriorJournal.TransDate == DG.DB.Utils.Basic.DateNull)
				{
					_oPriorJournal.TransDate = LastDeprDate.AddDays(-1);
				}

				//  Get the date period of the transaction
				int lTransDatePeriod = objCoGL.MakeDatePeriod(CoDBUtilities.GL_GetPeriod(CoDBUtilities.GL_PERIOD_MODULE_ENUM.GL), _oPriorJournal.TransDate);
				_oPriorJournal.DatePeriod = lTransDatePeriod;

				// When the caller set GLJournalPeriod it decides the posting period; otherwise the
				// period comes from the GL module's current period.
				if (GLJournalPeriod == null)
				{
					_oPriorJournal.Period = objCoGL.MakePostPeriod(CoDBUtilities.GL_GetPeriod(CoDBUtilities.GL_PERIOD_MODULE_ENUM.GL), _oPriorJournal.DatePeriod);
				}
				else
				{
					_oPriorJournal.Period = GLLibrary.GL_MakePostPeriod(GLJournalPeriod, _oPriorJournal.DatePeriod);
				}

                _oPriorJournal.Details[0].GLID = AssetCode_obj.AssetGLID;
                _oPriorJournal.Details[0].AccumDepGLID = AssetCode_obj.AccumDeprGLID;
				_oPriorJournal.Details[0].DeprFromDate = ActivatedDate;
				_oPriorJournal.Details[0].DeprToDate = dtPeriodsEnd;
				_oPriorJournal.Details[0].BranchID = BranchID;
				_oPriorJournal.Details[0].DivisionID = DivisionID;
				_oPriorJournal.Details[0].BalanceSheetGroupID = BalanceSheetGroupID;

				_oPriorJournal.Post();
			}


			//  Handle the Current Journal
			if (_oCurrentJournal != null)
			{
				_oCurrentJournal.Details[0].AssetID = lAssetID;

				if (_oCurrentJournal.TransDate == DG.DB.Utils.Basic.DateNull)
				{
					_oCurrentJournal.TransDate = LastDeprDate.AddDays(-1);
				}

				//  Get the date period of the transaction
				int lTransDatePeriod = objCoGL.MakeDatePeriod(CoDBUtilities.GL_GetPeriod(CoDBUtilities.GL_PERIOD_MODULE_ENUM.GL), _oCurrentJournal.TransDate);
				_oCurrentJournal.DatePeriod = lTransDatePeriod;

				if (GLJournalPeriod == null)
				{
					_oCurrentJournal.Period = objCoGL.MakePostPeriod(CoDBUtilities.GL_GetPeriod(CoDBUtilities.GL_PERIOD_MODULE_ENUM.GL), _oCurrentJournal.DatePeriod);
				}
				else
				{
					_oCurrentJournal.Period = GLLibrary.GL_MakePostPeriod(GLJournalPeriod, _oCurrentJournal.DatePeriod);
				}

                _oCurrentJournal.Details[0].GLID = AssetCode_obj.AssetGLID;
                _oCurrentJournal.Details[0].AccumDepGLID = AssetCode_obj.AccumDeprGLID;
				_oCurrentJournal.Details[0].DeprFromDate = dtPeriodStart;
				_oCurrentJournal.Details[0].DeprToDate = LastDeprDate.AddDays(-1);
				_oCurrentJournal.Details[0].BranchID = BranchID;
				_oCurrentJournal.Details[0].DivisionID = DivisionID;
				_oCurrentJournal.Details[0].BalanceSheetGroupID = BalanceSheetGroupID;

				_oCurrentJournal.Post();
			}
		}

		/// <summary>
		/// Checks the delete right and deletes the row by ID; it returns false in every case, so
		/// the return value does not signal success.
		/// </summary>
		public static bool Delete(int lItemID)
		{
			DG.DB.Utils.Core.CheckRights("GLAssets", DG.DB.Utils.Core.CO_RIGHTS_ENUM.CO_RIGHTS_DELETE);
			DG.DB.Connection.Execute("DELETE FROM GLAssets WHERE AssetID = " + lItemID.ToString());
			return false;
		}

		/// <summary>
		/// Builds and saves an inventory journal with one detail and one bin line for the asset's
		/// item and quantity at zero cost. "R" writes a receipt; any other value writes an issue.
		/// The adjustment GL ID comes from the registry and must be non-zero. It then writes the
		/// warehouse, bin and, for receipts, the serial-number ID back to the GLAssets row of
		/// iAssetID.
		/// </summary>
		public void MoveInventory(string strType, int iAssetID)
		{
			bool blnTransStarted = false;

			try
			{

				SQLStatement objSQLStatement = null;
				CoICJournal objICJournal = null;
				CoICJournalDetail objICJournalDetail = null;
				CoICDetailBin objICJournalDetailBin = null;

				objICJournal = new CoICJournal();
				objICJournal.JournalNumber = "(Next)";
				objICJournal.TransDate = DG.DB.Utils.General.GetServerDate();
				objICJournal.DatePeriod = GLLibrary.GL_MakeDatePeriod(CoDBUtilities.GL_GetPeriods, CoDBUtilities.GL_GetPeriod(CoDBUtilities.GL_PERIOD_MODULE_ENUM.IC), objICJournal.TransDate);
				objICJournal.Period = GLLibrary.GL_MakePostPeriod(CoDBUtilities.GL_GetPeriod(CoDBUtilities.GL_PERIOD_MODULE_ENUM.IC), objICJournal.DatePeriod);
				if (strType == "R")
				{
					objICJournal.JournalType = "R";
					objICJournal.Description = "Add a fixed asset to inventory";
				}
				else
				{
					objICJournal.JournalType = "I";
					objICJournal.Description = "Remove a fixed asset from inventory";
				}

				objICJournalDetail = objICJournal.CreateJournalDetail();
				objICJournalDetail.ItemID = ItemID;
				objICJournalDetail.Serialized = Item_obj.Serialized;
				objICJournalDetail.SerialNumber = SerialNumber;
				objICJournalDetail.Quantity = _dblQuantity;
				objICJournalDetail.Cost = 0;
				objICJournalDetail.InventoryGLID = Item_obj.InventoryCode.InventoryGLID;
				objICJournalDetail.InventoryDeptID = DG.DB.Utils.Basic.IDNull;
				objICJournalDetail.AdjGLID = Item_obj.InventoryCode.AdjGLID;
				objICJournalDetail.AdjDeptID = DG.DB.Utils.Basic.IDNull;
				objICJournalDetail.GLID = Convert.ToInt32(DG.DB.Utils.Core.GetRegValueEZ(DG.DB.Utils.Core.REG_SUBKEY_ENUM.CO_REG_OE_MODULE, "ICInventoryAdjGLID"));
				objICJournalDetail.DeptID = DG.DB.Utils.Basic.IDNull;
				if (objICJournalDetail.GLID == 0)
				{
					// A registry value of 0 means no adjustment account is configured, and the
					// move stops before any transaction is opened.
					throw new ApplicationException(DG.Resources.Strings.MessageStringGet(ME_NAME, "AValidInventoryAdjustmentAccountIsRequiredToAdjustInventory"));
				}
				objICJournalDetail.Bins.Clear();
				objICJournalDetailBin = new CoICDetailBin();
				if (!(objICJournalDetailBin == null))
				{
					objICJournalDetailBin.Quantity = objICJournalDetail.Quantity;
					// When the current warehouse or bin is zero, as on an issue, the bin line uses
					// the original location so the stock leaves the place it was in.
					objICJournalDetailBin.WarehouseID = _lWarehouseID == 0 ? _lWarehouseIDOrig : _lWarehouseID;
					objICJournalDetailBin.BinID = _lBinID == 0 ? _lBinIDOrig : _lBinID;
					objICJournalDetailBin.Populate();
					objICJournalDetail.Bins.Add(objICJournalDetailBin);
				}
				// StockTypeID is taken from the bin after Populate has run on it.
				objICJournalDetail.StockTypeID = objICJournalDetailBin.StockTypeID;
				objICJournalDetail.BranchID = BranchID;
				objICJournalDetail.AdjBranchID = objICJournalDetail.BranchID;
				objICJournal.Details.Add(objICJournalDetail);

				// Only the journal save and the GLAssets update run inside this transaction;
				// building the journal happens before it.
				DG.DB.Connection.BeginTrans("CoGLAssetMoveInventory", ref blnTransStarted);
				objICJournal.Save();

				//  Warehouse and bin may have come in as zero, populate
				//  the fields with what the journal has.

				if (strType == "R" && _lSerialNumberID == DG.DB.Utils.Basic.IDNull && Item_obj.Serialized == true)
				{
					CoICInventorySerialized objSN = DG.EA.BL.CoConnection.Instance.IC.RetrieveInventorySerialized(ItemID, SerialNumber, true);
					_lSerialNumberID = objSN.SerialNumberID;
					objSN = null;
				}

				objSQLStatement = new SQLStatement();
				objSQLStatement.Reset("GLAssets");
				// An issue clears the warehouse and bin by writing 0 through addZNInt; a receipt
				// stores the current values and, when known, the serial-number ID.
				if (objICJournal.JournalType == "I")
				{
					objSQLStatement.addZNInt("WarehouseID", 0);
					objSQLStatement.addZNInt("BinID", 0);
				}
				else
				{
					objSQLStatement.addZNInt("WarehouseID", WarehouseID);
					objSQLStatement.addZNInt("BinID", BinID);
					if (_lSerialNumberID != DG.DB.Utils.Basic.IDNull)
						objSQLStatement.addInt("SerialNumberID", _lSerialNumberID);
				}
				objSQLStatement.Where.Append("AssetID = [@AssetID]");
				objSQLStatement.Where.addInt("@AssetID", iAssetID);
				DG.DB.Connection.ExecuteStatement(objSQLStatement, SQLStatement.StatementType.ST_UPDATE, false);
				objSQLStatement = null;

				DG.DB.Connection.CommitTrans("CoGLAssetMoveInventory", ref blnTransStarted);
			}
			finally
			{
				if (blnTransStarted == true)
				{
					DG.DB.Connection.RollbackTrans("CoGLAssetMoveInventory", blnTransStarted);
				}
			}
		}

		/// <summary>
		/// Returns the sum of all ledger Amount values for this asset plus the ledger depreciation
		/// whose DeprToDate is before the given date, as one Basis value. It returns 0 when the
		/// query yields no row.
		/// </summary>
		public double get_BeginYearBalance(DateTime NextDepPeriodStartDate)
		{
			double BeginBasis;
			Results rsFindAccumDep = null;
			SQLString objStatement = new SQLString();

			objStatement.Append("SELECT ( SELECT ISNull(Sum(Amount), 0) " +
													"    FROM GLAssetLedger " +
													"    WHERE Assetid = [@AssetID] ) " +
													"    + ");
			objStatement.Append("(SELECT ISNull(Sum(AccumDepAmount), 0) " +
													"    FROM GLAssetLedger " +
													"    WHERE Assetid = [@AssetID] AND DeprToDate < [@Date]) [Basis] ");
			objStatement.addDate("@Date", NextDepPeriodStartDate);
			objStatement.addInt("@AssetID", AssetID);

			if (Connection.ExecuteSQLStringWithRs(objStatement, out rsFindAccumDep) == true)
			{
				BeginBasis = (double)rsFindAccumDep.FieldValueCurrency("Basis");
			}
			else
			{
				BeginBasis = 0;
			}
			Connection.CloseResults(rsFindAccumDep);

			rsFindAccumDep = null;
			objStatement = null;

			return BeginBasis;
		}

		/// <summary>
		/// Sums the ledger depreciation whose range lies in the year starting at dtYearStart, that
		/// is on or after the start and ending before the same date one year later, and returns it
		/// negated; a ledger total of -500 returns 500. The ref parameter is only read.
		/// </summary>
		public double DepThisYear(ref DateTime dtYearStart)
		{
			double AccumDep;
			Results rsFindAccumDep = null;
            SQLString objStatement = new SQLString();

            objStatement.Append("SELECT ISNull(Sum(AccumDepAmount), 0) [AccumDep] FROM GLAssetLedger WHERE Assetid = [@AssetID] AND DeprFromDate >= [@StartDate] AND DeprToDate < [@EndDate] ");
            objStatement.addInt("@AssetID", AssetID);
            objStatement.addDate("@StartDate", dtYearStart);
            objStatement.addDate("@EndDate", dtYearStart.AddYears(1));

			if (DG.DB.Connection.ExecuteSQLStringWithRs(objStatement, out rsFindAccumDep) == true)
			{
				AccumDep = (double)(-rsFindAccumDep.FieldValueCurrency("AccumDep"));
			}
			else
			{
				AccumDep = 0;
			}
			DG.DB.Connection.CloseResults(rsFindAccumDep);

			rsFindAccumDep = null;
			objStatement = null;

			return AccumDep;
		}


		/// <summary>
		/// Looks up an asset ID by exact asset number through a parameter; returns IDNull when no
		/// row matches and closes the result set in every case.
		/// </summary>
		public static int GetIDForNumber(string sAssetNumber)
		{
			Results rstAnswer = null;
			try
			{
				SQLString objSQL = new SQLString();

				objSQL.Append(" SELECT AssetID " +
												" FROM GLAssets " +
												" WHERE AssetNumber = [@AssetNumber]");
				objSQL.addString("@AssetNumber", sAssetNumber);
				if (DG.DB.Connection.ExecuteSQLStringWithRs(objSQL, out rstAnswer))
				{
					return rstAnswer.FieldValueID("AssetID");
				}
				else
				{
					return DG.DB.Utils.Basic.IDNull;
				}
			}
			finally
			{
				Connection.CloseResults(rstAnswer);
			}
		}

		/// <summary>
		/// Builds the list query for assets. The inner joins leave out assets without an asset
		/// code, branch, depreciation cycle or depreciation code. The NextDeprDate column is filled
		/// from LastDeprDate, and both year depreciation columns are NULL integers that this query
		/// does not compute.
		/// </summary>
		public static string GetQuery(bool bNoResults)
		{
			System.Text.StringBuilder strSelect = new System.Text.StringBuilder();

			strSelect.Append(@"
SELECT a.AssetNumber, a.Description, ac.AssetCode, d.AssetDeprCode, Item = i.Item , a.SerialNumber, e.EquipmentNumber, 
a.AcquiredDate, a.ActivatedDate, a.DisposalDate, cy.BillingCycle [DeprCycle], a.LastDeprDate [NextDeprDate], a.CostOrBasis, Cast(NULL AS INT) [PriorYearAccumDeprBook], Cast(NULL AS INT) [CurrentYearAccumDeprBook], a.AccumDeprTax, a.SalvageValue, a.MarketValue,
a.RecoveryPeriodBook, a.RecoveryPeriodTax,
Location = a.Location, a.Active, a.Quantity, w.Warehouse, b.Bin, Branch = br.BranchNumber 
 FROM GLAssets a
     INNER JOIN GLAssetCodes ac ON ac.AssetCodeID = a.AssetCodeID
     INNER JOIN GLBranches br ON br.BranchID = a.BranchID
     LEFT JOIN ICItems i ON i.ItemID = a.ItemID
     INNER JOIN SCBillingCycles cy ON cy.BillingCycleID = a.DeprCycleID
     LEFT JOIN SCEquipments e ON e.EquipmentID = a.EquipmentID
     INNER JOIN GLAssetDeprCodes d ON d.AssetDeprCodeID = a.AssetDeprCodeID
     LEFT JOIN ICWarehouses w ON w.WarehouseID = a.WarehouseID 
     LEFT JOIN ICBins b ON b.BinID = a.BinID");
			if (bNoResults)
			{
				// With bNoResults the filter matches no row unless an asset has ID -1, so callers
				// normally get the columns without data.
				strSelect.Append(" WHERE a.AssetID = -1 ");
			}

			strSelect.Append(" ORDER BY a.AssetNumber, a.Description ");
			return strSelect.ToString();
		}

	} // *** end of class


} // *** end of namespace
