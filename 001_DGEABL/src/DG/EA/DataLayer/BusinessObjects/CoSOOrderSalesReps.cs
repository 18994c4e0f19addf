using System.Runtime.InteropServices;
using DG.DB;
using DG.DB.Utils;  
using DG.Utils;

namespace DG.EA.DataLayer.BusinessObjects
{
	/// <summary>
	/// A collection of SOOrderSalesRep objects
	/// </summary>
	[ProgId("CoSOOrderSalesReps_NET.CoSOOrderSalesReps")]
	public class CoSOOrderSalesReps
	{	
		private const string ME_NAME = "CoSOOrderSalesReps";		

		private CoCollection<CoSOOrderSalesRep> _colSOOrderSalesReps = new CoCollection<CoSOOrderSalesRep>();

		/// <summary>
		/// Load the records into the collection
		/// </summary>
		/// <param name="strQuery">The query to load from</param>
		public void Load( string strQuery )
		{
			Results    rs = null;
			CoSOOrderSalesRep sororsp = null;

			// Keyed access is turned on before the first add, because rows are added with their
			// bookmark as key.
			_colSOOrderSalesReps = new CoCollection<CoSOOrderSalesRep>();
			// Enable key access
			_colSOOrderSalesReps.EnableKeyedAccess();

			if( strQuery.Length > 0 )
			{
				if( Connection.GetResults( strQuery, out rs ) )
				{
					while( rs.HasMoreRecords() )
					{
						sororsp = new CoSOOrderSalesRep();
						sororsp.InitData( this, rs );
						_colSOOrderSalesReps.Add( sororsp, (string) sororsp.Bookmark );
						sororsp = null;
						rs.MoveNext();
					}
				}
				Connection.CloseResults( rs );				
			}			
		}



		/// <summary>
		/// Read-only count property
		/// </summary>
		public int Count
		{
			get
			{
				return _colSOOrderSalesReps.Count;
			}
		}

		/// <summary>
		/// Create a new idex 0 orderSaleRep and initatialize it
		/// </summary>
		/// <returns></returns>
		public CoSOOrderSalesRep Create()
		{
			CoSOOrderSalesRep sororsp = null;		
			
			sororsp = new CoSOOrderSalesRep();
			sororsp.InitNew( this );
			
			return sororsp;
		}
		
		/// <summary>
		/// Indexer property
		/// </summary>
		public CoSOOrderSalesRep this[int i] 
		{
			get 
			{
				return _colSOOrderSalesReps[i];
			}
		}

		/// <summary>
		/// Adds a new object to the collection
		/// </summary>
		/// <param name="obj">The object to add</param>
		public int Add( CoSOOrderSalesRep obj )
		{		
			// A collection built fresh by the field initializer has no keyed access until it is
			// enabled here on the first add.
			if( _colSOOrderSalesReps.Count  == 0 )
			{
				_colSOOrderSalesReps.EnableKeyedAccess();
			}

			_colSOOrderSalesReps.Add( obj , (string)obj.Bookmark );
			
			return _colSOOrderSalesReps.Count;

		}
		
		/// <summary>
		/// Remove an element from the collection by index
		/// </summary>
		/// <param name="i">The index of the element to remove</param>
		public void Remove( int i )
		{
			_colSOOrderSalesReps.Remove( i );

		}
		
		/// <summary>
		/// Remove an element from the collection by key
		/// </summary>
		/// <param name="k">The key of the element to remove</param>
		public void Remove( string k )
		{		
			_colSOOrderSalesReps.Remove( k );

		}
		
		/// <summary>
		/// Manually release resources
		/// </summary>
		public void Dispose()
		{
			// Unlike the details collection, the inner collection is kept after disposal.
			if( _colSOOrderSalesReps != null )
			{
				for( int i = 0;i < _colSOOrderSalesReps.Count; i++ )
				{
					_colSOOrderSalesReps[i].Dispose();
				}
			}			
		}		
		
		/// <summary>
		/// Remove all objects from the collection
		/// </summary>
		public void Clear()
		{		
			_colSOOrderSalesReps.Clear();

		}
		
		/// <summary>
		/// Destructor
		/// </summary>
		~CoSOOrderSalesReps()
		{

			Dispose();

		}

	}

}
