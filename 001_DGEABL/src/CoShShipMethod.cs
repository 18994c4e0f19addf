/*
 * Loads, saves and deletes one row of ShShipMethods, with its columns held in the public
 * properties. Load fills the properties from the row with the given ID, or resets them to defaults
 * for IDNull. Save inserts when the object has no ID yet and updates otherwise, inside a
 * transaction. Delete removes a row by ID, and GetIDForNumber finds an ID from the ShipMethod
 * text.
 */
using System;
using DG.DB;
using DG.DB.Utils;
using static DG.DB.Utils.Core;
using static DG.DB.Utils.Basic;

namespace DG.EA.BL
{
	using DG.Environment;
	[System.Runtime.InteropServices.ProgId ("CoShShipMethod_NET.CoShShipMethod")]
	public class CoShShipMethod
	{
		#region Private Variables

		private const string ME_NAME = "CoShShipMethods";

		private int _iShipMethodID = IDNull;
		#endregion

		#region Public Properties
		
		// Having this Read-Only at the moment to be consistent with the API. However, there could be reasons
		// to be able to set it, in which case the save routines would need to be made consistent.
		public int ShipMethodID
		{
			get
			{
				return (_iShipMethodID);
			}
		}
		#endregion

		#region Public Methods

		public void Load(int lShipMethodID)
		{
			Results Data = null;

			// IDNull resets the object to a new, unsaved record, so a later Save inserts rather
			// than updates.
			if (lShipMethodID == IDNull)
			{
				_iShipMethodID = IDNull;
				ShipMethod = "";
				Description = "";
				ShippingCompanyID = IDNull;
				Active = true;
				return;
			}

			try
			{
				// If no row matches, the properties and _iShipMethodID keep their earlier values.
				if ( Connection.GetResults ("SELECT * FROM ShShipMethods WHERE ShipMethodID = " + lShipMethodID.ToString(), out Data) )
				{
					ShipMethod = Data.FieldValueString ("ShipMethod");
					Description = Data.FieldValueString ("Description");
					ShippingCompanyID = Data.NZFieldValueInt ("ShippingCompanyID");
					Active = Data.FieldValueBool ("Active");
					
					// The ID is set only after every field has been read, so a failed read never
					// leaves a new ID paired with old field values.
					_iShipMethodID = lShipMethodID;
				}
			}
			finally
			{
				Connection.CloseResults (Data);
			}
		}
		
		public int Save()
		{
			bool TransactionCreated=false;
			string TransactionName="CoShShipMethods.Save";

			try 
			{
  				SQLStatement Statement = new SQLStatement();
				int lShipMethodID = IDNull;

				// The rights check and the new counter come before BeginTrans, so neither is part
				// of the transaction.
				if (_iShipMethodID == IDNull)
				{
					//*** Check Rights for insert statement and update Version Type ***
					Core.CheckRights("ShShipMethods", CO_RIGHTS_ENUM.coInsert);

					//Get new counter
					lShipMethodID = Core.GetCounter("ShShipMethods", "ShipMethodID");
				}
				else
				{
					//*** Check Rights for update statement and update Version Type ***
					Core.CheckRights("ShShipMethods", CO_RIGHTS_ENUM.coUpdate);
				}

				// If CommitTrans is not reached, TransactionCreated stays as BeginTrans set it,
				// and the finally block rolls back.
				Connection.BeginTrans(TransactionName,ref TransactionCreated);

				Statement.Reset("ShShipMethods");
				Statement.addString("ShipMethod",ShipMethod);
				Statement.addString("Description",Description);
				Statement.addZNInt("ShippingCompanyID",ShippingCompanyID);
				Statement.addBool("Active",Active);

				Statement.addString("UpdatorID",Common.AppUserName);

				if (_iShipMethodID == IDNull)
				{
					Statement.addInt("ShipMethodID",lShipMethodID);
					Statement.addString("CreatorID",Common.AppUserName);

					Connection.ExecuteStatement(Statement,SQLStatement.StatementType.Insert,false);

					// The new ID is stored only after the insert has run, so a failed insert
					// leaves the object still marked as new.
					_iShipMethodID = lShipMethodID;
				}
				else
				{
					// Only updates stamp LastUpdate; inserts send CreatorID and the counter-made
					// ID instead.
					Statement.addPreparedString("LastUpdate","GETDATE()");
					Statement.Where.Append("ShipMethodID = [@ShipMethodID]");
					Statement.Where.addInt("@ShipMethodID",ShipMethodID);

					Connection.ExecuteStatement(Statement,SQLStatement.StatementType.Update,false);
				}
				
				Statement=null;
				
				Connection.CommitTrans(TransactionName,ref TransactionCreated);
			} 
			finally 
			{
				if (TransactionCreated) 
				{
					Connection.RollbackTrans(TransactionName,TransactionCreated);
				}
			}
			return _iShipMethodID;
		}

		public void Delete(int lShipMethodID)
		{
			// Unlike Save, the delete runs without its own transaction, after a rights check on
			// delete.
			SQLStatement Statement = new SQLStatement();

			Core.CheckRights("ShShipMethods", CO_RIGHTS_ENUM.coDelete);

			Statement.Reset("ShShipMethods");
			Statement.Where.Append("ShipMethodID = [@ShipMethodID]");
			Statement.Where.addInt("@ShipMethodID",lShipMethodID);

			Connection.ExecuteStatement(Statement,SQLStatement.StatementType.Delete);

			Statement=null;
		}

		#endregion

		#region Public Properties
		public string ShipMethod {get; set; } = string.Empty;

		public string Description {get; set; } = string.Empty;

		//Having disabled the Service Code <--> Shipping Company linkage
		//these are now unused but are left in place in case they need
		//to be reenabled.
		private string _strTrackingNumberURL = string.Empty;
		private int _lShippingCompanyID = IDNull;
		public string ShippingCompanyTrackingNumberURL
		{
			get
			{
				// The cached URL belongs to _lShippingCompanyID. For example, reading with
				// ShippingCompanyID 5 queries once and caches; a second read returns the cache;
				// changing it to 7 clears the key and queries again.
				if (ShippingCompanyID != _lShippingCompanyID)
				{
					_lShippingCompanyID = IDNull;
				}

				if ((_lShippingCompanyID == IDNull) && (ShippingCompanyID != IDNull))
				{
					_lShippingCompanyID = ShippingCompanyID;
					_strTrackingNumberURL = Connection.GetSingleDBValueString("TrackingNumberURL", "ShShippingCompanies", "ShippingCompanyID = " + _lShippingCompanyID.ToString( ));
				}

				return (_strTrackingNumberURL);
			}
		} 
		#endregion

		public int ShippingCompanyID {get; set;} = IDNull;

		public bool Active
		{get;set;}

		#region Shared Methods

		public static int GetIDForNumber(string ShipMethod)
		{
			int lID = 0;
			Results Data = null;

			try
			{
				SQLString SQL = new SQLString();
				SQL.Append(" SELECT ShipMethodID FROM SHShipMethods WHERE ShipMethod = [@ShipMethod]");
				SQL.addString("@ShipMethod",ShipMethod);
	
				// Returns IDNull when no row has this ShipMethod; the initial 0 is always
				// overwritten.
				if ( Connection.ExecuteSQLStringWithRs(SQL, out Data) )
				{
					lID = Data.FieldValueInt("ShipMethodID");
				}
				else
				{
					lID = IDNull;
				}
			}
			finally
			{
				Connection.CloseResults (Data);
			}
			return lID;
		}
		#endregion

	}
}
