/*
 * Holds one warehouse and bin allocation for a shipment detail. InitNew or InitData records the
 * owning shipment and detail, then Load fills the location, quantity and order bin link from a
 * row, or zeros them. Store inserts the allocation into SOShipDetailBins.
 */
using DG;
using DG.DB;


namespace DG.EA.BL
{
	using DG.Environment;
	[System.Runtime.InteropServices.ProgId("CoSOShipDetailBin_NET.CoSOShipDetailBin")]
	public class CoSOShipDetailBin
	{
        private const string ME_NAME = "CoSOShipDetailBin";
        private int _lngShipmentID, _lngDetailID, _lngWarehouseID, _lngBinID, _lngSODetailBinID;
        private double _dblQuantity, _dblSODetailBinCanceled;
        private string _strBookmark = string.Empty;

		public CoSOShipDetailBin() {}

        /// <summary>
        /// With null, all fields are zero; with a row, the fields come from its columns. In both
        /// cases Bookmark is built from the loaded warehouse, bin and order bin IDs.
        /// </summary>
        private void Load(Results rs)
        {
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
                _dblQuantity = rs.FieldValueDouble("ShipQuantity");
                _lngSODetailBinID = rs.NZFieldValueInt("SODetailBinID");
            }
            // Bookmark is computed only here, so later changes through the setters do not update
            // it.
            _strBookmark = CoDBUtilities.MakeRandomKey(new object[] { _lngWarehouseID, _lngBinID, _lngSODetailBinID });
        }

        internal void InitNew(int lngShipmentID, int lngDetailID)
        {
            _lngShipmentID = lngShipmentID;
            _lngDetailID = lngDetailID;
            this.Load(null);
        }

        internal void InitData(Results rs, int lngShipmentID, int lngDetailID)
        {
            _lngShipmentID = lngShipmentID;            
            _lngDetailID = lngDetailID;
            this.Load(rs);
        }

        public string Bookmark { get { return this._strBookmark; } }
        public int ShipmentID { get { return _lngShipmentID; } }
        public int DetailID { get { return _lngDetailID; } }
        public int WarehouseID { get { return _lngWarehouseID; } set { _lngWarehouseID = value; } }
        public int BinID { get { return _lngBinID; } set { _lngBinID = value; } }
        public double Quantity { get { return _dblQuantity; } set { _dblQuantity = value; } }
        /// <summary>
        /// Write-only; Load never sets it, so Store writes 0 unless a caller assigned a value.
        /// </summary>
        public double SODetailBinCanceled { set { _dblSODetailBinCanceled = value; } }
        public int SODetailBinID { get { return this._lngSODetailBinID; } set { this._lngSODetailBinID = value; } }
        
        /// <summary>
        /// Inserts one row using the shipment and detail IDs passed in, not the ones held by the
        /// object. Returns 0 in every case.
        /// </summary>
        public int Store(int lngShipmentID, int lngDetailID, int lngCounter)
        {
            SQLStatement objSQL = null;

            objSQL = new SQLStatement();
            objSQL.Reset("SOShipDetailBins");
            objSQL.addInt("DetailID", lngDetailID);
            objSQL.addInt("ShipmentID", lngShipmentID);
            objSQL.addInt("WarehouseID", this._lngWarehouseID);
            objSQL.addInt("BinID", this._lngBinID);
            objSQL.addDouble("Quantity", this._dblQuantity);
            objSQL.addDouble("SODetailBinCanceled", this._dblSODetailBinCanceled);
            objSQL.addZNInt("SODetailBinID", this._lngSODetailBinID);
            objSQL.addString("CreatorID", Common.AppUserName);
            objSQL.addString("UpdatorID", Common.AppUserName);
            Connection.ExecuteStatement(objSQL, SQLStatement.StatementType.SQLInsert, false);
            objSQL = null;

            return 0;
        }        
	}
}
