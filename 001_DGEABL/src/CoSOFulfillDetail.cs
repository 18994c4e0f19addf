/*
 * Represents one line of a sales fulfillment. It carries the sales order counters, the ship and
 * bill quantities and amounts, the serial number and linked equipment, the warehouse bin
 * distributions, the source links, the GL accounts and the out costs. Store writes it as one
 * SOFulFillDetails row, followed by one SOFulFillDetailBins row per bin and a save of each loaded
 * source link. Bins, source links, equipment, warranty group and out-cost manager are created on
 * first access. Equipment number, contract number and the warehouse summary are cached lookups
 * that refresh only when their key changes or on an explicit recompute. BeginState, RollbackState
 * and CommitState wrap edits around a cloned snapshot. GetKittingSubComponents and CoreChargeItem
 * build the extra lines for kit components and core charges.
 */
using System;

using DG.DB;
using DG.Utils;
using DG.Exceptions;
using DG.Resources;
using DG.DB.Utils;
using System.Text;

namespace DG.EA.BL 
{		
	/// <summary>
	/// The ProgId gives COM callers a fixed name for creating this class.
	/// </summary>
	[System.Runtime.InteropServices.ProgId("CoSOFulfillDetail_NET.CoSOFulfillDetail")]
	public class CoSOFulfillDetail : CoSalesItemDetail, IEHTrackingTransDetail, DG.Utils.ICoTreeCollectable, ICoCollectable, IClonableObject
	{
		private string _strBookmark = string.Empty;
		/// <summary>
		/// Stays IDNull until the line belongs to a saved fulfillment. SourceDetailLinks checks it
		/// to choose between loading links from the database and starting an empty collection.
		/// </summary>
		private int _lngFulfillID = Basic.IDNull;
		/// <summary>
		/// Set only by SetBillAmount. Store writes it together with BillQuantity, and only when an
		/// invoice ID is passed and the bill quantity is non-zero.
		/// </summary>
		private currency _curBillAmount = 0;
		/// <summary>
		/// Set only by SetShipAmount. Store writes it only when ShipmentID is set and the ship
		/// quantity is non-zero; otherwise it writes zero.
		/// </summary>
		private currency _curShipAmount = 0;
		/// <summary>
		/// get_Equipment compares this with the current serial number. When the two match in
		/// invoice edit mode, the equipment lookup uses entry type 0 and skips loading warranties.
		/// </summary>
		private string _strOrigSerialNumber = string.Empty;
		private int _lngEmployeeID = Basic.IDNull;
		private string _strFulFillDescription = string.Empty;
		private string _sItem = string.Empty;
		//for default bins
		private int _lDefaultWarehouseID = Basic.IDNull;
		private int _lDefaultBinID = Basic.IDNull;

		public string SubcmptSerial {get;set;} = string.Empty;
		private const string ME_NAME = "CoSOFulfillDetail";
		private string _strGroupNumber = string.Empty;
        private int _nGroupTypeID = Basic.IDNull;

		/// <summary>
		/// When true, the TempQuantity setter stores the negated value, so a grid can show positive
		/// numbers for a reversed line.
		/// </summary>
		private bool _bIsQuantityReversedForGUI;

		//Flag whether or not to clear the equipment
		private bool _blnSerialized;
		/// <summary>
		/// ClearEquipment calls Clear on the equipment only while this is true. BeginState sets it
		/// false on the snapshot, which shares the same equipment object, so finalizing the
		/// snapshot drops its reference without clearing the live equipment.
		/// </summary>
		private bool _bClearEquipmentOnTerminate = true;
		private int _lngSourceFulfillID = Basic.IDNull;
		private int _lngSourceDetailID = Basic.IDNull;

        public int ParentEquipmentID {get;set;} = Basic.IDNull;
        public string InvoiceNumber {get;set;} = string.Empty;
        public string FulfillNumber {get;set;} = string.Empty;
        public string BarCode {get;set;} = string.Empty;

		/// <summary>
		/// The SO and SOOrder counters below are plain holders. CopyFrom carries over the
		/// SOFulfilled and SOOrder values but not SOBackOrdered, SOCanceled, SOShipped or
		/// SOQuantity.
		/// </summary>
		private double _dblSOBackOrdered;
		private double _dblSOCanceled;
		private double _dblSOShipped;
		private double _dblSOFulfilled;
		private double _dblSOOrderPreBilled;
		private double _dblSOOrderBilled;
		private double _dblSOOrderCanceled;
		private double _dblSOOrderShipped;
		private double _dblSOOrderFulfilled;
		private double _dblSOOrderQuantity;
		private double _dblSOQuantity;
		private double _dblItemStardardQty;
		private int _iDetailIndex = Basic.IDNull;
		private bool _bIsReturn;
		private bool _bFulfillNow;
		private bool _bSerialNumberWasAllocated;
		private bool _bSerialNumberWasShipped;
		private bool _bSerialNumberIsRTVShipped;
		private bool _bSerialNumberIsRTVAllocated;
		/// <summary>
		/// Created empty by LoadBins, CreateBins or SetDefaultBin. Store writes one bin row per
		/// entry, and only when this is non-null.
		/// </summary>
		private CoSOFulfillDetailBins _objBins;		
		private CoSOFulFillDetailSourceLinks _objSourceDetailLinks;
		/// <summary>
		/// Set from the first bin by UpdateDateMembersFromBins, and reset to IDNull at the start of
		/// every such call, including for non-stocked lines.
		/// </summary>
		private int _lFirstWarehouseID = Basic.IDNull;
		private string _strWarehousesAndBinsForGUI = string.Empty;
		private bool _bInInvoiceEditMode;
		private bool _bIsDirty;
		/// <summary>
		/// Once true, WarehousesAndBinsForGUI and get_DefaultDetailWarehouseID stop recomputing.
		/// Bin changes made afterwards show up only after an explicit UpdateDateMembersFromBins
		/// call.
		/// </summary>
		private bool _bDateMembersFromBinsInited;

        public string OrigDescription {get;set;} = string.Empty;
        public currency OrigOutCostExtended {get;set;} = 0;
        public string Remarks{get;set;} = string.Empty;
        public string OrigRemarks{get;set;} = string.Empty;
        public string Notes{get;set;} = string.Empty;
        public string OrigNotes{get;set;} = string.Empty;
        public string LocationNotes{get;set;} = "";

        public int ComponentIdentifier {get;set;} = Basic.IDNull;

		/// <summary>
		/// Cache for CoreChargeItem. It stays null when the core item was rejected, so the next
		/// call tries again.
		/// </summary>
		private CoSOFulfillDetail _oCoreChargeItem;
        /// <summary>
        /// CoreChargeItem reads NextLineNumberInt from this collection, so
        /// SetParentCollectionObject must be called before a core charge line can be built.
        /// </summary>
        private CoSOFulfillDetails _objParentCollection;
        private double _dblQuantityReversed;
        /// <summary>
        /// Passed by reference into the linked-equipment lookup. It is set true when get_Equipment
        /// is called for posting, and reset by ClearEquipment.
        /// </summary>
        private bool _bFirstEquipCalled;
		private bool _bBillNow;
 		/// <summary>
 		/// Store writes ShipmentID, the ship quantities and ShipAmount only when this is set and
 		/// the ship quantity is non-zero.
 		/// </summary>
 		internal int ShipmentID = Basic.IDNull;
		private CoICTransactionWarrantyGroup _oWarrantyGroup;
		private CoSOFulfillShipTo _oShipTo;

        public int ItemInventoryCodeID {get;set;} = Basic.IDNull;

        public int ItemSalesCodeID {get;set;} = Basic.IDNull;

        public int ShipToDetailID {get;set;} = Basic.IDNull;

        public int ContractDetailID {get;set;} = Basic.IDNull;

        public int ContractDetailLinkFlag {get;set;}

        public string SOLineNumber {get;set;} = "";

		private string _EquipmentNumber_strEquipmentNumber = "";
		private int _EquipmentNumber_lEquipmentID = Basic.IDNull;
		private string _ContractNumber_strContractNumber = string.Empty;
		private int _ContractNumber_lContractID = Basic.IDNull;

        /// <summary>
        /// StockTypeID starts at 1, the same value Store writes for non-stocked lines.
        /// </summary>
        public CoSOFulfillDetail()
		{
			StockTypeID = 1;
		}
		/// <summary>
		/// The finalizer runs on the garbage collector's schedule, so any Clear of shared equipment
		/// happens at an unpredictable later point unless ClearEquipmentOnTerminate was turned off.
		/// </summary>
		~CoSOFulfillDetail()
		{ 
			ClearEquipment();			
		}
		/// <summary>
		/// The getter returns the stored value as is, while the setter negates the value while the
		/// reversed-for-GUI flag is set. For example, with the flag on, assigning 5 stores -5 and
		/// reading back gives -5. CopyFrom assigns through this setter, so the target's flag
		/// applies to the copied value.
		/// </summary>
		public override double TempQuantity
		{
			get
			{
				return _dblTempQuantity;
			}
			set
			{
				_dblTempQuantity = _bIsQuantityReversedForGUI ? -value : value;
			}
		}
		public double Ordered { get; set; }

        public bool _bFulfillDetailHasBeenCheckedForDups {get;set;}

        public bool ConsolidatedDetail {get;set;}

        public currency OutCost {get;set;} = 0;

        public currency OutCostExtended {get;set;} = 0;

        public currency CalculatedOutCost {get;set;} = 0;

        public bool OverrideOutCost {get;set;}

        public bool UseBaseOutCost {get;set;}

		/// <summary>
		/// Created on first read. WarrantiesLoadInfo checks the backing field directly, so it does
		/// nothing until this getter or the setter has produced a group.
		/// </summary>
		public CoICTransactionWarrantyGroup WarrantyGroup
		{
			get
			{
				if (_oWarrantyGroup == null)
					_oWarrantyGroup = new CoICTransactionWarrantyGroup();
				return _oWarrantyGroup;
			}
			set
			{
				_oWarrantyGroup = value;
			}
		}
		public CoSOFulfillDetail _oClone { get; set; }
		public CoSOFulfillDetails KitDetails { get; set; }
		public CoSOFulfillDetails UnSplitDetails { get; set; }
		/// <summary>
		/// Keeps the ship-to's FulfillDetails in step with this line: it leaves the old ship-to's
		/// collection and joins the new one. The early return on the same reference prevents a
		/// second add.
		/// </summary>
		public CoSOFulfillShipTo ShipTo
		{
			get
			{
				return _oShipTo;
			}
			set
			{
				if (_oShipTo == value)
					return;
				if (_oShipTo != null)
					_oShipTo.FulfillDetails.Remove(this);
				_oShipTo = value;
				_oShipTo.FulfillDetails.AddWithCheck(this);
			}
		}
        public CoICOutCostManager _objOutCostManager { get; set; }
        public string Item
		{
			get
			{
				return _sItem;
			}
			set
			{
				_sItem = value;
			}
		}
		//-------------------------------------
		public void CreateBins()
		{
			_objBins = new CoSOFulfillDetailBins();
		}

		/// <summary>
		/// Fulfill ID of the fulfillment that this item was sourced from, usually via shipping or receipts.
		/// </summary>
		public int SourceFulfillID 
		{
			get 
			{
				return _lngSourceFulfillID;
			}
			set 
			{
				_lngSourceFulfillID = value;
			}
		}
		/// <summary>
		/// Detail ID of the fulfillment that this item was sourced from, usually via shipping or receipts.
		/// </summary>
		public int SourceDetailID 
		{
			get 
			{
				return _lngSourceDetailID;
			}
			set 
			{
				_lngSourceDetailID = value;
			}
		}

		public double QuantityReversed 
		{
			get 
			{
				return _dblQuantityReversed;
			}
			set 
			{
				_dblQuantityReversed = value;
			}
		}

		public int DetailIndex 
		{
			get 
			{
				return _iDetailIndex;
			}
			set 
			{
				_iDetailIndex = value;
			}
		}

		public double SOCanceled
		{
			get
			{
				return _dblSOCanceled;
			}
			set
			{
				_dblSOCanceled = value;
			}
		}

		public double SOBackOrdered
		{
			get
			{
				return _dblSOBackOrdered;
			}
			set
			{
				_dblSOBackOrdered = value;
			}
		}

		public double SOShipped
		{
			get
			{
				return _dblSOShipped;
			}
			set
			{
				_dblSOShipped = value;
			}
		}

		public double SOFulfilled
		{
			get
			{
				return _dblSOFulfilled;
			}
			set
			{
				_dblSOFulfilled = value;
			}
		}

		public double SOQuantity
		{
			get
			{
				return _dblSOQuantity;
			}
			set
			{
				_dblSOQuantity = value;
			}
		}

		public bool BillNow
		{
			get
			{
				return _bBillNow;
			}
			set
			{
				_bBillNow = value;
			}
		}

		public bool Serialized 
		{
			get 
			{
				return _blnSerialized;
			}
			set 
			{
				_blnSerialized = value;
			}
		}

		public string OrigSerialNumber
		{
			get
			{
				return _strOrigSerialNumber;
			}
			set
			{
				_strOrigSerialNumber = value;
			}
		}		

		/// <summary>
		/// Reports the allocated flag, so once a serial has been allocated it counts as locked.
		/// </summary>
		public bool SerialNumberLocked 
		{
			get 
			{
				return _bSerialNumberWasAllocated;
			}
		}

		public bool SerialNumberWasAllocated 
		{
			get 
			{
				return _bSerialNumberWasAllocated;
			}
			set 
			{
				_bSerialNumberWasAllocated = value;
			}
		}

		public bool SerialNumberWasShipped 
		{
			get 
			{
				return _bSerialNumberWasShipped;
			}
			set 
			{
				_bSerialNumberWasShipped = value;
			}
		}

		public bool SerialNumberIsRTVShipped 
		{
			get
			{
				return _bSerialNumberIsRTVShipped;
			}
			set
			{
				_bSerialNumberIsRTVShipped = value;
			}
		}
		public bool SerialNumberIsRTVAllocated 
		{
			get
			{
				return _bSerialNumberIsRTVAllocated;
			}
			set
			{
				_bSerialNumberIsRTVAllocated = value;
			}
		} 
		/// <summary>
		/// The branches are checked in order, so any non-negative TempQuantity gives 2 whatever the
		/// serial flags say. For example, TempQuantity -1 with the serial shipped and IsReturn
		/// false gives 6, while the same line with IsReturn true and IsRMAReturn false falls
		/// through to 4. get_Equipment passes this value to the linked-equipment lookup.
		/// </summary>
		public int Serialized_EntryTypeID
		{
			get
			{
				if (TempQuantity >= 0)
					return 2; //Ship Sales
				else if (SerialNumberWasShipped && !_bIsReturn)
					return 6; //Sales Return Ship
				else if (_bSerialNumberWasAllocated && !_bIsReturn)
					return 5; //Sales Return Allocate
				else if (IsRMAReturn && _bSerialNumberIsRTVAllocated)
					return 7; //RMA Ship (RTV on the PO side has unallocated it, so no need to allocate here)
				else if (IsRMAReturn && _bSerialNumberIsRTVShipped)
					return 8; //RMA Ship
				else
					return 4; //Serialized blank
			}
		}

		/// <summary>
		/// Returns the cached equipment without triggering a lookup. RollbackState uses it to
		/// recover the snapshot's equipment as is.
		/// </summary>
		public CoSCEquipment get_EquipmentObject()
		{
			return _oSCEquipment;
		}
		/// <summary>
		/// Looks up the linked equipment once and caches it, until ClearEquipment drops it. With
		/// bPosting, the first-call flag is raised before the lookup. A second call reuses the
		/// cached object even if the serial number has changed since.
		/// </summary>
		public CoSCEquipment get_Equipment(bool bPosting)
		{
			if (bPosting)
				_bFirstEquipCalled = true;
			if (_oSCEquipment == null)
			{
				// An unchanged serial in invoice edit mode looks up with entry type 0 and no
				// invoice number, and warranties are not loaded.
				if (InInvoiceEditMode && _strSerialNumber == _strOrigSerialNumber)
					SCLibrary.SC_GetLinkedEquipment(ItemID, 0, ref _bFirstEquipCalled, ref _oSCEquipment, SerialNumber);
				else
				{
					// Otherwise the computed entry type is used, the invoice number is passed
					// outside invoice edit mode, and warranties are loaded onto the equipment that
					// was found.
					SCLibrary.SC_GetLinkedEquipment(ItemID, Serialized_EntryTypeID, ref _bFirstEquipCalled, ref _oSCEquipment, SerialNumber, Basic.IDNull, Basic.IDNull, _bInInvoiceEditMode ? "" : InvoiceNumber);
					WarrantiesLoadInfo();
				}
			}
			return _oSCEquipment;
		}
		public CoSCEquipment get_Equipment()
		{
			return get_Equipment(false);
		}
		public bool ClearEquipmentOnTerminate
		{ 
			set
			{
				_bClearEquipmentOnTerminate = value;
			}
		}
			
		public string Bookmark 
		{
			get
			{
				return _strBookmark;
			}
		}

		public int FulfillID 
		{ 
			get
			{
				return _lngFulfillID;
			}
			set
			{
				_lngFulfillID = value;
			}
		}

		public bool IsQuantityReversedForGUI
		{ 
			get 
			{
				return _bIsQuantityReversedForGUI;
			}
			set
			{
				_bIsQuantityReversedForGUI = value;
			}
		}
	
		public double SOOrderPreBilled
		{
			get
			{
				return _dblSOOrderPreBilled;
			}
			set
			{
				_dblSOOrderPreBilled = value;
			}
		}
		public double SOOrderBilled
		{
			get
			{
				return _dblSOOrderBilled;
			}
			set
			{
				_dblSOOrderBilled = value;
			}
		}
		public double SOOrderCanceled
		{
			get
			{
				return _dblSOOrderCanceled;
			}
			set
			{
				_dblSOOrderCanceled = value;
			}
		}
		public double SOOrderShipped
		{
			get
			{
				return _dblSOOrderShipped;
			}
			set
			{
				_dblSOOrderShipped = value;
			}
		}
		public double SOOrderFulfilled
		{
			get
			{
				return _dblSOOrderFulfilled;
			}
			set
			{
				_dblSOOrderFulfilled = value;
			}
		}
		public double SOOrderQuantity
		{
			get
			{
				return _dblSOOrderQuantity;
			}
			set
			{
				_dblSOOrderQuantity = value;
			}
		}
		public string FulFillDescription
		{
			get
			{
				return _strFulFillDescription;
			}
			set
			{
				_strFulFillDescription = value;
			}
		}
		public string GroupNumber
		{
			get {return _strGroupNumber;}
			set {_strGroupNumber = value;}
		}

		public bool FulfillNow
		{
			get
			{
				return _bFulfillNow;
			}
			set
			{
				_bFulfillNow = value;
			}
		}

		
		/// <summary>
		/// Caches the number against the equipment ID it was read for. A changed ID, or a cached
		/// empty string, causes a fresh query, so equipment whose number is empty is queried on
		/// every read.
		/// </summary>
		public string EquipmentNumber
		{
			get
			{
				if (EquipmentID == Basic.IDNull)
					return ""; 
				else
				{
					if (_EquipmentNumber_lEquipmentID != EquipmentID)
						_EquipmentNumber_strEquipmentNumber = "";
					if (_EquipmentNumber_strEquipmentNumber == "")
					{
						_EquipmentNumber_lEquipmentID = EquipmentID;
						_EquipmentNumber_strEquipmentNumber = Connection.GetSingleDBValueString("EquipmentNumber", "SCEquipments", "EquipmentID = " + EquipmentID.ToString());
					}
					return _EquipmentNumber_strEquipmentNumber;
				}
			}
		}
		 

		/// <summary>
		/// Uses the same cache-by-ID scheme as EquipmentNumber, but reads through the NZ variant of
		/// the single-value query.
		/// </summary>
		public string ContractNumber
		{
			get
			{
				if (ContractID == Basic.IDNull)
					return ""; 
				else
				{					
					if (ContractID != _ContractNumber_lContractID)
						_ContractNumber_strContractNumber = "";
					if (_ContractNumber_strContractNumber == "")
					{
						_ContractNumber_lContractID = ContractID;						
						_ContractNumber_strContractNumber = Connection.GetSingleDBValueNZString("ContractNumber", "SCContracts", "ContractID = " + ContractID.ToString());
					}
					return _ContractNumber_strContractNumber;
				}
			}
		}

		public bool IsReturn
		{
			get
			{
				return _bIsReturn;
			}
			set
			{
				_bIsReturn = value;
			}
		}
		public bool InInvoiceEditMode 
		{
			get 
			{
				return _bInInvoiceEditMode;
			}
			set 
			{
				_bInInvoiceEditMode = value;
			}
		}
		public currency ShipAmount 
		{
			get 
			{
				return _curShipAmount;
			}
		}

		public currency BillAmount 
		{
			get 
			{
				return _curBillAmount;
			}
		}
		public int EmployeeID
		{
			get
			{
				return _lngEmployeeID;
			}
			set
			{
				_lngEmployeeID = value;
			}
		}		
		 		
		/// <summary>
		/// LoadBins runs first, so reading this on a line with non-zero DetailID and FulfillID
		/// whose bins were never set raises the assertion instead of returning an empty list.
		/// </summary>
		public CoSOFulfillDetailBins FulfillBins
		{
			get
			{
				LoadBins();
				return _objBins;
			}
		}

		/// <summary>
		/// Exposes the same collection as FulfillBins to base-class code. Replacing it is rejected,
		/// so callers must modify the existing collection.
		/// </summary>
		public override CoICDetailBins Bins
		{
			get
			{
				LoadBins();
				return _objBins;
			}
			set
			{
				throw new NotImplementedException("Bins set is not implemented.");
			}		
		}
		
		/// <summary>
		/// Created on first read. A line with a FulfillID gets its links from the database, and any
		/// other line gets an empty collection that Store later saves.
		/// </summary>
		public CoSOFulFillDetailSourceLinks SourceDetailLinks
		{
			get
			{
				if (_objSourceDetailLinks == null)
				{
					if (_lngFulfillID != Basic.IDNull)
						LoadSourceDetailLinks();
					else
						_objSourceDetailLinks = new CoSOFulFillDetailSourceLinks();
				}

				return _objSourceDetailLinks;
			}
		}

		public double StandardQty
		{
			get
			{
				return _dblItemStardardQty;
			}
			set
			{
				_dblItemStardardQty = value;
			}
		}
		
		public int DefaultWarehouseID
		{
			get
			{
				return _lDefaultWarehouseID;
			}
			set
			{
				_lDefaultWarehouseID = value;
			}
		}

		public int DefaultBinID
		{
			get
			{
				return _lDefaultBinID ;
			}

			set
			{
				_lDefaultBinID  = value;
			}
		}

		public int GroupTypeID 
		{
			get {return _nGroupTypeID;}
			set {_nGroupTypeID = value;}
		}

		public bool IsDirty
		{
			get
			{
				return _bIsDirty;
			}
			set
			{
				_bIsDirty = value;
			}
		}

        /// <summary>
        /// Created on first use, so CalcOutCosts can ask for a rate without the caller supplying a
        /// manager.
        /// </summary>
        public CoICOutCostManager OutCostManager
        {
            get 
            {
                if(_objOutCostManager == null) {_objOutCostManager = new CoICOutCostManager();}   
                return _objOutCostManager;
            }
        }

        /// <summary>
        /// Computed on first read only, by UpdateDateMembersFromBins without updating quantities.
        /// </summary>
        public string WarehousesAndBinsForGUI
		{
			get
			{
				if(!(_bDateMembersFromBinsInited))
				{
					UpdateDateMembersFromBins();
					_bDateMembersFromBinsInited = true;
				}
				return _strWarehousesAndBinsForGUI;
			}
		}

		/// <summary>
		/// Prefers the warehouse of the first bin and falls back to the caller's default when there
		/// are no bins or the line is not stocked.
		/// </summary>
		public int get_DefaultDetailWarehouseID(int lDefaultWarehouseID)
		{
			if(!(_bDateMembersFromBinsInited))
			{
				UpdateDateMembersFromBins();
				_bDateMembersFromBinsInited = true;
			}
			if(_lFirstWarehouseID != Basic.IDNull)
				return _lFirstWarehouseID;
			else
				return lDefaultWarehouseID;
		}
		/// <summary>
		/// Runs only when warranties are enabled for the client and both the warranty group and the
		/// equipment exist. With at least one warranty, equipment that has no history tracking
		/// properties marks the group as invalidly configured. Otherwise the group is attached to
		/// the equipment, with a meter reading group first when warranties expire by usage.
		/// </summary>
		public void WarrantiesLoadInfo()
		{
			if (CoDBUtilities.ClientRegistry.WarrantyEnabled && _oWarrantyGroup != null && _oSCEquipment != null)
			{
				_oWarrantyGroup.LoadItemWarranties(_lngItemID, _oSCEquipment.ID);
				if (_oWarrantyGroup.TransactionWarranties.Count > 0)
				{
					if (_oSCEquipment.TGHistoryProperties() == null)
					{
						WarrantyGroup.InvalidMeterConfiguration = true;
						WarrantyGroup.AddInvalidConfigurationNote(CoICTransactionWarrantyGroup.InvalidConfigurationNoteType.Source);
					}
					else
					{
						if (_oWarrantyGroup.WarrantiesExpireByUsage)
						{
							_oWarrantyGroup.MeterReadingGroup = SCLibrary.SC_GetEquipmentHistoryTrackingMeterReadingGroup(_oSCEquipment);
							_oSCEquipment.MeterReadingGroup = _oWarrantyGroup.MeterReadingGroup;
						}
						_oWarrantyGroup.CanTrackWarranties();
						// After the group has been added to the equipment's warranties, the meter
						// reading group drops its attribute reference.
						_oSCEquipment.Warranties.Add(ref _oWarrantyGroup);
						if (_oSCEquipment.MeterReadingGroup != null)
							_oSCEquipment.MeterReadingGroup.ClearAttributeReference();
					}
				}
			}
		}
		public bool IsEquipmentObjectNothing()
		{
            return _oSCEquipment == null;
		}
		/// <summary>
		/// Drops the equipment reference and clears the posting flag, so the next get_Equipment
		/// performs a new lookup.
		/// </summary>
		public void ClearEquipment()
		{
			if (_oSCEquipment != null && _bClearEquipmentOnTerminate)					
                _oSCEquipment.Clear();
			_oSCEquipment = null;
			_bFirstEquipCalled = false;
		}
		//-------------------------------------
		public void CopyFrom(CoSOFulfillDetail objFulfillDetail)
		{
			SOID  = objFulfillDetail.SOID;				
			SONumber  = objFulfillDetail.SONumber;
			SODetailID  = objFulfillDetail.SODetailID;				
			ItemID = objFulfillDetail.ItemID;	
			Item = objFulfillDetail.Item;
			Quantity  = objFulfillDetail.Quantity;				
			TempQuantity = objFulfillDetail.TempQuantity;
			ShipQuantity = objFulfillDetail.ShipQuantity;
			BillQuantity = objFulfillDetail.BillQuantity;
			UMID  = objFulfillDetail.UMID;						
			UM = objFulfillDetail.UM;				
			
			Price = objFulfillDetail.Price;
			Discount  = objFulfillDetail.Discount;
			
			EquipmentID = objFulfillDetail.EquipmentID;	
			ContractID = objFulfillDetail.ContractID;
			ContractDetailID = objFulfillDetail.ContractDetailID;
			ContractDetailLinkFlag = objFulfillDetail.ContractDetailLinkFlag;
			LocationNotes = objFulfillDetail.LocationNotes;
			ShipToContactID = objFulfillDetail.ShipToContactID;

			BSABillForServices = objFulfillDetail.BSABillForServices;
			
			Bill = objFulfillDetail.Bill;
			TempBill = objFulfillDetail.TempBill;
					
			ConvFactor  = objFulfillDetail.ConvFactor;					
						
			Serialized = objFulfillDetail.Serialized;
			SerialNumber  = objFulfillDetail.SerialNumber;
			SerialNumberWasAllocated = objFulfillDetail.SerialNumberWasAllocated;
			SerialNumberWasShipped = objFulfillDetail.SerialNumberWasShipped;
			SerialNumberIsRTVAllocated = objFulfillDetail.SerialNumberIsRTVAllocated;
			SerialNumberIsRTVShipped = objFulfillDetail.SerialNumberIsRTVShipped;
			Stocked  = objFulfillDetail.Stocked;			

			Cost = objFulfillDetail.Cost;
			UnitCost = objFulfillDetail.UnitCost;
		
			Canceled  = objFulfillDetail.Canceled;
			BackOrdered  = objFulfillDetail.BackOrdered;			

			EmployeeID = objFulfillDetail.EmployeeID;

			GLID  = objFulfillDetail.GLID;
			UnearnedRevenueGLID = objFulfillDetail.UnearnedRevenueGLID;
			CostGLID  = objFulfillDetail.CostGLID;
			CostAppliedGLID = objFulfillDetail.CostAppliedGLID;

			DeptID  = objFulfillDetail.DeptID;
			CostDeptID = objFulfillDetail.CostDeptID;
			CostAppliedDeptID = objFulfillDetail.CostAppliedDeptID;

			Description  = objFulfillDetail.Description;

			PriceManager.PriceSourceID = objFulfillDetail.PriceManager.PriceSourceID;			
			PriceManager.SystemComputedPrice = objFulfillDetail.PriceManager.SystemComputedPrice;

			OutCostRate = objFulfillDetail.OutCostRate;
			CalculatedOutCost = objFulfillDetail.CalculatedOutCost;
			OutCost = objFulfillDetail.OutCost;
			UseBaseOutCost = objFulfillDetail.UseBaseOutCost;
			OverrideOutCost = objFulfillDetail.OverrideOutCost;

			StockTypeID  = objFulfillDetail.StockTypeID;
			TaxFlagID  = objFulfillDetail.TaxFlagID;
			TaxFlag = objFulfillDetail.TaxFlag;

			_dblSOFulfilled	= objFulfillDetail.SOFulfilled;
			_dblSOOrderCanceled = objFulfillDetail.SOOrderCanceled;
			_dblSOOrderShipped	= objFulfillDetail.SOOrderShipped;
			_dblSOOrderFulfilled = objFulfillDetail.SOOrderFulfilled;
			_dblSOOrderBilled	= objFulfillDetail.SOOrderBilled;
			_dblSOOrderPreBilled = objFulfillDetail.SOOrderPreBilled;
			_dblSOOrderQuantity = objFulfillDetail.SOOrderQuantity;

			_bIsReturn = objFulfillDetail.IsReturn;
			IsRMAReturn  = objFulfillDetail.IsRMAReturn;
			
			_lContractItemLimitID = objFulfillDetail.ContractItemLimitID;

			Remarks  = objFulfillDetail.Remarks;
			Notes  = objFulfillDetail.Notes;

			_bRefreshGLIDsOnSave = objFulfillDetail.RefreshGLIDsOnSave;

			// Equipment is taken only when the source already holds it, so copying never starts a
			// lookup. Both lines then share one equipment object.
			if(!(objFulfillDetail.IsEquipmentObjectNothing()))
				_oSCEquipment = objFulfillDetail.get_Equipment();

			ParentID = objFulfillDetail.ParentID;
			RollUpPrice = objFulfillDetail.RollUpPrice;
			Hidden = objFulfillDetail.Hidden;
			SortOrder = objFulfillDetail.SortOrder;
			Depth = objFulfillDetail.Depth;
			BranchID = objFulfillDetail.BranchID;
			SODBranchID = objFulfillDetail.SODBranchID;
			DivisionID = objFulfillDetail.DivisionID;
			BalanceSheetGroupID = objFulfillDetail.BalanceSheetGroupID;
			Freight = objFulfillDetail.Freight;
			LineNumber = objFulfillDetail.LineNumber;
			SOLineNumber = objFulfillDetail.SOLineNumber;		
			ParentKitID = objFulfillDetail.ParentKitID;
			DisplayPrice = objFulfillDetail.DisplayPrice;
			KitComponentQuantity = objFulfillDetail.KitComponentQuantity;
			KitComponentWeighting = objFulfillDetail.KitComponentWeighting;
			TrackKitDiscount = objFulfillDetail.TrackKitDiscount;
			KitParent = objFulfillDetail.KitParent;
            ComponentIdentifier = objFulfillDetail.ComponentIdentifier;
		}				
		
		public void Assign(CoSOFulfillDetail oRVal)
		{
			CopyFrom(oRVal);
		}

		/// <summary>
		/// Builds a new line through Assign, so a clone has exactly what CopyFrom carries over and
		/// nothing else.
		/// </summary>
		public object Clone()
		{
			CoSOFulfillDetail _loc = null;
			_loc = new CoSOFulfillDetail();
			_loc.Assign(this);
			return _loc;
		}

		/// <summary>
		/// Takes a snapshot for a later rollback. The snapshot shares the equipment object, so it
		/// must not clear it when it is finalized.
		/// </summary>
		public void BeginState()
		{
			_oClone = (CoSOFulfillDetail)Clone();
			_oClone.ClearEquipmentOnTerminate = false;
		}

		/// <summary>
		/// Restores only Quantity, SerialNumber and the equipment reference, and only when one of
		/// the first two has changed. Any other edit made since BeginState is kept. Without a
		/// snapshot this does nothing.
		/// </summary>
		public void RollbackState()
		{
			if (_oClone != null)
			{
				if (Quantity != _oClone.Quantity || SerialNumber != _oClone.SerialNumber)
				{
					Quantity = _oClone.Quantity;
					SerialNumber = _oClone.SerialNumber;
					_oSCEquipment = _oClone.get_EquipmentObject();
				}
			    _oClone = null;
			}
		}

		public void CommitState()
		{
			_oClone = null;
		}

		//-------------------------------------
		private void LoadBins()
		{
			if(_objBins == null)
			{
				_objBins = new CoSOFulfillDetailBins();
				if(DetailID != 0 && _lngFulfillID != 0)
					throw new DG.Exceptions.AssertionFailedException("Bins should already be loaded!");
			}
		}

		/// <summary>
		/// Loads links only when both IDs are non-zero. Otherwise the collection stays empty. The
		/// IDs are integers, so concatenating them into the query yields only digits.
		/// </summary>
		private void LoadSourceDetailLinks()
		{
			string strSelect = string.Empty;

			if(_objSourceDetailLinks == null)
			{
				_objSourceDetailLinks = new CoSOFulFillDetailSourceLinks();
				if(DetailID != 0 && _lngFulfillID != 0)
				{
					strSelect = "SELECT * FROM SOFulFillDetailSourceLinks fdb WHERE fdb.FulfillID = " + _lngFulfillID.ToString() + " AND fdb.DetailID = " + DetailID.ToString();
					_objSourceDetailLinks.InitData(strSelect,_lngFulfillID, DetailID);
				}
			}
		}
		
		/// <summary>
		/// Returns the first argument only when it is strictly greater, so ties and a NaN second
		/// argument return the second.
		/// </summary>
		private double dblMax(double dblOne, double dblTwo)
		{
			if(dblOne > dblTwo )
				return dblOne;
			else
				return dblTwo;
		}

		/// <summary>
		/// Amount is quantity times price less the fractional discount, rounded to currency. For
		/// example, 3 at 10.00 with Discount 0.1 gives 27.00. A line not flagged for billing gets
		/// zero. The ship and bill versions below apply the same formula to their own quantities.
		/// </summary>
		public void SetAmount()
		{
			Amount = Numeric.RoundCurrency(_bToBill ? _dblQuantity * _curPrice * (1 - Discount) : 0);
		}

		public void SetShipAmount()
		{
			_curShipAmount = Numeric.RoundCurrency(_bToBill ? _dblShipQuantity * _curPrice * (1 - Discount) : 0);
		}


		public void SetBillAmount()
		{
			_curBillAmount = Numeric.RoundCurrency(_bToBill ? _dblBillQuantity * _curPrice * (1 - Discount) : 0);
		}

 
		
		/// <summary>
		/// Inserts the detail row first, then each bin row and then each loaded source link, all
		/// keyed on the given fulfill ID and this DetailID. It returns DetailID unchanged.
		/// </summary>
		internal int Store(int lngFulfillID, int lInvoiceID, int headerBranchID)
		{
			string strSql = string.Empty;

			// A line that moves quantity or bills must have a sales GL account before anything is
			// written. A line with zero quantity and zero bill quantity may store without one.
			if( (_dblQuantity != 0 || _dblBillQuantity != 0) && GLID == Basic.IDNull)
				throw new System.ApplicationException("GL info not set on sales fulfillment detail");

			SQLStatement sql = new SQLStatement();
			sql.Reset("SOFulFillDetails");
			sql.addInt("FulfillID", lngFulfillID);
			sql.addInt("DetailID", DetailID);
			sql.addZNInt("SOID", SOID);
			sql.addZNInt("SODetailID", SODetailID);
			// Ordered is written only for lines tied to a sales order; other lines store 0.
			if(SOID != Basic.IDNull)
				sql.addDouble("Ordered", Ordered);
			else 
				sql.addDouble("Ordered", 0);

			sql.addInt("ItemID", _lngItemID);
			sql.addDouble("Quantity", _dblQuantity);
			sql.addCurrency("Amount", Amount);
			
			if (ShipmentID != Basic.IDNull && _dblShipQuantity != 0)
			{
				sql.addInt("ShipmentID", ShipmentID);
				sql.addDouble("ShipQuantity", _dblShipQuantity);
				sql.addDouble("ShipQuantityFulFilled", _dblShipQuantity);
				sql.addCurrency("ShipAmount", _curShipAmount);
			}
			else
				sql.addCurrency("ShipAmount", 0);


			if(lInvoiceID != Basic.IDNull && BillQuantity != 0)
			{
				sql.addInt("InvoiceID",lInvoiceID);
				sql.addDouble("BillQuantity", BillQuantity);
				sql.addCurrency("BillAmount", _curBillAmount);
			}
			else
			{
				sql.addDouble("BillQuantity", 0);
				sql.addCurrency("BillAmount",0);
			}
			
			sql.addString("Description", Description);

			sql.addInt("UMID", UMID);
			sql.addString("UM", _strUM);
			sql.addCurrency("Price", _curPrice);
			sql.addDouble("Discount", Discount);
			sql.addDouble("DisplayDiscount", DisplayDiscount);
			sql.addZNInt("EquipmentID",EquipmentID);			
			sql.addZNInt("ContractID",ContractID);
			sql.addZNInt("ContractDetailID",ContractDetailID);
			sql.addZNInt("ContractDetailLinkFlag", ContractDetailLinkFlag);
			sql.addZNString("LocationNotes",LocationNotes);
			sql.addZNInt("ShipToContactID", ShipToContactID);
			sql.addDouble("ConvFactor", ConvFactor);
			sql.addString("SerialNumber",SerialNumber);
			sql.addBool("Stocked", Stocked);
			// Non-stocked lines store stock type 1 whatever their StockTypeID property holds.
			if(Stocked)
				sql.addInt("StockTypeID",StockTypeID);
			else
				sql.addInt("StockTypeID",1);
			
			// Cost and UnitCost are stored only when there is a cost GL account to post them to;
			// otherwise both are 0.
			if(CostGLID != Basic.IDNull)
			{
				sql.addCurrency("Cost",Cost);
				sql.addCurrency("UnitCost", UnitCost);
			}
			else
			{
				sql.addCurrency("Cost",0);
				sql.addCurrency("UnitCost", 0);
			}
			
			sql.addDouble("Canceled", Canceled);
			sql.addDouble("BackOrdered", BackOrdered);
			
			sql.addBool("BSABillForServices", BSABillForServices);
			sql.addBool("Bill", _bToBill);
			sql.addZNInt("EmployeeID",_lngEmployeeID); 
			sql.addZNInt("GLID",GLID);
			sql.addZNInt("UnearnedRevenueGLID",UnearnedRevenueGLID);
			sql.addZNInt("CostGLID",CostGLID);
			sql.addZNInt("CostDeptID", CostDeptID);
			sql.addZNInt("CostAppliedGLID",CostAppliedGLID);
			sql.addZNInt("CostAppliedDeptID",CostAppliedDeptID);

			// The department is stored only alongside a sales GL account.
			if(GLID != Basic.IDNull)
				sql.addZNInt("DeptID",DeptID);
			else
				sql.addZNInt("DeptID",Basic.IDNull);

			sql.addZNInt("TaxFlagID",TaxFlagID);
			sql.addInt("TaxFlag", TaxFlag);
			sql.addInt("PriceSourceID",PriceManager.PriceSourceID);
			sql.addCurrency("SystemComputedPrice", PriceManager.SystemComputedPrice );

			sql.addDouble("OutCostRate", OutCostRate);
			sql.addCurrency("CalculatedOutCost", CalculatedOutCost);
			sql.addCurrency("OutCost", OutCost);
			// The extended out cost is recomputed here from the whole quantity and the conversion
			// factor. For example, 2.50 × 4 × 1 stores 10.00. Canceled quantity is not subtracted,
			// unlike CalcOutCostExtended.
			sql.addCurrency("OutCostExtended", Numeric.RoundCurrency(OutCost * _dblQuantity * ConvFactor));
			sql.addBool("UseBaseOutCost", UseBaseOutCost);
			sql.addBool("OverrideOutCost", OverrideOutCost);

			sql.addBool("IsReturn", _bIsReturn);
			sql.addBool("IsRMAReturn", IsRMAReturn);
			sql.addBool("SerialNumberWasAllocated", _bSerialNumberWasAllocated);
			sql.addZNInt("ContractItemLimitID", _lContractItemLimitID);

			sql.addString("FulFillDescription", _strFulFillDescription);
			sql.addString("Remarks", Remarks);
			sql.addString("Notes", Notes);		
			sql.addString("LineNumber", LineNumber);
			// A kit component stores its kit parent as ParentID with RollUpPrice true and Depth 1.
			// Other lines store their own ParentID, with RollUpPrice forced false when there is no
			// parent.
			if(IsItemAKitComponent) //Implies that the parent needs to be stored first
				ParentKitID = ParentID;
			if(IsItemAKitComponent)
				sql.addZNInt("ParentKitID", ParentKitID);
			if(ParentKitID != 0 && IsItemAKitComponent) //Since Parent ID can be odd because we don't keep it populated
			{
				sql.addZNInt("ParentID", ParentKitID);
				sql.addBool("RollUpPrice", true);
				sql.addInt("Depth", 1);
			}
			else
			{
				sql.addZNInt("ParentID", ParentID);
				sql.addBool("RollUpPrice", ParentID != Basic.IDNull ? RollUpPrice : false);
				sql.addInt("Depth", Depth);
			}
			sql.addBool("Hidden", Hidden);
			sql.addInt("SortOrder", SortOrder);
			sql.addCurrency("DisplayPrice", DisplayPrice);
			sql.addCurrency("DisplayAmount", DisplayAmount);
			sql.addZNDouble("KitComponentQuantity", KitComponentQuantity);
			sql.addZNDouble("KitComponentWeighting", KitComponentWeighting);
			sql.addBool("TrackKitDiscount", TrackKitDiscount);

			// The branch is resolved per line and may differ from the header branch; see
			// CoalesceBranchID.
			int branchId = CoalesceBranchID(headerBranchID);
			sql.addInt("BranchID", branchId);
			sql.addInt("DivisionID", DivisionID);
			sql.addInt("BalanceSheetGroupID", BalanceSheetGroupID);
			sql.addZNInt("IntercompanyGLID", IntercompanyGLID);
			sql.addInt("ShipToDetailID", ShipToDetailID);

			sql.addString("UpdatorID", DG.Environment.Common.AppUserName);
			sql.addString("CreatorID", DG.Environment.Common.AppUserName);

			Connection.ExecuteStatement(sql,SQLStatement.StatementType.INSERT,false);

			// Each bin row uses the detail's conversion factor, not the bin's own.
			// ShipQuantityFulFilled is written equal to the bin's ship quantity.
			if(_objBins != null)
			{ 
				for(int i=0 ; i < _objBins.Count; i++)
				{
					sql.Reset("SOFulFillDetailBins");
					sql.addInt("FulfillID", lngFulfillID);
					sql.addInt("DetailID", DetailID);
					sql.addInt("WarehouseID", _objBins[i].WarehouseID);
					sql.addInt("BinID", _objBins[i].BinID);
					sql.addInt("StockTypeID", _objBins[i].StockTypeID);
					sql.addDouble("Quantity", _objBins[i].Quantity);
					sql.addDouble("ConvFactor", ConvFactor);
					sql.addDouble("ShipQuantity", _objBins[i].ShipQuantity);
					sql.addDouble("ShipQuantityFulFilled", _objBins[i].ShipQuantity);
					sql.addDouble("BillQuantity", _objBins[i].BillQuantity);
					sql.addDouble("Canceled", _objBins[i].CanceledQty);
					sql.addZNInt("SODetailBinID",_objBins[i].SourceDetailBinID);
					sql.addString("Notes", _objBins[i].Notes);
					sql.addZNInt("ReturnCodeID",_objBins[i].ReturnCodeID);
					sql.addBool("OverriddenCost",_objBins[i].ReturnOverriddenCost);
					sql.addCurrency("ReturnCost",_objBins[i].ReturnUnitCost);
					sql.addCurrency("OrigCost", _objBins[i].OrigUnitCost);
					sql.addZNInt("OrigVendorID", _objBins[i].OrigVendorID);
					sql.addZNInt("OrigReceiptDetailBinID", _objBins[i].OrigReceiptDetailBinID);
					sql.addCurrency("OrigReceiptCost", _objBins[i].OrigReceiptCost);
					sql.addZNInt("OrigFulfillDetailBinID", _objBins[i].OrigFulfillDetailBinID);
					sql.addZNInt("AppliedFulfillDetailBinID", _objBins[i].AppliedFulfillDetailBinID);
					sql.addZNInt("OrigReportMaterialBinID", _objBins[i].OrigReportMaterialBinID);
					sql.addZNInt("AppliedReportMaterialBinID", _objBins[i].AppliedReportMaterialBinID);
					
					sql.addCurrency("OutCost", _objBins[i].OutCost);
					sql.addCurrency("OutCostExtended", _objBins[i].OutCostExtended);
					sql.addCurrency("CalculatedOutCost", _objBins[i].CalculatedOutCost);
					sql.addBool("OverrideOutCost", _objBins[i].OverrideOutCost);
					sql.addCurrency("DistAmount", _objBins[i].DistAmount);
					sql.addCurrency("DistBillAmount", _objBins[i].DistBillAmount);                  
					sql.addInt("BranchID", _objBins[i].BranchID);
					sql.addInt("DivisionID", _objBins[i].DivisionID);
					sql.addInt("BalanceSheetGroupID", _objBins[i].BalanceSheetGroupID);
					sql.addZNInt("IntercompanyGLID", _objBins[i].IntercompanyGLID);
					sql.addString("UpdatorID", DG.Environment.Common.AppUserName);
					sql.addString("CreatorID", DG.Environment.Common.AppUserName);
					Connection.ExecuteStatement(sql,SQLStatement.StatementType.INSERT,false);
				}
			}

			// Links are saved only when they were loaded or created; Store does not force a load.
			if(_objSourceDetailLinks != null)
			{ 
				for(int i=0 ; i < _objSourceDetailLinks.Count; i++)
				{
					_objSourceDetailLinks.Item(i).Save(lngFulfillID, DetailID);
				}
			}
			sql = null;

			return DetailID;
		}

        /// <summary>
        /// Without branching enabled, the header branch is used. With branching, a line under a
        /// contract whose status is 7 takes its branch from the equipment. A line under another
        /// contract uses the SO detail branch when set and otherwise keeps the header branch. A
        /// line without a contract uses the SO detail branch when set, and otherwise the branch
        /// computed from the equipment. For example, header 3, no contract and SODBranchID 5 gives
        /// 5.
        /// </summary>
        internal int CoalesceBranchID(int headerBranchID)
        {
            int branchId = headerBranchID;

            if (CoConnection.Instance.GL.Branches.get_ShowBranching())
            {
                if (ContractID != Basic.IDNull)
                {
                    int contractStatusEntryTypeID = Connection.GetSingleDBValueNZInt("ContractStatusID", "SCContracts", string.Format("ContractID = {0}", ContractID));
                    if (contractStatusEntryTypeID == 7)
                    {
                        //Work Order:  Since these ARE Extended Warranties, I need to get the Branch from the Warranty, which is our current Equipment
                        branchId = CalculateBranchId(Basic.IDNull, EquipmentID, headerBranchID);
                    }
                    else
                    {
                        if (SODBranchID != Basic.IDNull)
                            branchId = SODBranchID;
                    }
                }
                else if (SODBranchID != Basic.IDNull)
                    branchId = SODBranchID;
                else
                    branchId = CalculateBranchId(Basic.IDNull, EquipmentID, headerBranchID);
            }
            return branchId;
        }

        public void SetDefaultBin(int lngItemID, int lStockTypeID, double dblQuantity, int lWarehouseID, int lBranchID, int lReturnCodeID) 
		{
            SetDefaultBin(lngItemID, lStockTypeID, dblQuantity, lWarehouseID, lBranchID, lReturnCodeID, false);
        }

        /// <summary>
        /// Does nothing, and leaves the bins untouched, when there is no item or the quantity is
        /// zero. Otherwise the bins are replaced by a collection holding at most one bin, and they
        /// end up empty if no default is found. bReverse flips the sign only for choosing the
        /// lookup: -2 with bReverse true counts as positive and searches by stock type. The ref
        /// arguments change only this method's local copies of the warehouse and branch IDs.
        /// </summary>
        public void SetDefaultBin(int lngItemID, int lStockTypeID, double dblQuantity, int lWarehouseID, int lBranchID, int lReturnCodeID, Boolean bReverse) 
		{

            CoICDetailBin objBin = null;
            CoIC objIC = null;

            if (lngItemID != Basic.IDNull && dblQuantity != 0)
            {
                objIC = new CoIC();
                if ( (bReverse ? -1 : 1) * dblQuantity > 0)
                {
                    // The item is being returned back into same item by receiving back department or bad inventory, Temp of relevent warehouse or GRB
                    // First find the appropriate warehouse and bin for the return trasaction that will occur.
                    objBin = objIC.FindItemDefaultBin_ByStockType(lStockTypeID, "SOF", lngItemID, ref lWarehouseID, ref lBranchID);
                }
                else
                {
                    // Non-positive quantities are treated as returns and pick the bin by return
                    // code.
                    objBin = objIC.FindItemDefaultBin_ByReturnCode(lStockTypeID, "SOF", lngItemID, ref lWarehouseID, ref lBranchID, true, lReturnCodeID);
                }

                objIC = null;
                _objBins = null;
                _objBins = new CoSOFulfillDetailBins();

                if (objBin != null) {
                    // The bin gets the full quantity as both its quantity and its ship quantity.
                    // Its bill quantity is not set here.
                    objBin.Quantity = dblQuantity;
                    objBin.ShipQuantity = dblQuantity;
                    objBin.Populate();	// Needed because FindItemDefaultBins does not fill in all data need for subsequent load, e.g. BinID and maybe others
                    _objBins.Add(objBin);
                }
                objBin = null;
            }
        }

		public void SetDefaultBin(int lngItemID, int lStockTypeID, double dblQuantity, int lWarehouseID, int lBranchID) 
		{
			SetDefaultBin(lngItemID, lStockTypeID, dblQuantity, lWarehouseID, lBranchID, Basic.IDNull);
		}

		/// <summary>
		/// Negates the detail's quantity, ship, bill and freight figures and each bin's quantities,
		/// and flips the sign of the fulfilled and reversed quantities on each source link. Reading
		/// FulfillBins and SourceDetailLinks here can load or create them.
		/// </summary>
		public void ReverseQuantity( bool bSetForReverseTransaction )
		{
			Quantity = - Quantity ;
			ShipQuantity = - ShipQuantity;
			BillQuantity = - BillQuantity;
			Freight = -Freight;

			for(int i = 0 ; i < FulfillBins.Count; i++)
			{
				FulfillBins[i].ReverseQuantity();

				// For a reverse transaction, each bin also gets its canceled quantity negated and
				// is linked back to the bin it reverses.
				if(bSetForReverseTransaction)
				{
					FulfillBins[i].CanceledQty = - FulfillBins[i].CanceledQty;
                    FulfillBins[i].AppliedFulfillDetailBinID = FulfillBins[i].AppliedFulfillDetailBinID;
                    FulfillBins[i].OrigFulfillDetailBinID = FulfillBins[i].ID;
                    if (FulfillBins[i].AppliedFulfillDetailBinID == Basic.IDNull) FulfillBins[i].AppliedFulfillDetailBinID = FulfillBins[i].ID;
                    // The original unit cost is -Cost/(Quantity×ConvFactor), rounded to cents only
                    // when both the cost and the converted quantity are already whole cents. For
                    // example, Cost 30.00 and a converted quantity of -3 give 10.00, while 10.00
                    // over 3 keeps the full-precision quotient. Zero quantity or zero conversion
                    // factor skips the division.
                    if (FulfillBins[i].Quantity != 0 && FulfillBins[i].ConvFactor != 0)
                    {
                        if (Math.Round(FulfillBins[i].Cost, 2) == FulfillBins[i].Cost &&
                            Math.Round(FulfillBins[i].Quantity * FulfillBins[i].ConvFactor, 2) ==
                            FulfillBins[i].Quantity * FulfillBins[i].ConvFactor)
                            FulfillBins[i].OrigUnitCost =
                                Math.Round( - FulfillBins[i].Cost / (FulfillBins[i].Quantity * FulfillBins[i].ConvFactor), 2);
                        else
                            FulfillBins[i].OrigUnitCost =
                                 - FulfillBins[i].Cost/(FulfillBins[i].Quantity*FulfillBins[i].ConvFactor);
                        FulfillBins[i].ReturnOverriddenCost = false;
                    }
				}
			}

			for(int i = 0 ; i < SourceDetailLinks.Count; i++)
			{
				SourceDetailLinks.Item(i).ShipQuantityFulfilled = - SourceDetailLinks.Item(i).ShipQuantityFulfilled ;
				SourceDetailLinks.Item(i).ShipQuantityReversed = - SourceDetailLinks.Item(i).ShipQuantityReversed;	
			}

		}
		// Called from posting methods to reverse item quantities
		public void ReverseQuantity()
		{
			ReverseQuantity(false);
		}
		/// <summary>
		/// Remembers that the out-cost rate was fetched, so later CalcOutCosts calls reuse
		/// OutCostRate until one passes bRecalculate.
		/// </summary>
		bool bRateQueried_CalcOutCosts = false;
		/// <summary>
		/// Stocked lines compute out cost per bin, and only positive bins pass their serial number.
		/// Non-stocked lines compute a detail-level value. A manually overridden out cost is kept
		/// unless bRecalculate is set.
		/// </summary>
		public void CalcOutCosts( int lSalesRepID, DateTime dDate, bool bRecalculate )
		{
			currency cOutCost = 0;
			if(!bRateQueried_CalcOutCosts | bRecalculate)
			{
				OutCostRate = OutCostManager.CalcOutCostRate(ref lSalesRepID, Item_obj.OutCostGroupID, dDate);
				bRateQueried_CalcOutCosts = true;
			}
			UseBaseOutCost = Item_obj.UseBaseOutCost;

			if(Stocked)
			{
				//We need to store the out cost with each bin
				for(int i = 0 ; i < FulfillBins.Count; i++)
				{
					this.FulfillBins[i].CalcOutCosts(OutCostRate, Item_obj.UseBaseOutCost, Item_obj.BaseOutCost, FulfillBins[i].Quantity > 0 ? FulfillBins[i].SerialNumber : "", bRecalculate);
				}
			}
			else
			{
				// The out cost is the base out cost or the unit cost, marked up by the rate and
				// rounded to cents. For example, rate 0.1 on unit cost 20 gives 22.00, and with
				// quantity 5, canceled 1 and conversion 1 the extended amount is 88.00.
				CalculatedOutCost = Math.Round((1+ OutCostRate) * (double)(UseBaseOutCost ? Item_obj.BaseOutCost : UnitCost), 2);
				if(bRecalculate || !OverrideOutCost)
				{
					OutCost = CalculatedOutCost;
					OutCostExtended = Math.Round(OutCost * (Quantity - Canceled) * ConvFactor, 2);
					OverrideOutCost = false;
				}
			}
		}

		public void CalcOutCosts( int lSalesRepID, DateTime dDate )
		{
			CalcOutCosts(lSalesRepID, dDate, false);
		}

		/// <summary>
		/// Stocked lines add up the per-bin products, each rounded to cents before summing.
		/// Non-stocked lines compute one rounded product from the detail's figures.
		/// </summary>
		public void CalcOutCostExtended()
		{
			OutCostExtended = 0;

			if(Stocked)
			{
				//We need to store the out cost with each bin
				for(int i = 0 ; i < FulfillBins.Count; i++)
				{
					OutCostExtended += Math.Round(FulfillBins[i].OutCost * (FulfillBins[i].Quantity - FulfillBins[i].CanceledQty) * FulfillBins[i].ConvFactor, 2);
				}
			}
			else
				OutCostExtended = Math.Round(OutCost * (Quantity - Canceled) * ConvFactor, 2);
		}

		/// <summary>
		/// Uses LoadBins, so the assertion applies to saved lines whose bins were never set. An
		/// empty bin list gives 0.
		/// </summary>
		public double SumBinQuantities()
		{
			double dblTotalQty = 0;
			LoadBins();
			for(int i = 0; i < _objBins.Count; i++)
			{
				dblTotalQty = dblTotalQty + _objBins[i].Quantity;
			}
			return dblTotalQty;
		}

		
		public void UpdateDateMembersFromBins()
		{
			UpdateDateMembersFromBins(false);
		}
		
		/// <summary>
		/// For stocked lines, walks the bins to total the quantity and canceled quantity, record
		/// the first warehouse, build the warehouse-bin summary and total the extended out cost.
		/// Non-stocked lines only get the extended out cost; their summary text is left as it was.
		/// </summary>
		public void UpdateDateMembersFromBins(bool bUpdateQuantities)
		{
			double dblTotalQty = 0;
			double dblTotalCanceled = 0;
			StringBuilder sb = new StringBuilder();
			string strWarehouseBin = string.Empty;

			sb.Append(string.Empty);
			_lFirstWarehouseID = Basic.IDNull;

			if(Stocked)
			{
				OutCostExtended = 0;
				if(this.FulfillBins != null)
				{ 
					for(int i = 0; i < this.FulfillBins.Count; i++)
					{
						dblTotalQty += this.FulfillBins[i].Quantity;
						dblTotalCanceled += this.FulfillBins[i].CanceledQty;
						// Each pair is written as Warehouse-Bin and appended with a trailing
						// semicolon unless that text already occurs in the summary. For example,
						// bins A-1, A-1 and B-2 give "A-1;B-2".
						strWarehouseBin = this.FulfillBins[i].Warehouse + "-" +this.FulfillBins[i].Bin;
						if(sb.ToString().IndexOf(strWarehouseBin) + 1 == 0)
							sb.Append(strWarehouseBin + ";");
						if(i == 0)
							_lFirstWarehouseID = _objBins[i].WarehouseID;
						OutCostExtended += Math.Round(this.FulfillBins[i].OutCost * (this.FulfillBins[i].Quantity - this.FulfillBins[i].CanceledQty) * this.FulfillBins[i].ConvFactor, 2);
					}
				}	
				
				// A summary longer than 200 characters is cut to 200 and given "..." with its last
				// semicolon left in place. A shorter one just loses its trailing semicolon.
				if(sb.ToString().Length > 0)
				{
					if(sb.ToString().Length > 200) // split at 200 characters
						sb = new StringBuilder(sb.ToString().Substring(0, Math.Min(sb.ToString().Length, 200)) + "...");
					else
						sb = new StringBuilder(sb.ToString().Substring(0, sb.ToString().Length - 1));
				}

				// When asked, quantity, ship and bill quantities are all set to the bin total and
				// Canceled to the canceled total, so the line matches its bins.
				if(bUpdateQuantities)
				{
					_dblQuantity = dblTotalQty;
					_dblShipQuantity = dblTotalQty;
					_dblBillQuantity = dblTotalQty;
					this.Canceled = dblTotalCanceled;
				}
				_strWarehousesAndBinsForGUI = sb.ToString();
			}
			else
				OutCostExtended = Math.Round(OutCost * (Quantity - Canceled) * ConvFactor, 2);
		}

		/// <summary>
		/// "I" picks the item's sales account and any other type picks the sales adjustment
		/// account. Unearned revenue is set only for lines tied to a sales order. The cost-applied
		/// account comes from the item's inventory code when it has one, and otherwise from the
		/// registry setting. The cost and department accounts follow from which of these are set.
		/// </summary>
		public void SetDetailGLInfo(string strType)
		{
			int lngSOCostApplied = Basic.IDNull;
			int lngCostGLID = Basic.IDNull;

			if (strType == "I")
				GLID = Item_obj.SalesCode.SalesGLID;	
			else
				GLID = Item_obj.SalesCode.SalesAdjGLID;	
				
			if(SOID != Basic.IDNull)
				UnearnedRevenueGLID = Item_obj.SalesCode.UnearnedRevenueGLID;

			lngSOCostApplied = Convert.ToInt32(Core.GetRegValueEZ(Core.REG_SUBKEY_ENUM.SC, "SOCostOfLaborAppliedGLID"));
			
			if (Item_obj.InventoryCode != null)
                lngCostGLID = Item_obj.InventoryCode.InventoryGLID;
           
			CostAppliedGLID = lngCostGLID == Basic.IDNull ? lngSOCostApplied : lngCostGLID;

			// Without a cost-applied account, the cost GL becomes 0, not IDNull, and the cost
			// department is then chosen by comparing against IDNull.
			CostGLID = CostAppliedGLID != Basic.IDNull ? Item_obj.SalesCode.CostOfGoodsGLID : 0;

			CostDeptID = CostGLID != Basic.IDNull ? DeptID : 0;
			// The cost-applied department follows the line's department only for non-stocked lines
			// when the registry cost-of-labor account is set.
			CostAppliedDeptID = lngSOCostApplied != Basic.IDNull && !Stocked ? DeptID : 0;
		}

        /// <summary>
        /// Aligns the line's stocked flag and cost accounts with the item's current inventory code
        /// and sales code. An item with an inventory code becomes stocked and posts cost applied to
        /// the inventory account, except when a non-stocked line is being voided. An item without
        /// one must have a sales code and must not have been stocked; it becomes non-stocked, takes
        /// its cost accounts from the sales code or the registry, and loses its bins. When neither
        /// code is present, an exception is thrown.
        /// </summary>
        public void ResetItemDataToProtectInventorySubsidiaryLedger(int iInventoryCodeID, int iSaleCodeID, bool bVoiding)
		{
			int lngSOCostApplied;

			if(iInventoryCodeID != Basic.IDNull)
			{
				if(!(!Stocked & bVoiding))  //They define a Dept when voiding (or we must fix cost during the void), so don't touch this
				{
					if(!(Stocked))
					{
						if(iSaleCodeID == Basic.IDNull)
							throw new DG.Exceptions.InformationalException(DG.Resources.Strings.MessageStringGet(ME_NAME,"ItemXXXRequiresASalesCodeOrInventoryCode",Item));
						// A line that was not stocked keeps any cost account it already has, and
						// fills a missing one from the sales code.
						if(CostGLID == Basic.IDNull)
						{
							CostGLID =  CoConnection.Instance.IC.SalesCodes.GetSalesCode(iSaleCodeID).CostOfGoodsGLID;
							CostDeptID =  CoConnection.Instance.IC.SalesCodes.GetSalesCode(iSaleCodeID).SalesDeptID;
						}
					}

					Stocked = true;
					CostAppliedGLID =  CoConnection.Instance.IC.InventoryCodes.GetInventoryGLID(iInventoryCodeID);
					CostAppliedDeptID = Basic.IDNull;
				}
			}
			else
			{
				if(iSaleCodeID != Basic.IDNull)
				{
					lngSOCostApplied = CoConnection.Instance.IC.SalesCodes.GetSalesCostAppliedGLID(iSaleCodeID);

					// A stocked line cannot lose its inventory code. The void and fulfill-or-bill
					// cases raise different messages.
					if(Stocked)
					{
						if(bVoiding)
							throw new DG.Exceptions.InformationalException(DG.Resources.Strings.MessageStringGet(ME_NAME,"ItemXXXHadAnInventoryCodeWhenItWasFulfilledButNowDoesNotHaveOneItCannotBeVoidedWithoutAnInventoryCode",Item));
						else
							throw new DG.Exceptions.InformationalException(DG.Resources.Strings.MessageStringGet(ME_NAME,"ItemXXXHadAnInventoryCodeWhenItWasSetUpOnTheOrderButNowDoesNotHaveOneItCannotBeFulfilledOrBilledWithoutAnInventoryCode",Item));
					}

					CostAppliedGLID = lngSOCostApplied;

					//Cost Of Labor (Non-Stocked) Requires special handling since its not an inventory item
					if(CostAppliedGLID == Basic.IDNull)
						CostAppliedGLID = Core.GetRegValueEZInt(Core.REG_SUBKEY_ENUM.SC, "SOCostOfLaborAppliedGLID");


                    //Though Cost of Labor GL ID is NULL, we might still want to populate the CostGLID to be populated
                    if (CostAppliedGLID == Basic.IDNull)
                    {
                        // When no cost-applied account can be found, cost and unit cost are zeroed
                        // so nothing posts to cost.
                        Cost = 0;
                        UnitCost = 0;
                    }
					else if(CostGLID == Basic.IDNull)
					{
						CostGLID = CoConnection.Instance.IC.SalesCodes.GetSalesCode(iSaleCodeID).CostOfGoodsGLID;
						CostDeptID = CoConnection.Instance.IC.SalesCodes.GetSalesCode(iSaleCodeID).SalesDeptID;
					}

					if(CostAppliedGLID != Basic.IDNull && CostAppliedDeptID == Basic.IDNull)
						CostAppliedDeptID = CostDeptID;

					Stocked = false; //Must flag as non-stocked, this also acts as the IsStocked method in COBL
					// Clearing goes through Bins, which calls LoadBins, so a saved line whose bins
					// were never set throws here.
					Bins.Clear();
				}
				else
					throw new DG.Exceptions.InformationalException(DG.Resources.Strings.MessageStringGet(ME_NAME,"ItemXXXRequiresASalesCodeOrInventoryCode",Item));
			}

			// These two checks cascade: no cost-applied account clears the cost account, and no
			// cost account clears the cost department.
			if(CostAppliedGLID == Basic.IDNull)
				CostGLID = Basic.IDNull;

			if(CostGLID == Basic.IDNull)
				CostDeptID = Basic.IDNull;
		}

		/// <summary>
		/// Adds each bin's quantity onto the caller's dblBinQuantity, so the caller should start it
		/// at zero. It stops at the first failing bin with a message, leaving the total partial.
		/// Every bin needs a BinID. For RMA returns, a bin in warehouse type 9 must be backed by
		/// linked PO detail bins that cover the converted return quantity and all sit in the same
		/// bin.
		/// </summary>
		public bool ValidateBins(ref string strMsg, ref double dblBinQuantity)
		{
			double dblLinkedQty = 0;
			bool blnallSameSODetailBin = false;
			DG.DB.Results rs = null;
			SQLString strLinkedQty = null;

			for (int i = 0; i < this.FulfillBins.Count; i++)
			{
				dblBinQuantity = dblBinQuantity + this.FulfillBins[i].Quantity;

				if(this.FulfillBins[i].BinID == Basic.IDNull)
				{  
					strMsg = Strings.MessageStringGet(ME_NAME,"BinsAreRequiredOnAllWarehouseBinDistributionsItemNumberThisItem",Item);
					return false;
				}	
				if(this.IsRMAReturn)
				{
					//Must do this here (also being done in calcOutCost, Backup)
					if(FulfillBins[i].WarehouseTypeID == Basic.IDNull)
					{
						// The warehouse type is filled in only when missing, so the RTV check
						// below can read it.
						FulfillBins[i].Populate();
					}
					if(FulfillBins[i].WarehouseTypeID == 9)//RTV
					{
						strLinkedQty = new SQLString();
						strLinkedQty.Append("SELECT BinID, ((pdb.Quantity - pdb.Canceled) * pdb.ConvFactor) [LinkedQty] FROM POOrderDetailBins pdb WHERE pdb.SODetailBinID = [@SODetailBinID]");
						strLinkedQty.addInt("@SODetailBinID" ,this.FulfillBins[i].SourceDetailBinID );	
						dblLinkedQty = 0;
						blnallSameSODetailBin = true;
						// Each linked row contributes (Quantity - Canceled) × ConvFactor. Any row
						// in a different bin clears the same-bin flag.
						if(Connection.ExecuteSQLStringWithRs(strLinkedQty, out rs))
						{
							while(rs.HasMoreRecords())
							{
								dblLinkedQty = dblLinkedQty + rs.FieldValueDouble("LinkedQty");
								if(rs.NZFieldValueID("BinID") != this.FulfillBins[i].BinID)
									blnallSameSODetailBin = false;
								rs.MoveNext();
							}
						}
						Connection.CloseResults(rs);
	
						// The comparison uses magnitudes, so negative return quantities work. For
						// example, a return of 3 at conversion 1 with 2 linked fails, while 3
						// linked or more passes.
						if(Math.Abs(dblLinkedQty) < Math.Abs(this.FulfillBins[i].Quantity * FulfillBins[i].ConvFactor))
						{
							strMsg = Strings.MessageStringGet(ME_NAME,"RTVLinksAreRequiredOnAllRMAItemsBeingReturnedIntoAnRTVTypeWarehouseItemNumberThisItemReturnQuantityRTVLinkedQuantityDbllinkedquantityTostring",Item,(FulfillBins[i].Quantity * FulfillBins[i].ConvFactor).ToString(),dblLinkedQty.ToString());
							return false;
						}

						if(!blnallSameSODetailBin)
						{
							strMsg = Strings.MessageStringGet(ME_NAME,"TheBinsOnTheRTVLinksDoNotMatchTheBinsOnTheRMAItemNumberThisItem",Item);
							return false;
						}
					}
				}
			}
			return true;
		}

		/// <summary>
		/// Creates one component line per material of the kit item, through the order's details
		/// collection so that each line belongs to the order. The component quantity is the kit
		/// quantity times the material quantity, and the price comes from the price manager.
		/// ComponentIdentifier numbers materials from 1. An unsplit clone of each component goes to
		/// this instance's UnSplitDetails, and the lines that were added to the kit's components
		/// are returned.
		/// </summary>
		public CoSOFulfillDetails GetKittingSubComponents(CoSOFulfillDetail objSODetail, CoSOFulfill objSOOrder, int lPriceLevelID)
		{
			CoSOFulfillDetails objSubItems = new CoSOFulfillDetails();
			UnSplitDetails = new CoSOFulfillDetails();
			CoSOFulfillDetail objDetail;
			CoICItemMaterial objItemMaterial;

			for(int i=0; i < objSODetail.Item_obj.Materials.Count; i++)
			{
				objItemMaterial = objSODetail.Item_obj.Materials[i];
				objDetail = objSOOrder.Details.Create();
				objDetail.InitializingObject = true;
				objDetail.KitParent = objSODetail;
				objDetail.KitComponentQuantity = objItemMaterial.Quantity;
				objDetail.ItemID = objItemMaterial.MaterialID;
				objDetail.ConvFactor = 1;
				objDetail.RollUpPrice = true;
				objDetail.PriceManager.PriceSourceID = objSODetail.PriceManager.PriceSourceID; 
				objDetail.Item = objDetail.Item_obj.Item;
				objDetail.Description = objDetail.Item_obj.Description;
				objDetail.UMID = objDetail.Item_obj.UMID;
				objDetail.Serialized = objDetail.Item_obj.Serialized;
				if(objDetail.Serialized)
					objDetail.SerialNumber = "?????????";
				objDetail.UM = CoConnection.Instance.IC.Units[objDetail.UMID].TextID;
				objDetail.Quantity = (objSODetail.Quantity * objItemMaterial.Quantity);
				objDetail.BillQuantity = objDetail.Quantity;
				objDetail.ShipQuantity = objDetail.Quantity;
				objDetail.Stocked = objDetail.Item_obj.InventoryCodeID == Basic.IDNull ? false : true;

 				objDetail.PriceManager.SetInfo(objDetail.ItemID, "", lPriceLevelID, objDetail.ConvFactor, objDetail.Quantity, objSOOrder.CustomerID, objSOOrder.TransDate);
				objDetail.Price = objDetail.PriceManager.ComputePrice();
				objDetail.RollUpPrice = true;
				objDetail.DisplayPrice = objDetail.Price;
				objDetail.TaxFlagID = objDetail.Item_obj.TaxFlagID;
				objDetail.TaxFlag = objDetail.Item_obj.TaxFlag;
				objDetail.Canceled = 0;
				objDetail.BackOrdered = 0;
				objDetail.EquipmentID = Basic.IDNull;
				objDetail.ContractID = Basic.IDNull;
				objDetail.Bill = true; 
				objDetail.DeptID = objSODetail.DeptID;

				objDetail.ComponentIdentifier = i + 1;
				UnSplitDetails.Add((CoSOFulfillDetail)objDetail.Clone());
				// A serialized component with a quantity beyond ±1 becomes one line per unit, each
				// keeping the sign. For example, kit quantity 2 and material quantity 3 give six
				// lines of 1. The unsplit clone taken above keeps the full quantity.
				if(objDetail.Serialized && Math.Abs(objDetail.Quantity) > 1)
				{
					//if the fulfillment detail Quantity is 2 => 2 lines of quantity 1 each get created
					//again these serialized lines get created only if the fulfillment detail is serialized and qty > 1
					int intQtyDirection = (objDetail.Quantity<0) ? -1:1;
					double dblQuantity = Math.Abs(objDetail.Quantity);
					objDetail.Quantity = intQtyDirection;
					objDetail.BillQuantity = objDetail.Quantity;
					objDetail.ShipQuantity = objDetail.Quantity;
					for(double j=0; j<dblQuantity;j++)
					{
						objDetail.KitComponentQuantity = 1;
						CoSOFulfillDetail objSplitDetail = (CoSOFulfillDetail)objDetail.Clone();
						objSODetail.KitComponents.Add(objSplitDetail);
						objSubItems.Add(objSplitDetail);
					}
				}
				else
				{
					objSODetail.KitComponents.Add(objDetail);
					objSubItems.Add(objDetail);
				}
			}

			bool blnIsNIKitTrackable = Core.GetRegValueEZBool(Core.REG_SUBKEY_ENUM.AUTO, "EnabledNonInventoryKitTrackingSales");
			objSODetail.TrackKitDiscount = blnIsNIKitTrackable;

			// Prices come from the unsplit clones, so a split serialized component is counted once
			// with its full per-kit quantity.
			double dblDisplayPriceSum = 0;
			double dblParentKitPrice = (double)objSODetail.Price;
			for(int i = 0; i < UnSplitDetails.Count; i++)
			{
				// The sum of component prices times per-kit quantity. A zero sum gives zero
				// weightings below.
				dblDisplayPriceSum = dblDisplayPriceSum + ((double)UnSplitDetails[i].Price *  UnSplitDetails[i].KitComponentQuantity);
			}

			// With tracking on, the parent keeps its quoted price for display, and its own price
			// becomes whatever the components leave over. For example, a 100.00 kit whose
			// components sum to 60.00 is priced at 40.00.
			if(blnIsNIKitTrackable)
			{
				//Set the parent kit to the display price
				objSODetail.DisplayPrice = objSODetail.Price;
				//New price of parent
				objSODetail.Price = (currency)(dblParentKitPrice - dblDisplayPriceSum);
			}
			else
			{
				// Without tracking, each component is weighted by its share of the component price
				// sum. For example, components at 10 and 30 each with quantity 1 get 0.25 and
				// 0.75. Split serialized lines are further divided by the kit quantity, so their
				// weights add up to the component's share. The parent price is then whatever
				// DistributePriceToKitComponents returns.
				objSODetail.DisplayPrice = objSODetail.Price;
				//Only track either serialized or nonserialized
				for(int i = 0; i < objSubItems.Count; i++)
				{
					objSubItems[i].KitComponentWeighting = (dblDisplayPriceSum == 0) ? 0 : ((double)objSubItems[i].Price * objSubItems[i].KitComponentQuantity) / dblDisplayPriceSum / (objSubItems[i].Serialized ? objSODetail.Quantity : 1);
				}
				for(int i = 0; i < UnSplitDetails.Count; i++)
				{
					UnSplitDetails[i].KitComponentWeighting = (dblDisplayPriceSum == 0) ? 0 : ((double)UnSplitDetails[i].Price * UnSplitDetails[i].KitComponentQuantity) / dblDisplayPriceSum;
				}
				//Price of the Parent Kit is the actual selling price
				objSODetail.Price = objSODetail.DistributePriceToKitComponents(objSODetail.DisplayPrice, objSODetail.Discount);

			}
			return objSubItems;
		}

		/// <summary>
		/// Non-serialized components are rescaled from this kit line's quantities. Serialized ones
		/// keep their unit quantities. For every component, any gap between its line totals and its
		/// bin totals is added to its first bin. For example, a component of 6 with bins 4 and 1
		/// ends with its first bin at 5.
		/// </summary>
		public override void UpdateKittingSubcomponentQuantities()
		{
			double dblSumOfQuantity;
			double dblSumOfBillQuantity;
			double dblSumOfShipQuantity;
			foreach(CoSOFulfillDetail objItem in KitComponents)
			{
				//Adjust the quantity, bill and ship quantities of the kit components (not needed for serialized)
				if(!objItem.Serialized)
				{
					objItem.Quantity = this.Quantity * objItem.KitComponentQuantity;
					objItem.BillQuantity = this.BillQuantity * objItem.KitComponentQuantity;
					objItem.ShipQuantity = this.ShipQuantity * objItem.KitComponentQuantity;
				}
				//Work through the line of the fulfillment details bin--make sure the total quantity, total bill and total ship
				//match exactly the quantity, bill and ship quantity. If not, add the difference to the first bin.
				dblSumOfQuantity = 0; dblSumOfBillQuantity = 0; dblSumOfShipQuantity = 0;
				// Components without bins are skipped, so their gap is not absorbed anywhere.
				if(objItem.Bins.Count > 0)
				{
					for(int i = 0; i < objItem.Bins.Count; i++)
					{
						CoICDetailBin objCurrentBin = objItem.Bins[i];
						dblSumOfQuantity = dblSumOfQuantity + objCurrentBin.Quantity;
						dblSumOfBillQuantity = dblSumOfBillQuantity + objCurrentBin.BillQuantity;
						dblSumOfShipQuantity = dblSumOfShipQuantity + objCurrentBin.ShipQuantity;
					}
					//If the difference is now zero, then all's good, otherwise add the difference to the first bin
					objItem.Bins[0].Quantity = objItem.Bins[0].Quantity+ objItem.Quantity - dblSumOfQuantity;
					objItem.Bins[0].BillQuantity = objItem.Bins[0].BillQuantity + objItem.BillQuantity - dblSumOfBillQuantity;
					objItem.Bins[0].ShipQuantity = objItem.Bins[0].ShipQuantity + objItem.ShipQuantity - dblSumOfShipQuantity;
				}
			}
		}

		public void SetParentCollectionObject(CoSOFulfillDetails objParentCollection)
		{
			_objParentCollection = objParentCollection;
		}

		public CoSOFulfillDetail CoreChargeItem(int iCustomerID, int iPriceLevelID, int iSalesRepID, System.DateTime dtTransDate, ref string sMessage)
		{
			return CoreChargeItem(iCustomerID, iPriceLevelID, iSalesRepID, dtTransDate, ref sMessage, 0);
		}

		/// <summary>
		/// Builds the core charge line once and caches it. This happens only for returnable items
		/// that name a core charge item. The charge copies this line's quantities and ship-to, is
		/// priced through its own price manager, carries no discount and is not stocked. When the
		/// core item has no sales code or has an inventory code, sMessage explains why and null is
		/// returned without caching.
		/// </summary>
		public CoSOFulfillDetail CoreChargeItem(int iCustomerID, int iPriceLevelID, int iSalesRepID, System.DateTime dtTransDate, ref string sMessage, int iLineNumberOffset)
		{
			sMessage = "";
			if (_oCoreChargeItem == null)
			{
				//Cache
				if (Item_obj.Returnable && Item_obj.CoreChargeItemID != Basic.IDNull) 
				{
					_oCoreChargeItem = new CoSOFulfillDetail();
					// The line number is the parent collection's next number plus the offset, so
					// callers adding several core lines in one pass can keep them distinct.
					_oCoreChargeItem.LineNumber = (_objParentCollection.NextLineNumberInt + iLineNumberOffset).ToString();
					_oCoreChargeItem.ItemID = Item_obj.CoreChargeItemID;
					_oCoreChargeItem.ConvFactor = 1;
					// The item code in parentheses is appended only when the core item's
					// description contains neither this line's description nor its item code,
					// ignoring case. For example, "CORE DEPOSIT" for item ABC becomes "CORE
					// DEPOSIT (ABC)". IndexOf with an empty string returns 0, so an empty
					// description counts as contained and gets no suffix.
					if (_oCoreChargeItem.Item_obj.Description.ToUpper().IndexOf(Description.ToUpper()) == -1 && 
						_oCoreChargeItem.Item_obj.Description.ToUpper().IndexOf(Item.ToUpper()) == -1)
						_oCoreChargeItem.Description = _oCoreChargeItem.Item_obj.Description + " (" + Item + ")";
					else
						_oCoreChargeItem.Description = _oCoreChargeItem.Item_obj.Description ;
					_oCoreChargeItem.UMID = _oCoreChargeItem.Item_obj.UMID;
					_oCoreChargeItem.UM = CoConnection.Instance.IC.Units[_oCoreChargeItem.UMID].TextID;
					_oCoreChargeItem.Quantity = Quantity;
					_oCoreChargeItem.BillQuantity = BillQuantity;
					_oCoreChargeItem.ShipQuantity = ShipQuantity;
					_oCoreChargeItem.Stocked = false;
					_oCoreChargeItem.PriceManager.SetInfo(_oCoreChargeItem.ItemID, "", iPriceLevelID, _oCoreChargeItem.ConvFactor, _oCoreChargeItem.Quantity, iCustomerID, dtTransDate );
					_oCoreChargeItem.Price = _oCoreChargeItem.PriceManager.ComputePrice();
					_oCoreChargeItem.DisplayPrice = _oCoreChargeItem.Price;
					_oCoreChargeItem.Discount = 0;
					_oCoreChargeItem.TaxFlagID = _oCoreChargeItem.Item_obj.TaxFlagID;
					_oCoreChargeItem.TaxFlag = _oCoreChargeItem.Item_obj.TaxFlag;
					_oCoreChargeItem.ShipTo = ShipTo;
					_oCoreChargeItem.Canceled = 0;
					_oCoreChargeItem.BackOrdered = 0;
					_oCoreChargeItem.EquipmentID = Basic.IDNull;
					_oCoreChargeItem.ContractID = Basic.IDNull;
					_oCoreChargeItem.Bill = true;

					if (_oCoreChargeItem.Item_obj.SalesCodeID == Basic.IDNull || _oCoreChargeItem.Item_obj.InventoryCodeID != Basic.IDNull)
					{
						sMessage = Strings.MessageStringGet( ME_NAME, "NoSalesCodeHasInventoryCode", Item_obj.Item, Item_obj.Description, _oCoreChargeItem.Item_obj.Item, _oCoreChargeItem.Description );					
						_oCoreChargeItem = null;
						return _oCoreChargeItem;
					}
					
					_oCoreChargeItem.SetDetailGLInfo("I");
					
					// Cost is taken from the item only when costing on non-inventory sales items
					// is enabled and the sales code has a cost-of-goods-applied account. The
					// extended cost is rounded to cents.
					if(CoDBUtilities.ClientRegistry.EnableCostingOnNonInventorySalesItems && _oCoreChargeItem.Item_obj.SalesCode.CostOfGoodsAppliedGLID != Basic.IDNull)
					{
						_oCoreChargeItem.UnitCost = _oCoreChargeItem.Item_obj.Cost;
						_oCoreChargeItem.Cost = Math.Round(_oCoreChargeItem.UnitCost * _oCoreChargeItem.Quantity, 2);
					}

					// Out costs are forced to recalculate, so the new line fetches its own rate.
					_oCoreChargeItem.CalcOutCosts(iSalesRepID, dtTransDate, true);
				}
			}
			return _oCoreChargeItem;
		}
	}
}
