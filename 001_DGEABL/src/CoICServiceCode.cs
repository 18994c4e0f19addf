/*
 * Reads and writes single rows of the ICServiceCodes table for one service code and looks up a
 * code's ID. Load has three paths: with no result set and an ID of IDNull it resets every property
 * to blank defaults; with an ID it runs its own query; otherwise it copies fields from a result
 * set the caller passes in. Save inserts or updates depending on whether an ID is held, inside a
 * transaction that the finally block rolls back while the transaction flag is still set. The four
 * account-protection properties each build and load their own object on first read and return that
 * cached object afterwards.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using DG.Utils;
using DG.DB;
using DG;
using DG.DB.Utils;
using static DG.DB.Utils.Core;
using static DG.DB.Utils.Basic;

namespace DG.EA.BL
{
	[ProgId("CoICServiceCode_NET.CoICServiceCode")]
	public class CoICServiceCode
	{
		#region Definitions and Methods
		private const string ME_NAME = "CoICServiceCode";
		#endregion
		#region Public

		/// <summary>
		/// Stays IDNull until Load reads a row or Save inserts one, and Save relies on IDNull here
		/// to choose an insert over an update.
		/// </summary>
		private int		_iServiceCodeID = IDNull;
		private CoGLAcctProtection _objAcctProtection_SalesGLID;
		private CoGLAcctProtection _objAcctProtection_SalesAdjGLID;
		private CoGLAcctProtection _objAcctProtection_CostOfGoodsGLID;
		private CoGLAcctProtection _objAcctProtection_CostOfGoodsAppliedGLID;

		public int ServiceCodeID
		{
			get { return _iServiceCodeID; }
		}
		public string ServiceCode { get; set; } = string.Empty;
		public string Description { get; set; } = string.Empty;
		public int SalesGLID { get; set; } = IDNull;
		public int SalesDeptID { get; set; } = IDNull;
		public int SalesAdjGLID { get; set; } = IDNull;

		public int CostOfGoodsGLID { get; set; } = IDNull;

		public int CostOfGoodsAppliedGLID { get; set; } = IDNull;
		public string Category { get; set; } = string.Empty;
		public bool Active { get; set; }
		/// <summary>
		/// Do not add to collectio
		/// </summary>
		public CoGLAcctProtection AcctProtection_SalesGLID
		{
			get	
			{
				// Created and loaded only on the first read, with the protection rules for the
				// SalesGLID column of ICServiceCodes, so later reads skip the reload.
				if (_objAcctProtection_SalesGLID == null)
				{
					_objAcctProtection_SalesGLID = new CoGLAcctProtection();
					_objAcctProtection_SalesGLID.Load("ICServiceCodes", "SalesGLID");
				}
				return _objAcctProtection_SalesGLID;
			}			
		}
		/// <summary>
		/// Do not add to collectio
		/// </summary>
		public CoGLAcctProtection AcctProtection_SalesAdjGLID
		{
			get	
			{
				// Same lazy pattern, keyed to the SalesAdjGLID column.
				if (_objAcctProtection_SalesAdjGLID == null)
				{
					_objAcctProtection_SalesAdjGLID = new CoGLAcctProtection();
					_objAcctProtection_SalesAdjGLID.Load("ICServiceCodes", "SalesAdjGLID");
				}
				return _objAcctProtection_SalesAdjGLID;
			}
		}

		/// <summary>
		/// Do not add to collectio
		/// </summary>
		public CoGLAcctProtection AcctProtection_CostOfGoodsGLID
		{
			get	
			{
				// Same lazy pattern, keyed to the CostOfGoodsGLID column.
				if (_objAcctProtection_CostOfGoodsGLID == null)
				{
					_objAcctProtection_CostOfGoodsGLID = new CoGLAcctProtection();
					_objAcctProtection_CostOfGoodsGLID.Load("ICServiceCodes", "CostOfGoodsGLID");
				}
				return _objAcctProtection_CostOfGoodsGLID;
			}
		}
		/// <summary>
		/// Do not add to collectio
		/// </summary>
		public CoGLAcctProtection AcctProtection_CostOfGoodsAppliedGLID
		{
			get	
			{
				// Same lazy pattern, keyed to the CostOfGoodsAppliedGLID column.
				if (_objAcctProtection_CostOfGoodsAppliedGLID == null)
				{
					_objAcctProtection_CostOfGoodsAppliedGLID = new CoGLAcctProtection();
					_objAcctProtection_CostOfGoodsAppliedGLID.Load("ICServiceCodes", "CostOfGoodsAppliedGLID");
				}
				return _objAcctProtection_CostOfGoodsAppliedGLID;
			}
		}
		public void Load(int iServiceCodeID)
		{
			// Passes a null result set, so a real ID runs a query and IDNull resets the object to
			// blank.
			Load( null, iServiceCodeID );
		}
        public void Load(Results rs, int lServiceCodeID)
        {
            bool bClose = false;
            // No result set and no ID means a blank record: no query runs, and strings become
            // empty, IDs become IDNull and Active becomes false.
            if (rs == null && lServiceCodeID == DG.DB.Utils.Basic.IDNull)
            {
                bClose = false;
                _iServiceCodeID            = DG.DB.Utils.Basic.IDNull;
                ServiceCode                = "";
                Description                = "";
                SalesGLID                  = DG.DB.Utils.Basic.IDNull;
                SalesDeptID                = DG.DB.Utils.Basic.IDNull;
                SalesAdjGLID               = DG.DB.Utils.Basic.IDNull;
                CostOfGoodsGLID            = DG.DB.Utils.Basic.IDNull;
                CostOfGoodsAppliedGLID     = DG.DB.Utils.Basic.IDNull;
                Category                   = "";
                Active                     = false;
            }
            else
            {
                // A real ID takes priority over any result set passed in, since the fresh query
                // replaces it, and bClose marks that query for closing. When only a result set is
                // given, fields come from its current row and the caller still owns and closes it.
                if (lServiceCodeID != DG.DB.Utils.Basic.IDNull)
                {
                    bClose = true;
                    DG.DB.Connection.GetResults("SELECT * FROM ICServiceCodes WHERE ServiceCodeID = " + lServiceCodeID, out rs);
                }

                _iServiceCodeID            = rs.NZFieldValueInt( "ServiceCodeID"         );
                ServiceCode                = rs.FieldValueString( "ServiceCode"          ).Trim();
                Description                = rs.FieldValueString( "Description"          ).Trim();
                SalesGLID                  = rs.NZFieldValueInt( "SalesGLID"             );
                SalesDeptID                = rs.NZFieldValueInt( "SalesDeptID"           );
                SalesAdjGLID               = rs.NZFieldValueInt( "SalesAdjGLID"          );
                CostOfGoodsGLID            = rs.NZFieldValueInt( "CostOfGoodsGLID"       );
                CostOfGoodsAppliedGLID     = rs.NZFieldValueInt( "CostOfGoodsAppliedGLID");
                Category                   = rs.FieldValueString( "Category"             ).Trim();
                Active                     = rs.FieldValueBool( "Active"                 );

                // Closes only the result set this method opened, never one supplied by the caller.
                if (bClose == true)
                {
                    DG.DB.Connection.CloseResults(rs);
                }
            }
        }
        /// <summary>
        /// Copies fields from the caller's current row without querying or closing anything.
        /// </summary>
        public void Load( Results rs )
		{
			Load(rs, DG.DB.Utils.Basic.IDNull);
		}
        /// <summary>
        /// Resets the object to blank defaults so it can be saved as a new service code.
        /// </summary>
        public void Load( )
		{
			Load( null, DG.DB.Utils.Basic.IDNull );
		}
        /// <summary>
        ///Stores the service code in the Database from the class
        /// </summary>
        /// <returns>the service code id </returns>		
        public int Save()
        {
            bool bTransactionActive = false;
            SQLStatement sqlStatement = new SQLStatement();
            try
            {
                // Collects the column values before the transaction begins, so only the counter
                // call and the insert or update run inside it.
                sqlStatement.Reset("ICServiceCodes");

                sqlStatement.addString("ServiceCode", ServiceCode);
                sqlStatement.addString("Description", Description);
                sqlStatement.addInt("SalesGLID", SalesGLID);
                sqlStatement.addZNInt("SalesDeptID", SalesDeptID);
                sqlStatement.addInt("SalesAdjGLID", SalesAdjGLID);
                sqlStatement.addInt("CostOfGoodsGLID", CostOfGoodsGLID);
                sqlStatement.addZNInt("CostOfGoodsAppliedGLID", CostOfGoodsAppliedGLID);
                sqlStatement.addString("Category", Category);
                sqlStatement.addBool("Active", Active);
                sqlStatement.addString("UpdatorId", Environment.Common.AppUserName);
                // Passed as a prepared SQL expression rather than a quoted string, so the database
                // server's GETDATE() stamps the row.
                sqlStatement.addPreparedString("LastUpdate", "GETDATE()");

                Connection.BeginTrans("CoICServiceCode.Save", ref bTransactionActive);
                if (_iServiceCodeID == IDNull)
                {
                    // Takes the new ID from the counter inside the transaction. The field is
                    // assigned only after the insert executes, so if the insert throws the object
                    // is still treated as new.
                    int iNewServiceCodeID = GetCounter("ICServiceCodes", "ServiceCodeID");
                    sqlStatement.addInt("ServiceCodeID", iNewServiceCodeID);
                    sqlStatement.addString("CreatorID", Environment.Common.AppUserName);
                    sqlStatement.addPreparedString("CreateDate", "GETDATE()");
                    Connection.ExecuteStatement(sqlStatement, SQLStatement.StatementType.Insert, false);
                    _iServiceCodeID = iNewServiceCodeID;
                }
                else
                {
                    // Limits the update to the held ID through a bound parameter.
                    sqlStatement.Where.Append("ServiceCodeID = [@ServiceCodeID]");
                    sqlStatement.Where.addInt("@ServiceCodeID", _iServiceCodeID);
                    Connection.ExecuteStatement(sqlStatement, SQLStatement.StatementType.Update);
                }
                Connection.CommitTrans("CoICServiceCode.Save", ref bTransactionActive);
            }
            finally
            {
                if (bTransactionActive) Connection.RollbackTrans("CoICServiceCode.Save", bTransactionActive);
                sqlStatement = null;
            }
            // Returns the held ID, which is the newly assigned one after an insert.
            return _iServiceCodeID;
        }
		/// <summary>
        ///to delete the service code from database , passes the lserviceCode ID only
		/// </summary>
		/// <param name="lServiceCodeID">IN: ServiceCode Id </param>
		public void Delete(int lServiceCodeID)
		{
			bool bTransactionActive = false;
			string strSQL = string.Empty;
			string strProc = "CoICServiceCode.Delete";
			try
			{
				//  Begin the transaction.
				Connection.BeginTrans( strProc, ref bTransactionActive );

					// Deletes by the ID argument, not the object's own ID, and leaves this
					// object's fields unchanged.
					strSQL = strSQL + "DELETE FROM ICServiceCodes " +
										"WHERE ServiceCodeID = " + lServiceCodeID + "; ";

					Connection.Execute(strSQL );					

				//  Commit the transaction.
				Connection.CommitTrans( strProc, ref bTransactionActive );
			}
			finally
			{
				if ( bTransactionActive )
					Connection.RollbackTrans( strProc, bTransactionActive );
			}
		}

        /// <summary>
        /// Looks up an exact match on the code through a bound parameter and returns IDNull when
        /// the query yields no row. The finally block closes the result set in both cases.
        /// </summary>
        public static int GetIDForNumber(string sServiceCode)
        {
            Results oRS = null;

            try
            {
                SQLString oSQL = new SQLString();
                oSQL.Append(@" SELECT ServiceCodeID " +
                             " FROM ICServiceCodes " +
                             " WHERE ServiceCode = [@ServiceCode]");
                oSQL.addString("@ServiceCode", sServiceCode);

                if ( Connection.ExecuteSQLStringWithRs(oSQL, out oRS) ) return oRS.FieldValueID("ServiceCodeID");
                else return IDNull;
            }
            finally
            {
                Connection.CloseResults(oRS);
            }
        }

		#endregion
	}
}
