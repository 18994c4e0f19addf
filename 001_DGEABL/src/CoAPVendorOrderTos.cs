/*
 * Holds the order-to records of one vendor. InitData runs a query and wraps each returned row in
 * an initialised CoAPOrderTo, while InitNew starts an empty list. Count, the indexer, Add, Remove
 * and Clear act on the inner collection, which exists only after one of the init methods has run.
 */
using DG.DB;
using DG.DB.Utils;
using DG.Utils;

namespace DG.EA.BL
{
    /// <summary>
    /// Collection of order-to records for a vendor
    /// </summary>
    [System.Runtime.InteropServices.ProgId("CoAPVendorOrderTos_NET.CoAPVendorOrderTos")]
    public class CoAPVendorOrderTos
	{				
        #region "Private Declarations"
        CoCollection<CoAPOrderTo> _colVendorOrderTos;

		private const string ME_NAME = "CoAPVendorOrderTos";					
		#endregion
        #region "Load"
        private void Load(string strQuery)
		{
			Results rs = null;
			CoAPOrderTo objVendorOrderTo = null;

			_colVendorOrderTos = new CoCollection<CoAPOrderTo>();			

			// An empty query, as from InitNew, skips the database and leaves the list empty.
			if (strQuery.Length > 0)
			{
				if (Connection.GetResults(strQuery, out rs))
				{
					while (rs.HasMoreRecords())
					{
						objVendorOrderTo = new CoAPOrderTo();

						objVendorOrderTo.InitData(rs);

						_colVendorOrderTos.Add(objVendorOrderTo);

						objVendorOrderTo = null;
						rs.MoveNext();
					}
				}

				Connection.CloseResults(rs);
			}					
        }
        #region "Init"
        internal void InitNew()
		{
			Load("");
		}
        internal void InitData(string strQuery)
		{
			Load(strQuery);
		}
		#endregion
		#endregion "Load"
		#region "Collection Methods / Members"
		public int Count
		{ 
			get
			{
                return _colVendorOrderTos.Count; 
            }
		}

		/// <summary>
		/// Returns a new initialised order-to without adding it; callers pass it to Add.
		/// </summary>
		public CoAPOrderTo Create()
		{
			CoAPOrderTo objAPVendor = new CoAPOrderTo();

			objAPVendor.InitNew();

			return objAPVendor;
		}

		public CoAPOrderTo this[int i]
		{
			get
			{				
                return _colVendorOrderTos[i]; 				
            }			
		}

		/// <summary>
		/// Returns the count after adding, e.g. 3 when added to a list of two.
		/// </summary>
		public int Add(CoAPOrderTo obj)
		{
            _colVendorOrderTos.Add(obj);
            return _colVendorOrderTos.Count;
		}

		public void Remove(int vntKey)
		{
            _colVendorOrderTos.Remove(vntKey);
        }

		public void Clear()
		{
            _colVendorOrderTos.Clear();           
        }		
		#endregion "Collection Methods / Members"		
	}
}
