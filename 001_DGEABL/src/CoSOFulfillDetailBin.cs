/*
 * Holds one warehouse and bin allocation for a sales-order fulfill detail and writes it to
 * SOFulfillDetailBins. InitNew or InitData must run first: each records the fulfill and detail
 * ids, then calls Load. Load either zeroes the allocation fields or reads them from a result row,
 * and then builds the Bookmark. Store saves the current warehouse, bin, quantity and SO detail bin
 * id under the ids passed to it, and stamps the application user as creator and updator.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using DG.Utils;
using DG.DB;
using DG.DB.Utils;
using System.Data;

namespace DG.EA.BL
{
    [ProgId("CoSOFulfillDetailBin_NET.CoSOFulfillDetailBin")]
    public class CoSOFulfillDetailBin
    {
        private const string ME_NAME = "CoSOFulfillDetailBin";

        // Object properties
        private string _strBookmark = string.Empty;
        private int _lngFulfillID;
        private int _lngDetailID;
        private int _lngWarehouseID;
        private int _lngBinID;
        private double _dblQuantity;
        private int _lngSODetailBinID;

        #region Private Subs

        /// <summary>
        /// A null rs is the new-record case from InitNew: warehouse, bin, quantity and SO detail
        /// bin id all become 0, while the fulfill and detail ids set by the caller stay.
        /// </summary>
        private void Load(Results rs)
        {
            // Load from results
            if (rs == null)
            {
                _lngWarehouseID = 0;
                _lngBinID = 0;
                _dblQuantity = 0;
                _lngSODetailBinID = 0;
            }
            else
            {
                _lngWarehouseID = rs.FieldValueInt("WarehouseID");
                _lngBinID = rs.FieldValueInt("BinID");
                _dblQuantity = rs.FieldValueDouble("Quantity");
                _lngSODetailBinID = rs.NZFieldValueInt("SODetailBinID");
            }

            // Create the bookmark
            _strBookmark = CoDBUtilities.MakeRandomKey(_lngSODetailBinID, _lngWarehouseID, _lngBinID);
        }

        #endregion
        #region Internal Subs

        internal void InitNew(int lngFulfillID, int lngDetailID)
        {
            _lngFulfillID = lngFulfillID;
            _lngDetailID = lngDetailID;

            Load(null);
        }

        internal void InitData(Results rs, int lngFulfillID, int lngDetailID)
        {
            _lngFulfillID = lngFulfillID;
            _lngDetailID = lngDetailID;

            Load(rs);
        }

        #endregion
        #region Public Properties

        /// <summary>
        /// Read-only; it stays empty until InitNew or InitData has run Load.
        /// </summary>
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
        }

        public int DetailID
        {
            get
            {
                return _lngDetailID;
            }
        }

        public int WarehouseID
        {
            get
            {
                return _lngWarehouseID;
            }
            set
            {
                _lngWarehouseID = value;
            }
        }

        public int BinID
        {
            get
            {
                return _lngBinID;
            }
            set
            {
                _lngBinID = value;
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

        public int SODetailBinID
        {
            get
            {
                return _lngSODetailBinID;
            }
            set
            {
                _lngSODetailBinID = value;
            }
        }
        #endregion
        #region Public Functions

        /// <summary>
        /// Uses the fulfill and detail ids passed in rather than the ones stored by InitNew or
        /// InitData, so one allocation can be written under another detail. The return value is 0
        /// in every case.
        /// </summary>
        public int Store(int lngFulfillID, int lngDetailID, int lngCounter)
        {
            SQLStatement cmd = null;

            cmd = new SQLStatement();
            cmd.Reset("SOFulfillDetailBins");
            cmd.addInt("DetailID", lngDetailID);
            cmd.addInt("FulfillID", lngFulfillID);
            cmd.addInt("WarehouseID", _lngWarehouseID);
            cmd.addInt("BinID", _lngBinID);
            cmd.addDouble("Quantity", _dblQuantity);
            cmd.addZNInt("SODetailBinID", _lngSODetailBinID);
            cmd.addString("CreatorID", DG.Environment.Common.AppUserName);
            cmd.addString("UpdatorID", DG.Environment.Common.AppUserName);
            Connection.ExecuteStatement(cmd, SQLStatement.StatementType.AutoInsertOrUpdate, false);
            cmd = null;

            return 0;
        }
        #endregion
    }
}
