using System.Runtime.InteropServices;
using DG.DB;
using DG.DB.Utils;
using DG.Utils;
using DG.EA.DataLayer.BusinessObjects;
using DG.Environment;



namespace DG.EA.BL
{		
	/// <summary>
	/// Business class for creating and loading SO Orders.
	/// </summary>
	[ProgId( "CoSOOrders_NET.CoSOOrders" )]
	public class CoSOOrders
	{
        private const string ME_NAME = "CoSOOrders";


        #region Public methods
        /// <summary>
        /// Factory method for creating a new SOOrder object.
        /// </summary>
        /// <param name="nMode">Order mode</param>
        /// <returns>An initialized SOOrder object.</returns>
        public CoSOOrder Create( CoSOOrder.SOOrderModes nMode )
        {					
		    // Only the mode is set; no data is loaded from the database.
		    CoSOOrder _SOOrder = null;
		    _SOOrder = new CoSOOrder();
            _SOOrder.Mode = nMode;		
			return _SOOrder;		
		}

		/// <summary>
		/// Indexer property
		/// </summary>
		public CoSOOrder this[ int lSOID ]
		{
			get
			{
				CoSOOrder   _SOOrder = null;		
				Results     rs = null;
                string sSQL = string.Empty;                

				// The read-rights check runs before any query.
				DG.DB.Utils.Core.CheckRights( "SOOrders", DG.DB.Utils.Core.CO_RIGHTS_ENUM.READ );

				_SOOrder = new CoSOOrder();

                sSQL = "SELECT o.*, uf.UserStr1, UserStr2 FROM SOOrders o ";
                sSQL += "LEFT JOIN SOOrderUserFields uf ON o.SOID = uf.SOID ";
                // The ID is an int, so building the SQL by concatenation cannot insert text. An ID
                // with no row returns an empty, unloaded order rather than null.
                sSQL += "WHERE o.SOID = " + lSOID.ToString();
				if( Connection.GetResults( sSQL, out rs ) )
				{
                    _SOOrder.Load( rs );
				}
				// Results are closed even when GetResults fails.
				Connection.CloseResults( rs );

				return _SOOrder;					
			}
		}
		#endregion		
	}
}
