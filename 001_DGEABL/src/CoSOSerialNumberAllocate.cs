/*
 * A plain property holder, collectable through ICoCollectable, that describes one serial number
 * for allocation. It covers the item, the warehouse and bin with their descriptions and IDs,
 * equipment, condition, status, received date and a lock flag.
 */
using System;
using DG.Utils;
using DG.DB;
using DG.Exceptions;
using DG.Environment;

namespace DG.EA.BL
{
	public class CoSOSerialNumberAllocate : ICoCollectable
    {
        private const string ME_NAME = "CoSOSerialNumberAllocate";

        #region Properties
        public Int32 SerialNumberID { get; set; } = 0;
        public string Item { get; set; } = string.Empty;
        public string SerialNumber { get; set; } = string.Empty;
        public string Warehouse { get; set; } = string.Empty;
        public string Bin { get; set; } = string.Empty;
        public string Equipment { get; set; } = string.Empty;
        public string Condition { get; set; } = string.Empty;
        public string Status { get; set; } = string.Empty;
        /// <summary>
        /// LineNumber is a string that defaults to "0".
        /// </summary>
        public string LineNumber { get; set; } = "0";
        public string WarehouseDesc { get; set; } = string.Empty;
        public string BinDesc { get; set; } = string.Empty;
        public Int32 BinLineNumber { get; set; } = 0;
        public DateTime ReceivedDate { get; set; } = DG.DB.Utils.Basic.DateNull;
        public bool LockedSN { get; set; } = false;
        /// <summary>
        /// BaseTypeID defaults to 1, unlike the other IDs, which default to 0.
        /// </summary>
        public Int32 BaseTypeID { get; set; } = 1;
        public Int32 BinID { get; set; } = 0;
        public Int32 WarehouseID { get; set; } = 0;
        #endregion
    }
}
