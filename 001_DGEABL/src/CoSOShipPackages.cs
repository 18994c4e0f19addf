/*
 * Holds the packages of one shipment, loaded row by row through CoSOShipPackage.InitData, and
 * offers Copy and a comma-joined list of tracking numbers. InitNew sets the stored shipment ID to
 * 0 and empties the list. InitData stores the ID before loading, and Create hands that ID to each
 * new package.
 */
namespace DG.EA.BL
{
    using System;
    using System.Text;
    using System.Runtime.InteropServices;
    using DG.Utils;
    using DG.DB;
    using DG.Environment;    

    [ProgId("CoSOShipPackages_NET.CoSOShipPackages")]
    public class CoSOShipPackages : ICoCollection<CoSOShipPackage>
    {
        private const string ME_NAME = "CoSOShipPackages";

        // Used to set created Packages with right Shipment ID
        private int _lngShipmentID;
        private CoCollection<CoSOShipPackage> _col = new CoCollection<CoSOShipPackage>();


        /// <summary>
        /// Builds a new collection from each package's Copy, so changing a package's properties in
        /// one collection does not affect the other. The new collection's stored shipment ID stays
        /// at its default.
        /// </summary>
        public CoSOShipPackages Copy()
        {
            var lpNewCol = new CoSOShipPackages();
            
            for (int i=0; i<Count; i++)
            {
                lpNewCol.Add(_col[i].Copy());
            }

            return lpNewCol;
        }


        #region "ICoCollection Implementation"
        
        /// <summary>
        /// Adding by key and changing keys always throw NotImplementedException.
        /// </summary>
        public int Add(CoSOShipPackage detail, string sKey)
        {
            throw new NotImplementedException("Add with key not implemented.");
        }

        public void ChangeKey(string sOldKey, string sNewKey)
        {
            throw new NotImplementedException("Change Key not implemented.");
        }
        
        #endregion


        /// <summary>
        /// An empty query leaves the list empty without a database call.
        /// </summary>
        private void Load(string strQuery)
        {
            Results clsRS = null;
            CoSOShipPackage lpSOShipPackage = null;

            _col = new CoCollection<CoSOShipPackage>();
            
            if (strQuery.Length > 0)
            {
                if (Connection.GetResults(strQuery,out clsRS))
                {
                    while (clsRS.HasMoreRecords())
                    {
                        lpSOShipPackage = new CoSOShipPackage();
                        lpSOShipPackage.InitData(clsRS, _lngShipmentID);
                        _col.Add(lpSOShipPackage);
                        lpSOShipPackage = null;
                        clsRS.MoveNext();
                    }
                }

                Connection.CloseResults(clsRS);
            }
        }

        internal void InitNew()
        {
            _lngShipmentID = 0;
            Load("");
        }

        internal void InitData(string strQuery, int lngShipmentID)
        {
            _lngShipmentID = lngShipmentID;
            Load(strQuery);
        }

        // properties
		public int Count
        {
            get { return _col.Count; }
        }

  
        // methods
        public CoSOShipPackage Create()
        {
            // The new package is not added to the list until Add is called.
            CoSOShipPackage lpNew = null;
            lpNew = new CoSOShipPackage();
            lpNew.InitNew(_lngShipmentID);
            return lpNew;
        }

        public CoSOShipPackage this[int i]
        {
            get { return _col[i]; }
        }

        public int Add(CoSOShipPackage obj)
        {
            _col.Add(obj);
            return(_col.Count);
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
        /// Joins the tracking numbers of packages not marked Deleted, each followed by a comma,
        /// then drops the last character. Example: A, a deleted B, and C give "A,C". A blank
        /// tracking number still keeps its slot, so A, blank and C give "A,,C". When no package
        /// remains, the result is empty.
        /// </summary>
        public string GetTrackingNumbers()
        {
            StringBuilder sbTrackingNumbers = new StringBuilder();
            sbTrackingNumbers.Append(string.Empty);

            for (int Pos=0; Pos<_col.Count; Pos++)
            {
                var E = _col[Pos];
                if (!E.Deleted)
                {
                    sbTrackingNumbers.Append(E.TrackingNumber + ",");
                }
            }

            // This check keeps Substring from running on an empty builder, where the length minus
            // one would be -1.
            if (sbTrackingNumbers.ToString().Length > 0)
            {
                sbTrackingNumbers = new StringBuilder(sbTrackingNumbers.ToString().Substring(0, sbTrackingNumbers.ToString().Length-1));
            }
            return sbTrackingNumbers.ToString();
        }
    }
}
