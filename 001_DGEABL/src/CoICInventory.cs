/*
 * Loads an item's stock picture for a warehouse and exposes it in three lazily built views. Load
 * runs the IC_InvLocation procedure: the first result set fills the header properties, and the
 * second becomes Locations, one CoICInventoryDetail per row. BinTempAvailableQuantities is
 * computed from Locations on first access, and each successful Load resets it. Layers are queried
 * separately on first access, ordered by the CostMethod read from system configuration.
 * QuickInventoryCheck is a standalone query that neither reads nor changes instance state.
 */
using System;
using System.Collections.Generic;
using DG.DB;
using DG.DB.Attributes;
using DG.DB.Utils;

namespace DG.EA.BL
{
	/// <summary>This is a busines Layer class used for representing the
	/// item inventory detail.</summary>
	public class CoICInventory
	{
		#region CoICLayer class

		/// <summary>
		/// One cost layer row, filled by LoadLayers from ICLayers joined to its cost pool and
		/// source transaction type.
		/// </summary>
		public class CoICLayer
		{
			[SQLField("Date")]
			public DateTime Date			{get;set;}
			[SQLField("Quantity")]
			public double Quantity			{get;set;}
			[SQLField("Cost")]
			public currency Cost				{get;set;}
			[SQLField("TotalCost")]
			public currency TotalCost		{get;set;}
			[SQLField("CostPool")]
			public string CostPool			{get;set;}
			[SQLField("Reference", true)]
			public string Reference			{get;set;}
            [SQLField("TransactionType", true)]
            public string TransactionType   {get;set;}
		}
		#endregion

		/// <summary>
		/// Starts empty. A successful Load replaces it with the rows of the procedure's second
		/// result set, and a failed Load empties it through Clear.
		/// </summary>
		public List<CoICInventoryDetail> Locations = new List<CoICInventoryDetail>();

        private List<CoICLayer> _Layers;
        /// <summary>
        /// Loaded on first access. If CostMethod is neither LIFO nor FIFO, LoadLayers assigns
        /// nothing, so this returns null and every later access runs LoadLayers again.
        /// </summary>
        public List<CoICLayer> Layers
        {
            get
            {
                if (_Layers == null)
                    LoadLayers();
                return _Layers;
            }
        }

        private Dictionary<int, double> _BinTempAvailableQuantities = null;
        /// <summary>
        /// Built once per bin from Locations. The first row seen for a bin contributes Quantity
        /// minus BinAllocatedQty, and later rows for the same bin add only their Quantity, so the
        /// allocation is subtracted once, using the first row's value. For example, rows for bin 5
        /// with quantities 3 and 2 and an allocation of 4 on the first row give 3 - 4 + 2 = 1. The
        /// same dictionary instance is returned each time, so changes callers make to it persist
        /// until TempBinAvailableQtyReset or the next Load.
        /// </summary>
        public Dictionary<int, double> BinTempAvailableQuantities
        {
            get
            {
                if (_BinTempAvailableQuantities == null)
                {
                    _BinTempAvailableQuantities = new Dictionary<int, double>();
                    foreach (CoICInventoryDetail LocationInfo in Locations)
                    {
                        if (!_BinTempAvailableQuantities.ContainsKey(LocationInfo.BinID))
                            _BinTempAvailableQuantities.Add(LocationInfo.BinID, LocationInfo.Quantity - LocationInfo.BinAllocatedQty);
                        else
                            _BinTempAvailableQuantities[LocationInfo.BinID] += LocationInfo.Quantity;
                    }
                }
                return _BinTempAvailableQuantities;
            }
        }

		/// <summary>
		/// Starts as Basic.IDNull. Load sets it before querying, and Clear sets it to 0 when the
		/// query fails.
		/// </summary>
		private int _iItemID = Basic.IDNull;
		public int ItemID
		{
			get{return _iItemID;}
		}
		private int _iWarehouseID = Basic.IDNull;
		public int WarehouseID
		{
			get{return _iWarehouseID;}
		}

		/// <summary>
		/// Must be set before Load to take effect. When it is non-empty, Load wraps it in
		/// parentheses, passes it as the branch list with filter mode 0, and ignores
		/// Core.FilterByBranches.
		/// </summary>
		private string _strCustomBranchFilter = string.Empty;
		public string CustomBranchFilter
		{
			get{return _strCustomBranchFilter;}
			set{_strCustomBranchFilter = value;}
		}

		#region Persistant attributes
		[SQLField("Item")]
		public string Item					{get;set;}
		
		[SQLField("PrefMfgNumber")]
		public string PrefMfgNumber			{get;set;}
		
		[SQLField("Serialized")]
		public bool Serialized				{get;set;}
		
		[SQLField("UM")]
		public string UM					{get;set;}
		
		[SQLField("AvgCost")]
		public currency AvgCost				{get;set;}
		
		[SQLField("OnHandCost")]
		public currency OnHandCost			{get;set;}
		
		[SQLField("StandardQty")]
		public double StandardQty			{get;set;}
		
		[SQLField("OnHandQty")]
		public double OnHandQty				{get;set;}
		
		[SQLField("Allocated")]
		public double AllocatedQty			{get;set;}

        [SQLField("BackOrdered")]
        public double BackOrderedQty        { get; set; }

        [SQLField("Ordered")]
        public double OrderedQty            { get; set; }

		/// <summary>
		/// Not persisted. It is derived from StandardQty rather than OnHandQty, so StandardQty 10
		/// with AllocatedQty 4 gives 6.
		/// </summary>
		public double AvailableQty			{get{return StandardQty - AllocatedQty;}}
		
		[SQLField("UnavailableQty")]
		public double UnavailableQty		{get;set;}
		
		[SQLField("DefectiveQty")]
		public double DefectiveQty			{get;set;}
			
		[SQLField("IsHost")]
		public bool IsHost					{get;set;}
		
		[SQLField("IsAccessory")]
		public bool IsAccessory				{get;set;}

		[SQLField("OEMNumber")]
		public string OEMNumber				{get;set;}
		#endregion 

		

        /// <summary>
        /// Sums the inventory rows for one item, bin and warehouse and subtracts the bin's
        /// Allocated plus PendingAllocated. If there is no ICItemBins row, or either value is null,
        /// the sum is null and COALESCE subtracts 0. For example, rows of 5 and 3 with Allocated 2
        /// and PendingAllocated 1 give 8 - 3 = 5.
        /// </summary>
        public double QuickInventoryCheck(int iItemID, int iBinID, int iWarehouseID)
        {
            SQLString sSQL = new SQLString();
            sSQL.Append(@"
SELECT SUM(inv.Quantity)-COALESCE(ibin.Allocated+ibin.PendingAllocated,0) AS [AvailableBinQuantity]
FROM ICInventory inv
	LEFT JOIN ICItemBins ibin ON inv.ItemID = ibin.ItemID AND inv.BinID = ibin.BinID
WHERE inv.ItemID  = [@ItemID] AND inv.BinID =  [@BinID] AND inv.WarehouseID =  [@WarehouseID]
GROUP BY ibin.Allocated, ibin.PendingAllocated");
            sSQL.addInt("@ItemID", iItemID);
            sSQL.addInt("@BinID", iBinID);
            sSQL.addInt("@WarehouseID", iWarehouseID);
            return Connection.GetSingleDBValueNZDouble(sSQL.getSQLString());
        }

        /// <summary>
        /// Uses no serial or stock-type filters, an IDNull group reservation, warehouse flag 63,
        /// bin flag 1, host and accessories hidden, and full header info.
        /// </summary>
        public void Load(int iItemID, int iWarehouseID, string sDefaultBinTranType)
        {
            Load(iItemID, iWarehouseID, "", "", "", Basic.IDNull, "", 63, 1, false, true, sDefaultBinTranType);
        }
        /// <summary>
        /// Item and warehouse IDs are stored before the query runs, and the warehouse ID is also
        /// passed as the specific warehouse. Parameters are bound by name, so the order of the add
        /// calls does not have to match the procedure's argument order.
        /// </summary>
        public void Load(int iItemID, int iWarehouseID, string sSerialNumbersToExclude, string sSerialNumberStatusExclude, string sSerialNumberLinkedTransactionNumberInclude, int iGroupReservationIDToInclude, string sStockTypeIDsToInclude, int iWarehouseProtectionFlag, int iBinProtectionFlag, bool bShowHostAndAccessories, bool bQueryFullHeaderInfo, string sDefaultBinTranType)
        {
            _iItemID = iItemID;
            _iWarehouseID = iWarehouseID;
            SQLString sSQL = new SQLString();
            sSQL.Append("Execute IC_InvLocation [@vi_ItemID], [@vs_SerialNumbersToExclude], [@vs_SerialNumberStatusExclude], [@vs_SerialNumberLinkedTransactionNumberInclude], [@vi_GroupReservationIDToInclude], [@vs_StockTypeIDsToInclude], [@vi_WarehouseProtectionFlag], [@vi_BinProtectionFlag], [@vs_BranchIDs], [@vi_SpecificWarehouseID], [@vb_ShowHostAndAccessories], [@vb_QueryFullHeaderInfo], [@vs_DefaultBinTranType], [@vi_BranchFilterMode]");
            sSQL.addInt("@vi_ItemID", _iItemID);
            sSQL.addString("@vs_SerialNumbersToExclude", sSerialNumbersToExclude);
            sSQL.addString("@vs_SerialNumberStatusExclude", sSerialNumberStatusExclude);
            sSQL.addString("@vs_SerialNumberLinkedTransactionNumberInclude", sSerialNumberLinkedTransactionNumberInclude);
            sSQL.addInt("@vi_GroupReservationIDToInclude", iGroupReservationIDToInclude);
            sSQL.addString("@vs_StockTypeIDsToInclude", sStockTypeIDsToInclude);
            sSQL.addInt("@vi_WarehouseProtectionFlag", iWarehouseProtectionFlag);
            sSQL.addInt("@vi_BinProtectionFlag", iBinProtectionFlag);
            sSQL.addInt("@vi_SpecificWarehouseID", iWarehouseID);
            sSQL.addString("@vs_DefaultBinTranType", sDefaultBinTranType);

			//calc branch filter
			if(_strCustomBranchFilter.Length > 0)
			{	
				sSQL.addString("@vs_BranchIDs","(" + _strCustomBranchFilter + ")");
				sSQL.addInt("@vi_BranchFilterMode",0);
			}
			else
			{
				// Without a custom filter, the cached branch list is sent with mode 1 when branch
				// filtering is on. Otherwise an empty list is sent with mode 0.
				if(Core.FilterByBranches)
				{
					sSQL.addString("@vs_BranchIDs",Core.Cache.BranchIDList);
					sSQL.addInt("@vi_BranchFilterMode",1);
				}
				else
				{
					sSQL.addString("@vs_BranchIDs","");
					sSQL.addInt("@vi_BranchFilterMode",0);
				}
			}
			
			sSQL.addBool("@vb_ShowHostAndAccessories",bShowHostAndAccessories);
            sSQL.addBool("@vb_QueryFullHeaderInfo", bQueryFullHeaderInfo);

            Results rs = null;
            // On success the reader is positioned on the header result set. On failure all state
            // is reset through Clear.
            if (Connection.ExecuteSQLStringWithRs(sSQL, out rs))
            {
                // With full header info, every SQLField property is mapped. Otherwise only these
                // four are assigned, and the other header properties keep whatever values they
                // held before.
                if (bQueryFullHeaderInfo)
                    Persistance.Load(this, rs);
                else
                {
                    Item = rs.FieldValueString("Item");
                    OEMNumber = rs.NZFieldValueString("OEMNumber");
                    PrefMfgNumber = rs.NZFieldValueString("PrefMfgNumber");
                    Serialized = rs.FieldValueBool("Serialized");
                }

                // Advances to the second result set, which holds the location rows. The header
                // must be read before this call.
                rs.NextResults();
                Locations = Persistance.LoadList<CoICInventoryDetail>(rs);
				// Forces the bin quantities to be recomputed from the newly loaded Locations.
				TempBinAvailableQtyReset();

            }
            else
                Clear();
			// Called on both the success and failure paths.
			Connection.CloseResults(rs);
        }

		public void TempBinAvailableQtyReset()
		{
			_BinTempAvailableQuantities = null;
		}

        /// <summary>
        /// Resets the cached cost method so the next access rereads configuration. It also discards
        /// layers, empties Locations and the bin dictionary, then clears the mapped persistent
        /// properties.
        /// </summary>
        private void Clear()
        {
            _iItemID = 0;
            _sCostMethod = null;
            if (_Layers != null)
            {
                _Layers.Clear();
                _Layers = null;
            }
            Locations.Clear();
			_BinTempAvailableQuantities = null;

            DG.DB.Persistance.Clear(this);
        }

        private string _sCostMethod;
        /// <summary>
        /// Read from system configuration once and cached until Clear. LoadLayers compares it with
        /// "LIFO" and "FIFO" using case-sensitive string equality.
        /// </summary>
        public string CostMethod
        {
            get
            {
                if (_sCostMethod == null)
                    _sCostMethod = Core.GetRegValueEZString(DG.DB.Utils.Core.REG_SUBKEY_ENUM.sksSystemConfiguration, "CostMethod");

                return _sCostMethod;
            }
        }

        /// <summary>
        /// Filters by item only; WarehouseID is not applied. Because the query ends with ORDER BY
        /// l.Date, appending DESC for LIFO puts the newest layers first, while ASC for FIFO puts
        /// the oldest first.
        /// </summary>
        private void LoadLayers()
        {
            if (_Layers != null)
                _Layers.Clear();

            if (CostMethod == "LIFO" || CostMethod == "FIFO")
            {
                SQLString oSQL = new SQLString();
                oSQL.Append(@"
SELECT 
    l.Date,
    l.Quantity,
    l.Cost,
    l.TotalCost,
    cp.CostPool,
    l.SourceReference [Reference],
    tt.TransactionType
FROM ICLayers l 
    INNER JOIN ICCostPools cp ON cp.CostPoolID = l.CostPoolID 
    LEFT JOIN ShTransactionTypes tt ON tt.TransactionTypeID = SourceTransactionTypeID
WHERE l.Itemid = [@ItemID]
ORDER BY l.Date ");
                oSQL.addInt("@ItemID", _iItemID);
                if (CostMethod == "LIFO")
                    oSQL.Append(" DESC ");
                else
                    oSQL.Append(" ASC ");

                _Layers = Persistance.LoadList<CoICLayer>(oSQL);
            }
        }

        #region CoICInventoryDetail

        /// <summary>
        /// One location row from the second result set of IC_InvLocation. Besides the properties,
        /// the mapping also fills the public PickOrder field and the private receipt date field.
        /// </summary>
        public class CoICInventoryDetail
        {
            [SQLField("BinPickOrder")]
            public int		    PickOrder;
            
            [SQLField("ReceiptDate", true)]
            private DateTime _dtReceiptDate;
            
        	[SQLField("LookupID")]
			public int			LookupID					{get;set;}

			[SQLField("ItemID")]
			public int			ItemID						{get;set;}

			[SQLField("StockTypeID")]
			public int			StockTypeID					{get;set;}

			[SQLField("WarehouseTypeID")]
			public int			WarehouseTypeID				{get;set;}

			[SQLField("WarehouseType")]
			public string		WarehouseType				{get;set;}

			[SQLField("WarehouseID")]
			public int			WarehouseID					{get;set;}

			[SQLField("Warehouse")]
			public string		Warehouse					{get;set;}

			[SQLField("WarehouseDescription")]
			public string		WarehouseDescription		{get;set;}

			[SQLField("BinID")]
			public int			BinID						{get;set;}

			[SQLField("Bin")]
			public string		Bin							{get;set;}

			[SQLField("BinDescription")]
			public string		BinDescription				{get;set;}

			[SQLField("Quantity")]
			public double		Quantity					{get;set;}

			[SQLField("Picketed", true)]
			public double		Picketed					{get;set;}

			[SQLField("IsItemDefaultBin")]
			public bool			IsItemDefaultBin			{get;set;}

			[SQLField("IsWarehouseDefaultBin")]
			public bool			IsWarehouseDefaultBin		{get;set;}

			[SQLField("SerialNumber")]
			public string		SerialNumber				{get;set;}

			[SQLField("WarehouseAvailable")]
			public double		WarehouseAvailableQty		{get;set;}

			[SQLField("BinAllocated")]
			public double		BinAllocatedQty				{get;set;}

			[SQLField("Cost")]
			public currency		Cost						{get;set;}

			[SQLField("SubStatus", true)]
			public string		SubStatus					{get;set;}

			[SQLField("tvFields")]
			public string		tvFields					{get;set;}

			/// <summary>
			/// Returns only the date part of the mapped receipt date, so any time of day is
			/// dropped.
			/// </summary>
			public DateTime ReceiptDate{get{return _dtReceiptDate.Date;}}

            [SQLField("ConvFactor")]
            public double ConvFactor { get; set; }

            [SQLField("UM")]
            public string UM { get; set; }
            
			[SQLField("EquipmentID",true)]
			public int			EquipmentID					{get;set;}

			[SQLField("EquipmentNumber",true)]
			public string		EquipmentNumber				{get;set;}

			[SQLField("Status",true)]
			public string		Status						{get;set;}

			[SQLField("Condition",true)]
			public string		Condition					{get;set;}

			[SQLField("MeterReadingDisplay",true)]
			public double		MeterReadingDisplay			{get;set;}

			[SQLField("LocationName",true)]
			public string		LocationName				{get;set;}

			[SQLField("CustomerName",true)]
			public string		CustomerName				{get;set;}

			[SQLField("LinkedTransactionNumber",true)]
			public string		LinkedTransactionNumber		{get;set;}

			[SQLField("SubComponentID",true)]
			public int			SubComponentID				{get;set;}

			[SQLField("HostEquipmentID",true)]
			public int			HostEquipmentID				{get;set;}

			[SQLField("HostOrSubComponentSerialNumber",true)]
			public string		HostOrSubComponentSerialNumber{get;set;}

			[SQLField("HostOrSubComponentItem",true)]
			public string		HostOrSubComponentItem		{get;set;}

			[SQLField("HostOrSubComponentItemDesc",true)]
			public string		HostOrSubComponentItemDesc	{get;set;}

			[SQLField("HostOrSubComponentQuantity",true)]
			public string		HostOrSubComponentQuantity	{get;set;}

			[SQLField("IsAnAssembledBin",true)]
			public bool			IsAnAssembledBin			{get;set;}
        }
        #endregion 	
    }
}
