/*
 * Holds one row of the SOOrderTypes table in plain fields, with methods to load it by ID, save it
 * and delete it. Load copies every column into the fields, Save writes them back inside a
 * transaction, and Delete removes the row by ID. Save chooses between insert and update by whether
 * the ID still equals Basic.IDNull, so a new object must keep that default until its first Save.
 */
using System;
using System.Runtime.InteropServices;
using DG.DB;
using DG.DB.Utils;  
using DG.Utils;
using DG.EA.DataLayer.BusinessObjects;
using DG.Environment;


namespace DG.EA.BL
{		
	/// <summary>
	/// A sales order type.
	/// </summary>
	[ProgId( "CoSOOrderType_NET.CoSOOrderType" )]
	public class CoSOOrderType
	{
		private const string ME_NAME = "CoSOOrderType";
		
		/// <summary>
		/// Basic.IDNull marks an order type that has not been saved yet; Save inserts while the ID
		/// holds it and updates once it has changed.
		/// </summary>
		private int _lID = Basic.IDNull;
		private string _sOrderType = String.Empty;
		private string _sDescription = String.Empty;
		private bool _bAllowFulfilling = true;
		private int _nOrderTypeCategoryID = Basic.IDNull;
		private bool _bActive = true;
		/// <summary>
		/// Only Load writes this flag, and Save never sends it, so the system-type column can be
		/// read here but not changed.
		/// </summary>
		private bool _bIsSystemType = false;             
		private int _lBaseTypeID = Basic.IDNull;
		private bool _bAllowPrebilling = false;             

		#region Public Properties

		public int ID
		{
			get
			{ 
				return _lID; 
			}

			set
			{ 
				_lID = value; 
			}
		}

		public string OrderType
		{
			get
			{ 
				return _sOrderType; 
			}
			set
			{ 
				_sOrderType = value; 
			}
		}

		public string Description
		{
			get
			{ 
				return _sDescription; 
			}
			set
			{ 
				_sDescription = value; 
			}
		}

		public bool AllowFulfilling
		{
			get
			{ 
				return _bAllowFulfilling; 
			}
			set
			{ 
				_bAllowFulfilling = value; 
			}
		}

		public int OrderTypeCategoryID
		{
			get
			{ 
				return _nOrderTypeCategoryID; 
			}
			set
			{ 
				_nOrderTypeCategoryID = value; 
			}
		}

		public bool Active
		{
			get
			{ 
				return _bActive; 
			}

			set
			{ 
				_bActive = value; 
			}
		}
        	
		public bool IsSystemType
		{
			get
			{ 
				return _bIsSystemType; 
			}
		}

		public int BaseTypeID
		{
			get
			{ 
				return _lBaseTypeID; 
			}
			set 
			{ 
				_lBaseTypeID = value; 
			}		
		}

		public bool AllowPrebilling
		{
			get
			{ 
				return _bAllowPrebilling; 
			}
			set 
			{ 
				_bAllowPrebilling = value; 
			}		
		}
		#endregion

		#region Public Methods
		public bool Load( int	lOrderTypeID )
		{
			Results		rs = null;

			// Negative IDs return false without a query; any other ID returns true, even when no
			// row matches and the fields keep their previous values.
			if( lOrderTypeID < 0 )
				return false;

			if( Connection.GetResults( "SELECT * FROM SOOrderTypes WHERE OrderTypeID = " + lOrderTypeID.ToString() , out rs ) )
			{
				_lID = rs.FieldValueInt( "OrderTypeID" );
				_sOrderType = rs.FieldValueString( "OrderType" );
				_sDescription = rs.FieldValueString( "Description" );
				_bAllowFulfilling = rs.FieldValueBool( "AllowFulfilling" );
				_nOrderTypeCategoryID = rs.FieldValueInt( "OrderTypeCategoryID" );
				_bActive = rs.FieldValueBool( "Active" );
				_bIsSystemType = rs.FieldValueBool( "IsSystemType" );
				_lBaseTypeID = rs.FieldValueInt( "BaseTypeID" );
				_bAllowPrebilling = rs.FieldValueBool( "AllowPrebilling" );
			}
			Connection.CloseResults( rs );

			return true;
		}


		public int Save()
		{			
			int ret = 0;
			bool bNew = false;
			bool bTransBegan = false;
			SQLStatement	 cmdUpdate = new SQLStatement();

			try
			{
				// bTransBegan goes to both BeginTrans and CommitTrans by ref, and the finally
				// block rolls back only while it is still true.
				Connection.BeginTrans( "CoSOOrderType_Save", ref bTransBegan );

				cmdUpdate.Reset( "SOOrderTypes" );
				cmdUpdate.addString( "OrderType", _sOrderType );
				cmdUpdate.addString( "Description", _sDescription );
				cmdUpdate.addBool( "AllowFulfilling", _bAllowFulfilling );
				cmdUpdate.addInt( "OrderTypeCategoryID", _nOrderTypeCategoryID );
				cmdUpdate.addInt( "BaseTypeID", _lBaseTypeID );
				cmdUpdate.addBool( "Active", _bActive );
				cmdUpdate.addBool( "AllowPrebilling", _bAllowPrebilling );
				cmdUpdate.addString( "UpdatorID", DG.Environment.Common.AppUserName );
				// CreateDate and LastUpdate are added with addPreparedString and the text
				// GETDATE(), unlike the other columns, which take values from the fields.
				cmdUpdate.addPreparedString( "LastUpdate", "GETDATE()" );

				

				if( _lID == Basic.IDNull )
				{
					bNew = true;
					cmdUpdate.addString( "CreatorID", DG.Environment.Common.AppUserName );
					cmdUpdate.addPreparedString( "CreateDate", "GETDATE()" );
					// The insert's return value becomes the new ID, which Save then returns and
					// later updates use.
					_lID = Connection.ExecuteStatement( cmdUpdate, SQLStatement.StatementType.INSERT );
				}
				else
				{
					bNew = false;
					cmdUpdate.Where.Append( "OrderTypeID = [@OrderTypeID]" );
					cmdUpdate.Where.addInt( "@OrderTypeID", _lID );
					Connection.ExecuteStatement( cmdUpdate,  SQLStatement.StatementType.UPDATE );
				}
				
				Connection.CommitTrans( "CoSOOrderType_Save", ref bTransBegan );

				// For an update, the returned value is the unchanged ID.
				ret = _lID;

				cmdUpdate = null;
			}
			finally
			{
				if( bTransBegan )
				{
					// A failed insert resets the ID to IDNull, so the next Save
					// goes down the insert path again.
					if( bNew )
						_lID = Basic.IDNull;
					Connection.RollbackTrans( "CoSOOrderType_Save", bTransBegan );
				}
			}

			return ret;
		}

		public bool Delete( int lOrderTypeID )
		{
			// Only a positive argument replaces the current ID; zero or a negative value deletes
			// the row whose ID is already held, and true is returned either way.
			if( lOrderTypeID > 0 )
				ID = lOrderTypeID;			
			Connection.Execute( "DELETE FROM SOOrderTypes WHERE OrderTypeID = " + ID.ToString() );
			return true;
		}
		
		public bool Delete()
		{
			// Passing 0 makes Delete use the ID already held by the object.
			return Delete( 0 );
		}

		#endregion
		
	}
}
