/*
 * Keeps the detail lines of one transfer order in a collection and fills it from the database. The
 * QMode flag switches both the detail table name and the order-key column between two sets of
 * names. Load copies that flag onto each detail it creates, so every line reads in the same mode
 * as the collection. Load builds one query that joins the detail rows to items, bins and
 * warehouses, then turns each row into a detail object in DetailID order. Load appends to whatever
 * the collection already holds, so callers wanting only one order's lines clear it first.
 */
using System;

using System.Runtime.InteropServices;

using DG.Utils;
using DG.DB;

namespace DG.EA.BL
{
    [ProgId("CoICTransferOrderDetails_NET.CoICTransferOrderDetails")]
    public class CoICTransferOrderDetails: ICoCollection<CoICTransferOrderDetail>
    {
        /// <summary>
        /// Each of these name properties returns the first name when QMode is off and the second
        /// when it is on. For example, with QMode true, Load reads ICQTransferOrderDetails filtered
        /// on TOQID.
        /// </summary>
        private string GetICTransferOrderDetailsName
        {
            get
            {
                if (!_bQMode)
                    return "ICTransferOrderDetails";
                else
                    return "ICQTransferOrderDetails";
            }
        }

        private string GetICTransferOrdersName
        {
            get
            {
                if (!_bQMode)
                    return "ICTransferOrders";
                else
                    return "ICQTransferOrders";
            }
        }

        private string GetTOIDName
        {
            get
            {
                if (!_bQMode)
                    return "TOID";
                else
                    return "TOQID";
            }
        }

        private const string ME_NAME = "CoICTransferOrderDetails";
        private CoCollection<CoICTransferOrderDetail> _m_col = null;
        /// <summary>
        /// Starts false and can only be written from outside. It is read by the name properties and
        /// by Load, so set it before calling Load.
        /// </summary>
        private bool _bQMode = false;

        /// <summary>
        /// Creates the collection on first access, so Count, the indexer, Add, Remove and Clear
        /// never meet a null collection.
        /// </summary>
        private CoCollection<CoICTransferOrderDetail> _col
        {
            get
            {
                if (_m_col == null)
                    _m_col = new CoCollection<CoICTransferOrderDetail>();

                return _m_col;
            }
            set
            {
                _m_col = value;
            }
        }

        public bool QMode
        {
            set
            {
                _bQMode = value;
            }
        }

        public int Count
        {
            get
            {
                return _col.Count;
            }
        }

        public CoICTransferOrderDetail this[int i]
        {
            get
            {
                return _col[i];
            }
        }

        public int Add(CoICTransferOrderDetail detail)
        {
            _col.Add(detail);
            // Returns the count after adding. For example, adding to an empty collection returns
            // 1.
            return _col.Count;
        }

        public int Add(CoICTransferOrderDetail detail, string key)
        {
            throw new System.NotImplementedException("Add with key not implemented.");
        }

        public void Remove(int lIndex)
        {
            _col.Remove(lIndex);
        }

        public void ChangeKey(string sOldKey, string sNewKey)
        {
            throw new System.NotImplementedException("Change key not implemented");
        }

        public void Clear()
        {
            _col.Clear();
        }

        public bool Load(int lTOID)
        {
            Results rs = null;
            string sSQL = String.Empty;
            CoICTransferOrderDetail oDetail = null;

            // Bins are LEFT JOINed, so detail rows with no bin still load with empty bin columns.
            // Rows whose item or warehouse has no match are dropped by the inner joins.
            sSQL = " SELECT od.*, " +
                    "        i.ItemID, " +
                    "        i.Item, " +
                    "        ItemDesc = i.Description, " +
                    "        i.OnHandQty, " +
                    "	     b.BinID, " +
                    "	     b.Bin, " +
                    "        BinDesc = b.Description, " +
                    "	     w.WarehouseID, " +
                    "	     w.Warehouse, " +
                    "        WarehouseDesc = w.Description " +
                    " FROM " + GetICTransferOrderDetailsName + " od " +
                    "   INNER JOIN ICItems i ON i.ItemID = od.ItemID " +
                    "   LEFT JOIN ICBins b ON b.BinID = od.BinID " +
                    "   INNER JOIN ICWarehouses w ON w.WarehouseID = od.WarehouseID " +
                    "   WHERE od." + GetTOIDName + " = " + lTOID.ToString() +
                    "   ORDER BY od.DetailID ";

            // If GetResults reports failure, the loop is skipped and the collection stays as it
            // was.
            if (Connection.GetResults(sSQL, out rs))
                while (rs.HasMoreRecords())
                {
                    oDetail = new CoICTransferOrderDetail();
                    // The mode is copied before the detail loads from the row, so the detail
                    // matches this collection's mode.
                    oDetail.QMode = this._bQMode;
                    oDetail.Load(rs);

                    _col.Add(oDetail);

                    oDetail = null;

                    rs.MoveNext();
                }

            // Runs on both the success and failure paths of GetResults.
            Connection.CloseResults(rs);
            return false;
        }
    }
}
