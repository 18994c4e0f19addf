/*
 * Holds the detail lines of one shipment. Each line is built from a query row by
 * CoSOShipDetail.InitData, using the stored shipment ID and reverse flag, and is then stamped with
 * the shipment number. InitData or InitNew should run before Create, because Create gives new
 * details the stored shipment ID. InitNew sets that ID to 0 and leaves the list empty.
 */
namespace DG.EA.BL
{
    using System;
    using System.Runtime.InteropServices;
    using DG.Utils;
    using DG.DB;
    using DG.Environment;    

    [ProgId("CoSOShipDetails_NET.CoSOShipDetails")]
    public class CoSOShipDetails : ICoCollection<CoSOShipDetail>
    {
        private const string ME_NAME = "CoSOShipDetails";

        // Used to set created Details with right Shipment ID
        private int _lngShipmentID;
        // Reverse Mode is an Option for Loading Shipment Details
        // To provide a correct Qty for a ReShip with Reversals
        private bool _bReverseMode;

        private CoCollection<CoSOShipDetail> _col = new CoCollection<CoSOShipDetail>();
       
        /// <summary>
        /// Rebuilds the list from scratch; an empty query yields an empty list without a database
        /// call.
        /// </summary>
        private void Load(string strQuery, string strShipmentNumber)
        {
            Results clsRS = null;
            CoSOShipDetail lpSOShipDetail = null;

            _col = new CoCollection<CoSOShipDetail>();
            
            if (strQuery.Length > 0)
            {
                if (Connection.GetResults(strQuery,out clsRS))
                {
                    while (clsRS.HasMoreRecords())
                    {
                        lpSOShipDetail = new CoSOShipDetail();
                        lpSOShipDetail.InitData(clsRS, _lngShipmentID, _bReverseMode);
                        lpSOShipDetail.ShipmentNumber = strShipmentNumber;
                        _col.Add(lpSOShipDetail);
                        lpSOShipDetail = null;
                        clsRS.MoveNext();
                    }
                }

                Connection.CloseResults(clsRS);
            }
        }

        internal void InitNew()
        {
            _lngShipmentID = 0;
            Load("","");
        }

        /// <summary>
        /// strShipmentNumber is only read here and is passed on to every loaded detail.
        /// </summary>
        internal void InitData(string strQuery, int lngShipmentID, bool bReverseMode, ref string strShipmentNumber)
        {
            _lngShipmentID = lngShipmentID;
            _bReverseMode = bReverseMode;
            Load(strQuery, strShipmentNumber);
        }

        // properties
		public int Count
        {
            get { return _col.Count; }
        }

  
        // methods
        public CoSOShipDetail Create()
        {
            // The new detail carries the current shipment ID but is not added to the list until
            // Add is called.
            CoSOShipDetail lpNew = null;
            lpNew = new CoSOShipDetail();
            lpNew.InitNew(_lngShipmentID);
            return lpNew;
        }

        public CoSOShipDetail this[int i]
        {
            get { return _col[i]; }
        }

        public int Add(CoSOShipDetail obj)
        {
            _col.Add(obj);
            return(_col.Count);
        }

        /// <summary>
        /// Adding by key and changing keys are not supported; both always throw
        /// NotImplementedException.
        /// </summary>
        public int Add(CoSOShipDetail obj, string str)
        {
            throw new NotImplementedException("Add with key not implemented.");
        }

        public void ChangeKey(string str1, string str2)
        {
            throw new NotImplementedException("Change key not implemented.");
        }
        
        public void Remove(int i)
        {
            _col.Remove(i);
        }
        
        public void Clear()
        {
            _col.Clear();
        }

        /// <summary>
        /// Sums Quantity over every detail whose SOID and SODetailID both match. For example, two
        /// matching details of 4 and 6 plus a non-matching one give 10; no match gives 0.
        /// </summary>
        public double SumQtyShiped(int SOID, int SODetailID)
        {
            double SumShip = 0;
            for (int Pos=0;Pos<_col.Count;Pos++)
            {
                var E = _col[Pos];
                if (E.SOID == SOID && E.SODetailID == SODetailID)
                {
                    SumShip += E.Quantity;
                }
            }
            return SumShip;
        }
    }
}
