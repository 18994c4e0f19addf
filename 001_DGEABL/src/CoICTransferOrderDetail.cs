/*
 * Holds one transfer order line. Load fills it from a result row that already carries item,
 * warehouse and bin names and an on-hand quantity, and records the open quantity and warehouse as
 * an allocation baseline. LoadFromRequestDetailObject fills a new, unsaved line from a request
 * line. Two on-hand lookups sum ICInventory for the item in a warehouse, each caching its result
 * under the item and warehouse it was computed for. QMode selects between the regular and ICQ
 * table names.
 */
using System;
using DG.DB;
using DG.DB.Utils;
using DG.Utils;

namespace DG.EA.BL
{
    #region CLASS CoICTransferOrderDetail

    /// <summary>
    /// Implements CoICTransferOrderDetail
    /// </summary>
    [System.Runtime.InteropServices.ProgId("CoICTransferOrderDetail_NET.CoICTransferOrderDetail")]
    public class CoICTransferOrderDetail : ICoCollectable
    {
        #region private declarations
        private const string ME_NAME = "CoICTransferOrderDetail";
        private bool _bQMode;
        /// <summary>
        /// Key of the last OnHandQtyByWarehouse query. Both start at 0, so a line with ItemID 0 and
        /// WarehouseID 0 returns the cached 0 without querying.
        /// </summary>
        private int OnHandQtyByWarehouse_lLastItemID;
        private int OnHandQtyByWarehouse_lLastWarehouseID;
        private double OnHandQtyByWarehouse_dblOnHandQty;
        /// <summary>
        /// Separate cache for get_OnHandQtyBySourceWarehouse, keyed on the warehouse passed in.
        /// </summary>
        private int lLastItemID_get_OnHandQtyBySourceWarehouse;
        private int lLastWarehouseID_get_OnHandQtyBySourceWarehouse;
        private double dblOnHandQty_get_OnHandQtyBySourceWarehouse;
        #endregion

        #region public properties
        /// <summary>
        /// Method DetailID
        /// </summary>
        public int DetailID
        {
            get;
            set;
        }

        /// <summary>
        /// Method ItemID
        /// </summary>
        public int ItemID
        {
            get;
            set;
        }

        /// <summary>
        /// Method Item
        /// </summary>
        public string Item
        {
            get;
            set;
        } = string.Empty;

        /// <summary>
        /// Method ItemDesc
        /// </summary>
        public string ItemDesc
        {
            get;
            set;
        } = string.Empty;

        /// <summary>
        /// Method Quantity
        /// </summary>
        public double Quantity
        {
            get;
            set;
        }

        /// <summary>
        /// Method Canceled
        /// </summary>
        public double Canceled
        {
            get;
            set;
        }

        /// <summary>
        /// Method Transfered
        /// </summary>
        public double Transfered
        {
            get;
            set;
        }

        /// <summary>
        /// Method Picketed
        /// </summary>
        public double Picketed
        {
            get;
            set;
        }

        /// <summary>
        /// Method QMode
        /// </summary>
        public bool QMode
        {
            set
            {
                _bQMode = value;
            }
        }

        /// <summary>
        /// Method UM
        /// </summary>
        public string UM
        {
            get
            {
                return _strUM;
            }
            set
            {
                // Keeps at most the first four characters, so EACHX becomes EACH; a shorter value
                // is kept whole.
                _strUM = value.Substring(0, System.Math.Min(value.Length, 4));
            }
        }

        /// <summary>
        /// Method WarehouseID
        /// </summary>
        public int WarehouseID
        {
            get;
            set;
        }

        /// <summary>
        /// Method Warehouse
        /// </summary>
        public string Warehouse
        {
            get;
            set;
        } = string.Empty;

        /// <summary>
        /// Method WarehouseDesc
        /// </summary>
        public string WarehouseDesc
        {
            get;
            set;
        } = string.Empty;

        /// <summary>
        /// Method BinID
        /// </summary>
        public int BinID
        {
            get;
            set;
        }

        /// <summary>
        /// Method Bin
        /// </summary>
        public string Bin
        {
            get;
            set;
        } = string.Empty;

        /// <summary>
        /// Method BinDesc
        /// </summary>
        public string BinDesc
        {
            get;
            set;
        } = string.Empty;

        /// <summary>
        /// Method RequestID
        /// </summary>
        public int RequestID
        {
            get;
            set;
        }

        /// <summary>
        /// Method RequestDetailID
        /// </summary>
        public int RequestDetailID
        {
            get;
            set;
        }

        /// <summary>
        /// Method SOID
        /// </summary>
        public int SOID
        {
            get;
            set;
        }

        /// <summary>
        /// Method CallID
        /// </summary>
        public int CallID
        {
            get;
            set;
        }

        /// <summary>
        /// Method SODetailBinID
        /// </summary>
        public int SODetailBinID
        {
            get;
            set;
        }

        /// <summary>
        /// Method CallMaterialBinID
        /// </summary>
        public int CallMaterialBinID
        {
            get;
            set;
        }

        /// <summary>
        /// Method _strUM
        /// </summary>
        public string _strUM
        {
            // Backing value for UM. Both loaders write it directly, so loaded values skip the
            // four-character cut.
            get;
            set;
        } = string.Empty;

        /// <summary>
        /// Method OrigDBAllocated
        /// </summary>
        public double OrigDBAllocated
        {
            get
            {
                // The baseline counts only while the line stays in the warehouse it was loaded
                // from. Example: loaded with 5 open in warehouse 7, it returns 5; after
                // WarehouseID changes to 8, it returns 0.
                if (WarehouseID == _lOrigDBWarehouseID)
                {
                    return _dblOrigDBAllocated;
                }
                else
                {
                    return 0;
                }
            }
            set
            {
                _dblOrigDBAllocated = value;
            }
        }

        /// <summary>
        /// Method OrigDBWarehouseID
        /// </summary>
        public int OrigDBWarehouseID
        {
            get
            {
                return _lOrigDBWarehouseID;
            }
            set
            {
                _lOrigDBWarehouseID = value;
            }
        }

        /// <summary>
        /// Method DBAllocated
        /// </summary>
        public double DBAllocated
        {
            get
            {
                // Same as OrigDBAllocated, including the 0 after a warehouse change.
                return OrigDBAllocated;
            }
        }

        /// <summary>
        /// Method OnHandQtyByWarehouse
        /// </summary>
        public double OnHandQtyByWarehouse
        {
            get
            {
                // Queries only when ItemID or WarehouseID differs from the last query. With
                // WarehouseID 0 or less, no query runs, the cache key is left as it was and the
                // last cached sum is returned.
                if (ItemID != OnHandQtyByWarehouse_lLastItemID || WarehouseID != OnHandQtyByWarehouse_lLastWarehouseID)
                {
                    if (WarehouseID > 0)
                    {
                        OnHandQtyByWarehouse_dblOnHandQty = Connection.GetSingleDBValueNZDouble("SUM(Quantity)", "ICInventory", "ItemID = " + ItemID.ToString() + " AND WarehouseID = " + WarehouseID.ToString());
                        OnHandQtyByWarehouse_lLastWarehouseID = WarehouseID;
                        OnHandQtyByWarehouse_lLastItemID = ItemID;
                    }
                }
                return OnHandQtyByWarehouse_dblOnHandQty;
            }
        }

        /// <summary>
        /// Method OnHandQty
        /// </summary>
        public double OnHandQty
        {
            get;
            set;
        }

        /// <summary>
        /// Method get_OnHandQtyBySourceWarehouse
        /// </summary>
        public double get_OnHandQtyBySourceWarehouse(int lSourceWarehouseID)
        {
            // Same caching as OnHandQtyByWarehouse but keyed on lSourceWarehouseID. A non-positive
            // ID returns the last cached sum without querying.
            if (ItemID != lLastItemID_get_OnHandQtyBySourceWarehouse || lSourceWarehouseID != lLastWarehouseID_get_OnHandQtyBySourceWarehouse)
            {
                if (lSourceWarehouseID > 0)
                {
                    dblOnHandQty_get_OnHandQtyBySourceWarehouse = Connection.GetSingleDBValueNZDouble("SUM(Quantity)", "ICInventory", "ItemID = " + ItemID.ToString() + " AND WarehouseID = " + lSourceWarehouseID.ToString());
                    lLastWarehouseID_get_OnHandQtyBySourceWarehouse = lSourceWarehouseID;
                    lLastItemID_get_OnHandQtyBySourceWarehouse = ItemID;
                }
            }
            return dblOnHandQty_get_OnHandQtyBySourceWarehouse;
        }

        /// <summary>
        /// Method LinkedTransactionNumber
        /// </summary>
        public string LinkedTransactionNumber
        {
            get;
            set;
        } = string.Empty;

        /// <summary>
        /// Method _dblOrigDBAllocated
        /// </summary>
        public double _dblOrigDBAllocated
        {
            get;
            set;
        }

        /// <summary>
        /// Method _lOrigDBWarehouseID
        /// </summary>
        public int _lOrigDBWarehouseID
        {
            get;
            set;
        }
        #endregion

        #region private fields
        private string GetICTransferOrdersName
        {
            get
            {
                if (!_bQMode)
                {
                    return "ICTransferOrders";
                }
                else
                {
                    return "ICQTransferOrders";
                }
            }
        }

        private string GetTOIDName
        {
            get
            {
                if (!_bQMode)
                {
                    return "TOID";
                }
                else
                {
                    return "TOQID";
                }
            }
        }

        private string GetICTransferOrderDetailsName
        {
            get
            {
                if (!_bQMode)
                {
                    return "ICTransferOrderDetails";
                }
                else
                {
                    return "ICQTransferOrderDetails";
                }
            }
        }
        #endregion

        #region public methods
        /// <summary>
        /// Load
        /// </summary>
        internal void Load(Results rs)
        {
            DetailID = rs.FieldValueInt("DetailID");
            ItemID = rs.FieldValueInt("ItemID");
            Item = rs.FieldValueString("Item");
            ItemDesc = rs.FieldValueString("ItemDesc");
            Quantity = rs.FieldValueDouble("Quantity");
            Canceled = rs.FieldValueDouble("Canceled");
            Transfered = rs.FieldValueDouble("Transfered");
            Picketed = rs.FieldValueDouble("Picketed");
            // UM goes to the backing property, bypassing the UM setter's truncation.
            _strUM = rs.FieldValueString("UM");
            WarehouseID = rs.FieldValueInt("WarehouseID");
            Warehouse = rs.FieldValueString("Warehouse");
            WarehouseDesc = rs.FieldValueString("WarehouseDesc");
            BinID = rs.NZFieldValueInt("BinID");
            Bin = rs.NZFieldValueString("Bin");
            BinDesc = rs.NZFieldValueString("BinDesc");
            RequestID = rs.NZFieldValueInt("RequestID");
            RequestDetailID = rs.NZFieldValueInt("RequestDetailID");
            SOID = rs.NZFieldValueInt("SOID");
            CallID = rs.NZFieldValueInt("CallID");
            SODetailBinID = rs.NZFieldValueInt("SODetailBinID");
            CallMaterialBinID = rs.NZFieldValueInt("CallMaterialBinID");
            LinkedTransactionNumber = rs.FieldValueString("LinkedTransactionNumber");
            OnHandQty = rs.FieldValueDouble("OnHandQty");
            // The open quantity becomes the baseline that OrigDBAllocated reports. Example:
            // Quantity 10, Transfered 4 and Canceled 1 give 5, tied to the current WarehouseID.
            _dblOrigDBAllocated = Quantity - Transfered - Canceled;
            _lOrigDBWarehouseID = WarehouseID;
        }

        /// <summary>
        /// LoadFromRequestDetailObject
        /// </summary>
        public void LoadFromRequestDetailObject(CoICRequestDetail objDetail, int lRequestID)
        {
            // DetailID 0 marks the line as new, so the order's Save inserts it.
            DetailID = 0;
            ItemID = objDetail.ItemID;
            Item = objDetail.Item;
            ItemDesc = objDetail.ItemDesc;
            // Quantity is what the request line still has left after everything canceled,
            // transferred, transfer-ordered or purchase-ordered. Example: 10 - (1 + 2 + 3 + 0) =
            // 4. LoadFromRequest drops the line when this is 0 or less.
            Quantity = objDetail.Quantity - (objDetail.Canceled + objDetail.Transfered + objDetail.TransferOrdered + objDetail.PurchaseOrdered);
            Canceled = 0;
            Transfered = 0;
            Picketed = 0;
            _strUM = objDetail.UM;
            WarehouseID = objDetail.WarehouseID;
            Warehouse = objDetail.Warehouse;
            WarehouseDesc = objDetail.WarehouseDesc;
            BinID = objDetail.BinID;
            Bin = objDetail.Bin;
            BinDesc = objDetail.BinDesc;
            RequestID = lRequestID;
            RequestDetailID = objDetail.DetailID;
            // Sales order and call links are cleared; only the request link is carried over.
            SOID = 0;
            CallID = 0;
            SODetailBinID = 0;
            CallMaterialBinID = 0;
            LinkedTransactionNumber = "";
            // No allocation baseline is recorded here, so OrigDBAllocated keeps whatever values
            // the line already held.
            OnHandQty = objDetail.OnHandQty;
        }
        #endregion
    }
    #endregion
}
