/*
 * Loads the queued finance-charge detail rows returned by a caller-supplied query into a
 * collection keyed by customer ID. Each item is built by CoARQFinChargeDetail.InitData and shares
 * the same customers object. InitData or Clear must run before the indexers, Count or Add are
 * used, because _colDetails is null until then.
 */
using DG.DB;
using DG.DB.Utils;
using DG.Exceptions;
using System.Runtime.InteropServices;
using DG.Utils;

namespace DG.EA.BL
{
    [ProgId("CoARQFinChargeDetails_NET.CoARQFinChargeDetails")]
	public class CoARQFinChargeDetails
	{
        private const string ME_NAME = "CoARQFinChargeDetails";

		private	CoARCustomers _objCustomers;
        private CoCollection<CoARQFinChargeDetail> _colDetails;

		internal void Init(CoARCustomers objCustomers)
		{
			_objCustomers = objCustomers;
		}

        public CoARQFinChargeDetail this[int i]
		{
			get { return _colDetails[i]; }
		}

        public CoARQFinChargeDetail this[string sKey]
		{
			get { return (_colDetails[sKey] ); }
		}

        private void Load(string strQuery) 
        {
            Results rs = null;
            CoARQFinChargeDetail arFinChargeDetail = null;
            
            _colDetails = new CoCollection<CoARQFinChargeDetail>();
            // Turns on keyed access so the string indexer can look up items by Bookmark, which is
            // the customer ID.
            _colDetails.EnableKeyedAccess();
       
            // An empty query string leaves an empty collection and does not touch the database.
            if (strQuery.Length > 0)
            {
                if (Connection.GetResults(strQuery, out rs))
                {
                    while (rs.HasMoreRecords())
                    {
                        arFinChargeDetail = new CoARQFinChargeDetail();
                        arFinChargeDetail.InitData(_objCustomers, rs);

                        // The key is the customer ID text, so a query that returns one customer
                        // twice would add a duplicate key.
                        _colDetails.Add(arFinChargeDetail, arFinChargeDetail.Bookmark);

                        arFinChargeDetail = null;

                        rs.MoveNext();
                    }
                }
                Connection.CloseResults(rs);
            }
        }

        internal void InitData(CoARCustomers objCustomers, string strQuery)
		{
			_objCustomers = objCustomers;
            Load(strQuery);
		}

        public int Count
        {
            get { return _colDetails.Count; }
        }

		public void DeleteAll()
		{
			string strSQL = string.Empty;

			// Deletes every row in ARQFinChargeDetails with no filter, and leaves the in-memory
			// collection unchanged.
			strSQL = "DELETE ARQFinChargeDetails";

			Connection.Execute(strSQL);
		}
        /// <summary>
        /// Adds the item without a key, so the string indexer cannot reach it.
        /// </summary>
        public void Add(CoARQFinChargeDetail oDetail)
		{
			_colDetails.Add(oDetail);
		}
        public void Clear()
        {
            // The new collection does not call EnableKeyedAccess, unlike the one built in Load.
            _colDetails = new CoCollection<CoARQFinChargeDetail>();
        }
	}
}
