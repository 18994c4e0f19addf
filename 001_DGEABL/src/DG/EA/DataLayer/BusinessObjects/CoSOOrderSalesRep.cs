using System;
using System.Runtime.InteropServices;
using DG.DB;
using DG.DB.Utils;  
using DG.Utils;


namespace DG.EA.DataLayer.BusinessObjects
{
	/// <summary>
	/// A sales rep assigned to a SO Order.
	/// </summary>
	[ProgId( "CoSOOrderSalesRep_NET.CoSOOrderSalesRep" )]
	public class CoSOOrderSalesRep: ICoCollectable
	{

		private const string ME_NAME = "CoSOOrderSalesRep";

		
		private int _lngDetailID = 0;
		private int _lngSalesRepID = 0;

		private CoSOOrderSalesReps _objParentCollection = null;

		private string _strBookmark = String.Empty;

		private void Load( Results rs )
		{
			if( rs == null )
			{
				_lngDetailID = 0;
				_lngSalesRepID = 0;
			}
			else
			{
				_lngDetailID = rs.FieldValueInt( "DetailID" );
				_lngSalesRepID = rs.FieldValueInt( "SalesRepID" );
			}
			// The bookmark is the key in the parent's keyed collection, so it must be set on every
			// load, including a new line with zero IDs.
			_strBookmark = CoDBUtilities.MakeRandomKey( _lngDetailID, _lngSalesRepID );
		}

		/// <summary>
		/// Makes a copy of the sales rep object.
		/// </summary>
		/// <returns>A copy of the current sales rep object.</returns>
		public CoSOOrderSalesRep MakeCopy()
		{		
			//Create a new instance
			CoSOOrderSalesRep objNew = _objParentCollection.Create();

			//Copy its entries
			objNew.SalesRepID = this.SalesRepID;
			
			return objNew;
		}

		internal void InitNew( CoSOOrderSalesReps objParent )
		{
			this._objParentCollection = objParent;				
			//Use load to set defaults
			Load( null );
		}

		internal void InitData( CoSOOrderSalesReps objParent, Results rs )
		{		
			this._objParentCollection = objParent;
			Load( rs );
		}
		

		/// <summary>
		/// Read-only GetBookmark property.
		/// </summary>
		public string Bookmark
		{
			get
			{
				return this._strBookmark;
			}
		}

		/// <summary>
		/// DetailID read
		/// </summary>
		public int DetailID
		{

			get
			{

				return _lngDetailID;
			}

		}

		/// <summary>
		/// SalesRepID Read/Write property
		/// </summary>
		public int SalesRepID
		{

			get
			{

				return _lngSalesRepID;
			}

			set
			{
				this._lngSalesRepID = value;
			}

		}

		/// <summary>
		/// The DetailID is the caller's counter plus 1, so passing 0, 1, 2 gives IDs 1, 2, 3. The
		/// caller must pass a unique counter for each order. The bookmark is not recomputed after
		/// the ID changes.
		/// </summary>
		internal int Store( int lngSOID, int lngCounter )
		{
			int functionReturnValue = 0;
			int nDetailID = 0;
			SQLStatement st = new SQLStatement();

			nDetailID = lngCounter + 1;
			st.Reset( "SOOrderSalesReps" );
			st.addInt( "SOID", lngSOID );
			st.addInt( "DetailID", nDetailID );
			st.addInt( "SalesRepID", _lngSalesRepID );
			st.addString( "CreatorID", DG.Environment.Common.AppUserName );
			st.addString( "UpdatorID", DG.Environment.Common.AppUserName );

			Connection.ExecuteStatement( st, SQLStatement.StatementType.INSERT, false );

			_lngDetailID = nDetailID;

			functionReturnValue = nDetailID;

			st = null;

			return functionReturnValue;
		}

		/// <summary>
		/// Destructor
		/// </summary>
		~CoSOOrderSalesRep()
		{	
			Dispose();
		}
		
		/// <summary>
		/// Dispose of everything
		/// </summary>
		public void Dispose()
		{		
			_objParentCollection = null;
		}		
		
	}
}
